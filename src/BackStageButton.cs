/*
 * Draws a text-only button whose look depends on the mouse and on whether the main form's
 * backstage view is open. The constructor sizes and places it with scaled dimensions and turns off
 * the decorator's own stroke and fill, so OnPaint does the visible work. Mouse enter and leave
 * only force a repaint. On each paint, DrawHoverState reads the current cursor position and mouse
 * buttons, fills a vertical gradient and draws a border as needed, and returns whether the pointer
 * is over the button, which picks the text colour.
 */
using Nevron.UI;
using Nevron.UI.WinForm.Controls;
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

internal class BackStageButton : NDecorator
{
	internal BackStageButton()
	{
		this.Name = "BackStageButton";
		this.StrokeInfo.Draw = true;
		this.StrokeInfo.PenWidth = 1;
		this.FillInfo.Draw = true;
		this.FillInfo.FillStyle = FillStyle.Horizontal;
		this.Size = AppHelpers.ScaleDimensions(53, 25);
		this.Location = AppHelpers.ScalePoint(2, 3);
		this.MouseEnter += new EventHandler(this.BackStageButton_MouseEnter);
		this.MouseLeave += new EventHandler(this.BackStageButton_MouseLeave);
		base.BackColor = Color.Transparent;

		// Turns off the stroke and fill enabled above, so the base decorator draws no border or
		// fill while the palette colours set by ApplyPalette are still kept.
		StrokeInfo.Draw = false;
		FillInfo.Draw = false;

		// ApplyPalette copies the current NUIManager palette colours; calling it again after the
		// palette changes refreshes them.
		ApplyPalette();
	}

	internal void ApplyPalette()
	{
		this.StrokeInfo.Color = NUIManager.Palette.Border;
		this.FillInfo.Gradient1 = NUIManager.Palette.ControlDark;
		this.FillInfo.Gradient2 = NUIManager.Palette.ControlLight;
	}

	private void BackStageButton_MouseLeave(object sender, EventArgs e)
	{
		// The hover look is worked out in OnPaint from the live cursor position, so a repaint on
		// leave is what removes it.
		base.Refresh();
	}

	private void BackStageButton_MouseEnter(object sender, EventArgs e)
	{
		base.Refresh();
	}

	protected override void OnPaint(PaintEventArgs e)
	{
		base.OnPaint(e);

		var graphics = e.Graphics;

		var text = new SolidBrush(NUIManager.Palette.ControlText);

		var clip = base.ClientRectangle;
		var format = new StringFormat();
		// DrawHoverState paints the background first and returns true only when hovered; otherwise
		// the text uses darkGrayColor instead of the palette text colour.
		if (!this.DrawHoverState(graphics))
		{
			text.Color = FormMain.darkGrayColor;
		}
		// Moves the text rectangle up one pixel before centring the text in it.
		clip.Offset(0, -1);
		format.Alignment = StringAlignment.Center;
		format.LineAlignment = StringAlignment.Center;
		graphics.DrawString(this.Text, this.Font, text, clip, format);
	}

	private bool DrawHoverState(Graphics graphics)
	{
		// Reads the cursor position directly instead of tracking enter and leave, converting it
		// from screen to client coordinates.
		Point point = Control.MousePosition;
		point = base.PointToClient(point);

		LinearGradientBrush linearGradientBrush;
		var clientRectangle = base.ClientRectangle;

		bool hovered = clientRectangle.Contains(point);
		bool visible = AppContext.MainForm.BackstageView.Visible;

		// Narrows the width by one so DrawRectangle, which covers Width + 1 pixels, stays inside
		// the client area.
		--clientRectangle.Width;

		if (hovered)
		{
			// The gradient is drawn only while no mouse button is held; hovering with a button
			// down skips the fill but still draws the border below.
			if (Control.MouseButtons == MouseButtons.None)
			{
				// With the backstage open the gradient runs dark to light from top to bottom, and
				// otherwise light to dark.
				if (visible)
				{
					linearGradientBrush = new LinearGradientBrush(clientRectangle, NUIManager.Palette.HighlightDark, NUIManager.Palette.HighlightLight, 90f);
				}
				else
				{
					linearGradientBrush = new LinearGradientBrush(clientRectangle, NUIManager.Palette.HighlightLight, NUIManager.Palette.HighlightDark, 90f);
				}
				graphics.FillRectangle(linearGradientBrush, clientRectangle);
				linearGradientBrush.Dispose();
			}
		}
		// A border is drawn when the backstage is visible or the pointer is over the button; both
		// flags are already computed, so the non-short-circuit operator changes nothing.
		if (visible | hovered)
		{
			var pen = new Pen(NUIManager.Palette.ControlBorder);
			graphics.DrawRectangle(pen, clientRectangle);
			if (hovered)
			{
				pen.Color = NUIManager.Palette.ControlLight;
				// When hovered, a light line is drawn along the bottom edge over the border, inset
				// one pixel at each end.
				graphics.DrawLine(pen, clientRectangle.X + 1, clientRectangle.Bottom, clientRectangle.Right - 1, clientRectangle.Bottom);
			}
			pen.Dispose();
		}
		return hovered;
	}
}
