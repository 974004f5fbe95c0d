/*
 * A button that looks transparent by painting its parent's background into its own area before the
 * renderer draws, and that uses TransparentButtonRenderer. AccentTextEnabled, true by default,
 * lets the renderer switch the text to an accent colour outside the normal state.
 */
using Nevron.UI;
using Nevron.UI.WinForm.Controls;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

internal class TransparentButton : HighlightableButton
{
	internal bool AccentTextEnabled
	{
		get
		{
			return this.accentTextEnabled;
		}
		set
		{
			this.accentTextEnabled = value;
		}
	}

	protected override NButtonRenderer CreateRendererCore()
	{
		return new TransparentButtonRenderer(this);
	}

	protected override void OnPaintBackground(PaintEventArgs paintArgs)
	{
		// Without a parent no background is painted.
		if (base.Parent == null)
		{
			return;
		}
		this.PaintParentBackground(paintArgs);
	}

	private void PaintParentBackground(PaintEventArgs paintArgs)
	{
		Graphics graphics = paintArgs.Graphics;
		Point pt = new Point(base.Left, base.Top);
		Rectangle r = paintArgs.ClipRectangle;
		// Moves the clip rectangle by the button's location into parent coordinates.
		r.Offset(pt);
		PaintEventArgs e = new PaintEventArgs(graphics, r);
		GraphicsState gstate = graphics.Save();
		// Shifts clip and drawing back by the button's location, so the parent paints in its own
		// coordinates while pixels land in the button; the saved state is restored afterwards so
		// later drawing is unaffected.
		TransparentButton.SetClipAndOrigin(graphics, r, pt);
		base.InvokePaintBackground(base.Parent, e);
		graphics.Restore(gstate);
	}

	internal static void SetClipAndOrigin(Graphics graphics, Rectangle clip, Point origin)
	{
		graphics.SetClip(clip);
		graphics.TranslateClip(-origin.X, -origin.Y);
		graphics.TranslateTransform((float)(-(float)origin.X), (float)(-(float)origin.Y));
	}

	private bool accentTextEnabled = true;
}
