using System.Windows.Forms;

/// <summary>
/// Column header of the attribute grids whose captions may be longer than the column: the caption
/// of the column is wrapped over several lines instead of being cut.
/// </summary>
internal class ColumnHeaderCell : DataGridViewColumnHeaderCell
{
	public ColumnHeaderCell(DataGridViewColumn column)
	{
		Value = column.HeaderText;
		Style.WrapMode = DataGridViewTriState.True;
	}
}
