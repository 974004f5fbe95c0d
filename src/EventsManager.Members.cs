using System.Collections.Generic;
using Nevron.UI.WinForm.Controls;

/// <summary>
/// Other names under which callers reach the events panel's lists and commands.
/// </summary>
public partial class EventsManager
{
	internal Dictionary<string, DisaggregationEngine.StormEvent> dictionary_0 => events;

	internal Dictionary<string, SeriesStyle> dictionary_1 => EventGroups;

	internal NCommand ncommand_10 => ShowChartCommand;
}
