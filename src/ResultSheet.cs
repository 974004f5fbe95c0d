/*
 * Collects one result sheet as tab-separated text lines and turns it into DataTables shown in a
 * tree. Text comes in through AppendLine, AddRow and BuildSeriesTable. Load either takes the live
 * table started by StartLiveTable, or parses the text into blocks, each made of a title line, a
 * header line, a caption line and data rows, ending at an empty line. AddColumns types each
 * block's columns by sheet Id and export options, and SetColumnCaption derives captions and names.
 * ToTreeNode reads Tables, so it needs Load first.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;

[DebuggerDisplay("Name = {Name}")]
internal class ResultSheet
{
	/// <summary>
	/// SplitContent splits this text on "\r\n", which is what StringBuilder.AppendLine writes as
	/// Environment.NewLine on Windows.
	/// </summary>
	private StringBuilder content;

	private int id;

	private string name;

	private DataTable[] tables;

	/// <summary>
	/// When set, BuildTables returns this table alone and ignores the text, and AddRow adds each
	/// row to it as well.
	/// </summary>
	private DataTable liveTable;

	internal int Id
	{
		get
		{
			return id;
		}
		private set
		{
			id = value;
		}
	}

	internal string Name
	{
		get
		{
			return name;
		}
		private set
		{
			name = value;
		}
	}

	internal string Content
	{
		get
		{
			return content.ToString();
		}
	}

	internal DataTable[] Tables
	{
		get
		{
			return tables;
		}
		private set
		{
			tables = value;
		}
	}

	internal ResultSheet(int sheetId, string sheetName)
	{
		Id = sheetId;
		Name = sheetName;
		content = new StringBuilder();
	}

	/// <summary>
	/// Builds one table of untyped columns as wide as the widest row. For example, "a\tb\r\nc\r\n"
	/// gives pieces of 2, 1 and 1 cells, so the table has 2 columns and the row "c" leaves its
	/// second cell DBNull.
	/// </summary>
	internal DataTable ToDataTable()
	{
		object[][] array = SplitContent();
		int num = GetMaxColumnCount(array);
		if (num == 0)
		{
			return null;
		}
		DataTable dataTable = CreateTable(Name);
		for (int i = 0; i < num; i++)
		{
			dataTable.Columns.Add();
		}
		for (int j = 0; j < array.Length; j++)
		{
			// The empty piece after the final line break is not a row.
			if (j == array.Length - 1 && array[j].Length == 1 && string.IsNullOrEmpty(array[j][0] as string))
			{
				continue;
			}
			dataTable.Rows.Add(array[j]);
		}
		return dataTable;
	}

	/// <summary>
	/// Each row is the string array from splitting one line on tabs, held as object[] so
	/// DataRowCollection.Add can take it directly.
	/// </summary>
	private object[][] SplitContent()
	{
		string[] lines = Content.Split(new string[1] { "\r\n" }, StringSplitOptions.None);
		object[][] rows = new object[lines.Length][];
		for (int i = 0; i < lines.Length; i++)
		{
			rows[i] = lines[i]?.Split(new char[1] { '\t' });
		}
		return rows;
	}

	private int GetMaxColumnCount(object[][] rows)
	{
		int num = 0;
		for (int i = 0; i < rows.Length; i++)
		{
			if (rows[i].Length > num)
			{
				num = rows[i].Length;
			}
		}
		return num;
	}

	internal void Load()
	{
		BuildTables();
	}

	/// <summary>
	/// With text "T\r\nH1\tH2\r\nC1\tC2\r\n1\t2\r\n\r\n", the loop makes table "T" with columns
	/// from H and C and one row "1, 2". The blank line then sets the flag so the next line starts a
	/// new table.
	/// </summary>
	private void BuildTables()
	{
		List<DataTable> list = new List<DataTable>();
		if (liveTable != null)
		{
			list.Add(liveTable);
			Tables = list.ToArray();
			return;
		}
		DataTable dataTable = null;
		object[][] array = SplitContent();
		bool flag = true;
		for (int i = 0; i < array.Length; i++)
		{
			if (flag)
			{
				flag = false;
				dataTable = CreateTable(array[i][0].ToString());
				// Jumps to the caption line, with the header line at i - 1, and the loop's i++
				// then reaches the first data row. A title without a caption line gets no table.
				i += 2;
				if (i < array.Length)
				{
					list.Add(dataTable);
					AddColumns(dataTable, list.Count - 1, array[i - 1], array[i]);
				}
				continue;
			}
			// An empty line ends the current block.
			if (array[i].Length == 0 || (array[i].Length == 1 && string.IsNullOrEmpty(array[i][0]?.ToString())))
			{
				flag = true;
				continue;
			}
			for (int j = 0; j < array[i].Length; j++)
			{
				// Cells equal to FormMain.localizedLabel6 become null, so typed columns store DBNull
				// instead of trying to convert that text.
				if (array[i][j] is string && (string)array[i][j] == FormMain.localizedLabel6)
				{
					array[i][j] = null;
				}
			}
			dataTable.Rows.Add(array[i]);
		}
		Tables = list.ToArray();
	}

	/// <summary>
	/// Column count follows the caption row, and a header row shorter than that yields null
	/// headers. Names start as Column{n} and types depend on Id. Ids 0 and 1 use double, with
	/// DateTime at positions 1 and 2 and at 5 for Id 0; Id 1 with EntityInRow uses text for the
	/// first three. Id 2 and other ids are handled below.
	/// </summary>
	private void AddColumns(DataTable table, int tableIndex, object[] headerRow, object[] captionRow)
	{
		Type numberType = typeof(double);
		Type dateType = typeof(DateTime);
		bool[] array = null;
		EventAnalysis2 analysis = AppContext.MainForm.ModelBridge.ExportOptions;
		if (Id == 0 || Id == 1)
		{
			for (int i = 0; i < captionRow.Length; i++)
			{
				string text = $"Column{i + 1}";
				DataColumn dataColumn;
				if (Id == 0 && i == 5)
				{
					dataColumn = table.Columns.Add(text, dateType);
				}
				else if (Id == 1 && analysis.EntityInRow)
				{
					dataColumn = ((i <= 2) ? table.Columns.Add(text) : table.Columns.Add(text, typeof(double)));
				}
				else if (i != 1 && i != 2)
				{
					dataColumn = table.Columns.Add(text, typeof(double));
				}
				else
				{
					dataColumn = table.Columns.Add(text, dateType);
				}
				SetColumnCaption(dataColumn, (i < headerRow.Length) ? headerRow[i] : null, captionRow[i]);
			}
		}
		else if (Id == 2)
		{
			if (tableIndex == 0)
			{
				headerRow = new object[0];
				// In the first table of sheet 2, odd positions are double and even positions are
				// text. The header row is emptied, so each column takes its name from the caption
				// alone.
				array = new bool[6] { false, true, false, true, false, true };
			}
			// Later tables of sheet 2 keep their first column as text and make the rest double.
			for (int j = 0; j < captionRow.Length; j++)
			{
				string columnName = $"Column{j + 1}";
				DataColumn column;
				if (tableIndex == 0)
				{
					column = ((!array[j]) ? table.Columns.Add(columnName) : table.Columns.Add(columnName, numberType));
				}
				else if (j > 0)
				{
					column = table.Columns.Add(columnName, typeof(double));
				}
				else
				{
					column = table.Columns.Add(columnName);
				}
				SetColumnCaption(column, (j < headerRow.Length) ? headerRow[j] : null, captionRow[j]);
			}
		}
		else
		{
			// Other sheets use text at position 1, DateTime at 0 unless PerYear, and double
			// elsewhere.
			for (int k = 0; k < captionRow.Length; k++)
			{
				string resultColumnName = $"Column{k + 1}";
				DataColumn resultColumn;
				if (k == 1)
				{
					resultColumn = table.Columns.Add(resultColumnName);
				}
				else if (k == 0 && !analysis.PerYear)
				{
					resultColumn = table.Columns.Add(resultColumnName, dateType);
				}
				else
				{
					resultColumn = table.Columns.Add(resultColumnName, typeof(double));
				}
				SetColumnCaption(resultColumn, (k < headerRow.Length) ? headerRow[k] : null, captionRow[k]);
			}
		}
	}

	/// <summary>
	/// With header "Rain " and caption " mm", the caption becomes "Rain\r\nmm" and the name becomes
	/// "Rain" + WordSpacing() + "mm". A caption that is not a string leaves the column untouched.
	/// </summary>
	internal void SetColumnCaption(DataColumn column, object header, object caption)
	{
		if (!(caption is string text))
		{
			return;
		}
		string text2;
		if (header is string text3 && !string.IsNullOrEmpty(text3))
		{
			text3 = text3.Trim();
			text = text.Trim();
			column.Caption = text3 + "\r\n" + text;
			text2 = text3 + AppConstants.WordSpacing() + text;
		}
		else
		{
			column.Caption = text.Trim();
			text2 = column.Caption;
		}
		// The name is the header and caption joined on one line. Column names must be unique within
		// a table, so a column whose pair is empty or already taken keeps its default name.
		if (text2.Length > 0 && !(column.Table?.Columns.Contains(text2) ?? false))
		{
			column.ColumnName = text2;
		}
	}

	/// <summary>
	/// Spaces become underscores, and ToTreeNode turns underscores back into spaces for display.
	/// </summary>
	private DataTable CreateTable(string tableName)
	{
		return new DataTable
		{
			TableName = tableName.Replace(' ', '_')
		};
	}

	internal DataTable StartLiveTable(string tableName)
	{
		liveTable = CreateTable(tableName);
		return liveTable;
	}

	/// <summary>
	/// A sheet with one table tags the root node itself. Otherwise each table becomes a child node.
	/// </summary>
	internal TreeNode ToTreeNode()
	{
		TreeNode treeNode = new TreeNode();
		treeNode.Text = Name;
		if (Tables.Length == 1)
		{
			treeNode.Tag = Tables[0];
		}
		else
		{
			for (int i = 0; i < Tables.Length; i++)
			{
				TreeNode treeNode2 = new TreeNode();
				treeNode2.Text = Tables[i].TableName.Replace('_', ' ');
				treeNode2.Tag = Tables[i];
				treeNode.Nodes.Add(treeNode2);
			}
		}
		return treeNode;
	}

	internal void AppendLine(string line = null)
	{
		if (line == null)
		{
			content.AppendLine();
			return;
		}
		content.AppendLine(line);
	}

	/// <summary>
	/// The text keeps the row exactly as given, while the live table receives null for cells equal
	/// to FormMain.localizedLabel6.
	/// </summary>
	internal void AddRow(List<string> values)
	{
		AppendLine(string.Join("\t", values));
		string[] array = values.ToArray();
		for (int i = 0; i < array.Length; i++)
		{
			if (array[i] == FormMain.localizedLabel6)
			{
				array[i] = null;
			}
		}
		liveTable?.Rows.Add(array);
	}

	/// <summary>
	/// Fixed columns come from headers: position 0 is text, 3 is double and the rest are DateTime.
	/// Each event then adds a double value column and a DateTime column. With 4 headers and 2
	/// events, columns Col4 to Col7 are added, and the caller's headers and captions lists grow to
	/// 8 entries before both are written as text lines.
	/// </summary>
	internal void BuildSeriesTable(List<ShapeEvent> firstEvents, List<ShapeEvent> secondEvents, List<ShapeEvent> thirdEvents, List<string> headers, List<string> captions, string seriesName, string typeLabel)
	{
		ColumnBuildState state = default(ColumnBuildState);
		state.headers = headers;
		state.seriesName = seriesName;
		state.captions = captions;
		state.owner = this;
		state.typeLabel = typeLabel;
		state.numberType = typeof(double);
		state.dateType = typeof(DateTime);
		state.table = StartLiveTable(Name);
		for (int i = 0; i < state.headers.Count; i++)
		{
			if (i == 0)
			{
				state.column = state.table.Columns.Add(state.headers[i]);
			}
			else
			{
				state.column = ((i != 3) ? state.table.Columns.Add(state.headers[i], state.dateType) : state.table.Columns.Add(state.headers[i], state.numberType));
			}
			SetColumnCaption(state.column, state.headers[i], state.captions[i]);
		}
		// Placeholder names Col{n} start after the fixed columns and are replaced by
		// SetColumnCaption where the pair is free.
		state.columnIndex = state.table.Columns.Count;
		AddSeriesColumns(firstEvents, ref state);
		AddSeriesColumns(secondEvents, ref state);
		AddSeriesColumns(thirdEvents, ref state);
		AppendLine(string.Join("\t", state.headers));
		AppendLine(string.Join("\t", state.captions));
	}

	/// <summary>
	/// State is passed by ref so the running column index carries over between the three event
	/// lists.
	/// </summary>
	private void AddSeriesColumns(List<ShapeEvent> events, ref ColumnBuildState state)
	{
		if (events != null && events.Count != 0)
		{
			for (int i = 0; i < events.Count; i++)
			{
				state.headers.Add(events[i].Name);
				state.headers.Add(events[i].Name);
				// A null seriesType adds a null, which concatenation treats as empty text.
				string text = state.seriesName + AppConstants.WordSpacing() + events[i].seriesType?.Fn.Name;
				state.captions.Add(text);
				state.column = state.table.Columns.Add("Col" + state.columnIndex, state.numberType);
				state.columnIndex++;
				SetColumnCaption(state.column, events[i].Name, text);
				text = state.typeLabel + AppConstants.WordSpacing() + events[i].seriesType?.Fn.Type;
				state.captions.Add(text);
				state.column = state.table.Columns.Add("Col" + state.columnIndex, state.dateType);
				state.columnIndex++;
				SetColumnCaption(state.column, events[i].Name, text);
			}
		}
	}

	/// <summary>
	/// Holds the values shared by BuildSeriesTable and AddSeriesColumns, so the calls pass one
	/// struct by ref.
	/// </summary>
	[StructLayout(LayoutKind.Auto)]
	private struct ColumnBuildState
	{
		public List<string> headers;

		public string seriesName;

		public List<string> captions;

		public DataColumn column;

		public DataTable table;

		public int columnIndex;

		public Type numberType;

		public ResultSheet owner;

		public string typeLabel;

		public Type dateType;
	}
}
