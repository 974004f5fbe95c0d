/*
 * Builds longitudinal water level and velocity profiles along a drawn line over a 2D mesh, and
 * traces chains of connected junction nodes between two points. BuildProfile first tries a
 * per-shape cache. On a miss, ComputeProfile resamples the line, triangulates nearby junction
 * cells, interpolates two result functions at each sample and emits alternating node and link
 * records for the hydraulic panel. LinkShape and TryConnectNodes gather the junction cells a line
 * crosses into candidateNodes, and TraceLinks walks links depth-first through them and selects the
 * path. One shared instance from GetInstance keeps its fields between calls.
 */
using PCSWMM;
using PCSWMM.Profile;
using System;
using System.Collections.Generic;
using TatukGIS.NDK;

internal class ConduitProfileBuilder
{
    /// <summary>
    /// Created by GetInstance on first use; later calls return the same object, so the cache and
    /// path state persist for its lifetime.
    /// </summary>
    private static ConduitProfileBuilder instance;

    /// <summary>
    /// Junction nodes whose mesh cells intersect the query line, keyed case-insensitively by node
    /// ID; TraceLinks removes each entry as it visits it, so what remains are the unvisited
    /// candidates.
    /// </summary>
    private Dictionary<string, TNode> candidateNodes;

    private Dictionary<string, double> nodeDistances;

    /// <summary>
    /// Stack of links on the current trace path; TraceLinks pushes one on each forward step and
    /// pops one when backtracking.
    /// </summary>
    private List<TLink> pathLinks;

    /// <summary>
    /// Parallel to pathLinks: for each link, the Uid of the node the step left from; both are
    /// pushed and popped together so their counts stay equal.
    /// </summary>
    private List<long> pathUids;

    /// <summary>
    /// When true, TryGetNodePoint accepts only node shapes whose TAG field is "2D"; TryConnectNodes
    /// sets it and LinkShape clears it.
    /// </summary>
    private bool requireTaggedNodes;

    /// <summary>
    /// Bounds used in ComputeProfile when choosing sample spacing: about 400 segments at most and
    /// 10 at least, with DefaultSpacing as the target step length.
    /// </summary>
    private const int MaxSegments = 400;

    private const int MinSegments = 10;

    private const double DefaultSpacing = 10;

    /// <summary>
    /// Output of the last successful ComputeProfile; new lists are created on each run, so lists
    /// already handed to a ProfileCacheEntry are not altered by later runs.
    /// </summary>
    private List<NodeElevationData> profileNodes;

    private List<ConduitLink> profileLinks;

    /// <summary>
    /// Interleaved draw sequence: each node or link appends its index within its own list, so a
    /// three-point profile gives 0,0,1,1,2 (node 0, link 0, node 1, link 1, node 2).
    /// </summary>
    private List<int> drawOrder;

    /// <summary>
    /// Triangulation over the junction cells near the current line; built per profile, queried for
    /// elevations, then reset and cleared after display.
    /// </summary>
    private NodeDelaunayBuilder delaunayBuilder;

    /// <summary>
    /// Raster used as the fallback elevation source in TryGetElevation and for each segment's
    /// ground profile.
    /// </summary>
    private TGIS_LayerPixel elevationLayer;

    /// <summary>
    /// Layer that the cached profiles belong to; TryApplyCachedProfile ignores the cache when the
    /// shape's layer name differs.
    /// </summary>
    private string cachedLayerName;

    internal static ConduitProfileBuilder GetInstance()
    {
        if (instance == null)
        {
            instance = new ConduitProfileBuilder();
        }
        return instance;
    }

    /// <summary>
    /// Drops all cached profiles and the layer name, so the next BuildProfile recomputes.
    /// </summary>
    internal void ClearCache()
    {
        profileCache.Clear();
        cachedLayerName = null;
    }

