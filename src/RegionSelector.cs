/*
 * Lets the user drag and resize a rectangular selection over its own client area and reports the
 * result to a FormVideoSetup. The selection lives in region; painting shades everything outside it
 * with translucent gray and outlines eight 8-pixel handles on its corners and edge midpoints. A
 * mouse press hit-tests the handles to pick a TResize mode and records the press point and the
 * region's origin; each left-button move then shifts the region or moves the grabbed edges,
 * clamped to the control and to a 20-pixel minimum, and repaints. Releasing the button sends the
 * rectangle to SetRegion only if a move changed it. Without a setup form and once PreviewVideo is
 * set, the control ignores the mouse and lets the video draw the frame.
 */
#region Using directives

using Nevron.UI.WinForm.Controls;
using PCSWMM.Animate;
using PCSWMM.Enums;
using System;
using System.Drawing;
using System.Windows.Forms;

#endregion

internal class RegionSelector : Control, IBounds
{
    /// <summary>
    /// Smallest width and height, in pixels, that resizing can leave: a moving edge is clamped so
    /// the opposite edge stays at least this far away.
    /// </summary>
    private const int MinRegionSize = 20;

    /// <summary>
    /// Side length in pixels of the square grab handles drawn and hit-tested on the selection.
    /// </summary>
    private const int HandleSize = 8;

    /// <summary>
    /// The handle the current press grabbed, or TResize.All for the interior; set by HitTest on
    /// press and also overwritten by the hover hit-test helpers while no button is down.
    /// </summary>
    private TResize resizeMode;

    /// <summary>
    /// True only when the press landed on a handle; false means a move (resizeMode All) or a press
    /// outside the selection, which ResizeOrMove ignores.
    /// </summary>
    private bool isResizing;

    /// <summary>
    /// Mouse position at the press; moves are computed from it and dragOrigin rather than from the
    /// previous mouse event, so the offset between cursor and region does not drift.
    /// </summary>
    private Point dragStart;

    /// <summary>
    /// Top-left corner of the region at the moment of the press.
    /// </summary>
    private Point dragOrigin;

    private Rectangle region;

    private FormVideoSetup videoSetupForm;

    /// <summary>
    /// Cleared on each press and set by ResizeOrMove, so OnMouseUp calls SetRegion once per drag
    /// and not for a plain click.
    /// </summary>
    private bool regionChanged;

    /// <summary>
    /// True when the constructor got no setup form; together with a non-null PreviewVideo it
    /// disables mouse editing and hands painting to the video.
    /// </summary>
    private bool lockedByVideo;

    internal Video PreviewVideo;

    /// <summary>
    /// Returns the selection in client coordinates; Rectangle is a struct, so callers get a copy
    /// and cannot change the selection through it.
    /// </summary>
    public Rectangle GetBounds()
    {
        return region;
    }

    internal RegionSelector(FormVideoSetup videoSetup)
    {
        lockedByVideo = videoSetup == null;
        videoSetupForm = videoSetup;
        // UserPaint with AllPaintingInWmPaint and OptimizedDoubleBuffer gives buffered painting,
        // so the Refresh on every mouse move does not flicker; SupportsTransparentBackColor must
        // be set before BackColor is made Transparent, or WinForms rejects that color.
        SetStyle(ControlStyles.UserPaint, true);
        SetStyle(ControlStyles.AllPaintingInWmPaint, true);
        SetStyle(ControlStyles.OptimizedDoubleBuffer, true);
        SetStyle(ControlStyles.SupportsTransparentBackColor, true);
        UpdateStyles();
        BackColor = Color.Transparent;
    }

    protected override void OnPaint(PaintEventArgs pevent)
    {
        // In the locked state the video draws its own frame and the handles are not drawn.
        if (lockedByVideo && PreviewVideo != null)
        {
            PreviewVideo.DrawRegionFrame(pevent.Graphics);
            return;
        }
        DrawHandles(pevent.Graphics);
    }

