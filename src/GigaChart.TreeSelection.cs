/*
 * Lays out the chart's header command bars and drives the file tree: its context menu, clicks,
 * lazy loading of time-series file contents, and handing the selection on to other panels and the
 * map. The tree has four levels. Level 0 nodes are tagged with a FileType, level 2 nodes carry
 * function text and level 3 leaves are tagged with a TimeSeriesType. A click flows from
 * fileTree_NodeMouseClick through LoadChildNodesOnExpand, then a level-specific update of
 * chartSettings.Selection, then RefreshAfterSelection, and finally LoadSelectedShape. Scatter
 * combo changes made by code are bracketed by IsSelectionSuppressed, and reloads skip view
 * refreshes while isHandlingSelection is set. CopyFunctionWithLocations and its helpers copy a
 * function's series, clipped to the displayed date range.
 */
using Gigasoft.ProEssentials;
using Nevron.UI;
using Nevron.UI.WinForm.Controls;
using PCSWMM;
using PCSWMM.Properties;
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Enums = PCSWMM.Enums;

public partial class GigaChart : UserControl, ITabHost, IListHost, IFavoriteStore
{
	/// <summary>
	/// Spreads the commands over three bars with images and text, then fits searchControl to the
	/// right of the tools bar. For example, with Width 800 and the tools bar ending at 500, the
	/// search box starts at 506 and gets 800-6-506 = 288 pixels of width.
	/// </summary>
	private void ApplyLargeCommandLayout()
	{
		// Layout is suspended while the bars are rebuilt and resumed before any bounds are read,
		// so the measurements below see the new arrangement.
		headerPanel.SuspendLayout();
		ControlExtensions.ApplyLargeImageSize(mainCommandBar);
		mainCommandBar.Commands.Clear();
		zoomCommandBar.Commands.Clear();
		toolsCommandBar.Commands.Clear();
		// In this layout a group break is placed before zoom reset; the small layout clears it
		// again.
		CommandZoomReset.Properties.BeginGroup = true;
		ListBoxExtensions.AddCommands(mainCommandBar.Commands, new NCommand[] { CommandOpen, CommandSave, CommandClose, CommandCopy, CommandPaste, CommandPrint, CommandExport, CommandRefresh, CommandZoomReset });
		zoomCommandBar.Commands.AddRange(new NCommand[2] { CommandZoomIn, CommandZoomOut });
		ListBoxExtensions.AddCommands(toolsCommandBar.Commands, new NCommand[] { CommandNew, CommandPan, CommandSelect, PropertiesCommand });
		zoomCommandBar.Visible = true;
		toolsCommandBar.Visible = true;
		lineControl.Visible = true;
		titleLabel.Visible = true;
		for (int i = 0; i < mainCommandBar.Commands.Count; i++)
		{
			mainCommandBar.Commands[i].Properties.Style = CommandStyle.ImageAndText;
		}
		for (int j = 0; j < toolsCommandBar.Commands.Count; j++)
		{
			toolsCommandBar.Commands[j].Properties.Style = CommandStyle.ImageAndText;
		}
		CommandZoomOut.Properties.Style = CommandStyle.ImageAndText;
		CommandZoomIn.Properties.Style = CommandStyle.ImageAndText;
		mainCommandBar.ImageTextRelation = ImageTextRelation.TextRight;
		CommandClose.Properties.ImageInfo.Image = Resources._32_openProject;
		CommandCopy.Properties.ImageInfo.Image = Resources._32_save;
		CommandPaste.Properties.ImageInfo.Image = Resources._32_addShape;
		CommandSelect.Properties.ImageInfo.Image = Resources._32_LayerProperties;
		PropertiesCommand.Properties.ImageInfo.Image = Resources._32_scenario;
		CommandPrint.Properties.ImageInfo.Image = Resources._32_copy;
		CommandExport.Properties.ImageInfo.Image = Resources._32_paste;
		CommandRefresh.Properties.ImageInfo.Image = Resources._32_deleteShape;
		CommandSave.Properties.ImageInfo.Image = Resources._32_print;
		CommandOpen.Properties.ImageInfo.Image = Resources.menu32;
		CommandZoomIn.Properties.ImageInfo.Image = Resources._16_Zoom_previous;
		CommandZoomOut.Properties.ImageInfo.Image = Resources._16_Zoom_next;
		CommandZoomReset.Properties.ImageInfo.Image = Resources._32_fullExtent;
		CommandPan.Properties.ImageInfo.Image = Resources._32_Tools;
		CommandNew.Properties.ImageInfo.Image = Resources._32_Find;
		headerPanel.ResumeLayout();
		// Keeps a 6-pixel gap after the tools bar and moves the search box only when its X
		// actually differs.
		int searchLeft = toolsCommandBar.Bounds.Right + 6;
		if (searchLeft != searchControl.Location.X)
		{
			searchControl.Location = new Point(searchLeft, searchControl.Location.Y);
		}
		// If the box overflows the right edge (less the 6-pixel margin), the zoom commands fall
		// back to image-only. The style check makes this happen at most once per call.
		if (searchControl.Bounds.Right > Width - 6 && CommandZoomOut.Properties.Style == CommandStyle.ImageAndText)
		{
			CommandZoomOut.Properties.Style = CommandStyle.Image;
			CommandZoomIn.Properties.Style = CommandStyle.Image;
			searchLeft = toolsCommandBar.Bounds.Right + 6;
			searchControl.Location = new Point(searchLeft, searchControl.Location.Y);
		}
		// searchLeft is reused here to hold the width left over between the search box and the
		// right margin.
		searchLeft = Width - 6 - searchLeft;
		// The width is changed only when the free space exceeds EventGridRightMargin; otherwise
		// the current width is kept.
		if (searchLeft > EventGridRightMargin)
		{
			if (searchControl.Width != searchLeft)
			{
				searchControl.Width = searchLeft;
			}
		}
	}