    internal void BuildProfile(TGIS_Shape shape, ProfileProperties properties)
    {
        // Caching applies only when IsSwmmEngine is true, profile caching is enabled in the mesh
        // settings, and the shape lies on the mesh layer.
        bool useCache = formMain.IsSwmmEngine() && formMain.GetMeshSettings().CacheProfiles && shape.Layer.Name == formMain.GetMeshSettings().MeshLayerName;
        string shapeName = null;
        if (useCache)
        {
            if (TryApplyCachedProfile(shape, properties))
            {
                if (!formMain.ProfilePanel.Visible)
                {
                    formMain.ProfilePanel.ShowPanel();
                }
                return;
            }
            // The name is read only on a cache miss; with caching off it stays null and is passed
            // as null to the panel.
            shapeName = ShapeExtensions.GetName(shape);
        }

        try
        {
            // The viewer stays locked for the whole computation; the finally block unlocks it even
            // when ComputeProfile returns false or throws.
            formMain.Viewer.Lock();
            if (ComputeProfile(shape))
            {
                // The triangulation is released before display; the later finally call then does
                // nothing because the field is null.
                delaunayBuilder?.ResetLayers();
                delaunayBuilder = null;
                formMain.HydraulicPanel.ShowProfile(profileLinks, profileNodes, drawOrder, false, null, properties, shapeName);

                if (useCache)
                {
                    // Stores references to the freshly built lists under the shape Uid, and
                    // records the layer those entries belong to.
                    profileCache.Add(shape.Uid, new ProfileCacheEntry(profileLinks, profileNodes, drawOrder, shapeName));
                    cachedLayerName = shape.Layer.Name;
                }
                if (!formMain.ProfilePanel.Visible)
                {
                    formMain.ProfilePanel.ShowPanel();
                }
            }
        }
        catch (Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
        }
        finally
        {
            // Releases the triangulation layers when ComputeProfile failed or threw before
            // reaching the reset above.
            delaunayBuilder?.ResetLayers();
            formMain.Viewer.Unlock();
        }
    }

    private bool TryApplyCachedProfile(TGIS_Shape shape, ProfileProperties properties)
    {
        // Entries are keyed by Uid only, so they count only for the layer recorded in
        // cachedLayerName.
        if (cachedLayerName != shape?.Layer?.Name)
        {
            return false;
        }
        if (profileCache.TryGetValue(shape.Uid, out ProfileCacheEntry entry))
        {
            entry.ApplyProfile(properties);
            return true;
        }
        return false;
    }

