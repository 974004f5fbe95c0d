// Stand-in for the Nevron UI library: Nevron.UI (light-weight UI elements, paint context, padding,
// styles, colour and layout helpers) and Nevron.UI.WinForm. Only what the program calls; the
// renderers here draw nothing but the text they are asked to.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Text;
using System.Windows.Forms;
using Nevron.GraphicsCore;

namespace Nevron.UI
{
	using Graphics = global::System.Drawing.Graphics;

	public struct NPadding
	{
		public NPadding(double all) : this((int)all, (int)all, (int)all, (int)all) { }

		public NPadding(int left, int top, int right, int bottom) { Left = left; Top = top; Right = right; Bottom = bottom; }

		public int Left { get; set; }

		public int Top { get; set; }

		public int Right { get; set; }

		public int Bottom { get; set; }

		public int Horizontal => Left + Right;

		public int Vertical => Top + Bottom;

		public int Width => Left + Right;

		public int Height => Top + Bottom;
	}

	public struct NTickInfo
	{
		public NTickInfo(int length, int frequency, TickStyle style) { Length = length; Frequency = frequency; Style = style; }

		public int Length { get; set; }

		public int Frequency { get; set; }

		public TickStyle Style { get; set; }
	}

	public class NThemeFontInfo
	{
		public static NThemeFontInfo Default { get; set; } = new NThemeFontInfo(SystemFonts.DefaultFont.Name, SystemFonts.DefaultFont.Size, FontStyleEx.Regular);

		public NThemeFontInfo() { }

		public NThemeFontInfo(string name, double size, FontStyleEx style) { Name = name; Size = size; Style = style; }

		public string Name { get; set; }

		public double Size { get; set; }

		public FontStyleEx Style { get; set; }

		public Font ToFont() => new Font(Name, (float)Size, (FontStyle)(int)Style);
	}

	public class NGdiPlusTextFormat
	{
		public StringFormatFlags FormatFlags { get; set; }

		public void Apply(StringFormat format) { format.FormatFlags = FormatFlags; }
	}

	public class NGdiTextFormat
	{
		public static NGdiTextFormat Default => new NGdiTextFormat();

		public int FormatMask { get; set; }
	}

	/// <summary>The style of a themable element; holds what is set.</summary>
	public class NThemeStyle : ICloneable
	{
		public NFillStyle TextFillStyle { get; set; }

		public NThemeFontInfo FontInfo { get; set; } = NThemeFontInfo.Default;

		public NGdiPlusTextFormat GdiPlusTextFormat { get; set; } = new NGdiPlusTextFormat();

		public TextRenderMode TextRenderMode { get; set; }

		public TextRenderingHint TextRenderingHint { get; set; }

		public NPoint TextOffset { get; set; }

		public object Clone() => MemberwiseClone();
	}

	public class NPaintContext
	{
		public static NPaintContext Default => new NPaintContext(null);

		public NPaintContext(Graphics graphics) { Initialize(graphics); }

		public Graphics Graphics { get; set; }

		public N2DDevice Device { get; set; }

		public int Type { get; set; }

		public NMatrix2DF RenderTransform { get; set; }

		public Stack<object> Params { get; } = new Stack<object>();

		public Stack<NThemeStyle> Styles { get; } = new Stack<NThemeStyle>();

		public NThemeStyle Style => Styles.Count > 0 ? Styles.Peek() : null;

		public void Initialize(Graphics graphics) { Graphics = graphics; }

		public void Reset()
		{
			Params.Clear();
			Styles.Clear();
			RenderTransform = null;
		}
	}

	public class NPopupAnimationInfo
	{
		public bool FadeIn { get; set; } = true;

		public bool FadeOut { get; set; } = true;
	}

	public class NPopupPlacementInfo
	{
		public PopupPlacement Mode { get; set; }

		public NPoint Offset { get; set; }
	}

	public class NHyperLinkEventArgs : EventArgs
	{
		public NHyperLinkEventArgs(string url) { Url = url; }

		public string Url { get; }
	}

	public delegate void NHyperLinkEventHandler(object sender, NHyperLinkEventArgs e);

	public class NDisposableObject : IDisposable
	{
		public bool IsDisposed { get; private set; }

		public virtual void Dispose() { IsDisposed = true; }
	}

	/// <summary>A node of the light-weight element tree; layout can be suspended and resumed.</summary>
	public class NUINode : NDisposableObject
	{
		public int SuspendCount { get; private set; }

		public void Suspend() { SuspendCount++; }

		public void Resume() => Resume(true);

