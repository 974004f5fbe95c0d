/// <summary>
/// Wraps a GDI+ `Graphics` surface with TatukGIS font and pen objects so that map labels and lines
/// can be measured and drawn on it. The constructor converts the caller's colour and font, captures
/// the surface DPI and builds one shared `RenderContext` that every text call reuses. `MeasureText`
/// and `DrawText` each copy the current font into that context and call `SetupFont`, which derives
/// a pixel-scaled point size from the font size, DPI and zoom. `MeasureText` also stores the
/// resulting system font, which `MeasureLabel` then hands to the text run. `SetGraphics` moves both
/// the class and its render context to a new surface together.
/// </summary>
internal class GisDrawingContext
{
	private System.Drawing.Graphics graphics;

	private TatukGIS.NDK.TGIS_Color textColor;

	private TatukGIS.NDK.TGIS_Font gisFont;

	private TatukGIS.NDK.TGIS_Pen gisPen;

	/// <summary>
	/// Percentage zoom where 100 means unscaled. Both `ScaleValue` and `SetupFont` divide it by
	/// 100.
	/// </summary>
	public float zoomPercent;

	/// <summary>
	/// Taken from `g.DpiX` in the constructor only. `SetGraphics` does not refresh it.
	/// </summary>
	internal float dpi;

	private RenderContext renderContext;

	/// <summary>
	/// Written only by `MeasureText`. It stays null until a measurement with non-empty text and a
	/// non-zero font size succeeds.
	/// </summary>
	private System.Drawing.Font systemFont;

