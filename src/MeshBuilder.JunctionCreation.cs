/*
 * Builds and maintains the junction side of a 2D mesh: it turns sampled points into named junction
 * shapes, assigns elevations to cells and junctions, and adjusts conduits and links where they
 * meet boundary polygons. Most methods read and write the layers held by py2DCreateMesh_0, and
 * junctionUids keeps junction names mapped to the uid of their current junction shape. Elevation
 * work goes two ways: averaging spatial index entries per cell, or sampling the DEM at points
 * snapped to break lines, with each result copied to the junction's InvertElev. Conduit work first
 * builds CellShape wrappers, then walks each boundary polygon and lowers a conduit's EndIndex
 * where both end cells meet the boundary. Long loops report progress through the main form's bar,
 * opened before the loop and closed after it.
 */
using PCSWMM.Scripts;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using TatukGIS.NDK;
using PCSWMM;

internal partial class MeshBuilder {
        /// <summary>
        /// The centroid is returned if it lies inside the polygon. Otherwise the polygon is shrunk
        /// inward and the centroid is snapped onto the outline of the shrunken shape. Non-polygon
        /// shapes return false with the centroid. Any exception also returns false, and point keeps
        /// whatever value it held by then.
        /// </summary>
        private bool TryGetInteriorPoint(TGIS_Shape shape, out TGIS_Point point) {
            point = shape.Centroid();
            try {
                TGIS_ShapePolygon polygon = shape as TGIS_ShapePolygon;
                if (polygon != null) {
                    if (TGIS_Utils.GisIsPointInsidePolygon(point, polygon)) { return true; }
                    // The inward buffer is a fifth of the square root of the area: an area of 400
                    // gives sqrt 20, so the buffer is -4, which keeps the snapped point away from
                    // the original edges.
                    double bufferDistance = Math.Sqrt(polygon.Area()) / 5.0; shape = AppHelpers.SharedTopology().MakeBuffer(shape, 0.0 - bufferDistance);
                    TGIS_Shape outline = (shape = shape.AsArc());
                    // Width plus height of the extent is at least the extent's diagonal, so a 30
                    // by 10 extent gives 40 and any outline point is within reach of a centroid
                    // inside that extent.
                    double searchRadius = outline.Extent.XMax + outline.Extent.YMax - outline.Extent.XMin - outline.Extent.YMin; point = ShapeExtensions.FindSnapPoint(shape, point, searchRadius, out var found, out bufferDistance); return found;
                }
            } catch { } return false;
        }
        /// <summary>
        /// Null or tiny shapes count as empty. A 0.1 by 0.1 square (area 0.01) is treated as empty.
        /// </summary>
        private bool IsEmptyShape(TGIS_Shape shape) { return shape == null || shape.Area() <= 0.01; }
        /// <summary>
        /// Deletes the cell by uid, then removes its junction, its junctionUids entry and its node
        /// entry together so the three stay in step. If the cell's junction name isn't in
        /// junctionUids, only the cell is deleted.
        /// </summary>
        private void RemoveShapeJunction(TGIS_Shape shape, Dictionary<string, long> junctionUids) {
            py2DCreateMesh_0.DeleteCell(shape.Uid);
            var junName = AppHelpers.GetShapeFieldString(shape, JunctionNameField);
            if (junctionUids.ContainsKey(junName)) {
                junctionUids.TryGetValue(junName, out var value);
                py2DCreateMesh_0.DeleteJunction(value);
                junctionUids.Remove(junName);
                RemoveNodeEntry(junName);
            }
        }

        /// <summary>
        /// Sets each cell's elevation to the mean Radius of the index entries returned for that
        /// cell's polygon, rounded to three decimals, and copies it to the junction named by the
        /// cell. Cells with no entries are left unchanged.
        /// </summary>
        private void AssignAverageElevations(SpatialIndex index) {
            var cellLayer = py2DCreateMesh_0.lyr2D;
            var cellIds = AppHelpers.GetAllShapeIds(cellLayer);
            var progressStep = cellIds.Count;
            mainForm.SetProgressBar(Localizer2.GetLocalizedString("1940"), progressStep);
            // The bar advances about once per 1% of cells. With 250 cells the step is 2, so Step
            // runs on every third cell. Under 100 cells the step is 0 and every cell updates the
            // bar.
            progressStep /= 100; var sinceStep = 0;
            for (var i = 0; i < cellIds.Count; i++) {
                var cell = cellLayer.GetShape(cellIds[i]);
                cell = cell.MakeEditable();
                var entries = index.QueryPolygon(cell.AsPolygon());
                if (entries.Count > 0) {
                    var radiusSum = 0.0;
                    for (var j = 0; j < entries.Count; j++) { radiusSum += entries[j].Radius; }
                    // Worked example: radii 10.0, 10.5 and 11.2 sum to 31.7; divided by 3 and
                    // rounded, that gives 10.567.
                    var elevation = Math.Round(radiusSum / entries.Count, 3);
                    cell.SetField(ElevationField, elevation);
                    var junName = AppHelpers.GetShapeFieldString(cell, JunctionNameField);
                    var junction = mainForm.shapeNameIndexes[AppConstants.JunctionsIndex].GetEditableShape(junName);
                    // This continue also skips the progress bookkeeping below, so such a cell does
                    // not count toward the next bar update.
                    if (junction == null) { continue; }
                    junction.SetField("InvertElev", elevation);
                }
                sinceStep++;
                if (sinceStep <= progressStep) { continue; }
                mainForm.Step(i + 1); sinceStep = 0;
            }
            mainForm.CloseBar();
        }

