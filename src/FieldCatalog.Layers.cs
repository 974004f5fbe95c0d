using System;
using System.Collections.Generic;
using System.Linq;
using TatukGIS.NDK;

public static partial class FieldCatalog
{
	/// <summary>
	/// Field list of a model layer, by its index in AppConstants.ObjectTypeNames (subcatchments,
	/// junctions, outfalls, dividers, storages, conduits, pumps, orifices, weirs, outlets); null for
	/// any other index.
	/// </summary>
	private static FieldDefinition[] LayerFields(int layerIndex)
	{
		switch (layerIndex)
		{
		case 0:
			return GetSubcatchmentFields();
		case 1:
			return GetJunctionFields();
		case 2:
			return OutfallFields();
		case 3:
			return GetDividerFields();
		case 4:
			return GetStorageUnitFields();
		case 5:
			return ConduitFields();
		case 6:
			return PumpFields();
		case 7:
			return OrificeFields();
		case 8:
			return WeirFields();
		case 9:
			return OutletFields();
		default:
			return null;
		}
	}

	private static int LayerIndex(TGIS_LayerVector layer)
	{
		if (layer == null)
		{
			return -1;
		}
		return Array.FindIndex(AppConstants.ObjectTypeNames, name => string.Equals(name, layer.Name, StringComparison.InvariantCultureIgnoreCase));
	}

	/// <summary>
	/// Maps the caption (or, without one, the attribute name) of each model field of the layer to its attribute name. Headings are left
	/// out, and so are the read-only fields unless withReadOnly is set. Existing entries stay.
	/// </summary>
	public static void GetLayerFieldNames(TGIS_LayerVector layer, ref Dictionary<string, string> fields, bool withReadOnly)
	{
		if (fields == null)
		{
			fields = new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase);
		}
		int index = LayerIndex(layer);
		FieldDefinition[] definitions = LayerFields(index);
		if (definitions == null)
		{
			return;
		}
		// Every node layer (junctions to storages) also carries the inflow fields.
		if (index >= 1 && index <= 4)
		{
			definitions = definitions.Concat(NodeInflowFields()).ToArray();
		}
		AddFieldNames(definitions, fields, withReadOnly);
	}

	/// <summary>Adds the captions and attribute names of the definitions to fields, as GetLayerFieldNames does for a layer's.</summary>
	internal static void AddFieldNames(FieldDefinition[] definitions, Dictionary<string, string> fields, bool withReadOnly)
	{
		foreach (FieldDefinition definition in definitions ?? new FieldDefinition[0])
		{
			if (definition.Style == TEditStyle.esHeading || (!withReadOnly && definition.Style == TEditStyle.esReadOnly))
			{
				continue;
			}
			string name = definition.GetLayerFieldName();
			// A field whose caption text is absent goes by its attribute name.
			string caption = string.IsNullOrEmpty(definition.CaptionText) ? name : definition.CaptionText;
			if (!string.IsNullOrEmpty(name) && !fields.ContainsKey(caption))
			{
				fields.Add(caption, name);
			}
		}
	}

	public static void FillStandardFieldNames(TGIS_LayerVector layer, ref Dictionary<string, string> fields, bool withReadOnly)
	{
		GetLayerFieldNames(layer, ref fields, withReadOnly);
	}

	/// <summary>
	/// The read-only (computed) model fields of the layer, caption to attribute name: the fields
	/// that imports leave out and that a new shape starts without.
	/// </summary>
	public static void GetReadOnlyFieldNames(TGIS_LayerVector layer, ref Dictionary<string, string> fields)
	{
		fields = new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase);
		Dictionary<string, string> editable = null;
		GetLayerFieldNames(layer, ref editable, false);
		GetLayerFieldNames(layer, ref fields, true);
		foreach (string caption in editable.Keys) fields.Remove(caption);
	}

	public static Dictionary<string, string> GetReadOnlyFields(TGIS_LayerVector layer)
	{
		Dictionary<string, string> fields = null;
		GetReadOnlyFieldNames(layer, ref fields);
		return fields;
	}

	/// <summary>
	/// Maps the attribute name of each model field of the layer to its unit suffixes (US and SI,
	/// as "US|SI" when they differ).
	/// </summary>
	public static void GetFieldUnits(int layerIndex, ref Dictionary<string, string> units) => AddFieldUnits(LayerFields(layerIndex), ref units);

	/// <summary>Adds the unit suffixes of the definitions to units, as GetFieldUnits does for a layer's.</summary>
	internal static void AddFieldUnits(FieldDefinition[] definitions, ref Dictionary<string, string> units)
	{
		if (units == null)
		{
			units = new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase);
		}
		foreach (FieldDefinition definition in definitions ?? new FieldDefinition[0])
		{
			string name = definition.GetLayerFieldName();
			if (string.IsNullOrEmpty(name) || units.ContainsKey(name))
			{
				continue;
			}
			string us = definition.Suffixes[0];
			string si = definition.Suffixes[1];
			units.Add(name, us == si ? us : us + "|" + si);
		}
	}

	/// <summary>Gives the layer columns of the model fields their catalog captions.</summary>
	public static void SetColumnCaptions(int layerIndex, Dictionary<string, ColumnInfo2> columns)
	{
		FieldDefinition[] definitions = LayerFields(layerIndex);
		if (definitions == null || columns == null)
		{
			return;
		}
		foreach (FieldDefinition definition in definitions)
		{
			string name = definition.GetLayerFieldName();
			if (!string.IsNullOrEmpty(name) && columns.TryGetValue(name, out ColumnInfo2 column) && column != null)
			{
				column.caption = definition.CaptionText;
			}
		}
	}
}
