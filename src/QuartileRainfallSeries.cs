/*
 * Produces a design-storm series by interpolating a cumulative-percentage curve taken from a
 * three-by-four table. The Range text picks one of three area classes and the Quartile text picks
 * one of four curves. GetQuartileValues turns the two label strings into a 19-point curve.
 * GenerateSeries samples that curve at each time step, then shifts the samples so each one holds
 * the end-of-step total. It finally converts them according to the rain format. The constructor
 * defaults to one hour in 5-minute steps.
 */
using PCSWMM;

internal class QuartileRainfallSeries : RainfallStormModel
{
    /// <summary>
    /// Positions 0, 1 and 2 select the small, medium and large curve sets in GetQuartileValues.
    /// </summary>
    internal static readonly string[] RangeLabels = new string[] { "0-10", "10-50", "50-400" };

    /// <summary>
    /// Positions 0 to 3 are the switch cases in the three area-curve methods.
    /// </summary>
    internal static readonly string[] QuartileLabels = new string[] { "First", "Second", "Third", "Fourth" };

    private string range;

    private string quartile;

    /// <summary>
    /// These constants equal the label positions that the selection code compares against as
    /// literals.
    /// </summary>
    private const int SmallRangeIndex = 0;

    private const int MediumRangeIndex = 1;

    private const int LargeRangeIndex = 2;

    private const int FirstQuartileIndex = 0;

    private const int SecondQuartileIndex = 1;

    private const int ThirdQuartileIndex = 2;

    private const int FourthQuartileIndex = 3;

    /// <summary>
    /// Each curve holds 19 rising cumulative percentages, one per 5% of the storm duration from 5%
    /// to 95%. GenerateSeries supplies the 100% point from the total depth.
    /// </summary>
    private static readonly double[] SmallAreaFirstQuartile = new double[19]
    {
        16.0, 33.0, 43.0, 52.0, 60.0, 66.0, 71.0, 75.0, 79.0, 82.0,
        84.0, 86.0, 88.0, 90.0, 92.0, 94.0, 96.0, 97.0, 98.0
    };

    private static readonly double[] SmallAreaSecondQuartile = new double[19]
    {
        3.0, 8.0, 12.0, 16.0, 22.0, 29.0, 39.0, 51.0, 62.0, 70.0,
        76.0, 81.0, 85.0, 88.0, 91.0, 93.0, 95.0, 97.0, 98.0
    };

    private static readonly double[] SmallAreaThirdQuartile = new double[19]
    {
        3.0, 6.0, 9.0, 12.0, 15.0, 19.0, 23.0, 27.0, 32.0, 38.0,
        45.0, 57.0, 70.0, 79.0, 85.0, 89.0, 92.0, 95.0, 97.0
    };

    private static readonly double[] SmallAreaFourthQuartile = new double[19]
    {
        2.0, 5.0, 8.0, 10.0, 13.0, 16.0, 19.0, 22.0, 25.0, 28.0,
        32.0, 35.0, 39.0, 45.0, 51.0, 59.0, 72.0, 84.0, 92.0
    };

    private static readonly double[] MediumAreaFirstQuartile = new double[19]
    {
        12.0, 25.0, 38.0, 51.0, 62.0, 69.0, 74.0, 78.0, 81.0, 84.0,
        86.0, 88.0, 90.0, 92.0, 94.0, 95.0, 96.0, 97.0, 98.0
    };

    private static readonly double[] MediumAreaSecondQuartile = new double[19]
    {
        3.0, 6.0, 10.0, 14.0, 21.0, 30.0, 40.0, 52.0, 63.0, 72.0,
        78.0, 83.0, 87.0, 90.0, 92.0, 94.0, 96.0, 97.0, 98.0
    };

    private static readonly double[] MediumAreaThirdQuartile = new double[19]
    {
        2.0, 5.0, 8.0, 12.0, 14.0, 17.0, 20.0, 23.0, 27.0, 33.0,
        42.0, 55.0, 69.0, 79.0, 86.0, 91.0, 94.0, 96.0, 98.0
    };

    private static readonly double[] MediumAreaFourthQuartile = new double[19]
    {
        2.0, 4.0, 7.0, 9.0, 11.0, 13.0, 15.0, 18.0, 21.0, 24.0,
        27.0, 30.0, 34.0, 40.0, 47.0, 57.0, 74.0, 88.0, 95.0
    };

