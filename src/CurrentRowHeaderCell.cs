/*
 * Paints a row header cell that, when AppHelpers.ScalingEnabled is on, draws the current-row,
 * editing or new-row glyph at a scaled size in place of the stock drawing. Paint asks GetRowIcon
 * for a bitmap chosen from the grid's current-cell, dirty and new-row state. If it gets one,
 * PaintWithIcon draws the border, the background and then the icon through DrawIcon. In every
 * other case the base header painting runs. All instances share one static brush, which is
 * recoloured just before each background fill.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

public class CurrentRowHeaderCell : DataGridViewRowHeaderCell
{
    public CurrentRowHeaderCell()
    {
    }

    protected override void Paint(Graphics graphics, Rectangle clipBounds, Rectangle cellBounds, int rowIndex,
        DataGridViewElementStates cellState, object value, object formattedValue, string errorText,
        DataGridViewCellStyle cellStyle, DataGridViewAdvancedBorderStyle advancedBorderStyle,
        DataGridViewPaintParts paintParts)
    {
        // The custom path runs only when scaling is on and the row has a glyph to show. It paints
        // just the border, the background and the icon, so value, formattedValue and errorText go
        // unused there.
        if (AppHelpers.ScalingEnabled)
        {
            var bitmap = GetRowIcon(rowIndex);
            if (bitmap != null)
            {
                PaintWithIcon(graphics, bitmap, clipBounds, cellBounds, cellState, cellStyle, advancedBorderStyle, paintParts);
                return;
            }
        }
        base.Paint(graphics, clipBounds, cellBounds, rowIndex, cellState, value, formattedValue, errorText, cellStyle,
            advancedBorderStyle, paintParts);
    }

    private void PaintWithIcon(Graphics graphics, Bitmap icon, Rectangle clipBounds, Rectangle cellBounds,
        DataGridViewElementStates cellState, DataGridViewCellStyle cellStyle,
        DataGridViewAdvancedBorderStyle advancedBorderStyle,
        DataGridViewPaintParts paintParts)
    {
        bool isSelected;
        if (PaintsBorder(paintParts))
        {
            PaintBorder(graphics, clipBounds, cellBounds, cellStyle,
                advancedBorderStyle);
        }
        // Border-trimmed content area: Rectangle.Right and Bottom are offset plus width, so with 1
        // px borders on all sides a 40x20 cell becomes 38x18 at (1,1).
        var bounds = cellBounds;
        var borderWidths = BorderWidths(advancedBorderStyle);
        bounds.Offset(borderWidths.X, borderWidths.Y);
        bounds.Width -= borderWidths.Right;
        bounds.Height -= borderWidths.Bottom;
        if ((cellState & DataGridViewElementStates.Selected) > 0)
        {
            isSelected = true;
        }
        else
        {
            isSelected = false;
        }
        if (bounds.Width > 0 && bounds.Height > 0 && PaintsBackground(paintParts))
        {
            // The shared static brush is recoloured on every paint, using SelectionBackColor while
            // the row header is selected.
            backgroundBrush.Color = isSelected ? cellStyle.SelectionBackColor : cellStyle.BackColor;
            graphics.FillRectangle(backgroundBrush, bounds);
        }
        DrawIcon(graphics, icon, bounds);
    }

    private bool PaintsBorder(DataGridViewPaintParts paintParts)
    {
        return (paintParts & DataGridViewPaintParts.Border) > 0;
    }

    private bool PaintsBackground(DataGridViewPaintParts paintParts)
    {
        return (paintParts & DataGridViewPaintParts.Background) > 0;
    }

    private void DrawIcon(Graphics graphics, Bitmap icon, Rectangle bounds)
    {
        if (icon == null)
        {
            return;
        }
        var sourceRect = new Rectangle(0, 0, icon.Width, icon.Height);
        // One margin is used on both axes: the smaller of the horizontal and vertical slack. For
        // example, bounds of 40x20 with a 9x9 icon give min(15, 5) = 5.
        var margin = Math.Min((bounds.Width - icon.Width) / 2, (bounds.Height - icon.Height) / 2);
        // The source rectangle is the whole bitmap and the destination size is scaled by
        // AppHelpers, so DrawImage stretches the glyph to the scaled size.
        var rect = new Rectangle(margin, margin, AppHelpers.ScaleHorizontal(icon.Width), AppHelpers.ScaleVertical(icon.Height));
        rect.Offset(bounds.X - 1, bounds.Y - 1);
        graphics.DrawImage(icon, rect, sourceRect, GraphicsUnit.Pixel);
    }

    private Bitmap GetRowIcon(int rowIndex)
    {
        string resName = null;
        // On the current row, the pencil is chosen when it is dirty and ShowEditingIcon is set,
        // the arrow-with-star on the new row, and the plain arrow otherwise. In virtual mode,
        // dirtiness means the row is dirty; otherwise it means the current cell is dirty. A
        // non-current new row gets the star, and any other row gets no icon.
        if (DataGridView.CurrentCellAddress.Y == rowIndex)
        {
            if (DataGridView.VirtualMode)
            {
                if (DataGridView.IsCurrentRowDirty && DataGridView.ShowEditingIcon)
                {
                    resName = "PencilLTRBitmap";
                }
                else if (DataGridView.NewRowIndex == rowIndex)
                {
                    resName = "RightArrowStarBitmap";
                }
                else
                {
                    resName = "RightArrowBitmap";
                }
            }
            else if (DataGridView.IsCurrentCellDirty && DataGridView.ShowEditingIcon)
            {
                resName = "PencilLTRBitmap";
            }
            else if (DataGridView.NewRowIndex == rowIndex)
            {
                resName = "RightArrowStarBitmap";
            }
            else
            {
                resName = "RightArrowBitmap";
            }
        }
        else if (DataGridView.NewRowIndex == rowIndex)
        {
            resName = "starBmp";
        }
        Bitmap result = null;
        if (resName != null)
        {
            // The name is looked up as a non-public member of DataGridViewRowHeaderCell. Any
            // result that is not a Bitmap, null included, leaves result null, and Paint then falls
            // back to base painting.
            if (AppHelpers.GetPrivatePropertyValue(this, resName, typeof(DataGridViewRowHeaderCell)) is Bitmap bitmap)
            {
                result = bitmap;
            }
        }
        return result;
    }

    /// <summary>
    /// Static and shared by every header cell. It is safe to reuse only because its colour is set
    /// immediately before each FillRectangle.
    /// </summary>
    private static SolidBrush backgroundBrush = new SolidBrush(Color.Black);
}
