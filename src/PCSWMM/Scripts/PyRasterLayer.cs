/*
 * Exposes a raster layer to scripts by wrapping a TGIS_LayerPixel that every member reads through.
 * Terrain operations (slope, pit filling, flow direction) copy the layer into a FloatGrid, run the
 * computation inside a synchronous Invoke on the main form, then pass the result grid to saveDEM,
 * which writes a file and adds or refreshes a viewer layer with the same name. Pixel reads go
 * through the layer's Loop, and RasterGeometry turns each pixel centre into a row and column.
 * Methods that write files first check that the output extension is .flt or .grd.
 */
using System;
using TatukGIS.NDK;
using System.Windows.Forms;
using PCSWMM;
using IronPython.Runtime;
using System.Collections.Generic;
using System.Drawing;

namespace PCSWMM.Scripts
{
    public class PyRasterLayer
    {
        /// <summary>
        /// The wrapped layer. The constructor rejects null, so other members dereference it without
        /// checking.
        /// </summary>
        private TGIS_LayerPixel layerPixel;
        public string Name { get { return layerPixel.Name; } }
        public string FilePath { get { return layerPixel.Path; } }
        public bool Visible { get { return layerPixel.Active; } set { layerPixel.Active = value; } }
        /// <summary>
        /// The getter builds a new wrapper on every read. The setter stores nothing here: it asks
        /// the given coordinate system to apply itself to this layer, so assigning null throws a
        /// NullReferenceException.
        /// </summary>
        public PyCoordinateSystem CoordinateSystem { get { return new PyCoordinateSystem( layerPixel.CS); } set {value.SetOneLayer(layerPixel); } }
        public int Columns { get { return layerPixel.BitWidth; } }
        public int Rows { get { return layerPixel.BitHeight; } }
        /// <summary>
        /// Width and Height are in map units taken from the extent, while Columns and Rows count
        /// cells.
        /// </summary>
        public double Width { get { return MaxX - MinX; } }
        public double Height { get { return MaxY - MinY; } }
        public double MinX { get { return layerPixel.Extent.XMin; } }
        public double MaxX { get { return layerPixel.Extent.XMax; } }
        public double MinY { get { return layerPixel.Extent.YMin; } }
        public double MaxY { get { return layerPixel.Extent.YMax; } }
        /// <summary>
        /// A minimum above the maximum is treated as statistics not yet computed, so Recalculate
        /// runs before the value is read. MaxValue uses the same test.
        /// </summary>
        public float MinValue { get { if (layerPixel.MinHeight > layerPixel.MaxHeight) layerPixel.Recalculate(); return layerPixel.MinHeight; } }
        public float MaxValue { get { if (layerPixel.MinHeight > layerPixel.MaxHeight) layerPixel.Recalculate(); return layerPixel.MaxHeight; } }
        /// <summary>
        /// Cell size comes from extent span divided by cell count. For example, an extent from 0 to
        /// 1000 with 500 columns gives 2 map units per cell. Zero columns gives Infinity or NaN
        /// under floating-point division.
        /// </summary>
        public double PixelWidth { get { return (MaxX - MinX) / Columns; } }
        public double PixelHeight { get { return (MaxY - MinY) / Rows; } }
        public float NoData { get { return layerPixel.NoDataValue; } }
        public int NumberOfBands { get { return layerPixel.BandsCount; } }

        internal PyRasterLayer(TGIS_LayerPixel pixel)
        {
            if (pixel == null) throw new NullReferenceException("Cannot construct PyRasterLayer from null layer.");
            layerPixel = pixel;
        }

        public override string ToString()
        {
            return this.Name;
        }

        /// <summary>
        /// Hands the wrapped layer to the main form's ApplyLayerOnUiThread. The wrapper keeps its
        /// reference afterwards.
        /// </summary>
        public void close()
        {
            AppContext.MainForm.ApplyLayerOnUiThread(this.layerPixel);
        }

