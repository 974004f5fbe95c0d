/*
 * A WinForms decorator control that draws one of three arrow shapes for a breadcrumb bar and lays
 * a highlight gradient over itself while the cursor is on it. SetArrowKind stores the kind, sizes
 * the control and repaints it. OnPaint reads that kind and the live cursor position on every
 * paint. Mouse enter and leave refresh the parent so the hover state is drawn and cleared, and
 * OnResize keeps the height fixed at BreadCrumb.BarHeight.
 */
using Nevron.UI;
using Nevron.UI.WinForm.Controls;
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

public class BreadCrumbArrowDecorator : NDecorator
{
    // Fields
    private ConnectionType arrowKind;

    // Methods
    public ConnectionType GetArrowKind()
    {
        return this.arrowKind;
    }

    /// <summary>
    /// Value2 gets a width of 20 and every other kind gets 15, always at BreadCrumb.BarHeight with
    /// the stroke off. Refresh follows because OnPaint chooses the shape from arrowKind.
    /// </summary>
    public void SetArrowKind(ConnectionType kind)
    {
        this.arrowKind = kind;
        switch (this.arrowKind)
        {
            case ConnectionType.Value0:
            case ConnectionType.Value1:
                this.Size = new Size(15, BreadCrumb.BarHeight);
                base.StrokeInfo.Draw = false;
                break;

            case ConnectionType.Value2:
                this.Size = new Size(20, BreadCrumb.BarHeight);
                base.StrokeInfo.Draw = false;
                break;

            default:
                this.Size = new Size(15, BreadCrumb.BarHeight);
                base.StrokeInfo.Draw = false;
                break;
        }
        this.Refresh();
    }

    public BreadCrumbArrowDecorator()
    {
        // The base fill and stroke are switched off, so only the drawing in OnPaint shows.
        base.FillInfo.GradientStyle = GradientStyle.Rectangular;
        base.FillInfo.Draw = false;
        base.StrokeInfo.Draw = false;
        this.Height = BreadCrumb.BarHeight;
    }

    protected override void OnMouseEnter(EventArgs e)
    {
        base.OnMouseEnter(e);
        // Parent.Refresh invalidates the parent and its children, so this control repaints as well
        // and picks up the hover state.
        if (this.Parent != null)
        {
            this.Parent.Refresh();
        }
    }

    protected override void OnMouseLeave(EventArgs e)
    {
        base.OnMouseLeave(e);
        if (this.Parent != null)
        {
            this.Parent.Refresh();
        }
    }

    protected override void OnPaint(PaintEventArgs e)
    {
        base.OnPaint(e);
        Graphics graphics = e.Graphics;
        Pen pen = new Pen(NUIManager.Palette.ControlBorder);
        // Hover is judged from the cursor position at paint time rather than from enter and leave
        // flags.
        Point point = this.PointToClient(Control.MousePosition);
        Rectangle rectangle = this.ClientRectangle;
        // These are the bounds for the arrow glyphs: one pixel narrower, then shrunk by 1 on each
        // side. A 15 by H client area becomes x=1, y=1, width 12, height H-2.
        rectangle.Width--;
        rectangle.Inflate(-1, -1);
        graphics.SmoothingMode = SmoothingMode.HighQuality;
        if (this.ClientRectangle.Contains(point))
        {
            SolidBrush brush = new SolidBrush(NUIManager.Palette.HighlightLight);
            graphics.FillRectangle(brush, this.ClientRectangle);
            // The lower-half band blends from HighlightDark to HighlightLight at 90 degrees. With
            // a height of 24, num is 12, so the band starts at y=11 and is 12 tall.
            int num = this.Height / 2;
            Rectangle rectangle2 = new Rectangle(0, num - 1, this.Width, num);
            LinearGradientBrush brush2 = new LinearGradientBrush(rectangle2, NUIManager.Palette.HighlightDark, NUIManager.Palette.HighlightLight, 90f);
            graphics.FillRectangle(brush2, rectangle2);
        }
        switch (this.arrowKind)
        {
            case ConnectionType.Value1:
            {
                Rectangle rect = CommandToolbarRenderer.GetNarrowArrowBounds(rectangle);
                NUIRenderer.DrawArrow(graphics, rect, Direction.Left, NUIManager.Palette.ControlText, true);
                break;
            }
            case ConnectionType.Value2:
            {
                // Value2 outlines the top, right and bottom edges, and adds the left edge only on
                // hover.
                graphics.DrawLine(pen, new Point(0, 0), new Point(this.Width - 1, 0));
                graphics.DrawLine(pen, new Point(this.Width - 1, 0), new Point(this.Width - 1, this.Height - 1));
                graphics.DrawLine(pen, new Point(0, this.Height - 1), new Point(this.Width - 1, this.Height - 1));
                if (this.ClientRectangle.Contains(point))
                {
                    graphics.DrawLine(pen, new Point(0, 1), new Point(0, this.Height - 2));
                }
                Rectangle rectangle4 = CommandToolbarRenderer.GetWideArrowBounds(rectangle);
                NUIRenderer.DrawArrow(graphics, rectangle4, Direction.Right, NUIManager.Palette.ControlText, true);
                break;
            }
            case ConnectionType.Value0:
            {
                // Value0 draws the top and bottom edges, and adds both side edges on hover. It
                // then switches to ControlText and draws two chevrons at fixed coordinates centred
                // on y=10, with their tips at x=3 and x=7.
                graphics.DrawLine(pen, new Point(0, 0), new Point(this.Width - 1, 0));
                graphics.DrawLine(pen, new Point(0, this.Height - 1), new Point(this.Width - 1, this.Height - 1));
                if (this.ClientRectangle.Contains(point))
                {
                    graphics.DrawLine(pen, new Point(0, 1), new Point(0, this.Height - 2));
                    graphics.DrawLine(pen, new Point(this.Width - 1, 1), new Point(this.Width - 1, this.Height - 2));
                }
                pen = new Pen(NUIManager.Palette.ControlText);
                graphics.DrawLine(pen, new Point(3, 10), new Point(6, 8));
                graphics.DrawLine(pen, new Point(3, 10), new Point(6, 12));
                graphics.DrawLine(pen, new Point(7, 10), new Point(10, 8));
                graphics.DrawLine(pen, new Point(7, 10), new Point(10, 12));
                break;
            }
        }
    }

    protected override void OnResize(EventArgs e)
    {
        base.OnResize(e);
        // The check skips setting the height when it already equals BarHeight, which avoids
        // another resize.
        if (this.Height != BreadCrumb.BarHeight)
        {
            this.Height = BreadCrumb.BarHeight;
        }
    }
}
