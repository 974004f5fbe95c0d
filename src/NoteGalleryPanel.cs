/*
 * Hosts note items in a gallery panel that uses free layout, vertical-only scrolling and extended
 * multi-selection. LoadNotes rebuilds the items while layout is suspended; ResumeLayout then
 * drives the custom scroll element, whose PerformLayoutCore calls ArrangeItems and
 * UpdateVisibleItems. Several base-class internals are reached by reflection through private field
 * names: the visible and selected item lists, the scroll element's view bounds and the vertical
 * scrollbar. The layoutSuspended flag is shared state. It stops layout in the scroll element,
 * swallows item-collection and selection-change notifications, and lets a left mouse-up handle
 * selection as one batch.
 */
using Nevron.GraphicsCore;
using Nevron.UI;
using Nevron.UI.WinForm.Controls;
using PCSWMM;
using System;
using System.Collections;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

internal class NoteGalleryPanel : NGalleryPanel
{
    /// <summary>
    /// Set by each constructor to the font height plus 10, for example 23 for a 13-pixel font, so
    /// the last panel built sets it for all.
    /// </summary>
    internal static int DefaultItemHeight;

    /// <summary>
    /// These two lists are the base panel's own lists, fetched by reflection, so clearing or
    /// filling them changes the base panel's state directly.
    /// </summary>
    internal ArrayList VisibleItems;

    internal ArrayList SelectedItems;

    /// <summary>
    /// Summed from item heights by UpdateVisibleItems; the scroll element also writes it before
    /// base layout when a scrollbar is needed.
    /// </summary>
    private int contentHeight;

    private NScrollableElement scrollableElement;

    private bool layoutSuspended;

    private bool needsScrollBar;

    private NVScrollBarElement verticalScrollBar;

    internal bool IsLayoutSuspended
    {
        get
        {
            return this.layoutSuspended;
        }
    }

    internal int ContentHeight
    {
        get
        {
            return this.contentHeight;
        }
        set
        {
            this.contentHeight = value;
        }
    }

    internal bool NeedsScrollBar
    {
        get
        {
            return this.needsScrollBar;
        }
        set
        {
            this.needsScrollBar = value;
        }
    }

    /// <summary>
    /// Resolved lazily by reflection from scrollableElement, so CreateScrollableInstance must
    /// already have run.
    /// </summary>
    internal NVScrollBarElement VerticalScrollBar
    {
        get
        {
            if (this.verticalScrollBar == null)
            {
                this.verticalScrollBar = (NVScrollBarElement)AppHelpers.GetPrivateFieldValue(this.scrollableElement, "l1l11IlI1", typeof(NScrollableElement));
            }
            return this.verticalScrollBar;
        }
    }

    public NoteGalleryPanel()
    {
        this.VisibleItems = (ArrayList)AppHelpers.GetPrivateFieldValue(this, "lI1llIlIl", typeof(NGalleryPanel));
        this.SelectedItems = (ArrayList)AppHelpers.GetPrivateFieldValue(this, "lI1llIlI1", typeof(NGalleryPanel));
        base.ItemLayout = GalleryPanelLayout.Free;
        base.HScrollVisibility = ScrollVisibility.Hidden;
        base.ShadowInfo.Draw = false;
        base.FillInfo.FillStyle = FillStyle.Solid;
        base.ShowFocusRect = false;
        base.SelectionMode = GalleryPanelSelectionMode.MultiExtended;
        NoteGalleryPanel.DefaultItemHeight = base.Font.Height + 10;
    }

    /// <summary>
    /// Parses the notes on first use, then adds the default note if it has notes or is a
    /// description note, followed by each list note that has notes. highlight chooses the gray,
    /// read-only item type. Items are added while the flag is set, so OnItemsCollectionChanged
    /// ignores each Add, and ResumeLayout performs a single layout.
    /// </summary>
    internal void LoadNotes(TNotes notes, bool highlight = false)
    {
        if (!notes.IsParsed)
        {
            notes.ParseLines(notes.Lines);
        }
        base.Items.Clear();
        this.SuspendLayout();
        if (notes.DefNote != null && (notes.DefNote.HasNotes || notes.DefNote is TDescriptionNote))
        {
            NoteItemBase item;
            if (highlight)
            {
                item = new HighlightNoteItem(notes.DefNote);
            }
            else
            {
                item = new NoteItemBase(notes.DefNote);
            }
            base.Items.Add(item);
        }
        int i;
        for (i = 0; i < notes.NoteList.Count; i++)
        {
            NoteItemBase item2;
            if (notes.NoteList[i].HasNotes)
            {
                if (highlight)
                {
                    item2 = new HighlightNoteItem(notes.NoteList[i]);
                }
                else
                {
                    item2 = new NoteItemBase(notes.NoteList[i]);
                }
                base.Items.Add(item2);
            }
        }
        this.ResumeLayout();
        base.Visible = true;
    }

    /// <summary>
    /// Hides Control.SuspendLayout with new and only sets the flag. A call through a Control-typed
    /// reference reaches the WinForms method instead.
    /// </summary>
    internal new void SuspendLayout()
    {
        this.layoutSuspended = true;
    }

    /// <summary>
    /// Clears the flag, lays out the scroll element and repaints. scrollableElement must already
    /// exist.
    /// </summary>
    internal new void ResumeLayout()
    {
        this.layoutSuspended = false;
        this.scrollableElement.PerformLayout();
        base.Refresh();
    }