    private static readonly double[] LargeAreaFirstQuartile = new double[19]
    {
        8.0, 17.0, 34.0, 50.0, 63.0, 71.0, 76.0, 80.0, 83.0, 86.0,
        88.0, 90.0, 92.0, 93.0, 95.0, 96.0, 97.0, 98.0, 99.0
    };

    private static readonly double[] LargeAreaSecondQuartile = new double[19]
    {
        2.0, 4.0, 8.0, 12.0, 21.0, 31.0, 42.0, 53.0, 64.0, 73.0,
        80.0, 86.0, 89.0, 92.0, 94.0, 96.0, 97.0, 98.0, 99.0
    };

    private static readonly double[] LargeAreaThirdQuartile = new double[19]
    {
        2.0, 4.0, 7.0, 10.0, 12.0, 14.0, 16.0, 19.0, 22.0, 29.0,
        39.0, 54.0, 68.0, 79.0, 87.0, 92.0, 95.0, 97.0, 99.0
    };

    private static readonly double[] LargeAreaFourthQuartile = new double[19]
    {
        2.0, 3.0, 5.0, 7.0, 9.0, 10.0, 12.0, 14.0, 16.0, 19.0,
        21.0, 25.0, 29.0, 35.0, 43.0, 54.0, 75.0, 92.0, 97.0
    };

    [System.Runtime.CompilerServices.SpecialName]
    internal string get_Range() => this.range;

    [System.Runtime.CompilerServices.SpecialName]
    internal string get_Quartile() => this.quartile;

    [System.Runtime.CompilerServices.SpecialName]
    internal void set_Range(string value) => this.range = value;

    [System.Runtime.CompilerServices.SpecialName]
    internal void set_Quartile(string value) => this.quartile = value;

    internal QuartileRainfallSeries(string name, ProfileKind kind)
        : base(name, kind)
    {
        // One hour in 5-minute steps gives 12 steps, and each curve point then spans a 3-minute
        // slice in GenerateSeries.
        this.SetDurationHours(1.0);
        this.SetTimeStep(5);
    }

    protected override string BuildSeriesName()
    {
        // Example: Range "0-10" and Quartile "First" give the storm name followed by
        // "_(0-10_sq._mi.)_First_quartile_", then the total depth and its unit.
        return this.GetStormName() + string.Format("_({0}_sq._mi.)_{1}_quartile", this.get_Range(), this.get_Quartile()) + "_" + this.GetTotalDepth().ToString() + this.GetDepthUnit();
    }

    protected override double[] GetQuartileValues()
    {
        // If either label matches nothing, the index fits no branch or case and this method
        // returns null.
        int quartileIndex = AppHelpers.IndexOfTrimmedMatch(this.get_Quartile(), QuartileRainfallSeries.QuartileLabels);
        int rangeIndex = AppHelpers.IndexOfTrimmedMatch(this.get_Range(), QuartileRainfallSeries.RangeLabels);

        if (rangeIndex == 0)
        {
            return this.GetSmallAreaCurve(quartileIndex);
        }
        if (rangeIndex == 1)
        {
            return this.GetMediumAreaCurve(quartileIndex);
        }
        if (rangeIndex == 2)
        {
            return this.GetLargeAreaCurve(quartileIndex);
        }
        return null;
    }

    private double[] GetSmallAreaCurve(int quartileIndex)
    {
        double[] array = null;
        // An index outside 0 to 3 matches no case, so null is returned.
        switch (quartileIndex)
        {
            case 0:
                array = QuartileRainfallSeries.SmallAreaFirstQuartile;
                break;
            case 1:
                array = QuartileRainfallSeries.SmallAreaSecondQuartile;
                break;
            case 2:
                array = QuartileRainfallSeries.SmallAreaThirdQuartile;
                break;
            case 3:
                array = QuartileRainfallSeries.SmallAreaFourthQuartile;
                break;
        }
        return array;
    }

