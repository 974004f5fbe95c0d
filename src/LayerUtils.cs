/*
 * Static helpers over TatukGIS layers for the main map viewer: they count and list a vector
 * layer's non-deleted or numeric fields, collect the viewer's layers with filters and a set
 * ordering, compare coordinate systems and build rectangular extents. CopyShapesToNewLayer and
 * CreateTempLayer work as a pair, copying the shapes inside an extent into a new, uniquely named
 * layer. That layer is added to the main form's viewer and tagged with TagInternal 1, the tag
 * GetViewerLayers and GetViewerVectorLayers check to leave such layers out. Several helpers read
 * AppContext.MainForm, so the main form must already exist.
 */
using TatukGIS.NDK;
using TatukGIS.NDK.WinForms;
using System.Collections.Generic;
using System.IO;
using PCSWMM.LyrProp;

internal class LayerUtils
{
    internal const string ProjectionFileExtension = ".prj";

    /// <summary>
    /// Counts fields not flagged Deleted, reading each by index through FieldInfo; a null layer or
    /// a null Fields list gives 0. Example: 5 fields with 2 deleted gives 3. It uses the same
    /// filter as GetActiveFields, so the two agree for any layer.
    /// </summary>
    internal static int CountActiveFields(TatukGIS.NDK.TGIS_LayerVector layer)
    {
        int count = 0;
        if ((layer == null ? false : layer.Fields != null))
        {
            for (int i = 0; i < layer.Fields.Count; i++)
            {
                if (!layer.FieldInfo(i).Deleted)
                {
                    count++;
                }
            }
        }
        return count;
    }

    /// <summary>
    /// Collects the names of fields typed Number or Float, in field index order. The layer and its
    /// Fields must be non-null, and no Deleted check is made, so names of fields flagged deleted
    /// are returned as well.
    /// </summary>
    public static List<string> GetNumericFieldNames(TatukGIS.NDK.TGIS_LayerVector layer)
    {
        List<string> names = new List<string>();
        for (int i = 0; i < layer.Fields.Count; i++)
        {
            TatukGIS.NDK.TGIS_FieldInfo fieldInfo = layer.FieldInfo(i);
            if ((fieldInfo.FieldType == TatukGIS.NDK.TGIS_FieldType.Number ? true : fieldInfo.FieldType == TatukGIS.NDK.TGIS_FieldType.Float))
            {
                names.Add(fieldInfo.Name);
            }
        }
        return names;
    }

    internal static Dictionary<string, int> GetFieldIndexMap(TatukGIS.NDK.TGIS_LayerVector layer)
    {
        return VectorLayerExtensions.GetFieldIndexMap(layer);
    }

    /// <summary>
    /// Returns the FieldInfo objects that CountActiveFields counts, in index order; the list is
    /// empty for a null layer or null Fields.
    /// </summary>
    internal static List<TatukGIS.NDK.TGIS_FieldInfo> GetActiveFields(TatukGIS.NDK.TGIS_LayerVector layer)
    {
        List<TatukGIS.NDK.TGIS_FieldInfo> fieldInfos = new List<TatukGIS.NDK.TGIS_FieldInfo>();
        if ((layer == null ? false : layer.Fields != null))
        {
            for (int i = 0; i < layer.Fields.Count; i++)
            {
                TatukGIS.NDK.TGIS_FieldInfo fieldInfo = layer.FieldInfo(i);
                if (!fieldInfo.Deleted)
                {
                    fieldInfos.Add(fieldInfo);
                }
            }
        }
        return fieldInfos;
    }

