/*
 * Builds the property-grid rows for a runoff shape, choosing which runoff, routing and
 * infiltration fields to show from the runoff method resolved from the shape's RunoffType field.
 * The constructor reads that method, the infiltration method and the concentration method once.
 * AddProperties then adds the base subcatchment rows, followed either by a single runoff type row
 * when the selection mixes runoff types, or by the full method-specific sections. Each section is
 * a list of field definitions in which heading entries switch the category for the rows after
 * them. MainForm.gclass27_0.string_20 carries the choice list for field position 15 from the
 * section builders to SetChoices, so the sections must be built before AddRows runs.
 */
using System;
using System.Collections.Generic;
using PCSWMM;
using TatukGIS.NDK;

#nullable disable

internal class RunoffPropertyBuilder : ShapePropertyBuilder2
{
  /// <summary>
  /// Method number from TryFindRunoffMethod. The branches below handle 0 to 9 individually, and a
  /// negative value gets no infiltration section.
  /// </summary>
  private int runoffMethod;
  /// <summary>
  /// RunoffType text read from the shape, which TryFindRunoffMethod may rewrite through its ref
  /// argument. IsUniformRunoffType compares the other selected shapes against this value.
  /// </summary>
  private string runoffType;
  private string infiltrationMethod;
  private int concentrationMethod;
  /// <summary>
  /// True only when RunoffTypeValues.TryGetMethod succeeded. It gates the concentration rows in
  /// AddRoutingSection and makes field position 1 read-only.
  /// </summary>
  private bool hasConcentrationMethod;
  private bool sameRunoffType;
  /// <summary>
  /// Set only for method 7, when field 20 matches the second entry of YearVersions. It selects the
  /// revised zone and watershed lists instead of the legacy ones.
  /// </summary>
  private bool useRevisedZones;
  /// <summary>
  /// Set once method 7 uses fattening option 2, which makes field position 24 read-only. Nothing
  /// clears it for the rest of this builder's life.
  /// </summary>
  private bool hasFattening;

  internal RunoffPropertyBuilder(TGIS_Shape shape) : base(shape)
  {
    runoffType = AppHelpers.GetShapeFieldString(shape, "RunoffType");
    ArmLayerController.TryFindRunoffMethod(ref runoffType, false, out runoffMethod);
    infiltrationMethod = AppHelpers.GetShapeFieldString(shape, RunoffOptions.FieldDefinitions()[2].GetLayerFieldName());
    // An empty infiltration method is replaced by the default and written back to the shape, so
    // later reads of the field agree with the section chosen in AddInfiltrationSection.
    if (string.IsNullOrEmpty(infiltrationMethod))
    {
      infiltrationMethod = RunoffOptions.DefaultParameterValues[2];
      shape.SetField(RunoffOptions.FieldDefinitions()[2].GetLayerFieldName(), infiltrationMethod);
    }
    hasConcentrationMethod = RunoffTypeValues.TryGetMethod(shape, out concentrationMethod);
    if (runoffMethod == 7)
      useRevisedZones = AppHelpers.EqualsIgnoreCaseTrimmed(AppHelpers.GetShapeFieldString(shape, RunoffOptions.FieldDefinitions()[20].GetLayerFieldName()), RunoffOptions.YearVersions[1]);
  }

  internal override void AddProperties(CustomProperty customProperty)
  {
    // Node ids and a cleared string_20 must be in place before any rows are built. string_20 is
    // refilled only by the IDF, method 7 and method 8 sections.
    MainForm.gclass27_0.string_19 = MainForm.imethod_0().GetNodeIds(false);
    MainForm.gclass27_0.string_20 = null;
    sameRunoffType = IsUniformRunoffType();
    AddBaseRows(customProperty);
    // When the selected shapes differ in runoff type, only the runoff type row is shown, because
    // method-specific fields would not apply to all of them.
    if (!sameRunoffType)
      AddMixedSelectionRows(customProperty);
    else
      AddUniformSelectionRows(customProperty);
    AddDimensionProperties(RunoffOptions.TotalDefinitions(), customProperty, AppConstants.ItemIndentText);
    AddMapProperties(MainForm.MapPanel.gclass38_7, customProperty, true);
    StoreCustomProperty(customProperty);
  }

