/*
 * Lays out a DataTable as a paged PDF table using PdfSharp. Rows are added first (AddRow,
 * AddGridRow or CreateFromTimeSeries); StartPage then binds a page, measures the columns and picks
 * the orientation; RenderTable then splits the columns into groups that fit the margin width and
 * draws each group over as many pages as its rows need. The drawing methods share the page state
 * (current page, graphics, margin rectangle and CursorY), and NewPage replaces that state. The
 * caption suffix counter and the header brush are static, so they are shared by every instance.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Data;
using System.Linq;
using PdfSharp.Pdf;
using PdfSharp.Drawing;
using PdfSharp.Drawing.Layout;
using PCSWMM;

internal class PdfTableReport
{
	private Boolean showHeader = true;
	private Boolean showVerticalLines = true;
	private Boolean showHorizontalLines;
	private const Int32 CellPadding = 6;
	private Boolean landscape;
	private Boolean needsIndexEntry = true;
	/// <summary>
	/// Vertical drawing position in points; each drawing step reads it and moves it down.
	/// </summary>
	private Double cursorY;
	private PdfPage currentPage;
	private DataTable table;
	internal List<ColumnLayout> Columns;
	/// <summary>
	/// Each group holds column 0 followed by the next run of columns that fits the margin width;
	/// groupIndex selects the group being drawn.
	/// </summary>
	private List<ColumnLayout>[] columnGroups;
	private Int32 groupIndex;
	private PdfDocument document;
	private XGraphics graphics;
	private XTextFormatter textFormatter;
	private XRect marginRect;
	private XFont titleFont;
	private XFont cellFont;
	private XFont headerFont;
	private Double rowHeight;
	private Double headerHeight;
	private Int32 rowIndex;
	private Double tableRight;
	private XPen gridPen;
	private String caption;
	/// <summary>
	/// Static, so caption letters keep counting across every table and report until something
	/// resets it.
	/// </summary>
	internal static Int32 TableSuffixIndex;
	private static XSolidBrush headerBrush;

	internal Boolean ShowHeader
	{
		get => showHeader;
		set => showHeader = value;
	}

	internal Boolean ShowVerticalLines
	{
		get => showVerticalLines;
		set => showVerticalLines = value;
	}

	internal Boolean ShowHorizontalLines
	{
		get => showHorizontalLines;
		set => showHorizontalLines = value;
	}

	internal Double CursorY
	{
		get => cursorY;
		private set => cursorY = value;
	}

	internal PdfPage CurrentPage
	{
		get => currentPage;
		private set => currentPage = value;
	}

	internal Boolean Landscape
	{
		get => landscape;
		set => landscape = value;
	}

	internal PdfTableReport(DataTable dataTable)
	{
		this.table = dataTable;
		this.CreateColumns();
		// Gray pen, 0.9 points wide, used for every grid line.
		this.gridPen = new XPen(XColor.FromArgb(global::System.Drawing.Color.Gray.ToArgb()), 0.9);
	}

	private void CreateColumns()
	{
		this.Columns = new List<ColumnLayout>();
		for (Int32 i = 0; i < this.table.Columns.Count; i++)
		{
			ColumnLayout item = new ColumnLayout(this.table.Columns[i], i);
			this.Columns.Add(item);
		}
	}

	/// <summary>
	/// Starts a fresh page and adds a PDF outline entry for it, so StartPage must already have set
	/// the document.
	/// </summary>
	internal void WriteTitle(String title)
	{
		this.NewPage();
		PdfExtensions.CreateOutline(this.CurrentPage, title);
	}

	/// <summary>
	/// Draws nothing when the table has no columns or no rows. Each column group resets rowIndex to
	/// 0, so every group prints all rows. A letter suffix is added when more than one table or
	/// group exists: index 0 gives "A" and 25 gives "Z", while 26 gives "Z1" and 27 gives "Z2".
	/// </summary>
	internal void RenderTable(String title, Int32 tableCount, String description, IndexPrinter index)
	{
		if (this.table.Columns.Count > 0 && this.table.Rows.Count > 0)
		{
			this.needsIndexEntry = true;
			this.EnsureOrientation();
			this.SplitColumns();
			if (title == null)
			{
				this.caption = null;
			}
			else
			{
				this.caption = title + AppConstants.ColonSeparator() + " " + description;
			}
			for (Int32 i = 0; i < this.columnGroups.Length; i++)
			{
				if (tableCount > 1 || this.columnGroups.Length > 1)
				{
					if (PdfTableReport.TableSuffixIndex > 25)
					{
						this.caption = title + "Z" + (PdfTableReport.TableSuffixIndex - 25) + AppConstants.ColonSeparator() + " " + description;
					}
					else
					{
						this.caption = title + (Char)(65 + PdfTableReport.TableSuffixIndex) + AppConstants.ColonSeparator() + " " + description;
					}
					PdfTableReport.TableSuffixIndex++;
					this.needsIndexEntry = true;
				}
				this.rowIndex = 0;
				this.groupIndex = i;
				this.RenderGroup(index);
			}
			// The graphics object is disposed after the last group, so a later draw needs NewPage
			// or StartPage to create a new one.
			this.graphics?.Dispose();
		}
	}

	private void DrawTableCaption(String text)
	{
		if (String.IsNullOrEmpty(text))
		{
			return;
		}
		// DrawCaption advances the float y by reference, and the new value becomes the cursor
		// below the caption.
		Single y = (Single)this.CursorY;
		PdfPageExtensions.DrawCaption(this.graphics, text, this.titleFont, PdfPageExtensions.GetRectAtOffset(this.CurrentPage, this.CursorY, this.titleFont.Height + 6.0), ref y);
		this.CursorY = y;
	}

	/// <summary>
	/// Starts a new page when the current page's orientation does not match the Landscape flag
	/// chosen by ChooseOrientation.
	/// </summary>
	private void EnsureOrientation()
	{
		if (this.CurrentPage.Orientation == PdfSharp.PageOrientation.Landscape)
		{
			if (!this.Landscape)
			{
				this.NewPage();
			}
		}
		else if (this.Landscape)
		{
			this.NewPage();
		}
	}

	/// <summary>
	/// Must be called before rendering, because it is the only place that sets document and runs
	/// MeasureColumns. Rows added after this call do not change the measured column bounds.
	/// </summary>
	internal void StartPage(PdfPage page, Double y)
	{
		this.CurrentPage = page;
		this.CursorY = y;
		this.document = page.Owner;
		this.marginRect = PdfPageExtensions.GetMarginRect(page);
		this.CreateGraphics();
		this.CreateFonts();
		this.ChooseOrientation();
	}

	private void CreateGraphics()
	{
		this.graphics?.Dispose();
		this.graphics = XGraphics.FromPdfPage(this.CurrentPage);
		this.textFormatter = new XTextFormatter(this.graphics);
		// Right alignment is the default that cell text relies on. DrawHeader switches to centered
		// alignment only for the header and then restores it.
		this.textFormatter.Alignment = XParagraphAlignment.Right;
	}

	private void CreateFonts()
	{
		this.titleFont = PdfReportBuilder.CreateDefaultFont();
		this.cellFont = PdfReportBuilder.CreateFont(8.0);
		this.headerFont = PdfReportBuilder.CreateBoldFont(this.cellFont);
		// Row height is the font height plus 6 points of padding.
		this.rowHeight = this.cellFont.Height + 6.0;
		this.MeasureColumns();
	}

	/// <summary>
	/// On a landscape page, the flag turns false when the table is narrower than the margin height.
	/// On a portrait page, it turns true only when the table is too wide for the margin width but
	/// fits within the margin height.
	/// </summary>
	private void ChooseOrientation()
	{
		Double num = this.GetTotalWidth(this.Columns);
		if (this.CurrentPage.Orientation == PdfSharp.PageOrientation.Landscape)
		{
			this.landscape = true;
			if (this.marginRect.Width > this.marginRect.Height && num < this.marginRect.Height)
			{
				this.landscape = false;
			}
		}
		else
		{
			this.landscape = false;
			if (this.CurrentPage.Height > this.CurrentPage.Width && num > this.marginRect.Width && num < this.marginRect.Height)
			{
				this.landscape = true;
			}
		}
	}

	private void SplitColumns()
	{
		List<List<ColumnLayout>> list = new List<List<ColumnLayout>>();
		this.SplitColumnsFrom(list);
		this.columnGroups = list.ToArray();
	}

	/// <summary>
	/// Width example with a 500-point margin and columns of 100, 200, 250 and 150. The first group
	/// takes columns 0 and 1 (300), because adding column 2 would make 550. The recursion starts at
	/// column 2 and always takes it (350), then adds column 3 to reach exactly 500 and stops,
	/// giving columns 0, 2 and 3.
	/// </summary>
	private void SplitColumnsFrom(List<List<ColumnLayout>> groups, Int32 start = 1)
	{
		List<ColumnLayout> list = new List<ColumnLayout>();
		list.Add(this.Columns[0]);
		Double width = list[0].Bounds.Width;
		while (start < this.Columns.Count && (list.Count == 1 || width + this.Columns[start].Bounds.Width <= this.marginRect.Width))
		{
			width += this.Columns[start].Bounds.Width;
			list.Add(this.Columns[start]);
			start++;
			// The loop condition keeps the width at or below the margin width, except that the first
			// column after column 0 is always taken, so this stops the loop when the group reaches
			// or exceeds the margin and already holds column 0 plus at least one more column.
			if (width >= this.marginRect.Width && list.Count >= 2)
			{
				break;
			}
		}
		groups.Add(list);
		if (start < this.Columns.Count)
		{
			this.SplitColumnsFrom(groups, start);
		}
	}

	private void MeasureColumns()
	{
		this.MeasureColumnLayouts();
		// The header height is the tallest measured column, so every header cell fits.
		this.headerHeight = this.GetMaxColumnHeight();
	}

	private void MeasureColumnLayouts()
	{
		foreach (ColumnLayout item in this.Columns)
		{
			item.MeasureLayout(this.graphics, this.headerFont, this.cellFont, CellPadding);
		}
	}

	private Double GetMaxColumnHeight()
	{
		Double num = 0.0;
		foreach (ColumnLayout item in this.Columns)
		{
			if (item.Bounds.Height > num)
			{
				num = item.Bounds.Height;
			}
		}
		return num;
	}

	/// <summary>
	/// Draws one page of the current group and then recurses with a new page until every row is
	/// drawn. The caption is redrawn on each page.
	/// </summary>
	private void RenderGroup(IndexPrinter index)
	{
		if (this.rowIndex >= this.table.Rows.Count)
		{
			return;
		}
		if (this.NeedsNewPage())
		{
			this.NewPage();
		}
		this.DrawTableCaption(this.caption);
		// Only the first page of a caption gets an index entry. The caption then gets a localized
		// suffix in parentheses, so that continuation pages show it.
		if (this.needsIndexEntry && this.caption != null)
		{
			index.AddEntry(this.caption, this.document.PageCount, false);
			this.needsIndexEntry = false;
			this.caption += String.Format(" ({0}...)", Localizer2.GetLocalizedString("9946"));
		}
		this.tableRight = this.marginRect.X + this.GetTotalWidth(this.columnGroups[this.groupIndex]);
		// Holds a vertical position, namely the header's top edge, which the vertical lines later
		// start from.
		Double x = this.CursorY;
		if (this.ShowHeader)
		{
			this.DrawHeader(x);
		}
		// The rows that fit below the header are counted, leaving 6 points of slack above the
		// bottom margin.
		Int32 rowCount = this.CountRowsThatFit(this.marginRect.Bottom - x - this.headerHeight - 6.0, this.rowHeight);
		this.DrawRows(rowCount);
		this.DrawVerticalLines(x);
		if (this.rowIndex < this.table.Rows.Count)
		{
			this.NewPage();
			this.RenderGroup(index);
		}
		else
		{
			// Leaves one row of blank space before whatever is drawn next.
			this.CursorY = this.CursorY + this.rowHeight;
		}
	}

	/// <summary>
	/// A new page is not needed when there is room for the caption, the header and 8 rows, or for
	/// all remaining rows. For example, with a title height of 12, a header of 20 and rows of 15,
	/// 164 points of space is always enough.
	/// </summary>
	private Boolean NeedsNewPage()
	{
		Double num = Math.Max(this.CursorY, this.marginRect.Y);
		Double available = this.marginRect.Bottom - num;
		Double minimum = this.titleFont.Height + 12.0 + this.headerHeight + this.rowHeight * 8f;
		if (available >= minimum)
		{
			return false;
		}
		if (this.titleFont.Height + 12.0 + this.headerHeight + this.rowHeight * (Double)(this.table.Rows.Count - this.rowIndex) < available)
		{
			return false;
		}
		return true;
	}

	private Double GetTotalWidth(List<ColumnLayout> columns)
	{
		Double num = 0.0;
		foreach (ColumnLayout item in columns)
		{
			num += item.Bounds.Width;
		}
		return num;
	}

	/// <summary>
	/// A page counts as unused while CursorY is at or above 50, and such a page is reused instead
	/// of adding another. Either way the cursor is reset to 50 and the graphics are recreated for
	/// the page.
	/// </summary>
	private PdfPage NewPage()
	{
		if (this.CurrentPage == null || this.CursorY > 50.0)
		{
			this.CurrentPage = this.document.AddPage();
		}
		if (this.Landscape)
		{
			this.CurrentPage.Orientation = PdfSharp.PageOrientation.Landscape;
		}
		this.CursorY = 50.0;
		this.marginRect = PdfPageExtensions.GetMarginRect(this.CurrentPage);
		this.CreateGraphics();
		return this.CurrentPage;
	}

	private void DrawHeader(Double y)
	{
		XRect rect = new XRect(this.marginRect.X, y, this.tableRight - this.marginRect.X, this.headerHeight);
		this.EnsureHeaderBrush();
		this.graphics.DrawRectangle(PdfTableReport.headerBrush, rect);
		// A 3-point inset keeps header text off the top edge of the band.
		rect.Y += 3.0;
		this.textFormatter.Alignment = XParagraphAlignment.Center;
		for (Int32 i = 0; i < this.columnGroups[this.groupIndex].Count; i++)
		{
			String text = this.columnGroups[this.groupIndex][i].Caption;
			rect.Width = this.columnGroups[this.groupIndex][i].Bounds.Width;
			if (!String.IsNullOrEmpty(text))
			{
				this.textFormatter.DrawString(text, this.headerFont, XBrushes.Black, rect, XStringFormats.TopLeft);
			}
			rect.X = rect.X + this.columnGroups[this.groupIndex][i].Bounds.Width;
		}
		// The cursor moves to the header's bottom edge, which is where DrawRows starts.
		this.CursorY = y + this.headerHeight;
		if (this.ShowHorizontalLines)
		{
			this.DrawHorizontalLine(this.CursorY);
		}
		this.textFormatter.Alignment = XParagraphAlignment.Right;
	}

	private void EnsureHeaderBrush()
	{
		if (PdfTableReport.headerBrush == null)
		{
			// Built once and shared by every instance.
			PdfTableReport.headerBrush = new XSolidBrush(XColor.FromArgb(global::System.Drawing.Color.FromArgb(153, 204, 255).ToArgb()));
		}
	}

	private void DrawRow(Object[] values, XRect rect)
	{
		rect.X = this.marginRect.X;
		for (Int32 i = 0; i < this.columnGroups[this.groupIndex].Count; i++)
		{
			// Three points are taken off the width so that right-aligned text stays clear of the
			// column's right border.
			rect.Width = this.columnGroups[this.groupIndex][i].Bounds.Width - 3.0;
			// Index is the column's position in the full table, not in the group, so the value
			// comes from the matching ItemArray slot.
			String text = values[this.columnGroups[this.groupIndex][i].Index]?.ToString();
			if (!String.IsNullOrEmpty(text))
			{
				this.textFormatter.DrawString(text, this.cellFont, XBrushes.Black, rect, XStringFormats.TopLeft);
			}
			rect.X = rect.X + this.columnGroups[this.groupIndex][i].Bounds.Width;
		}
	}

	/// <summary>
	/// Rows are drawn from rowIndex onwards. The loop stops early when the table runs out, and
	/// CursorY ends at the bottom of the last row drawn.
	/// </summary>
	private void DrawRows(Int32 rowCount)
	{
		Double num = 3.0;
		XRect rect = new XRect(this.marginRect.X, this.CursorY + num, this.tableRight - this.marginRect.X, this.rowHeight);
		for (Int32 i = 0; i < rowCount; i++)
		{
			this.DrawRow(this.table.Rows[this.rowIndex].ItemArray, rect);
			rect.Y += this.rowHeight;
			if (this.ShowHorizontalLines)
			{
				this.DrawHorizontalLine(rect.Y - num);
			}
			this.rowIndex++;
			if (this.rowIndex >= this.table.Rows.Count)
			{
				break;
			}
		}
		this.CursorY = rect.Y - num;
	}

	/// <summary>
	/// The result is truncated: 100 points of space with 15-point rows gives 6 rows.
	/// </summary>
	private Int32 CountRowsThatFit(Double available, Double height)
	{
		return (Int32)(available / height);
	}

	private void DrawHorizontalLine(Double y)
	{
		// Horizontal lines are also drawn when only the vertical lines are enabled, because
		// DrawVerticalLines uses this method for the top and bottom frame lines.
		if (this.ShowVerticalLines || this.ShowHorizontalLines)
		{
			this.graphics.DrawLine(this.gridPen, this.marginRect.X, y, this.tableRight, y);
		}
	}

	private void DrawVerticalLines(Double top)
	{
		if (this.ShowVerticalLines)
		{
			Double num = this.marginRect.X;
			// The left edge is drawn here, and the loop then draws each column's right edge, all
			// spanning from the header top to the last row.
			this.graphics.DrawLine(this.gridPen, num, top, num, this.CursorY);
			for (Int32 i = 0; i < this.columnGroups[this.groupIndex].Count; i++)
			{
				num += this.columnGroups[this.groupIndex][i].Bounds.Width;
				this.graphics.DrawLine(this.gridPen, num, top, num, this.CursorY);
			}
			this.DrawHorizontalLine(top);
			this.DrawHorizontalLine(this.CursorY);
		}
	}

	/// <summary>
	/// Cell i of the new row comes from grid cell columnIndexes[i]. Each column's Text keeps the
	/// longest string seen so far.
	/// </summary>
	internal void AddGridRow(DataGridViewRow gridRow, List<Int32> columnIndexes)
	{
		DataRow dataRow = this.table.NewRow();
		for (Int32 i = 0; i < columnIndexes.Count; i++)
		{
			dataRow[i] = gridRow.Cells[columnIndexes[i]].Value;
			String x = dataRow[i]?.ToString();
			if (x != null && x.Length > this.Columns[i].Text.Length)
			{
				this.Columns[i].Text = x;
			}
		}
		this.table.Rows.Add(dataRow);
	}

	internal void AddRow(String[] values)
	{
		DataRow dataRow = this.table.NewRow();
		for (Int32 i = 0; i < values.Length; i++)
		{
			dataRow[i] = values[i];
			String x = values[i];
			if (x != null && x.Length > this.Columns[i].Text.Length)
			{
				this.Columns[i].Text = x;
			}
		}
		this.table.Rows.Add(dataRow);
	}

	internal static PdfTableReport CreateFromTimeSeries(List<TimeSeriesType> series)
	{
		DataTable dataTable = new DataTable();
		PdfTableReport.AddTimeSeriesColumns(dataTable, series);
		PdfTableReport report = new PdfTableReport(dataTable);
		report.FillTimeSeries(series);
		return report;
	}

	private static void AddTimeSeriesColumns(DataTable dataTable, List<TimeSeriesType> series)
	{
		DataColumn dataColumn = dataTable.Columns.Add("datetime");
		dataColumn.Caption = Localizer2.GetLocalizedString("908") + " (M/D/Y)";
		for (Int32 i = 0; i < series.Count; i++)
		{
			dataTable.Columns.Add().Caption = series[i].Fn.Name + "\r\n" + series[i].ID;
		}
	}

	/// <summary>
	/// Times come from the first series only. Series i fills table column i + 1, because column 0
	/// holds the times.
	/// </summary>
	private void FillTimeSeries(List<TimeSeriesType> series)
	{
		this.FillTimes(series[0]);
		for (Int32 i = 0; i < series.Count; i++)
		{
			this.FillValues(series[i], i + 1);
		}
	}

	private void FillTimes(TimeSeriesType series)
	{
		for (Int32 i = 0; i < series.Time.Length; i++)
		{
			DataRow dataRow = this.table.NewRow();
			String x = series.Time[i].ToString("M/d/yyyy HH:mm:ss");
			dataRow[0] = x;
			this.table.Rows.Add(dataRow);
			if (x != null && x.Length > this.Columns[0].Text.Length)
			{
				this.Columns[0].Text = x;
			}
		}
	}

	private void FillValues(TimeSeriesType series, Int32 column)
	{
		// Every series must hold at least as many values as the first series has times. Values are
		// rounded to 3 decimals, so 1.23456 becomes "1.235".
		for (Int32 i = 0; i < this.table.Rows.Count; i++)
		{
			String x = Math.Round(series.Value[i], 3).ToString();
			this.table.Rows[i][column] = x;
			if (x != null && x.Length > this.Columns[column].Text.Length)
			{
				this.Columns[column].Text = x;
			}
		}
	}
}
