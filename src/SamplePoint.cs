/*
 * Pairs a grid cell's column and row with its map location and a float value. The samplers set
 * value from the grid or by interpolation before writing it back.
 */
using System.Diagnostics;
using System.Drawing;
using TatukGIS.NDK;

[DebuggerDisplay("X = {Index.X}, Y = {Index.Y}")]
internal class SamplePoint
{
	internal Point index;

	internal TGIS_Point location;

	internal float value;

	internal float secondaryValue;

	public SamplePoint(int column, int row, TGIS_Point location)
	{
		this.index = new Point(column, row);
		this.location = location;
	}

    public SamplePoint(int column, int row)
    {
        this.index = new Point(column, row);
    }

	/// <summary>
	/// Gives column,row, for example 3,7.
	/// </summary>
	internal string FormatIndex()
	{
		return string.Format("{0},{1}", this.index.X, this.index.Y);
	}
}
