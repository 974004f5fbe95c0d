/*
 * Reorders the rows of a details-view list through OLE drag and drop, showing a rendered text
 * image through native image-list drag calls and a dashed line where the row will land. ItemDrag
 * renders the image, begins the native drag and blocks inside DoDragDrop. During that call,
 * DragEnter and DragOver move the image, track the hovered row, draw the line and set the effect,
 * while the timer scrolls near the edges. DragDrop computes the slot with GetDropIndex, moves the
 * row and raises ItemDropped. DragDisabled suppresses all of this, and CanStartDrag and CanDropOn
 * are override points that allow everything by default.
 */
using Nevron.UI.WinForm.Controls;
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

internal class DragReorderListView : NListView
{
	public delegate void ItemDroppedHandler(object sender, ItemDroppedEventArgs e);

	private Timer playTimer;

	private ListViewItem dragItem;

	/// <summary>
	/// The row last hovered during the drag; a change of row triggers a repaint that clears the old
	/// line.
	/// </summary>
	private ListViewItem lastHoverItem;

	private Point mouseDownLocation;

	private ImageList dragImageList;

	/// <summary>
	/// The area of the dashed line drawn last, invalidated when the line moves to another Y.
	/// </summary>
	private Rectangle lastLineRect;

	private bool lineDrawn;

	internal bool DragDisabled { get; set; }

	public event ItemDroppedHandler ItemDropped;

	protected virtual void OnItemDropped(ItemDroppedEventArgs e)
	{
		ItemDropped?.Invoke(this, e);
	}

	public DragReorderListView()
	{
		playTimer = new Timer();
		// Every 10 ms tick may scroll the list by one row during a drag.
		playTimer.Interval = 10;
		playTimer.Tick += playTimer_Tick;
		AllowDrop = true;
		dragImageList = new ImageList();
		base.ItemDrag += DragReorderListView_ItemDrag;
		base.DragEnter += DragReorderListView_DragEnter;
		base.DragLeave += DragReorderListView_DragLeave;
		base.DragOver += DragReorderListView_DragOver;
		base.DragDrop += DragReorderListView_DragDrop;
		base.GiveFeedback += DragReorderListView_GiveFeedback;
		base.StateImageList = new ImageList();
		base.StateImageList.ImageSize = new Size(2, 22);
		View = View.Details;
		base.FullRowSelect = true;
		base.LabelWrap = false;
		MultiSelect = false;
	}

	protected virtual bool CanStartDrag(ListViewItem item)
	{
		return true;
	}

	protected virtual bool CanDropOn(ListViewItem target, ListViewItem dragged)
	{
		return true;
	}

	/// <summary>
	/// For a move, replaces the drag cursor with the default arrow, since the image list already
	/// draws the dragged row.
	/// </summary>
	private void DragReorderListView_GiveFeedback(object sender, GiveFeedbackEventArgs e)
	{
		if (e.Effect == DragDropEffects.Move)
		{
			e.UseDefaultCursors = false;
			Cursor = Cursors.Default;
		}
		else
		{
			e.UseDefaultCursors = true;
		}
	}

	private void DragReorderListView_DragDrop(object sender, DragEventArgs e)
	{
		// The drag image is hidden and the timer stopped before any check, so both are cleared
		// even when the drop is rejected.
		NativeMethods.ImageList_DragLeave(base.Handle);
		playTimer.Enabled = false;
		if (DragDisabled)
		{
			return;
		}
		Point point = PointToClient(new Point(e.X, e.Y));
		ListViewItem itemAt = GetItemAt(point.X, point.Y);
		// A drop below all rows counts as a drop on the last row. A drop in the remaining empty
		// area, or on the last row when that row is the one dragged, is ignored.
		if (itemAt == null && base.Items.Count > 0)
		{
			ListViewItem lastItem = base.Items[base.Items.Count - 1];
			if (point.Y < lastItem.Bounds.Bottom || lastItem == dragItem)
			{
				return;
			}
			itemAt = lastItem;
		}
		// Drops onto the dragged row itself, or with a non-move effect such as a file copy, do
		// nothing.
		if (!CanDropOn(itemAt, dragItem) || dragItem == itemAt || e.Effect != DragDropEffects.Move)
		{
			return;
		}
		int index = GetDropIndex(out int lineY, out bool atEnd);
		if (TryCustomDrop(dragItem, index, itemAt, atEnd))
		{
			dragItem.Selected = true;
			dragItem = null;
			Focus();
			return;
		}
		if (dragItem != null && dragItem.Index != index)
		{
			ItemDroppedEventArgs eventArgs = new ItemDroppedEventArgs(dragItem);
			if (atEnd)
			{
				dragItem.Remove();
				eventArgs.NewIndex = base.Items.Count;
				base.Items.Add(dragItem);
			}
			else
			{
				// As in the list box, slots after the row shift down by one once it is removed.
				// Example: a row at 1 dropped at slot 4 is inserted at 3.
				if (dragItem.Index < index)
				{
					index--;
				}
				dragItem.Remove();
				// A slot beyond the shortened list appends the row.
				if (index < base.Items.Count)
				{
					eventArgs.NewIndex = index;
					base.Items.Insert(index, dragItem);
				}
				else
				{
					eventArgs.NewIndex = base.Items.Count;
					base.Items.Add(dragItem);
				}
			}
			// OldIndex was captured when the event args were built, before the row was removed.
			dragItem.Selected = true;
			dragItem = null;
			OnItemDropped(eventArgs);
			Focus();
		}
	}

