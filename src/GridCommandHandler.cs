/*
 * Adds a right-click command menu and keyboard handling to a scrollable data grid, and carries out
 * row deletion, blank-row insertion, clearing, pasting of clipboard text and merging of a
 * DataTable into the grid by a key column. Mouse and key events on the grid, and Click events on
 * the menu commands, lead into private helpers that edit grid rows. When the grid's Tag holds a
 * TTimeseries, those helpers make the same row changes in it. Most edits end by calling the
 * workflow's Pause and then Begin, while Ctrl+V, the two paste commands and the copy command only
 * call the workflow. The constructor forces full-row selection, fills the menu and hooks events,
 * so callers may then add commands or apply texts.
 */
using Nevron.UI.WinForm.Controls;
using PCSWMM;
using PCSWMM.Properties;
using PCSWMM.Utility;
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Windows.Forms;

internal class GridCommandHandler
{
    /// <summary>
    /// Grid that every command edits; its Tag may hold a TTimeseries that receives the same row
    /// inserts, sets and clears.
    /// </summary>
    private ScrollableDataGridView grid;
    /// <summary>
    /// Gets Pause followed by Begin after each finished edit, Finish from Ctrl+V and both paste
    /// commands, and Resume from the copy command.
    /// </summary>
    private IWorkflow workflow;
    /// <summary>
    /// Shown at the cursor on right-click; its command list is rebuilt in a fixed order by
    /// RefreshCommands.
    /// </summary>
    private TimedContextMenu contextMenu;
    private NCommand clearCommand;
    private NCommand pasteAtSelectionCommand;
    private NCommand deleteCommand;
    private NCommand clearAllCommand;
    private NCommand insertCommand;
    private NCommand copyCommand;
    private NCommand pasteCommand;

    internal GridCommandHandler(ScrollableDataGridView dataGrid, IWorkflow gridWorkflow)
    {
        // Forcing FullRowSelect means HasSelection, GetSelectedRowIndexes and ClearCommand_Click
        // take their row branches unless a caller later switches the grid to CellSelect.
        dataGrid.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
        this.grid = dataGrid;
        this.workflow = gridWorkflow;
        this.contextMenu = new TimedContextMenu();
        this.copyCommand = new NCommand();
        this.pasteCommand = new NCommand();
        this.clearCommand = new NCommand();
        this.pasteAtSelectionCommand = new NCommand();
        // Marks this command as starting a new group in the menu, after copy, paste, clear and
        // delete.
        this.pasteAtSelectionCommand.Properties.BeginGroup = true;
        this.insertCommand = new NCommand();
        this.deleteCommand = new NCommand();
        this.clearAllCommand = new NCommand();
        // RefreshCommands clears the list, so it has to run before any InsertClearAllCommand or
        // AddCommandAt call, and calling it again drops those additions.
        this.RefreshCommands();
        this.HookEvents();
    }

    /// <summary>
    /// Rebuilds the menu with six commands in this order: copy, paste, clear, delete,
    /// paste-at-selection, insert; clear-all and commands added through AddCommandAt are dropped
    /// and must be added again after each call.
    /// </summary>
    internal void RefreshCommands()
    {
        this.contextMenu.Commands.Clear();
        this.contextMenu.Commands.AddRange(new NCommand[] { this.copyCommand, this.pasteCommand, this.clearCommand, this.deleteCommand, this.pasteAtSelectionCommand, this.insertCommand });
    }

    internal void InsertClearAllCommand()
    {
        // Index 4 places clear-all between delete and paste-at-selection when the list is in
        // RefreshCommands order; calling this twice adds the same command twice.
        this.contextMenu.Commands.Insert(4, this.clearAllCommand);
    }

    /// <summary>
    /// Any index outside 0 to Count-1, including the default -1, appends the command. For example,
    /// with six commands, index 2 inserts before clear, while index 6 or -1 adds at the end.
    /// </summary>
    internal void AddCommandAt(NCommand command, int index = -1)
    {
        if ((index >= 0) && (index < this.contextMenu.Commands.Count))
        {
            this.contextMenu.Commands.Insert(index, command);
        }
        else
        {
            this.contextMenu.Commands.Add(command);
        }
    }

    /// <summary>
    /// Runs once from the constructor; C# events would invoke each handler twice if this were
    /// called again.
    /// </summary>
    private void HookEvents()
    {
        this.copyCommand.Click += new CommandEventHandler(this.CopyCommand_Click);
        this.pasteCommand.Click += new CommandEventHandler(this.PasteCommand_Click);
        this.clearCommand.Click += new CommandEventHandler(this.ClearCommand_Click);
        this.pasteAtSelectionCommand.Click += new CommandEventHandler(this.PasteAtSelectionCommand_Click);
        this.insertCommand.Click += new CommandEventHandler(this.InsertCommand_Click);
        this.deleteCommand.Click += new CommandEventHandler(this.DeleteCommand_Click);
        this.clearAllCommand.Click += new CommandEventHandler(this.ClearAllCommand_Click);
        this.grid.KeyUp += new KeyEventHandler(this.Grid_KeyUp);
        this.grid.MouseClick += new MouseEventHandler(this.Grid_MouseClick);
    }

