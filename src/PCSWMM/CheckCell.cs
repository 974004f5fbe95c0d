/*
 * Draws a grid cell as a check box followed by a text label. Both the checked state and the label
 * come from a LinkEntry stored in the cell's Tag, not from the cell value. Cells without such a
 * Tag get only the background and border. Moving the mouse onto or off the cell repaints it.
 */
using System.Drawing;
using System.Windows.Forms;
using System.Windows.Forms.VisualStyles;
using Nevron.UI.WinForm.Controls;

namespace PCSWMM;

internal class CheckCell : DataGridViewCell
{
	public CheckCell()
	{
		base.ValueType = typeof(object);
	}

	protected override void Paint(Graphics graphics, Rectangle clipBounds, Rectangle cellBounds, int rowIndex, DataGridViewElementStates elementState, object value, object formattedValue, string errorText, DataGridViewCellStyle cellStyle, DataGridViewAdvancedBorderStyle advancedBorderStyle, DataGridViewPaintParts paintParts)
	{
		// Every row except the last drops its bottom border, so a column of stacked cells reads as
		// one continuous box.
		if (rowIndex < base.DataGridView.Rows.Count - 1)
		{
			advancedBorderStyle.Bottom = DataGridViewAdvancedCellBorderStyle.None;
		}
		PaintBorder(graphics, clipBounds, cellBounds, cellStyle, advancedBorderStyle);
		try
		{
			// The inner area is the cell bounds shifted past the left and top border widths and
			// shrunk by the right and bottom widths, then filled with the main form's color_3.
			Rectangle rectangle = cellBounds;
			Rectangle rectangle2 = BorderWidths(advancedBorderStyle);
			rectangle.Offset(rectangle2.X, rectangle2.Y);
			rectangle.Width -= rectangle2.Right;
			rectangle.Height -= rectangle2.Bottom;
			using (SolidBrush brush = new SolidBrush(global::AppContext.MainForm.color_3))
			{
				graphics.FillRectangle(brush, rectangle);
			}
			LinkEntry entry = null;
			if (base.DataGridView.Rows[rowIndex].Cells[base.ColumnIndex].Tag is LinkEntry)
			{
				entry = (LinkEntry)base.DataGridView.Rows[rowIndex].Cells[base.ColumnIndex].Tag;
			}
			if (entry == null)
			{
				return;
			}
			if (cellStyle.Padding != Padding.Empty)
			{
				if (base.DataGridView.RightToLeft == RightToLeft.Yes)
				{
					rectangle.Offset(cellStyle.Padding.Right, cellStyle.Padding.Top);
				}
				else
				{
					rectangle.Offset(cellStyle.Padding.Left, cellStyle.Padding.Top);
				}
				rectangle.Width -= cellStyle.Padding.Horizontal;
				rectangle.Height -= cellStyle.Padding.Vertical;
			}
			rectangle.Inflate(-2, -2);
			CheckBoxState state = CheckBoxState.UncheckedNormal;
			Size size;
			// Without visual styles the glyph is a square of twice the 3D border width plus 9; a
			// 2-pixel border gives 13 by 13.
			if (Application.RenderWithVisualStyles)
			{
				size = CheckBoxRenderer.GetGlyphSize(graphics, state);
			}
			else
			{
				int num = SystemInformation.Border3DSize.Width * 2 + 9;
				size = new Size(num, num);
			}
			// The glyph is centred vertically and sits 5 pixels further right than its top gap.
			// For example, a 22-pixel-high cell and a 13-pixel glyph give offset 4, which places
			// the box at X+9, Y+4.
			int offset = (cellBounds.Height - size.Height) / 2;
			int glyphX = cellBounds.X + offset + 5;
			int glyphY = cellBounds.Y + offset;
			Rectangle rectangle3 = new Rectangle(glyphX, glyphY, size.Width, size.Height);
			using (Pen pen = new Pen(NUIManager.Palette.ControlBorder))
			{
				graphics.DrawRectangle(pen, rectangle3);
				if (entry.IsChecked)
				{
					Rectangle rectangle4 = rectangle3;
					// The tick is drawn 3 pixels inside the box outline, and only for checked
					// entries.
					rectangle4.Inflate(-3, -3);
					NUIRenderer.DrawCheckGlyph(graphics, rectangle4, NUIManager.Palette.ControlText);
				}
			}
			using SolidBrush brush2 = new SolidBrush(NUIManager.Palette.ControlText);
			// Label text starts 3 pixels right of the box and is centred vertically on the font
			// height. It is clipped to the cell so long labels don't spill into neighbouring
			// cells.
			graphics.SetClip(cellBounds);
			graphics.DrawString(global::GigaChart.FormatLabel(entry.Category, entry.Value), base.DataGridView.Font, brush2, rectangle3.Right + 3, cellBounds.Y + (cellBounds.Height - base.DataGridView.Font.Height) / 2);
			graphics.ResetClip();
		}
		catch (System.Exception ex)
		{
			// Paint errors are written to the console rather than propagating out of the grid's
			// paint cycle.
			System.Console.Write(ex);
		}
	}

	protected override void OnMouseEnter(int rowIndex)
	{
		if (base.DataGridView != null)
		{
			base.DataGridView.InvalidateCell(base.ColumnIndex, rowIndex);
			base.OnMouseEnter(rowIndex);
		}
	}

	protected override void OnMouseLeave(int rowIndex)
	{
		base.OnMouseLeave(rowIndex);
		if (base.DataGridView != null)
		{
			base.DataGridView.InvalidateCell(base.ColumnIndex, rowIndex);
		}
	}
}