    /// <summary>
    /// For the left button, the flag is raised so that selection events fired inside base.OnMouseUp
    /// are swallowed. Afterwards SelectedItems is rebuilt from each item's Selected state, the flag
    /// is cleared, and a single change is reported for the item under the pointer. For other
    /// buttons the flag is normally false, so this block is skipped. Any exception is swallowed.
    /// </summary>
    protected override void OnMouseUp(MouseEventArgs e)
    {
        try
        {
            if (e.Button == MouseButtons.Left)
            {
                this.layoutSuspended = true;
            }
            base.OnMouseUp(e);
            if (this.layoutSuspended)
            {
                this.SelectedItems.Clear();
                for (int i = 0; i < base.Items.Count; i++)
                {
                    if (base.Items[i].Selected)
                    {
                        this.SelectedItems.Add(base.Items[i]);
                    }
                }
                this.layoutSuspended = false;
                base.Refresh();
                NGalleryItem nGalleryItem = base.ItemFromPoint(new NPoint(e.X, e.Y));
                if (nGalleryItem != null)
                {
                    if (nGalleryItem.Selected)
                    {
                        // Calls the base handler directly, bypassing this class's flag check.
                        base.OnItemSelectionChanged(nGalleryItem, GalleryItemSelectionChange.Selected);
                    }
                    else
                    {
                        base.OnItemSelectionChanged(nGalleryItem, GalleryItemSelectionChange.Deselected);
                    }
                }
            }
        }
        catch
        {
        }
    }

    protected override void OnItemSelectionChanged(NGalleryItem item, GalleryItemSelectionChange change)
    {
        if (this.layoutSuspended)
        {
            return;
        }
        base.OnItemSelectionChanged(item, change);
    }

    protected override void OnItemsCollectionChanged(object sender, EventArgs e)
    {
        if (this.IsLayoutSuspended)
        {
            return;
        }
        base.OnItemsCollectionChanged(sender, e);
    }

    /// <summary>
    /// First estimates 20 pixels per item. If that exceeds the client height, the panel is marked
    /// as needing a scrollbar and the item bounds are left to base layout. Otherwise items are
    /// stacked top-down at full width, each with its measured height. Example: client height 300
    /// and ten items of 40 each. The estimate is 200, so items are measured; the eighth item brings
    /// the total to 320, which exceeds 300, so layout stops before that item's bounds are set.
    /// </summary>
    internal void ArrangeItems()
    {
        this.needsScrollBar = false;
        if (base.Items != null && base.Items.Count != 0)
        {
            int num = base.Items.Count * 20;
            if (num > base.ClientSize.Height)
            {
                this.needsScrollBar = true;
            }
            else
            {
                int num2 = this.scrollableElement.LayoutRectangle.X;
                int num3 = 0;
                int elementBounds = this.ElementBounds.Width;
                for (int i = 0; i < base.Items.Count; i++)
                {
                    NoteItemBase item = (NoteItemBase)base.Items[i];
                    NRectangle layoutRectangle = new NRectangle(num2, num3, elementBounds, item.MeasureHeight(elementBounds, base.ItemSize.Height));
                    num3 += layoutRectangle.Height;
                    if (num3 > base.ClientSize.Height)
                    {
                        // Flags every item measured so far as changed, including the one that
                        // overflowed, before switching to scrollbar layout.
                        for (int j = 0; j <= i; j++)
                        {
                            NoteItemBase item2 = (NoteItemBase)base.Items[j];
                            item2.GetNote().ContentsChanged = true;
                        }
                        this.needsScrollBar = true;
                        break;
                    }
                    item.UpdateBounds(layoutRectangle);
                }
            }
        }
    }

    /// <summary>
    /// Rebuilds VisibleItems with the note items whose bounds intersect the host's current view
    /// bounds. Each pass resets a private item field to false. contentHeight becomes the sum of
    /// item heights, with non-note items counted at ItemSize.Height; for example, notes of 30, 40
    /// and 50 give 120.
    /// </summary>
    internal void UpdateVisibleItems()
    {
        if (base.Items == null || this.VisibleItems == null)
        {
            return;
        }
        int count = base.Items.Count;
        Type typeFromHandle = typeof(NGalleryItem);
        NRectangle viewBounds = ((NScrollableElement)AppHelpers.GetPrivateFieldValue(this, "m_Element", typeof(NScrollableUIElementHost))).ViewBounds;
        this.VisibleItems.Clear();
        int num = 0;
        for (int i = 0; i < count; i++)
        {
            if (base.Items[i] is NoteItemBase item)
            {
                AppHelpers.SetPrivateFieldValue(item, "l1l1lIII1", typeFromHandle, false);
                num += item.Bounds.Height;
                if (item.Bounds.IntersectsWith(viewBounds))
                {
                    this.VisibleItems.Add(item);
                }
            }
            else
            {
                num += base.ItemSize.Height;
            }
        }
        this.contentHeight = num;
    }

    /// <summary>
    /// The element is kept for ResumeLayout, ArrangeItems and VerticalScrollBar, and it is linked
    /// back to the panel.
    /// </summary>
    protected override NScrollableElement CreateScrollableInstance()
    {
        NoteGalleryScrollElement element = new NoteGalleryScrollElement();
        element.GalleryPanel = this;
        this.scrollableElement = element;
        return element;
    }
}
