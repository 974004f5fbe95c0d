/*
 * Popup that shows a column group for each vector layer in the map viewer that has a path,
 * selected shapes and at least one link group. Each LinkGroup gets one column and each LinkEntry
 * one check cell. Clicking a cell toggles the entry, and the resulting value change saves its
 * state to the registry. The Show button closes the popup, activates the graph tab and rebuilds
 * the graph from the collected layer links. The buttons are created before the grid is filled
 * because PopulateGrid sizes the grid first and then positions the buttons and the popup around
 * it.
 */
#nullable disable
using Nevron.UI.WinForm.Controls;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using TatukGIS.NDK;

namespace PCSWMM;

public class LinkToSelection : MyPopup
{
	private FormMain formMain;

	private GroupedColumnHeaderGrid grid;

	private List<LayerLinks> layerLinks;

	private global::System.ComponentModel.IContainer components;

	private global::Nevron.UI.WinForm.Controls.NButton btnClose;

	private global::Nevron.UI.WinForm.Controls.NButton btnShow;

	public LinkToSelection(FormMain mainForm, global::Nevron.UI.WinForm.Controls.NPopup ownerPopup)
	{
		HelpIndex = 186;
		base.popup = ownerPopup;
		formMain = mainForm;
		InitializeComponent_1();
		btnClose.Text = global::Localizer2.GetLocalizedString("168");
		btnShow.Text = global::Localizer2.GetLocalizedString("655");
		Title = global::Localizer2.GetLocalizedString("5327");
		btnClose.Renderer = new global::ButtonThemeRenderer(btnClose);
		btnShow.Renderer = new global::ButtonThemeRenderer(btnShow);
		if ((int)global::Localizer2.GetLanguage() == 0)
		{
			btnShow.Text = global::AppHelpers.CapitalizeFirstLetter(btnShow.Text);
		}
		CreateGrid();
		// Handlers are attached before the grid is filled; see the Value/Tag order in
		// PopulateGrid.
		grid.CellClick += new global::System.Windows.Forms.DataGridViewCellEventHandler(grid_CellClick);
		grid.CellValueChanged += new global::System.Windows.Forms.DataGridViewCellEventHandler(grid_CellValueChanged);
		btnShow.Click += new global::System.EventHandler(btnShow_Click);
		PopulateGrid();
	}

	private void CreateGrid()
	{
		grid = new global::GroupedColumnHeaderGrid();
		grid.AllowUserToAddRows = false;
		grid.AllowUserToDeleteRows = false;
		grid.AllowUserToResizeColumns = false;
		grid.AllowUserToResizeRows = false;
		grid.BackgroundColor = global::System.Drawing.Color.White;
		grid.BorderStyle = global::System.Windows.Forms.BorderStyle.None;
		grid.ColumnHeadersHeightSizeMode = global::System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.DisableResizing;
		grid.RowHeadersVisible = false;
		grid.Location = new global::System.Drawing.Point(8, TitleBarBottom + 6);
		grid.TabIndex = 2;
		grid.SelectionMode = global::System.Windows.Forms.DataGridViewSelectionMode.CellSelect;
		grid.ShowCollapseBoxes = false;
		base.Controls.Add(grid);
	}

