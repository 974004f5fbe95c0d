using System;
using System.Data;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using PCSWMM;

/// <summary>
/// Fills the event table with the statistics of each selected event, computed in parallel.
/// </summary>
internal class SeriesEventLoader : IStateful
{
  private bool cancelled;
  private FormMain formMain;
  private EventsManager eventsManager;
  private GroupedColumnHeaderGrid grid;
  private DataTable table;
  private TimeSeriesType series;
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

  internal SeriesEventLoader(
    GroupedColumnHeaderGrid eventGrid,
    EventsManager manager,
    TimeSeriesType timeSeries)
  {
    formMain = AppContext.MainForm;
    grid = eventGrid;
    eventsManager = manager;
    series = timeSeries;
  }

  private async void LoadRowsAsync()
  {
    try
    {
      PrepareTable();

      // If this token is cancelled, Parallel.For throws OperationCanceledException. The catch
      // below absorbs it, and FillTable is skipped.
      cancellation = new CancellationTokenSource();
      var parallelOptions = new ParallelOptions
      {
        CancellationToken = cancellation.Token,
        MaxDegreeOfParallelism = Environment.ProcessorCount
      };

      // One row per selected event; each worker fills only its own slot.
      object[][] ret = new object[eventsManager.selectedEvents.Count][];

      await System.Threading.Tasks.Task.Run(() =>
      Parallel.For(0, eventsManager.selectedEvents.Count, parallelOptions, index =>
      ret[index] = BuildRow(eventsManager.selectedEvents[index]))
      );

      FillTable(ret);
    }
    catch (Exception ex)
    {
      Console.Write(ex.Message);
    }
  }

  private void PrepareTable()
  {
    FunctionDisplayInfo func = new FunctionDisplayInfo();
    table = eventsManager.CreateEventTable();
    func.LoadFunction(series?.Fn, false);
    // Value columns follow the ones from CreateEventTable. BuildRow fills the first four itself
    // and puts values from index 4 on.
    for (int intFactor = 0; intFactor < func.unitIndex; intFactor++)
    {
      DataColumn dataColumn = table.Columns.Add();
      dataColumn.Caption = func.GetLabel(intFactor);
      dataColumn.DataType = typeof(float);
    }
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
      if (rows != null)
      {
        for (int i = 0; i < rows.Length; i++)
          table.Rows.Add(rows[i]);
      }
      eventsManager.BindEventTable(table);
    }
  }

  private object[] BuildRow(DisaggregationEngine.StormEvent stormEvent)
  {
    object[] ret = new object[table.Columns.Count];
    // A new FunctionDisplayInfo per row, so parallel workers share none.
    FunctionDisplayInfo func = new FunctionDisplayInfo();
    formMain.Graph.ApplyFunctionUnits(func, series.Fn);
    ret[0] = stormEvent.GetNumericId();
    ret[1] = stormEvent.Group;
    ret[2] = stormEvent.StartTime;
    // For example, 100 minutes gives 1.67 hours.
    ret[3] = Math.Round(stormEvent.Duration.TotalHours, 2);

    int column = 4;
    for (; column < ret.Length; column++)
    {
      ret[column] = null;
    }

    bool computeFlag = true;
    // When building or computing fails, the value columns keep null.
    if (EventsManager.TryBuildFunction(series, stormEvent, out FunctionType functionType, ref computeFlag)
    && ObjFunction.ComputeSeries(func, functionType, computeFlag))
    {
      int unit = 0;
      for (; unit < func.unitIndex; unit++)
      {
        ret[4 + unit] = func.values[unit, 0];
      }
    }
    return ret;
  }
}
