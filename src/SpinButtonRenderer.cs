/*
 * Renderer that paints one SpinButton: it fills the button's rectangle in a colour picked by the
 * interactive state, draws the arrow, then outlines the button with an Office2007-style border.
 * Fill and arrow colours are darkened when the owning control is disabled.
 */
using System.Drawing;
using System.Resources;
using System.Windows.Forms;
using Nevron.UI;
using Nevron.UI.WinForm.Controls;

internal class SpinButtonRenderer : NUpDownRenderer
{
	public SpinButtonRenderer(UpDownBase upDownBase)
		: base(upDownBase)
	{
	}

	internal void DrawSpinButton(Graphics graphics, SpinButton button)
	{
		Rectangle buttonRect = button.buttonRect;
		Rectangle arrowRect = button.arrowRect;
		InteractiveState state = button.state;
		// Any other state leaves the brush and pen as they were last set.
		switch (state)
		{
		case InteractiveState.Normal:
			m_Brush.Color = m_Palette.Control;
			m_Pen.Color = m_Palette.ControlBorder;
			break;
		case InteractiveState.Hot:
			m_Brush.Color = m_Palette.HighlightDark;
			m_Pen.Color = m_Palette.SelectedBorder;
			break;
		case InteractiveState.Interactive:
			m_Brush.Color = m_Palette.CheckedDark;
			m_Pen.Color = m_Palette.SelectedBorder;
			break;
		}
		// A disabled fill is the control colour darkened by 30; the arrow colour below is darkened
		// by 100.
		if (!base.Parent.Enabled)
		{
			m_Brush.Color = NColorHelper.IncreaseBrightness(m_Palette.ColorTable.Control.Color, -30);
		}
		graphics.FillRectangle(m_Brush, buttonRect);
		m_Brush.Color = m_Palette.ControlText;
		if (!base.Parent.Enabled)
		{
			m_Brush.Color = NColorHelper.IncreaseBrightness(m_Palette.ColorTable.ControlText.Color, -100);
		}
		DrawArrow(graphics, arrowRect, button.arrowDirection);
		// Shrunk by one pixel before outlining, as DrawCheckMark also does for its box.
		buttonRect.Width--;
		buttonRect.Height--;
		NUIRenderer.DrawBorder3D(graphics, buttonRect, BorderStyle3D.Office2007, m_Palette.ControlBorder, m_Pen.Color);
	}
}