    private bool ComputeProfile(TGIS_Shape shape)
    {
        var state = new ProfileBuildState { owner = this };
        if (!formMain.GetMeshSettings().TryGetJunctionLayer(out TGIS_LayerVector junctionLayer))
        {
            return false;
        }
        // Only single-part shapes are profiled; null or multipart shapes return false.
        if (shape != null && shape.GetNumParts() <= 1)
        {
            // Both result functions must be available; a missing one ends the build before any
            // view state changes.
            if (!formMain.GetMeshSettings().TryGetFunction(AppConstants.SaveMenuLabel, AppConstants.MessageTitleText, true, null, out FunctionType depthFunction))
            {
                return false;
            }
            if (!formMain.GetMeshSettings().TryGetFunction(AppConstants.SaveMenuLabel, AppConstants.ConnectionLabel, true, null, out FunctionType velocityFunction))
            {
                return false;
            }
            // Sentinel passed as the invert for the first node and for segments without a valid
            // sampled profile. It tells AddNodeData to use the looked-up elevation.
            state.noValue = -99999.0;
            var viewState = new ViewStateSnapshot();

            try
            {
                // Activates the junction and mesh layers for the duration; RestoreView in the
                // finally block restores the view on every exit path, including the early returns.
                viewState.ActivateLayers(junctionLayer, new string[1] { formMain.GetMeshSettings().MeshLayerName });
                List<TGIS_Point> vertices = AppHelpers.GetShapePoints(shape);
                // Holds per-segment lengths, not cumulative distances: index 0 is 0 and index i is
                // the gap from vertex i-1 to vertex i. For example, vertices at x=0, 4 and 10 give
                // 0, 4, 6 with totalLength 10.
                List<double> vertexDistances = new List<double>();
                double totalLength = 0.0;
                vertexDistances.Add(totalLength);
                for (int i = 1; i < vertices.Count; i++)
                {
                    TGIS_Point point = vertices[i];
                    double distance = TGIS_Utils.GisPoint2Point(vertices[i - 1], point);
                    totalLength += distance;
                    vertexDistances.Add(distance);
                }
                // Spacing never exceeds DefaultSpacing or the cell size; a line shorter than this
                // cannot hold one sample step.
                double maxSpacing = Math.Min(AppContext.MainForm.GetMeshSettings().GetCellSize(shape), DefaultSpacing);
                if (totalLength < maxSpacing)
                {
                    return false;
                }
                // Rounds to the nearest count of DefaultSpacing steps. A length of 57 gives 6
                // segments and keeps spacing 10. A length of 50 gives 5, which is under 10, so
                // spacing becomes 50/9 ≈ 5.56. A length of 6000 gives 600, over 400, so spacing is
                // 6000/399 ≈ 15.04 before the cap below lowers it.
                int segmentCount = (int)(totalLength / DefaultSpacing + 0.5);
                double offset = 0.0;
                double spacing = ((segmentCount > MaxSegments) ? (totalLength / 399.0) : ((segmentCount < MinSegments) ? (totalLength / 9.0) : DefaultSpacing));
                if (spacing > maxSpacing)
                {
                    spacing = maxSpacing;
                }
                // Only vertex gaps longer than 1.2 × spacing are subdivided; shorter gaps keep the
                // original vertex as the next sample.
                double splitThreshold = spacing * 1.2;
                List<TGIS_Point> samplePoints = new List<TGIS_Point>();
                List<double> segmentLengths = new List<double>();
                // segmentLengths stays one shorter than samplePoints, because every later sample
                // is added together with the length of the segment ending at it.
                samplePoints.Add(vertices[0]);
                TGIS_ShapeArc arc = new TGIS_ShapeArc();
                for (int j = 1; j < vertices.Count; j++)
                {
                    if (vertexDistances[j] > splitThreshold)
                    {
                        AppHelpers.SetShapeLine(arc, vertices[j - 1], vertices[j]);
                        // The gap is cut into equal steps near spacing. A gap of 25 with spacing
                        // 10 gives 3 pieces of about 8.33, with interior samples at about 8.33 and
                        // 16.67.
                        int pieces = (int)(vertexDistances[j] / spacing + 0.5);
                        double step = vertexDistances[j] / (double)pieces;
                        offset = step;
                        for (; offset < vertexDistances[j]; offset += step)
                        {
                            TGIS_Point item = arc.GetPointOnLine(offset, 0.0);
                            samplePoints.Add(item);
                            segmentLengths.Add(step);
                        }
                        // Remainder from the last interior sample to the vertex. In the 25-unit
                        // example this is 25 − 16.67 ≈ 8.33, and the vertex itself closes the gap.
                        offset = vertexDistances[j] - (offset - step);
                        if (offset > 0.0)
                        {
                            segmentLengths.Add(offset);
                            samplePoints.Add(vertices[j]);
                        }
                    }
                    else
                    {
                        segmentLengths.Add(vertexDistances[j]);
                        samplePoints.Add(vertices[j]);
                    }
                }
                if (samplePoints.Count < 2)
                {
                    return false;
                }
                // Returns null when no junction cell lies in the shape extent; that value is then
                // set as the boundary of both builders.
                TGIS_ShapePolygon searchArea = CreateSearchBuffer(junctionLayer, shape);
                // Stored in delaunayBuilder so that TryGetElevation and the segment sampling below
                // can query it.
                CreateDelaunayBuilder(junctionLayer, samplePoints, searchArea, shape);
                if (formMain.Viewer.Get(formMain.GetMeshSettings().ElevationLayerName) is TGIS_LayerPixel pixelLayer)
                {
                    elevationLayer = pixelLayer;
                }
                FunctionType depthResults = null;
                // A separate builder loaded with the same sample points takes over the
                // triangulation from delaunayBuilder, matches the points to it and interpolates
                // each result function at them.
                var sampler = new NodeDelaunayBuilder();
                sampler.BoundaryPolygon = searchArea;
                try
                {
                    sampler.LoadNodes(samplePoints);
                    sampler.CopyFrom(delaunayBuilder);
                    sampler.MatchNodes();
                    depthResults = sampler.Interpolate(null, depthFunction, ScopeKind.Option0, 0);
                    // The velocity result replaces the input function in the same variable.
                    velocityFunction = sampler.Interpolate(null, velocityFunction, ScopeKind.Option0, 0);
                }
                finally
                {
                    // Runs even if interpolation throws, releasing the sampler's layers and
                    // redrawing the viewer.
                    sampler.FlushLog();
                    sampler.ResetLayers();
                    formMain.RefreshViewer();
                }
                if (depthResults != null)
                {
                    // Each interpolated location must line up one-to-one with a sample point,
                    // since index k below reads locations and samples together.
                    if (depthResults.Locations.Count != samplePoints.Count)
                    {
                        return false;
                    }
                    if (velocityFunction != null)
                    {
                        if (velocityFunction.Locations.Count != samplePoints.Count)
                        {
                            return false;
                        }
                        profileNodes = new List<NodeElevationData>();
                        profileLinks = new List<ConduitLink>();
                        drawOrder = new List<int>();
                        // Sampling step for each segment's profile, derived from the whole shape
                        // length by ComputeSegmentLength.
                        double sampleSpacing = ComputeSegmentLength(shape.Length(), maxSpacing);
                        ProgressCounter progress = new ProgressCounter(Localizer2.GetLocalizedString("6638"), samplePoints.Count, true);
                        // The first node has no upstream segment, so it gets the sentinel and
                        // takes its invert from the elevation lookup.
                        AddNodeData(depthResults.Locations[0], velocityFunction.Locations[0], samplePoints[0], state.noValue, ref state);
                        for (int k = 1; k < samplePoints.Count; k++)
                        {
                            progress.Increment(k);
                            AppHelpers.SetShapeLine(arc, samplePoints[k - 1], samplePoints[k]);
                            // Each consecutive sample pair becomes one link named Conduit1,
                            // Conduit2 and so on, whose inlet and outlet are the IDs of the
                            // matching interpolated locations.
                            ShapeArcReader segment = new ShapeArcReader(arc);
                            segment.Name = "Conduit" + k;
                            segment.InletNode = depthResults.Locations[k - 1].ID;
                            segment.OutletNode = depthResults.Locations[k].ID;
                            // segmentLengths[k-1] is the length of the segment ending at sample k.
                            segment.Length = (float)segmentLengths[k - 1];
                            segment.TrySampleProfile(delaunayBuilder, arc, sampleSpacing, TryGetElevation);
                            if (elevationLayer != null)
                            {
                                segment.LoadGroundProfile(arc, elevationLayer, false);
                            }
                            drawOrder.Add(profileLinks.Count);
                            profileLinks.Add(segment);
                            // The downstream node's invert is the last Y of the segment's sampled
                            // profile when that profile is valid; otherwise the sentinel makes
                            // AddNodeData fall back to the elevation lookup.
                            AddNodeData(depthResults.Locations[k], velocityFunction.Locations[k], samplePoints[k], segment.SampledProfile.GetIsValid() ? segment.SampledProfile.GetLastY() : state.noValue, ref state);
                        }
                        progress.Finish();
                        return true;
                    }
                    return false;
                }
                return false;
            }
            catch (Exception ex)
            {
                AppHelpers.ShowErrorDialog(ex, null);
                return false;
            }
            finally
            {
                viewState.RestoreView();
            }
        }
        return false;
    }

