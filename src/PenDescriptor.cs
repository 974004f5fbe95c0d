/*
 * Holds line settings and builds a cached System.Drawing.Pen from them when needed. Each Set
 * method flags changed only when the value really differs. GetPen rebuilds the pen through
 * ApplyPenSettings when that flag is set or no pen exists, then clears the flag. For a pen stroked
 * with a texture, taken from an assigned bitmap or from a hatch pattern from BrushBitmapFactory,
 * GetPen redoes the brush transform on every call from BrushOrigin and Resolution. Those two
 * setters therefore do not mark changed, yet their values still reach the brush.
 */
using System;

internal class PenDescriptor
{
	/// <summary>
	/// Cached pen returned by GetPen; null until the first build and whenever the settings produce
	/// no visible line.
	/// </summary>
	private System.Drawing.Pen pen;

	private TatukGIS.NDK.TGIS_Color color;

	private int width;

	private TatukGIS.NDK.TGIS_PenStyle penStyle;

	private TatukGIS.NDK.TGIS_LineCap lineCap;

	private TatukGIS.NDK.TGIS_LineJoin lineJoin;

	private TatukGIS.NDK.TGIS_Bitmap bitmap;

	private System.Drawing.Point brushOrigin;

	private TatukGIS.NDK.TGIS_BrushStyle brushStyle;

	/// <summary>
	/// Pixels per inch used to scale texture brushes against a 96 dpi base.
	/// </summary>
	private int resolution;

	/// <summary>
	/// Set when any pen-defining property changes; GetPen clears it after rebuilding.
	/// </summary>
	private bool changed;

	/// <summary>
	/// Passed by ref to the static ApplyPenSettings: owner is the descriptor whose pen is rebuilt,
	/// brush holds any texture brush made along the way, and patternFactory supplies hatch bitmaps.
	/// </summary>
	internal struct PenBuildContext
	{
		public PenDescriptor owner;

		public System.Drawing.Brush brush;

		public BrushBitmapFactory patternFactory;
	}

	public TatukGIS.NDK.TGIS_Color Color()
	{
		return color;
	}

	public void Color(TatukGIS.NDK.TGIS_Color value)
	{
		SetColor(value);
	}

	public int Width()
	{
		return width;
	}

	public void Width(int value)
	{
		SetWidth(value);
	}

	public TatukGIS.NDK.TGIS_PenStyle PenStyle()
	{
		return penStyle;
	}

	public void PenStyle(TatukGIS.NDK.TGIS_PenStyle value)
	{
		SetPenStyle(value);
	}

	public TatukGIS.NDK.TGIS_Bitmap Bitmap()
	{
		return bitmap;
	}

	public void Bitmap(TatukGIS.NDK.TGIS_Bitmap value)
	{
		SetBitmap(value);
	}

	public int Resolution()
	{
		return resolution;
	}

	/// <summary>
	/// Not flagged as a change, because GetPen applies the resolution to the brush transform on
	/// every call.
	/// </summary>
	public void Resolution(int value)
	{
		resolution = value;
	}

	protected internal void SetColor(TatukGIS.NDK.TGIS_Color value)
	{
		if (color.ARGB != value.ARGB)
		{
			color = value;
			changed = true;
		}
	}

	protected internal void SetWidth(int value)
	{
		if (width != value)
		{
			width = value;
			changed = true;
		}
	}

	protected internal void SetPenStyle(TatukGIS.NDK.TGIS_PenStyle value)
	{
		if (penStyle != value)
		{
			penStyle = value;
			changed = true;
		}
	}

	protected internal void SetLineCap(TatukGIS.NDK.TGIS_LineCap value)
	{
		if (lineCap != value)
		{
			lineCap = value;
			changed = true;
		}
	}

	protected internal void SetLineJoin(TatukGIS.NDK.TGIS_LineJoin value)
	{
		if (lineJoin != value)
		{
			lineJoin = value;
			changed = true;
		}
	}

	protected internal void SetBitmap(TatukGIS.NDK.TGIS_Bitmap value)
	{
		// Flags a change when the reference differs, or when a non-null current bitmap's Equals
		// rejects the new value.
		if ((object)bitmap != value || ((object)bitmap != null && !((object)bitmap).Equals(value)))
		{
			bitmap = value;
			changed = true;
		}
	}

