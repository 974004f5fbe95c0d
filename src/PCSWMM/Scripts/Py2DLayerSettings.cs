/*
 * Gives scripts a settings object whose string properties name the map layers used by the main
 * form's mesh builder, plus calls to switch that builder on or off and to refresh its conduit
 * cells. Each getter reads a name straight from the mesh builder. Each setter returns early when
 * the name is unchanged; otherwise it passes the value to SetOneLayer or SetDEMLayer along with a
 * shape type, optional required fields and optional default styling. Those helpers treat an empty
 * value as a clear. They resolve a layer already on the map by name, or else treat the value as a
 * file path to open or create. Only after that do they pass the final layer name to the builder's
 * setter delegate. Work on the map viewer and the mesh builder goes through the main form's
 * Invoke.
 */
using IronPython.Runtime;
using System;
using System.Collections.Generic;
using System.IO;
using TatukGIS.NDK;

namespace PCSWMM.Scripts
{
    public class Py2DLayerSettings
    {
        /// <summary>
        /// Taken from AppContext in the constructor and used by every instance property and by
        /// enable and disable.
        /// </summary>
        FormMain mainForm;

        /// <summary>
        /// Each access builds a new helper object, so state held on one returned instance is not
        /// seen on the next access.
        /// </summary>
        public Py2DGeneratePoints GeneratePoints
        {
            get { return new Py2DGeneratePoints(); }
        }
        public Py2DCreateMesh CreateMesh
        {
            get { return new Py2DCreateMesh(); }
        }
        public Py2DCreateRaster CreateRaster
        {
            get { return new Py2DCreateRaster(); }
        }
        public Py2DCreateContours CreateContours
        {
            get { return new Py2DCreateContours(); }
        }

