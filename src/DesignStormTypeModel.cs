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
        return AppHelpers.IndexOfTrimmedMatch(this.SeriesName, this.imethod_8());
    }

    protected override string BuildLabel()
    {
        return this.method_0() + "_" + this.SeriesName + "_" + this.method_2().ToString() + this.method_6();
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
        TTimeseries series = this.method_9();
        double[] profile = this.vmethod_0();
        this.imethod_7(FormRaingage.smethod_10(this.method_4()));

        // A multiplier of zero or less yields no series, even though the step setting above has
        // already been applied.
        if (this.method_2() <= 0.0)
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
            // Direct-value series are rounded to a fixed 5 decimals here, while the percentage
            // path leaves rounding to the series.
            int num = 5;
            {
                double num2;
                int i = 0;
                for (; i < series.Values.Count; i++)
                {
                    num2 = AppHelpers.ParseDoubleOrZero(series.Values[i]);
                    series.Values[i] = System.Math.Round(num2, num).ToString() ?? "";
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
        // A null profile leaves the series empty and without the added comment.
        if (profile == null)
        {
            return;
        }

        series.Comment = series.Comment + Localizer2.GetLocalizedString("4339") + this.imethod_17() + ".";

        for (int j = 0; j < profile.Length; j++)
        {
            series.Dates.Add("");
            // Times start at zero and advance one step per entry. With a step of 5, entries land
            // at 0, 5, 10 and so on.
            series.Times.Add(FormRaingage.smethod_10(i));
            i += this.method_4();
            // Profile entries are percentages of the multiplier, so 25 with a multiplier of 40
            // gives 25 * 40 / 100 = 10.
            double num = profile[j] * this.method_2() / 100.0;
            series.Values.Add(num.ToString() ?? "");
        }
        int mode = this.imethod_2();
        if (mode == 0)
        {
            series.ScaleFromPerMinute(this.method_4());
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
            series.Times.Add(FormRaingage.smethod_10(i));
            i += this.method_4();
            // Entries here are used as plain fractions, so 0.25 with a multiplier of 40 gives 10.
            double num = profile[j] * this.method_2();
            series.Values.Add(num.ToString() ?? "");
        }
        series.TrimEnds();

        // Mode 2 keeps the scaled values as they stand. Every other mode takes step differences
        // first, and mode 0 then rescales those differences by the step.
        int mode = this.imethod_2();
        if (mode != 2)
        {
            series.ComputeDifferences();
        }
        if (mode == 0)
        {
            series.ScaleFromPerMinute(this.method_4());
        }
    }
}