  private void AddMixedSelectionRows(CustomProperty customProperty)
  {
    List<FieldCatalog.FieldDefinition> rows = new List<FieldCatalog.FieldDefinition>();
    FieldCatalog.FieldDefinition field = RunoffOptions.FieldDefinitions()[18];
    rows.Add(new FieldCatalog.FieldDefinition(RunoffOptions.labelIndentDeep, FieldCatalog.TEditStyle.esHeading, TGIS_FieldType.String));
    rows.Add(field);
    AddRows(rows, customProperty);
    RemoveRunoffEntries();
  }

  private void AddUniformSelectionRows(CustomProperty customProperty)
  {
    List<FieldCatalog.FieldDefinition> rows = new List<FieldCatalog.FieldDefinition>();
    AddRunoffSection(rows);
    AddRoutingSection(rows);
    AddInfiltrationSection(rows);
    AddRows(rows, customProperty);
    RemoveRunoffEntries();
  }

  /// <summary>
  /// Runs after the runoff rows have been added. It drops the keys of the selected fields and of
  /// every RunoffOptions field from PropertyIndex.
  /// </summary>
  private void RemoveRunoffEntries()
  {
    List<FieldCatalog.FieldDefinition> selected = RunoffOptions.GetSelectedFields();
    RemoveEntries(selected.ToArray());
    RemoveEntries(RunoffOptions.FieldDefinitions());
  }

  /// <summary>
  /// Method 7 shows only field 1, and method 8 shows fields 0 and 1. Methods 0, 1, 2, 4, 5, 6 and 9
  /// show field 0, then the concentration rows, then field 1. Method 3 and any other value add
  /// nothing, not even a heading.
  /// </summary>
  private void AddRoutingSection(List<FieldCatalog.FieldDefinition> list)
  {
    if (runoffMethod == 7)
    {
      list.Add(new FieldCatalog.FieldDefinition(RunoffOptions.labelIndent, FieldCatalog.TEditStyle.esHeading, TGIS_FieldType.String));
      list.Add(RunoffOptions.FieldDefinitions()[1]);
      return;
    }
    if (runoffMethod == 8)
    {
      list.Add(new FieldCatalog.FieldDefinition(RunoffOptions.labelIndent, FieldCatalog.TEditStyle.esHeading, TGIS_FieldType.String));
      list.Add(RunoffOptions.FieldDefinitions()[0]);
      list.Add(RunoffOptions.FieldDefinitions()[1]);
      return;
    }
    if (runoffMethod == 0 || runoffMethod == 1 || runoffMethod == 2 || runoffMethod == 5 || runoffMethod == 4 || runoffMethod == 9 || runoffMethod == 6)
    {
      list.Add(new FieldCatalog.FieldDefinition(RunoffOptions.labelIndent, FieldCatalog.TEditStyle.esHeading, TGIS_FieldType.String));
      list.Add(RunoffOptions.FieldDefinitions()[0]);
      // Concentration method 0 adds field 5, method 1 adds field 9, and method 3 adds field 19.
      // Any other value adds only the subcatchment field 9 row, with no extra parameter row.
      if (hasConcentrationMethod)
      {
        list.Add(FieldCatalog.GetSubcatchmentFields()[9]);
        if (concentrationMethod == 0)
          list.Add(RunoffOptions.FieldDefinitions()[5]);
        else if (concentrationMethod == 1)
          list.Add(RunoffOptions.FieldDefinitions()[9]);
        else if (concentrationMethod == 3)
          list.Add(RunoffOptions.FieldDefinitions()[19]);
      }
      list.Add(RunoffOptions.FieldDefinitions()[1]);
    }
  }

  private void AddRunoffSection(List<FieldCatalog.FieldDefinition> list)
  {
    list.Add(new FieldCatalog.FieldDefinition(RunoffOptions.labelIndentDeep, FieldCatalog.TEditStyle.esHeading, TGIS_FieldType.String));
    list.Add(RunoffOptions.FieldDefinitions()[18]);
    AddMethodFields(list);
  }

