/*
 * Draws a red crosshair through Center: one horizontal and one vertical line across the viewer's
 * visible extent, mapped to screen pixels. Callers share the static Instance, and they must set
 * Center and Viewer on it before it is painted.
 */
using TatukGIS.NDK;

class CrosshairPainter : IGraphicsPainter
{
    public void Paint(System.Drawing.Graphics graphics)
    {
        System.Drawing.Point start = this.Viewer.MapToScreen(new TGIS_Point(this.Viewer.VisibleExtent.XMin, this.Center.Y));
        System.Drawing.Point end = this.Viewer.MapToScreen(new TGIS_Point(this.Viewer.VisibleExtent.XMax, this.Center.Y));
        graphics.DrawLine(System.Drawing.Pens.Red, start.X, start.Y, end.X, end.Y);
        start = this.Viewer.MapToScreen(new TGIS_Point(this.Center.X, this.Viewer.VisibleExtent.YMax));
        end = this.Viewer.MapToScreen(new TGIS_Point(this.Center.X, this.Viewer.VisibleExtent.YMin));
        graphics.DrawLine(System.Drawing.Pens.Red, start.X, start.Y, end.X, end.Y);
    }  // End Sub

    // Fields
    internal static CrosshairPainter Instance;
    internal TGIS_Point Center;
    internal IGIS_Viewer Viewer;

    static CrosshairPainter()
    {
        CrosshairPainter.Instance = new CrosshairPainter();
    }

} // End Class
