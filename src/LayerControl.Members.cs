using TatukGIS.NDK;

/// <summary>
/// Other names under which callers reach the layer panel and its gallery.
/// </summary>
public partial class LayerControl
{
    internal LayerGalleryPanel gclass283_0 => layerGallery;

    internal LayerGalleryPanel LayerTree => layerGallery;

    internal LayerGalleryPanel LayerList => layerGallery;

    internal LayerGalleryPanel layerList => layerGallery;

    internal LayerGalleryPanel LegendView => layerGallery;

    internal void method_7(string layerName) => SelectTileLayer(layerName);

    internal void method_15() => ApplyTheme();

    internal void method_24(bool canRemove, bool isLocked, bool canMoveUp, bool canMoveDown, bool canSave) => UpdateCommandStates(canRemove, isLocked, canMoveUp, canMoveDown, canSave);

    internal TGIS_LayerWebTiles method_26() => FindWebTilesLayer();
}
