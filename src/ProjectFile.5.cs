using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Text;
using TatukGIS.NDK;

public partial class ProjectFile
{
	//
	// 摘要:
	//     add the selected input swmm scenarios
	//
	// 参数:
	//   fileNames:
	//     The array of additional swmm scenarios file names.
	//
	//   replaceExisting:
	//     If true the current scenario list is cleared first.
	internal void AddScenarioFiles(string[] fileNames, bool replaceExisting)
	{
		int num;
		int num2;
		int num3;
		string baseName;
		string text;
		string extension;
		string input = Localizer2.GetLocalizedString("2619");
		StringBuilder stringBuilder = new StringBuilder();
		if (replaceExisting)
		{
			RemoveOutputFilesFromList();
			mainForm.gclass1_0.Scenarios.Clear();
		}
		// The count is taken after the optional clear. The status reset and link refresh in the
		// finally block run only if at least one scenario was actually added.
		num3 = mainForm.gclass1_0.Scenarios.Count;
		try
		{
			bool flag = false;
			for (num2 = 0; num2 < fileNames.Length; num2++)
			{
				text = fileNames[num2];
				// The last-used directory is recorded from the first entry before that entry is
				// validated, so a missing first file still sets it.
				if (!flag)
				{
					mainForm.method_5().method_6(5, Path.GetDirectoryName(text));
					flag = true;
				}
				if (string.IsNullOrEmpty(text) || !File.Exists(text))
				{
					stringBuilder.AppendLine(string.Format(Localizer2.GetLocalizedString("535"), text));
					continue;
				}
				extension = Path.GetExtension(text);
				if (!AppHelpers.EqualsIgnoreCaseTrimmed(extension, ".chi") && !AppHelpers.EqualsIgnoreCaseTrimmed(extension, ".inp"))
				{
					stringBuilder.AppendLine(Localizer2.GetLocalizedString("615") + "\r\n\r\n" + text);
					continue;
				}
				if (AppHelpers.EqualsIgnoreCaseTrimmed(extension, ".chi"))
				{
					// A .chi name is mapped to the .inp beside it. All later duplicate checks and
					// the stored path use the .inp form.
					text = Path.ChangeExtension(text, ".inp");
				}
				baseName = Path.GetFileNameWithoutExtension(text);
				// When appending, a file that is the open project's own input (same name and
				// folder) is reported as a duplicate. After a replace, the main scenario is
				// re-added by EnsureMainScenario instead.
				if (!replaceExisting && AppHelpers.EqualsIgnoreCaseTrimmed(baseName, ProjectName) && AppHelpers.EqualsIgnoreCaseTrimmed(Path.GetDirectoryName(text), Path.GetDirectoryName(InputFilePath)))
				{
					stringBuilder.AppendLine(string.Format(input, baseName));
					continue;
				}
				// Linear search. The list has no index, and a match is case-insensitive and
				// trimmed.
				for (num = 0; num < Scenarios.Count && !AppHelpers.EqualsIgnoreCaseTrimmed(text, Scenarios[num].InputPath); num++)
				{
				}
				if (num >= Scenarios.Count)
				{
					ProjectScenario item = new ProjectScenario(text, true);
					Scenarios.Add(item);
				}
				else
				{
					stringBuilder.AppendLine(string.Format(input, baseName));
				}
			}
		}
		catch (Exception e)
		{
			stringBuilder.AppendLine(AppHelpers.GetExceptionDetails(e));
		}
		finally
		{
			// Runs even after an exception, so the main scenario is always present, output files
			// are registered and collected messages are shown.
			EnsureMainScenario(true);
			RegisterOutputFiles();
			mainForm.GetContext().method_15();
			if (num3 < mainForm.gclass1_0.Scenarios.Count)
			{
				mainForm.ResetStatusDetails();
				RefreshLinkedScenarios();
			}
			if (stringBuilder.Length > 0)
			{
				mainForm.WriteLogMessage(stringBuilder.ToString(), AppConstants.ApplicationTitle);
			}
		}
	}

	internal void RefreshLinkedScenarios()
	{
		if (Scenarios == null || Scenarios.Count == 0)
		{
			return;
		}
		// With a single scenario that is the project itself there is nothing to link, so that
		// project's scenario section is emptied instead of rewritten.
		if (Scenarios.Count == 1 && Scenarios[0].gclass1_0 != null && AppHelpers.EqualsIgnoreCaseTrimmed(Scenarios[0].InputPath, Scenarios[0].gclass1_0.InputFilePath))
		{
			ProjectFile.ClearScenarioFile(Scenarios[0].gclass1_0.IniFilePath);
			return;
		}
		for (int i = 0; i < Scenarios.Count; i++)
		{
			RefreshScenarioChain(Scenarios[i]);
		}
	}

