/*
 * Overlay box for one profile label, linked to its LabelLayout and keyed by caption plus priority.
 * PositionLabel sizes the box and keeps it inside the drawing area, building an HTML layout when
 * the text contains HTML tags, which DrawLabel then paints. Dragging stores the new location in
 * the source under the canvas range key, which TryRestoreLocation reads back, and both
 * UpdateNormalized and EndDrag reapply the canvas style.
 */
using System;

internal class LabelOverlay : SelectionBox
{
    private LabelLayout source;
    private string labelText;
    private int index;
    private System.Drawing.PointF primaryAnchor;
    private System.Drawing.PointF secondaryAnchor;
    private bool isStyled;
    public bool isDirty;
    public bool isPinned;

    [System.Runtime.CompilerServices.SpecialName]
    public string GetKey()
    {
        return GetSource().Caption + GetSource().Priority.ToString();
    }

    [System.Runtime.CompilerServices.SpecialName]
    public LabelLayout GetSource()
    {
        return this.source;
    }

    [System.Runtime.CompilerServices.SpecialName]
    private void SetSource(LabelLayout value)
    {
        this.source = value;
    }

    [System.Runtime.CompilerServices.SpecialName]
    public string GetLabelText()
    {
        return this.labelText;
    }

    [System.Runtime.CompilerServices.SpecialName]
    private void SetLabelText(string value)
    {
        this.labelText = value;
    }

    [System.Runtime.CompilerServices.SpecialName]
    public int GetIndex()
    {
        return this.index;
    }

    [System.Runtime.CompilerServices.SpecialName]
    private void SetIndex(int value)
    {
        this.index = value;
    }

    [System.Runtime.CompilerServices.SpecialName]
    public System.Drawing.PointF GetAnchorLocation()
    {
        // The secondary anchor is returned once the box top is greater than its Y: top 120 against
        // secondary Y 100 picks it, while top 80 returns the primary.
        if (this.GetBounds().Top > this.secondaryAnchor.Y)
        {
            return this.secondaryAnchor;
        }
        return this.primaryAnchor;
    }

    [System.Runtime.CompilerServices.SpecialName]
    public bool IsStyled()
    {
        return this.isStyled;
    }

    [System.Runtime.CompilerServices.SpecialName]
    private void SetStyled(bool value)
    {
        this.isStyled = value;
    }

    [System.Runtime.CompilerServices.SpecialName]
    public bool IsDirtyOrPinned()
    {
        return this.isDirty || this.isPinned;
    }

    private HtmlLabelLayout htmlLayout;

    [System.Runtime.CompilerServices.SpecialName]
    public bool HasLabelLayout() { return htmlLayout != null; }

    [System.Runtime.CompilerServices.SpecialName]
    public bool IsIndexValid()
    {
        var styles = AppContext.MainForm.HydraulicPanel.GetStyles();
        if (this.GetIndex() >= 0 && this.GetIndex() < styles.Length)
        {
            return true;
        }

        return false;
    }

    [System.Runtime.CompilerServices.SpecialName]
    internal int GetLabelCount()
    {
        return this.htmlLayout.Runs.Count;
    }

    [System.Runtime.CompilerServices.SpecialName]
    public string GetLabelAt(int position)
    {
        // An out-of-range position gives an empty string, and an in-range run gives its trimmed
        // text.
        if (position >= 0 && position < this.htmlLayout.Runs.Count)
        {
            return this.htmlLayout.Runs[position].Text?.Trim();
        }
        return string.Empty;
    }

    public LabelOverlay(ProfileRenderer canvas, LabelLayout layout, System.Drawing.PointF anchor, System.Drawing.PointF alternateAnchor)
        : base(canvas)
    {
        this.SetSource(layout);
        this.SetLabelText(layout.Tooltip);
        this.SetIndex(layout.Index);
        this.primaryAnchor = anchor;
        this.secondaryAnchor = alternateAnchor;
        this.isPinned = false;
        this.isDirty = false;
        // A tooltip text that contains an HTML tag sends PositionLabel down the HTML layout path.
        this.SetStyled(AppHelpers.ContainsHtmlTag(this.GetLabelText()));
    }

