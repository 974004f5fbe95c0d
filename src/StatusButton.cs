/*
 * Owner-drawn button whose background depends on its state: the palette highlight under the
 * pointer unless Locked, HoverColor when UseHoverColor is set, and a darkened BackColor when
 * disabled. It then draws an image placed by ImageAlignment or, with no image and ShowArrow set, a
 * drop-down arrow in the right-hand strip. Unless FlatStyle is Flat, a gradient strip is painted
 * at the right edge, and while the control has focus a gradient panel fills the area to its left.
 * Text falls back to DefaultText in grey, is aligned by CreateStringFormat, and is shortened by
 * TruncateText when TrimText is set.
 */
using System;
using System.Windows.Forms;
using Nevron.UI.WinForm.Controls;
using System.Drawing;
using System.ComponentModel;
using Nevron.UI;

public class StatusButton : UserControl
{
	private const RoundingStyle FillRounding = (RoundingStyle)1;

	private ContentAlignment textAlignment = ContentAlignment.MiddleCenter;

	private ContentAlignment imageAlignment = ContentAlignment.MiddleCenter;

	/// <summary>
	/// The image is drawn scaled into ImageSize, not at its own pixel size.
	/// </summary>
	private Image image;

	private Image disabledImage;

	private Size imageSize;

	private bool useHoverColor;

	private Color hoverColor;

	/// <summary>
	/// When set, OnPaint shortens text wider than the available width and adds a trailing ellipsis.
	/// </summary>
	public bool TrimText = false;

	public NTooltipInfo Tooltip;

	private FlatStyle flatStyle;

	/// <summary>
	/// While this is set, the pointer neither turns the background to the highlight colour nor
	/// marks the state as MouseOver.
	/// </summary>
	private bool locked;

	/// <summary>
	/// Shown in grey whenever Text is empty or whitespace.
	/// </summary>
	private string defaultText = "Click";

	private bool showArrow;

	private IContainer components = null;

	public ContentAlignment TextAlignment
	{
		get
		{
			return textAlignment;
		}
		set
		{
			textAlignment = value;
		}
	}

	public ContentAlignment ImageAlignment
	{
		get
		{
			return imageAlignment;
		}
		set
		{
			imageAlignment = value;
		}
	}

	public Image Image
	{
		get
		{
			return image;
		}
		set
		{
			image = value;
			// Clearing the cached grey copy makes the next disabled paint rebuild it from the new
			// image.
			disabledImage = null;
		}
	}

	public Size ImageSize
	{
		get
		{
			return imageSize;
		}
		set
		{
			imageSize = value;
		}
	}

	public bool UseHoverColor
	{
		get
		{
			return useHoverColor;
		}
		set
		{
			useHoverColor = value;
		}
	}

	public Color HoverColor
	{
		get
		{
			return hoverColor;
		}
		set
		{
			hoverColor = value;
		}
	}

	public FlatStyle FlatStyle
	{
		get
		{
			return flatStyle;
		}
		set
		{
			flatStyle = value;
		}
	}

	public bool Locked
	{
		get
		{
			return locked;
		}
		set
		{
			locked = value;
			// Repaints at once because the lock changes whether the hover colour applies.
			Refresh();
		}
	}

	public string DefaultText
	{
		get
		{
			return defaultText;
		}
		set
		{
			defaultText = value;
		}
	}

	public bool ShowArrow
	{
		get
		{
			return showArrow;
		}
		set
		{
			showArrow = value;
		}
	}

	public StatusButton()
	{
		InitializeComponent();
		DoubleBuffered = true;
		TrimText = false;
		SetStyle(ControlStyles.SupportsTransparentBackColor, value: true);
		BackColor = NUIManager.Palette.Window;
		BorderStyle = BorderStyle.None;
		flatStyle = FlatStyle.Flat;
		locked = false;
		// Created here so that OnMouseEnter can show it once ContentText is set; Dispose releases
		// it.
		Tooltip = new NTooltipInfo();
	}

	protected override void OnMouseEnter(EventArgs e)
	{
		base.OnMouseEnter(e);
		// Refresh repaints synchronously, so the hover colour is drawn before the tooltip is
		// shown.
		Refresh();
		if (Tooltip != null && Tooltip.ContentText != null)
		{
			NTooltipController.Instance.Display(this, Tooltip);
		}
		Cursor = Cursors.Hand;
	}

	protected override void OnMouseLeave(EventArgs e)
	{
		base.OnMouseLeave(e);
		Refresh();
		Cursor = Cursors.Default;
	}

	protected override void OnEnter(EventArgs e)
	{
		base.OnEnter(e);
		Invalidate();
	}

	protected override void OnLeave(EventArgs e)
	{
		base.OnLeave(e);
		Invalidate();
	}