	private void RefreshScenarioChain(ProjectScenario scenario)
	{
		try
		{
			// Swaps this project's scenario list into the linked scenario only while it saves,
			// then puts the scenario's own list back. SaveScenarios catches its own exceptions, so
			// the restore line is always reached after it.
			List<ProjectScenario> previousScenarios = scenario.gclass1_0.Scenarios;
			scenario.gclass1_0.Scenarios = Scenarios;
			scenario.gclass1_0.SaveScenarios();
			scenario.gclass1_0.Scenarios = previousScenarios;
		}
		catch
		{
		}
	}

	internal void SaveScenarios()
	{
		try
		{
			if (!string.IsNullOrEmpty(IniFilePath) && File.Exists(IniFilePath))
			{
				IniFile iniFile = new IniFile(IniFilePath);
				// The section is cleared before writing, so scenarios that were removed do not
				// survive. Keys are written quoted ("Scenarios0", "Scenarios1", ...), which
				// selects the quoted format in LoadScenarios. Nothing is written if the settings
				// file does not exist yet.
				iniFile.method_2("Scenarios");
				for (int i = 0; i < Scenarios.Count; i++)
				{
					iniFile.method_3("Scenarios", "\"Scenarios" + i + "\"", Scenarios[i].BuildSummaryLine);
				}
			}
		}
		catch
		{
		}
	}

	internal string GetScenarioTsbPath(string path)
	{
		if (string.IsNullOrEmpty(path))
		{
			return null;
		}
		if (path.EndsWith("2D cells.mem"))
		{
			path = GetOutputPath("2D cells") + ".tsb";
		}
		else
		{
			path = Path.Combine(Path.GetDirectoryName(path), ProjectName + "." + Path.GetFileNameWithoutExtension(path) + ".tsb");
		}
		return path;
	}

	internal string GetScenarioBaseName(string path)
	{
		if (string.IsNullOrEmpty(path))
		{
			return null;
		}
		string fileNameWithoutExtension = Path.GetFileNameWithoutExtension(path);
		// Text before the last dot of the file name. For example, Model.Run1.tsb gives Model.
		// Returns null when the name has no dot or starts with one.
		int num = fileNameWithoutExtension.LastIndexOf(".");
		if (num > 0)
		{
			return fileNameWithoutExtension.Substring(0, num);
		}
		return null;
	}

	internal string GetScenarioSuffix(string path)
	{
		if (mainForm.IsSwmmEngine() && mainForm.method_10().bool_4)
		{
			string scenarioName = GetScenarioBaseName(path);
			if (TryGetScenarioByName(scenarioName, out var scenario))
			{
				return " " + scenario.method_4();
			}
		}
		return string.Empty;
	}

	internal string GetCurrentScenarioName()
	{
		string name = ProjectName;
		if (TryGetScenarioByPath(mainForm.gclass1_0.InputFilePath, out var scenario))
		{
			name = scenario.method_4();
		}
		return name;
	}

	internal string GetScenarioNameForFile(string path)
	{
		string fileName = Path.ChangeExtension(path, ".inp");
		string result = Path.GetFileNameWithoutExtension(fileName);
		if (TryGetScenarioByPath(fileName, out var scenario))
		{
			result = scenario.method_4();
		}
		return result;
	}

	internal static void ClearScenarioFile(string iniPath)
	{
		try
		{
			if (string.IsNullOrEmpty(iniPath) || !File.Exists(iniPath))
			{
				return;
			}
			IniFile iniFile = new IniFile(iniPath);
			iniFile.method_2("Scenarios");
		}
		catch (Exception ex)
		{
			AppHelpers.ShowErrorDialog(ex, null);
		}
	}

