/*
 * Lets the user pick a vector layer, build a simple "attribute operator value" query from three
 * combos or type a free query, and then select the matching shapes on the map or list them in a
 * grid. Load places the window and fills the layer gallery. Shown attaches the sync handlers,
 * loads stored queries and fits the controls to the current layer. After that, combo changes
 * rebuild the query text through UpdateQueryFromControls, and edits to the text are parsed back
 * into the combos by txtQuery_TextChanged, with isUpdating keeping the two directions from
 * re-entering each other. Select, Select within and List send the query to SelectByNames,
 * SelectInAllModelLayers or SelectInCurrentLayer. Per-layer query text and check states go back to
 * FormMain when the layer changes or the form closes, and stored queries persist in the project
 * ini file.
 */
using Nevron.GraphicsCore;
using Nevron.UI.WinForm.Controls;
using PCSWMM.Utility;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using TatukGIS.NDK;

/// <summary>
/// Both panels live on one form, pnlFirst for building and selecting and pnlAnalyze for the result
/// list; only one is shown at a time, and ClientSize is reset to fit whichever is visible.
/// </summary>
public class FormSelect : HelpAwareForm
{
    /// <summary>
    /// Static, so every instance shares it: FormSelect_FormClosing writes it and FormSelect_Load
    /// applies it, and a reopened form appears where the last one closed.
    /// </summary>
    private static Point lastLocation;

    /// <summary>
    /// Stays false until the first Load of the process, which asks MapPanel.method_237 for a
    /// position; later loads reuse lastLocation instead.
    /// </summary>
    private static bool locationInitialized;

    /// <summary>
    /// Text that marks a name-list query such as Name IN (J1, J2); queries starting with it, in any
    /// letter case, go to SelectByNames rather than to the expression search.
    /// </summary>
    private const string NameListPrefix = "Name IN (";

    /// <summary>
    /// Ini section that holds stored queries, one key per query name with the query text as its
    /// value.
    /// </summary>
    internal const string SavedQueriesSection = "Saved Queries";

    /// <summary>
    /// Cap on distinct values gathered for the value combo: scanning stops once the count passes
    /// it, that is at 1001 distinct values, and a trailing marker item is appended.
    /// </summary>
    internal const int MaxDistinctValues = 1000;

    private FormMain formMain;

    /// <summary>
    /// Layer that single-layer queries run against. SelectInLayer and DeselectOtherLayers reassign
    /// it while they loop, so after an all-layer search it holds the last layer they visited.
    /// </summary>
    private TGIS_LayerVector currentLayer;

    /// <summary>
    /// Query text put into the box by UpdateForCurrentLayer; btnClose_Click copies the box into it
    /// on close, so callers can read it back or preset it.
    /// </summary>
    internal string queryText;

    /// <summary>
    /// Stored queries keyed by name, with case-insensitive keys in the initial instance; Shown
    /// replaces it with what gclass1_0.LoadSavedQueries returns when gclass1_0 is set.
    /// </summary>
    private System.Collections.Generic.Dictionary<string, string> savedQueries;

    /// <summary>
    /// Set while the code itself changes the combos or the query text, so the change handlers
    /// return early and the text-to-combo and combo-to-text sync does not loop.
    /// </summary>
    private bool isUpdating;

    /// <summary>
    /// Set just before a stored query's text is put in the box, so txtQuery_TextChanged skips
    /// searching the stored list for it; that handler clears it again.
    /// </summary>
    private bool isApplyingSavedQuery;

    /// <summary>
    /// True when the current layer is a known model layer or a subcatchment layer; it picks the
    /// grid's column layout and gates the all-layers search in RunSelection and RunAnalysis.
    /// </summary>
    private bool isModelLayer;

    /// <summary>
    /// When set before Shown, it is wrapped as Name IN (...) in the query box and the save-name
    /// prompt opens at once.
    /// </summary>
    internal string preloadedQuery;

    /// <summary>
    /// Fields of the current layer plus three computed columns, in the same order as cmbAttribute's
    /// items; txtQuery_TextChanged uses a position in this list as the combo index.
    /// </summary>
    internal System.Collections.Generic.List<ColumnInfo2> attributeList;

    /// <summary>
    /// Localized title plus separator; the layer name or the all-layers caption is appended to it
    /// for the window title.
    /// </summary>
    private readonly string titlePrefix = Localizer2.GetLocalizedString("1294") + AppConstants.ColonSeparator();

    private Nevron.UI.WinForm.Controls.NCommand saveQueryCommand;

    private Nevron.UI.WinForm.Controls.NCommand deleteQueryCommand;

    /// <summary>
    /// Built in FormSelect_Load; AddShape, SelectAll and Report rely on it for list rows, column
    /// layout and report output.
    /// </summary>
    private ShapeListController listController;

    /// <summary>
    /// Running union of the per-layer selection extents during an all-layer search;
    /// ExtendSelectionExtent treats an extent whose XMax is below XMin as empty.
    /// </summary>
    private TGIS_Extent selectionExtent;

    private System.ComponentModel.IContainer components;

    private System.Windows.Forms.Label lblAttr;

    private System.Windows.Forms.Label lblOperator;

    private Nevron.UI.WinForm.Controls.NButton btnSelect;

    private Nevron.UI.WinForm.Controls.NButton btnCancel;

    private System.Windows.Forms.Label labelValue;

    private System.Windows.Forms.Label lblQuery2;

    private Nevron.UI.WinForm.Controls.NButton btnBuild;

    internal CaptionTextBox txtQuery;

    private ItemGridControl cmbAttribute;

    internal ItemGridControl cmbOperator;

    private Nevron.UI.WinForm.Controls.NCheckBox chkCenterSelection;

    internal ComboBoxWithDefaultText cmbField;

    private Nevron.UI.WinForm.Controls.NCheckBox chkAllSWMM5;

    private StyledToolbar barCommands;

    private ItemGridControl cmbSavedQuery;

    private System.Windows.Forms.Label lblFavorite;

    private System.Windows.Forms.Panel pnlAnalyze;

    private Nevron.UI.WinForm.Controls.NButton btnAnalyze;

    private Nevron.UI.WinForm.Controls.NListView grid;

    private Nevron.UI.WinForm.Controls.NButton btnSelectAll;

    private Nevron.UI.WinForm.Controls.NCheckBox chkShowProfile;

    private System.Windows.Forms.Label lblSummary;

    private Nevron.UI.WinForm.Controls.NCheckBox chkCenterSelection2;

    private Nevron.UI.WinForm.Controls.NButton btnBack;

    private Nevron.UI.WinForm.Controls.NButton btnReport;

    private Nevron.UI.WinForm.Controls.NButton btnClose;

    private System.Windows.Forms.Label label5;

    private System.Windows.Forms.Label lblQuery;

    private System.Windows.Forms.Panel pnlFirst;

    private Nevron.UI.WinForm.Controls.NButton btnSelectIn;

    private System.Windows.Forms.Label lblLayer;

    private LayerGalleryPanel2 cmbLayers;

    private Nevron.UI.WinForm.Controls.NButton btnRefresh;

    /// <summary>
    /// Does layout work only; layers, stored queries and handlers wait for Load and Shown.
    /// </summary>
    public FormSelect(FormMain mainForm)
    {
        HelpTopic = 164;
        formMain = mainForm;
        attributeList = new System.Collections.Generic.List<ColumnInfo2>();
        InitializeComponent();
        setText();
        FormMain.ApplyButtonTheme(this);
        savedQueries = new System.Collections.Generic.Dictionary<string, string>(System.StringComparer.InvariantCultureIgnoreCase);
        // Starts on the query panel: the grid and the analyze panel are hidden and the client area
        // is sized to pnlFirst.
        btnBack_Click(null, null);
        // The owner is the viewer's top-level form when that is a Form, and the main form
        // otherwise.
        if (formMain.tgis_ViewerWnd_0.TopLevelControl is System.Windows.Forms.Form)
        {
            Owner = (System.Windows.Forms.Form)formMain.tgis_ViewerWnd_0.TopLevelControl;
        }
        else
        {
            Owner = formMain;
        }
        // If the localized query label plus 6 px would run past the query box, it is moved so that
        // it ends 6 px before the box; for example, a label at X 22 with 50 px of text gives 78,
        // which is more than 68, so its X becomes 68 minus its width minus 6.
        int labelRight = AppHelpers.MeasureTextWidth(lblQuery2.Text, lblQuery2.Font) + lblQuery2.Location.X + 6;
        if (labelRight > txtQuery.Location.X)
        {
            lblQuery2.Location = new System.Drawing.Point(txtQuery.Location.X - lblQuery2.Width - 6, lblQuery2.Location.Y);
        }
        btnSelectIn.Click += new System.EventHandler(btnSelectIn_Click);
        // Right-aligns the six field labels so they end 6 px left of the layer gallery.
        AppHelpers.AlignControlsRight(new System.Windows.Forms.Control[6]
        {
            lblLayer,
            lblAttr,
            lblOperator,
            labelValue,
            lblFavorite,
            lblQuery2
        }, cmbLayers.Location.X - 6);
        // When the localized "select within" text plus 8 px is wider than its button, the panel
        // grows by the difference and five buttons take that width; for example, 90 px of text
        // gives 98, so the panel gains 98 - 75 = 23 px.
        labelRight = AppHelpers.MeasureTextWidth(btnSelectIn.Text, btnSelectIn.Font) + 8;
        if (labelRight > btnSelectIn.Width)
        {
            pnlFirst.Width += labelRight - btnSelect.Width;
            btnSelectIn.Width = labelRight;
            btnSelect.Width = labelRight;
            btnAnalyze.Width = labelRight;
            btnBuild.Width = labelRight;
            btnCancel.Width = labelRight;
        }
        cmbLayers.Caption(Localizer2.GetLocalizedString("1295"));
        AcceptButton = btnSelect;
        CancelButton = btnCancel;
        // Keeps the editable value combo the same height as the operator combo beside it.
        cmbField.Height = cmbOperator.Height;
        labelRight = AppHelpers.MeasureTextWidth(btnSelectAll.Text, btnSelectAll.Font) + 12;
        if (labelRight > btnSelectAll.Width)
        {
            btnSelectAll.Width = labelRight;
        }
        // Places the save and delete toolbar right of the stored-query combo.
        LayoutHelpers.AlignRightOf(barCommands, cmbSavedQuery);
    }

