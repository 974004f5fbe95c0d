/*
 * Holds one intensity-duration-frequency rainfall curve set. For the ABC and AC kinds it stores
 * fitted power curves in `curves`; for the kinds accepted by UsesRainfallTable it stores a
 * rainfall table in `Rows`, with the column durations in `Durations`. Load parses a sectioned text
 * file line by line into these lists, RefreshGrid builds grid columns from them and fills the
 * rows, ReadFromGrid copies edits back, and SaveToFile writes the sections out again. Column 0
 * holds the Year value, column 1 the row colour and column 2 a selection flag. FixedColumnCount,
 * set while the columns are built, tells every grid reader where the parameter columns a, b and c
 * begin. Table rows that have no fitted parameters are fitted through RunCalculations when the
 * grid is filled.
 */
using Nevron.UI.WinForm.Controls;
using PCSWMM;
using PCSWMM.Enums;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

partial class IdfCurve : TObject
{
	internal const int ZeroCode = 0;
	internal const int OneCode = 1;
	internal const int TwoCode = 2;
	/// <summary>
	/// Index of the first parameter column. In the table layout the duration columns occupy 3 to
	/// FixedColumnCount-1, so with four durations it is 7. In the ABC/AC layout it is 3.
	/// InsertDuration and RemoveDuration shift it by one to keep it at the same boundary.
	/// </summary>
	internal int FixedColumnCount;
	const string FileExtension = ".txt";
	const string GeneralSection = "[General]";
	const string ParameterTableSection = "[Parameter Table]";
	const string RainfallTableSection = "[Rainfall Table]";
	const string ColorsSection = "[Colors]";
	/// <summary>
	/// Passed as the section name to IniFile.WriteSetting in SaveRowColor. The stream writer and
	/// Load use ColorsSection instead.
	/// </summary>
	const string ColorsKey = "Colors";
	/// <summary>
	/// Each key includes its '=' so that ParseGeneralLine can take the value with
	/// Substring(key.Length), and WriteGeneral can write key + value with no separator of its own.
	/// </summary>
	const string IntervalsKey = "Intervals (min)=";
	const string RainUnitsKey = "Rain Units=";
	const string TimeUnitsKey = "Time Units=";
	const string TypeKey = "Type=";
	const string UseAbcKey = "UseABC=";
	const string LowerLimitKey = "Lower Limit=";
	const string UpperLimitKey = "Upper Limit=";
	string name;
	string notes;
	string intensityUnits;
	string timeUnits;
	bool useAbc;
	string lowerLimit;
	string upperLimit;
	bool isCalculated;
	string sourcePath;
	IDFType kind;
	/// <summary>
	/// Fitted curves for the ABC and AC kinds. ReadAbcFromGrid leaves them sorted ascending by
	/// Year.
	/// </summary>
	List<PowerCurveFit> curves;
	/// <summary>
	/// Table rows for rainfall-table kinds. Each CurveSeries keeps its values by position, lined up
	/// with Durations, and has its own fitted Curve.
	/// </summary>
	protected List<CurveSeries> Rows;
	/// <summary>
	/// Table column durations in minutes. Position i matches grid column 3 + i and Values[i] of
	/// every row.
	/// </summary>
	internal List<double> Durations;
	internal String Name
	{
		get { return name; }
		set { name = value; }
	}
	internal String Notes
	{
		get { return notes; }
		set { notes = value; }
	}
	internal String IntensityUnits
	{
		get { return intensityUnits; }
		set { intensityUnits = value; }
	}
	/// <summary>
	/// Appends "/hr" to depth units, so "mm" shows as "mm/hr", while "mm/hr" or "in/hr" are
	/// returned unchanged.
	/// </summary>
	internal String DisplayIntensityUnits
	{
		get
		{
			if (NeedsHourSuffix)
			{
				return IntensityUnits + "/hr";
			}
			return IntensityUnits;
		}
	}
	/// <summary>
	/// True when the unit text has no '/', meaning stored values are depths over the duration
	/// rather than rates. ReadColumnSeries and GetValues use this flag to convert them to per-hour
	/// rates.
	/// </summary>
	internal bool NeedsHourSuffix
	{
		get { return IntensityUnits != null && IntensityUnits.IndexOf('/') < 0; }
	}
	internal String TimeUnits
	{
		get { return timeUnits; }
		set { timeUnits = value; }
	}
	internal bool UseAbc
	{
		get { return useAbc; }
		set { useAbc = value; }
	}
	/// <summary>
	/// Exact, case-sensitive match: "hr" is hourly, but "hrs" or "H" are not.
	/// </summary>
	internal bool IsHourly
	{
		get
		{
			return TimeUnits == "h" ||
				TimeUnits == "hr";
		}
	}
	internal String LowerLimit
	{
		get { return lowerLimit; }
		set { lowerLimit = value; }
	}
	internal String UpperLimit
	{
		get { return upperLimit; }
		set { upperLimit = value; }
	}
	internal bool IsCalculated
	{
		get { return isCalculated; }
		set { isCalculated = value; }
	}
	internal String SourcePath
	{
		get { return sourcePath; }
		private set { sourcePath = value; }
	}
	internal IDFType Kind
	{
		get { return kind; }
		set { kind = value; }
	}
	internal bool UsesRainfallTable
	{
		get
		{
			return Kind == IDFType.Tabular ||
				Kind == IDFType.NOAA ||
				Kind == IDFType.Canada;
		}
	}
	/// <summary>
	/// A new curve starts as an ABC set in minutes and millimetres, with empty lists for Load or
	/// InitializeDefaults to fill.
	/// </summary>
	internal IdfCurve()
	{
		Name = String.Empty;
		TimeUnits = "min";
		IntensityUnits = "mm";
		Kind = IDFType.ABC;
		UseAbc = true;
		curves = new List<PowerCurveFit>();
		Rows = new List<CurveSeries>();
		Durations = new List<double>();
		IsCalculated = false;
	}
	/// <summary>
	/// Maps each duration to its position in Durations. A repeated duration keeps its first
	/// position, so {5, 10, 5} gives {5→0, 10→1}.
	/// </summary>
	internal Dictionary<double, int> BuildDurationIndex()
	{
		Dictionary<double, int> durationIndex = new Dictionary<double, int>();
		for (int i = 0; i < Durations.Count; i++)
		{
			if (!durationIndex.ContainsKey(Durations[i]))
			{
				durationIndex.Add(Durations[i], i);
			}
		}
		return durationIndex;
	}
    /// <summary>
    /// For each standard duration that also appears in Durations, maps its minutes to its position
    /// in Durations. The int minutes are compared exactly with the doubles, so a stored 7.5 never
    /// matches. A standard value present twice in Durations reaches Add twice with the same key,
    /// and Dictionary.Add throws.
    /// </summary>
    internal Dictionary<int, int> BuildStandardDurationIndex()
    {
        var durationIndex = new Dictionary<int, int>();
        for (var i = 0; i < FormEventDurationAnalysis.DurationMinutes.Length; i++)
        {
            for (var j = 0; j < Durations.Count; j++)
            {
                if (FormEventDurationAnalysis.DurationMinutes[i] == Durations[j])
                {
                    durationIndex.Add(FormEventDurationAnalysis.DurationMinutes[i], j);
                }
            }
        }
        return durationIndex;
    }