    /// <summary>
    /// Sets the menu captions from the localizer; the constructor does not call this, so captions
    /// stay unset until a caller does.
    /// </summary>
    internal void ApplyCommandTexts()
    {
        this.copyCommand.Properties.Text = Localizer2.GetLocalizedString("451");
        this.pasteCommand.Properties.Text = Localizer2.GetLocalizedString("993");
        this.clearCommand.Properties.Text = Localizer2.GetLocalizedString("243");
        this.pasteAtSelectionCommand.Properties.Text = Localizer2.GetLocalizedString("3893");
        this.insertCommand.Properties.Text = Localizer2.GetLocalizedString("3894");
        this.deleteCommand.Properties.Text = Localizer2.GetLocalizedString("35");
        this.clearAllCommand.Properties.Text = Localizer2.GetLocalizedString("3896");
    }

    internal void ConfigureContextMenu()
    {
        AppHelpers.DisposeContextMenu(this.contextMenu);
    }

    /// <summary>
    /// Runs just before the menu opens, so enabled states follow the selection and clipboard at
    /// right-click time; insert and clear-all are never changed here.
    /// </summary>
    private void UpdateCommandStates()
    {
        // The chained assignment gives copy, clear and delete the result of one HasSelection call.
        this.copyCommand.Enabled = this.clearCommand.Enabled = this.deleteCommand.Enabled = this.HasSelection();
        if (AppHelpers.ClipboardHasText())
        {
            this.pasteCommand.Enabled = true;
            this.pasteAtSelectionCommand.Enabled = true;
        }
        else
        {
            this.pasteAtSelectionCommand.Enabled = false;
            this.pasteCommand.Enabled = false;
        }
    }

    /// <summary>
    /// Selection modes other than FullRowSelect and CellSelect report no selection, and any
    /// exception while reading the selection also yields false.
    /// </summary>
    private bool HasSelection()
    {
        bool hasSelection;
        try
        {
            if (this.grid.SelectionMode == DataGridViewSelectionMode.FullRowSelect)
            {
                return (this.grid.SelectedRows.Count > 0);
            }
            if (this.grid.SelectionMode == DataGridViewSelectionMode.CellSelect)
            {
                return (this.grid.SelectedCells.Count > 0);
            }
            hasSelection = false;
        }
        catch
        {
            hasSelection = false;
        }
        return hasSelection;
    }

    private void Grid_MouseClick(object sender, MouseEventArgs e)
    {
        if (e.Button == MouseButtons.Right)
        {
            // Ending the edit commits a pending cell value before the menu works on the selection.
            this.grid?.EndEdit();
            this.UpdateCommandStates();
            this.contextMenu.Show(sender, Cursor.Position);
        }
    }

    /// <summary>
    /// Delete removes the selected rows, Insert adds a blank row, exact Ctrl+V calls
    /// workflow.Finish, and Enter on the last row moves editing to the next cell. Any exception
    /// from these paths is swallowed without a message.
    /// </summary>
    private void Grid_KeyUp(object sender, KeyEventArgs e)
    {
        try
        {
            if (e.KeyCode != Keys.Delete)
            {
                if (e.KeyCode == Keys.Insert)
                {
                    this.InsertBlankRow();
                }
                else
                {
                    // Exact equality means Ctrl+Shift+V or Ctrl+Alt+V does not match.
                    bool controlPressed = Control.ModifierKeys == Keys.Control;
                    if ((e.KeyCode == Keys.V) && controlPressed)
                    {
                        this.workflow.Finish();
                    }
                    else if (e.KeyCode == Keys.Enter)
                    {
                        // Only acts when the current cell is in the last grid row. Example with 3
                        // columns: Enter at column 1 moves to column 2 and starts editing; at
                        // column 2, columnIndex becomes 3, equal to the column count, so editing
                        // wraps to column 0 of the same row and that row is reselected.
                        if ((this.grid.CurrentCell != null) && (this.grid.CurrentCell.RowIndex == (this.grid.Rows.Count - 1)))
                        {
                            int columnIndex = this.grid.CurrentCell.ColumnIndex;
                            int rowIndex = this.grid.CurrentCell.RowIndex;
                            columnIndex++;
                            if (columnIndex >= this.grid.Columns.Count)
                            {
                                this.grid.ClearSelection();
                                this.grid.Rows[this.grid.Rows.Count - 1].Selected = true;
                                this.grid.CurrentCell = this.grid.Rows[rowIndex].Cells[0];
                                this.grid.BeginEdit(true);
                            }
                            else
                            {
                                this.grid.CurrentCell = this.grid.Rows[rowIndex].Cells[columnIndex];
                                this.grid.BeginEdit(true);
                            }
                        }
                    }
                }
            }
            else
            {
                this.DeleteSelectedRows();
            }
        }
        catch
        {
        }
    }

    private void DeleteCommand_Click(object sender, CommandEventArgs e)
    {
        this.DeleteSelectedRows();
    }

