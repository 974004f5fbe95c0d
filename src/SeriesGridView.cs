/*
 * Shows one series object in an editable grid, choosing its columns and row count by the series'
 * runtime type: TimeSeriesType, TTimeseries or TimeSeriesTreatment. Any other type, or null,
 * leaves the grid with no columns and no rows. SetSeries and SelectRow rebuild the grid when the
 * series reference changes or its GetSize no longer matches the row count. The updating flag is
 * raised while rows are cleared or the selection is reset, so OnRowsRemoved does not pass those
 * removals on to a TTimeseries. Edit handling ends an open edit on Ctrl+A or a click on another
 * cell, and turns data errors into cell error text.
 */
using PCSWMM;
using System;
using System.Drawing;
using System.Windows.Forms;

public class SeriesGridView : ScrollableDataGridView
{
    /// <summary>
    /// The series every rebuild step reads; the columns are also constructed with it.
    /// </summary>
    private IGrid series;

    /// <summary>
    /// True during RebuildGrid and around ClearSelection in SelectRow, so OnRowsRemoved ignores the
    /// Rows.Clear in ClearGrid instead of deleting data from the series. GetUpdating and
    /// SetUpdating let code in the same assembly read and set it.
    /// </summary>
    private bool updating;

    public IGrid GetSeries()
    {
        return series;
    }

    /// <summary>
    /// Rebuilds for a new reference, or for the same series whose size has drifted: rows still at
    /// 10 while GetSize returns 12 causes a rebuild. Passing null after a series rebuilds into an
    /// empty grid.
    /// </summary>
    public void SetSeries(IGrid newSeries)
    {
        if (series != newSeries)
        {
            series = newSeries;
            RebuildGrid();
        }
        else if (series != null && Rows.Count != series.GetSize())
        {
            RebuildGrid();
        }
    }

    public SeriesGridView()
    {
        ScrollBars = ScrollBars.Vertical;
        SelectionMode = DataGridViewSelectionMode.FullRowSelect;
        BackgroundColor = Color.White;
        BorderStyle = BorderStyle.FixedSingle;
        GridColor = Color.White;
        AllowUserToAddRows = false;
        AllowUserToDeleteRows = false;
        AllowUserToOrderColumns = false;
        AllowUserToResizeRows = false;
        AllowUserToResizeColumns = true;
        ColumnHeadersVisible = true;
        RowHeadersVisible = false;
        DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleLeft;
        CellMouseDown += new DataGridViewCellMouseEventHandler(SeriesGridView_CellMouseDown);
        DataError += new DataGridViewDataErrorEventHandler(SeriesGridView_DataError);
    }

    protected override bool ProcessKeyPreview(ref Message message)
    {
        if (IsCurrentCellInEditMode)
        {
            // WParam is combined with the current ModifierKeys so Ctrl+A is recognised while a
            // cell editor has focus; the edit is ended before the key passes to the base handler.
            KeyEventArgs keyEventArgs = new KeyEventArgs((Keys)((int)message.WParam | (int)ModifierKeys));
            if (keyEventArgs.Modifiers == Keys.Control && keyEventArgs.KeyCode == Keys.A)
            {
                EndEdit();
            }
        }
        return base.ProcessKeyPreview(ref message);
    }

    private void SeriesGridView_DataError(object sender, DataGridViewDataErrorEventArgs e)
    {
        // Suppresses the exception, shows its message as the cell's error text when the row still
        // exists, then reverts the edit with CancelEdit.
        e.Cancel = true;
        if (e.RowIndex < Rows.Count && e.Exception != null)
        {
            Rows[e.RowIndex].Cells[e.ColumnIndex].ErrorText = e.Exception.Message;
        }
        e.ThrowException = false;
        this.CancelEdit();
    }

    private void SeriesGridView_CellMouseDown(object sender, DataGridViewCellMouseEventArgs e)
    {
        // A click on a different cell ends the pending edit and repaints; a click on the cell
        // being edited leaves the editor open.
        if (IsCurrentCellInEditMode && (CurrentCell.RowIndex != e.RowIndex || CurrentCell.ColumnIndex != e.ColumnIndex))
        {
            EndEdit();
            Refresh();
        }
    }

    internal bool GetUpdating()
    {
        return updating;
    }

    internal void SetUpdating(bool value)
    {
        updating = value;
    }

