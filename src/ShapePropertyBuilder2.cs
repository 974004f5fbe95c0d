/*
 * Builds the property-grid rows for a subcatchment shape and serves as the base for builders that
 * add their own sections. AddProperties records the model's SWMM version number, makes sure the
 * shape is registered, and collects field definitions into a list in display order.
 * AddPropertyRows then turns that list into grid items, and its version checks hide, lock or
 * annotate individual rows. Heading entries in the list set the category for the rows after them.
 * Erosion, groundwater, land-use, buildup and seasonal groups are added only when the shape or
 * model enables them, and index lists pick definitions out of the shared field arrays.
 */
using System;
using System.Collections.Generic;
using PCSWMM;
using TatukGIS.NDK;

#nullable disable

internal class ShapePropertyBuilder2 : ShapePropertyBuilder
{
  /// <summary>
  /// Full field array from gclass38_0, which may be null. Land-use and then buildup definitions sit
  /// after the subcatchment fields in it.
  /// </summary>
  internal FieldCatalog.FieldDefinition[] allFields;
  /// <summary>
  /// Erosion definitions. Entry 0 is added with the core rows, and the rest only when erosion is
  /// enabled.
  /// </summary>
  private FieldCatalog.FieldDefinition[] erosionFields;
  /// <summary>
  /// Set only in AddProperties. It is compared against numeric thresholds such as 51015 to show,
  /// lock or annotate version-dependent rows.
  /// </summary>
  private double swmmVersion;

  internal ShapePropertyBuilder2(TGIS_Shape shape) : base(shape)
  {
    allFields = MainForm?.gclass27_0?.gclass38_0;
    erosionFields = MainForm.GetErosionLabels().GetFields().ToArray();
  }

  internal override void AddProperties(CustomProperty customProperty)
  {
    // swmmVersion and the node id list must be set before the rows are built, because
    // AddInfiltrationFields and AddPropertyRows read them.
    swmmVersion = SwmmVersions.GetNumber(MainForm.gclass1_0.tswmm_0);
    MainForm.gclass27_0.string_19 = MainForm.imethod_0().GetNodeIds(true);
    EnsureShapeRegistered(shape);
    List<FieldCatalog.FieldDefinition> rows = BuildRowList();
    AddPropertyRows(customProperty, rows);
    // Runs after the rows are built. It drops the keys of all fields, erosion fields and seasonal
    // patterns from PropertyIndex.
    RemoveEntries(allFields);
    RemoveEntries(erosionFields);
    RemoveEntries(SeasonalPatterns.Patterns());
    if (MainForm.ModelBridge.ExportOptions.UpdateColumns(shape, AppConstants.OpenMenuLabel))
    {
      AddLookupProperties(EventAnalysis2.GetColumnDefinitions(), customProperty, EventAnalysis2.GetGroupName());
    }
    AddUnitizedProperties(RunoffReportFormat.GetFieldDefinitions(), RunoffReportFormat.GetHeaders(), RunoffReportFormat.GetUnitLabels(), customProperty);
    AddDimensionProperties(GroundwaterFields.GetDefinitions(), customProperty, AppConstants.ItemIndentText);
    if (MainForm.imethod_0().Lists[26].Count > 0)
    {
      AddUnitizedProperties(MainForm.gclass27_0.gclass38_1, MainForm.gclass27_0.string_16, MainForm.gclass27_0.string_18, customProperty);
    }
    AddMapProperties(MainForm.MapPanel.gclass38_7, customProperty, true);
    AddRequiredProperties(BaseLayerProperties.GetScenarioFields(0), customProperty);
    StoreCustomProperty(customProperty);
  }

  /// <summary>
  /// A null array is ignored. Each key comes from GetLayerFieldName and is removed only when
  /// present.
  /// </summary>
  protected void RemoveEntries(FieldCatalog.FieldDefinition[] fields)
  {
    if (fields == null)
      return;
    for (int i = 0; i < fields.Length; i++)
    {
      string key = fields[i].GetLayerFieldName();
      if (PropertyIndex.ContainsKey(key))
        PropertyIndex.Remove(key);
    }
  }

  /// <summary>
  /// No bounds check: an index outside source throws.
  /// </summary>
  protected void AddEntriesByIndex(List<FieldCatalog.FieldDefinition> list, FieldCatalog.FieldDefinition[] source, List<int> indices)
  {
    for (int i = 0; i < indices.Count; i++)
      list.Add(source[indices[i]]);
  }

  protected void AddEntriesByIndexArray(List<FieldCatalog.FieldDefinition> list, FieldCatalog.FieldDefinition[] source, int[] indices)
  {
    for (int i = 0; i < indices.Length; i++)
      list.Add(source[indices[i]]);
  }