	private void PopulateGrid()
	{
		try
		{
			global::Nevron.UI.WinForm.Controls.NUIManager.ApplyPalette(this);
			BackColor = global::Nevron.UI.WinForm.Controls.NUIManager.Palette.Control;
			// Layer links are rebuilt from the current selection on each call and kept in
			// layerLinks for the Show button.
			layerLinks = CollectLinkedLayers();
			grid.Columns.Clear();
			grid.ClearGroups();
			int maxEntries = 0;
			for (int i = 0; i < layerLinks.Count; i++)
			{
				if (layerLinks[i].Links.Count == 0)
				{
					continue;
				}
				// Layers with no groups add no columns. Each header group starts at the current
				// column count and spans as many columns as the layer has groups.
				grid.AddGroup(grid.Columns.Count, layerLinks[i].Links.Count, layerLinks[i].Layer.Caption, global::System.Drawing.Color.Blue);
				for (int j = 0; j < layerLinks[i].Links.Count; j++)
				{
					global::System.Windows.Forms.DataGridViewColumn dataGridViewColumn = new global::System.Windows.Forms.DataGridViewColumn();
					dataGridViewColumn.Name = "Col" + grid.Columns.Count;
					dataGridViewColumn.HeaderText = layerLinks[i].Links[j].Category;
					dataGridViewColumn.DefaultCellStyle.Alignment = global::System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
					dataGridViewColumn.CellTemplate = new CheckCell();
					grid.Columns.Add(dataGridViewColumn);
					if (layerLinks[i].Links[j].Entries.Count > maxEntries)
					{
						maxEntries = layerLinks[i].Links[j].Entries.Count;
					}
				}
			}
			// There are maxEntries rows plus two spacer rows of 5 pixels at top and bottom, so
			// entry m of a group goes in row m+1. Shorter groups leave empty cells below their
			// entries.
			if (grid.Columns.Count > 0)
			{
				grid.Rows.Add(maxEntries + 2);
				int padding = 34;
				int columnIndex = 0;
				for (int k = 0; k < layerLinks.Count; k++)
				{
					if (layerLinks[k].Links.Count == 0)
					{
						continue;
					}
					for (int l = 0; l < layerLinks[k].Links.Count; l++)
					{
						// Column width is the widest of the category header and each entry label
						// plus 34 pixels; a group with no entries gets width 0.
						int columnWidth = global::AppHelpers.MeasureTextWidth(layerLinks[k].Links[l].Category, grid.Font);
						for (int m = 0; m < layerLinks[k].Links[l].Entries.Count; m++)
						{
							LinkEntry entry = layerLinks[k].Links[l].Entries[m];
							// Value is set before Tag, so the CellValueChanged raised here finds
							// no LinkEntry and writes nothing to the registry.
							grid.Rows[m + 1].Cells[columnIndex].Value = entry.IsChecked;
							grid.Rows[m + 1].Cells[columnIndex].Tag = entry;
							int entryWidth = MeasureEntryWidth(entry.Category, entry.Value, padding);
							if (entryWidth > columnWidth)
							{
								columnWidth = entryWidth;
							}
						}
						if (layerLinks[k].Links[l].Entries.Count == 0)
						{
							columnWidth = 0;
						}
						grid.Columns[columnIndex].Width = columnWidth;
						columnIndex++;
					}
				}
				int index = grid.Rows.Count - 1;
				global::System.Windows.Forms.DataGridViewRow firstRow = grid.Rows[0];
				global::System.Windows.Forms.DataGridViewRow lastRow = grid.Rows[index];
				lastRow.Height = 5;
				firstRow.Height = 5;
			}
			global::AppHelpers.StyleGridWithHeader(grid, 46);
			// Height counts the entry rows at the height of row 1, plus 10 for the two spacer
			// rows. For example, 3 entries and 22-pixel rows give the header height + 66 + 10.
			int rowHeight = ((grid.Rows.Count <= 0) ? 1 : grid.Rows[1].Height);
			grid.Height = grid.ColumnHeadersHeight + (grid.Rows.Count - 2) * rowHeight + 10;
			int gridWidth = 1;
			for (int n = 0; n < grid.Columns.Count; n++)
			{
				gridWidth += grid.Columns[n].Width;
			}
			// Width is the sum of the column widths plus 1, capped at three quarters of the
			// primary screen's working-area width.
			int width = global::System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.Width * 3 / 4;
			if (gridWidth > width)
			{
				gridWidth = width;
			}
			grid.Width = gridWidth;
			// Close is right-aligned under the grid. If the grid is too narrow for that, Close
			// keeps its designer X and the last column is widened so the grid ends at Close's
			// right edge.
			int buttonTop = grid.Bounds.Bottom + 8;
			int buttonLeft = grid.Bounds.Right - btnClose.Width;
			if (buttonLeft < btnClose.Location.X)
			{
				buttonLeft = btnClose.Location.X;
				if (grid.Columns.Count > 0)
				{
					global::System.Windows.Forms.DataGridViewColumn lastColumn = grid.Columns[grid.Columns.Count - 1];
					lastColumn.Width += buttonLeft + btnClose.Width - grid.Bounds.Right;
					grid.Width = btnClose.Bounds.Right - grid.Location.X;
				}
			}
			btnClose.Location = new global::System.Drawing.Point(buttonLeft, buttonTop);
			// Show sits 6 pixels left of Close, and the client area ends 9 pixels past Close on
			// both axes.
			buttonLeft = buttonLeft - 6 - btnShow.Width;
			btnShow.Location = new global::System.Drawing.Point(buttonLeft, buttonTop);
			base.ClientSize = new global::System.Drawing.Size(btnClose.Bounds.Right + 9, btnClose.Bounds.Bottom + 9);
		}
		catch (global::System.Exception exception)
		{
			global::AppHelpers.ShowErrorDialog(exception, null);
		}
	}

	private int MeasureEntryWidth(string category, string value, int padding)
	{
		return global::AppHelpers.MeasureTextWidth(global::GigaChart.FormatLabel(category, value), grid.Font) + padding;
	}

