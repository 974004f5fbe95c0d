/*
 * Holds one saved layer-import mapping: a target layer name, where its data came from, import
 * option flags and a field-to-expression map. WriteTo writes it as an INI-like section, a "[name]"
 * header followed by key=value lines, and ReadSettingLine parses those lines back one at a time.
 * ApplyTo pushes the stored state onto a LayerImportItem. The owning ImportLayerSettings supplies
 * the import type, which decides how the entry is displayed and applied.
 */
using System;
using System.Collections.Generic;
using System.IO;
using TatukGIS.NDK;

internal class LayerImportEntry
{
	private const string SourceLayerKey = "Source Layer=";

	private const string LayerPathKey = "Layer Path=";

	private const string LayerPrefixKey = "Layer Prefix=";

	private const string DataFileKey = "Data File=";

	private const string TableKey = "Table=";

	private const string FieldKey = "Field";

	private const string NewOnlyKey = "New Only=";

	private const string MatchingOnlyKey = "Matching Only=";

	private const string SelectedOnlyKey = "Selected Only=";

	private const string DeleteAllKey = "Delete All=";

	private const string UpdateCoordKey = "Update Coord=";

	private const string SetTagKey = "Set Tag=";

	private const string TagKey = "Tag=";

	private const string DataSourceKey = "Data Source=";

	private string name;

	private string sourceLayer;

	private string layerPrefix;

	private string layerPath;

	private string dataFile;

	private string table;

	internal StyleSettings Options = new StyleSettings();

