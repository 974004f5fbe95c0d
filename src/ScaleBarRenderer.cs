/*
 * Draws a map scale bar into a new bitmap: a row of stripes in alternating colours whose total
 * length matches a rounded ground distance, with that distance as text centred below it.
 * RenderScaleBar sets up a TatukGIS renderer on a TGIS_Bitmap and stores the scale and pixel
 * density in fields. GroundLength and RoundToSignificant then read those fields and Divisions to
 * turn the pixel width available into a round distance, and that distance back into a bar length.
 * After drawing, the bitmap may get a glow, is copied into a System.Drawing bitmap, and the
 * renderer objects are freed.
 */
using TatukGIS.NDK;
using TatukGIS.NDK.WinForms;
using Bitmap = System.Drawing.Bitmap;
using Color = System.Drawing.Color;
using Font = System.Drawing.Font;
using FontStyle = System.Drawing.FontStyle;
using Image = System.Drawing.Image;
using Point = System.Drawing.Point;
using Rectangle = System.Drawing.Rectangle;
using Size = System.Drawing.Size;
using System;
using System.Drawing;
using System.Text;

internal class ScaleBarRenderer
{
  private TGIS_ViewerWnd viewer = (TGIS_ViewerWnd) null;
  private Font labelFont;
  private TGIS_CSUnits units = (TGIS_CSUnits) null;
  public Color FillColor;
  public Color OutlineColor;
  public Color EvenStripeColor;
  public Color OddStripeColor;
  private bool drawFrame = true;
  private bool glow = true;
  /// <summary>
  /// Set on each render and read by GroundLength, so GroundLength only gives sensible results while
  /// RenderScaleBar is running.
  /// </summary>
  private double scale = 0.0;
  private int divisions = 5;
  /// <summary>
  /// Pixel density of the current render; GroundLength and the glow radius both read it.
  /// </summary>
  private int renderPpi;

  public TGIS_ViewerWnd Viewer
  {
    get { return this.viewer; }
    set { this.viewer = value; }
  }

  /// <summary>
  /// Must be assigned before RenderScaleBar, which reads its name, size and style without a null
  /// check; the constructor does not set it.
  /// </summary>
  public Font LabelFont
  {
    get { return this.labelFont; }
    set { this.labelFont = value; }
  }

  public bool DrawFrame
  {
    get { return this.drawFrame; }
    set { this.drawFrame = value; }
  }

  public TGIS_CSUnits Units
  {
    get { return this.units; }
    set { this.units = value; }
  }

  public bool Glow
  {
    get { return this.glow; }
    set { this.glow = value; }
  }

  /// <summary>
  /// Number of stripes, and also the divisor RoundToSignificant rounds against, so each stripe
  /// stands for an equal round share of the distance.
  /// </summary>
  public int Divisions
  {
    get { return this.divisions; }
    set { this.divisions = value; }
  }

  internal ScaleBarRenderer()
  {
    this.Divisions = 5;
    this.EvenStripeColor = this.OutlineColor = Color.Black;
    this.OddStripeColor = this.FillColor = Color.White;
    this.Viewer = AppContext.MainForm.tgis_ViewerWnd_0;
    this.SelectUnits(904201);
  }

  /// <summary>
  /// Looks the units up by EPSG code; if the code is not in the list, it falls back to one of two
  /// codes depending on GisIsMetricSystem.
  /// </summary>
  private void SelectUnits(int epsg)
  {
    TGIS_CSUnits byEpsg = TatukGIS.NDK.__Global.CSUnitsList().ByEPSG(epsg);
    if (byEpsg != null)
      this.Units = byEpsg;
    else if (TatukGIS.NDK.__Global.GisIsMetricSystem())
      this.Units = TatukGIS.NDK.__Global.CSUnitsList().ByEPSG(904201);
    else
      this.Units = TatukGIS.NDK.__Global.CSUnitsList().ByEPSG(904202);
  }

