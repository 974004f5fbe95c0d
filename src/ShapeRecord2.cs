/*
 * Plain COM-visible data record holding a point, label, code and four doubles.
 */
using System.Runtime.InteropServices;
using TatukGIS.NDK;

[ComVisible(true)]
public class ShapeRecord2
{
	public TGIS_Point Point;

	public string Label;

	public int Code;

	/// <summary>
	/// Nothing here keeps MinX at or below MaxX, or MinY below MaxY.
	/// </summary>
	public double MinX;

	public double MinY;

	public double MaxX;

	public double MaxY;
}
