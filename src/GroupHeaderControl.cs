/*
 * Draws the caption strip above a gallery group and lets the user rename, open a menu for, or drag
 * that group. Painting has three states: idle caption, hovered look with a dotted grip and a
 * caption box, and an inline text box while editing. Clicks act only for Value0 groups: they
 * either raise menuClick or show the editor. Losing focus hides the editor and calls the parent's
 * CommitEdit. A left-button drag past 5 px renders an image, fills the parent's DragInfo and
 * starts the group drag through the parent. GetPopupLocation sets isMenuOpen and UpdateHoverState
 * clears it; in between, hover tracking and mouse-leave handling are paused.
 */
using PCSWMM.Properties;
using Nevron.UI;
using Nevron.UI.WinForm.Controls;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using PCSWMM;

internal class GroupHeaderControl : Control
{
	/// <summary>
	/// Cached once for every header; ResetCachedText clears it so the next paint looks the string
	/// up again.
	/// </summary>
	private static string placeholderText;

	/// <summary>
	/// A clone of the resource image, made once and shared by every header.
	/// </summary>
	private static Image menuIcon;

	private bool isHovered;

	/// <summary>
	/// Square to the right of the text box, set in OnResize; while editing it holds the drawn cross
	/// that empties the text.
	/// </summary>
	private Rectangle clearButtonBounds;

	/// <summary>
	/// Empty for groups that are not Value0, so a zero width means no menu button.
	/// </summary>
	private Rectangle menuButtonBounds;

	private CaptionTextBox textBox;

	/// <summary>
	/// Filled on first use from Parent; the cast throws if the parent is another control type, and
	/// nothing is cached while unparented.
	/// </summary>
	private GalleryGroupControl parentPanel;

	private event MouseEventHandler menuClick;

	/// <summary>
	/// The press point that the 5 px drag threshold in OnMouseMove is measured from.
	/// </summary>
	private Point mouseDownLocation;

	private bool isMenuHot;

	private bool isMenuOpen;

	private static string GetPlaceholderText()
	{
		if (placeholderText == null)
		{
			placeholderText = Localizer2.GetLocalizedString("9028");
		}
		return placeholderText;
	}

	private static Image GetMenuIcon()
	{
		if (menuIcon == null)
		{
			menuIcon = (Image)Resources.menu16.Clone();
		}
		return menuIcon;
	}

	public static void ResetCachedText()
	{
		placeholderText = null;
	}

	internal Rectangle GetButtonBounds()
	{
		return clearButtonBounds;
	}

	private Rectangle GetMenuButtonBounds()
	{
		return menuButtonBounds;
	}

	private Color GetBackgroundColor()
	{
		return Color.White;
	}

	public string GetText()
	{
		return textBox.Text;
	}

	internal void SetText(string value)
	{
		textBox.Text = value;
	}

	internal GalleryGroupControl GetParentPanel()
	{
		if (parentPanel == null)
		{
			parentPanel = (GalleryGroupControl)base.Parent;
		}
		return parentPanel;
	}

	/// <summary>
	/// Adds the handler without a lock: it combines with the current list and swaps it in only if
	/// the field is unchanged, retrying when another thread got there first.
	/// </summary>
	public void AddClickHandler(MouseEventHandler handler)
	{
		MouseEventHandler mouseEventHandler = this.menuClick;
		MouseEventHandler mouseEventHandler2;
		do
		{
			mouseEventHandler2 = mouseEventHandler;
			MouseEventHandler value = (MouseEventHandler)Delegate.Combine(mouseEventHandler2, handler);
			mouseEventHandler = System.Threading.Interlocked.CompareExchange(ref this.menuClick, value, mouseEventHandler2);
		}
		while (mouseEventHandler != mouseEventHandler2);
	}

