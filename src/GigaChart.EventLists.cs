/*
 * Part of the GigaChart control that ties together the events tab, the time-series tree, saved
 * graph favorites and the graph's selection annotation. Changes to the event group combo and the
 * event edit and delete commands update EventsManager and then redraw through RefreshScatterPlot.
 * Saved favorites are written to an INI file, and LoadGraphSettings reads several sections back in
 * a fixed order into one dictionary, so later sections can add sources or settings to favorites
 * created earlier. Grid row selection is mirrored on the graph as a vertical line for one row or
 * as a time range for a contiguous block; scaleFactor holds the line's OLE date, and 0 means no
 * line is shown.
 */
using Gigasoft.ProEssentials;
using Gigasoft.ProEssentials.Enums;
using Nevron.UI.WinForm.Controls;
using PCSWMM;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Windows.Forms;
using Utility = PCSWMM.Utility;

public partial class GigaChart : UserControl, ITabHost, IListHost, IFavoriteStore
{
	internal string GetControlText()
	{
		return titleControl?.Text;
	}

	/// <summary>
	/// Finds the tree node for a series and returns true only when a node was matched; selectedNode
	/// starts as the tree's current selection and is replaced only on a match. A scenario output
	/// file that has no node of its own is matched by node text under the ScenarioOutput node.
	/// Every other file is matched by comparing node Tags by reference with series.Fn and series.
	/// </summary>
	public bool TrySelectTimeSeriesNode(TreeView treeView, TimeSeriesType series, bool selectLocation, out TreeNode selectedNode)
	{
		selectedNode = treeView.SelectedNode;
		bool functionFound = false;
		bool selected = false;
		if (series == null)
		{
			return false;
		}
		TreeNode treeNode = FindOrAddTreeNode(treeView, series.Fn.TSFile, false);
		if (treeNode == null && series.Fn.TSFile.IsOutput && series.Fn.TSFile.IsScenario)
		{
			treeNode = FindNodeForKind(FileFormat.ScenarioOutput);
			if (treeNode == null)
			{
				return false;
			}
			string name = series.Fn.Name;
			// The location ID is the part of series.ID before the output file's name. For example,
			// ID "J1 Scenario2" with file "Scenario2.out" gives index 3 and location "J1". An
			// index of 0 or -1 means there is no location text, so the scenario's own name is
			// tried next.
			int locationEnd = series.ID.IndexOf(Path.GetFileNameWithoutExtension(series.Fn.TSFile.FilePath));
			if (locationEnd <= 0)
			{
				mainForm.CurrentProject.FindScenario(Path.ChangeExtension(series.Fn.TSFile.FilePath, ".inp"), out ProjectScenario scenario);
				if (scenario != null)
				{
					locationEnd = series.ID.IndexOf(scenario.GetName());
				}
				if (locationEnd <= 0)
				{
					return false;
				}
			}
			string locationId = series.ID.Substring(0, locationEnd).Trim();
			foreach (TreeNode node in treeNode.Nodes)
			{
				// Category nodes are filtered with CategoryIs, and function nodes are matched by
				// their Text against the function name, not by Tag.
				if (!series.Fn.CategoryIs(node.Text))
				{
					continue;
				}
				foreach (TreeNode node2 in node.Nodes)
				{
					if (node2.Text == name)
					{
						functionFound = true;
						node.Expand();
						node2.Expand();
						if (selectLocation)
						{
							foreach (TreeNode node3 in node2.Nodes)
							{
								if (node3.Text == locationId)
								{
									selectedNode = node3;
									selected = true;
									break;
								}
							}
							// When a location is wanted but not among the children, the search
							// stops here with selected still false. The parent is expanded but not
							// selected.
							break;
						}
						selectedNode = node2;
						selected = true;
						break;
					}
				}
				if (functionFound)
				{
					break;
				}
			}
			return selected;
		}
		if (treeNode == null)
		{
			return false;
		}
		// For files that have their own node, the file node is expanded even when no function
		// under it matches.
		treeNode.Expand();
		functionFound = false;
		foreach (TreeNode node4 in treeNode.Nodes)
		{
			foreach (TreeNode node5 in node4.Nodes)
			{
				if (node5.Tag == series.Fn)
				{
					functionFound = true;
					node4.Expand();
					// A function node with no children goes through ExpandNodeSafe before it is
					// expanded, because the location search below only looks among existing child
					// nodes.
					if (node5.Nodes.Count == 0)
					{
						ExpandNodeSafe(node5, false);
					}
					node5.Expand();
					if (!selectLocation)
					{
						selectedNode = node5;
						selected = true;
						break;
					}
					// If no child's Tag is the series itself, selected stays false and the
					// function node is left expanded but not selected.
					foreach (TreeNode node6 in node5.Nodes)
					{
						if (node6.Tag == series)
						{
							selectedNode = node6;
							selected = true;
							break;
						}
					}
					break;
				}
			}
			if (functionFound)
			{
				break;
			}
		}
		return selected;
	}

	private void RefreshEventsGrid(object sender, EventArgs e)
	{
		RefreshScatterPlot(true);
	}

