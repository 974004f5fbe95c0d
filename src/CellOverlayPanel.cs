/*
 * Draws the 2D cells layer of a GIS viewer as filled screen polygons, between a bitmap of the
 * active layers below it and a transparent bitmap of those above it. RebuildCells captures both
 * bitmaps by toggling layer Active flags and restoring them. It then turns each eligible source
 * shape into an OverlayCell whose screen points sit in unmanaged memory. UpdateCellValues reads
 * each cell's time series at the current animation position and picks visibility and a brush from
 * the shared BrushCache, which UpdateStyle must have built first. OnPaint then composites
 * background, cells, arrows, foreground and any video frame.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using PCSWMM;
using PCSWMM.Animate;
using TatukGIS.NDK;
using TatukGIS.NDK.WinForms;

/// <summary>
/// Panel that draws coloured 2D cells between snapshots of the map layers below and above them.
/// </summary>
internal class CellOverlayPanel : Panel
{
    /// <summary>
    /// Values at or below this hide a cell in UpdateCellValues.
    /// </summary>
    internal const double Epsilon = 0.001;

    private bool hasBackground;
    private Bitmap backgroundBitmap;
    private bool hasForeground;
    private Bitmap foregroundBitmap;
    /// <summary>
    /// Each cell that is not a single point owns a buffer from AllocPointArray, which is freed with
    /// Marshal.FreeHGlobal before the list is cleared.
    /// </summary>
    private List<OverlayCell> cells;
    private bool rawValues;
    private BrushCache brushCache;
    private Video video;
    /// <summary>
    /// Panel size at the last successful rebuild. It is set to 0×0 on failure, so HasSizeChanged
    /// reports a change for any panel that isn't empty.
    /// </summary>
    private Size lastSize;

    internal bool HasSizeChanged()
    {
        return lastSize.Width != this.Width || lastSize.Height != this.Height;
    }

    internal CellOverlayPanel(Video video)
    {
        this.video = video;
        hasBackground = false;
        hasForeground = false;
        backgroundBitmap = null;
        foregroundBitmap = null;
        cells = new List<OverlayCell>();
        brushCache = new BrushCache();
        // User painting with double buffering and no separate background erase, so each composited
        // frame is drawn in one pass without flicker.
        this.SetStyle(ControlStyles.UserPaint, true);
        this.SetStyle(ControlStyles.AllPaintingInWmPaint, true);
        this.SetStyle(ControlStyles.OptimizedDoubleBuffer, true);
        this.UpdateStyles();
    }

    internal void Reset()
    {
        hasBackground = false;
        hasForeground = false;
        backgroundBitmap = null;
        foregroundBitmap = null;
        for (int i = 0; i < cells.Count; i++)
        {
            Marshal.FreeHGlobal(cells[i].pointsPtr);
        }
        cells.Clear();
        brushCache.Clear();
    }

    internal void UpdateStyle(LayerStyle style)
    {
        // Layer transparency is a percentage, scaled to an alpha byte with integer division: 50
        // gives 50*255/100 = 127.
        int alpha = ((TGIS_LayerVector)AppContext.MainForm.tgis_ViewerWnd_0.Get("2D cells")).Transparency * 255 / 100;
        brushCache.Build(alpha, style, true);
    }

    /// <summary>
    /// Reads the brush's native GDI+ handle through the non-public NativeBrush property, so OnPaint
    /// can call flat GDI+ functions. HandleRef keeps the managed SolidBrush reachable, so it isn't
    /// finalized and its native brush freed while the handle is cached.
    /// </summary>
    internal static HandleRef GetBrushHandle(SolidBrush brush)
    {
        object nativeBrush = brush.GetType().BaseType.GetProperty("NativeBrush", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(brush, null);
        return new HandleRef(brush, (IntPtr)nativeBrush);
    }

    /// <summary>
    /// Returns null when the viewer isn't a TGIS_ViewerWnd or printing fails. With transparent set,
    /// the window is hidden and its back colour cleared, so only layer pixels stay opaque in the
    /// bitmap.
    /// </summary>
    private Bitmap CaptureViewer(IGIS_Viewer viewer, bool transparent)
    {
        TGIS_ViewerWnd viewerWnd = viewer as TGIS_ViewerWnd;
        if (viewerWnd == null)
        {
            return null;
        }

        Color backColor = viewerWnd.BackColor;
        try
        {
            if (transparent)
            {
                viewerWnd.Visible = false;
                viewerWnd.BackColor = Color.Transparent;
            }
            Bitmap result = null;
            TGIS_Bitmap bitmap = new TGIS_Bitmap(viewerWnd.ClientSize.Width, viewerWnd.ClientSize.Height);
            bitmap.Transparent = true;
            viewerWnd.PrintBmp(ref bitmap);
            Bitmap nativeBitmap = bitmap.NativeBitmap as Bitmap;
            if (nativeBitmap != null)
            {
                result = nativeBitmap;
            }
            return result;
        }
        catch (Exception ex)
        {
            Console.Write(ex.ToString());
            return null;
        }
        finally
        {
            // Restores the back colour and always leaves the window visible, whatever its state
            // before the call.
            viewerWnd.BackColor = backColor;
            if (!viewerWnd.Visible)
            {
                viewerWnd.Visible = true;
            }
        }
    }

    internal void RebuildCells(IGIS_Viewer viewer, List<CellSource> sources, bool buildCells, bool useRawValues)
    {
        string layerName = "2D cells";
        FormMain formMain = AppContext.MainForm;
        try
        {
            AppHelpers.ShowWaitCursor();
            TGIS_LayerVector layer = (TGIS_LayerVector)viewer.Get(layerName);
            long lastUid = layer.GetLastUid();
            // The bar is first sized by the layer's last uid while bitmaps are captured, then
            // resized to the source count below.
            formMain.SetProgressBar(Localizer2.GetLocalizedString("1955"), (int)lastUid);
            int stepSize = (int)(lastUid / 100L);
            // Old snapshots are disposed before new ones are taken, so a failed capture leaves
            // none rather than stale ones.
            DisposeBitmaps();
            CaptureLayers(viewer, stepSize);
            // When the layer needs reprojection, the projected extent is the one compared with the
            // viewer's visible extent.
            bool reprojected = VectorLayerExtensions.IsReprojectionNeeded(layer);
            // The old point buffers are unmanaged memory, so they are freed before the list is emptied.
            for (int i = 0; i < cells.Count; i++)
            {
                Marshal.FreeHGlobal(cells[i].pointsPtr);
            }
            cells.Clear();
            rawValues = useRawValues;
            if (buildCells && sources != null && sources.Count > 0)
            {
                int count = sources.Count;
                formMain.SetProgressBar(Localizer2.GetLocalizedString("1955"), count);
                // Progress steps about once per hundredth of the sources. With 250 sources
                // stepSize is 2, so the bar moves on every third source that has a label and an
                // upstream index.
                stepSize = count / 100;
                int counter = 0;
                for (int i = 0; i < sources.Count; i++)
                {
                    TGIS_Shape shape = layer.GetShape(sources[i].Id);
                    shape = shape.MakeEditable();
                    // Only sources with a label and a non-negative UpstreamIndex are counted, and
                    // of those only shapes overlapping the visible extent become cells.
                    if (!string.IsNullOrEmpty(sources[i].Label) && sources[i].UpstreamIndex >= 0)
                    {
                        TGIS_Extent extent;
                        if (reprojected)
                        {
                            extent = shape.ProjectedExtent;
                        }
                        else
                        {
                            extent = shape.Extent;
                        }
                        if (TGIS_Utils.GisIsCommonExtent(extent, viewer.VisibleExtent))
                        {
                            // The label becomes the cell's FieldName. OutletIndex picks its time
                            // series, Elevation sets its scale and GetDepth sets its base value
                            // for UpdateCellValues.
                            OverlayCell cell = CreateCell(viewer, shape, sources[i].Label);
                            cell.locationIndex = sources[i].OutletIndex;
                            cell.scale = sources[i].Elevation;
                            cell.baseValue = sources[i].GetDepth();
                            cells.Add(cell);
                        }
                        counter++;
                        if (counter > stepSize)
                        {
                            formMain.Step(i);
                            counter = 0;
                        }
                    }
                }
            }
            // Recorded only after a full rebuild, so HasSizeChanged compares the next size with
            // this one.
            lastSize = this.Size;
        }
        catch (Exception ex)
        {
            lastSize = new Size(0, 0);
            AppHelpers.ShowErrorDialog(ex, null);
        }
        finally
        {
            AppHelpers.ResetCursor();
            formMain.CloseBar();
        }
    }

    private void DisposeBitmaps()
    {
        hasForeground = false;
        hasBackground = false;
        if (backgroundBitmap != null)
        {
            backgroundBitmap.Dispose();
        }
        backgroundBitmap = null;
        if (foregroundBitmap != null)
        {
            foregroundBitmap.Dispose();
        }
        foregroundBitmap = null;
    }

    /// <summary>
    /// Records every layer's Active flag and the index of the 2D cells layer, captures the two
    /// snapshots, and restores all flags in finally even if a capture throws. If no layer is named
    /// 2D cells, the index stays -1: nothing counts as below it, and every layer goes into the
    /// foreground.
    /// </summary>
    private void CaptureLayers(IGIS_Viewer viewer, int stepSize)
    {
        bool[] activeStates = new bool[viewer.Items.Count];
        int cellsIndex = -1;
        for (int i = 0; i < viewer.Items.Count; i++)
        {
            TGIS_Layer layer = (TGIS_Layer)viewer.Items.get_Items(i);
            activeStates[i] = layer.Active;
            if (AppHelpers.EqualsIgnoreCaseTrimmed(layer.Name, "2D cells"))
            {
                cellsIndex = i;
            }
        }
        try
        {
            // The lower capture goes first and switches off the cells layer and everything above,
            // leaving lower layers as they were. The upper capture then switches off the cells
            // layer and everything below, and restores the upper layers from activeStates.
            CaptureLowerLayers(viewer, cellsIndex);
            CaptureUpperLayers(viewer, cellsIndex, activeStates);
        }
        finally
        {
            for (int i = 0; i < activeStates.Length; i++)
            {
                TGIS_Layer layer = (TGIS_Layer)viewer.Items.get_Items(i);
                layer.Active = activeStates[i];
            }
        }
    }

    private void CaptureUpperLayers(IGIS_Viewer viewer, int cellsIndex, bool[] activeStates)
    {
        // Skipped when the cells layer is topmost, which leaves no foreground.
        if (cellsIndex < viewer.Items.Count - 1)
        {
            int i = 0;
            for (; i <= cellsIndex; i++)
            {
                ((TGIS_Layer)viewer.Items.get_Items(i)).Active = false;
            }
            for (i = cellsIndex + 1; i < viewer.Items.Count; i++)
            {
                ((TGIS_Layer)viewer.Items.get_Items(i)).Active = activeStates[i];
            }
            if (HasVisibleContent(viewer, cellsIndex + 1, viewer.Items.Count))
            {
                // Captured transparent so the cells show through wherever upper layers draw
                // nothing.
                foregroundBitmap = CaptureViewer(viewer, true);
                hasForeground = foregroundBitmap != null;
            }
        }
    }

    private void CaptureLowerLayers(IGIS_Viewer viewer, int cellsIndex)
    {
        if (HasVisibleContent(viewer, 0, cellsIndex))
        {
            for (int i = cellsIndex; i < viewer.Items.Count; i++)
            {
                ((TGIS_Layer)viewer.Items.get_Items(i)).Active = false;
            }
            backgroundBitmap = CaptureViewer(viewer, false);
            hasBackground = backgroundBitmap != null;
        }
    }

    /// <summary>
    /// The end index is exclusive. An active pixel layer counts as content at once; an active
    /// vector layer counts only when it isn't empty.
    /// </summary>
    private bool HasVisibleContent(IGIS_Viewer viewer, int start, int end)
    {
        for (int i = start; i < end; i++)
        {
            TGIS_Layer layer = (TGIS_Layer)viewer.Items.get_Items(i);
            if (layer.Active)
            {
                if (layer is TGIS_LayerPixel)
                {
                    return true;
                }
                TGIS_LayerVector vectorLayer = layer as TGIS_LayerVector;
                if (vectorLayer != null && !VectorLayerExtensions.IsEmptyLayer(vectorLayer))
                {
                    return true;
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Projects the first part's points to screen pixels and drops consecutive duplicates: map
    /// points landing on (5,5), (5,5), (6,5) keep two points. A shape that collapses to one pixel
    /// stores only X and Y and is drawn as a 1×1 rectangle. Otherwise the points are copied to
    /// unmanaged memory for GdipFillPolygonI.
    /// </summary>
    private OverlayCell CreateCell(IGIS_Viewer viewer, TGIS_Shape shape, string fieldName)
    {
        List<Point> points = new List<Point>();
        Point previous = new Point(0, 0);
        OverlayCell cell = new OverlayCell(fieldName) { shapeUid = shape.Uid };
        int numPoints = shape.GetNumPoints();
        for (int i = 0; i < numPoints; i++)
        {
            TGIS_Point mapPoint = shape.GetPoint(0, i);
            Point screenPoint = viewer.MapToScreen(mapPoint);
            if (i == 0 || previous.X != screenPoint.X || previous.Y != screenPoint.Y)
            {
                points.Add(screenPoint);
                previous = screenPoint;
            }
        }
        cell.isSinglePoint = points.Count == 1;
        if (cell.isSinglePoint)
        {
            cell.pointX = points[0].X;
            cell.pointY = points[0].Y;
        }
        else
        {
            cell.pointsPtr = NativeMethods.AllocPointArray(points.ToArray());
            cell.pointCount = points.Count;
        }
        points.Clear();
        return cell;
    }

    internal void UpdateCellValues(FormMain formMain)
    {
        // When functionType_2 is null nothing changes, and cells keep their previous visibility
        // and brush.
        if (formMain.MapPanel.functionType_2 == null)
        {
            return;
        }
        // A two-range style needs both seeded brushes from UpdateStyle before cells can be
        // coloured.
        if (formMain.ModelBridge.FifthStyle.IsTwoRange && brushCache.BrushCount() < 2)
        {
            return;
        }
        for (int i = 0; i < cells.Count; i++)
        {
            OverlayCell cell = cells[i];
            if (cell.locationIndex >= 0)
            {
                double value;
                TimeSeriesType series = formMain.MapPanel.functionType_2.Locations[cell.locationIndex];
                if (series.IsLoaded && series.Value != null)
                {
                    if (!rawValues)
                    {
                        // Unless raw values are wanted, the series value at the current animation
                        // index is passed through method_236 with the field name and base value.
                        value = formMain.GetMeshBuilder().method_236(cell.FieldName, cell.baseValue, series.Value[formMain.MapPanel.AnimateControl.GetCurrentValue()]);
                    }
                    else
                    {
                        value = series.Value[formMain.MapPanel.AnimateControl.GetCurrentValue()];
                    }
                    // When int_20 is 2, the value is multiplied by the cell's scale, taken from
                    // the source's Elevation.
                    if (formMain.MapPanel.int_20 == 2)
                    {
                        value *= cell.scale;
                    }
                }
                else
                {
                    // A series that isn't loaded counts as zero.
                    value = 0d;
                }

                if (formMain.ModelBridge.FifthStyle.IsTwoRange)
                {
                    // Two-range cells are always shown; only the brush changes.
                    cell.isVisible = true;
                    cell.brushHandle = brushCache.GetBrush(value);
                }
                else if (rawValues && value - cell.baseValue <= Epsilon)
                {
                    // Raw values are hidden unless they exceed the base value by more than
                    // Epsilon: base 2.0 and value 2.0005 stays hidden.
                    cell.isVisible = false;
                }
                else
                {
                    // Rounded to three decimals before the check: 0.0014 becomes 0.001 and is
                    // hidden, while 0.0016 becomes 0.002 and is shown.
                    value = Math.Round(value, 3);
                    if (value <= Epsilon)
                    {
                        cell.isVisible = false;
                    }
                    else
                    {
                        cell.isVisible = true;
                        cell.brushHandle = brushCache.GetBrush(value);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Panels under 100 pixels in either direction draw nothing, not even the background.
    /// </summary>
    protected override void OnPaint(PaintEventArgs pevent)
    {
        try
        {
            if (this.Width >= 100 && this.Height >= 100)
            {
                base.OnPaint(pevent);
                Graphics graphics = pevent.Graphics;
                graphics.SetClip(this.ClientRectangle);
                graphics.CompositingMode = CompositingMode.SourceOver;
                // Without a background snapshot the panel is cleared to white.
                if (hasBackground)
                {
                    graphics.DrawImage(backgroundBitmap, 0, 0);
                }
                else
                {
                    graphics.Clear(Color.White);
                }
                // The native graphics handle, read from the non-public NativeGraphics property,
                // lets each cell be filled through flat GDI+ calls with its cached brush handle
                // instead of a managed brush per cell.
                IntPtr nativeGraphics = (IntPtr)graphics.GetType().GetProperty("NativeGraphics", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(graphics, null);
                HandleRef graphicsHandle = new HandleRef(graphics, nativeGraphics);
                graphics.SmoothingMode = SmoothingMode.None;
                for (int i = 0; i < cells.Count; i++)
                {
                    OverlayCell cell = cells[i];
                    if (!cell.isVisible)
                    {
                        continue;
                    }
                    if (cell.isSinglePoint)
                    {
                        // A non-zero GDI+ status stops the loop, so later cells aren't drawn in
                        // this frame.
                        if (NativeMethods.GdipFillRectangleI(graphicsHandle, cell.brushHandle, cell.pointX, cell.pointY, 1, 1) != 0)
                        {
                            break;
                        }
                    }
                    else if (NativeMethods.GdipFillPolygonI(graphicsHandle, cell.brushHandle, cell.pointsPtr, cell.pointCount, 0) != 0)
                    {
                        break;
                    }
                }
                // Arrows go above the cells but beneath the foreground snapshot.
                if (AppContext.MainForm.ModelBridge.SixthStyle.IsEnabled)
                {
                    AppContext.MainForm.GetMeshBuilder().DrawArrows(AppContext.MainForm.MapPanel.AnimateControl.GetCurrentValue(), graphics, true);
                }
                if (hasForeground)
                {
                    graphics.DrawImage(foregroundBitmap, 0, 0);
                }
                // Drawn last, above everything else, only while a recording is running.
                if (video != null && video.IsRecording)
                {
                    video.DrawRegionFrame(graphics);
                }
            }
        }
        catch (Exception ex)
        {
            // Painting errors are written to the console, and the frame stays as drawn so far.
            Console.Write(ex.ToString());
        }
    }
}
