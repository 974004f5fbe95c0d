/*
 * Schedules and performs repeated model runs from newly arrived sensor or grid rainfall data.
 * LoadSettings fills the fields from a key/default callback plus location lines, and WriteSettings
 * writes them back in the same form. ScheduleNextRun arms a WinForms timer whose tick calls
 * RunScheduled, which decides whether a run is due, then runs the pre script, builds an input
 * file, chains hotstart files through PrepareHotstart, simulates and runs the post script. The
 * input file comes either from individual sensor series (BuildSensorFile) or from area-weighted
 * grid cells (RunGridRainfall). Messages collect in the shared per-tick log builder, which
 * OnTimerTick appends to a monthly log file.
 */
using Microsoft.WindowsAPICodePack.Dialogs;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using PCSWMM;
using PCSWMM.Properties;
using PCSWMM.Timeseries;
using TatukGIS.NDK;

public partial class RealtimeRunManager
{
	/// <summary>
	/// These are the keys passed to the readSetting callback and to ProjectFile.AddRecord.
	/// LoadSettings and WriteSettings spell the same text as literals rather than using these
	/// constants, so a renamed key has to change in every place.
	/// </summary>
	internal const string RealtimeRunSetting = "Real-time Run";

	private const string StartAfterRebootSetting = "StartAfterReboot";

	private const string RunIntervalSetting = "RunInterval";

	private const string RunPeriodSetting = "RunPeriod";

	internal const string RealtimeRunLocationsSetting = "Real_time Run Locations";

	private const string RealtimeRunKey = "Real-time Run";

	private const string ConeOptionSetting = "Cone Option";

	private const string UseDatabaseSetting = "Use Database";

	private const string RealtimeDatabaseSetting = "Real-time Database";

	private const string UseHotstartSetting = "Use Hotstart";

	private const string HotstartFolderSetting = "Hotstart Folder";

	private const string UseSqlSetting = "Use SQL";

	private const string SqlDatabaseSetting = "SQL Database";

	private const string SqlDatasourceSetting = "SQL Datasource";

	private const string SqlUserIdSetting = "SQL UserID";

	private const string SqlPasswordSetting = "SQL Password";

	internal const string RestartSetting = "Restart";

	internal const string RestartDaySetting = "Restart Day";

	internal const string RestartTimeSetting = "Restart Time";

	private const string HotstartDaysSetting = "Hotstart Days";

	private const string NexradSetting = "Nexrad";

	private const string GridLayerSetting = "Grid Layer";

	private const string GridDatasourceSetting = "Grid Datasource";

	private const string InitialHotstartSetting = "Initial Hotstart";

	private const string InitialStartSetting = "Initial Start";

	private const string PreScriptSetting = "Pre Script";

	private const string PostScriptSetting = "Post Script";

	private const string RunEveryDayAtSetting = "Run Every Day At";

	private const string RunDailySetting = "Run Daily";

	/// <summary>
	/// Fallback for RunIntervalMinutes when the stored value parses to zero or less; for example
	/// "0" or "abc" both become 30.
	/// </summary>
	private const int DefaultRunInterval = 30;

	/// <summary>
	/// Fallback for RunPeriodHours when the stored value parses to zero or less.
	/// </summary>
	private const int DefaultRunPeriod = 2;

	/// <summary>
	/// Upper bound for HotstartDays. FindLatestHotstart deletes hotstart files older than
	/// HotstartDays * 24 hours, so at most 120 hours of files are kept.
	/// </summary>
	internal const int MaxHotstartDays = 5;

	internal bool IsRealtimeRun;

	internal RadarDataManager.TCone ConeOption;

	internal bool UseHotstart;

	internal string HotstartFolder;

	internal bool RunDaily;

	/// <summary>
	/// Read from the "Use Database" key. When true, and RunDaily is false, the timer polls every 5
	/// seconds and a run happens only when CheckDatabaseUpdated sees newer readings.
	/// </summary>
	internal bool RunOnPeriod;

	internal bool UseSql;

	internal TimeseriesLink SqlLink;

	internal string RealtimeDatabase;

	/// <summary>
	/// Newest data time already run on the grid path, or the database file's last write time on the
	/// Access path. A check whose time is not later than this skips the run.
	/// </summary>
	private DateTime lastDataTime;

	/// <summary>
	/// Latest reading time seen in the database; a run is triggered only when a newer reading
	/// appears.
	/// </summary>
	internal DateTime LastFileTime;

	internal bool RestartEnabled;

	internal string RestartDay;

	/// <summary>
	/// Only the hour and minute are meaningful; ParseTimeOfDay pins the date to 2012-01-01.
	/// </summary>
	internal DateTime RestartTime;

	internal int HotstartDays;

	/// <summary>
	/// The "Initial Start" time truncated to the hour. The initial hotstart file is copied under a
	/// name stamped with this time.
	/// </summary>
	internal DateTime HotstartTime;

	internal string InitialHotstartFile;

	public bool StartAfterReboot;

	public int RunIntervalMinutes;

	public double RunPeriodHours;

	internal string PreScript;

	internal string PostScript;

	/// <summary>
	/// Only the hour and minute are used, through TodayAtRunTime.
	/// </summary>
	internal DateTime RunEveryDayAt;

	/// <summary>
	/// Each item packs one sensor reference: Id is the file path, Name the category, Description
	/// the type, Path the units and DisplayText the station ID. WriteSettings and BuildSensorFile
	/// rely on this mapping.
	/// </summary>
	private List<ListItem2> locations;

	/// <summary>
	/// Gate for ScheduleNextRun and WriteSettings; while false, the timer is kept off and no
	/// settings are written.
	/// </summary>
	private bool settingsLoaded;

	private Timer runTimer;

	private string logFilePath;

	/// <summary>
	/// Replaced with a new builder at the start of every tick. Many helpers append to it, and
	/// OnTimerTick flushes it to the log file in its finally block. It is null until the first
	/// tick.
	/// </summary>
	private StringBuilder log;

	private FormMain mainForm;

	internal bool UseNexrad;

	internal TimeseriesLink GridLink;

	internal string GridLayerName;

	/// <summary>
	/// Filled by LoadSubcatchments. ComputeGridWeights then fills each shape's Parts with the
	/// overlapping grid cells and their area Share.
	/// </summary>
	private AreaBasedShape[] subcatchments;

	/// <summary>
	/// Case-insensitive set of grid cell names that overlap any subcatchment; only membership is
	/// tested. Cells outside it are not refreshed or extracted.
	/// </summary>
	private Dictionary<string, int> gridCellIds;

	/// <summary>
	/// Scheduled time of the last daily run. IsDailyRunDue compares against it to avoid a second
	/// run within 12 hours.
	/// </summary>
	private DateTime lastDailyRun;

	/// <summary>
	/// Rate-limits popups: messages are shown only on ticks more than one minute after the previous
	/// shown one.
	/// </summary>
	private DateTime lastTickTime;

	/// <summary>
	/// Default value (year below 999) means no SQL error has been seen yet. Otherwise it holds the
	/// time of the last logged SQL error or the last clean check.
	/// </summary>
	private DateTime lastSqlMessageTime;

	/// <summary>
	/// Set for the duration of OnTimerTick. It stays true if the tick ends in a restart for resume.
	/// </summary>
	internal bool IsTicking;

	[System.Runtime.CompilerServices.SpecialName]
	public bool IsDisabled()
	{
		// Always reports not disabled.
		return false;
	}

	[System.Runtime.CompilerServices.SpecialName]
	public bool IsRunning()
	{
		// OnTimerTick turns the timer off while a tick is running, so this reads false during a
		// run.
		return runTimer.Enabled;
	}

	[System.Runtime.CompilerServices.SpecialName]
	public List<ListItem2> Locations()
	{
		return locations;
	}

	[System.Runtime.CompilerServices.SpecialName]
	public string LogText()
	{
		// The log exists only after the first tick; before that the text is empty.
		if (log != null)
		{
			return log.ToString();
		}
		return string.Empty;
	}

	/// <summary>
	/// The timer and the list must exist before ResetSettings, which disables the timer and clears
	/// the list. RunEveryDayAt holds the current time until settings are loaded.
	/// </summary>
	public RealtimeRunManager(FormMain formMain)
	{
		mainForm = formMain;
		runTimer = new Timer();
		locations = new List<ListItem2>();
		runTimer.Tick += OnTimerTick;
		RunEveryDayAt = DateTime.Now;
		lastDataTime = default(DateTime);
		LastFileTime = default(DateTime);
		SqlLink = new TimeseriesLink();
		HotstartDays = 2;
		GridLink = new TimeseriesLink();
		ResetSettings();
	}

	/// <summary>
	/// readSetting takes a key and a default text and returns the stored text. The main form's bool
	/// flag is cleared partway through and restored to its earlier value in finally, even when
	/// loading fails.
	/// </summary>
	public void LoadSettings(Func<string, string, string> readSetting, List<string> locationLines)
	{
		bool flag = mainForm.GetBoolFlag();
		try
		{
			ResetSettings();
			// Without location lines every field keeps its ResetSettings default and
			// settingsLoaded stays false, so ScheduleNextRun will not start the timer.
			if (locationLines == null || locationLines.Count == 0)
			{
				return;
			}
			string text = readSetting("Restart", "false");
			RestartEnabled = AppHelpers.ToBoolOrFalse(text);
			RestartDay = readSetting("Restart Day", "Day");
			text = readSetting("Restart Time", "1:00");
			// The text holds only a time of day; for example "1:00" becomes 2012-01-01 01:00.
			RestartTime = ParseTimeOfDay(text);
			RunDaily = AppHelpers.ToBoolOrFalse(readSetting("Run Daily", "false"));
			text = readSetting("Run Every Day At", "1:00");
			RunEveryDayAt = ParseTimeOfDay(text);
			PreScript = readSetting("Pre Script", string.Empty);
			PostScript = readSetting("Post Script", string.Empty);
			text = readSetting("StartAfterReboot", "false");
			StartAfterReboot = AppHelpers.ToBoolOrFalse(text);
			text = readSetting("RunInterval", 30.ToString() ?? "");
			RunIntervalMinutes = AppHelpers.ToIntOrZero(text);
			if (RunIntervalMinutes <= 0)
			{
				RunIntervalMinutes = 30;
			}
			text = readSetting("RunPeriod", 2.ToString() ?? "");
			RunPeriodHours = AppHelpers.ParseDoubleOrZero(text);
			if (RunPeriodHours <= 0.0)
			{
				RunPeriodHours = 2.0;
			}
			text = readSetting("Cone Option", "None");
			// Enum.Parse throws for a name that is not a TCone member. The outer catch then shows
			// an error dialog, later settings keep their defaults and settingsLoaded stays false.
			ConeOption = (RadarDataManager.TCone)Enum.Parse(typeof(RadarDataManager.TCone), text);
			RunOnPeriod = AppHelpers.ToBoolOrFalse(readSetting("Use Database", "true"));
			RealtimeDatabase = readSetting("Real-time Database", string.Empty);
			UseHotstart = AppHelpers.ToBoolOrFalse(readSetting("Use Hotstart", "true"));
			HotstartFolder = readSetting("Hotstart Folder", "");
			// Values above 5 are clamped to 5, and non-numeric text falls back to 2. Negative
			// values are kept as read.
			text = readSetting("Hotstart Days", "2");
			try
			{
				HotstartDays = Convert.ToInt32(text);
				if (HotstartDays > 5)
				{
					HotstartDays = 5;
				}
			}
			catch
			{
				HotstartDays = 2;
			}
			IsRealtimeRun = AppHelpers.ToBoolOrFalse(readSetting("Real-time Run", "false"));
			UseNexrad = AppHelpers.ToBoolOrFalse(readSetting("Nexrad", "true"));
			UseSql = AppHelpers.ToBoolOrFalse(readSetting("Use SQL", "false"));
			SqlLink.Server = readSetting("SQL Datasource", "");
			SqlLink.Database = readSetting("SQL Database", "");
			SqlLink.UserID = readSetting("SQL UserID", "");
			SqlLink.Password = readSetting("SQL Password", "");
			SqlLink.TableName = "ForecastLog";
			// The grid datasource and layer are read only on the grid path; with UseNexrad true
			// they keep their reset values.
			if (!UseNexrad)
			{
				text = readSetting("Grid Datasource", "");
				if (GridLink == null)
				{
					GridLink = new TimeseriesLink();
				}
				GridLink.LoadFromFile(text);
				GridLayerName = readSetting("Grid Layer", string.Empty);
			}
			// Marked loaded before the locations are parsed, so a failure in ParseLocations or in
			// grid loading still leaves the settings usable by ScheduleNextRun.
			settingsLoaded = true;
			mainForm.SetBoolFlag(false);
			DateTime now = DateTime.Now;
			// The start is stored as an OLE Automation date number with the current time as
			// default. If FromOADate throws, now keeps the current time. A value that parses to 0
			// gives 1899-12-30.
			text = readSetting("Initial Start", now.ToOADate().ToString());
			try
			{
				now = DateTime.FromOADate(AppHelpers.ParseDoubleOrZero(text));
			}
			catch
			{
			}
			InitialHotstartFile = readSetting("Initial Hotstart", string.Empty);
			// Truncated to the hour, so 14:37 becomes 14:00, matching the HH.00 stamp in hotstart
			// file names.
			HotstartTime = new DateTime(now.Year, now.Month, now.Day, now.Hour, 0, 0);
			ParseLocations(locationLines);
			// The grid database is reused when it is already linked. Otherwise it is loaded
			// through GridLink and registered with the context, but only if loading succeeds.
			if (!UseNexrad && GridLink != null)
			{
				AccessTableExporter exporter = new AccessTableExporter(mainForm, false);
				FileType fileType = exporter.FindLinkedFile(GridLink);
				if (fileType == null)
				{
					fileType = FileType.FromPath(GridLink.FilePath);
					if (GridLink.LoadTimeseries(fileType))
					{
						mainForm.GetContext().ReplaceFile(fileType);
					}
				}
			}
		}
		catch (Exception ex)
		{
			AppHelpers.ShowErrorDialog(ex, null);
		}
		finally
		{
			mainForm.SetBoolFlag(flag);
		}
	}

