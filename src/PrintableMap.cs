/*
 * Places a map on a print page and keeps it in step with the application's map viewer. Property
 * setters and resizes call `RequestRedraw`. That loads the saved map or the captured view into the
 * viewer, renders a cached image through one lazily created `MapImageRenderer`, and then refreshes
 * scale bars and legends whose map name equals this object's name. `RenderObject` paints the
 * cached image for output, while `DrawBody` draws live through the viewer. Both then draw the
 * border, the highlight rectangle and any error text. Settings are saved and loaded as child
 * elements of a `Map` XML element, and extents are parsed from a name, a tab and comma-separated
 * bounds.
 */
using System;
using System.Text;
using System.Drawing;
using System.Xml;
using System.ComponentModel;
using System.Drawing.Drawing2D;
using System.Drawing.Design;
using System.Windows.Forms;
using TatukGIS.NDK;
using PCSWMM.Enums;
using PCSWMM.Print;

/// <summary>
/// Map object of a print page.
/// </summary>
public class PrintableMap : TPrintObject, IMapView
{
  private const string attr_savedMap = "savedMap";
  private const string attr_extent = "extent";
  private const string attr_mapScale = "mapScale";
  private const string attr_highlight = "Highlight";
  private const string attr_autoScale = "AutoScale";

  /// <summary>
  /// Disposed and replaced on every redraw, and disposed whenever a non-empty error message is set.
  /// </summary>
  private Image FImage; // image representation of the map.
  private double FMapScale; // scale of the rendered map.
  /// <summary>
  /// Cleared by the `MapExtent` setter, so the next render takes the scale from the viewer instead
  /// of forcing the old one.
  /// </summary>
  private string FMapScaleText; // map scale
  /// <summary>
  /// Set while a left-button resize is in progress, when redraws are skipped. `Redraw` clears it.
  /// </summary>
  private bool FSkipRefresh; // set while the object is resized with the mouse.
  private ExtentThumbnail FMapExtent; // map extent.
  private bool FAutoScale;
  /// <summary>
  /// A non-empty value makes the object draw this text in red instead of the map, and makes
  /// `RenderImage` return null.
  /// </summary>
  private string FErrorMessage; // message shown instead of the map.
  private ExtentThumbnail FHighlightExtent; // coordinates of the highlighted map area.
  private BorderSettings FHighlightBorder; // border to draw around highlighted area.
  /// <summary>
  /// Cached from the viewer by `GetExtent` and `DrawBody`. `ConvertToRectangle` uses it to express
  /// the highlight extent in the same system as the render extent.
  /// </summary>
  private TGIS_CSCoordinateSystem FCoordinateSystem;
  private string FSavedMap;
  /// <summary>
  /// Static: one captured view is shared by all map objects. It is used when an object has no saved
  /// map.
  /// </summary>
  private static MapFavorite FSharedMap;
  /// <summary>
  /// Created on first use by `GetRenderer`. It keeps the size and extent from the last render
  /// between calls.
  /// </summary>
  private MapImageRenderer FRenderer;

  /// <summary>
  /// The cached image of the map.
  /// </summary>
  internal Image GetCachedImage()
  {
    return FImage;
  }

  /// <summary>
  /// The frame style.
  /// </summary>
  [PrintCategory(2)]
  [PropertyFilter(true)]
  public override TFrameStyle FrameStyle { get { return base.FrameStyle; } set { base.FrameStyle = value; } }

  /// <summary>
  /// Scale of the rendered map.
  /// </summary>
  public double GetScale()
  {
    return FMapScale;
  }

  public void SetScale(double value)
  {
    FMapScale = value;
  }

  /// <summary>
  /// Map extent in the coordinate system of the map viewer.
  /// </summary>
  public TGIS_Extent GetExtent()
  {
    FormMain formMain = AppContext.MainForm;
    // Side effect: refreshes the cached coordinate system, which the highlight conversion depends
    // on.
    FCoordinateSystem = formMain.tgis_ViewerWnd_0.CS;
    return FMapExtent.GetExtentForCs(formMain.tgis_ViewerWnd_0.CS);
  }

