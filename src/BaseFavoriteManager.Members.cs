/// <summary>
/// Other name under which the favourite managers reach their gallery.
/// </summary>
internal partial class BaseFavoriteManager
{
	protected GalleryDragPanel gclass201_0 => galleryPanel;
}