    /// <summary>
    /// Picks a sampling step from a line length. It starts near length/1000, raised so that step ×
    /// 1000 ≥ length, clamps it between a floor of 0.1–0.3 and length/100, then caps it at
    /// maxSpacing. For length 5400: 5.4 rounds to 5, and 5000 &lt; 5400 gives 6. The floor is 0.3
    /// and the ceiling 54, so the result is 6 unless maxSpacing is smaller.
    /// </summary>
    internal static double ComputeSegmentLength(double length, double maxSpacing)
    {
        double minimum = length / 1000.0;
        // Math.Round rounds half to even by default; the check below raises any result that falls
        // short of length/1000 by one.
        double result = Math.Round(minimum);
        if (result * 1000.0 < length)
        {
            result += 1.0;
        }
        if (minimum < 0.1)
        {
            minimum = 0.1;
        }
        if (minimum > 0.3)
        {
            minimum = 0.3;
        }
        double maximum = length / 100.0;
        // For short lines length/100 can fall below the floor, and then the ceiling becomes twice
        // the floor. For length 5: the floor is 0.1, the ceiling 0.2, and the raised start of 1 is
        // clamped to 0.2.
        if (maximum < minimum)
        {
            maximum = minimum * 2.0;
        }
        if (result < minimum)
        {
            result = minimum;
        }
        if (result > maximum)
        {
            result = maximum;
        }
        if (result > maxSpacing)
        {
            result = maxSpacing;
        }
        return result;
    }

