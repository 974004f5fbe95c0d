/*
 * Keeps a list of ListItem entries and, when built with an ItemGrid owner, mirrors it row for row
 * into the grid's first column. Each insert, add or remove changes the list and the grid at the
 * same index, so row i must always show items[i]. Each item's Owner points back to this list while
 * it is a member and is cleared on removal. When a PopupListControl is also set, the column fit,
 * scroll range and repaint steps after a change are skipped.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

internal partial class ShapeList
{
    internal ShapeList(object owner)
    {
        // The owner's type picks which field is set; any other owner leaves both null, so changes
        // update no display.
        if (owner is ItemGrid)
        {
            this.grid = (ItemGrid)owner;
        }
        else if (owner is PopupListControl)
        {
            this.popup = (PopupListControl)owner;
        }
        this.items = new List<ListItem>();
        this.sorted = false;
    }

    /// <summary>
    /// Setting this on a grid-owned list makes later changes skip the grid's layout refresh.
    /// </summary>
    internal PopupListControl Control
    {
        get
        {
            return this.popup;
        }
        set
        {
            this.popup = value;
        }
    }

    internal int Count
    {
        get
        {
            return this.items.Count;
        }
    }

    internal void InsertTextAt(int index, string text)
    {
        ListItem item = new ListItem(text);
        this.InsertAt(index, item);
    }

    internal void InsertAt(int index, ListItem item)
    {
        // An index equal to Count is rejected, so InsertAt cannot append and always throws on an
        // empty list.
        if (index < 0 || index >= this.items.Count)
        {
            throw new ArgumentOutOfRangeException("index", string.Format("Index out of range ({0} out of {1}).", index, this.items.Count));
        }
        this.items.Insert(index, item);
        item.Owner = this;
        if (this.grid != null)
        {
            // The grid row goes in at the same index so rows stay aligned with items.
            this.grid.Rows.Insert(index, 1);
            this.grid.Rows[index].Cells[0].Value = item.GetText();
            if (this.popup == null)
            {
                this.grid.FitColumnWidth();
                this.grid.UpdateVerticalScrollRange();
                this.grid.Invalidate();
            }
        }
    }

    internal void AddText(string text)
    {
        ListItem item = new ListItem(text);
        this.AddItem(item);
    }

    internal void AddItem(ListItem item)
    {
        if (item == null)
        {
            return;
        }
        item.Owner = this;
        if (this.sorted)
        {
            // When no equal item exists, BinarySearch returns the complement of the insertion
            // point, and ~ restores it: -3 becomes 2. The list must already be in sort order.
            int num = this.items.BinarySearch(item);
            if (num < 0)
            {
                num = ~num;
            }
            this.items.Insert(num, item);
            if (this.grid != null)
            {
                this.grid.Rows.Insert(num, 1);
                this.grid.Rows[num].Cells[0].Value = item.GetText();
            }
        }
        else
        {
            this.items.Add(item);
            if (this.grid != null)
            {
                // The row count is read before Add, so it is the new row's index, provided grid
                // and list counts matched before.
                int count = this.grid.Rows.Count;
                this.grid.Rows.Add();
                this.grid.Rows[count].Cells[0].Value = item.GetText();
            }
        }
        if (this.grid != null && this.popup == null)
        {
            this.grid.FitColumnWidth();
            this.grid.UpdateVerticalScrollRange();
            this.grid.Invalidate();
        }
    }

    internal void AddTexts(string[] texts)
    {
        if (texts == null || texts.Length == 0)
        {
            return;
        }
        ListItem[] array = new ListItem[texts.Length];
        for (int i = 0; i < texts.Length; i++)
        {
            array[i] = new ListItem(texts[i]);
        }
        this.AddItems(array);
    }

    internal void AddItems(ListItem[] newItems)
    {
        if (newItems == null || newItems.Length == 0)
        {
            return;
        }
        for (int i = 0; i < newItems.Length; i++)
        {
            // A null element throws here, before anything is added.
            newItems[i].Owner = this;
        }
        if (this.sorted)
        {
            // The sorted path re-sorts the whole list and reloads every grid row; it does not
            // check grid for null.
            this.items.AddRange(newItems);
            this.items.Sort();
            this.grid.ReloadRows();
            return;
        }
        this.items.AddRange(newItems);
        if (this.grid != null)
        {
            int num = this.grid.Rows.Count;
            this.grid.Rows.Add(newItems.Length);
            // If counts disagree after adding, the grid is rebuilt and refilled from row 0.
            // Otherwise only the new rows are filled: with 2 old rows and 3 new items, rows 2 to 4
            // are filled.
            if (this.items.Count != this.grid.Rows.Count)
            {
                this.grid.Rows.Clear();
                num = 0;
                this.grid.Rows.Add(this.items.Count);
            }
            for (int j = num; j < this.grid.Rows.Count; j++)
            {
                this.grid.Rows[j].Cells[0].Value = this.items[j].GetText();
            }
            if (this.popup == null)
            {
                this.grid.FitColumnWidth();
                this.grid.UpdateVerticalScrollRange();
                this.grid.Invalidate();
            }
        }
    }

    internal void RefreshRow(int index)
    {
        // Without a grid this does nothing; only the upper bound is checked.
        if (this.grid != null && index < this.grid.Rows.Count)
        {
            this.grid.Rows[index].Cells[0].Value = this.items[index].GetText();
        }
    }

    internal ListItem this[int index]
    {
        get
        {
            if (index < 0 || index >= this.items.Count)
            {
                throw new ArgumentOutOfRangeException("index", string.Format("Index out of range ({0} out of {1}).", index, this.items.Count));
            }
            // Each read stamps the item with its current position, so an item's stored index is
            // right as of its last access.
            this.items[index].SetIndex(index);
            return this.items[index];
        }
    }

    internal void Clear()
    {
        for (int i = 0; i < this.items.Count; i++)
        {
            this.items[i].Owner = null;
        }
        this.items.Clear();
        if (this.grid != null)
        {
            // Selection is reset before the rows go, so the grid holds no selected row index past
            // the cleared rows.
            this.grid.SetSelectedRow(-1);
            this.grid.Rows.Clear();
            if (this.popup == null)
            {
                this.grid.FitColumnWidth();
                this.grid.UpdateVerticalScrollRange();
                this.grid.Invalidate();
            }
        }
        if (this.popup != null)
        {
            this.popup.SelectedIndex(-1);
        }
    }

    internal void RemoveAt(int index)
    {
        if (index < 0 || index >= this.items.Count)
        {
            throw new ArgumentOutOfRangeException("index", string.Format("Index out of range ({0} out of {1}).", index, this.items.Count));
        }
        this.items[index].Owner = null;
        this.items.RemoveAt(index);
        if (this.grid != null)
        {
            this.grid.Rows.RemoveAt(index);
            if (this.grid.GetSelectedRow() == index)
            {
                this.grid.SetSelectedRow(-1);
            }
            // While grid layout is suspended, the refresh is skipped so a batch of removals can
            // refresh once.
            if (this.popup == null && !this.grid.IsLayoutSuspended())
            {
                this.grid.FitColumnWidth();
                this.grid.UpdateVerticalScrollRange();
                this.grid.Invalidate();
            }
        }
    }

    internal void RemoveText(string text)
    {
        for (int i = 0; i < this.items.Count; i++)
        {
            // Only the first item whose text matches exactly is removed.
            if (text == this.items[i].GetText())
            {
                this.items[i].Owner = null;
                this.RemoveAt(i);
                return;
            }
        }
    }

    internal bool ContainsText(string text)
    {
        for (int i = 0; i < this.items.Count; i++)
        {
            if (this.items[i].GetText() == text)
            {
                return true;
            }
        }
        return false;
    }

    private List<ListItem> items;

    private ItemGrid grid;

    private PopupListControl popup;

    private bool sorted;
}
