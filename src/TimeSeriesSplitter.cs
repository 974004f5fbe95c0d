/*
 * Cuts a time series into one new series per storm event and stores each in the series' Fn under a
 * name built from the series ID, the event count and the event's start year. SplitSeries checks
 * its input, builds the name pattern, resets the shared counter, calls SplitRange for each event,
 * then flags the TSFile as changed. SplitRange finds each event's bounds by binary search. It then
 * either copies only the samples inside the event or adds interpolated points at the event's
 * edges. The class is reached through GetInstance, so ClipToRange and the counter are shared by
 * all callers.
 */
using System;
using System.Collections.Generic;
using PCSWMM;

internal class TimeSeriesSplitter
{
    private TimeSeriesSplitter()
    {
    }

    internal void SplitSeries(TimeSeriesType series, System.Collections.Generic.List<DisaggregationEngine.StormEvent> events)
    {
        if (((series != null) ? series.Fn : null) != null && series.Time != null && series.Time.Length >= 3)
        {
            if (events != null && events.Count != 0)
            {
                // The doubled braces survive this format as a literal {1}, giving e.g. "S1_" +
                // formatted count + "_{1}"; SplitRange fills that placeholder with the event's
                // start year.
                string fileName = string.Format("{0}_{1}_{{1}}", series.ID, AppHelpers.FormatZeroPadding(events.Count));
                this.nextIndex = 1;
                for (int i = 0; i < events.Count; i++)
                {
                    this.SplitRange(series, events[i], fileName);
                }
                // Set once after the loop, even when no event produced a new series.
                series.Fn.TSFile.HasChanged = true;
            }
        }
    }

    private void SplitRange(TimeSeriesType series, TimeRange range, string nameFormat)
    {
        int startIndex = series.BinarySearchIndex(range.StartTime, 0, series.Time.Length - 1);
        int endIndex = series.BinarySearchIndex(range.EndTime, startIndex, series.Time.Length - 1);
        // Requiring endIndex > startIndex keeps startIndex + 1 and endIndex - 1 valid indices in
        // the boundary checks below.
        if (endIndex > startIndex && startIndex >= 0 && endIndex < series.Time.Length)
        {
            string tsname = string.Format(nameFormat, this.nextIndex, range.StartTime.Year);
            this.nextIndex++;
            TimeSeriesType newSeries = series.Fn.GetOrAddLocation(tsname);
            newSeries.IsLoaded = true;
            if (this.ClipToRange)
            {
                // If the start sample lies before the event, step forward so only samples inside
                // the event are copied. For example, times 0,10,20,30,40 with range 5..35 and
                // found indices 0 and 4 become 1 and 3, which copies 10, 20 and 30.
                if (series.Time[startIndex] < range.StartTime && range.StartTime < series.Time[startIndex + 1])
                {
                    startIndex++;
                }
                if (series.Time[endIndex] > range.EndTime && range.EndTime > series.Time[endIndex - 1])
                {
                    endIndex--;
                }
                newSeries.ResizeData(endIndex - startIndex + 1);
                for (int i = startIndex; i <= endIndex; i++)
                {
                    newSeries.Time[i - startIndex] = series.Time[i];
                    newSeries.Value[i - startIndex] = series.Value[i];
                }
                return;
            }
            // Unclipped mode gives the output points exactly at StartTime and EndTime when those
            // fall between samples, with interpolated values.
            List<DateTime> times = new List<DateTime>();
            List<float> values = new List<float>();
            // The start falls either before the found sample, using the segment from startIndex -
            // 1, or just after it. In the second case the found sample is outside the event, so
            // startIndex is advanced past it.
            if (startIndex > 0 && series.Time[startIndex - 1] < range.StartTime && range.StartTime < series.Time[startIndex])
            {
                times.Add(range.StartTime);
                values.Add(series.InterpolateValue(startIndex - 1, range.StartTime));
            }
            else if (series.Time[startIndex] < range.StartTime && range.StartTime < series.Time[startIndex + 1])
            {
                times.Add(range.StartTime);
                values.Add(series.InterpolateValue(startIndex, range.StartTime));
                startIndex++;
            }
            if (series.Time[endIndex] > range.EndTime && range.EndTime > series.Time[endIndex - 1])
            {
                endIndex--;
            }
            for (int j = startIndex; j <= endIndex; j++)
            {
                times.Add(series.Time[j]);
                values.Add(series.Value[j]);
            }
            // Appends the interpolated end point from the segment after endIndex; the first check
            // keeps endIndex + 1 in range.
            if (endIndex + 1 < series.Time.Length && series.Time[endIndex] < range.EndTime && range.EndTime < series.Time[endIndex + 1])
            {
                times.Add(range.EndTime);
                values.Add(series.InterpolateValue(endIndex, range.EndTime));
            }
            newSeries.SetData(times, values, true);
        }
    }

    /// <summary>
    /// Creates the instance on the first call and returns it after that; the private constructor
    /// makes this the only way to get one.
    /// </summary>
    internal static TimeSeriesSplitter GetInstance()
    {
        if (TimeSeriesSplitter.instance == null)
        {
            TimeSeriesSplitter.instance = new TimeSeriesSplitter();
        }
        return TimeSeriesSplitter.instance;
    }

    internal bool ClipToRange
    {
        get
        {
            return this.clipToRange;
        }
        set
        {
            this.clipToRange = value;
        }
    }

    internal bool Enabled
    {
        get
        {
            return this.enabled;
        }
        set
        {
            this.enabled = value;
        }
    }

    public bool Logging
    {
        get
        {
            return this.logging;
        }
        internal set
        {
            this.logging = value;
        }
    }

    private static TimeSeriesSplitter instance;


    /// <summary>
    /// Clipping is on by default, so SplitRange copies raw samples unless a caller turns it off.
    /// </summary>
    private bool clipToRange = true;
    private bool enabled = true;
    private bool logging;

    private int nextIndex;
}
