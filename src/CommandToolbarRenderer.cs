/*
 * A Nevron toolbar renderer that paints enabled command text in a fixed dark gray. It adds a
 * border-coloured divider line at each toolbar separator and draws drop-down arrows to fit a
 * StyledToolbar parent. For highlighted commands, it also draws split lines that look raised or
 * sunken. DrawArrow gets the arrow box from the toolbar, then sizes the glyph with one of the two
 * static bounds helpers.
 */
using System;
using System.Drawing;
class CommandToolbarRenderer : Nevron.UI.WinForm.Controls.NToolbarRenderer {
    /// <summary>
    /// Fixed text colour, taken from FormMain.darkGrayColor when the renderer is built.
    /// </summary>
    private System.Drawing.Color textColor;
    private StyledToolbar toolbar;
    public CommandToolbarRenderer(Nevron.UI.WinForm.Controls.NCommandParent parent) : base(parent) {
        textColor = FormMain.darkGrayColor;
        // This stays null when the parent is not a StyledToolbar, and DrawArrow then dereferences
        // it.
        toolbar = parent as StyledToolbar;
    }
    /// <summary>
    /// Only enabled commands are recoloured; disabled ones keep the base renderer's brush.
    /// </summary>
    protected override void UpdateTextBrush(Nevron.UI.WinForm.Controls.NCommand comm) {
        if (comm.Enabled) {
            m_Brush.Color = textColor;
            return;
        }
        base.UpdateTextBrush(comm);
    }
    public override void DrawSeparator(Nevron.UI.WinForm.Controls.NCommand comm, Graphics graphics) {
        base.DrawSeparator(comm, graphics);
        // The extra line sits 4 pixels left of the separator and runs from y=4 to 6 pixels above
        // the parent's bottom edge.
        if (comm.Parent.CommandLayout == Nevron.UI.WinForm.Controls.CommandLayout.ToolBar) {
            Rectangle bounds = comm.VisualState.Bounds;
            m_Pen.Color = Nevron.UI.WinForm.Controls.NUIManager.Palette.ControlBorder;
            graphics.DrawLine(m_Pen, bounds.Left - 4, 4, bounds.Left - 4, comm.Parent.ClientRectangle.Height - 6);
        }
    }
    public override void DrawArrow(Nevron.UI.WinForm.Controls.NCommand comm, Graphics graphics) {
        Rectangle arrowBounds = toolbar.GetArrowBounds(comm);
        // In flat layout the arrow points east (a submenu cue); in every other layout it points
        // south.
        if (toolbar.CommandLayout == Nevron.UI.WinForm.Controls.CommandLayout.Flat) {
            Rectangle arrowRect = GetNarrowArrowBounds(arrowBounds);
            Nevron.UI.WinForm.Controls.NUIRenderer.DrawArrow(graphics, arrowRect, Nevron.UI.Direction.East, m_Brush.Color, true);
        } else {
            Rectangle arrowRect = GetWideArrowBounds(arrowBounds);
            Nevron.UI.WinForm.Controls.NUIRenderer.DrawArrow(graphics, arrowRect, Nevron.UI.Direction.South, m_Brush.Color, true);
        }
        // A JustArrow command gets no split line. Otherwise the lines mark the edge between the
        // button and its arrow part.
        if (IsHighlighted(comm)) {
            if (comm.Properties.DropDownBehavior == Nevron.UI.WinForm.Controls.DropDownBehavior.JustArrow) {
                return;
            }
            // When the palette scheme is nonzero, one line is drawn with whatever colour the pen
            // currently has.
            if (m_Palette.Scheme != 0) {
                graphics.DrawLine(m_Pen, arrowBounds.Left, arrowBounds.Top + 1, arrowBounds.Left, arrowBounds.Bottom - 2);
                return;
            }
            // When pushed, the line pair is light then dark, which gives a sunken edge. When hot,
            // the order is dark then light, which gives a raised edge.
            if (comm.VisualState.State == Nevron.UI.WinForm.Controls.CommandState.Pushed) {
                m_Pen.Color = Nevron.UI.NColorHelper.LightLight(m_Palette.Control);
                graphics.DrawLine(m_Pen, arrowBounds.Left, arrowBounds.Top, arrowBounds.Left, arrowBounds.Bottom - 2);
                m_Pen.Color = Nevron.UI.NColorHelper.Dark(m_Palette.Control);
                graphics.DrawLine(m_Pen, arrowBounds.Left + 1, arrowBounds.Top, arrowBounds.Left + 1, arrowBounds.Bottom - 2);
                return;
            }
            m_Pen.Color = Nevron.UI.NColorHelper.Dark(m_Palette.Control);
            graphics.DrawLine(m_Pen, arrowBounds.Left, arrowBounds.Top, arrowBounds.Left, arrowBounds.Bottom - 2);
            m_Pen.Color = m_Palette.ControlCI.LightLight;
            graphics.DrawLine(m_Pen, arrowBounds.Left + 1, arrowBounds.Top, arrowBounds.Left + 1, arrowBounds.Bottom - 2);
        }
    }

    /// <summary>
    /// Takes a 12x20 box as an example. It shrinks by 1 on each side to 10x20. The height is
    /// int(20/3)=6, which is already even, and the width is 6/2=3. The glyph is centred at X+1+3
    /// and Y+7. Odd heights are bumped up by one so the half-height width divides evenly.
    /// </summary>
    internal static Rectangle GetNarrowArrowBounds(Rectangle bounds) {
        Rectangle result = bounds;
        result.Inflate(-1, 0);
        float width = result.Width;
        float boxHeight = result.Height;
        int arrowHeight = (int)(boxHeight / 3f);
        if (arrowHeight % 2 != 0) {
            arrowHeight++;
        }
        result.Height = arrowHeight;
        result.Width = arrowHeight / 2;
        result.X += (int)(width - result.Width) / 2;
        result.Y += (int)(boxHeight - result.Height) / 2;
        return result;
    }
    /// <summary>
    /// Takes a 12x15 box as an example. It shrinks to 10x15. The width is max(5, 6)=6 and the
    /// height is 3. The offsets are round(2)=2 and round(6)=6. The 5-pixel floor keeps the arrow
    /// visible in very narrow boxes.
    /// </summary>
    internal static Rectangle GetWideArrowBounds(Rectangle bounds) {
        Rectangle result = bounds;
        result.Inflate(-1, 0);
        float boxWidth = result.Width;
        float boxHeight = result.Height;
        float arrowWidth = Math.Max(5f, 3f * boxWidth / 5f);
        float arrowHeight = arrowWidth / 2f;
        int offsetX = (int)Math.Round((double)((boxWidth - arrowWidth) / 2f));
        int offsetY = (int)Math.Round((double)((boxHeight - arrowHeight) / 2f));
        result.X += offsetX;
        result.Y += offsetY;
        result.Width = (int)arrowWidth;
        result.Height = (int)arrowHeight;
        return result;
    }
    /// <summary>
    /// Only the Hot and Pushed states count as highlighted, and even these are ignored while the
    /// palette reports XP theming.
    /// </summary>
    private bool IsHighlighted(Nevron.UI.WinForm.Controls.NCommand command) {
        bool result = false;
        switch (command.VisualState.State) {
            case Nevron.UI.WinForm.Controls.CommandState.Hot:
                result = true;
                if (m_Palette.IsXPThemeEnabled) {
                    result = false;
                }
                break;
            case Nevron.UI.WinForm.Controls.CommandState.Pushed:
                result = true;
                if (m_Palette.IsXPThemeEnabled) {
                    result = false;
                }
                break;
        }
        return result;
    }
}