  /// <summary>
  /// True while the object is resized with the mouse.
  /// </summary>
  public bool GetSkipRefresh()
  {
    return FSkipRefresh;
  }

  /// <summary>
  /// The message shown instead of the map.
  /// </summary>
  public string GetErrorMessage()
  {
    return FErrorMessage;
  }

  public void SetErrorMessage(string value)
  {
    FErrorMessage = value;
    // Setting null or empty keeps the current image. Any real message discards the image so the
    // text is drawn instead.
    if (!string.IsNullOrEmpty(FErrorMessage))
    {
      if (FImage != null)
      {
        FImage.Dispose();
      }
      FImage = null;
    }
  }

  /// <summary>
  /// True if the map has a message to show.
  /// </summary>
  public bool HasErrorMessage() { return !string.IsNullOrEmpty(GetErrorMessage()); }

  /// <summary>
  /// Saved map used to display.
  /// </summary>
  [PrintPropertyDescription(2, 6)]
  [Browsable(false)]
  [TypeConverter(typeof(SavedMapConverter))]
  [EditorBrowsable(EditorBrowsableState.Always)]
  [PropertyFilter(true)]
  [PrintCategory(2)]
  [PrintDisplayName(2, 6)]
  public string SavedMap
  {
    get { return FSavedMap; }
    set
    {
      FSavedMap = value;
      // An empty value is stored without reloading or redrawing.
      if (!string.IsNullOrEmpty(FSavedMap))
      {
        // Legends are reloaded first because reloading loads the saved map into the viewer, which
        // the redraw then renders.
        ReloadLegends();
        RequestRedraw(true);
        if (Canvas != null)
        {
          Canvas.InvalidatePageImage();
        }
      }
    }
  }

  /// <summary>
  /// Map extent.
  /// </summary>
  [Editor(typeof(ExtentSelectorEditor), typeof(UITypeEditor))]
  [PrintCategory(2)]
  [PrintPropertyDescription(2, 0)]
  [PrintDisplayName(2, 0)]
  [EditorBrowsable(EditorBrowsableState.Always)]
  [Browsable(false)]
  [PropertyFilter(true)]
  public ExtentThumbnail MapExtent
  {
    get { return FMapExtent; }
    set
    {
      FMapExtent = value;
      // Clearing the scale text makes the render derive a new scale from the new extent.
      FMapScaleText = null;
      RequestRedraw(true);
      if (Canvas != null)
      {
        Canvas.InvalidatePageImage();
      }
    }
  }

  ///<summary>
  /// Map Scale.
  ///</summary>
  [EditorBrowsable(EditorBrowsableState.Always)]
  [PrintCategory(2)]
  [PrintPropertyDescription(2, 7)]
  [Browsable(false)]
  [PrintDisplayName(2, 7)]
  [PropertyFilter(true)]
  public string MapScaleText
  {
    get { return FMapScaleText; }
    set
    {
      FMapScaleText = value;
      RequestRedraw(true);
      if (Canvas != null)
      {
        Canvas.InvalidatePageImage();
      }
    }
  }

  ///<summary>
  ///True if map should use auto scaling.
  ///</summary>
  public bool AutoScale
  {
    get { return FAutoScale; }
    set
    {
      FAutoScale = value;
      RequestRedraw(true);
      // Unlike the other setters, the page image is not invalidated while a template is loading.
      // `Redraw` also returns early in that state.
      if (Canvas != null && !IsLoadingTemplate)
      {
        Canvas.InvalidatePageImage();
      }
    }
  }

  ///<summary>
  /// The map extent highlighted by the user.
  ///</summary>
  [EditorBrowsable(EditorBrowsableState.Always)]
  [PropertyFilter(true)]
  [PrintCategory(2)]
  [PrintPropertyDescription(2, 2)]
  [Browsable(false)]
  [Editor(typeof(ExtentSelectorEditor), typeof(UITypeEditor))]
  [PrintDisplayName(2, 2)]
  public ExtentThumbnail HighlightExtent
  {
    get { return FHighlightExtent; }
    set
    {
      FHighlightExtent = value;
      if (Canvas != null)
      {
        Canvas.InvalidatePageImage();
      }
    }
  }