	/// <summary>
	/// Puts all fifteen commands on the main bar as 16x16 image-only buttons and hides the zoom
	/// bar, tools bar, line and title. Unlike the large layout, the search box is not repositioned.
	/// </summary>
	private void ApplySmallCommandLayout()
	{
		headerPanel.SuspendLayout();
		mainCommandBar.ImageSize = new Size(16, 16);
		mainCommandBar.Commands.Clear();
		zoomCommandBar.Commands.Clear();
		toolsCommandBar.Commands.Clear();
		CommandZoomReset.Properties.BeginGroup = false;
		ListBoxExtensions.AddCommands(mainCommandBar.Commands, new NCommand[] { CommandOpen, CommandSave, CommandClose, CommandCopy, CommandPaste, CommandPrint, CommandExport, CommandRefresh, CommandZoomIn, CommandZoomOut, CommandZoomReset, CommandNew, CommandPan, CommandSelect,
			PropertiesCommand });
		zoomCommandBar.Visible = false;
		toolsCommandBar.Visible = false;
		lineControl.Visible = false;
		titleLabel.Visible = false;
		for (int i = 0; i < mainCommandBar.Commands.Count; i++)
		{
			mainCommandBar.Commands[i].Properties.Style = CommandStyle.Image;
		}
		CommandZoomOut.Properties.Style = CommandStyle.Image;
		CommandZoomIn.Properties.Style = CommandStyle.Image;
		mainCommandBar.ImageTextRelation = ImageTextRelation.TextBellow;
		CommandClose.Properties.ImageInfo.Image = Resources._16_openProject;
		CommandCopy.Properties.ImageInfo.Image = Resources._16_save;
		CommandPaste.Properties.ImageInfo.Image = Resources._16_addShape;
		CommandSelect.Properties.ImageInfo.Image = Resources._16_LayerProperties;
		PropertiesCommand.Properties.ImageInfo.Image = Resources._16_scenario;
		CommandZoomIn.Properties.ImageInfo.Image = Resources._16_Zoom_previous;
		CommandZoomOut.Properties.ImageInfo.Image = Resources._16_Zoom_next;
		CommandZoomReset.Properties.ImageInfo.Image = Resources._16_fullExtent;
		CommandPan.Properties.ImageInfo.Image = Resources._16_Tools;
		CommandPrint.Properties.ImageInfo.Image = Resources._16_copy;
		CommandExport.Properties.ImageInfo.Image = Resources._16_paste;
		CommandRefresh.Properties.ImageInfo.Image = Resources._16_deleteShape;
		CommandSave.Properties.ImageInfo.Image = Resources._16_print;
		CommandOpen.Properties.ImageInfo.Image = Resources.menu16;
		CommandNew.Properties.ImageInfo.Image = Resources._16_Find;
		headerPanel.ResumeLayout();
	}

	/// <summary>
	/// On a right click, the node under the pointer becomes selected so the menu applies to it. If
	/// the pointer is over no node, the menu is built for the previous selection.
	/// </summary>
	private void fileTree_MouseUp(object sender, MouseEventArgs e)
	{
		try
		{
			if (e.Button == MouseButtons.Right)
			{
				TreeViewHitTestInfo treeViewHitTestInfo = fileTree.HitTest(new Point(e.X, e.Y));
				if (treeViewHitTestInfo.Node != null)
				{
					fileTree.SelectedNode = treeViewHitTestInfo.Node;
				}
				BuildTreeContextMenu();
				treeContextMenu.Show(MousePosition);
			}
		}
		catch (Exception ex)
		{
			AppHelpers.ShowErrorDialog(ex, null);
		}
	}