    /// <summary>
    /// Walks the names from the main form's GetLayerNames in their order and resolves each one in
    /// the given viewer; names that are not found and layers that are not vector layers are
    /// dropped.
    /// </summary>
    internal static List<TatukGIS.NDK.TGIS_Layer> GetVectorLayersFromProject(TatukGIS.NDK.IGIS_Viewer viewer)
    {
        TatukGIS.NDK.TGIS_Layer layer;
        List<TatukGIS.NDK.TGIS_Layer> layers = new List<TatukGIS.NDK.TGIS_Layer>();
        string[] layerNames = AppContext.MainForm.GetLayerNames();
        for (int i = 0; i < layerNames.Length; i++)
        {
            layer = VectorLayerExtensions.FindLayerByName(viewer, layerNames[i]);
            if (layer != null && layer is TatukGIS.NDK.TGIS_LayerVector)
            {
                layers.Add(layer);
            }
        }
        return layers;
    }

    /// <summary>
    /// Keeps the Active layers from GetViewerLayers called with keepOrder false, so the result runs
    /// in reverse of the viewer's item order.
    /// </summary>
    internal static List<TatukGIS.NDK.TGIS_Layer> GetActiveLayers(TatukGIS.NDK.IGIS_Viewer viewer)
    {
        List<TatukGIS.NDK.TGIS_Layer> layers = new List<TatukGIS.NDK.TGIS_Layer>();
        List<TatukGIS.NDK.TGIS_Layer> viewerLayers = LayerUtils.GetViewerLayers(viewer, false);
        for (int i = 0; i < viewerLayers.Count; i++)
        {
            if (viewerLayers[i].Active)
            {
                layers.Add(viewerLayers[i]);
            }
        }
        return layers;
    }

    /// <summary>
    /// Skips layers with an empty Path, vector layers whose TagInternal is 1 (as set by
    /// CreateTempLayer), and web tile layers; a non-vector layer with TagInternal 1 is kept.
    /// </summary>
    internal static List<TatukGIS.NDK.TGIS_Layer> GetViewerLayers(TatukGIS.NDK.IGIS_Viewer viewer, bool keepOrder)
    {
        List<TatukGIS.NDK.TGIS_Layer> layers = new List<TatukGIS.NDK.TGIS_Layer>();
        for (int i = 0; i < viewer.Items.Count; i++)
        {
            TatukGIS.NDK.TGIS_Layer layer = (TatukGIS.NDK.TGIS_Layer)viewer.Items.get_Items(i);
            if (!string.IsNullOrEmpty(layer.Path))
            {
                if (!(layer is TatukGIS.NDK.TGIS_LayerVector) || layer.TagInternal != 1)
                {
                    if (!VectorLayerExtensions.IsWebTileLayer(layer))
                    {
                        // The first kept layer is appended; later ones are appended when keepOrder
                        // is true and otherwise inserted at index 0. Example: viewer items A, B, C
                        // give A, B, C with keepOrder and C, B, A without it.
                        if (layers.Count == 0 ? true : keepOrder)
                        {
                            layers.Add(layer);
                        }
                        else
                        {
                            layers.Insert(0, layer);
                        }
                    }
                }
            }
        }
        return layers;
    }

    /// <summary>
    /// Filters like GetViewerLayers but for vector layers only, and also drops names for which the
    /// main form's IsKnownLayerName is true. There is no keepOrder flag, so the result is always in
    /// reverse viewer order.
    /// </summary>
    internal static List<TatukGIS.NDK.TGIS_LayerVector> GetViewerVectorLayers(TatukGIS.NDK.IGIS_Viewer viewer, bool skipInternal = true)
    {
        List<TatukGIS.NDK.TGIS_LayerVector> vectorLayers = new List<TatukGIS.NDK.TGIS_LayerVector>();
        FormMain mainForm = AppContext.MainForm;
        for (int i = 0; i < viewer.Items.Count; i++)
        {
            TatukGIS.NDK.TGIS_Layer layer = (TatukGIS.NDK.TGIS_Layer)viewer.Items.get_Items(i);
            if (layer is TatukGIS.NDK.TGIS_LayerVector)
            {
                TatukGIS.NDK.TGIS_LayerVector vectorLayer = (TatukGIS.NDK.TGIS_LayerVector)layer;
                if (!string.IsNullOrEmpty(vectorLayer.Path))
                {
                    // The layer is skipped only when skipInternal is true and TagInternal is 1;
                    // with skipInternal false, temporary layers are included.
                    if ((!skipInternal || vectorLayer == null ? false : vectorLayer.TagInternal == 1))
                    {
                        continue;
                    }
                    if (!VectorLayerExtensions.IsWebTileLayer(vectorLayer) && !mainForm.IsKnownLayerName(vectorLayer.Name))
                    {
                        if (vectorLayers.Count == 0)
                        {
                            vectorLayers.Add(vectorLayer);
                        }
                        else
                        {
                            vectorLayers.Insert(0, vectorLayer);
                        }
                    }
                }
            }
        }
        return vectorLayers;
    }

