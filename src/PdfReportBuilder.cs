/*
 * Assembles a PDF report item by item, then finishes it with an index, footers, a cover page and a
 * watermark before saving. The Export and Add methods place content at a running vertical cursor
 * on the current page. Table-like content goes to section writers, which take the current page and
 * cursor, render, and hand back the page and position where they stopped. Each item records an
 * index entry using the page count at that moment. BuildAndSave must run after all content is
 * added, because it numbers pages from the document as it stands and inserts the cover page at the
 * front.
 */
using PdfSharp.Drawing;
using PdfSharp.Drawing.Layout;
using PdfSharp.Pdf;
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using PCSWMM;

internal class PdfReportBuilder : IExporter
{
    private const string DraftText = "DRAFT";

    private const double WatermarkFontSize = 128;

    internal const int PageMargin = 50;

    internal const int FooterBandHeight = 62;

    internal const int TextMargin = 50;

    /// <summary>
    /// Being static, this is shared by every instance; DrawFooter puts it above the page text in
    /// each footer's centre column.
    /// </summary>
    internal static string ReportTitle;
    private PdfDocument document;
    private string projectName;
    private IndexPrinter indexPrinter;
    /// <summary>
    /// When true and a project is loaded, footers show the project's own engine version instead of
    /// the fixed default.
    /// </summary>
    private bool useProjectSwmmVersion;

    internal const int TitleFontSize = 18;

    private PdfPage currentPage;

    /// <summary>
    /// Vertical position for the next item on currentPage; it is reset to 50 on each new page and
    /// replaced by the value each writer returns.
    /// </summary>
    private float cursorY;

    /// <summary>
    /// Only pages created after ExportText sets this are landscape; earlier pages keep their
    /// orientation.
    /// </summary>
    private bool landscape;

    /// <summary>
    /// Each kind of caption has its own counter, except that tableNumber is shared by AddTable,
    /// AddDelimitedText and ExportGridRows.
    /// </summary>
    private int figureNumber = 1;

    private int tableNumber = 1;

    private int timeSeriesNumber = 1;

    /// <summary>
    /// These flags give an outline heading only to the first section of each kind; firstTable is
    /// shared by delimited text and grid rows, and AddTable never sets a heading.
    /// </summary>
    private bool firstTimeSeries = true;

    private bool firstTable = true;

    private bool firstSelection = true;

    private int selectionNumber = 1;

    /// <summary>
    /// Fonts are registered before anything is drawn. The project name is read once here, so a
    /// later change of project does not reach the footers.
    /// </summary>
    internal PdfReportBuilder(bool projectSwmmVersion = false)
    {
        useProjectSwmmVersion = projectSwmmVersion;
        PdfFontResolver.Register();
        document = new PdfDocument();
        indexPrinter = new IndexPrinter(Localizer2.GetLocalizedString("9947"));
        LoadProjectName();
    }

    /// <summary>
    /// With neither engine running, the name comes from the radar data manager's shape file;
    /// otherwise it comes from the project and stays null when gclass1_0 is null, which prints as
    /// empty in the footer.
    /// </summary>
    private void LoadProjectName()
    {
        FormMain mainForm = AppContext.MainForm;
        if (!mainForm.IsEpanetEngine() && !mainForm.IsSwmmEngine())
        {
            projectName = mainForm.radarDataManager.GetShapeFileName();
            return;
        }
        projectName = mainForm.gclass1_0?.ProjectName;
    }

    internal void CompleteJob(ReportItem reportItem)
    {
        try
        {
            // Nothing is built without a target path or when no page was ever added, because
            // BuildAndSave reads the first page.
            if (!string.IsNullOrEmpty(reportItem.PDFPath) && document.Pages.Count > 0)
            {
                BuildAndSave(reportItem);
                // Opening and emailing happen only if the save actually produced a file.
                if (File.Exists(reportItem.PDFPath))
                {
                    if (reportItem.enabled)
                    {
                        AppHelpers.OpenFileInBackground(reportItem.PDFPath);
                    }
                    if (reportItem.EmailPdf)
                    {
                        if (reportItem.EmailViaChi)
                        {
                            reportItem.CreateEmail()?.SendEmailAsync();
                        }
                        else
                        {
                            reportItem.SendEmail();
                        }
                    }
                }
            }
        }
        catch (Exception ex)
        {
            // Any exception, including one from sending email, is reported by putting its message
            // where the path was, rather than rethrowing.
            reportItem.SetPdfPath(ex.Message);
        }
    }

