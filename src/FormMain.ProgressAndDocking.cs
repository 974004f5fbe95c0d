/*
 * Drives the main form's status-bar progress bar, the auto-save timer, the docked tab strips with
 * the backstage view, and project opening. The public progress and refresh methods can be called
 * from any thread. Off the UI thread they hand the work to a private method through BeginInvoke,
 * or through Invoke in the synchronous variants. On the UI thread they run that method only when
 * IsPcswmmThread() returns true. The private methods share ProgressBar and the LastProgressUpdate
 * timestamp that throttles repaints, while IsAutoSaving lets IsAutoSaveBlocked refuse work during
 * a save.
 */
using Nevron.GraphicsCore;
using Nevron.UI;
using Nevron.UI.WinForm.Controls;
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using TatukGIS.NDK;
using TatukGIS.NDK.WinForms;
using PCSWMM;


public partial class FormMain : Form, IProjectProvider, IPanelHost, IProgressBar
{
	internal static NProgressBar CreateProgressBar()
	{
		// Builds a standalone bar that is not attached to the status bar; it is given a clone of
		// NUIManager.Palette, and the blend, style and scheme are then set on the bar's own
		// Palette property.
		NProgressBar progressBar = new NProgressBar();
		((NRendererProviderControl)progressBar).Palette = (NPalette)(NUIManager.Palette.Clone());
		((NRendererProviderControl)progressBar).Palette.BlendStyle = (BlendStyle)3;
		progressBar.Properties.Style = (Nevron.UI.WinForm.Controls.ProgressBarStyle)1;
		((NRendererProviderControl)progressBar).Palette.Scheme = (ColorScheme)0;
		((NRendererProviderControl)progressBar).PaletteInheritance = (PaletteInheritance)0;
		progressBar.Properties.Segments = false;
		((Control)progressBar).Location = new Point(0, 0);
		return progressBar;
	}
	
	
	public void UpdateProgressBar(string text, int maximum)
	{
		// Off the UI thread the check runs later on the UI thread, so it compares against whatever
		// the bar shows at that time.
		if (InvokeRequired)
		{
			SetProgressDelegate handler = new SetProgressDelegate(UpdateProgressBarIfChanged);
			BeginInvoke(handler, new object[] { text, maximum });
			return;
		}
		// On the UI thread nothing happens unless IsPcswmmThread() returns true; every public
		// wrapper below uses this same gate.
		if (IsPcswmmThread())
		{
			UpdateProgressBarIfChanged(text, maximum);
		}
	}
	
	
	private void UpdateProgressBarIfChanged(string text, int maximum)
	{
		// Calls ShowProgress only when the bar is not hosted in staProgress, or when its text or
		// maximum differs. Repeated identical calls therefore do not reset the bar.
		if (staProgress.Control == null || staProgress.Control != ProgressBar || ProgressBar.Properties.Text != text || ProgressBar.Properties.Maximum != maximum)
		{
			ShowProgress(text, maximum);
		}
	}
	
	
	/// <summary>
	/// Unlike UpdateProgressBar, this always calls ShowProgress, even when the text and maximum are
	/// unchanged.
	/// </summary>
	public void SetProgressBar(string text, int maxValue)
	{
		if (InvokeRequired)
		{
			SetProgressDelegate handler = new SetProgressDelegate(ShowProgress);
			BeginInvoke(handler, new object[] { text, maxValue });
			return;
		}
		if (IsPcswmmThread())
		{
			ShowProgress(text, maxValue);
		}
	}
	
	
	public void SetProgressMaximum2(int maximum)
	{
		if (InvokeRequired)
		{
			IntHandler handler = new IntHandler(ApplyProgressMaximum);
			BeginInvoke(handler, new object[] { maximum });
			return;
		}
		if (IsPcswmmThread())
		{
			ApplyProgressMaximum(maximum);
		}
	}
	
	
	private void SetProgressText(string text)
	{
		if (ProgressBar != null)
		{
			ProgressBar.Properties.Text = text;
		}
	}
	
	
	public void SetCaption(string text)
	{
		if (InvokeRequired)
		{
			SetCaptionDelegate handler = new SetCaptionDelegate(SetProgressText);
			BeginInvoke(handler, new object[] { text });
			return;
		}
		if (IsPcswmmThread())
		{
			SetProgressText(text);
		}
	}
	
	
	private void ApplyProgressMaximum(int maximum)
	{
		if (ProgressBar != null)
		{
			// A maximum of zero or less is ignored, so the bar keeps its previous range.
			if (maximum > 0)
			{
				ProgressBar.Properties.Maximum = maximum;
			}
		}
	}
	
	
	internal int ProgressMaximum2()
	{
		if (ProgressBar == null)
		{
			// Returns 0 when no bar exists, so callers cannot tell a missing bar from an empty
			// range.
			return 0;
		}
		return ProgressBar.Properties.Maximum;
	}
	
	
	public void Step(int value)
	{
		if (InvokeRequired)
		{
			IntPairCallback handler = new IntPairCallback(ApplyProgressValue);
			// Passes 0 for doEvents, so Step repaints the bar but never pumps the message queue.
			BeginInvoke(handler, new object[] { value, 0 });
			return;
		}
		if (IsPcswmmThread())
		{
			ApplyProgressValue(value, 0);
		}
	}
	
	
	public void IncrementProgress()
	{
		if (InvokeRequired)
		{
			RefreshDelegate handler = new RefreshDelegate(StepProgress);
			BeginInvoke(handler, new object[0]);
			return;
		}
		if (IsPcswmmThread())
		{
			StepProgress();
		}
	}
	
	
	/// <summary>
	/// Advances at most once per second, and LastProgressUpdate is shared with ApplyProgressValue.
	/// Calls within a second of the last update are dropped rather than queued, so the bar can lag
	/// behind the real count.
	/// </summary>
	private void StepProgress()
	{
		try
		{
			DateTime now = DateTime.Now;
			if ((now - LastProgressUpdate).TotalSeconds >= 1.0)
			{
				LastProgressUpdate = now;
				int nextValue = ProgressBar.Properties.Value + 1;
				// Grows the range instead of stopping at the end. Example: with Maximum 500 and
				// Value 500, nextValue is 501, growth is max(50, 100) = 100, and the result is
				// Maximum 600, Value 501. With Maximum 2000, growth is 200.
				if (nextValue > ProgressBar.Properties.Maximum)
				{
					int growth = Math.Max(ProgressBar.Properties.Maximum / 10, 100);
					ProgressBar.Properties.Maximum = ProgressBar.Properties.Maximum + growth;
					((Control)ProgressBar).Refresh();
					// Pumps messages so the resized bar paints before Value is set.
					Application.DoEvents();
				}
				ProgressBar.Properties.Value = nextValue;
			}
			return;
		}
		catch (Exception ex)
		{
			Console.Write(ex.ToString());
		}
	}
	
	
	private void ApplyProgressValue(int value, int doEvents)
	{
		try
		{
			// The bounds are strict. With Minimum 0 and Maximum 100, the values 0 and 100 are
			// ignored and 50 is applied, so this path never shows an empty or full bar.
			if (value > ProgressBar.Properties.Minimum && value < ProgressBar.Properties.Maximum)
			{
				ProgressBar.Properties.Value = value;
				DateTime now = DateTime.Now;
				// Value is always set, but the repaint and optional DoEvents are throttled to at
				// most one every 0.05 seconds.
				if ((now - LastProgressUpdate).TotalSeconds >= 0.05)
				{
					LastProgressUpdate = now;
					((Control)ProgressBar).Refresh();
					// Any positive doEvents also pumps the message queue so the repaint is visible
					// during long UI-thread work.
					if (doEvents > 0)
					{
						Application.DoEvents();
					}
				}
			}
			return;
		}
		catch (Exception ex)
		{
			Console.Write(ex.ToString());
		}
	}
	
	
	public void SetRange(int value, int doEvents)
	{
		if (InvokeRequired)
		{
			IntPairCallback handler = new IntPairCallback(ApplyProgressValue);
			BeginInvoke(handler, new object[] { value, doEvents });
			return;
		}
		if (IsPcswmmThread())
		{
			ApplyProgressValue(value, doEvents);
		}
	}
	
	
	public void SetProgressValueSync(int value, int doEvents)
	{
		if (InvokeRequired)
		{
			IntPairCallback handler = new IntPairCallback(ApplyProgressValue);
			// Uses Invoke, so the caller's thread waits until the value has been applied on the UI
			// thread.
			Invoke(handler, new object[] { value, doEvents });
			return;
		}
		if (IsPcswmmThread())
		{
			ApplyProgressValue(value, doEvents);
		}
	}
	
	
	public void UpdateProgressTextAndValue(string text, int value)
	{
		if (InvokeRequired)
		{
			SetTextAndValueDelegate handler = new SetTextAndValueDelegate(ApplyProgressTextAndValue);
			BeginInvoke(handler, new object[] { text, value });
			return;
		}
		if (IsPcswmmThread())
		{
			ApplyProgressTextAndValue(text, value);
		}
	}
	
	
	private void ApplyProgressTextAndValue(string text, int value)
	{
		try
		{
			// The text is always updated, but the value follows the same strict Minimum/Maximum
			// rule as ApplyProgressValue, and a repaint follows without throttling.
			ProgressBar.Properties.Text = text;
			if (value > ProgressBar.Properties.Minimum && value < ProgressBar.Properties.Maximum)
			{
				ProgressBar.Properties.Value = value;
			}
			((Control)ProgressBar).Refresh();
		}
		catch (Exception ex)
		{
			Console.Write(ex.ToString());
		}
	}
	
	
	public void RefreshMapAfterUpdate()
	{
		if (InvokeRequired)
		{
			RefreshDelegate handler = new RefreshDelegate(RefreshLayersAndMap);
			// Synchronous, so the caller continues only after the gallery and map extent have been
			// refreshed.
			Invoke(handler, new object[0]);
			return;
		}
		if (IsPcswmmThread())
		{
			RefreshLayersAndMap();
		}
	}
	
	
	private void RefreshLayersAndMap()
	{
		// Refreshes the layer gallery, then recalculates the viewer's extent, then forces an
		// immediate repaint of the viewer.
		layerCtrl.gclass283_0.RefreshGallery();
		tgis_ViewerWnd_0.RecalcExtent();
		((Control)tgis_ViewerWnd_0).Update();
	}
	
	
	public void CloseBar()
	{
		if (InvokeRequired)
		{
			CloseBarDelegate handler = new CloseBarDelegate(HideProgressBar);
			BeginInvoke(handler, new object[0]);
			return;
		}
		if (IsPcswmmThread())
		{
			HideProgressBar();
		}
	}
	
	
	private void HideProgressBar()
	{
		try
		{
			if (ProgressBar != null)
			{
				// Sets the bar to full before hiding it and then back to 0, so the next
				// ShowProgress starts from an empty bar.
				ProgressBar.Properties.Value = ProgressBar.Properties.Maximum;
				((Control)ProgressBar).Visible = false;
				ProgressBar.Properties.ShowText = false;
				ProgressBar.Properties.Value = 0;
				// Detaching the bar from staProgress makes the next UpdateProgressBarIfChanged
				// call ShowProgress again.
				staProgress.Control = null;
				SetBusy(false);
				((Control)statusBar).Refresh();
				return;
			}
		}
		catch
		{
			// Any failure while hiding is swallowed, and a missing ProgressBar is a no-op.
			return;
		}
	}
	
	
	/// <summary>
	/// Returns the extent widened on one axis so that its aspect ratio matches bounds, keeping the
	/// centre fixed. It never shrinks the extent.
	/// </summary>
	internal TGIS_Extent FitExtentToAspect(TGIS_Extent extent, RectangleF bounds)
	{
		double width = extent.XMax - extent.XMin;
		double height = extent.YMax - extent.YMin;
		double scaledWidth = (double)bounds.Width * height / (double)bounds.Height;
		// Example: an extent 100 wide and 50 tall with 400x100 bounds gives scaledWidth 400*50/100
		// = 200 > 100. The half-width of 100 around a centre of 50 then gives X from -50 to 150.
		if (scaledWidth > width)
		{
			scaledWidth /= 2.0;
			double center = (extent.XMax + extent.XMin) / 2.0;
			extent.XMax = center + scaledWidth;
			extent.XMin = center - scaledWidth;
		}
		else
		{
			// Example: the same extent with 100x400 bounds gives scaledWidth 12.5, which is not
			// greater than 100. scaledHeight is then 100*400/100 = 400, so Y spans 200 on each
			// side of its centre.
			double scaledHeight = width * (double)bounds.Height / (double)bounds.Width;
			scaledHeight /= 2.0;
			double center = (extent.YMax + extent.YMin) / 2.0;
			extent.YMax = center + scaledHeight;
			extent.YMin = center - scaledHeight;
		}
		return extent;
	}
	
	
	internal bool IsAutoSaveBlocked()
	{
		// Returns true and shows a message only while an auto-save is running. Without a project
		// or gclass1_0 it never blocks.
		if (GetProject() != null && gclass1_0 != null)
		{
			if (IsAutoSaving)
			{
				FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("508"), MessageBoxIcon.Hand);
				return true;
			}
			return false;
		}
		else
		{
			return false;
		}
	}
	
	
	internal void StopAutoSaveTimer()
	{
		AutoSaveTimer.Enabled = false;
	}
	
	
	internal void RestartAutoSaveTimer()
	{
		if (GetProject() != null && gclass1_0 != null)
		{
			// 300000 ms is five minutes, the same lower limit that SetAutoSaveInterval enforces.
			// Smaller intervals leave the timer off.
			if (AutoSaveTimer.Interval >= 300000)
			{
				AutoSaveTimer.Enabled = true;
				return;
			}
			AutoSaveTimer.Enabled = false;
			return;
		}
		else
		{
			AutoSaveTimer.Enabled = false;
		}
	}
	
	
	private void AutoSaveTimer_Tick(object sender, EventArgs e)
	{
		try
		{
			// Saves only when every guard passes: there is a project and gclass1_0, the viewer is
			// enabled, no shape is being edited, the grid edit commits and no edits are pending. A
			// failed guard skips this tick.
			if (GetProject() != null && gclass1_0 != null)
			{
				if (((Control)tgis_ViewerWnd_0).Enabled)
				{
					if (tgis_ViewerWnd_0.Editor.CurrentShape == null)
					{
						if (GIStable.TryCommitGridEdit())
						{
							if (!HasPendingEdits())
							{
								// The timer is stopped while writing so that a slow save cannot
								// overlap the next tick.
								AutoSaveTimer.Enabled = false;
								IsAutoSaving = true;
								// The save is skipped when nothing has changed, unless ForceSave
								// is set.
								if (GetProject().HasChanged || ForceSave)
								{
									if (File.Exists(gclass1_0.TempFilePath))
									{
										try
										{
											// The previous temp file is rotated into
											// TempArchivePath, replacing any older archive, so one
											// earlier copy survives a failed write. A failed
											// rotation is logged and the save continues.
											if (File.Exists(gclass1_0.TempArchivePath))
											{
												File.Delete(gclass1_0.TempArchivePath);
											}
											File.Move(gclass1_0.TempFilePath, gclass1_0.TempArchivePath);
										}
										catch (Exception ex)
										{
											Console.Write(ex.ToString());
										}
									}
									// Writes the project to TempFilePath through SwmmInputWriter,
									// using the SWMM version stored in gclass1_0.
									new SwmmInputWriter(GetProject(), gclass1_0.swmmVersion).ShouldSkipLine(gclass1_0.TempFilePath);
								}
							}
						}
					}
				}
			}
		}
		catch (Exception ex)
		{
			Console.Write(ex.ToString());
		}
		finally
		{
			// Runs on every tick, including skipped ones and exceptions, so the timer is always
			// re-enabled here and IsAutoSaving is always cleared.
			AutoSaveTimer.Enabled = true;
			IsAutoSaving = false;
		}
	}
    
	
	internal void SetAutoSaveInterval(int minutes)
	{
		if (AutoSaveTimer != null)
		{
			AutoSaveTimer.Enabled = false;
			// Values under 5 leave the timer disabled and AutoSaveMinutes unchanged. For example,
			// 10 minutes gives an interval of 600000 ms.
			if (minutes >= 5)
			{
				AutoSaveMinutes = minutes;
				AutoSaveTimer.Interval = minutes * 60000;
				AutoSaveTimer.Enabled = true;
			}
		}
	}
    
	
	private void InitializeToolbars()
	{
		BackstageToggle = new BackStageButton();
		BackstageToggle.Click += BackstageToggle_Click;
		pnlTop.Height = LayoutHelpers.RowHeight;
		((Control)statusBar).Height = LayoutHelpers.RowHeight;
		// CreateToolbarPanel returns the host panel and sets tabStrip2 as its main tab strip. The
		// right strip, the notes toolbar, the left strip and the backstage toggle are then added
		// to that same host.
		SplitterPanelHost = FormMain.CreateToolbarPanel(out tabStrip2);
		((Control)SplitterPanelHost).Location = new Point(0, 0);
		((Control)SplitterPanelHost).Width = pnlTop.Width;
		((Control)SplitterPanelHost).Height = LayoutHelpers.RowHeight + 1;
		Controls.Add((Control)SplitterPanelHost);
		tabStrip2.Height = ((Control)SplitterPanelHost).Height;
		tabStrip2.Location = new Point(0, 0);
		tabStrip2.SelectionChanged += new TabStrip.TabChangedHandler(OnTopItemChanged);
		tabStrip2.MouseClick += TabStrip_MouseClick;
		gcontrol11_2 = new TabStrip();
		gcontrol11_2.MouseClick += TabStrip_MouseClick;
		gcontrol11_2.SelectionChanged += new TabStrip.TabChangedHandler(OnRightItemChanged);
		gcontrol11_2.Height = ((Control)SplitterPanelHost).Height;
		((Control)SplitterPanelHost).Controls.Add((Control)gcontrol11_2);
		gclass113_0 = new StyledToolbar
		{
			ShowBottomBorder = true
		};
		((Control)SplitterPanelHost).Controls.Add((Control)gclass113_0);
		AddNotesCommand = new NCommand();
		AddNotesCommand.Properties.ImageInfo.Image = PCSWMM.Properties.Resources.addNotes16;
		AddNotesCommand.Properties.TooltipHeading = false;
		gclass113_0.Commands.Add(AddNotesCommand);

		AddNotesCommand.Click += AddNotesCommand_Click;
		gcontrol11_0 = new TabStrip();
		gcontrol11_0.MouseClick += TabStrip_MouseClick;
		gcontrol11_0.SelectionChanged += new TabStrip.TabChangedHandler(OnLeftItemChanged);
		((Control)gcontrol11_0).Location = new Point(((Control)pnlLeft).Location.X, 0);
		((Control)gcontrol11_0).Height = ((Control)SplitterPanelHost).Height;
		((Control)SplitterPanelHost).Controls.Add((Control)gcontrol11_0);
		// Checks two map commands and copies ncommand_22's image onto ncommand_21.
		MapPanel.ncommand_15.Checked = true;
		MapPanel.ncommand_22.Checked = true;
		MapPanel.ncommand_21.Properties.ImageInfo.Image = MapPanel.ncommand_22.Properties.ImageInfo.Image;
		BackstageView = new Backstage(this);
		Controls.Add((Control)BackstageView);
		((Control)BackstageView).Location = new Point(-1, ((Control)SplitterPanelHost).Height - 1);
		BackstageView.VisibleChanged += BackstageView_VisibleChanged;
		IsToolsBrowserShown = AppHelpers.ReadRegistryBool(null, "General", "Show Tools Browser", true);
		RefreshToolsCommand();
		((Control)SplitterPanelHost).Controls.Add((Control)BackstageToggle);
		((Control)SplitterPanelHost).BringToFront();
		tabStrip2.BringToFront();
		gcontrol11_2.BringToFront();
		((Control)gclass113_0).BringToFront();
		gcontrol11_0.BringToFront();
		((Control)BackstageToggle).BringToFront();
		DraggableTab[] mainTabs = new DraggableTab[]
		{
			draggableTab1,
			draggableTab4,
			draggableTab3,
			draggableTab2,
			draggableTab7,
			draggableTab8,
			draggableTab5,
			draggableTab6
		};
		// Each main tab's content is pre-sized to pnlMain before it is first shown.
		for (int i = 0; i < mainTabs.Length; i++)
		{
			DraggableTab tab = mainTabs[i];
			((Control)tab.content).Size = ((Control)pnlMain).Size;
		}
		// The right strip holds draggableTab9 and draggableTab10 and opens on draggableTab9. The
		// left strip holds only draggableTab12.
		gcontrol11_2.AddTab(draggableTab9);
		gcontrol11_2.AddTab(draggableTab10);
		gcontrol11_2.SelectedTab = draggableTab9;
		gcontrol11_0.AddTab(draggableTab12);
		gcontrol11_0.SelectedTab = draggableTab12;
	}
	
	
	private void AddNotesCommand_Click(object sender, CommandEventArgs e)
	{
		NotesEditor notesEditor = null;
		try
		{
			// When MyPopup.CanActivate() refuses, the click does nothing.
			if (MyPopup.CanActivate())
			{
				NPopup npopup = CreatePopup(this);
				notesEditor = new NotesEditor();
				npopup.PlacementTarget = (Control)gclass113_0;
				// Right-aligns the popup with the form's client area. Example: a client width of
				// 1200, a toolbar at X 900 and an editor 250 wide give an offset of 1200 - 900 -
				// 250 + 1 = 51.
				int offsetX = ((Control)this).ClientSize.Width - ((Control)gclass113_0).Location.X - notesEditor.Width + 1;
				npopup.PlacementInfo.Offset = new NPoint((float)offsetX, -2f);
				npopup.HostedControl = (Control)notesEditor;
				npopup.Size = new NSize(notesEditor.Size);
				notesEditor.popup = npopup;
				NotesPanel.UpdateEditorCaption(notesEditor, false);
				npopup.Display();
				MyPopup.lastClickTime = DateTime.Now;
				// The note text, author and close result are read after Display returns and before
				// the editor and popup are disposed.
				string noteText = notesEditor.NotesText;
				string author = notesEditor.AuthorName;
				PopupCloseResult popupCloseResult = npopup.CloseResult;
				if (notesEditor.SaveRequested)
				{
					// An explicit save request counts as close result 1 whatever the popup
					// reported.
					popupCloseResult = (PopupCloseResult)1;
				}
				notesEditor.Dispose();
				// Nulling the editor stops the finally block from disposing it a second time; that
				// block only matters when an exception skipped the line above.
				notesEditor = null;
				((System.ComponentModel.Component)npopup).Dispose();
				npopup = null;
				// An empty note is never added, even when saved.
				if (popupCloseResult == (PopupCloseResult)1 && !string.IsNullOrEmpty(noteText))
				{
					NotesPanel.AddNote(noteText, author);
				}
			}
		}
		catch (Exception ex)
		{
			AppHelpers.ShowErrorDialog(ex, null);
		}
		finally
		{
			if (notesEditor != null)
			{
				notesEditor.Dispose();
			}
		}
	}
	
	
	private void LayoutRightDock()
	{
		if (gcontrol11_2 == null)
		{
			return;
		}
		// Aligns the right strip with the left edge of splitInner.Panel2, and makes it as wide as
		// the splitter plus pnlRight.
		gcontrol11_2.Location = new Point(((Control)this).ClientSize.Width - splitInner.Panel2.Width, 0);
		gcontrol11_2.Margin = 0;
		gcontrol11_2.Width = splitInner.SplitterWidth + ((Control)pnlRight).Width;
		((Control)gclass113_0).Location = new Point(gcontrol11_2.Location.X + draggableTab10.bounds.Right + 1, ((Control)SplitterPanelHost).Height - ((Control)gclass113_0).Height);
		((Control)gclass113_0).Refresh();
		gcontrol11_2.Refresh();
	}
	
	
	private void RefreshRightDock()
	{
		LayoutRightDock();
		((Control)pnlRight).Refresh();
	}
	
	
	private void BackstageView_VisibleChanged(object sender, EventArgs e)
	{
		TabStrip[] strips = new TabStrip[]
		{
			gcontrol11_0,
			tabStrip2,
			gcontrol11_2
		};
		for (int i = 0; i < strips.Length; i++)
		{
			TabStrip strip = strips[i];
			// While the backstage is visible, all three strips suppress their selection highlight.
			strip.SuppressHighlight = BackstageView.Visible;
			strip.Refresh();
		}
	}
	
	
	private void OnLeftItemChanged(TabStrip sender, DragEventArgs2 e)
	{
		// Switching tabs closes the backstage unless SuppressBackstageClose is set.
		if (BackstageView.Visible && !SuppressBackstageClose)
		{
			ShowRightDock();
		}
		DraggableTab tab = e.tab;
		if (tab != null)
		{
			pnlLeft.ShowControl(tab.content);
		}
	}
	
	
	private void OnRightItemChanged(TabStrip sender, DragEventArgs2 e)
	{
		if (BackstageView.Visible && !SuppressBackstageClose)
		{
			ShowRightDock();
		}
		DraggableTab tab = e.tab;
		if (tab != null)
		{
			bool isAttributesTab = false;
			// Both right tabs are recorded in gclass280_10, but only draggableTab9 triggers
			// attrCtrl.OnTabActivated, and only after its content is shown.
			if (tab == draggableTab9)
			{
				gclass280_10 = tab;
				isAttributesTab = true;
			}
			else if (tab == draggableTab10)
			{
				gclass280_10 = tab;
			}
			pnlRight.ShowControl(tab.content);
			if (isAttributesTab)
			{
				attrCtrl.OnTabActivated();
			}
		}
		((Control)gclass113_0).Visible = IsSwmmEngine() && tab != draggableTab10;
	}
	
	
	private void TabStrip_MouseClick(object sender, MouseEventArgs e)
	{
		if (BackstageView.Visible)
		{
			ShowRightDock();
		}
	}
	
	
	internal static ToolbarDecorator CreateToolbarPanel(out TabStrip tabStrip)
	{
		// The height comes from GetArrowAreaWidth with a floor of 26. For example, 20 becomes 26
		// and 30 stays 30.
		int minimumHeight = 26;
		ToolbarDecorator decorator = new ToolbarDecorator();
		((Control)decorator).Dock = DockStyle.None;
		decorator.SetAutoSizeEnabled(false);
		decorator.SetBorderVisible(true);
		ToolbarDecorator panel = decorator;
		tabStrip = new TabStrip();

		((Control)panel).Controls.Add((Control)tabStrip);

		int height = tabStrip.GetArrowAreaWidth();
		if (height < 26)
		{
			height = minimumHeight;
		}
		((Control)panel).Height = height;
		((Control)tabStrip).Height = ((Control)panel).Height;
		return panel;
	}
	
	
	private void OnTopItemChanged(TabStrip sender, DragEventArgs2 e)
	{
		if (BackstageView.Visible)
		{
			ShowRightDock();
		}
		DraggableTab tab = e.tab;
		if (tab != null)
		{
			pnlMain.ShowControl(tab.content);
			// Graph gets its internal tab reset each time its page is shown.
			if (tab.content == (Control)Graph)
			{
				Graph.ResetSelectedTab();
			}
		}

		if (tabStrip2.SelectedTab != null)
		{
			Control content = tabStrip2.SelectedTab.content;
			IListHost listHost = content as IListHost;
			if (listHost != null)
			{
				// For engines other than the three listed ReportSection values, the list is docked
				// and the project panel is hidden. For those three, the list is hosted with a
				// callback that shows the project panel when the content sits on this form, and is
				// docked at the left-panel width when it does not.
				ReportSection engine = GetEngine();
				if (engine != ReportSection.Value2 && engine != ReportSection.Value0 && engine != ReportSection.Value1)
				{
					// Docks the list two pixels past the left panel's client width.
					int xOffset = ((Control)pnlLeft).ClientSize.Width + 2;
					listHost.DockList(delegate
					{
						HideProjectPanel();
					}, xOffset);
				}
				else
				{
					if (content.TopLevelControl == this)
					{
						listHost.HostList(delegate
						{
							ShowProjectPanel();
						});
					}
					else
					{
						listHost.DockList(null, LeftPanelWidth());
					}
				}
				extraControl.Refresh();
				if (content == GIStable && tabStrip2.genum4_0 == ExportMode.Alternate)
				{
					GIStable.UpdateSwmmToolbar();
				}
			}
		}
	}
    
	
	private void RefreshTooltips()
	{
		// Shared suffix appended to every tab tooltip.
		string text = "<br/><br/>" + Localizer2.GetLocalizedString("718");
		BackstageToggle.Text = Localizer2.GetLocalizedString("509");
		draggableTab1.header = Localizer2.GetLocalizedString("471");
		// Each main tab gets a localized header, then a tooltip made of the bold header and a
		// description wrapped in the tooltip font, followed by the suffix.
		draggableTab1.Tooltips = TaskDialog.WrapWithFont(string.Format("<b>{0}</b><br/><br/>", draggableTab1.header) + Localizer2.GetLocalizedString("510")) + text;
		draggableTab4.header = Localizer2.GetLocalizedString("472");
		draggableTab4.Tooltips = TaskDialog.WrapWithFont(string.Format("<b>{0}</b><br/><br/>", draggableTab4.header) + Localizer2.GetLocalizedString("511")) + text;
		draggableTab2.header = Localizer2.GetLocalizedString("475");
		draggableTab2.Tooltips = TaskDialog.WrapWithFont(string.Format("<b>{0}</b><br/><br/>", draggableTab2.header) + Localizer2.GetLocalizedString("512")) + text;
		draggableTab3.header = Localizer2.GetLocalizedString("473");
		draggableTab3.Tooltips = TaskDialog.WrapWithFont(string.Format("<b>{0}</b><br/><br/>", draggableTab3.header) + Localizer2.GetLocalizedString("513")) + text;
		draggableTab7.header = Localizer2.GetLocalizedString("474");
		draggableTab7.Tooltips = TaskDialog.WrapWithFont(string.Format("<b>{0}</b><br/><br/>", draggableTab7.header) + Localizer2.GetLocalizedString("514")) + text;
		draggableTab8.header = Localizer2.GetLocalizedString("239");
		draggableTab8.Tooltips = TaskDialog.WrapWithFont(string.Format("<b>{0}</b><br/><br/>", draggableTab8.header) + Localizer2.GetLocalizedString("515")) + text;
		draggableTab5.header = Localizer2.GetLocalizedString("478");
		draggableTab5.Tooltips = TaskDialog.WrapWithFont(string.Format("<b>{0}</b><br/><br/>", draggableTab5.header) + Localizer2.GetLocalizedString("516")) + text;
		draggableTab6.header = Localizer2.GetLocalizedString("10248");
		draggableTab6.Tooltips = TaskDialog.WrapWithFont(string.Format("<b>{0}</b><br/><br/>", draggableTab6.header) + Localizer2.GetLocalizedString("10631")) + text;
		// Headers change the tab widths, so the bounds must be recalculated after they are set.
		tabStrip2.UpdateTabBounds();
		draggableTab12.header = Localizer2.GetLocalizedString("5630");
		draggableTab9.header = Localizer2.GetLocalizedString("477");
		// For the right-hand tabs only the bold header is wrapped; the description and suffix are
		// appended outside WrapWithFont.
		draggableTab9.Tooltips = TaskDialog.WrapWithFont(string.Format("<b>{0}</b><br/><br/>", draggableTab9.header)) + Localizer2.GetLocalizedString("10111") + text;
		draggableTab10.header = Localizer2.GetLocalizedString("8884");
		draggableTab10.Tooltips = TaskDialog.WrapWithFont(string.Format("<b>{0}</b><br/><br/>", draggableTab10.header)) + Localizer2.GetLocalizedString("10112") + text;
		AddNotesCommand.Properties.Text = Localizer2.GetLocalizedString("8885");
		AddNotesCommand.Properties.TooltipText = TaskDialog.WrapWithFont(string.Format("<b>{0}</b><br/><br/>", AddNotesCommand.Properties.Text) + Localizer2.GetLocalizedString("8886"));
		gcontrol11_0.UpdateTabBounds();
		gcontrol11_2.UpdateTabBounds();
		StatusButtonPrimary.Tooltip.ContentText = Localizer2.GetLocalizedString("479");
		StatusButtonSecondary.Tooltip.ContentText = Localizer2.GetLocalizedString("480");
		StatusButtonTertiary.Tooltip.ContentText = Localizer2.GetLocalizedString("481");
		TooltipHelper.UpdateCommandTexts();
		((Control)BackstageToggle).Width = Math.Max(((Control)BackstageToggle).Width, AppHelpers.GetControlTextWidth(BackstageToggle));
		// The left strip starts after the toggle. Example: with ControlGap 9 the margin is the
		// toggle's right edge + 3 - 1.
		gcontrol11_0.Margin = ((Control)BackstageToggle).Bounds.Right + LayoutHelpers.ControlGap / 3 - 1;
	}
    
	
	private void BackstageToggle_Click(object sender, EventArgs e)
	{
		OpenBackstage(false);
	}
    
	
	internal void ShowRightDock()
	{
		BackstageView.HideBackstage();
		((Control)BackstageToggle).Refresh();
		gcontrol11_2.Visible = true;
		((Control)gclass113_0).Visible = (IsSwmmEngine() && gclass1_0 != null && gcontrol11_2.SelectedTab == draggableTab9);
		((Control)pnlLeft).Refresh();
	}
	
	
	internal bool BackstageVisible()
	{
		return BackstageView.Visible;
	}
	
	
	/// <summary>
	/// Reverses ShowRightDock: the backstage is shown above everything, and the right strip and
	/// notes toolbar are hidden. The option is passed on to RefreshOnUiThread.
	/// </summary>
	internal void OpenBackstage(bool option = false)
	{
		BackstageView.BringToFront();
		BackstageView.Visible = true;
		gcontrol11_2.Visible = false;
		((Control)gclass113_0).Visible = false;
		BackstageView.Refresh();
		BackstageView.RefreshOnUiThread(option);
	}
	
	
	internal void ShowDefaultsDialog()
	{
		try
		{
			if (GetProject() != null)
			{
				FormDefaults formDefaults = new FormDefaults(this);
				formDefaults.ShowDialog();
				formDefaults.Dispose();
				// Refreshes the view after the defaults dialog closes.
				RefreshCurrentView();
			}
		}
		catch (Exception ex)
		{
			AppHelpers.ShowErrorDialog(ex, null);
		}
	}
    
	
	internal void ShowActivationDialog()
	{
		try
		{
			ShowRightDock();
			Activation activation = new Activation(true);
			activation.Owner = this;
			activation.ShowDialog();
			// The update-check flag is set before the expiry check, which can clear it again.
			Help.UpdateCheckPending = true;
			ShowSupportExpiryIfNeeded();
			activation.Dispose();
		}
		catch (Exception ex)
		{
			AppHelpers.ShowErrorDialog(ex, null);
		}
	}
    
	
	internal void ShowSupportExpiryIfNeeded()
	{
		// The expiry warning is handled once and its flag is cleared. With a license key the
		// subscription page opens in the backstage; without one a SupportExpires dialog is shown.
		if (SupportExpires.ExpiryWarningShown)
		{
			SupportExpires.ExpiryWarningShown = false;
			if (Help.HasLicenseKey())
			{
				BackstageView.BringToFront();
				BackstageView.Visible = true;
				Help.UpdateCheckPending = false;
				BackstageView.ShowHelpTopic(Help.GetSubscriptionUrl());
				return;
			}
			SupportExpires supportExpires = new SupportExpires();
			supportExpires.ShowDialog();
			supportExpires.Dispose();
		}
	}
	
	
	internal void OpenProjectDialog()
	{
		string text = null;
		OpenFileDialog openFileDialog = new OpenFileDialog();
		try
		{
			openFileDialog.Filter = BuildOpenFileFilter();
			openFileDialog.InitialDirectory = StatusText2;
			openFileDialog.Title = Localizer2.GetLocalizedString("542");
			if (openFileDialog.ShowDialog(this) == DialogResult.OK)
			{
				text = openFileDialog.FileName;
				// The dialog is disposed early and nulled, so the finally block only disposes it
				// on the cancel and exception paths.
				openFileDialog.Dispose();
				openFileDialog = null;
				// A .net file may be redirected to its .inp path. A false result ends the open
				// without closing the current project.
				if (!ConvertLegacyFileIfNeeded(ref text))
				{
					return;
				}
				string directoryName = Path.GetDirectoryName(text);
				// The folder is written to the registry only when it differs from the last one
				// used.
				if (directoryName != StatusText2)
				{
					StatusText2 = directoryName;
					AppHelpers.WriteRegistryString(null, "General", "Open Project Folder", StatusText2);
				}
				// Opens the project only when CloseProjectInternal has closed the current one and
				// returned true.
				if (CloseProjectInternal(true, false, true, true, false, text))
				{
					ShowRightDock();
					OpenProject(text);
				}
			}
		}
		catch (Exception ex)
		{
			AppHelpers.ShowErrorDialog(ex, null);
		}
		finally
		{
			if (openFileDialog != null)
			{
				openFileDialog.Dispose();
			}
		}
	}
    
	
	private bool ConvertLegacyFileIfNeeded(ref string path)
	{
		string extension = Path.GetExtension(path);
		// The extension check ignores case through ToLower. Other extensions pass through
		// unchanged and return true.
		if (extension != null && extension.ToLower() == ".net")
		{
			string text = Path.ChangeExtension(path, ".inp");
			if (File.Exists(text))
			{
				int choice = this.PromptOpenInpFile(text);
				// An existing sibling .inp is used only when the prompt returns 1. Any other
				// choice cancels the open.
				if (choice == 1)
				{
					path = text;
					return true;
				}
				return false;
			}
			else
			{
				if (this.ConvertNetToInp(path))
				{
					path = text;
					return true;
				}
				return false;
			}
		}
		return true;
	}
	
	
	private int PromptOpenInpFile(string path)
	{
		TaskDialog dialog = new TaskDialog(this);
		string caption = Localizer2.GetLocalizedString("604");
		string description = Localizer2.GetLocalizedString("9518");
		dialog.AddButtonWithDetail(1, PCSWMM.Properties.Resources.greenCheckMark48, caption, description);
		caption = Localizer2.GetLocalizedString("32");
		description = Localizer2.GetLocalizedString("2572");
		dialog.AddButtonWithDetail(2, PCSWMM.Properties.Resources.CancelOpen, caption, description);
		caption = Localizer2.GetLocalizedString("542");
		description = Localizer2.GetLocalizedString("2114");
		dialog.ConfigureDialogWithDetails(caption, description, path, (TaskDialogButtons)0, 0);
		return dialog.ShowDialog();
	}
	
	
	private bool ConvertNetToInp(string path)
	{
		InputFileConverter converter = new InputFileConverter();
		if (converter.LoadFile(path) == 0)
		{
			string text = Path.ChangeExtension(path, ".inp");
			// Writes the converted project with the SWMM5_2_4 writer, then judges success only by
			// whether the .inp file exists afterwards. A nonzero LoadFile result returns false
			// without writing.
			converter.GetProject().CreateInputWriter(SwmmVersions.SwmmVersion.SWMM5_2_4).ShouldSkipLine(text);
			return File.Exists(text);
		}
		return false;
	}
	
	
	private string BuildOpenFileFilter()
	{
		string text;
		if (FormMain.IsNetworkLoaded)
		{
			text = Localizer2.GetLocalizedString("517");
		}
		else
		{
			text = Localizer2.GetLocalizedString("518");
		}
		string inpPattern = "*.inp;";
		// Adds "*.net;" directly after the first "*.inp;". For example, "A|*.inp;*.ini" becomes
		// "A|*.inp;*.net;*.ini". Nothing is added when the pattern is missing or is the first
		// thing in the string.
		int index = text.IndexOf(inpPattern);
		if (index > 0)
		{
			index += inpPattern.Length;
			string rest = text.Substring(index);
			text = text.Substring(0, index) + "*.net;" + rest;
		}
		return text;
	}
    
	
	public bool IsReady2()
	{
		return IsReady;
	}
}