  /// <summary>
  /// Starts from GetBaseIndices(false), which gives 0 to 7, 51, 9 and 10, then removes the rows the
  /// method does not use. For method 6 the result is 0, 1, 2, 3, 4, 6, 7, 51, 9.
  /// </summary>
  private void AddBaseRows(CustomProperty customProperty)
  {
    List<FieldCatalog.FieldDefinition> rows = new List<FieldCatalog.FieldDefinition>();
    List<int> indices = GetBaseIndices(false);
    if (runoffMethod == 6)
    {
      indices.Remove(5);
      indices.Remove(10);
    }
    else if (runoffMethod == 7)
    {
      indices.Remove(9);
      indices.Remove(5);
    }
    else if (runoffMethod == 8)
    {
      indices.Remove(5);
    }
    AddEntriesByIndex(rows, FieldCatalog.GetSubcatchmentFields(), indices);
    AddPropertyRows(customProperty, rows);
  }

  /// <summary>
  /// Dispatches to the parameter rows for each method. Method 9 and any unlisted value add no
  /// parameter rows.
  /// </summary>
  private void AddMethodFields(List<FieldCatalog.FieldDefinition> list)
  {
    if (runoffMethod == 0 || runoffMethod == 1 || runoffMethod == 2)
      AddUnitHydrographFields(list);
    else if (runoffMethod == 3)
      AddMethodThreeFields(list);
    else if (runoffMethod == 4)
      AddMethodFourFields(list);
    else if (runoffMethod == 5)
      AddMethodFiveFields(list);
    else if (runoffMethod == 6)
      AddIdfFields(list);
    else if (runoffMethod == 7)
      AddMethodSevenFields(list);
    else if (runoffMethod == 8)
      AddMethodEightFields(list);
  }

  private void AddUnitHydrographFields(List<FieldCatalog.FieldDefinition> list)
  {
    // Methods 1 and 2 show field 6, and method 0 shows none. Field 27 appears only for method 1,
    // and only when the shape's dimensionless unit hydrograph is user entered.
    if (runoffMethod == 1 || runoffMethod == 2)
      list.Add(RunoffOptions.FieldDefinitions()[6]);
    if (runoffMethod == 1 && DimensionlessUnitHydrograph.IsUserEntered(shape))
      list.Add(RunoffOptions.FieldDefinitions()[27]);
  }

  private void AddMethodThreeFields(List<FieldCatalog.FieldDefinition> list)
  {
    list.Add(RunoffOptions.FieldDefinitions()[10]);
    list.Add(RunoffOptions.FieldDefinitions()[11]);
  }

  private void AddMethodFourFields(List<FieldCatalog.FieldDefinition> list)
  {
    list.Add(RunoffOptions.FieldDefinitions()[12]);
  }

  private void AddMethodFiveFields(List<FieldCatalog.FieldDefinition> list)
  {
    list.Add(RunoffOptions.FieldDefinitions()[13]);
  }

  /// <summary>
  /// Methods 6, 7, 8 and negative methods get no infiltration section. Infiltration index 3 uses
  /// RunoffOptions fields 7 and 8. Indices 0 and 1 use the IndexSetHelper subcatchment fields plus
  /// subcatchment fields 13 and 14. Index 2 uses RunoffOptions fields 5, 3 and 4. An unrecognised
  /// index leaves indices null, so nothing is added.
  /// </summary>
  private void AddInfiltrationSection(List<FieldCatalog.FieldDefinition> list)
  {
    if (runoffMethod == 6 || runoffMethod == 7 || runoffMethod == 8 || runoffMethod < 0)
      return;
    bool addExtras = false;
    FieldCatalog.FieldDefinition[] source = null;
    int[] indices = null;
    int method = InfiltrationModel.FindMethodIndex(infiltrationMethod);
    if (method == 3)
    {
      indices = new int[2] { 7, 8 };
      source = RunoffOptions.FieldDefinitions();
    }
    else if (method == 0)
    {
      indices = IndexSetHelper.GetInfiltrationModelFields(0);
      source = FieldCatalog.GetSubcatchmentFields();
      addExtras = true;
    }
    else if (method == 1)
    {
      indices = IndexSetHelper.GetInfiltrationModelFields(1);
      source = FieldCatalog.GetSubcatchmentFields();
      addExtras = true;
    }
    else if (method == 2)
    {
      indices = new int[3] { 5, 3, 4 };
      source = RunoffOptions.FieldDefinitions();
      // Fields 5, 3 and 4 may already be in the list, for example field 5 from concentration
      // method 0. They are removed first so each appears once, under the infiltration heading.
      RemoveListedFields(list, indices);
    }
    AddInfiltrationRows(list, source, indices, addExtras);
  }