    internal void BuildAndSave(IReportOptions options)
    {
        try
        {
            // num is 1 when there is a cover page and shifts every page number by one, because the
            // cover page is inserted only after the footers are drawn.
            int num = (options.AddCoverPage ? 1 : 0);
            PdfPage pdfPage = document.Pages[0];
            int pages = indexPrinter.CountPages(pdfPage) + num;
            // DrawIndex runs only when there is a cover page; if it returns true, the first page
            // is read again before its outline entry is attached.
            if (options.AddCoverPage && indexPrinter.DrawIndex(document, pages))
            {
                pdfPage = document.Pages[0];
                PdfExtensions.CreateOutline(pdfPage, Localizer2.GetLocalizedString("8630"));
            }
            // Order matters: drawing footers before the cover page exists leaves the cover without
            // a footer, and watermarking afterwards includes the cover.
            if (options.AddFooter)
            {
                AddFooters(num);
            }
            if (options.AddCoverPage)
            {
                AddCoverPage(options.Name);
            }
            if (options.MarkAsDraft)
            {
                MarkAllPagesAsDraft();
            }
            PdfExtensions.AddOutlinesToDocument(document);
            document.Save(options.PDFPath);
        }
        catch (Exception ex)
        {
            // The failure message goes through SetPdfPath instead of being thrown to the caller.
            options.SetPdfPath("Failed creating PDF file: \r\n" + ex.Message);
        }
    }

    private void MarkAllPagesAsDraft()
    {
        for (int i = 0; i < document.Pages.Count; i++)
        {
            DrawWatermark(document.Pages[i], "DRAFT");
        }
    }

    internal static XFont CreateDefaultFont()
    {
        return CreateFont(12.0);
    }

    /// <summary>
    /// A Chinese interface gets KaiTi with Unicode encoding; every other language uses Verdana.
    /// </summary>
    internal static XFont CreateFont(double size)
    {
        if (Localizer2.GetLanguage() == Localizer2.Languages.Chinese)
        {
            XPdfFontOptions options = new XPdfFontOptions(PdfFontEncoding.Unicode, PdfFontEmbedding.Default);
            return new XFont("KaiTi", size, XFontStyleEx.Regular, options);
        }
        return new XFont("Verdana", size);
    }

    private XFont CreateFooterFont()
    {
        return CreateFont(9.0);
    }

    /// <summary>
    /// Keeps the given font's family and size and only switches the style to bold, repeating the
    /// Unicode options for Chinese.
    /// </summary>
    internal static XFont CreateBoldFont(XFont font)
    {
        if (Localizer2.GetLanguage() == Localizer2.Languages.Chinese)
        {
            XPdfFontOptions options = new XPdfFontOptions(PdfFontEncoding.Unicode, PdfFontEmbedding.Default);
            return new XFont(font.Name2, font.Size, XFontStyleEx.Bold, options);
        }
        return new XFont(font.Name2, font.Size, XFontStyleEx.Bold);
    }

    internal static XFont CreateTitleFont(int size = 18)
    {
        return CreateFont(size);
    }