  /// <summary>
  /// The order is subcatchment fields 9 to 24 and 50, then the first erosion field. After those
  /// come the infiltration, groundwater, land-use, buildup, erosion and seasonal groups, any of
  /// which may add nothing.
  /// </summary>
  private void AddSubcatchmentFields(List<FieldCatalog.FieldDefinition> list)
  {
    for (int i = 9; i < 25; i++)
      list.Add(FieldCatalog.GetSubcatchmentFields()[i]);
    list.Add(FieldCatalog.GetSubcatchmentFields()[50]);
    list.Add(MainForm.GetErosionLabels().GetFieldAt(0));
    AddInfiltrationFields(list);
    AddGroundwaterFields(list);
    AddFirstExtraFields(list);
    AddSecondExtraFields(list);
    AddErosionFields(list);
    AddSeasonalFields(list);
  }

  /// <summary>
  /// Runs only when the shape's Erosion field reads YES, and skips entry 0. Entry 4 is read-only
  /// when LS is calculated and editable otherwise. Entry 2 is dropped, with its key removed, when a
  /// cover file is used. Every style is reassigned on each call, so a setting left over from an
  /// earlier shape does not persist.
  /// </summary>
  private void AddErosionFields(List<FieldCatalog.FieldDefinition> list)
  {
    if (!AppHelpers.EqualsIgnoreCaseTrimmed(AppHelpers.GetShapeFieldString(shape, "Erosion"), "YES"))
      return;
    FieldCatalog.FieldDefinition field = new FieldCatalog.FieldDefinition(ErosionLabels.GetFieldsHeading(), FieldCatalog.TEditStyle.esHeading, TGIS_FieldType.String);
    list.Add(field);
    for (int i = 1; i < erosionFields.Length; i++)
    {
      field = erosionFields[i];
      if (i == 4 && MainForm.GetErosionLabels().calculateLS)
        field.Style = FieldCatalog.TEditStyle.esReadOnly;
      else
        field.Style = FieldCatalog.TEditStyle.esEdit;
      if (i == 2 && MainForm.GetErosionLabels().useCoverFile)
        PropertyIndex.Remove(field.GetLayerFieldName());
      else
        list.Add(field);
    }
  }

  private void AddSeasonalFields(List<FieldCatalog.FieldDefinition> list)
  {
    Type editorType = typeof(ButtonEditor2);
    // With no loaded model the version defaults to SWMM5_2_4, so the seasonal rows still appear.
    SwmmVersions.SwmmVersion version = SwmmVersions.SwmmVersion.SWMM5_2_4;
    if (MainForm.gclass1_0 != null)
      version = MainForm.gclass1_0.tswmm_0;
    if (!SwmmVersions.IsVersion52(version))
      return;
    bool preview = SeasonalPatterns.IsPreviewMode();
    bool batch = SeasonalPatterns.IsBatchMode();
    FieldCatalog.FieldDefinition field = new FieldCatalog.FieldDefinition(SeasonalPatterns.IndentedHeader(), FieldCatalog.TEditStyle.esHeading, TGIS_FieldType.String);
    list.Add(field);
    for (int i = 0; i < SeasonalPatterns.Patterns().Length; i++)
    {
      field = SeasonalPatterns.Patterns()[i];
      field.EditorType = editorType;
      // The first two patterns always show, patterns 2 to 4 also show in preview mode, and pattern
      // 5 onwards shows in batch mode. For example, preview without batch over eight patterns
      // shows 0 to 4 and removes 5 to 7 by ShortName.
      bool include = i < 2 || (preview && i < 5) || (batch && i >= 5);
      if (!include)
      {
        PropertyIndex.Remove(field.ShortName);
        continue;
      }
      list.Add(field);
    }
  }

  /// <summary>
  /// Buildup fields follow the land-use fields in allFields. With N subcatchment fields, 3 land-use
  /// entries and 2 buildup entries, the indices read are N+3 and N+4. Indices past the end of
  /// allFields are skipped.
  /// </summary>
  private void AddSecondExtraFields(List<FieldCatalog.FieldDefinition> list)
  {
    if (MainForm.imethod_0().Lists[26].Count == 0)
      return;
    FieldCatalog.FieldDefinition field = new FieldCatalog.FieldDefinition(FieldCatalog.GetInitialBuildupHeading(), FieldCatalog.TEditStyle.esHeading, TGIS_FieldType.String);
    list.Add(field);
    int start = FieldCatalog.GetSubcatchmentFields().Length + MainForm.imethod_0().Lists[27].Count;
    for (int end = start + MainForm.imethod_0().Lists[26].Count, i = start; i < end; i++)
    {
      if (i < allFields.Length)
      {
        field = allFields[i];
        list.Add(field);
      }
    }
  }

