/*
 * Draws an arrow glyph on top of a standard button, in a strip at its right edge as wide as the
 * system vertical scrollbar plus one pixel.
 */
using System.Drawing;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using Nevron.UI.WinForm.Controls;


class ArrowButton : NButton
{
    #region Private Fields and Methods

    private int scrollBarWidth;

    [SpecialName]
    internal int ScrollBarWidth()
    {
        return this.scrollBarWidth;
    }

    [SpecialName]
    private void SetScrollBarWidth(int value)
    {
        this.scrollBarWidth = value;
    }

    #endregion

    #region Constructors and Destructors

    internal ArrowButton()
    {
        this.SetScrollBarWidth(SystemInformation.VerticalScrollBarWidth + 1);
        // Turns off the focus rectangle that the base button would otherwise draw.
        base.ButtonProperties.ShowFocusRect = false;
    }

    #endregion

    #region Methods

    protected override void OnPaint(PaintEventArgs e)
    {
        // Base painting runs first, so the arrow glyph lands on top of it.
        base.OnPaint(e);
        this.DrawArrow(e.Graphics);
    }

    #endregion

    #region Private Methods

    private void DrawArrow(Graphics graphics)
    {
        Rectangle arrowBounds = this.GetArrowBounds();
        ComboButtonPainter.DrawArrowGlyph(graphics, arrowBounds, base.State, this, base.Palette);
    }

    private Rectangle GetArrowBounds()
    {
        Rectangle result;
        // The default colour scheme leaves a 2-pixel margin from the edges; other schemes leave 1
        // pixel.
        if (AppHelpers.IsDefaultColorScheme())
        {
            result = new Rectangle(base.Width - this.ScrollBarWidth() - 2, 2, this.ScrollBarWidth(), base.Height - 4);
        }
        else
        {
            result = new Rectangle(base.Width - this.ScrollBarWidth() - 1, 1, this.ScrollBarWidth(), base.Height - 2);
        }
        // Narrows the strip only when it is wide. With width 18, (18-12-9)/2 = -1, so nothing
        // changes; with width 40, (40-12-20)/2 = 4, so the strip shrinks to 32.
        int inset = (result.Width - 12 - this.ScrollBarWidth() / 2) / 2;
        if (inset > 0)
        {
            result.Inflate(-inset, 0);
        }
        return result;
    }

    #endregion
}