  /// <summary>
  /// Attributes of the border drawn around highlighted areas.
  /// </summary>
  [PrintPropertyDescription(2, 3)]
  [Browsable(false)]
  [EditorBrowsable(EditorBrowsableState.Always)]
  [PropertyFilter(true)]
  [PrintCategory(2)]
  [PrintDisplayName(2, 3)]
  public BorderSettings HighlightBorder { get { return FHighlightBorder; } set { FHighlightBorder = value; } }

  /// <summary>
  /// Prints a line above or below the object.
  /// </summary>
  [PropertyFilter(true)]
  [PrintCategory(2)]
  public override ItemPosition SequenceLink { get { return base.SequenceLink; } set { base.SequenceLink = value; } }

  /// <summary>
  /// Background color of the object.
  /// </summary>
  [PropertyFilter(false)]
  public override Color BGColor { get { return base.BGColor; } set { base.BGColor = value; } }

  /// <summary>
  /// All of these return false, so designers and the property grid never treat these properties as
  /// changed from their defaults. Persistence goes through `WriteXml` instead.
  /// </summary>
  public bool ShouldSerializeSavedMap() { return false; }

  public bool ShouldSerializeMapExtent() { return false; }

  public bool ShouldSerializeMapScaleText() { return false; }

  public bool ShouldSerializeHighlightExtent() { return false; }

  public bool ShouldSerializeHighlightBorder() { return false; }

  public bool ShouldSerializeAutoScale() { return false; }

  /// <summary>
  /// The map view captured before printing.
  /// </summary>
  internal static MapFavorite GetSharedCachedMap()
  {
    return FSharedMap;
  }

  private MapImageRenderer GetRenderer()
  {
    if (FRenderer == null)
    {
      // A single renderer per object, so the extent stored by the last render is still there when
      // the highlight is drawn.
      FRenderer = new MapImageRenderer(this);
    }
    return FRenderer;
  }

  public PrintableMap(PrintPage template) : base(template)
  {
  }

  /// <summary>
  /// Setup initial properties of the object.
  /// </summary>
  protected override void InitializeDefaults()
  {
    base.InitializeDefaults();
    Name = Localizer2.GetLocalizedName("471");
    HighlightBorder = new BorderSettings(this)
    {
      Style = TBorderStyle.Dash,
      Color = Color.Black
    };
    LateBorder = true;
    FAutoScale = false;
  }

  /// <summary>
  /// Captures the current map view.
  /// </summary>
  internal static void InitializeSharedMap()
  {
    // The cast assumes `CaptureCurrent` returns a `MapFavorite`. Otherwise it throws.
    FSharedMap = (MapFavorite)MapFavorite.CaptureCurrent();
  }

  /// <summary>
  /// Applies the captured map view to the map viewer.
  /// </summary>
  internal static void RestoreSharedMap()
  {
    FormMain mainForm = AppContext.MainForm;
    if (FSharedMap != null)
    {
      // Applies the full captured view, while `RestoreSharedView` restores only the coordinate
      // system and extent.
      FSharedMap.ApplyToViewer(mainForm.tgis_ViewerWnd_0);
    }
  }

  /// <summary>
  /// Returns the saved map of this object.
  /// </summary>
  internal MapFavorite FindCachedMap()
  {
    return AppContext.MainForm.FindReportViewerItem(SavedMap);
  }

  /// <summary>
  /// Restores the coordinate system and the visible extent of the captured map view.
  /// </summary>
  internal static void RestoreSharedView()
  {
    FormMain mainForm = AppContext.MainForm;
    if (FSharedMap != null)
    {
      mainForm.SetCoordinateSystem(FSharedMap.CoordinateSystem);
      mainForm.tgis_ViewerWnd_0.VisibleExtent = FSharedMap.Extent;
    }
  }

  public override string GetObjectName()
  {
    return string.Format("{0}: {1}", Categories[2], Name);
  }