  /// <summary>
  /// A ppi of 0 means the viewer's own PPI and font scale are used. A scale of 0 or less means the
  /// viewer's current scale is used. On a degenerate size, scale or width, an empty bitmap is
  /// returned.
  /// </summary>
  public Bitmap RenderScaleBar(int width, int height, double scale, int ppi)
  {
    Rectangle rectangle = new Rectangle(0, 0, width, height);
    // A width or height below 1 yields a 1x1 bitmap, since a zero-sized bitmap cannot be built.
    if (rectangle.Width < 1 || rectangle.Height < 1)
      return new Bitmap(1, 1);
    int fontScale;
    // An explicit ppi forces a font scale of 100, so the output does not depend on the viewer's
    // font setting.
    if (ppi == 0)
    {
      this.renderPpi = ppi = this.Viewer.PPI;
      fontScale = this.Viewer.FontScale;
    }
    else
    {
      this.renderPpi = ppi;
      fontScale = 100;
    }
    TGIS_Bitmap tgisBitmap = new TGIS_Bitmap(rectangle.Width, rectangle.Height);
    Bitmap bitmap;
    try
    {
      bool flag = true;
      TGIS_RendererAbstract tgisRendererAbstract = this.Viewer == null ? (TGIS_RendererAbstract) new TGIS_RendererWinForms() : this.Viewer.Renderer.CreateInstance();
      TGIS_RendererContext context = new TGIS_RendererContext();
      try
      {
        context.AssignBaseMap((object) tgisBitmap.NativeBitmap, false);
        tgisRendererAbstract.CreateContext((IGIS_ViewerParent) null, (IGIS_Viewer) null, context, new Point(0, 0), (int) TatukGIS.RTL.__Global.RoundS((double) rectangle.Width), (int) TatukGIS.RTL.__Global.RoundS((double) rectangle.Height), ppi, fontScale);
        // Gives the native bitmap the same resolution the renderer context was created with.
        if (tgisBitmap.NativeBitmap is Bitmap nativeBitmap)
          nativeBitmap.SetResolution((float) ppi, (float) ppi);
        tgisRendererAbstract.PrepareDraw();
        TGIS_Color color1 = this.ToGisColor(this.FillColor);
        TGIS_Color color2 = this.ToGisColor(this.OutlineColor);
        TGIS_Color color3 = this.ToGisColor(this.EvenStripeColor);
        TGIS_Color color4 = this.ToGisColor(this.OddStripeColor);
        // Copies the label font into the canvas font: the size is rounded to a whole number, and
        // each GDI+ style flag is OR-ed into a style that starts out cleared.
        tgisRendererAbstract.CanvasFont.Name = this.LabelFont.Name;
        tgisRendererAbstract.CanvasFont.Size = this.RoundToInt(this.LabelFont.Size);
        TGIS_FontStyle style = default(TGIS_FontStyle);
        tgisRendererAbstract.CanvasFont.Style = default(TGIS_FontStyle);
        if ((this.LabelFont.Style & FontStyle.Bold) == FontStyle.Bold)
        {
          style = tgisRendererAbstract.CanvasFont.Style;
          TGIS_FontStyle tgisFontStyle = style | TGIS_FontStyle.Bold;
          tgisRendererAbstract.CanvasFont.Style = tgisFontStyle;
        }
        if ((this.LabelFont.Style & FontStyle.Italic) == FontStyle.Italic)
        {
          style = tgisRendererAbstract.CanvasFont.Style;
          TGIS_FontStyle tgisFontStyle = style | TGIS_FontStyle.Italic;
          tgisRendererAbstract.CanvasFont.Style = tgisFontStyle;
        }
        if ((this.LabelFont.Style & FontStyle.Underline) == FontStyle.Underline)
        {
          style = tgisRendererAbstract.CanvasFont.Style;
          TGIS_FontStyle tgisFontStyle = style | TGIS_FontStyle.Underline;
          tgisRendererAbstract.CanvasFont.Style = tgisFontStyle;
        }
        if ((this.LabelFont.Style & FontStyle.Strikeout) == FontStyle.Strikeout)
        {
          style = tgisRendererAbstract.CanvasFont.Style;
          TGIS_FontStyle tgisFontStyle = style | TGIS_FontStyle.StrikeOut;
          tgisRendererAbstract.CanvasFont.Style = tgisFontStyle;
        }
        tgisRendererAbstract.CanvasBrush.Color = color1;
        tgisRendererAbstract.CanvasBrush.Style = TGIS_BrushStyle.Solid;
        tgisRendererAbstract.CanvasPen.Color = color1;
        tgisRendererAbstract.CanvasPen.Style = TGIS_PenStyle.Solid;
        if (!this.DrawFrame)
          tgisRendererAbstract.CanvasDrawRectangle(rectangle);
        this.scale = scale;
        if (this.scale <= 0.0 && this.Viewer != null)
          this.scale = (double) this.Viewer.ScaleAsFloat;
        // Returning here still runs both finally blocks, so the renderer, context and TGIS bitmap
        // are freed.
        if (this.scale <= 0.0)
          return new Bitmap(width, height);
        int windowWidth = rectangle.Right - rectangle.Left;
        int spaceSize = 2;
        // Leaves room for two character heights and then a further tenth; for example, a width of
        // 200 with text 12 high gives 176, and then len 176 - 17 = 159.
        int val2 = windowWidth - spaceSize * tgisRendererAbstract.CanvasTextExtent("0").Y;
        int len = val2 - val2 / 10;
        if (len < 5)
          return new Bitmap(width, height);
        TGIS_CSUnits _tgisCsUnits = this.Units;
        // The ground distance that len pixels cover in the configured units. AutoSelect may change
        // it by ref and pick a more fitting unit, so unitLength is then worked out again with that
        // unit's factor.
        double groundLength = this.GroundLength(len, _tgisCsUnits.Factor);
        if (flag)
          _tgisCsUnits = this.Units.AutoSelect(false, ref groundLength);
        double unitLength = this.GroundLength(len, _tgisCsUnits.Factor);
        // For example, unitLength 1234.5 with 5 divisions rounds to 1000, so each stripe stands
        // for 200.
        double autoAdjust = this.RoundToSignificant(unitLength);
        string _str;
        if (flag)
        {
          try
          {
            // Formats the rounded distance in the chosen unit. If that throws, the bare number is
            // used instead.
            _str = _tgisCsUnits.AsLinear(autoAdjust * _tgisCsUnits.Factor, false);
          }
          catch
          {
            _str = TatukGIS.RTL.__Global.FloatToStr(autoAdjust);
          }
        }
        else
          _str = TatukGIS.RTL.__Global.FloatToStr(autoAdjust);
        if (autoAdjust == 0.0)
          return new Bitmap(width, height);
        // Scales the pixel length down to the rounded distance: 159 * 1000 / 1234.5 gives 128.8,
        // which rounds to 129, then 129 / 5 truncates to 25 pixels per stripe.
        int barLength = this.RoundToInt((double) len * autoAdjust / unitLength);
        int segmentWidth = (int) TatukGIS.RTL.__Global.TruncS((double) barLength * 1.0 / (double) this.Divisions);
        // Centres the whole run of stripes; with width 200 and 5 stripes of 25 pixels, it starts
        // at (200 - 125) / 2 = 37.
        int left1 = rectangle.Left + (rectangle.Right - rectangle.Left - segmentWidth * this.Divisions) / 2;
        int left2 = left1;
        Point point1 = tgisRendererAbstract.CanvasTextExtent(_str);
        int y = point1.Y;
        // Stripe height and gap come from the text height: text 12 high gives a height of max(3,
        // 3) = 3 and a gap of max(2, 1) = 2, for a block 17 high that is centred vertically but
        // never starts above the top edge.
        int height1 = Math.Max(3, y / 4);
        int gap = Math.Max(2, y / 8);
        int height2 = height1 + gap + y;
        int top = Math.Max(rectangle.Top, rectangle.Top + (rectangle.Bottom - rectangle.Top) / 2 - height2 / 2);
        tgisRendererAbstract.CanvasBrush.Style = TGIS_BrushStyle.Solid;
        tgisRendererAbstract.CanvasPen.Style = TGIS_PenStyle.Solid;
        tgisRendererAbstract.CanvasPen.LineJoin = default(TGIS_LineJoin);
        tgisRendererAbstract.CanvasPen.Width = 1;
        tgisRendererAbstract.CanvasPen.Color = color2;
        int numRects = this.Divisions;
        for (int index = 1; index < numRects + 1; ++index)
        {
          // Stripes 1, 3, 5 and so on take EvenStripeColor, and stripes 2, 4 and so on take
          // OddStripeColor; each is a closed polygon outlined in OutlineColor.
          if (index % 2 == 1)
            tgisRendererAbstract.CanvasBrush.Color.ARGB = color3.ARGB;
          else
            tgisRendererAbstract.CanvasBrush.Color.ARGB = color4.ARGB;
          tgisRendererAbstract.CanvasDrawPolygon(new Point[5]
          {
            new Point(left2, top),
            new Point(left2 + segmentWidth, top),
            new Point(left2 + segmentWidth, top + height1),
            new Point(left2, top + height1),
            new Point(left2, top)
          });
          // Moves to the next stripe's left edge from the fixed start, so rounding errors do not
          // add up along the bar.
          left2 = left1 + index * segmentWidth;
        }
        tgisRendererAbstract.CanvasBrush.Color = color1;
        tgisRendererAbstract.CanvasPen.Color = tgisRendererAbstract.CanvasBrush.Color;
        // A clear brush lets the text be drawn without a filled background.
        tgisRendererAbstract.CanvasBrush.Style = TGIS_BrushStyle.Clear;
        tgisRendererAbstract.CanvasFont.Color = color2;
        int left3 = rectangle.Left;
        int areaWidth = rectangle.Right - rectangle.Left;
        point1 = tgisRendererAbstract.CanvasTextExtent(_str);
        int x = point1.X;
        int left4 = areaWidth - x;
        // Horizontal start that centres the distance text across the full width.
        int left5 = left3 + left4 / 2;
        int textTop = top + height1;
        int minGap = 2;
        point1 = tgisRendererAbstract.CanvasTextExtent("Ay");
        // The text sits below the stripes, lowered by at least 2 pixels or an eighth of the height
        // of "Ay".
        Rectangle drawRect = TatukGIS.RTL.__Global.Rect(left5, textTop + Math.Max(minGap, point1.Y / 8), rectangle.Right, rectangle.Bottom);
        tgisRendererAbstract.CanvasDrawText(drawRect, _str);
        tgisRendererAbstract.AfterDraw();
        tgisRendererAbstract.ReleaseContext();
      }
      finally
      {
        TatukGIS.RTL.__Global.FreeObjectNotNil((object) tgisRendererAbstract);
        TatukGIS.RTL.__Global.FreeObjectNotNil((object) context);
      }
      if (this.Glow && this.DrawFrame)
      {
        TGIS_Color tgisColor = this.Viewer == null ? TGIS_Color.White : this.ToGisColor(this.Viewer.BackColor);
        TGIS_Color color = TGIS_Color.FromARGB((byte) 128, tgisColor.R, tgisColor.G, tgisColor.B);
        // The glow uses the viewer's back colour at half opacity (white when there is no viewer),
        // and its radius grows with density: at 192 ppi it is 5 * 192 / 96 = 10 pixels.
        tgisBitmap.MakeGlowing(color, 5 * this.renderPpi / 96);
      }
      // Copies the image into a new GDI+ bitmap, because the TGIS bitmap that owns the native
      // image is freed in the finally block below.
      bitmap = new Bitmap((Image) (tgisBitmap.NativeBitmap as Bitmap));
    }
    finally
    {
      TatukGIS.RTL.__Global.FreeObjectNotNil((object) tgisBitmap);
    }
    return bitmap;
  }

