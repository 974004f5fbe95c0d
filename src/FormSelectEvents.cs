/*
 * Finds storm events in a chosen series and adds those whose total depth reaches a minimum to the
 * main form's graph events, and builds fixed calendar periods as events. The constructor fills the
 * list with series, and SetSeriesItems may replace them with entries that are whole functions. On
 * OK each series is summarised by DisaggregationEngine with the inter-event time, kept events get
 * an end time and are normalised, and the set is handed to EventsManager in one call. The caller
 * reads addedEventCount and eventsAdded after the dialog closes.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using PCSWMM;
using PCSWMM.Enums;

// Form of the program's own, written from its callers: automatic selection of storm events in a
// series (wet periods separated by a dry inter-event time, above a minimum total), added to the
// graph's events; and the calendar periods used as events.
public class FormSelectEvents : Form
{
	private readonly FormMain formMain;

	private ComboBox cmbSeries;

	private NumericUpDown numInterEvent;

	private NumericUpDown numMinTotal;

	/// <summary>The number of events added.</summary>
	internal int addedEventCount;

	/// <summary>Set when events were added, so the caller renumbers and redraws them.</summary>
	internal bool eventsAdded;

	public FormSelectEvents(FormMain mainForm, List<TimeSeriesType> series, TimeSeriesType selected)
	{
		this.formMain = mainForm;
		this.Text = "Select Events";
		this.FormBorderStyle = FormBorderStyle.FixedDialog;
		this.MaximizeBox = false;
		this.MinimizeBox = false;
		this.StartPosition = FormStartPosition.CenterParent;
		this.ClientSize = new Size(360, 140);
		this.cmbSeries = new ComboBox { Location = new Point(150, 12), Width = 200, DropDownStyle = ComboBoxStyle.DropDownList };
		foreach (TimeSeriesType item in series)
		{
			ListItem listItem = new ListItem(item);
			listItem.SetText(item.ID);
			this.cmbSeries.Items.Add(listItem);
		}
		// IndexOf returns -1 when the selected series is not in the list, so Math.Max falls back
		// to the first entry.
		this.cmbSeries.SelectedIndex = Math.Max(0, selected == null ? 0 : series.IndexOf(selected));
		// Hours between events, from 1 to 240, defaulting to 6.
		this.numInterEvent = new NumericUpDown { Location = new Point(150, 42), Width = 80, Minimum = 1, Maximum = 240, Value = 6 };
		// Minimum and value both start at zero, so by default every event found is kept.
		this.numMinTotal = new NumericUpDown { Location = new Point(150, 72), Width = 80, Maximum = 100000, DecimalPlaces = 2 };
		Button btnOK = new Button { Text = "OK", Location = new Point(194, 106) };
		btnOK.Click += new EventHandler(this.btnOK_Click);
		Button btnCancel = new Button { Text = "Cancel", Location = new Point(276, 106), DialogResult = DialogResult.Cancel };
		this.Controls.AddRange(new Control[]
		{
			new Label { Text = "Series", Location = new Point(8, 15), AutoSize = true },
			new Label { Text = "Inter-event time (h)", Location = new Point(8, 45), AutoSize = true },
			new Label { Text = "Minimum total", Location = new Point(8, 75), AutoSize = true },
			this.cmbSeries, this.numInterEvent, this.numMinTotal, btnOK, btnCancel
		});
		this.CancelButton = btnCancel;
	}

	/// <summary>Offers these entries (series or whole functions) instead of the series.</summary>
	internal void SetSeriesItems(List<ListItem> items)
	{
		// Replaces the constructor's list, so call it before the dialog is shown.
		this.cmbSeries.Items.Clear();
		this.cmbSeries.Items.AddRange(items.ToArray());
		if (items.Count > 0)
		{
			this.cmbSeries.SelectedIndex = 0;
		}
	}

	private void btnOK_Click(object sender, EventArgs e)
	{
		ListItem item = this.cmbSeries.SelectedItem as ListItem;
		if (item == null)
		{
			// With nothing selected the dialog stays open and adds no events.
			return;
		}
		List<TimeSeriesType> series = new List<TimeSeriesType>();
		if (item.Value is FunctionType)
		{
			// A function contributes every location series, and each one is summarised on its own.
			series.AddRange(((FunctionType)item.Value).Locations);
		}
		else if (item.Value is TimeSeriesType)
		{
			series.Add((TimeSeriesType)item.Value);
		}
		List<DisaggregationEngine.StormEvent> events = new List<DisaggregationEngine.StormEvent>();
		DisaggregationEngine engine = new DisaggregationEngine(false, true);
		TimeSpan interEvent = TimeSpan.FromHours((double)this.numInterEvent.Value);
		foreach (TimeSeriesType one in series)
		{
			// At least two samples are needed to derive the time step.
			if (one.Time == null || one.Time.Length < 2)
			{
				continue;
			}
			// The step comes from the first two samples only, rounded to whole minutes and at
			// least 1, so a 15-minute gap gives 15 and a 20-second gap gives 1.
			int stepMinutes = (int)Math.Max(1.0, Math.Round((one.Time[1] - one.Time[0]).TotalMinutes));
			DisaggregationEngine.TimeSeriesSummary summary = engine.BuildRunSummary(one, interEvent, one.ID, stepMinutes);
			foreach (DisaggregationEngine.StormEvent stormEvent in summary.Events)
			{
				if (stormEvent.TotalDepth >= (float)this.numMinTotal.Value)
				{
					stormEvent.EndTime = stormEvent.StartTime + stormEvent.Duration;
					this.formMain.Graph.EventsManager?.NormalizeEventTimes(stormEvent);
					events.Add(stormEvent);
				}
			}
		}
		// The count is set even when there is no EventsManager, so it can be nonzero while
		// eventsAdded stays false.
		this.addedEventCount = events.Count;
		if (events.Count > 0 && this.formMain.Graph.EventsManager != null)
		{
			this.formMain.Graph.EventsManager.AddEvents(events);
			this.eventsAdded = true;
		}
		this.DialogResult = DialogResult.OK;
	}

	/// <summary>
	/// Adds one event per calendar period (year, month, week or day) from start until end.
	/// </summary>
	internal static void CreatePeriodEvents(DateTime start, DateTime end, EventType type, List<DisaggregationEngine.StormEvent> events)
	{
		DateTime periodStart = start;
		// Empty when start is not before end, and the last period may run past end: monthly from
		// Jan 15 to Mar 1 gives Jan 15–Feb 15 and Feb 15–Mar 15.
		while (periodStart < end)
		{
			DateTime periodEnd;
			switch (type)
			{
			case EventType.Yearly:
				periodEnd = periodStart.AddYears(1);
				break;
			case EventType.Monthly:
				// AddMonths clamps the day, so Jan 31 gives Feb 28 or 29 and later periods start
				// on that clamped day.
				periodEnd = periodStart.AddMonths(1);
				break;
			case EventType.Weekly:
				periodEnd = periodStart.AddDays(7.0);
				break;
			// Daily and any other EventType become one-day periods.
			default:
				periodEnd = periodStart.AddDays(1.0);
				break;
			}
			DisaggregationEngine.StormEvent stormEvent = new DisaggregationEngine.StormEvent();
			stormEvent.StartTime = periodStart;
			stormEvent.EndTime = periodEnd;
			stormEvent.Duration = periodEnd - periodStart;
			stormEvent.UpdateValidity();
			events.Add(stormEvent);
			periodStart = periodEnd;
		}
	}
}
