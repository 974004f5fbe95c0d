/*
 * A two-phase dialog that recomputes conduit inlet and outlet offsets from user-chosen numeric
 * fields and then writes them back to the conduit layer. On load it fills two field pickers with
 * the layer's editable numeric fields plus a "none" entry. The first Analyze click validates the
 * choices, fills a results grid with old and new offsets per conduit, and swaps the input panel
 * for the results panel. The second Analyze click, recognised by the button text set after
 * analysis, writes the non-blank new values to the InOffset/OutOffset attributes. The
 * setInlet/setOutlet flags set during validation drive computing, applying and reporting alike.
 */
using Nevron.UI.WinForm.Controls;
using Nevron.UI.WinForm.Docking;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using TatukGIS.NDK;

public class FormSetConduitOffset : HelpAwareForm
{
    /// <summary>
    /// Grid column layout: 0 is the conduit name, 1 and 2 the old and new inlet offsets, 3 and 4
    /// the old and new outlet offsets. The methods below index SubItems with these literal numbers,
    /// so the order must match columnHeaders.
    /// </summary>
    private const int NameColumn = 0;
    private const int OldInletColumn = 1;
    private const int OldOutletColumn = 3;
    private const int NewInletColumn = 2;
    private const int NewOutletColumn = 4;
    private FormMain formMain;
    /// <summary>
    /// The conduit layer fetched on load; ValidateInputs, ComputeOffsets and SyncSelection all read
    /// this reference.
    /// </summary>
    private TGIS_LayerVector conduitLayer;
    /// <summary>
    /// Either "m" or "ft", chosen from the project unit system on load; it is inserted into the
    /// offset column headers and the report headers.
    /// </summary>
    private string unitSuffix;
    /// <summary>
    /// Set by ValidateInputs from the picker choices and read afterwards by ComputeOffsets,
    /// ApplyOffsets and ShowReport, so all three handle the same side(s).
    /// </summary>
    private bool setInlet;
    private bool setOutlet;
    /// <summary>
    /// Set whenever the grid selection index changes and cleared by SyncSelection, so a run of
    /// index changes leads to one map sync when the mouse or key is released.
    /// </summary>
    private bool selectionChanged = false;
    private IContainer components;
    private NButton btnCancel;
    private NButton btnAnalyze;
    private Label lblLabel;
    private Label label1;
    private ItemGridControl cmbInlet;
    private ItemGridControl cmbOutlet;
    private NCheckBox chkSelectedOnly;
    private Label lblNote;
    private Label label3;
    private NButton btnReport;
    private NButton btnCopy;
    private Panel pnlResults;
    private NCheckBox chkCenterSelection;
    private Label timeLabel;
    private NCommand optionsPopupCommand;
    private NListView grid;
    private Panel pnlMain;
    private TimedContextMenu contextMenu;
    /// <summary>
    /// Entry 0 is used as-is; entries 1 to 4 are passed to string.Format with unitSuffix as {0}
    /// when the columns are built on load.
    /// </summary>
    private readonly string[] columnHeaders = new string[] { Localizer2.GetLocalizedString("119"), Localizer2.GetLocalizedString("6393"), Localizer2.GetLocalizedString("6394"), Localizer2.GetLocalizedString("6396"), Localizer2.GetLocalizedString("6397") };
    /// <summary>
    /// Added as the last item of both field pickers and selected by default; ValidateInputs treats
    /// a choice equal to it (trimmed, ignoring case) as "do not set this end".
    /// </summary>
    private readonly string noneText = Localizer2.GetLocalizedString("202");

    public FormSetConduitOffset(FormMain mainForm)
    {
        // HelpTopic is set first, before the controls exist; the captions below overwrite the
        // design-time texts from InitializeComponent, so they must follow it.
        this.HelpTopic = 0x53;
        base.Owner = mainForm;
        this.formMain = mainForm;
        this.InitializeComponent();
        this.btnCancel.Text = Localizer2.GetLocalizedString("3");
        this.btnAnalyze.Text = Localizer2.GetLocalizedString("6406");
        this.lblLabel.Text = Localizer2.GetLocalizedString("6924");
        this.label1.Text = Localizer2.GetLocalizedString("6925");
        this.chkSelectedOnly.Text = Localizer2.GetLocalizedString("6407");
        this.label3.Text = Localizer2.GetLocalizedString("6926");
        this.btnReport.Text = Localizer2.GetLocalizedString("1360");
        this.btnCopy.Text = Localizer2.GetLocalizedString("451");
        this.chkCenterSelection.Text = Localizer2.GetLocalizedString("1287");
        this.timeLabel.Text = string.Empty;
        this.optionsPopupCommand.Properties.Text = Localizer2.GetLocalizedString("13");
        this.Text = Localizer2.GetLocalizedString("6923");
        this.lblNote.Text = Localizer2.GetLocalizedString("6922");
        // The design-time client size (0x4b0 by 0x216) is far wider than the input panel; this
        // shrinks the form to end 12 pixels past the Cancel button.
        this.ClientSize = new Size(this.btnCancel.Bounds.Right + 12, this.btnCancel.Bounds.Bottom + 12);
        FormMain.ApplyButtonTheme(this);
        if (Localizer2.GetLanguage() == Localizer2.Languages.Chinese)
        {
            this.label3.Font = new System.Drawing.Font(this.Font.Name, this.Font.Size, FontStyle.Bold);
        }
        // Localized labels can be wider than the design layout. If the wider of the two labels
        // ends past the pickers' left edge, both pickers move right by the overlap and shrink by
        // the same amount, keeping their right edge. Example: label right 170, picker X 166 gives
        // a shift of 4, so X becomes 170 and width 179 becomes 175.
        int right = this.label1.Bounds.Right;
        if (right < this.lblLabel.Bounds.Right)
        {
            right = this.lblLabel.Bounds.Right;
        }
        if (right > this.cmbOutlet.Location.X)
        {
            right -= this.cmbOutlet.Location.X;
            this.cmbOutlet.Location = new System.Drawing.Point(this.cmbOutlet.Location.X + right, this.cmbOutlet.Location.Y);
            this.cmbOutlet.Width -= right;
            this.cmbInlet.Location = new System.Drawing.Point(this.cmbInlet.Location.X + right, this.cmbInlet.Location.Y);
            this.cmbInlet.Width -= right;
        }
        // If the note label plus a 12-pixel margin is wider than the form, the panel and form are
        // widened and Cancel and Analyze are re-aligned from the new right edge with a 6-pixel
        // gap.
        right = this.lblNote.Bounds.Right + 12;
        if (right > this.ClientSize.Width)
        {
            this.pnlMain.Width = right;
            this.ClientSize = new Size(right, this.ClientSize.Height);
            right = ((right - 12) - this.btnCancel.Width);
            this.btnCancel.Location = new Point(right, this.btnCancel.Location.Y);
            right = ((right - 6) - this.btnAnalyze.Width);
            this.btnAnalyze.Location = new Point(right, this.btnAnalyze.Location.Y);
        }
    }

