/*
 * Fills a property grid for a shape under the EPANET engine. It walks the layer's field
 * definitions in order: heading rows switch the current category, and other rows become items
 * through TryAddProperty. It then adjusts read-only state for multi-selection and for the engine
 * version code, and moves one row on layer index 2. After that it appends map result rows,
 * scenario fields, coordinate attributes on layer index 3, and the area calculator's items, then
 * stores the set. The version code comes from the running engine when EPANET is active, and from
 * fixed EPANET2_2 otherwise.
 */
using System.Collections.Generic;
using PCSWMM;
using TatukGIS.NDK;
using FieldDefinition = FieldCatalog.FieldDefinition;

internal class EpanetPropertyBuilder : ShapePropertyBuilder
{
    // Methods
    internal EpanetPropertyBuilder(TGIS_Shape selectedShape)
        : base(selectedShape)
    {
    }

    internal override void AddProperties(CustomProperty customProperty)
    {
        var items = new List<CustomPropertyItem>();
        double versionCode;
        // This note is appended to the description of the version-gated row below.
        string versionNote = "\r\n" + string.Format(Localizer2.GetLocalizedString("9975"), "EPANET2.2");
        if (MainForm.IsEpanetEngine() && MainForm.gclass1_0 != null)
        {
            versionCode = EngineWrapper.GetVersionCode(MainForm.gclass1_0.vepanet_0);
        }
        else
        {
            versionCode = EngineWrapper.GetVersionCode(PCSWMM.EPANET.VEPANET.EPANET2_2);
        }
        string category = AppConstants.DeepIndentText;
        TGIS_LayerVector layerVector = shape.Layer;
        var definitions = ProjectLayerSync.GetFieldDefinitions(LayerIndex);
        // With no definitions for this layer index, nothing is added and StoreCustomProperty is
        // never called.
        if (definitions == null)
        {
            return;
        }
        bool multipleSelected = AppHelpers.HasMultipleSelectedShapes(layerVector);

        LayerHelper.ResolveCategory(ref category);
        for (var i = 0; i < definitions.Length; i++)
        {
            FieldDefinition definition = definitions[i];
            // Position is written onto the definition object itself before TryAddProperty, which
            // passes it to the new item.
            definition.Position = i;
            CustomPropertyItem item;
            if (definition.Style == FieldCatalog.TEditStyle.esHeading)
            {
                category = definition.CaptionText;
                LayerHelper.ResolveCategory(ref category);
            }
            else if (TryAddProperty(definition, category, out item))
            {
                // Under multi-selection the identifying fields are locked and shown blank. For
                // node layers these are Name, X and Y, and for other layers Name, OutletNode and
                // InletNode.
                if (multipleSelected && definition.Style == FieldCatalog.TEditStyle.esEdit && IsKeyField(definition.ShortName))
                {
                    item.ChangeReadOnly(true);
                    item.SetCurrentValue(string.Empty);
                }
                // This is a reference comparison, so it holds only when GetFieldDefinitions
                // returned the very array JunctionColumnList gives. Under multi-selection its
                // position-8 row then loses its editor and becomes read-only.
                if (item.editor != null && multipleSelected && definitions == ModelConstants.JunctionColumnList() && definition.Position == 8)
                {
                    item.editor = null;
                    item.ChangeReadOnly(true);
                }
                // The index here is the definition index, not the item's place in the list.
                if (LayerIndex == 2 && versionCode < 20201 && i == 19)
                {
                    item.ChangeReadOnly(true);
                    item.ChangeDescription(item.GetDescriptionText() + versionNote);
                }
                string unitLabel = definition.Suffixes[UnitSystemIndex];
                item.ChangeUnits(unitLabel);
                items.Add(item);
            }
        }
        // The item list is reordered before anything is added to the grid, so the moved row shows
        // in its new place.
        ReorderItems(items);
        foreach (CustomPropertyItem propertyItem in items)
        {
            customProperty.Properties.Add(propertyItem);
        }
        // Every matching map row is added, since stopAfterFirst is false here.
        if (MainForm.IsLayerTypeEnabled(LayerIndex))
        {
            AddMapProperties(MainForm.MapPanel.gclass38_8, customProperty, false);
        }
        else
        {
            AddMapProperties(MainForm.MapPanel.gclass38_9, customProperty, false);
        }
        AddRequiredProperties(ScenarioChart.ScenarioFields, customProperty);
        if (LayerIndex == 3)
        {
            CoordinateWriter.AddAttributeProperties(customProperty, shape, PropertyIndex, LayerHelper);
        }
        LayerAreaCalculator calculator = new LayerAreaCalculator();
        calculator.AddCustomProperties(customProperty, shape, PropertyIndex, LayerHelper);
        StoreCustomProperty(customProperty);
    }

    private void ReorderItems(List<CustomPropertyItem> items)
    {
        try
        {
            // On layer index 2 the item at list position 19 moves to position 12. If fewer than 20
            // items were built, items[19] throws, the catch swallows it, and the order stays as
            // built.
            if (LayerIndex == 2)
            {
                CustomPropertyItem item = items[19];
                items.RemoveAt(19);
                items.Insert(12, item);
            }
        }
        catch { }
    }

    private bool IsKeyField(string fieldName)
    {
        // The node or link decision comes from the group index of the shape's layer name.
        if (ModelConstants.IsNodeGroupIndex(ModelConstants.GetObjectGroupIndex(shape.Layer.Name)))
        {
            return this.IsNodeKeyField(fieldName);
        }
        return IsLinkKeyField(fieldName);
    }

    private bool IsNodeKeyField(string fieldName)
    {
        if (AppHelpers.EqualsIgnoreCaseTrimmed(fieldName, "Name") || AppHelpers.EqualsIgnoreCaseTrimmed(fieldName, "X") || AppHelpers.EqualsIgnoreCaseTrimmed(fieldName, "Y"))
        {
            return true;
        }
        return false;
    }

    private bool IsLinkKeyField(string fieldName)
    {
        if (AppHelpers.EqualsIgnoreCaseTrimmed(fieldName, "Name") || AppHelpers.EqualsIgnoreCaseTrimmed(fieldName, "OutletNode") || AppHelpers.EqualsIgnoreCaseTrimmed(fieldName, "InletNode"))
        {
            return true;
        }
        return false;
    }
}