    /// <summary>
    /// Errors go to an error dialog; the indexes come from GetSelectedRowIndexes in ascending
    /// order, which the backward loop in DeleteRows relies on.
    /// </summary>
    private void DeleteSelectedRows()
    {
        try
        {
            this.DeleteRows(this.GetSelectedRowIndexes());
        }
        catch (Exception exception)
        {
            AppHelpers.ShowErrorDialog(exception, null);
        }
    }

    /// <summary>
    /// Returns distinct row indexes in ascending order; any mode other than FullRowSelect or
    /// CellSelect returns an empty list, so nothing is deleted.
    /// </summary>
    private List<int> GetSelectedRowIndexes()
    {
        List<int> rows = new List<int>();
        if (this.grid.SelectionMode == DataGridViewSelectionMode.FullRowSelect)
        {
            for (int i = 0; i < this.grid.Rows.Count; i++)
            {
                if (this.grid.Rows[i].Selected)
                {
                    rows.Add(i);
                }
            }
        }
        else if (this.grid.SelectionMode == DataGridViewSelectionMode.CellSelect)
        {
            // Dictionary keys only serve to remove duplicate rows; SelectedCells is not in row
            // order, hence the Sort. Example: cells at rows 3, 1, 3 give [1, 3].
            Dictionary<int, int> rowIndexes = new Dictionary<int, int>();
            foreach (DataGridViewCell cell in this.grid.SelectedCells)
            {
                if (!rowIndexes.ContainsKey(cell.RowIndex))
                {
                    rowIndexes.Add(cell.RowIndex, 0);
                }
            }
            foreach (int rowIndex in rowIndexes.Keys)
            {
                rows.Add(rowIndex);
            }
            rows.Sort();
        }
        return rows;
    }

    /// <summary>
    /// An empty list does nothing, and the workflow is not called.
    /// </summary>
    private void DeleteRows(List<int> rowIndexes)
    {
        if (rowIndexes.Count != 0)
        {
            try
            {
                AppHelpers.ShowWaitCursor();
                // Removing from the highest index down keeps lower indexes valid. With [1, 3], row
                // 3 goes first; removing row 1 first would shift the old row 3 to index 2.
                for (int i = rowIndexes.Count - 1; i >= 0; i--)
                {
                    // The grid's new-row placeholder is never removed.
                    if ((!this.grid.Rows[rowIndexes[i]].IsNewRow && (rowIndexes[i] >= 0)) && (rowIndexes[i] < this.grid.Rows.Count))
                    {
                        this.grid.Rows.RemoveAt(rowIndexes[i]);
                    }
                }
                // When every row is gone, one empty row is put back. A bound grid gets it through
                // its DataTable, because DataGridView refuses direct row adds while data-bound.
                if (this.grid.Rows.Count == 0)
                {
                    DataTable dataSource = this.grid.DataSource as DataTable;
                    if (dataSource != null)
                    {
                        dataSource.Rows.Add(dataSource.NewRow());
                    }
                    else
                    {
                        this.grid.Rows.Add();
                    }
                }
                this.grid.SyncScrollBars();
                // Pause runs inside the try but Begin runs after the finally, so Begin is reached
                // only when no exception escapes; the cursor is reset either way.
                this.workflow.Pause();
            }
            finally
            {
                AppHelpers.ResetCursor();
            }
            this.workflow.Begin();
        }
    }

    /// <summary>
    /// Failures are only written to the console.
    /// </summary>
    private void InsertCommand_Click(object sender, CommandEventArgs e)
    {
        try
        {
            this.InsertBlankRow();
        }
        catch (Exception exception)
        {
            Console.Write(exception.Message);
        }
    }

    /// <summary>
    /// Inserts above the current row, or below it when Shift is held; with no current cell the
    /// target is 0. Example: current row 2 with Shift gives row 3. A target at or past the row
    /// count appends instead.
    /// </summary>
    private void InsertBlankRow()
    {
        bool shiftPressed = Control.ModifierKeys == Keys.Shift;
        int rowIndex = (this.grid.CurrentCell == null) ? 0 : this.grid.CurrentCell.RowIndex;
        if (shiftPressed)
        {
            rowIndex++;
        }
        TTimeseries tag = null;
        if (this.grid.Tag is TTimeseries)
        {
            tag = (TTimeseries)this.grid.Tag;
        }
        // One null per column; the TTimeseries receives the same array as the grid.
        string[] values = new string[this.grid.Columns.Count];
        if (rowIndex < this.grid.Rows.Count)
        {
            // A DataTable-bound grid gets a new DataRow inserted in the table, while an unbound
            // grid has the row inserted directly.
            DataTable dataSource = this.grid.DataSource as DataTable;
            if (dataSource != null)
            {
                dataSource.Rows.InsertAt(dataSource.NewRow(), rowIndex);
            }
            else
            {
                this.grid.Rows.Insert(rowIndex, values);
            }
            if (tag != null)
            {
                tag.InsertRow(rowIndex, values);
            }
        }
        else
        {
            DataTable table = this.grid.DataSource as DataTable;
            if (table != null)
            {
                table.Rows.Add(table.NewRow());
            }
            else
            {
                this.grid.Rows.Add(values);
            }
            if (tag != null)
            {
                tag.AppendRow(values);
            }
        }
        // After selecting the new row, the row below it (clamped to the last row) is scrolled into
        // view if it is not displayed.
        this.grid.ClearSelection();
        this.grid.Rows[rowIndex].Selected = true;
        rowIndex++;
        if (rowIndex >= this.grid.Rows.Count)
        {
            rowIndex--;
        }
        if (!this.grid.Rows[rowIndex].Displayed)
        {
            this.ScrollToRow(rowIndex);
        }
        this.grid.SyncScrollBars();
        this.workflow.Pause();
        this.workflow.Begin();
    }

