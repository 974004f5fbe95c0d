/*
 * Applies range-coloured styles to the 2D cell layer in the map viewer, builds property-grid
 * entries for mesh boundary shapes, estimates cell counts and drives directional mesh generation
 * inside flagged boundary polygons. Each styling method follows the same order: fetch the cell
 * layer with TryGetCellLayer, activate it, hide tagged sections on the related layers, let
 * PrepareRangeLegend scan every shape for the field's min and max, apply the style and refresh the
 * viewer. The two property builders walk a field catalog, add any missing fields to the layer and
 * then append the layer's remaining fields. For directional meshing, CollectFlaggedBoundaryUids
 * feeds BuildDirectionalMesh, which runs ProcessPolygonMesh per polygon to clear old cells and
 * junctions and generate new ones. All methods work through the shared mainForm viewer and the
 * layers held by py2DCreateMesh_0.
 */
using System;
using System.Collections.Generic;

using TatukGIS.NDK;

using PCSWMM;

// create 2d cells class
internal partial class MeshBuilder
{
    /// <summary>
    /// Moves the cell layer in the viewer's item list up to the earlier of the two reference
    /// layers' positions, shifting the layers in between one slot later. Example: references at 2
    /// and 5 and the cell layer at 7 puts items 2..6 into slots 3..7 and the cell layer into slot
    /// 2.
    /// </summary>
    private void ReorderCellLayer()
    {
        try
        {
            int index;

            // Layers are looked up by name; the explicit casts throw if a named item is not a
            // vector layer, and that exception ends up in the catch below.
            TGIS_LayerVector firstLayer = (TGIS_LayerVector)this.mainForm.tgis_ViewerWnd_0.Get(AppConstants.ObjectTypeNames[1]);
            TGIS_LayerVector secondLayer;
            TGIS_LayerVector cellLayer = (TGIS_LayerVector)this.mainForm.tgis_ViewerWnd_0.Get(MeshBuilder.CellLayerName);
            secondLayer = (TGIS_LayerVector)this.mainForm.tgis_ViewerWnd_0.Get(AppConstants.ObjectTypeNames[5]);
            int firstIndex = -1;
            int cellIndex = -1;
            int secondIndex = -1;
            // A single pass records each layer's position by reference equality; a layer that is
            // not found keeps the index -1.
            for (index = 0; index < this.mainForm.tgis_ViewerWnd_0.Items.Count; index++)
            {
                TGIS_Layer layer = (TGIS_Layer)this.mainForm.tgis_ViewerWnd_0.Items[index];
                if (layer == firstLayer)
                {
                    firstIndex = index;
                }
                else if (layer == secondLayer)
                {
                    secondIndex = index;
                }
                else if (layer == cellLayer)
                {
                    cellIndex = index;
                }
            }
            // Takes the smaller of the two reference indices. If either layer is missing, its -1
            // is the smaller value, and the guard below then skips the move; for example, first -1
            // and second 4 gives index -1 and nothing changes.
            if (firstIndex < secondIndex)
            {
                index = firstIndex;
            }
            else
            {
                index = secondIndex;
            }
            if (index >= 0 && cellIndex >= 0)
            {
                // The cell layer is moved only when it sits after the reference position; if it is
                // already at or before that position, the order is left alone.
                if (index < cellIndex)
                {
                    int position = cellIndex;
                    // Walks backwards from the cell layer's slot, copying each predecessor one
                    // slot later. The cell layer's own slot is overwritten first, which is why it
                    // is kept in cellLayer and written into the freed slot afterwards.
                    while (position > index)
                    {
                        this.mainForm.tgis_ViewerWnd_0.Items[position] = this.mainForm.tgis_ViewerWnd_0.Items[position - 1];
                        position--;
                    }
                    this.mainForm.tgis_ViewerWnd_0.Items[index] = cellLayer;
                    // Refreshes the layer gallery so the layer control shows the new order.
                    this.mainForm.layerCtrl.gclass283_0.RefreshGallery();
                }
            }
        }
        catch (Exception e)
        {
            // Any failure during the lookup or the move is shown in an error dialog instead of
            // being propagated to the caller.
            AppHelpers.ShowErrorDialog(e, null);
        }
    }

    /// <summary>
    /// Styles the cell layer by its elevation field, using preset style slot 4 and counting every
    /// shape toward the range.
    /// </summary>
    private void ApplyElevationStyle()
    {
        TGIS_LayerVector layerVect;

        if (!this.TryGetCellLayer(out layerVect))
        {
            return;
        }

        // The layer is activated before it is styled, and the layer-control entry is refreshed so
        // its state matches the viewer.
        if (!layerVect.Active)
        {
            layerVect.Active = true;
            this.mainForm.layerCtrl.gclass283_0.RefreshLayerItem(layerVect);
        }
        // Tagged sections on the related layers are hidden before the cell layer is restyled.
        this.HideTaggedSections();

        // The range comes from the min and max of the elevation field over all shapes in the
        // layer.
        var param = this.PrepareRangeLegend(layerVect, 4, MeshBuilder.ElevationField, false);
        param.ApplyToLayer(layerVect);

        // A white default colour is used for shapes outside the styled ranges, and an outline
        // width of zero removes cell borders.
        layerVect.Params.Render.ColorDefault = ConversionExtensions.ToTatukColor(System.Drawing.Color.White);
        ((TGIS_ParamsFeature)layerVect.Params.Area).OutlineWidth = 0;
        this.mainForm.RefreshViewer();
    }

    private void ShowMaxDepth()
    {
        this.ShowFieldStyle(MeshBuilder.MaxDepthField);
    }