	private bool TryCustomDrop(ListViewItem item, int index, ListViewItem target, bool atEnd)
	{
		return false;
	}

	/// <summary>
	/// Sets the effect on each move: Move over rows, Copy only for file drops onto an empty list,
	/// otherwise None.
	/// </summary>
	private void DragReorderListView_DragOver(object sender, DragEventArgs e)
	{
		if (DragDisabled)
		{
			e.Effect = DragDropEffects.None;
			return;
		}
		Point point = PointToClient(new Point(e.X, e.Y));
		NativeMethods.ImageList_DragMove(point.X, point.Y);
		ListViewItem itemAt = GetItemAt(point.X, point.Y);
		if (itemAt == null && base.Items.Count > 0)
		{
			ListViewItem lastItem = base.Items[base.Items.Count - 1];
			if (point.Y < lastItem.Bounds.Bottom || lastItem == dragItem)
			{
				e.Effect = DragDropEffects.None;
				return;
			}
			itemAt = lastItem;
		}
		if (!CanDropOn(itemAt, dragItem))
		{
			e.Effect = DragDropEffects.None;
			return;
		}
		if (itemAt == null)
		{
			if (e.Data.GetDataPresent(DataFormats.FileDrop))
			{
				e.Effect = DragDropEffects.Copy;
			}
			else
			{
				e.Effect = DragDropEffects.None;
			}
		}
		else
		{
			e.Effect = DragDropEffects.Move;
			// The drag image is hidden during Refresh so the repaint does not leave image traces;
			// this happens only when the hovered row changes.
			if ((object)lastHoverItem != (object)itemAt)
			{
				NativeMethods.ImageList_DragShowNolock(false);
				Refresh();
				NativeMethods.ImageList_DragShowNolock(true);
				lastHoverItem = itemAt;
			}
			DrawDropLine();
		}
	}

	/// <summary>
	/// Draws straight onto the window's device context rather than in OnPaint, so the next Refresh
	/// erases it. No line is drawn when the slot is the row's own position or the slot right after
	/// it, because neither would move the row.
	/// </summary>
	private void DrawDropLine()
	{
		try
		{
			if (Control.MouseButtons != MouseButtons.Left || dragItem == null || !Focused)
			{
				return;
			}
			int index = GetDropIndex(out int lineY, out bool atEnd);
			if (index == dragItem.Index)
			{
				return;
			}
			if (index == dragItem.Index + 1 && !atEnd)
			{
				return;
			}
			int left = 2;
			using (Graphics graphics = Graphics.FromHwnd(base.Handle))
			using (Pen p = new Pen(NUIManager.Palette.ControlBorder))
			{
				p.DashStyle = DashStyle.Dash;
				graphics.DrawLine(p, 2, lineY, base.Width - 2, lineY);
			}
			// The old line is invalidated only when the new line is at a different Y.
			if (lineDrawn && lastLineRect.Y != lineY - 1)
			{
				Invalidate(lastLineRect);
				lineDrawn = false;
			}
			lastLineRect = new Rectangle(left - 1, lineY - 1, base.Width, 3);
			lineDrawn = true;
		}
		catch (Exception ex)
		{
			Console.Write(ex.ToString());
		}
	}

	private void DragReorderListView_DragLeave(object sender, EventArgs e)
	{
		NativeMethods.ImageList_DragLeave(base.Handle);
		playTimer.Enabled = false;
	}

	private void DragReorderListView_DragEnter(object sender, DragEventArgs e)
	{
		if (!DragDisabled)
		{
			e.Effect = e.AllowedEffect;
			Point mousePosition = Control.MousePosition;
			mousePosition = PointToClient(mousePosition);
			NativeMethods.ImageList_DragEnter(base.Handle, mousePosition.X, mousePosition.Y);
			playTimer.Enabled = true;
		}
	}

