// Stand-in for the Nevron UI library: Nevron.UI (light-weight UI elements, paint context, padding,
// colour helpers) and Nevron.UI.WinForm. Only what the program calls; nothing here draws.
using System;
using System.Drawing;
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

	public class NTickInfo
	{
		public NTickInfo(int length, int frequency, TickStyle style) { Length = length; Frequency = frequency; Style = style; }

		public int Length { get; set; }

		public int Frequency { get; set; }

		public TickStyle Style { get; set; }
	}

	public class NThemeFontInfo
	{
		public NThemeFontInfo(string name, double size, FontStyleEx style) { Name = name; Size = size; Style = style; }

		public string Name { get; set; }

		public double Size { get; set; }

		public FontStyleEx Style { get; set; }
	}

	public class NGdiPlusTextFormat { }

	public class NPaintContext
	{
		public static NPaintContext Default => new NPaintContext(null);

		public NPaintContext(Graphics graphics) { Graphics = graphics; }

		public Graphics Graphics { get; set; }
	}

	public class NPopupAnimationInfo { }

	public class NHyperLinkEventArgs : EventArgs
	{
		public NHyperLinkEventArgs(string url) { Url = url; }

		public string Url { get; }
	}

	public class NDisposableObject : IDisposable
	{
		public virtual void Dispose() { }
	}

	public class NUIElement : NDisposableObject
	{
		public NPadding Padding { get; set; }
	}

	public class NVisualElement : NUIElement
	{
		public bool Animatable { get; set; }

		public virtual void Paint(NPaintContext context) { }

		public void ClearRenderCache() { }
	}

	public class NBoundableElement : NVisualElement
	{
		public NRectangle DeviceBounds { get; set; }

		public NSize PreferredSize { get; set; }

		public virtual NSize GetPreferredSize(NSize proposedSize) => PreferredSize;
	}

	public class NUIFrameworkElement : NBoundableElement
	{
		public object Tag { get; set; }
	}

	public class NElementStyle
	{
		public NFillStyle TextFillStyle { get; set; }

		public NThemeFontInfo FontInfo { get; set; }
	}

	public class NThemableElement : NUIFrameworkElement
	{
		public NElementStyle Style { get; } = new NElementStyle();
	}

	public class NImageAndTextItem : NThemableElement
	{
		public NImageAndTextItem() { }

		public NImageAndTextItem(string text) { Text = text; }

		public string Text { get; set; }

		public Image Image { get; set; }
	}

	public class NLabelElement : NImageAndTextItem
	{
		public virtual void PaintText(NPaintContext context) { }

		public NLabelElement() { }

		public NLabelElement(string text) : base(text) { }
	}

	public class NRangeElement : NThemableElement
	{
		public int Value { get; set; }

		public int Minimum { get; set; }

		public int Maximum { get; set; } = 100;
	}

	public static class NColorHelper
	{
		public static Color ToGrayScale(Color color)
		{
			int gray = (int)(color.R * 0.3 + color.G * 0.59 + color.B * 0.11);
			return Color.FromArgb(color.A, gray, gray, gray);
		}

		public static Color Dark(Color color) => ControlPaint.Dark(color);

		public static Color LightLight(Color color) => ControlPaint.LightLight(color);
	}

	public static class NGripperRenderer
	{
		public static void DrawGripper(Graphics graphics, Rectangle bounds, Color color, GripperStyle style, Orientation orientation) { }
	}
}

namespace Nevron.UI.WinForm
{
	using Graphics = global::System.Drawing.Graphics;

	/// <summary>A control hosting light-weight UI elements.</summary>
	public class NUIElementHost : Control
	{
		protected virtual NPaintContext CreatePaintContext(Graphics graphics, NRectangle paintRect, NRectangle clipRect) => new NPaintContext(graphics);
	}
}
