using TatukGIS.NDK;
using TatukGIS.NDK.WinForms;

/// <summary>
/// The layer that holds the profile lines, found by name in the map viewer.
/// </summary>
internal class ProfileLineLayerInfo
{
	private readonly TGIS_ViewerWnd viewer;

	internal string LayerName;

	internal ProfileLineLayerInfo(TGIS_ViewerWnd viewer)
	{
		this.viewer = viewer;
	}

	internal bool IsLayerSet => !string.IsNullOrEmpty(LayerName);

	internal bool TryGetProfileLineLayer(out TGIS_LayerVector layer)
	{
		layer = IsLayerSet ? viewer.Get(LayerName) as TGIS_LayerVector : null;
		return layer != null;
	}
}