        /// <summary>
        /// For each single-part break line, the cells crossing it get the DEM value at the point on
        /// the line nearest their centroid, and that value goes to the cell and its junction. It
        /// returns quietly when the DEM, the mesh layer, the break line layer or its lines are
        /// missing. An exception is logged and ends the remaining lines.
        /// </summary>
        private void ApplyBreakLineElevations() {
            var lyr2D = py2DCreateMesh_0.lyr2D;
            try {
                if (py2DCreateMesh_0.lyrDEM == null || lyr2D == null) { return; }
                if (!TryGetBreaklineLayer(out var lyrTemp)) { return; }
                var lineIds = AppHelpers.GetAllShapeIds(lyrTemp);
                if (lineIds.Count == 0) { return; }
                for (var i = 0; i < lineIds.Count; i++) {
                    var shape = lyrTemp.GetShape(lineIds[i]);
                    shape = shape.MakeEditable();
                    var numParts = shape.GetNumParts();
                    // Only single-part lines are cast to an arc and snapped against; multi-part
                    // lines are logged and skipped.
                    if (numParts != 1) {
                        py2DCreateMesh_0.Log($"Invalid break line (num part = {numParts})");
                        continue;
                    }
                    var breakLine = (TGIS_ShapeArc)shape;
                    var snapper = new ArcPointSnapper(breakLine);
                    // "T********" is a DE-9IM pattern requiring the interiors to intersect;
                    // FindFirst and the FindNext call at the loop's end walk all matching cells.
                    shape = lyr2D.FindFirst(breakLine.Extent, "", breakLine, "T********", true);
                    while (shape != null) {
                        shape = shape.MakeEditable();
                        // Cells reported as old by IsOldCell keep their elevation.
                        if (shape.Intersect(breakLine) && !py2DCreateMesh_0.IsOldCell(shape.Uid)) {
                            var point = shape.Centroid();
                            point = snapper.GetNearestPoint(point);
                            var elevation = AppHelpers.ToDoubleOrZero(shape.GetField(ElevationField));
                            // The cell's current elevation is passed as the default for the raster
                            // sample at the snapped point.
                            elevation = SampleRasterOrDefault(py2DCreateMesh_0.lyrDEM, point, elevation);
                            shape.SetField(ElevationField, elevation);
                            var junName = AppHelpers.GetShapeFieldString(shape, JunctionNameField);
                            var junction = mainForm.gclass27_0.method_60(AppConstants.JunctionsIndex, junName);
                            if (junction != null) { junction.SetField("InvertElev", elevation); }
                        }
                        shape = lyr2D.FindNext();
                    }
                }
            } catch (Exception ex) { py2DCreateMesh_0.Log(AppHelpers.GetExceptionDetails(ex)); }
        }

