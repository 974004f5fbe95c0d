using System.Collections.Generic;

internal partial class ExceedanceEvaluator
{
  /// <summary>
  /// Rates the given events on the series and shows them in the grid.
  /// </summary>
  internal void Run(List<DisaggregationEngine.StormEvent> events)
  {
    stormEvents = events;
    RunAsync();
  }
}
