/*
 * An owner-drawn DataGridView that paints its own cell highlights, favourite entries and image
 * flags, and that treats every column as a SerializableTextColumn. Hover, focus and selection
 * changes all invalidate the control, because OnCellPainting chooses the highlight from the mouse
 * position and the cell state on each paint. Keyboard handling is limited to Up, Down, PageUp and
 * PageDown, and a mouse-down on a column whose IsVisibleInFilter is false is passed to the
 * cellMouseDown event instead of the grid. The pen, brush and images are created once and
 * recoloured as they are used.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Nevron.UI.WinForm.Controls;
using PCSWMM;

public class StyledGrid : ScrollableDataGridView
{
	private Image sharedImage;

	private Image unsharedImage;

	private Pen borderPen;

	private SolidBrush fillBrush;

	/// <summary>
	/// Raised in place of normal cell mouse-down handling for columns whose IsVisibleInFilter is
	/// false.
	/// </summary>
	private DataGridViewCellMouseEventHandler cellMouseDown;

	public void AddCellMouseDown(DataGridViewCellMouseEventHandler handler)
	{
		DataGridViewCellMouseEventHandler dataGridViewCellMouseEventHandler = this.cellMouseDown;
		DataGridViewCellMouseEventHandler dataGridViewCellMouseEventHandler2;
		do
		{
			dataGridViewCellMouseEventHandler2 = dataGridViewCellMouseEventHandler;
			DataGridViewCellMouseEventHandler value = (DataGridViewCellMouseEventHandler)Delegate.Combine(dataGridViewCellMouseEventHandler2, handler);
			dataGridViewCellMouseEventHandler = System.Threading.Interlocked.CompareExchange(ref this.cellMouseDown, value, dataGridViewCellMouseEventHandler2);
		}
		while (dataGridViewCellMouseEventHandler != dataGridViewCellMouseEventHandler2);
	}

	public void RemoveCellMouseDown(DataGridViewCellMouseEventHandler handler)
	{
		DataGridViewCellMouseEventHandler dataGridViewCellMouseEventHandler = this.cellMouseDown;
		DataGridViewCellMouseEventHandler dataGridViewCellMouseEventHandler2;
		do
		{
			dataGridViewCellMouseEventHandler2 = dataGridViewCellMouseEventHandler;
			DataGridViewCellMouseEventHandler value = (DataGridViewCellMouseEventHandler)Delegate.Remove(dataGridViewCellMouseEventHandler2, handler);
			dataGridViewCellMouseEventHandler = System.Threading.Interlocked.CompareExchange(ref this.cellMouseDown, value, dataGridViewCellMouseEventHandler2);
		}
		while (dataGridViewCellMouseEventHandler != dataGridViewCellMouseEventHandler2);
	}

	public StyledGrid()
	{
		SetStyle(ControlStyles.UserPaint, true);
		SetStyle(ControlStyles.AllPaintingInWmPaint, true);
		SetStyle(ControlStyles.OptimizedDoubleBuffer, true);
		UpdateStyles();
		this.sharedImage = PCSWMM.Properties.Resources.share16;
		// The star resource is cloned before it is turned grey, so the shared image stays in
		// colour.
		Bitmap bitmap = (Bitmap)PCSWMM.Properties.Resources.star.Clone();
		NUIRenderer.ToGrayScale(bitmap, 4);
		this.unsharedImage = bitmap;
		this.borderPen = new Pen(Color.Blue);
		this.fillBrush = new SolidBrush(Color.Blue);
	}

	protected override void OnCellMouseEnter(DataGridViewCellEventArgs e)
	{
		// Columns that are not editable get no hover handling: the base is skipped, so no
		// CellMouseEnter event is raised and nothing is repainted.
		if (e.ColumnIndex < 0 || !((SerializableTextColumn)base.Columns[e.ColumnIndex]).IsEditable)
		{
			return;
		}
		base.OnCellMouseEnter(e);
		this.Invalidate();
	}

	protected override void OnCellMouseLeave(DataGridViewCellEventArgs e)
	{
		if (e.ColumnIndex < 0 || !((SerializableTextColumn)base.Columns[e.ColumnIndex]).IsEditable)
		{
			return;
		}
		base.OnCellMouseLeave(e);
		this.Invalidate();
	}

	protected override void OnMouseLeave(EventArgs e)
	{
		base.OnMouseLeave(e);
		this.Invalidate();
	}

	protected override void OnGotFocus(EventArgs e)
	{
		base.OnGotFocus(e);
		this.Invalidate();
	}

	protected override void OnLostFocus(EventArgs e)
	{
		base.OnLostFocus(e);
		this.Invalidate();
	}

	protected override bool ProcessDataGridViewKey(KeyEventArgs e)
	{
		// Any other key is reported as not handled here, so the grid takes no built-in action for
		// Enter, Tab, Home and the like.
		if (e.KeyCode != Keys.Up && e.KeyCode != Keys.Down && e.KeyCode != Keys.PageUp && e.KeyCode != Keys.PageDown)
		{
			return false;
		}
		return base.ProcessDataGridViewKey(e);
	}

	protected override void OnSelectionChanged(EventArgs e)
	{
		base.OnSelectionChanged(e);
		this.Invalidate();
	}

	protected override void OnCellMouseDown(DataGridViewCellMouseEventArgs e)
	{
		// For these columns the base is skipped, so the click does not change the grid's
		// selection; the row header (column -1) goes to the base.
		if (e.ColumnIndex >= 0 && !((SerializableTextColumn)base.Columns[e.ColumnIndex]).IsVisibleInFilter)
		{
			if (this.cellMouseDown != null)
			{
				this.cellMouseDown(this, e);
			}
		}
		else
		{
			base.OnCellMouseDown(e);
			this.Invalidate();
		}
	}

	protected override void OnCellPainting(DataGridViewCellPaintingEventArgs e)
	{
		bool handled = false;
		Point mousePosition = Control.MousePosition;
		mousePosition = PointToClient(mousePosition);
		// Header cells (index -1) and indices out of range are left to default painting.
		if (e.ColumnIndex < base.Columns.Count && e.ColumnIndex >= 0)
		{
			if (e.RowIndex < base.Rows.Count && e.RowIndex >= 0)
			{
				SerializableTextColumn column = (SerializableTextColumn)base.Columns[e.ColumnIndex];
				// The state is compared for equality, so it must be exactly Displayed, Selected
				// and Visible; a cell with any further flag is not highlighted this way.
				if ((column.IsEditable && e.CellBounds.Contains(mousePosition)) || e.State == (DataGridViewElementStates.Displayed | DataGridViewElementStates.Selected | DataGridViewElementStates.Visible))
				{
					this.DrawHighlight(e);
					handled = true;
				}
				else if (e.Value is PCSWMM.BaseFavorite)
				{
					this.fillBrush.Color = base.BackgroundColor;
					e.Graphics.FillRectangle(this.fillBrush, e.CellBounds);
					handled = true;
				}
				// Multiline columns are always marked handled, and they draw an image instead of
				// text.
				if (column.IsMultiline)
				{
					this.DrawFlagImage(e, handled);
					handled = true;
				}
				else if (handled && e.Value != null)
				{
					string text = e.Value.ToString();
					if (!string.IsNullOrEmpty(text))
					{
						this.DrawCellText(e, text);
					}
				}
				if (handled)
				{
					e.Handled = true;
				}
				else
				{
					base.OnCellPainting(e);
				}
			}
		}
	}

	private void DrawCellText(DataGridViewCellPaintingEventArgs e, string text)
	{
		bool rightToLeft = false;
		Rectangle cellBounds = e.CellBounds;
		if (e.CellStyle.Padding != Padding.Empty)
		{
			if (rightToLeft)
			{
				cellBounds.Offset(e.CellStyle.Padding.Right, e.CellStyle.Padding.Top);
			}
			else
			{
				cellBounds.Offset(e.CellStyle.Padding.Left, e.CellStyle.Padding.Top);
			}
			cellBounds.Width -= e.CellStyle.Padding.Horizontal;
			cellBounds.Height -= e.CellStyle.Padding.Vertical;
		}
		// One pixel comes off the top and one off the bottom. For example, a 100 by 20 cell
		// without padding becomes 100 by 18, and is then narrowed to 96 starting one pixel to the
		// right.
		cellBounds.Y++;
		cellBounds.Height -= 2;
		if (cellBounds.Width - 2 - 2 <= 0 || cellBounds.Height <= 0 || string.IsNullOrEmpty(text))
		{
			return;
		}
		DataGridViewColumnHeaderCell headerCell = base.Columns[e.ColumnIndex].HeaderCell;
		cellBounds.Offset(1, 0);
		cellBounds.Width -= 4;
		Color windowText = NUIManager.Palette.WindowText;
		if (headerCell.OwningColumn != null && headerCell.OwningColumn.SortMode != DataGridViewColumnSortMode.NotSortable)
		{
			// Sortable columns reserve 19 pixels for the sort glyph, but only when the text fits
			// on one line in the narrower width and a glyph is showing. For example, 96 becomes
			// 77.
			int width = cellBounds.Width - 2 - 9 - 8;
			if (width > 0 && GroupedColumnHeaderGrid.MeasureTextHeight(base.ColumnHeadersDefaultCellStyle.Font, text, width, out var wrapped) <= cellBounds.Height && !wrapped)
			{
				if (headerCell.SortGlyphDirection != SortOrder.None)
				{
					cellBounds.Width -= 19;
				}
				if (rightToLeft)
				{
					cellBounds.X += 19;
				}
			}
		}
		TextFormatFlags textFormatFlags = GroupedColumnHeaderGrid.GetTextFormatFlags(rightToLeft, e.CellStyle.Alignment, e.CellStyle.WrapMode);
		if (GroupedColumnHeaderGrid.HasContentForegroundPart(e.PaintParts))
		{
			if ((textFormatFlags & TextFormatFlags.SingleLine) != 0)
			{
				// Long single-line text is cut off with an ellipsis instead of being clipped.
				textFormatFlags |= TextFormatFlags.EndEllipsis;
			}
			Rectangle bounds = cellBounds;
			TextRenderer.DrawText(e.Graphics, text, e.CellStyle.Font, bounds, windowText, textFormatFlags);
			if (e.Value is PCSWMM.BaseFavorite baseFavorite)
			{
				// A favourite's group name is drawn in the same bounds, using flags built with
				// right-to-left set; it is skipped when it is empty or equals
				// FormMain.HelpCaption().
				text = baseFavorite.Group.GroupString;
				if (text != FormMain.HelpCaption() && !string.IsNullOrEmpty(text))
				{
					textFormatFlags = GroupedColumnHeaderGrid.GetTextFormatFlags(true, e.CellStyle.Alignment, e.CellStyle.WrapMode);
					if ((textFormatFlags & TextFormatFlags.SingleLine) != 0)
					{
						textFormatFlags |= TextFormatFlags.EndEllipsis;
					}
					TextRenderer.DrawText(e.Graphics, text, e.CellStyle.Font, bounds, windowText, textFormatFlags);
				}
			}
		}
	}

	private void DrawFlagImage(DataGridViewCellPaintingEventArgs e, bool backgroundPainted)
	{
		// Values that are not bool draw nothing.
		if (!(e.Value is bool))
		{
			return;
		}
		Rectangle cellBounds = e.CellBounds;
		Image image;
		if ((bool)e.Value)
		{
			image = this.sharedImage;
		}
		else
		{
			image = this.unsharedImage;
		}
		if (!backgroundPainted)
		{
			this.fillBrush.Color = base.BackgroundColor;
			e.Graphics.FillRectangle(this.fillBrush, cellBounds);
		}
		// The image is centred; for example, a 16-pixel image in a 40-pixel cell is placed 12
		// pixels in.
		int x = cellBounds.X + (cellBounds.Width - image.Width) / 2;
		int y = cellBounds.Y + (cellBounds.Height - image.Height) / 2;
		e.Graphics.DrawImage(image, x, y);
	}

	private void DrawHighlight(DataGridViewCellPaintingEventArgs e)
	{
		Rectangle cellBounds = e.CellBounds;
		NPalette palette = NUIManager.Palette;
		// A vertical gradient; a cell whose state is exactly Selected gets the colours reversed
		// (dark to light).
		float angle = 90f;
		this.fillBrush.Color = palette.HighlightText;
		Color color;
		Color color2;
		if (e.State == DataGridViewElementStates.Selected)
		{
			color2 = palette.HighlightLight;
			color = palette.HighlightDark;
		}
		else
		{
			color = palette.HighlightLight;
			color2 = palette.HighlightDark;
		}
		// Moved up and left by one pixel so the border lies over the grid lines.
		cellBounds.Offset(-1, -1);
		NUIRenderer.Fill(e.Graphics, cellBounds, angle, color, color2, palette.BlendStyle, RoundingStyle.Circle);
		this.borderPen.Color = palette.ControlBorder;
		e.Graphics.DrawRectangle(this.borderPen, cellBounds);
	}
}