	/// <summary>
	/// Clearing the remembered times makes the first check after starting treat all available data
	/// as new. UpdateLastRainCheck sets lastDailyRun so a daily run waits for its next scheduled
	/// time.
	/// </summary>
	internal void StartRealtimeRun()
	{
		try
		{
			lastTickTime = default(DateTime);
			lastSqlMessageTime = default(DateTime);
			lastDataTime = default(DateTime);
			ResetTimes();
			UpdateLastRainCheck();
			if (IsRealtimeRun)
			{
				ScheduleNextRun(false);
			}
			mainForm.UpdateRealtimeStatus();
		}
		catch (Exception e)
		{
			AppHelpers.ShowErrorDialog(e, null);
		}
	}

	/// <summary>
	/// Each line looks like "key=path|category|type|units|station". A line without '=' or with '='
	/// first is skipped, and an empty value is skipped. A value with other than five fields is
	/// reported. Every file, function and station must resolve before the item is added to
	/// locations.
	/// </summary>
	private void ParseLocations(List<string> locationLines)
	{
		StringBuilder messages = new StringBuilder();
		Dictionary<string, int> missingFiles = new Dictionary<string, int>();
		char[] separator = new char[1] { '|' };
		for (int i = 0; i < locationLines.Count; i++)
		{
			int equalsIndex = locationLines[i].IndexOf("=");
			if (equalsIndex <= 0)
			{
				continue;
			}
			string text = locationLines[i].Substring(equalsIndex + 1);
			if (string.IsNullOrEmpty(text))
			{
				continue;
			}
			string[] parts = text.Split(separator);
			if (parts.Length != 5)
			{
				messages.AppendLine(string.Format(Localizer2.GetLocalizedString("6052"), text));
				continue;
			}
			text = parts[0];
			string category = parts[1];
			string type = parts[2];
			string units = parts[3];
			string station = parts[4];
			// missingFiles makes a file that cannot be opened be tried and reported only once,
			// however many lines name it.
			if (string.IsNullOrEmpty(text) || missingFiles.ContainsKey(text))
			{
				continue;
			}
			int j;
			for (j = 0; j < mainForm.GetContext().list_0.Count; j++)
			{
				if (AppHelpers.EqualsIgnoreCaseTrimmed(mainForm.GetContext().list_0[j].FilePath, text))
				{
					break;
				}
			}
			// The file is not loaded yet, so OpenFile is asked to load it. The recheck below
			// expects the new entry to appear at index j, the old count; if it does not, the file
			// is reported as missing.
			if (j >= mainForm.GetContext().list_0.Count)
			{
				mainForm.Graph.OpenFile(text, false);
			}
			if (j >= mainForm.GetContext().list_0.Count || !AppHelpers.EqualsIgnoreCaseTrimmed(mainForm.GetContext().list_0[j].FilePath, text))
			{
				messages.AppendLine(string.Format(Localizer2.GetLocalizedString("3396"), text));
				missingFiles.Add(text, j);
				continue;
			}
			FileType fileType = mainForm.GetContext().list_0[j];
			// A file with no function list is skipped without a message.
			if (fileType.Fns == null)
			{
				continue;
			}
			if (fileType.Format == FileFormat.const_2)
			{
				mainForm.Graph.IsFileReady(fileType);
			}
			int k;
			for (k = 0; k < mainForm.GetContext().list_0[j].Fns.Count; k++)
			{
				FunctionType functionType = mainForm.GetContext().list_0[j].Fns[k];
				if (functionType.TypeIs(type) && functionType.UnitsAre(units) && functionType.CategoryIs(category))
				{
					break;
				}
			}
			if (k >= mainForm.GetContext().list_0[j].Fns.Count)
			{
				messages.AppendLine(string.Format(Localizer2.GetLocalizedString("1906"), type, text));
				continue;
			}
			FunctionType function = mainForm.GetContext().list_0[j].Fns[k];
			int l;
			for (l = 0; l < function.Locations.Count; l++)
			{
				TimeSeriesType timeSeriesType = function.Locations[l];
				if (AppHelpers.EqualsIgnoreCaseTrimmed(timeSeriesType.ID, station))
				{
					break;
				}
			}
			if (l >= function.Locations.Count)
			{
				messages.AppendLine(string.Format(Localizer2.GetLocalizedString("5255"), station, text, type));
				continue;
			}
			// Field mapping used by BuildSensorFile and TryGetLastDates. Name takes the matched
			// function's own Category rather than the text from the line.
			ListItem2 item = new ListItem2();
			item.Id = text;
			item.Name = function.Category;
			item.Description = type;
			item.Path = units;
			item.DisplayText = station;
			locations.Add(item);
			// Series held in real-time database files are read in full right away.
			if (mainForm.GetContext().list_0[j].IsRealtimeDB)
			{
				AccessDatabase.ReadAllValues(function.Locations[l]);
			}
		}
		// All problems are written as one log message after the loop.
		if (messages.Length > 0)
		{
			mainForm.WriteLogMessage(messages.ToString(), Localizer2.GetLocalizedString("6020"));
		}
	}

	/// <summary>
	/// Reads an INI-style section: every non-empty line after the header up to the next line
	/// starting with '['. A missing file section or an empty section name gives an empty list. The
	/// using block disposes the reader that OpenSection returns.
	/// </summary>
	internal static List<string> ReadSection(string filePath, string section)
	{
		List<string> list = new List<string>();
		using (System.IO.StreamReader reader = OpenSection(filePath, section))
		{
			if (reader != null)
			{
				while (!reader.EndOfStream)
				{
					string line = reader.ReadLine();
					if (!string.IsNullOrEmpty(line))
					{
						if (line.StartsWith("["))
						{
							break;
						}
						list.Add(line);
					}
				}
				return list;
			}
		}
		return list;
	}

	/// <summary>
	/// The name is trimmed and prefixed with '[' if needed, and headers are matched by prefix. So
	/// "Options" matches "[Options]" and also any later header such as "[Options2]", whichever
	/// comes first. The reader is returned positioned just after the header; when no header matches
	/// it is closed and null is returned.
	/// </summary>
	private static System.IO.StreamReader OpenSection(string filePath, string section)
	{
		section = section?.Trim();
		if (string.IsNullOrEmpty(section))
		{
			return null;
		}
		if (section[0] != '[')
		{
			section = "[" + section;
		}
		System.IO.StreamReader reader = new System.IO.StreamReader(filePath);
		while (!reader.EndOfStream)
		{
			string line = reader.ReadLine();
			if (line != null && line.StartsWith(section))
			{
				return reader;
			}
		}
		reader.Close();
		return null;
	}

	/// <summary>
	/// Sets lastDailyRun to the most recent scheduled time not in the future. With RunEveryDayAt at
	/// 01:00, a 00:30 start gives yesterday 01:00, and a 03:00 start gives today 01:00. Either way
	/// under 24 hours have passed, so IsDailyRunDue waits for the next 01:00.
	/// </summary>
	internal void UpdateLastRainCheck()
	{
		DateTime now = DateTime.Now;
		DateTime dateTime = TodayAtRunTime(now);
		if (dateTime > now)
		{
			lastDailyRun = dateTime.AddDays(-1.0);
		}
		else
		{
			lastDailyRun = dateTime;
		}
	}

	/// <summary>
	/// A fixed date is prepended so a bare time like "13:05" can be parsed as a US date. The result
	/// starts at 01:00 as the fallback value.
	/// </summary>
	private DateTime ParseTimeOfDay(string time)
	{
		time = "01/01/2012 " + time;
		DateTime result = new DateTime(2012, 1, 1, 1, 0, 0);
		AppHelpers.TryParseUsDate(time, ref result);
		return result;
	}

	/// <summary>
	/// Clears the settings, which also stops the timer, then clears the status shown on the main
	/// form.
	/// </summary>
	public void ResetRun()
	{
		try
		{
			ResetSettings();
			mainForm.ClearRealtimeStatus();
		}
		catch (Exception e)
		{
			AppHelpers.ShowErrorDialog(e, null);
		}
	}