        /// <summary>
        /// Reads the "Outlet" field of every shape in the first object type layer and resolves it
        /// through method_61. Only outlets whose TAG equals Tag2D are kept. Id is the source
        /// shape's id, not the outlet's, and Location is the outlet's first vertex.
        /// </summary>
        private List<NodePoint> GetOutletCells() {
            var outlets = new List<NodePoint>();
            var lyr = (TGIS_LayerVector)mainForm.tgis_ViewerWnd_0.Get(AppConstants.ObjectTypeNames[0]);
            var shapeIds = AppHelpers.GetAllShapeIds(lyr);
            for (var i = 0; i < shapeIds.Count; i++) {
                var shape = lyr.GetShape(shapeIds[i]);
                shape = shape.MakeEditable();
                var @string = AppHelpers.GetShapeFieldString(shape, "Outlet");
                shape = mainForm.gclass27_0.method_61(@string);
                if (shape == null) {
                    continue;
                }
                shape = shape.MakeEditable();
                @string = AppHelpers.GetShapeFieldString(shape, "TAG");
                if (@string == Tag2D) {
                    NodePoint item = new NodePoint()
                    {
                        Id = shapeIds[i],
                        Location = shape.GetPoint(0, 0)
                    };
                    outlets.Add(item);
                }
            }
            return outlets;
        }
        /// <summary>
        /// Writes one point to targetLayer for each source point inside the outer boundary,
        /// carrying its name (a new junction or "*"), elevation, style and resolution. maxElevation
        /// and minElevation are only widened, so their incoming values act as starting bounds, and
        /// unnamed points count toward them too.
        /// </summary>
        private void CreateJunctionShapes(TGIS_ShapePolygon boundary, TGIS_ShapePolygon innerBoundary, List<long> uids, TGIS_LayerVector sourceLayer, TGIS_LayerVector targetLayer, Dictionary<string, int> names, Dictionary<string, long> junctionUids, string prefix, ref double maxElevation, ref double minElevation) {
            var progressStep = uids.Count;
            mainForm.SetProgressBar(Localizer2.GetLocalizedString("1901"), progressStep);
            progressStep /= 100;
            var sinceStep = 0;
            var processed = 0;
            for (var i = 0; i < uids.Count; i++) {
                var shape = sourceLayer.GetShape(uids[i]);
                var location = shape.GetPoint(0, 0);
                bool isNamed;
                bool insideBoundary;
                // insideBoundary means the point is inside the outer boundary, and only those points get an
                // output point. flag means the point is also inside the inner boundary, or there
                // is no inner boundary. Only flagged points get a named junction. The others are
                // written with the name "*".
                if (innerBoundary == null) {
                    isNamed = (insideBoundary = TGIS_Utils.GisIsPointInsidePolygon(location, boundary));
                }
                else if (insideBoundary = TGIS_Utils.GisIsPointInsidePolygon(location, boundary)) {
                    isNamed = TGIS_Utils.GisIsPointInsidePolygon(location, innerBoundary);
                }
                else {
                    isNamed = false;
                }
                if (insideBoundary) {
                    var @string = AppHelpers.GetShapeFieldString(shape, StyleField);
                    var field = shape.GetField(ResolutionField);
                    // For named points the elevation may be replaced by a DEM sample inside
                    // CreateNamedJunction before the min and max checks below.
                    var elevation = Convert.ToDouble(shape.GetField(ElevationField));
                    string value;
                    if (isNamed) {
                        value = CreateNamedJunction(names, junctionUids, location, prefix, ref elevation);
                    }
                    else {
                        value = "*";
                    }
                    if (elevation > maxElevation) {
                        maxElevation = elevation;
                    }
                    if (elevation < minElevation) {
                        minElevation = elevation;
                    }
                    // The geometry is rebuilt between Lock and Unlock: Reset clears it, then a
                    // single part holding only the source location is added.
                    shape = targetLayer.CreateShape(TGIS_ShapeType.Point);
                    shape = shape.MakeEditable();
                    shape.Lock(TGIS_Lock.Projection);
                    shape.Reset();
                    shape.AddPart();
                    shape.AddPoint(location);
                    shape.Unlock();
                    shape.SetField("Name", value);
                    shape.SetField("InvertElev", elevation);
                    shape.SetField(StyleField, @string);
                    shape.SetField(ResolutionField, field);
                }
                processed++;
                sinceStep++;
                // Same 1% stepping as the other loops, but reported through SetRange with the
                // running count.
                if (sinceStep <= progressStep) { continue; }
                sinceStep = 0;
                mainForm.SetRange(processed, 1);
            }
            // Both layers had shapes added, so their extents are recomputed. The target layer is
            // left inactive.
            mainForm.CloseBar(); targetLayer.RecalcExtent(); targetLayer.Active = false; py2DCreateMesh_0.lyrJunction.RecalcExtent();
        }
        /// <summary>
        /// names.Add throws on a key already present, so the name from MakeUniqueName must not be
        /// in names. NextEdgeNumber is passed by ref and then incremented, so the next call starts
        /// past the number just used. Recording the name in names marks it as taken for later
        /// calls.
        /// </summary>
        private string CreateNamedJunction(Dictionary<string, int> names, Dictionary<string, long> junctionUids, TGIS_Point point, string prefix, ref double elevation) {
            var name = MakeUniqueName(names, prefix, ref NextEdgeNumber);
            NextEdgeNumber++;
            names.Add(name, 1);
            return AddJunctionNode(name, junctionUids, point, ref elevation);
        }
        /// <summary>
        /// Creates the junction node and, when DEM elevation is enabled, replaces the caller's
        /// elevation through ref, so the output point and the min and max bounds see the sampled
        /// value. Rim is invert plus the default depth: 100.25 with a depth of 2 gives 102.25.
        /// </summary>
        private string AddJunctionNode(string name, Dictionary<string, long> junctionUids, TGIS_Point point, ref double elevation) {
            var shape = CreateNodeShape(py2DCreateMesh_0.lyrJunction, point, name, 4, FieldCatalog.GetJunctionFields());
            py2DCreateMesh_0.AddNodeAdded(1);
            if (py2DCreateMesh_0.UseDEMElevation) {
                elevation = SampleRasterOrDefault(py2DCreateMesh_0.lyrDEM, point, elevation);
            }
            shape.SetField("InvertElev", elevation);
            shape.SetField(DepthField, DefaultDepth);
            var rimElevation = Math.Round(elevation + DefaultDepth, 3);
            shape.SetField("RimElev", rimElevation);
            shape.SetField("TAG", Tag2D);
            // A repeated name overwrites the stored uid, so junctionUids always points at the
            // latest shape for that name.
            if (junctionUids.ContainsKey(name)) { junctionUids[name] = shape.Uid; }
            else { junctionUids.Add(name, shape.Uid); }

            return name;
        }
        /// <summary>
        /// Any existing "tmp" layer is removed first so the name resolves to the new layer. The
        /// layer is then fetched back from the viewer by name, so callers get the instance the
        /// viewer holds. The CS is copied from the source layer.
        /// </summary>
        private TGIS_LayerVector CreateTempLayer(TGIS_LayerVector sourceLayer) {
            var layer = new TGIS_LayerVector();
            var layerName = "tmp";
            mainForm.RemoveLayerIfPresent(layerName); layer.Name = layerName;
            layer.TagInternal = 1;
            layer.CS = sourceLayer.CS;
            mainForm.AddLayerWithRefresh(layer, false);
            layer = (TGIS_LayerVector)mainForm.tgis_ViewerWnd_0.Get(layerName);
            layer.AddField("Name", TGIS_FieldType.String, 100, 0);
            layer.AddField("InvertElev", TGIS_FieldType.Float, 32, 5);
            layer.AddField(ResolutionField, TGIS_FieldType.Float, 32, 5);
            // The fourth field takes its name, type, width and decimals from the first sample
            // field definition.
            var fieldDefinition = SampleFields()[0];
            layer.AddField(fieldDefinition.ShortName, fieldDefinition.LayerFieldType, fieldDefinition.FieldWidth, fieldDefinition.FieldDecimals);
            return layer;
        }

