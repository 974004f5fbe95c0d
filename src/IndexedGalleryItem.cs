/*
 * Gallery item that carries an integer index used to choose help topics.
 */
using System;

internal class IndexedGalleryItem : Nevron.UI.WinForm.Controls.NGalleryItem
{
    internal IndexedGalleryItem(int index)
    {
        this.Index = index;
    }

    public int Index { get; set; } = -1;
}
