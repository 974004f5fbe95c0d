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
}