        /// <summary>
        /// Maps junction names to CellShape wrappers, ignoring case. Cells with a blank name are
        /// skipped, and for a duplicate name the first cell wins.
        /// </summary>
        private Dictionary<string, CellShape> BuildShapeNameIndex(TGIS_LayerVector layer) {
            var cellsByName = new Dictionary<string, CellShape>(StringComparer.InvariantCultureIgnoreCase);
            var shapeIds = AppHelpers.GetAllShapeIds(layer);
            for (var i = 0; i < shapeIds.Count; i++) {
                var shape = layer.GetShape(shapeIds[i]);
                shape = shape.MakeEditable();
                var junName = AppHelpers.GetShapeFieldString(shape, JunctionNameField);
                if (!string.IsNullOrEmpty(junName) && !cellsByName.ContainsKey(junName)) { cellsByName.Add(junName, new CellShape(shape, mainForm.GetProject().UnitSystem)); }
            }
            return cellsByName;
        }
        /// <summary>
        /// Lowers conduit end indices where conduits cross boundary polygons, then writes back only
        /// the changed ones. The boundary layer name comes from method_0, and the method does
        /// nothing if it is blank, the layer is missing, or the layer or the conduit list is empty.
        /// Errors are shown in a dialog.
        /// </summary>
        private void UpdateConduitSegments() {
            TGIS_LayerVector boundaryLayer = null;
            var conduits = py2DCreateMesh_0.Conduits;
            try {
                if (conduits.Count == 0) { return; }
                if (!string.IsNullOrEmpty(mainForm.GetMeshBuilder().method_0()))
                    boundaryLayer = (TGIS_LayerVector)mainForm.tgis_ViewerWnd_0.Get(mainForm.GetMeshBuilder().method_0());
                if (boundaryLayer == null) { return; }
                var boundaryIds = AppHelpers.GetAllShapeIds(boundaryLayer);
                if (boundaryIds.Count == 0) { return; }
                // The bar's maximum is the number of boundary shapes, and ProcessPolygonConduits
                // advances it once per polygon.
                mainForm.SetProgressBar(Localizer2.GetLocalizedString("8401"), boundaryIds.Count);
                var cells = BuildCellShapes(py2DCreateMesh_0.lyr2D);
                var polygons = new List<TGIS_ShapePolygon>();
                for (var i = 0; i < boundaryIds.Count; i++) {
                    var boundaryShape = boundaryLayer.GetShape(boundaryIds[i]);
                    polygons.Add(boundaryShape.AsPolygon());
                }
                ProcessPolygonsAgainstConduits(cells, conduits, polygons);
                for (var i = 0; i < conduits.Count; i++) {
                    var conduit = conduits[i];
                    // Only conduits whose EndIndex is now below StartIndex are written, both to
                    // the "Geom3" field and as text to Data[19] of the matching project link.
                    if (conduit.EndIndex >= conduit.StartIndex) { continue; }
                    var conduitShape = conduit.Shape;
                    conduitShape.SetField("Geom3", conduit.EndIndex);
                    var tLink = mainForm.GetProject().FindLinkInList(ObjectType.Conduit, conduit.ConduitId);
                    if (tLink != null) { tLink.Data[19] = conduit.EndIndex.ToString(); }
                }
                mainForm.CloseBar();
            } catch (Exception ex) { AppHelpers.ShowErrorDialog(ex, null); }
        }
        /// <summary>
        /// Runs the polygons one at a time on the calling thread, with IncrementProgress as the
        /// per-polygon callback.
        /// </summary>
        private void ProcessPolygonsAgainstConduits(List<CellShape> cells, List<ConduitLink> conduits, List<TGIS_ShapePolygon> polygons) {
            for (var i = 0; i < polygons.Count; i++) {
                ProcessPolygonConduits(cells, conduits, polygons[i], mainForm.IncrementProgress);
            }
        }
        /// <summary>
        /// Gives the same inputs to ElevationTaskState and runs RunParallel on a task while this
        /// thread reports state.Counter. Polygons can then be handled concurrently, which is why
        /// ProcessPolygonConduits locks each conduit before changing its EndIndex.
        /// </summary>
        private void RunParallelProcessing(List<CellShape> cells, List<ConduitLink> conduits, List<TGIS_ShapePolygon> polygons) {
            ElevationTaskState state = new ElevationTaskState();
            state.Polygons = polygons;
            state.Owner = this;
            state.Junctions = cells;
            state.Conduits = conduits;
            state.Counter = 0;
            var task = Task.Factory.StartNew(state.RunParallel);
            var reported = 0;
            while (true) {
                // The UI thread polls every 200 ms and reports progress only when the counter has
                // grown. The loop ends once the task has finished, whether it ran to completion,
                // faulted or was cancelled.
                if (state.Counter > reported) {
                    mainForm.SetRange(state.Counter, 1);
                    reported = state.Counter;
                }
                if (task.IsCompleted) { break; }
                Thread.Sleep(200);
            }
        }