    /// <summary>
    /// Left empty so that no selection outline is drawn around the label.
    /// </summary>
    protected override void DrawOutline(System.Drawing.Graphics graphics, System.Drawing.RectangleF bounds)
    {
    }

    internal override void Refresh()
    {
        // Only labels with stored bounds are rewritten with left-aligned bounds; others stay
        // unchanged.
        if (this.GetCanvas().GetProfile().TryGetLabelBounds(this.GetKey(), out System.Drawing.RectangleF storedBounds))
        {
            System.Drawing.RectangleF alignedBounds = ComputeLeftAligned(storedBounds);
            this.GetCanvas().GetProfile().SetLabelBounds(GetKey(), alignedBounds);
        }
    }

    internal void DrawLabel(System.Drawing.Graphics graphics)
    {
        // Needs htmlLayout from an earlier PositionLabel call on a styled label.
        System.Drawing.RectangleF bounds = this.GetBounds();
        this.htmlLayout.Canvas.SetGraphics(graphics);
        this.htmlLayout.Draw(bounds, 0.0, new System.Drawing.Point(0, 0), 0, TatukGIS.NDK.TGIS_Color.Black);
    }

    internal void PositionLabel(System.Drawing.Graphics graphics, System.Drawing.Font font, System.Drawing.Color color, float x, float y, float height, bool compact, float size, System.Drawing.Rectangle area)
    {
        // Padding is two sevenths of size, so a size of 7 gives 2.
        float padding = ((size * 2.0f) / 7f);
        System.Drawing.RectangleF bounds;
        if (this.IsStyled())
        {
            GisDrawingContext context = new GisDrawingContext(graphics, font, color);
            // The HTML text wraps within a third of the area's width and height.
            this.htmlLayout = new HtmlLabelLayout(context, this.GetLabelText(), TatukGIS.NDK.TGIS_LabelAlignment.LeftJustify, area.Width / 3, area.Height / 3);
            bounds = this.htmlLayout.Layout(padding * 2.0f, padding);
        }
        else
        {
            System.Drawing.SizeF textSize = graphics.MeasureString(this.GetLabelText(), font);
            bounds = new System.Drawing.RectangleF(x, y, textSize.Width + padding, height);
            // Compact mode or an invalid style index keeps the caller's height; otherwise the
            // height is the text height plus two paddings.
            if (!compact && this.IsIndexValid())
            {
                bounds = new System.Drawing.RectangleF(x, y, textSize.Width + padding, textSize.Height + padding + padding);
            }
        }

        if (bounds.Right > area.Right)
        {
            // Overflow on the right shifts the box left with two extra paddings: area right 500,
            // width 80 and padding 2 give X 416.
            bounds.X = (area.Right - bounds.Width) - padding - padding;
        }
        if (bounds.Bottom > area.Bottom)
        {
            bounds.Y = area.Bottom - bounds.Height;
        }

        // Final clamps keep the left and top edges inside the area even when the box is larger
        // than it.
        bounds.X = Math.Max(bounds.X, area.X);
        bounds.Y = Math.Max(bounds.Y, area.Y);
        this.SetBounds(bounds);
    }

    protected override void UpdateNormalized()
    {
        base.UpdateNormalized();
        this.GetCanvas().ApplyStyle(this);
    }

    internal override System.Windows.Forms.Cursor GetCursorFor(System.Drawing.Point point, System.Windows.Forms.Cursor cursor)
    {
        // Always sets the const_0 handle and returns the given cursor unchanged.
        this.SetActiveHandle(HandleKind.const_0);
        return cursor;
    }

    public override void EndDrag(System.Drawing.Point point)
    {
        base.EndDrag(point);
        this.GetCanvas().ApplyStyle(this);
        // The location is stored per canvas range key, so each range keeps its own dragged
        // position.
        this.GetSource().LabelPositions[this.GetCanvas().GetRangeKey()] = this.GetBounds().Location;
    }

    internal bool TryRestoreLocation(string key)
    {
        // Returns false when there is no source, no position map or no entry for the key, leaving
        // the position unchanged.
        if (this.GetSource() != null && this.GetSource().LabelPositions != null)
        {
            if (this.GetSource().LabelPositions.TryGetValue(key, out System.Drawing.PointF location))
            {
                SetPosition(location.X, location.Y, false);
                return true;
            }

            return false;
        }

        return false;
    }
}
