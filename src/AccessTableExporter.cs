/*
 * Reads and writes the SQL Server tables behind time series links. Each method opens its own
 * connection through TimeseriesLink.OpenConnection and closes it in a finally or using block,
 * except ReadValuesAfter, which runs on a connection the caller owns and leaves open. Two table
 * layouts are handled: IXRARIX_SQL, with fixed STATION_ID, SENSORNAME, TIME_TAG and value columns,
 * and SQL, with column names taken from the link. Failures become text in lastError, link.ErrorMsg
 * or a caller's StringBuilder. Only ReportError can also show a dialog, depending on the flag
 * given to the constructor.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using System.Windows.Forms;
using PCSWMM;
using PCSWMM.Enums;
using PCSWMM.Timeseries;

/// <summary>
/// The SQL Server side of the realtime and radar database (AccessDatabase is the Access side):
/// loading a time series link's stations, reading recent values, and writing forecast tables,
/// report tables and the record of radar forecast runs through a link.
/// </summary>
internal class AccessTableExporter
{
	/// <summary>
	/// Source of the open files and of the realtime settings. FindLinkedFile returns null when this
	/// is null.
	/// </summary>
	private readonly FormMain mainForm;

	/// <summary>
	/// Read by ReportError to decide whether an error also opens a dialog; lastError is set either
	/// way.
	/// </summary>
	private readonly bool showMessages;

	/// <summary>The last error, when messages are not shown.</summary>
	internal string lastError;

	internal AccessTableExporter(FormMain mainForm, bool showErrors)
	{
		this.mainForm = mainForm;
		showMessages = showErrors;
	}

	/// <summary>The file of the open files that the link feeds; null if none.</summary>
	internal FileType FindLinkedFile(TimeseriesLink link)
	{
		// A null link, form, context or file list gives null rather than an exception.
		if (link == null || mainForm?.GetContext()?.Files == null)
		{
			return null;
		}
		foreach (FileType file in mainForm.GetContext().Files)
		{
			// A file matches when it holds this very link object, or when both paths agree
			// ignoring case and surrounding spaces. The path test is skipped for a link with no
			// path, so empty paths never match each other. The first match in list order wins.
			if (file != null && (file.TSL == link || (!string.IsNullOrEmpty(link.FilePath) && AppHelpers.EqualsIgnoreCaseTrimmed(file.FilePath, link.FilePath))))
			{
				return file;
			}
		}
		return null;
	}

	/// <summary>
	/// Gives the same result as FindLinkedFile under another name.
	/// </summary>
	internal FileType FindFile(TimeseriesLink link)
	{
		return FindLinkedFile(link);
	}

	/// <summary>Lists the stations of a station table link as series, one function per sensor.</summary>
	internal bool LoadTimeseries(TimeseriesLink link, FileType file)
	{
		SqlConnection connection = null;
		try
		{
			connection = link.OpenConnection();
			// A null connection returns false without setting lastError or link.ErrorMsg here.
			if (connection == null)
			{
				return false;
			}
			DataTable table = new DataTable();
			// DISTINCT gives one row per station and sensor pair, ordered by sensor and then
			// station, so the series are added grouped by sensor. Only the table name comes from
			// the link; the columns are the fixed station table layout.
			new SqlDataAdapter(new SqlCommand("SELECT DISTINCT [STATION_ID], [SENSORNAME] FROM " + Quote(link.TableName) + " ORDER BY [SENSORNAME], [STATION_ID]", connection)).Fill(table);
			foreach (DataRow row in table.Rows)
			{
				AccessDatabase.AddSeries(file, Convert.ToString(row[0]), Convert.ToString(row[1]));
			}
			// The file's forecast date changes only when the link can read one; otherwise it keeps
			// its old value.
			if (link.LoadForecastDate(connection, out DateTime forecastDate))
			{
				file.ForecastDate = forecastDate;
			}
			return true;
		}
		catch (Exception ex)
		{
			ReportError(ex);
			// The error text is copied onto the link so that callers who look only at the link see
			// it.
			link.ErrorMsg = lastError;
			return false;
		}
		finally
		{
			// Runs on every path, including the early return for a null connection.
			connection?.Close();
		}
	}

	/// <summary>The rainfall values of a station after the time (columns time and value).</summary>
	internal DataTable ReadValuesAfter(SqlConnection connection, string station, DateTime since, TimeseriesLink link)
	{
		// The caller opens and closes the connection; this method only runs the query on it.
		string sql;
		switch (link.Type)
		{
		case TSLType.IXRARIX_SQL:
			// IXRARIX_SQL tables hold many sensors, so the query is limited to the PRECIP sensor
			// and returns the ED_VALUE column.
			sql = "SELECT [TIME_TAG], [ED_VALUE] FROM " + Quote(link.TableName) + " WHERE [STATION_ID] = @id AND [SENSORNAME] = @sensor AND [TIME_TAG] > @since ORDER BY [TIME_TAG]";
			break;
		case TSLType.SQL:
			// SQL links name their own ID, time and value columns, and there is no sensor column
			// to filter on.
			sql = "SELECT " + Quote(link.Field_Time) + ", " + Quote(link.Field_Value) + " FROM " + Quote(link.TableName) + " WHERE " + Quote(link.Field_ID) + " = @id AND " + Quote(link.Field_Time) + " > @since ORDER BY " + Quote(link.Field_Time);
			break;
		default:
			// Other link types give null, not an empty table, so callers must check for null.
			return null;
		}
		SqlCommand command = new SqlCommand(sql, connection);
		// A null station is sent as an empty string. The time test is strict, so a value stamped
		// exactly at since is left out.
		command.Parameters.AddWithValue("@id", station ?? string.Empty);
		command.Parameters.AddWithValue("@sensor", "PRECIP");
		command.Parameters.AddWithValue("@since", since);
		DataTable table = new DataTable();
		new SqlDataAdapter(command).Fill(table);
		return table;
	}

	/// <summary>
	/// The newest data time of each sensor of the realtime link (as OLE automation dates), and the
	/// newest of all; null with lastError set when the database cannot be read.
	/// </summary>
	internal List<double> GetLatestSensorTimes(out DateTime latest)
	{
		// Both outputs are reset first so that no stale time or error survives from an earlier
		// call. When no realtime link is set, the method returns null and lastError stays null.
		latest = DateTime.MinValue;
		lastError = null;
		TimeseriesLink link = mainForm.GetRealtimeSettings()?.timeseriesLink_0;
		if (link == null)
		{
			return null;
		}
		SqlConnection connection = null;
		try
		{
			connection = link.OpenConnection();
			if (connection == null)
			{
				lastError = link.ErrorMsg;
				return null;
			}
			// For IXRARIX_SQL, grouping by SENSORNAME yields one maximum per sensor. For other
			// types a single MAX covers the whole table, so the list has at most one entry.
			string sql = link.Type == TSLType.IXRARIX_SQL ? "SELECT MAX([TIME_TAG]) FROM " + Quote(link.TableName) + " GROUP BY [SENSORNAME]" : "SELECT MAX(" + Quote(link.Field_Time) + ") FROM " + Quote(link.TableName);
			List<double> list = new List<double>();
			using (SqlDataReader reader = new SqlCommand(sql, connection).ExecuteReader())
			{
				while (reader.Read())
				{
					// MAX over an empty table returns a DBNull row, which fails this test and is
					// skipped. An empty table therefore gives an empty list, and latest stays
					// DateTime.MinValue. Sensors ending at 10:00 and 10:15 give two OA dates and
					// latest = 10:15.
					if (reader[0] is DateTime time)
					{
						list.Add(time.ToOADate());
						if (time > latest)
						{
							latest = time;
						}
					}
				}
			}
			return list;
		}
		catch (Exception ex)
		{
			lastError = AppHelpers.GetExceptionDetails(ex);
			return null;
		}
		finally
		{
			connection?.Close();
		}
	}

	/// <summary>Makes sure the radar's station table exists in its SQL database.</summary>
	internal void EnsureStationTable(RadarDataManager radar)
	{
		// Only an IXRARIX_SQL primary link gets a station table; any other link returns at once.
		TimeseriesLink link = radar.PrimaryTimeseriesLink;
		if (link == null || link.Type != TSLType.IXRARIX_SQL)
		{
			return;
		}
		// Failures here are not caught, so an error while opening the connection or creating the
		// table reaches the caller. The using block still disposes the connection.
		using (SqlConnection connection = link.OpenConnection())
		{
			// The table is created only when its name is missing from the schema list, so repeated
			// calls do nothing once it exists.
			if (connection != null && !TimeseriesLink.GetTableSchemas(connection).ContainsKey(link.TableName))
			{
				new SqlCommand(AccessDatabase.GetCreateTableSql(true, link.TableName), connection).ExecuteNonQuery();
			}
		}
	}

	/// <summary>Records one processed radar file or forecast run in the link's database.</summary>
	internal void RecordForecastRun(TimeseriesLink link, string fileName, DateTime start, DateTime end, int steps, double interval, double hours, double direction, double speed, bool useVelocity, double coneAngle)
	{
		if (link == null)
		{
			return;
		}
		SqlConnection connection = null;
		try
		{
			connection = link.OpenConnection();
			if (connection == null)
			{
				return;
			}
			// The run table is created on first use; after that, each call appends one row.
			string table = Quote(AccessDatabase.ForecastRunTable);
			if (!TimeseriesLink.GetTableSchemas(connection).ContainsKey(AccessDatabase.ForecastRunTable))
			{
				new SqlCommand("CREATE TABLE " + table + " ([FileName] NVARCHAR(255), [StartTime] DATETIME, [EndTime] DATETIME, [Steps] INT, [Interval] FLOAT, [Hours] FLOAT, [Direction] FLOAT, [Speed] FLOAT, [UseVelocity] BIT, [ConeAngle] FLOAT)", connection).ExecuteNonQuery();
			}
			// All values go in as parameters, and a null file name is stored as an empty string.
			SqlCommand command = new SqlCommand("INSERT INTO " + table + " ([FileName], [StartTime], [EndTime], [Steps], [Interval], [Hours], [Direction], [Speed], [UseVelocity], [ConeAngle]) VALUES (@file, @start, @end, @steps, @interval, @hours, @direction, @speed, @velocity, @cone)", connection);
			command.Parameters.AddWithValue("@file", fileName ?? string.Empty);
			command.Parameters.AddWithValue("@start", start);
			command.Parameters.AddWithValue("@end", end);
			command.Parameters.AddWithValue("@steps", steps);
			command.Parameters.AddWithValue("@interval", interval);
			command.Parameters.AddWithValue("@hours", hours);
			command.Parameters.AddWithValue("@direction", direction);
			command.Parameters.AddWithValue("@speed", speed);
			command.Parameters.AddWithValue("@velocity", useVelocity);
			command.Parameters.AddWithValue("@cone", coneAngle);
			command.ExecuteNonQuery();
		}
		catch (Exception ex)
		{
			// Errors are recorded in lastError and may show a dialog, but never leave this method.
			ReportError(ex);
		}
		finally
		{
			connection?.Close();
		}
	}

	/// <summary>Writes the grid's columns (columnIds, headers as names) to a table of the link's database, replacing it.</summary>
	internal void WriteGridTable(TimeseriesLink link, string tableName, DataGridView grid, List<int> columnIds, StringBuilder log)
	{
		SqlConnection connection = null;
		try
		{
			connection = link.OpenConnection();
			if (connection == null)
			{
				log.AppendLine(link.ErrorMsg);
				return;
			}
			// The whole grid is copied into memory before the old table is touched. A failure
			// while reading it, such as two columns with the same header text, therefore leaves
			// the database table as it was.
			DataTable table = new DataTable(tableName);
			StringBuilder columns = new StringBuilder();
			foreach (int id in columnIds)
			{
				string header = grid.Columns[id].HeaderText;
				table.Columns.Add(header, typeof(string));
				// Every column is NVARCHAR(MAX) and every cell is written as text, so numbers and
				// dates lose their types.
				columns.Append(columns.Length == 0 ? string.Empty : ", ").Append(Quote(header)).Append(" NVARCHAR(MAX)");
			}
			foreach (DataGridViewRow gridRow in grid.Rows)
			{
				object[] values = new object[columnIds.Count];
				for (int i = 0; i < columnIds.Count; i++)
				{
					// Empty cells become empty strings rather than NULL.
					values[i] = gridRow.Cells[columnIds[i]].Value?.ToString() ?? string.Empty;
				}
				table.Rows.Add(values);
			}
			// An existing table of that name is dropped and rebuilt, so its earlier rows and
			// columns are lost.
			if (TimeseriesLink.GetTableSchemas(connection).ContainsKey(tableName))
			{
				new SqlCommand("DROP TABLE " + Quote(tableName), connection).ExecuteNonQuery();
			}
			new SqlCommand("CREATE TABLE " + Quote(tableName) + " (" + columns + ")", connection).ExecuteNonQuery();
			using (SqlBulkCopy bulkCopy = new SqlBulkCopy(connection))
			{
				bulkCopy.DestinationTableName = Quote(tableName);
				// With no column mappings, the bulk copy matches columns by position. These match
				// because the DataTable and the CREATE statement were both built from columnIds in
				// the same order.
				bulkCopy.WriteToServer(table);
			}
		}
		catch (Exception ex)
		{
			// Errors go only to the log: no dialog is shown and lastError is not set.
			log.AppendLine(AppHelpers.GetExceptionDetails(ex));
		}
		finally
		{
			connection?.Close();
		}
	}

	/// <summary>Writes the report's forecast table (columns id, sensor, time, value) through its link.</summary>
	internal void WriteForecastTable(ReportItem item, DataTable table, StringBuilder messages)
	{
		TimeseriesLink link = item.ScriptLink;
		SqlConnection connection = null;
		try
		{
			string sql;
			// The statement is chosen before connecting, so an unsupported link type never opens a
			// connection.
			switch (link.Type)
			{
			case TSLType.IXRARIX_SQL:
				// IXRARIX_SQL rows are stamped with source T and carry the same number as both
				// ORIG_VALUE and ED_VALUE.
				sql = "INSERT INTO " + Quote(link.TableName) + " ([STATION_ID], [SENSORNAME], [TIME_TAG], [SOURCE], [ORIG_VALUE], [ED_VALUE]) VALUES (@id, @sensor, @time, 'T', @value, @value)";
				break;
			case TSLType.SQL:
				sql = "INSERT INTO " + Quote(link.TableName) + " (" + Quote(link.Field_ID) + ", " + Quote(link.Field_Time) + ", " + Quote(link.Field_Value) + ") VALUES (@id, @time, @value)";
				break;
			default:
				messages.AppendLine(link.NotSupport);
				return;
			}
			connection = link.OpenConnection();
			if (connection == null)
			{
				messages.AppendLine(link.ErrorMsg);
				return;
			}
			// One command is reused, with its parameters cleared for each row. Each row is a
			// separate insert with no transaction, so an error partway through leaves the earlier
			// rows written.
			SqlCommand command = new SqlCommand(sql, connection);
			foreach (DataRow row in table.Rows)
			{
				command.Parameters.Clear();
				// Columns are read by position: 0 station, 1 sensor, 2 time, 3 value. A value that
				// fails to convert throws and ends the loop through the catch.
				command.Parameters.AddWithValue("@id", Convert.ToString(row[0]));
				command.Parameters.AddWithValue("@sensor", Convert.ToString(row[1]));
				command.Parameters.AddWithValue("@time", Convert.ToDateTime(row[2]));
				command.Parameters.AddWithValue("@value", Convert.ToDouble(row[3]));
				command.ExecuteNonQuery();
			}
		}
		catch (Exception ex)
		{
			messages.AppendLine(AppHelpers.GetExceptionDetails(ex));
		}
		finally
		{
			connection?.Close();
		}
	}

	private void ReportError(Exception ex)
	{
		// The details are kept even when a dialog is shown, so lastError always holds the latest
		// reported error.
		lastError = AppHelpers.GetExceptionDetails(ex);
		if (showMessages)
		{
			AppHelpers.ShowErrorDialog(ex, null);
		}
	}

	private static string Quote(string name)
	{
		// Brackets the name and doubles any closing bracket inside it, so a]b becomes [a]]b] and
		// null becomes [].
		return "[" + (name ?? string.Empty).Replace("]", "]]") + "]";
	}
}
