/*
 * Builds the simulation options dialog for a project and loads every setting into its controls.
 * The constructor snapshots project.Options.Data and stacks the eight page panels at one spot. It
 * then fills the choice lists and loads values through LoadOptions, and only after that attaches
 * the event handlers, so loading marks nothing as changed. LoadOptions reads the options array by
 * fixed position. ReadDateTime, ReadMonthDay and SetUpDown turn stored text into control values
 * and fall back when the text does not parse. The event handlers keep the events grid, its buttons
 * and the date pickers in step, and set isChanged for edits the snapshot comparison cannot see.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Nevron.UI.WinForm.Controls;
using PCSWMM;

/// <summary>
/// The state of the simulation options dialog, its constructor, and the code that loads the
/// project's options into the controls (SaveOptionsToProject and SaveReportSettings write them
/// back, index for index).
/// </summary>
public partial class FormOptionsEditor
{
    /// <summary>The cached processor count; negative until GetProcessorCount has read it.</summary>
    private static int ActiveOptionIndex = -1;

    /// <summary>
    /// The options are read from project.Options.Data, a string array indexed by fixed position,
    /// plus the project's report lists, events and interface files.
    /// </summary>
    private TProject project;

    private FormMain mainForm;

    /// <summary>Set by every edit that the option snapshot comparison in btnOK_Click cannot see.</summary>
    private bool isChanged;

    /// <summary>The flag values stored in the options.</summary>
    private readonly string yesText = FieldCatalog.PollutantUnitValues[0];

    private readonly string noText = FieldCatalog.PollutantUnitValues[1];

    /// <summary>
    /// Left true only by changes made after LoadOptions has finished.
    /// </summary>
    private bool infiltrationModelChanged;

    /// <summary>True once the events grid has been filled from the project.</summary>
    private bool eventsLoaded;

    /// <summary>A copy of the options as they were when the dialog opened.</summary>
    private string[] originalOptions;

    /// <summary>The two entries ahead of the time series names in cmbTimeSeries.</summary>
    private readonly string allSeriesText = "(All time series)";

    private readonly string commonPeriodText = "(Common period)";

    /// <summary>Set by the caller before the dialog is shown.</summary>
    internal bool bool_3;

    /// <summary>The panels shown for the entries of lstItems, in list order.</summary>
    private Panel[] pages;

    /// <summary>
    /// Order matters: FillChoiceLists runs before LoadOptions so the indices LoadOptions selects
    /// refer to filled lists, and handlers are attached after LoadOptions so the grid and buttons
    /// load without marking changes.
    /// </summary>
    public FormOptionsEditor(TProject project, FormMain mainForm, int pageIndex)
    {
        InitializeComponent();
        FormMain.SetupForm(this);
        this.project = project;
        this.mainForm = mainForm;
        // Cloned before any control is loaded; replacing an element of project.Options.Data later
        // leaves this copy untouched, since the strings themselves are immutable.
        originalOptions = (string[])project.Options.Data.Clone();
        pages = new Panel[] { pnlGeneral, pnlDates, pnlTimeStep, pnlDynamicWave, pnlFiles, pnlReport, pnlEvents, pnlResidenceTimeNodes };
        string[] pageNames = { "General", "Dates", "Time Steps", "Dynamic Wave", "Interface Files", "Reporting", "Events", "Residence Time" };
        for (int i = 0; i < pages.Length; i++)
        {
            lstItems.Items.Add(pageNames[i]);
            pages[i].Location = pnlGeneral.Location;
            pages[i].Visible = false;
        }
        // The designer lays the pages side by side; only one page is shown at a time.
        ClientSize = new System.Drawing.Size(pnlGeneral.Right + lstItems.Left, ClientSize.Height);
        FillChoiceLists();
        LoadOptions();
        lstItems.SelectedIndexChanged += new EventHandler(lstItems_SelectedIndexChanged);
        btnAdd.Click += new EventHandler(btnAdd_Click);
        btnRemove.Click += new EventHandler(btnRemove_Click);
        btnClear.Click += new EventHandler(btnClear_Click);
        btnEdit.Click += new EventHandler(btnEdit_Click);
        btnDefaults.Click += new EventHandler(btnDefaults_Click);
        btnAddEvent.Click += new EventHandler(btnAddEvent_Click);
        btnDeleteEvent.Click += new EventHandler(btnDeleteEvent_Click);
        btnDeleteAllEvents.Click += new EventHandler(btnDeleteAllEvents_Click);
        gridEvents.SelectionChanged += new EventHandler(gridEvents_SelectionChanged);
        gridEvents.CellValueChanged += new DataGridViewCellEventHandler(gridEvents_CellValueChanged);
        // A page index outside the list opens the page shown last.
        if (pageIndex < 0 || pageIndex >= pages.Length)
        {
            pageIndex = lastSelectedIndex >= 0 ? lastSelectedIndex : defaultPageIndex;
        }
        // ShowPage is called directly as well, so the page appears even if this assignment raises
        // no change event.
        lstItems.SelectedIndex = pageIndex;
        ShowPage(pageIndex);
    }

    private void lstItems_SelectedIndexChanged(object sender, EventArgs e)
    {
        ShowPage(lstItems.SelectedIndex);
    }

    /// <summary>
    /// An index outside the pages, such as -1 when the list selection is cleared, leaves the
    /// current page showing; a valid index is also stored in lastSelectedIndex, which the
    /// constructor falls back to.
    /// </summary>
    private void ShowPage(int index)
    {
        if (index < 0 || index >= pages.Length)
        {
            return;
        }
        for (int i = 0; i < pages.Length; i++)
        {
            pages[i].Visible = i == index;
        }
        lastSelectedIndex = index;
    }

    /// <summary>
    /// The item order here must match the arrays LoadOptions searches, because LoadOptions selects
    /// by index: cmbInertialTerms index 2 means FULL.
    /// </summary>
    private void FillChoiceLists()
    {
        for (int i = 0; i < FieldCatalog.FlowUnitKeywords.Length; i++)
        {
            cmbFlowUnits.AddItem(FieldCatalog.FlowUnitKeywords[i]);
        }
        cmbInertialTerms.AddItems(new object[] { "NONE", "PARTIAL", "FULL" });
        cmbNormalFlow.AddItems(new object[] { "SLOPE", "FROUDE", "BOTH", "NONE" });
        cmbForceMainEq.AddItems(new object[] { "H-W", "D-W" });
        cmbSurchargeMethod.AddItems(new object[] { "EXTRAN", "SLOT" });
        List<object> threads = new List<object>();
        // One entry per processor, as text: with a count of 4 the list holds 1, 2, 3 and 4.
        for (int i = 1; i <= GetProcessorCount(); i++)
        {
            threads.Add(i.ToString());
        }
        cmbThreads.AddItems(threads.ToArray());
        cmbTimeSeries.items.AddText(allSeriesText);
        cmbTimeSeries.items.AddText(commonPeriodText);
        foreach (string name in project.Lists[22].Keys)
        {
            cmbTimeSeries.items.AddText(name);
        }
    }

    /// <summary>
    /// Copies project.Options.Data and the report settings into the controls. The reverse of
    /// SaveOptionsToProject and SaveReportSettings.
    /// </summary>
    private void LoadOptions()
    {
        string[] data = project.Options.Data;
        // The stored unit is matched trimmed and ignoring case; when nothing matches, index 0 is
        // used for both the selection and the shown text.
        int unitIndex = Array.FindIndex(FieldCatalog.FlowUnitKeywords, u => AppHelpers.EqualsIgnoreCaseTrimmed(u, data[0]));
        cmbFlowUnits.SelectedIndex(unitIndex < 0 ? 0 : unitIndex);
        cmbFlowUnits.Text = FieldCatalog.FlowUnitKeywords[unitIndex < 0 ? 0 : unitIndex];
        string infiltration = data[1];
        optHorton.Checked = AppHelpers.EqualsIgnoreCaseTrimmed(infiltration, "HORTON");
        optGreenAmpt.Checked = AppHelpers.EqualsIgnoreCaseTrimmed(infiltration, "GREEN_AMPT");
        optCurveNumber.Checked = AppHelpers.EqualsIgnoreCaseTrimmed(infiltration, "CURVE_NUMBER");
        optMHorton.Checked = AppHelpers.EqualsIgnoreCaseTrimmed(infiltration, "MODIFIED_HORTON");
        optMGreenAmpt.Checked = AppHelpers.EqualsIgnoreCaseTrimmed(infiltration, FieldCatalog.InfiltrationModelKeywords[4]);
        optKinWave.Checked = AppHelpers.EqualsIgnoreCaseTrimmed(data[2], "KINWAVE");
        optSteadyFlow.Checked = AppHelpers.EqualsIgnoreCaseTrimmed(data[2], "STEADY");
        optDynWave.Checked = AppHelpers.EqualsIgnoreCaseTrimmed(data[2], "DYNWAVE");
        // Fallbacks chain: a missing analysis start becomes today at midnight, and a missing
        // report start or analysis end takes the analysis start, so empty positions 5 to 8 load as
        // a zero-length period.
        DateTime startAnalysis = ReadDateTime(data[3], data[4], DateTime.Today);
        DateTime startReport = ReadDateTime(data[5], data[6], startAnalysis);
        DateTime endAnalysis = ReadDateTime(data[7], data[8], startAnalysis);
        chkSync.Checked = startAnalysis == startReport;
        datStartAnalysis.Value = startAnalysis;
        timStartAnalysis.Value = startAnalysis;
        datStartReport.Value = startReport;
        timStartReport.Value = startReport;
        datEndAnalysis.Value = endAnalysis;
        timEndAnalysis.Value = endAnalysis;
        datStartSweep.Value = ReadMonthDay(data[9], new DateTime(2000, 1, 1));
        datEndSweep.Value = ReadMonthDay(data[10], new DateTime(2000, 12, 31));
        txtDryDays.Text = data[11];
        SetReportTime(data[12]);
        SetWetTime(data[13]);
        SetDryTime(data[14]);
        txtRouting.Text = data[15];
        chkAllowPonding.Checked = IsYes(data[16]);
        chkRptControl.Checked = IsYes(data[24]);
        chkReportInput.Checked = IsYes(data[25]);
        chkSkipSteady.Checked = IsYes(data[22]);
        // The process model boxes show the inverse of the stored IGNORE_ flags.
        chkRainfall.Checked = !IsYes(data[29]);
        chkSnowMelt.Checked = !IsYes(data[30]);
        chkGroundWater.Checked = !IsYes(data[31]);
        chkFlowRouting.Checked = !IsYes(data[32]);
        chkWaterQuality.Checked = !IsYes(data[33]);
        chkRDII.Checked = !IsYes(data[34]);
        chkWaterAge.Checked = IsYes(data[43]);
        // Upper turns null into an empty string, which IndexOf does not find; Math.Max maps that
        // -1 to index 0.
        cmbInertialTerms.SelectedIndex = Math.Max(0, Array.IndexOf(new[] { "NONE", "PARTIAL", "FULL" }, Upper(data[17])));
        cmbNormalFlow.SelectedIndex = Math.Max(0, Array.IndexOf(new[] { "SLOPE", "FROUDE", "BOTH", "NONE" }, Upper(data[21])));
        cmbForceMainEq.SelectedIndex = Upper(data[26]) == "D-W" ? 1 : 0;
        cmbSurchargeMethod.SelectedIndex = Upper(data[41]) == "SLOT" ? 1 : 0;
        // A variable step factor of 0 means fixed time steps.
        double factor = AppHelpers.ParseDoubleOrZero(data[18]);
        chkUseTimeStep.Checked = factor > 0;
        // When the factor is 0 or unreadable, numFactor keeps whatever value it had and only the
        // check box records fixed steps.
        if (factor > 0)
        {
            SetUpDown(numFactor, factor);
        }
        txtMinStep.Text = data[39];
        txtTimeStep.Text = data[19];
        txtSurfaceArea.Text = data[20];
        txtMinSlope.Text = data[28];
        cmbThreads.Text = data[40];
        SetUpDown(numMaxTrials, AppHelpers.ParseDoubleOrZero(data[35]));
        txtHeadTol.Text = data[36];
        SetUpDown(numSysFlowTol, AppHelpers.ParseDoubleOrZero(data[37]));
        SetUpDown(numLatFlowTol, AppHelpers.ParseDoubleOrZero(data[38]));
        // The date part is today, formatted as MM/dd/yyyy only so ReadDateTime accepts it; an
        // empty or unreadable position 42 yields today at midnight, a time of 00:00:00.
        timRuleStep.Value = ReadDateTime(DateTime.Today.ToString("MM/dd/yyyy", System.Globalization.CultureInfo.InvariantCulture), data[42], DateTime.Today);
        chkReportAverage.Checked = project.Options.ReportAverage;
        // Called by hand so the handler's work runs once for the loaded state, whether or not the
        // assignment above raised its CheckedChanged event.
        chkUseTimeStep_CheckedChanged(this, EventArgs.Empty);
        lstFiles.Items.Clear();
        for (int i = 0; i < project.IfaceFiles.Count; i++)
        {
            lstFiles.Items.Add(project.IfaceFiles[i]);
        }
        // Both file buttons are enabled only when at least one interface file is listed.
        btnEditFile.Enabled = btnDeleteFile.Enabled = lstFiles.Items.Count > 0;
        chkAllSub.Checked = project.ReportAllSub;
        chkAllNodes.Checked = project.ReportAllNodes;
        chkAllLinks.Checked = project.ReportAllLinks;
        FillNames(lstSub, project.SubNames);
        FillNames(lstNodes, project.NodeNames);
        FillNames(lstLinks, project.LinkNames);
        LoadResidenceTimeNodes();
        LoadEvents();
        UpdateDurationText();
        // Setting the radio buttons above fires their change handler; only user changes count.
        infiltrationModelChanged = false;
        // Cleared last, after LoadResidenceTimeNodes and LoadEvents, so nothing they set during
        // loading counts as a user edit.
        isChanged = false;
    }

    /// <summary>
    /// Compares, trimmed and ignoring case, with the first entry of
    /// FieldCatalog.PollutantUnitValues; any other text counts as no.
    /// </summary>
    private bool IsYes(string value) => AppHelpers.EqualsIgnoreCaseTrimmed(value, yesText);

    private static string Upper(string value) => value == null ? string.Empty : value.Trim().ToUpperInvariant();

    /// <summary>
    /// Clamps before assigning, so a value outside the range never reaches Value: with Maximum 100,
    /// a stored 250 loads as 100.
    /// </summary>
    private static void SetUpDown(NumericUpDown upDown, double value)
    {
        decimal number = (decimal)value;
        if (number < upDown.Minimum)
        {
            number = upDown.Minimum;
        }
        if (number > upDown.Maximum)
        {
            number = upDown.Maximum;
        }
        upDown.Value = number;
    }

    /// <summary>Reads a MM/DD/YYYY date and an HH:MM:SS time; either part falls back to fallback.</summary>
    private static DateTime ReadDateTime(string date, string time, DateTime fallback)
    {
        DateTime day;
        if (string.IsNullOrEmpty(date) || !AppHelpers.TryParseUsDateOut(date, out day))
        {
            day = fallback.Date;
        }
        // Trace: a valid date with an empty time returns that date at midnight; an empty date with
        // an empty time returns fallback unchanged, time included; an unreadable non-empty date
        // uses fallback's date.
        if (string.IsNullOrEmpty(time) || !AppHelpers.TryParseDms(time, out int hours, out int minutes, out int seconds))
        {
            return string.IsNullOrEmpty(date) ? fallback : day.Date;
        }
        // Hours, minutes and seconds are added to midnight, so 14:30:15 on a valid date gives
        // 2:30:15 PM that day.
        return day.Date.AddHours(hours).AddMinutes(minutes).AddSeconds(seconds);
    }

    /// <summary>Reads a MM/DD sweeping date into a leap year, so 02/29 is accepted.</summary>
    private static DateTime ReadMonthDay(string text, DateTime fallback)
    {
        string[] parts = (text ?? string.Empty).Split('/');
        // Both parts must be integers that form a real day in 2000: 2/29 gives February 29, while
        // 13/01 or 4/31 returns fallback.
        if (parts.Length >= 2 && int.TryParse(parts[0], out int month) && int.TryParse(parts[1], out int day) &&
            month >= 1 && month <= 12 && day >= 1 && day <= DateTime.DaysInMonth(2000, month))
        {
            return new DateTime(2000, month, day);
        }
        return fallback;
    }

    private static void FillNames(NListBox listBox, List<string> names)
    {
        listBox.Items.Clear();
        for (int i = 0; i < names.Count; i++)
        {
            listBox.Items.Add(names[i]);
        }
    }

    /// <summary>The names already in the list, ignoring case.</summary>
    private Dictionary<string, int> GetCurLstNames(NListBox listBox)
    {
        // Keys compare ignoring case, so Node1 and NODE1 count as one name, and a repeated name
        // keeps the index of its first occurrence.
        Dictionary<string, int> names = new Dictionary<string, int>(StringComparer.InvariantCultureIgnoreCase);
        for (int i = 0; i < listBox.Items.Count; i++)
        {
            string text = listBox.Items[i].Text;
            if (!names.ContainsKey(text))
            {
                names.Add(text, i);
            }
        }
        return names;
    }

    /// <summary>Appends every name not yet in the list, in the order given.</summary>
    private void AddAllObjects(NListBox listBox, List<string> objects, Dictionary<string, int> existing)
    {
        for (int i = 0; i < objects.Count; i++)
        {
            // existing gets each added name too, so a name that appears twice in objects, or
            // differs only in case when existing came from GetCurLstNames, is appended once.
            if (!existing.ContainsKey(objects[i]))
            {
                listBox.Items.Add(objects[i]);
                existing.Add(objects[i], listBox.Items.Count - 1);
            }
        }
    }

    #region Events

    /// <summary>
    /// Fills the events grid from project.Events. Each line holds start date, start time, end date
    /// and end time separated by blanks; a leading ";" marks a disabled event (see BuildEventLine).
    /// </summary>
    private void LoadEvents()
    {
        gridEvents.Columns.Clear();
        gridEvents.Rows.Clear();
        gridEvents.Columns.Add(new DataGridViewCheckBoxColumn { Width = 30 });
        string[] headers = { lblEvStartDate.Text, lblEvStartTime.Text, lblEvEndDate.Text, lblEvEndTime.Text };
        for (int i = 0; i < headers.Length; i++)
        {
            gridEvents.Columns.Add(new DataGridViewTextBoxColumn { HeaderText = headers[i], ReadOnly = true, AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill });
        }
        for (int i = 0; i < project.Events.Count; i++)
        {
            // Example: the line "; A B C D" loads as a disabled row A, B, C, D; a line with fewer
            // than four fields is skipped, and fields past the fourth are ignored.
            string line = project.Events[i].Trim();
            bool enabled = !line.StartsWith(";");
            string[] parts = line.TrimStart(';').Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length < 4)
            {
                continue;
            }
            gridEvents.Rows.Add(enabled, parts[0], parts[1], parts[2], parts[3]);
        }
        // gridEvents_CellValueChanged counts edits only once this is set.
        eventsLoaded = true;
        btnDeleteEvent.Enabled = btnDeleteAllEvents.Enabled = gridEvents.Rows.Count > 0;
    }

    /// <summary>Reads the start and end of an events grid row; false when either does not parse.</summary>
    private bool TryGetEventPeriod(int row, out DateTime start, out DateTime end)
    {
        // Both outputs are DateTime.MinValue whenever false is returned; cells 1 to 4 hold start
        // date, start time, end date and end time.
        start = end = DateTime.MinValue;
        DataGridViewCellCollection cells = gridEvents.Rows[row].Cells;
        string startDate = cells[1].Value?.ToString();
        string endDate = cells[3].Value?.ToString();
        if (!AppHelpers.TryParseUsDateOut(startDate, out DateTime startDay) || !AppHelpers.TryParseUsDateOut(endDate, out DateTime endDay) ||
            !AppHelpers.TryParseDms(cells[2].Value?.ToString(), out int h1, out int m1, out int s1) ||
            !AppHelpers.TryParseDms(cells[4].Value?.ToString(), out int h2, out int m2, out int s2))
        {
            return false;
        }
        start = startDay.Date.AddHours(h1).AddMinutes(m1).AddSeconds(s1);
        end = endDay.Date.AddHours(h2).AddMinutes(m2).AddSeconds(s2);
        return true;
    }

    private static string FormatDate(DateTime value) =>
        AppHelpers.FormatTwoDigits(value.Month) + "/" + AppHelpers.FormatTwoDigits(value.Day) + "/" + value.Year.ToString();

    /// <summary>
    /// Only hours and minutes are written, so an event added from the pickers starts and ends on a
    /// whole minute.
    /// </summary>
    private static string FormatTime(DateTime value) =>
        AppHelpers.FormatTwoDigits(value.Hour) + ":" + AppHelpers.FormatTwoDigits(value.Minute);

    private void btnAddEvent_Click(object sender, EventArgs e)
    {
        // The new row is enabled and selected; selecting it can raise SelectionChanged, which
        // reads the period back into the same pickers.
        int row = gridEvents.Rows.Add(true, FormatDate(datEvStart.Value), FormatTime(timEvStart.Value), FormatDate(datEvEnd.Value), FormatTime(timEvEnd.Value));
        gridEvents.ClearSelection();
        gridEvents.Rows[row].Selected = true;
        btnDeleteEvent.Enabled = btnDeleteAllEvents.Enabled = true;
        isChanged = true;
    }

    private void btnDeleteEvent_Click(object sender, EventArgs e)
    {
        // Walks backwards so that removing a row does not shift the rows still to be checked.
        for (int i = gridEvents.Rows.Count - 1; i >= 0; i--)
        {
            if (gridEvents.Rows[i].Selected)
            {
                gridEvents.Rows.RemoveAt(i);
                isChanged = true;
            }
        }
        btnDeleteEvent.Enabled = btnDeleteAllEvents.Enabled = gridEvents.Rows.Count > 0;
    }

    private void btnDeleteAllEvents_Click(object sender, EventArgs e)
    {
        // An empty grid returns early, leaving isChanged as it was.
        if (gridEvents.Rows.Count == 0)
        {
            return;
        }
        gridEvents.Rows.Clear();
        btnDeleteEvent.Enabled = btnDeleteAllEvents.Enabled = false;
        isChanged = true;
    }

    /// <summary>The pickers show the period of the selected row.</summary>
    private void gridEvents_SelectionChanged(object sender, EventArgs e)
    {
        // With no selection, several rows selected, or a row whose text does not parse, the
        // pickers keep their values.
        if (gridEvents.SelectedRows.Count != 1 || !TryGetEventPeriod(gridEvents.SelectedRows[0].Index, out DateTime start, out DateTime end))
        {
            return;
        }
        datEvStart.Value = start;
        timEvStart.Value = start;
        datEvEnd.Value = end;
        timEvEnd.Value = end;
    }

    private void gridEvents_CellValueChanged(object sender, DataGridViewCellEventArgs e)
    {
        // RowIndex -1 is the header row; changes made before eventsLoaded is set are not user
        // edits.
        if (eventsLoaded && e.RowIndex >= 0)
        {
            isChanged = true;
        }
    }

    #endregion
}