    internal void DrawHandles(Graphics graphics)
    {
        // The shadow covers the whole client area except the selection.
        Rectangle bounds = new Rectangle(0, 0, Width, Height);
        DrawSelectionShadow(graphics, bounds, region);
        Pen pen = new Pen(NUIManager.Palette.Border);
        // Handles go clockwise from the top-left corner. DrawRectangle with size 8 touches 9
        // pixels, so boxes on the right and bottom edges start at Right - 9 and Bottom - 9 to stay
        // inside the selection; midpoint boxes start 4 pixels before the integer midpoint, e.g. X
        // 10 and Width 101 give 10 + 50 - 4 = 56.
        graphics.DrawRectangle(pen, region.X, region.Y, 8, 8);
        graphics.DrawRectangle(pen, region.X + region.Width / 2 - 4, region.Y, 8, 8);
        graphics.DrawRectangle(pen, region.Right - 8 - 1, region.Y, 8, 8);
        graphics.DrawRectangle(pen, region.Right - 8 - 1, region.Y + region.Height / 2 - 4, 8, 8);
        graphics.DrawRectangle(pen, region.Right - 8 - 1, region.Bottom - 8 - 1, 8, 8);
        graphics.DrawRectangle(pen, region.X + region.Width / 2 - 4, region.Bottom - 8 - 1, 8, 8);
        graphics.DrawRectangle(pen, region.X, region.Bottom - 8 - 1, 8, 8);
        graphics.DrawRectangle(pen, region.X, region.Y + region.Height / 2 - 4, 8, 8);
        pen.Dispose();
    }

    /// <summary>
    /// Fills bounds minus selection with gray at alpha 88 of 255: the path holds both rectangles
    /// and FillPath uses the path's default alternate fill mode, so points inside both rectangles
    /// are crossed twice and left unfilled. An empty selection draws no shadow.
    /// </summary>
    internal static void DrawSelectionShadow(Graphics graphics, Rectangle bounds, Rectangle selection)
    {
        Color baseColor = Color.Gray;
        baseColor = Color.FromArgb(88, baseColor.R, baseColor.G, baseColor.B);
        System.Drawing.SolidBrush solidBrush = new System.Drawing.SolidBrush(baseColor);
        if (selection.IsEmpty)
        {
            return;
        }
        System.Drawing.Drawing2D.GraphicsPath graphicsPath = new System.Drawing.Drawing2D.GraphicsPath();
        graphicsPath.AddRectangle(selection);
        graphicsPath.AddRectangle(bounds);
        graphics.FillPath(solidBrush, graphicsPath);
    }

    protected override void OnMouseDown(MouseEventArgs e)
    {
        if (lockedByVideo && PreviewVideo != null)
        {
            return;
        }
        base.OnMouseDown(e);
        // HitTest sets isResizing and resizeMode together; the press point and region origin
        // captured next feed the move arithmetic in ResizeOrMove.
        isResizing = HitTest(e.Location, out resizeMode);
        dragStart = e.Location;
        dragOrigin = new Point(region.X, region.Y);
        regionChanged = false;
    }

    protected override void OnMouseMove(MouseEventArgs e)
    {
        if (lockedByVideo && PreviewVideo != null)
        {
            return;
        }
        base.OnMouseMove(e);
        // With no button down only the cursor follows the handle under the pointer; only
        // left-button drags edit the region.
        if (e.Button == MouseButtons.None)
        {
            UpdateCursor(e);
        }
        else if (e.Button == MouseButtons.Left)
        {
            ResizeOrMove(e.Location);
        }
    }

    protected override void OnMouseUp(MouseEventArgs e)
    {
        if (lockedByVideo && PreviewVideo != null)
        {
            return;
        }
        // Nothing is reported unless a drag changed the region since the last press.
        if (regionChanged)
        {
            videoSetupForm.SetRegion(region.X, region.Y, region.Width, region.Height);
        }
    }