	/// <summary>
	/// Writes nothing until settings are loaded. SQL connection keys are written only when UseSql
	/// is on; otherwise the Access database path is written instead. Grid keys are written only on
	/// the grid path.
	/// </summary>
	public void WriteSettings(ProjectFile project, int section, int locationSection)
	{
		try
		{
			if (!settingsLoaded)
			{
				return;
			}
			project.AddRecord(section, "StartAfterReboot", StartAfterReboot.ToString());
			project.AddRecord(section, "RunInterval", RunIntervalMinutes.ToString());
			project.AddRecord(section, "RunPeriod", RunPeriodHours.ToString());
			project.AddRecord(section, "Real-time Run", IsRealtimeRun.ToString());
			project.AddRecord(section, "Nexrad", UseNexrad.ToString());
			project.AddRecord(section, "Cone Option", ConeOption.ToString());
			project.AddRecord(section, "Run Daily", RunDaily.ToString());
			project.AddRecord(section, "Use Database", RunOnPeriod.ToString());
			project.AddRecord(section, "Use Hotstart", UseHotstart.ToString());
			project.AddRecord(section, "Hotstart Folder", HotstartFolder);
			project.AddRecord(section, "Hotstart Days", HotstartDays.ToString());
			project.AddRecord(section, "Restart", RestartEnabled.ToString());
			project.AddRecord(section, "Restart Day", RestartDay);
			project.AddRecord(section, "Restart Time", FormatTimeOfDay(RestartTime));
			project.AddRecord(section, "Run Every Day At", FormatTimeOfDay(RunEveryDayAt));
			if (!string.IsNullOrEmpty(PreScript))
			{
				project.AddRecord(section, "Pre Script", PreScript);
			}
			if (!string.IsNullOrEmpty(PostScript))
			{
				project.AddRecord(section, "Post Script", PostScript);
			}
			project.AddRecord(section, "Initial Hotstart", InitialHotstartFile);
			// Stored as an OLE Automation date number, which LoadSettings reads back with
			// FromOADate.
			project.AddRecord(section, "Initial Start", HotstartTime.ToOADate().ToString());
			project.AddRecord(section, "Use SQL", UseSql.ToString());
			if (UseSql)
			{
				project.AddRecord(section, "SQL Datasource", SqlLink.Server);
				project.AddRecord(section, "SQL Database", SqlLink.Database);
				project.AddRecord(section, "SQL UserID", SqlLink.UserID);
				project.AddRecord(section, "SQL Password", SqlLink.Password);
			}
			else
			{
				project.AddRecord(section, "Real-time Database", RealtimeDatabase);
			}
			if (!UseNexrad)
			{
				project.AddRecord(section, "Grid Layer", GridLayerName);
				project.AddRecord(section, "Grid Datasource", GridLink.FilePath);
			}
			// Keys run realtime_location0, realtime_location1 and so on. Values keep the
			// five-field '|' order ParseLocations reads back, so a field containing '|' would not
			// load again.
			string keyPrefix = "realtime_location";
			for (int i = 0; i < locations.Count; i++)
			{
				string value = locations[i].Id + "|" + locations[i].Name + "|" + locations[i].Description + "|" + locations[i].Path + "|" + locations[i].DisplayText;
				project.AddRecord(locationSection, keyPrefix + i, value);
			}
			// A Startup-folder shortcut relaunches the executable with the project path and
			// "-resume"; turning the option off deletes the shortcut.
			if (StartAfterReboot)
			{
				ShortcutHelper.CreateShortcut(Environment.SpecialFolder.Startup, "PCSWMM Real-time Run", Application.ExecutablePath, $"\"{project.InputFilePath}\" -resume");
			}
			else
			{
				ShortcutHelper.DeleteShortcut(Environment.SpecialFolder.Startup, "PCSWMM Real-time Run");
			}
		}
		catch (Exception e)
		{
			AppHelpers.ShowErrorDialog(e, null);
		}
	}

	private string FormatTimeOfDay(DateTime time)
	{
		// For example 1:05 or 13:05, a form ParseTimeOfDay reads back.
		return time.ToString("H:mm");
	}

	/// <summary>
	/// Resetting lastTickTime lets the next tick show its popups at once. New locations are copied
	/// only on the UseNexrad path with the engine check true; an empty list then returns before
	/// scheduling or any status update. On other paths locations end up empty. settingsLoaded is
	/// forced true so ScheduleNextRun can start the timer.
	/// </summary>
	public void ApplyLocations(List<ListItem2> newLocations)
	{
		try
		{
			lastTickTime = default(DateTime);
			if (IsRealtimeRun)
			{
				locations.Clear();
				if (UseNexrad && mainForm.IsSwmmEngine())
				{
					for (int i = 0; i < newLocations.Count; i++)
					{
						locations.Add(newLocations[i]);
					}
					if (locations.Count == 0)
					{
						return;
					}
				}
				settingsLoaded = true;
				ScheduleNextRun(false);
			}
			else
			{
				StopTimer();
			}
			mainForm.UpdateRealtimeStatus();
		}
		catch (Exception e)
		{
			AppHelpers.ShowErrorDialog(e, null);
		}
	}

	/// <summary>
	/// Stop and Start restart the countdown with the new interval. With runNow, the tick handler is
	/// called directly with a null EventArgs, so the check runs at once instead of after the first
	/// interval.
	/// </summary>
	public void ScheduleNextRun(bool runNow)
	{
		try
		{
			if (!settingsLoaded)
			{
				runTimer.Enabled = false;
				return;
			}
			if (mainForm.IsSwmmEngine())
			{
				// On the UseNexrad path with the engine check true, there is nothing to run
				// without locations, so the timer stays off.
				if (UseNexrad && locations.Count == 0)
				{
					runTimer.Enabled = false;
					return;
				}
				if (UseNexrad)
				{
					mainForm.Graph.SetRefreshTimerEnabled(true);
				}
			}
			runTimer.Stop();
			SetTimerInterval();
			runTimer.Start();
			if (runNow)
			{
				OnTimerTick(runTimer, null);
			}
		}
		catch (Exception e)
		{
			AppHelpers.ShowErrorDialog(e, null);
		}
	}

	/// <summary>
	/// Daily mode polls every 10 seconds, which is less than the 1.5-minute window IsDailyRunDue
	/// accepts. Database mode polls every 5 seconds. Otherwise the interval is in minutes, for
	/// example 30 gives 1,800,000 ms. Daily takes precedence over RunOnPeriod, in the same order
	/// RunScheduled checks them.
	/// </summary>
	private void SetTimerInterval()
	{
		if (RunDaily)
		{
			runTimer.Interval = 10000;
			return;
		}
		if (RunOnPeriod)
		{
			runTimer.Interval = 5000;
			return;
		}
		if (RunIntervalMinutes <= 0)
		{
			RunIntervalMinutes = 30;
		}
		runTimer.Interval = RunIntervalMinutes * 60000;
	}

	/// <summary>
	/// Returns the schedule, path and grid fields to their defaults and marks the settings as not
	/// loaded. Hotstart, SQL and restart fields are left as they are.
	/// </summary>
	private void ResetSettings()
	{
		settingsLoaded = false;
		runTimer.Enabled = false;
		StartAfterReboot = false;
		locations.Clear();
		RunIntervalMinutes = 30;
		RunPeriodHours = 2.0;
		IsRealtimeRun = false;
		UseNexrad = true;
		logFilePath = null;
		GridLayerName = null;
		GridLink = new TimeseriesLink();
		lastDataTime = default(DateTime);
		subcatchments = null;
		ConeOption = RadarDataManager.TCone.None;
		RunOnPeriod = true;
		RunDaily = false;
		PreScript = null;
		PostScript = null;
	}

	private DateTime TodayAtRunTime(DateTime day)
	{
		// Seconds are dropped, so the result is exactly on the minute.
		return new DateTime(day.Year, day.Month, day.Day, RunEveryDayAt.Hour, RunEveryDayAt.Minute, 0);
	}

	public void StopTimer()
	{
		runTimer.Enabled = false;
	}

	/// <summary>
	/// Both kinds use the red style; errors add a bold localized heading above the message. The
	/// popup hides after 5000 ms and is disposed by OnPopupClosed when it closes.
	/// </summary>
	private void ShowPopup(string message, bool isError)
	{
		Nevron.UI.WinForm.Controls.NPopupNotify nPopupNotify = new Nevron.UI.WinForm.Controls.NPopupNotify();
		nPopupNotify.PredefinedStyle = Nevron.UI.WinForm.Controls.PredefinedPopupStyle.Red;
		nPopupNotify.Font = new System.Drawing.Font("Arial", 8f);
		if (isError)
		{
			nPopupNotify.Caption.Content.Text = Localizer2.GetLocalizedString("6053");
			nPopupNotify.Content.Image = Resources.error;
			nPopupNotify.Content.Text = string.Format("<b>{1}</b><br/><br>{0}</br>", message, Localizer2.GetLocalizedString("6054"));
		}
		else
		{
			nPopupNotify.Caption.Content.Text = Localizer2.GetLocalizedString("6055");
			nPopupNotify.Content.Image = Resources.information;
			nPopupNotify.Content.Text = message;
		}
		nPopupNotify.Content.ImageSize = new Nevron.GraphicsCore.NSize(32, 32);
		nPopupNotify.Content.TextMargins = new Nevron.UI.NPadding(0, 4, 0, 0);
		nPopupNotify.AutoHide = true;
		nPopupNotify.VisibleSpan = 5000;
		nPopupNotify.Opacity = 255;
		nPopupNotify.Animation = Nevron.UI.WinForm.Controls.PopupAnimation.Slide;
		nPopupNotify.AnimationDirection = Nevron.UI.WinForm.Controls.PopupAnimationDirection.Left;
		nPopupNotify.VisibleOnMouseOver = true;
		nPopupNotify.FullOpacityOnMouseOver = true;
		nPopupNotify.AnimationInterval = 20;
		nPopupNotify.AnimationSteps = 20;
		nPopupNotify.Palette.Copy(Nevron.UI.WinForm.Controls.NUIManager.Palette);
		nPopupNotify.Closed += OnPopupClosed;
		nPopupNotify.Show();
	}

	private void OnPopupClosed(object sender, EventArgs e)
	{
		try
		{
			((Nevron.UI.WinForm.Controls.NPopupNotify)sender).Dispose();
		}
		catch (Exception ex)
		{
			Console.Write(ex.ToString());
		}
	}

	/// <summary>
	/// Runs the model from start for the given hours to save a hotstart file at the end time. It
	/// returns false only when no input file could be built, which makes PrepareHotstart give up.
	/// When it returns true, succeeded tells whether the run saved the file, and on success start
	/// is moved to the end time. messages is ref because it is flushed to the log and replaced with
	/// a new builder.
	/// </summary>
	private bool CreateHotstartFile(ref DateTime start, int hours, bool isInitial, ref StringBuilder messages, out bool succeeded)
	{
		succeeded = false;
		DateTime startTime = start;
		DateTime endTime = startTime.AddHours(hours);
		FileType fileType;
		if (UseNexrad)
		{
			fileType = BuildSensorFile(startTime, endTime, endTime);
		}
		else
		{
			if (!FindRainfallFunction(out var rainfall))
			{
				return false;
			}
			fileType = BuildGridFile(rainfall, startTime, endTime);
		}
		messages.AppendLine(string.Format(Localizer2.GetLocalizedString("6056"), startTime, endTime));
		WriteLog(messages.ToString());
		messages = new StringBuilder();
		if (fileType != null)
		{
			mainForm.Graph.ImportFileSeries(fileType, true);
			DisaggregationEngine.StormEvent stormEvent = new DisaggregationEngine.StormEvent
			{
				StartTime = startTime,
				EndTime = endTime
			};
			mainForm.GetProject().ApplyDateRange(stormEvent, 0.0);
			RemoveHotstartLines();
			if (!isInitial)
			{
				// Hotstart names are HotstartFolder + project name + "[yyyy.MM.dd HH.00].HSF". The
				// folder is joined by plain concatenation, so it has to end with a path separator.
				string hotstartPath = HotstartFolder + mainForm.gclass1_0.ProjectName + "[" + start.ToString("yyyy.MM.dd HH") + ".00].HSF";
				if (System.IO.File.Exists(hotstartPath))
				{
					mainForm.GetProject().IfaceFiles.Add("USE HOTSTART \"" + hotstartPath + "\"");
					messages.AppendLine(Localizer2.GetLocalizedString("6057") + "\r\n" + hotstartPath);
				}
				else
				{
					log.AppendLine(Localizer2.GetLocalizedString("6058") + hotstartPath);
				}
			}
			string savePath = HotstartFolder + mainForm.gclass1_0.ProjectName + "[" + endTime.ToString("yyyy.MM.dd HH") + ".00].HSF";
			mainForm.GetProject().IfaceFiles.Add("SAVE HOTSTART \"" + savePath + "\"");
			// The change flag is cleared after editing the interface file lines and before the
			// run.
			mainForm.GetProject().SetHasChanged(false);
			succeeded = mainForm.RunSimulation(true, true, true, null);
			// Success needs both the run result and the saved file on disk.
			if (succeeded && System.IO.File.Exists(savePath))
			{
				start = endTime;
				messages.AppendLine(Localizer2.GetLocalizedString("6059") + "\r\n" + savePath);
				messages.AppendLine(Localizer2.GetLocalizedString("744"));
				succeeded = true;
			}
			else
			{
				messages.AppendLine(Localizer2.GetLocalizedString("6060") + "\r\n" + savePath);
				messages.AppendLine(Localizer2.GetLocalizedString("745"));
				succeeded = false;
			}
			messages.AppendLine();
			return true;
		}
		// Reached only when no input file was built. Old hotstart lines are still removed and the
		// per-tick log is flushed under a timestamped heading.
		RemoveHotstartLines();
		ShowPopup(Localizer2.GetLocalizedString("6061"), true);
		string logText = log.ToString();
		if (!string.IsNullOrEmpty(logText))
		{
			logText = "\r\n" + Localizer2.GetLocalizedString("6062") + DateTime.Now.ToString() + " (createHotstartFile)\r\n" + logText;
			WriteLog(logText);
			log.Length = 0;
		}
		return false;
	}

