/*
 * Drives the chart, label and style-class pages of a layer properties control that edits the layer
 * object held in gclass259_0. Two grids are built here: gridChart, with eight rows of colour,
 * attribute combo and text, and the scenario grid gclass101_0, with one row per project scenario.
 * Both grids share the click and data-error handlers. Label and class commands read the gallery
 * selection, change gclass259_0.SectionStyles and its gallery items in step, and set NeedsRefresh.
 * SuppressEvents guards handlers against changes made in code, and the mode buttons switch which
 * panel is visible.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Nevron.GraphicsCore;
using Nevron.UI;
using Nevron.UI.WinForm.Controls;
using TatukGIS.NDK;

public partial class BaseLayerProperties : UserControl
{
	/// <summary>
	/// Must run after CreateScenarioGrid, because it subscribes to gclass101_0, which is null until
	/// then. Both grids route content clicks and data errors to the same static handlers.
	/// </summary>
	private void WireChartEvents()
	{
		cmbChartStyle.SelectedIndexChanged(OnChartStyleChanged);
		numChartSize.ValueChanged += numChartSize_ValueChanged;
		txtChartMaxY.TextChanged += txtChartMaxY_TextChanged;
		txtChartMaxY.KeyPress += AppHelpers.HandleDecimalKeyPress;
		gridChart.CellContentClick += OnCellContentClick;
		gridChart.CellEndEdit += gridChart_CellEndEdit;
		gridChart.DataError += HandleDataError;
		gridChart.EditingControlShowing += gridChart_EditingControlShowing;
		gridChart.CellValidating += gridChart_CellValidating;
		gclass101_0.CellContentClick += OnCellContentClick;
		gclass101_0.CellEndEdit += scenarioGrid_CellEndEdit;
		gclass101_0.DataError += HandleDataError;
		cmbChartAttribute.SelectedIndexChanged(OnChartAttributeChanged);
	}

	private void gridChart_CellValidating(object sender, DataGridViewCellValidatingEventArgs e)
	{
		// Column 1 is the combo column. Typed text that is not yet one of its items is added to
		// the list, because a DataGridViewComboBoxCell rejects a value that is not in its Items
		// through DataError.
		if (e.ColumnIndex == 1)
		{
			DataGridViewComboBoxColumn dataGridViewComboBoxColumn = (DataGridViewComboBoxColumn)gridChart.Columns[e.ColumnIndex];
			if (!dataGridViewComboBoxColumn.Items.Contains(e.FormattedValue))
			{
				dataGridViewComboBoxColumn.Items.Add(e.FormattedValue);
				if (gridChart.Rows[e.RowIndex].Cells[e.ColumnIndex].Value != e.FormattedValue)
				{
					gridChart.Rows[e.RowIndex].Cells[e.ColumnIndex].Value = e.FormattedValue;
				}
			}
		}
	}

	private void gridChart_EditingControlShowing(object sender, DataGridViewEditingControlShowingEventArgs e)
	{
		// The pattern matches only while the reused editing combo is not yet DropDown, so the
		// selection handler is attached once per editing control and not on every edit. DropDown
		// lets the user type a free value, which CellValidating then accepts.
		if (e.Control is ComboBox { DropDownStyle: not ComboBoxStyle.DropDown } comboBox)
		{
			comboBox.DropDownStyle = ComboBoxStyle.DropDown;
			comboBox.SelectedIndexChanged += OnEditComboSelectionChanged;
		}
	}

	private void OnEditComboSelectionChanged(object sender, EventArgs e)
	{
		if (gridChart.CurrentCell == null)
		{
			return;
		}
		int rowIndex = gridChart.CurrentCell.RowIndex;
		ComboBox comboBox = (ComboBox)sender;
		if (comboBox.SelectedIndex >= 0 && rowIndex >= 0)
		{
			// Copies the picked combo text into the text column (2) of the same row, writing only
			// when it differs.
			string currentValue = gridChart.Rows[rowIndex].Cells[2].Value?.ToString();
			if (currentValue != comboBox.Text)
			{
				gridChart.Rows[rowIndex].Cells[2].Value = comboBox.Text;
			}
		}
	}

	private void OnChartAttributeChanged(object sender, EventArgs e)
	{
		// Changes made while SuppressEvents is set come from code filling the controls, so they
		// are not written back to the layer.
		if (!SuppressEvents && gclass259_0 != null)
		{
			gclass259_0.ChartField = cmbChartAttribute.Text;
			gclass259_0.NeedsRefresh = true;
		}
	}

	internal static void HandleDataError(object sender, DataGridViewDataErrorEventArgs e)
	{
		try
		{
			// Clears the offending cell and cancels the exception, so a bad value leaves an empty
			// cell instead of an error dialog.
			if (sender is ScrollableDataGridView grid)
			{
				grid.Rows[e.RowIndex].Cells[e.ColumnIndex].Value = null;
			}
			e.ThrowException = false;
			e.Cancel = true;
		}
		catch
		{
		}
	}

	/// <summary>
	/// The order matters. Columns must exist before styling, ConfigureGrid reads grid.Parent so the
	/// grid must already be parented, and rows are filled before fitting because the row count
	/// changes the text column width.
	/// </summary>
	internal static void InitScenarioGrid(ScrollableDataGridView grid)
	{
		AddScenarioColumn(grid);
		ConfigureGrid(grid);
		FillScenarioRows(grid);
		FitScenarioColumns(grid);
	}

	private void CreateScenarioGrid()
	{
		// The grid is placed 6 pixels under lblChartScenarios at gridChart's X and width, and its
		// height ends at gridChart's bottom edge.
		gclass101_0 = new ScrollableDataGridView();
		gridChart.Parent.Controls.Add(gclass101_0);
		gclass101_0.Location = new Point(gridChart.Location.X, lblChartScenarios.Bounds.Bottom + 6);
		gclass101_0.Width = gridChart.Width;
		gclass101_0.Height = gridChart.Bounds.Bottom - gclass101_0.Location.Y;
	}

	private static void AddScenarioColumn(ScrollableDataGridView grid)
	{
		// Gives four columns: colour button (0), check box (1), display name (2), and a hidden
		// column (3) that holds the ProjectScenario object. OnCellContentClick reads that object
		// back.
		ScenarioProperties.AddButtonColumn(grid);
		ScenarioProperties.AddCheckBoxColumn(grid);
		ScenarioProperties.AddTextColumn(grid);
		grid.Columns.Add("col" + grid.Columns.Count, "scenarios");
		grid.Columns[3].Visible = false;
	}

	private static void FitScenarioColumns(ScrollableDataGridView grid)
	{
		grid.AutoResizeColumns(DataGridViewAutoSizeColumnsMode.ColumnHeader);
		// The text column takes the width left after columns 0 and 1, minus 1. For example, a grid
		// 300 wide with columns of 40 and 30 gives 229.
		int textColumnWidth = grid.Width - grid.Columns[0].Width - grid.Columns[1].Width - 1;
		// Past six rows, 18 pixels are held back beside the vertical scroll bar that ConfigureGrid
		// enables, so the example above gives 211.
		if (grid.Rows.Count > 6)
		{
			textColumnWidth -= 18;
		}
		grid.Columns[2].Width = textColumnWidth;
	}

	private static void FillScenarioRows(ScrollableDataGridView grid)
	{
		FormMain formMain = AppContext.MainForm;
		if (formMain.gclass1_0 != null && formMain.gclass1_0.list_0 != null && formMain.gclass1_0.list_0.Count != 0)
		{
			// ConfigureGrid has already turned off the new-row placeholder and the grid starts
			// empty, so after this call Rows.Count equals the scenario count and the loop index
			// lines up with list_0.
			grid.Rows.Add(formMain.gclass1_0.list_0.Count);
			for (int i = 0; i < grid.Rows.Count; i++)
			{
				ProjectScenario scenario = formMain.gclass1_0.list_0[i];
				grid.Rows[i].Cells[0].Value = scenario.TabColor;
				grid.Rows[i].Cells[2].Value = scenario.DisplayName;
				grid.Rows[i].Cells[3].Value = scenario;
			}
		}
	}

	private void InitChartGrid()
	{
		ConfigureGrid(gridChart);
		AddChartColumns();
		SizeChartColumns();
		AddChartRows();
		// EditOnEnter opens the combo editor as soon as a cell is entered, without a second click.
		gridChart.EditMode = DataGridViewEditMode.EditOnEnter;
	}

	private void AddChartRows()
	{
		// Gives a fixed eight chart rows. The colour load and save below copy only as many entries
		// as both this grid and ChartColors hold.
		gridChart.Rows.Add(8);
	}

	private void LoadChartColors()
	{
		if (gclass259_0 == null || gclass259_0.ChartColors == null)
		{
			return;
		}
		int count = Math.Min(gridChart.Rows.Count, gclass259_0.ChartColors.Count);
		for (int i = 0; i < count; i++)
		{
			gridChart.Rows[i].Cells[0].Value = gclass259_0.ChartColors[i];
		}
	}

	private void SaveChartColors()
	{
		if (gclass259_0 != null && gclass259_0.ChartColors != null)
		{
			int count = Math.Min(gridChart.Rows.Count, gclass259_0.ChartColors.Count);
			for (int i = 0; i < count; i++)
			{
				// Cells that HandleDataError cleared to null, or that hold anything other than a
				// Color, leave the stored colour unchanged.
				if (gridChart.Rows[i].Cells[0].Value is Color)
				{
					Color value = (Color)gridChart.Rows[i].Cells[0].Value;
					gclass259_0.ChartColors[i] = value;
				}
			}
			gclass259_0.NeedsRefresh = true;
		}
	}

	private void AddChartColumns()
	{
		// Builds columns 0 (colour button), 1 (attribute combo) and 2 (text using
		// DisabledAwareTextCell). Header cells are swapped only after all three exist, so every
		// column gets a ColumnHeaderCell.
		DisabledAwareTextCell textCell = new DisabledAwareTextCell();
		ScenarioProperties.AddButtonColumn(gridChart);
		AddChartComboColumn();
		string value = Localizer2.GetLocalizedString("5648");
		gridChart.Columns.Add("col" + gridChart.Columns.Count, value);
		gridChart.Columns[gridChart.Columns.Count - 1].CellTemplate = textCell;
		ReplaceHeaderCells(gridChart);
	}

	internal static void ReplaceHeaderCells(DataGridView grid)
	{
		for (int i = 0; i < grid.Columns.Count; i++)
		{
			grid.Columns[i].HeaderCell = new ColumnHeaderCell(grid.Columns[i]);
		}
	}

	/// <summary>
	/// Requires grid.Parent to be set, because the background colour is copied from it. The default
	/// header height is 28.
	/// </summary>
	internal static void ConfigureGrid(ScrollableDataGridView grid, int headerHeight = 28)
	{
		AppHelpers.StyleGridWithHeader(grid, headerHeight);
		grid.ReadOnly = false;
		grid.ScrollBars = ScrollBars.Vertical;
		grid.RowHeadersVisible = false;
		grid.AllowUserToAddRows = false;
		grid.AllowUserToDeleteRows = false;
		grid.AllowUserToOrderColumns = false;
		grid.AllowUserToResizeColumns = false;
		grid.AllowUserToResizeRows = false;
		grid.AllowDrop = false;
		grid.BackgroundColor = grid.Parent.BackColor;
	}

	internal static void OnCellContentClick(object sender, DataGridViewCellEventArgs e)
	{
		try
		{
			// The sender may be either grid. When HandleColorCellClick returns true, cell 0 of the
			// clicked row is read as the chosen Color.
			ScrollableDataGridView grid = (ScrollableDataGridView)sender;
			if (FormDesignStormScenario.HandleColorCellClick(grid, e))
			{
				Color color = (Color)grid.Rows[e.RowIndex].Cells[0].Value;
				// Only the scenario grid has a column 3, so the chart grid (three columns) skips
				// this. On scenario rows the tab colour is pushed to the ProjectScenario, and then
				// the viewer and map are redrawn.
				if (3 < grid.Columns.Count && grid.Rows[e.RowIndex].Cells[3].Value is ProjectScenario scenario)
				{
					scenario.ChangeTabColor(color);
				}
				grid.EndCellEdit(e);
				AppContext.MainForm?.RefreshViewer();
				AppContext.MainForm?.MapPanel?.Refresh();
			}
		}
		catch (Exception ex)
		{
			// Errors are written to the console only, with no dialog.
			Console.Write(ex.ToString());
		}
	}

	private void SizeChartColumns()
	{
		gridChart.AutoResizeColumns(DataGridViewAutoSizeColumnsMode.ColumnHeader);
		// The colour column is sized to its header text plus 8, and the other two columns split
		// the rest evenly. For example, a width of 401 with a 38 colour column gives (401 - 38 -
		// 1) / 2 = 181 each.
		int colorColumnWidth = AppHelpers.MeasureTextWidth(gridChart.Columns[0].HeaderText, gridChart.Font) + 8;
		gridChart.Columns[0].Width = colorColumnWidth;
		colorColumnWidth = (gridChart.Width - colorColumnWidth - 1) / 2;
		gridChart.Columns[2].Width = colorColumnWidth;
		gridChart.Columns[1].Width = colorColumnWidth;
	}

	private void AddChartComboColumn()
	{
		comboColumn = new DataGridViewComboBoxColumn();
		ComboCellTemplate cellTemplate = new ComboCellTemplate();
		comboColumn.HeaderText = Localizer2.GetLocalizedString("108");
		comboColumn.Name = "col" + gridChart.Columns.Count;
		comboColumn.CellTemplate = cellTemplate;
		comboColumn.FlatStyle = FlatStyle.Popup;
		gridChart.Columns.Add(comboColumn);
	}

	private void ApplyChartLabels()
	{
		btnChart.Text = Localizer2.GetLocalizedString("9501");
		lblChartFavorites.Text = lblFavorites.Text;
		lblChartType.Text = Localizer2.GetLocalizedString("1832") + AppConstants.ColonSeparator();
		lblChartSize.Text = Localizer2.GetLocalizedString("6126") + " (pts)" + AppConstants.ColonSeparator();
		lblChartMaxY.Text = Localizer2.GetLocalizedString("9284") + AppConstants.ColonSeparator();
		lblChartScenarios.Text = Localizer2.GetLocalizedString("2500") + AppConstants.ColonSeparator();
		// Right-aligns the max-Y label 6 pixels left of its text box. If that would overlap
		// numChartSize, the size box is moved to 6 pixels left of the label.
		int labelX = txtChartMaxY.Location.X - 6 - lblChartMaxY.Width;
		lblChartMaxY.Location = new Point(labelX, lblChartMaxY.Location.Y);
		if (labelX < numChartSize.Bounds.Right)
		{
			numChartSize.Location = new Point(labelX - 6 - numChartSize.Width, numChartSize.Location.Y);
		}
	}

	private GalleryDragPanel CreateGalleryPanel()
	{
		GalleryDragPanel panel = new GalleryDragPanel();
		panel.FillInfo.FillStyle = FillStyle.SolidFill;
		panel.Location = AppHelpers.ScalePoint(6, 34);
		panel.ShadowInfo.Draw = false;
		panel.ShowFocusRect = false;
		// The height runs from the panel's top down to chkSelectAll, less the standard gap.
		// MultiExtended selection below is what lets the group, copy and delete commands act on
		// several classes.
		panel.Size = AppHelpers.ScaleDimensions(200, chkSelectAll.Location.Y - LayoutHelpers.ControlGap - panel.Location.Y);
		panel.TabIndex = 153;
		panel.ItemLayout = GalleryPanelLayout.Wrap;
		panel.Paint += OnPanelPaint;
		pnlMain.Controls.Add(panel);
		lblSection.BackColor = Color.Transparent;
		lblSection.Text = string.Empty;
		panel.StrokeInfo.Draw = false;
		panel.FillInfo.Draw = false;
		panel.ShadowInfo.Draw = false;
		panel.ShowFocusRect = false;
		panel.SelectionMode = GalleryPanelSelectionMode.MultiExtended;
		return panel;
	}

	private void OnLabelPositionChanged(object sender, EventArgs e)
	{
		if (!SuppressEvents && gclass259_0 != null)
		{
			// The chosen label position is written to every selected section, not only the first.
			List<StyleSection> sections = GetSelectedSections();
			if (sections != null && sections.Count != 0)
			{
				TGIS_LabelPosition position = positionPicker.GetLabelPosition();
				for (int i = 0; i < sections.Count; i++)
				{
					sections[i].Labels.Position = position;
				}
				gclass259_0.NeedsRefresh = true;
			}
		}
	}

	private void OnPanelPaint(object sender, PaintEventArgs e)
	{
		line1.Refresh();
	}

	private void LoadLabelSettings(object sender, EventArgs e)
	{
		if (SuppressEvents)
		{
			return;
		}
		if (gcontrol5_0.SelectedIndex() >= 0)
		{
			FavoriteEntry entry = (FavoriteEntry)gcontrol5_0.items.method_10(gcontrol5_0.SelectedIndex()).object_0;
			txtExpression.Text = entry.GetDescription();
			btnBackColor.SetSelectedColor(entry.Color);
			numFontSize.Value = entry.Padding;
			// A favorite's Rank is used as the alignment index only when it is below the item
			// count. Otherwise alignment falls back to index 1.
			if (entry.Rank < cmbAlignment.items.method_2())
			{
				cmbAlignment.SelectedIndex(entry.Rank);
			}
			else
			{
				cmbAlignment.SelectedIndex(1);
			}
			numRotate.Value = entry.Weight;
			chkLabelOutline.Checked = entry.IsVisible;
			chkAvoidOverlap.Checked = entry.IsEditable;
			chkAvoidDuplicates.Checked = entry.IsLocked;
		}
	}

	private void txtExpression_TextChanged(object sender, EventArgs e)
	{
		// Runs even while events are suppressed, so the empty-expression warning follows every
		// text change.
		lblError.Visible = string.IsNullOrEmpty(txtExpression.Text);
		if (!SuppressEvents && gclass259_0 != null)
		{
			List<StyleSection> sections = GetSelectedSections();
			if (sections != null && sections.Count != 0)
			{
				FavoriteEntry item = null;
				string expression = txtExpression.Text;
				// An expression starting with ':' that spans several lines has each CRLF replaced
				// by a literal backslash-n. For example, ":A" CRLF "B" is stored as ":A\nB" with a
				// real backslash character.
				if (expression.IndexOf("\r\n") >= 0 && expression[0] == ':')
				{
					expression = expression.Replace("\r\n", "\\n");
				}
				for (int i = 0; i < sections.Count; i++)
				{
					sections[i].Labels.Value = expression;
				}
				gclass259_0.NeedsRefresh = true;
				// If the new settings match a favorite it is selected in the favorites list;
				// otherwise that list is cleared.
				if (TryBuildLabelSettings(out item))
				{
					gcontrol5_0.SelectFavorite(item);
				}
				else
				{
					gcontrol5_0.SelectedIndex(-1);
				}
			}
		}
	}

	private void labelAddCommand_Click(object sender, CommandEventArgs e)
	{
		try
		{
			if (!MyPopup.CanActivate())
			{
				return;
			}
			NPopup nPopup = mainForm.CreatePopup(this);
			InsertExpression insertExpression = new InsertExpression(chartFields, nPopup);
			nPopup.PlacementTarget = this.labelCommandBar;
			nPopup.PlacementInfo.Offset = new NPoint(2.0, -3.0);
			nPopup.HasShadow = false;
			nPopup.BorderStyle = PopupBorderStyle.OnePixel;
			nPopup.Rounding = PopupRounding.Square;
			nPopup.HostedControl = insertExpression;
			nPopup.Size = new NSize(insertExpression.Size.Width, insertExpression.Size.Height);
			nPopup.Display();
			MyPopup.lastClickTime = DateTime.Now;
			nPopup.Dispose();
			nPopup = null;
			// The result is read after Display returns, and the popup and InsertExpression control
			// are disposed before the text is used.
			bool confirmed = insertExpression.InsertConfirmed;
			string insertedText = insertExpression.InsertedText;
			insertExpression.Dispose();
			insertExpression = null;
			if (!confirmed || string.IsNullOrEmpty(insertedText))
			{
				return;
			}
			int selectionStart = txtExpression.SelectionStart;
			int length = insertedText.Length;
			string expression = txtExpression.Text;
			// The inserted text replaces the current selection, or is placed at the caret. For
			// example, with "a+b" and "b" selected (start 2, length 1), inserting "[F]" gives
			// "a+[F]".
			if (string.IsNullOrEmpty(expression))
			{
				txtExpression.Text = insertedText;
			}
			else if (txtExpression.SelectionStart == 0)
			{
				if (txtExpression.SelectionLength > 0)
				{
					expression = expression.Substring(txtExpression.SelectionLength);
				}
				txtExpression.Text = insertedText + expression;
			}
			else
			{
				string before = expression.Substring(0, txtExpression.SelectionStart);
				expression = expression.Substring(txtExpression.SelectionStart + txtExpression.SelectionLength);
				txtExpression.Text = before + insertedText + expression;
			}
			txtExpression.Focus();
			// Setting Text resets the selection, so the saved start and the inserted length are
			// restored to highlight the new text.
			txtExpression.SelectionStart = selectionStart;
			txtExpression.SelectionLength = length;
		}
		catch (Exception value)
		{
			AppHelpers.ShowErrorDialog(value, null);
		}
	}

	private void moveDownCommand_Click(object sender, CommandEventArgs e)
	{
		// Clearing the text runs txtExpression_TextChanged, which writes an empty label value to
		// the selected sections and shows lblError.
		txtExpression.Text = string.Empty;
	}

	private void SyncLabelsFromGallery(object sender, GalleryItemEventArgs e)
	{
		if (!gclass259_0.IsVector)
		{
			return;
		}
		// Rebuilds SectionStyles in the gallery's current item order, taking each section from its
		// item's Label.Tag.
		gclass259_0.SectionStyles.Clear();
		for (int i = 0; i < gclass201_0.Items.Count; i++)
		{
			StyleSection item = (StyleSection)gclass201_0.Items[i].Label.Tag;
			gclass259_0.SectionStyles.Add(item);
		}
		gclass259_0.NeedsRefresh = true;
	}

	private void copyCommand_Click(object sender, CommandEventArgs e)
	{
		try
		{
			if (gclass259_0 != null && gclass259_0.IsVector)
			{
				List<StyleSection> sections = GetSelectedSections();
				if (sections != null && sections.Count != 0)
				{
					int count = gclass201_0.Items.Count;
					for (int i = 0; i < sections.Count; i++)
					{
						StyleSection section = sections[i].CopyStyle();
						string legend = section.Legend;
						// A trailing number after the last space is bumped, and otherwise " 2" is
						// appended. For example, "Class 2" becomes "Class 3", "Roads" becomes
						// "Roads 2", and "Area 5b" becomes "Area 5b 2". A space at index 0 is not
						// treated as a separator.
						int num = legend.LastIndexOf(' ');
						int copyNumber = 2;
						if (num > 0 && int.TryParse(legend.Substring(num + 1), out int number))
						{
							legend = legend.Substring(0, num);
							copyNumber = number + 1;
						}
						section.Legend = legend + " " + copyNumber.ToString();
						gclass259_0.SectionStyles.Add(section);
					}
					RefreshClassGallery();
					gclass201_0.DeselectAll();
					// The copies are appended after the old count, so this range selects exactly
					// the new items.
					gclass201_0.SelectRange(count, gclass201_0.Items.Count - 1);
					gclass259_0.NeedsRefresh = true;
				}
			}
		}
		catch (Exception value)
		{
			AppHelpers.ShowErrorDialog(value, null);
		}
	}

	private void GroupCommand_Click(object sender, CommandEventArgs e)
	{
		try
		{
			if (gclass259_0 == null || !gclass259_0.IsVector)
			{
				return;
			}
			List<int> selectedIndexes = new List<int>();
			// Indexes are collected from highest to lowest, so removing each one leaves the lower
			// indexes still valid.
			for (int num = gclass201_0.Items.Count - 1; num >= 0; num--)
			{
				if (gclass201_0.Items[num].Selected)
				{
					selectedIndexes.Add(num);
				}
			}
			if (selectedIndexes.Count < 2)
			{
				GroupCommand.Enabled = false;
				return;
			}
			// The lowest selected index survives and receives the merge. For example, with 1, 3
			// and 4 selected, sections 4 and 3 are removed and section 1 gets the legend "L1 L3
			// L4" and the query "(Q1) OR (Q3) OR (Q4)".
			int index = selectedIndexes[selectedIndexes.Count - 1];
			string mergedQuery = null;
			string mergedLegend = null;
			for (int num2 = 0; num2 < selectedIndexes.Count; num2++)
			{
				StyleSection section = gclass259_0.SectionStyles[selectedIndexes[num2]];
				mergedLegend = ((!string.IsNullOrEmpty(mergedLegend)) ? (section.Legend + " " + mergedLegend) : section.Legend);
				mergedQuery = ((!string.IsNullOrEmpty(mergedQuery)) ? ("(" + section.Query + ") OR " + mergedQuery) : ("(" + section.Query + ")"));
				if (num2 == selectedIndexes.Count - 1)
				{
					break;
				}
				gclass259_0.SectionStyles.RemoveAt(selectedIndexes[num2]);
				gclass201_0.Items.RemoveAt(selectedIndexes[num2]);
			}
			StyleSection merged = gclass259_0.SectionStyles[index];
			merged.Query = mergedQuery;
			merged.Legend = mergedLegend;
			UpdateLayout();
			gclass201_0.Items[index].Label.Text = BuildSectionText(merged);
			gclass201_0.Refresh();
			gclass259_0.NeedsRefresh = true;
			GroupCommand.Enabled = false;
			gallery_ItemSelectionChanged(null, null);
		}
		catch (Exception value)
		{
			AppHelpers.ShowErrorDialog(value, null);
		}
	}

	private void SelectAllLabels(object sender, CommandEventArgs e)
	{
		try
		{
			// Suppression keeps the range selection from firing a selection update per item. The
			// finally block runs a single update once selection is done, even after an error.
			SuppressEvents = true;
			if (gclass201_0.Items.Count > 0)
			{
				gclass201_0.SelectRange(0, gclass201_0.Items.Count - 1);
			}
			if (!gclass201_0.Focused)
			{
				gclass201_0.Focus();
			}
		}
		catch (Exception value)
		{
			AppHelpers.ShowErrorDialog(value, null);
		}
		finally
		{
			SuppressEvents = false;
			gallery_ItemSelectionChanged(null, null);
		}
	}

	private string BuildLayerTitle()
	{
		string title = null;
		// Vector layers use ExpressionHeading and other layers use QueryHeading. Only in English
		// is " layer" appended.
		title = ((!gclass259_0.IsVector) ? (QueryHeading() + " - " + gclass259_0.LayerName) : (ExpressionHeading() + " - " + gclass259_0.LayerName));
		if (Localizer2.GetLanguage() == Localizer2.Languages.English)
		{
			return title + " layer";
		}
		return title;
	}

	private void OpenLayerWizard()
	{
		try
		{
			LayerWizard layerWizard = new LayerWizard();
			layerWizard.SetTitle(BuildLayerTitle());
			layerWizard.LoadSettings(gclass259_0);
			if (isLoading)
			{
				// The fixed attribute in gclass313_0 is passed only while isLoading is set.
				layerWizard.LoadFixedAttribute(gclass313_0);
			}
			layerWizard.ShowDialog();
			if (layerWizard.IsApplied)
			{
				gclass259_0.NeedsRefresh = true;
				// After an applied change to a vector layer, the class gallery is rebuilt and
				// every class is selected.
				if (gclass259_0.IsVector)
				{
					RefreshClassGallery();
					if (gclass201_0.Items.Count > 0)
					{
						gclass201_0.SelectRange(0, gclass201_0.Items.Count - 1);
					}
				}
			}
			if (!gclass201_0.Focused)
			{
				gclass201_0.Focus();
			}
			layerWizard.Dispose();
		}
		catch (Exception value)
		{
			AppHelpers.ShowErrorDialog(value, null);
		}
	}

	private void LayerCommand_Click(object sender, CommandEventArgs e)
	{
		try
		{
			if (gclass259_0 != null && gclass259_0.IsVector)
			{
				// A new class starts from the layer's default section gclass260_0 and shape type,
				// with an empty query. It is appended and becomes the only selected item.
				StyleSection section = new StyleSection(gclass259_0.gclass260_0, gclass259_0.tgis_ShapeType_0);
				section.Query = string.Empty;
				gclass259_0.SectionStyles.Add(section);
				CreateSectionItem(section, out var nGalleryItem);
				gclass201_0.Items.Add(nGalleryItem);
				gclass201_0.DeselectAllButOne(nGalleryItem);
				nGalleryItem.Selected = true;
				gclass259_0.NeedsRefresh = true;
			}
		}
		catch (Exception value)
		{
			AppHelpers.ShowErrorDialog(value, null);
		}
	}

	private void SelectionCommand_Click(object sender, CommandEventArgs e)
	{
		try
		{
			if (gclass259_0 == null)
			{
				return;
			}
			List<int> selectedIndexes = new List<int>();
			for (int num = gclass201_0.Items.Count - 1; num >= 0; num--)
			{
				if (gclass201_0.Items[num].Selected)
				{
					selectedIndexes.Add(num);
				}
			}
			if (selectedIndexes.Count == 0)
			{
				SelectionCommand.Enabled = false;
				return;
			}
			// Remembers the lowest selected index so selection can land near the removed items.
			// For example, with five items and 3 and 4 removed, it is clamped to 2.
			int index = selectedIndexes[selectedIndexes.Count - 1];
			for (int num2 = 0; num2 < selectedIndexes.Count; num2++)
			{
				gclass259_0.SectionStyles.RemoveAt(selectedIndexes[num2]);
				gclass201_0.Items.RemoveAt(selectedIndexes[num2]);
			}
			// A layer is never left with no classes: the default section is reset and re-added as
			// the single class.
			if (gclass259_0.SectionStyles.Count == 0)
			{
				ResetCurrentLayer();
				CreateSectionItem(gclass259_0.gclass260_0, out var nGalleryItem);
				gclass201_0.Items.Add(nGalleryItem);
				gclass201_0.DeselectAllButOne(nGalleryItem);
				nGalleryItem.Selected = true;
			}
			else
			{
				if (index >= gclass201_0.Items.Count)
				{
					index = gclass201_0.Items.Count - 1;
				}
				gclass201_0.Items[index].Selected = true;
			}
			gclass201_0.Refresh();
			gclass259_0.NeedsRefresh = true;
			UpdateLayout();
		}
		catch (Exception value)
		{
			AppHelpers.ShowErrorDialog(value, null);
		}
	}

	private void ResetCurrentLayer()
	{
		// Resets gclass260_0 in place, appends it to SectionStyles, stores it back as the default,
		// and tells the owner, when one is set.
		StyleSection section = gclass259_0.gclass260_0;
		LayerProperties.ResetSectionStyle(section, gclass259_0);
		gclass259_0.SectionStyles.Add(section);
		gclass259_0.gclass260_0 = section;
		owner?.OnSectionReset(gclass259_0);
	}

	private void btnChart_Click(object sender, EventArgs e)
	{
		ClearModeChecks();
		btnChart.Checked = true;
		pnlChart.Visible = true;
		lineLight.Location = new Point(btnChart.Location.X + 1, lineLight.Location.Y);
		sharedLayoutCounter = 5;
	}

	private void btnLabel_Click(object sender, EventArgs e)
	{
		ClearModeChecks();
		btnLabel.Checked = true;
		pnlLabel.Visible = true;
		txtExpression.Focus();
		lineLight.Location = new Point(btnLabel.Location.X + 1, lineLight.Location.Y);
		sharedLayoutCounter = 4;
	}

	private void btnQuery_Click(object sender, EventArgs e)
	{
		ClearModeChecks();
		btnQuery.Checked = true;
		pnlQuery.Visible = true;
		// The query mode is the only mode that also shows the scale panel.
		pnlScale.Visible = true;
		lineLight.Location = new Point(btnQuery.Location.X + 1, lineLight.Location.Y);
		sharedLayoutCounter = 0;
	}

	private void btnPolygon_Click(object sender, EventArgs e)
	{
		ClearModeChecks();
		btnPolygon.Checked = true;
		pnlPolygon.Visible = true;
		lineLight.Location = new Point(btnPolygon.Location.X + 1, lineLight.Location.Y);
		sharedLayoutCounter = 3;
	}

	private void btnLine_Click(object sender, EventArgs e)
	{
		ClearModeChecks();
		btnLine.Checked = true;
		pnlLine.Visible = true;
		lineLight.Location = new Point(btnLine.Location.X + 1, lineLight.Location.Y);
		sharedLayoutCounter = 2;
	}

	private void btnPoint_Click(object sender, EventArgs e)
	{
		ClearModeChecks();
		btnPoint.Checked = true;
		pnlPoint.Visible = true;
		lineLight.Location = new Point(btnPoint.Location.X + 1, lineLight.Location.Y);
		sharedLayoutCounter = 1;
	}
}
