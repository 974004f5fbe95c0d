/*
 * Reads the selected rows of a grid into dictionaries keyed by each row's first cell, then writes
 * a selection back by matching that cell against a saved key set. With no grid given, name capture
 * and restore use dgvEvents. Restoring there raises IsSelectionSuppressed until the restore
 * finishes, then puts back its earlier value.
 */
using System;
using System.Windows.Forms;

public partial class GigaChart : UserControl, ITabHost, IListHost, IFavoriteStore
{
    internal System.Collections.Generic.Dictionary<int, int> GetSelectedEventIndices()
    {
        int eventid;
        System.Collections.Generic.Dictionary<int, int> dictionary = new System.Collections.Generic.Dictionary<int, int>();
        for (int index = 0; index < this.dgvEvents.Rows.Count; index++)
        {
            if (this.dgvEvents.Rows[index].Selected)
            {
                // A null first cell converts to 0. Add throws if two selected rows share an id.
                eventid = Convert.ToInt32(this.dgvEvents.Rows[index].Cells[0].Value);
                dictionary.Add(eventid, index);
            }
        }
        return dictionary;
    }

    internal System.Collections.Generic.Dictionary<string, int> GetSelectedNameIndices(DataGridView grid)
    {
        string name;
        // Keys ignore case, so "Alpha" and "ALPHA" count as one name, and only the first selected
        // row's index is kept.
        System.Collections.Generic.Dictionary<string, int> dictionary = new System.Collections.Generic.Dictionary<string, int>((System.Collections.Generic.IEqualityComparer<string>)System.StringComparer.InvariantCultureIgnoreCase);
        if (grid == null)
        {
            grid = this.dgvEvents;
        }
        for (int index = 0; index < grid.Rows.Count; index++)
        {
            if (grid.Rows[index].Selected)
            {
                name = grid.Rows[index].Cells[0].Value.ToString();
                if (!dictionary.ContainsKey(name))
                {
                    dictionary.Add(name, index);
                }
            }
        }
        return dictionary;
    }

    internal void ApplySelectionByNames(DataGridView grid, System.Collections.Generic.Dictionary<string, int> names)
    {
        string name;
        // Saved first so that a nested call, finding suppression already on, leaves it on after
        // the finally.
        bool flag = this.IsSelectionSuppressed;
        try
        {
            if (grid == null)
            {
                grid = this.dgvEvents;
                this.IsSelectionSuppressed = true;
            }
            for (int index = 0; index < grid.Rows.Count; index++)
            {
                name = grid.Rows[index].Cells[0].Value.ToString();
                // The lookup uses the dictionary's own comparer, so a set from
                // GetSelectedNameIndices matches regardless of case. Every row not in the set is
                // deselected.
                if (names.ContainsKey(name))
                {
                    grid.Rows[index].Selected = true;
                }
                else
                {
                    grid.Rows[index].Selected = false;
                }
            }
        }
        catch
        {
        }
        finally
        {
            // Any exception ends the loop silently, leaving rows before the failure already
            // changed.
            this.IsSelectionSuppressed = flag;
        }
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing && this.components != null)
        {
            this.components.Dispose();
        }
        base.Dispose(disposing);
    }
}