    private void AddCoverPage(string title)
    {
        // Inserting at index 0 pushes every existing page back by one, which the footer page
        // offset has already counted.
        PdfPage pdfPage = document.InsertPage(0);
        XGraphics xGraphics = XGraphics.FromPdfPage(pdfPage);
        double top = 100.0;
        XRect layoutRectangle = new XRect(50.0, top, (double)pdfPage.Width - 100.0, top);
        XFont xFont = CreateTitleFont(18);
        XTextFormatter xTextFormatter = new XTextFormatter(xGraphics);
        string projectFileLine;
        FormMain formMain = AppContext.MainForm;
        if ((formMain.IsSwmmEngine() || formMain.IsEpanetEngine()) && formMain.gclass1_0 != null && !string.IsNullOrEmpty(formMain.gclass1_0.ProjectName))
        {
            projectFileLine = Localizer2.GetLocalizedString("6481") + " " + formMain.gclass1_0.ProjectName + ".inp";
        }
        else
        {
            projectFileLine = string.Empty;
        }
        // The text box is ten title lines tall; only its Y changes from line to line.
        layoutRectangle.Height = xFont.Height * 10.0;
        xTextFormatter.Alignment = XParagraphAlignment.Center;
        DrawCoverLine(Localizer2.GetLocalizedString("9948"), xGraphics, xTextFormatter, xFont, layoutRectangle, ref top);
        // The title block starts just above the vertical centre, higher by one font height plus
        // the 6-point gap.
        top = (double)pdfPage.Height / 2.0 - xFont.Height - 6.0;
        DrawCoverLine(title, xGraphics, xTextFormatter, xFont, layoutRectangle, ref top);
        // From here on, the project line, the licence line and the date all use the 16-point font.
        xFont = CreateTitleFont(16);
        DrawCoverLine(projectFileLine, xGraphics, xTextFormatter, xFont, layoutRectangle, ref top);
        // The bottom block starts 100 points above the page bottom, raised by one line, the gap
        // and the height the project line needs, whether or not that line was drawn.
        top = (double)pdfPage.Height - 100.0 - xFont.Height - 6.0 - MeasureTextHeight(xGraphics, projectFileLine, xFont, layoutRectangle.Width);
        string fileStr_2 = LicenseManager.CurrentLicense?.method_13();
        if (!string.IsNullOrEmpty(fileStr_2))
        {
            DrawCoverLine(fileStr_2, xGraphics, xTextFormatter, xFont, layoutRectangle, ref top);
        }
        DrawCoverLine(DateTime.Now.ToString("MMMM d, yyyy"), xGraphics, xTextFormatter, xFont, layoutRectangle, ref top);
        PdfExtensions.CreateOutline(pdfPage, "Cover Page");
        xGraphics.Dispose();
    }

    /// <summary>
    /// Estimates wrapped height from the one-line width. The line count is the width ratio rounded
    /// up, plus one more line when the last line ends within 20 points of full. E.g. text 250 wide
    /// in a width of 100 gives 3 lines, and text 200 wide also gives 3, since 2 lines would be
    /// exactly full.
    /// </summary>
    private double MeasureTextHeight(XGraphics graphics, string text, XFont font, double width)
    {
        XSize xSize = graphics.MeasureString(text, font);
        int num = (int)(xSize.Width / width);
        if ((double)num * width < xSize.Width)
        {
            num++;
        }
        if ((double)num * width - 20.0 < xSize.Width)
        {
            num++;
        }
        return (double)num * font.Height;
    }

    private void DrawCoverLine(string text, XGraphics graphics, XTextFormatter formatter, XFont font, XRect rect, ref double y)
    {
        if (!string.IsNullOrEmpty(text))
        {
            // rect is a struct copy, so moving it does not affect the caller; the caller's
            // position advances only through y.
            rect.Y = y;
            formatter.DrawString(text, font, XBrushes.Black, rect, XStringFormats.TopLeft);
            y += MeasureTextHeight(graphics, text, font, rect.Width) + 6.0;
        }
    }

    private void AddFooters(int pageOffset)
    {
        // Numbering starts after the offset and the total includes it; e.g. with a cover page and
        // 5 pages, the numbers run 2 to 6 with a total of 6.
        int pageNumber = pageOffset + 1;
        int pageCount = document.Pages.Count + pageOffset;
        int topGap = 12;
        XFont footerFont = CreateFooterFont();
        foreach (PdfPage page in document.Pages)
        {
            string pageText = string.Format(Localizer2.GetLocalizedString("9949"), pageNumber, pageCount);
            XGraphics xGraphics = XGraphics.FromPdfPage(page);
            XRect layoutRectangle;
            // Landscape pages are drawn in a frame rotated 90 degrees about the centre. The band
            // therefore uses the page height as its width and is shifted by half the width-height
            // difference on both axes.
            if (page.Orientation == PdfSharp.PageOrientation.Landscape)
            {
                RotateAroundCenter(page, xGraphics, 90.0);
                double rotationShift = ((double)page.Width - (double)page.Height) / 2.0;
                layoutRectangle = new XRect(50.0 + rotationShift, (double)page.Height + rotationShift + (double)topGap - 62.0, (double)page.Height - 100.0, 50 - topGap);
            }
            else
            {
                // The band starts 50 points above the bottom and is 38 points tall, within
                // 50-point side margins.
                layoutRectangle = new XRect(50.0, (double)page.Height + (double)topGap - 62.0, (double)page.Width - 100.0, 50 - topGap);
            }
            DrawFooter(xGraphics, layoutRectangle, footerFont, pageText);
            pageNumber++;
        }
    }

