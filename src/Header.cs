/*
 * Draws a single-line heading strip: text at a left offset, with an optional dashed line near the
 * bottom. The control's height is held at the font height plus 12 px. Changing Text or Font, or
 * resizing, recomputes displayText, shortening it when it does not fit between leftOffset and
 * rightOffset. When the text was shortened, hovering shows the full Text in a tooltip.
 */
using Nevron.GraphicsCore;
using Nevron.UI;
using Nevron.UI.WinForm.Controls;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

public class Header : UserControl
{
    private string displayText;
    /// <summary>
    /// Set by UpdateDisplayText and read on hover to decide whether a tooltip is worth showing.
    /// </summary>
    private bool isTruncated;
    private NTooltipInfo tooltipInfo;
    public bool showBottomLine;
    public int leftOffset;
    public int rightOffset;
    private IContainer components;

    public override string Text
    {
        get
        {
            return base.Text;
        }
        // Every assignment re-measures and truncates the text and repaints at once, which includes
        // the empty string set in the constructor.
        set
        {
            base.Text = value;
            this.UpdateDisplayText();
            this.Refresh();
        }
    }

    public override Font Font
    {
        get
        {
            return base.Font;
        }
        set
        {
            base.Font = value;
            // Height follows the font: a 19 px font height gives a 31 px tall header.
            this.Height = this.Font.Height + 12;
            this.UpdateDisplayText();
            this.Refresh();
        }
    }

    public Header()
    {
        this.InitializeComponent();
        if (Localizer2.GetLanguage() == Localizer2.Languages.Chinese)
            this.Font = new Font(Localizer2.GetFontName(), Localizer2.GetUiFont().Size + 4f, FontStyle.Bold);
        else
            this.Font = new Font("Arial", 12f, FontStyle.Bold);
        this.ForeColor = Color.FromArgb(98, 98, 98);
        // Assigning Text here runs UpdateDisplayText, so displayText is initialised before the
        // first paint.
        this.Text = string.Empty;
        this.SetStyle(ControlStyles.SupportsTransparentBackColor, true);
        this.SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
        this.BackColor = Color.Transparent;
        this.leftOffset = 0;
        this.showBottomLine = true;
    }

    protected override void OnResize(EventArgs e)
    {
        base.OnResize(e);
        // Any resize snaps the height back to font height plus 12. Setting Height raises OnResize
        // again, but the heights then match, so it stops.
        int height = this.Font.Height + 12;
        if (this.Height != height)
            this.Height = height;
        this.UpdateDisplayText();
    }

    internal void UpdateDisplayText()
    {
        this.isTruncated = false;
        this.displayText = this.Text;
        // rightOffset is never set here and stays 0 unless outside code assigns it.
        int availableWidth = this.Width - this.leftOffset - this.rightOffset;
        Graphics graphics = AppHelpers.SharedGraphics();
        // If the measured text fits, displayText stays the full Text and isTruncated stays false.
        if ((double)graphics.MeasureString(this.displayText, this.Font).Width <= (double)availableWidth)
            return;
        this.displayText = Backstage.TruncateText(this.displayText, availableWidth, graphics, this.Font);
        this.isTruncated = true;
    }

    protected override void OnPaint(PaintEventArgs pevent)
    {
        Graphics graphics = pevent.Graphics;
        Pen pen = new Pen(NUIManager.Palette.Border);
        pen.DashStyle = DashStyle.Dash;
        pen.Width = 1f;
        int x = 0;
        // The dashed line runs the full width, 3 px above the bottom edge, under the text drawn at
        // Y 3.
        int lineY = this.Height - 3;
        if (this.showBottomLine)
            graphics.DrawLine(pen, x, lineY, this.Width, lineY);
        if (string.IsNullOrEmpty(this.displayText))
            return;
        SolidBrush solidBrush = new SolidBrush(this.ForeColor);
        int textX = x + this.leftOffset;
        graphics.DrawString(this.displayText, this.Font, (Brush)solidBrush, (float)textX, 3f);
        solidBrush.Dispose();
    }

    protected override void OnMouseHover(EventArgs e)
    {
        base.OnMouseHover(e);
        // No tooltip is shown for text that fits, or while a tooltip request for this control is
        // already pending.
        if (!this.isTruncated || NTooltipController.Instance.HasRequest((Control)this))
            return;
        if (this.tooltipInfo == null)
        {
            // The tooltip info is created once and reused. Only its content is refreshed on each
            // hover, so it always shows the current Text.
            this.tooltipInfo = new NTooltipInfo();
            this.tooltipInfo.InitialDelay = 100;
        }
        this.tooltipInfo.ContentText = this.Text;
        NTooltipController.Instance.Display((Control)this, this.tooltipInfo);
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing && this.components != null)
            this.components.Dispose();
        base.Dispose(disposing);
    }

    private void InitializeComponent()
    {
        this.SuspendLayout();
        this.AutoScaleDimensions = new System.Drawing.SizeF(6f, 13f);
        this.AutoScaleMode = AutoScaleMode.Font;
        this.Name = "Header";
        this.Size = new System.Drawing.Size(441, 57);
        this.ResumeLayout(false);
    }
}
