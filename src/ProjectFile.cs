/*
 * Holds the file paths and settings of one model project and writes them to its project settings
 * file. A project path becomes a set of sibling paths that share the base directory and project
 * name and differ only by extension. The constructor picks a minimal setup for a new project or a
 * full one for an existing project. Saving first rewrites the settings file header, then writes
 * either a reduced entry set or the full settings, layer list, scenarios and results flags through
 * IniFile. Date and time helpers turn a month/day/year date and a duration or clock-time string
 * into a simulation start time.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.IO;
using System.Text;
using System.Windows.Forms;
using TatukGIS.NDK;
using PCSWMM;

public partial class ProjectFile
{
	/// <summary>
	/// Filled on first use by GetCachedKey from a localized string; ClearCachedKey sets it back to
	/// null so the next read loads it again.
	/// </summary>
	private static string cachedFilePath;

	private const string EpanetHeaderKey = "#EPANET project file";

	private const string RecentLayersKey = "RecentLayers";

	internal const string LayerKeyPrefix = "layer";

	private const string GisSectionKey = "GIS";

	internal const string SectionGeneral = "General";

	internal const string ScenariosSection = "Scenarios";

	internal const string LayersSectionKey = "Layers";

	private const string profileMainTitleKey = "Profile Main Title";

	private const string profileSubTitleKey = "Profile Sub Title";

	private const string RadarSectionKey = "Radar";

	private const string RadarLayerKey = "Radar Layer";

	private const string RaingageFileKey = "Raingage File";

	internal const string poiFileKey = "POI file";

	private const string ExtentXMinKey = "VisibleExtent.XMin";

	private const string ExtentXMaxKey = "VisibleExtent.XMax";

	private const string ExtentYMinKey = "VisibleExtent.YMin";

	private const string ExtentYMaxKey = "VisibleExtent.YMax";

	private const string modelXMinKey = "Model.XMin";

	private const string modelXMaxKey = "Model.XMax";

	private const string modelYMinKey = "Model.YMin";

	private const string modelYMaxKey = "Model.YMax";

	private const string DetailScenarioLabel = "Detail Scenario";

	private const string DetailBookmarkLabel = "Detail Bookmark";

	private const string DetailStyleLabel = "Detail Style";

	private const string StatusScenarioLabel = "Status Scenario";

	private const string StatusBookmarkLabel = "Status Bookmark";

	private const string StatusStyleLabel = "Status Style";

	private const string FlowPathKey = "Flow Path";

	private const string layersKey = "Layers";

	private const string folderKey = "Folder";

	private const string formatKey = "Format";

	private const string selectedOnlyKey = "Selected Only";

	private const string ignoreEmptyLayerKey = "Ignore Empty Layer";

	private const string useSingleFileKey = "Use Single File";

	private const string fileNameKey = "File Name";

	private const string overwriteKey = "Overwrite";

	private const string currentLayerKey = "Current Layer";

	private const string allLayersKey = "All Layers";

	private const string swmm5LayersKey = "SWMM5 Layers";

	private const string lastImportKey = "Last Import";

	public const int CurrentVersion = 1;

	public const int ImportModeReplace = 0;

	public const int ExportModeSingle = 1;

	public const int ExportModeMulti = 0;

	public const int ExportNone = 0;

	public const int ViewModeMap = 1;

	public const int ViewModeTable = 2;

	public const int SortNone = 0;

	public const int SortAscending = 1;

	public const int SortDescending = 2;

	/// <summary>
	/// Placeholders {2} and {3} fill the font colour and the bold heading; {0} and {1} follow two
	/// line breaks as "text (detail)".
	/// </summary>
	internal const string TaskDialogDetailFormat = "<font size='11' color='{2}'><b>{3}</b></font><br/><br/>{0} ({1})";

	internal const string VersionKey = "Version";

	internal const string AutoLengthKey = "Auto-Length";

	internal const string LastReportDateKey = "Last Report Date";

	internal const string savedLocationsKey = "Saved Locations";

	internal const string savedScatterPlotKey = "Saved Scatter Plot";

	internal const string savedScatterPlotsKey = "Saved Scatter Plots";

	internal const string SavedCalibrationPlotName = "Saved Calibration Plot";

	internal const string savedIdfPlotsKey = "Saved IDF Plots";

	internal const string LocationKey = "Location";

	private const string SavedProfilesSection = "Saved Profiles";

	internal const string savedTablesKey = "Saved Tables";

	private const string PathwayPriorityKey = "Pathway Priority";

	private const string PathwayTagKey = "Pathway Tag";

	internal const string Swmm5VersionKey = "SWMM5 Version";

	private const string EpanetVersionKey = "EPANET Version";

	internal const string pcswmmVersionKey = "PCSWMM.NET Version";

	internal const string SectionDefaults = "Defaults";

	internal const string KeySubcatchFlowLength = "SUBCATCH_FLOWLENGTH";

	internal const string KeySubcatchArea = "SUBCATCH_AREA";

	internal const string KeySubcatchWidth = "SUBCATCH_WIDTH";

	/// <summary>
	/// Written as the default subcatchment flow length on save, but only for the SWMM engine and
	/// only when greater than zero.
	/// </summary>
	internal double Scale;

	internal const string GraphSection = "Graph";

	internal const string kmlLayersKey = "KML Layers";

	internal const int TwoDigitYearCutoff = 100;

	internal const int MaxEntries = 10000;

	internal const int MinimumCount = 1;

	internal const int MinValidYear = 1000;

	private const string ExerciseIdKey = "ExerciseID";

	internal string ActiveProjectName;

	private const string MapEpsgKey = "Map EPSG";

	private const string MapWktKey = "Map WKT";

	private const string CsNameKey = "CS Name";

	internal const string eventFileKey = "Event File";

	internal const string flickrNameKey = "Flickr Name";

	internal const string flickrTagKey = "Flickr Tag";

	internal const string CustomSummaryItemsSection = "Custom Summary Items";

	internal const string SummaryFiltersSection = "Summary Filters";

	internal const string projectOutputKey = "Project Output";

	private const string riskMapKey = "Risk Map";

	private const string ProfileGroupsKey = "Profile Groups";

	private const string tableGroupsKey = "Table Groups";

	private const string graphGroupsKey = "Graph Groups";

	private const string designStormScenariosKey = "Design Storm Scenarios";

	private const string destinationFolderKey = "Destination folder";

	private const string fileKey = "File";

	private const string durationOptionKey = "Duration option";

	private const string fixedHoursKey = "Fixed Hrs";

	private const string stormHoursKey = "Storm Hrs";

	private const string prefixKey = "Prefix";

	internal const int DesignStormDefault = 1;

	private const string destinationFolder2Key = "Destination folder2";

	private const string eventGroupKey = "Event Group";

	private const string antecedentDaysKey = "Antecedent Days";

	private const string maximumDays1Key = "Maximum Days 1";

	private const string maximumDays2Key = "Maximum Days 2";

	private const string useDays1Key = "Use Days 1";

	private const string useDays2Key = "Use Days 2";

	private const string eventOptionKey = "Event Option";

	private const string AuthorsSection = "Authors";

	private const string AuthorKeyPrefix = "Author";

	internal const string pushScenarioKey = "Push Scenario";

	/// <summary>
	/// The three prefixes build layer references in the form prefix + path + "&lt;lyr:&gt;" + layer
	/// name.
	/// </summary>
	private const string FgdbPrefix = "<FGDB:>";

	private const string LyrPrefix = "<lyr:>";

	private const string KeyRunIncomplete = "Run Incomplete";

	private const string GpkgPrefix = "<GPKG:>";

	private const string KeyStartingDate = "Starting Date";

	private const string KeyStartingTime = "Starting Time";

	/// <summary>
	/// Static, so one cached path is shared by every instance for the life of the process.
	/// </summary>
	private static string cachedIniPath;

	public string BaseDirectory;

	public string LayerDirectory;

	public string AnalysisFolder;

	public string IniFilePath;

	public string InputFilePath;

	public string KmzFilePath;

	public string OutputFilePath;

	public string ReportFilePath;

	public string IniFilePath2;

	public string ThemeFilePath;

	public string ArmFilePath;

	public string ExtraLayerPath;

	public string TimeSeriesReportPath;

	public string ActiveTimeSeriesReportPath;

	public string ArmReportPath;

	public string DatabasePath;

	/// <summary>
	/// Path that CleanupProject copies the project database to when a run has started.
	/// </summary>
	private string ActiveRunName;

	private bool RunStarted;

	private string tempInpPath;

	public string TempFilePath;

	public string TempArchivePath;

	public string ProjectName;

	private FormMain mainForm;

	internal bool RefreshPending;

	internal List<ProjectScenario> Scenarios;

	internal List<string> LayerPaths;

	internal string DetailScenarioText;

	internal string DetailBookmarkText;

	internal string DetailStyleText;

	internal string StatusScenarioText;

	internal string StatusBookmarkText;

	internal string StatusStyleText;

	internal string flowPathLabel;

	/// <summary>
	/// HasValidOutput and IncludeStatus together decide HasValidResults and the "Current" results
	/// flag; IncludeStatus true marks results as hidden.
	/// </summary>
	internal bool HasValidOutput;

	internal bool IncludeStatus;

	internal bool IsSelected;

	internal int LineColor;

	internal int Opacity;

	internal string LineStyle;

	internal bool ResultsLoaded;

	internal SwmmVersions.SwmmVersion swmmVersion;

	internal PCSWMM.EPANET.VEPANET epanetVersion;

	internal string PackagePath;

	internal DateTime LastModified;

	internal bool NotifyUpdates;

	internal List<Entry> SummaryItems;

	internal Dictionary<string, PageCache> SummaryFilterGroups;

	internal CoordinateLabel coordinateLabel;

	/// <summary>
	/// Set true for new projects; when true, SaveProject writes only the reduced entry set through
	/// WriteEmptyProject.
	/// </summary>
	public bool KeepTempFiles;

	/// <summary>
	/// Written as the last report date on save only when its year is above 1900, so the unset
	/// default (year 1) is skipped.
	/// </summary>
	private DateTime lastImportDate;

	internal List<AnalysisStep> analysisSteps;

	internal Dictionary<string, bool> SelectedNames;

	private List<AuthorEntry> authors;

	internal string notes;

	internal List<string> layerPaths;

	internal int timeStepIndex;

	internal int durationHours;

	internal int frameCount;

	internal string sourceName;

	internal string targetName;

	internal string defaultKey;

	internal double calibrationFactor1;

	internal double ReferenceExtent;

	internal double calibrationFactor3;

	internal int decimalPlaces;

	internal bool showLabels;

	internal bool showLegend;

	internal string titleText;

	internal bool autoSaveEnabled;

	/// <summary>
	/// Kept as the raw month/day/year text; TrySetStartDate only accepts text that parses to a year
	/// of 1000 or later.
	/// </summary>
	internal string StartingDate;

	internal string StartingTime;

	internal ImportLayerSettings currentScenario;

	internal string LastErrorMessage;

	/// <summary>
	/// Filled by the static constructor with one key per fixed drive letter, each mapped to 0,
	/// compared case-insensitively.
	/// </summary>
	private static Dictionary<string, int> FileIndexByPath;

	private DateTime lastAnimationTime;

	private const string AnimationTimeKey = "Animation Time";

	private const string riskKey = "Risk";

	private const string separatorToken = ">|<";

	private const int MaxRetries = 10;

	private const int DefaultPrecision = 3;

	private const int SettingIndex23 = 0;

	private const int SettingIndex24 = 1;

	private const int SettingIndex25 = 2;

	private const int SettingIndex26 = 3;

	private const int SettingIndex27 = 4;

	private const int SettingIndex28 = 5;

	private const int SettingIndex29 = 6;

	private const int SettingIndex30 = 7;

	private const int SettingIndex31 = 8;

	private const int SettingIndex32 = 9;

	private const int SettingIndex33 = 10;

	private const int SettingIndex34 = 11;

	private const int SettingIndex35 = 12;

	private const int SettingIndex36 = 13;

	private const int ExtentChangeKey = 14;

	private const int ExtentRefreshKey = 15;

	private const int SecondaryShapeType = 16;

	private const int SettingIndex40 = 19;

	private const int SettingIndex41 = 20;

	internal const int SettingIndex42 = 22;

	private const int SettingIndex43 = 25;

	private const int SettingIndex44 = 26;

	private const int SettingIndex45 = 27;

	private const int SettingIndex46 = 28;

	private const int SettingIndex47 = 28;

	private const int SettingIndex48 = 29;

	/// <summary>
	/// Index into the EPANET options data that WriteProjectSettings reads as the starting time.
	/// </summary>
	private const int SettingIndex49 = 30;

	private const int SettingIndex50 = 31;

	private const int PrimaryShapeType = 32;

	private const int SettingIndex52 = 33;

	private const string blobsSection = "Blobs";

	private const string SettingsSectionKey = "Settings";

	private const string reportsSection = "Reports";

	private const string coordinateSystemKey = "Coordinate System";

	private const string renderingKey = "PCSWMM rendering";

	private const string projectTypeKey = "Project Type";

	private const string uncertaintyKey = "Uncertainty";

	private const string dataSourceKey = "Data Source";

	private const string SaveCountKey = "Save Count";

	internal const string geoDataSection = "Geo_Data";

	private SQLiteConnection databaseConnection;

	private DataTable layerTable;

	private DataTable scenarioTable;

	private int rowCount;

	private bool isDatabaseOpen;

	private TGIS_CSCoordinateSystem coordinateSystem;

	private Dictionary<string, int> columnIndexes;

	private Dictionary<string, string>[] fieldMaps;

	private Dictionary<string, Dictionary<string, string>> nestedSettings;

	public static void ClearCachedKey()
	{
		cachedFilePath = null;
	}

	/// <summary>
	/// Loads the localized string once and returns the cached copy on later calls until
	/// ClearCachedKey resets it.
	/// </summary>
	private static string GetCachedKey()
	{
		if (ProjectFile.cachedFilePath == null)
		{
			ProjectFile.cachedFilePath = Localizer2.GetLocalizedString("2048");
		}
		return ProjectFile.cachedFilePath;
	}

	/// <summary>
	/// Built once per process from the application data directory; later calls return the cached
	/// string unchanged.
	/// </summary>
	public static string GetIniFilePath()
	{
		if (ProjectFile.cachedIniPath == null)
		{
			ProjectFile.cachedIniPath = AppHelpers.GetAppDataDirectory() + "PCSWMM.ini";
		}
		return ProjectFile.cachedIniPath;
	}

	public string GetTempInpPath()
	{
		return tempInpPath;
	}

	private void SetTempInpPath(string value)
	{
		tempInpPath = value;
	}

	public string GetProjectFilePath()
	{
		return IniFilePath;
	}

	/// <summary>
	/// Unlike UpdatePaths, this stores the given path itself as IniFilePath and does not derive the
	/// other file paths. For "C:\p\model.chi", BaseDirectory becomes "C:\p\" (a backslash is added
	/// when missing) and ProjectName becomes "model".
	/// </summary>
	public void SetProjectPath(string value)
	{
		string path = (IniFilePath = value);
		BaseDirectory = Path.GetDirectoryName(path);
		if (!BaseDirectory.EndsWith("\\"))
		{
			BaseDirectory += "\\";
		}
		ProjectName = Path.GetFileNameWithoutExtension(path);
	}

	/// <summary>
	/// A new project gets only the main form, its path, KeepTempFiles set to true and an empty
	/// scenario list, so its other collections stay null; an existing project gets full defaults
	/// and derived paths.
	/// </summary>
	public ProjectFile(string path, bool isNewProject)
	{
		if (isNewProject)
		{
			InitializeNewProject(path);
		}
		else
		{
			InitializeExistingProject(path);
		}
	}

	private void InitializeNewProject(string path)
	{
		mainForm = AppContext.MainForm;
		KeepTempFiles = true;
		SetProjectPath(path);
		Scenarios = new List<ProjectScenario>();
	}

	/// <summary>
	/// Collections and engine versions are set before UpdatePaths derives the file paths and
	/// ResetDefaults runs.
	/// </summary>
	private void InitializeExistingProject(string path)
	{
		mainForm = AppContext.MainForm;
		timeStepIndex = 1;
		durationHours = 24;
		defaultKey = GetCachedKey();
		DetailStyleText = StatusDetail.TWindowStyle.Full.ToString();
		StatusStyleText = DetailStyleText;
		coordinateLabel = new CoordinateLabel();
		Scenarios = new List<ProjectScenario>();
		// Filter groups and selected names use case-insensitive keys, so "Pipes" and "PIPES" count
		// as the same entry.
		SummaryFilterGroups = new Dictionary<string, PageCache>(StringComparer.InvariantCultureIgnoreCase);
		SummaryItems = new List<Entry>();
		SelectedNames = new Dictionary<string, bool>(StringComparer.InvariantCultureIgnoreCase);
		LayerPaths = new List<string>();
		analysisSteps = new List<AnalysisStep>();
		swmmVersion = SwmmVersions.SwmmVersion.SWMM5_2_4;
		epanetVersion = PCSWMM.EPANET.VEPANET.EPANET2_2;
		UpdatePaths(path);
		ResetDefaults();
	}

	/// <summary>
	/// Reduces each fixed drive name such as "C:\" to its letter "C" before adding it; a letter
	/// already present is skipped, so no duplicate key is added. Drives of other types are ignored.
	/// </summary>
	static ProjectFile()
	{
		FileIndexByPath = new Dictionary<string, int>(StringComparer.InvariantCultureIgnoreCase);
		DriveInfo[] drives = DriveInfo.GetDrives();
		foreach (DriveInfo driveInfo in drives)
		{
			if (driveInfo.DriveType != DriveType.Fixed)
			{
				continue;
			}
			string name = driveInfo.Name;
			if (name != null && name.Length > 1 && name[1] == ':')
			{
				name = name.Substring(0, 1);
			}
			if (!FileIndexByPath.ContainsKey(name))
			{
				FileIndexByPath.Add(name, 0);
			}
		}
	}

	/// <summary>
	/// Only the main form is set; every path, collection and flag keeps its default value.
	/// </summary>
	public ProjectFile()
	{
		mainForm = AppContext.MainForm;
	}

	/// <summary>
	/// ParseDate returns the default DateTime (year 1) for anything it cannot read, so the year
	/// test rejects bad text. "7/4/2021" is accepted; "13/1/2021" fails because month 13 is out of
	/// range. The original text is stored, not a normalized date.
	/// </summary>
	internal bool TrySetStartDate(string dateText)
	{
		if (ProjectFile.ParseDate(dateText).Year < 1000)
		{
			return false;
		}
		StartingDate = dateText;
		return true;
	}

	/// <summary>
	/// Expects exactly three slash-separated parts in month/day/year order; any other count yields
	/// the default DateTime. A year under 100 is moved into the 2000s, so "1/2/99" gives year 2099.
	/// </summary>
	private static DateTime ParseDate(string dateText)
	{
		DateTime result = default(DateTime);
		try
		{
			string[] parts = dateText.Split('/');
			if (parts.Length == 3)
			{
				int month = Convert.ToInt32(parts[0]);
				int day = Convert.ToInt32(parts[1]);
				int year = Convert.ToInt32(parts[2]);
				if (year < 100)
				{
					year += 2000;
				}
				result = new DateTime(year, month, day);
			}
		}
		catch
		{
		}
		return result;
	}

	/// <summary>
	/// Falls back to midnight today when there is no project or the stored date is unreadable.
	/// StartingTime is added only when it yields a positive number of hours; for "7/4/2021" and a
	/// time of 6.5 hours the result is 06:30 on that day.
	/// </summary>
	internal static DateTime GetStartDateTime(ProjectFile project)
	{
		DateTime start = ((project != null) ? ProjectFile.ParseDate(project.StartingDate) : default(DateTime));
		if (start.Year < 1000)
		{
			start = DateTime.Now;
			start = new DateTime(start.Year, start.Month, start.Day);
		}
		if (project != null)
		{
			double hours = ProjectFile.ParseDurationHours(project.StartingTime);
			if (hours > 0.0)
			{
				start = start.AddHours(hours);
			}
		}
		return start;
	}

	/// <summary>
	/// Tries the whole text as a plain number first. Otherwise it splits the text into fields and
	/// reads the last field alone; if that fails and there are at least two fields, the
	/// second-to-last field is read as a time with the last as its unit. Fields "2:30" and "PM":
	/// "PM" alone fails with -1, then "2:30" with "PM" gives 14.5. A result of -1 means the text
	/// could not be read.
	/// </summary>
	public static double ParseDurationHours(string text)
	{
		if (!AppHelpers.TryParseDouble(text, out var result))
		{
			int item = 0;
			var list = new List<string>();
			AppHelpers.SplitQuotedFields(text, ref list, ref item);
			if (item > 0)
			{
				result = ProjectFile.ParseTimeOfDay(list[item - 1], null);
				if (result < 0.0 && item > 1)
				{
					result = ProjectFile.ParseTimeOfDay(list[item - 2], list[item - 1]);
				}
			}
		}
		return result;
	}

	/// <summary>
	/// Reads up to three colon-separated parts as hours, minutes and seconds; extra parts are
	/// ignored and any unreadable part returns -1. Missing minutes and seconds stay zero.
	/// </summary>
	private static double ParseTimeOfDay(string timeText, string unit)
	{
		double[] values = new double[3];
		string[] parts = timeText.Split(':');
		int count = Math.Min(parts.Length, values.Length);
		for (int i = 0; i < count; i++)
		{
			if (!AppHelpers.TryParseDouble(parts[i], out var result))
			{
				return -1.0;
			}
			values[i] = result;
		}
		// A single value with a unit beginning SEC, MIN, HOU or DAY is scaled to hours: 90 SEC
		// gives 0.025 and 2 DAY gives 48. Any other unit falls through to the AM/PM checks below.
		if (count == 1)
		{
			if (string.IsNullOrEmpty(unit))
			{
				return values[0];
			}
			if (unit.StartsWith("SEC", StringComparison.InvariantCultureIgnoreCase))
			{
				return values[0] / 3600.0;
			}
			if (unit.StartsWith("MIN", StringComparison.InvariantCultureIgnoreCase))
			{
				return values[0] / 60.0;
			}
			if (unit.StartsWith("HOU", StringComparison.InvariantCultureIgnoreCase))
			{
				return values[0];
			}
			if (unit.StartsWith("DAY", StringComparison.InvariantCultureIgnoreCase))
			{
				return values[0] * 24.0;
			}
		}
		if (count > 1)
		{
			// "1:30:36" gives 1 + 30/60 + 36/3600 = 1.51 hours.
			values[0] = values[0] + values[1] / 60.0 + values[2] / 3600.0;
		}
		if (string.IsNullOrEmpty(unit))
		{
			return values[0];
		}
		// Values of 13 or more are rejected for AM and PM. For AM, the 12 o'clock hour maps to 0,
		// so "12:15" AM gives 0.25.
		if (AppHelpers.EqualsIgnoreCaseTrimmed(unit, "AM"))
		{
			if (values[0] >= 13.0)
			{
				return -1.0;
			}
			if (values[0] >= 12.0)
			{
				return values[0] - 12.0;
			}
			return values[0];
		}
		if (AppHelpers.EqualsIgnoreCaseTrimmed(unit, "PM"))
		{
			if (values[0] >= 13.0)
			{
				return -1.0;
			}
			// For PM the 12 o'clock hour stays as it is and other hours gain 12, so "2:30" PM
			// gives 14.5.
			if (values[0] >= 12.0)
			{
				return values[0];
			}
			return values[0] + 12.0;
		}
		// Any unit other than the ones checked above makes the text unreadable.
		return -1.0;
	}

	/// <summary>
	/// A null or empty path is ignored, leaving every earlier path in place. Otherwise each path is
	/// base directory + project name + fixed extension: "C:\p\model.inp" gives "C:\p\model.chi",
	/// "C:\p\model.db" and the folder "C:\p\model - SA\".
	/// </summary>
	public void UpdatePaths(string path)
	{
		if (string.IsNullOrEmpty(path))
		{
			return;
		}
		ProjectName = Path.GetFileNameWithoutExtension(path);
		BaseDirectory = Path.GetDirectoryName(path);
		if (!BaseDirectory.EndsWith(Path.DirectorySeparatorChar.ToString()))
		{
			BaseDirectory += Path.DirectorySeparatorChar;
		}
		AnalysisFolder = BaseDirectory + ProjectName + " - SA\\";
		// LayerDirectory has no trailing separator, unlike BaseDirectory and AnalysisFolder.
		LayerDirectory = BaseDirectory + ProjectName;
		LayerDirectory = LayerDirectory.Trim();
		IniFilePath = BaseDirectory + ProjectName + ".chi";
		DatabasePath = BaseDirectory + ProjectName + ".db";
		InputFilePath = BaseDirectory + ProjectName + ".inp";
		KmzFilePath = BaseDirectory + ProjectName + ".kmz";
		ArmFilePath = BaseDirectory + ProjectName + ".arm";
		// Report paths append ".rpt" to the full file name, giving names such as "model.arm.rpt"
		// and "model.tsd.rpt".
		ArmReportPath = ArmFilePath + ".rpt";
		SetTempInpPath(BaseDirectory + ProjectName + ".~inp");
		TempFilePath = BaseDirectory + ProjectName + ".~inp1";
		TempArchivePath = BaseDirectory + ProjectName + ".~inp2";
		OutputFilePath = BaseDirectory + ProjectName + ".out";
		ReportFilePath = BaseDirectory + ProjectName + ".rpt";
		IniFilePath2 = BaseDirectory + ProjectName + ".ini";
		ThemeFilePath = BaseDirectory + ProjectName + ".thm";
		ExtraLayerPath = BaseDirectory + ProjectName + ".tsd";
		TimeSeriesReportPath = ExtraLayerPath + ".rpt";
		// Resets any active time series report back to the project's own report path.
		ActiveTimeSeriesReportPath = TimeSeriesReportPath;
	}

	/// <summary>
	/// The file has the settings file name with the ".~tsp" extension; any failure to delete it is
	/// ignored.
	/// </summary>
	public void DeleteTempTspFile()
	{
		try
		{
			string path = Path.ChangeExtension(IniFilePath, ".~tsp");
			if (File.Exists(path))
			{
				File.Delete(path);
			}
		}
		catch
		{
		}
	}

	/// <summary>
	/// Only after a run has started: the database is copied to ActiveRunName when that file is
	/// missing or older than the database. If no copy was made, either because none was needed or
	/// because it failed, the database file is deleted. Errors in this step are swallowed, and the
	/// rest of the cleanup runs for every call.
	/// </summary>
	public void CleanupProject()
	{
		if (RunStarted)
		{
			RunStarted = false;
			try
			{
				bool copied = false;
				bool mustCopy = false;
				if (!string.IsNullOrEmpty(ActiveRunName))
				{
					if (File.Exists(ActiveRunName))
					{
						FileInfo targetInfo = new FileInfo(ActiveRunName);
						FileInfo sourceInfo = new FileInfo(DatabasePath);
						if (sourceInfo.LastWriteTime > targetInfo.LastWriteTime)
						{
							mustCopy = true;
						}
					}
					else
					{
						mustCopy = true;
					}
					if (mustCopy)
					{
						ProjectFile.CopyFileWithRetry(DatabasePath, ActiveRunName, out copied);
					}
					if (!copied)
					{
						File.Delete(DatabasePath);
					}
				}
			}
			catch
			{
			}
			ActiveRunName = null;
		}
		DeleteTempFiles(true);
		currentScenario = null;
		// Scenario and selection state is cleared only for a project that has a name.
		if (ProjectName != null && !(ProjectName == ""))
		{
			Scenarios.Clear();
			if (SelectedNames != null)
			{
				SelectedNames.Clear();
			}
			if (KeepTempFiles)
			{
				DeleteTempTspFile();
			}
		}
	}

	/// <summary>
	/// Returns false for a null or empty path. If a file occupies the path, it is renamed to path +
	/// N + ".tmp" using the first N from 1 that is free: with "out1.tmp" already taken, "out" moves
	/// to "out2.tmp". Returns true when the directory already existed or was created; any exception
	/// returns false and shows a message only when showMessages is set.
	/// </summary>
	internal static bool EnsureDirectory(string path, bool showMessages)
	{
		if (string.IsNullOrEmpty(path))
		{
			return false;
		}
		try
		{
			if (!Directory.Exists(path))
			{
				if (File.Exists(path))
				{
					int suffix = 1;
					string backupPath;
					do
					{
						backupPath = suffix + ".tmp";
						backupPath = path + backupPath;
						suffix++;
					}
					while (File.Exists(backupPath));
					File.Move(path, backupPath);
					if (showMessages)
					{
						FormMessage.ShowTextWithIcon(string.Format(Localizer2.GetLocalizedString("2552"), path, backupPath), MessageBoxIcon.Asterisk);
					}
				}
				Directory.CreateDirectory(path);
			}
			return true;
		}
		catch (Exception ex)
		{
			if (showMessages)
			{
				FormMessage.ShowTextWithIcon(ex.Message, MessageBoxIcon.Hand);
			}
			return false;
		}
	}

	/// <summary>
	/// Returns "n/a" when there is no output file; otherwise the file's last write time in the
	/// localized date format.
	/// </summary>
	internal string GetOutputTimestamp()
	{
		string result = "n/a";
		if (File.Exists(OutputFilePath))
		{
			result = File.GetLastWriteTime(OutputFilePath).ToString(Localizer2.GetDateFormat());
		}
		return result;
	}

	/// <summary>
	/// Opening the writer with append false truncates the settings file, and the first line depends
	/// on the engine. The writer is closed before any IniFile writes, so settings go into the
	/// freshly written file. With KeepTempFiles the reduced save runs and results flags are not
	/// touched. Any exception is shown in an error dialog and the method returns false.
	/// </summary>
	internal bool SaveProject(bool exportLayers = true, Dictionary<string, LayerOverrides> overrides = null, bool syncLayers = true)
	{
		try
		{
			StreamWriter writer = new StreamWriter(IniFilePath, append: false, AppHelpers.DefaultEncoding());
			if (mainForm.IsEpanetEngine())
			{
				writer.WriteLine("#EPANET project file");
			}
			else
			{
				writer.WriteLine(Localizer2.GetLocalizedString("2553"));
			}
			writer.WriteLine(Localizer2.GetLocalizedString("2554"));
			writer.Close();
			if (KeepTempFiles)
			{
				WriteEmptyProject();
				return true;
			}
			if (IsActiveProject())
			{
				CaptureStatusState();
			}
			WriteProjectSettings(exportLayers);
			RefreshPending = false;
			if (syncLayers)
			{
				SyncAllLayers(overrides);
			}
			// Results flags go to the separate ".ini" file, not the main settings file.
			IniFile iniFile = new IniFile(IniFilePath2);
			// Saved=1 is written only when there is valid output; Current is 0 when results are
			// hidden and 1 otherwise.
			if (HasValidOutput)
			{
				iniFile.WriteSetting("Results", "Saved", "1");
				if (IncludeStatus)
				{
					iniFile.WriteSetting("Results", "Current", "0");
				}
				else
				{
					iniFile.WriteSetting("Results", "Current", "1");
				}
			}
			if (mainForm.IsSwmmEngine() && Scale > 0.0)
			{
				iniFile.WriteSetting("Defaults", "SUBCATCH_FLOWLENGTH", Scale.ToString());
			}
			return true;
		}
		catch (Exception ex)
		{
			AppHelpers.ShowErrorDialog(ex, null);
		}
		return false;
	}

	/// <summary>
	/// Copies the scenario, selected section and window style shown in the details panel and right
	/// status so these fields reflect the panels at save time.
	/// </summary>
	private void CaptureStatusState()
	{
		DetailScenarioText = mainForm.DetailsPanel.GetScenarioName();
		DetailBookmarkText = mainForm.DetailsPanel.GetSelectedSection();
		DetailStyleText = mainForm.DetailsPanel.GetWindowStyle().ToString();
		StatusScenarioText = mainForm.RightStatus.GetScenarioName();
		StatusBookmarkText = mainForm.RightStatus.GetSelectedSection();
		StatusStyleText = mainForm.RightStatus.GetWindowStyle().ToString();
	}

	/// <summary>
	/// Both version readers use the General section of the main settings file and pass an empty
	/// string when the entry is missing.
	/// </summary>
	internal BuildVersion GetPcswmmVersionInfo()
	{
		IniFile iniFile = new IniFile(IniFilePath);
		return new BuildVersion(iniFile.ReadSetting("General", "PCSWMM.NET Version", ""));
	}

	internal BuildVersion GetSwmmVersionInfo()
	{
		IniFile iniFile = new IniFile(IniFilePath);
		return new BuildVersion(iniFile.ReadSetting("General", "SWMM5 Version", ""));
	}

	/// <summary>
	/// Writes the General entries first, then the coordinate system, external sources, authors,
	/// layer list, scenarios, pending file paths and graphs, and finally the entries that only the
	/// SWMM engine uses.
	/// </summary>
	private void WriteProjectSettings(bool exportLayers)
	{
		IniFile iniFile = new IniFile(IniFilePath);
		iniFile.WriteSetting("General", "PCSWMM.NET Version", FormWelcome.GetFileVersion());
		if (mainForm.IsEpanetEngine())
		{
			iniFile.WriteSetting("General", "EPANET Version", EngineWrapper.GetVersionName(epanetVersion));
			// The starting date and time are written only when a date is set and an EPANET project
			// is loaded; StartingTime is refreshed from the options data before it is written.
			if (!string.IsNullOrEmpty(StartingDate) && mainForm.GetEpanetProject() != null)
			{
				iniFile.WriteSetting("General", "Starting Date", StartingDate);
				StartingTime = mainForm.GetEpanetProject().Options.Data[SettingIndex49];
				iniFile.WriteSetting("General", "Starting Time", StartingTime);
			}
		}
		else
		{
			iniFile.WriteSetting("General", "SWMM5 Version", SwmmVersions.GetName(swmmVersion));
		}
		iniFile.WriteSetting("General", "Version", 3.ToString());
		if (!string.IsNullOrEmpty(PackagePath))
		{
			iniFile.WriteSetting("General", "Package Path", PackagePath);
		}
		if (NotifyUpdates)
		{
			// The package date is stored as an OLE Automation date number, the same form
			// ReadLastImportDate reads back.
			iniFile.WriteSetting("General", "Package Date", LastModified.ToOADate().ToString());
			iniFile.WriteSetting("General", "Notify Updates", "true");
		}
		if (!string.IsNullOrEmpty(ActiveProjectName))
		{
			iniFile.WriteSetting("General", "ExerciseID", ActiveProjectName);
		}
		TGIS_CSCoordinateSystem projectCs = mainForm.GetActiveCoordinateSystem();
		ProjectFile.WriteCoordinateSystem(iniFile, projectCs);
		if (!string.IsNullOrEmpty(mainForm.ModelBridge.string_7))
		{
			iniFile.WriteSetting("General", "Event File", mainForm.ModelBridge.string_7);
		}
		iniFile.WriteSetting("2D", "2DModeling", mainForm.GetMeshBuilder().bool_4.ToString());
		ProjectInfo.WriteStatistics(this, true);
		if (IsSelected)
		{
			SaveRunIncompleteFlag();
		}
		ProjectFile.WriteExternalSources(iniFile);
		SaveAuthors(iniFile);
		// With exportLayers, layer data is exported only when auto-save is off; without it, only
		// the layer references are written.
		if (exportLayers)
		{
			ProjectFile.WriteLayerList(iniFile, !autoSaveEnabled, false);
		}
		else
		{
			ProjectFile.WriteLayerList(iniFile, false, false);
		}
		SaveScenarios();
		// For the active project the pending paths are used directly; otherwise the bridge's
		// source file list is used, falling back to the pending paths when that list is null or
		// empty.
		if (IsActiveProject())
		{
			ProjectFile.WritePathList(iniFile, ProjectFile.GetPendingFilePaths());
		}
		else
		{
			List<string> pendingPaths = mainForm.ModelBridge.GetSourceFileList();
			if (pendingPaths == null || pendingPaths.Count == 0)
			{
				pendingPaths = ProjectFile.GetPendingFilePaths();
			}
			ProjectFile.WritePathList(iniFile, pendingPaths);
		}
		GigaChart.CollectUnsharedGraphs(iniFile);
		if (mainForm.IsSwmmEngine())
		{
			if (FormMain.IsNetworkLoaded)
			{
				mainForm.GetErosionLabels().SaveSettings(this);
			}
			WriteNumberedValues(iniFile);
			if (lastImportDate.Year > 1900)
			{
				SetLastReportDate(lastImportDate);
			}
		}
	}

	/// <summary>
	/// The header is written again here with the localized first line for both engines, then only
	/// output, external sources, layers with the visible extent, charts, session, tables, locations
	/// and reports are saved.
	/// </summary>
	private void WriteEmptyProject()
	{
		StreamWriter writer = new StreamWriter(IniFilePath, append: false, AppHelpers.DefaultEncoding());
		writer.WriteLine(Localizer2.GetLocalizedString("2553"));
		writer.WriteLine(Localizer2.GetLocalizedString("2554"));
		writer.Close();
		IniFile iniFile = new IniFile(IniFilePath);
		// The output path is recorded only when the output file exists.
		if (!string.IsNullOrEmpty(OutputFilePath) && File.Exists(OutputFilePath))
		{
			iniFile.WriteSetting("General", "Project Output", OutputFilePath);
		}
		ProjectFile.WriteExternalSources(iniFile);
		ProjectFile.WriteLayerList(iniFile, !autoSaveEnabled, true);
		ProjectFile.LoadChartSettings(iniFile);
		FormTemplate.SaveSessionFile(mainForm, IniFilePath);
		ProjectFile.ApplyTableLayers(iniFile);
		mainForm.locationPaths.SaveToFile(IniFilePath);
		mainForm.GetReportManager().Save(IniFilePath);
		RefreshPending = false;
	}

	/// <summary>
	/// Values that parse to zero or less are ignored; positive values are read as OLE Automation
	/// dates.
	/// </summary>
	private void ReadLastImportDate(string value)
	{
		double oaDate = AppHelpers.ParseDoubleOrZero(value);
		if (oaDate > 0.0)
		{
			SetTimestamp(DateTime.FromOADate(oaDate));
		}
	}

	/// <summary>
	/// Only the first call writes anything; after that IncludeStatus is already true and the method
	/// does nothing.
	/// </summary>
	internal void MarkCurrentResultsHidden()
	{
		if (!IncludeStatus)
		{
			IncludeStatus = true;
			IniFile iniFile = new IniFile(IniFilePath2);
			iniFile.WriteSetting("Results", "Current", "0");
		}
	}

	/// <summary>
	/// Nothing is written unless the main form exists and its notes are non-empty; the two later
	/// entries also need a non-empty last run time.
	/// </summary>
	internal static void WriteExternalSources(IniFile iniFile)
	{
		FormMain formMain = AppContext.MainForm;
		if (formMain != null && !string.IsNullOrEmpty(formMain.GetNotes()))
		{
			iniFile.WriteSetting("General", "POI file", formMain.GetNotes());
			if (!string.IsNullOrEmpty(formMain.GetLastRunTime()))
			{
				iniFile.WriteSetting("General", "Flickr Name", formMain.GetLastRunTime());
				iniFile.WriteSetting("General", "Flickr Tag", formMain.GetLastNetworkCheck());
			}
		}
	}

	/// <summary>
	/// True only when the file exists and its first line exactly matches the header text, with case
	/// counting; a missing or unreadable file gives false.
	/// </summary>
	internal static bool IsEpanetProjectFile(string path)
	{
		bool result = false;
		try
		{
			if (File.Exists(path))
			{
				using FileStream stream = new FileStream(path, FileMode.Open, FileAccess.Read);
				using StreamReader reader = new StreamReader(stream, AppHelpers.DefaultEncoding());
				if (reader.ReadLine() == "#EPANET project file")
				{
					result = true;
				}
			}
		}
		catch
		{
		}
		return result;
	}

	/// <summary>
	/// Needs both the report and output files on disk, HasValidOutput set, and results not marked
	/// hidden.
	/// </summary>
	public bool HasValidResults()
	{
		if (File.Exists(ReportFilePath) && File.Exists(OutputFilePath) && HasValidOutput)
		{
			return !IncludeStatus;
		}
		return false;
	}

	/// <summary>
	/// True only when runoff settings exist and are enabled and the path matches ArmFilePath
	/// through the helper's comparison.
	/// </summary>
	internal bool IsArmLayerPath(string path)
	{
		if (mainForm.GetRunoffSettings() != null && mainForm.GetRunoffSettings().IsEnabled() && AppHelpers.EqualsIgnoreCaseTrimmed(path, ArmFilePath))
		{
			return true;
		}
		return false;
	}

	/// <summary>
	/// Disables and locks the viewer while it walks the layers; the finally block re-enables it and
	/// releases the lock even when an exception escapes. Each key uses the layer's position in the
	/// viewer, so skipped layers leave gaps such as layer0 and layer2. Export errors are collected
	/// and shown in one log message after the loop.
	/// </summary>
	internal static void WriteLayerList(IniFile iniFile, bool exportData, bool writeExtent = false)
	{
		LayerWriteState state = new LayerWriteState();
		state.iniFile = iniFile;
		FormMain formMain = AppContext.MainForm;
		ViewerLock viewerLock = new ViewerLock(formMain.tgis_ViewerWnd_0);
		try
		{
			((Control)formMain.tgis_ViewerWnd_0).Enabled = false;
			StringBuilder log = new StringBuilder();
			formMain.SetProgressBar(Localizer2.GetLocalizedString("1894"), formMain.tgis_ViewerWnd_0.Items.Count);
			for (int i = 0; i < formMain.tgis_ViewerWnd_0.Items.Count; i++)
			{
				TGIS_Layer layer = (TGIS_Layer)formMain.tgis_ViewerWnd_0.Items.get_Items(i);
				if (ProjectFile.ShouldExportLayer(formMain, layer))
				{
					if (exportData)
					{
						ProjectFile.ExportLayerData(formMain, layer, log);
					}
					state.iniFile.WriteSetting("Layers", "layer" + i.ToString(), ProjectFile.GetLayerIdentifier(layer));
				}
				// The progress bar steps once for every viewer item, whether or not that layer is
				// written.
				formMain.Step(i + 1);
			}
			formMain.CloseBar();
			if (writeExtent)
			{
				TGIS_CSCoordinateSystem projectCs = formMain.GetActiveCoordinateSystem();
				Action<string, string> writeValue = state.WriteGisValue;
				ProjectFile.SaveVisibleExtent(formMain.tgis_ViewerWnd_0, projectCs, writeValue);
			}
			if (log.Length > 0)
			{
				formMain.WriteLogMessage(log.ToString(), Localizer2.GetLocalizedString("2555"));
			}
		}
		finally
		{
			((Control)formMain.tgis_ViewerWnd_0).Enabled = true;
			viewerLock.ReleaseLock();
		}
	}

	/// <summary>
	/// Uses the layer path by default; a cell layer uses its name, a geodatabase layer gets an FGDB
	/// reference, and GeoPackage tables and web service layers use the key built by
	/// ExternalLayerParser.
	/// </summary>
	private static string GetLayerIdentifier(TGIS_Layer layer)
	{
		string path = layer.Path;
		if (VectorLayerExtensions.IsCellLayerType(layer))
		{
			path = layer.Name;
		}
		else if (VectorLayerExtensions.IsGeodatabaseLayer(layer))
		{
			path = ProjectFile.BuildFgdbLayerReference(layer);
		}
		else if (VectorLayerExtensions.IsGpkgTableLayer(layer) || VectorLayerExtensions.IsWebServiceLayer(layer))
		{
			path = ExternalLayerParser.CreateLayerKey(layer);
		}
		return path;
	}

	/// <summary>
	/// PcswmmVectorLayer is tested first, so it is included even with an empty path. Other layers
	/// are excluded when they are the measure layer, have no path, have TagInternal 1, are
	/// PlainVectorLayer or web tile layers, or are rainfall layers while the radar manager has a
	/// shape file of type NLDN or UF.
	/// </summary>
	private static bool ShouldExportLayer(FormMain formMain, TGIS_Layer layer)
	{
		if (layer is PcswmmVectorLayer)
		{
			return true;
		}
		if (!(layer.Name == "_Measure_Layer_") && !string.IsNullOrEmpty(layer.Path))
		{
			if (layer.TagInternal == 1)
			{
				return false;
			}
			if (layer is PlainVectorLayer)
			{
				return false;
			}
			if (VectorLayerExtensions.IsWebTileLayer(layer))
			{
				return false;
			}
			if (formMain.radarDataManager.HasShapeFile() && (formMain.radarDataManager.RadarType == RadarDataManager.TRadarType.NLDN || formMain.radarDataManager.RadarType == RadarDataManager.TRadarType.UF) && RainfallDataHelper.IsRainfallLayer(layer))
			{
				return false;
			}
			return true;
		}
		return false;
	}

	/// <summary>
	/// PcswmmVectorLayer and web service layers are skipped. A vector layer that must be saved is
	/// saved and, when its name is not one the form knows, run through the layer processor; every
	/// other layer only has its properties saved.
	/// </summary>
	private static void ExportLayerData(FormMain formMain, TGIS_Layer layer, StringBuilder errors)
	{
		try
		{
			if (!(layer is PcswmmVectorLayer) && !VectorLayerExtensions.IsWebServiceLayer(layer))
			{
				bool saved = false;
				TGIS_LayerVector vectorLayer = layer as TGIS_LayerVector;
				if (vectorLayer != null && vectorLayer.MustSave())
				{
					ProjectFile.SaveVectorLayer(vectorLayer);
					if (!formMain.IsKnownLayerName(vectorLayer.Name))
					{
						VectorLayerExtensions.RunLayerProcessor(vectorLayer);
					}
					saved = true;
				}
				if (!saved)
				{
					ProjectFile.SaveLayerProperties(layer, false);
				}
			}
		}
		catch (Exception ex)
		{
			// The failure is logged with the layer name, so one bad layer does not stop the export
			// of the others.
			errors.AppendLine(string.Format(Localizer2.GetLocalizedString("1900"), layer.Name, ex.Message));
		}
	}

	/// <summary>
	/// "C:\d.gpkg" and "Pipes" give "&lt;GPKG:&gt;C:\d.gpkg&lt;lyr:&gt;Pipes".
	/// </summary>
	internal static string BuildGpkgLayerReference(string databasePath, string layerName)
	{
		return "<GPKG:>" + databasePath + "<lyr:>" + layerName;
	}

	/// <summary>
	/// A null layer gives "&lt;FGDB:&gt;&lt;lyr:&gt;", because both null-conditional parts become
	/// empty in the concatenation.
	/// </summary>
	internal static string BuildFgdbLayerReference(TGIS_Layer layer)
	{
		return "<FGDB:>" + layer?.Path + "<lyr:>" + layer?.Name;
	}
}
