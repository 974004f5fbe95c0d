/*
 * Uses a paint pass to look up the shape at a map point on one layer, without drawing anything.
 * When a shape is found, the callback receives the layer and the shape.
 */
using System;
using System.Drawing;
using TatukGIS.NDK;

class ShapeHitPainter : IGraphicsPainter
{

    // Fields
    private TatukGIS.NDK.WinForms.TGIS_ViewerWnd viewer;
    private Action<TGIS_LayerVector, TGIS_Shape> onShapeFound;
    private TGIS_Point point;
    private TGIS_LayerVector layer;

    public ShapeHitPainter(TatukGIS.NDK.WinForms.TGIS_ViewerWnd viewer, TGIS_LayerVector layer, TGIS_Point point, Action<TGIS_LayerVector, TGIS_Shape> onShapeFound)
    {
        this.viewer = viewer;
        this.layer = layer;
        this.point = point;
        this.onShapeFound = onShapeFound;
    }

    public void Paint(Graphics graphics)
    {
        // Exceptions from the lookup or from the callback are discarded. The finally block clears
        // the viewer tag whether or not a shape was found.
        try
        {
            TGIS_Shape shape = AppContext.MainForm.FindShapeAt(this.layer, this.point);
            if ((shape != null))
            {
                this.onShapeFound(this.layer, shape);
            }
        }
        catch
        {
        }
        finally
        {
            ViewerExtensions.ClearViewerTag(this.viewer);
        }
    }

} // End Class