	/// <summary>
	/// Keys compare case-insensitively, so field names that differ only in case collapse to one
	/// entry, and the first one seen is kept both when loading from fields and when reading the
	/// file.
	/// </summary>
	internal Dictionary<string, string> fieldMap = new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase);

	/// <summary>
	/// Owner whose import type is read by ToString and ApplyTo; ApplyTo dereferences it without a
	/// check, so an entry must have an owner before it is applied.
	/// </summary>
	private ImportLayerSettings settings;

	internal string GetName()
	{
		return name;
	}

	internal void SetName(string value)
	{
		name = value;
	}

	internal string GetSourceLayer()
	{
		return sourceLayer;
	}

	internal void SetSourceLayer(string value)
	{
		sourceLayer = value;
	}

	internal string GetLayerPrefix()
	{
		return layerPrefix;
	}

	internal void SetLayerPrefix(string value)
	{
		layerPrefix = value;
	}

	internal string GetLayerPath()
	{
		return layerPath;
	}

	internal void SetLayerPath(string value)
	{
		layerPath = value;
	}

	internal string GetDataFile()
	{
		return dataFile;
	}

	internal void SetDataFile(string value)
	{
		dataFile = value;
	}

	internal string GetTable()
	{
		return table;
	}

	internal void SetTable(string value)
	{
		table = value;
	}

	internal LayerImportEntry(ImportLayerSettings owner)
	{
		settings = owner;
	}

	public override string ToString()
	{
		// For GIS imports the source layer is shown, otherwise the table, e.g. "Conduits <=
		// Pipes".
		if (settings != null && settings.GetImportType() == PCSWMM.Enums.ImportToLayerType.FromGIS)
		{
			return GetName() + " <= " + GetSourceLayer();
		}
		return GetName() + " <= " + GetTable();
	}

	internal void LoadFieldMappings(List<ReportField> fields)
	{
		fieldMap.Clear();
		if (fields == null)
		{
			return;
		}
		// Any field whose expression equals the localized string with id 202 is left out of the
		// map, so it is neither saved nor reapplied.
		string localized = Localizer2.GetLocalizedString("202");
		string value;
		for (int i = 0; i < fields.Count; i++)
		{
			value = fields[i].Expression;
			if (!(value == localized))
			{
				string key = fields[i].FieldName;
				if (!fieldMap.ContainsKey(key))
				{
					fieldMap.Add(key, value);
				}
			}
		}
	}

	internal void ApplyFieldMappings(LayerImportItem item)
	{
		// The selection filter is applied even when there are no stored mappings.
		item.ApplySelectionFilter();
		if (fieldMap.Count == 0)
		{
			return;
		}
		List<ReportField> mappings = item.GetFieldMappings();
		for (int i = 0; i < mappings.Count; i++)
		{
			string key = mappings[i].FieldName;
			// Only item fields whose name is in the map get an expression. Stored keys with no
			// matching field are ignored, and fields not in the map keep their current expression.
			if (fieldMap.ContainsKey(key))
			{
				fieldMap.TryGetValue(key, out var value);
				mappings[i].Expression = value;
			}
		}
	}

	internal void WriteTo(StreamWriter writer)
	{
		// WriteSetting skips empty values, so a value that is null or empty has no line at all,
		// and on reading the matching field keeps whatever it already held.
		writer.WriteLine(string.Format("[{0}]", GetName()));
		WriteSetting(writer, "Source Layer=", GetSourceLayer());
		WriteSetting(writer, "Layer Prefix=", GetLayerPrefix());
		WriteSetting(writer, "Layer Path=", GetLayerPath());
		WriteSetting(writer, "Data File=", GetDataFile());
		WriteSetting(writer, "Table=", GetTable());
		WriteOptions(writer);
		WriteFields(writer);
	}

	private void WriteOptions(StreamWriter writer)
	{
		// The file keys do not share names with the Options properties (New Only pairs with
		// IsLocked, Matching Only with IsHidden, and so on). ReadSettingLine must keep the same
		// pairing. Booleans are written as "True" or "False".
		writer.WriteLine("New Only=" + Options.IsLocked);
		writer.WriteLine("Matching Only=" + Options.IsHidden);
		writer.WriteLine("Selected Only=" + Options.IsSelected);
		writer.WriteLine("Delete All=" + Options.IsDirty);
		writer.WriteLine("Update Coord=" + Options.IsEnabled);
		writer.WriteLine("Set Tag=" + Options.IsDefault);
		if (!string.IsNullOrEmpty(Options.Text))
		{
			writer.WriteLine("Tag=" + Options.Text);
		}
		// The style is written only when it differs, by !=, from the main GIS table's view model.
		if (Options.Style != AppContext.MainForm.GIStable.GetViewModel())
		{
			writer.WriteLine("Data Source=" + Options.Style.ToRecord2());
		}
	}

	private void WriteFields(StreamWriter writer)
	{
		int fieldNumber = 1;
		foreach (KeyValuePair<string, string> item in fieldMap)
		{
			// For example, "Field1=Diameter\tD_mm". The number keeps the keys distinct, and
			// ReadFieldLine discards it.
			writer.WriteLine("Field" + fieldNumber + "=" + item.Key + "\t" + item.Value);
			fieldNumber++;
		}
	}

	private void WriteSetting(StreamWriter writer, string key, string value)
	{
		if (!string.IsNullOrEmpty(value))
		{
			writer.WriteLine(key + value);
		}
	}

	internal void ReadSettingLine(string line)
	{
		// Every line beginning with "Field" is routed to the field parser before the other keys
		// are tried. Lines that match no key are silently ignored.
		if (line.StartsWith("Field"))
		{
			ReadFieldLine(line);
		}
		else if (line.StartsWith("Source Layer="))
		{
			SetSourceLayer(line.Substring("Source Layer=".Length));
		}
		else if (line.StartsWith("Layer Prefix="))
		{
			SetLayerPrefix(line.Substring("Layer Prefix=".Length));
		}
		else if (line.StartsWith("Layer Path="))
		{
			SetLayerPath(line.Substring("Layer Path=".Length));
		}
		else if (line.StartsWith("Data File="))
		{
			SetDataFile(line.Substring("Data File=".Length));
		}
		else if (line.StartsWith("Table="))
		{
			SetTable(line.Substring("Table=".Length));
		}
		else if (line.StartsWith("New Only="))
		{
			Options.IsLocked = AppHelpers.ToBoolOrFalse(line.Substring("New Only=".Length));
		}
		else if (line.StartsWith("Matching Only="))
		{
			Options.IsHidden = AppHelpers.ToBoolOrFalse(line.Substring("Matching Only=".Length));
		}
		else if (line.StartsWith("Selected Only="))
		{
			Options.IsSelected = AppHelpers.ToBoolOrFalse(line.Substring("Selected Only=".Length));
		}
		else if (line.StartsWith("Delete All="))
		{
			Options.IsDirty = AppHelpers.ToBoolOrFalse(line.Substring("Delete All=".Length));
		}
		else if (line.StartsWith("Update Coord="))
		{
			Options.IsEnabled = AppHelpers.ToBoolOrFalse(line.Substring("Update Coord=".Length));
		}
		else if (line.StartsWith("Set Tag="))
		{
			Options.IsDefault = AppHelpers.ToBoolOrFalse(line.Substring("Set Tag=".Length));
		}
		else if (line.StartsWith("Tag="))
		{
			Options.Text = line.Substring("Tag=".Length);
		}
		else if (line.StartsWith("Data Source="))
		{
			Options.LoadStyle(line.Substring("Data Source=".Length));
		}
	}

	private void ReadFieldLine(string line)
	{
		// Trace: "Field3=Name\tID" becomes "Name\tID" after the '=' and then splits at the first
		// tab into key "Name" and value "ID". Lines without '=', or without a tab after it, or
		// with an empty key are dropped.
		int equalsIndex = line.IndexOf('=');
		if (equalsIndex <= 0)
		{
			return;
		}
		line = line.Substring(equalsIndex + 1);
		equalsIndex = line.IndexOf('\t');
		if (equalsIndex > 0)
		{
			string key = line.Substring(0, equalsIndex);
			string value = line.Substring(equalsIndex + 1);
			if (!fieldMap.ContainsKey(key))
			{
				fieldMap.Add(key, value);
			}
		}
	}

	/// <summary>
	/// The data file, table and options are copied first. For GIS imports, if the item rejects this
	/// entry as its source layer, nothing more is done, so neither the selection filter nor the
	/// field mappings are applied. Other import types reload column indexes from the database
	/// before the mappings are applied.
	/// </summary>
	internal void ApplyTo(LayerImportItem item)
	{
		item.SourceXColumn = GetDataFile();
		item.SourceYColumn = GetTable();
		item.Options.CopyFrom(Options);
		if (settings.GetImportType() == PCSWMM.Enums.ImportToLayerType.FromGIS && !item.SetSourceLayer(this))
		{
			return;
		}
		if (settings.GetImportType() != PCSWMM.Enums.ImportToLayerType.FromGIS)
		{
			item.LoadColumnIndexesFromDb();
		}
		ApplyFieldMappings(item);
	}

	internal string GetTableName()
	{
		// Strips the layer prefix when it is set and is a leading part of the name, e.g. source
		// "db_Pipes" with prefix "db_" gives "Pipes". Otherwise the source layer is returned
		// unchanged.
		string tableName = GetSourceLayer();
		if (!string.IsNullOrEmpty(GetLayerPrefix()) && tableName.StartsWith(GetLayerPrefix()))
		{
			tableName = tableName.Substring(GetLayerPrefix().Length);
		}
		return tableName;
	}
}
