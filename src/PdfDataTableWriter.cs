/*
 * Renders a single PDF table built from a caller-supplied DataTable factory. Each time the base
 * class asks for sections, the factory is called and the configure callback adjusts the new table
 * before it is rendered.
 */
using System;
using System.Collections.Generic;

internal class PdfDataTableWriter : PdfTableWriter
{
	internal PdfDataTableWriter(Func<System.Data.DataTable> tableFactory, Action<PdfTableReport> configure, IndexPrinter indexPrinter, PdfSharp.Pdf.PdfPage page, double cursorY) : base(indexPrinter, page, cursorY)
	{
		this.tableFactory = tableFactory;
		this.configure = configure;
	}

	protected override List<PdfTableReport> CreateSections()
	{
		return new List<PdfTableReport>
		{
			this.CreateTable()
		};
	}

	private PdfTableReport CreateTable()
	{
		PdfTableReport table = new PdfTableReport(this.tableFactory());
		this.configure(table);
		return table;
	}

	private Func<System.Data.DataTable> tableFactory;

	private Action<PdfTableReport> configure;
}
