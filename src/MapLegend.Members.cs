using PCSWMM.Print;

/// <summary>
/// Copying this page legend's entries and layout settings onto another legend.
/// </summary>
internal partial class MapLegend
{
	/// <summary>
	/// Gives target this legend's layer entries and its layout settings, so the target shows the
	/// same legend.
	/// </summary>
	internal void CopyTo(BaseLegend target)
	{
		if (target == null)
		{
			return;
		}
		target.legendItems.Clear();
		target.legendItems.AddRange(legendItems);
		target.NumLayers = NumLayers;
		target.UnderlineHeadings = UnderlineHeadings;
		target.IndentSubitems = IndentSubitems;
		target.SlantedLine = SlantedLine;
		target.LargeGradient = LargeGradient;
		target.NumColumn = NumColumn;
	}
}
