using System.Windows.Forms;

/// <summary>
/// Holds the IGrid that StoreCell uses to read and write values for this column.
/// </summary>
public class StoreColumn : DataGridViewColumn
{
    private IGrid store;
    public StoreColumn(IGrid store)
    {
        this.store = store;
    }

    public IGrid GetStore()
    {
        return this.store;
    }
}

public class StoreCell : DataGridViewTextBoxCell
{
    /// <summary>
    /// In a SeriesGridView, the value comes from the column's store by row and column index, not
    /// from the cell's own storage. If there is no store, the cell gives null.
    /// </summary>
    protected override object GetValue(int rowIndex)
    {
        if (this.DataGridView is SeriesGridView)
        {
            IGrid store = this.GetStore();
            if (store == null)
                return (object)null;
            return store.GetValue(rowIndex, this.ColumnIndex);
        }
        return base.GetValue(rowIndex);
    }

    /// <summary>
    /// Returns null when the owning column isn't a StoreColumn.
    /// </summary>
    private IGrid GetStore()
    {
        IGrid store = (IGrid)null;
        if (this.DataGridView.Columns[this.ColumnIndex] is StoreColumn column)
            store = column.GetStore();
        return store;
    }

    /// <summary>
    /// Writes go to the store, and TrySetValue's result is returned. Without a store, the write
    /// fails with false.
    /// </summary>
    protected override bool SetValue(int rowIndex, object value)
    {
        if (this.DataGridView is SeriesGridView)
        {
            IGrid store = this.GetStore();
            if (store == null)
                return false;
            return store.TrySetValue(rowIndex, this.ColumnIndex, value);
        }
        return base.SetValue(rowIndex, value);
    }
}