  protected override void OnRealSizeChanged(EventArgs e)
  {
    base.OnRealSizeChanged(e);
    // While the left button is held, the resize is taken to be a drag, so only the flag is set and
    // the costly render is skipped until a later redraw.
    if (Control.MouseButtons == MouseButtons.Left)
    {
      FSkipRefresh = true;
      return;
    }
    RequestRedraw(true);
  }

  protected override void Dispose(bool disposing)
  {
    if (FImage != null)
    {
      FImage.Dispose();
    }
    FImage = null;
    base.Dispose(disposing);
  }

  private void RefreshLegends()
  {
    if (TopPage == null)
    {
      return;
    }
    // Legends are matched to this map by comparing their map name with this object's `Name`, so
    // renaming the object unlinks them.
    for (int i = 0; i < TopPage.Controls.Count; i++)
    {
      MapLegend legend = TopPage.Controls[i] as MapLegend;
      if (legend != null && legend.MapName == Name)
      {
        legend.RequestRefresh();
      }
    }
  }

  private void ReloadLegends()
  {
    if (TopPage == null)
    {
      return;
    }
    EnsureSavedMapLoaded();
    for (int i = 0; i < TopPage.Controls.Count; i++)
    {
      MapLegend legend = TopPage.Controls[i] as MapLegend;
      if (legend != null && legend.MapName == Name)
      {
        legend.ReloadLayers();
      }
    }
  }

  /// <summary>
  /// Shows the saved map in the map viewer, or the captured map view if there is none.
  /// </summary>
  internal void EnsureSavedMapLoaded()
  {
    if (string.IsNullOrEmpty(SavedMap))
    {
      RestoreSharedMap();
      return;
    }
    AppContext.MainForm.OpenReportViewer(SavedMap);
  }

  /// <summary>
  /// From a non-UI thread it invokes `Redraw` synchronously on the control's thread, without the
  /// `IsPcswmmThread` check. On the UI thread it redraws only when `IsPcswmmThread` returns true.
  /// </summary>
  internal void RequestRedraw(bool repaint = true)
  {
    if (InvokeRequired)
    {
      RedrawCallback action = new RedrawCallback(Redraw);
      Invoke(action, new object[]
      {
        repaint
      });
      return;
    }
    if (AppContext.MainForm.IsPcswmmThread())
    {
      Redraw(repaint);
    }
  }

  private void Redraw(bool repaint)
  {
    // Template loading sets many properties in turn, and each would otherwise trigger a full
    // render.
    if (IsLoadingTemplate)
    {
      return;
    }
    FSkipRefresh = false;
    if (TopPage == null)
    {
      return;
    }
    if (FImage != null)
    {
      FImage.Dispose();
      FImage = null;
    }
    // With no extent there is nothing to render, so the error message is shown instead and scale
    // bars and legends are not refreshed.
    if (FMapExtent == null)
    {
      SetErrorMessage(Localizer2.GetLocalizedString("5742"));
      return;
    }
    // A repaint first loads the saved map or the captured view into the viewer. Otherwise whatever
    // the viewer currently shows is rendered.
    if (repaint)
    {
      EnsureSavedMapLoaded();
    }
    FImage = GetRenderer().RenderImage(DPI);
    if (TopPage != null && TopPage.Controls != null)
    {
      for (int i = 0; i < TopPage.Controls.Count; i++)
      {
        // Scale bars are matched by map name, like legends, and rebuild their bitmap from the
        // scale just set by the render.
        TScale scaleBar = TopPage.Controls[i] as TScale;
        if (scaleBar != null && scaleBar.MapName == Name)
        {
          scaleBar.UpdateScaleBitmap();
        }
      }
    }
    RefreshLegends();
  }

  internal float ComputeScale(DpiScale dpiScale)
  {
    RectangleF bounds = GetBoundsFor(dpiScale);
    return ZoomForTextFit(bounds);
  }

