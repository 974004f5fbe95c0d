/*
 * Value type pairing a double X and Y coordinate with a System.Drawing Color.
 */
using System.Drawing;

public struct ColorPoint
{
	internal double X;

	internal double Y;

	internal Color Tint;
}