	/// <summary>
	/// flag2 is set when a level 0 file node is selected, and it adds the file-level commands. flag
	/// is set when the resolved file is a TSL file of PIServer type. The file is resolved by level:
	/// level 0 from the tag, level 3 from the series' Fn.TSFile, and other levels from a
	/// FunctionType tag. Filter, Sort and Unlock are always added; Group is added only for levels 2
	/// and 3.
	/// </summary>
	private void BuildTreeContextMenu()
	{
		bool flag = false;
		bool flag2 = false;
		treeContextMenu.Commands.Clear();
		if (fileTree.SelectedNode != null)
		{
			FileType fileType = null;
			TreeNode selectedNode = fileTree.SelectedNode;
			if (selectedNode.Level == 0)
			{
				if (selectedNode.Tag is FileType fileType2)
				{
					fileType = fileType2;
					flag2 = true;
				}
			}
			else if (selectedNode.Level == 3)
			{
				if (selectedNode.Tag is TimeSeriesType timeSeriesType && timeSeriesType.Fn != null)
				{
					fileType = timeSeriesType.Fn.TSFile;
				}
			}
			else if (selectedNode.Tag is FunctionType functionType)
			{
				fileType = functionType.TSFile;
			}
			if (fileType != null && fileType.Format == FileFormat.FileTSL && fileType.TSL.Type == Enums.TSLType.PIServer)
			{
				flag = true;
			}
		}
		if (flag2)
		{
			treeContextMenu.Commands.Add(CommandAddFunction);
			treeContextMenu.Commands.Add(CommandRemoveFunction);
			treeContextMenu.Commands.Add(CommandMoveUp);
			// The group break before Filter appears only when file-level commands sit above it.
			CommandFilter.Properties.BeginGroup = true;
		}
		else
		{
			CommandFilter.Properties.BeginGroup = false;
		}
		treeContextMenu.Commands.Add(CommandFilter);
		treeContextMenu.Commands.Add(CommandSort);
		if (flag)
		{
			treeContextMenu.Commands.Add(CommandPlay);
		}
		if (fileTree.SelectedNode != null && fileTree.SelectedNode.Level > 1)
		{
			treeContextMenu.Commands.Add(CommandGroup);
		}
		if (flag2)
		{
			treeContextMenu.Commands.Add(CommandUngroup);
			treeContextMenu.Commands.Add(CommandLock);
		}
		treeContextMenu.Commands.Add(CommandUnlock);
		if (flag2)
		{
			treeContextMenu.Commands.Add(CommandExportData);
			treeContextMenu.Commands.Add(CommandImport);
		}
		UpdateCommandStates();
	}

	/// <summary>
	/// Acts only on a level 0 node, whose tag is cast straight to FileType, and passes its file
	/// path to Documentation.AddPoiFromFile.
	/// </summary>
	private void CommandExportData_Click(object sender, CommandEventArgs e)
	{
		try
		{
			if (fileTree.SelectedNode != null && fileTree.SelectedNode.Level == 0)
			{
				FileType fileType = (FileType)fileTree.SelectedNode.Tag;
				mainForm.Documentation.AddPoiFromFile(fileType.FilePath);
			}
		}
		catch (Exception ex)
		{
			AppHelpers.ShowErrorDialog(ex, null);
		}
	}

	/// <summary>
	/// Same level 0 guard and cast; the selected file's path is opened in Explorer.
	/// </summary>
	private void CommandImport_Click(object sender, CommandEventArgs e)
	{
		try
		{
			if (fileTree.SelectedNode != null && fileTree.SelectedNode.Level == 0)
			{
				FileType fileType = (FileType)fileTree.SelectedNode.Tag;
				AppHelpers.OpenInExplorer(fileType.FilePath);
			}
		}
		catch (Exception ex)
		{
			AppHelpers.ShowErrorDialog(ex, null);
		}
	}