  /// <summary>
  /// Ratio of the object's shorter side to the viewer's shorter side, times the screen DPI. For
  /// example, bounds of 400×300 with a viewer of 800×600 at 96 DPI give 300 × 96 / 600 = 48. A
  /// viewer with a zero side divides by zero.
  /// </summary>
  private float ZoomForTextFit(RectangleF bounds)
  {
    float lesserDimension;
    float bestRelativeResolution;

    FormMain formMain = AppContext.MainForm;
    if (bounds.Width > bounds.Height)
    {
      lesserDimension = bounds.Height;
    }
    else
    {
      lesserDimension = bounds.Width;
    }
    if (formMain.tgis_ViewerWnd_0.Width > formMain.tgis_ViewerWnd_0.Height)
    {
      bestRelativeResolution = formMain.tgis_ViewerWnd_0.Height;
    }
    else
    {
      bestRelativeResolution = formMain.tgis_ViewerWnd_0.Width;
    }
    return lesserDimension * ScreenDPI / bestRelativeResolution;
  }

  /// <summary>
  /// Clone the map object.
  /// </summary>
  public override TPrintObject CloneFor(PrintPage parent, bool copyName)
  {
    PrintableMap map = new PrintableMap(parent);
    // When `copyName` is false, the clone keeps only the defaults from `InitializeDefaults`. The
    // setters used here each request a redraw of the clone.
    if (copyName)
    {
      map.CopyFrom(this);
      map.HighlightExtent = HighlightExtent;
      map.MapExtent = MapExtent;
      map.FHighlightBorder.CopyFrom(FHighlightBorder);
      map.SavedMap = SavedMap;
    }
    return map;
  }

  public override void RenderObject(Graphics graphics, DpiScale dpiScale)
  {
    base.RenderObject(graphics, dpiScale);
    RectangleF bounds;
    // The cached image is stretched into integer-aligned bounds, while border and highlight use
    // the separate draw bounds below.
    RectangleF floatBounds = GetBoundsFor(dpiScale);
    floatBounds = GetIntegerBounds(floatBounds);
    if (FImage != null)
    {
      bounds = new RectangleF(0f, 0f, FImage.Width, FImage.Height);
      graphics.DrawImage(FImage, floatBounds, bounds, GraphicsUnit.Pixel);
    }
    floatBounds = GetDrawBounds(dpiScale);
    DrawBorderOutline(graphics, floatBounds, dpiScale.DpiX());
    DrawHighlight(graphics, floatBounds, dpiScale.DpiX());
    // Error text is drawn over whatever was painted, using the font scaled for this output
    // resolution.
    if (HasErrorMessage())
    {
      Font font = dpiScale.ScaleFont(Font);
      DrawMapText(graphics, font, floatBounds);
    }
    DrawSequenceLink(graphics, dpiScale);
  }

  private void DrawMapText(Graphics graphics, Font font, RectangleF bounds)
  {
    if (string.IsNullOrEmpty(GetErrorMessage()))
    {
      return;
    }
    SolidBrush brush = new SolidBrush(Color.Red);
    // `LineLimit` shows only whole lines that fit, and the text is centred both ways in the
    // bounds.
    StringFormat format = new StringFormat(StringFormatFlags.LineLimit);
    format.Alignment = StringAlignment.Center;
    format.LineAlignment = StringAlignment.Center;
    graphics.DrawString(GetErrorMessage(), font, brush, bounds, format);
  }

  private void DrawHighlight(Graphics graphics, RectangleF bounds, float dpi)
  {
    if (graphics == null)
    {
      return;
    }
    if (FHighlightExtent != null)
    {
      // The highlight is placed relative to the extent of the last render. If no render has run
      // yet, that extent is the default value.
      RectangleF rectangleF = ConvertToRectangle(GetRenderer().GetRenderExtent(), bounds);
      if (rectangleF.IntersectsWith(bounds))
      {
        rectangleF.Intersect(bounds);
        // The rectangle is drawn only inside the object's bounds, after being cut to them.
        if (rectangleF.Top >= bounds.Top &&
          rectangleF.Left >= bounds.Left &&
          rectangleF.Right <= bounds.Right &&
          rectangleF.Bottom <= bounds.Bottom)
        {
          graphics.SetClip(bounds);
          Pen pen = new Pen(HighlightBorder.Color);
          switch (HighlightBorder.Style)
          {
            case TBorderStyle.Dash:
              pen.DashStyle = DashStyle.Dash;
              break;
            case TBorderStyle.DashDot:
              pen.DashStyle = DashStyle.DashDot;
              break;
            case TBorderStyle.DashDotDot:
              pen.DashStyle = DashStyle.DashDotDot;
              break;
            case TBorderStyle.Dot:
              pen.DashStyle = DashStyle.Dot;
              break;
            default:
              pen.DashStyle = DashStyle.Solid;
              break;
          }
          // Border width is in 1/1440 inch, so it is converted to pixels for this DPI. For
          // example, a width of 20 at 96 DPI gives 20 / 1440 × 96 ≈ 1.33 pixels.
          pen.Width = HighlightBorder.Width / 1440f * dpi;
          graphics.DrawRectangle(pen, rectangleF.X, rectangleF.Y, rectangleF.Width, rectangleF.Height);
          graphics.ResetClip();
        }
      }
    }
  }

