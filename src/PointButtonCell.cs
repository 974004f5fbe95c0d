/*
 * Grid button cell that paints an icon for the point type in the scenario's tab colour whenever
 * its value is a PointType; other values get the stock button. The icon is built once per cell and
 * cached in the cell's Tag. The row's Tag must hold a ProjectScenario to supply the colour. Hover
 * highlighting is decided at paint time from the pointer position, and OnMouseMove repaints the
 * cell only when the pointer enters or leaves the icon bounds, which it tracks in a flag shared by
 * every instance.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Gigasoft.ProEssentials.Enums;
using Gigasoft.ProEssentials.Properties;
using System.ComponentModel.Design;
using Gigasoft.ProEssentials;
using Nevron.UI.WinForm.Controls;

public class PointButtonCell : DataGridViewButtonCell
{
	private static bool mouseOverButton = false;

	protected override void Paint(Graphics graphics, Rectangle clipBounds, Rectangle cellBounds, int rowIndex, DataGridViewElementStates elementState, object value, object formattedValue, string errorText, DataGridViewCellStyle cellStyle, DataGridViewAdvancedBorderStyle advancedBorderStyle, DataGridViewPaintParts paintParts)
	{
		if (value is Gigasoft.ProEssentials.Enums.PointType)
		{
			// Only the cell bounds and row are passed on, and the painter reads the value back
			// from the cell itself.
			PaintPointButton(graphics, cellBounds, rowIndex);
		}
		else
		{
			base.Paint(graphics, clipBounds, cellBounds, rowIndex, elementState, value, formattedValue, errorText, cellStyle, advancedBorderStyle, paintParts);
		}
	}

	private void PaintPointButton(Graphics graphics, Rectangle cellBounds, int rowIndex)
	{
		Rectangle rect = cellBounds;
		try
		{
			Pen pen = new Pen(NUIManager.Palette.Border);
			rect.Y -= 1;
			rect.X -= 1;
			using (SolidBrush solidBrush = new SolidBrush(Color.White))
			{
				graphics.FillRectangle(solidBrush, rect);
			}
			graphics.DrawRectangle(pen, rect);
			ProjectScenario scenario = (ProjectScenario)base.DataGridView.Rows[rowIndex].Tag;
			DataGridViewCell dataGridViewCell = base.DataGridView.Rows[rowIndex].Cells[base.ColumnIndex];
			Gigasoft.ProEssentials.Enums.PointType pointType = (Gigasoft.ProEssentials.Enums.PointType)dataGridViewCell.Value;
			Image image;
			// Once an icon sits in the Tag it is reused as is on every later paint.
			if (dataGridViewCell.Tag is Image)
			{
				image = (Image)dataGridViewCell.Tag;
			}
			else
			{
				// The icon side is the cell height less 6, which leaves a 3-pixel margin, so a
				// 22-pixel-high cell gets a 16-pixel icon.
				image = ScenarioProperties.CreatePointTypeIcon(pointType, scenario.TabColor, rect.Height - 6);
				dataGridViewCell.Tag = image;
			}
			Rectangle srcRect = new Rectangle(0, 0, image.Width, image.Height);
			// The icon is centred horizontally and placed 3 pixels below the top of the shifted
			// box.
			Rectangle rectangle = new Rectangle(rect.X + (rect.Width - srcRect.Width) / 2, rect.Y + 3, image.Width, image.Height);
			Point position = Control.MousePosition;
			position = base.DataGridView.PointToClient(position);
			if (rectangle.Contains(position))
			{
				using (SolidBrush brush = new SolidBrush(NUIManager.Palette.Highlight))
				{
					graphics.FillRectangle(brush, rectangle);
				}
				graphics.DrawRectangle(pen, rectangle);
			}
			graphics.DrawImage(image, rectangle, srcRect, GraphicsUnit.Pixel);
		}
		catch (Exception ex)
		{
			Console.Write("Error in TBaseGrid.paintPoint:" + ex.Message);
		}
	}

	internal Rectangle GetPointButtonBounds(int rowIndex)
	{
		Rectangle contentBounds = GetContentBounds(rowIndex);
		int size = contentBounds.Height - 6;
		// Mirrors the icon placement in PaintPointButton so that the hover test matches what is
		// drawn; a 40x22 content area at (0,0) gives (12,3,16,16).
		return new Rectangle(contentBounds.X + (contentBounds.Width - size) / 2, contentBounds.Y + 3, size, size);
	}

	protected override void OnMouseMove(DataGridViewCellMouseEventArgs e)
	{
		if (base.DataGridView != null)
		{
			bool wasOver = mouseOverButton;
			mouseOverButton = GetPointButtonBounds(e.RowIndex).Contains(e.X, e.Y);
			if (wasOver != mouseOverButton)
			{
				base.DataGridView.InvalidateCell(base.ColumnIndex, e.RowIndex);
			}
			base.OnMouseMove(e);
		}
	}
}
