using System.Collections.Generic;
using Nevron.UI.WinForm.Controls;
using PCSWMM;

/// <summary>
/// Other names under which callers reach the events panel's lists and commands.
/// </summary>
public partial class EventsManager
{
	internal Dictionary<string, DisaggregationEngine.StormEvent> dictionary_0 => events;

	internal Dictionary<string, SeriesStyle> dictionary_1 => EventGroups;

	internal NCommand ncommand_10 => ShowChartCommand;

	internal NCommand ncommand_11 => ClearTitleCommand;

	internal List<DisaggregationEngine.StormEvent> list_0 => selectedEvents;

	internal void method_1(bool value) => SetSuppressSelection(value);

	internal bool method_2() => HasChanges();

	internal int method_3() => EventCount();

	internal int GetEventCount() => EventCount();

	internal bool method_4() => IsGroupSelected();

	internal string method_5() => SelectedGroupTag();

	internal void method_14(FormMain mainForm, FormSensitivity sensitivityForm) => AttachSensitivityForm(mainForm, sensitivityForm);

	internal bool method_22(bool saveAs) => SaveEvents(saveAs);

	internal void method_25() => DeleteSelectedEvents();

	internal object[] method_28() => GetSelectedRowValues();

	internal void method_29() => ClearAllEvents();

	internal void method_30() => RefreshEventGrid();

	internal void RefreshEvents() => RefreshEventGrid();

	internal void UpdateEventsTab() => RefreshEventGrid();

	internal void method_40(ScrollableDataGridView grid, string key, bool suppress) => SelectEventRow(grid, key, suppress);

	internal void method_41(float firstValue, int firstColumn, float secondValue, int secondColumn) => SelectRowByValues(firstValue, firstColumn, secondValue, secondColumn);

	internal void method_44(string selectedKey, bool rebuildGroups, bool refreshGrid) => RenumberEvents(selectedKey, rebuildGroups, refreshGrid);

	internal bool method_55(out List<DisaggregationEngine.StormEvent> allEvents) => TryGetAllEvents(out allEvents);

	internal void method_61(List<ListItem> seriesItems) => LoadSeriesList(seriesItems);

	internal List<SeriesStyle> method_67() => GetGroupList();

	internal void method_69() => ClearEvents();

	internal void method_70(List<DisaggregationEngine.StormEvent> newEvents) => AddEvents(newEvents);

	internal void method_71(DisaggregationEngine.StormEvent stormEvent) => AddOrReplaceEvent(stormEvent);

	internal void method_72(EventsManager other) => ShareStateWith(other);

	internal string method_73(ref int key) => NextEventKey(ref key);

	internal List<DisaggregationEngine.StormEvent> method_78(Dictionary<string, SeriesStyle> groups) => GetEventsInGroups(groups);

	internal void method_81(TimeSeriesType series, int row, double minimum, double maximum, string group) => TagEventsInRange(series, row, minimum, maximum, group);

	internal void method_82(System.DateTime startDate, System.DateTime endDate, string group) => TagEventsByDate(startDate, endDate, group);

	internal void method_83(double minimumHours, double maximumHours, string group) => TagEventsByDuration(minimumHours, maximumHours, group);

	internal void method_84() => ClearGroupTags();

	internal List<DisaggregationEngine.StormEvent> method_90() => GetAllEvents();

	internal List<DisaggregationEngine.StormEvent> GetEvents() => GetSortedEvents();

	internal DisaggregationEngine.StormEvent GetSelectedDateTimeRange() => GetSelectedEvent();

	internal void UpdateSelection() => UpdateSelectedEvents();

	internal void SetPlottingPositions(FormIDFOptions.TPlottingPositions plottingPosition) => SetPlottingPosition(plottingPosition);
}
