/*
 * Draws a small "?" button at the top right of the gallery item under the mouse and opens that
 * item's help topic when the button is clicked. Each paint recomputes the button rectangle from
 * the current mouse position and stores it in closeButtonBounds. OnItemClick and the hover
 * tracking then read those stored bounds. OnLoad looks up the panel's vertical scroll bar element
 * once, so painting can keep the button clear of it. Items get a button only if they are
 * IndexedGalleryItem instances with an Index above zero.
 */
using Nevron.GraphicsCore;
using Nevron.UI;
using Nevron.UI.WinForm.Controls;
using System;
using System.Drawing;
using System.Windows.Forms;

internal class CloseableGalleryPanel : NGalleryPanel
{
    /// <summary>
    /// Bounds from the most recent paint. Empty when no button is shown, which makes Contains false
    /// and Width zero.
    /// </summary>
    private Rectangle CloseButtonBounds
    {
        get
        {
            return this.closeButtonBounds;
        }
    }

    protected override void PaintContent(PaintEventArgs e)
    {
        base.PaintContent(e);
        this.DrawCloseButton(e.Graphics);
    }

    protected override void OnLoad(EventArgs e)
    {
        base.OnLoad(e);
        try
        {
            // Reaches the host element and its vertical scroll bar through private fields by name.
            // Any failure is swallowed and leaves verticalScrollBar null, which makes
            // DrawCloseButton skip the scroll bar adjustment.
            NScrollableElement nscrollableElement = (AppHelpers.GetPrivateFieldValue(this, "m_Element", typeof(NScrollableUIElementHost)) as NScrollableElement);
            if (nscrollableElement != null)
            {
                NVScrollBarElement nvscrollBarElement = (AppHelpers.GetPrivateFieldValue(nscrollableElement, "l1l11IlI1", typeof(NScrollableElement)) as NVScrollBarElement);
                if (nvscrollBarElement != null)
                {
                    this.verticalScrollBar = nvscrollBarElement;
                }
            }
        }
        catch
        {
        }
    }

    private void DrawCloseButton(Graphics graphics)
    {
        try
        {
            Point mousePosition = Control.MousePosition;
            mousePosition = base.PointToClient(mousePosition);
            // Reset on every paint, so a button is only recorded when the hovered item qualifies
            // below.
            this.closeButtonBounds = Rectangle.Empty;
            NGalleryItem nGalleryItem = base.ItemFromPoint(new NPoint(mousePosition));
            if (nGalleryItem != null)
            {
                if (nGalleryItem is IndexedGalleryItem)
                {
                    IndexedGalleryItem item = (IndexedGalleryItem)nGalleryItem;
                    // Index zero and negative indexes (the property's default is -1) get no
                    // button.
                    if (item.Index > 0)
                    {
                        string text = "?";
                        // The button is a square one font height plus 6 pixels on each side.
                        // Example: font height 13 gives a 19 px square. With item bounds Right 200
                        // and Y 40, the button is (183, 42, 19, 19).
                        int num = base.Font.Height + 6;
                        NRectangle nrectangle = (NRectangle)AppHelpers.GetPrivateFieldValue(item, "m_Bounds", typeof(NGalleryItem));
                        // When the item runs under a visible vertical scroll bar, its right edge
                        // is pulled in by the bar's width so the button stays in view.
                        if (this.verticalScrollBar != null && this.verticalScrollBar.Visible && nrectangle.Right > base.Width - this.verticalScrollBar.Width)
                        {
                            nrectangle.Width -= this.verticalScrollBar.Width;
                        }
                        int num2 = nrectangle.Y + 2;
                        this.closeButtonBounds = new Rectangle(nrectangle.Right + 2 - num, num2, num, num);
                        SolidBrush solidBrush = new SolidBrush(NUIManager.Palette.ControlText);
                        Color color = solidBrush.Color;
                        if (this.closeButtonBounds.Contains(mousePosition))
                        {
                            solidBrush.Color = NUIManager.Palette.Highlight;
                            graphics.FillRectangle(solidBrush, this.closeButtonBounds);
                            // DrawRectangle covers width+1 by height+1 pixels, so the border is
                            // drawn one pixel smaller to fit inside the filled square.
                            num--;
                            Pen pen = new Pen(NUIManager.Palette.ControlBorder);
                            graphics.DrawRectangle(pen, this.closeButtonBounds.X, this.closeButtonBounds.Y, num, num);
                            pen.Dispose();
                        }
                        // The glyph is always drawn in ControlText, restored after the highlight
                        // fill.
                        solidBrush.Color = color;
                        graphics.DrawString(text, base.Font, solidBrush, this.closeButtonBounds, PanelHeader.CreateCenteredFormat());
                        solidBrush.Dispose();
                    }
                }
            }
        }
        catch (Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
        }
    }

    protected override void OnItemClick(NGalleryItem item)
    {
        IndexedGalleryItem indexedItem = item as IndexedGalleryItem;
        // A click inside the button area of a qualifying item opens the help topic for the item's
        // index and skips the normal item click. Every other click goes to the base handler.
        if (indexedItem != null && indexedItem.Index > 0)
        {
            Point mousePosition = Control.MousePosition;
            mousePosition = base.PointToClient(mousePosition);
            if (this.CloseButtonBounds.Contains(mousePosition))
            {
                HelpAwareForm.OpenHelpTopic(indexedItem.Index);
                return;
            }
        }
        base.OnItemClick(item);
    }

    protected override void OnMouseMove(MouseEventArgs e)
    {
        base.OnMouseMove(e);
        try
        {
            // Hover is only tracked while no mouse button is held.
            if (e.Button == MouseButtons.None)
            {
                this.UpdateCloseHover(e.Location);
            }
        }
        catch (Exception ex)
        {
            Console.Write(ex.ToString());
        }
    }

    private void UpdateCloseHover(Point point)
    {
        bool flag = false;
        // A zero width means the last paint drew no button, so the point can never count as hot.
        bool flag2 = this.CloseButtonBounds.Width > 0;
        if (flag2)
        {
            bool flag3 = this.CloseButtonBounds.Contains(point);
            if (flag3)
            {
                flag = true;
            }
        }
        // Repaints only when the hot state flips. The paint then recomputes the bounds from the
        // live mouse position.
        bool flag4 = this.closeButtonHot != flag;
        if (flag4)
        {
            this.closeButtonHot = flag;
            base.Invalidate(this.CloseButtonBounds);
        }
    }

    /// <summary>
    /// Found by OnLoad; stays null if the lookup failed.
    /// </summary>
    private NVScrollBarElement verticalScrollBar;

    private Rectangle closeButtonBounds;

    /// <summary>
    /// Last hover state, compared against the new state so the button area is only invalidated on a
    /// change.
    /// </summary>
    private bool closeButtonHot = false;
}