	/// <summary>
	/// Right clicks return at once because fileTree_MouseUp handles them; the finally block still
	/// runs.
	/// </summary>
	private void fileTree_NodeMouseClick(object sender, TreeNodeMouseClickEventArgs e)
	{
		try
		{
			if (e.Button == MouseButtons.Right)
			{
				return;
			}
			TreeNode node = e.Node;
			// outsideToggle is false only when zoomLevel lies strictly between X-15 and X-3 of the
			// node's bounds. For example, with X = 40 the window is 25..37, so zoomLevel 30 gives
			// false.
			bool outsideToggle = node.Bounds.X - 15 >= zoomLevel || zoomLevel >= node.Bounds.X - 3;
			// The lazy load runs first, so an unloaded level 0 time-series file has children
			// before the expand/collapse logic below.
			LoadChildNodesOnExpand(node);
			// The scatter index is captured before the selection changes, so the scatter plot is
			// redrawn only if it moves.
			int previousScatterIndex = cmbScatter.GetSelectedIndex();
			// A click inside the window toggles a leaf's checked image, and a click outside just
			// selects it. The early return skips the selection updates, but the finally block
			// still loads the shape.
			if (node.Level == 3)
			{
				if (!outsideToggle)
				{
					ToggleNodeSelection(node);
				}
				else
				{
					SelectNode(node);
				}
				return;
			}
			if (node.Level == 2)
			{
				// A level 2 node's text is split into a function name and units for the selection;
				// its leaves are loaded only on first click.
				SplitSelectionName(node.Text, out var functionName, out var functionUnits);
				chartSettings.Selection.FunctionName = functionName;
				chartSettings.Selection.FunctionUnits = functionUnits;
				if (node.Nodes.Count == 0)
				{
					LoadFunctionNodes(node, outsideToggle);
				}
			}
			else
			{
				// Any other level clears the function part of the selection.
				chartSettings.Selection.FunctionName = "";
				chartSettings.Selection.FunctionUnits = null;
			}
			chartSettings.Selection.FilePrefix = "";
			// Expand and collapse happen only for clicks inside the window. Collapse(true) leaves
			// the descendants' own expanded state untouched.
			if (node.Nodes.Count > 0)
			{
				if (!outsideToggle)
				{
					if (node.IsExpanded)
					{
						node.Collapse(true);
					}
					else
					{
						node.Expand();
					}
				}
			}
			else if (node.Level > 0)
			{
				// A childless node below level 0 is marked with the empty image.
				node.ImageKey = EmptyImageName;
				node.SelectedImageKey = EmptyImageName;
			}
			if (fileTree.SelectedNode != e.Node)
			{
				fileTree.SelectedNode = e.Node;
			}
			RefreshAfterSelection();
			// On the scatter tab a redraw happens only if the scatter index changed; the IDF tab
			// is left alone, and every other tab is updated.
			if (IsScatterTabSelected())
			{
				if (previousScatterIndex != cmbScatter.GetSelectedIndex())
				{
					RefreshScatterPlot(true);
				}
			}
			else if (!IsIdfTabSelected())
			{
				UpdateActiveTab(true, false);
			}
		}
		catch (Exception ex)
		{
			AppHelpers.ShowErrorDialog(ex, null);
		}
		finally
		{
			// Runs on every path, including early returns and errors, so the map shape and command
			// states always follow the tree.
			LoadSelectedShape(true);
			UpdateCommandStates();
		}
	}

	/// <summary>
	/// The image key serves as the check state. A node showing SelectedKey becomes unselected, and
	/// any other key, including an unset one, becomes selected. The selection is then applied,
	/// series fields are cleared, scenario series are selected when the project has more than one
	/// scenario, the view is refreshed, and the IDF tab receives the series.
	/// </summary>
	private void ToggleNodeSelection(TreeNode node)
	{
		if (node.ImageKey == SelectedKey)
		{
			node.ImageKey = UnselectedKey;
			node.SelectedImageKey = UnselectedKey;
		}
		else
		{
			node.SelectedImageKey = SelectedKey;
			node.ImageKey = SelectedKey;
		}
		ApplyTreeSelection(node);
		chartSettings.Selection.SeriesName = string.Empty;
		chartSettings.Selection.SeriesFile = string.Empty;
		if (mainForm.Project != null && mainForm.Project.Scenarios.Count > 1)
		{
			SelectTreeNodeSeries(node);
		}
		fileTree.SelectedNode = node;
		RefreshView(true);
		if (node.Tag is TimeSeriesType tag)
		{
			idfTab.SetSeries(tag);
			if (IsIdfTabSelected())
			{
				idfTab.Redraw();
			}
		}
	}

	private void LoadSelectedShape(bool showAttributes)
	{
		try
		{
			TreeNode selectedNode = fileTree.SelectedNode;
			FileType fileType = GetSelectedFile();
			// Only leaves of a resolvable file map to a shape.
			if (fileType != null && selectedNode.Level == 3)
			{
				TatukGIS.NDK.TGIS_Shape tGIS_Shape;
				if (fileType.IsReadOnlyFile(mainForm.Project))
				{
					// For a read-only file, the model input file is searched in the network by
					// node text; any other read-only file goes through FindShapeByNode. Editable
					// files look the shape up themselves.
					tGIS_Shape = ((!AppHelpers.EqualsIgnoreCaseTrimmed(fileType.FilePath, mainForm.Project.ModelInputPath)) ? FindShapeByNode(selectedNode) : mainForm.GetNetwork().FindShape(selectedNode.Text));
				}
				else
				{
					tGIS_Shape = fileType.FindShapeByName(selectedNode.Text);
				}
				ShowShape(tGIS_Shape);
				if (showAttributes)
				{
					mainForm.attrCtrl.ShowShape(tGIS_Shape);
				}
			}
		}
		catch (Exception ex)
		{
			AppHelpers.ShowErrorDialog(ex, null);
		}
	}

