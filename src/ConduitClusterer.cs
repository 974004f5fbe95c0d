/*
 * Flags transect shapes that do not fit their conduit's usual channel shape. The constructor takes
 * the transect manager from the main form. Run then reads every shape of the SWMM transect layer,
 * groups shape uids by their "Conduit" field, turns each group into channel sections, and filters
 * those sections by depth and by mean conveyance. One excludedUids list is shared by every group
 * and every filtering step, and at the end it is passed to ConduitProfile.SetFieldOnLayer with
 * "NO". The manager's FilterCount must be 1 to 4, and it sets how wide the accepted conveyance
 * band is.
 */
using PCSWMM;
using System;
using System.Collections.Generic;
using System.Linq;
using TatukGIS.NDK;

internal class ConduitClusterer
{
    private TGIS_LayerVector transectLayer;
    private FormMain formMain;
    private TransectManager2 transectManager;
    /// <summary>
    /// Keys compare ignoring case, so "C1" and "c1" fall into one group; each list holds shape uids
    /// in layer order.
    /// </summary>
    private Dictionary<string, List<long>> shapesByConduit;
    /// <summary>
    /// Grows across every conduit and is not cleared during a run; it collects uids dropped for a
    /// missing conduit name, a shallow depth, the shallowest tenth, or a conveyance outside the
    /// band.
    /// </summary>
    private List<long> excludedUids;
    internal ConduitClusterer()
    {
        formMain = AppContext.MainForm;
        transectManager = formMain.GetTransectManager();
        shapesByConduit = new Dictionary<string, List<long>>(StringComparer.OrdinalIgnoreCase);
        excludedUids = new List<long>();
    }

    internal void Run()
    {
        // A FilterCount outside 1..4 leaves the layer untouched; ClusterConduit maps the same
        // range to tolerances 0.5 to 2.0.
        if (!(transectManager.FilterCount < 1 || transectManager.FilterCount > 4))
        {
            CollectTransects();
            ProcessConduits();
            // Runs only after all conduits are processed, because both CollectTransects and
            // ProcessConduits fill excludedUids.
            ConduitProfile.SetFieldOnLayer(transectLayer, excludedUids, "NO");
        }
    }

    private void CollectTransects()
    {
        // If the named layer is not found, transectLayer stays unset and no shapes are grouped.
        if (transectManager.TryGetVectorLayer(transectManager.SwmmTransectLayerName, out transectLayer))
        {
            TGIS_Shape shape;
            List<long> shapeIds = AppHelpers.GetAllShapeIds(transectLayer);
            for (int i = 0; i < shapeIds.Count; i++)
            {
                shape = transectLayer.GetShape(shapeIds[i]);
                shape = shape.MakeEditable();
                AddShape(shape);
            }
        }
    }

    private void AddShape(TGIS_Shape shape)
    {
        string conduitName = AppHelpers.GetShapeFieldString(shape, "Conduit");
        // A shape with no conduit name cannot be grouped, so it goes straight to the excluded
        // list.
        if (string.IsNullOrEmpty(conduitName))
        {
            excludedUids.Add(shape.Uid);
            return;
        }
        List<long> uids;
        // The first uid of a conduit creates its list; later uids append to the same list.
        if (shapesByConduit.ContainsKey(conduitName))
        {
            shapesByConduit.TryGetValue(conduitName, out uids);
        }
        else
        {
            uids = new List<long>();
            shapesByConduit.Add(conduitName, uids);
        }
        uids.Add(shape.Uid);
    }

    private void ProcessConduits()
    {
        List<ChannelSection> sections;
        foreach (var value in shapesByConduit)
        {
            // Each conduit is clustered on its own, so the band comes from that conduit's sections
            // only.
            sections = transectManager.GetTransectsForShapes(transectLayer, value.Value);
            ClusterConduit(sections);
        }
    }

    private void ClusterConduit(List<ChannelSection> sections)
    {
        if (sections.Count == 0)
        {
            return;
        }
        List<long> includedUids = new List<long>();
        // Tolerance is FilterCount times 0.5: 1 gives 0.5, 2 gives 1.0, 3 gives 1.5 and 4 gives
        // 2.0.
        double tolerance = 0.5;
        if (transectManager.FilterCount == 2)
        {
            tolerance = 1.0;
        }
        else if (transectManager.FilterCount == 3)
        {
            tolerance = 1.5;
        }
        else if (transectManager.FilterCount == 4)
        {
            tolerance = 2.0;
        }
        Cluster(sections, includedUids, excludedUids, tolerance);
    }

    /// <summary>
    /// Filters one conduit's sections in a fixed order: drop depths under 0.1, sort by max depth
    /// ascending, drop the shallowest tenth, then keep only sections whose mean conveyance lies
    /// within tolerance standard deviations of the median mean conveyance. A tolerance outside
    /// 0.5..3.0 does nothing and leaves both lists untouched.
    /// </summary>
    internal static void Cluster(List<ChannelSection> sections, List<long> includedUids, List<long> excludedUids, double tolerance)
    {
        if (!(tolerance < 0.5) && tolerance <= 3.0)
        {
            sections = RemoveShallow(sections, excludedUids);
            // The sort must come before RemoveLowestTenPercent and MedianMaxDepth, because both
            // read list positions as depth ranks.
            SortByMaxDepth(sections);
            sections = RemoveLowestTenPercent(sections, excludedUids);
            if (sections.Count == 0)
            {
                return;
            }
            double medianDepth = MedianMaxDepth(sections);
            List<float> breakpoints = ConveyanceGraphView.ComputeBreakpoints(null, sections);
            // Only breakpoints at or below the median max depth are kept; if none remain, this
            // conduit adds nothing more to either list.
            breakpoints = FilterBreakpoints(breakpoints, medianDepth);
            if (breakpoints.Count == 0)
            {
                return;
            }
            double[] meanConveyances = ComputeMeanConveyances(sections, breakpoints);
            double deviation = StandardDeviation(meanConveyances);
            double median = Median(meanConveyances);
            // Example: median 10, deviation 4 and tolerance 1.5 give an accepted band of 4 to 16,
            // inclusive at both ends.
            double upper = median + deviation * tolerance;
            double lower = median - deviation * tolerance;
            for (int i = 0; i < sections.Count; i++)
            {
                // cachedValue was set per section by ComputeMeanConveyances, so the in-place sort
                // inside Median does not break this pairing.
                if (sections[i].cachedValue >= lower && sections[i].cachedValue <= upper)
                {
                    includedUids.Add(sections[i].Uid);
                }
                else
                {
                    excludedUids.Add(sections[i].Uid);
                }
            }
        }
    }

