/*
 * Shows, in a WinForms user control, a grid that compares one reference time series with each
 * other series of a chosen function, and keeps a tab-separated text copy of that grid in
 * exportText. ShowErrorFunctions is the entry point: it asks GetErrFnItems (main-graph mode) or
 * BuildSensitivityRows (sensitivity comparison mode) for one ChartLabels per non-reference series,
 * then builds the columns, rows and export text from them. Each builder writes failures through
 * Error, which hides the grid and shows a message instead. The location combo and the main form's
 * file tree are kept in step by SyncSelectionFromTree and cmbList_SelectedIndexChanged, with
 * bHandling suppressing the handler while selection is set in code. BindMainForm or BindForms must
 * run before any refresh, because most members dereference formMain.
 */
#region Using directives

using System;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;
using System.Collections.Generic;

using Nevron.UI.WinForm.Controls;
using Nevron.UI.WinForm.Docking;
using Nevron.UI.WinForm.Docking.TabStrip;
using Gigasoft.ProEssentials;
using TatukGIS.NDK;
using PCSWMM;

#endregion

///////////////////////////////////////////////////////////////////////////////

public class ErrFunction : UserControl
{
    /////////////////////////////////////////////////////////////////////////////

    private static string colorGreenText;
    /// <summary>
    /// These five fields, with colorGreenText above, cache localized band labels; null means not
    /// yet looked up, and each strColor property fills its field on first read.
    /// </summary>
    private static string colorOrangeText;
    private static string colorPinkText;
    private static string colorRedText;
    private static string colorBlackText;

    /// <summary>
    /// Tree depth at which a node holds a single time series; SyncSelectionFromTree only matches
    /// combo items for nodes at this level.
    /// </summary>
    internal const int DataLevelDepth = 3;

    /// <summary>
    /// Marks a value with no data. It must match the marker written into ChartLabels values.
    /// </summary>
    private const float MissingValueMarker = -999999f;

    /// <summary>
    /// Tab-separated copy of the last grid built by ShowErrorFunctions, with title, date line and
    /// file dates; cleared by ClearDisplay and BuildSensitivityRows.
    /// </summary>
    internal string exportText;
    private FormMain formMain;
    private FormSensitivity formSensitivity;
    /// <summary>
    /// True when bound to the main graph; false when the data comes from formSensitivity.
    /// </summary>
    private bool mIsObjective;
    /// <summary>
    /// Set around combo selections made in code so cmbList_SelectedIndexChanged returns at once
    /// instead of reselecting tree nodes.
    /// </summary>
    private bool bHandling;
    internal NCommand refreshCommand;
    /// <summary>
    /// Text "ID Name" of the last reference series found by GetErrFnItems, or null after a failed
    /// or reset run; used to reselect the combo and compared in SyncSelectionFromTree.
    /// </summary>
    private string mercurialFunctionLocationsIKnowIt;
    /// <summary>
    /// Records whether the last reference was found by the "(obs)" ID pairing;
    /// SyncSelectionFromTree shows its message once and then clears it.
    /// </summary>
    private bool bIsObservedFunctionLocation;

    private System.ComponentModel.IContainer components;
    private System.Windows.Forms.Label lblFnDate;
    private System.Windows.Forms.Label lblError;
    private ScrollableDataGridView dgvErrFns;
    private ItemGridControl cmbList;
    private System.Windows.Forms.Label lblTitle;
    private StyledToolbar barError;
    private NCommand pageCommandOne;

    /////////////////////////////////////////////////////////////////////////////

    static ErrFunction()
    {
        // Starts with every cached label null so the first read of each strColor property performs
        // the lookup.
        ResetCachedLabels();
    }

    /////////////////////////////////////////////////////////////////////////////

    internal static void ResetCachedLabels()
    {
        // Clearing the caches makes the next read of each strColor property fetch the string
        // again, so the labels follow the current language.
        colorBlackText = null;
        colorRedText = null;
        colorPinkText = null;
        colorOrangeText = null;
        colorGreenText = null;
    }

    /////////////////////////////////////////////////////////////////////////////

    private static string strColorGreen
    {
        get
        {
            // Lazy fill: only the first read after a reset calls the localizer; the later reads
            // return the cached string.
            if (colorGreenText == null)
                colorGreenText = Localizer2.GetLocalizedString("4700");
            return colorGreenText;
        }
    }

    private static string strColorOrange
    {
        get
        {
            if (colorOrangeText == null)
                colorOrangeText = Localizer2.GetLocalizedString("4701");
            return colorOrangeText;
        }
    }

    private static string strColorPink
    {
        get
        {
            if (colorPinkText == null)
                colorPinkText = Localizer2.GetLocalizedString("4702");
            return colorPinkText;
        }
    }

    private static string strColorRed
    {
        get
        {
            if (colorRedText == null)
                colorRedText = Localizer2.GetLocalizedString("4703");
            return colorRedText;
        }
    }

    private static string strColorBlack
    {
        get
        {
            if (colorBlackText == null)
                colorBlackText = Localizer2.GetLocalizedString("4704");
            return colorBlackText;
        }
    }

    /////////////////////////////////////////////////////////////////////////////

    public ErrFunction()
    {
        // InitializeComponent must run first, since the lines below wire handlers to, and add
        // commands to, the controls it creates.
        InitializeComponent();

        // The combo's selection drives the file tree, and a size change keeps the toolbar pinned
        // to the right edge.
        cmbList.SelectedIndexChanged(new EventHandler(cmbList_SelectedIndexChanged));
        SizeChanged += new EventHandler(ErrFunction_SizeChanged);

        // The refresh command is created in code and placed in the options menu; its click toggles
        // the error flag of the graph or sensitivity form.
        this.refreshCommand = new NCommand();
        this.pageCommandOne.Commands.Add(this.refreshCommand);
        this.pageCommandOne.Properties.MenuOptions.Shadow = false;
        this.refreshCommand.Click += new CommandEventHandler(refreshCommand_Click);

        ApplyLocalizedText();

        // Adds the help button to the toolbar; ConfigureOptionsCommand then sets up the options
        // command defined elsewhere.
        HelpButton.AddToToolbar(this.barError, 20);

        ObjFunction.ConfigureOptionsCommand(pageCommandOne);
    }

    /////////////////////////////////////////////////////////////////////////////

