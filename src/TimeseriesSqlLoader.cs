/*
 * Loads time series definitions from a SQL Server table described by a TimeseriesLink, and checks
 * that the table and its ID, time and value columns exist with usable data types.
 * ValidateLinkSchema opens the connection and records the table's schema, and LoadTimeseries then
 * reuses that connection and schema to build one series entry per distinct ID. The instance fields
 * are shared state: ValidateLinkSchema sets tableSchema before LoadTimeseries queries with it, and
 * any failure leaves its text in lastError. The static helpers classify SQL type names, load one
 * series for a multi-processing task, and fetch values after a given time.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Windows.Forms;
using PCSWMM;
using PCSWMM.Enums;
using PCSWMM.Timeseries;
using PCSWMM.IXRARIX;

/// <summary>
/// Holds per-instance state (dialog setting, last error text, resolved schema), so one instance
/// should serve one validate-then-load sequence at a time.
/// </summary>
internal class TimeseriesSqlLoader
{
	/// <summary>
	/// When false, failures are only recorded in lastError and no dialog or message box is shown.
	/// </summary>
	private bool showMessages;

	/// <summary>
	/// Set on each failure path and never cleared after construction, so it keeps the most recent
	/// error even after a later successful call.
	/// </summary>
	internal string lastError;

	/// <summary>
	/// Defaults to "dbo" and is overwritten with the table's real schema by ValidateLinkSchema,
	/// which must run before LoadTimeseries builds its query.
	/// </summary>
	private string tableSchema = "dbo";

	private FormMain formMain;

	public TimeseriesSqlLoader(FormMain formMain, bool showMessages)
	{
		this.formMain = formMain;
		this.showMessages = showMessages;
		lastError = null;
	}

	/// <summary>
	/// Wraps a name in square brackets and doubles any closing bracket, so "a]b" becomes "[a]]b]"
	/// and null becomes "[]".
	/// </summary>
	private static string QuoteIdentifier(string name)
	{
		return "[" + (name ?? string.Empty).Replace("]", "]]") + "]";
	}

	/// <summary>
	/// Returns true when validation passes and IDs are registered on the file, even if no IDs were
	/// found; a non-SQL link returns false right away.
	/// </summary>
	public bool LoadTimeseries(TimeseriesLink link, FileType file)
	{
		SqlConnection connection = null;
		try
		{
			if (link != null && link.Type != TSLType.SQL)
			{
				return false;
			}
			// Opens the connection and sets tableSchema; the connection it returns is closed in
			// the finally block, even when validation fails after opening.
			if (!ValidateLinkSchema(link, out connection))
			{
				return false;
			}
			AppHelpers.ShowWaitCursor();
			string text = string.Format(Localizer2.GetLocalizedString("6385"), file.Name);
			formMain.SetProgressBar(text, 2);
			formMain.SetRange(1, 1);
			// IDs come first from the radar file names for the file path, and the table is only
			// queried when that list is empty.
			List<string> ids = formMain.radarDataManager.GetRadarFileNames(file.FilePath);
			if (ids.Count == 0)
			{
				SqlCommand sqlCommand = new SqlCommand();
				sqlCommand.Connection = connection;
				sqlCommand.CommandTimeout = 120;
				// The ID column, schema and table names are bracket-quoted because identifiers
				// cannot be passed as SQL parameters.
				string commandText = "Select DISTINCT " + QuoteIdentifier(link.Field_ID) + " from " + QuoteIdentifier(tableSchema) + "." + QuoteIdentifier(link.TableName);
				sqlCommand.CommandText = commandText;
				SqlDataReader sqlDataReader = sqlCommand.ExecuteReader();
				ids = new List<string>();
				while (sqlDataReader.Read())
				{
					ids.Add(sqlDataReader[0].ToString());
				}
				// The reader is closed here because LoadForecastDate later reuses the same
				// connection, and an open reader would block another command on it.
				sqlDataReader.Close();
			}
			if (ids.Count > 0)
			{
				FunctionType functionType = file.GetOrAddFunction(string.Empty, link.FnName, link.FnUnits);
				formMain.SetProgressBar(text, ids.Count);
				// The progress bar steps once every stepSize+1 non-empty IDs, for example 250 IDs
				// give stepSize 2 and a step on every third ID, while under 100 IDs give stepSize
				// 0 and a step on each one.
				int stepSize = ids.Count / 100;
				int counter = 0;
				for (int i = 0; i < ids.Count; i++)
				{
					// Empty IDs are skipped without a series entry, and they do not advance the
					// progress counter.
					if (!string.IsNullOrEmpty(ids[i]))
					{
						// Only the ID and function are set, so no values are read from the table
						// at this point.
						TimeSeriesType timeSeriesType = new TimeSeriesType();
						timeSeriesType.ID = ids[i];
						timeSeriesType.Fn = functionType;
						functionType.Locations.Add(timeSeriesType);
						counter++;
						if (counter > stepSize)
						{
							formMain.Step(i);
							counter = 0;
						}
					}
				}
				formMain.CloseBar();
			}
			// Runs before the finally block closes the connection, so the forecast date is read on
			// the still-open connection.
			if (link.LoadForecastDate(connection, out var forecastDate))
			{
				file.ForecastDate = forecastDate;
			}
			return true;
		}
		catch (Exception ex)
		{
			// Any exception, including one thrown during validation, ends with false and its
			// details in lastError.
			lastError = AppHelpers.GetExceptionDetails(ex);
			if (showMessages)
			{
				AppHelpers.ShowErrorDialog(ex, null);
			}
		}
		finally
		{
			if (connection != null)
			{
				connection.Close();
			}
			// Runs on every exit, including the early returns that happen before the wait cursor
			// is shown.
			AppHelpers.ResetCursor();
		}
		return false;
	}

	/// <summary>
	/// Runs three extended-property queries of widening scope: the database, dbo tables, and the
	/// columns of the link's table. It writes only the first column (objtype) of each row to the
	/// console.
	/// </summary>
	internal void PrintExtendedProperties(SqlConnection connection, TimeseriesLink link)
	{
		try
		{
			string cmdText = "SELECT objtype, objname, name, VALUE FROM ::fn_listextendedproperty(default, default, default, default, default, default, default)";
			using (SqlCommand sqlCommand = new SqlCommand())
			{
				sqlCommand.CommandText = cmdText;
				sqlCommand.Connection = connection;
				DataTable dataTable = new DataTable();
				SqlDataAdapter sqlDataAdapter = new SqlDataAdapter(sqlCommand);
				sqlDataAdapter.Fill(dataTable);
				for (int i = 0; i < dataTable.Rows.Count; i++)
				{
					Console.Write(dataTable.Rows[i].ItemArray[0]);
				}
			}
			cmdText = "SELECT objtype, objname, name, VALUE FROM ::fn_listextendedproperty(NULL,'user','dbo','table',default,null,NULL)";
			using (SqlCommand sqlCommand2 = new SqlCommand())
			{
				sqlCommand2.CommandText = cmdText;
				sqlCommand2.Connection = connection;
				DataTable dataTable2 = new DataTable();
				SqlDataAdapter sqlDataAdapter2 = new SqlDataAdapter(sqlCommand2);
				sqlDataAdapter2.Fill(dataTable2);
				for (int j = 0; j < dataTable2.Rows.Count; j++)
				{
					Console.Write(dataTable2.Rows[j].ItemArray[0]);
				}
			}
			cmdText = "SELECT objtype, objname, name, VALUE FROM ::fn_listextendedproperty(NULL,'user','dbo','table',@tableName,'column',NULL)";
			using (SqlCommand sqlCommand3 = new SqlCommand())
			{
				sqlCommand3.CommandText = cmdText;
				sqlCommand3.Connection = connection;
				// The table name goes in as a parameter here, and null becomes an empty string.
				sqlCommand3.Parameters.AddWithValue("@tableName", link.TableName ?? string.Empty);
				DataTable dataTable3 = new DataTable();
				SqlDataAdapter sqlDataAdapter3 = new SqlDataAdapter(sqlCommand3);
				sqlDataAdapter3.Fill(dataTable3);
				for (int k = 0; k < dataTable3.Rows.Count; k++)
				{
					Console.Write(dataTable3.Rows[k].ItemArray[0]);
				}
			}
		}
		catch (Exception ex)
		{
			if (showMessages)
			{
				AppHelpers.ShowErrorDialog(ex, null);
			}
		}
	}

	/// <summary>
	/// Adds an MS_Description extended property with a fixed text to the link's ID column in the
	/// dbo schema. The server rejects the call if that property already exists, and the dialog is
	/// shown only when showMessages is set.
	/// </summary>
	internal void AddColumnDescription(SqlConnection connection, TimeseriesLink link)
	{
		try
		{
			using (SqlCommand sqlCommand = new SqlCommand())
			{
				sqlCommand.CommandText = "sp_addextendedproperty";
				sqlCommand.CommandType = CommandType.StoredProcedure;
				sqlCommand.Connection = connection;
				sqlCommand.Parameters.Add(new SqlParameter("@name", "MS_Description"));
				sqlCommand.Parameters.Add(new SqlParameter("@value", "Description added from C#, cool!"));
				sqlCommand.Parameters.Add(new SqlParameter("@level0type", "SCHEMA"));
				sqlCommand.Parameters.Add(new SqlParameter("@level0name", "dbo"));
				sqlCommand.Parameters.Add(new SqlParameter("@level1type", "TABLE"));
				sqlCommand.Parameters.Add(new SqlParameter("@level1name", link.TableName));
				sqlCommand.Parameters.Add(new SqlParameter("@level2type", "COLUMN"));
				sqlCommand.Parameters.Add(new SqlParameter("@level2name", link.Field_ID));
				sqlCommand.ExecuteNonQuery();
			}
		}
		catch (Exception ex)
		{
			if (showMessages)
			{
				AppHelpers.ShowErrorDialog(ex, null);
			}
		}
	}

	/// <summary>
	/// Replaces the same MS_Description property that AddColumnDescription creates, so the property
	/// must already exist on the ID column.
	/// </summary>
	internal void UpdateColumnDescription(SqlConnection connection, TimeseriesLink link)
	{
		try
		{
			using (SqlCommand sqlCommand = new SqlCommand())
			{
				sqlCommand.CommandText = "sp_updateextendedproperty";
				sqlCommand.CommandType = CommandType.StoredProcedure;
				sqlCommand.Connection = connection;
				sqlCommand.Parameters.Add(new SqlParameter("@name", "MS_Description"));
				sqlCommand.Parameters.Add(new SqlParameter("@value", "new description added from C#, cool!"));
				sqlCommand.Parameters.Add(new SqlParameter("@level0type", "SCHEMA"));
				sqlCommand.Parameters.Add(new SqlParameter("@level0name", "dbo"));
				sqlCommand.Parameters.Add(new SqlParameter("@level1type", "TABLE"));
				sqlCommand.Parameters.Add(new SqlParameter("@level1name", link.TableName));
				sqlCommand.Parameters.Add(new SqlParameter("@level2type", "COLUMN"));
				sqlCommand.Parameters.Add(new SqlParameter("@level2name", link.Field_ID));
				sqlCommand.ExecuteNonQuery();
			}
		}
		catch (Exception ex)
		{
			if (showMessages)
			{
				AppHelpers.ShowErrorDialog(ex, null);
			}
		}
	}

	/// <summary>
	/// Runs the schema checks only to get a true/false answer and always closes any connection that
	/// was opened.
	/// </summary>
	internal bool ValidateLink(TimeseriesLink link)
	{
		SqlConnection connection = null;
		try
		{
			return ValidateLinkSchema(link, out connection);
		}
		finally
		{
			connection?.Close();
		}
	}

	/// <summary>
	/// Opens the connection, and for SQL links then checks the table and the three mapped columns
	/// in order: ID, time, value. The first failure sets lastError and returns false with the
	/// connection still open for the caller to close. Non-SQL links return true once the connection
	/// opens.
	/// </summary>
	internal bool ValidateLinkSchema(TimeseriesLink link, out SqlConnection connection)
	{
		if (!TryOpenConnection(link, out connection))
		{
			return false;
		}
		if (link.Type != TSLType.SQL)
		{
			return true;
		}
		if (string.IsNullOrEmpty(link.TableName))
		{
			return false;
		}
		DataTable schema = connection.GetSchema("Tables");
		string text;
		int tableIndex = -1;
		string schemaName = "dbo";
		Dictionary<string, string> dictionary = new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase);
		// Table names match case-insensitively after trimming, and the first match fixes the
		// schema used for the column lookup and for LoadTimeseries.
		foreach (DataRow current in schema.Rows)
		{
			text = current["TABLE_NAME"].ToString();
			if (AppHelpers.EqualsIgnoreCaseTrimmed(text, link.TableName))
			{
				schemaName = (string)current["TABLE_SCHEMA"];
				tableSchema = schemaName;
				link.TableSchema = schemaName;
				tableIndex = 0;
				break;
			}
		}
		if (tableIndex < 0)
		{
			lastError = string.Format(Localizer2.GetLocalizedString("3596"), link.TableName);
			if (showMessages)
			{
				FormMessage.ShowTextWithIcon(lastError, MessageBoxIcon.Hand);
			}
			return false;
		}
		// Restrictions for the Columns collection are catalog, schema, table and column, and null
		// for the column returns all columns.
		string[] restrictionValues = new string[4]
		{
			link.Database,
			schemaName,
			link.TableName,
			null
		};
		DataTable schema2 = connection.GetSchema("Columns", restrictionValues);
		dictionary.Clear();
		foreach (DataRow current2 in schema2.Rows)
		{
			text = current2["COLUMN_NAME"].ToString();
			string empty = string.Empty;
			empty = ((current2["Data_Type"] == null) ? string.Empty : current2["Data_Type"].ToString());
			// The dictionary ignores case, so Add throws if two column names differ only by case,
			// and the exception leaves the method.
			dictionary.Add(text, empty);
		}
		text = link.Field_ID;
		if (string.IsNullOrEmpty(text))
		{
			lastError = "ID/Name/Location field is not defined.";
			if (showMessages)
			{
				FormMessage.ShowTextWithIcon(lastError, MessageBoxIcon.Hand);
			}
			return false;
		}
		if (!dictionary.ContainsKey(text))
		{
			lastError = string.Format(Localizer2.GetLocalizedString("2806"), text, link.TableName);
			if (showMessages)
			{
				FormMessage.ShowTextWithIcon(lastError, MessageBoxIcon.Hand);
			}
			return false;
		}
		dictionary.TryGetValue(text, out var value);
		// A char-family ID marks the link as string-keyed and a numeric ID as number-keyed, while
		// text/ntext and any other type are rejected.
		if (IsStringType(value))
		{
			link.IsStringID = true;
		}
		else
		{
			if (!IsNumericType(value))
			{
				lastError = $"Invalid data type ({value}) for ID/Name/Location field. \r\nString or Number data type is required.";
				if (showMessages)
				{
					FormMessage.ShowTextWithIcon(lastError, MessageBoxIcon.Hand);
				}
				return false;
			}
			link.IsStringID = false;
		}
		text = link.Field_Time;
		if (string.IsNullOrEmpty(text))
		{
			lastError = "Date/time field is not defined.";
			if (showMessages)
			{
				FormMessage.ShowTextWithIcon(lastError, MessageBoxIcon.Hand);
			}
			return false;
		}
		if (!dictionary.ContainsKey(text))
		{
			lastError = string.Format(Localizer2.GetLocalizedString("2806"), text, link.TableName);
			if (showMessages)
			{
				FormMessage.ShowTextWithIcon(lastError, MessageBoxIcon.Hand);
			}
			return false;
		}
		dictionary.TryGetValue(text, out value);
		if (!IsDateTimeType(value))
		{
			lastError = $"Invalid data type ({value}) for date/time field. \r\nDate/Time data type is required.";
			if (showMessages)
			{
				FormMessage.ShowTextWithIcon(lastError, MessageBoxIcon.Hand);
			}
			return false;
		}
		// Only datetimeoffset sets IsDateOffset, and the other four accepted date types leave it
		// false.
		if (value.ToLower() == "datetimeoffset")
		{
			link.IsDateOffset = true;
		}
		else
		{
			link.IsDateOffset = false;
		}
		text = link.Field_Value;
		if (string.IsNullOrEmpty(text))
		{
			lastError = "Value field is not defined.";
			if (showMessages)
			{
				FormMessage.ShowTextWithIcon(lastError, MessageBoxIcon.Hand);
			}
			return false;
		}
		if (!dictionary.ContainsKey(text))
		{
			lastError = string.Format(Localizer2.GetLocalizedString("2806"), text, link.TableName);
			if (showMessages)
			{
				FormMessage.ShowTextWithIcon(lastError, MessageBoxIcon.Hand);
			}
			return false;
		}
		dictionary.TryGetValue(text, out value);
		if (!IsNumericType(value))
		{
			lastError = $"Invalid data type ({value}) for value field. \r\nNumeric data type is required.";
			if (showMessages)
			{
				FormMessage.ShowTextWithIcon(lastError, MessageBoxIcon.Hand);
			}
			return false;
		}
		return true;
	}

	/// <summary>
	/// Matches the name case-insensitively against datetimeoffset, datetime, smalldatetime,
	/// datetime2 and date, and returns false for null or empty.
	/// </summary>
	internal static bool IsDateTimeType(string typeName)
	{
		if (string.IsNullOrEmpty(typeName))
		{
			return false;
		}
		string text = typeName.ToLower();
		if (text != "datetimeoffset" && text != "datetime" && text != "smalldatetime" && text != "datetime2" && text != "date")
		{
			return false;
		}
		return true;
	}

	/// <summary>
	/// Accepts the ten SQL Server integer, decimal, money and floating-point type names, ignoring
	/// case.
	/// </summary>
	internal static bool IsNumericType(string typeName)
	{
		if (string.IsNullOrEmpty(typeName))
		{
			return false;
		}
		string text = typeName.ToLower();
		if (text != "bigint" && text != "numeric" && text != "smallint" && text != "decimal" && text != "smallmoney" && text != "int" && text != "tinyint" && text != "money" && text != "float" && text != "real")
		{
			return false;
		}
		return true;
	}

	/// <summary>
	/// Accepts only char, nchar, varchar and nvarchar, so text and ntext fall to IsTextType.
	/// </summary>
	internal static bool IsStringType(string typeName)
	{
		if (string.IsNullOrEmpty(typeName))
		{
			return false;
		}
		string text = typeName.ToLower();
		if (text != "char" && text != "nchar" && text != "varchar" && text != "nvarchar")
		{
			return false;
		}
		return true;
	}

	internal static bool IsTextType(string typeName)
	{
		if (string.IsNullOrEmpty(typeName))
		{
			return false;
		}
		string text = typeName.ToLower();
		if (text != "text" && text != "ntext")
		{
			return false;
		}
		return true;
	}

	/// <summary>
	/// Turns off the link's own messages so errors are reported only through lastError and this
	/// class's dialog.
	/// </summary>
	private bool TryOpenConnection(TimeseriesLink link, out SqlConnection connection)
	{
		link.ShowMsg = false;
		connection = link.OpenConnection();
		if (connection == null)
		{
			lastError = link.ErrorMsg;
			if (showMessages)
			{
				FormMessage.ShowTextWithIcon(lastError, MessageBoxIcon.Hand);
			}
			return false;
		}
		return true;
	}

	/// <summary>
	/// Builds an in-memory file, function and series for the task's SQL source and loads the series
	/// named by task.TSName. It returns the series' IsLoaded flag. Exceptions are written to the
	/// console and give false, with series holding whatever was built so far.
	/// </summary>
	internal static bool TryLoadSqlSeries(TMultiProcessingTS task, out TimeSeriesType series)
	{
		series = new TimeSeriesType();
		try
		{
			FileType fileType = FileType.FromPath(null);
			fileType.TSL = task.SrcSQL;
			fileType.Format = FileFormat.const_5;
			// The file name is the database and table joined by a colon, for example
			// "Rain:Gauges".
			fileType.Name = task.SrcSQL.Database + ":" + task.SrcSQL.TableName;
			FunctionType functionType = fileType.GetOrAddFunction(string.Empty, fileType.TSL.FnName, fileType.TSL.FnUnits);
			series = new TimeSeriesType();
			series.Fn = functionType;
			functionType.Locations.Add(series);
			series.ID = task.TSName;
			series.EnsureLoaded();
			return series.IsLoaded;
		}
		catch (Exception ex)
		{
			Console.Write(ex.ToString());
		}
		return false;
	}

	/// <summary>
	/// Returns the time and value rows for one ID whose time is strictly later than the given time.
	/// The result is an empty table when the connection is null or the query fails.
	/// </summary>
	public static DataTable QueryValuesAfter(SqlConnection connection, string id, DateTime time, TimeseriesLink link)
	{
		DataTable dataTable = new DataTable();
		try
		{
			if (connection != null)
			{
				// The time is passed as the text produced by the link's formatter, so the server
				// converts that string when comparing it with the time column.
				string value = link.FormatTimestamp(time);
				// The table name is not schema-qualified here, so SQL Server resolves it under the
				// connection's default schema.
				SqlCommand sqlCommand = new SqlCommand($"Select {QuoteIdentifier(link.Field_Time)},{QuoteIdentifier(link.Field_Value)} from {QuoteIdentifier(link.TableName)} WHERE {QuoteIdentifier(link.Field_ID)} = @id AND {QuoteIdentifier(link.Field_Time)} > @time", connection);
				sqlCommand.Parameters.AddWithValue("@id", (object)id ?? DBNull.Value);
				sqlCommand.Parameters.AddWithValue("@time", (object)value ?? DBNull.Value);
				SqlDataAdapter sqlDataAdapter = new SqlDataAdapter(sqlCommand);
				sqlDataAdapter.Fill(dataTable);
			}
		}
		catch (Exception ex)
		{
			Console.Write(ex.ToString());
		}
		return dataTable;
	}
}
