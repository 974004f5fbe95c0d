/*
 * Manages the sensitivity form's saved test locations, its grid of chart panels and its project
 * tree. Saving copies the loaded output file and its .rpt report to "Test_" files in the project
 * analysis folder, then stores or replaces a Verification entry and refills the saved-locations
 * combo. Deleting removes an entry and selects a neighbouring one. The layout commands set
 * enum10_0, whose numeric value is the panel count, and RebuildPanels recreates gclass135_0, wires
 * chart events, positions the panels and assigns their view modes. One panel at a time is active,
 * and tree nodes whose image key is "Selected" drive SelectedNode and the background calculation.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Gigasoft.ProEssentials;
using Nevron.UI.WinForm.Controls;
using PCSWMM;


public partial class FormSensitivity : Form{
	/// <summary>
	/// Scans the list with AppHelpers.EqualsIgnoreCaseTrimmed, the same comparison SaveTestLocation
	/// uses to choose between replacing and adding, so the two agree on which names already exist.
	/// </summary>
	internal bool HasSavedLocation(string name)
	{
		for (int i = 0; i < this.savedEntries.Count; i++)
		{
			bool matches = AppHelpers.EqualsIgnoreCaseTrimmed(name, this.savedEntries[i].Name);
			if (matches)
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Returns without effect on an empty name or when no file is loaded. Otherwise it snapshots
	/// trackBars into a Verification, copies the output and report files, and adds the entry or
	/// replaces the one with the same name.
	/// </summary>
	internal void SaveTestLocation(string name)
	{
		if (string.IsNullOrEmpty(name))
		{
			return;
		}
		if (this.currentFileType == null)
		{
			return;
		}
		string filePath = this.currentFileType.FilePath;
		string text = System.IO.Path.ChangeExtension(filePath, ".rpt");
		this.isTuningCanceled = true;
		Verification verification = new Verification(name, this.trackBars);
		// The folder string is concatenated directly, so it must end with a separator. Example:
		// folder "C:\A\", project "P", name "Run1" gives "C:\A\P - Test_Run1.out", which the later
		// ChangeExtension turns into "C:\A\P - Test_Run1.rpt".
		string testOutputPath = this.MainForm.gclass1_0.AnalysisFolder + this.MainForm.gclass1_0.ProjectName + " - Test_" + name + ".out";
		verification.LoadedFileType = this.currentFileType;
		// Skips the copy when the loaded file already is the test file, because deleting the
		// destination would then delete the source before File.Copy runs.
		if (!AppHelpers.EqualsIgnoreCaseTrimmed(filePath, testOutputPath))
		{
			// File.Copy without overwrite throws when the destination exists, hence the delete
			// first.
			if (File.Exists(testOutputPath))
			{
				File.Delete(testOutputPath);
			}
			File.Copy(filePath, testOutputPath);
		}
		testOutputPath = System.IO.Path.ChangeExtension(testOutputPath, ".rpt");
		// Same step for the report; if no .rpt sits beside the loaded file, File.Copy throws and
		// the entry is not saved.
		if (!AppHelpers.EqualsIgnoreCaseTrimmed(text, testOutputPath))
		{
			if (File.Exists(testOutputPath))
			{
				File.Delete(testOutputPath);
			}
			File.Copy(text, testOutputPath);
		}
		// Ends at the first entry with the same name, or at Count when none matches; the two
		// checks below use this to replace in place or append.
		int index = 0;
		while (index < this.savedEntries.Count && !AppHelpers.EqualsIgnoreCaseTrimmed(name, this.savedEntries[index].Name))
		{
			index++;
		}
		if (index < this.savedEntries.Count)
		{
			this.savedEntries[index] = verification;
		}
		if (index >= this.savedEntries.Count)
		{
			this.savedEntries.Add(verification);
		}
		this.RefreshSavedLocations(name);
	}

	/// <summary>
	/// Refills the combo in savedEntries order and reselects the given name, with isSaving set to
	/// true for the whole clear, refill and selection.
	/// </summary>
	private void RefreshSavedLocations(string name)
	{
		this.isSaving = true;
		this.cmbSavedLocations.Items.Clear();
		for (int i = 0; i < this.savedEntries.Count; i++)
		{
			this.cmbSavedLocations.Items.Add(this.savedEntries[i].Name);
		}
		this.cmbSavedLocations.SelectMatchingItem(name);
		this.cmbSavedLocations.Refresh();
		this.isSaving = false;
	}

	/// <summary>
	/// Asks for confirmation, with the combo text put into the localized message, then removes the
	/// first entry whose name matches that text.
	/// </summary>
	private void DeleteCommand_Click(object sender, CommandEventArgs e)
	{
		try
		{
			if (this.cmbSavedLocations.SelectedIndex >= 0)
			{
				if (FormMessage.ShowTextWithKindAndIcon(string.Format(Localizer2.GetLocalizedString("1303"), this.cmbSavedLocations.Text), MessageButtons.YesNo, MessageBoxIcon.Question) == PCSWMM.Utility.DlgResult.Yes)
				{
					int i = 0;
					while (i < this.savedEntries.Count)
					{
						bool matches = AppHelpers.EqualsIgnoreCaseTrimmed(this.cmbSavedLocations.Text, this.savedEntries[i].Name);
						if (matches)
						{
							this.savedEntries.RemoveAt(i);
							this.isTuningCanceled = true;
							// Picks the entry that moved into the removed slot, or the previous
							// one if the last entry was removed. Example: A, B, C and deleting C
							// gives i = 2 = Count, so i becomes 1 and B is selected. Deleting the
							// only entry leaves name null and the combo empty.
							string name = null;
							if (i < this.savedEntries.Count)
							{
								name = this.savedEntries[i].Name;
							}
							else
							{
								i--;
								if (i >= 0 && i < this.savedEntries.Count)
								{
									name = this.savedEntries[i].Name;
								}
							}
							this.RefreshSavedLocations(name);
							bool hasName = !string.IsNullOrEmpty(name);
							if (hasName)
							{
								// Runs the selection handler by hand for the newly chosen entry;
								// skipped when no entry is left.
								this.cmbSavedLocations_SelectedIndexChanged(null, null);
							}
							// Stops after the first match, since i may have been decremented and
							// the list has changed.
							break;
						}
						i++;
					}
				}
			}
		}
		catch (Exception ex)
		{
			AppHelpers.ShowErrorDialog(ex, null);
		}
	}

	/// <summary>
	/// Activates the given panel and deactivates every other one, resetting its background. A panel
	/// that is not in gclass135_0 leaves all of them inactive.
	/// </summary>
	public void SelectPanel(SensitivityChartPanel panel)
	{
		for (int i = 0; i < this.gclass135_0.Length; i++)
		{
			bool isThisPanel = panel == this.gclass135_0[i];
			if (isThisPanel)
			{
				panel.SetActive(true);
				// Only view modes Value4 and Value5 push the panel's ChartBinder to gradientTab.
				bool isSensitivityMode = panel.GetViewMode() == ScaleUnit.Value4 || panel.GetViewMode() == ScaleUnit.Value5;
				if (isSensitivityMode)
				{
					this.gradientTab.LoadSensitivity(panel.ChartBinder);
				}
			}
			else
			{
				this.gclass135_0[i].SetActive(false);
				this.gclass135_0[i].HostPanel.BackColor = NUIManager.Palette.Control;
			}
		}
	}

	/// <summary>
	/// The three layout commands share one pattern: they show the clicked command's image, kept as
	/// a Bitmap in its Tag, on FilterCommand, set enum10_0 and rebuild the panels without a full
	/// refresh.
	/// </summary>
	private void DetailsCommand_Click(object sender, CommandEventArgs e)
	{
		Bitmap image = (Bitmap)this.DetailsCommand.Properties.Tag;
		this.FilterCommand.Properties.ImageInfo.Image = image;
		this.enum10_0 = FormSensitivity.PanelLayout.Error;
		this.barOptions.Refresh();
		this.RebuildPanels(false);
	}

	private void ConfirmCommand_Click(object sender, CommandEventArgs e)
	{
		Bitmap image = (Bitmap)this.ConfirmCommand.Properties.Tag;
		this.FilterCommand.Properties.ImageInfo.Image = image;
		this.enum10_0 = FormSensitivity.PanelLayout.Simulated;
		this.barOptions.Refresh();
		this.RebuildPanels(false);
	}

	private void NewCommand_Click(object sender, CommandEventArgs e)
	{
		Bitmap image = (Bitmap)this.NewCommand.Properties.Tag;
		this.FilterCommand.Properties.ImageInfo.Image = image;
		this.enum10_0 = FormSensitivity.PanelLayout.Observed;
		this.barOptions.Refresh();
		this.RebuildPanels(false);
	}

	private void RebuildPanels(bool refreshAll)
	{
		// The enum value is used directly as the array length. The switch below indexes up to [1]
		// for Simulated and [3] for Error, so those values must be at least 2 and 4; a shortfall
		// throws and ends up in the error dialog.
		int panelCount = (int)this.enum10_0;
		try
		{
			bool hasPanels = this.gclass135_0 != null && this.gclass135_0.Length != 0;
			if (hasPanels)
			{
				int i = 0;
				while (i < this.gclass135_0.Length)
				{
					// The old host panels leave spltMain.Panel2 before the array is replaced, so
					// the new panels don't stack on top of them.
					this.spltMain.Panel2.Controls.Remove(this.gclass135_0[i].HostPanel);
					i++;
				}
			}
			this.gclass135_0 = new SensitivityChartPanel[panelCount];
			for (int j = 0; j < this.gclass135_0.Length; j++)
			{
				NUIPanel nuipanel = new NUIPanel();
				// The host's Tag records the panel's index.
				nuipanel.Tag = j;
				nuipanel.FillInfo.Draw = false;
				this.gclass135_0[j] = new SensitivityChartPanel(nuipanel, this);
				this.gclass135_0[j].PrimaryChart.MouseWheel += this.OnGraphMouseWheel;
				this.gclass135_0[j].PrimaryChart.MouseDoubleClick += this.OnGraphMiddleClick;
				this.gclass135_0[j].PrimaryChart.MouseDown += this.HandleDragStart;
				this.gclass135_0[j].PrimaryChart.MouseMove += this.OnGraphMouseDown;
				this.gclass135_0[j].PrimaryChart.MouseUp += this.OnGraphMouseUp;
				this.gclass135_0[j].PrimaryChart.PeHorzScroll += this.OnPanelHorzScroll;
				this.gclass135_0[j].SecondaryChart.PeDataHotSpot += this.OnDataHotSpot;
				this.gclass135_0[j].StatusPanel.InitializeViews(FormSensitivity.CachedCaption, FormSensitivity.CachedDescription);
				this.spltMain.Panel2.Controls.Add(nuipanel);
			}
			// Positions the new panels, then makes the first one active so a panel is always
			// selected after a rebuild.
			this.LayoutPanels();
			this.gclass135_0[0].Activate();
			switch (this.enum10_0)
			{
			case FormSensitivity.PanelLayout.Observed:
			// Any value outside the three known layouts gets only the first panel's view mode set.
			default:
				this.gclass135_0[0].SetViewMode(ScaleUnit.Value0);
				break;
			case FormSensitivity.PanelLayout.Simulated:
				this.gclass135_0[0].SetViewMode(ScaleUnit.Value0);
				this.gclass135_0[1].SetViewMode(ScaleUnit.Value2);
				this.gclass135_0[1].SelectedPlotType = FormSensitivity.PlotType.Max;
				break;
			case FormSensitivity.PanelLayout.Error:
				this.gclass135_0[0].SetViewMode(ScaleUnit.Value0);
				this.gclass135_0[1].SetViewMode(ScaleUnit.Value2);
				this.gclass135_0[1].SelectedPlotType = FormSensitivity.PlotType.Max;
				this.gclass135_0[2].SetViewMode(ScaleUnit.Value2);
				this.gclass135_0[2].SelectedPlotType = FormSensitivity.PlotType.Total;
				this.gclass135_0[3].SetViewMode(ScaleUnit.Value3);
				// The fourth panel receives the report path, which is empty when no file is
				// loaded, and ReloadViews is called after it is assigned.
				this.gclass135_0[3].StatusPanel.string_11 = this.GetReportPath();
				this.gclass135_0[3].StatusPanel.ReloadViews();
				break;
			}
			this.RefreshAllViews(refreshAll);
		}
		catch (Exception ex)
		{
			AppHelpers.ShowErrorDialog(ex, null);
		}
	}

	/// <summary>
	/// Finds the panel that owns the scrolled chart. In view mode Value0 the shared timeRange is
	/// clamped, and ClampDateRange reports whether it changed.
	/// </summary>
	private void OnPanelHorzScroll(object sender, Gigasoft.ProEssentials.EventArg.ScrollEventArgs e)
	{
		Pesgo pesgo = (Pesgo)sender;
		SensitivityChartPanel panel = this.FindChartOf(pesgo);
		bool rangeChanged = false;
		bool isDateView = panel.GetViewMode() == ScaleUnit.Value0;
		if (isDateView)
		{
			GigaChart.ClampDateRange(pesgo, ref this.timeRange, out rangeChanged);
		}
		bool onObjectiveTab = this.control4_0.SelectedTab == this.ntpObjFn;
		// Only the function chart for the visible tab is updated: objective or error.
		if (onObjectiveTab)
		{
			this.UpdateObjectiveFunctionChart(panel);
		}
		else
		{
			bool onErrorTab = this.control4_0.SelectedTab == this.ntpErrFn;
			if (onErrorTab)
			{
				this.UpdateErrorFunctionChart(panel);
			}
		}
		// Redraws the panel only when BackStepCommand is checked or the clamp changed the range.
		bool needsRefresh = this.BackStepCommand.Checked || rangeChanged;
		if (needsRefresh)
		{
			this.RefreshGraphPanel(panel, false);
		}
	}

	private void LayoutPanels()
	{
		bool hasPanels = this.gclass135_0 != null && this.gclass135_0.Length != 0;
		if (hasPanels)
		{
			// Uses two columns unless there is a single panel. rows uses integer division, so only
			// complete rows of columns are laid out.
			int columns = 2;
			int gap = LayoutHelpers.ControlGap;
			bool singlePanel = this.gclass135_0.Length == 1;
			if (singlePanel)
			{
				columns = 1;
			}
			int rows = this.gclass135_0.Length / columns;
			int availableHeight = this.ClientSize.Height - gap - this.barOptions.Height - this.control4_0.Height - LayoutHelpers.FormMargin;
			// Takes one gap off each outer edge and one between each pair of columns. Example:
			// width 1000, gap 4, two columns gives (1000 - 8 - 4) / 2 = 494.
			int width = (int)(((double)this.spltMain.Panel2.ClientSize.Width - (double)gap * 2.0 - ((double)columns - 1.0) * (double)gap) / (double)columns);
			// Only the gaps between rows are taken off, and the top row starts at y = 0. Example:
			// 600 available, two rows and gap 4 gives (600 - 4) / 2 = 298, so the second row
			// starts at y = 302.
			int height = (int)(((double)availableHeight - ((double)rows - 1.0) * (double)gap) / (double)rows);
			for (int i = 0; i < rows; i++)
			{
				int x = gap;
				int y = i * (height + gap);
				for (int j = 0; j < columns; j++)
				{
					int panelIndex = i * columns + j;
					bool pastEnd = panelIndex >= this.gclass135_0.Length;
					if (pastEnd)
					{
						break;
					}
					this.gclass135_0[panelIndex].HostPanel.Location = new Point(x, y);
					this.gclass135_0[panelIndex].HostPanel.Size = new Size(width, height);
					x = x + width + gap;
				}
			}
		}
	}

	/// <summary>
	/// Returns the first active panel, or null when the array is null or no panel is active.
	/// </summary>
	public SensitivityChartPanel GetSelectedPanel()
	{
		bool hasPanels = this.gclass135_0 != null;
		SensitivityChartPanel result;
		if (hasPanels)
		{
			int i = 0;
			while (i < this.gclass135_0.Length)
			{
				bool isActive = this.gclass135_0[i].GetActive();
				if (isActive)
				{
					return this.gclass135_0[i];
				}
				i++;
			}
		}
		result = null;
		return result;
	}

	/// <summary>
	/// Syncs the toolbar with the panel. The images depend on whether its mode is Value0; the
	/// view-mode checks are cleared and the command for that mode is checked. A null panel is
	/// ignored.
	/// </summary>
	public void ShowPanelMode(SensitivityChartPanel panel)
	{
		bool noPanel = panel == null;
		if (!noPanel)
		{
			this.SetToolbarImages(panel.GetViewMode() == ScaleUnit.Value0);
			this.ClearViewModeChecks();
			ScaleUnit @enum = panel.GetViewMode();
			switch (@enum)
			{
			case ScaleUnit.Value0:
			default:
				// Only the Value0/default branch resets SkipSeriesRedraw.
				this.SkipSeriesRedraw = false;
				this.GraphCommand.Checked = true;
				break;
			case ScaleUnit.Value1:
				this.HelpLinkCommand.Checked = true;
				break;
			case ScaleUnit.Value2:
				this.ApplyCommand3.Checked = true;
				this.CheckPlotType(panel.SelectedPlotType);
				break;
			case ScaleUnit.Value3:
				this.PauseCommand.Checked = true;
				break;
			case ScaleUnit.Value4:
				this.ConfirmRealizationCommand.Checked = true;
				break;
			case ScaleUnit.Value5:
				this.CancelRealizationCommand.Checked = true;
				break;
			}
			// The view is refreshed only when the panel is not the one GetSelectedPanel returns.
			bool isSelected = this.GetSelectedPanel() == panel;
			if (!isSelected)
			{
				this.RefreshView(panel, false);
			}
		}
	}

	/// <summary>
	/// Clears the plot-type checks and checks one; any unknown value falls to Total.
	/// </summary>
	private void CheckPlotType(FormSensitivity.PlotType plotType)
	{
		this.ClearSecondaryChecks();
		switch (plotType)
		{
		case FormSensitivity.PlotType.Max:
			this.MaxCommand.Checked = true;
			break;
		case FormSensitivity.PlotType.Min:
			this.MinCommand.Checked = true;
			break;
		case FormSensitivity.PlotType.Mean:
			this.MeanCommand.Checked = true;
			break;
		case FormSensitivity.PlotType.Total:
		default:
			this.TotalCommand.Checked = true;
			break;
		}
	}

	/// <summary>
	/// Reads the checks back in the fixed order Max, Min, Mean. If none is checked it returns
	/// Total, matching CheckPlotType's default.
	/// </summary>
	public FormSensitivity.PlotType GetPlotType()
	{
		bool @checked = this.MaxCommand.Checked;
		FormSensitivity.PlotType result;
		if (@checked)
		{
			result = FormSensitivity.PlotType.Max;
		}
		else
		{
			bool checked2 = this.MinCommand.Checked;
			if (checked2)
			{
				result = FormSensitivity.PlotType.Min;
			}
			else
			{
				bool checked3 = this.MeanCommand.Checked;
				if (checked3)
				{
					result = FormSensitivity.PlotType.Mean;
				}
				else
				{
					result = FormSensitivity.PlotType.Total;
				}
			}
		}
		return result;
	}

	/// <summary>
	/// Deletes test .out and .rpt files at the top level of the analysis folder. With includeNamed
	/// false only the base name "P - Test" matches; with true any base name starting with it
	/// matches, including "P - Test_Run1" written by SaveTestLocation. Example files: "P -
	/// Test.out", "P - Test_Run1.rpt" and "P.out". False deletes the first file only; true deletes
	/// the first two.
	/// </summary>
	public static void DeleteTestOutputs(ProjectFile project, bool includeNamed)
	{
		try
		{
			bool noProject = project == null;
			if (!noProject)
			{
				bool folderExists = Directory.Exists(project.AnalysisFolder);
				if (folderExists)
				{
					string text = project.ProjectName + " - Test";
					string[] files = Directory.GetFiles(project.AnalysisFolder, "*.out", SearchOption.TopDirectoryOnly);
					List<string> list = new List<string>();
					for (int i = 0; i < files.Length; i++)
					{
						string fileNameWithoutExtension = System.IO.Path.GetFileNameWithoutExtension(files[i]);
						bool flag3 = includeNamed;
						if (flag3)
						{
							// StartsWith(string) compares with the current culture and is
							// case-sensitive, while == compares ordinally.
							bool flag4 = fileNameWithoutExtension.StartsWith(text);
							if (flag4)
							{
								list.Add(files[i]);
							}
						}
						else
						{
							bool flag5 = fileNameWithoutExtension == text;
							if (flag5)
							{
								list.Add(files[i]);
							}
						}
					}
					files = Directory.GetFiles(project.AnalysisFolder, "*.rpt", SearchOption.TopDirectoryOnly);
					for (int j = 0; j < files.Length; j++)
					{
						string fileNameWithoutExtension2 = System.IO.Path.GetFileNameWithoutExtension(files[j]);
						bool flag6 = includeNamed;
						if (flag6)
						{
							bool flag7 = fileNameWithoutExtension2.StartsWith(text);
							if (flag7)
							{
								list.Add(files[j]);
							}
						}
						else
						{
							bool flag8 = fileNameWithoutExtension2 == text;
							if (flag8)
							{
								list.Add(files[j]);
							}
						}
					}
					for (int k = 0; k < list.Count; k++)
					{
						try
						{
							// A file that fails to delete is skipped so the rest are still
							// attempted. Any other failure ends the method silently.
							File.Delete(list[k]);
						}
						catch
						{
						}
					}
				}
			}
		}
		catch
		{
		}
	}

	/// <summary>
	/// Acts only on level-2 nodes. It splits the node text into a title and units for gclass69_0,
	/// and asks ExpandNodeSafe to handle a node that has no children yet.
	/// </summary>
	private void tvwProject_AfterSelect(object sender, TreeViewEventArgs e)
	{
		try
		{
			TreeNode node = e.Node;
			bool flag = node.Level == 2;
			if (flag)
			{
				string title = node.Text;
				this.MainForm.Graph.SplitSelectionName(title, out title, out string subtitle);
				this.gclass69_0.Properties.TypeName = title;
				this.gclass69_0.Properties.Units = subtitle;
				bool flag2 = node.Nodes.Count == 0;
				if (flag2)
				{
					this.MainForm.Graph.ExpandNodeSafe(node, false);
				}
			}
		}
		catch (Exception ex)
		{
			AppHelpers.ShowErrorDialog(ex, null);
		}
	}

	private void tvwProject_AfterExpand(object sender, TreeViewEventArgs e)
	{
		try
		{
			TreeNode node = e.Node;
			// Levels 1 and 2 only swap their icon to "Expanded"; the collapse handler below does
			// the same with "Collapsed".
			bool flag = node.Level != 1 && e.Node.Level != 2;
			if (!flag)
			{
				node.ImageKey = "Expanded";
				node.SelectedImageKey = "Expanded";
			}
		}
		catch (Exception ex)
		{
			AppHelpers.ShowErrorDialog(ex, null);
		}
	}

	private void tvwProject_AfterCollapse(object sender, TreeViewEventArgs e)
	{
		try
		{
			TreeNode node = e.Node;
			bool flag = node.Level != 1 && e.Node.Level != 2;
			if (!flag)
			{
				node.ImageKey = "Collapsed";
				node.SelectedImageKey = "Collapsed";
			}
		}
		catch (Exception ex)
		{
			AppHelpers.ShowErrorDialog(ex, null);
		}
	}

	private void tvwProject_KeyUp(object sender, KeyEventArgs e)
	{
		// Space on a selected level-3 node toggles that node's selection.
		bool flag = this.tvwProject.SelectedNode == null || this.tvwProject.SelectedNode.Level != 3;
		if (!flag)
		{
			TreeNode selectedNode = this.tvwProject.SelectedNode;
			bool spacePressed = e.KeyCode == Keys.Space;
			if (spacePressed)
			{
				this.ToggleTreeNodeSelection(selectedNode);
			}
		}
	}

	/// <summary>
	/// The "Selected" image key is the node's selection state. Unselecting the current SelectedNode
	/// clears it and refreshes all views; unselecting any other node changes only its icon.
	/// </summary>
	private void ToggleTreeNodeSelection(TreeNode node)
	{
		bool noNode = node == null;
		if (!noNode)
		{
			bool wasSelected = node.ImageKey == "Selected";
			if (wasSelected)
			{
				node.ImageKey = "Unselected";
				node.SelectedImageKey = "Unselected";
				bool isCurrent = this.SelectedNode == node;
				if (isCurrent)
				{
					this.SelectedNode = null;
					this.RefreshAllViews(true);
				}
			}
			else
			{
				node.SelectedImageKey = "Selected";
				node.ImageKey = "Selected";
				// Clears the previous node's mark before the new node is assigned. The background
				// calculation starts only after SelectedNode is set.
				this.ClearTreeNodeSelection();
				this.SelectedNode = node;
				this.StartBackgroundCalculation();
			}
		}
	}

	private void ClearTreeNodeSelection()
	{
		bool hasSelection = this.SelectedNode != null;
		if (hasSelection)
		{
			this.SelectedNode.ImageKey = "Unselected";
			this.SelectedNode.SelectedImageKey = "Unselected";
			this.SelectedNode = null;
		}
	}

	/// <summary>
	/// Uses the same .rpt naming as SaveTestLocation, and returns an empty string when no file is
	/// loaded.
	/// </summary>
	public string GetReportPath()
	{
		bool hasFile = this.currentFileType != null;
		string result;
		if (hasFile)
		{
			result = System.IO.Path.ChangeExtension(this.currentFileType.FilePath, ".rpt");
		}
		else
		{
			result = string.Empty;
		}
		return result;
	}

	protected override void Dispose(bool disposing)
	{
		// Disposes components only on an explicit dispose, then lets the base Form release the
		// rest.
		bool disposeComponents = disposing && this.components != null;
		if (disposeComponents)
		{
			this.components.Dispose();
		}
		base.Dispose(disposing);
	}
}
