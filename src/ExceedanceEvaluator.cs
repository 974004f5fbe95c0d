using System;
using System.Collections.Generic;
using PCSWMM;

/// <summary>
/// Rates rainfall events against an IDF curve: for each event, the greatest average intensity of
/// the series over each of the curve's durations, handed to a rating function that turns them
/// into the event's return period.
/// </summary>
internal partial class ExceedanceEvaluator
{
  private readonly IdfCurve curve;

  private readonly TimeSeriesType series;

  internal ExceedanceEvaluator(IdfCurve curve, TimeSeriesType series)
  {
    this.curve = curve;
    this.series = series;
  }

  /// <summary>
  /// The return period of each event, from rate(event index, intensities). The intensities are
  /// given in the order of the curve's duration columns (as IdfCurve.FillSeriesData reads them);
  /// a duration shorter than the series' smallest step or longer than the event gets -1.
  /// </summary>
  internal double[] ComputeReturnPeriods(List<DisaggregationEngine.StormEvent> events, Func<int, float[], double> rate)
  {
    int[] durations = GetDurations();
    double[] result = new double[events.Count];
    series.GetMinStepMinutes(out double minStep);
    for (int e = 0; e < events.Count; e++)
    {
      float[] intensities = new float[durations.Length];
      for (int d = 0; d < durations.Length; d++)
      {
        if (durations[d] < minStep || events[e].Duration.TotalMinutes < durations[d])
        {
          intensities[d] = -1f;
        }
        else
        {
          intensities[d] = (float)MaxIntensity(series, events[e], durations[d], minStep);
        }
      }
      result[e] = rate(e, intensities);
    }
    return result;
  }

  /// <summary>The curve's durations in minutes, in the order its table columns are read.</summary>
  private int[] GetDurations()
  {
    using (ScrollableDataGridView grid = new ScrollableDataGridView())
    {
      Dictionary<int, List<Tuple<double, double>>> table = new Dictionary<int, List<Tuple<double, double>>>();
      curve.RefreshGrid(grid);
      curve.FillSeriesData(table, grid);
      return new List<int>(table.Keys).ToArray();
    }
  }

  /// <summary>
  /// The greatest average intensity (per hour) over a window of the given minutes starting at a
  /// time of the series inside the event. Each value holds from its time to the next one (the
  /// last for the smallest step); depth series are summed, rate series integrated.
  /// </summary>
  private static double MaxIntensity(TimeSeriesType series, DisaggregationEngine.StormEvent stormEvent, double minutes, double minStep)
  {
    DateTime[] times = series.Time;
    float[] values = series.Value;
    bool isDepth = series.IsDepthRainfall;
    double best = 0.0;
    for (int i = 0; i < times.Length; i++)
    {
      if (times[i] < stormEvent.StartTime)
      {
        continue;
      }
      if (times[i] > stormEvent.EndTime)
      {
        break;
      }
      DateTime windowEnd = times[i].AddMinutes(minutes);
      double depth = 0.0;
      for (int j = i; j < times.Length && times[j] < windowEnd && times[j] <= stormEvent.EndTime; j++)
      {
        double step = j + 1 < times.Length ? (times[j + 1] - times[j]).TotalMinutes : minStep;
        if (step <= 0.0)
        {
          continue;
        }
        double inside = Math.Min(step, (windowEnd - times[j]).TotalMinutes);
        depth += isDepth ? values[j] * inside / step : values[j] * inside / 60.0;
      }
      best = Math.Max(best, depth * 60.0 / minutes);
    }
    return best;
  }
}