  /// <summary>
  /// Walks backwards so that RemoveAt does not shift entries still waiting to be checked. Matching
  /// is by reference identity against FieldDefinitions(), not by name.
  /// </summary>
  private void RemoveListedFields(List<FieldCatalog.FieldDefinition> list, int[] indices)
  {
    for (int i = list.Count - 1; i >= 0; i--)
    {
      for (int j = 0; j < indices.Length; j++)
      {
        if (ReferenceEquals(list[i], RunoffOptions.FieldDefinitions()[indices[j]]))
        {
          list.RemoveAt(i);
          break;
        }
      }
    }
  }

  /// <summary>
  /// Null indices means no infiltration model matched, so not even the heading is added. Otherwise
  /// the order is heading, infiltration method row (field 2), optional extras, then the model
  /// fields.
  /// </summary>
  private void AddInfiltrationRows(List<FieldCatalog.FieldDefinition> list, FieldCatalog.FieldDefinition[] source, int[] indices, bool addExtras)
  {
    if (indices != null)
    {
      FieldCatalog.FieldDefinition header = new FieldCatalog.FieldDefinition(RunoffOptions.labelIndentAlt, FieldCatalog.TEditStyle.esHeading, TGIS_FieldType.String);
      list.Add(header);
      list.Add(RunoffOptions.FieldDefinitions()[2]);
      if (addExtras)
        AddInfiltrationExtras(list);
      AddEntriesByIndexArray(list, source, indices);
    }
  }

  private void AddInfiltrationExtras(List<FieldCatalog.FieldDefinition> list)
  {
    list.Add(FieldCatalog.GetSubcatchmentFields()[13]);
    list.Add(FieldCatalog.GetSubcatchmentFields()[14]);
  }

  /// <summary>
  /// Adds the IDF rows 9, 14, 15 and 16, then a heading and field 17, which IsReadOnly always
  /// locks. Field 15's choices become the duration labels of the curve named in field 14, or null
  /// when no curve loads.
  /// </summary>
  private void AddIdfFields(List<FieldCatalog.FieldDefinition> list)
  {
    List<int> indices = new List<int>();
    indices.Add(9);
    indices.Add(14);
    indices.Add(15);
    indices.Add(16);
    AddEntriesByIndex(list, RunoffOptions.FieldDefinitions(), indices);
    FieldCatalog.FieldDefinition header = new FieldCatalog.FieldDefinition(AppConstants.ItemIndentText, FieldCatalog.TEditStyle.esHeading, TGIS_FieldType.String);
    list.Add(header);
    list.Add(RunoffOptions.FieldDefinitions()[17]);
    MainForm.gclass27_0.string_20 = GetIdfDurations();
  }

  private string[] GetIdfDurations()
  {
    FieldCatalog.FieldDefinition field = RunoffOptions.FieldDefinitions()[14];
    return IdfCurve.LoadByName(AppHelpers.GetShapeFieldString(shape, field.GetLayerFieldName()))?.GetDurationLabels();
  }

