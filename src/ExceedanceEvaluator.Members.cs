using System;
using System.Collections.Generic;
using System.Windows.Forms;
using PCSWMM;

/// <summary>
/// The IDF tab's form of the evaluator: the greatest intensity of each event over each duration
/// of the tab's IDF curve, shown in the tab's grid.
/// </summary>
internal partial class ExceedanceEvaluator
{
  /// <summary>The grid the results are shown in.</summary>
  protected DataGridView resultsGrid;

  /// <summary>The events, one row of the results each.</summary>
  protected List<DisaggregationEngine.StormEvent> stormEvents = new List<DisaggregationEngine.StormEvent>();

  /// <summary>The IDF curve whose durations are rated.</summary>
  protected IdfCurve idfCurve;

  internal ExceedanceEvaluator(DataGridView dataGridView, TimeSeriesType timeSeries, IDFTab idfTab)
  {
    resultsGrid = dataGridView;
    series = timeSeries;
    curve = idfCurve = idfTab?.Curve;
  }

  /// <summary>
  /// Rates each event of stormEvents on the series and shows the results.
  /// </summary>
  protected virtual async void RunAsync()
  {
    float[][] ret = new float[stormEvents.Count][];
    series.GetMinStepMinutes(out double minStep);
    await System.Threading.Tasks.Task.Run(() =>
    {
      for (int i = 0; i < stormEvents.Count; i++)
      {
        ret[i] = RateEvent(stormEvents[i], series, minStep);
      }
    });
    ShowResults(ret, true);
  }

  /// <summary>
  /// Shows the results in the grid: a row per event of stormEvents with its label and then its value
  /// for each duration of the curve; a duration without a value (below zero) stays blank. When
  /// complete, the grid is enabled again.
  /// </summary>
  protected void ShowResults(float[][] values, bool complete)
  {
    resultsGrid.Rows.Clear();
    resultsGrid.Columns.Clear();
    resultsGrid.Columns.Add("Event", string.Empty);
    foreach (double duration in idfCurve.Durations)
    {
      resultsGrid.Columns.Add(null, IdfCurve.FormatDurationLabel(duration));
    }
    for (int i = 0; i < values.Length; i++)
    {
      object[] cells = new object[values[i].Length + 1];
      cells[0] = stormEvents[i].Label;
      for (int d = 0; d < values[i].Length; d++)
      {
        cells[d + 1] = values[i][d] < 0f ? null : (object)values[i][d];
      }
      resultsGrid.Rows.Add(cells);
    }
    resultsGrid.Enabled = complete;
  }

  /// <summary>
  /// The event's value for each duration of the curve, in the curve's units and rounded to 3
  /// decimals; a duration shorter than the smallest step or longer than the event keeps the -1
  /// of CreateEmptyValues.
  /// </summary>
  protected float[] RateEvent(DisaggregationEngine.StormEvent stormEvent, TimeSeriesType timeSeries, double minStep)
  {
    float[] values = CreateEmptyValues(idfCurve.Durations.Count);
    double scale = idfCurve.GetUnitConversionFactor(timeSeries);
    for (int index = 0; index < values.Length; index++)
    {
      if (idfCurve.Durations[index] >= minStep
        && stormEvent.Duration.TotalMinutes >= idfCurve.Durations[index]
        && TryGetMaxIntensity(timeSeries, stormEvent, idfCurve.Durations[index], out double value))
      {
        values[index] = (float)Math.Round(value * scale, 3);
      }
    }
    return values;
  }

  /// <summary>
  /// A value per duration, each -1 (no value) until it is computed.
  /// </summary>
  protected float[] CreateEmptyValues(int count)
  {
    float[] values = new float[count];
    for (int i = 0; i < count; i++)
    {
      values[i] = -1f;
    }
    return values;
  }

  /// <summary>
  /// The greatest average intensity (per hour) of the series over a window of the given minutes
  /// inside the event; false when the series has no smallest step.
  /// </summary>
  protected bool TryGetMaxIntensity(TimeSeriesType timeSeries, DisaggregationEngine.StormEvent stormEvent, double minutes, out double value)
  {
    value = 0.0;
    if (!timeSeries.GetMinStepMinutes(out double minStep))
    {
      return false;
    }
    value = MaxIntensity(timeSeries, stormEvent, minutes, minStep);
    return true;
  }
}
