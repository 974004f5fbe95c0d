/// <summary>
/// Graph properties popup. So far only the choice types of the graph settings, which the graph
/// and its saved favourites use; names are stored as text (Enum.Parse), so the order is free.
/// </summary>
public class FormGraphProperties
{
	public enum OnOffType
	{
		Off,
		On
	}

	public enum HideShowType
	{
		Hide,
		Show
	}

	/// <summary>Grid lines: thin, else dotted.</summary>
	public enum GridStyle
	{
		Thin,
		Dot
	}

	/// <summary>Fill of the data points: plain, or one of three gradients.</summary>
	public enum PointFill
	{
		Solid,
		BottomGradient,
		CenterGradient,
		UpperLeftGradient
	}

	public enum TLegendStyle
	{
		TopSingleLine,
		BottomSingleLine,
		RightMultiLine,
		InsideOverlapMultiLine
	}

	/// <summary>Zooming allowed: both axes, the x axis only (callers name it both ways), or none.</summary>
	public enum ZoomStyleType
	{
		FullZoom,
		XAxisOnly,
		XZoomOnly = XAxisOnly,
		None
	}
}