    /// <summary>
    /// Tests run in the same order as HitTest (top-right/bottom-left corners, top/bottom midpoints,
    /// top-left/bottom-right corners, left/right midpoints), so where handles overlap the cursor
    /// matches the mode a press will pick; at width 20 the top-left box spans x 0 to 8 and the
    /// top-middle box 6 to 14. Each helper also stores its mode in resizeMode.
    /// </summary>
    private void UpdateCursor(MouseEventArgs e)
    {
        Cursor cursor;
        if (HitTestDiagonalNESW(e.Location))
        {
            cursor = Cursors.SizeNESW;
        }
        else if (HitTestVertical(e.Location))
        {
            cursor = Cursors.SizeNS;
        }
        else if (HitTestDiagonalNWSE(e.Location))
        {
            cursor = Cursors.SizeNWSE;
        }
        else if (HitTestHorizontal(e.Location))
        {
            cursor = Cursors.SizeWE;
        }
        else if (region.Contains(e.Location))
        {
            cursor = Cursors.SizeAll;
        }
        else
        {
            cursor = Cursors.Default;
        }
        // Cursor.Current changes the pointer at once; the control's Cursor property keeps it while
        // the pointer stays over the control.
        Cursor.Current = cursor;
        Cursor = cursor;
    }

    /// <summary>
    /// Called for each left-button move. With no handle grabbed it moves the whole region when the
    /// press was inside it and does nothing otherwise; with a handle grabbed it repositions only
    /// the edges that handle controls.
    /// </summary>
    internal void ResizeOrMove(Point location)
    {
        if (!isResizing)
        {
            if (resizeMode == TResize.All)
            {
                // The offset from the press point is added to the origin at the press, then
                // clamped so the region stays inside the control. Example: control width 400,
                // region width 100, origin X 250, drag +80 gives 330, clamped to 300.
                int deltaX = location.X - dragStart.X;
                int deltaY = location.Y - dragStart.Y;
                int newX = dragOrigin.X + deltaX;
                if (newX < 0)
                {
                    newX = 0;
                }
                if (newX > Width - region.Width)
                {
                    newX = Width - region.Width;
                }
                int newY = dragOrigin.Y + deltaY;
                if (newY < 0)
                {
                    newY = 0;
                }
                if (newY > Height - region.Height)
                {
                    newY = Height - region.Height;
                }
                region.X = newX;
                region.Y = newY;
                Refresh();
                regionChanged = true;
            }
            // A move keeps the size, so the size readout is not updated.
            return;
        }
        // x and y are clamped copies used for left and top edges; right and bottom edges derive
        // width and height from location directly.
        int x = location.X;
        int y = location.Y;
        switch (resizeMode)
        {
            // Left and top edges follow the pointer, limited to the control's origin and to
            // MinRegionSize short of the fixed right and bottom edges. Example: Right 200 and
            // pointer x 190 clamps x to 180, giving width 20. A new Rectangle is built because
            // position and size both change.
            case TResize.UpperLeft:
                {
                    if (x < 0)
                    {
                        x = 0;
                    }
                    if (x > region.Right - MinRegionSize)
                    {
                        x = region.Right - MinRegionSize;
                    }
                    if (y < 0)
                    {
                        y = 0;
                    }
                    if (y > region.Bottom - MinRegionSize)
                    {
                        y = region.Bottom - MinRegionSize;
                    }
                    int upperLeftWidth = region.Right - x;
                    int height = region.Bottom - y;
                    region = new Rectangle(x, y, upperLeftWidth, height);
                    Refresh();
                    break;
                }
            // The height is computed from the old Bottom before Y is assigned: setting Y alone on
            // a Rectangle keeps Height and would shift the bottom edge.
            case TResize.Upper:
                {
                    if (y < 0)
                    {
                        y = 0;
                    }
                    if (y > region.Bottom - MinRegionSize)
                    {
                        y = region.Bottom - MinRegionSize;
                    }
                    int height = region.Bottom - y;
                    region.Y = y;
                    region.Height = height;
                    Refresh();
                    break;
                }
            // Top edge as in Upper, then the width from the pointer, between MinRegionSize and the
            // distance to the control's right edge.
            case TResize.UpperRight:
                {
                    if (y < 0)
                    {
                        y = 0;
                    }
                    if (y > region.Bottom - MinRegionSize)
                    {
                        y = region.Bottom - MinRegionSize;
                    }
                    int height = region.Bottom - y;
                    region.Y = y;
                    region.Height = height;
                    int upperRightWidth = location.X - region.X;
                    if (upperRightWidth < MinRegionSize)
                    {
                        upperRightWidth = MinRegionSize;
                    }
                    if (upperRightWidth > Width - region.X)
                    {
                        upperRightWidth = Width - region.X;
                    }
                    region.Width = upperRightWidth;
                    Refresh();
                    break;
                }
            case TResize.Right:
                {
                    // Width is pointer X minus the fixed left edge, limited to MinRegionSize and
                    // Width - X so the right edge never passes the control.
                    int rightWidth = location.X - region.X;
                    if (rightWidth < MinRegionSize)
                    {
                        rightWidth = MinRegionSize;
                    }
                    if (rightWidth > Width - region.X)
                    {
                        rightWidth = Width - region.X;
                    }
                    region.Width = rightWidth;
                    Refresh();
                    break;
                }
            case TResize.LowerRight:
                {
                    // Width and height both follow the pointer from the fixed top-left corner,
                    // each clamped as in Right and Lower.
                    int lowerRightWidth = location.X - region.X;
                    if (lowerRightWidth < MinRegionSize)
                    {
                        lowerRightWidth = MinRegionSize;
                    }
                    if (lowerRightWidth > Width - region.X)
                    {
                        lowerRightWidth = Width - region.X;
                    }
                    region.Width = lowerRightWidth;
                    int lowerRightHeight = location.Y - region.Top;
                    if (lowerRightHeight < MinRegionSize)
                    {
                        lowerRightHeight = MinRegionSize;
                    }
                    if (lowerRightHeight > Height - region.Top)
                    {
                        lowerRightHeight = Height - region.Top;
                    }
                    region.Height = lowerRightHeight;
                    Refresh();
                    break;
                }
            case TResize.Lower:
                {
                    // Height is pointer Y minus the fixed top edge, limited to MinRegionSize and
                    // Height - Top.
                    int lowerHeight = location.Y - region.Top;
                    if (lowerHeight < MinRegionSize)
                    {
                        lowerHeight = MinRegionSize;
                    }
                    if (lowerHeight > Height - region.Top)
                    {
                        lowerHeight = Height - region.Top;
                    }
                    region.Height = lowerHeight;
                    Refresh();
                    break;
                }
            case TResize.LowerLeft:
                {
                    // Left edge as in Left, then the height from the pointer as in Lower.
                    if (x < 0)
                    {
                        x = 0;
                    }
                    if (x > region.Right - MinRegionSize)
                    {
                        x = region.Right - MinRegionSize;
                    }
                    int lowerLeftWidth = region.Right - x;
                    region.X = x;
                    region.Width = lowerLeftWidth;
                    int lowerLeftHeight = location.Y - region.Top;
                    if (lowerLeftHeight < MinRegionSize)
                    {
                        lowerLeftHeight = MinRegionSize;
                    }
                    if (lowerLeftHeight > Height - region.Top)
                    {
                        lowerLeftHeight = Height - region.Top;
                    }
                    region.Height = lowerLeftHeight;
                    Refresh();
                    break;
                }
            case TResize.Left:
                {
                    // The right edge stays fixed: X is clamped, then the width is recomputed from
                    // the unchanged Right.
                    if (x < 0)
                    {
                        x = 0;
                    }
                    if (x > region.Right - MinRegionSize)
                    {
                        x = region.Right - MinRegionSize;
                    }
                    int leftWidth = region.Right - x;
                    region.X = x;
                    region.Width = leftWidth;
                    Refresh();
                    break;
                }
            default:
                break;
        }
        // Every resize path, the default branch included, reports the new size to the setup form
        // and marks the region changed.
        videoSetupForm.ShowRegionSize(region.Width, region.Height);
        regionChanged = true;
    }

