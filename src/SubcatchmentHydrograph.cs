/*
 * Builds a subcatchment hydrograph from a lag time and a runoff ratio read from the shape.
 * ValidateInputs reads and range-checks both. PrepareInputs then estimates a rising time and a
 * peak, and calibrates a RunoffHydrograph by rescaling its two routing parameters. It stops once
 * the peak intensity is within 0.005 of the runoff ratio and the time factor within 0.005 of lag /
 * 60. If a scale leaves the 0–2400 range, a seven-point fallback hydrograph is built instead and
 * converged stays false, which FormatResultLine reports as N/A.
 */
using System;
using System.Collections.Generic;
using PCSWMM;
using TatukGIS.NDK;

internal class SubcatchmentHydrograph : RoutedHydrograph
{
    /// <summary>
    /// Passes used by the last calibration, as reported by FormatResultLine.
    /// </summary>
    private int iterationCount;

    private double lagTime;

    private double runoffRatio;

    private double areaSquareMiles;

    private bool converged;

    /// <summary>
    /// routingTime and routingFactor both start at lag / 60 and are rescaled on each calibration
    /// pass.
    /// </summary>
    private double routingTime;

    private double routingFactor;

    internal bool IsConverged()
    {
        return converged;
    }

    internal SubcatchmentHydrograph(TGIS_Shape shape, ArmInterfaceExporter exporter) : base(shape, exporter)
    {
    }

    protected override string FormatStorage()
    {
        return FormMain.HydrographStorageText;
    }

    /// <summary>
    /// Does nothing, so the base storage setup is skipped for this model.
    /// </summary>
    internal override void InitializeStorage()
    {
    }

    internal override bool ValidateInputs(Dictionary<string, RainfallWindow> rainfallWindows)
    {
        FieldCatalog.FieldDefinition field = RunoffOptions.FieldDefinitions()[10];
        this.lagTime = AppHelpers.ToDoubleOrZero(base.GetShape().GetField(field.GetFieldName()));
        if (this.lagTime <= 0.0)
        {
            this.exporter.LogError(this.BuildLogPrefix() + string.Format(Localizer2.GetLocalizedString("8456"), field.Label, this.lagTime));
        }
        field = RunoffOptions.FieldDefinitions()[11];
        // Like the lag field, an empty or non-numeric field reads as zero and is logged by the
        // range check.
        this.runoffRatio = AppHelpers.ToDoubleOrZero(base.GetShape().GetField(field.GetFieldName()));
        if (this.runoffRatio <= 0.0 || this.runoffRatio > 1.0)
        {
            this.exporter.LogError(this.BuildLogPrefix() + string.Format(Localizer2.GetLocalizedString("9608"), field.Label + string.Format(" ({0})", this.runoffRatio)) + AppConstants.ColonSeparator() + Localizer2.GetLocalizedString("9609"));
        }
        // The base check runs after the two field checks, and its result is the one returned; the
        // errors above are only logged.
        return base.ValidateInputs(rainfallWindows);
    }

    internal override void PrepareInputs()
    {
        this.EstimateParameters();
        this.CalibrateHydrograph();
    }

    private void EstimateParameters()
    {
        this.SetDischargeRate(this.exporter.ComputeStepMinutes());
        // Adds a quarter of (step minutes − lag / 5.5) to the lag. Lag 11 with 5-minute steps
        // gives 11 + 0.25 × 3 = 11.75, and a rising time of 11.75 + 2.5 = 14.25.
        double lag = this.lagTime + 0.25 * (this.exporter.ComputeStepMinutes() - this.lagTime / 5.5);
        this.risingTime = lag + 0.5 * this.exporter.ComputeStepMinutes();
        // GetArea is multiplied by 0.0015625, which is 1/640; in SI it is also divided by
        // 0.404686.
        if (this.exporter.Project().UnitSystem == FieldCatalog.TUnitSystem.US)
        {
            this.areaSquareMiles = this.GetArea() * 0.0015625;
        }
        else
        {
            this.areaSquareMiles = this.GetArea() * 0.0015625 / 0.404686;
        }
        // With an areaSquareMiles of 1, a ratio of 0.5 and a lag of 11.75, the peak is 640 × 0.5 /
        // (11.75 / 60) ≈ 1634.
        this.peakValue = 640.0 * this.runoffRatio * this.areaSquareMiles / (lag / 60.0);
    }

    internal string FormatResultLine()
    {
        int width = 20;
        string spacing = " ";
        if (this.converged)
        {
            return ReportWriter.PadToWidth(this.GetName(), width) + spacing + ReportWriter.PadToWidth(System.Math.Round(this.routingTime * 60.0, 2).ToString(), width) + spacing + ReportWriter.PadToWidth(System.Math.Round(this.routingFactor, 3).ToString(), width) + spacing + this.iterationCount.ToString();
        }
        return ReportWriter.PadToWidth(this.GetName(), width) + spacing + "N/A";
    }