  /// <summary>
  /// Maps map coordinates linearly into the pixel bounds, with Y flipped because screen Y grows
  /// downward. For example, a render extent of X 0–1000 and Y 0–500 drawn in 200×100 at the origin,
  /// with a highlight of X 250–500 and Y 250–500, gives left 50, top 0, width 50 and height 50.
  /// </summary>
  private RectangleF ConvertToRectangle(TGIS_Extent renderExtent, RectangleF bounds)
  {
    TGIS_Extent extent = FHighlightExtent.GetExtentForCs(FCoordinateSystem);
    float width = (float)((extent.XMax - extent.XMin) * bounds.Width / (renderExtent.XMax - renderExtent.XMin));
    float height = (float)((extent.YMax - extent.YMin) * bounds.Height / (renderExtent.YMax - renderExtent.YMin));
    float left = (float)(bounds.Width * (extent.XMin - renderExtent.XMin) / (renderExtent.XMax - renderExtent.XMin) + bounds.X);
    float top = (float)(bounds.Height * (renderExtent.YMax - extent.YMax) / (renderExtent.YMax - renderExtent.YMin) + bounds.Y);
    return new RectangleF(left, top, width, height);
  }

  public override void DrawBody(Graphics graphics, DpiScale dpiScale)
  {
    base.DrawBody(graphics, dpiScale);
    if (AppContext.MainForm == null)
    {
      return;
    }
    RectangleF floatBounds = GetBoundsFor(dpiScale);
    if (HasErrorMessage())
    {
      // Points become pixels: size / 72 gives inches, times DPI gives pixels. For example, 12 pt
      // at 96 DPI gives 16.
      float emSize = Font.SizeInPoints / 72f;
      emSize *= dpiScale.DpiY();
      Font font2 = new Font(Font.Name, emSize, Font.Style);
      DrawMapText(graphics, font2, floatBounds);
    }
    else
    {
      FormMain formMain = AppContext.MainForm;
      EnsureSavedMapLoaded();
      FCoordinateSystem = formMain.tgis_ViewerWnd_0.CS;
      Rectangle rect2 = GetIntegerBounds(floatBounds);
      // Saved so `finally` can restore the viewer's on-screen extent after `DrawMap` moves it.
      TGIS_Extent extent = formMain.tgis_ViewerWnd_0.VisibleExtent;

      try
      {
        float screenDPI = dpiScale.DpiX();
        // Above 300 DPI the arrow DPI is reduced by a factor of 1.5, so 600 becomes 400. At 300
        // DPI and below the device DPI is used unchanged.
        if (screenDPI > 300f)
        {
          ShapeArrowRenderer.DefaultDpi = screenDPI / 1.5f;
        }
        else
        {
          ShapeArrowRenderer.DefaultDpi = screenDPI;
        }
        GetRenderer().DrawMap(graphics, formMain.tgis_ViewerWnd_0, rect2, (int)dpiScale.DpiX());
      }
      catch (Exception exception)
      {
        Console.Write(exception.ToString());
      }
      finally
      {
        // Restores the shared arrow DPI and the viewer's pixel density, docking and extent even
        // when drawing fails.
        ShapeArrowRenderer.DefaultDpi = 0f;
        formMain.tgis_ViewerWnd_0.CustomPPI = 0;
        formMain.tgis_ViewerWnd_0.Dock = DockStyle.Fill;
        formMain.tgis_ViewerWnd_0.VisibleExtent = extent;
      }

      // Border and highlight are drawn after the map so they stay on top of it.
      floatBounds = GetDrawBounds(dpiScale);
      DrawBorderOutline(graphics, floatBounds, dpiScale.DpiX());
      DrawHighlight(graphics, floatBounds, dpiScale.DpiX());
    }
    DrawSequenceLink(graphics, dpiScale);
  }

