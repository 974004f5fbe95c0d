using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.SQLite;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using System.Windows.Forms;
using Nevron.UI;
using Nevron.UI.WinForm.Controls;
using PCSWMM;
using PCSWMM.Enums;
using PCSWMM.Print;
using PCSWMM.LyrProp;
using PCSWMM.Properties;
using PCSWMM.User_Controls;
using TatukGIS.NDK;
using TatukGIS.NDK.WinForms;
using TatukGIS.RTL;

/// <summary>
/// Other names under which the project file's parts are reached.
/// </summary>
public partial class ProjectFile
{
	internal bool bool_5 { get { return ResultsLoaded; } set { ResultsLoaded = value; } }
	internal bool bool_7 { get { return KeepTempFiles; } set { KeepTempFiles = value; } }
	internal bool bool_8 { get { return showLabels; } set { showLabels = value; } }
	internal bool bool_9 { get { return showLegend; } set { showLegend = value; } }
	internal Dictionary<string, PageCache> dictionary_0 { get { return SummaryFilterGroups; } set { SummaryFilterGroups = value; } }
	internal Dictionary<string, bool> dictionary_1 { get { return SelectedNames; } set { SelectedNames = value; } }
	internal double double_1 { get { return calibrationFactor1; } set { calibrationFactor1 = value; } }
	internal double double_2 { get { return ReferenceExtent; } set { ReferenceExtent = value; } }
	internal double double_3 { get { return calibrationFactor3; } set { calibrationFactor3 = value; } }
	internal int int_15 { get { return LineColor; } set { LineColor = value; } }
	internal int int_16 { get { return Opacity; } set { Opacity = value; } }
	internal int int_17 { get { return timeStepIndex; } set { timeStepIndex = value; } }
	internal int int_18 { get { return durationHours; } set { durationHours = value; } }
	internal int int_19 { get { return frameCount; } set { frameCount = value; } }
	internal int int_20 { get { return decimalPlaces; } set { decimalPlaces = value; } }
	internal List<ProjectScenario> list_0 { get { return Scenarios; } set { Scenarios = value; } }
	internal List<string> list_1 { get { return LayerPaths; } set { LayerPaths = value; } }
	internal List<Entry> list_2 { get { return SummaryItems; } set { SummaryItems = value; } }
	internal List<string> list_5 { get { return layerPaths; } set { layerPaths = value; } }
	internal string string_104 { get { return BaseDirectory; } set { BaseDirectory = value; } }
	internal string string_106 { get { return AnalysisFolder; } set { AnalysisFolder = value; } }
	internal string string_107 { get { return IniFilePath; } set { IniFilePath = value; } }
	internal string string_108 { get { return InputFilePath; } set { InputFilePath = value; } }
	internal string string_110 { get { return OutputFilePath; } set { OutputFilePath = value; } }
	internal string string_111 { get { return ReportFilePath; } set { ReportFilePath = value; } }
	internal string string_114 { get { return ArmFilePath; } set { ArmFilePath = value; } }
	internal string string_115 { get { return ExtraLayerPath; } set { ExtraLayerPath = value; } }
	internal string string_116 { get { return TimeSeriesReportPath; } set { TimeSeriesReportPath = value; } }
	internal string string_118 { get { return ArmReportPath; } set { ArmReportPath = value; } }
	internal string string_124 { get { return ProjectName; } set { ProjectName = value; } }
	internal string string_125 { get { return DetailScenarioText; } set { DetailScenarioText = value; } }
	internal string string_128 { get { return StatusScenarioText; } set { StatusScenarioText = value; } }
	internal string string_131 { get { return flowPathLabel; } set { flowPathLabel = value; } }
	internal string string_132 { get { return LineStyle; } set { LineStyle = value; } }
	internal string string_134 { get { return notes; } set { notes = value; } }
	internal string string_135 { get { return sourceName; } set { sourceName = value; } }
	internal string string_136 { get { return targetName; } set { targetName = value; } }
	internal string string_137 { get { return defaultKey; } set { defaultKey = value; } }
	internal string string_138 { get { return titleText; } set { titleText = value; } }
	internal string string_139 { get { return StartingDate; } set { StartingDate = value; } }
	internal PCSWMM.EPANET.VEPANET vepanet_0 { get { return epanetVersion; } set { epanetVersion = value; } }

