/*
 * Lets the user reorder list box items by dragging with the left button, drawing a translucent
 * copy of the dragged item and a dashed insertion line. Mouse down records the selected item and
 * the start point. Mouse move starts the auto-scroll timer, marks the drag as real once the
 * pointer has moved nearly one item height, and repaints. OnPaint asks GetDropIndex for a slot and
 * stores it in targetIndex when allowed. Mouse up reads targetIndex, moves the item and raises
 * ItemMoved. Items below PinnedCount can neither be dragged nor receive a drop.
 */
using Nevron.UI.WinForm.Controls;
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

internal class DragReorderListBox : ThemedListBox
{
	public delegate void ItemMovedHandler(object sender, ItemMovedEventArgs e);

	private Timer playTimer;

	private NListBoxItem dragItem;

	private bool dragMoved;

	private Point mouseDownLocation;

	/// <summary>
	/// The last slot accepted while painting; the drop in OnMouseUp uses this value, not the
	/// pointer position at release.
	/// </summary>
	private int targetIndex;

	/// <summary>
	/// The number of leading items that stay fixed; zero or less turns pinning off.
	/// </summary>
	internal int PinnedCount { get; set; }

	public event ItemMovedHandler ItemMoved;

	protected virtual void OnItemMoved(ItemMovedEventArgs e)
	{
		ItemMoved?.Invoke(this, e);
	}

	public DragReorderListBox()
	{
		playTimer = new Timer();
		// Every 20 ms tick may scroll the list by one row during a drag.
		playTimer.Interval = 20;
		playTimer.Tick += playTimer_Tick;
	}

	protected override void WndProc(ref Message m)
	{
		// For message 512 the base handler is skipped, and OnMouseMove is raised with the cursor
		// position and buttons read directly from Control.
		if (m.Msg == 512)
		{
			Point mousePosition = Control.MousePosition;
			mousePosition = PointToClient(mousePosition);
			MouseEventArgs mouseEventArgs = new MouseEventArgs(Control.MouseButtons, 0, mousePosition.X, mousePosition.Y, 1);
			OnMouseMove(mouseEventArgs);
		}
		else
		{
			base.WndProc(ref m);
		}
	}

	/// <summary>
	/// While the left button is held, scrolls one row per tick if the pointer is within half an
	/// item height of the top or bottom edge. The timer stops itself once the button is released.
	/// </summary>
	private void playTimer_Tick(object sender, EventArgs e)
	{
		if (Control.MouseButtons != MouseButtons.Left)
		{
			playTimer.Enabled = false;
			return;
		}
		Point mousePosition = Control.MousePosition;
		mousePosition = PointToClient(mousePosition);
		if (mousePosition.Y < base.ItemHeight / 2)
		{
			int newTop = base.TopIndex - 1;
			if (newTop < 0)
			{
				newTop = 0;
			}
			if (newTop != base.TopIndex)
			{
				base.TopIndex = newTop;
				Invalidate();
			}
		}
		else
		{
			if (mousePosition.Y <= base.Height - base.ItemHeight / 2)
			{
				return;
			}
			int newTop = base.TopIndex + 1;
			// Example: 10 items, Height 100 and ItemHeight 20 give a maximum top of 10 - 5 + 1 =
			// 6.
			int maxTop = base.Items.Count - base.Height / base.ItemHeight + 1;
			if (newTop > maxTop)
			{
				newTop = maxTop;
			}
			if (newTop != base.TopIndex)
			{
				base.TopIndex = newTop;
				Invalidate();
			}
		}
	}

	protected override void OnMouseDown(MouseEventArgs e)
	{
		base.OnMouseDown(e);
		dragItem = (NListBoxItem)base.SelectedItem;
		// A press on a pinned item starts no drag.
		if (PinnedCount > 0 && (object)dragItem != null && dragItem.Index < PinnedCount)
		{
			dragItem = null;
		}
		dragMoved = false;
		mouseDownLocation = e.Location;
	}

	protected override void OnMouseMove(MouseEventArgs e)
	{
		base.OnMouseMove(e);
		if (e.Button == MouseButtons.Left && (object)dragItem != null)
		{
			if (!playTimer.Enabled)
			{
				playTimer.Enabled = true;
			}
			// With ItemHeight 20, the pointer must move more than 15 px vertically before a
			// release counts as a move.
			if (Math.Abs(e.Location.Y - mouseDownLocation.Y) > base.ItemHeight - 5)
			{
				dragMoved = true;
			}
			Refresh();
		}
	}

	protected override void OnMouseUp(MouseEventArgs e)
	{
		try
		{
			if (dragMoved && (object)dragItem != null)
			{
				int newIndex = targetIndex;
				int oldIndex = dragItem.Index;
				if (newIndex != dragItem.Index && IsDropAllowed(newIndex))
				{
					// targetIndex counts slots in the list before removal, so targets past the
					// next slot shift down by one. Example: an item at 2 with target 5 is inserted
					// at 4. A target of 3 stays 3, so the item moves down one place.
					if (newIndex > dragItem.Index + 1)
					{
						newIndex--;
					}
					base.Items.RemoveAt(dragItem.Index);
					try
					{
						// A negative slot puts the item first if released within the top row,
						// otherwise last.
						if (newIndex < 0)
						{
							if (e.Y < base.ItemHeight)
							{
								newIndex = 0;
								base.Items.Insert(0, dragItem);
							}
							else
							{
								base.Items.Add(dragItem);
								newIndex = base.Items.Count - 1;
							}
						}
						else
						{
							base.Items.Insert(newIndex, dragItem);
						}
						OnItemMoved(new ItemMovedEventArgs(dragItem, oldIndex, newIndex));
					}
					catch
					{
						// If the insert throws, the item is appended so it is not lost from the
						// list.
						base.Items.Add(dragItem);
						newIndex = base.Items.Count - 1;
					}
					SelectedIndex = newIndex;
					Invalidate();
				}
			}
			dragItem = null;
		}
		catch (Exception ex)
		{
			// Errors are written to the console and swallowed, and base.OnMouseUp still runs.
			Console.Write(ex.ToString());
		}
		base.OnMouseUp(e);
	}

