/*
 * Builds the chart control's header strip and handles several of its menu commands. BuildToolbar
 * creates the header panel, its toolbars, the profile selector and every NCommand, and wires each
 * command's Click or Popup to a handler in this class. One handler replaces the EPANET project's
 * patterns with data from the open time series, after ConfirmDateRange asks whether to limit them
 * to the current time range. Another rewrites the SWMM project's event list from detected storm
 * events. The others copy time series into a file tied to a map layer, matching series IDs against
 * the layer's shape IDs, or add a rainfall series from the design storm form to a shared temporary
 * file.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Text;
using System.Windows.Forms;
using Nevron.UI;
using Nevron.UI.WinForm.Controls;
using TatukGIS.NDK;
using PCSWMM;

public partial class GigaChart : UserControl
{
	/// <summary>
	/// Creates the whole header in one pass and must run before any handler below, because they
	/// read the command and toolbar fields it assigns.
	/// </summary>
	private void BuildToolbar()
	{
		// The panel stays in BeginInit and SuspendLayout while children are added, so it lays out
		// once at the end rather than after each Add.
		this.headerPanel = new ToolbarDecorator();
		((ISupportInitialize)this.headerPanel).BeginInit();
		// Children docked Left are laid out by their order in headerPanel.Controls, so changing
		// the order of the Add calls below changes their left-to-right arrangement.
		this.headerPanel.SuspendLayout();
		this.Controls.Add(this.headerPanel);
		this.headerPanel.Dock = DockStyle.Top;
		this.headerPanel.FillInfo.FillStyle = (FillStyle)2;
		this.headerPanel.Location = new Point(0, 0);
		this.headerPanel.SetRowCount(1);
		this.headerPanel.Size = new Size(1019, 26);
		((NRenderInfo)this.headerPanel.StrokeInfo).Draw = false;
		this.headerPanel.TabIndex = 19;

		this.largeToolbar = new StyledToolbar();
		this.headerPanel.Controls.Add(this.largeToolbar);
		this.largeToolbar.Visible = false;
		// The large toolbar starts hidden; ApplySmallCommandLayout at the end of this method runs
		// after every control is in place.
		ControlExtensions.ApplyLargeImageSize(this.largeToolbar);
		this.largeToolbar.ImageTextRelation = (ImageTextRelation)3;
		this.largeToolbar.Dock = DockStyle.Left;

		// chartPanel is handed to MapControl.smethod_18 further down together with the header
		// panel.
		this.chartPanel = new Panel
		{
			BackColor = Color.Transparent,
			Dock = DockStyle.Left
		};
		this.headerPanel.Controls.Add(this.chartPanel);

		this.smallToolbar = new StyledToolbar
		{
			Visible = false,
			CommandLayout = (CommandLayout)2,
			Dock = DockStyle.Left,
			ImageTextRelation = (ImageTextRelation)2
		};
		this.headerPanel.Controls.Add(this.smallToolbar);

		// Built here but added to the header only after the profile selector is set up, which
		// fixes its place in the docking order.
		this.optionsToolbar = new StyledToolbar
		{
			Dock = DockStyle.Left,
			Location = new Point(0, 0),
			Name = "barOptions",
			Text = Localizer2.GetLocalizedString("5137"),
			Size = new Size(226, 26),
			ImageTextRelation = (ImageTextRelation)3
		};

		// CommandOpen is a drop-down: its Popup handler runs when the list opens, and the commands
		// added to CommandOpen.Commands below become its items.
		this.CommandOpen = new NCommand();
		this.CommandOpen.Properties.MenuOptions.Shadow = false;
		this.CommandOpen.Properties.DropDownBehavior = (DropDownBehavior)1;
		this.CommandOpen.Properties.ImageInfo.DrawMode = (ImageDrawMode)3;
		this.CommandOpen.Popup += new CommandEventHandler(this.CommandOpen_Popup);
		this.CommandOpen.Properties.ShowArrowStyle = (ShowArrowStyle)1;
		this.CommandOpen.Properties.TooltipHeading = false;

		this.CommandSave = new NCommand();
		this.CommandSave.Properties.TooltipHeading = false;
		this.CommandSave.Click += new CommandEventHandler(this.CommandSave_Click);

		this.CommandClose = new NCommand();
		this.CommandClose.Properties.TooltipHeading = false;
		this.CommandClose.Properties.BeginGroup = true;
		this.CommandClose.Click += new CommandEventHandler(this.CommandClose_Click);

		this.CommandCopy = new NCommand();
		this.CommandCopy.Properties.TooltipHeading = false;
		this.CommandCopy.Click += new CommandEventHandler(this.CommandCopy_Click);

		this.CommandPaste = new NCommand();
		this.CommandPaste.Properties.TooltipHeading = false;
		this.CommandPaste.Click += new CommandEventHandler(this.CommandPaste_Click);

		this.CommandPrint = new NCommand();
		this.CommandPrint.Properties.MenuOptions.Shadow = false;
		this.CommandPrint.Properties.TooltipHeading = false;

		this.CommandExport = new NCommand();
		this.CommandExport.Properties.TooltipHeading = false;
		this.CommandExport.Click += new CommandEventHandler(this.CommandExport_Click);

		this.CommandRefresh = new NCommand();
		this.CommandRefresh.Properties.TooltipHeading = false;
		this.CommandRefresh.Click += new CommandEventHandler(this.CommandGroup_Click);

		this.CommandZoomIn = new NCommand();
		this.CommandZoomIn.Properties.TooltipHeading = false;
		this.CommandZoomIn.Click += new CommandEventHandler(this.CommandZoomIn_Click);
		this.CommandZoomIn.Properties.BeginGroup = true;

		this.CommandZoomOut = new NCommand();
		this.CommandZoomOut.Properties.TooltipHeading = false;
		this.CommandZoomOut.Click += new CommandEventHandler(this.CommandZoomOut_Click);

		this.CommandZoomReset = new NCommand();
		this.CommandZoomReset.Properties.TooltipHeading = false;
		this.CommandZoomReset.Click += new CommandEventHandler(this.CommandZoomReset_Click);

		this.CommandNew = new NCommand();
		this.CommandNew.Properties.BeginGroup = true;
		this.CommandNew.Properties.TooltipHeading = false;
		// Ctrl+F is bound to CommandNew.
		this.CommandNew.Properties.Shortcut = new NShortcut(Keys.F, Keys.Control);
		this.CommandNew.Click += new CommandEventHandler(this.CommandNew_Click);

		this.CommandPan = new NCommand();
		this.CommandPan.Properties.MenuOptions.Shadow = false;
		this.CommandPan.Properties.TooltipHeading = false;
		this.CommandPan.Click += new CommandEventHandler(this.CommandPan_Click);

		this.CommandSelect = new NCommand();
		this.CommandSelect.Properties.TooltipHeading = false;
		this.CommandSelect.Click += new CommandEventHandler(this.CommandUnlock_Click);

		this.PropertiesCommand = new NCommand();
		this.PropertiesCommand.Properties.Style = (CommandStyle)3;
		this.PropertiesCommand.Properties.ShowArrowStyle = (ShowArrowStyle)1;
		this.PropertiesCommand.Properties.ImageInfo.DrawMode = (ImageDrawMode)0;
		this.PropertiesCommand.Properties.TooltipHeading = false;
		this.PropertiesCommand.Click += new CommandEventHandler(this.PropertiesCommand_Click);

		this.CommandOptions = new NCommand();
		this.CommandOptions.Click += new CommandEventHandler(this.CommandOptions_Click);

		this.CommandHelp = new NCommand();
		this.CommandHelp.Click += new CommandEventHandler(this.CommandHelp_Click);

		this.AutoRefreshCommand = new NCommand();
		this.AutoRefreshCommand.Properties.BeginGroup = true;
		this.AutoRefreshCommand.Click += new CommandEventHandler(this.AutoRefreshCommand_Click);

		this.CommandAddFunction = new NCommand();
		this.CommandAddFunction.Click += new CommandEventHandler(this.CommandAddFunction_Click);

		this.CommandRemoveFunction = new NCommand();
		this.CommandRemoveFunction.Properties.BeginGroup = true;
		this.CommandRemoveFunction.Click += new CommandEventHandler(this.CommandRemoveFunction_Click);

		this.CommandMoveUp = new NCommand();
		this.CommandMoveUp.Click += new CommandEventHandler(this.CommandMoveDown_Click);

		this.CommandMoveDown = new NCommand();
		this.CommandMoveDown.Properties.BeginGroup = true;
		this.CommandMoveDown.Click += new CommandEventHandler(this.CommandMoveDown_Click);

		this.CommandShowAll = new NCommand();
		this.CommandShowAll.Properties.ImageInfo.Image = PCSWMM.Properties.Resources.exportImg16;
		this.CommandShowAll.Click += new CommandEventHandler(this.CommandShowAll_Click);

		this.CommandHideAll = new NCommand();
		this.CommandHideAll.Click += new CommandEventHandler(this.CommandHideAll_Click);

		this.CommandEnableAll = new NCommand();
		this.CommandEnableAll.Click += new CommandEventHandler(this.CommandEnableAll_Click);

		this.CommandDisableAll = new NCommand();
		this.CommandDisableAll.Click += new CommandEventHandler(this.CommandDisableAll_Click);

		this.CommandRename = new NCommand();
		this.CommandRename.Click += new CommandEventHandler(this.CommandRename_Click);

		this.AutoScrollCommand = new NCommand();
		this.AutoScrollCommand.Properties.BeginGroup = false;
		this.AutoScrollCommand.Click += new CommandEventHandler(this.AutoScrollCommand_Click);

		// Items appear in the drop-down in the order of this array, ahead of the two commands
		// added after it.
		ListBoxExtensions.AddCommands(this.CommandOpen.Commands, new NCommand[]
		{
			this.CommandHelp,
			this.CommandMoveDown,
			this.CommandHideAll,
			this.CommandEnableAll,
			this.CommandDisableAll,
			this.CommandRename,
			this.CommandShowAll,
			this.AutoRefreshCommand
		});
		// The options item is added only if a network is loaded while the toolbar is built;
		// loading one later leaves it out of this drop-down.
		if (FormMain.IsNetworkLoaded)
		{
			this.CommandOpen.Commands.Add(this.CommandOptions);
		}
		// Added after the optional options item, so it always closes the list.
		this.CommandOpen.Commands.Add(this.AutoScrollCommand);

		// copyMenu gets the filter, sort, group, ungroup and lock commands below.
		this.copyMenu = new TimedContextMenu();

		this.CommandFilter = new NCommand();
		this.CommandFilter.Click += new CommandEventHandler(this.CommandFilter_Click);

		this.CommandSort = new NCommand();
		this.CommandSort.Click += new CommandEventHandler(this.CommandSort_Click);

		this.CommandGroup = new NCommand();
		this.CommandGroup.Properties.BeginGroup = true;
		this.CommandGroup.Click += new CommandEventHandler(this.CommandGroup_Click);

		this.CommandUngroup = new NCommand();
		this.CommandUngroup.Properties.BeginGroup = true;
		this.CommandUngroup.Click += new CommandEventHandler(this.CommandUngroup_Click);

		this.CommandLock = new NCommand();
		this.CommandLock.Click += new CommandEventHandler(this.CommandLock_Click);

		ListBoxExtensions.AddCommands(this.copyMenu.Commands, new NCommand[]
		{
			this.CommandFilter,
			this.CommandSort,
			this.CommandGroup,
			this.CommandUngroup,
			this.CommandLock
		});

		this.CommandUnlock = new NCommand();
		this.CommandUnlock.Properties.BeginGroup = true;
		this.CommandUnlock.Click += new CommandEventHandler(this.CommandUnlock_Click);

		this.CommandPlay = new NCommand();
		this.CommandPlay.Click += new CommandEventHandler(this.CommandPlay_Click);

		this.CommandExportData = new NCommand();
		this.CommandExportData.Properties.BeginGroup = true;
		this.CommandExportData.Click += new CommandEventHandler(this.CommandExportData_Click);

		this.CommandImport = new NCommand();
		this.CommandImport.Click += new CommandEventHandler(this.CommandImport_Click);

		// Runs after every command field above is assigned.
		this.BuildCopyMenu();

		this.profileSelector = new ProfileSelector();
		this.profileSelector.Location = new Point(406, 0);
		// Only the height is scaled for screen DPI; the width stays 166.
		this.profileSelector.Size = new Size(166, AppHelpers.ScaleVertical(21));
		this.profileSelector.TabIndex = 23;
		this.profileSelector.SelectedIndexChanged(new EventHandler(this.OnFunctionSelectionChanged));
		// Localized strings, a button style and this control are passed to the selector's
		// AddFavorite call.
		this.profileSelector.AddFavorite(Localizer2.GetLocalizedString("5165"), Localizer2.GetLocalizedString("473"), ButtonStyle.const_1, this);

		// The options toolbar and profile selector are added after the others, behind them in the
		// docking order.
		this.headerPanel.Controls.Add(this.optionsToolbar);
		this.headerPanel.Controls.Add(this.profileSelector);

		this.titleLabel = new Label
		{
			AutoSize = true,
			BackColor = Color.Transparent
		};
		this.headerPanel.Controls.Add(this.titleLabel);

		this.lineControl = MapControl.smethod_18(this.chartPanel, this.headerPanel);
		this.headerPanel.Paint += new PaintEventHandler(this.headerPanel_Paint);
		((ISupportInitialize)this.headerPanel).EndInit();
		// ResumeLayout(false) skips an immediate pass, and PerformLayout then lays out all
		// children once.
		this.headerPanel.ResumeLayout(false);
		this.headerPanel.PerformLayout();
		this.ApplySmallCommandLayout();
	}

	/// <summary>
	/// Replaces EPANET patterns with data taken from the open time series, unless the realtime run
	/// manager blocks it.
	/// </summary>
	private void CommandDisableAll_Click(object sender, CommandEventArgs e)
	{
		// If either realtime check is true, help is shown and nothing is exported.
		if (this.mainForm.GetRealtimeRunManager().method_0() || this.mainForm.GetRealtimeRunManager().method_1())
		{
			this.mainForm.GetRealtimeRunManager().ShowHelp();
			return;
		}
		// Runs only on the EPANET engine with a project loaded; otherwise the click does nothing.
		if (this.mainForm.IsEpanetEngine() && this.mainForm.GetEpanetProject() != null)
		{
			bool useTimeRange;
			// A false result means the dialog was cancelled or failed, so no export happens.
			if (!this.ConfirmDateRange(this.timeRange, this.timeSeriesTypes.Count, out useTimeRange))
			{
				return;
			}
			// useTimeRange from the dialog chooses whether BuildFileType limits the data to the
			// time range.
			FileType fileType = this.BuildFileType(useTimeRange);
			this.ExportPatterns(fileType);
		}
	}

	/// <summary>
	/// Returns true to go on, with useTimeRange telling whether to limit data to the range; returns
	/// false on cancel or error.
	/// </summary>
	private bool ConfirmDateRange(TimeRange range, int seriesCount, out bool useTimeRange)
	{
		// With no valid range there is nothing to ask, so the method returns true and useTimeRange
		// stays true.
		useTimeRange = true;
		if (range == null || !range.IsValid)
		{
			return true;
		}
		try
		{
			DateTime start = range.StartTime;
			DateTime end = range.EndTime;
			TimeSpan span;
			// The span is always taken as a positive value, whatever order the two ends are stored
			// in.
			if (start > end)
			{
				span = start - end;
			}
			else
			{
				span = end - start;
			}
			TaskDialog dialog = new TaskDialog(this.mainForm);
			string heading = Localizer2.GetLocalizedString("5268");
			string text = Localizer2.GetLocalizedString("9672");
			// Result 1 is the limited option; its text shows the series count and the span in
			// hours rounded to two places, so a 90-minute range reads 1.5.
			dialog.AddButtonWithDetail(1, PCSWMM.Properties.Resources.graph48S, heading, string.Format(text, seriesCount, Math.Round(span.TotalHours, 2)));
			heading = Localizer2.GetLocalizedString("5270");
			text = Localizer2.GetLocalizedString("9673");
			// Result 0 is the option that takes all data, setting useTimeRange to false.
			dialog.AddButtonWithDetail(0, PCSWMM.Properties.Resources.graph48, heading, string.Format(text, seriesCount));
			heading = Localizer2.GetLocalizedString("9674");
			text = Localizer2.GetLocalizedString("9675");
			dialog.ConfigureDialogWithDetails(heading, string.Format(text, seriesCount), null, (TaskDialogButtons)2, 1);
			// Any result other than 0 or 1, such as closing the dialog, falls through to return
			// false.
			int choice = dialog.ShowDialog();
			if (choice == 0)
			{
				useTimeRange = false;
				return true;
			}
			if (choice == 1)
			{
				return true;
			}
		}
		catch (Exception ex)
		{
			// An exception is shown to the user and the method returns false, so the caller stops.
			AppHelpers.ShowErrorDialog(ex, null);
		}
		return false;
	}

	/// <summary>
	/// Returns how many patterns the project took in; 0 if none were built or an error was shown.
	/// </summary>
	internal int ExportPatterns(FileType fileType)
	{
		int exported = 0;
		try
		{
			StringBuilder log = new StringBuilder();
			// Always false here, and passed to UpdatePatterns as its replace argument.
			bool replace = false;
			// BuildPatterns writes notes to log while building; a null fileType gives no patterns.
			List<TPattern> patterns = (fileType != null) ? fileType.BuildPatterns(log) : null;
			// Nothing to send, so the project, log and gallery are left untouched.
			if (patterns == null || patterns.Count == 0)
			{
				return 0;
			}
			string firstName;
			string lastName;
			// The command's own text is passed to UpdatePatterns, whose out values give the first
			// and last pattern names it handled.
			exported = this.mainForm.GetEpanetProject().UpdatePatterns(patterns, replace, this.CommandDisableAll.Properties.Text, out firstName, out lastName);
			// Notes from building are logged only if there are any.
			if (log.Length > 0)
			{
				this.mainForm.WriteLogMessage(log.ToString(), AppConstants.ApplicationTitle);
			}
			this.mainForm.RefreshStatusSafe(true);
			this.mainForm.ProjectCtrl.RefreshGallery();
			// The pattern form opens on the first name only when at least one pattern went in.
			if (exported > 0)
			{
				this.mainForm.gclass27_0.ShowPatternForm(firstName);
			}
		}
		catch (Exception ex)
		{
			AppHelpers.ShowErrorDialog(ex, null);
		}
		return exported;
	}

	/// <summary>
	/// Replaces the SWMM project's event list with the storm events that method_55 returns.
	/// </summary>
	private void CommandHideAll_Click(object sender, CommandEventArgs e)
	{
		try
		{
			if (this.mainForm.IsSwmmEngine() && this.mainForm.GetProject() != null)
			{
				List<DisaggregationEngine.StormEvent> events;
				// If method_55 returns false, the existing events stay untouched.
				if (this.EventsManager.method_55(out events))
				{
					// The old list is cleared first, so the result holds only the new events.
					this.mainForm.GetProject().Events.Clear();
					// Each event becomes one line: its start and end stamps in this pattern,
					// separated by a space.
					string format = "MM/dd/yyyy HH:mm";
					for (int i = 0; i < events.Count; i++)
					{
						string line = events[i].StartTime.ToString(format) + " " + events[i].EndTime.ToString(format);
						this.mainForm.GetProject().Events.Add(line);
					}
					this.mainForm.RefreshStatusSafe(true);
				}
			}
		}
		catch (Exception ex)
		{
			AppHelpers.ShowErrorDialog(ex, null);
		}
	}

	/// <summary>
	/// Copies time series into a file stored next to a chosen map layer, matching series IDs to the
	/// layer's shape IDs and asking the user about IDs that don't match and entries that already
	/// exist.
	/// </summary>
	private void CommandRename_Click(object sender, CommandEventArgs e)
	{
		try
		{
			List<string> names = new List<string>();
			TGIS_LayerVector layer;
			int selectedIndex = 0;
			// Lists vector layers that have a file path; selectedIndex ends at the current layer's
			// place in that list, or 0 if it isn't there.
			for (int i = 0; i < this.mainForm.tgis_ViewerWnd_0.Items.Count; i++)
			{
				TGIS_LayerVector candidate = this.mainForm.tgis_ViewerWnd_0.Items[i] as TGIS_LayerVector;
				if (candidate != null)
				{
					layer = candidate;
					if (!string.IsNullOrEmpty(layer.Path))
					{
						// A layer named "2D cells" is left out only on the SWMM engine when the
						// mesh builder's bool_4 is true.
						if (!this.mainForm.IsSwmmEngine() || !this.mainForm.GetMeshBuilder().bool_4 || layer.Name != "2D cells")
						{
							if (layer == this.mainForm.GetCurrentLayer())
							{
								selectedIndex = names.Count;
							}
							names.Add(layer.Name);
						}
					}
				}
			}
			// With no usable layer there is nothing to copy to.
			if (names.Count == 0)
			{
				FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("829") + "\r\n" + Localizer2.GetLocalizedString("4868"), MessageBoxIcon.Hand);
				return;
			}
			string functionName = null;
			// A level-2 tree node is a function and a level-3 node is a series under one, so
			// either way functionName names the function.
			if (this.fileTree.SelectedNode != null && this.fileTree.SelectedNode.Level > 1)
			{
				if (this.fileTree.SelectedNode.Level == 2)
				{
					functionName = this.fileTree.SelectedNode.Text;
				}
				else if (this.fileTree.SelectedNode.Level == 3)
				{
					functionName = this.fileTree.SelectedNode.Parent.Text;
				}
			}
			// The form needs either open series or a selected function as its source.
			if (this.timeSeriesTypes == null || this.timeSeriesTypes.Count == 0)
			{
				if (string.IsNullOrEmpty(functionName))
				{
					FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("4655"), MessageBoxIcon.Hand);
					return;
				}
			}
			int seriesCount = (this.timeSeriesTypes != null) ? this.timeSeriesTypes.Count : 0;
			FormAdd2Layer form = new FormAdd2Layer(names.ToArray(), selectedIndex, functionName, seriesCount)
			{
				Owner = this.mainForm
			};
			DialogResult result = form.ShowDialog();
			// The form's values are read before it is disposed, then used only if the user pressed
			// OK.
			string layerName = form.selectedLayer;
			int source = form.selectedItemTag;
			int fileKind = form.selectedUnitType;
			form.Dispose();
			if (result != DialogResult.OK)
			{
				return;
			}
			layer = (TGIS_LayerVector)this.mainForm.tgis_ViewerWnd_0.Get(layerName);
			if (layer == null)
			{
				return;
			}
			string idField;
			// Without an ID field the shapes can't be matched to series IDs, so the copy stops.
			if (!RadarDataManager.TryFindIdField(layer, out idField))
			{
				FormMessage.ShowTextWithIcon(string.Format(Localizer2.GetLocalizedString("2647") + "\r\n\r\n" + Localizer2.GetLocalizedString("814") + "\r\n\r\n" + Localizer2.GetLocalizedString("1375"), layerName), MessageBoxIcon.Hand);
				return;
			}
			// Case-insensitive, so "J1" and "j1" count as the same ID.
			Dictionary<string, int> skipIds = new Dictionary<string, int>(StringComparer.InvariantCultureIgnoreCase);
			List<long> uids = AppHelpers.GetAllShapeIds(layer);
			StringBuilder messages = new StringBuilder();
			// Shapes with an empty ID and second shapes with an already seen ID are logged and not
			// added; each distinct ID is kept once.
			for (int i = 0; i < uids.Count; i++)
			{
				string shapeId = AppHelpers.GetShapeFieldString(layer.GetShape(uids[i]).MakeEditable(), idField);
				if (string.IsNullOrEmpty(shapeId))
				{
					messages.AppendLine(string.Format(Localizer2.GetLocalizedString("1952"), uids[i]));
				}
				else if (skipIds.ContainsKey(shapeId))
				{
					messages.AppendLine(string.Format(Localizer2.GetLocalizedString("1953"), shapeId, uids[i]));
				}
				else
				{
					skipIds.Add(shapeId, i);
				}
			}
			if (messages.Length > 0)
			{
				this.mainForm.WriteLogMessage(messages.ToString(), AppConstants.ApplicationTitle);
				messages.Length = 0;
			}
			// The layer list is no longer needed; names is reused for the series IDs that match no
			// shape.
			names.Clear();
			FunctionType function = null;
			TimeSeriesType series = null;
			List<TimeSeriesType> sources = new List<TimeSeriesType>();
			// Source 0 takes every location of the function selected in the tree; any other value
			// takes the open series.
			if (source == 0)
			{
				if (this.fileTree.SelectedNode.Level == 2)
				{
					function = (FunctionType)this.fileTree.SelectedNode.Tag;
				}
				else if (this.fileTree.SelectedNode.Level == 3)
				{
					series = (TimeSeriesType)this.fileTree.SelectedNode.Tag;
					function = series.Fn;
				}
				// An output function that isn't loaded yet has no locations until Load runs.
				if (function != null && function.TSFile.IsOutput && !function.Loaded)
				{
					function.Load(function.Index);
				}
				if (function == null || function.Locations == null || function.Locations.Count == 0)
				{
					FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("5223"), MessageBoxIcon.Hand);
					return;
				}
				// Every series goes into sources, but only IDs missing from the layer go into
				// names.
				for (int i = 0; i < function.Locations.Count; i++)
				{
					series = function.Locations[i];
					sources.Add(series);
					if (!skipIds.ContainsKey(series.ID))
					{
						names.Add(series.ID);
					}
				}
			}
			else
			{
				for (int i = 0; i < this.timeSeriesTypes.Count; i++)
				{
					sources.Add(this.timeSeriesTypes[i]);
					if (!skipIds.ContainsKey(this.timeSeriesTypes[i].ID))
					{
						names.Add(this.timeSeriesTypes[i].ID);
					}
				}
			}
			// skipIds changes meaning here: from shape IDs to the series IDs to leave out of the
			// copy.
			if (names.Count > 0)
			{
				TaskDialog dialog = new TaskDialog(this.mainForm);
				// At most five unmatched IDs are listed; with 8, five are shown, then "......" and
				// a line with the remaining 3.
				int shown = 5;
				if (names.Count < 5)
				{
					shown = names.Count;
				}
				for (int i = 0; i < shown; i++)
				{
					messages.AppendLine(names[i] + "<br/>");
				}
				if (names.Count > 5)
				{
					messages.AppendLine("......<br/>");
					messages.AppendLine(string.Format(Localizer2.GetLocalizedString("8148"), names.Count - 5));
				}
				dialog.AddButtonWithDetail(0, null, Localizer2.GetLocalizedString("2865"), Localizer2.GetLocalizedString("12"));
				dialog.AddButtonWithDetail(1, null, Localizer2.GetLocalizedString("29"), Localizer2.GetLocalizedString("1361"));
				string text = string.Format(Localizer2.GetLocalizedString("2212"), layerName);
				dialog.ConfigureDialogWithDetails(Localizer2.GetLocalizedString("8558"), text, messages.ToString(), (TaskDialogButtons)2, 1);
				int choice = dialog.ShowDialog();
				// Result 0 clears the list, so every series is copied, including IDs with no
				// shape.
				if (choice == 0)
				{
					skipIds.Clear();
				}
				else if (choice == 1)
				{
					// Result 1 skips the unmatched IDs; the ContainsKey check stops a repeated ID
					// from throwing on Add.
					skipIds.Clear();
					for (int i = 0; i < names.Count; i++)
					{
						if (!skipIds.ContainsKey(names[i]))
						{
							skipIds.Add(names[i], i);
						}
					}
				}
				else
				{
					// Any other result cancels the whole copy.
					return;
				}
			}
			else
			{
				// All IDs match a shape, so nothing is skipped.
				skipIds.Clear();
			}
			bool replaceAll = false;
			bool skipAll = false;
			string targetPath;
			// Form value 0 gives a .tsb file beside the layer's file; anything else gives .tsf.
			if (fileKind == 0)
			{
				targetPath = Path.ChangeExtension(layer.Path, ".tsb");
			}
			else
			{
				targetPath = Path.ChangeExtension(layer.Path, ".tsf");
			}
			// A file already open at that path is reused; otherwise a new one is made for the
			// path.
			FileType target = this.mainForm.GetContext().FindByPath(targetPath);
			if (target == null)
			{
				target = FileType.FromPath(targetPath);
			}
			else if (target.Format == FileFormat.const_2)
			{
				// An open file of format const_2 is loaded first, so existing entries are found
				// and kept.
				this.EnsureFileLoaded(target);
			}
			for (int i = 0; i < sources.Count; i++)
			{
				series = sources[i];
				// IDs still in skipIds are the ones the user chose to leave out.
				if (skipIds.ContainsKey(series.ID))
				{
					continue;
				}
				if (!series.IsLoaded)
				{
					series.EnsureLoaded();
				}
				// Series go into a function with the same category, type and data units, created
				// in the target if missing.
				function = target.GetOrAddFunction(series.Fn.Category, series.Fn.Type, series.Fn.DataUnits);
				TimeSeriesType destination;
				// An ID already in that function leads to the replace prompt; a new ID is added
				// without asking.
				if (function.TryGetLocation(series.ID, out destination))
				{
					// Once the user picks No to all, every later existing ID is skipped without
					// asking.
					if (skipAll)
					{
						continue;
					}
					// After Yes to all, existing IDs are overwritten without asking.
					if (!replaceAll)
					{
						// No skips this ID and No to all skips the rest; any other answer copies.
						PCSWMM.Utility.DlgResult answer = FormMessage.ShowTextWithKindAndIcon(BuildErrorMessage(series.ID), MessageButtons.const_8, MessageBoxIcon.Question);
						if (answer == PCSWMM.Utility.DlgResult.No)
						{
							continue;
						}
						if (answer == PCSWMM.Utility.DlgResult.No2All)
						{
							skipAll = true;
							continue;
						}
						if (answer == PCSWMM.Utility.DlgResult.Yes2All)
						{
							replaceAll = true;
						}
					}
				}
				else
				{
					// The new entry points back to its function through Fn before its data is
					// copied in.
					destination = new TimeSeriesType
					{
						ID = series.ID,
						Fn = function
					};
					function.Locations.Add(destination);
				}
				// Reached for new IDs and for existing ones the user agreed to overwrite.
				destination.CopyDataFrom(series);
			}
			// A format is set only while the target still has no known format, and it follows
			// the chosen file kind.
			if (target.Format == FileFormat.FileUnknown)
			{
				if (fileKind == 0)
				{
					target.Format = FileFormat.const_0;
				}
				else
				{
					target.Format = FileFormat.const_2;
				}
			}
			// ImportData runs only if at least one function ended up in the target.
			if (target.Fns.Count > 0)
			{
				target.ImportData();
			}
			// The file is tied to the chosen layer before it is put into the context.
			target.tgis_LayerVector_0 = layer;
			this.mainForm.GetContext().ReplaceFile(target);
		}
		catch (Exception ex)
		{
			AppHelpers.ShowErrorDialog(ex, null);
		}
	}

	/// <summary>
	/// Opens the design storm form and, on OK with a series, adds that series as rainfall.
	/// </summary>
	private void CommandPaste_Click(object sender, CommandEventArgs e)
	{
		try
		{
			FormDesignStorm form = new FormDesignStorm(true);
			DialogResult result = form.ShowDialog();
			TTimeseries timeseries = form.GetTimeseries();
			string depthUnit = form.depthUnit;
			int rainFormat = form.GetRainFormatIndex();
			bool importAfterAdd = false;
			// The form's Tag, when it holds a bool, says whether to import the series right after
			// adding it.
			if (form.Tag != null)
			{
				object tag = form.Tag;
				if (tag is bool)
				{
					importAfterAdd = (bool)tag;
				}
			}
			// Values are read from the form before Dispose, as they aren't used afterwards.
			form.Dispose();
			if (result == DialogResult.OK && timeseries != null)
			{
				this.AddRainfallSeries(timeseries, importAfterAdd, rainFormat, depthUnit);
			}
		}
		catch (Exception ex)
		{
			AppHelpers.ShowErrorDialog(ex, null);
		}
	}

	/// <summary>
	/// Puts a rainfall series into the shared temporary file, shows it in the tree and can then
	/// import it.
	/// </summary>
	internal void AddRainfallSeries(TTimeseries timeseries, bool importAfterAdd, int rainFormat, string depthUnit)
	{
		// All such series share one temporary file, found by name or created once.
		FileType file = this.GetOrCreateTempFile();
		string typeName;
		// Format 2 uses the localized rainfall type name; other formats use the plain default
		// label.
		if (rainFormat == 2)
		{
			typeName = GetRainfallTypeName();
		}
		else
		{
			typeName = DefaultFileLabel();
		}
		// A null category is passed; series are grouped by type name and depth unit.
		FunctionType function = file.GetOrAddFunction(null, typeName, depthUnit);
		// A series with the same ID in that function is reused rather than duplicated.
		TimeSeriesType series = function.GetOrAddLocation(timeseries.ID);
		DateTime start;
		// Without a project the series starts at midnight today; otherwise at the project's
		// simulation start.
		if (this.mainForm.GetProject() == null)
		{
			start = DateTime.Now;
			start = new DateTime(start.Year, start.Month, start.Day);
		}
		else
		{
			start = this.mainForm.GetProject().Options.GetSimulationStart(true);
		}
		series.LoadFromTTimeseries(timeseries, start);
		series.IsSelected = true;
		function.IsRainfall = true;
		file.HasChanged = true;
		// Refresh is held off while the file node is added and the old setting restored, so
		// RefreshView below does one refresh.
		bool suppress = this.SuppressRefresh;
		this.SuppressRefresh = true;
		TreeNode fileNode = this.AddFileNode(this.fileTree, file, true);
		this.SuppressRefresh = suppress;
		// Every category and function node under the file is expanded; a function node with no
		// children gets its nodes loaded first.
		if (fileNode != null)
		{
			foreach (TreeNode categoryNode in fileNode.Nodes)
			{
				categoryNode.Expand();
				foreach (TreeNode functionNode in categoryNode.Nodes)
				{
					if (functionNode.Nodes.Count == 0)
					{
						this.LoadFunctionNodes(functionNode, false);
					}
					functionNode.Expand();
				}
			}
		}
		this.RefreshView(true);
		// The import format keyword is picked by the same rainFormat index that chose the type
		// name.
		if (importAfterAdd)
		{
			string extension = FieldCatalog.RainFormatKeywords[rainFormat];
			this.ImportTimeSeries(series, extension, timeseries.Comment);
		}
	}

	/// <summary>
	/// Builds the rainfall type name from a localized word and the default label.
	/// </summary>
	internal static string GetRainfallTypeName()
	{
		string name = Localizer2.GetLocalizedString("4269");
		// A space goes between the two parts except in CJK languages, where words aren't separated
		// by spaces.
		if (!Localizer2.IsCjkLanguage())
		{
			name += " ";
		}
		name += DefaultFileLabel();
		return name;
	}

	/// <summary>
	/// Finds the temporary file by its localized prefix, or creates and registers one.
	/// </summary>
	private FileType GetOrCreateTempFile()
	{
		FileType file = null;
		string prefix = Localizer2.GetLocalizedString("3784");
		for (int i = 0; i < this.GetProjectModel().list_0.Count; i++)
		{
			string name = this.GetProjectModel().list_0[i].Name;
			// A match is the prefix plus exactly four more characters, such as prefix + ".tsf".
			if (name.StartsWith(prefix) && name.Length == prefix.Length + 4)
			{
				// The extension is lowercased first, so ".TSB" matches too; the first match in the
				// list wins.
				string extension = Path.GetExtension(name).ToLower();
				if (extension == ".tmp" || extension == ".tsf" || extension == ".tsb")
				{
					file = this.GetProjectModel().list_0[i];
					break;
				}
			}
		}
		// The new file's path is just its name, it is marked changed, and it is added to the
		// project list so later calls find it.
		if (file == null)
		{
			file = FileType.FromPath(null);
			file.Name = prefix + ".tmp";
			file.FilePath = file.Name;
			file.HasChanged = true;
			this.GetProjectModel().list_0.Add(file);
		}
		return file;
	}
}