	internal bool method_6(string text) { return TrySetStartDate(text); }
	internal bool method_19() { return HasValidResults(); }
	internal string method_92(string path) { return GetScenarioBaseName(path); }
	internal string method_93(string path) { return GetScenarioSuffix(path); }
	internal string method_94() { return GetCurrentScenarioName(); }
	internal string method_95(string path) { return GetScenarioNameForFile(path); }
	internal DateTime method_104() { return GetTimestamp(); }
	internal bool method_106(string path, out ProjectScenario scenario) { return TryGetScenarioByPath(path, out scenario); }
	internal bool method_107(string name, out ProjectScenario scenario) { return TryGetScenarioByName(name, out scenario); }
	internal bool method_114(bool checkFooter) { return HasActiveScenario(checkFooter); }
	internal void method_115() { RequestRefresh(); }
	internal List<string> method_148(bool includeAll = false) { return GetLayerNames(includeAll); }

	internal SwmmVersions.SwmmVersion tswmm_0 { get { return swmmVersion; } set { swmmVersion = value; } }
	internal SwmmVersions.SwmmVersion SwmmVersion { get { return swmmVersion; } set { swmmVersion = value; } }
	internal List<ProjectScenario> m_scenarioArray { get { return Scenarios; } set { Scenarios = value; } }
	internal string InputPath { get { return InputFilePath; } set { InputFilePath = value; } }
	internal string ModelInputPath { get { return InputFilePath; } set { InputFilePath = value; } }
	internal string OutputPath { get { return OutputFilePath; } set { OutputFilePath = value; } }
	internal string ResultsFileName { get { return OutputFilePath; } set { OutputFilePath = value; } }
	internal string ResultsFilePath { get { return OutputFilePath; } set { OutputFilePath = value; } }
	internal string FilePath { get { return OutputFilePath; } set { OutputFilePath = value; } }
	internal string ReportPath { get { return ReportFilePath; } set { ReportFilePath = value; } }
	internal string ReportFile { get { return ReportFilePath; } set { ReportFilePath = value; } }
	internal string FileTitle { get { return ProjectName; } set { ProjectName = value; } }
	internal string Name { get { return ProjectName; } set { ProjectName = value; } }
	internal string DisplayName { get { return ProjectName; } set { ProjectName = value; } }
	internal string FileName { get { return ProjectName; } set { ProjectName = value; } }

	private TGIS_CSCoordinateSystem projectCoordinateSystem { get { return coordinateSystem; } set { coordinateSystem = value; } }

	// Errors of the settings database and of saving are shown in the common error dialog.
	private void HandleException(Exception ex) { AppHelpers.ShowErrorDialog(ex, null); }
	private void ShowSaveError(Exception ex) { AppHelpers.ShowErrorDialog(ex, null); }

	/// <summary>
	/// The source files of a project copy, and the matching target paths when a target project is given.
	/// </summary>
	internal struct FileCopyPlan
	{
		internal List<string> Sources;
		internal List<string> Targets;
	}

	/// <summary>
	/// Adds a source file that exists, and its target path when the plan collects targets, so that
	/// sources and targets keep matching indexes.
	/// </summary>
	private static void AddFilePair(string source, string target, ref FileCopyPlan plan)
	{
		if (string.IsNullOrEmpty(source) || !File.Exists(source))
		{
			return;
		}
		plan.Sources.Add(source);
		if (plan.Targets != null)
		{
			plan.Targets.Add(target);
		}
	}

