/*
 * Finds the samples of one time series that fall inside storm events and turns them into values
 * for a scatter chart. BuildRanges maps each event to an index range that excludes its end index.
 * BuildValues then joins the samples of the selected events into one array. BuildEventValues
 * instead computes one summary statistic per event and reads the chart type through Owner, so the
 * object must first be added to a FunctionLink pair. Values holds the result of whichever build
 * method ran last.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Drawing;
using PCSWMM;
using PCSWMM.Enums;

class SeriesData
{
    internal FunctionLink Owner;
    private TimeSeriesType timeSeries;
    /// <summary>
    /// Holds one entry per event: X is the first index and Y is the end index, which is excluded.
    /// An entry of (0,0) marks an event with no samples, so positions still match event indexes.
    /// </summary>
    internal List<Point> IndexRanges;
    internal float[] Values;
    internal float[] SecondaryValues;
    internal string EventUnits;
    internal string TotalLabel;
    internal int[] Ids;

    [System.Runtime.CompilerServices.SpecialName]
    internal TimeSeriesType GetTimeSeries()
    {
        return this.timeSeries;
    }

    [System.Runtime.CompilerServices.SpecialName]
    internal void SetTimeSeries(TimeSeriesType timeSeries)
	{
		this.timeSeries = timeSeries;
	}

	internal SeriesData(TimeSeriesType timeSeries)
	{
		this.timeSeries = timeSeries;
	}

	internal int BuildRanges(List<DisaggregationEngine.StormEvent> events)
	{
		int total = 0;
		// Ranges are cached and rebuilt only when they are missing or the event count has changed.
		// A call that uses the cache returns 0 rather than the sample total.
		if (this.IndexRanges == null || this.IndexRanges.Count != events.Count)
		{
			this.IndexRanges = new List<Point>();
			for (int i = 0; i < events.Count; i++)
			{
				DisaggregationEngine.StormEvent stormEvent = events[i];
				int num;
				int num2;
				SeriesData.FindIndexRange(this.timeSeries, stormEvent.StartTime, stormEvent.EndTime, out num, out num2);
				// A range is kept only if it holds at least one sample. FindIndexRange gives -1
				// when no sample falls at or after the event start.
				if (num2 > num && num >= 0)
				{
					Point item = new Point(num, num2);
					this.IndexRanges.Add(item);
					total += num2 - num;
				}
				else
				{
					Point item2 = new Point(0, 0);
					this.IndexRanges.Add(item2);
				}
			}
		}
		return total;
	}

	internal void BuildValues(List<DisaggregationEngine.StormEvent> events, Dictionary<int, int> selection)
	{
		if (this.IndexRanges == null)
		{
			this.BuildRanges(events);
		}
		List<float> list = new List<float>();
        for (int i = 0; i < this.IndexRanges.Count; i++)
		{
			// Selection keys are event positions, and a null selection includes every event.
			if (selection == null || selection.ContainsKey(i))
			{
				for (int j = this.IndexRanges[i].X; j < this.IndexRanges[i].Y; j++)
				{
                    list.Add(this.timeSeries.Value[j]);
				}
			}
		}
		this.Values = list.ToArray();
	}

    internal void BuildEventValues(List<DisaggregationEngine.StormEvent> events, float defaultValue)
    {
        FunctionDisplayInfo info = new FunctionDisplayInfo();
        this.Values = new float[events.Count];
        // Passed by ref, so TryBuildFunction can change it for the events that follow.
        bool loadDetails = true;
        ScatterType scatterType = this.Owner.Graph.ScatterType();
        this.Ids = new int[this.Values.Length];
        for (int i = 0; i < events.Count; i++)
        {
            // An event keeps defaultValue when its function can't be built or computed.
            this.Values[i] = defaultValue;
            this.Ids[i] = Convert.ToInt32(events[i].Label);
            FunctionType functionType;
            if (EventsManager.TryBuildFunction(this.timeSeries, events[i], out functionType, ref loadDetails))
            {
                if (ObjFunction.ComputeSeries(info, functionType, loadDetails))
                {
                    // Each scatter type reads a fixed row of the computed statistics and rounds it
                    // to six decimals. Units are taken only from the first event that succeeds.
                    if (scatterType == ScatterType.EventMax)
                    {
                        this.Values[i] = (float)Math.Round(info.values[0, 0], 6);
                        if (this.EventUnits == null)
                        {
                            this.EventUnits = info.unitLabels[0];
                        }
                    }
                    else if (scatterType == ScatterType.EventMin)
                    {
                        this.Values[i] = (float)Math.Round(info.values[1, 0], 6);
                        if (this.EventUnits == null)
                        {
                            this.EventUnits = info.unitLabels[1];
                        }
                    }
                    else if (scatterType == ScatterType.EventMean)
                    {
                        this.Values[i] = (float)Math.Round(info.values[2, 0], 6);
                        if (this.EventUnits == null)
                        {
                            this.EventUnits = info.unitLabels[2];
                        }
                    }
                    else if (scatterType == ScatterType.EventTotal)
                    {
                        this.Values[i] = (float)Math.Round(info.values[9, 0], 6);
                        if (this.EventUnits == null)
                        {
                            this.EventUnits = info.unitLabels[9];
                        }
                        if (this.TotalLabel == null)
                        {
                            // The total label is set only once, and only while the unit index is
                            // below 9.
                            if (info.unitIndex < 9)
                            {
                                this.TotalLabel = string.Format(Localizer2.GetLocalizedString("8946"), functionType.Name);
                            }
                        }
                    }
                }
            }
        }
    }

	/// <summary>
	/// The start is the first sample at or after startDate, and the excluded end is the first
	/// sample after endDate. For times 0,10,20,30 with start 5 and end 20, the indexes are 1 and 3,
	/// which covers the samples 10 and 20.
	/// </summary>
	internal static void FindIndexRange(TimeSeriesType timeSeries, DateTime startDate, DateTime endDate, out int startIndex, out int endIndex)
    {
		endIndex = -1;
		startIndex = -1;
		int i;
		for (i = 0; i < timeSeries.Time.Length; i++)
		{
			if (timeSeries.Time[i] >= startDate)
			{
				startIndex = i;
				break;
			}
		}
		// No sample falls at or after startDate, so both indexes stay -1.
		if (i >= timeSeries.Time.Length)
		{
			return;
		}
		// The series ends before endDate, so the range runs through the last sample.
		if (timeSeries.Time[timeSeries.Time.Length - 1] < endDate)
		{
			endIndex = timeSeries.Time.Length;
			return;
		}
		// The scan resumes at startIndex. If that sample is already past endDate, the end equals
		// the start and the range is empty.
		while (i < timeSeries.Time.Length)
		{
			if (timeSeries.Time[i] > endDate)
			{
				endIndex = i;
				break;
			}
			i++;
		}
		// This case is reached when the last sample equals endDate exactly, and that sample is
		// included.
		if (i >= timeSeries.Time.Length)
		{
			endIndex = timeSeries.Time.Length;
		}
	}

	/// <summary>
	/// For event totals the name comes from a temporary FunctionType built from the series type and
	/// EventUnits. It therefore reflects the units that BuildEventValues recorded.
	/// </summary>
	internal string GetDisplayName(ScatterType scatterType)
	{
		if (scatterType == ScatterType.EventTotal)
		{
			return new FunctionType
			{
				Type = this.timeSeries.Fn.Type,
				DataUnits = this.EventUnits
			}.Name;
		}
		return this.timeSeries.Fn.Name;
	}
}