	private void grid_CellClick(object sender, global::System.Windows.Forms.DataGridViewCellEventArgs e)
	{
		// Only cells that carry a LinkEntry react; spacer and empty cells are ignored.
		if (e.RowIndex >= 0 && e.ColumnIndex >= 0 && grid.Rows[e.RowIndex].Cells[e.ColumnIndex].Tag is LinkEntry entry)
		{
			// The mouse point is converted to cell-relative coordinates. A click inside the cell's
			// content bounds is ignored, and any other click toggles the entry.
			global::System.Drawing.Point mousePosition = global::System.Windows.Forms.Control.MousePosition;
			mousePosition = grid.PointToClient(mousePosition);
			global::System.Drawing.Rectangle cellRect = grid.GetCellDisplayRectangle(e.ColumnIndex, e.RowIndex, false);
			mousePosition.Offset(-cellRect.X, -cellRect.Y);
			if (grid.Rows[e.RowIndex].Cells[e.ColumnIndex].ContentBounds.Contains(mousePosition))
			{
				return;
			}
			entry.IsChecked = !entry.IsChecked;
			// Writing the new value raises CellValueChanged, which saves the state through
			// SaveState.
			grid.Rows[e.RowIndex].Cells[e.ColumnIndex].Value = entry.IsChecked;
		}
	}

	private void grid_CellValueChanged(object sender, global::System.Windows.Forms.DataGridViewCellEventArgs e)
	{
		if (e.RowIndex >= 0 && e.ColumnIndex >= 0 && grid.Rows[e.RowIndex].Cells[e.ColumnIndex].Tag is LinkEntry entry)
		{
			entry.SaveState();
		}
	}

	internal static List<LayerLinks> CollectLinkedLayers()
	{
		FormMain mainForm = global::AppContext.MainForm;
		List<LayerLinks> list = new List<LayerLinks>();
		// requireSelection is true here, so only layers with selected shapes and at least one
		// group are returned.
		for (int i = 0; i < mainForm.tgis_ViewerWnd_0.Items.Count; i++)
		{
			if (mainForm.tgis_ViewerWnd_0.Items[i] is TatukGIS.NDK.TGIS_LayerVector layer)
			{
				LayerLinks links = new LayerLinks(layer, true);
				if (links.Links.Count > 0)
				{
					list.Add(links);
				}
			}
		}
		return list;
	}

	private void btnShow_Click(object sender, global::System.EventArgs e)
	{
		try
		{
			ClosePopup();
			// The popup is closed first, and the graph tab is activated only when hidden. The
			// graph's selected tab is then reset before the asynchronous rebuild.
			if (!formMain.draggableTab3.Visible)
			{
				formMain.draggableTab3.Activate();
			}
			formMain.Graph.ResetSelectedTab();
			formMain.Graph.RebuildGraphAsync(layerLinks);
		}
		catch (global::System.Exception exception)
		{
			global::AppHelpers.ShowErrorDialog(exception, null);
		}
	}

	private void btnClose_Click(object sender, global::System.EventArgs e)
	{
		ClosePopup();
	}

	protected override void Dispose(bool disposing)
	{
		if (disposing && components != null)
		{
			components.Dispose();
		}
		base.Dispose(disposing);
	}

	private void InitializeComponent_1()
	{
		btnClose = new global::Nevron.UI.WinForm.Controls.NButton();
		btnShow = new global::Nevron.UI.WinForm.Controls.NButton();
		SuspendLayout();
		// Both buttons get a Cancel dialog result. Their designer positions and captions are
		// replaced by the constructor and PopulateGrid.
		btnClose.DialogResult = System.Windows.Forms.DialogResult.Cancel;
		btnClose.Location = new System.Drawing.Point(112, 251);
		btnClose.Name = "btnClose";
		btnClose.Size = new System.Drawing.Size(75, 23);
		btnClose.TabIndex = 9;
		btnClose.Text = "&Close";
		btnClose.UseVisualStyleBackColor = false;
		btnClose.Click += new global::System.EventHandler(btnClose_Click);
		btnShow.DialogResult = System.Windows.Forms.DialogResult.Cancel;
		btnShow.Location = new System.Drawing.Point(8, 251);
		btnShow.Name = "btnShow";
		btnShow.Size = new System.Drawing.Size(98, 23);
		btnShow.TabIndex = 8;
		btnShow.Text = "Show";
		btnShow.UseVisualStyleBackColor = false;
		base.AutoScaleDimensions = new System.Drawing.SizeF(6f, 13f);
		base.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
		base.Controls.Add(btnShow);
		base.Controls.Add(btnClose);
		base.Name = "LinkToSelection";
		base.Size = new System.Drawing.Size(505, 286);
		base.Controls.SetChildIndex(btnClose, 0);
		base.Controls.SetChildIndex(btnShow, 0);
		ResumeLayout(performLayout: false);
	}
}
