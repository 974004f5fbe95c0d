/*
 * A renderer that keeps the normal state as in TransparentButtonRenderer but, in any other state,
 * fills a flat rectangle with fillColor instead of leaving the parent background showing.
 */
using System.Drawing;
using System.Windows.Forms;
using Nevron.UI.WinForm.Controls;

internal class WhiteBackgroundButtonRenderer : TransparentButtonRenderer
{
    /// <summary>
    /// White by default and can be changed after construction; passing it as both gradient ends
    /// gives a flat fill.
    /// </summary>
    internal Color fillColor;

    public WhiteBackgroundButtonRenderer(ButtonBase button)
        : base(button)
    {
        fillColor = Color.White;
    }

    public override void DrawBackground(Graphics graphics, NButtonBaseInfo info)
    {
        if (parentButton.ReadButtonState(info) == InteractiveState.Normal)
        {
            base.DrawBackground(graphics, info);
        }
        else
        {
            Rectangle rect = base.Parent.ClientRectangle;
            NUIRenderer.Fill(graphics, rect, 90.0f, fillColor, fillColor, base.Palette.BlendStyle, RoundingStyle.Straight);
        }
    }
}
