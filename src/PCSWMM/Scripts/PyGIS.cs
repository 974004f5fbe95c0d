using System;
using System.IO;
using System.Collections.Generic;
using TatukGIS.NDK;

namespace PCSWMM.Scripts
{
    /// <summary>
    /// Script-facing facade over the main form's map viewer; every member reads or changes
    /// AppContext.MainForm's viewer, so a main form must exist before any member is used.
    /// </summary>
    public class PyGIS
    {
        #region Fields (2) 

        private ScriptExec exec;
        private PCSWMMpy pcpy;

        #endregion Fields 

        #region Constructors (1) 

        internal PyGIS(PCSWMMpy pcpy)
        {
            this.pcpy = pcpy;
            // One executor is shared by every scripted operation on this instance, so add_layer,
            // select and replace all run through the same exec.
            exec = new ScriptExec(this.pcpy, null);

            // Lookups go by layer name and return null when the name is missing or names a layer
            // of the other kind, so scripts must check for null.
            Layer = new ReadOnlyIndexProperty<string, PyLayer>(
                             (lyrName) => this[lyrName]);
            RasterLayer = new ReadOnlyIndexProperty<string, PyRasterLayer>(
                             (lyrName) => get_raster_layer(lyrName));

        }

        #endregion Constructors 

        #region Properties (5) 


        public PyLayer[] Layers => getAllLayers();

        public PyRasterLayer[] RasterLayers => getAllRasters();


        public PyCoordinateSystem CoordinateSystem
        {
            get { return new PyCoordinateSystem(AppContext.MainForm.tgis_ViewerWnd_0.CS); }
            set
            {
                if(value != null)
                    value.SetMapCS();
            }
        }

        public PyExtent VisibleExtent
        {
            get { return new PyExtent(AppContext.MainForm.tgis_ViewerWnd_0.VisibleExtent); }
            set { AppContext.MainForm.tgis_ViewerWnd_0.VisibleExtent = value.ToTatukExtent(); }
        }

        public PyExtent Extent
        {
            get { return new PyExtent(AppContext.MainForm.tgis_ViewerWnd_0.Extent); }
        }

        #endregion Properties 

        #region Indexers (3) 

        [System.Runtime.CompilerServices.IndexerName("layer")]
        private PyLayer this[string lyrName]
        {
            get
            {
                TGIS_LayerVector lyr = AppContext.MainForm.tgis_ViewerWnd_0.Get(lyrName) as TGIS_LayerVector;
                if (lyr != null)
                    return new PyLayer(lyr);

                return null;
            }
        }

        PyRasterLayer get_raster_layer(string lyrName)
        {
            TGIS_LayerPixel lyr = AppContext.MainForm.tgis_ViewerWnd_0.Get(lyrName) as TGIS_LayerPixel;
            if (lyr != null)
                return new PyRasterLayer(lyr);

            return null;
        }

        /// <summary>
        /// Vector Layers
        /// </summary>
        public readonly ReadOnlyIndexProperty<string, PyLayer> Layer;

        /// <summary>
        /// Raster Layers
        /// </summary>
        public readonly ReadOnlyIndexProperty<string, PyRasterLayer> RasterLayer;


        #endregion Indexers 

        #region Methods (12) 

        /// <summary>
        /// Returns all the vector layers in the current map 
        /// </summary>
        private PyLayer[] getAllLayers()
        {
            List<PyLayer> rtn = new List<PyLayer>();
            FormMain main = AppContext.MainForm;
            foreach (var lyr in LayerUtils.GetViewerLayers(main?.tgis_ViewerWnd_0, false))
            {
                TGIS_LayerVector vectorLay = lyr as TGIS_LayerVector;
                if (vectorLay != null)
                {
                    rtn.Add(new PyLayer(vectorLay));
                }
            }

            return rtn.ToArray();
        }