        /// <summary>
        /// The value must resolve to a polygon layer carrying the sample fields, and a newly
        /// created layer gets the cell styling. On failure an exception with localized message 1759
        /// is raised and the builder keeps its old name.
        /// </summary>
        public string BoundingLayer
        {
            get { return mainForm.ModelBridge.MeshBuilder.LayerName; }
            set
            {
                if (mainForm.ModelBridge.MeshBuilder.LayerName == value)
                {
                    return;
                }
                Py2DLayerSettings.SetOneLayer(Localizer2.GetLocalizedString("1759"), value, TGIS_ShapeType.Polygon, new Action<string>(mainForm.ModelBridge.MeshBuilder.SetBoundingLayerName), MeshBuilder.SampleFields(), new Action<TGIS_LayerVector>(MeshBuilder.StyleCellLayer));
            }
        }
        /// <summary>
        /// Point layer with the read-only fields. A layer created from a new path is styled with
        /// red markers; the elevation layer below uses blue.
        /// </summary>
        public string TwoDNodesLayer
        {
            get
            {
                return mainForm.ModelBridge.MeshBuilder.PointsLayerName;
            }
            set
            {
                if (mainForm.ModelBridge.MeshBuilder.PointsLayerName == value)
                {
                    return;
                }
                Py2DLayerSettings.SetOneLayer(Localizer2.GetLocalizedString("1763"), value, TGIS_ShapeType.Point, new Action<string>(mainForm.ModelBridge.MeshBuilder.SetPointsLayerName), MeshBuilder.ReadOnlyFields(), delegate (TGIS_LayerVector layer)
                {
                    MeshBuilder.ApplyMarkerStyle(layer, System.Drawing.Color.Red);
                });
            }
        }
        public string ElevationLayer
        {
            get
            {
                return mainForm.ModelBridge.MeshBuilder.CustomLayerName;
            }
            set
            {
                if (mainForm.ModelBridge.MeshBuilder.CustomLayerName == value)
                {
                    return;
                }
                Py2DLayerSettings.SetOneLayer(Localizer2.GetLocalizedString("1777"), value, TGIS_ShapeType.Point, new Action<string>(mainForm.ModelBridge.MeshBuilder.SetElevationsLayerName), MeshBuilder.ReadOnlyFields(), delegate (TGIS_LayerVector layer)
                {
                    MeshBuilder.ApplyMarkerStyle(layer, System.Drawing.Color.Blue);
                });
            }
        }
        /// <summary>
        /// Null fields and null styling mean only the Arc shape type is checked, and a created
        /// layer keeps default rendering.
        /// </summary>
        public string BreaklineLayer
        {
            get
            {
                return mainForm.ModelBridge.MeshBuilder.BreaklineLayerName;
            }
            set
            {
                if (mainForm.ModelBridge.MeshBuilder.BreaklineLayerName == value)
                {
                    return;
                }
                Py2DLayerSettings.SetOneLayer(Localizer2.GetLocalizedString("1332"), value, TGIS_ShapeType.Arc, new Action<string>(mainForm.ModelBridge.MeshBuilder.SetBreaklineLayerName), null, null);
            }
        }
        public string EdgeLayer
        {
            get
            {
                return mainForm.ModelBridge.MeshBuilder.EdgeLayerName;
            }
            set
            {
                if (mainForm.ModelBridge.MeshBuilder.EdgeLayerName == value)
                {
                    return;
                }
                Py2DLayerSettings.SetOneLayer(Localizer2.GetLocalizedString("1766"), value, TGIS_ShapeType.Arc, new Action<string>(mainForm.ModelBridge.MeshBuilder.SetEdgeLayerName), null, new Action<TGIS_LayerVector>(MeshBuilder.ApplyDarkRedLineStyle));
            }
        }
        public string CenterlineLayer
        {
            get
            {
                return mainForm.ModelBridge.MeshBuilder.CenterLineLayerName;
            }
            set
            {
                if (mainForm.ModelBridge.MeshBuilder.CenterLineLayerName == value)
                {
                    return;
                }
                Py2DLayerSettings.SetOneLayer(Localizer2.GetLocalizedString("1756"), value, TGIS_ShapeType.Arc, new Action<string>(mainForm.ModelBridge.MeshBuilder.SetCenterLineLayerName), null, new Action<TGIS_LayerVector>(MeshBuilder.ApplyGreenLineStyle));
            }
        }
        /// <summary>
        /// Read through GetObstructionLayerName rather than a property, both for the getter and for
        /// the unchanged-name test.
        /// </summary>
        public string ObstructionLayer
        {
            get
            {
                return mainForm.ModelBridge.MeshBuilder.GetObstructionLayerName();
            }
            set
            {
                if (mainForm.ModelBridge.MeshBuilder.GetObstructionLayerName() == value)
                {
                    return;
                }
                Py2DLayerSettings.SetOneLayer(Localizer2.GetLocalizedString("1761"), value, TGIS_ShapeType.Polygon, new Action<string>(mainForm.ModelBridge.MeshBuilder.SetObstructionLayer), MeshBuilder.OutletFields(), new Action<TGIS_LayerVector>(MeshBuilder.StyleObstructionLayer));
            }
        }
        public string DownstreamLayer
        {
            get
            {
                return mainForm.ModelBridge.MeshBuilder.OutLayerName;
            }
            set
            {
                if (mainForm.ModelBridge.MeshBuilder.OutLayerName == value)
                {
                    return;
                }
                Py2DLayerSettings.SetOneLayer(Localizer2.GetLocalizedString("1769"), value, TGIS_ShapeType.Arc, new Action<string>(mainForm.ModelBridge.MeshBuilder.SetOutLayerName), null, new Action<TGIS_LayerVector>(MeshBuilder.ApplyLineStyle));
            }
        }
        /// <summary>
        /// Requires the flow fields on an Arc layer; a created layer gets no styling.
        /// </summary>
        public string HydrographLayer
        {
            get
            {
                return mainForm.ModelBridge.MeshBuilder.ConduitLayerName;
            }
            set
            {
                if (mainForm.ModelBridge.MeshBuilder.ConduitLayerName == value)
                {
                    return;
                }
                Py2DLayerSettings.SetOneLayer(Localizer2.GetLocalizedString("1780"), value, TGIS_ShapeType.Arc, new Action<string>(mainForm.ModelBridge.MeshBuilder.SetHydrographLayerName), MeshBuilder.FlowFields(), null);
            }
        }
        public string WSELayer
        {
            get
            {
                return mainForm.ModelBridge.MeshBuilder.NodeLayerName;
            }
            set
            {
                if (mainForm.ModelBridge.MeshBuilder.NodeLayerName == value)
                {
                    return;
                }
                Py2DLayerSettings.SetOneLayer(Localizer2.GetLocalizedString("1399"), value, TGIS_ShapeType.Point, new Action<string>(mainForm.ModelBridge.MeshBuilder.SetWseLayerName), MeshBuilder.HeadFields(), null);
            }
        }
        public string InflowLayer
        {
            get
            {
                return mainForm.ModelBridge.MeshBuilder.InflowLayerName;
            }
            set
            {
                if (mainForm.ModelBridge.MeshBuilder.InflowLayerName == value)
                {
                    return;
                }
                Py2DLayerSettings.SetOneLayer(Localizer2.GetLocalizedString("10866"), value, TGIS_ShapeType.Arc, new Action<string>(mainForm.ModelBridge.MeshBuilder.SetInflowLayerName), MeshBuilder.FlowSeriesFields(), new Action<TGIS_LayerVector>(MeshBuilder.ApplyBlueLineStyle));
            }
        }
        public string ProfileLayer
        {
            get
            {
                return mainForm.ModelBridge.MeshBuilder.ProfileLayerName;
            }
            set
            {
                if (mainForm.ModelBridge.MeshBuilder.ProfileLayerName == value)
                {
                    return;
                }
                Py2DLayerSettings.SetOneLayer(Localizer2.GetLocalizedString("10872"), value, TGIS_ShapeType.Arc, new Action<string>(mainForm.ModelBridge.MeshBuilder.SetProfileLayerName), MeshBuilder.NameFields(), new Action<TGIS_LayerVector>(MeshBuilder.ApplyOrangeLineStyle));
            }
        }
        public string DownspoutsLayer
        {
            get
            {
                return mainForm.ModelBridge.MeshBuilder.GetDownspoutsLayerName();
            }
            set
            {
                if (mainForm.ModelBridge.MeshBuilder.GetDownspoutsLayerName() == value)
                {
                    return;
                }
                Py2DLayerSettings.SetOneLayer(Localizer2.GetLocalizedString("10869"), value, TGIS_ShapeType.Point, new Action<string>(mainForm.ModelBridge.MeshBuilder.SetDownspoutsLayerName), MeshBuilder.BuildingFields(), null);
            }
        }
        /// <summary>
        /// Goes through SetDEMLayer, which checks for a grid layer instead of a shape type and
        /// fields.
        /// </summary>
        public string DEMLayer
        {
            get
            {
                return mainForm.ModelBridge.MeshBuilder.DemLayerName;
            }
            set
            {
                if (mainForm.ModelBridge.MeshBuilder.DemLayerName == value)
                {
                    return;
                }
                Py2DLayerSettings.SetDEMLayer(value, new Action<string>(mainForm.ModelBridge.MeshBuilder.SetDemLayerName));
            }
        }

