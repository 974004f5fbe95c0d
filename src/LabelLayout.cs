/*
 * Holds one map label's data (caption, shape id, font name, priority, text parts and bounds) and
 * answers hit tests against the stored bounds. AllocateParts resets Bounds to empty, so
 * IsNearLabel and ContainsPoint both return false until SetBounds gives the label a rectangle. The
 * two draw methods fill and outline a rectangle with palette colors. BuildLabelText reads a shape
 * field and passes it through GisExpandLabel when it contains braces.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using TatukGIS.NDK;
using Nevron.UI.WinForm.Controls;

public class LabelLayout {
    // Fields
    public string Caption;
    public long ShapeId;
    public string FontName;
    public int Priority;
    public string[] Parts;
    public RectangleF Bounds;
    public string Tooltip;
    public RectangleF ExtentBounds;
    public int Index;

    internal virtual bool IsLabelHidden() { return false; }

    // Methods
    public void AllocateParts(int count) {
        // A count of zero or less leaves Parts null rather than an empty array.
        if (count > 0) Parts = new string[count];
        else Parts = null;
        Bounds = RectangleF.Empty;
    }

    public void SetBounds(float x, float y, float width, float height) {
        // Bounds is a struct field, so setting Location and Size here changes the stored rectangle
        // in place.
        Bounds.Location = new PointF(x, y);
        Bounds.Size = new SizeF(width, height);
    }

    public bool IsNearLabel(double x) {
        if (Bounds.IsEmpty) return false;
        // Only the horizontal axis is tested, with 2 units of slack on the left and 5 on the
        // right; for X=10 and Width=20 it is true for x from 8 to 35.
        if (Bounds.Location.X - 2f <= x) return x <= Bounds.Location.X + Bounds.Width + 5f;
        return false;
    }

    public bool ContainsPoint(PointF point) {
        if (Bounds.IsEmpty) return false;
        // RectangleF.Contains includes the left and top edges but excludes the right and bottom
        // edges.
        return Bounds.Contains(point);
    }

    /// <summary>
    /// Fills with a horizontal gradient (angle 0) from HighlightLight to HighlightDark, or with
    /// solid HighlightLight, then outlines with the caller's pen; the brush is disposed here, the
    /// pen is left to the caller.
    /// </summary>
    public void DrawHighlight(Graphics graphics, Pen pen, RectangleF rect, bool gradient) {
        LinearGradientBrush linearGradientBrush_ = null;
        SolidBrush solidBrush_;
        if (gradient) {
            linearGradientBrush_ = new LinearGradientBrush(rect, NUIManager.Palette.HighlightLight, NUIManager.Palette.HighlightDark, 0f);
            graphics.FillRectangle((Brush)linearGradientBrush_, rect);
            graphics.DrawRectangle(pen, rect.X, rect.Y, rect.Width, rect.Height);
            linearGradientBrush_.Dispose();
        }
        else {
            solidBrush_ = new SolidBrush(NUIManager.Palette.HighlightLight);
            graphics.FillRectangle((Brush)solidBrush_, rect);
            graphics.DrawRectangle(pen, rect.X, rect.Y, rect.Width, rect.Height);
            solidBrush_.Dispose();
        }
    }

    /// <summary>
    /// Matches DrawHighlight step for step but uses the palette's ControlLight and ControlDark
    /// colors.
    /// </summary>
    public void DrawControlFrame(Graphics graphics, Pen pen, RectangleF rect, bool gradient) {
        LinearGradientBrush linearGradientBrush_ = null;
        SolidBrush solidBrush_;
        if (gradient) {
            linearGradientBrush_ = new LinearGradientBrush(rect, NUIManager.Palette.ControlLight, NUIManager.Palette.ControlDark, 0f);
            graphics.FillRectangle((Brush)linearGradientBrush_, rect);
            graphics.DrawRectangle(pen, rect.X, rect.Y, rect.Width, rect.Height);
            linearGradientBrush_.Dispose();
        }
        else {
            solidBrush_ = new SolidBrush(NUIManager.Palette.ControlLight);
            graphics.FillRectangle((Brush)solidBrush_, rect);
            graphics.DrawRectangle(pen, rect.X, rect.Y, rect.Width, rect.Height);
            solidBrush_.Dispose();
        }
    } // End Sub

    internal string BuildLabelText(TGIS_Shape shape, string fieldName) {
        string str;
        if ((shape != null) && !string.IsNullOrEmpty(fieldName)) {
            str = AppHelpers.GetShapeFieldString(shape, fieldName);
            // Expansion is attempted only when the field text contains '{'; otherwise the raw
            // field string is returned.
            if (str.IndexOf('{') >= 0) {
                str = TatukGIS.NDK.__Global.GisExpandLabel(str, shape);
            }
            return str;
        }
        // A null shape or empty field name yields an empty string, not null.
        return string.Empty;
    } // End Function

    internal Dictionary<string, PointF> LabelPositions = new Dictionary<string, PointF>();
} // End Class