        /// <summary>
        /// Returns all the raster layers in the current map 
        /// </summary>
        private PyRasterLayer[] getAllRasters()
        {
            List<PyRasterLayer> rtn = new List<PyRasterLayer>();
            FormMain main = AppContext.MainForm;
            foreach (var lyr in LayerUtils.GetViewerLayers(main?.tgis_ViewerWnd_0, false))
            {
                TGIS_LayerPixel vectorLay = lyr as TGIS_LayerPixel;
                if (vectorLay != null)
                {
                    rtn.Add(new PyRasterLayer(vectorLay));
                }
            }

            return rtn.ToArray();
        }

        /// <summary>
        /// Add a Vector Layer
        /// </summary>
        /// <param name="lyrFilePath">A vector layer such as shapefile or TGIS/TDS files</param>
        /// <param name="shpType">Shape Type for newly created shapefile</param>
        /// <returns>A PyLayer object</returns>
        public PyLayer add_layer(string lyrFilePath, string shpType)
        {
            ScriptAddLayer script = new ScriptAddLayer(lyrFilePath, shpType);
            //do this in foreground because we need the return value from the next call  
            exec.RunScript(script);

            return script.Layer;
        }

        /// <summary>
        /// This methods returns a PyLayer object. Use this method to create a new shapefile, or an in-memory layer when folder is "inmemory".
        /// </summary>
        public PyLayer add_layer(string folder, string lyrName, string shpType)
        {
            // The test ignores case, so "InMemory" also creates an in-memory layer; a null folder
            // falls through to the file branch.
            if (("inmemory" == folder?.ToLower()))  
            {
                //create a layer on the fly that uses the Map CS
                if ((!String.IsNullOrEmpty(lyrName)) && (AppContext.MainForm.tgis_ViewerWnd_0.Get(lyrName) != null))
                    throw new System.Exception(String.Format(StringTable.GetLocalizedString("228"), lyrName));

                try
                {
                    // Parsing ignores case, so "point" and "Point" match the same ShapeType
                    // member; a bad name throws here and is reported through the catch below.
                    ShapeType shapeType = (ShapeType)System.Enum.Parse(typeof(ShapeType), shpType, true);
                    TGIS_LayerVector lyr = AppContext.MainForm.CreateVectorLayer(AppContext.MainForm.tgis_ViewerWnd_0.CS, ScriptAddLayer.GetShapeType(shapeType), lyrName);
                    // TagInternal must be reset after CreateVectorLayer, because the -1 a new
                    // layer gets triggers another check elsewhere.
                    lyr.TagInternal = 0; //new layers are created with -1 which triggers another check, so set it to 0
                    // The in-memory layer has no file, so its name doubles as its path.
                    lyr.Path = lyrName;
                    AppContext.MainForm.layerCtrl.LayerTree.RefreshGallery();
                    lyr.Params.Marker.Style = TGIS_MarkerStyle.Circle;
                    lyr.Params.Marker.Size = 200;
                    lyr.Params.Marker.Color = TGIS_Color.Black;

                    lyr.Params.Area.OutlineStyle = TGIS_PenStyle.Solid;
                    lyr.Params.Area.OutlineColor = TGIS_Color.Blue;
                    lyr.Params.Area.OutlineWidth = 32;
                    lyr.Params.Area.Pattern = TGIS_BrushStyle.Solid;

                    lyr.Params.Line.Color = TGIS_Color.Blue;
                    lyr.Params.Line.Width = 32;
                    lyr.Params.Line.OutlineWidth = 0;
                    lyr.Params.Line.Style = TGIS_PenStyle.Solid;
                    //return the new layer
                    return new PyLayer(lyr);
                }
                catch
                {
                    throw new System.Exception(string.Format(StringTable.GetLocalizedString("7994"), shpType));
                }
                 
            }
            else
            {
                if (String.IsNullOrEmpty(lyrName))
                    throw new System.ArgumentNullException("file name or layer name");
                // A name with no extension gets ".shp", so "pipes" becomes "pipes.shp"; a name
                // such as "a.gpkg" keeps its extension.
                if (String.IsNullOrEmpty(System.IO.Path.GetExtension(lyrName)))
                    lyrName += ".shp";
                // Path.Combine throws when folder is null.
                ScriptAddLayer script = new ScriptAddLayer(System.IO.Path.Combine(folder,lyrName), shpType);
                //do this in foreground because we need the return value from the next call
                exec.RunScript(script);

                return script.Layer;
            }
            
        }