    internal void ApplyLocalizedText()
    {
        // Sets the localized captions; the tooltip is the options text in bold, then a second
        // formatted string.
        this.lblError.Text = Localizer2.GetLocalizedString("4570");
        this.lblTitle.Text = Localizer2.GetLocalizedString("4697");
        this.pageCommandOne.Properties.Text = Localizer2.GetLocalizedString("215");
        this.pageCommandOne.Properties.TooltipText = string.Format("<b>{0}</b><br/><br/>", this.pageCommandOne.Properties.Text) +
            string.Format(Localizer2.GetLocalizedString("9612"), Localizer2.GetLocalizedString("182"));
        this.refreshCommand.Properties.Text = Localizer2.GetLocalizedString("4698");

        // A translated title can be wider than the designer layout. When the title's right edge
        // plus 6 passes the combo's left edge, the combo moves right and shrinks, keeping its
        // right edge. Example: title right 120 gives left 126; a combo at 101 with width 292 ends
        // at 393, so it becomes 267 wide at x 126.
        int left = this.lblTitle.Bounds.Right + 6;
        if (left > this.cmbList.Location.X)
        {
            this.cmbList.Width = this.cmbList.Bounds.Right - left;
            this.cmbList.Location = new Point(left, this.cmbList.Location.Y);
        }

        // Before binding, formMain is null and the menu keeps its default font.
        if (this.formMain != null)
            this.pageCommandOne.Properties.MenuOptions.Font = this.formMain.Font;
    }

    /////////////////////////////////////////////////////////////////////////////

    void ErrFunction_SizeChanged(object sender, EventArgs e)
    {
        // Keeps the toolbar against the right edge at the top of the control.
        this.barError.Location = new Point(this.Width - this.barError.Width, 0);
    }

    /////////////////////////////////////////////////////////////////////////////

    private void ErrFunction_Load(object sender, EventArgs e)
    {
        // Applies the palette, empties the labels, and puts the grid 6 pixels below the date
        // label, so the label's height sets where the grid starts. A failure is shown in a dialog
        // instead of being thrown.
        try
        {
            NUIManager.ApplyPalette(this);
            this.BackColor = NUIManager.Palette.Control;
            ClearDisplay();

            this.lblFnDate.BringToFront();

            int loc = this.lblFnDate.Bounds.Bottom + 6;
            this.dgvErrFns.Location = new Point(6, loc);
            AppHelpers.ApplyGridStyle(this.dgvErrFns, false, 23, false);
        }
        catch (Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
        }
    }

    /////////////////////////////////////////////////////////////////////////////

    private void ErrFunction_Resize(object sender, EventArgs e)
    {
        try
        {
            // The grid fills the client area with 6-pixel margins. A size is applied only when it
            // exceeds 10, so a very small control leaves the grid unchanged, and any exception is
            // ignored.
            int val = this.ClientSize.Height - this.dgvErrFns.Location.Y - 6;
            if (val > 10)
                this.dgvErrFns.Height = val;

            val = this.ClientSize.Width - 12;
            if (val > 10)
                this.dgvErrFns.Width = val; 
        }
        catch { }
    }

    /////////////////////////////////////////////////////////////////////////////

    public void ClearDisplay()
    {
        // Empties the export text and both labels; it does not touch the grid or the combo.
        this.exportText = string.Empty;
        this.lblFnDate.Text = string.Empty;
        this.lblError.Text = string.Empty;
    }

    /////////////////////////////////////////////////////////////////////////////

    public void RefreshPalette()
    {
        // Requires formMain and its Graph to be set, so it is only called after a Bind method has
        // run.
        this.formMain.Graph.ConfigureGrid(this.dgvErrFns);
        NUIManager.ApplyPalette(this);
        this.BackColor = NUIManager.Palette.Control;
    }

    /////////////////////////////////////////////////////////////////////////////

    public void BindMainForm(FormMain aFormMain, bool aIsObjective)
    {
        // Binds to the main form only; formSensitivity stays as it was.
        this.formMain = aFormMain;
        this.mIsObjective = aIsObjective;
        // In Chinese the options menu takes the main form's font.
        if (Localizer2.GetLanguage() == Localizer2.Languages.Chinese)
            this.pageCommandOne.Properties.MenuOptions.Font = this.formMain.Font;
        RefreshPalette();
    }

    /////////////////////////////////////////////////////////////////////////////

    public void BindForms(FormMain aFormMain, FormSensitivity aForm, bool aIsObjective)
    {
        // Sets both forms so the control can work in either mode; aIsObjective chooses the mode
        // used by the other methods.
        this.formMain = aFormMain;
        this.formSensitivity = aForm;
        this.mIsObjective = aIsObjective;
        if (Localizer2.GetLanguage() == Localizer2.Languages.Chinese)
            this.pageCommandOne.Properties.MenuOptions.Font = this.formMain.Font;
        RefreshPalette();  
    }

    /////////////////////////////////////////////////////////////////////////////