	/// <summary>
	/// The timer is switched off for the whole tick so a long run cannot start another tick. In
	/// finally it is switched back on only if IsRealtimeRun is still true and no restart for resume
	/// happened. With 5-second polling, popups appear only on ticks more than a minute after the
	/// last one shown.
	/// </summary>
	private void OnTimerTick(object sender, EventArgs e)
	{
		try
		{
			IsTicking = true;
			runTimer.Enabled = false;
			log = new StringBuilder();
			DateTime now = DateTime.Now;
			bool minutePassed;
			if (minutePassed = (now - lastTickTime).TotalMinutes > 1.0)
			{
				lastTickTime = now;
			}
			if (mainForm.gclass1_0 != null && mainForm.GetActiveProject() != null)
			{
				logFilePath = mainForm.gclass1_0.BaseDirectory;
				if (!logFilePath.EndsWith("\\"))
				{
					logFilePath += "\\";
				}
				// One log file per project and month, named "Real-time run log for <project>(MMM
				// yyyy).log" in the project's base directory.
				logFilePath = logFilePath + "Real-time run log for " + mainForm.gclass1_0.ProjectName + "(" + DateTime.Now.ToString("MMM yyyy") + ").log";
				RunScheduled(minutePassed);
			}
			else
			{
				// Without an active project, real-time running is turned off, so the finally block
				// leaves the timer disabled.
				if (minutePassed)
				{
					ShowPopup(KeyStore.FirstKey, true);
				}
				IsRealtimeRun = false;
			}
		}
		catch (Exception ex)
		{
			log.AppendLine(AppHelpers.GetExceptionDetails(ex));
		}
		finally
		{
			// Everything collected during the tick is written once, under a localized heading with
			// the current time.
			if (log.Length > 0)
			{
				string logText = "\r\n" + Localizer2.GetLocalizedString("1223") + AppConstants.ColonSeparator() + DateTime.Now.ToString() + "\r\n" + log.ToString();
				WriteLog(logText);
				log.Length = 0;
			}
			// When the main form restarts for resume, the timer stays off and IsTicking stays
			// true.
			if (mainForm.TryRestartForResume())
			{
				runTimer.Enabled = false;
			}
			else
			{
				if (IsRealtimeRun)
				{
					runTimer.Enabled = true;
				}
				IsTicking = false;
			}
		}
	}

	/// <summary>
	/// Grid-path run. It prepares subcatchment weights, refreshes the overlapping cell series from
	/// the database, and runs only when the newest cell time is later than lastDataTime. The window
	/// ends at that time and starts RunPeriodHours earlier; for example latest 12:00 with a 2-hour
	/// period gives 10:00, before hotstart adjustment.
	/// </summary>
	private void RunGridRainfall(bool showMessages)
	{
		FileType fileType = null;
		DateTime now = DateTime.Now;
		string failedMessage = Localizer2.GetLocalizedString("6061");
		if (!PrepareGrid())
		{
			runTimer.Enabled = false;
			ShowPopup(failedMessage, true);
			return;
		}
		// The set is rebuilt on each run from the current subcatchment parts, so later steps only
		// touch cells that overlap a subcatchment.
		if (gridCellIds == null)
		{
			gridCellIds = new Dictionary<string, int>(StringComparer.InvariantCultureIgnoreCase);
		}
		else
		{
			gridCellIds.Clear();
		}
		for (int i = 0; i < subcatchments.Length; i++)
		{
			for (int j = 0; j < subcatchments[i].Parts.Count; j++)
			{
				string cellId = subcatchments[i].Parts[j].Name;
				if (!string.IsNullOrEmpty(cellId) && !gridCellIds.ContainsKey(cellId))
				{
					gridCellIds.Add(cellId, j);
				}
			}
		}
		if (!RefreshGridSeries(out var dateTime, out var functionType))
		{
			runTimer.Enabled = false;
			ShowPopup(failedMessage, true);
			return;
		}
		if (dateTime <= lastDataTime)
		{
			if (showMessages)
			{
				ShowPopup(Localizer2.GetLocalizedString("6063"), false);
			}
			return;
		}
		lastDataTime = dateTime;
		DateTime startTime = dateTime.AddHours(0.0 - RunPeriodHours);
		StringBuilder hotstartLog = new StringBuilder();
		// PrepareHotstart may move startTime onto a hotstart file time, and it adds the USE
		// HOTSTART line before the file is built.
		PrepareHotstart(false, now, dateTime, ref startTime, ref hotstartLog);
		if (hotstartLog.Length > 0)
		{
			WriteLog(hotstartLog.ToString());
		}
		fileType = BuildGridFile(functionType, startTime, dateTime);
		if (fileType != null)
		{
			mainForm.Graph.ImportFileSeries(fileType, true);
			DisaggregationEngine.StormEvent stormEvent = new DisaggregationEngine.StormEvent
			{
				StartTime = startTime,
				EndTime = dateTime
			};
			mainForm.GetProject().ApplyDateRange(stormEvent, 0.0);
			mainForm.RunSimulation(true, false, true, null);
		}
		else
		{
			ShowPopup(failedMessage, true);
		}
	}

	/// <summary>
	/// Extracts the start to end window from each overlapping cell series, then area-weights them
	/// into one series per subcatchment through BuildFileFromGrid. Grid extraction skips the
	/// end-gap check and per-series accumulation. Cells with too little data are listed in the log,
	/// eight per row. No cells with data, or an exception, gives null.
	/// </summary>
	private FileType BuildGridFile(FunctionType rainfall, DateTime start, DateTime end)
	{
		FileType fileType = null;
		StringBuilder incomplete = new StringBuilder();
		int incompleteCount = 0;
		try
		{
			if (start >= end)
			{
				return null;
			}
			List<TimeSeriesType> extractedSeries = new List<TimeSeriesType>();
			for (int i = 0; i < rainfall.Locations.Count; i++)
			{
				TimeSeriesType timeSeriesType = rainfall.Locations[i];
				if (!gridCellIds.ContainsKey(timeSeriesType.ID))
				{
					continue;
				}
				if (!timeSeriesType.IsLoaded)
				{
					timeSeriesType.EnsureLoaded();
				}
				TimeSeriesType extracted = new TimeSeriesType();
				if (TryExtractWindow(timeSeriesType, ref extracted, start, end, end, rainfall, true, out var status))
				{
					extractedSeries.Add(extracted);
				}
				if (status == 6081)
				{
					incomplete.Append("\t" + timeSeriesType.ID);
					incompleteCount++;
					if (incompleteCount % 8 == 0)
					{
						incomplete.AppendLine();
					}
				}
			}
			if (incompleteCount > 0)
			{
				string message = string.Format(Localizer2.GetLocalizedString("6081"), string.Empty, start, end) + "\r\n" + incomplete.ToString();
				WriteLog(message);
			}
			if (extractedSeries.Count == 0)
			{
				log.AppendLine(string.Format(Localizer2.GetLocalizedString("6064"), start, end));
				return null;
			}
			FunctionType combined = new FunctionType();
			combined.Category = rainfall.Category;
			combined.Type = rainfall.Type;
			combined.DataUnits = rainfall.DataUnits;
			foreach (TimeSeriesType item in extractedSeries)
			{
				combined.AddLocation(item);
			}
			fileType = BuildFileFromGrid(combined, subcatchments, start, end);
		}
		catch (Exception ex)
		{
			log.AppendLine(Localizer2.GetLocalizedString("6065") + "\r\n" + ex.Message);
		}
		return fileType;
	}

	/// <summary>
	/// Reports every grid cell or subcatchment that cannot supply rainfall. Cells named by
	/// subcatchment parts must exist in the function and have time and value arrays. Dictionary.Add
	/// throws if two locations share an ID regardless of case.
	/// </summary>
	internal static void ValidateLocations(FunctionType function, AreaBasedShape[] shapes, System.Text.StringBuilder messages, bool checkModel)
	{
		Dictionary<string, int> locationIndexes = new Dictionary<string, int>(StringComparer.InvariantCultureIgnoreCase);
		Dictionary<string, int> cellIds = new Dictionary<string, int>(StringComparer.InvariantCultureIgnoreCase);
		FormMain form = AppContext.MainForm;
		for (int i = 0; i < function.Locations.Count; i++)
		{
			locationIndexes.Add(function.Locations[i].ID, i);
		}
		for (int j = 0; j < shapes.Length; j++)
		{
			for (int k = 0; k < shapes[j].Parts.Count; k++)
			{
				string cellId = shapes[j].Parts[k].Name;
				if (!string.IsNullOrEmpty(cellId) && !cellIds.ContainsKey(cellId))
				{
					cellIds.Add(cellId, k);
				}
			}
		}
		string progressText = string.Format(Localizer2.GetLocalizedString("6385"), function.Type);
		int processed = 0;
		foreach (string key in cellIds.Keys)
		{
			if (!locationIndexes.ContainsKey(key))
			{
				messages.AppendLine(string.Format(Localizer2.GetLocalizedString("3396"), key));
				continue;
			}
			locationIndexes.TryGetValue(key, out var value);
			TimeSeriesType timeSeriesType = function.Locations[value];
			if (!timeSeriesType.IsLoaded && function.TSFile != null)
			{
				timeSeriesType.EnsureLoaded();
			}
			if (timeSeriesType.Time == null)
			{
				messages.AppendLine(string.Format(Localizer2.GetLocalizedString("6066"), function.Type, key));
				continue;
			}
			if (timeSeriesType.Value == null)
			{
				messages.AppendLine(string.Format(Localizer2.GetLocalizedString("6067"), function.Type, key));
				continue;
			}
			processed++;
			form.SetProgressBar(progressText, cellIds.Count);
			form.SetRange(processed, 1);
		}
		form.CloseBar();
		// Coverage sums the Share of each part that has data, rounded to two decimals. Shares 0.6
		// and 0.35 give 0.95 and are reported. 0.996 rounds to 1.00 and passes.
		for (int l = 0; l < shapes.Length; l++)
		{
			double coverage = 0.0;
			for (int m = 0; m < shapes[l].Parts.Count; m++)
			{
				string cellId = shapes[l].Parts[m].Name;
				if (string.IsNullOrEmpty(cellId))
				{
					messages.AppendLine(string.Format(Localizer2.GetLocalizedString("6068"), shapes[l].Name, m));
				}
				else if (locationIndexes.ContainsKey(cellId))
				{
					locationIndexes.TryGetValue(cellId, out var value2);
					TimeSeriesType timeSeriesType2 = function.Locations[value2];
					if (timeSeriesType2.Time != null && timeSeriesType2.Value != null)
					{
						coverage += shapes[l].Parts[m].Share;
					}
				}
				else
				{
					messages.AppendLine(string.Format(Localizer2.GetLocalizedString("3396"), cellId));
				}
			}
			coverage = Math.Round(coverage, 2);
			if (coverage < 1.0)
			{
				messages.AppendLine($"Subcatchment {shapes[l].Name} is not entirely covered by radar cells with assigned time series data.");
			}
		}
		// With checkModel, each subcatchment must also exist, match its name in Data[5], and have
		// a raingage and a timeseries of the same name. Only the first failing check is reported
		// for each.
		if (!checkModel)
		{
			return;
		}
		for (int n = 0; n < shapes.Length; n++)
		{
			string name = shapes[n].Name;
			TSubcatch tSubcatch = form.GetProject().LookupSubcatch(name);
			if (tSubcatch == null)
			{
				messages.AppendLine(string.Format(Localizer2.GetLocalizedString("6069"), name));
			}
			else if (!AppHelpers.EqualsIgnoreCaseTrimmed(tSubcatch.Data[5], name))
			{
				messages.AppendLine(string.Format(Localizer2.GetLocalizedString("6070"), name));
			}
			else if (form.GetProject().LookupRaingage(name) == null)
			{
				messages.AppendLine(string.Format(Localizer2.GetLocalizedString("6071"), name));
			}
			else if (form.GetProject().FindTimeseries(name) == null)
			{
				messages.AppendLine(string.Format(Localizer2.GetLocalizedString("6072"), name));
			}
		}
	}