    /// <summary>
    /// Walks upward from the target, adding row heights to the header height until the sum reaches
    /// the grid's height, and makes that row the first displayed, so the target sits near the
    /// bottom. Example: header 20, rows 25, grid 100, target 10 gives sums 45, 70, 95 and 120,
    /// stopping at row 7. Too few rows above clamps the result to 0.
    /// </summary>
    private void ScrollToRow(int rowIndex)
    {
        int height = this.grid.ColumnHeadersHeight;
        while (rowIndex >= 0)
        {
            height += this.grid.Rows[rowIndex].Height;
            if (height >= this.grid.Height)
            {
                break;
            }
            rowIndex--;
        }
        if (rowIndex < 0)
        {
            rowIndex = 0;
        }
        this.grid.FirstDisplayedScrollingRowIndex = rowIndex;
    }

    /// <summary>
    /// Only calls workflow.Resume; this class copies to the clipboard only in ReloadData.
    /// </summary>
    private void CopyCommand_Click(object sender, CommandEventArgs e)
    {
        this.workflow.Resume();
    }

    /// <summary>
    /// Public entry that copies the grid selection to the clipboard; no handler in this class calls
    /// it.
    /// </summary>
    public void ReloadData()
    {
        this.grid.CopySelectionToClipboard(true, null);
    }

    /// <summary>
    /// Only calls workflow.Finish; no handler here calls PasteFromClipboard or PasteLines directly.
    /// </summary>
    private void PasteCommand_Click(object sender, CommandEventArgs e)
    {
        this.workflow.Finish();
    }

    /// <summary>
    /// Merges table rows into the grid. Each row's keyColumn value, as text, is looked up among the
    /// grid rows' keyColumn cell texts: a match overwrites that grid row, no match appends a row.
    /// keyColumn indexes both the table and the grid. A null table, or one with no columns or no
    /// rows, changes nothing. Declining the unmatched-column prompt aborts the whole merge.
    /// </summary>
    public void BindDataTable(int keyColumn, DataTable table)
    {
        try
        {
            if (((table != null) && (table.Columns.Count != 0)) && (table.Rows.Count != 0))
            {
                Dictionary<string, int> columnsByHeader = this.GetColumnIndexesByHeader();
                if (this.ConfirmUnmatchedColumns(columnsByHeader, table))
                {
                    Dictionary<string, int> rowsByKey = this.GetRowIndexesByKey(keyColumn);
                    for (int i = 0; i < table.Rows.Count; i++)
                    {
                        int rowIndex;
                        string key = table.Rows[i].ItemArray[keyColumn].ToString();
                        if (rowsByKey.ContainsKey(key))
                        {
                            rowsByKey.TryGetValue(key, out rowIndex);
                            this.CopyRowValues(rowIndex, table, i, columnsByHeader);
                        }
                        else
                        {
                            // Appended rows are not recorded in rowsByKey, so two table rows with
                            // the same unmatched key each append a row.
                            rowIndex = this.grid.Rows.Add();
                            this.CopyRowValues(rowIndex, table, i, columnsByHeader);
                        }
                    }
                    // Pause and Begin run only after the whole merge; an exception shows a dialog
                    // and skips them.
                    this.workflow.Pause();
                    this.workflow.Begin();
                }
            }
        }
        catch (Exception exception)
        {
            AppHelpers.ShowErrorDialog(exception, null);
        }
    }

    /// <summary>
    /// Collects the captions of table columns that match no visible grid header, joined with
    /// "&lt;br/&gt;"; with none the result is true and no prompt appears. Example: captions A, X, Y
    /// with only A in the grid give "X&lt;br/&gt;Y".
    /// </summary>
    private bool ConfirmUnmatchedColumns(Dictionary<string, int> columnsByHeader, DataTable table)
    {
        string missingColumns = null;
        for (int i = 0; i < table.Columns.Count; i++)
        {
            string caption = table.Columns[i].Caption;
            if (!columnsByHeader.ContainsKey(caption))
            {
                if (missingColumns == null)
                {
                    missingColumns = caption;
                }
                else
                {
                    missingColumns = missingColumns + "<br/>" + caption;
                }
            }
        }
        return ((missingColumns == null) || this.AskToContinue(missingColumns));
    }

