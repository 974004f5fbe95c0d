/*
 * Extension helpers for the GIS viewer and its layers, plus a small chart painter for GDI+
 * graphics. Most helpers walk viewer.Items by index and act on the entries that are layers of the
 * wanted kind. Examples are listing grid layers that have a file path, saving and restoring each
 * layer's Active flag, and collecting coordinate systems by EPSG code. DrawChart fills a
 * ChartDrawState struct and passes it by reference to DrawBar or DrawPieSegment, so the running
 * angle, baseline and colours in it carry over from one value to the next.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using System;
using System.IO;
using TatukGIS.NDK;
using TatukGIS.NDK.WinForms;
using System.Drawing;

public static class ViewerExtensions
{
  /// <summary>
  /// A number field is INTEGER only when decimals is 0, so (Number, 2) gives REAL. Any type not
  /// listed, text included, falls to TEXT.
  /// </summary>
  internal static string GetFieldTypeName(this TGIS_FieldType fieldType, int decimals)
  {
    string str;
    switch (fieldType)
    {
      case TGIS_FieldType.gisFieldTypeBoolean:
        str = "BOOLEAN";
        break;
      case TGIS_FieldType.gisFieldTypeNumber:
        str = decimals != 0 ? "REAL" : "INTEGER";
        break;
      case TGIS_FieldType.gisFieldTypeFloat:
        str = "REAL";
        break;
      case TGIS_FieldType.gisFieldTypeDate:
        str = "DATE";
        break;
      default:
        str = "TEXT";
        break;
    }
    return str;
  }

  /// <summary>
  /// Moves every side outwards, so the width grows by 2*dx and the height by 2*dy; negative values
  /// shrink it. Example: (0,0)-(10,10) with dx=1 and dy=2 gives (-1,-2)-(11,12).
  /// </summary>
  internal static TGIS_Extent InflateExtent(this TGIS_Extent extent, double dx, double dy)
  {
    extent.XMin -= dx;
    extent.YMin -= dy;
    extent.XMax += dx;
    extent.YMax += dy;
    return extent;
  }

  /// <summary>
  /// Adds, in item order, the name of each layer that has a non-empty Path and that
  /// TransectManager2.IsGridLayer accepts; layers with no path are left out.
  /// </summary>
  internal static void RegisterFileLayerNames(this ItemGridControl itemGrid, IGIS_Viewer viewer)
  {
    for (int index = 0; index < viewer.Items.Count; ++index)
    {
      TGIS_Layer items = (TGIS_Layer) viewer.Items.get_Items(index);
      if (!string.IsNullOrEmpty(items.Path) && TransectManager2.IsGridLayer(items))
        itemGrid.items.AddText(items.Name);
    }
  }

  /// <summary>
  /// Same filter as RegisterFileLayerNames, with the names going into the combo box's Items.
  /// </summary>
  internal static void CopyFileLayerNames(this ComboBoxWithDefaultText comboBox, IGIS_Viewer viewer)
  {
    for (int index = 0; index < viewer.Items.Count; ++index)
    {
      TGIS_Layer items = (TGIS_Layer) viewer.Items.get_Items(index);
      if (!string.IsNullOrEmpty(items.Path) && TransectManager2.IsGridLayer(items))
        comboBox.Items.Add((object) items.Name);
    }
  }

  /// <summary>
  /// The layer name is the file name without its extension, so dem.tif yields dem. An existing
  /// layer of that name is deleted first, so loading the same file again replaces it instead of
  /// leaving two layers with one name.
  /// </summary>
  internal static string AddLayerFromFile(this IGIS_Viewer viewer, string filePath)
  {
    string fileNameWithoutExtension = Path.GetFileNameWithoutExtension(filePath);
    TGIS_Layer layerAlreadyAdded = VectorLayerExtensions.FindLayerByName(viewer, fileNameWithoutExtension);
    FormMain staticFormMainInstance = AppContext.MainForm;
    if (layerAlreadyAdded != null)
      staticFormMainInstance.DeleteLayerByName(layerAlreadyAdded.Name);
    staticFormMainInstance.AddLayerFromPath(filePath, true);
    return fileNameWithoutExtension;
  }

  /// <summary>
  /// Tries __tmp, then __tmp1, __tmp2 and so on, and returns the first name that viewer.Get does
  /// not find.
  /// </summary>
  internal static string GenerateTempLayerName(this IGIS_Viewer viewer)
  {
    string baseName = "__tmp";
    int num = 1;
    string candidate = baseName;
    while (viewer.Get(candidate) != null)
    {
      candidate = baseName + num.ToString();
      ++num;
    }
    return candidate;
  }

  /// <summary>
  /// The viewer's own system is added first, so it is the one kept for its EPSG code. A layer adds
  /// its system only if that code is not yet present. excludedLayer, layers without a CS and
  /// systems that CoordinateHelper.IsProjectedOrGeographic rejects are skipped.
  /// </summary>
  internal static Dictionary<int, TGIS_CSCoordinateSystem> GetCoordinateSystemsByEpsg(this IGIS_Viewer viewer, TGIS_Layer excludedLayer = null)
  {
    TGIS_CSCoordinateSystem csOfViewer = viewer.CS;
    Dictionary<int, TGIS_CSCoordinateSystem> dictionary = new Dictionary<int, TGIS_CSCoordinateSystem>();
    if (CoordinateHelper.IsProjectedOrGeographic(csOfViewer))
      dictionary.Add(((TGIS_CSAbstract) csOfViewer).EPSG, csOfViewer);
    for (int index = 0; index < viewer.Items.Count; ++index)
    {
      TGIS_Layer items = (TGIS_Layer) viewer.Items.get_Items(index);
      if (items != excludedLayer && items.CS != null && (CoordinateHelper.IsProjectedOrGeographic(items.CS) && !dictionary.ContainsKey(((TGIS_CSAbstract) items.CS).EPSG)))
        dictionary.Add(((TGIS_CSAbstract) items.CS).EPSG, items.CS);
    }
    return dictionary;
  }

  internal static void DeactivateAllLayers(this IGIS_Viewer viewer)
  {
    for (int index = 0; index < viewer.Items.Count; ++index)
    {
      if (viewer.Items.get_Items(index) is TGIS_Layer items)
        items.Active = false;
    }
  }

  /// <summary>
  /// One slot per viewer item in item order, so the array can be handed back to
  /// SetLayerActiveStates; slots for items that are not layers stay false.
  /// </summary>
  internal static bool[] GetLayerActiveStates(this IGIS_Viewer viewer)
  {
    bool[] flagArray = new bool[viewer.Items.Count];
    for (int index = 0; index < flagArray.Length; ++index)
    {
      if (viewer.Items.get_Items(index) is TGIS_Layer items)
        flagArray[index] = items.Active;
    }
    return flagArray;
  }

  /// <summary>
  /// A null array is ignored, and only the first min(array length, item count) items are touched,
  /// so states are applied purely by position.
  /// </summary>
  internal static void SetLayerActiveStates(this IGIS_Viewer viewer, bool[] activeStates)
  {
    if (activeStates == null)
      return;
    for (int index = 0; index < activeStates.Length && index < viewer.Items.Count; ++index)
    {
      if (viewer.Items.get_Items(index) is TGIS_Layer items)
        items.Active = activeStates[index];
    }
  }

  public static void InitializeLicense()
  {
    LicenseSetup.SetLicense();
  }

  internal static void ClearViewerTag(this TGIS_ViewerWnd viewerWnd)
  {
    viewerWnd.Tag = (object) null;
  }

  internal static void SetViewerTag(this TGIS_ViewerWnd viewerWnd, object tag)
  {
    viewerWnd.Tag = tag;
  }

  /// <summary>
  /// Reads General/MapRenderer with a default of 0: 0 selects the WinForms renderer, and any other
  /// value selects the SharpDX renderer.
  /// </summary>
  internal static void ApplyMapRenderer(this TGIS_ViewerWnd viewerWnd)
  {
    if (AppHelpers.ReadRegistryInt(null, "General", "MapRenderer", 0) == 0)
        viewerWnd.Renderer = (TGIS_RendererAbstract)new TGIS_RendererWinForms();
    else
        viewerWnd.Renderer = (TGIS_RendererAbstract)new TatukGIS.NDK.SharpDX.TGIS_RendererSharpDX();
  }

  /// <summary>
  /// An exception from repainting is shown in an error dialog instead of reaching the caller.
  /// </summary>
  internal static void InvalidateMapSafe(this IGIS_Viewer viewer)
  {
    try
    {
      viewer.InvalidateWholeMap();
    }
    catch (Exception ex)
    {
      AppHelpers.ShowErrorDialog(ex, (string) null);
    }
  }

  /// <summary>
  /// Walks from the last item to the first and returns the first active pixel layer met, or null if
  /// there is none.
  /// </summary>
  internal static string GetActivePixelLayerName(this IGIS_Viewer viewer)
  {
    for (int index = viewer.Items.Count - 1; index >= 0; --index)
    {
      if (viewer.Items.get_Items(index) is TGIS_LayerPixel items && items.Active)
        return items.Name;
    }
    return (string) null;
  }

  /// <summary>
  /// Names are compared through AppHelpers.EqualsIgnoreCaseTrimmed; the result is the first
  /// matching position in Items, or -1.
  /// </summary>
  internal static int FindLayerIndex(this IGIS_Viewer viewer, string layerName)
  {
    for (int index = 0; index < viewer.Items.Count; ++index)
    {
      if (viewer.Items.get_Items(index) is TGIS_Layer items && AppHelpers.EqualsIgnoreCaseTrimmed(items.Name, layerName))
        return index;
    }
    return -1;
  }

  /// <summary>
  /// Holds the viewer lock while selections are cleared, and the finally block releases it even if
  /// a call throws. Compound layers have their sub-layers deselected. Plain vector layers are
  /// deselected directly, and an exception from one of them is swallowed so the remaining items are
  /// still processed. keptLayer keeps its selection.
  /// </summary>
  internal static void DeselectOtherVectorLayers(this TGIS_ViewerWnd viewerWnd, TGIS_LayerAbstract keptLayer)
  {
    ViewerLock viewerLock = new ViewerLock((IGIS_Viewer) viewerWnd);
    try
    {
      for (int index = 0; index < viewerWnd.Items.Count; ++index)
      {
        TGIS_LayerVector vectorLayer = viewerWnd.Items.get_Items(index) as TGIS_LayerVector;
        if (vectorLayer == null)
        {
          TGIS_LayerCompoundVector compoundLayer = viewerWnd.Items.get_Items(index) as TGIS_LayerCompoundVector;
          if (compoundLayer != null && compoundLayer != keptLayer)
          {        
              VectorLayerExtensions.DeselectAllSubLayers(compoundLayer);
          }
        }
        else if (vectorLayer != keptLayer)
        {
          try
          {
            vectorLayer.DeselectAll();
          }
          catch
          {
          }
        }
      }
    }
    finally
    {
            viewerLock.ReleaseLock();
    }
  }

  internal static void DrawCanvasLine(this TGIS_RendererAbstract renderer, Point start, Point end)
  {
    renderer.CanvasDrawLine(start.X, start.Y, end.X, end.Y);
  }

  internal static void DrawCanvasLineF(this TGIS_RendererAbstract renderer, PointF start, PointF end)
  {
    // Both ends are rounded to the nearest whole pixel before drawing.
    renderer.DrawCanvasLine(Point.Round(start), Point.Round(end));
  }

  internal static void DrawCanvasPolygonF(this TGIS_RendererAbstract renderer, PointF[] points)
  {
    renderer.CanvasDrawPolygon(points.ToPointArray());
  }

  /// <summary>
  /// Rounds each point to the nearest integer coordinates, keeping length and order.
  /// </summary>
  internal static Point[] ToPointArray(this PointF[] points)
  {
    Point[] pointArray = new Point[points.Length];
    for (int index = 0; index < pointArray.Length; ++index)
      pointArray[index] = Point.Round(points[index]);
    return pointArray;
  }

  /// <summary>
  /// Draws a bar or pie chart inside a square of side size around center. values[0] and values[1]
  /// seed the bar scale's minimum and maximum, and the data start at index 2, where colors[i]
  /// belongs to values[i+2].
  /// </summary>
  public static void DrawChart(this Graphics graphics, Point center, int size, TGIS_ChartStyle chartStyle, double[] values, TGIS_Color[] colors)
  {
    ChartDrawState state = new ChartDrawState() { values = values, center = center, radius = size, graphics = graphics };
    state.CreateResources();
    TGIS_Color[] chartColors = null;
    double[] chartValues = state.values;
    int valueCount = chartValues != null ? chartValues.Length : 0;
    // Fewer than three values means no data value beyond the two seeds, so nothing is drawn.
    if (valueCount - 1 < 2)
      return;
    // Colours live in nine slots, so at most nine data values are drawn.
    Array.Resize<TGIS_Color>(ref chartColors, 9);
    if (colors != null)
    {
      for (int index = 0; index < colors.Length; ++index)
        chartColors[index] = colors[index];
    }
    // lastIndex is the last data index drawn, capped at 10 (nine slots after the two seeds).
    // Example: 6 values give 5, and 15 values give 10.
    if (valueCount - 1 - 2 > chartColors.Length - 1)
      state.lastIndex = chartColors.Length - 1 + 2;
    else
      state.lastIndex = valueCount - 1;
    state.positiveSum = 0.0;
    double minValue = state.values[0];
    double maxValue = state.values[1];
    state.pen.Color = Color.Black;
    state.pen.Width = 1f;
    int drawnCount = 0;
    if (chartStyle == TGIS_ChartStyle.gisChartBars)
    {
      for (state.index = 2; state.index <= state.lastIndex; ++state.index)
      {
        double value = state.values[state.index];
        // Values whose magnitude is 8.5E+307 or more stay out of the scale and the bar count.
        if (Math.Abs(value) < 8.5E+307)
        {
          if (value > 0.0)
          {
            if (value > maxValue)
              maxValue = value;
          }
          else if (value < minValue)
            minValue = value;
          ++drawnCount;
        }
      }
      // The range counts the negative part as well. Example: min -20 and max 80 give total 100.
      state.total = Math.Abs(minValue) + maxValue;
      if (state.total == 0.0)
        return;
      if (drawnCount == 0)
        return;
      // Each counted value gets an equal share of the width. With radius 100 and 4 values, the gap
      // is 5 and the bar width is 20.
      state.barGap = (int)Math.Round((double) state.radius / drawnCount / 5.0);
      state.barWidth = (int)Math.Round((double) state.radius / drawnCount - (double) state.barGap);
      state.barOrigin.X = state.center.X - state.radius / 2;
      // The baseline sits at the square's bottom, raised by the negative share of the scale.
      // Centre Y 50, radius 100, min -20 and total 100 give 50 + 50 - 20 = 80.
      state.barOrigin.Y = (int) ((long) (state.center.Y + state.radius / 2) + Math.Round(minValue / state.total * (double) state.radius));
      state.penStyle = TGIS_PenStyle.gisPenStyleSolid;
      state.DrawLine(state.center.X - state.radius / 2 - state.barGap, state.barOrigin.Y, state.center.X + state.radius / 2 + state.barGap, state.barOrigin.Y);
      // Bars 3 pixels wide or less get no outline.
      state.penStyle = state.barWidth > 3 ? TGIS_PenStyle.gisPenStyleSolid : TGIS_PenStyle.gisPenStyleClear;
    }
    else
    {
      for (state.index = 2; state.index <= state.lastIndex; ++state.index)
      {
        // Only positive values below the skip limit make up the full circle; zero, negative and
        // skipped values get no slice.
        if (state.values[state.index] < 8.5E+307 && state.values[state.index] > 0.0)
          state.positiveSum += state.values[state.index];
      }
      // -π/2 is the top of the circle because screen Y grows downwards. barOrigin holds that top
      // point and later closes the last slice.
      state.startAngle = -Math.PI / 2.0;
      state.barOrigin.X = (int) ((long) state.center.X + Math.Round((double) state.radius * Math.Cos(state.startAngle)));
      state.barOrigin.Y = (int) ((long) state.center.Y + Math.Round((double) state.radius * Math.Sin(state.startAngle)));
      state.lastPoint = state.barOrigin;
      state.penStyle = TGIS_PenStyle.gisPenStyleSolid;
    }
    drawnCount = 0;
    for (state.index = 2; state.index <= state.lastIndex; ++state.index)
    {
      state.brush.Color = chartColors[state.index - 2].ToDrawingColor();
      // A slot whose ARGB equals TGIS_Color.None's gets no fill.
      state.brushStyle = chartColors[state.index - 2].ARGB != TGIS_Color.None.ARGB ? TGIS_BrushStyle.gisBrushStyleSolid : TGIS_BrushStyle.gisBrushStyleClear;
      if (state.values[state.index] < 8.5E+307)
      {
        // Bars are placed by drawnCount, so a skipped value leaves no empty slot. Pie segments get
        // the value's own index so that the last one can be recognised.
        if (chartStyle == TGIS_ChartStyle.gisChartBars)
          DrawBar(ref state, drawnCount);
        else
          DrawPieSegment(ref state, state.index);
        ++drawnCount;
      }
    }
    state.DisposeResources();
  }

  private static void DrawBar(ref ChartDrawState state, int barIndex)
  {
    // A negative value gives a negative height; the rectangle is normalised so the bar is drawn
    // below the baseline.
    int barHeight = (int) Math.Round(state.values[state.index] / state.total * (double) state.radius);
    // Each bar is offset from barOrigin by its position times (bar width + gap).
    int x = state.barOrigin.X + barIndex * (state.barWidth + state.barGap);
    int y = state.barOrigin.Y;
    int right = x + state.barWidth;
    int top = y - barHeight;
    Rectangle rectangle = new Rectangle(x, Math.Min(top, y), right - x, Math.Abs(y - top));
    state.DrawRect(rectangle);
  }

  private static void DrawPieSegment(ref ChartDrawState state, int valueIndex)
  {
    Point point = new Point();
    if (state.positiveSum == 0.0 || state.values[valueIndex] <= 0.0)
      return;
    // Adds the value's share of 2π. Example: 25 out of a positive sum of 100 sweeps π/2.
    double endAngle = state.startAngle + state.values[valueIndex] / state.positiveSum * 2.0 * Math.PI;
    // The last slice ends exactly at the starting top point, so rounding leaves no gap.
    if (valueIndex != state.lastIndex)
    {
      point.X = (int) ((long) state.center.X + Math.Round((double) state.radius * Math.Cos(endAngle)));
      point.Y = (int) ((long) state.center.Y + Math.Round((double) state.radius * Math.Sin(endAngle)));
    }
    else
      point = state.barOrigin;
    // A slice whose end falls on the previous end pixel and that covers less than half the circle
    // is not drawn.
    if (point.X == state.lastPoint.X && point.Y == state.lastPoint.Y && state.values[valueIndex] / state.positiveSum < 0.5)
      return;
    // π/2 is added here and taken off again as 90 degrees in DrawPieSlice, so the slice runs from
    // startAngle to endAngle.
    state.DrawPieSlice(state.startAngle + Math.PI / 2.0, endAngle + Math.PI / 2.0, state.radius, state.center.X, state.center.Y);
    state.startAngle = endAngle;
    state.lastPoint = point;
  }

  /// <summary>
  /// Holds the pen, brush, scale and running position shared by the chart steps. Because it is a
  /// struct, it is passed by ref so that changes such as the advancing startAngle reach the caller.
  /// </summary>
  private struct ChartDrawState
  {
    public double positiveSum;
    public double[] values;
    public double startAngle;
    public int lastIndex;
    public Point center;
    public int radius;
    public Point barOrigin;
    public Point lastPoint;
    public Graphics graphics;
    public Pen pen;
    public SolidBrush brush;
    public TGIS_BrushStyle brushStyle;
    public TGIS_PenStyle penStyle;
    public int index;
    public double total;
    public int barWidth;
    public int barGap;

    /// <summary>
    /// The pen is built on the brush, and DisposeResources frees both.
    /// </summary>
    internal void CreateResources()
    {
      this.brush = new SolidBrush(Color.Black);
      this.pen = new Pen((Brush) this.brush);
    }

    internal void DisposeResources()
    {
      if (this.brush != null)
        this.brush.Dispose();
      if (this.pen == null)
        return;
      this.pen.Dispose();
    }

    internal void DrawPieSlice(
      double fromAngle,
      double toAngle,
      int diameter,
      int centerX,
      int centerY)
    {
      // diameter is the side of the bounding square, so a size of 100 gives a pie 100 pixels
      // across.
      Point location = new Point(centerX - diameter / 2, centerY - diameter / 2);
      Point point = new Point(centerX + diameter / 2, centerY + diameter / 2);
      // Converts to whole degrees for GDI+, which measures clockwise from the positive X axis; the
      // -90 undoes the caller's quarter turn.
      int startAngle = (int) (Math.Round(fromAngle * 180.0 / Math.PI) - 90.0);
      int sweepAngle = (int) Math.Round((toAngle - fromAngle) * 180.0 / Math.PI);
      // A clear brush skips the fill and a clear pen skips the outline, so either can be drawn
      // alone.
      if (this.brushStyle != TGIS_BrushStyle.gisBrushStyleClear)
        this.graphics.FillPie((Brush) this.brush, location.X, location.Y, point.X - location.X, point.Y - location.Y, startAngle, sweepAngle);
      if (this.penStyle == TGIS_PenStyle.gisPenStyleClear)
        return;
      this.graphics.DrawPie(this.pen, location.X, location.Y, point.X - location.X, point.Y - location.Y, startAngle, sweepAngle);
    }

    internal void DrawLine(int x1, int y1, int x2, int y2)
    {
      this.graphics.DrawLine(this.pen, x1, y1, x2, y2);
    }

    internal void DrawRect(Rectangle rectangle)
    {
      if (this.brushStyle != TGIS_BrushStyle.gisBrushStyleClear)
        this.graphics.FillRectangle((Brush) this.brush, rectangle);
      if (this.penStyle == TGIS_PenStyle.gisPenStyleClear)
        return;
      this.graphics.DrawRectangle(this.pen, rectangle);
    }
  }
}

public class LicenseSetup
{
    /// <summary>
    /// Registers the license through TGIS_LicenseManager; ViewerExtensions.InitializeLicense calls
    /// this.
    /// </summary>
    public static void SetLicense()
    {
        TGIS_LicenseManager.SetLicense("YOUR_TATUKGIS_LICENSE_KEY");
    }
}
