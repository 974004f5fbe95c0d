/*
 * Paints a fixed-height strip docked to the top of its parent. It draws a background, optional top
 * and bottom border lines, the header text, and up to four optional buttons; each button is a
 * bordered label with a small cross box on its right, except help, which is a "?" square. Painting
 * lays the buttons out left to right through the shared nextX cursor, in the order action,
 * selected-only, profile-only, help, and stores each button's hot rectangle in a field. Mouse-move
 * and click handlers hit-test against those stored rectangles, so they only reflect the latest
 * paint. Before the first paint all of them are empty and clicks do nothing.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using Nevron.UI;
using Nevron.UI.WinForm.Controls;

public class PanelHeader : UserControl
{
	private const int ButtonSpacing = 12;

	private string headerText;

	private Rectangle helpRect;

	private bool isOverHelp;

	private bool showTopBorder;

	private bool showBottomBorder;

	private bool useDarkBackground;

	private bool useAccentText;

	private string actionText;

	private Rectangle actionRect;

	private bool isOverAction;

	private bool showSelectedOnly;

	/// <summary>
	/// Shared by every instance. It is filled lazily from the localizer on first draw, with an
	/// English fallback when that yields null or empty.
	/// </summary>
	private static string selectedOnlyLabel;

	private Rectangle selectedOnlyRect;

	private bool isOverSelectedOnly;

	/// <summary>
	/// The help button is drawn and clickable only when this is above zero, so the initial -1 hides
	/// it.
	/// </summary>
	private int helpIndex = -1;

	/// <summary>
	/// Left edge for the next button during one paint. DrawActionButton resets it from the header
	/// text width, and each later button advances it to its own right edge, so the draw order in
	/// OnPaint matters.
	/// </summary>
	private int nextX;

	private bool showProfileOnly;

	private Rectangle profileOnlyRect;

	internal string profileOnlyLabel;

	private bool isOverProfileOnly;

	internal NTooltipInfo tooltipInfo;

	private IContainer components;

	public event MouseEventHandler ActionClicked;

	public event MouseEventHandler SelectedOnlyClicked;

	public event MouseEventHandler ProfileOnlyClicked;

	public string HeaderText
	{
		get
		{
			return headerText;
		}
		set
		{
			headerText = value;
			// Refresh repaints at once, whereas ActionText only invalidates. The boolean flag
			// setters repaint nothing, so their changes show on the next paint.
			Refresh();
		}
	}

	public int HelpIndex
	{
		get
		{
			return helpIndex;
		}
		internal set
		{
			helpIndex = value;
		}
	}

	private Rectangle HelpRect
	{
		get
		{
			return helpRect;
		}
	}

	internal bool ShowTopBorder
	{
		get
		{
			return showTopBorder;
		}
		set
		{
			showTopBorder = value;
		}
	}

	internal bool ShowBottomBorder
	{
		get
		{
			return showBottomBorder;
		}
		set
		{
			showBottomBorder = value;
		}
	}

	internal bool UseDarkBackground
	{
		get
		{
			return useDarkBackground;
		}
		set
		{
			useDarkBackground = value;
		}
	}

	internal bool UseAccentText
	{
		get
		{
			return useAccentText;
		}
		set
		{
			useAccentText = value;
		}
	}

	internal string ActionText
	{
		get
		{
			return actionText;
		}
		set
		{
			actionText = value;
			Invalidate();
		}
	}

	private Rectangle ActionRect
	{
		get
		{
			return actionRect;
		}
	}

	public bool ShowSelectedOnly
	{
		get
		{
			return showSelectedOnly;
		}
		set
		{
			showSelectedOnly = value;
		}
	}

	private Rectangle SelectedOnlyRect
	{
		get
		{
			return selectedOnlyRect;
		}
	}

	public static void InitializeSelectedOnlyLabel()
	{
		selectedOnlyLabel = Localizer2.GetLocalizedString("8");
	}

	public bool ShowProfileOnly
	{
		get
		{
			return showProfileOnly;
		}
		set
		{
			showProfileOnly = value;
		}
	}

	public PanelHeader()
	{
		InitializeComponent();
		showTopBorder = true;
		showBottomBorder = true;
		// Height is pinned to the row height here and again in OnSizeChanged; docking to the top
		// lets the width follow the parent.
		Height = LayoutHelpers.RowHeight;
		Dock = DockStyle.Top;
		// Double buffering with all painting in WM_PAINT avoids flicker from the full redraw in
		// OnPaint. ResizeRedraw repaints on width changes, so the right-aligned help button and
		// the label truncation follow the new width.
		SetStyle(ControlStyles.DoubleBuffer, value: true);
		SetStyle(ControlStyles.UserPaint, value: true);
		SetStyle(ControlStyles.AllPaintingInWmPaint, value: true);
		SetStyle(ControlStyles.OptimizedDoubleBuffer, value: true);
		SetStyle(ControlStyles.ResizeRedraw, value: true);
		SetStyle(ControlStyles.SupportsTransparentBackColor, value: true);
		tooltipInfo = new NTooltipInfo
		{
			InitialDelay = 518
		};
		useDarkBackground = true;
		useAccentText = false;
	}

	protected override void OnMouseHover(EventArgs e)
	{
		base.OnMouseHover(e);
		// Shows the tooltip only when none is already pending for this control and no mouse button
		// is held.
		if (!NTooltipController.Instance.HasRequest(this) && Control.MouseButtons == MouseButtons.None)
		{
			NTooltipController.Instance.Display(this, tooltipInfo);
		}
	}

	protected override void OnPaint(PaintEventArgs pevent)
	{
		base.OnPaint(pevent);
		Graphics graphics = pevent.Graphics;
		SolidBrush solidBrush;
		if (useDarkBackground)
		{
			solidBrush = new SolidBrush(NUIManager.Palette.ControlDark);
		}
		else
		{
			solidBrush = new SolidBrush(NUIManager.Palette.Control);
		}
		Rectangle clientRectangle = ClientRectangle;
		graphics.FillRectangle(solidBrush, clientRectangle);
		StringFormat stringFormat = new StringFormat
		{
			Alignment = StringAlignment.Near,
			LineAlignment = StringAlignment.Center
		};
		// The brush that filled the background is recoloured for text and passed to every button
		// drawer.
		solidBrush.Color = (useAccentText ? FormMain.darkGrayColor : NUIManager.Palette.ControlText);
		Pen pen = new Pen(NUIManager.Palette.ControlBorder);
		if (showTopBorder)
		{
			graphics.DrawLine(pen, 0, 0, Width, 0);
		}
		if (showBottomBorder)
		{
			graphics.DrawLine(pen, 0, Height - 1, Width, Height - 1);
		}
		// Text is inset 6 px from the left and 3 px from the top, and vertically centred in what
		// remains.
		clientRectangle = new Rectangle(6, 3, clientRectangle.Width - 6, clientRectangle.Height - 3);
		graphics.DrawString(headerText, Font, solidBrush, clientRectangle, stringFormat);
		DrawActionButton(graphics, pen, solidBrush);
		DrawSelectedOnlyButton(graphics, pen, solidBrush);
		DrawProfileOnlyButton(graphics, pen, solidBrush);
		DrawHelpButton(graphics, pen, solidBrush);
		pen.Dispose();
		solidBrush.Dispose();
	}

	protected override void OnSizeChanged(EventArgs e)
	{
		base.OnSizeChanged(e);
		// Setting Height raises this event again, but the second pass finds the heights equal and
		// stops.
		if (Height != LayoutHelpers.RowHeight)
		{
			Height = LayoutHelpers.RowHeight;
		}
	}

	private void DrawHelpButton(Graphics graphics, Pen pen, SolidBrush brush)
	{
		helpRect = Rectangle.Empty;
		if (HelpIndex > 0)
		{
			string text = "?";
			int left = nextX + 12;
			Rectangle rectangle = MeasureButton(graphics, left, text, out text);
			// The help box is square: its width is set to the button height (16 px at a 23 px
			// height with both borders). It is right-aligned 3 px from the edge regardless of
			// nextX, which it does not advance.
			int size = rectangle.Width = rectangle.Height;
			rectangle.X = Width - 3 - rectangle.Width;
			helpRect = rectangle;
			Point pt = Control.MousePosition;
			pt = PointToClient(pt);
			Color color = brush.Color;
			// Hover is judged from the live cursor position at paint time, not from isOverHelp;
			// the flag only decides when UpdateHelpHover invalidates.
			if (rectangle.Contains(pt))
			{
				brush.Color = NUIManager.Palette.Highlight;
				graphics.FillRectangle(brush, rectangle);
				size--;
				graphics.DrawRectangle(pen, rectangle.X, rectangle.Y, size, size);
			}
			brush.Color = color;
			graphics.DrawString(text, Font, brush, rectangle, CreateCenteredFormat());
		}
	}

	private void DrawSelectedOnlyButton(Graphics graphics, Pen pen, SolidBrush brush)
	{
		selectedOnlyRect = Rectangle.Empty;
		if (ShowSelectedOnly)
		{
			if (selectedOnlyLabel == null)
			{
				InitializeSelectedOnlyLabel();
			}
			if (string.IsNullOrEmpty(selectedOnlyLabel))
			{
				selectedOnlyLabel = "Selected only";
			}
			int left = nextX + 12;
			Rectangle rect = MeasureButton(graphics, left, selectedOnlyLabel, out var shownText);
			selectedOnlyRect = DrawButton(graphics, brush, pen, shownText, rect);
			nextX = rect.Right;
		}
	}

	private void DrawProfileOnlyButton(Graphics graphics, Pen pen, SolidBrush brush)
	{
		profileOnlyRect = Rectangle.Empty;
		if (ShowProfileOnly)
		{
			if (string.IsNullOrEmpty(profileOnlyLabel))
			{
				profileOnlyLabel = "Profile Only";
			}
			int left = nextX + 12;
			Rectangle rect = MeasureButton(graphics, left, profileOnlyLabel, out var shownText);
			profileOnlyRect = DrawButton(graphics, brush, pen, shownText, rect);
			nextX = rect.Right;
		}
	}

	private void DrawActionButton(Graphics graphics, Pen pen, SolidBrush brush)
	{
		actionRect = Rectangle.Empty;
		// Buttons start 18 px past the measured header text. This also resets nextX, so it must
		// run first among the button drawers.
		int left = (int)graphics.MeasureString(headerText, Font).Width + 18;
		nextX = left;
		if (!string.IsNullOrEmpty(actionText))
		{
			Rectangle bounds = MeasureButton(graphics, left, actionText, out string shownText);
			nextX = bounds.Right;
			actionRect = DrawButton(graphics, brush, pen, shownText, bounds);
		}
	}

	private Rectangle MeasureButton(Graphics graphics, int left, string text, out string shownText)
	{
		int top = ButtonTop();
		int height = ButtonHeight();
		int width = (int)graphics.MeasureString(text, Font).Width + 1;
		shownText = text;
		// Width is the text width + 1, plus 12 px padding, plus a square as wide as the button is
		// tall for the cross box. Example at Width 304, height 16: text of 60 px at left 100 gives
		// 100+61+28 = 189, which fits within 298, so the button is 89 px wide. At left 250 it
		// overflows, so the text width becomes 298−250−28 = 20, the label is truncated to fit, and
		// the right edge stays at 298.
		if (left + width + 12 + height > Width - 6)
		{
			width = Width - 6 - left - 12 - height;
			shownText = Backstage.TruncateText(shownText, width, graphics, Font);
		}
		width = width + 12 + height;
		return new Rectangle(left, top, width, height);
	}

	private Rectangle DrawButton(Graphics graphics, SolidBrush brush, Pen pen, string text, Rectangle bounds)
	{
		StringFormat stringFormat = CreateCenteredFormat();
		int width = bounds.Width;
		// Text is centred in the bounds minus a height-wide square on the right, which holds the
		// cross box.
		bounds.Width = width - bounds.Height;
		graphics.DrawString(text, Font, brush, bounds, stringFormat);
		pen.Color = NUIManager.Palette.ControlBorder;
		bounds.Width = width;
		graphics.DrawRectangle(pen, bounds);
		// The cross box sits 2 px inside the button: at height 16 it is 12+1 = 13 px square,
		// starting 14 px from the right edge. The returned rectangle is this box alone, so clicks
		// on the label text are not hits.
		int top = bounds.Y + 2;
		int size = bounds.Height - 4;
		int left = bounds.Right - size - 2;
		size++;
		Rectangle rectangle = new Rectangle(left, top, size, size);
		Point pt = Control.MousePosition;
		pt = PointToClient(pt);
		if (rectangle.Contains(pt))
		{
			brush.Color = NUIManager.Palette.Highlight;
			graphics.FillRectangle(brush, rectangle);
			size--;
			graphics.DrawRectangle(pen, left, top, size, size);
		}
		// Cross lines run from a 4 px inset corner to a point 5 px in from the box's far edges.
		// For example, a box at 175,5 gives a cross from 179,9 to 183,13.
		left += 4;
		top += 4;
		int bottom = rectangle.Bottom - 4 - 1;
		int right = rectangle.Right - 4 - 1;
		graphics.SmoothingMode = SmoothingMode.AntiAlias;
		pen.Color = Color.Black;
		graphics.DrawLine(pen, left, top, right, bottom);
		graphics.DrawLine(pen, left, bottom, right, top);
		return rectangle;
	}

	internal static StringFormat CreateCenteredFormat()
	{
		return new StringFormat
		{
			Alignment = StringAlignment.Center,
			LineAlignment = StringAlignment.Center
		};
	}

	private int ButtonTop()
	{
		// One pixel lower when the top border line occupies row 0.
		if (showTopBorder)
		{
			return 3;
		}
		return 2;
	}

	private int ButtonHeight()
	{
		// Shrinks by 4, one more for a gap, and one per border drawn. At Height 23 with both
		// borders this yields 16, so a button spans y 3 to 19.
		int height = Height - 4;
		if (showBottomBorder)
		{
			height--;
		}
		height--;
		if (showTopBorder)
		{
			height--;
		}
		return height;
	}

	protected override void OnMouseMove(MouseEventArgs e)
	{
		base.OnMouseMove(e);
		try
		{
			// Hover tracking is skipped while a mouse button is held. Each Update call compares
			// against its stored flag and invalidates only that rectangle on a change.
			if (e.Button == MouseButtons.None)
			{
				UpdateActionHover(e.Location);
				UpdateSelectedOnlyHover(e.Location);
				UpdateProfileOnlyHover(e.Location);
				UpdateHelpHover(e.Location);
			}
		}
		catch (Exception ex)
		{
			Console.Write(ex.ToString());
		}
	}

	protected override void OnMouseLeave(EventArgs e)
	{
		base.OnMouseLeave(e);
		// A full repaint clears any highlight, since highlights are drawn from the cursor position
		// at paint time.
		Invalidate();
	}

	private void UpdateHelpHover(Point location)
	{
		bool b = false;
		// The width check skips the empty rectangle left when the help button is hidden.
		if (HelpRect.Width > 0 && HelpRect.Contains(location))
		{
			b = true;
		}
		if (isOverHelp != b)
		{
			isOverHelp = b;
			Invalidate(HelpRect);
		}
	}

	private void UpdateActionHover(Point location)
	{
		bool b = false;
		if (ActionRect.Width > 0 && ActionRect.Contains(location))
		{
			b = true;
		}
		if (isOverAction != b)
		{
			isOverAction = b;
			Invalidate(ActionRect);
		}
	}

	private void UpdateSelectedOnlyHover(Point location)
	{
		bool b = false;
		if (SelectedOnlyRect.Width > 0 && SelectedOnlyRect.Contains(location))
		{
			b = true;
		}
		if (isOverSelectedOnly != b)
		{
			isOverSelectedOnly = b;
			Invalidate(SelectedOnlyRect);
		}
	}

	private void UpdateProfileOnlyHover(Point location)
	{
		bool b = false;
		if (profileOnlyRect.Width > 0 && profileOnlyRect.Contains(location))
		{
			b = true;
		}
		if (isOverProfileOnly != b)
		{
			isOverProfileOnly = b;
			Invalidate(profileOnlyRect);
		}
	}

	protected override void OnMouseClick(MouseEventArgs e)
	{
		// Only the first matching rectangle handles a click. Action also requires text, because
		// actionRect keeps its old value until the repaint that follows clearing ActionText.
		if (ActionRect.Contains(e.Location))
		{
			if (!string.IsNullOrEmpty(actionText))
			{
				ActionClicked?.Invoke(this, e);
			}
		}
		else if (SelectedOnlyRect.Contains(e.Location))
		{
			SelectedOnlyClicked?.Invoke(this, e);
		}
		else if (profileOnlyRect.Contains(e.Location))
		{
			ProfileOnlyClicked?.Invoke(this, e);
		}
		else if (HelpRect.Contains(e.Location))
		{
			OpenHelp();
		}
	}

	private void OpenHelp()
	{
		// Builds the help address from HelpIndex and Help.GetHashParameter() and opens it through
		// AppHelpers.
		if (HelpIndex > 0)
		{
			AppHelpers.OpenFileInBackground("https://www.vendor-help.example/help.aspx?index=" + HelpIndex + Help.GetHashParameter());
		}
	}

	protected override void Dispose(bool disposing)
	{
		if (disposing && components != null)
		{
			components.Dispose();
		}
		base.Dispose(disposing);
	}

	/// <summary>
	/// The designer size of 304×23 is not final: the constructor sets Height to the row height
	/// after this runs.
	/// </summary>
	private void InitializeComponent()
	{
		SuspendLayout();
		base.AutoScaleDimensions = new System.Drawing.SizeF(6f, 13f);
		base.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
		base.Name = "PanelHeader";
		base.Size = new System.Drawing.Size(304, 23);
		ResumeLayout(performLayout: false);
	}
}
