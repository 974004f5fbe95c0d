/*
 * Keeps a movable, resizable rectangle over a ProfileRenderer's plot in two forms: pixel bounds,
 * and normalized bounds whose X and Y give the centre as a fraction of the plot, with width and
 * height as fractions too. UpdateNormalized derives the normalized form from the pixel form, and
 * ComputeBounds rebuilds the pixels from it, lazily through GetBounds whenever the pixel rectangle
 * is empty. On a mouse gesture, GetCursorFor picks the handle under the pointer, BeginDrag records
 * the start point, and each ResizeByDrag applies the movement for that handle, then clamps and
 * renormalizes. Draw renders the outline and sets the refresh flag that HitTest requires.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

internal class SelectionBox
{
    // Fields
    private bool dragging;
    /// <summary>
    /// Supplies the plot bounds, the drawing pen and the host's export flags.
    /// </summary>
    private ProfileRenderer canvas;
    /// <summary>
    /// An empty value makes GetBounds rebuild this from normalizedBounds on its next call.
    /// </summary>
    private RectangleF bounds;
    private RectangleF normalizedBounds;
    /// <summary>
    /// Set to 96 by the constructor; GetRenderRect rebuilds the pixel bounds when the target
    /// Graphics has a higher DpiX.
    /// </summary>
    private float dpi;
    /// <summary>
    /// Starts true. SetPosition renormalizes only while this is true, and Refresh acts only while
    /// it is false.
    /// </summary>
    private bool visible = true;
    /// <summary>
    /// Set after each successful Draw and cleared by ResetBounds; HitTest reports no hit while it
    /// is false.
    /// </summary>
    private bool needsRefresh;
    /// <summary>
    /// Receives the message of any exception caught in Draw.
    /// </summary>
    private string errorMessage;
    internal bool IsDebugMode;
    /// <summary>
    /// Written by GetCursorFor and read by ResizeByDrag to choose which edges move.
    /// </summary>
    private HandleKind activeHandle;
    /// <summary>
    /// Replaced after every ResizeByDrag, so each call applies only the movement since the previous
    /// one.
    /// </summary>
    private Point dragStart;

    // Methods
    internal bool GetDragging()
    {
        return this.dragging;
    }

    internal void SetDragging(bool value)
    {
        this.dragging = value;
    }

    protected ProfileRenderer GetCanvas()
    {
        return this.canvas;
    }

    /// <summary>
    /// Rebuilds and caches the pixel bounds from the normalized bounds whenever the cache is empty.
    /// </summary>
    internal RectangleF GetBounds()
    {
        if (this.bounds.IsEmpty)
        {
            this.bounds = this.ComputeBounds();
        }
        return this.bounds;
    }

    internal virtual RectangleF GetNormalizedBounds()
    {
        return this.normalizedBounds;
    }

    public float DPI
    {
        get
        {
            return this.dpi;
        }
    }

    public void SetDpi(float value)
    {
        this.dpi = value;
    }

    internal bool GetVisible()
    {
        return this.visible;
    }

    internal void SetVisible(bool value)
    {
        this.visible = value;
    }

    internal bool GetNeedsRefresh()
    {
        return this.needsRefresh;
    }

    private void SetNeedsRefresh(bool value)
    {
        this.needsRefresh = value;
    }

    public string GetErrorMessage()
    {
        return this.errorMessage;
    }

    public void SetErrorMessage(string message)
    {
        this.errorMessage = message;
    }

    protected HandleKind GetActiveHandle()
    {
        return this.activeHandle;
    }

    protected void SetActiveHandle(HandleKind handle)
    {
        this.activeHandle = handle;
    }

    /// <summary>
    /// The renderer is kept for the object's lifetime, and DPI starts at 96.
    /// </summary>
    public SelectionBox(ProfileRenderer renderer)
    {
        this.canvas = renderer;
        this.SetDpi(96f);
    }

    /// <summary>
    /// An empty render rectangle returns false with nothing drawn and the refresh flag untouched.
    /// An exception while drawing is stored in errorMessage, and true is still returned.
    /// </summary>
    internal virtual bool Draw(Graphics graphics)
    {
        RectangleF rect = this.GetRenderRect(graphics);
        try
        {
            if (rect.IsEmpty)
            {
                return false;
            }
            this.DrawOutline(graphics, rect);
            if (this.IsDebugMode)
            {
                // The debug handle squares come from GetBounds, not from the aspect-corrected
                // render rectangle.
                rect = this.TopHandle();
                graphics.DrawRectangle(this.canvas.ResolvePen(), rect.X, rect.Y, rect.Width - 1f, rect.Height - 1f);
                rect = this.BottomHandle();
                graphics.DrawRectangle(this.canvas.ResolvePen(), rect.X, rect.Y, rect.Width - 1f, rect.Height - 1f);
                rect = this.RightHandle();
                graphics.DrawRectangle(this.canvas.ResolvePen(), rect.X, rect.Y, rect.Width - 1f, rect.Height - 1f);
                rect = this.LeftHandle();
                graphics.DrawRectangle(this.canvas.ResolvePen(), rect.X, rect.Y, rect.Width - 1f, rect.Height - 1f);
                rect = this.TopRightHandle();
                graphics.DrawRectangle(this.canvas.ResolvePen(), rect.X, rect.Y, rect.Width - 1f, rect.Height - 1f);
                rect = this.TopLeftHandle();
                graphics.DrawRectangle(this.canvas.ResolvePen(), rect.X, rect.Y, rect.Width - 1f, rect.Height - 1f);
                rect = this.BottomRightHandle();
                graphics.DrawRectangle(this.canvas.ResolvePen(), rect.X, rect.Y, rect.Width - 1f, rect.Height - 1f);
                rect = this.BottomLeftHandle();
                graphics.DrawRectangle(this.canvas.ResolvePen(), rect.X, rect.Y, rect.Width - 1f, rect.Height - 1f);
            }
            this.SetNeedsRefresh(true);
        }
        catch (Exception exception)
        {
            this.SetErrorMessage(exception.Message);
        }
        return true;
    }

    /// <summary>
    /// Width and height are reduced by one because GDI+ DrawRectangle covers one extra pixel on the
    /// right and bottom.
    /// </summary>
    protected virtual void DrawOutline(Graphics graphics, RectangleF rect)
    {
        if (this.IsDebugMode)
        {
            graphics.DrawRectangle(Pens.Red, rect.X, rect.Y, rect.Width - 1f, rect.Height - 1f);
        }
        else
        {
            graphics.DrawRectangle(this.canvas.ResolvePen(), rect.X, rect.Y, rect.Width - 1f, rect.Height - 1f);
        }
    }

    /// <summary>
    /// Shifts the box into the plot without resizing it. Left and top are fixed first, so a box
    /// larger than the plot ends aligned to the right and bottom. Example: with a plot from X 50 to
    /// 450, a box at X 30 moves to 50, and a box at X 400 with width 100 moves to 350.
    /// </summary>
    private void ClampToPlot(bool updateNormalized = true)
    {
        bool moved = false;
        RectangleF plot = this.canvas.GetPlotBounds();
        if (this.bounds.X < plot.X)
        {
            this.bounds.X = plot.X;
            moved = true;
        }
        if (this.bounds.Y < plot.Y)
        {
            this.bounds.Y = plot.Y;
            moved = true;
        }
        if (this.bounds.Right > plot.Right)
        {
            this.bounds.X = plot.Right - this.bounds.Width;
            moved = true;
        }
        if (this.bounds.Bottom > plot.Bottom)
        {
            this.bounds.Y = plot.Bottom - this.bounds.Height;
            moved = true;
        }
        if (moved & updateNormalized)
        {
            this.UpdateNormalized();
        }
    }

    /// <summary>
    /// A hit counts inside the box or inside any handle square, each of which reaches a handle
    /// radius beyond the edge.
    /// </summary>
    internal bool HitTest(PointF point)
    {
        if (this.GetNeedsRefresh())
        {
            if (this.GetBounds().Contains(point))
            {
                return true;
            }
            if (this.TopHandle().Contains(point))
            {
                return true;
            }
            if (this.BottomHandle().Contains(point))
            {
                return true;
            }
            if (this.RightHandle().Contains(point))
            {
                return true;
            }
            if (this.LeftHandle().Contains(point))
            {
                return true;
            }
            if (this.TopRightHandle().Contains(point))
            {
                return true;
            }
            if (this.TopLeftHandle().Contains(point))
            {
                return true;
            }
            if (this.BottomRightHandle().Contains(point))
            {
                return true;
            }
            if (this.BottomLeftHandle().Contains(point))
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Edge handles are tested before corners, so where squares overlap the first match wins. A
    /// point on no handle gives const_0, which ResizeByDrag treats as moving the whole box.
    /// </summary>
    internal virtual Cursor GetCursorFor(Point point, Cursor defaultCursor)
    {
        if (this.TopHandle().Contains((PointF)point))
        {
            this.activeHandle = HandleKind.const_1;
            return Cursors.SizeNS;
        }
        if (this.BottomHandle().Contains((PointF)point))
        {
            this.activeHandle = HandleKind.const_2;
            return Cursors.SizeNS;
        }
        if (this.RightHandle().Contains((PointF)point))
        {
            this.activeHandle = HandleKind.const_3;
            return Cursors.SizeWE;
        }
        if (this.LeftHandle().Contains((PointF)point))
        {
            this.activeHandle = HandleKind.const_4;
            return Cursors.SizeWE;
        }
        if (this.TopRightHandle().Contains((PointF)point))
        {
            this.activeHandle = HandleKind.const_5;
            return Cursors.SizeNESW;
        }
        if (this.TopLeftHandle().Contains((PointF)point))
        {
            this.activeHandle = HandleKind.const_6;
            return Cursors.SizeNWSE;
        }
        if (this.BottomRightHandle().Contains((PointF)point))
        {
            this.activeHandle = HandleKind.const_7;
            return Cursors.SizeNWSE;
        }
        if (this.BottomLeftHandle().Contains((PointF)point))
        {
            this.activeHandle = HandleKind.const_8;
            return Cursors.SizeNESW;
        }
        this.activeHandle = HandleKind.const_0;
        return defaultCursor;
    }

    /// <summary>
    /// The base of 5 is scaled horizontally, and each handle is a square twice this size centred on
    /// an edge midpoint or a corner. With radius 5 and bounds (100, 50, 200, 80), the top handle is
    /// (195, 45, 10, 10).
    /// </summary>
    private int HandleRadius()
    {
        return AppHelpers.ScaleHorizontal(5);
    }

    private int HandleSize()
    {
        return (this.HandleRadius() * 2);
    }

    private RectangleF TopHandle()
    {
        RectangleF rect = this.GetBounds();
        return new RectangleF((rect.X + (rect.Width / 2f)) - Convert.ToSingle(this.HandleRadius()), rect.Y - Convert.ToSingle(this.HandleRadius()), Convert.ToSingle(this.HandleSize()), Convert.ToSingle(this.HandleSize()));
    }

    private RectangleF BottomHandle()
    {
        RectangleF rect = this.GetBounds();
        return new RectangleF((rect.X + (rect.Width / 2f)) - Convert.ToSingle(this.HandleRadius()), (rect.Y + rect.Height) - Convert.ToSingle(this.HandleRadius()), Convert.ToSingle(this.HandleSize()), Convert.ToSingle(this.HandleSize()));
    }

    private RectangleF RightHandle()
    {
        RectangleF rect = this.GetBounds();
        return new RectangleF((rect.X + rect.Width) - Convert.ToSingle(this.HandleRadius()), (rect.Y + (rect.Height / 2f)) - Convert.ToSingle(this.HandleRadius()), Convert.ToSingle(this.HandleSize()), Convert.ToSingle(this.HandleSize()));
    }

    private RectangleF LeftHandle()
    {
        RectangleF rect = this.GetBounds();
        return new RectangleF(rect.X - Convert.ToSingle(this.HandleRadius()), (rect.Y + (rect.Height / 2f)) - Convert.ToSingle(this.HandleRadius()), Convert.ToSingle(this.HandleSize()), Convert.ToSingle(this.HandleSize()));
    }

    private RectangleF TopRightHandle()
    {
        RectangleF rect = this.GetBounds();
        return new RectangleF((rect.X + rect.Width) - Convert.ToSingle(this.HandleRadius()), rect.Y - Convert.ToSingle(this.HandleRadius()), Convert.ToSingle(this.HandleSize()), Convert.ToSingle(this.HandleSize()));
    }

    private RectangleF TopLeftHandle()
    {
        RectangleF rect = this.GetBounds();
        return new RectangleF(rect.X - Convert.ToSingle(this.HandleRadius()), rect.Y - Convert.ToSingle(this.HandleRadius()), Convert.ToSingle(this.HandleSize()), Convert.ToSingle(this.HandleSize()));
    }

    private RectangleF BottomRightHandle()
    {
        RectangleF rect = this.GetBounds();
        return new RectangleF((rect.X + rect.Width) - Convert.ToSingle(this.HandleRadius()), (rect.Y + rect.Height) - Convert.ToSingle(this.HandleRadius()), Convert.ToSingle(this.HandleSize()), Convert.ToSingle(this.HandleSize()));
    }

    private RectangleF BottomLeftHandle()
    {
        RectangleF rect = this.GetBounds();
        return new RectangleF(rect.X - Convert.ToSingle(this.HandleRadius()), (rect.Y + rect.Height) - Convert.ToSingle(this.HandleRadius()), Convert.ToSingle(this.HandleSize()), Convert.ToSingle(this.HandleSize()));
    }

    /// <summary>
    /// Must be called before the first ResizeByDrag of a gesture, which measures movement from this
    /// point.
    /// </summary>
    public void BeginDrag(Point point)
    {
        this.dragStart = point;
    }

    /// <summary>
    /// Hides the box; while hidden, SetPosition skips renormalizing and Refresh recomputes the
    /// layout.
    /// </summary>
    public virtual void EndDrag(Point point)
    {
        this.SetVisible(false);
    }

    /// <summary>
    /// The aspect ratio is taken before any change and the right edge is saved, so the left-side
    /// corners can keep that edge fixed while the ratio is kept.
    /// </summary>
    public void ResizeByDrag(Point point)
    {
        float right = this.bounds.Right;
        float deltaX = ((float)point.X) - this.dragStart.X;
        float deltaY = ((float)point.Y) - this.dragStart.Y;
        float aspect = this.bounds.Width / this.bounds.Height;
        switch (this.activeHandle)
        {
            case HandleKind.const_1:
                this.bounds.Y += deltaY;
                this.bounds.Height -= deltaY;
                if (this.GetDragging())
                {
                    this.bounds.Width = this.bounds.Height * aspect;
                }
                break;

            // Example with ratio kept: a 200 by 100 box dragged down 10 becomes 110 high and 220
            // wide; without it, only the height changes.
            case HandleKind.const_2:
                this.bounds.Height += deltaY;
                if (this.GetDragging())
                {
                    this.bounds.Width = this.bounds.Height * aspect;
                }
                break;

            case HandleKind.const_3:
                this.bounds.Width += deltaX;
                if (this.GetDragging())
                {
                    this.bounds.Height = this.bounds.Width / aspect;
                }
                break;

            case HandleKind.const_4:
                this.bounds.X += deltaX;
                this.bounds.Width -= deltaX;
                if (this.GetDragging())
                {
                    this.bounds.Height = this.bounds.Width / aspect;
                }
                break;

            case HandleKind.const_5:
                this.bounds.Y += deltaY;
                this.bounds.Height -= deltaY;
                if (this.GetDragging())
                {
                    this.bounds.Width = this.bounds.Height * aspect;
                }
                else
                {
                    this.bounds.Width += deltaX;
                }
                break;

            // With the ratio kept, X is rebuilt from the saved right edge so that edge stays in
            // place as the width follows the height.
            case HandleKind.const_6:
                this.bounds.Y += deltaY;
                this.bounds.Height -= deltaY;
                if (this.GetDragging())
                {
                    this.bounds.Width = this.bounds.Height * aspect;
                    this.bounds.X = right - this.bounds.Width;
                }
                else
                {
                    this.bounds.X += deltaX;
                    this.bounds.Width -= deltaX;
                }
                break;

            case HandleKind.const_7:
                this.bounds.Height += deltaY;
                if (this.GetDragging())
                {
                    this.bounds.Width = this.bounds.Height * aspect;
                }
                else
                {
                    this.bounds.Width += deltaX;
                }
                break;

            case HandleKind.const_8:
                this.bounds.Height += deltaY;
                if (this.GetDragging())
                {
                    this.bounds.Width = this.bounds.Height * aspect;
                    this.bounds.X = right - this.bounds.Width;
                    break;
                }
                this.bounds.X += deltaX;
                this.bounds.Width -= deltaX;
                break;

            case HandleKind.const_0:
            default:
                this.bounds.X += ((float)point.X) - this.dragStart.X;
                this.bounds.Y += ((float)point.Y) - this.dragStart.Y;
                break;
        }
        this.dragStart = point;
        // An empty box is not clamped, but normalized bounds are always updated.
        if (!this.bounds.IsEmpty)
        {
            this.ClampToPlot(true);
        }
        this.UpdateNormalized();
    }

    /// <summary>
    /// Rebuilds the rectangle from the normalized bounds when printing at a higher DPI or when the
    /// host is exporting, so the box follows that target's plot. It then trims the longer side to
    /// the aspect ratio if the two differ by more than 0.01. For example, 300 by 100 against ratio
    /// 2 becomes 200 by 100.
    /// </summary>
    internal RectangleF GetRenderRect(Graphics graphics)
    {
        RectangleF rect = this.GetBounds();
        if (!this.normalizedBounds.IsEmpty && ((((float)graphics.DpiX) > this.DPI) || this.canvas.GetHost().IsExporting || this.canvas.GetHost().isExporting))
        {
            rect = this.ComputeBounds();
        }
        float ratio = rect.Width / rect.Height;
        float targetRatio = this.GetAspectRatio();
        if (Math.Abs((float)(ratio - targetRatio)) > 0.01)
        {
            if (ratio > targetRatio)
            {
                rect.Width = rect.Height * targetRatio;
            }
            else
            {
                rect.Height = rect.Width / targetRatio;
            }
        }
        return rect;
    }

    /// <summary>
    /// A zero height gives 1, which avoids dividing by zero; derived classes may supply another
    /// ratio.
    /// </summary>
    protected virtual float GetAspectRatio()
    {
        if (this.GetBounds().Height == 0f)
        {
            return 1f;
        }
        return (this.GetBounds().Width / this.GetBounds().Height);
    }

    /// <summary>
    /// The scale argument is not used; the cached pixel bounds are returned.
    /// </summary>
    public RectangleF GetBoundsFor(DpiScale scale)
    {
        return this.GetBounds();
    }

    /// <summary>
    /// Clearing both rectangles and the refresh flag makes HitTest return false until the next
    /// successful Draw.
    /// </summary>
    internal virtual void ResetBounds()
    {
        this.bounds = RectangleF.Empty;
        this.normalizedBounds = RectangleF.Empty;
        this.SetNeedsRefresh(false);
    }

    /// <summary>
    /// Returns whether the size differs from the previous bounds; the position alone does not
    /// count.
    /// </summary>
    internal virtual bool SetBounds(RectangleF newBounds)
    {
        RectangleF rect = newBounds;
        bool sizeChanged = rect.Size != this.bounds.Size;
        this.bounds = rect;
        if (!rect.IsEmpty)
        {
            this.ClampToPlot(true);
        }
        this.UpdateNormalized();
        return sizeChanged;
    }

    /// <summary>
    /// Places the box so that its centre lands at relative.Left and relative.Top within area, using
    /// the current normalized size. For area (0, 0, 400, 200), a centre of 0.5 by 0.5 and a size of
    /// 0.25 by 0.1 give x 150 and y 90. Because visibility is cleared first, SetPosition keeps
    /// normalizedBounds equal to relative.
    /// </summary>
    internal void MoveRelativeTo(RectangleF area, RectangleF relative)
    {
        this.SetVisible(false);
        float x = area.Left + ((relative.Left - (this.normalizedBounds.Width / 2f)) * area.Width);
        float y = area.Top + ((relative.Top - (this.normalizedBounds.Height / 2f)) * area.Height);
        this.normalizedBounds = relative;
        this.SetPosition(x, y, true);
    }

    /// <summary>
    /// Clamps without renormalizing, then renormalizes only when the box is visible and the caller
    /// asks.
    /// </summary>
    internal void SetPosition(float x, float y, bool updateNormalized)
    {
        this.bounds.X = x;
        this.bounds.Y = y;
        this.ClampToPlot(false);
        if (this.GetVisible() & updateNormalized)
        {
            this.UpdateNormalized();
        }
    }

    /// <summary>
    /// Example: plot (50, 20, 400, 200) and bounds (150, 70, 100, 40) give a centre of 0.375 by
    /// 0.35 and a size of 0.25 by 0.2.
    /// </summary>
    protected virtual void UpdateNormalized()
    {
        RectangleF plot = this.canvas.GetPlotBounds();
        this.normalizedBounds.X = (this.bounds.X - plot.X + (this.bounds.Width / 2f)) / plot.Width;
        this.normalizedBounds.Y = (this.bounds.Y - plot.Y + (this.bounds.Height / 2f)) / plot.Height;
        this.normalizedBounds.Width = this.bounds.Width / plot.Width;
        this.normalizedBounds.Height = this.bounds.Height / plot.Height;
    }

    /// <summary>
    /// The input passes through the virtual ConvertBounds, which returns it unchanged here, before
    /// the pixel bounds are rebuilt and clamped.
    /// </summary>
    internal virtual void SetNormalizedBounds(RectangleF rect)
    {
        this.normalizedBounds = this.ConvertBounds(rect);
        this.SetVisible(false);
        this.bounds = this.ComputeBounds();
        this.ClampToPlot(true);
    }

    internal virtual RectangleF ConvertBounds(RectangleF rect)
    {
        return rect;
    }

    /// <summary>
    /// Reverses UpdateNormalized; with the same plot, normalized (0.375, 0.35, 0.25, 0.2) gives
    /// back (150, 70, 100, 40).
    /// </summary>
    private RectangleF ComputeBounds()
    {
        RectangleF plot = this.canvas.GetPlotBounds();
        float width = this.normalizedBounds.Width * plot.Width;
        float height = this.normalizedBounds.Height * plot.Height;
        return new RectangleF(((this.normalizedBounds.X * plot.Width) + plot.X) - width / 2f, ((this.normalizedBounds.Y * plot.Height) + plot.Y) - height / 2f, width, height);
    }

    /// <summary>
    /// Only a hidden box is recomputed: its normalized X is mirrored and then applied through
    /// SetNormalizedBounds.
    /// </summary>
    internal virtual void Refresh()
    {
        if (!this.GetVisible())
        {
            RectangleF rect = this.ComputeLeftAligned(this.GetNormalizedBounds());
            this.SetNormalizedBounds(rect);
        }
    }

    /// <summary>
    /// (Right − X·W − Left) / W reduces to 1 − X, so a centre at 0.3 becomes 0.7; Y and the size
    /// are kept.
    /// </summary>
    internal RectangleF ComputeLeftAligned(RectangleF rect)
    {
        RectangleF result = rect;
        RectangleF plot = this.canvas.GetPlotBounds();
        float x = rect.X * plot.Width;
        x = plot.Right - x;
        x = (x - plot.X) / plot.Width;
        result.X = x;
        return result;
    }
}