        private void checkDEM()
        {
            if (!TransectManager2.IsGridLayer(layerPixel)) throw new Exception("Only DEM layer is supported.");
        }
        
        /// <summary>
        /// Takes an extension as returned by Path.GetExtension. For example, "out.tif" yields
        /// ".tif" and throws, while ".flt" and ".grd" pass.
        /// </summary>
        private void checkFileType(string path)
        {
            if (!AppHelpers.EqualsIgnoreCaseTrimmed(path, ".flt") && !AppHelpers.EqualsIgnoreCaseTrimmed(path, ".grd"))
            {
                throw new Exception("Un-supported layer type: " + path + "\r\nOnly .flt or .grd files are supported.");
            }
        }

        /// <summary>
        /// The path is validated before the elevation copy, so a bad extension fails without doing
        /// any work. If ActivateLayers returns false, the delegate returns early and leaves slope
        /// null. saveDEM then returns null, and so does this method.
        /// </summary>
        public PyRasterLayer to_slope(string output_slope_path)
        {
            checkDEM();
            var ext = System.IO.Path.GetExtension(output_slope_path);
            checkFileType(ext);
            
            FloatGrid origElev = new FloatGrid(layerPixel);
            FloatGrid slope = null;
            // Invoke blocks until the delegate finishes, so slope is set, or still null, by the
            // time saveDEM reads it.
            AppContext.MainForm.Invoke((Action)delegate()
            {
                ViewStateSnapshot progress = new ViewStateSnapshot();
                try
                {
                    if (!progress.ActivateLayers(layerPixel, new string[] { AppConstants.ObjectTypeNames[1] }))
                        return;
                    FlowRouter flowRouter = new FlowRouter();
                    slope = flowRouter.ComputeDrainage(origElev);
                }
                finally
                {
                    // Runs whether the computation succeeds, throws or is skipped, so the view is
                    // put back in every case.
                    progress.RestoreView();
                }
            });
            var slopeLayer = this.saveDEM(slope, output_slope_path);
            if (slopeLayer != null)
            {
                WatershedDelineator.ApplySlopeColorMap(slopeLayer);
                return new PyRasterLayer(slopeLayer);
            }
            return null;
        }

        /// <summary>
        /// Computes directions straight from this layer without filling pits, and returns only the
        /// direction layer at index 1, which may be null.
        /// </summary>
        public PyRasterLayer to_direction(string output_direction_path)
        {
            checkDEM();
            var ext = System.IO.Path.GetExtension(output_direction_path);
            checkFileType(ext);

            return this.fillPitsToDir(output_direction_path)[1];
        }

        /// <summary>
        /// Both paths are validated before anything is written, so a bad direction path cannot
        /// leave a fill-pits file behind. The result is the two-element array from the filled
        /// layer: the filled layer first, then the direction layer.
        /// </summary>
        public object to_direction(string output_fill_pits_path, string output_direction_path)
        {
            checkDEM();
            var ext = System.IO.Path.GetExtension(output_fill_pits_path);
            checkFileType(ext);
            ext = System.IO.Path.GetExtension(output_direction_path);
            checkFileType(ext);
            var filled = this.to_fill_pits(output_fill_pits_path);
            return filled.fillPitsToDir(output_direction_path);
        }

        /// <summary>
        /// Callers validate the path first. Index 0 of the result is always this layer, and index 1
        /// is the direction layer or null. FillSinks runs on the main form's thread, and its grid
        /// is encoded by EncodeFlowDirections before it is saved.
        /// </summary>
        private PyRasterLayer[] fillPitsToDir(string output_direction_path)
        {
            PyRasterLayer dirLayer = null;
            if (this.layerPixel != null)
            {
                FloatGrid elev = new FloatGrid(layerPixel);
                FlowRouter d8flow = new FlowRouter();
                FloatGrid flowDirGrid = null;
                AppContext.MainForm.Invoke((Action)(() =>
                {
                    flowDirGrid = d8flow.FillSinks(elev);
                }));
                if (flowDirGrid != null)
                {
                    WatershedDelineator.EncodeFlowDirections(flowDirGrid);
                    var direLayer = this.saveDEM(flowDirGrid, output_direction_path);
                    if (direLayer != null)
                    {
                        // Flow zones are applied only to a layer that was saved and found.
                        WatershedDelineator.ApplyFlowZones(direLayer);
                        dirLayer = new PyRasterLayer(direLayer);
                    }
                }
            }

            return new PyRasterLayer[] { this, dirLayer };
        }

