/*
 * Fills and lays out the section gallery (gclass201_0) and the option panels of the layer
 * properties control, based on the sections of gclass259_0. RefreshClassGallery clears the gallery
 * and calls UpdateLayout. It then adds one item per style section, or a single item for a pixel
 * layer, selects one and sizes the items to the gallery width. UpdateLayout works out a target
 * width from screen limits, the owner's offset and the longest query. Only when that width differs
 * from the current one by more than 10 pixels does it hand it to ApplyWidth, which pushes it
 * outward and then calls LayoutControls. LayoutControls also runs on every size change and places
 * panels, mode buttons and separators from right to left. RefreshControlStates picks which
 * controls show for the layer kind and loads the selected section into the editors.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Runtime.CompilerServices;
using System.Web;
using System.Windows.Forms;
using Microsoft.VisualBasic;
using Microsoft.VisualBasic.CompilerServices;
using Nevron.GraphicsCore;
using Nevron.Presentation;
using TatukGIS.NDK;
using Nevron.UI;
using Nevron.UI.WinForm.Controls;

public partial class BaseLayerProperties : UserControl
{
    private void RefreshClassGallery()
    {
        this.gclass201_0.Items.Clear();
        // UpdateLayout runs while the gallery is still empty, so its row-count check sees no
        // items; the item width is set again below once the items exist.
        this.UpdateLayout();
        // num first holds the index of the item to select, which defaults to 0, and is later
        // reused as the item width.
        int num = 0;
        if (this.gclass259_0.IsVector)
        {
            // French uses a literal caption, and every other language takes localized string 1687.
            if (Localizer2.GetLanguage() == Localizer2.Languages.French)
            {
                this.headerCommand.Properties.Text = "Classes";
            }
            else
            {
                this.headerCommand.Properties.Text = Localizer2.GetLocalizedString("1687");
            }
            // With no section styles, nothing is added or selected and only the header text
            // changes.
            if (this.gclass259_0.SectionStyles.Count > 0)
            {
                for (int i = 0; i < this.gclass259_0.SectionStyles.Count; i++)
                {
                    NGalleryItem galleryItem;
                    this.CreateSectionItem(this.gclass259_0.SectionStyles[i], out galleryItem);
                    this.gclass201_0.Items.Add(galleryItem);
                    // The match uses reference equality against gclass260_0. If several sections
                    // match, the last one wins; if none does, index 0 stays selected.
                    if ((object)this.gclass259_0.SectionStyles[i] == (object)this.gclass259_0.gclass260_0)
                    {
                        num = i;
                    }
                }
                this.gclass201_0.DeselectAll();
                this.gclass201_0.Items[num].Selected = true;
                // Item width is the gallery width minus 2, with 18 more reserved when the items
                // outnumber the rows that fit. Example: a gallery 300 by 200 with item height 40
                // fits 5 rows, so 6 items give 300 - 2 - 18 = 280.
                num = this.gclass201_0.Width - 2;
                int visibleRows = this.gclass201_0.Height / this.gclass201_0.ItemSize.Height;
                if (this.gclass201_0.Items.Count > visibleRows)
                {
                    num -= 18;
                }
                this.gclass201_0.ItemSize = new NSize(num, this.galleryItemHeight);
                return;
            }
        }
        else if (this.gclass259_0.IsPixelLayer)
        {
            // A pixel layer gets exactly one item, built from tgis_ParamsSectionPixel_0 and
            // selected at index 0, with no 18-pixel reserve. A layer that is neither vector nor
            // pixel leaves the gallery empty.
            this.headerCommand.Properties.Text = Localizer2.GetLocalizedString("8619");
            NGalleryItem galleryItem;
            this.CreateSectionPixelItem(this.gclass259_0.tgis_ParamsSectionPixel_0, out galleryItem);
            this.gclass201_0.Items.Add(galleryItem);
            this.gclass201_0.DeselectAll();
            num = 0;
            this.gclass201_0.Items[num].Selected = true;
            num = this.gclass201_0.Width - 2;
            this.gclass201_0.ItemSize = new NSize(num, this.galleryItemHeight);
        }
    }

    /// <summary>
    /// When showSections is true, each option panel follows its mode button, and btnQuery drives
    /// both the query and scale panels while the DEM checkboxes hide. When false, HideAllPanels
    /// runs but the scale panel and DEM checkboxes are shown.
    /// </summary>
    private void SetSectionVisibility(bool showSections)
    {
        this.barCommands.Visible = showSections;
        if (showSections)
        {
            this.pnlQuery.Visible = (this.pnlScale.Visible = this.btnQuery.Checked);
            this.pnlPoint.Visible = this.btnPoint.Checked;
            this.pnlLine.Visible = this.btnLine.Checked;
            this.pnlPolygon.Visible = this.btnPolygon.Checked;
            this.pnlLabel.Visible = this.btnLabel.Checked;
            this.pnlChart.Visible = this.btnChart.Checked;
            this.chkDEMShadow.Visible = false;
            this.chkDEMAntialiasing.Visible = false;
        }
        else
        {
            this.HideAllPanels();
            this.chkDEMShadow.Visible = true;
            this.chkDEMAntialiasing.Visible = true;
            this.pnlScale.Visible = true;
        }
        foreach (NCheckBox ncheckBox2 in this.modeCheckBoxes)
        {
            ncheckBox2.Visible = showSections;
        }
        // Both separators copy btnQuery's visibility. This is read after the loop, so it reflects
        // any change the loop made to btnQuery.
        this.lineBorder.Visible = (this.lineLight.Visible = this.btnQuery.Visible);
    }

    private void UpdateLayout()
    {
        // The upper bound starts at 1088 scaled pixels and is later capped at 80% of the working
        // area width and at the screen width.
        int maxWidth = AppHelpers.ScaleHorizontal(1088);
        if (this.gclass259_0 == null)
        {
            return;
        }
        int minWidth;
        // The minimum is 568 scaled pixels without an owner and 733 with one.
        if (this.owner == null)
        {
            minWidth = AppHelpers.ScaleHorizontal(568);
        }
        else
        {
            minWidth = AppHelpers.ScaleHorizontal(733);
        }
        // baseWidth is taken before minWidth can grow. It is the fixed part added to the measured
        // content width below.
        int baseWidth = minWidth - 158;
        int workAreaLimit = (int)Math.Floor((double)Screen.GetWorkingArea(this).Width * 0.8);
        if (maxWidth > workAreaLimit)
        {
            maxWidth = workAreaLimit;
        }
        int requiredWidth;
        if (this.owner != null)
        {
            requiredWidth = this.owner.GetPanelLeftOffset();
        }
        else
        {
            requiredWidth = 0;
        }
        // Sums the owner's panel offset, the wizard bar, the command bar and the query panel plus
        // gaps of 12, 6, 18 and 12. Example: offset 0, bars 100 and 150, query panel 300 gives
        // 598, which raises a minimum of 568.
        requiredWidth = requiredWidth + 12 + this.wizardBar.Width + 6 + this.barCommands.Width + 18 + this.pnlQuery.Width + 12;
        if (minWidth < requiredWidth)
        {
            minWidth = requiredWidth;
        }
        Rectangle bounds = Screen.GetBounds(this);
        if (maxWidth > bounds.Width)
        {
            maxWidth = bounds.Width;
        }
        // The longest query is chosen by character count, not measured width. Null or empty
        // queries are skipped, and with none the measured text is empty.
        string longestQuery = string.Empty;
        for (int i = 0; i < this.gclass259_0.SectionStyles.Count; i++)
        {
            if (!string.IsNullOrEmpty(this.gclass259_0.SectionStyles[i].Query) && this.gclass259_0.SectionStyles[i].Query.Length > longestQuery.Length)
            {
                longestQuery = this.gclass259_0.SectionStyles[i].Query;
            }
        }
        int targetWidth = AppHelpers.MeasureTextWidth(longestQuery, this.gclass201_0.Font);
        // Content is the wider of the measured query and both bars plus 18; baseWidth and 6 are
        // then added. Example: text 200, bars 100 + 150 + 18 = 268, baseWidth 410 gives 684.
        targetWidth = Math.Max(targetWidth, this.wizardBar.Width + this.barCommands.Width + 18);
        targetWidth = baseWidth + targetWidth + 6;
        int visibleRows = this.gclass201_0.Height / this.gclass201_0.ItemSize.Height;
        if (this.gclass201_0.Items.Count > visibleRows)
        {
            targetWidth += 18;
        }
        // A target below the minimum becomes minWidth + 2. The maximum cap is applied last, so it
        // wins when maxWidth is smaller than minWidth.
        if (targetWidth < minWidth)
        {
            targetWidth = minWidth + 2;
        }
        if (targetWidth > maxWidth)
        {
            targetWidth = maxWidth;
        }
        int widthDelta;
        // The target is compared with the parent's width when there is a parent, otherwise with
        // this control. Differences of 10 pixels or less leave the size untouched.
        if (this.Parent != null)
        {
            widthDelta = targetWidth - this.Parent.Width;
        }
        else
        {
            widthDelta = targetWidth - this.Width;
        }
        if (widthDelta < 0)
        {
            widthDelta = -widthDelta;
        }
        if (widthDelta > 10)
        {
            this.ApplyWidth(targetWidth);
        }
    }

    /// <summary>
    /// The width is pushed outward first and pnlMain is then matched to this control's resulting
    /// width, so LayoutControls measures the updated sizes.
    /// </summary>
    private void ApplyWidth(int width)
    {
        this.PropagateWidth(width);
        if (this.pnlMain.Width != base.Width)
        {
            this.pnlMain.Width = base.Width;
        }
        this.LayoutControls();
    }

    protected override void OnSizeChanged(EventArgs e)
    {
        // The base call raises SizeChanged before the children are repositioned for the new width.
        base.OnSizeChanged(e);
        this.LayoutControls();
    }

    private void LayoutControls()
    {
        // Nothing is laid out while line1 is null.
        if (this.line1 == null)
        {
            return;
        }
        // Layout uses the narrower of pnlMain and this control. The panels' left edge is 4 pixels
        // in from the right minus the query panel width. Example: 800 wide with a 300 panel gives
        // 496.
        int panelWidth = Math.Min(this.pnlMain.Width, base.Width);
        int queryLeft = panelWidth - 4 - this.pnlQuery.Width;
        Panel panel = this.pnlQuery;
        Panel panel2 = this.pnlLabel;
        Panel panel3 = this.pnlChart;
        Panel panel4 = this.pnlPoint;
        Panel panel5 = this.pnlLine;
        Panel panel6 = this.pnlPolygon;
        int x = queryLeft;
        Point location = this.pnlLabel.Location;
        Point point;
        // All six option panels get the same X and pnlLabel's Y, so they overlap and visibility
        // decides which one shows. pnlScale keeps its own Y.
        Point point2 = point = new Point(x, location.Y);
        panel6.Location = point;
        Point location2;
        panel2.Location = location2 = (panel3.Location = (panel4.Location = (panel5.Location = point)));
        panel.Location = location2;
        Panel panel7 = this.pnlScale;
        int x2 = queryLeft;
        location2 = this.pnlScale.Location;
        panel7.Location = new Point(x2, location2.Y);
        // line1 sits ChartSizeScale pixels left of the panels, and barCommands is placed to end
        // exactly at line1.
        queryLeft -= BaseLayerProperties.ChartSizeScale;
        SeparatorLine separator = this.line1;
        int x3 = queryLeft;
        location2 = this.line1.Location;
        separator.Location = new Point(x3, location2.Y);
        StyledToolbar toolbar = this.barCommands;
        int x4 = queryLeft - this.barCommands.Width;
        location2 = this.barCommands.Location;
        toolbar.Location = new Point(x4, location2.Y);
        Rectangle bounds = this.line1.Bounds;
        // The first mode button starts right of line1, offset by half of what lineBorder's width
        // leaves after six slots of button width plus 1. This centres six such slots; each later
        // button starts 1 pixel after the previous one.
        queryLeft = bounds.Right + (this.lineBorder.Width - (1 + this.btnQuery.Width) * 6) / 2;
        NCheckBox ncheckBox = this.btnQuery;
        int x5 = queryLeft;
        location2 = this.btnQuery.Location;
        ncheckBox.Location = new Point(x5, location2.Y);
        queryLeft = queryLeft + 1 + this.btnQuery.Width;
        NCheckBox ncheckBox2 = this.btnPoint;
        int x6 = queryLeft;
        location2 = this.btnPoint.Location;
        ncheckBox2.Location = new Point(x6, location2.Y);
        queryLeft = queryLeft + 1 + this.btnPoint.Width;
        NCheckBox ncheckBox3 = this.btnLine;
        int x7 = queryLeft;
        location2 = this.btnLine.Location;
        ncheckBox3.Location = new Point(x7, location2.Y);
        queryLeft = queryLeft + 1 + this.btnLine.Width;
        NCheckBox ncheckBox4 = this.btnPolygon;
        int x8 = queryLeft;
        location2 = this.btnPolygon.Location;
        ncheckBox4.Location = new Point(x8, location2.Y);
        queryLeft = queryLeft + 1 + this.btnPolygon.Width;
        NCheckBox ncheckBox5 = this.btnLabel;
        int x9 = queryLeft;
        location2 = this.btnLabel.Location;
        ncheckBox5.Location = new Point(x9, location2.Y);
        queryLeft = queryLeft + 1 + this.btnChart.Width;
        NCheckBox ncheckBox6 = this.btnChart;
        int x10 = queryLeft;
        location2 = this.btnChart.Location;
        ncheckBox6.Location = new Point(x10, location2.Y);
        GalleryDragPanel gallery = this.gclass201_0;
        location2 = this.line1.Location;
        // The gallery stretches from its own left edge to 2 pixels left of line1.
        int galleryRight = location2.X - 2;
        location2 = this.gclass201_0.Location;
        gallery.Width = galleryRight - location2.X;
        location2 = this.chkVisible.Location;
        int y = location2.X;
        location2 = this.pnlQuery.Location;
        // Both DEM checkboxes share an X equal to chkVisible's X added to pnlQuery's X.
        queryLeft = y + location2.X;
        NCheckBox ncheckBox7 = this.chkDEMShadow;
        int x11 = queryLeft;
        location2 = this.chkDEMShadow.Location;
        ncheckBox7.Location = new Point(x11, location2.Y);
        NCheckBox ncheckBox8 = this.chkDEMAntialiasing;
        int x12 = queryLeft;
        location2 = this.chkDEMAntialiasing.Location;
        ncheckBox8.Location = new Point(x12, location2.Y);
        // Item width follows the same rule as in RefreshClassGallery, now using the gallery width
        // just set.
        int height = this.gclass201_0.Width - 2;
        if (this.gclass201_0.Items.Count > this.gclass201_0.Height / this.gclass201_0.ItemSize.Height)
        {
            height -= 18;
        }
        this.gclass201_0.ItemSize = new NSize(height, this.galleryItemHeight);
        Label label = this.lblSection;
        location2 = this.line1.Location;
        // lblSection is centred in the span from line1 to the right edge. Example: width 800,
        // line1 at 480, label 100 gives offset 110 and X 590.
        int sectionOffset = (panelWidth - location2.X - this.lblSection.Width) / 2;
        location2 = this.line1.Location;
        int x13 = sectionOffset + location2.X;
        location2 = this.lblSection.Location;
        label.Location = new Point(x13, location2.Y);
        bounds = this.line1.Bounds;
        queryLeft = bounds.Right;
        // lineBorder runs from line1's right edge to 2 pixels past pnlLabel's right edge.
        SeparatorLine separator2 = this.lineBorder;
        int x14 = queryLeft;
        location2 = this.lineBorder.Location;
        separator2.Location = new Point(x14, location2.Y);
        SeparatorLine separator3 = this.lineBorder;
        bounds = this.pnlLabel.Bounds;
        separator3.Width = bounds.Right - queryLeft + 2;
        // lineLight moves under the first checked mode checkbox. If none is checked, queryLeft
        // still holds line1's right edge and the line goes there.
        foreach (NCheckBox modeCheckBox in this.modeCheckBoxes)
        {
            if (modeCheckBox.Checked)
            {
                NCheckBox checkbox = modeCheckBox;
                location2 = checkbox.Location;
                queryLeft = location2.X;
                break;
            }
        }
        SeparatorLine separator4 = this.lineLight;
        int x15 = queryLeft + 1;
        bounds = this.btnQuery.Bounds;
        separator4.Location = new Point(x15, bounds.Bottom - 1);
        this.lineLight.Width = this.btnQuery.Width - 2;
        NCheckBox ncheckBox10 = this.chkSelectAll;
        location2 = this.chkSelectAll.Location;
        int x16 = location2.X;
        int height2 = this.pnlMain.Height;
        location2 = this.chkSelectAll.Location;
        // chkSelectAll keeps its X and sits above pnlMain's bottom by its own height plus a gap
        // equal to its X.
        ncheckBox10.Location = new Point(x16, height2 - location2.X - this.chkSelectAll.Height);
    }

    private void PropagateWidth(int width)
    {
        // animateProperties takes precedence, and the owner is not told when it is set. With
        // neither set, the width goes nowhere.
        if (this.animateProperties != null)
        {
            this.animateProperties.ResizeLayout(width);
            return;
        }
        if (this.owner != null)
        {
            this.owner.SetPanelWidth(width);
        }
    }

    private void CreateSectionPixelItem(TGIS_ParamsSectionPixel pixelSection, out NGalleryItem galleryItem)
    {
        // The pixel item has no image. Its text is localized string 7979 formatted with an empty
        // query, and the pixel section is kept in the label's Tag.
        galleryItem = new NGalleryItem();
        NLabelElement label = galleryItem.Label;
        label.ImageSize = new NSize(BaseLayerProperties.IconSize, BaseLayerProperties.IconSize);
        label.ContentAlign = ContentAlignment.MiddleCenter;
        label.TreatAsOneEntity = false;
        label.ImageAlign = ContentAlignment.MiddleLeft;
        label.TextAlign = ContentAlignment.MiddleLeft;
        string labelText = Localizer2.GetLocalizedString("7979");
        label.Text = toolsBrowser.FormatToolLabel(labelText, string.Empty);
        label.Tag = pixelSection;
    }

    private void CreateSectionItem(StyleSection section, out NGalleryItem galleryItem)
    {
        // Section items are TableGalleryItem with an IconSize square swatch and the section in
        // Tag. RefreshControlStates casts the first selected item's Tag back to StyleSection.
        galleryItem = new TableGalleryItem(false);
        NLabelElement nlabelElement = galleryItem.Label;
        nlabelElement.ImageSize = new NSize(BaseLayerProperties.IconSize, BaseLayerProperties.IconSize);
        nlabelElement.Image = this.RenderSectionIcon(section, BaseLayerProperties.IconSize, BaseLayerProperties.IconSize, 0, true);
        nlabelElement.ContentAlign = ContentAlignment.MiddleCenter;
        nlabelElement.TreatAsOneEntity = false;
        nlabelElement.ImageAlign = ContentAlignment.MiddleLeft;
        nlabelElement.TextAlign = ContentAlignment.MiddleLeft;
        nlabelElement.Text = this.BuildSectionText(section);
        nlabelElement.Tag = section;
    }

    /// <summary>
    /// The returned bitmap goes to the caller. rightInset narrows the drawn area from the right,
    /// and drawBorder adds an outline before the fill.
    /// </summary>
    private Image RenderSectionIcon(StyleSection section, int width, int height, int rightInset, bool drawBorder)
    {
        Bitmap bitmap = new Bitmap(width, height);
        Pen pen = new Pen(NUIManager.Palette.Border);
        Graphics graphics = Graphics.FromImage(bitmap);
        // The rectangle is one pixel smaller than the bitmap because a GDI+ outline covers Width +
        // 1 pixels.
        Rectangle rectangle = new Rectangle(0, 0, bitmap.Width - 1 - rightInset, bitmap.Height - 1);
        if (drawBorder)
        {
            graphics.DrawRectangle(pen, rectangle);
            // Shrinking by 2 and then growing by 1 leaves a 1-pixel gap inside the border.
            // Example: for 16x16, 0,0,15,15 becomes 2,2,12,12, filling pixels 2 to 13.
            rectangle.Inflate(-2, -2);
            rectangle.Width++;
            rectangle.Height++;
        }
        if (section.HasZones)
        {
            // Zoned sections get two horizontal gradients: the left half runs from StartColorEx to
            // StartColor, and the right half from EndColorEx to EndColor. The right half takes any
            // odd pixel, so width 13 splits 6 and 7.
            int halfWidth = rectangle.Width / 2;
            int fullWidth = rectangle.Width;
            rectangle.Width = halfWidth;
            LinearGradientBrush linearGradientBrush = new LinearGradientBrush(rectangle, ConversionExtensions.ToDrawingColor(section.Render.StartColorEx), ConversionExtensions.ToDrawingColor(section.Render.StartColor), 0.0f);
            graphics.FillRectangle(linearGradientBrush, rectangle);
            rectangle.X += halfWidth;
            rectangle.Width = fullWidth - halfWidth;
            linearGradientBrush = new LinearGradientBrush(rectangle, ConversionExtensions.ToDrawingColor(section.Render.EndColorEx), ConversionExtensions.ToDrawingColor(section.Render.EndColor), 0.0f);
            graphics.FillRectangle(linearGradientBrush, rectangle);
        }
        else if (section.IsRendered)
        {
            LinearGradientBrush linearGradientBrush = new LinearGradientBrush(rectangle, ConversionExtensions.ToDrawingColor(section.Render.StartColor), ConversionExtensions.ToDrawingColor(section.Render.EndColor), 0.0f);
            graphics.FillRectangle(linearGradientBrush, rectangle);
        }
        else
        {
            // Unrendered sections get a solid fill: area color for polygon layers, line color for
            // arc layers, marker color otherwise.
            Color color;
            if (this.gclass259_0.tgis_ShapeType_0 == TGIS_ShapeType.Polygon)
            {
                color = ConversionExtensions.ToDrawingColor(section.Area.Color);
            }
            else if (this.gclass259_0.tgis_ShapeType_0 == TGIS_ShapeType.Arc)
            {
                color = ConversionExtensions.ToDrawingColor(section.Line.Color);
            }
            else
            {
                color = ConversionExtensions.ToDrawingColor(section.Marker.Color);
            }
            SolidBrush solidBrush = new SolidBrush(color);
            graphics.FillRectangle(solidBrush, rectangle);
        }
        pen.Dispose();
        return bitmap;
    }

    private string BuildSectionText(StyleSection section)
    {
        // Text width is the gallery width minus 2, minus 18 when a vector layer has more sections
        // than galleryVisibleRows, then minus the icon and 18. Example: 300 wide with icon 16 and
        // few sections gives 264.
        int textWidth = this.gclass201_0.Width - 2;
        if (this.gclass259_0.IsVector && this.gclass259_0.SectionStyles.Count > this.galleryVisibleRows)
        {
            textWidth -= 18;
        }
        textWidth = textWidth - BaseLayerProperties.IconSize - 18;
        Graphics graphics = Graphics.FromHwnd(this.Handle);
        string legend = section.Legend;
        // A section with neither legend nor query shows CaptionText() as is. Otherwise the legend,
        // even if empty, and any non-empty query are truncated with an ellipsis and HTML-encoded
        // before FormatToolLabel joins them.
        if (string.IsNullOrEmpty(legend) && string.IsNullOrEmpty(section.Query))
        {
            legend = this.CaptionText();
        }
        else
        {
            legend = HttpUtility.HtmlEncode(AppHelpers.TruncateWithEllipsis(legend, textWidth, this.gclass201_0.Font));
        }
        string query = section.Query;
        if (!string.IsNullOrEmpty(query))
        {
            query = HttpUtility.HtmlEncode(AppHelpers.TruncateWithEllipsis(query, textWidth, this.gclass201_0.Font));
        }
        return toolsBrowser.FormatToolLabel(legend, query);
    }

    private void RefreshControlStates()
    {
        if (this.gclass259_0 == null)
        {
            return;
        }
        // Section controls show only for vector layers. Point mode needs point or multipoint
        // support, line needs arc and polygon needs polygon, and EnforceShapeSelection may then
        // switch the checked mode.
        this.SetSectionVisibility(this.gclass259_0.IsVector);
        this.btnPoint.Enabled = (this.gclass259_0.SupportsShapeType(TGIS_ShapeType.Point) || this.gclass259_0.SupportsShapeType(TGIS_ShapeType.MultiPoint));
        this.btnLine.Enabled = this.gclass259_0.SupportsShapeType(TGIS_ShapeType.Arc);
        this.btnPolygon.Enabled = this.gclass259_0.SupportsShapeType(TGIS_ShapeType.Polygon);
        this.EnforceShapeSelection();
        // With nothing selected, every mode panel is disabled. A layer that is neither vector nor
        // pixel also gets pnlPixel shown and its transparent zones loaded.
        if (this.gclass201_0.SelectedItems == null || this.gclass201_0.SelectedItems.Length == 0)
        {
            foreach (Panel panel in this.modePanels)
            {
                panel.Enabled = false;
            }
            if (!this.gclass259_0.IsVector && !this.gclass259_0.IsPixelLayer)
            {
                this.pnlPixel.Enabled = true;
                this.pnlPixel.Visible = true;
                this.LoadTransparentZones();
            }
            return;
        }
        foreach (Panel panel2 in this.modePanels)
        {
            panel2.Enabled = true;
        }
        // The query and legend editors are enabled only for exactly one selected item.
        this.SetEditorsEnabled(this.gclass201_0.SelectedItems.Length);
        if (this.gclass259_0.IsPixelLayer)
        {
            // A pixel layer reads its shadow, antialias and scale values from
            // tgis_ParamsSectionPixel_0, not from the selected item, and then hides pnlPixel.
            this.chkDEMShadow.Checked = this.gclass259_0.tgis_ParamsSectionPixel_0.Pixel.GridShadow;
            this.chkDEMAntialiasing.Checked = this.gclass259_0.tgis_ParamsSectionPixel_0.Pixel.Antialias;
            if (this.gclass259_0.tgis_ParamsSectionPixel_0.MinScale > 0.0)
            {
                this.txtMinScale.Text = this.FormatScaleRatio(this.gclass259_0.tgis_ParamsSectionPixel_0.MinScale);
            }
            else
            {
                this.txtMinScale.Text = string.Empty;
            }
            if (this.gclass259_0.tgis_ParamsSectionPixel_0.MaxScale < 1E+200)
            {
                this.txtMaxScale.Text = this.FormatScaleRatio(this.gclass259_0.tgis_ParamsSectionPixel_0.MaxScale);
            }
            else
            {
                this.txtMaxScale.Text = string.Empty;
            }
            this.pnlPixel.Visible = false;
            return;
        }
        // With several items selected, only the first one's section is loaded. It is also handed
        // to the three color buttons.
        StyleSection section = (StyleSection)this.gclass201_0.SelectedItems[0].Label.Tag;
        this.btnSubColor.styleSection = (this.btnPointColor.styleSection = (this.btnLineColor.styleSection = section));
        this.LoadSectionParams(section);
        // Each shape-specific loader runs only when the layer supports that shape; label and chart
        // settings always load.
        if (this.gclass259_0.SupportsShapeType(TGIS_ShapeType.Arc))
        {
            this.LoadLineParams(section);
        }
        if (this.gclass259_0.SupportsShapeType(TGIS_ShapeType.MultiPoint) || this.gclass259_0.SupportsShapeType(TGIS_ShapeType.Point))
        {
            this.LoadPointSettings(section);
        }
        if (this.gclass259_0.SupportsShapeType(TGIS_ShapeType.Polygon))
        {
            this.LoadAreaSettings(section);
        }
        this.LoadLabelSettings(section);
        this.LoadChartState(section);
    }

    /// <summary>
    /// For vector layers only: if a mode button for a shape other than the layer's type is checked,
    /// that type's click handler is called. Query, label and chart modes and other shape types are
    /// left alone.
    /// </summary>
    private void EnforceShapeSelection()
    {
        if (this.gclass259_0 == null || !this.gclass259_0.IsVector)
        {
            return;
        }
        switch (this.gclass259_0.tgis_ShapeType_0)
        {
            case TGIS_ShapeType.Arc:
                if (this.btnPoint.Checked || this.btnPolygon.Checked)
                {
                    this.btnLine_Click(this.btnLine, null);
                }
                break;
            case TGIS_ShapeType.Point:
            case TGIS_ShapeType.MultiPoint:
                if (this.btnLine.Checked || this.btnPolygon.Checked)
                {
                    this.btnPoint_Click(this.btnPoint, null);
                }
                break;
            case TGIS_ShapeType.Polygon:
                if (this.btnPoint.Checked || this.btnLine.Checked)
                {
                    this.btnPolygon_Click(this.btnPolygon, null);
                }
                break;
        }
    }

    private void SetEditorsEnabled(int selectedCount)
    {
        // Zero selected items and more than one both disable the editors.
        bool enabled = selectedCount == 1;
        this.queryTextHelper.SetCommandsEnabled(enabled);
        this.txtQuery.Enabled = enabled;
        this.lblQuery.Enabled = enabled;
        this.txtLegend.Enabled = enabled;
        this.lblLegend.Enabled = enabled;
    }

    private void LoadSectionParams(StyleSection section)
    {
        this.txtQuery.Text = section.Query;
        this.txtLegend.Text = section.Legend;
        this.chkVisible.Checked = section.Visible;
        // A minimum of 0 or less and a maximum of 1E+200 or more are shown as empty text; other
        // values go through FormatScaleRatio.
        if (section.MinScale > 0.0)
        {
            this.txtMinScale.Text = this.FormatScaleRatio(section.MinScale);
        }
        else
        {
            this.txtMinScale.Text = string.Empty;
        }
        if (section.MaxScale < 1E+200)
        {
            this.txtMaxScale.Text = this.FormatScaleRatio(section.MaxScale);
            return;
        }
        this.txtMaxScale.Text = string.Empty;
    }

    private void GetLinkedLayerIndex(out bool isLinked, out int layerIndex)
    {
        // The outputs default to not linked and index 0. Only a layer that IsInView looks up its
        // index by name in mainForm.
        isLinked = false;
        layerIndex = 0;
        if (this.gclass259_0.IsInView)
        {
            layerIndex = this.mainForm.GetLayerNameIndex(this.gclass259_0.LayerName);
            isLinked = true;
        }
    }

    private void LoadLineParams(StyleSection section)
    {
        bool isLinked;
        int layerIndex;
        this.GetLinkedLayerIndex(out isLinked, out layerIndex);
        // Selects the first cmbLineStyle entry whose stored pen style equals the section's line
        // style; with no match, the selection is unchanged.
        for (int i = 0; i < this.cmbLineStyle.items.method_2(); i++)
        {
            TGIS_PenStyle penStyle = (TGIS_PenStyle)this.cmbLineStyle.items.method_10(i).object_0;
            if (section.Line.Style == penStyle)
            {
                this.cmbLineStyle.SelectedIndex(i);
                break;
            }
        }
        NRangeElement trackBar = this.barLineWidth.TrackBarElement;
        int width;
        // A width other than GIS_RENDER_SIZE comes from the section. A negative value becomes its
        // absolute value times ChartSizeScale, 0 becomes 1, and out-of-range values are clamped
        // and written back to the section.
        if (section.Line.Width != TGIS_Utils.GIS_RENDER_SIZE())
        {
            width = section.Line.Width;
            if (width < 0)
            {
                width = -width * BaseLayerProperties.ChartSizeScale;
            }
            else if (width == 0)
            {
                width = 1;
            }
            if (width > trackBar.Maximum)
            {
                width = trackBar.Maximum;
                section.Line.Width = width;
            }
            if (width < trackBar.Minimum)
            {
                width = trackBar.Minimum;
                section.Line.Width = width;
            }
        }
        else
        {
            // For GIS_RENDER_SIZE the width is the track bar minimum, or the linked map layer's
            // Size clamped to the range. The section itself is not changed.
            width = trackBar.Minimum;
            if (isLinked && this.mainForm.MapPanel.gclass259_0[layerIndex] != null)
            {
                width = this.mainForm.MapPanel.gclass259_0[layerIndex].Size;
                if (width < trackBar.Minimum)
                {
                    width = trackBar.Minimum;
                }
                if (width > trackBar.Maximum)
                {
                    width = trackBar.Maximum;
                }
            }
        }
        // Value is assigned only when it differs; otherwise SyncTrackBarToLayer is called directly
        // with the bar and lblLineWidthValue.
        if (trackBar.Value != width)
        {
            trackBar.Value = width;
        }
        else
        {
            this.SyncTrackBarToLayer(this.barLineWidth, this.lblLineWidthValue);
        }
        // The outline box is checked for any positive outline width.
        this.chkLineOutline.Checked = section.Line.OutlineWidth > 0;
        this.btnLineColor.SetSelectedColor(ConversionExtensions.ToDrawingColor(section.Line.Color));
        // When the line color counts as the map background color, the button shows the linked
        // layer's DisplayColor instead, provided that layer is linked and present.
        if (ConversionExtensions.IsMapBackgroundColor(section.Line.Color))
        {
            if (isLinked && this.mainForm.MapPanel.gclass259_0[layerIndex] != null)
            {
                this.btnLineColor.SetSelectedColor(this.mainForm.MapPanel.gclass259_0[layerIndex].DisplayColor);
            }
        }
    }
}