    private static List<float> FilterBreakpoints(List<float> breakpoints, double maxDepth)
    {
        List<float> kept = new List<float>();
        for (int i = 0; i < breakpoints.Count; i++)
        {
            if (breakpoints[i] <= maxDepth)
            {
                kept.Add(breakpoints[i]);
            }
        }
        return kept;
    }

    private static double MedianMaxDepth(List<ChannelSection> sections)
    {
        // Expects sections sorted ascending: for 4 sections it averages positions 1 and 2, for 5
        // it returns position 2, and for 1 it returns the only value.
        int middle = sections.Count / 2;
        if (middle > 0 && sections.Count % 2 == 0)
        {
            return (sections[middle - 1].MaxDepthForConveyancePlot + sections[middle].MaxDepthForConveyancePlot) / 2.0;
        }
        return sections[middle].MaxDepthForConveyancePlot;
    }

    private static List<ChannelSection> RemoveShallow(List<ChannelSection> sections, List<long> excludedUids)
    {
        List<ChannelSection> kept = new List<ChannelSection>();
        for (int i = 0; i < sections.Count; i++)
        {
            // 0.1 is the inclusive minimum depth.
            if (sections[i].MaxDepthForConveyancePlot >= 0.1)
            {
                kept.Add(sections[i]);
            }
            else
            {
                excludedUids.Add(sections[i].Uid);
            }
        }
        return kept;
    }

    private static double Median(double[] values)
    {
        // Sorts the caller's array in place.
        Array.Sort(values);
        int middle = values.Length / 2;
        if (middle > 0 && values.Length % 2 == 0)
        {
            return (values[middle] + values[middle - 1]) / 2.0;
        }
        return values[middle];
    }

    private static void SortByMaxDepth(List<ChannelSection> sections)
    {
        int index = 0;
        ChannelSection section;
        // Ascending in-place exchange sort: each pass swaps any later, shallower section into
        // position index, so that slot ends the pass holding the minimum of the rest.
        while (index < sections.Count - 1)
        {
            for (int i = index + 1; i < sections.Count; i++)
            {
                if (sections[index].MaxDepthForConveyancePlot > sections[i].MaxDepthForConveyancePlot)
                {
                    section = sections[index];
                    sections[index] = sections[i];
                    sections[i] = section;
                }
            }
            index++;
        }
    }

    private static List<ChannelSection> RemoveLowestTenPercent(List<ChannelSection> sections, List<long> excludedUids)
    {
        List<ChannelSection> kept = new List<ChannelSection>();
        // Truncates toward zero: 25 sections remove 2, and fewer than 10 remove none. The list is
        // already sorted, so the removed entries are the shallowest.
        int removeCount = (int)((double)sections.Count * 10.0 / 100.0);
        for (int i = 0; i < sections.Count; i++)
        {
            if (i < removeCount)
            {
                excludedUids.Add(sections[i].Uid);
            }
            else
            {
                kept.Add(sections[i]);
            }
        }
        return kept;
    }

    private static double[] ComputeMeanConveyances(List<ChannelSection> sections, List<float> breakpoints)
    {
        List<float> conveyances = new List<float>();
        double[] means = new double[sections.Count];
        for (int index = 0; index < means.Length; index++)
        {
            conveyances.Clear();
            for (int i = 0; i < breakpoints.Count; i++)
            {
                // Stops at the first breakpoint deeper than the section; a section shallower than
                // the first breakpoint gets a mean of 0.
                if (sections[index].MaxDepthForConveyancePlot < (double)breakpoints[i])
                {
                    break;
                }
                conveyances.Add(sections[index].ComputeConveyance(breakpoints[i]));
            }
            if (conveyances.Count == 0)
            {
                means[index] = 0.0;
            }
            else
            {
                means[index] = conveyances.Average();
            }
            // Stored on the section so Cluster can test each section after Median has reordered
            // the returned array.
            sections[index].cachedValue = means[index];
        }
        return means;
    }

    internal static double StandardDeviation(double[] values)
    {
        if (values != null && values.Length != 0)
        {
            double mean = values.Average();
            double sumOfSquares = 0.0;
            for (int i = 0; i < values.Length; i++)
            {
                sumOfSquares += (values[i] - mean) * (values[i] - mean);
            }
            // Divides by the count, which gives the population standard deviation: for 2, 4, 4, 4,
            // 5, 5, 7, 9 the mean is 5, the squared deviations sum to 32, and the result is 2.
            return Math.Sqrt(sumOfSquares / (double)values.Length);
        }
        throw new ArgumentException("Empty array.");
    }
}