	/// <summary>
	/// Builds a new in-memory file with one series per subcatchment, named after the subcatchment.
	/// Each time step is the share-weighted sum of the overlapping cells. For example cells of 2.0
	/// at share 0.25 and 4.0 at share 0.75 give 0.5 + 3.0 = 3.5.
	/// </summary>
	internal static FileType BuildFileFromGrid(FunctionType function, AreaBasedShape[] shapes, DateTime start, DateTime end)
	{
		FunctionType target = null;
		FileType fileType = null;
		fileType = FileType.FromPath(null);
		target = fileType.GetOrAddFunction(function.Category, function.Type, function.DataUnits);
		Dictionary<string, int> locationIndexes = new Dictionary<string, int>(StringComparer.InvariantCultureIgnoreCase);
		List<TimeSeriesType> accumulatedSeries = new List<TimeSeriesType>();
		for (int i = 0; i < function.Locations.Count; i++)
		{
			locationIndexes.Add(function.Locations[i].ID, i);
		}
		FormMain instance = AppContext.MainForm;
		// The progress step is the shape count over 100, so 250 shapes give 2 and the bar moves on
		// every third shape; below 100 shapes it moves on every shape.
		int progressStep = shapes.Length;
		instance.SetProgressBar(Localizer2.GetLocalizedString("4326"), progressStep);
		progressStep /= 100;
		int counter = 0;
		List<DateTime> times = new List<DateTime>();
		List<float> values = new List<float>();
		for (int j = 0; j < shapes.Length; j++)
		{
			TimeSeriesType timeSeriesType = target.GetOrAddLocation(shapes[j].Name);
			values.Clear();
			accumulatedSeries.Clear();
			for (int k = 0; k < shapes[j].Parts.Count; k++)
			{
				if (locationIndexes.ContainsKey(shapes[j].Parts[k].Name))
				{
					locationIndexes.TryGetValue(shapes[j].Parts[k].Name, out var value);
					TimeSeriesType item = function.Locations[value];
					accumulatedSeries.Add(item);
				}
			}
			// A subcatchment with no matching cells gets no data, but its location was already
			// created above.
			if (accumulatedSeries.Count == 0)
			{
				continue;
			}
			// The timeline follows the raingage's own interval when a raingage named like the
			// subcatchment exists. Otherwise it uses every time step found in the cell series.
			if (!TryBuildRaingageTimes(start, end, timeSeriesType.ID, out var timeline))
			{
				times = GridHelper.GetAllTimeSteps(accumulatedSeries);
				timeline = new TimeSeriesType();
				timeline.Time = times.ToArray();
			}
			else
			{
				times.Clear();
				times.AddRange(timeline.Time);
			}
			for (int l = 0; l < accumulatedSeries.Count; l++)
			{
				// Each cell series is accumulated against the timeline before summing. The sum
				// below reads Value[m] by timeline index, so each cell's values must line up with
				// times after this call.
				GigaChart.AccumulateRainfallSeries(accumulatedSeries[l], 0, timeline, target, true);
			}
			for (int m = 0; m < times.Count; m++)
			{
				double sum = 0.0;
				for (int n = 0; n < shapes[j].Parts.Count; n++)
				{
					if (locationIndexes.ContainsKey(shapes[j].Parts[n].Name))
					{
						locationIndexes.TryGetValue(shapes[j].Parts[n].Name, out var value2);
						TimeSeriesType cellSeries = function.Locations[value2];
						sum += cellSeries.Value[m] * shapes[j].Parts[n].Share;
					}
				}
				// Rounded to six decimals before being stored as float.
				sum = Math.Round(sum, 6);
				values.Add((float)sum);
			}
			timeSeriesType.SetData(times, values, true);
			counter++;
			if (counter > progressStep)
			{
				instance.SetRange(j, 1);
				counter = 0;
			}
		}
		instance.CloseBar();
		return fileType;
	}

	/// <summary>
	/// Lists times from start to end, end included, at the raingage's interval; for example 10:00
	/// to 12:00 every 15 minutes gives 9 times. It fails when the window is empty, the raingage is
	/// missing or the interval is not positive.
	/// </summary>
	private static bool TryBuildRaingageTimes(DateTime start, DateTime end, string raingageId, out TimeSeriesType timeline)
	{
		timeline = new TimeSeriesType();
		if (start >= end)
		{
			return false;
		}
		TRaingage tRaingage = AppContext.MainForm.GetProject().LookupRaingage(raingageId);
		if (tRaingage == null)
		{
			return false;
		}
		int intervalMinutes = FormRaingage.GetIntervalMinutes(tRaingage);
		if (intervalMinutes <= 0)
		{
			return false;
		}
		List<DateTime> times = new List<DateTime>();
		for (DateTime dateTime = start; dateTime <= end; dateTime = dateTime.AddMinutes(intervalMinutes))
		{
			times.Add(dateTime);
		}
		timeline.Time = times.ToArray();
		return true;
	}

	/// <summary>
	/// Looks for a loaded file of format const_5 whose path equals GridLink.FilePath exactly,
	/// comparing case. Otherwise it loads the file through GridLink and registers it. It picks the
	/// first function marked IsRainfall and succeeds only if that function has at least one
	/// location.
	/// </summary>
	internal bool FindRainfallFunction(out FunctionType rainfall)
	{
		rainfall = null;
		FileType fileType = null;
		string filePath = GridLink.FilePath;
		int i;
		for (i = 0; i < mainForm.GetContext().list_0.Count; i++)
		{
			fileType = mainForm.GetContext().list_0[i];
			if (fileType.Format == FileFormat.const_5 && fileType.FilePath == filePath)
			{
				break;
			}
		}
		if (i >= mainForm.GetContext().list_0.Count)
		{
			fileType = FileType.FromPath(GridLink.FilePath);
			if (GridLink.LoadTimeseries(fileType))
			{
				mainForm.GetContext().ReplaceFile(fileType);
			}
			else
			{
				log.AppendLine("Grid cell time series database not found: " + filePath);
				return false;
			}
		}
		rainfall = null;
		if (fileType.Fns != null)
		{
			for (i = 0; i < fileType.Fns.Count; i++)
			{
				rainfall = fileType.Fns[i];
				if (rainfall.IsRainfall)
				{
					break;
				}
			}
			if (i >= fileType.Fns.Count)
			{
				rainfall = null;
			}
		}
		if (rainfall != null && rainfall.Locations != null && rainfall.Locations.Count != 0)
		{
			return true;
		}
		log.AppendLine("Rainfall time series function not found." + filePath);
		return false;
	}

	/// <summary>
	/// Reads every cell in gridCellIds over one shared SQL connection, which is closed in finally.
	/// Series that already hold data go through LoadPreviousValues; others go through
	/// ReadSeriesValues. latest becomes the newest last time stamp across cells and starts at
	/// 1900-01-01. Per-cell failures are only logged; false comes only from a missing function or
	/// connection.
	/// </summary>
	private bool RefreshGridSeries(out DateTime latest, out FunctionType rainfall)
	{
		latest = new DateTime(1900, 1, 1);
		if (!FindRainfallFunction(out rainfall))
		{
			return false;
		}
		_ = rainfall.IsRainfall;
		rainfall.TSFile.TSL.ShowMsg = false;
		SqlConnection sqlConnection = null;
		try
		{
			sqlConnection = rainfall.TSFile.TSL.OpenConnection();
			if (sqlConnection == null)
			{
				return false;
			}
			string progressText = string.Format(Localizer2.GetLocalizedString("6385"), rainfall.Type);
			mainForm.SetProgressBar(progressText, rainfall.Locations.Count);
			int progressStep = rainfall.Locations.Count / 100;
			int counter = 0;
			for (int i = 0; i < rainfall.Locations.Count; i++)
			{
				TimeSeriesType timeSeriesType = rainfall.Locations[i];
				rainfall.TSFile.TSL.ErrorMsg = null;
				if (!gridCellIds.ContainsKey(timeSeriesType.ID))
				{
					continue;
				}
				if (timeSeriesType.IsLoaded && timeSeriesType.Time != null && timeSeriesType.Time.Length != 0)
				{
					if (!rainfall.TSFile.TSL.LoadPreviousValues(timeSeriesType, sqlConnection))
					{
						log.AppendLine(rainfall.TSFile.TSL.ErrorMsg);
					}
				}
				else if (!rainfall.TSFile.TSL.ReadSeriesValues(timeSeriesType, sqlConnection))
				{
					log.AppendLine(rainfall.TSFile.TSL.ErrorMsg);
				}
				if (timeSeriesType.Time != null && timeSeriesType.Time.Length != 0)
				{
					if (timeSeriesType.Time[timeSeriesType.Time.Length - 1] > latest)
					{
						latest = timeSeriesType.Time[timeSeriesType.Time.Length - 1];
					}
					counter++;
					if (counter > progressStep)
					{
						counter = 0;
						mainForm.SetRange(i, 1);
					}
				}
				else
				{
					log.AppendLine(string.Format("Rainfall time series data not found for {0}.", timeSeriesType.ID));
				}
			}
			mainForm.CloseBar();
		}
		finally
		{
			if (sqlConnection != null)
			{
				sqlConnection.Close();
			}
		}
		return true;
	}

	/// <summary>
	/// Decides whether this tick runs. Daily mode needs the scheduled time, and database mode needs
	/// newer readings. Interval mode only checks files for changes and always runs. The scenario
	/// refresh timer is paused during the run and re-enabled in finally. The pre script runs before
	/// the engine-specific run, and the post script after it.
	/// </summary>
	private void RunScheduled(bool showMessages)
	{
		if (RunDaily)
		{
			if (!IsDailyRunDue(showMessages))
			{
				return;
			}
		}
		else if (RunOnPeriod)
		{
			if (!CheckDatabaseUpdated(showMessages))
			{
				return;
			}
		}
		else
		{
			mainForm.Graph.CheckFilesForChanges(true);
		}
		bool scenariosShown = false;
		try
		{
			if (scenariosShown = mainForm.Graph.IsShowScenariosChecked())
			{
				mainForm.Graph.SetRefreshTimerEnabled(false);
			}
			StringBuilder header = BuildRunHeader();
			WriteLog(header.ToString());
			RunScript(PreScript);
			if (mainForm.IsEpanetEngine())
			{
				RunEpanet();
			}
			else if (UseNexrad)
			{
				RunNexrad(showMessages);
			}
			else
			{
				RunGridRainfall(showMessages);
			}
			RunScript(PostScript, false);
		}
		finally
		{
			if (scenariosShown)
			{
				mainForm.Graph.SetRefreshTimerEnabled(true);
			}
		}
	}

	/// <summary>
	/// A run is due when more than 12 hours have passed since the last daily run, and either a
	/// whole day was missed or now is within 1.5 minutes after today's run time. With runs at
	/// 06:00, a 06:00:05 tick runs and sets lastDailyRun to 06:00. The 12-hour guard then blocks
	/// the later ticks in the same window.
	/// </summary>
	private bool IsDailyRunDue(bool showMessages)
	{
		DateTime now = DateTime.Now;
		TimeSpan timeSpan = now - lastDailyRun;
		DateTime runTime = TodayAtRunTime(now);
		if (timeSpan.TotalHours > 12.0 && (timeSpan.TotalHours > 24.0 || (now >= runTime && now < runTime.AddMinutes(1.5))))
		{
			lastDailyRun = runTime;
			return true;
		}
		if (showMessages)
		{
			string nextRunMessage = GetNextRunMessage(now);
			if (nextRunMessage != null)
			{
				ShowPopup(nextRunMessage + AppConstants.SentenceEnd(), false);
				mainForm.SetRealtimeStatus(nextRunMessage);
			}
		}
		return false;
	}

