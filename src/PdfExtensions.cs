/*
 * Builds PDFsharp bookmarks. A top-level outline is stored in its page's Tag, and child outlines
 * hang under a parent outline. AddOutlinesToDocument then adds every tagged page's outline to the
 * document in page order, so it must run after the top-level outlines exist.
 */
using System.Runtime.CompilerServices;
using PdfSharp.Pdf;

public static class PdfExtensions
{
	public static PdfOutline CreateOutline(this PdfPage page, string title)
	{
		PdfOutline pdfOutline = new PdfOutline(title, page);
		// Sets the outline's private "document" field, looked up on PdfObject, to the page's
		// owning document.
		AppHelpers.SetPrivateFieldValue(pdfOutline, "document", typeof(PdfObject), page.Owner);
		// The page's Tag is what AddOutlinesToDocument later reads to find this outline.
		page.Tag = pdfOutline;
		return pdfOutline;
	}

	public static PdfOutline AddChildOutline(this PdfOutline parent, PdfPage page, string title)
	{
		PdfOutline pdfOutline = new PdfOutline(title, page);
		AppHelpers.SetPrivateFieldValue(pdfOutline, "document", typeof(PdfObject), page.Owner);
		parent.Outlines.Add(pdfOutline);
		return pdfOutline;
	}

	public static void AddOutlinesToDocument(this PdfDocument document)
	{
		foreach (object obj in document.Pages)
		{
			PdfPage pdfPage = (PdfPage)obj;
			object tag = pdfPage.Tag;
			PdfOutline item;
			// Pages whose Tag is not a PdfOutline are skipped.
			if ((item = (tag as PdfOutline)) != null)
			{
				document.Outlines.Add(item);
			}
		}
	}
}
