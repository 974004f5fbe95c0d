/*
 * Base builder that turns a selected shape's attributes into property-grid items. The constructor
 * captures the main form, the layer's field-name index map, a layer wrapper with its category
 * index built, the layer name index and the project's unit system index. CreateBuilder picks a
 * subclass by the layer's default shape type, and subclasses override AddProperties. Subclasses
 * use the protected helpers, each of which walks a FieldDefinition array, makes items through
 * TryAddProperty, adjusts captions, units and read-only state, and adds the items.
 * StoreCustomProperty then adds whatever fields remain unclaimed and publishes the set to
 * AppContext.customProperty_0.
 */
using System;
using System.Windows.Forms;
using PCSWMM;
using TatukGIS.NDK;
using System.Collections.Generic;
using PCSWMM.EPANET;
using System.Linq;
using PCSWMM.LyrProp;
using System.Linq.Expressions;
using FieldDefinition = FieldCatalog.FieldDefinition;

/// <summary>
/// This class gets all of the properties from the selected Shape.
/// There is one of these classes for each type of layer
/// </summary>
internal class ShapePropertyBuilder
{
    // Fields
    protected FormMain MainForm;
    protected TGIS_Shape shape;
    /// <summary>
    /// Field name to index map for the layer. TryAddProperty removes each name it uses, and
    /// StoreCustomProperty builds its field list from what remains, so a field appears at most
    /// once.
    /// </summary>
    protected Dictionary<string, int> PropertyIndex;
    protected LayerFieldConfig LayerHelper;
    protected int LayerIndex;
    /// <summary>
    /// This index selects the column in each definition's Suffixes and in the second dimension of
    /// unit tables.
    /// </summary>
    protected int UnitSystemIndex;
    /// <summary>
    /// AddLookupProperties sets this to the inlet row 0 item so that FillLinkChoices can refill its
    /// choices later. Because it is static, it is shared by all builders and keeps the item set
    /// most recently.
    /// </summary>
    private static CustomPropertyItem linkChoicesItem;

    // Methods
    internal ShapePropertyBuilder(TGIS_Shape selectedShape)
    {
        MainForm = AppContext.MainForm;
        shape = selectedShape;
        PropertyIndex = LayerUtils.GetFieldIndexMap(selectedShape.Layer);
        LayerHelper = VectorLayerExtensions.GetOrCreateLayerWrapper(selectedShape.Layer);
        LayerHelper.BuildCategoryIndex();
        LayerIndex = MainForm.GetLayerNameIndex(selectedShape.Layer.Name);
        UnitSystemIndex = (int)MainForm.GetActiveProject().UnitSystem;
    }

    internal virtual void AddProperties(CustomProperty customProperty)
    {

    }

    protected void StoreCustomProperty(CustomProperty customProperty)
    {
        LayerFieldConfig.AddPropertiesTo(ProjectLayerSync.GetFieldInfos(shape.Layer, PropertyIndex), shape, customProperty);
        AppContext.customProperty_0 = customProperty;
    }

    internal static ShapePropertyBuilder CreateBuilder(TGIS_Shape selectedShape)
    {
        // Arc layers get SwmmPropertyBuilder, and point and polygon layers get the other two
        // builders. Unknown, Null, MultiPoint and Complex layers get null. Any other type gets the
        // point builder only when HasDefaultPointType holds, and null otherwise, so callers must
        // handle a null result.
        switch (selectedShape.Layer.DefaultShapeType)
        {
            case TGIS_ShapeType.Point:
                return new ShapePropertyBuilder3(selectedShape);
            case TGIS_ShapeType.Polygon:
                return new ShapePropertyBuilder2(selectedShape);
            case TGIS_ShapeType.Arc:
                return new SwmmPropertyBuilder(selectedShape);
            case TGIS_ShapeType.Unknown:
            case TGIS_ShapeType.Null:
            case TGIS_ShapeType.MultiPoint:
            case TGIS_ShapeType.Complex:
                break;
            default:
                if (VectorLayerExtensions.HasDefaultPointType(selectedShape.Layer))
                {
                    return new ShapePropertyBuilder3(selectedShape);
                }
                break;
        }
        return null;
    }

