/*
 * Keeps the in-memory list of loaded files (FileTypes) for the main form. It finds entries by
 * instance, path or name, and adds, replaces, reloads or removes them. After most list changes it
 * re-points SelectedIndex at the entry whose path matches the project's output file path. Path
 * comparisons go through a trimmed, case-insensitive helper, so " C:\A.dat" and "c:\a.dat" count
 * as the same file. The remaining methods write a FunctionType's series out as fixed-width daily
 * precipitation records, a tab-separated .dat file or a SWMM5 interface file, and merge duplicate
 * timestamps in place.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using PCSWMM;
using TatukGIS.NDK;
using Utility = PCSWMM.Utility;
using FunctionType = PCSWMM.FunctionType;

public sealed partial class FileRegistry
{
	/// <summary>
	/// Ordered registry of loaded files; SelectedIndex and every index returned by the Try methods
	/// refer to positions in this list.
	/// </summary>
	internal List<FileType> FileTypes;

	/// <summary>
	/// Holds -1 when there is no project or no entry matches its output path. UpdateSelectedIndex
	/// recomputes it after adds, loads and removals.
	/// </summary>
	internal int SelectedIndex;

	/// <summary>
	/// Falls back to AppContext.MainForm in the constructor; RemoveFile and RemoveAtIndex still
	/// check it for null before use.
	/// </summary>
	private FormMain formMain;

	private ProjectFile Project
	{
		get
		{
			// Yields null when there is no form or the form has no project; callers treat null as
			// "no project".
			return formMain?.gclass1_0;
		}
	}

	public FileRegistry(FormMain mainForm)
	{
		formMain = mainForm;
		if (formMain == null)
		{
			formMain = AppContext.MainForm;
		}
		FileTypes = new List<FileType>();
		SelectedIndex = -1;
	}

	public FileType GetSelectedFile()
	{
		FileType result = null;
		// The index is refreshed first, so the result follows the current project output path
		// rather than an index left over from an earlier change.
		UpdateSelectedIndex();
		if (SelectedIndex >= 0 && SelectedIndex < FileTypes.Count)
		{
			result = FileTypes[SelectedIndex];
		}
		return result;
	}

	public FileType FindProjectFile()
	{
		if (Project != null)
		{
			// Looks up the entry whose path equals the project's ExtraLayerPath; returns null with
			// no project or no match.
			return FindByPath(Project.ExtraLayerPath);
		}
		return null;
	}

	public FileType FindByPath(string path)
	{
		// Returns the first matching entry, or null when none matches.
		FileType result = null;
		for (int i = 0; i < FileTypes.Count; i++)
		{
			if (AppHelpers.EqualsIgnoreCaseTrimmed(FileTypes[i].FilePath, path))
			{
				result = FileTypes[i];
				break;
			}
		}
		return result;
	}

	internal FileType CollectMatchingFunctions(Regex pattern, string name, string functionKey)
	{
		// Collects the functionKey function from every entry whose name matches pattern into a
		// pathless FileType. The result is null only when no entry matched at all, so a non-null
		// result with empty Fns means entries matched but none held that function.
		FileType fileType = FileType.FromPath(null);
		bool matched = false;
		for (int i = 0; i < FileTypes.Count; i++)
		{
			if (FileTypes[i].MatchesName(pattern, name))
			{
				matched = true;
				if (FileTypes[i].FindFunction(functionKey, out FunctionType function))
				{
					fileType.Fns.Add(function);
				}
			}
		}
		if (!matched)
		{
			return null;
		}
		return fileType;
	}

	public void RemoveByPath(string path)
	{
		int i;
		// Linear scan by trimmed, case-insensitive path; no match returns silently. Unlike
		// RemoveFile, this path does no edit-permission check and no UI-thread marshalling.
		for (i = 0; i < FileTypes.Count && !AppHelpers.EqualsIgnoreCaseTrimmed(path, formMain.GetContext().FileTypes[i].FilePath); i++)
		{
		}
		if (i >= FileTypes.Count)
		{
			return;
		}
		RemoveAtIndex(formMain.GetContext().FileTypes[i], i);
	}

	public bool RemoveFile(FileType fileType, bool prompt = true)
	{
		// Off the UI thread, RemoveFileCore runs through Invoke, which blocks until the removal
		// has finished on the form's thread and returns its bool.
		if (formMain != null && formMain.InvokeRequired)
		{
			return (bool)formMain.Invoke((Delegate)(Func<FileType, bool, bool>)RemoveFileCore, fileType, prompt);
		}
		return RemoveFileCore(fileType, prompt);
	}

	private bool RemoveFileCore(FileType fileType, bool prompt)
	{
		// Removes only when the entry is found (by instance, then by path or name) and
		// IsEditAllowed agrees; otherwise the list is left unchanged and false is returned.
		if (TryFindIndex(fileType, out int index) && fileType.IsEditAllowed(prompt))
		{
			RemoveAtIndex(fileType, index);
			return true;
		}
		return false;
	}

	private void RemoveAtIndex(FileType fileType, int index)
	{
		FileTypes.RemoveAt(index);
		// SelectedIndex is recomputed right after RemoveAt, because the old value could now point
		// past the shortened list or at a shifted entry.
		UpdateSelectedIndex();
		if (formMain != null)
		{
			// The cast to object makes this a plain reference null check that bypasses any
			// overloaded == on the layer type.
			if ((object)fileType.tgis_LayerVector_0 != null)
			{
				formMain.ApplyLayerOnUiThread(fileType.tgis_LayerVector_0);
			}
			formMain.Graph.RemoveFileNode(fileType);
		}
	}

	public bool TryFindIndexByPath(string path, out int index)
	{
		index = -1;
		// A null or empty path never matches and leaves index at -1.
		if (string.IsNullOrEmpty(path))
		{
			return false;
		}
		for (int i = 0; i < FileTypes.Count; i++)
		{
			if (AppHelpers.EqualsIgnoreCaseTrimmed(FileTypes[i].FilePath, path))
			{
				index = i;
				break;
			}
		}
		return index >= 0;
	}

	public bool TryFindIndex(FileType fileType, out int index)
	{
		index = -1;
		if (fileType == null)
		{
			return false;
		}
		// The first pass matches by reference only.
		for (int i = 0; i < FileTypes.Count; i++)
		{
			if (FileTypes[i] == fileType)
			{
				index = i;
				break;
			}
		}
		if (index >= 0)
		{
			return true;
		}
		// If the same instance is absent, the second pass matches by Name when the argument has no
		// path, and by FilePath otherwise. For example, a fresh FileType built for an already
		// loaded path resolves to that loaded entry's index.
		bool byName = string.IsNullOrEmpty(fileType.FilePath);
		for (int i = 0; i < FileTypes.Count; i++)
		{
			if (byName)
			{
				if (AppHelpers.EqualsIgnoreCaseTrimmed(FileTypes[i].Name, fileType.Name))
				{
					index = i;
					break;
				}
			}
			else if (AppHelpers.EqualsIgnoreCaseTrimmed(FileTypes[i].FilePath, fileType.FilePath))
			{
				index = i;
				break;
			}
		}
		return index >= 0;
	}

	internal Dictionary<string, int> BuildPathIndex()
	{
		// Keys are case-insensitive but not trimmed. Entries with empty paths are left out, and
		// when paths repeat the earliest index is kept.
		Dictionary<string, int> indexByPath = new Dictionary<string, int>(StringComparer.InvariantCultureIgnoreCase);
		for (int i = 0; i < FileTypes.Count; i++)
		{
			string filePath = FileTypes[i].FilePath;
			if (!string.IsNullOrEmpty(filePath) && !indexByPath.ContainsKey(filePath))
			{
				indexByPath.Add(filePath, i);
			}
		}
		return indexByPath;
	}

	/// <summary>
	/// An unlisted path creates, loads and adds a new entry. A listed path is reloaded in place
	/// after the checks below. On failure fileType is null, except when a new file fails
	/// LoadContents; then it holds that unloaded instance.
	/// </summary>
	public bool LoadFile(string path, bool force, bool isScenario, out FileType fileType)
	{
		fileType = null;
		int i;
		for (i = 0; i < FileTypes.Count && !AppHelpers.EqualsIgnoreCaseTrimmed(FileTypes[i].FilePath, path); i++)
		{
		}
		if (i >= FileTypes.Count)
		{
			fileType = FileType.FromPath(path);
			if (!fileType.LoadContents(isScenario))
			{
				return false;
			}
			// FilePath may differ from the requested path after LoadContents, so the search is
			// repeated with it. A hit replaces that entry instead of adding a second one.
			path = fileType.FilePath;
			fileType.IsScenario = isScenario;
			for (i = 0; i < FileTypes.Count && !AppHelpers.EqualsIgnoreCaseTrimmed(FileTypes[i].FilePath, path); i++)
			{
			}
			if (i < FileTypes.Count)
			{
				FileTypes[i] = fileType;
			}
			if (i >= FileTypes.Count)
			{
				FileTypes.Add(fileType);
			}
			UpdateSelectedIndex();
			return true;
		}
		// A listed scenario file is refused with an error message unless force is set. A
		// non-scenario file needs a Yes answer unless force is set.
		if (FileTypes[i].IsScenario)
		{
			if (!force)
			{
				FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("3628") + path, MessageBoxIcon.Hand);
				return false;
			}
		}
		else if (!force && FormMessage.ShowTextWithKindAndIcon(Localizer2.GetLocalizedString("3629") + path + Localizer2.GetLocalizedString("3630"), MessageButtons.YesNo, MessageBoxIcon.Question) != Utility.DlgResult.Yes)
		{
			return false;
		}
		// ReloadFile swaps in a new instance, so fileType is read from the list afterwards rather
		// than from the old reference.
		if (ReloadFile(FileTypes[i], isScenario))
		{
			fileType = FileTypes[i];
			UpdateSelectedIndex();
			return true;
		}
		return false;
	}

	public void ReplaceFile(FileType fileType)
	{
		if (fileType == null)
		{
			return;
		}
		int i;
		// Matches on exact, case-sensitive FilePath and equal Format. For FileFormat.const_5, Name
		// must also match. A match is replaced in place; otherwise the file is appended.
		for (i = 0; i < FileTypes.Count; i++)
		{
			if (!(FileTypes[i].FilePath == fileType.FilePath) || FileTypes[i].Format != fileType.Format)
			{
				continue;
			}
			if (fileType.Format != FileFormat.const_5)
			{
				break;
			}
			if (FileTypes[i].Name == fileType.Name)
			{
				break;
			}
		}
		if (i < FileTypes.Count)
		{
			FileTypes[i] = fileType;
		}
		if (i >= FileTypes.Count)
		{
			FileTypes.Add(fileType);
		}
		// bool_14 is forced true only for the method_96 call and then restored to its previous
		// value. SelectedIndex is not recomputed here.
		bool previousState = formMain.Graph.bool_14;
		formMain.Graph.bool_14 = true;
		formMain.Graph.method_96(formMain.Graph.class194_0, fileType, true);
		formMain.Graph.bool_14 = previousState;
	}

	public bool AddFile(FileType fileType)
	{
		if (fileType == null)
		{
			return false;
		}
		// No duplicate check is made, so the same path can appear twice.
		FileTypes.Add(fileType);
		UpdateSelectedIndex();
		return true;
	}

	internal void UpdateSelectedIndex()
	{
		if (Project != null)
		{
			// Selects the first entry whose path equals the project's OutputFilePath.
			for (int i = 0; i < FileTypes.Count; i++)
			{
				if (AppHelpers.EqualsIgnoreCaseTrimmed(FileTypes[i].FilePath, Project.OutputFilePath))
				{
					SelectedIndex = i;
					return;
				}
			}
		}
		SelectedIndex = -1;
	}

	/// <summary>
	/// Rebuilds each series sorted by time with one value per timestamp. The first value seen is
	/// kept, and later ones are dropped and logged as "time, kept, dropped". For example, times
	/// 10:00, 09:00, 10:00 with values 1, 2, 3 become 09:00=2 and 10:00=1, with the line "10:00 1
	/// 3". One combined report is logged at the end if anything was dropped.
	/// </summary>
	internal void MergeDuplicateTimes(FileType fileType)
	{
		SortedList<DateTime, float> sortedList = new SortedList<DateTime, float>();
		StringBuilder report = new StringBuilder();
		for (int i = 0; i < fileType.Fns.Count; i++)
		{
			FunctionType function = fileType.Fns[i];
			for (int j = 0; j < function.Locations.Count; j++)
			{
				TimeSeriesType series = function.Locations[j];
				if (series.Time == null || series.Value == null)
				{
					continue;
				}
				StringBuilder duplicates = new StringBuilder();
				sortedList.Clear();
				// Progress is shown only above 1000 points. The bar's range is the point count,
				// and Step is called about every count/100 points: with 5000 points, stepSize is
				// 50 and Step fires every 51 points.
				int stepSize = series.Time.Length;
				int counter = 0;
				bool showProgress;
				if (showProgress = series.Time.Length > 1000)
				{
					formMain.SetProgressBar(string.Format(Localizer2.GetLocalizedString("3631"), series.ID), stepSize);
					stepSize /= 100;
				}
				for (int k = 0; k < series.Time.Length; k++)
				{
					DateTime key = series.Time[k];
					float value = series.Value[k];
					if (sortedList.ContainsKey(key))
					{
						sortedList.TryGetValue(key, out var existing);
						duplicates.AppendLine($"{key}\t{existing}\t{value}");
					}
					else
					{
						sortedList.Add(key, value);
					}
					if (showProgress)
					{
						if (++counter > stepSize)
						{
							formMain.Step(k);
							counter = 0;
						}
					}
				}
				// The arrays are resized to the distinct count and then overwritten in ascending
				// time order from the sorted list.
				series.ResizeData(sortedList.Count);
				int index = 0;
				foreach (KeyValuePair<DateTime, float> item in sortedList)
				{
					series.Time[index] = item.Key;
					series.Value[index] = item.Value;
					index++;
				}
				string duplicatesText = duplicates.ToString();
				if (!string.IsNullOrEmpty(duplicatesText))
				{
					report.AppendLine(string.Format(Localizer2.GetLocalizedString("3632"), series.ID));
					report.AppendLine(Localizer2.GetLocalizedString("3633"));
					report.AppendLine(duplicatesText);
				}
				if (showProgress)
				{
					formMain.CloseBar();
				}
			}
		}
		string reportText = report.ToString();
		if (!string.IsNullOrEmpty(reportText))
		{
			formMain.WriteLogMessage(reportText, AppConstants.ApplicationTitle);
		}
	}

	/// <summary>
	/// Builds a new instance from the same path and carries over the map layer, the selected keys
	/// and LastLoad. LastCheckDate is set to the file's write time, and the old instance is
	/// replaced by reference. Returns false if the file cannot be opened, fails to load (after a
	/// message) or the old instance is no longer listed.
	/// </summary>
	private bool ReloadFile(FileType fileType, bool isScenario)
	{
		if (fileType != null && !string.IsNullOrEmpty(fileType.FilePath))
		{
			TGIS_LayerVector layer = fileType.tgis_LayerVector_0;
			Dictionary<string, int> selection = fileType.GetSelectedKeys();
			DateTime lastLoad = fileType.LastLoad;
			FileType reloaded = FileType.FromPath(fileType.FilePath);
			// The existing layer is attached before loading so the reloaded entry keeps it.
			reloaded.tgis_LayerVector_0 = layer;
			if (!reloaded.CanOpenForRead())
			{
				return false;
			}
			if (!reloaded.LoadContents(isScenario))
			{
				FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("3634") + fileType.FilePath, MessageBoxIcon.Hand);
				return false;
			}
			reloaded.RestoreSelection(selection);
			reloaded.LastLoad = lastLoad;
			reloaded.LastCheckDate = File.GetLastWriteTime(reloaded.FilePath);
			for (int i = 0; i < FileTypes.Count; i++)
			{
				if (FileTypes[i] == fileType)
				{
					FileTypes[i] = reloaded;
					return true;
				}
			}
		}
		return false;
	}

	internal bool IsSmallDataset(int index)
	{
		bool result = false;
		if (index >= 0 && index < FileTypes.Count)
		{
			FileType fileType = FileTypes[index];
			if (fileType.Fns != null && fileType.Fns.Count != 0)
			{
				FunctionType function = fileType.Fns[0];
				if (function.Locations == null)
				{
					return false;
				}
				if (fileType.Fns.Count == 1)
				{
					for (int i = 0; i < function.Locations.Count; i++)
					{
						if (function.Locations[i].NumPoints < 50000)
						{
							result = true;
							break;
						}
					}
				}
				else if (fileType.Fns.Count <= 5)
				{
					for (int i = 0; i < function.Locations.Count; i++)
					{
						if (function.Locations[i].NumPoints < 50000)
						{
							result = true;
							break;
						}
					}
				}
				return result;
			}
			return result;
		}
		return false;
	}

	/// <summary>
	/// Writes one line per day per series: "HPD", the 8-character ID, "HPCP", the precision flag,
	/// year (4 digits), month (2), day (padded to 4), entry count (3), then "HH00vvvvvv" hourly
	/// entries and a closing "2500" daily total. Only positive values are used, and series whose ID
	/// is not exactly 8 characters are skipped.
	/// </summary>
	public bool ExportHourlyPrecip(FunctionType function, string path)
	{
		int count = 0;
		float dayTotal = 0f;
		float hourTotal = 0f;
		DateTime current = new DateTime(0L);
		StreamWriter streamWriter;
		try
		{
			// An existing file is deleted first; if it cannot be created, a message is shown and
			// false is returned.
			if (File.Exists(path))
			{
				File.Delete(path);
			}
			streamWriter = File.CreateText(path);
		}
		catch (Exception ex)
		{
			MessageBox.Show(path + Localizer2.GetLocalizedString("3635") + ex.Message, Localizer2.GetLocalizedString("3636"), MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
			return false;
		}
		for (int i = 0; i < function.Locations.Count; i++)
		{
			StringBuilder header = new StringBuilder();
			TimeSeriesType series = function.Locations[i];
			header.Append("HPD");
			string id = series.ID;
			if (id == null || id.Length != 8)
			{
				continue;
			}
			header.Append(id);
			header.Append("HPCP");
			string precision = GetPrecisionFlag(series, function.DataUnits);
			header.Append(precision);
			StringBuilder values = new StringBuilder();
			bool first = true;
			count = 0;
			dayTotal = 0f;
			hourTotal = 0f;
			for (int j = 0; j < series.Time.Length; j++)
			{
				float value = series.Value[j];
				if (value <= 0f)
				{
					continue;
				}
				DateTime time = series.Time[j];
				if (first)
				{
					current = time;
					first = false;
				}
				// Hourly grouping, traced in inches: 0.1 at 01:10 and 0.2 at 01:40 sum to 0.3. At
				// 02:05, "0100000030" is appended (0.3×100 rounds to 30), and 0.3 starts hour 02.
				if (current.Date == time.Date && current.Hour == time.Hour)
				{
					hourTotal += value;
				}
				else
				{
					string hourText = ConvertToUnits(hourTotal, precision, function.DataUnits).ToString();
					values.Append(string.Format("{0}{1}{2}  ", current.Hour.ToString().PadLeft(2, '0'), "00", hourText.PadLeft(6, '0')));
					count++;
					hourTotal = value;
				}
				// On a date change the finished day's line is written using current, which still
				// holds the previous point's date. count+1 includes the daily total entry. The new
				// value then starts the next day's total.
				if (current.Date == time.Date)
				{
					dayTotal += value;
				}
				else
				{
					string dayText = ConvertToUnits(dayTotal, precision, function.DataUnits).ToString();
					values.Append(string.Format("{0}{1}{2}  ", "25", "00", dayText.PadLeft(6, '0')));
					streamWriter.WriteLine(string.Format("{0}{1}{2}{3}{4}{5}", header.ToString(), current.Year.ToString().PadLeft(4, '0'), current.Month.ToString().PadLeft(2, '0'), current.Day.ToString().PadLeft(4, '0'), (count + 1).ToString().PadLeft(3, '0'), values.ToString()));
					values.Remove(0, values.Length);
					dayTotal = value;
					count = 0;
				}
				current = time;
			}
			// The last hour is appended only if a positive value was seen. The final day line is
			// written for every series with an 8-character ID, even one without positive values.
			if (!first)
			{
				string lastHourText = ConvertToUnits(hourTotal, precision, function.DataUnits).ToString();
				values.Append(string.Format("{0}{1}{2}  ", current.Hour.ToString().PadLeft(2, '0'), "00", lastHourText.PadLeft(6, '0')));
				count++;
			}
			string lastDayText = ConvertToUnits(dayTotal, precision, function.DataUnits).ToString();
			values.Append(string.Format("{0}{1}{2}  ", "25", "00", lastDayText.PadLeft(6, '0')));
			streamWriter.WriteLine(string.Format("{0}{1}{2}{3}{4}{5}", header.ToString(), current.Year.ToString().PadLeft(4, '0'), current.Month.ToString().PadLeft(2, '0'), current.Day.ToString().PadLeft(4, '0'), (count + 1).ToString().PadLeft(3, '0'), values.ToString()));
		}
		streamWriter.Close();
		return true;
	}

	private DateTime RoundToQuarterHour(DateTime time)
	{
		try
		{
			// Rounds minutes to the nearest quarter: 10:52 gives 52/15≈3.47, which rounds to 3, so
			// 10:45; 10:53 gives 3.53, which rounds to 4, i.e. 60, so 11:00. Seconds are dropped.
			int minute = Convert.ToInt32(Math.Round(Convert.ToDouble(time.Minute) / 15.0) * 15.0);
			DateTime result;
			if (minute >= 60)
			{
				time = time.AddHours(1.0);
				result = new DateTime(time.Year, time.Month, time.Day, time.Hour, 0, 0, 0);
			}
			else
			{
				result = new DateTime(time.Year, time.Month, time.Day, time.Hour, minute, 0, 0);
			}
			return result;
		}
		catch (Exception ex)
		{
			// On an exception a dialog is shown and the current time is returned instead.
			AppHelpers.ShowErrorDialog(ex, null);
		}
		return DateTime.Now;
	}

	/// <summary>
	/// Same record layout as the hourly export, but with "15M" and "QPCP" in the header. Values are
	/// grouped by their quarter-hour-rounded time, and each entry starts with HHMM of that quarter.
	/// </summary>
	public bool Export15MinuteData(FunctionType function, string path)
	{
		int count = 0;
		float dayTotal = 0f;
		float periodTotal = 0f;
		DateTime current = new DateTime(0L);
		StreamWriter streamWriter;
		try
		{
			if (File.Exists(path))
			{
				File.Delete(path);
			}
			streamWriter = File.CreateText(path);
		}
		catch (Exception ex)
		{
			MessageBox.Show(path + Localizer2.GetLocalizedString("3635") + ex.Message, Localizer2.GetLocalizedString("3636"), MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
			return false;
		}
		for (int i = 0; i < function.Locations.Count; i++)
		{
			StringBuilder header = new StringBuilder();
			TimeSeriesType series = function.Locations[i];
			header.Append("15M");
			string id = series.ID;
			if (id == null || id.Length != 8)
			{
				continue;
			}
			header.Append(id);
			header.Append("QPCP");
			string precision = GetPrecisionFlag(series, function.DataUnits);
			header.Append(precision);
			StringBuilder values = new StringBuilder();
			bool first = true;
			count = 0;
			dayTotal = 0f;
			periodTotal = 0f;
			for (int j = 0; j < series.Time.Length; j++)
			{
				float value = series.Value[j];
				if (value <= 0f)
				{
					continue;
				}
				DateTime time = series.Time[j];
				if (first)
				{
					current = RoundToQuarterHour(time);
					first = false;
				}
				// Both the running period and each point are compared after rounding, so 10:50 and
				// 10:52 fall in the same 10:45 period.
				DateTime rounded = RoundToQuarterHour(time);
				if (current.Date == rounded.Date && current.Hour == rounded.Hour && current.Minute == rounded.Minute)
				{
					periodTotal += value;
				}
				else
				{
					string periodText = ConvertToUnits(periodTotal, precision, function.DataUnits).ToString();
					values.Append(string.Format("{0}{1}{2}  ", current.Hour.ToString().PadLeft(2, '0'), current.Minute.ToString().PadLeft(2, '0'), periodText.PadLeft(6, '0')));
					count++;
					periodTotal = value;
				}
				if (current.Date == rounded.Date)
				{
					dayTotal += value;
				}
				else
				{
					string dayText = ConvertToUnits(dayTotal, precision, function.DataUnits).ToString();
					values.Append(string.Format("{0}{1}{2}  ", "25", "00", dayText.PadLeft(6, '0')));
					streamWriter.WriteLine(string.Format("{0}{1}{2}{3}{4}{5}", header.ToString(), current.Year.ToString().PadLeft(4, '0'), current.Month.ToString().PadLeft(2, '0'), current.Day.ToString().PadLeft(4, '0'), (count + 1).ToString().PadLeft(3, '0'), values.ToString()));
					values.Remove(0, values.Length);
					dayTotal = value;
					count = 0;
				}
				current = rounded;
			}
			if (!first)
			{
				string lastPeriodText = ConvertToUnits(periodTotal, precision, function.DataUnits).ToString();
				values.Append(string.Format("{0}{1}{2}  ", current.Hour.ToString().PadLeft(2, '0'), current.Minute.ToString().PadLeft(2, '0'), lastPeriodText.PadLeft(6, '0')));
				count++;
			}
			string lastDayText = ConvertToUnits(dayTotal, precision, function.DataUnits).ToString();
			values.Append(string.Format("{0}{1}{2}  ", "25", "00", lastDayText.PadLeft(6, '0')));
			streamWriter.WriteLine(string.Format("{0}{1}{2}{3}{4}{5}", header.ToString(), current.Year.ToString().PadLeft(4, '0'), current.Month.ToString().PadLeft(2, '0'), current.Day.ToString().PadLeft(4, '0'), (count + 1).ToString().PadLeft(3, '0'), values.ToString()));
		}
		streamWriter.Close();
		return true;
	}

	private string GetPrecisionFlag(TimeSeriesType series, string units)
	{
		// parts ends as the largest number of '.'-separated pieces among the values' text, or 0 if
		// no value's text contains a '.'. For example, 0.25 gives 2, which yields "HI" for inches
		// and mm data, while ft and m need more than 3 pieces.
		int parts = 0;
		for (int i = 0; i < series.Value.Length; i++)
		{
			string[] array = series.Value[i].ToString().Split('.');
			if (array.Length != 1 && parts < array.Length)
			{
				parts = array.Length;
			}
		}
		if (!(units == "ft"))
		{
			if (!(units == "in") && !(units == "in.") && !(units == "inches"))
			{
				if (!(units == "m"))
				{
					if (units == "mm")
					{
						if (parts > 0)
						{
							return "HI";
						}
					}
				}
				else if (parts > 3)
				{
					return "HI";
				}
			}
			else if (parts >= 2)
			{
				return "HI";
			}
		}
		else if (parts > 3)
		{
			return "HI";
		}
		return "HT";
	}

	public float ConvertToUnits(float value, string precision, string units)
	{
		// Converts to hundredths of an inch: ft×1200, in×100, mm×0.03937008×100, m×39.37008×100.
		// Unrecognised units give 0.
		float result = 0f;
		if (!(units == "ft"))
		{
			if (!(units == "in") && !(units == "in.") && !(units == "inches"))
			{
				if (!(units == "m"))
				{
					if (units == "mm")
					{
						result = value * 0.03937008f * 100f;
					}
				}
				else
				{
					result = value * 39.37008f * 100f;
				}
			}
			else
			{
				result = value * 100f;
			}
		}
		else
		{
			result = value * 12f * 100f;
		}
		// "HT" rounds to the nearest 10, anything else to the nearest 1. For example, 1.2 mm is
		// about 4.72, which gives 0 under "HT" and 5 otherwise.
		if (precision == "HT")
		{
			return Convert.ToSingle(Math.Round(result / 10f) * 10.0);
		}
		return Convert.ToSingle(Math.Round(result));
	}

	public bool ExportDatFile(FunctionType function, string path)
	{
		bool result = true;
		try
		{
			// ".dat" is appended unless the path already ends with it.
			if (!AppHelpers.EqualsIgnoreCaseTrimmed(Path.GetExtension(path), ".dat"))
			{
				path += ".dat";
			}
			StreamWriter streamWriter = new StreamWriter(new FileStream(path, FileMode.Create, FileAccess.Write), AppHelpers.DefaultEncoding());
			streamWriter.WriteLine(string.Format(Localizer2.GetLocalizedString("3638"), function.DataUnits));
			streamWriter.WriteLine(Localizer2.GetLocalizedString("3639"));
			// Each series becomes tab-separated rows of ID, year, month, day, hour, minute and
			// value. Because each block already ends in "\r\n", WriteLine leaves a blank line
			// after every series.
			for (int i = 0; i < function.Locations.Count; i++)
			{
				TimeSeriesType series = function.Locations[i];
				string id = series.ID;
				string text = "";
				ProgressCounter progress = new ProgressCounter(string.Format(Localizer2.GetLocalizedString("3640"), id), series.Time.Length, false);
				StringBuilder stringBuilder = new StringBuilder();
				// Spaces in the ID become underscores in the rows; the progress caption still
				// shows the original ID.
				id = id.Replace(' ', '_');
				for (int j = 0; j < series.Time.Length; j++)
				{
					progress.Increment(0);
					DateTime dateTime = series.Time[j];
					stringBuilder.Append(id + "\t" + dateTime.Year.ToString() + "\t" + dateTime.Month.ToString() + "\t" + dateTime.Day.ToString() + "\t" + dateTime.Hour.ToString() + "\t" + dateTime.Minute.ToString() + "\t" + series.Value[j] + "\r\n");
				}
				progress.Finish();
				text = stringBuilder.ToString();
				streamWriter.WriteLine(text);
			}
			streamWriter.Close();
			streamWriter = null;
		}
		catch (Exception ex)
		{
			// Any failure, including a missing ID, shows an error dialog and returns false.
			AppHelpers.ShowErrorDialog(ex, null);
			result = false;
		}
		return result;
	}

	public bool ExportSwmmInterface(FileType fileType, string path)
	{
		FileStream fileStream = null;
		StreamWriter streamWriter = null;
		bool unitsFound = false;
		string caption = Localizer2.GetLocalizedString("3641");
		try
		{
			string units = null;
			string flowUnits = null;
			int i;
			// The output flow unit comes from the first function whose DataUnits matches a
			// FlowUnitLabelsLower entry. The FlowUnitValues entry at the same position becomes the
			// unit written to the header.
			for (i = 0; i < fileType.Fns.Count; i++)
			{
				FunctionType function = fileType.Fns[i];
				units = function.DataUnits;
				int j;
				for (j = 0; j < FieldCatalog.FlowUnitLabelsLower.Length && !AppHelpers.EqualsIgnoreCaseTrimmed(units, FieldCatalog.FlowUnitLabelsLower[j]); j++)
				{
				}
				if (j < FieldCatalog.FlowUnitLabelsLower.Length)
				{
					flowUnits = FieldCatalog.FlowUnitValues[j];
					unitsFound = true;
				}
				if (unitsFound)
				{
					break;
				}
			}
			// i > 1 means at least two earlier functions had non-flow units and will be left out
			// of the export.
			bool showSkippedNotice = i > 1;
			if (!unitsFound)
			{
				FormMessage.ShowTextWithCaptionAndIcon(Localizer2.GetLocalizedString("3642"), caption, MessageBoxIcon.Hand);
				return false;
			}
			// This check restarts at the chosen function. Another flow unit aborts the export; a
			// non-flow unit only sets the notice shown at the end.
			for (; i < fileType.Fns.Count; i++)
			{
				FunctionType function = fileType.Fns[i];
				int j;
				for (j = 0; j < FieldCatalog.FlowUnitLabelsLower.Length && !function.UnitsAre(FieldCatalog.FlowUnitLabelsLower[j]); j++)
				{
				}
				if (j < FieldCatalog.FlowUnitLabelsLower.Length && !function.UnitsAre(units))
				{
					FormMessage.ShowTextWithCaptionAndIcon(string.Format(Localizer2.GetLocalizedString("3643"), units, function.DataUnits), caption, MessageBoxIcon.Hand);
					return false;
				}
				if (j >= FieldCatalog.FlowUnitLabelsLower.Length)
				{
					showSkippedNotice = true;
				}
			}
			// The case-insensitive dictionary makes IDs that differ only in case count as
			// duplicates. Series that are not loaded are ignored.
			Dictionary<string, TimeSeriesType> seriesById = new Dictionary<string, TimeSeriesType>(StringComparer.InvariantCultureIgnoreCase);
			for (i = 0; i < fileType.Fns.Count; i++)
			{
				FunctionType function = fileType.Fns[i];
				if (!function.UnitsAre(units))
				{
					continue;
				}
				for (int j = 0; j < function.Locations.Count; j++)
				{
					TimeSeriesType series = function.Locations[j];
					if (series.ID.Contains(" "))
					{
						FormMessage.ShowTextWithCaptionAndIcon(string.Format(Localizer2.GetLocalizedString("3644"), series.ID), caption, MessageBoxIcon.Hand);
						return false;
					}
					if (series.IsLoaded)
					{
						if (seriesById.ContainsKey(series.ID))
						{
							FormMessage.ShowTextWithCaptionAndIcon(string.Format(Localizer2.GetLocalizedString("3645"), series.ID), caption, MessageBoxIcon.Hand);
							return false;
						}
						seriesById.Add(series.ID, series);
					}
				}
			}
			if (seriesById.Count == 0)
			{
				FormMessage.ShowTextWithCaptionAndIcon(Localizer2.GetLocalizedString("3646"), caption, MessageBoxIcon.Hand);
				return false;
			}
			List<TimeSeriesType> seriesList = new List<TimeSeriesType>();
			foreach (TimeSeriesType value in seriesById.Values)
			{
				seriesList.Add(value);
			}
			// The first series is the time reference. It needs at least two points, because
			// Time[1] would otherwise throw into the catch below, show the error dialog and return
			// false.
			TimeSeriesType reference = seriesList[0];
			DateTime previous = reference.Time[0];
			TimeSpan interval = reference.Time[1] - previous;
			// The step is truncated to whole seconds, e.g. 300 for 5-minute data. Every later gap
			// must equal it, and every other series must share the reference's times.
			int stepSeconds = (int)interval.TotalSeconds;
			int pointCount = reference.Time.Length;
			for (i = 2; i < reference.Time.Length; i++)
			{
				previous = reference.Time[i - 1];
				interval = reference.Time[i] - previous;
				if ((int)interval.TotalSeconds != stepSeconds)
				{
					FormMessage.ShowTextWithCaptionAndIcon(string.Format(Localizer2.GetLocalizedString("3647"), reference.ID), caption, MessageBoxIcon.Hand);
					return false;
				}
			}
			for (i = 1; i < seriesList.Count; i++)
			{
				TimeSeriesType series = seriesList[i];
				if (!series.HasSameTimes(reference))
				{
					FormMessage.ShowTextWithCaptionAndIcon(string.Format(Localizer2.GetLocalizedString("3648"), series.ID, reference.ID), caption, MessageBoxIcon.Hand);
					return false;
				}
			}
			StringBuilder stringBuilder = new StringBuilder();
			stringBuilder.AppendLine("SWMM5 Interface File");
			stringBuilder.AppendLine($"Created by PCSWMM on {DateTime.Now}.");
			stringBuilder.AppendLine($"{stepSeconds}  - reporting time step in sec");
			stringBuilder.AppendLine("1    - number of constituents as listed below:");
			stringBuilder.AppendLine("FLOW " + flowUnits);
			stringBuilder.AppendLine($"{seriesList.Count}    - number of nodes as listed below:");
			for (i = 0; i < seriesList.Count; i++)
			{
				stringBuilder.AppendLine(seriesList[i].ID);
			}
			stringBuilder.AppendLine("Node             Year Mon Day Hr  Min Sec FLOW ");
			fileStream = new FileStream(path, FileMode.Create, FileAccess.Write);
			streamWriter = AppHelpers.CreateStreamWriter(fileStream);
			streamWriter.Write(stringBuilder.ToString());
			stringBuilder = new StringBuilder();
			DateTime[] times = reference.Time;
			// Rows are grouped by timestamp with one row per node. Flows are rounded to 6 decimals
			// using invariant-culture formatting. The buffer is flushed to disk whenever it grows
			// past 20000 characters.
			for (i = 0; i < pointCount; i++)
			{
				DateTime time = times[i];
				for (int j = 0; j < seriesList.Count; j++)
				{
					reference = seriesList[j];
					float flow = reference.Value[i];
					stringBuilder.AppendLine(string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0} {1}  {2}", AppHelpers.PadWithSpaces(16, reference.ID), time.ToString("yyyy MM  dd  HH  mm  ss"), Math.Round(flow, 6)));
				}
				if (stringBuilder.Length > 20000)
				{
					streamWriter.Write(stringBuilder.ToString());
					stringBuilder = new StringBuilder();
				}
			}
			streamWriter.Write(stringBuilder.ToString());
			streamWriter.Close();
			fileStream.Close();
			streamWriter = null;
			fileStream = null;
			if (showSkippedNotice)
			{
				FormMessage.ShowTextWithCaptionAndIcon(Localizer2.GetLocalizedString("3649"), caption, MessageBoxIcon.Asterisk);
			}
			// Format is switched to FileSwmmTimeseries only after the file has been fully written.
			fileType.Format = FileFormat.FileSwmmTimeseries;
			return true;
		}
		catch (Exception ex)
		{
			AppHelpers.ShowErrorDialog(ex, null);
		}
		finally
		{
			// On the success path both streams were closed and set to null, so this only closes
			// streams left open after an exception.
			if (fileStream != null)
			{
				fileStream.Close();
			}
			if (streamWriter != null)
			{
				streamWriter.Close();
			}
		}
		return false;
	}
}
