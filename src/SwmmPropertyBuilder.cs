/*
 * Builds property-grid items for shapes on arc layers. The engine number comes from the running
 * SWMM engine, or from fixed SWMM5_2_4 when another engine is active. A link the project does not
 * know yet is first registered as a new shape. The main loop walks the layer's definitions and
 * assigns editors by edit style. It captures the Type value, which then filters later rows through
 * IsFieldApplicable, and it builds captions and descriptions with version gates for layer indexes
 * 8 and 5. Afterwards it appends inlet rows, event columns, result sections and the first map row,
 * runs the area calculator and stores the set. Layer ObjectTypeNames[5] finally gets
 * ApplyXsectRules.
 */
using PCSWMM;
using PCSWMM.EPANET;
using PCSWMM.LyrProp;
using TatukGIS.NDK;
using FieldDefinition = FieldCatalog.FieldDefinition;

internal class SwmmPropertyBuilder : ShapePropertyBuilder
{
    // Methods
    internal SwmmPropertyBuilder(TGIS_Shape selectedShape)
        : base(selectedShape)
    {
    }

    internal override void AddProperties(CustomProperty customProperty)
    {
        double swmm_version;
        if (MainForm.IsSwmmEngine() && MainForm.gclass1_0 != null)
        {
            swmm_version = SwmmVersions.GetNumber(MainForm.gclass1_0.tswmm_0);
        }
        else
        {
            swmm_version = SwmmVersions.GetNumber(SwmmVersions.SwmmVersion.SWMM5_2_4);
        }
        // A layer whose default type is not Arc gets no properties, and nothing is stored.
        if (shape.Layer.DefaultShapeType != TGIS_ShapeType.Arc)
        {
            return;
        }
        var layerVector = shape.Layer;
        // This flag holds only with the SWMM engine active on layer index 5. It gates the row 9
        // and 10 formatting, the Slope handling, the inlet rows and the extra result sections.
        bool isSWMM = MainForm.IsSwmmEngine() && LayerIndex == 5;
        var shapeName = shape == null ? null : ShapeExtensions.GetName(shape);
        // The first argument is LayerIndex + 3, so layer index 5 searches with 8.
        if (MainForm.GetProject().FindLink(LayerIndex + 3, shapeName) == null)
        {
            MainForm.gclass27_0.ProcessNewShape(shape, false, null, null);
            MainForm.RefreshStatusSafe(true);
        }
        string eksWithKsLdf = MainForm.GetProject().GetUnitSystemName();
        bool multiSelect = AppHelpers.HasMultipleSelectedShapes(layerVector);
        FieldDefinition[] array = ProjectLayerSync.GetFieldDefinitions(LayerIndex);
        string layerName = ((TGIS_Layer)shape.Layer).Name;

        string category = AppConstants.DeepIndentText;
        LayerHelper.ResolveCategory(ref category);
        // Until the Type row is read this stays empty, and IsFieldApplicable then accepts every
        // row. Rows that come before the Type row are therefore never filtered.
        string typeValue = "";
        // Headings are checked before TryAddProperty, so every heading changes the category.
        for (int i = 0; i < array.Length; i++)
        {
            FieldDefinition definition = array[i];
            definition.Position = i;
            CustomPropertyItem item;
            if (definition.Style == FieldCatalog.TEditStyle.esHeading)
            {
                category = definition.CaptionText;
                LayerHelper.ResolveCategory(ref category);
                continue;
            }
            if (TryAddProperty(definition, category, out item))
            {
                switch (definition.Style)
                {
                    case FieldCatalog.TEditStyle.esHeading:
                        category = definition.CaptionText;
                        LayerHelper.ResolveCategory(ref category);
                        continue;
                    case FieldCatalog.TEditStyle.esEdit:
                        {
                            // Under multi-selection, Name, OutletNode and InletNode are locked and
                            // blanked, as in the EPANET builder's link case.
                            if (!multiSelect)
                            {
                                break;
                            }
                            if (AppHelpers.EqualsIgnoreCaseTrimmed(definition.ShortName, "Name") || AppHelpers.EqualsIgnoreCaseTrimmed(definition.ShortName, "OutletNode") || AppHelpers.EqualsIgnoreCaseTrimmed(definition.ShortName, "InletNode"))
                            {
                                item.ChangeReadOnly(true);
                                item.SetCurrentValue(string.Empty);
                            }
                            break;
                        }
                    case FieldCatalog.TEditStyle.esButton:
                        {
                            // The pump curve's caption is a localized text (empty here, as the one
                            // smethod_28 gives), so its field name picks its editor.
                            if (definition.GetLayerFieldName() == "PumpCurve")
                            {
                                item.editor = typeof(CurveEditorType);
                            }
                            else if (definition.CaptionText == FieldCatalog.GetTimeSeriesCaption())
                            {
                                item.editor = typeof(StringEditor);
                            }
                            else if (definition.CaptionText == FieldCatalog.GetDescriptionCaption())
                            {
                                item.editor = typeof(ButtonEditorType);
                            }
                            else if(definition.CaptionText == FieldCatalog.GetStorageCurveCaption() || definition.CaptionText == FieldCatalog.GetCurveNameCaption() || definition.CaptionText == FieldCatalog.GetShapeCurveCaption())
                            {
                                item.editor = typeof(CurveEditorType);
                            }
                            else if(definition.CaptionText == FieldCatalog.ConduitFields()[24].CaptionText)
                            {
                                item.editor = typeof(GClass4);
                            }
                            break;
                        }
                    case FieldCatalog.TEditStyle.esComboEdit:
                        {
                            // The conduit's Transect and Street rows (ApplyXsectRules keeps them for those shapes).
                            if (definition.CaptionText == FieldCatalog.ConduitFields()[22].CaptionText)
                            {
                                item.editor = typeof(ChoiceEditorType);
                            }
                            else if (definition.CaptionText == FieldCatalog.ConduitFields()[26].CaptionText)
                            {
                                item.editor = typeof(PatternEditorType);
                            }
                            break;
                        }
                }
                if (definition.CaptionText == FieldCatalog.GetTypeCaption())
                {
                    typeValue = AppHelpers.GetShapeFieldString(shape, definition.GetLayerFieldName());
                }
                if (IsFieldApplicable(layerName, definition, typeValue))
                {
                    // Unlike the other helpers, the suffix here is appended to the caption as is,
                    // with no parentheses.
                    string text3 = definition.Suffixes[UnitSystemIndex];
                    string displayName = definition.CaptionText;
                    if (!string.IsNullOrEmpty(text3))
                    {
                        displayName += text3;
                    }
                    string text5;
                    // For rows 9 and 10 the description is a format string filled with the unit
                    // system name. The same name is added to the caption in parentheses.
                    if (isSWMM && (i == 9 || i == 10))
                    {
                        text5 = string.Format(definition.DescriptionText, eksWithKsLdf);
                        displayName = displayName + " (" + eksWithKsLdf + ")";
                    }
                    else
                    {
                        text5 = definition.DescriptionText + text3;
                    }
                    // On layer index 8, row 14 is dropped at engine number 51006 or below. Rows 16
                    // and 17 are dropped below 51010, and otherwise are editable only when the
                    // shape's WeirFields()[5] value equals WeirTypeKeywords[4]. The row at
                    // position 15 is locked without an editor below 51013, and its description
                    // always gets the header note.
                    if (LayerIndex == 8)
                    {
                        if (swmm_version <= 51006 && i == 14 || swmm_version < 51010 && (i == 17 || i == 16))
                        {
                            continue;
                        }
                        if (i == 17 || i == 16)
                        {
                            string text7 = AppHelpers.GetShapeFieldString(shape, FieldCatalog.WeirFields()[5].ShortName);
                            item.ChangeReadOnly(!AppHelpers.EqualsIgnoreCaseTrimmed(text7, FieldCatalog.WeirTypeKeywords[4]));
                        }
                        if (definition.Position == 15)
                        {
                            if (swmm_version < 51013)
                            {
                                item.ChangeReadOnly(true);
                                item.editor = null;
                            }
                            text5 += SwmmReportImporter.GetSwmm5101Header();
                        }
                    }
                    // On layer index 5, row 14 is dropped below 51006. Row 26 is locked without an
                    // editor below 52002, and row 27 is dropped below 52002.
                    if (LayerIndex == 5)
                    {
                        if (i == 14)
                        {
                            if (swmm_version < 51006)
                            {
                                continue;
                            }
                            text5 = text5 + AppConstants.SentenceEnd() + SwmmReportImporter.GetHeaderPrefix();
                        }
                        else if (i == 26)
                        {
                            if (swmm_version < 52002)
                            {
                                item.ChangeReadOnly(true);
                                item.editor = null;
                                text5 += SwmmReportImporter.GetSwmm52Header();
                            }
                        }
                        else if (i == 27)
                        {
                            if (swmm_version < 52002)
                            {
                                continue;
                            }
                            text5 = text5 + AppConstants.SentenceEnd() + SwmmReportImporter.GetSwmm52Header();
                        }
                    }
                    item.ChangeDisplayName(displayName);
                    item.ChangeDescription(text5);
                    // The Slope row moves to the unindented category and is read-only, and it is
                    // blanked when several shapes are selected.
                    if (isSWMM && AppHelpers.EqualsIgnoreCaseTrimmed(item.GetKey(), "Slope"))
                    {
                        item.SetCategory(AppConstants.UnindentedText);
                        item.ChangeReadOnly(true);
                        if (multiSelect)
                        {
                            item.SetCurrentValue(string.Empty);
                        }
                    }
                    customProperty.Properties.Add(item);
                }
            }
        }
        if (isSWMM)
        {
            bool flag2 = AppHelpers.EqualsIgnoreCaseTrimmed(AppHelpers.GetShapeFieldString(shape, "Inlet"), "YES");
            // The non-short-circuit & gives the same result as && here, because both sides are
            // plain bools.
            if (swmm_version >= 52002 & flag2)
            {
                AddLookupProperties(FormInletUsage.GetInletProperties(), customProperty, ProjectControl.ExportFolderLabel);
            }
            else
            {
                // When inlet rows are not shown, each inlet field is still claimed through
                // TryAddProperty so that StoreCustomProperty does not list it.
                for (int j = 0; j < FormInletUsage.GetInletProperties().Length; j++)
                {
                    FieldDefinition inletDefinition = FormInletUsage.GetInletProperties()[j];
                    CustomPropertyItem inletItem;
                    this.TryAddProperty(inletDefinition, category, out inletItem);
                }
            }
        }
        if (MainForm.ModelBridge.ExportOptions.UpdateColumns(shape, AppConstants.PrintMenuTitle))
        {
            AddLookupProperties(EventAnalysis2.GetColumnDefinitions(), customProperty, EventAnalysis2.GetGroupName());
        }
        // AddUnitizedProperties adds rows only when the units table passed is non-null.
        AddUnitizedProperties(SwmmReportImporter.GetColumnsForSection(LayerIndex), SwmmReportImporter.GetLabelsForSection(LayerIndex), SwmmReportImporter.GetUnitsForSection(LayerIndex), customProperty);
        if (isSWMM)
        {
            AddUnitizedProperties(SwmmReportImporter.GetLinkFlowColumns(), SwmmReportImporter.GetLinkFlowLabels(), SwmmReportImporter.SurchargeUnits, customProperty);
            // The flow regime default values array is passed in the units-table argument.
            AddUnitizedProperties(FlowRegimeFields.GetDefinitions(), FlowRegimeFields.GetLabels(), FlowRegimeFields.GetDefaultValues(), customProperty);
            AddDimensionProperties(SpreadFields.GetDefinitions(), customProperty, AppConstants.ItemIndentText);
        }
        if (AppHelpers.EqualsIgnoreCaseTrimmed(((TGIS_Layer)shape.Layer).Name, AppConstants.ObjectTypeNames[6]))
        {
            AddUnitizedProperties(SwmmReportImporter.GetPumpColumns(), SwmmReportImporter.GetPumpLabels(), SwmmReportImporter.GetPumpUnits(), customProperty);
        }
        AddUnitizedProperties(MainForm.gclass27_0.gclass38_1, null, MainForm.gclass27_0.PollutantLoadUnits, customProperty);
        // Only the first map row that yields an item is added here, because stopAfterFirst is
        // true.
        AddMapProperties(MainForm.MapPanel.gclass38_9, customProperty, true);
        LayerAreaCalculator calculator = new LayerAreaCalculator();
        calculator.AddCustomProperties(customProperty, shape, PropertyIndex, LayerHelper);
        StoreCustomProperty(customProperty);
        if (layerName == AppConstants.ObjectTypeNames[5])
        {
            // ApplyXsectRules runs on the stored property set, using the shape's XSection value.
            MainForm.gclass27_0.ApplyXsectRules(customProperty, AppHelpers.GetShapeFieldString(shape, "XSection"));
        }
    }

