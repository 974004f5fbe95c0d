using System.Drawing;

/// <summary>
/// Colour set of a sequence marker style of the icon selector: fill, border and number colours,
/// applied to the marker by SequenceMarker.ApplyStyle.
/// </summary>
public class IconPalette
{
	public string Name;

	public Color BackColor;

	public Color BorderColor;

	public Color TextColor;

	/// <summary>Whether the other palette has the same colours.</summary>
	internal bool HasSameColors(IconPalette other)
	{
		return other != null && BackColor.ToArgb() == other.BackColor.ToArgb() && BorderColor.ToArgb() == other.BorderColor.ToArgb() && TextColor.ToArgb() == other.TextColor.ToArgb();
	}
}