	/// <summary>
	/// The level 1 ancestor's text picks the lookup: PrintMenuTitle uses FindLinkShape,
	/// SaveMenuLabel uses FindNodeShape and OpenMenuLabel uses FindSubcatchment. Any other text
	/// returns null. Parent.Parent must exist, which holds for the level 3 nodes this is called
	/// with.
	/// </summary>
	private TatukGIS.NDK.TGIS_Shape FindShapeByNode(TreeNode node)
	{
		TatukGIS.NDK.TGIS_Shape result = null;
		string category = node.Parent.Parent.Text;
		if (category == AppConstants.PrintMenuTitle)
		{
			result = mainForm.FindLinkShape(node.Text);
		}
		else if (category == AppConstants.SaveMenuLabel)
		{
			result = mainForm.FindNodeShape(node.Text);
		}
		else if (category == AppConstants.OpenMenuLabel)
		{
			result = mainForm.FindSubcatchment(node.Text);
		}
		return result;
	}

	/// <summary>
	/// A null shape is ignored. Otherwise the shape is selected, and the current layer is switched
	/// (with a stable-view refresh) only when its name differs from the shape's layer.
	/// </summary>
	private void ShowShape(TatukGIS.NDK.TGIS_Shape shape)
	{
		if (shape != null)
		{
			mainForm.ResetViewer();
			ShapeExtensions.Select(shape);
			if (mainForm.IsNavigatorChecked())
			{
				mainForm.RefreshMapState();
			}
			if (mainForm.GetCurrentLayer() == null || mainForm.GetCurrentLayer().Name != ((TatukGIS.NDK.TGIS_Layer)shape.Layer).Name)
			{
				mainForm.SetCurrentLayer((TatukGIS.NDK.TGIS_Layer)shape.Layer);
				mainForm.RefreshStableView();
			}
			mainForm.RefreshCurrentView();
		}
	}

	/// <summary>
	/// Pushes the tree selection to each dependent panel in turn. errFn is told true only when the
	/// selected node is a checked level 3 leaf. The scatter combo is synced only when nothing is
	/// selected in it.
	/// </summary>
	private void RefreshAfterSelection()
	{
		objFn.SelectCurrentFunction();
		TreeNode selectedNode = fileTree.SelectedNode;
		errFn.SyncSelectionFromTree(selectedNode != null && selectedNode.Level == 3 && selectedNode.ImageKey == SelectedKey);
		storageFn.SyncSelectionFromTree();
		patternCreator.SyncSelectionWithTree();
		editControl.SyncSelectionFromTree();
		EventsManager.UpdateSelection();
		treatmentPanel.SyncSeriesFromGraph();
		if (cmbScatter.GetSelectedIndex() < 0)
		{
			SyncScatterSelection();
		}
		data.SelectFromTree();
	}

	private void SyncScatterSelection()
	{
		TreeNode selectedNode = mainForm.Graph.fileTree.SelectedNode;
		if (selectedNode == null || selectedNode.Level != 3)
		{
			return;
		}
		// Builds "prefix label". For example, an empty prefix, name "Flow" and units "CMS" give "
		// Flow (CMS)".
		string itemText = $"{mainForm.Graph.chartSettings.Selection.FilePrefix} {FormatLabel(mainForm.Graph.chartSettings.Selection.FunctionName, mainForm.Graph.chartSettings.Selection.FunctionUnits)}";
		SelectScatterItem(itemText);
	}

	/// <summary>
	/// Scans the combo for an item whose text matches, ignoring case, through
	/// EqualsIgnoreCaseTrimmed. Every programmatic index change is bracketed by
	/// IsSelectionSuppressed. Errors go to the console, and the finally block always tries the
	/// observed-series fallback.
	/// </summary>
	private void SelectScatterItem(string itemText)
	{
		try
		{
			if (mainForm == null || mainForm.Graph == null)
			{
				return;
			}
			int num = cmbScatter.GetSelectedIndex();
			int index;
			for (index = 0; index < cmbScatter.Items.GetCount(); index++)
			{
				if (AppHelpers.EqualsIgnoreCaseTrimmed(cmbScatter.Items.GetAt(index).GetText(), itemText))
				{
					IsSelectionSuppressed = true;
					cmbScatter.SetSelectedIndex(index);
					IsSelectionSuppressed = false;
					break;
				}
			}
			// index only reaches the count when no item matched, so the selection is cleared.
			if (index >= cmbScatter.Items.GetCount())
			{
				IsSelectionSuppressed = true;
				cmbScatter.SetSelectedIndex(-1);
				IsSelectionSuppressed = false;
			}
			// The combo repaints only when on the scatter tab and the index differs from the one
			// held on entry.
			if (IsScatterTabSelected() && num != cmbScatter.GetSelectedIndex())
			{
				cmbScatter.Refresh();
			}
		}
		catch (Exception ex)
		{
			Console.Write(ex.ToString());
		}
		finally
		{
			SelectDefaultObservedSeries();
		}
	}