    /// <summary>
    /// Shows a two-button task dialog listing the missing columns; only a result of 1, the button
    /// with the check-mark image, continues.
    /// </summary>
    private bool AskToContinue(string missingColumns)
    {
        TaskDialog localizer = new TaskDialog(null);
        string mainInstruction = Localizer2.GetLocalizedString("604");
        string content = Localizer2.GetLocalizedString("9660");
        localizer.AddButtonWithDetail(1, Resources.greenCheckMark48, mainInstruction, content);
        mainInstruction = Localizer2.GetLocalizedString("32");
        content = Localizer2.GetLocalizedString("9661");
        localizer.AddButtonWithDetail(2, Resources.cancel48, mainInstruction, content);
        mainInstruction = Localizer2.GetLocalizedString("9662");
        localizer.ConfigureDialogWithDetails(Localizer2.GetLocalizedString("8037"), mainInstruction, missingColumns, default(TaskDialogButtons), 2);
        return (localizer.ShowDialog() == 1);
    }

    /// <summary>
    /// Only visible columns are mapped, and a repeated header text keeps its leftmost column.
    /// </summary>
    private Dictionary<string, int> GetColumnIndexesByHeader()
    {
        Dictionary<string, int> columnIndexes = new Dictionary<string, int>(StringComparer.InvariantCulture);
        for (int i = 0; i < this.grid.Columns.Count; i++)
        {
            if (this.grid.Columns[i].Visible)
            {
                string headerText = this.grid.Columns[i].HeaderText;
                if (!columnIndexes.ContainsKey(headerText))
                {
                    columnIndexes.Add(headerText, i);
                }
            }
        }
        return columnIndexes;
    }

    /// <summary>
    /// Rows whose key cell is null or empty are skipped, and a repeated key maps to its first row.
    /// </summary>
    private Dictionary<string, int> GetRowIndexesByKey(int keyColumn)
    {
        Dictionary<string, int> rowIndexes = new Dictionary<string, int>(StringComparer.InvariantCulture);
        for (int i = 0; i < this.grid.Rows.Count; i++)
        {
            object value = this.grid.Rows[i].Cells[keyColumn].Value;
            string key = (value != null) ? value.ToString() : null;
            if (!(string.IsNullOrEmpty(key) || rowIndexes.ContainsKey(key)))
            {
                rowIndexes.Add(key, i);
            }
        }
        return rowIndexes;
    }

    /// <summary>
    /// Copies each table column whose caption matches a grid header into the target row, skipping
    /// read-only grid columns; color button columns receive ParseColor of the text, and other
    /// columns receive the raw item.
    /// </summary>
    private void CopyRowValues(int targetRow, DataTable table, int sourceRow, Dictionary<string, int> columnsByHeader)
    {
        for (int i = 0; i < table.Columns.Count; i++)
        {
            string caption = table.Columns[i].Caption;
            if (columnsByHeader.ContainsKey(caption))
            {
                int columnIndex;
                columnsByHeader.TryGetValue(caption, out columnIndex);
                if (!this.grid.Columns[columnIndex].ReadOnly)
                {
                    if ((this.grid.Columns[columnIndex] is DataGridViewButtonColumn) && (this.grid.Columns[columnIndex].CellTemplate is ColorButtonCell))
                    {
                        this.grid.Rows[targetRow].Cells[columnIndex].Value = this.ParseColor(table.Rows[sourceRow].ItemArray[i]?.ToString());
                    }
                    else
                    {
                        this.grid.Rows[targetRow].Cells[columnIndex].Value = table.Rows[sourceRow].ItemArray[i];
                    }
                }
            }
        }
    }

    /// <summary>
    /// TryGetClipboardLines shows the message itself when there is nothing to paste.
    /// </summary>
    public void PasteFromClipboard()
    {
        string[] values;
        if (this.TryGetClipboardLines(out values))
        {
            this.PasteLines(values);
        }
    }

    /// <summary>
    /// Pasting starts at the first selected row, or after the last row if none is selected.
    /// SelectPasteRows first makes enough rows exist, and the delimiter is taken from the first
    /// line only. Line i always goes to row rowIndex + i, so skipped lines leave their row
    /// untouched. Exceptions are swallowed, but Pause and Begin still run.
    /// </summary>
    public void PasteLines(string[] lines)
    {
        if ((lines != null) && (lines.Length != 0))
        {
            try
            {
                string line;
                string[] fields;
                char[] separators;
                int i;
                int rowIndex = this.GetFirstSelectedRowIndex();
                this.SelectPasteRows(rowIndex, lines.Length);
                separators = this.DetectDelimiter(lines[0]);
                object[] values;
                TTimeseries timeseries = null;
                if (this.grid.Tag is TTimeseries)
                {
                    timeseries = (TTimeseries)this.grid.Tag;
                }
                for (i = 0; i < lines.Length; i++)
                {
                    line = lines[i];
                    if ((line != null) && !line.StartsWith(";"))
                    {
                        // RemoveEmptyEntries merges repeated delimiters, so "a,,b" gives two
                        // fields and later values shift left one column; lines with fewer than two
                        // fields are skipped.
                        fields = line.Split(separators, StringSplitOptions.RemoveEmptyEntries);
                        if (fields.Length >= 2)
                        {
                            values = this.ConvertValues(timeseries, fields);
                            timeseries?.SetRow(i + rowIndex, values);
                            this.SetRowValues(i + rowIndex, values);
                        }
                    }
                }
                // After the loop, i equals lines.Length, so decrementing it gives the last pasted
                // row to scroll to.
                i--;
                this.ScrollToRow(i + rowIndex);
            }
            catch
            {
            }
            this.workflow.Pause();
            this.workflow.Begin();
        }
    }

