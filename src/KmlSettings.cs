/*
 * Holds the settings for a KML export: camera tilt, heading, range and look-at point, the range
 * mode, the output type, the inclusion flags, a logo, and a set of options for each vector layer
 * keyed by layer name. LoadSettings reads each value through a reader callback that receives the
 * key and its default text. SaveSettings and WriteSettings store the same keys through a writer
 * callback or as ProjectFile records. LoadLayerOptions parses a five-flag comma string for each
 * vector layer in the viewer, and SaveLayerOptions and WriteLayerOptions build that same string.
 * ApplyCurrentView recomputes the look-at point and range from the map.
 */
using PCSWMM;
using System;
using System.Collections.Generic;
using TatukGIS.NDK;

internal class KmlSettings {
    /// <summary>
    /// The same key constants are used for loading and saving, so a value written under a key is
    /// read back under that key.
    /// </summary>
    private const string TiltKey = "Tilt";
    private const string HeadingKey = "Heading";
    private const string RangeKey = "Range";
    private const string RangeTypeKey = "Range Type";
    private const string LookAtXKey = "LookAt X";
    private const string LookAtYKey = "LookAt Y";
    private const string IncludePoiKey = "Include POI";
    private const string IncludeXsectionKey = "Include Xsection";
    private const string KmlLogoKey = "KML Logo";
    private const string KmlTypeKey = "KML Type";
    /// <summary>
    /// Keyed by layer name with case ignored (see the constructor), so layer names that differ only
    /// in case share one entry.
    /// </summary>
    internal Dictionary<string, KMLOptions.KmlOptionSet> LayerOptions;
    internal double Tilt;
    internal double Heading;
    internal double Range;
    internal bool IncludeXsection;
    internal bool IncludePoi;
    internal TOutput KmlType;
    internal bool IsCustom;
    internal double LookAtX;
    internal double LookAtY;
    /// <summary>
    /// Read by ApplyCurrentView to choose which extent to centre on; LoadSettings falls back to 1
    /// when no value is stored.
    /// </summary>
    internal int RangeType;
    /// <summary>
    /// Only saved when non-empty, so an empty logo reads back as the default string.Empty.
    /// </summary>
    internal string KmlLogo;

    internal KmlSettings() 
    {
        Tilt = 0d;
        LayerOptions = new Dictionary<string, KMLOptions.KmlOptionSet>(StringComparer.InvariantCultureIgnoreCase);
    }

    /// <summary>
    /// The whole body runs inside a catch-all, so any exception is swallowed, and fields already
    /// assigned before the exception keep their new values.
    /// </summary>
    internal void ApplyCurrentView() 
    {
        try 
        {
            FormMain formMain = AppContext.MainForm;
            TGIS_Extent extent = formMain.tgis_ViewerWnd_0.VisibleExtent;
            TGIS_Point center;
            // RangeType 1 centres on the visible map extent, 2 on the extent from
            // KMLOptions.GetExportExtent; any other value leaves the look-at point and range unchanged.
            if (RangeType == 1) 
            {
                center = TGIS_Utils.GisCenterPoint(extent);
                LookAtX = center.X;
                LookAtY = center.Y;
            }
            else if (RangeType == 2) 
            {
                // The visible extent is replaced here, so the range computed below also uses the
                // export extent.
                extent = KMLOptions.GetExportExtent(this);
                center = TGIS_Utils.GisCenterPoint(extent);
                LookAtX = center.X;
                LookAtY = center.Y;
            }
            else 
            {
                return;
            }
            // Range comes from gclass1_0 only when the SWMM or EPANET engine is active; otherwise
            // it comes from the radar data manager when it has a shape file; if neither applies,
            // Range keeps its current value.
            if (formMain.gclass1_0 != null && (formMain.IsSwmmEngine() || formMain.IsEpanetEngine())) 
            {
                Range = formMain.gclass1_0.ComputeExtentSize(extent);
            }
            else if (formMain.radarDataManager.HasShapeFile()) 
            {
                Range = formMain.radarDataManager.CalculateSearchRadius(extent);
            }
        }
        catch 
        {
        }
    }