    /// <summary>
    /// Replaces the designer captions with localized text; the two query labels share one string,
    /// and chkAllSWMM5's text goes through ModelConstants.ToLegacyTitle.
    /// </summary>
    protected override void setText()
    {
        lblAttr.Text = Localizer2.GetLocalizedString("108") + AppConstants.ColonSeparator();
        lblOperator.Text = Localizer2.GetLocalizedString("1070") + AppConstants.ColonSeparator();
        btnSelect.Text = Localizer2.GetLocalizedString("1285");
        btnCancel.Text = Localizer2.GetLocalizedString("199");
        labelValue.Text = Localizer2.GetLocalizedString("109") + AppConstants.ColonSeparator();
        btnBuild.Text = Localizer2.GetLocalizedString("1286");
        chkCenterSelection.Text = Localizer2.GetLocalizedString("1287");
        chkAllSWMM5.Text = ModelConstants.ToLegacyTitle(Localizer2.GetLocalizedString("1288"), false);
        lblFavorite.Text = Localizer2.GetLocalizedString("1289");
        btnRefresh.Text = Localizer2.GetLocalizedString("198");
        btnSelectAll.Text = Localizer2.GetLocalizedString("13");
        chkShowProfile.Text = Localizer2.GetLocalizedString("654");
        chkCenterSelection2.Text = chkCenterSelection.Text;
        btnBack.Text = Localizer2.GetLocalizedString("1290");
        btnReport.Text = Localizer2.GetLocalizedString("1291");
        btnClose.Text = Localizer2.GetLocalizedString("168");
        lblQuery2.Text = (label5.Text = Localizer2.GetLocalizedString("6107") + AppConstants.ColonSeparator());
        btnAnalyze.Text = Localizer2.GetLocalizedString("1292");
        lblLayer.Text = Localizer2.GetLocalizedString("1035");
        btnSelectIn.Text = Localizer2.GetLocalizedString("1293");
        Text = Localizer2.GetLocalizedString("1294");
    }

    /// <summary>
    /// Applies the palette, creates the list controller and places the window; the sync handlers
    /// are attached later, in Shown.
    /// </summary>
    private void FormSelect_Load(object sender, System.EventArgs e)
    {
        Nevron.UI.WinForm.Controls.NUIManager.ApplyPalette(this);
        BackColor = Nevron.UI.WinForm.Controls.NUIManager.Palette.Control;
        listController = new ShapeListController(grid, chkCenterSelection2, chkShowProfile);
        btnSelectAll.Click += new System.EventHandler(btnSelectAll_Click);
        btnReport.Click += new System.EventHandler(btnReport_Click);
        saveQueryCommand.Properties.Text = Localizer2.GetLocalizedString("1296");
        saveQueryCommand.Properties.TooltipText = Localizer2.GetLocalizedString("1297");
        deleteQueryCommand.Properties.Text = Localizer2.GetLocalizedString("1298");
        deleteQueryCommand.Properties.TooltipText = Localizer2.GetLocalizedString("1299");
        // Any failure while computing or applying the remembered position leaves the default
        // location.
        try
        {
            if (!locationInitialized)
            {
                lastLocation = formMain.MapPanel.method_237(this);
                locationInitialized = true;
            }

            Location = lastLocation;
        }
        catch
        {
        }
        lblSummary.Text = null;
        // The gallery is filled before its selection handler is attached, so the fill does not
        // reach cmbLayers_SelectedIndexChanged.
        PopulateLayerList(cmbLayers, false);
        cmbLayers.SelectedIndexChanged(new System.EventHandler(cmbLayers_SelectedIndexChanged));
        // Sizes the client area to pnlFirst and parks pnlAnalyze hidden at (0, 6), where
        // ShowAnalyzePanel later displays it in the same space.
        ClientSize = new System.Drawing.Size(pnlFirst.Location.X + pnlFirst.Width, pnlFirst.Location.Y + pnlFirst.Height);
        pnlAnalyze.Location = new System.Drawing.Point(0, 6);
        pnlAnalyze.Visible = false;
    }

    /// <summary>
    /// Shared by other forms. Without the SWMM or EPANET engine, it lists every vector layer that
    /// has a path and, when requireFields is set, at least one field. With either engine, the known
    /// model layers are loaded first in GetLayerNames order, and then other vector layers with a
    /// path that are not known model names are appended as text. The current layer's name is shown
    /// at the end, and any error goes to an error dialog.
    /// </summary>
    internal static void PopulateLayerList(LayerGalleryPanel2 layerList, bool requireFields)
    {
        TGIS_LayerVector item;
        try
        {
            layerList.items.Clear();
            layerList.SelectedItemIndex = -1;
            FormMain mainForm = AppContext.MainForm;
            if (!mainForm.IsSwmmEngine() && !mainForm.IsEpanetEngine())
            {
                for (int i = 0; i < mainForm.tgis_ViewerWnd_0.Items.Count; i++)
                {
                    TGIS_LayerVector tGIS_LayerVector = mainForm.tgis_ViewerWnd_0.Items[i] as TGIS_LayerVector;
                    if (tGIS_LayerVector != null && !string.IsNullOrEmpty(tGIS_LayerVector.Path) && (!requireFields || tGIS_LayerVector.Fields.Count != 0))
                    {
                        layerList.items.AddText(tGIS_LayerVector.Name);
                    }
                }
            }
            else
            {
                string[] array = mainForm.GetLayerNames();
                for (int j = 0; j < array.Length; j++)
                {
                    // Names from GetLayerNames that the viewer does not hold are skipped.
                    item = (TGIS_LayerVector)mainForm.tgis_ViewerWnd_0.Get(array[j]);
                    if (item != null)
                    {
                        layerList.LoadLayer(item);
                    }
                }
                List<string> list = new List<string>();
                for (int j = 0; j < mainForm.tgis_ViewerWnd_0.Items.Count; j++)
                {
                    TGIS_LayerVector tGIS_LayerVector2 = mainForm.tgis_ViewerWnd_0.Items[j] as TGIS_LayerVector;
                    if (tGIS_LayerVector2 != null && !string.IsNullOrEmpty(tGIS_LayerVector2.Path) && !mainForm.IsKnownLayerName(tGIS_LayerVector2.Name) && (!requireFields || tGIS_LayerVector2.Fields.Count != 0))
                    {
                        list.Add(tGIS_LayerVector2.Name);
                    }
                }
                if (list.Count > 0)
                {
                    layerList.SelectedItemIndex = layerList.items.method_2() - 1;
                    for (int j = 0; j < list.Count; j++)
                    {
                        layerList.items.AddText(list[j]);
                    }
                }
            }
            // Shows the main form's current layer in the gallery when it is a vector layer.
            if (mainForm.GetCurrentLayer() != null)
            {
                TGIS_LayerVector tGIS_LayerVector3 = mainForm.GetCurrentLayer() as TGIS_LayerVector;
                if (tGIS_LayerVector3 != null)
                {
                    layerList.DisplayText(tGIS_LayerVector3.Name);
                }
            }
        }
        catch (Exception e)
        {
            AppHelpers.ShowErrorDialog(e, null);
        }
    }

    /// <summary>
    /// Handlers are attached here, after Load, so the setup done before this point does not trigger
    /// the sync logic. UpdateForCurrentLayer runs before the stored queries are added, so the text
    /// it sets is parsed into the combos while the stored-query combo is still empty.
    /// </summary>
    private void FormSelect_Shown(object sender, System.EventArgs e)
    {
        try
        {
            Refresh();
            saveQueryCommand.Click += new Nevron.UI.WinForm.Controls.CommandEventHandler(saveQueryCommand_Click);
            deleteQueryCommand.Click += new Nevron.UI.WinForm.Controls.CommandEventHandler(deleteQueryCommand_Click);
            cmbSavedQuery.SelectedIndexChanged(new System.EventHandler(cmbSavedQuery_SelectedIndexChanged));
            cmbAttribute.SelectedIndexChanged(new System.EventHandler(cmbAttribute_SelectedIndexChanged));
            cmbOperator.SelectedIndexChanged(new System.EventHandler(cmbOperator_SelectedIndexChanged));
            txtQuery.TextChanged += new System.EventHandler(txtQuery_TextChanged);
            cmbField.SelectedIndexChanged += new System.EventHandler(cmbField_SelectedIndexChanged);
            cmbField.EditControl.TextChanged += new System.EventHandler(cmbField_TextChanged);
            UpdateForCurrentLayer();
            if (cmbField.Enabled)
            {
                cmbField.Focus();
            }
            else
            {
                cmbLayers.Focus();
            }
            // Without gclass1_0, the empty dictionary from the constructor stays.
            if (formMain.gclass1_0 != null)
            {
                savedQueries = formMain.gclass1_0.LoadSavedQueries();
            }
            foreach (string key in savedQueries.Keys)
            {
                cmbSavedQuery.items.AddText(key);
            }
            // A preloaded list of names becomes a name-list query, and the save prompt opens at
            // once so it can be stored under a name.
            if (!string.IsNullOrEmpty(preloadedQuery))
            {
                txtQuery.Text = "Name IN (" + preloadedQuery + ")";
                saveQueryCommand_Click(null, null);
            }
            AppHelpers.ResizeCheckAndRadioButtons(pnlAnalyze);
            AppHelpers.ResizeCheckAndRadioButtons(pnlFirst);
        }
        catch (Exception ex)
        {
            // Failures during setup are written to the console only.
            System.Console.Write(ex.ToString());
        }
    }

    private void cmbSavedQuery_SelectedIndexChanged(object sender, System.EventArgs e)
    {
        // Ignored while saveQueryCommand_Click or the sync code refills or reselects this combo.
        if (isUpdating)
        {
            return;
        }
        if (cmbSavedQuery.SelectedIndex() >= 0)
        {
            string key = cmbSavedQuery.Text;
            if (savedQueries.ContainsKey(key))
            {
                savedQueries.TryGetValue(key, out var value);
                // Flags the change so txtQuery_TextChanged does not search the stored list for the
                // text it has just taken from it.
                isApplyingSavedQuery = true;
                txtQuery.Text = value;
            }
            chkAllSWMM5.Enabled = true;
        }
    }