        /// <summary>
        /// Wraps every shape of the layer in a CellShape, in shape id order, using the project's
        /// unit system.
        /// </summary>
        private List<CellShape> BuildCellShapes(TGIS_LayerVector layer) {
            var cells = new List<CellShape>();
            var unitSystem = mainForm.GetProject().UnitSystem;
            var shapeIds = AppHelpers.GetAllShapeIds(layer);
            for (var i = 0; i < shapeIds.Count; i++) {
                var item = new CellShape(layer.GetShape(shapeIds[i]).MakeEditable(), unitSystem);
                cells.Add(item);
            }
            return cells;
        }
        /// <summary>
        /// Finds cells touching the polygon and the conduits near them. For each conduit with both
        /// end cells among them, EndIndex is lowered by 1, or by 2 when the shared edge meets the
        /// boundary at two points. The early return on no nearby cells skips onDone, while a
        /// swallowed exception still reaches it.
        /// </summary>
        private void ProcessPolygonConduits(List<CellShape> cells, List<ConduitLink> conduits, TGIS_ShapePolygon polygon, Action onDone) {
            try {
                var extent = polygon.Extent;
                // Padding the extent by 0.1 on each side lets cells that only touch the polygon's
                // box pass the box test.
                extent.XMax += 0.1;
                extent.XMin -= 0.1;
                extent.YMax += 0.1;
                extent.YMin -= 0.1;
                var nearCells = FilterCellsNearPolygon(cells, extent, polygon);
                if (nearCells.Count == 0) { return; }
                var cellsByName = new Dictionary<string, CellShape>(StringComparer.InvariantCultureIgnoreCase);
                for (var i = 0; i < nearCells.Count; i++) {
                    if (!cellsByName.ContainsKey(nearCells[i].JunName))
                        cellsByName.Add(nearCells[i].JunName, nearCells[i]);
                    // The extent grows to cover every nearby cell, so conduits reaching into those
                    // cells are found even if they stay outside the polygon's own box.
                    extent = TGIS_Utils.GisMaxExtent(extent, nearCells[i].tgis_Extent_0);
                }
                var nearConduits = FilterConduitsByExtent(conduits, extent);
                for (var i = 0; i < nearConduits.Count; i++) {
                    var conduit = nearConduits[i];
                    if (cellsByName.ContainsKey(conduit.StartNode) && cellsByName.ContainsKey(conduit.EndNode)) {
                        cellsByName.TryGetValue(conduit.StartNode, out var cell);
                        var startOutline = cell.tgis_ShapeArc_0;
                        cellsByName.TryGetValue(conduit.EndNode, out cell);
                        TGIS_Shape endOutline = cell.tgis_ShapeArc_0;
                        if (CountIntersectionPoints(startOutline, endOutline, polygon, out var twoPoints)) {
                            lock (conduit) {
                                var endIndex = conduit.EndIndex;
                                // Worked example: EndIndex 5 with two points becomes 3; EndIndex 1
                                // with two points would be -1 and is clamped to 0.
                                endIndex--; if (twoPoints) { endIndex--; } if (endIndex < 0) { endIndex = 0; } conduit.EndIndex = endIndex;
                            }
                        }
                    }
                }
            } catch { }
            onDone.Invoke();
        }
        /// <summary>
        /// Uses the cell layer, or else the current vector layer, and needs exactly one selected
        /// shape. It intersects that shape with the bounding shape of uid 3.
        /// </summary>
        internal void IntersectSelectedShapes() {
            if (!TryGetCellLayer(out var lyrTemp)) {
                TGIS_LayerVector currentLayer = AppContext.MainForm.GetCurrentLayer() as TGIS_LayerVector;
                if (currentLayer != null) { lyrTemp = currentLayer; }
                else { return; }
            }
            var selectedIds = AppHelpers.GetSelectedShapeIds(lyrTemp);
            if (selectedIds.Count != 1) { return; }
            var cell = lyrTemp.GetShape(selectedIds[0]).MakeEditable();
            TryGetBoundingLayer(out var lyrTemp2);
            var shape = lyrTemp2.GetShape(3L);
            shape = shape.MakeEditable();
            cell.Intersect(shape);
        }
        /// <summary>
        /// Needs exactly two selected shapes and passes them to TryMergeShapes with the flag false.
        /// </summary>
        internal void CutSelectedShapes() {
            if (!TryGetCellLayer(out var lyrTemp)) {
                var currentLayer = AppContext.MainForm.GetCurrentLayer() as TGIS_LayerVector;
                if (currentLayer != null) { lyrTemp = currentLayer; }
                else { return; }
            }
            var selectedIds = AppHelpers.GetSelectedShapeIds(lyrTemp);
            if (selectedIds.Count != 2) { return; }
            var first = lyrTemp.GetShape(selectedIds[0]).MakeEditable();
            var shape = lyrTemp.GetShape(selectedIds[1]);
            shape = shape.MakeEditable();
            ShapeExtensions.TryMergeShapes(first, shape, out var _, out var _, false);
        }
        /// <summary>
        /// Needs exactly two selected shapes and runs CountIntersectionPoints on them against the
        /// obstruction shape of uid 5.
        /// </summary>
        internal void TestSelectedPair() {
            TGIS_LayerVector obstructionLayer;
            if (!TryGetCellLayer(out var lyrTemp)) {
                var currentLayer = AppContext.MainForm.GetCurrentLayer() as TGIS_LayerVector;
                if (currentLayer != null) { lyrTemp = currentLayer; }
                else { return; }
            }
            var selectedIds = AppHelpers.GetSelectedShapeIds(lyrTemp);
            if (selectedIds.Count != 2) { return; }
            var first = lyrTemp.GetShape(selectedIds[0]);
            first = first.MakeEditable();
            var shape = lyrTemp.GetShape(selectedIds[1]);
            shape = shape.MakeEditable();
            TryGetObstructionLayer(out obstructionLayer);
            var shape2 = obstructionLayer.GetShape(5L);
            shape2 = shape2.MakeEditable();
            CountIntersectionPoints(first, shape, shape2, out var _);
        }
        /// <summary>
        /// A box overlap test: a conduit is kept unless its extent lies entirely left, right, below
        /// or above the given extent. The comparisons are strict, so boxes that only share an edge
        /// still match.
        /// </summary>
        private List<ConduitLink> FilterConduitsByExtent(List<ConduitLink> conduits, TGIS_Extent extent) {
            var matches = new List<ConduitLink>();
            for (var i = 0; i < conduits.Count; i++) {
                if (!(conduits[i].Extent.XMax < extent.XMin) && !(conduits[i].Extent.XMin > extent.XMax) && !(conduits[i].Extent.YMax < extent.YMin) && !(conduits[i].Extent.YMin > extent.YMax)) {
                    matches.Add(conduits[i]);
                }
            }
            return matches;
        }
        /// <summary>
        /// After the box test, a cell matches if its shape intersects the polygon or, failing that,
        /// if TryMergeShapes succeeds on the pair.
        /// </summary>
        private List<CellShape> FilterCellsNearPolygon(List<CellShape> cells, TGIS_Extent extent, TGIS_ShapePolygon polygon) {
            var matches = new List<CellShape>();
            for (var i = 0; i < cells.Count; i++) {
                if (!(cells[i].tgis_Extent_0.XMax < extent.XMin) && !(cells[i].tgis_Extent_0.XMin > extent.XMax) && !(cells[i].tgis_Extent_0.YMax < extent.YMin) && !(cells[i].tgis_Extent_0.YMin > extent.YMax)) {
                    if (cells[i].tgis_Shape_0.Intersect(polygon)) {
                        matches.Add(cells[i]);
                        continue;
                    }
                    if (ShapeExtensions.TryMergeShapes(polygon, cells[i].tgis_Shape_0, out var _, out var _, false))
                        matches.Add(cells[i]);
                }
            }
            return matches;
        }
        /// <summary>
        /// Takes the shared geometry of the two shapes, from TryMergeShapes or else from the
        /// intersection of their outlines, and counts its distinct vertices within topology
        /// tolerance of the boundary. It returns true for at least one such vertex, and twoPoints
        /// is true for exactly two. Example: a shared edge A to B with only A on the boundary gives
        /// a count of 1, so the result is true and twoPoints is false.
        /// </summary>
        private bool CountIntersectionPoints(TGIS_Shape first, TGIS_Shape second, TGIS_Shape boundary, out bool twoPoints) {
            var tolerance = AppHelpers.SharedTopology().Tolerance;
            var nearCount = 0;
            twoPoints = false;
            try {
                if (!ShapeExtensions.TryMergeShapes(second, first, out var merged, out var _, false))
                    return false;
                if (merged == null)
                    merged = AppHelpers.SharedTopology().Combine(first.AsArc(), second.AsArc(), TGIS_TopologyCombineType.Intersection);
                if (merged == null)
                    return false;
                var points = AppHelpers.GetShapePoints(merged);
                var seen = new Dictionary<string, int>();
                for (var i = 0; i < points.Count; i++) {
                    var point = points[i];
                    // Vertices are deduplicated by exact coordinate text, so only exactly repeated
                    // vertices collapse into one.
                    var key = point.X.ToString() + "," + point.Y.ToString();
                    if (seen.ContainsKey(key))
                        continue;
                    seen.Add(key, i);
                    var distance = boundary.Distance(point, 0.01);
                    if (distance < tolerance)
                        nearCount++;
                }
                twoPoints = nearCount == 2;
            } catch (Exception ex) {
                Console.WriteLine(ex.Message);
                return false;
            }
            return nearCount > 0;
        }

