/*
 * Draws a text box whose outline grows a pointed notch toward a separate anchor point, and lets
 * the user drag that anchor. The anchor is stored in page units and converted to screen units in
 * anchorScreen whenever a path or pointer is built. TryGetRoundedPath picks the side facing the
 * anchor with ResolveAnchorSide and caches it until DrawOverlay clears the flag. It then traces
 * the outline clockwise, one edge helper per side, and the notch helpers place the notch base.
 * DrawResizeHandles stores the anchor handle rectangle that the hit-test and cursor overrides
 * read, and MoveByMouse shifts the anchor by the drag delta using the offset recorded when
 * MouseDwLocation is set.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using PCSWMM.Enums;

internal class CalloutShape : TextBoxObject
{

    private const int PointerMaxSize = 12;
    /// <summary>
    /// Anchor in page units; GetPagePoint converts it to screen units each time a path or pointer
    /// is built.
    /// </summary>
    private FloatPoint anchorPoint;
    /// <summary>
    /// Screen copy of the anchor, refreshed by TryGetRoundedPath and TryGetPointerSize;
    /// DrawResizeHandles reads whatever value the last of these left here.
    /// </summary>
    protected PointF anchorScreen;
    /// <summary>
    /// Anchor handle rectangle from the last DrawResizeHandles; before that it is empty, so the hit
    /// tests below cannot match it.
    /// </summary>
    private RectangleF anchorHandleRect;
    /// <summary>
    /// Side chosen by ResolveAnchorSide; it stays fixed for every path build until DrawOverlay
    /// clears anchorSideResolved.
    /// </summary>
    protected AnchorSide anchorSide;
    /// <summary>
    /// Mouse-down position minus the anchor, written by the MouseDwLocation setter and read by
    /// MoveByMouse.
    /// </summary>
    private FloatPoint mouseDownOffset;
    /// <summary>
    /// Notch size caps, recomputed in TryGetRoundedPath before the edge helpers read them: 12 at 96
    /// dpi or below, 24 at 192 dpi.
    /// </summary>
    private float maxNotchWidth;
    private float maxNotchHeight;
    private bool anchorSideResolved;
    /// <summary>
    /// 鎖定點
    /// </summary>
    public FloatPoint GetAnchorPoint()
    {
        return this.anchorPoint;
    }
    /// <summary>
    /// With no canvas, or while a template is loading, the anchor is only stored and the page image
    /// is not invalidated.
    /// </summary>
    public void SetAnchorPoint(FloatPoint value)
    {
        this.anchorPoint = value;
        if((this.Canvas != null) && !this.IsLoadingTemplate)
        {
            this.Canvas.InvalidatePageImage();
        }
    }
    /// <summary>
    /// Follows the ShouldSerialize naming pattern that component serialization looks up by name;
    /// returning false tells such callers not to persist an AnchorPoint value.
    /// </summary>
    public bool ShouldSerializeAnchorPoint()
    {
        return false;
    }
    internal override FloatPoint MouseDwLocation
    {
        get
        {
            return base.MouseDwLocation;
        }
        set
        {
            base.MouseDwLocation = value;
            // Recording the offset here lets MoveByMouse rebuild the anchor from the mouse-down
            // point, so this setter must run at the start of a drag, before any MoveByMouse call.
            this.mouseDownOffset = new FloatPoint(value.X - this.GetAnchorPoint().X, value.Y - this.GetAnchorPoint().Y);
        }
    }
    protected float GetPointerAngle()
    {
        return this.pointerAngle;
    }
    protected void SetPointerAngle(float value)
    {
        this.pointerAngle = value;
    }
    /// <summary>
    /// Radians; holds 0.5 until InitializeDefaults sets 50 degrees.
    /// </summary>
    private float pointerAngle = 0.5f;
    public CalloutShape()
    {
    }
    public CalloutShape(PrintPage page) : base(page)
    {
    }
    protected override void InitializeDefaults()
    {
        base.InitializeDefaults();
        this.Name = Localizer2.GetLocalizedName("10930");
        this.ShapeType = TShape.Callout;
        this.SetPointerAngleDegrees(50f);
    }
    /// <summary>
    /// Clamps to 1..179 degrees, so 0 becomes 1 and 200 becomes 179, then converts to radians; 50
    /// gives about 0.873.
    /// </summary>
    private void SetPointerAngleDegrees(float degrees)
    {
        if(degrees <= 0f)
        {
            degrees = 1f;
        }
        if(degrees >= 180f)
        {
            degrees = 179f;
        }
        this.SetPointerAngle(0.017453292f * degrees);
    }
    internal override void MoveByMouse(float dx, float dy)
    {
        // Mouse-down point minus offset is the anchor as it was at mouse-down, plus the drag
        // delta; e.g. down at (5,5) with the anchor at (2,3) gives offset (3,2), and dx=1, dy=0
        // yields (3,3).
        FloatPoint loc = new FloatPoint(this.MouseDwLocation.X - this.mouseDownOffset.X + dx, this.MouseDwLocation.Y - this.mouseDownOffset.Y + dy);
        // If the new anchor falls outside the page, neither the anchor nor the box moves for this
        // step.
        if(this.IsWithinPage(loc))
        {
            this.SetAnchorPoint(loc);
            base.MoveByMouse(dx, dy);
        }
    }
    /// <summary>
    /// CreateCallout is virtual so subclasses clone as their own type; the style is always copied,
    /// while properties and anchor are copied only with copyProperties, and the anchor is set after
    /// CopyFrom so the clone ends with this anchor.
    /// </summary>
    public override PCSWMM.Print.TPrintObject CloneFor(PrintPage page, bool copyProperties) {
        CalloutShape @object = this.CreateCallout(page);
        @object.Style = base.Style;
        if(copyProperties) {
            @object.CopyFrom(this);
            @object.SetAnchorPoint(this.GetAnchorPoint());
        }
        return @object;
    }
    public virtual CalloutShape CreateCallout(PrintPage page)
    {
        return new CalloutShape(page);
    }
    /// <summary>
    /// Draws a filled arrow only for ProfileLabel shapes; because of the short-circuit, other types
    /// never refresh anchorScreen here.
    /// </summary>
    public virtual void DrawPointer(DpiScale dpi, Graphics graphics, RectangleF bounds, float scale)
    {
        float pointerSize;
        float borderWidth;
        if ((this.ShapeType == TShape.ProfileLabel) && this.TryGetPointerSize(dpi, bounds, scale, out pointerSize, out borderWidth))
        {
            Color color = PCSWMM.Print.TPrintObject.brush.Color;
            PCSWMM.Print.TPrintObject.brush.Color = this.Border.Color;
            // The arrow runs from three pointer sizes above the anchor down to it, so its tip
            // lands on the anchor; the static brush shared through TPrintObject is recoloured to
            // the border colour and restored afterwards.
            PointF[] pts = ShapeArrowRenderer.ComputeArrowPoints(new PointF(this.anchorScreen.X, this.anchorScreen.Y - (pointerSize * 3f)), this.anchorScreen, pointerSize, this.GetPointerAngle(), false, false);
            graphics.FillPolygon(PCSWMM.Print.TPrintObject.brush, pts);
            PCSWMM.Print.TPrintObject.brush.Color = color;
        }
    }
    /// <summary>
    /// Refreshes anchorScreen and returns false with zero sizes when the anchor lies inside the
    /// box, since there is then nothing to point at.
    /// </summary>
    protected bool TryGetPointerSize(DpiScale dpi, RectangleF bounds, float scale, out float pointerSize, out float borderWidth)
    {
        this.anchorScreen = this.GetPagePoint(this.GetAnchorPoint(), dpi);
        if(bounds.Contains(this.anchorScreen))
        {
            pointerSize = 0f;
            borderWidth = 0f;
            return false;
        }
        float dpiX = dpi.DpiX();
        borderWidth = this.GetBorderWidth(dpiX, scale);
        if(borderWidth == 0f)
        {
            // Fallback when GetBorderWidth yields zero: Border.Width 20 at 96 dpi and scale 1
            // gives 20/1440*96 ≈ 1.33.
            borderWidth = (this.Border.Width / 1440f) * dpiX * scale;
        }
        // Pointer size is dpi/12 (8 at 96 dpi) but at least three border widths, so a border width
        // of 4 gives 12.
        pointerSize = ScaleByTwelfth(dpiX);
        pointerSize = Math.Max(pointerSize, borderWidth * 3f);
        return true;
    }
    /// <summary>
    /// Multiplies by about 1/12; 96 gives 8.
    /// </summary>
    internal static float ScaleByTwelfth(float value)
    {
        return (0.083333336f * value);
    }
    public override string GetObjectName()
    {
        // Prefixes the name with entry 13 of the shared Categories list, as "category: name".
        return string.Format("{0}: {1}", PCSWMM.Print.TPrintObject.Categories[13], this.Name);
    }
    /// <summary>
    /// Radius 0 is passed, which the callout branch of TryGetRoundedPath raises to 1; the path is
    /// disposed after filling, and nothing is filled when no path is built.
    /// </summary>
    internal override void FillBackground(Graphics graphics, RectangleF bounds, SolidBrush brush, DpiScale dpi)
    {
        GraphicsPath path;
        if(this.TryGetRoundedPath(dpi, bounds, 0f, out path))
        {
            graphics.FillPath(brush, path);
            path.Dispose();
        }
    }
    public override void RenderObject(Graphics graphics, DpiScale dpi)
    {
        base.RenderObject(graphics, dpi);
    }
    /// <summary>
    /// Maps anchorScreen from source-rect coordinates into the view; with ViewRect (0,0,800,600),
    /// SourceRect (0,0,400,300) and the anchor at (100,50), the handle lands at (200,100).
    /// </summary>
    public override void DrawResizeHandles(Graphics graphics, SolidBrush brush, Pen pen)
    {
        base.DrawResizeHandles(graphics, brush, pen);
        Rectangle rectangle1 = this.Canvas.ViewRect;
        float num = rectangle1.X;
        rectangle1 = this.Canvas.ViewRect;
        float num2 = rectangle1.X;
        RectangleF ef2 = this.Canvas.SourceRect;
        float offsetX = ef2.X - this.anchorScreen.X;
        rectangle1 = this.Canvas.ViewRect;
        float num4 = num2 - (offsetX * rectangle1.Width);
        ef2 = this.Canvas.SourceRect;
        float handleX = num + (num4 /  ef2.Width);
        rectangle1 = this.Canvas.ViewRect;
        float num6 = rectangle1.Y;
        rectangle1 = this.Canvas.ViewRect;
        float num7 = rectangle1.Y;
        ef2 = this.Canvas.SourceRect;
        float offsetY = ef2.Y - this.anchorScreen.Y;
        rectangle1 = this.Canvas.ViewRect;
        float num9 = num7 - (offsetY * rectangle1.Height);
        ef2 = this.Canvas.SourceRect;
        float handleY = num6 + (num9 / ef2.Height);
        // The handle rectangle is reused by the hit tests and GetCursor until the handles are
        // drawn again.
        this.anchorHandleRect = this.DrawHandle(graphics, brush, pen, handleX, handleY, 3);
    }
    public override bool IsPointInSelection(Point point)
    {
        // The anchor handle counts as part of the selection only while the object is selected.
        if(this.IsSelected && this.anchorHandleRect.Contains(point))
        {
            return true;
        }
        return base.IsPointInSelection(point);
    }
    public override bool HitTestResizeHandle(Point point, out TResize resize)
    {
        // Checked before the base handles and without looking at IsSelected, so a point on the
        // last drawn anchor handle always reports TResize.AnchorPoint.
        if(this.anchorHandleRect.Contains(point))
        {
            resize = TResize.AnchorPoint;
            return true;
        }
        return base.HitTestResizeHandle(point, out resize);
    }
    public override Cursor GetCursor(Point point)
    {
        if(this.IsSelected && this.anchorHandleRect.Contains(point))
        {
            return this.GetAnchorCursor();
        }
        return base.GetCursor(point);
    }
    private Cursor GetAnchorCursor()
    {
        // Top and bottom sides get the vertical resize cursor; left, right and any other value
        // fall through to the horizontal one.
        switch(this.anchorSide)
        {
            case AnchorSide.TopSide0:
            case AnchorSide.TopSide1:
            case AnchorSide.TopSide2:
            case AnchorSide.BottomSide0:
            case AnchorSide.BottomSide1:
            case AnchorSide.BottomSide2:
                return Cursors.SizeNS;

            case AnchorSide.LeftSide0:
            case AnchorSide.LeftSide1:
            case AnchorSide.LeftSide2:
            case AnchorSide.RightSide0:
            case AnchorSide.RightSide1:
            case AnchorSide.RightSide2:
                break;
        }
        return Cursors.SizeWE;
    }
    protected override void DrawOverlay(Graphics graphics, RectangleF bounds, DpiScale dpi)
    {
        base.DrawOverlay(graphics, bounds, dpi);
        // Clearing the flag makes the next TryGetRoundedPath recompute the side, so a moved anchor
        // or resized box gets a new side on the following draw.
        this.anchorSideResolved = false;
    }
    protected override bool TryGetRoundedPath(DpiScale dpi, RectangleF bounds, float radius, out System.Drawing.Drawing2D.GraphicsPath path)
    {
        path = null;
        // Zero or negative sizes return false with a null path; this also guarantees
        // ResolveAnchorSide a nonzero width to divide by.
        if((bounds.Width > 0f) && (bounds.Height > 0f))
        {
            // Shape types other than the two callout kinds use the plain base outline.
            if((this.ShapeType != TShape.Callout) && (this.ShapeType != TShape.CalloutRounded))
            {
                return base.TryGetRoundedPath(dpi, bounds, radius, out path);
            }
            this.anchorScreen = this.GetPagePoint(this.GetAnchorPoint(), dpi);
            // An anchor inside the box needs no notch, so the base outline is used.
            if(bounds.Contains(this.anchorScreen))
            {
                return base.TryGetRoundedPath(dpi, bounds, radius, out path);
            }
            PointF edgePoint;
            if(!this.anchorSideResolved)
            {
                this.anchorSideResolved = true;
                this.anchorSide = this.ResolveAnchorSide(bounds, this.anchorScreen, out edgePoint);
            }
            try
            {
                float left = bounds.Left;
                float top = bounds.Top;
                float width = bounds.Width;
                float height = bounds.Height;
                // The radius is capped at half the width, then half the height, with a floor of 1;
                // a 100x40 box with radius 30 ends at 20, and radius 0 becomes 1.
                if(radius > (width / 2f))
                {
                    radius = width / 2f;
                }
                if(radius > (height / 2f))
                {
                    radius = height / 2f;
                }
                if(radius <= 0f)
                {
                    radius = 1f;
                }
                float dpiScale = Math.Max(1f, dpi.DpiX() / 96f);
                this.maxNotchWidth = dpiScale * 12f;
                this.maxNotchHeight = dpiScale * 12f;
                path = new System.Drawing.Drawing2D.GraphicsPath();
                // The outline is traced clockwise: top edge left to right, top-right arc, right
                // edge down, bottom-right arc, bottom edge right to left, bottom-left arc, left
                // edge up, top-left arc; GraphicsPath joins consecutive pieces of one figure with
                // straight lines.
                float x = left + radius;
                float topEdgeEnd = (left + width) - (radius * 2f);
                // Top and bottom edges exist only when the width exceeds three radii, and the
                // sides only when the height does; width 30 with radius 10 gets no top or bottom
                // edge, and so no notch there.
                if(topEdgeEnd > x)
                {
                    this.DrawTopEdge(this.anchorSide, path, x, top, topEdgeEnd, this.anchorScreen);
                }
                if(radius > 0f)
                {
                    path.AddArc((float) ((left + width) - (radius * 2f)), top, (float) (radius * 2f), (float) (radius * 2f), 270f, 90f);
                }
                float sideTop = top + radius;
                float sideBottom = (top + height) - (radius * 2f);
                if(sideBottom > sideTop)
                {
                    this.DrawRightEdge(this.anchorSide, path, left + width, sideTop, sideBottom, this.anchorScreen);
                }
                if(radius > 0f)
                {
                    path.AddArc((float) ((left + width) - (radius * 2f)), (float) ((top + height) - (radius * 2f)), (float) (radius * 2f), (float) (radius * 2f), 0f, 90f);
                }
                if(topEdgeEnd > x)
                {
                    this.DrawBottomEdge(this.anchorSide, path, x, top + height, topEdgeEnd, this.anchorScreen);
                }
                if(radius > 0f)
                {
                    path.AddArc(left, (float) ((top + height) - (radius * 2f)), (float) (radius * 2f), (float) (radius * 2f), 90f, 90f);
                }
                if(sideBottom > sideTop)
                {
                    this.DrawLeftEdge(this.anchorSide, path, left, sideTop, sideBottom, this.anchorScreen);
                }
                if(radius > 0f)
                {
                    path.AddArc(left, top, (float) (radius * 2f), (float) (radius * 2f), 180f, 90f);
                }
                // Any exception while building falls through the catch, and the method returns
                // false.
                path.CloseFigure();
                return true;
            }
            catch
            {
            }
        }
        return false;
    }
    /// <summary>
    /// Traced upward to keep the clockwise order; for a left-side anchor the line leaves at
    /// notchEnd, the lower end, goes out to the anchor and returns at notchStart.
    /// </summary>
    private void DrawLeftEdge(AnchorSide side, GraphicsPath path, float x, float top, float bottom, PointF anchor)
    {
        if((side != AnchorSide.LeftSide1) && (side != AnchorSide.LeftSide0) && (side != AnchorSide.LeftSide2))
        {
            path.AddLine(x, bottom, x, top);
        }
        else
        {
            float notchStart;
            float notchEnd;
            this.GetVerticalNotch(x, top, bottom, anchor, out notchStart, out notchEnd);
            path.AddLine(x, bottom, x, notchEnd);
            path.AddLine(x, notchEnd, anchor.X, anchor.Y);
            path.AddLine(anchor.X, anchor.Y, x, notchStart);
            path.AddLine(x, notchStart, x, top);
        }
    }
    /// <summary>
    /// Traced downward; the notch is entered at notchStart, the upper end, and left at notchEnd.
    /// </summary>
    private void DrawRightEdge(AnchorSide side, GraphicsPath path, float x, float top, float bottom, PointF anchor)
    {
        if((side != AnchorSide.RightSide1) && (side != AnchorSide.RightSide0) && (side != AnchorSide.RightSide2))
        {
            path.AddLine(x, top, x, bottom);
        }
        else
        {
            float notchStart;
            float notchEnd;
            this.GetVerticalNotch(x, top, bottom, anchor, out notchStart, out notchEnd);
            path.AddLine(x, top, x, notchStart);
            path.AddLine(x, notchStart, anchor.X, anchor.Y);
            path.AddLine(anchor.X, anchor.Y, x, notchEnd);
            path.AddLine(x, notchEnd, x, bottom);
        }
    }
    /// <summary>
    /// Places the notch base on a horizontal edge: its width is the smallest of a third of the
    /// edge, a third of the distance from the edge midpoint to the anchor, and maxNotchWidth. It is
    /// centred on the midpoint when the anchor is within the edge span. When the anchor lies beyond
    /// an end, the notch shifts toward it by the horizontal overshoot divided by the vertical gap
    /// (at least 1), times half the edge, clamped to stay on the edge.
    /// </summary>
    private void GetHorizontalNotch(float left, float y, float right, PointF anchor, out float start, out float end)
    {
        start = left + ((right - left) / 2f);
        float anchorDistance = (float) Math.Sqrt((double)(((y - anchor.Y) * (y - anchor.Y)) + ((start - anchor.X) * (start - anchor.X))));
        anchorDistance /= 3f;
        float notchWidth = Math.Min((float) ((right - left) / 3f), anchorDistance);
        notchWidth = Math.Min(notchWidth, this.maxNotchWidth);
        float anchorOffset = Math.Max(1f, Math.Abs((float) (anchor.Y - y)));
        start = left + ((right - left) / 2f);
        if((start < anchor.X) && (right < anchor.X))
        {
            float shift = Math.Abs((float) (anchor.X - right)) / anchorOffset;
            shift = (shift * (right - left)) / 2f;
            start = (start + shift) - (notchWidth / 2f);
            end = start + notchWidth;
            if(end > right)
            {
                end = right;
                start = end - notchWidth;
            }
        }
        else
        {
            float leftShift;
            if((start > anchor.X) && (left > anchor.X))
            {
                leftShift = Math.Abs((float) (anchor.X - left)) / anchorOffset;
                leftShift = (leftShift * (right - left)) / 2f;
                start = (start - leftShift) - (notchWidth / 2f);
                if(start < left)
                {
                    start = left;
                }
                end = start + notchWidth;
            }
            else
            {
                end = start + (notchWidth / 2f);
                start = end - notchWidth;
            }
        }
    }
    /// <summary>
    /// Vertical counterpart of GetHorizontalNotch; e.g. edge 0..90 at x=100 with the anchor at
    /// (130,60): the distance is about 33.5, so the height is min(30, 11.2, 12) ≈ 11.2, centred on
    /// 45.
    /// </summary>
    private void GetVerticalNotch(float x, float top, float bottom, PointF anchor, out float start, out float end)
    {
        start = top + ((bottom - top) / 2f);
        float anchorDistance = (float) Math.Sqrt((double)(((start - anchor.Y) * (start - anchor.Y)) + ((x - anchor.X) * (x - anchor.X))));
        anchorDistance /= 3f;
        float notchHeight = Math.Min((float) ((bottom - top) / 3f), anchorDistance);
        notchHeight = Math.Min(notchHeight, this.maxNotchHeight);
        float anchorOffset = Math.Max(1f, Math.Abs((float) (anchor.X - x)));
        start = top + ((bottom - top) / 2f);
        // Anchor below the edge: with edge 0..90 at x=100 and the anchor at (110,100), the height
        // is 12 and the shift is 10/10*45=45, giving 84..96, which is clamped to 78..90.
        if((start < anchor.Y) && (bottom < anchor.Y))
        {
            float shift = Math.Abs((float) (anchor.Y - bottom)) / anchorOffset;
            shift = (shift * (bottom - top)) / 2f;
            start = (start + shift) - (notchHeight / 2f);
            end = start + notchHeight;
            if(end > bottom)
            {
                end = bottom;
                start = end - notchHeight;
            }
        }
        else
        {
            float upShift;
            if((start > anchor.Y) && (top > anchor.Y))
            {
                upShift = Math.Abs((float) (anchor.Y - top)) / anchorOffset;
                upShift = (upShift * (bottom - top)) / 2f;
                start = (start - upShift) - (notchHeight / 2f);
                if(start < top)
                {
                    start = top;
                }
                end = start + notchHeight;
            }
            else
            {
                end = start + (notchHeight / 2f);
                start = end - notchHeight;
            }
        }
    }
    /// <summary>
    /// Traced right to left; the notch is entered at notchEnd, the right end, and left at
    /// notchStart.
    /// </summary>
    private void DrawBottomEdge(AnchorSide side, GraphicsPath path, float left, float y, float right, PointF anchor)
    {
        if((side != AnchorSide.BottomSide1) && (side != AnchorSide.BottomSide0) && (side != AnchorSide.BottomSide2))
        {
            path.AddLine(right, y, left, y);
        }
        else
        {
            float notchStart;
            float notchEnd;
            this.GetHorizontalNotch(left, y, right, anchor, out notchStart, out notchEnd);
            path.AddLine(right, y, notchEnd, y);
            path.AddLine(notchEnd, y, anchor.X, anchor.Y);
            path.AddLine(anchor.X, anchor.Y, notchStart, y);
            path.AddLine(notchStart, y, left, y);
        }
    }
    /// <summary>
    /// Traced left to right, entering the notch at notchStart and leaving at notchEnd.
    /// </summary>
    private void DrawTopEdge(AnchorSide side, GraphicsPath path, float left, float y, float right, PointF anchor)
    {
        if((((side != AnchorSide.TopSide1) && (side != AnchorSide.TopSide0)) && (side != AnchorSide.TopSide2)))
        {
            path.AddLine(left, y, right, y);
        }
        else
        {
            float notchStart;
            float notchEnd;
            this.GetHorizontalNotch(left, y, right, anchor, out notchStart, out notchEnd);
            path.AddLine(left, y, notchStart, y);
            path.AddLine(notchStart, y, anchor.X, anchor.Y);
            path.AddLine(anchor.X, anchor.Y, notchEnd, y);
            path.AddLine(notchEnd, y, right, y);
        }
    }
    /// <summary>
    /// Splits the full circle around the box centre into twelve sectors bounded by the corner
    /// diagonals, three per side, and returns the one containing the anchor direction. edgePoint is
    /// that side's midpoint. The width must be nonzero.
    /// </summary>
    protected AnchorSide ResolveAnchorSide(RectangleF bounds, PointF anchor, out PointF edgePoint)
    {
        PointF center = new PointF(bounds.Left + (bounds.Width / 2f), bounds.Top + (bounds.Height / 2f));
        // Angle of the corner diagonal from horizontal in degrees; 45 for a square.
        float sideAngle = (float) ((Math.Atan((double) (bounds.Height / bounds.Width)) * 180.0) / 3.1415926535897931);
        float topAngle = 90f - sideAngle;
        // Screen y grows downward, so angles increase clockwise: 0 is right, 90 below, 180 left,
        // 270 above, normalised into 0..360.
        float anchorAngle = (float) ((Math.Atan2((double) (anchor.Y - center.Y), (double) (anchor.X - center.X)) * 180.0) / 3.1415926535897931);
        if(anchorAngle < 0f)
        {
            anchorAngle += 360f;
        }
        if(anchorAngle < 0f)
        {
            anchorAngle += 360f;
        }
        float x = Math.Min(bounds.Width, bounds.Height);
        x /= 20f;
        x = 0f;
        float num6 = sideAngle / 3f;
        float num7 = num6 + (num6 * 2f);
        // For a square the sectors run 15..45 RightSide2, then 30 degrees each for BottomSide2, 1
        // and 0, LeftSide2, 1 and 0, and TopSide0, 1 and 2, then 315..345 RightSide0; an anchor
        // straight below (90) gives BottomSide1.
        if((anchorAngle > num6) && (anchorAngle <= num7))
        {
            edgePoint = new PointF(bounds.Right + x, bounds.Top + (bounds.Height / 2f));
            return AnchorSide.RightSide2;
        }
        float num8 = num7;
        topAngle = (topAngle * 2f) / 3f;
        sideAngle = (sideAngle * 2f) / 3f;
        float sectorEnd = num8 + topAngle;
        if((anchorAngle > num8) && (anchorAngle <= sectorEnd))
        {
            edgePoint = new PointF(bounds.Left + (bounds.Width / 2f), bounds.Bottom + x);
            return AnchorSide.BottomSide2;
        }
        float num10 = sectorEnd;
        sectorEnd = num10 + topAngle;
        if((anchorAngle > num10) && (anchorAngle <= sectorEnd))
        {
            edgePoint = new PointF(bounds.Left + (bounds.Width / 2f), bounds.Bottom + x);
            return AnchorSide.BottomSide1;
        }
        float num11 = sectorEnd;
        sectorEnd = num11 + topAngle;
        if((anchorAngle > num11) && (anchorAngle <= sectorEnd))
        {
            edgePoint = new PointF(bounds.Left + (bounds.Width / 2f), bounds.Bottom + x);
            return AnchorSide.BottomSide0;
        }
        float num12 = sectorEnd;
        sectorEnd = num12 + sideAngle;
        if((anchorAngle > num12) && (anchorAngle <= sectorEnd))
        {
            edgePoint = new PointF(bounds.Left - x, bounds.Top + (bounds.Height / 2f));
            return AnchorSide.LeftSide2;
        }
        float num13 = sectorEnd;
        sectorEnd = num13 + sideAngle;
        if((anchorAngle > num13) && (anchorAngle <= sectorEnd))
        {
            edgePoint = new PointF(bounds.Left - x, bounds.Top + (bounds.Height / 2f));
            return AnchorSide.LeftSide1;
        }
        float num14 = sectorEnd;
        sectorEnd = num14 + sideAngle;
        if((anchorAngle > num14) && (anchorAngle <= sectorEnd))
        {
            edgePoint = new PointF(bounds.Left - x, bounds.Top + (bounds.Height / 2f));
            return AnchorSide.LeftSide0;
        }
        float num15 = sectorEnd;
        sectorEnd = num15 + topAngle;
        if((anchorAngle > num15) && (anchorAngle <= sectorEnd))
        {
            edgePoint = new PointF(bounds.Left + (bounds.Width / 2f), bounds.Top - x);
            return AnchorSide.TopSide0;
        }
        float num16 = sectorEnd;
        sectorEnd = num16 + topAngle;
        if((anchorAngle > num16) && (anchorAngle <= sectorEnd))
        {
            edgePoint = new PointF(bounds.Left + (bounds.Width / 2f), bounds.Top - x);
            return AnchorSide.TopSide1;
        }
        float num17 = sectorEnd;
        sectorEnd = num17 + topAngle;
        if((anchorAngle > num17) && (anchorAngle <= sectorEnd))
        {
            edgePoint = new PointF(bounds.Left + (bounds.Width / 2f), bounds.Top - x);
            return AnchorSide.TopSide2;
        }
        float num18 = sectorEnd;
        sectorEnd = num18 + sideAngle;
        if((anchorAngle > num18) && (anchorAngle <= sectorEnd))
        {
            edgePoint = new PointF(bounds.Right + x, bounds.Top + (bounds.Height / 2f));
            return AnchorSide.RightSide0;
        }
        // Whatever is left, within a third of the diagonal angle either side of 0 (345..360 or
        // 0..15 for a square), is RightSide1.
        edgePoint = new PointF(bounds.Right + x, bounds.Top + (bounds.Height / 2f));
        return AnchorSide.RightSide1;
    }
    /// <summary>
    /// The three values per side differ only in which third of that side faces the anchor; the edge
    /// helpers treat all three alike, and the notch position comes from the anchor itself.
    /// </summary>
    public enum AnchorSide
    {
        TopSide0,
        TopSide1,
        TopSide2,
        BottomSide0,
        BottomSide1,
        BottomSide2,
        LeftSide0,
        LeftSide1,
        LeftSide2,
        RightSide0,
        RightSide1,
        RightSide2
    }
}