    /// <summary>
    /// Returns false when the definition's layer field is absent or already claimed, so a second
    /// call for the same field yields no item.
    /// </summary>
    protected bool TryAddProperty(FieldDefinition definition, string category, out CustomPropertyItem item)
    {
        item = null;
        string text = definition.GetLayerFieldName();
        if (!PropertyIndex.ContainsKey(text))
        {
            return false;
        }
        // Removing the name here stops later helpers, and StoreCustomProperty, from adding the
        // same field again. A row claimed here but then skipped by a caller therefore disappears
        // from the grid entirely.
        PropertyIndex.Remove(text);
        // The current value is always read as a string, whatever the declared type.
        string pVal = AppHelpers.GetShapeFieldString(shape, text);
        bool pbEditEnabled = definition.IsReadOnlyStyle();
        int psPickList = (int)definition.Style;
        Type type = null;
        Type type2 = null;
        Type type3;
        bool flag = false;
        // Expression fields skip the definition's converter and editor. They take type double,
        // pick-list style 1 and true for the edit argument, and are marked isComputed.
        if (LayerHelper.IsExpressionField(text))
        {
            pbEditEnabled = true;
            psPickList = 1;
            type3 = typeof(double);
            flag = true;
        }
        else
        {
            type = definition.GetTypeConverter(LayerIndex);
            type2 = definition.GetEditorType();
            type3 = definition.GetDataType();
        }
        item = new CustomPropertyItem(definition.CaptionText, text, type3, category, definition.DescriptionText, pVal, pbEditEnabled, type2, type, psPickList, definition.Position);
        if (flag)
        {
            item.isComputed = flag;
        }
        return true;
    }

    protected void AddUnitizedProperties(FieldDefinition[] definitions, string[] labels, string[,] units, CustomProperty customProperty)
    {
        // These are reference comparisons, so they are true only when the caller passes the same
        // array instances these getters return.
        bool bFlow = definitions == StorageReportFormat.GetFieldDefinitions();
        bool bFlow2 = definitions == RunoffReportFormat.GetFieldDefinitions();
        string labelFormat = Localizer2.GetLocalizedString("5873") + AppConstants.WordSpacing();

        // Rows become items only when a units table is given, and their caption and description
        // both get the resolved unit in parentheses. Every row added is read-only.
        if (definitions != null && definitions.Length != 0)
        {
            // Rows of MainForm.gclass27_0.gclass38_1 on an extended layer type are shown only at
            // engine number 51006 or above, and their description gets the header prefix.
            bool flag = definitions == MainForm.gclass27_0.gclass38_1 && MainForm.IsLayerTypeExtended(LayerIndex);
            string flowUnits = MainForm.HydraulicPanel.method_138();
            double num = SwmmVersions.GetNumber(MainForm.gclass1_0.tswmm_0);
            string category = AppConstants.ItemIndentText;
            LayerHelper.ResolveCategory(ref category);
            for (var i = 0; i < definitions.Length; i++)
            {
                FieldDefinition definition = definitions[i];
                definition.Position = i;
                CustomPropertyItem item;
                if (TryAddProperty(definition, category, out item))
                {
                    // On layer index 6, an engine number of 50022 or above drops only row 8. Below
                    // that, rows 1, 2, 6 and 7 are dropped.
                    if (LayerIndex == 6)
                    {
                        if (num >= 50022)
                        {
                            if (i == 8)
                            {
                                continue;
                            }
                        }
                        else if (i == 6 || i == 7 || i == 1 || i == 2)
                        {
                            continue;
                        }
                    }
                    if (units != null)
                    {
                        string text = definition.CaptionText;
                        string displayName;
                        if (labels != null)
                        {
                            // labels[i] supplies the description base when labels are given.
                            // Otherwise the localized format is filled with the definition's model
                            // object name.
                            displayName = labels[i];
                        }
                        else
                        {
                            displayName = string.Format(labelFormat, definition.ModelObjectName);
                        }
                        string item2 = units[i, UnitSystemIndex];
                        // The raw unit for the current unit system is passed through
                        // ResolveFieldName together with the hydraulic panel's flow units.
                        item2 = ProjectLayerSync.ResolveFieldName(item2, flowUnits, i, LayerIndex, definitions);
                        // A resolved unit such as "m" turns the caption "Depth" into "Depth (m)",
                        // while an empty unit adds nothing.
                        if (item2 != "")
                        {
                            item2 = " (" + item2 + ")";
                        }
                        if (!string.IsNullOrEmpty(item2))
                        {
                            text += item2;
                            displayName += item2;
                        }
                        if (flag)
                        {
                            if (num < 51006)
                            {
                                continue;
                            }
                            displayName += SwmmReportImporter.GetHeaderPrefix();
                        }
                        // The second and third storage stages need engine number 51006, and the
                        // fourth and fifth runoff stages need 51013. Below those numbers the row
                        // is dropped.
                        if (bFlow && StorageReportFormat.IsSecondOrThirdStage(i))
                        {
                            if (num < 51006)
                            {
                                continue;
                            }
                            displayName += SwmmReportImporter.GetHeaderPrefix();
                        }
                        if (bFlow2 && RunoffReportFormat.IsFourthOrFifthStage(i))
                        {
                            if (num < 51013)
                            {
                                continue;
                            }
                            displayName += SwmmReportImporter.GetSwmm5101Header();
                        }
                        item.ChangeDisplayName(text);
                        item.ChangeDescription(displayName);
                        item.ChangeReadOnly(true);
                        customProperty.Properties.Add(item);
                    }
                }
            }
            return;
        }
    }

