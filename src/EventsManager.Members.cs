/*
 * Exposes the events panel's members under further names, each forwarding its arguments unchanged.
 * RefreshEvents and UpdateEventsTab both call RefreshEventGrid, so they do the same work.
 */
using System.Collections.Generic;
using Nevron.UI.WinForm.Controls;
using PCSWMM;

/// <summary>
/// Other names under which callers reach the events panel's lists and commands.
/// </summary>
public partial class EventsManager
{
	internal int GetEventCount() => EventCount();

	internal void RefreshEvents() => RefreshEventGrid();

	internal void UpdateEventsTab() => RefreshEventGrid();

	internal bool method_55(out List<DisaggregationEngine.StormEvent> allEvents) => TryGetAllEvents(out allEvents);

	/// <summary>
	/// key is passed by reference and may be changed by NextEventKey.
	/// </summary>
	internal string method_73(ref int key) => NextEventKey(ref key);

	internal List<DisaggregationEngine.StormEvent> GetEvents() => GetSortedEvents();

	internal DisaggregationEngine.StormEvent GetSelectedDateTimeRange() => GetSelectedEvent();

	internal void UpdateSelection() => UpdateSelectedEvents();

	internal void SetPlottingPositions(FormIDFOptions.TPlottingPositions plottingPosition) => SetPlottingPosition(plottingPosition);
}
