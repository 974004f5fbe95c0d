/*
 * Writes result values from the file selected in the main form's context into attribute fields of
 * map layers, and supplies the column definitions that describe those fields. Node and link column
 * definitions are built lazily from localized strings and cached in static arrays.
 * UpdateNodeResults and UpdateLinkResults rewrite their descriptions and units only when the
 * requested index changes. UpdateResults creates a short-lived instance that, for each result,
 * loads a function through TryLoadFunction, turns its computed series into a dictionary from
 * location ID to value, and writes that dictionary into every listed layer. ClearResults uses the
 * same write path with no values, which sets the fields to zero.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using PCSWMM.LyrProp;

using TatukGIS.NDK;
using System.Windows.Forms;
using PCSWMM;

internal class PcswmmResultUpdater
{
    /// <summary>
    /// Seven node column definitions, in the order given by the Node*Index constants. The array is
    /// null until GetNodeColumns first builds it, and again after ResetCache.
    /// </summary>
    private static FieldCatalog.FieldDefinition[] nodeColumns;
    /// <summary>
    /// These format strings are filled together with nodeColumns. The demand, head and pressure
    /// formats get the lower-cased short name as argument 0. The quality formats get the quality
    /// parameter as argument 0 and the name as argument 1.
    /// </summary>
    private static string maxDemandFormat;
    private static string totalDemandFormat;
    private static string maxHeadFormat;
    private static string maxPressureFormat;
    private static string minPressureFormat;
    private static string maxQualityFormat;
    private static string minQualityFormat;
    /// <summary>
    /// These are slots in nodeColumns; UpdateNodeResults and UpdateNodeLayers address the same
    /// slots with literal numbers, so the array order in InitializeNodeColumns must stay in step
    /// with them.
    /// </summary>
    private const int NodeMaxDemandIndex = 0;
    private const int NodeTotalDemandIndex = 1;
    private const int NodeMaxHeadIndex = 2;
    private const int NodeMaxPressureIndex = 3;
    private const int NodeMinPressureIndex = 4;
    private const int NodeMaxQualityIndex = 5;
    private const int NodeMinQualityIndex = 6;
    /// <summary>
    /// Four link column definitions. Slot 3 gets its fixed description when the array is built, and
    /// UpdateLinkResults never rewrites it.
    /// </summary>
    private static FieldCatalog.FieldDefinition[] linkColumns;
    private static string maxFlowFormat;
    private static string maxVelocityFormat;
    private static string minVelocityFormat;
    private const int LinkMaxFlowIndex = 0;
    internal const int LinkMaxVelocityIndex = 1;
    internal const int LinkMinVelocityIndex = 2;
    internal const int LinkMaxHeadLossIndex = 3;
    /// <summary>
    /// Last index passed to UpdateNodeResults. UpdateLinkResults keeps its own in lastLinkIndex.
    /// -1 means no labels have been applied yet.
    /// </summary>
    private static int lastIndex;
    private static int lastLinkIndex;
    private FormMain formMain;
    /// <summary>
    /// Set by each TryLoadFunction call and read by GetRowValues, GetExtremeValues and
    /// GetLocationValues, so those helpers always work on the most recently loaded function.
    /// </summary>
    private PCSWMM.FunctionType function;

    /// <summary>
    /// The column arrays are not built here; GetNodeColumns and GetLinkColumns build them on first
    /// access.
    /// </summary>
    static PcswmmResultUpdater()
    {
        PcswmmResultUpdater.lastIndex = -1;
        PcswmmResultUpdater.ResetCache();
    }

    /// <summary>
    /// Clearing the indexes together with the arrays matters: freshly built arrays carry no
    /// per-name descriptions, and a stale lastIndex would make the next update return them
    /// untouched.
    /// </summary>
    public static void ResetCache()
    {
        PcswmmResultUpdater.nodeColumns = null;
        PcswmmResultUpdater.linkColumns = null;
        PcswmmResultUpdater.ResetIndex();
    }

    public static void ResetIndex()
    {
        PcswmmResultUpdater.lastIndex = -1;
        PcswmmResultUpdater.lastLinkIndex = -1;
    }

    private static void InitializeNodeColumns()
    {
        PcswmmResultUpdater.nodeColumns = new FieldCatalog.FieldDefinition[]
        {
            new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedString("9885"), "MaxDemand"),
            new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedString("9887"), "TotDemandV"),
            new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedString("1977"), "MaxHead").WithUnitSuffixes(AppConstants.CancelLabel, AppConstants.ApplyLabel),
            new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedString("9889"), "MaxPress").WithUnitSuffixes(AppConstants.ExportLabel, AppConstants.ApplyLabel),
            new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedString("9890"), "MinPress").WithUnitSuffixes(AppConstants.ExportLabel, AppConstants.ApplyLabel),
            new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedString("9891"), "MaxWQ"),
            new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedString("9892"), "MinWQ")
        };
        PcswmmResultUpdater.maxDemandFormat = Localizer2.GetLocalizedString("9886");
        PcswmmResultUpdater.totalDemandFormat = Localizer2.GetLocalizedString("9888");
        PcswmmResultUpdater.maxHeadFormat = Localizer2.GetLocalizedString("9893");
        PcswmmResultUpdater.maxPressureFormat = Localizer2.GetLocalizedString("9894");
        PcswmmResultUpdater.minPressureFormat = Localizer2.GetLocalizedString("9895");
        PcswmmResultUpdater.maxQualityFormat = Localizer2.GetLocalizedString("9896");
        PcswmmResultUpdater.minQualityFormat = Localizer2.GetLocalizedString("9897");
    }

    /// <summary>
    /// Returns the node column definitions with descriptions naming the short name at index, units
    /// for the demand and quality columns, and the quality parameter in the quality descriptions.
    /// </summary>
    internal static FieldCatalog.FieldDefinition[] UpdateNodeResults(int index)
    {
        // Same index as the previous call, so the text set last time is still current and is
        // returned without re-reading units.
        if (index == PcswmmResultUpdater.lastIndex)
        {
            return PcswmmResultUpdater.GetNodeColumns();
        }
        PcswmmResultUpdater.lastIndex = index;
        string text = AppContext.MainForm.GetShortNameAt(index);
        string text2 = AppContext.MainForm.HydraulicPanel.method_138();
        // A null name stays null, and string.Format renders a null argument as an empty string.
        text = text?.ToLower();
        PcswmmResultUpdater.GetNodeColumns()[0].WithSameUnits(text2);
        // Total demand uses the units found by GetDemandUnits, falling back to the units shown by
        // the hydraulic panel; maximum demand uses the panel's units unchanged.
        PcswmmResultUpdater.GetNodeColumns()[1].WithSameUnits(PcswmmResultUpdater.GetDemandUnits(text2));
        PcswmmResultUpdater.GetNodeColumns()[0].WithDescriptionText(string.Format(PcswmmResultUpdater.maxDemandFormat, text));
        PcswmmResultUpdater.GetNodeColumns()[1].WithDescriptionText(string.Format(PcswmmResultUpdater.totalDemandFormat, text));
        PcswmmResultUpdater.GetNodeColumns()[2].WithDescriptionText(string.Format(PcswmmResultUpdater.maxHeadFormat, text));
        PcswmmResultUpdater.GetNodeColumns()[3].WithDescriptionText(string.Format(PcswmmResultUpdater.maxPressureFormat, text));
        PcswmmResultUpdater.GetNodeColumns()[4].WithDescriptionText(string.Format(PcswmmResultUpdater.minPressureFormat, text));
        // The parameter name and its units both come from the same function, so the description
        // and the units of the two quality columns stay consistent.
        string text3 = PcswmmResultUpdater.GetQualityParameter(out string item);
        PcswmmResultUpdater.GetNodeColumns()[5].WithDescriptionText(string.Format(PcswmmResultUpdater.maxQualityFormat, text3, text)).WithSameUnits(item);
        PcswmmResultUpdater.GetNodeColumns()[6].WithDescriptionText(string.Format(PcswmmResultUpdater.minQualityFormat, text3, text)).WithSameUnits(item);
        return PcswmmResultUpdater.GetNodeColumns();
    }

    [System.Runtime.CompilerServices.SpecialName]
    internal static FieldCatalog.FieldDefinition[] GetNodeColumns()
    {
        if (PcswmmResultUpdater.nodeColumns == null)
        {
            PcswmmResultUpdater.InitializeNodeColumns();
        }
        return PcswmmResultUpdater.nodeColumns;
    }

    /// <summary>
    /// Starts from the given units, replaces them with the DataUnits of the matching function when
    /// one is found, then maps them through GetUnitDefinition when an entry exists. Any exception
    /// is swallowed and whatever value units held at that moment is returned.
    /// </summary>
    private static string GetDemandUnits(string units)
    {
        try
        {
            PCSWMM.FileType fileType = AppContext.MainForm.GetContext().GetSelectedFile();
            if (fileType != null && fileType.TryFindFunction(AppConstants.SaveMenuLabel, ModelConstants.LegacyProjectKey(), out PCSWMM.FunctionType functionType))
            {
                units = functionType.DataUnits;
            }
            ConfigEntry obj = ObjFunction.GetUnitDefinition(units);
            if (obj != null)
            {
                units = obj.Value;
            }
        }
        catch
        {
        }
        return units;
    }

    /// <summary>
    /// Uses the fourth function of the selected file, which needs more than three entries.
    /// Otherwise, or on any exception, it returns AppConstants.ShutdownMessage with empty units.
    /// </summary>
    private static string GetQualityParameter(out string units)
    {
        try
        {
            PCSWMM.FileType fileType = AppContext.MainForm.GetContext().GetSelectedFile();
            if (fileType != null && fileType.Fns != null && fileType.Fns.Count > 3)
            {
                PCSWMM.FunctionType functionType = fileType.Fns[3];
                units = functionType.DataUnits;
                return functionType.Type;
            }
        }
        catch
        {
        }
        units = string.Empty;
        return AppConstants.ShutdownMessage;
    }

    [System.Runtime.CompilerServices.SpecialName]
    internal static FieldCatalog.FieldDefinition[] GetLinkColumns()
    {
        if (PcswmmResultUpdater.linkColumns == null)
        {
            PcswmmResultUpdater.InitializeLinkColumns();
        }
        return PcswmmResultUpdater.linkColumns;
    }

    /// <summary>
    /// Max head loss is the only link column given a description here, because UpdateLinkResults
    /// rewrites descriptions only for slots 0 to 2.
    /// </summary>
    private static void InitializeLinkColumns()
    {
        PcswmmResultUpdater.linkColumns = new FieldCatalog.FieldDefinition[]
        {
            new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedString("3501"), "MaxFlow"),
            new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedString("3503"), "MaxVelocit").WithUnitSuffixes(AppConstants.PrintLabel, AppConstants.ImportLabel),
            new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedString("9898"), "MinVelocit").WithUnitSuffixes(AppConstants.PrintLabel, AppConstants.ImportLabel),
            new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedString("9899"), "MaxHLoss").WithDescriptionText(Localizer2.GetLocalizedString("9900")).WithUnitSuffixes(AppConstants.SettingsLabel, AppConstants.PreviewLabel)
        };
        PcswmmResultUpdater.maxFlowFormat = Localizer2.GetLocalizedString("9901");
        PcswmmResultUpdater.maxVelocityFormat = Localizer2.GetLocalizedString("9902");
        PcswmmResultUpdater.minVelocityFormat = Localizer2.GetLocalizedString("9903");
    }

    /// <summary>
    /// Unlike the node version, this reads the panel units on every call. Slot 0 picks up a units
    /// change even when the index is unchanged.
    /// </summary>
    internal static FieldCatalog.FieldDefinition[] UpdateLinkResults(int index)
    {
        string text = AppContext.MainForm.HydraulicPanel.method_138();
        if (index == PcswmmResultUpdater.lastLinkIndex)
        {
            PcswmmResultUpdater.GetLinkColumns()[0].WithSameUnits(text);
            return PcswmmResultUpdater.GetLinkColumns();
        }
        PcswmmResultUpdater.lastLinkIndex = index;
        string text2 = AppContext.MainForm.GetShortNameAt(index);
        text2 = text2?.ToLower();
        PcswmmResultUpdater.GetLinkColumns()[0].WithDescriptionText(string.Format(PcswmmResultUpdater.maxFlowFormat, text2)).WithSameUnits(text);
        PcswmmResultUpdater.GetLinkColumns()[1].WithDescriptionText(string.Format(PcswmmResultUpdater.maxVelocityFormat, text2));
        PcswmmResultUpdater.GetLinkColumns()[2].WithDescriptionText(string.Format(PcswmmResultUpdater.minVelocityFormat, text2));
        return PcswmmResultUpdater.GetLinkColumns();
    }

    /// <summary>
    /// Nodes are written before links. An exception stops the sequence after a message, and fields
    /// that were already written keep their new values.
    /// </summary>
    internal static void UpdateResults()
    {
        try
        {
            PcswmmResultUpdater updater = new PcswmmResultUpdater();
            updater.UpdateNodeLayers();
            updater.UpdateLinkLayers();
        }
        catch (Exception ex)
        {
            FormMessage.ShowText("Error occurred during updating PCSWMM results: \r\n" + ex.Message);
        }
    }

    internal static void ClearResults()
    {
        try
        {
            PcswmmResultUpdater updater = new PcswmmResultUpdater();

            // Each object group name is a layer name in the viewer; every field that
            // GetReadOnlyFieldNames reports for that layer is zeroed.
            for (int i = 0; i < ModelConstants.ObjectGroupNames.Length; i++)
            {
                updater.ClearLayerResults(i);
            }
        }
        catch (Exception ex)
        {
            FormMessage.ShowText("Error occurred during clearing PCSWMM results: \r\n" + ex.Message);
        }
    }

    private void ClearLayerResults(int groupIndex)
    {
        TGIS_LayerVector layer = (TGIS_LayerVector)formMain.tgis_ViewerWnd_0.Get(ModelConstants.ObjectGroupNames[groupIndex]);
        Dictionary<string, string> dictionary = null;
        // The dictionary values are used as field names; its keys are not read here.
        FieldCatalog.GetReadOnlyFieldNames(layer, ref dictionary);
        foreach (string dataField in dictionary.Values)
        {
            // Passing null values makes ApplyToLayer write 0.0 to every shape.
            this.ApplyToLayer(layer, dataField, null);
        }
    }

    /// <summary>
    /// Resetting both indexes makes the next UpdateNodeResults and UpdateLinkResults call rebuild
    /// its descriptions after results have changed.
    /// </summary>
    private PcswmmResultUpdater()
    {
        this.formMain = AppContext.MainForm;
        PcswmmResultUpdater.lastIndex = -1;
        PcswmmResultUpdater.lastLinkIndex = -1;
    }

    /// <summary>
    /// Each block runs only if its function loads and computes. A failed block leaves that column's
    /// earlier layer values unchanged.
    /// </summary>
    private void UpdateNodeLayers()
    {
        List<string> list = this.formMain.MapPanel.method_137();
        if (this.TryLoadFunction(AppConstants.SaveMenuLabel, ModelConstants.LegacyProjectKey(), out FunctionDisplayInfo computedResult))
        {
            // GetRowValues must run before the next TryLoadFunction, because it reads
            // this.function, which that call replaces.
            Dictionary<string, double> values = this.GetRowValues(computedResult, 0);
            this.ApplyToLayers(list, PcswmmResultUpdater.GetNodeColumns()[0].GetLayerFieldName(), values);
            // Total demand is read from row 9 of the same computed series that supplies maximum
            // demand in row 0.
            values = this.GetRowValues(computedResult, 9);
            this.ApplyToLayers(list, PcswmmResultUpdater.GetNodeColumns()[1].GetLayerFieldName(), values);
        }
        if (this.TryLoadFunction(AppConstants.SaveMenuLabel, AppConstants.MessageTitleText, out computedResult))
        {
            Dictionary<string, double> values = this.GetRowValues(computedResult, 0);
            this.ApplyToLayers(list, PcswmmResultUpdater.GetNodeColumns()[2].GetLayerFieldName(), values);
        }
        if (this.TryLoadFunction(AppConstants.SaveMenuLabel, ModelConstants.ProjectKeyAlt(), out computedResult))
        {
            // Rows 0 and 1 of one series fill the maximum and minimum pressure columns; the
            // quality block below uses the same row pattern.
            Dictionary<string, double> values = this.GetRowValues(computedResult, 0);
            this.ApplyToLayers(list, PcswmmResultUpdater.GetNodeColumns()[3].GetLayerFieldName(), values);
            values = this.GetRowValues(computedResult, 1);
            this.ApplyToLayers(list, PcswmmResultUpdater.GetNodeColumns()[4].GetLayerFieldName(), values);
        }
        // The function key is the parameter name from GetQualityParameter. If that lookup fell
        // back, TryLoadFunction simply fails to find a function and the quality columns are
        // skipped.
        string text = PcswmmResultUpdater.GetQualityParameter(out string text2);
        if (this.TryLoadFunction(AppConstants.SaveMenuLabel, text, out computedResult))
        {
            Dictionary<string, double> values = this.GetRowValues(computedResult, 0);
            this.ApplyToLayers(list, PcswmmResultUpdater.GetNodeColumns()[5].GetLayerFieldName(), values);
            values = this.GetRowValues(computedResult, 1);
            this.ApplyToLayers(list, PcswmmResultUpdater.GetNodeColumns()[6].GetLayerFieldName(), values);
        }
    }

    private void UpdateLinkLayers()
    {
        List<string> list = this.formMain.MapPanel.method_140();
        if (this.TryLoadFunction(AppConstants.PrintMenuTitle, AppConstants.AddLabel, out FunctionDisplayInfo computedResult))
        {
            // Maximum flow is the larger absolute value of series rows 0 and 1.
            Dictionary<string, double> values = this.GetExtremeValues(computedResult, true);
            this.ApplyToLayers(list, PcswmmResultUpdater.GetLinkColumns()[0].GetLayerFieldName(), values);
        }
        if (this.TryLoadFunction(AppConstants.PrintMenuTitle, AppConstants.RemoveLabel, out computedResult))
        {
            Dictionary<string, double> values = this.GetExtremeValues(computedResult, true);
            this.ApplyToLayers(list, PcswmmResultUpdater.GetLinkColumns()[1].GetLayerFieldName(), values);
            // Minimum velocity comes from each location's GetMinAbsValue rather than from the
            // computed series, but it still uses the function loaded in this block.
            values = this.GetLocationValues();
            this.ApplyToLayers(list, PcswmmResultUpdater.GetLinkColumns()[2].GetLayerFieldName(), values);
        }
        if (this.TryLoadFunction(AppConstants.PrintMenuTitle, AppConstants.CompletedMessage, out computedResult))
        {
            Dictionary<string, double> values = this.GetRowValues(computedResult, 0);
            this.ApplyToLayers(list, PcswmmResultUpdater.GetLinkColumns()[3].GetLayerFieldName(), values);
        }
    }

    /// <summary>
    /// Only locations whose GetMinAbsValue succeeds are included. The others end up as 0 in
    /// ApplyToLayer. A repeated ID, ignoring case, makes Add throw.
    /// </summary>
    private Dictionary<string, double> GetLocationValues()
    {
        Dictionary<string, double> dictionary = new Dictionary<string, double>(StringComparer.OrdinalIgnoreCase);
        for (int i = 0; i < this.function.Locations.Count; i++)
        {
            if (this.function.Locations[i].GetMinAbsValue(out double num))
            {
                dictionary.Add(this.function.Locations[i].ID, num);
            }
        }
        return dictionary;
    }

    /// <summary>
    /// Every name must resolve to a TGIS_LayerVector in the viewer, or the cast throws.
    /// </summary>
    private void ApplyToLayers(List<string> layerNames, string fieldName, Dictionary<string, double> values)
    {
        foreach (string text in layerNames)
        {
            TGIS_LayerVector layer = (TGIS_LayerVector)this.formMain.tgis_ViewerWnd_0.Get(text);
            this.ApplyToLayer(layer, fieldName, values);
        }
    }

    /// <summary>
    /// Writes one value per shape, keyed by shape name. Shapes with no matching entry, and every
    /// shape when values is null, get 0.0.
    /// </summary>
    private void ApplyToLayer(TGIS_LayerVector layer, string fieldName, Dictionary<string, double> values)
    {
        // Layers without the field are skipped silently, so one name list can cover layers with
        // different schemas.
        if (layer.FindFieldInternal(fieldName) < 0)
        {
            return;
        }
        List<long> list = AppHelpers.GetAllShapeIds(layer);
        // This field list is fetched once and reused for every shape's SetShapeAttribute call.
        List<TField> list2 = LayerFieldConfig.GetFieldsByAttribute(layer, fieldName);
        for (int i = 0; i < list.Count; i++)
        {
            TGIS_Shape shape = layer.GetShape(list[i]);
            shape = shape.MakeEditable();
            double value;
            if (values == null)
            {
                value = 0.0;
            }
            else
            {
                string text = ShapeExtensions.GetName(shape);
                // The match ignores case, because every dictionary built in this class uses
                // StringComparer.OrdinalIgnoreCase.
                if (values.ContainsKey(text))
                {
                    values.TryGetValue(text, out value);
                }
                else
                {
                    value = 0.0;
                }
            }
            this.formMain.SetShapeAttribute(shape, fieldName, value, false, list2, false);
        }
    }

    /// <summary>
    /// Returns true only when the file exists, the function is found, and ComputeSeries succeeds.
    /// The out value and this.function are cleared first, so a failed call never leaves the
    /// previous function in place.
    /// </summary>
    private bool TryLoadFunction(string fileKey, string functionKey, out FunctionDisplayInfo displayInfo)
    {
        PCSWMM.FileType fileType = this.formMain.GetContext().GetSelectedFile();
        displayInfo = null;
        this.function = null;
        if (fileType == null)
        {
            return false;
        }
        // The return value is ignored; a null function after the call is what signals failure.
        fileType.TryFindFunction(fileKey, functionKey, out this.function);
        if (this.function == null)
        {
            return false;
        }
        // Loading happens here on demand, so ComputeSeries always sees loaded data.
        if (!this.function.Loaded)
        {
            this.function.Load(this.function.Index);
        }
        displayInfo = new FunctionDisplayInfo();
        return ObjFunction.ComputeSeries(displayInfo, this.function, true);
    }

    /// <summary>
    /// For each location, takes the absolute values of series rows 0 and 1 and keeps the larger
    /// one, or the smaller one when useMaximum is false. For example, -3.2 and 1.5 give 3.2, or 1.5
    /// for the minimum. A repeated ID, ignoring case, makes Add throw.
    /// </summary>
    private Dictionary<string, double> GetExtremeValues(FunctionDisplayInfo displayInfo, bool useMaximum = true)
    {
        Dictionary<string, double> dictionary = new Dictionary<string, double>(StringComparer.OrdinalIgnoreCase);
        for (int i = 0; i < this.function.Locations.Count; i++)
        {
            double first = Math.Abs(displayInfo.values[0, i]);
            double second = Math.Abs(displayInfo.values[1, i]);
            if (useMaximum)
            {
                dictionary.Add(this.function.Locations[i].ID, Math.Max(first, second));
            }
            else
            {
                dictionary.Add(this.function.Locations[i].ID, Math.Min(first, second));
            }
        }
        return dictionary;
    }

    /// <summary>
    /// Maps each location ID to the value in the given series row, where column i corresponds to
    /// location i. A repeated ID, ignoring case, makes Add throw.
    /// </summary>
    private Dictionary<string, double> GetRowValues(FunctionDisplayInfo displayInfo, int row)
    {
        Dictionary<string, double> dictionary = new Dictionary<string, double>(StringComparer.OrdinalIgnoreCase);
        for (int i = 0; i < this.function.Locations.Count; i++)
        {
            dictionary.Add(this.function.Locations[i].ID, displayInfo.values[row, i]);
        }
        return dictionary;
    }
}