    protected void AddDimensionProperties(FieldDefinition[] definitions, CustomProperty customProperty, string category)
    {
        // This is a reference comparison against the HydraulicFields array, which enables the
        // special handling of row 16 below.
        bool bInflow = definitions == HydraulicFields.GetDefinitions();
        TProject project = MainForm.GetProject();
        if (definitions != null && definitions.Length != 0)
        {
            string eksWithKsLdf = MainForm.HydraulicPanel.method_138();
            double num = SwmmVersions.GetNumber(MainForm.gclass1_0.tswmm_0);
            LayerHelper.ResolveCategory(ref category);
            for (var i = 0; i < definitions.Length; i++)
            {
                FieldDefinition definition = definitions[i];
                definition.Position = i;
                CustomPropertyItem item;
                // A row with no Suffixes array is still claimed from PropertyIndex but never
                // added.
                if (TryAddProperty(definition, category, out item) && definition.Suffixes != null)
                {
                    string text = definition.CaptionText;
                    string input = definition.DescriptionText;
                    string str = definition.Suffixes[UnitSystemIndex];
                    // In the RunoffOptions total definitions, row 4 takes the flow units directly,
                    // and its other rows keep their raw suffix. Every other array goes through
                    // ResolveFieldName.
                    if (definitions == RunoffOptions.TotalDefinitions())
                    {
                        if (i == 4)
                        {
                            str = eksWithKsLdf;
                        }
                    }
                    else
                    {
                        str = ProjectLayerSync.ResolveFieldName(str, eksWithKsLdf, i, LayerIndex, definitions);
                    }
                    // Row 16 of the HydraulicFields array, at engine number above 50018, depends
                    // on project option Data[2]. When that option matches RoutingModelKeywords[2],
                    // the caption and description are replaced and the suffix is ApplyLabel for SI
                    // or CancelLabel otherwise. In any other case only the suffix changes, using a
                    // localized text chosen by unit system.
                    if (bInflow && i == 16 && num > 50018)
                    {
                        if (AppHelpers.EqualsIgnoreCaseTrimmed(project.Options.Data[2], FieldCatalog.RoutingModelKeywords[2]))
                        {
                            input = Localizer2.GetLocalizedString("2675");
                            text = ProjectLayerSync.DefaultProjectTitle;
                            if (project.UnitSystem == FieldCatalog.TUnitSystem.SI)
                            {
                                str = AppConstants.ApplyLabel;
                            }
                            else
                            {
                                str = AppConstants.CancelLabel;
                            }
                        }
                        else if (project.UnitSystem == FieldCatalog.TUnitSystem.SI)
                        {
                            str = Localizer2.GetLocalizedString("2677");
                        }
                        else
                        {
                            str = Localizer2.GetLocalizedString("2678");
                        }
                    }
                    if (!string.IsNullOrEmpty(str))
                    {
                        str = " (" + str + ")";
                        text += str;
                        input += str;
                    }
                    item.ChangeDisplayName(text);
                    item.ChangeDescription(input);
                    item.ChangeReadOnly(true);
                    customProperty.Properties.Add(item);
                }
            }
        }
    }

