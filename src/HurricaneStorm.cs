/*
 * Builds a twelve-step hourly rainfall series from one of two fixed table sets chosen by
 * profileKind: const_5 uses the Hazel tables and any other kind uses the Timmins tables. The Range
 * text set through set_Range is matched against that set's label array. The match picks an
 * area-reduction percentage, which scales a fixed total depth, and the hourly percentages then
 * split that depth. BuildStormName and the series comment both echo the chosen Range.
 */
using System;
using PCSWMM;

internal class HurricaneStorm : RainfallStormModel
{
    /// <summary>
    /// Each label's position is also its index into HazelAreaReductions, so both arrays must keep
    /// the same order and the same length of 27.
    /// </summary>
    internal static readonly string[] HazelRangeLabels = new string[]
    {
        "0 - 25", "26 - 45", "46 - 65", "66 - 90", "91 - 115", "116 - 140", "141 - 165", "166 - 195", "196 - 220", "221 - 245",
        "246 - 270", "271 - 450", "451 - 575", "576 - 700", "701 - 850", "851 - 1000", "1001 - 1200", "1201 - 1500", "1501 - 1700", "1701 - 2000",
        "2001 - 2200", "2201 - 2500", "2501 - 2700", "2701 - 4500", "4501 - 6000", "6001 - 7000", "7001 - 8000"
    };

    /// <summary>
    /// Positions line up one to one with TimminsAreaReductions, 21 entries each.
    /// </summary>
    internal static readonly string[] TimminsRangeLabels = new string[]
    {
        "0 - 25", "26 - 50", "51 - 75", "76 - 100", "101 - 150", "151 - 200", "201 - 250", "251 - 375", "376 - 500", "501 - 750",
        "751 - 1000", "1001 - 1250", "1251 - 1500", "1501 - 1800", "1801 - 2100", "2101 - 2300", "2301 - 2600", "2601 - 3900", "3901 - 5200", "5201 - 6500", "6501 - 8000"
    };

    private string range;

    private const int HazelTotalDepth = 211;

    /// <summary>
    /// The twelve entries sum to 100, so the hourly depths add back up to the reduced total, and
    /// the count matches the 12-hour, 60-minute-step setup in the constructor.
    /// </summary>
    private static readonly int[] HazelHourlyPercentages = new int[12]
    {
        3, 2, 3, 6, 8, 6, 11, 6, 6, 25, 18, 6
    };

    private const int TimminsTotalDepth = 193;

    private static readonly double[] HazelAreaReductions = new double[27]
    {
        100.0, 99.2, 98.2, 97.1, 96.3, 95.4, 94.8, 94.2, 93.5, 92.7, 92.0, 89.4, 86.7, 84.0, 82.4, 80.8,
        79.3, 76.6, 74.4, 73.3, 71.7, 70.2, 69.0, 64.4, 61.4, 58.9, 57.4
    };

    /// <summary>
    /// These twelve entries also sum to 100.
    /// </summary>
    private static readonly int[] TimminsHourlyPercentages = new int[12]
    {
        8, 10, 6, 1, 3, 10, 23, 10, 12, 6,
        7, 4
    };

    private static readonly double[] TimminsAreaReductions = new double[21]
    {
        100.0, 97.0, 94.0, 90.0, 87.0, 84.0, 82.0, 79.0, 76.0, 74.0,
        70.0, 68.0, 66.0, 65.0, 64.0, 63.0, 62.0, 58.0, 56.0, 53.0,
        50.0
    };

    [System.Runtime.CompilerServices.SpecialName]
    internal string get_Range() => this.range;

    [System.Runtime.CompilerServices.SpecialName]
    internal void set_Range(string value) => this.range = value;

    internal HurricaneStorm(string name, ProfileKind kind)
        : base(name, kind)
    {
        this.SetDurationHours(12.0);
        this.SetTimeStep(60);
    }

    protected override string BuildStormName()
    {
        if (this.profileKind == ProfileKind.const_5)
        {
            // Spaces are stripped from the range, so "46 - 65" gives "Hurricane_Hazel_(46-65)",
            // and a null Range formats as empty parentheses.
            return string.Format("Hurricane_Hazel_({0})", (this.get_Range())?.Replace(" ", string.Empty));
        }
        if (this.profileKind == ProfileKind.const_6)
        {
            return string.Format("Timmins Storm_({0})", (this.get_Range())?.Replace(" ", string.Empty));
        }
        // Any other profile kind falls back to the base description.
        return this.GetStormDescription();
    }

    public override TTimeseries GenerateSeries()
    {
        FormMain formMain = AppContext.MainForm;
        TTimeseries timeSeries = this.NewSeries();
        double[] areaReductions;
        int[] hourlyPercentages;
        double totalDepth;
        if (this.profileKind == ProfileKind.const_5)
        {
            areaReductions = HurricaneStorm.HazelAreaReductions;
            hourlyPercentages = HurricaneStorm.HazelHourlyPercentages;
            totalDepth = 211.0;
        }
        else
        {
            areaReductions = HurricaneStorm.TimminsAreaReductions;
            hourlyPercentages = HurricaneStorm.TimminsHourlyPercentages;
            totalDepth = 193.0;
        }

        // A Range that matches no label gives a negative index, and the method then returns null
        // without filling the series.
        int rangeIndex = this.GetRangeIndex();
        if (rangeIndex < 0)
        {
            return null;
        }

        double reduction = areaReductions[rangeIndex];
        // Example: Hazel with Range "46 - 65" is index 2, whose reduction is 98.2, so 211 becomes
        // 207.202.
        totalDepth = totalDepth * reduction / 100.0;
        // When there is no open project, or UnitSystem is 0, the depth is divided by 25.4, so
        // 207.202 becomes about 8.16.
        if (formMain.GetProject() == null || (int)formMain.GetProject().UnitSystem == 0)
        {
            totalDepth /= 25.4f;
        }

        this.SetIntervalText("1:00");
        timeSeries.Comment = string.Format(Localizer2.GetLocalizedString("4368"), this.GetStormName(), this.get_Range(), Math.Round(totalDepth, 3).ToString() + " " + this.GetDepthUnit(), reduction, this.GetProfileSource());

        // rangeIndex is reused here as the hour counter 0 to 11, and that number is also written
        // as the time text.
        rangeIndex = 0;
        while (rangeIndex < hourlyPercentages.Length)
        {
            timeSeries.Dates.Add("");
            timeSeries.Times.Add(rangeIndex.ToString() ?? "");
            // Each hour gets its percentage of the reduced total, so Hazel hour 9 at 207.202 takes
            // 25%, which is 51.8005.
            timeSeries.Values.Add((totalDepth * (double)hourlyPercentages[rangeIndex] / 100.0).ToString() ?? "");
            rangeIndex++;
        }
        // Rain format 2 turns the hourly depths into running totals before rounding.
        if (this.GetRainFormat() == 2)
        {
            timeSeries.ComputeCumulative();
        }
        timeSeries.RoundValues();
        return timeSeries;
    }

    private int GetRangeIndex()
    {
        if (this.profileKind == ProfileKind.const_5)
        {
            // The returned index goes straight into the area-reduction table that GenerateSeries
            // picks with the same profileKind test, so labels and reductions must stay aligned.
            return AppHelpers.IndexOfTrimmedMatch(this.get_Range(), HurricaneStorm.HazelRangeLabels);
        }
        return AppHelpers.IndexOfTrimmedMatch(this.get_Range(), HurricaneStorm.TimminsRangeLabels);
    }
}