	/// <summary>
	/// The same compare-and-swap loop as AddClickHandler, removing instead of combining.
	/// </summary>
	public void RemoveClickHandler(MouseEventHandler handler)
	{
		MouseEventHandler mouseEventHandler = this.menuClick;
		MouseEventHandler mouseEventHandler2;
		do
		{
			mouseEventHandler2 = mouseEventHandler;
			MouseEventHandler value = (MouseEventHandler)Delegate.Remove(mouseEventHandler2, handler);
			mouseEventHandler = System.Threading.Interlocked.CompareExchange(ref this.menuClick, value, mouseEventHandler2);
		}
		while (mouseEventHandler != mouseEventHandler2);
	}

	/// <summary>
	/// Transparent, user-painted and double-buffered; the text box stays hidden until a click opens
	/// it.
	/// </summary>
	internal GroupHeaderControl()
	{
		SetStyle(ControlStyles.SupportsTransparentBackColor, value: true);
		SetStyle(ControlStyles.UserPaint | ControlStyles.ResizeRedraw | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, value: true);
		base.BackColor = Color.Transparent;
		textBox = new CaptionTextBox();
		textBox.Border.Style = BorderStyle3D.Flat;
		base.Controls.Add(textBox);
		textBox.TextChanged += textBox_TextChanged;
		textBox.LostFocus += textBox_LostFocus;
		textBox.Visible = false;
		textBox.KeyPress += textBox_KeyPress;
	}

	/// <summary>
	/// Enter moves focus to the next control, which fires the text box's LostFocus and so commits
	/// the edit.
	/// </summary>
	private void textBox_KeyPress(object sender, KeyPressEventArgs e)
	{
		if (e.KeyChar == '\r')
		{
			Parent.SelectNextControl(this, forward: true, tabStopOnly: false, nested: false, wrap: true);
		}
	}

	/// <summary>
	/// Runs the lost-focus path directly, so the edit commits even without a focus change; the
	/// visibility check prevents a second commit.
	/// </summary>
	internal void CloseEditor()
	{
		if (textBox.Visible)
		{
			textBox_LostFocus(null, null);
		}
	}

	private void textBox_LostFocus(object sender, EventArgs e)
	{
		isHovered = false;
		textBox.Visible = false;
		Refresh();
		if (Parent is GalleryGroupControl control)
		{
			control.CommitEdit();
		}
	}

	private void textBox_TextChanged(object sender, EventArgs e)
	{
		Refresh();
	}

	/// <summary>
	/// Height is forced to font height + 13; setting it here raises another resize, which then
	/// finds the height equal and stops. Example for width 180 and font height 15: height 28, icon
	/// offset 6, menu rect (158,6,16,16) inflated by 4, text box at (6,6) sized 146x17, clear
	/// button (152,0,28,28) shrunk to (154,2,24,24).
	/// </summary>
	protected override void OnResize(EventArgs e)
	{
		base.OnResize(e);
		int num = textBox.Font.Height + 13;
		if (base.Height != num)
		{
			base.Height = num;
		}
		int num2 = (num - GetMenuIcon().Height) / 2;
		int num3 = base.Width - GetMenuIcon().Width - num2;
		if (GetParentPanel() != null && GetParentPanel().GalleryPanel().GetGroupType() == ReportSection.Value0)
		{
			menuButtonBounds = new Rectangle(num3, num2, GetMenuIcon().Width, GetMenuIcon().Height);
			int num4 = ((num2 <= 4) ? num2 : 4);
			menuButtonBounds.Inflate(num4, num4);
		}
		else
		{
			menuButtonBounds = Rectangle.Empty;
		}
		textBox.Height = textBox.Font.Height + 2;
		textBox.Location = new Point(6, (num - textBox.Height) / 2 + 1);
		textBox.Width = num3 - textBox.Location.X - num2;
		clearButtonBounds = new Rectangle(textBox.Bounds.Right, 0, num, num);
		clearButtonBounds.Inflate(-2, -2);
	}

	protected override void OnMouseDown(MouseEventArgs e)
	{
		base.OnMouseDown(e);
		mouseDownLocation = e.Location;
	}