	internal void LoadScenarios(bool bFromNsbFile)
	{
		try
		{
			IniFile iniFile = new IniFile(IniFilePath);
			List<string> list = iniFile.method_0("Scenarios", 327670L);
			char[] separator = new char[1] { '=' };
			char[] separator2 = new char[1] { ',' };
			if (Scenarios == null)
			{
				Scenarios = new List<ProjectScenario>();
			}
			else
			{
				Scenarios.Clear();
			}
			string[] array2;
			ProjectScenario scenario;
			int num;
			int num2;
			ProgressCounter progress = new ProgressCounter(Localizer2.GetLocalizedString("10646"), list.Count, true);
			for (int i = 0; i < list.Count; i++)
			{
				progress.Increment(1);
				try
				{
					string input = list[i];
					// Unquoted lines use the form key=path,header[,footer]. They are accepted only
					// if the path exists and at least the header flag is present.
					if (!input.StartsWith("\""))
					{
						string[] array;
						array = list[i].Split(separator);
						if (array.Length != 2)
						{
							continue;
						}
						array = array[1].Split(separator2);
						if (array.Length < 2 || !File.Exists(array[0]))
						{
							continue;
						}
						scenario = new ProjectScenario(array[0], bFromNsbFile);
						// Duplicate paths keep their first occurrence. Later copies are discarded
						// along with their flags.
						for (num2 = 0; num2 < Scenarios.Count && !AppHelpers.EqualsIgnoreCaseTrimmed(scenario.InputPath, Scenarios[num2].InputPath); num2++)
						{
						}
						if (num2 >= Scenarios.Count)
						{
							scenario.ShowHeader = AppHelpers.ToBoolOrFalse(array[1]);
							if (array.Length == 3)
							{
								scenario.ShowFooter = AppHelpers.ToBoolOrFalse(array[2]);
							}
							else
							{
								scenario.ShowFooter = false;
							}
							Scenarios.Add(scenario);
						}
						continue;
					}
					// Quoted lines use the form "Scenarios0"="C:\m\a.inp",True,False,Name. The key
					// quote, the opening value quote and the closing quote followed by a comma are
					// located in turn. A missing piece skips the line. This form does not check
					// that the file exists.
					input = input.Substring(1);
					num = input.IndexOf("\"=");
					if (num <= 0)
					{
						continue;
					}
					input = input.Substring(num + 1);
					num = input.IndexOf("\"");
					if (num <= 0)
					{
						continue;
					}
					input = input.Substring(num + 1);
					num = input.IndexOf("\",");
					if (num <= 0)
					{
						continue;
					}
					string scenarioPath = input.Substring(0, num);
					input = input.Substring(num + 2);
					scenario = new ProjectScenario(scenarioPath, bFromNsbFile);
					for (num2 = 0; num2 < Scenarios.Count && !AppHelpers.EqualsIgnoreCaseTrimmed(scenario.InputPath, Scenarios[num2].InputPath); num2++)
					{
					}
					if (num2 >= Scenarios.Count)
					{
						array2 = input.Split(separator2);
						scenario.ShowHeader = AppHelpers.ToBoolOrFalse(array2[0]);
						if (array2.Length >= 2)
						{
							scenario.ShowFooter = AppHelpers.ToBoolOrFalse(array2[1]);
						}
						else
						{
							scenario.ShowFooter = false;
						}
						// The optional fourth field is passed to the scenario only when present
						// and non-empty.
						if (array2.Length >= 3 && !string.IsNullOrEmpty(array2[2]))
						{
							scenario.method_5(array2[2]);
						}
						Scenarios.Add(scenario);
					}
					continue;
				}
				catch
				{
				}
			}
			// The open project's own input is guaranteed to be in the list, at index 0 if it had
			// to be added. Whichever entry matches it is flagged dirty.
			EnsureMainScenario(bFromNsbFile);
			progress.Finish();
		}
		catch (Exception ex)
		{
			AppHelpers.ShowErrorDialog(ex, null);
		}
	}

	private void EnsureMainScenario(bool fromNsbFile)
	{
		int num;
		for (num = 0; num < Scenarios.Count && !AppHelpers.EqualsIgnoreCaseTrimmed(InputFilePath, Scenarios[num].InputPath); num++)
		{
		}
		// A null input path adds nothing, so the list can stay empty.
		if (num >= Scenarios.Count && InputFilePath != null)
		{
			Scenarios.Insert(0, new ProjectScenario(InputFilePath, fromNsbFile));
			Scenarios[0].IsDirty = true;
		}
		else if (num < Scenarios.Count)
		{
			Scenarios[num].IsDirty = true;
		}
	}

	internal static void LoadProfileSection(string path, PCSWMM.TBaseProject project)
	{
		try
		{
			if (!File.Exists(path) || project == null)
			{
				return;
			}
			List<string> list = new IniFile(path).method_0("PROFILES", 327670L);
			List<string> fields = new List<string>();
			int fieldCount = 0;
			for (int i = 0; i < list.Count; i++)
			{
				int num = list[i].IndexOf('=');
				if (num >= 0)
				{
					AppHelpers.SplitQuotedFields(list[i].Substring(num + 1).Trim(), ref fields, ref fieldCount);
					ProjectFile.ApplyProfileLinks(project, fields, fieldCount);
				}
			}
		}
		catch (Exception e)
		{
			AppHelpers.ShowErrorDialog(e, null);
		}
	}

	internal static void ApplyProfileLines(List<string> lines, PCSWMM.TBaseProject project)
	{
		try
		{
			if (project != null && lines != null && lines.Count != 0)
			{
				List<string> list = new List<string>();
				int fieldCount = 0;
				for (int i = 0; i < lines.Count; i++)
				{
					int num = lines[i].IndexOf('=');
					if (num >= 0)
					{
						AppHelpers.SplitQuotedFields(lines[i].Substring(num + 1).Trim(), ref list, ref fieldCount);
						ProjectFile.ApplyProfileLinks(project, list, fieldCount);
					}
				}
			}
		}
		catch (Exception e)
		{
			AppHelpers.ShowErrorDialog(e, null);
		}
	}

