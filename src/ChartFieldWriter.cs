using System;
using System.Collections.Generic;
using TatukGIS.NDK;

/// <summary>
/// Layer fields of the model: adding the catalogued fields a layer lacks, and finding which
/// catalogue a field belongs to (the node inflow fields shown in the inflow chart, the seepage
/// fields of storage units, the parameters of an infiltration model). Field names are the layer's
/// attribute names; captions are the names shown to the user. The main form keeps one instance
/// for its layers (FormMain.LayerSynchronizer).
/// </summary>
internal class ChartFieldWriter
{
	private readonly FormMain mainForm;

	internal ChartFieldWriter(FormMain mainForm)
	{
		this.mainForm = mainForm;
	}

	/// <summary>Whether the layer has a field of that name.</summary>
	internal bool HasField(TGIS_LayerVector layer, string fieldName)
	{
		return layer != null && layer.FindField(fieldName) >= 0;
	}

	internal bool method_15(TGIS_LayerVector layer, string fieldName)
	{
		return HasField(layer, fieldName);
	}

	/// <summary>Adds to the layer each of the fields it does not have yet.</summary>
	internal void method_17(TGIS_LayerVector layer, FieldCatalog.FieldDefinition[] fields)
	{
		if (layer != null && fields != null)
		{
			smethod_3(layer, LayerUtils.GetFieldIndexMap(layer), fields);
		}
	}

	/// <summary>Whether the subcatchment field is a parameter of the infiltration model (its index in FieldCatalog.INFILTRATION_METHODS).</summary>
	internal static bool smethod_2(int infiltrationModel, string fieldName)
	{
		FieldCatalog.FieldDefinition[] fields = FieldCatalog.smethod_30();
		foreach (int index in IndexSetHelper.smethod_0(infiltrationModel))
		{
			if (string.Equals(fields[index].string_1, fieldName, StringComparison.OrdinalIgnoreCase))
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>Adds to the layer each of the fields it does not have yet (fieldIndexes: the layer's field names).</summary>
	internal static void smethod_3(TGIS_LayerVector layer, Dictionary<string, int> fieldIndexes, FieldCatalog.FieldDefinition[] fields)
	{
		foreach (FieldCatalog.FieldDefinition field in fields)
		{
			if (field == null)
			{
				continue;
			}
			string name = field.GetShapeFieldName();
			if (string.IsNullOrEmpty(name) || fieldIndexes.ContainsKey(name))
			{
				continue;
			}
			layer.AddField(name, field.tgis_FieldType_0, field.int_0, field.int_1);
			fieldIndexes[name] = fieldIndexes.Count;
		}
	}

	internal static void AddFields(TGIS_LayerVector layer, Dictionary<string, int> fieldIndexes, FieldCatalog.FieldDefinition[] fields)
	{
		smethod_3(layer, fieldIndexes, fields);
	}

	/// <summary>Whether the layer field is one of the node inflow fields.</summary>
	internal static bool smethod_4(string fieldName)
	{
		return FindByName(FieldCatalog.smethod_32(), fieldName) >= 0;
	}

	/// <summary>The node inflow field with this caption.</summary>
	internal static bool smethod_5(string caption, out int index)
	{
		index = FindByCaption(FieldCatalog.smethod_32(), caption);
		return index >= 0;
	}

	/// <summary>The storage seepage field with this layer field name.</summary>
	internal static bool smethod_6(string fieldName, out int index)
	{
		index = FindByName(FieldCatalog.smethod_44(), fieldName);
		return index >= 0;
	}

	/// <summary>The storage seepage field with this caption.</summary>
	internal static bool smethod_7(string caption, out int index)
	{
		index = FindByCaption(FieldCatalog.smethod_44(), caption);
		return index >= 0;
	}

	private static int FindByName(FieldCatalog.FieldDefinition[] fields, string fieldName)
	{
		for (int i = 0; i < fields.Length; i++)
		{
			if (string.Equals(fields[i].GetShapeFieldName(), fieldName, StringComparison.OrdinalIgnoreCase))
			{
				return i;
			}
		}
		return -1;
	}

	private static int FindByCaption(FieldCatalog.FieldDefinition[] fields, string caption)
	{
		for (int i = 0; i < fields.Length; i++)
		{
			if (fields[i].string_0 == caption)
			{
				return i;
			}
		}
		return -1;
	}
}