	/// <summary>
	/// Builds a drag image from the row text on a translucent grey bitmap. Its width is the row
	/// width minus 6, capped at 256; for example, a 400 px row gives 256. It then begins the native
	/// drag.
	/// </summary>
	private void DragReorderListView_ItemDrag(object sender, ItemDragEventArgs e)
	{
		if (DragDisabled)
		{
			return;
		}
		if (e.Button == MouseButtons.Left && e.Item != null)
		{
			ListViewItem listViewItem = (ListViewItem)e.Item;
			listViewItem.Selected = true;
			if (CanStartDrag(listViewItem))
			{
				dragItem = listViewItem;
				playTimer.Enabled = true;
				int imageWidth = dragItem.Bounds.Width - 6;
				if (imageWidth > 256)
				{
					imageWidth = 256;
				}
				dragImageList.Images.Clear();
				dragImageList.ImageSize = new Size(imageWidth, dragItem.Bounds.Height);
				Bitmap bitmap = new Bitmap(imageWidth, dragItem.Bounds.Height);
				Graphics graphics = Graphics.FromImage(bitmap);
				Color color = Color.FromArgb(222, 128, 128, 128);
				graphics.Clear(color);
				graphics.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAliasGridFit;
				int textY = (bitmap.Height - Font.Height) / 2;
				if (textY < 1)
				{
					textY = 1;
				}
				graphics.DrawString(dragItem.Text, Font, new SolidBrush(Color.White), 2f, textY);
				dragImageList.Images.Add(bitmap);
				// The hotspot keeps the image aligned with the point where the row was grabbed,
				// using the press point saved in OnMouseDown.
				int hotspotX = mouseDownLocation.X - dragItem.Bounds.Left - 6;
				int hotspotY = mouseDownLocation.Y - dragItem.Bounds.Top;
				if (NativeMethods.ImageList_BeginDrag(dragImageList.Handle, 0, hotspotX, hotspotY))
				{
					// DoDragDrop blocks until drop or cancel; the native drag ends, the timer
					// stops and the control repaints afterwards.
					DoDragDrop(bitmap, DragDropEffects.Move);
					NativeMethods.ImageList_EndDrag();
				}
			}
			else
			{
				dragItem = null;
			}
		}
		else
		{
			dragItem = null;
		}
		playTimer.Enabled = false;
		Invalidate();
	}

	/// <summary>
	/// Scrolls one row when the pointer is within one row height of the top or bottom edge, taking
	/// the first row's height for every row.
	/// </summary>
	private void playTimer_Tick(object sender, EventArgs e)
	{
		if (Control.MouseButtons != MouseButtons.Left)
		{
			playTimer.Enabled = false;
			return;
		}
		if (base.Items == null || base.Items.Count == 0)
		{
			playTimer.Enabled = false;
			return;
		}
		ListViewItem topItem = base.TopItem;
		if (topItem == null)
		{
			return;
		}
		int index = topItem.Index;
		int height = base.Items[0].Bounds.Height;
		Point mousePosition = Control.MousePosition;
		mousePosition = PointToClient(mousePosition);
		if (mousePosition.Y < height)
		{
			if (index > 0)
			{
				NativeMethods.ImageList_DragShowNolock(false);
				base.TopItem = base.Items[index - 1];
				NativeMethods.ImageList_DragShowNolock(true);
			}
		}
		else
		{
			if (mousePosition.Y <= base.Height - height)
			{
				return;
			}
			// Example: Height 220 and rows 22 px give 10 visible rows, so scrolling down happens
			// only while top index + 10 is less than Count.
			int visibleCount = base.Height / height;
			if (index + visibleCount < base.Items.Count)
			{
				NativeMethods.ImageList_DragShowNolock(false);
				base.TopItem = base.Items[index + 1];
				NativeMethods.ImageList_DragShowNolock(true);
			}
		}
	}

	/// <summary>
	/// Remembers the row under the pointer and the press point for the drag hotspot.
	/// </summary>
	protected override void OnMouseDown(MouseEventArgs e)
	{
		base.OnMouseDown(e);
		dragItem = GetItemAt(e.X, e.Y);
		mouseDownLocation = e.Location;
	}

	/// <summary>
	/// Returns the insertion slot from 0 to Count, or -1 with fewer than two items. The upper half
	/// of a row gives the slot before it with the line at its top, and the lower half gives the
	/// slot after it with the line at its bottom. Example: with 22 px rows, 8 px into row 3 gives 3
	/// and 15 px gives 4. Off the rows, the top half-row gives 0; anything else gives Count, with
	/// atEnd set only below the last row.
	/// </summary>
	private int GetDropIndex(out int lineY, out bool atEnd)
	{
		int result = -1;
		lineY = 0;
		atEnd = false;
		if (base.Items.Count > 1)
		{
			int height = base.Items[0].Bounds.Height;
			Point mousePosition = Control.MousePosition;
			mousePosition = PointToClient(mousePosition);
			ListViewItem itemAt = GetItemAt(mousePosition.X, mousePosition.Y);
			if (itemAt == null)
			{
				if (mousePosition.Y < height / 2)
				{
					result = 0;
				}
				else
				{
					ListViewItem lastItem = base.Items[base.Items.Count - 1];
					if (mousePosition.Y > lastItem.Bounds.Bottom)
					{
						atEnd = true;
						lineY = lastItem.Bounds.Bottom;
						return base.Items.Count;
					}
					lineY = base.Height - 6;
					return base.Items.Count;
				}
			}
			else if (mousePosition.Y < itemAt.Bounds.Top + height / 2)
			{
				result = itemAt.Index;
				lineY = itemAt.Bounds.Top;
			}
			else
			{
				result = itemAt.Index + 1;
				lineY = itemAt.Bounds.Bottom;
			}
		}
		return result;
	}
}
