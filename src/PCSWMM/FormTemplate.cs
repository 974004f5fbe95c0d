/*
 * Edits a print-page layout: the Shown handler builds a hidden PrintPage that holds the page
 * objects and a PageCanvas that draws it, and the edit commands and shortcuts act on printPage and
 * then refresh the command states. CdCommand toggles recording of a video. When a map or profile
 * is on the page, a frame-stepping delegate is stored in objectFilter or templateFilter, and a 50
 * ms timer calls it with a rising frame count, drawing and capturing each frame until the delegate
 * returns false. Closing saves the window placement, the gallery order and the recent-template
 * list into the opened session INI files. Static helpers read and write those INI sections and
 * build the template gallery list.
 */
using PCSWMM;
	using Nevron.GraphicsCore;
	using Nevron.UI.WinForm.Controls;
	using Nevron.UI.WinForm.Docking;
	using PCSWMM.Print;
	using PCSWMM.Properties;
	using PCSWMM.Scripts;
	using System;
	using System.Collections.Generic;
	using System.Drawing;
	using System.Drawing.Printing;
	using System.IO;
	using System.Runtime.CompilerServices;
	using System.Text;
	using System.Windows.Forms;
	using TatukGIS.NDK;

	public partial class FormTemplate : Form, INamedLayer
	{

		/// <summary>
		/// Acts as a toggle. While CdCommand is checked, recording is in progress: this unchecks
		/// it, stops the timer and has the player build the video. Otherwise it prepares a new
		/// recording. The timer tick also calls it with null arguments to end a recording, which
		/// relies on CdCommand still being checked at that point.
		/// </summary>
		private void CdCommand_Click(object sender, Nevron.UI.WinForm.Controls.CommandEventArgs e)
		{
			if (this.CdCommand.Checked)
			{
				this.CdCommand.Checked = false;
				this.resizeTimer.Stop();
				this.videoPlayer.CreateVideo();
				// A non-null objectFilter means the map animation was driving the frames, so the
				// map's ncommand_37 is checked again as part of ending the run.
				if (this.objectFilter != null)
				{
					this.mainForm.MapPanel.ncommand_37.Checked = true;
					this.mainForm.ToggleMeasureMode(false);
				}
				return;
			}
			// Both steppers are cleared before the scan so a previous recording's delegates cannot
			// carry over; the scan below sets them again from the object types it finds.
			this.objectFilter = (this.templateFilter = null);
			bool flag = false;
			try
			{
				// Collects every map, profile and graph on the page and clears the selection of
				// each one; any other control type is ignored.
				List<Control> lcontrol = new List<Control>();
				foreach (Control control in this.printPage.Controls)
				{
					PrintableMap map = control as PrintableMap;
					if (map != null)
					{
						map.IsSelected = false;
						this.objectFilter = new Func<int, bool>(this.mainForm.MapPanel.method_165);
						flag = true;
						lcontrol.Add(control);
					}
					else
					{
						ProfileObject profile = control as ProfileObject;
						if (profile != null)
						{
							profile.IsSelected = false;
							this.templateFilter = new Func<int, bool>(this.mainForm.HydraulicPanel.TrySetAnimateFrame);
							lcontrol.Add(control);
						}
						else
						{
							GraphObject graph = control as GraphObject;
							if (graph != null)
							{
								graph.IsSelected = false;
								lcontrol.Add(control);
							}
						}
					}
				}
				// With no recordable object on the page, only a localized message is shown and
				// nothing is recorded.
				if (lcontrol.Count == 0)
				{
					FormMessage.ShowTextWithCaptionAndIcon(Localizer2.GetLocalizedString("10932"), this.Text, MessageBoxIcon.Hand);
				}
				else
				{
					if (flag)
					{
						// The same check runs before and after the popup, so video setup opens
						// only if the ModelBridge state has changed by the time the popup returns.
						if (!this.mainForm.ModelBridge.IsModified())
						{
							MapControl.ShowAnimatePopup(this, this.CdCommand);
						}
						if (!this.mainForm.ModelBridge.IsModified())
						{
							return;
						}
						if (!this.mainForm.MapPanel.bool_1)
						{
							this.mainForm.MapPanel.ncommand_37.Checked = false;
							this.mainForm.ToggleMeasureMode(false);
						}
					}
					// OpenVideoSetup receives this form twice along with the player and the
					// canvas; this form's INamedLayer.Invalidate is what calls StartRecording.
					ProfileView.OpenVideoSetup(this, this, this.videoPlayer, this.pageCanvas);
				}
			}
			catch (Exception ex)
			{
				AppHelpers.ShowErrorDialog(ex, null);
			}
		}

		/// <summary>
		/// Sets Name and Text to the same localized base title, then appends the subtitle to Text
		/// only. For example, subtitle "X" gives the Text "Base - X" while Name stays "Base".
		/// </summary>
		public void SetTitle(string subtitle)
		{
			this.Text = (base.Name = Localizer2.GetLocalizedString("5689"));
			if (!string.IsNullOrEmpty(subtitle))
			{
				this.Text = this.Text + " - " + subtitle;
			}
		}

		/// <summary>
		/// Has no body, so the bounds forwarded by INamedLayer.SetLayerBounds have no effect on
		/// this form.
		/// </summary>
		public void OnViewChanged(int left, int top, int width, int height, TGIS_Extent extent)
		{
		}

		void INamedLayer.SetLayerBounds(int left, int top, int width, int height, TGIS_Extent extent)
		{
			this.OnViewChanged(left, top, width, height, extent);
		}

		/// <summary>
		/// The frames left in the animation that drives the recording: the map's when the map
		/// animation steps it, else the profile's; 0 when neither does.
		/// </summary>
		int INamedLayer.GetLayerIndex()
		{
			if (this.objectFilter != null)
			{
				return ((INamedLayer)this.mainForm.MapPanel).GetLayerIndex();
			}
			if (this.templateFilter != null)
			{
				return this.mainForm.HydraulicPanel.GetLayerIndex();
			}
			return 0;
		}

		/// <summary>
		/// Order: the timer starts, which resets the frame count to 0, and CdCommand is checked so
		/// that each tick captures a frame. The WinForms timer ticks on the UI thread, so no tick
		/// can run before this method returns.
		/// </summary>
		public void StartRecording()
		{
			this.StartRecordingTimer();
			this.CdCommand.Checked = true;
			this.videoPlayer.StartRecording();
			this.videoPlayer.ShowSelectionOverlay();
		}

		/// <summary>
		/// Through the INamedLayer interface, invalidating this layer starts a recording.
		/// </summary>
		void INamedLayer.Invalidate()
		{
			this.StartRecording();
		}

		/// <summary>
		/// The timer is created once and then reused, and its Tick handler is attached only at
		/// creation, so restarting never doubles the handler. Setting retryCount to 0 makes the
		/// first tick pass frame number 1.
		/// </summary>
		private void StartRecordingTimer()
		{
			if (this.resizeTimer == null)
			{
				this.resizeTimer = new System.Windows.Forms.Timer();
				this.resizeTimer.Interval = 50;
				this.resizeTimer.Tick += new EventHandler(this.resizeTimer_Tick);
			}
			this.resizeTimer.Start();
			this.retryCount = 0;
			this.isResizing = false;
		}

		/// <summary>
		/// Does anything only while the player is recording. isResizing stops a tick from starting
		/// while another is still running, and every exit path resets it.
		/// </summary>
		private void resizeTimer_Tick(object sender, EventArgs e)
		{
			if (this.videoPlayer != null && this.videoPlayer.IsRecording)
			{
				if (this.isResizing)
				{
					return;
				}
				this.isResizing = true;
				if (this.IsDisposed)
				{
					this.resizeTimer.Stop();
					this.isResizing = false;
					return;
				}
				// The count is increased before the steppers are called, so frames are numbered 1,
				// 2, 3 and so on.
				this.retryCount++;
				// The map stepper is checked first. When both steppers are set, both must return
				// true for a frame to be drawn, and the first false ends the recording through
				// CdCommand_Click.
				if (this.objectFilter != null && !this.objectFilter(this.retryCount))
				{
					this.resizeTimer.Stop();
					this.CdCommand_Click(null, null);
					this.isResizing = false;
					return;
				}
				if (this.templateFilter != null && !this.templateFilter(this.retryCount))
				{
					this.resizeTimer.Stop();
					this.CdCommand_Click(null, null);
					this.isResizing = false;
					return;
				}
				// The Graphics object comes from the canvas handle and is disposed by the using
				// block. A frame is captured only while CdCommand is still checked.
				this.pageCanvas.ResetToggles();
				using (Graphics graphics = Graphics.FromHwnd(this.pageCanvas.Handle))
				{
					this.videoPlayer.DrawRegionFrame(graphics);
				}
				if (this.CdCommand.Checked)
				{
					this.videoPlayer.CaptureFrame();
				}
				this.isResizing = false;
			}
		}

		/// <summary>
		/// Places the two separators just left of editBar and of deleteBar, or of clipboardBar when
		/// deleteBar is hidden in the compact layout. Their height is editBar's height minus 9 and
		/// their top is fixed at 4. Only separatorTop is checked for null; separatorBottom is
		/// assumed to exist with it.
		/// </summary>
		private void pnlToolbar_Paint(object sender, PaintEventArgs e)
		{
			if (this.separatorTop != null)
			{
				this.separatorBottom.Height = (this.separatorTop.Height = this.editBar.Height - 9);
				int separatorLeft = this.editBar.Location.X - this.separatorTop.Width;
				// A separator's Location is assigned only when its X position differs.
				if (separatorLeft != this.separatorTop.Location.X)
				{
					this.separatorTop.Location = new Point(separatorLeft, 4);
				}
				if (this.deleteBar.Visible)
				{
					separatorLeft = this.deleteBar.Location.X - this.separatorBottom.Width;
				}
				else
				{
					separatorLeft = this.clipboardBar.Location.X - this.separatorBottom.Width;
				}
				if (separatorLeft != this.separatorBottom.Location.X)
				{
					this.separatorBottom.Location = new Point(separatorLeft, 4);
				}
			}
		}

		private void DeleteCommand_Click(object sender, CommandEventArgs e)
		{
			this.DeleteSelectedObjects(false);
			this.UpdateCommandStates();
		}

		private void CutCommand_Click(object sender, Nevron.UI.WinForm.Controls.CommandEventArgs e)
		{
			// Deletion happens only when CopyToClipboard returns true, so a failed copy leaves the
			// objects in place.
			if (this.printPage.CopyToClipboard())
			{
				this.DeleteSelectedObjects(true);
			}
			this.UpdateCommandStates();
		}

		private void CopyEditCommand_Click(object sender, CommandEventArgs e)
		{
			this.printPage.CopyToClipboard();
			this.UpdateCommandStates();
		}

		private void PasteCommand_Click(object sender, Nevron.UI.WinForm.Controls.CommandEventArgs e)
		{
			// Paste first leaves edit mode and clears the selection, unlike the Ctrl+V path in
			// FormTemplate_KeyDown.
			if (this.EditModeCommand.Checked)
			{
				this.SetSelectMode();
			}
			this.SelectObject(null);
			this.printPage.PasteFromClipboard();
			this.UpdateCommandStates();
		}

		/// <summary>
		/// Tab during text editing returns false so that it is not handled as dialog navigation.
		/// The base processing runs for every other key before the arrow-key nudge.
		/// </summary>
		protected override bool ProcessDialogKey(Keys keyData)
		{
			if (this.pageCanvas.IsTextEditing && keyData == Keys.Tab)
			{
				return false;
			}
			bool result = base.ProcessDialogKey(keyData);
			if (this.pageCanvas == null || this.printPage == null)
			{
				return result;
			}
			if (keyData != Keys.Up && keyData != Keys.Left && keyData != Keys.Down && keyData != Keys.Right)
			{
				return result;
			}
			float step = (keyData == Keys.Up || keyData == Keys.Left) ? -1f : 1f;
			if (this.pageCanvas.IsTextEditing)
			{
				return false;
			}
			// Arrow-key nudging is skipped while SelectModeCommand is checked, as well as during
			// text editing.
			if (this.SelectModeCommand.Checked)
			{
				return false;
			}
			List<TPrintObject> selected = this.printPage.GetSelectedObjects();
			// One screen pixel is converted to page units. SourceRect/ViewRect height gives source
			// pixels per view pixel, dividing by DPI gives inches, and SI multiplies by 25.4 for
			// millimetres. For example, a source height of 1100, a view height of 550 and a DPI of
			// 100 give 0.02 in, or 0.508 mm.
			step = step * this.pageCanvas.SourceRect.Height / (float)this.pageCanvas.ViewRect.Height;
			step /= (float)this.printPage.DPI;
			if (this.printPage.GetUnitSystem() == FieldCatalog.TUnitSystem.SI)
			{
				step *= 25.4f;
			}
			bool moved = false;
			if (keyData == Keys.Up || keyData == Keys.Down)
			{
				for (int i = 0; i < selected.Count; i++)
				{
					TPrintObject tprintObject = selected[i];
					if (tprintObject != null)
					{
						// Up and Left use a step of -1, so Up lowers Y and Left lowers X. Each
						// object's bounds are recomputed after its location changes.
						tprintObject.SetRealLoc = new FloatPoint(tprintObject.RealLocation.X, tprintObject.RealLocation.Y + step);
						tprintObject.UpdateBounds();
						moved = true;
					}
				}
			}
			else
			{
				for (int j = 0; j < selected.Count; j++)
				{
					TPrintObject tprintObject2 = selected[j];
					if (tprintObject2 != null)
					{
						tprintObject2.SetRealLoc = new FloatPoint(tprintObject2.RealLocation.X + step, tprintObject2.RealLocation.Y);
						tprintObject2.UpdateBounds();
						moved = true;
					}
				}
			}
			// The grid, the page image and the dirty flag are refreshed only when at least one
			// non-null object moved.
			if (moved)
			{
				this.propGrid.Refresh();
				this.pageCanvas.InvalidatePageImage();
				this.printPage.MarkDirty();
			}
			return result;
		}

		private void FormTemplate_FormClosing(object sender, FormClosingEventArgs e)
		{
			try
			{
				// The placement goes into static fields shared by every instance. It is saved
				// before ConfirmClose, so it is kept even if the close is then cancelled.
				if (this.WindowState != FormWindowState.Minimized)
				{
					FormTemplate.windowLocation = base.Location;
					FormTemplate.windowSize = base.Size;
					FormTemplate.windowState = this.WindowState;
				}
				// When ConfirmClose returns false, the close is cancelled and none of the later
				// cleanup runs.
				if (this.printPage != null && !this.printPage.ConfirmClose())
				{
					e.Cancel = true;
					return;
				}
				// A TScale may be attached to the Tag of the Cursor stored in ScaleCommand's Tag,
				// and it is disposed here.
				Cursor cursor = this.ScaleCommand.Properties.Tag as Cursor;
				if (cursor != null)
				{
					TScale tscale = cursor.Tag as TScale;
					if (tscale != null)
					{
						tscale.Dispose();
						tscale = null;
					}
				}
				// The template added to the recent list in FormTemplate_Shown is removed before
				// that list is written out below.
				if (this.currentTemplateName != null)
				{
					this.mainForm.GetRecentFiles().Remove(this.currentTemplateName);
				}
				// The gallery order is written once closing goes ahead.
				FormTemplate.WriteFileNames(this.fileItems, new Func<string>(this.GetOrderFilePath));
				// In each opened INI file, the section is deleted first and then rewritten with
				// keys TemplateKey+0, TemplateKey+1 and so on, so no stale higher-numbered keys
				// survive from a longer list.
				List<string> openedPaths = FormTemplate.GetOpenedFilePaths();
				for (int i = 0; i < openedPaths.Count; i++)
				{
					IniFile iniFile = new IniFile(openedPaths[i]);
					iniFile.DeleteSection(FormTemplate.templatesFolder);
					for (int j = 0; j < this.mainForm.GetRecentFiles().Count; j++)
					{
						iniFile.WriteSetting(FormTemplate.templatesFolder, FormTemplate.TemplateKey + j.ToString(), this.mainForm.GetRecentFiles()[j]);
					}
				}
				PrintableMap.RestoreSharedMap();
				PrintableMap.RestoreSharedView();
			}
			catch (Exception ex)
			{
				AppHelpers.ShowErrorDialog(ex, null);
			}
		}

		/// <summary>
		/// Uses three mutually exclusive cases and returns an empty list when none applies. Each
		/// path is added only if the file exists.
		/// </summary>
		internal static List<string> GetOpenedFilePaths()
		{
			FormMain formMain = AppContext.MainForm;
			List<string> list = new List<string>();
			if ((formMain.IsSwmmEngine() || formMain.IsEpanetEngine()) && formMain.gclass1_0 != null)
			{
				if (File.Exists(formMain.gclass1_0.string_107))
				{
					list.Add(formMain.gclass1_0.string_107);
				}
				// Sub-entries of list_0 are added unless they match the main path, compared
				// case-insensitively after trimming. Duplicates among the sub-entries themselves
				// are not filtered.
				for (int i = 0; i < formMain.gclass1_0.list_0.Count; i++)
				{
					if (!AppHelpers.EqualsIgnoreCaseTrimmed(formMain.gclass1_0.list_0[i].gclass1_0.string_107, formMain.gclass1_0.string_107) && File.Exists(formMain.gclass1_0.list_0[i].gclass1_0.string_107))
					{
						list.Add(formMain.gclass1_0.list_0[i].gclass1_0.string_107);
					}
				}
			}
			else if (formMain.radarDataManager != null && formMain.radarDataManager.HasShapeFile())
			{
				if (File.Exists(formMain.radarDataManager.OutputPath))
				{
					list.Add(formMain.radarDataManager.OutputPath);
				}
			}
			else if (formMain.gclass1_0 != null && formMain.gclass1_0.bool_7 && File.Exists(formMain.gclass1_0.string_107))
			{
				list.Add(formMain.gclass1_0.string_107);
			}
			return list;
		}

		/// <summary>
		/// Writes one item name per line. When the list is null or empty, getPath is never called
		/// and the existing file is left untouched. Any exception is swallowed.
		/// </summary>
		internal static void WriteFileNames(List<IFileItem> items, Func<string> getPath)
		{
			try
			{
				if (items != null && items.Count > 0)
				{
					StringBuilder stringBuilder = new StringBuilder();
					for (int i = 0; i < items.Count; i++)
					{
						stringBuilder.AppendLine(items[i].Name);
					}
					File.WriteAllText(getPath(), stringBuilder.ToString());
				}
			}
			catch
			{
			}
		}

		public static void LoadSessionFile(FormMain form, string fileName)
		{
			if (form == null)
			{
				return;
			}
			// Both lists are cleared before the file checks, so a null, empty or missing file name
			// leaves them empty.
			form.GetRecentFiles().Clear();
			form.GetRecentProjects().Clear();
			if (string.IsNullOrEmpty(fileName))
			{
				return;
			}
			if (!File.Exists(fileName))
			{
				return;
			}
			IniFile iniFile = new IniFile(fileName);
			// The templates section fills the recent files and the "Scripts" section fills the
			// recent projects.
			FormTemplate.ReadConfigSection(iniFile, FormTemplate.templatesFolder, form.GetRecentFiles());
			FormTemplate.ReadConfigSection(iniFile, "Scripts", form.GetRecentProjects());
		}

		/// <summary>
		/// Keeps the text after the first '=' of each line and ignores the key, so values keep the
		/// file's order. For example, "Template0=Page A" yields "Page A", while "=x", "k=" and
		/// lines without '=' are skipped. Values are appended with no check for duplicates.
		/// </summary>
		private static void ReadConfigSection(IniFile iniFile, string section, List<string> values)
		{
			List<string> lines = iniFile.ReadSectionLines(section, 327670L);
			if (lines == null || lines.Count == 0)
			{
				return;
			}
			for (int i = 0; i < lines.Count; i++)
			{
				if (!string.IsNullOrEmpty(lines[i]))
				{
					int equalsIndex = lines[i].IndexOf('=');
					if (equalsIndex > 0)
					{
						string value = lines[i].Substring(equalsIndex + 1);
						if (!string.IsNullOrEmpty(value))
						{
							values.Add(value);
						}
					}
				}
			}
		}

		/// <summary>
		/// Writes only into a file that already exists; it never creates one. The section is
		/// deleted before rewriting so that no keys from a longer earlier list remain.
		/// </summary>
		public static void SaveSessionFile(FormMain form, string fileName)
		{
			if (form == null)
			{
				return;
			}
			if (string.IsNullOrEmpty(fileName))
			{
				return;
			}
			if (!File.Exists(fileName))
			{
				return;
			}
			IniFile iniFile = new IniFile(fileName);
			iniFile.DeleteSection(FormTemplate.templatesFolder);
			for (int i = 0; i < form.GetRecentFiles().Count; i++)
			{
				iniFile.WriteSetting(FormTemplate.templatesFolder, FormTemplate.TemplateKey + i.ToString(), form.GetRecentFiles()[i]);
			}
			FormScripts.SaveScriptList(form, iniFile);
		}

		/// <summary>
		/// Every shortcut is ignored while text is being edited on the canvas. Delete acts only
		/// when the canvas or the object panel has focus.
		/// </summary>
		private void FormTemplate_KeyDown(object sender, KeyEventArgs e)
		{
			if (this.pageCanvas.IsTextEditing)
			{
				return;
			}
			if (e.KeyCode == Keys.Delete)
			{
				if (this.pageCanvas.ContainsFocus || this.pnlObjects.ContainsFocus)
				{
					this.DeleteSelectedObjects(false);
					return;
				}
			}
			else if (e.KeyCode == Keys.Escape)
			{
				// With the default cursor and edit mode off, Escape clears the selection and
				// selects the page itself, but only in select mode. With another cursor or in edit
				// mode, Escape returns to select mode instead.
				if (this.pageCanvas.Cursor == Cursors.Default && !this.EditModeCommand.Checked)
				{
					if (this.IsSelectModeChecked())
					{
						this.printPage.ClearSelection();
						this.SelectObject(this.printPage);
						this.RebuildObjectList();
						this.pageCanvas.ResumeRefresh();
						this.UpdateCommandStates();
						return;
					}
				}
				else
				{
					this.SetSelectMode();
					this.pageCanvas.Refresh();
				}
			}
			else
			{
				if (e.KeyCode == Keys.A && e.Modifiers == Keys.Control)
				{
					// Ctrl+A, X, C and V are left alone while the property grid has focus, so the
					// grid's own text editing keeps those keys.
					if (this.propGrid.ContainsFocus)
					{
						return;
					}
					this.printPage.SelectAll();
					this.UpdateProperties(true);
					this.pageCanvas.Focus();
					return;
				}
				else
				{
					if (e.KeyCode == Keys.X && e.Modifiers == Keys.Control)
					{
						if (this.propGrid.ContainsFocus)
						{
							return;
						}
						if (this.printPage.CopyToClipboard())
						{
							this.DeleteSelectedObjects(true);
						}
						this.UpdateCommandStates();
						return;
					}
					else if (e.KeyCode == Keys.C && e.Modifiers == Keys.Control)
					{
						if (this.propGrid.ContainsFocus)
						{
							return;
						}
						this.printPage.CopyToClipboard();
						this.UpdateCommandStates();
						return;
					}
					else if (e.KeyCode == Keys.V && e.Modifiers == Keys.Control)
					{
						if (this.propGrid.ContainsFocus)
						{
							return;
						}
						// Unlike PasteCommand_Click, this path neither leaves edit mode nor clears
						// the selection before pasting.
						this.printPage.PasteFromClipboard();
						this.UpdateCommandStates();
					}
				}
			}
		}

		private void FormTemplate_ResizeBegin(object sender, EventArgs e)
		{
			// Records the current size so that the Resize handler can tell whether the form grew.
			this.minimumSize = new Size(base.Width, base.Height);
		}

		private void FormTemplate_Resize(object sender, EventArgs e)
		{
			try
			{
				// The main panel gets the client width minus the left panel, both splitters and
				// the attribute panel's minimum width.
				int mainWidth = base.ClientSize.Width - this.pnlLeft.Width - this.spltLeft.Width - this.spltRight.Width - this.pnlAttributes.MinimumSize.Width;
				this.pnlMain.Width = mainWidth;
				int maxAttributesHeight = this.pnlMain.Height - this.objectsHeight;
				// The attribute panel takes the height left under the object panel, with two caps.
				// For example, with pnlMain 800 and objects 300 it starts at 500. objectsHeight
				// 200 allows up to 600, but attributesHeight 400 then caps it at 400 and the
				// objects panel gets the other 400.
				this.pnlAttributes.Height = this.pnlMain.Height - this.pnlObjects.Height;
				this.galPages.Height = this.pnlLeft.Height - this.galPages.Location.Y;
				if (this.pnlAttributes.Height > maxAttributesHeight)
				{
					this.pnlAttributes.Height = maxAttributesHeight;
					this.pnlObjects.Height = this.objectsHeight;
				}
				if (this.pnlAttributes.Height > this.attributesHeight)
				{
					this.pnlAttributes.Height = this.attributesHeight;
					this.pnlObjects.Height = this.pnlMain.Height - this.pnlAttributes.Height;
				}
				this.propGrid.Height = this.pnlAttributes.Height - this.propGrid.Location.Y;
				this.ResizePageItems();
				// Growth is judged against the width saved at the previous Resize or ResizeBegin,
				// and the saved size is updated right after. Exceptions only go to the console.
				this.UpdateToolbarLayout((this.minimumSize.Width < base.Width));
				this.minimumSize = new Size(base.Width, base.Height);
			}
			catch (Exception ex)
			{
				Console.Write(ex.ToString());
			}
		}

		/// <summary>
		/// Returns at once while CopyCommand is null. At a client width of 1068 or less, the
		/// compact layout is applied and growing is forced to false, so only the shrinking checks
		/// run.
		/// </summary>
		private void UpdateToolbarLayout(bool growing)
		{
			if (this.CopyCommand == null)
			{
				return;
			}
			try
			{
				if (base.ClientSize.Width <= 1068)
				{
					this.CopyCommand.Properties.Style = CommandStyle.ImageAndTextRelativeToBar;
					this.ExportCommand.Properties.Style = CommandStyle.ImageAndTextRelativeToBar;
					this.ApplyCompactToolbar();
					if (growing)
					{
						growing = false;
					}
				}
				else
				{
					// Rebuilds the wide layout only when compactEditBar is visible or deleteBar is
					// hidden. Paste goes back to editBar and starts a group, and deleteBar shows
					// Delete alone.
					if (this.compactEditBar.Visible || !this.deleteBar.Visible)
					{
						this.compactEditBar.Commands.Clear();
						this.PasteCommand.Properties.BeginGroup = true;
						if (!this.editBar.Commands.Contains(this.PasteCommand))
						{
							this.editBar.Commands.Add(this.PasteCommand);
						}
						this.deleteBar.Visible = true;
						this.compactEditBar.Visible = false;
						this.deleteBar.Commands.Clear();
						this.deleteBar.Commands.Add(this.DeleteCommand);
					}
					this.DeleteCommand.Properties.Style = CommandStyle.ImageRelativeToBarWithPopupTextUnderImage;
					this.PasteCommand.Properties.Style = CommandStyle.ImageRelativeToBarWithPopupTextUnderImage;
					this.PasteCommand.Properties.ImageInfo.Image = Resources._32_paste;
					this.DeleteCommand.Properties.ImageInfo.Image = Resources._32_deleteShape;
				}
				// When growing, the output pair is enlarged first, and the clipboard pair is tried
				// only if that call returns true and Cut is not yet large. If Copy is already
				// large, the clipboard pair is tried directly.
				if (growing)
				{
					if (this.CopyCommand.Properties.Style != CommandStyle.ImageRelativeToBarWithPopupTextUnderImage)
					{
						if (MapControl.TryLargeCommandStyle(this.outputBar, this.CopyCommand, this.ExportCommand, this.deleteBar, this.pnlToolbar) && this.CutCommand.Properties.Style != CommandStyle.ImageRelativeToBarWithPopupTextUnderImage)
						{
							MapControl.TryLargeCommandStyle(this.clipboardBar, this.CopyEditCommand, this.CutCommand, this.deleteBar, this.pnlToolbar);
						}
					}
					else if (this.CutCommand.Properties.Style != CommandStyle.ImageRelativeToBarWithPopupTextUnderImage)
					{
						MapControl.TryLargeCommandStyle(this.clipboardBar, this.CopyEditCommand, this.CutCommand, this.deleteBar, this.pnlToolbar);
					}
				}
				else
				{
					// When shrinking, a pair is made small whenever deleteBar's right edge plus 6
					// is past the toolbar width. The clipboard pair shrinks first, and the output
					// pair is checked again against deleteBar's position read after the first
					// refresh.
					if (this.CutCommand.Properties.Style != CommandStyle.ImageAndTextRelativeToBar && (float)(this.deleteBar.Location.X + this.deleteBar.Width + 6) > (float)this.pnlToolbar.Width)
					{
						this.CopyEditCommand.Properties.Style = CommandStyle.ImageAndTextRelativeToBar;
						this.CutCommand.Properties.Style = CommandStyle.ImageAndTextRelativeToBar;
						this.pnlToolbar.Refresh();
					}
					if (this.CopyCommand.Properties.Style != CommandStyle.ImageAndTextRelativeToBar && (float)(this.deleteBar.Location.X + this.deleteBar.Width + 6) > (float)this.pnlToolbar.Width)
					{
						this.CopyCommand.Properties.Style = CommandStyle.ImageAndTextRelativeToBar;
						this.ExportCommand.Properties.Style = CommandStyle.ImageAndTextRelativeToBar;
						this.pnlToolbar.Refresh();
					}
				}
			}
			catch (Exception ex)
			{
				Console.Write(ex.ToString());
			}
		}

		/// <summary>
		/// Moves Paste and Delete out of editBar and deleteBar into compactEditBar, hides
		/// deleteBar, and switches all four edit commands to the small style with 16-pixel images.
		/// Clearing BeginGroup keeps Delete in the same group as Paste.
		/// </summary>
		private void ApplyCompactToolbar()
		{
			this.deleteBar.Commands.Clear();
			if (this.editBar.Commands.Contains(this.PasteCommand))
			{
				this.editBar.Commands.Remove(this.PasteCommand);
			}
			this.deleteBar.Visible = false;
			this.compactEditBar.Commands.Clear();
			this.compactEditBar.Commands.Add(this.PasteCommand);
			this.compactEditBar.Commands.Add(this.DeleteCommand);
			this.DeleteCommand.Properties.BeginGroup = false;
			this.compactEditBar.Visible = true;
			this.CopyEditCommand.Properties.Style = CommandStyle.ImageAndTextRelativeToBar;
			this.CutCommand.Properties.Style = CommandStyle.ImageAndTextRelativeToBar;
			this.PasteCommand.Properties.Style = CommandStyle.ImageAndTextRelativeToBar;
			this.DeleteCommand.Properties.Style = CommandStyle.ImageAndTextRelativeToBar;
			this.PasteCommand.Properties.ImageInfo.Image = Resources._16_paste;
			this.DeleteCommand.Properties.ImageInfo.Image = Resources._16_deleteShape;
		}

		private void pnlObjects_Resize(object sender, EventArgs e)
		{
			if (this.objectList != null)
			{
				// The object list fills the panel from its own top edge down.
				this.objectList.Height = this.pnlObjects.Height - this.objectList.Location.Y;
			}
		}

		private void pnlMain_Resize(object sender, EventArgs e)
		{
			this.RefreshCanvasBounds();
		}

		/// <summary>
		/// Sizes the hidden printPage to the canvas's FitRect and keeps the canvas in front of it.
		/// Does nothing until FormTemplate_Shown has created the canvas, since pnlMain can be
		/// resized before then.
		/// </summary>
		public void RefreshCanvasBounds()
		{
			try
			{
				if (this.pageCanvas != null)
				{
					this.printPage.Location = new Point(this.pageCanvas.FitRect.X, this.pageCanvas.FitRect.Y);
					this.printPage.Size = new Size(this.pageCanvas.FitRect.Width, this.pageCanvas.FitRect.Height);
					this.printPage.RefreshLayout();
					this.pageCanvas.BringToFront();
					this.Refresh();
				}
			}
			catch (Exception ex)
			{
				AppHelpers.ShowErrorDialog(ex, null);
			}
		}

		private void FormTemplate_Shown(object sender, EventArgs e)
		{
			try
			{
				AppHelpers.ShowWaitCursor();
				// The form is disabled under a wait cursor during setup, and the finally block
				// restores both even when setup fails.
				base.Enabled = false;
				ExtentSelectorEditor.Populate(this.propGrid.Width, this.propGrid.Width * 3 / 2);
				this.mainForm.Graph.RefreshActiveSlot(false);
				this.printDocument = new PrintDocument();
				this.printDocument.PrintPage += new PrintPageEventHandler(this.printDocument_PrintPage);
				this.printDialog = new CopyPrintPreviewDialog(false);
				this.printDialog.Document = this.printDocument;
				this.printPage = new PrintPage(this.printDocument, this.propGrid, this);
				this.printPage.Parent = this;
				this.printPage.Name = Localizer2.GetLocalizedName("5629");
				this.printPage.Size = this.pnlPage.Size;
				this.pnlPage.Controls.Add(this.printPage);
				this.pageCanvas = new PageCanvas(this.printPage, this);
				this.pnlPage.Controls.Add(this.pageCanvas);
				this.pageCanvas.BackColor = Color.White;
				this.pageCanvas.BringToFront();
				this.pageCanvas.Dock = DockStyle.Fill;
				this.pageCanvas.MouseUp += new MouseEventHandler(this.pageCanvas_MouseUp);
				this.pageCanvas.Mode = ImageViewer.ViewMode2.None;
				this.EditModeCommand.Checked = false;
				this.SelectModeCommand.Checked = true;
				this.pnlPage.Dock = DockStyle.Fill;
				this.pageCanvas.Leave += new EventHandler(this.pageCanvas_Leave);
				this.pageCanvas.UseGradientBackground = false;
				this.pageCanvas.BackColor = NUIManager.Palette.Control;
				this.pageCanvas.PanCursor = Cursors.Default;
				NUIManager.ApplyPalette(this.pageCanvas);
				this.RefreshCanvasBounds();
				this.pageCanvas.Enabled = true;
				// printPage stays hidden and is given the canvas, so the canvas is the visible
				// surface of the page.
				this.printPage.Visible = false;
				this.printPage.Canvas = this.pageCanvas;
				this.pnlPage.Visible = true;
				// The combo is filled before its handler is attached, so setting the initial index
				// does not rebuild the gallery.
				FormTemplate.InitializeFilterCombo(this.cmbFilter, this.ProfileCommand);
				this.cmbFilter.SelectedIndexChanged += new EventHandler(this.cmbFilter_SelectedIndexChanged);
				this.fileItems = FormTemplate.LoadTemplateItems(PrintPage.GetPagesFolder(), this.GetOrderFilePath(), ".tpl");
				FormTemplate.ConfigureGallery(this.galPages);
				this.galPages.ItemClick += new NGalleryItemEventHandler(this.galPages_ItemClick);
				this.ResizePageItems();
				this.printPage.CreateTemplate(this.mode);
				this.SetTitle(Localizer2.GetLocalizedString("5625"));
				this.currentTemplateName = null;
				if (!string.IsNullOrEmpty(this.printPage.Name))
				{
					this.currentTemplateName = this.printPage.Name;
					// The current template is added to the recent files only when it is absent,
					// and FormTemplate_FormClosing removes it again.
					if (this.mainForm.GetRecentFiles().IndexOf(this.printPage.Name) < 0)
					{
						this.mainForm.GetRecentFiles().Add(this.currentTemplateName);
					}
				}
				this.RefreshPageGallery(this.currentTemplateName);
				this.SelectObject(this.printPage);
				this.propGrid.Location = new Point(this.propGrid.Location.X, this.titleAttributes.Bounds.Bottom - 1);
				this.galPages.MouseEnter += new EventHandler(this.galPages_MouseEnter);
				this.pageCanvas.MouseEnter += new EventHandler(this.pageCanvas_MouseEnter);
				this.UpdateToolbarLayout(true);
			}
			catch (Exception ex)
			{
				AppHelpers.ShowErrorDialog(ex, null);
			}
			finally
			{
				AppHelpers.ResetCursor();
				base.Enabled = true;
			}
		}

		internal static void ConfigureGallery(NGalleryPanel gallery)
		{
			// Each item is the gallery's width minus two margins, with a height of 158 scaled
			// vertically. All items are deselected, and the first one is deselected explicitly, so
			// nothing starts out selected.
			gallery.ItemSize = new NSize((float)(gallery.Width - LayoutHelpers.FormMargin - LayoutHelpers.ButtonMargin), (float)AppHelpers.ScaleVertical(158));
			gallery.ItemLayout = GalleryPanelLayout.ImageAbove;
			gallery.SelectionMode = GalleryPanelSelectionMode.SelectOneActivateOneInKeyboardNavPreserveOtherSelections;
			gallery.DeselectAllButOne(null);
			if (gallery.Items.Count > 0)
			{
				gallery.Items[0].Selected = false;
			}
		}

		internal static void InitializeFilterCombo(ComboBoxWithDefaultText comboBox, NCommand command)
		{
			try
			{
				// The first entry is always added. A second entry is added and selected only when
				// a project is open, and the command is then enabled only for the SWMM engine with
				// gclass1_0 set. Exceptions are swallowed, so the combo may be left partly filled.
				comboBox.Items.Add(Localizer2.GetLocalizedString("2048"));
				FormMain formMain = AppContext.MainForm;
				if (formMain.HasOpenProject())
				{
					comboBox.Items.Add(Localizer2.GetLocalizedString("5630"));
					comboBox.SelectedIndex = 1;
					if (command != null)
					{
						command.Enabled = (formMain.IsSwmmEngine() && formMain.gclass1_0 != null);
					}
				}
				else
				{
					comboBox.SelectedIndex = 0;
					if (command != null)
					{
						command.Enabled = false;
					}
				}
			}
			catch
			{
			}
		}

		private void cmbFilter_SelectedIndexChanged(object sender, EventArgs e)
		{
			if (this.printPage == null)
			{
				return;
			}
			// Rebuilds the gallery for the new filter and then reselects the page's current
			// template.
			this.RefreshPageGallery(null);
			this.SelectGalleryItem(this.printPage.GetTemplateName());
		}

		/// <summary>
		/// Selects only the item whose label matches, compared case-insensitively after trimming,
		/// and then scrolls so that it is visible. With no match, i ends at Count and the scroll
		/// aims just past the last item.
		/// </summary>
		private void SelectGalleryItem(string pageName)
		{
			if (!string.IsNullOrEmpty(pageName))
			{
				int i = 0;
				for (; i < this.galPages.Items.Count; i++)
				{
					if (AppHelpers.EqualsIgnoreCaseTrimmed(pageName, this.galPages.Items[i].Label.Text))
					{
						this.galPages.DeselectAllButOne(this.galPages.Items[i]);
						this.galPages.Items[i].Selected = true;
						break;
					}
				}
				// For example, with an item height of 158 and i=3, the item's top is 474; a scroll
				// of 600 moves up to 474. Its bottom is 632, and if the gallery is 400 high with a
				// scroll of 0, the scroll becomes 232.
				int itemTop = (int)(this.galPages.ItemSize.Height * i);
				if (itemTop < this.galPages.ScrollAmount.Height)
				{
					this.galPages.ScrollAmount = new NSize(0f, (float)itemTop);
				}
				itemTop = (int)((i + 1) * this.galPages.ItemSize.Height);
				if (itemTop - this.galPages.ScrollAmount.Height > this.galPages.Height)
				{
					this.galPages.ScrollAmount = new NSize(0f, (float)(itemTop - this.galPages.Height));
				}
			}
		}

		internal static List<IFileItem> LoadTemplateItems(string folder, string orderFilePath, string extension)
		{
			List<ScriptFile> scripts = FormTemplate.ScanTemplateFiles(folder, extension);
			// Items listed in the order file come first. Whatever remains in scripts afterwards is
			// sorted by last-modified time and appended.
			List<IFileItem> orderedItems = FormTemplate.ExtractOrderedItems(orderFilePath, scripts);
			if (scripts.Count > 0)
			{
				FormTemplate.SortByLastModified(scripts);
				orderedItems.AddRange(scripts);
			}
			return orderedItems;
		}

		private static List<ScriptFile> ScanTemplateFiles(string folder, string extension)
		{
			// Searches only the top folder and throws if the folder is missing. Following .NET's
			// pattern rules, a three-letter extension such as ".tpl" also matches longer
			// extensions that begin with it.
			string[] files = Directory.GetFiles(folder, "*" + extension, SearchOption.TopDirectoryOnly);
			List<ScriptFile> scripts = new List<ScriptFile>();
			for (int i = 0; i < files.Length; i++)
			{
				ScriptFile item = new ScriptFile(files[i], null);
				scripts.Add(item);
			}
			return scripts;
		}
	}

