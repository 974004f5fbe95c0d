/*
 * Plots the cross-section of a selected transect shape together with every other transect tied to
 * the same conduit, and lets arrow keys move between transects on that conduit and on neighbouring
 * conduits in the link network. LoadShape resolves the transect, the conduit it crosses and the
 * branch transects. RenderChart then merges all their station and elevation lists, shifting each
 * so their water or minimum stations line up, and hands them to the chart as one subset per
 * transect. Navigation orders the transects in a binary tree keyed on each section's Slope and
 * walks its in-order list. At either end it searches the network upstream or downstream for the
 * next conduit that has transects. A YES/NO flag field on the transect layer is read into
 * IsFlagged and written for lists of shapes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

using Gigasoft.ProEssentials;

using PCSWMM;
using System.Drawing;
using Gigasoft.ProEssentials.Enums;
using TatukGIS.NDK;

class ConduitProfile
{
    /// <summary>
    /// Depths 0 through 20 are expanded by the link collectors, so at most 21 levels of nodes are
    /// visited from the start node.
    /// </summary>
    private const int MaxSearchDepth = 20;

    /// <summary>
    /// Sentinel used to pad shorter series to a common length; UpdateRange skips it so padding
    /// never widens the X range.
    /// </summary>
    private const float DefaultValue = -99999f;

    private TransectManager2 transectManager;

    private TGIS_LayerVector layer;

    private TGIS_LayerPixel pixelLayer;

    private Pesgo chart;

    private TGIS_Shape shape;

    private ChannelSection currentTransect;

    private TGIS_Shape conduitShape;

    private string conduitName;

    /// <summary>
    /// Transects whose shape was found against the conduit shape and whose Conduit field equals
    /// conduitName, excluding the current shape; they are plotted after the current transect as
    /// subsets 1 to n.
    /// </summary>
    internal List<ChannelSection> branches;

    /// <summary>
    /// maxX and minX span every plotted station except padding and set the chart's manual X scale.
    /// </summary>
    private float maxX;

    private float minX;

    /// <summary>
    /// Points per subset: the current transect's count, raised to the longest series when branches
    /// are merged.
    /// </summary>
    private int pointCount;

    /// <summary>
    /// Cleared whenever the conduit name changes or a conduit is loaded by navigation, so
    /// EnsureNodeTree rebuilds the tree.
    /// </summary>
    private TransectNode rootNode;

    private List<TransectNode> orderedNodes;

    /// <summary>
    /// Shift applied to the current transect's stations; RenderChart also adds it to the water line
    /// and passes it to the geometry overlay.
    /// </summary>
    private float offset;

    internal bool IsActive;

    /// <summary>
    /// True only when the flag field reads YES, compared case-insensitively.
    /// </summary>
    private bool isFlagged;

    internal static System.Drawing.Color DefaultColor;

    internal static System.Drawing.Color AccentColor;

    internal ChannelSection CurrentTransect
    {
        get
        {
            return currentTransect;
        }
        private set
        {
            currentTransect = value;
        }
    }

    internal float Offset
    {
        get
        {
            return offset;
        }
        private set
        {
            offset = value;
        }
    }

    internal bool IsFlagged
    {
        get
        {
            return isFlagged;
        }
        private set
        {
            isFlagged = value;
        }
    }

    static ConduitProfile()
    {
        DefaultColor = System.Drawing.Color.FromArgb(204, 204, 204);
        AccentColor = System.Drawing.Color.FromArgb(204, 102, 0);
    }

    internal ConduitProfile(TransectManager2 manager)
    {
        transectManager = manager;
        branches = new List<ChannelSection>();
    }

    internal void LoadShape(TGIS_Shape newShape)
    {
        shape = newShape;
        layer = (TGIS_LayerVector)newShape?.Layer;
        // Cleared first so branches from a previously loaded conduit never survive a reload.
        branches.Clear();
        Offset = 0f;
        // The pixel layer is resolved first, so FindTransect can build a section from the raster.
        ResolvePixelLayer();
        CurrentTransect = FindTransect(newShape);
        if (CurrentTransect != null)
        {
            // ResolveConduit must run before CollectBranches, which filters by the conduitShape
            // and conduitName it sets.
            ResolveConduit();
            CollectBranches();
            LoadFlags();
        }
        else
        {
            // conduitName and rootNode are left as they were here; only the raster and conduit
            // shape are dropped.
            pixelLayer = null;
            conduitShape = null;
        }
        // Runs even when no transect was found, so IsFlagged always reflects the new shape.
        ReadFlag();
    }

    private void LoadFlags()
    {
        CurrentTransect.LoadFlag(layer);
        foreach (ChannelSection item in branches)
        {
            item.LoadFlag(layer);
        }
    }

    private void ReadFlag()
    {
        if (shape == null)
        {
            return;
        }
        // Second entry of TransectFields, the same field SetFieldOnLayer writes.
        string abstractToModel_ReverseKey = TransectManager2.TransectFields()[1].ShortName;
        string text = AppHelpers.GetShapeFieldString(shape, abstractToModel_ReverseKey);
        IsFlagged = text.ToUpper() == "YES";
    }

    private void ResolvePixelLayer()
    {
        pixelLayer = AppContext.MainForm.GetActivePixelLayer();
        if (pixelLayer == null)
        {
            return;
        }
        // A raster in a different coordinate system is dropped, so FindTransect only samples a
        // raster matching the vector layer.
        if (!AppHelpers.SameCoordinateSystem(pixelLayer.CS, layer?.CS))
        {
            pixelLayer = null;
        }
    }

    private ChannelSection FindTransect(TGIS_Shape transectShape)
    {
        if (transectShape == null)
        {
            return null;
        }
        // A transect registered with the manager wins; a section is built from the raster only
        // when none exists and a raster is available.
        ChannelSection transect = transectManager.GetTransectForShape(transectShape);
        if (transect == null && pixelLayer != null)
        {
            transect = new ChannelSection(transectShape);
            transect.Attach(transectShape, pixelLayer);
        }
        return transect;
    }

    private void ResolveConduit()
    {
        if (shape == null || layer == null)
        {
            conduitShape = null;
            return;
        }
        conduitShape = transectManager.FindCrossingConduit(shape, out var _, null);
        string name = conduitShape == null ? null : ShapeExtensions.GetName(conduitShape);
        // Reloading a transect on the same conduit keeps the existing navigation tree.
        if (name != conduitName)
        {
            conduitName = name;
            rootNode = null;
        }
    }

    private void CollectBranches()
    {
        if (conduitShape == null)
        {
            return;
        }
        List<long> list = VectorLayerExtensions.FindShapesWithProgress(layer, conduitShape, null);
        for (int i = 0; i < list.Count; i++)
        {
            // The current shape is skipped so it is not listed again as its own branch.
            if (list[i] == shape.Uid)
            {
                continue;
            }
            TGIS_Shape branchShape = layer.GetShape(list[i]);
            branchShape = branchShape.MakeEditable();
            // Keeps only shapes whose Conduit field equals conduitName.
            if (!(AppHelpers.GetShapeFieldString(branchShape, "Conduit") != conduitName))
            {
                ChannelSection transect = transectManager.GetTransectForShape(branchShape);
                if (transect != null)
                {
                    // When the manager's section has a different Uid from this shape, it is given
                    // this shape through LoadArc before being added.
                    if (transect.Uid != list[i])
                    {
                        transect.LoadArc(branchShape);
                    }
                    branches.Add(transect);
                }
            }
        }
    }

    private void MergeBranchData(List<float> xValues, List<float> yValues)
    {
        // Without branches the current series is only measured: the range is seeded from its first
        // value and then widened.
        if (branches.Count == 0 || CurrentTransect == null)
        {
            if (xValues != null && xValues.Count > 0)
            {
                float first;
                minX = first = xValues[0];
                maxX = first;
                UpdateRange(xValues);
            }
            return;
        }
        double num;
        // The relative view aligns every transect on MinStation; otherwise on WaterStation.
        if (AppContext.MainForm.attrCtrl.conveyanceSlot.IsRelativeView())
        {
            num = GetMaxMinStation();
        }
        else
        {
            num = GetMaxWaterStation();
        }
        // val ends as the length of the longest series, current or branch.
        int val = Math.Max(xValues.Count, yValues.Count);
        List<float>[] array = new List<float>[branches.Count];
        List<float>[] array2 = new List<float>[branches.Count];
        for (int i = 0; i < branches.Count; i++)
        {
            branches[i].ToFloatLists(out array[i], out array2[i]);
            int num2 = Math.Max(array[i].Count, array2[i].Count);
            if (num2 > val)
            {
                val = num2;
            }
        }
        if (AppContext.MainForm.attrCtrl.conveyanceSlot.IsRelativeView())
        {
            // Only the current transect's shift is kept in Offset; branch shifts are applied to
            // their lists in place and discarded. Because the target is the maximum over all
            // transects, each applied shift is zero or positive.
            Offset = AlignToMinStation(xValues, num, CurrentTransect);
            for (int j = 0; j < branches.Count; j++)
            {
                AlignToMinStation(array[j], num, branches[j]);
            }
        }
        else
        {
            Offset = AlignToWaterStation(xValues, num, CurrentTransect);
            for (int k = 0; k < branches.Count; k++)
            {
                AlignToWaterStation(array[k], num, branches[k]);
            }
        }
        // The range is reseeded from the shifted current series, so values from an earlier render
        // are not carried over.
        if (xValues.Count > 0)
        {
            float first;
            minX = first = xValues[0];
            maxX = first;
        }
        UpdateRange(xValues);
        // Every series is padded to val and appended in order: current, then each branch. Example:
        // current 5 points, one branch of 8, val 8; the current series gets 3 sentinels and both
        // lists end with 16 values.
        PadToLength(xValues, yValues, val);
        for (int l = 0; l < array.Length; l++)
        {
            UpdateRange(array[l]);
            PadToLength(array[l], array2[l], val);
            xValues.AddRange(array[l]);
            yValues.AddRange(array2[l]);
        }
        pointCount = val;
    }

    /// <summary>
    /// Shifts values so the transect's water station lands on target and returns the shift.
    /// Example: target 12.5, own 10.0, every station gains 2.5. A transect without a positive water
    /// station is left alone and returns 0.
    /// </summary>
    private float AlignToWaterStation(List<float> values, double target, ChannelSection transect)
    {
        if (transect != null && transect.WaterStation > 0.0)
        {
            if (transect.WaterStation == target)
            {
                return 0f;
            }
            float shift = (float)(target - transect.WaterStation);
            for (int i = 0; i < values.Count; i++)
            {
                values[i] += shift;
            }
            return shift;
        }
        return 0f;
    }

    /// <summary>
    /// Same as AlignToWaterStation but on MinStation; a MinStation of exactly 0 still counts here.
    /// </summary>
    private float AlignToMinStation(List<float> values, double target, ChannelSection transect)
    {
        if (transect != null && transect.MinStation >= 0.0)
        {
            if (transect.MinStation == target)
            {
                return 0f;
            }
            float shift = (float)(target - transect.MinStation);
            for (int i = 0; i < values.Count; i++)
            {
                values[i] += shift;
            }
            return shift;
        }
        return 0f;
    }

    /// <summary>
    /// Seeded with the current transect's water station, so the result is never below it.
    /// </summary>
    private double GetMaxWaterStation()
    {
        double maxStation = CurrentTransect.WaterStation;
        for (int i = 0; i < branches.Count; i++)
        {
            if (branches[i].WaterStation > maxStation)
            {
                maxStation = branches[i].WaterStation;
            }
        }
        return maxStation;
    }

    private double GetMaxMinStation()
    {
        // UpdateMinStation runs on every transect before its MinStation is read, so the comparison
        // uses refreshed values.
        CurrentTransect.UpdateMinStation();
        double maxMinStation = CurrentTransect.MinStation;
        for (int i = 0; i < branches.Count; i++)
        {
            branches[i].UpdateMinStation();
            if (branches[i].MinStation > maxMinStation)
            {
                maxMinStation = branches[i].MinStation;
            }
        }
        return maxMinStation;
    }

    /// <summary>
    /// Only widens minX and maxX, so the caller must seed them first.
    /// </summary>
    private void UpdateRange(List<float> values)
    {
        for (int i = 0; i < values.Count; i++)
        {
            if (values[i] == DefaultValue)
            {
                continue;
            }
            if (values[i] > maxX)
            {
                maxX = values[i];
            }
            if (values[i] < minX)
            {
                minX = values[i];
            }
        }
    }

    private void PadToLength(List<float> xValues, List<float> yValues, int length)
    {
        while (xValues.Count < length)
        {
            xValues.Add(DefaultValue);
        }
        while (yValues.Count < length)
        {
            yValues.Add(DefaultValue);
        }
    }

    /// <summary>
    /// The chart is stored before LoadShape and RenderChart, which draw into it.
    /// </summary>
    internal void Attach(Pesgo targetChart, TGIS_Shape newShape)
    {
        chart = targetChart;
        LoadShape(newShape);
        RenderChart();
    }

    internal void RenderChart()
    {
        // Nothing is drawn until a transect is loaded; the chart keeps its previous contents.
        if (CurrentTransect == null)
        {
            return;
        }
        string units = AppContext.MainForm.GetUnitsText();
        AttributesControl.SetCrossSectionTitles(chart, CurrentTransect.SectionId, units);
        FormTransect.ApplyChartSettings(chart);
        LoadSeries(chart);
        chart.PeLegend.Show = false;
        // A 0.01 margin on each side keeps the outermost stations off the axis edges.
        chart.PeGrid.Configure.ManualMaxX = maxX + 0.01;
        chart.PeGrid.Configure.ManualMinX = minX - 0.01;
        chart.PeGrid.Configure.ManualScaleControlX = ManualScaleControl.MinMax;
        chart.PeGrid.Configure.ManualScaleControlY = ManualScaleControl.None;
        chart.PePlot.Method = SGraphPlottingMethod.Line;
        chart.PePlot.MarkDataPoints = false;
        int num = 0;
        TransectGeometry geometry = new TransectGeometry(CurrentTransect.SectionId);
        geometry.SetData(CurrentTransect.Stations, CurrentTransect.Elevations);
        // The overlay uses the same Offset as the current series.
        geometry.AddSeriesToGraph(chart, 87, Offset, ref num);
        double elev;
        if (AppContext.MainForm.attrCtrl.conveyanceSlot.IsRelativeView())
        {
            elev = CurrentTransect.MinStation;
        }
        else
        {
            elev = CurrentTransect.WaterStation;
        }
        // The line is drawn only for a positive level, shifted by Offset. Example: MinStation 3
        // and Offset 1.5 put it at 4.5.
        if (elev > 0.0)
        {
            AddWaterLevelLine(chart, elev + Offset);
        }
        GigaChart.ApplyStandardRendering(chart);
        chart.Visible = true;
        chart.PeFunction.ReinitializeResetImage();
        chart.PeFunction.UndoZoom();
        chart.Refresh();
        // The chart's Tag holds the transect it currently shows.
        chart.Tag = CurrentTransect;
        AppContext.MainForm.attrCtrl.conveyanceSlot.ShowConveyance(chart, this);
    }

    /// <summary>
    /// Always writes annotation slot 0, so each call replaces the previous water line.
    /// </summary>
    private void AddWaterLevelLine(Pesgo targetChart, double position)
    {
        targetChart.PeAnnotation.Line.XAxis[0] = position;
        targetChart.PeAnnotation.Line.XAxisColor[0] = Color.Red;
        targetChart.PeAnnotation.Line.XAxisType[0] = LineAnnotationType.ThinSolid;
        targetChart.PeAnnotation.Show = true;
        targetChart.PeAnnotation.Line.XAxisShow = true;
        targetChart.Refresh();
    }

    private void LoadSeries(Pesgo targetChart)
    {
        CurrentTransect.ToFloatLists(out List<float> xValues, out List<float> yValues);
        // Set here for the no-branch case; MergeBranchData raises it to the padded length when
        // branches exist.
        pointCount = xValues.Count;
        MergeBranchData(xValues, yValues);

        // In both paths the array length equals Subsets × Points: one block of pointCount values
        // without branches, otherwise n+1 padded blocks of val.
        Api.PEvsetW(targetChart.PeSpecial.HObject, 2135, xValues.ToArray(), xValues.Count);
        Api.PEvsetW(targetChart.PeSpecial.HObject, 2140, yValues.ToArray(), yValues.Count);
        int subsetCount = branches.Count + 1;
        targetChart.PeData.Subsets = subsetCount;
        targetChart.PeData.Points = pointCount;
        ApplySubsetStyles(targetChart, subsetCount);
    }

    /// <summary>
    /// Subset 0 is the current transect in blue; subset i is branch i-1, gray when it has a flag,
    /// otherwise DefaultColor.
    /// </summary>
    private void ApplySubsetStyles(Pesgo targetChart, int subsetCount)
    {
        targetChart.PeGrid.WorkingAxis = 0;
        for (int i = 0; i < subsetCount; i++)
        {
            if (i == 0)
            {
                targetChart.PeColor.SubsetColors[i] = System.Drawing.Color.Blue;
            }
            else if (branches[i - 1].HasFlag)
            {
                targetChart.PeColor.SubsetColors[i] = System.Drawing.Color.Gray;
            }
            else
            {
                targetChart.PeColor.SubsetColors[i] = DefaultColor;
            }
            targetChart.PePlot.SubsetLineTypes[i] = LineType.ThinSolid;
        }
    }

    /// <summary>
    /// Returns true when the key was handled and a transect is still loaded. Any exception is
    /// swallowed and reported as unhandled.
    /// </summary>
    internal bool ProcessKey(Keys key)
    {
        try
        {
            if (CurrentTransect == null)
            {
                return false;
            }
            switch (key)
            {
                case Keys.Up:
                    return MoveUp();
                case Keys.Left:
                case Keys.Right:
                    return MoveToParallelConduit();
                case Keys.Down:
                    return MoveDown();
            }
        }
        catch
        {
        }
        return false;
    }

    private bool MoveToParallelConduit()
    {
        TLink tlink = FindParallelLink();
        if (tlink != null)
        {
            // If no transect carries the parallel link's ID, the search continues upstream of that
            // link.
            if (!TryLoadConduit(tlink))
            {
                MoveToUpstreamConduit(tlink.ID);
            }
            if (orderedNodes.Count > 0)
            {
                orderedNodes[orderedNodes.Count - 1].ShowOnMap(layer);
            }
            return CurrentTransect != null;
        }
        return false;
    }

    /// <summary>
    /// Collects the current link and the links downstream of it, then returns the first one found
    /// by FindSiblingLink, or null.
    /// </summary>
    private TLink FindParallelLink()
    {
        TLink tLink = FindLink(conduitName);
        if (tLink != null)
        {
            Dictionary<string, TLink> dictionary = new Dictionary<string, TLink>();
            dictionary.Add(tLink.ID, tLink);
            TNode tnode = FindNode(tLink.Node2);
            CollectDownstreamLinks(dictionary, tnode, 0);
            tLink = FindSiblingLink(dictionary);
        }
        return tLink;
    }

    private TLink FindSiblingLink(Dictionary<string, TLink> links)
    {
        foreach (TLink value2 in links.Values)
        {
            TNode tNode = FindNode(value2.Node2);
            int i;
            for (i = 0; i < tNode.Links.Count; i++)
            {
                TLink tLink = tNode.Links[i];
                // Matches another link of the same type FindLink looks up that ends at this node
                // but starts from a different node. Example: links A→J and B→J; from A, B is
                // returned.
                if (tLink.ObjType == 8 && tLink != value2 && tLink.Node2 == tNode.ID && value2.Node1 != tLink.Node1)
                {
                    break;
                }
            }
            if (i < tNode.Links.Count)
            {
                return tNode.Links[i];
            }
        }
        return null;
    }

    /// <summary>
    /// Steps to the previous transect in the ordered list. From the first transect it moves to an
    /// upstream conduit. If the current transect is not in the list, nothing moves.
    /// </summary>
    private bool MoveUp()
    {
        EnsureNodeTree();
        int currentIndex = IndexOfCurrent();
        if (currentIndex >= 0)
        {
            currentIndex--;
            if (currentIndex >= 0 && currentIndex < orderedNodes.Count)
            {
                orderedNodes[currentIndex].ShowOnMap(layer);
            }
            else
            {
                MoveToUpstreamConduit(conduitName);
            }
        }
        return CurrentTransect != null;
    }

    /// <summary>
    /// From the link's upstream node, gathers incoming links recursively, loads the first with
    /// transects, then shows that conduit's last ordered transect.
    /// </summary>
    private void MoveToUpstreamConduit(string linkId)
    {
        TLink tLink = FindLink(linkId);
        if (tLink == null)
        {
            return;
        }
        Dictionary<string, TLink> dictionary = new Dictionary<string, TLink>();
        TNode tnode = FindNode(tLink.Node1);
        CollectUpstreamLinks(dictionary, tnode, 0);
        tLink = FindFirstLoadableConduit(dictionary);
        if (tLink != null)
        {
            if (orderedNodes.Count > 0)
            {
                orderedNodes[orderedNodes.Count - 1].ShowOnMap(layer);
            }
        }
    }

    /// <summary>
    /// Nodes may be reached more than once; AddLink stops duplicate entries, and only the depth cap
    /// ends the recursion.
    /// </summary>
    private void CollectUpstreamLinks(Dictionary<string, TLink> links, TNode node, int depth)
    {
        if (depth > MaxSearchDepth || node == null)
        {
            return;
        }
        List<TLink> list = GetLinksAtNode(node, false);
        foreach (TLink item in list)
        {
            AddLink(item, links);
        }
        foreach (TLink item2 in list)
        {
            // Upstream traversal continues from each incoming link's Node1.
            node = AppContext.MainForm.GetProject().GetNodeById(item2.Node1);
            CollectUpstreamLinks(links, node, depth + 1);
        }
    }

    /// <summary>
    /// Loads the first transect whose Conduit field equals the link ID and rebuilds the tree. It
    /// returns true once the tree builds, since the tree always holds at least the root. With no
    /// match, nothing changes and the result is false. On an exception the previous shape and its
    /// tree are restored.
    /// </summary>
    private bool TryLoadConduit(TLink link)
    {
        TGIS_Shape previousShape = shape;
        try
        {
            List<long> list = VectorLayerExtensions.GetShapeIdsByExpression(layer, $"{"Conduit"}='{link.ID}'");
            if (list.Count > 0)
            {
                TGIS_Shape transectShape = layer.GetShape(list[0]);
                transectShape = transectShape.MakeEditable();
                LoadShape(transectShape);
                // Forced reset so the tree is rebuilt even when the conduit name is unchanged.
                rootNode = null;
                EnsureNodeTree();
                return orderedNodes.Count > 0;
            }
        }
        catch
        {
            LoadShape(previousShape);
            rootNode = null;
            if (CurrentTransect != null)
            {
                EnsureNodeTree();
            }
        }
        return false;
    }

    private TLink FindLink(string linkId)
    {
        return AppContext.MainForm.GetProject().FindLinkInList(8, linkId);
    }

    private TNode FindNode(string nodeId)
    {
        return AppContext.MainForm.GetProject().GetNodeById(nodeId);
    }

    /// <summary>
    /// Mirrors MoveUp: steps to the next transect, and past the last one moves to a downstream
    /// conduit.
    /// </summary>
    private bool MoveDown()
    {
        EnsureNodeTree();
        int currentIndex = IndexOfCurrent();
        if (currentIndex >= 0)
        {
            currentIndex++;
            if (currentIndex < orderedNodes.Count)
            {
                orderedNodes[currentIndex].ShowOnMap(layer);
            }
            else
            {
                MoveToDownstreamConduit();
            }
        }
        return CurrentTransect != null;
    }

    /// <summary>
    /// Searches from the current link's downstream node and shows the first ordered transect of the
    /// conduit it loads.
    /// </summary>
    private void MoveToDownstreamConduit()
    {
        TLink tLink = FindLink(conduitName);
        if (tLink == null)
        {
            return;
        }
        Dictionary<string, TLink> dictionary = new Dictionary<string, TLink>();
        TNode tnode = FindNode(tLink.Node2);
        CollectDownstreamLinks(dictionary, tnode, 0);
        tLink = FindFirstLoadableConduit(dictionary);
        if (tLink != null)
        {
            if (orderedNodes.Count > 0)
            {
                orderedNodes[0].ShowOnMap(layer);
            }
        }
    }

    /// <summary>
    /// Null links are ignored and the first link stored under an ID is kept.
    /// </summary>
    private void AddLink(TLink link, Dictionary<string, TLink> links)
    {
        if (link != null && !links.ContainsKey(link.ID))
        {
            links.Add(link.ID, link);
        }
    }

    private void CollectDownstreamLinks(Dictionary<string, TLink> links, TNode node, int depth)
    {
        if (depth > MaxSearchDepth || node == null)
        {
            return;
        }
        List<TLink> list = GetLinksAtNode(node, true);
        foreach (TLink item in list)
        {
            AddLink(item, links);
        }
        foreach (TLink item2 in list)
        {
            node = AppContext.MainForm.GetProject().GetNodeById(item2.Node2);
            CollectDownstreamLinks(links, node, depth + 1);
        }
    }

    /// <summary>
    /// With fromNode true, returns links whose Node1 is this node (leaving it); otherwise links
    /// whose Node2 is this node (entering it).
    /// </summary>
    private List<TLink> GetLinksAtNode(TNode node, bool fromNode)
    {
        List<TLink> list = new List<TLink>();
        for (int i = 0; i < node.Links.Count; i++)
        {
            TLink flowElementEntry = node.Links[i];
            string text;
            if (fromNode)
            {
                text = flowElementEntry.Node1;
            }
            else
            {
                text = flowElementEntry.Node2;
            }
            if (text == node.ID)
            {
                list.Add(flowElementEntry);
            }
        }
        return list;
    }

    /// <summary>
    /// Stops at the first link that loads, leaving it as the current conduit.
    /// </summary>
    private TLink FindFirstLoadableConduit(Dictionary<string, TLink> links)
    {
        foreach (TLink value in links.Values)
        {
            if (value.ObjType == 8 && TryLoadConduit(value))
            {
                return value;
            }
        }
        return null;
    }

    /// <summary>
    /// Compares by reference against CurrentTransect; returns -1 when the tree is not built or the
    /// transect is absent.
    /// </summary>
    private int IndexOfCurrent()
    {
        int result = -1;
        if (orderedNodes != null)
        {
            int i;
            for (i = 0; i < orderedNodes.Count && orderedNodes[i].Transect != CurrentTransect; i++)
            {
            }
            if (i < orderedNodes.Count)
            {
                result = i;
            }
        }
        return result;
    }

    /// <summary>
    /// Built lazily, once per conduit: the current transect is the root and each branch is inserted
    /// by Distance.
    /// </summary>
    private void EnsureNodeTree()
    {
        if (rootNode == null)
        {
            rootNode = new TransectNode(CurrentTransect);
            foreach (ChannelSection item in branches)
            {
                TransectNode node = new TransectNode(item);
                InsertNode(node, rootNode);
            }
            RebuildOrderedNodes();
        }
    }

    /// <summary>
    /// Ties go left, so a later node with an equal Distance comes before the earlier one. Example:
    /// root 0.5, A 0.3, then B 0.5 gives the order A, B, root.
    /// </summary>
    private void InsertNode(TransectNode node, TransectNode parent)
    {
        if (node.Distance <= parent.Distance)
        {
            if (parent.Left == null)
            {
                parent.Left = node;
            }
            else
            {
                InsertNode(node, parent.Left);
            }
        }
        else if (parent.Right == null)
        {
            parent.Right = node;
        }
        else
        {
            InsertNode(node, parent.Right);
        }
    }

    private void RebuildOrderedNodes()
    {
        if (orderedNodes == null)
        {
            orderedNodes = new List<TransectNode>();
        }
        else
        {
            orderedNodes.Clear();
        }
        AddInOrder(rootNode);
    }

    /// <summary>
    /// In-order traversal, so the list is sorted by ascending Distance.
    /// </summary>
    private void AddInOrder(TransectNode node)
    {
        if (node == null)
        {
            return;
        }
        AddInOrder(node.Left);
        orderedNodes.Add(node);
        AddInOrder(node.Right);
    }

    internal List<long> GetCurrentUids()
    {
        List<long> list = new List<long>();
        if (CurrentTransect != null)
        {
            list.Add(CurrentTransect.Uid);
        }
        return list;
    }

    internal List<long> GetAllUids()
    {
        List<long> list = new List<long>();
        if (CurrentTransect != null)
        {
            list.Add(CurrentTransect.Uid);
        }
        foreach (ChannelSection item in branches)
        {
            list.Add(item.Uid);
        }
        return list;
    }

    private List<ChannelSection> GetAllTransects()
    {
        List<ChannelSection> list = new List<ChannelSection>();
        if (CurrentTransect != null)
        {
            list.Add(CurrentTransect);
        }
        foreach (ChannelSection item in branches)
        {
            list.Add(item);
        }
        return list;
    }

    internal void SetFieldValue(List<long> uids, string value)
    {
        SetFieldOnLayer(layer, uids, value);
    }

    /// <summary>
    /// Writes value into the flag field of each listed shape that exists and re-evaluates the field
    /// definitions looked up by that field's name. It then refreshes attributes and redraws the map
    /// when a viewer is attached. An empty or null list returns before any refresh.
    /// </summary>
    internal static void SetFieldOnLayer(TGIS_LayerVector targetLayer, List<long> uids, string value)
    {
        if (uids == null || uids.Count == 0)
        {
            return;
        }
        FormMain formMain = AppContext.MainForm;
        string dtgridview_FlowFrequencyForVelocity = TransectManager2.TransectFields()[1].ShortName;
        List<PCSWMM.LyrProp.TField> abstractToModel_ReverseKey = LayerFieldConfig.GetFieldsByAttribute(targetLayer, dtgridview_FlowFrequencyForVelocity);
        for (int i = 0; i < uids.Count; i++)
        {
            TGIS_Shape shape = targetLayer.GetShape(uids[i]);
            if (shape != null)
            {
                shape = shape.MakeEditable();
                shape.SetField(dtgridview_FlowFrequencyForVelocity, (object)value);
                ShapeExtensions.ApplyExpressionFields(shape, abstractToModel_ReverseKey);
            }
        }
        formMain.RefreshAttributesAsync();
        TGIS_ViewerRef viewer = targetLayer.Viewer;
        IGIS_Viewer viewerRef = viewer?.Ref;
        if (viewerRef == null)
        {
            return;
        }
        ViewerExtensions.InvalidateMapSafe(viewerRef);
    }

    internal void ApplyDistanceFilter(double distance)
    {
        List<long> list = new List<long>();
        List<long> list2 = new List<long>();
        // Clustering fills the two lists from the current and branch transects. Since NO is
        // written before YES, a uid in both lists ends as YES.
        ConduitClusterer.Cluster(GetAllTransects(), list, list2, distance);
        SetFieldOnLayer(layer, list2, "NO");
        SetFieldOnLayer(layer, list, "YES");
    }
}

/// <summary>
/// Tree node for navigation; Distance holds the section's Slope, and Left and Right hold
/// smaller-or-equal and larger values.
/// </summary>
[System.Diagnostics.DebuggerDisplay("{Transect?.Name} ({Distance})")]
class TransectNode
{
    private ChannelSection transect;

    private double distance;

    internal TransectNode Left;

    internal TransectNode Right;

    internal ChannelSection Transect
    {
        get
        {
            return transect;
        }
        private set
        {
            transect = value;
        }
    }

    internal double Distance
    {
        get
        {
            return distance;
        }
        private set
        {
            distance = value;
        }
    }

    internal TransectNode(ChannelSection section)
    {
        Transect = section;
        Distance = section.Slope;
    }

    /// <summary>
    /// Selects only this transect's shape, refreshes attributes and brings it into view; nothing
    /// happens when the layer is null or the shape is missing.
    /// </summary>
    internal void ShowOnMap(TGIS_LayerVector layer)
    {
        TGIS_Shape tGIS_Shape = layer?.GetShape(Transect.Uid);
        if (tGIS_Shape != null)
        {
            layer.DeselectAll();
            ShapeExtensions.Select(tGIS_Shape);
            AppContext.MainForm.RefreshAttributesAsync();
            AppContext.MainForm.EnsureShapeVisible(tGIS_Shape);
        }
    }
}
