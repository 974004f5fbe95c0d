/*
 * Shows the fields of one GIS shape, or the shared values of a layer's selected shapes, as rows of
 * a property grid, and draws a scaled preview of the shape under it. ShowShapeFields and
 * ShowSelectedShapes build the rows from the layer's fields and borrow read-only flags, editors
 * and choices from the rows that formMain's property builder makes. Edits come back through
 * OnSetShapeValue to formMain.UpdateShapeField and then MarkChanged. DrawPreview picks the
 * subcatchment, junction or outfall drawing by layer index and paints a fresh bitmap the size of
 * picArea, using the shared shownShape, unitsText and hitAreas. Static helpers set up
 * cross-section charts and thin profiles to a chart's width.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Gigasoft.ProEssentials;
using Nevron.UI.WinForm.Controls;
using TatukGIS.NDK;

namespace PCSWMM
{
    public partial class AttributesControl : UserControl, ITabHost
    {
        /// <summary>
        /// Draws the shown subcatchment as a box with the ratio of its Width to its Length.
        /// Dimension lines with rounded labels run along the top and the right side, the Imperv and
        /// ZeroImperv percentages are drawn as strips inside the box, and a legend goes below it.
        /// Exceptions are swallowed, so a failure leaves the bitmap as far as it was drawn.
        /// </summary>
        private void DrawSubcatchmentPreview()
        {
            float scale;
            Font font = propGrid.Font;
            SolidBrush perviousBrush = new SolidBrush(Color.FromArgb(153, 204, 51));
            SolidBrush imperviousBrush = new SolidBrush(Color.FromArgb(204, 204, 204));
            SolidBrush zeroImperviousBrush = new SolidBrush(Color.FromArgb(GrayValue, GrayValue, GrayValue));
            try
            {
                // Returns before any drawing, which leaves the previous background image in place,
                // unless the shape is on the layer at index 0 and a project is open.
                if (shownShape == null || formMain == null ||
                    formMain.GetLayerNameIndex(shownShape.Layer.Name) != 0 || formMain.GetProject() == null)
                {
                    return;
                }

                float width = AppHelpers.ParseFloatOrZero(AppHelpers.GetShapeFieldString(shownShape, "Width"));
                float imperv = AppHelpers.ParseFloatOrZero(AppHelpers.GetShapeFieldString(shownShape, "Imperv"));
                float zeroImperv = AppHelpers.ParseFloatOrZero(AppHelpers.GetShapeFieldString(shownShape, "ZeroImperv"));
                double roundedWidth = System.Math.Round(width, 1);
                // One legend row for the base fill, a second when Imperv is above 0, and a third
                // when ZeroImperv is also above 0. A ZeroImperv without an Imperv adds no row, in
                // line with the drawing, which ignores ZeroImperv when Imperv is 0.
                int legendRows = 1;
                if (imperv > 0f)
                {
                    legendRows = 2;
                    if (zeroImperv > 0f)
                    {
                        legendRows = 3;
                    }
                }

                float length;
                length = AppHelpers.ParseFloatOrZero(AppHelpers.GetShapeFieldString(shownShape, "Length"));
                double roundedLength = System.Math.Round(length, 1);
                picArea.Dock = DockStyle.Fill;
                picArea.Visible = true;
                // The bitmap is set as picArea's background before drawing and matches the
                // control's current size; with ImageLayout.None it is shown unscaled at the top
                // left.
                Image image = (picArea.BackgroundImage = new Bitmap(picArea.Width, picArea.Height));
                Graphics graphics = Graphics.FromImage(image);
                // Calculate dimensions of shape
                graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
                graphics.TextRenderingHint = System.Drawing.Text.TextRenderingHint.SystemDefault;
                SolidBrush backBrush = new SolidBrush(BackColor);
                graphics.FillRectangle(backBrush, 0, 0, picArea.Width, picArea.Height);
                // The box gets at most 68% of the picture in each direction, starting from a 10%
                // margin.
                scale = 0.68f;
                int top = (int)(picArea.Height * 0.1);
                int left = (int)(picArea.Width * 0.1);
                int areaWidth = (int)(picArea.Width * scale);
                int areaHeight = (int)(picArea.Height * scale);
                // Fitting, traced for a 200×150 picture, which gives areaWidth 136 and areaHeight
                // 102. With Width 100 and Length 50, scaledHeight is 68 < 102, so the box is
                // 136×68. With Width 50 and Length 100, scaledHeight is 272, so width becomes
                // 50·102/100 = 51 and length becomes 102, and the box is 51×102. Either way the
                // Width-to-Length ratio is kept inside the 68% area.
                int scaledHeight = (int)(length * areaWidth / width);
                if (scaledHeight < areaHeight)
                {
                    areaHeight = scaledHeight;
                }
                else
                {
                    width = width * areaHeight / length;
                    length = areaHeight;
                }

                areaWidth = (int)(width * areaHeight / length);
                // Centres the box horizontally in the 68% band and vertically in the middle 80%.
                // For the 136×68 box in 200×150, left stays 20 and top becomes 15 + (120 − 68)/2 =
                // 41, which the next check caps at 30.
                left = (int)(left + (picArea.Width * scale - areaWidth) / 2f);
                top = (int)(top + (picArea.Height * 0.8 - areaHeight) / 2.0);
                // Top never goes below 20% of the picture height, which keeps room under the box.
                if (top > picArea.Height * 0.2)
                {
                    top = (int)(picArea.Height * 0.2);
                }

                // Height the stacked legend needs: one font height per row plus 6-pixel gaps
                // above, between and below the rows. For example, 3 rows with a 13-pixel font take
                // 4·6 + 3·13 = 63 pixels.
                int span = (legendRows + 1) * 6 + legendRows * font.Height;
                bool verticalLegend = false;
                // The stacked legend is used when the height below the box, less the left margin,
                // can hold span. The box is then moved so that box and legend are centred together
                // vertically.
                if (picArea.Height - left - areaHeight >= span)
                {
                    verticalLegend = true;
                    top = (picArea.Height - areaHeight - span + 18) / 2;
                }

                Point point = new Point(left, top);
                Size size = new Size(areaWidth, areaHeight);
                Pen pen = new Pen(NUIManager.Palette.WindowText);

                // Display length and width of shape
                Brush textBrush = new SolidBrush(NUIManager.Palette.WindowText);
                // Width dimension: a horizontal line two tick lengths (12 pixels) above the box,
                // with end ticks and outward arrowheads, and the rounded Width with units centred
                // on it.
                left = point.X;
                int tick = 6;
                string widthLabel = roundedWidth.ToString() + " " + unitsText;
                span = (int)(graphics.MeasureString(widthLabel, font).Width + 0.5);
                bool labelAbove = false;
                // Only for boxes wider than 16 pixels: if the label plus 8 pixels on each side
                // does not fit in the box width, the label goes above the line instead of over it.
                // The box then loses one font height plus 6 pixels at its top to make room.
                if (span + 8 + 8 > size.Width && size.Width > 16)
                {
                    labelAbove = true;
                    size = new Size(size.Width, size.Height - font.Height - 6);
                    point = new Point(point.X, point.Y + font.Height + 6);
                }

                int lineX = left;
                int lineY = point.Y - tick - tick;
                // Boxes 16 pixels wide or less get no line, only the label.
                if (size.Width > 16)
                {
                    // Draw line to visually show width of shape
                    graphics.DrawLine(pen, lineX, lineY, lineX + size.Width, lineY);
                    graphics.DrawLine(pen, lineX, lineY - tick, lineX, lineY + tick);
                    DrawArrowLeft(graphics, new Point(lineX, lineY));
                    left += size.Width;
                    lineX = left;
                    graphics.DrawLine(pen, lineX, lineY - tick, lineX, lineY + tick);
                    DrawArrowRight(graphics, new Point(lineX, lineY));
                }
                // The label is centred on the box width whether it sits on the line or above it.
                left = point.X + (size.Width - span) / 2;
                if (labelAbove)
                {
                    top = lineY - tick - 6 - font.Height;
                }
                else
                {
                    top = lineY - font.Height / 2;
                }

                // The label is drawn on a background-coloured rectangle so the dimension line does
                // not run through the text.
                graphics.FillRectangle(backBrush, left, top, span, font.Height);
                graphics.DrawString(widthLabel, font, textBrush, new PointF(left + 1, top));
                // The length dimension sits right of the box at half the free width, but never
                // more than 20 pixels from it.
                left = (picArea.Width - point.X - size.Width) / 2;
                if (left > 20)
                {
                    left = 20;
                }

                // lineX keeps this position after the block, so the length label below centres on
                // it even when the line is not drawn.
                left = point.X + size.Width + left;
                top = point.Y;
                lineX = left;
                lineY = top;
                // The vertical line needs more than 18 pixels of box height; it spans the box with
                // ticks and arrowheads at both ends.
                if (size.Height > 18)
                {
                    // Draw line to visually show length of shape
                    graphics.DrawLine(pen, lineX, lineY, lineX, lineY + size.Height);
                    graphics.DrawLine(pen, lineX - tick, lineY, lineX + tick, lineY);
                    DrawArrowUp(graphics, new Point(lineX, lineY));
                    top += size.Height;
                    lineY = top;
                    graphics.DrawLine(pen, lineX - tick, lineY, lineX + tick, lineY);
                    DrawArrowDown(graphics, new Point(lineX, lineY));
                }

                top = point.Y + (size.Height - font.Height) / 2;
                widthLabel = roundedLength.ToString() + " " + unitsText;
                // Here span is half the label width, so the label centres on the line. It is then
                // pushed to at least 6 pixels right of the box so it never covers the box.
                span = (int)(graphics.MeasureString(widthLabel, font).Width / 2f + 0.5);
                left = lineX - span;
                if (left < point.X + size.Width + 6)
                {
                    left = point.X + size.Width + 6;
                }

                graphics.FillRectangle(backBrush, left, top, span * 2, font.Height);
                graphics.DrawString(widthLabel, font, textBrush, new PointF(left, top));
                Pen outlinePen = new Pen(Color.Black);
                // Order matters: the shadow comes first, then the base fill, then the strips, so
                // the outline drawn last sits on top of them all.
                DrawShadow(graphics, point.X, point.Y, size.Width, size.Height);
                graphics.FillRectangle(perviousBrush, point.X, point.Y, size.Width, size.Height);
                if (imperv > 0f)
                {
                    // The impervious strip takes Imperv percent of the box height, measured up
                    // from the bottom, and is at least 1 pixel. For example, 25 on a 68-pixel box
                    // gives 17 pixels.
                    areaHeight = (int)(size.Height * imperv / 100f);
                    if (areaHeight < 1)
                    {
                        areaHeight = 1;
                    }

                    left = point.X;
                    // The strip is anchored to the box bottom, and the zero-impervious part uses
                    // the same top and height.
                    top = point.Y + size.Height - areaHeight;
                    Rectangle rectangle = new Rectangle(left, top, size.Width, areaHeight);
                    graphics.FillRectangle(imperviousBrush, rectangle);
                    if (zeroImperv > 0f)
                    {
                        // The zero-impervious part takes ZeroImperv percent of the width at the
                        // right end of the impervious strip only, with a line marking its left
                        // edge. For example, 50 of 136 pixels gives 68.
                        areaWidth = (int)(size.Width * zeroImperv / 100f);
                        if (areaWidth < 1)
                        {
                            areaWidth = 1;
                        }

                        graphics.FillRectangle(zeroImperviousBrush, left + size.Width - areaWidth, top, areaWidth, areaHeight);
                        graphics.DrawLine(outlinePen, left + size.Width - areaWidth, top, left + size.Width - areaWidth, top + areaHeight);
                    }

                    // A black line marks the top of the impervious strip.
                    graphics.DrawLine(outlinePen, rectangle.Left, rectangle.Top, rectangle.Right, rectangle.Top);
                }

                graphics.DrawRectangle(outlinePen, point.X, point.Y, size.Width, size.Height);
                // Legend swatches are squares one font height on a side, each drawn with a shadow,
                // a fill, an outline and a localized label.
                int boxSize = font.Height;
                float legendWidth;
                // Stacked legend: centred on the measured width of localized text "7716" plus one
                // swatch, starting 6 pixels under the box. Rows are one font height plus 6 pixels
                // apart.
                if (verticalLegend)
                {
                    legendWidth = graphics.MeasureString(Localizer2.GetLocalizedString("7716"), font).Width + boxSize + 2f;
                    left = (int)((picArea.Width - legendWidth) / 2f);
                    if (left < 0)
                    {
                        left = 0;
                    }

                    top = point.Y + size.Height + 6;
                    span = font.Height + 6;
                    DrawShadow(graphics, left, top, boxSize, boxSize);
                    graphics.FillRectangle(perviousBrush, left, top, boxSize, boxSize);
                    graphics.DrawRectangle(outlinePen, left, top, boxSize, boxSize);
                    graphics.DrawString(Localizer2.GetLocalizedString("7717"), font, textBrush,
                        new PointF(left + boxSize + 10, top));
                    if (imperv > 0f)
                    {
                        top += span;
                        DrawShadow(graphics, left, top, boxSize, boxSize);
                        graphics.FillRectangle(imperviousBrush, left, top, boxSize, boxSize);
                        graphics.DrawRectangle(outlinePen, left, top, boxSize, boxSize);
                        graphics.DrawString(Localizer2.GetLocalizedString("7718"), font, textBrush,
                            new PointF(left + boxSize + 10, top));
                        top += span;
                        if (zeroImperv > 0f)
                        {
                            DrawShadow(graphics, left, top, boxSize, boxSize);
                            graphics.FillRectangle(zeroImperviousBrush, left, top, boxSize, boxSize);
                            graphics.DrawRectangle(outlinePen, left, top, boxSize, boxSize);
                            graphics.DrawString(Localizer2.GetLocalizedString("7716"), font, textBrush,
                                new PointF(left + boxSize + 10, top));
                        }
                    }
                }
                else
                {
                    // One-line legend: centred on the measured width of localized text "7719" plus
                    // three swatches with 6-pixel gaps. Each following swatch starts after the
                    // previous label's measured width plus one swatch and 6 pixels.
                    legendWidth = graphics.MeasureString(Localizer2.GetLocalizedString("7719"), font).Width + (boxSize + 6) * 3;
                    left = (int)((picArea.Width - legendWidth) / 2f);
                    // In French with all three parts shown, the line starts at most 6 pixels from
                    // the left edge.
                    if (imperv > 0f && zeroImperv > 0f && Localizer2.GetLanguage() == Localizer2.Languages.French)
                    {
                        left = System.Math.Min(left, 6);
                    }

                    if (left < 0)
                    {
                        left = 0;
                    }

                    // The legend line is centred vertically in the space between the box and the
                    // bottom of the picture.
                    span = picArea.Height - point.Y - size.Height;
                    top = point.Y + size.Height + (span - boxSize) / 2;
                    DrawShadow(graphics, left, top, boxSize, boxSize);
                    graphics.FillRectangle(perviousBrush, left, top, boxSize, boxSize);
                    graphics.DrawRectangle(outlinePen, left, top, boxSize, boxSize);
                    // The first label's text key depends on whether an impervious swatch follows
                    // it.
                    if (imperv > 0f)
                    {
                        widthLabel = Localizer2.GetLocalizedString("7720");
                    }
                    else
                    {
                        widthLabel = Localizer2.GetLocalizedString("7717");
                    }

                    legendWidth = graphics.MeasureString(widthLabel, font).Width;
                    graphics.DrawString(widthLabel, font, textBrush, new PointF(left + boxSize + 3, top));
                    if (imperv > 0f)
                    {
                        left += (int)(legendWidth + (boxSize + 6));
                        DrawShadow(graphics, left, top, boxSize, boxSize);
                        graphics.FillRectangle(imperviousBrush, left, top, boxSize, boxSize);
                        graphics.DrawRectangle(outlinePen, left, top, boxSize, boxSize);
                        widthLabel = Localizer2.GetLocalizedString("7721");
                        legendWidth = graphics.MeasureString(widthLabel, font).Width;
                        graphics.DrawString(widthLabel, font, textBrush, new PointF(left + boxSize + 3, top));
                        left += (int)(legendWidth + (boxSize + 6));
                        if (zeroImperv > 0f)
                        {
                            DrawShadow(graphics, left, top, boxSize, boxSize);
                            graphics.FillRectangle(zeroImperviousBrush, left, top, boxSize, boxSize);
                            graphics.DrawRectangle(outlinePen, left, top, boxSize, boxSize);
                            graphics.DrawString(Localizer2.GetLocalizedString("7722"), font, textBrush,
                                new PointF(left + boxSize + 3, top));
                        }
                    }
                }

                pen.Dispose();
                outlinePen.Dispose();
            }
            catch
            {
            }
            finally
            {
                // These brushes are created before the try, so they are released whether drawing
                // finishes, returns early or throws.
                perviousBrush.Dispose();
                imperviousBrush.Dispose();
                zeroImperviousBrush.Dispose();
            }
        }

        /// <summary>
        /// Draws the shown junction as a vertical cylinder scaled so its Depth fills 70% of the
        /// picture height. Rim and invert elevations go on the right, a depth dimension with
        /// arrowheads is drawn, and each connected conduit gets a stub, inflows on the left and
        /// outflows on the right. The rectangles of the arrows and the depth label are recorded in
        /// hitAreas. Errors are shown in a message box.
        /// </summary>
        private void DrawJunctionPreview()
        {
            Font font = propGrid.Font;
            // Added to each ratio that CalculateCurveRatio does return, so a ratio of 0 still
            // gives a stub slope of 0.1.
            float ratioOffset = 0.1f;
            try
            {
                // hitAreas is emptied first, so every early return leaves no hit areas behind.
                hitAreas.Clear();
                if (shownShape == null || formMain == null ||
                    formMain.GetLayerNameIndex(shownShape.Layer.Name) != 1 || formMain.GetProject() == null)
                {
                    return;
                }

                float invert = AppHelpers.ParseFloatOrZero(AppHelpers.GetShapeFieldString(shownShape, "InvertElev"));
                float depth = AppHelpers.ParseFloatOrZero(AppHelpers.GetShapeFieldString(shownShape, "Depth"));
                picArea.Dock = DockStyle.Fill;
                picArea.Visible = true;
                Image image = (picArea.BackgroundImage = new Bitmap(picArea.Width, picArea.Height));
                Graphics graphics = Graphics.FromImage(image);
                graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
                graphics.TextRenderingHint = System.Drawing.Text.TextRenderingHint.SystemDefault;
                SolidBrush backBrush = new SolidBrush(BackColor);
                graphics.FillRectangle(backBrush, 0, 0, picArea.Width, picArea.Height);

                int top = (int)(picArea.Height * 0.15);
                // Depth maps to 70% of the height, starting 15% down from the top; a
                // 200-pixel-high picture gives top 30 and height 140.
                float height = (int)(picArea.Height * 0.7);
                // With Depth 0 the scale below would divide by zero, so only the blank background
                // is drawn.
                if (depth == 0f)
                {
                    // Nothing to draw without a depth
                    return;
                }

                // Pixels per length unit; for example, 140 pixels for a Depth of 3.5 gives 40.
                float scale = height / depth;
                // The manhole is 1.3 length units wide before scaling. At 40 pixels per unit that
                // is 52 pixels, and it is never drawn narrower than 4 pixels.
                float manholeWidth = 1.3f;
                // With US units, convert the width from metres to feet
                if (formMain.GetProject().UnitSystem == FieldCatalog.TUnitSystem.US)
                {
                    manholeWidth *= 3.28084f;
                }

                manholeWidth *= scale;
                if (manholeWidth < 4f)
                {
                    manholeWidth = 4f;
                }

                SizeF manholeSize = new SizeF(manholeWidth, height);
                Pen pen = new Pen(NUIManager.Palette.WindowText);
                Brush textBrush = new SolidBrush(NUIManager.Palette.WindowText);
                float maxArrow = 0f;
                // The node is looked up by the shape's name; if the project has no such node, only
                // the blank background remains.
                string nodeName = shownShape == null ? null : ShapeExtensions.GetName(shownShape);
                TNode node = formMain.GetProject().GetNodeById(nodeName);
                if (node == null)
                {
                    return;
                }

                // For a node with no links, gclass34_0.PrepareProject is called before its links
                // are read.
                if (node.Links.Count == 0)
                {
                    formMain.gclass34_0.PrepareProject();
                }

                List<BarSegment> inflows = new List<BarSegment>();
                List<BarSegment> outflows = new List<BarSegment>();
                bool hasValidConduits = formMain.HasValidConduits();
                // Only conduits whose shape gclass27_0.method_64 finds get a stub; other link
                // types and unmatched IDs are skipped.
                for (int i = 0; i < node.Links.Count; i++)
                {
                    TLink link;
                    link = node.Links[i];
                    if (link.ObjType != ObjectType.Conduit)
                    {
                        continue;
                    }

                    TGIS_Shape shape = formMain.gclass27_0.method_64(link.ID);
                    if (shape == null)
                    {
                        continue;
                    }

                    // MakeEditable is called on the found shape before its section width and
                    // offsets are read.
                    shape = shape.MakeEditable();
                    // Stub thickness is the section width scaled like the depth, and is capped at
                    // the drawn depth.
                    float sectionWidth = (float)ShapeExtensions.GetSectionWidth(shape);
                    sectionWidth *= scale;
                    if (sectionWidth > height)
                    {
                        sectionWidth = height;
                    }

                    float barWidth = sectionWidth;
                    // The arrow size is an eighth of the stub width, at least 6. The largest one
                    // is tripled later and sets a minimum width for the drawn cylinder.
                    float arrow = barWidth / 8f;
                    if (arrow < 6f)
                    {
                        arrow = 6f;
                    }

                    if (arrow > maxArrow)
                    {
                        maxArrow = arrow;
                    }

                    float ratio = (float)formMain.CalculateCurveRatio(shape, null, hasValidConduits);
                    // A ratio of -999 from CalculateCurveRatio is drawn flat (0); any other ratio
                    // gets ratioOffset added.
                    if (ratio == -999f)
                    {
                        ratio = 0f;
                    }
                    else
                    {
                        ratio += ratioOffset;
                    }

                    float offset;
                    // A conduit whose Node2 matches this junction's name is an inflow and uses its
                    // OutOffset. Every other conduit is an outflow and uses its InOffset.
                    if (AppHelpers.EqualsIgnoreCaseTrimmed(link.Node2, nodeName))
                    {
                        offset = AppHelpers.ParseFloatOrZero(AppHelpers.GetShapeFieldString(shape, "OutOffset"));
                        // When HasValidConduits is false, the junction invert is subtracted from
                        // the offset before it is scaled to pixels.
                        if (!formMain.HasValidConduits())
                        {
                            offset -= invert;
                        }

                        offset *= scale;
                        // Each segment keeps the scaled width, the ratio, the pixel offset and the
                        // link ID used for its label.
                        inflows.Add(new BarSegment(barWidth, ratio, offset, link.ID));
                    }
                    else
                    {
                        offset = AppHelpers.ParseFloatOrZero(AppHelpers.GetShapeFieldString(shape, "InOffset"));
                        if (!formMain.HasValidConduits())
                        {
                            offset -= invert;
                        }

                        offset *= scale;
                        outflows.Add(new BarSegment(barWidth, ratio, offset, link.ID));
                    }
                }

                // Rim elevation is Invert + Depth, rounded to one decimal; units are added only
                // when the picture is wider than 175 pixels.
                string label = System.Math.Round(invert + depth, 1).ToString() ?? "";
                if (picArea.Width > 175)
                {
                    label = label + " " + unitsText;
                }

                SizeF textSize = graphics.MeasureString(label, font);
                float textX = picArea.Width - 6;
                // rimLabel keeps the label's left edge in X and its width in Y; the tick position
                // below reads X + Y/2 as the label's centre.
                PointF rimLabel = new PointF(textX - textSize.Width, textSize.Width);
                // The rim label sits just above the top of the cylinder and is clamped to the top
                // of the picture.
                float labelY = top - 3f - font.Height;
                if (labelY < 0f)
                {
                    labelY = 0f;
                }

                PointF labelPoint = new PointF(textX - textSize.Width, labelY);
                graphics.DrawString(label, font, textBrush, labelPoint);
                label = System.Math.Round(invert, 1).ToString() ?? "";
                if (picArea.Width > 175)
                {
                    label = label + " " + unitsText;
                }

                textSize = graphics.MeasureString(label, font);
                textX = picArea.Width - 6 - textSize.Width;
                graphics.DrawString(label, font, textBrush, new PointF(textX, top + height + 3f));
                // labelPoint is used the same way for the invert label: the left edge in X and the
                // width in Y.
                labelPoint = new PointF(textX, textSize.Width);
                // The drawn width is the larger of the manhole width and three times the biggest
                // arrow, but no more than 40% of the picture width.
                maxArrow *= 3f;
                float drawWidth = manholeSize.Width;
                if (maxArrow > drawWidth)
                {
                    drawWidth = maxArrow;
                }

                if (drawWidth > picArea.Width * 0.4f)
                {
                    drawWidth = picArea.Width * 0.4f;
                }

                // labelsLeft is the leftmost edge of the two elevation labels; the cylinder is
                // centred left of it and the outflow names end before it.
                float labelsLeft = rimLabel.X;
                if (labelPoint.X < labelsLeft)
                {
                    labelsLeft = labelPoint.X;
                }

                // The cylinder is centred in the space left of the elevation labels; for example,
                // labelsLeft 150 and drawWidth 52 give x 49.
                float manholeX = (labelsLeft - drawWidth) / 2f;
                PointF manholeOrigin = new PointF(manholeX, top);
                manholeSize = new SizeF(drawWidth, height);
                float bottom = top + height;
                // Stubs are half the drawn width long, at most 20 pixels.
                float stub = drawWidth / 2f;
                if (stub > 20f)
                {
                    stub = 20f;
                }

                // Inflow stubs end on the cylinder's left side, offset pixels above its bottom,
                // and reach stub pixels to the left, rising by SlopeRatio per pixel. A ratio of
                // 0.1 over 20 pixels starts 2 pixels higher. The label point is the stub's
                // midpoint.
                for (int i = 0; i < inflows.Count; i++)
                {
                    BarSegment segment = inflows[i];
                    segment.End.X = manholeX;
                    segment.End.Y = bottom - segment.Offset;
                    segment.Start.X = manholeX - stub;
                    segment.Start.Y = segment.End.Y - segment.SlopeRatio * stub;
                    segment.LabelPoint = new PointF((segment.Start.X + segment.End.X) / 2f,
                        (segment.Start.Y + segment.End.Y) / 2f);
                    inflows[i] = segment;
                }

                // Outflow stubs start on the right side 2 pixels below their offset and fall by
                // SlopeRatio per pixel going right.
                for (int i = 0; i < outflows.Count; i++)
                {
                    BarSegment segment = outflows[i];
                    segment.Start.X = manholeX + drawWidth;
                    segment.Start.Y = bottom - segment.Offset + 2f;
                    segment.End.X = manholeX + drawWidth + stub;
                    segment.End.Y = segment.Start.Y + segment.SlopeRatio * stub;
                    segment.LabelPoint = new PointF((segment.Start.X + segment.End.X) / 2f,
                        (segment.Start.Y + segment.End.Y) / 2f);
                    outflows[i] = segment;
                }

                // The depth dimension sits 14 pixels from the right edge, moved left to the centre
                // of either elevation label when that centre is further left.
                float tickWidth = 16f;
                float tickX = picArea.Width - 8 - 6;
                if (tickX > rimLabel.X + rimLabel.Y / 2f)
                {
                    tickX = rimLabel.X + rimLabel.Y / 2f;
                }

                if (tickX > labelPoint.X + labelPoint.Y / 2f)
                {
                    tickX = labelPoint.X + labelPoint.Y / 2f;
                }

                // Ticks 16 pixels wide mark the top and bottom of the cylinder, with a vertical
                // line between them and arrowheads at both ends.
                int y = (int)manholeOrigin.Y;
                int tickLeft = (int)(tickX - tickWidth / 2f);
                graphics.DrawLine(pen, tickLeft, y, tickLeft + (int)tickWidth, y);
                graphics.DrawLine(pen, tickLeft, y + (int)height, tickLeft + (int)tickWidth, y + (int)height);
                tickLeft += (int)(tickWidth / 2f);
                Point point = new Point(tickLeft, y);
                y += (int)height;
                Point point2 = new Point(tickLeft, y);
                graphics.DrawLine(pen, point, point2);
                DrawArrowUp(graphics, point);
                DrawArrowDown(graphics, point2);
                // store for hit testing
                RectangleF hitArea = new RectangleF(point.X - 3, point.Y, 6f, 8f);
                hitAreas.Add(hitArea);
                hitArea = new RectangleF(point2.X - 3, point2.Y - 8, 6f, 8f);
                hitAreas.Add(hitArea);
                label = System.Math.Round(depth, 1) + " " + unitsText;
                SizeF depthSize = graphics.MeasureString(label, font);
                // The depth label is right-aligned 3 pixels from the edge, unless that puts it
                // right of the position centred on the line, in which case it is centred on the
                // line. A background rectangle hides the line behind the text, and the label's
                // rectangle is also stored as a hit area.
                float depthX = picArea.Width - 3 - depthSize.Width;
                if (depthX > point.X - depthSize.Width / 2f)
                {
                    depthX = point.X - depthSize.Width / 2f + 1f;
                }

                labelPoint = new PointF(depthX, manholeOrigin.Y + (manholeSize.Height - font.Height) / 2f);
                graphics.FillRectangle(backBrush, depthX - 1f, labelPoint.Y - 1f, depthSize.Width + 2f, font.Height + 2);
                graphics.DrawString(label, font, textBrush, labelPoint);
                hitArea = new RectangleF(labelPoint.X, labelPoint.Y, depthSize.Width, font.Height);
                hitAreas.Add(hitArea);
                // Labels are spread before the stubs are drawn, since DrawPipeStubs places each
                // link name at the moved LabelPoint.Y.
                SpreadStubLabels(ref inflows);
                SpreadStubLabels(ref outflows);
                // body is in whole pixels, which truncates the floating position and size.
                Rectangle body = new Rectangle((int)manholeOrigin.X, (int)manholeOrigin.Y, (int)manholeSize.Width, (int)manholeSize.Height);
                pen.Color = Color.Gray;
                pen.Width = 1f;
                // Top cap: an ellipse as wide as the body and a quarter of that high, centred on
                // the body's top edge.
                Rectangle ellipse = new Rectangle(body.X, body.Y - body.Width / 8, body.Width,
                    body.Width / 4);
                // body.Height is raised to at least 1 only after the top ellipse is built, and
                // before the bottom ellipse uses it.
                if (body.Height < 1)
                {
                    body.Height = 1;
                }

                graphics.FillEllipse(Brushes.LightGray, ellipse);
                graphics.DrawEllipse(pen, ellipse);
                // The outline is made of the lower half of the top ellipse, the left side, the
                // lower half of a bottom ellipse shifted down by the body height, and the right
                // side. The full top cap stays visible above this cylinder body.
                System.Drawing.Drawing2D.GraphicsPath graphicsPath = new System.Drawing.Drawing2D.GraphicsPath();
                graphicsPath.StartFigure();
                graphicsPath.AddArc(ellipse, 0f, 180f);
                graphicsPath.AddLine(body.X, body.Y, body.X, body.Bottom);
                ellipse = new Rectangle(body.X, ellipse.Y + body.Height, ellipse.Width,
                    ellipse.Height);
                graphicsPath.AddArc(ellipse, 180f, -180f);
                graphicsPath.AddLine(body.Right, body.Bottom, body.Right, body.Top);
                graphicsPath.CloseFigure();
                System.Drawing.Drawing2D.LinearGradientBrush linearGradientBrush =
                    new System.Drawing.Drawing2D.LinearGradientBrush(new Point(ellipse.X, ellipse.Y),
                        new Point(ellipse.Right, ellipse.Y), Color.Gray, Color.White);
                // Horizontal grey-white-grey gradient with the highlight at 60% of the width.
                Color[] colors = new Color[] { Color.Gray, Color.White, Color.Gray };
                float[] positions = new float[] { 0f, 0.6f, 1f };
                System.Drawing.Drawing2D.ColorBlend colorBlend =
                    new System.Drawing.Drawing2D.ColorBlend { Colors = colors, Positions = positions };
                linearGradientBrush.InterpolationColors = colorBlend;
                graphics.FillPath(linearGradientBrush, graphicsPath);
                graphics.DrawPath(pen, graphicsPath);
                graphicsPath.Dispose();
                graphicsPath = null;
                // Stubs are drawn after the body so they lie over its outline.
                DrawPipeStubs(graphics, font, manholeOrigin, manholeSize, inflows, true, labelsLeft);
                DrawPipeStubs(graphics, font, manholeOrigin, manholeSize, outflows, false, labelsLeft);
                pen.Dispose();
                textBrush.Dispose();
            }
            catch (Exception ex)
            {
                // Errors are shown in a message box with the exception details.
                ShowPreviewError(AppHelpers.GetExceptionDetails(ex));
            }
        }

        /// <summary>
        /// Draws a tilted pipe end: a cylinder whose back end is shifted left and up at 10°, with
        /// an elliptical opening at the front tilted 10° about its bottom centre. The first text
        /// goes right of the opening, with a leader line when there is room. The second text is
        /// grey and goes left of the pipe or in the bottom-left corner.
        /// </summary>
        private void DrawOutfallGraphic(Graphics graphics, string volumeUnits, string depthUnits)
        {
            Font font = propGrid.Font;
            float pipeWidth;
            float pipeHeight;
            // The opening is 60% of the picture height high and half as wide, centred in the
            // picture.
            pipeHeight = picArea.Height * 0.6f;
            pipeWidth = pipeHeight / 2f;
            float left = (picArea.Width - pipeWidth) / 2f;
            float top = (picArea.Height - pipeHeight) / 2f;
            RectangleF outlet = new RectangleF(left, top, pipeWidth, pipeHeight);
            float rotation = 10f;
            // angle is rotation in radians, 10·π/180.
            double angle = 0.17453292519943295;
            // The back end is shifted left by half the left margin and up by dx·tan 10°, so the
            // pipe axis rises at 10°. For example, left 80 gives dx 40 and dy about 7.05.
            float dx = left / 2f;
            float dy = (float)(dx * System.Math.Tan(angle));
            RectangleF backEnd = new RectangleF(left - dx, top - dy, pipeWidth, pipeHeight);
            // Reused: dy is how far the top of an ellipse of height pipeHeight drops, and dx how
            // far it moves right, when the ellipse is tilted 10° about its bottom. For example,
            // pipeHeight 120 gives dy ≈ 1.82 and dx ≈ 20.84.
            dy = (float)(pipeHeight * System.Math.Cos(angle));
            dy = pipeHeight - dy;
            dx = (float)(pipeHeight * System.Math.Sin(angle));
            PointF topPoint = new PointF(backEnd.X + dx + outlet.Width / 2f, backEnd.Y + dy);
            System.Drawing.Drawing2D.GraphicsPath graphicsPath = new System.Drawing.Drawing2D.GraphicsPath();
            graphicsPath.StartFigure();
            System.Drawing.Drawing2D.GraphicsPath arcPath = new System.Drawing.Drawing2D.GraphicsPath();
            // Back outline: the left half of the back ellipse, from its top through its left side
            // to its bottom, rotated 10° about its bottom centre.
            arcPath.AddArc(backEnd, 270f, -180f);
            System.Drawing.Drawing2D.Matrix matrix = new System.Drawing.Drawing2D.Matrix();
            PointF pivot = new PointF(backEnd.X + outlet.Width / 2f, backEnd.Bottom);
            matrix.RotateAt(rotation, pivot);
            arcPath.Transform(matrix);
            graphicsPath.AddPath(arcPath, true);
            arcPath.Dispose();
            matrix.Dispose();
            // Straight lines then run from the back bottom to the front bottom, up to the tilted
            // front top, and back to the tilted back top, which closes the body.
            PointF position = new PointF(outlet.X + outlet.Width / 2f, outlet.Bottom);
            graphicsPath.AddLine(pivot, position);
            pivot = new PointF(position.X + dx, position.Y - pipeHeight + dy);
            graphicsPath.AddLine(position, pivot);
            graphicsPath.AddLine(pivot, topPoint);
            graphicsPath.CloseFigure();
            // The body gradient runs at 100° with the highlight 30% of the way across.
            System.Drawing.Drawing2D.LinearGradientBrush linearGradientBrush =
                new System.Drawing.Drawing2D.LinearGradientBrush(outlet, Color.Gray, Color.White, 100f);
            Color[] colors = new Color[]
            {
                Color.Gray, Color.White, Color.Gray
            };
            float[] positions = new float[]
            {
                0f, 0.3f, 1f
            };
            System.Drawing.Drawing2D.ColorBlend colorBlend =
                new System.Drawing.Drawing2D.ColorBlend { Colors = colors, Positions = positions };
            linearGradientBrush.InterpolationColors = colorBlend;
            graphics.FillPath(linearGradientBrush, graphicsPath);
            Pen pen = new Pen(Color.Gray, 1f);
            graphics.DrawPath(pen, graphicsPath);
            graphicsPath.Dispose();
            // The graphics transform is saved and restored in finally, so the rotation used for
            // the opening does not affect the texts drawn after it.
            System.Drawing.Drawing2D.Matrix transform = graphics.Transform;
            try
            {
                matrix = new System.Drawing.Drawing2D.Matrix();
                // The opening is the front rectangle, rotated 10° about its bottom centre like the
                // back outline.
                outlet = new RectangleF(left + pipeWidth - outlet.Width, top + pipeHeight - outlet.Height,
                    outlet.Width, outlet.Height);
                position = new PointF(left + pipeWidth - outlet.Width / 2f, top + pipeHeight);
                matrix.RotateAt(rotation, position);
                graphics.Transform = matrix;
                System.Drawing.Drawing2D.LinearGradientBrush openingBrush =
                    new System.Drawing.Drawing2D.LinearGradientBrush(outlet, Color.Black, Color.White, 45f);
                graphics.FillEllipse(openingBrush, outlet);
                graphics.DrawEllipse(pen, outlet);
                matrix.Dispose();
                matrix = null;
            }
            finally
            {
                graphics.Transform = transform;
            }

            float textWidth;
            // The first text sits level with the bottom of the opening. When the space right of
            // the opening holds the text plus 24 pixels, a leader line of dx + 12 pixels runs from
            // the opening and the text moves 18 pixels further right.
            if (!string.IsNullOrEmpty(volumeUnits))
            {
                textWidth = graphics.MeasureString(volumeUnits, font).Width + 24f;
                position = new PointF(outlet.Right + dx, outlet.Bottom - font.Height / 2);
                if (picArea.Width - outlet.Right - dx > textWidth)
                {
                    Point point = new Point((int)outlet.Right, (int)(outlet.Bottom + 0.5));
                    Point point2 = new Point((int)(outlet.Right + dx + 12f), point.Y);
                    graphics.DrawLine(pen, point, point2);
                    position = new PointF(position.X + 18f, position.Y);
                }

                graphics.DrawString(volumeUnits, font, Brushes.Black, position);
            }

            // The second text is centred in the margin left of the back end when it fits there;
            // otherwise it goes 6 pixels in from the bottom-left corner.
            if (!string.IsNullOrEmpty(depthUnits))
            {
                textWidth = graphics.MeasureString(depthUnits, font).Width;
                if (textWidth < backEnd.Left)
                {
                    position = new PointF((backEnd.Left - textWidth) / 2f,
                        backEnd.Top + (backEnd.Height - font.Height) / 2f);
                }
                else
                {
                    position = new PointF(6f, picArea.Height - 6 - font.Height);
                }

                graphics.DrawString(depthUnits, font, Brushes.Gray, position);
            }
        }

        /// <summary>
        /// Draws the shown outfall. The rounded invert with units is passed as the first text,
        /// placed by the opening. The name of the first link whose Node2 is the outfall is passed
        /// as the second text, placed beside the pipe. Without such a link the second text is left
        /// out. Errors are shown in a message box.
        /// </summary>
        private void DrawOutfallPreview()
        {
            try
            {
                hitAreas.Clear();
                if (shownShape == null || formMain == null ||
                    formMain.GetLayerNameIndex(shownShape.Layer.Name) != 2 || formMain.GetProject() == null)
                {
                    return;
                }

                picArea.Dock = DockStyle.Fill;
                picArea.Visible = true;
                Image image = (picArea.BackgroundImage = new Bitmap(picArea.Width, picArea.Height));
                Graphics graphics = Graphics.FromImage(image);
                graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
                graphics.TextRenderingHint = System.Drawing.Text.TextRenderingHint.SystemDefault;
                SolidBrush backBrush = new SolidBrush(BackColor);
                graphics.FillRectangle(backBrush, 0, 0, picArea.Width, picArea.Height);
                float invert = AppHelpers.ParseFloatOrZero(AppHelpers.GetShapeFieldString(shownShape, "InvertElev"));
                string invertLabel = System.Math.Round(invert, 1).ToString() ?? "";
                invertLabel = invertLabel + " " + unitsText;
                string nodeName = shownShape == null ? null : ShapeExtensions.GetName(shownShape);
                TNode node = formMain.GetProject().GetNodeById(nodeName);
                if (node == null)
                {
                    return;
                }

                if (node.Links.Count == 0)
                {
                    formMain.gclass34_0.PrepareProject();
                }

                // Find the outgoing link
                string linkName = null;
                for (int i = 0; i < node.Links.Count; i++)
                {
                    TLink link;
                    link = node.Links[i];
                    // Node2 is compared with the node ID by EqualsIgnoreCaseTrimmed, and the loop
                    // stops at the first match.
                    if (!AppHelpers.EqualsIgnoreCaseTrimmed(link.Node2, node.ID))
                    {
                        continue;
                    }

                    linkName = link.ID;
                    break;
                }

                // Display invert
                DrawOutfallGraphic(graphics, invertLabel, linkName);
                return;
            }
            catch (Exception ex)
            {
                ShowPreviewError(AppHelpers.GetExceptionDetails(ex));
            }
        }
    }

    /// <summary>
    /// The attribute panel: a property grid with the fields of the selected shape (or the common
    /// values of several selected shapes of one layer), and under it a preview drawing of the
    /// selected subcatchment, junction or outfall.
    /// </summary>
    public partial class AttributesControl
    {
        /// <summary>Grey level of the zero-impervious fill of the subcatchment preview.</summary>
        private const int GrayValue = 230;

        /// <summary>
        /// Set by SetMainForm; DrawPreview and OnSetShapeValue do nothing while it is null.
        /// </summary>
        private FormMain formMain;

        /// <summary>The single shape shown, or null.</summary>
        private TGIS_Shape shownShape;

        /// <summary>The layer whose selected shapes are shown together (ShowSelectedShapes), or null.</summary>
        private TGIS_LayerVector selectionLayer;

        /// <summary>The point-of-interest group shown, or null.</summary>
        private PoiLayerManager.PoiGroup poiGroup;

        internal ExtendedPropertyGrid propGrid;

        private PictureBox picArea;

        private SplitContainer splitContainer;

        /// <summary>Length units added to the dimension labels of the previews.</summary>
        private string unitsText = string.Empty;

        /// <summary>Hit areas of the junction preview's depth labels and arrows.</summary>
        private readonly List<RectangleF> hitAreas = new List<RectangleF>();

        private FormMain.ExportMode iconMode;

        public DraggableTab Tab { get; set; }

        /// <summary>
        /// The grid goes in Panel1 and the preview in Panel2 of a horizontally split container, so
        /// the preview sits under the grid; any resize of picArea redraws the preview.
        /// </summary>
        public AttributesControl()
        {
            this.propGrid = new ExtendedPropertyGrid();
            this.picArea = new PictureBox();
            this.splitContainer = new SplitContainer();
            this.splitContainer.Dock = DockStyle.Fill;
            this.splitContainer.Orientation = Orientation.Horizontal;
            this.propGrid.Dock = DockStyle.Fill;
            this.propGrid.ToolbarVisible = false;
            this.picArea.Dock = DockStyle.Fill;
            // ImageLayout.None shows each bitmap at its own size from the top left; the previews
            // always create the bitmap at the size of picArea.
            this.picArea.BackgroundImageLayout = ImageLayout.None;
            this.picArea.Resize += this.picArea_Resize;
            this.splitContainer.Panel1.Controls.Add(this.propGrid);
            this.splitContainer.Panel2.Controls.Add(this.picArea);
            this.Controls.Add(this.splitContainer);
        }

        internal void SetMainForm(FormMain mainForm)
        {
            this.formMain = mainForm;
        }

        /// <summary>
        /// Called with the other panels' resets when the display language changes; this panel
        /// keeps no cached texts, so there is nothing to reload.
        /// </summary>
        internal static void ResetTexts()
        {
        }

        /// <summary>Empties the grid and the preview.</summary>
        internal void Clear()
        {
            this.shownShape = null;
            this.selectionLayer = null;
            this.poiGroup = null;
            this.hitAreas.Clear();
            this.propGrid.SelectedObject = null;
            this.picArea.BackgroundImage = null;
            this.splitContainer.Panel2Collapsed = true;
        }

        internal void SetObject(object value)
        {
            // A non-null object is shown as it is, while shownShape, selectionLayer and poiGroup
            // keep their values.
            if (value == null)
            {
                this.Clear();
                return;
            }
            this.propGrid.SelectedObject = value;
        }

        internal void ShowShape(TGIS_Shape shape) => this.ShowShapeFields(shape);

        /// <summary>Shows the fields of one shape, or clears the panel for null.</summary>
        internal void ShowShapeFields(TGIS_Shape shape)
        {
            if (shape == null)
            {
                this.Clear();
                return;
            }
            // selectionLayer and poiGroup are reset, so IsShowingShape, IsShowingSelectionOf and
            // RefreshShownValues follow this shape.
            this.shownShape = shape;
            this.selectionLayer = null;
            this.poiGroup = null;
            CustomProperty properties = new CustomProperty();
            TGIS_LayerVector layer = shape.Layer;
            // The property builder's rows for this shape decide which fields are hidden, which are
            // read-only, and which editors and choices the panel's rows get.
            CustomProperty built = this.BuiltRows(shape);
            HashSet<string> locked = LockedFields(built);
            for (int i = 0; i < layer.Fields.Count; i++)
            {
                TGIS_FieldInfo field = layer.FieldInfo(i);
                if (field.Deleted || Hidden(built, layer, field.NewName))
                {
                    continue;
                }
                // One row per field, keyed by the field's NewName and holding the shape's current
                // value as a string; the row is read-only when the builder locked that field.
                properties.Properties.Add(TakeEditor(built, new CustomPropertyItem(field.NewName, field.NewName, new ColumnInfo2(field.NewName, field.NewName, field.FieldType, 3).GetValueType(), layer.Name, field.NewName,
                    AppHelpers.GetShapeFieldString(shape, field.NewName), locked.Contains(field.NewName))));
            }
            // Reads go through OnGetShapeValue and edits through OnSetShapeValue.
            properties.GetValue += OnGetShapeValue;
            properties.SetValue += this.OnSetShapeValue;
            this.propGrid.SelectedObject = properties;
            // The preview is redrawn after the rows are set.
            this.DrawPreview();
        }

        /// <summary>
        /// Shows the selected shapes of a layer together: a field shows its value when all the
        /// selected shapes share it, and is empty otherwise. An edit is written to all of them.
        /// </summary>
        internal void ShowSelectedShapes(TGIS_LayerVector layer, bool refreshOnly)
        {
            // The preview is emptied and collapsed, since a view of several shapes has no preview.
            this.shownShape = null;
            this.poiGroup = null;
            this.selectionLayer = layer;
            this.hitAreas.Clear();
            this.picArea.BackgroundImage = null;
            this.splitContainer.Panel2Collapsed = true;
            if (layer == null)
            {
                this.propGrid.SelectedObject = null;
                return;
            }
            List<long> ids = AppHelpers.GetSelectedShapeIds(layer);
            CustomProperty properties = new CustomProperty();
            // Hidden fields, locks and editors all come from the builder rows of the first
            // selected shape. With no selection the builder rows are empty, so no field is hidden
            // or locked and every value is empty.
            CustomProperty built = ids.Count == 0 ? new CustomProperty() : this.BuiltRows(layer.GetShape(ids[0]));
            HashSet<string> locked = LockedFields(built);
            for (int i = 0; i < layer.Fields.Count; i++)
            {
                TGIS_FieldInfo field = layer.FieldInfo(i);
                if (field.Deleted || Hidden(built, layer, field.NewName))
                {
                    continue;
                }
                properties.Properties.Add(TakeEditor(built, new CustomPropertyItem(field.NewName, field.NewName, new ColumnInfo2(field.NewName, field.NewName, field.FieldType, 3).GetValueType(), layer.Name, field.NewName,
                    GetCommonValue(layer, ids, field.NewName), locked.Contains(field.NewName))));
            }
            properties.GetValue += OnGetShapeValue;
            properties.SetValue += this.OnSetShapeValue;
            this.propGrid.SelectedObject = properties;
        }

        /// <summary>The rows the shape's property builder makes for it.</summary>
        private CustomProperty BuiltRows(TGIS_Shape shape)
        {
            CustomProperty built = new CustomProperty();
            this.formMain.gclass27_0.LoadShapeProperties(shape, built);
            return built;
        }

        /// <summary>Whether the field is an outfall's the property builder made rows without: a stage row its type does not use.</summary>
        private static bool Hidden(CustomProperty built, TGIS_LayerVector layer, string fieldName) => AppHelpers.EqualsIgnoreCaseTrimmed(layer.Name, AppConstants.ObjectTypeNames[2]) && built.Properties.Count > 0
            && !built.Properties.Exists(item => string.Equals(item.GetKey(), fieldName, StringComparison.OrdinalIgnoreCase));

        /// <summary>Fields whose rows the shape's property builder locks (method_10), e.g. the computed Slope.</summary>
        private static HashSet<string> LockedFields(CustomProperty built)
        {
            // Keys are compared ignoring case, like the lookups in Hidden and TakeEditor.
            return new HashSet<string>(built.Properties.FindAll(item => item.IsReadOnly()).ConvertAll(item => item.GetKey()), StringComparer.OrdinalIgnoreCase);
        }

        /// <summary>
        /// The panel's row of a field takes the editor (the curve, pattern, time series, street and
        /// transect pickers) and the choices the property builder gives the row of the same field.
        /// </summary>
        private static CustomPropertyItem TakeEditor(CustomProperty built, CustomPropertyItem row)
        {
            // Only builder rows that have an editor are matched; when none matches, both editor
            // and choiceList are set to null.
            CustomPropertyItem item = built.Properties.Find(b => b.editor != null && string.Equals(b.GetKey(), row.GetKey(), StringComparison.OrdinalIgnoreCase));
            row.editor = item?.editor;
            row.choiceList = item?.choiceList;
            return row;
        }

        /// <summary>Publishes the row's choices for its drop-down list editor, which reads them when it opens.</summary>
        private static void OnGetShapeValue(object sender, PropertyEventArgs e)
        {
            // AppContext.string_0 is shared by every row, so it holds the choices of the row that
            // was read last.
            AppContext.string_0 = e.GetProperty().choiceList;
            e.SetValue(e.GetProperty().GetValue());
        }

        /// <summary>Whether the panel shows the selected shapes of this layer together.</summary>
        internal bool IsShowingSelectionOf(TGIS_LayerVector layer) => layer != null && this.selectionLayer == layer;

        /// <summary>Updates one field's row of the shared view after its values changed.</summary>
        internal void UpdateSelectionField(TGIS_LayerVector layer, List<long> ids, string fieldName)
        {
            // Does nothing unless the grid shows a CustomProperty row set.
            if (!(this.propGrid.SelectedObject is CustomProperty properties))
            {
                return;
            }
            foreach (CustomPropertyItem item in properties.Properties)
            {
                if (AppHelpers.EqualsIgnoreCaseTrimmed(item.GetKey(), fieldName))
                {
                    // Every row whose key matches, after trimming and ignoring case, gets the
                    // recomputed common value; then the grid repaints.
                    item.SetValue(GetCommonValue(layer, ids, fieldName));
                }
            }
            this.propGrid.Refresh();
        }

        /// <summary>
        /// Returns the value the field has in all the shapes, or an empty string. Values "5", "5",
        /// "6" stop at the third and give an empty string. The comparison is ordinal and
        /// case-sensitive, and an empty ID list also gives an empty string. So does a field that is
        /// empty in every shape, so the grid cannot tell these cases apart.
        /// </summary>
        private static string GetCommonValue(TGIS_LayerVector layer, List<long> ids, string fieldName)
        {
            string value = null;
            for (int i = 0; i < ids.Count; i++)
            {
                string fieldValue = AppHelpers.GetShapeFieldString(layer.GetShape(ids[i]), fieldName);
                if (i == 0)
                {
                    value = fieldValue;
                }
                else if (value != fieldValue)
                {
                    return string.Empty;
                }
            }
            return value ?? string.Empty;
        }

        private void OnSetShapeValue(object sender, PropertyEventArgs e)
        {
            CustomPropertyItem item = e.GetProperty();
            // A null new value is written as an empty string.
            string newValue = e.GetNewValue()?.ToString() ?? string.Empty;
            if (this.formMain == null)
            {
                return;
            }
            if (this.shownShape != null)
            {
                // UpdateShapeField may change newValue through ref, and the row then shows the
                // value it returned.
                if (this.formMain.UpdateShapeField(this.shownShape, item.GetKey(), ref newValue, false, true))
                {
                    item.SetValue(newValue);
                    this.MarkChanged(this.shownShape.Layer);
                }
                return;
            }
            // Each selected shape gets its own copy of the entered text, so a value that
            // UpdateShapeField changes for one shape is not passed on to the next.
            if (this.selectionLayer != null)
            {
                bool changed = false;
                foreach (long id in AppHelpers.GetSelectedShapeIds(this.selectionLayer))
                {
                    string value = newValue;
                    TGIS_Shape shape = this.selectionLayer.GetShape(id);
                    if (shape != null && this.formMain.UpdateShapeField(shape, item.GetKey(), ref value, false, false))
                    {
                        changed = true;
                    }
                }
                // If at least one shape accepted the value, the row shows the entered text, the
                // attributes are refreshed and the project is marked changed; if none did, the row
                // is left as it was.
                if (changed)
                {
                    item.SetValue(newValue);
                    this.formMain.RefreshAttributesAsync();
                    this.MarkChanged(this.selectionLayer);
                }
            }
        }

        /// <summary>Marks the project changed after a value edit, as the GIS table does.</summary>
        private void MarkChanged(TGIS_LayerVector layer)
        {
            // Only the first matching case runs. With a radar shapefile a project refresh is
            // requested; otherwise IsSwmmEngine or IsEpanetEngine picks the layer-name test whose
            // result is passed to RefreshStatusSafe.
            if (this.formMain.radarDataManager.HasShapeFile())
                this.formMain.radarDataManager.RequestProjectRefresh();
            else if (this.formMain.IsSwmmEngine())
                this.formMain.RefreshStatusSafe(this.formMain.IsKnownLayerName(layer.Name));
            else if (this.formMain.IsEpanetEngine())
                this.formMain.RefreshStatusSafe(ModelConstants.IsNodeLayerName(layer.Name));
        }

        /// <summary>Shows the properties of a point-of-interest group.</summary>
        internal void ShowPoiGroup(PoiLayerManager.PoiGroup group)
        {
            // Clear runs first, so the shape state is reset and the preview collapsed before the
            // group is shown.
            this.Clear();
            this.poiGroup = group;
            this.propGrid.SelectedObject = group;
        }

        /// <summary>Whether a point-of-interest group is shown.</summary>
        internal bool IsShowingPoiGroup() => this.poiGroup != null;

        /// <summary>Whether a single shape is shown.</summary>
        internal bool IsShowingShape() => this.shownShape != null;

        /// <summary>Reads the shown values again and redraws the preview.</summary>
        internal void RefreshShownValues()
        {
            // A single shape or a selection is rebuilt from its layer; anything else, such as a
            // point-of-interest group, is only repainted.
            if (this.shownShape != null)
            {
                this.ShowShapeFields(this.shownShape);
            }
            else if (this.selectionLayer != null)
            {
                this.ShowSelectedShapes(this.selectionLayer, true);
            }
            else
            {
                this.propGrid.Refresh();
            }
        }

        internal void RefreshRows(object unused) => this.RefreshShownValues();

        /// <summary>Called after the language or the units changed.</summary>
        internal void OnLanguageOrUnitsChanged() => this.RefreshShownValues();

        /// <summary>Called when the attributes tab is brought to the front.</summary>
        internal void OnTabActivated() => this.DrawPreview();

        /// <summary>Applies the current colour palette.</summary>
        internal void ApplyPalette()
        {
            this.BackColor = NUIManager.Palette.Control;
            this.picArea.BackColor = NUIManager.Palette.Control;
            this.propGrid.ApplyPalette();
            this.DrawPreview();
        }

        internal void SetIconMode(FormMain.ExportMode mode)
        {
            this.iconMode = mode;
        }

        /// <summary>Width of the right-hand panel when the attributes are shown in it.</summary>
        internal int GetPanelWidth() => this.Width;

        /// <summary>Whether the window under the mouse is the property grid or one of its parts.</summary>
        internal bool IsOverPropertyGrid(IntPtr handle)
        {
            Control control = Control.FromHandle(handle);
            // True for the grid itself or any control it contains.
            return control != null && (control == this.propGrid || this.propGrid.Contains(control));
        }

        /// <summary>Mouse wheel over the grid: moves the selection to the previous or next row.</summary>
        internal void SelectRowByWheel(MouseEventArgs e)
        {
            GridItem item = this.propGrid.SelectedGridItem;
            if (item == null || item.Parent == null)
            {
                return;
            }
            // Moves within the selected row's siblings. Wheel up (positive Delta) picks the
            // previous row and wheel down the next one, and nothing happens past the first or last
            // row.
            GridItemCollection items = item.Parent.GridItems;
            int index = 0;
            while (index < items.Count && items[index] != item)
            {
                index++;
            }
            index += e.Delta > 0 ? -1 : 1;
            if (index >= 0 && index < items.Count)
            {
                items[index].Select();
            }
        }

        /// <summary>
        /// Every size change of the picture redraws the preview at the new size.
        /// </summary>
        private void picArea_Resize(object sender, EventArgs e) => this.DrawPreview();

        /// <summary>Draws the preview of the shown shape by its layer: subcatchment, junction or outfall.</summary>
        private void DrawPreview()
        {
            this.hitAreas.Clear();
            // Panel2 is collapsed whenever there is nothing to draw, so the grid takes the whole
            // height.
            if (this.shownShape == null || this.formMain == null || this.formMain.GetProject() == null)
            {
                this.splitContainer.Panel2Collapsed = true;
                return;
            }
            // Layer index 0 is drawn as a subcatchment, 1 as a junction and 2 as an outfall; other
            // layers get no preview.
            int layerIndex = this.formMain.GetLayerNameIndex(this.shownShape.Layer.Name);
            if (layerIndex < 0 || layerIndex > 2)
            {
                this.splitContainer.Panel2Collapsed = true;
                return;
            }
            // Panel2 is shown before the size check. While picArea still has no size nothing is
            // drawn, and its next resize calls this method again.
            this.splitContainer.Panel2Collapsed = false;
            if (this.picArea.Width <= 0 || this.picArea.Height <= 0)
            {
                return;
            }
            // unitsText is read afresh on every draw, so the labels follow a change of units.
            this.unitsText = this.formMain.GetUnitsText();
            switch (layerIndex)
            {
                case 0:
                    this.DrawSubcatchmentPreview();
                    break;
                case 1:
                    this.DrawJunctionPreview();
                    break;
                default:
                    this.DrawOutfallPreview();
                    break;
            }
        }

        /// <summary>A soft shadow 3 pixels below and right of a box about to be drawn.</summary>
        private void DrawShadow(Graphics graphics, int x, int y, int width, int height)
        {
            using (SolidBrush brush = new SolidBrush(Color.FromArgb(60, Color.Black)))
            {
                // Black at alpha 60, offset 3 pixels; the box drawn over it covers all of it
                // except its lower and right edges.
                graphics.FillRectangle(brush, x + 3, y + 3, width, height);
            }
        }

        /// <summary>Arrowhead pointing up, with its tip at the point.</summary>
        private void DrawArrowUp(Graphics graphics, Point tip) => DrawArrowHead(graphics, tip, 0, 1);

        /// <summary>Arrowhead pointing down, with its tip at the point.</summary>
        private void DrawArrowDown(Graphics graphics, Point tip) => DrawArrowHead(graphics, tip, 0, -1);

        /// <summary>Arrowhead pointing right, with its tip at the point.</summary>
        private void DrawArrowRight(Graphics graphics, Point tip) => DrawArrowHead(graphics, tip, -1, 0);

        /// <summary>Arrowhead pointing left, with its tip at the point.</summary>
        private void DrawArrowLeft(Graphics graphics, Point tip) => DrawArrowHead(graphics, tip, 1, 0);

        /// <summary>
        /// Filled arrowhead 8 pixels long and 6 wide; (dx, dy) is the direction from the tip to
        /// its base, the same size as the hit areas of the junction preview.
        /// </summary>
        private static void DrawArrowHead(Graphics graphics, Point tip, int dx, int dy)
        {
            // The base corners lie 8 pixels along (dx, dy) and 3 pixels to either side across it.
            // For DrawArrowUp, tip (50, 20) gives (53, 28) and (47, 28).
            PointF[] points = new PointF[]
            {
                tip,
                new PointF(tip.X + dx * 8 + dy * 3, tip.Y + dy * 8 + dx * 3),
                new PointF(tip.X + dx * 8 - dy * 3, tip.Y + dy * 8 - dx * 3)
            };
            using (SolidBrush brush = new SolidBrush(NUIManager.Palette.WindowText))
            {
                graphics.FillPolygon(brush, points);
            }
        }

        /// <summary>Shows an error of a preview drawing.</summary>
        private void ShowPreviewError(string message)
        {
            FormMessage.ShowTextWithIcon(message, MessageBoxIcon.Hand);
        }

        /// <summary>
        /// Orders the pipe stubs from top to bottom and moves each stub's label point down so
        /// that it does not overlap the label above it.
        /// </summary>
        private void SpreadStubLabels(ref List<BarSegment> segments)
        {
            // Sorting by label Y means each label only needs comparing with the one above it.
            segments.Sort((a, b) => a.LabelPoint.Y.CompareTo(b.LabelPoint.Y));
            float spacing = this.propGrid.Font.Height;
            for (int i = 1; i < segments.Count; i++)
            {
                BarSegment segment = segments[i];
                // Each label moves down to at least one font height below the previous one, after
                // that one has moved. Ys 50, 55, 60 with a 13-pixel font become 50, 63, 76.
                float minY = segments[i - 1].LabelPoint.Y + spacing;
                if (segment.LabelPoint.Y < minY)
                {
                    segment.LabelPoint.Y = minY;
                    segments[i] = segment;
                }
            }
        }

        /// <summary>
        /// Draws the pipe stubs of the junction preview, each as a line as thick as the scaled
        /// pipe, with the link name beside its outer end: left of the inflows, right of the
        /// outflows and never past the elevation labels at labelsLeft.
        /// </summary>
        private void DrawPipeStubs(Graphics graphics, Font font, PointF origin, SizeF size, List<BarSegment> segments, bool inflow, float labelsLeft)
        {
            using (SolidBrush textBrush = new SolidBrush(NUIManager.Palette.WindowText))
            {
                foreach (BarSegment segment in segments)
                {
                    // The pen width is the stub's scaled width, at least 1 pixel.
                    using (Pen pen = new Pen(Color.Gray, Math.Max(1f, segment.Width)))
                    {
                        graphics.DrawLine(pen, segment.Start, segment.End);
                    }
                    if (string.IsNullOrEmpty(segment.LinkId))
                    {
                        continue;
                    }
                    SizeF textSize = graphics.MeasureString(segment.LinkId, font);
                    float x;
                    if (inflow)
                    {
                        // Inflow names end 2 pixels left of the stub's outer end and are clamped
                        // to the left edge.
                        x = Math.Max(0f, segment.Start.X - textSize.Width - 2f);
                    }
                    else
                    {
                        // Outflow names start 2 pixels right of the stub's end but are pulled left
                        // so they end before labelsLeft. The final Max keeps them from starting
                        // inside the cylinder, and it wins when the two limits conflict.
                        x = Math.Min(segment.End.X + 2f, labelsLeft - textSize.Width);
                        x = Math.Max(x, origin.X + size.Width);
                    }
                    // The text is centred vertically on the label point.
                    graphics.DrawString(segment.LinkId, font, textBrush, new PointF(x, segment.LabelPoint.Y - font.Height / 2f));
                }
            }
        }
            /// <summary>
        /// Titles of a cross-section chart: the section name as subtitle, and the length units on
        /// both axes. Empty strings clear them.
        /// </summary>
        internal static void SetCrossSectionTitles(Pesgo chart, string sectionId, string units)
        {
            // The main title is always cleared.
            chart.PeString.MainTitle = string.Empty;
            chart.PeString.SubTitle = sectionId;
            chart.PeString.XAxisLabel = units;
            chart.PeString.YAxisLabel = units;
        }

        /// <summary>
        /// Plots a transect in a cross-section chart with its bank stations and encroachments. The
        /// bank lines reach at least up to top (0 for the ground line alone); the points are
        /// marked when markPoints is set.
        /// </summary>
        internal static void PlotTransectChart(Pesgo chart, TTransect transect, string units, double top, bool markPoints)
        {
            // Chart setup comes first, then the titles, then the plot. The transect's X and Y data
            // are converted to float arrays, and its encroachments are passed as they stand.
            FormTransect.SetupTransectChart(chart);
            SetCrossSectionTitles(chart, transect.ID, units);
            FormTransect.PlotTransect(chart, transect, transect.LeftEncroach, transect.RightEncroach,
                AppHelpers.ToFloatArray(transect.Xdata), AppHelpers.ToFloatArray(transect.Ydata), top, markPoints, false);
        }

        /// <summary>
        /// Thins a station/elevation profile to at most one point per pixel of the chart width,
        /// keeping the first and the last point.
        /// </summary>
        internal static void FitPointsToWidth(List<float> stations, List<float> elevations, int width)
        {
            // Only the pairs present in both lists count; nothing changes when width is 0 or less
            // or when the points already fit.
            int count = Math.Min(stations.Count, elevations.Count);
            if (width <= 0 || count <= width)
            {
                return;
            }
            // step is the point count divided by the width, rounded up. For example, 1000 points
            // in 300 pixels give step 4, which keeps indices 0, 4, …, 996 (250 points).
            int step = (count + width - 1) / width;
            List<float> x = new List<float>();
            List<float> y = new List<float>();
            for (int i = 0; i < count; i += step)
            {
                x.Add(stations[i]);
                y.Add(elevations[i]);
            }
            // The last point is added when the stepping missed it. For 1000 points, index 999 is
            // added, giving 251. With 301 points and step 2, index 300 is already kept.
            if ((count - 1) % step != 0)
            {
                x.Add(stations[count - 1]);
                y.Add(elevations[count - 1]);
            }
            // Both lists are replaced in place, so callers' references see the thinned profile,
            // and any extra entries in the longer list are dropped.
            stations.Clear();
            stations.AddRange(x);
            elevations.Clear();
            elevations.AddRange(y);
        }
    }
}