	internal string ActiveScenarioName { get { return GetCurrentScenarioName(); } }
	// Callers pass either a scenario input path or a scenario name.
	internal bool TryGetScenario(string key, out ProjectScenario scenario) { return TryGetScenarioByPath(key, out scenario) || TryGetScenarioByName(key, out scenario); }
	internal bool TryGetScenarioByInput(string path, out ProjectScenario scenario) { return TryGetScenarioByPath(path, out scenario); }
	internal bool FindScenario(string path, out ProjectScenario scenario) { return TryGetScenarioByPath(path, out scenario); }
	internal string GetScenarioPath(string path) { return GetScenarioNameForFile(path); }

	/// <summary>
	/// The rows of the Settings table (Name, Category, Value) as last read by LoadSettingsTable.
	/// </summary>
	private List<KeyValuePair<int, KeyValuePair<string, string>>> settingRows;

	/// <summary>
	/// Reads every row of the Settings table over the open connection, in stored order.
	/// </summary>
	private void LoadSettingsTable()
	{
		this.settingRows = new List<KeyValuePair<int, KeyValuePair<string, string>>>();
		using (SQLiteCommand sqliteCommand = this.databaseConnection.CreateCommand())
		{
			sqliteCommand.CommandText = string.Format("SELECT Name, Category, Value FROM {0}", SettingsSectionKey);
			using (SQLiteDataReader reader = sqliteCommand.ExecuteReader())
			{
				while (reader.Read())
				{
					string name = reader.IsDBNull(0) ? string.Empty : reader.GetValue(0).ToString();
					int category = reader.IsDBNull(1) ? 0 : Convert.ToInt32(reader.GetValue(1));
					string value = reader.IsDBNull(2) ? string.Empty : reader.GetValue(2).ToString();
					this.settingRows.Add(new KeyValuePair<int, KeyValuePair<string, string>>(category, new KeyValuePair<string, string>(name, value)));
				}
			}
		}
	}

	/// <summary>
	/// The stored value of name in category (any category when category is negative), or
	/// defaultValue when no row holds it. Names are compared without regard to case.
	/// </summary>
	private string FindSetting(int category, string name, string defaultValue)
	{
		if (this.settingRows != null)
		{
			foreach (KeyValuePair<int, KeyValuePair<string, string>> row in this.settingRows)
			{
				if ((category < 0 || row.Key == category) && string.Equals(row.Value.Key, name, StringComparison.OrdinalIgnoreCase))
				{
					return row.Value.Value;
				}
			}
		}
		return defaultValue;
	}

	/// <summary>
	/// The rows of one category as "Name=Value" lines, in stored order.
	/// </summary>
	private List<string> GetSettingValues(int category)
	{
		List<string> lines = new List<string>();
		if (this.settingRows != null)
		{
			foreach (KeyValuePair<int, KeyValuePair<string, string>> row in this.settingRows)
			{
				if (row.Key == category)
				{
					lines.Add(row.Value.Key + "=" + row.Value.Value);
				}
			}
		}
		return lines;
	}

	// The coordinate system and the visible extent are kept with the general settings (category 0).
	private void WriteSettingValue(string name, string value) { this.AddRecord(0, name, value); }
	private string ReadCoordinateSetting(string name) { return this.FindSetting(0, name, string.Empty); }
	// RunoffSettings.WriteSettings is called with category 7 (SettingIndex30).
	private string ReadRunoffSetting(string name, string defaultValue) { return this.FindSetting(SettingIndex30, name, defaultValue); }
	private string ReadRunoffSetting2(string name, string defaultValue) { return this.ReadRunoffSetting(name, defaultValue); }
	private string LookupSetting(string name, string defaultValue) { return this.ReadRunoffSetting(name, defaultValue); }
	// The 2D settings are written by the panel saved under category 1 (SettingIndex24).
	private string LookupSetting2(string name, string defaultValue) { return this.FindSetting(SettingIndex24, name, defaultValue); }
	// The flood analysis settings are written under category 5 (SettingIndex28).
	private string LookupSetting3(string name, string defaultValue) { return this.FindSetting(SettingIndex28, name, defaultValue); }
	// CalibrationSettings.WriteSettings is called with SettingIndex50.
	private string ReadSetting(string name, string defaultValue) { return this.FindSetting(SettingIndex50, name, defaultValue); }

