/*
 * Keeps a project's list of scenario input files and reads and writes it, together with profiles,
 * authors, summary items and layer settings, in INI-style settings files. Scenarios are added from
 * a file selection or loaded from the "Scenarios" section. EnsureMainScenario then keeps the
 * project's own input file in the list, and RefreshLinkedScenarios copies the list into each
 * scenario's own settings file. Lookups match paths or project names ignoring case after trimming,
 * and each takes the first match. Profile, author and summary loaders fill the shared Profiles,
 * authors, SummaryItems and SummaryFilterGroups collections. The savers write the same formats
 * back out.
 */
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
		int scenarioIndex;
		int fileIndex;
		int countBefore;
		string baseName;
		string fileName;
		string extension;
		// One localized format string reports two cases: a file that is the project's own input,
		// and a file already in the list.
		string duplicateFormat = Localizer2.GetLocalizedString("2619");
		StringBuilder messages = new StringBuilder();
		// Output registrations are removed before the main form's scenario list is cleared;
		// RegisterOutputFiles in the finally block registers them again for the new list.
		if (replaceExisting)
		{
			RemoveOutputFilesFromList();
			mainForm.gclass1_0.Scenarios.Clear();
		}
		// This count is taken after any clearing, so the finally block can tell whether the main
		// form's list grew.
		countBefore = mainForm.gclass1_0.Scenarios.Count;
		try
		{
			bool directoryRecorded = false;
			for (fileIndex = 0; fileIndex < fileNames.Length; fileIndex++)
			{
				fileName = fileNames[fileIndex];
				// Only the first name's directory is recorded. It is stored before that file is
				// validated, so a first file that is later rejected still sets it.
				if (!directoryRecorded)
				{
					mainForm.locationPaths.SetPath(5, Path.GetDirectoryName(fileName));
					directoryRecorded = true;
				}
				// A missing file is reported and skipped; the loop goes on, so one bad name does
				// not stop the rest.
				if (string.IsNullOrEmpty(fileName) || !File.Exists(fileName))
				{
					messages.AppendLine(string.Format(Localizer2.GetLocalizedString("535"), fileName));
					continue;
				}
				extension = Path.GetExtension(fileName);
				// Only .chi and .inp extensions are accepted. They are compared ignoring case
				// after trimming.
				if (!AppHelpers.EqualsIgnoreCaseTrimmed(extension, ".chi") && !AppHelpers.EqualsIgnoreCaseTrimmed(extension, ".inp"))
				{
					messages.AppendLine(Localizer2.GetLocalizedString("615") + "\r\n\r\n" + fileName);
					continue;
				}
				if (AppHelpers.EqualsIgnoreCaseTrimmed(extension, ".chi"))
				{
					// A .chi selection stands for the input file of the same name, so
					// C:\p\Storm.chi becomes C:\p\Storm.inp before any further checks.
					fileName = Path.ChangeExtension(fileName, ".inp");
				}
				baseName = Path.GetFileNameWithoutExtension(fileName);
				// Only when appending: a file with the project's name in the project input's
				// directory is the project itself, and it is rejected.
				if (!replaceExisting && AppHelpers.EqualsIgnoreCaseTrimmed(baseName, ProjectName) && AppHelpers.EqualsIgnoreCaseTrimmed(Path.GetDirectoryName(fileName), Path.GetDirectoryName(InputFilePath)))
				{
					messages.AppendLine(string.Format(duplicateFormat, baseName));
					continue;
				}
				// Empty-bodied search: it stops at the first case-insensitive path match, or at
				// Count when there is none.
				for (scenarioIndex = 0; scenarioIndex < Scenarios.Count && !AppHelpers.EqualsIgnoreCaseTrimmed(fileName, Scenarios[scenarioIndex].InputPath); scenarioIndex++)
				{
				}
				if (scenarioIndex >= Scenarios.Count)
				{
					ProjectScenario item = new ProjectScenario(fileName, true);
					Scenarios.Add(item);
				}
				else
				{
					messages.AppendLine(string.Format(duplicateFormat, baseName));
				}
			}
		}
		catch (Exception e)
		{
			// An exception stops the remaining files. Its details join the other messages, and the
			// finally block still runs.
			messages.AppendLine(AppHelpers.GetExceptionDetails(e));
		}
		finally
		{
			// These steps run whether or not the loop failed. They put the main input back in the
			// list, register outputs again and update the selection.
			EnsureMainScenario(true);
			RegisterOutputFiles();
			mainForm.GetContext().UpdateSelectedIndex();
			// Status details and linked scenario files are refreshed only when the main form's
			// list grew.
			if (countBefore < mainForm.gclass1_0.Scenarios.Count)
			{
				mainForm.ResetStatusDetails();
				RefreshLinkedScenarios();
			}
			// All rejections are shown together as one log entry.
			if (messages.Length > 0)
			{
				mainForm.WriteLogMessage(messages.ToString(), AppConstants.ApplicationTitle);
			}
		}
	}

	/// <summary>
	/// Makes every scenario's own project list the same scenarios as this one, by writing this list
	/// into each scenario's settings file.
	/// </summary>
	internal void RefreshLinkedScenarios()
	{
		if (Scenarios == null || Scenarios.Count == 0)
		{
			return;
		}
		// A single scenario that is its own project's input means no other scenarios are left, so
		// its Scenarios section is deleted instead of rewritten.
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

	/// <summary>
	/// Swaps this project's list into the scenario's project, saves it there, then puts the
	/// scenario's own list back. An exception, such as a scenario with no project, is ignored so
	/// the other scenarios still get refreshed.
	/// </summary>
	private void RefreshScenarioChain(ProjectScenario scenario)
	{
		try
		{
			List<ProjectScenario> previousScenarios = scenario.gclass1_0.Scenarios;
			scenario.gclass1_0.Scenarios = Scenarios;
			scenario.gclass1_0.SaveScenarios();
			scenario.gclass1_0.Scenarios = previousScenarios;
		}
		catch
		{
		}
	}

	/// <summary>
	/// Writes nothing unless the settings file already exists. The section is deleted first so that
	/// no entry from a longer earlier list survives. Keys are quoted, as "Scenarios0", "Scenarios1"
	/// and so on, which is the quoted form LoadScenarios parses.
	/// </summary>
	internal void SaveScenarios()
	{
		try
		{
			if (!string.IsNullOrEmpty(IniFilePath) && File.Exists(IniFilePath))
			{
				IniFile iniFile = new IniFile(IniFilePath);
				iniFile.DeleteSection("Scenarios");
				for (int i = 0; i < Scenarios.Count; i++)
				{
					iniFile.WriteSetting("Scenarios", "\"Scenarios" + i + "\"", Scenarios[i].BuildSummaryLine);
				}
			}
		}
		catch
		{
		}
	}

	/// <summary>
	/// Builds a per-scenario .tsb path by prefixing the file's base name with the project name. For
	/// example, C:\p\Run2.out becomes C:\p\&lt;ProjectName&gt;.Run2.tsb. Paths ending in "2D
	/// cells.mem" (case-sensitive) use GetOutputPath("2D cells") plus ".tsb" instead. Returns null
	/// for a null or empty path.
	/// </summary>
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

	/// <summary>
	/// Reverses the prefixing of GetScenarioTsbPath by keeping everything before the last dot of
	/// the base name. For example, C:\p\Proj.Run2.tsb gives "Proj.Run2" and then "Proj". Returns
	/// null when there is no dot, or when the only dot comes first.
	/// </summary>
	internal string GetScenarioBaseName(string path)
	{
		if (string.IsNullOrEmpty(path))
		{
			return null;
		}
		string fileNameWithoutExtension = Path.GetFileNameWithoutExtension(path);
		int dotIndex = fileNameWithoutExtension.LastIndexOf(".");
		if (dotIndex > 0)
		{
			return fileNameWithoutExtension.Substring(0, dotIndex);
		}
		return null;
	}

	/// <summary>
	/// Returns a leading space plus the display name of the scenario whose project name matches the
	/// path's prefix. This happens only for the SWMM engine when the mesh builder's bool_4 is set.
	/// Otherwise it returns an empty string, so callers can append the result unconditionally.
	/// </summary>
	internal string GetScenarioSuffix(string path)
	{
		if (mainForm.IsSwmmEngine() && mainForm.GetMeshBuilder().bool_4)
		{
			string scenarioName = GetScenarioBaseName(path);
			if (TryGetScenarioByName(scenarioName, out var scenario))
			{
				return " " + scenario.DisplayName;
			}
		}
		return string.Empty;
	}

	internal string GetCurrentScenarioName()
	{
		// Falls back to the project name when the main form's current input is not a listed
		// scenario.
		string name = ProjectName;
		if (TryGetScenarioByPath(mainForm.gclass1_0.InputFilePath, out var scenario))
		{
			name = scenario.DisplayName;
		}
		return name;
	}

	internal string GetScenarioNameForFile(string path)
	{
		// Any related file is mapped to its .inp before lookup. For example, C:\p\Run2.rpt gives
		// "Run2" when it is not a scenario, or that scenario's display name when it is.
		string fileName = Path.ChangeExtension(path, ".inp");
		string result = Path.GetFileNameWithoutExtension(fileName);
		if (TryGetScenarioByPath(fileName, out var scenario))
		{
			result = scenario.DisplayName;
		}
		return result;
	}

	/// <summary>
	/// Errors are shown in a dialog rather than thrown; a missing or empty path does nothing.
	/// </summary>
	internal static void ClearScenarioFile(string iniPath)
	{
		try
		{
			if (string.IsNullOrEmpty(iniPath) || !File.Exists(iniPath))
			{
				return;
			}
			IniFile iniFile = new IniFile(iniPath);
			iniFile.DeleteSection("Scenarios");
		}
		catch (Exception ex)
		{
			AppHelpers.ShowErrorDialog(ex, null);
		}
	}

	/// <summary>
	/// Replaces the scenario list with the entries in the settings file. Two line formats are read.
	/// The unquoted form is key=path,header[,footer], as in S0=C:\p\a.inp,True,False. The quoted
	/// form is "key"="path",header,footer,name, written by SaveScenarios. In both forms the first
	/// entry for a path wins. A line that throws is skipped on its own. Afterwards the main input
	/// is put back at the front.
	/// </summary>
	internal void LoadScenarios(bool bFromNsbFile)
	{
		try
		{
			IniFile iniFile = new IniFile(IniFilePath);
			List<string> lines = iniFile.ReadSectionLines("Scenarios", 327670L);
			char[] separator = new char[1] { '=' };
			char[] separator2 = new char[1] { ',' };
			// The list object is reused when it exists, so other holders of the reference see the
			// reload.
			if (Scenarios == null)
			{
				Scenarios = new List<ProjectScenario>();
			}
			else
			{
				Scenarios.Clear();
			}
			string[] flagFields;
			ProjectScenario scenario;
			int position;
			int scenarioIndex;
			ProgressCounter progress = new ProgressCounter(Localizer2.GetLocalizedString("10646"), lines.Count, true);
			for (int i = 0; i < lines.Count; i++)
			{
				progress.Increment(1);
				try
				{
					string input = lines[i];
					if (!input.StartsWith("\""))
					{
						string[] parts;
						parts = lines[i].Split(separator);
						// A path containing '=' splits into more than two parts, and the line is
						// skipped.
						if (parts.Length != 2)
						{
							continue;
						}
						parts = parts[1].Split(separator2);
						// Unlike the quoted format, this one needs the file to exist on disk.
						if (parts.Length < 2 || !File.Exists(parts[0]))
						{
							continue;
						}
						scenario = new ProjectScenario(parts[0], bFromNsbFile);
						for (scenarioIndex = 0; scenarioIndex < Scenarios.Count && !AppHelpers.EqualsIgnoreCaseTrimmed(scenario.InputPath, Scenarios[scenarioIndex].InputPath); scenarioIndex++)
						{
						}
						if (scenarioIndex >= Scenarios.Count)
						{
							scenario.ShowHeader = AppHelpers.ToBoolOrFalse(parts[1]);
							if (parts.Length == 3)
							{
								scenario.ShowFooter = AppHelpers.ToBoolOrFalse(parts[2]);
							}
							else
							{
								scenario.ShowFooter = false;
							}
							Scenarios.Add(scenario);
						}
						continue;
					}
					// Trace for "Scenarios0"="C:\p\a.inp",True,False,Name. After dropping the
					// opening quote, the search for "= skips past the key. The next quote opens
					// the path. The text up to ", is the path C:\p\a.inp, and what remains is
					// True,False,Name.
					input = input.Substring(1);
					position = input.IndexOf("\"=");
					if (position <= 0)
					{
						continue;
					}
					input = input.Substring(position + 1);
					position = input.IndexOf("\"");
					if (position <= 0)
					{
						continue;
					}
					input = input.Substring(position + 1);
					position = input.IndexOf("\",");
					if (position <= 0)
					{
						continue;
					}
					string scenarioPath = input.Substring(0, position);
					input = input.Substring(position + 2);
					scenario = new ProjectScenario(scenarioPath, bFromNsbFile);
					for (scenarioIndex = 0; scenarioIndex < Scenarios.Count && !AppHelpers.EqualsIgnoreCaseTrimmed(scenario.InputPath, Scenarios[scenarioIndex].InputPath); scenarioIndex++)
					{
					}
					if (scenarioIndex >= Scenarios.Count)
					{
						// Flags are header, then optional footer, then an optional non-empty
						// display name. A missing footer means false.
						flagFields = input.Split(separator2);
						scenario.ShowHeader = AppHelpers.ToBoolOrFalse(flagFields[0]);
						if (flagFields.Length >= 2)
						{
							scenario.ShowFooter = AppHelpers.ToBoolOrFalse(flagFields[1]);
						}
						else
						{
							scenario.ShowFooter = false;
						}
						if (flagFields.Length >= 3 && !string.IsNullOrEmpty(flagFields[2]))
						{
							scenario.DisplayName = flagFields[2];
						}
						Scenarios.Add(scenario);
					}
					continue;
				}
				catch
				{
				}
			}
			EnsureMainScenario(bFromNsbFile);
			progress.Finish();
		}
		catch (Exception ex)
		{
			AppHelpers.ShowErrorDialog(ex, null);
		}
	}

	/// <summary>
	/// When the project's input file is absent and not null, it is inserted at index 0. When it is
	/// present, it stays where it is. Either way that entry is marked dirty.
	/// </summary>
	private void EnsureMainScenario(bool fromNsbFile)
	{
		int scenarioIndex;
		for (scenarioIndex = 0; scenarioIndex < Scenarios.Count && !AppHelpers.EqualsIgnoreCaseTrimmed(InputFilePath, Scenarios[scenarioIndex].InputPath); scenarioIndex++)
		{
		}
		if (scenarioIndex >= Scenarios.Count && InputFilePath != null)
		{
			Scenarios.Insert(0, new ProjectScenario(InputFilePath, fromNsbFile));
			Scenarios[0].IsDirty = true;
		}
		else if (scenarioIndex < Scenarios.Count)
		{
			Scenarios[scenarioIndex].IsDirty = true;
		}
	}

	/// <summary>
	/// Reads the PROFILES section. The text after each line's first '=' is split into quoted
	/// fields, where field 0 names a profile and the rest are its links. Lines without '=' are
	/// skipped. The field list and count are reused from line to line through ref.
	/// </summary>
	internal static void LoadProfileSection(string path, PCSWMM.TBaseProject project)
	{
		try
		{
			if (!File.Exists(path) || project == null)
			{
				return;
			}
			List<string> lines = new IniFile(path).ReadSectionLines("PROFILES", 327670L);
			List<string> fields = new List<string>();
			int fieldCount = 0;
			for (int i = 0; i < lines.Count; i++)
			{
				int equalsIndex = lines[i].IndexOf('=');
				if (equalsIndex >= 0)
				{
					AppHelpers.SplitQuotedFields(lines[i].Substring(equalsIndex + 1).Trim(), ref fields, ref fieldCount);
					ProjectFile.ApplyProfileLinks(project, fields, fieldCount);
				}
			}
		}
		catch (Exception e)
		{
			AppHelpers.ShowErrorDialog(e, null);
		}
	}

	/// <summary>
	/// Does the same work as LoadProfileSection, on lines already in memory; a null project or an
	/// empty list does nothing.
	/// </summary>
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
					int equalsIndex = lines[i].IndexOf('=');
					if (equalsIndex >= 0)
					{
						AppHelpers.SplitQuotedFields(lines[i].Substring(equalsIndex + 1).Trim(), ref list, ref fieldCount);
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
		if (fieldCount < 2)
		{
			return;
		}
		string profileName = fields[0].Trim();
		PCSWMM.User_Controls.TProfileFavorite profile;
		if (!project.Profiles.ContainsKey(profileName))
		{
			profile = new PCSWMM.User_Controls.TProfileFavorite(profileName);
			project.Profiles.Add(profile.Name, profile);
			profileName = string.Empty;
		}
		else
		{
			project.Profiles.TryGetValue(profileName, out profile);
			profileName = profile.ProfileLinks;
		}
		for (int i = 1; i < fieldCount; i++)
		{
			if (i == 1 && string.IsNullOrEmpty(profileName))
			{
				profileName = fields[i];
			}
			else
			{
				profileName = profileName + "\r" + fields[i];
			}
		}
		profile.ProfileLinks = profileName;
	}

	/// <summary>
	/// There is no exception handling here; ApplyProfileProperties handles only its own errors.
	/// </summary>
	internal static void LoadSavedProfiles(string path, PCSWMM.TBaseProject project)
	{
		if (File.Exists(path))
		{
			IniFile iniFile = new IniFile(path);
			ProjectFile.ApplyProfileProperties(iniFile.ReadSectionLines("Saved Profiles", 327670L), project);
		}
	}

	/// <summary>
	/// Each line has the form key=ProfileName=properties; the text after the second '=' goes to
	/// ReadSavedProfile. For example, P0=Main=... loads into profile "Main", which is created if
	/// missing. Lines with no second '=', or with nothing after it, are skipped.
	/// </summary>
	internal static void ApplyProfileProperties(List<string> lines, PCSWMM.TBaseProject project)
	{
		try
		{
			if (project != null && lines != null)
			{
				for (int i = 0; i < lines.Count; i++)
				{
					int equalsIndex = lines[i].IndexOf('=');
					if (equalsIndex < 0)
					{
						continue;
					}
					string input = lines[i].Substring(equalsIndex + 1);
					equalsIndex = input.IndexOf('=');
					if (equalsIndex < 0 || equalsIndex == input.Length - 1)
					{
						continue;
					}
					string profileName = input.Substring(0, equalsIndex);
					input = input.Substring(equalsIndex + 1);
					if (!project.Profiles.ContainsKey(profileName))
					{
						PCSWMM.User_Controls.TProfileFavorite tprofileFavorite = new PCSWMM.User_Controls.TProfileFavorite(profileName);
						project.Profiles.Add(tprofileFavorite.Name, tprofileFavorite);
					}
					project.Profiles.TryGetValue(profileName, out var value);
					value.Properties.ReadSavedProfile(input, value);
				}
			}
		}
		catch (Exception e)
		{
			AppHelpers.ShowErrorDialog(e, null);
		}
	}

	/// <summary>
	/// Clears and refills SelectedNames. An empty name string means every profile contributes its
	/// groups, and otherwise the tab-separated names are used. The help caption is always added,
	/// except when there is no active project; then the method returns with the set empty.
	/// </summary>
	private void RefreshSelectedNames(string names)
	{
		SelectedNames.Clear();
		PCSWMM.TBaseProject tbaseProject = mainForm.GetActiveProject();
		if (tbaseProject == null)
		{
			return;
		}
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
		if (!SelectedNames.ContainsKey(FormMain.HelpCaption()))
		{
			SelectedNames.Add(FormMain.HelpCaption(), value: true);
		}
	}

	/// <summary>
	/// Splits on tabs and drops empty entries. Each new name is added as true, and names already
	/// present are left as they are. For example, "\tA\tB\tA" adds A and B.
	/// </summary>
	private static void ParseNameList(Dictionary<string, bool> target, string names)
	{
		char[] separator = new char[1] { '\t' };
		string[] parts = names.Split(separator, StringSplitOptions.RemoveEmptyEntries);
		foreach (string name in parts)
		{
			if (!target.ContainsKey(name))
			{
				target.Add(name, value: true);
			}
		}
	}

	/// <summary>
	/// Follows the same pattern as RefreshSelectedNames, but for the main form's layer flags,
	/// filled from the default settings.
	/// </summary>
	private static void RefreshSelectedLayers(string names)
	{
		FormMain formMain = AppContext.MainForm;
		formMain.GetFlagsByName().Clear();
		if (string.IsNullOrEmpty(names))
		{
			foreach (FavoriteTable value in formMain.GetDefaultSettings().Values)
			{
				value.CollectGroups(formMain.GetFlagsByName());
			}
		}
		else
		{
			ProjectFile.ParseNameList(formMain.GetFlagsByName(), names);
		}
		if (!formMain.GetFlagsByName().ContainsKey(FormMain.HelpCaption()))
		{
			formMain.GetFlagsByName().Add(FormMain.HelpCaption(), value: true);
		}
	}

	internal PCSWMM.TProject BuildProject()
	{
		ProjectInputReader reader = new ProjectInputReader(mainForm);
		// The SWMM version is given to the reader only when it can be read, and before the file is
		// loaded.
		if (TryReadSwmmVersion())
		{
			reader.SetSwmmVersion(swmmVersion);
		}
		reader.LoadFile(InputFilePath, null);
		return reader.Project();
	}

	/// <summary>
	/// Unlike the other two refresh methods, this one does not clear the visibility set first, so
	/// names merge into the entries already there.
	/// </summary>
	private static void RefreshSelectedProfiles(string names)
	{
		FormMain formMain = AppContext.MainForm;
		if (string.IsNullOrEmpty(names))
		{
			foreach (GraphFavorite value in formMain.GetGraphFavorites().Values)
			{
				value.CollectGroups(formMain.GetVisibilityByName());
			}
		}
		else
		{
			ProjectFile.ParseNameList(formMain.GetVisibilityByName(), names);
		}
		if (!formMain.GetVisibilityByName().ContainsKey(FormMain.HelpCaption()))
		{
			formMain.GetVisibilityByName().Add(FormMain.HelpCaption(), value: true);
		}
	}

	/// <summary>
	/// Reduces the authors list to one entry per name (ignoring case), keeping the latest savedAt.
	/// Entries with empty names and entries for the current user are dropped. The current user is
	/// then appended with the current time when that name is not blank, so GetLastAuthor returns
	/// it. Entries are written as Author0, Author1 and so on. Errors go only to the console.
	/// </summary>
	private void SaveAuthors(IniFile iniFile)
	{
		try
		{
			if (authors == null)
			{
				authors = new List<AuthorEntry>();
			}
			Dictionary<string, AuthorEntry> latestByName = new Dictionary<string, AuthorEntry>(StringComparer.InvariantCultureIgnoreCase);
			for (int i = 0; i < authors.Count; i++)
			{
				AuthorEntry author = authors[i];
				if (string.IsNullOrEmpty(author.userName) || AppHelpers.EqualsIgnoreCaseTrimmed(author.userName, FormMain.userDisplayName))
				{
					continue;
				}
				if (latestByName.ContainsKey(author.userName))
				{
					latestByName.TryGetValue(author.userName, out var existing);
					if (existing.savedAt < author.savedAt)
					{
						latestByName[author.userName] = author;
					}
				}
				else
				{
					latestByName.Add(author.userName, author);
				}
			}
			authors.Clear();
			foreach (AuthorEntry latest in latestByName.Values)
			{
				authors.Add(latest);
			}
			AuthorEntry item = new AuthorEntry
			{
				userName = FormMain.userDisplayName,
				savedAt = DateTime.Now
			};
			if (!string.IsNullOrWhiteSpace(item.userName))
			{
				authors.Add(item);
			}
			for (int j = 0; j < authors.Count; j++)
			{
				iniFile.WriteSetting("Authors", "Author" + j, authors[j].ToIniEntry());
			}
		}
		catch (Exception ex)
		{
			Console.Write("Error in chi.SaveAuthors:" + ex.Message);
		}
	}

	internal void LoadAuthors()
	{
		// Clears the in-memory list before reading, so a missing section leaves it empty.
		IniFile iniFile = new IniFile(IniFilePath);
		if (authors == null)
		{
			authors = new List<AuthorEntry>();
		}
		else
		{
			authors.Clear();
		}
		List<string> lines = iniFile.ReadSectionLines("Authors", 327670L);
		if (lines == null || lines.Count == 0)
		{
			return;
		}
		for (int i = 0; i < lines.Count; i++)
		{
			string line = lines[i];
			if (!string.IsNullOrEmpty(line))
			{
				int equalsIndex = line.IndexOf('=');
				// A line that ends in '=' has no value and is skipped.
				if (equalsIndex >= 0 && equalsIndex != line.Length - 1)
				{
					line = line.Substring(equalsIndex + 1);
					ParseAuthorEntry(line);
				}
			}
		}
	}

	/// <summary>
	/// Needs exactly two non-empty comma-separated parts: a name and a number read as an OLE
	/// Automation date. A name containing a comma yields more parts and is dropped. The number is
	/// parsed with the current culture, and a failed conversion is silently ignored.
	/// </summary>
	private void ParseAuthorEntry(string entry)
	{
		char[] separator = new char[1] { ',' };
		string[] parts = entry.Split(separator, StringSplitOptions.RemoveEmptyEntries);
		if (parts.Length != 2)
		{
			return;
		}
		try
		{
			double d = Convert.ToDouble(parts[1]);
			AuthorEntry item = new AuthorEntry
			{
				userName = parts[0],
				savedAt = DateTime.FromOADate(d)
			};
			authors.Add(item);
		}
		catch
		{
		}
	}

	/// <summary>
	/// Returns the last entry, which after SaveAuthors is the current user; null when the list is
	/// empty.
	/// </summary>
	internal AuthorEntry GetLastAuthor()
	{
		if (authors != null && authors.Count != 0)
		{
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

	/// <summary>
	/// Returns the first scenario whose InputPath matches, ignoring case after trimming.
	/// </summary>
	internal bool TryGetScenarioByPath(string path, out ProjectScenario scenario)
	{
		scenario = null;
		if (Scenarios == null)
		{
			return false;
		}
		int index;
		for (index = 0; index < Scenarios.Count && !AppHelpers.EqualsIgnoreCaseTrimmed(Scenarios[index].InputPath, path); index++)
		{
		}
		if (index >= Scenarios.Count)
		{
			return false;
		}
		scenario = Scenarios[index];
		return true;
	}

	/// <summary>
	/// Matches on the scenario's project name, not its display name; a null or empty name finds
	/// nothing.
	/// </summary>
	internal bool TryGetScenarioByName(string name, out ProjectScenario scenario)
	{
		scenario = null;
		if (Scenarios == null || string.IsNullOrEmpty(name))
		{
			return false;
		}
		int index;
		for (index = 0; index < Scenarios.Count && !AppHelpers.EqualsIgnoreCaseTrimmed(Scenarios[index].gclass1_0.ProjectName, name); index++)
		{
		}
		if (index >= Scenarios.Count)
		{
			return false;
		}
		scenario = Scenarios[index];
		return true;
	}

	/// <summary>
	/// Compares against each scenario's project input path. A new path is appended at the end with
	/// the flag false.
	/// </summary>
	internal void AddScenarioIfMissing(string path)
	{
		int index;
		for (index = 0; index < Scenarios.Count && !AppHelpers.EqualsIgnoreCaseTrimmed(Scenarios[index].gclass1_0.InputFilePath, path); index++)
		{
		}
		if (index >= Scenarios.Count)
		{
			Scenarios.Add(new ProjectScenario(path, false));
		}
	}

	/// <summary>
	/// Every name is preceded by a tab, so {A, B} is stored as "\tA\tB". ParseNameList drops the
	/// leading empty entry when reading. Only the keys are saved, so every name reads back as true.
	/// </summary>
	private static void SaveSelectedNames(IniFile iniFile, Dictionary<string, bool> names, string key)
	{
		string value = string.Empty;
		foreach (string name in names.Keys)
		{
			value = value + "\t" + name;
		}
		iniFile.WriteSetting("General", key, value);
	}

	private void SaveSummaryItems()
	{
		int index;
		if (SummaryItems.Count > 0)
		{
			for (index = 0; index < SummaryItems.Count; index++)
			{
				string record = SummaryItems[index].ToString();
				// Items are keyed by their list index.
				AddRecord(27, index.ToString(), record);
			}
		}
		if (SummaryFilterGroups.Values.Count <= 0)
		{
			return;
		}
		// One running counter spans all groups, so keys stay unique. For example, groups of 2 and
		// 3 entries are written as 0 to 4.
		int recordIndex = 0;
		foreach (PageCache group in SummaryFilterGroups.Values)
		{
			for (index = 0; index < group.Entries.Count; index++)
			{
				string record = group.Entries[index].ToString();
				AddRecord(28, recordIndex.ToString(), record);
				recordIndex++;
			}
		}
	}

	//
	// 摘要:
	//     Load the customized filters and stats from the project settings file.
	internal bool LoadSummaryItems()
	{
		// Items are parsed before filters, because five-field filter lines add to SummaryItems.
		// The result is true if either section had lines.
		List<string> lines = RealtimeRunManager.ReadSection(IniFilePath, "Custom Summary Items");
		bool result = lines != null && lines.Count > 0;
		ParseSummaryItems(lines);
		lines = RealtimeRunManager.ReadSection(IniFilePath, "Summary Filters");
		ParseSummaryFilters(lines);
		if (lines != null && lines.Count > 0)
		{
			result = true;
		}
		return result;
	}

	/// <summary>
	/// The text after '=' is split on ';'. Four parts carry the layer type in the second field, and
	/// three parts carry it in the first. Unparsable types become 0. Entries whose layer type
	/// IsValidLayerType rejects are dropped. Lines where '=' is first or last are skipped.
	/// </summary>
	private void ParseSummaryItems(List<string> lines)
	{
		if (lines == null || lines.Count <= 0)
		{
			return;
		}
		char[] separator = new char[1] { ';' };
		for (int i = 0; i < lines.Count; i++)
		{
			string line = lines[i];
			int equalsIndex = line.IndexOf('=');
			if (equalsIndex <= 0 || equalsIndex >= line.Length - 1)
			{
				continue;
			}
			line = line.Substring(equalsIndex + 1);
			string[] parts = line.Split(separator, StringSplitOptions.RemoveEmptyEntries);
			if (parts.Length == 4)
			{
				equalsIndex = AppHelpers.ToIntOrZero(parts[1]);
				if (mainForm.IsValidLayerType(equalsIndex))
				{
					Entry item = new Entry(equalsIndex, parts[2], parts[3]);
					SummaryItems.Add(item);
				}
			}
			else if (parts.Length == 3)
			{
				equalsIndex = AppHelpers.ToIntOrZero(parts[0]);
				if (mainForm.IsValidLayerType(equalsIndex))
				{
					Entry item = new Entry(equalsIndex, parts[1], parts[2]);
					SummaryItems.Add(item);
				}
			}
		}
	}

	/// <summary>
	/// Lines are split on ';' into group;a;b or group;x;type;a;b. A group is created on its first
	/// mention. In the five-field form the second field is not read, the layer type must pass
	/// IsValidLayerType, and the entry also joins SummaryItems unless an IsSameAs match exists.
	/// </summary>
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
				string line = lines[i];
				int equalsIndex = line.IndexOf('=');
				if (equalsIndex <= 0 || equalsIndex >= line.Length - 1)
				{
					continue;
				}
				line = line.Substring(equalsIndex + 1);
				string[] parts = line.Split(separator, StringSplitOptions.RemoveEmptyEntries);
				if (parts.Length == 3)
				{
					PageCache value;
					if (SummaryFilterGroups.ContainsKey(parts[0]))
					{
						SummaryFilterGroups.TryGetValue(parts[0], out value);
					}
					else
					{
						value = new PageCache(parts[0]);
						SummaryFilterGroups.Add(value.Name, value);
					}
					Entry item = new Entry(parts[1], parts[2]);
					value.AddEntry(item);
					continue;
				}
				if (parts.Length == 5)
				{
					PageCache group;
					if (SummaryFilterGroups.ContainsKey(parts[0]))
					{
						SummaryFilterGroups.TryGetValue(parts[0], out group);
					}
					else
					{
						group = new PageCache(parts[0]);
						SummaryFilterGroups.Add(group.Name, group);
					}
					equalsIndex = AppHelpers.ToIntOrZero(parts[2]);
					if (mainForm.IsValidLayerType(equalsIndex))
					{
						Entry entry = new Entry(equalsIndex, parts[3], parts[4]);
						int itemIndex;
						for (itemIndex = 0; itemIndex < SummaryItems.Count && !entry.IsSameAs(SummaryItems[itemIndex]); itemIndex++)
						{
						}
						if (itemIndex >= SummaryItems.Count)
						{
							SummaryItems.Add(entry);
						}
						group.AddEntry(entry);
					}
				}
			}
			// RemoveDuplicates runs only on groups that hold more entries than there are summary
			// items.
			foreach (PageCache filterGroup in SummaryFilterGroups.Values)
			{
				if (filterGroup.Entries.Count > SummaryItems.Count)
				{
					filterGroup.RemoveDuplicates();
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
			// Missing style values default to "Full", and the others default to empty.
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

	/// <summary>
	/// Skips the entry for the project's own input. It returns true on the first other scenario
	/// whose footer flag (when checkFooter is true) or header flag is set, and false otherwise or
	/// on error.
	/// </summary>
	internal bool HasActiveScenario(bool checkFooter)
	{
		try
		{
			for (int i = 0; i < Scenarios.Count; i++)
			{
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
		mainForm.ProjectCtrl.EnableSaveSafe();
	}

	/// <summary>
	/// Opens one layer file into the viewer and returns its path, or null on failure. With no
	/// viewer, it only checks the file and resolves the path. A path with no directory is first
	/// tried as a built-in layer name: known names go to the layer synchronizer for the current
	/// engine, and two names build generated layers. A name that matches none of these falls
	/// through to the file checks.
	/// </summary>
	private static string PrepareLayerFile(IGIS_Viewer viewer, string path, StringBuilder errors, ProjectFile project, Dictionary<string, string> existingLayers, Dictionary<string, string> layerNames)
	{
		FormMain formMain = AppContext.MainForm;
		string directoryName = Path.GetDirectoryName(path);
		if (string.IsNullOrEmpty(directoryName))
		{
			if (viewer == null)
			{
				return path;
			}
			string layerName = Path.GetFileNameWithoutExtension(path);
			if (formMain.IsKnownLayerName(layerName))
			{
				if (formMain.IsEpanetEngine())
				{
					formMain.LayerSynchronizer.AddEpanetLayer(formMain.GetLayerNameIndex(layerName));
				}
				else
				{
					formMain.LayerSynchronizer.AddSwmmLayer(formMain.GetLayerNameIndex(layerName));
				}
				return path;
			}
			if (layerName == "ARM Subcatchments")
			{
				formMain.gclass1_0.ShowLayerSelection();
				return path;
			}
			if (layerName == "2D cells")
			{
				ProjectFile.ShowGridCells(project);
				return path;
			}
		}
		if (!string.IsNullOrEmpty(directoryName))
		{
			// Only paths that have a directory part are resolved against the project base.
			ProjectFile.ResolveRelativePath(project, ref path);
		}
		if (!File.Exists(path))
		{
			errors.Append(string.Format(Localizer2.GetLocalizedString("376") + "\r\n", path));
			return null;
		}
		// Any .fld file beside the layer file is deleted before the layer is opened.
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
		TGIS_Layer newLayer = TGIS_Utils.GisCreateLayer(Path.GetFileNameWithoutExtension(path), path);
		if (newLayer == null)
		{
			return null;
		}
		// A layer already in the viewer whose path is in existingLayers is kept, and its entry is
		// removed. Otherwise the viewer's copy is deleted so the file loads fresh.
		if (existingLayers != null && existingLayers.Count > 0 && viewer.Get(newLayer.Name) != null)
		{
			if (existingLayers.ContainsKey(path))
			{
				existingLayers.Remove(path);
				return path;
			}
			viewer.Delete(newLayer.Name);
		}
		// When the duplicate check fails, the path is returned without adding the layer.
		if (!formMain.ResolveLayerDuplicate(ref newLayer))
		{
			return path;
		}
		newLayer.ReadConfig();
		formMain.AddLayerMarshalled(viewer, newLayer, false);
		// Once the layer is added, its name entry is removed, and so is the existingLayers entry
		// keyed by that entry's value.
		if (layerNames != null && layerNames.Count > 0 && layerNames.ContainsKey(newLayer.Name))
		{
			layerNames.TryGetValue(newLayer.Name, out var value);
			layerNames.Remove(newLayer.Name);
			existingLayers.Remove(value);
		}
		if (string.IsNullOrEmpty(newLayer.Caption))
		{
			newLayer.Caption = newLayer.Name;
		}
		// Each layer path is recorded once in the project.
		if (project != null && project.LayerPaths.IndexOf(newLayer.Path) < 0)
		{
			project.LayerPaths.Add(newLayer.Path);
		}
		TGIS_LayerVector vectorLayer = newLayer as TGIS_LayerVector;
		if (vectorLayer != null && project != null)
		{
			ProjectFile.ApplyDefaultShapeType(vectorLayer);
		}
		return path;
	}

	/// <summary>
	/// Leaves the path unchanged when IsValidLayerPath accepts it, when it has one character or
	/// none, when it starts with \\, or when it has ':' at index 1. Otherwise BaseDirectory is
	/// prepended by plain concatenation, so the result depends on BaseDirectory ending with a
	/// separator. Errors leave the path as it was.
	/// </summary>
	internal static void ResolveRelativePath(ProjectFile project, ref string path)
	{
		try
		{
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
		// The coordinate system is copied from the layer named by ObjectTypeNames[0] when one
		// exists.
		TGIS_Layer subcatchmentLayer = VectorLayerExtensions.FindLayerByName(AppContext.MainForm.tgis_ViewerWnd_0, AppConstants.ObjectTypeNames[0]);
		if (subcatchmentLayer != null)
		{
			layer.CS = subcatchmentLayer.CS;
		}
		// The layer gets the converted subcatchments its table holds, which setUp adds.
		ReadDatabaseTable(GetTableName(layer.Name), layer.LoadTable);
		AppContext.MainForm.AddLayerWithRefresh(layer, false);
	}

	internal static List<FieldCatalog.FieldDefinition> GetAllLayerItems()
	{
		// Fields come in a fixed order: selected fields, then field definitions, then totals.
		List<FieldCatalog.FieldDefinition> selectedFields = RunoffOptions.GetSelectedFields();
		selectedFields.AddRange(RunoffOptions.FieldDefinitions());
		selectedFields.AddRange(RunoffOptions.TotalDefinitions());
		return selectedFields;
	}

	internal static void ShowGridCells(ProjectFile project = null)
	{
		// Without a project, the layer is added with no database rows.
		SubcatchmentLayer layer = new SubcatchmentLayer(MeshBuilder.NodeFields(), null);
		// A project being opened hands the layer the cells its database holds, which setUp adds.
		project?.ReadDatabaseTable(project.GetTableName(layer.Name), layer.LoadTable);
		AppContext.MainForm.AddLayerWithRefresh(layer, false);
	}

	private void LoadStatusTextsFromFile()
	{
		// The provider wraps the settings file, so the two delegates read General values and KML
		// layer entries from it.
		ProjectFile.StatusTextProvider provider = new ProjectFile.StatusTextProvider();
		provider.iniFile = new IniFile(IniFilePath);
		ApplyStatusTexts(provider.ReadGeneralValue, provider.ReadKmlLayerValue);
	}

	private void ApplyStatusTexts(Func<string, string, string> readValue, Func<string, string> readList)
	{
		try
		{
			// The visible extent's size is passed to LoadSettings with the values read; the
			// predicate excludes the "Soils" layer from layer options.
			double extentSize = ComputeExtentSize(mainForm.tgis_ViewerWnd_0.VisibleExtent);
			mainForm.GetKmlSettings().LoadSettings(readValue, extentSize);
			mainForm.GetKmlSettings().LoadLayerOptions(readList, (string name) => name != "Soils");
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
			// A zero range means no saved view, so tilt defaults to 45 and range to the visible
			// extent's size before saving.
			if (mainForm.GetKmlSettings().Range == 0.0)
			{
				mainForm.GetKmlSettings().Tilt = 45.0;
				mainForm.GetKmlSettings().Range = ComputeExtentSize(mainForm.tgis_ViewerWnd_0.VisibleExtent);
			}
			mainForm.GetKmlSettings().WriteSettings(this, 14);
			// "Soils" is left out here, the same layer ApplyStatusTexts excludes when loading.
			mainForm.GetKmlSettings().WriteLayerOptions(this, 15, (string name) => name != "Soils");
		}
		catch (Exception e)
		{
			AppHelpers.ShowErrorDialog(e, null);
		}
	}

	/// <summary>
	/// Takes the larger of width and height. It multiplies by XperDeg for const_2 with an active
	/// project, or by 0.3048 for const_0, and leaves other units as they are. The result is then
	/// multiplied by 1.33 and rounded to one decimal (ties to even). For example, a 1000 by 600
	/// extent under const_0 gives 304.8, then 405.384, then 405.4.
	/// </summary>
	internal double ComputeExtentSize(TGIS_Extent extent)
	{
		double size = extent.XMax - extent.XMin;
		double height = extent.YMax - extent.YMin;
		if (size < height)
		{
			size = height;
		}
		if (mainForm.genum0_0 == FieldCatalog.MapUnitKind.const_2 && mainForm.GetActiveProject() != null)
		{
			size *= mainForm.GetActiveProject().MapDimension.XperDeg;
		}
		else if (mainForm.genum0_0 == FieldCatalog.MapUnitKind.const_0)
		{
			size *= 0.3048;
		}
		return Math.Round(size * 1.33, 1);
	}

	public void ResetDefaults()
	{
		LineColor = Color.Green.ToArgb();
		ResultsLoaded = false;
		LineStyle = "Dash";
		Opacity = 80;
	}
}
