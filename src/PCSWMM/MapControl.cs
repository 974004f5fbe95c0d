/*
 * Builds and runs the map view's toolbar. It creates Nevron commands, wires their Click handlers,
 * nests some of them as dropdown items of others, and places command toolbars, panels, splitters,
 * a label and a ProfileSelector on toolbarDecorator. Most handlers pass the work on to mainForm
 * (import, export, run, measure mode), toggle the legend or open dialogs. The isProcessingMouse
 * flag is shared state: ReloadFavorites holds it true while refilling the selector, and during
 * that time OnSearchItemSelected and the decorator's Paint handler return early. PositionSearchBox
 * and ResizeSearchBox fit the selector into whatever client width is left.
 */
using Gigasoft.ProEssentials;
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Collections.Generic;
using Nevron.UI.WinForm.Controls;
using Nevron.UI.WinForm.Docking;
using Nevron.UI.WinForm.Dialog;
using PCSWMM;
using Nevron.GraphicsCore;
using TatukGIS.NDK;

using Nevron.System;
using Properties = PCSWMM.Properties;

	public partial class MapControl : UserControl, ITabHost, IListHost, IFavoriteStore, IMessageFilter, IGraphicsPainter, INamedLayer
	{
		/// <summary>
		/// Creates every toolbar command, then the toolbars, panels and splitters that host them,
		/// then the context menus and the search selector, and ends with LayoutToolbar once all of
		/// these controls exist.
		/// </summary>
		private void InitializeToolbar() {
			saveCommand = new NCommand();
			saveCommand.Properties.BeginGroup = true;
			saveCommand.Properties.TooltipHeading = false;
			saveCommand.Click += saveCommand_Click;

			pageCommandOne = new NCommand();
			pageCommandOne.Properties.TooltipHeading = false;
			pageCommandOne.Click += pageCommandOne_Click;

			selectAllCommand = new NCommand();
			selectAllCommand.Click += selectAllCommand_Click;

			pageCommandTwo = new NCommand();
			pageCommandTwo.Properties.TooltipHeading = false;
			pageCommandTwo.Properties.ShowArrowStyle = ShowArrowStyle.ShowAlways;
			pageCommandTwo.Properties.MenuOptions.Shadow = false;
			pageCommandTwo.Properties.DropDownBehavior = DropDownBehavior.ShowDropDownWindow;

			zoomOutCommand = new NCommand();
			zoomOutCommand.Click += zoomOutCommand_Click;
			// Zoom-out, fit and clear-selection become items of pageCommandTwo's dropdown window
			// rather than buttons of their own.
			pageCommandTwo.Commands.Add(zoomOutCommand);

			fitCommand = new NCommand();
			fitCommand.Click += fitCommand_Click;
			pageCommandTwo.Commands.Add(fitCommand);

			clearSelectionCommand = new NCommand();
			pageCommandTwo.Commands.Add(clearSelectionCommand);
			clearSelectionCommand.Click += clearSelectionCommand_Click;

			pageCommandThree = new NCommand();
			pageCommandThree.Properties.TooltipHeading = false;
			pageCommandThree.Click += pageCommandThree_Click;

			editShapeCommand = new NCommand();
			editShapeCommand.Properties.TooltipHeading = false;
			editShapeCommand.Click += editShapeCommand_Click;

			// flagCommand and zoomInCommand must exist before InitializeMenuCommands runs, because
			// that method fills flagCommand's menu and puts both commands into exitEditCommand's
			// menu.
			flagCommand = new DefaultSizeCommand();
			zoomInCommand = new NCommand();

			flagCommand.Properties.ImageInfo.Image = Properties.Resources._16_newProject;
			zoomInCommand.Properties.ImageInfo.Image = Properties.Resources._16_deleteLayer;

			zoomInCommand.Click += zoomInCommand_Click;

			toolbarFour = CreateCommandToolbar(32, toolbarDecorator);
			toolbarFive = CreateCommandToolbar(16, toolbarDecorator);
			panelTwo = CreatePanel(toolbarDecorator);
			toolbarThree = CreateCommandToolbar(16, toolbarDecorator);
			toolbarTwo = CreateCommandToolbar(32, toolbarDecorator);
			panelOne = CreatePanel(toolbarDecorator);
			toolbarOne = CreateCommandToolbar(16, toolbarDecorator);
			panelFour = CreatePanel(toolbarDecorator);
			toolbarEight = CreateCommandToolbar(32, toolbarDecorator);
			toolbarSeven = CreateCommandToolbar(16, toolbarDecorator);
			toolbarSix = CreateCommandToolbar(32, toolbarDecorator);
			panelThree = CreatePanel(toolbarDecorator);
			ImportExport = CreateCommandToolbar(16, toolbarDecorator);
			ImportExport.Name = "ImportExport";
			Commands = CreateCommandToolbar(32, toolbarDecorator);
			Commands.Visible = true;
			Commands.Name = "Commands";

			// The Paint handler repositions the four separators each time the decorator paints, so
			// their locations here are only a starting point.
			toolbarDecorator.Paint += toolbarDecorator_Paint;
			// Each separator is tied to one of the four panels created above, so the panels must
			// be created first.
			separatorOne = CreateSplitter(panelOne, toolbarDecorator);
			separatorTwo = CreateSplitter(panelTwo, toolbarDecorator);
			separatorThree = CreateSplitter(panelThree, toolbarDecorator);
			separatorFour = CreateSplitter(panelFour, toolbarDecorator);

			exitEditCommand = new DefaultSizeCommand();
			exitEditCommand.Properties.TooltipHeading = false;
			exitEditCommand.Properties.ShowArrowStyle = ShowArrowStyle.ShowAlways;
			exitEditCommand.Properties.MenuOptions.Shadow = false;

			viewOptionsCommand = new NCommand();
			viewOptionsCommand.Properties.TooltipHeading = false;
			viewOptionsCommand.Click += viewOptionsCommand_Click;

			gridCommand = new NCommand();
			gridCommand.Properties.TooltipHeading = false;
			gridCommand.Properties.BeginGroup = true;
			gridCommand.Click += gridCommand_Click;
			gridCommand.Checked = true;

			editCommand = new DefaultSizeCommand();
			editCommand.Properties.TooltipHeading = false;
			editCommand.Click += editCommand_Click;

			drawCommand = new NCommand();
			drawCommand.Properties.TooltipHeading = false;
			drawCommand.Click += drawCommand_Click;

			horizontalPanelsCommand = new NCommand();
			horizontalPanelsCommand.Properties.TooltipHeading = false;
			horizontalPanelsCommand.Properties.MenuOptions.Shadow = false;
			horizontalPanelsCommand.Click += horizontalPanelsCommand_Click;
			horizontalPanelsCommand.Properties.ShowArrowStyle = ShowArrowStyle.ShowAlways;

			fourPanelCommand = new NCommand();
			fourPanelCommand.Properties.ImageInfo.Image = Properties.Resources._16_Zoom;
			fourPanelCommand.Click += fourPanelCommand_Click;
			fourPanelCommand.Checked = true;
			// fourPanelCommand starts checked and, together with zoomExCommand, forms the dropdown
			// of horizontalPanelsCommand.
			horizontalPanelsCommand.Commands.Add(fourPanelCommand);

			zoomExCommand = new NCommand();
			zoomExCommand.Properties.ImageInfo.Image = Properties.Resources._16_ZoomEx;
			zoomExCommand.Click += zoomExCommand_Click;
			horizontalPanelsCommand.Commands.Add(zoomExCommand);

			defaultProfileCommand = new NCommand();
			defaultProfileCommand.Properties.TooltipHeading = false;
			defaultProfileCommand.Properties.MenuOptions.Shadow = false;
			defaultProfileCommand.Click += defaultProfileCommand_Click;
			defaultProfileCommand.Properties.ShowArrowStyle = ShowArrowStyle.ShowAlways;

			profileGroupCommand = new NCommand();
			profileGroupCommand.Properties.ImageInfo.Image = Properties.Resources._16_Line;
			profileGroupCommand.Click += profileGroupCommand_Click;
			profileGroupCommand.Checked = true;

			resetFlagCommand = new NCommand();
			resetFlagCommand.Properties.ImageInfo.Image = Properties.Resources._16_Polygon;
			resetFlagCommand.Click += resetFlagCommand_Click;

			profileOneCommand = new NCommand();
			profileOneCommand.Properties.ImageInfo.Image = Properties.Resources._16_rectangle;
			profileOneCommand.Click += profileOneCommand_Click;

			profileTwoCommand = new NCommand();
			profileTwoCommand.Properties.ImageInfo.Image = Properties.Resources._16_Circle;
			profileTwoCommand.Click += profileTwoCommand_Click;

			// profileGroupCommand starts checked and is the first of the four items in
			// defaultProfileCommand's menu.
			ListBoxExtensions.AddCommands(defaultProfileCommand.Commands, new NCommand[] { profileGroupCommand, resetFlagCommand, profileOneCommand, profileTwoCommand });

			discardCommand = new NCommand();
			discardCommand.Properties.TooltipHeading = false;
			discardCommand.Properties.BeginGroup = true;
			discardCommand.Properties.ShowArrowStyle = ShowArrowStyle.ShowAlways;
			discardCommand.Properties.DropDownBehavior = DropDownBehavior.ShowDropDownWindow;
			discardCommand.Properties.MenuOptions.Shadow = false;

			exportCommand = new DefaultSizeCommand();
			exportCommand.Properties.TooltipHeading = false;
			exportCommand.Properties.MenuOptions.Shadow = false;
			exportCommand.Click += exportCommand_Click;

			printCommand = new NCommand();
			printCommand.Properties.TooltipHeading = false;
			printCommand.Click += printCommand_Click;

			animateCommand = new NCommand();
			animateCommand.Properties.TooltipHeading = false;
			animateCommand.Properties.ShowArrowStyle = ShowArrowStyle.ShowAlways;
			animateCommand.Click += animateCommand_Click;

			layoutCommand = new NCommand();
			layoutCommand.Properties.TooltipHeading = false;
			layoutCommand.Properties.ShowArrowStyle = ShowArrowStyle.ShowAlways;
			layoutCommand.Click += layoutCommand_Click;

			profileFourCommand = new NCommand();
			profileFourCommand.Properties.TooltipHeading = false;
			profileFourCommand.Properties.Style = CommandStyle.CheckButton;
			profileFourCommand.Click += profileFourCommand_Click;
			profileFourCommand.Properties.BeginGroup = true;

			recordCommand = new NCommand();
			recordCommand.Properties.TooltipHeading = false;
			recordCommand.Properties.Style = CommandStyle.CheckButton;
			recordCommand.Click += recordCommand_Click;

			playCommand = new NCommand();
			playCommand.Properties.TooltipHeading = false;
			playCommand.Click += playCommand_Click;

			stopCommand = new NCommand();
			stopCommand.Properties.TooltipHeading = false;
			stopCommand.Properties.Style = CommandStyle.CheckButton;
			stopCommand.Click += stopCommand_Click;
			stopCommand.Properties.BeginGroup = true;

			animationCommand = new NCommand();
			animationCommand.Properties.TooltipHeading = false;
			animationCommand.Properties.Style = CommandStyle.CheckButton;
			animationCommand.Click += animationCommand_Click;

			clipboardCommand = new NCommand();
			clipboardCommand.Properties.TooltipHeading = false;
			clipboardCommand.Properties.ShowArrowStyle = ShowArrowStyle.ShowAlways;
			clipboardCommand.Click += clipboardCommand_Click;

			nextCommand = new NCommand();
			nextCommand.Properties.TooltipHeading = false;
			nextCommand.Click += nextCommand_Click;

			// Must come after flagCommand, exitEditCommand, selectAllCommand and zoomInCommand are
			// created, because the menus built there reference them.
			InitializeMenuCommands();

			discardCommand.Popup += discardCommand_Popup;

			BuildContextMenu();

			// This context menu wires the same three label handlers as labelsMenuCommand's
			// submenu, so both routes lead to the same actions.
			labelsContextMenu = new TimedContextMenu();

			contextLabelOneCommand = new NCommand();
			contextLabelOneCommand.Click += labelOptionOneCommand_Click;

			contextLabelTwoCommand = new NCommand();
			contextLabelTwoCommand.Click += labelOptionTwoCommand_Click;

			contextLabelThreeCommand = new NCommand();
			contextLabelThreeCommand.Properties.BeginGroup = true;
			contextLabelThreeCommand.Click += labelOptionThreeCommand_Click;

			ListBoxExtensions.AddCommands(labelsContextMenu.Commands, new NCommand[] { contextLabelOneCommand, contextLabelTwoCommand, contextLabelThreeCommand });

			pnlOverview.MouseUp += pnlOverview_MouseUp;

			selectorLabel = new Label
			{
				AutoSize = true,
				BackColor = Color.Transparent,
				ForeColor = FormMain.LabelForeColor
			};
			toolbarDecorator.Controls.Add(selectorLabel);
			// The location set here is only a placeholder; PositionSearchBox later moves the
			// selector to the right edge of nextCommand's toolbar.
			profileSelector = new ProfileSelector
			{
				Location = new Point(406, 0),
				Size = new Size(166, AppHelpers.ScaleVertical(21)),
				TabIndex = 23
			};
			profileSelector.SelectedIndexChanged(OnSearchItemSelected);
			profileSelector.AddFavorite(Localizer2.GetLocalizedString("9100"), Localizer2.GetLocalizedString("471"), ButtonStyle.Dropdown, this);
			toolbarDecorator.Controls.Add(profileSelector);
			// Runs last so that the layout can see every toolbar, panel and control added above.
			LayoutToolbar();
		}

		/// <summary>
		/// Exits when MyPopup.CanActivate refuses. Otherwise it shows the export-layers form in a
		/// popup tied to editShapeCommand, records the click time, and exports using the coordinate
		/// system read from that form after Display returns. Any exception is shown in an error
		/// dialog.
		/// </summary>
		private void editShapeCommand_Click(object sender, CommandEventArgs e) {
			try {
				if (!MyPopup.CanActivate()) {
					return;
				}

				FormExportLayers exportLayers = new FormExportLayers();
				NPopup popup = mainForm.CreatePopupForCommand(this, exportLayers, editShapeCommand);
				exportLayers.HookPopupClosed();
				popup.Display();
				MyPopup.lastClickTime = DateTime.Now;
				mainForm.ModelBridge.Exporter.Export(exportLayers.GetCoordinateSystem());
			} catch (Exception ex) {
				AppHelpers.ShowErrorDialog(ex, null);
			}
		}

		/// <summary>
		/// Starts an import from a GIS source through mainForm.
		/// </summary>
		private void pageCommandThree_Click(object sender, CommandEventArgs e) {
			mainForm.ImportFrom(PCSWMM.Enums.ImportSourceType.GIS);
		}

		/// <summary>
		/// Builds three menus: four items under flagCommand, three label options under
		/// labelsMenuCommand, and the nine-entry dropdown of exitEditCommand, which also holds
		/// flagCommand and labelsMenuCommand as submenus.
		/// </summary>
		private void InitializeMenuCommands() {
			firstMenuCommand = new NCommand();
			firstMenuCommand.Click += firstMenuCommand_Click;

			flagCommand.Properties.MenuOptions.Shadow = false;

			panLeftCommand = new NCommand();
			// panLeftCommand, panRightCommand, panUpCommand and panDownCommand are wired to the
			// add-polygon, add-point, add-patch and create-grid handlers, in that order.
			panLeftCommand.Click += addPolygonLayerCommand_Click;

			panRightCommand = new NCommand();
			panRightCommand.Click += addPointLayerCommand_Click;

			panUpCommand = new NCommand();
			panUpCommand.Click += addPatchLayerCommand_Click;

			panDownCommand = new NCommand();
			panDownCommand.Properties.BeginGroup = true;
			panDownCommand.Click += createGridCommand_Click;
			ListBoxExtensions.AddCommands(flagCommand.Commands, new NCommand[] { panLeftCommand, panRightCommand, panUpCommand, panDownCommand });
			flagCommand.Properties.BeginGroup = true;

			labelsMenuCommand = new DefaultSizeCommand();
			labelsMenuCommand.Properties.MenuOptions.Shadow = false;
			labelsMenuCommand.Properties.BeginGroup = true;

			labelOptionOneCommand = new NCommand();
			labelOptionOneCommand.Click += labelOptionOneCommand_Click;

			labelOptionTwoCommand = new NCommand();
			labelOptionTwoCommand.Click += labelOptionTwoCommand_Click;

			labelOptionThreeCommand = new NCommand();
			labelOptionThreeCommand.Properties.BeginGroup = true;
			labelOptionThreeCommand.Click += labelOptionThreeCommand_Click;

			ListBoxExtensions.AddCommands(labelsMenuCommand.Commands, new NCommand[] { labelOptionOneCommand, labelOptionTwoCommand, labelOptionThreeCommand });

			legendCommand = new NCommand();
			legendCommand.Click += legendCommand_Click;

			quickLabelsCommand = new NCommand();
			quickLabelsCommand.Click += quickLabelsCommand_Click;

			exportImageCommand = new NCommand();
			exportImageCommand.Properties.BeginGroup = true;
			exportImageCommand.Properties.ImageInfo.Image = Properties.Resources.exportImg16;
			exportImageCommand.Click += exportImageCommand_Click;

			extraCommandOne = new NCommand();
			
			extraCommandOne.Properties.BeginGroup = true;
			extraCommandOne.Click += extraCommandOne_Click;

			extraCommandTwo = new NCommand();
			extraCommandTwo.Click += extraCommandTwo_Click;

			lastMenuCommand = new NCommand();
			lastMenuCommand.Click += lastMenuCommand_Click;

			// The order of this array is the order of items in exitEditCommand's dropdown.
			ListBoxExtensions.AddCommands(exitEditCommand.Commands, new NCommand[]
			{
				 firstMenuCommand,
				 flagCommand,
				 selectAllCommand,
				 zoomInCommand,
				 labelsMenuCommand,
				 legendCommand,
				 quickLabelsCommand,
				 exportImageCommand,
				 lastMenuCommand
			});
		}

		/// <summary>
		/// Opens the quick-labels form as a modal dialog.
		/// </summary>
		private void quickLabelsCommand_Click(object sender, CommandEventArgs e) {
			ShowQuickLabelsDialog();
		}

		internal void ShowQuickLabelsDialog() {
			FormQuickLabels formQuickLabels = new FormQuickLabels();
			formQuickLabels.ShowDialog();
		}

		/// <summary>
		/// The legend's visibility follows the new checked state. When the legend is shown, it is
		/// moved to its own current location, raised above sibling controls and reloaded. Errors go
		/// to an error dialog.
		/// </summary>
		private void legendCommand_Click(object sender, CommandEventArgs e) {
			try {
				legendCommand.Checked = !legendCommand.Checked;
				legend.Visible = legendCommand.Checked;

				if (legendCommand.Checked) {
					legend.MoveTo(legend.Location.X, legend.Location.Y);
					legend.BringToFront();
					RefreshLegend();
				}
			} catch (Exception ex) {
				AppHelpers.ShowErrorDialog(ex, null);
			}
		}

		/// <summary>
		/// A hidden legend is not reloaded; legendCommand_Click calls this method again when it
		/// makes the legend visible.
		/// </summary>
		internal void RefreshLegend() {
			if (legend.Visible) {
				legend.ReloadLayers();
			}
		}

		internal void AddLegendItem(LayerLegendItem legendItem) {
			// A null item list leaves the legend as it is; an empty one gains its first item.
			if (legend.legendItems == null) {
				return;
			}

			legend.AddItem(legendItem);
		}

		/// <summary>
		/// A negative index means nothing is selected, which is the state ResetSearchSelection
		/// sets, so the handler stops. It also stops while ReloadFavorites holds isProcessingMouse.
		/// Otherwise the control is disabled while the report viewer opens and the legend items are
		/// cleared and reloaded. The finally block re-enables the control and returns focus to the
		/// selector even when an error is shown.
		/// </summary>
		private void OnSearchItemSelected(object sender, System.EventArgs e) {
			try {
				if (profileSelector.SelectedIndex() < 0) {
					return;
				}

				if (isProcessingMouse) {
					return;
				}

				this.Enabled = false;
				string item = profileSelector.Text;
				mainForm.OpenReportViewer(item);
				legend.legendItems.Clear();
				RefreshLegend();
			} catch (Exception ex) {
				AppHelpers.ShowErrorDialog(ex, null);
			} finally {
				if (!this.Enabled) {
					this.Enabled = true;
				}

				if (!profileSelector.Focused) {
					profileSelector.Focus();
				}
			}
		}

		/// <summary>
		/// Does nothing while the control is disabled, which is the case while OnSearchItemSelected
		/// is running.
		/// </summary>
		internal void ResetSearchSelection() {
			if (!this.Enabled) {
				return;
			}

			RefreshLegend();
			if (profileSelector.SelectedIndex() < 0) {
				return;
			}

			// If setting -1 raises SelectedIndexChanged, OnSearchItemSelected returns at its
			// negative-index check.
			profileSelector.SelectedIndex(-1);
		}

		/// <summary>
		/// Keeps the earlier isProcessingMouse value and restores it in finally, so a call nested
		/// inside another guarded section leaves the flag as it was. The list is cleared first, so
		/// a null mainForm, or no saved maps, leaves the selector empty. Exceptions are only
		/// written to the console.
		/// </summary>
		internal void ReloadFavorites() {
			bool flag = isProcessingMouse;
			try {
				isProcessingMouse = true;
				profileSelector.items.Clear();

				if (mainForm == null || mainForm.GetSavedMaps() == null || mainForm.GetSavedMaps().Count == 0) {
					return;
				}
				else {
					List<BaseFavorite> list = new List<BaseFavorite>();
					// Every saved map is passed to the selector as a BaseFavorite.
					foreach (MapFavorite favorite in mainForm.GetSavedMaps().Values) {
						list.Add(favorite);
					}

					profileSelector.LoadFavorites(list);
					return;
				}
			} catch (Exception ex) {
				Console.Write(ex.ToString());
			} finally {
				isProcessingMouse = flag;
			}
		}

		/// <summary>
		/// Limits the width so the selector ends 6 pixels short of the client's right edge. For
		/// example, with a client width of 800 and the selector at X = 406, a request for 500
		/// becomes 388.
		/// </summary>
		internal void ResizeSearchBox(int width) {
			if (width > (this.ClientSize.Width - profileSelector.Location.X - 6)) {
				width = this.ClientSize.Width - profileSelector.Location.X - 6;
			}

			profileSelector.Width = width;

			// In Alternate mode the label is centred under the selector, 6 pixels above the
			// decorator's bottom. With width 388 and a label 60 wide, x = 406 + (388 − 60) / 2 =
			// 570.
			if (Tab.IconSize == FormMain.ExportMode.Alternate) {
				int x = width;
				x = profileSelector.Location.X + (x - selectorLabel.Width) / 2;
				int y = toolbarDecorator.Height - 6 - selectorLabel.Height;
				selectorLabel.Location = new Point(x, y);
			}
		}

		/// <summary>
		/// Only runs once the tab, its strip and nextCommand's top-level toolbar exist. The
		/// selector starts at that toolbar's right edge and is then sized to fit the width that
		/// remains.
		/// </summary>
		private void PositionSearchBox() {
			if (Tab != null && Tab.TabStrip != null && nextCommand.TopLevelParent != null) {
				int x = nextCommand.TopLevelParent.Bounds.Right;
				int loc = 6;

				int y;
				// In Alternate mode the vertical centring leaves room for the label below the
				// selector. Otherwise the selector is centred, and the right margin loc shrinks to
				// y when y lies between 0 and 6. For example, a decorator 30 high and a selector
				// 21 high give y = 4 and loc = 4.
				if (Tab.IconSize == FormMain.ExportMode.Alternate) {
					y = (toolbarDecorator.Height - profileSelector.Height - 6 - selectorLabel.Height) / 2;
				}
				else {
					y = (toolbarDecorator.Height - profileSelector.Height) / 2;
					if (y > 0 && y < loc) {
						loc = y;
					}
				}

				profileSelector.Location = new Point(x, y);
				profileSelector.BringToFront();

				// When the selector overflows and the window is not minimized, it is shrunk to the
				// remaining width, but only when that width exceeds 58. Otherwise it fills the
				// remaining width, capped at a positive PreferredWidth. For example, client 900, X
				// 500 and loc 6 give 394, which becomes 250 if PreferredWidth is 250.
				if (profileSelector.Bounds.Right > this.ClientSize.Width - 6 && mainForm.WindowState != FormWindowState.Minimized) {
					x = this.ClientSize.Width - loc - profileSelector.Location.X;

					if (x > 58) {
						profileSelector.Width = x;
					}
				}
				else {
					x = ClientSize.Width - loc - profileSelector.Location.X;
					if (profileSelector.PreferredWidth > 0 && x > profileSelector.PreferredWidth) {
						x = profileSelector.PreferredWidth;
					}

					profileSelector.Width = x;
				}

				profileSelector.Invalidate();
				// The label is placed 8 pixels above the decorator's bottom here, compared with 6
				// in ResizeSearchBox.
				if (Tab.IconSize == FormMain.ExportMode.Alternate) {
					x = profileSelector.Location.X + (profileSelector.Width - selectorLabel.Width) / 2;
					y = toolbarDecorator.Height - 8 - selectorLabel.Height;
					selectorLabel.Location = new Point(x, y);
				}
			}
		}

		internal void HideToolbar() {
			toolbarDecorator.Visible = false;
		}

		/// <summary>
		/// Skipped while favorites are reloading or before the tab strip exists. The separators are
		/// only adjusted in Alternate icon mode.
		/// </summary>
		private void toolbarDecorator_Paint(object sender, PaintEventArgs e) {
			if (isProcessingMouse) {
				return;
			}

			if (Tab.TabStrip == null) {
				return;
			}

			// Adjust positions of field separators
			if (Tab.IconSize == FormMain.ExportMode.Alternate && separatorOne != null) {
				int height;
				NLineControl panel2 = separatorOne;
				NLineControl panel1 = separatorTwo;
				// All four separators are given the height of the Commands toolbar minus 9.
				separatorThree.Height = separatorFour.Height = Commands.Height - 9;
				panel1.Height = height = separatorThree.Height;
				panel2.Height = height;

				int num;
				// separatorOne sits just left of toolbarTwo, or left of toolbarThree when
				// toolbarTwo is hidden. A location is assigned only when it differs, so an
				// unchanged layout does not move controls again during painting.
				if (toolbarTwo.Visible) {
					num = toolbarTwo.Location.X - separatorOne.Width;
				}
				else {
					num = toolbarThree.Location.X - separatorOne.Width;
				}

				if (num != separatorOne.Location.X) {
					separatorOne.Location = new Point(num, 4);
				}

				// separatorOne stays visible while either toolbarTwo or toolbarFive is shown;
				// separatorTwo follows toolbarFour alone.
				separatorOne.Visible = toolbarTwo.Visible || toolbarFive.Visible;
				if (toolbarFour.Visible) {
					num = toolbarFour.Location.X - separatorTwo.Width;
				}
				else {
					num = toolbarThree.Location.X - separatorTwo.Width;
				}

				if (num != separatorTwo.Location.X) {
					separatorTwo.Location = new Point(num, 4);
				}

				separatorTwo.Visible = toolbarFour.Visible;
				num = toolbarSix.Location.X - separatorThree.Width;
				if (num != separatorThree.Location.X) {
					separatorThree.Location = new Point(num, 4);
				}

				num = toolbarEight.Location.X - separatorFour.Width;
				if (num != separatorFour.Location.X) {
					separatorFour.Location = new Point(num, 4);
				}

				// Any visible 32-size toolbar that is shorter than Commands has its commands
				// updated.
				if (toolbarSix.Visible && toolbarSix.Height < Commands.Height) {
					toolbarSix.UpdateCommands(true, true);
				}

				if (toolbarEight.Visible && (toolbarEight.Height < Commands.Height)) {
					toolbarEight.UpdateCommands(true, true);
				}

				if (toolbarTwo.Visible && (toolbarTwo.Height < Commands.Height)) {
					toolbarTwo.UpdateCommands(true, true);
				}

				if (toolbarFour.Visible && (toolbarFour.Height < Commands.Height)) {
					toolbarFour.UpdateCommands(true, true);
				}
			}
		}

		/// <summary>
		/// With the arrow always shown, the whole button opens the KML options popup. Otherwise the
		/// button acts as a split button on the mouse's x position. For example, bounds ending at
		/// 120 with an arrow 12 wide give a split at 108, so a click at 100 runs
		/// mainForm.ExecuteRun and a click at 110 opens the popup.
		/// </summary>
		private void layoutCommand_Click(object sender, CommandEventArgs e) {
			try {
				if (layoutCommand.Properties.ShowArrowStyle == ShowArrowStyle.ShowAlways) {
					ShowKmlOptionsPopup();
				}
				else {
					Point mousePoint = Control.MousePosition;
					mousePoint = ((Control)layoutCommand.Parent).PointToClient(mousePoint);
					int mouseX = mousePoint.X;
					int num = layoutCommand.VisualState.Bounds.Right - StyledToolbar.ArrowWidth;
					if (mouseX < num) {
						mainForm.ExecuteRun(null, null);
					}
					else if (mouseX >= num) {
						ShowKmlOptionsPopup();
					}
				}
			} catch (Exception ex) {
				AppHelpers.ShowErrorDialog(ex, null);
			}
		}

		/// <summary>
		/// If loopCommand is checked, its click handler runs first. After that the same
		/// split-button test as in layoutCommand_Click applies.
		/// </summary>
		private void animateCommand_Click(object sender, CommandEventArgs e) {
			try {
				if (loopCommand.Checked) {
					loopCommand_Click(loopCommand, null);
				}

				// An unchecked command only opens the popup. A checked one is unchecked, ends the
				// shape edit, refreshes the viewer and reopens the popup, but only when
				// ToggleMeasureMode(true) returns true and IsCommandEnabled returns false.
				if (animateCommand.Properties.ShowArrowStyle == ShowArrowStyle.ShowAlways) {
					if (!animateCommand.Checked) {
						OnPopupRequested();
					}
					else if (mainForm.ToggleMeasureMode(true) && !IsCommandEnabled() && animateCommand.Checked) {
						animateCommand.Checked = false;
						mainForm.EndShapeEdit();
						GisViewer.Refresh();
						OnPopupRequested();
					}
				}
				else {
					// Clicking left of the arrow area runs the measure-mode path described above;
					// clicking on the arrow opens the popup.
					Point mousePoint = ((Control)animateCommand.Parent).PointToClient(Control.MousePosition);
					int mouseX = mousePoint.X;
					int num = animateCommand.VisualState.Bounds.Right - StyledToolbar.ArrowWidth;
					if (mouseX < num) {
						if (mainForm.ToggleMeasureMode(true) && !IsCommandEnabled() && animateCommand.Checked) {
							animateCommand.Checked = false;
							mainForm.EndShapeEdit();
							GisViewer.Refresh();
							OnPopupRequested();
						}
					}
					else if (mouseX >= num) {
						OnPopupRequested();
					}
				}
			} catch (Exception ex) {
				AppHelpers.ShowErrorDialog(ex, null);
			}
		}
	}
