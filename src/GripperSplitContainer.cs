/*
 * Draws the splitter bar of a SplitContainer: border lines along its two edges when the container
 * has a border, and a Nevron gripper centered in the bar. GetGripperBounds sizes the gripper from
 * the shared static dimensions, running the long side along the bar and placing it by style and
 * orientation. A size change invalidates the splitter area, so the gripper is drawn again at the
 * new center. SimulateMouseDown builds a left-button press on the splitter and feeds it into
 * OnMouseDown.
 */
using System;
using System.Drawing;
using System.Runtime.CompilerServices;
using System.Windows.Forms;

public class GripperSplitContainer : SplitContainer
{
	/// <summary>
	/// These sizes are static, so a change applies to every instance: the length runs along the
	/// bar, and the widths run across it for the normal and the small styles.
	/// </summary>
	internal static int GripperLength = 40;

	internal static int GripperThinWidth = 3;

	internal static int GripperWidth = 4;

	private Nevron.UI.GripperStyle gripperStyle = Nevron.UI.GripperStyle.Dots;

	[SpecialName]
	public Nevron.UI.GripperStyle GetGripperStyle()
	{
		return gripperStyle;
	}

	[SpecialName]
	public void SetGripperStyle(Nevron.UI.GripperStyle style)
	{
		gripperStyle = style;
	}

	public GripperSplitContainer()
	{
		// Splitter width is 2 px more than the layout gap.
		SplitterWidth = LayoutHelpers.ControlGap + 2;
	}

	protected override void OnSizeChanged(EventArgs e)
	{
		base.OnSizeChanged(e);
		// Only the splitter area is invalidated, because its center moves when the size changes.
		Invalidate(base.SplitterRectangle);
	}

	protected override void OnPaint(PaintEventArgs pevent)
	{
		// Painting here only draws the splitter and its gripper.
		DrawSplitter(pevent.Graphics);
	}

	private void DrawSplitter(Graphics graphics)
	{
		Pen pen = new Pen(Nevron.UI.WinForm.Controls.NUIManager.Palette.ControlBorder);
		try
		{
			if (base.BorderStyle != BorderStyle.None)
			{
				if (base.Orientation == Orientation.Horizontal)
				{
					int y = base.SplitterRectangle.Y;
					graphics.DrawLine(pen, 0, y, base.Width, y);
					// The -1 puts the second line on the last row of the band, not just past it.
					y += base.SplitterRectangle.Height - 1;
					graphics.DrawLine(pen, 0, y, base.Width, y);
				}
				else
				{
					int x = base.SplitterRectangle.X;
					graphics.DrawLine(pen, x, 0, x, base.Height);
					x += base.SplitterRectangle.Width - 1;
					graphics.DrawLine(pen, x, 0, x, base.Height);
				}
			}
			// The gripper is drawn whatever the border style is.
			Nevron.GraphicsCore.NRectangle gripperRect = new Nevron.GraphicsCore.NRectangle(GetGripperBounds());
			Nevron.UI.NGripperRenderer.DrawGripper(graphics, gripperRect, BackColor, GetGripperStyle(), base.Orientation);
		}
		finally
		{
			pen?.Dispose();
		}
	}

	private Rectangle GetGripperBounds()
	{
		Rectangle result = Rectangle.Empty;
		Rectangle splitterRectangle = base.SplitterRectangle;
		// In Vertical orientation the bar is vertical, so the gripper is GripperLength tall. In
		// Horizontal orientation it is GripperLength wide.
		switch (base.Orientation)
		{
		case Orientation.Vertical:
			switch (GetGripperStyle())
			{
			case Nevron.UI.GripperStyle.AdornersWithLine:
				result = new Rectangle(splitterRectangle.Left + (splitterRectangle.Width - GripperWidth) / 2, splitterRectangle.Top + (splitterRectangle.Height - GripperLength) / 2, GripperWidth, GripperLength);
				break;
			case Nevron.UI.GripperStyle.Dots:
			case Nevron.UI.GripperStyle.Dots2:
				// Dot styles move 1 px across the bar. Example: bar X 200, width 6, height 300
				// gives a 4x40 gripper at (202, 130).
				result = new Rectangle(splitterRectangle.Left + (splitterRectangle.Width - GripperWidth) / 2 + 1, splitterRectangle.Top + (splitterRectangle.Height - GripperLength) / 2, GripperWidth, GripperLength);
				break;
			case Nevron.UI.GripperStyle.SmallAdornersWithLine:
				result = new Rectangle(splitterRectangle.Left + (splitterRectangle.Width - GripperThinWidth) / 2, splitterRectangle.Top + (splitterRectangle.Height - GripperLength) / 2, GripperThinWidth, GripperLength);
				break;
			case Nevron.UI.GripperStyle.SmallDots:
			case Nevron.UI.GripperStyle.SmallDots2:
				result = new Rectangle(splitterRectangle.Left + (splitterRectangle.Width - GripperThinWidth) / 2 + 1, splitterRectangle.Top + (splitterRectangle.Height - GripperLength) / 2, GripperThinWidth, GripperLength);
				break;
			}
			break;
		case Orientation.Horizontal:
			switch (GetGripperStyle())
			{
			case Nevron.UI.GripperStyle.AdornersWithLine:
				result = new Rectangle(splitterRectangle.Left + (splitterRectangle.Width - GripperLength) / 2, splitterRectangle.Top + (splitterRectangle.Height - GripperWidth) / 2, GripperLength, GripperWidth);
				break;
			case Nevron.UI.GripperStyle.Dots:
			case Nevron.UI.GripperStyle.Dots2:
				result = new Rectangle(splitterRectangle.Left + (splitterRectangle.Width - GripperLength) / 2, splitterRectangle.Top + (splitterRectangle.Height - GripperWidth) / 2 + 1, GripperLength, GripperWidth);
				break;
			case Nevron.UI.GripperStyle.SmallAdornersWithLine:
				result = new Rectangle(splitterRectangle.Left + (splitterRectangle.Width - GripperLength) / 2, splitterRectangle.Top + (splitterRectangle.Height - GripperThinWidth) / 2, GripperLength, GripperThinWidth);
				break;
			case Nevron.UI.GripperStyle.SmallDots:
				result = new Rectangle(splitterRectangle.Left + (splitterRectangle.Width - GripperLength) / 2, splitterRectangle.Top + (splitterRectangle.Height - GripperThinWidth) / 2 + 1, GripperLength, GripperThinWidth);
				break;
			case Nevron.UI.GripperStyle.SmallDots2:
				result = new Rectangle(splitterRectangle.Left + (splitterRectangle.Width - GripperLength) / 2, splitterRectangle.Top + (splitterRectangle.Height - GripperThinWidth) / 2 + 1, GripperLength, GripperThinWidth);
				break;
			}
			break;
		}
		// A style not handled above gives Rectangle.Empty.
		return result;
	}

	internal void SimulateMouseDown()
	{
		// The press is placed on the splitter: X is SplitterDistance in Vertical orientation, and
		// Y is SplitterDistance in Horizontal.
		OnMouseDown(CreateSplitterMouseArgs());
	}

	private MouseEventArgs CreateSplitterMouseArgs()
	{
		Point point = PointToClient(MousePosition);
		MouseEventArgs result;
		if (base.Orientation == Orientation.Vertical)
		{
			result = new MouseEventArgs(MouseButtons.Left, 1, base.SplitterDistance, point.Y, 0);
		}
		else
		{
			result = new MouseEventArgs(MouseButtons.Left, 1, point.X, base.SplitterDistance, 0);
		}
		return result;
	}
}