    /// <summary>
    /// With no selected row it returns Rows.Count, so the paste appends below the last row.
    /// </summary>
    private int GetFirstSelectedRowIndex()
    {
        int count = this.grid.Rows.Count;
        for (int i = 0; i < this.grid.Rows.Count; i++)
        {
            if (this.grid.Rows[i].Selected)
            {
                count = i;
                break;
            }
        }
        return count;
    }

    /// <summary>
    /// Counts selected rows in a contiguous run from startRow and inserts any shortfall right after
    /// that run. Example: start 2, rows 2 and 3 selected, 5 lines gives 3 blank rows at index 4,
    /// and then rows 2 to 6 are selected.
    /// </summary>
    private void SelectPasteRows(int startRow, int rowCount)
    {
        int selectedCount = 0;
        int index = startRow;
        while (index < this.grid.Rows.Count)
        {
            if (!this.grid.Rows[index].Selected)
            {
                break;
            }
            selectedCount++;
            index++;
        }
        selectedCount = rowCount - selectedCount;
        if (selectedCount > 0)
        {
            this.InsertBlankRows(index, selectedCount);
            this.grid.SyncScrollBars();
        }
        this.grid.ClearSelection();
        for (int i = 0; i < rowCount; i++)
        {
            this.grid.Rows[i + startRow].Selected = true;
        }
    }

    /// <summary>
    /// Adds rowCount unbound rows to the grid; a TTimeseries gets the same number of
    /// three-empty-string rows, inserted at startRow when that is below its Dates count and
    /// appended otherwise.
    /// </summary>
    private void InsertBlankRows(int startRow, int rowCount)
    {
        if (startRow < this.grid.Rows.Count)
        {
            this.grid.Rows.Insert(startRow, rowCount);
        }
        else
        {
            this.grid.Rows.Add(rowCount);
        }
        TTimeseries tag = this.grid.Tag as TTimeseries;
        if (tag != null)
        {
            string[] values = new string[] { string.Empty, string.Empty, string.Empty };
            if (startRow < tag.Dates.Count)
            {
                for (int i = 0; i < rowCount; i++)
                {
                    tag.InsertRow(startRow, values);
                }
                return;
            }
            for (int j = 0; j < rowCount; j++)
            {
                tag.AppendRow(values);
            }
        }
    }

    /// <summary>
    /// Priority is tab, then comma, then space; a line with none of these falls back to tab.
    /// Example: "1.5,2 3" splits on commas. A single-element array is returned for Split.
    /// </summary>
    internal char[] DetectDelimiter(string line)
    {
        char[] separator = new char[] { ' ' };
        if (line.IndexOf('\t') >= 0)
        {
            separator[0] = '\t';
        }
        else if (line.IndexOf(',') >= 0)
        {
            separator[0] = ',';
        }
        else if (line.IndexOf(' ') >= 0)
        {
            separator[0] = ' ';
        }
        else
        {
            separator[0] = '\t';
        }
        return separator;
    }