	protected override void OnPaint(PaintEventArgs e)
	{
		base.OnPaint(e);
		try
		{
			if (Control.MouseButtons != MouseButtons.Left || (object)dragItem == null || !Focused)
			{
				return;
			}
			Graphics graphics = e.Graphics;
			graphics.ResetClip();
			Pen pen = new Pen(NUIManager.Palette.ControlBorder);
			Point mousePosition = Control.MousePosition;
			mousePosition = PointToClient(mousePosition);
			// No drag copy is drawn until the pointer has moved more than 5 px from the press
			// point.
			if (Math.Abs(mousePosition.Y - mouseDownLocation.Y) <= 5)
			{
				return;
			}
			// The copy's text row is clamped between 7 and Height - ItemHeight + 7 so it stays
			// inside the control.
			int y = mousePosition.Y - Font.Height / 2;
			if (y < 7)
			{
				y = 7;
			}
			if (y > base.Height - base.ItemHeight + 7)
			{
				y = base.Height - base.ItemHeight + 7;
			}
			int textX = 5;
			ButtonState buttonState = ButtonState.Normal;
			if (dragItem.Checked)
			{
				buttonState |= ButtonState.Checked;
			}
			// Leaves 20 px on the right when the items are taller than the control.
			int width = ((base.Items.Count * base.ItemHeight <= base.Height) ? (base.Width - 2) : (base.Width - 20));
			Rectangle rectangle = new Rectangle(0, y - 2, width, base.ItemHeight);
			// The copy follows the horizontal offset of the pointer from the press point.
			rectangle.Offset(mousePosition.X - mouseDownLocation.X, 0);
			SolidBrush solidBrush = new SolidBrush(Color.FromArgb(128, 128, 128, 128));
			graphics.FillRectangle(solidBrush, rectangle.X, rectangle.Y, rectangle.Width, rectangle.Height);
			textX = rectangle.X + 5;
			if (base.CheckBoxes)
			{
				solidBrush.Color = Color.Black;
				Rectangle checkRect = new Rectangle(rectangle.X + 2, y, 14, 14);
				NUIRenderer.DrawCheckBox(graphics, base.Palette, checkRect, buttonState, false);
				textX = checkRect.Right + 5;
			}
			solidBrush.Color = Color.White;
			graphics.DrawString(dragItem.Text, Font, solidBrush, new PointF(textX, y));
			int index = GetDropIndex(out y);
			if (index < 0)
			{
				index = 0;
			}
			if (IsDropAllowed(index))
			{
				// A slot blocked by pinning leaves the previous targetIndex and draws no line.
				targetIndex = index;
				pen.DashStyle = DashStyle.Dash;
				if (index >= 0 && index != dragItem.Index)
				{
					graphics.DrawLine(pen, 3, y, base.Width + 1, y);
				}
			}
		}
		catch (Exception ex)
		{
			Console.Write(ex.ToString());
		}
	}

	private bool IsDropAllowed(int index)
	{
		if (PinnedCount > 0)
		{
			return index >= PinnedCount;
		}
		return true;
	}

	/// <summary>
	/// Returns the slot for a drop and the line's Y, or -1 when there are fewer than two items. The
	/// band around the selected row yields SelectedIndex, a strip at the very top yields TopIndex,
	/// and the area below the last row yields Count. Otherwise the loop walks the rows and returns
	/// the slot after the row under the pointer. Example: Font.Height 14, ItemHeight 20, TopIndex
	/// 0, pointer Y 30. The second band is 27–47, so the result is 2 and lineY is 27 + 20 - 7 = 40.
	/// </summary>
	private int GetDropIndex(out int lineY)
	{
		int result = -1;
		lineY = 0;
		Point mousePosition = Control.MousePosition;
		mousePosition = PointToClient(mousePosition);
		if (base.Items.Count > 1)
		{
			int index = base.TopIndex;
			int offset = Font.Height / 2;
			int selectedTop = (SelectedIndex - base.TopIndex) * base.ItemHeight;
			int selectedBottom = selectedTop + base.ItemHeight + offset;
			selectedTop -= offset;
			if (selectedTop > 0 && selectedTop < mousePosition.Y && mousePosition.Y <= selectedBottom)
			{
				result = SelectedIndex;
				lineY = selectedTop + offset;
			}
			else if (mousePosition.Y <= offset)
			{
				result = index;
			}
			else if (mousePosition.Y > offset + (base.Items.Count - index) * base.ItemHeight)
			{
				result = base.Items.Count;
				lineY = offset + (base.Items.Count - index) * base.ItemHeight - Font.Height / 2;
			}
			else
			{
				while (index < base.Items.Count)
				{
					if (mousePosition.Y >= offset && mousePosition.Y < offset + base.ItemHeight)
					{
						result = index + 1;
						lineY = offset + base.ItemHeight - Font.Height / 2;
						break;
					}
					offset += base.ItemHeight;
					index++;
				}
			}
		}
		return result;
	}
}
