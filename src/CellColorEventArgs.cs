using System;

/// <summary>
/// Raised by the cell colour palette when a colour is picked for the selected table cells;
/// int_0 is the index of the picked colour.
/// </summary>
public class CellColorEventArgs : EventArgs
{
	public int int_0;

	public CellColorEventArgs(int colorIndex)
	{
		this.int_0 = colorIndex;
	}
}
