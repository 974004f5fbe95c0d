/*
 * Shows a list of ListItem entries as a read-only, single-column grid whose rows mirror a
 * ShapeList and whose selection is tracked as a row index and as a lazily rebuilt list of selected
 * rows. Items owns the data; ReloadRows copies each item's text into the one "Name" column, and
 * FitColumnWidth stretches that column across the control. OnSelectionChanged keeps selectedRow in
 * step with the grid, raises the selected-index event when the row changes, and marks the cached
 * selection stale. SetSelectedRow moves the selection in code and scrolls the row into view.
 * RemoveSelectedItems suspends layout around its removals so refitting and rescrolling run once at
 * the end.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Nevron.UI.WinForm.Controls;
using PCSWMM;

internal class ItemGrid : StyledGrid
{
	/// <summary>
	/// Created on first paint and recoloured on every paint after that.
	/// </summary>
	private Pen borderPen;

	/// <summary>
	/// Height in pixels given to every row; it can only grow past the row template's height (see
	/// SetRowHeight).
	/// </summary>
	private int rowHeight;

	private bool singleSelection;

	public ShapeList Items;

	/// <summary>
	/// Handlers for the selected-index event; the Add and Remove methods below change it.
	/// </summary>
	private EventHandler selectedIndexChanged;

	/// <summary>
	/// Row of the single selected cell, or -1 when no cell or more than one cell is selected.
	/// </summary>
	private int selectedRow;

	/// <summary>
	/// Cache of selected row indices, rebuilt by UpdateSelectionCache. The same list instance is
	/// always returned and refilled in place.
	/// </summary>
	private List<int> selectedRowIndices;

	private List<ListItem> selectedItems;

	/// <summary>
	/// Set by OnSelectionChanged and cleared by UpdateSelectionCache, so the cache is rebuilt only
	/// when it is read after a change.
	/// </summary>
	private bool selectionDirty;

	private bool layoutSuspended;

	public DataGridViewColumnCollection GetColumnCollection()
	{
		return base.Columns;
	}

	public int GetRowHeight()
	{
		return this.rowHeight;
	}

	/// <summary>
	/// Takes the larger of the requested height and the template's current height. For example,
	/// with a template height of 22, a request for 18 leaves rowHeight at 22 and changes no rows.
	/// </summary>
	public void SetRowHeight(int height)
	{
		this.rowHeight = height;
		if (base.RowTemplate == null)
		{
			base.RowTemplate = new DataGridViewRow();
		}
		if (base.RowTemplate.Height != this.rowHeight)
		{
			if (this.rowHeight < base.RowTemplate.Height)
			{
				this.rowHeight = base.RowTemplate.Height;
				return;
			}
			base.RowTemplate.Height = this.rowHeight;
			// Existing rows do not follow the template, so each one is resized by hand.
			for (int i = 0; i < base.Rows.Count; i++)
			{
				base.Rows[i].Height = this.rowHeight;
			}
		}
	}

	public bool GetSingleSelection()
	{
		return this.singleSelection;
	}

	public void SetSingleSelection(bool value)
	{
		this.singleSelection = value;
	}

	/// <summary>
	/// Adds the handler without a lock: if another thread replaces the delegate between the read
	/// and the swap, CompareExchange fails and the loop retries on the new value.
	/// </summary>
	public void AddSelectedIndexChanged(EventHandler handler)
	{
		EventHandler eventHandler = this.selectedIndexChanged;
		EventHandler eventHandler2;
		do
		{
			eventHandler2 = eventHandler;
			EventHandler value = (EventHandler)Delegate.Combine(eventHandler2, handler);
			eventHandler = System.Threading.Interlocked.CompareExchange(ref this.selectedIndexChanged, value, eventHandler2);
		}
		while (eventHandler != eventHandler2);
	}

	public void RemoveSelectedIndexChanged(EventHandler handler)
	{
		EventHandler eventHandler = this.selectedIndexChanged;
		EventHandler eventHandler2;
		do
		{
			eventHandler2 = eventHandler;
			EventHandler value = (EventHandler)Delegate.Remove(eventHandler2, handler);
			eventHandler = System.Threading.Interlocked.CompareExchange(ref this.selectedIndexChanged, value, eventHandler2);
		}
		while (eventHandler != eventHandler2);
	}

	public int GetSelectedRow()
	{
		return this.selectedRow;
	}

	/// <summary>
	/// An out-of-range index clears the selection and sets -1 without raising the event; choosing
	/// the row already selected does nothing.
	/// </summary>
	public void SetSelectedRow(int index)
	{
		int num = index;
		if (num >= 0 && num < base.Rows.Count)
		{
			if (this.selectedRow != num)
			{
				this.selectedRow = num;
				base.ClearSelection();
				base.Rows[num].Cells[0].Selected = true;
				base.CurrentCell = base.Rows[num].Cells[0];
				// Scrolls only when the rows are taller than the control and the target lies
				// outside the visible window, and then centres it. For example, with Height 180
				// and rowHeight 18, 10 rows fit; selecting row 25 while row 0 is at the top makes
				// row 20 the first displayed row.
				if (this.GetRowHeight() * base.Rows.Count > base.Height)
				{
					int num2 = base.Height / this.GetRowHeight();
					if (num < base.FirstDisplayedScrollingRowIndex || num >= base.FirstDisplayedScrollingRowIndex + num2)
					{
						num2 = num - num2 / 2;
						if (num2 < 0)
						{
							num2 = 0;
						}
						base.FirstDisplayedScrollingRowIndex = num2;
					}
				}
				// Raised after the selection and scroll are done, so handlers see the final state.
				if (this.selectedIndexChanged != null)
				{
					this.selectedIndexChanged(this, null);
					return;
				}
			}
		}
		else
		{
			base.ClearSelection();
			this.selectedRow = -1;
		}
	}

	public List<int> GetSelectedRowIndices()
	{
		// Returns the shared cache list, so a caller holding it sees it refilled by later
		// rebuilds.
		if (this.selectionDirty)
		{
			this.UpdateSelectionCache();
		}
		return this.selectedRowIndices;
	}

	public List<ListItem> GetSelectedItems()
	{
		if (this.selectionDirty)
		{
			this.UpdateSelectionCache();
		}
		return this.selectedItems;
	}

	internal bool IsLayoutSuspended()
	{
		return this.layoutSuspended;
	}

	/// <summary>
	/// Only a flag while suspended; turning it off refits the column, updates the scroll range and
	/// repaints once.
	/// </summary>
	internal void SetLayoutSuspended(bool value)
	{
		this.layoutSuspended = value;
		if (!this.layoutSuspended)
		{
			this.FitColumnWidth();
			this.UpdateVerticalScrollRange();
			this.Invalidate();
		}
	}

	public ItemGrid()
	{
		// Set before Items is created; the row height is scaled for the display.
		this.SetRowHeight(AppHelpers.ScaleVertical(18));
		this.Items = new ShapeList(this);
		base.SelectionMode = DataGridViewSelectionMode.CellSelect;
		base.ScrollBars = ScrollBars.Vertical;
		base.BackgroundColor = Color.White;
		base.BorderStyle = BorderStyle.FixedSingle;
		base.GridColor = Color.White;
		base.AllowUserToAddRows = false;
		base.AllowUserToDeleteRows = false;
		base.AllowUserToOrderColumns = false;
		base.AllowUserToResizeRows = false;
		base.AllowUserToResizeColumns = false;
		base.ReadOnly = true;
		base.ColumnHeadersVisible = false;
		base.RowHeadersVisible = false;
		base.DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleLeft;
		// Single selection is on by default; OnSelectionChanged enforces it.
		this.singleSelection = true;
		this.selectedRow = -1;
		this.Resize += ItemGrid_Resize;
		this.selectedRowIndices = new List<int>();
		this.selectedItems = new List<ListItem>();
		this.selectionDirty = false;
	}

	protected override void OnPaint(PaintEventArgs pevent)
	{
		// The base paints first; the border is then drawn on top in the palette's current border
		// colour.
		base.OnPaint(pevent);
		if (base.BorderStyle != BorderStyle.None)
		{
			Rectangle clientRectangle = base.ClientRectangle;
			// DrawRectangle covers Width+1 by Height+1 pixels, so the rectangle is shrunk by one
			// to keep the right and bottom edges inside the client area.
			clientRectangle.Width--;
			clientRectangle.Height--;
			if (this.borderPen == null)
			{
				this.borderPen = new Pen(NUIManager.Palette.ControlBorder);
			}
			else
			{
				this.borderPen.Color = NUIManager.Palette.ControlBorder;
			}
			pevent.Graphics.DrawRectangle(this.borderPen, clientRectangle);
		}
	}

	protected override void OnHandleCreated(EventArgs e)
	{
		// Creating the handle (a list on a tab page shown later) makes the first row current; the
		// row chosen before is chosen again.
		int row = this.selectedRow;
		base.OnHandleCreated(e);
		if (row >= 0 && this.selectedRow != row)
		{
			this.SetSelectedRow(row);
		}
	}

	protected override void OnSelectionChanged(EventArgs e)
	{
		base.OnSelectionChanged(e);
		DataGridViewSelectedCellCollection selectedCells = base.SelectedCells;
		// In single-selection mode, any extra cells are dropped. ClearSelection with true keeps
		// one cell selected: the current cell if there is one, otherwise column 0 of the first
		// displayed row, otherwise column 0 of the first selected cell's row.
		if (this.singleSelection && selectedCells.Count > 1)
		{
			if (base.CurrentCell != null)
			{
				base.ClearSelection(base.CurrentCell.ColumnIndex, base.CurrentCell.RowIndex, true);
			}
			else if (base.FirstDisplayedCell != null)
			{
				base.ClearSelection(0, base.FirstDisplayedCell.RowIndex, true);
			}
			else
			{
				base.ClearSelection(0, selectedCells[0].RowIndex, true);
			}
		}
		int num = this.selectedRow;
		// With several cells selected (multi-selection mode), selectedRow becomes -1; callers then
		// read GetSelectedRowIndices.
		if (selectedCells.Count == 1)
		{
			this.selectedRow = selectedCells[0].RowIndex;
		}
		else
		{
			this.selectedRow = -1;
		}
		// Raised only when the row actually changes.
		if (this.selectedIndexChanged != null && this.selectedRow != num)
		{
			this.selectedIndexChanged(this, null);
		}
		this.selectionDirty = true;
	}

	private void UpdateSelectionCache()
	{
		DataGridViewSelectedCellCollection dataGridViewSelectedCellCollection = base.SelectedCells;
		List<int> list = new List<int>();
		this.selectedItems.Clear();
		this.selectedRowIndices.Clear();
		for (int i = 0; i < dataGridViewSelectedCellCollection.Count; i++)
		{
			int rowIndex = dataGridViewSelectedCellCollection[i].RowIndex;
			// Drops indices past the end of Items, so the row and item lists stay the same length
			// and line up by position.
			if (rowIndex >= 0 && rowIndex < this.Items.Count)
			{
				list.Add(rowIndex);
			}
		}
		// Sorted ascending so that selectedItems comes out in list order, whatever order the cells
		// were selected in.
		list.Sort();
		this.selectedRowIndices.AddRange(list);
		for (int j = 0; j < list.Count; j++)
		{
			this.selectedItems.Add(this.Items.GetItem(list[j]));
		}
		this.selectionDirty = false;
	}

	private void ItemGrid_Resize(object sender, EventArgs e)
	{
		this.FitColumnWidth();
	}

	internal void FitColumnWidth()
	{
		this.EnsureNameColumn();
		int width;
		// A vertical scroll bar is shown only when the rows overflow, so its width is taken off
		// only then. For example, Width 200 with a 17-pixel bar gives a column 181 pixels wide.
		if (base.Rows.Count * this.rowHeight > base.Height)
		{
			width = base.Width - SystemInformation.VerticalScrollBarWidth - 2;
		}
		else
		{
			width = base.Width;
		}
		this.GetColumnCollection()[0].Width = width;
	}

	/// <summary>
	/// Leaves exactly one column: none adds "Name", more than one clears all and adds "Name", and a
	/// single existing column is kept as is.
	/// </summary>
	internal void EnsureNameColumn()
	{
		if (this.GetColumnCollection().Count == 0)
		{
			SerializableTextColumn value = new SerializableTextColumn("Name", "Name");
			this.GetColumnCollection().Add(value);
		}
		else if (this.GetColumnCollection().Count != 1)
		{
			SerializableTextColumn value2 = new SerializableTextColumn("Name", "Name");
			this.GetColumnCollection().Clear();
			this.GetColumnCollection().Add(value2);
		}
	}

	internal void ReloadRows()
	{
		this.EnsureNameColumn();
		// Rebuilds every row from Items; cell values are copies of item text, not bindings.
		base.Rows.Clear();
		if (this.Items.Count > 0)
		{
			// Set before adding rows so the new rows take rowHeight.
			base.RowTemplate.Height = this.rowHeight;
			base.Rows.Add(this.Items.Count);
			for (int i = 0; i < this.Items.Count; i++)
			{
				base.Rows[i].Cells[0].Value = this.Items.GetItem(i).GetText();
			}
			this.FitColumnWidth();
		}
		// Runs even when Items is empty, so the scroll range and display match an empty list.
		this.UpdateVerticalScrollRange();
		this.Refresh();
	}

	internal void SetItems(List<object> values)
	{
		this.Items.Clear();
		if (values != null && values.Count > 0)
		{
			List<ListItem> list = new List<ListItem>();
			foreach (object item in values)
			{
				ListItem listItem = new ListItem(item);
				listItem.SetText(item.ToString());
				list.Add(listItem);
			}
			// Added in one call rather than one call per item.
			this.Items.AddItems(list.ToArray());
		}
	}

	internal void AddItemObject(object value)
	{
		ListItem listItem = new ListItem(value);
		listItem.SetText(value.ToString());
		this.Items.AddItem(listItem);
		// The new item becomes the only selected row, and is scrolled into view and reported
		// through SetSelectedRow.
		this.DeselectAll();
		this.SetSelectedRow(this.Items.Count - 1);
	}

	internal void RemoveSelectedItems()
	{
		if (this.GetSelectedRowIndices() == null || this.GetSelectedRowIndices().Count == 0)
		{
			return;
		}
		// When every row is selected, the list is cleared and nothing is selected afterwards.
		if (this.GetSelectedRowIndices().Count == this.Items.Count)
		{
			this.Items.Clear();
			return;
		}
		// Indices are copied out of the shared cache, because selection changes during removal can
		// cause it to be rebuilt.
		int[] array = new int[this.GetSelectedRowIndices().Count];
		for (int i = 0; i < this.GetSelectedRowIndices().Count; i++)
		{
			array[i] = this.GetSelectedRowIndices()[i];
		}
		// Sorted descending so that each removal leaves the lower indices still to be removed in
		// place.
		for (int j = 0; j < array.Length - 1; j++)
		{
			for (int k = j + 1; k < array.Length; k++)
			{
				if (array[j] < array[k])
				{
					int num = array[j];
					array[j] = array[k];
					array[k] = num;
				}
			}
		}
		this.SetLayoutSuspended(true);
		for (int l = 0; l < array.Length; l++)
		{
			this.Items.RemoveAt(array[l]);
		}
		this.SetLayoutSuspended(false);
		// Selects the row that now sits where the highest removed item was, clamped to the last
		// row. For example, removing rows 8 and 9 of 10 leaves 8 rows, and row 7 is selected.
		int num2 = array[0];
		if (num2 >= this.Items.Count)
		{
			num2 = this.Items.Count - 1;
		}
		this.SetSelectedRow(num2);
		this.Focus();
	}

	/// <summary>
	/// Changes only the displayed cell; the matching item's text stays as it was.
	/// </summary>
	public void SetRowText(int index, string text)
	{
		if (index >= 0 && index < base.Rows.Count)
		{
			base.Rows[index].Cells[0].Value = text;
		}
	}

	internal void DeselectAll()
	{
		base.ClearSelection();
		// selectedRow is set directly so the stored row matches the cleared grid.
		this.selectedRow = -1;
	}

	internal void SetRowSelected(int index, bool selected)
	{
		if (index >= 0 && index < base.Rows.Count)
		{
			base.Rows[index].Cells[0].Selected = selected;
		}
	}

	internal string GetSelectedText()
	{
		string result = null;
		if (base.SelectedCells.Count == 1)
		{
			// Needs exactly one selected cell, and takes the text from Items at selectedRow rather
			// than from the cell.
			result = this.Items.GetItem(this.GetSelectedRow()).GetText();
		}
		return result;
	}

	/// <summary>
	/// Matches text exactly (case-sensitive), and the first match wins. With no match, the fallback
	/// is clamped to the last row; for example, 5 items and a fallback of 9 select row 4. A
	/// negative fallback, or an empty list, clears the selection through SetSelectedRow.
	/// </summary>
	public void SelectByName(string name, int fallbackIndex)
	{
		this.DeselectAll();
		for (int i = 0; i < this.Items.Count; i++)
		{
			if (name == this.Items.GetItem(i).GetText())
			{
				this.SetSelectedRow(i);
				return;
			}
		}
		if (fallbackIndex >= this.Items.Count)
		{
			fallbackIndex = this.Items.Count - 1;
		}
		this.SetSelectedRow(fallbackIndex);
	}
}
