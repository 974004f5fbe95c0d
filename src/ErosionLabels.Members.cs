using System.Collections.Generic;
using TatukGIS.NDK;

/// <summary>
/// The erosion fields as a subcatchment layer carries them: registered with the layer's field
/// configuration, and given their defaults on a shape that has none.
/// </summary>
internal partial class ErosionLabels
{
	/// <summary>
	/// Adds the erosion fields under the erosion heading, as the seasonal patterns add theirs.
	/// </summary>
	internal void RegisterFields(LayerFieldConfig config)
	{
		string category = GetFieldsHeading().Trim();
		List<FieldCatalog.FieldDefinition> fields = GetFields();
		for (int i = 0; i < fields.Count; i++)
		{
			FieldCatalog.FieldDefinition definition = fields[i];
			config.AddOrUpdateField(definition.ShortName, definition.CaptionText, definition.DescriptionText, null, category);
		}
	}

	/// <summary>
	/// The erosion values live only on the shape, so the model writes the defaults of defaultValues
	/// to the fields that are still empty and leaves entered values alone.
	/// </summary>
	internal void WriteShape(TGIS_Shape shape)
	{
		if (shape == null)
		{
			return;
		}
		List<FieldCatalog.FieldDefinition> fields = GetFields();
		for (int i = 0; i < fields.Count && i < defaultValues.Length; i++)
		{
			string name = fields[i].GetFieldName();
			if (string.IsNullOrEmpty(AppHelpers.GetShapeFieldString(shape, name)))
			{
				AppContext.MainForm.SetShapeAttribute(shape, name, defaultValues[i], false, null, false);
			}
		}
	}
}
