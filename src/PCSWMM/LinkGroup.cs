/*
 * Holds the entries of one category that links a vector layer to a file type, plus the attribute
 * field whose values identify the linked shapes. Entries are added without duplicates, and the
 * group builds the registry path its entries use to store their checked state.
 */
using System;
using System.Collections.Generic;
using TatukGIS.NDK;

namespace PCSWMM;

internal class LinkGroup
{
	internal TGIS_LayerVector Layer;

	internal PCSWMM.FileType FileType;

	internal string Category;

	internal string FieldName;

	internal List<LinkEntry> Entries;

	internal LinkGroup(TGIS_LayerVector layer, PCSWMM.FileType fileType, string category)
	{
		Layer = layer;
		FileType = fileType;
		Category = category;
		Entries = new List<LinkEntry>();
	}

	internal void AddEntry(string category, string value, int functionIndex)
	{
		// Entries are de-duplicated by trimmed, case-insensitive category and value, so the first
		// function index seen for a pair is the one kept.
		category = category?.Trim();
		value = value?.Trim();
		for (int i = 0; i < Entries.Count; i++)
		{
			if (global::AppHelpers.EqualsIgnoreCaseTrimmed(category, Entries[i].Category) && global::AppHelpers.EqualsIgnoreCaseTrimmed(value, Entries[i].Value))
			{
				return;
			}
		}
		LinkEntry item = new LinkEntry(category, value, functionIndex, this);
		Entries.Add(item);
	}

	/// <summary>
	/// Tries, in order, a field matching the category by long name, then any field match, then the
	/// layer's ID field through RadarDataManager. Returns false when none of these yields a
	/// non-empty name.
	/// </summary>
	internal bool ResolveFieldName()
	{
		LayerFieldConfig fieldConfig = VectorLayerExtensions.GetOrCreateLayerWrapper(Layer);
		LyrProp.TField tField = fieldConfig.FindFieldByLongName(Category);
		if (tField != null)
		{
			FieldName = tField.Name;
			return true;
		}
		tField = fieldConfig.FindFieldAny(Category);
		if (tField != null)
		{
			FieldName = tField.Name;
			return true;
		}
		return global::RadarDataManager.TryFindIdField(Layer, out FieldName) && !string.IsNullOrEmpty(FieldName);
	}

	internal string BuildLinkPath()
	{
		return FormatLinkPath(((TGIS_Layer)Layer).Name, Category);
	}

	/// <summary>
	/// For example, layer "Junctions" and category "Flow" give Link to Junctions\Flow.
	/// </summary>
	internal static string FormatLinkPath(string layerName, string category)
	{
		return string.Format("Link to {0}\\{1}", layerName, category);
	}

	public override string ToString()
	{
		return $"{Category} ({Entries.Count} functions)";
	}

	internal List<string> GetLinkedValues(List<long> shapeIds)
	{
		List<string> list = new List<string>();
		// Shapes whose field value is empty are skipped, so the result can be shorter than
		// shapeIds; with no field name the list is empty.
		if (!string.IsNullOrEmpty(FieldName))
		{
			for (int i = 0; i < shapeIds.Count; i++)
			{
				string text = global::AppHelpers.GetShapeFieldString(Layer.GetShape(shapeIds[i]).MakeEditable(), FieldName);
				if (!string.IsNullOrEmpty(text))
				{
					list.Add(text);
				}
			}
		}
		return list;
	}

	internal List<LinkEntry> GetCheckedEntries()
	{
		List<LinkEntry> list = new List<LinkEntry>();
		for (int i = 0; i < Entries.Count; i++)
		{
			if (Entries[i].IsChecked)
			{
				list.Add(Entries[i]);
			}
		}
		return list;
	}

	internal void AddMatchingFunctions(PCSWMM.FileType fileType, string category)
	{
		for (int i = 0; i < fileType.Fns.Count; i++)
		{
			PCSWMM.FunctionType functionType = fileType.Fns[i];
			if (functionType.CategoryIs(category))
			{
				AddEntry(functionType.Type, functionType.DataUnits, i);
			}
		}
	}
}
