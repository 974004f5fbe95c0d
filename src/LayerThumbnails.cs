/*
 * Keeps 128 by 128 pixel thumbnails of map layers in .thm files beside each layer file. It loads a
 * thumbnail only while it is newer than its layer, and builds one either in the background from a
 * fresh copy of a layer or by capturing a layer from its live viewer. A thumbnail counts as
 * current only when its last write time is strictly later than the layer file's, a test that
 * NeedsThumbnail and LoadThumbnail share.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

using TatukGIS.NDK;
using TatukGIS.NDK.WinForms;

using System.Drawing.Imaging;

internal class LayerThumbnails
{
    /// <summary>
    /// Created on the first GetSharedInstance call and returned by every later call.
    /// </summary>
    static ThumbnailCache sharedCache;
    [SpecialName]
    internal static ThumbnailCache GetSharedInstance()
    {
        if (sharedCache == null)
        {
            sharedCache = ThumbnailCache.CreateLayerCache();
        }
        return sharedCache;
    }
    /// <summary>
    /// Returns null for a null entry, a missing thumbnail, or one not strictly newer than the file
    /// at entry.Source. Compound entries get their thumbnail path from FormWS by name, and plain
    /// entries use the .thm beside the source. Both are compared with the source file's time, so a
    /// thumbnail written at the same instant as the layer counts as stale.
    /// </summary>
    internal static System.Drawing.Image LoadThumbnail(LayerEntry entry)
    {
        if (entry == null)
        {
            return null;
        }
        string thumbnailPath;
        if (entry.IsCompound)
        {
            thumbnailPath = FormWS.GetThumbnailPath(entry.Name);
        }
        else
        {
            thumbnailPath = LayerThumbnails.GetThumbnailPath(entry.Source);
        }
        if (File.Exists(thumbnailPath))
        {
            FileInfo thumbnailInfo = new FileInfo(thumbnailPath);
            FileInfo layerPathInfo = new FileInfo(entry.Source);
            if (thumbnailInfo.LastWriteTime > layerPathInfo.LastWriteTime)
            {
                return LayerThumbnails.LoadImageFile(thumbnailPath);
            }
        }
        return null;
    }

    /// <summary>
    /// True only when the layer file exists and its thumbnail is missing or not newer than it. A
    /// null, empty or missing layer path gives false, so no thumbnail is attempted.
    /// </summary>
    private static bool NeedsThumbnail(string layerPath)
    {
        if (!string.IsNullOrEmpty(layerPath) && File.Exists(layerPath))
        {
            string thumbnailPath = LayerThumbnails.GetThumbnailPath(layerPath);
            if (File.Exists(thumbnailPath))
            {
                FileInfo thumbnailInfo = new FileInfo(thumbnailPath);
                FileInfo layerPathInfo = new FileInfo(layerPath);
                if (thumbnailInfo.LastWriteTime > layerPathInfo.LastWriteTime)
                {
                    return false;
                }
            }
            return true;
        }
        return false;
    }
    internal static Image LoadImageFile(string filePath)
    {
        // The decoded image is copied into a new bitmap, so the stream is closed right after
        // decoding. If FromStream throws, the stream is not closed.
        FileStream fs = new FileStream(filePath, FileMode.Open, FileAccess.Read);
        Image source = Image.FromStream(fs);
        Image result = new Bitmap(source);
        source.Dispose();
        fs.Close();
        return result;
    }
    private static string GetThumbnailPath(string layerPath)
    {
        // Swaps the extension for .thm in the same folder; for example, data\roads.shp gives
        // data\roads.thm.
        return System.IO.Path.GetDirectoryName(layerPath) + "\\" + System.IO.Path.GetFileNameWithoutExtension(layerPath) + ".thm";
    }
    /// <summary>
    /// Runs on a thread-pool task that callers cannot await. Any failure is written to the console,
    /// after breaking into an attached debugger. A second layer is opened from the same path, given
    /// parameters through CopyParamsFrom and drawn in an off-screen viewer, so the passed layer is
    /// only read.
    /// </summary>
    internal async void GenerateThumbnailAsync(TatukGIS.NDK.TGIS_Layer layer)
    {
        await Task.Run(() =>
        {
            string path;
            int width = 128;
            int height = 128;
            path = layer?.Path;
            if (!LayerThumbnails.NeedsThumbnail(path))
            {
                return;
            }
            try
            {
                TatukGIS.NDK.WinForms.TGIS_ViewerBmp viewerBmp = new TatukGIS.NDK.WinForms.TGIS_ViewerBmp();
                viewerBmp.SetSize(AppContext.MainForm.tgis_ViewerWnd_0.Width, AppContext.MainForm.tgis_ViewerWnd_0.Width);
                TatukGIS.NDK.TGIS_Layer freshLayer = TatukGIS.NDK.TGIS_Utils.GisCreateLayer(System.IO.Path.GetFileNameWithoutExtension(path), path);
                VectorLayerExtensions.CopyParamsFrom(freshLayer, layer);
                if (freshLayer == null)
                {
                    return;
                }
                viewerBmp.Add(freshLayer);
                freshLayer.Active = true;
                // Fits the view to the whole layer before the bitmap is read.
                viewerBmp.VisibleExtent = freshLayer.Extent;
                Image image = (viewerBmp.GIS_Bitmap.NativeBitmap as Image);
                if (image != null)
                {
                    // Saved as PNG data under the .thm name that LoadThumbnail and NeedsThumbnail
                    // look for.
                    image = POIList.ResizeImage(image, width, height, true);
                    image.Save(LayerThumbnails.GetThumbnailPath(path), ImageFormat.Png);
                    if (!AppHelpers.IsOnFixedDrive(path))
                    {
                        Thumbnail.SaveThumbnail(path, image, false);
                    }
                }
            }
            catch (Exception ex2)
            {
                if (Debugger.IsAttached)
                {
                    Debugger.Break();
                }
                Console.Write(ex2.ToString());
            }
        });
    }
    /// <summary>
    /// Zooms the layer's own viewer to the layer's projected extent, switches every other layer
    /// off, prints the window to a bitmap and scales it to 128 by 128. Returns null when the layer
    /// or its viewer is missing. After a failure it returns whatever image had been built so far.
    /// </summary>
    internal Image CaptureLayerImage(TatukGIS.NDK.TGIS_Layer layer)
    {
        Image result = null;
        int width = 128;
        int height = 128;
        bool[] activeStates = null;
        if (layer != null && layer.Viewer.Ref != null)
        {
            TatukGIS.NDK.IGIS_Viewer viewer = layer.Viewer.Ref;
            TatukGIS.NDK.TGIS_Extent visibleExtent = viewer.VisibleExtent;
            TatukGIS.NDK.WinForms.TGIS_ViewerWnd viewerWnd;
            try
            {
                viewerWnd = (TatukGIS.NDK.WinForms.TGIS_ViewerWnd)viewer.ViewerParent;
                activeStates = ViewerExtensions.GetLayerActiveStates(viewer);
                viewer.VisibleExtent = layer.ProjectedExtent;
                ViewerExtensions.DeactivateAllLayers(viewer);
                layer.Active = true;
                TatukGIS.NDK.TGIS_Bitmap bitmapCapture = new TatukGIS.NDK.TGIS_Bitmap(viewerWnd.Width, viewerWnd.Height);
                viewerWnd.PrintBmp(ref bitmapCapture);
                Bitmap bitmap = bitmapCapture.NativeBitmap as Bitmap;
                if (bitmap != null)
                {
                    result = bitmap;
                }
                else
                {
                    // A blank bitmap of the window's size is used when the printed bitmap has no
                    // native Bitmap.
                    result = new Bitmap(viewerWnd.Width, viewerWnd.Height);
                }
                result = POIList.ResizeImage(result, width, height, true);
                return result;
            }
            catch (Exception ex)
            {
                if (Debugger.IsAttached)
                {
                    Debugger.Break();
                }
                Console.Write(ex.ToString());
                return result;
            }
            finally
            {
                // Restores only once the states were read. A failing cast before that point has
                // changed nothing yet.
                if (activeStates != null)
                {
                    ViewerExtensions.SetLayerActiveStates(viewer, activeStates);
                    viewer.VisibleExtent = visibleExtent;
                }
            }
        }
        return null;
    }
}