  public override void WriteXml(XmlWriter writer)
  {
    writer.WriteStartElement("Map");
    base.WriteXml(writer);

    // Saved Map
    if (!string.IsNullOrEmpty(SavedMap))
    {
      writer.WriteStartElement(attr_savedMap);
      writer.WriteString(SavedMap);
      writer.WriteEndElement();
    }

    // Map extent /////////////////////////////
    if (MapExtent != null)
    {
      // The extent is written before the scale text. On reading, the `MapExtent` setter clears the
      // scale text, so this order lets a saved scale survive a round trip.
      writer.WriteStartElement(attr_extent);
      writer.WriteString(MapExtent.ToLineString());
      writer.WriteEndElement();
    }

    // Map scale text ////////////////////////////////
    if (!string.IsNullOrEmpty(MapScaleText))
    {
      writer.WriteStartElement(attr_mapScale);
      writer.WriteString(MapScaleText);
      writer.WriteEndElement();
    }

    // Highlighted map extent /////////////////////////////
    if (FHighlightExtent != null)
    {
      writer.WriteStartElement(attr_highlight);
      writer.WriteString(FHighlightExtent.ToLineString());
      writer.WriteEndElement();
    }

    // Highlight border ///////////////////////////////
    writer.WriteStartElement(attr_border);
    writer.WriteString(HighlightBorder.ToPlainString());
    writer.WriteEndElement();

    // Autoscale:
    writer.WriteStartElement(attr_autoScale);
    // Written as the `bool` string, which `Convert.ToBoolean` in `ReadXml` parses back.
    writer.WriteString(AutoScale.ToString());
    writer.WriteEndElement();

    writer.WriteEndElement();
  }

  /// <summary>
  /// Expects "name", a tab, then "XMax,XMin,YMax,YMin" with an optional fifth integer. For example,
  /// "Area\t500,100,800,200" gives XMax 500, XMin 100, YMax 800 and YMin 200. A missing or leading
  /// tab, fewer than four parts, or any exception returns false with a null result.
  /// </summary>
  private bool TryExtentWithString(string text, out ExtentThumbnail newmapExtent)
  {
    int reservedIndex;
    int epsg;
    string[] parts;
    char[] separator = new char[] { ',' };
    newmapExtent = null;
    try
    {
      TGIS_Extent extent = new TGIS_Extent();
      TGIS_CSCoordinateSystem coordinateSystem;
      int tabIndex = text.IndexOf('\t');
      if (tabIndex <= 0)
      {
        return false;
      }
      string extentName = text.Substring(0, tabIndex).Trim();
      text = text.Substring(tabIndex + 1);
      parts = text.Split(separator);
      if (parts.Length >= 4)
      {
        extent.XMax = Convert.ToDouble(parts[0]);
        extent.XMin = Convert.ToDouble(parts[1]);
        extent.YMax = Convert.ToDouble(parts[2]);
        extent.YMin = Convert.ToDouble(parts[3]);
        if (parts.Length > 4)
        {
          epsg = AppHelpers.ToIntOrZero(parts[4]);
        }
        else
        {
          epsg = 0;
        }
        // An extent already known to the selector is reused, and no new thumbnail is created or
        // saved.
        if (ExtentSelectorEditor.TryFindExtent(extent, out newmapExtent))
        {
          return true;
        }
        // The default name with no EPSG code is replaced by the viewer's current extent. It takes
        // the viewer's EPSG only when the coordinate system is projected or geographic, otherwise
        // 0 is kept.
        if (extentName == ExtentManager.DefaultExtentName() && epsg == 0)
        {
          extent = AppContext.MainForm.tgis_ViewerWnd_0.VisibleExtent;
          coordinateSystem = AppContext.MainForm.tgis_ViewerWnd_0.CS;
          if (coordinateSystem != null && CoordinateHelper.IsProjectedOrGeographic(coordinateSystem))
          {
            epsg = coordinateSystem.EPSG;
          }
        }
        ExtentThumbnailCache thumbnailCache = new ExtentThumbnailCache();
        newmapExtent = new ExtentThumbnail(extent, epsg, thumbnailCache);
        newmapExtent.ThumbName = extentName;
        reservedIndex = 0;
        while (reservedIndex < ExtentManager.ReservedNames().Length)
        {
          if (AppHelpers.EqualsIgnoreCaseTrimmed(extentName, ExtentManager.ReservedNames()[reservedIndex]))
          {
            break;
          }
          reservedIndex++;
        }
        // Only names that match no reserved name, ignoring case and surrounding spaces, are saved
        // to the thumbnail cache. The cache is loaded first so existing entries are kept.
        if (reservedIndex >= ExtentManager.ReservedNames().Length)
        {
          thumbnailCache.Load();
          thumbnailCache.AddThumbnail(newmapExtent);
          thumbnailCache.Save();
        }
        return true;
      }
    }
    catch
    {
    }
    return false;
  }