    private void DrawFooter(XGraphics graphics, XRect rect, XFont font, string pageText)
    {
        // All three blocks share one rectangle and differ only in alignment: project name and
        // today's date on the left, report title and page text in the centre, application and
        // engine versions on the right.
        string leftText = projectName + "\r\n" + DateTime.Now.ToString("MMMM d, yyyy");
        string centerText = ReportTitle + "\r\n" + pageText;
        string rightText = "PCSWMM " + FormWelcome.GetFileVersion() + "\r\n";
        ProjectFile project = AppContext.MainForm.gclass1_0;
        // The engine line follows the running engine: the network engine when it runs, the
        // project's own version when asked for and a project exists, and otherwise a fixed
        // version.
        if (AppContext.MainForm.IsEpanetEngine())
        {
            rightText += "EPANET " + EngineWrapper.GetVersionName(PCSWMM.EPANET.VEPANET.EPANET2_2);
        }
        else if (useProjectSwmmVersion && project != null)
        {
            rightText = rightText + "SWMM " + SwmmVersions.GetName(project.swmmVersion);
        }
        else
        {
            rightText = rightText + "SWMM " + SwmmVersions.GetName(SwmmVersions.SwmmVersion.SWMM5_2_4);
        }
        XTextFormatter xTextFormatter = new XTextFormatter(graphics)
        {
            Alignment = XParagraphAlignment.Left
        };
        xTextFormatter.DrawString(leftText, font, XBrushes.Black, rect, XStringFormats.TopLeft);
        xTextFormatter.Alignment = XParagraphAlignment.Center;
        xTextFormatter.DrawString(centerText, font, XBrushes.Black, rect, XStringFormats.TopLeft);
        xTextFormatter.Alignment = XParagraphAlignment.Right;
        xTextFormatter.DrawString(rightText, font, XBrushes.Black, rect, XStringFormats.TopLeft);
        // This disposes the graphics created by AddFooters, so that object must not be used after
        // the call.
        graphics.Dispose();
    }

    private void DrawWatermark(PdfPage page, string text)
    {
        XFont watermarkFont = CreateFont(128.0);
        XGraphics xGraphics = XGraphics.FromPdfPage(page);
        XSize xSize = xGraphics.MeasureString(text, watermarkFont);
        // Rotating by minus the angle of the page diagonal makes the text run corner to corner;
        // e.g. about -54.7 degrees for a 595 by 842 page.
        RotateAroundCenter(page, xGraphics, -Math.Atan((double)page.Height / (double)page.Width) * 180.0 / Math.PI);
        XGraphicsPath xGraphicsPath = new XGraphicsPath();
        // The position centres the measured text on the page, and rotating about the centre keeps
        // it centred.
        xGraphicsPath.AddString(text, watermarkFont.FontFamily, XFontStyleEx.BoldItalic, 128.0, new XPoint(((double)page.Width - xSize.Width) / 2.0, ((double)page.Height - xSize.Height) / 2.0), XStringFormats.TopLeft);
        Color gray = Color.Gray;
        // Only the letter outlines are stroked, in gray with alpha 64 out of 255.
        XPen xPen = new XPen(XColor.FromArgb(64, gray.R, gray.G, gray.B), 2.0);
        xGraphics.DrawPath(xPen, xGraphicsPath);
        xGraphics.Dispose();
    }

    /// <summary>
    /// Translating to the centre, rotating, then translating back makes the rotation pivot on the
    /// page centre instead of the top-left origin.
    /// </summary>
    private void RotateAroundCenter(PdfPage page, XGraphics graphics, double angle)
    {
        graphics.TranslateTransform((double)page.Width / 2.0, (double)page.Height / 2.0);
        graphics.RotateTransform(angle);
        graphics.TranslateTransform(-((double)page.Width) / 2.0, -((double)page.Height) / 2.0);
    }

    /// <summary>
    /// Always opens a fresh page for the heading and indexes it on that page, with the flag set to
    /// true, unlike figure entries.
    /// </summary>
    public void ExportText(string title, bool useLandscape)
    {
        landscape = useLandscape;
        AddNewPage();
        PdfExtensions.CreateOutline(currentPage, title);
        indexPrinter.AddEntry(title, document.Pages.Count, true);
    }

    public void ExportFile(string path, string caption)
    {
        Image image = AppHelpers.LoadImageFromFile(path);
        // A null image is skipped and uses no figure number.
        if (image != null)
        {
            ExportImage(image, caption);
        }
    }

