/*
 * Lays out a table control's header toolbar, side panels and grid styles, and switches it among
 * three display modes. InitializeComponents builds the header panel, palette, commands, filter box
 * and toolbars, then applies the small toolbar layout. Resize and ApplyIconSize then lead into
 * LayoutPanels, which stacks the left and main panels and places the side bar. SetViewMode stores
 * the mode and toggles the mode-specific controls, and can reload through ShowTableData or
 * ShowMapView. Those two call it back with reloadData false, so they do not loop. The filter box
 * handler applies a saved favorite through TrySelectLayer, which loads either a layer or a table
 * kind.
 */
using System;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using Nevron.UI;
using Nevron.UI.WinForm.Controls;
using Nevron.GraphicsCore;

public partial class GISTable : UserControl
{
	/// <summary>
	/// Places gcontrol7_0 after whichever header element ends last in the current mode, centers it
	/// vertically in headerPanel, then fits its width to the space left.
	/// </summary>
	private void LayoutSearchBox()
	{
		if (Tab.gcontrol11_0 == null)
		{
			return;
		}
		int x;
		// The first matching case picks the anchor. Value1 follows the palette and Value2 follows
		// rowLayout. Alternate icon size follows gclass113_4 when it is visible, or else
		// gclass113_3 with a wider 12 px gap. Any other case uses the palette when it is visible,
		// or gclass113_0.
		if (GetDisplayMode() == AlignMode.Value1)
		{
			x = cellColorPalette.Right + 6;
		}
		else if (GetDisplayMode() == AlignMode.Value2)
		{
			x = rowLayout.Bounds.Right + 6;
		}
		else if ((Tab.IconSize == FormMain.ExportMode.Alternate))
		{
			if ((gclass113_4.Visible))
			{
				x = gclass113_4.Right + 6;
			}
			else
			{
				x = gclass113_3.Bounds.Right + 12;
			}
		}
		else if ((cellColorPalette.Visible))
		{
			x = (cellColorPalette.Right + 6);
		}
		else
		{
			x = (gclass113_0.Right + 6);
		}
		int y;
		// With large icons, centerLabel sits below the box, so its height and a 6 px gap come off
		// before centering. Example: panel 80, box 21, label 13 gives (80-21-6-13)/2 = 20.
		if ((IsLargeIconSize()))
		{
			y = (headerPanel.Height - gcontrol7_0.Height - 6 - centerLabel.Height) / 2;
		}
		else
		{
			y = (headerPanel.Height - gcontrol7_0.Height) / 2;
		}
		gcontrol7_0.Location = new Point(x, y);
		// The box overruns the 6 px right margin, so it is shrunk to fit, but only when more than
		// 88 px remain. Otherwise its width stays as it was. No shrinking happens while mainForm
		// is minimized.
		if (gcontrol7_0.Bounds.Right > this.ClientSize.Width - 6 && mainForm.WindowState != FormWindowState.Minimized)
		{
			x = (this.ClientSize.Width - 6 - gcontrol7_0.Location.X);
			if (x > 88)
			{
				gcontrol7_0.Width = x;
			}
		}
		else
		{
			// The box fills the remaining width, capped at PreferredWidth when that is positive.
			// Example: client 800 and X 400 give 394, and a PreferredWidth of 250 lowers that to
			// 250.
			x = this.ClientSize.Width - 6 - gcontrol7_0.Location.X;
			if (gcontrol7_0.PreferredWidth > 0 && x > gcontrol7_0.PreferredWidth)
			{
				x = gcontrol7_0.PreferredWidth;
			}
			gcontrol7_0.Width = x;
		}
		gcontrol7_0.Invalidate();
		// Centers centerLabel horizontally under the box and sets it 8 px above the bottom of
		// headerPanel.
		if ((IsLargeIconSize()))
		{
			x = gcontrol7_0.Location.X + (gcontrol7_0.Width - centerLabel.Width) / 2;
			y = headerPanel.Height - 8 - centerLabel.Height;
			centerLabel.Location = new Point(x, y);
		}
	}
	/// <summary>
	/// Colors grid cells for the current layer or table. Any of the guards below ends it early: no
	/// rows, the EPANET engine, no indexed columns, or a mode that is not single. Column styles are
	/// reset first, so coloring starts from plain columns.
	/// </summary>
	private void ExecuteLayerAction()
	{
		try
		{
			if (grid.Rows.Count == 0)
			{
				return;
			}
			if (mainForm.IsEpanetEngine())
			{
				return;
			}
			if (columnIndexByName.Count == 0)
			{
				return;
			}
			if (!IsSingleMode())
			{
				return;
			}
			ApplyColumnStyles();
			if (tgis_Layer_0 != null)
			{
				if (!mainForm.IsKnownLayerName(tgis_Layer_0.Name))
				{
					return;
				}
				// Layer path: the layer's index, found by its name, selects the coloring. Unknown
				// layer names are skipped above.
				int layerIndex = this.mainForm.GetLayerNameIndex(this.tgis_Layer_0.Name);
				this.mainForm.class344_0.ColorLayerCells(layerIndex, this.grid);
				return;
			}
			else
			{
				// Table path: nothing happens without a project, or when currentTableId falls in a
				// map layer category.
				if (this.mainForm.GetProject() == null || this.mainForm.GetProject().IsMapLayerCategory(this.currentTableId))
				{
					return;
				}
				// Table 27 colors by the selected tab. A Tag of 0 passes null, and any other tab
				// passes its text. A Tag that is not a boxed int throws, and the catch below
				// reports it.
				if (this.currentTableId == 27)
				{
					if ((int)((Control)control4_0.SelectedTab).Tag == 0)
					{
						mainForm.class344_0.ColorLandUseCells(grid, null);
					}
					else
					{
						mainForm.class344_0.ColorLandUseCells(grid, ((Control)control4_0.SelectedTab).Text);
					}
				}
				else if ((IsLidTabSelected()))
				{
					// The LID and extra tabs color with the fixed ids 34 and 37 instead of
					// currentTableId.
					mainForm.class344_0.ColorTableCells(34, grid);
				}
				else if ((IsExtraTabSelected()))
				{
					mainForm.class344_0.ColorTableCells(37, grid);
				}
				else
				{
					this.mainForm.class344_0.ColorTableCells(this.currentTableId, this.grid);
				}
			}
		}
		catch (Exception ex)
		{
			AppHelpers.ShowErrorDialog(ex, null);
		}
	}
	/// <summary>
	/// Resets every column's default style by kind, then clears each cell's own Style so the column
	/// style shows through. The cost grows with rows times columns.
	/// </summary>
	private void ApplyColumnStyles()
	{
		try
		{
			if (grid.Rows.Count == 0)
			{
				return;
			}
			// Both styles are clones, so grid.DefaultCellStyle itself is never changed. The second
			// is cloned from the first, so the two differ only in alignment. Each instance is
			// shared by every column of its kind.
			DataGridViewCellStyle dataGridViewCellStyle = grid.DefaultCellStyle.Clone();
			dataGridViewCellStyle.Tag = null;
			DataGridViewCellStyle dataGridViewCellStyle2 = dataGridViewCellStyle.Clone();
			dataGridViewCellStyle2.Alignment = DataGridViewContentAlignment.MiddleRight;
			for (int i = 0; i < grid.Columns.Count; i++)
			{
				if (grid.Columns[i].ReadOnly)
				{
					grid.Columns[i].DefaultCellStyle = this.alternateCellStyle;
				}
				else if ((grid.Columns[i].ValueType == null) || !grid.Columns[i].ValueType.IsValueType)
				{
					grid.Columns[i].DefaultCellStyle = dataGridViewCellStyle;
				}
				else
				{
					grid.Columns[i].DefaultCellStyle = dataGridViewCellStyle2;
				}
				for (int j = 0; j < grid.Rows.Count; j++)
				{
					grid.Rows[j].Cells[i].Style = null;
				}
			}
		}
		catch (Exception ex)
		{
			AppHelpers.ShowErrorDialog(ex, null);
		}
	}
	/// <summary>
	/// DoubleBuffered is a protected property of Control, so it is set through reflection with
	/// NonPublic instance binding.
	/// </summary>
	public static void SetControlDoubleBuffered(Control control, bool enabled)
	{
		typeof(Control).InvokeMember("DoubleBuffered", System.Reflection.BindingFlags.SetProperty | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic, null, control, new object[]
		{
			enabled
		});
	}
	/// <summary>
	/// A left click on a header selects whole columns. A plain click clears the selection and sets
	/// the anchor. Ctrl adds the column to what is already selected. Shift selects every column
	/// between the anchor and the clicked one. ModifierKeys is compared for equality, so Ctrl+Shift
	/// matches neither test.
	/// </summary>
	private void grid_ColumnHeaderMouseClick(object sender, DataGridViewCellMouseEventArgs e)
	{
		if (e.Button == MouseButtons.Left)
		{
			this.columnSelectionActive = true;
			bool ctrlDown = Control.ModifierKeys == Keys.Control;
			int row;
			bool shiftDown = Control.ModifierKeys == Keys.Shift;
			if (!ctrlDown)
			{
				grid.ClearSelection();
			}
			// The anchor is kept only for a Shift click with an anchor set. A Shift click with
			// activeGroupIndex below 0 makes the clicked column the anchor, so the range is that
			// single column.
			if (!shiftDown || this.activeGroupIndex < 0)
			{
				this.activeGroupIndex = e.ColumnIndex;
			}
			// Row-based selection tracking is emptied, because the selection is now column-based.
			selectedRowIndexes.Clear();
			if (!shiftDown)
			{
				row = 0;
				while (row < grid.Rows.Count)
				{
					grid.Rows[row].Cells[e.ColumnIndex].Selected = true;
					row++;
				}
			}
			else
			{
				int columnIndex = e.ColumnIndex;
				int firstColumn;
				int lastColumn;
				// The endpoints are ordered so the loop runs upward. Example: anchor 5 and a click
				// on 2 select columns 2 through 5 in every row.
				if (this.activeGroupIndex > columnIndex)
				{
					firstColumn = columnIndex;
					lastColumn = this.activeGroupIndex;
				}
				else
				{
					firstColumn = this.activeGroupIndex;
					lastColumn = columnIndex;
				}
				row = 0;
				while (row < grid.Rows.Count)
				{
					int column = firstColumn;
					while (column <= lastColumn)
					{
						grid.Rows[row].Cells[column].Selected = true;
						column++;
					}
					row++;
				}
			}
			this.ResetSelectionState();
		}
	}
	internal void RefreshIfCurrent(FavoritePage page)
	{
		// Redraws rowLayout only when the given page is the one it shows.
		if (rowLayout.SelectedPage() == page)
		{
			rowLayout.RefreshDisplay();
		}
	}
	/// <summary>
	/// Switches to Value2 without the reload flag, then loads here itself. It stops when gclass1_0
	/// is null or a pending grid edit cannot be committed. Exceptions are swallowed silently.
	/// </summary>
	private void ShowTableData()
	{
		try
		{
			if (this.mainForm.gclass1_0 == null)
			{
				return;
			}
			if (!TryCommitGridEdit())
			{
				return;
			}
			SetViewMode(AlignMode.Value2, false);
			RefreshLayerTable();
			RefreshHeaderStyles();
			FitColumnWidths();
			AlignColumnsByType();
		}
		catch
		{
		}
	}
	/// <summary>
	/// Acts only for a layer whose name is known. It enables rowLayout, resets styles, opens the
	/// layer's page into the grid through ModelBridge, then resets the editor.
	/// </summary>
	internal void RefreshLayerTable()
	{
		if (this.tgis_Layer_0 != null)
		{
			if (!this.mainForm.IsKnownLayerName(this.tgis_Layer_0.Name))
			{
				return;
			}
			rowLayout.Enabled = true;
			ApplyColumnStyles();
			int layerIndex = this.mainForm.GetLayerNameIndex(this.tgis_Layer_0.Name);
			this.mainForm.ModelBridge.OpenPage(layerIndex, this.grid);
			ResetEditor();
		}
	}
	private void SetViewMode(AlignMode mode, bool reloadData = false)
	{
		// Value1 shows headerLabel and the palette, and Value2 shows rowLayout. secondaryInfoLabel
		// also needs large icons, and commandCopy is checked in any mode but Value0.
		SetDisplayMode(mode);
		headerLabel.Visible = (cellColorPalette.Visible = GetDisplayMode() == AlignMode.Value1);
		rowLayout.Visible = (GetDisplayMode() == AlignMode.Value2);
		secondaryInfoLabel.Visible = (rowLayout.Visible && IsLargeIconSize());
		commandCopy.Checked = (GetDisplayMode() != AlignMode.Value0);
		LayoutInfoControls();
		// With reloadData, the data path for the new mode is chosen. Value0 only resets column
		// styles.
		if (reloadData)
		{
			if ((GetDisplayMode() == AlignMode.Value2))
			{
				ShowTableData();
			}
			else if ((GetDisplayMode() == AlignMode.Value1))
			{
				ShowMapView();
			}
			else
			{
				ApplyColumnStyles();
			}
		}
		layerGallery.UpdateHostVisibility();
	}
	/// <summary>
	/// Uses the same guards as ShowTableData, then applies cell coloring. With Alternate icon size
	/// it adjusts the toolbar styles using the inverse of IsSingleMode.
	/// </summary>
	private void ShowMapView()
	{
		try
		{
			if (this.mainForm.gclass1_0 == null)
			{
				return;
			}
			if (!TryCommitGridEdit())
			{
				return;
			}
			SetViewMode(AlignMode.Value1, false);
			ExecuteLayerAction();
			RefreshHeaderStyles();
			if ((this.Tab.IconSize == FormMain.ExportMode.Alternate))
			{
				AdjustToolbarStyles(!IsSingleMode());
			}
			FitColumnWidths();
			AlignColumnsByType();
		}
		catch
		{
		}
	}
	/// <summary>
	/// Refreshes the tab's home strip, then lays out the panels. Exceptions here go to the console,
	/// not to a dialog.
	/// </summary>
	private void GISTable_Resize(object sender, EventArgs e)
	{
		try
		{
			if (this.Tab == null)
			{
				return;
			}
			Tab.RefreshHomeStrip();
			LayoutPanels();
		}
		catch (Exception et)
		{
			System.Console.Write(et.ToString());
		}
	}
	/// <summary>
	/// Stacks pnlLeft under gclass113_0. The panels start at x = -1 and are sized 1 px larger, so
	/// they reach one pixel past the edges. With hasPendingChanges, pnlMain starts after pnlLeft
	/// plus the splitter width, one pixel higher. Example: toolbar 34, pnlLeft.Right 200 and
	/// splitter 4 put pnlMain at (204, 33).
	/// </summary>
	private void LayoutPanels()
	{
		if (this.gclass113_0 == null)
		{
			return;
		}
		int top = gclass113_0.Height;
		pnlLeft.Location = new Point(-1, top);
		this.pnlLeft.Height = this.ClientSize.Height - top + 1;
		this.galleryPanelHost.Height = this.pnlLeft.Height;
		int left = -1;
		if ((this.hasPendingChanges))
		{
			left = this.pnlLeft.Bounds.Right + this.mainForm.OuterSplitterWidth();
			this.galleryPanelHost.Visible = true;
			top--;
		}
		else
		{
			this.galleryPanelHost.Visible = false;
		}
		pnlMain.Location = new Point(left, top);
		this.pnlMain.Width = this.Width + 1 - left;
		this.pnlMain.Height = this.Height - top + 1;
		// The header toolbars are laid out again only when headerPanel's height differs from top +
		// 2.
		if (this.headerPanel.Height != top + 2)
		{
			this.headerPanel.LayoutToolbars();
		}
		int height = this.pnlMain.Height;
		int width = this.pnlMain.Width;
		// The no-data label spans pnlMain less 12 px, starts 5 px from the left, and is centered
		// vertically using headerLabel's height.
		this.lblNoDataSet.Width = width - 12;
		this.lblNoDataSet.Location = new Point(5, (height - headerLabel.Height) / 2);
		this.LayoutSideBar();
		this.SetInfoText(null, -1);
		grid.BringToFront();
		layerGallery.UpdateHostVisibility();
	}
	/// <summary>
	/// Acts only with hasPendingChanges. Under the SWMM or EPANET engine, with gallery items
	/// present, layerGallery starts just below the last item. Otherwise it starts at -1. Example: 3
	/// items of height 24 at Y 0 give 73. Its height runs to pnlLeft's bottom plus 1.
	/// </summary>
	private void LayoutSideBar()
	{
		if ((this.hasPendingChanges))
		{
			int left = -1;
			int top;
			if (galleryPanel.Items.Count > 0 && hasPendingChanges && (mainForm.IsSwmmEngine() || mainForm.IsEpanetEngine()))
			{
				top = galleryPanel.Items.Count * galleryPanel.ItemSize.Height + 1 + galleryPanel.Location.Y;
			}
			else
			{
				top = -1;
			}
			layerGallery.Location = new Point(left, top);
			layerGallery.Height = pnlLeft.ClientSize.Height + 1 - top;
		}
	}
	/// <summary>
	/// Returns an icon size of 32 or 16. The result is 32 without a parent, with a zero-width
	/// parent, when hidden, or at a client width of 658 or more, and 16 below that. As a side
	/// effect, it re-places the search box when the tools end past its left edge.
	/// </summary>
	internal int GetPanelWidth()
	{
		if (this.Parent == null)
		{
			return 32;
		}
		if (this.Parent.Width == 0)
		{
			return 32;
		}
		Size clientSize = this.ClientSize;
		int width = clientSize.Width;
		int minWidth = 658;
		if (!this.Visible)
		{
			return 32;
		}
		int toolsEnd;
		if (GetDisplayMode() == AlignMode.Value1)
		{
			Point location = cellColorPalette.Location;
			toolsEnd = (location.X + cellColorPalette.Width + 6);
		}
		else if (GetDisplayMode() == AlignMode.Value2)
		{
			toolsEnd = (rowLayout.Bounds.Right + 6);
		}
		else
		{
			Point location2 = gclass113_0.Location;
			toolsEnd = (location2.X + gclass113_0.Width + 6);
		}
		int toolsRight = toolsEnd;
		Point location3 = gcontrol7_0.Location;
		if (toolsRight > location3.X)
		{
			LayoutSearchBox();
		}
		if (width >= minWidth)
		{
			return 32;
		}
		return 16;
	}
	internal void ApplyIconSize(FormMain.ExportMode mode)
	{
		// When the size is unchanged since the last call and the toolbar already has this mode's
		// icon size, only the search box is moved. Otherwise the size is recorded and the full
		// layout runs.
		if (this.Width == this.lastWidth && this.Height == this.lastHeight && Tab.gcontrol11_0.IsToolbarIconSize(this.gclass113_0, mode))
		{
			this.LayoutSearchBox();
			return;
		}
		this.lastHeight = this.Height;
		this.lastWidth = this.Width;
		// The first test is redundant, because Alternate is already not const_0; only Alternate
		// takes the ApplyLargeToolbarLayout path.
		if (mode != FormMain.ExportMode.Standard && mode == FormMain.ExportMode.Alternate)
		{
			this.ApplyLargeToolbarLayout();
		}
		else
		{
			this.ApplySmallToolbarLayout();
		}
		// The panels are laid out after either toolbar layout, because LayoutPanels reads
		// gclass113_0's height.
		this.LayoutPanels();
	}
	/// <summary>
	/// The build order matters. gclass113_0 must exist before CreateViewCommand adds commandCopy to
	/// it, and headerPanel before anything is added to it. Layout stays suspended until the end.
	/// </summary>
	private void InitializeComponents()
	{
		lblNoDataSet.Item.ContentAlign = ContentAlignment.MiddleCenter;
		lblNoDataSet.Item.HyperLinkClick += OnNoDataLinkClicked;
		GISTable table = this;
		CellColorPalette palette = new CellColorPalette();
		palette.Location = new Point(324, 3);
		palette.Size = new Size(AppHelpers.ScaleHorizontal(80), 28);
		palette.TabIndex = 57;
		// The palette starts at -1, and its picked value is passed to ApplyCellColor.
		palette.SetValue(-1);
		table.cellColorPalette = palette;
		cellColorPalette.AddValuePickedHandler(new LegendCommandInvokedHandler(this.ApplyCellColor));
		headerLabel = new Label
		{
			AutoSize = true,
			BackColor = Color.Transparent,
			Location = new Point(254, 3),
			Size = new Size(64, 13),
			TabIndex = 53,
			TextAlign = ContentAlignment.TopRight
		};
		this.gclass113_0 = new StyledToolbar
		{
			Location = new Point(0, 0),
			Size = new Size(202, 34),
			ImageTextRelation = (ImageTextRelation)3
		};
		this.headerPanel = new ToolbarDecorator();
		headerPanel.SuspendLayout();
		this.SuspendLayout();
		this.Controls.Add(this.headerPanel);
		this.headerPanel.Controls.Add(this.cellColorPalette);
		this.headerPanel.Controls.Add(this.headerLabel);
		this.headerPanel.Dock = DockStyle.Top;
		this.headerPanel.FillInfo.FillStyle = (FillStyle)2;
		this.headerPanel.SetRowCount(1);
		this.headerPanel.StrokeInfo.Draw = false;
		this.headerPanel.TabIndex = 0;
		this.commandMenu = CreateMenuCommand();
		this.cellAlignCommand = new NCommand();
		this.cellAlignCommand.Properties.TooltipHeading = false;
		this.cellAlignCommand.Properties.BeginGroup = true;
		this.cellAlignCommand.Click += cellAlignCommand_Click;
		this.commandSynchronize = new NCommand();
		this.commandSynchronize.Properties.TooltipHeading = false;
		this.commandSynchronize.Click += commandSynchronize_Click;
		this.commandOpen = new NCommand();
		this.commandOpen.Properties.TooltipHeading = false;
		this.commandOpen.Click += copySelectionCommand_Click;
		this.commandOpen.Properties.BeginGroup = true;
		this.commandSave = new NCommand();
		this.commandSave.Properties.TooltipHeading = false;
		this.commandSave.Click += pasteCommand_Click;
		this.commandClose = new NCommand();
		this.commandClose.Properties.TooltipHeading = false;
		this.commandClose.Click += deleteRowsCommand_Click;
		this.beginGroupCommand = new NCommand();
		this.beginGroupCommand.Properties.TooltipHeading = false;
		this.beginGroupCommand.Properties.BeginGroup = true;
		this.commandDeleteRow = new NCommand();
		this.commandDeleteRow.Properties.TooltipHeading = false;
		this.commandMoveDown = new NCommand();
		this.commandMoveDown.Properties.TooltipHeading = false;
		this.CreateViewCommand();
		this.commandPaste = new NCommand();
		this.commandPaste.Properties.TooltipHeading = false;
		this.commandPaste.Properties.Style = (CommandStyle)3;
		this.commandPanelRight = new NCommand();
		this.commandPanelRight.Click += commandPanelRight_Click;
		this.commandPanelDouble = new NCommand();
		this.commandPanelDouble.Click += commandPanelDouble_Click;
		this.centerSelectionCommand = new NCommand();
		this.centerSelectionCommand.Click += centerSelectionCommand_Click;
		// The Center Selection and Synchronize Table check states are read from the registry,
		// defaulting to false and true.
		this.centerSelectionCommand.Checked = AppHelpers.ReadRegistryBool(null, "General", "Center Selection", false);
		this.commandExport = new NCommand();
		this.commandExport.Properties.BeginGroup = true;
		this.commandExport.Click += commandExport_Click;
		this.addRecordCommand = new NCommand();
		this.addRecordCommand.Properties.BeginGroup = true;
		this.addRecordCommand.Click += addRecordCommand_Click;
		this.commandRefresh = new NCommand();
		this.commandRefresh.Properties.BeginGroup = true;
		this.commandRefresh.Checked = true;
		this.commandRefresh.Click += commandRefresh_Click;
		this.commandFilter = new NCommand
		{
			Checked = AppHelpers.ReadRegistryBool(null, "General", "Synchronize Table", true)
		};
		this.commandFilter.Click += commandFilter_Click;
		this.commandSort = new NCommand();
		this.commandSort.Click += commandSort_Click;
		this.beginGroupCommand.Click += beginGroupCommand_Click;
		// Several commands share handlers. For example, commandDeleteRow and commandAddFavorite
		// both select shapes, and commandOpen and commandRemoveFavorite both copy the selection.
		this.commandDeleteRow.Click += SelectShapesCommand_Click;
		this.commandMoveDown.Click += searchCommand_Click;
		this.commandPaste.Click += commandPaste_Click;
		// Menu entries appear in this array's order, and menuCommand_Popup runs when the menu
		// opens.
		ListBoxExtensions.AddCommands(this.commandMenu.Commands, new NCommand[]
		{
			this.commandPanelRight,
			this.commandPanelDouble,
			this.centerSelectionCommand,
			this.commandExport,
			this.addRecordCommand,
			this.commandRefresh,
			this.commandFilter,
			this.commandSort
		});
		this.commandMenu.Popup += menuCommand_Popup;
		this.gclass84_0 = new TimedContextMenu();
		this.commandAddFavorite = new NCommand();
		this.commandAddFavorite.Click += SelectShapesCommand_Click;
		this.commandRemoveFavorite = new NCommand();
		this.commandRemoveFavorite.Properties.BeginGroup = true;
		this.commandRemoveFavorite.Click += copySelectionCommand_Click;
		this.commandRenameFavorite = new NCommand();
		this.commandRenameFavorite.Click += pasteCommand_Click;
		this.centerViewCommand = new NCommand();
		this.centerViewCommand.Properties.BeginGroup = true;
		this.centerViewCommand.Click += deleteRowsCommand_Click;
		// The second context menu reuses the copy, paste and delete-rows handlers that were wired
		// above.
		ListBoxExtensions.AddCommands(this.gclass84_0.Commands, new NCommand[]
		{
			this.commandAddFavorite,
			this.commandRemoveFavorite,
			this.commandRenameFavorite,
			this.centerViewCommand
		});
		this.centerLabel = this.CreateTitleLabel();
		this.headerPanel.Controls.Add(this.centerLabel);
		this.CreateFilterBox();
		this.gclass113_4 = MapControl.smethod_16(32, headerPanel);
		this.rightPanelHost = MapControl.smethod_17(this.headerPanel);
		this.gclass113_3 = MapControl.smethod_16(16, headerPanel);
		this.gclass113_2 = MapControl.smethod_16(32, headerPanel);
		this.leftPanelHost = MapControl.smethod_17(this.headerPanel);
		this.gclass113_1 = MapControl.smethod_16(16, headerPanel);
		this.gclass113_0.Dock = DockStyle.Left;
		this.headerPanel.Controls.Add(this.gclass113_0);
		this.headerPanel.Paint += this.headerPanel_Paint;
		this.leftSeparator = MapControl.smethod_18(this.leftPanelHost, headerPanel);
		this.bottomSeparator = MapControl.smethod_18(this.rightPanelHost, headerPanel);
		CreateSummaryControls();
		// The small toolbar layout is applied while layout is suspended, so the first layout pass
		// uses small icons.
		this.ApplySmallToolbarLayout();
		headerPanel.ResumeLayout(false);
		this.headerPanel.PerformLayout();
		this.ResumeLayout(false);
		this.PerformLayout();
	}
	internal static NCommand CreateMenuCommand()
	{
		// Builds a drop-down command with the menu16 image, tooltips on and no menu shadow.
		// InitializeComponents uses it for commandMenu.
		NCommand nCommand = new NCommand();
		nCommand.Properties.MenuOptions.Shadow = false;
		nCommand.Properties.MenuOptions.DisplayTooltips = true;
		nCommand.Properties.ShowArrowStyle = (ShowArrowStyle)1;
		nCommand.Properties.DropDownBehavior = (DropDownBehavior)1;
		nCommand.Properties.ImageInfo.DrawMode = (ImageDrawMode)3;
		nCommand.Properties.TooltipHeading = false;
		nCommand.Properties.ImageInfo.Image = PCSWMM.Properties.Resources.menu16;
		return nCommand;
	}
	private Label CreateTitleLabel()
	{
		return new Label
		{
			AutoSize = true,
			BackColor = Color.Transparent,
			ForeColor = FormMain.darkGrayColor
		};
	}
	/// <summary>
	/// Builds the filter box with a vertically scaled height, hooks OnFilterChanged, adds one
	/// localized favorite entry, and places it in headerPanel, which must already exist.
	/// </summary>
	private void CreateFilterBox()
	{
		gcontrol7_0 = new ProfileSelector
		{
			Location = new Point(406, 0),
			Size = new Size(166, AppHelpers.ScaleVertical(21)),
			TabIndex = 23
		};
		gcontrol7_0.SelectedIndexChanged(new EventHandler(OnFilterChanged));
		gcontrol7_0.AddFavorite(Localizer2.GetLocalizedString("7908"), Localizer2.GetLocalizedString("472"), ButtonStyle.const_2, this);
		this.headerPanel.Controls.Add(this.gcontrol7_0);
	}
	private void CreateViewCommand()
	{
		this.commandCopy = new NCommand();
		this.commandCopy.Properties.TooltipHeading = false;
		this.gclass113_0.Commands.Add(this.commandCopy);
		this.commandCopy.Click += this.commandCopy_Click;
	}
	private void commandCopy_Click(object sender, CommandEventArgs e)
	{
		this.ShowViewPopup();
	}
	/// <summary>
	/// Does nothing unless MyPopup.CanActivate allows it. The gallery preselects the current mode
	/// and is placed at commandCopy's left edge, 2 px up. The click time is stamped after Display,
	/// and the panel and popup are disposed before the method returns.
	/// </summary>
	private void ShowViewPopup()
	{
		if (!MyPopup.CanActivate())
		{
			return;
		}
		NPopup nPopup = this.mainForm.CreatePopup(this);
		DataSourceGalleryPanel panel = DataSourceGalleryPanel.Create(nPopup);
		panel.SelectKind(this.GetDisplayMode());
		panel.ItemClick += this.OnViewItemClick;
		nPopup.PlacementTarget = (Control)this.commandCopy.Parent;
		nPopup.PlacementInfo.Offset = new NPoint((float)commandCopy.VisualState.Bounds.Left, -2f);
		nPopup.HostedControl = panel;
		nPopup.Size = new NSize(((Control)panel).Size);
		nPopup.Display();
		MyPopup.lastClickTime = DateTime.Now;
		((IDisposable)panel).Dispose();
		panel = null;
		((IDisposable)nPopup).Dispose();
	}
	private void OnViewItemClick(object sender, NGalleryItemEventArgs e)
	{
		// Only items whose Tag is an AlignMode count, and a reload runs only when the mode
		// changes.
		object tag = e.Item.Label.Tag;
		if (tag is AlignMode)
		{
			AlignMode mode = (AlignMode)tag;
			if (mode != this.GetDisplayMode())
			{
				this.SetViewMode(mode, true);
			}
		}
	}
	private void commandSort_Click(object sender, CommandEventArgs e)
	{
		this.mainForm.ShowPreferences(false, false, false);
	}
	/// <summary>
	/// In Alternate icon size, both separators are sized to the toolbar height less 9 on each
	/// paint. The left one sits just before gclass113_2. The other sits before gclass113_4, or 6 px
	/// past gclass113_3 when that is hidden. Location is assigned only when it differs.
	/// </summary>
	private void headerPanel_Paint(object sender, PaintEventArgs e)
	{
		if ((this.tab.gcontrol11_0 == null))
		{
			return;
		}
		if (this.Tab.IconSize == FormMain.ExportMode.Alternate && this.leftSeparator != null)
		{
			this.leftSeparator.Height = (this.bottomSeparator.Height = this.gclass113_0.Height - 9);
			int separatorX = this.gclass113_2.Location.X - this.leftSeparator.Width;
			if (separatorX != this.leftSeparator.Location.X)
			{
				this.leftSeparator.Location = new Point(separatorX, 4);
			}
			this.leftSeparator.Visible = true;
			if (this.gclass113_4.Visible)
			{
				separatorX = this.gclass113_4.Location.X - this.bottomSeparator.Width;
			}
			else
			{
				separatorX = this.gclass113_3.Bounds.Right + 6;
			}
			if (separatorX != this.bottomSeparator.Location.X)
			{
				this.bottomSeparator.Location = new Point(separatorX, 4);
			}
			this.bottomSeparator.Visible = true;
		}
	}
	/// <summary>
	/// favoriteCount holds the last applied index, and no selection sets it to -1. While
	/// isFavoritesVisible is set, the index is only recorded. Otherwise a changed index applies the
	/// favorite while the control is disabled. The finally block re-enables it, clears isExporting
	/// and restores focus, even after an error.
	/// </summary>
	private void OnFilterChanged(object sender, EventArgs e)
	{
		try
		{
			if (this.gcontrol7_0.SelectedIndex() < 0)
			{
				this.favoriteCount = -1;
			}
			else if (this.isFavoritesVisible)
			{
				this.favoriteCount = this.gcontrol7_0.SelectedIndex();
			}
			else
			{
				if (this.gcontrol7_0.SelectedIndex() != this.favoriteCount)
				{
					this.Enabled = false;
					this.isExporting = true;
					string selectedText = this.gcontrol7_0.Text;
					this.TrySelectLayer(selectedText, null);
					if (this.gclass44_0 != null)
					{
						// A query favorite fails when no current layer results, and a table
						// favorite fails when currentTableId stays negative.
						if (this.gclass44_0.IsQuery && this.mainForm.GetCurrentLayer() == null)
						{
							this.ShowErrorAndReset(string.Format(Localizer2.GetLocalizedString("1924"), this.gclass44_0.QueryText));
						}
						else if (!this.gclass44_0.IsQuery && this.currentTableId < 0)
						{
							// The message names the table by its kind's key, falling back to the
							// favorite's name when there is no key.
							string text = ProjectControl.GetKeyForCode(this.gclass44_0.TableKind);
							if (text == null)
							{
								text = this.gclass44_0.Name;
							}
							this.ShowErrorAndReset(string.Format(Localizer2.GetLocalizedString("4877"), text));
						}
					}
					this.Enabled = true;
					this.gcontrol7_0.Focus();
					this.favoriteCount = this.gcontrol7_0.SelectedIndex();
				}
			}
		}
		catch (Exception value)
		{
			AppHelpers.ShowErrorDialog(value, null);
		}
		finally
		{
			this.isExporting = false;
			if ((this.Enabled != true))
			{
				this.Enabled = true;
			}
			if ((this.gcontrol7_0.Focused != true))
			{
				this.gcontrol7_0.Focus();
			}
		}
	}
	/// <summary>
	/// Looks the name up in the default settings. A null, empty or unknown name returns false, and
	/// an unknown one appends a message when messages is given. A found favorite is cloned into
	/// gclass44_0, which OnFilterChanged reads afterward.
	/// </summary>
	internal bool TrySelectLayer(string favoriteName, StringBuilder messages)
	{
		FavoriteTable favorite = null;
		if (string.IsNullOrEmpty(favoriteName))
		{
			return false;
		}
		if (this.mainForm.GetDefaultSettings().ContainsKey(favoriteName))
		{
			this.mainForm.GetDefaultSettings().TryGetValue(favoriteName, out favorite);
		}
		if (favorite == null)
		{
			if (messages != null)
			{
				messages.AppendLine(string.Format(Localizer2.GetLocalizedString("7909"), favoriteName));
			}
			return false;
		}
		this.gclass44_0 = favorite.Clone();
		if (favorite.IsQuery)
		{
			// Query favorites resolve to the layer named by QueryText. If it is already current it
			// is refreshed. Otherwise it is made current and refreshed, unless draggableTab4 is
			// visible and IsCommand17On holds.
			favoriteName = favorite.QueryText;
			this.mainForm.ProjectCtrl.SelectGalleryItem(null);
			if (this.mainForm.GetCurrentLayer() != null && this.mainForm.GetCurrentLayer().Name == favoriteName)
			{
				this.RefreshLayerAsync(this.mainForm.GetCurrentLayer());
			}
			else
			{
				this.mainForm.SetCurrentLayer(VectorLayerExtensions.FindLayerByName(this.mainForm.tgis_ViewerWnd_0, favoriteName));
				if (!this.mainForm.draggableTab4.Visible || !this.IsCommand17On())
				{
					this.RefreshLayerAsync(this.mainForm.GetCurrentLayer());
				}
			}
		}
		else
		{
			favoriteName = ProjectControl.GetKeyForCode(favorite.TableKind);
			this.mainForm.ProjectCtrl.SelectGalleryItem(favoriteName);
			// LayoutValue is remembered only when LayoutMode indexes LastTabIndexes. A negative or
			// too-large mode is skipped, and LoadTable still runs.
			if (favorite.LayoutMode >= 0 && favorite.LayoutMode < this.LastTabIndexes.Length)
			{
				this.LastTabIndexes[favorite.LayoutMode] = favorite.LayoutValue;
			}
			this.LoadTable(favorite.TableKind);
		}
		return true;
	}
}
