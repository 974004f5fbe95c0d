/*
 * Builds a dimensionless unit hydrograph curve for a peak rate factor (PRF) read from the shape.
 * The curve is (t·e^(1−t))^n, sampled every 0.1 until it peaks and then falls below 0.0001. Its
 * peak rate is 645.33 / (sum × 0.1). ComputeRatios starts n from a table interpolation, then
 * bisects inside that table bracket until the curve's peak rate is within 0.1 of the PRF, for up
 * to 100 passes.
 */
using System;
using System.Collections.Generic;
using PCSWMM;
using TatukGIS.NDK;

internal class UnitHydrographModel : DimensionlessUnitHydrograph
{
    private const double RatioStep = 0.1;

    private double peakRateFactor;

    private double lowerShape;

    private double upperShape;

    private double[] ratios;

    internal UnitHydrographModel(TGIS_Shape shape, ArmInterfaceExporter exporter) : base(shape, exporter)
    {
        this.SelectedIndex = -1;
    }

    protected override string GetTypeLabel()
    {
        return "Dimensionless UH (" + this.peakRateFactor.ToString() + ")";
    }

    protected override void EnsurePrfSelected()
    {
        FieldCatalog.FieldDefinition field = RunoffOptions.FieldDefinitions()[27];
        // A value outside 50–2000 is logged but still used.
        this.peakRateFactor = Convert.ToDouble(this.GetShape().GetField(field.GetFieldName()));
        if (this.peakRateFactor < 50.0 || this.peakRateFactor > 2000.0)
        {
            this.exporter.LogError(this.BuildLogPrefix() + field.Label + " (50 - 2000)" + AppConstants.ColonSeparator() + string.Format(Localizer2.GetLocalizedString("1112"), this.peakRateFactor));
        }
    }

    protected override double GetPeakRateFactor()
    {
        return this.peakRateFactor;
    }

    protected override double[] GetRatioCurve(out double step)
    {
        // The step handed back is 0.1, the spacing of the curve; a PRF of zero or less gives a
        // one-entry curve of 0.
        step = RatioStep;
        if (this.peakRateFactor > 0.0)
        {
            this.ComputeRatios();
        }
        else
        {
            this.ratios = new double[1];
        }
        return this.ratios;
    }

    private void ComputeRatios()
    {
        double shape = this.EstimateShape();
        double peakRate = EvaluatePeakRate(shape);
        int maxIterations = 100;
        int iteration = 1;
        double lower = this.lowerShape;
        double upper = this.upperShape;
        // RatioStep doubles as the tolerance here. The first test uses the interpolated shape, and
        // each later pass tries the middle of the current bracket. Because a rate above the PRF
        // lowers the upper bound, the search relies on the rate rising with the shape.
        while (!(Math.Abs(this.peakRateFactor - peakRate) <= RatioStep) && iteration <= maxIterations)
        {
            shape = (lower + upper) / 2.0;
            peakRate = EvaluatePeakRate(shape);
            if (peakRate > this.peakRateFactor)
            {
                upper = shape;
            }
            else
            {
                lower = shape;
            }
            iteration++;
        }
        List<double> curve = BuildRatioCurve(shape);
        this.ratios = curve.ToArray();
    }

    private static double ComputePeakRate(List<double> curve)
    {
        return 645.33 / (Sum(curve) * RatioStep);
    }

    private static double Sum(List<double> curve)
    {
        double total = 0.0;
        for (int i = 0; i < curve.Count; i++)
        {
            total += curve[i];
        }
        return total;
    }

    /// <summary>
    /// e^n · t^n · e^(−n t) equals (t e^(1−t))^n, which peaks at 1 when t = 1; with n = 1 and t =
    /// 0.5 it is about 0.824.
    /// </summary>
    private static List<double> BuildRatioCurve(double shape)
    {
        List<double> curve = new List<double>();
        double ratio = 0.0;
        double time = 0.0;
        double previous = 0.0;
        curve.Add(ratio);
        while (ratio < 1.0)
        {
            time += RatioStep;
            ratio = Math.Pow(Math.E, shape) * Math.Pow(time, shape) * Math.Pow(Math.E, -shape * time);
            curve.Add(ratio);
            // The rise stops at 1, at the first drop, or after 200 entries, which ends the rise
            // even if rounding keeps the value just under 1.
            if (ratio < previous || curve.Count > 200)
            {
                break;
            }
            previous = ratio;
        }
        // The fall stops below 0.0001 or past 1000 entries, and a final 0 closes the curve.
        while (ratio > 0.0001)
        {
            time += RatioStep;
            ratio = Math.Pow(Math.E, shape) * Math.Pow(time, shape) * Math.Pow(Math.E, -shape * time);
            curve.Add(ratio);
            if (curve.Count > 1000)
            {
                break;
            }
        }
        curve.Add(0.0);
        return curve;
    }

    /// <summary>
    /// Picks the table bracket around the PRF, stores its shapes as lower and upper bounds, and
    /// interpolates linearly. PRF 300 lies in 238–349 with shapes 1.0–2.0, giving 1 + 62 / 111 ≈
    /// 1.559. Below 101 the bracket is 0.01–0.26 over PRF 0–101; from 566 up it is 5.0–20 over
    /// 566–2000.
    /// </summary>
    private double EstimateShape()
    {
        double minimumShape = 0.01;
        double maximumShape = 20.0;
        double maximumPrf = 2000.0;
        if (this.peakRateFactor < PrfValues[0])
        {
            this.lowerShape = minimumShape;
            this.upperShape = ShapeValues[0];
            return this.InterpolateShape(0.0, PrfValues[0]);
        }
        if (this.peakRateFactor >= PrfValues[6])
        {
            this.lowerShape = ShapeValues[6];
            this.upperShape = maximumShape;
            return this.InterpolateShape(PrfValues[6], maximumPrf);
        }
        for (int i = 1; i < PrfValues.Length; i++)
        {
            if (PrfValues[i - 1] <= this.peakRateFactor && !(this.peakRateFactor >= PrfValues[i]))
            {
                this.lowerShape = ShapeValues[i - 1];
                this.upperShape = ShapeValues[i];
                return this.InterpolateShape(PrfValues[i - 1], PrfValues[i]);
            }
        }
        this.exporter.LogError(this.BuildLogPrefix() + "Invalid PRF value" + AppConstants.ColonSeparator() + this.peakRateFactor.ToString());
        return 0.0;
    }

    private double InterpolateShape(double lowerPrf, double upperPrf)
    {
        return this.lowerShape + (this.peakRateFactor - lowerPrf) * (this.upperShape - this.lowerShape) / (upperPrf - lowerPrf);
    }

    internal static double EvaluatePeakRate(double shape)
    {
        return ComputePeakRate(BuildRatioCurve(shape));
    }

    private static readonly double[] PrfValues = new double[] { 101.0, 238.0, 349.0, 433.0, 484.0, 504.0, 566.0 };

    private static readonly double[] ShapeValues = new double[] { 0.26, 1.0, 2.0, 3.0, 3.7, 4.0, 5.0 };
}