	/// <summary>
	/// Applies the loaded Settings rows, reading each category that SaveProject writes and that
	/// has a reader: general (0), scenario (8) and output (9) settings, and for SWMM networks the
	/// real-time run (4, locations 6), 2D (1), alternative runoff (7) and flood analysis (5) settings.
	/// </summary>
	private void ApplySettings()
	{
		Func<string, string, string> readGeneral = (name, defaultValue) => this.FindSetting(0, name, defaultValue);
		this.ApplySettingValues(readGeneral);
		if (FormMain.IsNetworkLoaded && this.mainForm.IsSwmmEngine())
		{
			if (FormMain.IsCompactMode)
			{
				this.mainForm.GetRealtimeRunManager().LoadSettings((name, defaultValue) => this.FindSetting(SettingIndex27, name, defaultValue), this.GetSettingValues(SettingIndex29));
			}
			if (FormMain.HasResults)
			{
				this.mainForm.GetMeshBuilder().LoadLayerNames(this.LookupSetting2);
			}
			this.mainForm.GetRunoffSettings().ApplySettings(this.ReadRunoffSetting, this.ReadRunoffSetting);
			this.mainForm.GetTransectManager().LoadSettings(this.LookupSetting3);
		}
		this.ReadScenarioSettings((name, defaultValue) => this.FindSetting(SettingIndex31, name, defaultValue));
		this.ReadOutputSettings((name, defaultValue) => this.FindSetting(SettingIndex32, name, defaultValue));
		// The saved maps (11) replace those of the last project, as ParseLines clears them first.
		MapFavorite.ParseLines(this.GetSettingValues(SettingIndex34).ToArray<string>(), this.mainForm.GetMapFavorites());
		this.LoadStatusTexts(readGeneral);
	}

	internal ImportLayerSettings class78_0 { get { return currentScenario; } set { currentScenario = value; } }
	internal string string_105 { get { return LayerDirectory; } set { LayerDirectory = value; } }
	internal Dictionary<string, PageCache> m_customSummaries { get { return SummaryFilterGroups; } set { SummaryFilterGroups = value; } }

	/// <summary>
	/// Facts about the last run shown in the project information: notes, dates, duration, compute
	/// time, continuity errors and output size.
	/// </summary>
	internal class RunSummary
	{
		internal string Notes;
		internal DateTime LastWriteTime;
		internal string StartDate;
		internal string EndDate;
		internal string Duration;
		internal string ComputeTime;
		internal string RunoffError;
		internal string RoutingError;
		internal string OutputSize;

		internal string GetComputeTime() { return ComputeTime; }

		internal string string_4 { get { return ComputeTime; } set { ComputeTime = value; } }
		internal string string_6 { get { return RunoffError; } set { RunoffError = value; } }
		internal string string_7 { get { return RoutingError; } set { RoutingError = value; } }
		internal string RunoffContinuity { get { return RunoffError; } set { RunoffError = value; } }
		internal string RoutingContinuity { get { return RoutingError; } set { RoutingError = value; } }
	}

	private RunSummary runSummary;

	internal RunSummary Summary
	{
		get
		{
			if (runSummary == null)
			{
				runSummary = new RunSummary();
			}
			return runSummary;
		}
	}

	internal RunSummary gclass312_0 { get { return Summary; } }

	/// <summary>
	/// The report names stored with the settings as Report0, Report1, ..., up to the first gap.
	/// </summary>
	internal List<string> GetStoredReportNames()
	{
		List<string> names = new List<string>();
		string name;
		while (!string.IsNullOrEmpty(name = FindSetting(-1, "Report" + names.Count.ToString(), null)))
		{
			names.Add(name);
		}
		return names;
	}

