/*
 * Writes DataTables into a database file over OLE DB, one database table per DataTable, named
 * after it. For each non-empty DataTable, an existing table of that name is dropped and a
 * parameterized create-and-insert is tried. If that fails, the partly created table is dropped and
 * a second pass builds each INSERT as literal SQL text. Errors are collected in a shared log,
 * which is shown once at the end and makes the result false.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Text;

internal class TableExporter
{
	internal static bool ExportTables(DataTable[] tables, string databasePath)
	{
		// The context is shared with the literal export through its LogError delegate, so failures
		// there reach this method's log along with the current table name and the database path.
		TableExporter.ExportErrorContext context = new TableExporter.ExportErrorContext();
		context.databasePath = databasePath;
		context.tableName = null;
		OleDbConnection oleDbConnection = null;
		FormMain formMain = AppContext.MainForm;
		context.log = new StringBuilder();
		bool result;
		try
		{
			AppHelpers.ShowWaitCursor();
			oleDbConnection = FormImport.OpenDatabaseFile(context.databasePath);
			if (oleDbConnection == null)
			{
				result = false;
			}
			else
			{
				Dictionary<string, int> dictionary = TableExporter.GetTableNames(oleDbConnection);
				OleDbCommand oleDbCommand = new OleDbCommand(string.Empty, oleDbConnection);
				for (int i = 0; i < tables.Length; i++)
				{
					// Null or empty DataTables are skipped, so a table of that name already in the
					// file stays in place.
					if (tables[i] != null && tables[i].Rows.Count != 0)
					{
						context.tableName = tables[i].TableName;
						// Single quotes become underscores, so "it's" becomes "it_s", and the
						// cleaned name is used both for the drop check and for the new table.
						if (context.tableName.Contains("'"))
						{
							context.tableName = context.tableName.Replace("'", "_");
						}
						if (dictionary.ContainsKey(context.tableName))
						{
							oleDbCommand.CommandText = string.Format("Drop table [{0}]", context.tableName);
							oleDbCommand.ExecuteNonQuery();
						}
						if (!TableExporter.ExportWithParameters(tables[i], context.tableName, oleDbCommand))
						{
							TableExporter.ExportWithLiterals(tables[i], context.tableName, oleDbCommand, new Action<Exception>(context.LogError));
						}
					}
				}
				// Any logged error makes the result false, even when the loop finished without an
				// exception.
				if (context.log.Length == 0)
				{
					result = true;
				}
				else
				{
					result = false;
				}
			}
		}
		catch (Exception ex)
		{
			context.log.AppendLine(AppHelpers.GetExceptionDetails(ex));
			result = false;
		}
		finally
		{
			// The connection is closed and the cursor and progress bar are reset on every path,
			// including a null connection.
			if (oleDbConnection != null)
			{
				oleDbConnection.Close();
			}
			AppHelpers.ResetCursor();
			formMain.CloseBar();
		}
		// The log is written to the main form once and then cleared.
		if (context.log.Length > 0)
		{
			formMain.WriteLogMessage(context.log.ToString(), AppConstants.ApplicationTitle);
			context.log.Length = 0;
			result = false;
		}
		return result;
	}

	/// <summary>
	/// Returns false instead of throwing, so the caller can fall back. A table created here is
	/// dropped again after a failure.
	/// </summary>
	private static bool ExportWithParameters(DataTable table, string tableName, OleDbCommand command)
	{
		StringBuilder stringBuilder = new StringBuilder();
		StringBuilder stringBuilder2 = new StringBuilder();
		StringBuilder stringBuilder3 = new StringBuilder();
		stringBuilder.AppendFormat("Create Table [{0}] (", tableName);
		stringBuilder2.AppendFormat("INSERT INTO [{0}] (", tableName);
		FormMain formMain = AppContext.MainForm;
		Type dataType = typeof(DateTime);
		string[] array = new string[table.Columns.Count];
		bool[] array2 = new bool[table.Columns.Count];
		formMain.SetProgressBar(string.Format(Localizer2.GetLocalizedString("10513"), tableName), table.Rows.Count);
		int rowsDone = 0;
		// Step runs once rowsDone exceeds progressStep, so 250 rows (step 2) report every third
		// row, and fewer than 200 rows (step 1) report every second row.
		int progressStep = table.Rows.Count / 100;
		if (progressStep <= 0)
		{
			progressStep = 1;
		}
		bool created = false;
		try
		{
			for (int i = 0; i < table.Columns.Count; i++)
			{
				array2[i] = false;
				string value = table.Columns[i].ColumnName;
				if (value.Contains("."))
				{
					value = value.Replace(".", "_");
				}
				object obj = "column" + i.ToString();
				string value2;
				// DateTime columns are created as DateTime, any other value type as Double, and
				// everything else as Text; only the Double columns are flagged in array2.
				if (table.Columns[i].DataType == dataType)
				{
					value2 = "DateTime";
				}
				else if (table.Columns[i].DataType.IsValueType)
				{
					array2[i] = true;
					value2 = "Double";
				}
				else
				{
					value2 = "Text";
				}
				// The first column gets no leading comma; the create list, insert-column list and
				// placeholder list are built in step so their positions line up.
				if (i == 0)
				{
					stringBuilder3.AppendFormat("@{0}", obj);
					obj = string.Format("[{0}] {1}", value, value2);
					stringBuilder.Append(obj);
					stringBuilder2.AppendFormat("[{0}]", value);
				}
				else
				{
					stringBuilder3.AppendFormat(", @{0}", obj);
					obj = string.Format(", [{0}] {1}", value, value2);
					stringBuilder.Append(obj);
					stringBuilder2.AppendFormat(", [{0}]", value);
				}
			}
			stringBuilder.Append(")");
			stringBuilder2.Append(") Values (");
			stringBuilder2.Append(stringBuilder3.ToString());
			stringBuilder2.Append(")");
			string cmdText = stringBuilder.ToString();
			command.CommandText = cmdText;
			command.ExecuteNonQuery();
			// created is set only after the CREATE succeeds, so the catch drops only a table this
			// call made.
			created = true;
			command.CommandText = stringBuilder2.ToString();
			for (int j = 0; j < table.Rows.Count; j++)
			{
				// Parameters are cleared and re-added for each row in column order, so they follow
				// the placeholder order.
				command.Parameters.Clear();
				for (int k = 0; k < table.Columns.Count; k++)
				{
					// A null or empty cell in a Double column is sent as 0; all other cells are
					// passed unchanged.
					if (!array2[k] || !string.IsNullOrEmpty(table.Rows[j][k]?.ToString()))
					{
						command.Parameters.AddWithValue(array[k], table.Rows[j][k]);
					}
					else
					{
						command.Parameters.AddWithValue(array[k], 0);
					}
				}
				command.ExecuteNonQuery();
				rowsDone++;
				if (rowsDone > progressStep)
				{
					formMain.Step(j);
					rowsDone = 0;
				}
			}
			formMain.CloseBar();
			return true;
		}
		catch
		{
			command.Parameters.Clear();
			if (created)
			{
				try
				{
					command.CommandText = string.Format("Drop table [{0}]", tableName);
					command.ExecuteNonQuery();
				}
				catch
				{
				}
			}
		}
		return false;
	}

	private static void ExportWithLiterals(DataTable table, string tableName, OleDbCommand command, Action<Exception> onError)
	{
		StringBuilder stringBuilder = new StringBuilder();
		StringBuilder stringBuilder2 = new StringBuilder();
		stringBuilder.AppendFormat("Create Table [{0}] (", tableName);
		stringBuilder2.AppendFormat("INSERT INTO [{0}] (", tableName);
		FormMain formMain = AppContext.MainForm;
		bool flag = false;
		Type dataType = typeof(DateTime);
		bool[] array = new bool[table.Columns.Count];
		formMain.SetProgressBar(string.Format(Localizer2.GetLocalizedString("10513"), tableName), table.Rows.Count);
		int rowsDone = 0;
		int progressStep = table.Rows.Count / 100;
		if (progressStep <= 0)
		{
			progressStep = 1;
		}
		for (int i = 0; i < table.Columns.Count; i++)
		{
			string columnName = table.Columns[i].ColumnName;
			if (columnName.Contains("."))
			{
				columnName = columnName.Replace(".", "_");
			}
			string value;
			// Unlike the parameterized pass, DateTime columns are created as Text here and written
			// as quoted strings.
			if (table.Columns[i].DataType == dataType)
			{
				array[i] = false;
				value = "Text";
			}
			else if (table.Columns[i].DataType.IsValueType)
			{
				// flag records whether any Double column exists; with none, each row is built by
				// quoting every cell.
				flag = true;
				array[i] = true;
				value = "Double";
			}
			else
			{
				array[i] = false;
				value = "Text";
			}
			string value2;
			if (i == 0)
			{
				value2 = string.Format("[{0}] {1}", columnName, value);
				stringBuilder.Append(value2);
				stringBuilder2.AppendFormat("[{0}]", columnName);
			}
			else
			{
				value2 = string.Format(", [{0}] {1}", columnName, value);
				stringBuilder.Append(value2);
				stringBuilder2.AppendFormat(", [{0}]", columnName);
			}
		}
		stringBuilder.Append(")");
		// {0} is filled later by string.Format with each row's value list.
		stringBuilder2.Append(") Values ({0})");
		string cmdText = stringBuilder.ToString();
		command.CommandText = cmdText;
		// A failed CREATE goes to onError and the table is skipped, while an insert failure is not
		// caught here and reaches ExportTables, which logs it and stops exporting the remaining
		// tables.
		try
		{
			command.ExecuteNonQuery();
		}
		catch (Exception obj)
		{
			onError(obj);
			return;
		}
		string text2 = stringBuilder2.ToString();
		for (int j = 0; j < table.Rows.Count; j++)
		{
			string value2 = string.Empty;
			string text3;
			if (flag)
			{
				for (int i = 0; i < table.Columns.Count; i++)
				{
					text3 = table.Rows[j][i]?.ToString();
					// For example, cells (3.5, "it's", empty) in Double, Text, Double columns
					// become 3.5, 'it''s', 0.
					if (array[i] && string.IsNullOrEmpty(text3))
					{
						text3 = "0";
					}
					if (!array[i])
					{
						text3 = TableExporter.EscapeLiteral(text3);
					}
					if (i == 0)
					{
						if (array[i])
						{
							value2 = string.Format("{0}", text3);
						}
						else
						{
							value2 = string.Format("'{0}'", text3);
						}
					}
					else if (array[i])
					{
						value2 += string.Format(", {0}", text3);
					}
					else
					{
						value2 += string.Format(", '{0}'", text3);
					}
				}
			}
			else
			{
				// Convert.ToString turns null and DBNull into empty strings, so such cells are
				// written as ''.
				value2 = string.Join("', '", Array.ConvertAll(table.Rows[j].ItemArray, item => TableExporter.EscapeLiteral(Convert.ToString(item))));
				value2 = "'" + value2 + "'";
			}
			value2 = string.Format(text2, value2);
			command.CommandText = value2;
			command.ExecuteNonQuery();
			rowsDone++;
			if (rowsDone > progressStep)
			{
				formMain.Step(j);
				rowsDone = 0;
			}
		}
		formMain.CloseBar();
	}

	/// <summary>
	/// Doubles each single quote so the text fits inside a SQL string literal; null stays null,
	/// which the quoting format then writes as ''.
	/// </summary>
	private static string EscapeLiteral(string value)
	{
		if (value == null)
		{
			return null;
		}
		return value.Replace("'", "''");
	}

	private static Dictionary<string, int> GetTableNames(OleDbConnection connection)
	{
		// Names compare ignoring case, so the drop check in ExportTables matches an existing table
		// whatever its letter case; each name comes from the schema's TABLE_NAME column.
		Dictionary<string, int> dictionary = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
		foreach (object obj in connection.GetSchema("Tables").Rows)
		{
			string key = ((DataRow)obj)["TABLE_NAME"].ToString();
			dictionary.Add(key, 8);
		}
		return dictionary;
	}

	/// <summary>
	/// Carries the database path, the table being exported and the error log between ExportTables
	/// and the literal fallback; LogError appends a localized message naming the table and path,
	/// followed by the exception details.
	/// </summary>
	private sealed class ExportErrorContext
	{
		internal void LogError(Exception exception)
		{
			this.log.AppendLine(string.Format(Localizer2.GetLocalizedString("1649"), this.tableName, this.databasePath));
			this.log.AppendLine(AppHelpers.GetExceptionDetails(exception));
		}

		public StringBuilder log;

		public string tableName;

		public string databasePath;
	}
}