    internal void ShowErrorFunctions(Pesgo pGraph, List<PCSWMM.FunctionType> objFunctionLocations, 
        TimeRange timeRange, TreeNode selNode, bool isAscend, FileRegistry files = null)
    {
        try
        {
            // Scroll sync is suspended while the grid is rebuilt and resumed in the finally block
            // on every path, including the early returns.
            this.dgvErrFns.SuspendScrollSync();

            // Without a chart nothing can be computed, so an error message replaces the grid.
            if (pGraph == null)
            {
                Error(Localizer2.GetLocalizedString("4699"));
                return;
            }

            // In sensitivity mode with no sensitivity form bound, the method returns silently and
            // leaves the display unchanged.
            if (!this.mIsObjective && this.formSensitivity == null)
                return;

            ChartLabels[] errFnItems;
            if (!this.mIsObjective && this.formSensitivity.FindChartOf(pGraph) != null &&
                this.formSensitivity.FindChartOf(pGraph).GetViewMode() == ScaleUnit.Value2) // Is comparison
            {
                errFnItems = BuildSensitivityRows(true);
            }
            else
            {
                errFnItems = GetErrFnItems(pGraph, objFunctionLocations, timeRange, selNode, isAscend, true);
            }

            // A null or empty result leaves the old columns in place; the builder has already
            // shown any error message.
            if (errFnItems == null || errFnItems.Length == 0)
                return;

            // Create Columns
            this.dgvErrFns.Columns.Clear();
            // Column 0 is the unnamed row-label column; each ChartLabels adds one column headed by
            // its label, named "Col0", "Col1", and so on.
            this.dgvErrFns.Columns.Add("", "");
            DataGridViewColumn[] cols = new DataGridViewColumn[errFnItems.Length];
            for (int ct = 0; ct < cols.Length; ct++)
            {
                DataGridViewColumn col = new System.Windows.Forms.DataGridViewTextBoxColumn();
                col.CellTemplate = new DataGridViewTextBoxCell();
                col.FillWeight = 1;
                col.HeaderText = errFnItems[ct].label;
                col.Name = "Col" + ct.ToString();
                cols[ct] = col;
            }
            this.dgvErrFns.Columns.AddRange(cols);

            // Adding the rows in here
            object[] items = new object[this.dgvErrFns.Columns.Count];

            // Row count and row labels come from the first item, so every item is expected to have
            // at least as many values as errFnItems[0]. Cell ct+1 holds item ct.
            for (int rct = 0; rct < errFnItems[0].values.Length; rct++)
            {
                items[0] = errFnItems[0].displayLabels[rct];
                // Row 0 shows GetErrorLabel's band text instead of a number; for example a value
                // of 4.2 shows the orange label.
                if (rct == 0) // Is the sum
                {
                    for (int ct = 0; ct < errFnItems.Length; ct++)
                    {
                        items[ct + 1] = GetErrorLabel(errFnItems[ct].values[rct]);
                    }
                }
                else
                {
                    for (int ct = 0; ct < errFnItems.Length; ct++)
                    {
                        // The other rows show the raw float, except that the marker value becomes
                        // the no-data string.
                        if (errFnItems[ct].values[rct] == MissingValueMarker)
                            items[ct + 1] = FormMain.noDataStr;
                        else
                            items[ct + 1] = errFnItems[ct].values[rct];
                    }                                
                }
                this.dgvErrFns.Rows.Add(items);
            }

            // The label column takes the row-header style, since row headers are hidden in the
            // designer.
            this.dgvErrFns.Columns[0].DefaultCellStyle = this.dgvErrFns.RowHeadersDefaultCellStyle;

            // Store this report
            this.exportText = string.Empty;
            // At tree level 3 the export title names the selected node and its parent; otherwise
            // it uses the combo text.
            if (selNode != null && selNode.Level == 3)
                this.exportText = lblTitle.Text + " " + selNode.Text + " " + selNode.Parent.Text + "\r\n" + this.lblFnDate.Text + "\r\n\r\n";
            else
                this.exportText = lblTitle.Text + " " + this.cmbList.Text + "\r\n" + this.lblFnDate.Text + "\r\n\r\n";

            object[] errArray = new object[this.dgvErrFns.Columns.Count];
            for (int ct = 0; ct < this.dgvErrFns.Columns.Count; ct++)
                errArray[ct] = this.dgvErrFns.Columns[ct].HeaderText;

            // Each line starts with a tab, then the cells are joined by tabs, with CRLF endings,
            // so the header line lines up with the data rows.
            this.exportText += "\t" + string.Join("\t", errArray);
            this.exportText += "\r\n";
            for (int rct = 0; rct < this.dgvErrFns.Rows.Count; rct++)
            {
                for (int ct = 0; ct < this.dgvErrFns.Columns.Count; ct++)
                    errArray[ct] = this.dgvErrFns.Rows[rct].Cells[ct].Value;
                this.exportText += "\t" + string.Join("\t", errArray);
                this.exportText += "\r\n";
            }
            
            // Add file dates to the msg
            this.exportText += "\r\n";
            // The file list is optional; when present, each file type adds a "name, date" line
            // after a blank line.
            if (files != null)
            {
                for (int ct = 0; ct < files.FileTypes.Count; ct++)
                {
                    string name = files.FileTypes[ct].Name;
                    this.exportText += name + ", " + files.FileTypes[ct].FileDate.ToString() + "\r\n";
                }
            }

            AppHelpers.ApplyGridStyle(this.dgvErrFns, false, 23, false);
            RefreshPalette();

            // Columns are sized to the displayed cells after styling, so the widths reflect the
            // final font.
            this.dgvErrFns.AutoResizeColumns(DataGridViewAutoSizeColumnsMode.DisplayedCells);

            if (Cursor.Current != System.Windows.Forms.Cursors.Default)
                AppHelpers.ResetCursor();

            // The grid may grow to fill the control but never shrinks here; rows then share the
            // height below the header, capped at the standard button height. Example: 200 high
            // with a 23-pixel header and 5 rows gives 35 per row, or less if the cap is lower.
            int size = this.ClientSize.Height - this.dgvErrFns.Location.Y - 6;
            if (this.dgvErrFns.Height < size && size > 10)
                this.dgvErrFns.Height = size;
            int height = (this.dgvErrFns.Height - this.dgvErrFns.ColumnHeadersHeight) / this.dgvErrFns.Rows.Count;
            height = Math.Min(height, LayoutHelpers.ButtonHeight);
            for (int ct = 0; ct < this.dgvErrFns.Rows.Count; ct++)
                this.dgvErrFns.Rows[ct].Height = height;
        }
        catch (Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
        }
        finally
        {
            // Runs on every path out of the try, including the early returns above.
            this.dgvErrFns.ResumeScrollSync();
        }
    }

    /////////////////////////////////////////////////////////////////////////////

    internal static string GetErrorLabel(float val)
    {
        string sensisitivityColor;
        // Maps a value to a band label using inclusive upper limits of 3, 6, 10 and 25. For
        // example 3 gives green, 6.01 gives pink, 25 gives red and 25.1 gives black. NaN fails
        // every comparison and also gives black.
        if (val == MissingValueMarker)
            sensisitivityColor = FormMain.noDataStr;
        else if (val <= 3)
            sensisitivityColor = strColorGreen;
        else if (val <= 6)
            sensisitivityColor = strColorOrange;
        else if (val <= 10)
            sensisitivityColor = strColorPink;
        else if (val <= 25)
            sensisitivityColor = strColorRed;
        else
            sensisitivityColor = strColorBlack;

        return sensisitivityColor;
    }

    /////////////////////////////////////////////////////////////////////////////

    internal void ShowLoadError()
    {
        // Shows the same message as the sensitivity branch of GetErrFnItems when the data folder
        // series is not found.
        Error(Localizer2.GetLocalizedString("4705"));
    }

    /////////////////////////////////////////////////////////////////////////////