	/// <summary>
	/// The value stored in the Reports table for a report section (Name) and key, or defaultValue.
	/// </summary>
	internal string ReadReportValue(string section, string key, string defaultValue)
	{
		try
		{
			using (SQLiteCommand sqliteCommand = this.databaseConnection.CreateCommand())
			{
				sqliteCommand.CommandText = string.Format("SELECT Value FROM {0} WHERE Name = @name AND Key = @key", reportsSection);
				sqliteCommand.Parameters.Add("@name", DbType.String).Value = section;
				sqliteCommand.Parameters.Add("@key", DbType.String).Value = key;
				object value = sqliteCommand.ExecuteScalar();
				if (value != null && value != DBNull.Value)
				{
					return value.ToString();
				}
			}
		}
		catch (Exception ex)
		{
			Console.WriteLine(ex);
		}
		return defaultValue;
	}

	/// <summary>
	/// The path of this project's own file of the given format (input, output or report), or an
	/// empty string for formats the project does not produce.
	/// </summary>
	internal string GetOwnFilePath(FileFormat format)
	{
		switch (format)
		{
			case FileFormat.FileSWMM5:
			case FileFormat.FileEPANET:
				return OutputFilePath;
			case FileFormat.FileSwmmInput:
				return InputFilePath;
			case FileFormat.FileRptCreatedByPCSWMM:
				return ReportFilePath;
			default:
				return string.Empty;
		}
	}

	/// <summary>
	/// Hands the data-source record (the text SaveSecondTextRecord stored), or the stored text of
	/// the given name, to reader as a stream.
	/// Nothing is read when the project has no database or no such record.
	/// </summary>
	internal void ReadStoredRecord(Action<Stream> reader, string name = null)
	{
		try
		{
			if (!File.Exists(this.DatabasePath))
			{
				return;
			}
			this.OpenReadOnly();
			this.columnIndexes = this.LoadTableNames();
			if (!this.columnIndexes.ContainsKey(blobsSection))
			{
				return;
			}
			byte[] data;
			using (SQLiteCommand sqliteCommand = this.databaseConnection.CreateCommand())
			{
				sqliteCommand.CommandText = string.Format("SELECT Data FROM {0} WHERE Name = @name", blobsSection);
				sqliteCommand.Parameters.Add("@name", DbType.String).Value = name ?? dataSourceKey;
				data = sqliteCommand.ExecuteScalar() as byte[];
			}
			if (data != null && data.Length > 0)
			{
				using (MemoryStream stream = new MemoryStream(data))
				{
					reader(stream);
				}
			}
		}
		catch (Exception ex)
		{
			this.HandleException(ex);
		}
		finally
		{
			this.CloseConnection();
		}
	}

	/// <summary>
	/// What SaveDataSources passes between its steps: the project, the data-source manager, the
	/// layer names and whether there is anything to write.
	/// </summary>
	private struct CalibrationState
	{
		public ProjectFile owner;
		public DataSourceManager source;
		public string[] layerNames;
		public bool hasSources;
	}

	private bool PrepareDataSources(ref CalibrationState state)
	{
		state.source = this.mainForm.ModelBridge.FavoriteStore;
		return state.source != null && this.mainForm.ModelBridge.Favorites.Count > 0;
	}

	// The data-source pages and tables go into the "Data Source" record.
	private void WriteDataSources(ref CalibrationState state)
	{
		if (state.hasSources)
		{
			state.source.ExportToText(this);
		}
	}

	/// <summary>The state ReadLayerEntries passes to its helpers: the geopackage files still
	/// unclaimed, the map window and the parser of extended layer definitions.</summary>
	internal struct LayerLoadContext2
	{
		internal Dictionary<string, string> unclaimedGeoPackages;
		internal TGIS_ViewerWnd viewer;
		internal ExternalLayerParser layerParser;
	}

	/// <summary>
	/// A layer already open in the map needs no loading: its path is no longer a candidate for
	/// orphaned-layer deletion, and the entry is skipped. No layer means nothing was handled.
	/// </summary>
	private static bool ReleaseOpenLayer(TGIS_Layer layer, ref LayerLoadContext2 ext)
	{
		if (layer == null)
		{
			return false;
		}
		if (!string.IsNullOrEmpty(layer.Path) && ext.unclaimedGeoPackages != null && ext.unclaimedGeoPackages.ContainsKey(layer.Path))
		{
			ext.unclaimedGeoPackages.Remove(layer.Path);
		}
		return true;
	}

