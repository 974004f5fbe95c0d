/*
 * Extension helpers over TatukGIS layers, viewers and params sections that the rest of the
 * application calls for field schema work, shape-id collection, selection, spatial search, naming,
 * raster sampling, layer ordering and style sections. Most vector helpers share one pattern: take
 * a uid snapshot from AppHelpers.GetAllShapeIds, then fetch each shape with
 * GetShape(uid).MakeEditable() before reading or writing it. Id queries run through layer.Loop
 * enumerations with an extent, an optional query and an optional shape relation, and they return
 * whatever was collected when an exception is printed and swallowed. Field metadata is read
 * through a LayerFieldConfig cached in layer.UserObject, and several helpers depend on application
 * state held by AppContext.MainForm. Many methods catch every exception and return false, null or
 * an empty list rather than throwing.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using PCSWMM;
using PCSWMM.LyrProp;
using PCSWMM.Utility;
using TatukGIS.NDK;
using TatukGIS.RTL;

/// <summary>
/// Static holder for the helpers; apart from three private helpers, each method is an extension on
/// a layer, viewer, shape type or params section.
/// </summary>
internal static class VectorLayerExtensions
{
    /// <summary>
    /// FindField returns a negative index for a name the layer does not hold, so any index of zero
    /// or more counts as present.
    /// </summary>
    internal static bool HasField(this TGIS_LayerVector layer, string fieldName)
    {
        return layer.FindField(fieldName) >= 0;
    }

    /// <summary>
    /// Only Float and Number field types count as numeric; a field of any other TGIS_FieldType, or
    /// a missing field, gives false.
    /// </summary>
    internal static bool HasNumericField(this TGIS_LayerVector layer, string fieldName)
    {
        int fieldIndex = layer.FindField(fieldName);
        if (fieldIndex < 0)
        {
            return false;
        }
        TGIS_FieldInfo fieldInfo = layer.FieldInfo(fieldIndex);
        if (fieldInfo.FieldType != TGIS_FieldType.Float && fieldInfo.FieldType != TGIS_FieldType.Number)
        {
            return false;
        }
        return true;
    }

    /// <summary>
    /// Scans every shape for the field's value. The first value seeds both bounds, so the
    /// MaxValue/MinValue sentinels only survive when false is returned. Example: values 4, -2, 9
    /// give min -2 and max 9.
    /// </summary>
    internal static bool GetNumericFieldRange(this TGIS_LayerVector layer, string fieldName, out double min, out double max)
    {
        min = double.MaxValue;
        max = double.MinValue;
        // A missing or non-numeric field returns false with the sentinels still in min and max.
        if (!layer.HasNumericField(fieldName))
        {
            return false;
        }
        List<long> ids = AppHelpers.GetAllShapeIds(layer);
        if (ids.Count > 0)
        {
            for (int i = 0; i < ids.Count; i++)
            {
                // Each value is read from the editable copy of the shape, as in the other
                // per-shape loops in this class.
                double value = AppHelpers.GetShapeFieldDouble(layer.GetShape(ids[i]).MakeEditable(), fieldName);
                if (i == 0)
                {
                    min = value;
                    max = value;
                    continue;
                }
                min = Math.Min(min, value);
                max = Math.Max(max, value);
            }
            return true;
        }
        // A layer with no shapes also returns false, so callers cannot tell an empty layer from a
        // missing field.
        return false;
    }

    /// <summary>
    /// Delegates to LayerFieldConfig, which returns the TField entries tied to the given attribute
    /// name.
    /// </summary>
    public static List<TField> GetMatchingTFields(this TGIS_LayerVector layer, string fieldName)
    {
        return LayerFieldConfig.GetFieldsByAttribute(layer, fieldName);
    }

    /// <summary>
    /// Prefers the fixed label value and falls back to the label field name when the value is null
    /// or empty.
    /// </summary>
    internal static string GetLabelText(this TGIS_ParamsSectionVector section)
    {
        string labelText = section.Labels.Value;
        if (string.IsNullOrEmpty(labelText))
        {
            labelText = section.Labels.Field;
        }
        // The IndexOf test runs before labelText[0], so the index is only read on text at least
        // two characters long. Only text starting with ':' has literal backslash-n pairs turned
        // into CRLF; ":A\nB" becomes ":A", a line break, then "B".
        if (labelText != null && labelText.IndexOf("\\n") >= 0 && labelText[0] == ':')
        {
            labelText = labelText.Replace("\\n", "\r\n");
        }
        return labelText;
    }

    /// <summary>
    /// Grows the list one Add at a time or shrinks it from the end until ParamsList.Count equals
    /// count; an equal count leaves the list unchanged.
    /// </summary>
    internal static void ResizeParamsList(this TGIS_Layer layer, int count)
    {
        if (layer.ParamsList.Count < count)
        {
            do
            {
                layer.ParamsList.Add();
            }
            while (layer.ParamsList.Count != count);
            return;
        }
        if (layer.ParamsList.Count > count)
        {
            do
            {
                // Delete takes no index, so the last section is selected first and then removed on
                // each pass.
                layer.ParamsList.Selected = layer.ParamsList.Count - 1;
                layer.ParamsList.Delete();
            }
            while (layer.ParamsList.Count != count);
        }
    }

    /// <summary>
    /// For application vector layers this only adjusts X/Y decimals; for other file-backed layers
    /// it writes the coordinate system as WKT beside the data file. Every exception is swallowed,
    /// so a failed write leaves no trace.
    /// </summary>
    internal static void ApplyProjectionFile(this TGIS_Layer layer)
    {
        try
        {
            if (layer != null && layer.CS != null)
            {
                PcswmmVectorLayer swmmLayer = layer as PcswmmVectorLayer;
                if (swmmLayer != null)
                {
                    // Six coordinate decimals are applied only under a geographic CS, and only to
                    // a SubcatchmentLayer named "ARM Subcatchments", a NodeLayer or a
                    // SubcatchLayer.
                    if (layer.CS is TGIS_CSGeographicCoordinateSystem && ((layer is SubcatchmentLayer && layer.Name == "ARM Subcatchments") || layer is NodeLayer || layer is SubcatchLayer))
                    {
                        SetCoordinateDecimals(swmmLayer);
                    }
                    // Any PcswmmVectorLayer returns here, so no .prj file is ever written for one.
                    return;
                }
                string path = layer.Path;
                if (string.IsNullOrEmpty(path))
                {
                    return;
                }
                // Layers whose Path is not an existing file are skipped before any file is
                // written.
                if (!File.Exists(path))
                {
                    return;
                }
                string prjPath;
                // Shapefiles replace the extension while other formats append it:
                // "C:\data\roads.shp" gives "C:\data\roads.prj", "C:\data\dem.tif" gives
                // "C:\data\dem.tif.prj".
                if (layer is TGIS_LayerSHP)
                {
                    prjPath = Path.ChangeExtension(path, ".prj");
                }
                else
                {
                    prjPath = path + ".prj";
                }
                LayerUtils.SaveCoordinateSystemAsWkt(layer.CS, prjPath);
                if (layer is TGIS_LayerADF)
                {
                    // For ADF layers, a prj.adf file in the same folder as Path is deleted after
                    // the .prj is written.
                    string adfPrjPath = Path.GetDirectoryName(path) + "\\prj.adf";
                    if (File.Exists(adfPrjPath))
                    {
                        File.Delete(adfPrjPath);
                    }
                }
                return;
            }
        }
        catch
        {
        }
    }

    /// <summary>
    /// Builds a case-insensitive map from shape name to uid. Empty names are skipped and the first
    /// shape with a name wins: uid 3 "J1" then uid 7 "j1" yields only "J1" mapped to 3.
    /// </summary>
    internal static Dictionary<string, long> BuildShapeNameIndex(this TGIS_LayerVector layer)
    {
        Dictionary<string, long> uidsByName = new Dictionary<string, long>(StringComparer.InvariantCultureIgnoreCase);
        List<long> ids = AppHelpers.GetAllShapeIds(layer);
        for (int i = 0; i < ids.Count; i++)
        {
            TGIS_Shape shape = layer.GetShape(ids[i]).MakeEditable();
            string name = ((shape == null) ? null : ShapeExtensions.GetName(shape));
            if (!string.IsNullOrEmpty(name) && !uidsByName.ContainsKey(name))
            {
                uidsByName.Add(name, ids[i]);
            }
        }
        return uidsByName;
    }

    /// <summary>
    /// Always adds the column to the layer schema, then either registers the TField with the
    /// layer's field config or copies its properties onto the config entry that already has that
    /// name. A null layer or field does nothing.
    /// </summary>
    internal static void AddOrMergeField(this TGIS_LayerVector layer, TField field)
    {
        if (layer != null && field != null)
        {
            layer.AddField(field.Name, field.FieldType, field.Width, field.Decimal);
            LayerFieldConfig config = layer.GetOrCreateLayerWrapper();
            TField existing = config.FindFieldAny(field.Name);
            if (existing == null)
            {
                config.AddFieldIfMissing(field);
                return;
            }
            existing.CopyPropertiesFrom(field);
            return;
        }
    }

    /// <summary>
    /// True only for InfiltrationLayer instances.
    /// </summary>
    internal static bool IsCustomVectorLayer(this TGIS_LayerVector layer)
    {
        return layer is InfiltrationLayer;
    }

    /// <summary>
    /// True only when every bit of flags is set in shapeType; flags Point tested against Point|Arc
    /// is true, while Point|Polygon is false unless Polygon is also set. An empty flags value
    /// always gives true.
    /// </summary>
    internal static bool HasShapeTypeFlags(this TGIS_ShapeType shapeType, TGIS_ShapeType flags)
    {
        return (shapeType & flags) == flags;
    }

    /// <summary>
    /// Creates a one-part point shape in this layer at the centroid of source and returns its
    /// editable form; source must not be null.
    /// </summary>
    internal static TGIS_Shape CreateCentroidShape(this TGIS_LayerVector layer, TGIS_Shape source)
    {
        TGIS_Shape shape = layer.CreateShape(TGIS_ShapeType.Point);
        // The geometry edits are bracketed by Lock(Extent) and Unlock, with Reset clearing any
        // geometry before the part and point are added.
        shape.Lock(TGIS_Lock.Extent);
        shape.Reset();
        shape.AddPart();
        shape.AddPoint(source.Centroid());
        shape.Unlock();
        return shape.MakeEditable();
    }

    /// <summary>
    /// Null layers give false; otherwise tests that the Point bit is set in DefaultShapeType.
    /// </summary>
    internal static bool HasDefaultPointType(this TGIS_LayerVector layer)
    {
        if (layer != null && (layer.DefaultShapeType & TGIS_ShapeType.Point) == TGIS_ShapeType.Point)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Despite the name, this tests the Polygon bit of DefaultShapeType; null layers give false.
    /// </summary>
    internal static bool HasDefaultShapeBit32(this TGIS_LayerVector layer)
    {
        if (layer != null && (layer.DefaultShapeType & TGIS_ShapeType.Polygon) == TGIS_ShapeType.Polygon)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Despite the name, this tests the Arc bit of DefaultShapeType; null layers give false.
    /// </summary>
    internal static bool HasDefaultShapeBit16(this TGIS_LayerVector layer)
    {
        if (layer != null && (layer.DefaultShapeType & TGIS_ShapeType.Arc) == TGIS_ShapeType.Arc)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// General form of the checks above: all bits of shapeType must be set in DefaultShapeType, and
    /// a null layer gives false.
    /// </summary>
    internal static bool HasDefaultShapeType(this TGIS_LayerVector layer, TGIS_ShapeType shapeType)
    {
        if (layer != null && (layer.DefaultShapeType & shapeType) == shapeType)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Uses the configured TField's FracDigits only when that field exists and is numeric; anything
    /// else falls back to 3 decimals.
    /// </summary>
    internal static int GetFieldDecimals(this TGIS_LayerVector layer, string fieldName)
    {
        TField field = TField.FindField(layer, fieldName);
        if (field != null && field.IsNumeric)
        {
            return field.FracDigits;
        }
        return 3;
    }

    /// <summary>
    /// Finds a companion file for the layer's data. GeoPackage table layers use their database
    /// path, others use layer.Path.
    /// </summary>
    internal static bool TryFindSupportFile(this TGIS_LayerVector layer, out string supportFile)
    {
        string path;
        if (IsGpkgTableLayer(layer))
        {
            path = GetLayerSourcePath(layer);
        }
        else
        {
            path = layer.Path;
        }
        FormMain mainForm = AppContext.MainForm;
        // Under the SWMM engine with the mesh builder selected, the layers named KeySubcatchArea
        // or GraphSection use the scenario path from gclass1_0 instead. supportFile is set even
        // when that file is missing, and the result reports whether it exists.
        if (mainForm != null && mainForm.IsSwmmEngine() && mainForm.GetMeshBuilder().IsSelected && (layer.Name == mainForm.GetMeshBuilder().KeySubcatchArea || layer.Name == mainForm.GetMeshBuilder().GraphSection))
        {
            supportFile = mainForm.gclass1_0.GetScenarioTsbPath(path);
            return File.Exists(supportFile);
        }
        supportFile = null;
        // Extensions in FileType.SupportExt are tried in order and the first existing file wins.
        // The inequality test stops the layer's own file from matching when its extension is in
        // the list.
        for (int i = 0; i < FileType.SupportExt.Length; i++)
        {
            string supportPath = Path.ChangeExtension(path, FileType.SupportExt[i]);
            if (File.Exists(supportPath) && supportPath != path)
            {
                supportFile = supportPath;
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Copies the shape type of the first shape found into DefaultShapeType; a null or empty layer
    /// is left unchanged.
    /// </summary>
    internal static void SyncDefaultShapeType(this TGIS_LayerVector layer)
    {
        TGIS_Shape shape = ((layer == null) ? null : layer.FindFirst());
        if (shape != null)
        {
            layer.DefaultShapeType = shape.ShapeType;
        }
    }

    /// <summary>
    /// Deletes the SQLite "-wal" and "-shm" sidecar files beside databasePath. An error is written
    /// to the console, and a failure on the -wal file skips the -shm delete.
    /// </summary>
    internal static void DeleteSqliteSidecarFiles(this TGIS_LayerSqlGpkgSqlite layer, string databasePath)
    {
        try
        {
            string path = databasePath + "-wal";
            if (File.Exists(path))
            {
                File.Delete(path);
            }
            path = databasePath + "-shm";
            if (File.Exists(path))
            {
                File.Delete(path);
            }
        }
        catch (Exception ex)
        {
            Console.WriteLine(ex.Message);
        }
    }

    /// <summary>
    /// Application vector layers copy attributes through their own CopyShapeFields; other layers
    /// use the library's CopyFields.
    /// </summary>
    internal static void CopyShapeAttributes(this TGIS_LayerVector layer, TGIS_Shape source, TGIS_Shape target)
    {
        if (layer is PcswmmVectorLayer)
        {
            (layer as PcswmmVectorLayer).CopyShapeFields(source, target);
            return;
        }
        target.CopyFields(source);
    }

    /// <summary>
    /// Adds the column only when its layer field name is absent, then writes value into every
    /// shape. An existing column keeps its data. Exceptions are swallowed, so a failure mid-loop
    /// leaves only some shapes filled.
    /// </summary>
    internal static void AddFieldFromDefinition(this TGIS_LayerVector layer, FieldCatalog.FieldDefinition definition, string value)
    {
        try
        {
            Dictionary<string, int> fieldIndexes = LayerUtils.GetFieldIndexMap(layer);
            string fieldName = definition.GetLayerFieldName();
            if (!fieldIndexes.ContainsKey(fieldName))
            {
                layer.AddField(fieldName, definition.LayerFieldType, definition.FieldWidth, definition.FieldDecimals);
                List<long> ids = AppHelpers.GetAllShapeIds(layer);
                for (int i = 0; i < ids.Count; i++)
                {
                    layer.GetShape(ids[i]).MakeEditable().SetField(fieldName, value);
                }
            }
        }
        catch
        {
        }
    }

    /// <summary>
    /// Only grid images qualify. An inverted range triggers one Recalculate, and then a strict Min
    /// &lt; Max test is applied, so a flat grid with Min == Max gives false.
    /// </summary>
    internal static bool HasValidHeightRange(this TGIS_LayerPixel layer)
    {
        if (layer.IsGridImage)
        {
            if (layer.MaxHeight < layer.MinHeight)
            {
                layer.Recalculate();
            }
            if (layer.MinHeight < layer.MaxHeight)
            {
                return true;
            }
            return false;
        }
        return false;
    }

    /// <summary>
    /// True for pixel layers flagged as grid images; other layers give false.
    /// </summary>
    internal static bool IsGridImageLayer(this TGIS_Layer layer)
    {
        if (layer is TGIS_LayerPixel pixelLayer && pixelLayer.IsGridImage)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// True only for an application vector layer whose name is exactly "2D cells", compared
    /// case-sensitively.
    /// </summary>
    internal static bool Is2DCellsLayer(this TGIS_Layer layer)
    {
        if (layer is PcswmmVectorLayer && layer.Name == "2D cells")
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// True for any PcswmmVectorLayer, with no check on its name.
    /// </summary>
    internal static bool IsCellLayerType(this TGIS_Layer layer)
    {
        return layer is PcswmmVectorLayer;
    }

    /// <summary>
    /// Inverts IsSelected on every shape, so selected shapes become unselected and the rest become
    /// selected.
    /// </summary>
    internal static void ToggleSelection(this TGIS_LayerVector layer)
    {
        List<long> ids = AppHelpers.GetAllShapeIds(layer);
        for (int i = 0; i < ids.Count; i++)
        {
            TGIS_Shape shape = layer.GetShape(ids[i]).MakeEditable();
            shape.IsSelected = !shape.IsSelected;
        }
    }

    /// <summary>
    /// Runs transect sampling for a transect or SWMM transect layer and returns at once for any
    /// other layer.
    /// </summary>
    internal static void ReportSelectionResult(this TGIS_LayerVector layer, List<long> ids)
    {
        FormMain mainForm = AppContext.MainForm;
        bool isSwmmTransect = mainForm.GetTransectManager().IsSwmmTransectLayer(layer);
        if (!(mainForm.GetTransectManager().IsTransectLayer(layer) || isSwmmTransect))
        {
            return;
        }
        // Shapes whose flag field holds neither YES nor NO are set to "YES" before sampling
        // starts.
        List<long> unflaggedIds = GetUnflaggedShapeIds(layer);
        ConduitProfile.SetFieldOnLayer(layer, unflaggedIds, "YES");
        bool applyToSelection = mainForm.GetTransectManager().ApplyToSelection;
        // ApplyToSelection is forced on for the sampling run and restored in finally, even when
        // sampling throws.
        try
        {
            mainForm.GetTransectManager().ApplyToSelection = true;
            TransectSampler sampler = new TransectSampler();
            // With null ids the sampler runs over the whole layer, found by name; otherwise it
            // samples only the given uids.
            if (ids == null)
            {
                sampler.RunSampling(false, isSwmmTransect ? mainForm.GetTransectManager().SwmmTransectLayerName : mainForm.GetTransectManager().TransectLayerName);
            }
            else
            {
                sampler.StartSampling(ids, layer);
            }
        }
        finally
        {
            mainForm.GetTransectManager().ApplyToSelection = applyToSelection;
        }
    }

    /// <summary>
    /// Collects uids whose value in the second TransectManager2 field is neither YES nor NO after
    /// trimming and ignoring case: " yes " counts as flagged, while "" or "maybe" does not.
    /// </summary>
    private static List<long> GetUnflaggedShapeIds(TGIS_LayerVector layer)
    {
        string name = TransectManager2.TransectFields()[1].ShortName;
        List<long> ids = new List<long>();
        List<long> allIds = AppHelpers.GetAllShapeIds(layer);
        for (int i = 0; i < allIds.Count; i++)
        {
            string value = AppHelpers.GetShapeFieldString(layer.GetShape(allIds[i]).MakeEditable(), name);
            if (!AppHelpers.EqualsIgnoreCaseTrimmed(value, "YES") && !AppHelpers.EqualsIgnoreCaseTrimmed(value, "NO"))
            {
                ids.Add(allIds[i]);
            }
        }
        return ids;
    }

    /// <summary>
    /// Acts only while the mesh builder is selected. It fills missing Name values with prefix "HG"
    /// on the KeySubcatchArea layer and "WSE" on the GraphSection layer, comparing layer names
    /// trimmed and case-insensitively. Other layers are left alone.
    /// </summary>
    internal static void AssignDefaultNames(this TGIS_LayerVector layer)
    {
        FormMain mainForm = AppContext.MainForm;
        if (mainForm.GetMeshBuilder().IsSelected)
        {
            if (AppHelpers.EqualsIgnoreCaseTrimmed(layer.Name, mainForm.GetMeshBuilder().KeySubcatchArea))
            {
                layer.AssignMissingNames("Name", "HG");
            }
            else if (AppHelpers.EqualsIgnoreCaseTrimmed(layer.Name, mainForm.GetMeshBuilder().GraphSection))
            {
                layer.AssignMissingNames("Name", "WSE");
            }
        }
    }

    /// <summary>
    /// valueCounts holds the distinct Name values as keys, compared case-insensitively. When their
    /// count equals the shape count, nothing is changed.
    /// </summary>
    private static void AssignMissingNames(this TGIS_LayerVector layer, string fieldName, string prefix)
    {
        Dictionary<string, int> valueCounts = layer.BuildValueCounts(fieldName);
        List<long> ids = AppHelpers.GetAllShapeIds(layer);
        List<TField> fields = LayerFieldConfig.GetFieldsByAttribute(layer, fieldName);
        if (valueCounts.Count == ids.Count)
        {
            return;
        }
        for (int i = 0; i < ids.Count; i++)
        {
            TGIS_Shape shape = layer.GetShape(ids[i]).MakeEditable();
            string value = AppHelpers.GetShapeFieldString(shape, fieldName);
            // Only shapes whose current value is not a key in valueCounts get a generated name;
            // which values become keys is decided by FormTransect.AddFirstIndex.
            if (!valueCounts.ContainsKey(value))
            {
                value = GetUniqueName(prefix, valueCounts);
                // The new name is registered at once, so the next generated name differs from it.
                // With HG1 and HG2 taken, the next shape gets HG3 and the one after gets HG4.
                valueCounts.Add(value, i);
                shape.SetField(fieldName, value);
                if (fields != null && fields.Count > 0)
                {
                    // Expression fields tied to Name are re-evaluated so that values derived from
                    // the new name stay in step.
                    ShapeExtensions.ApplyExpressionFields(shape, fields);
                }
            }
        }
    }

    /// <summary>
    /// Tries prefix+1, prefix+2 and so on, returning the first name that is not a key of usedNames.
    /// With "WSE1" and "WSE2" used, this returns "WSE3".
    /// </summary>
    private static string GetUniqueName(string prefix, Dictionary<string, int> usedNames)
    {
        int suffix = 1;
        string name;
        for (name = prefix + suffix; usedNames.ContainsKey(name); name = prefix + suffix)
        {
            suffix++;
        }
        return name;
    }

    /// <summary>
    /// Builds the path of the layer's settings file. GeoPackage tables give
    /// "&lt;database&gt;.&lt;layer&gt;.ini", file geodatabase layers give
    /// "&lt;path&gt;.&lt;layer&gt;.ini", and all others give "&lt;path&gt;.ini", for example
    /// "C:\m\roads.shp.ini".
    /// </summary>
    internal static string GetIniFileName(this TGIS_Layer layer)
    {
        string settingsName;
        if (layer.IsGpkgTableLayer())
        {
            settingsName = $"{(layer.CustomData as TStrings).get_Strings(0)}.{layer.Name}";
        }
        else
        {
            settingsName = layer.Path;
            if (layer.IsGeodatabaseLayer())
            {
                settingsName = settingsName + "." + layer.Name;
            }
        }
        settingsName += ".ini";
        return settingsName;
    }

    /// <summary>
    /// WMTS layers count only when their Path contains a CR or LF after the first character;
    /// WebTiles layers always count, and a null layer never does.
    /// </summary>
    internal static bool IsWebTileLayer(this TGIS_Layer layer)
    {
        if (layer == null)
        {
            return false;
        }
        if (layer is TGIS_LayerWMTS)
        {
            if (layer.Path.IndexOfAny(new char[2] { '\r', '\n' }) > 0)
            {
                return true;
            }
            return false;
        }
        return layer is TGIS_LayerWebTiles;
    }

    /// <summary>
    /// True for WMS, WFS, WCS and WMTS layers; null and all other types give false.
    /// </summary>
    internal static bool IsWebServiceLayer(this TGIS_Layer layer)
    {
        if (layer == null)
        {
            return false;
        }
        if (layer is TGIS_LayerWMS)
        {
            return true;
        }
        if (layer is TGIS_LayerWFS)
        {
            return true;
        }
        if (layer is TGIS_LayerWCS)
        {
            return true;
        }
        if (layer is TGIS_LayerWMTS)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// An FGDB layer counts only when its Path ends in ".gdb", compared without regard to case.
    /// </summary>
    internal static bool IsGeodatabaseLayer(this TGIS_Layer layer)
    {
        if (layer != null && layer is TGIS_LayerFGDB && layer.Path != null)
        {
            return layer.Path.EndsWith(".gdb", StringComparison.InvariantCultureIgnoreCase);
        }
        return false;
    }

    /// <summary>
    /// A GeoPackage layer counts as a table layer only when its CustomData string list has at least
    /// one entry. Entry 0 is used as the database path by GetLayerSourcePath and GetIniFileName.
    /// </summary>
    internal static bool IsGpkgTableLayer(this TGIS_Layer layer)
    {
        if (layer is TGIS_LayerSqlGpkgSqlite && !((layer.CustomData as TStrings).Count < 1))
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Returns the file that backs the layer: the database for GeoPackage tables, or the open
    /// project's input file for application vector layers (null when gclass1_0 is null).
    /// </summary>
    public static string GetLayerSourcePath(this TGIS_Layer layer, bool localOnly = true)
    {
        if (layer.IsGpkgTableLayer())
        {
            return (layer.CustomData as TStrings).get_Strings(0);
        }
        if (layer is PcswmmVectorLayer)
        {
            return AppContext.MainForm.gclass1_0?.InputFilePath;
        }
        if (localOnly)
        {
            string result;
            try
            {
                if (layer.Path.IndexOf(':') > 1)
                {
                    result = null;
                }
                else
                {
                    // The directory result is discarded; the call only lets an invalid path throw,
                    // which the catch turns into null. A null Path also ends in the catch.
                    _ = Path.GetDirectoryName(layer.Path);
                    result = layer.Path;
                }
            }
            catch
            {
                result = null;
            }
            return result;
        }
        return layer.Path;
    }

    /// <summary>
    /// True when shapeType is the default type, when the supported bits it masks equal the default
    /// type, or when every bit of shapeType is supported. Example: default Polygon, supported
    /// Point|Arc|Polygon, asking Arc → mask is Arc → true. Exceptions give false.
    /// </summary>
    public static bool SupportsShapeType(this TGIS_LayerVector layer, TGIS_ShapeType shapeType)
    {
        try
        {
            if (layer.DefaultShapeType == shapeType)
            {
                return true;
            }
            TGIS_ShapeType supported = layer.SupportedShapes & shapeType;
            if (supported == layer.DefaultShapeType)
            {
                return true;
            }
            if (supported == shapeType)
            {
                return true;
            }
        }
        catch
        {
        }
        return false;
    }

    /// <summary>
    /// Enumerates the whole world and stops at the first shape. A null layer, a layer with no
    /// shapes or an exception all give true.
    /// </summary>
    public static bool IsEmptyLayer(this TGIS_LayerVector layer)
    {
        try
        {
            if (layer != null)
            {
                using (TGIS_LayerVectorEnumerator enumerator = layer.Loop(TGIS_Utils.GisWholeWorld()).GetEnumerator())
                {
                    while (enumerator.MoveNext())
                    {
                        if (enumerator.Current is TGIS_Shape)
                        {
                            return false;
                        }
                    }
                }
            }
        }
        catch
        {
        }
        return true;
    }

    /// <summary>
    /// Returns the viewer item of that name only when it is a TGIS_Layer; anything else gives null.
    /// </summary>
    internal static TGIS_Layer FindLayerByName(this IGIS_Viewer viewer, string name)
    {
        if (viewer.Get(name) is TGIS_Layer result)
        {
            return result;
        }
        return null;
    }

    /// <summary>
    /// Returns the renderer's native canvas only when the renderer derives from
    /// TGIS_RendererAbstract and the canvas is a System.Drawing Graphics; otherwise null.
    /// </summary>
    internal static Graphics GetRendererGraphics(this TGIS_Layer layer)
    {
        if (layer.Renderer is TGIS_RendererAbstract renderer)
        {
            if (renderer.CanvasNative() is Graphics result)
            {
                return result;
            }
            return null;
        }
        return null;
    }

    /// <summary>
    /// For a vector section, sets the legend and line colour and builds an equality query, doubling
    /// single quotes: field NAME with value O'Hare gives NAME='O''Hare'. A null value gives
    /// NAME=''. Other section kinds are left untouched and null is returned.
    /// </summary>
    internal static TGIS_ParamsSectionVector ApplyColorAndQuery(this TGIS_ParamsSection section, Color color, string fieldName, string value)
    {
        if (section is TGIS_ParamsSectionVector result)
        {
            result.Legend = value;
            result.Query = string.Format("{0}='{1}'", fieldName, value?.Replace("'", "''"));
            result.Line.Color = ConversionExtensions.ToTatukColor(color);
            return result;
        }
        return null;
    }

    /// <summary>
    /// Selects every shape by passing the full uid snapshot to SetShapesSelected.
    /// </summary>
    public static void SelectAllShapes(this TGIS_LayerVector layer)
    {
        List<long> allIds = AppHelpers.GetAllShapeIds(layer);
        layer.SetShapesSelected(allIds);
    }

    /// <summary>
    /// When the viewer's parent control needs a cross-thread call, the work runs synchronously on
    /// its UI thread through Invoke; otherwise it runs here. All exceptions are swallowed.
    /// </summary>
    public static void SetShapesSelected(this TGIS_LayerVector layer, List<long> ids, bool selected = true)
    {
        try
        {
            if (((layer?.Viewer)?.Ref?.ViewerParent) is Control control && control.InvokeRequired)
            {
                control.Invoke(new Action<TGIS_LayerVector, List<long>, bool>(SetShapesSelectedCore), layer, ids, selected);
            }
            else
            {
                layer.SetShapesSelectedCore(ids, selected);
            }
        }
        catch
        {
        }
    }

    /// <summary>
    /// Null or empty ids do nothing. The viewer lock is held for the whole loop and released in
    /// finally, and uids with no shape are skipped.
    /// </summary>
    private static void SetShapesSelectedCore(this TGIS_LayerVector layer, List<long> ids, bool selected)
    {
        if (ids != null && ids.Count != 0)
        {
            ViewerLock viewerLock = new ViewerLock(layer.Viewer.Ref);
            try
            {
                for (int i = 0; i < ids.Count; i++)
                {
                    TGIS_Shape shape = layer.GetShape(ids[i]);
                    if (shape != null)
                    {
                        shape.IsSelected = selected;
                    }
                }
            }
            finally
            {
                viewerLock.ReleaseLock();
            }
        }
    }

    /// <summary>
    /// Does nothing when the uid has no shape; otherwise selection goes through
    /// ShapeExtensions.Select.
    /// </summary>
    public static void SelectShapeByUid(this TGIS_LayerVector layer, long uid)
    {
        TGIS_Shape shape = layer.GetShape(uid);
        if (shape == null)
        {
            return;
        }
        ShapeExtensions.Select(shape);
    }

    /// <summary>
    /// True when at least one field is not marked Deleted; a null layer, no fields, or only deleted
    /// fields give false.
    /// </summary>
    public static bool HasVisibleFields(this TGIS_LayerVector layer)
    {
        if (layer != null && layer.Fields.Count != 0)
        {
            for (int i = 0; i < layer.Fields.Count; i++)
            {
                if (!layer.FieldInfo(i).Deleted)
                {
                    return true;
                }
            }
            return false;
        }
        return false;
    }

    /// <summary>
    /// Adds the column unconditionally, using the definition's layer field name, type, width and
    /// decimals.
    /// </summary>
    public static void AddDefinedField(this TGIS_LayerVector layer, FieldCatalog.FieldDefinition definition)
    {
        layer.AddField(definition.GetLayerFieldName(), definition.LayerFieldType, definition.FieldWidth, definition.FieldDecimals);
    }

    /// <summary>
    /// Looks for the first definition whose ShortName has no column. If every column exists, this
    /// returns true without asking.
    /// </summary>
    public static bool AddMissingFieldsWithPrompt(this TGIS_LayerVector layer, FieldCatalog.FieldDefinition[] definitions)
    {
        Dictionary<string, int> fieldIndexes = LayerUtils.GetFieldIndexMap(layer);
        int index = 0;
        while (true)
        {
            if (index < definitions.Length)
            {
                if (!fieldIndexes.ContainsKey(definitions[index].ShortName))
                {
                    break;
                }
                index++;
                continue;
            }
            return true;
        }
        // Declining the prompt returns false and adds nothing.
        if (FormMessage.ShowTextWithKindAndIcon(string.Format(Localizer2.GetLocalizedString("7476"), layer.Name), MessageButtons.YesNo, MessageBoxIcon.Question) != DlgResult.Yes)
        {
            return false;
        }
        // On Yes, every missing ShortName is added and the layer is then saved through
        // ProjectFile.SaveLayerSafely.
        for (index = 0; index < definitions.Length; index++)
        {
            if (!fieldIndexes.ContainsKey(definitions[index].ShortName))
            {
                FieldCatalog.FieldDefinition definition = definitions[index];
                layer.AddField(definition.ShortName, definition.LayerFieldType, definition.FieldWidth, definition.FieldDecimals);
            }
        }
        ProjectFile.SaveLayerSafely(layer);
        return true;
    }

    /// <summary>
    /// Adds every definition whose ShortName has no column, with no prompt and no save.
    /// </summary>
    public static void AddMissingFieldsSilently(this TGIS_LayerVector layer, FieldCatalog.FieldDefinition[] definitions)
    {
        Dictionary<string, int> fieldIndexes = LayerUtils.GetFieldIndexMap(layer);
        for (int i = 0; i < definitions.Length; i++)
        {
            if (!fieldIndexes.ContainsKey(definitions[i].ShortName))
            {
                FieldCatalog.FieldDefinition definition = definitions[i];
                layer.AddField(definition.ShortName, definition.LayerFieldType, definition.FieldWidth, definition.FieldDecimals);
            }
        }
        // Clearing UserObject drops the cached LayerFieldConfig, so the next
        // GetOrCreateLayerWrapper call builds a fresh one that sees the new columns.
        layer.UserObject = null;
    }

    /// <summary>
    /// Acts only when the viewer is empty: it gives the layer a square extent from -100 to 100 on
    /// both axes, repositions the viewer and shows that same extent.
    /// </summary>
    public static void EnsureVisibleExtent(this TGIS_LayerVector layer)
    {
        IGIS_Viewer viewer = layer.Viewer.Ref;
        if (viewer != null && viewer.IsEmpty)
        {
            TGIS_Extent visibleExtent = new TGIS_Extent(-100.0, -100.0, 100.0, 100.0);
            layer.Extent = visibleExtent;
            viewer.Reposition();
            viewer.VisibleExtent = visibleExtent;
        }
    }

    /// <summary>
    /// Moves the layer to the last index of the viewer's Items list by shifting the later items
    /// down one place. [A,B,C,D] with B gives [A,C,D,B]. A layer already last, or one not found,
    /// leaves the list as it is.
    /// </summary>
    public static void BringLayerToFront(this TGIS_Layer layer)
    {
        IGIS_Viewer viewer = layer?.Viewer?.Ref;
        if (viewer == null)
        {
            return;
        }
        TGIS_Layer found = null;
        int i;
        for (i = 0; i < viewer.Items.Count; i++)
        {
            if (viewer.Items.get_Items(i) == layer)
            {
                found = (TGIS_Layer)viewer.Items.get_Items(i);
                break;
            }
        }
        if (i != viewer.Items.Count - 1 && found != null)
        {
            int j;
            for (j = i; j < viewer.Items.Count - 1; j++)
            {
                viewer.Items.set_Items(j, viewer.Items.get_Items(j + 1));
            }
            viewer.Items.set_Items(j, found);
        }
    }

    /// <summary>
    /// Moves the layer to index 0 by shifting the earlier items up one place. [A,B,C,D] with C
    /// gives [C,A,B,D], and a layer already at index 0 returns at once.
    /// </summary>
    public static void SendLayerToBack(this TGIS_Layer layer)
    {
        IGIS_Viewer viewer = layer?.Viewer?.Ref;
        if (viewer == null)
        {
            return;
        }
        TGIS_Layer found = null;
        int index;
        for (index = 0; index < viewer.Items.Count; index++)
        {
            if (viewer.Items.get_Items(index) == layer)
            {
                found = (TGIS_Layer)viewer.Items.get_Items(index);
                break;
            }
        }
        if (index == 0)
        {
            return;
        }
        for (int i = index; i > 0; i--)
        {
            viewer.Items.set_Items(i, viewer.Items.get_Items(i - 1));
        }
        viewer.Items.set_Items(0, found);
    }

    /// <summary>
    /// Uses ProjectedExtent when the layer is drawn reprojected, otherwise the layer's native
    /// Extent.
    /// </summary>
    internal static TGIS_Extent GetDisplayExtent(this TGIS_LayerVector layer)
    {
        TGIS_Extent result;
        if (layer.IsReprojectionNeeded())
        {
            result = layer.ProjectedExtent;
        }
        else
        {
            result = layer.Extent;
        }
        return result;
    }

    /// <summary>
    /// False when the layer, its viewer or either coordinate system is missing. Differing non-zero
    /// EPSG codes always need reprojection. Equal or unknown (zero) codes need it only when the
    /// viewer is rotated or the layer has a Transform: 4326 on 4326 with no rotation gives false,
    /// and a 15° rotation gives true.
    /// </summary>
    public static bool IsReprojectionNeeded(this TGIS_Layer layer)
    {
        TGIS_CSCoordinateSystem viewerCS = layer?.Viewer?.Ref?.CS;
        if (layer != null && layer.Viewer != null && layer.CS != null && viewerCS != null)
        {
            if (viewerCS.EPSG == 0 || layer.CS.EPSG == 0 || viewerCS.EPSG == layer.CS.EPSG)
            {
                if (layer.Viewer.Ref.RotationAngle == 0.0 && layer.Transform == null)
                {
                    return false;
                }
                return true;
            }
            return true;
        }
        return false;
    }

    /// <summary>
    /// Returns the uids of shapes whose interior intersects shape's interior, using the DE-9IM
    /// pattern T********. A null shape gives an empty list.
    /// </summary>
    internal static List<long> FindShapesWithProgress(this TGIS_LayerVector layer, TGIS_Shape shape, Action onStep = null)
    {
        List<long> ids = new List<long>();
        if (shape == null)
        {
            return ids;
        }
        ProgressCounter progress = null;
        // Without a caller callback, a local progress counter sized by the last uid is created,
        // stepped and finished here; with one, progress is left to the caller.
        if (onStep == null)
        {
            progress = new ProgressCounter(string.Format(Localizer2.GetLocalizedString("1328"), layer.Name), (int)layer.GetLastUid(), false);
            onStep = progress.Step;
        }
        TGIS_Shape found = layer.FindFirst(ShapeExtensions.GetDisplayExtent(shape), "", shape, "T********", true);
        while (found != null)
        {
            ids.Add(found.Uid);
            // The step callback fires once per found shape, after FindNext has moved on.
            found = layer.FindNext();
            onStep?.Invoke();
        }
        progress?.Finish();
        return ids;
    }

    /// <summary>
    /// Passes the library's contains relation to GetShapeIdsNearShape, which searches a slightly
    /// inflated extent around shape.
    /// </summary>
    public static List<long> FindContainingShapes(this TGIS_LayerVector layer, TGIS_Shape shape)
    {
        string relation = TGIS_Utils.GIS_RELATE_CONTAINS();
        return layer.GetShapeIdsNearShape(shape, relation);
    }

    /// <summary>
    /// Starts from the interior-intersecting uids. With scope equal to default(SearchScope), it
    /// adds touching shapes found with a relation chosen for the two layers, and a uid dictionary
    /// stops duplicates. With SearchScope.Value1, it keeps only candidates that
    /// ShapeExtensions.ContainsShape reports as inside shape.
    /// </summary>
    public static List<long> FindRelatedShapes(this TGIS_LayerVector layer, TGIS_Shape shape, SearchScope scope, Action onStep)
    {
        List<long> ids = new List<long>();
        ids = layer.FindShapesWithProgress(shape, onStep);
        if (scope == default(SearchScope))
        {
            Dictionary<long, long> known = new Dictionary<long, long>();
            foreach (long item in ids)
            {
                known.Add(item, item);
            }
            string relation = FormSelectByLocation.GetTouchRelationPattern(shape?.Layer, layer);
            List<long> touching = layer.GetShapeIdsNearShape(shape, relation);
            foreach (long touchingUid in touching)
            {
                if (!known.ContainsKey(touchingUid))
                {
                    ids.Add(touchingUid);
                }
                // The callback fires for every touching candidate, including ones already in the
                // list.
                onStep?.Invoke();
            }
        }
        if (scope == SearchScope.Value1)
        {
            List<long> contained = new List<long>();
            for (int i = 0; i < ids.Count; i++)
            {
                TGIS_Shape candidate = layer.GetShape(ids[i]);
                candidate = candidate.MakeEditable();
                if (ShapeExtensions.ContainsShape(shape, candidate))
                {
                    contained.Add(ids[i]);
                }
            }
            ids = contained;
        }
        return ids;
    }

    /// <summary>
    /// Copies altitude colour zones from source to target. Each zone string starts "min,max,…". The
    /// lowest leading min is tracked, and a leading number that fails to parse counts as 0.
    /// </summary>
    internal static void CopyAltitudeZones(this TGIS_LayerPixel target, TGIS_LayerPixel source)
    {
        List<string> zones = new List<string>();
        if (source == null)
        {
            return;
        }
        string zone = null;
        int lowestIndex = -1;
        double lowest = double.MaxValue;
        for (int i = 0; i < source.Params.Pixel.AltitudeMapZones.Count; i++)
        {
            zone = source.Params.Pixel.AltitudeMapZones.get_Strings(i);
            zones.Add(zone);
            int commaIndex = zone.IndexOf(',');
            if (commaIndex <= 0)
            {
                continue;
            }
            double.TryParse(zone.Substring(0, commaIndex), NumberStyles.Float, CultureInfo.InvariantCulture, out double value);
            if (value < lowest)
            {
                lowestIndex = i;
                lowest = value;
            }
        }
        // A null source, no source zones or a null target leaves the target untouched, and
        // GridShadow is not copied either.
        if (zones.Count <= 0 || target == null)
        {
            return;
        }
        target.Params.Pixel.AltitudeMapZones.Clear();
        // When the lowest copied zone starts above the target's MinHeight, a black zone is put
        // first to cover the gap. Source zones "100,200,…" and "200,300,…" with target MinHeight
        // 50 give "50,100,$000000" followed by both copies.
        if (lowestIndex >= 0 && lowest > target.MinHeight)
        {
            AddAltitudeZone(target, target.MinHeight, lowest, Color.Black);
        }
        for (int i = 0; i < zones.Count; i++)
        {
            zone = zones[i];
            target.Params.Pixel.AltitudeMapZones.Add(zone);
        }
        target.Params.Pixel.GridShadow = source.Params.Pixel.GridShadow;
    }

    /// <summary>
    /// Appends a "min,max,$BBGGRR" zone. Invariant culture keeps the decimal point from clashing
    /// with the comma separators: 12.5, 20 and red give "12.5,20,$0000FF".
    /// </summary>
    internal static void AddAltitudeZone(this TGIS_LayerPixel layer, double minValue, double maxValue, Color color)
    {
        if (layer == null)
        {
            return;
        }
        string colorText = $"${color.B:X2}{color.G:X2}{color.R:X2}";
        colorText = $"{minValue.ToString(CultureInfo.InvariantCulture)},{maxValue.ToString(CultureInfo.InvariantCulture)},{colorText}";
        layer.Params.Pixel.AltitudeMapZones.Add(colorText);
    }

    /// <summary>
    /// The uid snapshot is taken before any deletion, so removing shapes does not affect which uids
    /// are visited.
    /// </summary>
    internal static void DeleteAllShapes(this TGIS_LayerVector layer)
    {
        List<long> ids = AppHelpers.GetAllShapeIds(layer);
        for (int i = 0; i < ids.Count; i++)
        {
            layer.Delete(ids[i]);
        }
    }

    /// <summary>
    /// Maps field names to column indexes case-insensitively, skipping deleted fields; the first
    /// field with a name wins. A pending rename is added as an alias with the same index: DEPTH at
    /// index 4 renamed to MAXDEPTH maps both names to 4. A null layer or field list gives an empty
    /// map.
    /// </summary>
    internal static Dictionary<string, int> GetFieldIndexMap(this TGIS_LayerVector layer)
    {
        Dictionary<string, int> fieldIndexes = new Dictionary<string, int>(StringComparer.InvariantCultureIgnoreCase);
        if (layer != null && layer.Fields != null)
        {
            for (int i = 0; i < layer.Fields.Count; i++)
            {
                TGIS_FieldInfo fieldInfo = layer.FieldInfo(i);
                if (fieldInfo.Deleted || fieldIndexes.ContainsKey(fieldInfo.Name))
                {
                    continue;
                }
                fieldIndexes.Add(fieldInfo.Name, i);
                if (fieldInfo.Name != fieldInfo.NewName && !fieldIndexes.ContainsKey(fieldInfo.NewName))
                {
                    fieldIndexes.Add(fieldInfo.NewName, i);
                }
            }
        }
        return fieldIndexes;
    }

    /// <summary>
    /// Returns the definitions whose non-empty layer field name has no column; a null array gives
    /// an empty list, and definitions with an empty name are never reported.
    /// </summary>
    internal static List<FieldCatalog.FieldDefinition> GetMissingFieldDefinitions(this TGIS_LayerVector layer, FieldCatalog.FieldDefinition[] definitions)
    {
        List<FieldCatalog.FieldDefinition> missing = new List<FieldCatalog.FieldDefinition>();
        Dictionary<string, int> fieldIndexes = LayerUtils.GetFieldIndexMap(layer);
        if (definitions == null)
        {
            return missing;
        }
        for (int i = 0; i < definitions.Length; i++)
        {
            FieldCatalog.FieldDefinition definition = definitions[i];
            string fieldName = definition.GetLayerFieldName();
            if (!string.IsNullOrEmpty(fieldName) && !fieldIndexes.ContainsKey(fieldName))
            {
                missing.Add(definition);
            }
        }
        return missing;
    }

    /// <summary>
    /// Builds grid columns for the layer. Known definitions come first in definition order, then
    /// the remaining layer columns. columns is created when null, and the unit system defaults to 0
    /// when no project is active.
    /// </summary>
    internal static void BuildFieldLabelList(this TGIS_LayerVector layer, FieldCatalog.FieldDefinition[] definitions, ref List<ColumnInfo2> columns)
    {
        if (layer == null)
        {
            return;
        }
        if (columns == null)
        {
            columns = new List<ColumnInfo2>();
        }
        Dictionary<string, ColumnInfo2> columnInfos = GISTable.GetLayerFieldMap(layer);
        int unitSystem = 0;
        TBaseProject project = AppContext.MainForm.GetActiveProject();
        if (project != null)
        {
            unitSystem = (int)project.UnitSystem;
        }
        for (int i = 0; i < definitions.Length; i++)
        {
            FieldCatalog.FieldDefinition definition = definitions[i];
            if (!columnInfos.ContainsKey(definition.ShortName))
            {
                continue;
            }
            // Removing the matched name keeps AppendFieldLabels from adding that column a second
            // time.
            columnInfos.Remove(definition.ShortName);
            string name = definition.ShortName;
            string unitSuffix = definition.GetUnitSuffixAt(unitSystem);
            // A unit suffix without '(' is wrapped with a leading space, so caption "Depth" with
            // "m" gives "Depth (m)". A suffix that already holds "(m)" is appended as is, giving
            // "Depth(m)".
            if (!string.IsNullOrEmpty(unitSuffix) && unitSuffix.IndexOf('(') < 0)
            {
                unitSuffix = " (" + unitSuffix + ")";
            }
            string caption = definition.CaptionText + unitSuffix;
            ColumnInfo2 column = new ColumnInfo2(name, caption, definition.LayerFieldType, 3);
            if (definition.IsReadOnlyStyle())
            {
                column.isRequired = true;
            }
            columns.Add(column);
        }
        layer.AppendFieldLabels(columns, columnInfos);
    }

    /// <summary>
    /// For each leftover column, the layer's field config can replace the caption with its long
    /// name, set the raw unit format, append " (units)" when the units hold no '(', and mark
    /// read-only fields as required. Columns without a config entry are added unchanged.
    /// </summary>
    internal static void AppendFieldLabels(this TGIS_LayerVector layer, List<ColumnInfo2> columns, Dictionary<string, ColumnInfo2> remaining)
    {
        LayerFieldConfig config = layer.GetOrCreateLayerWrapper();
        foreach (KeyValuePair<string, ColumnInfo2> item in remaining)
        {
            ColumnInfo2 value = item.Value;
            TField field = config.FindListField(value.name);
            if (field != null)
            {
                if (!string.IsNullOrEmpty(field.LongName))
                {
                    value.caption = field.LongName;
                }
                if (field.Units != null)
                {
                    string units = field.Units;
                    value.SetRawFormat(units);
                    if (!string.IsNullOrEmpty(units) && units.IndexOf('(') < 0)
                    {
                        units = " (" + units + ")";
                        value.caption += units;
                    }
                }
                if (field.IsReadonly)
                {
                    value.isRequired = true;
                }
            }
            columns.Add(value);
        }
        // Point-cloud layers also get a required float GIS_COORD_Z column, added after all the
        // others.
        if (AppHelpers.IsPointCloudLayer(layer))
        {
            ColumnInfo2 column = new ColumnInfo2("GIS_COORD_Z", "GIS_COORD_Z", TGIS_FieldType.Float, 3)
            {
                isRequired = true
            };
            columns.Add(column);
        }
    }

    /// <summary>
    /// Fills longNames with display text mapped to field key; when mode is non-negative, keys that
    /// MapControl.smethod_25 accepts are skipped.
    /// </summary>
    internal static void CollectFieldLongNames(this TGIS_LayerVector layer, Dictionary<string, string> longNames, Dictionary<string, int> fieldIndexes, int mode)
    {
        LayerFieldConfig config = layer.GetOrCreateLayerWrapper();
        foreach (string key in fieldIndexes.Keys)
        {
            if (mode >= 0 && MapControl.smethod_25(key, mode))
            {
                continue;
            }
            string text = key;
            // The config's dictionary lookup is tried first and the list lookup second.
            TField field = config.GetFieldFromDictionary(key);
            if (field == null)
            {
                field = config.FindListField(key);
            }
            // A long name is used only when it is non-empty and not already taken, and the first
            // use of a text wins. Fields D1 and D2 that both have the long name "Depth" give
            // "Depth"→D1 and "D2"→D2.
            if (field != null && !string.IsNullOrEmpty(field.LongName) && !longNames.ContainsKey(field.LongName))
            {
                text = field.LongName;
            }
            if (!longNames.ContainsKey(text))
            {
                longNames.Add(text, key);
            }
        }
    }

    /// <summary>
    /// Returns the uids matching expression anywhere in the world. On an exception the message is
    /// printed and the uids gathered so far are returned.
    /// </summary>
    public static List<long> GetShapeIdsByExpression(this TGIS_LayerVector layer, string expression)
    {
        List<long> ids = new List<long>();
        try
        {
            if (layer != null)
            {
                using (TGIS_LayerVectorEnumerator enumerator = layer.Loop(TGIS_Utils.GisWholeWorld(), expression).GetEnumerator())
                {
                    while (enumerator.MoveNext())
                    {
                        if (enumerator.Current is TGIS_Shape shape)
                        {
                            ids.Add(shape.Uid);
                        }
                    }
                }
            }
        }
        catch (Exception ex)
        {
            Console.Write(ex.Message);
        }
        return ids;
    }

    /// <summary>
    /// Same collection as above, limited to an extent and with no query.
    /// </summary>
    public static List<long> GetShapeIdsInExtent(this TGIS_LayerVector layer, TGIS_Extent extent)
    {
        List<long> ids = new List<long>();
        try
        {
            if (layer != null)
            {
                using (TGIS_LayerVectorEnumerator enumerator = layer.Loop(extent).GetEnumerator())
                {
                    while (enumerator.MoveNext())
                    {
                        if (enumerator.Current is TGIS_Shape shape)
                        {
                            ids.Add(shape.Uid);
                        }
                    }
                }
            }
        }
        catch (Exception ex)
        {
            Console.Write(ex.Message);
        }
        return ids;
    }

    /// <summary>
    /// Gives the union of shapes in extent that match the query of any visible vector section.
    /// Hidden sections and non-vector sections are ignored, and the uid dictionary removes
    /// duplicates.
    /// </summary>
    public static List<long> GetShapeIdsFromParams(this TGIS_LayerVector layer, TGIS_Extent extent)
    {
        List<long> ids = new List<long>();
        Dictionary<long, int> seen = new Dictionary<long, int>();
        for (int i = 0; i < layer.ParamsList.Count; i++)
        {
            TGIS_ParamsSectionVector section = layer.ParamsList.get_Items(i) as TGIS_ParamsSectionVector;
            if (section == null || !section.Visible)
            {
                continue;
            }
            ids = layer.GetShapeIdsInExtentByQuery(extent, section.Query);
            for (int j = 0; j < ids.Count; j++)
            {
                if (!seen.ContainsKey(ids[j]))
                {
                    seen.Add(ids[j], j);
                }
            }
        }
        return seen.Keys.ToList();
    }

    /// <summary>
    /// Loops the extent with a query string and collects uids; errors are printed and the partial
    /// list is returned.
    /// </summary>
    public static List<long> GetShapeIdsInExtentByQuery(this TGIS_LayerVector layer, TGIS_Extent extent, string query)
    {
        List<long> ids = new List<long>();
        try
        {
            if (layer != null)
            {
                using (TGIS_LayerVectorEnumerator enumerator = layer.Loop(extent, query).GetEnumerator())
                {
                    while (enumerator.MoveNext())
                    {
                        if (enumerator.Current is TGIS_Shape shape)
                        {
                            ids.Add(shape.Uid);
                        }
                    }
                }
            }
        }
        catch (Exception ex)
        {
            Console.Write(ex.Message);
        }
        return ids;
    }

    /// <summary>
    /// Pads the shape's extent on both axes by 1% of its width, with at least 1 unit: a width of
    /// 500 gives 5 and a width of 40 gives 1. The padded extent is then searched with the relation.
    /// </summary>
    public static List<long> GetShapeIdsNearShape(this TGIS_LayerVector layer, TGIS_Shape shape, string relation)
    {
        double margin = Math.Max(1.0, (shape.Extent.XMax - shape.Extent.XMin) / 100.0);
        TGIS_Extent extent = ViewerExtensions.InflateExtent(shape.Extent, margin, margin);
        return layer.GetShapeIdsMatchingShape(extent, shape, relation, "");
    }

    /// <summary>
    /// Each shape yielded by the relation-filtered Loop contributes its uid; errors are printed and
    /// the partial list is returned.
    /// </summary>
    public static List<long> GetShapeIdsMatchingShape(this TGIS_LayerVector layer, TGIS_Extent extent, TGIS_Shape shape, string relation, string query = "")
    {
        List<long> ids = new List<long>();
        try
        {
            if (layer != null)
            {
                using (TGIS_LayerVectorEnumerator enumerator = layer.Loop(extent, query, shape, relation).GetEnumerator())
                {
                    while (enumerator.MoveNext())
                    {
                        if (enumerator.Current is TGIS_Shape found)
                        {
                            ids.Add(found.Uid);
                        }
                    }
                }
            }
        }
        catch (Exception ex)
        {
            Console.Write(ex.Message);
        }
        return ids;
    }

    /// <summary>
    /// Reads band 0 at the point. A float.MinValue or NoDataValue reading gives false but stays in
    /// value. Locate misses and exceptions also give false.
    /// </summary>
    public static bool TryGetPixelValue(this TGIS_LayerPixel layer, TGIS_Point point, out double value)
    {
        TGIS_Color color = default(TGIS_Color);
        double[] values = null;
        bool transparent = false;
        value = 0.0;
        try
        {
            if (layer.Locate(point, ref color, ref values, ref transparent))
            {
                value = values[0];
                if (value != float.MinValue && value != layer.NoDataValue)
                {
                    return true;
                }
                return false;
            }
            return false;
        }
        catch
        {
        }
        return false;
    }

    /// <summary>
    /// Same test as TryGetPixelValue; the colour is converted only on success and stays Color.Empty
    /// otherwise.
    /// </summary>
    public static bool TryGetPixelColor(this TGIS_LayerPixel layer, TGIS_Point point, out double value, out Color pixelColor)
    {
        TGIS_Color color = default(TGIS_Color);
        double[] values = null;
        bool transparent = false;
        value = 0.0;
        pixelColor = Color.Empty;
        try
        {
            if (layer.Locate(point, ref color, ref values, ref transparent))
            {
                value = values[0];
                if (value != float.MinValue && value != layer.NoDataValue)
                {
                    pixelColor = ConversionExtensions.ToDrawingColor(color);
                    return true;
                }
                return false;
            }
            return false;
        }
        catch
        {
        }
        return false;
    }

    /// <summary>
    /// Slope in percent between the elevations under the first and last vertex of part 0. It needs
    /// two or more points, valid samples at both ends and a length of at least half a pixel width.
    /// </summary>
    public static bool TryGetShapeSlopePercent(this TGIS_LayerPixel layer, TGIS_Shape shape, out double slope)
    {
        slope = 0.0;
        try
        {
            if (shape == null)
            {
                return false;
            }
            int numPoints = shape.GetNumPoints();
            double minLength = (layer.Extent.XMax - layer.Extent.XMin) / (double)layer.BitWidth / 2.0;
            TGIS_Point point = shape.GetPoint(0, 0);
            if (numPoints <= 1 || !layer.TryGetPixelValue(point, out var startElevation))
            {
                return false;
            }
            point = shape.GetPoint(0, numPoints - 1);
            if (!layer.TryGetPixelValue(point, out var endElevation))
            {
                return false;
            }
            bool hasLength;
            double length = AppHelpers.GetShapeLength(shape, out hasLength);
            // Under MapUnitKind.const_0 with a stored length, both elevations are divided by
            // 3.28084. const_1 keeps them as read, and any other kind drops the stored length in
            // favour of geometric length.
            FieldCatalog.MapUnitKind units = FormCS.GetMapUnits(layer.CS, FieldCatalog.MapUnitKind.const_3);
            if (units == FieldCatalog.MapUnitKind.const_0)
            {
                if (hasLength)
                {
                    startElevation /= 3.28084;
                    endElevation /= 3.28084;
                }
            }
            else if (units != FieldCatalog.MapUnitKind.const_1)
            {
                hasLength = false;
            }
            if (!hasLength)
            {
                length = shape.Length();
            }
            if (length < minLength)
            {
                return false;
            }
            // Elevations of 102 and 100 over length 400 give 0.005, which becomes 0.5 after
            // scaling by 100 and rounding to 5 decimals.
            slope = Math.Abs(startElevation - endElevation) / length;
            slope = Math.Round(slope * 100.0, 5);
            return true;
        }
        catch
        {
        }
        return false;
    }

    /// <summary>
    /// Sets six fraction digits on X and Y when the layer's field config holds them; missing fields
    /// are skipped.
    /// </summary>
    internal static void SetCoordinateDecimals(this TGIS_LayerVector layer)
    {
        TField field = TField.FindField(layer, "X");
        if (field != null)
        {
            field.FracDigits = 6;
        }
        field = TField.FindField(layer, "Y");
        if (field != null)
        {
            field.FracDigits = 6;
        }
    }

    /// <summary>
    /// Gives generated prefix_NNN names to shapes with an empty Name and to later duplicates of a
    /// name. A missing "_" is added to prefix, and the digit format comes from the shape count.
    /// </summary>
    internal static void NameShapesWithPrefix(this TGIS_LayerVector layer, string prefix)
    {
        List<TField> labelFields = layer.GetMatchingTFields("Name");
        Dictionary<string, long> usedNames = layer.BuildShapeNameIndex();
        List<long> ids = AppHelpers.GetAllShapeIds(layer);
        string nameFormat = AppHelpers.FormatZeroPadding(ids.Count);
        int nextIndex = 1;
        if (!prefix.EndsWith("_"))
        {
            prefix += "_";
        }
        foreach (long item in ids)
        {
            TGIS_Shape shape = layer.GetShape(item).MakeEditable();
            string shapeName = shape.GetField("Name")?.ToString();
            if (string.IsNullOrEmpty(shapeName))
            {
                shapeName = AssignNextName(shape);
            }
            else if (!usedNames.TryGetValue(shapeName, out var uid) || uid != item)
            {
                shapeName = AssignNextName(shape);
            }
        }

        // Local function sharing nextIndex, usedNames and prefix with the loop, so numbering
        // carries on across shapes and never repeats a name.
        string AssignNextName(TGIS_Shape target)
        {
            string name;
            while (true)
            {
                name = prefix + string.Format(nameFormat, nextIndex);
                if (!usedNames.ContainsKey(name))
                {
                    break;
                }
                nextIndex++;
            }
            // A generated name is stored with uid 0; no shape can already hold it, because only
            // names absent from the index are chosen.
            usedNames.Add(name, 0L);
            target.SetField("Name", name);
            if (labelFields != null && labelFields.Count > 0)
            {
                ShapeExtensions.ApplyExpressionFields(target, labelFields);
            }
            return name;
        }
    }

    /// <summary>
    /// For point layers, a zero-width or zero-height extent is widened by 0.001 under geographic
    /// coordinates and by 10 otherwise. A lone point at (500,200) in projected units gives
    /// (490,190)-(510,210).
    /// </summary>
    internal static void ExpandDegenerateExtent(this TGIS_LayerVector layer)
    {
        if (layer.DefaultShapeType.HasShapeTypeFlags(TGIS_ShapeType.Point))
        {
            double xMax = layer.Extent.XMax;
            double yMax = layer.Extent.YMax;
            double xMin = layer.Extent.XMin;
            double yMin = layer.Extent.YMin;
            bool changed = false;
            double margin;
            if (layer.CS is TGIS_CSGeographicCoordinateSystem)
            {
                margin = 0.001;
            }
            else
            {
                margin = 10.0;
            }
            if (layer.Extent.XMax == layer.Extent.XMin)
            {
                xMin = layer.Extent.XMin - margin;
                xMax = layer.Extent.XMin + margin;
                changed = true;
            }
            if (layer.Extent.YMax == layer.Extent.YMin)
            {
                yMin = layer.Extent.YMin - margin;
                yMax = layer.Extent.YMin + margin;
                changed = true;
            }
            if (changed)
            {
                layer.Extent = new TGIS_Extent(xMin, yMin, xMax, yMax);
            }
        }
    }

    /// <summary>
    /// Only a single-point extent on a non-null layer is padded, by 1/20 of the layer's size on
    /// each axis, or by 10 when that size is zero. A layer 2000 wide gives an x padding of 100.
    /// </summary>
    public static TGIS_Extent PadExtentByLayerMargin(this TGIS_LayerVector layer, TGIS_Extent extent)
    {
        if (extent.XMin == extent.XMax && extent.YMax == extent.YMin && layer != null)
        {
            double margin = (layer.Extent.XMax - layer.Extent.XMin) / 20.0;
            if (margin == 0.0)
            {
                margin = 10.0;
            }
            extent.XMax += margin;
            extent.XMin -= margin;
            margin = (layer.Extent.YMax - layer.Extent.YMin) / 20.0;
            if (margin == 0.0)
            {
                margin = 10.0;
            }
            extent.YMax += margin;
            extent.YMin -= margin;
        }
        return extent;
    }

    /// <summary>
    /// Returns the first active vector sublayer in sublayer order; with none, activeLayer is null
    /// and false is returned.
    /// </summary>
    internal static bool FindActiveSubLayer(this TGIS_LayerCompoundVector compound, out TGIS_LayerVector activeLayer)
    {
        for (int i = 0; i < compound.SubLayers.Count; i++)
        {
            TGIS_LayerVector subLayer = compound.SubLayers.get_Items(i) as TGIS_LayerVector;
            if (subLayer != null && subLayer.Active)
            {
                activeLayer = subLayer;
                return true;
            }
        }
        activeLayer = null;
        return false;
    }

    /// <summary>
    /// An inactive compound gives null. Otherwise the first hit among active sublayers is returned,
    /// using a 5-pixel tolerance.
    /// </summary>
    internal static TGIS_Shape LocateShapeInSubLayers(this TGIS_LayerCompoundVector compound, TGIS_Point point)
    {
        if (!compound.Active)
        {
            return null;
        }
        for (int i = 0; i < compound.SubLayers.Count; i++)
        {
            TGIS_LayerVector subLayer = compound.SubLayers.get_Items(i) as TGIS_LayerVector;
            if (subLayer != null && subLayer.Active)
            {
                TGIS_Shape shape = subLayer.LocateShapeNearPoint(point, 5);
                if (shape != null)
                {
                    return shape;
                }
            }
        }
        return null;
    }

    /// <summary>
    /// Returns the selection of the first active sublayer that has any selected shapes and reports
    /// that sublayer. With none, an empty list and a null layer are returned.
    /// </summary>
    internal static List<long> GetActiveSubLayerShapeIds(this TGIS_LayerCompoundVector compound, out TGIS_LayerVector activeLayer)
    {
        activeLayer = null;
        for (int i = 0; i < compound.SubLayers.Count; i++)
        {
            TGIS_LayerVector subLayer = compound.SubLayers.get_Items(i) as TGIS_LayerVector;
            if (subLayer != null && subLayer.Active)
            {
                List<long> selectedIds = AppHelpers.GetSelectedShapeIds(subLayer);
                if (selectedIds.Count > 0)
                {
                    activeLayer = subLayer;
                    return selectedIds;
                }
            }
        }
        return new List<long>();
    }

    /// <summary>
    /// Selects all shapes in every active sublayer, and activeLayer ends as the last active one
    /// visited.
    /// </summary>
    internal static void SelectAllInActiveSubLayer(this TGIS_LayerCompoundVector compound, out TGIS_LayerVector activeLayer)
    {
        activeLayer = null;
        for (int i = 0; i < compound.SubLayers.Count; i++)
        {
            TGIS_LayerVector subLayer = compound.SubLayers.get_Items(i) as TGIS_LayerVector;
            if (subLayer == null || !subLayer.Active)
            {
                continue;
            }
            subLayer.SelectAllShapes();
            activeLayer = subLayer;
        }
    }

    /// <summary>
    /// Clears selection only on active vector sublayers; any exception stops the loop silently.
    /// </summary>
    internal static void DeselectAllSubLayers(this TGIS_LayerCompoundVector compound)
    {
        try
        {
            for (int i = 0; i < compound.SubLayers.Count; i++)
            {
                TGIS_LayerVector subLayer = compound.SubLayers.get_Items(i) as TGIS_LayerVector;
                if (subLayer != null && subLayer.Active)
                {
                    subLayer.DeselectAll();
                }
            }
        }
        catch
        {
        }
    }

    /// <summary>
    /// Inactive layers return null unless includeHidden is set. The pixel tolerance divided by the
    /// viewer Zoom gives the search precision: 5 pixels at zoom 2 give 2.5.
    /// </summary>
    internal static TGIS_Shape LocateShapeNearPoint(this TGIS_LayerVector layer, TGIS_Point point, int pixels, bool includeHidden = false)
    {
        TGIS_Shape result = null;
        if (layer != null)
        {
            if (!(layer.Active || includeHidden))
            {
                return null;
            }
            double precision = (double)pixels / layer.Viewer.Ref.Zoom;
            try
            {
                result = layer.Locate(point, precision, true);
                // The second Locate, with its last flag false, is tried only when includeHidden is
                // set and the first found nothing.
                if (includeHidden && result == null)
                {
                    result = layer.Locate(point, precision, false);
                }
            }
            catch
            {
                result = null;
            }
        }
        return result;
    }

    /// <summary>
    /// Thin wrapper on Locate; a null layer or an exception gives null.
    /// </summary>
    internal static TGIS_Shape LocateShapeAtPoint(this TGIS_LayerVector layer, TGIS_Point point, double precision)
    {
        try
        {
            return layer?.Locate(point, precision, true);
        }
        catch
        {
        }
        return null;
    }

    /// <summary>
    /// Takes the mean of the extent's width and height and divides it by the square root of the
    /// shape count, with the divisor clamped to 5–100. Width 1000 and height 600 with 400 shapes
    /// give 800/20 = 40, and an empty layer gives 800/5 = 160.
    /// </summary>
    internal static double GetAverageCellSize(this TGIS_LayerVector layer)
    {
        double size = (layer.Extent.XMax - layer.Extent.XMin + (layer.Extent.YMax - layer.Extent.YMin)) / 2.0;
        double divisions = AppHelpers.GetAllShapeIds(layer).Count;
        if (divisions > 0.0)
        {
            divisions = Math.Sqrt(divisions);
        }
        divisions = Math.Max(5.0, divisions);
        divisions = Math.Min(100.0, divisions);
        return size / divisions;
    }

    /// <summary>
    /// Same as LocateShapeAtPoint, with the radius passed as the Locate precision.
    /// </summary>
    internal static TGIS_Shape LocateShapeWithinRadius(this TGIS_LayerVector layer, TGIS_Point point, double radius)
    {
        try
        {
            return layer?.Locate(point, radius, true);
        }
        catch
        {
        }
        return null;
    }

    /// <summary>
    /// Rebuilds target's sections as copies of source. The default section is copied first, then
    /// each indexed section, so target shares no section object with source.
    /// </summary>
    internal static void CopyParamsFrom(this TGIS_Layer target, TGIS_Layer source)
    {
        target.ParamsList.Clear();
        for (int i = 1; i < source.ParamsList.Count; i++)
        {
            target.ParamsList.Add();
        }
        target.Params = (TGIS_ParamsSection)source.Params.CreateCopy();
        for (int i = 0; i < source.ParamsList.Count; i++)
        {
            target.ParamsList.set_Items(i, (TGIS_ParamsSection)source.ParamsList.get_Items(i).CreateCopy());
        }
    }

    /// <summary>
    /// Reuses the section whose query matches (trimmed, ignoring case) and makes it visible;
    /// otherwise it adds a visible copy of the default section carrying the query. Each section is
    /// cast to the vector type, which throws for any other kind.
    /// </summary>
    internal static TGIS_ParamsSectionVector GetOrCreateParamsSection(this TGIS_LayerVector layer, string query)
    {
        if (layer == null)
        {
            return null;
        }
        for (int i = 0; i < layer.ParamsList.Count; i++)
        {
            TGIS_ParamsSectionVector section = (TGIS_ParamsSectionVector)layer.ParamsList.get_Items(i);
            if (!AppHelpers.EqualsIgnoreCaseTrimmed(section.Query, query))
            {
                continue;
            }
            section.Visible = true;
            return section;
        }
        TGIS_ParamsSectionVector result = AddParamsSectionCopy(layer);
        result.Query = query;
        return result;
    }

    /// <summary>
    /// Copies the default section, adds a slot and fills the last slot through Assign.
    /// </summary>
    private static TGIS_ParamsSectionVector AddParamsSectionCopy(TGIS_LayerVector layer)
    {
        TGIS_ParamsSectionVector section = (TGIS_ParamsSectionVector)layer.Params.CreateCopy();
        section.Visible = true;
        layer.ParamsList.Add();
        int index = layer.ParamsList.Count - 1;
        layer.ParamsList.Selected = 0;
        // When the last slot is the same object as layer.Params and an earlier slot exists, the
        // previous slot is filled instead, so the default section is not overwritten.
        if (layer.ParamsList.get_Items(index) == layer.Params && index > 0)
        {
            index--;
        }
        layer.ParamsList.get_Items(index).Assign(section);
        return (TGIS_ParamsSectionVector)layer.ParamsList.get_Items(index);
    }

    internal static void ResetDrawingState(this TGIS_Layer layer)
    {
        // Resets the layer's ZOrder to 0 and turns off cached painting.
        layer.ZOrder = 0;
        layer.CachedPaint = false;
    }

    internal static void RunLayerProcessor(this TGIS_Layer layer)
    {
        // Starts thumbnail generation for the layer through a new LayerThumbnails instance.
        new LayerThumbnails().GenerateThumbnailAsync(layer);
    }

    /// <summary>
    /// Extent width divided by pixel columns: 1000 units over 500 pixels gives 2.
    /// </summary>
    internal static double GetPixelCellWidth(this TGIS_LayerPixel layer)
    {
        return (layer.Extent.XMax - layer.Extent.XMin) / (double)layer.BitWidth;
    }

    /// <summary>
    /// Counts values case-insensitively across every shape, through FillValueCounts.
    /// </summary>
    internal static Dictionary<string, int> BuildValueCounts(this TGIS_LayerVector layer, string fieldName)
    {
        Dictionary<string, int> valueCounts = new Dictionary<string, int>(StringComparer.InvariantCultureIgnoreCase);
        layer.FillValueCounts(valueCounts, fieldName);
        return valueCounts;
    }

    /// <summary>
    /// The index passed on is the position in ids, not the shape uid.
    /// </summary>
    internal static Dictionary<string, int> BuildValueCountsFromIds(this TGIS_LayerVector layer, List<long> ids, string fieldName)
    {
        Dictionary<string, int> valueCounts = new Dictionary<string, int>(StringComparer.InvariantCultureIgnoreCase);
        for (int i = 0; i < ids.Count; i++)
        {
            string value = AppHelpers.GetShapeFieldString(layer.GetShape(ids[i]).MakeEditable(), fieldName);
            FormTransect.AddFirstIndex(valueCounts, value, i);
        }
        return valueCounts;
    }

    /// <summary>
    /// Adds to the caller's dictionary using that dictionary's own comparer, indexing by position
    /// in the uid snapshot.
    /// </summary>
    internal static void FillValueCounts(this TGIS_LayerVector layer, Dictionary<string, int> counts, string fieldName)
    {
        List<long> ids = AppHelpers.GetAllShapeIds(layer);
        for (int i = 0; i < ids.Count; i++)
        {
            string value = AppHelpers.GetShapeFieldString(layer.GetShape(ids[i]).MakeEditable(), fieldName);
            FormTransect.AddFirstIndex(counts, value, i);
        }
    }

    /// <summary>
    /// Returns the LayerFieldConfig cached in UserObject when present; otherwise a new one is built
    /// for the layer. A null layer gives null.
    /// </summary>
    internal static LayerFieldConfig GetOrCreateLayerWrapper(this TGIS_LayerVector layer)
    {
        if (layer == null)
        {
            return null;
        }
        if (layer.UserObject != null && layer.UserObject is LayerFieldConfig result)
        {
            return result;
        }
        return new LayerFieldConfig(layer);
    }
}
