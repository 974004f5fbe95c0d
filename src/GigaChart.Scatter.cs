/*
 * Restores a saved scatter-graph favorite onto the chart, captures the chart's scatter settings
 * back into a favorite, and keeps the favorites list in step with what is shown; it also handles
 * timeseries import, time-range confirmation dialogs and scenario-linked series selection in the
 * tree. ShowScatter switches to the scatter tab and clears the graph data. It then calls
 * SyncSeriesSelection to mark each source's time series as selected before it applies the titles,
 * scatter type, trendline, groups and delta mode and redraws. CaptureScatterState does the
 * reverse, and RefreshScatterSelection uses CollectComparableScatters and SelectMatchingItem to
 * highlight the stored favorite that matches the current chart. The shared flags
 * IsSelectionSuppressed and IsTreeReset and the field lastSelectedIndex tie these steps together.
 * A non-null log means batch use: prompts are skipped and messages go to the log.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Drawing.Drawing2D;
using Gigasoft.ProEssentials;
using Gigasoft.ProEssentials.Enums;
using Nevron.UI.WinForm.Controls;
using Nevron.GraphicsCore;
using PCSWMM;
using PCSWMM.Properties;
using PCSWMM.Utility;
using PCSWMM.Enums;
using TatukGIS.NDK;

public partial class GigaChart : UserControl, ITabHost, IListHost, IFavoriteStore
{
	/// <summary>
	/// Marks the time series named by each source of the favorite as selected; anySelected ends
	/// true when at least one source resolved. With a non-null log no dialog is shown, failures are
	/// appended to that log, and anySelected is forced false if anything failed.
	/// </summary>
	private void SyncSeriesSelection(GraphFavorite favorite, System.Text.StringBuilder log, out bool anySelected)
	{
		// The state holds its own failure log, kept apart from the caller's log, and carries
		// ExpandRoot and TargetNode, which TrySelectPath may set through the ref parameter.
		NodeSearchState state = new NodeSearchState
		{
			Owner = this,
			Series = favorite,
			Log = new System.Text.StringBuilder()
		};
		// Files that IsFileLinked reports for mainForm have their selection cleared; every other
		// project file is passed by index to SelectFileAt.
		for (int i = 0; i < GetProjectModel().Files.Count; i++)
		{
			if (GigaChart.IsFileLinked(GetProjectModel().Files[i], mainForm))
			{
				GetProjectModel().Files[i]?.ClearSelection();
			}
			else
			{
				SelectFileAt(i);
			}
		}
		// In equation mode every scenario footer is switched off first, so only the scenarios
		// matched by a source below are switched back on.
		if (mainForm.ScenarioManager != null && state.Series.ShowEquation)
		{
			for (int j = 0; j < mainForm.ScenarioManager.Scenarios.Count; j++)
			{
				mainForm.ScenarioManager.Scenarios[j].ShowFooter = false;
			}
		}
		// Projects referenced by sources but not open are keyed case-insensitively, so a project
		// named by several sources is listed once with the index of its first source.
		Dictionary<string, int> missingProjects = new Dictionary<string, int>(StringComparer.InvariantCultureIgnoreCase);
		for (int k = 0; k < state.Series.Sources.Count; k++)
		{
			ScatterSource missingSource = state.Series.Sources[k];
			if (!string.IsNullOrEmpty(missingSource.Project))
			{
				int fileIndex;
				// Linear search with a trimmed, case-insensitive path compare; fileIndex equals
				// Files.Count when no open file matches.
				for (fileIndex = 0; fileIndex < GetProjectModel().Files.Count && !AppHelpers.EqualsIgnoreCaseTrimmed(missingSource.Project, GetProjectModel().Files[fileIndex].FilePath); fileIndex++)
				{
				}
				if (fileIndex >= GetProjectModel().Files.Count && !missingProjects.ContainsKey(missingSource.Project))
				{
					missingProjects.Add(missingSource.Project, k);
				}
			}
		}
		if (missingProjects.Count > 0)
		{
			string openPrompt = Localizer2.GetLocalizedString("5251");
			// Only in interactive mode (log null) is the user offered to open the missing
			// projects; in batch mode they stay unopened.
			if (log == null && FormMessage.ShowTextWithKindAndIcon(openPrompt, MessageButtons.YesNo, MessageBoxIcon.Question) == DlgResult.Yes)
			{
				foreach (string key in missingProjects.Keys)
				{
					OpenFile(key, true);
				}
			}
		}
		// Reset before the loop because TrySelectPath may fill these through the state.
		anySelected = false;
		state.ExpandRoot = null;
		state.TargetNode = null;
		for (int l = 0; l < state.Series.Sources.Count; l++)
		{
			ScatterSource source = state.Series.Sources[l];
			TreeNode treeNode;
			string path;
			// A source without a project falls back to the scenario manager's output path.
			if (string.IsNullOrEmpty(source.Project) && mainForm.ScenarioManager != null)
			{
				path = mainForm.ScenarioManager.OutputPath;
			}
			else
			{
				path = source.Project;
			}
			treeNode = FindNodeByPath2(path);
			LoadChildNodesOnExpand(treeNode);
			// No tree node for the path, so the code searches the context files directly and
			// selects the location on the data model instead of the tree.
			if (treeNode == null)
			{
				int m;
				for (m = 0; m < mainForm.GetContext().Files.Count; m++)
				{
					FileType fileType = mainForm.GetContext().Files[m];
					// Only the first context file with a matching path is used; the break after
					// this block ends the loop whether or not the function and location were
					// found.
					if (!AppHelpers.EqualsIgnoreCaseTrimmed(fileType.FilePath, path))
					{
						continue;
					}
					if (fileType.TryFindFunction(source.Dataset, source.Variable, out var functionType))
					{
						string name = source.Units;
						if (functionType.TryGetLocation(name, out var timeSeriesType))
						{
							timeSeriesType.IsSelected = true;
							if (!anySelected)
							{
								anySelected = true;
							}
							if (mainForm.ScenarioManager != null && fileType.IsScenario)
							{
								if (state.Series.ShowEquation)
								{
									// The scenario is looked up by the input file that has the
									// same base name, e.g. "run1.out" becomes "run1.inp".
									if (mainForm.ScenarioManager.TryGetScenarioByInput(Path.ChangeExtension(path, ".inp"), out var scenario))
									{
										scenario.ShowFooter = true;
									}
									else if (mainForm.IsSwmmEngine() && mainForm.GetLayerManager().LinkScenarioLayers && fileType.Format == FileFormat.FileScenario)
									{
										// name is reused here to hold the scenario path; the units
										// lookup above has already used it.
										name = mainForm.ScenarioManager.GetScenarioPath(fileType.FilePath);
										if (mainForm.ScenarioManager.TryGetScenarioByPath(name, out var scenario2))
										{
											scenario2.ShowFooter = true;
										}
									}
								}
								else if (fileType.Format == FileFormat.Tsb)
								{
									// For a TSB file outside equation mode the selection goes
									// through the tree node of the scenario manager's TsbPath.
									treeNode = FindNodeByPath2(mainForm.ScenarioManager.TsbPath);
									if (TrySelectPath(source, treeNode, ref state) && !anySelected)
									{
										anySelected = true;
									}
								}
							}
						}
					}
					break;
				}
				// m reaches Count only when no context file path matched; a found file with a
				// missing function or location is not logged.
				if (m >= mainForm.GetContext().Files.Count)
				{
					state.Log.AppendLine(string.Format(Localizer2.GetLocalizedString("5252"), path, source.Dataset, source.Units, source.Variable));
				}
			}
			else
			{
				// A tree node exists, so TrySelectPath does the selection and may set ExpandRoot
				// or TargetNode.
				if (TrySelectPath(source, treeNode, ref state) && !anySelected)
				{
					anySelected = true;
				}
				if (!state.Series.ShowEquation || mainForm.ScenarioManager == null)
				{
					continue;
				}
				// This path comparison is exact and case-sensitive, unlike the trimmed,
				// case-insensitive compares used elsewhere.
				if (mainForm.ScenarioManager.OutputPath == path && mainForm.ScenarioManager.TryGetScenarioByInput(Path.ChangeExtension(path, ".inp"), out var scenario3))
				{
					scenario3.ShowFooter = true;
				}
				else if (mainForm.IsSwmmEngine() && mainForm.GetLayerManager().LinkScenarioLayers && treeNode.Tag is FileType fileType2 && fileType2.Format == FileFormat.FileScenario)
				{
					string scenarioPath = mainForm.ScenarioManager.GetScenarioPath(fileType2.FilePath);
					if (mainForm.ScenarioManager.TryGetScenarioByPath(scenarioPath, out var scenario4))
					{
						scenario4.ShowFooter = true;
					}
				}
			}
		}
		// For scatter-stage favorites the first source's node becomes the target, replacing any
		// target TrySelectPath set.
		if (state.Series.Stage == ProcessStage.Value1 && state.Series.Sources.Count > 0)
		{
			state.TargetNode = FindScatterNode(state.Series.Sources[0]);
		}
		// The series tree is rebuilt only when there is more than one scenario and auto refresh is
		// checked, and this happens before the node is selected.
		if (mainForm.ScenarioManager != null && mainForm.ScenarioManager.Scenarios.Count > 1 && IsAutoRefreshChecked())
		{
			RebuildSeriesTree();
		}
		// TargetNode takes precedence over ExpandRoot; with neither set no node is selected.
		if (state.TargetNode != null)
		{
			SelectNode(state.TargetNode, false);
		}
		else if (state.ExpandRoot != null)
		{
			SelectNode(state.ExpandRoot, false);
		}
		RefreshSelectedLocations();
		RefreshAfterSelection();
		string failures = state.Log.ToString();
		// Failures are reported whenever the search log holds any entry.
		if (string.IsNullOrEmpty(failures))
		{
			return;
		}
		DlgResult dlgResult;
		// Batch mode appends the failures to the caller's log and answers No, so the favorite is
		// kept. Interactive mode writes them to the message log and asks whether to delete the
		// favorite.
		if (log != null)
		{
			log.AppendLine(failures);
			anySelected = false;
			dlgResult = DlgResult.No;
		}
		else
		{
			mainForm.WriteLogMessage(failures, AppConstants.ApplicationTitle);
			string deletePrompt = Localizer2.GetLocalizedString("5256");
			dlgResult = FormMessage.ShowTextWithKindAndIcon(deletePrompt, MessageButtons.YesNo, MessageBoxIcon.Question);
		}
		if (dlgResult != DlgResult.Yes)
		{
			return;
		}
		string scenarioName = state.Series.Name;
		// Removal is by name from both the favorite store and the combo list; an absent name
		// leaves everything untouched.
		if (mainForm.GetGraphFavorites().ContainsKey(scenarioName))
		{
			mainForm.GetGraphFavorites().Remove(scenarioName);
			gcontrol7_0.SelectedIndex(-1);
			gcontrol7_0.items.RemoveText(scenarioName);
			mainForm.RefreshStatusSafe(false);
		}
	}

	/// <summary>
	/// Walks the tree from the source's file node through dataset, variable and units, matching
	/// each level by prefix. Function nodes are loaded on demand when the variable node has no
	/// children. Returns null for a null source or any missing level.
	/// </summary>
	internal TreeNode FindScatterNode(ScatterSource source)
	{
		TreeNode treeNode = null;
		if (source != null)
		{
			TreeNode treeNode2 = FindOrAddTreeNode(fileTree, mainForm.GetContext().FindFile(source.Project), false);
			if (treeNode2 != null)
			{
				if ((treeNode2 = FindChildNode(treeNode2, source.Dataset)) != null && (treeNode2 = FindChildNode(treeNode2, source.Variable)) != null)
				{
					if (treeNode2.Nodes.Count == 0)
					{
						LoadFunctionNodes(treeNode2, false);
					}
					treeNode = FindChildNode(treeNode2, source.Units);
				}
			}
		}
		return treeNode;
	}

	/// <summary>
	/// Returns the first child whose text starts with prefix, ignoring case, so the order of
	/// children decides ties: "Flow" matches "Flow Rate" if that comes first. An empty prefix
	/// matches the first child. A null parent yields null.
	/// </summary>
	private TreeNode FindChildNode(TreeNode parent, string prefix)
	{
		if (parent != null && parent.Nodes != null)
		{
			foreach (TreeNode treeNode in parent.Nodes)
			{
				if (treeNode.Text.StartsWith(prefix, StringComparison.InvariantCultureIgnoreCase))
				{
					return treeNode;
				}
			}
		}
		return null;
	}

	/// <summary>
	/// Applies a scatter-stage favorite (Value1) to the chart and returns true only if some series
	/// was selected and the plot is visible rather than the error label. The entry value of
	/// IsSelectionSuppressed is restored in finally, whatever the steps below set it to.
	/// </summary>
	private bool ShowScatter(GraphFavorite favorite, System.Text.StringBuilder log)
	{
		if (favorite == null || favorite.Stage != ProcessStage.Value1)
		{
			return false;
		}
		bool wasSuppressed = IsSelectionSuppressed;
		IsSelectionSuppressed = true;
		try
		{
			if (!IsScatterTabSelected())
			{
				control4_0.SelectedTab = ntpScatter;
			}
			activeTab = ntpScatter;
			// Zero subsets and points clear the previous data before the new selection is applied.
			Graph.PeData.Subsets = 0;
			Graph.PeData.Points = 0;
			SyncSeriesSelection(favorite, log, out var anySelected);
			if (!anySelected)
			{
				return false;
			}
			gclass69_0.Titles.ScatterMainTitle = favorite.SeriesXName;
			gclass69_0.Titles.ScatterSubTitle = favorite.SeriesYName;
			// Combo indices 0 to 5 follow the scatter kinds listed; any other kind leaves the
			// combo unchanged.
			switch (favorite.ScatterKind)
			{
			case ScatterType.Scatter:
				cmbScatterType.SelectedIndex(0);
				break;
			case ScatterType.EventScatter:
				cmbScatterType.SelectedIndex(1);
				break;
			case ScatterType.EventMax:
				cmbScatterType.SelectedIndex(2);
				break;
			case ScatterType.EventMin:
				cmbScatterType.SelectedIndex(3);
				break;
			case ScatterType.EventMean:
				cmbScatterType.SelectedIndex(4);
				break;
			case ScatterType.EventTotal:
				cmbScatterType.SelectedIndex(5);
				break;
			}
			// BestFitLine and BestFitLine0 share one toggle that differs only by its flag; an
			// unlisted trendline leaves the display mode as it was.
			switch (favorite.Trendline)
			{
			case TrendlineType.None:
				SelectDisplayMode0();
				break;
			case TrendlineType.BestFitLine:
				SelectDisplayModeToggle(false);
				break;
			case TrendlineType.BestFitLine0:
				SelectDisplayModeToggle(true);
				break;
			case TrendlineType.BestFitCurve2:
				SelectDisplayMode2();
				break;
			case TrendlineType.BestFitCurve3:
				SelectDisplayMode3();
				break;
			case TrendlineType.BestFitCurve4:
				SelectDisplayMode4();
				break;
			}
			// Groups are restored only for aggregate scatters with saved group names; otherwise
			// comparison mode is turned off and the first entry of gclass199_0 is selected.
			if (HasAggregateScatter() && favorite.GroupNames.Count > 0)
			{
				IsTreeReset = true;
				PropertiesCommand.Checked = favorite.ShowEquation;
				EventsManager.SelectGroups(favorite.GroupNames);
			}
			else
			{
				IsTreeReset = false;
				IsSelectionSuppressed = true;
				gclass199_0.SelectedIndex = 0;
			}
			// ShowRSquared maps to the last combo entry; CaptureScatterState sets ShowRSquared
			// when the selected entry holds an int value, so the two stay symmetric.
			if (favorite.ShowRSquared)
			{
				IsSelectionSuppressed = true;
				cmbScatter.SelectedIndex(cmbScatter.items.GetCount() - 1);
			}
			else
			{
				SelectScatterItem(favorite.Comment);
			}
			if (favorite.DeltaMode == DeltaMode.Delta)
			{
				cmbDelta.SelectedIndex(1);
			}
			else if (favorite.DeltaMode == DeltaMode.DeltaPercent)
			{
				cmbDelta.SelectedIndex(2);
			}
			else if (favorite.DeltaMode == DeltaMode.None)
			{
				cmbDelta.SelectedIndex(0);
			}
			RefreshScatterPlot(true);
			// After the redraw, if the favorites list is not showing this favorite's name, an
			// interactive user is offered to delete it.
			if (gcontrol7_0.SelectedIndex() < 0 || gcontrol7_0.Text != favorite.Name)
			{
				string deletePrompt = Localizer2.GetLocalizedString("5256");
				if (log == null && FormMessage.ShowTextWithKindAndIcon(deletePrompt, MessageButtons.YesNo, MessageBoxIcon.Question) == DlgResult.Yes)
				{
					string favoriteName = favorite.Name;
					if (mainForm.GetGraphFavorites().ContainsKey(favoriteName))
					{
						mainForm.GetGraphFavorites().Remove(favoriteName);
						gcontrol7_0.SelectedIndex(-1);
						gcontrol7_0.items.RemoveText(favoriteName);
						mainForm.RefreshStatusSafe(false);
					}
				}
			}
			if (lblError.Visible && !graphScatter.Visible)
			{
				return false;
			}
			return true;
		}
		catch (Exception ex)
		{
			if (log != null)
			{
				log.AppendLine(AppHelpers.GetExceptionDetails(ex));
			}
		}
		finally
		{
			IsSelectionSuppressed = wasSuppressed;
		}
		return false;
	}

	/// <summary>
	/// Writes the current scatter chart settings into the favorite. It returns false without
	/// changes for a null favorite or an inactive scatter plot. ShowEquation and ShowRSquared are
	/// reset first and set again only from the current state.
	/// </summary>
	private bool CaptureScatterState(GraphFavorite favorite)
	{
		bool result;
		if (favorite == null)
		{
			result = false;
		}
		else if (!IsScatterPlotActive())
		{
			result = false;
		}
		else
		{
			favorite.Stage = ProcessStage.Value1;
			favorite.ScatterKind = GetScatterType();
			favorite.Trendline = GetTrendlineType();
			favorite.ShowEquation = false;
			favorite.ShowRSquared = false;
			favorite.SeriesXName = graphScatter.PeString.MainTitle;
			favorite.SeriesYName = graphScatter.PeString.SubTitle;
			favorite.Comment = cmbScatter.Text;
			favorite.DeltaMode = GetDeltaMode();
			TimeSeriesType timeSeriesType = null;
			// The selected combo value decides the capture: a TimeSeriesType is passed to
			// AddExistingSeries, while an int marks the R-squared entry and passes no series.
			if (cmbScatter.SelectedIndex() >= 0)
			{
				ListItem item = cmbScatter.items.GetItem(cmbScatter.SelectedIndex());
				if (item.Value is TimeSeriesType selectedSeries)
				{
					timeSeriesType = selectedSeries;
				}
				else if (item.Value is int)
				{
					favorite.ShowRSquared = true;
				}
			}
			AddExistingSeries(favorite, timeSeriesType);
			if (HasAggregateScatter())
			{
				favorite.ShowEquation = PropertiesCommand.Checked;
				// Names of hidden groups are appended only in comparison mode; existing GroupNames
				// entries are not cleared.
				if (IsTreeReset)
				{
					List<SeriesStyle> groups = mainForm.Graph.EventsManager.GetGroupList();
					for (int i = 0; i < groups.Count; i++)
					{
						if (groups[i].IsHidden)
						{
							favorite.GroupNames.Add(groups[i].Name);
						}
					}
				}
			}
			result = true;
		}
		return result;
	}

	/// <summary>
	/// While a run is active or queued the command cancels it. Otherwise, on the SWMM engine with a
	/// project, the user picks the range, a FileType is built from the answer and imported with a
	/// report.
	/// </summary>
	private void ImportTimeseriesCommand_Click(object sender, CommandEventArgs e)
	{
		if (mainForm.GetRunManager().IsRunning() || mainForm.GetRunManager().IsQueued())
		{
			mainForm.GetRunManager().Cancel();
		}
		else if (mainForm.IsSwmmEngine() && mainForm.GetProject() != null)
		{
			if (!ConfirmRecomputeRange(gclass65_0, timeSeriesTypes.Count, out var boolean))
			{
				return;
			}
			FileType fileType = BuildFileType(boolean);
			ImportFileSeries(fileType, false);
		}
	}

	/// <summary>
	/// Returns the number of timeseries the project imported, or 0 when fileType is null or yields
	/// none. Silent calls send the build log to the run manager; non-silent calls write it to the
	/// message log and record the import path when result is positive.
	/// </summary>
	internal int ImportFileSeries(FileType fileType, bool silent)
	{
		bool showReport = !silent;
		System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder();
		List<TTimeseries> timeseries = fileType?.BuildTimeseriesList(stringBuilder);
		if (timeseries == null || timeseries.Count == 0)
		{
			return 0;
		}
		int result = mainForm.GetProject().ImportTimeseries(timeseries, silent, out var importPath);
		string log = stringBuilder.ToString();
		if (showReport)
		{
			if (!string.IsNullOrEmpty(log))
			{
				mainForm.WriteLogMessage(log, AppConstants.ApplicationTitle);
			}
		}
		else if (!string.IsNullOrEmpty(log))
		{
			mainForm.GetRunManager().AppendLog(log);
		}
		mainForm.RefreshStatusSafe(true);
		mainForm.ProjectCtrl.RefreshItems();
		if (result > 0 && showReport)
		{
			mainForm.ImportHistory.Record(importPath);
		}
		return result;
	}

	/// <summary>
	/// No dialog is shown and the method returns true with useRange true when range is null or
	/// invalid. Otherwise choice 1 keeps the range, choice 0 returns true with useRange false, and
	/// any other choice or an exception returns false. This static variant has no owner window.
	/// </summary>
	internal static bool ConfirmLargeRange(TimeRange range, int count, out bool useRange)
	{
		useRange = true;
		if (range != null && range.IsValid)
		{
			try
			{
				DateTime dateTime = range.StartTime;
				DateTime endTime = range.EndTime;
				// The span is absolute whatever the order of the endpoints; 36 h 30 min is shown
				// as 36.5 hours after rounding to two decimals.
				TimeSpan timeSpan = ((dateTime > endTime) ? (dateTime - endTime) : (endTime - dateTime));
				TaskDialog taskDialog = new TaskDialog(null);
				taskDialog.AddOption(1, Resources.graph48S, Localizer2.GetLocalizedString("5257"), string.Format(Localizer2.GetLocalizedString("5258"), count, Math.Round(timeSpan.TotalHours, 2)));
				taskDialog.AddOption(0, Resources.graph48, Localizer2.GetLocalizedString("5259"), string.Format(Localizer2.GetLocalizedString("5260"), count));
				taskDialog.SetContent(Localizer2.GetLocalizedString("1631"), Localizer2.GetLocalizedString("5261"), null, (TaskDialogButtons)2, 1);
				switch (taskDialog.ShowAndGetChoice())
				{
				case 0:
					useRange = false;
					return true;
				case 1:
					return true;
				default:
					return false;
				}
			}
			catch (Exception ex)
			{
				AppHelpers.ShowErrorDialog(ex, null);
				return false;
			}
		}
		return true;
	}

	/// <summary>
	/// Same choices and results as ConfirmLargeRange with its own texts, owned by mainForm.
	/// </summary>
	private bool ConfirmDeleteRange(TimeRange range, int count, out bool useRange)
	{
		useRange = true;
		if (range != null && range.IsValid)
		{
			try
			{
				DateTime dateTime = range.StartTime;
				DateTime endTime = range.EndTime;
				TimeSpan timeSpan = ((dateTime > endTime) ? (dateTime - endTime) : (endTime - dateTime));
				TaskDialog taskDialog = new TaskDialog(mainForm);
				taskDialog.AddOption(1, Resources.graph48S, Localizer2.GetLocalizedString("5262"), string.Format(Localizer2.GetLocalizedString("5263"), count, Math.Round(timeSpan.TotalHours, 2)));
				taskDialog.AddOption(0, Resources.graph48, Localizer2.GetLocalizedString("5264"), string.Format(Localizer2.GetLocalizedString("5265"), count));
				taskDialog.SetContent(Localizer2.GetLocalizedString("5266"), Localizer2.GetLocalizedString("5267"), null, (TaskDialogButtons)2, 1);
				switch (taskDialog.ShowAndGetChoice())
				{
				case 0:
					useRange = false;
					return true;
				case 1:
					return true;
				default:
					return false;
				}
			}
			catch (Exception ex)
			{
				AppHelpers.ShowErrorDialog(ex, null);
				return false;
			}
		}
		return true;
	}

	/// <summary>
	/// Same pattern again; the count also appears in the dialog content.
	/// </summary>
	private bool ConfirmRecomputeRange(TimeRange range, int count, out bool useRange)
	{
		useRange = true;
		if (range != null && range.IsValid)
		{
			try
			{
				DateTime dateTime = range.StartTime;
				DateTime endTime = range.EndTime;
				TimeSpan timeSpan = ((dateTime > endTime) ? (dateTime - endTime) : (endTime - dateTime));
				TaskDialog taskDialog = new TaskDialog(mainForm);
				taskDialog.AddOption(1, Resources.graph48S, Localizer2.GetLocalizedString("5268"), string.Format(Localizer2.GetLocalizedString("5269"), count, Math.Round(timeSpan.TotalHours, 2)));
				taskDialog.AddOption(0, Resources.graph48, Localizer2.GetLocalizedString("5270"), string.Format(Localizer2.GetLocalizedString("5271"), count));
				taskDialog.SetContent(Localizer2.GetLocalizedString("5161"), string.Format(Localizer2.GetLocalizedString("5272"), count), null, (TaskDialogButtons)2, 1);
				switch (taskDialog.ShowAndGetChoice())
				{
				case 0:
					useRange = false;
					return true;
				case 1:
					return true;
				default:
					return false;
				}
			}
			catch (Exception ex)
			{
				AppHelpers.ShowErrorDialog(ex, null);
				return false;
			}
		}
		return true;
	}

	/// <summary>
	/// The formatted name line, then a blank line, then the second localized text.
	/// </summary>
	internal static string BuildErrorMessage(string name)
	{
		return string.Format(Localizer2.GetLocalizedString("4526"), name) + "\r\n\r\n" + Localizer2.GetLocalizedString("4542");
	}

	/// <summary>
	/// Highlights the stored favorite that matches the current chart, or clears the highlight.
	/// isHandlingSelection blocks re-entry. A null snapshot clears the combo selection and
	/// lastSelectedIndex.
	/// </summary>
	internal void RefreshScatterSelection()
	{
		if (mainForm == null)
		{
			return;
		}
		if (isHandlingSelection)
		{
			return;
		}
		List<GraphFavorite> candidates = new List<GraphFavorite>();
		GraphFavorite favorite = CreateGraphSnapshot("test", false);
		if (favorite == null)
		{
			lastSelectedIndex = -1;
			gcontrol7_0.SelectedIndex(-1);
			return;
		}
		if (!CollectComparableScatters(candidates, favorite))
		{
			return;
		}
		SelectMatchingItem(candidates, favorite);
	}

	/// <summary>
	/// Picks the first candidate for which IsSameAs holds and every snapshot source Matches some
	/// candidate source, in any order, so {A,B} matches {B,A}. For comparison favorites
	/// ShowEquation and the group names must also agree. No match clears the selection.
	/// </summary>
	private void SelectMatchingItem(List<GraphFavorite> candidates, GraphFavorite favorite)
	{
		foreach (GraphFavorite item in candidates)
		{
			bool containsAll = true;
			if (favorite.IsSameAs(item))
			{
				for (int i = 0; i < favorite.Sources.Count; i++)
				{
					int j;
					for (j = 0; j < item.Sources.Count && !favorite.Sources[i].Matches(item.Sources[j]); j++)
					{
					}
					if (j >= item.Sources.Count)
					{
						containsAll = false;
						break;
					}
				}
				if (containsAll && item.IsComparison)
				{
					// Group counts must be equal and each candidate group must appear in the
					// snapshot.
					if (item.ShowEquation != favorite.ShowEquation || favorite.GroupNames.Count != item.GroupNames.Count)
					{
						containsAll = false;
					}
					else
					{
						for (int k = 0; k < item.GroupNames.Count; k++)
						{
							if (!favorite.GroupNames.Contains(item.GroupNames[k]))
							{
								containsAll = false;
								break;
							}
						}
					}
				}
				if (!containsAll)
				{
					continue;
				}
				// The favorite is selected by name under suppression, and lastSelectedIndex
				// records the index that selection produced.
				IsSelectionSuppressed = true;
				gcontrol7_0.ApplyText(item.Name);
				lastSelectedIndex = gcontrol7_0.SelectedIndex();
				IsSelectionSuppressed = false;
				return;
			}
		}
		gcontrol7_0.SelectedIndex(-1);
		lastSelectedIndex = -1;
	}

	/// <summary>
	/// A candidate needs the same source count and stage; for stage Value0 its RangeMin and
	/// RangeMax must also exactly equal the current zoom X range. With no candidates the combo is
	/// cleared and false is returned.
	/// </summary>
	private bool CollectComparableScatters(List<GraphFavorite> candidates, GraphFavorite favorite)
	{
		foreach (GraphFavorite value in mainForm.GetGraphFavorites().Values)
		{
			if (value.Sources.Count == favorite.Sources.Count && value.Stage == favorite.Stage && (favorite.Stage != ProcessStage.Value0 || (value.RangeMin == Graph.PeGrid.Zoom.MinX && value.RangeMax == Graph.PeGrid.Zoom.MaxX)))
			{
				candidates.Add(value);
			}
		}
		if (candidates.Count == 0)
		{
			gcontrol7_0.SelectedIndex(-1);
			lastSelectedIndex = -1;
			return false;
		}
		return true;
	}

	internal void ToggleComparisonMode()
	{
		// Entering comparison mode clears the graph's checked command; both directions redraw.
		IsTreeReset = !IsTreeReset;
		if (IsTreeReset)
		{
			mainForm.Graph.ClearCheckedCommand();
		}
		RefreshScatterPlot(true);
	}

	/// <summary>
	/// Builds the style list for the popup. For an aggregate scatter with the int (R-squared) entry
	/// selected it takes every series. Otherwise it takes all series except the selected instance,
	/// one per ID, ignoring case. The popup's IsRenderOnGroups value, read after Display, becomes
	/// IsTreeReset.
	/// </summary>
	private void ShowScatterPopup()
	{
		try
		{
			if (cmbScatter.SelectedIndex() < 0 || !MyPopup.CanActivate())
			{
				return;
			}
			ListItem item = cmbScatter.items.GetItem(cmbScatter.SelectedIndex());
			TimeSeriesType timeSeriesType = null;
			List<LocationStyle> styles = new List<LocationStyle>();
			if (HasAggregateScatter() && item.Value is int)
			{
				for (int i = 0; i < timeSeriesTypes.Count; i++)
				{
					timeSeriesType = timeSeriesTypes[i];
					LocationStyle style = FindGraphItem(timeSeriesType.ID);
					styles.Add(style);
				}
			}
			else
			{
				timeSeriesType = null;
				if (item.Value is TimeSeriesType selectedSeries)
				{
					timeSeriesType = selectedSeries;
				}
				Dictionary<string, int> dictionary = new Dictionary<string, int>(StringComparer.InvariantCultureIgnoreCase);
				for (int j = 0; j < timeSeriesTypes.Count; j++)
				{
					// The object cast makes this a reference comparison, so only the exact
					// selected instance is skipped, not other series with equal values.
					if ((object)timeSeriesTypes[j] != timeSeriesType)
					{
						string iD = timeSeriesTypes[j].ID;
						if (!dictionary.ContainsKey(iD))
						{
							dictionary.Add(iD, j);
							LocationStyle style2 = FindGraphItem(iD);
							styles.Add(style2);
						}
					}
				}
			}
			NPopup nPopup = mainForm.CreatePopup(this);
			ScatterProperties scatterProperties = new ScatterProperties(nPopup);
			scatterProperties.ShowGroups(styles);
			nPopup.PlacementTarget = (Control)CommandSelect.Parent;
			nPopup.PlacementInfo.Offset = new NPoint(CommandSelect.VisualState.Bounds.Left, -2);
			nPopup.HostedControl = scatterProperties;
			nPopup.Size = new NSize(scatterProperties.Size);
			nPopup.Owner = mainForm;
			nPopup.Display();
			MyPopup.lastClickTime = DateTime.Now;
			IsTreeReset = scatterProperties.IsRenderOnGroups();
			scatterProperties.Dispose();
			scatterProperties = null;
			nPopup.Dispose();
		}
		catch (Exception ex)
		{
			AppHelpers.ShowErrorDialog(ex, null);
		}
	}

	/// <summary>
	/// For a series node from the scenario output, report or TSB file, or a SWMM layer file, this
	/// deselects the same function in the other scenarios' files. When auto refresh is on and the
	/// node is selected, it selects the same-named location in each other scenario whose footer is
	/// shown and reports the scenarios that lack it.
	/// </summary>
	internal void SelectTreeNodeSeries(TreeNode node)
	{
		if (node == null || mainForm.ScenarioManager == null)
		{
			return;
		}
		TimeSeriesType timeSeriesType = (TimeSeriesType)node.Tag;
		if (timeSeriesType == null || timeSeriesType.Fn == null || timeSeriesType.Fn.TSFile == null)
		{
			return;
		}
		// The node's selected state is read from its image key.
		bool boolean = node.ImageKey == SelectedKey;
		FunctionType fn = timeSeriesType.Fn;
		FileType tsFile = fn.TSFile;
		FileFormat format = tsFile.Format;
		string layerPath = null;
		// Files outside the scenario manager's three paths go on only as SWMM layer files; their
		// layer path locates the scenario TSB file.
		if (!AppHelpers.EqualsIgnoreCaseTrimmed(tsFile.FilePath, mainForm.ScenarioManager.OutputPath) && !AppHelpers.EqualsIgnoreCaseTrimmed(tsFile.FilePath, mainForm.ScenarioManager.ReportPath) && !AppHelpers.EqualsIgnoreCaseTrimmed(tsFile.FilePath, mainForm.ScenarioManager.TsbPath))
		{
			if (!mainForm.IsSwmmEngine() || !mainForm.GetLayerManager().IsLayerFile(tsFile))
			{
				return;
			}
			layerPath = tsFile.MapLayer.Path;
		}
		string category = fn.Category;
		string type = fn.Type;
		// Maps each scenario file path to its index, ignoring case; the first index wins for
		// duplicate paths.
		Dictionary<string, int> dictionary = new Dictionary<string, int>(StringComparer.InvariantCultureIgnoreCase);
		for (int i = 0; i < GetProjectModel().Files.Count; i++)
		{
			if (GetProjectModel().Files[i].IsScenario && !dictionary.ContainsKey(GetProjectModel().Files[i].FilePath))
			{
				dictionary.Add(GetProjectModel().Files[i].FilePath, i);
			}
		}
		for (int j = 0; j < mainForm.ScenarioManager.Scenarios.Count; j++)
		{
			if (!AppHelpers.EqualsIgnoreCaseTrimmed(mainForm.ScenarioManager.Scenarios[j].InputPath, mainForm.ScenarioManager.InputPath))
			{
				// FileScenario files resolve to the scenario's TSB path for the layer; other
				// formats resolve to the scenario's own file of the same format.
				string text = ((format != FileFormat.FileScenario) ? mainForm.ScenarioManager.Scenarios[j].projectFile.GetOwnFilePath(format) : mainForm.ScenarioManager.Scenarios[j].projectFile.GetScenarioTsbPath(layerPath));
				if (text != null && dictionary.ContainsKey(text))
				{
					dictionary.TryGetValue(text, out var value);
					DeselectMatchingSeries(GetProjectModel().Files[value], type, category);
				}
			}
		}
		string text2 = node.Text;
		// For a level-3 node, other siblings shown as selected are switched to unselected, leaving
		// one selected per parent.
		if (IsAutoRefreshChecked())
		{
			TreeNode treeNode = node;
			if (treeNode != null && treeNode.Level == 3)
			{
				treeNode = treeNode.Parent;
				foreach (TreeNode sibling in treeNode.Nodes)
				{
					if (sibling.ImageKey == SelectedKey && !AppHelpers.EqualsIgnoreCaseTrimmed(sibling.Text, text2))
					{
						sibling.ImageKey = UnselectedKey;
						sibling.SelectedImageKey = UnselectedKey;
					}
				}
			}
		}
		if (IsAutoRefreshChecked() && boolean)
		{
			// Location IDs are matched on their first space-separated token, so ID "N12 depth"
			// matches node text "N12".
			char[] separator = new char[1] { ' ' };
			int num = 0;
			System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder();
			for (int k = 0; k < mainForm.ScenarioManager.Scenarios.Count; k++)
			{
				// The current scenario and scenarios with hidden footers are skipped.
				if (AppHelpers.EqualsIgnoreCaseTrimmed(mainForm.ScenarioManager.Scenarios[k].InputPath, mainForm.ScenarioManager.InputPath) || !mainForm.ScenarioManager.Scenarios[k].ShowFooter)
				{
					continue;
				}
				int l;
				for (l = 0; l < GetProjectModel().Files.Count; l++)
				{
					tsFile = GetProjectModel().Files[l];
					string path = ((format != FileFormat.FileScenario) ? mainForm.ScenarioManager.Scenarios[k].projectFile.GetOwnFilePath(format) : mainForm.ScenarioManager.Scenarios[k].projectFile.GetScenarioTsbPath(layerPath));
					if (path != null && AppHelpers.EqualsIgnoreCaseTrimmed(path, tsFile.FilePath))
					{
						break;
					}
				}
				if (l >= GetProjectModel().Files.Count || !tsFile.TryFindFunction(category, type, out var functionType))
				{
					continue;
				}
				int n;
				for (n = 0; n < functionType.Locations.Count; n++)
				{
					timeSeriesType = functionType.Locations[n];
					string[] array = timeSeriesType.ID.Split(separator);
					if (array.Length != 0 && AppHelpers.EqualsIgnoreCaseTrimmed(array[0], text2))
					{
						timeSeriesType.IsSelected = true;
						break;
					}
				}
				// A scenario lacking the location is counted and named in the warning shown after
				// the loop.
				if (n >= functionType.Locations.Count)
				{
					num++;
					stringBuilder.AppendLine(mainForm.ScenarioManager.Scenarios[k].GetName());
				}
			}
			if (num > 0)
			{
				FormMessage.ShowTextWithCaptionAndIcon(string.Format(Localizer2.GetLocalizedString("5278") + "\r\n\r\n" + stringBuilder.ToString(), text2), string.Format(Localizer2.GetLocalizedString("5279"), text2), MessageBoxIcon.Hand);
			}
		}
	}

	/// <summary>
	/// Clears IsSelected on every location of the function found by category and type; if the file
	/// has no such function, nothing changes.
	/// </summary>
	private void DeselectMatchingSeries(FileType fileType, string type, string category)
	{
		if (!fileType.TryFindFunction(category, type, out var functionType))
		{
			return;
		}
		for (int i = 0; i < functionType.Locations.Count; i++)
		{
			TimeSeriesType timeSeriesType = functionType.Locations[i];
			if (timeSeriesType.IsSelected)
			{
				timeSeriesType.IsSelected = false;
			}
		}
	}
}