        /// <summary>
        /// Internal, so only code in this assembly creates instances.
        /// </summary>
        internal Py2DLayerSettings()
        {
            this.mainForm = AppContext.MainForm;
        }

        /// <summary>
        /// Resolves value as a DEM grid. Null or empty is passed through to clear the setting. A
        /// name already on the map must be a grid layer. Otherwise value must be an existing file
        /// that FormFloodTransect.AddDemLayer loads on the form's thread. A missing file raises
        /// message 1924 with the value; a non-grid layer raises message 6631.
        /// </summary>
        internal static void SetDEMLayer(string value, Action<string> setDEMLayer)
        {
            FormMain formMain_ = AppContext.MainForm;
            if (string.IsNullOrEmpty(value))
            {
                setDEMLayer(value);
                return;
            }
            TGIS_Layer tgis_Layer = VectorLayerExtensions.FindLayerByName(formMain_.MapViewer, value);
            if (tgis_Layer != null)
            {
                if (!TransectManager2.IsGridLayer(VectorLayerExtensions.FindLayerByName(formMain_.MapViewer, value)))
                {
                    throw new Exception(Localizer2.GetLocalizedString("6631"));
                }
                // Stores the found layer's own Name, not the raw value.
                setDEMLayer(tgis_Layer.Name);
                return;
            }
            else
            {
                string lyrName = null;
                if (System.IO.File.Exists(value))
                {
                    // Invoke waits for the delegate to return, so lyrName has been written, or
                    // left null, by the time it is tested below.
                    formMain_.Invoke(new Action(() =>
                    {
                        string str;
                        if (FormFloodTransect.AddDemLayer(value, out str))
                        {
                            lyrName = str;
                        }
                    }));
                    // If loading fails, nothing is set and an exception is raised.
                    if (lyrName != null)
                    {
                        setDEMLayer(lyrName);
                        return;
                    }
                    throw new Exception(Localizer2.GetLocalizedString("6631"));
                }
                else
                {
                    // The value is neither a loaded layer name nor an existing file.
                    throw new Exception(string.Format(Localizer2.GetLocalizedString("1924"), value));
                }
            }
        }

