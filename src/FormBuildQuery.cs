/*
 * Implements a modal dialog that edits a filter expression as a list of conditions, each an
 * attribute, a comparison operator and a value joined by AND or OR, optionally negated with NOT
 * and wrapped in brackets. On load, ResultQuery is split by ParseQuery and TryParseCondition into
 * QueryCondition objects, one per list item; the item Tag holds the condition and the item Text
 * holds its rendered form. Attribute names and field types come either from a vector layer
 * (SetLayer, InitializeForLayer or LoadFromSelectForm) or from a DataTable (SetDataTable).
 * Selecting an item loads its condition into the editors, and editing the editors or toggles
 * rebuilds the Tag and re-renders the Text through UpdateSelectedCondition, while the updating
 * flag stops programmatic control changes from feeding back. Apply validates every item, joins the
 * item texts into ResultQuery and closes with DialogResult OK; any other close yields Cancel.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Runtime;
using System.Text.RegularExpressions;
using TatukGIS.NDK;
using System.Windows.Forms;
using Nevron.UI.WinForm.Controls;
using Nevron.UI;


public class FormBuildQuery : HelpAwareForm
{

    #region Local variables

    /// <summary>
    /// Owning main form; supplies the current layer in LoadFromSelectForm and the field lists
    /// through GIStable.
    /// </summary>
    private FormMain formMain;

    /// <summary>
    /// Source of field types when non-null; when null, the type checks fall back to dataTable.
    /// </summary>
    private TGIS_LayerVector layer;

    /// <summary>
    /// Alternative data source used when layer is null; a non-null value also makes
    /// UpdateSelectedCondition mark conditions with field brackets.
    /// </summary>
    private DataTable dataTable;

    /// <summary>
    /// Set only by btnApply_Click; FormBuildQuery_FormClosing turns it into DialogResult OK,
    /// otherwise Cancel.
    /// </summary>
    private bool applied;

    // Output
    internal string ResultQuery;

    /// <summary>
    /// Attribute descriptors that fill cmbAttribute; lstQuery_SelectedIndexChanged uses the
    /// position found in this list directly as the cmbAttribute index.
    /// </summary>
    private List<ColumnInfo2> columns;

    /// <summary>
    /// Guard flag: while true, the editor change handlers leave the selected list item alone, so
    /// programmatic changes to the combos are not written back as user edits.
    /// </summary>
    private bool updating;

    // Operations
    internal const string AndKeyword = "AND";

    /// <summary>
    /// Matched as a text prefix of rendered items and as a leading whole word when parsing.
    /// </summary>
    internal const string OrKeyword = "OR";

    /// <summary>
    /// Detected either at the start of item text followed by a space or as a whole word inside the
    /// attribute part during parsing.
    /// </summary>
    internal const string NotKeyword = "NOT";

    // Internal private

    private const string NotSeparator = " NOT ";

    #endregion

    private IContainer components;

    private Label label1;

    private Label label2;

    private NButton btnApply;

    private NButton btnCancel;

    private Label labelValue;

    private Label label3;

    /// <summary>
    /// Each item's Tag is a QueryCondition and its Text is that condition's ToString(); Apply
    /// builds the query from the Text values.
    /// </summary>
    private ThemedListBox lstQuery;

    private NButton btnDelete;

    private NButton btnClear;

    private NButton btnAdd;

    /// <summary>
    /// Editable, so typed values that are not in the list also reach CreateCondition through the
    /// TextChanged handler wired in the constructor.
    /// </summary>
    private ComboBoxWithDefaultText cmbFieldValues;

    private ItemGridControl cmbAttribute;

    private ItemGridControl cmbOperator;

    /// <summary>
    /// Toggle buttons: their Checked state, not the Tag, is what UpdateSelectedCondition copies
    /// into the selected condition.
    /// </summary>
    private NCheckBox btnNOT;

    private NCheckBox btnOR;

    private NCheckBox btnAND;

    private NButton btnUp;

    private NButton btnDown;

    /// <summary>
    /// Close-bracket toggle; btnLeft is the matching open-bracket toggle.
    /// </summary>
    private NCheckBox btnRight;

    private NCheckBox btnLeft;


    public FormBuildQuery(FormMain mainForm)
    {
        // Selects the help page for this dialog in the HelpAwareForm base.
        base.HelpTopic = 165;
        this.formMain = mainForm;
        // Controls are created here, so every localized text below has to be assigned after this
        // call.
        this.InitializeComponent();
        this.label1.Text = Localizer2.GetLocalizedString("108") + AppConstants.ColonSeparator();
        this.label2.Text = Localizer2.GetLocalizedString("1070") + AppConstants.ColonSeparator();
        this.btnApply.Text = Localizer2.GetLocalizedString("31");
        this.btnCancel.Text = Localizer2.GetLocalizedString("32");
        this.labelValue.Text = Localizer2.GetLocalizedString("109") + AppConstants.ColonSeparator();
        this.label3.Text = Localizer2.GetLocalizedString("6107") + AppConstants.ColonSeparator();
        this.btnDelete.Text = Localizer2.GetLocalizedString("35");
        this.btnClear.Text = Localizer2.GetLocalizedString("36");
        this.btnAdd.Text = Localizer2.GetLocalizedString("37");
        this.btnNOT.Text = Localizer2.GetLocalizedString("38");
        this.Text = Localizer2.GetLocalizedString("39");
        FormMain.ApplyButtonTheme(this);
        this.Owner = mainForm;
        this.applied = false;
        // Makes the editable value box line up with the operator selector in the same row.
        this.cmbFieldValues.Height = this.cmbOperator.Height;
        try
        {
            // Widens Clear when its localized text plus a gap is wider than the button, keeping
            // its right edge fixed, then moves Delete, Down, Up and Add leftward in a chain with
            // ControlGap between each. Example: Clear at X 314 and width 58 needing width 70 moves
            // to X 302, so its right edge stays at 372.
            int width = AppHelpers.MeasureTextWidth(this.btnClear.Text, this.btnClear.Font) + (int)LayoutHelpers.ControlGap;
            if (width > this.btnClear.Width)
            {
                this.btnClear.Location = new Point(this.btnClear.Location.X - width + this.btnClear.Width, this.btnClear.Location.Y);
                this.btnClear.Width = width;
                width = this.btnClear.Location.X - (int)LayoutHelpers.ControlGap - this.btnDelete.Width;
                this.btnDelete.Location = new Point(width, this.btnDelete.Location.Y);
                width = width - this.btnDown.Width - (int)LayoutHelpers.ControlGap;
                this.btnDown.Location = new Point(width, this.btnDown.Location.Y);
                width = width - this.btnUp.Width - (int)LayoutHelpers.ControlGap;
                this.btnUp.Location = new Point(width, this.btnUp.Location.Y);
                width = width - this.btnAdd.Width - (int)LayoutHelpers.ControlGap;
                this.btnAdd.Location = new Point(width, this.btnAdd.Location.Y);
            }
        }
        catch
        {
        }
        // Closing is hooked for every path (Apply, Cancel, Escape, title bar), so DialogResult is
        // always decided from applied.
        this.FormClosing += new FormClosingEventHandler(this.FormBuildQuery_FormClosing);



        // Arrow icons
        Bitmap bitmap = new Bitmap(16, 16);
        Graphics graphics = Graphics.FromImage(bitmap);
        Pen pen = new Pen(Color.Black);
        graphics.SmoothingMode = SmoothingMode.AntiAlias;
        graphics.DrawLine(pen, 3, 10, 8, 3);
        graphics.DrawLine(pen, 8, 3, 13, 10);
        this.btnUp.Image = bitmap;
        bitmap = (Bitmap)bitmap.Clone();
        bitmap.RotateFlip(RotateFlipType.Rotate180FlipNone);
        this.btnDown.Image = bitmap;

        this.btnAdd.ButtonProperties.ShowFocusRect = false;
        this.btnUp.ButtonProperties.ShowFocusRect = false;
        this.btnDown.ButtonProperties.ShowFocusRect = false;
        this.btnDelete.ButtonProperties.ShowFocusRect = false;
        this.btnClear.ButtonProperties.ShowFocusRect = false;
        this.btnAND.ButtonProperties.ShowFocusRect = false;
        this.btnOR.ButtonProperties.ShowFocusRect = false;
        this.btnNOT.ButtonProperties.ShowFocusRect = false;
        this.btnLeft.ButtonProperties.ShowFocusRect = false;
        this.btnRight.ButtonProperties.ShowFocusRect = false;

        // These four buttons have no Click handler in InitializeComponent, so they are wired here.
        this.btnUp.Click += this.btnUp_Click;
        this.btnDown.Click += this.btnDown_Click;
        this.btnLeft.Click += this.btnLeft_Click;
        this.btnRight.Click += this.btnRight_Click;

        this.cmbOperator.SelectedIndexChanged(new EventHandler(this.cmbOperator_SelectedIndexChanged));
        // Listens on the inner edit control so each typed character updates the selected
        // condition, not only list picks.
        this.cmbFieldValues.EditControl.TextChanged += this.cmbFieldValues_TextChanged;
        Load += this.FormBuildQuery_Load;

        // Set the button tips
        this.btnAdd.ButtonProperties.TooltipInfo.ContentText = string.Format("<b>{0}</b><br/><br/>", Localizer2.GetLocalizedString("37")) + Localizer2.GetLocalizedString("40");
        this.btnUp.ButtonProperties.TooltipInfo.ContentText = string.Format("<b>{0}</b><br/><br/>", Localizer2.GetLocalizedString("41")) + Localizer2.GetLocalizedString("42");
        this.btnDown.ButtonProperties.TooltipInfo.ContentText = string.Format("<b>{0}</b><br/><br/>", Localizer2.GetLocalizedString("43")) + Localizer2.GetLocalizedString("44");
        this.btnDelete.ButtonProperties.TooltipInfo.ContentText = string.Format("<b>{0}</b><br/><br/>", Localizer2.GetLocalizedString("35")) + Localizer2.GetLocalizedString("45");
        this.btnClear.ButtonProperties.TooltipInfo.ContentText = string.Format("<b>{0}</b><br/><br/>", Localizer2.GetLocalizedString("36")) + Localizer2.GetLocalizedString("46");
        this.btnAND.ButtonProperties.TooltipInfo.ContentText = string.Format("<b>{0}</b><br/><br/>", FormBuildQuery.AndKeyword) + Localizer2.GetLocalizedString("47");
        this.btnOR.ButtonProperties.TooltipInfo.ContentText = string.Format("<b>{0}</b><br/><br/>", FormBuildQuery.OrKeyword) + Localizer2.GetLocalizedString("48");
        this.btnNOT.ButtonProperties.TooltipInfo.ContentText = string.Format("<b>{0}</b><br/><br/>", Localizer2.GetLocalizedString("38")) + Localizer2.GetLocalizedString("49");
        this.btnLeft.ButtonProperties.TooltipInfo.ContentText = string.Format("<b>{0}</b><br/><br/>", Localizer2.GetLocalizedString("50")) + Localizer2.GetLocalizedString("51") + Localizer2.GetLocalizedString("52");
        this.btnRight.ButtonProperties.TooltipInfo.ContentText = string.Format("<b>{0}</b><br/><br/>", Localizer2.GetLocalizedString("53")) + Localizer2.GetLocalizedString("54") + Localizer2.GetLocalizedString("52");

        // Set the tips to show on click
        this.btnAND.ButtonProperties.TooltipInfo.TirggerEvent = TooltipTriggerEvent.MouseClick;
        this.btnOR.ButtonProperties.TooltipInfo.TirggerEvent = TooltipTriggerEvent.MouseClick;
        this.btnNOT.ButtonProperties.TooltipInfo.TirggerEvent = TooltipTriggerEvent.MouseClick;
        this.btnLeft.ButtonProperties.TooltipInfo.TirggerEvent = TooltipTriggerEvent.MouseClick;
        this.btnRight.ButtonProperties.TooltipInfo.TirggerEvent = TooltipTriggerEvent.MouseClick;

        this.Shown += this.FormBuildQuery_Shown;
    }

    /// <summary>
    /// Runs after Load has filled lstQuery: selects the first condition so its values reach the
    /// editors, then fills the value list if nothing has filled it yet.
    /// </summary>
    private void FormBuildQuery_Shown(object sender, EventArgs e)
    {

        // Paints the form before the value scan below, which can walk every shape in the display
        // extent.
        this.Refresh();

        if (lstQuery.Items.Count > 0)
        {
            lstQuery.SelectedIndex = 0;
        }

        // Fill the values of the selected attribute
        if (this.cmbFieldValues.SelectedIndex < 0 && this.cmbAttribute.SelectedIndex() >= 0 && string.IsNullOrEmpty(this.cmbFieldValues.Text))
        {
            cmbAttribute_SelectedIndexChanged(null, null);
        }

    }


    /// <summary>
    /// A form close that did not go through Apply, Cancel included, reports Cancel.
    /// </summary>
    private void FormBuildQuery_FormClosing(object sender, FormClosingEventArgs e)
    {
        if (this.applied)
        {
            base.DialogResult = DialogResult.OK;
            return;
        }
        base.DialogResult = DialogResult.Cancel;
    }

    private void FormBuildQuery_Load(object sender, EventArgs e)
    {
        // Applies the Nevron palette first and then copies its control colour into BackColor, so
        // the form matches the themed buttons.
        Nevron.UI.WinForm.Controls.NUIManager.ApplyPalette(this);
        BackColor = btnCancel.Renderer.Palette.Control;

        // Rebuilds the list from ResultQuery, which must be non-null here because ParseQuery calls
        // IndexOf on it. Conditions that TryParseCondition rejects are dropped without notice.
        this.lstQuery.Items.Clear();
        foreach (QueryCondition condition in FormBuildQuery.ParseQuery(this.ResultQuery))
        {

            NListBoxItem nLBI = new NListBoxItem() { Text = condition.ToString(), Tag = condition };

            this.lstQuery.Items.Add(nLBI);

        }
    }

    /// <summary>
    /// Splits a query at each " AND" or " OR" into pieces that keep their leading connector, then
    /// parses each piece. Example: "a = 1 AND b = 2 OR c = 3" becomes "a = 1", "AND b = 2" and "OR
    /// c = 3".
    /// </summary>
    internal static List<QueryCondition> ParseQuery(string query)
    {
        int index;
        List<QueryCondition> list = new List<QueryCondition>();
        List<string> pieces = new List<string>();
        int andIndex;
        int orIndex;
        string value = " AND";
        string value2 = " OR";
        andIndex = query.IndexOf(value);
        orIndex = query.IndexOf(value2);
        // A match at index 0 does not split, so a connector at the very start of the query stays
        // attached to the first piece.
        while (andIndex > 0 || orIndex > 0)
        {
            string item;
            if (andIndex > 0 && orIndex > 0)
            {
                if (andIndex < orIndex)
                {
                    // The query is cut at the connector's leading space, so the remainder begins
                    // with " AND" or " OR" and the connector travels with the next piece.
                    item = query.Substring(0, andIndex);
                    query = query.Substring(andIndex);
                }
                else
                {
                    item = query.Substring(0, orIndex);
                    query = query.Substring(orIndex);
                }
            }
            else if (andIndex > 0)
            {
                item = query.Substring(0, andIndex);
                query = query.Substring(andIndex);
            }
            else
            {
                item = query.Substring(0, orIndex);
                query = query.Substring(orIndex);
            }
            pieces.Add(item);
            // Searching from 3 and 2 skips the connector that now begins the remainder. Since the
            // remainder is at least as long as that connector, both start positions stay in range.
            andIndex = query.IndexOf(value, 3);
            orIndex = query.IndexOf(value2, 2);
        }
        // Whatever follows the last connector, or the whole query if none was found, becomes the
        // final piece.
        if (!string.IsNullOrEmpty(query))
        {
            pieces.Add(query);
        }
        // Pieces are trimmed before parsing so TryParseCondition sees "AND b = 2" and not " AND b
        // = 2 ".
        for (index = 0; index < pieces.Count; index++)
        {
            pieces[index] = pieces[index].Trim();
            QueryCondition item2;
            if (FormBuildQuery.TryParseCondition(pieces[index], out item2))
            {
                list.Add(item2);
            }
        }
        return list;
    }

    /// <summary>
    /// Copies the state of a FormSelect into this dialog: the current layer with the select form's
    /// attribute list, the attribute index, the value items, the value selection and text, and the
    /// operator index.
    /// </summary>
    internal void LoadFromSelectForm(FormSelect selectForm, int attributeIndex)
    {

        this.SetLayer((TGIS_LayerVector)this.formMain.GetCurrentLayer(), selectForm.attributeList);
        this.cmbAttribute.SelectedIndex(attributeIndex);

        if (selectForm.cmbField.Items.Count > 0)
        {
            object[] fields = new object[selectForm.cmbField.Items.Count];
            for (int i = 0; i < selectForm.cmbField.Items.Count; i++)
            {
                fields[i] = selectForm.cmbField.Items[i];
            }
            // The select form's value items are appended as they stand, without the de-duplication
            // and sorting done in cmbAttribute_SelectedIndexChanged.
            this.cmbFieldValues.AddItems(fields);
        }

        this.cmbFieldValues.BeginUpdate();
        this.cmbFieldValues.SelectedIndex = selectForm.cmbField.SelectedIndex;
        this.cmbFieldValues.EndUpdate();

        // Text is copied after the index, so a typed value that is not in the list still carries
        // over.
        this.cmbFieldValues.Text = selectForm.cmbField.Text;

        // The same operator list as cmbAttribute_SelectedIndexChanged builds: six comparisons,
        // plus "like" only for string fields, before the select form's operator index is applied.
        this.cmbOperator.items.Clear();
        this.cmbOperator.items.AddText("=");
        this.cmbOperator.items.AddText("<>");
        this.cmbOperator.items.AddText(">");
        this.cmbOperator.items.AddText("<");
        this.cmbOperator.items.AddText(">=");
        this.cmbOperator.items.AddText("<=");
        string text = FormSelect.GetSelectedAttributeName(this.cmbAttribute);
        if (this.IsStringField(text))
        {
            this.cmbOperator.items.AddText("like");
        }
        this.cmbOperator.SelectedIndex(selectForm.cmbOperator.SelectedIndex());
    }

    /// <summary>
    /// Binds the dialog to a vector layer; when no column list is given, the fields are read from
    /// the main form's GIS table.
    /// </summary>
    internal void SetLayer(TGIS_LayerVector vectorLayer, List<ColumnInfo2> layerColumns = null)
    {
        this.layer = vectorLayer;
        if (layerColumns == null)
        {
            layerColumns = this.formMain.GIStable.GetFieldsForLayer(vectorLayer, true, false);
        }
        this.columns = layerColumns;
        FormSelect.FillAttributeCombo(this.cmbAttribute, layerColumns);
    }

    /// <summary>
    /// Binds the dialog to a DataTable. Every column is registered with the String field type,
    /// while the type checks read the real DataColumn.DataType, as long as layer is null.
    /// </summary>
    internal void SetDataTable(DataTable table)
    {
        this.dataTable = table;
        this.columns = new List<ColumnInfo2>();
        for (int i = 0; i < table.Columns.Count; i++)
        {
            DataColumn dataColumn = table.Columns[i];
            ColumnInfo2 item = new ColumnInfo2(dataColumn.ColumnName, dataColumn.Caption, TGIS_FieldType.String, 3);
            this.columns.Add(item);
        }
        FormSelect.FillAttributeCombo(this.cmbAttribute, this.columns);
    }

    /// <summary>
    /// Fills the attributes for the layer, then selects the first attribute and the first value;
    /// layer itself is assigned only after the combos are set.
    /// </summary>
    internal void InitializeForLayer(TGIS_LayerVector vectorLayer)
    {
        this.columns = this.formMain.GIStable.GetFieldsForLayer(vectorLayer, true, true);
        FormSelect.FillAttributeCombo(this.cmbAttribute, this.columns);
        this.cmbAttribute.SelectedIndex(0);
        this.cmbFieldValues.SelectedIndex = 0;
        this.layer = vectorLayer;
    }

    /// <summary>
    /// Decides whether a field holds dates, using the layer's field info or the DataTable column
    /// type. An unknown name, or having neither source, ends in an exception and yields false.
    /// </summary>
    private bool IsDateField(string fieldName)
    {
        try
        {
            if (this.layer == null)
            {
                if (this.dataTable.Columns[fieldName].DataType == typeof(DateTime))
                {
                    return true;
                }
                return false;
            }
            if (this.layer.FieldInfo(this.layer.FindField(fieldName)).FieldType == TGIS_FieldType.Date)
            {
                return true;
            }
            return false;
        }
        catch
        {
            return false;
        }
    }

    /// <summary>
    /// Same lookup as IsDateField, but for Boolean fields.
    /// </summary>
    private bool IsBooleanField(string fieldName)
    {
        try
        {
            if (this.layer == null)
            {
                if (this.dataTable.Columns[fieldName].DataType == typeof(bool))
                {
                    return true;
                }
                return false;
            }
            if (this.layer.FieldInfo(this.layer.FindField(fieldName)).FieldType == TGIS_FieldType.Boolean)
            {
                return true;
            }
            return false;
        }
        catch
        {
            return false;
        }
    }

    /// <summary>
    /// Same lookup for string fields. On the layer path, a null field info also counts as not
    /// string.
    /// </summary>
    private bool IsStringField(string fieldName)
    {
        bool result;
        try
        {
            if (this.layer == null)
            {
                if (this.dataTable.Columns[fieldName].DataType == typeof(string))
                {
                    result = true;
                }
                else
                {
                    result = false;
                }
            }
            else
            {
                int index = this.layer.FindField(fieldName);
                TGIS_FieldInfo fieldInfo = this.layer.FieldInfo(index);
                if (fieldInfo != null && fieldInfo.FieldType == TGIS_FieldType.String)
                {
                    result = true;
                }
                else
                {
                    result = false;
                }
            }
        }
        catch
        {
            result = false;
        }
        return result;
    }

    /// <summary>
    /// Fills the value list with the distinct values of the chosen attribute, then rebuilds the
    /// operator list for its type. When an existing item is selected and no programmatic update is
    /// running, that item is rebuilt from the editors.
    /// </summary>
    private void cmbAttribute_SelectedIndexChanged(object sender, EventArgs e)
    {
        if (this.layer == null && this.dataTable == null)
        {
            return;
        }
        TGIS_Shape shape;
        string text;
        string attribute = FormSelect.GetSelectedAttributeName(this.cmbAttribute);
        if (attribute != null && !(attribute == ""))
        {
            // Case-insensitive keys, so "Road" and "ROAD" collapse into whichever is seen first.
            Dictionary<string, string> distinctValues = new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase);
            if (this.layer != null)
            {
                if (this.layer.FindField(attribute) >= 0)
                {
                    // Only shapes inside the layer's display extent are scanned, in
                    // FindFirst/FindNext order.
                    shape = this.layer.FindFirst(VectorLayerExtensions.GetDisplayExtent(this.layer));
                    while (shape != null)
                    {
                        shape = shape.MakeEditable();
                        text = shape.GetField(attribute).ToString();
                        if (!distinctValues.ContainsKey(text))
                        {
                            distinctValues.Add(text, text);
                        }
                        shape = this.layer.FindNext();
                    }
                }
            }
            else
            {
                int i = 0;
                while (i < this.dataTable.Columns.Count)
                {
                    // Column names are compared exactly here; values of the first matching column
                    // are collected and the loop ends.
                    if (!(this.dataTable.Columns[i].ColumnName == attribute))
                    {
                        i++;
                        continue;
                    }
                    for (int j = 0; j < this.dataTable.Rows.Count; j++)
                    {
                        // A DBNull cell becomes an empty string, which then appears as one of the
                        // values.
                        text = this.dataTable.Rows[j].ItemArray[i].ToString();
                        if (!distinctValues.ContainsKey(text))
                        {
                            distinctValues.Add(text, text);
                        }
                    }
                    break;
                }
            }

            // The previous flag is restored in finally rather than cleared, so a call made while
            // another update is running does not end that update early.
            bool wasUpdating = this.updating;
            try
            {

                this.updating = true;

                try
                {
                    this.cmbFieldValues.Items.Clear();
                    // String, date and Boolean values are sorted as text; all others are converted
                    // to double and sorted numerically, so "10", "9", "2" become 2, 9, 10.
                    if ((this.IsStringField(attribute) || this.IsDateField(attribute)) || this.IsBooleanField(attribute))
                    {
                        List<string> list = new List<string>();
                        foreach (string textKey in distinctValues.Keys)
                        {
                            list.Add(textKey);
                        }
                        list.Sort();
                        ComboBoxWithDefaultText comboBox = this.cmbFieldValues;
                        object[] args = list.ToArray();
                        comboBox.AddItems(args);
                    }
                    else
                    {
                        // Values are added only after every key converts, so a single non-numeric
                        // key leaves the list empty; the exception is only written to the console.
                        List<double> numericValues = new List<double>();
                        foreach (string numberKey in distinctValues.Keys)
                        {
                            numericValues.Add(Convert.ToDouble(numberKey));
                        }
                        numericValues.Sort();
                        for (int k = 0; k < numericValues.Count; k++)
                        {
                            this.cmbFieldValues.Items.Add(numericValues[k]);
                        }
                    }
                }
                catch (Exception ex)
                {
                    Console.Write(ex.ToString());
                }


                if (this.cmbFieldValues.Items.Count > 0)
                {
                    this.cmbFieldValues.SelectedIndex = 0;
                }
                // The operator list is rebuilt each time because "like" applies only to string
                // attributes, and the first operator is then selected.
                this.cmbOperator.items.Clear();
                this.cmbOperator.items.AddText("=");
                this.cmbOperator.items.AddText("<>");
                this.cmbOperator.items.AddText(">");
                this.cmbOperator.items.AddText("<");
                this.cmbOperator.items.AddText(">=");
                this.cmbOperator.items.AddText("<=");
                if (this.IsStringField(attribute))
                {
                    this.cmbOperator.items.AddText("like");
                }
                this.cmbOperator.SelectedIndex(0);

                // Rebuilds the selected condition from the new attribute, default value and
                // operator, but not when the attribute change came from loading an item.
                if (lstQuery.SelectedIndex >= 0 && !wasUpdating)
                {
                    this.lstQuery.Items[this.lstQuery.SelectedIndex].Tag = this.CreateCondition();
                    this.UpdateSelectedCondition();
                }

            }
            finally
            {
                this.updating = wasUpdating;
            }
            return;
        }
    }

    private void btnCancel_Click(object sender, EventArgs e)
    {
        base.Close();
    }

    /// <summary>
    /// Appends a new condition built from the editors. If no attribute or operator is selected, the
    /// first of each is used.
    /// </summary>
    private void btnAdd_Click(object sender, EventArgs e)
    {
        try
        {

            // Keeps the editor change handlers from rewriting conditions while the defaults are
            // applied and the new item is selected.
            this.updating = true;
            if (this.cmbAttribute.SelectedIndex() < 0)
            {
                this.cmbAttribute.SelectedIndex(0);
            }
            if (this.cmbOperator.SelectedIndex() < 0)
            {
                this.cmbOperator.SelectedIndex(0);
            }
            QueryCondition tag = this.CreateCondition();
            // A new item starts with AND and no NOT or brackets. For the first item,
            // UpdateSelectedCondition clears the connector anyway.
            this.btnAND.Checked = true;
            this.btnOR.Checked = false;
            this.btnNOT.Checked = false;
            this.btnLeft.Checked = false;
            this.btnRight.Checked = false;

            // The item is created with empty text; UpdateSelectedCondition renders its text after
            // it is selected.
            NListBoxItem newListItem = new NListBoxItem() { Tag = tag };
            this.lstQuery.Items.Add(newListItem);
            this.lstQuery.SelectedIndex = lstQuery.Items.Count - 1;
            this.UpdateSelectedCondition();
            this.btnClear.Enabled = true;
        }
        catch (Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
        }
        finally
        {
            this.updating = false;
        }
    }

    /// <summary>
    /// Builds a condition from the current attribute, operator text and value text only; connector,
    /// NOT, brackets and quoting are set later by UpdateSelectedCondition.
    /// </summary>
    private QueryCondition CreateCondition()
    {
        return new QueryCondition(FormSelect.GetSelectedAttributeName(this.cmbAttribute), this.cmbOperator.Text, this.cmbFieldValues.Text, null);
    }

    /// <summary>
    /// AND and OR act as a pair: checking one unchecks the other before the selected item is
    /// re-rendered.
    /// </summary>
    private void btnAND_Click(object sender, EventArgs e)
    {
        this.btnAND.Checked = true;
        this.btnOR.Checked = false;
        this.UpdateSelectedCondition();
    }

    private void btnOR_Click(object sender, EventArgs e)
    {
        this.btnAND.Checked = false;
        this.btnOR.Checked = true;
        this.UpdateSelectedCondition();
    }

    /// <summary>
    /// The check box has already toggled itself; this only re-renders the selected item with the
    /// new NOT state.
    /// </summary>
    private void btnNOT_Click(object sender, EventArgs e)
    {
        this.UpdateSelectedCondition();
    }

    /// <summary>
    /// The selection handler is called directly so that, with the list empty, every edit button
    /// ends up disabled.
    /// </summary>
    private void btnClear_Click(object sender, EventArgs e)
    {
        this.lstQuery.Items.Clear();
        this.btnClear.Enabled = false;
        this.lstQuery_SelectedIndexChanged(this.lstQuery, null);
    }

    /// <summary>
    /// Removes the selected item and selects its successor, or the new last item when the last was
    /// removed; an emptied list gives index -1.
    /// </summary>
    private void btnDelete_Click(object sender, EventArgs e)
    {
        if (this.lstQuery.SelectedIndex >= 0)
        {
            bool firstSelected = this.lstQuery.SelectedIndex == 0;
            int index = this.lstQuery.SelectedIndex;
            this.lstQuery.Items.RemoveAt(index);
            if (index >= this.lstQuery.Items.Count)
            {
                index--;
            }
            // When the first item is deleted, the leading AND/OR is removed from the new first
            // item's text so the query does not start with a connector. Example: "a = 1", "AND b =
            // 2" becomes "b = 2".
            if (firstSelected)
            {
                this.StripFirstConnector();
            }
            this.lstQuery.SelectedIndex = index;
            return;
        }
        this.btnDelete.Enabled = false;
    }

    /// <summary>
    /// Removes a leading AND or OR word from the first item's text and returns the removed prefix
    /// with its trailing space, for example "AND ", or an empty string. Only the Text changes; the
    /// Tag's flags stay as they were.
    /// </summary>
    private string StripFirstConnector()
    {
        string result;
        string x = string.Empty;
        if (this.lstQuery.Items.Count > 0)
        {
            result = this.lstQuery.Items[0].Text;
            result = result.Trim();
            int spaceIndex = result.IndexOf(' ');
            if (spaceIndex > 0)
            {
                if (result.StartsWith(FormBuildQuery.AndKeyword) || result.StartsWith(FormBuildQuery.OrKeyword))
                {
                    x = result.Substring(0, spaceIndex + 1);
                    result = result.Substring(spaceIndex + 1);
                    result = result.Trim();
                    this.lstQuery.Items[0].Text = result;
                }
            }
        }
        return x;
    }

    /// <summary>
    /// Enables the buttons for the current selection, then, unless updating is set, reads the
    /// toggles and editors back from the selected item. The finally block always leaves updating
    /// false, whatever it was on entry.
    /// </summary>
    private void lstQuery_SelectedIndexChanged(object sender, EventArgs e)
    {
        bool hasSelection = this.lstQuery.SelectedIndex >= 0;
        try
        {
            if (hasSelection)
            {
                this.btnDelete.Enabled = true;
                this.btnClear.Enabled = true;
                this.btnNOT.Enabled = true;
                this.btnUp.Enabled = (this.lstQuery.SelectedIndex > 0);
                this.btnDown.Enabled = (this.lstQuery.SelectedIndex >= 0 && this.lstQuery.SelectedIndex < this.lstQuery.Items.Count - 1);
                NCheckBox leftButton = this.btnLeft;
                this.btnRight.Enabled = true;
                leftButton.Enabled = true;
                // The first item can carry no connector, so AND and OR are disabled and unchecked
                // there.
                if (this.lstQuery.SelectedIndex == 0)
                {
                    this.btnAND.Enabled = false;
                    this.btnOR.Enabled = false;
                    this.btnAND.Checked = false;
                    this.btnOR.Checked = false;
                }
                else
                {
                    this.btnOR.Enabled = true;
                    this.btnAND.Enabled = true;
                }
                // The early return comes after the enabling rules, so the buttons stay correct
                // even during programmatic selection.
                if (this.updating)
                {
                    return;
                }
                // Toggle states are derived from the rendered text. Example: for "AND (x > 5", "("
                // at 4 comes before "x" at 5, so Left is checked; no ")" follows ">" at 7, so
                // Right is unchecked.
                string text = this.lstQuery.Items[this.lstQuery.SelectedIndex].Text.Trim();
                this.btnNOT.Checked = (text.IndexOf(FormBuildQuery.NotSeparator) >= 0 || text.StartsWith(FormBuildQuery.NotKeyword + " "));
                this.btnAND.Checked = text.StartsWith(FormBuildQuery.AndKeyword);
                this.btnOR.Checked = text.StartsWith(FormBuildQuery.OrKeyword);
                QueryCondition condition = (QueryCondition)this.lstQuery.Items[this.lstQuery.SelectedIndex].Tag;
                int attributeIndex = text.IndexOf(condition.Attribute);
                int parenIndex = text.IndexOf("(");
                this.btnLeft.Checked = (parenIndex >= 0 && parenIndex < attributeIndex);
                attributeIndex = text.IndexOf(condition.Operator);
                parenIndex = text.LastIndexOf(")");
                this.btnRight.Checked = (parenIndex > attributeIndex);
                // Set while the editors are loaded so their change handlers do not overwrite the
                // item's Tag.
                this.updating = true;
                string attributeName = condition.Attribute;
                for (int i = 0; i < this.columns.Count; i++)
                {
                    if (this.columns[i].name == attributeName)
                    {
                        this.cmbAttribute.SelectedIndex(i);
                        break;
                    }
                }
                this.cmbOperator.DisplayText(condition.Operator);
                this.cmbFieldValues.Text = condition.Value;
                this.updating = false;
                return;
            }
            this.btnNOT.Enabled = false;
            this.btnClear.Enabled = (this.lstQuery.Items.Count > 0);
            this.btnDelete.Enabled = false;
            this.btnAND.Enabled = false;
            this.btnOR.Enabled = false;
            this.btnUp.Enabled = false;
            this.btnDown.Enabled = false;
            this.btnLeft.Enabled = false;
            this.btnRight.Enabled = false;
            this.btnNOT.Checked = false;
            this.btnAND.Checked = false;
            this.btnOR.Checked = false;
        }
        catch (Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
        }
        finally
        {
            this.updating = false;
        }
    }

    /// <summary>
    /// Validates every item and, if all pass, joins the item texts with single spaces into
    /// ResultQuery and closes. With an empty list, one condition is first added from the current
    /// editors.
    /// </summary>
    private void btnApply_Click(object sender, EventArgs e)
    {
        if (this.lstQuery.Items.Count == 0)
        {
            this.btnAdd_Click(null, null);
        }
        string query = "";
        for (int i = 0; i < this.lstQuery.Items.Count; i++)
        {
            string itemText = this.lstQuery.Items[i].Text.Trim();
            QueryCondition condition = (QueryCondition)this.lstQuery.Items[i].Tag;
            // On the first invalid item, that item is selected, a message is shown and the editor
            // at fault is focused, and the dialog stays open.
            if (string.IsNullOrEmpty(condition.Attribute))
            {
                this.lstQuery.SelectedIndex = i;
                FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("17"), MessageBoxIcon.Hand);
                this.cmbAttribute.Focus();
                return;
            }
            if (string.IsNullOrEmpty(condition.Operator))
            {
                this.lstQuery.SelectedIndex = i;
                FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("55"), MessageBoxIcon.Hand);
                this.cmbOperator.Focus();
                return;
            }
            // An empty value is accepted only for string and date attributes.
            if (string.IsNullOrEmpty(condition.Value) && !this.IsStringField(condition.Attribute) && !this.IsDateField(condition.Attribute))
            {
                this.lstQuery.SelectedIndex = i;
                FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("56"), MessageBoxIcon.Hand);
                this.cmbFieldValues.Focus();
                return;
            }
            if (i == 0)
            {
                query = itemText;
            }
            else
            {
                // Example: "a = 1" and "AND b = 2" join to "a = 1 AND b = 2", the form ParseQuery
                // splits again on the next load.
                query = query + " " + itemText;
            }
        }
        this.ResultQuery = query;
        this.applied = true;
        base.Close();
    }

    /// <summary>
    /// A user edit of the value replaces the selected item's condition with one built from the
    /// editors, and UpdateSelectedCondition reapplies the toggle states.
    /// </summary>
    private void cmbFieldValues_TextChanged(object sender, EventArgs e)
    {
        if (this.updating)
        {
            return;
        }
        if (this.lstQuery.SelectedIndex >= 0)
        {
            QueryCondition condition = this.CreateCondition();
            this.lstQuery.Items[this.lstQuery.SelectedIndex].Tag = condition;
            this.UpdateSelectedCondition();
        }
    }

    /// <summary>
    /// Same as cmbFieldValues_TextChanged, for a change of operator.
    /// </summary>
    private void cmbOperator_SelectedIndexChanged(object sender, EventArgs e)
    {
        if (this.updating)
        {
            return;
        }
        if (this.lstQuery.SelectedIndex >= 0)
        {
            QueryCondition condition = this.CreateCondition();
            this.lstQuery.Items[this.lstQuery.SelectedIndex].Tag = condition;
            this.UpdateSelectedCondition();
        }
    }

    private void btnRight_Click(object sender, EventArgs e)
    {
        this.UpdateSelectedCondition();
    }

    private void btnLeft_Click(object sender, EventArgs e)
    {
        this.UpdateSelectedCondition();
    }

    /// <summary>
    /// Swaps the selected item with the one below and follows it. The connector stays at its
    /// position: with "a = 1", "AND b = 2" selected at 0, the result is "b = 2", "AND a = 1".
    /// </summary>
    private void btnDown_Click(object sender, EventArgs e)
    {
        if (this.lstQuery.SelectedIndex < this.lstQuery.Items.Count - 1)
        {
            int selectedIndex = this.lstQuery.SelectedIndex;
            QueryCondition condition = (QueryCondition)this.lstQuery.Items[selectedIndex].Tag;
            string text = this.lstQuery.Items[selectedIndex].Text;
            this.lstQuery.Items[selectedIndex].Text = this.lstQuery.Items[selectedIndex + 1].Text;
            this.lstQuery.Items[selectedIndex].Tag = this.lstQuery.Items[selectedIndex + 1].Tag;
            if (selectedIndex == 0)
            {
                // The prefix removed from the new first item is put on the text moving down to
                // position 1.
                text = this.StripFirstConnector() + text;
            }
            this.lstQuery.Items[selectedIndex + 1].Tag = condition;
            this.lstQuery.Items[selectedIndex + 1].Text = text;
            this.lstQuery.SelectedIndex = selectedIndex + 1;
        }
    }

    /// <summary>
    /// Swaps the selected item with the one above and follows it. When the swap involves the first
    /// row, the connector is moved as in btnDown_Click.
    /// </summary>
    private void btnUp_Click(object sender, EventArgs e)
    {
        if (this.lstQuery.SelectedIndex > 0)
        {
            int selectedIndex = this.lstQuery.SelectedIndex - 1;
            QueryCondition condition = (QueryCondition)this.lstQuery.Items[selectedIndex].Tag;
            string text = this.lstQuery.Items[selectedIndex].Text;
            this.lstQuery.Items[selectedIndex].Text = this.lstQuery.Items[selectedIndex + 1].Text;
            this.lstQuery.Items[selectedIndex].Tag = this.lstQuery.Items[selectedIndex + 1].Tag;
            if (selectedIndex == 0)
            {
                text = this.StripFirstConnector() + text;
            }
            this.lstQuery.Items[selectedIndex + 1].Tag = condition;
            this.lstQuery.Items[selectedIndex + 1].Text = text;
            this.lstQuery.SelectedIndex = selectedIndex;
        }
    }

    /// <summary>
    /// Writes the toggle states into the selected condition, changing its Tag in place, and
    /// re-renders its text. The first item never gets a connector; later items get AND when btnAND
    /// is checked and OR otherwise, so exactly one is set.
    /// </summary>
    private void UpdateSelectedCondition()
    {
        if (this.lstQuery.SelectedIndex >= 0)
        {
            QueryCondition condition = (QueryCondition)this.lstQuery.Items[this.lstQuery.SelectedIndex].Tag;
            if (this.lstQuery.SelectedIndex > 0)
            {
                condition.SetAnd(this.btnAND.Checked);
                condition.SetOr(!condition.IsAnd());
            }
            else
            {
                condition.SetAnd(false);
                condition.SetOr(false);
            }
            condition.SetNot(this.btnNOT.Checked);
            condition.SetOpenBracket(this.btnLeft.Checked);
            condition.SetCloseBracket(this.btnRight.Checked);
            // Field brackets are used only when editing a DataTable, matching the "[name]" form
            // that TryParseCondition strips.
            condition.SetFieldBrackets(this.dataTable != null);
            string attributeName = condition.Attribute;
            // String, date and Boolean values are rendered quoted; numeric values are not.
            condition.SetQuoted((this.IsStringField(attributeName) || this.IsDateField(attributeName)) || this.IsBooleanField(attributeName));
            this.lstQuery.Items[this.lstQuery.SelectedIndex].Text = condition.ToString();
            this.lstQuery.Refresh();
        }
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing && this.components != null)
        {           
            this.components.Dispose();
        }
        base.Dispose(disposing);
    }

    /// <summary>
    /// Designer layout. Enter triggers Apply and Escape triggers Cancel through AcceptButton and
    /// CancelButton.
    /// </summary>
    private void InitializeComponent()
    {
        this.label1 = new System.Windows.Forms.Label();
        this.label2 = new System.Windows.Forms.Label();
        this.btnApply = new Nevron.UI.WinForm.Controls.NButton();
        this.btnCancel = new Nevron.UI.WinForm.Controls.NButton();
        this.labelValue = new System.Windows.Forms.Label();
        this.label3 = new System.Windows.Forms.Label();
        this.lstQuery = new ThemedListBox();
        this.btnDelete = new Nevron.UI.WinForm.Controls.NButton();
        this.btnClear = new Nevron.UI.WinForm.Controls.NButton();
        this.btnAdd = new Nevron.UI.WinForm.Controls.NButton();
        this.cmbFieldValues = new ComboBoxWithDefaultText();
        this.cmbAttribute = new ItemGridControl();
        this.cmbOperator = new ItemGridControl();
        this.btnNOT = new Nevron.UI.WinForm.Controls.NCheckBox();
        this.btnOR = new Nevron.UI.WinForm.Controls.NCheckBox();
        this.btnAND = new Nevron.UI.WinForm.Controls.NCheckBox();
        this.btnUp = new Nevron.UI.WinForm.Controls.NButton();
        this.btnDown = new Nevron.UI.WinForm.Controls.NButton();
        this.btnRight = new Nevron.UI.WinForm.Controls.NCheckBox();
        this.btnLeft = new Nevron.UI.WinForm.Controls.NCheckBox();
        this.SuspendLayout();

        // 
        // label1
        // 
        this.label1.AutoSize = true;
        this.label1.Location = new System.Drawing.Point(19, 222);
        this.label1.Name = "label1";
        this.label1.Size = new System.Drawing.Size(49, 13);
        this.label1.TabIndex = 1;
        this.label1.Text = "Attribute:";
        // 
        // label2
        // 
        this.label2.AutoSize = true;
        this.label2.Location = new System.Drawing.Point(167, 222);
        this.label2.Name = "label2";
        this.label2.Size = new System.Drawing.Size(51, 13);
        this.label2.TabIndex = 2;
        this.label2.Text = "Operator:";
        // 
        // btnApply
        // 
        this.btnApply.Location = new System.Drawing.Point(216, 301);
        this.btnApply.Name = "btnApply";
        this.btnApply.Size = new System.Drawing.Size(75, 23);
        this.btnApply.TabIndex = 15;
        this.btnApply.Text = "Apply";
        this.btnApply.Click += new System.EventHandler(this.btnApply_Click);
        // 
        // btnCancel
        // 
        this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
        this.btnCancel.Location = new System.Drawing.Point(297, 301);
        this.btnCancel.Name = "btnCancel";
        this.btnCancel.Size = new System.Drawing.Size(75, 23);
        this.btnCancel.TabIndex = 16;
        this.btnCancel.Text = "Cancel";
        this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
        // 
        // labelValue
        // 
        this.labelValue.AutoSize = true;
        this.labelValue.Location = new System.Drawing.Point(227, 222);
        this.labelValue.Name = "labelValue";
        this.labelValue.Size = new System.Drawing.Size(37, 13);
        this.labelValue.TabIndex = 17;
        this.labelValue.Text = "Value:";
        // 
        // label3
        // 
        this.label3.AutoSize = true;
        this.label3.Location = new System.Drawing.Point(19, 35);
        this.label3.Name = "label3";
        this.label3.Size = new System.Drawing.Size(38, 13);
        this.label3.TabIndex = 19;
        this.label3.Text = "Query:";
        // 
        // lstQuery
        // 
        this.lstQuery.CheckBoxDataMember = "";
        this.lstQuery.Location = new System.Drawing.Point(22, 51);
        this.lstQuery.Name = "lstQuery";
        this.lstQuery.Size = new System.Drawing.Size(350, 164);
        this.lstQuery.TabIndex = 6;
        this.lstQuery.SelectedIndexChanged += new System.EventHandler(this.lstQuery_SelectedIndexChanged);
        // 
        // btnDelete
        // 
        this.btnDelete.Location = new System.Drawing.Point(250, 22);
        this.btnDelete.Name = "btnDelete";
        this.btnDelete.Size = new System.Drawing.Size(58, 23);
        this.btnDelete.TabIndex = 4;
        this.btnDelete.Text = "Delete";
        this.btnDelete.Click += new System.EventHandler(this.btnDelete_Click);
        // 
        // btnClear
        // 
        this.btnClear.Location = new System.Drawing.Point(314, 22);
        this.btnClear.Name = "btnClear";
        this.btnClear.Size = new System.Drawing.Size(58, 23);
        this.btnClear.TabIndex = 5;
        this.btnClear.Text = "Clear all";
        this.btnClear.Click += new System.EventHandler(this.btnClear_Click);
        // 
        // btnAdd
        // 
        this.btnAdd.Location = new System.Drawing.Point(128, 22);
        this.btnAdd.Name = "btnAdd";
        this.btnAdd.Size = new System.Drawing.Size(58, 23);
        this.btnAdd.TabIndex = 1;
        this.btnAdd.Text = "Add";
        this.btnAdd.Click += new System.EventHandler(this.btnAdd_Click);
        // 
        // cmbFieldValues
        // 
        this.cmbFieldValues.DefaultText = null;
        this.cmbFieldValues.Editable = true;
        this.cmbFieldValues.ListProperties.CheckBoxDataMember = "";
        this.cmbFieldValues.ListProperties.DataSource = null;
        this.cmbFieldValues.ListProperties.DisplayMember = "";
        this.cmbFieldValues.Location = new System.Drawing.Point(230, 236);
        this.cmbFieldValues.Name = "cmbFieldValues";
        this.cmbFieldValues.Size = new System.Drawing.Size(142, 22);
        this.cmbFieldValues.TabIndex = 9;
        // 
        // cmbAttribute
        // 
        this.cmbAttribute.IsHighlighted(false);
        this.cmbAttribute.HighlightColor(System.Drawing.Color.White);
        this.cmbAttribute.Caption(null);
        this.cmbAttribute.PopupWidth(141);
        this.cmbAttribute.IsActive(true);
        this.cmbAttribute.Location = new System.Drawing.Point(22, 236);
        this.cmbAttribute.Name = "cmbAttribute";
        this.cmbAttribute.Size = new System.Drawing.Size(141, 22);
        this.cmbAttribute.TabIndex = 7;
        this.cmbAttribute.SelectedIndexChanged(new System.EventHandler(this.cmbAttribute_SelectedIndexChanged));
        // 
        // cmbOperator
        // 
        this.cmbOperator.IsHighlighted(false);
        this.cmbOperator.HighlightColor(System.Drawing.Color.White);
        this.cmbOperator.Caption(null);
        this.cmbOperator.PopupWidth(55);
        this.cmbOperator.IsActive(true);
        this.cmbOperator.Location = new System.Drawing.Point(169, 236);
        this.cmbOperator.Name = "cmbOperator";
        this.cmbOperator.Size = new System.Drawing.Size(55, 22);
        this.cmbOperator.TabIndex = 8;
        // 
        // btnNOT
        // 
        this.btnNOT.Appearance = System.Windows.Forms.Appearance.Button;
        this.btnNOT.ButtonProperties.BorderOffset = 2;
        this.btnNOT.Location = new System.Drawing.Point(132, 264);
        this.btnNOT.Name = "btnNOT";
        this.btnNOT.Size = new System.Drawing.Size(49, 23);
        this.btnNOT.TabIndex = 12;
        this.btnNOT.Text = FormBuildQuery.NotKeyword;
        this.btnNOT.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
        this.btnNOT.Click += new System.EventHandler(this.btnNOT_Click);
        // 
        // btnOR
        // 
        this.btnOR.Appearance = System.Windows.Forms.Appearance.Button;
        this.btnOR.ButtonProperties.BorderOffset = 2;
        this.btnOR.Location = new System.Drawing.Point(77, 264);
        this.btnOR.Name = "btnOR";
        this.btnOR.Size = new System.Drawing.Size(49, 23);
        this.btnOR.TabIndex = 11;
        this.btnOR.Text = FormBuildQuery.OrKeyword;
        this.btnOR.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
        this.btnOR.Click += new System.EventHandler(this.btnOR_Click);
        // 
        // btnAND
        // 
        this.btnAND.Appearance = System.Windows.Forms.Appearance.Button;
        this.btnAND.ButtonProperties.BorderOffset = 2;
        this.btnAND.Location = new System.Drawing.Point(22, 264);
        this.btnAND.Name = "btnAND";
        this.btnAND.Size = new System.Drawing.Size(49, 23);
        this.btnAND.TabIndex = 10;
        this.btnAND.Text = FormBuildQuery.AndKeyword;
        this.btnAND.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
        this.btnAND.Click += new System.EventHandler(this.btnAND_Click);
        // 
        // btnUp
        // 
        this.btnUp.Location = new System.Drawing.Point(192, 22);
        this.btnUp.Name = "btnUp";
        this.btnUp.Size = new System.Drawing.Size(23, 23);
        this.btnUp.TabIndex = 2;
        // 
        // btnDown
        // 
        this.btnDown.Location = new System.Drawing.Point(221, 22);
        this.btnDown.Name = "btnDown";
        this.btnDown.Size = new System.Drawing.Size(23, 23);
        this.btnDown.TabIndex = 3;
        // 
        // btnRight
        // 
        this.btnRight.Appearance = System.Windows.Forms.Appearance.Button;
        this.btnRight.ButtonProperties.BorderOffset = 2;
        this.btnRight.Location = new System.Drawing.Point(216, 264);
        this.btnRight.Name = "btnRight";
        this.btnRight.Size = new System.Drawing.Size(23, 23);
        this.btnRight.TabIndex = 14;
        this.btnRight.Text = ")";
        this.btnRight.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
        // 
        // btnLeft
        // 
        this.btnLeft.Appearance = System.Windows.Forms.Appearance.Button;
        this.btnLeft.ButtonProperties.BorderOffset = 2;
        this.btnLeft.Location = new System.Drawing.Point(187, 264);
        this.btnLeft.Name = "btnLeft";
        this.btnLeft.Size = new System.Drawing.Size(23, 23);
        this.btnLeft.TabIndex = 13;
        this.btnLeft.Text = "(";
        this.btnLeft.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
        // 
        // FormBuildQuery
        // 
        this.AcceptButton = this.btnApply;
        this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
        this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        this.CancelButton = this.btnCancel;
        this.ClientSize = new System.Drawing.Size(396, 336);
        this.Controls.Add(this.btnRight);
        this.Controls.Add(this.btnLeft);
        this.Controls.Add(this.btnDown);
        this.Controls.Add(this.btnUp);
        this.Controls.Add(this.btnAND);
        this.Controls.Add(this.btnOR);
        this.Controls.Add(this.btnNOT);
        this.Controls.Add(this.cmbOperator);
        this.Controls.Add(this.cmbAttribute);
        this.Controls.Add(this.cmbFieldValues);
        this.Controls.Add(this.btnAdd);
        this.Controls.Add(this.btnDelete);
        this.Controls.Add(this.btnClear);
        this.Controls.Add(this.lstQuery);
        this.Controls.Add(this.label3);
        this.Controls.Add(this.labelValue);
        this.Controls.Add(this.btnCancel);
        this.Controls.Add(this.btnApply);
        this.Controls.Add(this.label2);
        this.Controls.Add(this.label1);
        this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.Fixed3D;
        this.MaximizeBox = false;
        this.MinimizeBox = false;
        this.Name = "FormBuildQuery";
        this.ShowIcon = false;
        this.ShowInTaskbar = false;
        this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
        this.Text = "Query Builder";
        this.ResumeLayout(false);
        this.PerformLayout();

    }

    /// <summary>
    /// Parses one condition piece such as "AND (name = 'Oak')" into attribute "name", operator "=",
    /// value "Oak", with the And, OpenBracket, CloseBracket and Quoted flags set. Returns false,
    /// with result null, when no operator is found.
    /// </summary>
    internal static bool TryParseCondition(string conditionText, out QueryCondition result)
    {
        // Two-character operators come before their one-character prefixes so that, on a tie in
        // position, the earliest-listed one wins. Example: in "x >= 5", ">=" and ">" both sit at 2
        // and ">=" is kept.
        string[] operators = new string[]
        {
            ">=",
            "<=",
            "=",
            "<>",
            ">",
            "<",
            "like"
        };
        int[] operatorIndexes = new int[operators.Length];
        string attribute;
        string op;
        string value;
        // Collects the parsed flags; it is passed as the last argument when the result is built.
        QueryCondition flags = new QueryCondition(attribute = "", op = "", value = "", null);
        result = null;
        // Only whole-word leading connectors are removed, so an attribute merely starting with
        // those letters is kept.
        if (Regex.IsMatch(conditionText, "^" + FormBuildQuery.AndKeyword + @"\b"))
        {
            conditionText = conditionText.Substring(FormBuildQuery.AndKeyword.Length).Trim();
            flags.SetAnd(true);
        }
        if (Regex.IsMatch(conditionText, "^" + FormBuildQuery.OrKeyword + @"\b"))
        {
            conditionText = conditionText.Substring(FormBuildQuery.OrKeyword.Length).Trim();
            flags.SetOr(true);
        }
        for (int i = 0; i < operators.Length; i++)
        {
            int index = conditionText.IndexOf(operators[i]);
            // An operator at position 0 is ignored, since an attribute must come before it.
            if (index > 0)
            {
                operatorIndexes[i] = index;
            }
            else
            {
                operatorIndexes[i] = -1;
            }
        }
        int operatorIndex = -1;
        // Starts beyond any possible index so the first operator found always replaces it.
        int earliest = conditionText.Length * 2;
        for (int i = 0; i < operatorIndexes.Length; i++)
        {
            if (operatorIndexes[i] >= 0 && operatorIndexes[i] < earliest)
            {
                earliest = operatorIndexes[i];
                operatorIndex = i;
            }
        }
        if (operatorIndex < 0)
        {
            return false;
        }
        op = operators[operatorIndex];
        attribute = conditionText.Substring(0, operatorIndexes[operatorIndex]).Trim();
        // Every whole-word occurrence of NOT in the attribute text is removed, not only a leading one.
        if (Regex.IsMatch(attribute, @"\b" + FormBuildQuery.NotKeyword + @"\b"))
        {
            attribute = Regex.Replace(attribute, @"\b" + FormBuildQuery.NotKeyword + @"\b", string.Empty).Trim();
            flags.SetNot(true);
        }
        // Checked after NOT removal, so "NOT (x" becomes "(x" and then "x" with the open-bracket
        // flag.
        if (attribute.StartsWith("("))
        {
            attribute = attribute.Substring(1);
            flags.SetOpenBracket(true);
        }
        // Square brackets mark a DataTable field name; they are removed and recorded as a flag.
        if (attribute.StartsWith("[") && attribute.EndsWith("]"))
        {
            attribute = attribute.Substring(1, attribute.Length - 2);
            flags.SetFieldBrackets(true);
        }
        // The trailing ")" is stripped before the quotes, so "'Oak')" becomes "'Oak'" with
        // CloseBracket, and then "Oak" with Quoted.
        value = conditionText.Substring(operatorIndexes[operatorIndex] + op.Length).Trim();
        if (value.EndsWith(")"))
        {
            value = value.Substring(0, value.Length - 1);
            flags.SetCloseBracket(true);
        }
        if (value.StartsWith("'") && value.EndsWith("'"))
        {
            value = value.Substring(1, value.Length - 2);
            flags.SetQuoted(true);
        }
        result = new QueryCondition(attribute, op, value, flags);
        return true;
    }
}
