using System;
using TatukGIS.NDK;
using TatukGIS.NDK.WinForms;
using TatukGIS.RTL;

/// <summary>
/// A class used to export a multitude of view layers to a bmp grid layer like a TIFF.
/// </summary>
internal class ImageExporter
{
    private TGIS_ViewerWnd viewer;

    internal ImageExporter(TGIS_ViewerWnd viewerWnd)
    {
        this.viewer = viewerWnd;
    }

    /// <summary>
    /// Renders the TGIS view layers in to a grid.
    /// </summary>
    /// <param name="path">The filename to write to.</param>
    /// <param name="extent">The extent of the grid.</param>
    /// <param name="width">The grid width in pixels.</param>
    /// <param name="height">The grid height in pixels.</param>
    /// <param name="dpi">The DPI of the layer.</param>
    /// <param name="compression">The JPEG compression percentage.</param>
    /// <param name="importGrids">True to import the grid layers of the viewer directly instead of rendering the view.</param>
    internal void ExportLayerToImage(string path, TGIS_Extent extent, int width, int height, int dpi = 96, int compression = 0, bool importGrids = false)
    {
        // Set the height of the grid automatically if not set
        if (height == 0)
        {
            // Derives the height from the extent's aspect ratio, rounded to whole pixels. An
            // extent 2000 wide and 1000 tall at width 800 gives height 400. A zero-width extent
            // divides by zero here.
            height = (int)(Math.Round((Math.Abs(extent.YMax - extent.YMin) * width) / Math.Abs(extent.XMax - extent.XMin)));
        }
        // Grid so stay square
        else
        {
            // Widens or narrows XMax so that one pixel covers the same ground distance on both
            // axes. An extent 1000 tall at 800 by 400 pixels gives XMax = XMin + 2000.
            extent.XMax = extent.XMin + (Math.Abs(extent.YMax - extent.YMin) * width) / height;
        }

        // Create the layer
        TGIS_LayerPixel pixelLayer = (TGIS_LayerPixel)TGIS_Utils.GisCreateLayer(string.Empty, path);
        // A GDAL-backed layer returned for this path is swapped for a GRD layer. The output then
        // takes the GRD layer's capabilities, not the format implied by the extension.
        if (pixelLayer is TGIS_LayerGDAL)
        {
            pixelLayer = new TGIS_LayerGRD();
        }
        TGIS_LayerPixelSubFormat subFormat = pixelLayer.Capabilities[0];

        // Set the JPEG compression if applicable
        if (compression > 0 && pixelLayer is TGIS_LayerJPG)
        {
            // Only JPG layers get the compression value, passed as the last constructor argument.
            // Other formats keep their first capability unchanged.
            subFormat = new TGIS_LayerPixelSubFormat(subFormat.PixelFormat, subFormat.GrayScale, subFormat.Subformat, subFormat.Compression, compression);
        }
        pixelLayer.Build(null, pixelLayer.IsGridImage, viewer.CS, extent, width, height, subFormat);
        pixelLayer.Path = path;

        // Import the grid layers of the viewer directly
        if (importGrids)
        {
            // Sets the library's memory layer limit metadata before grid layers are imported. The
            // value is global and stays set after this method returns.
            TGIS_Utils.GisMetadata().set_Values("TGIS_LayerPixel.MemoryLayerLimit", "300");
            for (int i = 0; i < viewer.Items.Count; i++)
            {
                TGIS_LayerPixel gridLayer = viewer.Items.get_Items(i) as TGIS_LayerPixel;
                // Only pixel layers flagged as grid images are imported. Plain raster images in
                // the view are skipped.
                if (gridLayer != null && gridLayer.IsGridImage)
                {
                    pixelLayer.ImportLayer(gridLayer, extent);
                }
            }
            pixelLayer.SaveData();
            return;
        }

        // Export from the viewer

        ProgressCounter progress = null;
        TGIS_PixelExportManager exportManager = new TGIS_PixelExportManager(pixelLayer);
        TGIS_ViewerBmp viewerBmp = new TGIS_ViewerBmp();
        try
        {
            AppHelpers.ShowWaitCursor();
            string title = string.Format(Localizer2.GetLocalizedString("797"), System.IO.Path.GetFileNameWithoutExtension(path));
            exportManager.BusyEvent += delegate (object sender, TGIS_BusyEventArgs e)
            {
                // Busy events with no end position carry no total, so they are ignored.
                if (e.EndPos > 0L)
                {
                    if (progress == null)
                    {
                        // The first event that has a total creates the counter and is not counted
                        // itself. Each later event adds one step.
                        progress = new ProgressCounter(title, (int)e.EndPos, true);
                        return;
                    }
                    progress.Increment(0);
                }
            };
            exportManager.ExportFrom(viewer, viewerBmp, extent, dpi);
            pixelLayer.SaveData();
            if (progress != null)
            {
                progress.Finish();
            }
        }
        finally
        {
            // The cursor is reset even if export or save throws. The progress counter is finished
            // only on success.
            AppHelpers.ResetCursor();
        }
    }
}
