/*
 * Builds rainfall time series and simulation setups. ToIntervalSeries and BuildSeriesFromArrays
 * each run a short-lived routing object with a new exporter whose compute step is stepMinutes ×
 * 60, then return the routed series. CreateSimulation configures an exporter, and BindRainGage or
 * BindRainEvent then gives it one subcatchment. ComputeIdf uses the static curve stored by
 * SetIdfCurve.
 */
using System;
using System.Collections.Generic;
using PCSWMM;

/// <summary>
/// Static methods for building rainfall time series and raingage runs.
/// </summary>
public class TimeSeriesBuilder
{
    /// <summary>
    /// Shared by all callers; it stays unset until SetIdfCurve is called.
    /// </summary>
    private static ExponentialInfiltration idfCurve;

    public static TimeSeriesType ToIntervalSeries(TimeSeriesType series, int dischargeRate, int stepMinutes)
    {
        RoutedHydrograph hydrograph = new RoutedHydrograph(null, null);
        hydrograph.SetDischargeRate(dischargeRate);
        hydrograph.exporter = new ArmInterfaceExporter(null, null, null);
        hydrograph.LoadTimeSeries(series);
        // The step is given in minutes and multiplied by 60, so 5 becomes 300. Route runs only
        // after both the series and the step are set.
        hydrograph.exporter.SetComputeStep(stepMinutes * 60);
        hydrograph.Route();
        return hydrograph.ToTimeSeries();
    }

    /// <summary>
    /// The arrays are copied into new lists, so the caller's arrays are not kept, and times and
    /// values pair by index.
    /// </summary>
    public static TimeSeriesType BuildSeriesFromArrays(double[] times, double[] values, int stepMinutes)
    {
        ChannelRouting routing = new ChannelRouting(null, null);
        routing.times = new List<double>();
        routing.values = new List<double>();
        routing.times.AddRange(times);
        routing.values.AddRange(values);
        routing.exporter = new ArmInterfaceExporter(null, null, null);
        routing.exporter.SetComputeStep(stepMinutes * 60);
        routing.Route();
        return routing.ToTimeSeries();
    }

    /// <summary>
    /// Binds rainfall data to a new raingage on the exporter.
    /// </summary>
    /// <param name="exporter">The exporter that receives the raingage run.</param>
    /// <param name="rainfall">The new rainfall data.</param>
    public static void BindRainGage(ArmInterfaceExporter exporter, TimeSeriesType rainfall)
    {
        RunoffHydrograph hydrograph = new RunoffHydrograph(null, exporter);
        TRaingage raingage = new TRaingage();
        hydrograph.ApplyDefaults(new RainfallWindow(raingage, rainfall, exporter.Host().GetOpacity()));
        hydrograph.exporter = exporter;
        // Unlike BindRainEvent, this path prepares and routes the hydrograph before passing it to
        // the exporter, and it leaves the raingage times at their defaults.
        hydrograph.PrepareInputs();
        hydrograph.Route();
        exporter.SetSingleSubcatchment(hydrograph);
    }

    public static ArmInterfaceExporter CreateSimulation(DateTime startTime, int stepMinutes, int duration, double reportStep)
    {
        RunoffSettings settings = new RunoffSettings(null);
        settings.SetOpacity(0.8);
        settings.SetScale(0.8);
        ArmInterfaceExporter exporter = new ArmInterfaceExporter(settings, null, null);
        exporter.SetReportStep(reportStep);
        exporter.SetComputeStep(stepMinutes * 60);
        exporter.SetTimes(duration, startTime);
        // Monthly factors are set up last, once the report step, compute step and times are in
        // place.
        exporter.SimulationClock().InitializeMonthlyFactors(exporter.Project());
        return exporter;
    }

    public static void BindRainEvent(ArmInterfaceExporter exporter, TimeSeriesType rainfall, DateTime startTime, int duration)
    {
        PeakFlowSubcatchment subcatchment = new PeakFlowSubcatchment(null, exporter);
        TRaingage raingage = new TRaingage();
        // The start time and duration come from the caller, and the subcatchment is attached
        // without being routed.
        raingage.StartTime = startTime;
        raingage.Duration = duration;
        subcatchment.ApplyDefaults(new RainfallWindow(raingage, rainfall, exporter.Host().GetOpacity()));
        exporter.SetSingleSubcatchment(subcatchment);
    }

    public static double ComputeIdf(double x, double y, double z)
    {
        // SetIdfCurve must have been called before this method.
        return idfCurve.ComputeRate(x, y, z);
    }

    public static void SetIdfCurve(double coefficient, double exponent)
    {
        idfCurve = ExponentialInfiltration.Create(coefficient, exponent);
    }
}