        /// <summary>
        /// Shared setter path for vector layers. A name already on the map is checked in place;
        /// anything else is treated as a file path for openOrCreateLayer. Both routes run
        /// checkLayer with the same shape type and fields, so setLayer only ever receives a layer
        /// that passed. A null lyrProps skips the field check. setLayerDefaultRendering reaches
        /// only files created by openOrCreateLayer.
        /// </summary>
        internal static void SetOneLayer(string errMsg, string value, TGIS_ShapeType shapeType, Action<string> setLayer, FieldCatalog.FieldDefinition[] lyrProps = null, Action<TGIS_LayerVector> setLayerDefaultRendering = null)
        {
            FormMain formMain_ = AppContext.MainForm;
            if (string.IsNullOrEmpty(value))
            {
                setLayer(value);
                return;
            }
            // The lookup by name comes first, so a value that is both a map layer name and a file
            // path resolves to the map layer.
            if (VectorLayerExtensions.FindLayerByName(formMain_.MapViewer, value) != null)
            {
                if (!Py2DLayerSettings.checkLayer(formMain_, value, shapeType, lyrProps))
                {
                    throw new Exception(errMsg);
                }
                setLayer(value);
                return;
            }
            else
            {
                // Applies to a new or opened layer. If it then fails the check, nothing is set and
                // errMsg is thrown, as in the branch above.
                string ourLyr = Py2DLayerSettings.openOrCreateLayer(formMain_, value, shapeType, errMsg, setLayerDefaultRendering);
                // Null here means the path had no directory or no extension, or the import did not
                // produce a layer.
                if (ourLyr != null)
                {
                    if (!Py2DLayerSettings.checkLayer(formMain_, ourLyr, shapeType, lyrProps))
                    {
                        throw new Exception(errMsg);
                    }
                    setLayer(ourLyr);
                    return;
                }
                else
                {
                    throw new Exception(string.Format(Localizer2.GetLocalizedString("1924"), value));
                }
            }
        }

        /// <summary>
        /// Returns true only when the name resolves to a vector layer that is not a system layer,
        /// has the required fields when props is given, and supports shapeType. A name that matches
        /// nothing, or matches a non-vector layer, leaves result false. CheckSystemLayer throws
        /// rather than returning false, and Invoke passes that exception on to the caller.
        /// </summary>
        private static bool checkLayer(FormMain mainForm, string lyrName, TGIS_ShapeType shapeType, FieldCatalog.FieldDefinition[] props)
        {
            bool result = false;
            mainForm.Invoke(new Action(() =>
            {
                if (VectorLayerExtensions.FindLayerByName(mainForm.MapViewer, lyrName) is TGIS_LayerVector layer)
                {
                    CheckSystemLayer(layer);
                    if (props != null && !MeshBuilder.HasRequiredFields(layer, shapeType, props))
                    {
                        result = false;
                        return;
                    }
                    result = VectorLayerExtensions.SupportsShapeType(layer, shapeType);
                }
            }));
            return result;
        }