	//
	// 摘要:
	//     Save the profile input data lines to the customized profile lines, and update
	//     the existing profile data lines.
	private static void ApplyProfileLinks(PCSWMM.TBaseProject project, List<string> fields, int fieldCount)
	{
		// A line needs a name and at least one link. Only the first fieldCount entries of the
		// reused list belong to the current line.
		if (fieldCount < 2)
		{
			return;
		}
		string text = fields[0].Trim();
		PCSWMM.User_Controls.TProfileFavorite profile;
		if (!project.Profiles.ContainsKey(text))
		{
			profile = new PCSWMM.User_Controls.TProfileFavorite(text);
			project.Profiles.Add(profile.Name, profile);
			// A new profile starts with no links. An existing one has the new links appended to
			// the ones it already has.
			text = string.Empty;
		}
		else
		{
			project.Profiles.TryGetValue(text, out profile);
			text = profile.ProfileLinks;
		}
		for (int i = 1; i < fieldCount; i++)
		{
			if (i == 1 && string.IsNullOrEmpty(text))
			{
				text = fields[i];
			}
			else
			{
				// Links are stored as one string separated by carriage returns.
				text = text + "\r" + fields[i];
			}
		}
		profile.ProfileLinks = text;
	}

	internal static void LoadSavedProfiles(string path, PCSWMM.TBaseProject project)
	{
		if (File.Exists(path))
		{
			IniFile iniFile = new IniFile(path);
			ProjectFile.ApplyProfileProperties(iniFile.method_0("Saved Profiles", 327670L), project);
		}
	}

	internal static void ApplyProfileProperties(List<string> lines, PCSWMM.TBaseProject project)
	{
		try
		{
			if (project != null && lines != null)
			{
				for (int i = 0; i < lines.Count; i++)
				{
					int num = lines[i].IndexOf('=');
					if (num < 0)
					{
						continue;
					}
					string input = lines[i].Substring(num + 1);
					num = input.IndexOf('=');
					// The value must itself hold name=properties. A line with no second '=' or
					// nothing after it is skipped.
					if (num < 0 || num == input.Length - 1)
					{
						continue;
					}
					string text = input.Substring(0, num);
					input = input.Substring(num + 1);
					// Profiles named here but not yet known are created, so their properties can
					// be applied.
					if (!project.Profiles.ContainsKey(text))
					{
						PCSWMM.User_Controls.TProfileFavorite tprofileFavorite = new PCSWMM.User_Controls.TProfileFavorite(text);
						project.Profiles.Add(tprofileFavorite.Name, tprofileFavorite);
					}
					project.Profiles.TryGetValue(text, out var value);
					value.Properties.method_15(input, value);
				}
			}
		}
		catch (Exception e)
		{
			AppHelpers.ShowErrorDialog(e, null);
		}
	}

	private void RefreshSelectedNames(string names)
	{
		SelectedNames.Clear();
		PCSWMM.TBaseProject tbaseProject = mainForm.GetActiveProject();
		if (tbaseProject == null)
		{
			return;
		}
		// An empty saved list means every profile's own selection is used. A non-empty list
		// replaces them.
		if (string.IsNullOrEmpty(names))
		{
			foreach (PCSWMM.User_Controls.TProfileFavorite value in tbaseProject.Profiles.Values)
			{
				value.CollectGroups(SelectedNames);
			}
		}
		else
		{
			ProjectFile.ParseNameList(SelectedNames, names);
		}
		// The help entry is always selected, whatever was saved.
		if (!SelectedNames.ContainsKey(FormMain.HelpCaption()))
		{
			SelectedNames.Add(FormMain.HelpCaption(), value: true);
		}
	}

	private static void ParseNameList(Dictionary<string, bool> target, string names)
	{
		char[] separator = new char[1] { '\t' };
		string[] array = names.Split(separator, StringSplitOptions.RemoveEmptyEntries);
		foreach (string text in array)
		{
			if (!target.ContainsKey(text))
			{
				target.Add(text, value: true);
			}
		}
	}

	private static void RefreshSelectedLayers(string names)
	{
		FormMain formMain = AppContext.MainForm;
		formMain.method_27().Clear();
		if (string.IsNullOrEmpty(names))
		{
			foreach (FavoriteTable value in formMain.GetDefaultSettings().Values)
			{
				value.CollectGroups(formMain.method_27());
			}
		}
		else
		{
			ProjectFile.ParseNameList(formMain.method_27(), names);
		}
		if (!formMain.method_27().ContainsKey(FormMain.HelpCaption()))
		{
			formMain.method_27().Add(FormMain.HelpCaption(), value: true);
		}
	}

	internal PCSWMM.TProject BuildProject()
	{
		ProjectInputReader reader = new ProjectInputReader(mainForm);
		if (TryReadSwmmVersion())
		{
			reader.SetSwmmVersion(swmmVersion);
		}
		reader.LoadFile(InputFilePath, null);
		return reader.Project();
	}

	private static void RefreshSelectedProfiles(string names)
	{
		FormMain formMain = AppContext.MainForm;
		if (string.IsNullOrEmpty(names))
		{
			foreach (GraphFavorite value in formMain.method_26().Values)
			{
				value.CollectGroups(formMain.method_28());
			}
		}
		else
		{
			ProjectFile.ParseNameList(formMain.method_28(), names);
		}
		if (!formMain.method_28().ContainsKey(FormMain.HelpCaption()))
		{
			formMain.method_28().Add(FormMain.HelpCaption(), value: true);
		}
	}