	/// <summary>
	/// Runs only when items exist and none is selected. The first item tagged with a series whose
	/// ID ends in "(obs)" wins; otherwise item 0 is chosen. num is always negative past the guard,
	/// so any selection made on the scatter tab triggers a repaint. Exceptions are swallowed.
	/// </summary>
	private void SelectDefaultObservedSeries()
	{
		try
		{
			if (cmbScatter.Items.GetCount() == 0 || cmbScatter.GetSelectedIndex() >= 0)
			{
				return;
			}
			int num = cmbScatter.GetSelectedIndex();
			for (int num2 = 0; num2 < cmbScatter.Items.GetCount(); num2++)
			{
				if (cmbScatter.Items.GetAt(num2).Tag is TimeSeriesType timeSeriesType && timeSeriesType.ID.EndsWith("(obs)"))
				{
					IsSelectionSuppressed = true;
					cmbScatter.SetSelectedIndex(num2);
					IsSelectionSuppressed = false;
					break;
				}
			}
			if (cmbScatter.GetSelectedIndex() < 0)
			{
				IsSelectionSuppressed = true;
				cmbScatter.SetSelectedIndex(0);
				IsSelectionSuppressed = false;
			}
			if (IsScatterTabSelected() && num != cmbScatter.GetSelectedIndex())
			{
				cmbScatter.Refresh();
			}
		}
		catch
		{
		}
	}

	/// <summary>
	/// Null or empty units return the name unchanged; otherwise the units are trimmed and appended.
	/// For example, "Flow" and " CMS " give "Flow (CMS)".
	/// </summary>
	internal static string FormatLabel(string name, string units)
	{
		string label = name;
		if (!string.IsNullOrEmpty(units))
		{
			label = label + " (" + units.Trim() + ")";
		}
		return label;
	}

	/// <summary>
	/// Loads only a childless level 0 time-series file that is found in the context's Files, and
	/// only while GetBoolFlag is false. A localized placeholder child is shown, expanded, while
	/// LoadContents runs with the tree disabled and busy.
	/// </summary>
	private void LoadChildNodesOnExpand(TreeNode node)
	{
		if (node == null || node.Level > 0 || node.Nodes.Count > 0)
		{
			return;
		}
		if (mainForm.GetBoolFlag())
		{
			return;
		}
		FileType fileType = (FileType)node.Tag;
		if (fileType.Format != FileFormat.FileTimeseries)
		{
			return;
		}
		if (!mainForm.GetContext().TryGetFileIndex(fileType, out var index))
		{
			return;
		}
		bool loaded = false;
		try
		{
			fileTree.Enabled = false;
			fileTree.SetBusy(true);
			TreeNode treeNode = new TreeNode(Localizer2.GetLocalizedString("4525"));
			node.Nodes.Add(treeNode);
			node.Expand();
			if (fileType.LoadContents(false))
			{
				loaded = true;
			}
		}
		finally
		{
			// The placeholder is always removed. On success the loaded file is written back at its
			// index and its node is rebuilt. The tree is re-enabled even if loading throws.
			node.Nodes.Clear();
			if (loaded && fileType != null)
			{
				mainForm.GetContext().Files[index] = fileType;
				AddFileNode(fileTree, fileType, true);
				if (!isHandlingSelection)
				{
					RefreshView(true);
				}
			}
			fileTree.SetBusy(false);
			fileTree.Enabled = true;
		}
	}

	/// <summary>
	/// Off the UI thread, the check is marshalled through Invoke and its bool result is returned.
	/// On the UI thread, IsPcswmmThread must also hold, or the result is false.
	/// </summary>
	internal bool IsFileReady(FileType fileType)
	{
		if (InvokeRequired)
		{
			FileMatcher method = EnsureFileLoaded;
			return (bool)Invoke(method, fileType);
		}
		if (!mainForm.IsPcswmmThread())
		{
			return false;
		}
		return EnsureFileLoaded(fileType);
	}