        /// <summary>
        /// Rejects any PcswmmVectorLayer by throwing. The message names EPANET2 or SWMM5, depending
        /// on the engine the main form reports.
        /// </summary>
        internal static void CheckSystemLayer(TGIS_LayerVector layer)
        {
            if (layer is PcswmmVectorLayer)
            {
                if (AppContext.MainForm.IsEpanetEngine())
                    throw new Exception("Cannot use EPANET2 layer: " + layer.Name);
                else
                    throw new Exception("Cannot use SWMM5 layer: " + layer.Name);
            }
        }

        /// <summary>
        /// Turns a file path into a map layer name. An existing file must load as shapeType. If the
        /// viewer already holds a layer with the loaded name, that layer is reused only when its
        /// path equals filepath (trimmed, case-insensitive) and it supports the shape type;
        /// otherwise the file is added to the map. A missing file is created through
        /// MeshBuilder.ImportShapeFile. Returns null when no layer results.
        /// </summary>
        private static string openOrCreateLayer(FormMain mainForm, string filepath, TGIS_ShapeType shapeType, string errMsg, Action<TGIS_LayerVector> setLayerDefaultRendering = null)
        {
            string lyrName = null;
            if (File.Exists(filepath))
            {
                // The object array supplies path, type and message in that order. The delegate's
                // string result comes back as object and is cast back.
                string result = mainForm.Invoke(new Func<string, TGIS_ShapeType, string, string>(delegate (string path, TGIS_ShapeType type, string message)
                {
                    if (!LayerUtils.TryLoadLayerOfShapeType(path, type, out lyrName))
                    {
                        throw new Exception(message);
                    }
                    // The name written by TryLoadLayerOfShapeType is looked up on the viewer to
                    // see whether a layer of that name is already loaded.
                    object obj = mainForm.MapViewer.Get(lyrName);
                    string result2;
                    if (obj != null)
                    {
                        TGIS_LayerVector tgis_LayerVector2 = obj as TGIS_LayerVector;
                        if (tgis_LayerVector2 != null && AppHelpers.EqualsIgnoreCaseTrimmed(filepath, tgis_LayerVector2.Path))
                        {
                            if (!VectorLayerExtensions.SupportsShapeType(tgis_LayerVector2, type))
                            {
                                throw new Exception(message);
                            }
                            result2 = lyrName;
                        }
                        else
                        {
                            // A different layer already holds this name, so the file is not added;
                            // the error names that layer.
                            throw new Exception(string.Format(Localizer2.GetLocalizedString("228"), lyrName));
                        }
                    }
                    else
                    {
                        // Not on the map yet: the file is added, and the name assigned by the main
                        // form replaces the one from the load attempt.
                        lyrName = mainForm.AddLayerFromFile(path, false);
                        result2 = lyrName;
                    }
                    return result2;
                }), new object[]
                {
                    filepath,
                    shapeType,
                    errMsg
                }) as string;
                if (result != null)
                {
                    return result;
                }
            }
            else
            {
                // fileName holds the directory part and filters the extension, and both must be
                // non-empty. For example, "edges.shp" has an empty directory and "data\edges" has
                // no extension, so neither is created and null is returned.
                string fileName = Path.GetDirectoryName(filepath);
                string filters = Path.GetExtension(filepath);
                if (!string.IsNullOrEmpty(fileName) && !string.IsNullOrEmpty(filters))
                {
                    mainForm.Invoke(new Action(() =>
                    {
                        ProjectFile.EnsureDirectory(fileName, false);
                        TGIS_LayerVector tgis_LayerVector2;
                        if (MeshBuilder.ImportShapeFile(shapeType, filepath, null, out tgis_LayerVector2, false))
                        {
                            lyrName = tgis_LayerVector2.Name;
                            // Styling applies only to layers created here; files opened above keep
                            // their own rendering.
                            if (setLayerDefaultRendering != null)
                            {
                                setLayerDefaultRendering(tgis_LayerVector2);
                            }
                        }
                    }));
                    // Still null if ImportShapeFile returned false.
                    return lyrName;
                }
            }
            return null;
        }

