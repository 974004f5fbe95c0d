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
        /// Returns a point meant to lie inside a polygon. Non-polygon shapes always return false,
        /// with the point set to the centroid.
        /// </summary>
        private bool TryGetInteriorPoint(TGIS_Shape shape, out TGIS_Point point) {
            point = shape.Centroid();
            try {
                TGIS_ShapePolygon tGIS_ShapePolygon = shape as TGIS_ShapePolygon;
                if (tGIS_ShapePolygon != null) {
                    if (TGIS_Utils.GisIsPointInsidePolygon(point, tGIS_ShapePolygon)) { return true; }
                    // The first test returns early when the centroid already lies inside the
                    // polygon. Otherwise the polygon is shrunk inward by a fifth of the side of a
                    // square with the same area, e.g. an area of 2500 gives a buffer of -10. This
                    // pulls the outline away from thin spots and concave notches.
                    double num = Math.Sqrt(tGIS_ShapePolygon.Area()) / 5.0; shape = AppHelpers.SharedTopology().MakeBuffer(shape, 0.0 - num);
                    // The shrunk polygon is turned into its outline so the snap runs against the
                    // edge and not the filled area.
                    TGIS_Shape tGIS_Shape = (shape = shape.AsArc());
                    // The search radius is the width of the extent plus its height, which is
                    // always at least the diagonal, so any point on the outline is within reach.
                    // The out num is reused only as a throwaway. If the buffer or snap throws, the
                    // method returns false and the point stays the centroid.
                    double num2 = tGIS_Shape.Extent.XMax + tGIS_Shape.Extent.YMax - tGIS_Shape.Extent.XMin - tGIS_Shape.Extent.YMin; point = ShapeExtensions.FindSnapPoint(shape, point, num2, out var found, out num); return found;
                }
            } catch { } return false;
        }
        /// <summary>
        /// Null shapes and shapes with an area of 0.01 or less are both treated as empty.
        /// </summary>
        private bool IsEmptyShape(TGIS_Shape shape) { return shape == null || shape.Area() <= 0.01; }
        /// <summary>
        /// The cell is deleted even when its junction name is not in the map. The junction, its map
        /// entry and its node entry are removed only when the name is found.
        /// </summary>
        private void RemoveShapeJunction(TGIS_Shape shape, Dictionary<string, long> junctionUids) {
            py2DCreateMesh_0.DeleteCell(shape.Uid);
            var text = AppHelpers.GetShapeFieldString(shape, JunctionNameField);
            if (junctionUids.ContainsKey(text)) {
                junctionUids.TryGetValue(text, out var value);
                py2DCreateMesh_0.DeleteJunction(value);
                junctionUids.Remove(text);
                RemoveNodeEntry(text);
            }
        }

        private void AssignAverageElevations(SpatialIndex index) {
            var arg = py2DCreateMesh_0.lyr2D;
            var list = AppHelpers.GetAllShapeIds(arg);
            var num = list.Count;
            mainForm.SetProgressBar(Localizer2.GetLocalizedString("1940"), num);
            // The step size is one hundredth of the total, so the bar moves about once per
            // percent. With fewer than 100 cells it is 0 and the bar steps on every cell.
            num /= 100; var num2 = 0;
            for (var i = 0; i < list.Count; i++) {
                var tGIS_Shape = arg.GetShape(list[i]);
                tGIS_Shape = tGIS_Shape.MakeEditable();
                // The elevation is the mean radius of the index entries that fall inside the cell,
                // rounded to 3 decimals. For example, radii 10.0, 10.5 and 11.2 give 10.567. Cells
                // with no entries keep their elevation and their junction is left as it is.
                var list2 = index.QueryPolygon(tGIS_Shape.AsPolygon());
                if (list2.Count > 0) {
                    var num3 = 0.0;
                    for (var j = 0; j < list2.Count; j++) { num3 += list2[j].Radius; }
                    var num4 = Math.Round(num3 / list2.Count, 3);
                    tGIS_Shape.SetField(ElevationField, num4);
                    var text = AppHelpers.GetShapeFieldString(tGIS_Shape, JunctionNameField);
                    var tGIS_Shape2 = mainForm.struct37_0[AppConstants.JunctionsIndex].method_12(text);
                    // A cell without a matching junction still gets its elevation. The continue
                    // skips the progress count for that cell, so the bar can lag behind.
                    if (tGIS_Shape2 == null) { continue; }
                    tGIS_Shape2.SetField("InvertElev", num4);
                }
                num2++;
                if (num2 <= num) { continue; }
                mainForm.Step(i + 1); num2 = 0;
            }
            mainForm.CloseBar();
        }

        private void ApplyBreakLineElevations() {
            var lyr2D = py2DCreateMesh_0.lyr2D;
            try {
                if (py2DCreateMesh_0.lyrDEM == null || lyr2D == null) { return; }
                if (!TryGetBreaklineLayer(out var lyrTemp)) { return; }
                var list = AppHelpers.GetAllShapeIds(lyrTemp);
                if (list.Count == 0) { return; }
                for (var i = 0; i < list.Count; i++) {
                    var tGIS_Shape = lyrTemp.GetShape(list[i]);
                    tGIS_Shape = tGIS_Shape.MakeEditable();
                    var numParts = tGIS_Shape.GetNumParts();
                    // Only single-part lines are handled. Multi-part lines are logged and skipped.
                    if (numParts != 1) {
                        py2DCreateMesh_0.Log($"Invalid break line (num part = {numParts})");
                        continue;
                    }
                    var tGIS_ShapeArc = (TGIS_ShapeArc)tGIS_Shape;
                    var snapper = new ArcPointSnapper(tGIS_ShapeArc);
                    // The DE-9IM pattern "T********" requires the interiors to intersect, so cells
                    // that only touch the line at a vertex are left out.
                    tGIS_Shape = lyr2D.FindFirst(tGIS_ShapeArc.Extent, "", tGIS_ShapeArc, "T********", true);
                    while (tGIS_Shape != null) {
                        tGIS_Shape = tGIS_Shape.MakeEditable();
                        // Cells flagged as old keep their elevation. For the rest, the centroid is
                        // snapped onto the break line and the DEM is sampled there, and the
                        // current elevation is used as the fallback when sampling gives nothing.
                        if (tGIS_Shape.Intersect(tGIS_ShapeArc) && !py2DCreateMesh_0.IsOldCell(tGIS_Shape.Uid)) {
                            var point = tGIS_Shape.Centroid();
                            point = snapper.GetNearestPoint(point);
                            var num = AppHelpers.ToDoubleOrZero(tGIS_Shape.GetField(ElevationField));
                            num = SampleRasterOrDefault(py2DCreateMesh_0.lyrDEM, point, num);
                            tGIS_Shape.SetField(ElevationField, num);
                            var text = AppHelpers.GetShapeFieldString(tGIS_Shape, JunctionNameField);
                            var tGIS_Shape2 = mainForm.gclass27_0.method_60(AppConstants.JunctionsIndex, text);
                            if (tGIS_Shape2 != null) { tGIS_Shape2.SetField("InvertElev", num); }
                        }
                        tGIS_Shape = lyr2D.FindNext();
                    }
                }
            } catch (Exception ex) { py2DCreateMesh_0.Log(AppHelpers.GetExceptionDetails(ex)); }
        }

        private List<NodePoint> GetOutletCells() {
            var list = new List<NodePoint>();
            var lyr = (TGIS_LayerVector)mainForm.tgis_ViewerWnd_0.Get(AppConstants.ObjectTypeNames[0]);
            var list2 = AppHelpers.GetAllShapeIds(lyr);
            for (var i = 0; i < list2.Count; i++) {
                var tGIS_Shape = lyr.GetShape(list2[i]);
                tGIS_Shape = tGIS_Shape.MakeEditable();
                var @string = AppHelpers.GetShapeFieldString(tGIS_Shape, "Outlet");
                // Each shape's Outlet field is looked up as a node name. Only nodes tagged with
                // Tag2D are returned, keyed by the id of the referring shape and placed at the
                // node's first vertex.
                tGIS_Shape = mainForm.gclass27_0.method_61(@string);
                if (tGIS_Shape == null) {
                    continue;
                }
                tGIS_Shape = tGIS_Shape.MakeEditable();
                @string = AppHelpers.GetShapeFieldString(tGIS_Shape, "TAG");
                if (@string == Tag2D) {
                    NodePoint item = new NodePoint()
                    {
                        Id = list2[i],
                        Location = tGIS_Shape.GetPoint(0, 0)
                    };
                    list.Add(item);
                }
            }
            return list;
        }
        private void CreateJunctionShapes(TGIS_ShapePolygon boundary, TGIS_ShapePolygon innerBoundary, List<long> uids, TGIS_LayerVector sourceLayer, TGIS_LayerVector targetLayer, Dictionary<string, int> names, Dictionary<string, long> junctionUids, string prefix, ref double maxElevation, ref double minElevation) {
            var num = uids.Count;
            mainForm.SetProgressBar(Localizer2.GetLocalizedString("1901"), num);
            num /= 100;
            var num2 = 0;
            var num3 = 0;
            for (var i = 0; i < uids.Count; i++) {
                var tGIS_Shape = sourceLayer.GetShape(uids[i]);
                var tGIS_Point = tGIS_Shape.GetPoint(0, 0);
                bool flag;
                bool flag2;
                // flag2 means the point is inside the outer boundary, and only those points get an
                // output point. flag means the point is also inside the inner boundary, or there
                // is no inner boundary. Only flagged points get a named junction. The others are
                // written with the name "*".
                if (innerBoundary == null) {
                    flag = (flag2 = TGIS_Utils.GisIsPointInsidePolygon(tGIS_Point, boundary));
                }
                else if (flag2 = TGIS_Utils.GisIsPointInsidePolygon(tGIS_Point, boundary)) {
                    flag = TGIS_Utils.GisIsPointInsidePolygon(tGIS_Point, innerBoundary);
                }
                else {
                    flag = false;
                }
                if (flag2) {
                    var @string = AppHelpers.GetShapeFieldString(tGIS_Shape, StyleField);
                    var field = tGIS_Shape.GetField(ResolutionField);
                    var num4 = Convert.ToDouble(tGIS_Shape.GetField(ElevationField));
                    string value;
                    if (flag) {
                        // The elevation is passed by ref because the junction may replace it with
                        // a DEM sample. The output point and the min/max range then use the
                        // replaced value.
                        value = CreateNamedJunction(names, junctionUids, tGIS_Point, prefix, ref num4);
                    }
                    else {
                        value = "*";
                    }
                    // The max/min range covers every point inside the outer boundary, including
                    // "*" points.
                    if (num4 > maxElevation) {
                        maxElevation = num4;
                    }
                    if (num4 < minElevation) {
                        minElevation = num4;
                    }
                    tGIS_Shape = targetLayer.CreateShape(TGIS_ShapeType.Point);
                    tGIS_Shape = tGIS_Shape.MakeEditable();
                    // Projection is locked while the geometry is rebuilt and unlocked before the
                    // fields are set.
                    tGIS_Shape.Lock(TGIS_Lock.Projection);
                    tGIS_Shape.Reset();
                    tGIS_Shape.AddPart();
                    tGIS_Shape.AddPoint(tGIS_Point);
                    tGIS_Shape.Unlock();
                    tGIS_Shape.SetField("Name", value);
                    tGIS_Shape.SetField("InvertElev", num4);
                    tGIS_Shape.SetField(StyleField, @string);
                    tGIS_Shape.SetField(ResolutionField, field);
                }
                num3++;
                num2++;
                if (num2 <= num) { continue; }
                num2 = 0;
                mainForm.SetRange(num3, 1);
            }
            // The target layer is deactivated after its extent is recalculated.
            mainForm.CloseBar(); targetLayer.RecalcExtent(); targetLayer.Active = false; py2DCreateMesh_0.lyrJunction.RecalcExtent();
        }
        private string CreateNamedJunction(Dictionary<string, int> names, Dictionary<string, long> junctionUids, TGIS_Point point, string prefix, ref double elevation) {
            // The name is added to the used-name map right away, so a later call with the same
            // prefix cannot reuse it.
            var text = MakeUniqueName(names, prefix, ref NextEdgeNumber);
            NextEdgeNumber++;
            names.Add(text, 1);
            return AddJunctionNode(text, junctionUids, point, ref elevation);
        }
        private string AddJunctionNode(string name, Dictionary<string, long> junctionUids, TGIS_Point point, ref double elevation) {
            var tGIS_Shape = CreateNodeShape(py2DCreateMesh_0.lyrJunction, point, name, 4, FieldCatalog.GetJunctionFields());
            py2DCreateMesh_0.AddNodeAdded(1);
            if (py2DCreateMesh_0.UseDEMElevation) {
                elevation = SampleRasterOrDefault(py2DCreateMesh_0.lyrDEM, point, elevation);
            }
            tGIS_Shape.SetField("InvertElev", elevation);
            tGIS_Shape.SetField(DepthField, DefaultDepth);
            // The rim is the invert plus the default depth, rounded to 3 decimals. For example, an
            // invert of 101.2345 with a depth of 1.5 gives 102.735.
            var num = Math.Round(elevation + DefaultDepth, 3);
            tGIS_Shape.SetField("RimElev", num);
            tGIS_Shape.SetField("TAG", Tag2D);
            // A repeated name points the map at the newest junction, so the earlier uid is no
            // longer tracked.
            if (junctionUids.ContainsKey(name)) { junctionUids[name] = tGIS_Shape.Uid; }
            else { junctionUids.Add(name, tGIS_Shape.Uid); }

            return name;
        }
        private TGIS_LayerVector CreateTempLayer(TGIS_LayerVector sourceLayer) {
            var tGIS_LayerVector = new TGIS_LayerVector();
            var text = "tmp";
            // Any existing layer named "tmp" is removed first, so only one temporary layer exists.
            // The layer is then fetched back from the viewer before fields are added, and the
            // fields go onto that registered instance.
            mainForm.RemoveLayerIfPresent(text); tGIS_LayerVector.Name = text;
            tGIS_LayerVector.TagInternal = 1;
            tGIS_LayerVector.CS = sourceLayer.CS;
            mainForm.AddLayerWithRefresh(tGIS_LayerVector, false);
            tGIS_LayerVector = (TGIS_LayerVector)mainForm.tgis_ViewerWnd_0.Get(text);
            tGIS_LayerVector.AddField("Name", TGIS_FieldType.String, 100, 0);
            tGIS_LayerVector.AddField("InvertElev", TGIS_FieldType.Float, 32, 5);
            tGIS_LayerVector.AddField(ResolutionField, TGIS_FieldType.Float, 32, 5);
            var fieldDefinition = SampleFields()[0];
            tGIS_LayerVector.AddField(fieldDefinition.ShortName, fieldDefinition.LayerFieldType, fieldDefinition.FieldWidth, fieldDefinition.FieldDecimals);
            return tGIS_LayerVector;
        }

        private Dictionary<string, CellShape> BuildShapeNameIndex(TGIS_LayerVector layer) {
            var dictionary = new Dictionary<string, CellShape>(StringComparer.InvariantCultureIgnoreCase);
            var list = AppHelpers.GetAllShapeIds(layer);
            for (var i = 0; i < list.Count; i++) {
                var tGIS_Shape = layer.GetShape(list[i]);
                tGIS_Shape = tGIS_Shape.MakeEditable();
                var text = AppHelpers.GetShapeFieldString(tGIS_Shape, JunctionNameField);
                // Names are matched without regard to case. For each name the first cell wins, and
                // cells with a blank name are skipped.
                if (!string.IsNullOrEmpty(text) && !dictionary.ContainsKey(text)) { dictionary.Add(text, new CellShape(tGIS_Shape, mainForm.GetProject().UnitSystem)); }
            }
            return dictionary;
        }
        private void UpdateConduitSegments() {
            TGIS_LayerVector tGIS_LayerVector = null;
            var conduits = py2DCreateMesh_0.Conduits;
            try {
                if (conduits.Count == 0) { return; }
                if (!string.IsNullOrEmpty(mainForm.method_10().method_0()))
                    tGIS_LayerVector = (TGIS_LayerVector)mainForm.tgis_ViewerWnd_0.Get(mainForm.method_10().method_0());
                if (tGIS_LayerVector == null) { return; }
                var list = AppHelpers.GetAllShapeIds(tGIS_LayerVector);
                if (list.Count == 0) { return; }
                mainForm.SetProgressBar(Localizer2.GetLocalizedString("8401"), list.Count);
                var cells = BuildCellShapes(py2DCreateMesh_0.lyr2D);
                var list2 = new List<TGIS_ShapePolygon>();
                for (var i = 0; i < list.Count; i++) {
                    var tGIS_Shape = tGIS_LayerVector.GetShape(list[i]);
                    list2.Add(tGIS_Shape.AsPolygon());
                }
                ProcessPolygonsAgainstConduits(cells, conduits, list2);
                for (var i = 0; i < conduits.Count; i++) {
                    var conduit = conduits[i];
                    // Only conduits whose end index was lowered by the boundary pass are written
                    // back, to both the shape field and the project link.
                    if (conduit.EndIndex >= conduit.StartIndex) { continue; }
                    var tGIS_Shape = conduit.Shape;
                    tGIS_Shape.SetField("Geom3", conduit.EndIndex);
                    var tLink = mainForm.GetProject().FindLinkInList(ObjectType.Conduit, conduit.ConduitId);
                    if (tLink != null) { tLink.Data[19] = conduit.EndIndex.ToString(); }
                }
                mainForm.CloseBar();
            } catch (Exception ex) { AppHelpers.ShowErrorDialog(ex, null); }
        }
        private void ProcessPolygonsAgainstConduits(List<CellShape> cells, List<ConduitLink> conduits, List<TGIS_ShapePolygon> polygons) {
            for (var i = 0; i < polygons.Count; i++) {
                ProcessPolygonConduits(cells, conduits, polygons[i], mainForm.IncrementProgress);
            }
        }
        private void RunParallelProcessing(List<CellShape> cells, List<ConduitLink> conduits, List<TGIS_ShapePolygon> polygons) {
            ElevationTaskState state = new ElevationTaskState();
            state.Polygons = polygons;
            state.Owner = this;
            state.Junctions = cells;
            state.Conduits = conduits;
            state.Counter = 0;
            var task = Task.Factory.StartNew(state.RunParallel);
            var num = 0;
            while (true) {
                // The UI thread polls every 200 ms and reports progress only when the counter has
                // grown. The loop ends once the task has finished, whether it ran to completion,
                // faulted or was cancelled.
                if (state.Counter > num) {
                    mainForm.SetRange(state.Counter, 1);
                    num = state.Counter;
                }
                if (task.IsCompleted) { break; }
                Thread.Sleep(200);
            }
        }

        private List<CellShape> BuildCellShapes(TGIS_LayerVector layer) {
            var list = new List<CellShape>();
            var unitSystem = mainForm.GetProject().UnitSystem;
            var list2 = AppHelpers.GetAllShapeIds(layer);
            for (var i = 0; i < list2.Count; i++) {
                var item = new CellShape(layer.GetShape(list2[i]).MakeEditable(), unitSystem);
                list.Add(item);
            }
            return list;
        }
        private void ProcessPolygonConduits(List<CellShape> cells, List<ConduitLink> conduits, TGIS_ShapePolygon polygon, Action onDone) {
            try {
                var extent = polygon.Extent;
                // The polygon extent is grown by 0.1 on each side so that cells lying right on the
                // boundary pass the extent test.
                extent.XMax += 0.1;
                extent.XMin -= 0.1;
                extent.YMax += 0.1;
                extent.YMin -= 0.1;
                var list = FilterCellsNearPolygon(cells, extent, polygon);
                if (list.Count == 0) { return; }
                var dictionary = new Dictionary<string, CellShape>(StringComparer.InvariantCultureIgnoreCase);
                for (var i = 0; i < list.Count; i++) {
                    if (!dictionary.ContainsKey(list[i].JunName))
                        dictionary.Add(list[i].JunName, list[i]);
                    // The search extent is widened to cover every matched cell, so conduits that
                    // reach into those cells are caught.
                    extent = TGIS_Utils.GisMaxExtent(extent, list[i].tgis_Extent_0);
                }
                var list2 = FilterConduitsByExtent(conduits, extent);
                for (var i = 0; i < list2.Count; i++) {
                    var conduit = list2[i];
                    // A conduit counts only when both of its end cells touch this polygon.
                    if (dictionary.ContainsKey(conduit.StartNode) && dictionary.ContainsKey(conduit.EndNode)) {
                        dictionary.TryGetValue(conduit.StartNode, out var cell);
                        var tGIS_Shape = cell.tgis_ShapeArc_0;
                        dictionary.TryGetValue(conduit.EndNode, out cell);
                        TGIS_Shape tGIS_Shape2 = cell.tgis_ShapeArc_0;
                        if (CountIntersectionPoints(tGIS_Shape, tGIS_Shape2, polygon, out var twoPoints)) {
                            // The lock keeps concurrent polygon passes from losing decrements.
                            // Each crossing lowers the index by 1, or by 2 when there are two
                            // crossing points, and the index never drops below 0. For example, 3
                            // with two points becomes 1.
                            lock (conduit) {
                                var num = conduit.EndIndex;
                                num--; if (twoPoints) { num--; } if (num < 0) { num = 0; } conduit.EndIndex = num;
                            }
                        }
                    }
                }
            } catch { }
            onDone.Invoke();
        }
        internal void IntersectSelectedShapes() {
            if (!TryGetCellLayer(out var lyrTemp)) {
                TGIS_LayerVector currentLayer = AppContext.MainForm.GetCurrentLayer() as TGIS_LayerVector;
                if (currentLayer != null) { lyrTemp = currentLayer; }
                else { return; }
            }
            var list = AppHelpers.GetSelectedShapeIds(lyrTemp);
            if (list.Count != 1) { return; }
            var tGIS_Shape = lyrTemp.GetShape(list[0]).MakeEditable();
            TryGetBoundingLayer(out var lyrTemp2);
            var shape = lyrTemp2.GetShape(3L);
            shape = shape.MakeEditable();
            tGIS_Shape.Intersect(shape);
        }
        internal void CutSelectedShapes() {
            if (!TryGetCellLayer(out var lyrTemp)) {
                var currentLayer = AppContext.MainForm.GetCurrentLayer() as TGIS_LayerVector;
                if (currentLayer != null) { lyrTemp = currentLayer; }
                else { return; }
            }
            var list = AppHelpers.GetSelectedShapeIds(lyrTemp);
            if (list.Count != 2) { return; }
            var tGIS_Shape = lyrTemp.GetShape(list[0]).MakeEditable();
            var shape = lyrTemp.GetShape(list[1]);
            shape = shape.MakeEditable();
            ShapeExtensions.TryMergeShapes(tGIS_Shape, shape, out var _, out var _, false);
        }
        internal void TestSelectedPair() {
            TGIS_LayerVector obstructionLayer;
            if (!TryGetCellLayer(out var lyrTemp)) {
                var currentLayer = AppContext.MainForm.GetCurrentLayer() as TGIS_LayerVector;
                if (currentLayer != null) { lyrTemp = currentLayer; }
                else { return; }
            }
            var list = AppHelpers.GetSelectedShapeIds(lyrTemp);
            if (list.Count != 2) { return; }
            var tGIS_Shape = lyrTemp.GetShape(list[0]);
            tGIS_Shape = tGIS_Shape.MakeEditable();
            var shape = lyrTemp.GetShape(list[1]);
            shape = shape.MakeEditable();
            TryGetObstructionLayer(out obstructionLayer);
            var shape2 = obstructionLayer.GetShape(5L);
            shape2 = shape2.MakeEditable();
            CountIntersectionPoints(tGIS_Shape, shape, shape2, out var _);
        }
        private List<ConduitLink> FilterConduitsByExtent(List<ConduitLink> conduits, TGIS_Extent extent) {
            var list = new List<ConduitLink>();
            for (var i = 0; i < conduits.Count; i++) {
                if (!(conduits[i].Extent.XMax < extent.XMin) && !(conduits[i].Extent.XMin > extent.XMax) && !(conduits[i].Extent.YMax < extent.YMin) && !(conduits[i].Extent.YMin > extent.YMax)) {
                    list.Add(conduits[i]);
                }
            }
            return list;
        }
        private List<CellShape> FilterCellsNearPolygon(List<CellShape> cells, TGIS_Extent extent, TGIS_ShapePolygon polygon) {
            var list = new List<CellShape>();
            for (var i = 0; i < cells.Count; i++) {
                if (!(cells[i].tgis_Extent_0.XMax < extent.XMin) && !(cells[i].tgis_Extent_0.XMin > extent.XMax) && !(cells[i].tgis_Extent_0.YMax < extent.YMin) && !(cells[i].tgis_Extent_0.YMin > extent.YMax)) {
                    if (cells[i].tgis_Shape_0.Intersect(polygon)) {
                        list.Add(cells[i]);
                        continue;
                    }
                    if (ShapeExtensions.TryMergeShapes(polygon, cells[i].tgis_Shape_0, out var _, out var _, false))
                        list.Add(cells[i]);
                }
            }
            return list;
        }
        private bool CountIntersectionPoints(TGIS_Shape first, TGIS_Shape second, TGIS_Shape boundary, out bool twoPoints) {
            var num = AppHelpers.SharedTopology().Tolerance;
            var num2 = 0;
            twoPoints = false;
            try {
                if (!ShapeExtensions.TryMergeShapes(second, first, out var merged, out var _, false))
                    return false;
                if (merged == null)
                    merged = AppHelpers.SharedTopology().Combine(first.AsArc(), second.AsArc(), TGIS_TopologyCombineType.Intersection);
                if (merged == null)
                    return false;
                var list = AppHelpers.GetShapePoints(merged);
                var dictionary = new Dictionary<string, int>();
                for (var i = 0; i < list.Count; i++) {
                    var tGIS_Point = list[i];
                    // Points are deduplicated by their exact text coordinates, so points that are
                    // nearly but not exactly equal are each counted.
                    var key = tGIS_Point.X.ToString() + "," + tGIS_Point.Y.ToString();
                    if (dictionary.ContainsKey(key))
                        continue;
                    dictionary.Add(key, i);
                    // Only distinct points within the topology tolerance of the boundary are
                    // counted. twoPoints is true only for exactly two.
                    var num3 = boundary.Distance(tGIS_Point, 0.01);
                    if (num3 < num)
                        num2++;
                }
                twoPoints = num2 == 2;
            } catch (Exception ex) {
                Console.WriteLine(ex.Message);
                return false;
            }
            return num2 > 0;
        }

        private void ProcessSelectedBoundaries() {
            var num = 0;
            try {
                var cells = BuildShapeNameIndex(py2DCreateMesh_0.lyr2D);
                var dictionary = new Dictionary<string, CellShape>();
                foreach (var item in cells) {
                    var num2 = ClassifyName(item.Value.GetCaption());
                    // Only cells whose caption is classified as type 2 take part in trimming.
                    if (num2 == 2)
                        dictionary.Add(item.Key, item.Value);
                }
                cells = dictionary;
                if (cells == null || cells.Count == 0)
                    return;
                var list = py2DCreateMesh_0.SelectedBoundingPolygons;
                if (list == null || list.Count == 0)
                    return;
                for (var i = 0; i < list.Count; i++) {
                    var tGIS_Shape = py2DCreateMesh_0.lyrBounding.GetShape(list[i]);
                    tGIS_Shape = tGIS_Shape.MakeEditable();
                    var typeName = AppHelpers.GetShapeFieldString(tGIS_Shape, SampleFields()[0].ShortName);
                    var num2 = ClassifyName(typeName);
                    if (num2 < MeshTypes().Length && num2 == 2)
                        TrimConduitsInPolygon((TGIS_ShapePolygon)tGIS_Shape, py2DCreateMesh_0.lyr2D, cells, ref num);
                }
                if (num > 0)
                    py2DCreateMesh_0.Log(string.Format(Localizer2.GetLocalizedString("1902"), num));
            } catch (Exception ex) { AppHelpers.ShowErrorDialog(ex, null); }
        }

        private int ClassifyName(string name) {
            int i;
            for (i = 0; i < MeshTypes().Length; i++) {
                for (int j = 0; j < MeshTypes()[i].Length; j++) {
                    if (AppHelpers.EqualsIgnoreCaseTrimmed(name, MeshTypes()[i][j]))
                        return i;
                }
            }
            // A name that matches no entry returns MeshTypes().Length, one past the last valid
            // index.
            return i;
        }

        private Dictionary<string, int> BuildNameIndexMap() {
            var dictionary = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
            for (var i = 0; i < MeshTypes()[2].Length; i++)
                dictionary[MeshTypes()[2][i]] = i;
            return dictionary;
        }
        private void TrimConduitsInPolygon(TGIS_ShapePolygon polygon, TGIS_LayerVector layer, Dictionary<string, CellShape> cells, ref int trimmedCount) {
            // The threshold is half the polygon's resolution. A zero or unreadable resolution
            // skips the polygon.
            var num = AppHelpers.ToDoubleOrZero(polygon.GetField(ResolutionField)) / 2.0;
            if (num == 0.0)
                return;
            var progress = new ProgressCounter(Localizer2.GetLocalizedString("1903"), mainForm.struct37_0[AppConstants.JunctionsIndex].method_0(), false);
            var nodeNames = new Dictionary<string, int>();
            var list = CollectPolygonNodes(polygon, nodeNames, progress);
            if (list.Count == 0)
                return;
            var num2 = GetSnapTolerance(layer.CS);
            for (var i = 0; i < list.Count; i++) {
                try {
                    progress.Increment(0);
                    var node = list[i];
                    node.UpdateLinkLengths();
                    node.SortLinksByLength();
                    // Links are walked from the last sorted position backwards. The loop stops at
                    // the first link shorter than the threshold by more than the snap tolerance.
                    for (var j = node.Links.Count - 1; j >= 0; j--) {
                        var tLink = node.Links[j];
                        if (tLink.Length < num && num - tLink.Length > num2)
                            break;
                        if (TryMeasureLink(tLink, layer, cells, out var num3, out var num4)) {
                            var num5 = num;
                            // The measured second value is halved. It replaces the threshold only
                            // when it is positive and smaller.
                            num4 /= 2.0;
                            if (num4 > 0.0 && num4 < num5)
                                num5 = num4;
                            // A link is detached only when it is shorter than the limit by more
                            // than the snap tolerance. Walking j downwards keeps the remaining
                            // indices valid after a removal.
                            if (num3 < num5 && num5 - num3 > num2) {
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
