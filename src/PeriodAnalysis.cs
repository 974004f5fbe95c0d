/*
 * Holds a list of analysis durations in minutes, their display labels and a selected index, plus
 * plotting and display options. SelectDuration records the data's time step and picks the matching
 * or next-longer duration. FillPeakPeriods then works through each duration from that index on: it
 * finds each event's highest-total window of that length, turns the total into a per-hour rate,
 * and writes it to a results list and a table column.
 */
using System;
using System.Collections.Generic;
using System.Data;

public class PeriodAnalysis
{
	internal int GetSelectedIndex()
	{
		return this.selectedIndex;
	}

	private void SetSelectedIndex(int index)
	{
		this.selectedIndex = index;
	}

	public PeriodAnalysis()
	{
		this.tolerance = 0.1;
		this.showLabels = true;
		this.showTotals = true;
		this.isEnabled = true;
		this.SetDurations(FormEventDurationAnalysis.DurationMinutes);
		this.SetSelectedIndex(0);
	}

	internal double GetDuration(bool inHours)
	{
		double duration;
		// Falls back to currentDuration when the index is -1 or out of range; for example, 90
		// minutes with inHours gives 1.5.
		if (this.durationMinutes != null && this.GetSelectedIndex() >= 0 && this.GetSelectedIndex() < this.durationMinutes.Length)
		{
			duration = this.durationMinutes[this.GetSelectedIndex()];
		}
		else
		{
			duration = this.currentDuration;
		}
		if (inHours)
		{
			duration /= 60.0;
		}
		return duration;
	}

	internal double GetCurrentDuration()
	{
		if (this.GetSelectedIndex() >= 0 && this.GetSelectedIndex() < this.durationMinutes.Length)
		{
			return this.durationMinutes[this.GetSelectedIndex()];
		}
		return this.currentDuration;
	}

	internal void SetDurations(int[] durations)
	{
		// The integer minutes are copied into doubles, and the labels are rebuilt so both arrays
		// keep the same length.
		this.durationMinutes = new double[durations.Length];
		Array.Copy(durations, this.durationMinutes, durations.Length);
		this.durationLabels = PeriodAnalysis.BuildDurationLabels(this.durationMinutes);
	}

	internal static string[] BuildDurationLabels(double[] durations)
	{
		string[] labels = new string[durations.Length];
		string minuteFormat = Localizer2.GetLocalizedString("5293");
		string hourFormat = Localizer2.GetLocalizedString("4875");
		for (int i = 0; i < labels.Length; i++)
		{
			int hours = (int)(durations[i] / 60.0);
			// Only whole hours use the hour format: 120 gives 2; 90 gives hours 1, but 60 differs
			// from 90, so it falls to the minute format, as does 30 with hours 0.
			if (hours > 0 && (double)(hours * 60) == durations[i])
			{
				labels[i] = string.Format(hourFormat, hours);
			}
			else
			{
				labels[i] = string.Format(minuteFormat, durations[i]);
			}
		}
		return labels;
	}

	internal void SelectDuration(int duration)
	{
		this.currentDuration = (double)duration;
		this.SetSelectedIndex(-1);
		for (int i = 0; i < this.durationMinutes.Length; i++)
		{
			if (this.durationMinutes[i] == (double)duration)
			{
				this.SetSelectedIndex(i);
				break;
			}
		}
		// With durations 5, 10 and 15 and a step of 7, no exact match exists, so index 1 (10) is
		// chosen; a step above every duration leaves the index at -1.
		if (this.GetSelectedIndex() < 0)
		{
			int j = 0;
			while (j < this.durationMinutes.Length)
			{
				if (this.durationMinutes[j] > (double)duration)
				{
					this.SetSelectedIndex(j);
					return;
				}
				j++;
			}
		}
	}

	internal bool MatchesDurationCount(double[] values)
	{
		// For example, with four durations and index 1, exactly three values match.
		return values != null && values.Length != 0 && values.Length == this.durationMinutes.Length - this.GetSelectedIndex();
	}

