/*
 * Shows the treatment records of the time series picked in cmbList in one of two views: a summary
 * table with one row per event, or a detail table with one row per time step. It also mirrors
 * selections between those tables and the main graph. Picking a series, item or data type runs
 * ReloadSelectedSeries. That method finds the series' TimeSeriesTreatment in its audit file,
 * stores it in currentTreatment, fills the grid of the checked view and calls RefreshChart to
 * redraw the range annotations. Row clicks push the matching data row to the graph's data source,
 * while SelectSeriesRow, SyncRowToTime and TrySelectFromChartPoint carry graph positions back to
 * grid rows. The suppressEvents flag is raised around selection changes made from code, so that
 * these handlers don't re-enter one another.
 */
using System;
using System.Data;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using System.Text;
using Nevron.UI.WinForm.Controls;
using PCSWMM;
using PCSWMM.Enums;

public class DataTreatment : UserControl
{
    /// <summary>
    /// Five summary column headers, localized on first use by GetColumnCaptions and set back to
    /// null by ResetStaticCaches; their order fixes the column layout that BuildSummaryTable
    /// builds.
    /// </summary>
    private static string[] columnCaptions;
    /// <summary>
    /// Registry value name under Graph/General that holds whether the summary view is chosen; the
    /// constructor reads the same name as a literal string.
    /// </summary>
    private const string DataTableFormatKey = "DataTable Format";
    internal const byte ViewSummaryMode = 1;
    internal const byte ViewDetailMode = 2;
    /// <summary>
    /// Localized names of data types B, C and Missing, each filled on the first call to its getter
    /// and then reused by the combo items, the summary table and UpdateTypeCounts.
    /// </summary>
    private static string typeBLabel;
    private static string typeCLabel;
    private static string missingLabel;
    private FormMain formMain;
    /// <summary>
    /// Raised while the control changes selections itself; OnSeriesListChanged, SelectSeriesRow and
    /// summaryGrid_SelectionChanged return early while it is set.
    /// </summary>
    private bool suppressEvents;
    private NCommand optionsPopupCommand;
    private NCommand pageCommandOne;
    private NCommand pageCommandTwo;
    private NCommand pageCommandThree;
    /// <summary>
    /// Checked means the detail view (detailGrid) is shown; pageCommandThree is its opposite and
    /// marks the summary view. The two click handlers keep exactly one of them checked.
    /// </summary>
    private NCommand editShapeCommand;
    private ScrollableDataGridView summaryGrid;
    private SeriesGridView detailGrid;
    private Color typeBColor;
    private Color typeCColor;
    /// <summary>
    /// Treatment found for the selected series by ReloadSelectedSeries or
    /// optionsPopupCommand_Click; null when the series has none, in which case both grids are
    /// hidden.
    /// </summary>
    private TimeSeriesTreatment currentTreatment;
    /// <summary>
    /// True between an Up or Down key press and its release in either grid; while it is set, the
    /// selection handlers repaint the grid so the moved highlight shows at once.
    /// </summary>
    private bool arrowKeyNavigation;
    private System.ComponentModel.IContainer components;
    private ItemGridControl cmbType;
    private StyledToolbar barCommand;
    private NCommand flagCommand;
    private Label lblTitle;
    private ItemGridControl cmbItem;
    private Label lblDataType;
    private Label lblItem;
    private ItemGridControl cmbList;
    private Label lblError;

	/// <summary>
	/// Builds the first-row layout: cmbList after lblTitle, then lblItem and cmbItem, then cmbType.
	/// lblDataType starts away from that row and is placed next to cmbType by
	/// DataTreatment_SizeChanged. Every text set here is replaced by RefreshLabels.
	/// </summary>
	private void InitializeComponent()
	{
        this.cmbType = new ItemGridControl();
        this.barCommand = new StyledToolbar();
        this.flagCommand = new NCommand();
        this.lblTitle = new Label();
        this.cmbItem = new ItemGridControl();
        this.lblDataType = new Label();
        this.lblItem = new Label();
        this.cmbList = new ItemGridControl();
        this.lblError = new Label();
        this.SuspendLayout();
        this.flagCommand.Properties.Style = CommandStyle.Text;
        this.flagCommand.Properties.Text = "Options";
        this.barCommand.Commands.AddRange(new NCommand[] { this.flagCommand });
        this.barCommand.Dock = DockStyle.Right;
        this.barCommand.HasGripper = false;
        this.barCommand.Location = new Point(873, 0);
        this.barCommand.Name = "barCommand";
        this.barCommand.Size = new Size(57, 26);
        this.barCommand.Text = "nToolbar1";
        this.cmbType.Caption(null);
        this.cmbType.PopupWidth(152);
        this.cmbType.IsActive(true);
        this.cmbType.Location = new Point(607, 2);
        this.cmbType.Name = "cmbType";
        this.cmbType.Size = new Size(152, 21);
        this.cmbType.TabIndex = 34;
        this.lblTitle.AutoSize = true;
        this.lblTitle.BackColor = Color.Transparent;
        this.lblTitle.Location = new Point(5, 5);
        this.lblTitle.Name = "lblTitle";
        this.lblTitle.Size = new Size(94, 13);
        this.lblTitle.TabIndex = 32;
        this.lblTitle.Text = "Event summary for";
        this.cmbItem.Caption(null);
        this.cmbItem.PopupWidth(152);
        this.cmbItem.IsActive(true);
        this.cmbItem.Location = new Point(413, 2);
        this.cmbItem.Name = "cmbItem";
        this.cmbItem.Size = new Size(152, 21);
        this.cmbItem.TabIndex = 39;
        this.lblDataType.AutoSize = true;
        this.lblDataType.BackColor = Color.Transparent;
        this.lblDataType.Location = new Point(310, 180);
        this.lblDataType.Name = "lblDataType";
        this.lblDataType.Size = new Size(51, 13);
        this.lblDataType.TabIndex = 41;
        this.lblDataType.Text = "Error msg";
        this.lblItem.AutoSize = true;
        this.lblItem.BackColor = Color.Transparent;
        this.lblItem.Location = new Point(377, 5);
        this.lblItem.Name = "lblItem";
        this.lblItem.Size = new Size(30, 13);
        this.lblItem.TabIndex = 43;
        this.lblItem.Text = "Item:";
        this.cmbList.Caption(null);
        this.cmbList.PopupWidth(288);
        this.cmbList.IsActive(true);
        this.cmbList.Location = new Point(105, 2);
        this.cmbList.Name = "cmbList";
        this.cmbList.Size = new Size(288, 21);
        this.cmbList.TabIndex = 46;
        this.lblError.AutoSize = true;
        this.lblError.BackColor = Color.Transparent;
        this.lblError.Location = new Point(29, 68);
        this.lblError.Name = "lblError";
        this.lblError.Size = new Size(51, 13);
        this.lblError.TabIndex = 48;
        this.lblError.Text = "Error msg";
        this.AutoScaleDimensions = new SizeF(6f, 13f);
        this.AutoScaleMode = AutoScaleMode.Font;
        this.Controls.Add(this.lblError);
        this.Controls.Add(this.cmbList);
        this.Controls.Add(this.lblItem);
        this.Controls.Add(this.lblDataType);
        this.Controls.Add(this.cmbItem);
        this.Controls.Add(this.cmbType);
        this.Controls.Add(this.barCommand);
        this.Controls.Add(this.lblTitle);
        this.Name = "DataTreatment";
        this.Size = new Size(930, 372);
        this.ResumeLayout(false);
        this.PerformLayout();
	}

    /// <summary>
    /// Disposes the designer container when disposing is true, then lets UserControl release the
    /// rest.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        if (disposing && this.components != null)
        {
            this.components.Dispose();
        }

