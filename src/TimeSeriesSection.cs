/*
 * Lays out a file's time series as tables, one table per group of series that share the same time
 * steps. CreateSections collects every usable series. It then repeatedly takes the first remaining
 * one and moves each remaining series whose times match it into the same group, removing each from
 * the pool as it goes.
 */
using PCSWMM;
using PdfSharp.Pdf;
using System.Collections.Generic;

internal class TimeSeriesSection : PdfTableWriter
{
    private FileType fileType;

    internal TimeSeriesSection(PdfPage page, double y, FileType file, IndexPrinter indexPrinter)
        : base(indexPrinter, page, y)
    {
        fileType = file;
    }

    protected override List<PdfTableReport> CreateSections()
    {
        List<TimeSeriesType> timeSeries = CollectTimeSeries(fileType);
        TimeSeriesType plotSeries;
        List<PdfTableReport> list = new List<PdfTableReport>();
        while (timeSeries.Count > 0)
        {
            plotSeries = timeSeries[0];
            timeSeries.RemoveAt(0);
            List<TimeSeriesType> list_ = new List<TimeSeriesType>
        {
            plotSeries
        };
            TimeSeriesType timeSeriesType;
            // Candidates are compared only with the group's first series; e.g. for A, B and C
            // where A and C share times, the tables are [A, C] and then [B].
            while (TryTakeMatching(timeSeries, plotSeries, out timeSeriesType))
            {
                list_.Add(timeSeriesType);
            }
            list.Add(PdfTableReport.CreateFromTimeSeries(list_));
        }
        return list;
    }

    /// <summary>
    /// Removes and returns only the first match, so the caller loops until no candidate is left
    /// that matches.
    /// </summary>
    private bool TryTakeMatching(List<TimeSeriesType> candidates, TimeSeriesType reference, out TimeSeriesType match)
    {
        match = null;
        for (int i = 0; i < candidates.Count; i++)
        {
            if (reference.HasSameTimes(candidates[i]))
            {
                match = candidates[i];
                candidates.RemoveAt(i);
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Skips null Fns entries, null location lists, null series, and series whose Time array is
    /// null or empty, keeping the rest in file order.
    /// </summary>
    private List<TimeSeriesType> CollectTimeSeries(FileType file)
    {
        TimeSeriesType timeSeriesType;
        List<TimeSeriesType> list = new List<TimeSeriesType>();
        for (int i = 0; i < file.Fns.Count; i++)
        {
            if (file.Fns[i] != null && file.Fns[i].Locations != null)
            {
                for (int j = 0; j < file.Fns[i].Locations.Count; j++)
                {
                    timeSeriesType = file.Fns[i].Locations[j];
                    if (timeSeriesType != null && timeSeriesType.Time != null && timeSeriesType.Time.Length != 0)
                    {
                        list.Add(timeSeriesType);
                    }
                }
            }
        }
        return list;
    }
}