	private void SaveAuthors(IniFile iniFile)
	{
		try
		{
			if (authors == null)
			{
				authors = new List<AuthorEntry>();
			}
			// Authors are merged case-insensitively, keeping the entry with the latest time. The
			// current user's entries are dropped here.
			Dictionary<string, AuthorEntry> dictionary = new Dictionary<string, AuthorEntry>(StringComparer.InvariantCultureIgnoreCase);
			for (int i = 0; i < authors.Count; i++)
			{
				AuthorEntry author = authors[i];
				if (string.IsNullOrEmpty(author.userName) || AppHelpers.EqualsIgnoreCaseTrimmed(author.userName, FormMain.string_48))
				{
					continue;
				}
				if (dictionary.ContainsKey(author.userName))
				{
					dictionary.TryGetValue(author.userName, out var value);
					if (value.savedAt < author.savedAt)
					{
						dictionary[author.userName] = author;
					}
				}
				else
				{
					dictionary.Add(author.userName, author);
				}
			}
			authors.Clear();
			foreach (AuthorEntry value2 in dictionary.Values)
			{
				authors.Add(value2);
			}
			// The current user is appended last with the current time. GetLastAuthor relies on
			// this order. A blank user name adds nothing.
			AuthorEntry item = new AuthorEntry
			{
				userName = FormMain.string_48,
				savedAt = DateTime.Now
			};
			if (!string.IsNullOrWhiteSpace(item.userName))
			{
				authors.Add(item);
			}
			for (int j = 0; j < authors.Count; j++)
			{
				iniFile.method_3("Authors", "Author" + j, authors[j].ToIniEntry());
			}
		}
		catch (Exception ex)
		{
			Console.Write("Error in chi.SaveAuthors:" + ex.Message);
		}
	}

	internal void LoadAuthors()
	{
		IniFile iniFile = new IniFile(IniFilePath);
		if (authors == null)
		{
			authors = new List<AuthorEntry>();
		}
		else
		{
			authors.Clear();
		}
		List<string> list = iniFile.method_0("Authors", 327670L);
		if (list == null || list.Count == 0)
		{
			return;
		}
		for (int i = 0; i < list.Count; i++)
		{
			string text = list[i];
			if (!string.IsNullOrEmpty(text))
			{
				int num = text.IndexOf('=');
				if (num >= 0 && num != text.Length - 1)
				{
					text = text.Substring(num + 1);
					ParseAuthorEntry(text);
				}
			}
		}
	}

	private void ParseAuthorEntry(string entry)
	{
		char[] separator = new char[1] { ',' };
		string[] array = entry.Split(separator, StringSplitOptions.RemoveEmptyEntries);
		// Entries must be exactly name,OA-date. A name containing a comma, or an unparsable
		// number, drops the entry.
		if (array.Length != 2)
		{
			return;
		}
		try
		{
			double d = Convert.ToDouble(array[1]);
			AuthorEntry item = new AuthorEntry
			{
				userName = array[0],
				savedAt = DateTime.FromOADate(d)
			};
			authors.Add(item);
		}
		catch
		{
		}
	}

	internal AuthorEntry GetLastAuthor()
	{
		if (authors != null && authors.Count != 0)
		{
			// This is the entry appended last by SaveAuthors, not necessarily the one with the
			// latest time after loading.
			return authors[authors.Count - 1];
		}
		return null;
	}

	public DateTime GetTimestamp()
	{
		return lastAnimationTime;
	}

	internal void SetTimestamp(DateTime value)
	{
		lastAnimationTime = value;
	}

	internal bool TryGetScenarioByPath(string path, out ProjectScenario scenario)
	{
		scenario = null;
		if (Scenarios == null)
		{
			return false;
		}
		int num;
		for (num = 0; num < Scenarios.Count && !AppHelpers.EqualsIgnoreCaseTrimmed(Scenarios[num].InputPath, path); num++)
		{
		}
		if (num >= Scenarios.Count)
		{
			return false;
		}
		scenario = Scenarios[num];
		return true;
	}

	internal bool TryGetScenarioByName(string name, out ProjectScenario scenario)
	{
		scenario = null;
		if (Scenarios == null || string.IsNullOrEmpty(name))
		{
			return false;
		}
		int num;
		for (num = 0; num < Scenarios.Count && !AppHelpers.EqualsIgnoreCaseTrimmed(Scenarios[num].gclass1_0.ProjectName, name); num++)
		{
		}
		if (num >= Scenarios.Count)
		{
			return false;
		}
		scenario = Scenarios[num];
		return true;
	}

	internal void AddScenarioIfMissing(string path)
	{
		int num;
		for (num = 0; num < Scenarios.Count && !AppHelpers.EqualsIgnoreCaseTrimmed(Scenarios[num].gclass1_0.InputFilePath, path); num++)
		{
		}
		if (num >= Scenarios.Count)
		{
			Scenarios.Add(new ProjectScenario(path, false));
		}
	}