    private void RebuildGrid()
    {
        // Order matters: rows are cleared, columns rebuilt for the series type, then rows added
        // and the scroll bars synced to the new count.
        updating = true;
        ClearGrid();
        CreateColumns();
        AddRows();
        SyncScrollBars();
        VerticalScrollBar.Refresh();
        updating = false;
    }

    private void AddRows()
    {
        // Only the row count is set here; no cell values are written. The count comes from
        // Time.Length, Dates.Count or ValueCount, and an empty or missing collection adds no rows.
        TimeSeriesType timeSeriesType = series as TimeSeriesType;
        if (timeSeriesType != null)
        {
            if (timeSeriesType != null && timeSeriesType.Time != null && timeSeriesType.Time.Length != 0)
            {
                Rows.Add(timeSeriesType.Time.Length);
            }
            return;
        }
        TTimeseries tTimeseries = series as TTimeseries;
        if (tTimeseries != null)
        {
            if (tTimeseries != null && tTimeseries.Dates != null && tTimeseries.Dates.Count > 0)
            {
                Rows.Add(tTimeseries.Dates.Count);
            }
            return;
        }
        TimeSeriesTreatment treatment = series as TimeSeriesTreatment;
        if (treatment != null && treatment.ValueCount > 0)
        {
            Rows.Add(treatment.ValueCount);
        }
    }

    private void CreateColumns()
    {
        Columns.Clear();
        if (series is TimeSeriesType)
        {
            // Two columns: a DateTime column and a float column headed by the series' Fn name.
            StoreCell dateCell = new StoreCell();
            StoreColumn column = new StoreColumn(series);
            column.Name = Localizer2.GetLocalizedString("910");
            column.CellTemplate = dateCell;
            // The value type is set on both the cell template and the column.
            column.ValueType = (dateCell.ValueType = typeof(DateTime));
            column.DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleLeft;
            string shortDatePattern = System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern;
            // The culture's short date pattern gets a 12-hour time appended, so "M/d/yyyy" becomes
            // "M/d/yyyy h:mm:ss tt".
            column.DefaultCellStyle.Format = shortDatePattern + " h:mm:ss tt";
            column.HeaderCell.Style.Alignment = DataGridViewContentAlignment.MiddleCenter;
            this.Columns.Add(column);
            column = new StoreColumn(series);
            TimeSeriesType timeSeriesType = (TimeSeriesType)series;
            column.Name = timeSeriesType.Fn.Name;
            column.CellTemplate = new StoreCell();
            column.ValueType = typeof(float);
            column.DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleRight;
            column.HeaderCell.Style.Alignment = DataGridViewContentAlignment.MiddleCenter;
            this.Columns.Add(column);
            return;
        }
        if (series is TTimeseries)
        {
            // Three columns: two string columns and one float column.
            StoreColumn column = new StoreColumn(series);
            column.Name = Localizer2.GetLocalizedString("3916");
            // For Chinese, every space in the header becomes a carriage return so the header wraps
            // onto several lines; a space only at index 0 does not trigger this.
            if (Localizer2.GetLanguage() == Localizer2.Languages.Chinese && column.Name.IndexOf(' ') > 0)
            {
                column.Name = column.Name.Replace(' ', '\r');
            }
            column.CellTemplate = new StoreCell();
            column.ValueType = typeof(string);
            column.DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleLeft;
            column.HeaderCell.Style.Alignment = DataGridViewContentAlignment.MiddleCenter;
            this.Columns.Add(column);
            column = new StoreColumn(series);
            column.Name = Localizer2.GetLocalizedString("3915");
            if (Localizer2.GetLanguage() == Localizer2.Languages.Chinese && column.Name.IndexOf(' ') > 0)
            {
                column.Name = column.Name.Replace(' ', '\r');
            }
            column.CellTemplate = new StoreCell();
            column.ValueType = typeof(string);
            column.DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleLeft;
            column.HeaderCell.Style.Alignment = DataGridViewContentAlignment.MiddleCenter;
            this.Columns.Add(column);
            column = new StoreColumn(series);
            column.Name = Localizer2.GetLocalizedString("109");
            column.CellTemplate = new StoreCell();
            column.ValueType = typeof(float);
            column.DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleRight;
            column.HeaderCell.Style.Alignment = DataGridViewContentAlignment.MiddleCenter;
            this.Columns.Add(column);
            // The width left after the scroll bar is split evenly with integer division, for
            // example (400 - 17) / 3 = 127. Only this branch turns off column sorting.
            int num = (base.Width - this.ScrollBarWidth) / 3;
            for (int i = 0; i < this.Columns.Count; i++)
            {
                this.Columns[i].Width = num;
                this.Columns[i].SortMode = DataGridViewColumnSortMode.NotSortable;
            }
            return;
        }
        if (series is TimeSeriesTreatment)
        {
            // A DateTime column, a float column headed by the treated series' Fn name, a centred
            // string column, then one column per check label.
            StoreColumn column = new StoreColumn(series);
            column.Name = Localizer2.GetLocalizedString("910");
            column.CellTemplate = new TreatmentCell();
            column.ValueType = typeof(DateTime);
            column.DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleLeft;
            column.HeaderCell.Style.Alignment = DataGridViewContentAlignment.MiddleCenter;
            this.Columns.Add(column);
            column = new StoreColumn(series);
            TimeSeriesTreatment treatment = (TimeSeriesTreatment)series;
            column.Name = treatment.TimeSeries.Fn.Name;
            column.CellTemplate = new TreatmentCell();
            column.ValueType = typeof(float);
            column.DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleRight;
            column.HeaderCell.Style.Alignment = DataGridViewContentAlignment.MiddleCenter;
            this.Columns.Add(column);
            column = new StoreColumn(series);
            column.Name = Localizer2.GetLocalizedString("4575");
            column.CellTemplate = new TreatmentCell();
            column.ValueType = typeof(string);
            column.DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleCenter;
            column.HeaderCell.Style.Alignment = DataGridViewContentAlignment.MiddleCenter;
            this.Columns.Add(column);
            // Every check label except the last gets a column, because the loop breaks at the last
            // index: four labels give three columns, and one or zero labels give none.
            for (int i = 0; i < FormDataTreatment.GetCheckLabels().Length; i++)
            {
                if (i == FormDataTreatment.GetCheckLabels().Length - 1)
                {
                    break;
                }
                column = new StoreColumn(series);
                column.Name = FormDataTreatment.GetCheckLabels()[i];
                column.CellTemplate = new TreatmentCell();
                column.ValueType = typeof(string);
                column.DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleCenter;
                column.HeaderCell.Style.Alignment = DataGridViewContentAlignment.MiddleCenter;
                this.Columns.Add(column);
            }
        }
    }

