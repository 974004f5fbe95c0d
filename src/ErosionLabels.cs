using System;
using System.Collections.Generic;
using System.IO;
using PCSWMM;
using TatukGIS.NDK;

/// <summary>
/// Erosion settings of the open project (USLE factors per subcatchment, cover factor source,
/// scenarios) and the labels and field definitions of the erosion attributes.
/// </summary>
internal partial class ErosionLabels
{
	/// <summary>Set once the erosion fields can be used, as SeasonalPatterns.Ready is.</summary>
	internal static bool bool_0;

	/// <summary>
	/// Default values of a new subcatchment's erosion fields, in the order of method_11: Erosion,
	/// K, C, P (1 = no support practice) and LS.
	/// </summary>
	internal static string[] string_13 = new string[] { "NO", "0", "0", "1", "0" };

	private const string Section = "Erosion";

	private const string CoverFileKey = "C File";

	private const string ScenarioKey = "Scenario";

	private static string functionName;

	private static string coverLayerLabel;

	private static string fieldsHeading;

	private static List<FieldCatalog.FieldDefinition> fields;

	/// <summary>Erosion is computed for the project.</summary>
	internal bool bool_1;

	/// <summary>The cover (C) factor comes from the file in string_14 instead of the C field.</summary>
	internal bool bool_2;

	/// <summary>The LS factor is calculated, so its field is read-only.</summary>
	internal bool bool_3;

	/// <summary>The scenarios in list_0 use total suspended solids.</summary>
	internal bool bool_5;

	/// <summary>Exponent n, kept between 0 and 5 by the erosion form.</summary>
	internal double double_0;

	/// <summary>Path of the cover factor source, or smethod_1 for the cover layer itself.</summary>
	internal string string_14;

	/// <summary>Checked scenarios.</summary>
	internal List<ResultField> list_0;

	/// <summary>Subcatchments whose erosion was turned off, recorded by method_38.</summary>
	private List<SubcatchSummary> summaries;

	private ProjectFile project;

	static ErosionLabels()
	{
		bool_0 = true;
		smethod_0();
	}

	internal ErosionLabels(ProjectFile project)
	{
		this.project = project;
		list_0 = new List<ResultField>();
		summaries = new List<SubcatchSummary>();
		string_14 = string.Empty;
	}

	internal static bool IsLoaded => bool_0;

	internal bool IsEnabled => bool_1;

	/// <summary>The C field is not used when the cover factor comes from a file.</summary>
	internal bool ShowBuildup => bool_2;

	/// <summary>The LS field is calculated.</summary>
	internal bool ShowWashoff => bool_3;

	internal FieldCatalog.FieldDefinition GetField(int index) => method_0(index);

	/// <summary>
	/// Clears the cached labels and field definitions so they are rebuilt on next use.
	/// </summary>
	internal static void smethod_0()
	{
		functionName = null;
		coverLayerLabel = null;
		fieldsHeading = null;
		fields = null;
	}

	/// <summary>The entry of the cover factor list that stands for the cover layer itself.</summary>
	internal static string smethod_1()
	{
		if (coverLayerLabel == null)
		{
			coverLayerLabel = "<" + smethod_2() + " C>";
		}
		return coverLayerLabel;
	}

	/// <summary>Name of the erosion function, form and gallery item.</summary>
	internal static string smethod_2()
	{
		if (functionName == null)
		{
			functionName = Section;
		}
		return functionName;
	}

	/// <summary>Heading of the erosion section in the property grid.</summary>
	internal static string smethod_3()
	{
		if (fieldsHeading == null)
		{
			fieldsHeading = "\t\t\t" + smethod_2();
		}
		return fieldsHeading;
	}

	/// <summary>Units of the erosion function: tonnes for SI projects, tons otherwise.</summary>
	internal static string DefaultUnits()
	{
		TProject current = AppContext.MainForm?.GetProject();
		if (current != null && current.UnitSystem == FieldCatalog.TUnitSystem.SI)
		{
			return "tonnes";
		}
		return "tons";
	}

	/// <summary>
	/// Points the cover file reference of an unpacked project at the copy in folder (relative to
	/// baseDirectory, or absolute). Returns the new path, or null when there is no reference or
	/// no copy in that folder.
	/// </summary>
	internal static string smethod_5(IniFile ini, string baseDirectory, string folder)
	{
		string path = ini.method_5(Section, CoverFileKey, string.Empty);
		if (string.IsNullOrEmpty(path) || path == smethod_1())
		{
			return null;
		}
		string candidate = Path.Combine(Path.Combine(baseDirectory, folder), Path.GetFileName(path));
		if (!File.Exists(candidate))
		{
			return null;
		}
		ini.method_3(Section, CoverFileKey, candidate);
		return candidate;
	}

	/// <summary>Unit system of the open project.</summary>
	internal FieldCatalog.TUnitSystem method_5()
	{
		TProject current = AppContext.MainForm?.GetProject();
		if (current == null)
		{
			return FieldCatalog.TUnitSystem.usUS;
		}
		return current.UnitSystem;
	}

	/// <summary>The erosion field at index (see method_11).</summary>
	internal FieldCatalog.FieldDefinition method_0(int index)
	{
		return method_11()[index];
	}

	/// <summary>Whether the scenario is checked.</summary>
	internal bool method_7(string name)
	{
		return FindScenario(name) >= 0;
	}