		public void Resume(bool atomic)
		{
			if (SuspendCount > 0)
				SuspendCount--;
		}
	}

	public class NUIElement : NUINode
	{
		public NPadding Padding { get; set; }

		public bool Visible { get; set; } = true;
	}

	public class NInputElement : NUIElement
	{
		public bool Enabled { get; set; } = true;
	}

	public class NMouseInputElement : NInputElement
	{
		public string TooltipText { get; set; }
	}

	public class NVisualElement : NMouseInputElement
	{
		public bool Animatable { get; set; }

		public virtual void Paint(NPaintContext context) { }

		public void ClearRenderCache() { }
	}

	public class NBoundableElement : NVisualElement
	{
		private NRectangle bounds;

		public NRectangle Bounds { get => bounds; set => bounds = value; }

		public NRectangle DeviceBounds => bounds;

		public int Width { get => bounds.Width; set => bounds.Width = value; }

		public int Height { get => bounds.Height; set => bounds.Height = value; }

		public int Bottom => bounds.Bottom;

		public AutoSizeMask AutoSizeMask { get; set; }

		public NSize PreferredSize { get; set; }

		public NSize MinimumSize { get; set; }

		public virtual NSize GetPreferredSize(NSize proposedSize) => PreferredSize;
	}

	public class NUIFrameworkElement : NBoundableElement
	{
		public object Tag { get; set; }
	}

	public class NThemableElement : NUIFrameworkElement
	{
		public NThemeStyle Style { get; set; } = new NThemeStyle();
	}

	/// <summary>An element showing an image and a text; holds what is set.</summary>
	public class NImageAndTextItem : NThemableElement
	{
		public string Text { get; set; }

		public Image Image { get; set; }

		public Image CurrentImage => Image;

		public NSize ImageSize { get; set; }

		public ImageSizeMode ImageSizeMode { get; set; }

		public ContentAlignment ContentAlign { get; set; } = ContentAlignment.MiddleLeft;

		public ContentAlignment ImageAlign { get; set; } = ContentAlignment.MiddleLeft;

		public ContentAlignment TextAlign { get; set; } = ContentAlignment.MiddleLeft;

		public ImageTextRelation ImageTextRelation { get; set; }

		public int ImageTextSpacing { get; set; }

		public ItemStyle ItemStyle { get; set; }

		public NSize MinimumTextSize { get; set; }

		public RightToLeft RightToLeft { get; set; }

		public NPadding TextMargins { get; set; }

		public TextOrientation TextOrientation { get; set; }

		public bool TreatAsOneEntity { get; set; } = true;

		public bool ClipText { get; set; }

		public event NHyperLinkEventHandler HyperLinkClick;

		public NRectangle GetContentRectangle() => Bounds;

		protected virtual void OnHyperLinkClick(NHyperLinkEventArgs e) => HyperLinkClick?.Invoke(this, e);
	}

	public class NLabelElement : NImageAndTextItem
	{
		public virtual void PaintText(NPaintContext context) { }
	}

	public class NRangeElement : NThemableElement
	{
		private int value;

		public int Value
		{
			get => value;
			set
			{
				if (this.value != value)
				{
					this.value = value;
					ValueChanged?.Invoke(this, EventArgs.Empty);
				}
			}
		}

		public int Minimum { get; set; }

		public int Maximum { get; set; } = 100;

		public int SmallChange { get; set; } = 1;

		public int LargeChange { get; set; } = 10;

		public Orientation Orientation { get; set; }

		public event EventHandler ValueChanged;

		public event NValueUpdateEventHandler ValueUpdateRequested;

		protected virtual void OnValueUpdateRequested(NValueUpdateEventArgs e) => ValueUpdateRequested?.Invoke(this, e);
	}

	public class NValueUpdateEventArgs : EventArgs { }

	public delegate void NValueUpdateEventHandler(object sender, NValueUpdateEventArgs e);

	public static class NColorHelper
	{
		public static Color ToGrayScale(Color color)
		{
			int gray = (int)(color.R * 0.3 + color.G * 0.59 + color.B * 0.11);
			return Color.FromArgb(color.A, gray, gray, gray);
		}

		/// <summary>The grey of a colour, moved toward it by a fraction (0 gives the grey, 1 the colour).</summary>
		public static Color ToGrayScale(Color color, float amount)
		{
			Color gray = ToGrayScale(color);
			int Mix(int g, int c) => (int)(g + (c - g) * amount);
			return Color.FromArgb(color.A, Mix(gray.R, color.R), Mix(gray.G, color.G), Mix(gray.B, color.B));
		}

