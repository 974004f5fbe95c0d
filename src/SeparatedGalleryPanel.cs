/*
 * A gallery panel that, after the base paint, draws one horizontal separator under the item at
 * SeparatorIndex when items flow horizontally. The line spans the panel width, inset when the
 * panel draws its stroke and shortened by a scaled allowance when the items need more height than
 * the panel has. The item's bounds are read by reflection; any exception while drawing is written
 * to the console, and the base paint stays.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Nevron.GraphicsCore;
using Nevron.UI;
using Nevron.UI.WinForm.Controls;

internal class SeparatedGalleryPanel : NGalleryPanel
{
    protected override void OnPaint(PaintEventArgs e)
    {
        base.OnPaint(e);

        try
        {

            Graphics gr = e.Graphics;


            using (var pen =
            new Pen(NUIManager.Palette.ControlBorder))

            if (ItemLayout == GalleryPanelLayout.FlowHorizontal && SeparatorIndex >= 0 && SeparatorIndex < this.Items.Count - 1)
            {
                int right;
                int num;

                // With a stroke, the line runs from x = 2 to Width - 3 so it stays inside the
                // border.
                if (base.StrokeInfo.Draw)
                {
                    right = 2;
                    num = this.Width - 3;
                }
                else
                {
                    right = 0;
                    num = this.Width;
                }

                // Checks as if each item took its own row: 10 items 20 px high need 202 px, so a
                // 150 px high panel loses 18 scaled pixels on the right.
                if (this.Height < this.Items.Count * base.ItemSize.Height + 2)
                {
                    num -= AppHelpers.ScaleHorizontal(18);
                }

                var item = Items[SeparatorIndex];
                var value = AppHelpers.GetPrivateFieldValue(item, "m_Bounds", item.GetType());
                if (value != null && value is NRectangle)
                {
                    var rectangle = ((NRectangle)value).ToRectangle();
                    var bB = rectangle.Bottom;

                    // The line is drawn only when the item's bottom lies inside the panel's
                    // height, so items scrolled out of view get none.
                    if (bB > 0 && bB < this.Height)
                        gr.DrawLine(pen, (float)right, bB, (float)num, bB);
                }
            }
        }
        catch (Exception ex)
        {
            Console.Write(ex.ToString());
        }
    }

    /// <summary>
    /// The item to draw the separator under; -1 turns it off, and the last item never gets one,
    /// since the index must be below Count - 1.
    /// </summary>
    public int SeparatorIndex = -1;
}
