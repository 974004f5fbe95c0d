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
  protected DataGridView dataGridView_0;

  /// <summary>The events, one row of the results each.</summary>
  protected List<DisaggregationEngine.StormEvent> list_0 = new List<DisaggregationEngine.StormEvent>();

  /// <summary>The IDF curve whose durations are rated.</summary>
  protected IdfCurve class450_0;

  internal ExceedanceEvaluator(DataGridView dataGridView, TimeSeriesType timeSeries, IDFTab idfTab)
  {
    dataGridView_0 = dataGridView;
    series = timeSeries;
    curve = class450_0 = idfTab?.Curve;
  }

  /// <summary>
  /// Rates each event of list_0 on the series and shows the results.
  /// </summary>
  protected virtual async void RunAsync()
  {
    float[][] ret = new float[list_0.Count][];
    series.GetMinStepMinutes(out double minStep);
    await System.Threading.Tasks.Task.Run(() =>
    {
      for (int i = 0; i < list_0.Count; i++)
      {
        ret[i] = method_2(list_0[i], series, minStep);
      }
    });
    method_1(ret, true);
  }

  /// <summary>
  /// Shows the results in the grid: a row per event of list_0 with its label and then its value
  /// for each duration of the curve; a duration without a value (below zero) stays blank. When
  /// complete, the grid is enabled again.
  /// </summary>
  protected void method_1(float[][] values, bool complete)
  {
    dataGridView_0.Rows.Clear();
    dataGridView_0.Columns.Clear();
    dataGridView_0.Columns.Add("Event", string.Empty);
    foreach (double duration in class450_0.list_4)
    {
      dataGridView_0.Columns.Add(null, IdfCurve.FormatDurationLabel(duration));
    }
    for (int i = 0; i < values.Length; i++)
    {
      object[] cells = new object[values[i].Length + 1];
      cells[0] = list_0[i].Label;
      for (int d = 0; d < values[i].Length; d++)
      {
        cells[d + 1] = values[i][d] < 0f ? null : (object)values[i][d];
      }
      dataGridView_0.Rows.Add(cells);
    }
    dataGridView_0.Enabled = complete;
  }

  /// <summary>
  /// The event's value for each duration of the curve, in the curve's units and rounded to 3
  /// decimals; a duration shorter than the smallest step or longer than the event keeps the -1
  /// of method_3.
  /// </summary>
  protected float[] method_2(DisaggregationEngine.StormEvent stormEvent, TimeSeriesType timeSeries, double minStep)
  {
    float[] values = method_3(class450_0.list_4.Count);
    double scale = class450_0.method_94(timeSeries);
    for (int index = 0; index < values.Length; index++)
    {
      if (class450_0.list_4[index] >= minStep
        && stormEvent.Duration.TotalMinutes >= class450_0.list_4[index]
        && method_4(timeSeries, stormEvent, class450_0.list_4[index], out double value))
      {
        values[index] = (float)Math.Round(value * scale, 3);
      }
    }
    return values;
  }

  /// <summary>
  /// A value per duration, each -1 (no value) until it is computed.
  /// </summary>
  protected float[] method_3(int count)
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
  protected bool method_4(TimeSeriesType timeSeries, DisaggregationEngine.StormEvent stormEvent, double minutes, out double value)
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