        /// <summary>
        /// Does nothing when already enabled. The bounding layer and the points layer must both be
        /// named. Only after both checks pass is the flag set, the cell layer ensured on the form's
        /// thread and a project refresh requested.
        /// </summary>
        public void enable()
        {
            if (mainForm.ModelBridge.MeshBuilder.IsEnabled)
            {
                return;
            }
            if (string.IsNullOrEmpty(mainForm.ModelBridge.MeshBuilder.LayerName))
            {
                string arg = Localizer2.GetLocalizedString("1719");
                string text = Localizer2.GetLocalizedString("1703");
                // The label is lower-cased and loses its last character, so "Abc:" becomes "abc"
                // before it is put into message 1719.
                text = text.ToLower().Substring(0, text.Length - 1);
                throw new Exception(string.Format(arg, text));
            }
            if (string.IsNullOrEmpty(mainForm.ModelBridge.MeshBuilder.PointsLayerName))
            {
                string arg2 = Localizer2.GetLocalizedString("1719");
                string text2 = Localizer2.GetLocalizedString("1704");
                text2 = text2.ToLower().Substring(0, text2.Length - 1);
                throw new Exception(string.Format(arg2, text2));
            }
            mainForm.ModelBridge.MeshBuilder.IsEnabled = true;
            mainForm.Invoke(new Action(() =>
            {
                mainForm.GetMeshBuilder().EnsureCellLayer();
            }));
            mainForm.CurrentProject.RequestRefresh();
        }

        /// <summary>
        /// Does nothing when already disabled. ProcessCellLayer runs on the form's thread with a
        /// callback that writes its messages to the scripts form output. The flag is cleared and a
        /// refresh requested only after that call returns, so if it throws the builder stays
        /// enabled.
        /// </summary>
        public void disable(bool delete_2d_entities = true)
        {
            if (!mainForm.ModelBridge.MeshBuilder.IsEnabled)
            {
                return;
            }
            // The mapping is inverted: true gives mode 0 and false gives mode 1.
            int delete_2d_entities2 = delete_2d_entities ? 0 : 1;
            Action<string> arg = delegate (string message)
            {
                mainForm.ScriptsForm().WriteOutput(message);
            };
            mainForm.Invoke(new Action<int, Action<string>>(delegate (int mode, Action<string> output)
            {
                mainForm.GetMeshBuilder().ProcessCellLayer(mode, output);
            }), new object[]
            {
                delete_2d_entities2,
                arg
            });
            mainForm.ModelBridge.MeshBuilder.IsEnabled = false;
            mainForm.CurrentProject.RequestRefresh();
        }

        /// <summary>
        /// A .NET List&lt;PyEntity&gt; is used as is, any other non-null script value is converted
        /// with PCSWMMpy.GetArray, and null is passed on unchanged. The method returns without
        /// effect when there is no main form or no mesh builder.
        /// </summary>
        public void update_2d_conduits_cells(object list_of_conduits = null)
        {
            // Reads AppContext again instead of using the instance field, which this local
            // shadows.
            FormMain mainForm = AppContext.MainForm;
            if (mainForm == null)
            {
                return;
            }
            List<PyEntity> selectedConduits = null;
            if (list_of_conduits is List<PyEntity> conduits)
            {
                selectedConduits = conduits;
            }
            else if (list_of_conduits != null)
            {
                selectedConduits = PCSWMMpy.GetArray<PyEntity>(list_of_conduits);
            }
            mainForm.Invoke(new Action(() =>
            {
                mainForm.GetMeshBuilder()?.RefreshLinkRecords(selectedConduits);
            }));
        }
    }
}