        /// <summary>
        /// The strip processor is built from the copied grid on the calling thread, and only
        /// Process runs inside Invoke. A failed activation leaves hydroGrid null, and the method
        /// then returns null.
        /// </summary>
        public PyRasterLayer to_fill_pits(string output_fill_pits_path)
        {
            checkDEM();
            var ext = System.IO.Path.GetExtension(output_fill_pits_path);
            checkFileType(ext);
            
            FloatGrid elev = new FloatGrid(this.layerPixel);
            RasterStrip rasterStrip = new RasterStrip(elev);
            FloatGrid hydroGrid = null;
            
            AppContext.MainForm.Invoke((Action)(() =>
            {
                ViewStateSnapshot hydroFuncProgress = new ViewStateSnapshot();
                try
                {
                    if (!hydroFuncProgress.ActivateLayers(this.layerPixel, new string[] { AppConstants.ObjectTypeNames[1] }))
                        return;
                    hydroGrid = rasterStrip.Process(null, true);
                }
                finally
                {
                    hydroFuncProgress.RestoreView();
                }
            }));
            var filledLayer = this.saveDEM(hydroGrid, output_fill_pits_path);
            if (filledLayer != null)
            {
                // Copies the source layer's altitude zones onto the filled result.
                VectorLayerExtensions.CopyAltitudeZones(filledLayer, this.layerPixel);
                return new PyRasterLayer(filledLayer);
            }
            return null;
        }

        /// <summary>
        /// The layer name is the file name without its extension, and the grid is always written as
        /// float binary. For example, "slope.flt" gives the name "slope". A grid layer named
        /// "slope" with the same path is reverted to reload the new data and returned. Any other
        /// layer with that name is deleted, and a new layer is created.
        /// </summary>
        private TGIS_LayerPixel saveDEM(FloatGrid grid, string path)
        {
            if (grid == null) return null;
            
            var name = System.IO.Path.GetFileNameWithoutExtension(path);
            grid.SaveAsFloatBinary(path, name);
            FormMain fm = AppContext.MainForm;
            TGIS_Layer layer = VectorLayerExtensions.FindLayerByName(fm.Viewer, name);
            if (layer != null)
            {
                if (TransectManager2.IsGridLayer(layer) && AppHelpers.EqualsIgnoreCaseTrimmed(layer.Path, path))
                {
                    layer.RevertAll();
                    return (TGIS_LayerPixel)layer;
                }
                else
                {
                    // remove this layer because it has the same alias as the new layer
                    fm.DeleteLayerByName(layer.Name);
                }
            }

            // add new layer
            layer = TGIS_Utils.GisCreateLayer(name, path);
            // The new layer takes the source layer's coordinate system before ApplyProjectionFile
            // runs.
            if (this.layerPixel != null)
            {
                layer.CS = this.layerPixel.CS;
                VectorLayerExtensions.ApplyProjectionFile(layer);
            }
            // The layer is looked up again by name after being added, and that instance is
            // returned. If the lookup finds nothing, the cast yields null.
            fm.AddLayerMarshalled(fm.Viewer, layer, false);
            layer = VectorLayerExtensions.FindLayerByName(fm.Viewer, layer.Name);
            return (TGIS_LayerPixel)layer;
        }

