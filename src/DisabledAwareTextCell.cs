/*
 * Paints a text cell itself while its grid is disabled, so the text appears in the palette's
 * grayed control-text colour; an enabled grid gets the stock painting. PaintCell trims the cell
 * bounds for border and padding, fills an opaque background, draws the text and then the error
 * icon, using ComboCellTemplate helpers for paint-part tests, cached brushes and text flags. It is
 * called only with paint on, so its returned bounds stay empty and are ignored; its measuring
 * branches would compute text or error-icon rectangles instead.
 */
using System.Drawing;
using System.Windows.Forms;
using Nevron.UI.WinForm.Controls;

public class DisabledAwareTextCell : DataGridViewTextBoxCell
{
    protected override void Paint(Graphics graphics, Rectangle clipBounds, Rectangle cellBounds, int rowIndex, DataGridViewElementStates cellState, object value, object formattedValue, string errorText, DataGridViewCellStyle cellStyle, DataGridViewAdvancedBorderStyle advancedBorderStyle, DataGridViewPaintParts paintParts)
    {
        if (cellStyle != null && !DataGridView.Enabled)
        {
            // The trailing flags mean no content bounds, no error-icon bounds, paint on.
            PaintCell(graphics, clipBounds, cellBounds, rowIndex, cellState, formattedValue, errorText, cellStyle, advancedBorderStyle, paintParts, false, false, true);
        }
        else
        {
            base.Paint(graphics, clipBounds, cellBounds, rowIndex, cellState, value, formattedValue, errorText, cellStyle, advancedBorderStyle, paintParts);
        }
    }