    /// <summary>
    /// Buffers the shape by twice the side length of the largest junction cell found in its extent;
    /// the result bounds both triangulations. A largest cell area of 100 gives side 10 and buffer
    /// 20. Returns null when no cell with positive area is found.
    /// </summary>
    private TGIS_ShapePolygon CreateSearchBuffer(TGIS_LayerVector layer, TGIS_Shape shape)
    {
        using (ShapeQuadTree quadTree = new ShapeQuadTree(layer, 0.0))
        {
            List<long> ids = quadTree.QueryIds(shape.Extent);
            double area;
            double largestArea = 0.0;
            using (List<long>.Enumerator enumerator = ids.GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    TGIS_Shape cell = layer.GetShape(enumerator.Current);
                    if (cell != null)
                    {
                        cell = cell.MakeEditable();
                        area = cell.Area();
                        if (area > largestArea)
                        {
                            largestArea = area;
                        }
                    }
                }
            }
            if (largestArea > 0.0)
            {
                double buffer = Math.Sqrt(largestArea) * 2.0;
                return AppHelpers.SharedTopology().MakeBuffer(shape, buffer) as TGIS_ShapePolygon;
            }
        }
        return null;
    }

    /// <summary>
    /// Triangulation values come first; the raster is tried only when the triangulation is absent
    /// or has no value at the point. On failure elevation is 0 and the result is false, so callers
    /// must check it.
    /// </summary>
    private bool TryGetElevation(TGIS_Point point, out double elevation)
    {
        if (delaunayBuilder != null && delaunayBuilder.TryGetNodeValue(point, out elevation))
        {
            return true;
        }
        if (elevationLayer != null && VectorLayerExtensions.TryGetPixelValue(elevationLayer, point, out elevation))
        {
            return true;
        }

        elevation = 0.0;
        return false;
    }

    /// <summary>
    /// Loads the sample points, then runs CreateDelaunay on the junction layer and shape; the
    /// result stays in delaunayBuilder until BuildProfile resets it.
    /// </summary>
    private void CreateDelaunayBuilder(TGIS_LayerVector layer, List<TGIS_Point> points, TGIS_ShapePolygon boundary, TGIS_Shape shape)
    {
        delaunayBuilder = new NodeDelaunayBuilder();
        delaunayBuilder.UseSourceIds = true;
        delaunayBuilder.BoundaryPolygon = boundary;

        delaunayBuilder.LoadNodes(points);
        delaunayBuilder.CreateDelaunay(layer, shape);
    }
    /// <summary>
    /// Treats a drawn line as a chain of existing junction nodes. Untagged nodes are allowed, the
    /// candidates are the nodes whose cells the line crosses, and the walk runs from the candidate
    /// nearest the first vertex to the one nearest the last vertex.
    /// </summary>
    internal void LinkShape(TGIS_Shape shape)
    {
        try
        {
            requireTaggedNodes = false;
            if (CollectNodes(shape))
            {
                TGIS_Point point = shape.GetPoint(0, 0);
                TNode startNode = FindNearestNode(point);
                point = shape.GetPoint(0, shape.GetNumPoints() - 1);
                TNode endNode = FindNearestNode(point);
                TraceLinks(startNode, endNode.ID, false);
                if (!formMain.ProfilePanel.Visible)
                {
                    formMain.ProfilePanel.ShowPanel();
                }
            }
        }
        catch (Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
        }
    }

    /// <summary>
    /// Linear scan over all remaining candidates by centroid distance; returns null on an empty
    /// dictionary, though CollectNodes has ensured at least two candidates before this is called.
    /// </summary>
    private TNode FindNearestNode(TGIS_Point target)
    {
        TNode result = null;
        double nearest = double.MaxValue;
        foreach (TNode value in candidateNodes.Values)
        {
            TryGetNodePoint(value.ID, out TGIS_Point point);
            double distance = TGIS_Utils.GisPoint2Point(point, target);
            if (distance < nearest)
            {
                nearest = distance;
                result = value;
            }
        }
        return result;
    }

    /// <summary>
    /// Connects two existing node IDs. Both must resolve to shapes tagged 2D; a straight connector
    /// between their centroids picks the junction cells it crosses, and TraceLinks walks from the
    /// start node to endId. Returns false at the first failing step, and always under the EPANET
    /// engine or when there is no project.
    /// </summary>
    internal bool TryConnectNodes(string startId, string endId, bool selectShapes)
    {
        requireTaggedNodes = true;
        if (!formMain.IsEpanetEngine() && formMain.GetProject() != null)
        {
            if (!TryGetStartNode(out TNode startNode, startId))
            {
                return false;
            }
            if (!TryGetNodePoint(startId, out TGIS_Point startPoint))
            {
                return false;
            }
            if (!TryGetNodePoint(endId, out TGIS_Point endPoint))
            {
                return false;
            }
            if (!CollectNodes(CreateConnector(startPoint, endPoint)))
            {
                return false;
            }
            return TraceLinks(startNode, endId, selectShapes);
        }
        return false;
    }

    private bool TryGetNodePoint(string nodeId, out TGIS_Point point)
    {
        point = default;
        TGIS_Shape shape = formMain.NodeIndex.FindShape(nodeId);
        if (shape == null)
        {
            return false;
        }
        if (requireTaggedNodes && AppHelpers.GetShapeFieldString(shape, "TAG") != "2D")
        {
            return false;
        }
        point = shape.Centroid();
        return true;
    }

    private TGIS_Shape CreateConnector(TGIS_Point start, TGIS_Point end)
    {
        // Both ends are shifted by 0.1 in X and Y, so the connector runs parallel to the
        // centroid-to-centroid line.
        start = new TGIS_Point(start.X + 0.1, start.Y + 0.1);
        end = new TGIS_Point(end.X + 0.1, end.Y + 0.1);
        TGIS_Shape shape = new TGIS_ShapeArc();
        // Extent updates are locked while the single part is rebuilt from the two points.
        shape.Lock(TGIS_Lock.Extent);
        shape.Reset();
        shape.AddPart();
        shape.AddPoint(start);
        shape.AddPoint(end);
        shape.Unlock();

        return shape;
    }

    /// <summary>
    /// Depth-first search through candidateNodes. It steps forward to any unvisited candidate
    /// neighbour until targetId is reached. When stuck, it pops the last link, moves back to that
    /// link's other end and tries one step from there. The loop ends on reaching the target or when
    /// the link stack empties; the path is then selected only if it has more than one link.
    /// </summary>
    private bool TraceLinks(TNode node, string targetId, bool selectShapes)
    {
        try
        {
            int index;
            string text = node.ID;
            // The start node is marked visited so the walk never returns to it.
            if (candidateNodes.ContainsKey(text))
            {
                candidateNodes.Remove(text);
            }
            while (true)
            {
                if (TryStepToNeighbor(ref node, out text))
                {
                    if (AppHelpers.EqualsIgnoreCaseTrimmed(text, targetId))
                    {
                        break;
                    }
                    continue;
                }
                // An empty stack means the search is exhausted; SelectPath then fails because it
                // needs more than one link.
                if (pathLinks.Count <= 0)
                {
                    break;
                }
                index = pathLinks.Count - 1;
                TLink link = pathLinks[index];
                text = (AppHelpers.EqualsIgnoreCaseTrimmed(link.Node1, node.ID) ? link.Node2 : link.Node1);
                node = formMain.GetProject().FindNodeById(text);
                pathLinks.RemoveAt(index);
                index = pathUids.Count - 1;
                // pathUids is popped with pathLinks to keep both stacks aligned.
                pathUids.RemoveAt(index);
                // Only a step that lands on the target ends the loop here; any other step is kept,
                // and the loop continues from the new node.
                if (TryStepToNeighbor(ref node, out text) && AppHelpers.EqualsIgnoreCaseTrimmed(text, targetId))
                {
                    break;
                }
            }
            if (SelectPath())
            {
                if (selectShapes && formMain.GetMeshSettings().TryGetJunctionLayer(out TGIS_LayerVector junctionLayer))
                {
                    // Selects the junction cells of the nodes each path step left from; the final
                    // target's cell is not among them.
                    VectorLayerExtensions.SetShapesSelected(junctionLayer, pathUids, true);
                }
                return true;
            }
        }
        catch (Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
        }

        return false;
    }

    /// <summary>
    /// A single-link path counts as no path; on success the plot and attributes are refreshed.
    /// </summary>
    private bool SelectPath()
    {
        if (pathLinks.Count > 1 && formMain.LinkSelector.SelectLinks(pathLinks))
        {
            formMain.HydraulicPanel.RefreshPlot();
            formMain.RefreshAttributesAsync();
            return true;
        }
        return false;
    }

    /// <summary>
    /// Takes the first link of node whose far end is still a candidate, pushes the link and the
    /// current node's Uid, and moves node to that neighbour, removing it from the candidates. On
    /// failure neighborId holds the far end of the last link checked, or null if the node has no
    /// links.
    /// </summary>
    private bool TryStepToNeighbor(ref TNode node, out string neighborId)
    {
        neighborId = null;
        TLink link;
        for (int i = 0; i < node.Links.Count; i++)
        {
            link = node.Links[i];
            // Links are treated as undirected: whichever end does not match the current node ID is
            // the neighbour.
            neighborId = (AppHelpers.EqualsIgnoreCaseTrimmed(link.Node1, node.ID) ? link.Node2 : link.Node1);
            if (candidateNodes.ContainsKey(neighborId))
            {
                pathLinks.Add(link);
                pathUids.Add(node.Uid);
                candidateNodes.TryGetValue(neighborId, out node);
                candidateNodes.Remove(neighborId);
                return true;
            }
        }
        return false;
    }

    private bool TryGetStartNode(out TNode node, string nodeId)
    {
        formMain.LinkSelector.ClearSelection();
        node = formMain.GetProject().FindNodeById(nodeId);
        if (node == null)
        {
            return false;
        }
        return true;
    }

    /// <summary>
    /// Once the junction layer is found, all path state is reset, so a failed collection still
    /// leaves empty collections; fewer than two candidates cannot form a path.
    /// </summary>
    private bool CollectNodes(TGIS_Shape shape)
    {
        if (!formMain.GetMeshSettings().TryGetJunctionLayer(out TGIS_LayerVector junctionLayer))
        {
            return false;
        }
        ResetCollections();
        CollectIntersectingNodes(junctionLayer, shape);
        if (candidateNodes.Count < 2)
        {
            return false;
        }
        return true;
    }

    /// <summary>
    /// Creates the collections on first use and clears them afterwards; both dictionaries compare
    /// node IDs ignoring case.
    /// </summary>
    private void ResetCollections()
    {
        if (candidateNodes == null)
        {
            candidateNodes = new Dictionary<string, TNode>(StringComparer.InvariantCultureIgnoreCase);
        }
        else
        {
            candidateNodes.Clear();
        }
        if (nodeDistances == null)
        {
            nodeDistances = new Dictionary<string, double>(StringComparer.InvariantCultureIgnoreCase);
        }
        else
        {
            nodeDistances.Clear();
        }
        if (pathLinks == null)
        {
            pathLinks = new List<TLink>();
        }
        else
        {
            pathLinks.Clear();
        }
        if (pathUids == null)
        {
            pathUids = new List<long>();
        }
        else
        {
            pathUids.Clear();
        }
    }

    /// <summary>
    /// Scans layer shapes within the line's extent, keeps those that actually intersect it, and
    /// maps each cell's JunName field to a project node. The cell Uid is written onto the node, so
    /// the path steps later select that cell.
    /// </summary>
    private void CollectIntersectingNodes(TGIS_LayerVector layer, TGIS_Shape shape)
    {
        for (TGIS_Shape cell = layer.FindFirst(shape.Extent); cell != null; cell = layer.FindNext())
        {
            cell = cell.MakeEditable();
            if (cell.Intersect(shape))
            {
                string nodeName = AppHelpers.GetShapeFieldString(cell, "JunName");
                TNode node = formMain.GetProject().FindNodeById(nodeName);
                if (node != null)
                {
                    node.Uid = cell.Uid;
                    candidateNodes.Add(nodeName, node);
                }
            }
        }
    }

    /// <summary>
    /// Taken from AppContext.MainForm when the instance is created.
    /// </summary>
    private FormMain formMain = AppContext.MainForm;

    /// <summary>
    /// Profiles keyed by shape Uid; they are valid only together with cachedLayerName.
    /// </summary>
    private Dictionary<long, ProfileCacheEntry> profileCache = new Dictionary<long, ProfileCacheEntry>();

    /// <summary>
    /// Builds the display record for one profile node. Both series are copied one slot to the right
    /// with their maximum at index 0, so n values become an array of n+1. Each time step is then
    /// clamped: a velocity under 0.001, including any negative one, sets the level to the invert. A
    /// moving step whose level is below the invert is raised to it and its velocity set to zero.
    /// Assumes the velocity series is at least as long as the level series.
    /// </summary>
    private void AddNodeData(TimeSeriesType levels, TimeSeriesType velocities, TGIS_Point point, double invert, ref ProfileBuildState state)
    {
        levels.UpdateMinMax();
        ShapeCoordinateBuffer data = new ShapeCoordinateBuffer();
        data.Name = levels.ID;
        data.WaterLevels = new float[levels.Value.Length + 1];
        Array.Copy(levels.Value, 0, data.WaterLevels, 1, levels.Value.Length);
        data.WaterLevels[0] = levels.MaxValue;
        data.HasResults = true;
        velocities.UpdateMinMax();
        data.Velocities = new float[velocities.Value.Length + 1];
        Array.Copy(velocities.Value, 0, data.Velocities, 1, velocities.Value.Length);
        data.Velocities[0] = velocities.MaxValue;
        // A passed invert that is not the sentinel and differs from the looked-up elevation wins;
        // otherwise the looked-up elevation is used. If the lookup fails, InvertElevation is not
        // set here.
        if (TryGetElevation(point, out double elevation))
        {
            if (invert != state.noValue && invert != elevation)
            {
                data.InvertElevation = (float)invert;
            }
            else
            {
                data.InvertElevation = (float)elevation;
            }
        }
        for (int i = 1; i < data.WaterLevels.Length; i++)
        {
            if (!(data.Velocities[i] < 0.001))
            {
                if (data.WaterLevels[i] < data.InvertElevation)
                {
                    data.WaterLevels[i] = data.InvertElevation;
                    data.Velocities[i] = 0f;
                }
            }
            else
            {
                data.WaterLevels[i] = data.InvertElevation;
            }
        }
        // Uses the maximum taken before clamping, so the display height is the higher of the raw
        // peak level and the invert.
        data.DisplayElevation = Math.Max(data.InvertElevation, levels.MaxValue);
        // The node's index within profileNodes goes into drawOrder just before the add, which
        // keeps it interleaved with the link indices.
        drawOrder.Add(profileNodes.Count);
        profileNodes.Add(data);
    }

    /// <summary>
    /// Carries the sentinel for an unknown invert, passed by reference through AddNodeData.
    /// </summary>
    private struct ProfileBuildState
    {
        public ConduitProfileBuilder owner;

        public double noValue;
    }
}
