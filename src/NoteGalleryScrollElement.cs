/*
 * Lays out and paints the items of a NoteGalleryPanel. PerformLayoutCore does nothing to the items
 * while the panel's layout is suspended. Otherwise it arranges them, falls back to the base item
 * layout when a scrollbar is needed, and sets the scrollable size by reflection. Paint draws only
 * the index range covered by the panel's VisibleItems.
 */
using Nevron.GraphicsCore;
using Nevron.UI;
using Nevron.UI.WinForm.Controls;
using System.Drawing.Drawing2D;

internal class NoteGalleryScrollElement : NWinFormScrollableElement
{
    [System.NonSerialized]
    internal NoteGalleryPanel GalleryPanel;

    internal NoteGalleryScrollElement()
    {
    }

    public override void CreateFieldNonSerializedObjects()
    {
        // Rebuilds the panel's non-serialized objects before its own, but only when a panel is
        // attached.
        if (this.GalleryPanel != null)
        {
            this.GalleryPanel.CreateNonSerializedObjects();
        }
        base.CreateFieldNonSerializedObjects();
    }

    /// <summary>
    /// The range runs from the first visible item's index through the last one's index plus one.
    /// This works because UpdateVisibleItems adds items in index order. With no visible items,
    /// every item is painted. Each item's non-public Paint is invoked by reflection inside the
    /// children clip and skin. The graphics state and skin are restored afterwards.
    /// </summary>
    public override void Paint(NPaintContext context)
    {
        base.Paint(context);
        int count = this.GalleryPanel.Items.Count;
        NRectangle childrenClipRect = base.ChildrenClipRect;
        GraphicsState gstate = context.Graphics.Save();
        context.Graphics.SetClip(childrenClipRect.ToRectangle(), CombineMode.Intersect);
        context.Params.Push(this.GalleryPanel.Skin);
        int num = 0;
        int num2 = count;
        int count2 = this.GalleryPanel.VisibleItems.Count;
        if (count2 > 0)
        {
            num = ((NGalleryItem)this.GalleryPanel.VisibleItems[0]).Index;
            num2 = ((NGalleryItem)this.GalleryPanel.VisibleItems[count2 - 1]).Index + 1;
            if (num < 0)
            {
                num = 0;
            }
        }
        for (int i = num; i < num2; i++)
        {
            NGalleryItem nGalleryItem = this.GalleryPanel.Items[i];
            AppHelpers.InvokeNonPublicMethod(typeof(NGalleryItem), nGalleryItem, "Paint", new object[]
            {
                context
            }, false, null);
        }
        context.Params.Pop();
        context.Graphics.Restore(gstate);
    }

    /// <summary>
    /// Returns before updating the scrollbars while layout is suspended. When a scrollbar is
    /// needed, contentHeight is seeded from the layout Y and the base LayoutItems runs.
    /// UpdateVisibleItems then recomputes contentHeight from the item bounds. The layout size is
    /// the panel width by contentHeight plus one.
    /// </summary>
    protected override void PerformLayoutCore()
    {
        if (this.GalleryPanel != null)
        {
            if (this.GalleryPanel.IsLayoutSuspended)
            {
                return;
            }
            this.GalleryPanel.ArrangeItems();
            if (this.GalleryPanel.NeedsScrollBar)
            {
                this.GalleryPanel.ContentHeight = base.LayoutRectangle.Y;
                AppHelpers.InvokeNonPublicMethod(typeof(NGalleryPanel), this.GalleryPanel, "LayoutItems", null, false, null);
            }
            this.GalleryPanel.UpdateVisibleItems();
            NSize layoutSize = new NSize(this.GalleryPanel.Width, this.GalleryPanel.ContentHeight + 1);
            AppHelpers.SetPrivateFieldValue(this, "l1l11Illl", typeof(NScrollableElement), layoutSize);
        }
        this.UpdateScrollbars();
        this.LayoutScrollbars();
    }
}