    private bool IsFieldApplicable(string layerName, FieldDefinition definition, string typeValue)
    {
        // Every row is accepted when the Type value is empty, and for every layer other than
        // ObjectTypeNames[9].
        bool result = true;
        if (typeValue == "")
        {
            return result;
        }
        if (layerName == AppConstants.ObjectTypeNames[9])
        {
            var i = 0;
            while (i < FieldCatalog.OutletRatingCurveKeywords.Length)
            {
                if (typeValue == FieldCatalog.OutletRatingCurveKeywords[i])
                {
                    break;
                }
                else
                {
                    i++;
                }
            }
            // The loop leaves i at the index of the matching OutletRatingCurveKeywords entry, or
            // at the array length if none matches. Index 0 or 2 hides position 10, and index 1 or
            // 3 hides positions 8 and 9. Any other index, including no match, hides nothing.
            switch (i)
            {
                case 0:
                    if (definition.Position == 10)
                        result = false;
                    break;
                case 1:
                    if (definition.Position == 8 || definition.Position == 9)
                        result = false;
                    break;
                case 2:
                    if (definition.Position == 10)
                        result = false;
                    break;
                case 3:
                    if (definition.Position == 8 || definition.Position == 9)
                        result = false;
                    break;
            }
        }
        return result;
    }
}
