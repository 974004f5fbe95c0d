/*
 * Removes mesh cells, links and junctions inside a boundary or across whole layers, builds cells
 * from a Voronoi layer, and then cleans up cell shapes. Polygon helpers drop small holes and snap
 * extra outer rings onto the first ring. ClearMeshInPolygon and ClearMeshLayers delete cells,
 * links and junctions in a fixed order, so the links that depend on removed nodes are found before
 * those nodes go. BuildVoronoiCells turns a point layer into cells. SplitMultipartCells breaks
 * cells with several parts into separate cells, each with its own junction, and passes its results
 * to MergeSmallCells, which uses TryMergeCell to fold small cells into their neighbours.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using PCSWMM;
using PCSWMM.Scripts;
using TatukGIS.NDK;

internal partial class MeshBuilder
{
    /// <summary>
    /// Drops parts whose PartStatus code is 1 and parts with code -1 whose area is below 0.1. The
    /// shape is changed only when the result has a larger area. Parts with code 0 are always kept.
    /// </summary>
    private void RemoveSmallHoles(TGIS_Shape shape)
    {
        TGIS_ShapePolygon polygon = shape as TGIS_ShapePolygon;
        if (polygon != null)
        {
            System.Collections.Generic.List<TGIS_Point>[] parts = AppHelpers.GetShapeParts(shape);
            // A single-part polygon has nothing to drop.
            if (parts.Length < 2)
            {
                return;
            }
            double originalArea = shape.Area();
            double minHoleArea = 0.1;
            // workPolygon is reused: it first measures each candidate part on its own, then
            // SetShapeParts overwrites it with the parts that are left.
            TGIS_ShapePolygon workPolygon = new TGIS_ShapePolygon();
            TGIS_Topology topology = new TGIS_Topology();
            int parentPart = 0;
            for (int i = 0; i < parts.Length; i++)
            {
                // parentPart is filled by reference but is not read afterwards; only the status
                // code picks the branch.
                int status = topology.PartStatus(polygon, i, ref parentPart);
                if (status != 0)
                {
                    if (status == 1)
                    {
                        // Clearing a part leaves an empty point list in its slot, so the array
                        // indexes still match the polygon's part numbers when the parts are
                        // written back.
                        parts[i].Clear();
                    }
                    else if (status == -1)
                    {
                        AppHelpers.SetShapePoints(workPolygon, parts[i].ToArray());
                        if (workPolygon.Area() < minHoleArea)
                        {
                            parts[i].Clear();
                        }
                    }
                }
            }
            AppHelpers.SetShapeParts(workPolygon, parts);
            // Removing a hole makes the area grow, so a larger area means something was dropped.
            // For example, an area of 100 with a 0.05 hole becomes 100.05, and that result is
            // copied back. If nothing was cleared the areas are equal and the shape is left alone.
            if (workPolygon.Area() > originalArea)
            {
                shape.CopyGeometry(workPolygon);
            }
        }
    }

    /// <summary>
    /// Snaps each later part with PartStatus code 0 onto the first such part. A part that snaps is
    /// emptied and the target ring is refreshed from context.Polygon. The merged geometry replaces
    /// the shape only when at least one part merged and the area did not shrink.
    /// </summary>
    private void MergeOuterParts(TGIS_Shape shape)
    {
        MeshBuilder.IndexedValue target = default(MeshBuilder.IndexedValue);
        if (shape is TGIS_ShapePolygon polygon)
        {
            // target.Value is set before any SnapPointsToVertices call, which receives target by
            // reference.
            target.Value = 0.001;
            MeshBuilder.PolygonMergeContext context = default(MeshBuilder.PolygonMergeContext);
            context.PointGroups = AppHelpers.GetShapeParts(shape);
            if (context.PointGroups.Length < 2)
            {
                return;
            }
            context.Polygon = new TGIS_ShapePolygon();
            context.Shape = new TGIS_ShapePolygon();
            double originalArea = shape.Area();
            TGIS_Topology topology = new TGIS_Topology();
            int parentPart = -1;
            target.Index = -1;
            bool merged = false;
            for (int i = 0; i < context.PointGroups.Length; i++)
            {
                if (topology.PartStatus(polygon, i, ref parentPart) != 0)
                {
                    continue;
                }
                // The first part with code 0 becomes the target, and its points seed
                // context.Polygon for the snapping that follows.
                if (target.Index < 0)
                {
                    target.Index = i;
                    AppHelpers.SetShapePoints(context.Polygon, context.PointGroups[target.Index].ToArray());
                }
                else if (SnapPointsToVertices(context.PointGroups[i], ref target, ref context))
                {
                    context.PointGroups[i].Clear();
                    merged = true;
                    // The target slot is reloaded from context.Polygon, so the next part snaps
                    // against the geometry that already includes earlier merges.
                    context.PointGroups[target.Index] = AppHelpers.GetShapePoints(context.Polygon);
                }
            }
            if (merged)
            {
                AppHelpers.SetShapeParts(context.Polygon, context.PointGroups);
                // Unlike RemoveSmallHoles, an equal area is accepted here, because merging
                // touching rings can leave the total unchanged.
                if (context.Polygon.Area() >= originalArea)
                {
                    shape.CopyGeometry(context.Polygon);
                }
            }
        }
    }

    /// <summary>
    /// Grows the polygon outward by 0.001, or by 0.00001 when fineBuffer is set. The buffer is
    /// returned only if it is a polygon with a larger area. Otherwise the original instance comes
    /// back, so callers always get a usable polygon.
    /// </summary>
    internal static TGIS_ShapePolygon BufferPolygon(TGIS_ShapePolygon polygon, bool fineBuffer)
    {
        double distance = 0.001;
        if (fineBuffer)
        {
            distance = 1E-05;
        }
        TGIS_ShapePolygon buffered = AppHelpers.SharedTopology().MakeBuffer(polygon, distance) as TGIS_ShapePolygon;
        if (buffered != null && buffered.Area() > polygon.Area())
        {
            polygon = buffered;
        }
        return polygon;
    }

    /// <summary>
    /// Deletes the mesh within a boundary in this order: cells, then conduits tagged 2D, 2D_OUT and
    /// 2D_In that touch a removed junction, then junctions. The progress bar has 8 steps.
    /// </summary>
    private void ClearMeshInPolygon(TGIS_ShapePolygon boundary, bool fineBuffer)
    {
        // The buffer makes the boundary slightly larger, so cells and links lying on its edge are
        // caught by the searches below.
        boundary = BufferPolygon(boundary, fineBuffer);
        string caption = Localizer2.GetLocalizedString("1887") + "...";
        formMain.SetProgressBar(caption, 8);
        string countFormat = Localizer2.GetLocalizedString("1888");
        py2DCreateMesh_0.Log(Localizer2.GetLocalizedString("1887") + ":");
        TGIS_LayerVector junctionLayer = py2DCreateMesh_0.lyrJunction;
        TGIS_LayerVector meshLayer = py2DCreateMesh_0.lyr2D;
        System.Collections.Generic.List<long> ids = FindShapesInPolygon(boundary, meshLayer, null);
        formMain.SetRange(1, 1);
        System.Collections.Generic.List<long> twoDNodeIds = new System.Collections.Generic.List<long>();
        System.Collections.Generic.Dictionary<string, int> removedJunctions = new System.Collections.Generic.Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
        // Maps junction names to layer uids once, so that each cell's JunName can be resolved
        // without searching the layer.
        System.Collections.Generic.Dictionary<string, long> junctionIds = VectorLayerExtensions.BuildShapeNameIndex(junctionLayer);
        for (int i = 0; i < ids.Count; i++)
        {
            string junctionName = AppHelpers.GetShapeFieldString(meshLayer.GetShape(ids[i]).MakeEditable(), "JunName");
            // A cell whose JunName has no junction is neither deleted nor recorded, so links
            // attached to it survive the filtering below.
            if (!junctionIds.TryGetValue(junctionName, out var junctionUid))
            {
                continue;
            }
            if (IsTwoDNode(junctionName))
            {
                twoDNodeIds.Add(junctionUid);
            }
            meshLayer.Delete(ids[i]);
            // Only the keys of removedJunctions are tested later. The value stored is the loop
            // index i.
            removedJunctions[junctionName] = i;
            if (py2DCreateMesh_0.SurroundingCells.ContainsKey(junctionName))
            {
                py2DCreateMesh_0.SurroundingCells.Remove(junctionName);
            }
        }
        py2DCreateMesh_0.RemoveJunctionLocationForOuterCells(removedJunctions);
        TGIS_LayerVector conduitLayer = py2DCreateMesh_0.lyrConduit;
        ids = FindIntersectingShapes(boundary, conduitLayer, "2D");
        // Narrows the intersecting links to those whose inlet or outlet is a removed junction. A
        // link that only crosses the boundary between cells that are kept is left in place.
        FilterLinksByNodes(ids, conduitLayer, removedJunctions);
        // The 2D links go through DeleteNodesAndLinks, while the 2D_OUT and 2D_In links below go
        // through DeleteLinks. All three groups are summed into linkCount for one log line.
        formMain.DeleteNodesAndLinks(conduitLayer, ids, null);
        int linkCount = ids.Count;
        ids = FindIntersectingShapes(boundary, conduitLayer, "2D_OUT");
        FilterLinksByNodes(ids, conduitLayer, removedJunctions);
        formMain.SetRange(2, 1);
        DeleteLinks(conduitLayer, ids);
        linkCount += ids.Count;
        ids = FindIntersectingShapes(boundary, conduitLayer, "2D_In");
        FilterLinksByNodes(ids, conduitLayer, removedJunctions);
        formMain.SetRange(3, 1);
        DeleteLinks(conduitLayer, ids);
        linkCount += ids.Count;
        py2DCreateMesh_0.Log(string.Format(countFormat, linkCount, AppConstants.ToolbarLabels()[5]));
        ids = FindShapesInPolygon(boundary, junctionLayer, "2D_In");
        formMain.SetRange(4, 1);
        formMain.DeleteNodesAndLinks(junctionLayer, ids, py2DCreateMesh_0.Links1D);
        int junctionCount = ids.Count;
        formMain.SetRange(5, 1);
        // ids is cleared only after its count has been added to junctionCount.
        ids.Clear();
        formMain.SetRange(6, 1);
        // Junctions whose cells were deleted and that the project marks as 2D nodes are removed
        // here, separately from the tag-based search above.
        formMain.DeleteNodesAndLinks(junctionLayer, twoDNodeIds, py2DCreateMesh_0.Links1D);
        junctionCount += twoDNodeIds.Count;
        py2DCreateMesh_0.Log(string.Format(countFormat, junctionCount, AppConstants.ToolbarLabels()[1]));
        formMain.SetRange(7, 1);
        py2DCreateMesh_0.Log(string.Format(countFormat, twoDNodeIds.Count, Localizer2.GetLocalizedString("790")));
        formMain.CloseBar();
    }

    /// <summary>
    /// Looks up the name in project node list 4. Returns false when no such node exists.
    /// </summary>
    private bool IsTwoDNode(string nodeName)
    {
        TNode node = formMain.GetProject().GetNodeInList(4, nodeName);
        return node != null && node.Is2DNode;
    }

    /// <summary>
    /// Keeps only the link ids whose InletNode or OutletNode is a key in removedNodes. For example,
    /// ids [a, b] where only b's outlet was removed become [b]. The loop runs backwards so RemoveAt
    /// does not shift entries that have not been visited yet.
    /// </summary>
    private void FilterLinksByNodes(System.Collections.Generic.List<long> linkIds, TGIS_LayerVector linkLayer, System.Collections.Generic.Dictionary<string, int> removedNodes)
    {
        if (linkIds.Count == 0)
        {
            return;
        }
        for (int i = linkIds.Count - 1; i >= 0; i--)
        {
            TGIS_Shape link = linkLayer.GetShape(linkIds[i]);
            link = link.MakeEditable();
            string nodeName = AppHelpers.GetShapeFieldString(link, "InletNode");
            if (!removedNodes.ContainsKey(nodeName))
            {
                nodeName = AppHelpers.GetShapeFieldString(link, "OutletNode");
                if (!removedNodes.ContainsKey(nodeName))
                {
                    linkIds.RemoveAt(i);
                }
            }
        }
    }

    /// <summary>
    /// Deletes each link shape, unregisters its name from shapeNameIndexes[5], and then removes all
    /// names from the project in one batch. list_1 is rebuilt to hold the non-empty outlet node
    /// names of these links.
    /// </summary>
    private void DeleteLinks(TGIS_LayerVector linkLayer, System.Collections.Generic.List<long> linkIds)
    {
        System.Collections.Generic.List<string> names = new System.Collections.Generic.List<string>();
        list_1.Clear();
        for (int i = 0; i < linkIds.Count; i++)
        {
            // Fields are read before Delete, because the shape cannot be queried once it is gone.
            TGIS_Shape link = linkLayer.GetShape(linkIds[i]).MakeEditable();
            string linkName = ShapeExtensions.GetName(link);
            string outletNode = AppHelpers.GetShapeFieldString(link, "OutletNode");
            if (!string.IsNullOrEmpty(outletNode))
            {
                list_1.Add(outletNode);
            }
            names.Add(linkName);
            linkLayer.Delete(linkIds[i]);
            formMain.shapeNameIndexes[5].Unregister(linkName);
        }
        // With no links, both project calls are skipped.
        if (names.Count > 0)
        {
            formMain.GetProject().DeleteObjects(8, names);
            formMain.GetProject().RemoveLinkNames(names);
        }
    }

    /// <summary>
    /// Empties meshLayer entirely. Unless keepNetwork is set, it also first deletes the tagged
    /// links, junctions and outfalls found through formMain's viewer. log may be null, and every
    /// log call checks for that. The links dictionary is passed only to the node deletions.
    /// </summary>
    internal void ClearMeshLayers(TGIS_LayerVector meshLayer, Action<string> log, bool keepNetwork, System.Collections.Generic.Dictionary<string, int> links, bool includeExtraLinks = false)
    {
        string caption = Localizer2.GetLocalizedString("1887") + "...";
        formMain.SetProgressBar(caption, 10);
        string countFormat = Localizer2.GetLocalizedString("1888");
        if (log != null)
        {
            log(Localizer2.GetLocalizedString("1887") + ":");
        }
        if (!keepNetwork)
        {
            TGIS_LayerVector conduitLayer = (TGIS_LayerVector)formMain.tgis_ViewerWnd_0.Get(AppConstants.ObjectTypeNames[5]);
            formMain.SetRange(1, 1);
            // Shapes are selected by their Tag field value, not by position, so the whole layer is
            // searched.
            System.Collections.Generic.List<long> ids = VectorLayerExtensions.GetShapeIdsByExpression(conduitLayer, "Tag='2D'");
            formMain.DeleteNodesAndLinks(conduitLayer, ids, null);
            int count = ids.Count;
            ids = VectorLayerExtensions.GetShapeIdsByExpression(conduitLayer, "Tag='2D_OUT'");
            formMain.DeleteNodesAndLinks(conduitLayer, ids, null);
            count += ids.Count;
            ids = VectorLayerExtensions.GetShapeIdsByExpression(conduitLayer, "Tag='2D_In'");
            formMain.SetRange(2, 1);
            formMain.DeleteNodesAndLinks(conduitLayer, ids, null);
            if (log != null)
            {
                // The first two link groups were added into count, so this line reports all three
                // tags together.
                log(string.Format(countFormat, ids.Count + count, AppConstants.ToolbarLabels()[5]));
            }
            // This extra link layer is searched only on request, and only for the tag 2D.
            if (includeExtraLinks)
            {
                TGIS_LayerVector extraLinkLayer = (TGIS_LayerVector)formMain.tgis_ViewerWnd_0.Get(AppConstants.ObjectTypeNames[7]);
                ids = VectorLayerExtensions.GetShapeIdsByExpression(extraLinkLayer, "Tag='2D'");
                formMain.DeleteNodesAndLinks(extraLinkLayer, ids, null);
                if (log != null)
                {
                    log(string.Format(countFormat, ids.Count, AppConstants.ToolbarLabels()[7]));
                }
                formMain.SetRange(3, 1);
                ids.Clear();
            }
            TGIS_LayerVector junctionLayer = (TGIS_LayerVector)formMain.tgis_ViewerWnd_0.Get(AppConstants.ObjectTypeNames[1]);
            ids = VectorLayerExtensions.GetShapeIdsByExpression(junctionLayer, "Tag='2D'");
            formMain.SetRange(4, 1);
            formMain.DeleteNodesAndLinks(junctionLayer, ids, links);
            // count is reset here, so the junction total is independent of the link total logged
            // above.
            count = ids.Count;
            ids = VectorLayerExtensions.GetShapeIdsByExpression(junctionLayer, "Tag='2D_In'");
            formMain.SetRange(5, 1);
            formMain.DeleteNodesAndLinks(junctionLayer, ids, links);
            if (log != null)
            {
                log(string.Format(countFormat, ids.Count + count, AppConstants.ToolbarLabels()[1]));
            }
            formMain.SetRange(6, 1);
            ids.Clear();
            TGIS_LayerVector outfallLayer = (TGIS_LayerVector)formMain.tgis_ViewerWnd_0.Get(AppConstants.ObjectTypeNames[2]);
            ids = VectorLayerExtensions.GetShapeIdsByExpression(outfallLayer, "Tag='2D_OUT'");
            formMain.SetRange(7, 1);
            formMain.DeleteNodesAndLinks(outfallLayer, ids, links);
            if (log != null)
            {
                log(string.Format(countFormat, ids.Count, AppConstants.ToolbarLabels()[2]));
            }
            formMain.SetRange(8, 1);
            ids.Clear();
        }
        // Cell deletion runs whether or not keepNetwork is set. The ids are collected first and
        // deleted afterwards, rather than deleted while the layer is being walked.
        System.Collections.Generic.List<long> cellIds = AppHelpers.GetAllShapeIds(meshLayer);
        formMain.SetRange(9, 1);
        for (int i = 0; i < cellIds.Count; i++)
        {
            meshLayer.Delete(cellIds[i]);
        }
        formMain.SetRange(10, 1);
        if (log != null)
        {
            log(string.Format(countFormat, cellIds.Count, Localizer2.GetLocalizedString("790")));
        }
        formMain.CloseBar();
    }

    /// <summary>
    /// Builds a temporary Voronoi layer from the points inside the boundary's extent and passes
    /// each resulting shape to ImportShapeAsCell, which shares one CellBuildState2. The input point
    /// layer is deleted from the viewer as part of this. The return value is the number of Voronoi
    /// shapes minus state.Count as left by ImportShapeAsCell.
    /// </summary>
    private int BuildVoronoiCells(TGIS_ShapePolygon boundary, TGIS_LayerVector pointLayer, System.Collections.Generic.Dictionary<long, int> cellIndex, bool unusedFlag, Func<TGIS_Shape, double, string> nameCell)
    {
        CellBuildState2 state = default(CellBuildState2);
        state.Polygon = boundary;
        state.Owner = this;
        state.NameFunc = nameCell;
        state.UidIndex = cellIndex;
        state.Topology = new TGIS_Topology();
        TGIS_LayerVector meshLayer = py2DCreateMesh_0.lyr2D;
        // IsForced is true only when the mesh layer uses a projected coordinate system.
        state.IsForced = meshLayer.CS is TGIS_CSProjectedCoordinateSystem;
        TGIS_Extent extent;
        // When the mesh CS matches the viewer CS the plain extent is used. Otherwise the projected
        // extent is used, so the import window lines up with the viewer.
        if (((object)py2DCreateMesh_0.CS).Equals(formMain.tgis_ViewerWnd_0.CS))
        {
            extent = state.Polygon.Extent;
        }
        else
        {
            extent = state.Polygon.ProjectedExtent;
        }
        state.Prefix = Localizer2.GetLocalizedString("1889");
        formMain.SetProgressBar(state.Prefix, 5);
        state.Layer = new TGIS_LayerVoronoi();
        state.Suffix = "tmp2";
        // Any layer already named tmp2 is removed first, so the new Voronoi layer can take that
        // name and be fetched back by it.
        formMain.RemoveLayerIfPresent(state.Suffix);
        state.Layer.Name = state.Suffix;
        state.Layer.CS = pointLayer.CS;
        state.Layer.TagInternal = 1;
        formMain.tgis_ViewerWnd_0.VisibleExtent = formMain.AddExtentMargin(extent);
        formMain.SetRange(1, 1);
        state.Layer.ImportLayer(pointLayer, extent, TGIS_ShapeType.Point, "", false);
        formMain.SetRange(2, 1);
        formMain.AddLayerWithRefresh(state.Layer, false);
        formMain.DeleteLayerByName(pointLayer.Name);
        formMain.SetRange(3, 1);
        // The layer is fetched again from the viewer after it has been added, and this instance is
        // the one read from below.
        state.Layer = (TGIS_LayerVector)formMain.tgis_ViewerWnd_0.Get(state.Suffix);
        System.Collections.Generic.List<long> ids = AppHelpers.GetAllShapeIds(state.Layer);
        int step = ids.Count;
        formMain.SetProgressBar(state.Prefix, step);
        // step is one hundredth of the shape count. With fewer than 100 shapes it is 0, so
        // progress > step holds after every shape. With 1,000 shapes it is 10, and the bar moves
        // every 11 shapes.
        step /= 100;
        // The CS warnings are skipped only when both the Voronoi layer and the boundary layer have
        // unknown coordinate systems. The warnings do not stop the build.
        if (!(state.Layer.CS is TGIS_CSUnknownCoordinateSystem) || !(((TGIS_Shape)state.Polygon).Layer.CS is TGIS_CSUnknownCoordinateSystem))
        {
            if (state.Layer.CS != py2DCreateMesh_0.CS)
            {
                FormMessage.ShowTextWithIcon("Potential Coordinate System (CS) problem:\r\n\r\nTemp polygon layer CS is " + state.Layer.CS?.ToString() + "\r\nbounding layer CS is " + py2DCreateMesh_0.CS?.ToString(), MessageBoxIcon.Asterisk);
            }
            if (meshLayer.CS != py2DCreateMesh_0.CS)
            {
                FormMessage.ShowTextWithIcon("Potential Coordinate System (CS) problem:\r\n\r\n2D layer CS is " + meshLayer.CS?.ToString() + "\r\nbounding layer CS is " + py2DCreateMesh_0.CS?.ToString(), MessageBoxIcon.Asterisk);
            }
        }
        int progress = 0;
        state.Count = 0;
        for (state.Position = 0; state.Position < ids.Count; state.Position++)
        {
            TGIS_Shape shape = state.Layer.GetShape(ids[state.Position]);
            shape = shape.MakeEditable();
            // state is passed by reference, so counters and fields updated by ImportShapeAsCell
            // carry over to the next shape and to the return value.
            ImportShapeAsCell(shape, ref state);
            progress++;
            if (progress > step)
            {
                progress = 0;
                formMain.SetRange(state.Position, 1);
            }
        }
        formMain.CloseBar();
        // Removes the temporary Voronoi layer once all shapes are imported, then updates the mesh
        // extent to cover the new cells.
        formMain.DeleteLayerByName(state.Layer.Name);
        meshLayer.RecalcExtent();
        GC.Collect();
        return ids.Count - state.Count;
    }

    /// <summary>
    /// For each new cell in cellIndex with more than one part inside the domain, each part becomes
    /// its own cell. The first part added keeps the junction, which moves to that part's centroid,
    /// and later parts get new junctions. The originals are deleted, and the collected results go
    /// to MergeSmallCells. Any exception is logged and the work already done stays in place.
    /// </summary>
    private void SplitMultipartCells(System.Collections.Generic.Dictionary<long, int> cellIndex, System.Collections.Generic.Dictionary<string, long> junctionIds, System.Collections.Generic.Dictionary<string, int> junctionIndex, string namePrefix, bool mergeSmallCells, TGIS_ShapePolygon boundary = null)
    {
        MeshBuilder.CellBuildState state = new MeshBuilder.CellBuildState();
        System.Collections.Generic.List<long> newCells = new System.Collections.Generic.List<long>();
        System.Collections.Generic.List<long> splitCells = new System.Collections.Generic.List<long>();
        TGIS_LayerVector meshLayer = py2DCreateMesh_0.lyr2D;
        TGIS_LayerVector junctionLayer = py2DCreateMesh_0.lyrJunction;
        state.IsMatch = false;
        state.Results = new System.Collections.Generic.List<MeshBuilder.CellInfo>();
        state.MinArea = GetCellAreaLimit(boundary);
        double areaLimit = 0.0;
        state.Record = null;
        // In a directional mesh, a positive threshold smaller than the default minimum replaces
        // it. For example, a threshold of 5 with a minimum of 20 makes both MinArea and areaLimit
        // 5. Otherwise areaLimit stays 0, and MergeSmallCells then applies no area cut-off.
        if (py2DCreateMesh_0.IsDirectionalMesh)
        {
            state.MaxArea = py2DCreateMesh_0.GetCellAreaThareshold();
            if (state.MaxArea > 0.0 && state.MaxArea < state.MinArea)
            {
                state.MinArea = state.MaxArea;
                areaLimit = state.MaxArea;
            }
        }
        try
        {
            foreach (long cellUid in cellIndex.Keys)
            {
                if (py2DCreateMesh_0.IsOldCell(cellUid))
                {
                    continue;
                }
                TGIS_Shape cell = meshLayer.GetShape(cellUid);
                if (cell == null || cell.IsDeleted)
                {
                    continue;
                }
                cell = cell.MakeEditable();
                string style = AppHelpers.GetShapeFieldString(cell, "Style");
                object resolution = cell.GetField("Resolution");
                state.GroupName = AppHelpers.GetShapeFieldString(cell, "JunName");
                double elevation = AppHelpers.ToDoubleOrZero(cell.GetField("Elevation"));
                // MaxArea is reset for every cell to one third of that cell's area, so any
                // directional value set above is overwritten once the loop starts.
                state.MaxArea = cell.Area();
                state.MaxArea /= 3.0;
                int partCount = cell.GetNumParts();
                // A cell named * while SelectedOnly is set is first clipped to ClipPolygon and
                // given a junction. Its name, elevation and part count are then read again from
                // the clipped geometry.
                if (state.GroupName == "*" && py2DCreateMesh_0.SelectedOnly)
                {
                    if (!ClipAndNameCell(cell, junctionIndex, junctionIds, namePrefix, state.Collect))
                    {
                        continue;
                    }
                    state.GroupName = AppHelpers.GetShapeFieldString(cell, "JunName");
                    elevation = AppHelpers.ToDoubleOrZero(cell.GetField("Elevation"));
                    partCount = cell.GetNumParts();
                }
                if (partCount <= 1)
                {
                    continue;
                }
                bool isAtObstruction = py2DCreateMesh_0.IsAtObstruction(cellUid);
                int outsideParts = 0;
                for (int i = 0; i < partCount; i++)
                {
                    if (ShapeExtensions.IsPartOutside(cell, i))
                    {
                        outsideParts++;
                    }
                }
                // If all parts but one lie outside, there is only one real piece and nothing to
                // split. For example, 3 parts with 2 outside leaves 1, so the cell is skipped.
                if (partCount - outsideParts == 1)
                {
                    continue;
                }
                string cellName = ShapeExtensions.GetName(cell);
                // A cell whose junction cannot be found is left unsplit and is not added to
                // splitCells, so it is kept.
                if (junctionIds.ContainsKey(state.GroupName))
                {
                    junctionIds.TryGetValue(state.GroupName, out var junctionUid);
                    TGIS_Shape foundShape = junctionLayer.GetShape(junctionUid);
                    if (foundShape == null)
                    {
                        continue;
                    }
                    TGIS_Shape junction = foundShape.MakeEditable();
                    bool isSpecial = py2DCreateMesh_0.IsSpecialCell(cellUid);
                    bool isFirst = true;
                    int added = 0;
                    for (int i = 0; i < partCount; i++)
                    {
                        TGIS_Shape part = new TGIS_ShapePolygon();
                        part.Reset();
                        part.Lock(TGIS_Lock.Extent);
                        part.AddPart();
                        int partSize = cell.GetPartSize(i);
                        for (int j = 0; j < partSize; j++)
                        {
                            TGIS_Point point = cell.GetPoint(i, j);
                            part.AddPoint(point);
                        }
                        part.Unlock();
                        if (isSpecial)
                        {
                            // Parts of special cells are clipped to ClipPolygon. A part that clips
                            // to nothing is dropped before any cell is created for it.
                            foundShape = ShapeExtensions.Intersect(AppHelpers.SharedTopology(), part, py2DCreateMesh_0.ClipPolygon, false);
                            if (foundShape == null)
                            {
                                continue;
                            }
                            part.CopyGeometry(foundShape);
                        }
                        TGIS_Shape newCell = py2DCreateMesh_0.AddCell();
                        if (newCell != null)
                        {
                            added++;
                            newCell.CopyGeometry(part);
                            state.Collect(newCell);
                            if (isAtObstruction)
                            {
                                py2DCreateMesh_0.AddCellAtObstruction(newCell.Uid);
                            }
                            // The suffix uses the original part number, so a dropped part leaves a
                            // gap. For example, Cell_1 and Cell_3.
                            newCell.SetField("Name", cellName + "_" + (i + 1));
                            TGIS_Point centroid = newCell.Centroid();
                            newCell.SetField("Style", style);
                            newCell.SetField("Resolution", resolution);
                            if (isFirst)
                            {
                                isFirst = false;
                                newCell.SetField("JunName", state.GroupName);
                                // Moves the existing junction onto this part's centroid, updates
                                // the project node's position, and sets InvertElev, Depth and
                                // RimElev. For example, an elevation of 10.1234 and double_1 of
                                // 1.5 give a RimElev of 11.623.
                                if (junction != null)
                                {
                                    junction.Reset();
                                    junction.Lock(TGIS_Lock.Extent);
                                    junction.AddPart();
                                    junction.AddPoint(centroid);
                                    junction.Unlock();
                                    formMain.GetProject().GetNodeInList(4, state.GroupName)?.SyncPositionFromShape(junction);
                                    if (py2DCreateMesh_0.UseDEMElevation)
                                    {
                                        elevation = SampleRasterOrDefault(py2DCreateMesh_0.lyrDEM, centroid, elevation);
                                    }
                                    junction.SetField("InvertElev", elevation);
                                    junction.SetField("Depth", double_1);
                                    double rimElevation = Math.Round(elevation + double_1, 3);
                                    junction.SetField("RimElev", rimElevation);
                                }
                                newCells.Add(newCell.Uid);
                            }
                            else if (!state.IsMatch)
                            {
                                string monitorPointName = CreateNamedJunction(junctionIndex, junctionIds, centroid, namePrefix, ref elevation);
                                newCell.SetField("JunName", monitorPointName);
                                newCells.Add(newCell.Uid);
                            }
                            newCell.SetField("Elevation", elevation);
                        }
                    }
                    // If only one part produced a cell and state.Record belongs to the same
                    // junction, that record is marked so that MergeSmallCells may delete the
                    // junction.
                    if (added == 1 && state.Record != null && state.Record.GroupName == state.GroupName)
                    {
                        state.Record.CanDeleteJunction = true;
                    }
                    splitCells.Add(cellUid);
                }
            }
            // The original cells are removed only after the foreach over cellIndex.Keys has
            // finished, because changing the dictionary during enumeration would throw.
            for (int i = 0; i < splitCells.Count; i++)
            {
                cellIndex.Remove(splitCells[i]);
                py2DCreateMesh_0.DeleteCell(splitCells[i]);
            }
            MergeSmallCells(state.Results, areaLimit, junctionIndex, junctionIds, newCells, namePrefix, mergeSmallCells);
            for (int i = 0; i < newCells.Count; i++)
            {
                // New cells are added to cellIndex with their position in newCells as the value.
                // Uids already present are skipped, which prevents a duplicate key error.
                if (!cellIndex.ContainsKey(newCells[i]))
                {
                    cellIndex.Add(newCells[i], i);
                }
            }
        }
        catch (Exception ex)
        {
            py2DCreateMesh_0.Log(AppHelpers.GetExceptionDetails(ex));
        }
    }

    /// <summary>
    /// Clips the cell to ClipPolygon in place. It returns false, leaving the caller to skip the
    /// cell, when nothing is left or the result has no parts. A single-part result is handed to
    /// collect. A junction is created at the centroid whatever the part count, and its name and the
    /// elevation that may have been changed are written back to the cell.
    /// </summary>
    private bool ClipAndNameCell(TGIS_Shape cell, System.Collections.Generic.Dictionary<string, int> junctionIndex, System.Collections.Generic.Dictionary<string, long> junctionIds, string namePrefix, Action<TGIS_Shape> collect)
    {
        TGIS_Shape clipped = ShapeExtensions.Intersect(AppHelpers.SharedTopology(), cell, py2DCreateMesh_0.ClipPolygon, false);
        if (clipped == null)
        {
            return false;
        }
        cell.CopyGeometry(clipped);
        int partCount = cell.GetNumParts();
        if (partCount == 0)
        {
            return false;
        }
        if (partCount == 1)
        {
            collect(cell);
        }
        TGIS_Point centroid = cell.Centroid();
        double elevation = AppHelpers.ToDoubleOrZero(cell.GetField("Elevation"));
        string monitorPointName = CreateNamedJunction(junctionIndex, junctionIds, centroid, namePrefix, ref elevation);
        cell.SetField("JunName", monitorPointName);
        cell.SetField("Elevation", elevation);
        return true;
    }

    /// <summary>
    /// Visits cells from smallest to largest area and tries to fold each one into its neighbours. A
    /// cell that merges drops out of newCells, and its junction may be removed. A cell that does
    /// not merge gets a new junction when createJunctions is set. A positive areaLimit skips cells
    /// larger than that limit.
    /// </summary>
    private void MergeSmallCells(System.Collections.Generic.List<MeshBuilder.CellInfo> cells, double areaLimit, System.Collections.Generic.Dictionary<string, int> junctionIndex, System.Collections.Generic.Dictionary<string, long> junctionIds, System.Collections.Generic.List<long> newCells, string namePrefix, bool merge, bool createJunctions = true)
    {
        if (cells.Count == 0)
        {
            return;
        }
        TGIS_LayerVector meshLayer = py2DCreateMesh_0.lyr2D;
        FormDebug debugForm = null;
        // Sorting first means the smallest cells are absorbed first, so larger neighbours grow
        // before the slightly bigger cells are tried.
        SortByArea(cells);
        int step = cells.Count;
        formMain.SetProgressBar(Localizer2.GetLocalizedString("6697"), step);
        step /= 100;
        int progress = 0;
        for (int i = 0; i < cells.Count; i++)
        {
            MeshBuilder.CellInfo info = cells[i];
            TGIS_Shape cell = meshLayer.GetShape(info.Uid);
            cell = cell.MakeEditable();
            string junctionName = AppHelpers.GetShapeFieldString(cell, "JunName");
            if (areaLimit > 0.0 && cell.Area() > areaLimit)
            {
                continue;
            }
            System.Collections.Generic.List<long> neighbours = FindAdjacentCells(meshLayer, cell, null);
            if (merge && TryMergeCell(null, cell, neighbours, debugForm))
            {
                if (!string.IsNullOrEmpty(junctionName))
                {
                    newCells.Remove(info.Uid);
                    // The junction is removed either when no new junctions are being created at
                    // all, or when SplitMultipartCells marked the entry with CanDeleteJunction.
                    if (!createJunctions || info.CanDeleteJunction)
                    {
                        RemoveJunctionByName(junctionName, junctionIds);
                    }
                }
            }
            else if (createJunctions)
            {
                double elevation = AppHelpers.ToDoubleOrZero(cell.GetField("Elevation"));
                TGIS_Point centroid = cell.Centroid();
                string newJunctionName = CreateNamedJunction(junctionIndex, junctionIds, centroid, namePrefix, ref elevation);
                cell.SetField("JunName", newJunctionName);
                newCells.Add(cell.Uid);
            }
            progress++;
            if (progress > step)
            {
                progress = 0;
                formMain.Step(i);
            }
        }
        formMain.CloseBar();
        debugForm?.Close();
    }

    /// <summary>
    /// Sorts by ascending Area in place with a pairwise swap sort. For example, areas [3, 1, 2]
    /// become [1, 3, 2] and then [1, 2, 3]. Equal areas may change their order.
    /// </summary>
    private void SortByArea(System.Collections.Generic.List<MeshBuilder.CellInfo> cells)
    {
        for (int i = 0; i < cells.Count - 1; i++)
        {
            for (int j = i + 1; j < cells.Count; j++)
            {
                if (cells[j].Area < cells[i].Area)
                {
                    MeshBuilder.CellInfo value = cells[i];
                    cells[i] = cells[j];
                    cells[j] = value;
                }
            }
        }
    }

    /// <summary>
    /// Tries to absorb the cell into its neighbours after narrowing the list. The merge method
    /// depends on how many neighbours are left: one, two, or more. The caller's neighbours list is
    /// changed in place. Exceptions are written to the console and the current result is returned.
    /// </summary>
    private bool TryMergeCell(TGIS_ShapeArc arc, TGIS_Shape cell, System.Collections.Generic.List<long> neighbours, FormDebug debugForm)
    {
        bool result = false;
        try
        {
            if (debugForm != null && debugForm.HasRows())
            {
                debugForm.ClearAll();
            }
            // A directional cell may only merge with neighbours inside the same bounding polygon.
            // A uid of 0 or less turns this filter off.
            if (py2DCreateMesh_0.IsDirectionalMeshCell(cell.Uid))
            {
                long boundingPolygonUid = py2DCreateMesh_0.GetDirectionalBoundingPolygonUid(cell.Uid);
                if (boundingPolygonUid > 0)
                {
                    for (int i = neighbours.Count - 1; i >= 0; i--)
                    {
                        if (py2DCreateMesh_0.GetDirectionalBoundingPolygonUid(neighbours[i]) != boundingPolygonUid)
                        {
                            neighbours.RemoveAt(i);
                        }
                    }
                }
            }
            // When only the selection is meshed, old cells are kept out of merges so they are not
            // altered.
            if (py2DCreateMesh_0.SelectedOnly)
            {
                for (int i = neighbours.Count - 1; i >= 0; i--)
                {
                    if (py2DCreateMesh_0.IsOldCell(neighbours[i]))
                    {
                        neighbours.RemoveAt(i);
                    }
                }
            }
            // With no neighbours left, an empty cell is deleted and reported as merged. This
            // return bypasses the area and count totals at the end.
            if (neighbours.Count == 0)
            {
                if (IsEmptyShape(cell))
                {
                    py2DCreateMesh_0.DeleteCell(cell.Uid);
                    return true;
                }
                return false;
            }
            if (debugForm != null)
            {
                debugForm.ShowJunction(cell, neighbours);
                debugForm.AddLine(arc);
                debugForm.Refresh();
                Application.DoEvents();
            }
            if (neighbours.Count == 1)
            {
                result = MergeCell(arc, cell, neighbours);
            }
            else if (neighbours.Count == 2)
            {
                result = ArcSplitCandidate.TryMergeCell(arc, py2DCreateMesh_0, cell, neighbours, debugForm);
            }
            else
            {
                ShapeSplitter splitter = new ShapeSplitter(cell, arc, neighbours, debugForm);
                splitter.Finish(py2DCreateMesh_0.DeleteCell);
                result = splitter.GetDone();
                if (!result && debugForm != null)
                {
                    debugForm.Refresh();
                }
            }
            if (debugForm != null)
            {
                debugForm.HighlightCell(1);
                debugForm.Refresh();
                Application.DoEvents();
            }
        }
        catch (Exception ex)
        {
            Console.Write(ex.ToString());
        }
        // double_5 adds the cell's area as read after the merge, and int_52 counts each successful
        // merge.
        if (result)
        {
            double_5 += cell.Area();
            int_52++;
        }
        return result;
    }
}