	[System.Runtime.CompilerServices.SpecialName]
	internal TatukGIS.NDK.TGIS_Font GetGisFont()
	{
		return gisFont;
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal TatukGIS.NDK.TGIS_Pen GetGisPen()
	{
		return gisPen;
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal System.Drawing.Graphics GetGraphics()
	{
		return graphics;
	}

	public GisDrawingContext(System.Drawing.Graphics g, System.Drawing.Font font, System.Drawing.Color color)
	{
		graphics = g;
		gisPen = new TatukGIS.NDK.TGIS_Pen();
		textColor = ConversionExtensions.ToTatukColor(color);
		gisFont = new TatukGIS.NDK.TGIS_Font();
		gisFont.LoadFromFont(font);
		gisFont.Color = textColor;
		dpi = g.DpiX;
		zoomPercent = 100f;
		// Must come after `graphics` is assigned, because the render context is built from that
		// field.
		renderContext = CreateRenderContext();
	}

	private RenderContext CreateRenderContext()
	{
		// The nested initializer sets these properties on the existing `Graphics` object, so the
		// caller's surface itself switches to anti-aliasing and pixel page units.
		return new RenderContext(graphics)
		{
			graphics = 
			{
				SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias,
				TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAlias,
				PageUnit = System.Drawing.GraphicsUnit.Pixel
			}
		};
	}

	/// <summary>
	/// Scales from 72-dpi points at a reference font size of 6. For example, value 10, dpi 96, zoom
	/// 100 and font size 12 give 10*96/72 = 13.33, then *12/6 = 26.67.
	/// </summary>
	public virtual float ScaleValue(float value)
	{
		return value * dpi / 72f * zoomPercent / 100f * (float)GetGisFont().Size / 6f;
	}

	/// <summary>
	/// `MeasureText` must run first because it sets the system font that `MeasureFont` reads. If it
	/// bails out early, the run gets whatever font a previous call left, possibly null.
	/// </summary>
	internal void MeasureLabel(TextRun textRun)
	{
		System.Drawing.SizeF size = MeasureText(textRun.Text);
		textRun.SetSize(size);
		textRun.MeasureFont(GetSystemFont());
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal System.Drawing.Font GetSystemFont()
	{
		return systemFont;
	}

	[System.Runtime.CompilerServices.SpecialName]
	private void SetSystemFont(System.Drawing.Font font)
	{
		systemFont = font;
	}

	/// <summary>
	/// Copies the current font into the shared context on every call so that later font edits take
	/// effect. Returns a zero size for null or empty text, a zero font size, or any exception
	/// thrown while measuring.
	/// </summary>
	public System.Drawing.SizeF MeasureText(string text)
	{
		RenderContext context = renderContext;
		context.gisFont.Assign(GetGisFont());
		System.Drawing.SizeF size = default(System.Drawing.SizeF);
		if (!string.IsNullOrEmpty(text) && context.gisFont.Size != 0)
		{
			try
			{
				SetupFont(context, context.gisFont.Name, context.gisFont.Size, context.gisFont.Style, context.gisFont.Color);
				// The typographic format drops GDI+ padding and counts trailing spaces. The 10000
				// width lets most single lines measure without wrapping.
				System.Drawing.StringFormat format = new System.Drawing.StringFormat(System.Drawing.StringFormat.GenericTypographic);
				format.FormatFlags |= System.Drawing.StringFormatFlags.MeasureTrailingSpaces;
				format.LineAlignment = System.Drawing.StringAlignment.Far;
				format.Alignment = System.Drawing.StringAlignment.Near;
				// Kept so `MeasureLabel` can give the text run the same font the size was measured
				// with.
				SetSystemFont(context.fontState.GetFont(1f));
				return context.graphics.MeasureString(text, GetSystemFont(), 10000, format);
			}
			catch
			{
			}
		}
		size.Width = 0f;
		size.Height = 0f;
		return size;
	}

	internal void DrawText(System.Drawing.RectangleF bounds, string text)
	{
		RenderContext context = renderContext;
		context.gisFont.Assign(GetGisFont());
		// A zero font size draws nothing. Empty text is not filtered here.
		if (context.gisFont.Size != 0)
		{
			SetupFont(context, context.gisFont.Name, context.gisFont.Size, context.gisFont.Style, context.gisFont.Color);
			// Text is painted with a solid brush in the font colour, with no bitmap fill.
			ApplyBrush(context, context.gisFont.Color, null, TatukGIS.NDK.TGIS_BrushStyle.Solid);
			RenderText(bounds, text, context);
		}
	}

	internal void RenderText(System.Drawing.RectangleF bounds, string text, RenderContext context)
	{
		System.Drawing.Font font = context.fontState.GetFont(1f);
		System.Drawing.Brush brush = context.brushState.GetBrush();
		System.Drawing.StringFormat format = new System.Drawing.StringFormat(System.Drawing.StringFormat.GenericTypographic);
		System.Drawing.Text.TextRenderingHint textRenderingHint = context.graphics.TextRenderingHint;
		// Anti-aliasing is forced only for this call. The `finally` block restores the caller's
		// hint even if `DrawString` throws.
		context.graphics.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAlias;
		try
		{
			context.graphics.DrawString(text, font, brush, bounds, format);
		}
		finally
		{
			context.graphics.TextRenderingHint = textRenderingHint;
		}
	}

	/// <summary>
	/// Only the bold, italic, underline and strike-out flags are carried over. Any other style bits
	/// are dropped.
	/// </summary>
	private void SetupFont(RenderContext context, string name, int size, TatukGIS.NDK.TGIS_FontStyle fontStyle, TatukGIS.NDK.TGIS_Color color)
	{
		TatukGIS.NDK.TGIS_FontStyle style = 0;
		if ((fontStyle & TatukGIS.NDK.TGIS_FontStyle.Bold) != 0)
		{
			style |= TatukGIS.NDK.TGIS_FontStyle.Bold;
		}
		if ((fontStyle & TatukGIS.NDK.TGIS_FontStyle.Italic) != 0)
		{
			style |= TatukGIS.NDK.TGIS_FontStyle.Italic;
		}
		if ((fontStyle & TatukGIS.NDK.TGIS_FontStyle.Underline) != 0)
		{
			style |= TatukGIS.NDK.TGIS_FontStyle.Underline;
		}
		if ((fontStyle & TatukGIS.NDK.TGIS_FontStyle.StrikeOut) != 0)
		{
			style |= TatukGIS.NDK.TGIS_FontStyle.StrikeOut;
		}
		if (context.fontState == null)
		{
			context.fontState = new FontDescriptor();
		}
		context.fontState.Name = name;
		// Point size = max(1, round(size * dpi / surface DpiX * zoom / 100)). For example, size 10
		// at 96 dpi on a 96-dpi surface with zoom 150 gives 15. A tiny result is clamped to 1.
		context.fontState.PointSize = (int)TatukGIS.RTL.__Global.Max(1L, TatukGIS.RTL.__Global.RoundS((double)((float)size * dpi) / (double)context.graphics.DpiX * (double)zoomPercent / 100.0));
		context.fontState.Style = style;
		context.fontState.Color = color;
	}

	internal void ApplyBrush(RenderContext context, TatukGIS.NDK.TGIS_Color color, TatukGIS.NDK.TGIS_Bitmap bitmap, TatukGIS.NDK.TGIS_BrushStyle brushStyle)
	{
		// A non-empty bitmap forces a solid style and ignores `brushStyle`.
		if (!TatukGIS.NDK.TGIS_Bitmap.IsNilOrEmpty(bitmap))
		{
			context.brushState.Bitmap = bitmap;
			context.brushState.BrushStyle = TatukGIS.NDK.TGIS_BrushStyle.Solid;
		}
		else
		{
			context.brushState.Bitmap = null;
			context.brushState.BrushStyle = brushStyle;
		}
		// The render-colour marker is matched by ARGB and stored as no colour.
		if (color.ARGB == TatukGIS.NDK.TGIS_Color.RenderColor.ARGB)
		{
			context.brushState.Color = TatukGIS.NDK.TGIS_Color.None;
		}
		else
		{
			context.brushState.Color = color;
		}
		context.brushState.Origin = GetBrushOrigin();
		context.brushState.Dpi = dpi;
	}

	private System.Drawing.Point GetBrushOrigin()
	{
		return new System.Drawing.Point(0, 0);
	}

	/// <summary>
	/// Builds a new `Pen` from the TatukGIS pen on each call. The `Clear` style returns without
	/// drawing, and any style not listed keeps the pen's default solid dash.
	/// </summary>
	internal void DrawLine(float x1, float y1, float x2, float y2)
	{
		System.Drawing.Pen pen = new System.Drawing.Pen(ConversionExtensions.ToDrawingColor(GetGisPen().Color), (float)GetGisPen().Width);
		switch (GetGisPen().Style)
		{
		case TatukGIS.NDK.TGIS_PenStyle.Solid:
			pen.DashStyle = System.Drawing.Drawing2D.DashStyle.Solid;
			break;
		case TatukGIS.NDK.TGIS_PenStyle.Dash:
			pen.DashStyle = System.Drawing.Drawing2D.DashStyle.Dash;
			break;
		case TatukGIS.NDK.TGIS_PenStyle.Dot:
			pen.DashStyle = System.Drawing.Drawing2D.DashStyle.Dot;
			break;
		case TatukGIS.NDK.TGIS_PenStyle.DashDot:
			pen.DashStyle = System.Drawing.Drawing2D.DashStyle.DashDot;
			break;
		case TatukGIS.NDK.TGIS_PenStyle.DashDotDot:
			pen.DashStyle = System.Drawing.Drawing2D.DashStyle.DashDotDot;
			break;
		case TatukGIS.NDK.TGIS_PenStyle.Clear:
			return;
		}
		graphics.DrawLine(pen, x1, y1, x2, y2);
	}

	internal void UpdateViewport(double scale, int width, int height)
	{
	}

	internal void Flush()
	{
	}

	/// <summary>
	/// Updates both references so that measurement and drawing target the new surface. `dpi` and
	/// the anti-alias and pixel-unit settings are not reapplied to it.
	/// </summary>
	internal void SetGraphics(System.Drawing.Graphics g)
	{
		graphics = g;
		renderContext.graphics = g;
	}
}