  /// <summary>
  /// Land-use fields start right after the subcatchment fields in allFields, one per entry of
  /// Lists[27]. Indices past the end are skipped.
  /// </summary>
  private void AddFirstExtraFields(List<FieldCatalog.FieldDefinition> list)
  {
    if (MainForm.imethod_0().Lists[27].Count == 0)
      return;
    FieldCatalog.FieldDefinition field = new FieldCatalog.FieldDefinition(FieldCatalog.GetLandUseHeading(), FieldCatalog.TEditStyle.esHeading, TGIS_FieldType.String);
    list.Add(field);
    for (int end = FieldCatalog.GetSubcatchmentFields().Length + MainForm.imethod_0().Lists[27].Count, i = FieldCatalog.GetSubcatchmentFields().Length; i < end; i++)
    {
      if (i < allFields.Length)
      {
        field = allFields[i];
        list.Add(field);
      }
    }
  }

  /// <summary>
  /// Adds subcatchment fields 34 to 49, sixteen rows, only when GrndWater reads YES.
  /// </summary>
  private void AddGroundwaterFields(List<FieldCatalog.FieldDefinition> list)
  {
    if (AppHelpers.EqualsIgnoreCaseTrimmed(AppHelpers.GetShapeFieldString(shape, "GrndWater"), "YES"))
    {
      for (int i = 34; i < 50; i++)
        list.Add(FieldCatalog.GetSubcatchmentFields()[i]);
    }
  }

  /// <summary>
  /// Versions below 51015 use the model-wide process indexes. Later versions pick fields from the
  /// infiltration models of the selected shapes.
  /// </summary>
  private void AddInfiltrationFields(List<FieldCatalog.FieldDefinition> list)
  {
    int[] indices;
    if (swmmVersion < 51015d)
      indices = MainForm.imethod_0().GetProcessIndexes();
    else
      indices = GetInfiltrationIndices();
    AddInfiltrationHeaderRows(list, indices);
  }

  /// <summary>
  /// The default model is Options.Data[1]. Several distinct models among the selected shapes give
  /// the union of their fields, exactly one gives that model's fields, and none falls back to the
  /// default. A parsed index outside the model choices becomes 0.
  /// </summary>
  private int[] GetInfiltrationIndices()
  {
    List<long> ids = AppHelpers.GetSelectedShapeIds(shape.Layer);
    string method = MainForm.imethod_0().Options.Data[1];
    List<string> methods = CollectMatchingValues(shape.Layer, ids, method);
    if (methods.Count > 1)
      return MergeInfiltrationIndices(methods);
    if (methods.Count > 0)
      method = methods[0];
    int index;
    TOptions.TryParseUnit(method, out index);
    if (index < 0 || index >= FieldCatalog.GetInfiltrationModelChoices().Length)
      index = 0;
    return IndexSetHelper.GetInfiltrationModelFields(index);
  }

  /// <summary>
  /// Combines the field indices of each model, keeping each index once. Any exception, such as an
  /// index the helper rejects, returns IndexSetHelper.InfiltrationValues instead.
  /// </summary>
  private int[] MergeInfiltrationIndices(List<string> methods)
  {
    int[] result;
    try
    {
      Dictionary<int, int> seen = new Dictionary<int, int>();
      foreach (string method in methods)
      {
        int index;
        TOptions.TryParseUnit(method, out index);
        result = IndexSetHelper.GetInfiltrationModelFields(index);
        for (int i = 0; i < result.Length; i++)
        {
          int value = result[i];
          if (!seen.ContainsKey(value))
            seen.Add(value, value);
        }
      }
      List<int> merged = new List<int>();
      foreach (int key in seen.Keys)
        merged.Add(key);
      result = merged.ToArray();
    }
    catch
    {
      result = IndexSetHelper.InfiltrationValues;
    }
    return result;
  }