	/// <summary>
	/// Only daily mode gives a message. For example at 04:10 with a 06:00 run, 110 minutes is at
	/// least 100, so the hours text shows 1.8. A run 30 minutes away shows 30 minutes. A gap of
	/// over 24 hours since the last daily run shows 1 minute.
	/// </summary>
	internal string GetNextRunMessage(DateTime now)
	{
		if (RunDaily)
		{
			DateTime dateTime = TodayAtRunTime(now);
			if (dateTime < now)
			{
				dateTime = dateTime.AddDays(1.0);
			}
			TimeSpan timeSpan = dateTime - now;
			double minutes = Math.Max(1.0, Math.Round(timeSpan.TotalMinutes));
			if ((now - lastDailyRun).TotalHours > 24.0)
			{
				minutes = 1.0;
			}
			if (timeSpan.TotalHours > 0.0)
			{
				if (minutes >= 100.0)
				{
					return string.Format(Localizer2.GetLocalizedString("9610"), Math.Round(timeSpan.TotalHours, 1));
				}
				return string.Format(Localizer2.GetLocalizedString("9611"), minutes);
			}
		}
		return null;
	}

	internal int GetRunDuration()
	{
		// A scaled base of 100, doubled in daily mode.
		int duration = AppHelpers.ScaleHorizontal(100);
		if (RunDaily)
		{
			duration *= 2;
		}
		return duration;
	}

	/// <summary>
	/// The script is passed to ScriptExec together with an output builder. Any output, including
	/// normal printed text or an exception message, is written to the log and announced with a
	/// popup.
	/// </summary>
	private void RunScript(string script, bool isPreScript = true)
	{
		if (string.IsNullOrEmpty(script))
		{
			return;
		}
		string format;
		if (isPreScript)
		{
			format = Localizer2.GetLocalizedString("9705") + AppConstants.ColonSeparator();
		}
		else
		{
			format = "\r\n" + Localizer2.GetLocalizedString("9706") + AppConstants.ColonSeparator();
		}
		WriteLog(string.Format(format, script));
		StringBuilder output = new StringBuilder();
		try
		{
			new PCSWMM.Scripts.ScriptExec(new PCSWMM.Scripts.PCSWMMpy(), output).Run(script, null, false);
		}
		catch (Exception ex)
		{
			output.AppendLine(ex.Message);
		}
		if (output.Length > 0)
		{
			format = Localizer2.GetLocalizedString("9707");
			WriteLog(format + " - " + script + AppConstants.ColonSeparator() + "\r\n" + output.ToString());
			format = format + AppConstants.SentenceEnd() + "<br/>" + Localizer2.GetLocalizedString("9708");
			ShowPopup(format, false);
		}
	}

	private void RunEpanet()
	{
		mainForm.RunSimulation(true, false, true, null);
	}

	/// <summary>
	/// Sensor-path run. The window ends at the newest sensor time and starts RunPeriodHours
	/// earlier. When a forecast date exists, it replaces the end as the cutoff for the data-gap
	/// check. The chosen dates and times are written into Options.Data slots 3 to 8 before the
	/// simulation runs.
	/// </summary>
	private void RunNexrad(bool showMessages)
	{
		mainForm.Graph.ReloadTimeseriesLinks(log);
		StringBuilder errors = new StringBuilder();
		if (!TryGetLastDates(out var dateTime, out var dateTime2, out var hasForecast, errors))
		{
			WriteLog(errors.ToString() + "\r\n" + log.ToString());
			if (showMessages)
			{
				ShowPopup(Localizer2.GetLocalizedString("6075"), true);
			}
			return;
		}
		// A year below 1888 means ForecastDate stayed at its default value, so it is treated as no
		// forecast.
		if (dateTime2.Year < 1888)
		{
			hasForecast = false;
		}
		DateTime startTime = dateTime.AddHours(0.0 - RunPeriodHours);
		PrepareHotstart(hasForecast, dateTime2, dateTime, ref startTime, ref errors);
		if (errors.Length > 0)
		{
			WriteLog(errors.ToString());
		}
		DateTime cutoff = ((!hasForecast) ? dateTime : dateTime2);
		FileType fileType = BuildSensorFile(startTime, dateTime, cutoff);
		if (fileType != null)
		{
			mainForm.Graph.ImportFileSeries(fileType, true);
			mainForm.GetProject().Options.Data[3] = startTime.ToString("MM/dd/yyyy");
			mainForm.GetProject().Options.Data[4] = startTime.ToString("HH:mm:ss");
			mainForm.GetProject().Options.Data[5] = startTime.ToString("MM/dd/yyyy");
			mainForm.GetProject().Options.Data[6] = startTime.ToString("HH:mm:ss");
			mainForm.GetProject().Options.Data[7] = dateTime.ToString("MM/dd/yyyy");
			mainForm.GetProject().Options.Data[8] = dateTime.ToString("HH:mm:ss");
			mainForm.GetProject().SetHasChanged(false);
			mainForm.RunSimulation(true, false, true, null);
		}
		else
		{
			ShowPopup(Localizer2.GetLocalizedString("6061"), true);
		}
	}

	/// <summary>
	/// With SQL, it asks for the latest sensor times and logs errors at most once every 5 minutes;
	/// the first error only starts the clock. With Access, the file's write time is compared first
	/// so an unchanged file is never opened. A run is due when readings exist and the latest is
	/// after LastFileTime; for example 10:00 then 10:05 returns true and stores 10:05.
	/// </summary>
	private bool CheckDatabaseUpdated(bool showMessages)
	{
		List<double> list;
		DateTime latest;
		DateTime dateTime;
		if (UseSql)
		{
			AccessTableExporter exporter = new AccessTableExporter(mainForm, false);
			list = exporter.GetLatestSensorTimes(out latest);
			dateTime = DateTime.Now;
			if (!string.IsNullOrEmpty(exporter.lastError))
			{
				if (lastSqlMessageTime.Year < 999)
				{
					lastSqlMessageTime = dateTime;
				}
				else if ((dateTime - lastSqlMessageTime).TotalMinutes > 5.0)
				{
					WriteLog("\r\n" + string.Format(Localizer2.GetLocalizedString("6074"), dateTime) + "\r\n\r\n" + exporter.lastError);
					lastSqlMessageTime = dateTime;
				}
			}
			else
			{
				lastSqlMessageTime = dateTime;
			}
		}
		else
		{
			System.IO.FileInfo fileInfo = new System.IO.FileInfo(RealtimeDatabase);
			if (fileInfo.LastWriteTime <= lastDataTime)
			{
				if (showMessages)
				{
					ShowPopup(Localizer2.GetLocalizedString("6073"), false);
				}
				return false;
			}
			lastDataTime = fileInfo.LastWriteTime;
			list = AccessDatabase.GetLatestReadingTimes(RealtimeDatabase, out latest);
		}
		if (list != null && !(latest <= LastFileTime))
		{
			// The report manager's modified time is filled from the previous reading time only
			// when it has never been set.
			if (LastFileTime.Year > 1900 && mainForm.GetReportManager().modifiedTime.Year < 1900)
			{
				mainForm.GetReportManager().modifiedTime = LastFileTime;
			}
			mainForm.Graph.CheckFilesForChanges(true);
			LastFileTime = latest;
			mainForm.GetReportManager().savedTime = latest;
			return true;
		}
		if (showMessages)
		{
			ShowPopup(Localizer2.GetLocalizedString("6073"), false);
		}
		return false;
	}

	private StringBuilder BuildRunHeader()
	{
		StringBuilder header = new StringBuilder();
		header.AppendLine();
		header.AppendLine("-------------------------------------------------------------------------------------------------------------------------------------------------------------");
		header.AppendLine($"PCSWMM last run time: {mainForm.LastCheckTime}.");
		header.AppendLine(string.Format(Localizer2.GetLocalizedString("6076"), mainForm.gclass1_0.ProjectName, DateTime.Now.ToString()));
		if (RunDaily)
		{
			string dailyLine = Localizer2.GetLocalizedString("9709");
			dailyLine = "\t" + dailyLine + AppConstants.ColonSeparator() + "\t" + Localizer2.GetLocalizedString("9704") + AppConstants.WordSpacing() + FormatTimeOfDay(RunEveryDayAt);
			header.AppendLine(dailyLine);
		}
		else if (!RunOnPeriod || !UseNexrad)
		{
			header.AppendLine(string.Format(Localizer2.GetLocalizedString("6077"), RunIntervalMinutes));
		}
		return header;
	}

	/// <summary>
	/// Picks the hotstart file the run starts from. It uses the newest stored file at or before the
	/// start, or the initial file, or creates one by simulating the previous 24 hours. If that file
	/// is at least 1 + RunPeriodHours hours before the end, it is advanced. Hotstart 00:00, end
	/// 12:00 and a 2-hour period give 10 hours, so the 10:00 file is used or simulated. The project
	/// then gets one USE HOTSTART line.
	/// </summary>
	private void PrepareHotstart(bool useForecast, DateTime forecastDate, DateTime endTime, ref DateTime startTime, ref StringBuilder messages)
	{
		DateTime originalStart = startTime;
		bool hotstartFound = false;
		DateTime hotstartTime = DateTime.Now;
		if (UseHotstart)
		{
			DateTime dateTime = startTime;
			// With a forecast earlier than the start, the search is bounded by the forecast date
			// instead.
			if (useForecast && dateTime > forecastDate)
			{
				dateTime = forecastDate;
			}
			FindLatestHotstart(dateTime, out hotstartTime, out hotstartFound);
			if (hotstartFound)
			{
				TimeSpan timeSpan = (useForecast ? (forecastDate - hotstartTime) : (endTime - hotstartTime));
				if (timeSpan.TotalHours < 0.0)
				{
					hotstartFound = false;
				}
			}
			// The initial file is used only when the start is at least one hour after
			// HotstartTime. It is copied under the HotstartTime stamp so later runs find it like
			// any saved file.
			if (!hotstartFound && !string.IsNullOrEmpty(InitialHotstartFile) && System.IO.File.Exists(InitialHotstartFile))
			{
				TimeSpan timeSpan = startTime - HotstartTime;
				if (timeSpan.TotalHours >= 1.0)
				{
					hotstartFound = true;
					string initialCopyPath = HotstartFolder + mainForm.gclass1_0.ProjectName + "[" + HotstartTime.ToString("yyyy.MM.dd HH") + ".00].HSF";
					try
					{
						System.IO.File.Copy(InitialHotstartFile, initialCopyPath, overwrite: true);
						dateTime = HotstartTime;
						hotstartTime = new DateTime(dateTime.Year, dateTime.Month, dateTime.Day, dateTime.Hour, 0, 0);
					}
					catch
					{
						hotstartFound = false;
					}
				}
			}
			if (!hotstartFound)
			{
				// The start is truncated to the hour and moved back a day; for example 10:40
				// becomes 10:00 the day before. CreateHotstartFile then runs 24 hours and saves a
				// file at today's 10:00.
				dateTime = new DateTime(dateTime.Year, dateTime.Month, dateTime.Day, dateTime.Hour, 0, 0);
				dateTime = dateTime.AddHours(-24.0);
				// A false return means no input could be built. This returns before the run-length
				// message is logged and before the project's hotstart lines are changed.
				if (!CreateHotstartFile(ref dateTime, 24, true, ref messages, out var created))
				{
					return;
				}
				if (created)
				{
					hotstartFound = true;
					hotstartTime = dateTime;
				}
			}
		}
		if (UseHotstart & hotstartFound)
		{
			TimeSpan timeSpan = endTime - hotstartTime;
			if (timeSpan.TotalHours >= 1.0 + RunPeriodHours)
			{
				// Whole hours are kept by the int cast, so a 12.5-hour span with a 2-hour period
				// gives 10 hours.
				int hours = (int)(timeSpan.TotalHours - RunPeriodHours);
				DateTime dateTime = hotstartTime.AddHours(hours);
				string laterHotstartPath = HotstartFolder + mainForm.gclass1_0.ProjectName + "[" + dateTime.ToString("yyyy.MM.dd HH") + ".00].HSF";
				if (System.IO.File.Exists(laterHotstartPath))
				{
					startTime = dateTime;
					hotstartTime = dateTime;
				}
				else
				{
					dateTime = hotstartTime;
					if (!CreateHotstartFile(ref dateTime, hours, false, ref messages, out var advanced))
					{
						return;
					}
					if (advanced)
					{
						hotstartTime = dateTime;
						startTime = hotstartTime;
					}
				}
			}
		}
		TimeSpan runSpan = endTime - startTime;
		messages.AppendLine(string.Format(Localizer2.GetLocalizedString("6078"), Math.Round(runSpan.TotalHours, 2), startTime, endTime));
		messages.AppendLine();
		// Hotstart names carry only HH.00, so only on-the-hour times can name a file.
		if (hotstartFound && hotstartTime != startTime && hotstartTime.Minute == 0)
		{
			string startHotstartPath = HotstartFolder + mainForm.gclass1_0.ProjectName + "[" + hotstartTime.ToString("yyyy.MM.dd HH") + ".00].HSF";
			if (System.IO.File.Exists(startHotstartPath))
			{
				startTime = hotstartTime;
			}
		}
		if (!UseHotstart)
		{
			return;
		}
		// Any earlier USE or SAVE HOTSTART line is removed before the current one is added, so the
		// project holds only one.
		RemoveHotstartLines();
		if (!hotstartFound)
		{
			return;
		}
		string hotstartPath = HotstartFolder + mainForm.gclass1_0.ProjectName + "[" + hotstartTime.ToString("yyyy.MM.dd HH") + ".00].HSF";
		if (System.IO.File.Exists(hotstartPath))
		{
			mainForm.GetProject().IfaceFiles.Add("USE HOTSTART \"" + hotstartPath + "\"");
			messages.AppendLine(Localizer2.GetLocalizedString("6057") + "\r\n" + hotstartPath);
			if (originalStart != startTime)
			{
				messages.AppendLine(string.Format(Localizer2.GetLocalizedString("6079"), originalStart, hotstartTime));
			}
		}
		else
		{
			log.AppendLine(Localizer2.GetLocalizedString("6058") + hotstartPath);
		}
	}

