/*
 * Saves and restores a project's layer data and settings. Queries, chart favourites and table
 * favourites are read from INI files, and vector layer attribute tables are written into a SQLite
 * database. Every database save opens the connection read-write, loads the existing table names
 * into columnIndexes, writes each table through WriteLayerTable, and closes the connection again.
 * The full saves suspend the file watcher and afterwards resume it with its earlier active state.
 * Legend steps are stored as separator-joined strings under numbered keys and parsed back until
 * the first missing key. Scenario and output settings are read through a delegate and written
 * through AddRecord, and both paths depend on a folder value being non-empty.
 */
using Nevron.UI;
using Nevron.UI.WinForm.Controls;
using PCSWMM.LyrProp;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using TatukGIS.NDK;

public partial class ProjectFile
{
	/// <summary>
	/// Reads the "Saved Queries" section and splits each line at its first '='. The value can
	/// therefore contain further '=' characters. For example, "Pipes=Diam = 300" gives the key
	/// "Pipes" and the value "Diam = 300".
	/// </summary>
	public Dictionary<string, string> LoadSavedQueries()
	{
		Dictionary<string, string> result = new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase);
		try
		{
			IniFile iniFile = new IniFile(ProjectFile.GetIniFilePath());
			List<string> lines = iniFile.ReadSection("Saved Queries", 327670L);
			for (int i = 0; i < lines.Count; i++)
			{
				string line = lines[i];
				if (!string.IsNullOrEmpty(line))
				{
					int equalsIndex = line.IndexOf('=');
					// A line with no '=' gives -1, and a line that starts with '=' gives 0. Both
					// are skipped, so an empty key is never added.
					if (equalsIndex > 0)
					{
						string key = line.Substring(0, equalsIndex);
						string value = line.Substring(equalsIndex + 1);
						// The dictionary ignores case, so "pipes" and "Pipes" count as the same
						// key, and the first occurrence wins.
						if (!result.ContainsKey(key))
						{
							result.Add(key, value);
						}
					}
				}
			}
		}
		catch (Exception ex)
		{
			// On any error the dialog is shown and the entries collected so far are still
			// returned.
			AppHelpers.ShowErrorDialog(ex, null);
		}
		return result;
	}

	/// <summary>
	/// Deletes only the *.rtree files directly in LayerDirectory and leaves subfolders alone. A
	/// file that cannot be deleted is skipped silently, so the remaining files are still tried.
	/// </summary>
	internal void DeleteRtreeFiles()
	{
		if (Directory.Exists(this.LayerDirectory))
		{
			string[] files = Directory.GetFiles(this.LayerDirectory, "*.rtree", SearchOption.TopDirectoryOnly);
			for (int i = 0; i < files.Length; i++)
			{
				try
				{
					File.Delete(files[i]);
				}
				catch
				{
				}
			}
		}
	}

	/// <summary>
	/// Shows a three-button task dialog and returns true only when the result is one of the button
	/// ids 0, 1 or 2, which is also passed out in choice. Any other result, for example a dismissed
	/// dialog, returns false with that value in choice. If the dialog throws, choice stays at -1.
	/// </summary>
	internal bool PromptUpdate(string itemName, string itemPath, DateTime itemDate, out int choice)
	{
		choice = -1;
		try
		{
			TaskDialog dialog = new TaskDialog(this.mainForm);
			string heading = Localizer2.GetLocalizedString("2623");
			dialog.Configure(FormMain.ErrorCaption(), heading, string.Format(Localizer2.GetLocalizedString("2624"), itemName, itemDate, itemPath), default(TaskDialogButtons), 0);
			dialog.AddCommandButton(0, PCSWMM.Properties.Resources.Update, Localizer2.GetLocalizedString("557"), string.Format(Localizer2.GetLocalizedString("2560"), this.LastModified));
			dialog.AddCommandButton(1, PCSWMM.Properties.Resources.OpenProject, Localizer2.GetLocalizedString("557"), Localizer2.GetLocalizedString("2625"));
			dialog.AddCommandButton(2, PCSWMM.Properties.Resources.cancel48, Localizer2.GetLocalizedString("2562"), Localizer2.GetLocalizedString("2563"));
			choice = dialog.ShowAndGetResult();
			if (choice != 0 && choice != 1 && choice != 2)
			{
				return false;
			}
		}
		catch (Exception ex)
		{
			FormMessage.ShowTextWithIcon(ex.Message + ex.StackTrace, MessageBoxIcon.Hand);
			return false;
		}
		return true;
	}

	/// <summary>
	/// The steps run in a fixed order: the output path (the current value is kept when the key is
	/// missing), model settings, project layers, model layers, and then settings are applied. Any
	/// exception skips every remaining step, and RefreshPending is then left unchanged.
	/// </summary>
	public void LoadProject()
	{
		try
		{
			IniFile iniFile = new IniFile(this.IniFilePath);
			this.OutputFilePath = iniFile.ReadValueOrDefault(ProjectFile.SectionGeneral, ProjectFile.projectOutputKey, this.OutputFilePath);
			this.mainForm.ModelBridge.ReadSettings(iniFile, string.Empty);
			ProjectFile.LoadProjectLayers(iniFile, null);
			this.mainForm.ModelBridge.ReadLayers(iniFile, null);
			this.mainForm.ModelBridge.ApplySettings(null);
			// The coordinate system is taken from the viewer only after the layers have been
			// loaded, so it reflects the viewer's coordinate system at that point.
			this.mainForm.SetCoordinateSystem(this.mainForm.GisViewer.CS);
			ProjectFile.ReloadLayerState(this.IniFilePath);
			this.mainForm.locationPaths.LoadPaths(this);
			this.mainForm.GetReportManager().Load(this.IniFilePath);
			this.RefreshPending = false;
		}
		catch (Exception ex)
		{
			AppHelpers.ShowErrorDialog(ex, null);
		}
	}

	/// <summary>
	/// Reloads chart and table favourites from the INI, then reloads the shared favourites manager.
	/// Only after that are the grid and graph views told to reload their lists, so they see both
	/// sources.
	/// </summary>
	internal static void ReloadLayerState(string iniPath)
	{
		IniFile iniFile = new IniFile(iniPath);
		ProjectFile.LoadChartLayers(iniFile);
		ProjectFile.LoadTableLayers(iniFile);
		SharedFavoriteManager.Instance().Reload();
		FormMain formMain = AppContext.MainForm;
		formMain.GIStable.ReloadFavorites();
		formMain.Graph.ReloadFavorites();
	}

	/// <summary>
	/// Clears the graph favourites before loading, so entries removed from the file do not survive.
	/// Selected graph groups come from graphGroupsKey, which defaults to empty.
	/// </summary>
	private static void LoadChartLayers(IniFile iniFile)
	{
		FormMain formMain = AppContext.MainForm;
		formMain.GetGraphFavorites().Clear();
		GigaChart.LoadGraphSettings(iniFile, formMain.GetGraphFavorites(), false);
		ProjectFile.RefreshSelectedProfiles(iniFile.ReadValueOrDefault(ProjectFile.SectionGeneral, ProjectFile.graphGroupsKey, string.Empty));
	}

	/// <summary>
	/// Despite its name, this method only writes into iniFile: the pending file path list, graphs
	/// that are not shared, and the currently selected graph names under graphGroupsKey.
	/// </summary>
	internal static void LoadChartSettings(IniFile iniFile)
	{
		FormMain formMain = AppContext.MainForm;
		ProjectFile.WritePathList(iniFile, ProjectFile.GetPendingFilePaths());
		GigaChart.CollectUnsharedGraphs(iniFile);
		ProjectFile.SaveSelectedNames(iniFile, formMain.GetSelectedGraphNames(), ProjectFile.graphGroupsKey);
	}

	/// <summary>
	/// Table counterpart of LoadChartLayers. It clears the default settings, loads every favourite
	/// table, then restores the selection stored under tableGroupsKey.
	/// </summary>
	private static void LoadTableLayers(IniFile iniFile)
	{
		FormMain formMain = AppContext.MainForm;
		formMain.GetDefaultSettings().Clear();
		FavoriteTable.LoadAll(iniFile, formMain.GetDefaultSettings(), false);
		ProjectFile.RefreshSelectedLayers(iniFile.ReadValueOrDefault(ProjectFile.SectionGeneral, ProjectFile.tableGroupsKey, string.Empty));
	}

	/// <summary>
	/// Write counterpart of LoadTableLayers. It stores the tables that are not shared and the
	/// selected table names under tableGroupsKey.
	/// </summary>
	internal static void ApplyTableLayers(IniFile iniFile)
	{
		FormMain formMain = AppContext.MainForm;
		ProjectFile.CollectNonSharedLayers(iniFile);
		ProjectFile.SaveSelectedNames(iniFile, formMain.GetSelectedTableNames(), ProjectFile.tableGroupsKey);
	}

	/// <summary>
	/// Only tables with IsShared false are passed to SaveAll for this INI.
	/// </summary>
	private static void CollectNonSharedLayers(IniFile iniFile)
	{
		FormMain formMain = AppContext.MainForm;
		List<FavoriteTable> unsharedTables = new List<FavoriteTable>();
		foreach (FavoriteTable table in formMain.GetDefaultSettings().Values)
		{
			if (!table.IsShared)
			{
				unsharedTables.Add(table);
			}
		}
		FavoriteTable.SaveAll(iniFile, unsharedTables);
	}

	/// <summary>
	/// Both texts are wrapped in single quotes, so only whole quoted names are replaced. Renaming
	/// Run1 to Run2 turns "Compare 'Run1' and 'Run12'" into "Compare 'Run2' and 'Run12'", because
	/// 'Run12' does not contain 'Run1' with its closing quote. A null panel, or equal texts, leaves
	/// the labels untouched.
	/// </summary>
	public static void ReplaceGalleryLabelText(NGalleryPanel galleryPanel, string oldText, string newText)
	{
		if (galleryPanel == null)
		{
			return;
		}
		oldText = "'" + oldText + "'";
		newText = "'" + newText + "'";
		if (oldText == newText)
		{
			return;
		}
		for (int i = 0; i < galleryPanel.Items.Count; i++)
		{
			NLabelElement label = galleryPanel.Items[i].Label;
			string labelText = label.Text;
			if (labelText.Contains(oldText))
			{
				labelText = labelText.Replace(oldText, newText);
				label.Text = labelText;
			}
		}
	}

	/// <summary>
	/// Writes each non-null step under the riskMapKey section as ZoneName, Sql, Filter and the ARGB
	/// colour integer, joined by separatorToken. A null or empty list writes nothing and does not
	/// create the file.
	/// </summary>
	internal static void SaveLegendEntries(string path, List<AnalysisStep> steps)
	{
		if (steps == null || steps.Count == 0)
		{
			return;
		}
		if (!File.Exists(path))
		{
			// File.Create returns an open stream. It is closed at once so the INI writer can open
			// the new file.
			File.Create(path).Close();
		}
		IniFile iniFile = new IniFile(path);
		int entryIndex = 0;
		for (int i = 0; i < steps.Count; i++)
		{
			AnalysisStep step = steps[i];
			if (step != null)
			{
				iniFile.WriteValue(ProjectFile.riskMapKey, ProjectFile.riskKey + entryIndex.ToString(), step.ZoneName + ProjectFile.separatorToken + step.Sql + ProjectFile.separatorToken + step.Filter + ProjectFile.separatorToken + step.FillColor.ToArgb().ToString());
				// entryIndex advances only for steps that were written. This keeps the keys
				// contiguous even when null steps occur, which matters because ParseLegendEntries
				// stops at the first missing key.
				entryIndex++;
			}
		}
	}

	/// <summary>
	/// Uses the same numbered keys and four-part format as SaveLegendEntries, but adds them as
	/// project records under category instead of writing an INI file.
	/// </summary>
	internal static void WriteLegendEntries(ProjectFile project, int category, List<AnalysisStep> steps)
	{
		if (steps == null || steps.Count == 0)
		{
			return;
		}
		int entryIndex = 0;
		for (int i = 0; i < steps.Count; i++)
		{
			AnalysisStep step = steps[i];
			if (step != null)
			{
				project.AddRecord(category, ProjectFile.riskKey + entryIndex.ToString(), step.ZoneName + ProjectFile.separatorToken + step.Sql + ProjectFile.separatorToken + step.Filter + ProjectFile.separatorToken + step.FillColor.ToArgb().ToString());
				entryIndex++;
			}
		}
	}

	internal static void ReadLegendEntriesFromFile(string path, List<AnalysisStep> steps)
	{
		ProjectFile.LegendEntryReader reader = new ProjectFile.LegendEntryReader();
		// If the file is missing or steps is null, the method returns before parsing, so an
		// existing list is not cleared.
		if (!File.Exists(path) || steps == null)
		{
			return;
		}
		reader.iniFile = new IniFile(path);
		ProjectFile.ParseLegendEntries(new Func<string, string>(reader.ReadEntry), steps);
	}

	/// <summary>
	/// Clears steps, then reads riskKey0, riskKey1 and so on through readEntry until one returns
	/// null or empty. An entry with fewer than three parts is skipped without ending the loop.
	/// Parts beyond the fourth are ignored.
	/// </summary>
	internal static void ParseLegendEntries(Func<string, string> readEntry, List<AnalysisStep> steps)
	{
		steps.Clear();
		int entryIndex = 0;
		for (;;)
		{
			string key = ProjectFile.riskKey + entryIndex.ToString();
			entryIndex++;
			// key is reused here to hold the stored value for that key, not the key itself.
			key = readEntry(key);
			if (string.IsNullOrEmpty(key))
			{
				break;
			}
			string[] parts = key.Split(new string[]
			{
				ProjectFile.separatorToken
			}, StringSplitOptions.None);
			if (parts.Length >= 3)
			{
				AnalysisStep step = new AnalysisStep();
				step.ZoneName = parts[0];
				step.Sql = parts[1];
				step.Filter = parts[2];
				// The colour is optional. If the fourth part is absent, or is not a valid integer,
				// FillColor keeps the default of a new AnalysisStep.
				if (parts.Length > 3)
				{
					try
					{
						int argb = Convert.ToInt32(parts[3]);
						step.FillColor = Color.FromArgb(argb);
					}
					catch
					{
					}
				}
				steps.Add(step);
			}
		}
	}

	/// <summary>
	/// If the destination folder value is empty, notes is set to BaseDirectory and the other
	/// scenario fields keep their current values. Otherwise each number is parsed with ToIntOrZero,
	/// with the defaults 1, 24 and 0 when a key is absent.
	/// </summary>
	private void ReadScenarioSettings(Func<string, string, string> readValue)
	{
		this.notes = readValue(ProjectFile.destinationFolderKey, string.Empty);
		if (string.IsNullOrEmpty(this.notes))
		{
			this.notes = BaseDirectory;
			return;
		}
		this.timeStepIndex = AppHelpers.ToIntOrZero(readValue(ProjectFile.durationOptionKey, "1"));
		this.durationHours = AppHelpers.ToIntOrZero(readValue(ProjectFile.fixedHoursKey, "24"));
		this.frameCount = AppHelpers.ToIntOrZero(readValue(ProjectFile.stormHoursKey, "0"));
		this.sourceName = readValue(ProjectFile.prefixKey, string.Empty);
	}

	/// <summary>
	/// Reuses the existing list when there is one. It reads fileKey0, fileKey1 and so on from the
	/// designStormScenariosKey section, and the first empty value ends the read, so any values
	/// after a gap are not loaded.
	/// </summary>
	internal void ReadNumberedValues(IniFile iniFile)
	{
		if (this.layerPaths == null)
		{
			this.layerPaths = new List<string>();
		}
		else
		{
			this.layerPaths.Clear();
		}
		for (int fileIndex = 0; ; fileIndex++)
		{
			string key = ProjectFile.fileKey + fileIndex.ToString();
			string item = iniFile.ReadValue(ProjectFile.designStormScenariosKey, key);
			if (string.IsNullOrEmpty(item))
			{
				break;
			}
			this.layerPaths.Add(item);
		}
	}

	/// <summary>
	/// Writes nothing while notes is empty, which mirrors the early return in ReadScenarioSettings.
	/// </summary>
	private void WriteScenarioSettings(int category)
	{
		if (string.IsNullOrEmpty(this.notes))
		{
			return;
		}
		this.AddRecord(category, ProjectFile.destinationFolderKey, this.notes);
		this.AddRecord(category, ProjectFile.durationOptionKey, this.timeStepIndex.ToString());
		this.AddRecord(category, ProjectFile.fixedHoursKey, this.durationHours.ToString());
		this.AddRecord(category, ProjectFile.stormHoursKey, this.frameCount.ToString());
		this.AddRecord(category, ProjectFile.prefixKey, this.sourceName);
	}

	/// <summary>
	/// Writes the paths under indices 0 to Count-1, matching the contiguous keys that
	/// ReadNumberedValues expects. A null or empty list writes nothing.
	/// </summary>
	internal void WriteNumberedValues(IniFile iniFile)
	{
		if (this.layerPaths != null && this.layerPaths.Count > 0)
		{
			for (int i = 0; i < this.layerPaths.Count; i++)
			{
				string key = ProjectFile.fileKey + i.ToString();
				iniFile.WriteValue(ProjectFile.designStormScenariosKey, key, this.layerPaths[i]);
			}
		}
	}

	/// <summary>
	/// Same pattern as ReadScenarioSettings. An empty destination folder falls back to
	/// BaseDirectory and skips the rest. The doubles and the int default to 0 through the OrZero
	/// helpers, and the two flags default to false.
	/// </summary>
	private void ReadOutputSettings(Func<string, string, string> readValue)
	{
		this.targetName = readValue(ProjectFile.destinationFolder2Key, string.Empty);
		if (string.IsNullOrEmpty(this.targetName))
		{
			this.targetName = BaseDirectory;
			return;
		}
		this.defaultKey = readValue(ProjectFile.eventGroupKey, Localizer2.GetLocalizedString("2048"));
		this.calibrationFactor1 = AppHelpers.ParseDoubleOrZero(readValue(ProjectFile.antecedentDaysKey, "0"));
		this.ReferenceExtent = AppHelpers.ParseDoubleOrZero(readValue(ProjectFile.maximumDays1Key, "0"));
		this.calibrationFactor3 = AppHelpers.ParseDoubleOrZero(readValue(ProjectFile.maximumDays2Key, "0"));
		this.decimalPlaces = AppHelpers.ToIntOrZero(readValue(ProjectFile.eventOptionKey, "0"));
		this.showLabels = AppHelpers.ToBoolOrFalse(readValue(ProjectFile.useDays1Key, "false"));
		this.showLegend = AppHelpers.ToBoolOrFalse(readValue(ProjectFile.useDays2Key, "false"));
		this.titleText = readValue(ProjectFile.prefixKey, string.Empty);
	}

	/// <summary>
	/// Skipped while targetName is empty. Numbers and flags are written with ToString so the OrZero
	/// and OrFalse parsers in ReadOutputSettings can read them back.
	/// </summary>
	private void WriteOutputSettings(int category)
	{
		if (string.IsNullOrEmpty(this.targetName))
		{
			return;
		}
		this.AddRecord(category, ProjectFile.destinationFolder2Key, this.targetName);
		this.AddRecord(category, ProjectFile.eventGroupKey, this.defaultKey);
		this.AddRecord(category, ProjectFile.antecedentDaysKey, this.calibrationFactor1.ToString());
		this.AddRecord(category, ProjectFile.eventOptionKey, this.decimalPlaces.ToString());
		this.AddRecord(category, ProjectFile.maximumDays1Key, this.ReferenceExtent.ToString());
		this.AddRecord(category, ProjectFile.maximumDays2Key, this.calibrationFactor3.ToString());
		this.AddRecord(category, ProjectFile.useDays1Key, this.showLabels.ToString());
		this.AddRecord(category, ProjectFile.useDays2Key, this.showLegend.ToString());
		this.AddRecord(category, ProjectFile.prefixKey, this.titleText);
	}

	public override string ToString()
	{
		return this.ProjectName;
	}

	/// <summary>
	/// Assigns each field from source, so reference-typed members are shared rather than
	/// duplicated. For example, layerPaths becomes the same List instance as in source, and a later
	/// Clear in ReadNumberedValues affects both objects. PackagePath is reset to null instead of
	/// copied. A null source changes nothing.
	/// </summary>
	internal void CopyFrom(ProjectFile source)
	{
		if (source == null)
		{
			return;
		}
		this.SummaryItems = source.SummaryItems;
		this.Scale = source.Scale;
		this.DetailBookmarkText = source.DetailBookmarkText;
		this.DetailScenarioText = source.DetailScenarioText;
		this.DetailStyleText = source.DetailStyleText;
		this.timeStepIndex = source.timeStepIndex;
		this.layerPaths = source.layerPaths;
		this.durationHours = source.durationHours;
		this.notes = source.notes;
		this.frameCount = source.frameCount;
		this.sourceName = source.sourceName;
		this.calibrationFactor1 = source.calibrationFactor1;
		this.ReferenceExtent = source.ReferenceExtent;
		this.calibrationFactor3 = source.calibrationFactor3;
		this.targetName = source.targetName;
		this.defaultKey = source.defaultKey;
		this.decimalPlaces = source.decimalPlaces;
		this.showLabels = source.showLabels;
		this.showLegend = source.showLegend;
		this.titleText = source.titleText;
		this.flowPathLabel = source.flowPathLabel;
		this.NotifyUpdates = source.NotifyUpdates;
		this.LastModified = source.LastModified;
		this.PackagePath = null;
		this.SelectedNames = source.SelectedNames;
		this.authors = source.authors;
		this.LayerPaths = source.LayerPaths;
		this.analysisSteps = source.analysisSteps;
		this.lastImportDate = source.lastImportDate;
		this.HasValidOutput = source.HasValidOutput;
		this.Scenarios = source.Scenarios;
		this.StatusBookmarkText = source.StatusBookmarkText;
		this.StatusScenarioText = source.StatusScenarioText;
		this.StatusStyleText = source.StatusStyleText;
		this.SummaryFilterGroups = source.SummaryFilterGroups;
		this.swmmVersion = source.swmmVersion;
		this.epanetVersion = source.epanetVersion;
		this.IncludeStatus = source.IncludeStatus;
		this.StartingDate = source.StartingDate;
		this.StartingTime = source.StartingTime;
	}

	/// <summary>
	/// Full save. The order is: suspend the watcher, open the database, reload the table names,
	/// clear the stored blobs, settings and reports, and rebuild the data tables. Then the
	/// sections, the project and every layer's user-fields table are written. After that, results
	/// tables are written on a plain save, or emptied when overrides are supplied. Finally the
	/// SWMM-only layers are written or dropped. Any error is reported, and the finally block still
	/// closes the database and resumes the watcher.
	/// </summary>
	internal void SyncAllLayers(Dictionary<string, LayerOverrides> overrides = null)
	{
		bool suspended = this.mainForm.ProjectCtrl.SuspendWatcher();
		bool wasActive = this.mainForm.ProjectCtrl.IsWatcherActive();
		bool saved = false;
		try
		{
			// Values above 10 are reset to -1. CloseDatabase vacuums only when rowCount is exactly
			// 0, so a reset value skips the vacuum.
			if (this.rowCount > 10)
			{
				this.rowCount = -1;
			}
			this.OpenReadWrite();
			this.columnIndexes = this.LoadTableNames();
			this.ClearBlobs();
			this.ClearSettings();
			this.ClearReports();
			// The two DataTables are recreated on every full save, and CloseDatabase disposes them
			// again.
			this.CreateDataTables();
			this.SaveAllSections();
			this.SaveProject();
			this.SaveAllLayersWithOverrides(overrides);
			// With overrides, the rows of every results table are deleted but the tables
			// themselves are kept.
			if (overrides == null)
			{
				this.SaveAllLayers();
			}
			else
			{
				this.DeleteAllLayerRows();
			}
			if (this.mainForm.IsSwmmEngine())
			{
				if (this.mainForm.GetRunoffOptions().IsEnabled())
				{
					// Combines the selected runoff fields with all runoff field definitions.
					// ToFieldList then drops the first entry of this combined list.
					List<FieldCatalog.FieldDefinition> selectedFields = RunoffOptions.GetSelectedFields();
					selectedFields.AddRange(RunoffOptions.FieldDefinitions());
					this.SaveNamedLayer("ARM Subcatchments", selectedFields, overrides);
				}
				else
				{
					this.DropNamedLayerTables("ARM Subcatchments");
				}
				if (this.mainForm.GetMeshBuilder().IsEnabled)
				{
					List<FieldCatalog.FieldDefinition> cellFields = new List<FieldCatalog.FieldDefinition>();
					// Takes node field definitions 0 to 2. ToFieldList removes the first of these,
					// so two fields are written for the 2D cells table.
					for (int i = 0; i <= 2; i++)
					{
						cellFields.Add(MeshBuilder.NodeFields()[i]);
					}
					this.SaveNamedLayer("2D cells", cellFields, null);
				}
				else
				{
					this.DropNamedLayerTables("2D cells");
				}
			}
			// saved becomes true only when every step above succeeded, and it alone allows the
			// database copy in the finally block.
			saved = true;
			if (overrides == null)
			{
				// Modified flags are cleared only on a plain save, so after an override save the
				// layers still report changes.
				this.ClearLayerModifiedFlags();
			}
		}
		catch (Exception ex)
		{
			this.ShowSaveError(ex);
		}
		finally
		{
			this.CloseDatabase();
			if (suspended)
			{
				this.mainForm.ProjectCtrl.ResumeWatcher(wasActive);
			}
			// The copy runs after CloseDatabase, so the database file is closed before it is
			// copied to ActiveRunName.
			if (saved && this.RunStarted)
			{
				bool openedFolder;
				ProjectFile.CopyFileWithRetry(this.DatabasePath, this.ActiveRunName, out openedFolder);
			}
		}
	}

	/// <summary>
	/// Writes one layer's geometry table, always using the runoff field set, then its user-fields
	/// table and results table. The connection is closed even if one of these fails. The file
	/// watcher is not suspended here.
	/// </summary>
	internal void SyncLayer(TGIS_LayerVector layer)
	{
		try
		{
			this.OpenReadWrite();
			this.columnIndexes = this.LoadTableNames();
			List<FieldCatalog.FieldDefinition> selectedFields = RunoffOptions.GetSelectedFields();
			selectedFields.AddRange(RunoffOptions.FieldDefinitions());
			this.WriteLayerTable(layer, this.GetTableName(layer.Name), this.ToFieldList(selectedFields), true, null);
			this.SaveLayerWithOverrides(layer, null, false);
			this.SaveLayer(layer);
		}
		catch (Exception ex)
		{
			AppHelpers.ShowErrorDialog(ex, null);
		}
		finally
		{
			this.CloseConnection();
		}
	}

	/// <summary>
	/// Writes only the layer's user-fields table, and does so only when the layer must be saved.
	/// </summary>
	internal void SaveLayerTable(TGIS_LayerVector layer)
	{
		try
		{
			this.OpenReadWrite();
			this.columnIndexes = this.LoadTableNames();
			this.SaveLayerWithOverrides(layer, null, false);
		}
		catch (Exception ex)
		{
			AppHelpers.ShowErrorDialog(ex, null);
		}
		finally
		{
			this.CloseConnection();
		}
	}

	/// <summary>
	/// Copies with overwrite. On failure the user picks: 0 retries through a recursive call, which
	/// can show the dialog again; 1 opens the source in Explorer and sets openedFolder; any other
	/// result gives up. The method returns true only when some attempt copied the file.
	/// </summary>
	internal static bool CopyFileWithRetry(string sourcePath, string targetPath, out bool openedFolder)
	{
		openedFolder = false;
		bool copied = false;
		try
		{
			File.Copy(sourcePath, targetPath, true);
			copied = true;
		}
		catch (Exception ex)
		{
			if (!copied)
			{
				TaskDialog dialog = new TaskDialog(AppContext.MainForm);
				string fileName = Path.GetFileName(targetPath);
				string content = string.Format(Localizer2.GetLocalizedString("10536"), fileName);
				dialog.Configure(Localizer2.GetLocalizedString("2555"), content, ex.Message, default(TaskDialogButtons), 0);
				string content2 = Localizer2.GetLocalizedString("10537");
				string description = string.Format(Localizer2.GetLocalizedString("10538"), fileName);
				dialog.AddCommandButton(0, null, content2, description);
				content2 = string.Format(Localizer2.GetLocalizedString("10539"), fileName);
				// The source and target paths are shown as the descriptions of the second and
				// third buttons.
				dialog.AddCommandButton(1, null, content2, sourcePath);
				content2 = Localizer2.GetLocalizedString("10540");
				dialog.AddCommandButton(2, null, content2, targetPath);
				int choice = dialog.ShowAndGetResult();
				if (choice != 0)
				{
					if (choice == 1)
					{
						openedFolder = true;
						AppHelpers.OpenInExplorer(sourcePath);
					}
				}
				else if (ProjectFile.CopyFileWithRetry(sourcePath, targetPath, out openedFolder))
				{
					return true;
				}
			}
		}
		return copied;
	}

	/// <summary>
	/// Opens the database and suspends the watcher only when no connection is open yet. In that
	/// case it also closes the connection afterwards. A connection that the caller already opened
	/// stays open.
	/// </summary>
	internal void DropLayerTables(string layerName)
	{
		bool opened = false;
		bool wasActive = this.mainForm.ProjectCtrl.IsWatcherActive();
		bool suspended = false;
		try
		{
			if (this.databaseConnection == null)
			{
				suspended = this.mainForm.ProjectCtrl.SuspendWatcher();
				this.OpenReadWrite();
				opened = true;
			}
			this.columnIndexes = this.LoadTableNames();
			string tableName = this.GetTableName(layerName);
			// Drops the geometry, results and user-fields tables only if each one is present in
			// the table names just loaded.
			if (this.columnIndexes.ContainsKey(tableName))
			{
				this.DropTable(tableName);
			}
			tableName = this.ResultsTableName(layerName);
			if (this.columnIndexes.ContainsKey(tableName))
			{
				this.DropTable(tableName);
			}
			tableName = this.UserFieldsTableName(layerName);
			if (this.columnIndexes.ContainsKey(tableName))
			{
				this.DropTable(tableName);
			}
		}
		catch (Exception ex)
		{
			// Errors are only written to the console, so the caller is never told that a drop
			// failed.
			Console.WriteLine(ex.Message);
		}
		finally
		{
			if (opened)
			{
				this.CloseConnection();
				// Resumes the watcher only if this call was the one that suspended it, restoring
				// its prior active state.
				if (suspended)
				{
					this.mainForm.ProjectCtrl.ResumeWatcher(wasActive);
				}
			}
		}
	}

	/// <summary>
	/// Pending records are flushed before the connection closes. VACUUM runs only when rowCount is
	/// 0.
	/// </summary>
	private void CloseDatabase()
	{
		this.FlushRecords();
		this.FlushTypedRecords();
		if (this.rowCount == 0)
		{
			this.ExecuteSql("VACUUM;");
		}
		this.CloseConnection();
		this.DisposeDataTables();
	}

	/// <summary>
	/// Both tables have three columns: Name, Cate (int) and Data for layers, and Name, Key and Data
	/// for scenarios.
	/// </summary>
	private void CreateDataTables()
	{
		this.layerTable = new DataTable();
		this.layerTable.Columns.Add("Name", typeof(string));
		this.layerTable.Columns.Add("Cate", typeof(int));
		this.layerTable.Columns.Add("Data", typeof(string));
		this.scenarioTable = new DataTable();
		this.scenarioTable.Columns.Add("Name", typeof(string));
		this.scenarioTable.Columns.Add("Key", typeof(string));
		this.scenarioTable.Columns.Add("Data", typeof(string));
	}

	/// <summary>
	/// Null-checked and nulls the fields afterwards, so calling it twice is harmless.
	/// </summary>
	private void DisposeDataTables()
	{
		if (this.layerTable != null)
		{
			this.layerTable.Dispose();
			this.layerTable = null;
		}
		if (this.scenarioTable != null)
		{
			this.scenarioTable.Dispose();
			this.scenarioTable = null;
		}
	}

	/// <summary>
	/// Closes any open connection so the database is reopened read-write. It then writes the
	/// results tables and then the user-fields tables for every layer, in each case only for layers
	/// whose MustSave reports changes, and finally clears the modified flags.
	/// </summary>
	internal void RebuildDatabase()
	{
		bool wasActive = this.mainForm.ProjectCtrl.IsWatcherActive();
		bool suspended = this.mainForm.ProjectCtrl.SuspendWatcher();
		try
		{
			if (this.databaseConnection != null)
			{
				this.CloseConnection();
			}
			this.OpenReadWrite();
			this.columnIndexes = this.LoadTableNames();
			this.SaveAllLayers();
			this.SaveAllLayersWithOverrides(null);
			this.ClearLayerModifiedFlags();
		}
		catch (Exception ex)
		{
			AppHelpers.ShowErrorDialog(ex, null);
		}
		finally
		{
			this.CloseConnection();
			if (suspended)
			{
				this.mainForm.ProjectCtrl.ResumeWatcher(wasActive);
			}
		}
	}

	/// <summary>
	/// Only items that are PcswmmVectorLayer have their modified flag cleared; other layers are
	/// left as they are.
	/// </summary>
	private void ClearLayerModifiedFlags()
	{
		for (int i = 0; i < this.mainForm.GisViewer.Items.Count; i++)
		{
			PcswmmVectorLayer layer = this.mainForm.GisViewer.Items[i] as PcswmmVectorLayer;
			if (layer != null)
			{
				((TGIS_Layer)layer).ClearModified();
			}
		}
	}

	/// <summary>
	/// Writes the named layer's geometry table when the layer reports changes or an override exists
	/// for that name. If the layer is not found as a vector layer, nothing is written.
	/// </summary>
	private void SaveNamedLayer(string layerName, List<FieldCatalog.FieldDefinition> definitions, Dictionary<string, LayerOverrides> overrides = null)
	{
		TGIS_LayerVector layer = VectorLayerExtensions.FindLayerByName(this.mainForm.GisViewer, layerName) as TGIS_LayerVector;
		if (layer != null)
		{
			LayerOverrides value = null;
			if (overrides != null && overrides.ContainsKey(layerName))
			{
				overrides.TryGetValue(layerName, out value);
			}
			if (layer.MustSave() || value != null)
			{
				this.WriteLayerTable(layer, this.GetTableName(layer.Name), this.ToFieldList(definitions), true, value);
			}
		}
	}

	/// <summary>
	/// Drops the geometry and results tables for the name, but not its user-fields table, unlike
	/// DropLayerTables.
	/// </summary>
	private void DropNamedLayerTables(string layerName)
	{
		string tableName = this.GetTableName(layerName);
		if (this.columnIndexes.ContainsKey(tableName))
		{
			this.DropTable(tableName);
		}
		tableName = this.ResultsTableName(layerName);
		if (this.columnIndexes.ContainsKey(tableName))
		{
			this.DropTable(tableName);
		}
	}

	/// <summary>
	/// Replaces spaces with underscores and prefixes a leading '2' with an underscore. "2D cells"
	/// becomes "_2D_cells", while "ARM Subcatchments" becomes "ARM_Subcatchments". Other leading
	/// digits are not prefixed. An empty name throws at the first-character check.
	/// </summary>
	private string GetTableName(string layerName)
	{
		string tableName = layerName.Replace(' ', '_');
		if (tableName[0] == '2')
		{
			tableName = "_" + tableName;
		}
		return tableName;
	}

	/// <summary>
	/// Wraps every definition and then removes the first one. Three definitions give two fields,
	/// and an empty list throws at RemoveAt(0).
	/// </summary>
	private List<TField> ToFieldList(List<FieldCatalog.FieldDefinition> definitions)
	{
		List<TField> fields = new List<TField>();
		for (int i = 0; i < definitions.Count; i++)
		{
			TField item = new TField(definitions[i]);
			fields.Add(item);
		}
		fields.RemoveAt(0);
		return fields;
	}

	/// <summary>
	/// Updates the caption and progress counter for each name. Names that do not resolve to a
	/// vector layer are skipped, and SaveLayer writes only layers that must be saved.
	/// </summary>
	private void SaveAllLayers()
	{
		List<string> layerNames = this.GetLayerNames(false);
		string format = Localizer2.GetLocalizedString("797");
		ProgressCounter progress = new ProgressCounter(string.Empty, layerNames.Count, true);
		foreach (string layerName in layerNames)
		{
			this.mainForm.SetCaption(string.Format(format, layerName));
			progress.Increment(1);
			TGIS_LayerVector layer = VectorLayerExtensions.FindLayerByName(this.mainForm.GisViewer, layerName) as TGIS_LayerVector;
			if (layer != null)
			{
				this.SaveLayer(layer);
			}
		}
		progress.Finish();
	}

	/// <summary>
	/// Deletes every row but keeps each results table's schema. A ']' in a name is doubled so the
	/// bracketed identifier stays valid.
	/// </summary>
	private void DeleteAllLayerRows()
	{
		foreach (string layerName in this.GetLayerNames(false))
		{
			TGIS_LayerVector layer = VectorLayerExtensions.FindLayerByName(this.mainForm.GisViewer, layerName) as TGIS_LayerVector;
			if (layer != null)
			{
				string tableName = this.ResultsTableName(layer.Name);
				if (this.columnIndexes.ContainsKey(tableName))
				{
					this.ExecuteSql("DELETE from [" + tableName.Replace("]", "]]") + "]");
				}
			}
		}
	}

	/// <summary>
	/// The ARM Subcatchments and 2D cells names come first, when their features are enabled or
	/// includeAll is set, followed by the viewer's layer names.
	/// </summary>
	internal List<string> GetLayerNames(bool includeAll = false)
	{
		List<string> list = new List<string>();
		string[] layerNames = this.mainForm.GetLayerNames();
		if (includeAll || this.mainForm.GetRunoffOptions().IsEnabled())
		{
			list.Add("ARM Subcatchments");
		}
		if (includeAll || this.mainForm.GetMeshBuilder().IsEnabled)
		{
			list.Add("2D cells");
		}
		list.AddRange(layerNames);
		return list;
	}

	/// <summary>
	/// TryGetValue resets value to null for names without an override, so one layer's override
	/// never carries over to the next. Every field is written when the EPANET engine is active.
	/// </summary>
	private void SaveAllLayersWithOverrides(Dictionary<string, LayerOverrides> overrides)
	{
		LayerOverrides value = null;
		List<string> layerNames = this.GetLayerNames(false);
		string format = Localizer2.GetLocalizedString("797");
		ProgressCounter progress = new ProgressCounter(string.Empty, layerNames.Count, true);
		foreach (string layerName in layerNames)
		{
			this.mainForm.SetCaption(string.Format(format, layerName));
			progress.Increment(1);
			TGIS_LayerVector layer = VectorLayerExtensions.FindLayerByName(this.mainForm.GisViewer, layerName) as TGIS_LayerVector;
			if (layer != null)
			{
				if (overrides != null)
				{
					overrides.TryGetValue(layerName, out value);
				}
				this.SaveLayerWithOverrides(layer, value, this.mainForm.IsEpanetEngine());
			}
		}
		progress.Finish();
	}

	/// <summary>
	/// Writes the results table without geometry, using the fields from the layer's
	/// LayerFieldConfig. Layers without that config, or that are not marked for saving, are
	/// skipped.
	/// </summary>
	private void SaveLayer(TGIS_LayerVector layer)
	{
		if (layer == null)
		{
			return;
		}
		if (layer.MustSave())
		{
			LayerFieldConfig config = layer.UserObject as LayerFieldConfig;
			if (config != null)
			{
				List<TField> fields = config.GetResultFields();
				string tableName = this.ResultsTableName(layer.Name);
				this.WriteLayerTable(layer, tableName, fields, false, null);
			}
		}
	}

	/// <summary>
	/// If the table already exists, rows go into name_temp; any stale temp table is dropped first.
	/// Only after success is the original dropped and the temp renamed back, so "Junctions" is
	/// rebuilt as "Junctions_temp" and then renamed to "Junctions". On failure the original table
	/// is left intact.
	/// </summary>
	private void WriteLayerTable(TGIS_LayerVector layer, string tableName, List<TField> fields, bool includeGeometry, LayerOverrides overrides = null)
	{
		bool failed = false;
		string originalName = null;
		if (this.columnIndexes.ContainsKey(tableName))
		{
			originalName = tableName;
			tableName += "_temp";
			if (this.columnIndexes.ContainsKey(tableName))
			{
				this.DropTable(tableName);
			}
		}
		try
		{
			List<long> ids = AppHelpers.GetAllShapeIds(layer);
			// The table is created outside the transaction, so a failed insert rolls back the rows
			// but not the new table.
			this.ExecuteSql(this.BuildCreateTableSql(tableName, fields, includeGeometry));
			using (SQLiteCommand sqliteCommand = new SQLiteCommand(this.databaseConnection))
			{
				using (SQLiteTransaction sqliteTransaction = this.databaseConnection.BeginTransaction())
				{
					ProgressCounter progress = new ProgressCounter(string.Format(Localizer2.GetLocalizedString("797"), layer.Name), ids.Count, false);
					string commandText = this.BuildInsertSql(tableName, fields, includeGeometry);
					sqliteCommand.CommandText = commandText;
					for (int i = 0; i < ids.Count; i++)
					{
						TGIS_Shape shape = layer.GetShape(ids[i]);
						shape = shape.MakeEditable();
						if (overrides != null)
						{
							string name = ShapeExtensions.GetName(shape);
							// A shape whose name the overrides mark as unselected is left out
							// entirely, and it is not counted in the progress.
							if (overrides.ContainsUnselected(name))
							{
								continue;
							}
						}
						this.BindShapeParameters(sqliteCommand, shape, fields, includeGeometry);
						sqliteCommand.ExecuteNonQuery();
						progress.Increment(1);
					}
					if (overrides != null)
					{
						// Override rows are appended after the layer's shapes, using the same
						// insert command.
						List<OverrideRow> overrideRows = overrides.GetShapeRecords();
						for (int j = 0; j < overrideRows.Count; j++)
						{
							this.BindOverrideParameters(sqliteCommand, overrideRows[j], fields);
							sqliteCommand.ExecuteNonQuery();
						}
					}
					// All inserts commit together. An exception before this point disposes the
					// transaction uncommitted, which rolls back the inserted rows.
					sqliteTransaction.Commit();
					progress.Finish();
				}
			}
		}
		catch (Exception arg)
		{
			failed = true;
			FormMessage.ShowTextWithIcon(string.Format("Error occured while saving '{0}' table:", tableName) + "\r\n" + DatabasePath + "\r\n" + AppHelpers.GetExceptionDetails(arg), MessageBoxIcon.Hand);
		}
		finally
		{
			// The rename happens only when an original table existed and no error occurred.
			if (originalName != null && !failed)
			{
				this.DropTable(originalName);
				string cmdText = string.Format("ALTER TABLE [{0}] RENAME TO [{1}]", tableName.Replace("]", "]]"), originalName.Replace("]", "]]"));
				this.ExecuteSql(cmdText);
			}
		}
	}

	private void BindOverrideParameters(SQLiteCommand command, OverrideRow row, List<TField> fields)
	{
		command.Parameters.Clear();
		command.Parameters.AddWithValue("@name", row.shapeName);
		for (int i = 0; i < fields.Count; i++)
		{
			string parameterName = "@f" + i.ToString();
			command.Parameters.AddWithValue(parameterName, row.GetFieldValue(fields[i]));
		}
	}

	/// <summary>
	/// Writes the user-fields table when the layer reports changes or overrides are given. If the
	/// computed field list is null or empty, any existing user-fields table is dropped instead of
	/// written.
	/// </summary>
	private void SaveLayerWithOverrides(TGIS_LayerVector layer, LayerOverrides overrides, bool allFields)
	{
		if (layer == null)
		{
			return;
		}
		if (layer.MustSave() || overrides != null)
		{
			LayerFieldConfig config = layer.UserObject as LayerFieldConfig;
			if (config != null)
			{
				string tableName = this.UserFieldsTableName(layer.Name);
				List<TField> fields = this.GetLayerFields(config, allFields);
				if (fields != null && fields.Count != 0)
				{
					this.WriteLayerTable(layer, tableName, fields, false, overrides);
					return;
				}
				if (this.columnIndexes.ContainsKey(tableName))
				{
					this.DropTable(tableName);
				}
			}
		}
	}

	/// <summary>
	/// Picks the field set. With allFields, a special layer with index 0 uses ListFields. Without
	/// allFields, a special layer with index 2 adds RimElev and index 0 adds the selected result
	/// fields. Every other case, including allFields on index 2, uses config.fieldList.
	/// </summary>
	private List<TField> GetLayerFields(LayerFieldConfig config, bool allFields)
	{
		if (allFields && config.GetIsSpecialLayer() && config.GetLayerIndex() == 0)
		{
			return this.ListFields(config);
		}
		if (!allFields && config.GetIsSpecialLayer())
		{
			if (config.GetLayerIndex() == 2)
			{
				return this.GetRimFields(config);
			}
			if (config.GetLayerIndex() == 0)
			{
				return this.GetAllLayerFields(config);
			}
		}
		return config.fieldList;
	}

	/// <summary>
	/// Starts from the config's field dictionary and adds each selected catalog field that the
	/// layer has. A name already present keeps its existing entry.
	/// </summary>
	private List<TField> GetAllLayerFields(LayerFieldConfig config)
	{
		Dictionary<string, TField> fields = config.GetFieldDictionary();
		List<FieldCatalog.FieldDefinition> definitions = this.mainForm.GetResultCatalog().GetSelectedDefinitions();
		for (int i = 0; i < definitions.Count; i++)
		{
			string fieldName = definitions[i].GetFieldName();
			TField tfield = config.FindFieldAny(fieldName);
			if (tfield != null && !fields.ContainsKey(fieldName))
			{
				fields[fieldName] = tfield;
			}
		}
		return fields.Values.ToList<TField>();
	}

	/// <summary>
	/// Adds RimElev to the config's field dictionary when the layer has that field and it is not
	/// already listed.
	/// </summary>
	private List<TField> GetRimFields(LayerFieldConfig config)
	{
		Dictionary<string, TField> fields = config.GetFieldDictionary();
		TField tfield = config.FindFieldAny("RimElev");
		if (tfield != null && !fields.ContainsKey(tfield.Name))
		{
			fields[tfield.Name] = tfield;
		}
		return fields.Values.ToList<TField>();
	}
}
