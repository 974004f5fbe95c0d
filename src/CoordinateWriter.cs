/*
 * Writes a pair of numbers, IDN and ICH, onto each shape of the vector layer that the main viewer
 * holds under ModelConstants.ObjectGroupNames[3], and shows those two fields in a property grid. A
 * static array of field definitions is built on first use and shared by the step that adds missing
 * fields and by AddAttributeProperties. ResetAttributeDefinitions clears the array, so the next
 * read rebuilds it with the current localized text. WriteCoordinates first resolves the layer,
 * which also adds either field if it is missing. It then walks the shapes, matching each one by
 * name, and finally refreshes the main form's views.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using PCSWMM;
using PCSWMM.LyrProp;
using TatukGIS.NDK;

internal class CoordinateWriter
{
    /// <summary>
    /// Null means the array has not been built yet or was cleared; read it only through
    /// GetAttributeDefinitions.
    /// </summary>
    private static FieldCatalog.FieldDefinition[] attributeDefinitions;

    private const string IdnFieldName = "IDN";

    private const string IchFieldName = "ICH";

    private static readonly string categoryName;

    private FormMain formMain;

    static CoordinateWriter()
    {
        // The category text is read once, here, so ResetAttributeDefinitions does not refresh it.
        categoryName = Localizer2.GetLocalizedString("9540");
        ResetAttributeDefinitions();
    }

    public static void ResetAttributeDefinitions()
    {
        attributeDefinitions = null;
    }

    public static FieldCatalog.FieldDefinition[] GetAttributeDefinitions()
    {
        if (attributeDefinitions == null)
        {
            CreateAttributeDefinitions();
        }
        return attributeDefinitions;
    }

    private static void CreateAttributeDefinitions()
    {
        attributeDefinitions = new FieldCatalog.FieldDefinition[] {
            new FieldCatalog.FieldDefinition(IdnFieldName, IdnFieldName).WithDescriptionText(Localizer2.GetLocalizedString("9557")),
            new FieldCatalog.FieldDefinition(IchFieldName, IchFieldName).WithDescriptionText(Localizer2.GetLocalizedString("9558"))
        };
    }

    internal CoordinateWriter()
    {
        formMain = AppContext.MainForm;
    }

    /// <summary>
    /// Returns without changes if the layer is missing. Otherwise both fields are written on every
    /// shape: a shape whose name is not a key in values gets 0 for IDN and ICH.
    /// </summary>
    internal void WriteCoordinates(Dictionary<string, Tuple<double, double>> values)
    {
        TGIS_LayerVector layer;
        if (!TryGetLayer(out layer))
        {
            return;
        }
        List<TField> fields = LayerFieldConfig.GetFieldsByNames(layer, new string[0]);
        List<long> shapeIds = AppHelpers.GetAllShapeIds(layer);
        for (int i = 0; i < shapeIds.Count; i++)
        {
            TGIS_Shape shape = layer.GetShape(shapeIds[i]);
            // Writes go to the shape returned by MakeEditable, so the local reference is replaced
            // before any field is set.
            shape = shape.MakeEditable();
            string name = ShapeExtensions.GetName(shape);
            if (values.ContainsKey(name))
            {
                // For example, values {"J1": (12.5, 3.0)} gives the shape named J1 IDN 12.5 and
                // ICH 3.0.
                values.TryGetValue(name, out Tuple<double, double> tuple);
                shape.SetField(IdnFieldName, tuple.Item1);
                shape.SetField(IchFieldName, tuple.Item2);
            }
            else
            {
                shape.SetField(IdnFieldName, 0);
                shape.SetField(IchFieldName, 0);
            }
            // Runs only after both fields are set on this shape.
            if (fields != null && fields.Count > 0)
            {
                ShapeExtensions.ApplyExpressionFields(shape, fields);
            }
        }
        formMain.RefreshStableView();
        formMain.RefreshAttributesAsync();
    }

    /// <summary>
    /// Returns false if the viewer has no vector layer with that name. On success, missing fields
    /// have already been added, so the SetField calls in WriteCoordinates find them.
    /// </summary>
    private bool TryGetLayer(out TGIS_LayerVector layer)
    {
        layer = formMain.tgis_ViewerWnd_0.Get(ModelConstants.ObjectGroupNames[3]) as TGIS_LayerVector;
        if (layer != null)
        {
            EnsureFields(layer);
            return true;
        }
        return false;
    }

    private void EnsureFields(TGIS_LayerVector layer)
    {
        Dictionary<string, int> fieldIndexMap = LayerUtils.GetFieldIndexMap(layer);
        ChartFieldWriter.AddLackingFields(layer, fieldIndexMap, CoordinateWriter.GetAttributeDefinitions());
    }

    /// <summary>
    /// Adds one float-typed row for each definition whose short name is in fieldIndexMap, and
    /// removes that name from the caller's map. The category may be replaced by
    /// fieldConfig.ResolveCategory.
    /// </summary>
    internal static void AddAttributeProperties(CustomProperty customProperty, TGIS_Shape shape, Dictionary<string, int> fieldIndexMap, LayerFieldConfig fieldConfig)
    {
        Type typeFromHandle = typeof(float);
        string category = CoordinateWriter.categoryName;
        fieldConfig.ResolveCategory(ref category);
        for (int i = 0; i < CoordinateWriter.GetAttributeDefinitions().Length; i++)
        {
            FieldCatalog.FieldDefinition definition = CoordinateWriter.GetAttributeDefinitions()[i];
            string item = definition.ShortName;
            if (fieldIndexMap.ContainsKey(item))
            {
                fieldIndexMap.Remove(item);
                string sText = AppHelpers.GetShapeFieldString(shape, item);
                CustomPropertyItem prop = new CustomPropertyItem(definition.CaptionText, item, typeFromHandle, category, definition.DescriptionText, sText, true);
                customProperty.Properties.Add(prop);
            }
        }
    }
}
