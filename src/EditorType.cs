/// <summary>
/// Groups of print property labels, as PrintPropertyDescriptionAttribute and
/// PrintDisplayNameAttribute read them (the group picks the TPrintObject label list, the index
/// the entry in it).
/// </summary>
internal static class EditorType
{
	/// <summary>The legend labels (TPrintObject.LegendProps); entry 4 is the font label.</summary>
	public const int FontSize = 7;

	/// <summary>The icon labels (TPrintObject.IconProps); entry 2 holds the font hint.</summary>
	public const int Font = 11;

	/// <summary>The padding labels (TPrintObject.PaddingProps): all sides, left, top, right, bottom.</summary>
	public const int FloatingPointSlider = 23;
}