    /// <summary>
    /// Builds the picker lists and grid columns; if the conduit layer is missing it reports this
    /// and closes the form before anything else is set up.
    /// </summary>
    private void FormSetConduitOffset_Load(object sender, EventArgs e)
    {
        NUIManager.ApplyPalette(this);
        this.BackColor = NUIManager.Palette.Control;
        string item;
        TGIS_FieldInfo o;
        // Names in this set are left out of the pickers. The comparison ignores case, so a layer
        // field differing only in case from a catalog field is still excluded.
        Dictionary<string, string> excludedFields = new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase);
        for (int i = 0; i < FieldCatalog.ConduitFields().Length; i++)
        {
            item = FieldCatalog.ConduitFields()[i].GetLayerFieldName();
            excludedFields.Add(item, item);
        }
        this.conduitLayer = (TGIS_LayerVector) this.formMain.tgis_ViewerWnd_0.Get(AppConstants.ObjectTypeNames[5]);
        if (this.conduitLayer == null)
        {
            FormMessage.ShowTextWithCaptionAndIcon(Localizer2.GetLocalizedString("731"), this.Text, MessageBoxIcon.Hand);
            base.Close();
        }
        else
        {
            Dictionary<string, string> mappedFields = null;
            // The loop below assumes this call leaves mappedFields non-null; otherwise the foreach
            // throws.
            FieldCatalog.GetReadOnlyFieldNames(this.conduitLayer, ref mappedFields);
            // Read-only fields are added by their value, with the key stored alongside. A value
            // already present is skipped rather than added again.
            foreach (KeyValuePair<string, string> pair2 in mappedFields)
            {
                if (!excludedFields.ContainsKey(pair2.Value))
                {
                    excludedFields.Add(pair2.Value, pair2.Key);
                }
            }
            // Making the conduit layer current before reading its selection keeps the main
            // window's current layer in line with what this dialog edits.
            if (this.formMain.GetCurrentLayer() != this.conduitLayer)
            {
                this.formMain.SetCurrentLayer(this.conduitLayer);
            }
            // "Selected only" is ticked and enabled only when the layer already has a selection;
            // otherwise it stays unchecked and disabled, so ValidateInputs takes all shapes.
            if (AppHelpers.HasSelectedShapes(this.conduitLayer))
            {
                this.chkSelectedOnly.Checked = true;
                this.chkSelectedOnly.Enabled = true;
            }
            else
            {
                this.chkSelectedOnly.Enabled = false;
            }
            List<string> list = new List<string>();
            if (this.conduitLayer != null)
            {
                for (int i = 0; i < this.conduitLayer.Fields.Count; i++)
                {
                    o = this.conduitLayer.FieldInfo(i);
                    item = o.Name;
                    // Only Float or Number fields that are not excluded can serve as elevation
                    // sources, since ComputeOffsets parses the chosen field as a double.
                    if (!excludedFields.ContainsKey(item) && ((o.FieldType == TGIS_FieldType.Float) || (o.FieldType == TGIS_FieldType.Number)))
                    {
                        list.Add(item);
                    }
                }
            }
            // noneText goes last, so selecting count minus one makes "none" the default on both
            // pickers and the user must pick at least one field.
            list.Add(this.noneText);
            this.cmbInlet.items.AddTexts(list.ToArray());
            this.cmbOutlet.items.AddTexts(list.ToArray());
            this.cmbInlet.SelectedIndex(this.cmbInlet.items.method_2() - 1);
            this.cmbOutlet.SelectedIndex(this.cmbOutlet.items.method_2() - 1);
            if (this.formMain.GetProject().UnitSystem == FieldCatalog.TUnitSystem.SI)
            {
                this.unitSuffix = "m";
            }
            else
            {
                this.unitSuffix = "ft";
            }
            for (int i = 0; i < this.columnHeaders.Length; i++)
            {
                if (i == 0)
                {
                    item = this.columnHeaders[i];
                }
                else
                {
                    item = string.Format(this.columnHeaders[i], this.unitSuffix);
                }
                // Column 0 sorts as text and the four offset columns sort as numbers
                // (StringAsDouble), so for example 10.5 sorts after 9.2.
                this.grid.Columns.Add("col" + i.ToString(), item);
                if (i == 0)
                {
                    this.grid.ExtendedColumns.Add(new NHeaderColumnExtendedInfo(this.grid.Columns[i], ContentAlignment.MiddleCenter, ContentAlignment.MiddleCenter, ContentAlignment.MiddleCenter, Nevron.UI.ImageTextRelation.ImageBeforeText, null, new Nevron.UI.NPadding(4, 2, 2, 4), true, SortMode.String, true));
                }
                else
                {
                    this.grid.ExtendedColumns.Add(new NHeaderColumnExtendedInfo(this.grid.Columns[i], ContentAlignment.MiddleCenter, ContentAlignment.MiddleCenter, ContentAlignment.MiddleCenter, Nevron.UI.ImageTextRelation.ImageBeforeText, null, new Nevron.UI.NPadding(4, 2, 2, 4), true, SortMode.StringAsDouble, true));
                }
            }
            AppHelpers.StyleListView(this.grid);
            // The results panel and its Copy and Report buttons stay hidden until the first
            // successful analysis.
            this.pnlResults.Visible = false;
            this.btnCopy.Visible = false;
            this.btnReport.Visible = false;
            AppHelpers.ResizeCheckAndRadioButtons(this.pnlMain);
            AppHelpers.ResizeCheckAndRadioButtons(this.pnlResults);
        }
    }

    /// <summary>
    /// Returns true with the shape ids to process only when at least one end has a field, the
    /// expression-field prompt passes, and the id list is non-empty. As side effects it sets
    /// setInlet/setOutlet, and on an empty id list or a missing layer or project it closes the
    /// form.
    /// </summary>
    private bool ValidateInputs(out List<long> shapeIds)
    {
        shapeIds = new List<long>();
        if ((this.conduitLayer != null) && (this.formMain.GetProject() != null))
        {
            this.setInlet = true;
            this.setOutlet = true;
            string inletField = this.cmbInlet.Text;
            string outletField = this.cmbOutlet.Text;
            // A null, empty or "none" choice turns that end off; both ends off is rejected below
            // with focus moved back to the inlet picker.
            if (((inletField == null) || (inletField == "")) || AppHelpers.EqualsIgnoreCaseTrimmed(inletField, this.noneText))
            {
                this.setInlet = false;
            }
            if (((outletField == null) || (outletField == "")) || AppHelpers.EqualsIgnoreCaseTrimmed(outletField, this.noneText))
            {
                this.setOutlet = false;
            }
            if (!this.setInlet && !this.setOutlet)
            {
                FormMessage.ShowTextWithCaptionAndIcon(Localizer2.GetLocalizedString("6927"), this.Text, MessageBoxIcon.Hand);
                this.cmbInlet.Focus();
                return false;
            }
            // Only the attribute names being written are passed to PromptExpressionFields; when
            // that call returns true the analysis stops here without computing anything.
            List<string> offsetFields = new List<string>();
            if (this.setInlet)
            {
                offsetFields.Add("InOffset");
            }
            if (this.setOutlet)
            {
                offsetFields.Add("OutOffset");
            }
            if (this.formMain.PromptExpressionFields(this.Text, this.conduitLayer, offsetFields.ToArray(), this))
            {
                return false;
            }
            if (this.chkSelectedOnly.Checked)
            {
                shapeIds = AppHelpers.GetSelectedShapeIds(this.conduitLayer);
            }
            else
            {
                shapeIds = AppHelpers.GetAllShapeIds(this.conduitLayer);
            }
            if (shapeIds.Count == 0)
            {
                FormMessage.ShowTextWithCaptionAndIcon(Localizer2.GetLocalizedString("6928"), this.Text, MessageBoxIcon.Hand);
                base.Close();
                return false;
            }
            return true;
        }
        FormMessage.ShowTextWithCaptionAndIcon(Localizer2.GetLocalizedString("731"), this.Text, MessageBoxIcon.Hand);
        base.Close();
        return false;
    }

    /// <summary>
    /// Handles both phases. After a successful analysis the button text is set to
    /// AppConstants.ErrorDialogTitle, and a later click that finds that text applies the offsets
    /// instead of analysing again.
    /// </summary>
    private void btnAnalyze_Click(object sender, EventArgs e)
    {
        try
        {
            if (this.btnAnalyze.Text == AppConstants.ErrorDialogTitle)
            {
                // The offsets are applied only when both run-manager checks return false;
                // otherwise ShowHelp is called and nothing is written.
                if (!this.formMain.GetRealtimeRunManager().method_0() && !this.formMain.GetRealtimeRunManager().method_1())
                {
                    this.ApplyOffsets();
                    // After applying, Analyze is disabled and Cancel is relabelled, so the same
                    // results cannot be written twice.
                    this.btnAnalyze.Enabled = false;
                    this.btnCancel.Text = AppConstants.WarningDialogTitle;
                    return;
                }
                this.formMain.GetRealtimeRunManager().ShowHelp();
                return;
            }
            List<long> shapeIds;
            if (!this.ValidateInputs(out shapeIds))
            {
                return;
            }
            AppHelpers.ShowWaitCursor();
            this.ComputeOffsets(shapeIds);
            this.pnlResults.BringToFront();
            // The results panel replaces the input panel. The form is resized to the panel plus a
            // 12-pixel margin, and buttons are placed right to left from that edge with 6-pixel
            // gaps: Cancel, Analyze, Report, Copy.
            this.pnlResults.Location = AppHelpers.ScalePoint(15, 10);
            int x;
            int y = this.btnReport.Location.Y;
            x = this.pnlResults.Bounds.Right + 12;
            this.ClientSize = new Size(x, this.btnReport.Bounds.Bottom + 12);
            x = ((x - 12) - this.btnCancel.Width);
            this.btnCancel.Location = new System.Drawing.Point(x, y);
            x = ((x - 6) - this.btnCancel.Width);
            this.btnAnalyze.Location = new System.Drawing.Point(x, y);
            x = ((x - 6) - this.btnAnalyze.Width);
            this.btnReport.Location = new System.Drawing.Point(x, y);
            x = ((x - 6) - this.btnReport.Width);
            this.btnCopy.Location = new System.Drawing.Point(x, y);
            this.pnlResults.Visible = true;
            this.btnCopy.Visible = true;
            this.btnReport.Visible = true;
            this.pnlMain.Visible = false;
            this.Refresh();
            this.btnAnalyze.Text = AppConstants.ErrorDialogTitle;
            // The form is centered on the primary screen's working area, since its size has just
            // changed a lot.
            x = ((Screen.PrimaryScreen.WorkingArea.Width - this.Width) / 2);
            y = ((Screen.PrimaryScreen.WorkingArea.Height - this.Height) / 2);
            this.Location = new System.Drawing.Point(x, y);
            // The count shown is the number of grid rows, one per processed shape, including rows
            // whose end nodes were not found.
            this.timeLabel.Text = string.Format(Localizer2.GetLocalizedString("6422"), this.grid.Items.Count);
        }
        catch (Exception exception)
        {
            AppHelpers.ShowErrorDialog(exception, null);
        }
        finally
        {
            AppHelpers.ResetCursor();
        }
    }

    private void chkCenterSelection_CheckedChanged(object sender, EventArgs e)
    {
        if (this.chkCenterSelection.Checked)
        {
            this.formMain.ZoomToLayers(true);
        }
        this.grid.Focus();
    }

    /// <summary>
    /// Puts the grid on the clipboard as tab-separated text: one header line with the column
    /// captions, then one line per row with every column.
    /// </summary>
    private void btnCopy_Click(object sender, EventArgs e)
    {
        int i, j;
        StringBuilder builder = new StringBuilder();
        string item = null;
        // When this run-manager check returns true, nothing is copied and ShowHelp is called
        // instead; btnReport_Click uses the same check.
        if (this.formMain.GetRealtimeRunManager().method_0())
        {
            this.formMain.GetRealtimeRunManager().ShowHelp();
            return;
        }
        for (i = 0; i < this.grid.Columns.Count; i++)
        {
            if (i == 0)
            {
                item = this.grid.Columns[i].Text;
            }
            else
            {
                item = item + "\t" + this.grid.Columns[i].Text;
            }
        }
        builder.AppendLine(item);
        for (i = 0; i < this.grid.Items.Count; i++)
        {
            for (j = 0; j < this.grid.Columns.Count; j++)
            {
                if (j == 0)
                {
                    item = this.grid.Items[i].SubItems[j].Text;
                }
                else
                {
                    item = item + "\t" + this.grid.Items[i].SubItems[j].Text;
                }
            }
            builder.AppendLine(item);
        }
        item = builder.ToString();
        Clipboard.SetText(item);
        this.grid.Focus();
    }

    private void btnReport_Click(object sender, EventArgs e)
    {
        if (this.formMain.GetRealtimeRunManager().method_0())
        {
            this.formMain.GetRealtimeRunManager().ShowHelp();
            return;
        }
        this.ShowReport();
        this.grid.Focus();
    }

    /// <summary>
    /// Errors here are only written to the console, so a failing map sync or menu display does not
    /// interrupt the user.
    /// </summary>
    private void grid_MouseUp(object sender, MouseEventArgs e)
    {
        try
        {
            if (this.selectionChanged)
            {
                this.SyncSelection();
            }
            if ((e != null) && (e.Button == MouseButtons.Right))
            {
                // The context menu holds only the Select All command.
                this.contextMenu.Show(sender, Cursor.Position);
            }
        }
        catch (Exception exception)
        {
            Console.Write(exception.ToString());
        }
    }

    private void grid_KeyUp(object sender, KeyEventArgs e)
    {
        if (this.selectionChanged)
        {
            this.SyncSelection();
        }
    }

    private void grid_SelectedIndexChanged(object sender, EventArgs e)
    {
        this.selectionChanged = true;
    }

    /// <summary>
    /// Clears the pending flag first, then hands the grid selection to ShapeSelection, which maps
    /// each row to a shape of the conduit layer and applies the result, centering on it when
    /// "Center selection" is ticked. LayerIndex 5 is the same index used to fetch the conduit layer
    /// from AppConstants.ObjectTypeNames.
    /// </summary>
    private void SyncSelection()
    {
        this.selectionChanged = false;
        ShapeSelection selection = new ShapeSelection(this.grid, this.chkCenterSelection.Checked, false, null)
        {
            LayerIndex = 5
        };
        selection.ProcessSelectedShapes(new Func<ListViewItem, TGIS_Shape>(selection.GetShapeByItem), this.conduitLayer, null);
    }

    /// <summary>
    /// Adds one grid row per shape id, in list order. Each new offset is the chosen field's value
    /// on the conduit minus the end node's InvertElev, rounded to 3 decimals. Example: inlet field
    /// 101.23456 and node invert 100.0 give 1.23456, shown as 1.235.
    /// </summary>
    private void ComputeOffsets(List<long> shapeIds)
    {
        TGIS_Shape shape;
        TGIS_Shape shape2;
        StringBuilder builder = new StringBuilder();
        double offset;
        double nodeInvert;
        string nodeName;
        string inletField = this.cmbInlet.Text;
        string outletField = this.cmbOutlet.Text;
        ProgressCounter progress = new ProgressCounter(Localizer2.GetLocalizedString("6929"), shapeIds.Count, false);
        string logText;
        for (int i = 0; i < shapeIds.Count; i++)
        {
            progress.Increment(0);
            shape = this.conduitLayer.GetShape(shapeIds[i]);
            shape = shape.MakeEditable();
            // All four offset cells start blank so the indexed writes below always have a target.
            // If an end is skipped or its node is missing, its cells stay blank and ApplyOffsets
            // leaves that attribute unchanged.
            ListViewItem item = new ListViewItem((shape != null) ? ShapeExtensions.GetName(shape) : null);
            for (int j = 1; j < this.columnHeaders.Length; j++)
            {
                item.SubItems.Add("");
            }
            if (this.setInlet)
            {
                nodeName = AppHelpers.GetShapeFieldString(shape, "InletNode");
                shape2 = this.formMain.gclass27_0.method_61(nodeName);
                if (shape2 != null)
                {
                    // Unparseable or empty text becomes 0 through ParseDoubleOrZero, so a blank
                    // elevation field produces the negative of the node invert rather than an
                    // error.
                    nodeInvert = AppHelpers.ParseDoubleOrZero(AppHelpers.GetShapeFieldString(shape2, "InvertElev"));
                    offset = AppHelpers.ParseDoubleOrZero(AppHelpers.GetShapeFieldString(shape, inletField));
                    offset -= nodeInvert;
                    offset = Math.Round(offset, 3);
                    item.SubItems[2].Text = offset.ToString();
                    // The old column shows the conduit's current InOffset text, so the grid can
                    // compare it with the value about to be written.
                    item.SubItems[1].Text = AppHelpers.GetShapeFieldString(shape, "InOffset");
                }
                else
                {
                    // A missing inlet node is logged and the row is still added, with blank inlet
                    // cells. All messages are gathered and written to the log once after the loop.
                    builder.AppendLine(string.Format(Localizer2.GetLocalizedString("2630"), nodeName));
                }
            }
            if (this.setOutlet)
            {
                nodeName = AppHelpers.GetShapeFieldString(shape, "OutletNode");
                shape2 = this.formMain.gclass27_0.method_61(nodeName);
                if (shape2 != null)
                {
                    nodeInvert = AppHelpers.ParseDoubleOrZero(AppHelpers.GetShapeFieldString(shape2, "InvertElev"));
                    offset = AppHelpers.ParseDoubleOrZero(AppHelpers.GetShapeFieldString(shape, outletField));
                    offset -= nodeInvert;
                    offset = Math.Round(offset, 3);
                    item.SubItems[4].Text = offset.ToString();
                    item.SubItems[3].Text = AppHelpers.GetShapeFieldString(shape, "OutOffset");
                }
                else
                {
                    builder.AppendLine(string.Format(Localizer2.GetLocalizedString("2631"), nodeName));
                }
            }
            this.grid.Items.Add(item);
        }
        progress.Finish();
        logText = builder.ToString();
        if (!string.IsNullOrEmpty(logText))
        {
            this.formMain.WriteLogMessage(logText, Localizer2.GetLocalizedString("1223"));
        }
    }

    /// <summary>
    /// Writes the grid's new offsets back to the conduit layer. Each row is matched to a shape by
    /// the name in column 0, not by the ids used during analysis, so a name no longer found is
    /// logged and skipped.
    /// </summary>
    private void ApplyOffsets()
    {
        TGIS_Shape shape;
        string cellText;
        StringBuilder builder = new StringBuilder();
        List<PCSWMM.LyrProp.TField> inOffsetFields;
        List<PCSWMM.LyrProp.TField> outOffsetFields;
        List<PCSWMM.LyrProp.TField> slopeFields;
        ProgressCounter progress = new ProgressCounter(Localizer2.GetLocalizedString("6416"), this.grid.Items.Count, false);
        // The layer is fetched again and its InOffset, OutOffset and Slope field lists are
        // collected once before the loop and passed to every attribute write.
        TGIS_LayerVector vector = (TGIS_LayerVector) this.formMain.tgis_ViewerWnd_0.Get(AppConstants.ObjectTypeNames[5]);
        inOffsetFields = LayerFieldConfig.GetFieldsByAttribute(vector, "InOffset");
        outOffsetFields = LayerFieldConfig.GetFieldsByAttribute(vector, "OutOffset");
        slopeFields = LayerFieldConfig.GetFieldsByAttribute(vector, "Slope");
        List<string> fieldNames = new List<string>();
        if (this.setInlet)
        {
            fieldNames.Add("InOffset");
        }
        if (this.setOutlet)
        {
            fieldNames.Add("OutOffset");
        }
        // This value is computed once and passed to AppendSlopeForShape for every shape.
        bool flagbulk = this.formMain.HasValidConduits();
        for (int i = 0; i < this.grid.Items.Count; i++)
        {
            cellText = this.grid.Items[i].SubItems[0].Text;
            shape = this.formMain.gclass27_0.method_64(cellText);
            if (shape == null)
            {
                builder.AppendLine(string.Format(Localizer2.GetLocalizedString("6417"), cellText));
            }
            else
            {
                shape = shape.MakeEditable();
                if (this.setInlet && (this.grid.Items[i].SubItems[2].Text != ""))
                {
                    // A blank cell (end node not found during analysis) is not written, so the
                    // existing attribute value is kept.
                    cellText = this.grid.Items[i].SubItems[2].Text;
                    this.formMain.SetShapeAttribute(shape, "InOffset", cellText, false, inOffsetFields, false);
                }
                if (this.setOutlet && (this.grid.Items[i].SubItems[4].Text != ""))
                {
                    cellText = this.grid.Items[i].SubItems[4].Text;
                    this.formMain.SetShapeAttribute(shape, "OutOffset", cellText, false, outOffsetFields, false);
                }
                // The slope is updated after both offsets are written for the shape. The progress
                // counter advances only for shapes found by name, so unmatched rows do not move
                // it.
                this.formMain.AppendSlopeForShape(shape, builder, flagbulk, slopeFields);
                progress.Increment(0);
            }
        }
        // Only the attribute names actually written (fieldNames) are passed on, mirroring the list
        // given to PromptExpressionFields during validation.
        this.formMain.TryAddExpressionFields(vector, fieldNames);
        progress.Finish();
        // The main window's status, hydraulic groups, views and attribute display are all
        // refreshed once, after every shape has been updated.
        this.formMain.RefreshStatusSafe(true);
        this.formMain.HydraulicPanel.RefreshAllGroups();
        this.formMain.RefreshStableView();
        this.formMain.RefreshAttributesAsync();
        this.formMain.RefreshViewer();
        if (builder.Length > 0)
        {
            this.formMain.WriteLogMessage(builder.ToString(), Localizer2.GetLocalizedString("1223"));
            builder.Length = 0;
        }
    }

    /// <summary>
    /// Builds a plain-text report of the grid and shows it in a modal text editor without its
    /// action button. The header and row layout follow setInlet/setOutlet: both ends give five
    /// columns, one end gives the name plus that end's old and new columns.
    /// </summary>
    private void ShowReport()
    {
        string line;
        StringBuilder builder = new StringBuilder();
        if (this.grid.Items.Count > 0)
        {
            builder.AppendLine(AppHelpers.BuildCopyrightLine(Localizer2.GetLocalizedString("6932"), this.formMain.gclass1_0.string_124));
            builder.AppendLine(string.Format(Localizer2.GetLocalizedString("6413"), this.grid.Items.Count));
            if (this.setInlet && this.setOutlet)
            {
                line = "          \tOld inlet   \tNew inlet   \tOld outlet  \tNew outlet";
                line = line + string.Format("\r\nName        \toffset ({0})\toffset ({0})\toffset ({0})\toffset ({0})", this.unitSuffix);
                line = line + "\r\n----------------------------------------------------------------------------";
            }
            else if (this.setInlet)
            {
                line = "          \tOld inlet   \tNew inlet ";
                line = line + string.Format("\r\nName        \toffset ({0})\toffset ({0})  ", this.unitSuffix);
                line = line + "\r\n-----------------------------------------------------";
            }
            else
            {
                line = "          \tOld outlet  \tNew outlet";
                line = line + string.Format("\r\nName        \toffset ({0})\toffset ({0})", this.unitSuffix);
                line = line + "\r\n------------------------------------------------------";
            }
            builder.AppendLine(line);
            for (int i = 0; i < this.grid.Items.Count; i++)
            {
                if (this.setInlet && this.setOutlet)
                {
                    // Every column except the last is padded to 10 characters and columns are
                    // tab-separated, so the values line up under the fixed-width header above.
                    line = AppHelpers.PadWithSpaces(10, this.grid.Items[i].SubItems[0].Text) + "\t" + AppHelpers.PadWithSpaces(10, this.grid.Items[i].SubItems[1].Text) + "\t" + AppHelpers.PadWithSpaces(10, this.grid.Items[i].SubItems[2].Text) + "\t" + AppHelpers.PadWithSpaces(10, this.grid.Items[i].SubItems[3].Text) + "\t" + this.grid.Items[i].SubItems[4].Text;
                }
                else if (this.setInlet)
                {
                    line = AppHelpers.PadWithSpaces(10, this.grid.Items[i].SubItems[0].Text) + "\t" + AppHelpers.PadWithSpaces(10, this.grid.Items[i].SubItems[1].Text) + "\t" + this.grid.Items[i].SubItems[2].Text;
                }
                else
                {
                    line = AppHelpers.PadWithSpaces(10, this.grid.Items[i].SubItems[0].Text) + "\t" + AppHelpers.PadWithSpaces(10, this.grid.Items[i].SubItems[3].Text) + "\t" + this.grid.Items[i].SubItems[4].Text;
                }
                builder.AppendLine(line);
            }
        }
        // With an empty grid nothing was appended, so the string is empty and a message is shown
        // instead of the editor.
        line = builder.ToString();
        if ((line != null) && (line != ""))
        {
            FormTextEditor editor = new FormTextEditor(this.formMain, true, this.Text)
            {
                showActionButton = false
            };
            editor.SetEditorText(line);
            editor.ShowDialog();
        }
        else
        {
            FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("6928"), MessageBoxIcon.Hand);
        }
    }

    /// <summary>
    /// Runs from the context menu or Ctrl+A. Each row is selected in turn, then the map is synced
    /// here, because no mouse-up or key-up may follow to consume the pending flag.
    /// </summary>
    private void optionsPopupCommand_Click(object sender, CommandEventArgs e)
    {
        for (int i = 0; i < this.grid.Items.Count; i++)
        {
            this.grid.Items[i].Selected = true;
        }
        this.grid.Refresh();
        if (this.selectionChanged)
        {
            this.SyncSelection();
        }
        this.grid.Focus();
    }

    /// <summary>
    /// The Ctrl+A shortcut is removed and the owner reference cleared before the context menu is
    /// disposed.
    /// </summary>
    private void FormSetConduitOffset_FormClosing(object sender, FormClosingEventArgs e)
    {
        this.optionsPopupCommand.Properties.Shortcut = null;
        base.Owner = null;
        AppHelpers.DisposeContextMenu(this.contextMenu);
    }

    /// <summary>
    /// Disposes designer components when disposing is true, then the base form.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        if (disposing && (this.components != null))
        {
            this.components.Dispose();
        }
        base.Dispose(disposing);
    }

    /// <summary>
    /// The results panel starts at X 451 beside the input panel and is moved to the top left after
    /// analysis. Enter triggers Analyze through AcceptButton, and Escape triggers Cancel, whose
    /// DialogResult closes the dialog. The controls are placed in pnlMain and pnlResults, and the
    /// handlers wired here drive the grid selection sync and both analysis phases.
    /// </summary>
    private void InitializeComponent()
    {
        btnCancel = new NButton();
        btnAnalyze = new NButton();
        lblLabel = new Label();
        label1 = new Label();
        cmbInlet = new ItemGridControl();
        cmbOutlet = new ItemGridControl();
        chkSelectedOnly = new NCheckBox();
        lblNote = new Label();
        label3 = new Label();
        btnReport = new NButton();
        btnCopy = new NButton();
        pnlResults = new Panel();
        grid = new NListView();
        chkCenterSelection = new NCheckBox();
        timeLabel = new Label();
        contextMenu = new TimedContextMenu();
        optionsPopupCommand = new NCommand();
        pnlMain = new Panel();
        pnlResults.SuspendLayout();
        pnlMain.SuspendLayout();
        SuspendLayout();
        btnCancel.DialogResult = DialogResult.Cancel;
        btnCancel.Location = new Point(341, 231);
        btnCancel.Name = "btnCancel";
        btnCancel.Size = new Size(75, 23);
        btnCancel.TabIndex = 9;
        btnCancel.Text = "&Cancel";
        btnAnalyze.Location = new Point(260, 231);
        btnAnalyze.Name = "btnAnalyze";
        btnAnalyze.Size = new Size(75, 23);
        btnAnalyze.TabIndex = 8;
        btnAnalyze.Text = "&Analyze...";
        btnAnalyze.Click += new EventHandler(btnAnalyze_Click);
        lblLabel.AutoSize = true;
        lblLabel.Location = new Point(25, 139);
        lblLabel.Name = "lblLabel";
        lblLabel.Size = new Size(127, 13);
        lblLabel.TabIndex = 9;
        lblLabel.Text = "Inlet invert elevation field:";
        label1.AutoSize = true;
        label1.Location = new Point(25, 171);
        label1.Name = "label1";
        label1.Size = new Size(135, 13);
        label1.TabIndex = 12;
        label1.Text = "Outlet invert elevation field:";
        cmbInlet.IsHighlighted(false);
        cmbInlet.HighlightColor(Color.White);
        cmbInlet.Caption(null);
        cmbInlet.PopupWidth(179);
        cmbInlet.IsActive(true);
        cmbInlet.Location = new Point(166, 135);
        cmbInlet.Name = "cmbInlet";
        cmbInlet.Size = new Size(179, 22);
        cmbInlet.TabIndex = 1;
        cmbOutlet.IsHighlighted(false);
        cmbOutlet.HighlightColor(Color.White);
        cmbOutlet.Caption(null);
        cmbOutlet.PopupWidth(179);
        cmbOutlet.IsActive(true);
        cmbOutlet.Location = new Point(166, 167);
        cmbOutlet.Name = "cmbOutlet";
        cmbOutlet.Size = new Size(179, 22);
        cmbOutlet.TabIndex = 2;
        chkSelectedOnly.ButtonProperties.BorderOffset = 2;
        chkSelectedOnly.Location = new Point(28, 204);
        chkSelectedOnly.Name = "chkSelectedOnly";
        chkSelectedOnly.Size = new Size(283, 17);
        chkSelectedOnly.TabIndex = 3;
        chkSelectedOnly.Text = "Selected conduits only";
        lblNote.AutoSize = true;
        lblNote.Location = new Point(25, 39);
        lblNote.Name = "lblNote";
        lblNote.Size = new Size(0, 13);
        lblNote.TabIndex = 13;
        label3.AutoSize = true;
        label3.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25f, FontStyle.Bold, GraphicsUnit.Point, 0);
        label3.Location = new Point(25, 19);
        label3.Name = "label3";
        label3.Size = new Size(98, 13);
        label3.TabIndex = 14;
        label3.Text = "Compute offsets";
        btnReport.Location = new Point(313, 416);
        btnReport.Name = "btnReport";
        btnReport.Size = new Size(75, 23);
        btnReport.TabIndex = 7;
        btnReport.Text = "&Report";
        btnReport.Click += new EventHandler(btnReport_Click);
        btnCopy.Location = new Point(232, 416);
        btnCopy.Name = "btnCopy";
        btnCopy.Size = new Size(75, 23);
        btnCopy.TabIndex = 6;
        btnCopy.Text = "Copy";
        btnCopy.Click += new EventHandler(btnCopy_Click);
        pnlResults.Controls.Add(grid);
        pnlResults.Controls.Add(chkCenterSelection);
        pnlResults.Controls.Add(timeLabel);
        pnlResults.Location = new Point(451, 58);
        pnlResults.Name = "pnlResults";
        pnlResults.Size = new Size(650, 395);
        pnlResults.TabIndex = 61;
        grid.AlternateRowColorBackColor = Color.Empty;
        grid.AlternateRows = true;
        grid.BackColor = System.Drawing.Color.FromArgb(0xf5, 0xf5, 0xf5);
        grid.ForeColor = Color.Red;
        grid.FullRowSelect = true;
        grid.GridLines = true;
        grid.HeaderHeight = 0x20;
        grid.HideSelection = false;
        grid.Location = new Point(2, 33);
        grid.Name = "grid";
        grid.Size = new Size(0x286, 0x167);
        grid.TabIndex = 5;
        grid.UseCompatibleStateImageBehavior = false;
        grid.View = View.Details;
        grid.MouseUp += new MouseEventHandler(grid_MouseUp);
        grid.KeyUp += new KeyEventHandler(grid_KeyUp);
        grid.SelectedIndexChanged += new EventHandler(grid_SelectedIndexChanged);
        chkCenterSelection.ButtonProperties.BorderOffset = 2;
        chkCenterSelection.Location = new Point(533, 9);
        chkCenterSelection.Name = "chkCenterSelection";
        chkCenterSelection.Size = new Size(107, 17);
        chkCenterSelection.TabIndex = 4;
        chkCenterSelection.Text = "Center selection";
        chkCenterSelection.CheckedChanged += new EventHandler(chkCenterSelection_CheckedChanged);
        timeLabel.AutoSize = true;
        timeLabel.Location = new Point(5, 5);
        timeLabel.Name = "lbl";
        timeLabel.Size = new Size(0x1d, 13);
        timeLabel.TabIndex = 0x35;
        timeLabel.Text = "label";
        contextMenu.Commands.AddRange(new NCommand[] { optionsPopupCommand });
        contextMenu.MenuOptions.ColumnOnLeft = false;
        optionsPopupCommand.Properties.Shortcut = new NShortcut(Keys.A, Keys.Control);
        optionsPopupCommand.Properties.Text = "Select All";
        optionsPopupCommand.Click += new CommandEventHandler(optionsPopupCommand_Click);
        pnlMain.Controls.Add(label3);
        pnlMain.Controls.Add(lblLabel);
        pnlMain.Controls.Add(label1);
        pnlMain.Controls.Add(cmbInlet);
        pnlMain.Controls.Add(cmbOutlet);
        pnlMain.Controls.Add(lblNote);
        pnlMain.Controls.Add(chkSelectedOnly);
        pnlMain.Location = new Point(0, 0);
        pnlMain.Name = "pnlMain";
        pnlMain.Size = new Size(0x1a5, 0xe1);
        pnlMain.TabIndex = 0x40;
        base.AcceptButton = btnAnalyze;
        base.AutoScaleDimensions = new SizeF(6f, 13f);
        base.AutoScaleMode = AutoScaleMode.Font;
        base.CancelButton = btnCancel;
        base.ClientSize = new Size(0x4b0, 0x216);
        base.Controls.Add(pnlMain);
        base.Controls.Add(btnReport);
        base.Controls.Add(btnCopy);
        base.Controls.Add(pnlResults);
        base.Controls.Add(btnCancel);
        base.Controls.Add(btnAnalyze);
        base.Name = "FormSetConduitOffset";
        Text = "Set Offset";
        base.FormClosing += new FormClosingEventHandler(FormSetConduitOffset_FormClosing);
        base.Load += new EventHandler(FormSetConduitOffset_Load);
        pnlResults.ResumeLayout(false);
        pnlResults.PerformLayout();
        pnlMain.ResumeLayout(false);
        pnlMain.PerformLayout();
        ResumeLayout(false);
    }
}
