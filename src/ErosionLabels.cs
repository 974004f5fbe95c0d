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
	internal static bool loaded;

	/// <summary>
	/// Default values of a new subcatchment's erosion fields, in the order of GetFields: Erosion,
	/// K, C, P (1 = no support practice) and LS.
	/// </summary>
	internal static string[] defaultValues = new string[] { "NO", "0", "0", "1", "0" };

	private const string Section = "Erosion";

	private const string CoverFileKey = "C File";

	private const string ScenarioKey = "Scenario";

	private static string functionName;

	private static string coverLayerLabel;

	private static string fieldsHeading;

	private static List<FieldCatalog.FieldDefinition> fields;

	/// <summary>Erosion is computed for the project.</summary>
	internal bool enabled;

	/// <summary>The cover (C) factor comes from the file in coverFilePath instead of the C field.</summary>
	internal bool useCoverFile;

	/// <summary>The LS factor is calculated, so its field is read-only.</summary>
	internal bool calculateLS;

	/// <summary>The scenarios in checkedScenarios use total suspended solids.</summary>
	internal bool useTss;

	/// <summary>Exponent n, kept between 0 and 5 by the erosion form.</summary>
	internal double exponentN;

	/// <summary>Path of the cover factor source, or GetCoverLayerLabel for the cover layer itself.</summary>
	internal string coverFilePath;

	/// <summary>Checked scenarios.</summary>
	internal List<ResultField> checkedScenarios;

	/// <summary>Subcatchments whose erosion was turned off, recorded by RecordDisabledSubcatch.</summary>
	private List<SubcatchSummary> summaries;

	private ProjectFile project;

	static ErosionLabels()
	{
		loaded = true;
		ResetCache();
	}

	internal ErosionLabels(ProjectFile project)
	{
		this.project = project;
		checkedScenarios = new List<ResultField>();
		summaries = new List<SubcatchSummary>();
		coverFilePath = string.Empty;
	}

	internal static bool IsLoaded => loaded;

	internal bool IsEnabled => enabled;

	/// <summary>The C field is not used when the cover factor comes from a file.</summary>
	internal bool ShowBuildup => useCoverFile;

	/// <summary>The LS field is calculated.</summary>
	internal bool ShowWashoff => calculateLS;

	internal FieldCatalog.FieldDefinition GetField(int index) => GetFieldAt(index);

	/// <summary>
	/// Clears the cached labels and field definitions so they are rebuilt on next use.
	/// </summary>
	internal static void ResetCache()
	{
		functionName = null;
		coverLayerLabel = null;
		fieldsHeading = null;
		fields = null;
	}

	/// <summary>The entry of the cover factor list that stands for the cover layer itself.</summary>
	internal static string GetCoverLayerLabel()
	{
		if (coverLayerLabel == null)
		{
			coverLayerLabel = "<" + GetFunctionName() + " C>";
		}
		return coverLayerLabel;
	}

	/// <summary>Name of the erosion function, form and gallery item.</summary>
	internal static string GetFunctionName()
	{
		if (functionName == null)
		{
			functionName = Section;
		}
		return functionName;
	}

	/// <summary>Heading of the erosion section in the property grid.</summary>
	internal static string GetFieldsHeading()
	{
		if (fieldsHeading == null)
		{
			fieldsHeading = "\t\t\t" + GetFunctionName();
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
	internal static string RelocateCoverFile(IniFile ini, string baseDirectory, string folder)
	{
		string path = ini.ReadSetting(Section, CoverFileKey, string.Empty);
		if (string.IsNullOrEmpty(path) || path == GetCoverLayerLabel())
		{
			return null;
		}
		string candidate = Path.Combine(Path.Combine(baseDirectory, folder), Path.GetFileName(path));
		if (!File.Exists(candidate))
		{
			return null;
		}
		ini.WriteSetting(Section, CoverFileKey, candidate);
		return candidate;
	}

	/// <summary>Unit system of the open project.</summary>
	internal FieldCatalog.TUnitSystem GetUnitSystem()
	{
		TProject current = AppContext.MainForm?.GetProject();
		if (current == null)
		{
			return FieldCatalog.TUnitSystem.usUS;
		}
		return current.UnitSystem;
	}

	/// <summary>The erosion field at index (see GetFields).</summary>
	internal FieldCatalog.FieldDefinition GetFieldAt(int index)
	{
		return GetFields()[index];
	}

	/// <summary>Whether the scenario is checked.</summary>
	internal bool IsScenarioChecked(string name)
	{
		return FindScenario(name) >= 0;
	}

	/// <summary>
	/// Checks a value of a subcatchment's Erosion field: YES or NO in any case, written back in
	/// capitals.
	/// </summary>
	internal bool ValidateErosionValue(ref string value, string name, out string message)
	{
		message = null;
		string answer = (value ?? string.Empty).Trim();
		if (AppHelpers.EqualsIgnoreCaseTrimmed(answer, "YES") || AppHelpers.EqualsIgnoreCaseTrimmed(answer, "NO"))
		{
			value = answer.ToUpperInvariant();
			return true;
		}
		message = name + ": " + GetFunctionName() + " = " + value + " (YES/NO)";
		return false;
	}

	/// <summary>
	/// Erosion (YES/NO), soil erodibility K, cover C, support practice P and slope length LS,
	/// shared by all callers.
	/// </summary>
	internal List<FieldCatalog.FieldDefinition> GetFields()
	{
		if (fields == null)
		{
			FieldCatalog.FieldDefinition[] definitions = new FieldCatalog.FieldDefinition[]
			{
				new FieldCatalog.FieldDefinition(GetFunctionName(), "Erosion", FieldCatalog.TEditStyle.esComboList, TGIS_FieldType.String),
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
	internal void SaveSettings(ProjectFile projectFile)
	{
		IniFile ini = new IniFile(projectFile.IniFilePath);
		ini.DeleteSection(Section);
		ini.WriteSetting(Section, "Enabled", enabled.ToString());
		ini.WriteSetting(Section, "Use C File", useCoverFile.ToString());
		ini.WriteSetting(Section, "Calculate LS", calculateLS.ToString());
		ini.WriteSetting(Section, "Use TSS", useTss.ToString());
		ini.WriteSetting(Section, "n", exponentN.ToString(System.Globalization.CultureInfo.InvariantCulture));
		WriteCoverFile(ini, coverFilePath);
		for (int i = 0; i < checkedScenarios.Count; i++)
		{
			ini.WriteSetting(Section, ScenarioKey + i.ToString(), checkedScenarios[i].Name());
		}
	}

	/// <summary>Writes the cover file reference.</summary>
	internal void WriteCoverFile(IniFile ini, string path)
	{
		ini.WriteSetting(Section, CoverFileKey, path ?? string.Empty);
	}

	/// <summary>Reads the settings from the project's settings file.</summary>
	internal void LoadSettings(ProjectFile projectFile)
	{
		project = projectFile;
		IniFile ini = new IniFile(projectFile.IniFilePath);
		enabled = AppHelpers.ToBoolOrFalse(ini.ReadSetting(Section, "Enabled", "false"));
		useCoverFile = AppHelpers.ToBoolOrFalse(ini.ReadSetting(Section, "Use C File", "false"));
		calculateLS = AppHelpers.ToBoolOrFalse(ini.ReadSetting(Section, "Calculate LS", "false"));
		useTss = AppHelpers.ToBoolOrFalse(ini.ReadSetting(Section, "Use TSS", "false"));
		double.TryParse(ini.ReadSetting(Section, "n", "0"), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out exponentN);
		coverFilePath = ini.ReadSetting(Section, CoverFileKey, string.Empty);
		checkedScenarios.Clear();
		for (int i = 0; ; i++)
		{
			string name = ini.ReadSetting(Section, ScenarioKey + i.ToString(), null);
			if (name == null)
			{
				break;
			}
			checkedScenarios.Add(new ResultField(name));
		}
	}

	/// <summary>Reads the scenario values of the recorded subcatchments from the map layer.</summary>
	internal void LoadSummaryValues()
	{
		for (int i = 0; i < summaries.Count; i++)
		{
			summaries[i].LoadValues(checkedScenarios);
		}
	}

	/// <summary>Records a subcatchment whose erosion was turned off.</summary>
	internal void RecordDisabledSubcatch(SubcatchSummary summary)
	{
		summaries.Add(summary);
	}

	/// <summary>
	/// Drops the recorded subcatchments: all of them when erosion is turned off, only their values
	/// when the scenarios are turned off.
	/// </summary>
	internal void ClearSummaries(bool all)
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
	internal void RemoveScenario(string name)
	{
		int index = FindScenario(name);
		if (index >= 0)
		{
			checkedScenarios.RemoveAt(index);
		}
	}

	/// <summary>Renames a scenario.</summary>
	internal void RenameScenario(string oldName, string newName)
	{
		int index = FindScenario(oldName);
		if (index >= 0)
		{
			checkedScenarios[index].Name(newName);
		}
	}

	private int FindScenario(string name)
	{
		for (int i = 0; i < checkedScenarios.Count; i++)
		{
			if (string.Equals(checkedScenarios[i].Name(), name, StringComparison.OrdinalIgnoreCase))
			{
				return i;
			}
		}
		return -1;
	}
}
