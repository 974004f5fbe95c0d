/*
 * Shows a note as a read-only, grayed entry. It reports a dark gray text color and refuses
 * editing. It paints a vertical light-to-dark palette gradient behind itself only while selected.
 * It forces the text brush to gray before the base class draws the text.
 */
using Nevron.Drawing;
using Nevron.GraphicsCore;
using Nevron.UI;
using Nevron.UI.WinForm.Controls;
using PCSWMM;
using System.Drawing;

internal class HighlightNoteItem : NoteItemBase
{
    protected override Color TextColor()
    {
        return FormMain.darkGrayColor;
    }

    protected override bool CanEdit()
    {
        return false;
    }

    internal HighlightNoteItem(TNote note) : base(note)
    {
    }

    protected override void PaintBackground(NPaintContext context)
    {
        if (base.State == ItemState.Selected)
        {
            Color highlightLight = NUIManager.Palette.HighlightLight;
            Color highlightDark = NUIManager.Palette.HighlightDark;
            Rectangle rectangle = this.Bounds.ToRectangle();
            NUIRenderer.Fill(context.Graphics, rectangle, 90f, highlightLight, highlightDark, BlendStyle.Gamma, RoundingStyle.All);
        }
    }

    protected override void DrawNoteText(Graphics graphics, SolidBrush brush, Font font, Rectangle bounds)
    {
        // The brush belongs to the caller, so this color change is still in effect after the call
        // returns.
        brush.Color = Color.Gray;
        base.DrawNoteText(graphics, brush, font, bounds);
    }
}
