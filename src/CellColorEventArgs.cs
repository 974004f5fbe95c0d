using System;

/// <summary>
/// Raised by the cell colour palette when a colour is picked for the selected table cells;
/// ColorIndex is the index of the picked colour.
/// </summary>
public class CellColorEventArgs : EventArgs
{
	public int ColorIndex;

	public CellColorEventArgs(int colorIndex)
	{
		this.ColorIndex = colorIndex;
	}
}