	/// <summary>Reads the status texts of the settings file: values from the General section,
	/// layer options from the KML Layers section.</summary>
	internal class StatusTextProvider
	{
		internal IniFile iniFile;

		internal string ReadGeneralValue(string key, string defaultValue)
		{
			return iniFile.ReadSetting(SectionGeneral, key, defaultValue);
		}

		internal string ReadKmlLayerValue(string key)
		{
			return iniFile.ReadOrEmpty(kmlLayersKey, key);
		}
	}

	/// <summary>Reads the risk-map legend entries that SaveLegendEntries wrote.</summary>
	internal class LegendEntryReader
	{
		internal IniFile iniFile;

		internal string ReadEntry(string key)
		{
			return iniFile.ReadSetting(riskMapKey, key, string.Empty);
		}
	}

	/// <summary>The next location number of the custom style records being saved.</summary>
	internal struct SectionCursor
	{
		internal ProjectFile owner;
		internal int index;
	}

	/// <summary>The next location number of the profile records being saved; shared by all
	/// profiles of one save.</summary>
	internal class ProfileCursor
	{
		internal ProjectFile owner;
		internal int index;
	}

	/// <summary>One profile being saved: its extra property lines are stored as
	/// "profile name=properties" under the next location number, as ApplyProfileProperties reads them.</summary>
	internal class ProfileEntry
	{
		internal ProfileCursor cursor;
		internal TProfileFavorite profile;

		internal void WriteProperty(string properties)
		{
			cursor.owner.AddRecord(SettingIndex43, LocationKey + cursor.index.ToString(), profile.Name + "=" + properties);
			cursor.index++;
		}
	}

	private const char StyleSeparator = '|';

	/// <summary>
	/// Stores the custom label style with this name (a style of the hydraulic panel) under the next
	/// location number, in the form ParseStyles reads. A name no style has is not stored.
	/// </summary>
	private void SaveCustomRecord(string name, ref SectionCursor cursor)
	{
		StyleInfo[] styles = this.mainForm.HydraulicPanel.GetStyles();
		StyleInfo style = styles == null ? null : styles.FirstOrDefault(s => s != null && (s.GetDisplayName() == name || s.key == name));
		if (style == null)
		{
			return;
		}
		string font = style.font == null ? string.Empty : new FontConverter().ConvertToInvariantString(style.font);
		string record = string.Join(StyleSeparator.ToString(), new string[]
		{
			style.GetDisplayName(),
			style.backColor.ToArgb().ToString(),
			style.borderColor.ToArgb().ToString(),
			style.textColor.ToArgb().ToString(),
			style.borderWidth.ToString(),
			style.borderStyle.ToString(),
			style.dropShadow.ToString(),
			style.transparent.ToString(),
			style.GetShape().ToString(),
			style.horizontalAlignment.ToString(),
			style.verticalAlignment.ToString(),
			style.arrowType.ToString(),
			style.verticalLeader.ToString(),
			font
		});
		cursor.owner.AddRecord(PrimaryShapeType, LocationKey + cursor.index.ToString(), record);
		cursor.index++;
	}

