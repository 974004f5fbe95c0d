// Stand-in for the Excel automation library (Microsoft.Office.Interop.Excel): Excel is a Windows
// host program and is not here. The program makes Excel from a class ID at run time and catches any
// failure, then falls back to reading the file through OLE DB; nothing here starts Excel or opens a
// workbook. Only the interfaces and members the program calls.
using System.Collections;

namespace Microsoft.Office.Interop.Excel
{
	public interface Application
	{
		bool Visible { get; set; }

		bool DisplayAlerts { get; set; }

		Workbooks Workbooks { get; }

		void Quit();
	}

	public interface Workbooks
	{
		Workbook Open(string Filename, object UpdateLinks = null, object ReadOnly = null);
	}

	public interface Workbook
	{
		Sheets Sheets { get; }

		void Close(object SaveChanges = null);
	}

	public interface Sheets : IEnumerable
	{
	}

	public interface Worksheet
	{
		string Name { get; set; }

		Range Cells { get; }

		/// <summary>Read as Range[cell1, cell2]: the range between two cells.</summary>
		Range Range { get; }
	}

	public interface Range
	{
		int Row { get; }

		int Column { get; }

		Range Cells { get; }

		dynamic Value { get; set; }

		Range this[object RowIndex, object ColumnIndex] { get; }

		Range SpecialCells(XlCellType Type);
	}

	public enum XlCellType
	{
		xlCellTypeLastCell = 11
	}
}