        /// <summary>
        /// If ByEPSG returns null or the same system as the layer, the grid is written with its
        /// extent unchanged. Otherwise the current extent converted by ExtentFromCS is passed to
        /// ApplyExtent. Nothing is added to the viewer.
        /// </summary>
        public void reproject(int new_cs_epsg, string new_layer_path)
        {
            checkDEM();
            var ext = System.IO.Path.GetExtension(new_layer_path);
            checkFileType(ext);
            
            TGIS_CSCoordinateSystem new_cs = TGIS_CSFactory.ByEPSG(new_cs_epsg);
            var gg = new FloatGrid(this.layerPixel);
            if (new_cs != null && !new_cs.IsSame(layerPixel.CS))
            {
                gg.ApplyExtent(new_cs.ExtentFromCS(layerPixel.CS, gg.Extent()));
            }
            // Any extension other than .flt is .grd after checkFileType, so it is written as an
            // ASCII grid.
            if (AppHelpers.EqualsIgnoreCaseTrimmed(ext, ".flt")) gg.SaveAsFloatBinary(new_layer_path, this.layerPixel.Name);
            else gg.SaveAsAsciiGrid(new_layer_path, this.layerPixel.Name);

            // The sidecar names are appended to the full path. For example, "dem.flt" produces
            // "dem.flt.ini" and "dem.flt.prj".
            ProjectFile.WriteLayerPropertiesFile(this.layerPixel, new_layer_path + ".ini");
            LayerUtils.SaveCoordinateSystemAsWkt(new_cs, new_layer_path + ".prj");
        }
        
        public void export(string new_layer_path, bool overwrite=true)
        {
            // The existence check comes before the grid and extension checks, so an existing file
            // is reported first when overwrite is false.
            if (!overwrite && System.IO.File.Exists(new_layer_path))
            {
                throw new Exception("File already exists: " + new_layer_path);
            }
            if (!TransectManager2.IsGridLayer(this.layerPixel))
                throw new Exception(Localizer2.GetLocalizedString("615"));
            var ext = System.IO.Path.GetExtension(new_layer_path);
            checkFileType(ext);
            // checkFileType ensures the extension is one of the two, so exactly one branch runs.
            if (AppHelpers.EqualsIgnoreCaseTrimmed(ext, ".grd"))
            {                
                AppContext.MainForm.SaveGridHeader(layerPixel, new_layer_path);
            }
            else if (AppHelpers.EqualsIgnoreCaseTrimmed(ext, ".flt"))
            {                
                AppContext.MainForm.SaveRasterHeader(layerPixel, new_layer_path);
            }
        }

        /// <summary>
        /// Get all pixels that intersect the shape (or buffer of shape if buffer_distance > 0).
        /// </summary>
        [System.Runtime.CompilerServices.IndexerName("pixels")]
        public System.Collections.Generic.IEnumerator<PyPixel> this[PyGeometry shape, double buffer_distance=0.0]
        {
            // The getter is an iterator, so the null check, the view activation and the loop all
            // run only when enumeration starts. The finally restores the view when enumeration
            // ends or the enumerator is disposed. A caller that stops early must dispose the
            // enumerator for that to happen.
            get
            {
                if (shape == null) throw new NullReferenceException("PyGeometry shape cannot be null.");
                var log = new ViewStateSnapshot();
                try
                {
                    var tshape = shape.Shape;
                    // A geometry without a shape puts a null entry in the list. If activation
                    // fails, the sequence is empty.
                    if(log.ActivateLayerList(this.layerPixel, new List<TGIS_Layer>{tshape?.Layer}))
                    {
                        if (buffer_distance > 0.0)
                        {
                            // Only a positive distance buffers the shape. Zero or a negative value
                            // uses the shape as it is.
                            tshape = AppHelpers.SharedTopology().MakeBuffer(tshape, buffer_distance);
                        }
                        var partition = new RasterGeometry(this.layerPixel);                    
                        foreach (TGIS_PixelItem item in this.layerPixel.Loop(0, tshape, false))
                        {
                            var pos = partition.ToPixel(item.Center);
                            // PyPixel takes the row from the Y cell index and the column from the
                            // X index.
                            var pixel = new PyPixel(item, pos.Y, pos.X);                            
                            yield return pixel;
                        }
                    }
                }
                finally
                {
                    log.RestoreView();
                }                                    
            }
        }