	protected override void OnPaint(PaintEventArgs pevent)
	{
		// num is the margin in pixels used for placing the image and trimming the text; it starts
		// at 3.
		int num = 3;
		Rectangle rectangle = default(Rectangle);
		Graphics graphics = pevent.Graphics;
		Point point = Control.MousePosition;
		Pen pen = new Pen(NUIManager.Palette.ControlBorder);
		bool flag = false;
		bool focused = Focused;
		bool enabled = Enabled;
		Color color;
		Nevron.UI.WinForm.Controls.InteractiveState interactiveState = Nevron.UI.WinForm.Controls.InteractiveState.Normal;
		focused = Focused;
		// Hover is judged from the current pointer position rather than from the enter and leave
		// events.
		point = PointToClient(point);
		if (enabled)
		{
			color = BackColor;
			if (ClientRectangle.Contains(point) && !locked)
			{
				interactiveState = Nevron.UI.WinForm.Controls.InteractiveState.MouseOver;
				flag = true;
				color = NUIManager.Palette.Highlight;
			}
			else if (UseHoverColor)
			{
				color = HoverColor;
			}
		}
		else
		{
			color = NColorHelper.IncreaseBrightness(BackColor, -30);
		}
		graphics.Clear(color);
		// The strip width comes from AppHelpers.ScaleHorizontal(19), and rectangle2 keeps the
		// strip as the place for the drop-down arrow when there is no image.
		int num2 = AppHelpers.ScaleHorizontal(19);
		int num3;
		Rectangle rectangle2 = new Rectangle(Width - num2, 0, num2, Height);
		if (flatStyle != FlatStyle.Flat)
		{
			Rectangle rectangle3 = new Rectangle(Width - num2, 0, num2, Height);
			Color color2;
			Color color3;
			if (enabled)
			{
				if (flag || focused)
				{
					color2 = NUIManager.Palette.HighlightLight;
					color3 = NUIManager.Palette.HighlightDark;
				}
				else
				{
					color2 = NUIManager.Palette.ControlLight;
					color3 = NUIManager.Palette.ControlDark;
				}
			}
			else
			{
				// A disabled control uses one darkened Control colour for both gradient ends.
				color2 = (color3 = NColorHelper.IncreaseBrightness(color2 = NUIManager.Palette.Control, -30));
			}
			NUIRenderer.Fill(graphics, rectangle3, 90f, color2, color3, NUIManager.Palette.BlendStyle, FillRounding);
			graphics.DrawLine(pen, rectangle3.X, 0, rectangle3.X, rectangle3.Height);
			// The margin widens to centre the image in the strip when that leaves more than 3
			// pixels: a 19-pixel strip with a 9-pixel image gives 5, while a 16-pixel image gives
			// 1 and the margin stays 3.
			num2 = (num2 - ImageSize.Width) / 2;
			if (num2 > num)
			{
				num = num2;
			}
			if (focused)
			{
				// The focus panel spans from the left edge up to the strip, inset 2 pixels on each
				// side.
				rectangle3 = new Rectangle(0, 0, rectangle3.X, rectangle3.Height - 1);
				rectangle3.Inflate(-2, -2);
				NUIRenderer.Fill(graphics, rectangle3, 90f, color2, color3, NUIManager.Palette.BlendStyle, FillRounding);
				graphics.DrawRectangle(pen, rectangle3);
			}
		}
		graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.None;
		graphics.DrawRectangle(pen, 0, 0, Width - 1, Height - 1);
		if (image != null)
		{
			ContentAlignment contentAlignment = ImageAlignment;
			// Edge alignments sit at the margin and centred ones are centred; any other value uses
			// the margin on both axes. With Width 100, Height 30 and a 16x16 ImageSize,
			// MiddleCenter gives (42, 7), which the increments below move to (43, 8).
			switch (contentAlignment)
			{
			default:
			{
				num2 = (num3 = num);
				break;
			}
			case ContentAlignment.MiddleCenter:
			{
				num2 = (Width - ImageSize.Width) / 2;
				num3 = (Height - ImageSize.Height) / 2;
				break;
			}
			case ContentAlignment.MiddleLeft:
			{
				num2 = num;
				num3 = (Height - ImageSize.Height) / 2;
				break;
			}
			case ContentAlignment.TopLeft:
			{
				num2 = num;
				num3 = num;
				break;
			}
			case ContentAlignment.TopCenter:
			{
				num2 = (Width - ImageSize.Width) / 2;
				num3 = num;
				break;
			}
			case ContentAlignment.TopRight:
			{
				num2 = Width - num - ImageSize.Width;
				num3 = num;
				break;
			}
			case ContentAlignment.BottomLeft:
			{
				num2 = num;
				num3 = Height - num - ImageSize.Height;
				break;
			}
			case ContentAlignment.MiddleRight:
			{
				num2 = Width - num - ImageSize.Width;
				num3 = (Height - ImageSize.Height) / 2;
				break;
			}
			case ContentAlignment.BottomRight:
			{
				num2 = Width - num - ImageSize.Width;
				num3 = Height - num - ImageSize.Height;
				break;
			}
			case ContentAlignment.BottomCenter:
			{
				num2 = (Width - ImageSize.Width) / 2;
				num3 = Height - num - ImageSize.Height;
				break;
			}
			}
			num2++;
			num3++;
			rectangle2 = new Rectangle(num2, num3, ImageSize.Width, ImageSize.Height);
			rectangle = new Rectangle(0, 0, image.Width, image.Height);
			if (Enabled)
			{
				graphics.DrawImage(image, rectangle2, rectangle, GraphicsUnit.Pixel);
			}
			else
			{
				// The grey copy is made once and cached until Image is replaced.
				if (disabledImage == null)
				{
					disabledImage = AppHelpers.ToGrayscaleBitmap(image);
				}
				graphics.DrawImage(disabledImage, rectangle2, rectangle, GraphicsUnit.Pixel);
			}
		}
		else if (ShowArrow)
		{
			DrawDropDownArrow(graphics, rectangle2, interactiveState);
		}
		string text = GetDisplayText(out var isDefaultText);
		if (!string.IsNullOrWhiteSpace(text))
		{
			SolidBrush solidBrush;
			RectangleF layoutRectangle = new RectangleF(3f, 0f, Width - 5, Height);
			// Default text always paints grey, as does any text while the control is disabled.
			if (Enabled && !isDefaultText)
			{
				solidBrush = new SolidBrush(NUIManager.Palette.ControlText);
			}
			else
			{
				solidBrush = new SolidBrush(Color.Gray);
			}
			StringFormat stringFormat = CreateStringFormat();
			if (TrimText)
			{
				SizeF sizeF = graphics.MeasureString(text, Font);
				// Available width starts as the whole control, and with an image it loses the
				// margin and the image width, for example 100 - 3 - 16 = 81.
				float num4 = Width;
				if (image != null)
				{
					num4 = num4 - (float)num - (float)ImageSize.Width;
				}
				if (sizeF.Width > num4)
				{
					text = TruncateText(text, graphics, Font, (int)num4);
				}
			}
			graphics.DrawString(text, Font, solidBrush, layoutRectangle, stringFormat);
		}
	}

