/*
 * Draws a second header band of group captions over runs of adjacent DataGridView columns, and
 * defines a small style record for plotted series. Groups are added with a start column and a span
 * and cleared together; each paint walks every group, measures its visible header cells, fills a
 * shaded strip across the top half of the header and records that strip's bounds. IsMouseOverGroup
 * hit-tests those recorded bounds, so its answer reflects the last paint. Header cells are painted
 * by PaintColumnHeader, which pushes grouped captions into the lower half so the strip does not
 * cover them. Scrolling, resizing and column-width changes invalidate the header band so the strip
 * is redrawn.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

using Nevron.UI.WinForm.Controls;

/// <summary>
/// Display settings for one series; the constructor defaults to a blue, solid-dot, visible series,
/// and Index is left at zero until a caller sets it.
/// </summary>
internal class SeriesStyle
{
    public string Name;
    public Color Color;
    public Gigasoft.ProEssentials.Enums.PointType PointType;
    public bool IsHidden;
    public int Index;

    internal SeriesStyle(string name)
    {
        this.Name = name;
        this.Color = Color.Blue;
        this.PointType = Gigasoft.ProEssentials.Enums.PointType.DotSolid;
        this.IsHidden = false;
    }
}

/// <summary>
/// Grid whose column header carries an extra row of group captions painted over the normal header
/// cells.
/// </summary>
public class GroupedColumnHeaderGrid : ScrollableDataGridView
{
    /// <summary>
    /// Groups in the order they were added; paint and hit-testing walk them in this order, and
    /// overlapping groups are not rejected.
    /// </summary>
    private List<ColumnGroup> groups;

    /// <summary>
    /// When true, OnPaint draws each group's colour square to the left of its caption, provided
    /// there is room.
    /// </summary>
    private bool showCollapseBoxes;

    private const int ColorBoxSize = 10;

    /// <summary>
    /// Public field that ClearGroups resets to null together with the groups.
    /// </summary>
    public PCSWMM.FunctionType CurrentFunction;

    public bool ShowCollapseBoxes
    {
        get
        {
            return this.showCollapseBoxes;
        }
        set
        {
            this.showCollapseBoxes = value;
        }
    }

    public bool HasGroups
    {
        get
        {
            return this.groups.Count > 0;
        }
    }

    #region Initializers (Public)
    public GroupedColumnHeaderGrid()
    {
        this.showCollapseBoxes = true;
        this.groups = new List<ColumnGroup>();
        // UserPaint, AllPaintingInWmPaint and double buffering let the group strip be drawn over
        // the base header in one buffered pass.
        base.SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
    }
    #endregion

    public void ClearGroups()
    {
        this.groups.Clear();
        this.CurrentFunction = null;
    }

    /// <summary>
    /// The span is stored as given; OnPaint indexes Columns from startIndex up to startIndex + span
    /// - 1, so that range must exist when the grid paints.
    /// </summary>
    public void AddGroup(int startIndex, int span, string text, Color color)
    {
        ColumnGroup group = new ColumnGroup(startIndex, span, text, color);
        this.groups.Add(group);
    }

    /// <summary>
    /// Ranges are half-open: a group with StartIndex 2 and span 3 covers columns 2, 3 and 4, and
    /// EndIndex 5 is outside it.
    /// </summary>
    public bool IsInGroup(int columnIndex)
    {
        for (int i = 0; i < this.groups.Count; i++)
        {
            if (this.groups[i].StartIndex <= columnIndex && columnIndex < this.groups[i].EndIndex)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Tests the cursor against bounds saved by the last OnPaint; groups scrolled out of view were
    /// reset to empty and are skipped.
    /// </summary>
    public bool IsMouseOverGroup()
    {
        Point position = Control.MousePosition;
        // Control.MousePosition is in screen coordinates, so it is converted before comparing with
        // client-space bounds.
        position = base.PointToClient(position);
        for (int i = 0; i < this.groups.Count; i++)
        {
            if (!this.groups[i].Bounds.IsEmpty)
            {
                if (this.groups[i].Bounds.Contains(position))
                {
                    return true;
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Builds three leading tabs, then one tab-prefixed copy of each group's text per spanned
    /// column; groups "A" (span 2) and "B" (span 1) give "\t\t\t\tA\tA\tB".
    /// </summary>
    public string BuildIndentedText()
    {
        string text = "\t\t\t";
        for (int i = 0; i < this.groups.Count; i++)
        {
            for (int j = 0; j < this.groups[i].Span; j++)
            {
                text = text + "\t" + this.groups[i].Text;
            }
        }
        return text;
    }

    /// <summary>
    /// Only the header band is invalidated, because the group strip's position depends on the
    /// horizontal scroll offset.
    /// </summary>
    protected override void OnScroll(ScrollEventArgs e)
    {
        base.OnScroll(e);
        Rectangle displayRectangle = this.DisplayRectangle;
        displayRectangle.Height = this.ColumnHeadersHeight;
        base.Invalidate(displayRectangle);
    }

    protected override void OnColumnWidthChanged(DataGridViewColumnEventArgs e)
    {
        base.OnColumnWidthChanged(e);
        this.InvalidateHeader();
    }

    /// <summary>
    /// Limits invalidation to the top ColumnHeadersHeight pixels of the display area, where the
    /// group strip lives.
    /// </summary>
    private void InvalidateHeader()
    {
        Rectangle displayRectangle = this.DisplayRectangle;
        displayRectangle.Height = this.ColumnHeadersHeight;
        base.Invalidate(displayRectangle);
    }

    protected override void OnSizeChanged(EventArgs e)
    {
        base.OnSizeChanged(e);
        this.InvalidateHeader();
    }

    /// <summary>
    /// Paints the base grid first, then overlays each group's strip so it sits above the header
    /// cells drawn by PaintColumnHeader.
    /// </summary>
    protected override void OnPaint(PaintEventArgs pevent)
    {
        base.OnPaint(pevent);
        int i;
        SolidBrush solidBrush = new SolidBrush(Color.Blue);
        Pen border = new Pen(NUIManager.Palette.ControlBorder);
        try
        {
            // With no columns there is nothing to measure, and indexing Columns below would fail.
            if (this.Columns.Count == 0)
            {
                return;
            }
            for (int j = 0; j < this.groups.Count; j++)
            {
                // Clearing first means a group that is fully scrolled out of view keeps empty
                // bounds and is ignored by IsMouseOverGroup.
                this.groups[j].ResetBounds();
                Rectangle[] cellRects = new Rectangle[this.groups[j].Span];
                int[] columnWidths = new int[this.groups[j].Span];
                for (i = 0; i < this.groups[j].Span; i++)
                {
                    int index = this.groups[j].StartIndex + i;
                    columnWidths[i] = base.Columns[index].Width;
                    // Row index -1 asks for the header cell; cutOverflow true returns only the
                    // visible part, and an empty rectangle when the column is fully off screen.
                    cellRects[i] = base.GetCellDisplayRectangle(index, -1, true);
                }
                int hiddenWidth = 0;
                i = 0;
                // Columns scrolled off to the left give empty rectangles; their full widths are
                // summed so the caption can still be centred on the whole group.
                while (i < cellRects.Length && cellRects[i].IsEmpty)
                {
                    hiddenWidth += columnWidths[i];
                    i++;
                }
                // Every column of this group is off screen, so no strip is drawn for it.
                if (i >= cellRects.Length)
                {
                    continue;
                }
                // groupBounds grows to the visible union of cells, while textBounds tracks the
                // group's full logical width, including parts off screen.
                Rectangle groupBounds = cellRects[i];
                Rectangle textBounds = groupBounds;
                if (groupBounds.Width < columnWidths[i])
                {
                    // A partly visible first cell is clipped either on the right edge of the
                    // control, when its left stays put and only the width grows, or on the left,
                    // when it is shifted back; 30 of 80 pixels visible and clipped on the left
                    // moves the text left by 50.
                    if (groupBounds.Right + (columnWidths[i] - groupBounds.Width) >= base.Width)
                    {
                        textBounds.Width = columnWidths[i];
                    }
                    else
                    {
                        textBounds.Offset(groupBounds.Width - columnWidths[i], 0);
                        textBounds.Width = columnWidths[i];
                    }
                }
                // Extends the text area leftward over fully hidden columns; with 60 hidden and a
                // first visible column of 80, the text area starts 60 pixels further left and is
                // 140 wide.
                if (hiddenWidth > 0)
                {
                    textBounds.Offset(-hiddenWidth, 0);
                    textBounds.Width += hiddenWidth;
                }
                i++;
                for (; i < cellRects.Length; i++)
                {
                    // An empty cell after a visible one means the rest is off the right edge;
                    // stepping back lets the increment below land on it so its width is still
                    // counted.
                    if (cellRects[i].IsEmpty)
                    {
                        i--;
                        break;
                    }
                    groupBounds = Rectangle.Union(groupBounds, cellRects[i]);
                    // A partly visible cell is clipped on the right, so its full width is added
                    // and later columns are counted by the loop below.
                    if (cellRects[i].Width < columnWidths[i])
                    {
                        textBounds.Width += columnWidths[i];
                        break;
                    }
                    textBounds.Width += cellRects[i].Width;
                }
                i++;
                // Adds the widths of the remaining off-screen columns so the text area covers the
                // whole group.
                while (i < cellRects.Length)
                {
                    textBounds.Width += columnWidths[i];
                    i++;
                }
                // Strips of 2 pixels or less would vanish after the 1-pixel inset on each side, so
                // they are skipped.
                if (groupBounds.Width > 2 && textBounds.Width > 2)
                {
                    // The strip and its caption area take the top half of the header;
                    // PaintColumnHeader moves grouped captions to the lower half.
                    groupBounds.Height = (textBounds.Height = textBounds.Height / 2);
                    pevent.Graphics.ResetClip();
                    // Insets the strip by one pixel so the header cell borders around it stay
                    // visible.
                    groupBounds.Offset(1, 1);
                    groupBounds.Width -= 2;
                    groupBounds.Height--;
                    solidBrush.Color = NUIManager.Palette.ControlDark;
                    pevent.Graphics.FillRectangle(solidBrush, groupBounds);
                    // Saves the drawn strip for IsMouseOverGroup.
                    this.groups[j].SetBounds(groupBounds);
                    pevent.Graphics.DrawLine(border, groupBounds.Left - 1, groupBounds.Bottom, groupBounds.Right - 1, groupBounds.Bottom);
                    StringFormat stringFormat = new StringFormat();
                    stringFormat.Alignment = StringAlignment.Center;
                    stringFormat.LineAlignment = StringAlignment.Center;
                    // The caption is centred on the full logical width but clipped to the visible
                    // strip, so a partly scrolled group shows only its on-screen part of the text.
                    pevent.Graphics.SetClip(groupBounds);
                    solidBrush.Color = this.ColumnHeadersDefaultCellStyle.ForeColor;
                    pevent.Graphics.DrawString(this.groups[j].Text, this.ColumnHeadersDefaultCellStyle.Font, solidBrush, textBounds, stringFormat);
                    if (this.showCollapseBoxes)
                    {
                        SizeF textSize = pevent.Graphics.MeasureString(this.groups[j].Text, this.ColumnHeadersDefaultCellStyle.Font, textBounds.Width, stringFormat);
                        // The square needs the free space left of the centred text, less 3 pixels,
                        // to exceed its 10-pixel size; width 200 with text 120 leaves 40, so 37 is
                        // enough.
                        if ((textBounds.Width - textSize.Width) / 2f - 3f > 10f)
                        {
                            // In that example the square starts at X + 40 - 15 = X + 25 and ends 5
                            // pixels before the text, centred vertically in the strip.
                            RectangleF colorBox = new RectangleF(textBounds.X + (textBounds.Width - textSize.Width) / 2f - 5f - 10f, (groupBounds.Height - ColorBoxSize) / 2f + groupBounds.Y, 10f, 10f);
                            solidBrush.Color = this.groups[j].Color;
                            pevent.Graphics.FillRectangle(solidBrush, colorBox);
                            pevent.Graphics.DrawRectangle(border, colorBox.X, colorBox.Y, colorBox.Width, colorBox.Height);
                        }
                    }
                }
            }
            solidBrush.Dispose();
            solidBrush = null;
        }
        catch (Exception ex)
        {
            // Any exception while drawing the strip is written to the console and not rethrown.
            Console.Write(ex.ToString());
        }
    }

    private bool HasBorderPart(DataGridViewPaintParts paintParts)
    {
        return (paintParts & DataGridViewPaintParts.Border) != DataGridViewPaintParts.None;
    }

    /// <summary>
    /// Only header cells are taken over (row -1, real column); marking the event handled stops the
    /// default header painting.
    /// </summary>
    protected override void OnCellPainting(DataGridViewCellPaintingEventArgs e)
    {
        if (e.RowIndex == -1 && e.ColumnIndex >= 0)
        {
            this.PaintColumnHeader(e.Graphics, this.Columns[e.ColumnIndex].HeaderCell, e.ClipBounds, e.CellBounds, e.State, e.FormattedValue, e.CellStyle, e.AdvancedBorderStyle, e.PaintParts);
            e.Handled = true;
        }
    }

    /// <summary>
    /// Paints border, background, caption and sort glyph of one header cell itself, so grouped
    /// columns can place their caption below the group strip.
    /// </summary>
    private Rectangle PaintColumnHeader(Graphics graphics, DataGridViewColumnHeaderCell headerCell, Rectangle clipBounds, Rectangle cellBounds, DataGridViewElementStates cellState, object formattedValue, DataGridViewCellStyle cellStyle, DataGridViewAdvancedBorderStyle advancedBorderStyle, DataGridViewPaintParts paintParts)
    {
        Pen lightPen;
        int k;
        Rectangle result = Rectangle.Empty;
        if (HasBorderPart(paintParts))
        {
            // PaintBorder is non-public on the header cell, so it is reached through reflection;
            // if the lookup returns null the border is not drawn.
            System.Reflection.MethodInfo method = headerCell.GetType().GetMethod("PaintBorder", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
            if (method != null)
            {
                method.Invoke(headerCell, new object[]
                {
                    graphics,
                    clipBounds,
                    cellBounds,
                    cellStyle,
                    advancedBorderStyle
                });
            }
        }
        // The border rectangle holds widths, so Right is left plus right: a single left border and
        // a single right border shrink the width by 2.
        Rectangle contentBounds = cellBounds;
        Rectangle borderWidths = this.GetBorderWidths(headerCell, advancedBorderStyle);
        contentBounds.Offset(borderWidths.X, borderWidths.Y);
        contentBounds.Width -= borderWidths.Right;
        contentBounds.Height -= borderWidths.Bottom;
        Rectangle backgroundBounds = contentBounds;
        // isToTheLeftColumn stays false here, so the left-padding offset and right-hand glyph
        // placement are the branches that run.
        bool isSelected = (cellState & DataGridViewElementStates.Selected) != DataGridViewElementStates.None;
        bool isToTheLeftColumn = false;
        // The background is filled only with a fully opaque colour.
        if (this.HasBackgroundPart(paintParts) && backgroundBounds.Width > 0 && backgroundBounds.Height > 0)
        {
            SolidBrush solidBrush = new SolidBrush(cellStyle.BackColor);
            if (solidBrush.Color.A == 255)
            {
                graphics.FillRectangle(solidBrush, backgroundBounds);
            }
        }
        if (cellStyle.Padding != Padding.Empty)
        {
            if (isToTheLeftColumn)
            {
                contentBounds.Offset(cellStyle.Padding.Right, cellStyle.Padding.Top);
            }
            else
            {
                contentBounds.Offset(cellStyle.Padding.Left, cellStyle.Padding.Top);
            }
            contentBounds.Width -= cellStyle.Padding.Horizontal;
            contentBounds.Height -= cellStyle.Padding.Vertical;
        }
        bool drawSortGlyph = false;
        Point glyphLocation = default(Point);
        string text = formattedValue as string;
        // Leaves a 1-pixel margin above and below the caption.
        contentBounds.Y++;
        contentBounds.Height -= 2;
        // Text is drawn only when more than 4 pixels of width remain; otherwise only a centred
        // sort glyph may be drawn by the else branch.
        if (contentBounds.Width - 2 - 2 > 0 && contentBounds.Height > 0 && !string.IsNullOrEmpty(text))
        {
            contentBounds.Offset(2, 0);
            contentBounds.Width -= 4;
            Color textColor = (isSelected ? cellStyle.SelectionForeColor : cellStyle.ForeColor);
            if (headerCell.OwningColumn != null && headerCell.OwningColumn.SortMode != DataGridViewColumnSortMode.NotSortable)
            {
                // Reserves 19 pixels (2 + 9 + 8) for the glyph; the glyph is placed only if the
                // text, measured on one line, fits that width and the cell height.
                int availableWidth = contentBounds.Width - 2 - 9 - 8;
                bool overflows;
                if (availableWidth > 0 && GroupedColumnHeaderGrid.MeasureTextHeight(this.ColumnHeadersDefaultCellStyle.Font, text, availableWidth, out overflows) <= contentBounds.Height && !overflows)
                {
                    // The assignment sets drawSortGlyph; a sorted column also gives up the 19
                    // reserved pixels from its text area.
                    if (drawSortGlyph = (headerCell.SortGlyphDirection != SortOrder.None))
                    {
                        contentBounds.Width -= 19;
                    }
                    if (isToTheLeftColumn)
                    {
                        contentBounds.X += 19;
                        glyphLocation = new Point(contentBounds.Left - 2 - 2 - 4 - 9, contentBounds.Top + (contentBounds.Height - 7) / 2);
                    }
                    else
                    {
                        // The glyph starts 8 pixels right of the text area and is vertically
                        // centred for its 7-pixel height.
                        glyphLocation = new Point(contentBounds.Right + 2 + 2 + 4, contentBounds.Top + (contentBounds.Height - 7) / 2);
                    }
                }
            }
            TextFormatFlags flags = GroupedColumnHeaderGrid.GetTextFormatFlags(isToTheLeftColumn, cellStyle.Alignment, cellStyle.WrapMode);
            if (GroupedColumnHeaderGrid.HasContentForegroundPart(paintParts))
            {
                // Single-line captions that do not fit end in an ellipsis.
                if ((flags & TextFormatFlags.SingleLine) != TextFormatFlags.Default)
                {
                    flags |= TextFormatFlags.EndEllipsis;
                }
                Rectangle textBounds;
                // Grouped columns draw their caption in the lower half, under the strip that
                // OnPaint fills over the upper half.
                if (IsInGroup(headerCell.ColumnIndex))
                {
                    textBounds = new Rectangle(contentBounds.X, contentBounds.Y + contentBounds.Height / 2, contentBounds.Width, contentBounds.Height / 2);
                }
                else
                {
                    textBounds = contentBounds;
                }
                TextRenderer.DrawText(graphics, text, cellStyle.Font, textBounds, textColor, flags);
                // Re-anchors the glyph beside the rectangle the text was drawn in, so for grouped
                // columns it is centred in the lower half.
                glyphLocation = new Point(textBounds.Right + 2 + 2 + 4, textBounds.Top + (textBounds.Height - 7) / 2);
            }
        }
        else if (headerCell.SortGlyphDirection != SortOrder.None && contentBounds.Width >= 17 && contentBounds.Height >= 7)
        {
            drawSortGlyph = true;
            glyphLocation = new Point(contentBounds.Left + (contentBounds.Width - 9) / 2, contentBounds.Top + (contentBounds.Height - 7) / 2);
        }
        if (drawSortGlyph && HasContentBackgroundPart(paintParts))
        {
            Pen darkPen = null;
            lightPen = null;
            // The dark pen's colour is then replaced by the palette border colour; the light pen
            // keeps the contrast colour chosen for the background.
            this.GetContrastPens(cellStyle.BackColor, ref darkPen, ref lightPen);
            darkPen.Color = NUIManager.Palette.Border;
            // Reached only with a non-None direction, so this branch draws Descending and the else
            // branch Ascending.
            if (headerCell.SortGlyphDirection != SortOrder.Ascending)
            {
                // Outset and inset borders get a two-tone outlined triangle for a raised or sunken
                // look; other styles get a solid one.
                switch (advancedBorderStyle.Right)
                {
                    case DataGridViewAdvancedCellBorderStyle.Outset:
                    case DataGridViewAdvancedCellBorderStyle.OutsetDouble:
                    case DataGridViewAdvancedCellBorderStyle.OutsetPartial:
                        graphics.DrawLine(darkPen, glyphLocation.X, glyphLocation.Y + 1, glyphLocation.X + 4 - 1, glyphLocation.Y + 7 - 1);
                        graphics.DrawLine(darkPen, glyphLocation.X + 1, glyphLocation.Y + 1, glyphLocation.X + 4 - 1, glyphLocation.Y + 7 - 1);
                        graphics.DrawLine(lightPen, glyphLocation.X + 4, glyphLocation.Y + 7 - 1, glyphLocation.X + 9 - 2, glyphLocation.Y + 1);
                        graphics.DrawLine(lightPen, glyphLocation.X + 4, glyphLocation.Y + 7 - 1, glyphLocation.X + 9 - 3, glyphLocation.Y + 1);
                        graphics.DrawLine(lightPen, glyphLocation.X, glyphLocation.Y, glyphLocation.X + 9 - 2, glyphLocation.Y);
                        break;
                    case DataGridViewAdvancedCellBorderStyle.Inset:
                        graphics.DrawLine(lightPen, glyphLocation.X, glyphLocation.Y + 1, glyphLocation.X + 4 - 1, glyphLocation.Y + 7 - 1);
                        graphics.DrawLine(lightPen, glyphLocation.X + 1, glyphLocation.Y + 1, glyphLocation.X + 4 - 1, glyphLocation.Y + 7 - 1);
                        graphics.DrawLine(darkPen, glyphLocation.X + 4, glyphLocation.Y + 7 - 1, glyphLocation.X + 9 - 2, glyphLocation.Y + 1);
                        graphics.DrawLine(darkPen, glyphLocation.X + 4, glyphLocation.Y + 7 - 1, glyphLocation.X + 9 - 3, glyphLocation.Y + 1);
                        graphics.DrawLine(darkPen, glyphLocation.X, glyphLocation.Y, glyphLocation.X + 9 - 2, glyphLocation.Y);
                        break;
                    default:
                        // Four rows at Y+2 to Y+5 narrow from 9 pixels to 3, plus a stem at X+4,
                        // giving a solid triangle pointing down.
                        for (k = 0; k < 4; k++)
                        {
                            graphics.DrawLine(darkPen, glyphLocation.X + k, glyphLocation.Y + k + 2, glyphLocation.X + 9 - k - 1, glyphLocation.Y + k + 2);
                        }
                        graphics.DrawLine(darkPen, glyphLocation.X + 4, glyphLocation.Y + 4 + 1, glyphLocation.X + 4, glyphLocation.Y + 4 + 2);
                        break;
                }
            }
            else
            {
                switch (advancedBorderStyle.Right)
                {
                    case DataGridViewAdvancedCellBorderStyle.Inset:
                        graphics.DrawLine(lightPen, glyphLocation.X, glyphLocation.Y + 7 - 2, glyphLocation.X + 4 - 1, glyphLocation.Y);
                        graphics.DrawLine(lightPen, glyphLocation.X + 1, glyphLocation.Y + 7 - 2, glyphLocation.X + 4 - 1, glyphLocation.Y);
                        graphics.DrawLine(darkPen, glyphLocation.X + 4, glyphLocation.Y, glyphLocation.X + 9 - 2, glyphLocation.Y + 7 - 2);
                        graphics.DrawLine(darkPen, glyphLocation.X + 4, glyphLocation.Y, glyphLocation.X + 9 - 3, glyphLocation.Y + 7 - 2);
                        graphics.DrawLine(darkPen, glyphLocation.X, glyphLocation.Y + 7 - 1, glyphLocation.X + 9 - 2, glyphLocation.Y + 7 - 1);
                        break;
                    case DataGridViewAdvancedCellBorderStyle.Outset:
                    case DataGridViewAdvancedCellBorderStyle.OutsetDouble:
                    case DataGridViewAdvancedCellBorderStyle.OutsetPartial:
                        graphics.DrawLine(darkPen, glyphLocation.X, glyphLocation.Y + 7 - 2, glyphLocation.X + 4 - 1, glyphLocation.Y);
                        graphics.DrawLine(darkPen, glyphLocation.X + 1, glyphLocation.Y + 7 - 2, glyphLocation.X + 4 - 1, glyphLocation.Y);
                        graphics.DrawLine(lightPen, glyphLocation.X + 4, glyphLocation.Y, glyphLocation.X + 9 - 2, glyphLocation.Y + 7 - 2);
                        graphics.DrawLine(lightPen, glyphLocation.X + 4, glyphLocation.Y, glyphLocation.X + 9 - 3, glyphLocation.Y + 7 - 2);
                        graphics.DrawLine(lightPen, glyphLocation.X, glyphLocation.Y + 7 - 1, glyphLocation.X + 9 - 2, glyphLocation.Y + 7 - 1);
                        break;
                    default:
                        // Rows at Y+6 up to Y+3 narrow from 9 pixels to 3, plus a tip at X+4,
                        // giving a solid triangle pointing up.
                        for (int i = 0; i < 4; i++)
                        {
                            graphics.DrawLine(darkPen, glyphLocation.X + i, glyphLocation.Y + 7 - i - 1, glyphLocation.X + 9 - i - 1, glyphLocation.Y + 7 - i - 1);
                        }
                        graphics.DrawLine(darkPen, glyphLocation.X + 4, glyphLocation.Y + 7 - 4 - 1, glyphLocation.X + 4, glyphLocation.Y + 7 - 4);
                        break;
                }
            }
        }
        return result;
    }

    /// <summary>
    /// Chooses pens that stay visible on backColor: when the background is close to the system dark
    /// or light colour, a derived shade of the background is used instead.
    /// </summary>
    private void GetContrastPens(Color backColor, ref Pen darkPen, ref Pen lightPen)
    {
        int darkDistance = GroupedColumnHeaderGrid.ColorDistanceSquared(backColor, SystemColors.ControlDark);
        int lightDistance = GroupedColumnHeaderGrid.ColorDistanceSquared(backColor, SystemColors.ControlLightLight);
        // High contrast mode uses the looser threshold of 2000 and the stronger DarkDark and
        // LightLight shades.
        if (SystemInformation.HighContrast)
        {
            if (darkDistance < 2000)
            {
                darkPen = new Pen(ControlPaint.DarkDark(backColor));
            }
            else
            {
                darkPen = new Pen(SystemColors.ControlDark);
            }
            if (lightDistance < 2000)
            {
                lightPen = new Pen(ControlPaint.LightLight(backColor));
                return;
            }
            lightPen = new Pen(SystemColors.ControlLightLight);
            return;
        }
        else
        {
            // Channel differences of 10, 20 and 20 give 100 + 400 + 400 = 900, below 1000, so the
            // dark pen becomes a darkened backColor.
            if (darkDistance < 1000)
            {
                darkPen = new Pen(ControlPaint.Dark(backColor));
            }
            else
            {
                darkPen = new Pen(SystemColors.ControlDark);
            }
            if (lightDistance < 1000)
            {
                lightPen = new Pen(ControlPaint.Light(backColor));
                return;
            }
            lightPen = new Pen(SystemColors.ControlLightLight);
            return;
        }
    }

    /// <summary>
    /// Byte channels are subtracted as ints, so differences can be negative before squaring; the
    /// maximum is 3 × 255² = 195075, well inside int.
    /// </summary>
    internal static int ColorDistanceSquared(Color color1, Color color2)
    {
        int deltaR = (int)(color1.R - color2.R);
        int deltaG = (int)(color1.G - color2.G);
        int deltaB = (int)(color1.B - color2.B);
        return deltaR * deltaR + deltaG * deltaG + deltaB * deltaB;
    }

    internal Pen CreatePen(Color color)
    {
        return new Pen(color);
    }

    private bool HasContentBackgroundPart(DataGridViewPaintParts paintParts)
    {
        return (paintParts & DataGridViewPaintParts.ContentBackground) != DataGridViewPaintParts.None;
    }

    internal static bool HasContentForegroundPart(DataGridViewPaintParts paintParts)
    {
        return (paintParts & DataGridViewPaintParts.ContentForeground) != DataGridViewPaintParts.None;
    }

    /// <summary>
    /// Measures with an unbounded size so the text stays on one line; overflows reports whether
    /// that line is wider than maxWidth.
    /// </summary>
    internal static int MeasureTextHeight(Font font, string text, int maxWidth, out bool overflows)
    {
        Size size = TextRenderer.MeasureText(text, font, new Size(2147483647, 2147483647), TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter);
        overflows = (size.Width > maxWidth);
        return size.Height;
    }

    private bool HasBackgroundPart(DataGridViewPaintParts paintParts)
    {
        return (paintParts & DataGridViewPaintParts.Background) != DataGridViewPaintParts.None;
    }

    /// <summary>
    /// Returns border thicknesses packed into a Rectangle: X is left, Y top, Width right, Height
    /// bottom; a single left border and an OutsetDouble right border with a 1-pixel divider give X
    /// 1 and Width 3.
    /// </summary>
    private Rectangle GetBorderWidths(DataGridViewCell cell, DataGridViewAdvancedBorderStyle advancedBorderStyle)
    {
        Rectangle result = default(Rectangle);
        result.X = ((advancedBorderStyle.Left != DataGridViewAdvancedCellBorderStyle.None) ? 1 : 0);
        if (advancedBorderStyle.Left == DataGridViewAdvancedCellBorderStyle.OutsetDouble || advancedBorderStyle.Left == DataGridViewAdvancedCellBorderStyle.InsetDouble)
        {
            result.X++;
        }
        result.Y = ((advancedBorderStyle.Top != DataGridViewAdvancedCellBorderStyle.None) ? 1 : 0);
        if (advancedBorderStyle.Top == DataGridViewAdvancedCellBorderStyle.OutsetDouble || advancedBorderStyle.Top == DataGridViewAdvancedCellBorderStyle.InsetDouble)
        {
            result.Y++;
        }
        result.Width = ((advancedBorderStyle.Right != DataGridViewAdvancedCellBorderStyle.None) ? 1 : 0);
        if (advancedBorderStyle.Right == DataGridViewAdvancedCellBorderStyle.OutsetDouble || advancedBorderStyle.Right == DataGridViewAdvancedCellBorderStyle.InsetDouble)
        {
            result.Width++;
        }
        result.Height = ((advancedBorderStyle.Bottom != DataGridViewAdvancedCellBorderStyle.None) ? 1 : 0);
        if (advancedBorderStyle.Bottom == DataGridViewAdvancedCellBorderStyle.OutsetDouble || advancedBorderStyle.Bottom == DataGridViewAdvancedCellBorderStyle.InsetDouble)
        {
            result.Height++;
        }
        // Column and row dividers add to the right and bottom thickness.
        if (cell.OwningColumn != null)
        {
            result.Width += cell.OwningColumn.DividerWidth;
        }
        if (cell.OwningRow != null)
        {
            result.Height += cell.OwningRow.DividerHeight;
        }
        return result;
    }
    /// <summary>
    /// Maps cell alignment to TextRenderer flags, swapping left and right when rightToLeft is set;
    /// MiddleCenter, NotSet and any other value fall to the default, centred both ways.
    /// </summary>
    internal static TextFormatFlags GetTextFormatFlags(bool rightToLeft, DataGridViewContentAlignment alignment, DataGridViewTriState wrapMode)
    {
        TextFormatFlags textFormatFlags;
        switch (alignment)
        {
            case DataGridViewContentAlignment.TopLeft:
                textFormatFlags = TextFormatFlags.Default;
                if (rightToLeft)
                {
                    textFormatFlags |= TextFormatFlags.Right;
                }
                break;
            case DataGridViewContentAlignment.TopCenter:
                textFormatFlags = TextFormatFlags.HorizontalCenter;
                break;
            case DataGridViewContentAlignment.TopRight:
                textFormatFlags = TextFormatFlags.Default;
                if (!rightToLeft)
                {
                    textFormatFlags |= TextFormatFlags.Right;
                }
                break;
            case DataGridViewContentAlignment.MiddleLeft:
                textFormatFlags = TextFormatFlags.VerticalCenter;
                if (rightToLeft)
                {
                    textFormatFlags |= TextFormatFlags.Right;
                }
                break;
            case DataGridViewContentAlignment.MiddleRight:
                textFormatFlags = TextFormatFlags.VerticalCenter;
                if (!rightToLeft)
                {
                    textFormatFlags |= TextFormatFlags.Right;
                }
                break;
            case DataGridViewContentAlignment.BottomLeft:
                textFormatFlags = TextFormatFlags.Bottom;
                if (rightToLeft)
                {
                    textFormatFlags |= TextFormatFlags.Right;
                }
                break;
            case DataGridViewContentAlignment.BottomCenter:
                textFormatFlags = (TextFormatFlags.Bottom | TextFormatFlags.HorizontalCenter);
                break;
            case DataGridViewContentAlignment.BottomRight:
                textFormatFlags = TextFormatFlags.Bottom;
                if (!rightToLeft)
                {
                    textFormatFlags |= TextFormatFlags.Right;
                }
                break;
            default:
                textFormatFlags = TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter;
                break;
        }
        // Only an explicit False disables wrapping; True and NotSet both allow word breaks.
        if (wrapMode == DataGridViewTriState.False)
        {
            textFormatFlags |= TextFormatFlags.SingleLine;
        }
        else
        {
            textFormatFlags |= TextFormatFlags.WordBreak;
        }
        // NoPrefix shows '&' literally instead of as a mnemonic, and PreserveGraphicsClipping
        // keeps the clip region set on the Graphics.
        textFormatFlags |= TextFormatFlags.NoPrefix;
        textFormatFlags |= TextFormatFlags.PreserveGraphicsClipping;
        if (rightToLeft)
        {
            textFormatFlags |= TextFormatFlags.RightToLeft;
        }
        return textFormatFlags;
    }



    #region Nested Classes

    /// <summary>
    /// A run of consecutive columns sharing one caption and colour, plus the screen area where its
    /// strip was last drawn.
    /// </summary>
    private class ColumnGroup
    {
        private int startIndex;

        /// <summary>
        /// Exclusive end index, computed once in the constructor from start and span.
        /// </summary>
        private int endIndex;

        private int span;

        private string text;

        private Color color;
        /// <summary>
        /// Empty until OnPaint draws the strip, and reset at the start of each paint.
        /// </summary>
        private Rectangle bounds;

        #region Overridden Methods (Public)
        public override string ToString()
        {
            // Shows the caption with its start and exclusive end index, such as "Flow (2 - 5)" for
            // start 2 and span 3.
            return string.Format("{0} ({1} - {2})", this.text, this.startIndex, this.endIndex);
        }
        #endregion
        public int StartIndex
        {
            get
            {
                return this.startIndex;
            }
        }
        public int EndIndex
        {
            get
            {
                return this.endIndex;
            }
        }
        public int Span
        {
            get
            {
                return this.span;
            }
        }
        public string Text
        {
            get
            {
                return this.text;
            }
        }
        public Color Color
        {
            get
            {
                return this.color;
            }
            set
            {
                this.color = value;
            }
        }
        public Rectangle Bounds
        {
            get
            {
                return this.bounds;
            }
        }
        #region Initializers (Internal)
        /// <summary>
        /// Start, span and text cannot change after construction, so EndIndex stays consistent with
        /// them.
        /// </summary>
        internal ColumnGroup(int startIndex, int span, string text, Color color)
        {
            this.startIndex = startIndex;
            this.span = span;
            this.endIndex = this.startIndex + this.span;
            this.text = text;
            this.color = color;
        }
        #endregion

        internal void ResetBounds()
        {
            this.bounds = Rectangle.Empty;
        }

        internal void SetBounds(Rectangle newBounds)
        {
            this.bounds = newBounds;
        }
    }
    #endregion
}