  /// <summary>
  /// Rows 20, 21, 15, 22 and 23 always appear. Fattening index 1 adds field 24, and index 2 adds 5,
  /// 25 and 24 and locks 24; other values add neither. Field 15's choices become
  /// RunoffOptions.ReturnPeriods. Field 25's description is set here because method 8 also writes a
  /// description to field 25.
  /// </summary>
  private void AddMethodSevenFields(List<FieldCatalog.FieldDefinition> list)
  {
    List<int> indices = new List<int>();
    indices.Add(20);
    indices.Add(21);
    indices.Add(15);
    indices.Add(22);
    indices.Add(23);
    int fattening = RainfallRunoffModel.ReadFatteningIndex(shape);
    if (fattening == 1)
    {
      indices.Add(24);
    }
    else if (fattening == 2)
    {
      indices.Add(5);
      indices.Add(25);
      indices.Add(24);
      hasFattening = true;
    }
    AddEntriesByIndex(list, RunoffOptions.FieldDefinitions(), indices);
    MainForm.gclass27_0.string_20 = RunoffOptions.ReturnPeriods;
    RunoffOptions.FieldDefinitions()[25].WithDescriptionText(Localizer2.GetLocalizedString("9848"));
  }

  /// <summary>
  /// Method 8 shows fields 22, 25, 15 and 26. Field 15 takes its choices from
  /// CurveOptions.ReturnPeriods, and field 25 gets its own description text.
  /// </summary>
  private void AddMethodEightFields(List<FieldCatalog.FieldDefinition> list)
  {
    List<int> indices = new List<int>();
    indices.Add(22);
    indices.Add(25);
    indices.Add(15);
    indices.Add(26);
    AddEntriesByIndex(list, RunoffOptions.FieldDefinitions(), indices);
    MainForm.gclass27_0.string_20 = CurveOptions.ReturnPeriods;
    RunoffOptions.FieldDefinitions()[25].WithDescriptionText(Localizer2.GetLocalizedString("9849"));
  }

  /// <summary>
  /// A selection of zero or one shape counts as uniform. Otherwise each selected shape's RunoffType
  /// is compared with runoffType, trimmed and ignoring case, and the method returns false at the
  /// first mismatch.
  /// </summary>
  private bool IsUniformRunoffType()
  {
    TGIS_LayerVector layer = shape.Layer;
    List<long> ids = AppHelpers.GetSelectedShapeIds(layer);
    if (ids.Count > 1)
    {
      for (int i = 0; i < ids.Count; i++)
      {
        if (!AppHelpers.EqualsIgnoreCaseTrimmed(AppHelpers.GetShapeFieldString(layer.GetShape(ids[i]).MakeEditable(), "RunoffType"), runoffType))
          return false;
      }
    }
    return true;
  }

  /// <summary>
  /// Heading entries only change the category used by the rows that follow them. The special cases
  /// below key on field.Position, whichever definition array the field came from.
  /// </summary>
  private void AddRows(List<FieldCatalog.FieldDefinition> list, CustomProperty customProperty)
  {
    string category = AppConstants.DeepIndentText;
    LayerHelper.ResolveCategory(ref category);
    for (int i = 0; i < list.Count; i++)
    {
      FieldCatalog.FieldDefinition field = list[i];
      if (field.Style == FieldCatalog.TEditStyle.esHeading)
      {
        category = field.CaptionText;
        LayerHelper.ResolveCategory(ref category);
      }
      else
      {
        CustomPropertyItem item;
        if (TryAddProperty(field, category, out item))
        {
          item.editor = GetRunoffEditorType(field);
          // Method 2 locks field 6 at "284" and writes that value back to the shape. Method 1
          // turns a stored "284" back into "Standard (483.4)", so switching a shape from method 2
          // to method 1 restores the standard value rather than keeping the locked one.
          if (field.Position == 6 && runoffMethod == 2)
          {
            item.ChangeReadOnly(true);
            if (item.GetCurrentValue()?.ToString() != "284")
            {
              item.SetCurrentValue("284");
              shape.SetField(field.GetLayerFieldName(), item.GetCurrentValue());
            }
          }
          else
          {
            item.ChangeReadOnly(IsReadOnly(field.Position));
          }
          if (field.Position == 6 && runoffMethod == 1)
          {
            if (item.GetCurrentValue()?.ToString() == "284")
            {
              item.SetCurrentValue("Standard (483.4)");
              shape.SetField(field.GetLayerFieldName(), item.GetCurrentValue());
            }
          }
          SetChoices(item, field.Position);
          item.ChangeUnits(field.Suffixes[UnitSystemIndex]);
          customProperty.Properties.Add(item);
        }
      }
    }
  }

