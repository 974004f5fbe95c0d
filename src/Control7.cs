using System.Drawing;
using System.Windows.Forms;

/// <summary>
/// Splitter line between the main window's panels (FormMain.splitterControl); its colour follows
/// the palette (SetLineColor), and the panels beside it refresh it after a layout change.
/// </summary>
internal partial class Control7 : Control
{
	public Control7()
	{
		SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.ResizeRedraw, true);
	}

	/// <summary>Sets the colour of the line.</summary>
	internal void SetLineColor(Color color)
	{
		BackColor = color;
		Invalidate();
	}
}
