public partial class RadarDataManager
{
	/// <summary>
	/// After the date window of the radar store moved, the peak rainfall of the window is read
	/// again for the layer's scale.
	/// </summary>
	internal void RefreshRadarLayer() => this.UpdateMaxRainfall();
}