    /// <summary>
    /// Checks the top-right and bottom-left handles. RectangleF.Contains includes the left and top
    /// edges but not the right and bottom, so a point exactly at Right is outside.
    /// </summary>
    private bool HitTestDiagonalNESW(Point location)
    {
        int handleSize = 8;
        RectangleF handle = new RectangleF(region.Right - handleSize, region.Y, handleSize, handleSize);
        if (handle.Contains(location))
        {
            resizeMode = TResize.UpperRight;
            return true;
        }
        handle = new RectangleF(region.X, region.Bottom - handleSize, handleSize, handleSize);
        if (handle.Contains(location))
        {
            resizeMode = TResize.LowerLeft;
            return true;
        }
        return false;
    }

    private bool HitTestVertical(Point location)
    {
        int handleSize = 8;
        // The left position uses integer halving of the width before the float conversion,
        // matching the drawn midpoint boxes.
        float handleLeft = region.Width / 2 + region.Left - 4;
        RectangleF handle = new RectangleF(handleLeft, region.Top, handleSize, handleSize);
        if (handle.Contains(location))
        {
            resizeMode = TResize.Upper;
            return true;
        }
        handle = new RectangleF(handleLeft, region.Bottom - handleSize, handleSize, handleSize);
        if (handle.Contains(location))
        {
            resizeMode = TResize.Lower;
            return true;
        }
        return false;
    }