	/// <summary>
	/// The custom label styles of "Location=record" lines that SaveCustomRecord wrote. A record that
	/// does not parse is skipped, or, with strict, ends the parse with the error.
	/// </summary>
	private List<StyleInfo> ParseStyles(List<string> values, bool strict)
	{
		List<StyleInfo> styles = new List<StyleInfo>();
		if (values == null)
		{
			return styles;
		}
		foreach (string line in values)
		{
			try
			{
				int num = line.IndexOf('=');
				string[] parts = line.Substring(num + 1).Split(StyleSeparator);
				StyleInfo style = new StyleInfo();
				style.SetName(parts[0]);
				style.key = parts[0];
				style.backColor = Color.FromArgb(int.Parse(parts[1]));
				style.borderColor = Color.FromArgb(int.Parse(parts[2]));
				style.textColor = Color.FromArgb(int.Parse(parts[3]));
				style.borderWidth = int.Parse(parts[4]);
				style.borderStyle = (TBorderStyle)Enum.Parse(typeof(TBorderStyle), parts[5]);
				style.dropShadow = bool.Parse(parts[6]);
				style.transparent = bool.Parse(parts[7]);
				style.SetShape((TShape)Enum.Parse(typeof(TShape), parts[8]));
				style.horizontalAlignment = (HorizontalAlignment)Enum.Parse(typeof(HorizontalAlignment), parts[9]);
				style.verticalAlignment = (VAlign)Enum.Parse(typeof(VAlign), parts[10]);
				style.arrowType = (ArrowType)Enum.Parse(typeof(ArrowType), parts[11]);
				style.verticalLeader = bool.Parse(parts[12]);
				if (!string.IsNullOrEmpty(parts[13]))
				{
					style.font = (Font)new FontConverter().ConvertFromInvariantString(parts[13]);
				}
				style.bool_2 = true;
				styles.Add(style);
			}
			catch (Exception)
			{
				if (strict)
				{
					throw;
				}
			}
		}
		return styles;
	}

	/// <summary>The stored blobs by name, as last read by LoadBlobs.</summary>
	private Dictionary<string, byte[]> blobs;

	/// <summary>Reads every row of the Blobs table over the open connection.</summary>
	private void LoadBlobs()
	{
		this.blobs = new Dictionary<string, byte[]>(StringComparer.OrdinalIgnoreCase);
		using (SQLiteCommand sqliteCommand = this.databaseConnection.CreateCommand())
		{
			sqliteCommand.CommandText = string.Format("SELECT Name, Data FROM {0}", blobsSection);
			using (SQLiteDataReader reader = sqliteCommand.ExecuteReader())
			{
				while (reader.Read())
				{
					if (!reader.IsDBNull(0) && !reader.IsDBNull(1))
					{
						this.blobs[reader.GetValue(0).ToString()] = (byte[])reader.GetValue(1);
					}
				}
			}
		}
	}

