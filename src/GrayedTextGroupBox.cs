/*
 * A group box whose border can be hidden and whose caption, while the control is disabled, is
 * drawn with NTextRenderer in a grayed version of the palette's control text colour instead of by
 * the base class.
 */
using System.Drawing;
using Nevron.GraphicsCore;
using Nevron.UI;
using Nevron.UI.WinForm.Controls;

public class GrayedTextGroupBox : NGroupBox
{
    public bool BorderVisible
    {
        get
        {
            return this.borderVisible;
        }
        set
        {
            this.borderVisible = value;
        }
    }

    protected override void DrawBorder(Graphics graphics, Rectangle borderRect)
    {
        // BorderVisible starts as true; when false, no border is drawn at all.
        if (!this.BorderVisible)
        {
            return;
        }
        base.DrawBorder(graphics, borderRect);
    }

    protected override void DrawText(Graphics graphics)
    {
        if (!base.Enabled)
        {
            NRectangle nrectangle = new NRectangle(this.GetTextRect());
            Color controlTextCI = NUIManager.Palette.ControlTextCI.GetGrayed(-100);

            // Takes the format mask from the default GDI text format, so the grayed caption uses
            // default layout flags.
            var defValue = NGdiTextFormat.Default;
            int formatMask = defValue.FormatMask;
            NTextRenderer.DrawText(graphics, this.Font, nrectangle, this.Text, controlTextCI, formatMask, TextOrientation.Normal);
        }
        else
        {
            base.DrawText(graphics);
        }
    }

    private bool borderVisible = true;
}
