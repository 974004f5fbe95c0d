using System;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Printing;
using System.Windows.Forms;

/// <summary>
/// Represents a document used to print an array of strings.
/// This class handles the printing process including page setup, text rendering, line numbers and the header.
/// </summary>
public class TextPrintDocument : PrintDocument
{
	/// <summary>
	/// The number of pages after which a preview is stopped.
	/// </summary>
	private const int MaxPreviewPages = 100;

	/// <summary>
	/// The font used for printing the text.
	/// </summary>
	private Font font;

	/// <summary>
	/// The line height based on the font.
	/// </summary>
	private float lineHeight;

	/// <summary>
	/// The StringFormat object used for alignment of text.
	/// </summary>
	private StringFormat stringFormat;

	/// <summary>
	/// The header text; its parts are separated by '|'.
	/// </summary>
	internal string Header;

	/// <summary>
	/// Flag indicating if line numbers should be added to the print page.
	/// </summary>
    internal bool ShowLineNumbers;

	/// <summary>
	/// The current line index.
	/// </summary>
	private int currentLine;

	/// <summary>
	/// Number of pages printed so far.
	/// </summary>
	private int pagesPrinted;

	/// <summary>
	/// Total number of pages.
	/// </summary>
	private int pageCount;

	/// <summary>
	/// Flag indicating whether the header should be printed.
	/// </summary>
	private bool printHeader;

	/// <summary>
	/// The array of strings to be printed.
	/// </summary>
	private string[] lines;

	/// <summary>
	/// Stores the height of each line.
	/// </summary>
	private float[] lineHeights;

	/// <summary>
	/// Title of the printed document.
	/// </summary>
	private string title;

	/// <summary>
	/// Initializes a new instance of the TextPrintDocument class with the specified parameters.
	/// </summary>
	/// <param name="textLines">The array of strings to print.</param>
	/// <param name="textFont">The font used for text rendering.</param>
	/// <param name="documentTitle">The title of the document.</param>
	public TextPrintDocument(string[] textLines, Font textFont, string documentTitle)
	{
        // The array is kept by reference, so changes made to it by the caller before printing show
        // up in the output.
        lines = textLines;
        font = textFont;
        BeginPrint += new PrintEventHandler(TextPrintDocument_BeginPrint);
        PrintPage += new PrintPageEventHandler(TextPrintDocument_PrintPage);
        EndPrint += new PrintEventHandler(TextPrintDocument_EndPrint);
        // One StringFormat serves text, line numbers and header; every draw sets Alignment first
        // because the previous draw may have left it at Far or Center.
        stringFormat = new StringFormat();
        stringFormat.LineAlignment = StringAlignment.Near;
        title = documentTitle;
	}

    /// <summary>
    /// Measures every line and counts the pages before printing.
    /// </summary>
    /// <param name="printPageEventArgs">The PrintPageEventArgs containing event data for the page.</param>
    private void MeasureLines(PrintPageEventArgs printPageEventArgs)
    {
        // Page count is found by simulating the layout: heights are summed until they pass the
        // margin height, then a new page starts with the line that overflowed.
        float y = 0f; // Tracks total height accumulated
        RectangleF rectangle = printPageEventArgs.MarginBounds;
        // Width is the margin width so wrapped lines measure taller, matching how DrawString wraps
        // them inside the same rectangle.
        int x = (int)rectangle.Width;
        lineHeights = new float[lines.Length];
        pageCount = 0;
        stringFormat.Alignment = StringAlignment.Near;

        for (int i = 0; i < lines.Length; i++)
        {
            var size = printPageEventArgs.Graphics.MeasureString(lines[i], font, x, stringFormat);

            // An empty string measures zero high, yet it still takes a blank line on the page; the
            // single font line height stands in for it.
            if (size.Height == 0)
            {
                lineHeights[i] = lineHeight;
            }
            else
            {
                lineHeights[i] = size.Height;
            }

            y += lineHeights[i];

            // The line that overflows is moved whole to the next page, so y restarts at its own
            // height, not zero. With a 900 unit margin and 20 unit lines, the 46th line makes 920
            // and opens page two.
            if (y > rectangle.Height)
            {
                y = lineHeights[i];
                pageCount++;
            }
        }

        // Counts the last, partly filled page; an empty array still yields one page.
        pageCount++;
    }