    internal ChartLabels[] GetErrFnItems(Pesgo pGraph, List<PCSWMM.FunctionType> objFunctionLocations, 
        TimeRange timeRange, TreeNode selNode, bool isAscend, bool doResiduals)   
    {
        int ct;
        int id;
        int itemIndex;
        int computedIndex;
        TimeSeriesType objLoc;
        TimeSeriesType computedLoc;
        PCSWMM.FunctionType computed;
        ChartLabels[] errFnItems = null;
        // The cached key and the observed flag are reset first, so any early return leaves them
        // cleared.
        this.mercurialFunctionLocationsIKnowIt = null;
        this.bIsObservedFunctionLocation = false;

        GraphStyleSet ftGraph;
        // The graph style set comes from the main graph in objective mode and from the sensitivity
        // form otherwise; it holds the type name and units used for matching.
        if (this.mIsObjective) ftGraph = this.formMain.Graph.graphStyleSet;
        else ftGraph = this.formSensitivity.graphStyleSet;

        // With no type chosen yet, the first function supplies the type and units, so matching
        // below succeeds against it.
        if (objFunctionLocations.Count > 0 && string.IsNullOrEmpty(ftGraph.Properties.TypeName))
        {
            ftGraph.Properties.TypeName = objFunctionLocations[0].Type;
            ftGraph.Properties.Units = objFunctionLocations[0].DataUnits;
        }

        // All of the work happens only with a type name and at least one function; otherwise the
        // message at the end of the method is shown.
        if (!string.IsNullOrEmpty(ftGraph.Properties.TypeName) && objFunctionLocations.Count > 0)
        {
            bool isMissing = true;
            try
            {
                DateTime objStart, objEnd;

                // Gets the visible start and end dates, which are used in the date label.
                GigaChart.GetDisplayDateRange(pGraph, timeRange, true, false, out objStart, out objEnd);
                string computedLocID1;
                string computedLocID2 = string.Empty;
                bool IDMatches = false;
                bool needsParse;
                computedIndex = 0;
                // Pairing shortcut: a single function with exactly two series, where the longer ID
                // is the shorter ID plus " (obs)" or "(obs)" (case and surrounding spaces
                // ignored). Example: "J1" and "j1 (OBS)" pair, so the function search and tree
                // node checks are skipped.
                if (mIsObjective && objFunctionLocations.Count == 1 && objFunctionLocations[0].Locations.Count == 2)
                {
                    objLoc = objFunctionLocations[0].Locations[0];
                    computedLoc = objFunctionLocations[0].Locations[1];
                    computedLocID1 = objLoc.ID;
                    computedLocID2 = computedLoc.ID;
                    // Order does not matter; the shorter ID is always taken as the base.
                    if (computedLocID2.Length < computedLocID1.Length)
                    {
                        computedLocID2 = objLoc.ID;
                        computedLocID1 = computedLoc.ID;
                    }
                    string otherID1 = computedLocID1 + " (obs)";
                    string otherID2 = computedLocID1 + "(obs)";
                    if (AppHelpers.EqualsIgnoreCaseTrimmed(computedLocID2, otherID1) || AppHelpers.EqualsIgnoreCaseTrimmed(computedLocID2, otherID2))
                    {
                        IDMatches = true;
                    }
                }
                if (!IDMatches)
                {
                    // Finds the first function whose type matches the graph type, either directly
                    // or through a shared prefix, and whose units match: both empty, or UnitsAre
                    // accepts the graph units. When nothing matches, ct ends equal to Count.
                    for (ct = 0; ct < objFunctionLocations.Count; ct++)     // We stop looking for a match once we find it.
                    {
                        computed = objFunctionLocations[ct];
                        computedLocID1 = computed.Type;
                        if ((AppHelpers.EqualsIgnoreCaseTrimmed(ftGraph.Properties.TypeName, computedLocID1) || this.formMain.Graph.BothStartWithPrefix(computedLocID1, ftGraph.Properties.TypeName)) &&
                            ((string.IsNullOrEmpty(ftGraph.Properties.Units) && string.IsNullOrEmpty(objFunctionLocations[ct].DataUnits)) ||
                            objFunctionLocations[ct].UnitsAre(ftGraph.Properties.Units)))
                        {
                            break;
                        }
                    }
                    // A match also needs a selected tree node. A node above level 3 cannot name a
                    // single series, and functions with more than 60000 series are refused.
                    if (ct < objFunctionLocations.Count && selNode != null)
                    {
                        if (selNode.Level < 3)
                        {
                            Error(Localizer2.GetLocalizedString("4708"));
                            return errFnItems;
                        }
                        else
                        {
                            computedIndex = ct;
                            if (objFunctionLocations[ct].Locations.Count > 60000)
                            {
                                Error(Localizer2.GetLocalizedString("4709"));
                                return errFnItems;
                            }
                        }
                    }
                    else
                    {
                        // Reached when no function matched or no node is selected.
                        Error(Localizer2.GetLocalizedString("4707"));
                        return errFnItems;
                    }
                }

                this.formMain.Graph.IsAutoRefreshChecked();

                PCSWMM.FunctionType functionType = new PCSWMM.FunctionType();
                // Copies the chosen function's series, limited to the time range, into
                // functionType; !isAscend is passed through unchanged.
                GigaChart.CopyFunctionWithLocations(pGraph, out functionType, computedIndex, objFunctionLocations,
                    timeRange, !isAscend, true, false, true, out needsParse);

                // The copied function must have between 2 and 60000 series, so that there is a
                // reference and at least one series to compare.
                if (functionType.Locations.Count > 60000)
                {
                    Error(Localizer2.GetLocalizedString("4709"));
                    return errFnItems;
                }
                else if (functionType.Locations.Count < 2)
                {
                    Error(Localizer2.GetLocalizedString("4710"));
                    return errFnItems;
                }

                if (this.mIsObjective)
                {
                    objLoc = functionType.Locations[0];
                    computedLocID1 = objLoc.ID;
                    // The first series' ID must not appear again among the later series; a repeat
                    // is reported with that ID.
                    for (ct = 1; ct < functionType.Locations.Count; ct++) // Look for a matching ID... we stop looking when we find it
                    {
                        objLoc = functionType.Locations[ct];
                        if (AppHelpers.EqualsIgnoreCaseTrimmed(objLoc.ID, computedLocID1))
                        {
                            Error(string.Format(Localizer2.GetLocalizedString("4711"), computedLocID1));
                            return errFnItems;
                        }
                    }
                    IDMatches = false;
                    // Same "(obs)" pairing as above, applied to the copied series. Here ct ends at
                    // the index of the longer ID, the "(obs)" series, which then becomes the
                    // reference; ct is 1 unless the second ID is the shorter one.
                    if (objFunctionLocations.Count == 1 && functionType.Locations.Count == 2)
                    {
                        objLoc = functionType.Locations[0];
                        computedLoc = functionType.Locations[1];
                        computedLocID1 = objLoc.ID;
                        computedLocID2 = computedLoc.ID;
                        ct = 1;
                        if (computedLocID2.Length < computedLocID1.Length)
                        {
                            computedLocID2 = objLoc.ID;
                            computedLocID1 = computedLoc.ID;
                            ct = 0;
                        }
                        string otherID1 = computedLocID1 + " (obs)";
                        string otherID2 = computedLocID1 + "(obs)";
                        if (AppHelpers.EqualsIgnoreCaseTrimmed(computedLocID2, otherID1) || AppHelpers.EqualsIgnoreCaseTrimmed(computedLocID2, otherID2))
                        {
                            IDMatches = true;
                        }
                    }
                    if (!IDMatches)
                    {
                        // Without the pairing, the reference must come from the selected node,
                        // whose Tag has to be a TimeSeriesType.
                        TimeSeriesType treeNodeTag = null;
                        if (selNode.Tag is TimeSeriesType)
                            treeNodeTag = (TimeSeriesType)selNode.Tag;
                        if (treeNodeTag == null)
                        {
                            Error(Localizer2.GetLocalizedString("4708"));
                            return errFnItems;
                        }
                        computedLocID2 = selNode.Text;
                        // Both lookups report "not found" by returning an index equal to Count.
                        // The tag-ID match is tried first, then the combo selection.
                        ObjWithLocID1ReturnLocID2AndIndex(functionType, treeNodeTag, selNode.Text, out computedLocID2, out ct);
                        if (ct >= functionType.Locations.Count)
                        {
                            ObjWithID1ReturnLocID2AndIndex(functionType, selNode.Text, out computedLocID2, out ct);
                        }
                        if (ct >= functionType.Locations.Count)
                        {
                            Error(Localizer2.GetLocalizedString("4708"));
                            return errFnItems;
                        }
                    }
                }
                else    // We are sensitivity.
                {
                    // In sensitivity mode, the reference is the series whose ID equals the data
                    // folder name (exact, case-sensitive comparison).
                    computedLocID2 = FormSensitivity.GetDataFolder();
                    for (ct = 0; ct < functionType.Locations.Count; ct++)
                    {
                        computedLoc = functionType.Locations[ct];
                        if (computedLoc.ID == computedLocID2)
                            break;
                    }
                    if (ct >= functionType.Locations.Count)
                    {
                        Error(Localizer2.GetLocalizedString("4705"));
                        return errFnItems;
                    }
                }
                try
                {
                    // The wait cursor is only shown when residuals are requested and is reset in
                    // the finally block below.
                    if (doResiduals)
                        AppHelpers.ShowWaitCursor();
                    this.lblError.Visible = false;
                    this.dgvErrFns.Visible = true;
                    if (mIsObjective)
                    {
                        string autoRange;
                        autoRange = string.Format(Localizer2.GetLocalizedString("4656"), AppHelpers.FormatDateTime(objStart), AppHelpers.FormatDateTime(objEnd));
                        TimeSpan duration = objEnd - objStart;
                        // Duration unit: days above 72 hours, minutes below 1 hour, hours
                        // otherwise, rounded to 2 places. Example: 90 hours shows 3.75 days; 36
                        // hours shows 36 hours.
                        if (duration.TotalHours > 72)
                            autoRange += string.Format(Localizer2.GetLocalizedString("4657"), Math.Round(duration.TotalDays, 2));
                        else if (duration.TotalHours < 1) // Less than 1 hour
                            autoRange += string.Format(Localizer2.GetLocalizedString("4658"), Math.Round(duration.TotalMinutes, 2));
                        else
                            autoRange += string.Format(Localizer2.GetLocalizedString("4659"), Math.Round(duration.TotalHours, 2));

                        this.lblFnDate.Text = autoRange;
                        // Clearing isMissing keeps the date label when the finally block below
                        // runs.
                        isMissing = false;
                    }
                    else
                    {
                        this.lblFnDate.Text = string.Format(Localizer2.GetLocalizedString("4712"), objFunctionLocations[computedIndex].Type, computedLocID2, selNode.Text,
                            AppHelpers.FormatDateTime(objStart), AppHelpers.FormatDateTime(objEnd));
                        isMissing = false;
                    }
                    this.lblFnDate.Visible = true;

                    // ct now holds the reference index from whichever branch chose it; every other
                    // series gets one ChartLabels, in order, so the array has Count-1 entries.
                    id = ct;
                    itemIndex = -1;
                    errFnItems = new ChartLabels[functionType.Locations.Count - 1];
                    objLoc = functionType.Locations[id];
                    // A reference with no times cannot be compared; the grid is hidden and null is
                    // returned.
                    if (objLoc.Time == null)
                    {
                        Error(string.Format(Localizer2.GetLocalizedString("4713"),
                            objLoc.ID, AppHelpers.FormatDateTime(objStart), AppHelpers.FormatDateTime(objEnd)));
                        this.dgvErrFns.Visible = false;
                        return null;
                    }
                    for (ct = 0; ct < functionType.Locations.Count; ct++)
                    {
                        computedLoc = functionType.Locations[ct];
                        if (ct != id)
                        {
                            ++itemIndex;
                            errFnItems[itemIndex] = new ChartLabels();
                            errFnItems[itemIndex].label = computedLoc.ID;
                            // When the two series' times differ, AccumulateRainfallSeries is
                            // called on the compared series before the values are loaded.
                            if (!objLoc.HasSameTimes(computedLoc))
                                GigaChart.AccumulateRainfallSeries(computedLoc, 0, objLoc, functionType, false);
                            // Values come from the reference and compared series, paired by
                            // SeriesPairMetrics.ToSamplePairs.
                            errFnItems[itemIndex].LoadValues(SeriesPairMetrics.ToSamplePairs(objLoc, computedLoc));
                        }
                    }
                    objLoc = functionType.Locations[id];
                    // The key "ID Name" matches the combo item text, so the combo can show the
                    // reference series.
                    this.mercurialFunctionLocationsIKnowIt = string.Format("{0} {1}", objLoc.ID, functionType.Name);
                    this.bIsObservedFunctionLocation = IDMatches;

                    for (ct = 0; ct < this.cmbList.items.Count; ct++)
                    {
                        computedLocID1 = this.cmbList.items.GetItem(ct).GetText();
                        if (AppHelpers.EqualsIgnoreCaseTrimmed(computedLocID1, this.mercurialFunctionLocationsIKnowIt))
                        {
                            // Selection in code sets bHandling so the combo handler does not
                            // reselect tree nodes.
                            this.bHandling = true;
                            this.cmbList.SelectedIndex(ct);
                            this.bHandling = false;
                            break;
                        }
                    }
                }
                finally
                {
                    if (doResiduals)
                        AppHelpers.ResetCursor();
                }
                return errFnItems;
            }
            catch (Exception ex)
            {
                AppHelpers.ShowErrorDialog(ex, null);
                return errFnItems;
            }
            finally
            {
                // Runs on every exit from the try: if no date text was produced, the label is
                // cleared.
                if (isMissing)
                    this.lblFnDate.Text = null;
            }
        }
        // Reached when there is no type name or no functions.
        Error(Localizer2.GetLocalizedString("4706"));
        return errFnItems;
    }

