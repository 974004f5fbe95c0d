/*
 * Grid button cell that paints a colour swatch instead of a button, and copies the colour as text
 * to the clipboard, whenever its value is a Color; any other value gets the stock button cell
 * behaviour. Paint passes Color values to PaintColorButton, which tests the pointer position
 * itself while drawing. OnMouseMove only repaints the cell when the pointer crosses into or out of
 * the swatch area. The hover flag is static, so every instance of this cell type shares it.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Gigasoft.ProEssentials.Enums;
using Gigasoft.ProEssentials.Properties;
using System.ComponentModel.Design;
using Gigasoft.ProEssentials;
using Nevron.UI.WinForm.Controls;

public class ColorButtonCell : DataGridViewButtonCell
{
	/// <summary>
	/// Holds the result of the last hover test, so that OnMouseMove can tell when the pointer has
	/// changed sides.
	/// </summary>
	private static bool mouseOverButton = false;

	protected override object GetClipboardContent(int rowIndex, bool firstCell, bool lastCell, bool inFirstRow, bool inLastRow, string format)
	{
		object obj = GetValue(rowIndex);
		if (obj is Color)
		{
			Color color = (Color)obj;
			// The colour is copied as its HTML form, wrapped in table markup for the HTML format,
			// otherwise followed by a line break after the last cell of a row but the last, or the
			// separator for the requested format, comma for CSV and tab otherwise.
			bool flag = string.Equals(format, DataFormats.CommaSeparatedValue, StringComparison.OrdinalIgnoreCase);
			// ToHtml gives a known colour's name, such as Red, and a hex form for other colours,
			// so Color.FromArgb(255, 0, 0) copies as #FF0000.
			string text = ColorTranslator.ToHtml(color);
			if (string.Equals(format, DataFormats.Html, StringComparison.OrdinalIgnoreCase))
			{
				// In the first cell of the first row this gives <TABLE><TR><TD>#FF0000</TD>, and
				// the last cell of the last row closes with </TR></TABLE>.
				text = (firstCell ? ((inFirstRow ? "<TABLE>" : "") + "<TR>") : "") + "<TD>" + text + "</TD>" + (lastCell ? ("</TR>" + (inLastRow ? "</TABLE>" : "")) : "");
			}
			else if (lastCell)
			{
				if (!inLastRow)
				{
					text += "\r\n";
				}
			}
			else if (flag)
			{
				text += ",";
			}
			else
			{
				text += "\t";
			}
			return text;
		}
		return base.GetClipboardContent(rowIndex, firstCell, lastCell, inFirstRow, inLastRow, format);
	}

	protected override void Paint(Graphics graphics, Rectangle clipBounds, Rectangle cellBounds, int rowIndex, DataGridViewElementStates elementState, object value, object formattedValue, string errorText, DataGridViewCellStyle cellStyle, DataGridViewAdvancedBorderStyle advancedBorderStyle, DataGridViewPaintParts paintParts)
	{
		if (value is Color)
		{
			// Only the cell bounds and the value are used; clip bounds, style and paint parts are
			// ignored for swatches.
			PaintColorButton(graphics, cellBounds, value);
		}
		else
		{
			base.Paint(graphics, clipBounds, cellBounds, rowIndex, elementState, value, formattedValue, errorText, cellStyle, advancedBorderStyle, paintParts);
		}
	}

	/// <summary>
	/// Draws three nested layers: a white boxed background, a hover fill inset 3 pixels, and the
	/// swatch inset 6 pixels. A 100x20 cell at (0,0) in column 1 gives a box at (-1,-1,100,20), a
	/// hover area at (2,2,94,14) and a swatch at (5,5,88,8).
	/// </summary>
	private void PaintColorButton(Graphics graphics, Rectangle bounds, object value)
	{
		Rectangle rect = bounds;
		try
		{
			Color color;
			Pen pen = new Pen(NUIManager.Palette.ControlBorder);
			rect.Y -= 1;
			// Cells after the first move one pixel left to overlap the neighbour's border, while
			// the first column is narrowed by one pixel instead.
			if (base.ColumnIndex > 0)
			{
				rect.X--;
			}
			else
			{
				rect.Width -= 1;
			}
			using (SolidBrush solidBrush = new SolidBrush(Color.White))
			{
				graphics.FillRectangle(solidBrush, rect);
			}
			graphics.DrawRectangle(pen, rect);
			rect.Inflate(-3, -3);
			Point position = Control.MousePosition;
			position = base.DataGridView.PointToClient(position);
			if (rect.Contains(position))
			{
				using (SolidBrush brush = new SolidBrush(NUIManager.Palette.Highlight))
				{
					graphics.FillRectangle(brush, rect);
				}
				graphics.DrawRectangle(pen, rect);
			}
			rect.Inflate(-3, -3);
			color = (Color)value;
			if (!base.DataGridView.Enabled)
			{
				color = NUIManager.Palette.ControlCI.GetGrayed(-30);
			}
			using (SolidBrush brush2 = new SolidBrush(color))
			{
				graphics.FillRectangle(brush2, rect);
			}
			graphics.DrawRectangle(pen, rect);
			rect.Inflate(3, 3);
			DataGridViewSelectedRowCollection selectedRows = base.DataGridView.SelectedRows;
			// The dotted outline marks the cell only when its row is the single selected row.
			if (selectedRows != null && selectedRows.Count == 1 && selectedRows[0].Index == base.RowIndex)
			{
				pen.DashStyle = System.Drawing.Drawing2D.DashStyle.Dot;
				graphics.DrawRectangle(pen, rect);
			}
		}
		catch (Exception ex)
		{
			Console.Write("Error in TBaseGrid.cs TColorCell.paintColorButton:" + ex.Message);
		}
	}

	private Rectangle GetColorButtonBounds(int rowIndex)
	{
		Rectangle contentBounds = GetContentBounds(rowIndex);
		contentBounds.Inflate(-3, -3);
		return contentBounds;
	}

	protected override void OnMouseMove(DataGridViewCellMouseEventArgs e)
	{
		if (base.DataGridView != null)
		{
			bool flag = mouseOverButton;
			// Repainting only on a change avoids invalidating the cell on every mouse move.
			mouseOverButton = GetColorButtonBounds(e.RowIndex).Contains(e.X, e.Y);
			if (flag != mouseOverButton)
			{
				base.DataGridView.InvalidateCell(base.ColumnIndex, e.RowIndex);
			}
			base.OnMouseMove(e);
		}
	}
}