    private double[] GetMediumAreaCurve(int quartileIndex)
    {
        double[] array = null;
        switch (quartileIndex)
        {
            case 0:
                array = QuartileRainfallSeries.MediumAreaFirstQuartile;
                break;
            case 1:
                array = QuartileRainfallSeries.MediumAreaSecondQuartile;
                break;
            case 2:
                array = QuartileRainfallSeries.MediumAreaThirdQuartile;
                break;
            case 3:
                array = QuartileRainfallSeries.MediumAreaFourthQuartile;
                break;
        }
        return array;
    }

    private double[] GetLargeAreaCurve(int quartileIndex)
    {
        double[] array = null;
        switch (quartileIndex)
        {
            case 0:
                array = QuartileRainfallSeries.LargeAreaFirstQuartile;
                break;
            case 1:
                array = QuartileRainfallSeries.LargeAreaSecondQuartile;
                break;
            case 2:
                array = QuartileRainfallSeries.LargeAreaThirdQuartile;
                break;
            case 3:
                array = QuartileRainfallSeries.LargeAreaFourthQuartile;
                break;
        }
        return array;
    }

    public override TTimeseries GenerateSeries()
    {
        TTimeseries tTimeseries = this.NewSeries();
        double[] array = this.GetQuartileValues();

        this.SetIntervalText(FormRaingage.MinutesToTimeText(this.GetTimeStep()));

        // Fractional minutes are truncated, and a partial last step counts as one more step: 60
        // minutes at a 7-minute step gives 8 full steps plus 1, which is 9.
        int durationMinutes = (int)(this.GetDurationHours() * 60.0);
        int stepCount = durationMinutes / this.GetTimeStep();
        if (durationMinutes % this.GetTimeStep() > 0)
        {
            stepCount++;
        }
        // More than 1000 steps returns null instead of a series.
        if (stepCount > 1000)
        {
            return null;
        }
        // Each curve point covers 5% of the duration, which is 3 minutes for a 60-minute storm.
        double sliceMinutes = (double)durationMinutes * 5.0 / 100.0;
        for (int i = 0; i < stepCount; i++)
        {
            int stepStart = i * this.GetTimeStep();
            int j;
            // j ends as the index of the first point whose slice end lies after stepStart, which
            // is the slice containing it. j becomes array.Length once stepStart reaches the 95%
            // mark.
            for (j = 0; j < array.Length; j++)
            {
                if ((double)(j + 1) * sliceMinutes > (double)stepStart)
                {
                    break;
                }
            }
            // Point j-1 is the cumulative percentage at the slice start and point j the one at its
            // end. Before the first point the start is zero, and past the last point the end is
            // the full depth.
            double lowerDepth;
            if (j == 0)
            {
                lowerDepth = 0.0;
            }
            else
            {
                lowerDepth = array[j - 1] * this.GetTotalDepth() / 100.0;
            }
            double upperDepth;
            if (j >= array.Length)
            {
                upperDepth = this.GetTotalDepth();
            }
            else
            {
                upperDepth = array[j] * this.GetTotalDepth() / 100.0;
            }
            // Linear interpolation within the slice. Example: a 60-minute storm in 5-minute steps,
            // small area, first quartile, total 2. stepStart 5 lies in the 3-to-6-minute slice
            // between 0.32 and 0.66, giving 0.32 + 0.34 × 2/3 ≈ 0.5467.
            double value = lowerDepth + (upperDepth - lowerDepth) * ((double)stepStart - (double)j * sliceMinutes) / sliceMinutes;
            tTimeseries.Dates.Add("");
            tTimeseries.Times.Add(FormRaingage.MinutesToTimeText(stepStart));
            tTimeseries.Values.Add(value.ToString() ?? "");
        }
        // The first sample always comes out as zero at time zero. Dropping it and appending the
        // total shifts every value back one step, so each time holds the cumulative depth at the
        // end of its step, and the count stays the same.
        if (tTimeseries.Values.Count > 0)
        {
            tTimeseries.Values.RemoveAt(0);
            tTimeseries.Values.Add(this.GetTotalDepth().ToString());
        }
        // Unless the format is 2, the cumulative totals become per-step depths.
        if (this.GetRainFormat() != 2)
        {
            tTimeseries.ComputeDifferences();
        }
        // Format 0 then rescales those per-step depths using the time step.
        if (this.GetRainFormat() == 0)
        {
            tTimeseries.ScaleFromPerMinute(this.GetTimeStep());
        }
        tTimeseries.RoundValues();
        return tTimeseries;
    }
}
