/*
 * Creates, validates and reads a SQL Server schema for stored time series. The schema has four
 * tables: series definitions, their values, tags, and series-to-tag links. EnsureTables opens the
 * link's connection and creates any missing table from the static field arrays, or checks an
 * existing table's column types against them. It then points the link at the values table and its
 * columns. LoadSeries, LoadTags and TryLoadTimeSeries read series and tags into the model.
 * ResolveSeriesId and ResolveSeriesIds map series names to Series_ID values, inserting rows when
 * needed and caching the results in the link's CHIIDs dictionary.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Windows.Forms;
using PCSWMM;
using PCSWMM.Enums;
using PCSWMM.IXRARIX;
using PCSWMM.Utility;
using PCSWMM.Timeseries;
using TatukGIS.NDK;

internal class TimeseriesSqlStore
{
	/// <summary>
	/// EnsureTables pairs each name with a field array by index, so this order must match its list:
	/// series, values, tags, series-tags. Index 0 is also the series table queried elsewhere, and
	/// index 1 becomes the link's value table.
	/// </summary>
	private static readonly string[] TableNames = new string[]
	{
		"DataSeries",
		"DataValues",
		"Tags",
		"SeriesTags"
	};

	/// <summary>
	/// Column order matters: ResolveSeriesIds fills rows through indexes 1 to 4, which are Name,
	/// Category, Type and Units. Series_ID is the identity key that CreateTable generates.
	/// </summary>
	private static readonly TGIS_FieldInfo[] SeriesFields = new TGIS_FieldInfo[]
	{
		new TGIS_FieldInfo
		{
			Name = "Series_ID",
			FieldType = TGIS_FieldType.Number,
			IsUID = true
		},
		new TGIS_FieldInfo
		{
			Name = "Name",
			FieldType = TGIS_FieldType.String,
			Width = 50
		},
		new TGIS_FieldInfo
		{
			Name = "Category",
			FieldType = TGIS_FieldType.String,
			Width = 50
		},
		new TGIS_FieldInfo
		{
			Name = "Type",
			FieldType = TGIS_FieldType.String,
			Width = 50
		},
		new TGIS_FieldInfo
		{
			Name = "Units",
			FieldType = TGIS_FieldType.String,
			Width = 50
		},
		new TGIS_FieldInfo
		{
			Name = "Description",
			FieldType = TGIS_FieldType.String,
			Width = 8888
		}
	};

	/// <summary>
	/// The three getters below read this array by position, so reordering it changes the column
	/// names given to the link.
	/// </summary>
	private static readonly TGIS_FieldInfo[] ValueFields = new TGIS_FieldInfo[]
	{
		new TGIS_FieldInfo
		{
			Name = "Series_ID",
			FieldType = TGIS_FieldType.Number
		},
		new TGIS_FieldInfo
		{
			Name = "Date_Time",
			FieldType = TGIS_FieldType.Date
		},
		new TGIS_FieldInfo
		{
			Name = "Value",
			FieldType = TGIS_FieldType.Float
		}
	};

	internal static string GetSeriesIdFieldName() { return TimeseriesSqlStore.ValueFields[0].Name; }
	internal static string GetTimeFieldName() { return TimeseriesSqlStore.ValueFields[1].Name; }
	internal static string GetValueFieldName() { return TimeseriesSqlStore.ValueFields[2].Name; }

	/// <summary>
	/// Tag_ID is an identity key that SeriesTags refers to; LoadTags joins the two tables on it.
	/// </summary>
	private static readonly TGIS_FieldInfo[] TagFields = new TGIS_FieldInfo[]
	{
		new TGIS_FieldInfo
		{
			Name = "Tag_ID",
			FieldType = TGIS_FieldType.Number,
			IsUID = true
		},
		new TGIS_FieldInfo
		{
			Name = "Tag",
			FieldType = TGIS_FieldType.String,
			Width = 50
		},
		new TGIS_FieldInfo
		{
			Name = "Description",
			FieldType = TGIS_FieldType.String,
			Width = 8888
		}
	};

	private static readonly TGIS_FieldInfo[] SeriesTagFields = new TGIS_FieldInfo[]
	{
		new TGIS_FieldInfo
		{
			Name = "Series_ID",
			FieldType = TGIS_FieldType.Number
		},
		new TGIS_FieldInfo
		{
			Name = "Tag_ID",
			FieldType = TGIS_FieldType.Number
		}
	};

	/// <summary>
	/// Width marker: a String field whose Width equals this value becomes a text column in
	/// CreateTable and must validate as a text type, instead of varchar(Width).
	/// </summary>
	private const int MemoWidth = 8888;

	private bool showMessages;

	/// <summary>
	/// Holds the text of the most recent failure; it is cleared only in the constructor, so a later
	/// success leaves an older message in place.
	/// </summary>
	internal string ErrorMessage;

	public TimeseriesSqlStore(bool showMessages)
	{
		this.showMessages = showMessages;
		this.ErrorMessage = null;
	}

    public bool LoadSeries(TimeseriesLink link, FileType file)
	{
		SqlConnection sqlConnection = null;
		bool result;
		try
		{
			// askToCreate is true, so the user may be prompted to create missing tables; a
			// declined prompt returns false with the connection still assigned, and the finally
			// block closes it.
			if (!this.EnsureTables(link, true, out sqlConnection))
			{
				result = false;
			}
			else
			{
				// EnsureTables has just rejected a datetimeoffset Date_Time column, so the link is
				// marked as not using offsets.
				link.IsDateOffset = false;
				SqlCommand sqlCommand = new SqlCommand();
				sqlCommand.Connection = sqlConnection;
				string cmdText = "Select Series_ID, Name, Category, Type, Units from DataSeries";
				sqlCommand.CommandText = cmdText;
				DataTable dataTable = new DataTable();
				SqlDataAdapter sqlDataAdapter = new SqlDataAdapter(sqlCommand);
				sqlDataAdapter.Fill(dataTable);
				if (dataTable.Rows.Count > 0)
				{
					for (int i = 0; i < dataTable.Rows.Count; i++)
					{
						int item = (int)dataTable.Rows[i].ItemArray[0];
						string text = (string)dataTable.Rows[i].ItemArray[1];
						string category = (string)dataTable.Rows[i].ItemArray[2];
						string type = (string)dataTable.Rows[i].ItemArray[3];
						string units = (string)dataTable.Rows[i].ItemArray[4];
						// Rows with an empty name or type are skipped; the others are grouped
						// under a function keyed by category, type and units, so series sharing
						// all three end up in one function's Locations.
						if (!string.IsNullOrEmpty(text) && !string.IsNullOrEmpty(type))
						{
							FunctionType functionType = file.GetOrAddFunction(category, type, units);
							TimeSeriesType timeSeriesType = new TimeSeriesType();
							timeSeriesType.ID = text;
							timeSeriesType.SQLID = item;
							timeSeriesType.Fn = functionType;
							functionType.Locations.Add(timeSeriesType);
						}
					}
				}
				dataTable.Dispose();
				dataTable = null;
				DateTime forecastDate;
				// The forecast date is optional: when the link finds none, the file keeps its
				// existing value and loading still succeeds.
				if (link.LoadForecastDate(sqlConnection, out forecastDate))
				{
					file.ForecastDate = forecastDate;
				}
				result = true;
			}
		}
		catch (Exception ex)
		{
			this.ErrorMessage = AppHelpers.GetExceptionDetails(ex);
			if (this.showMessages)
			{
				AppHelpers.ShowErrorDialog(ex, null);
			}
			result = false;
		}
		finally
		{
			if (sqlConnection != null)
			{
				sqlConnection.Close();
			}
		}
		return result;
	}

	internal void LoadTags(TimeSeriesType series, SqlConnection connection)
	{
		try
		{
			// The list is reset before reading, so repeated calls replace the tags instead of
			// appending duplicates.
			if (series.Tags == null)
			{
				series.Tags = new List<string>();
			}
			else if (series.Tags.Count > 0)
			{
				series.Tags.Clear();
			}
			// The caller owns the connection; it must already be open and is left open here.
			SqlCommand sqlCommand = new SqlCommand();
			sqlCommand.Connection = connection;
			// Joins the link table to Tags through Tag_ID and keeps only rows for this series'
			// SQLID; empty tag strings are dropped below.
			string cmdText = "Select Tags.Tag from Tags, SeriesTags where Tags.Tag_ID = SeriesTags.Tag_ID AND SeriesTags.Series_ID=@seriesId";
			sqlCommand.CommandText = cmdText;
			sqlCommand.Parameters.AddWithValue("@seriesId", series.SQLID);
			DataTable dataTable = new DataTable();
			SqlDataAdapter sqlDataAdapter = new SqlDataAdapter(sqlCommand);
			sqlDataAdapter.Fill(dataTable);
			if (dataTable.Rows.Count > 0)
			{
				for (int i = 0; i < dataTable.Rows.Count; i++)
				{
					string text = (string)dataTable.Rows[i].ItemArray[0];
					if (!string.IsNullOrEmpty(text))
					{
						series.Tags.Add(text);
					}
				}
			}
			dataTable.Dispose();
			dataTable = null;
		}
		catch (Exception ex)
		{
			// Failures are recorded rather than thrown, so series.Tags may hold only part of the
			// result, or stay empty.
			this.ErrorMessage = AppHelpers.GetExceptionDetails(ex);
			if (this.showMessages)
			{
				AppHelpers.ShowErrorDialog(ex, null);
			}
		}
	}

	private bool TryOpenConnection(TimeseriesLink link, out SqlConnection connection)
	{
		// Turns off the link's ShowMsg, then on failure copies the link's ErrorMsg and displays it
		// only when this store's showMessages is set.
		link.ShowMsg = false;
		connection = link.OpenConnection();
		bool result;
		if (connection == null)
		{
			this.ErrorMessage = link.ErrorMsg;
			if (this.showMessages)
			{
				FormMessage.ShowTextWithIcon(this.ErrorMessage, MessageBoxIcon.Hand);
			}
			result = false;
		}
		else
		{
			result = true;
		}
		return result;
	}

	internal bool TestConnection(TimeseriesLink link)
	{
		SqlConnection sqlConnection;
		// Runs the full table check, so testing may prompt for and create tables; the connection
		// is disposed either way.
		bool result = this.EnsureTables(link, true, out sqlConnection);
		if (sqlConnection != null)
		{
			sqlConnection.Dispose();
		}
		return result;
	}

    internal bool EnsureTables(TimeseriesLink link, bool askToCreate, out SqlConnection connection)
	{
		bool result;
		if (!this.TryOpenConnection(link, out connection))
		{
			result = false;
		}
		else
		{
			Dictionary<string, string> dictionary = TimeseriesLink.GetTableSchemas(connection);
			List<TGIS_FieldInfo[]> list = new List<TGIS_FieldInfo[]>();
			list.Add(TimeseriesSqlStore.SeriesFields);
			list.Add(TimeseriesSqlStore.ValueFields);
			list.Add(TimeseriesSqlStore.TagFields);
			list.Add(TimeseriesSqlStore.SeriesTagFields);
			list.Add(TimeseriesSqlStore.ValueFields);
			// The prompt is shown at most once: after the first missing table is confirmed, any
			// further missing tables are created without asking. With askToCreate false, missing
			// tables are created silently. For example, if Tags and SeriesTags are both missing,
			// the user is asked about Tags only.
			bool askUser = askToCreate;
			for (int i = 0; i < TimeseriesSqlStore.TableNames.Length; i++)
			{
				if (!dictionary.ContainsKey(TimeseriesSqlStore.TableNames[i]))
				{
					if (askUser)
					{
						askUser = false;
						if (FormMessage.ShowTextWithKindAndIcon(string.Format(Localizer2.GetLocalizedString("5991"), TimeseriesSqlStore.TableNames[i]), MessageButtons.YesNo, MessageBoxIcon.Question) != DlgResult.Yes)
						{
							return false;
						}
					}
					// A newly created table skips column validation, since it was built from the
					// same field array.
					if (this.CreateTable(connection, TimeseriesSqlStore.TableNames[i], list[i]))
					{
						continue;
					}
					this.ErrorMessage = string.Format(Localizer2.GetLocalizedString("3596"), TimeseriesSqlStore.TableNames[i]);
					if (this.showMessages)
					{
						FormMessage.ShowTextWithIcon(this.ErrorMessage, MessageBoxIcon.Hand);
					}
					return false;
				}
				string schema = null;
				dictionary.TryGetValue(TimeseriesSqlStore.TableNames[i], out schema);
				// Existing tables are checked column by column using the schema name found above,
				// which may be null if the lookup fails.
				Dictionary<string, string> columns = TimeseriesLink.GetColumnTypes(connection, link.Database, TimeseriesSqlStore.TableNames[i], schema);
				if (!this.ValidateColumns(columns, TimeseriesSqlStore.TableNames[i], list[i]))
				{
					return false;
				}
			}
			// Only after all four tables pass does the link get pointed at DataValues and its
			// three column names.
			link.TableName = TimeseriesSqlStore.TableNames[1];
			link.Field_ID = TimeseriesSqlStore.GetSeriesIdFieldName();
			link.Field_Time = TimeseriesSqlStore.GetTimeFieldName();
			link.Field_Value = TimeseriesSqlStore.GetValueFieldName();
			result = true;
		}
		return result;
	}

	private bool CreateTable(SqlConnection connection, string tableName, TGIS_FieldInfo[] fields)
	{
		try
		{
			// Builds one statement from the field array. For TagFields the result is CREATE TABLE
			// [Tags]([Tag_ID] int NOT NULL IDENTITY(1,1) PRIMARY KEY, [Tag] varchar(50),
			// [Description] text).
			string text = string.Format("CREATE TABLE [{0}](", tableName);
			for (int i = 0; i < fields.Length; i++)
			{
				string column;
				if (fields[i].FieldType == TGIS_FieldType.Number)
				{
					column = string.Format("[{0}] int NOT NULL", fields[i].Name);
					if (fields[i].IsUID)
					{
						column += " IDENTITY(1,1) PRIMARY KEY";
					}
				}
				else if (fields[i].FieldType == TGIS_FieldType.String)
				{
					if (fields[i].Width == TimeseriesSqlStore.MemoWidth)
					{
						column = string.Format("[{0}] text", fields[i].Name);
					}
					else
					{
						column = string.Format("[{0}] varchar({1})", fields[i].Name, fields[i].Width);
					}
				}
				else if (fields[i].FieldType == TGIS_FieldType.Float)
				{
					column = string.Format("[{0}] float", fields[i].Name);
				}
				else
				{
					// Field types other than Number, String, Float and Date add no column.
					if (fields[i].FieldType != TGIS_FieldType.Date)
					{
						continue;
					}
					column = string.Format("[{0}] datetime", fields[i].Name);
                }
				if (i > 0)
				{
					column = ", " + column;
				}
				text += column;
			}
			text += ")";
			new SqlCommand(text, connection).ExecuteNonQuery();
			return true;
		}
		catch (Exception ex)
		{
			// The exception is written only to the console; EnsureTables turns the false result
			// into its own table-creation message.
			Console.Write(ex.ToString());
		}
		return false;
	}

	/// <summary>
	/// Stops at the first missing or mistyped field, setting ErrorMessage; columns in the table
	/// that are not in the field array are ignored.
	/// </summary>
	private bool ValidateColumns(Dictionary<string, string> columns, string tableName, TGIS_FieldInfo[] fields)
	{
		for (int i = 0; i < fields.Length; i++)
		{
			string fieldName = fields[i].Name;
			if (!columns.ContainsKey(fieldName))
			{
				this.ErrorMessage = string.Format(Localizer2.GetLocalizedString("2806"), fieldName, tableName);
				if (this.showMessages)
				{
					FormMessage.ShowTextWithIcon(this.ErrorMessage, MessageBoxIcon.Hand);
				}
				return false;
			}
			string dataType;
			columns.TryGetValue(fieldName, out dataType);
			string error = null;
			if (fields[i].FieldType == TGIS_FieldType.Number)
			{
				// Number fields need the type name to be exactly "int"; this comparison is
				// case-sensitive, unlike the datetimeoffset check below.
				if (dataType != "int")
				{
					error = string.Format("Invalid data type ({0}) for {1} field. \r\nint data type is required.", dataType, fieldName);
				}
			}
			else if (fields[i].FieldType == TGIS_FieldType.String)
			{
				if (fields[i].Width == TimeseriesSqlStore.MemoWidth)
				{
					if (!TimeseriesSqlLoader.IsTextType(dataType))
					{
						error = string.Format("Invalid data type ({0}) for {1} field. \r\nmemo data type is required.", dataType, fieldName);
					}
				}
				else if (!TimeseriesSqlLoader.IsStringType(dataType))
				{
					error = string.Format("Invalid data type ({0}) for {1} field. \r\nstring data type is required.", dataType, fieldName);
				}
			}
			else if (fields[i].FieldType == TGIS_FieldType.Float)
			{
				if (!TimeseriesSqlLoader.IsNumericType(dataType))
				{
					error = string.Format("Invalid data type ({0}) for {1} field. \r\nfloat data type is required.", dataType, fieldName);
				}
			}
			else if (fields[i].FieldType == TGIS_FieldType.Date && (!TimeseriesSqlLoader.IsDateTimeType(dataType) || dataType.ToLower() == "datetimeoffset"))
			{
				error = string.Format("Invalid data type ({0}) for {1} field. \r\ndatetime data type is required.", dataType, fieldName);
			}
			if (error != null)
			{
				this.ErrorMessage = error;
				if (this.showMessages)
				{
					FormMessage.ShowTextWithIcon(this.ErrorMessage, MessageBoxIcon.Hand);
				}
				return false;
			}
		}
		return true;
	}

	private bool LookupOrInsertSeriesId(SqlConnection connection, TimeseriesLink link, string name, out int seriesId)
	{
		seriesId = -1;
		SqlDataReader sqlDataReader = null;
		bool result;
		try
		{
			// Only CHI_SQL links are resolved; any other type returns false with seriesId left at
			// -1.
			if (link.Type != TSLType.CHI_SQL)
			{
				result = false;
			}
			else
			{
				string cmdText = "Select Series_ID From DataSeries Where Category=@category And Type=@type And Units=@units And Name=@name";
				SqlCommand sqlCommand = new SqlCommand(cmdText, connection);
				// Null parts are sent as empty strings, both here and in the insert, so a row
				// inserted with nulls is matched by the next lookup.
				sqlCommand.Parameters.AddWithValue("@category", link.GALVEVIAFn.Category ?? string.Empty);
				sqlCommand.Parameters.AddWithValue("@type", link.GALVEVIAFn.Type ?? string.Empty);
				sqlCommand.Parameters.AddWithValue("@units", link.GALVEVIAFn.DataUnits ?? string.Empty);
				sqlCommand.Parameters.AddWithValue("@name", name ?? string.Empty);
				sqlDataReader = sqlCommand.ExecuteReader();
				if (sqlDataReader.Read())
				{
					seriesId = sqlDataReader.GetInt32(0);
					result = true;
				}
				else
				{
					// The reader must be closed before the same connection can run the insert.
					sqlDataReader.Close();
					sqlDataReader = null;
					string insertText = "Insert into DataSeries(Category, Type, Units, Name) Values(@category, @type, @units, @name)";
					sqlCommand.CommandText = insertText;
					sqlCommand.ExecuteNonQuery();
					// After inserting, the same select is run again to read the identity value the
					// server assigned.
					sqlCommand.CommandText = cmdText;
					sqlDataReader = sqlCommand.ExecuteReader();
					if (sqlDataReader.Read())
					{
						seriesId = sqlDataReader.GetInt32(0);
						result = true;
					}
					else
					{
						result = false;
					}
				}
			}
		}
		catch (Exception ex)
		{
			// Only the message is kept, with no dialog, unlike the other methods.
			this.ErrorMessage = ex.Message;
			result = false;
		}
		finally
		{
			if (sqlDataReader != null)
			{
				sqlDataReader.Close();
				sqlDataReader = null;
			}
		}
		return result;
	}

	internal bool ResolveSeriesId(SqlConnection connection, TimeseriesLink link, string name, out int seriesId)
	{
		bool result;
		// Locking the link makes the cache check, the lookup or insert, and the cache add one step
		// for every caller of this method on the same link, so two calls with one name add only
		// one cache entry.
		lock (link)
		{
			if (link.CHIIDs == null)
			{
				// The cache ignores case, so "Rain" and "RAIN" share one Series_ID.
				link.CHIIDs = new Dictionary<string, int>(StringComparer.InvariantCultureIgnoreCase);
			}
			if (link.CHIIDs.ContainsKey(name))
			{
				link.CHIIDs.TryGetValue(name, out seriesId);
				result = true;
			}
			else if (this.LookupOrInsertSeriesId(connection, link, name, out seriesId))
			{
				link.CHIIDs.Add(name, seriesId);
				result = true;
			}
			else
			{
				result = false;
			}
		}
		return result;
	}

	/// <summary>
	/// Treats each integer as a series name, bulk-inserts the names not yet in CHIIDs, then
	/// replaces each entry of ids in place with its Series_ID. CHIIDs must already exist here.
	/// Example: ids [101, 205] with "101"-&gt;7 cached inserts "205"; if the reload adds
	/// "205"-&gt;8, ids becomes [7, 8].
	/// </summary>
	internal bool ResolveSeriesIds(SqlConnection connection, TimeseriesLink link, List<int> ids)
	{
		List<string> list = new List<string>();
		for (int i = 0; i < ids.Count; i++)
		{
			string text = ids[i].ToString();
			if (!link.CHIIDs.ContainsKey(text))
			{
				list.Add(text);
			}
		}
		if (list.Count > 0)
		{
			string tableName = TimeseriesSqlStore.TableNames[0];
			// Fetches at most one row only to get the table's columns; Clear then removes any row
			// so only new rows are copied.
			SqlCommand selectCommand = new SqlCommand(string.Format("Select TOP 1 * From [{0}]", tableName), connection);
			DataTable dataTable = new DataTable();
			SqlDataAdapter sqlDataAdapter = new SqlDataAdapter(selectCommand);
			sqlDataAdapter.Fill(dataTable);
			dataTable.Clear();
			for (int i = 0; i < list.Count; i++)
			{
				DataRow dataRow = dataTable.NewRow();
				// Series_ID is not set; SqlBulkCopy without KeepIdentity lets the server assign
				// identity values.
				dataRow[TimeseriesSqlStore.SeriesFields[1].Name] = list[i];
				dataRow[TimeseriesSqlStore.SeriesFields[2].Name] = link.GALVEVIAFn.Category;
				dataRow[TimeseriesSqlStore.SeriesFields[3].Name] = link.GALVEVIAFn.Type;
				dataRow[TimeseriesSqlStore.SeriesFields[4].Name] = link.GALVEVIAFn.DataUnits;
				dataTable.Rows.Add(dataRow);
			}
			new SqlBulkCopy(connection)
			{
				DestinationTableName = string.Format("[{0}]", tableName)
			}.WriteToServer(dataTable);
			dataTable.Dispose();
			link.LoadGalveviaFunction(link.GALVEVIAFn.Category, link.GALVEVIAFn.Type, link.GALVEVIAFn.DataUnits);
		}
		// An id still missing from CHIIDs returns false, and ids entered before it have already
		// been replaced.
		for (int i = 0; i < ids.Count; i++)
		{
			string text = ids[i].ToString();
			if (!link.CHIIDs.ContainsKey(text))
			{
				return false;
			}
			int value;
			link.CHIIDs.TryGetValue(text, out value);
			ids[i] = value;
		}
		return true;
	}

	internal bool TryLoadTimeSeries(TMultiProcessingTS source, out TimeSeriesType series)
	{
		SqlConnection sqlConnection = null;
		series = new TimeSeriesType();
		bool result;
		try
		{
			// Builds a file description with no path for the link's database and table; for
			// example, database Hydro and table DataValues gives the name Hydro:DataValues.
			FileType fileType = FileType.FromPath(null);
			fileType.TSL = source.SrcSQL;
			fileType.Format = FileFormat.FileTSL;
			fileType.Name = source.SrcSQL.Database + ":" + source.SrcSQL.TableName;
			FunctionType functionType = new FunctionType();
			series = new TimeSeriesType();
			series.Fn = functionType;
			series.ID = source.TSName;
			bool loaded;
			if (!this.TryOpenConnection(source.SrcSQL, out sqlConnection))
			{
				loaded = false;
			}
			else
			{
				// Series are looked up by name only; if no row matches, SQLID and the function's
				// category, type and units stay at their defaults, and loading is still attempted.
				SqlCommand sqlCommand = new SqlCommand(string.Format("Select {0}, Category, Type, Units From {1} Where Name=@name", TimeseriesSqlStore.GetSeriesIdFieldName(), TimeseriesSqlStore.TableNames[0]), sqlConnection);
				sqlCommand.Parameters.AddWithValue("@name", series.ID ?? string.Empty);
				SqlDataReader sqlDataReader = sqlCommand.ExecuteReader();
				if (sqlDataReader.Read())
				{
					series.SQLID = sqlDataReader.GetInt32(0);
					functionType.Category = sqlDataReader.GetString(1);
					functionType.Type = sqlDataReader.GetString(2);
					functionType.DataUnits = sqlDataReader.GetString(3);
				}
				functionType.Locations.Add(series);
				series.EnsureLoaded();
				// The result reflects whether EnsureLoaded marked the series as loaded, not
				// whether a DataSeries row was found.
				loaded = series.IsLoaded;
			}
			result = loaded;
		}
		catch (Exception ex)
		{
			// Errors go only to the console; ErrorMessage is not set on this path.
			Console.Write(ex.ToString());
			result = false;
		}
		finally
		{
			if (sqlConnection != null)
			{
				sqlConnection.Close();
			}
		}
		return result;
	}
}
