/*
 * Paints Standard and System style button cells with the UI library's palette: a gradient button
 * face whose colours follow pressed, hover or normal state, an outline, a dotted focus rectangle
 * and palette-coloured text. Flat and Popup cells keep the stock painting. PaintCell reads grid
 * state that has no public accessor (right-to-left layout, the mouse-entered cell, focus cues) and
 * the cell's own ButtonState through AppHelpers. It then hands off to FillButtonBackground,
 * DrawButtonText and PaintCellErrorIcon. OnMouseEnter and OnMouseLeave invalidate the cell so that
 * hover shading is repainted as the pointer moves.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using Nevron.UI.WinForm.Controls;
using System.Windows.Forms;

internal class FlatButtonCell : DataGridViewButtonCell
{
    protected override void Paint(Graphics graphics, Rectangle clipBounds, Rectangle cellBounds, int rowIndex, DataGridViewElementStates elementState, object value, object formattedValue, string errorText, DataGridViewCellStyle cellStyle, DataGridViewAdvancedBorderStyle advancedBorderStyle, DataGridViewPaintParts paintParts)
    {
        if (FlatStyle != FlatStyle.Flat && FlatStyle != FlatStyle.Popup)
        {
            if (cellStyle == null)
            {
                throw new ArgumentNullException("cellStyle");
            }
            // The flags mean no content bounds, no error-icon bounds, paint on.
            PaintCell(graphics, clipBounds, cellBounds, rowIndex, elementState, formattedValue, errorText, cellStyle, advancedBorderStyle, paintParts, false, false, true);
        }
        else
        {
            base.Paint(graphics, clipBounds, cellBounds, rowIndex, elementState, value, formattedValue, errorText, cellStyle, advancedBorderStyle, paintParts);
        }
    }

    private Rectangle PaintCell(Graphics graphics, Rectangle clipBounds, Rectangle cellBounds, int rowIndex, DataGridViewElementStates elementState, object formattedValue, string errorText, DataGridViewCellStyle cellStyle, DataGridViewAdvancedBorderStyle advancedBorderStyle, DataGridViewPaintParts paintParts, bool computeContentBounds, bool computeErrorIconBounds, bool paint)
    {
        var value = cellBounds;
        // This value and the next two are cast directly from the AppHelpers results, so those
        // calls must return a bool and a Point here.
        var rightToLeftInternal = (bool)AppHelpers.GetPrivatePropertyValue(DataGridView, "RightToLeftInternal", typeof(DataGridView));
        var mouseEnteredCell = (Point)AppHelpers.GetPrivateFieldValue(DataGridView, "ptMouseEnteredCell", typeof(DataGridView));
        var currentCellAddress = DataGridView.CurrentCellAddress;
        var isSelected = (elementState & DataGridViewElementStates.Selected) != 0;
        var isCurrentCell = currentCellAddress.X == ColumnIndex && currentCellAddress.Y == rowIndex;
        // The cell counts as hovered when the grid's recorded mouse-entered cell matches this row
        // and column.
        var isMouseOver = mouseEnteredCell.Y == rowIndex && mouseEnteredCell.X == ColumnIndex;
        var text = formattedValue.ToString();
        SolidBrush solidBrush;
        // One pen in the palette border colour serves both the button outline and, after its dash
        // style is switched to dots, the focus rectangle.
        var pen = new Pen(NUIManager.Palette.ControlBorder);
        if (ComboCellTemplate.PaintsSelectionBackground(paintParts) && isSelected)
        {
            solidBrush = ComboCellTemplate.GetCachedBrush(cellStyle.SelectionBackColor, DataGridView);
        }
        else
        {
            solidBrush = ComboCellTemplate.GetCachedBrush(cellStyle.BackColor, DataGridView);
        }
        if (paint && ComboCellTemplate.PaintsBorder(paintParts))
        {
            PaintBorder(graphics, clipBounds, cellBounds, cellStyle, advancedBorderStyle);
        }
        var rectangle = cellBounds;
        var borderWidths = BorderWidths(advancedBorderStyle);
        rectangle.Offset(borderWidths.X, borderWidths.Y);
        rectangle.Width -= borderWidths.Right;
        rectangle.Height -= borderWidths.Bottom;
        // Nothing is painted and an empty rectangle is returned when borders leave no area.
        if (rectangle.Height > 0 && rectangle.Width > 0)
        {
            // As in the text cell, only a fully opaque back colour is filled.
            if (paint && ComboCellTemplate.PaintsBackground(paintParts) && solidBrush.Color.A == 255)
            {
                graphics.FillRectangle(solidBrush, rectangle);
            }
            if (cellStyle.Padding != Padding.Empty)
            {
                if (rightToLeftInternal)
                {
                    rectangle.Offset(cellStyle.Padding.Right, cellStyle.Padding.Top);
                }
                else
                {
                    rectangle.Offset(cellStyle.Padding.Left, cellStyle.Padding.Top);
                }
                rectangle.Width -= cellStyle.Padding.Horizontal;
                rectangle.Height -= cellStyle.Padding.Vertical;
            }
            var valueBounds = rectangle;
            // The base button cell's non-public state. Checked selects the pressed colours, and
            // Checked or Pushed shifts the text.
            var buttonState = (ButtonState)AppHelpers.GetPrivatePropertyValue(this, "ButtonState", typeof(DataGridViewButtonCell));
            //Paint Button Area
            if (rectangle.Height > 0 && rectangle.Width > 0 && (paint || computeContentBounds))
            {
                // Paint reaches PaintCell only for Standard or System, so this branch runs
                // whenever there is area left and the method paints or measures.
                if (FlatStyle == FlatStyle.Standard || FlatStyle == FlatStyle.System)
                {
                    // The padded rectangle before inset becomes the returned content bounds. The
                    // face is then shrunk on each side by the 3D border size, so with a 2x2 border
                    // it is 4 px narrower and 4 px shorter.
                    value = rectangle;
                    rectangle.Inflate(-SystemInformation.Border3DSize.Width, -SystemInformation.Border3DSize.Height);
                    // Pressed takes priority over hover, and hover over normal.
                    if (buttonState == ButtonState.Checked)
                    {
                        FillButtonBackground(graphics, rectangle, InteractiveState.Pressed);
                    }
                    else if (isMouseOver)
                    {
                        FillButtonBackground(graphics, rectangle, InteractiveState.Hover);
                    }
                    else
                    {
                        FillButtonBackground(graphics, rectangle, InteractiveState.Normal);
                    }
                    if (ComboCellTemplate.PaintsBorder(paintParts))
                    {
                        graphics.DrawRectangle(pen, rectangle);
                    }
                }
            }
            else if (computeErrorIconBounds)
            {
                // This is reached only when neither painting nor measuring content. The error
                // icon's rectangle is returned if there is error text, and an empty one otherwise.
                if (!string.IsNullOrEmpty(errorText))
                {
                    value = ComboCellTemplate.GetErrorIconRectangle(valueBounds, rightToLeftInternal);
                }
                else
                {
                    value = Rectangle.Empty;
                }
            }
            else
            {
                value = Rectangle.Empty;
            }

            //Paint Focus
            var showFocusCues = (bool)AppHelpers.GetPrivatePropertyValue(DataGridView, "ShowFocusCues", typeof(DataGridView));
            if (paint && ComboCellTemplate.PaintsFocus(paintParts))
            {
                // The focus rectangle needs the current cell, focus cues on and a focused grid. It
                // is drawn 2 px inside the already inset face, and only if the face is larger than
                // twice the 3D border plus one on both axes.
                if (isCurrentCell && showFocusCues && DataGridView.Focused)
                {
                    if (rectangle.Width > 2 * SystemInformation.Border3DSize.Width + 1 &&
                        rectangle.Height > 2 * SystemInformation.Border3DSize.Height + 1 &&
                        (FlatStyle == FlatStyle.System || FlatStyle == FlatStyle.Standard))
                    {
                        var bounds = Rectangle.Inflate(rectangle, -2, -2);
                        pen.DashStyle = DashStyle.Dot;
                        graphics.DrawRectangle(pen, bounds);
                    }
                }
            }
            //Draw Text
            if (text != null && paint && ComboCellTemplate.PaintsContentForeground(paintParts))
            {
                // Text is laid out in the inset face rectangle, not the padded one.
                DrawButtonText(graphics, rectangle, text, buttonState, cellStyle, rightToLeftInternal);
            }
            if (DataGridView.ShowCellErrors && paint && ComboCellTemplate.PaintsErrorIcon(paintParts))
            {
                // The error icon is drawn after the text, clipped to the full cell, with the
                // padded bounds as its value area.
                PaintCellErrorIcon(graphics, cellBounds, valueBounds, errorText);
            }
            return value;
        }
        return Rectangle.Empty;
    }

    internal void DrawButtonText(Graphics graphics, Rectangle bounds, string text, ButtonState buttonState, DataGridViewCellStyle cellStyle, bool rightToLeft)
    {
        // The text is inset 2 px left and right and 1 px top and bottom. A checked or pushed
        // button shifts it a further pixel down and right; for example, 60x20 becomes 56x18 at
        // (2,1), then 55x17 at (3,2) when pressed.
        bounds.Offset(2, 1);
        bounds.Width -= 4;
        bounds.Height -= 2;
        if ((buttonState & (ButtonState.Checked | ButtonState.Pushed)) != 0 && FlatStyle != FlatStyle.Flat && FlatStyle != FlatStyle.Popup)
        {
            bounds.Offset(1, 1);
            bounds.Width--;
            bounds.Height--;
        }
        if (bounds.Width > 0 && bounds.Height > 0)
        {
            var textFormatFlags = ComboCellTemplate.GetTextFormatFlags(rightToLeft, cellStyle.Alignment, cellStyle.WrapMode);
            // The colour is always the palette's ControlText, whatever the style's fore or
            // selection colours.
            TextRenderer.DrawText(graphics, text, cellStyle.Font, bounds, NUIManager.Palette.ControlText, textFormatFlags);
        }
    }

    private void FillButtonBackground(Graphics graphics, Rectangle bounds, InteractiveState interactiveState)
    {
        Color lightColor, darkColor;
        switch (interactiveState)
        {
            case InteractiveState.Pressed:
                lightColor = NUIManager.Palette.PressedLight;
                darkColor = NUIManager.Palette.PressedDark;
                break;
            case InteractiveState.Hover:
                lightColor = NUIManager.Palette.HighlightLight;
                darkColor = NUIManager.Palette.HighlightDark;
                break;
            default:
                lightColor = NUIManager.Palette.ControlLight;
                darkColor = NUIManager.Palette.ControlDark;
                break;
        }

        // The gradient runs at 90 degrees from the light to the dark colour, with the palette's
        // blend style and all corners rounded.
        NUIRenderer.Fill(graphics, bounds, 90.0f, lightColor, darkColor, NUIManager.Palette.BlendStyle, RoundingStyle.All);
    }

    private void PaintCellErrorIcon(Graphics graphics, Rectangle cellBounds, Rectangle cellValueBounds, string errorText)
    {
        PaintErrorIcon(graphics, cellBounds, cellValueBounds, errorText);
    }

    protected override void PaintErrorIcon(Graphics graphics, Rectangle clipBounds, Rectangle cellValueBounds, string errorText)
    {
        base.PaintErrorIcon(graphics, clipBounds, cellValueBounds, errorText);
    }

    /// <summary>
    /// Invalidating forces PaintCell to recompute the hover state from the mouse-entered cell. This
    /// happens before the base handler on enter and after it on leave. Popup cells are invalidated
    /// too, though they paint through the base.
    /// </summary>
    protected override void OnMouseEnter(int rowIndex)
    {
        if (DataGridView != null)
        {
            if (FlatStyle != FlatStyle.Flat)
            {
                DataGridView.InvalidateCell(ColumnIndex, rowIndex);
            }
            base.OnMouseEnter(rowIndex);
        }
    }

    protected override void OnMouseLeave(int rowIndex)
    {
        base.OnMouseLeave(rowIndex);
        if (DataGridView != null && FlatStyle != FlatStyle.Flat)
        {
            DataGridView.InvalidateCell(ColumnIndex, rowIndex);
        }
    }
}