    private bool HitTestDiagonalNWSE(Point location)
    {
        int handleSize = 8;
        RectangleF handle = new RectangleF(region.X, region.Y, handleSize, handleSize);
        if (handle.Contains(location))
        {
            resizeMode = TResize.UpperLeft;
            return true;
        }
        handle = new RectangleF(region.Right - handleSize, region.Bottom - handleSize, handleSize, handleSize);
        if (handle.Contains(location))
        {
            resizeMode = TResize.LowerRight;
            return true;
        }
        return false;
    }

    private bool HitTestHorizontal(Point location)
    {
        int handleSize = 8;
        // The top position uses integer halving of the height, matching the drawn midpoint boxes.
        float handleTop = region.Height / 2 + region.Top - 4;
        RectangleF handle = new RectangleF(region.X, handleTop, handleSize, handleSize);
        if (handle.Contains(location))
        {
            resizeMode = TResize.Left;
            return true;
        }
        handle = new RectangleF(region.Right - handleSize, handleTop, handleSize, handleSize);
        if (handle.Contains(location))
        {
            resizeMode = TResize.Right;
            return true;
        }
        return false;
    }

    /// <summary>
    /// Returns true only for a handle hit, with that handle's mode. A miss returns false with mode
    /// All when the point is inside the selection and Left otherwise; false with Left does nothing,
    /// because ResizeOrMove acts on a false result only for All.
    /// </summary>
    private bool HitTest(Point location, out TResize mode)
    {
        int handleSize = 8;
        mode = TResize.Left;
        RectangleF handle = new RectangleF(region.Right - handleSize, region.Top, handleSize, handleSize);
        if (handle.Contains(location))
        {
            mode = TResize.UpperRight;
            return true;
        }
        handle = new RectangleF(region.Left, region.Bottom - handleSize, handleSize, handleSize);
        if (handle.Contains(location))
        {
            mode = TResize.LowerLeft;
            return true;
        }
        float handleLeft = region.Width / 2 + region.Left - handleSize / 2;
        handle = new RectangleF(handleLeft, region.Top, handleSize, handleSize);
        if (handle.Contains(location))
        {
            mode = TResize.Upper;
            return true;
        }
        handle = new RectangleF(handleLeft, region.Bottom - handleSize, handleSize, handleSize);
        if (handle.Contains(location))
        {
            mode = TResize.Lower;
            return true;
        }
        handle = new RectangleF(region.Left, region.Top, handleSize, handleSize);
        if (handle.Contains(location))
        {
            mode = TResize.UpperLeft;
            return true;
        }
        handle = new RectangleF(region.Right - handleSize, region.Bottom - handleSize, handleSize, handleSize);
        if (handle.Contains(location))
        {
            mode = TResize.LowerRight;
            return true;
        }
        float handleTop = region.Height / 2 + region.Top - handleSize / 2;
        handle = new RectangleF(region.Left, handleTop, handleSize, handleSize);
        if (handle.Contains(location))
        {
            mode = TResize.Left;
            return true;
        }
        handle = new RectangleF(region.Right - handleSize, handleTop, handleSize, handleSize);
        if (handle.Contains(location))
        {
            mode = TResize.Right;
            return true;
        }
        if (region.Contains(location))
        {
            mode = TResize.All;
        }
        return false;
    }

    /// <summary>
    /// Hides Control.SetBounds with new, so it replaces the selection rather than moving the
    /// control; called through a Control reference it still resolves to Control.SetBounds. The
    /// rectangle is not clamped, regionChanged is not set and the setup form is not told.
    /// </summary>
    public new void SetBounds(int x, int y, int width, int height)
    {
        region = new Rectangle(x, y, width, height);
        Refresh();
    }
}