        [System.Runtime.CompilerServices.IndexerName("pixels")]
        public System.Collections.Generic.IEnumerator<PyPixel> this[PyExtent extent]
        {
            // Runs lazily like the shape indexer, but it neither activates nor restores the view.
            // A null extent throws when enumeration starts.
            get
            {
                var partition = new RasterGeometry(this.layerPixel);
                foreach (TGIS_PixelItem item in this.layerPixel.Loop(extent.ToTatukExtent(), 0, false))
                {
                    var pos = partition.ToPixel(item.Center);
                    var pixel = new PyPixel(item, pos.Y, pos.X);                        
                    yield return pixel;
                }
            }
        }

        /// <summary>
        /// Get pixel by row and column
        /// </summary>
        public PyPixel get_pixel(int row, int column)
        {
            // Out-of-range indices return null instead of throwing. For example, with 100 rows,
            // row 100 returns null. A valid cell is turned into its centre point, and the same
            // RasterGeometry is reused for the lookup.
            if (row < 0 || row >= this.Rows || column < 0 || column >= this.Columns) return null;
            var partition = new RasterGeometry(this.layerPixel);
            var point = partition.CellToPoint(column, row);
            return this.get_pixel(point, partition);
        }
        
        public PyPixel get_pixel(TGIS_Point point)
        {
            // The cast picks the private overload, which creates the geometry only if it needs
            // one.
            return get_pixel(point, (RasterGeometry)null);
        }
        
        /// <summary>
        /// Returns the first pixel that Loop yields for a one-point shape, or null if it yields
        /// none. If Loop throws, the fallback reads the value and colour at the point, finds the
        /// cell that contains it, and records the distance to that cell's centre. For example, a
        /// point at (10.5, 20.5) with its centre at (10, 20) gives about 0.707.
        /// </summary>
        private PyPixel get_pixel(TGIS_Point point, RasterGeometry partition)
        {
            TGIS_ShapePoint shape = new TGIS_ShapePoint();
            shape.AddPart();
            shape.AddPoint(point);

            try 
            {
                foreach (TGIS_PixelItem item in this.layerPixel.Loop(0, shape, false))
                {
                    if (partition == null)
                    {
                        partition = new RasterGeometry(this.layerPixel);
                    }
                    var pos = partition.ToPixel(item.Center);
                    return new PyPixel(item, pos.Y, pos.X);
                }
            }
            catch
            {
                // find the cell where this point falls to
                double value;
                Color color;
                if (VectorLayerExtensions.TryGetPixelColor(this.layerPixel, point, out value, out color))
                {
                    if (partition == null)
                    {
                        partition = new RasterGeometry(this.layerPixel);
                    }
                    var pos = partition.ToPixel(point);
                    var pixelCenter = partition.CellToPoint(pos.X, pos.Y);
                    var dist = Math.Sqrt(Math.Pow(point.X - pixelCenter.X, 2) + Math.Pow(point.Y - pixelCenter.Y, 2));
                    return new PyPixel(pixelCenter, dist, (float)value, color, pos.Y, pos.X);
                }
            }
            return null;
        }

        /// <summary>
        /// Interpolate the raster layer at specified location.
        /// </summary>
        /// <param name="point">Geo-reference location</param>
        /// <returns>the interpolated value at the location</returns>
        public double interpolate(TGIS_Point point)
        {
            // A failed sample returns NoDataValue instead of throwing, so callers should compare
            // the result with NoData. For example, a point outside the grid may come back as
            // NoData.
            if(!this.layerPixel.IsGrid())
            {
                throw new Exception("PyRasterLayer.interpolate(): only DEM layer is supported.");
            }
            TriangleSampler sampler = new TriangleSampler();
            var partition = new RasterGeometry(this.layerPixel);
            double value;
            if (sampler.TryGetElevationAt(partition, null, point, out value))
            {
                return value;
            }
            return this.layerPixel.NoDataValue;
        }
    }
}
