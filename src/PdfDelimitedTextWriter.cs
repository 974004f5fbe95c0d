/*
 * Turns delimited text (tab by default) into one PDF table. The first line supplies the column
 * captions, and each later line becomes a row only when its field count matches the header's
 * count.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Runtime.CompilerServices;

internal class PdfDelimitedTextWriter : PdfTableWriter
{
	internal PdfDelimitedTextWriter(string text, IndexPrinter indexPrinter, PdfSharp.Pdf.PdfPage page, double cursorY, char delimiter = '\t') : base(indexPrinter, page, cursorY)
	{
		// Text is split only on '\n', and each line's trailing '\r' is trimmed later, so both LF
		// and CRLF input work.
		this.lines = text.Split(new char[]
		{
			'\n'
		});
		this.delimiter = delimiter;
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
		PdfTableReport table = new PdfTableReport(this.CreateDataTable());
		this.AddRows(table);
		return table;
	}

	private DataTable CreateDataTable()
	{
		DataTable dataTable = new DataTable();
		// A trailing "\r" from CRLF text is trimmed, so it does not end up in the last field.
		string[] array = this.lines[0].TrimEnd(new char[] { '\r' }).Split(new char[]
		{
			this.delimiter
		});
		this.columnCount = array.Length;
		for (int i = 0; i < array.Length; i++)
		{
			// Columns are named col0, col1 and so on, and the header text goes into Caption, so
			// empty or repeated headers cannot clash as column names.
			string text = "col" + i.ToString();
			dataTable.Columns.Add(text, typeof(string));
			dataTable.Columns[text].Caption = array[i];
		}
		return dataTable;
	}

	private void AddRows(PdfTableReport table)
	{
		for (int i = 1; i < this.lines.Length; i++)
		{
			string[] array = this.lines[i]?.TrimEnd(new char[] { '\r' }).Split(new char[]
			{
				this.delimiter
			});
			// Rows with a different field count are skipped without warning; with a three-field
			// header, a trailing empty line splits into one field and is dropped.
			if (array != null && array.Length == this.columnCount)
			{
				table.AddRow(array);
			}
		}
	}

	private char delimiter;

	private string[] lines;

	private int columnCount;
}