	/// <summary>
	/// A left-button move past 5 px on either axis starts a drag from the press point. With no
	/// button down and the menu closed, only a change in menu hot state repaints, and only the
	/// button's rectangle. Errors go to an error dialog instead of escaping the event.
	/// </summary>
	protected override void OnMouseMove(MouseEventArgs e)
	{
		base.OnMouseMove(e);
		try
		{
			if (GetParentPanel() != null && e.Button == MouseButtons.Left)
			{
				if (Math.Abs(e.X - mouseDownLocation.X) > 5 || Math.Abs(e.Y - mouseDownLocation.Y) > 5)
				{
					Point point = PointToScreen(mouseDownLocation);
					BeginDrag(point);
				}
			}
			else if (e.Button == MouseButtons.None && !isMenuOpen)
			{
				bool flag = false;
				if (GetMenuButtonBounds().Width > 0 && GetMenuButtonBounds().Contains(e.Location))
				{
					flag = true;
				}
				if (isMenuHot != flag)
				{
					isMenuHot = flag;
					Invalidate(GetMenuButtonBounds());
				}
			}
		}
		catch (Exception exception)
		{
			AppHelpers.ShowErrorDialog(exception, null);
		}
	}

	/// <summary>
	/// Source bounds are in parent coordinates, the image rectangle starts at the origin, and the
	/// start point and header bounds are in screen coordinates.
	/// </summary>
	private void BeginDrag(Point screenPoint)
	{
		Bitmap bitmap = RenderDragImage();
		DragInfo dragInfo = GetParentPanel().DragInfo;
		dragInfo.SetSourceBounds(Bounds);
		dragInfo.SetImageBounds(new Rectangle(0, 0, bitmap.Width, bitmap.Height));
		dragInfo.SetStartPoint(screenPoint);
		Point point = new Point(0, 0);
		point = PointToScreen(point);
		dragInfo.SetScreenBounds(new Rectangle(point, Size));
		GetParentPanel().SetDragImage(bitmap);
	}

	/// <summary>
	/// Semi-transparent blue (alpha 188); caption text is drawn only for Value0 groups with text, 3
	/// px left of the text box.
	/// </summary>
	internal Bitmap RenderDragImage()
	{
		Rectangle displayRectangle = DisplayRectangle;
		Bitmap bitmap = new Bitmap(displayRectangle.Width, displayRectangle.Height);
		Graphics graphics = Graphics.FromImage(bitmap);
		Color color = Color.FromArgb(188, 36, 130, 246);
		graphics.Clear(color);
		if (GetParentPanel() != null && GetParentPanel().GalleryPanel().GetGroupType() == ReportSection.Value0 && !string.IsNullOrEmpty(textBox.Text))
		{
			string text = textBox.Text;
			SolidBrush solidBrush = new SolidBrush(Color.White);
			graphics.TextContrast = 12;
			graphics.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAliasGridFit;
			graphics.DrawString(text, textBox.Font, solidBrush, textBox.Location.X - 3, textBox.Location.Y);
			solidBrush.Dispose();
		}
		return bitmap;
	}

