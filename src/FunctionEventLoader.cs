using System;
using System.Collections.Generic;
using System.Data;
using System.Threading;
using System.Threading.Tasks;
using PCSWMM;

/// <summary>
/// Fills the event table for a function with several locations: for each selected event, one
/// statistic (the chosen event type) of each location, followed by the value's return period and
/// exceedance frequency when those are shown. Works as SeriesEventLoader does for one series.
/// </summary>
internal class FunctionEventLoader : IStateful
{
  private bool cancelled;
  private FormMain formMain;
  private EventsManager eventsManager;
  private GroupedColumnHeaderGrid grid;
  private DataTable table;
  private FunctionType function;
  private int statisticIndex;
  private CancellationTokenSource cancellation;

  /// <summary>
  /// True once Start has been called, until Stop is called again.
  /// </summary>
  public bool IsActive() => cancelled;

  /// <summary>
  /// Start cancels the load and unbinds the event table.
  /// </summary>
  public void Start()
  {
    cancelled = true;
    cancellation?.Cancel();
    eventsManager.BindEventTable(null);
  }

  public void Stop()
  {
    try
    {
      // The grid stays disabled until the event table is bound again.
      grid.Visible = true;
      grid.Enabled = false;
      cancelled = false;
      LoadRowsAsync();
    }
    catch (Exception ex)
    {
      Console.Write(ex.Message);
    }
  }

  internal FunctionEventLoader(GroupedColumnHeaderGrid eventGrid, EventsManager manager, FunctionType functionType, int statistic)
  {
    formMain = AppContext.MainForm;
    grid = eventGrid;
    eventsManager = manager;
    function = functionType;
    statisticIndex = Math.Max(0, statistic);
  }

  /// <summary>
  /// The return period in years of each value among all values, ranked largest first with ties
  /// sharing their first rank, by the plotting position over the record's years (see
  /// FormEventDurationAnalysis.ComputePlottingPosition). frequencies gives the exceedance
  /// frequency per year of each value (the inverse). Results are rounded to the given decimals
  /// and keep the order of values.
  /// </summary>
  internal static double[] ComputeReturnPeriods(double[] values, int decimals, FormIDFOptions.TPlottingPositions plottingPosition, double years, out double[] frequencies)
  {
    double[] periods = new double[values.Length];
    frequencies = new double[values.Length];
    int[] order = new int[values.Length];
    for (int i = 0; i < order.Length; i++)
    {
      order[i] = i;
    }
    Array.Sort(order, (a, b) => values[b].CompareTo(values[a]));
    PeriodAnalysis analysis = new PeriodAnalysis();
    analysis.plottingPosition = plottingPosition;
    int rank = 1;
    for (int i = 0; i < order.Length; i++)
    {
      if (i == 0 || values[order[i]] != values[order[i - 1]])
      {
        rank = i + 1;
      }
      double frequency = FormEventDurationAnalysis.ComputePlottingPosition(analysis, rank, years);
      frequencies[order[i]] = Math.Round(frequency, decimals);
      periods[order[i]] = frequency > 0.0 ? Math.Round(1.0 / frequency, decimals) : 0.0;
    }
    return periods;
  }

  private async void LoadRowsAsync()
  {
    try
    {
      bool withPeriods = eventsManager.ReturnPeriodChecked();
      bool withFrequencies = eventsManager.FrequencyChecked();
      PrepareTable(withPeriods, withFrequencies);
      cancellation = new CancellationTokenSource();
      var parallelOptions = new ParallelOptions
      {
        CancellationToken = cancellation.Token,
        MaxDegreeOfParallelism = Environment.ProcessorCount
      };
      List<DisaggregationEngine.StormEvent> events = eventsManager.selectedEvents;
      int locationCount = function.Locations.Count;
      // values[location][event]; each worker fills only its own event slot.
      double[][] values = new double[locationCount][];
      for (int i = 0; i < locationCount; i++)
      {
        values[i] = new double[events.Count];
      }
      await Task.Run(() =>
      Parallel.For(0, events.Count, parallelOptions, index =>
      {
        for (int i = 0; i < locationCount; i++)
        {
          values[i][index] = ComputeValue(function.Locations[i], events[index]);
        }
      }));
      object[][] rows = new object[events.Count][];
      int step = 1 + (withPeriods ? 1 : 0) + (withFrequencies ? 1 : 0);
      for (int e = 0; e < events.Count; e++)
      {
        rows[e] = new object[table.Columns.Count];
        rows[e][0] = events[e].GetNumericId();
        rows[e][1] = events[e].Group;
        rows[e][2] = events[e].StartTime;
        rows[e][3] = Math.Round(events[e].Duration.TotalHours, 2);
      }
      for (int i = 0; i < locationCount; i++)
      {
        double[] periods = null;
        double[] frequencies = null;
        if ((withPeriods || withFrequencies) && events.Count > 0)
        {
          int years = FormEventDurationAnalysis.ComputeReturnPeriodYears(function.Locations[i]);
          periods = ComputeReturnPeriods(values[i], 3, formMain.ModelBridge.tplottingPositions_0, years, out frequencies);
        }
        int column = 4 + i * step;
        for (int e = 0; e < events.Count; e++)
        {
          int c = column;
          rows[e][c++] = (float)values[i][e];
          if (withPeriods)
          {
            rows[e][c++] = (float)periods[e];
          }
          if (withFrequencies)
          {
            rows[e][c] = (float)frequencies[e];
          }
        }
      }
      FillTable(rows);
    }
    catch (Exception ex)
    {
      Console.Write(ex.Message);
    }
  }

  /// <summary>The chosen statistic of one location over one event, or 0 when it cannot be computed.</summary>
  private double ComputeValue(TimeSeriesType series, DisaggregationEngine.StormEvent stormEvent)
  {
    FunctionDisplayInfo info = new FunctionDisplayInfo();
    formMain.Graph.ApplyFunctionUnits(info, series.Fn);
    bool computeFlag = true;
    if (EventsManager.TryBuildFunction(series, stormEvent, out FunctionType eventFunction, ref computeFlag)
    && ObjFunction.ComputeSeries(info, eventFunction, computeFlag)
    && info.values != null && statisticIndex < info.values.GetLength(0))
    {
      return info.values[statisticIndex, 0];
    }
    return 0.0;
  }

  private void PrepareTable(bool withPeriods, bool withFrequencies)
  {
    table = eventsManager.CreateEventTable();
    for (int i = 0; i < function.Locations.Count; i++)
    {
      AddColumn(function.Locations[i].ID);
      if (withPeriods)
      {
        AddColumn(Localizer2.GetLocalizedString("4763"));
      }
      if (withFrequencies)
      {
        AddColumn(Localizer2.GetLocalizedString("4764"));
      }
    }
  }

  private void AddColumn(string caption)
  {
    DataColumn dataColumn = table.Columns.Add();
    dataColumn.Caption = caption;
    dataColumn.DataType = typeof(float);
  }

  private void FillTable(object[][] rows)
  {
    // Checked after the computation, so a cancel while it ran discards the rows.
    if (cancelled)
    {
      eventsManager.EnableGridIfInfoHidden();
    }
    else
    {
      for (int i = 0; i < rows.Length; i++)
      {
        table.Rows.Add(rows[i]);
      }
      eventsManager.BindEventTable(table);
    }
  }
}
