using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Globalization;
using System.IO;
using System.Text;
using System.Windows.Forms;
using PCSWMM;

/// <summary>
/// The realtime and radar database: an Access file (OLE DB, Windows only) holding one table of
/// station readings in the layout the SQL Server link also uses (STATION_ID, SENSORNAME, TIME_TAG,
/// SOURCE, ORIG_VALUE, ED_VALUE). Radar rainfall per subcatchment is stored under the sensor RADAR,
/// the radar forecast under FORECAST (SOURCE P, M or T by cone), gauges under their own sensors.
/// </summary>
internal static class AccessDatabase
{
	internal const string DataTableName = "RealtimeData";

	internal const string ForecastRunTable = "RadarForecastRuns";

	private static readonly string[] RequiredColumns = new string[] { "STATION_ID", "SENSORNAME", "TIME_TAG", "SOURCE", "ORIG_VALUE", "ED_VALUE" };

	/// <summary>Data table name of each database checked so far, by path.</summary>
	private static Dictionary<string, string> tableNames = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

	/// <summary>A date for an Access date literal (#...#), month first whatever the culture.</summary>
	internal static string FormatAccessDate(DateTime date)
	{
		return date.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture);
	}

	internal static string ToSqlDate(DateTime date)
	{
		return FormatAccessDate(date);
	}

	/// <summary>A date as SQL Server reads it in any language setting.</summary>
	internal static string FormatDate(DateTime date)
	{
		return date.ToString("yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture);
	}

	/// <summary>Forgets the databases checked so far.</summary>
	internal static void ClearTableCache()
	{
		tableNames.Clear();
	}

	/// <summary>The columns the readings table must have.</summary>
	internal static string[] GetRequiredColumns()
	{
		return (string[])RequiredColumns.Clone();
	}

	internal static string[] GetReadingColumns()
	{
		return GetRequiredColumns();
	}

	/// <summary>The SQL that creates the readings table, in SQL Server or Access form.</summary>
	internal static string GetCreateTableSql(bool sqlServer, string tableName = DataTableName)
	{
		if (sqlServer)
		{
			return "CREATE TABLE [" + tableName.Replace("]", "]]") + "] ([STATION_ID] NVARCHAR(255) NOT NULL, [SENSORNAME] NVARCHAR(64) NOT NULL, [TIME_TAG] DATETIME NOT NULL, [SOURCE] NVARCHAR(8) NULL, [ORIG_VALUE] FLOAT NULL, [ED_VALUE] FLOAT NULL)";
		}
		return "CREATE TABLE [" + tableName.Replace("]", "]]") + "] ([STATION_ID] TEXT(255), [SENSORNAME] TEXT(64), [TIME_TAG] DATETIME, [SOURCE] TEXT(8), [ORIG_VALUE] DOUBLE, [ED_VALUE] DOUBLE)";
	}

	/// <summary>
	/// The condition that adds the radar forecast of the middle cone to a RADAR series, so that the
	/// forecast continues the measured radar rainfall.
	/// </summary>
	internal static string GetRadarSensorCondition(FormMain mainForm)
	{
		return "(SENSORNAME = 'FORECAST' AND SOURCE = 'T')";
	}

	/// <summary>
	/// Whether the file is a realtime database (one of its tables has the reading columns).
	/// isActiveDB tells whether it is the database the realtime run or the radar writes to.
	/// </summary>
	internal static bool IsSupportedDatabase(string path, FormMain mainForm, bool showMessages, out bool isActiveDB)
	{
		isActiveDB = false;
		string tableName = null;
		try
		{
			if (string.IsNullOrEmpty(path) || !File.Exists(path))
			{
				if (showMessages)
				{
					FormMessage.ShowTextWithIcon(string.Format(Localizer2.GetLocalizedString("3396"), path), MessageBoxIcon.Hand);
				}
				return false;
			}
			using (OleDbConnection connection = Open(path))
			{
				tableName = FindDataTable(connection);
			}
		}
		catch (Exception ex)
		{
			if (showMessages)
			{
				AppHelpers.ShowErrorDialog(ex, null);
			}
			return false;
		}
		if (tableName == null)
		{
			return false;
		}
		tableNames[path] = tableName;
		if (mainForm != null)
		{
			isActiveDB = (mainForm.radarDataManager != null && AppHelpers.EqualsIgnoreCaseTrimmed(mainForm.radarDataManager.AccessDatabasePath, path)) || (mainForm.GetRealtimeSettings() != null && AppHelpers.EqualsIgnoreCaseTrimmed(mainForm.GetRealtimeSettings().DatabasePath, path));
		}
		return true;
	}

	internal static bool CheckDatabase(string path, FormMain mainForm, bool showMessages, out bool isActiveDB)
	{
		return IsSupportedDatabase(path, mainForm, showMessages, out isActiveDB);
	}

	internal static bool TryOpen(string path, FormMain mainForm, bool showMessages, out bool isActiveDB)
	{
		return IsSupportedDatabase(path, mainForm, showMessages, out isActiveDB);
	}

	/// <summary>
	/// Lists the stations of the database as series, one function per sensor. The values are read
	/// when a series is first shown (LoadSeries).
	/// </summary>
	internal static bool LoadTimeSeries(string path, FileType file, FormMain mainForm)
	{
		try
		{
			using (OleDbConnection connection = Open(path))
			{
				string tableName = GetDataTable(connection, path);
				if (tableName == null)
				{
					return false;
				}
				DataTable table = Fill(connection, "SELECT DISTINCT [STATION_ID], [SENSORNAME] FROM [" + tableName + "] ORDER BY [SENSORNAME], [STATION_ID]");
				foreach (DataRow row in table.Rows)
				{
					AddSeries(file, Convert.ToString(row[0]), Convert.ToString(row[1]));
				}
			}
			return true;
		}
		catch (Exception ex)
		{
			Console.Write(ex.ToString());
			return false;
		}
	}

	/// <summary>Adds a station's series under the function of its sensor (rainfall sensors in the radar's units).</summary>
	internal static TimeSeriesType AddSeries(FileType file, string station, string sensor)
	{
		if (string.IsNullOrEmpty(station) || string.IsNullOrEmpty(sensor))
		{
			return null;
		}
		bool rainfall = AppHelpers.EqualsIgnoreCaseTrimmed(sensor, "PRECIP") || AppHelpers.EqualsIgnoreCaseTrimmed(sensor, "RADAR") || AppHelpers.EqualsIgnoreCaseTrimmed(sensor, "FORECAST");
		FunctionType function = file.GetOrAddFunction(sensor, rainfall ? "Rainfall" : sensor, rainfall ? RadarDataManager.RainfallUnit : string.Empty);
		function.SensorName = sensor;
		foreach (TimeSeriesType existing in function.Locations)
		{
			if (existing.ID == station)
			{
				return existing;
			}
		}
		TimeSeriesType series = new TimeSeriesType();
		series.ID = station;
		series.SensorName = sensor;
		series.Fn = function;
		function.Locations.Add(series);
		return series;
	}

	/// <summary>Reads all values of the series from its database.</summary>
	internal static void LoadSeries(TimeSeriesType series)
	{
		ReadSeries(series, null);
	}

	internal static void ReadAllValues(TimeSeriesType series)
	{
		ReadSeries(series, null);
	}

	/// <summary>Reads the series' values (those after since only, appended, when since has a value).</summary>
	private static bool ReadSeries(TimeSeriesType series, DateTime? since)
	{
		if (series == null || series.Fn == null || series.Fn.TSFile == null)
		{
			return false;
		}
		string path = series.Fn.TSFile.FilePath;
		try
		{
			using (OleDbConnection connection = Open(path))
			{
				string tableName = GetDataTable(connection, path);
				if (tableName == null)
				{
					return false;
				}
				string sensor = "[SENSORNAME] = ?";
				if (AppHelpers.EqualsIgnoreCaseTrimmed(series.SensorName, "RADAR"))
				{
					sensor = "(" + sensor + " OR " + GetRadarSensorCondition(AppContext.MainForm) + ")";
				}
				OleDbCommand command = new OleDbCommand("SELECT [TIME_TAG], [ED_VALUE] FROM [" + tableName + "] WHERE [STATION_ID] = ? AND " + sensor + (since.HasValue ? " AND [TIME_TAG] > ?" : string.Empty) + " ORDER BY [TIME_TAG]", connection);
				command.Parameters.AddWithValue("@id", series.ID ?? string.Empty);
				command.Parameters.AddWithValue("@sensor", series.SensorName ?? string.Empty);
				if (since.HasValue)
				{
					command.Parameters.AddWithValue("@since", since.Value);
				}
				List<DateTime> times = new List<DateTime>();
				List<float> values = new List<float>();
				if (since.HasValue && series.Time != null)
				{
					times.AddRange(series.Time);
					values.AddRange(series.Value);
				}
				int count = times.Count;
				using (OleDbDataReader reader = command.ExecuteReader())
				{
					while (reader.Read())
					{
						if (reader.IsDBNull(0))
						{
							continue;
						}
						times.Add(reader.GetDateTime(0));
						values.Add(reader.IsDBNull(1) ? 0f : Convert.ToSingle(reader.GetValue(1)));
					}
				}
				bool added = times.Count > count;
				if (!since.HasValue || added)
				{
					series.SetData(times, values, true);
				}
				return added;
			}
		}
		catch (Exception ex)
		{
			Console.Write(ex.ToString());
			return false;
		}
	}

	/// <summary>Reloads the file: new stations are added and the loaded series are read again.</summary>
	internal static void Summarize(FileType file, FormMain mainForm)
	{
		Refresh(file, mainForm, false);
	}

	/// <summary>Adds to the loaded series of the file the values newer than their last time.</summary>
	internal static void SummarizeLatest(FileType file, FormMain mainForm)
	{
		Refresh(file, mainForm, true);
	}

	private static void Refresh(FileType file, FormMain mainForm, bool latestOnly)
	{
		if (file == null || !File.Exists(file.FilePath))
		{
			return;
		}
		DateTime writeTime = new FileInfo(file.FilePath).LastWriteTime;
		if (!latestOnly && writeTime <= file.LastLoad)
		{
			return;
		}
		if (!latestOnly)
		{
			LoadTimeSeries(file.FilePath, file, mainForm);
		}
		foreach (FunctionType function in file.Fns)
		{
			foreach (TimeSeriesType series in function.Locations)
			{
				if (!series.IsLoaded)
				{
					continue;
				}
				if (latestOnly && series.Time != null && series.Time.Length > 0)
				{
					ReadSeries(series, series.Time[series.Time.Length - 1]);
				}
				else
				{
					ReadSeries(series, null);
				}
			}
		}
		file.LastLoad = writeTime;
	}

	/// <summary>The rainfall (PRECIP) readings of a station after the time: columns Time and Value.</summary>
	internal static DataTable ReadValuesAfter(string path, string station, DateTime since)
	{
		using (OleDbConnection connection = Open(path))
		{
			string tableName = GetDataTable(connection, path);
			if (tableName == null)
			{
				return null;
			}
			OleDbCommand command = new OleDbCommand("SELECT [TIME_TAG] AS [Time], [ED_VALUE] AS [Value] FROM [" + tableName + "] WHERE [STATION_ID] = ? AND [SENSORNAME] = ? AND [TIME_TAG] > ? ORDER BY [TIME_TAG]", connection);
			command.Parameters.AddWithValue("@id", station ?? string.Empty);
			command.Parameters.AddWithValue("@sensor", "PRECIP");
			command.Parameters.AddWithValue("@since", since);
			DataTable table = new DataTable();
			new OleDbDataAdapter(command).Fill(table);
			return table;
		}
	}

	/// <summary>Adds the radar rainfall of each subcatchment (columns Sub_ID, Rainfall) at the time.</summary>
	internal static void AppendRainfall(string path, DataTable table, DateTime time)
	{
		WriteReadings(path, table, time, "RADAR", "T", false);
	}

	/// <summary>Writes the radar rainfall of each subcatchment at the time, replacing what is stored for it.</summary>
	internal static void WriteRainfall(string path, DataTable table, DateTime time)
	{
		WriteReadings(path, table, time, "RADAR", "T", true);
	}

	internal static void ReplaceRainfall(string path, DataTable table, DateTime time)
	{
		WriteRainfall(path, table, time);
	}

	/// <summary>Writes the forecast rainfall (columns Name, Date, MaxPrecip) of one cone.</summary>
	internal static void WriteForecast(string path, DataTable table, RadarDataManager.TCone cone)
	{
		string source = (cone == RadarDataManager.TCone.Plus) ? "P" : ((cone == RadarDataManager.TCone.Minus) ? "M" : "T");
		WriteReadings(path, table, null, "FORECAST", source, true);
	}

	/// <summary>
	/// Writes station readings: column 0 the station, then (when time is null) the time, then the
	/// value. With replace, the readings of the same station, sensor, source and time go first.
	/// </summary>
	private static void WriteReadings(string path, DataTable table, DateTime? time, string sensor, string source, bool replace)
	{
		if (table == null || table.Rows.Count == 0)
		{
			return;
		}
		using (OleDbConnection connection = Open(path))
		{
			string tableName = EnsureDataTable(connection, path);
			OleDbTransaction transaction = connection.BeginTransaction();
			OleDbCommand delete = new OleDbCommand("DELETE FROM [" + tableName + "] WHERE [STATION_ID] = ? AND [SENSORNAME] = ? AND [SOURCE] = ? AND [TIME_TAG] = ?", connection, transaction);
			OleDbCommand insert = new OleDbCommand("INSERT INTO [" + tableName + "] ([STATION_ID], [SENSORNAME], [TIME_TAG], [SOURCE], [ORIG_VALUE], [ED_VALUE]) VALUES (?, ?, ?, ?, ?, ?)", connection, transaction);
			foreach (DataRow row in table.Rows)
			{
				string station = Convert.ToString(row[0]);
				DateTime tag = time ?? Convert.ToDateTime(row[1]);
				double value = Convert.ToDouble(row[time.HasValue ? 1 : 2]);
				if (replace)
				{
					delete.Parameters.Clear();
					delete.Parameters.AddWithValue("@id", station);
					delete.Parameters.AddWithValue("@sensor", sensor);
					delete.Parameters.AddWithValue("@source", source);
					delete.Parameters.Add("@time", OleDbType.Date).Value = tag;
					delete.ExecuteNonQuery();
				}
				insert.Parameters.Clear();
				insert.Parameters.AddWithValue("@id", station);
				insert.Parameters.AddWithValue("@sensor", sensor);
				insert.Parameters.Add("@time", OleDbType.Date).Value = tag;
				insert.Parameters.AddWithValue("@source", source);
				insert.Parameters.AddWithValue("@orig", value);
				insert.Parameters.AddWithValue("@value", value);
				insert.ExecuteNonQuery();
			}
			transaction.Commit();
		}
	}

	/// <summary>Records one processed radar file or forecast run in the runs table.</summary>
	internal static void RecordForecastRun(string path, string fileName, DateTime start, DateTime end, int steps, double interval, double hours, double direction, double speed, bool useVelocity, double coneAngle)
	{
		using (OleDbConnection connection = Open(path))
		{
			if (!GetTableNames(connection).Contains(ForecastRunTable))
			{
				new OleDbCommand("CREATE TABLE [" + ForecastRunTable + "] ([FileName] TEXT(255), [StartTime] DATETIME, [EndTime] DATETIME, [Steps] LONG, [Interval] DOUBLE, [Hours] DOUBLE, [Direction] DOUBLE, [Speed] DOUBLE, [UseVelocity] YESNO, [ConeAngle] DOUBLE)", connection).ExecuteNonQuery();
			}
			OleDbCommand command = new OleDbCommand("INSERT INTO [" + ForecastRunTable + "] ([FileName], [StartTime], [EndTime], [Steps], [Interval], [Hours], [Direction], [Speed], [UseVelocity], [ConeAngle]) VALUES (?, ?, ?, ?, ?, ?, ?, ?, ?, ?)", connection);
			command.Parameters.AddWithValue("@file", fileName ?? string.Empty);
			command.Parameters.Add("@start", OleDbType.Date).Value = start;
			command.Parameters.Add("@end", OleDbType.Date).Value = end;
			command.Parameters.AddWithValue("@steps", steps);
			command.Parameters.AddWithValue("@interval", interval);
			command.Parameters.AddWithValue("@hours", hours);
			command.Parameters.AddWithValue("@direction", direction);
			command.Parameters.AddWithValue("@speed", speed);
			command.Parameters.AddWithValue("@velocity", useVelocity);
			command.Parameters.AddWithValue("@cone", coneAngle);
			command.ExecuteNonQuery();
		}
	}

	/// <summary>Makes sure the database has its readings table.</summary>
	internal static void EnsureReadingsTable(string path)
	{
		using (OleDbConnection connection = Open(path))
		{
			EnsureDataTable(connection, path);
		}
	}

	/// <summary>
	/// The newest reading time of each sensor (as OLE automation dates), and the newest of all;
	/// null when the database cannot be read.
	/// </summary>
	internal static List<double> GetLatestReadingTimes(string path, out DateTime latest)
	{
		latest = DateTime.MinValue;
		try
		{
			using (OleDbConnection connection = Open(path))
			{
				string tableName = GetDataTable(connection, path);
				if (tableName == null)
				{
					return null;
				}
				List<double> list = new List<double>();
				DataTable table = Fill(connection, "SELECT [SENSORNAME], MAX([TIME_TAG]) FROM [" + tableName + "] GROUP BY [SENSORNAME]");
				foreach (DataRow row in table.Rows)
				{
					if (row[1] is DateTime time)
					{
						list.Add(time.ToOADate());
						if (time > latest)
						{
							latest = time;
						}
					}
				}
				return list;
			}
		}
		catch (Exception ex)
		{
			Console.Write(ex.ToString());
			return null;
		}
	}

	/// <summary>Writes the grid's columns (columnIds, headers as names) to a table of the Access file.</summary>
	internal static void ExportGridColumns(string path, string tableName, DataGridView grid, List<int> columnIds, StringBuilder log)
	{
		try
		{
			DataTable table = new DataTable(tableName);
			foreach (int id in columnIds)
			{
				table.Columns.Add(grid.Columns[id].HeaderText, typeof(string));
			}
			foreach (DataGridViewRow gridRow in grid.Rows)
			{
				object[] values = new object[columnIds.Count];
				for (int i = 0; i < columnIds.Count; i++)
				{
					values[i] = gridRow.Cells[columnIds[i]].Value?.ToString() ?? string.Empty;
				}
				table.Rows.Add(values);
			}
			if (!TableExporter.ExportTables(new DataTable[] { table }, path))
			{
				log.AppendLine(string.Format(Localizer2.GetLocalizedString("5213"), path));
			}
		}
		catch (Exception ex)
		{
			log.AppendLine(AppHelpers.GetExceptionDetails(ex));
		}
	}

	/// <summary>Writes the file's series to a workbook, one sheet per function (a time column, then a column per location).</summary>
	internal static bool ExportSeriesToWorkbook(FileType file, string path)
	{
		try
		{
			List<DataTable> tables = new List<DataTable>();
			foreach (FunctionType function in file.Fns)
			{
				DataTable table = new DataTable(string.IsNullOrEmpty(function.Type) ? "Sheet" + (tables.Count + 1) : function.Type);
				table.Columns.Add("Time", typeof(DateTime));
				SortedDictionary<DateTime, object[]> rows = new SortedDictionary<DateTime, object[]>();
				for (int i = 0; i < function.Locations.Count; i++)
				{
					TimeSeriesType series = function.Locations[i];
					table.Columns.Add(series.ID, typeof(double));
					if (!series.IsLoaded)
					{
						series.EnsureLoaded();
					}
					if (series.Time == null)
					{
						continue;
					}
					for (int j = 0; j < series.Time.Length; j++)
					{
						if (!rows.TryGetValue(series.Time[j], out object[] values))
						{
							values = new object[function.Locations.Count + 1];
							values[0] = series.Time[j];
							rows.Add(series.Time[j], values);
						}
						values[i + 1] = (double)series.Value[j];
					}
				}
				foreach (object[] values in rows.Values)
				{
					table.Rows.Add(values);
				}
				tables.Add(table);
			}
			return TableExporter.ExportTables(tables.ToArray(), path);
		}
		catch (Exception ex)
		{
			AppHelpers.ShowErrorDialog(ex, null);
			return false;
		}
	}

	/// <summary>Writes the forecast table of the report (columns id, sensor, time, value) to its FTS database.</summary>
	internal static void WriteReportForecast(ReportItem item, DataTable table, StringBuilder messages)
	{
		try
		{
			using (OleDbConnection connection = Open(item.FtsDbPath))
			{
				string tableName = EnsureDataTable(connection, item.FtsDbPath);
				OleDbCommand command = new OleDbCommand("INSERT INTO [" + tableName + "] ([STATION_ID], [SENSORNAME], [TIME_TAG], [SOURCE], [ORIG_VALUE], [ED_VALUE]) VALUES (?, ?, ?, ?, ?, ?)", connection);
				foreach (DataRow row in table.Rows)
				{
					command.Parameters.Clear();
					command.Parameters.AddWithValue("@id", Convert.ToString(row[0]));
					command.Parameters.AddWithValue("@sensor", Convert.ToString(row[1]));
					command.Parameters.Add("@time", OleDbType.Date).Value = Convert.ToDateTime(row[2]);
					command.Parameters.AddWithValue("@source", "T");
					command.Parameters.AddWithValue("@orig", Convert.ToDouble(row[3]));
					command.Parameters.AddWithValue("@value", Convert.ToDouble(row[3]));
					command.ExecuteNonQuery();
				}
			}
		}
		catch (Exception ex)
		{
			messages.AppendLine(AppHelpers.GetExceptionDetails(ex));
		}
	}

	/// <summary>Opens the Access file for writing; throws when it cannot be opened.</summary>
	private static OleDbConnection Open(string path)
	{
		OleDbConnection connection = FormImport.OpenDatabaseFile(path);
		if (connection == null)
		{
			throw new Exception(string.Format(Localizer2.GetLocalizedString("3396"), path));
		}
		return connection;
	}

	private static DataTable Fill(OleDbConnection connection, string sql)
	{
		DataTable table = new DataTable();
		new OleDbDataAdapter(sql, connection).Fill(table);
		return table;
	}

	private static HashSet<string> GetTableNames(OleDbConnection connection)
	{
		HashSet<string> names = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
		foreach (DataRow row in connection.GetOleDbSchemaTable(OleDbSchemaGuid.Tables, new object[] { null, null, null, "TABLE" }).Rows)
		{
			names.Add(row["TABLE_NAME"].ToString());
		}
		return names;
	}

	/// <summary>The first table that has all the reading columns; null if none.</summary>
	private static string FindDataTable(OleDbConnection connection)
	{
		foreach (string name in GetTableNames(connection))
		{
			HashSet<string> columns = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
			foreach (DataRow row in connection.GetOleDbSchemaTable(OleDbSchemaGuid.Columns, new object[] { null, null, name, null }).Rows)
			{
				columns.Add(row["COLUMN_NAME"].ToString());
			}
			if (Array.TrueForAll(RequiredColumns, columns.Contains))
			{
				return name;
			}
		}
		return null;
	}

	private static string GetDataTable(OleDbConnection connection, string path)
	{
		if (!tableNames.TryGetValue(path, out string name))
		{
			name = FindDataTable(connection);
			if (name != null)
			{
				tableNames[path] = name;
			}
		}
		return name;
	}

	/// <summary>The readings table, created when the database has none.</summary>
	private static string EnsureDataTable(OleDbConnection connection, string path)
	{
		string name = GetDataTable(connection, path);
		if (name == null)
		{
			new OleDbCommand(GetCreateTableSql(false), connection).ExecuteNonQuery();
			name = DataTableName;
			tableNames[path] = name;
		}
		return name;
	}
}