	/// <summary>
	/// Returns false for null, Events-format or SupportScenario files, and true for other formats
	/// or time-series files whose functions are already loaded. An unloaded time-series file is
	/// loaded the same way as LoadChildNodesOnExpand, but UpdateChart is used instead of
	/// RefreshView. The result is true even if LoadContents fails.
	/// </summary>
	private bool EnsureFileLoaded(FileType fileType)
	{
		if (fileType == null)
		{
			return false;
		}
		if (fileType.Format == FileFormat.Events || fileType.SupportScenario)
		{
			return false;
		}
		if (fileType.Format == FileFormat.FileTimeseries && fileType.Fns.Count == 0)
		{
			TreeNode treeNode = FindOrAddTreeNode(fileTree, fileType, false);
			if (treeNode == null)
			{
				return false;
			}
			// Children already on the node mean the contents are loaded, so nothing is reloaded.
			if (treeNode.Nodes.Count > 0)
			{
				return true;
			}
			bool loaded = false;
			try
			{
				fileTree.Enabled = false;
				fileTree.SetBusy(true);
				TreeNode treeNode2 = new TreeNode(Localizer2.GetLocalizedString("4525"));
				treeNode.Nodes.Add(treeNode2);
				treeNode.Expand();
				if (fileType.LoadContents(false))
				{
					loaded = true;
				}
			}
			finally
			{
				treeNode.Nodes.Clear();
				if (loaded)
				{
					AddFileNode(fileTree, fileType, true);
					if (!isHandlingSelection)
					{
						UpdateChart();
					}
				}
				fileTree.SetBusy(false);
				fileTree.Enabled = true;
			}
		}
		return true;
	}

	/// <summary>
	/// Does nothing for null or an already-selected node; the view refresh can be skipped by
	/// passing false.
	/// </summary>
	internal void SelectNode(TreeNode node, bool refresh = true)
	{
		if (node != null && node != fileTree.SelectedNode)
		{
			fileTree.SelectedNode = node;
			ApplyTreeSelection(node);
			if (refresh)
			{
				RefreshView(true);
			}
		}
	}

	/// <summary>
	/// Returns null when the project has no files or nothing is selected. Otherwise the file comes
	/// from whichever of the three tag types the node carries.
	/// </summary>
	internal FileType GetSelectedFile()
	{
		FileType result = null;
		if (GetProjectModel() == null || GetProjectModel().Files == null || GetProjectModel().Files.Count == 0)
		{
			return null;
		}
		if (fileTree.SelectedNode == null)
		{
			return null;
		}
		TreeNode selectedNode = fileTree.SelectedNode;
		if (selectedNode.Tag is FileType fileType)
		{
			result = fileType;
		}
		else if (selectedNode.Tag is FunctionType functionType)
		{
			result = functionType.TSFile;
		}
		else if (selectedNode.Tag is TimeSeriesType timeSeriesType)
		{
			result = timeSeriesType.Fn.TSFile;
		}
		return result;
	}

	/// <summary>
	/// Sets the Group command's text by level: string "5186" for level 3, "5187" for level 2 and
	/// "35" otherwise. The result is true only for levels 2 and 3.
	/// </summary>
	private bool UpdateScenarioCommandText()
	{
		TreeNode selectedNode = fileTree.SelectedNode;
		if (selectedNode == null)
		{
			return false;
		}
		if (selectedNode.Level == 3)
		{
			CommandGroup.Properties.Text = Localizer2.GetLocalizedString("5186");
			return true;
		}
		if (selectedNode.Level == 2)
		{
			CommandGroup.Properties.Text = Localizer2.GetLocalizedString("5187");
			return true;
		}
		CommandGroup.Properties.Text = Localizer2.GetLocalizedString("35");
		return false;
	}

	/// <summary>
	/// Only level 0 files can move. With three files, index 0 cannot move up and index 2 cannot
	/// move down.
	/// </summary>
	private bool CanMoveSelectedFile(bool moveUp)
	{
		TreeNode selectedNode = fileTree.SelectedNode;
		if (selectedNode != null && selectedNode.Level == 0)
		{
			FileType fileType = (FileType)selectedNode.Tag;
			if (mainForm.GetContext().TryGetFileIndex(fileType, out var index))
			{
				if (moveUp)
				{
					return index > 0;
				}
				return index < GetProjectModel().Files.Count - 1;
			}
		}
		return false;
	}

	public void GetSelectedFunction(out FunctionType function, int functionIndex, bool cropToRange, bool useManualRange, bool useTimeRange)
	{
		// Only the time-series view supplies its chart; scatter, duration and IDF tabs pass null,
		// which gives the default range ending now.
		Pesgo chart = ((!IsScatterTabSelected() && !IsDurationTabSelected() && !IsIdfTabSelected()) ? Graph : null);
		CopyFunctionWithLocations(chart, out function, functionIndex, functionTypes, timeRange, true, cropToRange, useManualRange, useTimeRange, out var _);
	}