    private void ShowDepth()
    {
        this.ShowFieldStyle(MeshBuilder.DepthField);
    }

    /// <summary>
    /// Shared by ShowMaxDepth and ShowDepth: colours the cell layer by the given field using preset
    /// style slot 5, over the full min/max range of that field.
    /// </summary>
    private void ShowFieldStyle(string fieldName)
    {
        TGIS_LayerVector layerVect;

        if (!this.TryGetCellLayer(out layerVect))
        {
            return;
        }

        if (!layerVect.Active)
        {
            layerVect.Active = true;
            this.mainForm.layerCtrl.gclass283_0.RefreshLayerItem(layerVect);
        }
        this.HideTaggedSections();

        LayerStyle param = this.PrepareRangeLegend(layerVect, 5, fieldName, false);
        param.ApplyToLayer(layerVect);

        layerVect.Params.Render.ColorDefault = ConversionExtensions.ToTatukColor(System.Drawing.Color.White);
        ((TGIS_ParamsFeature)layerVect.Params.Area).OutlineWidth = 0;
        this.mainForm.RefreshViewer();
    }

    /// <summary>
    /// Colours fieldName from light to dark blue, drawing only the cells whose filterField is
    /// positive and hiding the rest through a separate invisible section.
    /// </summary>
    private void ApplyBlueFieldStyle(string fieldName, string filterField)
    {
        TGIS_LayerVector layerVect;
        if (!this.TryGetCellLayer(out layerVect))
        {
            return;
        }

        if (!layerVect.Active)
        {
            layerVect.Active = true;
            this.mainForm.layerCtrl.gclass283_0.RefreshLayerItem(layerVect);
        }

        HideTaggedSections();

        // Passing true means only shapes whose max-depth field is positive feed the range, so
        // cells that were never wet do not stretch the colour scale.
        LayerStyle style = this.PrepareRangeLegend(layerVect, 2, fieldName, true);
        style.StartColor = System.Drawing.Color.LightBlue;
        style.EndColor = System.Drawing.Color.DarkBlue;
        style.ApplyToLayer(layerVect);

        layerVect.Params.Render.ColorDefault = ConversionExtensions.ToTatukColor(System.Drawing.Color.White);
        // The layer query limits drawing to shapes where filterField is greater than zero.
        layerVect.Params.Query = filterField + ">0";
        layerVect.Params.Legend = Localizer2.GetLocalizedString("7979");
        ((TGIS_ParamsFeature)layerVect.Params.Area).OutlineWidth = 0;

        // A complementary section for filterField <= 0 is fetched or created by its query text. It
        // is made invisible and kept out of the legend, so its red fill is not seen while it stays
        // hidden.
        TGIS_ParamsSectionVector hiddenSection = VectorLayerExtensions.GetOrCreateParamsSection(layerVect, filterField + "<=0");
        hiddenSection.Legend = "Invisible";
        hiddenSection.Visible = false;
        hiddenSection.Area.ShowLegend = false;
        hiddenSection.Area.Color = TGIS_Color.Red;
        hiddenSection.Area.OutlineWidth = 0;

        this.mainForm.RefreshViewer();
    }

    /// <summary>
    /// Same pattern as ApplyBlueFieldStyle with green colours, but both the drawing filter and the
    /// hidden section test fieldName itself.
    /// </summary>
    private void ApplyGreenFieldStyle(string fieldName)
    {
        TGIS_LayerVector layerVect;
        if (!this.TryGetCellLayer(out layerVect))
        {
            return;
        }

        if (!layerVect.Active)
        {
            layerVect.Active = true;
            this.mainForm.layerCtrl.gclass283_0.RefreshLayerItem(layerVect);
        }
        HideTaggedSections();

        // Passing false lets shapes with zero or negative values still count toward the range,
        // even though the query below hides them. Example: values 0, 2 and 8 give a range of 0..8
        // while only the 2 and 8 cells are drawn.
        LayerStyle input = this.PrepareRangeLegend(layerVect, 2, fieldName, false);
        input.StartColor = System.Drawing.Color.LightGreen;
        input.EndColor = System.Drawing.Color.DarkGreen;
        input.ApplyToLayer(layerVect);

        layerVect.Params.Render.ColorDefault = ConversionExtensions.ToTatukColor(System.Drawing.Color.White);
        layerVect.Params.Query = fieldName + ">0";
        layerVect.Params.Legend = Localizer2.GetLocalizedString("7979");
        ((TGIS_ParamsFeature)layerVect.Params.Area).OutlineWidth = 0;

        // Hidden complement section for fieldName <= 0, set up the same way as the blue style's
        // section.
        TGIS_ParamsSectionVector comp = VectorLayerExtensions.GetOrCreateParamsSection(layerVect, fieldName + "<=0");
        comp.Visible = false;
        comp.Legend = "Invisible";
        comp.Area.ShowLegend = false;
        comp.Area.Color = TGIS_Color.Red;
        comp.Area.OutlineWidth = 0;

        this.mainForm.RefreshViewer();
    }