    /////////////////////////////////////////////////////////////////////////////

    void ObjWithID1ReturnLocID2AndIndex(PCSWMM.FunctionType functionType,
                    string name, out string ID2, out int index)
    {
        // Falls back to the combo selection. ID2 is always the given name; index stays at Count
        // when nothing is selected, the selection is not a series, or no series has the same ID.
        ID2 = name;
        index = functionType.Locations.Count;
        // A negative index means no combo selection.
        if (cmbList.SelectedIndex() < 0)
            return;
        object selected = cmbList.items.GetItem(cmbList.SelectedIndex()).Value;
        if (selected is PCSWMM.TimeSeriesType)
        {
            TimeSeriesType selectedLoc = (TimeSeriesType)selected;
            for (int ct = 0; ct < functionType.Locations.Count; ct++)
            {
                TimeSeriesType loc = functionType.Locations[ct];
                if (selectedLoc.ID == loc.ID)
                {
                    index = ct;
                    return;
                }
            }
        }
    }

    /////////////////////////////////////////////////////////////////////////////

    void ObjWithLocID1ReturnLocID2AndIndex(PCSWMM.FunctionType functionType,
            PCSWMM.TimeSeriesType timeSeriesType,
        string name, out string ID2, out int index)
    {
        ProjectScenario scenario = null;
        // The scenario pair is only looked up when auto refresh is on and graph data exists;
        // otherwise scenario stays null.
        if (this.formMain.Graph.IsAutoRefreshChecked() && this.formMain.graphData != null)
            this.formMain.graphData.GetPair(this.formMain.graphData.Attribute, out scenario);
        string computedLocID1;
        string locMatches = string.Empty;
        ID2 = name;
        index = functionType.Locations.Count;
        int ct = 0;
        bool is1 = false;
        for (; ct < functionType.Locations.Count; ct++)     // We stop looking for a match once we find it.
        {
            computedLocID1 = functionType.Locations[ct].ID;
            is1 = false;
            // In scenario comparison, an ID such as "J1 Base" splits at the first space. The
            // suffix is stripped when it matches the graph data's scenario (case and spaces
            // ignored) or exactly matches the scenario's display name, so "J1" can match the tag.
            if (this.formMain.graphData != null) // so this happens in scenario comparison
            {
                // idx must be greater than 0, so an ID that starts with a space, or has no space,
                // is compared whole.
                int idx = computedLocID1.IndexOf(' ');
                if (idx > 0)
                {
                    locMatches = computedLocID1.Substring(idx + 1);
                    if (AppHelpers.EqualsIgnoreCaseTrimmed(locMatches, this.formMain.graphData.Scenario))
                    {
                        is1 = true;
                        computedLocID1 = computedLocID1.Substring(0, idx);
                    }
                    else if (scenario != null && locMatches == scenario.DisplayName)
                    {
                        is1 = true;
                        computedLocID1 = computedLocID1.Substring(0, idx);
                    }
                }
            }
            // Exact comparison with the tag's ID. The first match wins, and index stays at Count
            // when nothing matches.
            if (computedLocID1 == timeSeriesType.ID)
            {
                // A stripped match returns the full "ID suffix" text as ID2; otherwise ID2 stays
                // the given name.
                if (is1) // Was an attribute.
                    ID2 = computedLocID1 + " " + locMatches;
                index = ct;
                return;
            }
        }
    }

