/*
 * Builds a floating-point raster from 2D cell results by interpolating one value per 2D cell
 * polygon and keeping it only inside contributing cells. ValidateInputs turns the raster type name
 * into an index into RasterTypes and checks the extent, the cell size and, for the two depth
 * types, the DEM. ExecuteCore then sizes the grid, calls createRaster, clears obstruction cells,
 * saves the file and swaps it into the map. For depth types, createRaster also adds dry boundary
 * samples found through 2D links between junctions, then subtracts ground elevation from the
 * interpolated values so only positive depths remain. The sample lists, the junction map and
 * fineDEM are rebuilt on each run and shared by the helper methods.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using PCSWMM;
using TatukGIS.NDK;

namespace PCSWMM.Scripts
{
    /// <summary>
    /// Inputs come through the public properties; CreateRaster is the in-process entry that takes
    /// the type index and DEM directly instead of looking up a name.
    /// </summary>
    public class Py2DCreateRaster : PyBaseTool
    {
        /// <summary>
        /// Ground elevation layer used to turn interpolated values into depths; ValidateInputs sets
        /// it for types below 2, and CreateRaster receives it as an argument.
        /// </summary>
        private TGIS_LayerPixel lyrDEM;
        /// <summary>
        /// Options from Form2DRaster.GetRasterTypeOptions; the position in this list is the index
        /// that every type test in this class compares against.
        /// </summary>
        private List<RasterTypeItem> RasterTypes;
        internal const int elev_Index = 2;
        /// <summary>
        /// Index of a type whose depth field is MaxDepth; every index from 6 up also uses MaxDepth
        /// (see getSourceField).
        /// </summary>
        private const int maxDEM_Index = 0;
        private const int maxStart_Index = 6;
        /// <summary>
        /// The DEM resampled onto the output raster's cells by checkFineDEM when the output cells
        /// are much finer than the DEM; otherwise null, and createRaster samples the DEM directly.
        /// </summary>
        private FloatGrid fineDEM;

        /// <summary>
        /// Interpolation samples: one per contributing cell centroid, plus the boundary samples
        /// added by checkOneCell.
        /// </summary>
        List<GridVertex> points;
        /// <summary>
        /// Boundary samples only, so checkBorderCells can lower their values after all wet cells
        /// are read; the same objects are also held in points.
        /// </summary>
        List<GridVertex> borderCells;
        /// <summary>
        /// Index of the first pollutant type in RasterTypes; types at or above it use their source
        /// field as the wet test and may be normalised.
        /// </summary>
        int pollutIndex;
        int SelectedRasterTypeIndex;
        /// <summary>
        /// Uids of cells that already have a boundary sample, so a dry cell linked to several wet
        /// cells is added only once.
        /// </summary>
        Dictionary<long, int> depthBorderCells;
        /// <summary>
        /// Case-insensitive map from JunName to the uid of the first 2D cell that carries it.
        /// </summary>
        Dictionary<string, long> junction2Cells;

        public string RasterType { get; set; }

        public string SnapRasterLayer { get; set; }

        public PyOutputExtent OutputExtent { get; set; }

        public double CellSize { get; set; }

        public string OutRasterFilePath { get; set; }

        internal TGIS_LayerPixel Results { get; private set; }

        internal Py2DCreateRaster()
        {
            Title = StringTable.LookupText("10146");
            // pollutIndex is filled here once, by the same call that lists the types.
            RasterTypes = Form2DRaster.GetRasterTypeOptions(out pollutIndex);
        }
        /// <summary>
        /// Reports problems by throwing rather than by returning false. The name match comes first,
        /// so an unknown RasterType is reported before any other check; for the two depth types,
        /// the grid layer named by string_58 is looked up and kept in lyrDEM.
        /// </summary>
        protected override bool ValidateInputs()
        {
            fineDEM = null;
            SelectedRasterTypeIndex = getRasterType();
            if (SelectedRasterTypeIndex >= 0 && SelectedRasterTypeIndex < RasterTypes.Count)
            {
                if (OutputExtent == PyOutputExtent.SnapRaster || OutputExtent == PyOutputExtent.Intersection)
                {
                    // An empty snap layer name passes this check.
                    if (!string.IsNullOrEmpty(SnapRasterLayer) && LayerHelper.FindLayerByName2(mainForm.tgis_ViewerWnd_0, SnapRasterLayer) == null)
                    {
                        throw new Exception("Invalid snap raster: " + SnapRasterLayer);
                    }
                }
                if (CellSize <= 0)
                {
                    throw new Exception("Invalid cell size: " + CellSize.ToString());
                }
                // Indexes 0 and 1 are the depth types, which need ground elevation.
                if (SelectedRasterTypeIndex < 2)
                {
                    if (!mainForm.GetTransectManager().TryGetGridLayer(mainForm.GetMeshBuilder().string_58, out lyrDEM))
                    {
                        string DEM = "\r\n" + StringTable.LookupText("10853");
                        throw new Exception(string.Format(TransectManager2.GetErrorPrefix() + DEM, mainForm.GetMeshBuilder().string_58));
                    }
                }
            }
            else
            {
                throw new Exception("Invalid raster type: " + RasterType);
            }
            return true;
        }
        /// <summary>
        /// Runs the whole pipeline. Any exception, including one from a helper, ends in an error
        /// dialog, so Results is never set and CreateRaster reports failure.
        /// </summary>
        protected override void ExecuteCore()
        {
            try
            {
                string fieldName, depthField;
                // Picks the field to interpolate and the field that decides whether a cell
                // contributes.
                if (!getSourceField(out fieldName, out depthField))
                {
                    return;
                }
                TGIS_LayerVector layer2D = (TGIS_LayerVector)mainForm.tgis_ViewerWnd_0.Get("2D cells");
                // Stops without output when the monitor does not activate the 2D cells layer.
                if (!monitor.ActivateLayerList(layer2D, null))
                {
                    return;
                }
                TGIS_Extent extent = layer2D.Extent;
                // By default the raster covers every 2D cell; SnapRaster uses the snap layer's
                // extent and Intersection uses the overlap of the two.
                if (OutputExtent == PyOutputExtent.SnapRaster)
                {
                    extent = getSnapExtent(layer2D);
                }
                else if (OutputExtent == PyOutputExtent.Intersection)
                {
                    extent = getIntersectionExtent();
                }
                TGIS_LayerPixel oLayer = new TGIS_LayerFLT();
                // The new FLT layer only defines the grid geometry (extent, cell size, coordinate
                // system) on which both FloatGrids are built.
                oLayer.Build(true, layer2D.CS, extent, CellSize);
                // values receives the interpolated values. mask is a mask that marks which raster
                // cells lie inside a contributing 2D cell.
                FloatGrid values = new FloatGrid(oLayer);
                FloatGrid mask = new FloatGrid(oLayer);
                createRaster(values, mask, layer2D, fieldName, depthField);
                TGIS_LayerVector obsLayer;
                // When method_30 yields a layer, its shapes are cleared from the values after
                // interpolation, so they take precedence over interpolated results.
                if (mainForm.GetMeshBuilder().method_30(out obsLayer))
                {
                    removeObstructions(values, obsLayer);
                }
                values.SaveWithProjection(OutRasterFilePath, layer2D.CS);
                float minV, maxV;
                // Min and max are taken after obstruction cells are cleared, so they describe the
                // saved values; SaveLayer receives the max first.
                values.GetMinMax(out minV, out maxV);
                GridInterpolator.SaveLayer(OutRasterFilePath, ColorRamp2.GetOutputUnits(), maxV, minV);
                string name = Path.GetFileNameWithoutExtension(OutRasterFilePath);
                // Any loaded layer with the file's base name is removed before the file is added,
                // so the map does not hold two layers with that name.
                TGIS_Layer oldLayer = LayerHelper.FindLayerByName2(mainForm.tgis_ViewerWnd_0, name);
                if (oldLayer != null)
                {
                    mainForm.DeleteLayerByName(oldLayer.Name);
                }
                // The second argument is true when the call runs on the form's own thread
                // (InvokeRequired false).
                mainForm.AddLayerFromPath(OutRasterFilePath, !InvokeRequired);
                mainForm.MoveLayerAfter(name, layer2D.Name);
                // The layer is looked up again by name; Results is set only if it loaded as a
                // pixel layer, which is what CreateRaster tests.
                oldLayer = LayerHelper.FindLayerByName2(mainForm.tgis_ViewerWnd_0, name);
                TGIS_LayerPixel asLayerPixel = oldLayer as TGIS_LayerPixel;
                if (asLayerPixel != null)
                {
                    asLayerPixel.Params.Pixel.GridShadow = false;
                    Results = asLayerPixel;
                }
            }
            catch (Exception ex)
            {
                AppHelpers.ShowErrorDialog(ex, null);
            }
        }
        /// <summary>
        /// Clears every cell whose centre lies inside an obstruction polygon, then every cell under
        /// the outline or line of each obstruction shape. The outline is densified to half a cell
        /// width, so with 2 m cells its points are at most 1 m apart, and narrow obstructions that
        /// hold no cell centre still clear the cells they cross.
        /// </summary>
        void removeObstructions(FloatGrid grid, TGIS_LayerVector lyrObs)
        {
            List<long> uids = AppHelpers.GetAllShapeIds(lyrObs);
            double halfCellsize = grid.CellWidth() / 2;
            for (int i = 0; i < uids.Count; i++)
            {
                TGIS_Shape obs = lyrObs.GetShape(uids[i]);
                TGIS_ShapePolygon shp = obs as TGIS_ShapePolygon;
                if (shp != null)
                {
                    // Only cells in the polygon's bounding rectangle are tested; Right and Bottom
                    // are included in the loops.
                    System.Drawing.Rectangle rect = grid.GetCellRectangle(shp.Extent);
                    for (int col = rect.X; col <= rect.Right; col++)
                    {
                        for (int row = rect.Y; row <= rect.Bottom; row++)
                        {
                            TGIS_Point p = grid.CellToPoint(col, row);
                            if (TGIS_Utils.GisIsPointInsidePolygon(p, shp))
                            {
                                grid.ClearCell(col, row);
                            }
                        }
                    }
                }
                // Runs for polygons and non-polygons alike and turns each shape into its outline
                // or line.
                obs = obs.AsArc();
                ShapeExtensions.Densify(obs, halfCellsize);
                var pts = AppHelpers.GetShapePoints(obs);
                for (int j = 0; j < pts.Count; j++)
                {
                    var pt = pts[j];
                    System.Drawing.Point index = grid.CoordinateToPixel(pt.X, pt.Y);
                    grid.ClearCell(index.X, index.Y);
                }
            }
        }
        /// <summary>
        /// Sets the type index and DEM directly, then calls Run; returns true only when ExecuteCore
        /// produced a pixel layer. Results is reset first so that a result from an earlier run
        /// cannot count as success.
        /// </summary>
        internal bool CreateRaster(int selectedRasterType, TGIS_LayerPixel lyrDEM)
        {
            Results = null;
            this.lyrDEM = lyrDEM;
            SelectedRasterTypeIndex = selectedRasterType;
            Run();
            return Results != null;
        }
        /// <summary>
        /// Overlap of the snap layer extent, in the 2D layer's coordinates, with the extent of the
        /// 2D cells.
        /// </summary>
        TGIS_Extent getIntersectionExtent()
        {
            TGIS_LayerVector layer2D = (TGIS_LayerVector)mainForm.tgis_ViewerWnd_0.Get("2D cells");
            TGIS_Extent snapExtent = getSnapExtent(layer2D);
            return TGIS_Utils.GisCommonExtent(snapExtent, layer2D.Extent);
        }
        TGIS_Extent getSnapExtent(TGIS_LayerVector lyr2D)
        {
            TGIS_Layer lyrSnap = LayerHelper.FindLayerByName2(mainForm.tgis_ViewerWnd_0, SnapRasterLayer);
            TGIS_Extent snapExtent = lyrSnap.Extent;
            // The snap extent is reprojected only when the snap layer has a coordinate system that
            // differs; when it has none, the extent is used as it is.
            if (lyrSnap.CS != null && !AppHelpers.SameCoordinateSystem(lyrSnap.CS, lyr2D.CS))
            {
                snapExtent = lyr2D.CS.ExtentFromCS(lyrSnap.CS, snapExtent);
            }
            return snapExtent;
        }
        /// <summary>
        /// Examples: index 0, or any index from 6 up, uses MaxDepth; index 2 has no wet test, so
        /// every cell counts; other indexes use Depth. The pollutant test runs last, so for index
        /// pollutIndex and above it replaces even the MaxDepth rule with the source field itself,
        /// and cells with a zero value are skipped.
        /// </summary>
        bool getSourceField(out string fieldName, out string depthField)
        {
            if ((SelectedRasterTypeIndex >= 6 || SelectedRasterTypeIndex == maxDEM_Index))
            {
                depthField = "MaxDepth";
            }
            else if (SelectedRasterTypeIndex == 2)
            {
                depthField = null;
            }
            else
            {
                depthField = "Depth";
            }
            fieldName = RasterTypes[SelectedRasterTypeIndex].SourceKey;
            if (SelectedRasterTypeIndex >= pollutIndex)
            {
                depthField = fieldName;
            }
            return true;
        }
        /// <summary>
        /// Case-insensitive, trimmed match on the option names; the first match wins, and -1 means
        /// there was no match.
        /// </summary>
        int getRasterType()
        {
            int index = 0;
            for (; index < RasterTypes.Count; index++)
            {
                if (AppHelpers.EqualsIgnoreCaseTrimmed(RasterTypes[index].Name, RasterType))
                {
                    break;
                }
            }
            if (index == RasterTypes.Count)
            {
                return -1;
            }
            else
            {
                return index;
            }
        }
        /// <summary>
        /// Steps, in order: reset the sample lists; for depth types, connect the network, map
        /// junctions to cells and resample the DEM; add one sample per contributing cell and mark
        /// it on the mask; adjust boundary samples; interpolate all samples over the grid; clear
        /// cells outside the mask and, for depth types, subtract ground elevation.
        /// </summary>
        void createRaster(FloatGrid grid, FloatGrid mask, TGIS_LayerVector lyr2D, string fieldName, string depthField)
        {
            points = new List<GridVertex>();
            borderCells = new List<GridVertex>();
            depthBorderCells = new Dictionary<long, int>();
            if (SelectedRasterTypeIndex < 2)
            {
                // The network is connected before junction links are walked in checkDepthBorder.
                mainForm.GetProject().ConnectNetwork();
                initJunction2CellList(lyr2D);
                checkFineDEM(grid);
            }
            List<long> uids = AppHelpers.GetAllShapeIds(lyr2D);
            for (int i = 0; i < uids.Count; i++)
            {
                doOneCell(mask, lyr2D, uids[i], fieldName, depthField);
            }
            // Must run after every cell has been processed, because the boundary samples are
            // complete only then and their values must be adjusted before the interpolator reads
            // them.
            if (SelectedRasterTypeIndex < 2)
            {
                checkBorderCells(lyr2D, depthField, fieldName);
            }
            // The interpolator works from all samples, so the mask pass below is what limits the
            // output to contributing cells.
            GridInterpolator tinClass = new GridInterpolator();
            tinClass.SetSamples(points);
            tinClass.FillGridParallel(grid, lyr2D.CS, null);
            FloatGrid dem;
            if (lyrDEM != null)
            {
                dem = new FloatGrid(lyrDEM);
            }
            else
            {
                dem = null;
            }
            for (int row = 0; row < grid.Rows(); row++)
            {
                for (int col = 0; col < grid.Columns(); col++)
                {
                    // Cells left NoData by the interpolation are skipped.
                    if (!grid.IsNoData(col, row))
                    {
                        if (mask.IsNoData(col, row))
                        {
                            grid.ClearCell(col, row);
                        }
                        else if (SelectedRasterTypeIndex < 2)
                        {
                            // Depth is the interpolated value minus ground elevation, floored at
                            // 0: a value of 105.3 over ground at 104.8 gives 0.5, while over
                            // ground at 105.6 it gives 0 and the cell is cleared.
                            float v = grid.GetValue(col, row);
                            TGIS_Point p = grid.CellToPoint(col, row);
                            // Ground comes from fineDEM when it exists; a cell outside it, or on
                            // one of its NoData pixels, gets depth 0.
                            if (fineDEM != null)
                            {
                                System.Drawing.Point index = fineDEM.ToPixel(p);
                                if (fineDEM.IsInside(index.X, index.Y) && !fineDEM.IsNoData(index.X, index.Y))
                                {
                                    float dem_v = fineDEM.GetValue(index.X, index.Y);
                                    v = Math.Max(0, v - dem_v);
                                }
                                else
                                {
                                    v = 0;
                                }
                            }
                            else if (dem != null)
                            {
                                System.Drawing.Point index = dem.ToPixel(p);
                                // On this path a NoData DEM pixel clears the cell directly instead
                                // of giving depth 0.
                                if (dem.IsNoData(index.X, index.Y))
                                {
                                    grid.ClearCell(col, row);
                                    continue;
                                }
                                v = Math.Max(0, v - dem.GetValue(index.X, index.Y));
                            }
                            else
                            {
                                double dem_v;
                                // A failed elevation lookup gives depth 0.
                                if (LayerHelper.TryGetElevationAt(lyrDEM, p, out dem_v))
                                {
                                    v = Math.Max(0, v - (float)dem_v);
                                }
                                else
                                {
                                    v = 0;
                                }
                            }
                            // Zero and negative depths become NoData, so dry cells hold no value.
                            if (v <= 0)
                            {
                                grid.ClearCell(col, row);
                            }
                            else
                            {
                                grid.SetValue(col, row, v);
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Resamples the DEM onto the output raster's cells when the requested cell size is under
        /// two thirds of the DEM cell width. Example: a DEM 1000 units wide at 1000 pixels has a
        /// cell width of 1 and a threshold of 0.667, so a CellSize of 0.5 triggers resampling and 1
        /// does not. Any exception leaves fineDEM null, so createRaster falls back to sampling
        /// lyrDEM directly.
        /// </summary>
        void checkFineDEM(FloatGrid grid)
        {
            try
            {
                double demCellsize = (lyrDEM.Extent.XMax - lyrDEM.Extent.XMin) / lyrDEM.BitWidth;
                demCellsize = demCellsize * 2 / 3;
                if (CellSize < demCellsize)
                {
                    // fineGrid is built from the output grid's layout with its NoData value; the
                    // grid parameter is then reused to hold the DEM that rowCalculator
                    // interpolates from.
                    FloatGrid fineGrid = new FloatGrid(grid, grid.NoDataValue());
                    grid = new FloatGrid(lyrDEM);
                    InterpolationGrid rowCalculator = new InterpolationGrid(grid);
                    ProgressCounter progressForm = new ProgressCounter(StringTable.LookupText("1940"), fineGrid.Rows(), false);
                    int done = 0, count = fineGrid.Rows();
                    // Rows are filled in parallel on a background task while this thread polls the
                    // done counter every 200 ms and shows progress through mainForm.SetRange.
                    Task task = Task.Factory.StartNew(() =>
                    {
                        System.Threading.Tasks.Parallel.For(0, count, new ParallelOptions { MaxDegreeOfParallelism = Environment.ProcessorCount }, row =>
                        {
                            calculateOneRow(rowCalculator, fineGrid, row);
                            done++;
                        });
                    });
                    int shown = 0;
                    while (true)
                    {
                        if (done > shown)
                        {
                            mainForm.SetRange(done, 1);
                            shown = done;
                        }
                        // The loop ends once the task has finished or faulted; a faulted task
                        // still leads to fineDEM being set from whatever rows were written.
                        if (task.Status == TaskStatus.RanToCompletion || task.Status == TaskStatus.Faulted)
                        {
                            break;
                        }
                        Thread.Sleep(200);
                    }
                    fineDEM = fineGrid;
                    progressForm.Finish();
                }
            }
            catch
            {
                fineDEM = null;
            }
        }
        /// <summary>
        /// Writes the interpolated DEM value into each cell of one row; cells where TryInterpolate
        /// fails keep their earlier value.
        /// </summary>
        void calculateOneRow(InterpolationGrid rowCalculator, FloatGrid grid, int row)
        {
            TGIS_Point p;
            for (int col = 0; col < grid.Columns(); col++)
            {
                {
                    p = grid.CellToPoint(col, row);
                    float v;
                    if (rowCalculator.TryInterpolate(p, out v))
                    {
                        grid.SetValue(col, row, v);
                    }
                }
            }
        }
        /// <summary>
        /// Adds one sample at the polygon's centroid and marks the polygon on the mask, unless the
        /// wet test fails; non-polygon shapes are ignored. For depth types it also adds dry linked
        /// neighbours as boundary samples. For pollutant fields starting with TS_, the value is
        /// divided by the cell's matching Max field: 2.5 over a max of 10 gives 0.25, and a max of
        /// 0 skips the cell.
        /// </summary>
        void doOneCell(FloatGrid mask, TGIS_LayerVector lyr2D, long uid, string fieldName, string depthField)
        {
            float v;
            TGIS_Shape shp = lyr2D.GetShape(uid);
            TGIS_ShapePolygon tiss = shp as TGIS_ShapePolygon;
            if (tiss != null)
            {
                shp = shp.MakeEditable();
                // A depth of 0 or less skips the cell; with no depth field, every polygon
                // contributes.
                if (depthField != null && AppHelpers.ToDoubleOrZero(shp.GetField(depthField)) <= 0)
                {
                    return;
                }
                v = AppHelpers.ToFloatOrZero(shp.GetField(fieldName));
                var centroid = shp.Centroid();
                if (SelectedRasterTypeIndex < 2)
                {
                    checkDepthBorder(shp, mask, depthField);
                }
                else if (SelectedRasterTypeIndex >= pollutIndex && fieldName.StartsWith("TS_"))
                {
                    string maxfield = getMaxField();
                    float maxv = AppHelpers.ToFloatOrZero(shp.GetField(maxfield));
                    if (maxv == 0)
                    {
                        return;
                    }
                    v /= maxv;
                }
                points.Add(new GridVertex(centroid, v));
                // The mask stores the sample value, but createRaster only checks whether a mask
                // cell is NoData.
                setMask(mask, tiss, v);
            }
        }
        /// <summary>
        /// Walks the 2D links of the node named by the cell's JunName and tries the cell at the
        /// other end of each link as a boundary cell. A missing node returns at once, and any
        /// exception is swallowed, keeping whatever boundary samples were added before it.
        /// </summary>
        void checkDepthBorder(TGIS_Shape junctionShape, FloatGrid mask, string depthField)
        {
            string anotherNode, name = AppHelpers.GetShapeFieldString(junctionShape, "JunName");
            try
            {
                TNode junction = mainForm.GetProject().GetNodeInList(4, name);
                if (junction == null)
                {
                    return;
                }
                for (int i = 0; i < junction.Links.Count; i++)
                {
                    if (junction.Links[i].IsTwoDimensional())
                    {
                        // The other end is Node2 when this junction is Node1 (compared
                        // case-insensitively), and Node1 otherwise.
                        if (AppHelpers.EqualsIgnoreCaseTrimmed(name, junction.Links[i].Node1))
                        {
                            anotherNode = junction.Links[i].Node2;
                        }
                        else
                        {
                            anotherNode = junction.Links[i].Node1;
                        }
                        checkOneCell(junctionShape.Layer, anotherNode, mask, depthField);
                    }
                }
            }
            catch
            {
            }
        }
        /// <summary>
        /// Adds a boundary sample for a linked cell that is dry, placed at its centroid with the
        /// DEM elevation there, or 0 if the lookup fails. Skipped when the junction has no cell,
        /// when the cell already has a boundary sample, or when the cell is wet.
        /// </summary>
        void checkOneCell(TGIS_LayerVector lyr2D, string junction, FloatGrid mask, string depthField)
        {
            if (!junction2Cells.ContainsKey(junction))
            {
                return;
            }
            long uid;
            junction2Cells.TryGetValue(junction, out uid);
            if (depthBorderCells.ContainsKey(uid))
            {
                return;
            }
            TGIS_Shape shp = lyr2D.GetShape(uid);
            shp = shp.MakeEditable();
            if (depthField != null && AppHelpers.ToDoubleOrZero(shp.GetField(depthField)) > 0)
            {
                return;
            }
            // Recorded before the polygon test, so a non-polygon cell is also never checked again.
            depthBorderCells.Add(uid, 8);
            TGIS_ShapePolygon tiss = shp as TGIS_ShapePolygon;
            if (tiss != null)
            {
                TGIS_Point pt = shp.Centroid();
                double v;
                GridVertex c;
                if (SelectedRasterTypeIndex < 2 && LayerHelper.TryGetElevationAt(lyrDEM, pt, out v))
                {
                    c = new GridVertex(pt, (float)v);
                }
                else
                {
                    c = new GridVertex(pt, 0);
                }
                c.Uid = shp.Uid;
                // Uid and IsBoundary let checkBorderCells find the cell again; 8 is written to the
                // mask so this cell keeps its interpolated values.
                c.IsBoundary = true;
                points.Add(c);
                borderCells.Add(c);
                setMask(mask, tiss, 8);
            }
        }
        /// <summary>
        /// For each boundary sample, averages the source field over its wet linked cells and lowers
        /// the sample to that average when it is smaller, never raising it. Example: wet neighbours
        /// at 10.2 and 10.6 average 10.4, so a sample at 10.9 becomes 10.4 while one at 10.1 stays.
        /// A member of the foreach variable is assigned, so GridVertex must be a class, and the
        /// same object in points sees the change.
        /// </summary>
        void checkBorderCells(TGIS_LayerVector lyr2D, string depthField, string elevField)
        {
            int yearNo;
            float elevation;
            List<long> cells;
            foreach (var cell in borderCells)
            {
                TGIS_Shape junction = lyr2D.GetShape(cell.Uid);
                junction = junction.MakeEditable();
                // yearNo counts the wet neighbours and elevation sums their values; both restart
                // for each boundary cell.
                yearNo = 0;
                elevation = 0;
                if (getConnectedCells(junction, out cells))
                {
                    for (int i = 0; i < cells.Count; i++)
                    {
                        var shp = lyr2D.GetShape(cells[i]);
                        shp = shp.MakeEditable();
                        if (AppHelpers.ToDoubleOrZero(shp.GetField(depthField)) > 0)
                        {
                            yearNo++;
                            elevation += AppHelpers.ToFloatOrZero(shp.GetField(elevField));
                        }
                    }
                    if (yearNo > 0)
                    {
                        elevation /= yearNo;
                        if (elevation < cell.ElevationValue)
                        {
                            cell.ElevationValue = elevation;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Collects the uids of cells whose junctions share a 2D link with this cell's junction.
        /// Returns false when the node is missing, when no linked junction has a cell, or when an
        /// exception is thrown.
        /// </summary>
        bool getConnectedCells(TGIS_Shape junction, out List<long> cells)
        {
            string anotherNode;
            string name = AppHelpers.GetShapeFieldString(junction, "JunName");
            cells = new List<long>();
            try
            {
                TNode junctionNode = mainForm.GetProject().GetNodeInList(4, name);
                if (junctionNode == null)
                {
                    return false;
                }
                for (int i = 0; i < junctionNode.Links.Count; i++)
                {
                    if (junctionNode.Links[i].IsTwoDimensional())
                    {
                        if (AppHelpers.EqualsIgnoreCaseTrimmed(name, junctionNode.Links[i].Node1))
                        {
                            anotherNode = junctionNode.Links[i].Node2;
                        }
                        else
                        {
                            anotherNode = junctionNode.Links[i].Node1;
                        }
                        if (junction2Cells.ContainsKey(anotherNode))
                        {
                            long cell;
                            junction2Cells.TryGetValue(anotherNode, out cell);
                            cells.Add(cell);
                        }
                    }
                }
                return cells.Count > 0;
            }
            catch
            {
            }
            return false;
        }
        /// <summary>
        /// Cells without a JunName are skipped, and for a repeated name the first uid is kept.
        /// </summary>
        void initJunction2CellList(TGIS_LayerVector lyr2D)
        {
            junction2Cells = new Dictionary<string, long>(StringComparer.OrdinalIgnoreCase);
            string name;
            List<long> uids = AppHelpers.GetAllShapeIds(lyr2D);
            for (int i = 0; i < uids.Count; i++)
            {
                name = AppHelpers.GetShapeFieldString(lyr2D.GetShape(uids[i]).MakeEditable(), "JunName");
                if (!string.IsNullOrEmpty(name) && !junction2Cells.ContainsKey(name))
                {
                    junction2Cells.Add(name, uids[i]);
                }
            }
        }
        /// <summary>
        /// Writes pos to every cell whose centre lies inside the polygon, testing only the cells of
        /// its bounding rectangle.
        /// </summary>
        void setMask(FloatGrid mask, TGIS_ShapePolygon polygon, float pos)
        {
            System.Drawing.Rectangle rect = mask.GetCellRectangle(polygon.Extent);
            for (int col = rect.X; col <= rect.Right; col++)
            {
                for (int row = rect.Y; row <= rect.Bottom; row++)
                {
                    TGIS_Point pot = mask.CellToPoint(col, row);
                    if (TGIS_Utils.GisIsPointInsidePolygon(pot, polygon))
                    {
                        mask.SetValue(col, row, pos);
                    }
                }
            }
        }
        /// <summary>
        /// Takes the part of RasterType before the first '/' as a model object name and returns the
        /// ShortName of the first gclass38_9 entry for that object whose ShortName starts with Max.
        /// A RasterType without '/' makes Substring throw, and no match throws a not-found
        /// exception.
        /// </summary>
        string getMaxField()
        {
            string fieldName = null;
            string name = RasterType;
            int index = name.IndexOf('/');
            name = name.Substring(0, index);
            for (index = 0; index < mainForm.GetMeshBuilder().gclass38_9.Length; index++)
            {
                fieldName = mainForm.GetMeshBuilder().gclass38_9[index].ShortName;
                if (fieldName.StartsWith("Max") && mainForm.GetMeshBuilder().gclass38_9[index].ModelObjectName == name)
                {
                    break;
                }
            }
            if (index == mainForm.GetMeshBuilder().gclass38_9.Length)
            {
                throw new Exception(name + " not found.");
            }
            return fieldName;
        }
    }
}