	/// <summary>
	/// Fits a downward arrow into bounds shrunk by 6 pixels: the width is made even, the height is
	/// half of it, and the arrow is centred vertically with an odd gap rounded up. A 19x30 strip
	/// becomes a 7x18 box, so the arrow is 6x3, placed 8 pixels below the box top.
	/// </summary>
	private void DrawDropDownArrow(Graphics graphics, Rectangle bounds, Nevron.UI.WinForm.Controls.InteractiveState state)
	{
		// bounds is a copy, so inflating it does not change the caller's rectangle.
		bounds.Inflate(-6, -6);
		Rectangle empty = Rectangle.Empty;
		int num = bounds.Width;
		if (num % 2 != 0)
		{
			num--;
		}
		empty.Width = num;
		empty.Height = num / 2;
		empty.X = bounds.X;
		int num2 = bounds.Height - empty.Height;
		if (num2 % 2 != 0)
		{
			num2++;
		}
		empty.Y = bounds.Top + num2 / 2;
		bool isWindowsClassicThemeEnabled = NUIManager.Palette.IsWindowsClassicThemeEnabled;
		Color controlText = NUIManager.Palette.ControlText;
		Color color = Color.Black;
		// MouseOver and Pressed use the highlight text colour, or control text under the classic
		// theme, where pressing also nudges the arrow by one pixel; any other non-normal state
		// keeps black.
		if (state != Nevron.UI.WinForm.Controls.InteractiveState.Normal)
		{
			if (state == Nevron.UI.WinForm.Controls.InteractiveState.MouseOver || state == Nevron.UI.WinForm.Controls.InteractiveState.Pressed)
			{
				color = ((!isWindowsClassicThemeEnabled) ? NUIManager.Palette.HighlightText : NUIManager.Palette.ControlText);
				if (isWindowsClassicThemeEnabled && state == Nevron.UI.WinForm.Controls.InteractiveState.Pressed)
				{
					empty.Offset(1, 1);
				}
			}
		}
		else
		{
			color = ((!Enabled) ? NColorHelper.IncreaseBrightness(controlText, -100) : controlText);
		}
		NUIRenderer.DrawArrow(graphics, empty, Direction.Down, color, true);
	}

	private string GetDisplayText(out bool isDefaultText)
	{
		// Whitespace-only Text counts as empty, and the flag tells OnPaint to draw the fallback in
		// grey.
		isDefaultText = string.IsNullOrWhiteSpace(Text);
		if (isDefaultText)
		{
			return DefaultText;
		}
		return Text;
	}

