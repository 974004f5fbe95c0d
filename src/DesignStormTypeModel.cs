/*
 * Builds a rainfall time series from a storm profile scaled by the total depth. CreateSeries sets
 * the interval text and returns null when the depth is zero or below. Otherwise it fills the
 * series from percentages or from direct values, as the overridable UseDirectValues chooses, then
 * rounds it. Each fill path adds one blank date, a time and a value per profile entry, then
 * adjusts the series by GetRainFormat.
 */
using System;

using PCSWMM;

class DesignStormTypeModel : RainfallStormModel
{
    private string seriesName;

    internal string SeriesName
    {
        get
        {
            return this.seriesName;
        }
        set
        {
            this.seriesName = value;
        }
    }

    internal DesignStormTypeModel(string name, ProfileKind kind)
        : base(name, kind)
        {
            
        }

    protected int ComputeKey()
    {
        return AppHelpers.IndexOfTrimmedMatch(this.SeriesName, this.GetStormTypes());
    }

    protected override string BuildLabel()
    {
        // The depth and unit are joined with no separator: storm "A", series "B", depth 2 and unit
        // "in" give "A_B_2in".
        return this.GetStormName() + "_" + this.SeriesName + "_" + this.GetTotalDepth().ToString() + this.GetDepthUnit();
    }

    protected virtual bool UseDirectValues()
    {
        return false;
    }

    protected virtual int DefaultDecimals()
    {
        return 6;
    } 

    public override TTimeseries CreateSeries()
        
    {
        TTimeseries series = this.NewSeries();
        double[] profile = this.GetStormProfile();
        this.SetIntervalText(FormRaingage.MinutesToTimeText(this.GetTimeStep()));

        // The interval text is already set when this returns null.
        if (this.GetTotalDepth() <= 0.0)
        {
            return null;
        }
        if (this.UseDirectValues())
        {
            this.FillFromValues(series, profile);
        }
        else
        {
            this.FillFromPercentages(series, profile);
        }
        this.RoundSeries(series);

        return series;
    }

    private void RoundSeries(TTimeseries series)
    
    {
        if (this.UseDirectValues())
        {
            // This path rounds to five places and does not use DefaultDecimals.
            int decimals = 5;
            {
                double value;
                int i = 0;
                for (; i < series.Values.Count; i++)
                {
                    value = AppHelpers.ParseDoubleOrZero(series.Values[i]);
                    series.Values[i] = System.Math.Round(value, decimals).ToString() ?? "";
                }
            }
        }
        else
        {
            series.RoundValues();
        }
    }

    private void FillFromPercentages(PCSWMM.TTimeseries series, double[] profile)
    {
        int i = 0;
        // With no profile the series stays empty, and CreateSeries still returns it.
        if (profile == null)
        {
            return;
        }

        series.Comment = series.Comment + Localizer2.GetLocalizedString("4339") + this.GetProfileSource() + ".";

        for (int j = 0; j < profile.Length; j++)
        {
            series.Dates.Add("");
            // The time is written before stepping, so the first row is minute 0; a step of 5 gives
            // 0, 5, 10.
            series.Times.Add(FormRaingage.MinutesToTimeText(i));
            i += this.GetTimeStep();
            // Profile entries are percentages here: 25 with a total depth of 40 gives 10.
            double depth = profile[j] * this.GetTotalDepth() / 100.0;
            series.Values.Add(depth.ToString() ?? "");
        }
        int mode = this.GetRainFormat();
        // Format 0 passes the time step to ScaleFromPerMinute; format 2 calls ComputeCumulative.
        if (mode == 0)
        {
            series.ScaleFromPerMinute(this.GetTimeStep());
        }
        if (mode == 2)
        {
            series.ComputeCumulative();
        }
    }

    private void FillFromValues(PCSWMM.TTimeseries series, double[] profile)
    {
        int i = 0;

        for (int j = 0; j < profile.Length; j++)
        {
            series.Dates.Add("");
            series.Times.Add(FormRaingage.MinutesToTimeText(i));
            i += this.GetTimeStep();
            // Entries are fractions here: 0.25 times 40 gives 10.
            double depth = profile[j] * this.GetTotalDepth();
            series.Values.Add(depth.ToString() ?? "");
        }
        series.TrimEnds();

        int mode = this.GetRainFormat();
        // TrimEnds runs first, so differences are taken on the trimmed series, and format 2 skips
        // them.
        if (mode != 2)
        {
            series.ComputeDifferences();
        }
        if (mode == 0)
        {
            series.ScaleFromPerMinute(this.GetTimeStep());
        }
    }
}