  /// <summary>
  /// Assigns choice lists by field position. A position not listed here keeps whatever choiceList
  /// the item already has.
  /// </summary>
  private void SetChoices(CustomPropertyItem item, int fieldIndex)
  {
    if (fieldIndex == 18)
    {
      item.choiceList = RunoffOptions.UnitHydrographMethods;
      return;
    }
    if (fieldIndex == 2)
    {
      item.choiceList = InfiltrationModel.MethodNames;
      return;
    }
    if (fieldIndex == 3)
    {
      item.choiceList = InfiltrationValues.ChoiceLabels;
      return;
    }
    if (fieldIndex == 0)
    {
      item.choiceList = GetUnitChoices(runoffMethod);
      return;
    }
    if (fieldIndex == 6)
    {
      item.choiceList = DimensionlessUnitHydrograph.PrfLabels;
      return;
    }
    if (fieldIndex == 15)
    {
      item.choiceList = MainForm.gclass27_0.string_20;
      return;
    }
    if (fieldIndex == 20)
    {
      item.choiceList = RunoffOptions.YearVersions;
      return;
    }
    if (fieldIndex == 21)
    {
      // Field 21 lists watershed names under revised zones and soil group codes otherwise.
      item.choiceList = useRevisedZones ? RunoffOptions.WatershedNames : RunoffOptions.SoilGroupCodes;
      return;
    }
    if (fieldIndex == 22)
    {
      item.choiceList = GetZoneChoices();
      return;
    }
    if (fieldIndex == 23)
      item.choiceList = RunoffOptions.RunoffModes;
  }

  internal static string[] GetUnitChoices(int method)
  {
    if (method == 8)
      return RunoffTypeValues.ModratMethodNames;
    return RunoffTypeValues.MethodNames;
  }

  private string[] GetZoneChoices()
  {
    if (runoffMethod == 7)
    {
      if (!useRevisedZones)
        return RunoffOptions.LegacyZoneKeys;
      return RunoffOptions.RevisedZoneKeys;
    }
    if (runoffMethod == 8)
      return GetRangeChoices();
    return null;
  }

  /// <summary>
  /// Returns the strings "2" to "180", which is 179 values, used as the choices for field 22 under
  /// method 8.
  /// </summary>
  private string[] GetRangeChoices()
  {
    List<string> values = new List<string>();
    for (int i = 2; i < 181; i++)
      values.Add(i.ToString());
    return values.ToArray();
  }

  /// <summary>
  /// Only button-style fields get an editor type. An explicit EditorType wins, then a description
  /// caption gets ButtonEditorType, then position 14 gets CustomPropertyEditor; every other field
  /// returns null.
  /// </summary>
  private Type GetRunoffEditorType(FieldCatalog.FieldDefinition field)
  {
    if (field.Style == FieldCatalog.TEditStyle.esButton)
    {
      if (field.EditorType != null)
        return field.EditorType;
      if (field.CaptionText.Equals(FieldCatalog.GetDescriptionCaption(), StringComparison.InvariantCultureIgnoreCase))
        return typeof(ButtonEditorType);
      if (field.Position == 14)
        return typeof(CustomPropertyEditor);
    }
    return null;
  }

  /// <summary>
  /// Field 4 locks when the shape uses default infiltration values, and field 1 locks when a
  /// concentration method supplies it. Field 17 is always locked, and field 24 only for method 7
  /// with fattening.
  /// </summary>
  private bool IsReadOnly(int fieldIndex)
  {
    if (fieldIndex == 4 && InfiltrationValues.IsDefaultSelected(shape))
      return true;
    if (fieldIndex == 1 && hasConcentrationMethod)
      return true;
    if (fieldIndex == 17)
      return true;
    return runoffMethod == 7 && fieldIndex == 24 && hasFattening;
  }
}