    /// <summary>
    /// Performs the actual page drawing for printing.
    /// This method draws text lines based on the available margin space.
    /// </summary>
    /// <param name="printPageEventArgs">
    /// The PrintPageEventArgs containing event data for the page.
    /// </param>
    private void PrintLines(PrintPageEventArgs printPageEventArgs)
    {
        var rectangle = (RectangleF)printPageEventArgs.MarginBounds;
        // Printing stops once the next line would start within one font line of the bottom, so a
        // line is never begun in the last line's worth of space.
        double num = rectangle.Bottom - lineHeight;   // Allocated vertical space for the page.
        float rMargin = printPageEventArgs.MarginBounds.Left;
        // Line numbers sit in the left margin, right-aligned and ending one line height before the
        // text so they do not touch it.
        var line_number_rectangle = new RectangleF(0, 0, rMargin - lineHeight, lineHeight);

        while (lines != null)
        {
            if (currentLine >= lines.Length)
            {
                break;
            }

            string line = lines[currentLine];
            var line_height = lineHeights[currentLine];
            stringFormat.Alignment = StringAlignment.Near;

            // A line taller than the remaining space moves whole to the next page, as MeasureLines assumes.
            if (line_height > rectangle.Height && rectangle.Y > printPageEventArgs.MarginBounds.Top)
            {
                break;
            }

            // The rectangle shrinks as lines are drawn, so only a line taller than a whole page
            // is clipped rather than spilling past the bottom margin.
            printPageEventArgs.Graphics.DrawString(line, font, Brushes.Black, rectangle, stringFormat);

            // Incremented before the number is drawn, so DrawLineNumber shows one-based numbers.
            currentLine++;

            line_number_rectangle.Y = rectangle.Y;
            DrawLineNumber(printPageEventArgs.Graphics, line_number_rectangle);

            rectangle.Y += line_height;
            rectangle.Height -= line_height;

            if (rectangle.Y > num)
            {
                break;
            }
        }

        // HasMorePages is what makes the print system call PrintPage again; the state in
        // currentLine carries the position across calls.
        if (currentLine < lines.Length)
        {
            printPageEventArgs.HasMorePages = true;
        }
        else
        {
            printPageEventArgs.HasMorePages = false;
        }
    }

    /// <summary>
    /// Handles the beginning of the print process by initializing counters and layout.
    /// </summary>
    /// <param name="sender">The source of the event.</param>
    /// <param name="e">The event data.</param>
    private void TextPrintDocument_BeginPrint(object sender, PrintEventArgs e)
    {
        // pagesPrinted is reset only here, not in ResetState, so EndPrint leaves the count of the
        // finished job intact.
        pagesPrinted = 0;
        ResetState();
    }

    /// <summary>
    /// Resets printing counters and layout settings.
    /// </summary>
    private void ResetState()
    {
        currentLine = 0;
        // Zero heights and a null array act as "not yet measured" flags, so the next job measures
        // with its own Graphics and margins.
        lineHeight = 0;
        printHeader = false;
        lineHeights = null;
    }

    /// <summary>
    /// Called at the end of the printing process. Resets print state.
    /// </summary>
    /// <param name="sender">The source of the event.</param>
    /// <param name="e">The event data.</param>
    private void TextPrintDocument_EndPrint(object sender, PrintEventArgs e)
    {
        ResetState();
    }