    public override String ToString()
    {
        return Name;
    }
    /// <summary>
    /// When Name is empty the path comes from a save dialog. If the dialog is cancelled the path is
    /// null and SaveToFile returns without writing.
    /// </summary>
    internal void Save()
    {
        var path = GetFilePath();
        SaveToFile(path);
    }
    /// <summary>
    /// FileMode.Create truncates any existing file. [General] is written first because
    /// ParseParameterLine and SetColor branch on Kind, which must already be known when they are
    /// read. The rainfall table comes before the parameters because, for table kinds, parameter
    /// lines only fill rows that ParseRainfallLine has already created. Exceptions are shown in a
    /// dialog and not rethrown.
    /// </summary>
    internal void SaveToFile(String path)
    {
        try
        {
            if (string.IsNullOrEmpty(path))
            {
                return;
            }
            using (FileStream fileStream = new FileStream(path, FileMode.Create, FileAccess.Write))
            {
                using (StreamWriter streamWriter = AppHelpers.CreateStreamWriter(fileStream))
                {
                    WriteGeneral(streamWriter);
                    WriteRainfall(streamWriter);
                    WriteParameters(streamWriter);
                    WriteColors(streamWriter);
                }
            }
        }
        catch (Exception exception)
        {
            AppHelpers.ShowErrorDialog(exception, null);
        }
    }
    /// <summary>
    /// Only updates a file that already exists. The value is the colour's ARGB integer, the same
    /// form ParseColorLine reads back with Color.FromArgb.
    /// </summary>
    internal void SaveRowColor(DataGridViewRow row)
    {
        var returnPeriod = AppHelpers.ToIntOrZero(row.Cells[0].Value);
        var color = GetRowColor(row);
        var path = GetFilePath();
        if (File.Exists(path))
        {
			IniFile iniFile = new IniFile(path);
            iniFile.WriteSetting(ColorsKey, string.Concat(returnPeriod), string.Concat(color.ToArgb()));
        }
    }
    /// <summary>
    /// The cast fails when the cell is empty or holds something other than a Color. The fallback
    /// then takes the standard palette entry for the row index and stores it in the cell, so later
    /// reads succeed directly. A row beyond the palette, or a null row, yields Color.Empty.
    /// </summary>
    internal static Color GetRowColor(DataGridViewRow row)
    {
        var color = Color.Empty;
        try
        {
            color = (Color)row.Cells[1].Value;
        }
        catch
        {
            var palette = FormIDF.StandardColors();
            if (row != null && row.Index < palette.Length)
            {
                color = palette[row.Index];
                row.Cells[1].Value = color;
            }
        }

        return color;
    }
    /// <summary>
    /// Override point for derived types. It runs after the Intervals line and before the blank line
    /// that ends [General], so its lines are read back through ParseGeneralLine. There, lines that
    /// match no key and do not start with ';' are dropped.
    /// </summary>
    protected virtual void WriteExtraHeader(StreamWriter writer)
    {
    }
    /// <summary>
    /// Joins the durations with tabs, e.g. {5, 10, 15} gives "5\t10\t15", which ParseDurations
    /// splits again. It needs at least one entry; WriteGeneral calls it only when Count &gt; 0.
    /// </summary>
    String FormatDurations()
    {
        var joined = Durations[0].ToString();
        for (var i = 1; i < Durations.Count; i++)
        {
            joined = joined + "\t" + Durations[i];
        }
        return joined;
    }
    /// <summary>
    /// When column 0 is typed as a value type (AddYearColumn uses double), the Year comes from the
    /// cell. Otherwise it comes from ReturnPeriods at the same row index. Rows missing required
    /// parameters are skipped, and the list is re-sorted by Year afterwards.
    /// </summary>
    void ReadAbcFromGrid(DataGridView grid)
    {
        var hasYearValues = false;
        if (grid.Columns[0].ValueType != null)
        {
            hasYearValues = grid.Columns[0].ValueType.IsValueType;
        }
        curves.Clear();
        for (var i = 0; i < grid.Rows.Count; i++)
        {
            if (IsRowComplete(grid.Rows[i]))
            {
                var curve = new PowerCurveFit();
                if (hasYearValues)
                {
                    curve.SetYear(grid.Rows[i].Cells[0].Value);
                }
                else
                {
                    curve.Year = FormEventDurationAnalysis.ReturnPeriods[i];
                }
                curve.ReadFromRow(grid.Rows[i], this);
                curve.Color = GetRowColor(grid.Rows[i]);
                curves.Add(curve);
            }
        }
        SortCurves();
    }
    /// <summary>
    /// Exchange sort, ascending by Year. It swaps only when an earlier Year is strictly greater.
    /// </summary>
    void SortCurves()
    {
        for (var i = 0; i < curves.Count - 1; i++)
        {
            for (var j = i + 1; j < curves.Count; j++)
            {
                if (curves[i].Year > curves[j].Year)
                {
                    var curve = curves[i];
                    curves[i] = curves[j];
                    curves[j] = curve;
                }
            }
        }
    }
    /// <summary>
    /// The ABC and AC kinds read fitted parameters. Every other kind reads the table layout.
    /// </summary>
    internal void ReadFromGrid(DataGridView grid)
    {
        if (Kind == IDFType.AC || Kind == IDFType.ABC)
        {
            ReadAbcFromGrid(grid);
            return;
        }
        ReadTableFromGrid(grid);
    }
    /// <summary>
    /// Durations are re-read from the headers first, so Values built below line up with them. A row
    /// whose column 0 is empty or not a number, such as the grid's new-row line, is skipped.
    /// </summary>
    void ReadTableFromGrid(DataGridView grid)
    {
        Rows.Clear();
        ReadDurationsFromGrid(grid);
        var isValueType = FormIDF.IsValueTypeColumn(grid);
        for (var i = 0; i < grid.Rows.Count; i++)
        {
            double year;
            if (grid.Rows[i].Cells[0].Value != null && AppHelpers.TryToDouble(grid.Rows[i].Cells[0].Value, out year))
            {
                var series = CreateRowFromGridRow(grid.Rows[i], isValueType);
                Rows.Add(series);
            }
        }
        SortRows();
    }
    /// <summary>
    /// Duration values come from columns 3 to FixedColumnCount-1, one per entry of Durations. Empty
    /// or non-numeric cells become zero.
    /// </summary>
    internal CurveSeries CreateRowFromGridRow(DataGridViewRow row, bool isValueType)
    {
        var series = new CurveSeries(this);
        series.Curve.Year = FormIDF.ReadRowDuration(row, isValueType);
        series.Curve.Color = GetRowColor(row);
        series.Curve.ReadFromRow(row, this);
        for (var i = 3; i < FixedColumnCount; i++)
        {
            series.Values.Add(AppHelpers.ToDoubleOrZero(row.Cells[i].Value));
        }
        return series;
    }
    void SortRows()
    {
        for (var i = 0; i < Rows.Count - 1; i++)
        {
            for (var j = i + 1; j < Rows.Count; j++)
            {
                if (Rows[i].Curve.Year > Rows[j].Curve.Year)
                {
                    var series = Rows[i];
                    Rows[i] = Rows[j];
                    Rows[j] = series;
                }
            }
        }
    }
    /// <summary>
    /// A single CurveParameterSearch, built from the current durations, is shared by every row's
    /// Fit. The progress bar advances once per row. The cursor is reset in finally even if a fit
    /// throws, but IsCalculated is set only when the loop completes.
    /// </summary>
    internal void RunCalculations()
    {
        var search = new CurveParameterSearch(CreateCalculationInput());
        AppHelpers.ShowWaitCursor();
        try
        {
            FormMain mainForm = AppContext.MainForm;
            mainForm.SetProgressBar(Localizer2.GetLocalizedString("4912"), Rows.Count);
            for (var i = 0; i < Rows.Count; i++)
            {
                Rows[i].Fit(search);
                mainForm.Step(i + 1);
            }
            mainForm.CloseBar();
        }
        finally
        {
            AppHelpers.ResetCursor();
        }
        IsCalculated = true;
    }
    /// <summary>
    /// ToArray copies the durations, so the search is unaffected by later changes to Durations.
    /// </summary>
    internal PeriodAnalysis CreateCalculationInput()
    {
        return new PeriodAnalysis
        {
            showLabels = true,
            durationMinutes = Durations.ToArray()
        };
    }
    /// <summary>
    /// The loop also stops at the grid's column count, so a FixedColumnCount that runs past the
    /// existing columns does not index beyond them.
    /// </summary>
    void ReadDurationsFromGrid(DataGridView grid)
    {
        Durations.Clear();
        for (var i = 3; i < FixedColumnCount; i++)
        {
            if (i >= grid.Columns.Count)
            {
                break;
            }
            var duration = ParseDurationMinutes(grid.Columns[i].HeaderText);
            Durations.Add(duration);
        }
    }
    /// <summary>
    /// Splits a header at the first character that is neither a digit nor '.', and scales the
    /// number to minutes by the unit text. For example, "1.5 hr" gives 90, "2-days" gives 2880, and
    /// "15 min" gives 15 unless "min" equals one of the localized unit strings. A header made only
    /// of digits and dots never enters the parsing branch and returns 0; callers treat 0 as "not a
    /// duration column". A null header throws at header.Length.
    /// </summary>
    internal static double ParseDurationMinutes(String header)
    {
        var minutes = 0.0;
        String unit = null;
        header = header?.Trim();
        int unitStart;
        for (unitStart = 0; unitStart < header.Length; unitStart++)
        {
            if (!Char.IsDigit(header[unitStart]) && header[unitStart] != '.')
            {
                break;
            }
        }
        // Because the header was trimmed, the unit text here ends in a non-space character and
        // stays non-empty after Trim, so unit[0] can be read. The unit is lower-cased, so the hour
        // and day lists also match "HR" or "Days". Only one leading '-' or '_' and one trailing
        // ':' are removed.
        if (unitStart < header.Length)
        {
            minutes = AppHelpers.ParseDoubleOrZero(header.Substring(0, unitStart));
            unit = header.Substring(unitStart).ToLower().Trim();
            if (unit[0] == '-' || unit[0] == '_')
            {
                unit = unit.Substring(1);
            }
            if (unit.EndsWith(":"))
            {
                unit = unit.Substring(0, unit.Length - 1);
            }
        }
        if (unit != null)
        {
            // Hour words multiply by 60. Day words, in either the fixed list or the localized
            // strings, multiply by 1440. Any other unit leaves the number unchanged as minutes.
            if (!(unit == "h") && !(unit == "hr") && !(unit == "hrs") && !(unit == "hour") && !(unit == "hours"))
            {
                if (AppHelpers.EqualsIgnoreCaseTrimmed(unit, Localizer2.GetLocalizedString("4296")))
                {
                    minutes *= 60.0;
                }
                else
                {
                    if (!(unit == "day") && !(unit == "days"))
                    {
                        if (AppHelpers.EqualsIgnoreCaseTrimmed(unit, Localizer2.GetLocalizedString("913")) || AppHelpers.EqualsIgnoreCaseTrimmed(unit, Localizer2.GetLocalizedString("4169")))
                        {
                            minutes = minutes * 60.0 * 24.0;
                        }
                    }
                    else
                    {
                        minutes = minutes * 60.0 * 24.0;
                    }
                }
            }
            else
            {
                minutes *= 60.0;
            }
        }
        return minutes;
    }
    /// <summary>
    /// Needs the Year cell and the first and third parameter cells. The middle cell is required
    /// only for ABC, because the AC layout hides that column and labels the third one "b".
    /// </summary>
    bool IsRowComplete(DataGridViewRow row)
    {
        if (row.Cells[0].Value == null)
        {
            return false;
        }
        if (row.Cells[FixedColumnCount].Value == null)
        {
            return false;
        }
        if (row.Cells[FixedColumnCount + 1].Value == null && Kind == IDFType.ABC)
        {
            return false;
        }
        if (row.Cells[FixedColumnCount + 2].Value == null)
        {
            return false;
        }
        return true;
    }
    /// <summary>
    /// The grid is sorted by column 0 first, so each series lists years in ascending order. Table
    /// kinds take their series from the duration columns 3 to FixedColumnCount-1, and ABC/AC from
    /// the computed columns after the three parameter columns. Other kinds add nothing. Keys are
    /// whole minutes; a key already present, including one the caller put in, is not replaced.
    /// Columns whose header parses to 0 are skipped.
    /// </summary>
    internal void FillSeriesData(Dictionary<int, List<Tuple<double, double>>> seriesData, ScrollableDataGridView grid)
    {
        grid.Sort(grid.Columns[0], ListSortDirection.Ascending);
        int minutes;
        if (Kind != IDFType.ABC && Kind != IDFType.AC)
        {
            if (Kind != IDFType.ABC)
            {
                if (UsesRainfallTable)
                {
                    var tableYears = ReadYears(grid);
                    for (var i = 3; i < FixedColumnCount; i++)
                    {
                        var tableSeries = ReadColumnSeries(grid, tableYears, i, out minutes);
                        if (minutes > 0 && !seriesData.ContainsKey(minutes))
                        {
                            seriesData.Add(minutes, tableSeries);
                        }
                    }
                }
                return;
            }
        }
        var years = ReadYears(grid);
        for (int j = FixedColumnCount + 3; j < grid.Columns.Count; j++)
        {
            var columnSeries = ReadColumnSeries(grid, years, j, out minutes);
            if (minutes > 0 && !seriesData.ContainsKey(minutes))
            {
                seriesData.Add(minutes, columnSeries);
            }
        }
    }
    /// <summary>
    /// One entry per grid row, with empty cells as 0, so indexes match the row indexes used in
    /// ReadColumnSeries.
    /// </summary>
    System.Collections.Generic.List<double> ReadYears(ScrollableDataGridView grid)
    {
        var years = new List<double>();
        for (int i = 0; i < grid.Rows.Count; i++)
        {
            years.Add(AppHelpers.ToDoubleOrZero(grid.Rows[i].Cells[0].Value));
        }
        return years;
    }
    /// <summary>
    /// Pairs each row's Year with its value in the given column. With depth units, a value is
    /// turned into a rate: 12 mm in a 30-minute column becomes 12 * 60 / 30 = 24. The minutes are
    /// truncated to int, so "7.5 min" gives 7. A header that parses to 0 returns an empty list.
    /// </summary>
    List<Tuple<double, double>> ReadColumnSeries(ScrollableDataGridView grid, List<double> years, int columnIndex, out int minutes)
    {
        double value;
        var series = new List<Tuple<double, double>>();
        minutes = (int)ParseDurationMinutes(grid.Columns[columnIndex].HeaderText);
        if (minutes > 0)
        {
            for (int i = 0; i < grid.Rows.Count; i++)
            {
                value = AppHelpers.ToDoubleOrZero(grid.Rows[i].Cells[columnIndex].Value);
                if (NeedsHourSuffix)
                {
                    value = value * 60.0 / minutes;
                }
                series.Add(new Tuple<double, double>(years[i], value));
            }
        }
        return series;
    }
    /// <summary>
    /// Rows are cleared before the columns are rebuilt. CreateColumns sets the FixedColumnCount
    /// that the fill methods then index with.
    /// </summary>
    internal void RefreshGrid(ScrollableDataGridView grid)
    {
        grid.Rows.Clear();
        CreateColumns(grid);
        if (Kind != IDFType.ABC && Kind != IDFType.AC)
        {
            FillTableRows(grid);
        }
        else
        {
            FillAbcRows(grid);
        }
        AutoSizeColumns(grid);
    }
    /// <summary>
    /// Gives every column the same width: the client width less the scrollbar, divided by the
    /// column count, clamped to 42–100. For example, 800 wide with a 17 scrollbar and 10 columns
    /// gives 78. This overrides the header-based widths that callers set just before.
    /// </summary>
    internal static void AutoSizeColumns(ScrollableDataGridView grid)
    {
        var width = (grid.Width - grid.ScrollBarWidth) / grid.Columns.Count;
        width = Math.Max(width, 42);
        width = Math.Min(width, 100);
        for (var i = 0; i < grid.Columns.Count; i++)
        {
            grid.Columns[i].Width = width;
        }
    }
    void CreateColumns(ScrollableDataGridView grid)
    {
        if (Kind == IDFType.ABC || Kind == IDFType.AC)
        {
            CreateAbcColumns(grid);
        }
        else
        {
            CreateTableColumns(grid);
        }
    }
    /// <summary>
    /// FixedColumnCount is taken after the duration columns and before a, b, c, so it marks the
    /// first parameter column. Columns from there on, including the extra one, become read-only,
    /// while the year and duration columns stay editable.
    /// </summary>
    void CreateTableColumns(ScrollableDataGridView grid)
    {
        grid.Columns.Clear();
        AddYearColumn(grid);
        ScenarioProperties.AddButtonColumn(grid);
        ScenarioProperties.AddCheckBoxColumn(grid);
        AddDurationColumns(grid);
        FixedColumnCount = grid.Columns.Count;
        AddParameterColumns(grid);
        AddExtraColumn(grid);
        grid.AutoResizeColumns(DataGridViewAutoSizeColumnsMode.ColumnHeader);
        AutoSizeColumns(grid);
        MakeColumnsReadOnly(grid, FixedColumnCount);
    }
    /// <summary>
    /// The column after a, b and c. ReadPoint reads it as Intercept for table kinds.
    /// </summary>
    void AddExtraColumn(ScrollableDataGridView grid)
    {
        DataGridViewTextBoxColumn dataGridViewTextBoxColumn = new DataGridViewTextBoxColumn();
        dataGridViewTextBoxColumn.Name = "col" + grid.Columns.Count;
        dataGridViewTextBoxColumn.HeaderText = FormEventDurationAnalysis.GetAbcSubgroupLabels()[4];
        dataGridViewTextBoxColumn.ValueType = typeof(double);
        dataGridViewTextBoxColumn.HeaderCell.Style.Alignment = DataGridViewContentAlignment.MiddleCenter;
        grid.Columns.Add(dataGridViewTextBoxColumn);
    }
    /// <summary>
    /// Headers come from FormatDurationLabel, which ReadDurationsFromGrid turns back into minutes
    /// through ParseDurationMinutes.
    /// </summary>
    void AddDurationColumns(ScrollableDataGridView grid)
    {
        var index = 0;
        while (index < Durations.Count)
        {
            var dataGridViewTextBoxColumn = new DataGridViewTextBoxColumn();
            dataGridViewTextBoxColumn.Name = "col" + index;
            dataGridViewTextBoxColumn.HeaderText = FormatDurationLabel(Durations[index]);
            dataGridViewTextBoxColumn.ValueType = typeof(double);
            dataGridViewTextBoxColumn.HeaderCell.Style.Alignment = DataGridViewContentAlignment.MiddleCenter;
            grid.Columns.Add(dataGridViewTextBoxColumn);
            index++;
        }
    }
    /// <summary>
    /// Up to 60 minutes the label uses minutes, up to 1440 it uses hours, and beyond that days. So
    /// 90 passes 1.5 under the hour key, and 2880 passes 2 under the day key.
    /// </summary>
    internal static string FormatDurationLabel(double minutes)
    {
        if (minutes <= 60.0)
        {
            return FormatDurationLabel("5293", minutes, minutes);
        }
        if (minutes <= 1440.0)
        {
            return FormatDurationLabel("4875", minutes / 60.0, minutes);
        }
        return FormatDurationLabel("1245", minutes / 60.0 / 24.0, minutes);
    }
    /// <summary>
    /// The headers are read back as durations (ParseDurationMinutes). Where the format text is
    /// absent, the header is the duration in hours ("1.5 hr"), or in days past a day ("2 days"), in
    /// the other of the two where that one doesn't read back to the same minutes.
    /// </summary>
    static string FormatDurationLabel(string formatKey, double value, double minutes)
    {
        string format = Localizer2.GetLocalizedString(formatKey);
        if (format.Length > 0)
        {
            return string.Format(format, value);
        }
        // "R" writes enough digits for the text to parse back to the same double. For 90 minutes
        // the candidates are "1.5 hr" and "0.0625 days", and the first reads back as 90.
        string[] labels = { (minutes / 60.0).ToString("R") + " hr", (minutes / 1440.0).ToString("R") + " days" };
        if (minutes > 1440.0)
        {
            Array.Reverse(labels);
        }
        return ParseDurationMinutes(labels[0]) == minutes ? labels[0] : labels[1];
    }
    /// <summary>
    /// FixedColumnCount is 3 here. The count taken after the a, b, c columns makes only the
    /// computed standard-duration columns read-only, so the parameters stay editable.
    /// </summary>
    private void CreateAbcColumns(ScrollableDataGridView grid)
    {
        grid.Columns.Clear();
        AddYearColumn(grid);
        ScenarioProperties.AddButtonColumn(grid);
        ScenarioProperties.AddCheckBoxColumn(grid);
        FixedColumnCount = grid.Columns.Count;
        AddParameterColumns(grid);
        int count = grid.Columns.Count;
        AddStandardDurationColumns(grid);
        grid.AutoResizeColumns(DataGridViewAutoSizeColumnsMode.ColumnHeader);
        IdfCurve.AutoSizeColumns(grid);
        MakeColumnsReadOnly(grid, count);
    }
    /// <summary>
    /// One cloned style object is shared by every affected column. Its background comes from the
    /// NUIManager palette.
    /// </summary>
    void MakeColumnsReadOnly(ScrollableDataGridView grid, int firstColumn)
    {
        var cellStyle = grid.DefaultCellStyle.Clone();
        cellStyle.BackColor = NUIManager.Palette.Control;
        for (var i = firstColumn; i < grid.Columns.Count; i++)
        {
            grid.Columns[i].DefaultCellStyle = cellStyle;
            grid.Columns[i].ReadOnly = true;
        }
    }
    /// <summary>
    /// One computed column per standard duration label. FillAbcRows writes into these through
    /// WriteCells, starting at FixedColumnCount + 3.
    /// </summary>
    void AddStandardDurationColumns(ScrollableDataGridView grid)
    {
        for (var i = 0; i < FormEventDurationAnalysis.GetDurationLabels().Length; i++)
        {
            var dataGridViewTextBoxColumn = new DataGridViewTextBoxColumn();
            dataGridViewTextBoxColumn.Name = "col" + i;
            dataGridViewTextBoxColumn.HeaderText = FormEventDurationAnalysis.GetDurationLabels()[i];
            dataGridViewTextBoxColumn.ValueType = typeof(Double);
            dataGridViewTextBoxColumn.CellTemplate.Style.Alignment = DataGridViewContentAlignment.MiddleCenter;
            grid.Columns.Add(dataGridViewTextBoxColumn);
        }
    }
    /// <summary>
    /// AC has only a coefficient and an exponent (ParseParameterLine sets its Offset to 0). So the
    /// middle column is hidden, and the third column, which holds the exponent, is labelled "b".
    /// Table kinds hide the middle column too when UseAbc is false. The names "col0" to "col2" do
    /// not depend on where the columns land.
    /// </summary>
    void AddParameterColumns(ScrollableDataGridView grid)
    {
        var parameterNames = new String[]
        {
            "a",
            "b",
            "c"
        };
        var columns = grid.Columns.Count;
        var namePrefix = "col";
        for (var i = 0; i < parameterNames.Length; i++)
        {
            var dataGridViewTextBoxColumn = new DataGridViewTextBoxColumn();
            dataGridViewTextBoxColumn.Name = namePrefix + i;
            dataGridViewTextBoxColumn.HeaderText = parameterNames[i];
            dataGridViewTextBoxColumn.ValueType = typeof(double);
            dataGridViewTextBoxColumn.HeaderCell.Style.Alignment = DataGridViewContentAlignment.MiddleCenter;
            grid.Columns.Add(dataGridViewTextBoxColumn);
        }
        if (Kind == IDFType.AC)
        {
            grid.Columns[columns + 1].Visible = false;
            grid.Columns[columns + 2].HeaderText = "b";
            return;
        }
        if (UsesRainfallTable && !UseAbc)
        {
            grid.Columns[columns + 1].Visible = false;
        }
    }
    /// <summary>
    /// The double ValueType is what makes ReadAbcFromGrid read the Year from the cell instead of
    /// from ReturnPeriods.
    /// </summary>
    void AddYearColumn(ScrollableDataGridView grid)
    {
        var dataGridViewTextBoxColumn = new DataGridViewTextBoxColumn();
        dataGridViewTextBoxColumn.Name = "col" + grid.Columns.Count;
        dataGridViewTextBoxColumn.HeaderText = Localizer2.GetLocalizedString("4742");
        dataGridViewTextBoxColumn.ValueType = typeof(Double);
        grid.Columns.Add(dataGridViewTextBoxColumn);
    }
    /// <summary>
    /// Every curve row starts selected in column 2. Parameters go to FixedColumnCount to
    /// FixedColumnCount+2, and WriteCells fills the computed columns after them, using the hourly
    /// flag.
    /// </summary>
    void FillAbcRows(DataGridView grid)
    {
        if (curves.Count > 0)
        {
            var isHourly = IsHourly;
            grid.Rows.Add(curves.Count);
            for (var i = 0; i < curves.Count; i++)
            {
                grid.Rows[i].Cells[0].Value = curves[i].Year;
                grid.Rows[i].Cells[1].Value = curves[i].Color;
                grid.Rows[i].Cells[2].Value = true;
                grid.Rows[i].Cells[FixedColumnCount].Value = curves[i].Coefficient;
                grid.Rows[i].Cells[FixedColumnCount + 1].Value = curves[i].Offset;
                grid.Rows[i].Cells[FixedColumnCount + 2].Value = curves[i].Exponent;
                curves[i].WriteCells(grid.Rows[i], FixedColumnCount + 3, isHourly);
            }
        }
    }
    /// <summary>
    /// On failure the out value is a new, empty PowerCurveFit rather than null. Years are matched
    /// by exact double equality. Kinds that are neither ABC/AC nor table-based always return false.
    /// </summary>
    internal bool TryGetPoint(double year, out PowerCurveFit curve)
    {
        curve = new PowerCurveFit();
        if (Kind == IDFType.ABC || Kind == IDFType.AC)
        {
            for (var i = 0; i < curves.Count; i++)
            {
                if (curves[i].Year == year)
                {
                    curve = curves[i];
                    return true;
                }
            }
            return false;
        }
        if (!UsesRainfallTable)
        {
            return false;
        }
        var series = FindRow(year);
        if (series == null)
        {
            return false;
        }
        curve = series.Curve;
        return true;
    }
    /// <summary>
    /// Scans the whole list, so when two rows share a Year the last one is returned. FindRowByYear
    /// returns the first.
    /// </summary>
    internal CurveSeries FindRow(double year)
    {
        CurveSeries result = null;
        if (UsesRainfallTable)
        {
            for (int i = 0; i < Rows.Count; i++)
            {
                if (Rows[i].Curve.Year == year)
                {
                    result = Rows[i];
                }
            }
        }
        return result;
    }
    /// <summary>
    /// Returns null with a formatted message when no row or curve has that Year. Otherwise table
    /// kinds return the row's adjusted values, and ABC/AC kinds sample the fitted curve.
    /// </summary>
    internal double[] GetValues(double year, out String message)
    {
        message = null;
        if (UsesRainfallTable)
        {
            CurveSeries series = FindRow(year);
            if (series == null)
            {
                message = String.Format(Localizer2.GetLocalizedString("2874"), Localizer2.GetLocalizedString("4881"), year);
                return null;
            }
            return series.GetAdjustedValues(this, NeedsHourSuffix);
        }
        PowerCurveFit curve;
        if (!TryGetPoint(year, out curve))
        {
            message = String.Format(Localizer2.GetLocalizedString("2874"), Localizer2.GetLocalizedString("4881"), year);
            return null;
        }
        return curve.SampleCurve(NeedsHourSuffix, IsHourly);
    }
    /// <summary>
    /// One label per row or curve, made from its Year, so a Year of 10 gives "10". Kinds that are
    /// neither ABC/AC nor table-based return null.
    /// </summary>
    internal String[] GetDurationLabels()
    {
        String[] labels = null;
        if (Kind != IDFType.ABC && Kind != IDFType.AC)
        {
            if (UsesRainfallTable)
            {
                labels = new String[Rows.Count];
                for (int i = 0; i < Rows.Count; i++)
                {
                    labels[i] = string.Empty + Rows[i].Curve.Year;
                }
            }
        }
        else
        {
            labels = new String[curves.Count];
            int index = 0;
            while (index < curves.Count)
            {
                labels[index] = string.Empty + curves[index].Year;
                index++;
            }
        }
        return labels;
    }
    /// <summary>
    /// Unfitted rows are fitted before the grid rows are added, so the parameter columns show
    /// computed values.
    /// </summary>
    private void FillTableRows(DataGridView grid)
    {
        if (Rows.Count > 0)
        {
            if (NeedsCalculation())
            {
                RunCalculations();
            }
            grid.Rows.Add(Rows.Count);
            for (int i = 0; i < Rows.Count; i++)
            {
                Rows[i].WriteToGrid(grid, i);
            }
        }
    }
    /// <summary>
    /// A row whose coefficient and exponent are both 0 counts as unfitted. That is the state
    /// ParseRainfallLine leaves when no parameter line filled the row.
    /// </summary>
    bool NeedsCalculation()
    {
        for (int i = 0; i < Rows.Count; i++)
        {
            if (Rows[i].Curve.Coefficient == 0.0 && Rows[i].Curve.Exponent == 0.0)
            {
                return true;
            }
        }
        return false;
    }
    /// <summary>
    /// Lines before the first section header are ignored because section starts at -1. Headers must
    /// match exactly, with no surrounding spaces. The lists are cleared first so a reload replaces
    /// the old content. SourcePath is set even when loading fails. The result is false when the
    /// file is missing, when the units fail validation (a message is shown), or on an exception (a
    /// dialog is shown).
    /// </summary>
    internal bool Load(String path)
    {
        int section = -1;
        try
        {
            SourcePath = path;
            // 如果文件存在，则解析文件
            if (!string.IsNullOrEmpty(path) && File.Exists(path))
            {
                curves.Clear();
                Rows.Clear();
                Durations.Clear();

                Name = Path.GetFileNameWithoutExtension(path);

                using (var fileStream = new FileStream(path, FileMode.Open, FileAccess.Read))
                {
                    using (StreamReader streamReader = new StreamReader(fileStream, AppHelpers.DefaultEncoding()))
                    {
                        while (!streamReader.EndOfStream)
                        {
                            var line = streamReader.ReadLine();
                            if (!string.IsNullOrEmpty(line))
                            {
                                if (line == GeneralSection)
                                {
                                    section = 0;
                                }
                                else if (line == ParameterTableSection)
                                {
                                    section = 1;
                                }
                                else if (line == RainfallTableSection)
                                {
                                    section = 2;
                                }
                                else if (line == ColorsSection)
                                {
                                    section = 3;
                                }
                                else if (section == 0)
                                {
                                    ParseGeneralLine(line);
                                }
                                else if (section == 1)
                                {
                                    ParseParameterLine(line);
                                }
                                else if (section == 2)
                                {
                                    ParseRainfallLine(line);
                                }
                                else if (section == 3)
                                {
                                    ParseColorLine(line);
                                }
                            }
                        }
                    }
                }
                // Files without an Intervals line, as written for ABC and AC kinds with no
                // durations, get the standard durations.
                if (Durations.Count == 0)
                {
                    for (var i = 0; i < FormEventDurationAnalysis.DurationMinutes.Length; i++)
                    {
                        Durations.Add(FormEventDurationAnalysis.DurationMinutes[i]); // 降水的时间段
                    }
                }

                String message; // 判断降水单位是否正确
                if (ValidateUnits(out message))
                {
                    return true;
                }
                else
                {
                    FormMessage.ShowTextWithIcon(message, MessageBoxIcon.Hand);
                    return false;
                }
            }
            return false;
        }
        catch (Exception exception)
        {
            AppHelpers.ShowErrorDialog(exception, null);
        }
        return false;
    }