	internal void FillPeakPeriods(List<DisaggregationEngine.StormEvent> events, bool sortDescending, Func<bool> isCancelled, DataTable table, int columnOffset, double[] values, List<double>[] results)
	{
		FormMain formMain = AppContext.MainForm;
		// remaining is a working copy of values; each duration starts from a fresh copy, and each
		// event's chosen window is zeroed in it so later events can't reuse those steps.
		double[] remaining = new double[values.Length];
		int count = events.Count;
		object[] array2 = new object[table.Columns.Count];
		for (int i = 0; i < count; i++)
		{
			array2[0] = i + 1;
			table.Rows.Add(array2);
		}
		// An index of -1 starts past the end, so no duration is processed.
		for (int j = (this.GetSelectedIndex() < 0) ? this.durationLabels.Length : this.GetSelectedIndex(); j < this.durationLabels.Length; j++)
		{
			// The cancel checks between durations and between events stop early, leaving later
			// results entries unset and table cells partly filled.
			if (isCancelled.Invoke())
			{
				break;
			}
			// Time steps per window: a 60-minute duration with a 5-minute step gives 12.
			int windowLength = (int)(this.durationMinutes[j] / this.currentDuration);
			results[j] = new List<double>();
			Array.Copy(values, remaining, remaining.Length);
			formMain.SetProgressBar(string.Format(Localizer2.GetLocalizedString("4910"), this.durationLabels[j]), count);
			for (int k = 0; k < count; k++)
			{
				if (isCancelled.Invoke())
				{
					break;
				}
				double peak = 0.0;
				int peakStart = 0;
				bool found = false;
				// Window starts run from the event's Index up to, but not including, Rank -
				// windowLength + 1.
				int lastStart = events[k].Rank - windowLength + 1;
				for (int l = events[k].Index; l < lastStart; l++)
				{
					double windowSum = 0.0;
					for (int m = 0; m < windowLength; m++)
					{
						windowSum += remaining[l + m];
					}
					if (windowSum > peak)
					{
						peak = windowSum;
						peakStart = l;
						found = true;
					}
				}
				// The window total becomes a rate per hour: a total of 6 over 30 minutes gives 12.
				peak = peak * 60.0 / this.durationMinutes[j];
				int clearEnd = peakStart + windowLength;
				if (clearEnd > remaining.Length)
				{
					clearEnd = remaining.Length;
				}
				for (int m = peakStart; m < clearEnd; m++)
				{
					remaining[m] = 0.0;
				}
				if (found)
				{
					peak = Math.Round(peak, 3);
				}
				else
				{
					// -99999 marks an event with no window total above zero.
					peak = -99999.0;
				}
				results[j].Add(peak);
				table.Rows[k][j + columnOffset] = peak;
				formMain.SetRange(k + 1, 1);
			}
			if (sortDescending)
			{
				// An exchange sort puts this duration's results in descending order, and the
				// sorted values then overwrite the column row by row, so that column's row order
				// no longer follows event order.
				for (int l = 0; l < results[j].Count - 1; l++)
				{
					for (int m = l + 1; m < results[j].Count; m++)
					{
						if (results[j][l] < results[j][m])
						{
							double value = results[j][l];
							results[j][l] = results[j][m];
							results[j][m] = value;
						}
					}
				}
				for (int l = 0; l < results[j].Count; l++)
				{
					table.Rows[l][j + columnOffset] = results[j][l];
				}
			}
			formMain.CloseBar();
		}
	}

	public FormIDFOptions.TPlottingPositions plottingPosition;

	public double tolerance;

	public double ratio;

	public bool showTotals;

	public double offset;

	public bool showLabels;

	public bool showPeaks;

	public bool showAverages;

	public bool isEnabled;

	internal double[] durationMinutes;

	internal string[] durationLabels;

	private int selectedIndex;

	private double currentDuration;
}
