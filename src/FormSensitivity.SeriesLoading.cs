/*
 * Loads time series for the location picked in the project tree and plots them on the sensitivity
 * chart panels. It also runs an adjusted copy of the project and loads that run's output for
 * comparison. LoadSelectedSeries resets and rebuilds the shared state: PrimarySeries, FlowSeries,
 * OtherSeries, sourceIndex and SelectedColumnKinds. The plot methods read that state, so it must
 * run before they do. Each entry of SelectedColumnKinds is a code from 0 to 3 that picks which
 * series a chart subset or water level comes from. RunSimulation applies every nonzero track bar
 * to a project copy, runs it in a dialog, and on success stores the output file in currentFileType
 * for the next series load.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using PCSWMM;
using PCSWMM.Utility;
using Control = System.Windows.Forms.Control;
using Exception = System.Exception;
using MessageBoxButtons = System.Windows.Forms.MessageBoxButtons;
using MessageBoxIcon = System.Windows.Forms.MessageBoxIcon;
using Nevron.UI;
using Nevron.UI.WinForm.Controls;
using Timer = System.Windows.Forms.Timer;
using TreeView = System.Windows.Forms.TreeView;
using TreeNode = System.Windows.Forms.TreeNode;
using TreeViewEventArgs = System.Windows.Forms.TreeViewEventArgs;
using TreeNodeMouseClickEventArgs = System.Windows.Forms.TreeNodeMouseClickEventArgs;
using Color = System.Drawing.Color;
using Point = System.Drawing.Point;

public partial class FormSensitivity : Form
{
	/// <summary>
	/// Right clicks are ignored. Levels 0 to 2 are group nodes that expand or collapse, and level 3
	/// nodes toggle their selection. flag3 decides whether a click acts as a toggle or as an
	/// ordinary selection.
	/// </summary>
	private void tvwProject_NodeMouseClick(object sender, TreeNodeMouseClickEventArgs e)
	{
		try
		{
			if (e.Button == MouseButtons.Right)
			{
				return;
			}
			TreeNode treeNode = e.Node;
			bool flag3;
			// flag3 is false only when selectedNodeIndex falls in the open range from 15 to 3
			// pixels left of the node bounds. For example, Bounds.X = 40 gives 25 < index < 37.
			if (treeNode.Bounds.X - 15 < selectedNodeIndex && selectedNodeIndex < treeNode.Bounds.X - 3)
			{
				flag3 = false;
			}
			else
			{
				flag3 = true;
			}
			// A childless level-2 node is filled on demand. Any children it receives are reset
			// from "Selected" to "Unselected", so none of them starts out chosen.
			if (treeNode.Nodes.Count == 0 && treeNode.Level == 2)
			{
				MainForm.Graph.ExpandNodeSafe(treeNode, flag3);
				foreach (TreeNode item in treeNode.Nodes)
				{
					if (item.ImageKey == "Selected")
					{
						item.ImageKey = "Unselected";
						item.SelectedImageKey = "Unselected";
					}
				}
			}
			bool flag4 = false;
			if (treeNode.Level == 0 || treeNode.Level == 1 || treeNode.Level == 2)
			{
				flag4 = true;
			}
			// Group nodes return before the selection step at the end, so a click never makes them
			// the tree's SelectedNode here. A group that is still childless is marked with the
			// "Empty" image.
			if (flag4)
			{
				if (treeNode.Nodes.Count > 0)
				{
					if (!flag3)
					{
						if (treeNode.IsExpanded)
						{
							treeNode.Collapse(true);
						}
						else
						{
							treeNode.Expand();
						}
					}
				}
				else
				{
					treeNode.ImageKey = "Empty";
					treeNode.SelectedImageKey = "Empty";
				}
				return;
			}
			else
			{
				switch (treeNode.Level)
				{
				case 3:
					if (!flag3)
					{
						ToggleTreeNodeSelection(treeNode);
					}
					break;
				}
			}
			// Only nodes at level 3 or deeper reach this point. A click outside the toggle strip
			// selects the node and repaints the tree.
			if (flag3 && (tvwProject.SelectedNode == null || e.Node != tvwProject.SelectedNode))
			{
				tvwProject.SelectedNode = e.Node;
				tvwProject.Refresh();
			}
		}
		catch (Exception ex)
		{
			AppHelpers.ShowErrorDialog(ex, null);
		}
	}

	/// <summary>
	/// Panels whose view mode is ScaleUnit.Value3 stay visible whatever the argument is; every
	/// other panel follows it. A null or empty chartPanels does nothing.
	/// </summary>
	private void SetPanelsVisible(bool visible)
	{
		if (chartPanels != null && chartPanels.Length != 0)
		{
			for (int i = 0; i < chartPanels.Length; i++)
			{
				if (chartPanels[i].GetViewMode() == ScaleUnit.Value3)
				{
					chartPanels[i].HostPanel.Visible = true;
				}
				else
				{
					chartPanels[i].HostPanel.Visible = visible;
				}
			}
		}
	}

	/// <summary>
	/// Draws the transect of the one link whose Node1 is the selected node. Its encroachment limits
	/// are moved by the matching track bars, and a water level is drawn for each non-primary
	/// selected series whose peak is above the transect's lowest point. Each failed precondition
	/// shows a localized message in the panel and returns, and exceptions are only written to the
	/// console.
	/// </summary>
	private void PlotEncroachmentGraph(SensitivityChartPanel panel, bool forExport)
	{
		if (panel == null)
		{
			return;
		}
		Gigasoft.ProEssentials.Pesgo pesgo = panel.PrimaryChart;
		pesgo.Visible = true;
		GigaChart.ClearGraphSubsets(pesgo);
		pesgo.PeFunction.Reinitialize();
		try
		{
			panel.ClearMessage();
			if (forExport)
			{
				pesgo.PeConfigure.BorderTypes = (Gigasoft.ProEssentials.Enums.TABorder)4;
				pesgo.PeColor.GraphForeground = Color.Black;
			}
			// With no series kinds chosen, the message differs depending on whether a node is
			// selected at all.
			if (SelectedColumnKinds == null || SelectedColumnKinds.Count == 0)
			{
				string empty;
				if (SelectedNode == null)
				{
					empty = Localizer2.GetLocalizedString("6226");
				}
				else
				{
					empty = Localizer2.GetLocalizedString("6227");
				}
				panel.ShowMessage(empty);
				return;
			}
			FunctionType fn = PrimarySeries.Fn;
			if (!fn.CategoryIs(AppConstants.SaveMenuLabel))
			{
				panel.ShowMessage(Localizer2.GetLocalizedString("6284"));
				return;
			}
			string text = string.Empty;
			if (SelectedNode != null)
			{
				text = SelectedNode.Text;
			}
			TNode node = MainForm.GetProject().FindNodeById(text);
			if (node == null)
			{
				panel.ShowMessage(string.Format(Localizer2.GetLocalizedString("1881"), text));
				return;
			}
			TLink tLink = null;
			// Scans the node's links for ones whose Node1 matches the node ID, ignoring case and
			// trimming. A second match aborts with a message, so exactly one link must qualify.
			for (int i = 0; i < node.Links.Count; i++)
			{
				if (AppHelpers.EqualsIgnoreCaseTrimmed(node.ID, node.Links[i].Node1))
				{
					if (tLink != null)
					{
						panel.ShowMessage(string.Format(Localizer2.GetLocalizedString("6285"), text));
						return;
					}
					tLink = node.Links[i];
				}
			}
			if (tLink == null)
			{
				panel.ShowMessage(string.Format(Localizer2.GetLocalizedString("6286"), text));
				return;
			}
			string message = string.Format(Localizer2.GetLocalizedString("6287"), tLink.ID);
			// The link must have ObjType 8, and its Data[16] must equal the first name of shape
			// type entry 5. Either failure shows the same message naming the link.
			if (tLink.ObjType != 8)
			{
				panel.ShowMessage(message);
				return;
			}
			text = FormXsect.GetShapeTypes()[5].Names[0];
			if (!AppHelpers.EqualsIgnoreCaseTrimmed(tLink.Data[16], text))
			{
				panel.ShowMessage(message);
				return;
			}
			// Data[22] of the link names the transect to look up in the project.
			text = tLink.Data[22];
			TTransect tTransect2 = MainForm.GetProject().FindTransect(text);
			if (tTransect2 == null)
			{
				message = string.Format(Localizer2.GetLocalizedString("6391"), SelectedNode?.Text);
				panel.ShowMessage(message);
				return;
			}
			tTransect2.GetPlotPoints(out var stations, out var elevations);
			// Stations and elevations are fitted to the chart's pixel width before setup and
			// plotting.
			AttributesControl.FitPointsToWidth(stations, elevations, pesgo.Width);
			FormTransect.SetupTransectChart(pesgo);
			pesgo.PeString.SubTitle = Localizer2.GetLocalizedString("1476") + AppConstants.ColonSeparator() + tTransect2.ID;
			// Bank stations come from Data[3] and Data[4]; text that cannot be parsed gives 0.
			double leftBank = AppHelpers.ParseDoubleOrZero(tTransect2.Data[3]);
			double rightBank = AppHelpers.ParseDoubleOrZero(tTransect2.Data[4]);
			double leftEncroach = tTransect2.LeftEncroach;
			double rightEncroach = tTransect2.RightEncroach;
			string leftSuffix = string.Format(Localizer2.GetLocalizedString("6290"), tTransect2.ID);
			string rightSuffix = string.Format(Localizer2.GetLocalizedString("6291"), tTransect2.ID);
			// Only bars whose label ends with this transect's left or right suffix change
			// encroachment. Each one starts from the transect's stored encroachment, so a later
			// matching bar replaces an earlier one rather than adding to it. Bar values are
			// percentages: -25 gives a fraction of 0.25 with the direction flag false.
			for (int j = 0; j < trackBars.Length; j++)
			{
				text = labelCells[j].Text;
				if (text.EndsWith(leftSuffix))
				{
					double leftFraction = (double)((NRangeElement)trackBars[j].TrackBarElement).Value / 100.0;
					bool flag = true;
					if (leftFraction < 0.0)
					{
						flag = false;
						leftFraction = 0.0 - leftFraction;
					}
					leftEncroach = UncertaintyAdjuster.EncroachLeft(leftBank, tTransect2.LeftEncroach, flag, leftFraction);
				}
				else if (text.EndsWith(rightSuffix))
				{
					double rightFraction = (double)((NRangeElement)trackBars[j].TrackBarElement).Value / 100.0;
					bool increaseRight = true;
					if (rightFraction < 0.0)
					{
						increaseRight = false;
						rightFraction = 0.0 - rightFraction;
					}
					rightEncroach = UncertaintyAdjuster.EncroachRight(rightBank, tTransect2.RightEncroach, increaseRight, rightFraction);
				}
			}
			// minElevation is both the base for the vertical range and the threshold that water
			// levels must exceed. Empty elevations give 0.
			double minElevation = FindMinimum(elevations);
			double range = ComputeRemainingRange(minElevation, fn);
			// num4 takes the result of PlotTransect and is passed by ref to each AddWaterLevel
			// call that follows.
			int num4 = FormTransect.PlotTransect(pesgo, tTransect2, leftEncroach, rightEncroach, stations.ToArray(), elevations.ToArray(), range, false, false);
			// Encroachments are applied to the clone, not to tTransect2, and the water levels are
			// drawn against the clone.
			TTransect adjustedTransect = (TTransect)tTransect2.Clone();
			adjustedTransect.LeftEncroach = leftEncroach;
			adjustedTransect.RightEncroach = rightEncroach;
			adjustedTransect.ApplyEncroachments();
			for (int k = 0; k < SelectedColumnKinds.Count; k++)
			{
				// Kind 0, the primary series, gets no water level; only kinds 1, 2 and 3 do.
				if (SelectedColumnKinds[k] == 0)
				{
					continue;
				}
				TimeSeriesType timeSeriesType;
				Color color3;
				string seriesLabel;
				if (SelectedColumnKinds[k] == 1)
				{
					timeSeriesType = FlowSeries;
					color3 = BrownAccent;
					seriesLabel = GetDataFolder();
				}
				else if (SelectedColumnKinds[k] == 2)
				{
					FunctionType fn2 = InputFile.Fns[0];
					timeSeriesType = fn2.Locations[0];
					color3 = GreenAccent;
					seriesLabel = GetExtension();
				}
				else
				{
					timeSeriesType = OtherSeries;
					color3 = FourthSeriesColor;
					seriesLabel = GetHeaderText();
				}
				double peak = timeSeriesType.Value[0];
				for (int l = 1; l < timeSeriesType.Value.Length; l++)
				{
					if (timeSeriesType.Value[l] > peak)
					{
						peak = timeSeriesType.Value[l];
					}
				}
				// A peak at or below the lowest elevation is skipped. For example, with a minimum
				// of 10.0, a peak of 9.8 draws nothing.
				if (peak > minElevation)
				{
					FormTransect.AddWaterLevel(pesgo, adjustedTransect, peak, color3, ref num4);
				}
			}
			string xAxisLabel = Localizer2.GetLocalizedString("4459");
			string yAxisLabel = Localizer2.GetLocalizedString("459");
			// This subtitle replaces the transect-only one set before plotting, adding the node
			// ID.
			pesgo.PeString.SubTitle = string.Format(Localizer2.GetLocalizedString("6292"), tTransect2.ID, node.ID);
			// The unit suffix is picked by the integer value of the project's unit system.
			pesgo.PeString.XAxisLabel = xAxisLabel + FormTransect.GetLengthUnits()[(int)MainForm.GetProject().UnitSystem];
			pesgo.PeString.YAxisLabel = yAxisLabel + FormTransect.GetLengthUnits()[(int)MainForm.GetProject().UnitSystem];
			pesgo.Refresh();
		}
		catch (Exception ex)
		{
			Console.Write(ex.ToString());
		}
	}

	/// <summary>
	/// Returns the primary series maximum minus minimum, but only when the function's type matches
	/// AppConstants.MessageTitleText; otherwise it returns 0. Min and max are computed only if they
	/// are not already set. Negative results clamp to 0: max 12.5 with minimum 10 gives 2.5, and
	/// minimum 14 gives 0.
	/// </summary>
	private double ComputeRemainingRange(double minimum, FunctionType function)
	{
		double a = 0.0;
		if (function.TypeIs(AppConstants.MessageTitleText))
		{
			TimeSeriesType timeSeriesType = PrimarySeries;
			if (!timeSeriesType.MaxMinSet)
			{
				timeSeriesType.UpdateMinMax();
			}
			a = timeSeriesType.MaxValue - minimum;
		}
		return Math.Max(0.0, a);
	}

	/// <summary>
	/// Linear scan for the smallest value; a null or empty list gives 0.
	/// </summary>
	private double FindMinimum(List<float> values)
	{
		if (values != null && values.Count != 0)
		{
			double min = values[0];
			for (int i = 1; i < values.Count; i++)
			{
				if (values[i] < min)
				{
					min = values[i];
				}
			}
			return min;
		}
		return 0.0;
	}

	/// <summary>
	/// Draws one subset per entry of SelectedColumnKinds, in list order. Every subset has exactly
	/// sourceIndex points, and the points go to the chart as flat X and Y arrays in subset-major
	/// order.
	/// </summary>
	private void PlotSubsetData(SensitivityChartPanel panel, bool forExport)
	{
		if (panel == null)
		{
			return;
		}
		Gigasoft.ProEssentials.Pesgo pesgo = panel.PrimaryChart;
		pesgo.Visible = true;
		GigaChart.ClearGraphSubsets(pesgo);
		pesgo.PeFunction.Reinitialize();
		try
		{
			panel.ClearMessage();
			panel.ConfigureChart(pesgo);
			if (forExport)
			{
				pesgo.PeConfigure.BorderTypes = (Gigasoft.ProEssentials.Enums.TABorder)4;
				pesgo.PeColor.GraphForeground = Color.Black;
			}
			if (SelectedColumnKinds != null && SelectedColumnKinds.Count != 0 && SelectedNode != null)
			{
				// Total slots are subsets times points; for example, 3 kinds with sourceIndex 500
				// gives 1500.
				int num = SelectedColumnKinds.Count * sourceIndex;
				if (num > 0 && PrimarySeries != null)
				{
					pesgo.PeUserInterface.Cursor.HourGlassThreshold = num + 1;
					double[] array = new double[num];
					float[] array2 = new float[num];
					pesgo.PeData.Subsets = SelectedColumnKinds.Count;
					pesgo.PeData.Points = sourceIndex;
					int num2 = 0;
					for (int i = 0; i < SelectedColumnKinds.Count; i++)
					{
						TimeSeriesType timeSeriesType;
						Color color;
						string seriesLabel;
						if (SelectedColumnKinds[i] == 0)
						{
							timeSeriesType = PrimarySeries;
							color = AccentBlue;
							seriesLabel = GetSrtcPath();
						}
						else if (SelectedColumnKinds[i] == 1)
						{
							timeSeriesType = FlowSeries;
							color = BrownAccent;
							seriesLabel = GetDataFolder();
						}
						else if (SelectedColumnKinds[i] == 2)
						{
							FunctionType fn = InputFile.Fns[0];
							timeSeriesType = fn.Locations[0];
							color = GreenAccent;
							seriesLabel = GetExtension();
						}
						else
						{
							timeSeriesType = OtherSeries;
							color = FourthSeriesColor;
							seriesLabel = GetHeaderText();
						}
						pesgo.PeColor.SubsetColors[i] = color;
						pesgo.PePlot.SubsetLineTypes[i] = (Gigasoft.ProEssentials.Enums.LineType)9;
						pesgo.PePlot.SubsetPointTypes[i] = (Gigasoft.ProEssentials.Enums.PointType)2;
						pesgo.PeString.SubsetLabels[i] = seriesLabel;
						// Copies at most sourceIndex points from the series. The rest of its block
						// is padded with -99999. A 480-point series with sourceIndex 500 gets 20
						// padded points, so every subset lines up.
						int num4 = 0;
						for (; num4 < timeSeriesType.Time.Length; num4++)
						{
							if (num4 >= sourceIndex || num2 >= array.Length)
							{
								break;
							}
							DateTime dateTime = timeSeriesType.Time[num4];
							array[num2] = dateTime.ToOADate();
							array2[num2] = timeSeriesType.Value[num4];
							num2++;
						}
						for (; num4 < sourceIndex && num2 < num; num4++)
						{
							array[num2] = -99999.0;
							array2[num2] = -99999f;
							num2++;
						}
					}
					// X holds OLE Automation dates and Y holds series values. Both arrays are
					// written whole in a single call each.
					Gigasoft.ProEssentials.Api.PEvsetW(pesgo.PeSpecial.HObject, 3013, array, array.Length);
					Gigasoft.ProEssentials.Api.PEvsetW(pesgo.PeSpecial.HObject, 2140, array2, array2.Length);
					pesgo.PeGrid.WorkingAxis = 0;
					if (SelectedNode != null)
					{
						// The parent node's text is the "type (units)" label that ReadNodeKeys
						// parses, so it becomes the Y axis label.
						pesgo.PeString.YAxisLabel = SelectedNode.Parent.Text;
						pesgo.PeString.SubTitle = SelectedNode.Text;
					}
					pesgo.PeGrid.Configure.YAxisScaleControl = (Gigasoft.ProEssentials.Enums.ScaleControl)1;
					pesgo.PePlot.Method = (Gigasoft.ProEssentials.Enums.SGraphPlottingMethod)0;
					pesgo.PeUserInterface.Scrollbar.ScrollingScaleControl = true;
					pesgo.PeGrid.Configure.ManualScaleControlX = (Gigasoft.ProEssentials.Enums.ManualScaleControl)0;
					pesgo.PeGrid.Configure.ManualScaleControlY = (Gigasoft.ProEssentials.Enums.ManualScaleControl)0;
					pesgo.PeFunction.ReinitializeResetImage();
					pesgo.PeData.DateTimeMode = true;
					RefreshGraphPanel(panel, forExport);
					// Only the active panel refreshes the chart or events matching the selected
					// function tab.
					if (panel.GetActive())
					{
						if (functionTabs.SelectedTab == ntpObjFn)
						{
							UpdateObjectiveFunctionChart(panel);
						}
						else if (functionTabs.SelectedTab == ntpErrFn)
						{
							UpdateErrorFunctionChart(panel);
						}
						else if (functionTabs.SelectedTab == ntpEvents)
						{
							eventsManager.RefreshEvents();
						}
					}
					return;
				}
				// Reached when there are no slots or no PrimarySeries. The zoom is reset to 0–100
				// on X and a no-data message is shown.
				pesgo.PeFunction.UndoZoom();
				pesgo.PeGrid.Zoom.MaxX = 100.0;
				pesgo.PeGrid.Zoom.MinX = 0.0;
				string noDataMessage = Localizer2.GetLocalizedString("6227");
				panel.ShowMessage(noDataMessage);
			}
			else
			{
				string selectionMessage;
				if (SelectedNode == null)
				{
					selectionMessage = Localizer2.GetLocalizedString("6226");
				}
				else
				{
					selectionMessage = Localizer2.GetLocalizedString("6227");
				}
				panel.ShowMessage(selectionMessage);
			}
		}
		catch (Exception ex)
		{
			Console.Write(ex.ToString());
		}
	}

	/// <summary>
	/// Any exception from stepping the bar is swallowed, so a progress update can never abort a
	/// load.
	/// </summary>
	private void AdvanceProgress()
	{
		try
		{
			int value = barProgress.Properties.Value + 1;
			barProgress.Properties.Value = value;
			barProgress.Refresh();
		}
		catch
		{
		}
	}

	private void StartProgress()
	{
		// Maximum is 1 plus 2 per track bar, plus 1 when an output file is loaded; for example, 4
		// bars with output give 10.
		int num = 1 + trackBars.Length * 2;
		if (currentFileType != null)
		{
			num++;
		}
		barProgress.Properties.Maximum = num;
		barProgress.Properties.Value = 0;
		barProgress.Visible = true;
	}

	private void HideProgress()
	{
		barProgress.Visible = false;
	}

	/// <summary>
	/// Shared state is cleared first, so a null node or a failed load leaves nothing to plot. Kinds
	/// are added in this order: 1 for flow, 0 for primary, 2 for evaluated, then 3 for comparison.
	/// Each kind is added only when its series exists where required and its command is checked. An
	/// unchecked SaveCommand clears the list, removing the 1 as well.
	/// </summary>
	private void LoadSelectedSeries(TreeNode node)
	{
		sourceIndex = 0;
		PrimarySeries = null;
		FlowSeries = null;
		OtherSeries = null;
		SelectedColumnKinds = new List<int>();
		if (node == null)
		{
			return;
		}
		try
		{
			AppHelpers.ShowWaitCursor();
			StartProgress();
			tvwProject.Refresh();
			// Must come before LoadProjectSeries, which looks up the series through the
			// graphStyles properties set here.
			ReadNodeKeys(node);
			TimeSeriesType timeSeriesType = LoadProjectSeries(AdvanceProgress);
			if (timeSeriesType == null)
			{
				return;
			}
			this.PrimarySeries = timeSeriesType.Clone();
			this.PrimarySeries.ID = GetSrtcPath();
			this.PrimarySeries.Fn = timeSeriesType.Fn;
			// sourceIndex starts at the primary point count; BuildFunctionLocations may raise it
			// for a longer flow series.
			this.sourceIndex = timeSeriesType.NumPoints;
			this.SelectedColumnKinds.Clear();
			this.FlowSeries = this.ChartOptions.GetSeries(node.Parent.Text, this.graphStyles.Properties.Location);
			if (this.FlowSeries != null)
			{
				this.SelectedColumnKinds.Add(1);
			}
			this.SaveCommand.Enabled = this.FlowSeries != null;
			if (!this.SaveCommand.Checked)
			{
				this.SelectedColumnKinds.Clear();
			}
			if (this.AddCommand.Checked)
			{
				this.SelectedColumnKinds.Add(0);
			}
			if (this.trackBars != null)
			{
				for (int num = 0; num < this.trackBars.Length; num++)
				{
					// Each run is evaluated with its bar value as a fraction, so 40 becomes 0.4. A
					// run that was applied but did not succeed shows a message and closes the
					// form. The finally block still restores the cursor and hides the progress
					// bar.
					this.ChartOptions.runs[num].Evaluate((float)((NRangeElement)this.trackBars[num].TrackBarElement).Value / 100f, this.graphStyles.Properties, new Action(AdvanceProgress), timeSeriesType, out bool applied, out bool succeeded);
					if (applied && !succeeded)
					{
						FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("6293"), MessageBoxIcon.Hand);
						Close();
						return;
					}
				}
				if (RemoveCommand.Checked)
				{
					SelectedColumnKinds.Add(2);
				}
				// Fills the series that kind 2 refers to, through simulatedTimeSeriesType.
				CopySeriesToFile();
			}
			// currentFileType is set only after a successful run, so before any run this returns
			// null and kind 3 is never added.
			TimeSeriesType comparisonSeries = LoadFileSeries(AdvanceProgress);
			LoadComparisonSeries(comparisonSeries);
			BuildFunctionLocations();
		}
		finally
		{
			AppHelpers.ResetCursor();
			HideProgress();
		}
	}

	/// <summary>
	/// EditCommand is enabled only when a comparison series exists. Kind 3 is added only if it is
	/// also checked.
	/// </summary>
	private void LoadComparisonSeries(TimeSeriesType series)
	{
		if (series != null)
		{
			this.OtherSeries = series.Clone();
			this.OtherSeries.ID = GetHeaderText();
			this.OtherSeries.Fn = series.Fn;
			if (this.EditCommand.Checked)
			{
				this.SelectedColumnKinds.Add(3);
			}
		}
		this.EditCommand.Enabled = series != null;
	}

	/// <summary>
	/// Rebuilds FunctionTypes as a single function whose Locations follow SelectedColumnKinds in
	/// order. A flow series longer than the primary raises sourceIndex: primary 480 and flow 500
	/// give 500, so PlotSubsetData pads the primary with 20 points.
	/// </summary>
	private void BuildFunctionLocations()
	{
		this.FunctionTypes.Clear();
		FunctionType fnType = new FunctionType
		{
			Type = graphStyles.Properties.TypeName,
			Category = graphStyles.Properties.Category,
			DataUnits = graphStyles.Properties.Units
		};
		FunctionTypes.Add(fnType);
		int num = 0;
		TimeSeriesType timeSeriesType;
		while (num < SelectedColumnKinds.Count)
		{
			if (SelectedColumnKinds[num] == 0)
			{
				timeSeriesType = PrimarySeries;
			}
			else if (SelectedColumnKinds[num] == 1)
			{
				timeSeriesType = FlowSeries;
				if (timeSeriesType.NumPoints > sourceIndex)
				{
					sourceIndex = timeSeriesType.NumPoints;
				}
			}
			else if (SelectedColumnKinds[num] == 2)
			{
				timeSeriesType = simulatedTimeSeriesType;
			}
			else
			{
				timeSeriesType = OtherSeries;
			}
			fnType.Locations.Add(timeSeriesType);
			num++;
		}
	}

	/// <summary>
	/// Returns null when there is no output file, no matching function or location, or when loading
	/// fails. progress is called only when a series is returned.
	/// </summary>
	private TimeSeriesType LoadFileSeries(Action progress)
	{
		TimeSeriesType series = null;
		if (currentFileType != null)
		{
			if (currentFileType.TryGetFunction(graphStyles.Properties.Category, graphStyles.Properties.TypeName, graphStyles.Properties.Units, out var function))
			{
				if (function.TryGetLocation(graphStyles.Properties.Location, out series))
				{
					if (!series.IsLoaded)
					{
						if (!series.EnsureLoaded() || !series.IsLoaded)
						{
							return null;
						}
					}
					progress();
				}
			}
		}
		return series;
	}

	/// <summary>
	/// Same lookup as LoadFileSeries, but against the project's inputFileType, which is always
	/// consulted.
	/// </summary>
	private TimeSeriesType LoadProjectSeries(Action progress)
	{
		TimeSeriesType series = null;
		if (inputFileType.TryGetFunction(graphStyles.Properties.Category, graphStyles.Properties.TypeName, graphStyles.Properties.Units, out var function))
		{
			if (function.TryGetLocation(graphStyles.Properties.Location, out series))
			{
				if (!series.IsLoaded)
				{
					if (!series.EnsureLoaded() || !series.IsLoaded)
					{
						return null;
					}
				}
				progress();
			}
		}
		return series;
	}

	/// <summary>
	/// Expects the node to have a parent and a grandparent. The grandparent text is the category,
	/// the parent is "Type (Units)", and the node is the location. "Depth (ft)" gives type "Depth"
	/// and units "ft". With no '(' after the first character, the whole parent text is the type and
	/// units are empty. With no ')', units are the trimmed text after '('.
	/// </summary>
	private void ReadNodeKeys(TreeNode node)
	{
		string text = node.Text.Trim();
		TreeNode treeNode = node.Parent;
		TreeNode parent = treeNode.Parent;
		string text2 = treeNode.Text;
		string value = "";
		int length = text2.IndexOf('(');
		if (length > 0)
		{
			value = text2.Substring(length + 1);
			text2 = text2.Substring(0, length);
			text2 = text2.Trim();
			value = value.Trim();
			length = value.IndexOf(')');
			if (length > 0)
			{
				value = value.Substring(0, length);
			}
			else if (length == 0)
			{
				value = "";
			}
		}
		this.graphStyles.Properties.Category = parent.Text;
		this.graphStyles.Properties.TypeName = text2;
		this.graphStyles.Properties.Units = value;
		this.graphStyles.Properties.Location = text;
	}

	/// <summary>
	/// Copies the primary times and values into the GetExtension location of InputFile's first
	/// function, resizing it when counts differ. It then adjusts that location and copies category,
	/// units and type from the primary's function. simulatedTimeSeriesType is taken from that
	/// function's first location.
	/// </summary>
	private void CopySeriesToFile()
	{
		if (PrimarySeries == null)
		{
			return;
		}
		FunctionType fn = PrimarySeries.Fn;
		TimeSeriesType timeSeriesType = PrimarySeries;
		FunctionType fn2 = InputFile.Fns[0];
		TimeSeriesType timeSeriesType2 = fn2.GetOrAddLocation(GetExtension());
		if (timeSeriesType2.NumPoints != timeSeriesType.NumPoints)
		{
			timeSeriesType2.ResizeData(timeSeriesType.NumPoints);
		}
		Array.Copy(timeSeriesType.Time, timeSeriesType2.Time, timeSeriesType.Time.Length);
		Array.Copy(timeSeriesType.Value, timeSeriesType2.Value, timeSeriesType.Value.Length);
		timeSeriesType.IsLoaded = true;
		ChartOptions.AdjustSeries(timeSeriesType2);
		fn2.Category = fn.Category;
		fn2.DataUnits = fn.DataUnits;
		fn2.Type = fn.Type;
		simulatedTimeSeriesType = InputFile.Fns[0].Locations[0];
	}

	/// <summary>
	/// The run works on a project copy; the live project is only swapped in briefly inside
	/// ApplySensitivities. Returns false when the copy or the adjustments fail, or on an exception.
	/// It returns true otherwise, even when no output could be loaded.
	/// </summary>
	private bool RunSimulation()
	{
		try
		{
			TProject tProject = (TProject)MainForm.GetProject().CreateCopy();
			if (tProject == null)
			{
				return false;
			}
			if (ChartOptions.HasSelectedNames)
			{
				ChartOptions.ApplyNamesToProject(tProject);
			}
			if (!ApplySensitivities(tProject))
			{
				return false;
			}
			// The test input is written into the analysis folder as the project name followed by "
			// - Test.inp".
			string text = MainForm.projectFile.AnalysisFolder + MainForm.projectFile.ProjectName + " - Test.inp";
			new SwmmInputWriter(tProject, MainForm.projectFile.swmmVersion).ShouldSkipLine(text);
			ProjectFile runFile = new ProjectFile(text, false);
			runFile.swmmVersion = MainForm.projectFile.swmmVersion;
			long exitCode = 0L;
			try
			{
				FormRunSWMM5 formRunSWMM = new FormRunSWMM5(MainForm, tProject, runFile, false);
				formRunSWMM.ShowDialog();
				formRunSWMM.Dispose();
				exitCode = formRunSWMM.ExitCode;
			}
			finally
			{
				// Runs even if the run dialog throws. Every status panel gets the report path,
				// Value3 panels reload it, and the test input and any .ini file beside it are
				// deleted.
				for (int i = 0; i < chartPanels.Length; i++)
				{
					chartPanels[i].StatusPanel.ReportPath = runFile.ReportFilePath;
					if (chartPanels[i].GetViewMode() == ScaleUnit.Value3)
					{
						chartPanels[i].StatusPanel.LoadReport();
					}
				}
				File.Delete(runFile.InputFilePath);
				string text2 = Path.ChangeExtension(runFile.InputFilePath, ".ini");
				if (File.Exists(text2))
				{
					File.Delete(text2);
				}
			}
			// Loaded output becomes currentFileType, the value markers are placed and background
			// calculation starts. If loading fails, the user may open the report when the exit
			// code is nonzero and the report exists. Any earlier output is then dropped and all
			// views refresh.
			FileType fileType = FileType.Create(runFile.OutputFilePath);
			if (fileType.LoadContents(false))
			{
				currentFileType = fileType;
				PositionMarkers();
				StartBackgroundCalculation();
				isInitialized = false;
			}
			else
			{
				if (exitCode != 0L && File.Exists(runFile.ReportFilePath))
				{
					string message = Localizer2.GetLocalizedString("742") + AppConstants.WordSpacing() + runFile.ProjectName + Localizer2.GetLocalizedString("6271");
					if (FormMessage.ShowTextWithKindAndIcon(message, MessageButtons.YesNo, MessageBoxIcon.Question) == DlgResult.Yes)
					{
						message = AppHelpers.ReadTextFile(runFile.ReportFilePath);
						MainForm.ShowTextReport(message, Path.GetFileName(runFile.ReportFilePath));
					}
				}
				if (currentFileType != null)
				{
					currentFileType = null;
					RefreshAllViews(true);
				}
			}
			return true;
		}
		catch (Exception ex)
		{
			AppHelpers.ShowErrorDialog(ex, null);
			return false;
		}
	}

	/// <summary>
	/// For each marker, records the matching bar's current value in tabOrderIndices. The marker is
	/// placed just right of that bar, at the height of the value. pictureBoxes and trackBars are
	/// indexed in parallel.
	/// </summary>
	private void PositionMarkers()
	{
		for (int i = 0; i < pictureBoxes.Length; i++)
		{
			int x = trackBars[i].Location.X + trackBars[i].Width;
			int y = ComputeMarkerY(trackBars[i]);
			tabOrderIndices[i] = ((NRangeElement)trackBars[i].TrackBarElement).Value;
			pictureBoxes[i].Tag = i;
			pictureBoxes[i].Location = new Point(x, y);
			pictureBoxes[i].Visible = true;
		}
	}

	/// <summary>
	/// Maps a bar value onto its track. With Height 120, trackHeight is 100. Value 0 gives offset
	/// 44, so y is Location.Y + 56. Value 100 gives Location.Y + 12, and -100 gives Location.Y +
	/// 100. An exception leaves y at 12.
	/// </summary>
	private int ComputeMarkerY(ClickJumpTrackBar trackBar)
	{
		int y = 12;
		try
		{
			int trackHeight = trackBar.Height - 20;
			y = (int)(((double)((NRangeElement)trackBar.TrackBarElement).Value + 100.0) * (double)(trackHeight - 12) / 200.0);
			y = trackBar.Location.Y + trackHeight - y;
		}
		catch
		{
		}
		return y;
	}

	/// <summary>
	/// Makes the copy the main form's project while adjusters run, so they act on it. Bars at zero
	/// are skipped. Special-rule adjusters apply at once, in bar order, and keep their edits; the
	/// others apply after all bars are read. The first failure returns false.
	/// </summary>
	private bool ApplySensitivities(TProject project)
	{
		ShapeEdit2 edit = null;
		TProject tProject = MainForm.GetProject();
		List<ShapeEdit2> list = new List<ShapeEdit2>();
		List<UncertaintyAdjuster> list2 = new List<UncertaintyAdjuster>();
		try
		{
			MainForm.SetProject(project);
			for (int i = 0; i < trackBars.Length; i++)
			{
				if (((NRangeElement)trackBars[i].TrackBarElement).Value != 0)
				{
					if (!CreateSensitivityCalculator(i, out var adjuster))
					{
						return false;
					}
					if (adjuster != null)
					{
						if (adjuster.IsSpecialRule())
						{
							if (!adjuster.Apply(project, out edit))
							{
								return false;
							}
							list.Add(edit);
						}
						else
						{
							list2.Add(adjuster);
						}
					}
				}
			}
			for (int j = 0; j < list2.Count; j++)
			{
				if (!list2[j].Apply(project, out edit))
				{
					return false;
				}
			}
			return true;
		}
		catch (Exception ex)
		{
			AppHelpers.ShowErrorDialog(ex, null);
			return false;
		}
		finally
		{
			MainForm.SetProject(tProject);
			if (project != MainForm.GetProject())
			{
				for (int k = 0; k < list.Count; k++)
				{
					list[k]?.Apply();
				}
			}
		}
	}

	/// <summary>
	/// Builds the adjuster from the run's node and the bar value. If the adjuster finds no node, it
	/// shows a message naming that node and returns false.
	/// </summary>
	private bool CreateSensitivityCalculator(int index, out UncertaintyAdjuster adjuster)
	{
		adjuster = new UncertaintyAdjuster(ChartOptions.runs[index].Node, ((NRangeElement)trackBars[index].TrackBarElement).Value);
		if (adjuster.SelectedNode() == null)
		{
			FormMessage.ShowText(Localizer2.GetLocalizedString("6280") + ChartOptions.runs[index].Node.Text);
			return false;
		}
		return true;
	}

	/// <summary>
	/// Scrolls by moving the inner panel left by the scrollbar value.
	/// </summary>
	private void sbarH_ValueChanged(object sender, ScrollBarEventArgs e)
	{
		pnlInside.Location = new Point(-sbarH.Value, pnlInside.Location.Y);
	}

	/// <summary>
	/// The command's check state and the collapsed split panel are kept in step. The resize handler
	/// then lays the form out again.
	/// </summary>
	private void ApplyCommand2_Click(object sender, CommandEventArgs e)
	{
		try
		{
			isPlotVisible = !isPlotVisible;
			ApplyCommand2.Checked = isPlotVisible;
			spltMain.Panel1Collapsed = !isPlotVisible;
			FormSensitivity_Resize(null, null);
		}
		catch (Exception ex)
		{
			AppHelpers.ShowErrorDialog(ex, null);
		}
	}

	private void RunCommand_Click(object sender, CommandEventArgs e)
	{
		try
		{
			// With confirmation enabled and a project loaded, cancelling or choosing 2 stops the
			// run. The result of RunSimulation is not used here.
			if (MainForm.GetProject() != null && FormPrefers.ConfirmBeforeRun)
			{
				if (!MainForm.projectFile.ShowRunConfirm(out var choice))
				{
					return;
				}
				if (choice == 2)
				{
					return;
				}
			}
			if (!ValidateTrackBarsNonZero())
			{
				return;
			}
			RunSimulation();
		}
		catch (Exception ex)
		{
			AppHelpers.ShowErrorDialog(ex, null);
		}
	}

	private void SaveResultsCommand_Click(object sender, CommandEventArgs e)
	{
		try
		{
			if (!ValidateTrackBarsNonZero())
			{
				return;
			}
			FormSave formSave = new FormSave(this);
			DialogResult dialogResult = formSave.ShowDialog();
			// The choice is read before the dialog is disposed. It is acted on only when the
			// dialog returns OK.
			FormSave.SaveChoice choice = formSave.Choice;
			formSave.Dispose();
			if (dialogResult == DialogResult.OK)
			{
				switch (choice)
				{
				case FormSave.SaveChoice.SaveAsProject:
					SaveProjectAsCopy();
					break;
				case FormSave.SaveChoice.ExportReports:
					ExportSelectedReports();
					break;
				}
			}
		}
		catch (Exception ex)
		{
			AppHelpers.ShowErrorDialog(ex, null);
		}
	}

	private void ResetZoomCommand_Click(object sender, CommandEventArgs e)
	{
		try
		{
			ResetZoom();
		}
		catch (Exception ex)
		{
			AppHelpers.ShowErrorDialog(ex, null);
		}
	}

	/// <summary>
	/// The view-mode commands act as one group: handlers clear them all, then check one.
	/// </summary>
	private void ClearViewModeChecks()
	{
		GraphCommand.Checked = false;
		HelpLinkCommand.Checked = false;
		ApplyCommand3.Checked = false;
		PauseCommand.Checked = false;
		ConfirmRealizationCommand.Checked = false;
		CancelRealizationCommand.Checked = false;
	}

	private void ClearSecondaryChecks()
	{
		MaxCommand.Checked = false;
		MinCommand.Checked = false;
		MeanCommand.Checked = false;
		TotalCommand.Checked = false;
	}

	/// <summary>
	/// Switches the selected panel to ScaleUnit.Value5 and loads its binder into the gradient tab.
	/// All views are then refreshed with false.
	/// </summary>
	private void CancelRealizationCommand_Click(object sender, CommandEventArgs e)
	{
		try
		{
			ClearViewModeChecks();
			CancelRealizationCommand.Checked = true;
			SensitivityChartPanel panel = GetSelectedPanel();
			if (panel != null)
			{
				panel.SetViewMode(ScaleUnit.Value5);
				gradientTab.LoadSensitivity(panel.ChartBinder);
			}
			RefreshAllViews(false);
		}
		catch (Exception ex)
		{
			AppHelpers.ShowErrorDialog(ex, null);
		}
	}

	/// <summary>
	/// Same as the cancel handler, but sets ScaleUnit.Value4.
	/// </summary>
	private void ConfirmRealizationCommand_Click(object sender, CommandEventArgs e)
	{
		try
		{
			ClearViewModeChecks();
			ConfirmRealizationCommand.Checked = true;
			SensitivityChartPanel panel = GetSelectedPanel();
			if (panel != null)
			{
				panel.SetViewMode(ScaleUnit.Value4);
				gradientTab.LoadSensitivity(panel.ChartBinder);
			}
			RefreshAllViews(false);
		}
		catch (Exception ex)
		{
			AppHelpers.ShowErrorDialog(ex, null);
		}
	}
}
