/*
 * Paints a combo-style popup list control. The text area is on the left and a drop-down button
 * with an arrow sits on the right. Paint draws the button background first, then the text area
 * fill and the selected item or caption, then the outer border, so later layers cover earlier
 * ones. Every rectangle is derived from GetButtonRectangle, which can write a scrollbar width back
 * into the owner. The text area, the border frame and the glyph therefore all depend on that
 * shared owner state. A small NButton subclass reuses the same arrow drawing, centered over the
 * base button painting.
 */
using System.Drawing;
using System.Windows.Forms;
using Nevron.UI;
using Nevron.UI.WinForm.Controls;

internal class ComboButtonPainter
{
    /// <summary>
    /// Holds the palette that was current at construction. The text colors chosen near the end of
    /// PaintText read NUIManager.Palette directly instead.
    /// </summary>
    private NPalette palette;
    private PopupListControl owner;
    internal ComboButtonPainter(PopupListControl ownerControl)
    {
        this.owner = ownerControl;
        this.palette = NUIManager.Palette;
    }
    internal void Paint(Graphics graphics)
    {
        // The border is painted last so its lines sit on top of both fills.
        this.PaintBackground(graphics, this.GetButtonRectangle(), this.owner.CurrentState);
        this.PaintText(graphics);
        this.PaintBorder(graphics);
    }
    private Rectangle GetButtonRectangle()
    {
        int num;
        // A cached width of 10 or less counts as unset. It is then recomputed as the system
        // scrollbar width plus one and stored on the owner, so later calls reuse it. For example,
        // a system width of 17 caches 18.
        if (this.owner.verticalScrollWidth > 10)
        {
            num = this.owner.verticalScrollWidth;
        }
        else
        {
            num = (this.owner.verticalScrollWidth = SystemInformation.VerticalScrollBarWidth + 1);
        }
        NPalette nPalette = this.palette;
        // The default scheme without theming uses a 2-pixel inset, and other modes use 1 pixel.
        // With an owner 120 wide and num 18, the default scheme gives the rectangle (100, 2, 18,
        // Height-4).
        if (AppHelpers.IsDefaultColorScheme() && !nPalette.ThemeEnabled)
        {
            return new Rectangle(this.owner.Width - num - 2, 2, num, this.owner.Height - 4);
        }
        return new Rectangle(this.owner.Width - num - 1, 1, num, this.owner.Height - 2);
    }
    private Rectangle GetTextRectangle()
    {
        // The text area ends a few pixels before the button's left edge. With the button at x 100,
        // the default scheme gives x 3 and width 94, and other modes give x 2 and width 96.
        Rectangle rectangle = this.GetButtonRectangle();
        NPalette nPalette = this.palette;
        if (AppHelpers.IsDefaultColorScheme() && !nPalette.ThemeEnabled)
        {
            Rectangle result = new Rectangle(3, 3, rectangle.Left - 6, this.owner.Height - 6);
            return result;
        }
        Rectangle result2 = new Rectangle(2, 2, rectangle.Left - 4, this.owner.Height - 4);
        return result2;
    }
    private void PaintText(Graphics graphics)
    {
        SolidBrush solidBrush = new SolidBrush(Color.Blue);
        Pen pen = new Pen(solidBrush);
        Rectangle rectangle = this.GetTextRectangle();
        string value;
        // A null DisplayText selects a fill that depends only on focus and highlight. A non-null
        // value also takes the interactive state into account.
        if (this.owner.DisplayText() == null)
        {
            if (this.owner.ContainsFocus)
            {
                if (this.owner != null && this.owner.IsHighlighted())
                {
                    this.PaintHighlight(graphics, rectangle);
                }
                else
                {
                    solidBrush.Color = this.palette.Highlight;
                    graphics.FillRectangle(solidBrush, rectangle);
                }
                pen.Color = this.palette.SelectedBorder;
                // DrawRectangle covers Height+1 rows, so the height is reduced to keep the outline
                // inside the fill.
                rectangle.Height--;
                graphics.DrawRectangle(pen, rectangle);
            }
            else
            {
                // Widened by one pixel, for example from 94 to 95, before filling.
                rectangle.Width++;
                if (this.owner != null && this.owner.IsHighlighted())
                {
                    this.PaintHighlight(graphics, rectangle);
                }
                else
                {
                    solidBrush.Color = this.palette.Window;
                    graphics.FillRectangle(solidBrush, rectangle);
                }
            }
        }
        else
        {
            rectangle.Width++;
            if (this.owner.CurrentState == InteractiveState.Normal)
            {
                if (this.owner != null && this.owner.IsHighlighted())
                {
                    this.PaintHighlight(graphics, rectangle);
                }
                else
                {
                    solidBrush.Color = this.palette.Window;
                    graphics.FillRectangle(solidBrush, rectangle);
                }
            }
            else if (this.owner != null && this.owner.IsHighlighted())
            {
                this.PaintHighlight(graphics, rectangle);
            }
            else
            {
                // The border work uses a copy, so the insets do not shrink the rectangle later
                // used to place the text.
                Rectangle rectangle2 = rectangle;
                if (this.owner.ContainsFocus)
                {
                    // Shrinking by one keeps the DrawRectangle outline, which spans Width+1 by
                    // Height+1, inside the area.
                    rectangle2.Width--;
                    rectangle2.Height--;
                    pen.Color = this.GetBorderColor();
                    graphics.DrawRectangle(pen, rectangle2);
                    // SilverBlue adds a second, window-colored ring just inside the border.
                    if (this.palette.Scheme == ColorScheme.SilverBlue)
                    {
                        rectangle2.Inflate(-1, -1);
                        pen.Color = this.palette.Window;
                        graphics.DrawRectangle(pen, rectangle2);
                    }
                    // The gradient starts one pixel inside the outer border and loses a pixel on
                    // each far edge.
                    rectangle2.Offset(1, 1);
                    rectangle2.Width--;
                    rectangle2.Height--;
                    Color empty = Color.Empty;
                    Color empty2 = Color.Empty;
                    float angle = 90f;
                    // Normal never reaches this point, because it is handled above. Any state
                    // other than Pressed or Hover leaves both gradient colors as Color.Empty.
                    switch (this.owner.CurrentState)
                    {
                        case InteractiveState.Pressed:
                            solidBrush.Color = this.palette.HighlightText;
                            solidBrush.Color = this.palette.HighlightText;
                            empty = this.palette.HighlightLight;
                            empty2 = this.palette.HighlightDark;
                            break;
                        case InteractiveState.Hover:
                            solidBrush.Color = this.palette.HighlightText;
                            empty = this.palette.HighlightLight;
                            empty2 = this.palette.HighlightDark;
                            break;
                    }
                    NUIRenderer.Fill(graphics, rectangle2, angle, empty, empty2, this.palette.BlendStyle, RoundingStyle.All);
                }
                else
                {
                    solidBrush.Color = this.palette.Window;
                    graphics.FillRectangle(solidBrush, rectangle);
                }
            }
        }
        // The text is the selected item when the index is within range. Otherwise, with no
        // selection, a non-blank caption and an owner wider than 50 pixels, the caption is shown.
        // In any other case value stays empty and nothing is drawn.
        value = string.Empty;
        // SelectedIndex() is called again on each use instead of being stored once.
        if (this.owner.SelectedIndex() >= 0 && this.owner.SelectedIndex() < this.owner.items.method_2())
        {
            value = this.owner.items.method_10(this.owner.SelectedIndex()).GetText();
            solidBrush.Color = NUIManager.Palette.ControlText;
            if (!this.owner.Enabled)
            {
                solidBrush.Color = NColorHelper.ToGrayScale(solidBrush.Color);
            }
        }
        else if (this.owner.SelectedIndex() < 0 && !string.IsNullOrWhiteSpace(this.owner.Caption()) && this.owner.Width > 50)
        {
            value = this.owner.Caption();
            // An active owner shows the caption in grayscale. An inactive owner shows it in the
            // normal control text color.
            if (this.owner.IsActive())
            {
                solidBrush.Color = NColorHelper.ToGrayScale(NUIManager.Palette.ControlText);
            }
            else
            {
                solidBrush.Color = NUIManager.Palette.ControlText;
            }
        }
        if (!string.IsNullOrEmpty(value))
        {
            // The text is nudged 2 pixels right and its width shrunk to match. It is then
            // truncated to fit 6 pixels less than that width. For example, width 95 becomes 93,
            // and the text must fit in 87.
            rectangle.Offset(2, 0);
            rectangle.Width -= 2;
            value = AppHelpers.TruncateWithEllipsis(value, rectangle.Width - 6, this.owner.Font);
            StringFormat stringFormat = new StringFormat();
            stringFormat.Alignment = StringAlignment.Near;
            stringFormat.LineAlignment = StringAlignment.Center;
            // This changes the owner's own Height during painting, so it is never shorter than the
            // font height plus 2.
            if (this.owner.Height < this.owner.Font.Height + 2)
            {
                this.owner.Height = this.owner.Font.Height + 2;
            }
            if (rectangle.Height <= this.owner.Font.Height + 1)
            {
                // Inflating by 1 vertically adds 2 to the height and moves Y up by 1. The check
                // below then stops Y going above 1.
                rectangle.Inflate(0, 1);
            }
            if (rectangle.Y < 1)
            {
                rectangle.Y = 1;
            }
            TextFormatFlags textFormatFlags = ButtonThemeRenderer.ToTextFormatFlags(stringFormat);
            // NoPrefix shows an ampersand as a literal character instead of turning it into a
            // mnemonic underline.
            textFormatFlags |= TextFormatFlags.NoPrefix;
            TextRenderer.DrawText(graphics, value, this.owner.Font, rectangle, solidBrush.Color, textFormatFlags);
        }
        solidBrush.Dispose();
        pen.Dispose();
    }
    /// <summary>
    /// Fills with a fixed vertical light-green to green gradient whatever the palette colors. Only
    /// the blend style comes from the palette.
    /// </summary>
    private void PaintHighlight(Graphics graphics, Rectangle bounds)
    {
        float angle = 90f;
        Color empty = Color.LightGreen;
        Color empty2 = Color.FromArgb(0, 188, 0);
        NUIRenderer.Fill(graphics, bounds, angle, empty, empty2, this.palette.BlendStyle, RoundingStyle.All);
    }
    /// <summary>
    /// Paints the drop-down button area, the arrow and a one-pixel separator line along its left
    /// edge.
    /// </summary>
    internal void PaintBackground(Graphics graphics, Rectangle bounds, InteractiveState state)
    {
        Color control = this.palette.Control;
        SolidBrush solidBrush = new SolidBrush(Color.Blue);
        Pen pen = new Pen(solidBrush);
        if (this.owner != null && !this.owner.Enabled)
        {
            // A disabled button gets a flat fill darkened 30 steps from the control color instead
            // of a gradient.
            solidBrush.Color = NColorHelper.IncreaseBrightness(control, -30);
            graphics.FillRectangle(solidBrush, bounds);
            pen.Color = this.palette.ControlBorder;
            graphics.DrawLine(pen, bounds.Left, bounds.Top, bounds.Left, bounds.Bottom);
            ComboButtonPainter.DrawArrowGlyph(graphics, bounds, state, this.owner, this.palette);
        }
        else
        {
            float angle = 90f;
            Color empty = Color.Empty;
            Color empty2 = Color.Empty;
            // The brush colors set in this switch are not used for drawing in this branch. Only
            // the two gradient colors matter.
            switch (state)
            {
                case InteractiveState.Normal:
                    empty = this.palette.ControlLight;
                    empty2 = this.palette.ControlDark;
                    solidBrush.Color = this.palette.WindowText;
                    break;
                case InteractiveState.Hover:
                    solidBrush.Color = this.palette.HighlightText;
                    empty = this.palette.HighlightLight;
                    empty2 = this.palette.HighlightDark;
                    break;
                case InteractiveState.Pressed:
                    empty = this.palette.PressedLight;
                    empty2 = this.palette.PressedDark;
                    solidBrush.Color = this.palette.HighlightText;
                    break;
            }
            NUIRenderer.Fill(graphics, bounds, angle, empty, empty2, this.palette.BlendStyle, RoundingStyle.All);
            if (this.owner != null)
            {
                ComboButtonPainter.DrawArrowGlyph(graphics, bounds, state, this.owner, this.palette);
            }
            pen.Color = this.GetBorderColor();
            graphics.DrawLine(pen, bounds.Left, bounds.Top, bounds.Left, bounds.Bottom);
        }
        pen.Dispose();
        solidBrush.Dispose();
    }
    /// <summary>
    /// Derives a down-arrow rectangle from the button bounds. For example, bounds adjusted to 18×20
    /// at (100, 2) shrink to 6×8 at (106, 8). The arrow is then 6×3, and the vertical gap of 5
    /// rounds up to 6, so Y becomes 8 + 3 = 11.
    /// </summary>
    internal static void DrawArrowGlyph(Graphics graphics, Rectangle bounds, InteractiveState state, System.Windows.Forms.Control control, NPalette palette)
    {
        ComboBoxRendererWithArrow.AdjustArrowRect(control, ref bounds);
        bounds.Inflate(-6, -6);
        Rectangle empty = Rectangle.Empty;
        int num = bounds.Width;
        // An odd width is rounded down so the height is exactly half of it. For example, 7 becomes
        // 7→6, giving an arrow 6×3.
        if (num % 2 != 0)
        {
            num--;
        }
        empty.Width = num;
        empty.Height = num / 2;
        empty.X = bounds.X;
        int num2 = bounds.Height - empty.Height;
        if (num2 % 2 != 0)
        {
            num2++;
        }
        empty.Y = bounds.Top + num2 / 2;
        bool isWindowsClassicThemeEnabled = palette.IsWindowsClassicThemeEnabled;
        Color controlText = palette.ControlText;
        Color color = Color.Black;
        switch (state)
        {
            case InteractiveState.Normal:
                // In the Normal state the arrow darkens by 100 when the control is null or
                // disabled.
                color = ((control == null || !control.Enabled) ? NColorHelper.IncreaseBrightness(controlText, -100) : controlText);
                break;
            case InteractiveState.Hover:
            case InteractiveState.Pressed:
                // The classic theme keeps the control text color and shifts the arrow 1 pixel down
                // and right. This applies in hover and pressed states when a control is given.
                color = ((!isWindowsClassicThemeEnabled) ? palette.HighlightText : palette.ControlText);
                if (isWindowsClassicThemeEnabled && control != null)
                {
                    empty.Offset(1, 1);
                }
                break;
        }
        // A 4-pixel-wide arrow is widened to 6×3 and moved left by 1, so its center stays in
        // place.
        if (empty.Width == 4)
        {
            empty.Offset(-1, 0);
            empty.Width = 6;
            empty.Height = 3;
        }
        NUIRenderer.DrawArrow(graphics, empty, Direction.Down, color, true);
    }
    /// <summary>
    /// Draws the outer control border and a window-colored frame inside it, around the text area.
    /// For example, a 120×24 client area with the button at x 100 gives the outer rectangle (0, 0,
    /// 119, 23) and the inner rectangle (1, 1, 98, 21).
    /// </summary>
    private void PaintBorder(Graphics graphics)
    {
        Rectangle clientRectangle = this.owner.ClientRectangle;
        Color color = this.GetBorderColor();
        // The clip is set here and is still in effect on the Graphics when this method returns.
        graphics.SetClip(clientRectangle);
        clientRectangle.Width--;
        clientRectangle.Height--;
        Rectangle rectangle = this.GetButtonRectangle();
        Rectangle rect = new Rectangle(clientRectangle.X, clientRectangle.Y, rectangle.X - clientRectangle.X, clientRectangle.Height);
        rect.Inflate(-1, -1);
        Color window = this.palette.Window;
        NUIRenderer.Draw(graphics, clientRectangle, color, Color.Empty, RoundingStyle.All, false);
        NUIRenderer.Draw(graphics, rect, window, Color.Empty, RoundingStyle.All, false);
    }
    /// <summary>
    /// SelectedBorder is used only for an enabled owner that is hovered or pressed and whose parent
    /// is an NMenuWindow. Every other case returns ControlBorder.
    /// </summary>
    private Color GetBorderColor()
    {
        if (this.owner == null)
        {
            return this.palette.ControlBorder;
        }
        if (!this.owner.Enabled)
        {
            return this.palette.ControlBorder;
        }
        InteractiveState state = this.owner.CurrentState;
        if (state != InteractiveState.Hover && state != InteractiveState.Pressed)
        {
            return this.palette.ControlBorder;
        }
        if (this.owner.Parent is NMenuWindow)
        {
            return this.palette.SelectedBorder;
        }
        return this.palette.ControlBorder;
    }
}
/// <summary>
/// A button that draws a black down arrow, sized 7 by 3 before scaling, centered over its normal
/// painting.
/// </summary>
internal class ArrowButton2 : NButton
    {
        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            Rectangle rectangle;
            int num = AppHelpers.ScaleHorizontal(7);
            int num2 = AppHelpers.ScaleVertical(3);
            // Integer division centers the arrow. For example, on a 20×20 button with unscaled
            // sizes the arrow is at (6, 8).
            rectangle = new Rectangle((base.Width - num) / 2, (base.Height - num2) / 2, num, num2);
            NUIRenderer.DrawArrow(e.Graphics, rectangle, Direction.Down, Color.Black, true);
        }
    }