	/// <summary>
	/// Resolves each saved location to its loaded series, the same way ParseLocations does, and
	/// extracts the start to end window. Windows are grouped into functions keyed by type plus
	/// units, such as "Flow (cfs)". Category and sensor name come from the first series in each
	/// group. The result is a new in-memory file, or null when the window is empty, nothing was
	/// extracted, or an exception occurred.
	/// </summary>
	private FileType BuildSensorFile(DateTime start, DateTime end, DateTime forecastDate)
	{
		Dictionary<string, FunctionType> dictionary = new Dictionary<string, FunctionType>(StringComparer.InvariantCultureIgnoreCase);
		FileType fileType = null;
		StringBuilder incomplete = new StringBuilder();
		int incompleteCount = 0;
		try
		{
			if (start >= end)
			{
				return null;
			}
			for (int i = 0; i < locations.Count; i++)
			{
				string locationId = locations[i].Id;
				string category = locations[i].Name;
				string type = locations[i].Description;
				string units = locations[i].Path;
				string station = locations[i].DisplayText;
				int j;
				for (j = 0; j < mainForm.GetContext().list_0.Count; j++)
				{
					if (AppHelpers.EqualsIgnoreCaseTrimmed(locationId, mainForm.GetContext().list_0[j].FilePath))
					{
						break;
					}
				}
				if (j >= mainForm.GetContext().list_0.Count)
				{
					log.AppendLine(string.Format(Localizer2.GetLocalizedString("3396"), locationId));
					continue;
				}
				int k;
				for (k = 0; k < mainForm.GetContext().list_0[j].Fns.Count; k++)
				{
					FunctionType functionType = mainForm.GetContext().list_0[j].Fns[k];
					if (functionType.TypeIs(type) && functionType.UnitsAre(units) && functionType.CategoryIs(category))
					{
						break;
					}
				}
				if (k >= mainForm.GetContext().list_0[j].Fns.Count)
				{
					log.AppendLine(string.Format(Localizer2.GetLocalizedString("1906"), type, locationId));
					continue;
				}
				FunctionType function = mainForm.GetContext().list_0[j].Fns[k];
				int l;
				for (l = 0; l < function.Locations.Count; l++)
				{
					TimeSeriesType timeSeriesType = function.Locations[l];
					if (AppHelpers.EqualsIgnoreCaseTrimmed(timeSeriesType.ID, station))
					{
						break;
					}
				}
				if (l >= function.Locations.Count)
				{
					log.AppendLine(string.Format(Localizer2.GetLocalizedString("5255"), station, locationId, type));
					continue;
				}
				fileType = mainForm.GetContext().list_0[j];
				TimeSeriesType series = function.Locations[l];
				if (!series.IsLoaded)
				{
					series.EnsureLoaded();
				}
				TimeSeriesType extracted = new TimeSeriesType();
				if (TryExtractWindow(series, ref extracted, start, end, forecastDate, function, false, out var status))
				{
					string key = function.Type;
					string dataUnits = function.DataUnits;
					if (!string.IsNullOrEmpty(dataUnits))
					{
						key = key + " (" + dataUnits + ")";
					}
					FunctionType value;
					if (dictionary.ContainsKey(key))
					{
						dictionary.TryGetValue(key, out value);
						dictionary.Remove(key);
					}
					else
					{
						value = new FunctionType();
						value.Category = function.Category;
						value.DataUnits = function.DataUnits;
						value.Type = function.Type;
						value.SensorName = function.SensorName;
					}
					value.AddLocation(extracted);
					dictionary.Add(key, value);
				}
				if (status == 6081)
				{
					incomplete.Append("\t" + series.ID);
					incompleteCount++;
					if (incompleteCount % 8 == 0)
					{
						incomplete.AppendLine();
					}
				}
			}
			if (incompleteCount > 0)
			{
				// The count is placed in the localized text. If the text is longer than 8
				// characters, its last character is replaced by the colon separator before the
				// list of incomplete IDs.
				string message = $"({incompleteCount})";
				message = string.Format(Localizer2.GetLocalizedString("6081"), message, start, end);
				if (message.Length > 8)
				{
					message = message.Substring(0, message.Length - 1) + AppConstants.ColonSeparator();
				}
				message = message + "\r\n" + incomplete.ToString();
				WriteLog(message);
			}
			if (dictionary.Count == 0)
			{
				log.AppendLine(string.Format(Localizer2.GetLocalizedString("6064"), start, end));
				return null;
			}
			fileType = FileType.FromPath(null);
			foreach (FunctionType value2 in dictionary.Values)
			{
				fileType.AddFunction(value2);
			}
		}
		catch (Exception ex)
		{
			log.AppendLine(Localizer2.GetLocalizedString("6065") + "\r\n" + ex.Message);
		}
		return fileType;
	}

	/// <summary>
	/// Copies the part of a series covering start to end into target. minStep is the smallest
	/// sample spacing seen so far. The sample just before start is kept unless the gap to the first
	/// in-window sample exceeds three steps. With 5-minute data and start 10:02, the 10:00 sample
	/// is kept; with a 30-minute gap it is not. A series with a single sample throws on Time[1],
	/// which the catch logs as a failure.
	/// </summary>
	private bool TryExtractWindow(TimeSeriesType source, ref TimeSeriesType target, DateTime start, DateTime end, DateTime forecastDate, FunctionType function, bool isGrid, out int status)
	{
		int interval = 5;
		status = 0;
		try
		{
			if (source.Time == null || source.Value == null || source.Value.Length != source.Time.Length)
			{
				log.AppendLine(string.Format(Localizer2.GetLocalizedString("6080"), source.ID));
				return false;
			}
			int first = -1;
			int index = 0;
			TimeSpan timeSpan = source.Time[1] - source.Time[0];
			double minStep = timeSpan.TotalMinutes;
			for (; index < source.Time.Length; index++)
			{
				if (index > 1)
				{
					timeSpan = source.Time[index] - source.Time[index - 1];
					if (timeSpan.TotalMinutes < minStep)
					{
						minStep = timeSpan.TotalMinutes;
					}
				}
				DateTime dateTime = source.Time[index];
				if (dateTime >= start)
				{
					if (dateTime > start && index > 1)
					{
						timeSpan = source.Time[index] - source.Time[index - 1];
						if (timeSpan.TotalMinutes > minStep * 3.0)
						{
							first = index;
						}
						else
						{
							first = index - 1;
						}
					}
					else
					{
						first = index;
					}
					break;
				}
			}
			if (first < 0)
			{
				log.AppendLine(string.Format(Localizer2.GetLocalizedString("2800"), source.ID, start));
				return false;
			}
			// The window ends at a sample exactly at end, or else at the sample before the first
			// one after end. With no sample at or after end, it runs to the last sample.
			int last = source.Time.Length - 1;
			for (; index < source.Time.Length; index++)
			{
				DateTime dateTime = source.Time[index];
				if (dateTime >= end)
				{
					if (dateTime == end)
					{
						last = index;
					}
					else
					{
						last = index - 1;
					}
					break;
				}
			}
			// Fewer than two samples in the window sets status 6081. Callers list such series as
			// incomplete under the same localized message number.
			if (last <= first)
			{
				status = 6081;
				return false;
			}
			// For sensor data, the last sample must be within 20 minutes of end. A later forecast
			// date moves that reference, so end 12:00, last sample 11:30 and forecast 11:40 gives
			// a 10-minute gap and passes.
			if (!isGrid)
			{
				DateTime dateTime = source.Time[last];
				TimeSpan gap = end - dateTime;
				if (gap.TotalMinutes > 20.0 && forecastDate > dateTime)
				{
					gap = forecastDate - dateTime;
				}
				if (gap.TotalMinutes > 20.0)
				{
					status = 6081;
					return false;
				}
			}
			index = last - first + 1;
			target.ResizeData(index);
			target.ID = source.ID;
			target.IsLoaded = true;
			target.SensorName = source.SensorName;
			Array.Copy(source.Time, first, target.Time, 0, index);
			Array.Copy(source.Value, first, target.Value, 0, index);
			if (!isGrid)
			{
				// The accumulation interval is the matching raingage's interval when it is
				// positive, otherwise 5 minutes.
				TRaingage tRaingage = mainForm.GetProject().LookupRaingage(target.ID);
				if (tRaingage != null)
				{
					index = FormRaingage.GetIntervalMinutes(tRaingage);
					if (index > 0)
					{
						interval = index;
					}
				}
				GigaChart.AccumulateRainfallSeries(target, interval, target, function, false);
			}
			return true;
		}
		catch (Exception ex)
		{
			log.AppendLine(string.Format(Localizer2.GetLocalizedString("6082"), source.ID) + ex.Message);
			return false;
		}
	}

	/// <summary>
	/// Appends one line to the monthly log file, creating it when absent. Before the first tick
	/// with a project, logFilePath is null and nothing is written. Closing the writer also closes
	/// the stream; the stream is closed directly only when the writer was never made.
	/// </summary>
	internal void WriteLog(string message)
	{
		System.IO.FileStream fileStream = null;
		System.IO.StreamWriter streamWriter = null;
		try
		{
			if (string.IsNullOrEmpty(logFilePath))
			{
				return;
			}
			fileStream = ((!System.IO.File.Exists(logFilePath)) ? new System.IO.FileStream(logFilePath, System.IO.FileMode.Create, System.IO.FileAccess.Write) : new System.IO.FileStream(logFilePath, System.IO.FileMode.Append, System.IO.FileAccess.Write));
			streamWriter = new System.IO.StreamWriter(fileStream);
			streamWriter.WriteLine(message);
			return;
		}
		catch (Exception ex)
		{
			Console.Write(ex.ToString());
			return;
		}
		finally
		{
			if (streamWriter != null)
			{
				streamWriter.Close();
			}
			else
			{
				fileStream?.Close();
			}
		}
	}

	/// <summary>
	/// Ignored until the first tick has created the log.
	/// </summary>
	internal void AppendToRunLog(string message)
	{
		if (log != null)
		{
			log.AppendLine(message);
		}
	}