  /// <summary>
  /// Counts the selected shapes per infiltration keyword, ignoring case. A shape with an empty or
  /// unknown value counts toward defaultValue when that is a keyword, and is ignored otherwise.
  /// Returns each keyword with a count above zero. An exception during counting yields an empty
  /// list.
  /// </summary>
  internal static List<string> CollectMatchingValues(TGIS_LayerVector layer, List<long> ids, string defaultValue = null)
  {
    List<string> result = new List<string>();
    try
    {
      Dictionary<string, int> counts = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
      foreach (string name in FieldCatalog.InfiltrationModelKeywords)
        counts.Add(name, 0);
      for (int i = 0; i < ids.Count; i++)
      {
        string value = AppHelpers.GetShapeFieldString(layer.GetShape(ids[i]).MakeEditable(), FieldCatalog.InfiltrationModelField.ShortName);
        if (!string.IsNullOrEmpty(value) && counts.ContainsKey(value))
          counts[value] = counts[value] + 1;
        else if (defaultValue != null && counts.ContainsKey(defaultValue))
          counts[defaultValue] = counts[defaultValue] + 1;
      }
      foreach (KeyValuePair<string, int> pair in counts)
      {
        if (pair.Value > 0)
          result.Add(pair.Key);
      }
    }
    catch
    {
    }
    return result;
  }

  private void AddInfiltrationHeaderRows(List<FieldCatalog.FieldDefinition> list, int[] indices)
  {
    if (indices != null)
    {
      FieldCatalog.FieldDefinition header = new FieldCatalog.FieldDefinition("\t\t\t" + AppConstants.ViewLabel, FieldCatalog.TEditStyle.esHeading, TGIS_FieldType.String);
      list.Add(header);
      list.Add(FieldCatalog.InfiltrationModelField);
      AddEntriesByIndexArray(list, FieldCatalog.GetSubcatchmentFields(), indices);
    }
  }

  /// <summary>
  /// Returns 0 to 7, then 8 when requested, then 51, 9 and 10, in that order.
  /// </summary>
  protected List<int> GetBaseIndices(bool includeEight)
  {
    List<int> indices = new List<int>();
    indices.AddRange(new int[] { 0, 1, 2, 3, 4, 5, 6, 7 });
    if (includeEight)
      indices.Add(8);
    indices.AddRange(new int[] { 51, 9, 10 });
    return indices;
  }

  /// <summary>
  /// Converts the definitions to grid items in list order. isSecondMethod starts from the
  /// model-wide default. From version 51015 it is updated when the infiltration model row is
  /// reached, so it affects only field 31 rows listed after that row.
  /// </summary>
  protected void AddPropertyRows(CustomProperty customProperty, List<FieldCatalog.FieldDefinition> list)
  {
    if (list == null)
      return;
    string category = AppConstants.DeepIndentText;
    string suffix = AppConstants.SentenceEnd() + AppConstants.WordSpacing() + Localizer2.GetLocalizedString("3312");
    bool isSecondMethod = AppHelpers.EqualsIgnoreCaseTrimmed(MainForm.imethod_0().Options.Data[1], FieldCatalog.InfiltrationModelKeywords[2]);
    bool multiSelect = AppHelpers.HasMultipleSelectedShapes(shape.Layer);
    LayerHelper.ResolveCategory(ref category);
    for (int i = 0; i < list.Count; i++)
    {
      FieldCatalog.FieldDefinition field = list[i];
      CustomPropertyItem item;
      if (field.Style == FieldCatalog.TEditStyle.esHeading)
      {
        category = field.CaptionText;
        // If resolving the heading loses leading tabs, the raw caption is kept and registered with
        // SetCategory so its indentation survives. For example, a three-tab caption resolving to
        // one tab reverts to the three-tab text.
        int tabs = CountLeadingTabs(category);
        LayerHelper.ResolveCategory(ref category);
        if (CountLeadingTabs(category) < tabs)
        {
          category = field.CaptionText;
          LayerHelper.SetCategory(category);
        }
      }
      else if (TryAddProperty(field, category, out item))
      {
        item.editor = GetEditorType(field);
        // With several shapes selected, the Name, X and Y edit rows are locked and blanked, since
        // one value cannot stand for all of them.
        if (multiSelect && field.Style == FieldCatalog.TEditStyle.esEdit)
        {
          if (AppHelpers.EqualsIgnoreCaseTrimmed(field.CaptionText, "Name") || AppHelpers.EqualsIgnoreCaseTrimmed(field.ShortName, "X") || AppHelpers.EqualsIgnoreCaseTrimmed(field.ShortName, "Y"))
          {
            item.ChangeReadOnly(true);
            item.SetCurrentValue(string.Empty);
          }
        }
        if (field.Position == 23)
          item.propertyType = typeof(FileEditorType);
        string unit = field.Suffixes[UnitSystemIndex];
        string description;
        // Positions 43 and 44 insert the unit through a format placeholder; all other positions
        // append it.
        if (field.Position == 43 || field.Position == 44)
          description = string.Format(field.DescriptionText, unit);
        else
          description = field.DescriptionText + unit;
        if (swmmVersion >= 51015d && field.ShortName == FieldCatalog.InfiltrationModelField.ShortName)
          isSecondMethod = AppHelpers.EqualsIgnoreCaseTrimmed(item.GetCurrentValue()?.ToString(), FieldCatalog.InfiltrationModelKeywords[2]);
        // When the second infiltration keyword is active, field 31 is editable below 50014 and
        // read-only from then on, and its description is replaced either way.
        if (isSecondMethod && field.Position == 31)
        {
          if (swmmVersion < 50014d)
            item.ChangeReadOnly(false);
          else
            item.ChangeReadOnly(true);
          description = Localizer2.GetLocalizedString("150");
        }
        if (field.Position >= 45 && field.Position < 48)
          description += suffix;
        // Positions 45 to 48 are omitted below 51006 and otherwise get the report header prefix.
        // Positions 45 to 47 also get the localized suffix, and position 49 needs at least 51007.
        if (field.Position > 44 && field.Position <= 48)
        {
          if (swmmVersion < 51006d)
            continue;
          description += SwmmReportImporter.GetHeaderPrefix();
        }
        if (field.Position == 49 && swmmVersion < 51007d)
          continue;
        // Below 51013, positions 19 to 21 lose their editor and lock, but they are still shown
        // with the header note.
        if (field.Position == 19 || field.Position == 20 || field.Position == 21)
        {
          if (swmmVersion < 51013d)
          {
            item.ChangeReadOnly(true);
            item.editor = null;
          }
          description += SwmmReportImporter.GetSwmm5101Header();
        }
        if (ReferenceEquals(field, FieldCatalog.InfiltrationModelField))
        {
          // Below 51015 the infiltration model row is locked and then skipped, so it is not added
          // to customProperty.Properties.
          if (swmmVersion < 51015d)
          {
            item.ChangeReadOnly(true);
            item.editor = null;
            description += SwmmReportImporter.GetSwmm5103Header();
            continue;
          }
          item.choiceList = FieldCatalog.InfiltrationModelKeywords;
        }
        item.ChangeUnits(unit);
        item.ChangeDescription(description);
        if (field.Position == 5)
          item.choiceList = MainForm.imethod_0()?.GetRaingageIds();
        else if (field.Position == 6)
          item.choiceList = MainForm.gclass27_0.string_19;
        customProperty.Properties.Add(item);
      }
    }
  }