        /// <summary>
        /// Open a sublayer for sqllite file . . . e.g. mydb.sqlite/sublayer/roads
        /// </summary>
        /// <param name="lyrFilePath">filepath to vector layer such as sqllite</param>
        /// <returns>a pylayer or pyrasterlayer object</returns>
        public object open_layer(string lyrFilePath)
        {
            FormMain main = AppContext.MainForm;

            string lyrname;
            // AddLayerFromFile runs on the UI thread whether or not the caller is on it; a null
            // return means no layer was added.
            if (main.InvokeRequired)
                lyrname = main.Invoke(new Func<string, bool, string>(main.AddLayerFromFile), lyrFilePath, true)?.ToString(); //just show any popup errors and don't throw an exception
            else
                lyrname = main.AddLayerFromFile(lyrFilePath, true); //just show any popup errors and don't throw an exception
            // The result is a vector layer, a raster layer, or null when the name resolves to
            // neither.
            if (lyrname != null)
            {
                object lyr = main.tgis_ViewerWnd_0.Get(lyrname);
                TGIS_LayerVector vec = lyr as TGIS_LayerVector;
                if (vec != null)
                    return new PyLayer(vec);
                TGIS_LayerPixel pix = lyr as TGIS_LayerPixel;
                if (pix != null)
                    return new PyRasterLayer(pix);
            }
            return null;
        }

        /// <summary>
        /// Open a sql layer
        /// </summary>
        /// <param name="type">FileGeodatabase, GeoPackage, PersonalGeodatabase, Geomedia, OpenGIS (sqllite) or Native</param>
        public PyLayer open_layer(string filepath, string layer_name, string type = "PersonalGeodatabase")
        {
            // The type is lower-cased once so every comparison below ignores case; a null type
            // falls to the SQL branch and getType throws for it.
            type = type?.ToLower();
            try
            {
                if (type == "filegeodatabase")
                {
                    if (FileGdbLayerLoader.OpenLayer(filepath, layer_name) is TGIS_LayerVector vec)
                        return new PyLayer(vec);
                }
                else if (type == "geopackage")
                {
                    if (GpkgLayerImporter.OpenGpkgLayer(filepath, layer_name, null) is TGIS_LayerVector vecGeoPackage)
                        return new PyLayer(vecGeoPackage);
                }
                else
                {
                    //try open as sql . . . keep in mind SQL dialect should be SQLite! (see TatukGIS_NDK XML property)
                    FormMain main = AppContext.MainForm;
                    // getType throws for any type outside its four names, so an unknown type fails
                    // here before any layer is created.
                    TGIS_Layer lyr = FormOpenSqlLayer.CreateEngineLayer(filepath, layer_name, getType(type));
                    if (lyr != null)
                    {
                        //MUST USE INVOKE because we are outside the main UI thread
                        main.Invoke(new Action<TGIS_Layer>(main.AddLayerToViewer), new object[] { lyr });

                        //now get the layer from the map
                        if (main.tgis_ViewerWnd_0.Get(layer_name) is TGIS_LayerVector vecSql)
                            return new PyLayer(vecSql);
                    }
                }
            }
            catch (System.Exception ex)
            {
                throw ex;
            }
            return null;
        }

        /// <summary>
        /// Maps the SQL layer type name, ignoring case, to the engine index: personalgeodatabase 0,
        /// geomedia 1, opengis 2, native 3.
        /// </summary>
        private int getType(string type)
        {
            type = type?.ToLower();
            switch (type)
            {
                case "personalgeodatabase":
                    {
                        return 0;
                    }
                case "geomedia":
                    {
                        return 1;
                    }
                case "opengis":
                    {
                        return 2;
                    }
                case "native":
                    {
                        return 3;
                    }
                default:
                    {
                        throw new Exception("Invalid SQL layer type: " + type);
                    }
            }
        }