        /// <summary>
        /// Keeps the mesh cells whose caption classifies as type 2, then trims links inside each
        /// selected bounding polygon whose type field also classifies as type 2. The total number
        /// trimmed is logged.
        /// </summary>
        private void ProcessSelectedBoundaries() {
            var trimmedCount = 0;
            try {
                var cells = BuildShapeNameIndex(py2DCreateMesh_0.lyr2D);
                var trimCells = new Dictionary<string, CellShape>();
                foreach (var item in cells) {
                    var cellKind = ClassifyName(item.Value.GetCaption());
                    if (cellKind == 2)
                        trimCells.Add(item.Key, item.Value);
                }
                cells = trimCells;
                if (cells == null || cells.Count == 0)
                    return;
                var boundingIds = py2DCreateMesh_0.SelectedBoundingPolygons;
                if (boundingIds == null || boundingIds.Count == 0)
                    return;
                for (var i = 0; i < boundingIds.Count; i++) {
                    var boundingShape = py2DCreateMesh_0.lyrBounding.GetShape(boundingIds[i]);
                    boundingShape = boundingShape.MakeEditable();
                    var typeName = AppHelpers.GetShapeFieldString(boundingShape, SampleFields()[0].ShortName);
                    var boundingKind = ClassifyName(typeName);
                    // Names matching no group classify as MeshTypes().Length, so they never reach
                    // the trim.
                    if (boundingKind < MeshTypes().Length && boundingKind == 2)
                        TrimConduitsInPolygon((TGIS_ShapePolygon)boundingShape, py2DCreateMesh_0.lyr2D, cells, ref trimmedCount);
                }
                if (trimmedCount > 0)
                    py2DCreateMesh_0.Log(string.Format(Localizer2.GetLocalizedString("1902"), trimmedCount));
            } catch (Exception ex) { AppHelpers.ShowErrorDialog(ex, null); }
        }

