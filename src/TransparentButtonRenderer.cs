/*
 * Renderer for TransparentButton that lets the base theme draw background and border only in the
 * Normal state, so other states show the parent background painted by the button. Text is drawn
 * here, with its colour chosen in UpdateTextColor from the state, AccentTextEnabled and Enabled.
 */
using Nevron.UI;
using Nevron.UI.WinForm.Controls;
using System.Drawing;
using System.Windows.Forms;

internal class TransparentButtonRenderer : ButtonThemeRenderer
{
	public TransparentButtonRenderer(ButtonBase button) : base(button)
	{
		TransparentButton transparentButton = button as TransparentButton;
		if (transparentButton != null)
		{
			// parentButton is set only when the button is a TransparentButton; otherwise it stays
			// null, which DrawText checks for.
			this.parentButton = transparentButton;
		}
	}

	public override void DrawBackground(Graphics graphics, NButtonBaseInfo info)
	{
		if (this.parentButton.ReadButtonState(info) == InteractiveState.Normal)
		{
			base.DrawBackground(graphics, info);
		}
	}

	public override void DrawBorder(Graphics graphics, NButtonBaseInfo info)
	{
		if (this.parentButton.ReadButtonState(info) == InteractiveState.Normal)
		{
			base.DrawBorder(graphics, info);
		}
	}

	public override void DrawText(Graphics graphics, NButtonBaseInfo info)
	{
		if (this.parentButton != null && !string.IsNullOrEmpty(this.parentButton.Text))
		{
			this.UpdateTextColor(info);
			Rectangle clip = this.parentButton.ClientRectangle;
			// Moves the text rectangle one pixel left and two down.
			clip.Offset(-1, 2);
			graphics.DrawString(this.parentButton.Text, this.parentButton.Font, this.m_Brush, clip, base.StringFormat);
		}
	}

	private void UpdateTextColor(NButtonBaseInfo info)
	{
		InteractiveState interactiveState = this.parentButton.ReadButtonState(info);
		// Picks the accent or normal text colour first; a disabled button then overrides either
		// with grayscale control text.
		if (this.parentButton.AccentTextEnabled && interactiveState != InteractiveState.Normal)
		{
			base.Brush.Color = FormMain.darkGrayColor;
		}
		else
		{
			this.m_Brush.Color = this.m_Palette.ControlText;
		}
		if (!this.parentButton.Enabled)
		{
			this.m_Brush.Color = NColorHelper.ToGrayScale(this.m_Palette.ControlText);
		}
	}

	protected TransparentButton parentButton;
}
