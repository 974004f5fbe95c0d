using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Forms;
using PCSWMM;

/// <summary>
/// Computes rainfall statistics for a set of rainfall series, treating each series as one event.
/// </summary>
internal class RainfallEventLoader : ExceedanceEvaluator
{
  private List<TimeSeriesType> seriesList;

  internal RainfallEventLoader(
    DataGridView dataGridView,
    TimeSeriesType timeSeries,
    IDFTab idfTab,
    List<TimeSeriesType> series)
    : base(dataGridView, timeSeries, idfTab)
  {

    seriesList = series;
    // One event per series, in the same order, so RunAsync can pair list_0[i] with seriesList[i].
    stormEvents = BuildEvents();
  }

  protected override async void RunAsync()
  {
    // Each parallel worker writes only its own slot, so the loops below need no locking.
    float[][] ret = new float[stormEvents.Count][];

    await System.Threading.Tasks.Task.Run(() =>
    {
      if (seriesList.Count == 1)
      {
        ret[0] = CreateEmptyValues(idfCurve.Durations.Count);

        if (seriesList[0].GetMinStepMinutes(out double minStep))
        {

          double scale = idfCurve.GetUnitConversionFactor(seriesList[0]);

          Parallel.For(0, idfCurve.Durations.Count, index =>
          {
            // A duration is skipped if it is shorter than the series' smallest step or longer than
            // the event span. It then keeps the value method_3 put there.
            if (idfCurve.Durations[index] >= minStep
            && stormEvents[0].Duration.TotalMinutes >= idfCurve.Durations[index]
            && TryGetMaxIntensity(seriesList[0], stormEvents[0], idfCurve.Durations[index], out double value))
              ret[0][index] = (float)Math.Round(value * scale, 3);
          }
          );
        }
      }
      else
      {
        double[] minSteps = new double[seriesList.Count];
        for (int i = 0; i < minSteps.Length; i++)
        {
          // The boolean result is ignored; minSteps[i] takes whatever the out value holds.
          seriesList[i].GetMinStepMinutes(out double minStep);
          minSteps[i] = minStep;

          _ = seriesList[i].IsDepthRainfall;
        }

        Parallel.For(0, stormEvents.Count, index =>
        {
          ret[index] = RateEvent(stormEvents[index], seriesList[index], minSteps[index]);
        }
        );
      }
    }
    );

    ShowResults(ret, true);
  }

  private List<DisaggregationEngine.StormEvent> BuildEvents()
  {
    DisaggregationEngine.StormEvent stormEvent;
    List<DisaggregationEngine.StormEvent> tgroupList = new List<DisaggregationEngine.StormEvent>();
    for (int item = 0; item < seriesList.Count; item++)
    {
      stormEvent = CreateEvent(seriesList[item]);
      tgroupList.Add(stormEvent);
    }
    return tgroupList;
  }

  private DisaggregationEngine.StormEvent CreateEvent(TimeSeriesType timeSeries)
  {
    DisaggregationEngine.StormEvent stormEvent = new DisaggregationEngine.StormEvent
    {
      Label = timeSeries.ID,
      StartTime = timeSeries.Time[0],
      EndTime = timeSeries.Time[timeSeries.Time.Length - 1]
    };
    // Span from the first to the last time stamp, e.g. 00:00 to 06:30 gives 6.5 hours. A series
    // with no time stamps throws on Time[0].
    stormEvent.Duration = stormEvent.EndTime - stormEvent.StartTime;
    return stormEvent;
  }
}
