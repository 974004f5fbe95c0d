using System.Drawing;
using System.Windows.Forms;
using Nevron.UI.WinForm.Controls;

/// <summary>
/// A splitter that paints in the palette's colors and optionally draws a line at its top.
/// </summary>
public class SideSplitter : NSplitter
{
	#region Constructors
	/// <summary>
	/// Constructor.
	/// </summary>
	public SideSplitter()
	{
	}
	#endregion

	#region Overrides
	/// <summary>
	/// Overrides the on paint method and sets a custom back color and optionally draws the separation line.
	/// </summary>
	protected override void OnPaint(PaintEventArgs e)
	{
		// When set, nothing is painted, not even the base splitter.
		if (!this.paintSuppressed)
		{
			// The colour is read from the current palette on every paint, so palette changes apply
			// on the next repaint.
			this.BackColor = NUIManager.Palette.ControlDark;
			base.OnPaint(e);
			if (this.drawTopBorder)
			{
				// The line runs across the full width at y = 0, in the palette's border colour.
				Pen pen = new Pen(NUIManager.Palette.ControlBorder);
				e.Graphics.DrawLine(pen, new Point(0, 0), new Point(this.Width, 0));
			}
		}
	}
	#endregion

	#region Fields

	/// <summary>
	/// Indicates whether the custom painting is skipped.
	/// </summary>
	public bool paintSuppressed;

	/// <summary>
	/// Indicates whether to draw a separation line at the splitter top.
	/// </summary>
	public bool drawTopBorder;

	#endregion
}
