/*
 * Adds a drop-down arrow to the option button, which it draws itself, scaled for display DPI. In
 * Normal mode it is a down glyph with a divider on hover; in Menu mode it is a glyph or "...",
 * chosen by the glyph flag. The arrow width is scaled once in the constructor and raised to at
 * least StyledToolbar.ArrowWidth on each draw. The options menu opens only when the button has
 * commands.
 */
using Nevron.UI;
using Nevron.UI.WinForm.Controls;
using System.Drawing;
using System.Runtime.CompilerServices;

internal class CommandOptionButton : NOptionButton
{
	private bool useArrowGlyph;

	public override void ShowOptions()
	{
		// With no commands, the menu is not opened.
		if (base.Commands.Count != 0)
		{
			base.ShowOptions();
		}
	}

	public int GetArrowRightMargin()
	{
		Rectangle arrowRect = GetArrowRect();
		// Distance from the arrow's left edge to the right side of the button, plus 5. Example:
		// width 100, arrow X 80 gives 25.
		return base.Width - arrowRect.X + 5;
	}

	[SpecialName]
	internal int GetArrowWidth()
	{
		return m_nArrowWidth;
	}

	[SpecialName]
	internal void SetArrowWidth(int arrowWidth)
	{
		m_nArrowWidth = arrowWidth;
	}

	[SpecialName]
	internal bool GetUseArrowGlyph()
	{
		return useArrowGlyph;
	}

	[SpecialName]
	internal void SetUseArrowGlyph(bool value)
	{
		useArrowGlyph = value;
	}

	public CommandOptionButton()
	{
		useArrowGlyph = false;
		base.ButtonProperties.ShowFocusRect = false;
		base.MenuWindow.MenuOptions.Shadow = false;
		// With the Chinese language and a main form present, the menu uses the main form's font.
		if (Localizer2.GetLanguage() == Localizer2.Languages.Chinese && AppContext.MainForm != null)
		{
			base.MenuWindow.MenuOptions.Font = AppContext.MainForm.Font;
		}
		// Scaled once here, so it must not be scaled again anywhere else.
		m_nArrowWidth = AppHelpers.ScaleHorizontal(m_nArrowWidth);
	}

	protected override void DrawArrow(Graphics graphics)
	{
		Rectangle clientRectangle = ClientRectangle;
		graphics.SetClip(clientRectangle);
		int glyphWidth = AppHelpers.ScaleHorizontal(7);
		int glyphHeight = AppHelpers.ScaleVertical(3);
		if (m_nArrowWidth < StyledToolbar.ArrowWidth)
		{
			// Raises the stored arrow width itself, so the new value also holds for later reads
			// through GetArrowWidth.
			m_nArrowWidth = StyledToolbar.ArrowWidth;
		}
		// The arrow band sits at the right edge, 2 px wider than the arrow. Example: client width
		// 60 and arrow 14 give left 44 and width 16.
		int arrowLeft = System.Math.Max(0, clientRectangle.Width - m_nArrowWidth - 2);
		Rectangle rectangle = new Rectangle(arrowLeft, AppHelpers.ScaleVertical(5), System.Math.Min(base.Width, m_nArrowWidth + 2), base.Height - AppHelpers.ScaleVertical(10));
		switch (m_Mode)
		{
		case OptionButtonMode.Normal:
			if (base.State == InteractiveState.Hover)
			{
				Pen pen = new Pen(NUIManager.Palette.ControlBorder);
				graphics.DrawLine(pen, rectangle.X, 0, rectangle.X, base.Height);
				pen.Dispose();
			}
			// Centers a scaled 7x3 glyph inside the arrow band.
			rectangle = new Rectangle(rectangle.Left + (rectangle.Width - glyphWidth) / 2, rectangle.Top + (rectangle.Height - glyphHeight) / 2, glyphWidth, glyphHeight);
			NUIRenderer.DrawArrow(graphics, rectangle, Direction.Down, Color.Black, true);
			break;
		case OptionButtonMode.Menu:
			if (GetUseArrowGlyph())
			{
				rectangle = new Rectangle(rectangle.Left + (rectangle.Width - glyphWidth) / 2, rectangle.Top + (rectangle.Height - glyphHeight) / 2, glyphWidth, glyphHeight);
				NUIRenderer.DrawArrow(graphics, rectangle, Direction.Down, Color.Black, true);
			}
			else
			{
				// In Menu mode without the glyph flag, three dots stand in for the arrow. Other
				// modes draw nothing.
				graphics.DrawString("...", Font, base.Renderer.Brush, rectangle);
			}
			break;
		}
	}
}