    /////////////////////////////////////////////////////////////////////////////

    internal ChartLabels[] BuildSensitivityRows(bool doResiduals)
    {
        int ct;
        ChartLabels[] errFnItems = null;
        try
        {
            if (doResiduals)
                AppHelpers.ShowWaitCursor();

            // The export text is cleared and the date label shows the chart tag; the grid stays
            // hidden until a function with series is found.
            this.exportText = "";
            this.lblFnDate.Text = this.formSensitivity.GetChartTag();
            this.lblError.Visible = false;
            this.dgvErrFns.Visible = false;
            this.lblFnDate.Visible = true;

            PCSWMM.FunctionType computedPair = this.formSensitivity.GetSensitivityFunction();
            // Returns null when there is no function or no series, which leaves the grid hidden.
            if (computedPair == null || computedPair.Locations.Count == 0)
                return null;
            this.dgvErrFns.Visible = true;
            int id = -1;
            // One slot per non-reference series, with the reference at the chart index. When the
            // reference has no values, the slots stay null.
            errFnItems = new ChartLabels[computedPair.Locations.Count - 1];
            int mov = this.formSensitivity.GetChartIndex();
            PCSWMM.TimeSeriesType objLoc = computedPair.Locations[mov];
            if (objLoc.Value != null)
            {
                for (ct = 0; ct < computedPair.Locations.Count; ct++)
                {
                    TimeSeriesType computedLoc = computedPair.Locations[ct];
                    if (ct != mov)
                    {
                        ++id;
                        errFnItems[id] = new ChartLabels();
                        // A series with no values keeps an empty ChartLabels, with no label and no
                        // loaded values.
                        if (computedLoc.Value != null)
                        {
                            errFnItems[id].label = computedLoc.ID;
                            errFnItems[id].LoadValues(SeriesPairMetrics.ToSamplePairs(objLoc, computedLoc));
                        }
                    }
                }
            }
            return errFnItems;
        }
        catch (Exception ex)
        {
            // Errors are shown with the stack trace, and the array is returned as far as it was
            // filled.
            FormMessage.ShowTextWithIcon(ex.Message + ex.StackTrace, MessageBoxIcon.Hand);
            return errFnItems;
        }
        finally
        {
            if (doResiduals)
                AppHelpers.ResetCursor();
        }
    }

    /////////////////////////////////////////////////////////////////////////////

    internal void RefreshFunctionList(List<ListItem> loc_combo)
    {
        try
        {
            int index;

            // The old text is saved so the same item can be reselected after the list is rebuilt.
            string oldText = this.cmbList.Text;

            this.cmbList.items.Clear();

            // The list is refilled only when there is a context with comparisons and a non-null
            // list; otherwise it is left empty.
            if (this.formMain.GetContext() != null && this.formMain.GetContext().Comparison.Count > 0 && loc_combo != null)
            {
                this.cmbList.items.AddRange(loc_combo.ToArray());
                if (!string.IsNullOrEmpty(oldText))
                {
                    for (index = 0; index < this.cmbList.items.Count; index++)
                    {
                        // Exact text match; the first match is selected under bHandling.
                        if (this.cmbList.items.GetItem(index).GetText() == oldText)
                            break;
                    }
                    if (index < this.cmbList.items.Count)
                    {
                        this.bHandling = true;
                        this.cmbList.SelectedIndex(index);
                        this.bHandling = false;
                    }
                }
                // The tree selection then takes precedence, passing false so that no message is
                // shown.
                SyncSelectionFromTree(false);
                this.cmbList.Refresh();
            }
        }
        catch (Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
        }
    }