    internal void LoadSettings(Func<string, string, string> readValue, double defaultRange) 
    {
        string kmlType = readValue(KmlTypeKey, "One");
        try 
        {
            // Enum.Parse is case-sensitive and throws on an unknown name, and the catch then falls
            // back to TOutput.One.
            KmlType = (TOutput)Enum.Parse(typeof(TOutput), kmlType);
        }
        catch 
        {
            KmlType = TOutput.One;
        }
        Tilt = AppHelpers.ParseDoubleOrZero(readValue(TiltKey, "0"));
        Heading = AppHelpers.ParseDoubleOrZero(readValue(HeadingKey, "0"));
        Range = AppHelpers.ParseDoubleOrZero(readValue(RangeKey, defaultRange.ToString()));
        // The centre of the visible extent is the default look-at point; it is computed even when
        // stored coordinates exist.
        TGIS_Point center = TGIS_Utils.GisCenterPoint(AppContext.MainForm.tgis_ViewerWnd_0.VisibleExtent);
        LookAtX = AppHelpers.ParseDoubleOrZero(readValue(LookAtXKey, center.X.ToString()));
        LookAtY = AppHelpers.ParseDoubleOrZero(readValue(LookAtYKey, center.Y.ToString()));
        RangeType = AppHelpers.ToIntOrZero(readValue(RangeTypeKey, 1.ToString()));
        // The defaults differ: cross sections are included unless stored otherwise, and points of
        // interest are left out unless stored otherwise.
        IncludeXsection = AppHelpers.ToBoolOrFalse(readValue(IncludeXsectionKey, "true"));
        IncludePoi = AppHelpers.ToBoolOrFalse(readValue(IncludePoiKey, "false"));
        KmlLogo = readValue(KmlLogoKey, string.Empty);
    }

    /// <summary>
    /// Rebuilds LayerOptions from scratch, so a layer with no stored value, or with a malformed
    /// one, ends up with no entry. For example, "True,False,True,False,False" gives exportLayer
    /// true, exportLabels false, extrudeShapes true, exportLegend false and exportAnimation false.
    /// </summary>
    internal void LoadLayerOptions(Func<string, string> readLayer, Func<string, bool> isExcluded) 
    {
        char[] separators = new char[] { ',' };
        List<TGIS_Layer> layers = LayerUtils.GetViewerLayers(AppContext.MainForm.tgis_ViewerWnd_0, true);
        LayerOptions.Clear();
        for (int i = 0; i < layers.Count; i++) 
        {
            TGIS_LayerVector layer = layers[i] as TGIS_LayerVector;
            // The ContainsKey test keeps the first of several layers whose names match with case
            // ignored. Non-vector layers and excluded layers are skipped.
            if (layer == null || LayerOptions.ContainsKey(layer.Name) || isExcluded(layer.Name)) 
            {
                continue;
            }
            string value = readLayer(layer.Name);
            if (string.IsNullOrEmpty(value)) 
            {
                continue;
            }
            string[] parts = value.Split(separators);
            // A value with any count other than five parts, such as four or six, is ignored
            // without error.
            if (parts.Length == 5) 
            {
                KMLOptions.KmlOptionSet options = new KMLOptions.KmlOptionSet(layer);
                options.exportLayer = AppHelpers.ToBoolOrFalse(parts[0]);
                options.exportLabels = AppHelpers.ToBoolOrFalse(parts[1]);
                options.extrudeShapes = AppHelpers.ToBoolOrFalse(parts[2]);
                options.exportLegend = AppHelpers.ToBoolOrFalse(parts[3]);
                options.exportAnimation = AppHelpers.ToBoolOrFalse(parts[4]);
                LayerOptions.Add(layer.Name, options);
            }
        }
    }

