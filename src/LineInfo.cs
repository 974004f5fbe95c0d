using System.Drawing;

/// <summary>
/// One laid-out line of a TextBoxObject: int_0 is the index of its first glyph, int_1 the number
/// of glyphs, rectangleF_0 its bounds.
/// </summary>
public class LineInfo
{
	public int int_0;

	public int int_1;

	public RectangleF rectangleF_0;
}