    /// <summary>
    /// A null or empty list gives false and a single layer gives true. Otherwise each later layer's
    /// CS is compared with the first layer's through IsSame. Null entries after the first are
    /// skipped, so [A, null, A] gives true, while [A, B] with differing systems gives false.
    /// </summary>
    internal static bool AreSameCoordinateSystem(List<TatukGIS.NDK.TGIS_Layer> layers)
    {
        if ((layers == null ? false : layers.Count > 0))
        {
            if (layers.Count < 2)
            {
                return true;
            }
            TatukGIS.NDK.TGIS_CSCoordinateSystem coordinateSystem = layers[0].CS;
            for (int i = 1; i < layers.Count; i++)
            {
                if ((layers[i] == null ? false : !coordinateSystem.IsSame(layers[i].CS)))
                {
                    return false;
                }
            }
            return true;
        }
        return false;
    }

    /// <summary>
    /// Only delegates to VectorLayerExtensions.ApplyProjectionFile; nothing else is released here.
    /// </summary>
    internal static void DisposeLayer(TatukGIS.NDK.TGIS_Layer layer)
    {
        VectorLayerExtensions.ApplyProjectionFile(layer);
    }

    /// <summary>
    /// A null coordinate system writes nothing, so no file is created at path.
    /// </summary>
    internal static void SaveCoordinateSystemAsWkt(TatukGIS.NDK.TGIS_CSCoordinateSystem coordinateSystem, string path)
    {
        if (coordinateSystem != null)
        {
            coordinateSystem.SaveAsWKTFile(path);
        }
    }

    /// <summary>
    /// Returns null when CreateTempLayer cannot get the new layer back from the viewer. Otherwise
    /// the returned layer already sits in the main viewer, tagged internal, and holds copies of the
    /// shapes whose IDs GetShapeIdsInExtent returns for the extent.
    /// </summary>
    internal static TatukGIS.NDK.TGIS_LayerVector CopyShapesToNewLayer(TatukGIS.NDK.TGIS_LayerVector layer, TatukGIS.NDK.TGIS_Extent extent)
    {
        TatukGIS.NDK.TGIS_Shape shape;
        TatukGIS.NDK.TGIS_LayerVector newLayer = LayerUtils.CreateTempLayer(layer);
        if (newLayer == null)
        {
            return null;
        }
        // The field structure is imported before any shape is added, so that CopyFields below has
        // matching fields to write into.
        newLayer.ImportStructure(layer);
        List<long> shapeIds = VectorLayerExtensions.GetShapeIdsInExtent(layer, extent);
        for (int i = 0; i < shapeIds.Count; i++)
        {
            // Each source shape is made editable and added to the new layer; the added shape is
            // made editable again before its attribute values are copied from the source shape.
            shape = layer.GetShape(shapeIds[i]);
            shape = shape.MakeEditable();
            newLayer.AddShape(shape).MakeEditable().CopyFields(shape);
        }
        return newLayer;
    }