    private void ClearGrid()
    {
        // The data source is released before Rows.Clear, because a DataGridView throws when rows
        // are cleared while it is data-bound.
        if (base.DataSource != null)
        {
            base.DataSource = null;
        }
        Rows.Clear();
    }

    protected override void OnRowsRemoved(DataGridViewRowsRemovedEventArgs e)
    {
        base.OnRowsRemoved(e);
        // Removals made while updating come from the grid itself and must not change the series.
        if (updating)
        {
            return;
        }
        if (series is TTimeseries)
        {
            // Only single-row removals from a TTimeseries are passed on, using the same index;
            // removals of several rows at once are not.
            if (e.RowCount == 1)
            {
                ((TTimeseries)series).RemoveRow(e.RowIndex);
            }
        }
    }

    internal void SelectRow(int rowIndex)
    {
        // Does nothing when this row is already the only one selected, so repeated calls do not
        // scroll again.
        if (SelectedRows.Count == 1 && SelectedRows[0].Index == rowIndex)
        {
            return;
        }
        // A series whose size no longer matches the row count is rebuilt first, so the index is
        // checked against the current rows.
        if (series != null && Rows.Count != series.GetSize())
        {
            RebuildGrid();
        }
        // Updating is raised for ClearSelection only when a valid row will then be selected.
        updating = (rowIndex >= 0 && rowIndex < Rows.Count);
        ClearSelection();
        updating = false;
        if (rowIndex >= 0 && rowIndex < Rows.Count)
        {
            Rows[rowIndex].Selected = true;
            // Scrolls so the selected row sits near the middle. With a height of 200 and rows 22
            // high, 9 rows fit; row 20 becomes first displayed row 16, and results below 0 are
            // clamped to 0. Rows[0] exists because rowIndex is valid.
            int num = base.Height / Rows[0].Height;
            rowIndex -= num / 2;
            if (rowIndex < 0)
            {
                rowIndex = 0;
            }
            FirstDisplayedScrollingRowIndex = rowIndex;
        }
    }
}
