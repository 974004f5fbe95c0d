/*
 * A double-buffered panel that does all of its drawing in the background-paint step. It clears to
 * the back colour, lets the owning profile view paint the profile into the client area, and then
 * draws the selection box over it when HasSelection is set.
 */
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

public class DrawingPanel : Panel
{
	internal bool HasSelection;

	internal PointF SelectionStart;

	internal PointF SelectionEnd;

	private ProfileView owner;

	public DrawingPanel(ProfileView owner)
	{
		this.owner = owner;
		this.SetStyle(ControlStyles.DoubleBuffer, value: true);
		this.SetStyle(ControlStyles.UserPaint, value: true);
		this.SetStyle(ControlStyles.AllPaintingInWmPaint, value: true);
		this.SetStyle(ControlStyles.OptimizedDoubleBuffer, value: true);
		this.SetStyle(ControlStyles.ResizeRedraw, value: true);
		this.SetStyle(ControlStyles.SupportsTransparentBackColor, value: true);
	}

	protected override void OnPaintBackground(PaintEventArgs pevent)
	{
		Graphics graphics = pevent.Graphics;
		graphics.Clear(this.BackColor);
		owner.PaintProfile(graphics, ClientRectangle, false);
		if (HasSelection)
		{
			float x = SelectionStart.X;
			float y = SelectionStart.Y;
			float x2 = SelectionEnd.X;
			float y2 = SelectionEnd.Y;
			Pen pen = new Pen(Color.Black, 1f);
			pen.DashStyle = DashStyle.Solid;
			// The box is drawn as four separate edges between the two corners, so it outlines
			// correctly whichever corner the selection started from.
			graphics.DrawLine(pen, x, y, x2, y);
			graphics.DrawLine(pen, x2, y, x2, y2);
			graphics.DrawLine(pen, x2, y2, x, y2);
			graphics.DrawLine(pen, x, y2, x, y);
			pen.Dispose();
		}
	}
}
