/*
 * Extension methods on PDFsharp pages that stack images and centred captions down a page, with the
 * caller passing a float top and getting the advanced position back. Margins are 50 left, right
 * and top with 62 bottom in portrait, and 62 left with 50 elsewhere in landscape. FitImageOnPage
 * scales an image into the remaining space, DrawImageWithCaption draws it and then calls
 * DrawCaption, and TryDrawImage runs the same fit without drawing to tell the caller whether to
 * start a new page.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Timers;

using System.Data.SQLite;
using System.Linq;
using System.Runtime.InteropServices;
using System.Web;

using PdfSharp;
using PdfSharp.Drawing;
using PdfSharp.Drawing.Layout;
using PdfSharp.Pdf;

public static class PdfPageExtensions
{
    private const int HeaderLineCount = 6;

    /// <summary>
    /// Example: a portrait 595x842 page gives (50, 50, 495, 730), i.e. 842-50-62 high; landscape
    /// puts the wider 62 margin on the left and 50 at the bottom.
    /// </summary>
    public static PdfSharp.Drawing.XRect GetMarginRect(this PdfPage page)
    {
        if (page.Orientation == PdfSharp.PageOrientation.Landscape)
        {
            return new PdfSharp.Drawing.XRect(62.0, 50.0, (double)page.Width - 62.0 - 50.0, (double)page.Height - 100.0);
        }
        return new PdfSharp.Drawing.XRect(50.0, 50.0, (double)page.Width - 100.0, (double)page.Height - 50.0 - 62.0);
    }

    /// <summary>
    /// Helper method to get a region of the page between the side margins.
    /// </summary>
    /// <param name="page">The page.</param>
    /// <param name="top">Y position of the region.</param>
    /// <param name="height">Height of the region.</param>
    /// <returns>The region.</returns>
    public static PdfSharp.Drawing.XRect GetRectAtOffset(this PdfPage page, double top, double height)
    {
        if (page.Orientation == PdfSharp.PageOrientation.Landscape)
        {
            return new PdfSharp.Drawing.XRect(62.0, top, (double)page.Width - 62.0 - 50.0, height);
        }
        return new PdfSharp.Drawing.XRect(50.0, top, (double)page.Width - 100.0, height);
    }

    /// <summary>
    /// Helper method to check whether a picture can be placed on the indicated PDF page.
    /// </summary>
    /// <param name="page">The page to place the image on.</param>
    /// <param name="image">The image.</param>
    /// <param name="top">Y position on page.</param>
    /// <returns>true if the image does not require a new page; otherwise false.</returns>
    public static bool TryDrawImage(this PdfPage page, System.Drawing.Image image, float top)
    {
        try
        {
            RectangleF sourceRectangle = new RectangleF(0f, 0f, image.Width, image.Height);
            PdfSharp.Drawing.XFont xFont = PdfReportBuilder.CreateDefaultFont();
            // Reserves room for a caption line (default font height plus 12) below the image; only
            // the new-page flag is used, and any exception counts as not fitting.
            FitImageOnPage(page, image, top, xFont.Height + 12, out var willRequireNewPage);
            return !willRequireNewPage;
        }
        catch
        {
            return false;
        }
    }

    public static float DrawTextBlock(this PdfPage page, string text, float top)
    {
        // An 18pt title font; the caption region is the font height plus 6 tall.
        PdfSharp.Drawing.XFont xFont = PdfReportBuilder.CreateTitleFont(18);
        var xGraphics = XGraphics.FromPdfPage(page);

        try
        {
            DrawCaption(xGraphics, text, xFont, page.GetRectAtOffset(top, xFont.Height + 6), ref top);
        }
        catch
        {
        }
        finally
        {
            xGraphics.Dispose();
        }

        return top;
    }

    public static float DrawImageWithCaption(this PdfPage page, System.Drawing.Image image, float top, string caption)
    {
        // A null image draws nothing and leaves the position unchanged.
        if (image == null)
        {
            return top;
        }

        var xGraphics = XGraphics.FromPdfPage(page);

        try
        {
            RectangleF sourceRectangle = new RectangleF(0f, 0f, image.Width, image.Height);
            RectangleF rectangleF;
            PdfSharp.Drawing.XFont xFont = PdfReportBuilder.CreateDefaultFont();
            top += 6f;

            // The same reserved caption height as TryDrawImage, so both agree on fit; the new-page
            // flag is ignored here because the image is shrunk to fit.
            rectangleF = FitImageOnPage(page, image, top, xFont.Height + 12, out var _);
            // Height is 0 when no vertical space remains, so nothing is drawn and only the 6pt gap
            // is added to top.
            if (rectangleF.Height > 0f)
            {
                // The PDFsharp Core build takes no System.Drawing image, so the image goes in as PNG.
                using (System.IO.MemoryStream imageStream = new System.IO.MemoryStream())
                {
                    image.Save(imageStream, System.Drawing.Imaging.ImageFormat.Png);
                    xGraphics.DrawImage(XImage.FromStream(imageStream), new XRect(rectangleF.X, rectangleF.Y, rectangleF.Width, rectangleF.Height), new XRect(sourceRectangle.X, sourceRectangle.Y, sourceRectangle.Width, sourceRectangle.Height), XGraphicsUnit.Point);
                }
                // Next content, starting with the caption, begins at the bottom of the scaled
                // image.
                top = rectangleF.Bottom;

                DrawCaption(xGraphics, caption, xFont, page.GetRectAtOffset(top, xFont.Height + 6), ref top);
            }
            return top;
        }
        catch (Exception value)
        {
            Console.Write(value.Message);
            return top;
        }
        finally
        {
            xGraphics.Dispose();
        }
    }
    /// <summary>
    /// Always adds a 6pt gap; with text it adds the font height plus 12 more. Example: font height
    /// 14 and top 100 gives 106, then 132. The region is computed by the caller from the old top.
    /// </summary>
    internal static void DrawCaption(XGraphics graphics, string text, PdfSharp.Drawing.XFont font, PdfSharp.Drawing.XRect region, ref float top)
    {
        top += 6f;
        if (string.IsNullOrEmpty(text))
        {
            return;
        }
        new XTextFormatter(graphics)
        {
            Alignment = XParagraphAlignment.Center
        }.DrawString(text, font, XBrushes.Black, region, XStringFormats.TopLeft);
        top = top + font.Height + 6f + 6f;
    }
    /// <summary>
    /// Starts from the image's pixel size at the left margin, caps the width at page width minus
    /// 100, then caps the height at the space left above the bottom margin after reserved text,
    /// clamped to 0. Example: portrait 595x842, image 1000x500, top 100, text 26 scales to
    /// 495x247.5, and the available 654 fits it.
    /// </summary>
    private static RectangleF FitImageOnPage(PdfPage page, Image image, float top, float additionalTextHeight, out bool requiresNewPage)
    {
        requiresNewPage = false;
        double num;
        RectangleF rectangleF;
        if (page.Orientation == PdfSharp.PageOrientation.Landscape)
        {
            rectangleF = new RectangleF(62f, top, image.Width, image.Height);
            num = Math.Max((double)page.Height - 50.0 - (double)top - (double)additionalTextHeight, 0.0);
        }
        else
        {
            rectangleF = new RectangleF(50f, top, image.Width, image.Height);
            num = Math.Max((double)page.Height - 62.0 - (double)top - (double)additionalTextHeight, 0.0);
        }
        if ((double)rectangleF.Width > (double)page.Width - 100.0)
        {
            rectangleF.Width = (float)((double)page.Width - 100.0);
            rectangleF.Height = rectangleF.Width * (float)image.Height / (float)image.Width;
        }
        if ((double)rectangleF.Height > num)
        {
            // Flags a new page only when the overflow exceeds the reserved text height and top is
            // past 50+text+18, so an image near the page top is shrunk instead. Example: top 600
            // leaves 154; 247.5 overflows by 93.5, so the flag is set and the image becomes about
            // 311x154.
            requiresNewPage = (double)rectangleF.Height - num > (double)additionalTextHeight && (double)top > 50.0 + (double)additionalTextHeight + 18.0;
            rectangleF.Height = (float)num;
            // Recomputes the width from the clamped height to keep the aspect ratio.
            rectangleF.Width = (float)image.Width * rectangleF.Height / (float)image.Height;
        }
        return rectangleF;
    }
}