    /// <summary>
    /// Probes viewer names starting with TempRadar, then TempRadar1, TempRadar2 and so on; if
    /// TempRadar and TempRadar1 are taken, the layer is named TempRadar2.
    /// </summary>
    private static TatukGIS.NDK.TGIS_LayerVector CreateTempLayer(TatukGIS.NDK.TGIS_LayerVector sourceLayer)
    {
        string name;
        FormMain mainForm = AppContext.MainForm;
        string baseName = "TempRadar";
        int suffix = 1;
        name = baseName;
        while (mainForm.tgis_ViewerWnd_0.Get(name) != null)
        {
            name = string.Concat(baseName, suffix.ToString());
            suffix++;
        }
        // TagInternal 1 marks the layer so that the viewer listing helpers here leave it out; its
        // CS comes from the source layer, or stays null when there is none.
        TatukGIS.NDK.TGIS_LayerVector tempLayer = new TatukGIS.NDK.TGIS_LayerVector()
        {
            Name = name,
            TagInternal = 1,
            Transparency = 60
        };
        tempLayer.CS = sourceLayer != null ? sourceLayer.CS : null;
        mainForm.AddLayerWithRefresh(tempLayer, false);
        // After the layer is added it is fetched back by name and that instance is returned; a
        // null here makes CopyShapesToNewLayer return null.
        tempLayer = (TatukGIS.NDK.TGIS_LayerVector)mainForm.tgis_ViewerWnd_0.Get(name);
        return tempLayer;
    }

    /// <summary>
    /// The layer is named after the file without its extension, and layerName is set to that name
    /// whenever a layer was created, even when the result is false. A null or non-vector layer
    /// gives false.
    /// </summary>
    internal static bool TryLoadLayerOfShapeType(string path, TatukGIS.NDK.TGIS_ShapeType shapeType, out string layerName)
    {
        bool isMatch = true;
        TatukGIS.NDK.TGIS_Layer layer = TatukGIS.NDK.TGIS_Utils.GisCreateLayer(Path.GetFileNameWithoutExtension(path), path);
        layerName = (layer != null ? layer.Name : null);
        if (layer is TatukGIS.NDK.TGIS_LayerVector)
        {
            // The layer is added to a throwaway viewer and read back by name, and the shape type
            // check runs on that instance. In both outcomes the layer is then removed and the
            // viewer disposed.
            TatukGIS.NDK.WinForms.TGIS_ViewerWnd viewer = new TatukGIS.NDK.WinForms.TGIS_ViewerWnd();
            viewer.Add((TatukGIS.NDK.TGIS_LayerAbstract)layer);
            TatukGIS.NDK.TGIS_LayerVector vectorLayer = (TatukGIS.NDK.TGIS_LayerVector)viewer.Get(layerName);
            if (vectorLayer == null)
            {
                isMatch = false;
            }
            else if (!VectorLayerExtensions.SupportsShapeType(vectorLayer, shapeType))
            {
                isMatch = false;
            }
            viewer.Delete(layerName);
            viewer.Dispose();
        }
        else
        {
            isMatch = false;
        }
        return isMatch;
    }

    /// <summary>
    /// Builds a normalized extent whatever order the corners come in; (5, 1) and (2, 4) give XMin
    /// 2, XMax 5, YMin 1 and YMax 4.
    /// </summary>
    internal static TatukGIS.NDK.TGIS_Extent CreateExtentFromPoints(TatukGIS.NDK.TGIS_Point first, TatukGIS.NDK.TGIS_Point second)
    {
        TatukGIS.NDK.TGIS_Extent extent = new TatukGIS.NDK.TGIS_Extent()
        {
            XMax = System.Math.Max(first.X, second.X),
            XMin = System.Math.Min(first.X, second.X),
            YMax = System.Math.Max(first.Y, second.Y),
            YMin = System.Math.Min(first.Y, second.Y)
        };
        return extent;
    }

    /// <summary>
    /// Twice the sum of width and height; the extent above gives (3 + 3) * 2 = 12.
    /// </summary>
    internal static double GetExtentPerimeter(TatukGIS.NDK.TGIS_Extent extent)
    {
        return (extent.XMax - extent.XMin + extent.YMax - extent.YMin) * 2;
    }
}
