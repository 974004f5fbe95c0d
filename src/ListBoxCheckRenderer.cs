/*
 * Custom list box renderer that widens and re-centres the check box column when horizontal scaling
 * grows it. It draws a flat check box or radio glyph when the list has no skin, and paints
 * separator items on top of the normal item drawing. UpdateRects recomputes the layout rectangles
 * that the drawing methods then read.
 */
using System;
using System.Drawing;
using System.Drawing.Design;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using Nevron.UI;
using Nevron.UI.WinForm.Controls;

internal class ListBoxCheckRenderer : NListBoxRenderer
{
	public ListBoxCheckRenderer(NListBox listBox)
		: base(listBox)
	{
	}

	protected override void UpdateRects(Graphics graphics, NListBoxItem item)
	{
		base.UpdateRects(graphics, item);
		if (m_List.CheckBoxes)
		{
			int checkWidth = AppHelpers.ScaleHorizontal(18);
			// Only runs when scaling makes the column wider than the unscaled 18; if
			// ScaleHorizontal returned 27 and 21, the check rect is inset (27 - 21) / 2 = 3 and
			// the left, image and fill rects shift right by 27 - 18 = 9.
			if (checkWidth > 18)
			{
				int checkSize = AppHelpers.ScaleHorizontal(14);
				Rectangle bounds = item.Bounds;
				m_CheckRect = new Rectangle(bounds.Left + (checkWidth - checkSize) / 2, bounds.Top + (bounds.Height - checkSize) / 2, checkSize, checkSize);
				checkWidth -= 18;
				// The item's own image size wins; an empty size falls back to the list's image
				// size.
				Size imageSize = ((!(item.ImageSize == Size.Empty)) ? item.ImageSize : m_List.ImageSize);
				m_LeftRect = new Rectangle(m_LeftRect.Left + checkWidth, m_LeftRect.Top, m_LeftRect.Width - checkWidth, m_LeftRect.Height);
				m_ImageRect = new Rectangle(m_LeftRect.Left + (m_LeftRect.Width - imageSize.Width) / 2, bounds.Top + (bounds.Height - imageSize.Height) / 2, imageSize.Width, imageSize.Height);
				m_FillRect = new Rectangle(m_FillRect.Left + checkWidth, m_FillRect.Top, m_FillRect.Width - checkWidth, m_FillRect.Height);
				// Text starts after whichever of the left and check rects ends further right, plus
				// the control gap.
				int textLeft = Math.Max(m_LeftRect.Right, m_CheckRect.Right) + LayoutHelpers.ControlGap;
				m_TextRect = new Rectangle(textLeft, bounds.Top, bounds.Width - textLeft - 4, bounds.Height);
			}
		}
	}

	protected override void DrawCheckMark(Graphics graphics, NListBoxItem item)
	{
		// With a skin, the base renderer draws the mark; the flat drawing below is only for
		// unskinned lists.
		if (m_List.Skin != null)
		{
			base.DrawCheckMark(graphics, item);
			return;
		}
		Rectangle checkRect = m_CheckRect;
		bool enabled = m_List.Enabled;
		ButtonState state = ButtonState.Normal;
		if (!enabled)
		{
			state |= ButtonState.Inactive;
		}
		if (item.Checked)
		{
			state |= ButtonState.Checked;
		}
		// Width and height drop by one so the drawn box stays within m_CheckRect.
		checkRect.Width--;
		checkRect.Height--;
		if (m_List.CheckStyle == CheckStyle.CheckBox)
		{
			DrawFlatCheckBox(graphics, m_Palette, checkRect, state, false);
		}
		else
		{
			NUIRenderer.DrawRadioButton(graphics, m_Palette, checkRect, state, false);
		}
	}

	private void DrawFlatCheckBox(Graphics graphics, NPalette palette, Rectangle rect, ButtonState state, bool hot)
	{
		// Only the Office2003 scheme gets this flat look; other schemes use the stock check box
		// drawing.
		if (palette.Scheme == ColorScheme.Office2003)
		{
			Color glyphColor;
			Color backColor;
			// Pushed takes precedence over hot, and hot over the normal window colours.
			if ((state & ButtonState.Pushed) == ButtonState.Pushed)
			{
				glyphColor = palette.HighlightText;
				backColor = palette.PressedDark;
			}
			else if (hot)
			{
				glyphColor = palette.HighlightText;
				backColor = palette.HighlightDark;
			}
			else
			{
				glyphColor = palette.ControlText;
				backColor = palette.Window;
			}
			bool isEnabled = (state & ButtonState.Inactive) != ButtonState.Inactive;
			// Disabled boxes are filled with the control colour and use a grayed control-text
			// colour for both border and glyph.
			Brush brush = new SolidBrush((!isEnabled) ? palette.Control : backColor);
			graphics.FillRectangle(brush, rect);
			brush.Dispose();
			Color border;
			if (isEnabled)
			{
				border = palette.Border;
			}
			else
			{
				glyphColor = NColorHelper.ToGrayScale(palette.ControlText);
				border = glyphColor;
			}
			NUIRenderer.DrawBorder3D(graphics, rect, BorderStyle3D.Flat, palette.Control, border);
			if ((state & ButtonState.Checked) == ButtonState.Checked)
			{
				// The check glyph is drawn 3 pixels inside the box on each side.
				rect.Inflate(-3, -3);
				NUIRenderer.DrawCheckGlyph(graphics, rect, glyphColor);
			}
		}
		else
		{
			NUIRenderer.DrawCheckBox(graphics, m_Palette, rect, state, hot);
		}
	}

	public override void DrawItem(Graphics graphics, NListBoxItem item)
	{
		base.DrawItem(graphics, item);
		// The separator is drawn after the base item, so it lies on top of it.
		if (item is SeparatorListItem)
		{
			SeparatorListItem separator = item as SeparatorListItem;
			separator.DrawSeparator(graphics);
		}
	}
}