  private TGIS_Color ToGisColor(Color color)
  {
    return TGIS_Color.FromARGB(color.A, color.R, color.G, color.B);
  }

  private int RoundToInt(double value)
  {
    return Convert.ToInt32(System.Math.Round(value));
  }

  private double GroundLength(int pixels, double factor)
  {
    // Turns a pixel count into a ground distance using the current scale and renderPpi, then
    // divides by the unit's factor.
    return 1.0 / this.scale / (39.370078740157481 * (double) this.renderPpi) * (double) pixels / factor;
  }

  /// <summary>
  /// Rounds value / Divisions down to its first nonzero digit by zeroing every later digit in its
  /// text form, then multiplies back. For example, 1234.5 / 5 = 246.9 becomes "200.0", giving 1000.
  /// A non-digit other than '.' (such as a sign or exponent) stops any further zeroing, and 0 stays
  /// 0.
  /// </summary>
  private double RoundToSignificant(double value)
  {
    StringBuilder stringBuilder = new StringBuilder(TatukGIS.RTL.__Global.DotFloatToStr(value / (double) this.Divisions));
    try
    {
      bool flag = true;
      bool late = false;
      for (int index = 0; index < stringBuilder.Length; ++index)
      {
        char c = stringBuilder[index];
        if (c == '0' || c == '.')
          continue;
        if (c >= '1' && c <= '9')
        {
          if (flag & late)
            stringBuilder[index] = '0';
          late = true;
        }
        else
          flag = false;
      }
      return TatukGIS.RTL.__Global.DotStrToFloat(stringBuilder.ToString()) * (double) this.Divisions;
    }
    finally
    {
      TatukGIS.RTL.__Global.FreeObjectNotNil((object) stringBuilder);
    }
  }
}
