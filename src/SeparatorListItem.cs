/*
 * List item that can draw a border-colour line along its top edge, or along its bottom when
 * created with atBottom. ComboBoxRendererWithArrow calls DrawSeparator after drawing the item.
 */
using System.Drawing;
using System.Windows.Forms;
using Nevron.UI.WinForm.Controls;

internal class SeparatorListItem : NListBoxItem {
    private bool drawAtBottom;

    internal SeparatorListItem(bool atBottom = false) {
        drawAtBottom = atBottom;
    }

    internal void DrawSeparator(Graphics graphics) {
        Pen pen = new Pen(NUIManager.Palette.ControlBorder);
        if (drawAtBottom) {
            // Subtracting the pen width keeps the bottom line inside the item, since Bottom lies
            // one pixel past its last row.
            graphics.DrawLine(pen, base.Bounds.X, base.Bounds.Bottom - pen.Width,
                base.Bounds.Right, base.Bounds.Bottom - pen.Width);
        } else {
            graphics.DrawLine(pen, base.Bounds.X, base.Bounds.Y, base.Bounds.Right,
                base.Bounds.Y);
        }

        pen.Dispose();
    }
}