        base.Dispose(disposing);
    }

	/// <summary>
	/// Starts every lazily localized cache empty and empties FormDataTreatment's cache as well.
	/// </summary>
	static DataTreatment()
	{
		ResetStaticCaches();
	}

    /// <summary>
    /// Sets each localized cache to null so the next getter call reads Localizer2 again;
    /// FormDataTreatment.ResetCache is called in the same step.
    /// </summary>
    public static void ResetStaticCaches()
    {
        columnCaptions = null;
        typeBLabel = null;
        typeCLabel = null;
        missingLabel = null;
        FormDataTreatment.ResetCache();
    }

    /// <summary>
    /// Builds the caption array once and returns that same array on later calls, so every caller
    /// shares one instance of it.
    /// </summary>
    private static string[] GetColumnCaptions()
    {
        if (columnCaptions == null)
        {
            columnCaptions = new[] { Localizer2.GetLocalizedString("4563"), Localizer2.GetLocalizedString("909"), Localizer2.GetLocalizedString("4139"), Localizer2.GetLocalizedString("4564"), Localizer2.GetLocalizedString("4565") };
        }
        return columnCaptions;
    }

    /// <summary>
    /// Localized on first call and cached until ResetStaticCaches; GetTypeCLabel and
    /// GetMissingLabel below follow the same pattern.
    /// </summary>
    internal static string GetTypeBLabel()
    {
        if (typeBLabel == null)
        {
            typeBLabel = Localizer2.GetLocalizedString("4567"); 
        }
        return typeBLabel;
    }

    internal static string GetTypeCLabel()
    {
        if (typeCLabel == null)
        {
            typeCLabel = Localizer2.GetLocalizedString("4568"); 
        }
        return typeCLabel;
    }

    internal static string GetMissingLabel()
    {
        if (missingLabel == null)
        {
            missingLabel = Localizer2.GetLocalizedString("8414"); 
        }
        return missingLabel;
    }

    /// <summary>
    /// Reports whether the grid of the current view is visible, has rows and has a treatment
    /// loaded. The view is chosen by editShapeCommand, so the other grid is never consulted.
    /// </summary>
    internal bool HasActiveData()
    {
        if (editShapeCommand.Checked)
        {
            return detailGrid.Visible && detailGrid.Rows.Count > 0 && currentTreatment != null;
        }

        return summaryGrid.Visible && summaryGrid.Rows.Count > 0 && currentTreatment != null;
    }

	public DataTreatment()
	{
        // formMain is taken from AppContext first; RefreshLabels at the end reads its font, and
        // later handlers use its Graph.
        this.formMain = AppContext.MainForm; 
        this.InitializeComponent();

        // Summary table
        this.summaryGrid = new ScrollableDataGridView();
        // The summary grid is placed just below the first row of combos; its real size is set by
        // DataTreatment_SizeChanged.
        this.summaryGrid.Location = new System.Drawing.Point(8, this.cmbItem.Bounds.Bottom + 6);
        this.summaryGrid.Size = new Size(88, 88);
        this.summaryGrid.AllowUserToAddRows = false;
        this.summaryGrid.AllowUserToDeleteRows = false;
        this.summaryGrid.AllowUserToOrderColumns = false;
        this.summaryGrid.AllowUserToResizeRows = false;
        this.summaryGrid.RowHeadersVisible = false;
        this.summaryGrid.ReadOnly = true;
        this.Controls.Add(this.summaryGrid);

        // Detail table
        this.detailGrid = new SeriesGridView();
        AppHelpers.StyleGridWithHeader(this.detailGrid, 36);
        this.detailGrid.ReadOnly = true;
        this.detailGrid.ScrollBars = ScrollBars.Vertical;
        // Click, double click and selection change drive the graph; the key handlers only track
        // arrow navigation.
        this.detailGrid.CellClick += new DataGridViewCellEventHandler(this.detailGrid_CellClick);
        this.detailGrid.CellDoubleClick += new DataGridViewCellEventHandler(this.detailGrid_CellDoubleClick);
        this.detailGrid.SelectionChanged += new EventHandler(this.detailGrid_SelectionChanged);
        this.detailGrid.KeyDown += new KeyEventHandler(this.detailGrid_KeyDown);
        this.detailGrid.KeyUp += new KeyEventHandler(this.detailGrid_KeyUp);
        this.Controls.Add(this.detailGrid);

        this.SizeChanged += new EventHandler(this.DataTreatment_SizeChanged);
        Load += new EventHandler(this.DataTreatment_Load);

        // Configure the main command dropdown
        this.flagCommand.Properties.MenuOptions.Shadow = false;
        this.flagCommand.Properties.ShowArrowStyle = ShowArrowStyle.Never;
        this.flagCommand.Properties.DropDownBehavior = DropDownBehavior.WholeItem;
        this.flagCommand.Properties.Style = CommandStyle.Image;

        // Configure child commands
        this.optionsPopupCommand = new NCommand();
        this.optionsPopupCommand.Properties.Style = CommandStyle.Image;
        this.optionsPopupCommand.Click += new CommandEventHandler(this.optionsPopupCommand_Click);
        
        // Re-initialize commands in the main toolbar
        this.barCommand.Commands.Clear();
        this.barCommand.Commands.Add(this.flagCommand);

        this.pageCommandOne = new NCommand();
        this.pageCommandOne.Properties.Style = CommandStyle.Image;
        this.pageCommandOne.Click += new CommandEventHandler(this.pageCommandOne_Click);
        this.pageCommandTwo = new NCommand();
        this.pageCommandTwo.Properties.Style = CommandStyle.Image;
        this.pageCommandTwo.Click += new CommandEventHandler(this.pageCommandTwo_Click);
        this.pageCommandThree = new NCommand();
        this.pageCommandThree.Properties.Style = CommandStyle.Image;
        // BeginGroup starts a new group in the drop-down, setting the two view choices apart from
        // the action commands above them.
        this.pageCommandThree.Properties.BeginGroup = true;
        this.editShapeCommand = new NCommand();
        this.editShapeCommand.Properties.Style = CommandStyle.Image;

        this.flagCommand.Commands.AddRange(new NCommand[] { this.optionsPopupCommand, this.pageCommandOne, this.pageCommandTwo, this.pageCommandThree, this.editShapeCommand });

        // Initialize view toggle commands
        this.pageCommandThree.Checked = AppHelpers.ReadRegistryBool("Graph", "General", "DataTable Format", true);
        this.editShapeCommand.Checked = !this.pageCommandThree.Checked;
        this.pageCommandThree.Click += new CommandEventHandler(this.pageCommandThree_Click);
        this.editShapeCommand.Click += new CommandEventHandler(this.editShapeCommand_Click);

        // Populate the treatment type combo box (cmbItem)
        ListItem e = new ListItem(TreatmentType.Global);
        e.SetText(Localizer2.GetLocalizedString("4575"));
        this.cmbItem.items.AddItem(e);
        
        int num = 0;
        while (num < FormDataTreatment.GetCheckLabels().Length)
        {
            e = new ListItem(FormDataTreatment.treatmentTypes[num]);
            e.SetText(FormDataTreatment.GetCheckLabels()[num]);
            this.cmbItem.items.AddItem(e);
            num++;
        }

        // If the title's right edge plus a 6-pixel gap passes cmbList's left edge, cmbList is
        // moved right while its right edge stays put. For example, title right 110 and cmbList at
        // X 105 with width 288 give X 116 and width 277.
        num = this.lblTitle.Bounds.Right + 6;
        if (num > this.cmbList.Location.X)
        {
            this.cmbList.Width = this.cmbList.Bounds.Right - num;
            this.cmbList.Location = new System.Drawing.Point(num, this.cmbList.Location.Y);
        }
        // Index 0 is selected before OnItemChanged is passed in, so this first selection doesn't
        // start a reload while no series is chosen.
        this.cmbItem.SelectedIndex(0);
        this.cmbItem.SelectedIndexChanged(new EventHandler(this.OnItemChanged));

        // Populate the data type combo box (cmbType)
        e = new ListItem(DataType.A);
        e.SetText(Localizer2.GetLocalizedString("2048"));
        this.cmbType.items.AddItem(e);

        e = new ListItem(DataType.B);
        e.SetText(DataTreatment.GetTypeBLabel());
        this.cmbType.items.AddItem(e);

        e = new ListItem(DataType.C);
        e.SetText(DataTreatment.GetTypeCLabel());
        this.cmbType.items.AddItem(e);

        e = new ListItem(DataType.Missing);
        e.SetText(DataTreatment.GetMissingLabel());
        this.cmbType.items.AddItem(e);

        this.cmbType.SelectedIndex(0);
        this.cmbType.SelectedIndexChanged(new EventHandler(this.OnTypeChanged));

        // Set up event handlers for the summary table and time series list
        this.summaryGrid.CellMouseDoubleClick += new DataGridViewCellMouseEventHandler(this.summaryGrid_CellMouseDoubleClick);
        this.summaryGrid.SelectionChanged += new EventHandler(this.summaryGrid_SelectionChanged);
        this.summaryGrid.KeyDown += new KeyEventHandler(this.summaryGrid_KeyDown);
        this.summaryGrid.KeyUp += new KeyEventHandler(this.summaryGrid_KeyUp);
        // OnSeriesListChanged can end in ReloadSelectedSeries, which uses both grids, so it is
        // attached only once both exist.
        this.cmbList.SelectedIndexChanged(new EventHandler(this.OnSeriesListChanged));

        // Final UI setup
        this.RefreshLabels();
        HelpButton.AddToToolbar(this.barCommand, 15);
        ObjFunction.ConfigureOptionsCommand(this.flagCommand);
    }

    /// <summary>
    /// Rewrites every localized text, then repeats the label-driven layout, since new texts can be
    /// wider. A combo that would overlap its label is shifted to start 6 pixels after the label's
    /// right edge, while its own right edge stays where it was.
    /// </summary>
    internal void RefreshLabels()
    {
        this.optionsPopupCommand.Properties.Text = Localizer2.GetLocalizedString("6799") + "...";
        this.pageCommandOne.Properties.Text = Localizer2.GetLocalizedString("243");
        this.pageCommandTwo.Properties.Text = Localizer2.GetLocalizedString("8492");
        this.pageCommandThree.Properties.Text = Localizer2.GetLocalizedString("4572");
        this.editShapeCommand.Properties.Text = Localizer2.GetLocalizedString("4573");
        this.lblTitle.Text = Localizer2.GetLocalizedString("4574");
        this.lblItem.Text = Localizer2.GetLocalizedString("4571");

        int x = this.lblTitle.Bounds.Right + 6;
        if (x > this.cmbList.Location.X)
        {
            this.cmbList.Width = this.cmbList.Bounds.Right - x;
            this.cmbList.Location = new System.Drawing.Point(x, this.cmbList.Location.Y);
        }

        // The same shift is applied to cmbItem against lblItem.
        x = this.lblItem.Bounds.Right + 6;
        if (x > this.cmbItem.Location.X)
        {
            this.cmbItem.Width = this.cmbItem.Bounds.Right - x;
            this.cmbItem.Location = new System.Drawing.Point(x, this.cmbItem.Location.Y);
        }

        this.flagCommand.Properties.Text = Localizer2.GetLocalizedString("215");
        // The tooltip is the command text in bold, two line breaks, then a localized sentence
        // formatted with another localized string.
        this.flagCommand.Properties.TooltipText = string.Format("<b>{0}</b><br/><br/>", this.flagCommand.Properties.Text) + string.Format(Localizer2.GetLocalizedString("9612"), Localizer2.GetLocalizedString("5121"));
        this.lblError.Text = Localizer2.GetLocalizedString("4570");

        // Item 0 of each combo is relabeled only when items exist. This drops the counts that
        // UpdateTypeCounts appended to cmbType until the next summary load adds them back.
        if (this.cmbItem.items.method_2() > 0)
        {
            this.cmbItem.items.method_10(0).SetText(Localizer2.GetLocalizedString("4575"));
        }
        if (this.cmbType.items.method_2() > 0)
        {
            this.cmbType.items.method_10(0).SetText(Localizer2.GetLocalizedString("2048"));
        }
        this.lblDataType.Text = Localizer2.GetLocalizedString("1158") + AppConstants.ColonSeparator();

        // Detaching the detail grid's series makes the next ShowDetailView bind currentTreatment
        // anew.
        this.detailGrid.SetSeries(null);

        // Treatment labels are rewritten only when cmbItem holds more items than there are check
        // labels, that is the Global entry plus the check-label entries; item i+1 takes label i.
        if (this.cmbItem.items.method_2() > FormDataTreatment.GetCheckLabels().Length)
        {
            for (int i = 0; i < FormDataTreatment.GetCheckLabels().Length; i++)
            {
                this.cmbItem.items.method_10(i + 1).SetText(FormDataTreatment.GetCheckLabels()[i]);
            }
            this.cmbItem.ClearRows();
        }

        // Relabeling by position needs the B and C entries at indices 1 and 2 to exist.
        if (this.cmbType.items.method_2() > 2)
        {
            this.cmbType.items.method_10(1).SetText(DataTreatment.GetTypeBLabel());
            this.cmbType.items.method_10(2).SetText(DataTreatment.GetTypeCLabel());
            this.cmbType.ClearRows();
        }

        if (this.formMain != null)
        {
            this.flagCommand.Properties.MenuOptions.Font = this.formMain.Font;
        }
    }
    
    /// <summary>
    /// Builds a tab-separated text report for the current treatment and puts it on the clipboard.
    /// The report holds a heading and the current time; the series file, ID, type, units, first and
    /// last time stamps and step count; the treatment settings under localized headings; and
    /// finally the table of whichever view is checked.
    /// </summary>
    internal void CopyDataToClipboard()
    {
        const char tab = '\t';
        StringBuilder stringBuilder = new StringBuilder();

        try
        {
            // With no treatment loaded, nothing is copied and the clipboard keeps its contents.
            if (this.currentTreatment == null)
            {
                return;
            }

            var timeSeriesType = this.currentTreatment.TimeSeries;
            var fileType = timeSeriesType.Fn.TSFile;
            string dataUnit;

            // Units become a parenthesised suffix on the value labels below, so units "mm" give
            // "(mm)". Without units the suffix is empty and only the space before it remains.
            if (string.IsNullOrEmpty(timeSeriesType.Fn.DataUnits))
            {
                dataUnit = string.Empty;
            }
            else
            {
                dataUnit = string.Format("({0})", (object)timeSeriesType.Fn.DataUnits);
            }

            stringBuilder.AppendLine(Localizer2.GetLocalizedString("8375"));
            stringBuilder.AppendLine();
            stringBuilder.AppendLine(Localizer2.GetLocalizedString("5111") + tab + DateTime.Now.ToString());
            stringBuilder.AppendLine();
            stringBuilder.AppendLine(Localizer2.GetLocalizedString("5112"));
            stringBuilder.AppendLine(Localizer2.GetLocalizedString("509") + tab + fileType.FilePath);

            stringBuilder.AppendLine(Localizer2.GetLocalizedString("4982") + tab + timeSeriesType.ID);
            stringBuilder.AppendLine(Localizer2.GetLocalizedString("4043") + tab + timeSeriesType.Fn.Type);
            stringBuilder.AppendLine(Localizer2.GetLocalizedString("3191") + tab + timeSeriesType.Fn.DataUnits);

            // The first and last time stamps need a non-empty Time array. An empty one makes
            // Time[0] throw, which the catch turns into an error dialog with nothing copied.
            int lastIndex = timeSeriesType.Time.Length - 1;

            stringBuilder.AppendLine(Localizer2.GetLocalizedString("1430") + tab + timeSeriesType.Time[0].ToString());
            stringBuilder.AppendLine(Localizer2.GetLocalizedString("1431") + tab + timeSeriesType.Time[lastIndex].ToString());

            stringBuilder.AppendLine(Localizer2.GetLocalizedString("3577") + tab + timeSeriesType.Time.Length.ToString());
            stringBuilder.AppendLine();
            stringBuilder.AppendLine(Localizer2.GetLocalizedString("6553"));

            stringBuilder.AppendLine(Localizer2.GetLocalizedString("4812"));
            stringBuilder.AppendLine(Localizer2.GetLocalizedString("5113") + tab + this.currentTreatment.Settings.label);
            stringBuilder.AppendLine(Localizer2.GetLocalizedString("4815") + tab + this.currentTreatment.Settings.index);

            stringBuilder.AppendLine(Localizer2.GetLocalizedString("4813"));
            stringBuilder.AppendLine(Localizer2.GetLocalizedString("4732") + " " + dataUnit + tab + this.currentTreatment.Settings.endValue);
            stringBuilder.AppendLine(Localizer2.GetLocalizedString("4733") + " " + dataUnit + tab + this.currentTreatment.Settings.stepValue);

            stringBuilder.AppendLine(Localizer2.GetLocalizedString("4814"));
            stringBuilder.AppendLine(Localizer2.GetLocalizedString("4732") + " " + dataUnit + tab + this.currentTreatment.Settings.minValue);
            stringBuilder.AppendLine(Localizer2.GetLocalizedString("4733") + " " + dataUnit + tab + this.currentTreatment.Settings.maxValue);

            stringBuilder.AppendLine(Localizer2.GetLocalizedString("4816"));
            stringBuilder.AppendLine(Localizer2.GetLocalizedString("4824") + tab + this.currentTreatment.Settings.defaultValue);

            stringBuilder.AppendLine(Localizer2.GetLocalizedString("4817"));

            // The series line gets the referenced series' file path only when the settings name a
            // series; otherwise the heading stands alone.
            string str = Localizer2.GetLocalizedString("6092");
            if (this.currentTreatment.Settings.seriesType != null)
            {
                str += tab + this.currentTreatment.Settings.seriesType.Fn.TSFile.FilePath;
            }

            stringBuilder.AppendLine(str);
            stringBuilder.AppendLine(Localizer2.GetLocalizedString("4826") + tab + this.currentTreatment.Settings.baseValue);
            stringBuilder.AppendLine();

            // The table appended follows the checked view, the same rule HasActiveData uses.
            if (this.editShapeCommand.Checked)
            {
                this.AppendDetailTable(stringBuilder);
            }
            else
            {
                this.AppendSummaryTable(stringBuilder);
            }

            // The clipboard is written only after the whole report is built, so an exception in
            // any earlier step leaves it untouched.
            Clipboard.SetText(stringBuilder.ToString());
        }
        catch (Exception exception)
        {
            AppHelpers.ShowErrorDialog(exception, null);
        }
    }

    /// <summary>
    /// Writes one header line and one line per detail row, joining with tabs the header texts and
    /// cell values of visible columns only. The columns hidden by ShowDetailView's item filter are
    /// therefore left out, and null cells become empty strings.
    /// </summary>
    private void AppendDetailTable(StringBuilder builder)
    {
        int columnIndex = 0;
        string value = null;
        // columnIndex is 0 only for the first column, whose text starts the line; every later
        // visible column is appended after a tab.
        for (int i = 0; i < this.detailGrid.Columns.Count; i++)
        {
            if (this.detailGrid.Columns[i].Visible)
            {
                if (columnIndex == 0)
                {
                    value = this.detailGrid.Columns[i].HeaderText;
                }
                else
                {
                    value = value + "\t" + this.detailGrid.Columns[i].HeaderText;
                }
            }
            columnIndex++;
        }
        builder.AppendLine(value);

        for (int i = 0; i < this.detailGrid.Rows.Count; i++)
        {
            columnIndex = 0;
            for (int j = 0; j < this.detailGrid.Columns.Count; j++)
            {
                if (this.detailGrid.Columns[j].Visible)
                {
                    string rowValue;

                    if (this.detailGrid.Rows[i].Cells[j].Value == null)
                    {
                        rowValue = string.Empty;
                    }
                    else
                    {
                        rowValue = this.detailGrid.Rows[i].Cells[j].Value.ToString();
                    }

                    if (columnIndex == 0)
                    {
                        value = rowValue;
                    }
                    else
                    {
                        value = value + "\t" + rowValue;
                    }
                }
                columnIndex++;
            }
            builder.AppendLine(value);
        }
    }

    /// <summary>
    /// Writes a title line naming the item filter and, when a type other than A is picked, the type
    /// filter. The header and rows of every summary column follow, separated by tabs; unlike the
    /// detail table, no visibility check is made.
    /// </summary>
    private void AppendSummaryTable(StringBuilder builder)
    {
        int columnIndex = 0;
        string value;
        string str;

        // Chinese text is joined without spaces; other languages put one space between the title
        // parts.
        if (Localizer2.GetLanguage() == Localizer2.Languages.Chinese)
        {
            str = string.Empty;
        }
        else
        {
            str = " ";
        }

        // The localized word is lower-cased so that it reads as part of the sentence after the
        // item name.
        value = this.cmbItem.Text + str + Localizer2.GetLocalizedString("1054").ToLower();
        if (this.cmbType.SelectedIndex() > 0)
        {
            value = value + str + string.Format(Localizer2.GetLocalizedString("5114"), this.cmbType.Text);
        }
        builder.AppendLine(value);

        columnIndex = 0;
        for (int i = 0; i < this.summaryGrid.Columns.Count; i++)
        {
            if (columnIndex == 0)
            {
                value = this.summaryGrid.Columns[i].HeaderText;
            }
            else
            {
                value = value + "\t" + this.summaryGrid.Columns[i].HeaderText;
            }
            columnIndex++;
        }
        builder.AppendLine(value);

        // Column 0 holds the event object itself, so the first field is whatever its ToString
        // returns.
        for (int i = 0; i < this.summaryGrid.Rows.Count; i++)
        {
            columnIndex = 0;
            for (int j = 0; j < this.summaryGrid.Columns.Count; j++)
            {
                if (this.summaryGrid.Rows[i].Cells[j].Value == null)
                {
                    str = string.Empty;
                }
                else
                {
                    str = this.summaryGrid.Rows[i].Cells[j].Value.ToString();
                }

                if (columnIndex == 0)
                {
                    value = str;
                }
                else
                {
                    value = value + "\t" + str;
                }
                columnIndex++;
            }
            builder.AppendLine(value);
        }
    }
	
    /// <summary>
    /// For one selected row, selects the matching series point on the graph, then zooms the graph
    /// to that time index and redraws the annotations through RefreshChart. suppressEvents brackets
    /// SelectGraphPoint, so any SelectSeriesRow call made during it returns at once instead of
    /// moving the grid selection.
    /// </summary>
    private void detailGrid_CellDoubleClick(object sender, DataGridViewCellEventArgs e)
    {
        if (this.detailGrid.HasSingleSelectedRow())
        {
            // ToSeriesIndex turns the grid row into a time index of the full series; a negative
            // result leaves the graph alone.
            int seriesIndex = this.ToSeriesIndex(this.detailGrid.SelectedRows[0].Index);
            if (seriesIndex < 0)
            {
                return;
            }
            this.suppressEvents = true;
            this.SelectGraphPoint(seriesIndex);
            this.suppressEvents = false;
            
            // The zoom needs the series object itself, taken from cmbList; with no series
            // selected, only the point selection happens.
            if (this.cmbList.SelectedIndex() >= 0)
            {
                TimeSeriesType timeSeriesType = (TimeSeriesType)this.cmbList.items.method_10(this.cmbList.SelectedIndex()).Value;
                this.formMain.Graph.ZoomToTimeIndex(timeSeriesType, seriesIndex);
                this.RefreshChart(null);
            }
        }
    }

    /// <summary>
    /// Makes the same point selection as the double click, then redraws the graph's selection
    /// annotation from its data source, without zooming. ShowDetailView calls this with null
    /// arguments to sync the graph after binding.
    /// </summary>
    private void detailGrid_CellClick(object sender, DataGridViewCellEventArgs e)
    {
        if (this.detailGrid.HasSingleSelectedRow())
        {
            int seriesIndex = this.ToSeriesIndex(this.detailGrid.SelectedRows[0].Index);
            if (seriesIndex < 0)
            {
                return;
            }
            this.suppressEvents = true;
            this.SelectGraphPoint(seriesIndex);
            this.formMain.Graph.UpdateSelectionAnnotation(this.formMain.Graph.GetDataSource(), false);
            this.formMain.Graph.Refresh();
            this.suppressEvents = false;
        }
    }

    /// <summary>
    /// Ignored while the grid reports that it is updating. Otherwise it acts only when the mouse is
    /// over the grid or the grid has focus, so selections set from code while the user works
    /// elsewhere aren't passed back to the graph.
    /// </summary>
    private void detailGrid_SelectionChanged(object sender, EventArgs e)
    {
        if (this.detailGrid.GetUpdating())
        {
            return;
        }

        Point mousePosition = Control.MousePosition;
        mousePosition = this.detailGrid.PointToClient(mousePosition);

        if (this.detailGrid.Bounds.Contains(mousePosition) || this.detailGrid.Focused)
        {
            this.formMain.Graph.UpdateSelectionAnnotation(this.detailGrid, true);
            // Only a single selected row is pushed to the data source; with several rows selected,
            // the annotation above is still updated but no data row is selected.
            if (this.detailGrid.HasSingleSelectedRow())
            {
                int index = this.ToSeriesIndex(this.detailGrid.SelectedRows[0].Index);
                this.formMain.Graph.GetDataSource().SelectRow(index);
                if (this.arrowKeyNavigation)
                {
                    this.detailGrid.Refresh();
                }
            }
        }
    }

    private void detailGrid_KeyUp(object sender, KeyEventArgs e)
    {
        this.arrowKeyNavigation = false;
    }

    /// <summary>
    /// Only Up and Down start arrow navigation, and any key release in KeyUp ends it.
    /// </summary>
    private void detailGrid_KeyDown(object sender, KeyEventArgs e)
    {
        if (e.KeyCode == Keys.Up || e.KeyCode == Keys.Down)
        {
            this.arrowKeyNavigation = true;
        }
    }

    private void summaryGrid_KeyUp(object sender, KeyEventArgs e)
    {
        this.arrowKeyNavigation = false;
    }

    /// <summary>
    /// The summary grid shares the arrowKeyNavigation flag with the detail grid's handlers.
    /// </summary>
    private void summaryGrid_KeyDown(object sender, KeyEventArgs e)
    {
        if (e.KeyCode == Keys.Up || e.KeyCode == Keys.Down)
        {
            this.arrowKeyNavigation = true;
        }
    }

    /// <summary>
    /// Maps a detail grid row to a time index of the whole series. With a type filter (cmbType
    /// index above 0) and a selected group, row r is looked up in Primary for type B or Secondary
    /// for type C. For example, if Primary holds 10, 25, 40, row 1 maps to 25. For type A or
    /// Missing, with no group, or when the lookup is negative, the row index is returned unchanged.
    /// </summary>
    private int ToSeriesIndex(int index)
    {
        if (this.cmbType.SelectedIndex() > 0 && this.currentTreatment != null && this.currentTreatment.get_SelectedGroup() != null)
        {
            int seriesIndex = -1;

            DataType dataType = this.currentTreatment.get_CurrentDataType();

            if (dataType == DataType.B)
            {
                seriesIndex = this.currentTreatment.get_SelectedGroup().Primary[index];
            }
            else if (dataType == DataType.C)
            {
                seriesIndex = this.currentTreatment.get_SelectedGroup().Secondary[index];
            }

            if (seriesIndex >= 0)
            {
                index = seriesIndex;
            }
        }
        return index;
    }

    /// <summary>
    /// Selects the data-source row for a time index on the graph; does nothing while no treatment
    /// is loaded.
    /// </summary>
    private void SelectGraphPoint(int index)
    {
        if (this.currentTreatment == null)
        {
            return;
        }
        this.formMain.Graph.GetDataSource().SelectRow(index);
    }

    /// <summary>
    /// Sends the events of all selected summary rows to the graph's events manager after telling
    /// the user how many there are. Each row's column 0 holds the StormEvent bound by
    /// BuildSummaryTable, and each one goes through Clone2 before being collected. If no row yields
    /// an event, the command is disabled and nothing is added.
    /// </summary>
    private void pageCommandTwo_Click(object sender, CommandEventArgs e)
    {
        List<DisaggregationEngine.StormEvent> events = new List<DisaggregationEngine.StormEvent>();
        DataGridViewSelectedRowCollection selectedRows = this.summaryGrid.SelectedRows;

        try
        {
            if (selectedRows == null)
            {
                return;
            }

            for (int index = 0; index < selectedRows.Count; index++)
            {
                if (selectedRows[index].Cells[0].Value != null)
                {
                    var dataPoint = (DisaggregationEngine.StormEvent)selectedRows[index].Cells[0].Value;
                    dataPoint = dataPoint.Clone2();
                    events.Add(dataPoint);
                }
            }

            if (events.Count == 0)
            {
                this.pageCommandTwo.Enabled = false;
                return;
            }

            string message = string.Format(Localizer2.GetLocalizedString("5115"), events.Count);
            FormMessage.ShowTextWithCaptionAndIcon(message, this.pageCommandTwo.Properties.Text, MessageBoxIcon.Asterisk);

            this.formMain.Graph.EventsManager.AddEvents(events);
        }
        catch (Exception exception)
        {
            AppHelpers.ShowErrorDialog(exception, null);
        }
    }

    /// <summary>
    /// Resets the treatment of the selected series when it has records, then empties the detail
    /// grid, reloads the view and updates the graph's node images. A series without a treatment, or
    /// with zero records, is left alone.
    /// </summary>
    private void pageCommandOne_Click(object sender, CommandEventArgs e)
    {
        try
        {
            if (this.cmbList.SelectedIndex() >= 0 && this.cmbList.SelectedIndex() < this.cmbList.items.method_2())
            {
                TimeSeriesType timeSeries = (TimeSeriesType)this.cmbList.items.method_10(this.cmbList.SelectedIndex()).Value;

                if (timeSeries != null && timeSeries.Fn != null && timeSeries.Fn.TSFile != null)
                {
                    TimeSeriesTreatment timeSeriesAudit = timeSeries.Fn.TSFile.AuditFile.FindLocation(timeSeries);

                    if (timeSeriesAudit != null && timeSeriesAudit.Records.Count > 0)
                    {
                        timeSeriesAudit.Reset();
                        this.detailGrid.SetSeries(null);
                        this.ReloadSelectedSeries();
                        this.formMain.Graph.UpdateNodeImages();
                    }
                }

                return;
            }
        }
        catch (Exception exception)
        {
            AppHelpers.ShowErrorDialog(exception, null);
        }
    }

    /// <summary>
    /// Switches to the detail view, stores the choice (pageCommandThree now false) under
    /// DataTableFormatKey and reloads, so ShowDetailView builds the grid.
    /// </summary>
    private void editShapeCommand_Click(object sender, CommandEventArgs e)
    {
        this.editShapeCommand.Checked = true;
        this.pageCommandThree.Checked = false;

        AppHelpers.WriteRegistryObject("Graph", "General", DataTreatment.DataTableFormatKey, this.pageCommandThree.Checked);

        this.ReloadSelectedSeries();
    }

    /// <summary>
    /// Switches to the summary view and stores true under DataTableFormatKey before reloading, so
    /// the choice is read back at the next construction.
    /// </summary>
    private void pageCommandThree_Click(object sender, CommandEventArgs e)
    {
        this.editShapeCommand.Checked = false;
        this.pageCommandThree.Checked = true;

        AppHelpers.WriteRegistryObject("Graph", "General", DataTreatment.DataTableFormatKey, this.pageCommandThree.Checked);
        this.ReloadSelectedSeries();
    }
		
    /// <summary>
    /// Handles a new pick in cmbList. It first tries to find the matching node in the graph's file
    /// tree; if one is found it is selected through Graph.SelectNode and no reload happens here,
    /// otherwise the series is reloaded directly. With no selected item, a null series is passed to
    /// the lookup.
    /// </summary>
    private void OnSeriesListChanged(object sender, EventArgs e)
    {
        TimeSeriesType timeSeries = null;
        try
        {
            if (this.formMain != null && this.formMain.Graph != null)
            {
                // Changes made under suppressEvents, as in SetSeriesItems and SyncSeriesFromGraph,
                // end here.
                if (this.suppressEvents)
                {
                    return;
                }

                if (this.cmbList.SelectedIndex() >= 0)
                {
                    timeSeries = (TimeSeriesType)this.cmbList.items.method_10(this.cmbList.SelectedIndex()).Value;
                }

                TreeNode node;

                if (this.formMain.Graph.TrySelectTimeSeriesNode(this.formMain.Graph.fileTree, timeSeries, true, out node))
                {
                    this.formMain.Graph.SelectNode(node, true);
                }
                else
                {
                    this.ReloadSelectedSeries();
                }

                return;
            }
        }
        catch (Exception exception)
        {
            AppHelpers.ShowErrorDialog(exception, null);
        }
    }

    /// <summary>
    /// Replaces cmbList's items with seriesItems and reselects the entry whose text equals the
    /// previously shown text, so the same series stays picked across a refill. suppressEvents stays
    /// raised until finally, so selection events raised by clearing or reselecting return early.
    /// When the graph context is null, its list_0 is empty or seriesItems is null, the list is left
    /// empty.
    /// </summary>
    public void SetSeriesItems(List<ListItem> seriesItems)
    {
        try
        {
            this.suppressEvents = true;

            int i;
            string currentText = this.cmbList.Text;

            this.cmbList.items.Clear();

            if (this.formMain.GetContext() != null && this.formMain.GetContext().list_0.Count != 0 && seriesItems != null)
            {
                this.cmbList.items.AddItems(seriesItems.ToArray());

                // The first entry with equal text wins, so duplicate texts resolve to the earliest
                // one; without a match, SelectedIndex isn't set here.
                if (!string.IsNullOrEmpty(currentText))
                {
                    for (i = 0; i < this.cmbList.items.method_2(); i++)
                    {
                        if (this.cmbList.items.method_10(i).GetText() == currentText)
                        {
                            this.cmbList.SelectedIndex(i);
                            break;
                        }
                    }
                }

                this.cmbList.Refresh();
            }
        }
        catch (Exception exception)
        {
            AppHelpers.ShowErrorDialog(exception, null);
        }
        finally
        {
            this.suppressEvents = false;
        }
    }

    /// <summary>
    /// Makes cmbList follow the node selected in the graph's file tree. Only a level-3 node's Tag
    /// is read as a TimeSeriesType, and the item holding that same object is selected. If no item
    /// holds it, one from CreateMainTitleItem is appended and selected, or the selection is cleared
    /// when none is created. The view reloads only while this control is visible, and exceptions go
    /// to the console rather than a dialog.
    /// </summary>
    public void SyncSeriesFromGraph()
    {
        try
        {
            if (this.formMain != null && this.formMain.Graph != null)
            {
                if (this.formMain.Graph.fileTree != null && this.formMain.Graph.fileTree.SelectedNode != null)
                {
                    int itemIndex;
                    TimeSeriesType timeSeriesType;
                    TreeNode selectedNode = this.formMain.Graph.fileTree.SelectedNode;

                    if (selectedNode.Level == 3)
                    {
                        timeSeriesType = (TimeSeriesType)selectedNode.Tag;
                        itemIndex = 0;
                        while (itemIndex < this.cmbList.items.method_2())
                        {
                            // Casting both sides to object makes this a reference comparison, so
                            // an equal but distinct series object doesn't match.
                            if ((object)(TimeSeriesType)this.cmbList.items.method_10(itemIndex).Value == (object)timeSeriesType)
                            {
                                break;
                            }
                            itemIndex++;
                        }

                        if (itemIndex < this.cmbList.items.method_2())
                        {
                            this.suppressEvents = true;
                            this.cmbList.SelectedIndex(itemIndex);
                            this.suppressEvents = false;
                        }
                        else
                        {
                            ListItem newItem = this.formMain.Graph.CreateMainTitleItem();
                            this.suppressEvents = true;

                            if (newItem != null)
                            {
                                this.cmbList.items.AddItem(newItem);
                                // The appended item is last, so its index is the item bound minus
                                // one.
                                this.cmbList.SelectedIndex(this.cmbList.items.method_2() - 1);
                            }
                            else
                            {
                                this.cmbList.SelectedIndex(-1);
                            }
                            this.suppressEvents = false;
                        }
                    }

                    if (this.Visible)
                    {
                        this.ReloadSelectedSeries();
                    }

                    return;
                }
                return;
            }
        }
        catch (Exception ex)
        {
            Console.Write(ex.ToString());
        }
    }

    /// <summary>
    /// Converts a chart pixel to graph coordinates and reads the X value as an OLE Automation date.
    /// In the detail view, the step found by BinarySearchIndex is selected through SelectSeriesRow.
    /// In the summary view, the first event whose range contains that time, ends included, is
    /// selected and scrolled into view. true is returned only when a summary row matched.
    /// </summary>
    internal bool TrySelectFromChartPoint(Point chartPoint)
    {
        int index, offset, subset;
        int pixelX = chartPoint.X;
        int pixelY = chartPoint.Y;

        subset = 0;
        double resX = 0;
        double resY = 0;
        // subset and both result values are passed by reference for ConvPixelToGraph to fill; only
        // resX is read afterwards.
        this.formMain.Graph.Graph.PeFunction.ConvPixelToGraph(ref subset, ref pixelX, ref pixelY, ref resX, ref resY, false, false, false);

        DateTime date = DateTime.FromOADate(resX);

        if (this.detailGrid.Visible)
        {
            if (this.currentTreatment != null && this.currentTreatment.TimeSeries != null && this.currentTreatment.TimeSeries.Time != null)
            {
                index = this.currentTreatment.TimeSeries.BinarySearchIndex(date, 0, this.currentTreatment.TimeSeries.Time.Length);
                this.SelectSeriesRow(index);
            }
            else
            {
                return false;
            }
        }
        else if (this.summaryGrid.Visible)
        {
            // The previous summary selection is cleared even when no event covers the time.
            this.summaryGrid.ClearSelection();

            for (index = 0; index < this.summaryGrid.Rows.Count; index++)
            {
                if (this.summaryGrid.Rows[index].Cells[0].Value != null)
                {
                    TimeRange range = (TimeRange)this.summaryGrid.Rows[index].Cells[0].Value;

                    if (range.StartTime <= date && date <= range.EndTime)
                    {
                        this.summaryGrid.Rows[index].Selected = true;
                        // Scrolls the same way as SelectSeriesRow: a row above the view becomes
                        // the first shown, and a row below it becomes the last shown.
                        offset = index - this.summaryGrid.FirstDisplayedScrollingRowIndex;

                        if (offset < 0)
                        {
                            this.summaryGrid.FirstDisplayedScrollingRowIndex = index;
                        }
                        else
                        {
                            offset -= this.summaryGrid.DisplayedRowCount(false);

                            if (offset >= 0)
                            {
                                offset = this.summaryGrid.FirstDisplayedScrollingRowIndex + offset + 1;
                                this.summaryGrid.FirstDisplayedScrollingRowIndex = offset;
                            }
                        }

                        return true;
                    }
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Selects the detail row for a time index of the full series, mirrors it to the graph's data
    /// source and scrolls it into view. It returns at once under suppressEvents, for a row outside
    /// the grid, or when that row is already the only selection, so repeated calls for the same
    /// point do nothing.
    /// </summary>
    internal void SelectSeriesRow(int rowIndex)
    {
        if (this.suppressEvents)
        {
            return;
        }

        int index = rowIndex;
        // ToRowIndex maps the series index to a grid row when a type filter hides other steps;
        // index keeps the series value for the graph call.
        rowIndex = this.ToRowIndex(index);

        if (rowIndex >= 0 && rowIndex < this.detailGrid.Rows.Count)
        {
            if (this.detailGrid.SelectedRows.Count == 1 && this.detailGrid.SelectedRows[0].Index == rowIndex)
            {
                return;
            }

            this.detailGrid.ClearSelection();
            this.detailGrid.Rows[rowIndex].Selected = true;
            this.formMain.Graph.GetDataSource().SelectRow(index);

            // With rows 10 to 29 shown (first 10, 20 displayed) and rowIndex 35, offset is 25,
            // then 5 after the count is subtracted. The first shown row becomes 16, making row 35
            // the last shown. A row below 10 becomes the first shown, and rows 10 to 29 need no
            // scroll.
            int offset = rowIndex - this.detailGrid.FirstDisplayedScrollingRowIndex;

            if (offset < 0)
            {
                this.detailGrid.FirstDisplayedScrollingRowIndex = rowIndex;
            }
            else
            {
                offset -= this.detailGrid.DisplayedRowCount(false);

                if (offset >= 0)
                {
                    offset = this.detailGrid.FirstDisplayedScrollingRowIndex + offset + 1;
                    this.detailGrid.FirstDisplayedScrollingRowIndex = offset;
                }
            }
        }
    }

    /// <summary>
    /// Goes the opposite way to ToSeriesIndex. Under a B or C filter with a selected group,
    /// OffsetOf on Primary or Secondary gives the row for a series index; a negative result or any
    /// other case returns the index unchanged.
    /// </summary>
    private int ToRowIndex(int index)
    {
        if (this.cmbType.SelectedIndex() > 0 && this.currentTreatment != null && this.currentTreatment.get_SelectedGroup() != null)
        {
            int rowIndex = -1;
            DataType dataType = this.currentTreatment.get_CurrentDataType();

            if (dataType == DataType.B)
            {
                rowIndex = this.currentTreatment.get_SelectedGroup().Primary.OffsetOf(index);
            }
            else if (dataType == DataType.C)
            {
                rowIndex = this.currentTreatment.get_SelectedGroup().Secondary.OffsetOf(index);
            }

            if (rowIndex >= 0)
            {
                index = rowIndex;
            }
        }
        return index;
    }

    /// <summary>
    /// Unselects the first selected summary row whose column-0 object's text equals name and stops
    /// there; rows that aren't selected are never matched.
    /// </summary>
    internal void DeselectEventByName(string name)
    {
        for (int i = 0; i < this.summaryGrid.Rows.Count; i++)
        {
            if (this.summaryGrid.Rows[i].Selected && this.summaryGrid.Rows[i].Cells[0].Value != null && this.summaryGrid.Rows[i].Cells[0].Value.ToString() == name)
            {
                this.summaryGrid.Rows[i].Selected = false;
                return;
            }
        }
    }

    /// <summary>
    /// pageCommandTwo is enabled whenever any summary row is selected. When exactly one row with an
    /// event is selected, the event's range is copied into the graph's gclass65_0, which is created
    /// on first use. The graph's data rows in that range are then selected, the range annotations
    /// are redrawn and focus returns to the grid. Exceptions end in an error dialog.
    /// </summary>
    private void summaryGrid_SelectionChanged(object sender, EventArgs e)
    {
        try
        {
            // Rebinding in ShowSummaryView raises selection changes under this flag, and they stop
            // here.
            if (this.suppressEvents)
            {
                return;
            }

            this.pageCommandTwo.Enabled = this.summaryGrid.HasSelectedRows();

            if (this.summaryGrid.HasSingleSelectedRow() && this.summaryGrid.SelectedRows[0].Cells[0].Value != null)
            {
                TimeRange chargeInterval = (TimeRange)this.summaryGrid.SelectedRows[0].Cells[0].Value;

                if (this.formMain.Graph.gclass65_0 == null)
                {
                    this.formMain.Graph.gclass65_0 = new TimeRange();
                }

                // CopyFrom fills the graph's own range object, so the grid's row value isn't
                // handed to the graph.
                this.formMain.Graph.gclass65_0.CopyFrom(chargeInterval);
                this.formMain.Graph.SelectRowsForRange(this.formMain.Graph.GetDataSource(), chargeInterval);

                // AddSelectionAnnotation sets index to the graph's selectionIndex, so the range
                // annotation below continues from the position RefreshChart stored there.
                int index = -1;
                this.AddSelectionAnnotation(ref index);

                GigaChart.AddRangeAnnotations(this.formMain.Graph.Graph, ref index, this.formMain.Graph.functionTypes.Count, this.formMain.Graph.gclass65_0, this.formMain.Graph.GetPrimaryColor(), true, true);

                if (this.formMain.Graph.ForceRedraw)
                {
                    this.formMain.Graph.DrawObjectiveTable(false, ref index);
                }

                this.formMain.Graph.Graph.Refresh();
                this.summaryGrid.Focus();

                // The repaint is needed only during arrow-key moves, when the highlight would
                // otherwise trail the selection.
                if (this.arrowKeyNavigation)
                {
                    this.summaryGrid.Refresh();
                }
            }
        }
        catch (Exception exception)
        {
            AppHelpers.ShowErrorDialog(exception, null);
        }
    }

    /// <summary>
    /// Sets annotationIndex to Graph.selectionIndex. When that is negative and the single selected
    /// row holds a StormEvent, it draws the event's range in the colour of its kind: warning colour
    /// for B, error colour for C, yellow for Missing. Type A events and plain TimeRange values draw
    /// nothing.
    /// </summary>
    private void AddSelectionAnnotation(ref int annotationIndex)
    {
        annotationIndex = this.formMain.Graph.selectionIndex;

        if (this.summaryGrid.HasSingleSelectedRow() && this.summaryGrid.SelectedRows[0].Cells[0].Value != null)
        {
            TimeRange chargeInterval = (TimeRange)this.summaryGrid.SelectedRows[0].Cells[0].Value;

            if (this.formMain.Graph.selectionIndex < 0 && chargeInterval is DisaggregationEngine.StormEvent)
            {
                DisaggregationEngine.StormEvent chargeEvent = (DisaggregationEngine.StormEvent)chargeInterval;
                DataType dataType = chargeEvent.DataKind;

                if (dataType == DataType.B)
                {
                    GigaChart.AddRangeAnnotations(this.formMain.Graph.Graph, ref annotationIndex, this.formMain.Graph.functionTypes.Count, chargeInterval, this.formMain.warningColor, true, false);
                    return;
                }

                if (dataType == DataType.C)
                {
                    GigaChart.AddRangeAnnotations(this.formMain.Graph.Graph, ref annotationIndex, this.formMain.Graph.functionTypes.Count, chargeInterval, this.formMain.errorColor, true, false);
                    return;
                }

                if (dataType == DataType.Missing)
                {
                    GigaChart.AddRangeAnnotations(this.formMain.Graph.Graph, ref annotationIndex, this.formMain.Graph.functionTypes.Count, chargeInterval, Color.Yellow, true, false);
                }
            }
        }
    }

    /// <summary>
    /// Zooms the chart to the double-clicked event with a margin of five times its length on each
    /// side, so the event fills one eleventh of the view; a 2-hour event gets 10 hours before and
    /// after, a 22-hour window. The range is also stored in gclass65_0, which RefreshChart draws,
    /// and the graph's command states are updated afterwards.
    /// </summary>
    private void summaryGrid_CellMouseDoubleClick(object sender, DataGridViewCellMouseEventArgs e)
    {
        try
        {
            if (this.summaryGrid.HasSingleSelectedRow() && this.summaryGrid.SelectedRows[0].Cells[0].Value != null)
            {
                TimeRange chargeInterval = (TimeRange)this.summaryGrid.SelectedRows[0].Cells[0].Value;

                if (this.formMain.Graph.gclass65_0 == null)
                {
                    this.formMain.Graph.gclass65_0 = new TimeRange();
                }

                this.formMain.Graph.gclass65_0.CopyFrom(chargeInterval);

                double minDateTime = chargeInterval.StartTime.ToOADate();
                double maxDateTime = chargeInterval.EndTime.ToOADate();
                // Margin is computed in OLE Automation days, the unit PeGrid.Zoom uses for MinX
                // and MaxX.
                double margin = (maxDateTime - minDateTime) * 5;

                minDateTime -= margin;
                maxDateTime += margin;

                this.formMain.Graph.Graph.PeGrid.Zoom.MinX = minDateTime;
                this.formMain.Graph.Graph.PeGrid.Zoom.MaxX = maxDateTime;
                this.formMain.Graph.Graph.PeGrid.Zoom.Mode = true;

                this.formMain.Graph.Graph.Refresh();
                this.RefreshChart(null);
                this.formMain.Graph.UpdateCommandStates();
            }
        }
        catch (Exception exception)
        {
            AppHelpers.ShowErrorDialog(exception, null);
        }
    }

    /// <summary>
    /// Empties the series list and unbinds the summary grid; currentTreatment and the detail grid
    /// are left as they are.
    /// </summary>
    internal void ClearEventData()
    {
        this.cmbList.items.Clear();
        this.summaryGrid.DataSource = null;
    }

    /// <summary>
    /// Only one grid is cleared; the summary grid is checked first.
    /// </summary>
    internal void ClearActiveSelection()
    {
        if (this.summaryGrid.Visible)
        {
            this.summaryGrid.ClearSelection();
        }
        else if (this.detailGrid.Visible)
        {
            this.detailGrid.ClearSelection();
        }
    }

    /// <summary>
    /// Applies the palette and grid styling once the control loads. The summary grid is switched to
    /// full-row selection here, which is what fills the SelectedRows collection that its handlers
    /// read.
    /// </summary>
    private void DataTreatment_Load(object sender, EventArgs e)
    {
        try
        {
            NUIManager.ApplyPalette(this);
            this.BackColor = NUIManager.Palette.Control;

            AppHelpers.ApplyGridStyle(this.summaryGrid, false, 23, true);

            var cellStyle = this.summaryGrid.DefaultCellStyle;
            // Empty summary cells show FormMain.localizedLabel6 instead of a blank.
            cellStyle.NullValue = FormMain.localizedLabel6;
            this.summaryGrid.DefaultCellStyle = cellStyle;
            this.summaryGrid.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
        }
        catch (Exception exception)
        {
            AppHelpers.ShowErrorDialog(exception, null);
        }
    }

    /// <summary>
    /// Lays out the filters and sizes both grids. requiredRight is where the row would end with
    /// cmbList, lblItem, cmbItem, lblDataType and cmbType placed in sequence with 6-pixel gaps. If
    /// that passes the toolbar's left edge, the filters move to a second row under cmbList;
    /// otherwise they return to the title row.
    /// </summary>
    private void DataTreatment_SizeChanged(object sender, EventArgs e)
    {
        int top;
        int requiredRight = this.cmbList.Bounds.Right + 6 + this.lblItem.Width + 6 + this.cmbItem.Width + 6 + this.lblDataType.Width + 6 + this.cmbType.Width + 6;

        if (requiredRight > this.barCommand.Location.X)
        {
            // Move the filters to a second row
            top = this.cmbList.Bounds.Bottom + 6;
            // The move happens only while the filters are still on the first row, so repeated
            // resizes don't shift them again.
            if (this.cmbItem.Location.Y < top)
            {
                this.cmbItem.Location = new Point(this.lblTitle.Location.X + this.lblItem.Width + 6, top);
                this.cmbType.Location = new Point(this.cmbItem.Bounds.Right + 6 + this.lblDataType.Width + 6, top);
                // Labels are centred against the combos: a combo height of 21 and a label height
                // of 13 move the labels 4 pixels down.
                top += (this.cmbType.Height - this.lblItem.Height) / 2;
                this.lblItem.Location = new Point(this.lblTitle.Location.X, top);
                this.lblDataType.Location = new Point(this.cmbItem.Bounds.Right + 6, top);
                this.summaryGrid.Location = new Point(this.summaryGrid.Location.X, this.cmbType.Bounds.Bottom + 6);
            }
        }
        else if (this.cmbItem.Location.Y > this.cmbList.Location.Y || this.lblItem.Location.X < this.cmbList.Bounds.Right)
        {
            // Put the filters back on the first row
            top = this.lblTitle.Location.Y;
            // Back on the title row, the combos sit half the height difference above the label
            // line; this branch runs when the filters are on a lower row or lblItem overlaps
            // cmbList.
            top -= (this.cmbType.Height - this.lblItem.Height) / 2;
            this.lblItem.Location = new Point(this.cmbList.Bounds.Right + 6, this.lblTitle.Location.Y);
            this.cmbItem.Location = new Point(this.lblItem.Bounds.Right + 6, top);
            this.lblDataType.Location = new Point(this.cmbItem.Bounds.Right + 6, this.lblTitle.Location.Y);
            this.cmbType.Location = new Point(this.lblDataType.Bounds.Right + 6, top);
            this.summaryGrid.Location = new Point(this.summaryGrid.Location.X, this.cmbType.Bounds.Bottom + 6);
        }

        // The detail grid takes the full width less 28 pixels and the height down to 6 pixels
        // above the bottom. The summary grid shares its top-left corner and height but is no wider
        // than GetSummaryWidth.
        int width = this.Width - 28;
        this.detailGrid.Location = this.summaryGrid.Location;
        this.detailGrid.Size = new Size(width, this.Height - 6 - this.summaryGrid.Location.Y);

        int summaryWidth = this.GetSummaryWidth();
        if (width > summaryWidth)
        {
            width = summaryWidth;
        }
        
        this.summaryGrid.Size = new Size(width, this.Height - 6 - this.summaryGrid.Location.Y);
    }

    /// <summary>
    /// Sums all column widths plus the scrollbar width, with 588 as a floor; for example, three
    /// columns of 100 and a 17-pixel bar give 317, which is raised to 588.
    /// </summary>
    private int GetSummaryWidth()
    {
        int width = this.summaryGrid.ScrollBarWidth;
        for (int i = 0; i < this.summaryGrid.Columns.Count; i++)
        {
            width += this.summaryGrid.Columns[i].Width;
        }
        if (width < 588)
        {
            width = 588;
        }
        return width;
    }

    /// <summary>
    /// A new item filter rebuilds the current view and returns focus to the summary grid.
    /// </summary>
    private void OnItemChanged(object sender, EventArgs e)
    {
        this.ReloadSelectedSeries();
        this.summaryGrid.Focus();
    }

    /// <summary>
    /// A new type filter does the same; UpdateTypeCounts keeps the per-type counts because they
    /// depend only on the item filter.
    /// </summary>
    private void OnTypeChanged(object sender, EventArgs e)
    {
        this.ReloadSelectedSeries();
        this.summaryGrid.Focus();
    }

    /// <summary>
    /// Redraws the graph's annotations. It resets Graph.selectionIndex, marks a GraphImageCache
    /// chart dirty and clears every annotation. When there are events, passed in or fetched with
    /// the current filters, it draws them by kind, stores where they ended in selectionIndex, adds
    /// the selected row's annotation and the range in gclass65_0, and refreshes. Without events,
    /// only the data-source selection annotation is redrawn.
    /// </summary>
    internal void RefreshChart(List<DisaggregationEngine.StormEvent> events)
    {
        Gigasoft.ProEssentials.Pesgo pesgo = this.formMain.Graph.Graph;
        int index = -1;
        int count = this.formMain.Graph.functionTypes.Count;

        this.formMain.Graph.selectionIndex = -1;
        GraphImageCache imageCache = pesgo as GraphImageCache;

        if (imageCache != null)
        {
            imageCache.ImageDirty = true;
        }

        GigaChart.ClearGraphAnnotations(pesgo);

        if (events == null && this.currentTreatment != null)
        {
            events = this.GetFilteredEvents(this.currentTreatment);
        }

        if (events != null && events.Count != 0)
        {
            // Per-event annotations are drawn only below 500 events; at 500 or more, only the
            // selection and the stored range are drawn. Kinds are added in the order B, Missing,
            // C, with the colours read from the main form on each call.
            if (events.Count < 500)
            {
                this.typeBColor = this.formMain.warningColor;
                this.typeCColor = this.formMain.errorColor;

                this.AddEventAnnotations(events, DataType.B, this.typeBColor, ref index);
                this.AddEventAnnotations(events, DataType.Missing, Color.Yellow, ref index);
                this.AddEventAnnotations(events, DataType.C, this.typeCColor, ref index);
            }

            // selectionIndex holds the position after the event annotations, which
            // AddSelectionAnnotation and summaryGrid_SelectionChanged start from.
            this.formMain.Graph.selectionIndex = index;
            this.AddSelectionAnnotation(ref index);

            GigaChart.AddRangeAnnotations(pesgo, ref index, count, this.formMain.Graph.gclass65_0, this.formMain.Graph.GetPrimaryColor(), true, true);

            // In the detail view, the data-source selection is drawn as well.
            if (this.editShapeCommand.Checked)
            {
                this.formMain.Graph.UpdateSelectionAnnotation(this.formMain.Graph.GetDataSource(), false);
            }

            pesgo.Refresh();
            return;
        }

        this.formMain.Graph.UpdateSelectionAnnotation(this.formMain.Graph.GetDataSource(), false);
        pesgo.Refresh();
    }

    /// <summary>
    /// Adds one range annotation per event of the given kind. When the chart is zoomed, an event
    /// wholly outside MinX to MaxX is skipped and any overlap keeps it; with a 10:00 to 14:00
    /// window, 09:00 to 10:30 is drawn and 14:30 to 15:00 is not. Unzoomed, every event of that
    /// kind is drawn.
    /// </summary>
    private void AddEventAnnotations(List<DisaggregationEngine.StormEvent> events, DataType dataType, Color color, ref int annotationIndex)
    {
        Gigasoft.ProEssentials.Pesgo graph = this.formMain.Graph.Graph;
        bool mode = graph.PeGrid.Zoom.Mode;
        int pesGraphIndex = this.formMain.Graph.functionTypes.Count;
        DateTime minDate;
        DateTime maxDate;

        minDate = maxDate = DateTime.Now;

        if (mode)
        {
            minDate = DateTime.FromOADate(graph.PeGrid.Zoom.MinX);
            maxDate = DateTime.FromOADate(graph.PeGrid.Zoom.MaxX);
        }

        for (int cntr = 0; cntr < events.Count; ++cntr)
        {
            if (!mode || !(events[cntr].StartTime > maxDate) && !(events[cntr].EndTime < minDate))
            {
                if (events[cntr].DataKind == dataType)
                {
                    GigaChart.AddRangeAnnotations(graph, ref annotationIndex, pesGraphIndex, events[cntr], color, true, false);
                }
            }
        }
    }

    /// <summary>
    /// Resolves the selected cmbList series to its treatment through the audit file and stores it
    /// in currentTreatment. Without a treatment, both grids hide and lblError names the series, or
    /// is empty when nothing is selected. With one, the filtered events feed either the detail view
    /// or, after recounting cmbType's totals, the summary view, and RefreshChart draws the same
    /// events.
    /// </summary>
    internal void ReloadSelectedSeries()
    {
        TimeSeriesTreatment timeSeriesAudit = null;

        try
        {
            TimeSeriesType timeSeries = null;

            if (this.cmbList.SelectedIndex() >= 0 && this.cmbList.SelectedIndex() < this.cmbList.items.method_2())
            {
                timeSeries = (TimeSeriesType)this.cmbList.items.method_10(this.cmbList.SelectedIndex()).Value;
            }

            if (timeSeries != null && timeSeries.Fn != null && timeSeries.Fn.TSFile != null)
            {
                timeSeriesAudit = timeSeries.Fn.TSFile.AuditFile.FindLocation(timeSeries);
            }

            this.currentTreatment = timeSeriesAudit;

            if (timeSeriesAudit == null)
            {
                this.summaryGrid.Visible = false;
                this.detailGrid.Visible = false;

                if (this.cmbList.SelectedIndex() < 0)
                {
                    this.lblError.Text = string.Empty;
                }
                else
                {
                    this.lblError.Text = string.Format(Localizer2.GetLocalizedString("4577"), this.cmbList.Text);
                }

                this.lblError.Visible = true;
                this.RefreshChart(null);
            }
            else
            {
                this.lblError.Visible = false;

                List<DisaggregationEngine.StormEvent> events = this.GetFilteredEvents(timeSeriesAudit);

                if (this.editShapeCommand.Checked)
                {
                    this.ShowDetailView();
                }
                else
                {
                    this.UpdateTypeCounts(timeSeriesAudit);
                    this.ShowSummaryView(events);
                }

                this.RefreshChart(events);
            }
        }
        catch (Exception exception)
        {
            AppHelpers.ShowErrorDialog(exception, null);
        }
    }

    /// <summary>
    /// Counts the records whose Treatment equals the selected cmbItem type and appends the totals
    /// to cmbType's items: all matching records on item 0, then B, C and Missing. For example,
    /// matching kinds B, B, Missing show (3), (2), (0) and (1); type A records count only in the
    /// total. Needs the four items in A, B, C, Missing order.
    /// </summary>
    private void UpdateTypeCounts(TimeSeriesTreatment treatment)
    {
        if (treatment != null && treatment.Records != null)
        {
            int totalCount, whole, missing, pickedUp;
            TreatmentType treatmentType = (TreatmentType)this.cmbItem.items.method_10(this.cmbItem.SelectedIndex()).Value;
            int num3 = 0;
            missing = 0;
            pickedUp = 0;
            whole = 0;
            totalCount = num3;

            for (int rowIndex = 0; rowIndex < treatment.Records.Count; ++rowIndex)
            {
                if (treatment.Records[rowIndex].Treatment == treatmentType)
                {
                    totalCount++;

                    switch (treatment.Records[rowIndex].DataKind)
                    {
                        case DataType.A:
                            continue;
                        case DataType.B:
                            pickedUp++;
                            continue;
                        case DataType.C:
                            whole++;
                            continue;
                        case DataType.Missing:
                            missing++;
                            continue;
                        default:
                            continue;
                    }
                }
            }

            string s = " ({0})";

            this.cmbType.items.method_10(0).SetText(Localizer2.GetLocalizedString("2048") + string.Format(s, totalCount));
            this.cmbType.items.method_10(1).SetText(GetTypeBLabel() + string.Format(s, pickedUp));
            this.cmbType.items.method_10(2).SetText(GetTypeCLabel() + string.Format(s, whole));
            this.cmbType.items.method_10(3).SetText(GetMissingLabel() + string.Format(s, missing));

            this.cmbType.Reload();
            this.cmbType.Refresh();
        }
    }

    /// <summary>
    /// Shows the detail grid for currentTreatment, which must not be null; ReloadSelectedSeries
    /// calls it only then. The selected item and type are written into the treatment before
    /// binding. If the grid already shows this treatment and the type changed, or the item changed
    /// while a type other than A is chosen, the grid is emptied first so the following SetSeries
    /// starts from no series.
    /// </summary>
    private void ShowDetailView()
    {
        try
        {
            this.summaryGrid.Visible = false;
            this.detailGrid.Visible = true;

            TreatmentType treatmentType = (TreatmentType)this.cmbItem.items.method_10(this.cmbItem.SelectedIndex()).Value;
            DataType dataType = (DataType)this.cmbType.items.method_10(this.cmbType.SelectedIndex()).Value;
            bool shouldUpdateTable = false;

            if ((object)this.detailGrid.GetSeries() == (object)this.currentTreatment)
            {
                if (dataType != this.currentTreatment.get_CurrentDataType())
                {
                    shouldUpdateTable = true;
                }
                else if (treatmentType != this.currentTreatment.get_CurrentTreatment() && dataType != DataType.A)
                {
                    shouldUpdateTable = true;
                }
            }

            this.currentTreatment.set_CurrentTreatment(treatmentType);
            this.currentTreatment.set_CurrentDataType(dataType);

            if (shouldUpdateTable)
            {
                this.detailGrid.SetSeries(null);
            }

            this.detailGrid.SetSeries(this.currentTreatment);

            int visibleColumnIndex;

            // With item k above 0, only column k+2 is shown among the columns from 2 up (item 1
            // shows column 3); the Global item shows them all. Columns 0 and 1 are never touched.
            if (this.cmbItem.SelectedIndex() > 0)
            {
                visibleColumnIndex = this.cmbItem.SelectedIndex() + 2;
                for (int colIdx = 2; colIdx < this.detailGrid.Columns.Count; colIdx++)
                {
                    if (colIdx == visibleColumnIndex)
                    {
                        this.detailGrid.Columns[colIdx].Visible = true;
                    }
                    else
                    {
                        this.detailGrid.Columns[colIdx].Visible = false;
                    }
                }
            }
            else
            {
                for (int colIdx = 2; colIdx < this.detailGrid.Columns.Count; colIdx++)
                {
                    this.detailGrid.Columns[colIdx].Visible = true;
                }
            }

            // Calling the click handler with null arguments pushes the current single selection,
            // if any, to the graph.
            this.detailGrid_CellClick(null, null);
        }
        catch (Exception exception)
        {
            AppHelpers.ShowErrorDialog(exception, null);
        }
    }

    /// <summary>
    /// Enables the filter controls, shows the summary grid and rebinds it to a new DataTable from
    /// BuildSummaryTable, disposing the table it replaces. Binding happens under suppressEvents so
    /// the selection changes it raises don't drive the graph, and the graph's gclass65_0 range is
    /// cleared. Column 1 gets the localized date format, every column sorts automatically and takes
    /// its header from the table captions, and the width grows to at least GetSummaryWidth.
    /// </summary>
    private void ShowSummaryView(List<DisaggregationEngine.StormEvent> events)
    {
        try
        {
            this.lblItem.Enabled = true;
            this.cmbItem.Enabled = true;
            this.lblDataType.Enabled = true;
            this.cmbType.Enabled = true;
            this.summaryGrid.Visible = true;
            this.detailGrid.Visible = false;

            // The old table is unbound before it is disposed, so the grid never holds a disposed
            // data source.
            DataTable dataView = (DataTable)this.summaryGrid.DataSource;
            this.summaryGrid.DataSource = null;

            if (dataView != null)
            {
                dataView.Dispose();
            }

            dataView = this.BuildSummaryTable(events);

            // If building failed, the error dialog has already been shown and the grid stays
            // visible but unbound.
            if (dataView == null)
            {
                return;
            }

            this.suppressEvents = true;
            {
                this.summaryGrid.Columns.Clear();
                this.summaryGrid.DataSource = dataView;
                this.formMain.Graph.gclass65_0 = null;
                this.suppressEvents = false;
            }

            this.summaryGrid.AutoGenerateColumns = true;

            // Formatting is applied only when the grid generated one column per table column, so
            // Columns[1] is known to be the start-time column.
            if (this.summaryGrid.Columns.Count == dataView.Columns.Count)
            {
                this.summaryGrid.Columns[1].DefaultCellStyle.Format = Localizer2.GetDateTimeFormat();
                this.summaryGrid.Columns[1].DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleLeft;
            }

            this.formMain.Graph.ConfigureGrid(this.summaryGrid);

            this.summaryGrid.ColumnHeadersHeight = AppHelpers.ScaleVertical(23);

            int cntr;
            for (cntr = 0; cntr < this.summaryGrid.Columns.Count; ++cntr)
            {
                if (cntr == 1)
                {
                    this.summaryGrid.Columns[cntr].ValueType = typeof(DateTime);
                }
                else
                {
                    this.summaryGrid.Columns[cntr].ValueType = typeof(double);
                }

                this.summaryGrid.Columns[cntr].SortMode = DataGridViewColumnSortMode.Automatic;
                this.summaryGrid.Columns[cntr].HeaderText = dataView.Columns[cntr].Caption;
            }

            // Below 100 rows every cell is measured; larger tables size from the displayed rows
            // only, which measures far fewer cells.
            if (this.summaryGrid.Rows.Count < 100)
            {
                this.summaryGrid.AutoResizeColumns(DataGridViewAutoSizeColumnsMode.AllCells);
            }
            else
            {
                this.summaryGrid.AutoResizeColumns(DataGridViewAutoSizeColumnsMode.DisplayedCells);
            }

            this.summaryGrid.ClearSelection();

            cntr = this.GetSummaryWidth();
            if (this.summaryGrid.Width < cntr)
            {
                this.summaryGrid.Width = cntr;
            }
        }
        catch (Exception exception)
        {
            AppHelpers.ShowErrorDialog(exception, null);
        }
    }

    /// <summary>
    /// Selects the detail row nearest to an OLE Automation time, only in the detail view with a
    /// treatment and rows present. BinarySearchIndex's result is clamped to the last step, then
    /// compared with the step before it. For steps at 10:00 and 10:15, target 10:05 and a result of
    /// 1, it is 5 minutes after the earlier step and 10 before the later one, so row 0 is chosen. A
    /// tie keeps the later step.
    /// </summary>
    internal void SyncRowToTime(double time)
    {
        if (!this.editShapeCommand.Checked || this.currentTreatment == null || this.detailGrid.Rows.Count <= 0)
        {
            return;
        }

        var target = DateTime.FromOADate(time);
        var series = this.currentTreatment.TimeSeries;
        int index = series.BinarySearchIndex(target, 0, series.Time.Length);

        if (index == series.Time.Length)
        {
            index = series.Time.Length - 1;
        }

        if (index > 0)
        {
            var diffBefore = target - series.Time[index - 1];
            var diffAfter = series.Time[index] - target;

            if (diffBefore.TotalMinutes < diffAfter.TotalMinutes)
            {
                index--;
            }
        }

        this.detailGrid.SelectRow(index);
        this.detailGrid.Refresh();
    }

    /// <summary>
    /// Builds the summary table with these columns: the event itself (TimeRange), start time
    /// (DateTime), duration in hours (double), kind label (string) and overlap steps (double). Each
    /// event's Label is overwritten with its 1-based position, so the first event gets "1". On any
    /// exception it shows an error dialog and returns null.
    /// </summary>
    private DataTable BuildSummaryTable(List<DisaggregationEngine.StormEvent> events)
    {
        try
        {
            DataTable dataTable = new DataTable();
            for (int i = 0; i < GetColumnCaptions().Length; i++)
            {
                if (i == 1)
                {
                    dataTable.Columns.Add(GetColumnCaptions()[i], typeof(DateTime));
                }
                else if (i == 3)
                {
                    dataTable.Columns.Add(GetColumnCaptions()[i], typeof(string));
                }
                else if (i == 0)
                {
                    dataTable.Columns.Add(GetColumnCaptions()[i], typeof(TimeRange));
                }
                else
                {
                    // Numeric captions go through string.Format with an empty argument, so a {0}
                    // placeholder in them becomes empty.
                    dataTable.Columns.Add(string.Format(GetColumnCaptions()[i], string.Empty), typeof(double));
                }
            }

            // values is reused for every row; DataRowCollection.Add copies the array into the new
            // row.
            object[] values = new object[dataTable.Columns.Count];
            for (int i = 0; i < events.Count; i++)
            {
                var dataPoint = events[i];
                DateTime dateTime = dataPoint.StartTime;
                dataPoint.Label = string.Format("{0}", i + 1);
                values[0] = dataPoint;
                // Column 3 starts as the event's Group and is replaced by the localized kind name
                // for B, C and Missing, so only type A rows show the Group value.
                values[3] = dataPoint.Group;
                values[1] = dateTime;
                // Duration is rounded to two decimals, so 95 minutes gives 1.58 hours.
                values[2] = Math.Round(dataPoint.Duration.TotalHours, 2);

                DataType dataType = dataPoint.DataKind;
                if (dataType == DataType.B)
                {
                    values[3] = DataTreatment.GetTypeBLabel();
                }
                else if (dataType == DataType.C)
                {
                    values[3] = DataTreatment.GetTypeCLabel();
                }
                else if (dataType == DataType.Missing)
                {
                    values[3] = DataTreatment.GetMissingLabel();
                }
                values[4] = dataPoint.OverlapSteps;

                dataTable.Rows.Add(values);
            }
            return dataTable;
        }
        catch (Exception exception)
        {
            AppHelpers.ShowErrorDialog(exception, null);
        }

        return null;
    }

    /// <summary>
    /// Asks the treatment for the records matching the selected item and data type; both combos
    /// need a valid selection, since the selected index is used directly.
    /// </summary>
    private List<DisaggregationEngine.StormEvent> GetFilteredEvents(TimeSeriesTreatment treatment)
    {
        TreatmentType treatmentType = (TreatmentType)this.cmbItem.items.method_10(this.cmbItem.SelectedIndex()).Value;
        DataType dataType = (DataType)this.cmbType.items.method_10(this.cmbType.SelectedIndex()).Value;

        return treatment.GetRecords(treatmentType, dataType);
    }

    /// <summary>
    /// Reapplies grid configuration and palette colours to both grids and the control, but only
    /// once the main form and its graph exist.
    /// </summary>
    public void ReapplyPalette()
    {
        if (this.formMain != null && this.formMain.Graph != null)
        {
            this.formMain.Graph.ConfigureGrid(this.summaryGrid);
            this.formMain.Graph.ConfigureGrid(this.detailGrid);
            NUIManager.ApplyPalette(this);
            this.BackColor = NUIManager.Palette.Control;
        }
    }

    /// <summary>
    /// Opens the treatment settings dialog for the selected series, first creating a treatment in
    /// the audit file when none exists. currentTreatment is replaced before the dialog opens,
    /// whatever its result. On OK, the detail grid is emptied, the treatment is analysed again,
    /// node images are updated and the view reloads. With no graph series or no selection, a
    /// message is shown instead.
    /// </summary>
    private void optionsPopupCommand_Click(object sender, CommandEventArgs e)
    {
        TimeSeriesType timeSeries;
        TimeSeriesTreatment timeSeriesAudit = null;

        try
        {
            if (this.formMain.Graph.timeSeriesTypes.Count != 0 && this.cmbList.SelectedIndex() >= 0)
            {
                timeSeries = (TimeSeriesType)this.cmbList.items.method_10(this.cmbList.SelectedIndex()).Value;

                if (timeSeries != null && timeSeries.Fn != null && timeSeries.Fn.TSFile != null)
                {
                    LocationFile auditFile = timeSeries.Fn.TSFile.AuditFile;
                    timeSeriesAudit = auditFile.FindLocation(timeSeries);

                    if (timeSeriesAudit == null)
                    {
                        timeSeriesAudit = auditFile.AddLocation(timeSeries);
                    }
                }

                this.currentTreatment = timeSeriesAudit;

                if (timeSeriesAudit != null)
                {
                    // The series' display name is taken from cmbList's current text before the
                    // dialog opens.
                    timeSeriesAudit.SeriesName = this.cmbList.Text;

                    var formTreatment = new FormDataTreatment(timeSeriesAudit);
                    var result = formTreatment.ShowDialog();
                    // The dialog is disposed right after it closes; only its result is used
                    // afterwards.
                    formTreatment.Dispose();

                    if (result == DialogResult.OK)
                    {
                        this.detailGrid.SetSeries(null);
                        timeSeriesAudit.Analyze();
                        this.formMain.Graph.UpdateNodeImages();
                        this.ReloadSelectedSeries();
                    }
                }
                return;
            }

            FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("4578"), MessageBoxIcon.Hand);
        }
        catch (Exception exception)
        {
            AppHelpers.ShowErrorDialog(exception, null);
        }
    }
}
