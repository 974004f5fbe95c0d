/*
 * Builds monthly, daily, hourly and weekend hourly multiplier patterns from one time series, or
 * from every location of a function type, chosen in cmbList. RefreshPatternSources fills cmbList,
 * and SyncSelectionWithTree keeps it in step with the graph's file tree. Calculate runs
 * CalculatePatterns, which picks a time window, averages each series over hourly, daily and
 * monthly intervals through ShouldInclude, trims extremes, fills gaps, normalizes, writes a log
 * and builds a combined series. Results live in the shared patterns list and dictAverage, which
 * lstPattern, the grid and the chart display. btnGeneratePattern copies them into the project;
 * Clear discards them.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using Nevron.UI.WinForm.Controls;
using Gigasoft.ProEssentials;
using Gigasoft.ProEssentials.Enums;
using System.IO;
using PCSWMM;

/// <summary>
/// Handlers such as btnClear_Click use formMain without a null check, so the control needs
/// AppContext.MainForm to be set before it is constructed.
/// </summary>
public class PatternCreator : UserControl
{
    #region Constants

    /// <summary>
    /// Pattern type codes stored in TPattern.PatternType and also passed as the suby selector to
    /// ShouldInclude and IsInOrOutTime. Weekend hourly patterns use 3, which has no constant here
    /// and is shown like an hourly pattern.
    /// </summary>
    const int MONTHLY_PATTERN = 0;
    const int DAILY_PATTERN = 1;
    const int HOURLY_PATTERN = 2;
    /// <summary>
    /// Slot counts: seven daily slots indexed by DayOfWeek with Sunday at 0, and 24 hourly slots
    /// indexed by hour of day. Months use a literal 12.
    /// </summary>
    const int DAILY_COUNT = 7;
    const int HOURLY_COUNT = 24;
    /// <summary>
    /// Limit applied in RefreshPatternSources. A function with more than 256 locations is skipped.
    /// One with exactly 256 gets its locations listed but no whole-function entry.
    /// </summary>
    public const int MaxLocations = 256;

    #endregion Constants

    #region Fields

    /// <summary>
    /// Data members
    /// </summary>
    FormMain formMain = null;
    /// <summary>
    /// Patterns from the last CalculatePatterns run, in creation order. lstPattern shows their IDs,
    /// and btnGeneratePattern_Click copies them into the project.
    /// </summary>
    List<TPattern> patterns = null;
    /// <summary>
    /// Maps each pattern ID to the series average it was built with, ignoring case. Entries go in
    /// through Add, so two patterns with the same ID in one run raise an exception that ends that
    /// run.
    /// </summary>
    Dictionary<string, float> dictAverage = null;
    /// <summary>
    /// Set while code changes the cmbList selection, so cmbList_SelectedIndexChanged does not
    /// select a tree node in return.
    /// </summary>
    bool changingCmbList = false;

    private System.ComponentModel.IContainer components = null;
    private CaptionTextBox txtAverage;
    private System.Windows.Forms.Label lbl3;
    private Gigasoft.ProEssentials.Pego graphPattern;
    private System.Windows.Forms.Label lbl2;
    private ScrollableDataGridView grid;
    private Nevron.UI.WinForm.Controls.NButton btnGeneratePattern;
    private Nevron.UI.WinForm.Controls.NButton btnCalculate;
    private System.Windows.Forms.Label lbl1;
    private ThemedListBox lstPattern;
    private ItemGridControl cmbList;
    private System.Windows.Forms.Label lblTitle;
    private Nevron.UI.WinForm.Controls.NButton btnClear;
    private System.Windows.Forms.Label lblDesc;
    private System.Windows.Forms.Label lblFnDate;

    #endregion Fields

    #region Constructors

    /// <summary>
    /// Wires the handlers and localized text. formMain is taken from AppContext.MainForm here and
    /// is not read again.
    /// </summary>
    public PatternCreator()
    {
        InitializeComponent();
        formMain = AppContext.MainForm;
        patterns = new List<TPattern>();
        dictAverage = new Dictionary<string, float>(StringComparer.InvariantCultureIgnoreCase);

        this.SizeChanged += new EventHandler(PatternCreator_SizeChanged);
        btnCalculate.Click += new EventHandler(btnCalculate_Click);
        btnGeneratePattern.Click += new EventHandler(btnGeneratePattern_Click);
        btnClear.Click += new EventHandler(btnClear_Click);
        lstPattern.SelectedIndexChanged += new EventHandler(lstPattern_SelectedIndexChanged);

        // Moves the description up to the row of the pattern list label, so it takes the space the
        // hidden results would occupy.
        lblDesc.Location = new Point(lblDesc.Location.X, lbl1.Location.Y);
        // cmbList takes its handler through a method call rather than an event.
        // cmbList_SelectedIndexChanged then runs on every selection change, including those made
        // in code.
        cmbList.SelectedIndexChanged(cmbList_SelectedIndexChanged);

        ApplyLocalizedText();
        HelpButton.AttachTo(this, 27);
    }//------

    /// <summary>
    /// Sets the localized captions. Because a translated title can be wider than the designer text,
    /// it also keeps the source list clear of the autosized title.
    /// </summary>
    internal void ApplyLocalizedText()
    {
        lbl3.Text = Localizer2.GetLocalizedString("5360");
        lbl2.Text = Localizer2.GetLocalizedString("4199") + AppConstants.ColonSeparator();
        btnGeneratePattern.Text = Localizer2.GetLocalizedString("5362");
        btnCalculate.Text = Localizer2.GetLocalizedString("5363");
        lbl1.Text = Localizer2.GetLocalizedString("5364");
        lblTitle.Text = Localizer2.GetLocalizedString("4653");
        btnClear.Text = Localizer2.GetLocalizedString("243");
        lblDesc.Text = Localizer2.GetLocalizedString("5365");

        // Example: a title ending at X 60 gives num 66. A list at X 56 with width 337 (right edge
        // 393) moves to X 66 with width 327, so its right edge stays at 393.
        int num = (lblTitle.Bounds.Right + 6);
        if (num > cmbList.Location.X)
        {
            cmbList.Width = cmbList.Bounds.Right - num;
            cmbList.Location = new Point(num, cmbList.Location.Y);
        }
    }//------

    #endregion Constructors

    #region Event processing

    /// <summary>
    /// Stretches the pattern list, grid, chart and description down to the bottom with a 10 pixel
    /// margin. The chart and description also stretch to the right edge. Every other control keeps
    /// its designer position.
    /// </summary>
    private void PatternCreator_SizeChanged(object sender, EventArgs e)
    {
        lstPattern.Height = this.Height - lstPattern.Location.Y - 10;
        grid.Height = this.Height - grid.Location.Y - 10;
        graphPattern.Height = this.Height - graphPattern.Location.Y - 10;
        graphPattern.Width = this.Width - graphPattern.Location.X - 10;

        lblDesc.Width = this.Width - lblDesc.Location.X - 10;
        lblDesc.Height = this.Height - lblDesc.Location.Y - 10;
    }//------ 

    /// <summary>
    /// Rebuilds the read-only two-column grid used to show one pattern: labels in the first column,
    /// values in the second, each half the grid width minus 3 pixels. It also blanks the date label
    /// and hides the result controls.
    /// </summary>
    public void ResetGrid()
    {
        grid.Columns.Clear();
        grid.Columns.Add("", "");
        grid.Columns.Add(string.Empty, Localizer2.GetLocalizedString("109"));

        AppHelpers.ApplyGridStyle(grid, false, 23, true);
        grid.Columns[0].Width = grid.Width / 2 - 3;
        grid.Columns[1].Width = grid.Width / 2 - 3;
        grid.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;

        grid.Columns[0].ReadOnly = true;
        grid.Columns[1].ReadOnly = true;

        lblFnDate.Text = string.Empty;

        DisplayData(false);
    }//------ 

    /// <summary>
    /// Discards the last calculation's results and hides the result controls. The Pattern file and
    /// its series in the graph are not touched here.
    /// </summary>
    public void ClearAll()
    {
        DisplayData(false);
        patterns.Clear();
        dictAverage.Clear();
        lstPattern.Items.Clear();

        txtAverage.Text = string.Empty;
        lblFnDate.Text = string.Empty;
    }//------ 

    /// <summary>
    /// Shows the result controls when b is true and the description text otherwise; the two never
    /// show together.
    /// </summary>
    private void DisplayData(bool b)
    {
		btnGeneratePattern.Visible = b;
        txtAverage.Visible = b;
        grid.Visible = b;
        graphPattern.Visible = b;
        lstPattern.Visible = b;
        lbl1.Visible = b;
        lbl2.Visible = b;
        lbl3.Visible = b;

        lblDesc.Visible = !b;
    }//------ 
            
    /// <summary>
    /// After clearing, looks up the in-memory Pattern file that CalculatePatterns finds or creates
    /// (named Pattern, with no file path) and hands it to Graph.SaveFile. When no such file exists,
    /// the method stops after clearing.
    /// </summary>
    private void btnClear_Click(object sender, EventArgs e)
    {
        ClearAll();
        int idx = -1;
        for (int ii = 0; ii < formMain.GetContext().FileTypes.Count; ii++)
        {
            if (AppHelpers.EqualsIgnoreCaseTrimmed("Pattern", formMain.GetContext().FileTypes[ii].Name) && formMain.GetContext().FileTypes[ii].FilePath == null)
            {
                idx = ii;
                break;
            }
        }
        if (idx < 0)
            return;
        formMain.Graph.SaveFile(formMain.GetContext().FileTypes[idx]);
    }//-------

    /// <summary>
    /// Runs a calculation and shows its results. Setting index 0 raises
    /// lstPattern_SelectedIndexChanged, which fills the grid and chart for the first pattern.
    /// </summary>
    private void btnCalculate_Click(object sender, System.EventArgs e)
    {
        AppHelpers.ShowWaitCursor();

        try
        {
            if (CalculatePatterns(false))
            {
                if (lstPattern.Items.Count > 0)
                {
                    DisplayData(true);
                    // The results were hidden until now, so the layout is applied again once they
                    // are visible.
                    PatternCreator_SizeChanged(null, null);
                    lstPattern.SelectedIndex = 0;
                }
                else
                {
                    DisplayData(false);
                }
            }
            grid.Refresh();
        }
        catch (Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
        }

        // Reached on every path because the catch does not rethrow. The cursor is therefore reset
        // even when CalculatePatterns returns early without resetting it.
        AppHelpers.ResetCursor();
    }//------

    /// <summary>
    /// Copies the calculated patterns into the project's list at index 23 and asks before each
    /// replacement. It runs only when both method_0 and method_1 of the run manager return false;
    /// otherwise that manager's ShowHelp is called.
    /// </summary>
    private void btnGeneratePattern_Click(object sender, EventArgs e)
    {
        if (!formMain.GetRealtimeRunManager().method_0() && !formMain.GetRealtimeRunManager().method_1())
        {
            string strCtr = Localizer2.GetLocalizedString("5366");
            if (formMain.GetProject() == null)
            {
                FormMessage.ShowTextWithCaptionAndIcon(Localizer2.GetLocalizedString("348"), strCtr, MessageBoxIcon.Hand);
                return;
            }

            try
            {
                AppHelpers.ShowWaitCursor();

        string id = "";
        bool yesToAll = false;

        int added = 0;
        for (int ii = 0; ii < patterns.Count; ii++)
        {
            // The underscore form is written back into the pattern, so later display and lookups
            // use the changed ID.
            id = patterns[ii].ID; // make sure there is no space in the name
            if (id.IndexOf(' ') >= 0)
            {
                id = id.Replace(' ', '_');
                patterns[ii].ID = id;
            }

            // For an existing ID, Yes replaces it and Yes to all replaces it and every later clash
            // without asking. No keeps the project's pattern and skips this one. Cancel stops the
            // loop but keeps whatever was already added.
            if (formMain.GetProject().Lists[23].ContainsKey(id))
            {
                if (!yesToAll)
                {
                    PCSWMM.Utility.DlgResult dret = FormMessage.ShowTextWithKindCaption(
                        string.Format(Localizer2.GetLocalizedString("5367"), id), strCtr, MessageButtons.YesYestoAllNoCancel,
                        MessageBoxIcon.Question);

                    if (dret == PCSWMM.Utility.DlgResult.Yes2All)
                    {
                        yesToAll = true;
                    }
                    else if (dret == PCSWMM.Utility.DlgResult.No)
                    {
                        continue;
                    }
                    else if (dret == PCSWMM.Utility.DlgResult.Cancel)
                    {
                        break;
                    }
                }

                // The old entry is removed before the new one is added. This step is also reached
                // without a dialog once yesToAll is set.
                formMain.GetProject().Lists[23].Remove(id);
            }

            added++;
            formMain.GetProject().Lists[23].Add(id, patterns[ii]);
        }

        // With nothing added there is no refresh and no message, for example when every clash was
        // answered No or Cancel came first.
        if (added > 0)
        {
            formMain.GetProject().SetHasChanged(false);
            formMain.RefreshStatusSafe(true);
            formMain.ProjectCtrl.RefreshGallery();

            string strMsg;
            if (added == 1)
                strMsg = Localizer2.GetLocalizedString("5368");
            else
                strMsg = string.Format(Localizer2.GetLocalizedString("5369"), added);
            strMsg += "\r\n\r\n" + Localizer2.GetLocalizedString("5370");

            // The editor opens with id preselected, which is the ID the loop examined last.
            if (FormMessage.ShowTextWithKindAndIcon(strMsg, MessageButtons.YesNo, MessageBoxIcon.Question) == PCSWMM.Utility.DlgResult.Yes)
            {
                        FormPattern frm = new FormPattern(formMain, false, null, null);
                        frm.selectedPatternId = id;
                        frm.ShowDialog();
            }
        }
            }
            catch (Exception ex)
            {
                AppHelpers.ShowErrorDialog(ex, null);
                // The finally block still resets the cursor after this return.
                return;
            }
            finally
            {
                AppHelpers.ResetCursor();
            }
        }
        else
        {
            formMain.GetRealtimeRunManager().ShowHelp();
        }
    }//-------

    /// <summary>
    /// Shows the selected pattern: its average in txtAverage, its labels and values in the grid,
    /// and its chart. Any exception is swallowed by the empty catch.
    /// </summary>
    private void lstPattern_SelectedIndexChanged(object sender, EventArgs e)
    {
        NListBoxItem item = (NListBoxItem)lstPattern.SelectedItem;
        string id;
        TPattern pattern;
        float average;

        bool isWeekend = false;

    try
    {
        id = item.Text;
        int idx;

        // The match ignores case and surrounding spaces. An ID not found in patterns leaves the
        // display as it was.
        for (idx = 0; idx < patterns.Count; idx++)
        {
            if (AppHelpers.EqualsIgnoreCaseTrimmed(id, patterns[idx].ID))
                break;
        }
        if (idx >= patterns.Count)
            return;

        pattern = patterns[idx];

        // TryGetValue leaves average at 0 when the ID has no entry, so 0 is shown.
        dictAverage.TryGetValue(id, out average);
        txtAverage.Text = average.ToString();

        // Grid
        string[] list;
        int count;

        // Weekend patterns (type 3) and any other type fall to the 24-row hourly branch. Here
        // isWeekend only means the rows use AM/PM labels.
        if (pattern.PatternType == MONTHLY_PATTERN)
        {
            list = FormPattern.GetMonthNames();
            count = 12;
        }
        else if (pattern.PatternType == DAILY_PATTERN)
        {
            list = FormPattern.GetDayNames();
            count = 7;
        }
        else
        {
            list = FormPattern.hourLabels;
            isWeekend = true;
            count = 24;
        }
        grid.Rows.Clear();
        for (idx = 0; idx < count; idx++)
        {
            grid.Rows.Add();
            if (isWeekend)
            {
                // hourLabels is read only at indices 0 to 11; for example, row 13 shows
                // hourLabels[1] followed by PM.
                if (idx < 12)
                {
                    grid.Rows[idx].Cells[0].Value = list[idx] + "AM"; 
                }
                else
                {
                    grid.Rows[idx].Cells[0].Value = list[idx - 12] + "PM";
                }
            }
            else
            {
                grid.Rows[idx].Cells[0].Value = list[idx];
            }

            grid.Rows[idx].Height = 19;
            // Data needs at least count entries. These are the normalized strings stored in
            // CalculatePatterns.
            grid.Rows[idx].Cells[1].Value = pattern.Data[idx];
        }

        // Graph
        double tmp = average;
        bool showNumbers = true;

        // PlotPattern receives the average as a double through tmp, showNumbers by reference, and
        // the grid.
        FormPattern.PlotPattern(formMain, pattern, graphPattern, grid,
            ref showNumbers, ref tmp);

        // Matches the chart and grid backgrounds to the control.
        graphPattern.BackColor = BackColor;
        grid.BackgroundColor = BackColor;
    }
    catch
    {

    }
    }//-------

    #endregion Event procesessing

    #region Methods

    /// <summary>
    /// Go throught all selected sites, add all events between start and end dates, calculate the pattern.
    /// </summary>
    internal bool CalculatePatterns(bool isCalibrationMode)
    {
        // useEvents and useZoom choose the filter ShouldInclude applies, and eX_Min and eX_Max
        // hold the window as OLE automation dates. The method returns true only when the whole run
        // finishes; failures show a message and return false.
        bool useEvents = false;
        bool useZoom = false;
        double eX_Min = 0.0;
        double eX_Max = 1.0;
        int ii, jj;
        // hourlist holds weekday hourly values, houlistWeekend Saturday and Sunday hourly values,
        // daylist values per DayOfWeek and monlist values per month. All four are cleared and
        // refilled for each series.
        List<float>[] hourlist, houlistWeekend, daylist, monlist;
        DateTime startTime, endTime;
        // Slots with at least this many values lose their largest and smallest value in
        // Eliminate2Values.
        int sliceWidth = 10;
        TPattern monPattern, dayPattern, hourPattern, houPattern;
        // Fill choices for daily patterns; the set ending in 1 is for monthly patterns. yesToAll
        // and yesToAll1 keep a choice for all later series of this run.
        bool fillPrevious = false, fillLinear = false, skipPattern = false;
        bool fillPrevious1 = false, fillLinear1 = false, skipPattern1 = false;
        bool yesToAll = false;
        bool yesToAll1 = false;
        // Per-kind counts, written into the log header at the end.
        int hourCreated = 0, weekendCreated = 0, dayCreated = 0, monCreated = 0;
        List<string> desc = new List<string>();
        StringBuilder sb = new StringBuilder();

        monPattern = null;
        dayPattern = null;
        hourPattern = houPattern = null;

        // Without a graph the method returns false and shows no message.
        if (formMain == null || formMain.Graph == null)
            return false;

        FileRegistry registry = formMain.GetContext();
        FileType ft = null;
        // gclass65_0 is the same range that UpdateDateLabel and ShouldInclude use when no events
        // are selected.
        TimeRange timeRange = formMain.Graph.gclass65_0;
        StreamWriter writer = null;
        // The log file in the temp directory is recreated from scratch on each run.
        string writeFile = AppHelpers.GetTempDirectory() + "Pattern creation.log";
        AppHelpers.ShowWaitCursor();

        try
        {
            // Old results are dropped before any check, so an early return leaves patterns and
            // dictAverage empty.
            patterns.Clear();
            dictAverage.Clear();

            if (cmbList.SelectedIndex() < 0)
            {
                FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("5371"), MessageBoxIcon.Hand);
                return false;
            }

            hourlist = new List<float>[HOURLY_COUNT];
            houlistWeekend = new List<float>[HOURLY_COUNT];
            for (ii = 0; ii < hourlist.Length; ii++)
            {
                hourlist[ii] = new List<float>();
                houlistWeekend[ii] = new List<float>();
            }

            daylist = new List<float>[DAILY_COUNT];
            for (ii = 0; ii < daylist.Length; ii++)
            {
                daylist[ii] = new List<float>();
            }

            monlist = new List<float>[12];
            for (ii = 0; ii < monlist.Length; ii++)
            {
                monlist[ii] = new List<float>();
            }

            // selected
            List<TimeSeriesType> tsList = new List<TimeSeriesType>();
            // A function item yields all of its locations; a location item yields only that
            // series.
            ListItem comGItem = cmbList.items.method_10(cmbList.SelectedIndex());
            if (comGItem.Value is FunctionType)
            {
                tsList = ((FunctionType)comGItem.Value).Locations;
            }
            else if (comGItem.Value is TimeSeriesType)
            {
                TimeSeriesType tsItem = (TimeSeriesType)comGItem.Value;
                tsList.Add(tsItem);
            }

            if (tsList.Count == 0)
                return false;

            TimeSeriesType firstTS = tsList[0]; //for the case when no events are selected and 
            string strSteeringMsg;                   //there is no zoom applied
            // Window priority: selected events first, then a valid range, and otherwise the first
            // series itself, from its second time stamp to its last.
            if (formMain.Graph.EventsManager.selectedEvents.Count > 0)
            {
                useEvents = true;
                eX_Min = GetEventsMinimumDateTime();
                eX_Max = GetEventsMaximumDateTime();
                strSteeringMsg = Localizer2.GetLocalizedString("5372");
            }
            else if (timeRange != null && timeRange.IsValid)
            {
                useZoom = true;

                DateTime dtX1, dtX2;
                // The range may be stored with its start after its end, so the earlier time is
                // always taken as the start.
                if (timeRange.StartTime > timeRange.EndTime)
                {
                    dtX1 = timeRange.EndTime;
                    dtX2 = timeRange.StartTime;
                }
                else
                {
                    dtX1 = timeRange.StartTime;
                    dtX2 = timeRange.EndTime;
                }
                eX_Min = dtX1.ToOADate();
                eX_Max = dtX2.ToOADate();
                strSteeringMsg = Localizer2.GetLocalizedString("5373");
            }
            else
            {
                eX_Min = firstTS.Time[1].ToOADate();
                eX_Max = firstTS.Time[firstTS.Time.Length - 1].ToOADate();
                strSteeringMsg = Localizer2.GetLocalizedString("5374");
            }
            DateTime dt_eMin = DateTime.FromOADate(eX_Min);
            DateTime dt_eMax = DateTime.FromOADate(eX_Max);
            TimeSpan diff_ = dt_eMax - dt_eMin;

            // The window must span at least one whole day, and the message names the source that
            // supplied it. Example: a 20-hour window gives diff_.Days of 0, so the run stops.
            if (diff_.Days < 1)
            {
                strSteeringMsg = strSteeringMsg + "\r\n\r\n" + Localizer2.GetLocalizedString("5375");

                FormMessage.ShowTextWithIcon(strSteeringMsg, MessageBoxIcon.Hand);
                return false;
            }

            // shift start and end time to 30-min and on hour boundaries
            startTime = dt_eMin;
            // The start moves forward to the next :30 mark: 08:10 becomes 08:30, 08:45 becomes
            // 09:30, and 08:30 stays. Hourly sampling in ShouldInclude accepts only :30 start
            // times.
            if (startTime.Minute < 30)
            {
                startTime = startTime.AddMinutes(30 - startTime.Minute);
            }
            else if (startTime.Minute > 30)
            {
                startTime = startTime.AddMinutes(60 - startTime.Minute + 30);
            }

            endTime = dt_eMax;
            // The end moves back to the previous :30 mark: 17:10 becomes 16:30 and 17:50 becomes
            // 17:30, so the last hourly interval stays inside the window.
            if (endTime.Minute < 30)
            {
                endTime = endTime.AddMinutes(0 - endTime.Minute - 30);
            }
            else if (endTime.Minute > 30)
            {
                endTime = endTime.AddMinutes(30 - endTime.Minute);
            }
            // Drops seconds and smaller parts, leaving whole-minute times.
            startTime = new DateTime(startTime.Year, startTime.Month, startTime.Day, startTime.Hour, startTime.Minute, 0);
            endTime = new DateTime(endTime.Year, endTime.Month, endTime.Day, endTime.Hour, endTime.Minute, 0);

            // get or add pattern file
            for (ii = 0; ii < registry.FileTypes.Count; ii++)
            {
                // The in-memory Pattern file has no path, and btnClear_Click looks it up the same
                // way. It is created once and reused on later runs.
                if (AppHelpers.EqualsIgnoreCaseTrimmed("Pattern", registry.FileTypes[ii].Name)
                    && registry.FileTypes[ii].FilePath == null)
                {
                    ft = registry.FileTypes[ii];
                    break;
                }
            }
            if (ft == null)
            {
                ft = FileType.FromPath(null);
                ft.Name = "Pattern";
                registry.FileTypes.Add(ft);
            }
            // get or add type

            string dataUnits = "";
            // Units come from the first series of the selection. They are used for the pattern
            // function and for the average label.
            if (firstTS.Fn != null)
                dataUnits = firstTS.Fn.DataUnits;

            FunctionType ftType = ft.GetOrAddFunction("Pattern", Localizer2.GetLocalizedString("905"), dataUnits);

            if (dataUnits != null && dataUnits != "")
            {
                lbl3.Text = string.Format(Localizer2.GetLocalizedString("5376"), dataUnits);
            }
            else
            {
                lbl3.Text = Localizer2.GetLocalizedString("5377");
            }

            // clear all locations
            if (ftType.Locations.Count > 0)
                ftType.Locations.Clear();

            writer = new StreamWriter(new FileStream(writeFile, FileMode.Create, FileAccess.Write));

            ProgressCounter gprog = new ProgressCounter(Localizer2.GetLocalizedString("5378"), tsList.Count, false);

            for (int iSeries = 0; iSeries < tsList.Count; iSeries++)
            {
                firstTS = tsList[iSeries];
                gprog.Increment(0);

                // Skip series that belong to a generated pattern file
                FileType tsFile = firstTS.Fn.TSFile;
                // Series that belong to the generated Pattern file are skipped, so combined series
                // from a past run never become input. This reads Fn.TSFile, so each series must
                // have a function.
                if (AppHelpers.EqualsIgnoreCaseTrimmed("Pattern", tsFile.Name) && tsFile.FilePath == null)
                    continue;

                FunctionType fTS = firstTS.Fn;

                // Patterns of the previous series must not be combined into this one
                hourPattern = houPattern = dayPattern = monPattern = null;

                // Clear slots
                for (ii = 0; ii < hourlist.Length; ii++)
                {
                    hourlist[ii].Clear();
                    houlistWeekend[ii].Clear();
                }
                for (ii = 0; ii < daylist.Length; ii++)
                {
                    daylist[ii].Clear();
                }
                for (ii = 0; ii < monlist.Length; ii++)
                {
                    monlist[ii].Clear();
                }
                // The log buffer holds one series at a time and is flushed to the file at the end
                // of each iteration.
                sb.Length = 0;

                float val;
                #region Generate hourly pattern

                // hour gets data from one time frame before the current time
                int idxKnown = 1;

                // idxKnown is a search start shared by reference with ShouldInclude. Because
                // currTime only grows, each call resumes scanning where the previous one stopped.
                // It starts at 1 and is reset before each pass.
                for (DateTime currTime = startTime; currTime < endTime; currTime = currTime.AddHours(1))
                {
                    if (!ShouldInclude(firstTS, currTime, out val, ref idxKnown, useEvents, useZoom, HOURLY_PATTERN))
                        continue;

                    // An interval from :30 to :30 is filed under the hour it ends in: 08:30–09:30
                    // goes to slot 9 and 23:30–00:30 to slot 0. Weekday or weekend comes from the
                    // start, so Friday 23:30 goes to weekday slot 0 and Sunday 23:30 to weekend
                    // slot 0.
                    DateTime dt = currTime.AddHours(1);
                    ii = dt.Hour;

                    if (currTime.DayOfWeek != DayOfWeek.Saturday && currTime.DayOfWeek != DayOfWeek.Sunday)
                        hourlist[ii].Add(val);
                    else
                    {
                        houlistWeekend[ii].Add(val);
                    }
                }
                #endregion

                #region Generate daily pattern

                // The daily pass starts at the first midnight after startTime. startTime always
                // sits on a :30 mark here, so this is the next day's midnight.
                DateTime tmpTime = startTime;
                if (tmpTime.Hour > 0 || tmpTime.Minute > 0 || tmpTime.Second > 0)
                {
                    tmpTime = tmpTime.AddDays(1);
                    tmpTime = new DateTime(tmpTime.Year, tmpTime.Month, tmpTime.Day);
                }
                // Reset because the daily pass scans the series from the beginning again.
                idxKnown = 1;

                for (DateTime currTime = tmpTime; currTime < endTime; currTime = currTime.AddDays(1))
                {
                    // daily pattern gets data from this time frame
                    if (!ShouldInclude(firstTS, currTime, out val, ref idxKnown, useEvents, useZoom, DAILY_PATTERN))
                        continue;

                    // currTime is midnight, so adding an hour stays on the same day. The slot is
                    // that day's DayOfWeek, Sunday 0 to Saturday 6.
                    DateTime dt = currTime.AddHours(1);
                    ii = (int)dt.DayOfWeek;

                    daylist[ii].Add(val);

                }
                #endregion

                #region Generate monthly pattern

                // The monthly pass starts at midnight on the first day of the next month, unless
                // startTime is already there.
                tmpTime = startTime;
                if (tmpTime.Day > 1 || tmpTime.Hour > 0 || tmpTime.Minute > 0 || tmpTime.Second > 0)
                {
                    tmpTime = tmpTime.AddMonths(1);
                    tmpTime = new DateTime(tmpTime.Year, tmpTime.Month, 1, 0, 0, 0);
                }
                // monthly pattern gets data from this time frame
                idxKnown = 1;
                for (DateTime currTime = tmpTime; currTime < endTime; currTime = currTime.AddMonths(1))
                {
                    if (!ShouldInclude(firstTS, currTime, out val, ref idxKnown, useEvents, useZoom, MONTHLY_PATTERN))
                        continue;

                    // The slot is the month of the interval's first day, January 0 to December 11.
                    DateTime dt = currTime.AddHours(1);
                    ii = dt.Month - 1;

                    monlist[ii].Add(val);
                }
                #endregion

                // Eliminate two extreme points
                Eliminate2Values(hourlist, sliceWidth);
                Eliminate2Values(houlistWeekend, sliceWidth);
                Eliminate2Values(daylist, sliceWidth);
                Eliminate2Values(monlist, sliceWidth);

                #region Average

                // The average covers every weekday and weekend hourly value left after trimming.
                // This one figure scales all four patterns of the series and its combined series.
                // With no values it is NaN, but the hourly check below then skips the series.
                float hourly_avg = 0.0f;
                int valCount = 0;


                for (ii = 0; ii < hourlist.Length; ii++)
                {
                    for (jj = 0; jj < hourlist[ii].Count; jj++)
                    {
                        hourly_avg += hourlist[ii][jj];
                        valCount++;
                    }
                }
                for (ii = 0; ii < houlistWeekend.Length; ii++)
                {
                    for (jj = 0; jj < houlistWeekend[ii].Count; jj++)
                    {
                        hourly_avg += houlistWeekend[ii][jj];
                        valCount++;
                    }
                }
                hourly_avg = hourly_avg / valCount;
                // Rounded to a number of decimals derived from the value's order of magnitude.
                hourly_avg = (float)Math.Round((double)hourly_avg, AppHelpers.GetOrderOfMagnitude(hourly_avg) + 3);
                #endregion

                // Weekend, daily, monthly and combined output are produced only inside this
                // branch. A series without a value in every weekday hour therefore yields only a
                // log line.
                bool shouldGenPattern = true;

                // if at least 1 item in each hour, generate hourly pattern; otherwise, ignore it.
                for (ii = 0; ii < hourlist.Length; ii++)
                {
                    if (hourlist[ii].Count <= 0)
                    {
                        shouldGenPattern = false;
                        break;
                    }
                }
                if (shouldGenPattern)
                {
                    string id = firstTS.ID + "_Hourly";
                    if (id.IndexOf(' ') >= 0)
                    {
                        id = id.Replace(' ', '_');
                    }

                    // GenerateFFF computes the normalized hourly pattern, records its average and
                    // writes its log table into sb.
                    hourPattern = GenerateFFF(isCalibrationMode, false, id, firstTS.ID, hourly_avg, fTS, hourlist, sb);
                    // Add to patterns list for display
                    patterns.Add(hourPattern);

                    hourCreated++;

                    sb.AppendLine("\r\n");

                    // hourly weekend pattern
                    shouldGenPattern = true;
                    for (ii = 0; ii < houlistWeekend.Length; ii++)
                    {
                        if (houlistWeekend[ii].Count <= 0)
                        {
                            shouldGenPattern = false;
                            break;
                        }
                    }
                    if (shouldGenPattern)
                    {
                        id = firstTS.ID + "_Weekend";
                        if (id.IndexOf(' ') >= 0)
                        {
                            id = id.Replace(' ', '_');
                        }

                        houPattern = GenerateFFF(isCalibrationMode, true, id, firstTS.ID, hourly_avg, fTS, houlistWeekend, sb);
                        // Set after GenerateFFF, which gives every pattern it builds the hourly
                        // type.
                        houPattern.PatternType = 3;
                        patterns.Add(houPattern);

                        weekendCreated++;
                    }
                    else
                    {
                        sb.AppendLine("Weekend pattern: " + String.Format(Localizer2.GetLocalizedString("5381"), firstTS.ID));
                    }

                    // daily pattern
                    sb.AppendLine("\r\n");
                    // cnt counts days with data, and in calibration mode a day needs two values to
                    // count. A daily pattern needs at least two counted days.
                    int cnt = 0;
                    // The fill flags are reset per series unless a choice was kept for all. In
                    // that case the choice, including a skip, carries over to every later series.
                    if (!yesToAll)
                    {
                        fillPrevious = false;
                        fillLinear = false;
                        skipPattern = false;
                    }

                    float[] vals = new float[DAILY_COUNT];
                    bool[] emptyBox = new bool[DAILY_COUNT];

                    for (ii = 0; ii < daylist.Length; ii++)
                    {
                        if (isCalibrationMode && daylist[ii].Count < 2)
                            continue;

                        if (daylist[ii].Count > 0)
                            cnt++;
                    }

                    if (cnt < 2)
                    {
                        sb.AppendLine(Localizer2.GetLocalizedString("5382"));
                    }
                    else
                    {
                        // The dialog appears only when some day is empty and no choice is kept.
                        // When all seven days are present, no dialog appears; the flags then stay
                        // as reset (or kept) and no slot needs filling.
                        if (cnt < daylist.Length && !yesToAll)
                        {
                            // ask if user wants to fill empty slots first
                            FormCreatePattern frm = new FormCreatePattern(formMain, true);
                            frm.ShowDialog();
                            yesToAll = frm.UseForAllPatterns;
                            if (frm.SelectedSource == FormCreatePattern.PatternSource.Previous)
                            {
                                fillPrevious = true;
                            }
                            else if (frm.SelectedSource == FormCreatePattern.PatternSource.Linear)
                            {
                                fillLinear = true;
                            }
                            else
                            {
                                skipPattern = true;
                            }
                            frm.Dispose();
                        }

                        if (skipPattern)
                        {
                            sb.AppendLine(Localizer2.GetLocalizedString("5383"));
                        }
                        else
                        {
                            dayPattern = new TPattern();
                            id = firstTS.ID + "_Daily";
                            if (id.IndexOf(' ') >= 0)
                            {
                                id = id.Replace(' ', '_');
                            }

                            dayPattern.ID = id;
                            dayPattern.PatternType = DAILY_PATTERN;
                            dayPattern.Count = DAILY_COUNT;
                            dayPattern.Comment = string.Format(Localizer2.GetLocalizedString("5384"), firstTS.ID) +
                                String.Format(Localizer2.GetLocalizedString("5380"), hourly_avg, dataUnits);
                            // Daily and monthly patterns share the hourly average of the same
                            // series.
                            dictAverage.Add(dayPattern.ID, hourly_avg);

                            sb.AppendLine(Localizer2.GetLocalizedString("5385") + id);

                            if (fillLinear)
                            {
                                sb.AppendLine(Localizer2.GetLocalizedString("5386"));
                            }
                            else if (fillPrevious)
                            {
                                sb.AppendLine(Localizer2.GetLocalizedString("5387"));
                            }
                            sb.AppendLine("   \tNumber");

                            sb.AppendLine("Day\tof Days\tSum value (" + fTS.DataUnits + ")\tAvg value (" + fTS.DataUnits + ")\tNormalized value");
                            sb.AppendLine("---------------------------------------------------------------------------------");

                            for (ii = 0; ii < daylist.Length; ii++)
                            {
                                // emptyBox true marks a slot that holds a value, the reverse of
                                // its name. In calibration mode a day with a single value is kept
                                // as a value of 0.
                                float sum = 0.0f;
                                if (daylist[ii].Count == 0)
                                {
                                    emptyBox[ii] = false;
                                    continue;
                                }
                                if (isCalibrationMode && daylist[ii].Count < 2)
                                {
                                    sum = 0.0f;
                                }
                                else
                                {
                                    for (jj = 0; jj < daylist[ii].Count; jj++)
                                    {
                                        sum += daylist[ii][jj];
                                    }
                                    sum = sum / daylist[ii].Count;
                                }
                                vals[ii] = sum;
                                emptyBox[ii] = true;
                            }

                            // Missing days are filled before output: fillPrevious copies a
                            // neighbour and fillLinear interpolates. Without either, missing days
                            // stay 0.
                            if (fillPrevious)
                            {
                                FillEmptyBox(vals, emptyBox);
                            }
                            else if (fillLinear)
                            {
                                FillThroughHorizontalLine(vals, emptyBox);
                            }

                            desc.Clear();
                            for (ii = 0; ii < vals.Length; ii++)
                            {
                                // Log row: day name, value count, count times mean (the original
                                // sum) and mean. A filled day shows count 0 and sum 0 next to its
                                // filled mean.
                                float sum = vals[ii];
                                id = FormPattern.GetDayNames()[ii] + "\t" +
                                    AppHelpers.PadWithSpaces(6, daylist[ii].Count.ToString()) + "\t" +
                                    AppHelpers.PadWithSpaces(10, (sum * daylist[ii].Count).ToString()) +
                                    "\t" + AppHelpers.PadWithSpaces(10, sum.ToString());
                                desc.Add(id);

                                // Data first receives the means. NormalizePattern then rewrites
                                // it, and the rewritten values form the last log column.
                                dayPattern.Data[ii] = sum.ToString();
                            }

                            FormPattern.NormalizePattern(dayPattern);
                            for (ii = 0; ii < desc.Count; ii++)
                            {
                                if (ii > dayPattern.Data.Length)
                                    break;

                                id = desc[ii] + "\t" + dayPattern.Data[ii];
                                sb.AppendLine(id);
                            }
                            // Add to patterns list for display
                            patterns.Add(dayPattern);

                            dayCreated++;
                        }
                    }

                    // monthly pattern
                    sb.AppendLine("\r\n");

                    cnt = 0;

                    if (!yesToAll1)
                    {
                        fillPrevious1 = false;
                        fillLinear1 = false;
                        skipPattern1 = false;
                    }

                    // The monthly part repeats the daily steps with 12 slots, its own fill flags
                    // and its own kept choice.
                    vals = new float[12];
                    emptyBox = new bool[12];

                    for (ii = 0; ii < monlist.Length; ii++)
                    {
                        if (isCalibrationMode && monlist[ii].Count < 2)
                            continue;

                        if (monlist[ii].Count > 0)
                            cnt++;
                    }

                    if (cnt < 2)
                    {
                        sb.AppendLine(Localizer2.GetLocalizedString("5388"));
                    }
                    else
                    {
                        // As for days, the dialog, opened with false instead of true, asks only
                        // when some month is empty and no choice is kept.
                        if (cnt < monlist.Length && !yesToAll1)
                        {
                            // ask if user wants to fill empty slots first
                            FormCreatePattern frm = new FormCreatePattern(formMain, false);
                            frm.ShowDialog();
                            yesToAll1 = frm.UseForAllPatterns;
                            if (frm.SelectedSource == FormCreatePattern.PatternSource.Previous)
                            {
                                fillPrevious1 = true;
                            }
                            else if (frm.SelectedSource == FormCreatePattern.PatternSource.Linear)
                            {
                                fillLinear1 = true;
                            }
                            else
                            {
                                skipPattern1 = true;
                            }
                            frm.Dispose();
                        }

                        if (skipPattern1)
                        {
                            sb.AppendLine(Localizer2.GetLocalizedString("5389"));
                        }
                        else
                        {
                            monPattern = new TPattern();

                            id = firstTS.ID + "_Monthly";
                            if (id.IndexOf(' ') >= 0)
                            {
                                id = id.Replace(' ', '_');
                            }

                            monPattern.ID = id;
                            monPattern.PatternType = MONTHLY_PATTERN;
                            monPattern.Count = 12;
                            monPattern.Comment = string.Format(Localizer2.GetLocalizedString("5390"), firstTS.ID) +
                                String.Format(Localizer2.GetLocalizedString("5380"), hourly_avg, dataUnits);
                            dictAverage.Add(monPattern.ID, hourly_avg);

                            sb.AppendLine("\r\nMonthly pattern: " + id);

                            if (fillLinear1)
                            {
                                sb.AppendLine(Localizer2.GetLocalizedString("5386"));
                            }
                            else if (fillPrevious1)
                            {
                                sb.AppendLine(Localizer2.GetLocalizedString("5387"));
                            }

                            sb.AppendLine("     \tNumber");
                            sb.AppendLine("Month\tof Month\tSum value (" + fTS.DataUnits + ")\tAvg value (" + fTS.DataUnits + ")\tNormalized value");
                            sb.AppendLine("---------------------------------------------------------------------------------");


                            for (ii = 0; ii < monlist.Length; ii++)
                            {
                                float sum = 0.0f;
                                if (monlist[ii].Count == 0)
                                {
                                    emptyBox[ii] = false;
                                    continue;
                                }
                                // In calibration mode a month with one value counts as a value of
                                // 0, as for days.
                                if (isCalibrationMode && monlist[ii].Count < 2)
                                {
                                    sum = 0.0f;
                                }
                                else
                                {
                                    for (jj = 0; jj < monlist[ii].Count; jj++)
                                    {
                                        sum += monlist[ii][jj];
                                    }
                                    sum = sum / monlist[ii].Count;
                                }
                                vals[ii] = sum;
                                emptyBox[ii] = true;
                            }

                            if (fillPrevious1)
                            {
                                FillEmptyBox(vals, emptyBox);
                            }
                            else if (fillLinear1)
                            {
                                FillThroughHorizontalLine(vals, emptyBox);
                            }

                            desc.Clear();
                            for (ii = 0; ii < vals.Length; ii++)
                            {
                                float sum = vals[ii];
                                id = FormPattern.GetMonthNames()[ii] + "\t" +
                                    AppHelpers.PadWithSpaces(6, monlist[ii].Count.ToString()) + "\t" +
                                    AppHelpers.PadWithSpaces(10, (sum * monlist[ii].Count).ToString()) +
                                    "\t" + AppHelpers.PadWithSpaces(10, sum.ToString());
                                desc.Add(id);

                                monPattern.Data[ii] = sum.ToString();
                            }

                            FormPattern.NormalizePattern(monPattern);
                            for (ii = 0; ii < desc.Count; ii++)
                            {
                                if (ii > monPattern.Data.Length)
                                {
                                    break;
                                }

                                id = desc[ii] + "\t" + monPattern.Data[ii];
                                sb.AppendLine(id);
                            }

                            patterns.Add(monPattern);

                            monCreated++;
                        }
                    }
                    #region Build combined pattern series
                    // The combined series needs both hourly patterns. A missing daily or monthly
                    // pattern leaves its weight at 1.
                    if (hourPattern != null && houPattern != null)
                    {

                        float wmonthly = 1.0f, whourly = 1.0f, wdaily = 1.0f;

                        // Named after the source series with _Pattern. Its chart style depends on
                        // the series' position in tsList.
                        TimeSeriesType newTType = ftType.GetOrAddLocation(firstTS.ID + "_Pattern");
                        AddPatternStyle(newTType.ID, iSeries);

                        newTType.IsLoaded = true;
                        newTType.IsSelected = false;

                        // The combined series spans the whole source series, not the analysis
                        // window. Its ends snap to :30 marks the same way startTime and endTime
                        // do.
                        DateTime firstTime = firstTS.Time[0];
                        DateTime lastTime = firstTS.Time[firstTS.Time.Length - 1];

                        if (firstTime.Minute < 30)
                        {
                            firstTime = firstTime.AddMinutes(30 - firstTime.Minute);
                        }
                        else if (firstTime.Minute > 30)
                        {
                            firstTime = firstTime.AddMinutes(60 - firstTime.Minute + 30);
                        }

                        if (lastTime.Minute < 30)
                        {
                            lastTime = lastTime.AddMinutes(0 - lastTime.Minute - 30);
                        }
                        else if (lastTime.Minute > 30)
                        {
                            lastTime = lastTime.AddMinutes(30 - lastTime.Minute);
                        }
                        firstTime = new DateTime(firstTime.Year, firstTime.Month, firstTime.Day, firstTime.Hour, firstTime.Minute, 0);
                        lastTime = new DateTime(lastTime.Year, lastTime.Month, lastTime.Day, lastTime.Hour, lastTime.Minute, 0);
                        diff_ = lastTime - firstTime;
                        // Example: a source from Jan 1 00:10 to Jan 3 00:00 snaps to Jan 1 00:30
                        // and Jan 2 23:30. That span is 1 day 23 hours, so 47 slots.
                        int idxCount = diff_.Days * 24 + diff_.Hours;
                        if (diff_.Minutes > 0) idxCount += 1;

                        newTType.ResizeData(idxCount);

                        // Values sit on whole hours. In the example, firstTime becomes 01:00 and
                        // the loop runs up to Jan 2 23:00, filling exactly 47 slots.
                        tmpTime = new DateTime(firstTime.Year, firstTime.Month, firstTime.Day, firstTime.Hour, 0, 0);
                        if (tmpTime != firstTime)
                        {
                            firstTime = tmpTime.AddHours(1);
                        }

                        ii = 0;
                        // Any exception ends the filling silently, keeping the values written so
                        // far.
                        try
                        {
                            for (DateTime currTime = firstTime; currTime < lastTime; currTime = currTime.AddHours(1))
                            {
                                if (monPattern != null)
                                {
                                    wmonthly = AppHelpers.ParseFloatOrZero(monPattern.Data[currTime.Month - 1]);
                                }

                                if (dayPattern != null)
                                {
                                    wdaily = AppHelpers.ParseFloatOrZero(dayPattern.Data[(int)currTime.DayOfWeek]);
                                }

                                if (currTime.DayOfWeek != DayOfWeek.Saturday && currTime.DayOfWeek != DayOfWeek.Sunday)
                                {
                                    whourly = AppHelpers.ParseFloatOrZero(hourPattern.Data[currTime.Hour]);
                                }
                                else
                                {
                                    whourly = AppHelpers.ParseFloatOrZero(houPattern.Data[currTime.Hour]);
                                }

                                // Each value is the average times the month, weekday and hour
                                // weights. The weights are normalized pattern values parsed back
                                // from their strings, with 0 for text that does not parse.
                                // Saturday and Sunday take their hour weight from the weekend
                                // pattern.
                                val = wmonthly * wdaily * whourly * hourly_avg;

                                newTType.Time[ii] = currTime;
                                newTType.Value[ii] = val;

                                ii++;
                            }
                        }
                        catch
                        {
                        }
                    }
                    #endregion
                }
                else
                {
                    // Logs that this series had no complete weekday hourly coverage.
                    sb.AppendLine(string.Format(Localizer2.GetLocalizedString("5381"), firstTS.ID));
                }

                // Each series' log text is written as soon as that series is done.
                string ss = sb.ToString();
                writer.WriteLine(ss);
                sb.Length = 0;
            } // End of tsList

            // The rest info in the buffer if any
            if (sb.Length > 0)
            {
                string ss = sb.ToString();
                writer.WriteLine(ss);
                sb.Length = 0;
            }

            // Marks the Pattern file changed and adds its node to the file tree and chart, so the
            // combined series appear.
            gprog.Finish();

            ft.HasChanged = true;
            formMain.Graph.AddFileNode(formMain.Graph.fileTree, ft, true);
            formMain.Graph.UpdateChart();


            // The list order is per series: hourly, weekend, daily and monthly, for whichever
            // kinds were created.
            lstPattern.Items.Clear();
            for (ii = 0; ii < patterns.Count; ii++)
            {
                lstPattern.Items.Add(patterns[ii].ID);
            }
        }
        catch (Exception ex)
        {
            // Closes the partial log before the error is shown.
            if (writer != null)
                writer.Close();
            AppHelpers.ShowErrorDialog(ex, null);
            return false;
        }

        // The header needs the final counts, so the log is read back and written again with the
        // header in front.
        writer.Close();
        StreamReader sr = new StreamReader(new FileStream(writeFile, FileMode.Open, FileAccess.Read));
        string content = sr.ReadToEnd();
        sr.Close();

        writer = new StreamWriter(new FileStream(writeFile, FileMode.Create, FileAccess.Write));
        string szContent2 = Localizer2.GetLocalizedString("5391") + AppHelpers.FormatDateTime(DateTime.Now.ToLocalTime()) +
                         String.Format(Localizer2.GetLocalizedString("5392"), patterns.Count, hourCreated, 
                         dayCreated, monCreated, weekendCreated);

        content = szContent2 + content;
        writer.WriteLine(content);
        writer.Close();

        // put in log window
        formMain.WriteLogMessage(content, Localizer2.GetLocalizedString("5393"));
        AppHelpers.ResetCursor();
        return true;
    }//---------

    /// <summary>
    /// Builds one 24-slot hourly pattern from per-hour value lists, appends its log table to the
    /// shared sb and records hourly_avg in dictAverage under id. Callers pass lists with a value in
    /// every slot, so no mean divides by zero. isweekend only chooses the comment and log heading;
    /// the returned type is always hourly.
    /// </summary>
    TPattern GenerateFFF(bool calibrationMode, bool isweekend, String id, String geninfo, float hourly_avg, FunctionType fTS, List<float>[] hourlist, StringBuilder sb)
    {
        int ii, jj;

        List<string> desc = new List<string>();

        TPattern pattern = new TPattern();
        pattern.ID = id;
        pattern.PatternType = HOURLY_PATTERN;
        pattern.Count = HOURLY_COUNT;

        desc.Clear();
        for (ii = 0; ii < hourlist.Length; ii++)
        {
            float sum;
            float sum2 = 0.0f;
            // In calibration mode an hour with fewer than two values becomes 0, and its sum2 stays
            // 0 in the log.
            if (calibrationMode && hourlist[ii].Count < 2)
            {
                sum = 0.0f;
            }
            else
            {
                for (jj = 0; jj < hourlist[ii].Count; jj++)
                {
                    sum2 += hourlist[ii][jj];
                }
                sum = sum2 / hourlist[ii].Count;
            }

            string strDate;
            // FormPattern.hourLabels is indexed 0 to 11 twice, so rows 0 to 11 are AM and rows 12 to
            // 23 are PM.
            if (ii < 12)
                strDate = FormPattern.hourLabels[ii] + "AM";
            else
                strDate = FormPattern.hourLabels[ii - 12] + "PM";

            string strTmp = strDate + "\t" + hourlist[ii].Count.ToString() + "\t" + sum2.ToString() + "\t" + sum.ToString();
            desc.Add(strTmp);

            pattern.Data[ii] = sum.ToString();
        }

        // Means are written to Data first and then normalized; the normalized text becomes the
        // last log column.
        FormPattern.NormalizePattern(pattern);

        for (ii = 0; ii < desc.Count; ii++)
        {
            if (ii > pattern.Data.Length)
                break;

            desc[ii] += "\t" + pattern.Data[ii];
        }

        if (isweekend)
        {
            pattern.Comment = string.Format(Localizer2.GetLocalizedString("9000"), geninfo);
        }
        else
        {
            pattern.Comment = string.Format(Localizer2.GetLocalizedString("5379"), geninfo);
        }

        pattern.Comment += string.Format(Localizer2.GetLocalizedString("5380"), hourly_avg,
            fTS.DataUnits);


        // Add raises an exception for an ID already present, which ends the whole run through the
        // catch in CalculatePatterns.
        dictAverage.Add(pattern.ID, hourly_avg);

        List<string> comments = new List<string>(10);

        comments.Clear();
        // These header lines go into sb ahead of the 24 rows.
        comments.Add("=================================================================================");

        comments.Add(string.Format("\r\n{0}: ", Localizer2.GetLocalizedString("299")) + geninfo + " (" + fTS.Type + ")");
        comments.Add(string.Format("\r\n{0} = ", Localizer2.GetLocalizedString("2970")) + hourly_avg.ToString() + " "
            + fTS.DataUnits);

        if (isweekend)
        {
            comments.Add("\r\nWeekend pattern: " + pattern.ID);
        }
        else
        {
            comments.Add("\r\nHourly pattern: " + pattern.ID);
        }
        comments.Add("Time\tNumber\tSum value (" + fTS.DataUnits + ")\tAvg value (" + fTS.DataUnits + ")\tNormalized value");
        comments.Add("---------------------------------------------------------------------------------");

        for (ii = 0; ii < comments.Count; ii++)
        {
            sb.AppendLine(comments[ii]);
        }

        for (ii = 0; ii < desc.Count; ii++)
        {
            sb.AppendLine(desc[ii]);
        }

        return pattern;
    }//------

    /// <summary>
    /// Computes the time-weighted mean of tst over one hour, day or month from store, chosen by
    /// suby. It returns true with that mean in val, or false when the interval is filtered out or
    /// not covered. idxKnown is read and updated, so calls for increasing times need not rescan
    /// from the start.
    /// </summary>
    bool ShouldInclude(TimeSeriesType tst, DateTime store, out float val, ref int idxKnown, bool useEvents, bool useZoom, int suby)
    {
        int idx;
        int idxNext = 0;
        val = 0.0f;

        if (suby == HOURLY_PATTERN)
        {
            // Hourly intervals must start on a :30 mark; CalculatePatterns aligns its loop so this
            // holds.
            if (store.Minute != 30) return false;
        }

        DateTime ndt1 = store; // store date/time
        DateTime ndt2;

        if (suby == HOURLY_PATTERN)
        {
            ndt2 = ndt1.AddHours(1);
        }
        else if (suby == DAILY_PATTERN)
        {
            ndt2 = ndt1.AddDays(1);
        }
        else
        {
            ndt2 = ndt1.AddMonths(1);
        }

        try
        {
            bool doit = false;
            // With events, the interval must fit inside one selected event; with a range, inside
            // that range. Otherwise every interval passes.
            if (useEvents)
            {
                foreach (DisaggregationEngine.StormEvent ee in formMain.Graph.EventsManager.selectedEvents)
                {
                    if (IsInOrOutTime(ndt1, ee, suby))
                    {
                        doit = true;
                        break;
                    }
                }
            }
            else if (useZoom)
            {
                doit = IsInOrOutTime(ndt1, formMain.Graph.CreateEventFromRange(formMain.Graph.gclass65_0), suby);
            }
            else
            {
                doit = true;
            }

            if (!doit) return false;

            // find idxKnown
            for (idx = idxKnown; idx < tst.Time.Length; idx++)
            {
                // idxKnown ends on the sample at ndt1, or on the sample just before it, so the
                // start value can be interpolated.
                if (tst.Time[idx] == ndt1)
                {
                    idxKnown = idx; // equal is better, no necessary to decrement
                    break;
                }
                else if (tst.Time[idx] > ndt1)
                {
                    idxKnown = idx - 1;
                    break;
                }
            }

            // No sample at or after the start means the series ends before the interval.
            if (idx >= tst.Time.Length) return false;

            for (idxNext = idx; idxNext < tst.Time.Length; idxNext++)
            {
                if (tst.Time[idxNext] >= ndt2) break;
            }

            // The series must reach the interval's end. Otherwise the interval is dropped, so a
            // partly covered last hour, day or month never counts.
            if (idxNext >= tst.Time.Length) return false;

            // hval holds the interpolated start, the samples strictly inside the interval and the
            // interpolated end; hdate holds their times.
            double[] hval = new double[idxNext - idxKnown + 1];
            DateTime[] hdate = new DateTime[idxNext - idxKnown + 1];

            // start
            double tmp_val;
            // Otherwise the start interpolates linearly between samples idxKnown and idxKnown+1.
            // Example: 2 at 08:00 and 4 at 09:00 give 3 at 08:30.
            if (tst.Time[idxKnown] == ndt1)
            {
                tmp_val = tst.Value[idxKnown];
            }
            else
            {
                tmp_val = tst.Value[idxKnown];
                double vb = tst.Value[idxKnown + 1];

                var elapsedAtStart = ndt1 - tst.Time[idxKnown];
                TimeSpan startGap = tst.Time[idxKnown + 1] - tst.Time[idxKnown];

                double precenttmp = vb - tmp_val;
                tmp_val = tmp_val + elapsedAtStart.TotalSeconds * precenttmp / startGap.TotalSeconds;
            }
            hval[0] = tmp_val;
            hdate[0] = ndt1;

            // end
            if (tst.Time[idxNext] == ndt2)
            {
                tmp_val = tst.Value[idxNext];
            }
            else
            {
                // The end interpolates between the last sample before ndt2 and the first at or
                // after it. Example: 4 at 09:00 and 6 at 10:00 give 5 at 09:30.
                tmp_val = tst.Value[idxNext - 1];
                double vb = tst.Value[idxNext];

                var elapsedAtEnd = ndt2 - tst.Time[idxNext - 1];
                TimeSpan endGap = tst.Time[idxNext] - tst.Time[idxNext - 1];

                double precenttmp = vb - tmp_val;
                tmp_val = tmp_val + elapsedAtEnd.TotalSeconds * precenttmp / endGap.TotalSeconds;
            }

            hval[hval.Length - 1] = tmp_val;
            hdate[hval.Length - 1] = ndt2;


            for (idx = 1; idx < hval.Length - 1; idx++)
            {
                tmp_val = tst.Value[idxKnown + idx];

                hval[idx] = tmp_val;

                hdate[idx] = tst.Time[idxKnown + idx];
            }

            double totalV = 0;
            TimeSpan inTimeDuration = ndt2 - ndt1;
            double duration = inTimeDuration.TotalSeconds;

            // Worked example: points 3, 4 and 5 at 08:30, 09:00 and 09:30 over one hour give
            // (3+4)/2*0.5 + (4+5)/2*0.5 = 4.0.
            for (idx = 1; idx < hval.Length; idx++)
            {
                var step = hdate[idx] - hdate[idx - 1];
                // Time-weighted average by the trapezoidal rule:
                // S = (hval[i] + hval[i-1]) / 2 * (hdate[i] - hdate[i-1]) / duration

                var rsiquare = step.TotalSeconds / duration;
                var rsi = (hval[idx] - hval[(idx - 1)]) / 2;
                rsi = hval[idx] - rsi;

                totalV += (rsi * rsiquare);
            }

            val = (float)totalV;
        }
        catch
        {
            // Any exception, such as an index beyond the series, counts as an interval that is not
            // covered.
            return false;
        }
        return true;
    }//-----

    /// <summary>
    /// True when the span from eventDateTime to one period later lies within the event, both ends
    /// included. Example: for an event from 08:00 to 12:00, hourly 10:30 passes and 11:30 fails
    /// because it ends at 12:30. An unknown suby gives false.
    /// </summary>
    bool IsInOrOutTime(DateTime eventDateTime, DisaggregationEngine.StormEvent ee, int suby)
    {
        DateTime tm1; DateTime tm2;
        if (ee.StartTime > ee.EndTime)
        {
            tm1 = ee.EndTime;
            tm2 = ee.StartTime;
        }
        else
        {
            tm1 = ee.StartTime;
            tm2 = ee.EndTime;
        }

        if (eventDateTime < tm1)
            return false;
        
        DateTime eventEndTime;
        if (suby == HOURLY_PATTERN)
        {
            eventEndTime = eventDateTime.AddHours(1);
        }
        else if (suby == DAILY_PATTERN)
        {
            eventEndTime = eventDateTime.AddDays(1);
        }
        else if (suby == MONTHLY_PATTERN)
        {
            eventEndTime = eventDateTime.AddMonths(1);
        }
        else { return false; }

        if (eventEndTime > tm2)
            return false;
        
        return true;
    }//------

    /// <summary>
    /// Colours a combined series by its position: red, light blue and light green for the first
    /// three, then a colour seeded from the index. A style already stored under the key is kept, so
    /// a rerun does not change the colour.
    /// </summary>
    void AddPatternStyle(string seriesId, int seriesIndex)
    {
        Color c;

        if (seriesIndex == 0)
        {
            c = Color.Red;
        }
        else if (seriesIndex == 1)
        {
            c = Color.LightBlue;
        }
        else if (seriesIndex == 2)
        {
            c = Color.LightGreen;
        }
        else
        {
            c = AppHelpers.RandomColorFromSeed(seriesIndex);
        }

        LocationStyle cv = new LocationStyle();

        cv.Key = seriesId;
        cv.Color = c;
        cv.LineType = LineType.MediumSolid;
        cv.PointType = PointType.Dot;

        if (!formMain.Graph.gclass69_0.LocationStyles.ContainsKey(cv.Key))
        {
            formMain.Graph.gclass69_0.LocationStyles.Add(cv.Key, cv);
        }
    }//------

    /// <summary>
    /// Fills each slot whose flag is false with the nearest valued slot before it, wrapping to the
    /// end, so the slots form a cycle. Example: only Monday 3 and Saturday 6 fill Sunday with 6 and
    /// Tuesday to Friday with 3. Filled slots stay unflagged, and false comes back when no slot has
    /// a value.
    /// </summary>
    bool FillEmptyBox(float[] vals, bool[] bIsEmpty)
    {
        int ii, jj;
        // fill empty slots with first non-empty value
        float val = 0.0f;

        for (ii = 0; ii < vals.Length; ii++)
        {
            if (!bIsEmpty[ii])
            {
                for (jj = ii; jj >= 0; jj--)
                {
                    if (bIsEmpty[jj])
                        break;
                }
                if (jj >= 0)
                {
                    val = vals[jj];
                }
                // look bottom

                if (jj < 0)
                {
                    for (jj = bIsEmpty.Length - 1; jj > ii; jj--)
                    {
                        if (bIsEmpty[jj])
                            break;
                    }
                    if (jj > ii)
                    {
                        val = vals[jj];
                    }
                    if (jj <= ii)
                        return false;

                    vals[ii] = val;
                }
                else
                {
                    vals[ii] = val;
                }
            }
        }

        return true;
    }//------

    /// <summary>
    /// Fills gaps by straight-line interpolation between the nearest valued slots on each side,
    /// treating the array as a cycle. Filled slots are flagged, so the rest of their gap is
    /// skipped. Returns false when fewer than two slots hold values.
    /// </summary>
    bool FillThroughHorizontalLine(float[] vals, bool[] bIsEmpty)
    {
        float nextVal = 0.0f;
        int ii, jj;
        float new_val;
        // fill empty slots by linear interpolation between the first non-empty value
        // before and the first non-empty value after the current slots.
        float prevVal = nextVal;
        int prevIndex = 0, nextIndex = 0;
        for (ii = 0; ii < vals.Length; ii++)
        {
            if (!bIsEmpty[ii])
            {
                for (jj = ii; jj >= 0; jj--)
                {
                    if (bIsEmpty[jj])
                        break;
                }
                if (jj >= 0)
                {
                    prevVal = vals[jj];
                    prevIndex = jj;
                }
                // look bottom

                if (jj < 0)
                {
                    for (jj = bIsEmpty.Length - 1; jj > ii; jj--)
                    {
                        if (bIsEmpty[jj])
                            break;
                    }
                    if (jj > ii)
                    {
                        prevVal = vals[jj];
                        prevIndex = jj;
                    }
                    if (jj <= ii)
                        return false;
                }
                // look top
                for (jj = ii; jj < bIsEmpty.Length; jj++)
                {
                    if (bIsEmpty[jj])
                        break;
                }
                if (jj < bIsEmpty.Length)
                {
                    nextVal = vals[jj];
                    nextIndex = jj;
                }
                // look bottom
                if (jj >= bIsEmpty.Length)
                {
                    for (jj = 0; jj < ii; jj++)
                    {
                        if (bIsEmpty[jj])
                            break;
                    }
                    if (jj < ii)
                    {
                        nextVal = vals[jj];
                        nextIndex = jj;
                    }
                    if (jj >= ii)
                        return false;
                }
                // A single valued slot is found on both sides, so nothing can be interpolated.
                if (nextIndex == prevIndex)
                    return false;
                // A gap crossing the array end is unrolled: the next index moves past the end, and
                // filled indices wrap back below it.
                if (prevIndex > nextIndex)
                    nextIndex += bIsEmpty.Length;

                float give = nextVal - prevVal;
                int tmpp = nextIndex - prevIndex;

                // Example: Monday 2 and Thursday 8 fill Tuesday with 4 and Wednesday with 6.
                // Across the end, Friday 10 and Monday 4 fill Saturday with 8 and Sunday with 6.
                for (jj = prevIndex + 1; jj < nextIndex; jj++)
                {
                    new_val = prevVal + (jj - prevIndex) * give / tmpp;

                    int tmppp;
                    if (jj >= bIsEmpty.Length)
                        tmppp = jj - bIsEmpty.Length;
                    else
                        tmppp = jj;

                    vals[tmppp] = new_val;
                    bIsEmpty[tmppp] = true;
                }
            }
        }

        return true;
    }//-----

    /// <summary>
    /// Earliest start or end among the selected events. Because the search starts from the current
    /// time, the result is never later than now. It is called only when at least one event is
    /// selected.
    /// </summary>
    double GetEventsMinimumDateTime()
    {
        DateTime tmp_ = DateTime.Now;
        foreach (DisaggregationEngine.StormEvent ee in formMain.Graph.EventsManager.selectedEvents)
        {
            if (ee.StartTime < tmp_)
            {
                tmp_ = ee.StartTime;
            }
            if (ee.EndTime < tmp_)
            {
                tmp_ = ee.EndTime;
            }
        }
        return tmp_.ToOADate();
    }//------

    /// <summary>
    /// Latest start or end among the selected events, starting from DateTime ticks 0.
    /// </summary>
    double GetEventsMaximumDateTime()
    {
        DateTime tmp_ = new DateTime(0);

        foreach (DisaggregationEngine.StormEvent ee in formMain.Graph.EventsManager.selectedEvents)
        {
            if (ee.StartTime > tmp_)
            {
                tmp_ = ee.StartTime;
            }
            if (ee.EndTime > tmp_)
            {
                tmp_ = ee.EndTime;
            }
        }

        return tmp_.ToOADate();
    }//------- 

    /// <summary>
    /// Drops one highest and one lowest value from each slot holding at least slw values. The
    /// larger index is removed first so the smaller one stays valid; ties keep the first
    /// occurrence. When the first value is both max and min, nothing is removed. Example: [3, 9, 1,
    /// …] removes index 2, then index 1.
    /// </summary>
    void Eliminate2Values(List<float>[] hourlist, int slw)
    {
        int ii, jj;

        for (ii = 0; ii < hourlist.Length; ii++)
        {
            // if there are too few values, don't eliminate values
            if (hourlist[ii].Count >= slw)
            {
                // the 2 extreme points are: max_point, min_point
                float max_v, min_v;
                max_v = min_v = hourlist[ii][0];
                int max_i = 0, min_i = 0;

                for (jj = 0; jj < hourlist[ii].Count; jj++)
                {
                    if (hourlist[ii][jj] > max_v)
                    {
                        max_v = hourlist[ii][jj];
                        max_i = jj;
                    }
                    if (hourlist[ii][jj] < min_v)
                    {
                        min_v = hourlist[ii][jj];
                        min_i = jj;
                    }
                }

                if (max_i > min_i)
                {
                    hourlist[ii].RemoveAt(max_i);
                    hourlist[ii].RemoveAt(min_i);
                }
                else if (min_i > max_i)
                {
                    hourlist[ii].RemoveAt(min_i);
                    hourlist[ii].RemoveAt(max_i);
                }
            }
        }
    }//------

    /// <summary>
    /// Fills the list of time series that patterns can be created from.
    /// </summary>
    public void RefreshPatternSources()
    {
        TimeSeriesType timeSeriesType = null;
        FunctionType function = null;
        int ii;
        List<ListItem> tsList = new List<ListItem>();

        try
        {
            // Remembers the current text so the same entry can be reselected after the list is
            // rebuilt.
            string strTmp = cmbList.Text;
            cmbList.items.Clear();

            if (formMain.GetContext() != null && formMain.GetContext().FileTypes.Count != 0)
            {
                // Adds the timeseries from the first inflow file only as candidates
                for (ii = 0; ii < formMain.Graph.functionTypes.Count; ii++)
                {
                    // Only the first function of the time label type or of type Flow with at most
                    // 256 locations is offered; the break below ends the search.
                    if (formMain.Graph.functionTypes[ii].TypeIs(GigaChart.TimeLabel())
                        || formMain.Graph.functionTypes[ii].TypeIs("Flow"))
                    {
                        function = formMain.Graph.functionTypes[ii];

                        if (function.Locations.Count > MaxLocations)
                            continue;

                        if (formMain.Graph.functionTypes[ii].Locations.Count < MaxLocations)
                        {
                            var compTS = new ListItem(formMain.Graph.functionTypes[ii]);
                            compTS.SetText(string.Format(Localizer2.GetLocalizedString("4651"), formMain.Graph.functionTypes[ii].Name));
                            cmbList.items.AddItem(compTS);
                        }

                        // The inner loop reuses ii. The break after it ends the outer loop, so the
                        // outer index is not needed again.
                        for (ii = 0; ii < function.Locations.Count; ii++)
                        {
                            timeSeriesType = function.Locations[ii];

                            var compTS = new ListItem(timeSeriesType);
                            compTS.Value = function.Locations[ii];
                            compTS.SetText(timeSeriesType.GetDisplayName(function));
                            tsList.Add(compTS);
                        } // End for

                        // Locations are sorted and placed after the function entry.
                        tsList.Sort();
                        cmbList.items.AddItems(tsList.ToArray());
                        break;
                    }
                }

                // compare user’s previous selected item with new list items
                if (!string.IsNullOrEmpty(strTmp))
                {
                    // Matches on display text; selecting the match under changingCmbList leaves
                    // the tree untouched.
                    for (ii = 0; ii < cmbList.items.method_2(); ii++)
                    {
                        if (cmbList.items.method_10(ii).GetText() == strTmp)
                        {
                            break;
                        }
                    }
                    if (ii < cmbList.items.method_2())
                    {
                        changingCmbList = true;
                        cmbList.SelectedIndex(ii);
                        changingCmbList = false;
                    }
                }

                // The tree's current node may then replace that selection.
                SyncSelectionWithTree();
                cmbList.Refresh();

                return;
            }
        }
        catch (Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
        }
    }//------

    /// <summary>
    /// Selects the list item that matches the node selected in the time series tree.
    /// </summary>
    public void SyncSelectionWithTree()
    {
        // A level 3 node carries a TimeSeriesType in Tag and selects the matching location item,
        // or clears the selection if none matches. A level 2 node selects the function item with
        // the same name and otherwise leaves the selection alone. Errors only go to the console.
        try
        {
            if (formMain == null)
                return;

            if (formMain.Graph == null)
                return;

            if (formMain.Graph.fileTree == null || formMain.Graph.fileTree.SelectedNode == null)
                return;
            TimeSeriesType type = null;

            TreeNode NodeClicked = formMain.Graph.fileTree.SelectedNode;
            if (NodeClicked.Level == 3)
            {
                type = (TimeSeriesType)(NodeClicked.Tag);
                int i;
                for (i = 0; i < cmbList.items.method_2(); ++i)
                {
                    if (cmbList.items.method_10(i).Value is TimeSeriesType && ((TimeSeriesType)cmbList.items.method_10(i).Value) == type)
                    {
                        changingCmbList = true;
                        cmbList.SelectedIndex(i);
                        changingCmbList = false;
                        break;
                    }
                }
                if (i >= cmbList.items.method_2())
                {
                    changingCmbList = true;
                    cmbList.SelectedIndex(-1);
                    changingCmbList = false;
                }
            }
            else if (NodeClicked.Level == 2)
            {
                for (int i = 0; i < cmbList.items.method_2(); ++i)
                {
                    FunctionType function = cmbList.items.method_10(i).Value as FunctionType;
                    if (function != null && function.Name == NodeClicked.Text)
                    {
                        changingCmbList = true;
                        cmbList.SelectedIndex(i);
                        changingCmbList = false;
                        break;
                    }
                }
            }
            // The date label is refreshed even when the node level matches neither case.
            UpdateDateLabel();
        }
        catch (Exception ex)
        {
            Console.Write(ex.ToString());
        }
    }//------

    /// <summary>
    /// The first column gets a dark, header-like style only when the grid already has columns, so
    /// the style applies only after ResetGrid has run.
    /// </summary>
    public void ApplyTheme()
    {
        NUIManager.ApplyPalette(this);
        BackColor = NUIManager.Palette.Control;
        formMain.Graph.ConfigureGrid(grid);
        grid.BackgroundColor = NUIManager.Palette.Control;

        if (grid.Columns.Count > 0)
        {
            DataGridViewCellStyle style = grid.ColumnHeadersDefaultCellStyle.Clone();
            style.BackColor = NUIManager.Palette.ControlDark;
            style.SelectionBackColor = NUIManager.Palette.ControlDark;
            grid.Columns[0].DefaultCellStyle = style;
        }

        graphPattern.PeColor.Desk = NUIManager.Palette.Control;
        grid.GridColor = NUIManager.Palette.ControlBorder;
    }//------

    /// <summary>
    /// Describes the window CalculatePatterns will use, in the same priority. Selected events come
    /// first, with a group tag when a group is selected. Next is the range length in hours rounded
    /// to 2 decimals (e.g. 36.5), and last the text for using the whole series.
    /// </summary>
    public void UpdateDateLabel()
    {
        if (cmbList.items.method_2() == 0)
        {
            lblFnDate.Text = string.Empty;
            return;
        }
        
        TimeRange tw = formMain.Graph.gclass65_0;

        if (formMain.Graph.EventsManager.selectedEvents.Count > 0)
        {
            lblFnDate.Text = String.Format(Localizer2.GetLocalizedString("5394"),
                formMain.Graph.EventsManager.selectedEvents.Count);

            if (formMain.Graph.EventsManager.IsGroupSelected())
            {
                lblFnDate.Text += String.Format(Localizer2.GetLocalizedString("5395"),
                    formMain.Graph.EventsManager.SelectedGroupTag());
            }
        }
        else if (tw != null && tw.IsValid)
		{
            DateTime dtX1, dtX2;

			if (tw.StartTime > tw.EndTime)
			{
				dtX1 = tw.EndTime;
				dtX2 = tw.StartTime;
			}
			else
			{
				dtX1 = tw.StartTime;
				dtX2 = tw.EndTime;
			}

			TimeSpan diff_ = dtX2 - dtX1;

			lblFnDate.Text = String.Format(Localizer2.GetLocalizedString("5396"),
				Math.Round(diff_.TotalHours, 2));
		}
		else
		{
			lblFnDate.Text = Localizer2.GetLocalizedString("5397");
		}
    }//-----

    /// <summary>
    /// Pushes a user's choice into the tree. A function item looks up its first location's node
    /// with isLocation false; a location item looks up its own node. It returns before touching the
    /// tree when changingCmbList is set.
    /// </summary>
    private void cmbList_SelectedIndexChanged(object sender, EventArgs e)
    {
        TimeSeriesType timeSeries = null;
		FunctionType function = null;
		bool isLocation = false;

        try
        {
            if (formMain == null || formMain.Graph == null)
        {
                return;
        }
        if (cmbList.SelectedIndex() >= 0 && cmbList.SelectedIndex() < cmbList.items.method_2())
        {
                if (cmbList.items.method_10(cmbList.SelectedIndex()).Value is FunctionType)
                {
                    function = ((FunctionType)cmbList.items.method_10(cmbList.SelectedIndex()).Value);
                    timeSeries = function.Locations[0];
                }
                else if (cmbList.items.method_10(cmbList.SelectedIndex()).Value is TimeSeriesType)
            {
                    timeSeries = (TimeSeriesType)cmbList.items.method_10(cmbList.SelectedIndex()).Value;
                    isLocation = true;
                }
				
				// Don't do anything if setting index manually
				if (changingCmbList)
					return;

                if (timeSeries == null && function == null)
                    return;

                TreeNode treeNode;
                // The node is selected only when the lookup finds it.
                if (formMain.Graph.TrySelectTimeSeriesNode(formMain.Graph.fileTree, timeSeries, isLocation, out treeNode))
                {
                formMain.Graph.SelectNode(treeNode, true);
            }
                return;
            }
        }
        catch (Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
        }
    }//------ 

    #endregion Other methods

    #region Designer

    protected override void Dispose(bool disposing)
    {
        if (disposing && (components != null))
        {
            components.Dispose();
        }
        base.Dispose(disposing);
    }

    /// <summary>
    /// Creates the child controls with starting positions and sizes. PatternCreator_SizeChanged and
    /// ApplyLocalizedText adjust them later, and ResetGrid sets the grid columns.
    /// </summary>
    private void InitializeComponent()
    {
        this.txtAverage = new CaptionTextBox();
        this.lbl3 = new System.Windows.Forms.Label();
        this.graphPattern = new Gigasoft.ProEssentials.Pego();
        this.lbl2 = new System.Windows.Forms.Label();
        this.grid = new ScrollableDataGridView();
        this.btnGeneratePattern = new Nevron.UI.WinForm.Controls.NButton();
        this.btnCalculate = new Nevron.UI.WinForm.Controls.NButton();
        this.lbl1 = new System.Windows.Forms.Label();
        this.lstPattern = new ThemedListBox();
        this.cmbList = new ItemGridControl();
        this.lblTitle = new System.Windows.Forms.Label();
        this.btnClear = new Nevron.UI.WinForm.Controls.NButton();
        this.lblDesc = new System.Windows.Forms.Label();
        this.lblFnDate = new System.Windows.Forms.Label();
        ((System.ComponentModel.ISupportInitialize)(this.grid)).BeginInit();
        this.SuspendLayout();
        // 
        // txtAverage
        // 
        this.txtAverage.Caption = null;
        this.txtAverage.SetPasteFilterEnabled(false);
        this.txtAverage.Location = new System.Drawing.Point(161, 69);
        this.txtAverage.Name = "txtAverage";
        this.txtAverage.ReadOnly = true;
        this.txtAverage.Size = new System.Drawing.Size(104, 18);
        this.txtAverage.TabIndex = 6;
        // 
        // lbl3
        // 
        this.lbl3.AutoSize = true;
        this.lbl3.BackColor = System.Drawing.Color.Transparent;
        this.lbl3.Location = new System.Drawing.Point(158, 53);
        this.lbl3.Name = "lbl3";
        this.lbl3.Size = new System.Drawing.Size(79, 13);
        this.lbl3.TabIndex = 28;
        this.lbl3.Text = "Average value:";
        // 
        // graphPattern
        // 
        this.graphPattern.Location = new System.Drawing.Point(323, 53);
        this.graphPattern.Name = "graphPattern";
        this.graphPattern.Size = new System.Drawing.Size(184, 106);
        this.graphPattern.TabIndex = 9;
        this.graphPattern.Text = "pego1";
        // 
        // lbl2
        // 
        this.lbl2.AutoSize = true;
        this.lbl2.BackColor = System.Drawing.Color.Transparent;
        this.lbl2.Location = new System.Drawing.Point(158, 88);
        this.lbl2.Name = "lbl2";
        this.lbl2.Size = new System.Drawing.Size(51, 13);
        this.lbl2.TabIndex = 26;
        this.lbl2.Text = "Multiplier:";
        // 
        // grid
        // 
        this.grid.AllowUserToAddRows = false;
        this.grid.AllowUserToDeleteRows = false;
        this.grid.AllowUserToResizeColumns = false;
        this.grid.AllowUserToResizeRows = false;
        this.grid.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
        this.grid.ColumnHeadersVisible = false;
        this.grid.Location = new System.Drawing.Point(161, 105);
        this.grid.Name = "grid";
        this.grid.ReadOnly = true;
        this.grid.RowHeadersVisible = false;
        this.grid.Size = new System.Drawing.Size(156, 43);
        this.grid.TabIndex = 8;
        // 
        // btnGeneratePattern
        // 
        this.btnGeneratePattern.Location = new System.Drawing.Point(547, 1);
        this.btnGeneratePattern.Name = "btnGeneratePattern";
        this.btnGeneratePattern.Size = new System.Drawing.Size(91, 23);
        this.btnGeneratePattern.TabIndex = 4;
        this.btnGeneratePattern.Text = "Create &patterns";
        this.btnGeneratePattern.UseVisualStyleBackColor = false;
        // 
        // btnCalculate
        // 
        this.btnCalculate.Location = new System.Drawing.Point(399, 1);
        this.btnCalculate.Name = "btnCalculate";
        this.btnCalculate.Size = new System.Drawing.Size(68, 23);
        this.btnCalculate.TabIndex = 2;
        this.btnCalculate.Text = "&Calculate";
        this.btnCalculate.UseVisualStyleBackColor = false;
        // 
        // lbl1
        // 
        this.lbl1.AutoSize = true;
        this.lbl1.BackColor = System.Drawing.Color.Transparent;
        this.lbl1.Location = new System.Drawing.Point(5, 53);
        this.lbl1.Name = "lbl1";
        this.lbl1.Size = new System.Drawing.Size(59, 13);
        this.lbl1.TabIndex = 22;
        this.lbl1.Text = "Pattern list:";
        // 
        // lstPattern
        // 
        this.lstPattern.CheckBoxDataMember = "";
        this.lstPattern.Location = new System.Drawing.Point(8, 69);
        this.lstPattern.Name = "lstPattern";
        this.lstPattern.Size = new System.Drawing.Size(141, 44);
        this.lstPattern.TabIndex = 5;
        // 
        // cmbList
        // 
        this.cmbList.SetEditable(false);
        this.cmbList.SetListBackColor(System.Drawing.Color.White);
        this.cmbList.SetImageList(null);
        this.cmbList.SetDropDownWidth(337);
        this.cmbList.SetSorted(true);
        this.cmbList.Location = new System.Drawing.Point(56, 2);
        this.cmbList.Name = "cmbList";
        this.cmbList.Size = new System.Drawing.Size(337, 21);
        this.cmbList.TabIndex = 1;
        // 
        // lblTitle
        // 
        this.lblTitle.AutoSize = true;
        this.lblTitle.BackColor = System.Drawing.Color.Transparent;
        this.lblTitle.Location = new System.Drawing.Point(5, 5);
        this.lblTitle.Name = "lblTitle";
        this.lblTitle.Size = new System.Drawing.Size(45, 13);
        this.lblTitle.TabIndex = 36;
        this.lblTitle.Text = "Apply to";
        // 
        // btnClear
        // 
        this.btnClear.Location = new System.Drawing.Point(473, 1);
        this.btnClear.Name = "btnClear";
        this.btnClear.Size = new System.Drawing.Size(68, 23);
        this.btnClear.TabIndex = 3;
        this.btnClear.Text = "Clear";
        this.btnClear.UseVisualStyleBackColor = false;
        // 
        // lblDesc
        // 
        this.lblDesc.Location = new System.Drawing.Point(5, 180);
        this.lblDesc.Name = "lblDesc";
        this.lblDesc.Size = new System.Drawing.Size(376, 64);
        this.lblDesc.TabIndex = 37;
        this.lblDesc.Text = "place holder";
        // 
        // lblFnDate
        // 
        this.lblFnDate.AutoSize = true;
        this.lblFnDate.BackColor = System.Drawing.Color.Transparent;
        this.lblFnDate.Location = new System.Drawing.Point(5, 29);
        this.lblFnDate.Name = "lblFnDate";
        this.lblFnDate.Size = new System.Drawing.Size(65, 13);
        this.lblFnDate.TabIndex = 38;
        this.lblFnDate.Text = "place holder";
        // 
        // PatternCreator
        // 
        this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
        this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        this.Controls.Add(this.lblFnDate);
        this.Controls.Add(this.lblDesc);
        this.Controls.Add(this.btnClear);
        this.Controls.Add(this.cmbList);
        this.Controls.Add(this.lblTitle);
        this.Controls.Add(this.txtAverage);
        this.Controls.Add(this.lbl3);
        this.Controls.Add(this.graphPattern);
        this.Controls.Add(this.lbl2);
        this.Controls.Add(this.grid);
        this.Controls.Add(this.btnGeneratePattern);
        this.Controls.Add(this.btnCalculate);
        this.Controls.Add(this.lbl1);
        this.Controls.Add(this.lstPattern);
        this.Name = "PatternCreator";
        this.Size = new System.Drawing.Size(792, 287);
        ((System.ComponentModel.ISupportInitialize)(this.grid)).EndInit();
        this.ResumeLayout(false);
        this.PerformLayout();
    }

    #endregion Designer
}
