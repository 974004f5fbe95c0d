/*
 * Splits 2D mesh cells along edge lines and along the outlines of bounding polygons, gives each
 * new piece its own junction, and then merges the small pieces back into neighbouring cells. It
 * also builds the conduit shapes between cells and gives each conduit the roughness and seepage of
 * the bounding polygon its end junctions lie in. Every method reads the mesh tool through
 * py2DCreateMesh_0, which GenerateMesh assigns before it builds anything. ProcessLayers turns each
 * edge line part and each polygon part into an arc and passes it to SplitArcCells. SplitArcCells
 * collects the pieces it creates and passes them to ProcessCellGroup for merging. The junctions
 * dictionary (name to uid) and the names dictionary are shared by these calls and updated in place
 * as cells are split and merged.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using PCSWMM.Scripts;
using TatukGIS.NDK;

/// <summary>
/// Represents a 2D mesh representation of the project subcatchment areas.
/// </summary>
partial class MeshBuilder {
    #region Methods
    /// <summary>
    /// Merges a cell into the first of its neighbouring cells when the merged shape is not split by the boundary line.
    /// </summary>
    /// <param name="boundaryArc">The boundary line.</param>
    /// <param name="cell">The cell to merge.</param>
    /// <param name="neighbourIds">The neighbouring cells; the first one receives the merged shape.</param>
    private bool MergeCell(TGIS_ShapeArc boundaryArc, TGIS_Shape cell, List<long> neighbourIds) {
        long uid;
        TGIS_Shape neighbour;
        uid = cell.Uid;
        // Only the first neighbour is used, so neighbourIds must hold at least one uid; with an
        // empty list the indexer throws.
        neighbour = this.py2DCreateMesh_0.lyr2D.GetShape(neighbourIds[0]);
        neighbour = neighbour.MakeEditable();
        // The merge is refused when ArcSplitCandidate.IsMuchSmaller rejects the pair, and at that
        // point no geometry has been changed yet.
        if (!ArcSplitCandidate.IsMuchSmaller(neighbour, cell)) {
            return false;
        }
        // From here on, cell refers to the union. The original uid was saved beforehand so the
        // source cell can still be deleted afterwards.
        cell = cell.Union(neighbour, true);
        if (object.Equals(cell, null)) {
            return false;
        }
        // The union is rejected if the boundary arc splits it, so a merge never joins pieces from
        // both sides of the line.
        if (!ArcSplitCandidate.IsNotSplitByArc(boundaryArc, cell)) {
            return false;
        }
        // The neighbour takes the merged geometry first, and only then is the source cell deleted
        // by its saved uid, so the area is never lost from the layer.
        neighbour.CopyGeometry(cell);
        this.py2DCreateMesh_0.DeleteCell(uid);
        return true;
    }
    ///<summary>
    /// Gets the cells around a cell that can be merged with it.
    /// </summary>
    /// <param name="cellLayer">Layer of all cells.</param>
    /// <param name="cell">The cell being examined.</param>
    /// <param name="groupCells">The cells of the current group, or null.</param>
    private List<long> FindAdjacentCells(TGIS_LayerVector cellLayer, TGIS_Shape cell, Dictionary<long, CellInfo> groupCells) {
        List<long> adjacent = new List<long>();
        long uid = cell.Uid;
        // Candidates come from a spatial search over the cell's extent, so only cells whose
        // extents overlap it are tested.
        TGIS_Shape item = cellLayer.FindFirst(cell.Extent);
        double area = cell.Area();
        //Loop through each cell.
        while (item != null) {
            //Skip the selected cell in the mesh
            if (item.Uid != uid) {
                // A group member is skipped when its recorded area plus this cell's area is still
                // below SmallCellArea. For example, with a limit of 100, a member of 30 and a cell
                // of 50 give 80, so the member is skipped. With no group (null), no cell is
                // skipped.
                if (groupCells != null
                    && groupCells.ContainsKey(item.Uid)
                    && groupCells[item.Uid].Area + area < this.py2DCreateMesh_0.SmallCellArea) {
                    // The search must advance before continue, or the loop would test the same
                    // shape forever.
                    item = cellLayer.FindNext();
                    continue;
                }
                item = item.MakeEditable();
                TGIS_Shape merged;
                double distance;
                // A cell counts as adjacent when TryMergeShapes succeeds. The merged shape and
                // distance it returns are discarded, because only the uid is kept.
                if (ShapeExtensions.TryMergeShapes(item, cell, out merged, out distance, false)) {
                    adjacent.Add(item.Uid);
                }
            }
            //Search through the next cell of the mesh
            item = cellLayer.FindNext();
        }
        // The list may be empty when no overlapping cell can be merged.
        return adjacent;
    }
    /// <summary>
    /// Splits the mesh cells along the edge lines and along the directional bounding polygons.
    /// </summary>
    /// <param name="junctions">The junction uids by junction name.</param>
    private void ProcessLayers(Dictionary<string, long> junctions) {
        List<long> edgeIds;
        List<long> boundIds;
        TGIS_Shape boundShape;
        TGIS_ShapeArc asArc;
        int part;
        int partCount;
        int i;
        int point;
        int partSize;
        FormDebug debugForm = null;
        ProgressCounter pgrBar = null;
        // Names already used by the project, gathered once and reused so that every split gets a
        // name that is not taken yet.
        Dictionary<string, int> names = this.CollectExistingNames();
        try {
            edgeIds = new List<long>();
            TGIS_LayerVector layer = null;
            // The edge layer is optional. If its name is empty, the layer is missing or its shape
            // type does not match, edgeIds stays empty and only the bounding polygons are
            // processed.
            if (!String.IsNullOrEmpty(this.EdgeLayerName)) {
                layer = (TGIS_LayerVector)this.mainForm.tgis_ViewerWnd_0.Get(this.EdgeLayerName);
            }
            if ((object)layer != null && layer.DefaultShapeType == (TGIS_ShapeType)MeshBuilder.ShapeTypeCode) {
                edgeIds = AppHelpers.GetAllShapeIds(layer);
            }
            boundIds = AppHelpers.GetAllShapeIds(this.py2DCreateMesh_0.lyrBounding);
            // The progress total covers both the edge lines and the bounding polygons.
            pgrBar = new ProgressCounter(String.Format(Localizer2.GetLocalizedString("3358"), Localizer2.GetLocalizedString("1857").ToLower()), boundIds.Count + edgeIds.Count, true);
            for (i = 0; i < edgeIds.Count; i++) {
                pgrBar.Increment(0);
                boundShape = layer.GetShape(edgeIds[i]);
                boundShape = boundShape.MakeEditable();
                // In SelectedOnly mode, the edge line is clipped first, and a line that clips to
                // nothing is skipped.
                if (this.py2DCreateMesh_0.SelectedOnly) {
                    boundShape = this.py2DCreateMesh_0.ClipEdgeLine(boundShape);
                    if (boundShape == null) {
                        continue;
                    }
                }
                partCount = boundShape.GetNumParts();
                // A multi-part line is split into one temporary arc per part. Parts with fewer
                // than two points are skipped because they form no line.
                if (partCount > 1) {
                    // A single arc object is reused for all parts and reset before each one.
                    asArc = new TGIS_ShapeArc();
                    for (part = 0; part < partCount; part++) {
                        partSize = boundShape.GetPartSize(part);
                        if (partSize > 1) {
                            asArc.Reset();
                            asArc.Lock(TGIS_Lock.Internal);
                            asArc.AddPart();
                            for (point = 0; point < partSize; point++) {
                                asArc.AddPoint(boundShape.GetPoint(part, point));
                            }
                            asArc.Unlock();
                            // Edge lines pass no boundary and keepInside false, so no piece is
                            // dropped for lying outside and no style is cleared.
                            this.SplitArcCells(asArc, junctions, names, debugForm, null, false);
                        }
                    }
                }
                else {
                    asArc = boundShape.AsArc();
                    this.SplitArcCells(asArc, junctions, names, debugForm, null, false);
                }
            }
            TGIS_LayerVector boundingLayer = this.py2DCreateMesh_0.lyrBounding;
            // The name of the flag field that marks which bounding polygons are processed comes
            // from SampleFields()[8].
            String name = SampleFields()[8].ShortName;
            i = boundingLayer.FindFieldInternal(name);
            // If the flag field does not exist yet, it is only added, and no bounding polygon is
            // split in this run.
            if (i < 0) {
                boundingLayer.AddField(name, TGIS_FieldType.String, MeshBuilder.BoundingFieldWidth, 0);
            }
            else {
                for (i = 0; i < boundIds.Count; i++) {
                    pgrBar.Increment(0);
                    boundShape = boundingLayer.GetShape(boundIds[i]);
                    boundShape = boundShape.MakeEditable();
                    // The uid of the polygon being processed is recorded on the tool before any
                    // splitting starts.
                    this.py2DCreateMesh_0.DirectionalBoundingPolygonUid = boundShape.Uid;
                    // Only polygons whose flag field reads "Yes", ignoring case and surrounding
                    // spaces, split the cells.
                    if (AppHelpers.EqualsIgnoreCaseTrimmed(AppHelpers.GetShapeFieldString(boundShape, name), "Yes")) {
                        if (this.py2DCreateMesh_0.SelectedOnly) {
                            // In SelectedOnly mode, a polygon that is not directional or not
                            // selected is handled as a line: its outline is clipped and split with
                            // the polygon as boundary. Other polygons are passed whole to
                            // ProcessPolygon.
                            if (!this.IsDirectionalBoundary(boundShape) || !this.py2DCreateMesh_0.SelectedBoundingPolygons.Contains(boundShape.Uid)) {
                                TGIS_Shape boundary = boundShape;
                                asArc = boundShape.AsArc();
                                boundShape = this.py2DCreateMesh_0.ClipEdgeLine(asArc);
                                TGIS_ShapeArc clippedArc = boundShape as TGIS_ShapeArc;
                                // When clipping yields no arc, nothing of this polygon lies in the
                                // selection and it is skipped.
                                if (clippedArc == null) {
                                    continue;
                                }
                                this.SplitArcCells(clippedArc, junctions, names, debugForm, boundary, false);
                                continue;
                            }
                        }
                        this.ProcessPolygon(boundShape, junctions, names, debugForm);
                    }
                }
            }
        } catch (Exception exception) {
            // Any exception stops the remaining layers and is logged. The progress bar is still
            // finished below.
            this.py2DCreateMesh_0.Log(AppHelpers.GetExceptionDetails(exception));
        }
        if (pgrBar != null) {
            pgrBar.Finish();
        }
    }
    /// <summary>
    /// Splits the mesh cells along each part of a bounding polygon.
    /// </summary>
    private void ProcessPolygon(TGIS_Shape polygon, Dictionary<string, long> junctions, Dictionary<string, int> names, FormDebug debugForm) {
        int partSize;
        TGIS_ShapeArc partArc;
        TGIS_ShapeArc asArc;
        int numParts = polygon.GetNumParts();
        // The check is by reference, not by shape equality. When the polygon is the clip polygon
        // itself, pieces falling outside it are discarded (keepInside).
        bool isClipPolygon = object.ReferenceEquals(polygon, this.py2DCreateMesh_0.ClipPolygon);
        // A single-part polygon is converted directly. Multi-part polygons are split part by part
        // below so each ring is handled as its own arc.
        if (numParts <= 1) {
            asArc = polygon.AsArc();
            this.SplitArcCells(asArc, junctions, names, debugForm, polygon, isClipPolygon);
            return;
        }
        partArc = new TGIS_ShapeArc();
        for (int part = 0; part < numParts; part++) {
            partSize = polygon.GetPartSize(part);
            // A part with fewer than two points cannot form an arc and is skipped.
            if (partSize <= 1) {
                continue;
            }
            // The same arc object is reset and refilled for each part.
            partArc.Reset();
            partArc.Lock(TGIS_Lock.Internal);
            partArc.AddPart();
            for (int i = 0; i < partSize; i++) {
                partArc.AddPoint(polygon.GetPoint(part, i));
            }
            partArc.Unlock();
            this.SplitArcCells(partArc, junctions, names, debugForm, polygon, isClipPolygon);
        }
    }
    /// <summary>
    /// Splits the cells crossed by a boundary line, gives each new cell its own junction and merges the small pieces afterwards.
    /// </summary>
    private void SplitArcCells(TGIS_ShapeArc boundaryArc, Dictionary<string, long> junctions, Dictionary<string, int> names, FormDebug debugForm, TGIS_Shape boundary = null, bool keepInside = false) {
        // The collector gathers the pieces produced here. Its MinArea comes from the boundary's
        // limit, and its MaxArea is reset for each cell below. Its Results are merged at the end.
        AreaRangeCollector collector = new AreaRangeCollector();
        int i;
        int j;
        List<long> longs;
        TGIS_Shape cell;
        TGIS_Shape junction;
        string junctionName;
        string newName;
        string style;
        object resolution;
        double invertElevation;
        double depth;
        double elevation;
        double rimElevation;
        TGIS_Point centroid;
        TGIS_LayerVector junctionLayer = this.py2DCreateMesh_0.lyrJunction;
        TGIS_LayerVector cellLayer = this.py2DCreateMesh_0.lyr2D;
        ArrayList pieces;
        TGIS_Topology topology = new TGIS_Topology();
        collector.Results = new List<CellInfo>();
        collector.MinArea = this.GetCellAreaLimit(boundary);
        TGIS_Shape original;
        TGIS_Extent cellExtent = boundaryArc.Extent;
        // All cell uids under the arc are gathered before any edit, so that cells added and
        // deleted below do not run through the live FindFirst/FindNext search.
        cell = cellLayer.FindFirst(boundaryArc.Extent);
        longs = new List<long>();
        while (cell != null) {
            longs.Add(cell.Uid);
            cell = cellLayer.FindNext();
        }
        for (i = 0; i < longs.Count; i++) {
            // Cells marked as old by the tool are never split.
            if (this.py2DCreateMesh_0.IsOldCell(longs[i])) {
                continue;
            }
            cell = cellLayer.GetShape(longs[i]);
            cell = cell.MakeEditable();
            cellExtent = cell.Extent;
            junctionName = AppHelpers.GetShapeFieldString(cell, MeshBuilder.JunctionNameField);
            // Cells whose junction name is not in junctions have no junction to split, so they are
            // left alone.
            if (!junctions.ContainsKey(junctionName)) {
                continue;
            }
            // For example, a cell of 300 gives a MaxArea of 100 for the collector.
            collector.MaxArea = cell.Area() / 3.0;
            // In SelectedOnly mode, a cell carrying the wildcard junction name is first passed to
            // ClipAndNameShape. When that returns false, the cell is skipped.
            if (this.py2DCreateMesh_0.SelectedOnly
                && junctionName == MeshBuilder.WildcardValue
                && !this.ClipAndNameShape(cell, names, junctions, this.py2DCreateMesh_0.JunctionNameRoot, new Action<TGIS_Shape>(collector.Collect))) {
                continue;
            }
            bool isSpecial = this.py2DCreateMesh_0.IsSpecialCell(cell.Uid);
            // Cells that the arc does not touch keep their geometry.
            if (!cell.Intersect(boundaryArc)) {
                continue;
            }
            try {
                // Empty pieces are removed, and with keepInside so are pieces outside the
                // boundary. The loop runs backwards so RemoveAt does not shift pieces not yet
                // visited.
                pieces = (ArrayList)topology.SplitByArc(cell, boundaryArc, true);
                if (pieces != null) {
                    for (j = pieces.Count - 1; j >= 0; j--) {
                        TGIS_Shape candidate = (TGIS_Shape)pieces[j];
                        if (this.IsEmptyShape(candidate)) {
                            pieces.RemoveAt(j);
                        }
                        else if (keepInside && !boundary.Contains(candidate)) {
                            pieces.RemoveAt(j);
                        }
                    }
                }
            }
            catch {
                // A failed split is treated the same as no split, and the cell stays unchanged.
                pieces = null;
            }
            if (pieces == null) {
                continue;
            }
            if (pieces.Count == 0) {
                continue;
            }
            // A single remaining piece replaces the cell's geometry, and the cell keeps its
            // junction and name.
            if (pieces.Count == 1) {
                TGIS_Shape piece = pieces[0] as TGIS_Shape;
                if (piece != null) {
                    // Special cells are cut to the clip polygon. When nothing remains, the cell,
                    // its junction, its dictionary entry and its project list entry are all
                    // removed.
                    if (isSpecial) {
                        piece = ShapeExtensions.Intersect(AppHelpers.SharedTopology(), piece, this.py2DCreateMesh_0.ClipPolygon, false);
                        if (piece == null) {
                            long junctionUid;
                            if (junctions.TryGetValue(junctionName, out junctionUid)) {
                                junctions.Remove(junctionName);
                                this.py2DCreateMesh_0.DeleteJunction(junctionUid);
                            }
                            this.RemoveNodeEntry(junctionName);
                            this.py2DCreateMesh_0.DeleteCell(cell.Uid);
                            continue;
                        }
                    }
                    cell.CopyGeometry(piece);
                    // With keepInside, the reshaped cell also joins the group that is merged
                    // later.
                    if (keepInside) {
                        collector.Collect(cell);
                    }
                }
            }
            else if (pieces.Count > 1) {
                style = AppHelpers.GetShapeFieldString(cell, MeshBuilder.StyleField);
                resolution = cell.GetField(MeshBuilder.ResolutionField);
                long parentUid;
                // The name is known to be in junctions from the check above, so parentUid points
                // at the parent junction.
                junctions.TryGetValue(junctionName, out parentUid);
                junction = junctionLayer.GetShape(parentUid);
                // When the parent junction shape cannot be found, the cell is left unsplit.
                if (junction != null) {
                    invertElevation = AppHelpers.ToDoubleOrZero(junction.GetField("InvertElev"));
                    depth = AppHelpers.ToDoubleOrZero(junction.GetField(MeshBuilder.DepthField));
                    // The original cell is kept so its fields can be copied to every piece and it
                    // can be deleted once all pieces exist.
                    original = cell;
                    for (j = 0; j < pieces.Count; j++) {
                        TGIS_Shape piece = (TGIS_Shape)pieces[j];
                        if (isSpecial) {
                            piece = ShapeExtensions.Intersect(AppHelpers.SharedTopology(), piece, this.py2DCreateMesh_0.ClipPolygon, false);
                            if (piece == null) {
                                continue;
                            }
                        }
                        if (this.IsEmptyShape(piece)) {
                            continue;
                        }
                        centroid = piece.Centroid();
                        TGIS_Extent pieceExtent = piece.Extent;
                        // Pieces whose extent does not touch the original cell's extent are
                        // dropped.
                        if (!TGIS_Utils.GisIsCommonExtent(pieceExtent, cellExtent)) {
                            continue;
                        }
                        // A piece wider or taller than the cell it came from is passed to
                        // FixShape. Any error is printed to the console, and the piece is then
                        // used as it is.
                        if (pieceExtent.XMax - pieceExtent.XMin > cellExtent.XMax - cellExtent.XMin || pieceExtent.YMax - pieceExtent.YMin > cellExtent.YMax - cellExtent.YMin) {
                            try {
                                if (debugForm != null) {
                                    debugForm.AddColoredShape(piece, System.Drawing.Color.Red);
                                }
                                piece = topology.FixShape(piece, true);
                                if (debugForm != null) {
                                    debugForm.AddColoredShape(piece, System.Drawing.Color.Blue);
                                }
                            }
                            catch (Exception exc) { System.Console.Write(exc.ToString()); }
                        }
                        // AddCell puts the piece in the cell layer, and the returned shape is the
                        // one that gets fields and names.
                        piece = this.py2DCreateMesh_0.AddCell(piece);
                        piece = piece.MakeEditable();
                        collector.Collect(piece);
                        // Names are numbered from the piece index. For example, parent J1 with
                        // piece 0 gives J1_1, or J1_2 when J1_1 is already used.
                        newName = this.MakeUniqueName(names, junctionName, j + 1);
                        if (this.py2DCreateMesh_0.UseDEMElevation) {
                            // The DEM is sampled at the piece centroid, and the parent's invert
                            // elevation is the fallback value.
                            elevation = this.SampleRasterOrDefault(this.py2DCreateMesh_0.lyrDEM, centroid, invertElevation);
                        }
                        else {
                            elevation = invertElevation;
                        }
                        // All fields are copied from the original cell first, then name, junction
                        // and elevation are overwritten. The cell name is "S" followed by the
                        // junction name.
                        piece.CopyFields(original);
                        piece.SetField("Name", String.Concat("S", newName));
                        piece.SetField(MeshBuilder.JunctionNameField, newName);
                        piece.SetField(MeshBuilder.ElevationField, elevation);
                        // Pieces not contained in the boundary get an empty style and a resolution
                        // of 0. All others keep the parent's values.
                        if (boundary != null && !boundary.Contains(piece)) {
                            piece.SetField(MeshBuilder.StyleField, string.Empty);
                            piece.SetField(MeshBuilder.ResolutionField, 0);
                        }
                        else {
                            piece.SetField(MeshBuilder.StyleField, style);
                            piece.SetField(MeshBuilder.ResolutionField, resolution);
                        }
                        TGIS_Shape node = this.CreateNodeShape(junctionLayer, centroid, newName, 4, FieldCatalog.GetJunctionFields());
                        node.SetField("InvertElev", elevation);
                        node.SetField(MeshBuilder.DepthField, depth);
                        // Rim elevation is the invert plus the depth, rounded to 3 decimals. For
                        // example, 101.2346 plus 1.5 gives 102.735.
                        rimElevation = Math.Round(elevation + depth, 3);
                        node.SetField("RimElev", rimElevation);
                        node.SetField("TAG", MeshBuilder.Tag2D);
                        // A name that is already present is only printed, and the existing uid is
                        // kept.
                        if (!junctions.ContainsKey(newName)) {
                            junctions.Add(newName, node.Uid);
                        }
                        else {
                            System.Console.WriteLine(newName);
                        }
                        names[newName] = 1;
                        this.py2DCreateMesh_0.AddNodeAdded(1);
                    }
                    // Once all pieces exist, the parent junction leaves the dictionary, the layer
                    // and the project list, and the original cell is deleted.
                    junctions.Remove(junctionName);
                    this.py2DCreateMesh_0.DeleteJunction(junction.Uid);
                    this.RemoveNodeEntry(junctionName);
                    this.py2DCreateMesh_0.DeleteCell(original.Uid);
                }
            }
        }
        // The collected pieces are sorted by area before merging, so the merge order follows their
        // size.
        this.SortCellsByArea(collector.Results);
        this.ProcessCellGroup(collector.Results, boundaryArc, cellLayer, debugForm, junctions, boundary);
    }
    /// <summary>
    /// Generates a junction name that is not used yet by appending an increasing number to the base name.
    /// </summary>
    /// <param name="names">The names already in use; the new name is added to it.</param>
    /// <param name="baseName">The name the new name is built from.</param>
    /// <param name="start">The first number to try.</param>
    /// <returns></returns>
    private string MakeUniqueName(Dictionary<string, int> names, string baseName, int start) {
        // For example, base J5 with start 2, when J5_2 and J5_3 are taken, gives J5_4.
        String item = baseName + "_" + start;
        while (names.ContainsKey(item)) {
            start += 1;
            item = baseName + "_" + start;
        }
        // The new name is recorded at once so a later call cannot hand out the same name.
        names.Add(item, 1);
        return item;
    }
    /// <summary>
    /// Merges the small cells created along a boundary line with their neighbouring cells.
    /// </summary>
    private void ProcessCellGroup(List<CellInfo> cells, TGIS_ShapeArc boundaryArc, TGIS_LayerVector cellLayer, FormDebug debugForm, Dictionary<string, long> junctions, TGIS_Shape boundary = null) {
        int i;
        TGIS_Shape cell;
        string junctionName;
        List<long> longs;
        Dictionary<long, int> merged;
        double averageArea;
        // Without collected cells there is nothing to merge.
        if (cells == null || cells.Count == 0) {
            return;
        }
        averageArea = 0;
        merged = new Dictionary<long, int>();
        // ToDictionary throws if two results share a uid, so each collected cell must appear once.
        var cellsByUid = cells.ToDictionary((var) => var.Uid, (var) => (var));
        for (i = 0; i < cells.Count; i++) {
            cell = cellLayer.GetShape(cells[i].Uid);
            cell = cell.MakeEditable();
            // Elongated cells have small rings removed, using the shared topology tolerance,
            // before their area is measured.
            if (ShapeExtensions.IsElongated(cell)) {
                ShapeExtensions.RemoveSmallRings(cell, 0, AppHelpers.SharedTopology().Tolerance);
            }
            // The average includes every cell of the group, including cells merged later in this
            // pass.
            averageArea += cell.Area();
            junctionName = AppHelpers.GetShapeFieldString(cell, MeshBuilder.JunctionNameField);
            // The neighbours found here are narrowed to those on the same side of the boundary
            // before a merge is tried.
            longs = this.FindAdjacentCells(cellLayer, cell, cellsByUid);
            //Keep only the neighbours on the same side of the boundary as the cell.
            this.FilterByIntersection(boundary, longs, cellLayer, cell);
            // A merged cell is recorded so the second pass skips it, and its junction is deleted.
            if (this.TryMergeCell(boundaryArc, cell, longs, debugForm)) {
                merged.Add(cells[i].Uid, i);
                this.RemoveJunctionByName(junctionName, junctions);
            }
        }
        // The threshold is a third of the mean area. For example, areas of 90, 60 and 30 give a
        // mean of 60 and a threshold of 20, so none of them qualifies.
        averageArea = averageArea / cells.Count;
        averageArea = averageArea / 3;
        //Cells smaller than a third of the average area are merged with the other cells of the group.
        for (i = 0; i < cells.Count; i++) {
            // The second pass takes only unmerged cells below the threshold. It tries to merge
            // them only with other unmerged cells of the same group.
            if (!merged.ContainsKey(cells[i].Uid)) {
                cell = cellLayer.GetShape(cells[i].Uid);
                cell = cell.MakeEditable();
                if (cell.Area() < averageArea) {
                    junctionName = AppHelpers.GetShapeFieldString(cell, MeshBuilder.JunctionNameField);
                    longs = this.FindNeighbourCells(cellLayer, cell, cells, merged);
                    if (longs.Count > 0) {
                        if (this.TryMergeCell(boundaryArc, cell, longs, debugForm)) {
                            merged.Add(cells[i].Uid, i);
                            this.RemoveJunctionByName(junctionName, junctions);
                        }
                    }
                }
            }
        }
    }
    /// <summary>
    /// Removes the neighbours that do not lie on the same side of the boundary as the examined cell.
    /// </summary>
    /// <param name="boundary">The bounding polygon, or null.</param>
    /// <param name="neighbourIds">The neighbouring cells.</param>
    /// <param name="cellLayer"></param>
    /// <param name="cell">The examined cell.</param>
    private void FilterByIntersection(TGIS_Shape boundary, List<long> neighbourIds, TGIS_LayerVector cellLayer, TGIS_Shape cell) {
        // Without a boundary, every neighbour is kept.
        if (object.Equals(boundary, null)) {
            return;
        }
        TGIS_Shape shape = boundary.Intersection(cell);
        bool flag;
        // The examined cell counts as inside when its overlap with the boundary exceeds 0.0001.
        // Neighbours need an overlap of more than 0.1.
        bool cellInside = (object)shape != null && shape.Area() > 0.0001;
        // The loop runs backwards so RemoveAt does not skip entries.
        for (int i = neighbourIds.Count - 1; i >= 0; i--) {
            shape = cellLayer.GetShape(neighbourIds[i]);
            // From here the cell parameter refers to the neighbour, which is why cellInside was
            // computed before the loop.
            cell = shape.MakeEditable();
            shape = boundary.Intersection(cell);
            flag = (object)shape != null && shape.Area() > 0.1;
            // A neighbour is kept only when it is on the same side as the examined cell: both
            // inside or both outside.
            if (cellInside) {
                if (!flag) {
                    neighbourIds.RemoveAt(i);
                }
            }
            else if (flag) {
                neighbourIds.RemoveAt(i);
            }
        }
    }
    /// <summary>
    /// Finds the cells of the group that have not been merged yet and can be merged with the examined cell.
    /// </summary>
    /// <param name="cellLayer"></param>
    /// <param name="cell">The examined cell.</param>
    /// <param name="cells">The cells of the group.</param>
    /// <param name="merged">The cells of the group that have already been merged.</param>
    /// <returns></returns>
    private List<long> FindNeighbourCells(TGIS_LayerVector cellLayer, TGIS_Shape cell, List<CellInfo> cells, Dictionary<long, int> merged) {
        List<long> longs = new List<long>();
        long uid = cell.Uid;
        for (int i = 0; i < cells.Count; i++) {
            // Only group cells are searched, leaving out the examined cell itself and any cell
            // already merged.
            if (cells[i].Uid != uid && !merged.ContainsKey(cells[i].Uid)) {
                TGIS_Shape shape = cellLayer.GetShape(cells[i].Uid);
                shape = shape.MakeEditable();
                TGIS_Shape mergedShape;
                double distance;
                // As in FindAdjacentCells, a successful trial merge marks a neighbour, and the
                // merged result is discarded.
                if (ShapeExtensions.TryMergeShapes(shape, cell, out mergedShape, out distance, false)) {
                    longs.Add(shape.Uid);
                }
            }
        }
        return longs;
    }
    /// <summary>
    /// Deletes the junction of a merged cell.
    /// </summary>
    /// <param name="junctionName">The name of the junction.</param>
    /// <param name="junctions">The junction uids by junction name.</param>
    private void RemoveJunctionByName(string junctionName, Dictionary<string, long> junctions) {
        // The junction shape and its project list entry are removed, while the name stays in the
        // junctions dictionary.
        if (junctions.ContainsKey(junctionName)) {
            long uid;
            junctions.TryGetValue(junctionName, out uid);
            this.py2DCreateMesh_0.DeleteJunction(uid);
            this.RemoveNodeEntry(junctionName);
        }
    }
    /// <summary>
    /// Removes a junction from the project lists.
    /// </summary>
    /// <param name="junctionName"></param>
    private void RemoveNodeEntry(string junctionName) {
        // The entry in project list 4 is removed only when present, and the name is then
        // unregistered from name index 1.
        if (this.mainForm.GetProject().Lists[4].ContainsKey(junctionName)) {
            this.mainForm.GetProject().Lists[4].Remove(junctionName);
        }
        this.mainForm.shapeNameIndexes[1].Unregister(junctionName);
    }
    /// <summary>
    /// Places the 2D conduit in the layer and gives it field values for the modified cells.
    /// </summary>
    private bool BuildConduitShapes() {
        TGIS_LayerVector layer;
        TGIS_Shape shape;
        ConduitLink conduit;
        int progressMax, increment;
        List<ConduitLink> conduits = py2DCreateMesh_0.Conduits;
        try {
            layer = py2DCreateMesh_0.lyrConduit;
            // Roughness and seepage are assigned before any shape is created, so SetConduitFields
            // can write them.
            this.AssignConduitElevations(conduits);
            progressMax = conduits.Count;
            mainForm.SetProgressBar(Localizer2.GetLocalizedString("1892"), progressMax);
            // The step size is one hundredth of the count. For example, 250 conduits give 2, and
            // the bar moves every third conduit. Below 100 conduits the step is 0, so the bar
            // moves on every conduit.
            progressMax = progressMax / 100;
            increment = 0;
            for (int i = 0; i < conduits.Count; i++) {
                conduit = conduits[i];
                // The conduit is oriented before its shape is created, so the line runs from the
                // final inlet to the final outlet.
                this.OrientConduit(conduit, i);
                shape = this.CreateLinkShape(layer, conduit.StartPoint, conduit.EndPoint, conduit.ConduitId);
                this.SetConduitFields(shape, conduit);
                // The extent, start and end indexes and the new shape are stored back on the
                // conduit.
                conduits[i].Extent = shape.Extent;
                conduits[i].StartIndex = 2;
                conduits[i].EndIndex = 2;
                conduits[i].Shape = shape;
                increment++;
                //If the increment is greater than the progress bar increment, then move the progress bar.
                if (increment > progressMax) {
                    increment = 0;
                    mainForm.SetRange(i, 1);
                }
            }
            mainForm.CloseBar();
            this.ApplyTwoDLayerStyles();
            mainForm.RefreshAllLayerStates();
            return true;
        }
        catch (Exception ex) {
            py2DCreateMesh_0.Log(AppHelpers.GetExceptionDetails(ex));
        }
        return false;
    }
    /// <summary>
    /// Writes the attributes of a 2D conduit to its shape.
    /// </summary>
    /// <param name="shape"></param>
    /// <param name="conduit"></param>
    private void SetConduitFields(TGIS_Shape shape, ConduitLink conduit) {
        // Each field takes the ConduitLink member named beside it. For example, Length is taken
        // from Depth and Roughness from MaxValue.
        shape.SetField("InletNode", conduit.StartNode);
        shape.SetField("OutletNode", conduit.EndNode);
        shape.SetField("Length", conduit.Depth);
        shape.SetField("Geom1", conduit.Roughness);
        shape.SetField("Geom2", conduit.Span);
        shape.SetField("XSection", "RECT_OPEN");
        shape.SetField("Roughness", conduit.MaxValue);
        // Seepage is written only when it is positive.
        if (conduit.Flow > 0) {
            shape.SetField("Seepage", conduit.Flow);
        }
        // The cross-section type and Geom3 are fixed values for every 2D conduit.
        shape.SetField("Geom3", "2");
        shape.SetField("TAG", Tag2D);
    }
    /// <summary>
    /// Swaps the inlet with the outlet when the conduit points the wrong way.
    /// </summary>
    /// <param name="conduit"></param>
    /// <param name="index"></param>
    private void OrientConduit(ConduitLink conduit, int index) {
        bool flag = false;
        // The conduit is reversed when Offset is below MinimumLength. On a tie, only even indexes
        // are reversed, so tied conduits alternate: index 0 is swapped and index 1 is not.
        if (conduit.Offset < conduit.MinimumLength) {
            flag = true;
        }
        else if (conduit.Offset == conduit.MinimumLength && index % 2 == 0) {
            flag = true;
        }
        if (flag) {
            // Names and points are swapped together so the fields and the shape geometry agree.
            String inletNode = conduit.StartNode;
            conduit.StartNode = conduit.EndNode;
            conduit.EndNode = inletNode;
            TGIS_Point inletPoint = conduit.StartPoint;
            conduit.StartPoint = conduit.EndPoint;
            conduit.EndPoint = inletPoint;
        }
    }
    /// <summary>
    /// Gives the conduits the roughness and seepage of the bounding polygons their end junctions lie in.
    /// </summary>
    private void AssignConduitElevations(List<ConduitLink> conduits) {
        TGIS_LayerVector junctionLayer;
        double roughness;
        double seepage;
        int progressMax, increment, i, j;
        TGIS_Shape item;
        List<long> longs;
        String nodeName;
        Dictionary<String, NamedPoint> points;
        List<MultiRingShape> bnds;
        MultiRingShape bnd;
        NamedPoint point, outletPoint, inletPoint;
        TGIS_LayerVector layer;
        // Without a bounding layer, the conduits keep their values.
        if (!this.TryGetBoundingLayer(out layer)) {
            return;
        }
        bnds = new List<MultiRingShape>();
        longs = AppHelpers.GetAllShapeIds(layer);
        for (i = 0; i < longs.Count; i++) {
            item = layer.GetShape(longs[i]);
            item = item.MakeEditable();
            roughness = AppHelpers.ToDoubleOrZero(item.GetField(SampleFields()[6].ShortName));
            seepage = AppHelpers.ToDoubleOrZero(item.GetField(SampleFields()[7].ShortName));
            // Polygons with no roughness and no seepage are ignored. A polygon with seepage but no
            // roughness gets ManningRoughness.
            if (roughness <= 0) {
                if (seepage <= 0) {
                    continue;
                }
                roughness = MeshBuilder.ManningRoughness;
            }
            // Score holds the roughness and Weight holds the seepage for the lookups below.
            bnd = new MultiRingShape(item);
            bnd.Score = roughness;
            bnd.Weight = seepage;
            bnds.Add(bnd);
        }
        // When no polygon carries values, there is nothing to assign.
        if (bnds.Count == 0) {
            return;
        }
        // Junction names are matched without regard to case.
        points = new Dictionary<String, NamedPoint>(StringComparer.InvariantCultureIgnoreCase);
        junctionLayer = (TGIS_LayerVector)this.mainForm.tgis_ViewerWnd_0.Get(AppConstants.ObjectTypeNames[1]);
        longs = AppHelpers.GetAllShapeIds(junctionLayer);
        // The bar counts twice the junction count because the conduit loop continues the same
        // count.
        progressMax = longs.Count * 2;
        mainForm.SetProgressBar(Localizer2.GetLocalizedString("6009"), progressMax);
        progressMax = progressMax / 100;
        increment = 0;
        for (i = 0; i < longs.Count; i++) {
            item = junctionLayer.GetShape(longs[i]);
            item = item.MakeEditable();
            point = new NamedPoint();
            // Each junction's position is taken from its first vertex.
            point.Location = item.GetPoint(0, 0);
            point.Name = ShapeExtensions.GetName(item);
            // Polygons are searched from last to first, and the search stops at the first match,
            // so where polygons overlap the later one wins.
            for (j = bnds.Count - 1; j >= 0; j--) {
                if (!bnds[j].ContainsPoint(point.Location)) {
                    continue;
                }
                point.Uid = bnds[j].Uid;
                point.Width = bnds[j].Score;
                point.Height = bnds[j].Weight;
                // If two junctions share a name, the later one replaces the earlier entry.
                if (points.ContainsKey(point.Name)) {
                    points.Remove(point.Name);
                }
                points.Add(point.Name, point);
                break;
            }
            increment++;
            if (increment > progressMax) {
                increment = 0;
                mainForm.SetRange(i, 1);
            }
        }
        for (j = 0; j < conduits.Count; j++) {
            outletPoint = null;
            inletPoint = null;
            nodeName = conduits[j].StartNode;
            if (points.ContainsKey(nodeName)) {
                points.TryGetValue(nodeName, out inletPoint);
            }
            nodeName = conduits[j].EndNode;
            if (points.ContainsKey(nodeName)) {
                points.TryGetValue(nodeName, out outletPoint);
            }
            // When both ends lie in polygons, the polygon with the higher uid supplies the values.
            // For example, an inlet polygon with uid 7 and an outlet polygon with uid 3 give the
            // inlet values. With neither end inside a polygon, the conduit is left unchanged.
            if (inletPoint != null && outletPoint != null) {
                if (inletPoint.Uid > outletPoint.Uid) {
                    conduits[j].MaxValue = inletPoint.Width;
                    conduits[j].Flow = inletPoint.Height;
                }
                else {
                    conduits[j].MaxValue = outletPoint.Width;
                    conduits[j].Flow = outletPoint.Height;
                }
            }
            else if (inletPoint != null) {
                conduits[j].MaxValue = inletPoint.Width;
                conduits[j].Flow = inletPoint.Height;
            }
            else if (outletPoint != null) {
                conduits[j].MaxValue = outletPoint.Width;
                conduits[j].Flow = outletPoint.Height;
            }
            // i continues from the junction count, so the bar position follows on from the first
            // loop.
            i++;
            increment++;
            if (increment > progressMax) {
                increment = 0;
                mainForm.Step(i);
            }
        }
        mainForm.CloseBar();
    }
    /// <summary>
    /// Get a list of objects that are conduits, weirs, orifices or pumps.
    /// </summary>
    /// <returns></returns>
    private Dictionary<string, int> CollectExistingNames() {
        // Names are compared without regard to case.
        Dictionary<string, int> strs = new Dictionary<string, int>(StringComparer.InvariantCultureIgnoreCase);
        // Project lists 3 to 7 are scanned. A name found in more than one list keeps the index of
        // the first list that has it.
        for (int i = 3; i <= 7; i++) {
            foreach (string key in this.mainForm.GetProject().Lists[i].Keys) {
                if (strs.ContainsKey(key)) {
                    continue;
                }
                strs.Add(key, i);
            }
        }
        return strs;
    }

    /// <summary>
    /// Builds the mesh cells and conduits, updates the project and logs the processing time.
    /// </summary>
    internal bool GenerateMesh(Py2DCreateMesh meshTool, List<long> selectedIds) {
        // The start time is taken before any work, so the logged duration covers the whole run,
        // including failures.
        DateTime now = DateTime.Now;
        bool flag = false;
        FormMain formMain = AppContext.MainForm;
        // Every other method reads the tool through this field, so it is set before anything is
        // built.
        this.py2DCreateMesh_0 = meshTool;
        try {
            // Because of short-circuiting, conduit shapes are built only after the mesh succeeds,
            // and the project is updated only when both return true.
            if (BuildMesh(selectedIds) && BuildConduitShapes()) {
                meshTool.AddConduitsToProject();
                formMain.gclass34_0.PrepareProject();
                ProcessSelectedBoundaries();
                AssignLinkNodes();
                formMain.RefreshViewer();
                formMain.ComputeAllSlopes();
                UpdateConduitSegments();
                RefreshLinkRecords(null);
                // Link records are refreshed a second time only when orphan cells were actually
                // removed.
                if (RemoveOrphanCells()) {
                    RefreshLinkRecords(null);
                }
                formMain.gclass34_0.PrepareProject();
                formMain.MarkLayerDirty(1);
                formMain.MarkLayerDirty(5);
                flag = true;
            }
        } catch (Exception exception) {
            meshTool.Log(AppHelpers.GetExceptionDetails(exception));
        } finally {
            // The snapshot is released and the tracker cleared even when building fails or throws.
            if (ProgressTracker != null) {
                ProgressTracker.ReleaseSnapshot();
            }

            ProgressTracker = null;
        }
        TimeSpan time = DateTime.Now - now;
        // Elapsed minutes are rounded to 3 decimals. For example, 90 seconds is logged as 1.5.
        double procTime = Math.Round(time.TotalMinutes, 3);
        string processTimeMessage = String.Format(Localizer2.GetLocalizedString("794"), procTime);
        meshTool.Log(processTimeMessage);
        // The header message depends on whether the whole sequence succeeded.
        if (flag) {
            meshTool.LogHeader(Localizer2.GetLocalizedString("795") + "\r\n\r\n");
        }
        else {
            meshTool.LogHeader(Localizer2.GetLocalizedString("796") + "\r\n\r\n");
        }

        return flag;
    }
    #endregion
}
