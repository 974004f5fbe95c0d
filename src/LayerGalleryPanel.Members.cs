using TatukGIS.NDK;

/// <summary>
/// Other names under which callers reach the layer gallery's members.
/// </summary>
public partial class LayerGalleryPanel
{
	public void SelectNode(TGIS_Layer layer) => SelectLayer(layer);

	public void RefreshLegend() => RefreshGallery();

	public void Rebuild() => RefreshGallery();

	public void Reload() => RefreshGallery();
}
