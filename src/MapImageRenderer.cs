/*
 * Renders a map view into an image for printing. The current map viewer window is borrowed for the
 * job: it is undocked and resized, and its extent and pixel density are changed. `RenderImage`
 * then restores these in a `finally` block. `RenderImage` stores the viewer size and the fitted
 * extent in fields. `DrawMap` reuses them, so a later `DrawMap` call draws the size and extent
 * that the last `RenderImage` chose.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;
using TatukGIS.NDK;
using TatukGIS.NDK.WinForms;

/// <summary>
/// Renders the contents of the map viewer into an image for a printable map.
/// </summary>
internal class MapImageRenderer
{
  /// <summary>
  /// Static, so it is shared by every renderer. `DrawMap` sets it for the whole draw and clears it
  /// in `finally`, even when drawing throws.
  /// </summary>
  internal static bool IsRendering; // set to true while the map is being drawn.

  private IMapView mapView;
  /// <summary>
  /// Written by `RenderImage` as the bitmap size. `DrawMap` reads it to resize the viewer again.
  /// </summary>
  private Size viewerSize;
  /// <summary>
  /// Written by `RenderImage` after the viewer has applied the scale. `DrawMap` reads it, and
  /// `PrintableMap` reads it through `GetRenderExtent` to place the highlight rectangle.
  /// </summary>
  private TGIS_Extent renderExtent;

  /// <summary>
  /// Extent of the last rendered map.
  /// </summary>
  internal TGIS_Extent GetRenderExtent()
  {
    return renderExtent;
  }

  internal MapImageRenderer(IMapView view)
  {
    mapView = view;
  }

  /// <summary>
  /// Renders the map at the given resolution. Returns null if there is nothing to render.
  /// </summary>
  internal Image RenderImage(float dpi)
  {
    // A non-positive resolution falls back to 96, so the bitmap size and DPI settings below are
    // never zero or negative.
    if (dpi <= 0f)
    {
      dpi = 96f;
    }
    Rectangle bounds;
    DpiScale dpiScale = new DpiScale(dpi, dpi);
    bounds = ConversionExtensions.ToRectangle(mapView.GetBoundsFor(dpiScale));
    // A zero-width or zero-height object yields null, and no viewer state is touched.
    if (bounds.Width != 0 && bounds.Height != 0)
    {
      // Clears the stored scale before rendering. A render that returns early keeps the scale at
      // 0.
      mapView.SetScale(0d);
      FormMain formMain = AppContext.MainForm;
      Bitmap bitmap = new Bitmap(bounds.Width, bounds.Height, PixelFormat.Format32bppPArgb);
      TGIS_Extent mapExtent = mapView.GetExtent();
      TGIS_Extent fullExtent = ExtentSelectorEditor.GetFullExtentItem().GetExtentForCs(formMain.tgis_ViewerWnd_0.CS);
      // The map extent must overlap the full extent in the viewer's coordinate system. Otherwise
      // the error message is set and null is returned.
      if (TGIS_Utils.GisIsCommonExtent(mapExtent, fullExtent))
      {
        mapView.SetErrorMessage(null);
      }
      else
      {
        mapView.SetErrorMessage(Localizer2.GetLocalizedString("5742"));
      }
      if (!string.IsNullOrEmpty(mapView.GetErrorMessage()))
      {
        return null;
      }
      ShapeArrowRenderer.DefaultDpi = dpi;
      bitmap.SetResolution(dpi, dpi);
      Rectangle renderTarget = new Rectangle(0, 0, bitmap.Width, bitmap.Height);
      // Widens or narrows the map extent to the bitmap's aspect ratio, so the map is not stretched
      // when drawn into it.
      renderExtent = formMain.FitExtentToAspect(mapExtent, renderTarget);
      // Saved so the `finally` block can put the on-screen view back.
      TGIS_Extent previousExtent = formMain.tgis_ViewerWnd_0.VisibleExtent;
      try
      {
        formMain.tgis_ViewerWnd_0.Dock = DockStyle.None;
        formMain.tgis_ViewerWnd_0.Size = viewerSize = bitmap.Size;
        formMain.tgis_ViewerWnd_0.VisibleExtent = renderExtent;
        formMain.tgis_ViewerWnd_0.CustomPPI = (int)mapView.DPI;
        // With no scale text yet, the scale the viewer computes for the extent is kept. Otherwise
        // the stored text is pushed into the viewer, which re-zooms it.
        if (string.IsNullOrEmpty(mapView.MapScaleText))
        {
          mapView.MapScaleText = formMain.tgis_ViewerWnd_0.ScaleAsText;
        }
        else
        {
          formMain.tgis_ViewerWnd_0.ScaleAsText = mapView.MapScaleText;
        }
        mapView.SetScale(formMain.tgis_ViewerWnd_0.ScaleAsFloat);
        // Read back because applying the scale text can change the visible extent. `DrawMap` and
        // the highlight must use what the viewer really shows.
        renderExtent = formMain.tgis_ViewerWnd_0.VisibleExtent;
        Graphics destination = Graphics.FromImage(bitmap);
        DrawMap(destination, formMain.tgis_ViewerWnd_0, renderTarget, (int)mapView.DPI);
      }
      catch (Exception ex)
      {
        if (Debugger.IsAttached)
        {
          Debugger.Break();
        }
        Console.Write(ex.ToString());
      }
      finally
      {
        // Restores the shared arrow DPI and the viewer's docking, pixel density and extent whether
        // or not drawing succeeded.
        ShapeArrowRenderer.DefaultDpi = 0f;
        formMain.tgis_ViewerWnd_0.CustomPPI = 0;
        formMain.tgis_ViewerWnd_0.Dock = DockStyle.Fill;
        formMain.tgis_ViewerWnd_0.VisibleExtent = previousExtent;
      }
      // The bitmap is returned even if drawing threw, in which case it may be blank or partly
      // drawn.
      return bitmap;
    }
    return null;
  }

  /// <summary>
  /// Draws the map of the viewer into the target rectangle.
  /// </summary>
  internal void DrawMap(Graphics destination, TGIS_ViewerWnd viewerWnd, Rectangle renderTarget, int iDPI)
  {
    try
    {
      IsRendering = true;
      // Clips to the target so the map cannot paint outside the object's rectangle. `ResetClip` in
      // `finally` removes the clip.
      destination.SetClip(renderTarget);
      viewerWnd.Dock = DockStyle.None;
      // Reuses the size and extent stored by `RenderImage`. Docking is not restored here; the
      // callers do that in their own `finally` blocks.
      viewerWnd.Size = viewerSize;
      viewerWnd.VisibleExtent = renderExtent;
      mapView.SetScale(viewerWnd.ScaleAsFloat);
      ThumbnailRenderer viewerWndBitmap = new ThumbnailRenderer(viewerWnd, iDPI);
      Bitmap viewerMapUsingExtents = viewerWndBitmap.RenderBitmap(renderTarget, renderExtent);
      if (viewerMapUsingExtents != null)
      {
        // Stretches the rendered bitmap, whatever its pixel size, into the target rectangle.
        destination.DrawImage(viewerMapUsingExtents, renderTarget,
          new Rectangle(0, 0, viewerMapUsingExtents.Width, viewerMapUsingExtents.Height), GraphicsUnit.Pixel);

        viewerMapUsingExtents.Dispose();
        // The scale is updated from the renderer only when a bitmap was produced. A null result
        // leaves the viewer's scale set just above.
        mapView.SetScale(viewerWndBitmap.ScaleFactor);
      }
    }
    catch (Exception ex2)
    {
      Console.Write(ex2.Message);
    }
    finally
    {
      IsRendering = false;
      destination.ResetClip();
    }
  }
}