	/// <summary>
	/// Reacts to the user picking an event group. Index 0 and 1 hold the two fixed labels added by
	/// PopulateEventList, and higher indices hold group names. A non-null Tag sends the index minus
	/// one to EventsManager instead.
	/// </summary>
	private void eventGroupComboBox_SelectedIndexChanged(object sender, EventArgs e)
	{
		// RefreshEventLists sets this flag while it rebuilds the items, so setting SelectedIndex
		// in code does not rerun this handler.
		if (IsSelectionSuppressed)
		{
			return;
		}
		if (eventGroupComboBox.SelectedIndex >= 0 && eventGroupComboBox.Tag == null)
		{
			if (eventGroupComboBox.SelectedIndex > 1)
			{
				IsTreeReset = true;
				if (eventGroupComboBox.Text == EventsManager.AllGroupsLabel())
				{
					foreach (SeriesStyle value in EventsManager.EventGroups.Values)
					{
						value.IsHidden = true;
					}
				}
				else if (!(eventGroupComboBox.Text == EventsManager.GroupedByLabel()))
				{
					EventsManager.SelectGroup(eventGroupComboBox.Text);
				}
				ClearCheckedCommand();
			}
			else
			{
				IsTreeReset = false;
			}
			if (IsScatterTabSelected())
			{
				RefreshEventsTabIfNeeded();
				RefreshScatterPlot(true);
				// The group index is passed to EventsManager only after the events tab and the
				// scatter plot have been refreshed.
				EventsManager.SelectGroupIndex(eventGroupComboBox.SelectedIndex);
			}
		}
		else if (IsScatterTabSelected() && eventGroupComboBox.SelectedIndex > 1)
		{
			EventsManager.SelectGroupIndex(eventGroupComboBox.SelectedIndex - 1);
		}
	}

	internal void ClearCheckedCommand()
	{
		PropertiesCommand.Checked = false;
	}

	internal void RefreshEventLists()
	{
		// The previous value is restored in finally, so an outer suppression stays on after this
		// call and an exception cannot leave suppression switched on.
		bool suppressed = IsSelectionSuppressed;
		try
		{
			IsSelectionSuppressed = true;
			PopulateEventList(eventGroupComboBox, EventsManager.EventGroups);
			exceedancePlot.PopulateGroups(EventsManager.EventGroups);
		}
		finally
		{
			IsSelectionSuppressed = suppressed;
		}
	}

	/// <summary>
	/// Rebuilds the combo as the all-groups label, the grouped-by label, then each group key in
	/// dictionary order. The previous index is kept when it is still in range and otherwise becomes
	/// 0. For example, index 4 with only two groups (four items) becomes 0, and an unselected combo
	/// (-1) becomes 0.
	/// </summary>
	internal static void PopulateEventList(ComboBoxWithDefaultText comboBox, Dictionary<string, SeriesStyle> groups)
	{
		int selectedIndex = Math.Max(0, comboBox.SelectedIndex);
		comboBox.Items.Clear();
		comboBox.Items.Add(EventsManager.AllGroupsLabel());
		comboBox.Items.Add(EventsManager.GroupedByLabel());
		foreach (string key in groups.Keys)
		{
			comboBox.Items.Add(key);
		}
		if (selectedIndex >= comboBox.Items.Count)
		{
			selectedIndex = 0;
		}
		// Setting SelectedIndex raises SelectedIndexChanged, which is why RefreshEventLists calls
		// this with selection suppressed.
		comboBox.SelectedIndex = selectedIndex;
	}

	/// <summary>
	/// Does nothing unless the events tab is showing; an index past the last item falls back to the
	/// first item.
	/// </summary>
	internal void SelectEventIndex(int index)
	{
		if (tabControl.SelectedTab == ntpEvents)
		{
			if (index >= eventGroupComboBox.Items.Count)
			{
				index = 0;
			}
			eventGroupComboBox.SelectedIndex = index;
		}
	}

	private void OpenEventsCommand_Click(object sender, CommandEventArgs e)
	{
		OpenDataFile();
	}

	private void SaveEventsCommand_Click(object sender, CommandEventArgs e)
	{
		EventsManager.SaveEvents(false);
	}