	public string GetHelpText()
	{
		return "\r\n\r\n" + Localizer2.GetLocalizedString("6084");
	}

	public void ShowHelp()
	{
		FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("6087") + "\r\n\r\n" + Localizer2.GetLocalizedString("6088"), MessageBoxIcon.Hand);
	}

	/// <summary>
	/// Walks every saved location and takes the newest last time stamp among series with more than
	/// one sample. hasForecast is set for any series that loads, and forecastDate is the latest
	/// ForecastDate of their files. It succeeds only when the newest time is after 1900. Exceptions
	/// go to errors, and the cursor is reset in finally.
	/// </summary>
	private bool TryGetLastDates(out DateTime lastDate, out DateTime forecastDate, out bool hasForecast, StringBuilder errors)
	{
		FileType fileType = null;
		lastDate = default(DateTime);
		forecastDate = default(DateTime);
		hasForecast = false;
		try
		{
			AppHelpers.ShowWaitCursor();
			int progressStep = locations.Count;
			mainForm.SetProgressBar(Localizer2.GetLocalizedString("4362"), progressStep);
			progressStep /= 100;
			int counter = 0;
			for (int i = 0; i < locations.Count; i++)
			{
				counter++;
				if (counter > progressStep)
				{
					counter = 0;
					mainForm.SetRange(i, 1);
				}
				string locationId = locations[i].Id;
				string category = locations[i].Name;
				string type = locations[i].Description;
				string units = locations[i].Path;
				string station = locations[i].DisplayText;
				int j;
				for (j = 0; j < mainForm.GetContext().list_0.Count; j++)
				{
					if (AppHelpers.EqualsIgnoreCaseTrimmed(locationId, mainForm.GetContext().list_0[j].FilePath))
					{
						break;
					}
				}
				if (j >= mainForm.GetContext().list_0.Count)
				{
					continue;
				}
				int l;
				for (l = 0; l < mainForm.GetContext().list_0[j].Fns.Count; l++)
				{
					FunctionType functionType = mainForm.GetContext().list_0[j].Fns[l];
					if (functionType.TypeIs(type) && functionType.UnitsAre(units) && functionType.CategoryIs(category))
					{
						break;
					}
				}
				if (l >= mainForm.GetContext().list_0[j].Fns.Count)
				{
					continue;
				}
				FunctionType function = mainForm.GetContext().list_0[j].Fns[l];
				int k;
				for (k = 0; k < function.Locations.Count; k++)
				{
					TimeSeriesType timeSeriesType = function.Locations[k];
					if (AppHelpers.EqualsIgnoreCaseTrimmed(timeSeriesType.ID, station))
					{
						break;
					}
				}
				if (k >= function.Locations.Count)
				{
					continue;
				}
				TimeSeriesType series = function.Locations[k];
				fileType = mainForm.GetContext().list_0[j];
				if (series.IsLoaded || series.EnsureLoaded())
				{
					if (series.Time != null && series.Time.Length > 1)
					{
						DateTime dateTime = series.Time[series.Time.Length - 1];
						if (dateTime > lastDate)
						{
							lastDate = dateTime;
						}
					}
					hasForecast = true;
					if (fileType.ForecastDate > forecastDate)
					{
						forecastDate = fileType.ForecastDate;
					}
				}
			}
			mainForm.CloseBar();
			if (lastDate.Year > 1900)
			{
				return true;
			}
		}
		catch (Exception ex)
		{
			if (errors != null)
			{
				errors.AppendLine("Error in GetLastDate :\r\n" + AppHelpers.GetExceptionDetails(ex));
			}
		}
		finally
		{
			AppHelpers.ResetCursor();
		}
		return false;
	}

	/// <summary>
	/// Finds the newest hotstart file for this project stamped at or before time truncated to the
	/// hour. Names match ProjectName + "[????.??.?? ??.??].HSF". The 16-character stamp after the
	/// project name and '[' is read as yyyy.MM.dd HH.mm. Files older than HotstartDays * 24 hours
	/// are deleted; HotstartDays of 0 or less deletes none.
	/// </summary>
	private void FindLatestHotstart(DateTime time, out DateTime latest, out bool found)
	{
		found = false;
		latest = default(DateTime);
		try
		{
			DateTime dateTime = time;
			dateTime = new DateTime(dateTime.Year, dateTime.Month, dateTime.Day, dateTime.Hour, 0, 0);
			int maxAgeHours = HotstartDays * 24;
			string pattern = mainForm.gclass1_0.ProjectName + "[????.??.?? ??.??].HSF";
			string[] files = System.IO.Directory.GetFiles(HotstartFolder, pattern, System.IO.SearchOption.TopDirectoryOnly);
			if (files == null || files.Length == 0)
			{
				return;
			}
			int offset = mainForm.gclass1_0.ProjectName.Length + 1;
			latest = default(DateTime);
			for (int i = 0; i < files.Length; i++)
			{
				string stamp = files[i];
				stamp = System.IO.Path.GetFileNameWithoutExtension(stamp);
				stamp = stamp.Substring(offset, 16);
				// A stamp that does not parse throws here, outside the inner try. The outer catch
				// then ends the whole scan and keeps what was found so far.
				int year = Convert.ToInt32(stamp.Substring(0, 4));
				stamp = stamp.Substring(5);
				int month = Convert.ToInt32(stamp.Substring(0, 2));
				stamp = stamp.Substring(3);
				int day = Convert.ToInt32(stamp.Substring(0, 2));
				stamp = stamp.Substring(3);
				int hour = Convert.ToInt32(stamp.Substring(0, 2));
				stamp = stamp.Substring(3);
				int minute = Convert.ToInt32(stamp);
				DateTime fileTime = new DateTime(year, month, day, hour, minute, 0);
				try
				{
					TimeSpan timeSpan = time - fileTime;
					if (maxAgeHours > 0 && timeSpan.TotalHours > (double)maxAgeHours)
					{
						System.IO.File.Delete(files[i]);
						continue;
					}
					if (fileTime > dateTime)
					{
						continue;
					}
				}
				catch
				{
					continue;
				}
				if (fileTime > latest && fileTime <= dateTime)
				{
					latest = fileTime;
					found = true;
				}
			}
		}
		catch (Exception ex)
		{
			Console.Write(ex.ToString());
		}
	}

	/// <summary>
	/// Walks backwards so RemoveAt does not shift lines still to be checked. Only "USE HOTSTART"
	/// and "SAVE HOTSTART" lines are removed, ignoring case and extra spaces after the verb; lines
	/// shorter than 10 characters are left alone.
	/// </summary>
	private void RemoveHotstartLines()
	{
		if (mainForm == null || mainForm.GetProject() == null || mainForm.GetProject().IfaceFiles == null)
		{
			return;
		}
		for (int index = mainForm.GetProject().IfaceFiles.Count - 1; index >= 0; index--)
		{
			string line = mainForm.GetProject().IfaceFiles[index];
			if (line == null || line.Length < 10)
			{
				continue;
			}
			if (line.StartsWith("USE ", StringComparison.InvariantCultureIgnoreCase))
			{
				line = line.Substring(4);
			}
			else
			{
				if (!line.StartsWith("SAVE ", StringComparison.InvariantCultureIgnoreCase))
				{
					continue;
				}
				line = line.Substring(5);
			}
			line = line.Trim();
			if (line.StartsWith("HOTSTART ", StringComparison.InvariantCultureIgnoreCase))
			{
				mainForm.GetProject().IfaceFiles.RemoveAt(index);
			}
		}
	}

	/// <summary>
	/// Makes the next database check and daily check treat the data as new.
	/// </summary>
	public void ResetTimes()
	{
		LastFileTime = default(DateTime);
		lastDailyRun = default(DateTime);
	}

	/// <summary>
	/// Compares the path with each location's Id, trimmed and ignoring case.
	/// </summary>
	internal bool HasLocation(string filePath)
	{
		if (string.IsNullOrEmpty(filePath))
		{
			return false;
		}
		if (locations != null && locations.Count != 0)
		{
			for (int i = 0; i < locations.Count; i++)
			{
				if (AppHelpers.EqualsIgnoreCaseTrimmed(locations[i].Id, filePath))
				{
					return true;
				}
			}
			return false;
		}
		return false;
	}

	/// <summary>
	/// The steps must run in this order, because weights need subcatchments and validation needs
	/// both. Any text already in the shared per-tick log, including from earlier in the tick, makes
	/// preparation fail.
	/// </summary>
	private bool PrepareGrid()
	{
		LoadSubcatchments();
		ComputeGridWeights();
		if (!FindRainfallFunction(out var rainfall))
		{
			return false;
		}
		ValidateLocations(rainfall, subcatchments, log, true);
		if (log.Length > 0)
		{
			return false;
		}
		return true;
	}

	/// <summary>
	/// The first object type's layer must be polygons with at least one shape. On failure the
	/// previous subcatchments array is kept, which is null after ResetSettings. Each shape is
	/// wrapped by its "Name" field.
	/// </summary>
	private void LoadSubcatchments()
	{
		TatukGIS.NDK.TGIS_LayerVector layer = (TatukGIS.NDK.TGIS_LayerVector)mainForm.tgis_ViewerWnd_0.Get(AppConstants.ObjectTypeNames[0]);
		if (layer.DefaultShapeType != TatukGIS.NDK.TGIS_ShapeType.Polygon)
		{
			log.AppendLine(string.Format(Localizer2.GetLocalizedString("6035"), layer.Name));
			return;
		}
		List<long> shapeIds = AppHelpers.GetAllShapeIds(layer);
		if (shapeIds.Count == 0)
		{
			log.AppendLine(Localizer2.GetLocalizedString("4330"));
			return;
		}
		subcatchments = new AreaBasedShape[shapeIds.Count];
		for (int i = 0; i < shapeIds.Count; i++)
		{
			TGIS_Shape shape = layer.GetShape(shapeIds[i]);
			shape = shape.MakeEditable();
			subcatchments[i] = new AreaBasedShape(shape, "Name");
		}
	}

	/// <summary>
	/// FindOverlappingSources fills each subcatchment's Parts with the grid cells it overlaps and
	/// their shares. A subcatchment left with none is logged, which later makes PrepareGrid fail.
	/// </summary>
	private void ComputeGridWeights()
	{
		TatukGIS.NDK.TGIS_LayerVector lv = (TatukGIS.NDK.TGIS_LayerVector)mainForm.tgis_ViewerWnd_0.Get(AppConstants.ObjectTypeNames[0]);
		if (!TryGetGridLayer(out var gridLayer, out var nameField))
		{
			return;
		}
		FormAreaWeighting.FindOverlappingSources(subcatchments, gridLayer, lv, nameField, false, log);
		for (int i = 0; i < subcatchments.Length; i++)
		{
			if (subcatchments[i].Parts == null || subcatchments[i].Parts.Count == 0)
			{
				log.AppendLine(string.Format("No overlapping grid cells found for subcatchment {0}.", subcatchments[i].Name));
			}
		}
	}

	/// <summary>
	/// The layer named by GridLayerName must exist, hold polygons and have a name field. Each
	/// failure is logged and returns false.
	/// </summary>
	private bool TryGetGridLayer(out TatukGIS.NDK.TGIS_LayerVector gridLayer, out string nameField)
	{
		nameField = null;
		gridLayer = (TatukGIS.NDK.TGIS_LayerVector)mainForm.tgis_ViewerWnd_0.Get(GridLayerName);
		if (gridLayer == null)
		{
			log.AppendLine(string.Format(Localizer2.GetLocalizedString("6089"), GridLayerName));
			return false;
		}
		if (gridLayer.DefaultShapeType != TatukGIS.NDK.TGIS_ShapeType.Polygon)
		{
			log.AppendLine(string.Format(Localizer2.GetLocalizedString("6035"), GridLayerName));
			return false;
		}
		if (!AppHelpers.TryGetNameField(gridLayer, out nameField))
		{
			log.AppendLine(string.Format(Localizer2.GetLocalizedString("6090"), "Name", GridLayerName));
			return false;
		}
		return true;
	}
}