    /// <summary>
    /// Accepts only these four exact, case-sensitive spellings, so "MM" or "mm/h" fail. The message
    /// joins a localized format, a separator and the bad units, then formats that with Name.
    /// </summary>
    internal bool ValidateUnits(out String message)
    {
        message = null;
        if (IntensityUnits != "mm/hr" &&
            IntensityUnits != "in/hr" &&
            IntensityUnits != "mm" &&
            IntensityUnits != "in")
        {
            message = String.Format(Localizer2.GetLocalizedString("9678") + AppConstants.ColonSeparator() + IntensityUnits, Name);
            return false;
        }
        else
        {
            return true;
        }
    }
    internal bool IsMetric()
    {
        return IntensityUnits == "mm/hr" || IntensityUnits == "mm";
    }
    /// <summary>
    /// A line such as "10=-16776961" sets the colour of Year 10 from the ARGB integer. A line
    /// starting with '=' is skipped, and a Year with no matching row or curve is ignored by
    /// SetColor.
    /// </summary>
    void ParseColorLine(String line)
    {
        int equalsIndex = line.IndexOf('=');
        if (equalsIndex > 0)
        {
            double year = AppHelpers.ParseDoubleOrZero(line.Substring(0, equalsIndex));
            line = line.Substring(equalsIndex + 1);
            Color color = Color.FromArgb(AppHelpers.ToIntOrZero(line));
            SetColor(year, color);
        }
    }
    /// <summary>
    /// Only the first entry with that exact Year gets the colour. Kinds that are neither ABC/AC nor
    /// table-based are ignored.
    /// </summary>
    void SetColor(double year, Color color)
    {
        if (Kind != IDFType.ABC && Kind != IDFType.AC)
        {
            if (UsesRainfallTable)
            {
                for (var i = 0; i < Rows.Count; i++)
                {
                    if (Rows[i].Curve.Year == year)
                    {
                        Rows[i].Curve.Color = color;
                        return;
                    }
                }
            }
            return;
        }
        for (var num = 0; num < curves.Count; num++)
        {
            if (curves[num].Year == year)
            {
                curves[num].Color = color;
                return;
            }
        }
    }
    /// <summary>
    /// Keys are matched as exact prefixes, in this order. The limits keep their raw, untrimmed
    /// text. Any other line goes to ParseNoteLine, which keeps it only if it starts with ';'.
    /// </summary>
    void ParseGeneralLine(String line)
    {
        if (line.StartsWith(TypeKey))
        {
            var type = ParseKind(line.Substring(TypeKey.Length));
            Kind = type;
            return;
        }
        if (line.StartsWith(RainUnitsKey))
        {
            var units = line.Substring(RainUnitsKey.Length);
            IntensityUnits = units?.Trim();
            return;
        }
        if (line.StartsWith(TimeUnitsKey))
        {
            var units = line.Substring(TimeUnitsKey.Length);
            TimeUnits = units?.Trim();
            return;
        }
        if (line.StartsWith(LowerLimitKey))
        {
            var limit = line.Substring(LowerLimitKey.Length);
            LowerLimit = limit;
            return;
        }
        if (line.StartsWith(UpperLimitKey))
        {
            var limit = line.Substring(UpperLimitKey.Length);
            UpperLimit = limit;
            return;
        }
        if (line.StartsWith(IntervalsKey))
        {
            ParseDurations(line.Substring(IntervalsKey.Length));
            return;
        }
        if (line.StartsWith(UseAbcKey))
        {
            UseAbc = AppHelpers.ToBoolOrFalse(line.Substring(UseAbcKey.Length));
            return;
        }
        ParseNoteLine(line);
    }
    /// <summary>
    /// Note lines are joined with CRLF, matching the line-break split that WriteGeneral uses before
    /// prefixing ';'.
    /// </summary>
    void ParseNoteLine(String line)
    {
        if (line != null && line.Length > 0 && line[0] == ';')
        {
            line = line.Substring(1);
            if (Notes == null)
            {
                Notes = line;
                return;
            }
            Notes = Notes + "\r\n" + line;
        }
    }
    // 传入的是一行 数据
    void ParseDurations(String line)
    {
        char[] separator = {
            '\t'
        };
        // Each tab-separated token becomes one duration in order, replacing the current list. So
        // "5\t10\t15" gives three durations.
        var tokens = line.Split(separator);

        Durations.Clear();
        for (var i = 0; i < tokens.Length; i++)
        {
            var duration = AppHelpers.ParseDoubleOrZero(tokens[i]);
            Durations.Add(duration);
        }
    }
    /// <summary>
    /// Expects an IDFType member name as written by WriteGeneral. Text that Enum.Parse rejects
    /// makes the curve an ABC set.
    /// </summary>
    IDFType ParseKind(String text)
    {
        IDFType result;
        try
        {
            result = (IDFType)Enum.Parse(typeof(IDFType), text);
        }
        catch
        {
            result = IDFType.ABC;
        }
        return result;
    }
    void ParseParameterLine(String line)
    {
        int separatorIndex = line.IndexOf('=');
        if (separatorIndex > 0)
        {
            PowerCurveFit curve = new PowerCurveFit();
            String key = line.Substring(0, separatorIndex);
            line = line.Substring(separatorIndex + 1);
            separatorIndex = key.IndexOf(' ');
            if (separatorIndex <= 0)
            {
                return;
            }
            curve.SetYear(key.Substring(0, separatorIndex));
            char[] separator = {
                '\t'
            };
            string[] values = line.Split(separator);
            if (Kind == IDFType.ABC)
            {
                if (values.Length == 3)
                {
                    curve.Coefficient = AppHelpers.ParseDoubleOrZero(values[0]);
                    curve.Offset = AppHelpers.ParseDoubleOrZero(values[1]);
                    curve.Exponent = AppHelpers.ParseDoubleOrZero(values[2]);
                    curve.Color = GetDefaultColor(curves.Count);
                    curves.Add(curve);
                    return;
                }
            }
            else
            {
                if (Kind == IDFType.AC)
                {
                    if (values.Length == 2)
                    {
                        curve.Coefficient = AppHelpers.ParseDoubleOrZero(values[0]);
                        curve.Offset = 0.0;
                        curve.Exponent = AppHelpers.ParseDoubleOrZero(values[1]);
                        curve.Color = GetDefaultColor(curves.Count);
                        curves.Add(curve);
                        return;
                    }
                }
                else
                {
                    CurveSeries series = FindRowByYear(curve.Year);
                    if (series != null && values.Length == 4)
                    {
                        series.Curve.Coefficient = AppHelpers.ParseDoubleOrZero(values[0]);
                        series.Curve.Offset = AppHelpers.ParseDoubleOrZero(values[1]);
                        series.Curve.Exponent = AppHelpers.ParseDoubleOrZero(values[2]);
                        series.Curve.Intercept = AppHelpers.ParseDoubleOrZero(values[3]);
                    }
                }
            }
        }
    }
    // 搜索ref 时没有找到，返回空值
    CurveSeries FindRowByYear(double year)
    {
        // Returns the first row with that exact Year, or null when there is none.
        var i = 0;
        while (i < Rows.Count)
        {
            if (Rows[i].Curve.Year == year)
            {
                return Rows[i];
            }
            i++;
        }
        return null;
    }
    // 需要load 降雨数据
    void ParseRainfallLine(String line)
    {
        // The row is added before the key is checked. A key without a space makes Substring(0, -1)
        // throw, and the exception ends the whole Load in its catch. Values are added in file
        // order, matching Durations by position.
        int separatorIndex = line.IndexOf('=');
        if (separatorIndex > 0)
        {
            CurveSeries series = AddRow();
            String key = line.Substring(0, separatorIndex);
            line = line.Substring(separatorIndex + 1);
            separatorIndex = key.IndexOf(' ');
            series.Curve.SetYear(key.Substring(0, separatorIndex));
            char[] separator = {
                '\t'
            };
            string[] values = line.Split(separator);
            for (int i = 0; i < values.Length; i++)
            {
                double value = AppHelpers.ParseDoubleOrZero(values[i]);
                series.Values.Add(value);
            }
        }
    }
    /// <summary>
    /// Palette entries are used by index; past the end of the palette, AppHelpers.NextPaletteColor
    /// supplies the colour.
    /// </summary>
    protected Color GetDefaultColor(int index)
    {
        Color[] palette = FormIDF.StandardColors();
        if (index < palette.Length)
        {
            return palette[index];
        }
        return AppHelpers.NextPaletteColor();
    }
    /// <summary>
    /// Name becomes the file name in GetFilePathFor, so only invalid file-name characters are
    /// rejected. An empty name is accepted, and Save then asks for a path. A null name throws at
    /// IndexOfAny.
    /// </summary>
    internal bool TrySetName(String newName, out String message)
    {
        message = null;
        if (newName.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
        {
            message = String.Format(Localizer2.GetLocalizedString("3417"), newName);
            return false;
        }
        Name = newName;
        return true;
    }
    private String GetFilePath()
    {
        if (string.IsNullOrEmpty(Name))
        {
            return ShowSaveDialog();
        }
        return IdfCurve.GetFilePathFor(Name);
    }
    /// <summary>
    /// GetFolder ends with a backslash, so the name is appended directly. For example, "Storm"
    /// becomes "…IDF Files\Storm.txt".
    /// </summary>
    internal static String GetFilePathFor(String curveName)
    {
        return IdfCurve.GetFolder() + curveName + ".txt";
    }
    /// <summary>
    /// Returns null when the dialog is not confirmed. OverwritePrompt asks before an existing file
    /// is replaced, since SaveToFile truncates it.
    /// </summary>
    internal String ShowSaveDialog()
    {
        string result = null;
        SaveFileDialog saveFileDialog = new SaveFileDialog();
        try
        {
            saveFileDialog.Filter = IdfCurve.GetFileFilter();
            saveFileDialog.AddExtension = true;
            saveFileDialog.CheckFileExists = false;
            saveFileDialog.OverwritePrompt = true;
            saveFileDialog.InitialDirectory = IdfCurve.GetFolder();
            if (saveFileDialog.ShowDialog() == DialogResult.OK)
            {
                result = saveFileDialog.FileName;
            }
        }
        finally
        {
            saveFileDialog.Dispose();
        }
        return result;
    }
    internal static String GetFileFilter()
    {
        return Localizer2.GetLocalizedString("9630") + " (*.txt)|*.txt";
    }
    /// <summary>
    /// Built from the application data folder on every call, and passed to
    /// ProjectFile.EnsureDirectory before it is returned.
    /// </summary>
    static String GetFolder()
    {
        String folder = AppHelpers.GetAppDataDirectory() + "IDF Files\\";
        ProjectFile.EnsureDirectory(folder, true);
        return folder;
    }
    /// <summary>
    /// Files that fail to load are left out. Each failure may show its own message or error dialog.
    /// </summary>
    internal static List<IdfCurve> LoadAll()
    {
        var curves = new List<IdfCurve>();
        var files = IdfCurve.ListFiles();
        for (var i = 0; i < files.Count; i++)
        {
            var curve = new IdfCurve();
            if (curve.Load(files[i]))
            {
                curves.Add(curve);
            }
        }
        return curves;
    }
    /// <summary>
    /// Uses the same folder-plus-name path as GetFilePathFor. An empty name, or a file that fails
    /// Load, gives null.
    /// </summary>
    internal static IdfCurve LoadByName(String curveName)
    {
        if (string.IsNullOrEmpty(curveName))
        {
            return null;
        }
        var curve = new IdfCurve();
        var path = IdfCurve.GetFolder() + curveName + ".txt";
        if (curve.Load(path))
        {
            return curve;
        }
        return null;
    }
    /// <summary>
    /// Lists only the top level of the folder, without subfolders.
    /// </summary>
    internal static List<string> ListFiles()
    {
        var files = new List<string>();
        var folder = GetFolder();
        if (Directory.Exists(folder))
        {
            var found = Directory.GetFiles(folder, "*.txt");
            if (found.Length != 0)
            {
                files.AddRange(found);
            }
        }
        return files;
    }
    /// <summary>
    /// Factor to multiply the time series' values by to match this curve's units. With a
    /// millimetre-rate curve and an inch-rate series it is about 25.4. With an inch-rate curve and
    /// a millimetre-rate series it is about 1/25.4. Matching units, unrecognised units, or a series
    /// without units give 1.
    /// </summary>
    internal double GetUnitConversionFactor(TimeSeriesType timeSeries)
    {
        if (timeSeries != null && timeSeries.Fn != null)
        {
            string units = timeSeries.Fn.DataUnits?.ToLower();
            if (units != null && !AppHelpers.EqualsIgnoreCaseTrimmed(units, IntensityUnits))
            {
                if (GigaChart.IsMmRateUnit(IntensityUnits))
                {
                    if (GigaChart.IsInchRateUnit(units))
                    {
                        return 25.399999618530273;
                    }
                }
                else
                {
                    if (GigaChart.IsInchRateUnit(IntensityUnits) && GigaChart.IsMmRateUnit(units))
                    {
                        return 0.03937007859349251;
                    }
                }
            }
        }
        return 1.0;
    }
    /// <summary>
    /// Tabular gets one row per standard return period and the standard durations, appended to
    /// whatever Durations holds. NOAA, Canada and other non-ABC/AC kinds get nothing. ABC and AC
    /// get one empty curve per return period, each with the next palette colour.
    /// </summary>
    internal void InitializeDefaults()
    {
        if (Kind != IDFType.ABC && Kind != IDFType.AC)
        {
            if (Kind != IDFType.ABC)
            {
                if (Kind == IDFType.Tabular)
                {
                    for (var i = 0; i < FormEventDurationAnalysis.ReturnPeriods.Length; i++)
                    {
                        AddRow().Curve.Year = FormEventDurationAnalysis.ReturnPeriods[i];
                    }
                    for (var j = 0; j < FormEventDurationAnalysis.DurationMinutes.Length; j++)
                    {
                        Durations.Add(FormEventDurationAnalysis.DurationMinutes[j]);
                    }
                }
                return;
            }
        }
        for (var i = 0; i < FormEventDurationAnalysis.ReturnPeriods.Length; i++)
        {
            var curve = new PowerCurveFit {
                Year = FormEventDurationAnalysis.ReturnPeriods[i],
                Color = GetDefaultColor(curves.Count)
            };
            curves.Add(curve);
        }
    }
    /// <summary>
    /// The colour index is the row count before adding, so successive rows walk through the
    /// palette.
    /// </summary>
    internal CurveSeries AddRow()
    {
        var series = new CurveSeries(this)
        {
            Curve = {
                Color = GetDefaultColor(Rows.Count)
            }
        };
        Rows.Add(series);
        return series;
    }
    /// <summary>
    /// Only table kinds are affected. The first exactly equal duration is removed, and
    /// FixedColumnCount drops by one so it still marks the first parameter column once that
    /// duration column is gone. Row Values are not touched here.
    /// </summary>
    internal bool RemoveDuration(double duration)
    {
        if (UsesRainfallTable)
        {
            for (var i = 0; i < Durations.Count; i++)
            {
                if (duration == (double)Durations[i])
                {
                    Durations.RemoveAt(i);
                    FixedColumnCount--;
                    return true;
                }
            }
        }
        return false;
    }
    /// <summary>
    /// Inserts in ascending position and reports the grid column, which is 3 + the index. With {5,
    /// 10, 30}: 15 goes to index 2 (column 5), 60 is appended (column 6), and 2 goes to the front
    /// (column 3). An empty list also puts the duration at the front. A value equal to an existing
    /// duration, such as 10 or 30, returns false.
    /// </summary>
    internal bool InsertDuration(double duration, out int columnIndex)
    {
        columnIndex = -1;
        if (!UsesRainfallTable)
        {
            return false;
        }
        if (Durations.Count != 0)
        {
            double firstDuration = Durations[0];
            if (duration >= firstDuration)
            {
                firstDuration = Durations[Durations.Count - 1];
                if (duration > firstDuration)
                {
                    columnIndex = 3 + Durations.Count;
                    Durations.Add(duration);
                    FixedColumnCount++;
                    return true;
                }
                for (var i = 1; i < Durations.Count; i++)
                {
                    firstDuration = Durations[i - 1];
                    if (duration == firstDuration)
                    {
                        return false;
                    }
                    if (duration > firstDuration)
                    {
                        firstDuration = Durations[i];
                        if (duration < firstDuration)
                        {
                            columnIndex = 3 + i;
                            Durations.Insert(i, duration);
                            FixedColumnCount++;
                            return true;
                        }
                    }
                }
                return false;
            }
        }
        columnIndex = 3;
        Durations.Insert(0, (duration));
        FixedColumnCount++;
        return true;
    }
    /// <summary>
    /// Takes the rows ticked in column 2 whose Year is positive, and records each row index in
    /// Ordinal.
    /// </summary>
    internal List<PowerCurveFit> ReadSelectedPoints(DataGridView grid)
    {
        var points = new List<PowerCurveFit>();
        for (var i = 0; i < grid.Rows.Count; i++)
        {
            if (AppHelpers.ToBoolOrFalse(grid.Rows[i].Cells[2].Value))
            {
                var point = ReadPoint(grid.Rows[i], FixedColumnCount);
                if (point.Year > 0.0)
                {
                    point.Ordinal = i;
                    points.Add(point);
                }
            }
        }
        return points;
    }
    /// <summary>
    /// Offset is read from the middle column even when that column is hidden. For table kinds the
    /// extra column after c is read as Intercept.
    /// </summary>
    private PowerCurveFit ReadPoint(DataGridViewRow row, int firstParameterColumn)
    {
        var point = new PowerCurveFit();
        point.SetYear(row.Cells[0].Value);
        point.Color = IdfCurve.GetRowColor(row);
        point.Coefficient = AppHelpers.ToDoubleOrZero(row.Cells[firstParameterColumn].Value);
        point.Offset = AppHelpers.ToDoubleOrZero(row.Cells[firstParameterColumn + 1].Value);
        point.Exponent = AppHelpers.ToDoubleOrZero(row.Cells[firstParameterColumn + 2].Value);
        if (UsesRainfallTable)
        {
            point.Intercept = AppHelpers.ToDoubleOrZero(row.Cells[firstParameterColumn + 3].Value);
        }
        return point;
    }
    /// <summary>
    /// For each standard duration, gives the grid column whose header parses to the same whole
    /// minutes. When two columns parse to the same minutes, the first one wins. An entry of 0 means
    /// no such column, since column 0 holds the Year. ABC/AC kinds get all zeros.
    /// </summary>
    internal int[] MapDurationColumns(DataGridView grid)
    {
        var columnIndexes = new int[FormEventDurationAnalysis.DurationMinutes.Length];
        if (UsesRainfallTable)
        {
            var columnsByMinutes = new Dictionary<int, int>();
            for (var i = 3; i < FixedColumnCount; i++)
            {
                var minutes = (int)IdfCurve.ParseDurationMinutes(grid.Columns[i].HeaderText);
                if (minutes > 0 && !columnsByMinutes.ContainsKey(minutes))
                {
                    columnsByMinutes.Add(minutes, i);
                }
            }
            for (var i = 0; i < FormEventDurationAnalysis.DurationMinutes.Length; i++)
            {
                var standardMinutes = FormEventDurationAnalysis.DurationMinutes[i];
                if (columnsByMinutes.ContainsKey(standardMinutes))
                {
                    columnsByMinutes.TryGetValue(standardMinutes, out var value);
                    columnIndexes[i] = value;
                }
            }
        }
        return columnIndexes;
    }
    /// <summary>
    /// Notes are split on any line break and each line is prefixed with ';', which ParseNoteLine
    /// strips. Kind is written as its enum name for ParseKind, and UseAbc as the bool's text for
    /// ToBoolOrFalse. The trailing blank line is skipped by Load.
    /// </summary>
    void WriteGeneral(StreamWriter writer)
    {
        writer.WriteLine(IdfCurve.GeneralSection);
        if (!string.IsNullOrEmpty(Notes))
        {
            var separator = new string[]
            {
                "\r\n",
                "\r",
                "\n"
            };
            var noteLines = Notes.Split(separator, StringSplitOptions.None);
            for (var i = 0; i < noteLines.Length; i++)
            {
                writer.WriteLine(";" + noteLines[i]);
            }
        }
        if (!string.IsNullOrEmpty(IntensityUnits))
        {
            writer.WriteLine(IdfCurve.RainUnitsKey + IntensityUnits);
        }
        if (!string.IsNullOrEmpty(TimeUnits))
        {
            writer.WriteLine(IdfCurve.TimeUnitsKey + TimeUnits);
        }
        writer.WriteLine(IdfCurve.TypeKey + Kind);
        writer.WriteLine(IdfCurve.UseAbcKey + UseAbc);
        if (!string.IsNullOrEmpty(LowerLimit))
        {
            writer.WriteLine(IdfCurve.LowerLimitKey + LowerLimit);
        }
        if (!string.IsNullOrEmpty(UpperLimit))
        {
            writer.WriteLine(IdfCurve.UpperLimitKey + UpperLimit);
        }
        if (Durations.Count > 0)
        {
            writer.WriteLine(IntervalsKey + FormatDurations());
        }
        WriteExtraHeader(writer);
        writer.WriteLine();
    }
    /// <summary>
    /// ABC and AC always write the header, even with no curves. Table kinds write it only when
    /// there are rows. The line format differs by kind, so that ParseParameterLine's value-count
    /// checks match what is written.
    /// </summary>
    private void WriteParameters(StreamWriter writer)
    {
        if (Kind != IDFType.ABC && Kind != IDFType.AC)
        {
            if (Rows.Count > 0)
            {
                writer.WriteLine(ParameterTableSection);
                for (var i = 0; i < Rows.Count; i++)
                {
                    writer.WriteLine(Rows[i].Curve.ToDetailString());
                }
            }
        }
        else
        {
            writer.WriteLine(ParameterTableSection);
            for (int i = 0; i < curves.Count; i++)
            {
                if (Kind == IDFType.ABC)
                {
                    writer.WriteLine(curves[i].ToShortString());
                }
                else
                {
                    writer.WriteLine(curves[i].ToSummaryString());
                }
            }
        }
        writer.WriteLine();
    }
    /// <summary>
    /// Written only for table kinds, one line per row, in the form ParseRainfallLine reads.
    /// </summary>
    void WriteRainfall(StreamWriter writer)
    {
        if (UsesRainfallTable)
        {
            writer.WriteLine(RainfallTableSection);
            for (var i = 0; i < Rows.Count; i++)
            {
                writer.WriteLine(Rows[i].FormatValues());
            }
            writer.WriteLine();
        }
    }
    /// <summary>
    /// Writes "Year=ARGB" lines for table rows or for ABC/AC curves, the form ParseColorLine reads
    /// back. Other kinds write no colour section.
    /// </summary>
    void WriteColors(StreamWriter writer)
    {
        if (UsesRainfallTable)
        {
            writer.WriteLine(ColorsSection);
            for (var i = 0; i < Rows.Count; i++)
            {
                writer.WriteLine(Rows[i].Curve.Year + "=" + Rows[i].Curve.Color.ToArgb());
            }
            return;
        }
        if (Kind == IDFType.AC || Kind == IDFType.ABC)
        {
            writer.WriteLine(ColorsSection);
            for (var i = 0; i < curves.Count; i++)
            {
                writer.WriteLine(curves[i].Year + "=" + curves[i].Color.ToArgb());
            }
        }
    }
}
