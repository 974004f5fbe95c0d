/*
 * Draws a 10 by 10 white square with a dashed black outline centred on Location. Callers use the
 * static Instance and set Location before it is painted.
 */
using System.Drawing;
using System.Drawing.Drawing2D;

class SelectionMarkerPainter : IGraphicsPainter
{

    // Fields
    internal static SelectionMarkerPainter Instance;
    internal Point Location;

    static SelectionMarkerPainter()
    {
        SelectionMarkerPainter.Instance = new SelectionMarkerPainter();
    }

    public void Paint(Graphics graphics)
    {
        Pen pen = new Pen(Color.Black)
        {
            DashStyle = DashStyle.Dash
        };
        Rectangle marker = new Rectangle((this.Location.X - 5), (this.Location.Y - 5), 10, 10);
        graphics.FillRectangle(Brushes.White, marker);
        graphics.DrawRectangle(pen, marker);
        pen.Dispose();
    } // End Sub

} // End Class