	protected override void OnPaint(PaintEventArgs pevent)
	{
		Color color = GetBackgroundColor();
		SolidBrush solidBrush = new SolidBrush(color);
		Graphics graphics = pevent.Graphics;
		Rectangle displayRectangle = DisplayRectangle;
		graphics.FillRectangle(solidBrush, displayRectangle);
		// Caption text is drawn in the hovered and idle states unless the group type is Value4.
		bool flag = GetParentPanel().GalleryPanel().GetGroupType() != ReportSection.Value4;
		if (textBox.Visible)
		{
			Pen pen = new Pen(NUIManager.Palette.ControlBorder);
			graphics.DrawRectangle(pen, displayRectangle.X, displayRectangle.Y, displayRectangle.Width - 1, displayRectangle.Height - 1);
			if (!string.IsNullOrEmpty(textBox.Text))
			{
				Point point = MousePosition;
				point = PointToClient(point);
				if (GetButtonBounds().Contains(point))
				{
					pen.Color = NUIManager.Palette.Highlight;
				}
				// The cross is inset by a third of the button: a 24 px button gives an 8 px cross.
				displayRectangle = GetButtonBounds();
				int num = displayRectangle.Width / 3;
				displayRectangle.Inflate(-num, -num);
				graphics.DrawLine(pen, displayRectangle.X, displayRectangle.Y, displayRectangle.Right, displayRectangle.Bottom);
				graphics.DrawLine(pen, displayRectangle.Right, displayRectangle.Y, displayRectangle.X, displayRectangle.Bottom);
			}
			solidBrush.Dispose();
			pen.Dispose();
			return;
		}
		if (isHovered)
		{
			Pen pen2 = new Pen(NUIManager.Palette.Highlight);
			graphics = pevent.Graphics;
			displayRectangle = DisplayRectangle;
			solidBrush.Color = Color.FromArgb(94, 163, 248);
			graphics.FillRectangle(solidBrush, displayRectangle);
			pen2.Width = 3f;
			pen2.Color = Color.FromArgb(51, 102, 204);
			pen2.DashStyle = DashStyle.Custom;
			// Fits three 3 px dash steps into the height. A 28 px header gives inner height 22 and
			// step 3, so the line runs from y 3 to 24; a {1, 1} pattern scaled by the 3 px pen
			// width makes 3 px dashes and gaps.
			int num2 = 5;
			int num3 = 3;
			int num4 = base.Height - 3 - 3;
			int num5 = (num4 - 3) / 3 - 3;
			num3 = 3 + (num4 - (num5 + 3) * 3 - 3) / 2;
			pen2.DashPattern = new float[2] { 1f, (float)num5 * 1f / 3f };
			pen2.DashCap = DashCap.Flat;
			num4 = (num5 + 3) * 3 + 3;
			graphics.DrawLine(pen2, 5, num3, 5, num3 + num4);
			if (GetParentPanel() != null && GetParentPanel().GalleryPanel().GetGroupType() == ReportSection.Value0)
			{
				// The caption box runs from x 8 to the menu button's left edge, or to 2 px short
				// of the right edge, then is inset 3 px across and 4 px down.
				solidBrush.Color = color;
				num2 += 3;
				if (GetMenuButtonBounds().Width > 0)
				{
					displayRectangle = new Rectangle(num2, 0, GetMenuButtonBounds().X - num2, base.Height);
				}
				else
				{
					displayRectangle = new Rectangle(num2, 0, base.Width - num2 - 2, base.Height);
				}
				displayRectangle.Inflate(-3, -4);
				displayRectangle.Height--;
				displayRectangle.Width++;
				graphics.FillRectangle(solidBrush, displayRectangle);
				pen2.Width = 1f;
				pen2.DashStyle = DashStyle.Solid;
				graphics.DrawRectangle(pen2, displayRectangle);
				if (GetMenuButtonBounds().Width > 0)
				{
					// The menu button gets a gradient while the pointer is over it, and a border
					// too while its menu is open.
					Point point2 = MousePosition;
					point2 = PointToClient(point2);
					if (GetMenuButtonBounds().Contains(point2))
					{
						LinearGradientBrush brush = new LinearGradientBrush(GetMenuButtonBounds(), NUIManager.Palette.HighlightLight, NUIManager.Palette.HighlightDark, 90f);
						NBrushHelper.ApplyBlend(brush, NUIManager.Palette.BlendStyle);
						graphics.FillRectangle(brush, GetMenuButtonBounds());
						brush.Dispose();
						if (isMenuOpen)
						{
							pen2.Color = NUIManager.Palette.Border;
							Rectangle rectangle = GetMenuButtonBounds();
							rectangle.Width--;
							graphics.DrawRectangle(pen2, rectangle);
						}
					}
					graphics.DrawImage(GetMenuIcon(), GetMenuButtonBounds().X + (GetMenuButtonBounds().Width - GetMenuIcon().Width) / 2, GetMenuButtonBounds().Y + (GetMenuButtonBounds().Height - GetMenuIcon().Height) / 2);
				}
				string text;
				// An empty caption shows the shared placeholder in gray, elided to the box width
				// minus 6.
				if (string.IsNullOrEmpty(textBox.Text))
				{
					text = GetPlaceholderText();
					solidBrush.Color = NColorHelper.ToGrayScale(NUIManager.Palette.ControlText);
				}
				else
				{
					text = textBox.Text;
					solidBrush.Color = FormMain.CaptionTextColor;
				}
				text = LayerGalleryPanel.ElideText(text, this, displayRectangle.Width - 6);
				num2 = displayRectangle.X + 2;
				if (flag)
				{
					graphics.DrawString(text, textBox.Font, solidBrush, num2, textBox.Location.Y);
				}
			}
			pen2.Dispose();
		}
		else if (!string.IsNullOrEmpty(textBox.Text))
		{
			string text2 = textBox.Text;
			solidBrush.Color = FormMain.CaptionTextColor;
			int num6 = -2;
			if (flag)
			{
				graphics.DrawString(text2, textBox.Font, solidBrush, num6, textBox.Location.Y);
			}
		}
		solidBrush.Dispose();
	}

