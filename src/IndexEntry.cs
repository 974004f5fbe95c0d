/// <summary>
/// Holds one index line: its text, the page it points to and whether it is a heading. SelectFont
/// returns the heading font only for headings, and MeasureNumberWidth measures the page number with
/// a leading 8, so the reserved width is one digit wider than the number.
/// </summary>
public class IndexEntry
{
    private string text;
    private int pageNumber;
    private bool isHeading;

    public string Text
    {
        get => this.text;
        set => this.text = value;
    }

    public int PageNumber
    {
        get => this.pageNumber;
        set => this.pageNumber = value;
    }

    public bool IsHeading
    {
        get => this.isHeading;
        set => this.isHeading = value;
    }

    internal PdfSharp.Drawing.XFont SelectFont(PdfSharp.Drawing.XFont regularFont, PdfSharp.Drawing.XFont headingFont) => (!this.IsHeading) ? regularFont : headingFont;

    internal double MeasureNumberWidth(PdfSharp.Drawing.XGraphics graphics, PdfSharp.Drawing.XFont font) => graphics.MeasureString("8" + this.PageNumber.ToString(), font).Width;
}