	private StringFormat CreateStringFormat()
	{
		StringFormat stringFormat = new StringFormat();
		// Horizontal placement goes to Alignment and vertical placement to LineAlignment; a value
		// outside the nine cases leaves both at Near, the StringFormat default.
		switch (textAlignment)
		{
		case ContentAlignment.MiddleCenter:
			stringFormat.Alignment = StringAlignment.Center;
			stringFormat.LineAlignment = StringAlignment.Center;
			break;
		case ContentAlignment.MiddleLeft:
			stringFormat.Alignment = StringAlignment.Near;
			stringFormat.LineAlignment = StringAlignment.Center;
			break;
		case ContentAlignment.TopLeft:
			stringFormat.Alignment = StringAlignment.Near;
			stringFormat.LineAlignment = StringAlignment.Near;
			break;
		case ContentAlignment.TopCenter:
			stringFormat.Alignment = StringAlignment.Center;
			stringFormat.LineAlignment = StringAlignment.Near;
			break;
		case ContentAlignment.TopRight:
			stringFormat.Alignment = StringAlignment.Far;
			stringFormat.LineAlignment = StringAlignment.Near;
			break;
		case ContentAlignment.BottomLeft:
			stringFormat.Alignment = StringAlignment.Near;
			stringFormat.LineAlignment = StringAlignment.Far;
			break;
		case ContentAlignment.MiddleRight:
			stringFormat.Alignment = StringAlignment.Far;
			stringFormat.LineAlignment = StringAlignment.Center;
			break;
		case ContentAlignment.BottomRight:
			stringFormat.Alignment = StringAlignment.Far;
			stringFormat.LineAlignment = StringAlignment.Far;
			break;
		case ContentAlignment.BottomCenter:
			stringFormat.Alignment = StringAlignment.Center;
			stringFormat.LineAlignment = StringAlignment.Far;
			break;
		}
		// NoWrap keeps the text on one line.
		stringFormat.FormatFlags = StringFormatFlags.NoWrap;
		return stringFormat;
	}

	/// <summary>
	/// Cuts the text at a word boundary that fits maxWidth pixels and appends "..."; a space or
	/// punctuation other than ')' or ']' counts as a boundary. Text that already ends with "..." is
	/// returned unchanged, so it is never shortened twice.
	/// </summary>
	private string TruncateText(string text, Graphics graphics, Font font, int maxWidth)
	{
		// num ends the longest boundary prefix known to fit, and num2 becomes the index just
		// before the end of the first prefix that does not fit.
		int num = 0;
		int num2 = 0;
		int i;
		try
		{
			if (text.EndsWith("..."))
			{
				return text;
			}
			char[] array = text.ToCharArray();
			while (true)
			{
				// Each pass extends the prefix to the next boundary and stops at the first prefix
				// that is too wide or at the end of the text. For Load case A, where Load case
				// fits, num goes 4 then 9, and then i reaches 11 and the loop stops.
				for (i = num + 1; i < array.Length && !(array[i] == ' ' || (char.IsPunctuation(array[i]) && array[i] != ')' && array[i] != ']')); i++)
				{
				}
				string s = text.Substring(0, i);
				if (graphics.MeasureString(s, font).Width > (float)maxWidth || i == array.Length)
				{
					break;
				}
				num = i;
			}
			num2 = i - 1;
			num = num2;
			// Walks back to the nearest boundary at or before num2, which in the example is index
			// 9, the space, giving Load case...
			for (; num >= 0 && !(array[num] == ' ' || (char.IsPunctuation(array[num]) && array[num] != ')' && array[num] != ']')); num--)
			{
			}
			// When no boundary lies past the first character, the prefix grows one character at a
			// time until it is too wide or reaches num2, and then 3 characters are dropped to make
			// room for the ellipsis.
			if (num <= 0)
			{
				num = 1;
				while (num < num2)
				{
					string s2 = text.Substring(0, num);
					if (graphics.MeasureString(s2, font).Width > (float)maxWidth)
					{
						break;
					}
					num++;
				}
				num -= 3;
			}
			if (num > 0)
			{
				text = text.Substring(0, num) + "...";
			}
		}
		catch
		{
		}
		return text;
	}

	protected override void Dispose(bool disposing)
	{
		if (disposing && components != null)
		{
			components.Dispose();
		}
		base.Dispose(disposing);
		// The tooltip is disposed after the base control, whether or not disposing is true.
		if (Tooltip != null)
		{
			Tooltip.Dispose();
		}
	}

	private void InitializeComponent()
	{
		SuspendLayout();
		base.AutoScaleDimensions = new System.Drawing.SizeF(6f, 13f);
		base.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
		Name = "StatusButton";
		base.Size = new System.Drawing.Size(293, 37);
		ResumeLayout(false);
	}
}
