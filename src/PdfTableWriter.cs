/*
 * Base for writers that render one or more table sections onto PDF pages. Render resets the shared
 * table-suffix counter, asks the subclass for its sections, then chains them so each starts on the
 * page and Y position where the previous one ended. It returns the final Y so the caller can
 * continue drawing below the last table.
 */
using System;
using System.Collections.Generic;
using PdfSharp.Pdf;

internal abstract class PdfTableWriter
{
	internal PdfPage GetPage()
	{
		return this.page;
	}

	private void SetPage(PdfPage page)
	{
		this.page = page;
	}

	internal string GetOutlineTitle()
	{
		return this.outlineTitle;
	}

	internal void SetOutlineTitle(string value)
	{
		this.outlineTitle = value;
	}

	internal string GetFooter()
	{
		return this.footer;
	}

	internal void SetFooter(string value)
	{
		this.footer = value;
	}

	internal string GetNamePrefix()
	{
		return this.namePrefix;
	}

	internal void SetNamePrefix(string value)
	{
		this.namePrefix = value;
	}

	internal PdfTableWriter(IndexPrinter indexPrinter, PdfPage page, double cursorY)
	{
		this.indexPrinter = indexPrinter;
		this.SetPage(page);
		this.cursorY = cursorY;
	}

	protected abstract List<PdfTableReport> CreateSections();

	internal float Render(int tableNumber)
	{
		// TableSuffixIndex is static on PdfTableReport, so it is shared by all tables and restarts
		// at zero for each render.
		PdfTableReport.TableSuffixIndex = 0;
		this.sections = this.CreateSections();
		for (int i = 0; i < this.sections.Count; i++)
		{
			this.sections[i].StartPage(this.GetPage(), this.cursorY);
			// Only the first section gets the title, and the index entry records the document's
			// current page count as its page.
			if (i == 0 && !string.IsNullOrEmpty(this.GetOutlineTitle()))
			{
				this.sections[i].WriteTitle(this.GetOutlineTitle());
				this.indexPrinter.AddEntry(this.GetOutlineTitle(), this.GetPage().Owner.PageCount, true);
			}
			// The table name is the prefix, word spacing and the table number, so prefix "Table"
			// with tableNumber 3 gives "Table" plus spacing plus "3"; with no prefix the name is
			// null.
			this.sections[i].RenderTable((this.GetNamePrefix() == null) ? null : (this.GetNamePrefix() + AppConstants.WordSpacing() + tableNumber.ToString()), this.sections.Count, this.GetFooter(), this.indexPrinter);
			// Page and cursor are carried forward so the next section starts where this one ended,
			// possibly on a new page.
			this.SetPage(this.sections[i].CurrentPage);
			this.cursorY = this.sections[i].CursorY;
		}
		return (float)this.cursorY;
	}

	private PdfPage page;

	private string outlineTitle;

	private string footer;

	private string namePrefix;

	private double cursorY;

	private List<PdfTableReport> sections;

	private IndexPrinter indexPrinter;
}
