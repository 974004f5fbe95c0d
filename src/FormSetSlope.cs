/*
 * Dialog that computes conduit slopes through a PySetSlope object and then applies them, in two
 * steps. When shown, it builds an eight-column results grid, fills the attribute list from the
 * numeric fields of one layer, and restores the options kept in static fields and in the registry.
 * The first OK click runs Analyze, which sets up a new PySetSlope from the inputs, runs it with
 * UpdateModel false and lists the outcome in the grid. The form then shows the results panel and
 * relabels OK, so the next click checks the nodes and calls Apply. Row selections are copied to
 * the map through SyncSelection, and Back returns to the input panel.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using Nevron.UI;
using Nevron.UI.WinForm.Controls;
using PCSWMM;
using PCSWMM.Scripts;
using TatukGIS.NDK;


public class FormSetSlope : HelpAwareForm
{
    #region  Class Data

    // Used to save state of some of the form controls between usages
    private const string APPKEY = "Slope";
    /// <summary>
    /// IdColumnIndex and LastColumnIndex bound the eight grid columns, which match the eight
    /// entries of _fieldHeader.
    /// </summary>
    internal const Int32 IdColumnIndex = 0;
    const Int32 INPUT_TWO_NODES = 1;
    const Int32 INPUT_ONE_NODE = 3;
    const Int32 COL_REQ_DEPTH = 5;
    const Int32 SUM_REQ_DEPTH = 5;
    const Int32 COL_RAISE_AMT = 6;
    const Int32 SUM_RAISE_AMT = 6;
    internal const Int32 LastColumnIndex = 7;
    /// <summary>
    /// These statics outlive any one form instance, so options chosen in one use of the dialog come
    /// back the next time it opens in the same process. btnOK_Click writes them only after Analyze
    /// succeeds, and FormSetSlope_Shown reads them.
    /// </summary>
    private static Boolean _bFromAttr = false;
    private static Boolean _bChangeDepth = true;
    private static Boolean _bFlatterOnly = true;
    private static Boolean _bAdjustUpstream = true;
    private static String _chosenAttr;
    private FormMain formMain = null;
    /// <summary>
    /// One header per grid column. Entries 0 and 1 are used as they are; the rest are format
    /// strings whose {0} is filled with the unit label in FormSetSlope_Shown and Analyze.
    /// </summary>
    readonly String[] _fieldHeader = new[] { Localizer2.GetLocalizedString("6399"), Localizer2.GetLocalizedString("6400"),
        Localizer2.GetLocalizedString("6401"), Localizer2.GetLocalizedString("6402"), Localizer2.GetLocalizedString("6403"),
        Localizer2.GetLocalizedString("6404"), Localizer2.GetLocalizedString("7055"), Localizer2.GetLocalizedString("240") };

    /// <summary>
    /// Unit label chosen in FormSetSlope_Shown from the project unit system and reused when Analyze
    /// rewrites the headers of columns 5 and 6.
    /// </summary>
    private String _sUnits;
    /// <summary>
    /// Set by any grid selection change and cleared by SyncSelection, so a burst of selection
    /// events leads to one map update on the next mouse-up, key-up or Select All.
    /// </summary>
    private bool _selectionChanged;
    /// <summary>
    /// Replaced by a new instance on every Analyze call, so results and options from an earlier
    /// analysis do not carry over.
    /// </summary>
    private PySetSlope pySetSlope = new PySetSlope();

    #endregion

    #region  Construction

    public FormSetSlope(FormMain formMain)
    {
        this.formMain = formMain;
        Owner = this.formMain;
        HelpTopic = 86;
        InitializeComponent();
        btnOK.Text = Localizer2.GetLocalizedString("6406");
        btnCancel.Text = Localizer2.GetLocalizedString("168");
        lblTitle.Text = Localizer2.GetLocalizedString("7056");
        btnCopy.Text = Localizer2.GetLocalizedString("451");
        btnBack.Text = Localizer2.GetLocalizedString("311");
        btnReport.Text = Localizer2.GetLocalizedString("1291");
        chkFlatter.Text = Localizer2.GetLocalizedString("7057");
        lblAttr.Text = Localizer2.GetLocalizedString("7058");
        chkChangeDepth.Text = Localizer2.GetLocalizedString("6411");
        optAttribute.Text = Localizer2.GetLocalizedString("7060");
        optValue.Text = Localizer2.GetLocalizedString("7061");
        Text = Localizer2.GetLocalizedString("7062");
        lblNote.Text = Localizer2.GetLocalizedString("7063");
        chkCenterSelection.Text = Localizer2.GetLocalizedString("1287");
        optionsPopupCommand.Properties.Text = Localizer2.GetLocalizedString("13");
        chkSelectedOnly.Text = Localizer2.GetLocalizedString("6407");
        chkAdjustUpstream.Text = Localizer2.GetLocalizedString("7059");
        lblResults.Text = String.Empty;
        FormMain.ApplyButtonTheme(this);
        if (Localizer2.GetLanguage() == Localizer2.Languages.Chinese)
        {
            lblTitle.Font = new Font(Font.Name, Font.Size, FontStyle.Bold);
        }
        AppHelpers.ResizeCheckAndRadioButtons(pnlFirst);
        AppHelpers.ResizeCheckAndRadioButtons(pnlResults);
        // Widen the form when the note label reaches past Cancel. Example: Cancel ends at 451 and
        // the note at 500, so the width becomes 512, Cancel moves to x = 512 - 12 - 75 = 425 and
        // OK to 425 - 6 - 75 = 344.
        int iWidth = btnCancel.Bounds.Right + 12;
        if (iWidth < this.lblNote.Bounds.Right + 12)
        {
            iWidth = this.lblNote.Bounds.Right + 12;
            this.btnCancel.Location = new System.Drawing.Point(iWidth - 12 - this.btnCancel.Width, this.btnCancel.Location.Y);
            this.btnOK.Location = new System.Drawing.Point(this.btnCancel.Location.X - 6 - this.btnOK.Width, this.btnOK.Location.Y);
        }
        this.ClientSize = new System.Drawing.Size(iWidth, btnCancel.Bounds.Bottom + 12);
        // Put the slope inputs 6 pixels after the wider of the two radio buttons. They move only
        // if that point is past the designer position of cmbSlope; they never move left.
        iWidth = this.optAttribute.Bounds.Right;
        if (iWidth < this.optValue.Bounds.Right)
        {
            iWidth = this.optValue.Bounds.Right;
        }
        iWidth += 6;
        if (iWidth > this.cmbSlope.Location.X)
        {
            this.txtSlope.Location = new System.Drawing.Point(iWidth, txtSlope.Location.Y);
            this.cmbSlope.Location = new System.Drawing.Point(iWidth, cmbSlope.Location.Y);
            // Relocate the "%" sign to the end of the slope TextBox
            iWidth = iWidth + this.txtSlope.Width + 6;
            this.lblPercent.Location = new System.Drawing.Point(iWidth, this.lblPercent.Location.Y);
            // Relocate the "attribute" label to the right of the attribute list.
            iWidth = this.cmbSlope.Location.X + this.cmbSlope.Width + 6;
            this.lblAttr.Location = new System.Drawing.Point(iWidth, this.lblAttr.Location.Y);
        }
        NUIManager.ApplyPalette(this);
        BackColor = NUIManager.Palette.Control;
        // Grid and attribute setup wait for the Shown event, because the headers need the Refresh
        // done there first.
        this.Shown += FormSetSlope_Shown;
        // Focusing either input selects its radio button, so the chosen mode always matches the
        // field the user last entered.
        this.txtSlope.Enter += this.txtSlope_Enter;
        this.cmbSlope.Enter += this.cmbSlope_Enter;
        btnCancel.Text = Localizer2.GetLocalizedString("3");
    }
    #endregion

    #region  Public Properties

    /// <summary>
    /// Returns the slope saved in the registry as a double, or 0 when nothing has been stored yet.
    /// </summary>
    internal static double LoadSavedSlope()
    {
        double aaa = 0;
        aaa = AppHelpers.ReadRegistryDouble(null, "General", APPKEY, aaa);
        return aaa;
    }
    #endregion

    #region  FormSetSlope Methods
    // When the form is first shown

    private void FormSetSlope_Shown(object sender, System.EventArgs e)
    {
        this.Refresh();
        string sUnit;
        double dSlope = LoadSavedSlope();

        // Pick the unit label for the project's unit system
        if (formMain.GetProject().UnitSystem == FieldCatalog.TUnitSystem.SI)
        {
            this._sUnits = AppConstants.ApplyLabel;
        }
        else
        {
            this._sUnits = AppConstants.CancelLabel;
        }
        // Set up the grid; this must follow the .refresh,
        //  or the headers get mangled
        for (int i = 0; i < this._fieldHeader.Length; i++)
        {
            // Columns 0 and 1 keep their header text as it is; columns 2 to 7 get the unit label
            // through string.Format.
            if (i == 0 || i == 1) sUnit = this._fieldHeader[i]; else sUnit = string.Format(this._fieldHeader[i], this._sUnits);
            this.grid.Columns.Add("col" + i, sUnit);
            // Sort modes by column: columns 0, 1 and 7 sort as ascending strings, and columns 2 to
            // 6 sort as descending floats.
            if (i == 0)
                this.grid.ExtendedColumns.Add(new NHeaderColumnExtendedInfo(this.grid.Columns[i], System.Drawing.ContentAlignment.MiddleCenter, System.Drawing.ContentAlignment.MiddleCenter, System.Drawing.ContentAlignment.MiddleCenter, ImageTextRelation.ImageBeforeText, null, new NPadding(4, 2, 2, 4), true, SortMode.AscendingString, true));
            else if (i == 1)
                this.grid.ExtendedColumns.Add(new NHeaderColumnExtendedInfo(this.grid.Columns[i], System.Drawing.ContentAlignment.MiddleCenter, System.Drawing.ContentAlignment.MiddleCenter, System.Drawing.ContentAlignment.MiddleCenter, ImageTextRelation.ImageBeforeText, null, new NPadding(4, 2, 2, 4), true, SortMode.AscendingString, true));
            else if (i >= 2 && i <= 6)
                this.grid.ExtendedColumns.Add(new NHeaderColumnExtendedInfo(this.grid.Columns[i], System.Drawing.ContentAlignment.MiddleCenter, System.Drawing.ContentAlignment.MiddleCenter, System.Drawing.ContentAlignment.MiddleCenter, ImageTextRelation.ImageBeforeText, null, new NPadding(4, 2, 2, 4), true, SortMode.DescendingFloat, true));
            else if (i == 7)
                this.grid.ExtendedColumns.Add(new NHeaderColumnExtendedInfo(this.grid.Columns[i], System.Drawing.ContentAlignment.MiddleCenter, System.Drawing.ContentAlignment.MiddleCenter, System.Drawing.ContentAlignment.MiddleCenter, ImageTextRelation.ImageBeforeText, null, new NPadding(4, 2, 2, 4), true, SortMode.AscendingString, true));
        }
        AppHelpers.StyleListView(this.grid);
        // The dialog always opens on the input panel.
        this.SetResultsMode(false);

        // Add Events
        this.txtSlope.KeyPress += AppHelpers.HandleDecimalKeyPress;
        this.txtSlope.Text = dSlope.ToString();
        // The same layer is read again in Analyze to pick the entities. "Selected only" is offered
        // only when that layer has at least one selected shape, and it is then checked by default.
        TGIS_LayerVector subctch = (TGIS_LayerVector)this.formMain.tgis_ViewerWnd_0.Get(AppConstants.ObjectTypeNames[5]);
        chkSelectedOnly.Enabled = AppHelpers.GetSelectedShapeIds(subctch).Count > 0;
        chkSelectedOnly.Checked = chkSelectedOnly.Enabled;

        // Both dictionaries ignore case. The second one inverts the first, so the loop below can
        // look fields up by their stored name.
        var asInternalFields = new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase);
        var asInternalFieldNames = new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase);
        FieldCatalog.GetLayerFieldNames(subctch, ref asInternalFields, true);
        foreach (KeyValuePair<string, string> forAsInternalFieldNames in asInternalFields)
        {
            asInternalFieldNames.Add(forAsInternalFieldNames.Value, forAsInternalFieldNames.Key);
        }
        // Only float or number fields that are not deleted and not among the catalog's internal
        // names are offered as slope attributes.
        for (int j = 0; j < subctch.Fields.Count; j++)
        {
            TGIS_FieldInfo oField = subctch.FieldInfo(j);
            if (oField.FieldType != TGIS_FieldType.Float && oField.FieldType != TGIS_FieldType.Number)
                continue;
            if (oField.Deleted || asInternalFieldNames.ContainsKey(oField.Name))
                continue;
            this.cmbSlope.items.AddText(oField.Name);
        }
        this.chkChangeDepth.Checked = _bChangeDepth;
        this.chkFlatter.Checked = _bFlatterOnly;
        // Value mode is the default; attribute mode is restored only when the list has entries and
        // it was chosen last time.
        this.optValue.Checked = true;
        this.chkAdjustUpstream.Checked = _bAdjustUpstream;
        if (this.cmbSlope.items.method_2() > 0)
        {
            if (_bFromAttr)
                this.optAttribute.Checked = true;
            // Try to reselect the attribute used last time; if it is not in the list, fall back to
            // the first entry.
            this.cmbSlope.DisplayText(_chosenAttr);
            if (this.cmbSlope.SelectedIndex() < 0)
                this.cmbSlope.SelectedIndex(0);
        }
        else
        {
            // With no usable numeric field, attribute mode is turned off completely.
            this.optAttribute.Enabled = false;
            this.cmbSlope.Enabled = false;
            this.lblAttr.Enabled = false;
        }
    }

    /// <summary>
    /// Determines the visibility of the panels
    /// </summary>
    /// <param name="resultsMode">True for Results panel, False for Action panel</param>
    private void SetResultsMode(bool resultsMode)
    {
        // Exactly one of the two panels is visible. Back, Copy and Report exist only in results
        // mode.
        this.pnlFirst.Visible = !resultsMode;
        this.lblTitle.Visible = !resultsMode;
        this.pnlResults.Visible = resultsMode;
        this.btnBack.Visible = resultsMode;
        this.btnCopy.Visible = resultsMode;
        this.btnReport.Visible = resultsMode;
    }

    #endregion

    #region  Control Events




    private void btnCancel_Click(System.Object sender, System.EventArgs e)
    {
        this.Close();
    }
    // Processes two different requests:
    //  First, an "Analyze" request
    //  Second, an "Update" request from the results pane
    private void btnOK_Click(object sender, EventArgs e)
    {
        // btnOK_Click sets this text once an analysis has succeeded, so the same button works as
        // Analyze first and as Update afterwards.
        if (this.btnOK.Text == AppConstants.ErrorDialogTitle)
        {
            // Both run-manager checks must return false before changes are applied; otherwise
            // ShowHelp is called and nothing changes.
            if (!this.formMain.GetRealtimeRunManager().method_0() && !this.formMain.GetRealtimeRunManager().method_1())
            {
                // Apply runs only when CheckNodes succeeds. OK is then disabled, so the same
                // results cannot be applied twice until Back resets the form.
                if (pySetSlope.CheckNodes(out var checkedNodesIDs, this))
                {
                    pySetSlope.Apply(checkedNodesIDs);
                    this.btnOK.Enabled = false;
                    this.btnCancel.Text = AppConstants.WarningDialogTitle;
                }
                return;
            }
            this.formMain.GetRealtimeRunManager().ShowHelp();
            return;
        }
        try
        {
            AppHelpers.ShowWaitCursor();
            this.formMain.gclass34_0.PrepareProject();
            // When validation fails, this return skips the option saving and the registry write
            // below. The finally block still restores the cursor.
            if (!this.Analyze())
            {
                return;
            }
            // Options are kept only after a successful analysis, so the next opening restores the
            // settings of the last run that worked.
            FormSetSlope._bChangeDepth = this.chkChangeDepth.Checked;
            FormSetSlope._bFlatterOnly = this.chkFlatter.Checked;
            FormSetSlope._bFromAttr = this.optAttribute.Checked;
            FormSetSlope._chosenAttr = this.cmbSlope.Text;
            FormSetSlope._bAdjustUpstream = this.chkAdjustUpstream.Checked;
            this.pnlResults.BringToFront();
            this.pnlResults.Visible = true;
            this.pnlResults.Location = AppHelpers.ScalePoint(15, 10);
            // Lay out the buttons from left to right after Report with 6-pixel gaps, then size the
            // form to fit Cancel with a 12-pixel margin.
            int iPoint = this.btnReport.Bounds.Right + 6;
            this.btnOK.Location = new System.Drawing.Point(iPoint, this.btnReport.Location.Y);
            iPoint = this.btnOK.Bounds.Right + 6;
            this.btnCancel.Location = new System.Drawing.Point(iPoint, this.btnReport.Location.Y);
            this.ClientSize = new System.Drawing.Size(this.btnCancel.Bounds.Right + 12, this.btnCancel.Bounds.Bottom + 12);
            this.SetResultsMode(true);
            this.Refresh();
            // This label switches the button to its second-click branch at the top of btnOK_Click.
            this.btnOK.Text = AppConstants.ErrorDialogTitle;
            // Center the form on the primary screen
            int left = (Screen.PrimaryScreen.WorkingArea.Width - this.Width) / 2;
            int top = (Screen.PrimaryScreen.WorkingArea.Height - this.Height) / 2;
            this.Location = new Point(left, top);
            this.lblResults.Text = string.Format(Localizer2.GetLocalizedString("7064"), this.grid.Items.Count);
            // Move the center selection box above the grid if the results label overlaps it
            if (this.lblResults.Location.X + this.lblResults.Width + 6 > this.chkCenterSelection.Location.X)
            {
                this.chkCenterSelection.Location = new Point(this.chkCenterSelection.Location.X, -1);
                this.chkCenterSelection.BringToFront();
                this.grid.HeaderHeight = 42;
            }
        }
        catch (System.Exception E)
        {
            AppHelpers.ShowErrorDialog(E, null);
        }
        finally
        {
            AppHelpers.ResetCursor();
        }
        // Runs after a successful analysis and also after a caught exception, but not after a
        // failed validation or the Update branch, both of which return earlier.
        AppHelpers.WriteRegistryString(null, "General", APPKEY, this.txtSlope.Text);
    }

    private void chkCenterSelection_CheckedChanged(System.Object sender, System.EventArgs e)
    {
        if (this.chkCenterSelection.Checked)
        {
            // Checking the box zooms the map; unchecking it only gives focus back to the grid.
            this.formMain.ZoomToLayers(true);
        }
        this.grid.Focus();
    }
    /// <summary>
    /// Copies the contents of the analysis to the clipboard
    /// </summary>
    private void btnCopy_Click(System.Object sender, System.EventArgs e)
    {
        int i;
        int j;
        StringBuilder sb = new StringBuilder();
        String s = null;
        // The copy is refused, and help is shown, when this run-manager check returns true;
        // btnReport_Click uses the same check.
        if (this.formMain.GetRealtimeRunManager().method_0())
        {
            this.formMain.GetRealtimeRunManager().ShowHelp();
            return;
        }
        // Builds a tab-separated table, header row first, that pastes into a spreadsheet as
        // columns.
        for (i = 0; i < this.grid.Columns.Count; i++)
        {
            if (i == 0)
                s = this.grid.Columns[i].Text;
            else
                s = s + "\t" + this.grid.Columns[i].Text;
        }
        sb.AppendLine(s);
        for (i = 0; i < this.grid.Items.Count; i++)
        {
            for (j = 0; j < this.grid.Columns.Count; j++)
            {
                // A row with fewer subitems than the grid has columns ends early instead of
                // indexing past its subitems.
                if (j >= this.grid.Items[i].SubItems.Count)
                    break; //Ignore extra columns
                if (j == 0)
                    s = this.grid.Items[i].SubItems[j].Text;
                else
                    s = s + "\t" + this.grid.Items[i].SubItems[j].Text;
            }
            sb.AppendLine(s);
        }
        s = sb.ToString();
        Clipboard.SetText(s);
        this.grid.Focus();
    }

    private void optionsPopupCommand_Click(object sender, CommandEventArgs e)
    {
        for (int i = 0; i < this.grid.Items.Count; i++)
        {
            // Selecting rows can raise SelectedIndexChanged, which sets _selectionChanged; the map
            // is then synced once after the loop instead of once per row.
            this.grid.Items[i].Selected = true;
        }
        this.grid.Refresh();
        if (this._selectionChanged)
            this.SyncSelection();
        this.grid.Focus();
    }

    private void btnReport_Click(System.Object sender, System.EventArgs e)
    {
        if (this.formMain.GetRealtimeRunManager().method_0())
        {
            this.formMain.GetRealtimeRunManager().ShowHelp();
            return;
        }
        this.ShowReport();
        this.grid.Focus();

    }

    private void grid_MouseUp(object sender, System.Windows.Forms.MouseEventArgs e)
    {
        try
        {
            if (this._selectionChanged)
                this.SyncSelection();
            // A right-click opens the Select All menu at the cursor, after any pending selection
            // has been copied to the map.
            if (e != null && e.Button == System.Windows.Forms.MouseButtons.Right)
                this.gridContextMenu.Show(sender, System.Windows.Forms.Cursor.Position);
        }
        catch (Exception ex)
        {
            // Errors from the sync or the menu are written to the console only; no dialog appears.
            Console.Write(ex.ToString());
        }
        
    }
    /// <summary>
    /// Updates shapes as the user moves through the rows
    /// </summary>
    private void grid_KeyUp(object sender, System.Windows.Forms.KeyEventArgs e)
    {
        if (this._selectionChanged)
            this.SyncSelection();
    }

    private void grid_SelectedIndexChanged(object sender, EventArgs e)
    {
        // Only marks the change; the slower map update waits for the next mouse-up, key-up or
        // Select All.
        this._selectionChanged = true;
    }

    // Returns a shape to highlight/ sync
    private TGIS_Shape GetShapeForItem(ListViewItem listViewItem)
    {
        // The text of subitem 1 picks the object type, and FindShapeForItem then finds the shape
        // for the whole row.
        string asgndID = listViewItem.SubItems[1].Text;
        int typeIndex = this.formMain.FindTypeIndexByName(asgndID);
        return this.formMain.FindShapeForItem(typeIndex, listViewItem);
    }

    // Repeatedly called after selecting items
    private void SyncSelection()
    {
        // The flag is cleared first, so the sync runs only once for the changes gathered so far.
        this._selectionChanged = false;
        // The center-selection checkbox decides whether the map is centered on the matched shapes.
        ShapeSelection selectByPID = new ShapeSelection(this.grid, this.chkCenterSelection.Checked, false, null);
        selectByPID.ProcessSelectedShapes(new Func<ListViewItem, TGIS_Shape>(this.GetShapeForItem), null, null);
    }

    private void ShowReport()
    {
        // called to show how the slope was calculated
        string header;
        int i;
        StringBuilder sb = new StringBuilder();
        header = AppHelpers.BuildCopyrightLine(Localizer2.GetLocalizedString("7062"), this.formMain.gclass1_0.string_124);
        header = header + String.Format(Localizer2.GetLocalizedString("1453") + " = {0}", this.txtSlope.Text);
        header = header + String.Format(Localizer2.GetLocalizedString("7066"), this.grid.Items.Count);
        sb.AppendLine(header);
        for (i = 0; i < this.grid.Columns.Count; i++)
        {
            if (i == 0)
                header = this.grid.Columns[i].Text;
            else
                header = header + "\t" + this.grid.Columns[i].Text;
        }
        sb.AppendLine(header);
        for (i = 0; i < this.grid.Items.Count; i++)
        {
            for (int j = 0; j < this.grid.Columns.Count; j++)
            {
                if (j >= this.grid.Items[i].SubItems.Count)
                    break; //Ignore extra columns
                if (j == 0)
                    header = this.grid.Items[i].SubItems[j].Text;
                else
                    header = header + "\t" + this.grid.Items[i].SubItems[j].Text;
            }
            sb.AppendLine(header);
        }
        // The assembled text goes to the PySetSlope instance from the most recent Analyze.
        pySetSlope.ReportError(sb);
    }

    private void FormSetSlope_FormClosing(object sender, FormClosingEventArgs e)
    {
        // Removes the Ctrl+A shortcut and the owner link, and frees the context menu, as the form
        // closes.
        optionsPopupCommand.Properties.Shortcut = null;
        this.Owner = null;
        AppHelpers.DisposeContextMenu(this.gridContextMenu);
    }


    // Back Button in result-display mode:
    // Returns to the input panel
    private void btnBack_Click(System.Object sender, System.EventArgs e)
    {
        this.pnlResults.Visible = false;
        // Scaled designer positions. At 100% scaling Cancel goes back to x = 376 and OK to 376 - 6
        // - 75 = 295, as in InitializeComponent, unless the note label ends further right.
        int i = AppHelpers.ScaleHorizontal(376);
        // Keep the cancel button to the right of the Note label, if need be.
        if (i < this.lblNote.Bounds.Right)
        {
            i = this.lblNote.Bounds.Right;
        }
        this.btnCancel.Location = new System.Drawing.Point(i, AppHelpers.ScaleVertical(231));
        // Put the OK button just to the left of the cancel btn, and re-set its text
        i = i - 6 - this.btnOK.Width;
        this.btnOK.Location = new System.Drawing.Point(i, this.btnCancel.Location.Y);
        this.ClientSize = new System.Drawing.Size(this.btnCancel.Bounds.Right + 12, this.btnCancel.Bounds.Bottom + 12);
        // Restoring the Analyze text and enabling OK sends the next click down the analysis branch
        // again.
        this.btnOK.Text = Localizer2.GetLocalizedString("6406");
        this.btnOK.Enabled = true;
        this.SetResultsMode(false);
        this.lblNote.Visible = true;
        // Clears the old rows and the error state, so nothing from the last run shows up in a
        // later Copy or Report.
        this.grid.Items.Clear();
        pySetSlope.ResetError();
    }
    #endregion

    #region  Private Methods

    // Analyzes the conduits and fills the results grid
    private bool Analyze()
    {
        pySetSlope = new PySetSlope();
        double slopeVal = 0;
        // Read slope input
        if (optValue.Checked)
        {
            // Text that cannot be parsed becomes 0. Slope receives the percent value as typed, for
            // example 0.5 for 0.5%.
            slopeVal = AppHelpers.ParseDoubleOrZero(txtSlope.Text);
            pySetSlope.Slope = slopeVal;
            pySetSlope.SlopeFromAttribute = false;
            slopeVal = slopeVal / 100;
        }
        else
        {
            // Attribute mode counts only when its radio button is both enabled and checked; it is
            // disabled when FormSetSlope_Shown found no numeric field.
            pySetSlope.SlopeFromAttribute = this.optAttribute.Enabled && this.optAttribute.Checked;
            pySetSlope.SlopeAttribute = this.cmbSlope.Text;
        }
        // Read entity input
        pySetSlope.SetEntitiesFromGUI(this.chkSelectedOnly.Enabled && this.chkSelectedOnly.Checked, (TGIS_LayerVector)this.formMain.tgis_ViewerWnd_0.Get(AppConstants.ObjectTypeNames[5]));
        if (!pySetSlope.Validate())
        {
            // Focus goes to the input that matches the active mode; the text is selected so the
            // user can retype it.
            if (optValue.Checked)
            {
                txtSlope.SelectAll();
                txtSlope.Focus();
            }
            else
                cmbSlope.Focus();
            return false;
        }

        pySetSlope.PreserveNodeRim = this.chkChangeDepth.Checked;
        pySetSlope.RaiseUpstreamNodes = this.chkAdjustUpstream.Checked;
        pySetSlope.ApplyToFlatterConduitsOnly = this.chkFlatter.Checked;
        #region Update the depth column headers
        // Columns 5 and 6 get different header text depending on whether rim elevations are
        // preserved. In both cases the unit label from FormSetSlope_Shown is inserted.
        if (!this.chkChangeDepth.Checked)
        {
            this.grid.Columns[5].Text = string.Format(Localizer2.GetLocalizedString("6419"), this._sUnits);
            this.grid.Columns[6].Text = string.Format(Localizer2.GetLocalizedString("6420"), this._sUnits);
        }
        else
        {
            this.grid.Columns[5].Text = string.Format(this._fieldHeader[SUM_REQ_DEPTH], this._sUnits);
            this.grid.Columns[6].Text = string.Format(this._fieldHeader[SUM_RAISE_AMT], this._sUnits);
        }
        #endregion
        // This run is made with UpdateModel false. The later Update click goes through CheckNodes
        // and Apply instead.
        pySetSlope.UpdateModel = false;
        // Call the python script
        // Show the results
        pySetSlope.Run();
        pySetSlope.ShowResult(this.grid);
        return true;
    }

    // Returns a ShapeRecord2 for a TNode
    // holding the node's ID, invert, depth and rim elevation
    public static ShapeRecord2 BuildNodeInfo(TNode node)
    {
        // A null node gives an empty record and a null shape. Node types other than 4, 6 and 7 get
        // MinX, Label and MaxY but keep the default MinY and Code.
        TGIS_Shape shape = node?.GetShape();
        ShapeRecord2 info = new ShapeRecord2();
        if (node != null)
        {
            info.Label = node.ID;
            info.MinX = Convert.ToDouble(node.Data[7]);
            if (node.ObjType == 4)
            {
                info.MinY = Convert.ToDouble(node.Data[8]);
                info.Code = INPUT_TWO_NODES;
            }
            else if (node.ObjType == 6)
            {
                info.MinY = Convert.ToDouble(node.Data[8]);
                info.Code = INPUT_ONE_NODE;
            }
            else if (node.ObjType == 7)
            {
                info.MinY = Convert.ToDouble(node.Data[8]);
                info.Code = 4;
            }
            // If the RimElev field cannot be parsed, MaxY is set to 0. MaxX simply repeats MinX.
            info.MaxY = AppHelpers.ParseDoubleOrZero(AppHelpers.GetShapeFieldString(shape, "RimElev"));
            info.MaxX = info.MinX;
        }
        return info;
    }


    private void cmbSlope_Enter(object sender, EventArgs e)
    {
        if (!this.optAttribute.Checked)
            this.optAttribute.Checked = true;
    }

    private void txtSlope_Enter(object sender, EventArgs e)
    {
        if (!this.optValue.Checked)
            this.optValue.Checked = true;
    }

    #endregion


    #region Auto generated code

    private System.ComponentModel.IContainer components = null;
    private Nevron.UI.WinForm.Controls.NButton btnOK;
    private Nevron.UI.WinForm.Controls.NButton btnCancel;
    private System.Windows.Forms.Label lblTitle;
    private Nevron.UI.WinForm.Controls.NButton btnCopy;
    private System.Windows.Forms.Panel pnlResults;
    private Nevron.UI.WinForm.Controls.NCheckBox chkCenterSelection;
    private System.Windows.Forms.Label lblResults;
    private Nevron.UI.WinForm.Controls.NCommand optionsPopupCommand;
    private Nevron.UI.WinForm.Controls.NListView grid;
    private Nevron.UI.WinForm.Controls.NButton btnBack;
    private Nevron.UI.WinForm.Controls.NButton btnReport;
    private System.Windows.Forms.Label lblNote;
    private System.Windows.Forms.Label lblAttr;
    private System.Windows.Forms.Label lblPercent;
    private CaptionTextBox txtSlope;
    private Nevron.UI.WinForm.Controls.NCheckBox chkChangeDepth;
    private Nevron.UI.WinForm.Controls.NCheckBox chkSelectedOnly;
    private Nevron.UI.WinForm.Controls.NCheckBox chkFlatter;
    private System.Windows.Forms.Panel pnlFirst;
    private ItemGridControl cmbSlope;
    private Nevron.UI.WinForm.Controls.NRadioButton optAttribute;
    private Nevron.UI.WinForm.Controls.NRadioButton optValue;
    private Nevron.UI.WinForm.Controls.NCheckBox chkAdjustUpstream;
    private TimedContextMenu gridContextMenu;

    /// <summary>
    /// Disposes designer components only when called from Dispose(), not from a finalizer, and then
    /// hands off to the base form.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        if (disposing && components != null)
        {
            components.Dispose();
        }
        base.Dispose(disposing);
    }

    #region Component Designer generated code
    /// <summary>
    /// Required method for Designer support - do not modify
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {
            this.btnOK = new Nevron.UI.WinForm.Controls.NButton();
            this.btnCancel = new Nevron.UI.WinForm.Controls.NButton();
            this.lblTitle = new System.Windows.Forms.Label();
            this.btnCopy = new Nevron.UI.WinForm.Controls.NButton();
            this.pnlResults = new System.Windows.Forms.Panel();
            this.grid = new Nevron.UI.WinForm.Controls.NListView();
            this.chkCenterSelection = new Nevron.UI.WinForm.Controls.NCheckBox();
            this.lblResults = new System.Windows.Forms.Label();
            this.gridContextMenu = new TimedContextMenu();
            this.optionsPopupCommand = new Nevron.UI.WinForm.Controls.NCommand();
            this.btnBack = new Nevron.UI.WinForm.Controls.NButton();
            this.btnReport = new Nevron.UI.WinForm.Controls.NButton();
            this.chkFlatter = new Nevron.UI.WinForm.Controls.NCheckBox();
            this.chkSelectedOnly = new Nevron.UI.WinForm.Controls.NCheckBox();
            this.lblNote = new System.Windows.Forms.Label();
            this.lblAttr = new System.Windows.Forms.Label();
            this.lblPercent = new System.Windows.Forms.Label();
            this.txtSlope = new CaptionTextBox();
            this.chkChangeDepth = new Nevron.UI.WinForm.Controls.NCheckBox();
            this.pnlFirst = new System.Windows.Forms.Panel();
            this.chkAdjustUpstream = new Nevron.UI.WinForm.Controls.NCheckBox();
            this.cmbSlope = new ItemGridControl();
            this.optAttribute = new Nevron.UI.WinForm.Controls.NRadioButton();
            this.optValue = new Nevron.UI.WinForm.Controls.NRadioButton();
            this.pnlResults.SuspendLayout();
            this.pnlFirst.SuspendLayout();
            this.SuspendLayout();
            // 
            // btnOK
            // 
            this.btnOK.Location = new System.Drawing.Point(295, 231);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new System.Drawing.Size(75, 23);
            this.btnOK.TabIndex = 12;
            this.btnOK.Text = "&Analyze...";
            this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(376, 231);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(75, 23);
            this.btnCancel.TabIndex = 13;
            this.btnCancel.Text = "&Close";
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // lblTitle
            // 
            this.lblTitle.AutoSize = true;
            this.lblTitle.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblTitle.Location = new System.Drawing.Point(25, 19);
            this.lblTitle.Name = "lblTitle";
            this.lblTitle.Size = new System.Drawing.Size(154, 13);
            this.lblTitle.TabIndex = 10;
            this.lblTitle.Text = "Compute invert elevations";
            // 
            // btnCopy
            // 
            this.btnCopy.Location = new System.Drawing.Point(455, 535);
            this.btnCopy.Name = "btnCopy";
            this.btnCopy.Size = new System.Drawing.Size(75, 23);
            this.btnCopy.TabIndex = 10;
            this.btnCopy.Text = "Copy";
            this.btnCopy.Click += new System.EventHandler(this.btnCopy_Click);
            // 
            // pnlResults
            // 
            this.pnlResults.Controls.Add(this.grid);
            this.pnlResults.Controls.Add(this.chkCenterSelection);
            this.pnlResults.Controls.Add(this.lblResults);
            this.pnlResults.Location = new System.Drawing.Point(617, 19);
            this.pnlResults.Name = "pnlResults";
            this.pnlResults.Size = new System.Drawing.Size(763, 512);
            this.pnlResults.TabIndex = 67;
            // 
            // grid
            // 
            this.grid.AlternateRowColorBackColor = System.Drawing.Color.Empty;
            this.grid.AlternateRows = true;
            this.grid.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(245)))), ((int)(((byte)(245)))), ((int)(((byte)(245)))));
            this.grid.ForeColor = System.Drawing.Color.Red;
            this.grid.FullRowSelect = true;
            this.grid.GridLines = true;
            this.grid.HeaderHeight = 32;
            this.grid.Location = new System.Drawing.Point(2, 34);
            this.grid.Name = "grid";
            this.grid.Size = new System.Drawing.Size(755, 478);
            this.grid.TabIndex = 8;
            this.grid.UseCompatibleStateImageBehavior = false;
            this.grid.View = System.Windows.Forms.View.Details;
            this.grid.SelectedIndexChanged += new System.EventHandler(this.grid_SelectedIndexChanged);
            this.grid.MouseUp += new System.Windows.Forms.MouseEventHandler(this.grid_MouseUp);
            this.grid.KeyUp += new System.Windows.Forms.KeyEventHandler(this.grid_KeyUp);
            // 
            // chkCenterSelection
            // 
            this.chkCenterSelection.ButtonProperties.BorderOffset = 2;
            this.chkCenterSelection.Location = new System.Drawing.Point(652, 9);
            this.chkCenterSelection.Name = "chkCenterSelection";
            this.chkCenterSelection.Size = new System.Drawing.Size(107, 17);
            this.chkCenterSelection.TabIndex = 7;
            this.chkCenterSelection.Text = "Center selection";
            this.chkCenterSelection.CheckedChanged += new System.EventHandler(this.chkCenterSelection_CheckedChanged);
            // 
            // lblResults
            // 
            this.lblResults.AutoSize = true;
            this.lblResults.Location = new System.Drawing.Point(5, 5);
            this.lblResults.Name = "lblResults";
            this.lblResults.Size = new System.Drawing.Size(29, 13);
            this.lblResults.TabIndex = 53;
            this.lblResults.Text = "label";
            // 
            // gridContextMenu
            // 
            this.gridContextMenu.Commands.AddRange(new Nevron.UI.WinForm.Controls.NCommand[] {
            this.optionsPopupCommand});
            this.gridContextMenu.MenuOptions.ColumnOnLeft = false;
            // 
            // optionsPopupCommand
            // 
            this.optionsPopupCommand.Properties.Shortcut = new Nevron.UI.WinForm.Controls.NShortcut(System.Windows.Forms.Keys.A, Nevron.UI.WinForm.Controls.ShortcutModifiers.Control);
            this.optionsPopupCommand.Properties.Text = "Select All";
            this.optionsPopupCommand.Click += new Nevron.UI.WinForm.Controls.CommandEventHandler(this.optionsPopupCommand_Click);
            // 
            // btnBack
            // 
            this.btnBack.Location = new System.Drawing.Point(374, 535);
            this.btnBack.Name = "btnBack";
            this.btnBack.Size = new System.Drawing.Size(75, 23);
            this.btnBack.TabIndex = 9;
            this.btnBack.Text = "Back";
            this.btnBack.Click += new System.EventHandler(this.btnBack_Click);
            // 
            // btnReport
            // 
            this.btnReport.Location = new System.Drawing.Point(536, 535);
            this.btnReport.Name = "btnReport";
            this.btnReport.Size = new System.Drawing.Size(75, 23);
            this.btnReport.TabIndex = 11;
            this.btnReport.Text = "Report";
            this.btnReport.Click += new System.EventHandler(this.btnReport_Click);
            // 
            // chkFlatter
            // 
            this.chkFlatter.ButtonProperties.BorderOffset = 2;
            this.chkFlatter.Location = new System.Drawing.Point(6, 103);
            this.chkFlatter.Name = "chkFlatter";
            this.chkFlatter.Size = new System.Drawing.Size(176, 18);
            this.chkFlatter.TabIndex = 6;
            this.chkFlatter.Text = "Apply to flatter conduits only";
            // 
            // chkSelectedOnly
            // 
            this.chkSelectedOnly.ButtonProperties.BorderOffset = 2;
            this.chkSelectedOnly.Location = new System.Drawing.Point(6, 128);
            this.chkSelectedOnly.Name = "chkSelectedOnly";
            this.chkSelectedOnly.Size = new System.Drawing.Size(176, 18);
            this.chkSelectedOnly.TabIndex = 7;
            this.chkSelectedOnly.Text = "Selected conduits only";
            // 
            // lblNote
            // 
            this.lblNote.AutoSize = true;
            this.lblNote.Location = new System.Drawing.Point(25, 39);
            this.lblNote.Name = "lblNote";
            this.lblNote.Size = new System.Drawing.Size(65, 13);
            this.lblNote.TabIndex = 7;
            this.lblNote.Text = "place holder";
            // 
            // lblAttr
            // 
            this.lblAttr.AutoSize = true;
            this.lblAttr.Location = new System.Drawing.Point(237, 31);
            this.lblAttr.Name = "lblAttr";
            this.lblAttr.Size = new System.Drawing.Size(62, 13);
            this.lblAttr.TabIndex = 9;
            this.lblAttr.Text = "attribute (%)";
            // 
            // lblPercent
            // 
            this.lblPercent.AutoSize = true;
            this.lblPercent.Location = new System.Drawing.Point(183, 6);
            this.lblPercent.Name = "lblPercent";
            this.lblPercent.Size = new System.Drawing.Size(15, 13);
            this.lblPercent.TabIndex = 11;
            this.lblPercent.Text = "%";
            // 
            // txtSlope
            // 
            this.txtSlope.Location = new System.Drawing.Point(111, 4);
            this.txtSlope.Name = "txtSlope";
            this.txtSlope.Size = new System.Drawing.Size(71, 18);
            this.txtSlope.TabIndex = 1;
            // 
            // chkChangeDepth
            // 
            this.chkChangeDepth.ButtonProperties.BorderOffset = 2;
            this.chkChangeDepth.Location = new System.Drawing.Point(6, 53);
            this.chkChangeDepth.Name = "chkChangeDepth";
            this.chkChangeDepth.Size = new System.Drawing.Size(380, 18);
            this.chkChangeDepth.TabIndex = 4;
            this.chkChangeDepth.Text = "Preserve node rim elevations";
            // 
            // pnlFirst
            // 
            this.pnlFirst.Controls.Add(this.chkAdjustUpstream);
            this.pnlFirst.Controls.Add(this.cmbSlope);
            this.pnlFirst.Controls.Add(this.optAttribute);
            this.pnlFirst.Controls.Add(this.optValue);
            this.pnlFirst.Controls.Add(this.chkFlatter);
            this.pnlFirst.Controls.Add(this.lblAttr);
            this.pnlFirst.Controls.Add(this.chkChangeDepth);
            this.pnlFirst.Controls.Add(this.chkSelectedOnly);
            this.pnlFirst.Controls.Add(this.txtSlope);
            this.pnlFirst.Controls.Add(this.lblPercent);
            this.pnlFirst.Location = new System.Drawing.Point(22, 73);
            this.pnlFirst.Name = "pnlFirst";
            this.pnlFirst.Size = new System.Drawing.Size(436, 153);
            this.pnlFirst.TabIndex = 0;
            // 
            // chkAdjustUpstream
            // 
            this.chkAdjustUpstream.ButtonProperties.BorderOffset = 2;
            this.chkAdjustUpstream.Location = new System.Drawing.Point(6, 78);
            this.chkAdjustUpstream.Name = "chkAdjustUpstream";
            this.chkAdjustUpstream.Size = new System.Drawing.Size(224, 18);
            this.chkAdjustUpstream.TabIndex = 5;
            this.chkAdjustUpstream.Text = "Raise upstream nodes\' invert elevation";
            // 
            // cmbSlope
            // 
            this.cmbSlope.Caption(null);
            this.cmbSlope.PopupWidth(120);
            this.cmbSlope.IsActive(true);
            this.cmbSlope.Location = new System.Drawing.Point(111, 26);
            this.cmbSlope.Name = "cmbSlope";
            this.cmbSlope.Size = new System.Drawing.Size(120, 22);
            this.cmbSlope.TabIndex = 3;
            // 
            // optAttribute
            // 
            this.optAttribute.ButtonProperties.BorderOffset = 2;
            this.optAttribute.Location = new System.Drawing.Point(6, 28);
            this.optAttribute.Name = "optAttribute";
            this.optAttribute.Size = new System.Drawing.Size(111, 18);
            this.optAttribute.TabIndex = 2;
            this.optAttribute.Text = "Get slope from:";
            // 
            // optValue
            // 
            this.optValue.ButtonProperties.BorderOffset = 2;
            this.optValue.Location = new System.Drawing.Point(6, 3);
            this.optValue.Name = "optValue";
            this.optValue.Size = new System.Drawing.Size(87, 18);
            this.optValue.TabIndex = 0;
            this.optValue.Text = "Set slope to:";
            // 
            // FormSetSlope
            // 
            this.AcceptButton = this.btnOK;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(1399, 566);
            this.Controls.Add(this.lblTitle);
            this.Controls.Add(this.btnReport);
            this.Controls.Add(this.lblNote);
            this.Controls.Add(this.btnBack);
            this.Controls.Add(this.btnCopy);
            this.Controls.Add(this.pnlResults);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnOK);
            this.Controls.Add(this.pnlFirst);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.Fixed3D;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FormSetSlope";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Set Slope";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.FormSetSlope_FormClosing);
            this.pnlResults.ResumeLayout(false);
            this.pnlResults.PerformLayout();
            this.pnlFirst.ResumeLayout(false);
            this.pnlFirst.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

    }
    #endregion
    #endregion
}
