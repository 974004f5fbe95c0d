/*
 * A popup selector that shows one favorite page as a title with a color swatch and passes the
 * choice on to either an import target or the GIS table. Selection goes through SetSelectedPage,
 * which stores the page and redraws. The popup content is a gallery manager that is created on
 * first open and reused after that.
 */
using System.Windows.Forms;
using Nevron.UI.WinForm.Controls;

internal class DataSourcePicker : PopupControl
{
  private FavoriteGalleryManager galleryManager;
  private ImportToLayers importToLayers;
  private FavoritePage selectedPage;

  internal FavoritePage SelectedPage()
  {
    return this.selectedPage;
  }

  public DataSourcePicker(ImportToLayers importToLayers)
  {
    this.importToLayers = importToLayers;
    this.SetShowBorder(false);
    this.SetShowArrow(false);
    this.SetShowSwatch(true);
    this.RefreshDisplay();
    this.SetCornerRadius(0);
  }

  internal void Reset()
  {
    this.galleryManager?.RefreshContent();
    this.galleryManager?.Close();
    this.RefreshDisplay();
    this.ClosePopup();
  }

  internal void SetSelectedPage(FavoritePage page)
  {
    // A null page falls back to the GIS table's view model, so selectedPage is replaced rather
    // than cleared.
    if (page == null)
      page = AppContext.MainForm.GIStable.GetViewModel();
    this.selectedPage = page;
    this.RefreshDisplay();
    this.Refresh();
  }

  protected override Control CreatePopupContent(NPopup popup)
  {
    // Created once on first open; later opens reuse the same instance and only rebind it to the
    // new popup.
    if (this.galleryManager == null)
    {
      this.galleryManager = new FavoriteGalleryManager(this);
      this.galleryManager.Close();
    }
    this.galleryManager.popup = popup;
    this.galleryManager.ResizeToFitContent();
    return (Control) this.galleryManager;
  }

  internal void RefreshPopup()
  {
    this.galleryManager?.Close();
  }

  internal override void RefreshDisplay()
  {
    if (this.selectedPage == null)
      return;
    this.SetChoice(this.selectedPage.Title, (object) this.selectedPage);
    this.SetSwatchColor(this.selectedPage.Color);
  }

  internal void SelectAndNotify(FavoritePage page)
  {
    this.SetSelectedPage(page);
    if (this.importToLayers != null)
      this.importToLayers.SetProjection(page);
    else
      AppContext.MainForm.GIStable.StoreColumnLayout(page);
  }
}
