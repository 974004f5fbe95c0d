/*
 * Builds flow lines from a centerline layer, offsets them, generates transects along them into the
 * transect layer, then runs sampling and clustering and refreshes the viewer. BuildFlowLines
 * drives every step. ValidateLayers fills the layer fields, then ComputeCellSize and
 * SetupDepthReference prepare shared state. Lines are then collected either from network link
 * names (CollectNetworkFlowLines) or from centerline shapes (CollectFlowLines). Each FlowLine is
 * constructed with a reference to this builder, whose internal members (InterpolateStation,
 * InterpolateElevation, the length lookups, SnapToNeighbours) read the shared mode, range and
 * depthSlope state, so that state is set before transects are added.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using PCSWMM;
using TatukGIS.NDK;

/// <summary>
/// Generates flow lines and transects.
/// </summary>
internal class FlowLineBuilder2
{
    #region Field

    /// <summary>
    /// Layer name and LineType values for the flow lines output layer; EnsureFlowLinesLayer and
    /// ApplyFlowLinesStyle write the same strings as literals, so a change must be made in both
    /// places.
    /// </summary>
    internal const string FlowLinesLayerName = "Flow Lines";
    internal const string LineTypeField = "LineType";
    internal const string LeftBankLabel = "Left bank flow line";
    internal const string RightBankLabel = "Right bank flow line";
    internal const string ChannelCenterlineLabel = "Channel centerline";
    internal const string SmoothedCenterlineLabel = "Smoothed channel centerline";
    /// <summary>
    /// Set by ValidateLayers; ComputeCellSize and SnapToNeighbours read it, and SnapToNeighbours
    /// does nothing while it is null.
    /// </summary>
    private TatukGIS.NDK.TGIS_LayerPixel demLayer;
    /// <summary>
    /// Smaller of the DEM cell width and height; SnapToNeighbours moves an endpoint only when it
    /// lies closer than this to a neighbour's endpoint.
    /// </summary>
    private double cellSize;
    /// <summary>
    /// Found by ValidateLayers; receives the generated transects, is cleared on a full run, and is
    /// also what GetFlowLinesLayer returns.
    /// </summary>
    private TatukGIS.NDK.TGIS_LayerVector transectLayer;
    private TatukGIS.NDK.TGIS_LayerVector centerlineLayer;
    private BorderStyle2 mode;
    private FormMain formMain;
    private TransectManager2 manager;

    /// <summary>
    /// Decided once in the constructor; selects the link-name path in BuildFlowLines and is
    /// required before SetupDepthReference picks any mode other than Value0.
    /// </summary>
    private bool useNetworkCenterline;

    /// <summary>
    /// Keyed by object ID ignoring case; filled only in mode Value1, otherwise null, in which case
    /// GetMaxLength returns 0.
    /// </summary>
    internal Dictionary<string, double> downstreamLengths;
    private double maxStation;
    private double minStation;
    /// <summary>
    /// Shared by both range methods: holds the station slope in mode Value1 or the upstream-length
    /// slope in mode Value2; zero turns interpolation off.
    /// </summary>
    private double depthSlope;
    /// <summary>
    /// Filled only in mode Value2, keyed by object ID ignoring case.
    /// </summary>
    internal Dictionary<string, double> upstreamLengths;
    private double maxElevation;
    private double minElevation;
    #endregion

    #region Property Getters/Setters
    /// <summary>
    /// Returns the transect layer, not the layer named FlowLinesLayerName.
    /// </summary>
    internal TatukGIS.NDK.TGIS_LayerVector GetFlowLinesLayer()
    {
        return transectLayer;
    }

    internal BorderStyle2 GetMode()
    {
        return mode;
    }

    private void SetMode(BorderStyle2 value)
    {
        mode = value;
    }

    #endregion
    #region Constructor
    /// <summary>
    /// Constructor.
    /// </summary>
    internal FlowLineBuilder2()
    {
        formMain = AppContext.MainForm;
        manager = formMain.GetTransectManager();
        // The layer index is compared with 5 as it stands.
        useNetworkCenterline = formMain.IsSwmmEngine() && formMain.GetLayerNameIndex(manager.CenterLineLayerName) == 5;
    }
    #endregion
    #region gen Steady
    /// <summary>
    /// Mode Value0 (no interpolation) is kept unless the link-name path is used and 0 &lt;
    /// MinLengthValue &lt; LengthValue. In that case, mode Value1 with downstream lengths is chosen
    /// when project list 3 has entries; otherwise mode Value2 with upstream lengths is chosen.
    /// </summary>
    private void SetupDepthReference()
    {
        SetMode(BorderStyle2.Value0);

        // if the parameters are invalid, don't use a depth reference.
        if (!useNetworkCenterline || manager.MinLengthValue <= 0 || manager.MinLengthValue >= manager.LengthValue)
        {
            return;
        }

        if (formMain.GetProject().Lists[3].Count > 0)
        {
            SetMode(BorderStyle2.Value1);
            BuildDownstreamLengths();


            return;
        }

        SetMode(BorderStyle2.Value2);
        BuildUpstreamLengths();
    }

    private void BuildUpstreamLengths()
    {
        // Add throws if list 8 holds two IDs that differ only in case.
        upstreamLengths = new Dictionary<string, double>(StringComparer.OrdinalIgnoreCase);
        formMain.GetProject().RunParallelUpdate();

        foreach (TObject tobject in formMain.GetProject().Lists[8].Values)
        {
            upstreamLengths.Add(tobject.ID, tobject.UpLength);
        }
    }

    private void BuildDownstreamLengths()
    {
        downstreamLengths = new Dictionary<string, double>(StringComparer.OrdinalIgnoreCase);
        // The area calculation runs first; each object's length is then taken from the first
        // output of GetDrainageArea, and the second output is discarded.
        var calculator = new LayerAreaCalculator();

        calculator.RunAreaCalculation();
        foreach (TObject tobject in formMain.GetProject().Lists[8].Values)
        {
            tobject.GetDrainageArea(out var length, out var unusedValue);
            downstreamLengths.Add(tobject.ID, length);
        }
    }

    /// <summary>
    /// Finds the smallest and largest downstream length over the lines and the slope that maps that
    /// span onto MinLengthValue..LengthValue. It reads flowLines[0], so the list must not be empty.
    /// Equal minimum and maximum give slope 0.
    /// </summary>
    private void ComputeStationRange(List<FlowLine> flowLines)
    {
        maxStation = minStation = flowLines[0].GetDownstreamLength();
        for (int i = 0; i < flowLines.Count; i++)
        {
            if (flowLines[i].GetDownstreamLength() > maxStation)
            {
                maxStation = flowLines[i].GetDownstreamLength();
            }
            if (flowLines[i].GetDownstreamLength() < minStation)
            {
                minStation = flowLines[i].GetDownstreamLength();
            }
        }

        if (minStation < maxStation)
        {
            depthSlope = (manager.LengthValue - manager.MinLengthValue) / (maxStation - minStation);
        }
        else
        {
            depthSlope = 0.0;
        }
    }

    /// <summary>
    /// Linear between MinLengthValue at minStation and LengthValue at maxStation. Example:
    /// MinLengthValue 2, LengthValue 6, stations 100..500 give slope 0.01, so station 300 returns 2
    /// + 0.01 × 200 = 4. Outside the range, in another mode, or with slope 0, LengthValue is
    /// returned.
    /// </summary>
    internal double InterpolateStation(double station)
    {
        double result = manager.LengthValue;
        if (GetMode() == BorderStyle2.Value1 && station >= minStation && maxStation >= station && depthSlope > 0.0)
        {
            result = manager.MinLengthValue + depthSlope * (station - minStation);
        }
        return result;
    }

    /// <summary>
    /// Same as ComputeStationRange but over upstream lengths, for mode Value2; it overwrites the
    /// shared depthSlope.
    /// </summary>
    private void ComputeElevationRange(List<FlowLine> flowLines)
    {
        maxElevation = minElevation = flowLines[0].GetUpstreamLength();
        for (int i = 0; i < flowLines.Count; i++)
        {
            if (flowLines[i].GetUpstreamLength() > maxElevation)
            {
                maxElevation = flowLines[i].GetUpstreamLength();
            }
            if (flowLines[i].GetUpstreamLength() < minElevation)
            {
                minElevation = flowLines[i].GetUpstreamLength();
            }
        }

        if (minElevation < maxElevation)
        {
            depthSlope = (manager.LengthValue - manager.MinLengthValue) / (maxElevation - minElevation);
        }
        else
        {
            depthSlope = 0.0;
        }
    }

    /// <summary>
    /// Mode Value2 counterpart of InterpolateStation. Example: range 0..50, MinLengthValue 3,
    /// LengthValue 8 give slope 0.1, so an input of 20 returns 3 + 0.1 × 20 = 5.
    /// </summary>
    internal double InterpolateElevation(double elevation)
    {
        double result = manager.LengthValue;
        if (GetMode() == BorderStyle2.Value2 && elevation >= minElevation && maxElevation >= elevation && depthSlope > 0.0)
        {
            result = manager.MinLengthValue + depthSlope * (elevation - minElevation);
        }
        return result;
    }
    #endregion

    /// <summary>
    /// Generates flow lines and transects.
    /// </summary>
    public void BuildFlowLines(bool selectedOnly)
    {
        StringBuilder stringBuilder = new StringBuilder();
        bool reprojected = false;
        // Captured before validation so the finally block can restore them if
        // CheckLayerCoordinateSystems reprojected the view.
        TGIS_CSCoordinateSystem originalCS = formMain.tgis_ViewerWnd_0.CS;
        TGIS_Extent originalExtent = formMain.tgis_ViewerWnd_0.VisibleExtent;
        try
        {
            FlowLineBuilder2.ShapeFieldApplier fieldApplier = new FlowLineBuilder2.ShapeFieldApplier();
            AppHelpers.ShowWaitCursor();
            // Fills centerlineLayer, demLayer and transectLayer, which every later step relies on.
            if (!ValidateLayers(out reprojected))
            {
                return;
            }
            // Must follow validation because it reads demLayer; SetupDepthReference must precede
            // collection because the link-name path reads the length dictionaries.
            ComputeCellSize();
            SetupDepthReference();

            TransectManager transects = manager.GetTransectStateForLayer(manager.SwmmTransectLayerName);
            ExpressionParser.CurrentLayer = null;
            // A full run clears all shapes and transects; a selection run keeps them and later
            // removes only those overlapping the new lines.
            if (!selectedOnly)
            {
                VectorLayerExtensions.DeleteAllShapes(transectLayer);
                transects.ClearTransects();
            }

            transects.ResetNameCounter();
            // Assigned only on the centerline path and used only there.
            FlowLineIndex flowLineIndex = null;
            List<FlowLine> flowLines;
            if (useNetworkCenterline)
            {
                flowLines = CollectNetworkFlowLines(selectedOnly);
            }
            else
            {
                flowLines = CollectFlowLines(selectedOnly, out flowLineIndex);
            }
            if (flowLines.Count == 0)
            {
                FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("2023"), MessageBoxIcon.Hand);
                return;
            }
            // The applier must be filled before AddTransects, which hands each new transect shape
            // to ApplyFields.
            fieldApplier.fieldDefinitions = LayerFieldConfig.GetCachedFields(GetFlowLinesLayer());
            fieldApplier.fieldWriter = VectorLayerExtensions.GetOrCreateLayerWrapper(GetFlowLinesLayer());
            formMain.RemoveLayerIfPresent(FlowLinesLayerName);

            if (manager.parameterSet.OutputToLayer)
            {
                EnsureFlowLinesLayer();
            }

            // The offset is applied to the collected lines before they are turned into output
            // lines.
            ApplyDepthOffset(flowLines);

            if (useNetworkCenterline)
            {
                flowLines = OffsetFlowLines(flowLines);
            }
            else
            {
                flowLines = flowLineIndex.BuildOutputLines(flowLines);
            }

            // Computed from the output lines, after they exist and before AddTransects; mode
            // Value0 skips both.
            if (GetMode() == BorderStyle2.Value1)
            {
                ComputeStationRange(flowLines);
            }
            else if (GetMode() == BorderStyle2.Value2)
            {
                ComputeElevationRange(flowLines);
            }

            ProgressCounter progress = new ProgressCounter(Localizer2.GetLocalizedString("10025") + "...", flowLines.Count, true);
            if (selectedOnly)
            {
                for (int i = 0; i < flowLines.Count; i++)
                {
                    manager.RemoveOverlappingTransects(flowLines[i].GetLine(), transectLayer, transects);
                }
            }

            for (int i = 0; i < flowLines.Count; i++)
            {
                flowLines[i].AddTransects(new Action<TatukGIS.NDK.TGIS_Shape>(fieldApplier.ApplyFields));
                progress.Increment(1);
            }

            // Sampling and clustering run only after every line has added its transects.
            TransectSampler sampler = new TransectSampler();
            sampler.RunSampling(selectedOnly, manager.SwmmTransectLayerName);
            ConduitClusterer clusterer = new ConduitClusterer();
            clusterer.Run();

            if (manager.IsTransectLayer(transectLayer))
            {
                manager.RefreshAll();
            }
            formMain.GetTransectManager().ApplyTransectResults();
            formMain.GIStable.bool_2 = true;
            formMain.GetTransectManager().EnsureLayerParams(transectLayer);
            formMain.layerCtrl.gclass283_0.RefreshGallery();
            formMain.RefreshViewer();
            formMain.gclass1_0.method_115(); // Refresh the map query tool

            transects.MarkDirty();
        }
        catch (Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
        }
        finally
        {
            // Runs even after an early return or an error, so the viewer is always put back to its
            // original projection and extent.
            if (reprojected)
            {
                formMain.SetCoordinateSystem(originalCS);
                formMain.tgis_ViewerWnd_0.VisibleExtent = originalExtent;
            }
            AppHelpers.ResetCursor();
            formMain.CloseBar();
        }
        string message = stringBuilder.ToString();
        if (!string.IsNullOrEmpty(message))
        {
            formMain.WriteLogMessage(message, Localizer2.GetLocalizedString("2025"));
        }
    }

    /// <summary>
    /// Example: an extent 1000 wide over 500 columns and 600 high over 400 rows gives cells of 2
    /// and 1.5, so cellSize is 1.5.
    /// </summary>
    private void ComputeCellSize()
    {
        // Use the smaller cell dimension so that layers without a consistent aspect ratio are handled.
        double cellWidth = (demLayer.Extent.XMax - demLayer.Extent.XMin) / (double)demLayer.BitWidth;
        double cellHeight = (demLayer.Extent.YMax - demLayer.Extent.YMin) / (double)demLayer.BitHeight;
        cellSize = Math.Min(cellWidth, cellHeight);
    }

    /// <summary>
    /// Builds the output list for the link-name path; each input line may add one or more lines to
    /// it, with or without bank lines depending on SmoothFlowPath.
    /// </summary>
    private List<FlowLine> OffsetFlowLines(List<FlowLine> flowLines)
    {
        TGIS_ShapeArc centerline = null;
        List<FlowLine> offsetLines = new List<FlowLine>();
        for (int i = 0; i < flowLines.Count; i++)
        {
            FlowLine.ResetFlowLinesLayer();
            // centerline stays null unless JoinLines is set, and is then each line's own arc.
            if (manager.parameterSet.JoinLines)  // 'OffsetCenterline'
            {
                centerline = flowLines[i].GetLine().AsArc();
            }
            if (manager.parameterSet.SmoothFlowPath)   // 'Smoothing Channel'
            {
                flowLines[i].AddWithBanks(offsetLines, centerline);
            }
            else
            {
                flowLines[i].AddWithoutBanks(offsetLines, centerline);
            }
        }
        return offsetLines;
    }

    /// <summary>
    /// Only applies when JoinLines is set. Example: IntervalValue 10 and SpaceFactor 0.5 shift
    /// every line by 5.
    /// </summary>
    private void ApplyDepthOffset(List<FlowLine> flowLines)
    {
        if (manager.parameterSet.JoinLines)
        {
            double offset = manager.IntervalValue * manager.parameterSet.SpaceFactor;
            for (int i = 0; i < flowLines.Count; i++)
            {
                flowLines[i].OffsetLine(offset);
            }
        }
    }

    /// <summary>
    /// Reads all or only selected centerline shapes, one FlowLine per shape part, with no name and
    /// zero lengths.
    /// </summary>
    private List<FlowLine> CollectFlowLines(bool selectedOnly, out FlowLineIndex flowLineIndex)
    {
        List<long> shapeIds;
        if (selectedOnly)
        {
            shapeIds = AppHelpers.GetSelectedShapeIds(centerlineLayer);
        }
        else
        {
            shapeIds = AppHelpers.GetAllShapeIds(centerlineLayer);
        }
        List<FlowLine> flowLines = new List<FlowLine>();
        for (int j = 0; j < shapeIds.Count; j++)
        {
            TGIS_Shape shape = centerlineLayer.GetShape(shapeIds[j]);
            shape = shape.MakeEditable();

            AddFlowLine(shape, flowLines, null, (double)0, (double)0);
        }

        // The index is built from the unmerged lines, before chains are merged; a single line
        // skips merging.
        flowLineIndex = new FlowLineIndex(flowLines, this);
        if (flowLines.Count > 1)
        {
            FlowLineMerger merger = new FlowLineMerger(flowLines);
            flowLines = merger.MergeChains();
        }
        return flowLines;
    }

    /// <summary>
    /// A multi-part shape becomes one FlowLine per part and the method returns null; only a
    /// single-part shape returns its FlowLine, which callers use to attach link names.
    /// </summary>
    private FlowLine AddFlowLine(TGIS_Shape shape, List<FlowLine> flowLines, string lineName, double downstreamLength, double upstreamLength)
    {
        FlowLine flowLine;
        if (shape.GetNumParts() > 1)
        {
            List<TGIS_Point>[] parts = AppHelpers.GetShapeParts(shape);
            for (int i = 0; i < parts.Length; i++)
            {
                TGIS_ShapeArc partArc = new TGIS_ShapeArc();
                AppHelpers.SetShapePoints(partArc, parts[i].ToArray());
                flowLine = new FlowLine(this, partArc, lineName, downstreamLength, upstreamLength);
                flowLines.Add(flowLine);
            }
            return null;
        }
        flowLine = new FlowLine(this, shape.AsArc(), lineName, downstreamLength, upstreamLength);
        flowLines.Add(flowLine);
        return flowLine;
    }
    #region gen Unstead
    /// <summary>
    /// Each string from FlowPathBuilder.Build holds link names joined by '\r', and each group
    /// yields at most one joined flow line. With selectedOnly, the groups are first cut down to
    /// runs of selected links.
    /// </summary>
    private List<FlowLine> CollectNetworkFlowLines(bool selectedOnly)
    {
        List<FlowLine> flowLines = new List<FlowLine>();

        FlowPathBuilder builder = new FlowPathBuilder();
        List<string> nameGroups = builder.Build();

        if (selectedOnly)
        {
            nameGroups = GroupSelectedNames(nameGroups);
        }
        ProgressCounter progress = new ProgressCounter(string.Format(Localizer2.GetLocalizedString("3358"), Localizer2.GetLocalizedString("7102")), nameGroups.Count, false);
        foreach (string nameGroup in nameGroups)
        {
            AddFlowLineByNames(nameGroup, flowLines);
            progress.Increment(0);
        }

        progress.Finish();
        return flowLines;
    }

    /// <summary>
    /// Returns the selected names grouped by consecutive order (each group joined by '\r').
    /// </summary>
    private List<string> GroupSelectedNames(List<string> nameGroups)
    {
        List<string> groups = new List<string>();

        List<string> transectNameList = GetSelectedNames();
        for (int i = 0; i < nameGroups.Count; i++)
        {
            // Stops once every selected name has been assigned to a chain.
            if (transectNameList.Count == 0)
            {
                break;
            }

            // Example: chain A\rB\rC\rD with B, C and D selected gives the single group B\rC\rD.
            // With A, B and D selected, it gives A\rB and then D.
            string[] names = SplitNames(nameGroups[i]);
            if (names != null && names.Length != 0)
            {
                Dictionary<string, int> pending = TakeMatchingNames(names, transectNameList);
                while (pending.Count > 0)
                {
                    for (int j = 0; j < names.Length; j++)
                    {
                        if (pending.ContainsKey(names[j]))
                        {
                            List<string> group = new List<string>();
                            while (pending.ContainsKey(names[j]))
                            {
                                group.Add(names[j]);
                                pending.Remove(names[j]);
                                j++;
                                if (j >= names.Length)
                                {
                                    break;
                                }
                            }
                            groups.Add(string.Join("\r", group));
                        }
                    }
                }
            }
        }
        return groups;
    }

    /// <summary>
    /// Removes each matched name from remainingNames, so a selected name is claimed only by the
    /// first chain containing it. Names in either list must be distinct, or Dictionary.Add throws.
    /// </summary>
    private Dictionary<string, int> TakeMatchingNames(string[] names, List<string> remainingNames)
    {
        Dictionary<string, int> matches = new Dictionary<string, int>();
        foreach (string key in names)
        {
            matches.Add(key, 0);
        }

        Dictionary<string, int> result = new Dictionary<string, int>();
        for (int i = remainingNames.Count - 1; i >= 0; i--)
        {
            if (matches.ContainsKey(remainingNames[i]))
            {
                result.Add(remainingNames[i], 0);
                remainingNames.RemoveAt(i);
            }
        }
        return result;
    }

    /// <summary>
    /// Several shape names are stored in one string separated by '\r'.
    /// </summary>
    private string[] SplitNames(string names)
    {
        // Returns null for null input; empty entries are dropped.
        return names?.Split(new char[]{'\r'}, StringSplitOptions.RemoveEmptyEntries);
    }

    /// <summary>
    /// Each selected shape is oriented by OrientLinkShape before its Name field is read; names keep
    /// selection order.
    /// </summary>
    private List<string> GetSelectedNames()
    {
        List<string> names = new List<string>();
        List<long> ids = AppHelpers.GetSelectedShapeIds(centerlineLayer);
        for (int i = 0; i < ids.Count; i++)
        {
            TGIS_Shape shape = centerlineLayer.GetShape(ids[i]);
            shape = shape.MakeEditable();
            formMain.gclass27_0.OrientLinkShape(shape);

            string name = AppHelpers.GetShapeFieldString(shape, "Name");

            names.Add(name);
        }
        return names;
    }
    #endregion

    /// <summary>
    /// Looks up the shapes of all names in the group, joins them into one line and adds it as a flow line.
    /// A single name that belongs to parallel links is ignored.
    /// </summary>
    private void AddFlowLineByNames(string names, List<FlowLine> flowLines)
    {
        string[] linkNames = SplitNames(names);
        if (linkNames != null && linkNames.Length != 0)
        {
            if (linkNames.Length == 1 && IsParallelLink(linkNames[0]))
            {
                return;
            }
            // If the first name has no shape, the loop returns at its first step; later names with
            // no shape are skipped.
            var joined = formMain.gclass27_0.method_64(linkNames[0]);
            for (int i = 1; i < linkNames.Length; i++)
            {
                TGIS_Shape otherShape = formMain.gclass27_0.method_64(linkNames[i]);
                if (joined == null)
                {
                    return;
                }
                if (otherShape != null)
                {
                    joined = joined.Union(otherShape, true);
                }
            }
            if (joined == null)
            {
                return;
            }
            // After the union, the shape is taken as an arc and its parts joined; if several parts
            // remain, AddFlowLine splits them and returns null, so no link names are attached.
            joined = joined.AsArc();
            ShapeExtensions.JoinParts(joined);
            // A line name is given only for a single link; both lengths are the largest stored
            // among the group's links.
            FlowLine flowLine = AddFlowLine(joined, flowLines, (linkNames.Length != 1) ? null : linkNames[0], GetDownstreamLength(linkNames), GetUpstreamLength(linkNames));
            if (flowLine == null)
            {
                return;
            }
            flowLine.SetLinkNames(linkNames);
            return;
        }
    }

    private bool IsParallelLink(string linkName)
    {
        TLink link = formMain.GetProject().FindLinkInAnyList(linkName);
        return link != null && link.CountParallelLinks(formMain.GetProject()) > 1;
    }

    internal double GetDownstreamLength(string[] names)
    {
        return GetMaxLength(names, downstreamLengths);
    }

    /// <summary>
    /// Returns the largest stored length among the names, or 0 when the dictionary is null or no
    /// name is found. Example: A = 120 and B = 80 give 120.
    /// </summary>
    private double GetMaxLength(string[] names, Dictionary<string, double> lengths)
    {
        double result = 0;
        if (lengths != null)
        {
            foreach (string key in names)
            {
                if (lengths.ContainsKey(key))
                {
                    double length;
                    lengths.TryGetValue(key, out length);
                    if (length > result)
                    {
                        result = length;
                    }
                }
            }
        }
        return result;
    }

    internal double GetUpstreamLength(string[] names)
    {
        return GetMaxLength(names, upstreamLengths);
    }

    internal TatukGIS.NDK.TGIS_LayerVector EnsureFlowLinesLayer()
    {
        TatukGIS.NDK.TGIS_LayerVector layer = (TatukGIS.NDK.TGIS_LayerVector)formMain.tgis_ViewerWnd_0.Get("Flow Lines");
        if (layer == null)
        {
            layer = new TatukGIS.NDK.TGIS_LayerVector();
            layer.Name = "Flow Lines";
            layer.CS = transectLayer.CS;

            formMain.tgis_ViewerWnd_0.Add(layer);
            // The layer is read back from the viewer after Add and UnregisterLayer, and its shape
            // type and field are set on that instance.
            formMain.UnregisterLayer(layer);

            layer = (TatukGIS.NDK.TGIS_LayerVector)formMain.tgis_ViewerWnd_0.Get("Flow Lines");
            layer.DefaultShapeType = TatukGIS.NDK.TGIS_ShapeType.Arc;
            // Holds one of the label constants; 20 characters is the field width.
            layer.AddField("LineType", TatukGIS.NDK.TGIS_FieldType.String, 20, 0);

            ApplyFlowLinesStyle(layer);
        }

        return layer;
    }

    /// <summary>
    /// Relies on the layer starting with one section, so that three more give items 0 to 3: black
    /// default, yellow centerline, blue left bank, red right bank. Any exception is ignored and the
    /// layer is returned as far as styled.
    /// </summary>
    private void ApplyFlowLinesStyle(TatukGIS.NDK.TGIS_LayerVector layer)
    {
        try
        {
            layer.ParamsList.Add();
            layer.ParamsList.Add();
            layer.ParamsList.Add();
            TatukGIS.NDK.TGIS_ParamsSectionVector firstSection = layer.ParamsList.get_Items(0) as TatukGIS.NDK.TGIS_ParamsSectionVector;
            if (firstSection != null)
            {
                firstSection.Line.Color = TatukGIS.NDK.TGIS_Color.Black;
            }
            if (manager.parameterSet.JoinLines)
            {
                VectorLayerExtensions.ApplyColorAndQuery(layer.ParamsList.get_Items(1), System.Drawing.Color.Yellow, "LineType", "Smoothed channel centerline");
            }
            else
            {
                VectorLayerExtensions.ApplyColorAndQuery(layer.ParamsList.get_Items(1), System.Drawing.Color.Yellow, "LineType", "Channel centerline");
            }
            VectorLayerExtensions.ApplyColorAndQuery(layer.ParamsList.get_Items(2), System.Drawing.Color.Blue, "LineType", "Left bank flow line");
            VectorLayerExtensions.ApplyColorAndQuery(layer.ParamsList.get_Items(3), System.Drawing.Color.Red, "LineType", "Right bank flow line");
        }
        catch
        {
        }
    }

    /// <summary>
    /// Each check shows its own message and returns false; layer fields found before a failure stay
    /// assigned.
    /// </summary>
    private bool ValidateLayers(out bool reprojected)
    {
        reprojected = false;
        if (!manager.TryGetVectorLayer(manager.CenterLineLayerName, out centerlineLayer))
        {
            FormMessage.ShowTextWithIcon(string.Format(TransectManager2.GetLayerMessage(), manager.CenterLineLayerName), MessageBoxIcon.Hand);
            return false;
        }
        if (centerlineLayer.DefaultShapeType != TatukGIS.NDK.TGIS_ShapeType.Arc)
        {
            FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("2022"), MessageBoxIcon.Hand);
            return false;
        }
        if (!manager.TryGetGridLayer(manager.DemLayerName, out demLayer))
        {
            FormMessage.ShowTextWithIcon(string.Format(TransectManager2.GetErrorPrefix(), manager.DemLayerName), MessageBoxIcon.Hand);
            return false;
        }
        if (!manager.TryGetVectorLayer(manager.SwmmTransectLayerName, out transectLayer))
        {
            FormMessage.ShowTextWithIcon(string.Format(TransectManager2.GetTransectLayerMessage(), manager.SwmmTransectLayerName), MessageBoxIcon.Hand);
            return false;
        }
        // The centerline and DEM layers are checked against the transect layer's coordinate
        // system; reprojected reports whether the view was changed.
        return formMain.CheckLayerCoordinateSystems(transectLayer, new List<TatukGIS.NDK.TGIS_Layer>
        {
            centerlineLayer,
            demLayer
        }, out reprojected);
    }

    /// <summary>
    /// Moves the start or end point of a transect shape onto a nearby transect's matching endpoint
    /// so neighbouring transects meet. Both shapes need at least two points; any exception leaves
    /// the shape as it is.
    /// </summary>
    internal void SnapToNeighbours(TGIS_Shape shape)
    {
        if (shape != null && demLayer != null)
        {
            try
            {
                List<long> touchingIds = VectorLayerExtensions.FindShapesWithProgress(transectLayer, shape, null);
                if (touchingIds.Count > 1)
                {
                    List<TGIS_Point> points = AppHelpers.GetShapePoints(shape);
                    bool snapped = false;
                    for (int i = touchingIds.Count - 1; i >= 0; i--)
                    {
                        // Only other shapes whose Uid lies within 8 of this one are considered,
                        // checked from the last found id backwards.
                        if (touchingIds[i] != shape.Uid && Math.Abs(touchingIds[i] - shape.Uid) <= 8L)
                        {
                            TGIS_Shape neighbour = transectLayer.GetShape(touchingIds[i]);
                            neighbour = neighbour.MakeEditable();
                            if (TransectSampler.IsArcSplitValid(shape, neighbour))
                            {
                                List<TGIS_Point> neighbourPoints = AppHelpers.GetShapePoints(neighbour);
                                // Snaps when the start points are closer than cellSize and the
                                // first segments of both shapes pass IsArcSplitValid; the end
                                // check below does the same with the last segments.
                                if (TGIS_Utils.GisPoint2Point(points[0], neighbourPoints[0]) < cellSize && SegmentsSplitValid(points[0], points[1], neighbourPoints[0], neighbourPoints[1]))
                                {
                                    points[0] = neighbourPoints[0];
                                    AppHelpers.SetShapePoints(shape, points.ToArray());
                                    snapped = true;
                                }
                                if (TGIS_Utils.GisPoint2Point(points[points.Count - 1], neighbourPoints[neighbourPoints.Count - 1]) < cellSize && SegmentsSplitValid(points[points.Count - 2], points[points.Count - 1], neighbourPoints[neighbourPoints.Count - 2], neighbourPoints[neighbourPoints.Count - 1]))
                                {
                                    points[points.Count - 1] = neighbourPoints[neighbourPoints.Count - 1];
                                    AppHelpers.SetShapePoints(shape, points.ToArray());
                                    snapped = true;
                                }
                                // The first neighbour that causes any snap ends the search.
                                if (snapped)
                                {
                                    break;
                                }
                            }
                        }
                    }
                }
            }
            catch
            {
            }
        }
    }

    /// <summary>
    /// Builds a two-point arc from each pair and tests them with IsArcSplitValid.
    /// </summary>
    private bool SegmentsSplitValid(TGIS_Point firstStart, TGIS_Point firstEnd, TGIS_Point secondStart, TGIS_Point secondEnd)
    {
        TGIS_ShapeArc shapeArc = new TGIS_ShapeArc();
        AppHelpers.SetShapeLine(shapeArc, firstStart, firstEnd);
        TGIS_ShapeArc shapeArc2 = new TGIS_ShapeArc();
        AppHelpers.SetShapeLine(shapeArc2, secondStart, secondEnd);
        return TransectSampler.IsArcSplitValid(shapeArc, shapeArc2);
    }
    #region Nested type: ShapeFieldApplier

    /// <summary>
    /// Carries the field list and writer from BuildFlowLines into the callback given to
    /// AddTransects; a null writer leaves the shape's fields untouched.
    /// </summary>
    private sealed class ShapeFieldApplier
    {
        public LayerFieldConfig fieldWriter;
        public List<PCSWMM.LyrProp.TField> fieldDefinitions;
        internal void ApplyFields(TatukGIS.NDK.TGIS_Shape shape)
        {
            fieldWriter?.RefreshShape(shape, fieldDefinitions);
        }
    }
    #endregion
}