    /// <summary>
    /// The keys match those read by LoadSettings. Values come from ToString, so booleans are
    /// written as "True"/"False" and doubles in the current culture's number format.
    /// </summary>
    internal void SaveSettings(Action<string, string, string> writeValue, string section) 
    {
        writeValue(section, KmlTypeKey, KmlType.ToString());
        writeValue(section, TiltKey, Tilt.ToString());
        writeValue(section, HeadingKey, Heading.ToString());
        writeValue(section, RangeKey, Range.ToString());
        writeValue(section, LookAtXKey, LookAtX.ToString());
        writeValue(section, LookAtYKey, LookAtY.ToString());
        writeValue(section, RangeTypeKey, RangeType.ToString());
        writeValue(section, IncludeXsectionKey, IncludeXsection.ToString());
        writeValue(section, IncludePoiKey, IncludePoi.ToString());
        if (!string.IsNullOrEmpty(KmlLogo)) 
        {
            writeValue(section, KmlLogoKey, KmlLogo);
        }
    }

    /// <summary>
    /// Writes the same fields in the same order as SaveSettings, but as ProjectFile records of the
    /// given record type.
    /// </summary>
    internal void WriteSettings(ProjectFile projectFile, int recordType) 
    {
        projectFile.AddRecord(recordType, KmlTypeKey, KmlType.ToString());
        projectFile.AddRecord(recordType, TiltKey, Tilt.ToString());
        projectFile.AddRecord(recordType, HeadingKey, Heading.ToString());
        projectFile.AddRecord(recordType, RangeKey, Range.ToString());
        projectFile.AddRecord(recordType, LookAtXKey, LookAtX.ToString());
        projectFile.AddRecord(recordType, LookAtYKey, LookAtY.ToString());
        projectFile.AddRecord(recordType, RangeTypeKey, RangeType.ToString());
        projectFile.AddRecord(recordType, IncludeXsectionKey, IncludeXsection.ToString());
        projectFile.AddRecord(recordType, IncludePoiKey, IncludePoi.ToString());
        if (!string.IsNullOrEmpty(KmlLogo)) 
        {
            projectFile.AddRecord(recordType, KmlLogoKey, KmlLogo);
        }
    }

    /// <summary>
    /// Writes only vector layers that have a non-empty Path, are not excluded and have an entry.
    /// The five flags are written in the order LoadLayerOptions reads them.
    /// </summary>
    internal void SaveLayerOptions(string section, Func<string, bool> isExcluded, Action<string, string, string> writeValue) 
    {
        List<TGIS_Layer> layers = LayerUtils.GetViewerLayers(AppContext.MainForm.tgis_ViewerWnd_0, true);
        for (int i = 0; i < layers.Count; i++) 
        {
            TGIS_LayerVector layer = layers[i] as TGIS_LayerVector;
            if (layer != null && !string.IsNullOrEmpty(layer.Path) && !isExcluded(layer.Name) && LayerOptions.ContainsKey(layer.Name)) 
            {
                KMLOptions.KmlOptionSet options;
                LayerOptions.TryGetValue(layer.Name, out options);
                // Boolean.ToString produces "True"/"False", so a value looks like
                // "True,True,False,False,False".
                string value = string.Format("{0},{1},{2},{3},{4}", new object[] { options.exportLayer, options.exportLabels, options.extrudeShapes, options.exportLegend, options.exportAnimation });
                writeValue(section, layer.Name, value);
            }
        }
    }

    /// <summary>
    /// Uses the same filter and string format as SaveLayerOptions, but adds ProjectFile records
    /// instead of calling a writer.
    /// </summary>
    internal void WriteLayerOptions(ProjectFile projectFile, int recordType, Func<string, bool> isExcluded) 
    {
        List<TGIS_Layer> layers = LayerUtils.GetViewerLayers(AppContext.MainForm.tgis_ViewerWnd_0, true);
        for (int i = 0; i < layers.Count; i++) 
        {
            TGIS_LayerVector layer = layers[i] as TGIS_LayerVector;
            if (layer != null && !string.IsNullOrEmpty(layer.Path) && !isExcluded(layer.Name) && LayerOptions.ContainsKey(layer.Name)) 
            {
                KMLOptions.KmlOptionSet options;
                LayerOptions.TryGetValue(layer.Name, out options);
                string value = string.Format("{0},{1},{2},{3},{4}", new object[] { options.exportLayer, options.exportLabels, options.extrudeShapes, options.exportLegend, options.exportAnimation });
                projectFile.AddRecord(recordType, layer.Name, value);
            }
        }
    }
}
