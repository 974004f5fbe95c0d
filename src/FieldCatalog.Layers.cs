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
			return smethod_30();
		case 1:
			return smethod_35();
		case 2:
			return smethod_38();
		case 3:
			return smethod_40();
		case 4:
			return smethod_42();
		case 5:
			return smethod_47();
		case 6:
			return smethod_49();
		case 7:
			return smethod_51();
		case 8:
			return smethod_53();
		case 9:
			return smethod_55();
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
	public static void smethod_74(TGIS_LayerVector layer, ref Dictionary<string, string> fields, bool withReadOnly)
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

	/// <summary>Adds the captions and attribute names of the definitions to fields, as smethod_74 does for a layer's.</summary>
	internal static void AddFieldNames(FieldDefinition[] definitions, Dictionary<string, string> fields, bool withReadOnly)
	{
		foreach (FieldDefinition definition in definitions ?? new FieldDefinition[0])
		{
			if (definition.teditStyle_0 == TEditStyle.esHeading || (!withReadOnly && definition.teditStyle_0 == TEditStyle.esReadOnly))
			{
				continue;
			}
			string name = definition.method_7();
			// A field whose caption text is absent goes by its attribute name.
			string caption = string.IsNullOrEmpty(definition.string_0) ? name : definition.string_0;
			if (!string.IsNullOrEmpty(name) && !fields.ContainsKey(caption))
			{
				fields.Add(caption, name);
			}
		}
	}

	public static void FillStandardFieldNames(TGIS_LayerVector layer, ref Dictionary<string, string> fields, bool withReadOnly)
	{
		smethod_74(layer, ref fields, withReadOnly);
	}

	/// <summary>
	/// The read-only (computed) model fields of the layer, caption to attribute name: the fields
	/// that imports leave out and that a new shape starts without.
	/// </summary>
	public static void smethod_82(TGIS_LayerVector layer, ref Dictionary<string, string> fields)
	{
		fields = new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase);
		Dictionary<string, string> editable = null;
		smethod_74(layer, ref editable, false);
		smethod_74(layer, ref fields, true);
		foreach (string caption in editable.Keys) fields.Remove(caption);
	}

	public static Dictionary<string, string> smethod_81(TGIS_LayerVector layer)
	{
		Dictionary<string, string> fields = null;
		smethod_82(layer, ref fields);
		return fields;
	}

	/// <summary>
	/// Maps the attribute name of each model field of the layer to its unit suffixes (US and SI,
	/// as "US|SI" when they differ).
	/// </summary>
	public static void smethod_77(int layerIndex, ref Dictionary<string, string> units) => AddFieldUnits(LayerFields(layerIndex), ref units);

	/// <summary>Adds the unit suffixes of the definitions to units, as smethod_77 does for a layer's.</summary>
	internal static void AddFieldUnits(FieldDefinition[] definitions, ref Dictionary<string, string> units)
	{
		if (units == null)
		{
			units = new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase);
		}
		foreach (FieldDefinition definition in definitions ?? new FieldDefinition[0])
		{
			string name = definition.method_7();
			if (string.IsNullOrEmpty(name) || units.ContainsKey(name))
			{
				continue;
			}
			string us = definition.string_5[0];
			string si = definition.string_5[1];
			units.Add(name, us == si ? us : us + "|" + si);
		}
	}

	/// <summary>Gives the layer columns of the model fields their catalog captions.</summary>
	public static void smethod_71(int layerIndex, Dictionary<string, ColumnInfo2> columns)
	{
		FieldDefinition[] definitions = LayerFields(layerIndex);
		if (definitions == null || columns == null)
		{
			return;
		}
		foreach (FieldDefinition definition in definitions)
		{
			string name = definition.method_7();
			if (!string.IsNullOrEmpty(name) && columns.TryGetValue(name, out ColumnInfo2 column) && column != null)
			{
				column.caption = definition.string_0;
			}
		}
	}
}