    /// <summary>
    /// A blank or whitespace-only query shows a message and nothing is stored. Otherwise the name
    /// prompt opens with the current stored-query name as its default.
    /// </summary>
    private void saveQueryCommand_Click(object sender, Nevron.UI.WinForm.Controls.CommandEventArgs e)
    {
        string text = txtQuery.Text;
        if (text != null && text.Trim().Length != 0)
        {
            text = Localizer2.GetLocalizedString("1296");
            if (PromptQueryName(savedQueries, this, text, cmbSavedQuery.Text, out var queryName))
            {
                // PromptQueryName has already removed any entry with this name after an overwrite
                // was confirmed, so Add does not meet a duplicate key.
                savedQueries.Add(queryName, txtQuery.Text);
                new IniFile(ProjectFile.GetIniFilePath()).WriteSetting("Saved Queries", queryName, txtQuery.Text);
                // The combo is rebuilt under isUpdating so its selection handler does not reload
                // the query text while items are cleared and re-added.
                isUpdating = true;
                cmbSavedQuery.items.Clear();
                foreach (string key in savedQueries.Keys)
                {
                    cmbSavedQuery.items.AddText(key);
                }
                cmbSavedQuery.DisplayText(queryName);
                isUpdating = false;
            }
        }
        else
        {
            FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("1300"), MessageBoxIcon.Hand);
        }
    }
    /// <summary>
    /// Shows FormInput with the existing names and returns true only for an OK result whose name
    /// has no '=' (the ini key-value separator) and is either new or confirmed for overwrite. On
    /// true, any old entry under that name is removed so the caller can Add. queryName holds the
    /// dialog's text even when false is returned.
    /// </summary>
    internal static bool PromptQueryName(System.Collections.Generic.Dictionary<string, string> queries, Form owner, string caption, string defaultName, out string queryName)
    {
        queryName = null;
        List<string> list = new List<string>();
        foreach (string key in queries.Keys)
        {
            list.Add(key);
        }
        FormInput formInput = new FormInput(owner, caption, Localizer2.GetLocalizedString("22"));
        formInput.bool_2 = true;
        formInput.list_0 = list;
        formInput.string_0 = defaultName;
        formInput.bool_1 = true;
        DialogResult dialogResult = formInput.ShowDialog();
        queryName = formInput.string_0;
        formInput.Dispose();
        if (dialogResult != DialogResult.OK)
        {
            return false;
        }
        if (queryName.IndexOf('=') >= 0)
        {
            FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("1301"), MessageBoxIcon.Hand);
            return false;
        }
        if (queries.ContainsKey(queryName) && FormMessage.ShowTextWithKindAndIcon(string.Format(Localizer2.GetLocalizedString("1302"), queryName), MessageButtons.YesNo, MessageBoxIcon.Question) != DlgResult.Yes)
        {
            return false;
        }
        queries.Remove(queryName);
        return true;
    }

    /// <summary>
    /// Asks for confirmation, then removes the entry from the dictionary and the combo after
    /// clearing the selection. The whole ini section is deleted and rewritten from the remaining
    /// dictionary, so the file mirrors it.
    /// </summary>
    private void deleteQueryCommand_Click(object sender, Nevron.UI.WinForm.Controls.CommandEventArgs e)
    {
        if (cmbSavedQuery.SelectedIndex() >= 0)
        {
            string text = string.Format(Localizer2.GetLocalizedString("1303"), cmbSavedQuery.Text);
            if (FormMessage.ShowTextWithKindAndIcon(text, MessageButtons.YesNo, MessageBoxIcon.Question) == DlgResult.Yes)
            {
                text = cmbSavedQuery.Text;
                if (savedQueries.ContainsKey(text))
                {
                    savedQueries.Remove(text);
                    cmbSavedQuery.SelectedIndex(-1);
                    cmbSavedQuery.items.RemoveText(text);
                    IniFile iniFile = new IniFile(ProjectFile.GetIniFilePath());
                    iniFile.DeleteSection("Saved Queries");
                    foreach (KeyValuePair<string, string> item in savedQueries)
                    {
                        iniFile.WriteSetting("Saved Queries", item.Key, item.Value);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Wired to both close buttons; the query text is kept in queryText before closing.
    /// </summary>
    private void btnClose_Click(object sender, System.EventArgs e)
    {
        queryText = txtQuery.Text;
        Close();
    }

    /// <summary>
    /// Looks the field up on currentLayer; a missing field, a null field info or any exception
    /// gives false.
    /// </summary>
    private bool IsDateField(string fieldName)
    {
        try
        {
            TGIS_FieldInfo tGIS_FieldInfo = currentLayer.FieldInfo(currentLayer.FindField(fieldName));
            if (tGIS_FieldInfo != null && tGIS_FieldInfo.FieldType == TGIS_FieldType.Date)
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

    private bool IsBooleanField(string fieldName)
    {
        try
        {
            TGIS_FieldInfo tGIS_FieldInfo = currentLayer.FieldInfo(currentLayer.FindField(fieldName));
            if (tGIS_FieldInfo != null && tGIS_FieldInfo.FieldType == TGIS_FieldType.Boolean)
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
    /// Unlike the two checks above, a negative FindField index returns false before FieldInfo is
    /// called.
    /// </summary>
    private bool IsStringField(string fieldName)
    {
        try
        {
            int i = currentLayer.FindField(fieldName);
            if (i < 0)
            {
                return false;
            }
            if (currentLayer.FieldInfo(i).FieldType == TGIS_FieldType.String)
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
    /// Fills the value combo with the distinct values of the chosen attribute and rebuilds the
    /// operator list. Values are read from every shape of the main form's current vector layer, and
    /// the keys are compared case-insensitively, so "Abc" and "ABC" keep only the first one seen.
    /// </summary>
    private void cmbAttribute_SelectedIndexChanged(object sender, System.EventArgs e)
    {
        if (cmbAttribute.SelectedIndex() < 0)
        {
            return;
        }
        try
        {
            AppHelpers.ShowWaitCursor();
            string attributeName = GetSelectedAttributeName(cmbAttribute);
            if (attributeName == null || !(attributeName != ""))
            {
                return;
            }
            TGIS_LayerVector tGIS_LayerVector = formMain.GetCurrentVectorLayer();
            Dictionary<string, string> dictionary = new Dictionary<string, string>(System.StringComparer.InvariantCultureIgnoreCase);
            cmbField.Items.Clear();
            try
            {
                bool flag = false;
                List<long> list = AppHelpers.GetAllShapeIds(tGIS_LayerVector);
                for (int i = 0; i < list.Count; i++)
                {
                    string fieldValue = AppHelpers.GetShapeFieldString(tGIS_LayerVector.GetShape(list[i]).MakeEditable(), attributeName);
                    if (!dictionary.ContainsKey(fieldValue))
                    {
                        dictionary.Add(fieldValue, fieldValue);
                    }
                    // Stops scanning as soon as the distinct count passes the cap; the marker item
                    // appended below tells the list apart from a complete one.
                    if (dictionary.Count > MaxDistinctValues)
                    {
                        flag = true;
                        break;
                    }
                }
                TGIS_FieldInfo tGIS_FieldInfo = tGIS_LayerVector.FieldInfo(tGIS_LayerVector.FindField(attributeName));
                // Types other than Float and Number are sorted as text. Float, Number or a null
                // field info, as for the computed columns when FindField does not find them, are
                // converted to double and sorted numerically, giving 9, 10, 100 rather than the
                // text order "10", "100", "9".
                if (tGIS_FieldInfo != null && tGIS_FieldInfo.FieldType != TGIS_FieldType.Float && tGIS_FieldInfo.FieldType != TGIS_FieldType.Number)
                {
                    List<string> list2 = new List<string>();
                    foreach (string item2 in dictionary.Keys)
                    {
                        list2.Add(item2);
                    }
                    list2.Sort();
                    cmbField.AddItems(list2.ToArray());
                }
                else
                {
                    List<double> list3 = new List<double>();
                    foreach (string key in dictionary.Keys)
                    {
                        // A value that does not convert throws before anything is added, so the
                        // inner catch leaves the combo empty.
                        list3.Add(System.Convert.ToDouble(key));
                    }
                    list3.Sort();
                    cmbField.BeginUpdate();
                    for (int j = 0; j < list3.Count; j++)
                    {
                        cmbField.Items.Add(list3[j]);
                    }
                    cmbField.EndUpdate();
                }
                if (flag)
                {
                    cmbField.Items.Add(FormMain.StatusLabelSuffix());
                }
            }
            catch (Exception e2)
            {
                System.Console.Write(e2.ToString());
            }
            // Preselects the first value so a usable query exists at once.
            if (cmbField.Items.Count > 0)
            {
                cmbField.SelectedIndex = 0;
            }
            // Six comparisons are always offered; "like" is added only for string fields, so
            // txtQuery_TextChanged cannot match "like" for other types.
            cmbOperator.items.Clear();
            cmbOperator.items.AddText("=");
            cmbOperator.items.AddText("<>");
            cmbOperator.items.AddText(">");
            cmbOperator.items.AddText("<");
            cmbOperator.items.AddText(">=");
            cmbOperator.items.AddText("<=");
            if (attributeName != "" && IsStringField(attributeName))
            {
                cmbOperator.items.AddText("like");
            }
            cmbOperator.SelectedIndex(0);
            // During txtQuery_TextChanged the combos are being set from the text, so the text is
            // not rebuilt here.
            if (!isUpdating)
            {
                UpdateQueryFromControls();
            }
        }
        catch (Exception e3)
        {
            AppHelpers.ShowErrorDialog(e3, null);
        }
        finally
        {
            AppHelpers.ResetCursor();
        }
    }

    private void btnSelectIn_Click(object sender, System.EventArgs e)
    {
        RunSelection(withinSelection: true);
    }

    private void btnSelect_Click(object sender, System.EventArgs e)
    {
        RunSelection(withinSelection: false);
    }

    /// <summary>
    /// Locks the viewer for the whole run and releases it in finally. An empty box is first built
    /// from the combos; that text is used as the query while the box itself is emptied. If nothing
    /// could be built, a message explains whether the cause is no layer or a layer with no
    /// attributes.
    /// </summary>
    private void RunSelection(bool withinSelection)
    {
        bool found = false;
        ViewerLock viewerLock = new ViewerLock(formMain.tgis_ViewerWnd_0);
        try
        {
            btnSelect.Enabled = false;
            AppHelpers.ShowWaitCursor();
            string query = txtQuery.Text;
            if (query == null || query == "")
            {
                UpdateQueryFromControls();
                query = txtQuery.Text;
                txtQuery.Text = "";
                if (string.IsNullOrEmpty(query))
                {
                    if (currentLayer == null)
                    {
                        FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("1304"), MessageBoxIcon.Hand);
                    }
                    else if (cmbAttribute.items.method_2() == 0)
                    {
                        FormMessage.ShowTextWithKindCaption(string.Format(Localizer2.GetLocalizedString("698"), currentLayer.Name), Localizer2.GetLocalizedString("182"), MessageButtons.OK, MessageBoxIcon.Hand);
                    }
                    return;
                }
            }
            // The gallery's text overrides currentLayer only when it names a vector layer.
            UpdateLayerFromCombo();
            // Routing: a name list goes to SelectByNames whatever the layer; the all-layers search
            // needs a model layer and an enabled, checked box; everything else uses the current
            // layer.
            if (query.StartsWith("Name IN (", StringComparison.InvariantCultureIgnoreCase))
            {
                SelectByNames(query, ref found, toList: false);
            }
            else if (isModelLayer && chkAllSWMM5.Enabled && chkAllSWMM5.Checked)
            {
                SelectInAllModelLayers(query, ref found, false, withinSelection);
            }
            else
            {
                SelectInCurrentLayer(query, ref found, false, withinSelection);
            }
            formMain.RefreshAttributesAsync();
            formMain.GIStable.RefreshIfSelected();
            // On a match the map optionally zooms to the selection and is redrawn. Otherwise the
            // message names the layer, or for an all-layer search it is a general one adapted by
            // ToLegacyTitle under the EPANET engine, and then the value text is selected for a
            // retry.
            if (found)
            {
                if (chkCenterSelection.Checked)
                {
                    formMain.ZoomToLayers(true);
                }
                formMain.RefreshCurrentView();
                return;
            }
            string message = Localizer2.GetLocalizedString("1305");
            if (chkAllSWMM5.Enabled && chkAllSWMM5.Checked)
            {
                string originalMessage = message;
                if (formMain.IsEpanetEngine())
                {
                    message = ModelConstants.ToLegacyTitle(originalMessage, false);
                }
            }
            else
            {
                message = string.Format(Localizer2.GetLocalizedString("1306"), currentLayer.Name);
            }
            FormMessage.ShowTextWithIcon(message, MessageBoxIcon.Asterisk);
            if (cmbField.EditControl != null)
            {
                cmbField.EditControl.SelectAll();
                cmbField.EditControl.Focus();
            }
        }
        catch (Exception e)
        {
            AppHelpers.ShowErrorDialog(e, null);
        }
        finally
        {
            btnSelect.Enabled = true;
            AppHelpers.ResetCursor();
            viewerLock.ReleaseLock();
        }
    }

    /// <summary>
    /// Maps each selected shape id to its position; callers use it only to test membership.
    /// </summary>
    private System.Collections.Generic.Dictionary<long, int> GetSelectedShapeIndex(TGIS_LayerVector layer)
    {
        System.Collections.Generic.Dictionary<long, int> dictionary = new System.Collections.Generic.Dictionary<long, int>();
        System.Collections.Generic.List<long> list = AppHelpers.GetSelectedShapeIds(layer);
        for (int i = 0; i < list.Count; i++)
        {
            dictionary.Add(list[i], i);
        }
        return dictionary;
    }

    /// <summary>
    /// ResetViewer runs in both modes, even when only listing. In "within" mode the prior selection
    /// is captured first, and only matches that were in it are selected or listed; found still
    /// reports matches anywhere in the layer. List rows are gathered and added to the grid in one
    /// AddRange.
    /// </summary>
    private void SelectInCurrentLayer(string query, ref bool found, bool toList, bool withinSelection)
    {
        System.Collections.Generic.List<System.Windows.Forms.ListViewItem> list = (toList ? new System.Collections.Generic.List<System.Windows.Forms.ListViewItem>() : null);
        if (withinSelection)
        {
            System.Collections.Generic.Dictionary<long, int> dictionary = GetSelectedShapeIndex(currentLayer);
            formMain.ResetViewer();
            System.Collections.Generic.List<long> list2 = FindMatches(currentLayer, query);
            found = list2.Count > 0;
            for (int i = 0; i < list2.Count; i++)
            {
                TGIS_Shape tGIS_Shape = currentLayer.GetShape(list2[i]);
                if (dictionary.ContainsKey(tGIS_Shape.Uid))
                {
                    tGIS_Shape = tGIS_Shape.MakeEditable();
                    AddShape(tGIS_Shape, toList, list);
                }
            }
        }
        else
        {
            formMain.ResetViewer();
            System.Collections.Generic.List<long> list3 = FindMatches(currentLayer, query);
            found = list3.Count > 0;
            for (int j = 0; j < list3.Count; j++)
            {
                TGIS_Shape tGIS_Shape2 = currentLayer.GetShape(list3[j]);
                tGIS_Shape2 = tGIS_Shape2.MakeEditable();
                AddShape(tGIS_Shape2, toList, list);
            }
        }
        if (toList)
        {
            grid.Items.AddRange(list.ToArray());
        }
    }

    /// <summary>
    /// Starts selectionExtent as empty, then queries each layer from GetLayerNames, plus the "ARM
    /// Subcatchments" layer when runoff settings are enabled. List mode fills the grid and returns.
    /// Select mode clears selections in non-model layers and, when centering is on and anything
    /// matched, zooms to the combined extent.
    /// </summary>
    private void SelectInAllModelLayers(string query, ref bool found, bool toList, bool withinSelection)
    {
        System.Collections.Generic.List<System.Windows.Forms.ListViewItem> list = null;
        if (toList)
        {
            list = new System.Collections.Generic.List<System.Windows.Forms.ListViewItem>();
        }
        selectionExtent = new TGIS_Extent(1.0, 0.0, -1.0, 0.0);
        string[] array = formMain.GetLayerNames();
        foreach (string layerName in array)
        {
            SelectInLayer(layerName, query, ref found, toList, withinSelection, list);
        }
        if (formMain.GetRunoffSettings().IsEnabled())
        {
            SelectInLayer("ARM Subcatchments", query, ref found, toList, withinSelection, list);
        }
        if (toList)
        {
            grid.Items.AddRange(list.ToArray());
            return;
        }
        DeselectOtherLayers();
        if (chkCenterSelection.Checked & found)
        {
            ZoomToExtent(selectionExtent);
        }
    }

    /// <summary>
    /// Replaces currentLayer with the named layer; a name the viewer does not hold is skipped. The
    /// extent is collected only when centering is on and shapes are being selected rather than
    /// listed.
    /// </summary>
    private void SelectInLayer(string layerName, string query, ref bool found, bool toList, bool withinSelection, System.Collections.Generic.ICollection<System.Windows.Forms.ListViewItem> items)
    {
        currentLayer = (TGIS_LayerVector)(formMain.tgis_ViewerWnd_0.Get(layerName));
        if (!(currentLayer == null))
        {
            if (withinSelection)
            {
                SelectMatchesWithinSelection(currentLayer, query, toList, ref found, items);
            }
            else
            {
                SelectMatches(currentLayer, query, toList, ref found, items);
            }
            ExtendSelectionExtent(chkCenterSelection.Checked && !toList, currentLayer);
        }
    }

    /// <summary>
    /// An empty running extent, with XMax below XMin, is replaced by the layer's selection extent;
    /// otherwise the two are merged with GisMaxExtent.
    /// </summary>
    private void ExtendSelectionExtent(bool enabled, TGIS_LayerVector layer)
    {
        if (enabled && TryGetSelectionExtent(layer, out TGIS_Extent layerExtent))
        {
            if (selectionExtent.XMax < selectionExtent.XMin)
            {
                selectionExtent = layerExtent;
                return;
            }
            selectionExtent = TatukGIS.NDK.TGIS_Utils.GisMaxExtent(layerExtent, selectionExtent);
        }
    }

    /// <summary>
    /// Clears the selection in each vector layer that is neither a known model layer nor a
    /// subcatchment layer, so only the model layers keep the new selection.
    /// </summary>
    private void DeselectOtherLayers()
    {
        for (int i = 0; i < formMain.tgis_ViewerWnd_0.Items.Count; i++)
        {
            if (formMain.tgis_ViewerWnd_0.Items[i] is TGIS_LayerVector)
            {
                currentLayer = (TGIS_LayerVector)(formMain.tgis_ViewerWnd_0.Items[i]);
                if (!formMain.IsKnownLayerName(currentLayer.Name) && !formMain.GetRunoffSettings().IsSubcatchmentLayer(currentLayer))
                {
                    currentLayer.DeselectAll();
                }
            }
        }
    }

    /// <summary>
    /// Clears the layer's selection, then selects or lists each match. found is only ever set to
    /// true here, never back to false, so over several layers it reports whether any layer matched.
    /// </summary>
    private void SelectMatches(TGIS_LayerVector layer, string query, bool toList, ref bool found, System.Collections.Generic.ICollection<System.Windows.Forms.ListViewItem> items)
    {
        layer.DeselectAll();
        System.Collections.Generic.List<long> list = FindMatches(layer, query);
        if (list.Count > 0)
        {
            found = true;
        }
        for (int i = 0; i < list.Count; i++)
        {
            TGIS_Shape tGIS_Shape = layer.GetShape(list[i]);
            tGIS_Shape = tGIS_Shape.MakeEditable();
            AddShape(tGIS_Shape, toList, items);
        }
    }

    /// <summary>
    /// The selection is read before DeselectAll, because afterwards it would be empty; only matches
    /// in that earlier set are kept.
    /// </summary>
    private void SelectMatchesWithinSelection(TGIS_LayerVector layer, string query, bool toList, ref bool found, System.Collections.Generic.ICollection<System.Windows.Forms.ListViewItem> items)
    {
        System.Collections.Generic.Dictionary<long, int> dictionary = GetSelectedShapeIndex(layer);
        layer.DeselectAll();
        System.Collections.Generic.List<long> list = FindMatches(layer, query);
        if (list.Count > 0)
        {
            found = true;
        }
        for (int i = 0; i < list.Count; i++)
        {
            TGIS_Shape tGIS_Shape = layer.GetShape(list[i]);
            if (dictionary.ContainsKey(tGIS_Shape.Uid))
            {
                tGIS_Shape = tGIS_Shape.MakeEditable();
                AddShape(tGIS_Shape, toList, items);
            }
        }
    }

    /// <summary>
    /// Delegates evaluation of the expression to the layer extension and returns the matching shape
    /// ids.
    /// </summary>
    private System.Collections.Generic.List<long> FindMatches(TGIS_LayerVector layer, string query)
    {
        return VectorLayerExtensions.GetShapeIdsByExpression(layer, query);
    }

    /// <summary>
    /// With nothing selected it returns false and leaves the layer's full extent in the out value.
    /// Otherwise the selected shapes are merged one by one with a topology union, stopping at the
    /// first shape that is null. The union's Extent is used when the layer's coordinate system
    /// equals the viewer's, and ProjectedExtent when it does not.
    /// </summary>
    private bool TryGetSelectionExtent(TGIS_LayerVector layer, out TGIS_Extent extent)
    {
        extent = layer.Extent;
        System.Collections.Generic.List<long> list = AppHelpers.GetSelectedShapeIds(layer);
        if (list.Count > 0)
        {
            TGIS_Shape tGIS_Shape = layer.GetShape(list[0]).MakeEditable();
            TGIS_Topology tGIS_Topology = new TGIS_Topology();
            for (int i = 1; i < list.Count; i++)
            {
                TGIS_Shape tGIS_Shape2 = layer.GetShape(list[i]).MakeEditable();
                if (tGIS_Shape2 == null)
                {
                    break;
                }
                tGIS_Shape = tGIS_Topology.Combine(tGIS_Shape, tGIS_Shape2, TGIS_TopologyCombineType.Union);
            }
            if (layer.CS.Equals(formMain.tgis_ViewerWnd_0.CS))
            {
                extent = tGIS_Shape.Extent;
            }
            else
            {
                extent = tGIS_Shape.ProjectedExtent;
            }
            return true;
        }
        return false;
    }

    private void ZoomToExtent(TGIS_Extent extent)
    {
        ViewerLock viewerLock = new ViewerLock(formMain.tgis_ViewerWnd_0);
        try
        {
            formMain.tgis_ViewerWnd_0.VisibleExtent = extent;
            // After fitting the extent, Zoom is scaled to three quarters, so the view widens by a
            // third and leaves a margin around the selection.
            formMain.tgis_ViewerWnd_0.Zoom *= 0.75;
        }
        finally
        {
            viewerLock.ReleaseLock();
        }
    }

    /// <summary>
    /// In list mode it adds a row with the given name, the layer name and the shape uid in Tag,
    /// straight to the grid; otherwise it selects the shape.
    /// </summary>
    private void AddNamedShape(TGIS_Shape shape, string shapeName, bool toList)
    {
        if (toList)
        {
            System.Windows.Forms.ListViewItem listViewItem = new System.Windows.Forms.ListViewItem(shapeName);
            listViewItem.SubItems.Add(shape.Layer.Name);
            listViewItem.Tag = shape.Uid;
            grid.Items.Add(listViewItem);
            return;
        }
        ShapeExtensions.Select(shape);
    }

    /// <summary>
    /// List rows come from listController in model or generic layout. They go into items when a
    /// batch collection is given, for a later AddRange, and straight into the grid otherwise.
    /// </summary>
    private void AddShape(TGIS_Shape shape, bool toList, System.Collections.Generic.ICollection<System.Windows.Forms.ListViewItem> items = null)
    {
        if (toList)
        {
            System.Windows.Forms.ListViewItem listViewItem = listController.CreateListItem(shape, isModelLayer);
            if (items == null)
            {
                grid.Items.Add(listViewItem);
            }
            else
            {
                items.Add(listViewItem);
            }
        }
        else
        {
            ShapeExtensions.Select(shape);
        }
    }

    private void cmbField_SelectedIndexChanged(object sender, System.EventArgs e)
    {
        if (!isUpdating)
        {
            // The marker appended after a capped value scan is not a real value, so picking it
            // clears the value instead of putting the marker text into the query.
            if (cmbField.Text == FormMain.StatusLabelSuffix())
            {
                cmbField.Text = "";
                cmbField.SelectedIndex = -1;
            }
            UpdateQueryFromControls();
        }
    }

    private void cmbOperator_SelectedIndexChanged(object sender, System.EventArgs e)
    {
        if (!isUpdating)
        {
            UpdateQueryFromControls();
        }
    }

    /// <summary>
    /// Builds "attribute operator value" from the combos. Fields that are not string, date or
    /// boolean get an unquoted value, and an empty value becomes "0", which is written back; for
    /// example DEPTH &gt; 2.5. Other fields quote the value, as in Name = 'J1'. The text is set
    /// under isUpdating so it is not parsed back, and the stored query whose text matches it,
    /// ignoring case and surrounding spaces, is selected, or none.
    /// </summary>
    private void UpdateQueryFromControls()
    {
        string query;
        string attributeName = GetSelectedAttributeName(cmbAttribute);
        if (string.IsNullOrEmpty(attributeName))
        {
            return;
        }
        string value = cmbField.Text;
        if (value == null)
        {
            value = "";
        }
        value = value.Trim();
        // No operator selected falls back to the first entry, which is "=" when the list came from
        // cmbAttribute_SelectedIndexChanged.
        if (cmbOperator.SelectedIndex() < 0)
        {
            cmbOperator.SelectedIndex(0);
        }
        if (!IsStringField(attributeName) && !IsDateField(attributeName) && !IsBooleanField(attributeName))
        {
            if (string.IsNullOrEmpty(value))
            {
                value = "0";
                cmbField.Text = value;
            }
            query = attributeName + " " + cmbOperator.Text + " " + value;
        }
        else
        {
            query = attributeName + " " + cmbOperator.Text + " '" + value + "'";
        }
        isUpdating = true;
        txtQuery.Text = query;
        int i;
        for (i = 0; i < cmbSavedQuery.items.method_2(); i++)
        {
            string text4 = cmbSavedQuery.items.method_10(i).GetText();
            if (savedQueries.ContainsKey(text4))
            {
                savedQueries.TryGetValue(text4, out text4);
                if (AppHelpers.EqualsIgnoreCaseTrimmed(text4, query))
                {
                    break;
                }
            }
        }
        if (i < cmbSavedQuery.items.method_2())
        {
            cmbSavedQuery.SelectedIndex(i);
        }
        else
        {
            cmbSavedQuery.SelectedIndex(-1);
        }
        isUpdating = false;
    }

    /// <summary>
    /// An empty box is filled from the combos first so the builder opens with a starting query. An
    /// OK result replaces the text, and txtQuery_TextChanged then parses it back into the combos.
    /// </summary>
    private void btnBuild_Click(object sender, System.EventArgs e)
    {
        try
        {
            if (txtQuery.Text == "")
            {
                UpdateQueryFromControls();
            }
            FormBuildQuery formBuildQuery = new FormBuildQuery(formMain);
            formBuildQuery.ResultQuery = txtQuery.Text;
            formBuildQuery.Owner = this;
            formBuildQuery.LoadFromSelectForm(this, cmbAttribute.SelectedIndex());
            if (formBuildQuery.ShowDialog() == DialogResult.OK)
            {
                txtQuery.Text = formBuildQuery.ResultQuery;
            }
            formBuildQuery.Dispose();
            formBuildQuery = null;
        }
        catch (Exception e2)
        {
            AppHelpers.ShowErrorDialog(e2, null);
        }
    }

    private void cmbField_TextChanged(object sender, System.EventArgs e)
    {
        if (!isUpdating)
        {
            UpdateQueryFromControls();
        }
    }

    /// <summary>
    /// Enables pnlFirst's controls only when the current layer is a vector layer; the layer chooser
    /// and both close buttons stay enabled either way. Settings of the previous layer are stored
    /// before switching. The attribute list is the layer's fields plus GIS_AREA, GIS_LENGTH and
    /// GIS_UID as Float columns. The box gets queryText, then the layer's stored settings override
    /// it: known model layers by index into printSettings, other layers through LayerLookup.
    /// </summary>
    private void UpdateForCurrentLayer()
    {
        bool hasVectorLayer = formMain.GetCurrentLayer() != null && formMain.GetCurrentLayer() is TGIS_LayerVector;
        for (int i = 0; i < pnlFirst.Controls.Count; i++)
        {
            pnlFirst.Controls[i].Enabled = hasVectorLayer;
        }
        lblLayer.Enabled = true;
        cmbLayers.Enabled = true;
        btnClose.Enabled = true;
        btnCancel.Enabled = true;
        deleteQueryCommand.Enabled = hasVectorLayer;
        saveQueryCommand.Enabled = hasVectorLayer;
        if (!hasVectorLayer)
        {
            cmbField.Text = null;
            return;
        }
        // Compares by name, so only a change to another layer stores the old layer's query and
        // checks.
        if (currentLayer != null && currentLayer.Name != formMain.GetCurrentLayer().Name)
        {
            StoreLayerSettings();
        }
        currentLayer = (TGIS_LayerVector)(formMain.GetCurrentLayer());
        Text = titlePrefix + currentLayer.Name;
        attributeList = formMain.GIStable.GetFieldsForLayer(currentLayer, true, false);
        string[] array = new string[3] { "GIS_AREA", "GIS_LENGTH", "GIS_UID" };
        for (int i = 0; i < array.Length; i++)
        {
            ColumnInfo2 item = new ColumnInfo2(array[i], array[i], TGIS_FieldType.Float, 3);
            attributeList.Add(item);
        }
        FillAttributeCombo(cmbAttribute, attributeList);
        txtQuery.Text = queryText;
        try
        {
            int layerIndex = formMain.GetLayerNameIndex(currentLayer.Name);
            if (layerIndex >= 0 && layerIndex < formMain.printSettings.Length)
            {
                chkAllSWMM5.Enabled = true;
                ApplyLayerSettings(formMain.printSettings[layerIndex]);
            }
            else
            {
                // Once Shown has attached handlers, selecting the first attribute rebuilds the
                // query text from the combos, after which any stored settings replace it. The
                // all-layers box is enabled only for subcatchment layers here.
                cmbAttribute.SelectedIndex(0);
                chkAllSWMM5.Enabled = formMain.GetRunoffSettings().IsSubcatchmentLayer(currentLayer);
                PrintSettings value;
                formMain.LayerLookup.TryGetValue(currentLayer.Name, out value);
                ApplyLayerSettings(value);
            }
        }
        catch
        {
        }
        cmbField.Focus();
        isModelLayer = formMain.IsKnownLayerName(currentLayer.Name) || formMain.GetRunoffSettings().IsSubcatchmentLayer(currentLayer);
        listController.SetColumnLayout(isModelLayer);
    }

    /// <summary>
    /// A null value does nothing. Header holds the query text, ShowLineNumbers the center-selection
    /// check and ShowHeader the all-layers check; an empty stored query selects the first attribute
    /// so a simple query is generated.
    /// </summary>
    private void ApplyLayerSettings(PrintSettings settings)
    {
        if (settings != null)
        {
            txtQuery.Text = settings.Header;
            if (string.IsNullOrEmpty(txtQuery.Text))
            {
                cmbAttribute.SelectedIndex(0);
            }
            chkCenterSelection.Checked = settings.ShowLineNumbers;
            chkAllSWMM5.Checked = settings.ShowHeader;
        }
    }

    /// <summary>
    /// One item per column with the ColumnInfo2 as its value and the caption as its text, in list
    /// order, so a combo index equals the list index.
    /// </summary>
    internal static void FillAttributeCombo(ItemGridControl combo, System.Collections.Generic.List<ColumnInfo2> columns)
    {
        combo.items.Clear();
        for (int i = 0; i < columns.Count; i++)
        {
            ListItem listItem = new ListItem(columns[i]);
            listItem.SetText(columns[i].caption);
            combo.items.AddItem(listItem);
        }
    }

    /// <summary>
    /// Returns the field name from the item's ColumnInfo2 rather than its caption, because queries
    /// use names; null when no combo is given or nothing is selected.
    /// </summary>
    internal static string GetSelectedAttributeName(ItemGridControl combo)
    {
        if (combo != null && combo.SelectedIndex() >= 0)
        {
            return ((ColumnInfo2)combo.items.method_10(combo.SelectedIndex()).Value).name;
        }
        return null;
    }

    /// <summary>
    /// Reads the selected item's Tag as ColumnInfo2 and returns its name; null when no combo is
    /// given or nothing is selected.
    /// </summary>
    internal static string GetSelectedValueText(ComboBoxWithDefaultText combo)
    {
        if (combo != null && combo.SelectedIndex >= 0)
        {
            return ((ColumnInfo2)combo.Items[combo.SelectedIndex].Tag).name;
        }
        return null;
    }

    /// <summary>
    /// Reverse of ApplyLayerSettings. Known model layers write into printSettings by index, and
    /// other layers get or create a LayerLookup entry keyed by name. For those other layers, the
    /// all-layers check is stored only when the layer is a subcatchment layer.
    /// </summary>
    private void StoreLayerSettings()
    {
        if (currentLayer == null)
        {
            return;
        }
        int layerIndex = formMain.GetLayerNameIndex(currentLayer.Name);
        if (layerIndex >= 0 && layerIndex < formMain.printSettings.Length)
        {
            formMain.printSettings[layerIndex].Header = txtQuery.Text;
            formMain.printSettings[layerIndex].ShowHeader = chkAllSWMM5.Checked;
            formMain.printSettings[layerIndex].ShowLineNumbers = chkCenterSelection.Checked;
            return;
        }
        PrintSettings value;
        if (formMain.LayerLookup.ContainsKey(currentLayer.Name))
        {
            formMain.LayerLookup.TryGetValue(currentLayer.Name, out value);
        }
        else
        {
            value = new PrintSettings();
            formMain.LayerLookup.Add(currentLayer.Name, value);
        }
        value.Header = txtQuery.Text;
        value.ShowLineNumbers = chkCenterSelection.Checked;
        if (formMain.GetRunoffSettings().IsSubcatchmentLayer(currentLayer))
        {
            value.ShowHeader = chkAllSWMM5.Checked;
        }
    }

    /// <summary>
    /// Saves the current layer's settings, detaches the owner and remembers the position for the
    /// next instance.
    /// </summary>
    private void FormSelect_FormClosing(object sender, System.Windows.Forms.FormClosingEventArgs e)
    {
        StoreLayerSettings();
        Owner = null;
        lastLocation = Location;
    }

    /// <summary>
    /// Parses the typed query back into the combos when it has the simple form "attribute operator
    /// value". Line breaks in the multiline box become spaces and are written back. A stored query
    /// with matching text is selected unless one was just applied. Text with AND or OR cannot be
    /// shown in the combos, so they are cleared. A leading NOT is dropped: "NOT DEPTH &gt; 2" is
    /// read as "DEPTH &gt; 2".
    /// </summary>
    private void txtQuery_TextChanged(object sender, System.EventArgs e)
    {
        if (isUpdating)
        {
            return;
        }
        try
        {
            string text = txtQuery.Text;
            if (text == null)
            {
                ClearQueryControls();
                cmbSavedQuery.SelectedIndex(-1);
                return;
            }
            text = text.Trim();
            if (text.IndexOf("\r\n") >= 0)
            {
                text = text.Replace("\r\n", " ");
                isUpdating = true;
                txtQuery.Text = text;
                isUpdating = false;
            }
            if (!isApplyingSavedQuery)
            {
                isUpdating = true;
                int i;
                for (i = 0; i < cmbSavedQuery.items.method_2(); i++)
                {
                    string text2 = cmbSavedQuery.items.method_10(i).GetText();
                    if (savedQueries.ContainsKey(text2))
                    {
                        savedQueries.TryGetValue(text2, out text2);
                        if (AppHelpers.EqualsIgnoreCaseTrimmed(text2, text))
                        {
                            break;
                        }
                    }
                }
                if (i < cmbSavedQuery.items.method_2())
                {
                    cmbSavedQuery.SelectedIndex(i);
                }
                else
                {
                    cmbSavedQuery.SelectedIndex(-1);
                }
                isUpdating = false;
            }
            isApplyingSavedQuery = false;
            if (text.IndexOf(" AND ", StringComparison.InvariantCultureIgnoreCase) > 0 || text.IndexOf(" OR ", StringComparison.InvariantCultureIgnoreCase) > 0)
            {
                ClearQueryControls();
                return;
            }
            if (text.StartsWith("NOT ", StringComparison.InvariantCultureIgnoreCase))
            {
                text = text.Substring(3);
                text = text.Trim();
            }
            char[] separator = new char[1] { ' ' };
            // Split on spaces; fewer than three tokens cannot hold attribute, operator and value,
            // so the combos are cleared.
            string[] array = text.Split(separator, System.StringSplitOptions.RemoveEmptyEntries);
            if (array.Length < 3)
            {
                ClearQueryControls();
                return;
            }
            isUpdating = true;
            cmbAttribute.SelectedIndex(-1);
            text = array[0];
            int j;
            for (j = 0; j < attributeList.Count; j++)
            {
                if (AppHelpers.EqualsIgnoreCaseTrimmed(attributeList[j].name, text))
                {
                    break;
                }
            }
            if (j < attributeList.Count)
            {
                // Selecting the attribute also fires cmbAttribute_SelectedIndexChanged, which
                // refills values and operators (adding "like" for string fields) and only skips
                // rebuilding the text, so the operator token below is matched against the right
                // list.
                cmbAttribute.SelectedIndex(j);
            }
            if (cmbAttribute.SelectedIndex() < 0)
            {
                ClearQueryControls();
                isUpdating = false;
                return;
            }
            cmbOperator.SelectedIndex(-1);
            cmbOperator.DisplayText(array[1]);
            // An operator not in the list, such as "like" on a numeric field, keeps the attribute
            // and clears the value.
            if (cmbOperator.SelectedIndex() < 0)
            {
                cmbField.SelectedIndex = -1;
                cmbField.Text = "";
                isUpdating = false;
                return;
            }
            string text3 = null;
            // Tokens from the third on are rejoined with single spaces, and a quote is removed
            // from the start of the first and the end of the last; Name = 'J 12' gives the tokens
            // 'J and 12', and the value J 12.
            for (j = 2; j < array.Length; j++)
            {
                text = array[j].Trim();
                if (j == 2 && text.StartsWith("'"))
                {
                    text = text.Substring(1);
                }
                if (j == array.Length - 1 && text.EndsWith("'"))
                {
                    text = text.Substring(0, text.Length - 1);
                }
                if (j == 2)
                {
                    text3 = text;
                }
                else
                {
                    text3 = text3 + " " + text;
                }
            }
            cmbField.SelectedIndex = -1;
            cmbField.SelectMatchingItem(text3);
            cmbField.Text = text3;
            isUpdating = false;
            Refresh();
        }
        catch (Exception ex)
        {
            System.Console.Write(ex.ToString());
        }
    }

    /// <summary>
    /// Clears all three combos; callers that need isUpdating set it themselves.
    /// </summary>
    private void ClearQueryControls()
    {
        cmbAttribute.SelectedIndex(-1);
        cmbOperator.SelectedIndex(-1);
        cmbField.SelectedIndex = -1;
        cmbField.Text = "";
        Refresh();
    }

    /// <summary>
    /// Returns to the query panel, refits the client area to it and empties the grid.
    /// </summary>
    private void btnBack_Click(object sender, System.EventArgs e)
    {
        grid.Visible = false;
        pnlAnalyze.Visible = false;
        pnlFirst.Visible = true;
        ClientSize = new System.Drawing.Size(pnlFirst.Location.X + pnlFirst.Width, pnlFirst.Location.Y + pnlFirst.Height);
        grid.Items.Clear();
        Refresh();
    }

    private void btnAnalyze_Click(object sender, System.EventArgs e)
    {
        ShowAnalyzePanel();
        RunAnalysis();
    }

    /// <summary>
    /// The title shows the all-layers caption when that box is checked. The query label shows at
    /// most 50 characters followed by "...", so an 80-character query shows its first 50. Escape
    /// now maps to the analyze panel's close button.
    /// </summary>
    private void ShowAnalyzePanel()
    {
        ClientSize = new System.Drawing.Size(pnlAnalyze.Location.X + pnlAnalyze.Width, pnlAnalyze.Location.Y + pnlAnalyze.Height);
        pnlAnalyze.Visible = true;
        pnlAnalyze.BringToFront();
        pnlFirst.Visible = false;
        if (chkAllSWMM5.Checked)
        {
            Text = titlePrefix + chkAllSWMM5.Text;
        }
        string query = txtQuery.Text;
        if (query != null && query.Length > 50)
        {
            query = query.Substring(0, 50) + "...";
        }
        lblQuery.Text = query;
        CancelButton = btnClose;
    }

    /// <summary>
    /// Same routing as RunSelection but always lists and never restricts to the prior selection; an
    /// empty box is built from the combos. Shared by List and Refresh. The grid is hidden when
    /// nothing matched, and the summary shows the row count.
    /// </summary>
    private void RunAnalysis()
    {
        try
        {
            grid.Items.Clear();
            grid.Visible = true;
            Refresh();
            bool found = false;
            string query = txtQuery.Text;
            if (query == null || query == "")
            {
                UpdateQueryFromControls();
                query = txtQuery.Text;
                txtQuery.Text = "";
            }
            UpdateLayerFromCombo();
            if (query.StartsWith("Name IN (", StringComparison.InvariantCultureIgnoreCase))
            {
                SelectByNames(query, ref found, toList: true);
            }
            else if (isModelLayer && chkAllSWMM5.Enabled && chkAllSWMM5.Checked)
            {
                SelectInAllModelLayers(query, ref found, toList: true, withinSelection: false);
            }
            else
            {
                SelectInCurrentLayer(query, ref found, toList: true, withinSelection: false);
            }
            if (grid.Items.Count == 0)
            {
                grid.Visible = false;
            }
            lblSummary.Text = string.Format(Localizer2.GetLocalizedString("1308"), grid.Items.Count);
        }
        catch (Exception e)
        {
            AppHelpers.ShowErrorDialog(e, null);
        }
    }
    /// <summary>
    /// A name that does not resolve to a vector layer leaves currentLayer unchanged.
    /// </summary>
    private void UpdateLayerFromCombo()
    {
        if (VectorLayerExtensions.FindLayerByName(formMain.tgis_ViewerWnd_0, cmbLayers.Text) is TGIS_LayerVector tGIS_LayerVector)
        {
            currentLayer = tGIS_LayerVector;
        }
    }

    /// <summary>
    /// Takes the names between the first '(' and the next ')', or to the end when no ')' follows,
    /// splits them on spaces, commas and tabs, and strips quotes that wrap a whole token: "Name IN
    /// ('J1', J2)" gives J1 and J2. Selections are cleared first even when only listing. A quoted
    /// name containing a space splits into two tokens whose quotes stay.
    /// </summary>
    private void SelectByNames(string query, ref bool found, bool toList)
    {
        string[] array = null;
        int position = query.IndexOf('(');
        if (position < 0)
        {
            return;
        }
        string argumentText = query.Substring(position + 1);
        position = argumentText.IndexOf(')');
        if (position > 0)
        {
            argumentText = argumentText.Substring(0, position);
        }
        array = argumentText.Split(new char[3] { ' ', ',', '\t' }, System.StringSplitOptions.RemoveEmptyEntries);
        if (array.Length == 0)
        {
            return;
        }
        for (int i = 0; i < array.Length; i++)
        {
            if (string.IsNullOrEmpty(array[i]))
            {
                continue;
            }
            array[i] = array[i].Trim();
            if (array[i].Length >= 2 && array[i][0] == '\'' && array[i][array[i].Length - 1] == '\'')
            {
                array[i] = array[i].Substring(1, array[i].Length - 2);
            }
        }
        if (chkAllSWMM5.Checked)
        {
            formMain.ResetViewer();
        }
        else if (currentLayer != null)
        {
            currentLayer.DeselectAll();
        }
        // With results and the SWMM engine, the layer from GetMeshBuilder().method_43 is searched
        // by scanning its shapes when it is the current layer or the all-layers box is checked.
        if (FormMain.HasResults && formMain.IsSwmmEngine())
        {
            TGIS_LayerVector armLayer;
            formMain.GetMeshBuilder().method_43(out armLayer);
            if (armLayer != null && (armLayer == currentLayer || chkAllSWMM5.Checked))
            {
                SelectNamesInLayer(armLayer, array, ref found, toList);
            }
        }
        // shapeNameIndexes is indexed in step with GetLayerNames. Without the all-layers box, only
        // the position equal to the current layer's index is searched, and each name found is
        // looked up there directly.
        int layerIndex = formMain.GetLayerNameIndex(currentLayer.Name);
        string[] layerNames = formMain.GetLayerNames();
        for (int j = 0; j < layerNames.Length; j++)
        {
            if (!chkAllSWMM5.Checked && layerIndex != j)
            {
                continue;
            }
            TGIS_LayerVector tGIS_LayerVector = (TGIS_LayerVector)(formMain.tgis_ViewerWnd_0.Get(layerNames[j]));
            if (tGIS_LayerVector == null)
            {
                continue;
            }
            tGIS_LayerVector.DeselectAll();
            for (int k = 0; k < array.Length; k++)
            {
                TGIS_Shape tGIS_Shape = formMain.shapeNameIndexes[j].GetEditableShape(array[k]);
                if (tGIS_Shape != null)
                {
                    AddNamedShape(tGIS_Shape, ShapeExtensions.GetName(tGIS_Shape), toList);
                    found = true;
                }
            }
        }
    }

    /// <summary>
    /// Wanted names go into a case-insensitive dictionary, so duplicates such as J1 and j1 count
    /// once. Each match is removed from it, so every name selects at most one shape, and the scan
    /// stops as soon as all names are found.
    /// </summary>
    private void SelectNamesInLayer(TGIS_LayerVector layer, string[] names, ref bool found, bool toList)
    {
        Dictionary<string, int> dictionary = new Dictionary<string, int>(System.StringComparer.InvariantCultureIgnoreCase);
        if (names != null && names.Length != 0)
        {
            for (int i = 0; i < names.Length; i++)
            {
                string name = names[i];
                if (!string.IsNullOrEmpty(name) && !dictionary.ContainsKey(name))
                {
                    dictionary.Add(name, i);
                }
            }
            List<long> list = AppHelpers.GetAllShapeIds(layer);
            for (int i = 0; i < list.Count; i++)
            {
                TGIS_Shape tGIS_Shape = layer.GetShape(list[i]);
                if (tGIS_Shape != null)
                {
                    tGIS_Shape = tGIS_Shape.MakeEditable();
                    string shapeName = ShapeExtensions.GetName(tGIS_Shape);
                    if (!dictionary.ContainsKey(shapeName))
                    {
                        continue;
                    }
                    dictionary.Remove(shapeName);
                    AddNamedShape(tGIS_Shape, shapeName, toList);
                    found = true;
                    if (dictionary.Count == 0)
                    {
                        break;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Makes the chosen layer the main form's current layer, refreshes the main views and then
    /// refits this form. A name that is not a vector layer fails the cast and shows the error
    /// dialog.
    /// </summary>
    private void cmbLayers_SelectedIndexChanged(object sender, System.EventArgs e)
    {
        try
        {
            if (cmbLayers.SelectedIndex() >= 0)
            {
                TGIS_LayerVector tGIS_LayerVector = (TGIS_LayerVector)(formMain.tgis_ViewerWnd_0.Get(cmbLayers.Text));
                formMain.SetCurrentLayer(tGIS_LayerVector);
                formMain.ApplyStableState();
                formMain.RefreshAttributesAsync();
                UpdateForCurrentLayer();
            }
        }
        catch (Exception e2)
        {
            AppHelpers.ShowErrorDialog(e2, null);
        }
    }

    /// <summary>
    /// Reruns the listing with the current query.
    /// </summary>
    private void btnRefresh_Click(object sender, System.EventArgs e)
    {
        RunAnalysis();
    }

    /// <summary>
    /// Selection of every listed row is handled by the list controller.
    /// </summary>
    private void btnSelectAll_Click(object sender, System.EventArgs e)
    {
        listController.SelectAllItems();
    }

    /// <summary>
    /// The report text is a title line for the project, the full query and the summary count,
    /// joined with CRLF and handed to the list controller.
    /// </summary>
    private void btnReport_Click(object sender, System.EventArgs e)
    {
        string report = AppHelpers.BuildCopyrightLine(Localizer2.GetLocalizedString("1294"), formMain.gclass1_0.ProjectName) + "\r\n" + Localizer2.GetLocalizedString("6107") + AppConstants.ColonSeparator() + txtQuery.Text + "\r\n" + lblSummary.Text;
        listController.ShowReport(report, this);
    }

    /// <summary>
    /// Disposes the designer container along with the form.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        if (disposing && components != null)
        {
            components.Dispose();
        }
        base.Dispose(disposing);
    }

    /// <summary>
    /// Designer layout: setText later replaces these texts, and Load and btnBack_Click replace the
    /// client size and move pnlAnalyze. Both close buttons use DialogResult.Cancel and
    /// btnClose_Click.
    /// </summary>
    private void InitializeComponent()
    {
        lblAttr = new System.Windows.Forms.Label();
        lblOperator = new System.Windows.Forms.Label();
        cmbAttribute = new ItemGridControl();
        cmbOperator = new ItemGridControl();
        btnSelect = new Nevron.UI.WinForm.Controls.NButton();
        btnCancel = new Nevron.UI.WinForm.Controls.NButton();
        labelValue = new System.Windows.Forms.Label();
        lblQuery2 = new System.Windows.Forms.Label();
        btnBuild = new Nevron.UI.WinForm.Controls.NButton();
        txtQuery = new CaptionTextBox();
        chkCenterSelection = new Nevron.UI.WinForm.Controls.NCheckBox();
        cmbField = new ComboBoxWithDefaultText();
        chkAllSWMM5 = new Nevron.UI.WinForm.Controls.NCheckBox();
        barCommands = new StyledToolbar();
        saveQueryCommand = new Nevron.UI.WinForm.Controls.NCommand();
        deleteQueryCommand = new Nevron.UI.WinForm.Controls.NCommand();
        cmbSavedQuery = new ItemGridControl();
        lblFavorite = new System.Windows.Forms.Label();
        pnlAnalyze = new System.Windows.Forms.Panel();
        btnRefresh = new Nevron.UI.WinForm.Controls.NButton();
        lblQuery = new System.Windows.Forms.Label();
        grid = new Nevron.UI.WinForm.Controls.NListView();
        btnSelectAll = new Nevron.UI.WinForm.Controls.NButton();
        chkShowProfile = new Nevron.UI.WinForm.Controls.NCheckBox();
        lblSummary = new System.Windows.Forms.Label();
        chkCenterSelection2 = new Nevron.UI.WinForm.Controls.NCheckBox();
        btnBack = new Nevron.UI.WinForm.Controls.NButton();
        btnReport = new Nevron.UI.WinForm.Controls.NButton();
        btnClose = new Nevron.UI.WinForm.Controls.NButton();
        label5 = new System.Windows.Forms.Label();
        btnAnalyze = new Nevron.UI.WinForm.Controls.NButton();
        pnlFirst = new System.Windows.Forms.Panel();
        lblLayer = new System.Windows.Forms.Label();
        btnSelectIn = new Nevron.UI.WinForm.Controls.NButton();
        cmbLayers = new LayerGalleryPanel2();
        pnlAnalyze.SuspendLayout();
        pnlFirst.SuspendLayout();
        SuspendLayout();
        lblAttr.AutoSize = true;
        lblAttr.Location = new System.Drawing.Point(11, 38);
        lblAttr.Name = "lblAttr";
        lblAttr.Size = new System.Drawing.Size(49, 13);
        lblAttr.TabIndex = 0;
        lblAttr.Text = "Attribute:";
        lblOperator.AutoSize = true;
        lblOperator.Location = new System.Drawing.Point(9, 65);
        lblOperator.Name = "lblOperator";
        lblOperator.Size = new System.Drawing.Size(51, 13);
        lblOperator.TabIndex = 7;
        lblOperator.Text = "Operator:";
        cmbAttribute.Location = new System.Drawing.Point(68, 35);
        cmbAttribute.Name = "cmbAttribute";
        cmbAttribute.Size = new System.Drawing.Size(163, 22);
        cmbAttribute.TabIndex = 2;
        cmbOperator.Location = new System.Drawing.Point(68, 62);
        cmbOperator.Name = "cmbOperator";
        cmbOperator.Size = new System.Drawing.Size(104, 22);
        cmbOperator.TabIndex = 3;
        btnSelect.Location = new System.Drawing.Point(365, 9);
        btnSelect.Name = "btnSelect";
        btnSelect.Size = new System.Drawing.Size(75, 23);
        btnSelect.TabIndex = 9;
        btnSelect.Text = "Select";
        btnSelect.Click += new System.EventHandler(btnSelect_Click);
        btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
        btnCancel.Location = new System.Drawing.Point(365, 274);
        btnCancel.Name = "btnCancel";
        btnCancel.Size = new System.Drawing.Size(75, 23);
        btnCancel.TabIndex = 13;
        btnCancel.Text = "Close";
        btnCancel.Click += new System.EventHandler(btnClose_Click);
        labelValue.AutoSize = true;
        labelValue.Location = new System.Drawing.Point(23, 92);
        labelValue.Name = "labelValue";
        labelValue.Size = new System.Drawing.Size(37, 13);
        labelValue.TabIndex = 17;
        labelValue.Text = "Value:";
        lblQuery2.AutoSize = true;
        lblQuery2.Location = new System.Drawing.Point(22, 198);
        lblQuery2.Name = "lblQuery2";
        lblQuery2.Size = new System.Drawing.Size(38, 13);
        lblQuery2.TabIndex = 19;
        lblQuery2.Text = "Query:";
        btnBuild.Location = new System.Drawing.Point(365, 198);
        btnBuild.Name = "btnBuild";
        btnBuild.Size = new System.Drawing.Size(75, 23);
        btnBuild.TabIndex = 12;
        btnBuild.Text = "Builder...";
        btnBuild.Click += new System.EventHandler(btnBuild_Click);
        txtQuery.Location = new System.Drawing.Point(68, 198);
        txtQuery.Multiline = true;
        txtQuery.Name = "txtQuery";
        txtQuery.Size = new System.Drawing.Size(291, 99);
        txtQuery.TabIndex = 8;
        chkCenterSelection.ButtonProperties.BorderOffset = 2;
        chkCenterSelection.Location = new System.Drawing.Point(68, 142);
        chkCenterSelection.Name = "chkCenterSelection";
        chkCenterSelection.Size = new System.Drawing.Size(173, 17);
        chkCenterSelection.TabIndex = 6;
        chkCenterSelection.Text = "Center selection";
        cmbField.Editable = true;
        cmbField.ListProperties.CheckBoxDataMember = "";
        cmbField.ListProperties.DataSource = null;
        cmbField.ListProperties.DisplayMember = "";
        cmbField.Location = new System.Drawing.Point(68, 89);
        cmbField.Name = "cmbField";
        cmbField.Size = new System.Drawing.Size(163, 22);
        cmbField.TabIndex = 4;
        chkAllSWMM5.ButtonProperties.BorderOffset = 2;
        chkAllSWMM5.Location = new System.Drawing.Point(68, 119);
        chkAllSWMM5.Name = "chkAllSWMM5";
        chkAllSWMM5.Size = new System.Drawing.Size(163, 17);
        chkAllSWMM5.TabIndex = 5;
        chkAllSWMM5.Text = "Search all SWMM5 layers";
        barCommands.Commands.AddRange(new Nevron.UI.WinForm.Controls.NCommand[2] { saveQueryCommand, deleteQueryCommand });
        barCommands.HasGripper = false;
        barCommands.Location = new System.Drawing.Point(311, 166);
        barCommands.Name = "barCommands";
        barCommands.Size = new System.Drawing.Size(48, 26);
        saveQueryCommand.Properties.ImageInfo.Image = PCSWMM.Properties.Resources._16_addShape;
        saveQueryCommand.Properties.TooltipText = "";
        deleteQueryCommand.Properties.ImageInfo.Image = PCSWMM.Properties.Resources._16_deleteShape;
        deleteQueryCommand.Properties.TooltipText = "";
        cmbSavedQuery.Location = new System.Drawing.Point(68, 169);
        cmbSavedQuery.Name = "cmbSavedQuery";
        cmbSavedQuery.Size = new System.Drawing.Size(237, 22);
        cmbSavedQuery.TabIndex = 7;
        lblFavorite.AutoSize = true;
        lblFavorite.Location = new System.Drawing.Point(19, 172);
        lblFavorite.Name = "lblFavorite";
        lblFavorite.Size = new System.Drawing.Size(41, 13);
        lblFavorite.TabIndex = 26;
        lblFavorite.Text = "Stored:";
        pnlAnalyze.Controls.Add(btnRefresh);
        pnlAnalyze.Controls.Add(lblQuery);
        pnlAnalyze.Controls.Add(grid);
        pnlAnalyze.Controls.Add(btnSelectAll);
        pnlAnalyze.Controls.Add(chkShowProfile);
        pnlAnalyze.Controls.Add(lblSummary);
        pnlAnalyze.Controls.Add(chkCenterSelection2);
        pnlAnalyze.Controls.Add(btnBack);
        pnlAnalyze.Controls.Add(btnReport);
        pnlAnalyze.Controls.Add(btnClose);
        pnlAnalyze.Controls.Add(label5);
        pnlAnalyze.Location = new System.Drawing.Point(673, 41);
        pnlAnalyze.Name = "pnlAnalyze";
        pnlAnalyze.Size = new System.Drawing.Size(461, 355);
        pnlAnalyze.TabIndex = 28;
        btnRefresh.Location = new System.Drawing.Point(128, 317);
        btnRefresh.Name = "btnRefresh";
        btnRefresh.Size = new System.Drawing.Size(75, 23);
        btnRefresh.TabIndex = 5;
        btnRefresh.Text = "Refresh";
        btnRefresh.Click += new System.EventHandler(btnRefresh_Click);
        lblQuery.Location = new System.Drawing.Point(66, 7);
        lblQuery.Name = "lblQuery";
        lblQuery.Size = new System.Drawing.Size(173, 29);
        lblQuery.TabIndex = 81;
        lblQuery.Text = "place holder";
        grid.AlternateRowColorBackColor = System.Drawing.Color.Empty;
        grid.AlternateRows = true;
        grid.BackColor = System.Drawing.Color.FromArgb(245, 245, 245);
        grid.ForeColor = System.Drawing.Color.Red;
        grid.FullRowSelect = true;
        grid.GridLines = true;
        grid.HeaderHeight = 32;
        grid.Location = new System.Drawing.Point(19, 58);
        grid.Name = "grid";
        grid.Size = new System.Drawing.Size(427, 253);
        grid.TabIndex = 3;
        grid.UseCompatibleStateImageBehavior = false;
        grid.View = System.Windows.Forms.View.Details;
        btnSelectAll.Location = new System.Drawing.Point(19, 317);
        btnSelectAll.Name = "btnSelectAll";
        btnSelectAll.Size = new System.Drawing.Size(75, 23);
        btnSelectAll.TabIndex = 4;
        btnSelectAll.Text = "Select all";
        chkShowProfile.ButtonProperties.BorderOffset = 2;
        chkShowProfile.Location = new System.Drawing.Point(326, 13);
        chkShowProfile.Name = "chkShowProfile";
        chkShowProfile.Size = new System.Drawing.Size(112, 19);
        chkShowProfile.TabIndex = 1;
        chkShowProfile.Text = "Show profile";
        lblSummary.AutoSize = true;
        lblSummary.Location = new System.Drawing.Point(16, 39);
        lblSummary.Name = "lblSummary";
        lblSummary.Size = new System.Drawing.Size(65, 13);
        lblSummary.TabIndex = 77;
        lblSummary.Text = "place holder";
        chkCenterSelection2.ButtonProperties.BorderOffset = 2;
        chkCenterSelection2.Location = new System.Drawing.Point(326, 33);
        chkCenterSelection2.Name = "chkCenterSelection2";
        chkCenterSelection2.Size = new System.Drawing.Size(112, 19);
        chkCenterSelection2.TabIndex = 2;
        chkCenterSelection2.Text = "Center selection";
        btnBack.Location = new System.Drawing.Point(209, 317);
        btnBack.Name = "btnBack";
        btnBack.Size = new System.Drawing.Size(75, 23);
        btnBack.TabIndex = 6;
        btnBack.Text = "&Back";
        btnBack.Click += new System.EventHandler(btnBack_Click);
        btnReport.Location = new System.Drawing.Point(290, 317);
        btnReport.Name = "btnReport";
        btnReport.Size = new System.Drawing.Size(75, 23);
        btnReport.TabIndex = 7;
        btnReport.Text = "Report";
        btnClose.DialogResult = System.Windows.Forms.DialogResult.Cancel;
        btnClose.Location = new System.Drawing.Point(371, 317);
        btnClose.Name = "btnClose";
        btnClose.Size = new System.Drawing.Size(75, 23);
        btnClose.TabIndex = 8;
        btnClose.Text = "&Close";
        btnClose.Click += new System.EventHandler(btnClose_Click);
        label5.AutoSize = true;
        label5.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
        label5.Location = new System.Drawing.Point(16, 8);
        label5.Name = "label5";
        label5.Size = new System.Drawing.Size(44, 13);
        label5.TabIndex = 72;
        label5.Text = "Query:";
        btnAnalyze.Location = new System.Drawing.Point(365, 67);
        btnAnalyze.Name = "btnAnalyze";
        btnAnalyze.Size = new System.Drawing.Size(75, 23);
        btnAnalyze.TabIndex = 11;
        btnAnalyze.Text = "List...";
        btnAnalyze.Click += new System.EventHandler(btnAnalyze_Click);
        pnlFirst.Controls.Add(lblLayer);
        pnlFirst.Controls.Add(cmbLayers);
        pnlFirst.Controls.Add(btnSelectIn);
        pnlFirst.Controls.Add(lblAttr);
        pnlFirst.Controls.Add(btnAnalyze);
        pnlFirst.Controls.Add(lblOperator);
        pnlFirst.Controls.Add(cmbAttribute);
        pnlFirst.Controls.Add(lblFavorite);
        pnlFirst.Controls.Add(cmbOperator);
        pnlFirst.Controls.Add(barCommands);
        pnlFirst.Controls.Add(btnSelect);
        pnlFirst.Controls.Add(cmbSavedQuery);
        pnlFirst.Controls.Add(btnCancel);
        pnlFirst.Controls.Add(chkAllSWMM5);
        pnlFirst.Controls.Add(cmbField);
        pnlFirst.Controls.Add(labelValue);
        pnlFirst.Controls.Add(chkCenterSelection);
        pnlFirst.Controls.Add(lblQuery2);
        pnlFirst.Controls.Add(txtQuery);
        pnlFirst.Controls.Add(btnBuild);
        pnlFirst.Location = new System.Drawing.Point(6, 6);
        pnlFirst.Name = "pnlFirst";
        pnlFirst.Size = new System.Drawing.Size(455, 308);
        pnlFirst.TabIndex = 0;
        lblLayer.AutoSize = true;
        lblLayer.Location = new System.Drawing.Point(24, 11);
        lblLayer.Name = "lblLayer";
        lblLayer.Size = new System.Drawing.Size(36, 13);
        lblLayer.TabIndex = 29;
        lblLayer.Text = "Layer:";
        btnSelectIn.Location = new System.Drawing.Point(365, 38);
        btnSelectIn.Name = "btnSelectIn";
        btnSelectIn.Size = new System.Drawing.Size(75, 23);
        btnSelectIn.TabIndex = 10;
        btnSelectIn.Text = "Select within";
        cmbLayers.Caption(null);
        cmbLayers.Location = new System.Drawing.Point(68, 8);
        cmbLayers.Name = "cmbLayers";
        cmbLayers.SelectedIndex(-1);
        cmbLayers.Size = new System.Drawing.Size(237, 22);
        cmbLayers.TabIndex = 1;
        AcceptButton = btnSelect;
        AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
        AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        ClientSize = new System.Drawing.Size(1177, 472);
        Controls.Add(pnlFirst);
        Controls.Add(pnlAnalyze);
        FormBorderStyle = System.Windows.Forms.FormBorderStyle.Fixed3D;
        KeyPreview = true;
        MaximizeBox = false;
        MinimizeBox = false;
        Name = "FormSelect";
        ShowIcon = false;
        ShowInTaskbar = false;
        Text = "Select by Query";
        FormClosing += new System.Windows.Forms.FormClosingEventHandler(FormSelect_FormClosing);
        Load += new System.EventHandler(FormSelect_Load);
        Shown += new System.EventHandler(FormSelect_Shown);
        pnlAnalyze.ResumeLayout(false);
        pnlAnalyze.PerformLayout();
        pnlFirst.ResumeLayout(false);
        pnlFirst.PerformLayout();
        ResumeLayout(false);
    }
}
