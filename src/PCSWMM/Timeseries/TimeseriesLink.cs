/*
 * Links a time-series file to an external store described by an INI-style link file: SQL Server
 * tables in the IXRARIX_SQL, GALVEVIA_SQL or user-mapped SQL layout, a PITS source, or a DBF table
 * read through OLE DB. LoadFromFile reads and validates the settings, LoadTimeseries runs the
 * first load for the type, and RefreshFileSeries or RefreshSeries re-read values in full or from
 * an overlap window. WriteForecast, WriteRadarData and ExportSeries write rows back by bulk copy,
 * WriteRadarData optionally by MERGE through a scratch table. TryGetDateTime records the offset of
 * the first DateTimeOffset read, which FormatTimestamp then reuses.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using PCSWMM.Enums;
using PCSWMM.Utility;

namespace PCSWMM.Timeseries;

/// <summary>
/// Holds one link's settings plus runtime state shared by its methods. PiServer and TableSchema
/// carry NonSerialized, so a serialized copy loses them, while ErrorMsg, Offset, offsetFlag,
/// GALVEVIAFn and CHIIDs go along with the other fields.
/// </summary>
[Serializable]
public class TimeseriesLink
{
	/// <summary>
	/// Thrown by OpenConnection when a GALVEVIA database does not exist and the user answers No to
	/// creating it; it passes through OpenConnection's own catch. When it reaches LoadFromFile's
	/// catch, its message is shown in a plain message box rather than the generic error dialog.
	/// </summary>
	[Serializable]
	public class DBNotFoundException : Exception
	{
		public DBNotFoundException(string message) : base(message)
		{
		}
	}

	/// <summary>
	/// Column mapping parsed by ReadDbfSettings. A Location entry fills SeriesId, DataType,
	/// DateFormat and ColumnName from its four parts, while a date or time entry sets only
	/// ColumnName and DateFormat, the latter being the pattern handed to DateTime.ParseExact.
	/// </summary>
	private class DbfColumnBinding
	{
		internal string SeriesId;

		internal string ColumnName;

		internal string DataType;

		internal string DateFormat;

		/// <summary>
		/// Readings for this column, appended by LoadDbf one per row in the sorted time order of
		/// the table.
		/// </summary>
		internal List<float> Values = new List<float>();

		public override string ToString()
		{
			return $"{SeriesId} ({ColumnName}) - {DataType} ({DateFormat})";
		}
	}

	/// <summary>
	/// MergeIntoTable builds its scratch-table names from this same text as a literal, followed by
	/// the thread id and a tick count.
	/// </summary>
	internal const string Temp_Table = "PCSWMM_temp_table_for_merging_data";

	/// <summary>
	/// Extended-property name under which SaveForecastDate stores and LoadForecastDate finds the
	/// forecast time as an OLE Automation date number; both methods spell the name as a literal.
	/// </summary>
	private const string ForecastProp = "Forecast Time";

	/// <summary>
	/// INI section that holds the link settings. LoadFromFile, SaveToFile and CheckFileType pass
	/// the literal section and key strings rather than these constants, so renaming a key here
	/// alone changes nothing that is read or written.
	/// </summary>
	internal const string SEC_TSL = "PCSWMM Time Series";

	private const string Key_Type = "Type";

	private const string Key_SQL_Server = "Server";

	private const string Key_SQL_Database = "Database";

	private const string Key_SQL_UserID = "UserID";

	private const string Key_SQL_Password = "Password";

	private const string Key_TableName = "Table Name";

	private const string Key_ID = "ID Field";

	private const string Key_Time = "Time Field";

	private const string Key_Value = "Value Field";

	private const string Key_FnName = "Function Name";

	private const string Key_FnUnits = "Function Units";

	private const string Key_PI_Server = "PI Server";

	private const string Key_PI_Confim = "Confim";

	private const string Key_PI_ConnType = "Conn Type";

	private const string Key_PI_Port = "Port";

	private const string Key_PI_User = "User";

	/// <summary>
	/// Has the same key text as Key_SQL_Password.
	/// </summary>
	private const string Key_PI_Password = "Password";

	/// <summary>
	/// Back-end selector that nearly every method switches on; LoadFromFile sets it from the Type
	/// key and keeps the previous value when that key is empty.
	/// </summary>
	public TSLType Type;

	public string Server;

	public string Database;

	public string UserID;

	/// <summary>
	/// Sent to the server only when UserID is non-empty; with an empty UserID CreateConnection uses
	/// integrated security.
	/// </summary>
	public string Password;

	/// <summary>
	/// Table for the IXRARIX (set to XC_DATA1 on load) and SQL layouts. The GALVEVIA read and write
	/// paths use DataValues instead, while DeleteOldData, GetMaxTime, SaveForecastDate and
	/// LoadForecastDate use TableName for every type they accept.
	/// </summary>
	public string TableName;

	/// <summary>
	/// PITS source used when refreshing PIServer links. RefreshSeries returns false while it is
	/// null; LoadTimeseries creates its own PITS for the first load instead of storing one here.
	/// </summary>
	[NonSerialized]
	internal PITS PiServer;

	/// <summary>The schema the schema check found the table in; null until then.</summary>
	[NonSerialized]
	internal string TableSchema;

	/// <summary>
	/// Column names of the user-mapped SQL layout, read from the link file; only the SQL type
	/// returns them through SQLIDField, SQLTimeField and SQLValueField. DeleteOldData and
	/// GetMaxTime use Field_Time for the GALVEVIA type as well.
	/// </summary>
	internal string Field_ID;

	internal string Field_Time;

	internal string Field_Value;

	/// <summary>
	/// Read from and saved under the Function Name and Function Units keys for the SQL type.
	/// </summary>
	internal string FnName;

	internal string FnUnits;

	/// <summary>
	/// Makes QuoteIfStringId wrap ids in single quotes. LoadFromFile sets it for IXRARIX and clears
	/// it for GALVEVIA, and ResetFields clears it before each file load.
	/// </summary>
	internal bool IsStringID;

	/// <summary>
	/// Makes FormatTimestamp append an offset and align the time to Offset. ResetFields clears it,
	/// and LoadFromFile sets it false for IXRARIX and GALVEVIA.
	/// </summary>
	internal bool IsDateOffset;

	/// <summary>
	/// Path of the last link file loaded. LoadTimeseries gives it to a file that has no path, and
	/// ReadDbfSettings rereads this file line by line for the DBF settings.
	/// </summary>
	internal string FilePath;

	/// <summary>
	/// When false, most failures go only to ErrorMsg or the console instead of message boxes.
	/// ValidateStationTable sets it true and leaves it so, and LoadDbf and the GALVEVIA
	/// create-database prompt show dialogs regardless.
	/// </summary>
	internal bool ShowMsg;

	/// <summary>
	/// Text of the last failure. Failing paths overwrite it and nothing clears it, so after a
	/// successful call it can still hold an older error, or an invalid date/time note from a
	/// skipped empty row.
	/// </summary>
	internal string ErrorMsg;

	/// <summary>
	/// Offset of the first DateTimeOffset that TryGetDateTime read; offsetFlag marks it as
	/// captured. Neither is reset, so values read later with another offset keep the first one, and
	/// FormatTimestamp uses it for every later timestamp.
	/// </summary>
	private TimeSpan Offset;

	private bool offsetFlag;

	/// <summary>
	/// Function whose category, type and units LoadGalveviaFunction last queried; created on the
	/// first call and then updated in place.
	/// </summary>
	internal FunctionType GALVEVIAFn;

	/// <summary>
	/// Case-insensitive map from DataSeries Name to Series_ID for that function. Each
	/// LoadGalveviaFunction call clears it before querying, so a query that fails before any row
	/// leaves it empty, and the first row wins when two names collide.
	/// </summary>
	internal Dictionary<string, int> CHIIDs;

	/// <summary>
	/// Id column of the active layout: a fixed name for IXRARIX, the store's name for GALVEVIA,
	/// Field_ID for SQL. PIServer, DBF and any other type throw with NotSupport.
	/// </summary>
	internal string SQLIDField
	{
		get
		{
			switch (Type)
			{
				case TSLType.IXRARIX_SQL:
					{
						return "STATION_ID";
					}
				case TSLType.GALVEVIA_SQL:
					{
						return TimeseriesSqlStore.GetSeriesIdFieldName();
					}
				case TSLType.SQL:
					{
						return Field_ID;
					}
				default:
					throw new Exception(NotSupport);
			}
		}
	}

	/// <summary>
	/// Time column of the active layout, chosen per type in the same way as SQLIDField.
	/// </summary>
	internal string SQLTimeField
	{
		get
		{
			switch (Type)
			{
				case TSLType.IXRARIX_SQL:
					{
						return "TIME_TAG";
					}
				case TSLType.GALVEVIA_SQL:
					{
						return TimeseriesSqlStore.GetTimeFieldName();
					}
				case TSLType.SQL:
					{
						return Field_Time;
					}
				default:
					throw new Exception(NotSupport);
			}
		}
	}

	/// <summary>
	/// Value column of the active layout, chosen per type in the same way as SQLIDField.
	/// </summary>
	internal string SQLValueField
	{
		get
		{
			switch (Type)
			{
				case TSLType.IXRARIX_SQL:
					{
						return "ED_VALUE";
					}
				case TSLType.GALVEVIA_SQL:
					{
						return TimeseriesSqlStore.GetValueFieldName();
					}
				case TSLType.SQL:
					{
						return Field_Value;
					}
				default:
					throw new Exception(NotSupport);
			}
		}
	}

	/// <summary>
	/// Exception text for unsupported types, for example "DBF is not supported." when Type is DBF.
	/// </summary>
	internal string NotSupport => $"{Type} is not supported.";

	/// <summary>
	/// A link built this way reports failures in message boxes.
	/// </summary>
	internal TimeseriesLink()
	{
		ShowMsg = true;
	}

	/// <summary>
	/// showMessages sets ShowMsg, so false routes most failures to ErrorMsg or the console.
	/// </summary>
	internal TimeseriesLink(bool showMessages)
	{
		ShowMsg = showMessages;
	}

	/// <summary>
	/// Empty until Server is set; otherwise a localized template filled with server, database and
	/// table name.
	/// </summary>
	public override string ToString()
	{
		string result = string.Empty;
		if (!string.IsNullOrEmpty(Server))
		{
			result = string.Format(StringTable.GetLocalizedString("3601"), Server, Database, TableName);
		}
		return result;
	}

	/// <summary>
	/// Clears connection and mapping settings before LoadFromFile reads a file, so keys missing
	/// from the new file do not keep old values. Type, FilePath, TableSchema and the GALVEVIA
	/// lookups are left as they are.
	/// </summary>
	private void ResetFields()
	{
		Server = (Database = (UserID = (Password = (TableName = null))));
		Field_ID = (Field_Time = (Field_Value = (FnName = (FnUnits = null))));
		IsStringID = false;
		IsDateOffset = false;
	}

	/// <summary>
	/// Bracket-quotes an identifier for the T-SQL and dBASE queries, doubling each closing bracket:
	/// "a]b" becomes "[a]]b]" and null becomes "[]".
	/// </summary>
	private static string QuoteName(string name)
	{
		return "[" + (name ?? string.Empty).Replace("]", "]]") + "]";
	}

	/// <summary>
	/// The link's own table is named with the schema the schema check found it in, so a table
	/// outside the default schema is found.
	/// </summary>
	private string QuoteTable(string table)
	{
		// The comparison is ordinal, so with TableName "Rain" and TableSchema "ops", "Rain" yields
		// [ops].[Rain] while "DataValues" or "rain" yields only a bracketed name.
		return ((table == TableName && !string.IsNullOrEmpty(TableSchema)) ? (QuoteName(TableSchema) + ".") : string.Empty) + QuoteName(table);
	}

	/// <summary>
	/// For string-id links S1 becomes 'S1' in single quotes; numeric-id links get the id unchanged.
	/// </summary>
	internal string QuoteIfStringId(string id)
	{
		if (IsStringID)
		{
			return "'" + id + "'";
		}
		return id;
	}

	internal string FormatTimestamp(DateTime time)
	{
		if (IsDateOffset)
		{
			// The implicit conversion takes the local offset for local or unspecified times and
			// zero for UTC times.
			DateTimeOffset dateTimeOffset = time;
			// Keeps the clock time and replaces only the offset. Example: 10:00 at -05:00 with a
			// captured Offset of +00:00 converts to 15:00 +00:00, then AddMinutes(-300 - 0) gives
			// 10:00 +00:00.
			if (offsetFlag && Offset.TotalMinutes != dateTimeOffset.Offset.TotalMinutes)
			{
				DateTimeOffset converted = dateTimeOffset.ToOffset(Offset);
				dateTimeOffset = converted.AddMinutes(dateTimeOffset.Offset.TotalMinutes - Offset.TotalMinutes);
			}
			return dateTimeOffset.ToString("MM/dd/yyyy hh:mm:ss tt zzz", StringTable.GetEnglishCulture());
		}
		return time.ToString("MM/dd/yyyy hh:mm:ss tt", StringTable.GetEnglishCulture());
	}

	/// <summary>
	/// Loads a link file and validates it, returning false for an empty or missing path and for any
	/// exception. PIServer and DBF links succeed after only the Type key; GALVEVIA returns its
	/// connection test; IXRARIX and SQL end in TimeseriesSqlLoader.ValidateLink. Errors appear in a
	/// dialog only when ShowMsg is set.
	/// </summary>
	internal bool LoadFromFile(string path)
	{
		try
		{
			if (!string.IsNullOrEmpty(path) && File.Exists(path))
			{
				ResetFields();
				IniFile settings = new IniFile(path);
				FilePath = path;
				string text = settings.ReadValue("PCSWMM Time Series", "Type", string.Empty);
				if (!string.IsNullOrEmpty(text))
				{
					// Enum.Parse is case-sensitive here and throws on an unknown name; the catch
					// below turns that into false.
					Type = (TSLType)Enum.Parse(typeof(TSLType), text);
				}
				if (Type == TSLType.PIServer)
				{
					return true;
				}
				if (Type == TSLType.DBF)
				{
					return true;
				}
				// Connection settings are read for the three SQL layouts only, since PIServer and
				// DBF returned above.
				Server = settings.ReadValue("PCSWMM Time Series", "Server", string.Empty);
				Database = settings.ReadValue("PCSWMM Time Series", "Database", string.Empty);
				UserID = settings.ReadValue("PCSWMM Time Series", "UserID", string.Empty);
				Password = settings.ReadValue("PCSWMM Time Series", "Password", string.Empty);
				// IXRARIX uses a fixed table and string ids, so its table and field keys in the
				// file are not read.
				if (Type == TSLType.IXRARIX_SQL)
				{
					TableName = "XC_DATA1";
					IsStringID = true;
					IsDateOffset = false;
				}
				else
				{
					// GALVEVIA uses fixed table and column names. It only needs the connection
					// settings and a test of the connection, so the table and field keys are not
					// read.
					if (Type == TSLType.GALVEVIA_SQL)
					{
						TimeseriesSqlStore store = new TimeseriesSqlStore(ShowMsg);
						IsStringID = false;
						IsDateOffset = false;
						return store.TestConnection(this);
					}
					TableName = settings.ReadValue("PCSWMM Time Series", "Table Name", string.Empty);
					Field_ID = settings.ReadValue("PCSWMM Time Series", "ID Field", string.Empty);
					Field_Time = settings.ReadValue("PCSWMM Time Series", "Time Field", string.Empty);
					Field_Value = settings.ReadValue("PCSWMM Time Series", "Value Field", string.Empty);
					FnName = settings.ReadValue("PCSWMM Time Series", "Function Name", string.Empty);
					FnUnits = settings.ReadValue("PCSWMM Time Series", "Function Units", string.Empty);
				}
				// Both IXRARIX and the user-mapped SQL layout end in this validation.
				TimeseriesSqlLoader loader = new TimeseriesSqlLoader(AppContext.MainForm, true);
				return loader.ValidateLink(this);
			}
			return false;
		}
		catch (Exception ex)
		{
			// A missing GALVEVIA database gets a plain message box, other exceptions the full
			// error dialog.
			if (ShowMsg)
			{
				if (ex is DBNotFoundException)
				{
					FormMessage.ShowTextWithIcon(ex.Message, MessageBoxIcon.Hand);
				}
				else
				{
					AppHelpers.ShowErrorDialog(ex, null);
				}
			}
		}
		return false;
	}

	/// <summary>
	/// Writes the link to an INI file and returns true once every write has finished. DBF links
	/// throw NotSupport into the catch and return false. PIServer saves only Type; the SQL layouts
	/// save connection settings and TableName, and only SQL also saves its field mapping.
	/// </summary>
	internal bool SaveToFile(string path)
	{
		try
		{
			if (Type == TSLType.DBF)
			{
				throw new Exception(NotSupport);
			}
			IniFile settings = new IniFile(path);
			settings.WriteValue("PCSWMM Time Series", "Type", Type.ToString());
			if (Type != TSLType.PIServer)
			{
				settings.WriteValue("PCSWMM Time Series", "Server", Server);
				settings.WriteValue("PCSWMM Time Series", "Database", Database);
				settings.WriteValue("PCSWMM Time Series", "UserID", UserID);
				settings.WriteValue("PCSWMM Time Series", "Password", Password);
				settings.WriteValue("PCSWMM Time Series", "Table Name", TableName);
				if (Type == TSLType.SQL)
				{
					settings.WriteValue("PCSWMM Time Series", "ID Field", Field_ID);
					settings.WriteValue("PCSWMM Time Series", "Time Field", Field_Time);
					settings.WriteValue("PCSWMM Time Series", "Value Field", Field_Value);
					settings.WriteValue("PCSWMM Time Series", "Function Name", FnName);
					settings.WriteValue("PCSWMM Time Series", "Function Units", FnUnits);
				}
			}
			return true;
		}
		catch (Exception ex)
		{
			if (ShowMsg)
			{
				AppHelpers.ShowErrorDialog(ex, null);
			}
		}
		return false;
	}

	/// <summary>
	/// Classifies a path as a link file when its Type key parses as a TSLType. A missing file,
	/// empty key, unknown type name or read error all give Unknown, with errors written only to the
	/// console.
	/// </summary>
	internal static FileFormat CheckFileType(string path)
	{
		try
		{
			if (!string.IsNullOrEmpty(path) && File.Exists(path))
			{
				string text = new IniFile(path).ReadValue("PCSWMM Time Series", "Type", string.Empty);
				if (string.IsNullOrEmpty(text))
				{
					return FileFormat.Unknown;
				}
				// The parsed value is discarded; parsing is done only so an unknown name throws
				// and falls to Unknown.
				_ = (TSLType)Enum.Parse(typeof(TSLType), text);
				return FileFormat.TimeseriesLink;
			}
			return FileFormat.Unknown;
		}
		catch (Exception ex)
		{
			Console.Write(ex.ToString());
		}
		return FileFormat.Unknown;
	}

	/// <summary>
	/// Performs the first load of a file from this link and returns whether it succeeded. PIServer
	/// is handed to a new PITS at once; the other types first attach the link to the file and mark
	/// its format, then dispatch to the loader for their type, with DBF going to LoadDbf.
	/// </summary>
	internal bool LoadTimeseries(FileType file)
	{
		// PIServer returns here, before file.TSL and file.Format are set.
		if (Type == TSLType.PIServer)
		{
			PITS piServer = new PITS();
			return piServer.LoadFromLink(this, file);
		}
		// An SQL link with no server yet loads its settings from the target file's own path; a
		// failed load stops here.
		if (UsesSql() && string.IsNullOrEmpty(Server) && !LoadFromFile(file.FilePath))
		{
			return false;
		}
		// Later refreshes reach the link through series.Fn.TSFile.TSL, and this binding stays in
		// place even if the load below fails.
		file.TSL = this;
		if (file.FilePath == null)
		{
			file.FilePath = FilePath;
		}
		file.Format = FileFormat.TimeseriesLink;
		FormMain mainForm = AppContext.MainForm;
		switch (Type)
		{
			case TSLType.IXRARIX_SQL:
				{
					AccessTableExporter exporter = new AccessTableExporter(mainForm, ShowMsg);
					if (exporter.LoadTimeseries(this, file))
					{
						return true;
					}
					break;
				}
			case TSLType.GALVEVIA_SQL:
				{
					TimeseriesSqlStore store = new TimeseriesSqlStore(ShowMsg);
					if (store.LoadSeries(this, file))
					{
						return true;
					}
					break;
				}
			case TSLType.SQL:
				{
					TimeseriesSqlLoader loader = new TimeseriesSqlLoader(mainForm, ShowMsg);
					if (loader.LoadTimeseries(this, file))
					{
						return true;
					}
					break;
				}
			case TSLType.PIServer:
				{
					PITS piServer = new PITS();
					if (piServer.LoadFromLink(this, file))
					{
						return true;
					}
					break;
				}
			case TSLType.DBF:
				return LoadDbf(file);
		}
		return false;
	}

	/// <summary>
	/// Re-reads one series through the link of its file. The SQL layouts do a full ReadSeriesValues
	/// on a fresh connection; PIServer needs PiServer to be set; DBF, a null link and other types
	/// give false.
	/// </summary>
	internal static bool RefreshSeries(TimeSeriesType series)
	{
		TimeseriesLink tsl = series.Fn.TSFile.TSL;
		if (tsl == null)
		{
			return false;
		}
		switch (tsl.Type)
		{
			case TSLType.IXRARIX_SQL:
			case TSLType.GALVEVIA_SQL:
			case TSLType.SQL:
				return tsl.ReadSeriesValues(series, null);
			case TSLType.PIServer:
				if (tsl.PiServer == null)
				{
					return false;
				}
				return tsl.PiServer.FillSeries(series);
			default:
				return false;
		}
	}

	/// <summary>
	/// Writes forecast rows to the link's table by bulk copy, each input row carrying id, time and
	/// value in columns 0, 1 and 2. Null or empty input and types other than the three SQL layouts
	/// write nothing, and every error goes only to the console.
	/// </summary>
	public void WriteForecast(DataTable table, RadarDataManager.TCone cone)
	{
		TimeseriesSqlStore store = null;
		SqlConnection conn = null;
		try
		{
			if (table == null || table.Rows.Count == 0)
			{
				return;
			}
			conn = OpenConnection();
			if (conn == null)
			{
				return;
			}
			switch (Type)
			{
				case TSLType.GALVEVIA_SQL:
					store = new TimeseriesSqlStore(false);
					break;
				case TSLType.IXRARIX_SQL:
				case TSLType.SQL:
					break;
				default:
					return;
			}
			// GALVEVIA always writes to DataValues; the other layouts use TableName.
			string targetTable = (Type == TSLType.GALVEVIA_SQL) ? "DataValues" : TableName;
			// Filling from TOP 1 gives a DataTable with the destination's column names and types
			// for NewRow; the fetched row is cleared below so only new rows are copied.
			SqlCommand cmd = new SqlCommand("Select TOP 1 * From " + QuoteTable(targetTable), conn);
			DataTable tbl = new DataTable();
			SqlDataAdapter adapter = new SqlDataAdapter(cmd);
			adapter.Fill(tbl);
			string text;
			// Plus maps to P, Minus to M and any other cone to T; the letter goes only into the
			// IXRARIX SOURCE column.
			if (cone == RadarDataManager.TCone.Plus)
			{
				text = "P";
			}
			else if (cone == RadarDataManager.TCone.Minus)
			{
				text = "M";
			}
			else
			{
				text = "T";
			}
			tbl.Rows.Clear();
			for (int i = 0; i < table.Rows.Count; i++)
			{
				DataRow dataRow = tbl.NewRow();
				if (Type == TSLType.IXRARIX_SQL)
				{
					// IXRARIX rows store the value twice, as ORIG_VALUE and ED_VALUE, under the
					// fixed FORECAST sensor.
					dataRow["STATION_ID"] = table.Rows[i].ItemArray[0];
					dataRow["SENSORNAME"] = "FORECAST";
					dataRow["TIME_TAG"] = table.Rows[i].ItemArray[1];
					dataRow["SOURCE"] = text;
					dataRow["ORIG_VALUE"] = table.Rows[i].ItemArray[2];
					dataRow["ED_VALUE"] = table.Rows[i].ItemArray[2];
				}
				else
				{
					object obj = table.Rows[i].ItemArray[0];
					if (Type == TSLType.GALVEVIA_SQL)
					{
						// Rows whose name does not resolve to a GALVEVIA series id are dropped
						// instead of failing the write.
						if (!store.ResolveSeriesId(conn, this, obj.ToString(), out var seriesId))
						{
							continue;
						}
						obj = seriesId;
					}
					dataRow[SQLIDField] = obj;
					dataRow[SQLTimeField] = table.Rows[i].ItemArray[1];
					dataRow[SQLValueField] = table.Rows[i].ItemArray[2];
				}
				tbl.Rows.Add(dataRow);
			}
			// A plain append: rows already stored for the same id and time are not looked up or
			// replaced here, unlike the merge option of WriteRadarData.
			SqlBulkCopy sqlBulkCopy = new SqlBulkCopy(conn);
			sqlBulkCopy.DestinationTableName = QuoteTable(targetTable);
			sqlBulkCopy.WriteToServer(tbl);
			tbl.Dispose();
			tbl = null;
		}
		catch (Exception ex)
		{
			Console.Write(ex.ToString());
		}
		finally
		{
			if (conn != null)
			{
				conn.Close();
			}
		}
	}

	/// <summary>
	/// Writes one radar snapshot, where every input row holds an id and a value in columns 0 and 1
	/// and all rows share the time argument. merge selects MergeIntoTable over a plain bulk copy,
	/// and resolveIds maps GALVEVIA names to series ids. Failures set error instead of throwing;
	/// other types return with error left null.
	/// </summary>
	internal void WriteRadarData(DataTable table, DateTime time, bool merge, bool resolveIds, out string error)
	{
		error = null;
		TimeseriesSqlStore store = null;
		TSLType type = Type;
		switch (type)
		{
			case TSLType.GALVEVIA_SQL:
				store = new TimeseriesSqlStore(false);
				break;
			case TSLType.IXRARIX_SQL:
			case TSLType.SQL:
				break;
			default:
				return;
		}
		SqlConnection sqlConnection = null;
		try
		{
			if (table != null && table.Rows.Count != 0)
			{
				sqlConnection = OpenConnection();
				if (sqlConnection == null)
				{
					return;
				}
				// IXRARIX leaves these field names null because its row fill below writes fixed
				// column names.
				string valueField = null;
				string timeField = null;
				string idField = null;
				string targetTable = null;
				type = Type;
				switch (type)
				{
					case TSLType.IXRARIX_SQL:
						targetTable = TableName;
						break;
					case TSLType.GALVEVIA_SQL:
						// The GALVEVIA layout always writes to DataValues, whatever TableName
						// holds.
						targetTable = "DataValues";
						idField = "Series_ID";
						timeField = "Date_Time";
						valueField = "Value";
						break;
					case TSLType.SQL:
						targetTable = TableName;
						idField = Field_ID;
						timeField = Field_Time;
						valueField = Field_Value;
						break;
				}
				SqlCommand selectCmd = new SqlCommand($"Select TOP 1 * From {QuoteTable(targetTable)}", sqlConnection);
				DataTable dataTable = new DataTable();
				SqlDataAdapter adapter = new SqlDataAdapter(selectCmd);
				adapter.Fill(dataTable);
				// Only the schema from the TOP 1 fill is kept; the fetched row is removed before
				// new rows are added.
				dataTable.Rows.Clear();
				for (int i = 0; i < table.Rows.Count; i++)
				{
					DataRow dataRow;
					dataRow = dataTable.NewRow();
					type = Type;
					switch (type)
					{
						case TSLType.IXRARIX_SQL:
							dataRow["STATION_ID"] = table.Rows[i].ItemArray[0];
							dataRow["SENSORNAME"] = "RADAR";
							dataRow["TIME_TAG"] = time;
							dataRow["SOURCE"] = "T";
							dataRow["ORIG_VALUE"] = table.Rows[i].ItemArray[1];
							dataRow["ED_VALUE"] = table.Rows[i].ItemArray[1];
							break;
						case TSLType.GALVEVIA_SQL:
						case TSLType.SQL:
							{
								object obj = table.Rows[i].ItemArray[0];
								// Without resolveIds, the GALVEVIA id in the row is used as given
								// and is assumed to already be a series id.
								if (Type == TSLType.GALVEVIA_SQL && resolveIds)
								{
									if (!store.ResolveSeriesId(sqlConnection, this, obj.ToString(), out var seriesId))
									{
										// This continue applies to the for loop, so the
										// half-filled row is never added and the rest of the table
										// is still written.
										continue;
									}
									obj = seriesId;
								}
								dataRow[idField] = obj;
								dataRow[timeField] = time;
								dataRow[valueField] = table.Rows[i].ItemArray[1];
								break;
							}
					}
					dataTable.Rows.Add(dataRow);
				}
				// Merging updates rows that already exist for the same id and time; bulk copy only
				// appends.
				if (merge)
				{
					MergeIntoTable(sqlConnection, dataTable, targetTable);
				}
				else
				{
					SqlBulkCopy sqlBulkCopy = new SqlBulkCopy(sqlConnection);
					sqlBulkCopy.DestinationTableName = QuoteTable(targetTable);
					sqlBulkCopy.WriteToServer(dataTable);
				}
				return;
			}
			return;
		}
		catch (Exception ex)
		{
			error = AppHelpers.GetExceptionDetails(ex);
			return;
		}
		finally
		{
			if (sqlConnection != null)
			{
				sqlConnection.Close();
			}
		}
	}

	/// <summary>
	/// Upserts rows into a table keyed by id and time: creates an empty scratch copy of the table's
	/// columns, bulk-copies the rows into it, runs MERGE from it and drops it. Matched rows get
	/// only their value columns updated (ORIG_VALUE and ED_VALUE for IXRARIX); unmatched rows are
	/// inserted. Null or empty input does nothing, and the caller owns the connection.
	/// </summary>
	internal void MergeIntoTable(SqlConnection connection, DataTable table, string tableName)
	{
		if (table == null || table.Rows.Count == 0)
		{
			return;
		}
		// text7 holds the ON condition, text2 the UPDATE SET list and text the INSERT column and
		// value lists; text4, text5, text6 and text3 are the id, time, original-value and value
		// columns they are built from.
		string text = null;
		string text2 = null;
		string text3 = null;
		string text4 = null;
		string text5 = null;
		string text6 = null;
		string text7 = null;
		switch (Type)
		{
			case TSLType.IXRARIX_SQL:
				text4 = "STATION_ID";
				text5 = "TIME_TAG";
				text6 = "ORIG_VALUE";
				text3 = "ED_VALUE";
				text7 = $"(Target.{text4}=Source.{text4} And Target.{text5}=Source.{text5})";
				text2 = $"Target.{text6}=Source.{text6}, Target.{text3}=Source.{text3}";
				text = $"([{text4}], [{text5}], [{text6}], [{text3}], [{"SOURCE"}], [{"SENSORNAME"}]) values (Source.{text4},Source.{text5},Source.{text6},Source.{text3},Source.{"SOURCE"},Source.{"SENSORNAME"})";
				break;
			case TSLType.GALVEVIA_SQL:
				text7 = "(Target.Series_ID=Source.Series_ID And Target.Date_Time=Source.Date_Time)";
				text2 = "Target.Value=Source.Value";
				text = "(Series_ID, Date_Time, Value) values (Source.Series_ID,Source.Date_Time,Source.Value)";
				break;
			case TSLType.SQL:
				text4 = QuoteName(Field_ID);
				text5 = QuoteName(Field_Time);
				text3 = QuoteName(Field_Value);
				text7 = $"(Target.{text4}=Source.{text4} And Target.{text5}=Source.{text5})";
				text2 = $"Target.{text3}=Source.{text3}";
				text = $"({text4}, {text5}, {text3}) values (Source.{text4},Source.{text5},Source.{text3})";
				break;
		}
		// Thread id and tick count keep scratch names apart, e.g.
		// [PCSWMM_temp_table_for_merging_data_7_<ticks>] for managed thread 7.
		string cmdText = "[PCSWMM_temp_table_for_merging_data_" + Thread.CurrentThread.ManagedThreadId + "_" + $"{DateTime.Now.Ticks}]";
		// WHERE 1=2 matches no row, so SELECT INTO copies only the column layout of the target.
		SqlCommand sqlCommand = new SqlCommand($"SELECT * INTO {cmdText} FROM {QuoteTable(tableName)} WHERE 1=2", connection);
		// Locks on this link so merges through the same instance run one at a time; other
		// instances pointing at the same database are not covered by this lock.
		Monitor.Enter(this);
		try
		{
			sqlCommand.ExecuteNonQuery();
			try
			{
				SqlBulkCopy sqlBulkCopy = new SqlBulkCopy(connection);
				sqlBulkCopy.DestinationTableName = cmdText;
				sqlBulkCopy.WriteToServer(table);
				// The MERGE may run up to 120 seconds before the command times out.
				sqlCommand.CommandTimeout = 120;
				// SQL Server rejects a MERGE in which two source rows with the same id and time
				// match one target row.
				sqlCommand.CommandText = $"Merge into {QuoteTable(tableName)} as Target using {cmdText} as Source " + $"ON {text7} " + "WHEN MATCHED THEN " + $"UPDATE SET {text2} " + "WHEN NOT MATCHED THEN " + $"INSERT {text};";
				sqlCommand.ExecuteNonQuery();
				return;
			}
			finally
			{
				// Runs whether the copy or merge succeeded, so the scratch table is dropped; if
				// the SELECT INTO above failed, the inner block is never entered and no drop is
				// attempted.
				sqlCommand.CommandText = "Drop Table " + cmdText;
				sqlCommand.ExecuteNonQuery();
			}
		}
		finally
		{
			Monitor.Exit(this);
		}
	}

	/// <summary>
	/// Exports every series of the file that has locations over one shared connection, moving the
	/// progress bar once per series. GALVEVIA reloads CHIIDs for each function's category, type and
	/// units first. ExportSeries records a failed write in ErrorMsg and carries on, so this returns
	/// true once the loop ends; other exceptions show a dialog when ShowMsg is set and give false.
	/// </summary>
	internal bool ExportAll(ReportItem report, FileType file)
	{
		SqlConnection connection = null;
		FormMain mainForm = AppContext.MainForm;
		try
		{
			if (file != null && file.Fns != null)
			{
				connection = OpenConnection();
				if (connection == null)
				{
					return false;
				}
				// The total sizes the bar; countAll is then reused as the running step counter.
				int countAll = file.CountLocations();
				mainForm.SetProgressBar(StringTable.GetLocalizedString("3597"), countAll);
				countAll = 0;
				for (int i = 0; i < file.Fns.Count; i++)
				{
					FunctionType functionType = file.Fns[i];
					if (functionType.Locations == null)
					{
						continue;
					}
					if (Type == TSLType.GALVEVIA_SQL)
					{
						LoadGalveviaFunction(functionType.Category, functionType.Type, functionType.DataUnits);
					}
					for (int j = 0; j < functionType.Locations.Count; j++)
					{
						TimeSeriesType series = functionType.Locations[j];
						ExportSeries(series, connection, report.ExportMode);
						countAll++;
						mainForm.Step(countAll);
					}
				}
				mainForm.CloseBar();
				return true;
			}
			return false;
		}
		catch (Exception ex)
		{
			if (ShowMsg)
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
		}
		return false;
	}

	/// <summary>
	/// Writes one series to the link's table. The option decides what is deleted first: Replace
	/// removes rows for the id between the series' first and last times inclusive, ClearAll removes
	/// every row for the id, and Append removes nothing; IXRARIX also restricts both deletes by
	/// sensor. Non-SQL types throw NotSupport, a series with no times writes nothing, and write
	/// errors go to ErrorMsg.
	/// </summary>
	internal void ExportSeries(TimeSeriesType series, SqlConnection connection, ExportOption option)
	{
		bool flag = false;
		TimeseriesSqlStore store = null;
		TSLType type = Type;
		switch (type)
		{
			case TSLType.GALVEVIA_SQL:
				store = new TimeseriesSqlStore(false);
				break;
			case TSLType.IXRARIX_SQL:
			case TSLType.SQL:
				break;
			default:
				throw new Exception(NotSupport);
		}
		// A connection is opened only when none is passed in, and flag ensures only that one is
		// closed.
		if (connection == null)
		{
			flag = true;
			connection = OpenConnection();
			if (connection == null)
			{
				return;
			}
		}
		if (series.Time == null || series.Time.Length == 0)
		{
			return;
		}
		try
		{
			SqlCommand sqlCommand = new SqlCommand();
			sqlCommand.Connection = connection;
			string tableName = (Type == TSLType.GALVEVIA_SQL) ? "DataValues" : TableName;
			string text = series.SensorName;
			// Without a sensor name the function type stands in; a type over 10 characters is cut
			// to its first 9, so "RainfallXYZ" becomes "RainfallX" while a 10-character type stays
			// whole.
			if (string.IsNullOrEmpty(text) && series.Fn != null)
			{
				text = series.Fn.Type;
				if (text.Length > 10)
				{
					text = text.Substring(0, 9);
				}
			}
			// IXRARIX and SQL key rows by series.ID; GALVEVIA swaps in the numeric id resolved
			// below.
			object obj = series.ID;
			if (Type == TSLType.GALVEVIA_SQL)
			{
				// A GALVEVIA series is written under its numeric id. A name that cannot be
				// resolved exports nothing and reports no error.
				if (!store.ResolveSeriesId(connection, this, series.ID, out var seriesId))
				{
					return;
				}
				obj = seriesId;
			}
			string cmdText = null;
			switch (option)
			{
				case ExportOption.Replace:
					{
						// Replace takes its bounds from the first and last entries of Time, so it
						// relies on the times being in ascending order.
						DateTime start = series.Time[0];
						DateTime end = series.Time[series.Time.Length - 1];
						if (Type == TSLType.IXRARIX_SQL)
						{
							cmdText = $"DELETE FROM {QuoteTable(tableName)} WHERE [{"STATION_ID"}] = @id AND [{"SENSORNAME"}] = @sensor AND [{"TIME_TAG"}] >= @start AND [{"TIME_TAG"}] <= @end";
						}
						else
						{
							cmdText = $"DELETE FROM {QuoteTable(tableName)} WHERE {QuoteName(SQLIDField)} = @id AND {QuoteName(SQLTimeField)} >= @start AND {QuoteName(SQLTimeField)} <= @end";
						}
						sqlCommand.CommandText = cmdText;
						// GALVEVIA matches on the resolved numeric id; the other layouts match on
						// the series id text.
						sqlCommand.Parameters.AddWithValue("@id", Type == TSLType.GALVEVIA_SQL ? obj : (series.ID ?? string.Empty));
						sqlCommand.Parameters.AddWithValue("@sensor", text ?? string.Empty);
						sqlCommand.Parameters.AddWithValue("@start", AccessDatabase.FormatDate(start));
						sqlCommand.Parameters.AddWithValue("@end", AccessDatabase.FormatDate(end));
						int num = sqlCommand.ExecuteNonQuery();
						break;
					}
				case ExportOption.ClearAll:
					{
						if (Type == TSLType.IXRARIX_SQL)
						{
							cmdText = $"DELETE FROM {QuoteTable(tableName)} WHERE [{"STATION_ID"}] = @id AND [{"SENSORNAME"}] = @sensor";
						}
						else
						{
							cmdText = $"DELETE FROM {QuoteTable(tableName)} WHERE {QuoteName(SQLIDField)} = @id";
						}
						sqlCommand.CommandText = cmdText;
						sqlCommand.Parameters.AddWithValue("@id", Type == TSLType.GALVEVIA_SQL ? obj : (series.ID ?? string.Empty));
						sqlCommand.Parameters.AddWithValue("@sensor", text ?? string.Empty);
						int num = sqlCommand.ExecuteNonQuery();
						break;
					}
				case ExportOption.Append:
					break;
			}
			// The same command, with its delete parameters still attached, now fetches one row to
			// copy the destination schema.
			sqlCommand.CommandText = $"Select TOP 1 * From {QuoteTable(tableName)}";
			DataTable dataTable = new DataTable();
			SqlDataAdapter adapter = new SqlDataAdapter(sqlCommand);
			adapter.Fill(dataTable);
			dataTable.Rows.Clear();
			// One row per time step; series.Value must have an entry for every index of
			// series.Time.
			for (int num2 = 0; num2 < series.Time.Length; num2++)
			{
				DataRow dataRow = dataTable.NewRow();
				if (Type == TSLType.IXRARIX_SQL)
				{
					dataRow["STATION_ID"] = series.ID;
					dataRow["SENSORNAME"] = text;
					dataRow["TIME_TAG"] = series.Time[num2];
					dataRow["SOURCE"] = "T";
					dataRow["ORIG_VALUE"] = series.Value[num2];
					dataRow["ED_VALUE"] = series.Value[num2];
				}
				else
				{
					dataRow[SQLIDField] = obj;
					dataRow[SQLTimeField] = series.Time[num2];
					dataRow[SQLValueField] = series.Value[num2];
				}
				dataTable.Rows.Add(dataRow);
			}
			SqlBulkCopy sqlBulkCopy = new SqlBulkCopy(connection);
			sqlBulkCopy.DestinationTableName = QuoteTable(tableName);
			sqlBulkCopy.WriteToServer(dataTable);
		}
		catch (Exception ex)
		{
			ErrorMsg = "Failed saving timeseries " + series?.ID + " to SQL database: " + ex.Message;
		}
		finally
		{
			if (flag && connection != null)
			{
				connection.Close();
			}
		}
	}

	/// <summary>
	/// Re-reads every loaded series of a file and sets updated when any series was refreshed. With
	/// incremental set, series that already hold data get only the overlap window through
	/// LoadPreviousValues; others are read in full or through PITS. A file with no functions is
	/// loaded from scratch instead. Errors go to ErrorMsg.
	/// </summary>
	public void RefreshFileSeries(FileType file, bool incremental, out bool updated)
	{
		TimeseriesSqlStore store = null;
		FormMain mainForm = AppContext.MainForm;
		updated = false;
		switch (Type)
		{
			case TSLType.GALVEVIA_SQL:
				store = new TimeseriesSqlStore(false);
				break;
			case TSLType.IXRARIX_SQL:
			case TSLType.SQL:
			case TSLType.PIServer:
				break;
			default:
				return;
		}
		SqlConnection connection = null;
		updated = false;
		try
		{
			if (file != null && file.Fns != null && file.TSL != null)
			{
				if (UsesSql())
				{
					connection = OpenConnection();
					if (connection == null)
					{
						return;
					}
				}
				// LoadForecastDate succeeds only in compact mode, so elsewhere the file's forecast
				// date is left as it was.
				if (incremental && Type != TSLType.PIServer && LoadForecastDate(connection, out var forecastDate))
				{
					file.ForecastDate = forecastDate;
				}
				int countAll = file.CountLocations();
				mainForm.SetProgressBar(StringTable.GetLocalizedString("2788"), countAll);
				// The bar moves once every num+1 series. With 250 series num is 2, so num2 passes
				// 2 on every third series and SetRange gets the 1-based positions 3, 6, 9 and so
				// on.
				int num = countAll / 100;
				int num2 = 0;
				int num3 = 1;
				// A file with no functions yet is loaded through LoadTimeseries and returns
				// without updated being set.
				if (file.Fns.Count == 0)
				{
					LoadTimeseries(file);
					return;
				}
				for (int i = 0; i < file.Fns.Count; i++)
				{
					FunctionType functionType = file.Fns[i];
					if (functionType.Locations != null)
					{
						_ = functionType.IsRainfall;
						for (int j = 0; j < functionType.Locations.Count; j++)
						{
							TimeSeriesType series = functionType.Locations[j];
							// Series not yet loaded are skipped but still counted for the progress
							// bar.
							if (series.IsLoaded)
							{
								if (series.Time != null && series.Time.Length != 0 && incremental)
								{
									if (LoadPreviousValues(series, connection))
									{
										updated = true;
									}
								}
								else if (Type == TSLType.PIServer)
								{
									file.TSL.PiServer.FillSeries(series);
								}
								else
								{
									// GALVEVIA reloads the series' tags before its values.
									if (Type == TSLType.GALVEVIA_SQL)
									{
										store.LoadTags(series, connection);
									}
									if (ReadSeriesValues(series, connection))
									{
										updated = true;
									}
								}
							}
							num2++;
							if (num2 > num)
							{
								num2 = 0;
								mainForm.SetRange(num3, 1);
							}
							num3++;
						}
					}
				}
				if (connection != null)
				{
					connection.Close();
					connection = null;
				}
				mainForm.CloseBar();
				return;
			}
			return;
		}
		catch (Exception ex)
		{
			ErrorMsg = "Error occured when refreshing :" + file.Name + "\r\n" + AppHelpers.GetExceptionDetails(ex);
		}
		finally
		{
			if (connection != null)
			{
				connection.Close();
				connection = null;
			}
		}
	}

	/// <summary>
	/// Replaces a series' whole data with the rows stored for it, ordered by time, and returns
	/// false on a failed connection, an unreadable time or an exception. Table and column names
	/// come from the link of the series' file, while the query layout follows this link's Type. The
	/// rows go to SetData, after which grid radar rainfall may get zero points inserted into gaps.
	/// </summary>
	public bool ReadSeriesValues(TimeSeriesType series, SqlConnection connection)
	{
		bool flag = false;
		FormMain mainForm = AppContext.MainForm;
		try
		{
			FileType tsfile = series.Fn.TSFile;
			string text = null;
			switch (Type)
			{
				case TSLType.IXRARIX_SQL:
					{
						string text2;
						// A RADAR series also matches rows meeting the extra sensor condition
						// built by AccessDatabase.GetRadarSensorCondition.
						if (AppHelpers.EqualsIgnoreCaseTrimmed(series.SensorName, "RADAR"))
						{
							text2 = " (SENSORNAME = @sensor OR " + AccessDatabase.GetRadarSensorCondition(mainForm) + ")";
						}
						else
						{
							text2 = " SENSORNAME = @sensor";
						}
						text = "Select TIME_TAG, ED_VALUE from " + series.Fn.TSFile.TSL.QuoteTable(series.Fn.TSFile.TSL.TableName) + " where STATION_ID = @id AND " + text2 + " ORDER BY TIME_TAG";
						break;
					}
				case TSLType.GALVEVIA_SQL:
					// GALVEVIA filters on series.SQLID written into the text; the @id and @sensor
					// parameters added below are not referenced by this query.
					text = "Select Date_Time, Value from DataValues where Series_ID = " + series.SQLID.ToString() + " ORDER BY Date_Time";
					break;
				case TSLType.SQL:
					text = "Select " + QuoteName(tsfile.TSL.Field_Time) + ", " + QuoteName(tsfile.TSL.Field_Value) + " from " + tsfile.TSL.QuoteTable(tsfile.TSL.TableName) + " where " + QuoteName(tsfile.TSL.Field_ID) + " = @id ORDER BY " + QuoteName(tsfile.TSL.Field_Time);
					break;
			}
			if (connection == null)
			{
				flag = true;
				connection = OpenConnection();
				if (connection == null)
				{
					return false;
				}
			}
			bool isRainfall = series.Fn.IsRainfall;
			SqlCommand selectCommand = new SqlCommand(text, connection);
			selectCommand.Parameters.AddWithValue("@id", series.ID ?? string.Empty);
			selectCommand.Parameters.AddWithValue("@sensor", series.SensorName ?? string.Empty);
			SqlDataAdapter sqlDataAdapter = new SqlDataAdapter(selectCommand);
			DataTable dataTable = new DataTable();
			// Full reads may take up to 300 seconds before the command times out.
			selectCommand.CommandTimeout = 300;
			sqlDataAdapter.Fill(dataTable);
			DateTime time = DateTime.Now;
			List<DateTime> list = new List<DateTime>();
			List<float> list2 = new List<float>();
			for (int num = 0; num < dataTable.Rows.Count; num++)
			{
				object obj = dataTable.Rows[num].ItemArray[0];
				// A NULL time arrives as DBNull, whose text is empty, so that row is skipped; any
				// other unreadable time closes the progress bar and fails the whole read.
				if (!TryGetDateTime(obj, out time))
				{
					if (obj == null || string.IsNullOrEmpty(obj.ToString()))
					{
						continue;
					}
					mainForm.CloseBar();
					return false;
				}
				obj = dataTable.Rows[num].ItemArray[1];
				float value;
				try
				{
					// A NULL value is DBNull rather than null, so Convert.ToSingle throws and the
					// catch stores 0; unconvertible values also become 0.
					value = ((obj != null) ? Convert.ToSingle(obj) : 0f);
				}
				catch
				{
					value = 0f;
				}
				list.Add(time);
				list2.Add(value);
			}
			series.SetData(list, list2, true);
			// Zero-gap points are added only for rainfall with more than two points when a radar
			// shape file is loaded, the radar type is Grid and the file name without extension
			// equals the radar product file name. GetMinStepMinutes supplies the step passed to
			// InsertZeroGapPoints, and nothing is added when it fails.
			if (isRainfall && series.Time.Length > 2 && mainForm.RadarManager.HasShapeFile() && mainForm.RadarManager.RadarType == RadarDataManager.TRadarType.Grid && AppHelpers.EqualsIgnoreCaseTrimmed(Path.GetFileNameWithoutExtension(series.Fn.TSFile.FilePath), mainForm.RadarManager.ProductFileName))
			{
				double minutes;
				bool result = series.GetMinStepMinutes(out minutes);
				if (result)
				{
					series.InsertZeroGapPoints(minutes);
				}
			}
			return true;
		}
		catch (Exception ex)
		{
			ErrorMsg = AppHelpers.GetExceptionDetails(ex);
		}
		finally
		{
			if (flag && connection != null)
			{
				connection.Close();
			}
		}
		return false;
	}

	/// <summary>
	/// Refreshes a series that already holds data by re-reading only the recent part: rows after
	/// its last time minus an overlap for SQL, or the table PITS gives for the last time for
	/// PIServer. The new rows replace the series from the first returned time onward before
	/// SetData. Returns false with ErrorMsg set when nothing comes back, the first time is not
	/// found or a time is unreadable.
	/// </summary>
	internal bool LoadPreviousValues(TimeSeriesType series, SqlConnection connection)
	{
		int num = 0;
		FormMain mainForm = AppContext.MainForm;
		try
		{
			if (Type == TSLType.DBF)
			{
				throw new Exception(NotSupport);
			}
			FileType tsfile = series.Fn.TSFile;
			int num2;
			// The overlap is OverlapHours plus 2, truncated to whole hours, when the refresh
			// options ask for it, otherwise 8 hours. Example: OverlapHours 6.5 gives 8.5, stored
			// as 8.
			if (mainForm.GetRefreshOptions() != null && mainForm.GetRefreshOptions().UseOverlap)
			{
				num2 = (int)(mainForm.GetRefreshOptions().OverlapHours + 2.0);
			}
			else
			{
				num2 = 8;
			}
			DateTime dateTime = series.Time[series.Time.Length - 1];
			DataTable dataTable;
			if (Type == TSLType.PIServer)
			{
				dataTable = tsfile.TSL.PiServer.GetValuesTable(series, dateTime);
			}
			else
			{
				dateTime = dateTime.AddHours(-num2);
				// The lower bound is sent as text built by FormatTimestamp of the series' file
				// link, so it carries that link's captured Offset when IsDateOffset is set.
				string text = tsfile.TSL.FormatTimestamp(dateTime);
				string text2 = null;
				switch (Type)
				{
					case TSLType.IXRARIX_SQL:
						{
							string text3;
							if (AppHelpers.EqualsIgnoreCaseTrimmed(series.SensorName, "RADAR"))
							{
								text3 = " (SENSORNAME = @sensor OR " + AccessDatabase.GetRadarSensorCondition(mainForm) + ")";
							}
							else
							{
								text3 = " SENSORNAME = @sensor";
							}
							text2 = "Select TIME_TAG, ED_VALUE from " + series.Fn.TSFile.TSL.QuoteTable(series.Fn.TSFile.TSL.TableName) + " where STATION_ID = @id AND [TIME_TAG] > @since AND " + text3 + " ORDER BY TIME_TAG";
							break;
						}
					case TSLType.GALVEVIA_SQL:
						text2 = "Select Date_Time, Value from DataValues where Series_ID = " + series.SQLID.ToString() + " AND Date_Time > @since ORDER BY Date_Time";
						break;
					case TSLType.SQL:
						text2 = "Select " + QuoteName(tsfile.TSL.Field_Time) + ", " + QuoteName(tsfile.TSL.Field_Value) + " from " + tsfile.TSL.QuoteTable(tsfile.TSL.TableName) + " where " + QuoteName(tsfile.TSL.Field_ID) + " = @id AND " + QuoteName(tsfile.TSL.Field_Time) + " > @since ORDER BY " + QuoteName(tsfile.TSL.Field_Time);
						break;
				}
				SqlCommand selectCommand = new SqlCommand(text2, connection);
				selectCommand.Parameters.AddWithValue("@id", series.ID ?? string.Empty);
				selectCommand.Parameters.AddWithValue("@sensor", series.SensorName ?? string.Empty);
				selectCommand.Parameters.AddWithValue("@since", text);
				SqlDataAdapter sqlDataAdapter = new SqlDataAdapter(selectCommand);
				dataTable = new DataTable();
				sqlDataAdapter.Fill(dataTable);
			}
			if (dataTable.Rows.Count == 0)
			{
				ErrorMsg = string.Format(StringTable.GetLocalizedString("2800"), series.ID, dateTime);
				return false;
			}
			// The first returned time decides where the new rows join the stored data.
			TryGetDateTime(dataTable.Rows[0].ItemArray[0], out dateTime);
			// A first time after the last stored time keeps every stored point and appends after
			// them.
			if (dateTime > series.Time[series.Time.Length - 1])
			{
				num = series.Time.Length;
			}
			else
			{
				num = -1;
				// The search includes index 0. A first row with no exact match leaves the
				// start index at -1, which is reported below.
				for (int num3 = series.Time.Length - 1; num3 >= 0; num3--)
				{
					if (dateTime == series.Time[num3])
					{
						num = num3;
						break;
					}
				}
				if (num < 0)
				{
					ErrorMsg = $"Strat index not found: {dataTable.Rows[0].ItemArray[0]}";
					return false;
				}
			}
			List<DateTime> list = new List<DateTime>();
			List<float> list2 = new List<float>();
			int num4 = 0;
			// Copies the stored points before the start index, keeping times and values in step.
			while (num4 < num)
			{
				list.Add(series.Time[num4]);
				list2.Add(series.Value[num4]);
				num4++;
			}
			// Dropping the last kept value, appending the new values, then appending 0 and
			// trimming the first value when there is one too many shifts each value one time step
			// earlier. Example: kept t0,t1,t2 with a,b,c and new rows (t3,x),(t4,y) at start 3
			// give t0:a, t1:b, t2:x, t3:y, t4:0. With start 0 the new values likewise move up one
			// step and the last time gets 0.
			num4 = list2.Count - 1;
			if (num4 >= 0)
			{
				list2.RemoveAt(num4);
			}
			for (int num5 = 0; num5 < dataTable.Rows.Count; num5++)
			{
				object obj = dataTable.Rows[num5].ItemArray[0];
				if (!TryGetDateTime(obj, out dateTime))
				{
					if (obj == null || string.IsNullOrEmpty(obj.ToString()))
					{
						continue;
					}
					// An unreadable, non-empty time aborts the refresh and leaves the series
					// unchanged.
					return false;
				}
				list.Add(dateTime);
				obj = dataTable.Rows[num5].ItemArray[1];
				float value;
				try
				{
					value = ((obj != null) ? Convert.ToSingle(obj) : 0f);
				}
				catch
				{
					value = 0f;
				}
				list2.Add(value);
			}
			list2.Add(0f);
			if (list2.Count == list.Count + 1)
			{
				list2.RemoveAt(0);
			}
			series.SetData(list, list2, true);
			return true;
		}
		catch (Exception ex)
		{
			ErrorMsg = $"Error occured while refreshing time series {series.ID}: \r\n{AppHelpers.GetExceptionDetails(ex)}";
		}
		return false;
	}

	/// <summary>
	/// Accepts DateTime and DateTimeOffset cells and returns the clock time without its offset; the
	/// first DateTimeOffset seen also fixes Offset for FormatTimestamp. Any other value, DBNull
	/// included, gives false and sets ErrorMsg, even when the caller then skips the row.
	/// </summary>
	private bool TryGetDateTime(object value, out DateTime time)
	{
		if (value is DateTimeOffset)
		{
			DateTimeOffset dateTimeOffset = (DateTimeOffset)value;
			time = dateTimeOffset.DateTime;
			if (!offsetFlag)
			{
				offsetFlag = true;
				Offset = dateTimeOffset.Offset;
			}
			return true;
		}
		if (value is DateTime)
		{
			time = (DateTime)value;
			return true;
		}
		time = default(DateTime);
		ErrorMsg = "Invalid date/time: " + value;
		return false;
	}

	/// <summary>
	/// Points the GALVEVIA lookups at Subcatchments Rainfall in mm/hr.
	/// </summary>
	internal void SetDefaultGalveviaFunction()
	{
		LoadGalveviaFunction("Subcatchments", "Rainfall", "mm/hr");
	}

	/// <summary>
	/// Rebuilds CHIIDs from the DataSeries rows matching category, type and units, and stores the
	/// three on GALVEVIAFn. Non-GALVEVIA links are left untouched. A missing connection leaves the
	/// map empty, and query or cast errors go only to the console, keeping the ids added before the
	/// error.
	/// </summary>
	internal void LoadGalveviaFunction(string category, string type, string units)
	{
		if (Type != TSLType.GALVEVIA_SQL)
		{
			return;
		}
		if (GALVEVIAFn == null)
		{
			GALVEVIAFn = new FunctionType();
		}
		GALVEVIAFn.Category = category;
		GALVEVIAFn.Type = type;
		GALVEVIAFn.DataUnits = units;
		if (CHIIDs == null)
		{
			CHIIDs = new Dictionary<string, int>(StringComparer.InvariantCultureIgnoreCase);
		}
		else
		{
			CHIIDs.Clear();
		}
		SqlConnection sqlConnection = null;
		try
		{
			sqlConnection = OpenConnection();
			if (sqlConnection == null)
			{
				return;
			}
			SqlDataAdapter adapter = new SqlDataAdapter("Select Series_ID, Name From DataSeries Where Category=@category And Type=@type And Units=@units", sqlConnection);
			adapter.SelectCommand.Parameters.AddWithValue("@category", category ?? string.Empty);
			adapter.SelectCommand.Parameters.AddWithValue("@type", type ?? string.Empty);
			adapter.SelectCommand.Parameters.AddWithValue("@units", units ?? string.Empty);
			DataTable dataTable = new DataTable();
			adapter.Fill(dataTable);
			for (int i = 0; i < dataTable.Rows.Count; i++)
			{
				// Series_ID must come back as int and Name as a string; a NULL name or another
				// type throws and ends the loop.
				int num = (int)dataTable.Rows[i].ItemArray[0];
				string key = (string)dataTable.Rows[i].ItemArray[1];
				if (!CHIIDs.ContainsKey(key))
				{
					CHIIDs.Add(key, num);
				}
			}
		}
		catch (Exception ex)
		{
			Console.Write(ex.ToString());
		}
		finally
		{
			if (sqlConnection != null)
			{
				sqlConnection.Close();
			}
		}
	}

	/// <summary>
	/// Returns an open connection or null. A missing server or database sets ErrorMsg and returns
	/// null at once. GALVEVIA first checks through master that the database exists and, with the
	/// user's consent, creates it and its tables; declining throws DBNotFoundException, and other
	/// probe errors go only to the console. The connection returned always comes from a final
	/// CreateConnection call.
	/// </summary>
	internal SqlConnection OpenConnection()
	{
		if (string.IsNullOrEmpty(Server) || string.IsNullOrEmpty(Database))
		{
			ErrorMsg = StringTable.GetLocalizedString("3598");
			if (ShowMsg)
			{
				FormMessage.ShowTextWithIcon(ErrorMsg, MessageBoxIcon.Hand);
			}
			return null;
		}
		// Only the GALVEVIA layout checks that the database exists and offers to create it. The
		// probe connection is then discarded and a fresh one is returned below.
		if (Type == TSLType.GALVEVIA_SQL)
		{
			bool flag = false;
			try
			{
				string database = Database;
				// Database is swapped to master only while CreateConnection builds its string; the
				// finally restores it even if that throws.
				Database = "master";
				SqlConnection sqlConnection;
				try
				{
					sqlConnection = CreateConnection();
				}
				finally
				{
					Database = database;
				}
				// CreateConnection hands back an opened connection or null, so this Open runs only
				// if the state says otherwise.
				if (sqlConnection != null && sqlConnection.State == ConnectionState.Closed)
				{
					sqlConnection.Open();
				}
				if (sqlConnection != null && sqlConnection.State == ConnectionState.Open)
				{
					SqlCommand sqlCommand2 = new SqlCommand();
					sqlCommand2.Connection = sqlConnection;
					sqlCommand2.CommandText = "SELECT * FROM master.dbo.sysdatabases where name = @db";
					sqlCommand2.Parameters.AddWithValue("@db", Database);
					SqlDataReader sqlDataReader = sqlCommand2.ExecuteReader();
					if (!sqlDataReader.Read())
					{
						string text = string.Format(StringTable.GetLocalizedString("8185"), Database);
						if (FormMessage.ShowTextWithKindAndIcon(text + "\r\n\r\n" + StringTable.GetLocalizedString("2302"), MessageButtons.YesNo, MessageBoxIcon.Question) == DlgResult.Yes)
						{
							sqlDataReader.Close();
							// After creating the database, EnsureTables replaces sqlConnection
							// with its own connection, which is closed and disposed below like the
							// probe.
							sqlCommand2.CommandText = "Create Database " + QuoteName(Database);
							sqlCommand2.ExecuteNonQuery();
							sqlConnection.Close();
							TimeseriesSqlStore store = new TimeseriesSqlStore(ShowMsg);
							store.EnsureTables(this, false, out sqlConnection);
						}
						else
						{
							// flag lets the catch below rethrow this exception while only logging
							// every other one.
							flag = true;
							throw new DBNotFoundException(text);
						}
					}
					if (sqlConnection != null)
					{
						if (sqlConnection.State == ConnectionState.Open)
						{
							sqlConnection.Close();
						}
						sqlConnection.Dispose();
						sqlConnection = null;
					}
				}
			}
			catch (Exception ex)
			{
				if (flag)
				{
					throw;
				}
				Console.Write(ex.ToString());
			}
		}
		return CreateConnection();
	}

	/// <summary>
	/// Builds and opens a connection from Server and Database. With an empty UserID it tries
	/// integrated security only. Otherwise it tries the SQL login and, if that fails, retries on
	/// the same builder with IntegratedSecurity set. Returns the open connection or null; a final
	/// failure sets ErrorMsg and is shown when ShowMsg is set, while the failed login attempt is
	/// only written to the console.
	/// </summary>
	private SqlConnection CreateConnection()
	{
		SqlConnection result = null;
		SqlConnectionStringBuilder sqlConnectionStringBuilder = new SqlConnectionStringBuilder();
		sqlConnectionStringBuilder.DataSource = Server;
		sqlConnectionStringBuilder.InitialCatalog = Database;
		if (string.IsNullOrEmpty(UserID))
		{
			try
			{
				sqlConnectionStringBuilder.IntegratedSecurity = true;
				result = new SqlConnection();
				result.ConnectionString = sqlConnectionStringBuilder.ConnectionString;
				result.Open();
				return result;
			}
			catch (Exception ex)
			{
				if (result != null)
				{
					result.Dispose();
					result = null;
				}
				string text = StringTable.GetLocalizedString("3599");
				text += Environment.NewLine;
				text += Environment.NewLine;
				text += ex.Message;
				ErrorMsg = text;
				if (ShowMsg)
				{
					FormMessage.ShowTextWithIcon(text, MessageBoxIcon.Hand);
				}
				return result;
			}
		}
		sqlConnectionStringBuilder.UserID = UserID;
		sqlConnectionStringBuilder.Password = Password;
		try
		{
			result = new SqlConnection();
			result.ConnectionString = sqlConnectionStringBuilder.ConnectionString;
			result.Open();
		}
		catch (Exception ex2)
		{
			Console.Write(ex2.Message);
			if (result != null)
			{
				result.Dispose();
				result = null;
			}
			try
			{
				sqlConnectionStringBuilder.IntegratedSecurity = true;
				result = new SqlConnection();
				result.ConnectionString = sqlConnectionStringBuilder.ConnectionString;
				result.Open();
				return result;
			}
			catch (Exception ex3)
			{
				if (result != null)
				{
					result.Dispose();
					result = null;
				}
				string text2 = StringTable.GetLocalizedString("3599");
				text2 += Environment.NewLine;
				text2 += Environment.NewLine;
				text2 += ex3.Message;
				ErrorMsg = text2;
				if (ShowMsg)
				{
					FormMessage.ShowTextWithIcon(text2, MessageBoxIcon.Hand);
				}
				return result;
			}
		}
		return result;
	}

	/// <summary>
	/// Stores the forecast time as an extended property of TableName in the dbo schema, as an OLE
	/// Automation date number. It looks for an existing property of that name first and then
	/// updates or adds it. TableSchema is not consulted, and failures go only to the console.
	/// </summary>
	internal void SaveForecastDate(DateTime forecastDate)
	{
		SqlConnection sqlConnection = null;
		try
		{
			sqlConnection = OpenConnection();
			if (sqlConnection == null)
			{
				return;
			}
			string cmdText = "SELECT objtype, objname, name, VALUE FROM ::fn_listextendedproperty(NULL,'user','dbo','table', @table,null,NULL)";
			bool flag = false;
			using (SqlCommand sqlCommand = new SqlCommand())
			{
				sqlCommand.CommandText = cmdText;
				sqlCommand.Connection = sqlConnection;
				sqlCommand.Parameters.AddWithValue("@table", TableName ?? string.Empty);
				DataTable dataTable = new DataTable();
				SqlDataAdapter sqlDataAdapter = new SqlDataAdapter(sqlCommand);
				sqlDataAdapter.Fill(dataTable);
				for (int i = 0; i < dataTable.Rows.Count; i++)
				{
					cmdText = (string)dataTable.Rows[i].ItemArray[2];
					// True only for a case-sensitive match on the property name, which sits in
					// column 2 of the listing.
					if (!string.IsNullOrEmpty(cmdText) && !(cmdText != "Forecast Time"))
					{
						flag = true;
						break;
					}
				}
			}
			using SqlCommand sqlCommand2 = new SqlCommand();
			if (flag)
			{
				sqlCommand2.CommandText = "sp_updateextendedproperty";
			}
			else
			{
				sqlCommand2.CommandText = "sp_addextendedproperty";
			}
			sqlCommand2.CommandType = CommandType.StoredProcedure;
			sqlCommand2.Connection = sqlConnection;
			sqlCommand2.Parameters.Add(new SqlParameter("@name", "Forecast Time"));
			sqlCommand2.Parameters.Add(new SqlParameter("@value", forecastDate.ToOADate()));
			sqlCommand2.Parameters.Add(new SqlParameter("@level0type", "SCHEMA"));
			sqlCommand2.Parameters.Add(new SqlParameter("@level0name", "dbo"));
			sqlCommand2.Parameters.Add(new SqlParameter("@level1type", "TABLE"));
			sqlCommand2.Parameters.Add(new SqlParameter("@level1name", TableName));
			sqlCommand2.ExecuteNonQuery();
		}
		catch (Exception ex)
		{
			Console.Write(ex.ToString());
		}
		finally
		{
			if (sqlConnection != null)
			{
				sqlConnection.Close();
			}
		}
	}

	/// <summary>
	/// Reads the forecast time stored by SaveForecastDate. Outside compact mode it returns false
	/// without querying. The first property with the name decides: a value that does not convert
	/// with the current culture ends the search with false. A connection is opened when none is
	/// given and closed only then.
	/// </summary>
	internal bool LoadForecastDate(SqlConnection connection, out DateTime forecastDate)
	{
		bool flag = false;
		forecastDate = default(DateTime);
		try
		{
			if (!FormMain.IsCompactMode)
			{
				return false;
			}
			if (connection == null)
			{
				flag = true;
				connection = OpenConnection();
				if (connection == null)
				{
					return false;
				}
			}
			string cmdText = "SELECT objtype, objname, name, VALUE FROM ::fn_listextendedproperty(NULL,'user','dbo','table', @table,null,NULL)";
			using (SqlCommand sqlCommand = new SqlCommand())
			{
				sqlCommand.CommandText = cmdText;
				sqlCommand.Connection = connection;
				sqlCommand.Parameters.AddWithValue("@table", TableName ?? string.Empty);
				DataTable dataTable = new DataTable();
				SqlDataAdapter sqlDataAdapter = new SqlDataAdapter(sqlCommand);
				sqlDataAdapter.Fill(dataTable);
				for (int i = 0; i < dataTable.Rows.Count; i++)
				{
					cmdText = (string)dataTable.Rows[i].ItemArray[2];
					if (string.IsNullOrEmpty(cmdText) || !(cmdText == "Forecast Time"))
					{
						continue;
					}
					try
					{
						cmdText = dataTable.Rows[i].ItemArray[3].ToString();
						double dateValue = Convert.ToDouble(cmdText);
						forecastDate = DateTime.FromOADate(dateValue);
						return true;
					}
					catch
					{
					}
					break;
				}
			}
			return false;
		}
		catch (Exception ex)
		{
			Console.Write(ex.ToString());
			return false;
		}
		finally
		{
			if (connection != null && flag)
			{
				connection.Close();
			}
		}
	}

	/// <summary>
	/// Deletes rows dated after the stored forecast time, for the SQL and GALVEVIA types only, and
	/// only when the newest stored time lies after the forecast time by less than ForecastLength
	/// plus 10, compared in minutes. Example: with ForecastLength 120 the limit is 130, so a newest
	/// time 90 minutes on deletes while 200 minutes on keeps everything. Errors go to the console.
	/// </summary>
	public void DeleteOldData()
	{
		SqlConnection connection = null;
		try
		{
			string cmdText;
			if (Type == TSLType.SQL)
			{
				// The part holding '{0}' is not interpolated, so the placeholder survives for
				// string.Format below to fill with the formatted forecast date.
				cmdText = $"DELETE FROM {QuoteTable(TableName)} WHERE {QuoteName(Field_Time)}" + " > '{0}'";
			}
			else
			{
				if (Type != TSLType.GALVEVIA_SQL)
				{
					return;
				}
				cmdText = $"DELETE FROM {QuoteTable(TableName)} WHERE {QuoteName(Field_Time)}" + " > '{0}'";
			}
			connection = OpenConnection();
			// No stored forecast time, which includes every call outside compact mode, means
			// nothing is deleted.
			if (connection == null || !LoadForecastDate(connection, out var forecastDate))
			{
				return;
			}
			TimeSpan timeSpan = GetMaxTime(connection) - forecastDate;
			if (timeSpan.TotalMinutes > 0.0 && timeSpan.TotalMinutes < (double)(AppContext.MainForm.RadarManager.ForecastLength + 10))
			{
				string value = AccessDatabase.FormatDate(forecastDate);
				new SqlCommand(cmdText, connection)
				{
					CommandText = string.Format(cmdText, value)
				}.ExecuteNonQuery();
			}
		}
		catch (Exception ex)
		{
			Console.Write(ex.ToString());
		}
		finally
		{
			if (connection != null)
			{
				connection.Close();
			}
			connection = null;
		}
	}

	/// <summary>
	/// Returns the largest Field_Time in TableName, or DateTime.Now when the table is empty, the
	/// maximum is NULL or the query fails. A DateTimeOffset result can also capture Offset on first
	/// use.
	/// </summary>
	private DateTime GetMaxTime(SqlConnection connection)
	{
		DateTime result = DateTime.Now;
		try
		{
			DateTime dateTime;
			using (SqlDataReader sqlDataReader = new SqlCommand($"Select Max({QuoteName(Field_Time)}) FROM {QuoteTable(TableName)}", connection).ExecuteReader())
			{
				while (sqlDataReader.Read())
				{
					if (TryGetDateTime(sqlDataReader[0], out dateTime))
					{
						result = dateTime;
						break;
					}
				}
			}
		}
		catch
		{
		}
		return result;
	}

	/// <summary>
	/// True for the three SQL layouts; PIServer, DBF and any other value give false.
	/// </summary>
	internal bool UsesSql()
	{
		bool result = false;
		switch (Type)
		{
			case TSLType.IXRARIX_SQL:
			case TSLType.GALVEVIA_SQL:
			case TSLType.SQL:
				result = true;
				break;
			case TSLType.PIServer:
			case TSLType.DBF:
				break;
		}
		return result;
	}

	/// <summary>
	/// Checks that the link's source is usable. IXRARIX checks its table and columns, GALVEVIA runs
	/// a connection test with messages on, and SQL, PIServer and DBF pass without any check. An
	/// exception gives false and is shown or stored in ErrorMsg depending on ShowMsg.
	/// </summary>
	internal bool ValidateSource()
	{
		bool valid = false;
		try
		{
			switch (Type)
			{
				case TSLType.IXRARIX_SQL:
					return ValidateStationTable();
				case TSLType.GALVEVIA_SQL:
					{
						TimeseriesSqlStore store = new TimeseriesSqlStore(true);
						return store.TestConnection(this);
					}
				case TSLType.SQL:
				case TSLType.PIServer:
				case TSLType.DBF:
					valid = true;
					break;
			}
		}
		catch (Exception ex)
		{
			if (ShowMsg)
			{
				AppHelpers.ShowErrorDialog(ex, null);
			}
			else
			{
				ErrorMsg = ex.Message;
			}
		}
		return valid;
	}

	/// <summary>
	/// Confirms the IXRARIX table exists with every column AccessDatabase lists as required,
	/// turning ShowMsg on for good. A missing table prompts the user and, on Yes, is created from
	/// AccessDatabase's script, returning true without a column check. The using block disposes the
	/// connection on every return.
	/// </summary>
	private bool ValidateStationTable()
	{
		ShowMsg = true;
		using SqlConnection sqlConnection = OpenConnection();
		if (sqlConnection == null)
		{
			return false;
		}
		Dictionary<string, string> dictionary = GetTableSchemas(sqlConnection);
		if (!dictionary.ContainsKey(TableName))
		{
			if (FormMessage.ShowTextWithKindAndIcon(string.Format(StringTable.GetLocalizedString("5991"), TableName), MessageButtons.YesNo, MessageBoxIcon.Question) != DlgResult.Yes)
			{
				return false;
			}
			SqlCommand sqlCommand = new SqlCommand(AccessDatabase.GetCreateTableSql(true), sqlConnection);
			sqlCommand.ExecuteNonQuery();
			return true;
		}
		// The schema found is passed as a restriction so only that table's columns are listed.
		dictionary.TryGetValue(TableName, out string text);
		Dictionary<string, string> dictionary2 = GetColumnTypes(sqlConnection, Database, TableName, text);
		foreach (string key in AccessDatabase.GetRequiredColumns())
		{
			if (!dictionary2.ContainsKey(key))
			{
				return false;
			}
		}
		return true;
	}

	/// <summary>
	/// Maps table names to their schema, case-insensitively; when the same name exists in several
	/// schemas, the first row listed wins.
	/// </summary>
	internal static Dictionary<string, string> GetTableSchemas(SqlConnection connection)
	{
		Dictionary<string, string> dictionary = new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase);
		foreach (DataRow row in connection.GetSchema("Tables").Rows)
		{
			string text = row["TABLE_NAME"].ToString();
			if (!dictionary.ContainsKey(text))
			{
				string value = (string)row["TABLE_SCHEMA"];
				dictionary.Add(text, value);
			}
		}
		return dictionary;
	}

	/// <summary>
	/// Lists the columns of one table with their data types, restricted by catalog, schema and
	/// table; the null fourth restriction means every column. Two names differing only in case make
	/// Add throw under the case-insensitive comparer.
	/// </summary>
	internal static Dictionary<string, string> GetColumnTypes(SqlConnection connection, string database, string tableName, string schema)
	{
		Dictionary<string, string> dictionary = new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase);
		string[] restrictions = new string[4]
		{
			database,
			schema,
			tableName,
			null
		};
		foreach (DataRow row in connection.GetSchema("Columns", restrictions).Rows)
		{
			string text = row["COLUMN_NAME"].ToString();
			string value;
			// A NULL type comes back as DBNull rather than null, and its text is empty as well.
			if (row["Data_Type"] != null)
			{
				value = row["Data_Type"].ToString();
			}
			else
			{
				value = string.Empty;
			}
			dictionary.Add(text, value);
		}
		return dictionary;
	}

	/// <summary>
	/// Loads DBF data described by the link file into the file's functions and series. The data
	/// file is read through Jet or ACE OLE DB, which treats its folder as the database and its name
	/// as the table, so the file may be renamed for the read and moved back afterwards. Each
	/// Location column becomes one series over the parsed, sorted times. Returns true when there is
	/// nothing to load, false after any shown error.
	/// </summary>
	private bool LoadDbf(FileType file)
	{
		OleDbConnection connection = null;
		DbfColumnBinding dateTimeField;
		DbfColumnBinding dateField;
		DbfColumnBinding timeField;
		string[] dayNames;
		List<DbfColumnBinding> list = ReadDbfSettings(out var dataPath, out dateTimeField, out dateField, out timeField, out dayNames);
		// Either a combined date-time column or both a date and a time column are needed.
		if (dateTimeField == null && (dateField == null || timeField == null))
		{
			FormMessage.ShowTextWithIcon(StringTable.GetLocalizedString("9052"), MessageBoxIcon.Hand);
			return false;
		}
		// With no Location entries there is nothing to read, so this counts as success.
		if (list.Count == 0)
		{
			return true;
		}
		if (!string.IsNullOrEmpty(dataPath) && File.Exists(dataPath))
		{
			// The table is opened by a .dbf name, so other extensions are renamed for the read.
			bool renamed = Path.GetExtension(dataPath).ToLower() != ".dbf";
			string dbfPath;
			if (renamed)
			{
				dbfPath = Path.ChangeExtension(dataPath, ".dbf");
			}
			else
			{
				dbfPath = dataPath;
			}
			try
			{
				string text = Path.GetFileNameWithoutExtension(dbfPath);
				// Spaces and hyphens in the name become underscores: "rain gauge-1.txt" becomes
				// "rain_gauge_1.dbf", and with FilledOptionEnabled it is further cut to 8
				// characters, "rain_gau.dbf".
				if (text.IndexOf(' ') > 0)
				{
					string text3 = text.Replace(' ', '_');
					text = Path.GetDirectoryName(dbfPath);
					if (!text.EndsWith("\\"))
					{
						text += "\\";
					}
					dbfPath = text + text3 + ".dbf";
					renamed = true;
					text = text3;
				}
				if (text.IndexOf('-') > 0)
				{
					string text3 = text.Replace('-', '_');
					text = Path.GetDirectoryName(dbfPath);
					if (!text.EndsWith("\\"))
					{
						text += "\\";
					}
					dbfPath = text + text3 + ".dbf";
					renamed = true;
					text = text3;
				}
				if (FormMain.FilledOptionEnabled && text.Length > 8)
				{
					string text3 = text.Substring(0, 8);
					text = Path.GetDirectoryName(dbfPath);
					if (!text.EndsWith("\\"))
					{
						text += "\\";
					}
					dbfPath = text + text3 + ".dbf";
					renamed = true;
				}
				if (renamed)
				{
					// An existing file at the target name is never overwritten; renamed is cleared
					// so the finally block does not move that other file onto the data path.
					if (File.Exists(dbfPath))
					{
						FormMessage.ShowTextWithIcon(string.Format(StringTable.GetLocalizedString("2388"), dbfPath), MessageBoxIcon.Hand);
						renamed = false;
						return false;
					}
					File.Move(dataPath, dbfPath);
				}
				// FilledOptionEnabled selects the ACE provider, otherwise Jet; both use the dBASE
				// IV format with the folder as data source.
				if (FormMain.FilledOptionEnabled)
				{
					text = "Provider = Microsoft.ACE.OLEDB.12.0; Data Source = \"{0}\"; Extended Properties = dBASE IV; User ID = Admin; Password =";
				}
				else
				{
					text = "Provider = Microsoft.Jet.OLEDB.4.0; Data Source = \"{0}\"; Extended Properties = dBASE IV; User ID = Admin; Password =";
				}
				text = string.Format(text, Path.GetDirectoryName(dbfPath));
				connection = new OleDbConnection(text);
				connection.Open();
				string columns;
				int num;
				// num counts the leading time columns, 1 or 2, so value columns start at index
				// num.
				if (dateTimeField != null)
				{
					columns = QuoteName(dateTimeField.ColumnName);
					num = 1;
				}
				else
				{
					columns = QuoteName(dateField.ColumnName) + "," + QuoteName(timeField.ColumnName);
					num = 2;
				}
				for (int i = 0; i < list.Count; i++)
				{
					columns = columns + "," + QuoteName(list[i].ColumnName);
				}
				text = Path.GetFileNameWithoutExtension(dbfPath);
				string query = string.Format("Select {0} From {1}", columns, QuoteName(text));
				OleDbDataAdapter oleDbDataAdapter = new OleDbDataAdapter(new OleDbCommand(query, connection));
				DataTable dataTable = new DataTable();
				oleDbDataAdapter.Fill(dataTable);
				connection.Close();
				connection = null;
				if (renamed)
				{
					// Moved back right after the read; the File.Exists check in finally keeps it
					// from being moved twice.
					File.Move(dbfPath, dataPath);
				}
				// count is the number of selected columns, so the added col_datetime column sits
				// at index count.
				int count = dataTable.Columns.Count;
				DataColumn dataColumn = new DataColumn("col_datetime", typeof(DateTime));
				dataTable.Columns.Add(dataColumn);
				if (dateTimeField != null)
				{
					text = dateTimeField.DateFormat;
				}
				else
				{
					text = dateField.DateFormat + " " + timeField.DateFormat;
				}
				// Parsing uses the invariant culture, with its abbreviated day names replaced when
				// the settings gave exactly seven.
				CultureInfo cultureInfo = (CultureInfo)CultureInfo.InvariantCulture.Clone();
				if (dayNames != null && dayNames.Length == 7)
				{
					cultureInfo.DateTimeFormat.AbbreviatedDayNames = dayNames;
				}
				for (int j = 0; j < dataTable.Rows.Count; j++)
				{
					object[] itemArray = dataTable.Rows[j].ItemArray;
					DateTime value;
					if (dateTimeField != null)
					{
						value = DateTime.ParseExact(itemArray[0].ToString(), text, cultureInfo);
					}
					else
					{
						// Date and time cells are joined with one space, matching the format built
						// above from the two formats.
						string dateText = string.Format("{0} {1}", itemArray[0], itemArray[1]);
						value = DateTime.ParseExact(dateText, text, cultureInfo);
					}
					itemArray[count] = value;
					dataTable.Rows[j].ItemArray = itemArray;
				}
				// Sorting by the parsed time puts rows in time order whatever order the file holds
				// them in.
				dataTable.DefaultView.Sort = dataColumn.ColumnName + " ASC";
				DataTable dataTable2 = dataTable.DefaultView.ToTable();
				dataTable.Dispose();
				dataTable = null;
				dataTable = dataTable2;
				DateTime[] array = new DateTime[dataTable.Rows.Count];
				for (int k = 0; k < dataTable.Rows.Count; k++)
				{
					object[] itemArray = dataTable.Rows[k].ItemArray;
					array[k] = (DateTime)itemArray[count];
					for (int l = 0; l < list.Count; l++)
					{
						// Convert.ToSingle throws on an empty cell, which ends the load through
						// the error dialog.
						list[l].Values.Add(Convert.ToSingle(itemArray[l + num]));
					}
				}
				List<DateTime> list2 = new List<DateTime>();
				for (int m = 0; m < list.Count; m++)
				{
					// The third Location part is passed to GetOrAddFunction, and the first names
					// the location.
					FunctionType function = file.GetOrAddFunction(string.Empty, list[m].DataType, list[m].DateFormat);
					TimeSeriesType timeSeriesType = function.GetOrAddLocation(list[m].SeriesId);
					list2.Clear();
					list2.AddRange(array);
					timeSeriesType.SetData(list2, list[m].Values, true);
				}
				return true;
			}
			catch (Exception ex)
			{
				AppHelpers.ShowErrorDialog(ex, null);
			}
			finally
			{
				if (renamed && File.Exists(dbfPath))
				{
					File.Move(dbfPath, dataPath);
				}
				if (connection != null)
				{
					connection.Close();
				}
			}
			return false;
		}
		FormMessage.ShowTextWithIcon(string.Format(StringTable.GetLocalizedString("5801"), dataPath), MessageBoxIcon.Hand);
		return false;
	}

	/// <summary>
	/// Parses the DBF link file line by line. Blank lines, lines starting with ';' and lines
	/// without '=' are skipped; the key before '=' is matched trimmed and ignoring case. FilePath
	/// is taken verbatim without trimming; other values are trimmed, split on tabs or else on
	/// commas, and need at least two parts. A later DateTime Field or Date Field replaces an
	/// earlier one, while Location entries accumulate.
	/// </summary>
	private List<DbfColumnBinding> ReadDbfSettings(out string dataPath, out DbfColumnBinding dateTimeField, out DbfColumnBinding dateField, out DbfColumnBinding timeField, out string[] dayNames)
	{
		char[] separator = new char[1] { '\t' };
		char[] separator2 = new char[1] { ',' };
		dataPath = null;
		dateTimeField = null;
		dateField = null;
		timeField = null;
		dayNames = null;
		List<DbfColumnBinding> list = new List<DbfColumnBinding>();
		string text;
		string[] array;
		string text2;
		foreach (string item in File.ReadAllLines(FilePath, AppHelpers.DefaultEncoding()))
		{
			text = item;
			if (string.IsNullOrEmpty(text) || text.StartsWith(";"))
			{
				continue;
			}
			int num = text.IndexOf('=');
			if (num < 0)
			{
				continue;
			}
			text2 = text.Substring(0, num);
			if (AppHelpers.EqualsIgnoreCaseTrimmed(text2, "Type"))
			{
				continue;
			}
			if (AppHelpers.EqualsIgnoreCaseTrimmed(text2, "FilePath"))
			{
				dataPath = text.Substring(num + 1);
				continue;
			}
			text = text.Substring(num + 1).Trim();
			// A value with neither separator after its first character is skipped.
			if (text.IndexOf(separator[0]) > 0)
			{
				array = text.Split(separator, StringSplitOptions.RemoveEmptyEntries);
			}
			else
			{
				if (text.IndexOf(separator2[0]) <= 0)
				{
					continue;
				}
				array = text.Split(separator2, StringSplitOptions.RemoveEmptyEntries);
			}
			if (array.Length < 2)
			{
				continue;
			}
			if (AppHelpers.EqualsIgnoreCaseTrimmed(text2, "DateTime Field"))
			{
				if (array.Length >= 2)
				{
					dateTimeField = new DbfColumnBinding();
					dateTimeField.ColumnName = array[0];
					dateTimeField.DateFormat = array[1];
					// Exactly nine parts means the column, the format and seven abbreviated day
					// names; any other count leaves dayNames as it was.
					if (array.Length == 9)
					{
						dayNames = new string[7];
						Array.Copy(array, 2, dayNames, 0, 7);
					}
				}
				continue;
			}
			if (AppHelpers.EqualsIgnoreCaseTrimmed(text2, "Date Field"))
			{
				if (array.Length >= 2)
				{
					dateField = new DbfColumnBinding();
					dateField.ColumnName = array[0];
					dateField.DateFormat = array[1];
					if (array.Length == 9)
					{
						dayNames = new string[7];
						Array.Copy(array, 2, dayNames, 0, 7);
					}
				}
				continue;
			}
			if (AppHelpers.EqualsIgnoreCaseTrimmed(text2, "Time Field"))
			{
				// A time column needs exactly two parts, column and format.
				if (array.Length == 2)
				{
					timeField = new DbfColumnBinding();
					timeField.ColumnName = array[0];
					timeField.DateFormat = array[1];
				}
				continue;
			}
			// Any key starting with "Location" counts, e.g. "Location1=S1,Rainfall,mm/hr,RAIN"
			// gives SeriesId S1, DataType Rainfall, DateFormat mm/hr and ColumnName RAIN; entries
			// with other part counts are ignored.
			if (text2.StartsWith("Location", StringComparison.InvariantCultureIgnoreCase) && array.Length == 4)
			{
				DbfColumnBinding binding = new DbfColumnBinding();
				binding.SeriesId = array[0];
				binding.DataType = array[1];
				binding.DateFormat = array[2];
				binding.ColumnName = array[3];
				list.Add(binding);
			}
		}
		// A combined date-time column wins, so separate date and time columns are dropped.
		if (dateTimeField != null)
		{
			dateField = null;
			timeField = null;
		}
		return list;
	}
}
