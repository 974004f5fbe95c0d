/*
 * Saves a grid's scroll position, current cell and per-column widths keyed by column name, and
 * puts them back later. Capture must run first, since Restore, RestoreWidths and WidthsMatch all
 * read the grid it stored. The view id lets Restore skip a grid shown for a different view.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Xml.Serialization;

class ColumnLayoutState
{
	private int viewId;

	private int firstDisplayedRow;

	private int currentColumn;

	private int currentRow;

	private ScrollableDataGridView grid;

	private Dictionary<string, int> columnWidths;

	internal ColumnLayoutState()
	{
		this.firstDisplayedRow = 0;
		this.viewId = 0;
		this.currentRow = (this.currentColumn = 0);
	}

	internal void Capture(int id, ScrollableDataGridView dataGrid)
	{
		this.viewId = id;
		this.grid = dataGrid;
		if (dataGrid.FirstDisplayedCell != null)
		{
			this.firstDisplayedRow = dataGrid.FirstDisplayedCell.RowIndex;
		}
		if (dataGrid.CurrentCell != null)
		{
			this.currentColumn = dataGrid.CurrentCell.ColumnIndex;
			this.currentRow = dataGrid.CurrentCell.RowIndex;
		}
		// Widths are rebuilt on each capture, and a repeated column name makes Dictionary.Add
		// throw.
		this.StoreColumnWidths();
	}

	private void StoreColumnWidths()
	{
		this.columnWidths = new Dictionary<string, int>();
		for (int i = 0; i < this.grid.Columns.Count; i++)
		{
			this.columnWidths.Add(this.grid.Columns[i].Name, this.grid.Columns[i].Width);
		}
	}

	internal void Restore(int id)
	{
		// Row 0 is never restored, and a saved row at or past the current row count is dropped,
		// for example after rows were removed.
		if (this.viewId == id && this.firstDisplayedRow > 0 && this.firstDisplayedRow < this.grid.Rows.Count)
		{
			this.grid.FirstDisplayedScrollingRowIndex = this.firstDisplayedRow;
			if (this.currentColumn < this.grid.Columns.Count && this.currentRow > 0 && this.currentRow < this.grid.Rows.Count)
			{
				this.grid.CurrentCell = this.grid.Rows[this.currentRow].Cells[this.currentColumn];
			}
		}
	}

	internal void RestoreWidths()
	{
		for (int i = 0; i < this.grid.Columns.Count; i++)
		{
			if (this.columnWidths.ContainsKey(this.grid.Columns[i].Name))
			{
				int value;
				this.columnWidths.TryGetValue(this.grid.Columns[i].Name, out value);
				this.grid.Columns[i].Width = value;
			}
		}
	}

	/// <summary>
	/// Returns true only when the stored names cover the grid's columns by both count and name, and
	/// false before any capture. The widths themselves are not compared.
	/// </summary>
	internal bool WidthsMatch()
	{
		if (this.columnWidths != null)
		{
			if (this.columnWidths.Count != this.grid.Columns.Count)
			{
				return false;
			}
			for (int i = 0; i < this.grid.Columns.Count; i++)
			{
				if (!this.columnWidths.ContainsKey(this.grid.Columns[i].Name))
				{
					return false;
				}
			}
			return true;
		}
		return false;
	}
}
