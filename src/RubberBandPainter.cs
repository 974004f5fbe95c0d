/*
 * Draws the blue outline of a drag rectangle between Start and End in screen pixels, for whichever
 * direction the drag went. The corners are clamped to the drawing surface.
 */
using System.Drawing;
using System.Drawing.Drawing2D;

class RubberBandPainter : IGraphicsPainter
{

    // Fields
    internal static RubberBandPainter Instance;
    internal Point Start;
    internal Point End;

    static RubberBandPainter()
    {
        RubberBandPainter.Instance = new RubberBandPainter();
    }

    public void Paint(Graphics graphics)
    {
        Pen pen = new Pen(Color.Blue)
        {
            DashStyle = DashStyle.Solid
        };
        int left;
        int right;
        // The corners are normalized so width and height are never negative. Example: Start
        // (50,40) and End (10,80) give left 10, top 40, right 50, bottom 80, which is a 40 by 40
        // rectangle.
        if ((this.Start.X < this.End.X))
        {
            left = this.Start.X;
            right = this.End.X;
        }
        else
        {
            left = this.End.X;
            right = this.Start.X;
        }
        int top;
        int bottom;
        if ((this.Start.Y < this.End.Y))
        {
            top = this.Start.Y;
            bottom = this.End.Y;
        }
        else
        {
            top = this.End.Y;
            bottom = this.Start.Y;
        }
        if ((left < 0))
        {
            left = 0;
        }
        if ((top < 0))
        {
            top = 0;
        }
        // Right and bottom are capped one pixel inside the clip bounds, so the far edges of the
        // outline stay on the surface.
        if ((right > (graphics.VisibleClipBounds.Width - 1)))
        {
            right = ((int)graphics.VisibleClipBounds.Width) - 1;
        }
        if ((bottom > (graphics.VisibleClipBounds.Height - 1)))
        {
            bottom = ((int)graphics.VisibleClipBounds.Height) - 1;
        }
        graphics.DrawRectangle(pen, left, top, ((right - left)), ((bottom - top)));
        pen.Dispose();
    } // End Sub
} // End Class