    private Rectangle PaintCell(
      Graphics graphics, Rectangle clipBounds, Rectangle cellBounds, int rowIndex, DataGridViewElementStates cellState, object formattedValue, string errorText, DataGridViewCellStyle cellStyle, DataGridViewAdvancedBorderStyle advancedBorderStyle, DataGridViewPaintParts paintParts, bool computeContentBounds, bool computeErrorIconBounds, bool paint)
    {
        Color color;
        SolidBrush solidBrush;
        var resultBounds = Rectangle.Empty;
        // The grid's effective right-to-left flag is not public, so it is read by reflection (Mono's
        // grid has no such property: its own setting is taken); it decides which padding side is
        // applied first and how text is aligned.
        var rightToLeftInternal = AppHelpers.GetPrivatePropertyValue(DataGridView, "RightToLeftInternal", typeof(DataGridView)) as bool? ?? DataGridView.RightToLeft == RightToLeft.Yes;
        // The border is drawn first, so the later fill, limited to the border-trimmed bounds, does
        // not cover it.
        if (paint && ComboCellTemplate.PaintsBorder(paintParts))
        {
            PaintBorder(graphics, clipBounds, cellBounds, cellStyle, advancedBorderStyle);
        }
        var borderWidths = BorderWidths(advancedBorderStyle);
        var bounds = cellBounds;
        bounds.Offset(borderWidths.X, borderWidths.Y);
        bounds.Width -= borderWidths.Right;
        bounds.Height -= borderWidths.Bottom;
        var currentCellAddress = DataGridView.CurrentCellAddress;
        // While the editing control sits on this cell, the text is not drawn under it and the
        // selection colour is not used for the background.
        var isEditing = currentCellAddress.X == ColumnIndex && currentCellAddress.Y == rowIndex && DataGridView.EditingControl != null;
        var isSelected = (cellState & DataGridViewElementStates.Selected) != 0;
        if (PaintsSelectionBackground(paintParts) && isSelected && !isEditing)
        {
            solidBrush = ComboCellTemplate.GetCachedBrush(cellStyle.SelectionBackColor, DataGridView);
        }
        else
        {
            solidBrush = ComboCellTemplate.GetCachedBrush(cellStyle.BackColor, DataGridView);
        }
        // The fill happens only for a fully opaque brush (alpha 255) and a non-empty area, so a
        // translucent back colour leaves the background unpainted.
        if (paint && ComboCellTemplate.PaintsBackground(paintParts) && solidBrush.Color.A == 255 && bounds.Width > 0 && bounds.Height > 0)
        {
            graphics.FillRectangle(solidBrush, bounds);
        }
        // In right-to-left layout the right padding is the leading side. With Left 4, Right 2, Top
        // 1 and Bottom 1 in left-to-right layout, bounds move by (4,1) and shrink by 6x2.
        if (cellStyle.Padding != Padding.Empty)
        {
            if (rightToLeftInternal)
            {
                bounds.Offset(cellStyle.Padding.Right, cellStyle.Padding.Top);
            }
            else
            {
                bounds.Offset(cellStyle.Padding.Left, cellStyle.Padding.Top);
            }
            bounds.Width -= cellStyle.Padding.Horizontal;
            bounds.Height -= cellStyle.Padding.Vertical;
        }
        // Captured after padding and before the text inset; it is used to place the error icon.
        var valueBounds = bounds;
        var text = formattedValue as string;
        if (text != null && ((paint && !isEditing) || computeContentBounds))
        {
            // The text gets a top inset of 1 px when wrapping and 2 px otherwise, plus 1 px off
            // the bottom; for example, a 20 px high unwrapped cell leaves a 17 px text band
            // starting 2 px down.
            var verticalOffset = cellStyle.WrapMode == DataGridViewTriState.True ? 1 : 2;
            bounds.Offset(0, verticalOffset);
            bounds.Height -= verticalOffset + 1;
            if (bounds.Width > 0 && bounds.Height > 0)
            {
                var textFormatFlags = ComboCellTemplate.GetTextFormatFlags(rightToLeftInternal, cellStyle.Alignment, cellStyle.WrapMode);
                if (paint)
                {
                    if (ComboCellTemplate.PaintsContentForeground(paintParts))
                    {
                        // Single-line text gets an ellipsis when it does not fit.
                        if ((textFormatFlags & TextFormatFlags.SingleLine) != 0)
                        {
                            textFormatFlags |= TextFormatFlags.EndEllipsis;
                        }
                        color = isSelected ? cellStyle.SelectionForeColor : cellStyle.ForeColor;
                        // Paint reaches this method only when the grid is disabled, so on the
                        // shown call path the grayed palette colour always replaces the style
                        // colour.
                        if (!DataGridView.Enabled)
                        {
                            color = NUIManager.Palette.ControlTextCI.GetGrayed(-100);
                        }
                        TextRenderer.DrawText(graphics, text, cellStyle.Font, bounds, color, textFormatFlags);
                    }
                }
                else
                {
                    // The measuring path: it returns the rectangle the text would occupy within
                    // these bounds.
                    resultBounds = ComboCellTemplate.GetTextBounds(bounds, text, textFormatFlags, cellStyle);
                }
            }
        }
        else if (computeErrorIconBounds && !string.IsNullOrEmpty(errorText))
        {
            resultBounds = ComboCellTemplate.GetErrorIconRectangle(valueBounds, rightToLeftInternal);
        }
        // The error icon is painted last, over the text, with the full cell bounds as clip and the
        // padded bounds as its value area.
        if (DataGridView.ShowCellErrors && paint && ComboCellTemplate.PaintsErrorIcon(paintParts))
        {
            PaintCellErrorIcon(graphics, cellBounds, valueBounds, errorText);
        }
        return resultBounds;
    }

    private bool PaintsSelectionBackground(DataGridViewPaintParts paintParts)
    {
        return (paintParts & DataGridViewPaintParts.SelectionBackground) != 0;
    }

    private void PaintCellErrorIcon(
      Graphics graphics,
      Rectangle cellBounds,
      Rectangle cellValueBounds,
      string errorText)
    {
        PaintErrorIcon(graphics, cellBounds, cellValueBounds, errorText);
    }

    /// <summary>
    /// Only forwards to the base. It is the target of PaintCellErrorIcon.
    /// </summary>
    protected override void PaintErrorIcon(Graphics graphics, Rectangle clipBounds, Rectangle cellValueBounds, string errorText)
    {
        base.PaintErrorIcon(graphics, clipBounds, cellValueBounds, errorText);
    }
}
