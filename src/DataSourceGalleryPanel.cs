/*
 * Builds a borderless, non-scrolling gallery of three selectable entries, each tagged with an
 * AlignMode value, for display inside a popup. Create is the only way to construct it and stores
 * the owning popup. The constructor sizes the panel and adds the entries, SelectKind highlights
 * the entry whose tag matches a given kind, and clicking any entry closes that popup.
 */
using System.Drawing;
using Nevron.GraphicsCore;
using Nevron.UI;
using Nevron.UI.WinForm.Controls;

internal class DataSourceGalleryPanel : Nevron.UI.WinForm.Controls.NGalleryPanel
{
    /// <summary>
    /// Sets popup through an object initializer, so it is assigned only after the constructor has
    /// already added the entries.
    /// </summary>
    internal static DataSourceGalleryPanel Create(NPopup ownerPopup)
    {
        return new DataSourceGalleryPanel() { popup = ownerPopup };
    }

    private NPopup popup;
    private DataSourceGalleryPanel()
    {
        this.Size = AppHelpers.ScaleDimensions(288, 118);
        base.ShadowInfo.Draw = false;
        base.StrokeInfo.Draw = false;
        base.ShowFocusRect = false;
        base.HScrollVisibility = ScrollVisibility.Never;
        base.VScrollVisibility = ScrollVisibility.Never;
        this.AddItems();
    }

    private void AddItems()
    {
        AddItem(Localizer2.GetLocalizedString("202"), Localizer2.GetLocalizedString("9537"), PCSWMM.Properties.Resources.noRender32, AlignMode.Value0);
        AddItem(Localizer2.GetLocalizedString("7902"), Localizer2.GetLocalizedString("9538"), PCSWMM.Properties.Resources._32_uncertainty, AlignMode.Value1);
        AddItem(Localizer2.GetLocalizedString("4272"), Localizer2.GetLocalizedString("9539"), PCSWMM.Properties.Resources.dataSource32, AlignMode.Value2);


        // Stacks the three entries in one column: with a 288×118 panel, each entry is 282 wide and
        // (118 − 4) / 3 = 38 high.
        base.ItemSize = new NSize(this.Width - 6, (this.Height - 4) / 3);

        base.ItemClick += new NGalleryItemEventHandler(this.DataSourceGalleryPanel_ItemClick);
    }

    internal void SelectKind(AlignMode kind)
    {
        NGalleryItem item = null;
        for (int i = 0; i < base.Items.Count; i++)
        {
            item = base.Items[i];
            // The cast relies on every entry having been added by AddItem with an AlignMode tag.
            // When no entry matches, the current selection is left unchanged.
            if (kind == (AlignMode)item.Label.Tag)
            {
                base.DeselectAllButOne(item);
                item.Selected = true;
                return;
            }
        }

    }

    private void DataSourceGalleryPanel_ItemClick(object sender, NGalleryItemEventArgs e)
    {
        if (e.Item.Label.Tag is AlignMode)
        {
            if (this.popup != null)
            {
                this.popup.Close();
            }
        }
    }

    private void AddItem(string title, string description, Bitmap image, AlignMode kind)
    {
        NGalleryItem item = new NGalleryItem();
        item.Label.Text = toolsBrowser.FormatToolLabel(title, description);

        item.Label.Image = image;
        item.Label.ImageSize = new NSize(32, 32);
        item.Label.Tag = kind;
        base.Items.Add(item);
    }
}
