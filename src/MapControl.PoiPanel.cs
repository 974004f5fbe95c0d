/// <summary>The point-of-interest panel that floats on the map viewer; the main form shows and places it.</summary>
public partial class MapControl
{
	internal PanelPOI PoiPanel => poiPanel;
}
