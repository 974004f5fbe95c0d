using TatukGIS.NDK;

/// <summary>
/// Other names under which callers reach the layer gallery's members.
/// </summary>
public partial class LayerGalleryPanel
{
	public TGIS_Layer method_2() => GetCurrentLayer();

	public void method_3(TGIS_Layer layer) => SelectLayer(layer);

	public void SelectNode(TGIS_Layer layer) => SelectLayer(layer);

	public void method_9() => RefreshGallery();

	public void RefreshLegend() => RefreshGallery();

	public void Rebuild() => RefreshGallery();

	public void Reload() => RefreshGallery();

	public void method_17(TGIS_Layer layer) => RefreshLayerItem(layer);

	internal void method_18(bool invalidate) => RemoveCurrentLayer(invalidate);

	internal void method_19(bool invalidate) => DeleteCurrentLayer(invalidate);

	public void method_22(TGIS_Layer layer) => RefreshLayerLabel(layer);
}
