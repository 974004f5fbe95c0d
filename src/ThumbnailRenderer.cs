/*
 * Renders the viewer's layers for a given extent into an off-screen bitmap at a chosen pixel
 * density. RenderBitmap saves the viewer's display settings, attaches a bitmap viewer to the same
 * layers, draws, and copies the image. It then restores every saved setting and the web tile
 * layer's basemap flag in a finally block, even when drawing fails, in which case it returns null.
 */
using System;
using System.Drawing;
using TatukGIS.NDK;
using TatukGIS.NDK.WinForms;
using TatukGIS.RTL;

internal class ThumbnailRenderer
{
    /// <summary>
    /// Map scale of the last successful render; it is left unchanged when drawing fails or yields
    /// no bitmap.
    /// </summary>
    internal double ScaleFactor { get; private set; }

    public ThumbnailRenderer(TGIS_ViewerWnd viewerWnd, int ppi)
    {
        this.viewer = viewerWnd;
        this.ppi = ppi;
    }

    internal Bitmap RenderBitmap(Rectangle bounds, TGIS_Extent extent)
    {
        Bitmap result = null;
        TatukGIS.NDK.Common.TGIS_ViewerBmp viewerBmp = new TatukGIS.NDK.WinForms.TGIS_ViewerBmp();
        viewerBmp.Renderer = new TGIS_RendererWinForms();
        viewerBmp.SetSize(bounds.Width, bounds.Height);
        viewerBmp.SetViewer(((IGIS_ViewerParent)this.viewer).GetViewer());
        bool restrictedDrag = this.viewer.RestrictedDrag;
        TGIS_Extent visibleExtent = this.viewer.VisibleExtent;
        int customPPI = this.viewer.CustomPPI;
        TGIS_Extent temporaryVisibleExtent = this.viewer.TemporaryVisibleExtent;
        int overlappedExtentMargin = this.viewer.OverlappedExtentMargin;
        TGIS_Color color = this.viewer.Color;
        bool wasBasemap;
        // The web tile layer's basemap flag is cleared for the duration of the draw and restored
        // from wasBasemap afterwards.
        TGIS_LayerWebTiles webTilesLayer = this.DetachBasemap(out wasBasemap);
        try
        {
            this.viewer.CustomPPI = this.ppi;
            this.viewer.RestrictedDrag = false;
            this.viewer.LabelsReg.Reset();
            this.viewer.TemporaryVisibleExtent = extent;
            viewerBmp.Color = this.viewer.Color;
            viewerBmp.Lock();
            viewerBmp.VisibleExtent = extent;
            viewerBmp.Unlock(false);
            viewerBmp.Draw();
            Bitmap bitmap = viewerBmp.GIS_Bitmap.NativeBitmap as Bitmap;
            if (bitmap != null)
            {
                // Cloned so the returned image stays usable apart from the bitmap viewer's own
                // buffer.
                result = (Bitmap)bitmap.Clone();
                this.ScaleFactor = viewerBmp.ScaleAsFloat;
            }
        }
        catch
        {
        }
        finally
        {
            // Reattaches the viewer to its own window as parent, undoing the SetViewer call that
            // handed it to the bitmap viewer.
            this.viewer.ReParent((IGIS_ViewerParent)this.viewer);
            this.viewer.CustomPPI = customPPI;
            this.viewer.TemporaryVisibleExtent = temporaryVisibleExtent;
            this.viewer.OverlappedExtentMargin = overlappedExtentMargin;
            this.viewer.TemporaryScaleInternal = 0.0;
            this.RestoreBasemap(webTilesLayer, wasBasemap);
            this.viewer.RestrictedDrag = restrictedDrag;
            this.viewer.VisibleExtent = visibleExtent;
            this.viewer.Color = color;
            // With the field cleared, each instance renders only once; a second RenderBitmap call
            // fails at SetViewer, before the try block.
            this.viewer = null;
            viewerBmp = null;
        }
        return result;
    }

    internal TGIS_LayerWebTiles DetachBasemap(out bool wasBasemap)
    {
        TGIS_LayerWebTiles result = AppContext.MainForm.layerCtrl.FindWebTilesLayer();
        wasBasemap = false;
        if (result != null)
        {
            wasBasemap = result.Basemap;
            result.Basemap = false;
        }
        return result;
    }

    internal void RestoreBasemap(TGIS_LayerWebTiles webTilesLayer, bool wasBasemap)
    {
        if (webTilesLayer != null)
        {
            webTilesLayer.Basemap = wasBasemap;
        }
    }

    private IGIS_Viewer viewer;

    private int ppi;
}