	/// <summary>
	/// Loads the field settings that SaveLayerProperties stored for the layer ("name_props") into
	/// config: from the blobs already read, else from the database. Nothing is loaded when none are stored.
	/// </summary>
	internal void LoadFieldSettings(LayerFieldConfig config, string layerName)
	{
		byte[] data = null;
		string name = layerName + "_props";
		if (this.blobs == null || !this.blobs.TryGetValue(name, out data))
		{
			try
			{
				if (!File.Exists(this.DatabasePath))
				{
					return;
				}
				this.OpenReadOnly();
				this.columnIndexes = this.LoadTableNames();
				if (this.columnIndexes.ContainsKey(blobsSection))
				{
					using (SQLiteCommand sqliteCommand = this.databaseConnection.CreateCommand())
					{
						sqliteCommand.CommandText = string.Format("SELECT Data FROM {0} WHERE Name = @name", blobsSection);
						sqliteCommand.Parameters.Add("@name", DbType.String).Value = name;
						data = sqliteCommand.ExecuteScalar() as byte[];
					}
				}
			}
			catch (Exception ex)
			{
				this.HandleException(ex);
			}
			finally
			{
				this.CloseConnection();
			}
		}
		if (data == null || data.Length == 0)
		{
			return;
		}
		using (StreamReader reader = new StreamReader(new MemoryStream(data)))
		{
			config.ParseIniLines(reader.ReadToEnd().Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None));
		}
	}

	/// <summary>
	/// Loads the layer's field settings, then the values of its user fields that
	/// SaveLayerWithOverrides stored in "name_User_Fields", one row per object keyed by Name, as the
	/// layer's primary table. A connection already open is used and left open.
	/// </summary>
	internal void LoadUserFields(LayerFieldConfig config, TGIS_LayerVector layer)
	{
		LoadFieldSettings(config, layer.Name);
		this.ReadDatabaseTable(this.UserFieldsTableName(layer.Name), reader => ((PcswmmVectorLayer)layer).LoadPrimaryTable(reader));
	}

	/// <summary>
	/// Hands the rows of the named table of the project database, when it has that table, to load.
	/// A connection already open is used and left open.
	/// </summary>
	private void ReadDatabaseTable(string tableName, Action<SQLiteDataReader> load)
	{
		bool opened = this.databaseConnection == null;
		try
		{
			if (opened)
			{
				if (!File.Exists(this.DatabasePath))
				{
					return;
				}
				this.OpenReadOnly();
			}
			if (this.LoadTableNames().ContainsKey(tableName))
			{
				using (SQLiteCommand sqliteCommand = this.databaseConnection.CreateCommand())
				{
					sqliteCommand.CommandText = "SELECT * FROM [" + tableName.Replace("]", "]]") + "]";
					using (SQLiteDataReader reader = sqliteCommand.ExecuteReader())
					{
						load(reader);
					}
				}
			}
		}
		catch (Exception ex)
		{
			this.HandleException(ex);
		}
		finally
		{
			if (opened)
			{
				this.CloseConnection();
			}
		}
	}

	internal RunSummary RunResults { get { return Summary; } }

	internal string BaseScenarioName { get { return ProjectName; } }
	internal string BaseScenarioPath { get { return InputFilePath; } }
	internal string InpFilePath { get { return InputFilePath; } }
	internal string OutFilePath { get { return OutputFilePath; } }
	internal string ExternalPath { get { return ExtraLayerPath; } }
	internal string DataFileName { get { return InputFilePath; } }
	internal string TsbPath { get { return GetOutputPath("tsb"); } }
	internal string OutputDirectory { get { return BaseDirectory; } }
	internal SwmmVersions.SwmmVersion EngineVersion { get { return swmmVersion; } }
	internal PCSWMM.EPANET.VEPANET EpanetVersion { get { return epanetVersion; } }
	internal bool NotifyOnOpen { get { return NotifyUpdates; } }
	// Whether the 2D cells are mapped for an online run; nothing sets it, so the check stays off.
	internal bool IsCreateMapping4Online2Dcell;
	internal string LastAutoSaveFile { get { return TempFilePath; } }
	internal string OlderAutoSaveFile { get { return TempArchivePath; } }
	internal string GetSessionStartFile() { return GetTempInpPath(); }
	internal List<ProjectScenario> GetScenarioItems() { return Scenarios; }
	internal List<ProjectScenario> GetModifiedScenarios() { return Scenarios.Where(s => s.IsDirty).ToList(); }
	// Packaging is restricted while no licence has passed the check.
	internal bool IsRestricted { get { return mainForm.GetLicense().IsRestricted(); } }
	// Model data cannot be edited while a real-time run is active.
	internal bool IsReadOnly() { return mainForm.GetRealtimeRunManager().method_0(); }
	internal bool IsLocked() { return mainForm.GetRealtimeRunManager().method_1(); }
	internal void ShowDeniedMessage() { mainForm.GetRealtimeRunManager().ShowHelp(); }
	// The database counterpart of LoadSettings2: the settings stored in the project database,
	// once the project's layers are open.
	private bool LoadDatabaseSettings()
	{
		this.LoadSettings();
		return true;
	}

	/// <summary>
	/// Opens a project of the older file format the way choosing to open it does: its setup, then
	/// its layers by format version.
	/// </summary>
	private bool OpenOlderFormatProject(ProjectFile project)
	{
		IniFile iniFile = new IniFile(project.IniFilePath);
		int version;
		return project.LoadProjectSetup(iniFile, out version) && project.LoadByVersion(iniFile, version);
	}
	internal void SaveSettings(ProjectFile project) { project.SaveScenarios(); }
	// The derive settings are kept next to the extra layer, as the project load reads them.
	internal string[] ReadDeriveSettings() { return IsValidLayerPath(ExtraLayerPath + ".ini") ? File.ReadAllLines(ExtraLayerPath + ".ini") : null; }
	// The scenarios, whose output files the profile view animates.
	internal List<ProjectScenario> Files => Scenarios;
}
