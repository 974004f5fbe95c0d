using System.Drawing;

/// <summary>
/// One laid-out line of a TextBoxObject: FirstGlyph is the index of its first glyph, GlyphCount the number
/// of glyphs, Bounds its bounds.
/// </summary>
public class LineInfo
{
	public int FirstGlyph;

	public int GlyphCount;

	public RectangleF Bounds;
}