        /// <summary>
        /// Close a layer in the PCSWMM
        /// </summary>
        /// <param name="lyrName">the name of the layer to close</param>
        public void close_layer(string lyrName)
        {
            FormMain main = AppContext.MainForm;
            TGIS_Layer lyr =  LayerHelper.FindLayerByName(main.tgis_ViewerWnd_0, lyrName);
            // The found layer is passed on even when no layer has that name, so lyr can be null
            // here.
            main.ApplyLayerOnUiThread(lyr);
        }

        /// <summary>
        /// Select features in a vector layer using a SQL statement
        /// </summary>
        /// <param name="lyrName">Name of the vector layer</param>
        /// <param name="query">A SQL statment used to selcet features</param>
        /// <param name="clearSelection">Clear previous feature selection</param>
        /// <returns>Count of the features selected</returns>
        public int select(string lyrName, string query, bool clearSelection = true)
        {
            ScriptSelect select = new ScriptSelect(lyrName, query, clearSelection);
            exec.RunScript(select);
            // ShpSelected is read after RunScript returns, because the count is only set once the
            // script has run.
            return select.ShpSelected;
        }


        /// <summary>
        /// Calculate numeric fields of a vector layer based on an expression
        /// </summary>
        /// <param name="dstField">destination field to populate the results</param>
        /// <param name="expression">An arithmetic expression relating to vector shape attributes e.g. "plt_Area*10"</param>
        public void replace(string dstField, string expression, bool replaceAll = false)
        {
            ScriptReplace replace = new ScriptReplace(dstField, expression, replaceAll);
            // replaceAll defaults to false; the choice of which shapes it covers is left to
            // ScriptReplace.
            exec.RunScript(replace);
        }

        /// <summary>
        /// Refresh the views in the mapping window
        /// </summary>
        public void refresh()
        {
            TatukGIS.NDK.WinForms.TGIS_ViewerWnd map = AppContext.MainForm.tgis_ViewerWnd_0;
            // The viewer is unlocked first, so a script that set Locked = true sees its changes
            // once it calls refresh.
            if (map.IsLocked)
                map.Unlock();
            AppContext.MainForm.RefreshViewer();
        }

        /// <summary>
        /// Lock and Unlock are only called when the state actually changes, so setting the same
        /// value twice has no effect.
        /// </summary>
        public bool Locked
        {
            set
            {
                TatukGIS.NDK.WinForms.TGIS_ViewerWnd map = AppContext.MainForm.tgis_ViewerWnd_0;
                if (value)
                {
                    if (!map.IsLocked)
                        map.Lock();
                }
                else
                {
                    if (map.IsLocked)
                        map.Unlock();
                }
            }
            get
            {
                TatukGIS.NDK.WinForms.TGIS_ViewerWnd map = AppContext.MainForm.tgis_ViewerWnd_0;
                return map.IsLocked;
            }
        }

        /// <summary>
        /// Zooms to the bounding box of the points; with none passed, points[0] throws
        /// IndexOutOfRangeException.
        /// </summary>
        public void zoom_to(params TatukGIS.NDK.TGIS_Point[] points)
        {
            double x_min = points[0].X;
            double y_min = points[0].Y;
            double x_max = points[0].X;
            double y_max = points[0].Y;
            // Each axis is tracked on its own, so (0,5) and (3,1) give the extent x 0..3, y 1..5.
            for (int i = 1; i < points.Length; ++i)
            {
                if (points[i].X > x_max)
                    x_max = points[i].X;
                if (points[i].X < x_min)
                    x_min = points[i].X;
                if (points[i].Y > y_max)
                    y_max = points[i].Y;
                if (points[i].Y < y_min)
                    y_min = points[i].Y;
            }
            // A single point, or points that share an X or a Y, give an extent with zero width or
            // height.
            TatukGIS.NDK.TGIS_Extent ext = new TatukGIS.NDK.TGIS_Extent(x_min, y_min, x_max, y_max);
            AppContext.MainForm.ZoomToExtent(ext, false);
        }

        #endregion Methods 
    }
}
