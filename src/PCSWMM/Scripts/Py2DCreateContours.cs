/*
 * Builds polygon contours on a chosen contour layer from one result attribute of the 2D mesh cell
 * layer, writing one polygon set per interval value. ValidateInputs resolves the layers and the
 * field name and adds the field if it is missing. It also fills the interval values from the
 * attribute's range, empties the contour layer and, for the direct path, caches each cell's value
 * by uid; ExecuteCore then relies on that state. The direct path unions every cell at or above
 * each value into a polygon. The intermediate path rasterizes the attribute, contours the
 * temporary raster, deletes it and snaps the lowest-value contours to obstructions.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using TatukGIS.NDK;

namespace PCSWMM.Scripts
{
    public class Py2DCreateContours : PyBaseTool
    {
        /// <summary>
        /// Written only by the setContoursLayer callback, so ContourLayer returns whatever that
        /// callback stored, not necessarily the string last assigned.
        /// </summary>
        private string contourLayerName
        {
            get; set;
        }
        public string ContourLayer { 
            get
            {
                return contourLayerName;
            }
            set
            {
                // The value is not stored here; SetOneLayer receives it with the polygon shape
                // type and reports the chosen name back through setContoursLayer.
                Py2DLayerSettings.SetOneLayer(Localizer2.GetLocalizedString("1798"), value, TGIS_ShapeType.Polygon, setContoursLayer, null, null);
            }
        }
        public string BasedOnAttribute { 
            get
            {
                return basedOnAttribute;
            }
            set
            {
                // Besides checking the name, this sets basedOnFieldName as a side effect; an
                // unknown name is reported through HandleError but is still stored on the next
                // line.
                validateBasedOnAttribute(value);
                basedOnAttribute = value;
            }
        }

        public bool SplitMultiPartShapes { get; set; }
        public bool UseIntermediateDEM { get; set; }
        /// <summary>
        /// These four properties read and write the shared ContourSettings object, so after
        /// SetIntervals they reflect the object that was passed in.
        /// </summary>
        public double IntervalSize { get { return intervals.IntervalSize; } set { intervals.IntervalSize = value; } }
        public int NumberOfIntervals { get { return intervals.NumberOfIntervals; } set { intervals.NumberOfIntervals = value; } }
        public double[] Values { get { return intervals.Intervals; } set { intervals.Intervals = value; } }
        public string BasedOn { get { return intervals.IntervalMode; } set { intervals.IntervalMode = value; } }

        private string basedOnAttribute;
        private TGIS_LayerVector lyrContour;
        private TGIS_LayerVector lyr2D;
        private string basedOnFieldName;
        /// <summary>
        /// Maps cell uid to its attribute value; filled only on the direct path, when
        /// UseIntermediateDEM is false.
        /// </summary>
        private Dictionary<long, double> cells;
        private ContourSettings intervals = new ContourSettings();

        internal Py2DCreateContours()
        {
            Title = Localizer2.GetLocalizedString("838");
        }

        private void setContoursLayer(string name)
        {
            contourLayerName = name;
        }

        protected override bool ValidateInputs()
        {
            List<TGIS_Layer> layersToClip = new List<TGIS_Layer>();

            lyrContour = (TGIS_LayerVector)mainForm.tgis_ViewerWnd_0.Get(ContourLayer);
            if (lyrContour == null)
            {
                HandleError("Contour layer not found: " + ContourLayer);
                return false;
            }
            Py2DLayerSettings.CheckSystemLayer(lyrContour);
            if (lyrContour.DefaultShapeType != TGIS_ShapeType.Polygon)
            {
                HandleError(Localizer2.GetLocalizedString("1798"));
                return false;
            }
            if (!mainForm.GetMeshBuilder().TryGetCellLayer(out lyr2D))
            {
                return false;
            }
            // Derives the field name again from the stored attribute; null means the name is not
            // one of the five accepted ones, and the error has already been reported.
            this.basedOnFieldName = validateBasedOnAttribute(BasedOnAttribute);
            if (basedOnFieldName == null)
            {
                return false;
            }
            // Adds a float field (width 32, 5 decimals) so the SetField calls that tag new
            // contours have a target.
            if (!mainForm.LayerSynchronizer.LayerHasField(lyrContour, basedOnFieldName))
            {
                lyrContour.AddField(basedOnFieldName, TGIS_FieldType.Float, 32, 5);
            }

            // Outside "Values" mode the range comes from the field's min and max over the cell
            // layer; if GetNumericFieldRange returns false the previous range is kept.
            if (intervals.IntervalMode != "Values")
            {
                double min, max;
                if (VectorLayerExtensions.GetNumericFieldRange(lyr2D, basedOnFieldName, out min, out max))
                {
                    intervals.SetValueRange(min, max);
                }
            }
            // TryValidate reports its own errors; an empty value list is rejected separately
            // because every later step loops over Values.
            if (!intervals.TryValidate(HandleError))
            {
                return false;
            }
            else if (Values == null || Values.Length == 0)
            {
                HandleError("Invalid values.");
                return false;
            }
            else
            {
                
                // The cell layer is the only source layer activated together with the contour
                // layer.
                layersToClip.Add(lyr2D);
                if (!monitor.ActivateLayerList(lyrContour, layersToClip))
                {
                    return false;
                }
                // Every existing contour is deleted before new ones are built, so a rerun replaces
                // the layer's contents instead of adding to them.
                var uids = AppHelpers.GetAllShapeIds(lyrContour);
                for (int i = 0; i < uids.Count; i++)
                {
                    lyrContour.Delete(uids[i]);
                }
                uids = AppHelpers.GetAllShapeIds(lyr2D);
                // Only a cell layer with at least one shape passes; an empty one falls through to
                // false after the contours above were already deleted.
                if (!(uids == null || uids.Count == 0))
                {
                    // The intermediate path reads values from the raster instead, so the per-cell
                    // cache is skipped there.
                    if (!UseIntermediateDEM)
                    {
                        cells = getValues(lyr2D, uids);
                    }
                    return true;
                }
            }
            return false;
        }

        private string validateBasedOnAttribute(string value)
        {
            // Matching ignores case and outer spaces and cleared the field first, so a failed
            // match returns null; for example " MaxWSE " becomes "maxwse" and maps to "MaxWSE",
            // "velocity" maps to "MaxVelocit", and a null value goes to the error branch.
            this.basedOnFieldName = null;
            var s = value?.ToLower().Trim();
            if (s == "maxdepth")
            {
                basedOnFieldName = "MaxDepth";
            }
            else if (s == "depth")
            {
                basedOnFieldName = "Depth";
            }
            else if (s == "velocity")
            {
                basedOnFieldName = "MaxVelocit";
            }
            else if (s == "wse")
            {
                basedOnFieldName = "WSE";
            }
            else if (s == "maxwse")
            {
                basedOnFieldName = "MaxWSE";
            }
            else
            {
                HandleError("Invalid based on attribute: " + BasedOnAttribute + string.Format(" (should be '{0}', '{1}', '{2}', '{3}' or '{4}')", "MaxDepth", "Depth", "MaxVelocit", "WSE", "MaxWSE"));
            }

            return basedOnFieldName;
        }

        protected override void ExecuteCore()
        {
            if (this.UseIntermediateDEM)
            {
                double distTol;
                // distTol receives the raster cell size, which scales the snapping tolerances
                // below.
                TGIS_LayerPixel lyrIntermediate = createIntermediateDEM(out distTol);
                if (lyrIntermediate == null)
                {
                    return;
                }
                createContourFromDEM(lyrIntermediate);

                TGIS_LayerVector lyrObstruction;
                if(mainForm.GetMeshBuilder().TryGetObstructionLayer(out lyrObstruction))
                {
                    // Snapping uses 1.3 cells as the tolerance and 2 cells as the large distance;
                    // with 2-unit cells that gives 2.6 and 4.
                    removeGaps(lyrObstruction, distTol*1.3, distTol*2);
                }
            }
            else if (Values != null && Values.Length != 0 && cells != null)
            {
                // One contour set is created per value, in the order of Values.
                for(int i=0; i< Values.Length; i++)
                {
                    createOneContour(cells, Values[i], this.SplitMultiPartShapes, logBuilder);
                }
            }
        }

        /// <summary>
        /// Only contours whose attribute is not above the layer's minimum, which are the
        /// lowest-interval polygons, and whose area is at least largeDist squared are processed;
        /// with largeDist 4 a contour needs an area of 16 or more.
        /// </summary>
        private void removeGaps(TGIS_LayerVector lyrObstruction, double distanceTolerance, double largeDist)
        {
            if (lyrObstruction == null || distanceTolerance <= 0)
            {
                return;
            }

            double minValue;
            double maxValue;
            // The boolean result is ignored; minValue is taken over the contours just written to
            // the layer.
            VectorLayerExtensions.GetNumericFieldRange(lyrContour, this.basedOnFieldName, out minValue, out maxValue);

            List<long> contourUids = AppHelpers.GetAllShapeIds(lyrContour);
            TGIS_Topology topology_obj = new TGIS_Topology();
            var largeArea = largeDist * largeDist;
            foreach (long uid in contourUids)
            {
                TGIS_Shape contour = lyrContour.GetShape(uid);
                // Edits below are made on this editable shape object.
                contour = contour.MakeEditable();
                if (AppHelpers.GetShapeFieldDouble(contour, basedOnFieldName) > minValue || contour.Area() < largeArea)
                {
                    continue;
                }
                removeGaps(topology_obj, contour, lyrObstruction, distanceTolerance, largeDist);
            }
        }

        /// <summary>
        /// For each obstruction within the tolerance, the steps run in a fixed order: snap vertices
        /// onto its border, fill small holes left next to it, then cut away any overlap.
        /// </summary>
        private void removeGaps(TGIS_Topology topology_obj, TGIS_Shape shpContour, TGIS_LayerVector lyrObstruction, double distanceTolerance, double largeDist)
        {
            var obstructionUids = FormSelectByLocation.findShapesWithinDistance(lyrObstruction, shpContour, distanceTolerance);
            if (obstructionUids == null || obstructionUids.Count == 0)
            {
                return;
            }
            for (int i = 0; i < obstructionUids.Count; i++)
            {
                TGIS_Shape obstruction = lyrObstruction.GetShape(obstructionUids[i]);
                obstruction = obstruction.MakeEditable();
                snapContourToObstruction(topology_obj, shpContour, obstruction, distanceTolerance, largeDist);
                // largeDist is passed as removeHoles' tolerance, so with largeDist 4 holes under
                // 4*4*0.5 = 8 are filled.
                removeHoles(topology_obj, shpContour, obstruction, largeDist);
                removeOverlapping(topology_obj, shpContour, obstruction);
            }
        }

        /// <summary>
        /// Unions contour and obstruction and, if the union has holes, merges every ring gathered
        /// by CollectOuterRings whose area is below half the tolerance squared into the contour.
        /// </summary>
        private void removeHoles(TGIS_Topology topology_obj, TGIS_Shape shpContour, TGIS_Shape shpObstruction, double distanceTolerance)
        {
            var shpDiff = ShapeExtensions.UnionWithTopology(topology_obj, shpContour, shpObstruction, true);
            bool haveHoles;
            List<PolygonRing> parts = ShapeExtensions.SplitIntoRings(shpDiff, out haveHoles);
            if (!haveHoles)
            {
                return;
            }

            double smallArea = distanceTolerance * distanceTolerance * 0.5;
            TGIS_Shape hole = new TGIS_ShapePolygon();
            List<PolygonRing> allHoles = new List<PolygonRing>();

            //Not only the outer polygon could have holes, some inner polygons may have holes too. 
            //Find all holes and merge it into a list
            foreach (PolygonRing part in parts)
            {
                part.CollectOuterRings(allHoles);
            }

            Boolean edited = false;
            // The merge starts again from the contour itself, so only the small holes are added
            // and the obstruction's own area is not kept.
            shpDiff = shpContour;
            foreach (PolygonRing part in allHoles)
            {
                // The same hole shape is rewritten for each ring, so its area is measured for the
                // current ring only.
                part.WriteTo(hole, true);
                if (hole.Area() < smallArea)
                {
                    shpDiff = ShapeExtensions.UnionWithTopology(topology_obj, shpDiff, hole, true);
                    edited = true;
                }
            }

            if (edited && shpDiff != null)
            {
                // Geometry is copied back only when at least one hole was merged.
                shpContour.CopyGeometry(shpDiff);
            }
        }

        /// <summary>
        /// Subtracts the obstruction from an intersecting contour; a null result leaves the contour
        /// unchanged, and the difference is accepted only if it is strictly smaller in area.
        /// </summary>
        private void removeOverlapping(TGIS_Topology topology_obj, TGIS_Shape shpContour, TGIS_Shape shpObstruction)
        {
            if (topology_obj.Intersect(shpContour, shpObstruction))
            {
                var shpUnion = ShapeExtensions.CombineWithTimeout(topology_obj, shpContour, shpObstruction, TGIS_TopologyCombineType.Difference, true);
                if (shpUnion == null)
                {
                    return;
                }
                if (shpUnion.Area() < shpContour.Area())
                {
                    shpContour.CopyGeometry(shpUnion);
                }
            }
        }

        /// <summary>
        /// Buffers the contour by twice the tolerance and intersects the buffer with the
        /// obstruction's outline, leaving only border pieces near the contour, then snaps contour
        /// vertices to each piece.
        /// </summary>
        private void snapContourToObstruction(TGIS_Topology topology_obj, TGIS_Shape shpContour, TGIS_Shape shpObstruction, double distanceTolerance, double largeDist)
        {
            if (shpObstruction == null || shpContour == null || distanceTolerance <= 0)
            {
                return;
            }

            TGIS_Shape shpTemp = topology_obj.MakeBuffer(shpContour, distanceTolerance * 2);
            TGIS_ShapeArc obstructionArc = shpObstruction.AsArc();

            shpTemp = ShapeExtensions.Intersect(topology_obj, shpTemp, obstructionArc, false);
            if (shpTemp == null)
            {
                return;
            }
            int numParts = shpTemp.GetNumParts();
            if (numParts > 1)
            {
                // For a multi-part result each piece with at least two points is loaded in turn
                // into the reused arc object, so vertices snap to each nearby border piece
                // separately; numParts is reused as the loop index.
                List<TGIS_Point>[] parts = AppHelpers.GetShapeParts(shpTemp);
                for (numParts = 0; numParts < parts.Length; numParts++)
                {
                    if (parts[numParts] != null && parts[numParts].Count >= 2)
                    {
                        AppHelpers.SetShapePoints(obstructionArc, parts[numParts].ToArray());
                        snapContourToObstructionBorder(shpContour, obstructionArc, distanceTolerance, largeDist);
                    }
                }
            }
            else
            {
                obstructionArc = shpTemp.AsArc();
                snapContourToObstructionBorder(shpContour, obstructionArc, distanceTolerance, largeDist);
            }
        }

        /// <summary>
        /// Distances to the arc are all computed before any vertex moves, so each decision uses the
        /// original positions.
        /// </summary>
        private void snapContourToObstructionBorder(TGIS_Shape shpContour, TGIS_ShapeArc obstructionArc, double distanceTolerance, double largeDist)
        {
            bool flag = false;
            var parts = AppHelpers.GetShapeParts(shpContour);
            for (int i = 0; i < parts.Length; i++)
            {
                int count = parts[i].Count;
                double[] distances = new double[count];
                for (int j = 0; j < parts[i].Count; j++)
                {
                    distances[j] = obstructionArc.Distance(parts[i][j], 0);
                }
                for (int j = 0; j < parts[i].Count; j++)
                {
                    if (distances[j] <= distanceTolerance)
                    {
                        // A lone interior vertex within tolerance whose two neighbours are both
                        // outside it stays put.
                        if (j > 0 && j < count - 1 && distances[j - 1] > distanceTolerance && distances[j + 1] > distanceTolerance)
                        {
                            continue;
                        }
                        double num;
                        TGIS_Point tGIS_Point = ShapeExtensions.FindSnapPoint(obstructionArc, parts[i][j], distanceTolerance, out var flag2, out num);
                        if (flag2)
                        {
                            parts[i][j] = tGIS_Point;
                            flag = true;
                        }
                    }
                    else if (j > 0 && j < count - 1 && distances[j - 1] <= distanceTolerance && distances[j + 1] <= distanceTolerance)
                    {
                        double num;
                        TGIS_Point tGIS_Point = ShapeExtensions.FindSnapPoint(obstructionArc, parts[i][j], largeDist, out var flag2, out num);
                        if (flag2)
                        {
                            parts[i][j] = tGIS_Point;
                            flag = true;
                        }
                    }
                }
            }
            if (flag)
            {
                // Parts are written back only when some vertex actually moved.
                AppHelpers.SetShapeParts(shpContour, parts);
            }
        }

        /// <summary>
        /// Contours the temporary raster into the same contour layer and field using overlapping
        /// polygons, the explicit values and no smoothing; the finally block removes the raster
        /// layer and deletes its file even if contouring throws.
        /// </summary>
        private void createContourFromDEM(TGIS_LayerPixel lyrDEM)
        {
            try
            {
                PyRasterToContour tool = new PyRasterToContour();
                tool.RasterLayer = lyrDEM.Name;
                tool.OutputShape = "OverlappingPolygons";
                tool.ContourLayer = this.ContourLayer;
                tool.ElevationAttribute = this.basedOnFieldName;
                tool.BasedOn = "Values";
                tool.Values = this.Values;
                tool.SmoothingFactor = 0;
                tool.Run();

            }
            finally
            {
                // The path is read before the layer is removed from the map.
                string path = lyrDEM.Path;
                mainForm.RemoveLayerIfPresent(lyrDEM.Name);
                File.Delete(path);
            }
        }
        
        /// <summary>
        /// Cell size defaults to 1 with no snap layer; if the mesh's DEM layer is a pixel layer,
        /// the raster snaps to it and takes its cell width. cellSize is set before the attribute is
        /// checked, so it is assigned even when null is returned.
        /// </summary>
        private TGIS_LayerPixel createIntermediateDEM(out double cellSize)
        {
            var py2DCreateRaster = new Py2DCreateRaster();
            py2DCreateRaster.CellSize = 1;
            py2DCreateRaster.OutRasterFilePath = Path.GetTempFileName() + ".flt";

            var lyrBasedOn = mainForm.tgis_ViewerWnd_0.Get(mainForm.GetMeshBuilder().DemLayerName) as TGIS_LayerPixel;
            if(lyrBasedOn!= null)
            {
                py2DCreateRaster.SnapRasterLayer = mainForm.GetMeshBuilder().DemLayerName;
                py2DCreateRaster.OutputExtent = PyOutputExtent.SnapRaster;
                py2DCreateRaster.CellSize = VectorLayerExtensions.GetPixelCellWidth(lyrBasedOn);
            }
            else
            {
                py2DCreateRaster.OutputExtent = PyOutputExtent.OtherLayer;
            }
            cellSize = py2DCreateRaster.CellSize;
            
            if (!setRasterType(py2DCreateRaster, BasedOnAttribute))
            {
                return null;
            }

            py2DCreateRaster.Run();

            var lyrRaster = py2DCreateRaster.Results;
            if (lyrRaster != null)
            {
                return lyrRaster;
            }

            return null;
        }

        /// <summary>
        /// Maps the same five attribute names as validateBasedOnAttribute to raster types, using
        /// the same case- and space-insensitive match; any other name returns false.
        /// </summary>
        private bool setRasterType(Py2DCreateRaster py2DCreateRaster, string basedOnAttribute)
        {
            var attr = this.BasedOnAttribute?.ToLower().Trim();
            if (attr == "maxdepth")
            {
                py2DCreateRaster.RasterType = "DEMMaxDepth";
            }
            else if (attr == "depth")
            {
                py2DCreateRaster.RasterType = "DEMDepth";
            }
            else if (attr == "velocity")
            {
                py2DCreateRaster.RasterType = "Velocity";
            }
            else if (attr == "wse")
            {
                py2DCreateRaster.RasterType = "WSE";
            }
            else if (attr == "maxwse")
            {
                py2DCreateRaster.RasterType = "MaxWSE";
            }
            else
            {
                return false;
            }
            return true;
        }
        protected override void Finish()
        {
            this.mainForm.layerCtrl.gclass283_0.RefreshGallery();
            base.Finish();
        }

        /// <summary>
        /// Stores the reference, so the interval properties afterwards read and write the caller's
        /// object.
        /// </summary>
        internal void SetIntervals(ContourSettings intervalControl)
        {
            this.intervals = intervalControl;
        }

        private Dictionary<long, double> getValues(TGIS_LayerVector lyr2D, List<long> uids)
        {
            Dictionary<long, double> dictionary = new Dictionary<long, double>();
            for (int i = 0; i < uids.Count; i++)
            {
                TGIS_Shape val = lyr2D.GetShape(uids[i]);
                val = val.MakeEditable();
                double value = AppHelpers.ToDoubleOrZero(val.GetField(basedOnFieldName));
                dictionary.Add(val.Uid, value);
            }

            return dictionary;
        }

        /// <summary>
        /// Collects the cells whose value is at least the threshold, so cells {1: 0.2, 2: 0.5, 3:
        /// 0.8} with value 0.5 give uids 2 and 3. It combines them through ShapeQuadTree and writes
        /// the result with the threshold as its attribute.
        /// </summary>
        private void createOneContour(Dictionary<long, double> values, double value, bool splitParts, StringBuilder log)
        {
            
            string expression = string.Format(Localizer2.GetLocalizedString("1941"), basedOnFieldName, value);
            List<long> uids = new List<long>();
            foreach (var kp in values)
            {
                if (kp.Value >= value)
                {
                    uids.Add(kp.Key);
                }
            }
            try
            {
                TGIS_Shape shape;
                using (ShapeQuadTree obj = new ShapeQuadTree(lyr2D, uids, expression))
                {
                    shape = obj.CombineShapes(0);
                }
                // No combined shape means no cell reached the value; this is logged and the value
                // is skipped.
                if (shape == null)
                {
                    log.AppendLine(Localizer2.GetLocalizedString("6781") + " " + expression + ":" + Localizer2.GetLocalizedString("1943"));
                    return;
                }
                int numParts = shape.GetNumParts();
                if (splitParts)
                {
                    // Each part with at least three points becomes a separate polygon.
                    for (int i = 0; i < numParts; i++)
                    {
                        int partSize = shape.GetPartSize(i);
                        if (partSize >= 3)
                        {
                            TGIS_Shape shape_new = lyrContour.CreateShape(TGIS_ShapeType.Polygon);
                            if (shape_new == null)
                            {
                                // If CreateShape without a dimension returns null, it is retried
                                // with the layer's default dimension.
                                shape_new = lyrContour.CreateShape(TGIS_ShapeType.Polygon, lyrContour.DefaultDimension);
                            }
                            shape_new = shape_new.MakeEditable();
                            // The extent lock is held while points are added and released by
                            // Unlock before the field is set.
                            shape_new.Lock(TGIS_Lock.Extent);
                            shape_new.Reset();
                            shape_new.AddPart();
                            for (int j = 0; j < partSize; j++)
                            {
                                TGIS_Point point = shape.GetPoint(i, j);
                                shape_new.AddPoint(point);
                            }
                            shape_new.Unlock();
                            shape_new = shape_new.MakeEditable();
                            shape_new.SetField(basedOnFieldName, value);
                        }
                    }
                }
                else
                {
                    TGIS_Shape shape_new = lyrContour.CreateShape(TGIS_ShapeType.Polygon);
                    if (shape_new == null)
                    {
                        shape_new = lyrContour.CreateShape(TGIS_ShapeType.Polygon, lyrContour.DefaultDimension);
                    }
                    shape_new = shape_new.MakeEditable();
                    shape_new.Lock(TGIS_Lock.Extent);
                    shape_new.Reset();
                    // All parts with at least three points go into one multi-part polygon; shorter
                    // parts are dropped in both modes.
                    for (int i = 0; i < numParts; i++)
                    {
                        int partSize = shape.GetPartSize(i);
                        if (partSize >= 3)
                        {
                            shape_new.AddPart();
                            for (int j = 0; j < partSize; j++)
                            {
                                TGIS_Point point = shape.GetPoint(i, j);
                                shape_new.AddPoint(point);
                            }
                        }
                    }

                    shape_new.Unlock();
                    shape_new = shape_new.MakeEditable();
                    shape_new.SetField(basedOnFieldName, value);
                }
                mainForm.CloseBar();
            }
            catch (Exception ex2)
            {
                // Failures are logged per value, so the caller's loop continues with the next
                // threshold.
                log.AppendLine(Localizer2.GetLocalizedString("1944") + expression + ":" + Environment.NewLine + AppHelpers.GetExceptionDetails(ex2));
            }
        }
    }

}