    /// <summary>
    /// For each of the three named layers that is active, hides every parameter section whose query
    /// equals either of two fixed query strings. Inactive layers are skipped. The match is exact
    /// string equality, so a query that differs only in case or spacing stays visible.
    /// </summary>
    private void HideTaggedSections()
    {
        int sectionIndex, layerIndex;
        List<TGIS_LayerVector> layers = new List<TGIS_LayerVector>();
        layers.Add((TGIS_LayerVector)this.mainForm.tgis_ViewerWnd_0.Get(AppConstants.ObjectTypeNames[1]));
        layers.Add((TGIS_LayerVector)this.mainForm.tgis_ViewerWnd_0.Get(AppConstants.ObjectTypeNames[2]));
        layers.Add((TGIS_LayerVector)this.mainForm.tgis_ViewerWnd_0.Get(AppConstants.ObjectTypeNames[5]));
        for (layerIndex = 0; layerIndex < layers.Count; layerIndex++)
        {
            if (layers[layerIndex].Active)
            {
                for (sectionIndex = 0; sectionIndex < layers[layerIndex].ParamsList.Count; sectionIndex++)
                {
                    TGIS_ParamsSectionVector section = (TGIS_ParamsSectionVector)layers[layerIndex].ParamsList[sectionIndex];
                    if (section.Query == MeshBuilder.Tag2DFilter || section.Query == MeshBuilder.OutQuery)
                    {
                        section.Visible = false;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Runs the steps in a fixed order: tagged sections are hidden first, then the cell layer is
    /// switched off and the layer control and viewer are refreshed to match.
    /// </summary>
    private void DeactivateCellLayer()
    {
        TGIS_LayerVector layerVect;

        if (!this.TryGetCellLayer(out layerVect))
        {
            return;
        }

        this.HideTaggedSections();
        layerVect.Active = false;
        this.mainForm.layerCtrl.gclass283_0.RefreshLayerItem(layerVect);
        this.mainForm.RefreshViewer();
    }

    /// <summary>
    /// Fetches the preset style at styleIndex, binds it to the field and sets its range from the
    /// field's min and max across the layer; returns null when the index is outside the preset
    /// list. The style object is taken from the list and changed in place, so the expression and
    /// range persist on that preset.
    /// </summary>
    private LayerStyle PrepareRangeLegend(TGIS_LayerVector inLayer, int styleIndex, string inPropertyName, bool requirePositiveMaxDepth)
    {
        if (styleIndex >= 0 && styleIndex < this.mainForm.MapPanel.list_1.Count)
        {
            LayerStyle style = this.mainForm.MapPanel.list_1[styleIndex];
            style.Expression = inPropertyName;
            // A settings object is created for the layer only the first time this preset is used;
            // later calls reuse it.
            if (style.gclass259_0 == null)
            {
                style.gclass259_0 = new LayerSettings(inLayer, null);
            }
            ((TGIS_ParamsFeature)style.gclass259_0.gclass260_0.Area).OutlineWidth = 0;

            // Searching with the whole-world extent visits every shape. Min and max are seeded
            // from the first shape's value before the loop.
            TGIS_Shape shape = inLayer.FindFirst(TGIS_Utils.GisWholeWorld());
            double min = AppHelpers.ParseDoubleOrZero(AppHelpers.GetShapeFieldString(shape, style.Expression));
            double max = min;
            while (shape != null)
            {
                // Each visited shape is reassigned to its MakeEditable result before its fields
                // are read.
                shape = shape.MakeEditable();

                double val;
                // When filtering, shapes whose max-depth value is not positive are skipped and do
                // not affect min or max.
                if (requirePositiveMaxDepth)
                {
                    val = AppHelpers.ParseDoubleOrZero(AppHelpers.GetShapeFieldString(shape, MeshBuilder.MaxDepthField));
                    if (val <= 0)
                    {
                        // The cursor is advanced before continue; otherwise the loop would revisit
                        // the same shape forever.
                        shape = inLayer.FindNext();
                        continue;
                    }
                }

                val = AppHelpers.ParseDoubleOrZero(AppHelpers.GetShapeFieldString(shape, style.Expression));
                if (val > max)
                {
                    max = val;
                }
                if (val < min)
                {
                    min = val;
                }
                shape = inLayer.FindNext();
            }
            // SetRange receives max first and min second.
            style.SetRange(max, min);
            return style;
        }
        return null;
    }

    /// <summary>
    /// Fills customProperty with one grid item per SampleFields entry for this shape and then
    /// appends the layer's other fields. Missing catalog fields are added to the layer on the way,
    /// and an empty type value triggers default values.
    /// </summary>
    internal void BuildShapeProperties(TGIS_Shape shape, CustomProperty customProperty)
    {
        CustomPropertyItem propertyItem;
        string fieldName;
        int index;
        TGIS_LayerVector layer;
        string category = AppConstants.DeepIndentText;
        layer = shape.Layer;
        FieldCatalog.FieldDefinition fieldDefinition;
        string fieldValue;
        // Unit text comes from the layer's coordinate system. Entry 4's description and the
        // suffixes of entries 2, 4 and 5 are rewritten on the shared catalog entries, so every
        // call overwrites them with the current layer's units.
        string units = this.mainForm.GetUnitsForCs(layer.CS);
        SampleFields()[4].WithDescriptionText(string.Format(Localizer2.GetLocalizedString("1936"), units));
        units = string.Format(" ({0})", units);
        SampleFields()[4].WithSameUnits(units);
        SampleFields()[2].WithSameUnits(units);
        SampleFields()[5].WithSameUnits(units);
        Type valueType;
        bool isReadOnly;
        Type editorType;
        bool isExpression;
        int editStyle;
        LayerFieldConfig fieldConfig;
        // Maps the layer's field names to indexes. Each catalog field found in the loop is
        // removed, so after the loop the map holds only the fields that are not in the catalog.
        Dictionary<string, int> fieldIndexes = LayerUtils.GetFieldIndexMap(layer);
        fieldConfig = VectorLayerExtensions.GetOrCreateLayerWrapper(layer);
        fieldConfig.BuildCategoryIndex();
        // The category is passed by reference and may be replaced by the wrapper's category.
        fieldConfig.ResolveCategory(ref category);
        for (index = 0; index < SampleFields().Length; index++)
        {
            fieldDefinition = SampleFields()[index];
            fieldName = fieldDefinition.ShortName;
            if (!fieldIndexes.ContainsKey(fieldName))
            {
                // A catalog field that is missing from the layer is added with the catalog's type,
                // width and decimals.
                layer.AddField(fieldName, fieldDefinition.LayerFieldType, fieldDefinition.FieldWidth, fieldDefinition.FieldDecimals);
                this.mainForm.RefreshStatusSafe(false);
            }
            else
            {
                fieldIndexes.Remove(fieldName);
            }
            fieldValue = AppHelpers.GetShapeFieldString(shape, fieldName);
            // An empty entry-0 value marks a shape with no mesh type yet: the first mesh type is
            // shown and all defaults are written. An empty entry-8 value is written as "No". Other
            // empty fields stay empty.
            if (string.IsNullOrEmpty(fieldValue))
            {
                if (index == 0)
                {
                    fieldValue = MeshTypes()[0][0];
                    SetDefaultFieldValues(shape, SampleFields()[2].Suffixes[0]);
                }
                else if (index == 8)
                {
                    fieldValue = "No";
                    shape.SetField(fieldName, fieldValue);
                    this.mainForm.RefreshStatusSafe(false);
                }
            }
            valueType = fieldDefinition.GetDataType();
            // Only combo-edit fields get the combo editor; every other field uses the grid's
            // default editor.
            if (fieldDefinition.Style == FieldCatalog.TEditStyle.esComboEdit)
            {
                editorType = typeof(ComboEditEditor);
            }
            else
            {
                editorType = null;
            }
            isReadOnly = fieldDefinition.IsReadOnlyStyle();
            // A field that the wrapper treats as an expression overrides the catalog: it becomes a
            // read-only double with edit style 1, has no editor and is marked as computed below.
            if (fieldConfig.IsExpressionField(fieldName))
            {
                isReadOnly = true;
                editStyle = 1;
                editorType = null;
                valueType = typeof(double);
                isExpression = true;
            }
            else
            {
                isExpression = false;
                editStyle = (int)fieldDefinition.Style;
            }
            // Entry 7's suffix is chosen by the project's unit system, with the enum value used as
            // an array index, so its Suffixes array needs an element for each unit system. All
            // other entries use suffix 0.
            if (index == 7)
            {
                units = SampleFields()[index].Suffixes[(int)this.mainForm.GetProject().UnitSystem];
            }
            else
            {
                units = SampleFields()[index].Suffixes[0];
            }
            if (index == 4)
            {
                propertyItem = new CustomPropertyItem(fieldDefinition.CaptionText + units, fieldName, valueType, category, fieldDefinition.DescriptionText + units, (object)fieldValue, isReadOnly, editorType, null, editStyle, index);
            }
            else
            {
                propertyItem = new CustomPropertyItem(fieldDefinition.CaptionText + units, fieldName, valueType, category, fieldDefinition.DescriptionText + units, (object)fieldValue, isReadOnly, editorType, null, editStyle, index);
            }
            if (isExpression)
            {
                propertyItem.isComputed = isExpression;
            }
            // The final constructor argument is the catalog position, which ties each item back to
            // its entry.
            customProperty.Properties.Add(propertyItem);
        }
        // Fields left in fieldIndexes, meaning those not in the catalog, are appended after the
        // catalog items.
        LayerFieldConfig.AddPropertiesTo(ProjectLayerSync.GetFieldInfos(layer, fieldIndexes), shape, customProperty);
        fieldName = SampleFields()[0].ShortName;
        // Read-only states are applied only after all items exist, because the visibility sync
        // looks items up by key.
        this.SyncPropertyVisibility(layer, fieldName, customProperty, AppHelpers.GetShapeFieldString(shape, fieldName));
        AppContext.customProperty_0 = customProperty;
    }

    /// <summary>
    /// Writes default values for a new boundary shape. The resolution is 30 when typeName contains
    /// the cancel label and 10 otherwise; at the call in BuildShapeProperties, typeName is entry
    /// 2's first suffix. Any exception is discarded, so the fields written before a failure keep
    /// their new values.
    /// </summary>
    private void SetDefaultFieldValues(TGIS_Shape shape, string typeName)
    {
        try
        {
            shape.SetField(SampleFields()[0].ShortName, MeshTypes()[0][0]);
            if (typeName.Contains(AppConstants.CancelLabel))
            {
                shape.SetField(MeshBuilder.ResolutionField, "30");
            }
            else
            {
                shape.SetField(MeshBuilder.ResolutionField, "10");
            }

            shape.SetField(SampleFields()[6].ShortName, MeshBuilder.ManningRoughness);
            shape.SetField(SampleFields()[8].ShortName, "No");
            shape.SetField(SampleFields()[3].ShortName, "3");
            shape.SetField(SampleFields()[7].ShortName, "0");
            this.mainForm.RefreshStatusSafe(false);
        }
        catch
        {
        }
    }

    /// <summary>
    /// Changes the read-only state of the dependent items when the mesh type changes. It acts only
    /// when results exist, the SWMM engine is in use, the mesh builder is enabled, the layer is the
    /// builder's layer and the property is the type field (compared case-insensitively after
    /// trimming).
    /// </summary>
    public void SyncPropertyVisibility(TGIS_LayerVector inLayer, string inPropName, CustomProperty customProperty, string typeValue)
    {
        if (!(FormMain.HasResults && this.mainForm.IsSwmmEngine() && this.mainForm.GetMeshBuilder().IsEnabled && inLayer != null && inLayer.Name == this.mainForm.GetMeshBuilder().LayerName && AppHelpers.EqualsIgnoreCaseTrimmed(inPropName, SampleFields()[0].ShortName)))
        {
            return;
        }

        int propertyIndex;
        propertyIndex = this.ClassifyName(typeValue);
        // A type value that ClassifyName cannot map to a known mesh type returns at or past the
        // table length, and nothing is changed.
        if (propertyIndex >= MeshTypes().Length)
        {
            return;
        }
        else
        {
            int meshType = propertyIndex;
            propertyIndex = 0;
            // Entry 1 is read-only only for type 2, and entries 4 and 5 are editable only for type
            // 3. Example: type 0 leaves entry 1 editable and makes 4 and 5 read-only; type 3 makes
            // all three editable.
            for (; propertyIndex < customProperty.Properties.Count; propertyIndex++)
            {
                string fieldName = customProperty.Properties[propertyIndex].GetKey();
                if (fieldName == SampleFields()[1].ShortName)
                {
                    customProperty.Properties[propertyIndex].ChangeReadOnly(meshType == 2);
                }
                else if (fieldName == SampleFields()[4].ShortName)
                {
                    customProperty.Properties[propertyIndex].ChangeReadOnly(meshType != 3);
                }
                else if (fieldName == SampleFields()[5].ShortName)
                {
                    customProperty.Properties[propertyIndex].ChangeReadOnly(meshType != 3);
                }
            }
        }
    }

    /// <summary>
    /// Builds grid items from ReadOnlyFields in the same way as BuildShapeProperties, but without
    /// filling defaults or using a combo editor. Every field's suffix is picked by the project's
    /// unit system.
    /// </summary>
    internal void BuildSimpleShapeProperties(TGIS_Shape shape, CustomProperty customProperty)
    {
        CustomPropertyItem propertyItem;
        string fieldName;
        int index;
        TGIS_LayerVector layer;
        string category = AppConstants.DeepIndentText;
        FieldCatalog.FieldDefinition fieldDefinition;
        string fieldValue;
        Type valueType;
        bool isReadOnly;
        bool isExpression;
        int editStyle;
        LayerFieldConfig fieldConfig;
        int unitSystem = (int)this.mainForm.GetProject().UnitSystem;
        layer = shape.Layer;
        // Only entry 2 receives the layer's coordinate-system units before the items are built.
        ReadOnlyFields()[2].WithSameUnits(string.Format(" ({0})", this.mainForm.GetUnitsForCs(layer.CS)));
        Dictionary<string, int> fieldIndexes = LayerUtils.GetFieldIndexMap(layer);
        fieldConfig = VectorLayerExtensions.GetOrCreateLayerWrapper(layer);
        fieldConfig.BuildCategoryIndex();
        fieldConfig.ResolveCategory(ref category);
        for (index = 0; index < ReadOnlyFields().Length; index++)
        {
            fieldDefinition = ReadOnlyFields()[index];
            fieldName = fieldDefinition.ShortName;
            // As in BuildShapeProperties, missing fields are added to the layer and found fields
            // are removed from the map, so only the layer's extra fields are appended at the end.
            if (!fieldIndexes.ContainsKey(fieldName))
            {
                layer.AddField(fieldName, fieldDefinition.LayerFieldType, fieldDefinition.FieldWidth, fieldDefinition.FieldDecimals);
                this.mainForm.RefreshStatusSafe(false);
            }
            else
            {
                fieldIndexes.Remove(fieldName);
            }
            fieldValue = AppHelpers.GetShapeFieldString(shape, fieldName);
            valueType = fieldDefinition.GetDataType();
            isReadOnly = fieldDefinition.IsReadOnlyStyle();
            if (fieldConfig.IsExpressionField(fieldName))
            {
                isReadOnly = true;
                editStyle = 1;
                valueType = typeof(double);
                isExpression = true;
            }
            else
            {
                editStyle = (int)fieldDefinition.Style;
                isExpression = false;
            }
            propertyItem = new CustomPropertyItem(fieldDefinition.CaptionText + fieldDefinition.Suffixes[unitSystem], fieldName, valueType, category, fieldDefinition.DescriptionText + fieldDefinition.Suffixes[unitSystem], (object)fieldValue, isReadOnly, null, null, editStyle, index);
            if (isExpression)
            {
                propertyItem.isComputed = isExpression;
            }
            customProperty.Properties.Add(propertyItem);
        }
        LayerFieldConfig.AddPropertiesTo(ProjectLayerSync.GetFieldInfos(layer, fieldIndexes), shape, customProperty);
        AppContext.customProperty_0 = customProperty;
    }

    /// <summary>
    /// Estimates the total cell count from each shape's area divided by the area of one cell. Types
    /// 0 and 3 use a cell width of 0.866 times the resolution; all other types use a square cell.
    /// Example: type 0, resolution 10 and area 10000 gives 10000 / 86.6, truncated to 115; a
    /// subdivision of 2 makes that 460.
    /// </summary>
    public int CountCells(TGIS_LayerVector layer, bool selectedOnly, bool ignoreSubdivision)
    {
        int index, meshType, subdivision, cellCount;
        int result = 0;
        if (layer != null)
        {
            List<long> shapeUids;
            if (selectedOnly)
            {
                shapeUids = AppHelpers.GetSelectedShapeIds(layer);
            }
            else
            {
                shapeUids = AppHelpers.GetAllShapeIds(layer);
            }
            for (index = 0; index < shapeUids.Count; index++)
            {
                TGIS_Shape shape = layer.GetShape(shapeUids[index]);
                shape = shape.MakeEditable();
                double cellLength;
                double cellWidth;
                string typeValue = AppHelpers.GetShapeFieldString(shape, SampleFields()[0].ShortName);
                meshType = this.ClassifyName(typeValue);
                if (meshType == 0 || meshType == 3)
                {
                    cellLength = AppHelpers.ToDoubleOrZero(shape.GetField(MeshBuilder.ResolutionField));
                    // The resolution field is read the same way in both branches; only the width
                    // factor differs.
                    cellWidth = 0.866 * cellLength;
                }
                else
                {
                    cellLength = AppHelpers.ToDoubleOrZero(shape.GetField(MeshBuilder.ResolutionField));
                    cellWidth = cellLength;
                }
                double area = shape.Area();
                // cellLength is reused here to hold the area of one cell.
                cellLength *= cellWidth;
                // A shape whose resolution is zero or unreadable gives a cell area of zero and is
                // left out, which avoids dividing by zero.
                if (cellLength > 0)
                {
                    // Each shape's count is truncated to an integer before it is added, so
                    // fractions are not carried across shapes.
                    cellCount = (int)(area / cellLength);
                    if (!ignoreSubdivision)
                    {
                        // Each subdivision level splits a cell in both directions, so the count
                        // grows by the square of the level. Reading the level can also write a
                        // clamped value back to the shape.
                        subdivision = this.GetCellSubdivision(shape);
                        cellCount = cellCount * subdivision * subdivision;
                    }
                    result += cellCount;
                }
            }
        }
        return result;
    }

    /// <summary>
    /// Reads a shape's subdivision level and clamps it to the range 1..FieldCode10, writing the
    /// clamped value back to the field. Example: 0 or an unreadable value becomes 1 and is stored
    /// as 1.
    /// </summary>
    private int GetCellSubdivision(TGIS_Shape shape)
    {
        string fieldName = SampleFields()[3].ShortName;
        int subdivision = AppHelpers.ToIntOrZero(shape.GetField(fieldName));
        if (subdivision < 1)
        {
            subdivision = 1;
            shape.SetField(fieldName, 1);
        }
        else if (subdivision > MeshBuilder.FieldCode10)
        {
            subdivision = MeshBuilder.FieldCode10;
            shape.SetField(fieldName, MeshBuilder.FieldCode10);
        }
        return subdivision;
    }

    /// <summary>
    /// Ensures the flag field exists on the bounding layer, then returns the UIDs of the selected
    /// bounding polygons that IsDirectionalBoundary accepts, in selection order.
    /// </summary>
    private List<long> CollectFlaggedBoundaryUids()
    {
        int index;
        List<long> selectedUids;
        TGIS_Shape shape;
        List<long> flaggedUids = new List<long>();
        string flagFieldName = SampleFields()[8].ShortName;
        TGIS_LayerVector boundingLayer = this.py2DCreateMesh_0.lyrBounding;
        index = boundingLayer.FindFieldInternal(flagFieldName);
        if (index < 0)
        {
            boundingLayer.AddField(flagFieldName, TGIS_FieldType.String, MeshBuilder.BoundingFieldWidth, 0);
        }
        selectedUids = this.py2DCreateMesh_0.SelectedBoundingPolygons;
        index = 0;
        for (; index < selectedUids.Count; index++)
        {
            shape = boundingLayer.GetShape(selectedUids[index]);
            shape = shape.MakeEditable();
            if (IsDirectionalBoundary(shape))
            {
                flaggedUids.Add(shape.Uid);
            }
        }
        return flaggedUids;
    }

    /// <summary>
    /// Returns true only when the shape's type classifies as mesh type 2 and its flag field reads
    /// "Yes", compared case-insensitively after trimming. Unknown types return false.
    /// </summary>
    internal bool IsDirectionalBoundary(TGIS_Shape shape)
    {
        int meshType;
        string typeValue = AppHelpers.GetShapeFieldString(shape, SampleFields()[0].ShortName);
        meshType = this.ClassifyName(typeValue);
        if (meshType >= MeshTypes().Length)
        {
            return false;
        }
        if (meshType == 2)
        {
            string name = SampleFields()[8].ShortName;
            if (AppHelpers.EqualsIgnoreCaseTrimmed(AppHelpers.GetShapeFieldString(shape, name), "Yes"))
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Regenerates the mesh inside each flagged boundary polygon and does nothing for a null or
    /// empty list. The node ID counter for prefix slot 4 is reset to 1 and one ID is generated. Its
    /// final character is dropped, and the rest serves as the name prefix for every polygon in this
    /// run.
    /// </summary>
    private void BuildDirectionalMesh(List<long> boundaryUids, Dictionary<long, int> cellIndexes, Dictionary<string, long> junctionUids, Func<TGIS_Shape, double, string> nameFunc)
    {
        if (boundaryUids != null && boundaryUids.Count != 0)
        {
            int index;
            TGIS_Shape shape;
            string prefix;
            Dictionary<string, int> existingNames;
            TGIS_LayerVector boundingLayer = this.py2DCreateMesh_0.lyrBounding;
            existingNames = this.CollectExistingNames();
            this.mainForm.GetProject().IDPrefix[4].NextID = 1;
            prefix = this.mainForm.GetProject().IDPrefix[4].GetNextId(1);
            prefix = prefix.Substring(0, prefix.Length - 1);
            index = 0;
            for (; index < boundaryUids.Count; index++)
            {
                shape = boundingLayer.GetShape(boundaryUids[index]);
                shape = shape.MakeEditable();
                // The current boundary UID is published on the mesh object while its polygon is
                // processed and cleared to -1 once the loop finishes.
                this.py2DCreateMesh_0.DirectionalBoundingPolygonUid = shape.Uid;
                ProcessPolygonMesh(cellIndexes, junctionUids, (TGIS_ShapePolygon)shape, prefix, existingNames, nameFunc);
            }
            this.py2DCreateMesh_0.DirectionalBoundingPolygonUid = -1L;
            return;
        }
    }

    /// <summary>
    /// Rebuilds the cells inside one polygon. The steps run in order: zoom to the polygon, prepare
    /// it, delete its old cells and junctions, collect the nodes inside it, create junction shapes
    /// in a temporary layer, generate Voronoi cells between the cell-area sum reset and
    /// calculation, merge the new cells into cellIndexes and create the cell features.
    /// </summary>
    private void ProcessPolygonMesh(Dictionary<long, int> cellIndexes, Dictionary<string, long> junctionUids, TGIS_ShapePolygon polygon, string prefix, Dictionary<string, int> existingNames, Func<TGIS_Shape, double, string> nameFunc)
    {
        List<long> shapeUIDs;
        double firstValue, secondValue;
        TGIS_LayerVector shapesLayer = this.py2DCreateMesh_0.lyr2DNodes;
        this.py2DCreateMesh_0.IsDirectionalMesh = false;
        TGIS_LayerVector bcShapesLayer = CreateTempLayer(shapesLayer);
        // The viewer is zoomed to the polygon's extent plus a margin before the polygon is
        // processed.
        this.mainForm.tgis_ViewerWnd_0.VisibleExtent = this.mainForm.AddExtentMargin(polygon.Extent);
        ProcessPolygon(polygon, junctionUids, existingNames, null);
        // Old cells are removed after ProcessPolygon and before the node search, so their junction
        // names are released from existingNames before new junctions are named.
        RemoveExistingCells(this.py2DCreateMesh_0.lyr2D, polygon, cellIndexes, junctionUids, existingNames);
        shapeUIDs = FindShapesInPolygon(polygon, shapesLayer, null);
        this.mainForm.SetRange(5, 1);
        double initialValue = 0;
        secondValue = 0;
        firstValue = initialValue;
        CreateJunctionShapes(polygon, null, shapeUIDs, shapesLayer, bcShapesLayer, existingNames, junctionUids, prefix, ref firstValue, ref secondValue);
        Dictionary<long, int> newCells = new Dictionary<long, int>();
        this.py2DCreateMesh_0.ResetCellAreaSum();
        this.GenerateVoronoiCells(polygon, bcShapesLayer, newCells, true, nameFunc);
        this.py2DCreateMesh_0.CalcCellAreaSum();
        // Removing a key before adding it makes a new cell replace any earlier entry with the same
        // key; Add on its own would throw on a duplicate key.
        foreach (KeyValuePair<long, int> cell in newCells)
        {
            if (cellIndexes.ContainsKey(cell.Key))
            {
                cellIndexes.Remove(cell.Key);
            }
            cellIndexes.Add(cell.Key, cell.Value);
        }
        this.CreateCellsFromShapes(newCells, junctionUids, existingNames, prefix, false, polygon);
    }

    /// <summary>
    /// Deletes every cell inside the polygon along with its junction. Each cell is also removed
    /// from cellIndexes, and its junction name from junctionUids, the node entries and
    /// existingNames. The range is set before and after the loop, the second time only when cells
    /// were found.
    /// </summary>
    private void RemoveExistingCells(TGIS_LayerVector cellLayer, TGIS_ShapePolygon polygon, Dictionary<long, int> cellIndexes, Dictionary<string, long> junctionUids, Dictionary<string, int> existingNames)
    {
        string junctionName;
        List<long> cellUids;
        cellUids = this.FindShapesInPolygon(polygon, cellLayer, null);
        this.mainForm.SetRange(3, 1);
        if (cellUids.Count > 0)
        {
            for (int index = 0; index < cellUids.Count; index++)
            {
                // The junction name is read first, while the cell still exists, because DeleteCell
                // follows on the next steps.
                junctionName = AppHelpers.GetShapeFieldString(cellLayer.GetShape(cellUids[index]).MakeEditable(), MeshBuilder.JunctionNameField);
                if (cellIndexes.ContainsKey(cellUids[index]))
                {
                    cellIndexes.Remove(cellUids[index]);
                }
                this.py2DCreateMesh_0.DeleteCell(cellUids[index]);
                // The junction is deleted only when its name is known in junctionUids; a name
                // missing there is still removed from existingNames.
                if (junctionUids.ContainsKey(junctionName))
                {
                    junctionUids.TryGetValue(junctionName, out var junctionUid);
                    this.py2DCreateMesh_0.DeleteJunction(junctionUid);
                    junctionUids.Remove(junctionName);
                    this.RemoveNodeEntry(junctionName);
                }
                if (existingNames.ContainsKey(junctionName))
                {
                    existingNames.Remove(junctionName);
                }
            }
            this.mainForm.SetRange(4, 1);
        }
    }

    /// <summary>
    /// Builds a spatial index of elevation points from the custom point layer, placing each shape's
    /// elevation value at its centroid. It returns null when DEM elevations are in use, when no
    /// usable custom layer is found or when the layer has no shapes.
    /// </summary>
    private SpatialIndex BuildElevationInterpolator()
    {
        List<SpatialItem> elevationPoints;
        SpatialItem elevationPoint;
        TGIS_Extent pointsExtent;
        SpatialIndex result = null;
        if (!this.py2DCreateMesh_0.UseDEMElevation)
        {
            TGIS_LayerVector terrainLayer;
            this.TryGetCustomLayer(out terrainLayer);
            if (terrainLayer != null)
            {
                List<long> shapeUids = AppHelpers.GetAllShapeIds(terrainLayer);
                if (shapeUids.Count > 0)
                {
                    TGIS_Shape shape;
                    elevationPoints = new List<SpatialItem>();
                    for (int index = 0; index < shapeUids.Count; index++)
                    {
                        shape = terrainLayer.GetShape(shapeUids[index]);
                        shape = shape.MakeEditable();
                        elevationPoint = new SpatialItem(AppHelpers.ToDoubleOrZero(shape.GetField(MeshBuilder.ElevationField)));
                        elevationPoint.Location = shape.Centroid();
                        elevationPoints.Add(elevationPoint);
                    }
                    if (elevationPoints.Count != 0)
                    {
                        // The index extent covers both the point layer and the cell layer plus a
                        // small margin, so positions of cells lying outside the point cloud still
                        // fall within the indexed area.
                        pointsExtent = ExpandExtent(terrainLayer.Extent, this.py2DCreateMesh_0.lyr2D.Extent);
                        result = SpatialIndex.FromItems(elevationPoints, pointsExtent);
                    }
                }
            }
        }
        return result;
    }

    /// <summary>
    /// Returns the union of two extents, grown on all four sides by one two-hundredth of its width,
    /// capped at 1. Example: a width of 100 gives a margin of 0.5, while a width of 1000 gives 5,
    /// which is capped to 1. The height does not affect the margin.
    /// </summary>
    internal static TGIS_Extent ExpandExtent(TGIS_Extent firstExtent, TGIS_Extent secondExtent)
    {
        double margin;
        TGIS_Extent extent = TGIS_Utils.GisMaxExtent(firstExtent, secondExtent);
        margin = (extent.XMax - extent.XMin) / 200;
        if (margin > 1)
        {
            margin = 1;
        }
        extent.XMax += margin;
        extent.XMin -= margin;
        extent.YMax += margin;
        extent.YMin -= margin;
        return extent;
    }

    /// <summary>
    /// Returns the UIDs of shapes lying inside the polygon, drawn from the shapes whose extent
    /// overlaps it and optionally limited to a TAG value (compared case-insensitively after
    /// trimming). When the layer's bit-32 check is on, a shape that is not fully contained still
    /// counts if more than 90% of its area overlaps the polygon. Example: for a shape of area 100,
    /// an overlap of 95 is included and 85 is not.
    /// </summary>
    private List<long> FindShapesInPolygon(TGIS_ShapePolygon polygon, TGIS_LayerVector layer, string tag = null)
    {
        TGIS_Shape shape;
        List<long> result = new List<long>();
        bool checkOverlap = VectorLayerExtensions.HasDefaultShapeBit32(layer);
        shape = layer.FindFirst(polygon.Extent);
        while (shape != null)
        {
            shape = shape.MakeEditable();
            if (tag != null && !AppHelpers.EqualsIgnoreCaseTrimmed(AppHelpers.GetShapeFieldString(shape, "TAG"), tag))
            {
                // The cursor is advanced on the skip path too, so the loop always moves to the
                // next shape.
                shape = layer.FindNext();
            }
            else
            {
                if (ShapeExtensions.ContainsShape(polygon, shape))
                {
                    result.Add(shape.Uid);
                }
                else if (checkOverlap)
                {
                    TGIS_Shape intersection = ShapeExtensions.Intersect(AppHelpers.SharedTopology(), shape, polygon, false);
                    if (intersection != null && intersection.Area() > shape.Area() * 0.9)
                    {
                        result.Add(shape.Uid);
                    }
                }
                shape = layer.FindNext();
            }
        }
        return result;
    }

    /// <summary>
    /// Returns the UIDs of shapes that intersect the polygon, optionally filtered by TAG. All
    /// extent candidates are collected first so that their count can size the progress counter, and
    /// the exact intersection test then runs on each candidate.
    /// </summary>
    private List<long> FindIntersectingShapes(TGIS_ShapePolygon polygon, TGIS_LayerVector layer, string tag)
    {
        TGIS_Shape shape = null;
        List<long> result = new List<long>();
        shape = layer.FindFirst(polygon.Extent);
        while (shape != null)
        {
            shape = shape.MakeEditable();
            if (tag != null && !AppHelpers.EqualsIgnoreCaseTrimmed(AppHelpers.GetShapeFieldString(shape, "TAG"), tag))
            {
                shape = layer.FindNext();
            }
            else
            {
                result.Add(shape.Uid);
                shape = layer.FindNext();
            }
        }
        ProgressCounter progress = new ProgressCounter(Localizer2.GetLocalizedString("2303"), result.Count, false);
        List<long> intersecting = new List<long>();
        for (int index = 0; index < result.Count; index++)
        {
            shape = layer.GetShape(result[index]);
            if (polygon.Intersect(shape))
            {
                intersecting.Add(shape.Uid);
            }
            progress.Increment(0);
        }
        progress.Finish();
        return intersecting;
    }

    /// <summary>
    /// Returns null through the out parameter unless the builder is enabled, a custom layer name is
    /// set and EnsurePointFields accepts that layer. The layer is assigned only after every check
    /// passes, so any exception, which is only written to the console, leaves the result null.
    /// </summary>
    internal void TryGetCustomLayer(out TGIS_LayerVector customLayer)
    {
        customLayer = null;
        if (!this.IsEnabled)
        {
            return;
        }
        try
        {
            if (!string.IsNullOrEmpty(this.CustomLayerName))
            {
                TGIS_LayerVector layer = (TGIS_LayerVector)this.mainForm.tgis_ViewerWnd_0.Get(this.CustomLayerName);
                if (!EnsurePointFields(layer))
                {
                    return;
                }
                customLayer = layer;
            }
        }
        catch (Exception _e)
        {
            System.Console.Write(_e.ToString());
        }
    }
}