    private void CalibrateHydrograph()
    {
        RunoffHydrograph hydrograph = new RunoffHydrograph(this.GetShape(), this.exporter);
        double targetTime = this.lagTime / 60.0;
        this.converged = false;
        this.iterationCount = 0;
        this.routingTime = (this.routingFactor = targetTime);
        hydrograph.ComputeDerivedParameters();
        // Twenty passes at most; leaving the loop after the twentieth pass still marks the result
        // as converged, the same as meeting both tolerances.
        while (this.iterationCount < 20)
        {
            this.iterationCount++;
            hydrograph.SetRoutingParameters(this.routingTime, this.routingFactor);
            hydrograph.ComputeHydrographTimes();
            double intensity = hydrograph.ComputePeakIntensity();
            double timeFactor = hydrograph.ComputeTimeFactor();
            double ratioError = System.Math.Abs(this.runoffRatio - intensity);
            double timeError = System.Math.Abs(targetTime - timeFactor);
            if (ratioError < 0.005 && timeError < 0.005)
            {
                break;
            }
            // Each parameter is scaled by how far its result is off: a time factor of half the
            // target doubles routingTime, and routingFactor is multiplied by intensity /
            // runoffRatio.
            double timeScale = targetTime / timeFactor;
            double ratioScale = intensity / this.runoffRatio;
            // A negative scale, a scale above 2400, or a ratio scale that is not a number sends
            // the model to the fallback shape with converged false.
            if (timeScale < 0.0 || ratioScale < 0.0 || timeScale > 2400.0 || !(ratioScale <= 2400.0))
            {
                this.BuildFallbackHydrograph();
                return;
            }
            this.routingTime *= timeScale;
            this.routingFactor *= ratioScale;
        }
        this.converged = true;
        // Only a converged calibration copies the RunoffHydrograph's times, values, rising and
        // falling times and peak into this object.
        this.times = hydrograph.times;
        this.values = hydrograph.values;
        this.risingTime = hydrograph.GetRisingTime();
        this.fallingTime = hydrograph.GetFallingTime();
        this.peakValue = hydrograph.GetPeakValue();
    }

    /// <summary>
    /// Seven points, with W50 = 770 × (area / peak)^1.08 and W75 = 440 × (area / peak)^1.08. They
    /// are 0 at time 0, half peak at peak − W50 / 3, three-quarter peak at peak − W75 / 3, the peak
    /// itself, three-quarter peak at peak + 2 W75 / 3, half peak at peak + 2 W50 / 3, and 0 at peak
    /// + fallingTime.
    /// </summary>
    private void BuildFallbackHydrograph()
    {
        double peakTime = this.risingTime / 60.0;
        double halfPeak = this.peakValue / 2.0;
        double quarterPeak = this.peakValue / 4.0;
        double halfWidth;
        double threeQuarterWidth;
        // A zero peak gives zero widths and, below, zero falling time, so every point after the
        // first falls on the peak time.
        if (this.peakValue == 0.0)
        {
            halfWidth = (threeQuarterWidth = 0.0);
        }
        else
        {
            halfWidth = 770.0 * System.Math.Pow(this.areaSquareMiles / this.peakValue, 1.08);
            threeQuarterWidth = 440.0 * System.Math.Pow(this.areaSquareMiles / this.peakValue, 1.08);
        }
        this.times = new System.Collections.Generic.List<double>();
        this.values = new System.Collections.Generic.List<double>();
        this.times.Add(0.0);
        this.values.Add(0.0);
        this.times.Add(peakTime - halfWidth / 3.0);
        this.values.Add(halfPeak);
        this.times.Add(peakTime - threeQuarterWidth / 3.0);
        this.values.Add(this.peakValue - quarterPeak);
        this.times.Add(peakTime);
        this.values.Add(this.peakValue);
        this.times.Add(peakTime + threeQuarterWidth * 2.0 / 3.0);
        this.values.Add(this.peakValue - quarterPeak);
        this.times.Add(peakTime + halfWidth * 2.0 / 3.0);
        this.values.Add(halfPeak);
        double volume = 0.083333333333333329 * this.areaSquareMiles / 0.0015625 / 2.2956E-05;
        // fallingTime is solved from the volume left once the two quarter-peak bands are taken
        // off, spread over a band half the peak high.
        volume = volume - threeQuarterWidth * 3600.0 * quarterPeak / 2.0 - (threeQuarterWidth + halfWidth) * 3600.0 * quarterPeak / 2.0;
        if (halfPeak > 0.0)
        {
            this.fallingTime = volume * 2.0 / halfPeak / 3600.0 - halfWidth - peakTime;
        }
        else
        {
            this.fallingTime = 0.0;
        }
        this.times.Add(peakTime + this.fallingTime);
        this.values.Add(0.0);
        // Times and the falling time are multiplied by 60 only at the end; all the arithmetic
        // above uses the unscaled values.
        for (int i = 0; i < this.times.Count; i++)
        {
            this.times[i] *= 60.0;
        }
        this.fallingTime *= 60.0;
        // SI conversion runs only when an exporter exists and its project is SI.
        if (this.exporter != null && this.exporter.Project().UnitSystem == FieldCatalog.TUnitSystem.SI)
        {
            base.ConvertUnits();
        }
    }
}
