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
}