	private static void SaveSelectedNames(IniFile iniFile, Dictionary<string, bool> names, string key)
	{
		string text = string.Empty;
		foreach (string name in names.Keys)
		{
			// Each name is prefixed with a tab, so the value starts with one. ParseNameList drops
			// the resulting empty entry.
			text = text + "\t" + name;
		}
		iniFile.method_3("General", key, text);
	}

	private void SaveSummaryItems()
	{
		int num;
		if (SummaryItems.Count > 0)
		{
			for (num = 0; num < SummaryItems.Count; num++)
			{
				string record = SummaryItems[num].ToString();
				AddRecord(27, num.ToString(), record);
			}
		}
		if (SummaryFilterGroups.Values.Count <= 0)
		{
			return;
		}
		int num2 = 0;
		foreach (PageCache value in SummaryFilterGroups.Values)
		{
			for (num = 0; num < value.Entries.Count; num++)
			{
				string record = value.Entries[num].ToString();
				// Filter records use one counter across all groups, so keys stay unique within
				// record type 28.
				AddRecord(28, num2.ToString(), record);
				num2++;
			}
		}
	}

	//
	// 摘要:
	//     Load the customized filters and stats from the project settings file.
	internal bool LoadSummaryItems()
	{
		List<string> list = RealtimeRunManager.ReadSection(IniFilePath, "Custom Summary Items");
		// True if either section held any lines, even if no line parsed into an item.
		bool result = list != null && list.Count > 0;
		ParseSummaryItems(list);
		list = RealtimeRunManager.ReadSection(IniFilePath, "Summary Filters");
		ParseSummaryFilters(list);
		if (list != null && list.Count > 0)
		{
			result = true;
		}
		return result;
	}

	private void ParseSummaryItems(List<string> lines)
	{
		if (lines == null || lines.Count <= 0)
		{
			return;
		}
		char[] separator = new char[1] { ';' };
		for (int i = 0; i < lines.Count; i++)
		{
			string text = lines[i];
			int num = text.IndexOf('=');
			if (num <= 0 || num >= text.Length - 1)
			{
				continue;
			}
			text = text.Substring(num + 1);
			string[] array = text.Split(separator, StringSplitOptions.RemoveEmptyEntries);
			// The four-field form ignores its first field. Both forms drop entries whose layer
			// type is not valid.
			if (array.Length == 4)
			{
				num = AppHelpers.ToIntOrZero(array[1]);
				if (mainForm.IsValidLayerType(num))
				{
					Entry item = new Entry(num, array[2], array[3]);
					SummaryItems.Add(item);
				}
			}
			else if (array.Length == 3)
			{
				num = AppHelpers.ToIntOrZero(array[0]);
				if (mainForm.IsValidLayerType(num))
				{
					Entry item = new Entry(num, array[1], array[2]);
					SummaryItems.Add(item);
				}
			}
		}
	}

	private void ParseSummaryFilters(List<string> lines)
	{
		try
		{
			if (lines == null)
			{
				return;
			}
			char[] separator = new char[1] { ';' };
			for (int i = 0; i < lines.Count; i++)
			{
				string text = lines[i];
				int num = text.IndexOf('=');
				if (num <= 0 || num >= text.Length - 1)
				{
					continue;
				}
				text = text.Substring(num + 1);
				string[] array = text.Split(separator, StringSplitOptions.RemoveEmptyEntries);
				// Three fields are group;a;b. Five fields are group;?;layer type;a;b, and those
				// entries are also added to the summary items when no equal item exists.
				if (array.Length == 3)
				{
					PageCache value;
					if (SummaryFilterGroups.ContainsKey(array[0]))
					{
						SummaryFilterGroups.TryGetValue(array[0], out value);
					}
					else
					{
						value = new PageCache(array[0]);
						SummaryFilterGroups.Add(value.Name, value);
					}
					Entry item = new Entry(array[1], array[2]);
					value.AddEntry(item);
					continue;
				}
				if (array.Length == 5)
				{
					PageCache value2;
					if (SummaryFilterGroups.ContainsKey(array[0]))
					{
						SummaryFilterGroups.TryGetValue(array[0], out value2);
					}
					else
					{
						value2 = new PageCache(array[0]);
						SummaryFilterGroups.Add(value2.Name, value2);
					}
					num = AppHelpers.ToIntOrZero(array[2]);
					if (mainForm.IsValidLayerType(num))
					{
						Entry entry = new Entry(num, array[3], array[4]);
						int num2;
						for (num2 = 0; num2 < SummaryItems.Count && !entry.IsSameAs(SummaryItems[num2]); num2++)
						{
						}
						if (num2 >= SummaryItems.Count)
						{
							SummaryItems.Add(entry);
						}
						value2.AddEntry(entry);
					}
				}
			}
			foreach (PageCache value3 in SummaryFilterGroups.Values)
			{
				// A group holding more entries than there are summary items must contain repeats,
				// so it is deduplicated.
				if (value3.Entries.Count > SummaryItems.Count)
				{
					value3.RemoveDuplicates();
				}
			}
		}
		catch (Exception e)
		{
			AppHelpers.ShowErrorDialog(e, null);
		}
	}

