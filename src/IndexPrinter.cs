/*
 * Lays out an index on pages inserted at the front of a PDF, each row carrying dotted leaders, a
 * right-aligned page number and a link to that page. CountPages must run first, because it sets
 * the entry font, line height and entries per page that DrawIndex reads, and DrawIndex returns
 * false while entriesPerPage is below one. Page geometry comes from the document's first page,
 * using its longer side as the height and its shorter side, less 50-point margins on each side, as
 * the width.
 */
using PdfSharp.Drawing;
using PdfSharp.Drawing.Layout;
using PdfSharp.Pdf;
using System.Collections.Generic;
using System;

internal class IndexPrinter
{
    private const int LineSpacing = 6;
    private string title;
    private List<IndexEntry> entries;
    private XFont entryFont;
    private int entriesPerPage;
    private bool alternateShading;
    private int lineHeight;

    internal bool AlternateShading
    {
        get => this.alternateShading;
        set => this.alternateShading = value;
    }

    internal int EntryCount => this.entries.Count;

    internal IndexPrinter(string title)
    {
        this.title = title;
        this.entries = new List<IndexEntry>();
    }

    /// <summary>
    /// Rounds up: with 45 entries and 20 per page, 45 / 20 gives 2, and 2 * 20 is below 45, so 3
    /// pages. No entries gives 0.
    /// </summary>
    internal int CountPages(PdfPage page)
    {
        this.entryFont = PdfReportBuilder.CreateDefaultFont();
        this.lineHeight = this.entryFont.Height + 6;
        this.ComputeEntriesPerPage(Math.Max((double)page.Width, (double)page.Height), this.lineHeight);
        if (this.entriesPerPage < 1)
        {
            return 0;
        }
        int num = this.entries.Count / this.entriesPerPage;
        if (num * this.entriesPerPage < this.entries.Count) //增加一页
        {
            num++;
        }
        return num;
    }

    internal void AddEntry(string text, int pageNumber, bool isHeading)
    {
        IndexEntry indexEntry = new IndexEntry();
        indexEntry.Text = text;
        indexEntry.PageNumber = pageNumber;
        indexEntry.IsHeading = isHeading;
        IndexEntry item = indexEntry;
        this.entries.Add(item);
    }

    /// <summary>
    /// Each call adds pageOffset to every entry's stored PageNumber, and that shifted number is
    /// both printed and used as the link target.
    /// </summary>
    internal bool DrawIndex(PdfDocument document, int pageOffset)
    {
        // Only this page's size is read; the index pages are inserted ahead of it.
        PdfPage pdfPage = document.Pages[0]; //获取第一页
        XGraphics xgraphics = null;
        XRect xrect;
        PdfRectangle pdfRectangle;
        XTextFormatter xtextFormatter = null;
        if (this.entriesPerPage < 1)
        {
            return false;
        }
        XFont titleFont = PdfReportBuilder.CreateFont(18.0);
        XFont headingFont = PdfReportBuilder.CreateBoldFont(this.entryFont);
        double contentWidth = Math.Min((double)pdfPage.Width, (double)pdfPage.Height) - 100.0;
        double indent = 18.0;
        // A row may start until Y passes this line, which lies 62 points plus one line spacing
        // above the bottom edge.
        double bottomLimit = Math.Max((double)pdfPage.Width, (double)pdfPage.Height) - 62.0 - 6.0;
        xrect = new XRect(50.0, 50.0, contentWidth, (double)this.lineHeight);
        int pageIndex = 0;
        for (int i = 0; i < this.entries.Count; i++)
        {
            IndexEntry entry = this.entries[i];
            entry.PageNumber = entry.PageNumber + pageOffset;
            XFont font = this.entries[i].SelectFont(this.entryFont, headingFont);
            bool newPage = false;
            if (this.entries[i].IsHeading)
            {
                // A heading needs room for twice its font height, otherwise it moves to a new
                // page.
                if (xrect.Y > bottomLimit - font.Height * 2.0)
                {
                    newPage = true;
                }
            }
            else if (xrect.Y > bottomLimit - font.Height)
            {
                newPage = true;
            }
            if (newPage || i == 0)
            {
                xgraphics?.Dispose();
                // pageIndex counts the index pages already inserted, so they land in order ahead
                // of the document's own pages.
                pdfPage = document.InsertPage(pageIndex);
                xgraphics = XGraphics.FromPdfPage(pdfPage);
                xtextFormatter = new XTextFormatter(xgraphics);
                xtextFormatter.Alignment = XParagraphAlignment.Center;
                xrect.Y = 50.0;
                xtextFormatter.DrawString(this.title, titleFont, XBrushes.Black, xrect, XStringFormats.TopLeft);
                xrect.Y += (double)titleFont.Height + 6.0;
                pageIndex++;
            }
            string text;
            if (this.entries[i].IsHeading)
            {
                xrect.X = 50.0;
                xrect.Width = contentWidth;
                text = this.entries[i].Text;
            }
            else
            {
                xrect.X = 50.0 + indent;
                xrect.Width = contentWidth - indent;
                // The leader stops short of the page number's measured width so the right-aligned
                // number drawn in the same rectangle does not overlap it.
                text = this.PadWithDots(this.entries[i].Text, xgraphics, font, xrect.Width - this.entries[i].MeasureNumberWidth(xgraphics, font));
            }
            // Parity follows the entry's position in the whole list, not its row on the current
            // page.
            if (this.AlternateShading && i % 2 == 0)
            {
                xgraphics.DrawRectangle(XBrushes.SeaShell, xrect);
            }
            xtextFormatter.Alignment = XParagraphAlignment.Left;
            xtextFormatter.DrawString(text, font, XBrushes.Black, xrect, XStringFormats.TopLeft);
            if (!this.entries[i].IsHeading)
            {
                xtextFormatter.Alignment = XParagraphAlignment.Right;
                xtextFormatter.DrawString(this.entries[i].PageNumber.ToString(), this.entryFont, XBrushes.Black, xrect, XStringFormats.TopLeft);
            }
            // PDF coordinates start at the bottom-left, so the row's bottom is flipped against the
            // page height.
            pdfRectangle = new PdfRectangle(new XPoint(xrect.X, (double)pdfPage.Height - xrect.Bottom), new XSize(xrect.Width, xrect.Height));
            pdfPage.AddDocumentLink(pdfRectangle, this.entries[i].PageNumber);
            xrect.Y += (double)this.lineHeight;
        }
        xgraphics?.Dispose();
        return true;
    }

    /// <summary>
    /// Adds a space, then dots one at a time until the measured width reaches width; the result can
    /// overshoot by one dot, and text already wider gets only the space.
    /// </summary>
    private string PadWithDots(string text, XGraphics graphics, XFont font, double width)
    {
        text += " ";
        while (graphics.MeasureString(text, font).Width < width)
        {
            text += ".";
        }
        return text;
    }

    private void ComputeEntriesPerPage(double pageLength, int rowHeight)
    {
        this.entriesPerPage = 0;
        if (this.entries.Count > 0)
        {
            // Usable height: top margin 50, bottom 62, one line spacing, and the title row.
            double num = pageLength - 50.0 - 62.0 - 6.0 - (double)PdfReportBuilder.CreateFont(18.0).Height;
            this.entriesPerPage = (int)(num / (double)rowHeight);
        }
    }
}