    /// <summary>
    /// Event handler called for each page to print.
    /// Initializes layout and draws content for the page.
    /// </summary>
    /// <param name="sender">The source of the event.</param>
    /// <param name="e">PrintPageEventArgs containing event data.</param>
    private void TextPrintDocument_PrintPage(object sender, PrintPageEventArgs e)
    {
        try
        {
            // Measured on the first page of a job only, since it needs a Graphics from the print
            // event; later pages reuse the value.
            if (lineHeight == 0)
            {
                lineHeight = font.GetHeight(e.Graphics);

                // The header is printed only if the top margin holds the text line plus six units
                // of padding.
                printHeader = (string.IsNullOrEmpty(Header) == false && e.MarginBounds.Top - 6 > lineHeight);
            }

            if (lineHeights == null)
            {
                MeasureLines(e);
            }

            if (printHeader)
            {
                DrawHeader(e);
            }

            PrintLines(e);

            pagesPrinted++;

            // Previews stop after MaxPreviewPages pages so a huge listing does not render for
            // minutes; real printing has no limit.
            if (pagesPrinted >= MaxPreviewPages && PrintController.IsPreview)
            {
                e.Cancel = true;

                // The message shows the full measured page count so the user knows how long the
                // printout would be.
                FormMessage.ShowTextWithCaptionAndIcon(string.Format(Localizer2.GetLocalizedString("10810"), pageCount), title, MessageBoxIcon.Warning);
            }
        }
        catch (Exception ex)
        {
            // Errors during a page are swallowed outside the debugger so a failed page does not
            // end in an unhandled exception dialog.
            if (Debugger.IsAttached)
            {
                AppHelpers.ShowErrorDialog(ex, null);
            }
        }

    }

    /// <summary>
    /// Draws the line number for the current print segment on the left side of the page.
    /// </summary>
    /// <param name="graphics">The Graphics object used for drawing.</param>
    /// <param name="rectangle">The RectangleF area to draw the line number.</param>
    private void DrawLineNumber(Graphics graphics, RectangleF rectangle)
    {
        // Margins of 15 units or less leave too little room for a number, so none is drawn.
        if (ShowLineNumbers && rectangle.Width > 15f)
        {
            stringFormat.Alignment = StringAlignment.Far;
            graphics.DrawString(currentLine.ToString(), font, Brushes.Gray, rectangle, stringFormat);
        }
    }

    /// <summary>
    /// Draws the header text on the page.
    /// Replaces tokens (e.g. <date>, <datetime>, <time>) with actual values and prints the components on the page.
    /// </summary>
    /// <param name="printPageEventArgs">The PrintPageEventArgs containing event data for the page.</param>
    private void DrawHeader(PrintPageEventArgs printPageEventArgs)
    {
        // Up to three parts are used, left, centre and right; any after the third are ignored.
        // "Page|<date>" prints a left title and a centred date.
        var components = Header.Split('|');
        var font = this.font;
        var height = font.GetHeight(printPageEventArgs.Graphics);

        // Center the header vertically in the top margin.
        var y = (printPageEventArgs.MarginBounds.Top - height) / 2 - 3;
        var drawing_rectangle = new RectangleF(printPageEventArgs.MarginBounds.Left, y, printPageEventArgs.PageBounds.Width - printPageEventArgs.MarginBounds.Left * 2, height + 6);

        // Only the first matching token per part is replaced; a part with both <date> and <time>
        // keeps the <time> text.
        for (int i = 0; i < components.Length; i++)
        {
            // Replace tokens.
            if (components[i].Contains("<date>"))
            {
                components[i] = components[i].Replace("<date>", DateTime.Now.ToString(Localizer2.GetDateFormat()));
            }
            else if (components[i].Contains("<datetime>"))
            {
                components[i] = components[i].Replace("<datetime>", DateTime.Now.ToString(Localizer2.GetDateTimeFormat()));
            }
            else if (components[i].Contains("<time>"))
            {
                components[i] = components[i].Replace("<time>", DateTime.Now.ToString("h: mm tt"));
            }
        }

        // Print the first component on the left part of the header.
        stringFormat.Alignment = StringAlignment.Near;
        if (components.Length >= 1 && string.IsNullOrEmpty(components[0]) == false)
        {
            printPageEventArgs.Graphics.DrawString(components[0], font, Brushes.Gray, drawing_rectangle, stringFormat);
        }

        // Print the second component on the center part of the header.
        if (components.Length >= 2 && string.IsNullOrEmpty(components[1]) == false)
        {
            stringFormat.Alignment = StringAlignment.Center;
            printPageEventArgs.Graphics.DrawString(components[1], font, Brushes.Gray, drawing_rectangle, stringFormat);
        }

        // Print the third component on the right part of the header.
        if (components.Length >= 3 && string.IsNullOrEmpty(components[2]) == false)
        {
            stringFormat.Alignment = StringAlignment.Far;
            printPageEventArgs.Graphics.DrawString(components[2], font, Brushes.Gray, drawing_rectangle, stringFormat);
        }
    }
}