	private void LoadStatusTexts(Func<string, string, string> readValue)
	{
		try
		{
			DetailBookmarkText = readValue("Detail Bookmark", "");
			DetailScenarioText = readValue("Detail Scenario", "");
			DetailStyleText = readValue("Detail Style", "Full");
			StatusBookmarkText = readValue("Status Bookmark", "");
			StatusScenarioText = readValue("Status Scenario", "");
			StatusStyleText = readValue("Status Style", "Full");
		}
		catch (Exception e)
		{
			AppHelpers.ShowErrorDialog(e, null);
		}
	}

	internal bool HasActiveScenario(bool checkFooter)
	{
		try
		{
			for (int i = 0; i < Scenarios.Count; i++)
			{
				// The open project's own scenario never counts. Only linked scenarios are checked
				// for the header or footer flag.
				if (AppHelpers.EqualsIgnoreCaseTrimmed(Scenarios[i].InputPath, InputFilePath))
				{
					continue;
				}
				if (checkFooter)
				{
					if (Scenarios[i].ShowFooter)
					{
						return true;
					}
				}
				else if (Scenarios[i].ShowHeader)
				{
					return true;
				}
			}
		}
		catch (Exception e)
		{
			AppHelpers.ShowErrorDialog(e, null);
		}
		return false;
	}

	internal void RequestRefresh()
	{
		RefreshPending = true;
		mainForm.ProjectCtrl.method_49();
	}

	private static string PrepareLayerFile(IGIS_Viewer viewer, string path, StringBuilder errors, ProjectFile project, Dictionary<string, string> existingLayers, Dictionary<string, string> layerNames)
	{
		FormMain formMain = AppContext.MainForm;
		string directoryName = Path.GetDirectoryName(path);
		// A bare name with no folder refers to a built-in layer. Those are shown rather than
		// opened from disk. Unknown bare names fall through to the file checks.
		if (string.IsNullOrEmpty(directoryName))
		{
			if (viewer == null)
			{
				return path;
			}
			string text = Path.GetFileNameWithoutExtension(path);
			if (formMain.IsKnownLayerName(text))
			{
				if (formMain.IsEpanetEngine())
				{
					formMain.LayerSynchronizer.method_14(formMain.GetLayerNameIndex(text));
				}
				else
				{
					formMain.LayerSynchronizer.method_13(formMain.GetLayerNameIndex(text));
				}
				return path;
			}
			if (text == "ARM Subcatchments")
			{
				formMain.gclass1_0.ShowLayerSelection();
				return path;
			}
			if (text == "2D cells")
			{
				ProjectFile.ShowGridCells(project);
				return path;
			}
		}
		if (!string.IsNullOrEmpty(directoryName))
		{
			ProjectFile.ResolveRelativePath(project, ref path);
		}
		if (!File.Exists(path))
		{
			errors.Append(string.Format(Localizer2.GetLocalizedString("376") + "\r\n", path));
			return null;
		}
		// Any .fld file beside the layer is deleted before the layer is opened.
		string fieldFilePath = path + ".fld";
		if (File.Exists(fieldFilePath))
		{
			File.Delete(fieldFilePath);
		}
		if (AppHelpers.EqualsIgnoreCaseTrimmed(Path.GetExtension(path), ".mdb"))
		{
			if (viewer != null)
			{
				formMain.OpenSqlLayer(path, null);
			}
			return path;
		}
		if (viewer == null)
		{
			return path;
		}
		TGIS_Layer tGIS_Layer = TGIS_Utils.GisCreateLayer(Path.GetFileNameWithoutExtension(path), path);
		if (tGIS_Layer == null)
		{
			return null;
		}
		// A layer already in the viewer is kept as is if its path was listed as existing.
		// Otherwise the old copy is removed and it is loaded again.
		if (existingLayers != null && existingLayers.Count > 0 && viewer.Get(tGIS_Layer.Name) != null)
		{
			if (existingLayers.ContainsKey(path))
			{
				existingLayers.Remove(path);
				return path;
			}
			viewer.Delete(tGIS_Layer.Name);
		}
		if (!formMain.ResolveLayerDuplicate(ref tGIS_Layer))
		{
			return path;
		}
		tGIS_Layer.ReadConfig();
		formMain.AddLayerMarshalled(viewer, tGIS_Layer, false);
		if (layerNames != null && layerNames.Count > 0 && layerNames.ContainsKey(tGIS_Layer.Name))
		{
			layerNames.TryGetValue(tGIS_Layer.Name, out var value);
			layerNames.Remove(tGIS_Layer.Name);
			existingLayers.Remove(value);
		}
		if (string.IsNullOrEmpty(tGIS_Layer.Caption))
		{
			tGIS_Layer.Caption = tGIS_Layer.Name;
		}
		// Each layer path is recorded once.
		if (project != null && project.LayerPaths.IndexOf(tGIS_Layer.Path) < 0)
		{
			project.LayerPaths.Add(tGIS_Layer.Path);
		}
		TGIS_LayerVector tGIS_LayerVector = tGIS_Layer as TGIS_LayerVector;
		if (tGIS_LayerVector != null && project != null)
		{
			ProjectFile.ApplyDefaultShapeType(tGIS_LayerVector);
		}
		return path;
	}