    /////////////////////////////////////////////////////////////////////////////

    public void SyncSelectionFromTree(bool aShowMsg)
    {
        try
        {
            if (this.formMain != null && this.formMain.Graph != null)
            {
                if (this.formMain.Graph.fileTree != null && this.formMain.Graph.fileTree.SelectedNode != null)
                {
                    string sComputeCalibYr;
                    // Builds "location label" from the graph's current settings so it can be
                    // compared with the cached key.
                    sComputeCalibYr = string.Format("{0} {1}", this.formMain.Graph.graphStyleSet.Properties.Location,
                        GigaChart.FormatLabel(this.formMain.Graph.graphStyleSet.Properties.TypeName, this.formMain.Graph.graphStyleSet.Properties.Units));
                    // When the cached key differs and the last reference came from "(obs)"
                    // pairing, a visible control shows the message once and then clears the flag.
                    if ((this.mercurialFunctionLocationsIKnowIt != null) && (!AppHelpers.EqualsIgnoreCaseTrimmed(sComputeCalibYr, this.mercurialFunctionLocationsIKnowIt)))
                    {
                        sComputeCalibYr = this.mercurialFunctionLocationsIKnowIt;
                        if (this.bIsObservedFunctionLocation && aShowMsg && this.Visible)
                        {
                            FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("4722"), MessageBoxIcon.Asterisk);
                            this.bIsObservedFunctionLocation = false;
                        }
                    }
                    int ct;
                    var treeSelNode = this.formMain.Graph.fileTree.SelectedNode;
                    // Only nodes at the series level are matched; Tag is cast directly to
                    // TimeSeriesType.
                    if (treeSelNode.Level == DataLevelDepth)
                    {
                        TimeSeriesType treeLoc, comboLoc;
                        treeLoc = (TimeSeriesType)treeSelNode.Tag;
                        for (ct = 0; ct < this.cmbList.items.Count; ct++)
                        {
                            // Function items and items holding other kinds of value are skipped; a
                            // series item matches when it is the same object as the node's tag.
                            if (this.cmbList.items.GetItem(ct).Value is PCSWMM.FunctionType)
                                continue;
                            if (!(this.cmbList.items.GetItem(ct).Value is PCSWMM.TimeSeriesType))
                                continue;
                            comboLoc = (PCSWMM.TimeSeriesType)this.cmbList.items.GetItem(ct).Value;
                            if (comboLoc != null && comboLoc == treeLoc)
                                break;
                        }
                        if (ct < this.cmbList.items.Count)
                        {
                            this.cmbList.SelectedIndex(ct);
                        }
                        // With no match, a title item from the graph is added and selected, or,
                        // when there is none, the selection is cleared.
                        if (ct >= this.cmbList.items.Count)
                        {
                            ListItem currLoc = this.formMain.Graph.CreateMainTitleItem();
                            if (currLoc != null)
                            {
                                this.cmbList.items.Add(currLoc);
                                this.cmbList.SelectedIndex(this.cmbList.items.Count - 1);
                            }
                            else
                            {
                                this.cmbList.SelectedIndex(-1);
                            }
                        }
                    }
                    return;
                }
                return;
            }
        }
        catch (Exception ex)
        {
            // Errors here are written to the console and not shown to the user.
            System.Console.Write(ex.ToString());
        }
    }

    /////////////////////////////////////////////////////////////////////////////

    private void Error(string aMsg)
    {
        // Hides the grid, shows the message and clears the date and the combo selection; the combo
        // handler ignores a negative index.
        this.lblError.Visible = true;
        this.dgvErrFns.Visible = false;
        this.lblError.Text = aMsg;
        this.lblFnDate.Text = string.Empty;
        // Clearing the combo selection here means it no longer points at a series whose results
        // are not shown.
        this.cmbList.SelectedIndex(-1);
    }

    /////////////////////////////////////////////////////////////////////////////

    private void cmbList_SelectedIndexChanged(object sender, EventArgs e)
    {
        try
        {
            if (this.formMain != null && this.formMain.Graph != null)
            {
                if (this.cmbList.SelectedIndex() >= 0 && this.cmbList.SelectedIndex() < this.cmbList.items.Count)
                {
                    // Selections made in code (bHandling set) stop here, after the range check.
                    if (this.bHandling) return;
                    TimeSeriesType objLoc = (TimeSeriesType)this.cmbList.items.GetItem(
                        this.cmbList.SelectedIndex()).Value;
                    TreeNode search;
                    // Finds the tree node for the chosen series. A different node is selected,
                    // while the same node in a scenario file triggers a chart update instead.
                    if (this.formMain.Graph.TrySelectTimeSeriesNode(this.formMain.Graph.fileTree, objLoc, true, out search))
                    {
                        if (this.formMain.Graph.fileTree.SelectedNode != search)
                        {
                            this.formMain.Graph.SelectNode(search, true);
                        }
                        else if (objLoc.Fn.TSFile.IsScenario)
                        {
                            // The update can change the combo, so the index is saved and restored
                            // under bHandling, then the error function is refreshed and the chart
                            // redrawn.
                            int selectedIndex = this.cmbList.SelectedIndex();
                            bHandling = true;
                            this.formMain.Graph.UpdateChart();
                            bHandling = true;
                            this.cmbList.SelectedIndex(selectedIndex);
                            this.formMain.Graph.RefreshErrorFunction();
                            this.formMain.Graph.Redraw(false);
                            bHandling = false;
                        }
                    }
                    return;
                }
                return;
            }
        }
        catch (Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
        }
    }

    /////////////////////////////////////////////////////////////////////////////

    private void refreshCommand_Click(object sender, CommandEventArgs e)
    {
        try
        {
            // Objective mode toggles the main graph's error flag and redraws it; sensitivity mode
            // toggles the sensitivity form's flag, if one is bound.
            if (this.mIsObjective)
            {
                this.formMain.Graph.ToggleErrorFlag();
                this.formMain.Graph.Redraw(false);
            }
            else if (this.formSensitivity != null)
            {
                this.formSensitivity.ToggleErrorFlag();
            }
        }
        catch (Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
        }
    }

    /////////////////////////////////////////////////////////////////////////////

    protected override void Dispose(bool disposing)
    {
        // Disposes the designer's components container, if one exists, before the base class
        // dispose.
        if (disposing && (components != null))
        {
            components.Dispose();
        }
        base.Dispose(disposing);
    }

    /////////////////////////////////////////////////////////////////////////////

    private void InitializeComponent()
    {
        System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle1 = new System.Windows.Forms.DataGridViewCellStyle();
        System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle2 = new System.Windows.Forms.DataGridViewCellStyle();
        System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle3 = new System.Windows.Forms.DataGridViewCellStyle();
        this.lblFnDate = new System.Windows.Forms.Label();
        this.lblError = new System.Windows.Forms.Label();
        this.dgvErrFns = new ScrollableDataGridView();
        this.cmbList = new ItemGridControl();
        this.lblTitle = new System.Windows.Forms.Label();
        this.barError = new StyledToolbar();
        this.pageCommandOne = new Nevron.UI.WinForm.Controls.NCommand();
        ((System.ComponentModel.ISupportInitialize)(this.dgvErrFns)).BeginInit();
        this.SuspendLayout();
        // 
        // lblFnDate
        // 
        this.lblFnDate.AutoSize = true;
        this.lblFnDate.BackColor = System.Drawing.Color.Transparent;
        this.lblFnDate.Location = new System.Drawing.Point(5, 29);
        this.lblFnDate.Name = "lblFnDate";
        this.lblFnDate.Size = new System.Drawing.Size(65, 13);
        this.lblFnDate.TabIndex = 7;
        this.lblFnDate.Text = "place holder";
        // 
        // lblError
        // 
        this.lblError.AutoSize = true;
        this.lblError.BackColor = System.Drawing.Color.Transparent;
        this.lblError.Location = new System.Drawing.Point(20, 92);
        this.lblError.Name = "lblError";
        this.lblError.Size = new System.Drawing.Size(51, 13);
        this.lblError.TabIndex = 8;
        this.lblError.Text = "Error msg";
        // 
        // dgvErrFns
        // 
        this.dgvErrFns.AllowUserToAddRows = false;
        this.dgvErrFns.AllowUserToDeleteRows = false;
        this.dgvErrFns.AllowUserToResizeColumns = false;
        this.dgvErrFns.AllowUserToResizeRows = false;
        this.dgvErrFns.BackgroundColor = System.Drawing.Color.White;
        this.dgvErrFns.BorderStyle = System.Windows.Forms.BorderStyle.None;
        dataGridViewCellStyle1.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
        dataGridViewCellStyle1.BackColor = System.Drawing.SystemColors.Control;
        dataGridViewCellStyle1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
        dataGridViewCellStyle1.ForeColor = System.Drawing.SystemColors.WindowText;
        dataGridViewCellStyle1.SelectionBackColor = System.Drawing.SystemColors.Highlight;
        dataGridViewCellStyle1.SelectionForeColor = System.Drawing.SystemColors.HighlightText;
        dataGridViewCellStyle1.WrapMode = System.Windows.Forms.DataGridViewTriState.True;
        this.dgvErrFns.ColumnHeadersDefaultCellStyle = dataGridViewCellStyle1;
        this.dgvErrFns.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
        dataGridViewCellStyle2.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
        dataGridViewCellStyle2.BackColor = System.Drawing.SystemColors.Window;
        dataGridViewCellStyle2.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
        dataGridViewCellStyle2.ForeColor = System.Drawing.Color.FromArgb(0, 0, 0);
        dataGridViewCellStyle2.SelectionBackColor = System.Drawing.SystemColors.Highlight;
        dataGridViewCellStyle2.SelectionForeColor = System.Drawing.SystemColors.HighlightText;
        dataGridViewCellStyle2.WrapMode = System.Windows.Forms.DataGridViewTriState.False;
        this.dgvErrFns.DefaultCellStyle = dataGridViewCellStyle2;
        this.dgvErrFns.Location = new System.Drawing.Point(9, 115);
        this.dgvErrFns.Name = "dgvErrFns";
        this.dgvErrFns.ReadOnly = true;
        dataGridViewCellStyle3.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
        dataGridViewCellStyle3.BackColor = System.Drawing.SystemColors.Control;
        dataGridViewCellStyle3.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
        dataGridViewCellStyle3.ForeColor = System.Drawing.SystemColors.WindowText;
        dataGridViewCellStyle3.SelectionBackColor = System.Drawing.SystemColors.Highlight;
        dataGridViewCellStyle3.SelectionForeColor = System.Drawing.SystemColors.HighlightText;
        dataGridViewCellStyle3.WrapMode = System.Windows.Forms.DataGridViewTriState.True;
        this.dgvErrFns.RowHeadersDefaultCellStyle = dataGridViewCellStyle3;
        this.dgvErrFns.RowHeadersVisible = false;
        this.dgvErrFns.Size = new System.Drawing.Size(498, 102);
        this.dgvErrFns.TabIndex = 6;
        // 
        // cmbList
        // 
        this.cmbList.Caption(null);
        this.cmbList.PopupWidth(292);
        this.cmbList.IsActive(true);
        this.cmbList.Location = new System.Drawing.Point(101, 2);
        this.cmbList.Name = "cmbList";
        this.cmbList.Size = new System.Drawing.Size(292, 21);
        this.cmbList.TabIndex = 31;
        // 
        // lblTitle
        // 
        this.lblTitle.AutoSize = true;
        this.lblTitle.BackColor = System.Drawing.Color.Transparent;
        this.lblTitle.Location = new System.Drawing.Point(5, 5);
        this.lblTitle.Name = "lblTitle";
        this.lblTitle.Size = new System.Drawing.Size(90, 13);
        this.lblTitle.TabIndex = 30;
        this.lblTitle.Text = "Error functions for";
        // 
        // barError
        // 
        this.barError.Commands.AddRange(new Nevron.UI.WinForm.Controls.NCommand[] {
        this.pageCommandOne});
        this.barError.HasGripper = false;
        this.barError.Location = new System.Drawing.Point(463, 16);
        this.barError.Name = "barError";
        this.barError.Size = new System.Drawing.Size(90, 26);
        this.barError.Text = "nToolbar1";
        // 
        // pageCommandOne
        // 
        this.pageCommandOne.Properties.Text = "Options";
        // 
        // ErrFunction
        // 
        this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
        this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        this.Controls.Add(this.barError);
        this.Controls.Add(this.cmbList);
        this.Controls.Add(this.lblTitle);
        this.Controls.Add(this.lblFnDate);
        this.Controls.Add(this.lblError);
        this.Controls.Add(this.dgvErrFns);
        this.Name = "ErrFunction";
        this.Size = new System.Drawing.Size(607, 264);
        this.Load += new System.EventHandler(this.ErrFunction_Load);
        this.Resize += new System.EventHandler(this.ErrFunction_Resize);
        ((System.ComponentModel.ISupportInitialize)(this.dgvErrFns)).EndInit();
        this.ResumeLayout(false);
        this.PerformLayout();
    }
}
