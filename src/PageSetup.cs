/*
 * Keeps a print page's paper choice, orientation and margins in step with a PrintDocument's
 * default page settings and with the page's own layout. Paper sizes come from the printer in
 * hundredths of an inch and are stored in paperSize as inches or millimetres, according to the
 * page's unit system. Each change of paper, orientation or margins runs the same steps in order:
 * it pushes the setting to the PrintDocument, resizes the page to the paper, rescales the page's
 * objects when the paper's shape changed, refreshes the layout and invalidates the canvas image.
 * Most members reach through page and printDocument, so both need to be set.
 */
using System;
using System.Drawing.Design;
using PCSWMM.Print;
using Nevron.UI.WinForm.Controls;
using Nevron.GraphicsCore;
using PCSWMM.Enums;
using System.Windows.Forms.Design;
using System.Windows.Forms;
using PCSWMM;
using System.Drawing.Printing;

public class PageSetup
{
    private string paperName;
    private bool isLandscape;
    private PageMargins margins;
    private FloatSize paperSize;
    private PrintDocument printDocument;
    internal PropertyGrid propertyGrid;
    internal PrintPage page;
    /// <summary>
    /// Assigning the current name again does nothing. A different name goes through SelectPaper,
    /// which shows a message when the printer has no paper of that name and then leaves the name
    /// unchanged.
    /// </summary>
    public string Paper
    {
        get
        {
            return this.paperName;
        }
        set
        {
            string name = value;
            if (this.paperName != name)
            {
                this.SelectPaper(name, true, out bool notFound);
            }
        }
    }
    public FloatSize PaperSize
    {
        get
        {
            return this.paperSize;
        }
    }
    public bool IsLandscape
    {
        get
        {
            return this.isLandscape;
        }
        // Objects are scaled only when the orientation actually changed. Any exception is
        // swallowed, so a failure partway leaves isLandscape already updated.
        set
        {
            try
            {
                bool orientationChanged = this.isLandscape != value;
                this.isLandscape = value;
                if (this.page != null)
                {
                    this.page.GetPrintDocument().DefaultPageSettings.Landscape = this.isLandscape;
                    this.propertyGrid.Refresh();
                    this.page.ResizeToPaper();
                    if (this.page.Canvas != null)
                    {
                        this.page.Canvas.RebuildPageImage();
                    }
                    // The ratios come from the size after ResizeToPaper: a page now 10 wide and
                    // 7.5 high gives widthRatio 1.333 and heightRatio 0.75.
                    float widthRatio;
                    float heightRatio = this.page.RealSize.Height / this.page.RealSize.Width;
                    widthRatio = (this.page.RealSize.Width / this.page.RealSize.Height);
                    if (orientationChanged)
                    {
                        this.page.ScaleObjects(widthRatio, heightRatio);
                    }
                    this.page.RefreshLayout();
                    if (this.page.Canvas != null)
                    {
                        this.page.Canvas.InvalidatePageImage();
                    }
                }
            }
            catch
            {
            }
        }
    }
    public PageMargins Margins
    {
        get
        {
            return this.margins;
        }
        // ApplyMargins runs before ResizeToPaper, so the document already holds the new margins
        // when the page is resized. This setter requires page to be non-null.
        set
        {
            this.margins = value;
            this.ApplyMargins();
            this.page.ResizeToPaper();
            this.page.RefreshLayout();
            if (this.page.Canvas != null)
            {
                this.page.Canvas.InvalidatePageImage();
            }
        }
    }
    /// <summary>
    /// PaperSize dimensions are in hundredths of an inch, so this is 8.5 by 11 inches. It is used
    /// when the printer lists no sizes or its default size cannot be read.
    /// </summary>
    internal static System.Drawing.Printing.PaperSize CreateLetterPaperSize()
    {
        return new System.Drawing.Printing.PaperSize("Letter", 850, 0x44c);
    }
    public PageSetup(PrintDocument printDocument, PropertyGrid propertyGrid, PrintPage page)
    {
        this.propertyGrid = propertyGrid;
        this.printDocument = printDocument;
        this.page = page;
        if (page != null)
        {
            page.PageSetup = this;
            // Zero margins, kept only when no PrintDocument is given; otherwise they are replaced
            // just below.
            this.margins = new PageMargins(new System.Drawing.Printing.Margins(), page);
        }
        if (this.printDocument != null)
        {
            float paperWidth;
            float paperHeight;
            PageSettings pageSettings = this.printDocument.DefaultPageSettings;
            System.Drawing.Printing.PaperSize paperSize = null;
            try
            {
                paperSize = this.printDocument.DefaultPageSettings.PaperSize;
            }
            catch
            {
                paperSize = PageSetup.CreateLetterPaperSize();
            }
            this.isLandscape = pageSettings.Landscape;
            this.margins = new PageMargins(pageSettings.Margins, page);
            // Goes through the Paper setter, so SelectPaper sets paperSize and resizes the page.
            this.Paper = paperSize.PaperName;
            if (this.page != null)
            {
                this.page.Printer = this.printDocument.PrinterSettings.PrinterName;
                // The printable area is the paper minus the margins, in the page's unit. Letter
                // paper, 8.5 in wide, with 1 inch left and right margins gives a RealSize width of
                // 6.5 in, or 165.1 mm under SI.
                paperWidth = paperSize.Width / 100f;
                paperHeight = paperSize.Height / 100f;
                System.Drawing.Printing.Margins margins = this.printDocument.DefaultPageSettings.Margins;
                if (this.page.GetUnitSystem() == FieldCatalog.TUnitSystem.SI)
                {
                    this.page.RealLocation = new FloatPoint((margins.Left * 25.4f) / 100f, (margins.Top * 25.4f) / 100f);
                    this.page.RealSize = new FloatSize((((paperWidth * 25.4f) - this.page.RealLocation.X) - ((margins.Right * 25.4f) / 100f)), (((paperHeight * 25.4f) - this.page.RealLocation.Y) - ((margins.Bottom * 25.4f) / 100f)));
                }
                else
                {
                    this.page.RealLocation = new FloatPoint((float)margins.Left / 100f, (float)margins.Top / 100f);
                    this.page.RealSize = new FloatSize(((paperWidth - this.page.RealLocation.X) - (float)margins.Right / 100f), ((paperHeight - this.page.RealLocation.Y) - (float)margins.Bottom / 100f));
                }
            }
        }
    }
    /// <summary>
    /// The copy has no document, grid or page, so only the paper size and orientation carry over;
    /// the paper name and margins do not.
    /// </summary>
    internal PageSetup Clone()
    {
        PageSetup copy = new PageSetup(null, null, null);
        copy.paperSize.Width = this.paperSize.Width;
        copy.paperSize.Height = this.paperSize.Height;
        copy.isLandscape = this.isLandscape;
        return copy;
    }
    /// <summary>
    /// Rescales the stored paper size in place between inches and millimetres. Any unit other than
    /// SI divides by 25.4, so calls must alternate with the unit actually switched.
    /// </summary>
    public void ConvertSize(FieldCatalog.TUnitSystem unitSystem)
    {
        if (unitSystem == FieldCatalog.TUnitSystem.SI)
        {
            this.paperSize = new FloatSize(this.paperSize.Width * 25.4f, this.paperSize.Height * 25.4f);
        }
        else
        {
            this.paperSize = new FloatSize(this.paperSize.Width / 25.4f, this.paperSize.Height / 25.4f);
        }
    }
    /// <summary>
    /// Converts the stored margins back to hundredths of an inch for the PrintDocument, truncating
    /// toward zero: 25 mm becomes (int)98.43 = 98. Margins takes left, right, top and bottom in
    /// that order.
    /// </summary>
    public void ApplyMargins()
    {
        if (this.page.GetUnitSystem() == FieldCatalog.TUnitSystem.SI)
        {
            this.page.GetPrintDocument().DefaultPageSettings.Margins = new System.Drawing.Printing.Margins((int)((this.margins.Left / 25.4f) * 100f), (int)((this.margins.Right / 25.4f) * 100f), (int)((this.margins.Top / 25.4f) * 100f), (int)((this.margins.Bottom / 25.4f) * 100f));
        }
        else
        {
            this.page.GetPrintDocument().DefaultPageSettings.Margins = new System.Drawing.Printing.Margins((int)(this.margins.Left * 100f), (int)(this.margins.Right * 100f), (int)(this.margins.Top * 100f), (int)(this.margins.Bottom * 100f));
        }
    }
    public void SetPaperName(string name)
    {
        this.paperName = name;
    }
    /// <summary>
    /// Looks up the printer's paper by exact name. When the printer lists no sizes it falls back to
    /// Letter whatever the name. When a paper is found, its size is converted to the page's unit.
    /// If an earlier non-zero size differs, objects are scaled by the ratio of the printable widths
    /// and heights.
    /// </summary>
    public void SelectPaper(string name, bool showMessage, out bool notFound)
    {
        notFound = false;
        System.Drawing.Printing.PaperSize item = null;
        if (this.printDocument.PrinterSettings.PaperSizes.Count == 0)
        {
            item = PageSetup.CreateLetterPaperSize();
        }
        else
        {
            foreach (System.Drawing.Printing.PaperSize size2 in this.printDocument.PrinterSettings.PaperSizes)
            {
                if (size2.PaperName == name)
                {
                    item = size2;
                    this.printDocument.DefaultPageSettings.PaperSize = size2;
                    break;
                }
            }
        }
        if (item == null)
        {
            notFound = true;
            if (showMessage)
            {
                FormMessage.ShowTextWithIcon(string.Format(Localizer2.GetLocalizedString("5831"), name) + "\r\n\r\n" + Localizer2.GetLocalizedString("5832"), MessageBoxIcon.Hand);
            }
        }
        else
        {
            this.paperName = name;
            this.printDocument.DefaultPageSettings.PaperSize = item;
            float width = item.Width / 100f;
            float height = item.Height / 100f;
            if (this.page.GetUnitSystem() == FieldCatalog.TUnitSystem.SI)
            {
                width *= 25.4f;
                height *= 25.4f;
            }
            bool flag = false;
            float scaleX = 1f;
            float scaleY = scaleX;
            // Portrait with 1 inch margins, going from 8.5 by 11 to 11 by 17: scaleX =
            // (11-2)/(8.5-2) ≈ 1.385 and scaleY = (17-2)/(11-2) ≈ 1.667. In landscape the width
            // ratio feeds scaleY and the height ratio feeds scaleX.
            if (((this.paperSize.Width > 0f) && (this.paperSize.Height > 0f)) && ((width != this.paperSize.Width) || (height != this.paperSize.Height)))
            {
                if (this.IsLandscape)
                {
                    scaleY = (width - this.Margins.Left - this.Margins.Right) / (this.paperSize.Width - this.Margins.Left - this.Margins.Right);
                    scaleX = (height - this.Margins.Top - this.Margins.Bottom) / (this.paperSize.Height - this.Margins.Top - this.Margins.Bottom);
                }
                else
                {
                    scaleX = (width - this.Margins.Left - this.Margins.Right) / (this.paperSize.Width - this.Margins.Left - this.Margins.Right);
                    scaleY = (height - this.Margins.Top - this.Margins.Bottom) / (this.paperSize.Height - this.Margins.Top - this.Margins.Bottom);
                }
                flag = true;
            }
            this.paperSize = new FloatSize(width, height);
            // Resizing comes before ScaleObjects, and RefreshLayout follows both. The first
            // selection, while paperSize is still zero, resizes without scaling.
            this.page.ResizeToPaper();
            if (this.page.Canvas != null)
            {
                this.page.Canvas.RebuildPageImage();
            }
            if (flag)
            {
                this.page.ScaleObjects(scaleX, scaleY);
            }
            this.page.RefreshLayout();
            if (this.page.Canvas != null)
            {
                this.page.Canvas.InvalidatePageImage();
            }
        }
    }
    /// <summary>
    /// Reads "width,height" in invariant culture into paperSize, with no unit conversion, document
    /// update or relayout. A wrong part count leaves the size unchanged. A parse error is
    /// swallowed, possibly after the width has already been set.
    /// </summary>
    public void ParseSize(string text)
    {
        try
        {
            char[] separator = new char[] { ',' };
            string[] strArray = text.Split(separator);
            if (strArray.Length == 2)
            {
                this.paperSize.Width = Convert.ToSingle(strArray[0], System.Globalization.CultureInfo.InvariantCulture);
                this.paperSize.Height = Convert.ToSingle(strArray[1], System.Globalization.CultureInfo.InvariantCulture);
            }
        }
        catch
        {
        }
    }
    /// <summary>
    /// Picks the first printer paper within 2 hundredths of an inch in both width and height: 827
    /// by 1169 matches 826 by 1169. With no match nothing changes. Unlike SelectPaper, it neither
    /// rescales objects nor resizes the page.
    /// </summary>
    public void MatchPaperSize(int width, int height)
    {
        try
        {
            foreach (System.Drawing.Printing.PaperSize size in this.printDocument.PrinterSettings.PaperSizes)
            {
                if ((Math.Abs((int)(size.Width - width)) < 3) && (Math.Abs((int)(size.Height - height)) < 3))
                {
                    this.printDocument.DefaultPageSettings.PaperSize = size;
                    this.paperName = size.PaperName;
                    float num = size.Width / 100f;
                    float num2 = size.Height / 100f;
                    if (this.page.GetUnitSystem() == FieldCatalog.TUnitSystem.SI)
                    {
                        num *= 25.4f;
                        num2 *= 25.4f;
                    }
                    this.paperSize.Width = num;
                    this.paperSize.Height = num2;
                    break;
                }
            }
        }
        catch (Exception exception)
        {
            AppHelpers.ShowErrorDialog(exception, null);
        }
    }
    /// <summary>
    /// With a page, it formats width X height, each followed by the localized unit label chosen by
    /// SI or not. Without a page, it returns plain "width, height".
    /// </summary>
    public override string ToString()
    {
        if (this.page != null)
        {
            string str;
            if (this.page.GetUnitSystem() == FieldCatalog.TUnitSystem.SI)
            {
                str = Localizer2.GetLocalizedString("1602");
            }
            else
            {
                str = Localizer2.GetLocalizedString("1605");
            }
            return string.Format("{0} {2} X {1} {2}", this.paperSize.Width, this.paperSize.Height, str);
        }
        return (this.paperSize.Width.ToString() + ", " + this.paperSize.Height.ToString());
    }
}