    /// <summary>
    /// Splits only on CRLF and drops empty lines, so text with bare LF line ends becomes one line.
    /// On failure lines may be null, a message is shown and false is returned.
    /// </summary>
    internal bool TryGetClipboardLines(out string[] lines)
    {
        string clipboardText = null;
        string[] separator = new string[] { "\r\n" };
        if (AppHelpers.ClipboardHasText())
        {
            clipboardText = Clipboard.GetText();
        }
        lines = clipboardText?.Split(separator, StringSplitOptions.RemoveEmptyEntries);
        if ((lines != null) && (lines.Length >= 1))
        {
            return true;
        }
        FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("3799"), MessageBoxIcon.Hand);
        return false;
    }

    /// <summary>
    /// Writes at most the smaller of the value and column counts, skipping read-only columns; extra
    /// values are ignored.
    /// </summary>
    private void SetRowValues(int rowIndex, object[] values)
    {
        int count = Math.Min(values.Length, this.grid.Columns.Count);
        for (int i = 0; i < count; i++)
        {
            if (!this.grid.Columns[i].ReadOnly)
            {
                this.grid.Rows[rowIndex].Cells[i].Value = values[i];
            }
        }
    }

    /// <summary>
    /// A TTimeseries target gets three strings from ToTimeseriesFields; otherwise fields are
    /// converted by column position and type, fields past the last column are dropped, and missing
    /// fields stay null.
    /// </summary>
    private object[] ConvertValues(TTimeseries timeseries, string[] fields)
    {
        object[] values;
        if (timeseries != null)
        {
            return this.ToTimeseriesFields(fields);
        }
        values = new object[this.grid.Columns.Count];
        int count = Math.Min(values.Length, fields.Length);
        for (int i = 0; i < count; i++)
        {
            if (this.grid.Columns[i].ReadOnly)
            {
                values[i] = null;
            }
            else if (this.grid.Columns[i] is DataGridViewCheckBoxColumn)
            {
                values[i] = AppHelpers.ToBoolOrFalse(fields[i]);
            }
            else if ((this.grid.Columns[i] is DataGridViewButtonColumn) && (this.grid.Columns[i].CellTemplate is ColorButtonCell))
            {
                values[i] = this.ParseColor(fields[i]);
            }
            else if (this.IsIntegerColumn(this.grid.Columns[i]))
            {
                values[i] = AppHelpers.ToIntOrZero(fields[i]);
            }
            else if (this.IsNumericColumn(this.grid.Columns[i]))
            {
                values[i] = AppHelpers.ParseDoubleOrZero(fields[i]);
            }
            else
            {
                values[i] = fields[i];
            }
        }
        return values;
    }

    /// <summary>
    /// Int64 and UInt64 are excluded, so those columns fall to the numeric branch and get a double.
    /// A null ValueType gives TypeCode.Empty and false.
    /// </summary>
    private bool IsIntegerColumn(DataGridViewColumn column)
    {
        TypeCode code = Type.GetTypeCode(column.ValueType);
        switch (code)
        {
            case TypeCode.SByte:
            case TypeCode.Byte:
            case TypeCode.Int16:
            case TypeCode.UInt16:
            case TypeCode.Int32:
            case TypeCode.UInt32:
                return true;
        }
        return false;
    }

    /// <summary>
    /// Also decides, when clearing, whether a cell gets DBNull or null.
    /// </summary>
    private bool IsNumericColumn(DataGridViewColumn column)
    {
        TypeCode code = Type.GetTypeCode(column.ValueType);
        switch (code)
        {
            case TypeCode.SByte:
            case TypeCode.Byte:
            case TypeCode.Int16:
            case TypeCode.UInt16:
            case TypeCode.Int32:
            case TypeCode.UInt32:
            case TypeCode.Int64:
            case TypeCode.UInt64:
            case TypeCode.Single:
            case TypeCode.Double:
            case TypeCode.Decimal:
                return true;
        }
        return false;
    }

    /// <summary>
    /// Reads text in the form Color.ToString produces. Example: "Color [A=255, R=10, G=20, B=30]"
    /// gives inner text with four comma parts; " R=10" trimmed minus its first two characters gives
    /// 10, so the result is RGB 10, 20, 30 with alpha dropped. Other bracketed text goes to
    /// Color.FromName, and a leading '#' goes to ColorTranslator.FromHtml. Anything else, or any
    /// exception, returns the input text unchanged.
    /// </summary>
    private object ParseColor(string text)
    {
        try
        {
            int openIndex = text.IndexOf('[');
            int closeIndex = text.IndexOf(']');
            // openIndex must be above 0, so text that begins with '[' is not treated as bracketed.
            if ((openIndex > 0) && (closeIndex > openIndex))
            {
                string inner = text.Substring(openIndex + 1, (closeIndex - openIndex) - 1);
                string[] parts = inner.Split(new char[] { ',' });
                if (parts.Length == 4)
                {
                    int red = AppHelpers.ToIntOrZero(parts[1].Trim().Substring(2));
                    int green = AppHelpers.ToIntOrZero(parts[2].Trim().Substring(2));
                    int blue = AppHelpers.ToIntOrZero(parts[3].Trim().Substring(2));
                    return Color.FromArgb(red, green, blue);
                }
                return Color.FromName(inner);
            }
            if ((text.Length > 0) && (text[0] == '#'))
            {
                return ColorTranslator.FromHtml(text);
            }
        }
        catch
        {
        }
        return text;
    }

    /// <summary>
    /// Two fields get an empty first slot followed by both fields, three are kept as they are, and
    /// any other count yields three nulls.
    /// </summary>
    private string[] ToTimeseriesFields(string[] fields)
    {
        string[] values = new string[3];
        if (fields.Length == 2)
        {
            values[0] = "";
            values[1] = fields[0];
            values[2] = fields[1];
        }
        else if (fields.Length == 3)
        {
            values[0] = fields[0];
            values[1] = fields[1];
            values[2] = fields[2];
        }
        return values;
    }

    /// <summary>
    /// Keeps only the lowest selected row selected, since the indexes are ascending, and then calls
    /// workflow.Finish.
    /// </summary>
    private void PasteAtSelectionCommand_Click(object sender, CommandEventArgs e)
    {
        try
        {
            if (this.ClipboardHasLines())
            {
                List<int> selectedRows = this.GetSelectedRows();
                for (int i = 1; i < selectedRows.Count; i++)
                {
                    this.grid.Rows[selectedRows[i]].Selected = false;
                }
                this.workflow.Finish();
            }
        }
        catch (Exception exception)
        {
            AppHelpers.ShowErrorDialog(exception, null);
        }
    }

    /// <summary>
    /// Makes the same clipboard check as TryGetClipboardLines and shows the same message, without
    /// returning the lines.
    /// </summary>
    private bool ClipboardHasLines()
    {
        string messageBoxText = Localizer2.GetLocalizedString("3799");
        if (!AppHelpers.ClipboardHasText())
        {
            FormMessage.ShowTextWithIcon(messageBoxText, MessageBoxIcon.Hand);
            return false;
        }
        string clipboardText = Clipboard.GetText();
        string[] separator = new string[] { "\r\n" };
        if (clipboardText.Split(separator, StringSplitOptions.RemoveEmptyEntries).Length < 1)
        {
            FormMessage.ShowTextWithIcon(messageBoxText, MessageBoxIcon.Hand);
            return false;
        }
        return true;
    }

    /// <summary>
    /// Returns ascending indexes of selected rows whatever the selection mode.
    /// </summary>
    private List<int> GetSelectedRows()
    {
        List<int> rows = new List<int>();
        for (int i = 0; i < this.grid.Rows.Count; i++)
        {
            if (this.grid.Rows[i].Selected)
            {
                rows.Add(i);
            }
        }
        return rows;
    }

    /// <summary>
    /// Selection modes other than full-row and cell do nothing.
    /// </summary>
    private void ClearCommand_Click(object sender, CommandEventArgs e)
    {
        try
        {
            if (this.grid.SelectionMode == DataGridViewSelectionMode.FullRowSelect)
            {
                this.ClearSelectedRows();
            }
            else if (this.grid.SelectionMode == DataGridViewSelectionMode.CellSelect)
            {
                this.ClearSelectedCells();
            }
        }
        catch (Exception exception)
        {
            AppHelpers.ShowErrorDialog(exception, null);
        }
    }

    /// <summary>
    /// Numeric columns get DBNull and all others get null; Refresh repaints before the workflow is
    /// called.
    /// </summary>
    private void ClearSelectedCells()
    {
        DataGridViewSelectedCellCollection selectedCells = this.grid.SelectedCells;
        if ((selectedCells != null) && (selectedCells.Count != 0))
        {
            DBNull dBNull = DBNull.Value;
            for (int i = 0; i < selectedCells.Count; i++)
            {
                int rowIndex = selectedCells[i].RowIndex;
                int columnIndex = selectedCells[i].ColumnIndex;
                if (this.IsNumericColumn(this.grid.Columns[columnIndex]))
                {
                    this.grid.Rows[rowIndex].Cells[columnIndex].Value = dBNull;
                }
                else
                {
                    this.grid.Rows[rowIndex].Cells[columnIndex].Value = null;
                }
            }
            this.grid.Refresh();
            this.workflow.Pause();
            this.workflow.Begin();
        }
    }

    /// <summary>
    /// With a TTimeseries in Tag, only its ClearRow is called for each selected row and grid cells
    /// are not written here; otherwise every cell of each selected row becomes DBNull or null by
    /// column type.
    /// </summary>
    private void ClearSelectedRows()
    {
        int rowIndex;
        int selected;
        DataGridViewSelectedRowCollection selectedRows = this.grid.SelectedRows;
        if (selectedRows.Count != 0)
        {
            TTimeseries tag = null;
            if (this.grid.Tag is TTimeseries)
            {
                tag = (TTimeseries)this.grid.Tag;
            }
            if (tag != null)
            {
                for (selected = 0; selected < selectedRows.Count; selected++)
                {
                    tag.ClearRow(selectedRows[selected].Index);
                }
            }
            else
            {
                DBNull dBNull = DBNull.Value;
                for (selected = 0; selected < selectedRows.Count; selected++)
                {
                    rowIndex = selectedRows[selected].Index;
                    for (int i = 0; i < this.grid.Columns.Count; i++)
                    {
                        if (this.IsNumericColumn(this.grid.Columns[i]))
                        {
                            this.grid.Rows[rowIndex].Cells[i].Value = dBNull;
                        }
                        else
                        {
                            this.grid.Rows[rowIndex].Cells[i].Value = null;
                        }
                    }
                }
            }
            this.grid.Refresh();
            this.workflow.Pause();
            this.workflow.Begin();
        }
    }

    private void ClearAllCommand_Click(object sender, CommandEventArgs e)
    {
        // Any answer other than No clears the TTimeseries data and then removes all grid rows.
        if (FormMessage.ShowTextWithKindAndIcon(Localizer2.GetLocalizedString("3908"), MessageButtons.YesNo, MessageBoxIcon.Question) != DlgResult.No)
        {
            TTimeseries tag = this.grid.Tag as TTimeseries;
            if (tag != null)
            {
                tag.ClearData();
            }
            this.grid.Rows.Clear();
            this.grid.SyncScrollBars();
            this.workflow.Pause();
            this.workflow.Begin();
        }
    }
}