	/// <summary>
	/// Always yields a new FunctionType. An index out of range gives empty Type and DataUnits with
	/// no locations. Each location is copied by ID and clipped, then linked back to the new
	/// function. complete starts true and may be cleared through ref by the copy. On error a dialog
	/// is shown and the partly filled function is kept.
	/// </summary>
	public static void CopyFunctionWithLocations(Pesgo chart, out FunctionType function, int functionIndex, System.Collections.Generic.List<FunctionType> functions, TimeRange range, bool sortLocations, bool cropToRange, bool useManualRange, bool useTimeRange, out bool complete)
	{
		complete = true;
		function = new FunctionType();
		if (functions.Count == 0 || functionIndex < 0 || functionIndex >= functions.Count)
		{
			function.Type = "";
			function.DataUnits = "";
			return;
		}
		try
		{
			function.Type = functions[functionIndex].Type;
			function.Category = functions[functionIndex].Category;
			function.DataUnits = functions[functionIndex].DataUnits;
			DateTime result;
			DateTime result2;
			if (chart == null)
			{
				// Without a chart, the range runs from the default DateTime to the current time.
				result = default(DateTime);
				result2 = DateTime.Now;
			}
			else
			{
				GetDisplayDateRange(chart, range, useTimeRange, useManualRange, out result, out result2);
			}
			for (int i = 0; i < functions[functionIndex].Locations.Count; i++)
			{
				TimeSeriesType timeSeriesType = functions[functionIndex].Locations[i];
				TimeSeriesType copy = new TimeSeriesType
				{
					ID = timeSeriesType.ID
				};
				CopySeriesWithSuffix(timeSeriesType, copy, result, result2, cropToRange, ref complete);
				copy.Fn = function;
				function.Locations.Add(copy);
			}
			if (sortLocations)
			{
				SortLocationsById(function);
			}
		}
		catch (Exception ex)
		{
			AppHelpers.ShowErrorDialog(ex, null);
		}
	}

	/// <summary>
	/// A valid TimeRange wins when useTimeRange is set; its ends are swapped if reversed, so start
	/// is never later than end. Otherwise the manual axis limits are used when requested or when
	/// zoom mode is off, and the zoom limits are used when zoomed. Axis values are OLE Automation
	/// dates.
	/// </summary>
	internal static void GetDisplayDateRange(Pesgo chart, TimeRange range, bool useTimeRange, bool useManualRange, out DateTime start, out DateTime end)
	{
		if (range != null && range.IsValid && useTimeRange)
		{
			if (range.StartTime > range.EndTime)
			{
				start = range.EndTime;
				end = range.StartTime;
			}
			else
			{
				start = range.StartTime;
				end = range.EndTime;
			}
		}
		else if (useManualRange)
		{
			start = DateTime.FromOADate(chart.PeGrid.Configure.ManualMinX);
			end = DateTime.FromOADate(chart.PeGrid.Configure.ManualMaxX);
		}
		else if (!chart.PeGrid.Zoom.Mode)
		{
			start = DateTime.FromOADate(chart.PeGrid.Configure.ManualMinX);
			end = DateTime.FromOADate(chart.PeGrid.Configure.ManualMaxX);
		}
		else
		{
			start = DateTime.FromOADate(chart.PeGrid.Zoom.MinX);
			end = DateTime.FromOADate(chart.PeGrid.Zoom.MaxX);
		}
	}

	/// <summary>
	/// Returns false, copying nothing, when either series is null or the source has no times.
	/// Otherwise the period is extracted and the result is true.
	/// </summary>
	internal static bool CopySeriesWithSuffix(TimeSeriesType source, TimeSeriesType target, DateTime start, DateTime end, bool cropToRange, ref bool complete)
	{
		FormMain mainForm = AppContext.MainForm;
		if (source != null && target != null && source.Time != null)
		{
			FunctionType fn = source.Fn;
			source.ExtractPeriod(target, start, end, cropToRange, ref complete);
			// With auto-refresh on and a project open, a scenario name is appended to the copied
			// ID. Scenario files use GetScenarioSuffix. The project output and report files use
			// the scenario of the input path.
			if (mainForm.Graph.IsAutoRefreshChecked() && mainForm.Project != null)
			{
				if (fn.TSFile.Format == FileFormat.FileScenario)
				{
					target.ID = target.ID + mainForm.Project.GetScenarioSuffix(fn.TSFile.FilePath);
				}
				else
				{
					string scenarioPath = null;
					if (AppHelpers.EqualsIgnoreCaseTrimmed(fn.TSFile.FilePath, mainForm.Project.OutputPath) || AppHelpers.EqualsIgnoreCaseTrimmed(fn.TSFile.FilePath, mainForm.Project.ReportPath))
					{
						scenarioPath = mainForm.Project.InputPath;
					}
					else if (source.Fn.TSFile.Format == FileFormat.Report && source.Fn.TSFile.IsScenario)
					{
						// A scenario report maps to its .inp sibling, so "run.rpt" becomes
						// "run.inp". If no scenario is found for the path, the ID stays unchanged.
						scenarioPath = Path.ChangeExtension(source.Fn.TSFile.FilePath, ".inp");
					}
					if (scenarioPath != null && mainForm.Project.TryGetScenario(scenarioPath, out ProjectScenario scenario))
					{
						target.ID = target.ID + " " + scenario.DisplayName;
					}
				}
			}
			return true;
		}
		return false;
	}
}
