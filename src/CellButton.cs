/*
 * Draws a small image button at the right edge of a DataGridView cell and tells whether the mouse
 * is over it. TryGetButton finds the button object a cell carries, either as its Value or as its
 * style's NullValue. Paint sizes the button square from the cell bounds, highlights it under the
 * mouse and then draws the image. IsMouseOver tests the bounds stored by the last Paint, so it
 * only means something after the cell has been painted.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Nevron.UI.WinForm.Controls;
using PCSWMM;
using PCSWMM.Properties;

class CellButton
{

    // Fields
    private Rectangle buttonBounds;
    private DataGridView grid;

    internal CellButton(DataGridView grid)
    {
        this.grid = grid;
    }

    public static bool HasButton(DataGridViewCell cell)
    {
        CellButton button;
        return TryGetButton(cell, out button);
    }

    public static bool TryGetButton(DataGridViewCell cell, out CellButton button)
    {
        button = null;
        if (cell == null)
        {
            return false;
        }
        // Value is checked first, so it wins when Value and Style.NullValue both hold a button.
        CellButton valueButton = cell.Value as CellButton;
        if (valueButton != null)
        {
            button = valueButton;
            return true;
        }
        if (cell.Style != null)
        {
            CellButton styleButton = cell.Style.NullValue as CellButton;
            if (styleButton != null)
            {
                button = styleButton;
                return true;
            }
        }
        return false;
    }

    internal void Paint(Graphics graphics, Rectangle cellBounds)
    {
        this.LayoutButton(cellBounds);
        this.PaintHighlight(graphics);
        this.PaintImage(graphics);
    } // End Sub

    private void LayoutButton(Rectangle cellBounds)
    {
        int size = Math.Max((cellBounds.Height - LayoutHelpers.ControlGap), (LayoutHelpers.FormMargin + LayoutHelpers.ControlGap));
        size = Math.Min((cellBounds.Height - 2), size);
        // Example: for a cell 22 high at Right 100 and Y 40, if the size steps give 18, the offset
        // is 2. The button then sits at X 80, Y 42 and is 16 by 16, centred vertically and inset
        // from the right by the same gap.
        int offset = ((cellBounds.Height - size) / 2);
        this.buttonBounds = new Rectangle(((cellBounds.Right - offset) - size), (offset + cellBounds.Y), (size - 2), (size - 2));
    }

    private void PaintHighlight(Graphics graphics)
    {
        if (this.grid.RectangleToScreen(this.buttonBounds).Contains(Control.MousePosition))
        {
            SolidBrush brush = ComboCellTemplate.GetCachedBrush(NUIManager.Palette.Highlight, this.grid);
            graphics.FillRectangle(brush, this.buttonBounds);
            Pen pen = new Pen(NUIManager.Palette.Border);
            graphics.DrawRectangle(pen, this.buttonBounds);
            pen.Dispose();
        }
    }

    private void PaintImage(Graphics graphics)
    {
        Image image = Resources.expr8;
        // The same offset serves for both X and Y because the button is square, which centres the
        // image both ways.
        int offset = ((this.buttonBounds.Width - image.Width) / 2);
        graphics.DrawImage(image, (this.buttonBounds.X + offset), (this.buttonBounds.Y + offset));
    }

    internal bool IsMouseOver()
    {
        return this.grid.RectangleToScreen(this.buttonBounds).Contains(Control.MousePosition);
    }

} // End Class