	protected internal void SetBrushStyle(TatukGIS.NDK.TGIS_BrushStyle value)
	{
		if (brushStyle != value)
		{
			brushStyle = value;
			changed = true;
		}
	}

	internal System.Drawing.Drawing2D.DashStyle GetDashStyle()
	{
		System.Drawing.Drawing2D.DashStyle result;
		switch (penStyle)
		{
			// Styles without a GDI+ match, including Clear, fall back to Solid; ApplyPenSettings
			// never builds a pen for Clear.
			default:
				result = System.Drawing.Drawing2D.DashStyle.Solid;
				break;
			case TatukGIS.NDK.TGIS_PenStyle.Solid:
				result = System.Drawing.Drawing2D.DashStyle.Solid;
				break;
			case TatukGIS.NDK.TGIS_PenStyle.Dash:
				result = System.Drawing.Drawing2D.DashStyle.Dash;
				break;
			case TatukGIS.NDK.TGIS_PenStyle.Dot:
				result = System.Drawing.Drawing2D.DashStyle.Dot;
				break;
			case TatukGIS.NDK.TGIS_PenStyle.DashDot:
				result = System.Drawing.Drawing2D.DashStyle.DashDot;
				break;
			case TatukGIS.NDK.TGIS_PenStyle.DashDotDot:
				result = System.Drawing.Drawing2D.DashStyle.DashDotDot;
				break;
		}
		return result;
	}

	internal System.Drawing.Drawing2D.LineCap ToCapStyle(TatukGIS.NDK.TGIS_LineCap value)
	{
		System.Drawing.Drawing2D.LineCap result;
		switch (value)
		{
			// Unknown caps map to Round, the constructor's default.
			default:
				result = System.Drawing.Drawing2D.LineCap.Round;
				break;
			case TatukGIS.NDK.TGIS_LineCap.Flat:
				result = System.Drawing.Drawing2D.LineCap.Flat;
				break;
			case TatukGIS.NDK.TGIS_LineCap.Square:
				result = System.Drawing.Drawing2D.LineCap.Square;
				break;
			case TatukGIS.NDK.TGIS_LineCap.Round:
				result = System.Drawing.Drawing2D.LineCap.Round;
				break;
		}
		return result;
	}

	internal System.Drawing.Drawing2D.LineJoin ToJoinStyle(TatukGIS.NDK.TGIS_LineJoin value)
	{
		System.Drawing.Drawing2D.LineJoin result;
		switch (value)
		{
			// Unknown joins map to Round, the constructor's default.
			default:
				result = System.Drawing.Drawing2D.LineJoin.Round;
				break;
			case TatukGIS.NDK.TGIS_LineJoin.Bevel:
				result = System.Drawing.Drawing2D.LineJoin.Bevel;
				break;
			case TatukGIS.NDK.TGIS_LineJoin.Miter:
				result = System.Drawing.Drawing2D.LineJoin.Miter;
				break;
			case TatukGIS.NDK.TGIS_LineJoin.Round:
				result = System.Drawing.Drawing2D.LineJoin.Round;
				break;
		}
		return result;
	}

	public PenDescriptor()
	{
		color = TatukGIS.NDK.TGIS_Color.Black;
		width = 1;
		penStyle = TatukGIS.NDK.TGIS_PenStyle.Solid;
		brushStyle = TatukGIS.NDK.TGIS_BrushStyle.Solid;
		lineCap = TatukGIS.NDK.TGIS_LineCap.Round;
		lineJoin = TatukGIS.NDK.TGIS_LineJoin.Round;
		bitmap = null;
		brushOrigin = TatukGIS.RTL.__Global.Point(0, 0);
		pen = null;
		// changed starts false, but pen is null, so the first GetPen call still builds a pen.
		changed = false;
	}

