/*
 * Builds a per-event statistics table for the selected column kinds, colours its blocks in a grid,
 * and draws a point chart that plots each selected series against the flow series with diagonal
 * reference lines. BuildResultTable lays out four fixed columns followed by four blocks, each
 * holding one column per entry of SelectedColumnKinds, in that order. RefreshChart reads one
 * block, chosen by the panel's PlotType, and stores the values through LoadSensitivityFunction. It
 * then plots every non-flow column against the flow column and adds annotations. The annotations
 * use the shared AnnotationIndex: AddBoundaryAnnotations resets it, and AddThresholdAnnotations
 * then appends after it. The plot-type command handlers route through ApplyPlotType, which
 * switches the panel to the Value2 view mode that RefreshChart requires.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using Gigasoft.ProEssentials;
using Gigasoft.ProEssentials.Enums;
using PCSWMM;

public partial class FormSensitivity
{
	/// <summary>
	/// Returns null unless the project tree node is at level 3 with ImageKey "Selected", at least
	/// one column kind is selected and PrimarySeries is set. Otherwise it returns one row per
	/// selected event, with 4 + 4 × SelectedColumnKinds.Count columns.
	/// </summary>
	internal DataTable BuildResultTable()
	{
		TreeNode treeNode = GetProjectTreeNode();
		if (treeNode != null && treeNode.Level == 3 && !(treeNode.ImageKey != "Selected") && this.SelectedColumnKinds != null && this.SelectedColumnKinds.Count != 0)
		{
			if (this.PrimarySeries == null)
			{
				return null;
			}
			TimeSeriesType series = this.PrimarySeries;
			FunctionType fn = series.Fn;
			this.eventsManager.LayoutControls();
			string unitsSuffix;
			// The first three statistic blocks use the raw DataUnits in their headers, so "cms"
			// becomes " (cms)". The fourth block, further down, uses the converted display units
			// instead.
			if (string.IsNullOrEmpty(fn.DataUnits))
			{
				unitsSuffix = "";
			}
			else
			{
				unitsSuffix = " (" + fn.DataUnits + ")";
			}
			ProgressCounter progress = new ProgressCounter(Localizer2.GetLocalizedString("5317"), this.eventsManager.selectedEvents.Count, false);
			DataTable dataTable = new DataTable();
			// The fixed columns are the numeric event id, the group, the start time and the
			// duration in hours. Statistic blocks start at index 4, which the row fill and
			// RefreshChart both depend on.
			dataTable.Columns.Add(EventsManager.GridColumnHeaders()[0], typeof(double));
			dataTable.Columns.Add(EventsManager.GridColumnHeaders()[1], typeof(string));
			dataTable.Columns.Add(EventsManager.GridColumnHeaders()[2], typeof(DateTime));
			dataTable.Columns.Add(EventsManager.GridColumnHeaders()[3], typeof(double));
			// Within every block, column i belongs to SelectedColumnKinds[i]. Kinds 0, 1 and 2 are
			// labelled by GetSrtcPath, GetDataFolder and GetExtension, and any other value is
			// labelled by GetHeaderText.
			for (int i = 0; i < this.SelectedColumnKinds.Count; i++)
			{
				if (this.SelectedColumnKinds[i] == 0)
				{
					dataTable.Columns.Add(GetSrtcPath() + " " + string.Format(EventsManager.GridColumnHeaders()[4], unitsSuffix), typeof(double));
				}
				else if (this.SelectedColumnKinds[i] == 1)
				{
					dataTable.Columns.Add(GetDataFolder() + " " + string.Format(EventsManager.GridColumnHeaders()[4], unitsSuffix), typeof(double));
				}
				else if (this.SelectedColumnKinds[i] == 2)
				{
					dataTable.Columns.Add(GetExtension() + " " + string.Format(EventsManager.GridColumnHeaders()[4], unitsSuffix), typeof(double));
				}
				else
				{
					dataTable.Columns.Add(GetHeaderText() + " " + string.Format(EventsManager.GridColumnHeaders()[4], unitsSuffix), typeof(double));
				}
			}
			for (int i = 0; i < this.SelectedColumnKinds.Count; i++)
			{
				if (this.SelectedColumnKinds[i] == 0)
				{
					dataTable.Columns.Add(GetSrtcPath() + " " + string.Format(EventsManager.GridColumnHeaders()[5], unitsSuffix), typeof(double));
				}
				else if (this.SelectedColumnKinds[i] == 1)
				{
					dataTable.Columns.Add(GetDataFolder() + " " + string.Format(EventsManager.GridColumnHeaders()[5], unitsSuffix), typeof(double));
				}
				else if (this.SelectedColumnKinds[i] == 2)
				{
					dataTable.Columns.Add(GetExtension() + " " + string.Format(EventsManager.GridColumnHeaders()[5], unitsSuffix), typeof(double));
				}
				else
				{
					dataTable.Columns.Add(GetHeaderText() + " " + string.Format(EventsManager.GridColumnHeaders()[5], unitsSuffix), typeof(double));
				}
			}
			for (int i = 0; i < this.SelectedColumnKinds.Count; i++)
			{
				if (this.SelectedColumnKinds[i] == 0)
				{
					dataTable.Columns.Add(GetSrtcPath() + " " + string.Format(EventsManager.GridColumnHeaders()[6], unitsSuffix), typeof(double));
				}
				else if (this.SelectedColumnKinds[i] == 1)
				{
					dataTable.Columns.Add(GetDataFolder() + " " + string.Format(EventsManager.GridColumnHeaders()[6], unitsSuffix), typeof(double));
				}
				else if (this.SelectedColumnKinds[i] == 2)
				{
					dataTable.Columns.Add(GetExtension() + " " + string.Format(EventsManager.GridColumnHeaders()[6], unitsSuffix), typeof(double));
				}
				else
				{
					dataTable.Columns.Add(GetHeaderText() + " " + string.Format(EventsManager.GridColumnHeaders()[6], unitsSuffix), typeof(double));
				}
			}
			// Only the fourth block's header uses the units returned by
			// ObjFunction.GetDisplayUnits. An empty result leaves that header with no suffix.
			unitsSuffix = ObjFunction.GetDisplayUnits(fn.DataUnits);
			if (string.IsNullOrEmpty(unitsSuffix))
			{
				unitsSuffix = "";
			}
			else
			{
				unitsSuffix = " (" + unitsSuffix + ")";
			}
			for (int i = 0; i < this.SelectedColumnKinds.Count; i++)
			{
				if (this.SelectedColumnKinds[i] == 0)
				{
					dataTable.Columns.Add(GetSrtcPath() + " " + string.Format(EventsManager.GridColumnHeaders()[7], unitsSuffix), typeof(double));
				}
				else if (this.SelectedColumnKinds[i] == 1)
				{
					dataTable.Columns.Add(GetDataFolder() + " " + string.Format(EventsManager.GridColumnHeaders()[7], unitsSuffix), typeof(double));
				}
				else if (this.SelectedColumnKinds[i] == 2)
				{
					dataTable.Columns.Add(GetExtension() + " " + string.Format(EventsManager.GridColumnHeaders()[7], unitsSuffix), typeof(double));
				}
				else
				{
					dataTable.Columns.Add(GetHeaderText() + " " + string.Format(EventsManager.GridColumnHeaders()[7], unitsSuffix), typeof(double));
				}
			}
			// A single statistics object serves every event and column. Its values are copied into
			// the row immediately after each successful ComputeSeries call.
			FunctionDisplayInfo statistics = new FunctionDisplayInfo();
			foreach (DisaggregationEngine.StormEvent item in this.eventsManager.selectedEvents)
			{
				progress.Increment(0);
				// Cells that are never assigned stay null and are stored as DBNull. DBNull
				// converts to an empty string, which is what RefreshChart tests for to skip
				// incomplete rows.
				object[] row = new object[dataTable.Columns.Count];
				double eventId = item.GetNumericId();
				row[0] = eventId;
				row[1] = item.Group;
				row[2] = item.StartTime;
				// The duration is rounded to two decimals, so 90 minutes becomes 1.5.
				row[3] = Math.Round(item.Duration.TotalHours, 2);
				for (int j = 0; j < this.SelectedColumnKinds.Count; j++)
				{
					// Column j of each block sits at j + 4 plus a multiple of Count. For example,
					// with three kinds, j = 1 fills columns 5, 8, 11 and 14.
					int column = j + 4;
					if (this.SelectedColumnKinds[j] == 0)
					{
						series = this.PrimarySeries;
					}
					else if (this.SelectedColumnKinds[j] == 1)
					{
						series = this.FlowSeries;
					}
					else if (this.SelectedColumnKinds[j] == 2)
					{
						// Kind 2 ignores the member series and reads the first location of the
						// input file's first function. Headers are already built by this point, so
						// reassigning fn affects no labels.
						fn = this.InputFile.Fns[0];
						series = fn.Locations[0];
					}
					else
					{
						series = this.OtherSeries;
					}
					bool onlyTrueData = true;
					// If the event function cannot be built, or the statistics cannot be computed,
					// all four cells for this column stay empty.
					if (EventsManager.TryBuildFunction(series, item, out var eventFunction, ref onlyTrueData) && ObjFunction.ComputeSeries(statistics, eventFunction, onlyTrueData))
					{
						row[column] = Math.Round(statistics.values[0, 0], 6);
						row[column + this.SelectedColumnKinds.Count] = Math.Round(statistics.values[1, 0], 6);
						row[column + this.SelectedColumnKinds.Count * 2] = Math.Round(statistics.values[2, 0], 6);
						// The fourth block takes statistic row 9 rather than row 3, so it matches
						// the header built from GridColumnHeaders()[7].
						row[column + this.SelectedColumnKinds.Count * 3] = Math.Round(statistics.values[9, 0], 6);
					}
				}
				dataTable.Rows.Add(row);
			}
			progress.Finish();
			return dataTable;
		}
		return null;
	}

	/// <summary>
	/// Gives each of the first three statistic blocks its own background colour. It does nothing
	/// unless the grid has exactly 4 + 3 × Count columns, for example 10 columns when two kinds are
	/// selected.
	/// </summary>
	internal void ColorResultColumns(DataGridView grid)
	{
		if (this.SelectedColumnKinds == null)
		{
			return;
		}
		int expectedColumns = 4 + this.SelectedColumnKinds.Count * 3;
		if (grid.Columns.Count != expectedColumns)
		{
			return;
		}
		// The grid's default style is cloned for each block, so setting BackColor changes neither
		// the grid default nor the other blocks.
		DataGridViewCellStyle defaultCellStyle = grid.DefaultCellStyle.Clone();
		defaultCellStyle.BackColor = Color.FromArgb(196, 223, 202);
		for (int i = 0; i < this.SelectedColumnKinds.Count; i++)
		{
			int index = 4 + i;
			grid.Columns[index].DefaultCellStyle = defaultCellStyle;
		}
		defaultCellStyle = grid.DefaultCellStyle.Clone();
		defaultCellStyle.BackColor = Color.FromArgb(207, 222, 195);
		for (int i = 0; i < this.SelectedColumnKinds.Count; i++)
		{
			int index2 = 4 + this.SelectedColumnKinds.Count + i;
			grid.Columns[index2].DefaultCellStyle = defaultCellStyle;
		}
		defaultCellStyle = grid.DefaultCellStyle.Clone();
		defaultCellStyle.BackColor = Color.FromArgb(102, 184, 166);
		for (int i = 0; i < this.SelectedColumnKinds.Count; i++)
		{
			int index3 = 4 + this.SelectedColumnKinds.Count * 2 + i;
			grid.Columns[index3].DefaultCellStyle = defaultCellStyle;
		}
	}

	/// <summary>
	/// Redraws the sensitivity scatter chart, but only for a panel in the Value2 view mode. The
	/// finally block runs on every exit, including the early return, and refreshes whichever tab is
	/// active.
	/// </summary>
	private void RefreshChart(SensitivityChartPanel panel, bool printMode)
	{
		try
		{
			if (panel == null || panel.GetViewMode() != ScaleUnit.Value2)
			{
				return;
			}
			Pesgo chart = panel.SecondaryChart;
			try
			{
				panel.ClearMessage();
				objFn.ExportText = null;
				chart.PeFunction.UndoZoom();
				// After UndoZoom, the X zoom window is reset to the 0–100 range.
				chart.PeGrid.Zoom.MaxX = 100.0;
				chart.PeGrid.Zoom.MinX = 0.0;
				// At least two kinds are needed, because one must be the flow column used for x
				// and at least one other supplies y.
				if (SelectedColumnKinds != null && SelectedColumnKinds.Count >= 2 && SelectedNode != null)
				{
					// If no events are selected but events exist, the grid is refreshed once and
					// the selection is checked again before giving up.
					if (eventsManager.selectedEvents.Count == 0 && eventsManager.EventCount() > 0)
					{
						eventsManager.RefreshEventGrid();
					}
					if (eventsManager.selectedEvents.Count == 0)
					{
						panel.ShowMessage(Localizer2.GetLocalizedString("6225"));
						return;
					}
					// The first kind-1 column becomes the x series. Any later kind-1 column is
					// plotted like an ordinary series.
					int flowIndex = -1;
					for (int i = 0; i < SelectedColumnKinds.Count; i++)
					{
						if (SelectedColumnKinds[i] == 1)
						{
							flowIndex = i;
							break;
						}
					}
					if (flowIndex >= 0 && FlowSeries != null)
					{
						panel.ConfigureChart(chart);
						GigaChart.ApplyStandardRendering(chart);
						if (printMode)
						{
							chart.PeConfigure.BorderTypes = TABorder.TAB_LEFT_BOTTOM;
							chart.PeColor.GraphForeground = Color.Black;
						}
						chart.PePlot.Option.MinimumPointSize = MinimumPointSize.Medium;
						chart.PeUserInterface.Allow.Zooming = AllowZooming.None;
						DataTable resultTable = BuildResultTable();
						List<float>[] seriesValues = new List<float>[SelectedColumnKinds.Count];
						int firstColumn = 4;
						// This picks the block to plot. Min, Mean and Total skip one, two and
						// three blocks, and any other plot type uses the first block. For example,
						// Mean with three kinds starts at column 10.
						if (panel.SelectedPlotType == PlotType.Min)
						{
							firstColumn += SelectedColumnKinds.Count;
						}
						else if (panel.SelectedPlotType == PlotType.Mean)
						{
							firstColumn += SelectedColumnKinds.Count * 2;
						}
						else if (panel.SelectedPlotType == PlotType.Total)
						{
							firstColumn += SelectedColumnKinds.Count * 3;
						}
						// A single min/max pair is tracked across all plotted columns, because
						// both axes later share one range.
						bool first = true;
						float maxValue = 0f;
						float minValue = 0f;
						maxValue = minValue;
						// A row is skipped entirely when any of its cells in the chosen block is
						// empty. This keeps every list the same length, which the later Array.Copy
						// calls with pointCount rely on.
						for (int i = 0; i < resultTable.Rows.Count; i++)
						{
							bool missing = false;
							for (int column = 0; column < SelectedColumnKinds.Count; column++)
							{
								if (seriesValues[column] == null)
								{
									seriesValues[column] = new List<float>();
								}
								if (resultTable.Rows[i].ItemArray[column + firstColumn] == null || resultTable.Rows[i].ItemArray[column + firstColumn].ToString() == "")
								{
									missing = true;
									break;
								}
							}
							if (missing)
							{
								continue;
							}
							for (int column = 0; column < SelectedColumnKinds.Count; column++)
							{
								string cellText = resultTable.Rows[i].ItemArray[column + firstColumn].ToString();
								float value = AppHelpers.ParseFloatOrZero(cellText);
								seriesValues[column].Add(value);
								if (first)
								{
									maxValue = (minValue = value);
									first = false;
								}
								else
								{
									if (maxValue < value)
									{
										maxValue = value;
									}
									if (minValue > value)
									{
										minValue = value;
									}
								}
							}
						}
						// All lists have equal length, so the first list's count is the number of
						// points per subset.
						int pointCount = seriesValues[0].Count;
						if (pointCount == 0)
						{
							panel.ShowMessage(Localizer2.GetLocalizedString("5306"));
							return;
						}
						// The flow column's position is stored here, and GetChartIndex reads it
						// back.
						ChartOptions.activeIndex = flowIndex;
						LoadSensitivityFunction(seriesValues);
						chart.Visible = true;
						GigaChart.ClearGraphSubsets(chart);
						chart.PeData.X.Clear();
						chart.PeFunction.Reinitialize();
						// Every non-flow column becomes one subset of pointCount points. For
						// example, three kinds and 20 usable events give 2 subsets and 40 points.
						int totalPoints = (SelectedColumnKinds.Count - 1) * pointCount;
						chart.PeUserInterface.Cursor.HourGlassThreshold = totalPoints + 1;
						float[] xData = new float[totalPoints];
						float[] yData = new float[totalPoints];
						chart.PeData.Subsets = SelectedColumnKinds.Count - 1;
						chart.PeData.Points = pointCount;
						int offset = 0;
						float[] flowValues = seriesValues[flowIndex].ToArray();
						int subset = 0;
						for (int i = 0; i < SelectedColumnKinds.Count; i++)
						{
							if (i == flowIndex)
							{
								continue;
							}
							// Subset s occupies positions s × pointCount to (s + 1) × pointCount −
							// 1 in both arrays. Each subset's x values are a copy of the flow
							// column.
							Array.Copy(seriesValues[i].ToArray(), 0, yData, offset, pointCount);
							Array.Copy(flowValues, 0, xData, offset, pointCount);
							offset += pointCount;
							// Any kind other than 0 or 2, including a second kind-1 column, gets
							// the square marker and the GetHeaderText label.
							if (SelectedColumnKinds[i] == 0)
							{
								chart.PePlot.SubsetPointTypes[subset] = PointType.DotSolid;
								chart.PeColor.SubsetColors[subset] = AccentBlue;
								chart.PeString.SubsetLabels[subset] = GetSrtcPath();
							}
							else if (SelectedColumnKinds[i] == 2)
							{
								chart.PePlot.SubsetPointTypes[subset] = PointType.UpTriangleSolid;
								chart.PeColor.SubsetColors[subset] = GreenAccent;
								chart.PeString.SubsetLabels[subset] = GetExtension();
							}
							else
							{
								chart.PePlot.SubsetPointTypes[subset] = PointType.Square;
								chart.PeColor.SubsetColors[subset] = FourthSeriesColor;
								chart.PeString.SubsetLabels[subset] = GetHeaderText();
							}
							subset++;
						}
						// Both data arrays are passed to the native chart object in one call each,
						// with totalPoints as the length.
						Api.PEvsetW(chart.PeSpecial.HObject, 2135, xData, totalPoints);
						Api.PEvsetW(chart.PeSpecial.HObject, 2140, yData, totalPoints);
						chart.PeGrid.WorkingAxis = 0;
						// A trailing "s" is dropped from the category for the subtitle, so
						// "Events" becomes "Event".
						string eventLabel = graphStyleSet.Properties.Category;
						if (eventLabel.EndsWith("s", StringComparison.InvariantCultureIgnoreCase))
						{
							eventLabel = eventLabel.Substring(0, eventLabel.Length - 1);
						}
						panel.BuildLabels(PrimarySeries.Fn, out var quantityLabel, out var unitsLabel);
						chart.PeString.YAxisLabel = string.Format(Localizer2.GetLocalizedString("5307"), quantityLabel, unitsLabel);
						chart.PeString.XAxisLabel = string.Format(Localizer2.GetLocalizedString("5308"), quantityLabel, unitsLabel);
						chart.PeString.SubTitle = string.Format(Localizer2.GetLocalizedString("6300"), quantityLabel, unitsLabel, eventLabel, SelectedNode?.Text);
						chart.PeGrid.Configure.YAxisScaleControl = Gigasoft.ProEssentials.Enums.ScaleControl.Normal;
						chart.PePlot.Method = SGraphPlottingMethod.Point;
						chart.Tag = string.Format("{0} {1}", quantityLabel, unitsLabel);
						// A tenth of the data range is added as headroom. With min 2 and max 12,
						// the margin is 1, and the axes become 0–13 after min is forced to 0.
						float margin = (maxValue - minValue) / 10f;
						// When all values are equal, the margin falls back to a tenth of the
						// value, so 5 gives an axis up to 5.5.
						if (margin == 0f)
						{
							margin = maxValue / 10f;
						}
						minValue = 0f;
						maxValue += margin;
						// When every value is 0, both bounds would be 0, so the upper bound is set
						// to 1.
						if (minValue == maxValue)
						{
							maxValue = minValue + 1f;
						}
						// Both axes get the same manual range, so the boundary annotations from
						// (min, min) to (max, max) trace the 1:1 line.
						chart.PeGrid.Configure.ManualMaxX = maxValue;
						chart.PeGrid.Configure.ManualMinX = minValue;
						chart.PeGrid.Configure.ManualMinY = minValue;
						chart.PeGrid.Configure.ManualMaxY = maxValue;
						chart.PeGrid.Configure.ManualScaleControlX = ManualScaleControl.MinMax;
						chart.PeGrid.Configure.ManualScaleControlY = ManualScaleControl.MinMax;
						chart.PeUserInterface.Scrollbar.ScrollingScaleControl = true;
						chart.PeData.DateTimeMode = false;
						chart.PeData.UsingXDataii = false;
						chart.PeFunction.ReinitializeResetImage();
						chart.Refresh();
						// The boundary annotations must come first. AddBoundaryAnnotations clears
						// all annotations and sets AnnotationIndex to 1, and the threshold
						// annotations continue from that index.
						AddBoundaryAnnotations(chart, minValue, maxValue, printMode);
						AddThresholdAnnotations(chart, minValue, maxValue, printMode);
						panel.SetIndex(AnnotationIndex);
						object[] selectedRow = eventsManager.GetSelectedRowValues();
						AnnotateXAxisMarker(panel, selectedRow);
						chart.Refresh();
						if (!SkipSeriesRedraw && RedrawOnChange && FlowSeries != null)
						{
							PlotErrorSeries(panel, printMode);
						}
						return;
					}
					// This is reached when no kind-1 column is selected or FlowSeries is null. The
					// message depends on SaveCommand.Checked.
					string message;
					if (!SaveCommand.Checked)
					{
						message = Localizer2.GetLocalizedString("6299");
					}
					else
					{
						message = string.Format(Localizer2.GetLocalizedString("6224"), SelectedNode?.Text);
					}
					panel.ShowMessage(message);
					return;
				}
				// This is reached when fewer than two kinds are selected or no node is selected.
				string emptyMessage;
				if (SelectedNode == null)
				{
					emptyMessage = Localizer2.GetLocalizedString("6226");
				}
				else
				{
					emptyMessage = Localizer2.GetLocalizedString("6227");
				}
				panel.ShowMessage(emptyMessage);
			}
			catch (Exception ex)
			{
				// Exceptions are written to the console and not rethrown, so the finally block
				// still refreshes the active tab.
				Console.Write(ex.ToString());
			}
		}
		finally
		{
			if (panel != null && panel.GetActive())
			{
				if (tabControl.SelectedTab == ntpObjFn)
				{
					UpdateObjectiveFunctionChart(panel);
				}
				else if (tabControl.SelectedTab == ntpErrFn)
				{
					UpdateErrorFunctionChart(panel);
				}
				else if (tabControl.SelectedTab == ntpEvents)
				{
					eventsManager.RefreshEventGrid();
				}
			}
		}
	}

	/// <summary>
	/// Each checked command adds one band fraction: 5, 10, 15, 20 or 30 percent. Every fraction
	/// appends six annotations after the current AnnotationIndex.
	/// </summary>
	private void AddThresholdAnnotations(Pesgo chart, float min, float max, bool printMode)
	{
		List<float> fractions = new List<float>();
		if (ResetCommand.Checked)
		{
			fractions.Add(0.05f);
		}
		if (RunCommand2.Checked)
		{
			fractions.Add(0.1f);
		}
		if (StopCommand.Checked)
		{
			fractions.Add(0.15f);
		}
		if (ExportCommand.Checked)
		{
			fractions.Add(0.2f);
		}
		if (ImportCommand.Checked)
		{
			fractions.Add(0.3f);
		}
		for (int i = 0; i < fractions.Count; i++)
		{
			AddRangeAnnotations(chart, ref AnnotationIndex, printMode, fractions[i], min, max);
		}
	}

	/// <summary>
	/// Clears all graph annotations and writes two, at (min, min) and (max, max), which mark the
	/// ends of the 1:1 line. After this call, AnnotationIndex points at the second annotation.
	/// </summary>
	private void AddBoundaryAnnotations(Pesgo chart, double min, double max, bool printMode)
	{
		GigaChart.ClearGraphAnnotations(chart);
		chart.PeGrid.WorkingAxis = 0;
		AnnotationIndex = 0;
		chart.PeAnnotation.Graph.Axis[AnnotationIndex] = 0;
		chart.PeAnnotation.Graph.X[AnnotationIndex] = min;
		chart.PeAnnotation.Graph.Y[AnnotationIndex] = min;
		if (printMode)
		{
			chart.PeAnnotation.Graph.Type[AnnotationIndex] = 87;
		}
		else
		{
			chart.PeAnnotation.Graph.Type[AnnotationIndex] = 38;
		}
		chart.PeAnnotation.Graph.Text[AnnotationIndex] = "";
		chart.PeAnnotation.Graph.Color[AnnotationIndex] = Color.DarkGray;
		chart.PeAnnotation.Graph.InFront[AnnotationIndex] = AnnotationInFront.Yes;
		AnnotationIndex++;
		chart.PeAnnotation.Graph.Axis[AnnotationIndex] = 0;
		chart.PeAnnotation.Graph.X[AnnotationIndex] = max;
		chart.PeAnnotation.Graph.Y[AnnotationIndex] = max;
		chart.PeAnnotation.Graph.Type[AnnotationIndex] = 45;
		chart.PeAnnotation.Graph.Text[AnnotationIndex] = "";
		chart.PeAnnotation.Graph.Color[AnnotationIndex] = Color.DarkGray;
		chart.PeAnnotation.Graph.InFront[AnnotationIndex] = AnnotationInFront.Yes;
	}

	/// <summary>
	/// The index passed in must point at the last used annotation slot, because each write first
	/// increments it. Each call adds six annotations: the start and end of an upper line, a percent
	/// label, a second annotation at the label position, and the start and end of a lower line.
	/// </summary>
	internal static void AddRangeAnnotations(Pesgo chart, ref int annotationIndex, bool printMode, float fraction, float min, float max)
	{
		annotationIndex++;
		// The offset is always fraction × |min|, whatever the sign of min. For example, 0.1 with
		// min −4 gives 0.4.
		float lowOffset = ((!(min > 0f)) ? ((0f - fraction) * min) : (fraction * min));
		float y = min + lowOffset;
		chart.PeAnnotation.Graph.Axis[annotationIndex] = 0;
		chart.PeAnnotation.Graph.X[annotationIndex] = min;
		chart.PeAnnotation.Graph.Y[annotationIndex] = y;
		if (printMode)
		{
			chart.PeAnnotation.Graph.Type[annotationIndex] = 87;
		}
		else
		{
			chart.PeAnnotation.Graph.Type[annotationIndex] = 38;
		}
		chart.PeAnnotation.Graph.Text[annotationIndex] = "";
		chart.PeAnnotation.Graph.Color[annotationIndex] = Color.LightGray;
		chart.PeAnnotation.Graph.InFront[annotationIndex] = AnnotationInFront.Yes;
		annotationIndex++;
		// For example, fraction 0.1 with max 13 gives a high offset of 1.3, so the upper line ends
		// at (13, 14.3).
		float highOffset = ((!(max > 0f)) ? ((0f - fraction) * max) : (fraction * max));
		y = max + highOffset;
		chart.PeAnnotation.Graph.Axis[annotationIndex] = 0;
		chart.PeAnnotation.Graph.X[annotationIndex] = max;
		chart.PeAnnotation.Graph.Y[annotationIndex] = y;
		chart.PeAnnotation.Graph.Type[annotationIndex] = 45;
		chart.PeAnnotation.Graph.Text[annotationIndex] = "";
		chart.PeAnnotation.Graph.Color[annotationIndex] = Color.LightGray;
		chart.PeAnnotation.Graph.InFront[annotationIndex] = AnnotationInFront.Yes;
		string prefix = string.Empty;
		// The fraction becomes a whole percent with no prefix, so 0.2 produces the label "20%".
		int percent = (int)(fraction * 100f);
		string label = prefix + percent.ToString() + "%";
		// y is reused here as the horizontal distance from max to the point where the upper line
		// reaches y = max. With min 0, max 13, low 0 and high 1.3, it is 13 × 1.3 / 14.3 ≈ 1.18,
		// giving labelX ≈ 11.82 at the top edge.
		y = (max - min) * highOffset / (max - min + highOffset - lowOffset);
		int axis = 0;
		double labelX = max - y;
		double labelY = max;
		int startY = 0;
		int pixelX = 0;
		int pixelY = startY;
		// The label point is converted to pixels, shifted 3 pixels on each axis, and converted
		// back, so the text sits just beside the line's exit point.
		chart.PeFunction.ConvPixelToGraph(ref axis, ref pixelY, ref pixelX, ref labelX, ref labelY, false, false, true);
		pixelX += 3;
		pixelY -= 3;
		chart.PeFunction.ConvPixelToGraph(ref axis, ref pixelY, ref pixelX, ref labelX, ref labelY, false, false, false);
		annotationIndex++;
		chart.PeAnnotation.Graph.TextSize = 100;
		chart.PeAnnotation.Graph.X[annotationIndex] = labelX;
		chart.PeAnnotation.Graph.Y[annotationIndex] = labelY;
		chart.PeAnnotation.Graph.Type[annotationIndex] = 84;
		chart.PeAnnotation.Graph.Color[annotationIndex] = Color.DarkGray;
		chart.PeAnnotation.Graph.Text[annotationIndex] = label;
		chart.PeAnnotation.Graph.Axis[annotationIndex] = axis;
		chart.PeAnnotation.Graph.InFront[annotationIndex] = AnnotationInFront.Yes;
		annotationIndex++;
		chart.PeAnnotation.Graph.X[annotationIndex] = labelX;
		chart.PeAnnotation.Graph.Y[annotationIndex] = labelY;
		chart.PeAnnotation.Graph.Type[annotationIndex] = 86;
		chart.PeAnnotation.Graph.Color[annotationIndex] = Color.DarkGray;
		chart.PeAnnotation.Graph.Text[annotationIndex] = "";
		chart.PeAnnotation.Graph.Axis[annotationIndex] = axis;
		chart.PeAnnotation.Graph.InFront[annotationIndex] = AnnotationInFront.Yes;
		annotationIndex++;
		// The lower line is offset by the same magnitude in the opposite direction, value −
		// fraction × |value|. For example, max 13 at 0.1 gives 11.7.
		y = ((!(min > 0f)) ? (min + fraction * min) : (min - fraction * min));
		chart.PeAnnotation.Graph.Axis[annotationIndex] = 0;
		chart.PeAnnotation.Graph.X[annotationIndex] = min;
		chart.PeAnnotation.Graph.Y[annotationIndex] = y;
		if (printMode)
		{
			chart.PeAnnotation.Graph.Type[annotationIndex] = 87;
		}
		else
		{
			chart.PeAnnotation.Graph.Type[annotationIndex] = 38;
		}
		chart.PeAnnotation.Graph.Text[annotationIndex] = "";
		chart.PeAnnotation.Graph.Color[annotationIndex] = Color.LightGray;
		chart.PeAnnotation.Graph.InFront[annotationIndex] = AnnotationInFront.Yes;
		annotationIndex++;
		y = ((!(max > 0f)) ? (max + fraction * max) : (max - fraction * max));
		chart.PeAnnotation.Graph.Axis[annotationIndex] = 0;
		chart.PeAnnotation.Graph.X[annotationIndex] = max;
		chart.PeAnnotation.Graph.Y[annotationIndex] = y;
		chart.PeAnnotation.Graph.Type[annotationIndex] = 45;
		chart.PeAnnotation.Graph.Text[annotationIndex] = "";
		chart.PeAnnotation.Graph.Color[annotationIndex] = Color.LightGray;
		chart.PeAnnotation.Graph.InFront[annotationIndex] = AnnotationInFront.Yes;
	}

	/// <summary>
	/// Each plot-type handler clears the other secondary checks, checks only its own command, and
	/// redraws with the matching PlotType.
	/// </summary>
	private void MaxCommand_Click(object sender, Nevron.UI.WinForm.Controls.CommandEventArgs e)
	{
		ClearSecondaryChecks();
		MaxCommand.Checked = true;
		ApplyPlotType(PlotType.Max);
	}

	private void MinCommand_Click(object sender, Nevron.UI.WinForm.Controls.CommandEventArgs e)
	{
		ClearSecondaryChecks();
		MinCommand.Checked = true;
		ApplyPlotType(PlotType.Min);
	}

	private void MeanCommand_Click(object sender, Nevron.UI.WinForm.Controls.CommandEventArgs e)
	{
		ClearSecondaryChecks();
		MeanCommand.Checked = true;
		ApplyPlotType(PlotType.Mean);
	}

	private void TotalCommand_Click(object sender, Nevron.UI.WinForm.Controls.CommandEventArgs e)
	{
		ClearSecondaryChecks();
		TotalCommand.Checked = true;
		ApplyPlotType(PlotType.Total);
	}

	/// <summary>
	/// If ApplyCommand3 is not already checked, the other view-mode checks are cleared and it is
	/// checked. The panel is then switched to Value2, because RefreshChart returns without drawing
	/// in any other mode.
	/// </summary>
	private void ApplyPlotType(PlotType plotType)
	{
		if (!ApplyCommand3.Checked)
		{
			ClearViewModeChecks();
			ApplyCommand3.Checked = true;
		}
		SetToolbarImages(false);
		SensitivityChartPanel panel = GetSelectedPanel();
		if (panel != null)
		{
			panel.SetViewMode(ScaleUnit.Value2);
			panel.SelectedPlotType = plotType;
			RefreshChart(panel, printMode: false);
		}
	}

	/// <summary>
	/// The chart's parent control is expected to carry an int index into chartPanels in its Tag. A
	/// missing or non-int Tag, or an index out of range, yields null.
	/// </summary>
	internal SensitivityChartPanel FindChartOf(Pesgo chart)
	{
		if (chart == null)
		{
			return null;
		}
		Control parent = chart.Parent;
		if (parent == null)
		{
			return null;
		}
		int index = -1;
		try
		{
			index = (int)parent.Tag;
		}
		catch
		{
		}
		if (index >= 0 && index < chartPanels.Length)
		{
			return chartPanels[index];
		}
		return null;
	}

	/// <summary>
	/// Returns an empty string unless the selected panel is not in Value3 mode and its active chart
	/// has a Tag. In that case, the Tag set by RefreshChart is followed by the localized node text
	/// and the selected event count.
	/// </summary>
	internal string GetChartTag()
	{
		string text = "";
		SensitivityChartPanel panel = GetSelectedPanel();
		if (panel != null)
		{
			if (panel.GetViewMode() != ScaleUnit.Value3)
			{
				if (panel.GetActiveChart() == null)
				{
					return text;
				}
				if (panel.GetActiveChart().Tag != null)
				{
					text = panel.GetActiveChart().Tag.ToString();
					text += string.Format(Localizer2.GetLocalizedString("6301"), SelectedNode?.Text, eventsManager.selectedEvents.Count);
				}
				return text;
			}
			return text;
		}
		return text;
	}

	/// <summary>
	/// Replaces SensitivityFunction on every call and copies the type, units and category from
	/// PrimarySeries when it is set. Unlike the chart, the flow column is stored here too, with one
	/// location per selected column named by its kind.
	/// </summary>
	private void LoadSensitivityFunction(List<float>[] seriesValues)
	{
		SensitivityFunction = new FunctionType();
		if (PrimarySeries != null)
		{
			FunctionType fn = PrimarySeries.Fn;
			SensitivityFunction.Type = fn.Type;
			SensitivityFunction.DataUnits = fn.DataUnits;
			SensitivityFunction.Category = fn.Category;
		}
		for (int i = 0; i < seriesValues.Length; i++)
		{
			TimeSeriesType timeSeriesType;
			if (SelectedColumnKinds[i] == 0)
			{
				timeSeriesType = SensitivityFunction.GetOrAddLocation(GetSrtcPath());
			}
			else if (SelectedColumnKinds[i] == 1)
			{
				timeSeriesType = SensitivityFunction.GetOrAddLocation(GetDataFolder());
			}
			else if (SelectedColumnKinds[i] == 2)
			{
				timeSeriesType = SensitivityFunction.GetOrAddLocation(GetExtension());
			}
			else
			{
				timeSeriesType = SensitivityFunction.GetOrAddLocation(GetHeaderText());
			}
			// A null list leaves its location unsized and unloaded. RefreshChart creates all lists
			// before calling here, so this happens only when the array came from elsewhere.
			if (seriesValues[i] != null)
			{
				timeSeriesType.ResizeData(seriesValues[i].Count);
				timeSeriesType.IsLoaded = true;
				for (int j = 0; j < seriesValues[i].Count; j++)
				{
					timeSeriesType.Value[j] = seriesValues[i][j];
				}
			}
		}
	}

	/// <summary>
	/// Returns the function built by the most recent LoadSensitivityFunction call, or whatever
	/// value was held before any chart was drawn.
	/// </summary>
	internal FunctionType GetSensitivityFunction()
	{
		return SensitivityFunction;
	}

	/// <summary>
	/// Returns the flow column's position stored by the last successful RefreshChart.
	/// </summary>
	internal int GetChartIndex()
	{
		return ChartOptions.activeIndex;
	}
}