  /// <summary>
  /// Counts the tabs before the first other character. "\t\tX" gives 2, and null gives 0.
  /// </summary>
  private int CountLeadingTabs(string text)
  {
    int count = 0;
    if (text != null)
    {
      for (int i = 0; i < text.Length; i++)
      {
        if (text[i] != '\t')
          break;
        count++;
      }
    }
    return count;
  }

  /// <summary>
  /// Base indices including 8 come first, then the grouped fields, so the core rows lead the grid.
  /// </summary>
  private List<FieldCatalog.FieldDefinition> BuildRowList()
  {
    List<FieldCatalog.FieldDefinition> rows = new List<FieldCatalog.FieldDefinition>();
    List<int> indices = GetBaseIndices(true);
    AddEntriesByIndex(rows, FieldCatalog.GetSubcatchmentFields(), indices);
    AddSubcatchmentFields(rows);
    return rows;
  }

  /// <summary>
  /// Only button fields get an editor type. An explicit EditorType wins, then a description caption
  /// gets ButtonEditorType, position 23 gets SelectorEditorType, and positions 48 and 49 get
  /// ListEditorType; everything else returns null.
  /// </summary>
  private Type GetEditorType(FieldCatalog.FieldDefinition field)
  {
    if (field.Style == FieldCatalog.TEditStyle.esButton)
    {
      if (field.EditorType != null)
        return field.EditorType;
      if (field.CaptionText.Equals(FieldCatalog.GetDescriptionCaption(), StringComparison.InvariantCultureIgnoreCase))
        return typeof(ButtonEditorType);
      if (field.Position == 23)
        return typeof(SelectorEditorType);
      if (field.Position == 48 || field.Position == 49)
        return typeof(ListEditorType);
    }
    return null;
  }

  /// <summary>
  /// When no subcatchment with the shape's name is found, which includes a null shape, it calls
  /// method_13 on the shape and then method_487(true).
  /// </summary>
  private void EnsureShapeRegistered(TGIS_Shape shape)
  {
    string name = shape != null ? ShapeExtensions.GetName(shape) : null;
    if (MainForm.imethod_0().LookupSubcatch(name) == null)
    {
      MainForm.gclass27_0.method_13(shape, false, null, null);
      MainForm.method_487(true);
    }
  }
}