	public System.Drawing.Pen GetPen(BrushBitmapFactory patternFactory)
	{
		var context = new PenBuildContext { };
		context.owner = this;
		context.patternFactory = patternFactory;
		// When the settings yield no pen, pen stays null and every later call tries to build it
		// again.
		if (pen == null || changed)
		{
			ApplyPenSettings(ref context);
		}
		if (pen != null && pen.Brush != null && pen.Brush is System.Drawing.TextureBrush)
		{
			// The brush is cloned and its transform reset before rebuilding, so translate and
			// scale don't pile up across calls; e.g. resolution 192 gives a scale of 2, so an
			// 8-pixel hatch tile covers 16 pixels.
			context.brush = pen.Brush.Clone() as System.Drawing.TextureBrush;
			(context.brush as System.Drawing.TextureBrush).ResetTransform();
			(context.brush as System.Drawing.TextureBrush).TranslateTransform((float)brushOrigin.X, (float)brushOrigin.Y);
			(context.brush as System.Drawing.TextureBrush).ScaleTransform((float)((double)resolution / 96.0), (float)((double)resolution / 96.0));
			pen.Brush = context.brush;
		}
		System.Drawing.Pen result = pen;
		// Clears the flag even when no pen was built.
		changed = false;
		return result;
	}

	public TatukGIS.NDK.TGIS_LineCap LineCap()
	{
		return lineCap;
	}

	public void LineCap(TatukGIS.NDK.TGIS_LineCap value)
	{
		SetLineCap(value);
	}

	public TatukGIS.NDK.TGIS_LineJoin LineJoin()
	{
		return lineJoin;
	}

	public void LineJoin(TatukGIS.NDK.TGIS_LineJoin value)
	{
		SetLineJoin(value);
	}

	public TatukGIS.NDK.TGIS_BrushStyle BrushStyle()
	{
		return brushStyle;
	}

	public void BrushStyle(TatukGIS.NDK.TGIS_BrushStyle value)
	{
		SetBrushStyle(value);
	}

	public System.Drawing.Point BrushOrigin()
	{
		return brushOrigin;
	}

	/// <summary>
	/// Like Resolution, not flagged as a change; GetPen reads it on every call.
	/// </summary>
	public void BrushOrigin(System.Drawing.Point value)
	{
		brushOrigin = value;
	}

	internal static void ApplyPenSettings(ref PenBuildContext context)
	{
		float[] dashPattern = null;
		// A Clear pen style or a zero width means no line, so pen becomes null.
		if (context.owner.penStyle != TatukGIS.NDK.TGIS_PenStyle.Clear && context.owner.width != 0)
		{
			// An assigned bitmap takes precedence over brushStyle.
			if ((object)context.owner.bitmap != null)
			{
				context.brush = new System.Drawing.TextureBrush(context.owner.bitmap.NativeBitmap as System.Drawing.Image);
				context.owner.pen = new System.Drawing.Pen(context.brush, context.owner.width);
			}
			else
			{
				// A Clear brush returns here, before the dash, join and cap steps.
				if (context.owner.brushStyle == TatukGIS.NDK.TGIS_BrushStyle.Clear)
				{
					context.owner.pen = null;
					return;
				}
				if (context.owner.brushStyle != TatukGIS.NDK.TGIS_BrushStyle.Solid)
				{
					// The factory hands back its cached bitmap, which is shared with any other
					// caller asking for the same style and color.
					System.Drawing.Bitmap image = context.patternFactory.GetBrushBitmap(context.owner.color, context.owner.brushStyle);
					context.brush = new System.Drawing.TextureBrush(image);
					context.owner.pen = new System.Drawing.Pen(context.brush, context.owner.width);
				}
				else
				{
					context.owner.pen = new System.Drawing.Pen(TatukGIS.RTL.__Global.WinFormsColor(context.owner.color), context.owner.width);
				}
			}
			context.owner.pen.DashStyle = context.owner.GetDashStyle();
			// Thin dotted pens get a custom pattern of 2 on and 3 off; GDI+ scales dash lengths by
			// pen width, so at width 1 that is 2 and 3 pixels.
			if (context.owner.width <= 1 && context.owner.pen.DashStyle == System.Drawing.Drawing2D.DashStyle.Dot)
			{
				context.owner.pen.DashStyle = System.Drawing.Drawing2D.DashStyle.Custom;
				Array.Resize(ref dashPattern, 2);
				dashPattern[0] = 2f;
				dashPattern[1] = 3f;
				context.owner.pen.DashPattern = dashPattern;
			}
			context.owner.pen.LineJoin = context.owner.ToJoinStyle(context.owner.lineJoin);
			context.owner.pen.EndCap = context.owner.ToCapStyle(context.owner.lineCap);
			// Both ends of the line use the same cap.
			context.owner.pen.StartCap = context.owner.pen.EndCap;
		}
		else
		{
			context.owner.pen = null;
		}
	}
}