  /// <summary>
  /// Method that reads map settings from the template XML file.
  /// </summary>
  /// <param name="xmlReaderParam">Xml reader with the map specification.</param>
  /// <param name="errors">Collects the errors found while reading.</param>
  public override void ReadXml(XmlReader xmlReaderParam, StringBuilder errors)
  {
    // Does nothing unless the reader is positioned on a `Map` element. Afterwards the common
    // properties are read by the base class before the child loop.
    if (xmlReaderParam.NodeType == XmlNodeType.Element && xmlReaderParam.Name == "Map")
    {
      xmlReaderParam.Read();
      base.ReadXml(xmlReaderParam, errors);
      // The loop stops at the first node that is not an element, such as the closing `Map` tag,
      // and does not consume it.
      while (xmlReaderParam.NodeType == XmlNodeType.Element)
      {
        switch (xmlReaderParam.Name)
        {
          case attr_savedMap:
            {
              SavedMap = xmlReaderParam.ReadElementContentAsString();
              break;
            }
          case attr_extent:
            {
              string value = xmlReaderParam.ReadElementContentAsString();
              ExtentThumbnail newmapExtentSuggestion;
              if (TryExtentWithString(value, out newmapExtentSuggestion))
              {
                // Goes through the setter, which clears any scale text read earlier and requests a
                // redraw.
                MapExtent = newmapExtentSuggestion;
              }
              break;
            }
          case attr_mapScale:
            {
              MapScaleText = xmlReaderParam.ReadElementContentAsString();
              break;
            }
          case attr_highlight:
            {
              string value = xmlReaderParam.ReadElementContentAsString();
              ExtentThumbnail newmapExtentSuggestion;
              if (TryExtentWithString(value, out newmapExtentSuggestion))
                FHighlightExtent = newmapExtentSuggestion;
              break;
            }
          case attr_border:
            {
              string value = xmlReaderParam.ReadElementContentAsString();
              HighlightBorder = new BorderSettings(value, this);
              break;
            }
          case attr_autoScale:
            {
              string value = xmlReaderParam.ReadElementContentAsString();
              try
              {
                // Set on the field so no redraw is triggered. An unparsable value is reported and
                // the current setting kept.
                FAutoScale = Convert.ToBoolean(value);
              }
              catch
              {
                errors.AppendFormat(err_badValue, "Map", Name, value, attr_autoScale);
              }
              break;
            }
          default:
            {
              // Unknown elements are reported and their content skipped, so reading continues with
              // the next sibling.
              errors.AppendFormat(err_badAttr, "Map", Name, xmlReaderParam.Name);
              xmlReaderParam.ReadElementContentAsString();
              break;
            }
        }
      }
    }
  }

  /// <summary>
  /// Signature used by `RequestRedraw` to marshal `Redraw` to the control's thread.
  /// </summary>
  private delegate void RedrawCallback(bool repaint);
}