	/// <summary>
	/// Deletes the events whose labels appear in the first cell of the selected grid rows, after a
	/// Yes/No confirmation that shows the selected count. Labels EventsManager does not know are
	/// skipped. Renumbering, redraw and the changed mark happen only when at least one event was
	/// removed.
	/// </summary>
	private void DeleteEventsCommand_Click(object sender, CommandEventArgs e)
	{
		try
		{
			bool removedAny = false;
			if (dgvEvents.SelectedRows.Count == 0)
			{
				FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("4740"), MessageBoxIcon.Hand);
				return;
			}
			if (FormMessage.ShowTextWithKindAndIcon(string.Format(Localizer2.GetLocalizedString("4741"), dgvEvents.SelectedRows.Count), MessageButtons.YesNo, MessageBoxIcon.Question) != Utility.DlgResult.Yes)
			{
				return;
			}
			// Every grid row is checked by its Selected flag, and only the label text reaches
			// EventsManager, not the row position.
			for (int i = 0; i < dgvEvents.Rows.Count; i++)
			{
				if (dgvEvents.Rows[i].Selected)
				{
					string eventLabel = dgvEvents.Rows[i].Cells[0].Value.ToString();
					if (EventsManager.ContainsEvent(eventLabel))
					{
						EventsManager.RemoveEvent(eventLabel);
						removedAny = true;
					}
				}
			}
			if (removedAny)
			{
				EventsManager.RenumberEvents(null, true, false);
				RefreshScatterPlot(true);
				EventsManager.MarkChanged();
			}
		}
		catch (Exception ex)
		{
			AppHelpers.ShowErrorDialog(ex, null);
		}
	}

	/// <summary>
	/// Opens the edit dialog for all selected events. After OK, it renumbers only when exactly one
	/// event was edited, and it always rebuilds groups, redraws and marks the events changed.
	/// </summary>
	private void EditEventsCommand_Click(object sender, CommandEventArgs e)
	{
		try
		{
			List<DisaggregationEngine.StormEvent> selectedEvents = EventsManager.GetSelectedEventsFromGrid(dgvEvents);
			if (selectedEvents.Count == 0)
			{
				FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("4740"), MessageBoxIcon.Hand);
				return;
			}
			string eventName = null;
			if (selectedEvents.Count == 1)
			{
				// The label is captured before the dialog opens, so RenumberEvents receives the
				// name the event had when editing began.
				eventName = selectedEvents[0].Label;
			}
			FormEditEvent formEditEvent = new FormEditEvent(mainForm, selectedEvents);
			DialogResult dialogResult = formEditEvent.ShowDialog();
			// A form shown with ShowDialog is not disposed when it closes, so it is disposed here
			// before its result is used.
			formEditEvent.Dispose();
			if (dialogResult == DialogResult.OK)
			{
				if (selectedEvents.Count == 1)
				{
					EventsManager.RenumberEvents(eventName, false, false);
				}
				EventsManager.RebuildGroupList();
				RefreshScatterPlot(true);
				EventsManager.MarkChanged();
			}
		}
		catch (Exception ex)
		{
			AppHelpers.ShowErrorDialog(ex, null);
		}
	}

	/// <summary>
	/// Toggles the command and stores its state in the registry under IgnoreZeroKey;
	/// GetSelectedPercentiles reads the same Checked state as ignoreZero.
	/// </summary>
	private void CommandFavoriteHelp_Click(object sender, CommandEventArgs e)
	{
		CommandFavoriteHelp.Checked = !CommandFavoriteHelp.Checked;
		AppHelpers.WriteRegistryObject(GraphSection, ScatterPlotName, IgnoreZeroKey, CommandFavoriteHelp.Checked);
		RefreshScatterPlot(true);
	}

	/// <summary>
	/// Clamps the title width to the space right of the title with a 6-pixel margin. For example,
	/// client width 400 with the title at x 10 caps a request of 500 at 384.
	/// </summary>
	internal void SetLabelWidth(int width)
	{
		if (width > base.ClientSize.Width - titleControl.Location.X - 6)
		{
			width = base.ClientSize.Width - titleControl.Location.X - 6;
		}
		titleControl.Width = width;
		if (Tab.IconSize == FormMain.ExportMode.Alternate)
		{
			// In Alternate mode the label is centred over the title and placed 6 pixels above the
			// header's bottom. For example, width 384, label width 100 and title x 10 give x = 10
			// + 142 = 152.
			int x = width;
			x = titleControl.Location.X + (x - titleLabel.Width) / 2;
			int y = headerPanel.Height - 6 - titleLabel.Height;
			titleLabel.Location = new Point(x, y);
		}
	}

	/// <summary>
	/// Writes the plotting position and then every non-shared saved favorite to the INI file; null
	/// entries in the saved graphs are skipped.
	/// </summary>
	internal static void CollectUnsharedGraphs(IniFile iniFile)
	{
		FormMain formMain = AppContext.MainForm;
		formMain.Graph.EventsManager.SavePlottingPosition(iniFile);
		List<GraphFavorite> localGraphs = new List<GraphFavorite>();
		if (formMain.GetSavedGraphs().Count > 0)
		{
			foreach (KeyValuePair<string, GraphFavorite> item in formMain.GetSavedGraphs())
			{
				GraphFavorite value = item.Value;
				if (value != null && !value.IsShared)
				{
					localGraphs.Add(value);
				}
			}
		}
		WriteGraphs(iniFile, localGraphs);
	}

	/// <summary>
	/// Counters are reset before any WriteTo call, including when the list is null or empty.
	/// </summary>
	internal static void WriteGraphs(IniFile iniFile, List<GraphFavorite> favorites)
	{
		GraphFavorite.ResetCounters();
		if (favorites == null || favorites.Count <= 0)
		{
			return;
		}
		foreach (GraphFavorite item in favorites)
		{
			if (item != null)
			{
				item.WriteTo(iniFile);
			}
		}
	}

	/// <summary>
	/// Fills favorites from the INI sections in a fixed order: Saved Locations, Saved Scatter Plot,
	/// Saved Calibration Plot, Saved Scatter Plots, then Saved IDF Plots. The SeriesCacheState
	/// value carries the dictionary and the shared flag into GetOrAddSeries by reference. Any
	/// exception shows an error dialog and skips the remaining sections, but favorites already
	/// added stay in the dictionary.
	/// </summary>
	internal static void LoadGraphSettings(IniFile iniFile, Dictionary<string, GraphFavorite> favorites, bool isShared)
	{
		SeriesCacheState state;
		state.Cache = favorites;
		state.IsShared = isShared;
		try
		{
			if (iniFile == null)
			{
				return;
			}
			List<string> lines = iniFile.ReadSection("Saved Locations", 327670L);
			char[] separator = new char[1]
			{
				'='
			};
			char[] separator2 = new char[1]
			{
				'\t'
			};
			for (int i = 0; i < lines.Count; i++)
			{
				string line = lines[i];
				// Each line starts with an INI key and '=', and the key is dropped; lines with no
				// key before the first '=' are skipped.
				int equalsIndex = line.IndexOf(separator[0]);
				if (equalsIndex < 1)
				{
					continue;
				}
				line = line.Substring(equalsIndex + 1);
				equalsIndex = line.IndexOf(separator[0]);
				int tabIndex = line.IndexOf(separator2[0]);
				string[] fields;
				// A second '=' splits the favorite name from its value unless a tab comes first.
				// For example, "Flow\tA=B" has a tab at 4 before '=' at 6, so it stays one row,
				// while "Flow=X\tY" splits into "Flow" and "X\tY".
				if (equalsIndex > 0)
				{
					if (tabIndex > 0 && tabIndex < equalsIndex)
					{
						fields = new string[1]
						{
							line
						};
					}
					else
					{
						fields = new string[2]
						{
							line.Substring(0, equalsIndex),
							line.Substring(equalsIndex + 1)
						};
					}
				}
				else
				{
					fields = new string[1]
					{
						line
					};
				}
				// In a single tab-separated row, the first field is the favorite name, and the
				// whole field array goes to ApplyRow.
				if (fields.Length == 1)
				{
					line = fields[0];
					fields = line.Split(separator2);
					GraphFavorite favorite = GetOrAddSeries(fields[0], ref state);
					favorite.ApplyRow(fields);
				}
				else
				{
					if (fields.Length != 2)
					{
						continue;
					}
					GraphFavorite favorite = GetOrAddSeries(fields[0], ref state);
					line = fields[1];
					fields = line.Split(separator2);
					// The value's tab field count picks the meaning: 1 sets the X name, 2 sets the
					// X and Y names, 5 starting with "<ba>" goes to ReadFields, and 3 or more sets
					// the range and auto-scale mode, plus the equation flag and tool when present.
					if (fields.Length == 1)
					{
						favorite.SeriesXName = fields[0];
						continue;
					}
					if (fields.Length == 2)
					{
						favorite.SeriesXName = fields[0];
						favorite.SeriesYName = fields[1];
						continue;
					}
					if (fields.Length == 5 && fields[0] == "<ba>")
					{
						favorite.ReadFields(fields);
						continue;
					}
					if (fields.Length < 3)
					{
						continue;
					}
					favorite.RangeMin = AppHelpers.ParseDoubleOrZero(fields[0]);
					favorite.RangeMax = AppHelpers.ParseDoubleOrZero(fields[1]);
					// A third field that does not parse as OnOffType throws out to the outer
					// catch, which also stops the later sections from loading.
					favorite.AutoScaleMode = (FormGraphProperties.OnOffType)Enum.Parse(typeof(FormGraphProperties.OnOffType), fields[2]);
					if (fields.Length >= 4)
					{
						favorite.ShowEquation = AppHelpers.ToBoolOrFalse(fields[3]);
					}
					if (fields.Length >= 5)
					{
						// A fifth field that does not parse as a tool is ignored; a Duration tool
						// also sets Stage to Value2.
						try
						{
							favorite.GraphTool = (PCSWMM.Enums.GraphToolsTypes)Enum.Parse(typeof(PCSWMM.Enums.GraphToolsTypes), fields[4]);
							if (favorite.GraphTool == PCSWMM.Enums.GraphToolsTypes.Duration)
							{
								favorite.Stage = ProcessStage.Value2;
							}
						}
						catch
						{
						}
					}
				}
			}
			// The Scatter Plot and Calibration Plot sections are parsed only when they have lines;
			// both skip names that already exist, so the entries read above take precedence.
			lines = iniFile.ReadSection("Saved Scatter Plot", 327670L);
			if (lines != null && lines.Count > 0)
			{
				ParseScatterPlotEntries(lines, state.Cache, state.IsShared);
			}
			lines = iniFile.ReadSection("Saved Calibration Plot", 327670L);
			if (lines != null && lines.Count > 0)
			{
				ParseCalibrationPlots(lines, state.Cache, state.IsShared);
			}
			lines = iniFile.ReadSection("Saved Scatter Plots", 327670L);
			ParseScatterPlots(lines, state.Cache, state.IsShared);
			lines = iniFile.ReadSection("Saved IDF Plots", 327670L);
			IdfPlotSettings.ParseEntries(lines, state.Cache, state.IsShared);
		}
		catch (Exception ex)
		{
			AppHelpers.ShowErrorDialog(ex, null);
		}
	}

	/// <summary>
	/// Reads lines of two shapes. "key=name\tProject/Dataset/Variable/Units" adds one source.
	/// "key=name=value" sets names, delta mode, a scatter line or "&lt;ba&gt;" fields. Missing
	/// favorites are created with Stage Value1 and the given shared flag.
	/// </summary>
	private static void ParseScatterPlots(List<string> lines, Dictionary<string, GraphFavorite> favorites, bool isShared)
	{
		char[] separator = new char[1]
		{
			'='
		};
		char[] separator2 = new char[1]
		{
			'\t'
		};
		char[] separator3 = new char[1]
		{
			'/'
		};
		for (int i = 0; i < lines.Count; i++)
		{
			string[] parts = lines[i].Split(separator);
			if (parts.Length == 2)
			{
				string remainder = parts[1];
				parts = remainder.Split(separator2);
				if (parts.Length != 2)
				{
					continue;
				}
				string favoriteName = parts[0];
				GraphFavorite favorite;
				if (favorites.ContainsKey(favoriteName))
				{
					favorites.TryGetValue(favoriteName, out favorite);
				}
				else
				{
					favorite = new GraphFavorite(favoriteName);
					favorite.IsShared = isShared;
					favorite.Stage = ProcessStage.Value1;
					favorites.Add(favoriteName, favorite);
				}
				// The favorite is already in the dictionary at this point, so a source path
				// without exactly four '/' parts still leaves an empty favorite behind.
				parts = parts[1].Split(separator3);
				if (parts.Length != 4)
				{
					continue;
				}
				ScatterSource item = new ScatterSource
				{
					Project = parts[0],
					Dataset = parts[1],
					Variable = parts[2],
					Units = parts[3]
				};
				favorite.Sources.Add(item);
			}
			else
			{
				if (parts.Length != 3)
				{
					continue;
				}
				string text2 = parts[1];
				GraphFavorite favorite2;
				if (favorites.ContainsKey(text2))
				{
					favorites.TryGetValue(text2, out favorite2);
				}
				else
				{
					favorite2 = new GraphFavorite(text2);
					favorite2.IsShared = isShared;
					favorite2.Stage = ProcessStage.Value1;
					favorites.Add(text2, favorite2);
				}
				text2 = parts[2];
				// A value starting with "1," is parsed as delta mode after dropping those two
				// characters. Other values are split on tabs, and only 1, 2, 4, or 5 fields
				// starting with "<ba>" are applied.
				if (text2.StartsWith("1,"))
				{
					text2 = text2.Substring(2);
					favorite2.ParseDeltaMode(text2);
					continue;
				}
				parts = text2.Split(separator2);
				if (parts.Length == 1)
				{
					favorite2.SeriesXName = parts[0];
				}
				else if (parts.Length == 2)
				{
					favorite2.SeriesXName = parts[0];
					favorite2.SeriesYName = parts[1];
				}
				else if (parts.Length == 4)
				{
					favorite2.ParseScatterLine(parts);
				}
				else if (parts.Length == 5 && parts[0] == "<ba>")
				{
					favorite2.ReadFields(parts);
				}
			}
		}
	}

	/// <summary>
	/// Two-part lines create a favorite only for a new name with at least five '/' fields: dataset,
	/// variable, units, plot type and equation flag, plus a project when there are exactly six.
	/// Three-part lines add group names, sources or "&lt;ba&gt;" fields to an existing favorite, or
	/// create one from two or three tab fields.
	/// </summary>
	private static void ParseCalibrationPlots(List<string> lines, Dictionary<string, GraphFavorite> favorites, bool isShared)
	{
		char[] separator = new char[1]
		{
			'='
		};
		char[] separator2 = new char[1]
		{
			'\t'
		};
		char[] separator3 = new char[1]
		{
			'/'
		};
		for (int i = 0; i < lines.Count; i++)
		{
			string[] parts = lines[i].Split(separator);
			if (parts.Length == 2)
			{
				string favoriteName = parts[0];
				if (favorites.ContainsKey(favoriteName))
				{
					continue;
				}
				string[] sourceFields = parts[1].Split(separator3);
				if (sourceFields.Length < 5)
				{
					continue;
				}
				GraphFavorite newFavorite = new GraphFavorite(favoriteName);
				newFavorite.IsShared = isShared;
				newFavorite.Stage = ProcessStage.Value1;
				ScatterSource item = new ScatterSource
				{
					Dataset = sourceFields[0],
					Variable = sourceFields[1],
					Units = sourceFields[2]
				};
				FormSensitivity.PlotType plotType;
				try
				{
					// A plot type that does not parse falls back to Max, so the favorite becomes
					// EventMax.
					plotType = (FormSensitivity.PlotType)Enum.Parse(typeof(FormSensitivity.PlotType), sourceFields[3]);
				}
				catch
				{
					plotType = FormSensitivity.PlotType.Max;
				}
				switch (plotType)
				{
				case FormSensitivity.PlotType.Max:
					newFavorite.ScatterKind = PCSWMM.Enums.ScatterType.EventMax;
					break;
				case FormSensitivity.PlotType.Min:
					newFavorite.ScatterKind = PCSWMM.Enums.ScatterType.EventMin;
					break;
				case FormSensitivity.PlotType.Mean:
					newFavorite.ScatterKind = PCSWMM.Enums.ScatterType.EventMean;
					break;
				case FormSensitivity.PlotType.Total:
					newFavorite.ScatterKind = PCSWMM.Enums.ScatterType.EventTotal;
					break;
				default:
					newFavorite.ScatterKind = PCSWMM.Enums.ScatterType.EventMax;
					break;
				}
				newFavorite.ShowEquation = AppHelpers.ToBoolOrFalse(sourceFields[4]);
				if (sourceFields.Length == 6)
				{
					item.Project = sourceFields[5];
				}
				newFavorite.Sources.Add(item);
				favorites.Add(favoriteName, newFavorite);
				continue;
			}
			if (parts.Length != 3)
			{
				continue;
			}
			string name = parts[1];
			// Text after "Group:" is split on tabs and appended to GroupNames, but only for a
			// favorite created by an earlier line or section.
			if (parts[2].StartsWith("Group:"))
			{
				if (!favorites.ContainsKey(name))
				{
					continue;
				}
				favorites.TryGetValue(name, out GraphFavorite groupFavorite);
				parts[2] = parts[2].Substring("Group:".Length);
				string[] groupNames = parts[2].Split(separator2);
				for (int j = 0; j < groupNames.Length; j++)
				{
					groupFavorite.GroupNames.Add(groupNames[j]);
				}
				continue;
			}
			string[] fields = parts[2].Split(separator2);
			if (fields.Length != 2 && fields.Length != 3)
			{
				if (fields.Length == 4)
				{
					if (!favorites.ContainsKey(name))
					{
						continue;
					}
					favorites.TryGetValue(name, out GraphFavorite sourceFavorite);
					ScatterSource item2 = new ScatterSource
					{
						Project = fields[0],
						Dataset = fields[1],
						Variable = fields[2],
						Units = fields[3]
					};
					sourceFavorite.Sources.Add(item2);
				}
				else if (fields.Length == 5 && fields[0] == "<ba>" && favorites.ContainsKey(name))
				{
					favorites.TryGetValue(name, out GraphFavorite baseFavorite);
					baseFavorite.ReadFields(fields);
				}
			}
			else if (!favorites.ContainsKey(name))
			{
				GraphFavorite favorite = new GraphFavorite(name);
				favorite.IsShared = isShared;
				favorite.Stage = ProcessStage.Value1;
				FormSensitivity.PlotType plotType;
				try
				{
					plotType = (FormSensitivity.PlotType)Enum.Parse(typeof(FormSensitivity.PlotType), fields[0]);
				}
				catch
				{
					plotType = FormSensitivity.PlotType.Max;
				}
				switch (plotType)
				{
				case FormSensitivity.PlotType.Max:
					favorite.ScatterKind = PCSWMM.Enums.ScatterType.EventMax;
					break;
				case FormSensitivity.PlotType.Min:
					favorite.ScatterKind = PCSWMM.Enums.ScatterType.EventMin;
					break;
				case FormSensitivity.PlotType.Mean:
					favorite.ScatterKind = PCSWMM.Enums.ScatterType.EventMean;
					break;
				case FormSensitivity.PlotType.Total:
					favorite.ScatterKind = PCSWMM.Enums.ScatterType.EventTotal;
					break;
				default:
					favorite.ScatterKind = PCSWMM.Enums.ScatterType.EventMax;
					break;
				}
				favorite.ShowEquation = AppHelpers.ToBoolOrFalse(fields[1]);
				if (fields.Length == 3)
				{
					try
					{
						favorite.Trendline = (PCSWMM.Enums.TrendlineType)Enum.Parse(typeof(PCSWMM.Enums.TrendlineType), fields[2]);
					}
					catch
					{
					}
				}
				favorites.Add(name, favorite);
			}
		}
	}

	/// <summary>
	/// When the source's project names a scenario file and the SWMM or EPANET engine is active, the
	/// project is replaced with the current project's name.
	/// </summary>
	private void ResolveScenarioName(ScatterSource source)
	{
		FormMain formMain = AppContext.MainForm;
		FileType fileType = formMain.GetContext().FindFile(source.Project);
		if (fileType != null && fileType.IsScenario && formMain.CurrentProject != null && (formMain.IsSwmmEngine() || formMain.IsEpanetEngine()))
		{
			source.Project = formMain.CurrentProject.ProjectName;
		}
	}

	/// <summary>
	/// Each entry becomes a Scatter favorite with no trendline and two sources read from six '/'
	/// fields. Both sources get the current project's name, which is null when no project is open.
	/// </summary>
	private static void ParseScatterPlotEntries(List<string> lines, Dictionary<string, GraphFavorite> favorites, bool isShared)
	{
		char[] separator = new char[1]
		{
			'='
		};
		char[] separator2 = new char[1]
		{
			'\t'
		};
		char[] separator3 = new char[1]
		{
			'/'
		};
		FormMain formMain = AppContext.MainForm;
		string currentProjectName = ((formMain.CurrentProject != null) ? formMain.CurrentProject.ProjectName : null);
		for (int i = 0; i < lines.Count; i++)
		{
			string[] parts = lines[i].Split(separator);
			if (parts.Length == 2)
			{
				string favoriteName = parts[0];
				if (favorites.ContainsKey(favoriteName))
				{
					continue;
				}
				GraphFavorite favorite = new GraphFavorite(favoriteName);
				favorite.Stage = ProcessStage.Value1;
				favorite.Trendline = PCSWMM.Enums.TrendlineType.None;
				favorite.ScatterKind = PCSWMM.Enums.ScatterType.Scatter;
				favorite.IsShared = isShared;
				parts = parts[1].Split(separator3);
				// The favorite is added to the dictionary only after the six-field check passes,
				// so a malformed line leaves nothing behind.
				if (parts.Length != 6)
				{
					continue;
				}
				ScatterSource item = new ScatterSource
				{
					Project = currentProjectName,
					Dataset = parts[0],
					Variable = parts[1],
					Units = parts[2]
				};
				favorite.Sources.Add(item);
				item = new ScatterSource
				{
					Project = currentProjectName,
					Dataset = parts[3],
					Variable = parts[4],
					Units = parts[5]
				};
				favorite.Sources.Add(item);
				favorites.Add(favoriteName, favorite);
			}
			else
			{
				if (parts.Length != 3)
				{
					continue;
				}
				string text2 = parts[1];
				// For a name that already exists, only a five-field "<ba>" row is applied; any
				// other row for that name is ignored.
				if (favorites.ContainsKey(text2))
				{
					parts = parts[2].Split(separator2);
					if (parts.Length == 5 && parts[0] == "<ba>")
					{
						favorites.TryGetValue(text2, out GraphFavorite existing);
						existing.ReadFields(parts);
					}
					continue;
				}
				GraphFavorite favorite2 = new GraphFavorite(text2);
				favorite2.Stage = ProcessStage.Value1;
				favorite2.Trendline = PCSWMM.Enums.TrendlineType.None;
				favorite2.ScatterKind = PCSWMM.Enums.ScatterType.Scatter;
				favorite2.IsShared = isShared;
				parts = parts[2].Split(separator3);
				if (parts.Length == 6)
				{
					ScatterSource item2 = new ScatterSource
					{
						Project = currentProjectName,
						Dataset = parts[0],
						Variable = parts[1],
						Units = parts[2]
					};
					favorite2.Sources.Add(item2);
					item2 = new ScatterSource
					{
						Project = currentProjectName,
						Dataset = parts[3],
						Variable = parts[4],
						Units = parts[5]
					};
					favorite2.Sources.Add(item2);
					favorites.Add(text2, favorite2);
				}
			}
		}
	}

	/// <summary>
	/// Leaves data edit mode, hides the line annotation by moving it to -1 when one is shown, and
	/// restores the default cursor if the resize cursor is active.
	/// </summary>
	internal void ResetGraphCursor()
	{
		dataEditMode = false;
		if (scaleFactor > 0.0)
		{
			Graph.PeAnnotation.Line.XAxis[0] = -1.0;
			scaleFactor = 0.0;
			Graph.Refresh();
		}
		if (((PEBase)Graph).Cursor == Cursors.SizeWE)
		{
			((PEBase)Graph).Cursor = Cursors.Default;
		}
	}

	internal SeriesGridView GetDataSource()
	{
		return data.GetGrid();
	}

	/// <summary>
	/// Mirrors the grid selection on the graph. One row whose first cell is a DateTime draws a line
	/// at its OLE date in the grid's selection color. A contiguous multi-row block draws a time
	/// range. A hidden grid or null selection changes nothing.
	/// </summary>
	internal void UpdateSelectionAnnotation(ScrollableDataGridView grid, bool refresh)
	{
		try
		{
			int annotationIndex = 0;
			bool clearCursor = true;
			DataGridViewSelectedRowCollection selectedRows = grid.SelectedRows;
			if (selectedRows != null && grid.Visible)
			{
				if (selectedRows.Count == 1)
				{
					if (selectedRange != null)
					{
						RemoveSelectedRange();
					}
					treatmentPanel.SelectSeriesRow(selectedRows[0].Index);
					object value = selectedRows[0].Cells[0].Value;
					if (value is DateTime)
					{
						DateTime dateTime = (DateTime)value;
						scaleFactor = dateTime.ToOADate();
						Graph.PeAnnotation.Line.XAxis[annotationIndex] = scaleFactor;
						Graph.PeAnnotation.Line.XAxisColor[annotationIndex] = grid.DefaultCellStyle.SelectionBackColor;
						Graph.PeAnnotation.Line.XAxisInFront[annotationIndex] = (AnnotationInFront)2;
						Graph.PeAnnotation.Line.XAxisText[annotationIndex] = string.Empty;
						Graph.PeAnnotation.Line.XAxisType[annotationIndex] = (LineAnnotationType)5;
						Graph.PeAnnotation.Show = true;
						Graph.PeAnnotation.Line.XAxisShow = true;
						clearCursor = false;
						if (refresh)
						{
							Graph.Refresh();
						}
					}
				}
				else if (selectedRows.Count > 1 && !ContainsFocus)
				{
					int firstRow;
					int lastRow;
					// Below 500 selected rows, every row is scanned for the lowest and highest
					// index. At 500 or more, the first and last entries of the collection are
					// taken as the ends, and swapped if reversed.
					if (selectedRows.Count < 500)
					{
						firstRow = (lastRow = selectedRows[0].Index);
						for (int i = 1; i < selectedRows.Count; i++)
						{
							if (selectedRows[i].Index < firstRow)
							{
								firstRow = selectedRows[i].Index;
							}
							else if (selectedRows[i].Index > lastRow)
							{
								lastRow = selectedRows[i].Index;
							}
						}
					}
					else
					{
						firstRow = selectedRows[0].Index;
						lastRow = selectedRows[selectedRows.Count - 1].Index;
						if (lastRow < firstRow)
						{
							firstRow = lastRow;
							lastRow = selectedRows[0].Index;
						}
					}
					// The block counts as contiguous when its span equals the selected count. For
					// example, rows 3 to 7 give 7 - 3 + 1 = 5, which matches 5 rows, while rows 3,
					// 4 and 7 give 5 for 3 rows, so any range is removed.
					if (firstRow < lastRow && lastRow < grid.Rows.Count && lastRow - firstRow + 1 == selectedRows.Count)
					{
						if (selectedRange == null)
						{
							selectedRange = new TimeRange();
						}
						if (selectedRange.IsValid)
						{
							annotationCount = selectionIndex;
						}
						else if (tabControl.SelectedTab != dataTab)
						{
							selectionIndex = annotationCount;
						}
						selectedRange.StartTime = (DateTime)grid.Rows[firstRow].Cells[0].Value;
						selectedRange.EndTime = (DateTime)grid.Rows[lastRow].Cells[0].Value;
						AddSeriesAnnotations(selectedRange, GetPrimaryColor());
						if (refresh)
						{
							Graph.Refresh();
						}
					}
					else if (selectedRange != null)
					{
						RemoveSelectedRange();
					}
				}
				// Only a single DateTime row clears this flag, so range selections and non-date
				// rows also hide the line.
				if (clearCursor)
				{
					Graph.PeAnnotation.Line.XAxis[annotationIndex] = -1.0;
					scaleFactor = 0.0;
					if (refresh)
					{
						Graph.Refresh();
					}
				}
				return;
			}
		}
		catch (Exception ex)
		{
			// Errors are not rethrown: the debugger breaks here when one is attached, and the text
			// is written to the console.
			if (Debugger.IsAttached)
			{
				Debugger.Break();
			}
			Console.Write(ex.ToString());
		}
	}

	/// <summary>
	/// The key is split into a file name and a function name, which are then looked up in
	/// functionLibrary.
	/// </summary>
	internal FunctionGraph GetFunctionForKey(string key)
	{
		SplitSelectionName(key, out var fileName, out var functionName);
		return functionLibrary.FindGraph(fileName, functionName);
	}

	/// <summary>
	/// A null function leaves the library settings and the inputs untouched.
	/// </summary>
	internal void ApplyFunctionUnits(FunctionDisplayInfo displayInfo, FunctionType function)
	{
		if (function != null)
		{
			functionLibrary.Settings.TypeName = function.Type;
			functionLibrary.Settings.Units = function.DataUnits;
			objFn.FillInputs(displayInfo, false);
		}
	}

	internal bool IsTopLevelMainForm()
	{
		if (base.TopLevelControl == AppContext.MainForm && base.TopLevelControl != null)
		{
			return true;
		}
		return false;
	}

	/// <summary>
	/// Mode is 1 when Reset is checked, 2 when only Apply is checked, and otherwise 0. Each checked
	/// command adds its fixed fraction in ascending order; for example, Save and Copy checked give
	/// [0.05, 0.2].
	/// </summary>
	internal List<float> GetSelectedPercentiles(out int mode, out bool ignoreZero)
	{
		ignoreZero = CommandFavoriteHelp.Checked;
		if (CommandFavoriteReset.Checked)
		{
			mode = 1;
		}
		else if (CommandFavoriteApply.Checked)
		{
			mode = 2;
		}
		else
		{
			mode = 0;
		}
		List<float> list = new List<float>();
		if (CommandFavoriteSave.Checked)
		{
			list.Add(0.05f);
		}
		if (CommandFavoriteDelete.Checked)
		{
			list.Add(0.1f);
		}
		if (CommandFavoriteRename.Checked)
		{
			list.Add(0.15f);
		}
		if (CommandFavoriteCopy.Checked)
		{
			list.Add(0.2f);
		}
		if (CommandFavoriteMove.Checked)
		{
			list.Add(0.3f);
		}
		return list;
	}

	/// <summary>
	/// True only when the combo shows the grouped-by entry at index 1 and the grid has a single
	/// selected row.
	/// </summary>
	internal bool HasEventSelection()
	{
		if (eventGroupComboBox.SelectedIndex == 1)
		{
			return dgvEvents.HasSingleSelectedRow();
		}
		return false;
	}

	/// <summary>
	/// Requires at least one selected row whose first cell has a value; with no selection, indexing
	/// SelectedRows throws.
	/// </summary>
	public string SelectedEventName()
	{
		return dgvEvents.SelectedRows[0].Cells[0].Value.ToString();
	}
}
