/*
 * Saves and restores named graph snapshots (GraphFavorite) for a tabbed chart window, and keeps
 * the file tree and the scatter chart in step with them. CreateGraphSnapshot captures whichever
 * view is active: the scatter chart, the IDF tab, or the loaded time series with their
 * per-function scale settings. TryLoadFunctionSnapshot looks a snapshot up by name, and
 * ApplySnapshot routes it by Stage to the scatter, IDF or time-series restore.
 * SelectTabForToolsType is the inverse of GetCurrentGraphToolsType, so a saved GraphTool reopens
 * the same tab. RebuildGraphAsync clears the file selections and starts RunBatchProcessing on a
 * fresh workerThread.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Gigasoft.ProEssentials;
using Gigasoft.ProEssentials.Enums;
using Nevron.UI.WinForm.Controls;
using PCSWMM;
using PCSWMM.Enums;

public partial class GigaChart
{
	/// <summary>
	/// Resets the scatter chart to an empty numeric point plot. Data, annotations and multi-axis
	/// groups are cleared first so nothing from the previous plot carries over.
	/// </summary>
	private void ConfigureScatterGraph()
	{
		((DataItems)graphScatter.PeData).X.Clear();
		((DataItems)graphScatter.PeData).Y.Clear();
		ClearGraphAnnotations(graphScatter);
		ClearLineAnnotations(graphScatter);
		graphScatter.PeAnnotation.Line.XAxisShow = true;
		graphScatter.PeAnnotation.Line.YAxisShow = true;
		graphScatter.PeGrid.MultiAxesSubsets.Clear();
		graphScatter.PeGrid.MultiAxesProportions.Clear();
		((ConfigureItems)graphScatter.PeConfigure).ImageAdjustTop = 50;
		((ConfigureItems)graphScatter.PeConfigure).ImageAdjustBottom = 50;
		((ConfigureItems)graphScatter.PeConfigure).ImageAdjustLeft = 50;
		((ConfigureItems)graphScatter.PeConfigure).ImageAdjustRight = 50;
		((HotSpotUIItems)graphScatter.PeUserInterface.HotSpot).Data = true;
		((BaseGraphHotSpotUIItems)graphScatter.PeUserInterface.HotSpot).Size = HotSpotSize.Large;
		((BaseGraphAllowPlotItems)graphScatter.PePlot.Allow).Spline = false;
		((BaseGraphAllowPlotItems)graphScatter.PePlot.Allow).PointsPlusSpline = false;
		((BaseGraphAllowPlotItems)graphScatter.PePlot.Allow).BestFitLine = true;
		((BaseGraphAllowPlotItems)graphScatter.PePlot.Allow).BestFitCurve = true;
		((BaseGraphAllowPlotItems)graphScatter.PePlot.Allow).Area = false;
		((BaseGraphDataItems)graphScatter.PeData).AutoScaleData = false;
		((BaseGraphDataItems)graphScatter.PeData).NullDataValue = -99999.0;
		// Both axes use -99999.0 as the null marker, so a pair missing its value on either axis is
		// left out of the plot.
		graphScatter.PeData.NullDataValueX = -99999.0;
		((ColorItems)graphScatter.PeColor).BitmapGradientMode = true;
		((ConfigureItems)graphScatter.PeConfigure).PrepareImages = true;
		((ConfigureItems)graphScatter.PeConfigure).BorderTypes = TABorder.SingleLine;
		((FontItems)graphScatter.PeFont).MainTitle.Font = "Arial";
		((FontItems)graphScatter.PeFont).SubTitle.Font = "Arial";
		((FontItems)graphScatter.PeFont).Label.Font = "Arial";
		((FontItems)graphScatter.PeFont).Fixed = true;
		((BaseGraphOptionGridItems)graphScatter.PeGrid.Option).MultiAxisStyle = MultiAxisStyle.GroupAllAxes;
		((BaseGraphOptionGridItems)graphScatter.PeGrid.Option).MultiAxesSeparators = MultiAxesSeparators.Thin;
		((ConfigureGridItems)graphScatter.PeGrid.Configure).XAxisScaleControl = Gigasoft.ProEssentials.Enums.ScaleControl.Normal;
		((BaseGraphConfigureGridItems)graphScatter.PeGrid.Configure).YAxisScaleControl = Gigasoft.ProEssentials.Enums.ScaleControl.Normal;
		((ConfigureGridItems)graphScatter.PeGrid.Configure).ManualScaleControlX = ManualScaleControl.None;
		((ConfigureGridItems)graphScatter.PeGrid.Configure).ManualScaleControlY = ManualScaleControl.None;
		((LegendItems)graphScatter.PeLegend).SimplePoint = true;
		((LegendItems)graphScatter.PeLegend).SimpleLine = true;
		((LegendItems)graphScatter.PeLegend).Style = LegendStyle.OneLine;
		((ScrollbarUIItems)graphScatter.PeUserInterface.Scrollbar).ScrollingHorzZoom = true;
		((AllowUIItems)graphScatter.PeUserInterface.Allow).Customization = false;
		((AllowUIItems)graphScatter.PeUserInterface.Allow).FocalRect = false;
		((BaseGraphMenuUIItems)graphScatter.PeUserInterface.Menu).AnnotationControl = false;
		((BaseGraphAllowUIItems)graphScatter.PeUserInterface.Allow).ZoomStyle = ZoomStyle.Ro2Not;
		((BaseGraphAllowUIItems)graphScatter.PeUserInterface.Allow).Zooming = AllowZooming.HorzAndVert;
		((AllowUIItems)graphScatter.PeUserInterface.Allow).Popup = false;
		((HotSpotUIItems)graphScatter.PeUserInterface.HotSpot).Data = false;
		((HotSpotUIItems)graphScatter.PeUserInterface.HotSpot).Data = true;
		((BaseGraphCursorUIItems)graphScatter.PeUserInterface.Cursor).PromptTracking = true;
		((BaseGraphCursorUIItems)graphScatter.PeUserInterface.Cursor).PromptStyle = CursorPromptStyle.XYValues;
		((BaseGraphCursorUIItems)graphScatter.PeUserInterface.Cursor).PromptLocation = CursorPromptLocation.ToolTip;
		// Any properties ApplyGraphAppearance sets replace the values above. The lines after it
		// are applied last, so the scroll and wheel behaviour below always holds.
		ApplyGraphAppearance(graphScatter);
		((BaseGraphScrollbarUIItems)graphScatter.PeUserInterface.Scrollbar).MouseDraggingX = false;
		((ScrollbarUIItems)graphScatter.PeUserInterface.Scrollbar).MouseWheelFunction = MouseWheelFunction.HorizontalZoom;
		((TextItems)graphScatter.PeString).MultiBottomTitles.Clear();
		((BaseGraphDataItems)graphScatter.PeData).UsingXDataii = false;
		// X values are plain numbers here, not dates, so date handling is turned off and the
		// points are drawn unjoined.
		graphScatter.PeData.DateTimeMode = false;
		graphScatter.PePlot.Method = SGraphPlottingMethod.Point;
	}

	/// <summary>
	/// isAntiAliased is true only while RefreshView runs. activeTab wins, and the objective tab is
	/// the fallback when no tab was recorded.
	/// </summary>
	internal void ResetSelectedTab()
	{
		isAntiAliased = true;
		if (activeTab != null)
		{
			control4_0.SelectedTab = activeTab;
		}
		else
		{
			control4_0.SelectedTab = ntpObjective;
		}
		RefreshView(true);
		isAntiAliased = false;
	}

	/// <summary>
	/// Moves off the scatter tab; any other tab is left as it is.
	/// </summary>
	internal void SelectObjectiveTabIfScatter()
	{
		if (IsScatterTabSelected())
		{
			control4_0.SelectedTab = ntpObjective;
		}
	}

	/// <summary>
	/// Rebuilds the selected file's tree node, reselects its functions, clears the combo selection
	/// and redraws. Errors go to a dialog instead of propagating.
	/// </summary>
	internal void ReloadFileData()
	{
		try
		{
			FileType fileType = GetProjectModel().GetSelectedFile();
			AddFileNode(fileTree, fileType, true);
			SyncFunctionTreeWithFile(fileType);
			data.ClearComboSelection();
			RefreshView(true);
		}
		catch (Exception ex)
		{
			AppHelpers.ShowErrorDialog(ex, null);
		}
	}

	internal void SyncFunctionTreeWithFile(FileType fileType)
	{
		// Files without a function list have nothing to select, so the tree is left unchanged.
		if (fileType != null && fileType.Fns != null)
		{
			TreeNode treeNode = FindOrAddTreeNode(fileTree, fileType, false);
			if (treeNode != null)
			{
				Dictionary<string, FunctionType> functions = fileType.GetSelectedFunctions();
				SelectFunctionNodes(treeNode, functions);
			}
		}
	}

	/// <summary>
	/// For each selected function, only the first category node accepted by CategoryIs is searched.
	/// Inside it, the function node is found by reference equality on Tag. fileTree.SelectedNode
	/// becomes the first selected series found, or null when none is found, which clears the
	/// selection.
	/// </summary>
	private void SelectFunctionNodes(TreeNode parentNode, Dictionary<string, FunctionType> functions)
	{
		TreeNode treeNode = null;
		if (functions != null && functions.Count != 0 && parentNode != null)
		{
			foreach (FunctionType item in functions.Values)
			{
				foreach (TreeNode node in parentNode.Nodes)
				{
					if (!item.CategoryIs(node.Text))
					{
						continue;
					}
					ExpandAndMarkNode(node);
					foreach (TreeNode node2 in node.Nodes)
					{
						if (node2.Tag == item)
						{
							ExpandAndMarkNode(node2);
							if (treeNode == null)
							{
								treeNode = FindSelectedSeriesNode(node2);
							}
							break;
						}
					}
					// Leaves after the first matching category even when the function node was not
					// under it.
					break;
				}
			}
			fileTree.SelectedNode = treeNode;
		}
	}

	/// <summary>
	/// Every child of a function node must carry a TimeSeriesType tag, because each Tag is cast
	/// before IsSelected is read.
	/// </summary>
	private TreeNode FindSelectedSeriesNode(TreeNode functionNode)
	{
		foreach (TreeNode node in functionNode.Nodes)
		{
			if (((TimeSeriesType)node.Tag).IsSelected)
			{
				return node;
			}
		}
		return null;
	}

	private void ExpandAndMarkNode(TreeNode node)
	{
		// Level-2 nodes get their children loaded on first expansion, which is why an empty one is
		// filled before Expand.
		if (node.Nodes.Count == 0 && node.Level == 2)
		{
			LoadFunctionNodes(node, false);
		}
		node.Expand();
		node.ImageKey = ExpandedImageKey;
		node.SelectedImageKey = ExpandedImageKey;
	}

	/// <summary>
	/// A live, non-busy worker is cancelled, aborted, given up to one second to finish, and its
	/// progress bar is closed. The new thread receives layerLinks as its start argument.
	/// </summary>
	internal void RebuildGraphAsync(List<LayerLinks> layerLinks)
	{
		bool flag = true;
		try
		{
			if (workerThread != null && !isBusy && workerThread.IsAlive)
			{
				SetCancelRequested();
				workerThread.Abort();
				workerThread.Join(1000);
				mainForm.CloseBar();
			}
			// The test is exact equality, so Ctrl plus Shift does not count as Ctrl and the
			// selections are still cleared. Only Ctrl alone keeps them.
			if (ModifierKeys != Keys.Control)
			{
				List<FileType> files = new List<FileType>();
				for (int i = 0; i < layerLinks.Count; i++)
				{
					for (int j = 0; j < layerLinks[i].Links.Count; j++)
					{
						FileType fileType = layerLinks[i].Links[j].FileType;
						int k;
						// The empty body only advances k. It stops at the index of the same
						// FileType reference, or at files.Count when the file is new. Example:
						// links A, B, A give files [A, B].
						for (k = 0; k < files.Count && fileType != files[k]; k++)
						{
						}
						if (k >= files.Count)
						{
							files.Add(fileType);
						}
					}
				}
				for (int i = 0; i < files.Count; i++)
				{
					ClearSelectionForFile(files[i]);
				}
			}
			mainForm.SelectProjectFileInGraph();
			// Scenario files are marked changed only for the SWMM or EPANET engine and only when
			// mainForm.gclass1_0.method_114(true) returns true.
			if ((mainForm.IsSwmmEngine() || mainForm.IsEpanetEngine()) && mainForm.gclass1_0 != null && mainForm.gclass1_0.method_114(true))
			{
				MarkScenarioFilesChanged();
			}
			RefreshView(true);
			// isBusy is cleared before the new worker starts. This matters because the cancel
			// branch above only stops a worker whose isBusy is false.
			isBusy = false;
			workerThread = new Thread(RunBatchProcessing);
			workerThread.Start(layerLinks);
		}
		catch (Exception ex)
		{
			if (flag)
			{
				AppHelpers.ShowErrorDialog(ex, null);
			}
		}
	}

	/// <summary>
	/// Returns null when capture fails, when nothing is loaded, or when an exception occurs.
	/// Messages appear only if showMessages is true. An empty name falls back to gcontrol7_0.Text.
	/// </summary>
	private GraphFavorite CreateGraphSnapshot(string name, bool showMessages)
	{
		GraphFavorite result = null;
		try
		{
			if (string.IsNullOrEmpty(name))
			{
				name = gcontrol7_0.Text;
			}
			if (IsScatterTabSelected())
			{
				result = new GraphFavorite(name);
				if (!CaptureScatterState(result))
				{
					if (showMessages)
					{
						FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("5249"), MessageBoxIcon.Hand);
					}
					result = null;
				}
				return result;
			}
			if (IsIdfTabSelected())
			{
				result = new GraphFavorite(name);
				result.SeriesXName = gclass69_0.Properties.MainTitle3;
				result.SeriesYName = gclass69_0.Properties.SubTitle3;
				if (!idfTab.SaveToFavorite(result))
				{
					if (showMessages)
					{
						FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("9651"), MessageBoxIcon.Hand);
					}
					result = null;
				}
				return result;
			}
			if (timeSeriesTypes != null && timeSeriesTypes.Count > 0)
			{
				// On the duration tab, exceedancePlot.CaptureSettings builds the favorite so its
				// plot settings are included.
				result = ((!IsDurationTabSelected()) ? new GraphFavorite(name) : exceedancePlot.CaptureSettings(name));
				result.AutoScaleMode = gclass69_0.Properties.InvertRainfall;
				// The current X zoom is saved here; ApplySnapshot restores it only when it passes
				// its range checks.
				result.RangeMin = Graph.PeGrid.Zoom.MinX;
				result.RangeMax = Graph.PeGrid.Zoom.MaxX;
				if (IsDurationTabSelected())
				{
					result.SeriesXName = gclass69_0.Properties.MainTitle2;
					result.SeriesYName = gclass69_0.Properties.SubTitle2;
				}
				else
				{
					result.SeriesXName = Graph.PeString.MainTitle;
					result.SeriesYName = Graph.PeString.SubTitle;
				}
				// ShowEquation stores IsAutoRefreshChecked, and TryLoadFunctionSnapshot later
				// writes it back to PropertiesCommand.Checked.
				result.ShowEquation = IsAutoRefreshChecked();
				result.GraphTool = GetCurrentGraphToolsType();
				if (!string.IsNullOrEmpty(gclass69_0.Properties.TypeName))
				{
					result.ActiveFunction = gclass69_0.GetGraphStyle(gclass69_0.Properties.TypeName, gclass69_0.Properties.Units).Clone();
				}
				result.Label = gclass69_0.Properties.Location;
				// Each function type adds a clone of its live graph style, not the live object
				// itself, in functionTypes order.
				for (int i = 0; i < functionTypes.Count; i++)
				{
					FunctionGraph functionGraph = gclass69_0.GetGraphStyle(functionTypes[i].Type, functionTypes[i].DataUnits);
					functionGraph = functionGraph.Clone();
					result.Ranges.Add(functionGraph);
				}
				// A null first series keeps the current order of timeSeriesTypes.
				AddExistingSeries(result, null);
				return result;
			}
			// Reached when no time series are loaded, so result is still null.
			if (showMessages)
			{
				FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("4655"), MessageBoxIcon.Hand);
			}
			return result;
		}
		catch (Exception ex)
		{
			if (showMessages)
			{
				AppHelpers.ShowErrorDialog(ex, null);
			}
			result = null;
			return result;
		}
	}

	/// <summary>
	/// The first series goes first, followed by the rest in their existing order. Example: [A, B,
	/// C] with firstSeries B gives [B, A, C]. Series whose file path is empty or missing on disk
	/// are skipped.
	/// </summary>
	private void AddExistingSeries(GraphFavorite favorite, TimeSeriesType firstSeries)
	{
		List<TimeSeriesType> series = new List<TimeSeriesType>();
		if (firstSeries == null)
		{
			series = timeSeriesTypes;
		}
		else
		{
			series.Add(firstSeries);
			for (int i = 0; i < timeSeriesTypes.Count; i++)
			{
				TimeSeriesType timeSeriesType = timeSeriesTypes[i];
				if (timeSeriesType != firstSeries)
				{
					series.Add(timeSeriesType);
				}
			}
		}
		for (int i = 0; i < series.Count; i++)
		{
			TimeSeriesType timeSeriesType = series[i];
			FileType tSFile = timeSeriesType.Fn.TSFile;
			if (!string.IsNullOrEmpty(tSFile.FilePath) && System.IO.File.Exists(tSFile.FilePath))
			{
				ScatterSource item = CreateSeriesInfo(timeSeriesType);
				favorite.Sources.Add(item);
			}
		}
	}

	/// <summary>
	/// Project is null when the series comes from the file that matches
	/// mainForm.gclass1_0.string_110, compared trimmed and case-insensitively, under the SWMM or
	/// EPANET engine. Otherwise Project holds the file path.
	/// </summary>
	internal ScatterSource CreateSeriesInfo(TimeSeriesType series)
	{
		if (series == null)
		{
			return null;
		}
		ScatterSource source = new ScatterSource();
		if ((mainForm.IsSwmmEngine() || mainForm.IsEpanetEngine()) && mainForm.gclass1_0 != null && AppHelpers.EqualsIgnoreCaseTrimmed(series.Fn.TSFile.FilePath, mainForm.gclass1_0.string_110))
		{
			source.Project = null;
		}
		else
		{
			source.Project = series.Fn.TSFile.FilePath;
		}
		source.Dataset = series.Fn.Category;
		source.Variable = series.Fn.Type;
		source.Units = series.ID;
		return source;
	}

	/// <summary>
	/// The tabs are tested in a fixed order, and ObjectiveFn is returned when none of them matches.
	/// </summary>
	private GraphToolsTypes GetCurrentGraphToolsType()
	{
		GraphToolsTypes result = GraphToolsTypes.ObjectiveFn;
		if (control4_0.SelectedTab == ntpError)
		{
			result = GraphToolsTypes.ErrorFn;
		}
		else if (control4_0.SelectedTab == ntpStorage)
		{
			result = GraphToolsTypes.StorageFn;
		}
		else if (control4_0.SelectedTab == ntpPattern)
		{
			result = GraphToolsTypes.TimePatternCreator;
		}
		else if (control4_0.SelectedTab == ntpEdit)
		{
			result = GraphToolsTypes.EditTimeseries;
		}
		else if (control4_0.SelectedTab == deriveTab)
		{
			result = GraphToolsTypes.Derive;
		}
		else if (control4_0.SelectedTab == dataTab)
		{
			result = GraphToolsTypes.Audit;
		}
		else if (control4_0.SelectedTab == ntpEvents)
		{
			result = GraphToolsTypes.EventAnalysis;
		}
		else if (IsDurationTabSelected())
		{
			result = GraphToolsTypes.Duration;
		}
		else if (control4_0.SelectedTab == ntpData)
		{
			result = GraphToolsTypes.Data;
		}
		else if (IsIdfTabSelected())
		{
			result = GraphToolsTypes.IDF;
		}
		else if (IsScatterTabSelected())
		{
			result = GraphToolsTypes.ScatterPlots;
		}
		return result;
	}

	/// <summary>
	/// Any value without its own branch falls back to the objective tab.
	/// </summary>
	private void SelectTabForToolsType(GraphToolsTypes toolsType)
	{
		NTabPage selectedTab;
		if (toolsType == GraphToolsTypes.ErrorFn)
		{
			selectedTab = ntpError;
		}
		else if (toolsType == GraphToolsTypes.StorageFn)
		{
			selectedTab = ntpStorage;
		}
		else if (toolsType == GraphToolsTypes.TimePatternCreator)
		{
			selectedTab = ntpPattern;
		}
		else if (toolsType == GraphToolsTypes.EditTimeseries)
		{
			selectedTab = ntpEdit;
		}
		else if (toolsType == GraphToolsTypes.Derive)
		{
			selectedTab = deriveTab;
		}
		else if (toolsType == GraphToolsTypes.Audit)
		{
			selectedTab = dataTab;
		}
		else if (toolsType == GraphToolsTypes.EventAnalysis)
		{
			selectedTab = ntpEvents;
		}
		else if (toolsType == GraphToolsTypes.Duration)
		{
			selectedTab = ntpDuration;
		}
		else if (toolsType == GraphToolsTypes.Data)
		{
			selectedTab = ntpData;
		}
		else if (toolsType == GraphToolsTypes.IDF)
		{
			selectedTab = idfTab2;
		}
		else if (toolsType == GraphToolsTypes.ScatterPlots)
		{
			selectedTab = ntpScatter;
		}
		else
		{
			selectedTab = ntpObjective;
		}
		control4_0.SelectedTab = selectedTab;
	}

	/// <summary>
	/// The handler skips work when selection is suppressed, nothing is selected, or the same index
	/// was already loaded. The control is disabled while the snapshot loads.
	/// </summary>
	private void OnFunctionSelectionChanged(object sender, EventArgs e)
	{
		try
		{
			isHandlingSelection = true;
			if (!IsSelectionSuppressed && gcontrol7_0.SelectedIndex() >= 0)
			{
				if (gcontrol7_0.SelectedIndex() == lastSelectedIndex)
				{
					// This early return still runs the finally block, which re-enables the control
					// and restores focus.
					return;
				}
				Enabled = false;
				TryLoadFunctionSnapshot(gcontrol7_0.Text, null, out var _);
				Enabled = true;
				mainForm.IsBusy = true;
				gcontrol7_0.Focus();
				mainForm.IsBusy = false;
				// The index is recorded only after a load, so choosing the same entry again does
				// nothing.
				lastSelectedIndex = gcontrol7_0.SelectedIndex();
			}
		}
		catch (Exception ex)
		{
			AppHelpers.ShowErrorDialog(ex, null);
		}
		finally
		{
			isHandlingSelection = false;
			if (!Enabled)
			{
				Enabled = true;
			}
			if (!gcontrol7_0.Focused)
			{
				gcontrol7_0.Focus();
			}
		}
	}

	/// <summary>
	/// Returns false for an empty name, a missing favorites dictionary, or an unknown or null
	/// entry. When log is given, a localized "not found" line is appended. Otherwise the result
	/// comes from ApplySnapshot.
	/// </summary>
	internal bool TryLoadFunctionSnapshot(string name, StringBuilder log, out GraphFavorite favorite)
	{
		favorite = null;
		if (string.IsNullOrEmpty(name))
		{
			return false;
		}
		if (mainForm.GetGraphFavorites() == null)
		{
			return false;
		}
		if (mainForm.GetGraphFavorites().ContainsKey(name))
		{
			mainForm.GetGraphFavorites().TryGetValue(name, out favorite);
		}
		else if (log != null)
		{
			log.AppendLine(string.Format(Localizer2.GetLocalizedString("5250"), name));
		}
		if (favorite == null)
		{
			if (log != null)
			{
				log.AppendLine(string.Format(Localizer2.GetLocalizedString("5250"), name));
			}
			return false;
		}
		PropertiesCommand.Checked = favorite.ShowEquation;
		return ApplySnapshot(favorite, log);
	}

	/// <summary>
	/// Stage Value1 restores a scatter view and Value3 an IDF view. Value2 always forces the
	/// Duration tool, and every other stage follows the time-series path below.
	/// </summary>
	private bool ApplySnapshot(GraphFavorite favorite, StringBuilder log)
	{
		if (favorite == null)
		{
			return false;
		}
		if (favorite.Stage == ProcessStage.Value1)
		{
			return ShowScatter(favorite, log);
		}
		if (favorite.Stage == ProcessStage.Value3)
		{
			return ShowIdfSnapshot(favorite, log);
		}
		if (favorite.Stage == ProcessStage.Value2 && favorite.GraphTool != GraphToolsTypes.Duration)
		{
			favorite.GraphTool = GraphToolsTypes.Duration;
		}
		SelectTabForToolsType(favorite.GraphTool);
		// If the tools type led to the scatter or IDF tab, ResetSelectedTab moves away to
		// activeTab or the objective tab.
		if (IsScatterTabSelected() || IsIdfTabSelected())
		{
			ResetSelectedTab();
		}
		// When no series could be selected, the chart is updated and false is returned, leaving
		// titles and scales unchanged.
		SyncSeriesSelection(favorite, log, out var hasSeries);
		if (hasSeries)
		{
			gclass69_0.Properties.InvertRainfall = favorite.AutoScaleMode;
			if (favorite.Stage == ProcessStage.Value2)
			{
				gclass69_0.Properties.MainTitle2 = favorite.SeriesXName;
				gclass69_0.Properties.SubTitle2 = favorite.SeriesYName;
			}
			else
			{
				gclass69_0.Properties.MainTitle = favorite.SeriesXName;
				gclass69_0.Properties.SubTitle = favorite.SeriesYName;
			}
			objFn.LoadValues(favorite.ActiveFunction);
			for (int i = 0; i < favorite.Ranges.Count; i++)
			{
				// Each saved range is matched to a live style by FunctionName and Subtitle. Only
				// its scale and range fields are copied onto that live style.
				FunctionGraph functionGraph = gclass69_0.GetGraphStyle(favorite.Ranges[i].FunctionName, favorite.Ranges[i].Subtitle);
				functionGraph.ScaleType = favorite.Ranges[i].ScaleType;
				functionGraph.ManualMin = favorite.Ranges[i].ManualMin;
				functionGraph.ManualMax = favorite.Ranges[i].ManualMax;
				functionGraph.RangeMin = favorite.Ranges[i].RangeMin;
				functionGraph.RangeMax = favorite.Ranges[i].RangeMax;
				functionGraph.Spacing = favorite.Ranges[i].Spacing;
			}
			if (favorite.Stage == ProcessStage.Value2)
			{
				exceedancePlot.RestoreSettings(favorite);
			}
			RefreshView(true);
			if (favorite.GraphTool != GraphToolsTypes.Duration)
			{
				// The zoom is restored only when RangeMin is above zero, RangeMax is not 100 and
				// RangeMax exceeds RangeMin. Example: 10 to 50 zooms in, while 0 to 100 or 30 to
				// 20 resets to the full 0 to 100 range with zoom off.
				if (favorite.RangeMin > 0.0 && favorite.RangeMax != 100.0 && favorite.RangeMax > favorite.RangeMin)
				{
					Graph.PeGrid.Zoom.MinX = favorite.RangeMin;
					Graph.PeGrid.Zoom.MaxX = favorite.RangeMax;
					Graph.PeGrid.Zoom.Mode = true;
				}
				else
				{
					Graph.PeGrid.Zoom.MinX = 0.0;
					Graph.PeGrid.Zoom.MaxX = 100.0;
					Graph.PeGrid.Zoom.Mode = false;
				}
				((Control)Graph).Refresh();
				UpdateActiveTab(false, false);
			}
			PushZoomHistory();
			RefreshScatterSelection();
			if (AutoScrollEnabled)
			{
				ZoomToLatestTime();
			}
			return true;
		}
		UpdateChart();
		return false;
	}

	/// <summary>
	/// Selection handling is suppressed during the switch, so OnFunctionSelectionChanged ignores
	/// events raised by it; the earlier value is restored in finally. Exceptions go to the log, if
	/// given, and the method returns false.
	/// </summary>
	private bool ShowIdfSnapshot(GraphFavorite favorite, StringBuilder log)
	{
		bool previousSuppressed = IsSelectionSuppressed;
		IsSelectionSuppressed = true;
		try
		{
			if (!IsIdfTabSelected())
			{
				control4_0.SelectedTab = idfTab2;
			}
			// Recording the IDF tab as activeTab makes ResetSelectedTab return to it later.
			activeTab = idfTab2;
			gclass69_0.Properties.MainTitle3 = favorite.SeriesXName;
			gclass69_0.Properties.SubTitle3 = favorite.SeriesYName;
			return idfTab.LoadFavorite(favorite);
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
			IsSelectionSuppressed = previousSuppressed;
		}
		return false;
	}
}
