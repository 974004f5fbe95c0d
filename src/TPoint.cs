/*
 * A borderless, transparent user control that paints a downward-pointing triangle with a vertical
 * gradient whose colours show a three-valued state. IsHighlighted takes precedence and uses the
 * palette's highlight colours. A disabled control is light gray; otherwise Positive draws green,
 * Negative red, and Neutral the palette's control colours. Drawing happens in OnPaintBackground,
 * which OnPaint calls again after the base paint.
 */
using Nevron.UI.WinForm.Controls;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

public class TPoint : UserControl
{
    // Nested Types
    public enum IndicatorState
    {
        Neutral = 0,
        Positive = 1,
        Negative = 2
    }

    // Fields
    internal bool IsHighlighted;

    private IContainer components;

    // Properties
    public IndicatorState State { get; set; }

    // Methods
    public TPoint()
    {
        this.ConfigureStyles();
        this.ApplyTransparentBackground();
        this.State = IndicatorState.Neutral;
    }

    /// <summary>
    /// Double buffering with all painting in WM_PAINT avoids flicker, and ResizeRedraw repaints the
    /// triangle at each new size. SupportsTransparentBackColor must be set before
    /// ApplyTransparentBackground can make BackColor transparent.
    /// </summary>
    private void ConfigureStyles()
    {
        base.SetStyle(ControlStyles.DoubleBuffer, true);
        base.SetStyle(ControlStyles.UserPaint, true);
        base.SetStyle(ControlStyles.AllPaintingInWmPaint, true);
        base.SetStyle(ControlStyles.OptimizedDoubleBuffer, true);
        base.SetStyle(ControlStyles.ResizeRedraw, true);
        base.SetStyle(ControlStyles.SupportsTransparentBackColor, true);
    }

    private void ApplyTransparentBackground()
    {
        base.SuspendLayout();
        base.BackColor = Color.Transparent;
        this.BorderStyle = BorderStyle.None;
        base.ResumeLayout(false);
    }

    protected override void OnPaint(PaintEventArgs pevent)
    {
        base.OnPaint(pevent);
        this.OnPaintBackground(pevent);
    }

    protected override void OnPaintBackground(PaintEventArgs pevent)
    {
        base.OnPaintBackground(pevent);
        try
        {
            Rectangle clientRectangle = this.ClientRectangle;
            Graphics graphics = pevent.Graphics;
            graphics.SmoothingMode = SmoothingMode.AntiAlias;
            // The corners are the top-left (1,1), the top-right one pixel in from the width, and
            // the bottom middle, with the first repeated to close the outline. For the 19 by 28
            // size in InitializeComponent, that gives (1,1), (17,1) and (9,27).
            Point[] points = new Point[4];
            int x = 1;
            int y = 1;
            points[0] = new Point(1, 1);
            x = this.ClientRectangle.Width - 2;
            points[1] = new Point(x, 1);
            x = this.ClientRectangle.Width / 2;
            y = this.ClientRectangle.Height - 1;
            points[2] = new Point(x, y);
            points[3] = new Point(1, 1);
            // The 90-degree gradient runs from top to bottom over the whole client rectangle,
            // light colour first and dark last; the pen and brush are disposed after each paint.
            using (Pen pen = new Pen(NUIManager.Palette.ControlBorder))
            using (LinearGradientBrush brush = this.IsHighlighted ? new LinearGradientBrush(clientRectangle, NUIManager.Palette.HighlightLight, NUIManager.Palette.HighlightDark, 90) : new LinearGradientBrush(clientRectangle, (this.Enabled ? (this.State == IndicatorState.Positive ? Color.FromArgb(211, 249, 188) : (this.State == IndicatorState.Negative ? Color.FromArgb(255, 163, 177) : NUIManager.Palette.ControlLight)) : Color.LightGray), (this.Enabled ? (this.State == IndicatorState.Positive ? Color.FromArgb(34, 177, 76) : (this.State == IndicatorState.Negative ? Color.FromArgb(153, 0, 48) : NUIManager.Palette.ControlDark)) : Color.LightGray), 90))
            {
                graphics.FillPolygon(brush, points);
                graphics.DrawPolygon(pen, points);
            }
        }
        catch (Exception exception)
        {
            // Painting errors are written to the console instead of propagating.
            Console.Write(exception.ToString());
        }
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing && (this.components != null))
        {
            this.components.Dispose();
        }
        base.Dispose(disposing);
    }

    private void InitializeComponent()
    {
        base.SuspendLayout();
        this.AutoScaleMode = AutoScaleMode.Inherit;
        this.BackColor = Color.Transparent;
        this.Cursor = Cursors.Default;
        this.Name = "TPoint";
        base.Size = new Size(0x13, 0x1c);
        base.ResumeLayout(false);
    }
}
