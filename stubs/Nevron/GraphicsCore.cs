// Stand-in for the Nevron UI library: Nevron.GraphicsCore (sizes, rectangles, points, colours,
// fill styles, devices). Only what the program calls.
using System;
using System.Drawing;

namespace Nevron.GraphicsCore
{
	using Graphics = global::System.Drawing.Graphics;

	public struct NSize
	{
		public static readonly NSize Empty = new NSize(0, 0);

		public static readonly NSize Zero = new NSize(0, 0);

		public NSize(int width, int height) { Width = width; Height = height; }

		public NSize(double width, double height) : this((int)width, (int)height) { }

		public NSize(Size size) : this(size.Width, size.Height) { }

		public Size ToSize() => new Size(Width, Height);

		public bool IsEmpty => Width == 0 && Height == 0;

		public static bool operator ==(NSize a, NSize b) => a.Width == b.Width && a.Height == b.Height;

		public static bool operator !=(NSize a, NSize b) => !(a == b);

		public override bool Equals(object obj) => obj is NSize other && this == other;

		public override int GetHashCode() => Width ^ (Height << 16);

		public int Width { get; set; }

		public int Height { get; set; }

		public static implicit operator Size(NSize size) => new Size(size.Width, size.Height);

		public static implicit operator NSize(Size size) => new NSize(size.Width, size.Height);
	}

	public struct NPoint
	{
		public static readonly NPoint Empty = new NPoint(0, 0);

		public NPoint(int x, int y) { X = x; Y = y; }

		public NPoint(double x, double y) : this((int)x, (int)y) { }

		public NPoint(Point point) : this(point.X, point.Y) { }

		public int X { get; set; }

		public int Y { get; set; }

		public static implicit operator Point(NPoint point) => new Point(point.X, point.Y);

		public static implicit operator NPoint(Point point) => new NPoint(point.X, point.Y);
	}

	public struct NRectangle
	{
		public static readonly NRectangle Empty = new NRectangle(0, 0, 0, 0);

		public NRectangle(int x, int y, int width, int height) { X = x; Y = y; Width = width; Height = height; }

		public NRectangle(double x, double y, double width, double height) : this((int)x, (int)y, (int)width, (int)height) { }

		public NRectangle(Rectangle r) : this(r.X, r.Y, r.Width, r.Height) { }

		public NRectangle(NPoint location, NSize size) : this(location.X, location.Y, size.Width, size.Height) { }

		public int Left => X;

		public int Top => Y;

		public int Right => X + Width;

		public int Bottom => Y + Height;

		public NPoint Location => new NPoint(X, Y);

		public NSize Size => new NSize(Width, Height);

		public bool IsEmpty => Width <= 0 || Height <= 0;

		public bool Contains(int x, int y) => x >= X && x < Right && y >= Y && y < Bottom;

		public bool Contains(Point point) => Contains(point.X, point.Y);

		public bool IntersectsWith(NRectangle other) => ToRectangle().IntersectsWith(other.ToRectangle());

		public void Offset(int dx, int dy) { X += dx; Y += dy; }

		public void Inflate(int dx, int dy) { X -= dx; Y -= dy; Width += 2 * dx; Height += 2 * dy; }

		public Rectangle ToRectangle() => new Rectangle(X, Y, Width, Height);

		public RectangleF ToRectangleF() => new RectangleF(X, Y, Width, Height);

		public int X { get; set; }

		public int Y { get; set; }

		public int Width { get; set; }

		public int Height { get; set; }

		public static implicit operator Rectangle(NRectangle r) => new Rectangle(r.X, r.Y, r.Width, r.Height);

		public static implicit operator NRectangle(Rectangle r) => new NRectangle(r.X, r.Y, r.Width, r.Height);
	}

	public class NColor { }

	public class NArgbColor : NColor
	{
		public NArgbColor(Color color) { Color = color; }

		public Color Color { get; }
	}

	public class NResolution
	{
		public NResolution(Graphics graphics) { DpiX = graphics.DpiX; DpiY = graphics.DpiY; }

		public float DpiX { get; }

		public float DpiY { get; }
	}

	public class NMatrix2DF
	{
		public NMatrix2DF() { }

		public NMatrix2DF(float offsetX, float offsetY) { OffsetX = offsetX; OffsetY = offsetY; }

		public float OffsetX { get; set; }

		public float OffsetY { get; set; }
	}

	public class NFillStyle { }

	public class NColorFillStyle : NFillStyle
	{
		public NColorFillStyle(NColor color) { Color = color; }

		public NColor Color { get; }
	}

	/// <summary>A drawing device bound to a Graphics.</summary>
	public class N2DDevice
	{
		public Graphics Graphics { get; private set; }

		public void Attach(Graphics graphics) { Graphics = graphics; }

		public void Detach() { Graphics = null; }
	}

	public class N2DDeviceGDI : N2DDevice
	{
		public N2DDeviceGDI(Graphics graphics, NResolution resolution) { Attach(graphics); Resolution = resolution; }

		public NResolution Resolution { get; }
	}
}