    public void ExportImage(Image image, string caption)
    {
        EnsurePage();
        // When TryDrawImage returns false, a new page is started before the image is drawn.
        if (!PdfPageExtensions.TryDrawImage(currentPage, image, cursorY))
        {
            AddNewPage();
        }
        caption = Localizer2.GetLocalizedString("9950") + AppConstants.WordSpacing() + figureNumber + AppConstants.ColonSeparator() + " " + caption;
        figureNumber++;
        cursorY = PdfPageExtensions.DrawImageWithCaption(currentPage, image, cursorY, caption);
        // The index records document.Pages.Count, meaning the last page, as the figure's page.
        indexPrinter.AddEntry(caption, document.Pages.Count, false);
    }

    public void ExportAs(PCSWMM.FileType fileType, string caption)
    {
        EnsurePage();
        TimeSeriesSection @object = new TimeSeriesSection(currentPage, cursorY, fileType, indexPrinter);
        @object.SetNamePrefix(Localizer2.GetLocalizedString("299"));
        @object.SetFooter(caption);
        if (firstTimeSeries)
        {
            firstTimeSeries = false;
            @object.SetOutlineTitle(Localizer2.GetLocalizedString("299"));
        }
        // Render may finish on another page, so both the returned position and GetPage replace the
        // builder's own page and cursor.
        cursorY = @object.Render(timeSeriesNumber);
        timeSeriesNumber++;
        currentPage = @object.GetPage();
    }

    public void AddTable(Func<DataTable> createTable, Action<PdfTableReport> configure, string caption)
    {
        EnsurePage();
        // Unlike the other table methods, this sets no name prefix or outline heading, though it
        // shares tableNumber with them.
        PdfDataTableWriter @object = new PdfDataTableWriter(createTable, configure, indexPrinter, currentPage, cursorY);
        @object.SetFooter(caption);
        cursorY = @object.Render(tableNumber);
        tableNumber++;
        currentPage = @object.GetPage();
    }

    public void AddDelimitedText(string caption, string text)
    {
        EnsurePage();
        PdfDelimitedTextWriter @object = new PdfDelimitedTextWriter(text, indexPrinter, currentPage, cursorY, '\t');
        @object.SetNamePrefix(Localizer2.GetLocalizedString("472"));
        @object.SetFooter(caption);
        if (firstTable)
        {
            firstTable = false;
            @object.SetOutlineTitle(Localizer2.GetLocalizedString("6105"));
        }
        cursorY = @object.Render(tableNumber);
        tableNumber++;
        currentPage = @object.GetPage();
    }

    public void ExportGridRows(DataGridView grid, List<int> columnIndices, string caption)
    {
        EnsurePage();
        GridViewSection @object = new GridViewSection(currentPage, cursorY, grid, columnIndices, indexPrinter);
        @object.SetNamePrefix(Localizer2.GetLocalizedString("472"));
        @object.SetFooter(caption);
        if (firstTable)
        {
            firstTable = false;
            @object.SetOutlineTitle(Localizer2.GetLocalizedString("6105"));
        }
        cursorY = @object.Render(tableNumber);
        tableNumber++;
        currentPage = @object.GetPage();
    }

    public void ExportGridSelection(DataGridView grid, List<int> columnIndices, string caption)
    {
        EnsurePage();
        GridViewSection @object = new GridViewSection(currentPage, cursorY, grid, columnIndices, indexPrinter);
        @object.SetNamePrefix(Localizer2.GetLocalizedString("321"));
        @object.SetFooter(caption);
        // Selections use their own counter and heading, so they are numbered apart from tables.
        if (firstSelection)
        {
            firstSelection = false;
            @object.SetOutlineTitle(Localizer2.GetLocalizedString("9929"));
        }
        cursorY = @object.Render(selectionNumber);
        selectionNumber++;
        currentPage = @object.GetPage();
    }

    /// <summary>
    /// Sections and images reuse the current page; only the first call in a document creates one.
    /// </summary>
    private void EnsurePage()
    {
        if (currentPage == null)
        {
            AddNewPage();
        }
    }

    private void AddNewPage()
    {
        currentPage = document.AddPage();
        cursorY = 50f;
        if (landscape)
        {
            currentPage.Orientation = PdfSharp.PageOrientation.Landscape;
        }
    }

}