	/// <summary>
	/// Checks a value of a subcatchment's Erosion field: YES or NO in any case, written back in
	/// capitals.
	/// </summary>
	internal bool method_9(ref string value, string name, out string message)
	{
		message = null;
		string text = (value ?? string.Empty).Trim();
		if (AppHelpers.EqualsIgnoreCaseTrimmed(text, "YES") || AppHelpers.EqualsIgnoreCaseTrimmed(text, "NO"))
		{
			value = text.ToUpperInvariant();
			return true;
		}
		message = name + ": " + smethod_2() + " = " + value + " (YES/NO)";
		return false;
	}

	/// <summary>
	/// Erosion (YES/NO), soil erodibility K, cover C, support practice P and slope length LS,
	/// shared by all callers.
	/// </summary>
	internal List<FieldCatalog.FieldDefinition> method_11()
	{
		if (fields == null)
		{
			FieldCatalog.FieldDefinition[] definitions = new FieldCatalog.FieldDefinition[]
			{
				new FieldCatalog.FieldDefinition(smethod_2(), "Erosion", FieldCatalog.TEditStyle.esComboList, TGIS_FieldType.String),
				new FieldCatalog.FieldDefinition("K", "ErosionK", FieldCatalog.TEditStyle.esEdit, TGIS_FieldType.Float),
				new FieldCatalog.FieldDefinition("C", "ErosionC", FieldCatalog.TEditStyle.esEdit, TGIS_FieldType.Float),
				new FieldCatalog.FieldDefinition("P", "ErosionP", FieldCatalog.TEditStyle.esEdit, TGIS_FieldType.Float),
				new FieldCatalog.FieldDefinition("LS", "ErosionLS", FieldCatalog.TEditStyle.esEdit, TGIS_FieldType.Float),
			};
			FieldCatalog.NumberFields(definitions);
			fields = new List<FieldCatalog.FieldDefinition>(definitions);
		}
		return fields;
	}

	/// <summary>Writes the settings to the project's settings file.</summary>
	internal void method_12(ProjectFile projectFile)
	{
		IniFile ini = new IniFile(projectFile.IniFilePath);
		ini.method_2(Section);
		ini.method_3(Section, "Enabled", bool_1.ToString());
		ini.method_3(Section, "Use C File", bool_2.ToString());
		ini.method_3(Section, "Calculate LS", bool_3.ToString());
		ini.method_3(Section, "Use TSS", bool_5.ToString());
		ini.method_3(Section, "n", double_0.ToString(System.Globalization.CultureInfo.InvariantCulture));
		method_13(ini, string_14);
		for (int i = 0; i < list_0.Count; i++)
		{
			ini.method_3(Section, ScenarioKey + i.ToString(), list_0[i].Name());
		}
	}

	/// <summary>Writes the cover file reference.</summary>
	internal void method_13(IniFile ini, string path)
	{
		ini.method_3(Section, CoverFileKey, path ?? string.Empty);
	}

	/// <summary>Reads the settings from the project's settings file.</summary>
	internal void method_14(ProjectFile projectFile)
	{
		project = projectFile;
		IniFile ini = new IniFile(projectFile.IniFilePath);
		bool_1 = AppHelpers.ToBoolOrFalse(ini.method_5(Section, "Enabled", "false"));
		bool_2 = AppHelpers.ToBoolOrFalse(ini.method_5(Section, "Use C File", "false"));
		bool_3 = AppHelpers.ToBoolOrFalse(ini.method_5(Section, "Calculate LS", "false"));
		bool_5 = AppHelpers.ToBoolOrFalse(ini.method_5(Section, "Use TSS", "false"));
		double.TryParse(ini.method_5(Section, "n", "0"), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out double_0);
		string_14 = ini.method_5(Section, CoverFileKey, string.Empty);
		list_0.Clear();
		for (int i = 0; ; i++)
		{
			string name = ini.method_5(Section, ScenarioKey + i.ToString(), null);
			if (name == null)
			{
				break;
			}
			list_0.Add(new ResultField(name));
		}
	}

	/// <summary>Reads the scenario values of the recorded subcatchments from the map layer.</summary>
	internal void method_15()
	{
		for (int i = 0; i < summaries.Count; i++)
		{
			summaries[i].LoadValues(list_0);
		}
	}

	/// <summary>Records a subcatchment whose erosion was turned off.</summary>
	internal void method_38(SubcatchSummary summary)
	{
		summaries.Add(summary);
	}

	/// <summary>
	/// Drops the recorded subcatchments: all of them when erosion is turned off, only their values
	/// when the scenarios are turned off.
	/// </summary>
	internal void method_39(bool all)
	{
		if (all)
		{
			summaries.Clear();
			return;
		}
		for (int i = 0; i < summaries.Count; i++)
		{
			summaries[i].Values = null;
		}
	}

	/// <summary>Removes a scenario.</summary>
	internal void method_41(string name)
	{
		int index = FindScenario(name);
		if (index >= 0)
		{
			list_0.RemoveAt(index);
		}
	}

	/// <summary>Renames a scenario.</summary>
	internal void method_42(string oldName, string newName)
	{
		int index = FindScenario(oldName);
		if (index >= 0)
		{
			list_0[index].Name(newName);
		}
	}

	private int FindScenario(string name)
	{
		for (int i = 0; i < list_0.Count; i++)
		{
			if (string.Equals(list_0[i].Name(), name, StringComparison.OrdinalIgnoreCase))
			{
				return i;
			}
		}
		return -1;
	}
}