	internal static void ResolveRelativePath(ProjectFile project, ref string path)
	{
		try
		{
			// UNC and drive-letter paths are left alone. Other relative paths get the base
			// directory prepended directly, with no separator inserted, so the base must end with
			// one.
			if (ProjectFile.IsValidLayerPath(path) || path.Length <= 1)
			{
				return;
			}
			if (path[0] == '\\' && path[1] == '\\')
			{
				return;
			}
			if (path[1] != ':' && project != null)
			{
				path = project.BaseDirectory + path;
			}
		}
		catch
		{
		}
	}

	internal void ShowLayerSelection()
	{
		SubcatchmentLayer layer = new SubcatchmentLayer(ProjectFile.GetAllLayerItems().ToArray(), this);
		TGIS_Layer tGIS_Layer = VectorLayerExtensions.FindLayerByName(AppContext.MainForm.tgis_ViewerWnd_0, AppConstants.ObjectTypeNames[0]);
		if (tGIS_Layer != null)
		{
			layer.CS = tGIS_Layer.CS;
		}
		// The layer gets the converted subcatchments its table holds, which setUp adds.
		ReadDatabaseTable(GetTableName(layer.Name), layer.LoadTable);
		AppContext.MainForm.AddLayerWithRefresh(layer, false);
	}

	internal static List<FieldCatalog.FieldDefinition> GetAllLayerItems()
	{
		List<FieldCatalog.FieldDefinition> list = RunoffOptions.GetSelectedFields();
		list.AddRange(RunoffOptions.FieldDefinitions());
		list.AddRange(RunoffOptions.TotalDefinitions());
		return list;
	}

	internal static void ShowGridCells(ProjectFile project = null)
	{
		SubcatchmentLayer layer = new SubcatchmentLayer(MeshBuilder.NodeFields(), null);
		// A project being opened hands the layer the cells its database holds, which setUp adds.
		project?.ReadDatabaseTable(project.GetTableName(layer.Name), layer.LoadTable);
		AppContext.MainForm.AddLayerWithRefresh(layer, false);
	}

	private void LoadStatusTextsFromFile()
	{
		ProjectFile.StatusTextProvider provider = new ProjectFile.StatusTextProvider();
		provider.gclass33_0 = new IniFile(IniFilePath);
		ApplyStatusTexts(provider.method_0, provider.method_1);
	}

	private void ApplyStatusTexts(Func<string, string, string> readValue, Func<string, string> readList)
	{
		try
		{
			double extentSize = ComputeExtentSize(mainForm.tgis_ViewerWnd_0.VisibleExtent);
			mainForm.method_9().LoadSettings(readValue, extentSize);
			mainForm.method_9().LoadLayerOptions(readList, (string name) => name != "Soils");
		}
		catch (Exception e)
		{
			AppHelpers.ShowErrorDialog(e, null);
		}
	}

	private void RegisterHandlers()
	{
		try
		{
			// A zero size is treated as not yet set. It is seeded from the current view, together
			// with the default of 45, before the handlers are registered.
			if (mainForm.method_9().Range == 0.0)
			{
				mainForm.method_9().Tilt = 45.0;
				mainForm.method_9().Range = ComputeExtentSize(mainForm.tgis_ViewerWnd_0.VisibleExtent);
			}
			mainForm.method_9().WriteSettings(this, 14);
			mainForm.method_9().WriteLayerOptions(this, 15, (string name) => name != "Soils");
		}
		catch (Exception e)
		{
			AppHelpers.ShowErrorDialog(e, null);
		}
	}

	/// <summary>
	/// Returns the larger side of the extent, converted to metres where the map unit calls for it,
	/// plus a third of margin and rounded to one decimal. For example, a 1000 by 600 extent in feet
	/// gives 1000 × 0.3048 = 304.8, then 304.8 × 1.33 = 405.384, which rounds to 405.4.
	/// </summary>
	internal double ComputeExtentSize(TGIS_Extent extent)
	{
		double num = extent.XMax - extent.XMin;
		double num2 = extent.YMax - extent.YMin;
		// The larger of width and height is used, so tall and wide extents are sized the same way.
		if (num < num2)
		{
			num = num2;
		}
		if (mainForm.genum0_0 == FieldCatalog.MapUnitKind.const_2 && mainForm.GetActiveProject() != null)
		{
			// Degree extents are scaled by the project's distance per degree. Without an active
			// project the value stays in degrees.
			num *= mainForm.GetActiveProject().MapDimension.XperDeg;
		}
		else if (mainForm.genum0_0 == FieldCatalog.MapUnitKind.const_0)
		{
			// Feet to metres.
			num *= 0.3048;
		}
		return Math.Round(num * 1.33, 1);
	}

	public void ResetDefaults()
	{
		LineColor = Color.Green.ToArgb();
		ResultsLoaded = false;
		LineStyle = "Dash";
		Opacity = 80;
	}
}