        /// <summary>
        /// Returns the index of the first group holding the name, compared trimmed and without
        /// case. With no match it returns the group count: with 3 groups, an unknown name gives 3.
        /// </summary>
        private int ClassifyName(string name) {
            int i;
            for (i = 0; i < MeshTypes().Length; i++) {
                for (int j = 0; j < MeshTypes()[i].Length; j++) {
                    if (AppHelpers.EqualsIgnoreCaseTrimmed(name, MeshTypes()[i][j]))
                        return i;
                }
            }
            return i;
        }

        /// <summary>
        /// Maps each type 2 name to its position, ignoring case. A repeated name keeps its last
        /// position.
        /// </summary>
        private Dictionary<string, int> BuildNameIndexMap() {
            var indexByName = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
            for (var i = 0; i < MeshTypes()[2].Length; i++)
                indexByName[MeshTypes()[2][i]] = i;
            return indexByName;
        }
        /// <summary>
        /// Detaches links of nodes inside the polygon whose measured length is clearly below half
        /// the polygon's resolution, or below half of minElevation when that is positive and
        /// smaller. A resolution of zero, or one that converts to zero, stops here. An exception is
        /// written to the console and the loop moves on to the next node.
        /// </summary>
        private void TrimConduitsInPolygon(TGIS_ShapePolygon polygon, TGIS_LayerVector layer, Dictionary<string, CellShape> cells, ref int trimmedCount) {
            var threshold = AppHelpers.ToDoubleOrZero(polygon.GetField(ResolutionField)) / 2.0;
            if (threshold == 0.0)
                return;
            var progress = new ProgressCounter(Localizer2.GetLocalizedString("1903"), mainForm.shapeNameIndexes[AppConstants.JunctionsIndex].Count(), false);
            var nodeNames = new Dictionary<string, int>();
            var nodes = CollectPolygonNodes(polygon, nodeNames, progress);
            if (nodes.Count == 0)
                return;
            var tolerance = GetSnapTolerance(layer.CS);
            for (var i = 0; i < nodes.Count; i++) {
                try {
                    progress.Increment(0);
                    var node = nodes[i];
                    node.UpdateLinkLengths();
                    node.SortLinksByLength();
                    // The walk runs from the last link back and stops at the first link shorter
                    // than the threshold by more than the tolerance, so lower indices are not
                    // examined. Walking backwards also keeps unvisited indices valid if DetachLink
                    // removes the link at j.
                    for (var j = node.Links.Count - 1; j >= 0; j--) {
                        var tLink = node.Links[j];
                        if (tLink.Length < threshold && threshold - tLink.Length > tolerance)
                            break;
                        if (TryMeasureLink(tLink, layer, cells, out var sharedLength, out var minElevation)) {
                            var limit = threshold;
                            minElevation /= 2.0;
                            if (minElevation > 0.0 && minElevation < limit)
                                limit = minElevation;
                            // Worked example: resolution 10 gives a threshold of 5; a minElevation
                            // of 6 halves to 3, so the limit is 3. A shared length of 2.5 with
                            // tolerance 0.1 is 0.5 under the limit, so the link is detached.
                            if (sharedLength < limit && limit - sharedLength > tolerance) {
                                DetachLink(node, j, tLink);
                                trimmedCount++;
                            }
                        }
                    }
                } catch (Exception ex) { Console.Write(ex.ToString()); }
            }
            progress.Finish();
        }
    }
