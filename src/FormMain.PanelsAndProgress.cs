/*
 * Arranges the main window's split panels, tab strips and toolbar overlay for a ReportSection
 * mode, drives the status-bar radar wait and progress bars, and sends messages, log text, map
 * redraws and table refreshes to the UI thread. Most public entry points post to a private worker
 * with BeginInvoke when InvokeRequired, and otherwise run it directly only if IsPcswmmThread is
 * true; PromptEditText uses the blocking Invoke because it returns a value. Layout runs from
 * OpenProjectFile through layoutManager.LoadLayout and ApplyLayout into ApplyPanelLayout, which
 * picks tabs with GetPanelsForLayout, drops those held by floating forms, and lets ApplyLayoutMode
 * place the project controls and toolbar. The radar bars are created on first use, reused
 * afterwards, and share width with staProgress in the status bar.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Text;
using System.Windows.Forms;
using Nevron.UI;
using Nevron.UI.WinForm.Controls;
using TatukGIS.NDK;
using PCSWMM;

public partial class FormMain : Form, IProjectProvider, IPanelHost, IProgressBar
{
	/// <summary>
	/// Minimum sizes are refreshed first so the new SplitterDistance is not limited by stale
	/// minimums; the distance leaves AttributeWidth for the right panel, e.g. inner width 1000,
	/// splitter 4, attribute width 300 gives 696.
	/// </summary>
	private void AdjustInnerSplitter()
	{
		UpdateSplitterMinSizes();
		if (layoutManager != null)
		{
			int num = splitInner.Width - splitInner.SplitterWidth - layoutManager.AttributeWidth;
			if (((Control)pnlRight).Width != layoutManager.AttributeWidth || (splitInner.Panel1.Width != num && num > 0))
			{
				splitInner.SplitterDistance = num;
			}
		}
	}

	/// <summary>
	/// Caps the usable inner width at the space the outer split leaves for its second panel and
	/// docks splitOuter to fill when that cap applies; e.g. outer 1000, outer Panel1 200, splitter
	/// 4 caps 900 to 796, and with minRightWidth 250 and inner splitter 4 Panel1MinSize becomes
	/// 542.
	/// </summary>
	private void UpdateSplitterMinSizes()
	{
		splitInner.Panel2MinSize = minLeftWidth;
		int num = splitInner.Width;
		if (num > splitOuter.Width - splitOuter.Panel1.Width - splitOuter.SplitterWidth)
		{
			num = splitOuter.Width - splitOuter.Panel1.Width - splitOuter.SplitterWidth;
			splitOuter.Dock = DockStyle.Fill;
		}
		num = num - minRightWidth - splitInner.SplitterWidth;
		// A non-positive result would be rejected as a minimum size, so the previous Panel1MinSize
		// is kept instead.
		if (num > 0)
		{
			splitInner.Panel1MinSize = num;
		}
		layoutManager?.ClampWidth(false, minLeftWidth, minRightWidth);
	}

	/// <summary>
	/// Modes Value0, Value1 and Value2 host the selected tab's list and show the project panel,
	/// with tabs starting right of the outer splitter; any other mode docks the list next to
	/// pnlLeft, hides the project panel and starts tabs just past BackstageToggle.
	/// </summary>
	private void ApplyLayoutMode(ReportSection mode)
	{
		int width_height;
		IListHost listHost = null;
		// When the selected tab's content is not an IListHost, listHost stays null and only the
		// positioning below runs.
		if (mainTabStrip.GetSelectedTab() != null && mainTabStrip.GetSelectedTab().content is IListHost)
		{
			listHost = (IListHost)mainTabStrip.GetSelectedTab().content;
		}
		if (mode != ReportSection.Value2)
		{
			if (mode == ReportSection.Value0 || mode == ReportSection.Value1)
			{
				listHost?.HostList(ShowProjectPanel);
				width_height = splitOuter.SplitterDistance + splitOuter.SplitterWidth;
			}
			else
			{
				listHost?.DockList(HideProjectPanel, ((Control)pnlLeft).ClientSize.Width + 2);
				width_height = ((Control)BackstageToggle).Bounds.Right + 2;
			}
		}
		else
		{
			listHost?.HostList(ShowProjectPanel);
			width_height = splitOuter.SplitterDistance + splitOuter.SplitterWidth;
		}
		PositionProjectControls(width_height);
		UpdateToolbarPosition();
	}

	/// <summary>
	/// ProjectCtrl is undocked so it can overhang pnlLeft by a few pixels: 2 to the left, 3 wider
	/// and 1 taller.
	/// </summary>
	private void PositionProjectControls(int left)
	{
		mainTabStrip.Width = Width;
		mainTabStrip.SetTabOffset(left);
		leftTabStrip.Width = ((Control)pnlLeft).Bounds.Right - leftTabStrip.Location.X;
		ProjectCtrl.Dock = DockStyle.None;
		ProjectCtrl.Location = new Point(-2, 0);
		ProjectCtrl.Width = ((Control)pnlLeft).Width + 3;
		ProjectCtrl.Height = ((Control)pnlLeft).Height + 1;
	}

	/// <summary>
	/// The header position is converted from ProjectCtrl coordinates to screen and then to form
	/// client coordinates so the overlay's Y lines up with the header, while X follows the outer
	/// splitter.
	/// </summary>
	internal void UpdateToolbarPosition()
	{
		if (toolbarOverlay != null)
		{
			// The overlay shows only when the left panel is expanded and the header holds at least
			// one control.
			toolbarOverlay.Visible = !splitOuter.Panel1Collapsed && ProjectCtrl.headerPanel.Controls.Count > 0;
			Point location = ProjectCtrl.headerPanel.Location;
			location = ProjectCtrl.PointToScreen(location);
			location = PointToClient(location);
			toolbarOverlay.Location = new Point(splitOuter.SplitterDistance - 1, location.Y + 1);
			toolbarOverlay.Height = LayoutHelpers.RowHeight - 2;
			((Control)pnlLeft).Refresh();
		}
	}

	/// <summary>
	/// Expects toolbarOverlay to exist already, since it is used without a null check.
	/// </summary>
	internal void HideToolbarOverlay()
	{
		toolbarOverlay.Visible = false;
	}

	/// <summary>
	/// Passed to IListHost.HostList as the callback that brings the project panel back; content is
	/// refreshed after it becomes visible.
	/// </summary>
	private void ShowProjectPanel()
	{
		((Control)pnlLeft).Visible = true;
		splitOuter.Panel1Collapsed = false;
		ProjectCtrl.Visible = true;
		leftTabStrip.Visible = true;
		ProjectCtrl.RefreshContent();
	}

	/// <summary>
	/// Passed to IListHost.DockList as the callback that collapses the outer split's first panel
	/// and hides everything on the left.
	/// </summary>
	private void HideProjectPanel()
	{
		splitOuter.Panel1Collapsed = true;
		ProjectCtrl.Visible = false;
		((Control)pnlLeft).Visible = false;
		leftTabStrip.Visible = false;
	}

	/// <summary>
	/// Each floating form adds its tabs to one shared map; keys ignore case, so editor names
	/// differing only in case count as the same panel.
	/// </summary>
	private Dictionary<string, DraggableTab> GetFloatingPanelMap()
	{
		Dictionary<string, DraggableTab> dictionary = new Dictionary<string, DraggableTab>(StringComparer.InvariantCultureIgnoreCase);
		List<FormFloating> list = GetFloatingForms();
		for (int i = 0; i < list.Count; i++)
		{
			list[i].LoadItems(dictionary);
		}
		return dictionary;
	}

	/// <summary>
	/// The bottom strip gets only outputTab, or outputTab and consoleTab for Value0 and Value1.
	/// Each tab detached below is exactly one that GetPanelsForLayout leaves out for that mode, so
	/// no strip keeps a tab the mode does not use.
	/// </summary>
	private void ApplyPanelLayout(ReportSection mode)
	{
		List<DraggableTab> list = new List<DraggableTab>();
		DraggableTab[] panels = GetPanelsForLayout(mode);
		DraggableTab[] items = new DraggableTab[1] { outputTab };
		if (mode == ReportSection.Value2)
		{
			profileTab.DetachFromStrips();
			scenarioTab.DetachFromStrips();
		}
		else if (mode == ReportSection.Value0 || mode == ReportSection.Value1)
		{
			items = new DraggableTab[2] { outputTab, consoleTab };
		}
		else if (mode == ReportSection.Value3)
		{
			profileTab.DetachFromStrips();
			timeSeriesTab.DetachFromStrips();
			scenarioTab.DetachFromStrips();
		}
		else
		{
			profileTab.DetachFromStrips();
			timeSeriesTab.DetachFromStrips();
			scenarioTab.DetachFromStrips();
			reportTab.DetachFromStrips();
		}
		Dictionary<string, DraggableTab> dictionary = GetFloatingPanelMap();
		// Tabs already shown in a floating form are left off the main strip; with no floating
		// forms the mode's full list is used unchanged.
		if (dictionary.Count > 0)
		{
			for (int i = 0; i < panels.Length; i++)
			{
				if (!dictionary.ContainsKey(panels[i].editorName))
				{
					list.Add(panels[i]);
				}
			}
			panels = list.ToArray();
			dictionary.Clear();
		}
		// Runs before SetTabs so the tab offset and project panel state are set for the new mode
		// when the tabs are laid out.
		ApplyLayoutMode(mode);
		mainTabStrip.SetTabs(panels);
		bottomTabStrip.SetTabs(items);
	}

	/// <summary>
	/// mapTab, tableTab, graphTab and statusTab are in every mode; Value0 and Value1 get all 8
	/// tabs, Value2 6, Value3 5 and any other mode 4.
	/// </summary>
	internal DraggableTab[] GetPanelsForLayout(ReportSection mode)
	{
		DraggableTab[] result;
		if (mode == ReportSection.Value2)
		{
			result = new DraggableTab[6] { mapTab, tableTab, graphTab, timeSeriesTab, reportTab, statusTab };
		}
		else if (mode == ReportSection.Value0 || mode == ReportSection.Value1)
		{
			result = new DraggableTab[8] { mapTab, tableTab, graphTab, profileTab, timeSeriesTab, scenarioTab, reportTab, statusTab };
		}
		else if (mode == ReportSection.Value3)
		{
			result = new DraggableTab[5] { mapTab, tableTab, graphTab, reportTab, statusTab };
		}
		else
		{
			result = new DraggableTab[4] { mapTab, tableTab, graphTab, statusTab };
		}
		return result;
	}

	internal void SetRadarStatusText(string text)
	{
		try
		{
			staRadarWait.Text = text;
			// A panel 100 pixels or narrower is treated as collapsed, and the form width less 18
			// is split evenly across the three panels, e.g. 918 gives 300 each.
			if (staRadarWait.Width <= 100)
			{
				int width = (Width - 18) / 3;
				staProgress.Width = width;
				staRadarProgress.Width = width;
				staRadarWait.Width = width;
			}
			// Only a '-' after the first character turns the panel red; a text starting with '-'
			// keeps the palette colour.
			if (text.IndexOf('-') > 0)
			{
				staRadarWait.BackColor = Color.Red;
			}
			else
			{
				staRadarWait.BackColor = NUIManager.Palette.Control;
			}
			staRadarWait.ToolTipText = text;
		}
		catch
		{
		}
		finally
		{
			// The status bar is repainted on every path, including after a swallowed exception.
			statusBar.Refresh();
		}
	}

	/// <summary>
	/// Posting with BeginInvoke returns before the text changes; off the PCSWMM thread with no
	/// invoke needed, the call does nothing.
	/// </summary>
	public void SetProjectStatus(string text)
	{
		if (InvokeRequired)
		{
			SetProjectTextHandler method = SetProjectText;
			BeginInvoke(method, text);
		}
		else if (IsPcswmmThread())
		{
			SetProjectText(text);
		}
	}

	private void ShowRadarWaitBar(string text)
	{
		try
		{
			// The bar is built once and rebuilt only if it was disposed; unlike the progress bar,
			// it takes NUIManager.Palette directly rather than a clone.
			if (radarWaitingBar == null || radarWaitingBar.IsDisposed)
			{
				NWaitingBar waitingBar = new NWaitingBar();
				waitingBar.Palette = NUIManager.Palette;
				radarWaitingBar = waitingBar;
				radarWaitingBar.Palette.BlendStyle = (BlendStyle)3;
				radarWaitingBar.Properties.Style = (Nevron.UI.WinForm.Controls.ProgressBarStyle)1;
				radarWaitingBar.Location = new Point(0, 0);
			}
			radarWaitingBar.Visible = true;
			staRadarWait.Control = radarWaitingBar;
			// A collapsed wait panel makes the three panels share their combined width evenly,
			// e.g. 60, 60 and 90 become 70 each.
			if (staRadarWait.Width <= 100)
			{
				int width = (staProgress.Width + staRadarProgress.Width + staRadarWait.Width) / 3;
				staProgress.Width = width;
				staRadarProgress.Width = width;
				staRadarWait.Width = width;
			}
			radarWaitingBar.Width = staRadarWait.Width;
			radarWaitingBar.Visible = true;
			staRadarWait.Visible = true;
			radarWaitingBar.Properties.Text = text;
			radarWaitingBar.BeginWait();
		}
		catch
		{
		}
		finally
		{
			statusBar.Refresh();
		}
	}

	public void ShowRadarWait(string text)
	{
		if (InvokeRequired)
		{
			ShowRadarWaitBarHandler method = ShowRadarWaitBar;
			BeginInvoke(method, text);
		}
		else if (IsPcswmmThread())
		{
			ShowRadarWaitBar(text);
		}
	}

	private void SetProjectText(string text)
	{
		ProjectCtrl.StatusText = text;
	}

	public void HideRadarWait()
	{
		if (InvokeRequired)
		{
			HideRadarWaitBarHandler method = HideRadarWaitBar;
			BeginInvoke(method);
		}
		else if (IsPcswmmThread())
		{
			HideRadarWaitBar();
		}
	}

	/// <summary>
	/// Detaches the bar from its panel and clears its text; DoEvents processes pending messages so
	/// the repaint shows before the caller continues.
	/// </summary>
	private void HideRadarWaitBar()
	{
		if (radarWaitingBar != null)
		{
			radarWaitingBar.EndWait();
			radarWaitingBar.Visible = false;
			radarWaitingBar.Properties.Text = "";
			staRadarWait.Control = null;
			statusBar.Refresh();
			Application.DoEvents();
		}
	}

	/// <summary>
	/// Each call resets the value to 0; the maximum changes only for a positive argument, so 0
	/// keeps the previous maximum.
	/// </summary>
	private void ShowRadarProgressBar(string text, int maximum)
	{
		try
		{
			if (radarProgressBar == null || radarProgressBar.IsDisposed)
			{
				NProgressBar progressBar = new NProgressBar();
				progressBar.Palette = (NPalette)NUIManager.Palette.Clone();
				radarProgressBar = progressBar;
				radarProgressBar.Palette.BlendStyle = (BlendStyle)3;
				radarProgressBar.Properties.Style = (Nevron.UI.WinForm.Controls.ProgressBarStyle)1;
				radarProgressBar.Location = new Point(0, 0);
				radarProgressBar.Palette.Scheme = (ColorScheme)0;
				radarProgressBar.PaletteInheritance = (PaletteInheritance)0;
				radarProgressBar.Properties.Segments = false;
			}
			radarProgressBar.Visible = true;
			radarProgressBar.Properties.ShowText = true;
			radarProgressBar.Properties.Value = 0;
			staRadarProgress.Control = radarProgressBar;
			staRadarProgress.Visible = true;
			// When rebalancing, staProgress takes twice the share if the wait panel is hidden,
			// e.g. a combined 300 gives 100 each, or 200 for staProgress.
			if (staRadarProgress.Width <= 100)
			{
				int width = (staProgress.Width + staRadarProgress.Width + staRadarWait.Width) / 3;
				staRadarProgress.Width = width;
				staRadarWait.Width = width;
				if (staRadarWait.Visible)
				{
					staProgress.Width = width;
				}
				else
				{
					staProgress.Width = width + width;
				}
			}
			radarProgressBar.Width = staRadarProgress.Width;
			radarProgressBar.Properties.Text = text;
			if (maximum > 0)
			{
				radarProgressBar.Properties.Maximum = maximum;
			}
		}
		catch
		{
		}
		finally
		{
			statusBar.Refresh();
		}
	}

	public void ShowRadarProgress(string text, int maximum)
	{
		if (InvokeRequired)
		{
			ShowRadarProgressBarHandler method = ShowRadarProgressBar;
			BeginInvoke(method, text, maximum);
		}
		else if (IsPcswmmThread())
		{
			ShowRadarProgressBar(text, maximum);
		}
	}

	/// <summary>
	/// The private workers read radarProgressBar without a null check, so ShowRadarProgress must
	/// have run first.
	/// </summary>
	public void SetRadarProgressValue(int value)
	{
		if (InvokeRequired)
		{
			IntNotifier method = UpdateProgressValue;
			BeginInvoke(method, value);
		}
		else if (IsPcswmmThread())
		{
			UpdateProgressValue(value);
		}
	}

	public void SetRadarProgressText(string text, int value)
	{
		if (InvokeRequired)
		{
			SetRadarProgressTextHandler method = UpdateProgressText;
			BeginInvoke(method, text, value);
		}
		else if (IsPcswmmThread())
		{
			UpdateProgressText(text, value);
		}
	}

	public void HideRadarProgress()
	{
		if (InvokeRequired)
		{
			HideRadarProgressHandler method = HideRadarProgressBar;
			BeginInvoke(method);
		}
		else if (IsPcswmmThread())
		{
			HideRadarProgressBar();
		}
	}

	/// <summary>
	/// From another thread the close goes through CloseSafely; on the PCSWMM thread Close is called
	/// directly.
	/// </summary>
	public void CloseMainForm()
	{
		if (InvokeRequired)
		{
			BeginInvoke(new Action(CloseSafely));
		}
		else if (IsPcswmmThread())
		{
			Close();
		}
	}

	/// <summary>
	/// The bar is filled to its maximum, then detached and reset to 0 so the next
	/// ShowRadarProgressBar starts empty.
	/// </summary>
	private void HideRadarProgressBar()
	{
		if (radarProgressBar != null)
		{
			radarProgressBar.Properties.Value = radarProgressBar.Properties.Maximum;
			staRadarProgress.Control = null;
			radarProgressBar.Visible = false;
			radarProgressBar.Properties.ShowText = false;
			radarProgressBar.Properties.Value = 0;
			statusBar.Refresh();
			Application.DoEvents();
		}
	}

	private void UpdateProgressValue(int value)
	{
		// Only values strictly between Minimum and Maximum are applied, e.g. with range 0 to 10
		// the values 0 and 10 are ignored and the bar keeps its last value.
		if (value > radarProgressBar.Properties.Minimum && value < radarProgressBar.Properties.Maximum)
		{
			radarProgressBar.Properties.Value = value;
		}
	}

	private void UpdateProgressText(string text, int value)
	{
		radarProgressBar.Properties.Text = text;
		if (value > radarProgressBar.Properties.Minimum && value < radarProgressBar.Properties.Maximum)
		{
			radarProgressBar.Properties.Value = value;
		}
	}

	/// <summary>
	/// Collapses both radar panels to width 0, which makes the next show rebalance widths, and
	/// gives staProgress what the four fixed panels leave if that beats its minimum.
	/// </summary>
	private void LayoutStatusBarPanels()
	{
		staRadarProgress.MinWidth = 0;
		staRadarProgress.Width = 0;
		staRadarWait.MinWidth = 0;
		staRadarWait.Width = 0;
		int width = Width - staRunStatus.Width - staAutoLength.Width - staCoordinates.Width - staScale.Width;
		if (width > staProgress.MinWidth)
		{
			staProgress.Width = width;
		}
		statusBar.Refresh();
	}

	public void RefreshStatusBarLayout()
	{
		if (InvokeRequired)
		{
			LayoutStatusBarHandler method = LayoutStatusBarPanels;
			BeginInvoke(method);
		}
		else if (IsPcswmmThread())
		{
			LayoutStatusBarPanels();
		}
	}

	/// <summary>
	/// Unlike the other entry points, this runs the dialog on the calling thread without an
	/// IsPcswmmThread check when no invoke is needed.
	/// </summary>
	public void ShowAboutDialog()
	{
		if (InvokeRequired)
		{
			ShowAboutDialogHandler method = ShowAboutDialogCore;
			BeginInvoke(method, null);
		}
		else
		{
			ShowAboutDialogCore();
		}
	}

	private void ShowAboutDialogCore()
	{
		TaskDialog dialog = new TaskDialog(this);
		// Command link 0 is added only when IsEpanetEngine is false, so choosing index 0 and
		// opening options page 5 is only possible then.
		if (!IsEpanetEngine())
		{
			dialog.AddCommandLink(0, null, Localizer2.GetLocalizedString("5882"), Localizer2.GetLocalizedString("5883"));
		}
		dialog.AddCommandLink(1, null, Localizer2.GetLocalizedString("604"), Localizer2.GetLocalizedString("5884"));
		dialog.Show("PCSWMM Professional 2D", Localizer2.GetLocalizedString("5885"), null, (TaskDialogButtons)0, 0);
		if (dialog.GetSelectedIndex() == 0)
		{
			gclass27_0.ShowOptionsEditor(5, false);
		}
	}

	private void SaveVectorLayer(TGIS_LayerVector layer)
	{
		try
		{
			// The return runs the finally block, so RestartAutoSaveTimer runs on every exit,
			// including this one and the known-name refusal.
			if (IsAutoSaveBlocked())
			{
				return;
			}
			StopAutoSaveTimer();
			if (layer != null && layer.MustSave())
			{
				// Layers whose names IsKnownLayerName accepts are refused with a message before
				// any progress bar opens.
				if (IsKnownLayerName(layer.Name))
				{
					FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("665"), MessageBoxIcon.Hand);
					return;
				}
				ShowProgress(string.Format(Localizer2.GetLocalizedString("797"), layer.Name), 2);
				Step(1);
				try
				{
					// ConfigName is set to the layer's path before saving; a save error is shown
					// with that path and the progress bar is still closed.
					layer.ConfigName = layer.Path;
					ProjectFile.SaveLayerSafely(layer);
					RefreshViewer();
					VectorLayerExtensions.RunLayerProcessor(layer);
					RefreshAttributesAsync();
					RefreshStableView();
				}
				catch (Exception ex)
				{
					FormMessage.ShowTextWithIcon(ex.Message + "\r\n\r\n" + layer.Path, MessageBoxIcon.Hand);
				}
				CloseBar();
			}
		}
		catch (Exception ex2)
		{
			AppHelpers.ShowErrorDialog(ex2, null);
			CloseBar();
		}
		finally
		{
			RestartAutoSaveTimer();
		}
	}

	/// <summary>
	/// An open log window gets the caption, a blank line and the text appended; otherwise a modal
	/// editor with saving disabled shows the text and is disposed on close.
	/// </summary>
	private void ShowTextInEditor(string text, string caption)
	{
		if (GetLogWindow() != null && GetLogWindow().IsOpen)
		{
			GetLogWindow().AppendText(caption + "\r\n\r\n");
			GetLogWindow().AppendText(text);
			return;
		}
		FormTextEditor editor = new FormTextEditor(this, true, caption) { AllowSave = false };
		editor.SetText(text);
		editor.ShowDialog();
		editor.Dispose();
	}

	internal void FlushLogBuffer(StringBuilder buffer)
	{
		if (buffer != null && buffer.Length > 0)
		{
			WriteLogMessage(buffer.ToString(), AppConstants.ApplicationTitle);
			// ToString has already made a separate string, so clearing the buffer here cannot
			// change text still waiting in a posted call.
			buffer.Length = 0;
		}
	}

	internal void WriteLogMessage(string text, string caption)
	{
		if (InvokeRequired)
		{
			ShowTextInEditorHandler method = ShowTextInEditor;
			BeginInvoke(method, text, caption);
		}
		else if (IsPcswmmThread())
		{
			ShowTextInEditor(text, caption);
		}
	}

	/// <summary>
	/// Returns the option checkbox state as the user left it, starting from the value passed in.
	/// </summary>
	private bool EditTextDialog(string text, string caption, bool optionChecked)
	{
		FormTextEditor editor = new FormTextEditor(this, true, caption) { AllowSave = false };
		editor.SetText(text);
		editor.SetOptionChecked(optionChecked);
		editor.SetOptionText(Localizer2.GetLocalizedString("798"));
		editor.ShowDialog();
		optionChecked = editor.IsOptionChecked();
		editor.Dispose();
		return optionChecked;
	}

	internal bool PromptEditText(string text, string caption, bool optionChecked)
	{
		if (InvokeRequired)
		{
			EditTextDialogHandler method = EditTextDialog;
			// Invoke blocks until the dialog closes on the UI thread so its result can be
			// returned; off the PCSWMM thread without invoking, the answer is false.
			return Convert.ToBoolean(Invoke(method, text, caption, optionChecked));
		}
		if (!IsPcswmmThread())
		{
			return false;
		}
		return EditTextDialog(text, caption, optionChecked);
	}

	/// <summary>
	/// With no registry values the method returns and keeps the current FileEntries; otherwise the
	/// list is replaced. Each value must split on commas into exactly 2 parts with an integer
	/// second part, e.g. "node,4" gives ("node", 4), while "a,b,c" or "node,x" are skipped
	/// silently.
	/// </summary>
	private void LoadGridComputers()
	{
		char[] separator = new char[1] { ',' };
		string[] valueNames = AppHelpers.ListRegistryValueNames(null, "Grid Computers");
		if (valueNames == null)
		{
			return;
		}
		FileEntries = new List<FileEntry>();
		for (int i = 0; i < valueNames.Length; i++)
		{
			string value = AppHelpers.ReadRegistryString(null, "Grid Computers", valueNames[i], "");
			try
			{
				string[] parts = value.Split(separator);
				if (parts.Length == 2)
				{
					string name = parts[0];
					int count = Convert.ToInt32(parts[1]);
					FileEntries.Add(new FileEntry(name, count));
				}
			}
			catch
			{
			}
		}
	}

	internal void SaveGridComputers()
	{
		// The key is cleared first so entries removed from FileEntries do not remain; values are
		// named 0 to Count-1, and because loading splits on every comma, only names without commas
		// read back.
		AppHelpers.DeleteRegistryKey(null, "Grid Computers");
		if (FileEntries != null)
		{
			for (int i = 0; i < FileEntries.Count; i++)
			{
				string value = FileEntries[i].FileName + "," + FileEntries[i].Index.ToString();
				AppHelpers.WriteRegistryString(null, "Grid Computers", i.ToString(), value);
			}
		}
	}

	internal void RefreshViewer()
	{
		if (InvokeRequired)
		{
			BeginInvoke(new Action(RefreshViewerCore));
		}
		else
		{
			RefreshViewerCore();
		}
	}

	private void RefreshViewerCore()
	{
		try
		{
			// A locked viewer is not redrawn at all; the whole map is invalidated, and an
			// immediate Refresh runs only when the viewer holds more than 3 child controls.
			if (!gisViewer.IsLocked)
			{
				gisViewer.InvalidateWholeMap();
				if (((Control)gisViewer).Controls.Count > 3)
				{
					((Control)gisViewer).Refresh();
				}
			}
		}
		catch (Exception ex)
		{
			Console.Write(ex.ToString());
		}
	}

	internal void RefreshStableView()
	{
		if (InvokeRequired)
		{
			BeginInvoke(new Action(RefreshStableViewCore));
		}
		else
		{
			RefreshStableViewCore();
		}
	}

	/// <summary>
	/// Only a current layer that the table treats as a table layer is refreshed; with the table tab
	/// hidden, NeedsRefresh defers the work until the tab is shown.
	/// </summary>
	private void RefreshStableViewCore()
	{
		if (GetCurrentLayer() != null && GIStable.IsTableLayer(GetCurrentLayer().Name))
		{
			if (tableTab.Visible)
			{
				GIStable.ShowLayer(GetCurrentLayer());
			}
			else
			{
				GIStable.NeedsRefresh = true;
			}
		}
	}

	internal void ApplyStableState()
	{
		if (GIStable.HasLayer())
		{
			if (tableTab.Visible)
			{
				GIStable.ShowLayer(GetCurrentLayer());
			}
			else
			{
				GIStable.NeedsRefresh = true;
			}
		}
	}

	/// <summary>
	/// Redraws a single row unless the table reports that a full refresh is needed, in which case
	/// the whole layer is reloaded through ApplyStableState.
	/// </summary>
	internal void ApplyStableStateAt(int row)
	{
		if (!GIStable.HasLayer())
		{
			return;
		}
		if (GIStable.IsFullRefreshNeeded())
		{
			ApplyStableState();
		}
		else if (tableTab.Visible)
		{
			GIStable.RefreshRow(row);
		}
		else
		{
			GIStable.NeedsRefresh = true;
		}
	}

	/// <summary>
	/// Each call adds the handlers again, so it must run once per viewer to avoid duplicate events.
	/// </summary>
	private void WireViewerEvents()
	{
		MapPanel.Dock = DockStyle.Fill;
		((Control)gisViewer).MouseDoubleClick += tgis_ViewerWnd_0_MouseDoubleClick;
		((Control)gisViewer).MouseDown += tgis_ViewerWnd_0_MouseDown;
		((Control)gisViewer).MouseUp += tgis_ViewerWnd_0_MouseUp;
		((Control)gisViewer).MouseMove += gisViewer_MouseMove;
		gisViewer.ZoomChangeEvent += gisViewer_ZoomChangeEvent;
		gisViewer.AfterPaintEvent += new TGIS_PaintEvent(OnViewerPaint);
		gisViewer.PaintExtraEvent += new TGIS_RendererEvent(OnRenderOverlays);
		gisViewer.AfterPaintRendererEvent += new TGIS_RendererEvent(OnViewerRender);
		layerCtrl.LayerList.Viewer = gisViewer;
		gisViewer.Editor.ShowDraggingTrack = false;
	}

	private void gisViewer_ZoomChangeEvent(object sender, EventArgs e)
	{
		if (gisViewer.IsEmpty)
		{
			return;
		}
		if (IsNetworkLoaded)
		{
			ProjectCtrl.OnMapZoomChanged();
		}
		// IsReady works as a one-shot flag: it is cleared before the extent is pushed, so only the
		// first zoom after it is set adds to the history.
		if (IsReady)
		{
			IsReady = false;
			PushVisibleExtentToHistory(gisViewer.VisibleExtent);
		}
	}

	private void ShowErrorMessage(string text)
	{
		FormMessage.ShowTextWithIcon(text, MessageBoxIcon.Hand);
	}

	internal void ShowErrorSafe(string text)
	{
		if (InvokeRequired)
		{
			ShowErrorMessageHandler method = ShowErrorMessage;
			BeginInvoke(method, text);
		}
		else if (IsPcswmmThread())
		{
			ShowErrorMessage(text);
		}
	}

	/// <summary>
	/// Despite the name, the result is a layout file path under the app data directory, chosen by
	/// mode and by whether more than one screen is present; other modes give null, which
	/// OpenProjectFile skips.
	/// </summary>
	private string BuildWindowTitle(ReportSection mode)
	{
		string path = AppHelpers.GetAppDataDirectory();
		switch (mode)
		{
		case ReportSection.Value0:
		case ReportSection.Value1:
			path = ((Screen.AllScreens.Length != 1) ? (path + MultiScreenLayout) : (path + SingleScreenLayout));
			break;
		case ReportSection.Value2:
			path = ((Screen.AllScreens.Length != 1) ? (path + RapProjectLayout) : (path + SingleScreenTableLayout));
			break;
		case ReportSection.Value3:
			path = ((Screen.AllScreens.Length != 1) ? (path + MultiScreenTspLayout) : (path + TspProjectLayout));
			break;
		default:
			path = null;
			break;
		}
		return path;
	}

	internal void OpenProjectFile(string path, ReportSection mode, bool applyPanels = false)
	{
		try
		{
			if (mapTab != null && layoutManager != null && !string.IsNullOrEmpty(path) && File.Exists(path))
			{
				// If the table refuses to close, its tab is activated and the load stops before
				// anything changes; otherwise the table is deactivated before the layout is
				// replaced.
				if (!GIStable.CanClose())
				{
					tableTab.Activate();
					return;
				}
				GIStable.SetActive(false);
				layoutManager.LoadLayout(path);
				layoutManager.ApplyLayout(mode);
				if (applyPanels)
				{
					ApplyPanelLayout(mode);
				}
				Refresh();
			}
		}
		catch (Exception ex)
		{
			// Any failure during loading shows the error and also closes the welcome form.
			AppHelpers.ShowErrorDialog(ex, null);
			CloseWelcomeForm();
		}
	}

	/// <summary>
	/// Starts a new 2-second timer that captures the current layout, floating forms included; each
	/// call adds its own timer and capture.
	/// </summary>
	public void ClearTabs()
	{
		Timer timer = new Timer { Interval = 2000 };
		timer.Tick += OnDelayedRefreshTick;
		timer.Start();
	}

	private void OnDelayedRefreshTick(object sender, EventArgs e)
	{
		try
		{
			// The timer is stopped and disposed first so it fires only once, even if the capture
			// throws.
			Timer timer = (Timer)sender;
			timer.Stop();
			timer.Dispose();
			if (layoutManager != null)
			{
				List<FormFloating> floatingForms = GetFloatingForms();
				layoutManager.CaptureLayout(floatingForms);
			}
		}
		catch (Exception ex)
		{
			Console.Write(ex.ToString());
		}
	}

	/// <summary>
	/// Returns names only for the SWMM engine; the layer comes from ObjectTypeNames index 0, and
	/// index 5 in the next method.
	/// </summary>
	public List<string> GetFirstLayerShapeKeys()
	{
		List<string> keys = new List<string>();
		if (IsSwmmEngine())
		{
			TGIS_LayerVector layer = (TGIS_LayerVector)gisViewer.Get(AppConstants.ObjectTypeNames[0]);
			CollectShapeKeys(layer, keys);
		}
		return keys;
	}

	public List<string> GetSecondLayerShapeKeys()
	{
		List<string> keys = new List<string>();
		if (IsSwmmEngine())
		{
			TGIS_LayerVector layer = (TGIS_LayerVector)gisViewer.Get(AppConstants.ObjectTypeNames[5]);
			CollectShapeKeys(layer, keys);
		}
		return keys;
	}

	/// <summary>
	/// A null layer adds nothing; each selected shape is made editable before its name is read, and
	/// names are appended in the order GetSelectedShapeIds returns them.
	/// </summary>
	private void CollectShapeKeys(TGIS_LayerVector layer, List<string> keys)
	{
		if (layer != null)
		{
			List<long> shapeIds = AppHelpers.GetSelectedShapeIds(layer);
			for (int i = 0; i < shapeIds.Count; i++)
			{
				TGIS_Shape shape = layer.GetShape(shapeIds[i]);
				shape = shape.MakeEditable();
				keys.Add(ShapeExtensions.GetName(shape));
			}
		}
	}

	public List<string> GetLowerLayerShapeKeys()
	{
		List<string> keys = new List<string>();
		string[] layerNames = GetLayerNames();
		int first;
		int last;
		// EPANET reads layer names 0 to 2 inclusive; other engines read 1 to 4.
		if (IsEpanetEngine())
		{
			first = 0;
			last = 2;
		}
		else
		{
			first = 1;
			last = 4;
		}
		for (int i = first; i <= last; i++)
		{
			TGIS_LayerVector layer = (TGIS_LayerVector)gisViewer.Get(layerNames[i]);
			CollectShapeKeys(layer, keys);
		}
		return keys;
	}

	public List<string> GetUpperLayerShapeKeys()
	{
		List<string> keys = new List<string>();
		string[] layerNames = GetLayerNames();
		int first;
		int last;
		// EPANET reads layer names 3 to 5 inclusive; other engines read 5 to 9.
		if (IsEpanetEngine())
		{
			first = 3;
			last = 5;
		}
		else
		{
			first = 5;
			last = 9;
		}
		for (int i = first; i <= last; i++)
		{
			TGIS_LayerVector layer = (TGIS_LayerVector)gisViewer.Get(layerNames[i]);
			CollectShapeKeys(layer, keys);
		}
		return keys;
	}
}