    protected void AddLookupProperties(FieldDefinition[] definitions, CustomProperty customProperty, string category)
    {
        // Rows keep the definition's own read-only style, and combo-list rows get the definition's
        // choices.
        if (definitions != null && definitions.Length != 0)
        {
            bool bInflow = definitions == FormInletUsage.GetInletProperties();
            string text;
            string toolTip;
            string displayName;
            LayerHelper.ResolveCategory(ref category);
            for (int i = 0; i < definitions.Length; i++)
            {
                FieldDefinition definition = definitions[i];
                definition.Position = i;
                CustomPropertyItem item;
                if (TryAddProperty(definition, category, out item))
                {
                    if (definition.Style == FieldCatalog.TEditStyle.esComboList && definition.Choices != null)
                    {
                        item.choiceList = definition.Choices;
                    }
                    displayName = definition.CaptionText;
                    toolTip = definition.DescriptionText;
                    text = definition.Suffixes[UnitSystemIndex];
                    // A non-empty suffix that does not already end in ')' is wrapped in
                    // parentheses and appended. An empty suffix, or one ending in ')', falls to
                    // the inlet-specific handling instead.
                    if (!string.IsNullOrEmpty(text) && !text.EndsWith(")"))
                    {
                        text = " (" + text + ")";
                        displayName += text;
                        toolTip += text;
                    }
                    else if (bInflow)
                    {
                        // For inlet row 4 the project's unit system name replaces the suffix. It
                        // is appended to the caption as is and inserted into the tooltip just
                        // before the first SentenceEnd occurrence. If that occurrence is at index
                        // 0 or absent, the tooltip is left unchanged.
                        if (i == 4)
                        {
                            text = MainForm.GetProject().GetUnitSystemName();
                        }
                        if (!string.IsNullOrEmpty(text))
                        {
                            displayName += text;
                            var index = toolTip.IndexOf(AppConstants.SentenceEnd());
                            if (index > 0)
                            {
                                toolTip = toolTip.Substring(0, index) + text + toolTip.Substring(index);
                            }
                        }
                        if (i == 7)
                        {
                            item.choiceList = FormInletUsage.ModeNames;
                        }
                        else if (i == 0)
                        {
                            linkChoicesItem = item;
                            // A missing XSection field gives null through ?., and that null is
                            // passed on to ParseShapeCode.
                            FillLinkChoices(shape.GetField("XSection")?.ToString());
                        }
                        else if(i == 1)
                        {
                            // Node choices are the keys of the project's node index.
                            item.choiceList = MainForm.GetProject().GetNodeIndex(true).Keys.ToArray();
                        }
                    }
                    item.ChangeDisplayName(displayName);
                    item.ChangeDescription(toolTip);
                    item.ChangeReadOnly(definition.IsReadOnlyStyle());
                    customProperty.Properties.Add(item);
                }
            }
        }
    }

    internal static void FillLinkChoices(string shapeCode)
    {
        // Does nothing until AddLookupProperties has stored an inlet item. The inlet ids matching
        // the parsed shape code follow an empty entry at the front of the list.
        if (linkChoicesItem == null)
        {
            return;
        }
        var list = AppContext.MainForm.GetProject().GetInletIds(TLink.ParseShapeCode(shapeCode));
        list.Insert(0, string.Empty);
        linkChoicesItem.choiceList = list.ToArray();
    }

    protected void AddMapProperties(FieldDefinition[] definitions, CustomProperty customProperty, bool stopAfterFirst = true)
    {
        if (definitions == null)
        {
            return;
        }
        string category;
        // The year test excludes an unset DateTime, whose year is 1. When that test fails, the
        // category falls back to ListIndentText.
        if (MainForm.gclass1_0 != null && MainForm.gclass1_0.method_104().Year > 1000)
        {
            category = AppConstants.SubItemIndentText + " " + AppHelpers.FormatDateTime(MainForm.gclass1_0.method_104());
        }
        else
        {
            category = AppConstants.ListIndentText;
        }
        LayerHelper.ResolveCategory(ref category);
        for (var i = 0; i < definitions.Length; i++)
        {
            FieldDefinition definition = definitions[i];
            definition.Position = i;
            CustomPropertyItem item;
            if (TryAddProperty(definition, category, out item))
            {
                // The flow unit in parentheses and the raw suffix are combined by
                // MapPanel.method_125 into the units shown for the row.
                var text = " (" + MainForm.HydraulicPanel.method_138() + ")";
                string text2 = definition.Suffixes[UnitSystemIndex];
                text2 = MainForm.MapPanel.method_125(text2, text, i, LayerIndex, definitions);
                item.ChangeUnits(text2);
                item.ChangeReadOnly(true);
                customProperty.Properties.Add(item);
                // With stopAfterFirst, which defaults to true, only the first definition that
                // yields an item is added.
                if (stopAfterFirst)
                {
                    break;
                }
            }
        }
    }

    protected void AddRequiredProperties(FieldDefinition[] definitions, CustomProperty customProperty)
    {
        string category = Localizer2.GetLocalizedString("2500");
        LayerHelper.ResolveCategory(ref category);
        // This helper has no null check on definitions, so callers pass a non-null array.
        for (var i = 0; i < definitions.Length; i++)
        {
            FieldDefinition definition = definitions[i];
            definition.Position = i;
            CustomPropertyItem item;
            // Rows with an empty caption are claimed from PropertyIndex but not shown.
            if (TryAddProperty(definition, category, out item) && !string.IsNullOrEmpty(definition.CaptionText))
            {
                item.ChangeReadOnly(true);
                customProperty.Properties.Add(item);
            }
        }
    }
}