		public static Color Dark(Color color) => ControlPaint.Dark(color);

		public static Color LightLight(Color color) => ControlPaint.LightLight(color);

		public static Color IncreaseBrightness(Color color, int amount)
		{
			int Clamp(int v) => Math.Max(0, Math.Min(255, v));
			return Color.FromArgb(color.A, Clamp(color.R + amount), Clamp(color.G + amount), Clamp(color.B + amount));
		}
	}

	public static class NGripperRenderer
	{
		public static void DrawGripper(Graphics graphics, Rectangle bounds, Color color, GripperStyle style, Orientation orientation) { }
	}

	public static class NBrushHelper
	{
		public static void ApplyBlend(Brush brush, BlendStyle style) { }
	}

	public static class NTextRenderer
	{
		/// <summary>
		/// The body is empty, so no text appears, whereas the Nevron renderer draws the text with
		/// its formatting markup applied in the given style.
		/// </summary>
		public static void DrawRichText(NPaintContext context, NRectangle bounds, string text, NThemeStyle style, TextOrientation orientation) { }

		public static void DrawText(Graphics graphics, Font font, NRectangle bounds, string text, Color color, int formatMask, TextOrientation orientation)
		{
			// The orientation argument is never read: WinForms TextRenderer always lays the text
			// out horizontally, whereas the Nevron renderer turns it for vertical orientations.
			TextRenderer.DrawText(graphics, text, font, bounds.ToRectangle(), color, (TextFormatFlags)formatMask);
		}
	}

	/// <summary>Layout arithmetic for content inside a rectangle.</summary>
	public static class NLayoutHelper
	{
		public static ContentAlignment RtlTranslateContent(RightToLeft rightToLeft, ContentAlignment alignment)
		{
			if (rightToLeft != RightToLeft.Yes)
				return alignment;
			switch (alignment)
			{
				case ContentAlignment.TopLeft: return ContentAlignment.TopRight;
				case ContentAlignment.TopRight: return ContentAlignment.TopLeft;
				case ContentAlignment.MiddleLeft: return ContentAlignment.MiddleRight;
				case ContentAlignment.MiddleRight: return ContentAlignment.MiddleLeft;
				case ContentAlignment.BottomLeft: return ContentAlignment.BottomRight;
				case ContentAlignment.BottomRight: return ContentAlignment.BottomLeft;
				default: return alignment;
			}
		}

		public static NRectangle GetContentBounds(NRectangle area, NSize size, ContentAlignment alignment)
		{
			int x = area.X, y = area.Y;
			if ((alignment & (ContentAlignment.TopCenter | ContentAlignment.MiddleCenter | ContentAlignment.BottomCenter)) != 0)
				x += (area.Width - size.Width) / 2;
			else if ((alignment & (ContentAlignment.TopRight | ContentAlignment.MiddleRight | ContentAlignment.BottomRight)) != 0)
				x += area.Width - size.Width;
			if ((alignment & (ContentAlignment.MiddleLeft | ContentAlignment.MiddleCenter | ContentAlignment.MiddleRight)) != 0)
				y += (area.Height - size.Height) / 2;
			else if ((alignment & (ContentAlignment.BottomLeft | ContentAlignment.BottomCenter | ContentAlignment.BottomRight)) != 0)
				y += area.Height - size.Height;
			return new NRectangle(x, y, size.Width, size.Height);
		}

		public static NRectangle ApplyPadding(NRectangle bounds, NPadding padding) =>
			new NRectangle(bounds.X + padding.Left, bounds.Y + padding.Top, bounds.Width - padding.Horizontal, bounds.Height - padding.Vertical);
	}

	/// <summary>A text shape painted into a paint context.</summary>
	public class NTextShape
	{
		public string Text { get; set; }

		public TextOrientation Orientation { get; set; }

		/// <summary>
		/// Nothing is painted here, whereas a Nevron text shape draws its text into the given
		/// bounds.
		/// </summary>
		public void Paint(NPaintContext context, NRectangle bounds) { }
	}

	public static class NUISystem
	{
		public static bool ShouldSerializeObject(object value) => false;
	}
}

namespace Nevron.UI.WinForm
{
	using Graphics = global::System.Drawing.Graphics;

	/// <summary>A control hosting light-weight UI elements.</summary>
	public class NUIElementHost : Panel
	{
		protected virtual NPaintContext CreatePaintContext(Graphics graphics, NRectangle paintRect, NRectangle clipRect) =>
			new NPaintContext(graphics) { Device = new N2DDeviceGDI(graphics, new NResolution(graphics)) };
	}
}