	protected override void OnMouseEnter(EventArgs e)
	{
		isHovered = true;
		Refresh();
	}

	/// <summary>
	/// Hover stays on while editing, while the menu is open, or when leave fires with the pointer
	/// still inside, such as when it moves onto the child text box.
	/// </summary>
	protected override void OnMouseLeave(EventArgs e)
	{
		if (textBox.Visible || isMenuOpen)
		{
			return;
		}
		if (isHovered)
		{
			Point point = MousePosition;
			point = PointToClient(point);
			if (ClientRectangle.Contains(point))
			{
				return;
			}
		}
		isHovered = false;
		Refresh();
	}

	/// <summary>
	/// Only Value0 groups react. A click on the menu button raises menuClick; elsewhere it opens
	/// the editor with the text selected. While editing, a click in the clear button bounds empties
	/// the text.
	/// </summary>
	protected override void OnMouseClick(MouseEventArgs e)
	{
		if (GetParentPanel().GalleryPanel().GetGroupType() != ReportSection.Value0)
		{
			return;
		}
		if (GetMenuButtonBounds().Contains(e.Location) && !textBox.Visible)
		{
			this.menuClick?.Invoke(this, e);
		}
		else if (!textBox.Visible)
		{
			textBox.BackColor = GetBackgroundColor();
			textBox.Visible = true;
			Refresh();
			textBox.Focus();
			if (textBox.Text != null)
			{
				textBox.SelectionLength = textBox.Text.Length;
			}
		}
		else if (GetButtonBounds().Contains(e.Location))
		{
			textBox.Text = string.Empty;
		}
	}

	/// <summary>
	/// Zero for an empty caption; otherwise the measured width plus 8 px of padding.
	/// </summary>
	internal int MeasureTextWidth()
	{
		int result;
		if (string.IsNullOrEmpty(textBox.Text))
		{
			result = 0;
		}
		else
		{
			int num = AppHelpers.MeasureTextWidth(textBox.Text, textBox.Font);
			result = num + 8;
		}
		return result;
	}

	/// <summary>
	/// Recomputes hover from the current pointer and ends the menu-open state set by
	/// GetPopupLocation.
	/// </summary>
	internal void UpdateHoverState()
	{
		Point point = MousePosition;
		point = PointToClient(point);
		isHovered = ClientRectangle.Contains(point);
		isMenuOpen = false;
		Refresh();
	}

	/// <summary>
	/// Returns the screen point under the menu button's bottom-left corner and marks the menu open,
	/// which pauses hot tracking and mouse-leave until UpdateHoverState.
	/// </summary>
	internal Point GetPopupLocation()
	{
		Point point = new Point(GetMenuButtonBounds().X, GetMenuButtonBounds().Bottom);
		point = PointToScreen(point);
		isMenuOpen = true;
		Invalidate(GetMenuButtonBounds());
		return point;
	}
}
