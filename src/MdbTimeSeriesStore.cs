/*
 * Stores and reads time series in Access .mdb files through OLE DB, in two layouts. In the store
 * layout, a Content table maps each category, function, units and location to a numeric DataID and
 * a data table name, and the data table holds DataID, TS_Time and TS_Value rows. The instance
 * store methods share one connection field: OpenDatabase sets it, then EnsureContentTable fills
 * tableNames, then ValidateContentTable checks the columns, and later steps depend on that order.
 * The sensor layout keeps values in EntityDiscreteData and EntityAsynchData keyed by MPID and is
 * only read: IsImportableMdb records column indexes in fields that ImportFromMdb reads next on the
 * same instance. The static LoadTimeSeries and LoadSensorData open their own connection for each
 * series, so values are read only when a series is needed.
 */
using PCSWMM;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.IO;
using System.Windows.Forms;

public class MdbTimeSeriesStore
{
    /// <summary>
    /// Catalog table that maps series keys to a DataID and the name of the table holding its rows.
    /// </summary>
    private const string ContentTableName = "Content";

    private const string DefaultDataTableName = "Data";

    /// <summary>
    /// Progress display. ImportFromMdb checks it for null before each use. WriteTimeSeries calls it
    /// directly for series of more than 1000 points.
    /// </summary>
    private FormMain formMain;

    /// <summary>
    /// Set only after OpenDatabase succeeds. EnsureContentTable shows it in its message when no
    /// connection exists.
    /// </summary>
    private string databasePath;

    /// <summary>
    /// Shared connection for the store-layout methods. The public entry points close it and set it
    /// back to null when they finish.
    /// </summary>
    private OleDbConnection connection = null;

    /// <summary>
    /// Table names read from the schema by EnsureContentTable. CreateDataTable adds to it, so
    /// EnsureDataTable does not try to create the same table twice during one save.
    /// </summary>
    private List<string> tableNames = null;

    /// <summary>
    /// DataIDs already in Content, plus every ID handed out by GetNextDataId, so that new Content
    /// rows do not reuse a key.
    /// </summary>
    private List<int> usedDataIds = null;

    /// <summary>
    /// Starts at 1 and only increases on this instance. LoadUsedDataIds does not reset it; it only
    /// refreshes the used list.
    /// </summary>
    private int nextDataId;

    /// <summary>
    /// Columns that ValidateContentTable requires, matched without regard to case. They are the
    /// same columns that CreateContentTable defines.
    /// </summary>
    private static readonly string[] RequiredContentColumns = new string[]
    {
            "DataID",
            "Category",
            "Function",
            "Units",
            "Location",
            "TableName",
            "TimeStep",
            "Precede"
    };

    private const string CategoryColumn = "Category";

    private const string FunctionColumn = "Function";

    private const string UnitsColumn = "Units";

    private const string LocationColumn = "Location";

    private const string TableNameColumn = "TableName";

    private const string DataIdColumn = "DataID";

    private const string TimeColumn = "TS_Time";

    private const string ValueColumn = "TS_Value";

    private const string DiscreteDataTable = "EntityDiscreteData";

    private const string AsynchDataTable = "EntityAsynchData";

    private const string MonitorPointColumn = "MPID";

    private const string DateTimeColumn = "DateTime";

    private const string FlowColumn = "QFinal";

    private const string DepthColumn = "DFinal";

    private const string VelocityColumn = "VFinal";

    private const string RainColumn = "Rain";

    /// <summary>
    /// Zero-based column positions set by IsImportableMdb, with -1 meaning absent. ImportFromMdb
    /// and LoadUnitInfos treat only values above zero as present.
    /// </summary>
    private int flowColumnIndex;

    private int depthColumnIndex;

    private int velocityColumnIndex;

    private int rainColumnIndex;

    /// <summary>
    /// Each sensor value column counts only when a companion column with this suffix exists, for
    /// example QFinal with QFinalFlag. LoadSensorData reads that companion column as the flag
    /// value.
    /// </summary>
    private const string FlagSuffix = "Flag";

    /// <summary>
    /// DataID allocation begins at 1 with an empty used list. SaveToDatabase and
    /// SeedUnitDefinitions fill the list from the file before they allocate IDs.
    /// </summary>
    public MdbTimeSeriesStore(FormMain mainForm)
    {
        this.formMain = mainForm;
        this.nextDataId = 1;
        this.usedDataIds = new List<int>();
    }

    /// <summary>
    /// Writes every location series of every function into the store layout. An interactive open
    /// creates the file and its Content table when the file is missing. The result is true once all
    /// checks pass, even if WriteTimeSeries skips individual series, because that method returns
    /// nothing.
    /// </summary>
    public bool SaveToDatabase(string filePath, FileType fileType)
    {
        bool result;
        try
        {
            // A null file type or function list returns false before the file is opened or
            // created.
            if (fileType == null || fileType.Fns == null)
            {
                result = false;
            }
            else if (!this.OpenDatabase(filePath, true))
            {
                result = false;
            }
            else if (!this.EnsureContentTable(true))
            {
                result = false;
            }
            else if (!this.ValidateContentTable(true))
            {
                result = false;
            }
            else
            {
                // Must run before any WriteTimeSeries call, so that GetNextDataId skips DataIDs
                // that Content already holds.
                this.LoadUsedDataIds();
                for (int i = 0; i < fileType.Fns.Count; i++)
                {
                    FunctionType functionType = fileType.Fns[i];
                    // Functions with a null location list are skipped instead of failing the save.
                    if (functionType.Locations != null)
                    {
                        for (int j = 0; j < functionType.Locations.Count; j++)
                        {
                            TimeSeriesType timeSeriesType = functionType.Locations[j];
                            this.WriteTimeSeries(timeSeriesType, functionType);
                        }
                    }
                }
                result = true;
            }
        }
        catch (Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
            result = false;
        }
        finally
        {
            // The connection is closed and cleared on success and on failure, so the next call
            // opens a fresh one.
            if (this.connection != null)
            {
                this.connection.Close();
                this.connection = null;
            }
        }
        return result;
    }

    /// <summary>
    /// Checks without changing anything: the file must exist, open as .mdb, contain Content and
    /// have the required columns. Every step passes false for interactive, so nothing is created
    /// and no message is shown for a failed check. Exceptions still open the error dialog.
    /// </summary>
    public bool IsValidDatabase(string filePath)
    {
        bool result;
        try
        {
            if (!File.Exists(filePath))
            {
                result = false;
            }
            else if (!this.OpenDatabase(filePath, false))
            {
                result = false;
            }
            else if (!this.EnsureContentTable(false))
            {
                result = false;
            }
            else
            {
                result = this.ValidateContentTable(false);
            }
        }
        catch (Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
            result = false;
        }
        finally
        {
            if (this.connection != null)
            {
                this.connection.Close();
            }
            this.connection = null;
        }
        return result;
    }

    /// <summary>
    /// Rebuilds the function and location tree of fileType from Content alone; no values are read
    /// here. LoadTimeSeries later fills each series on demand using the same four keys.
    /// </summary>
    public bool LoadFromDatabase(string filePath, FileType fileType)
    {
        bool result;
        try
        {
            if (!File.Exists(filePath))
            {
                result = false;
            }
            else if (!this.OpenDatabase(filePath, false))
            {
                result = false;
            }
            else if (!this.EnsureContentTable(false))
            {
                result = false;
            }
            else if (!this.ValidateContentTable(false))
            {
                result = false;
            }
            else
            {
                // Clearing happens only after the file has passed every check, so a failed open or
                // validation leaves the existing functions in place.
                fileType.Fns.Clear();
                // Column order here fixes the ItemArray positions that AddFunctionsFromTable
                // reads: 0 category, 1 function, 2 units, 3 location.
                string selectCommandText = string.Format("Select {0}, {1}, {2}, {3} from {4}", new object[]
                {
                    "Category",
                    "Function",
                    "Units",
                    "Location",
                    "Content"
                });
                OleDbDataAdapter oleDbDataAdapter = new OleDbDataAdapter(new OleDbCommand(selectCommandText, this.connection));
                DataTable dataTable = new DataTable();
                oleDbDataAdapter.Fill(dataTable);
                oleDbDataAdapter.Dispose();
                this.AddFunctionsFromTable(dataTable, fileType);
                result = true;
            }
        }
        catch (Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
            result = false;
        }
        finally
        {
            // Unlike the other entry points, this one also disposes the connection before clearing
            // the field.
            if (this.connection != null)
            {
                this.connection.Close();
                this.connection.Dispose();
                this.connection = null;
            }
        }
        return result;
    }

    /// <summary>
    /// Reads each row by position and lets GetOrAddFunction merge rows that share category,
    /// function and units into one function with several locations. The direct string casts throw
    /// on a null cell, and the catch in LoadFromDatabase then turns that into a failed load.
    /// </summary>
    private void AddFunctionsFromTable(DataTable dataTable, FileType fileType)
    {
        for (int i = 0; i < dataTable.Rows.Count; i++)
        {
            string category = (string)dataTable.Rows[i].ItemArray[0];
            string fnName = (string)dataTable.Rows[i].ItemArray[1];
            string dataUnits = (string)dataTable.Rows[i].ItemArray[2];
            string iD = (string)dataTable.Rows[i].ItemArray[3];
            FunctionType functionType = fileType.GetOrAddFunction(category, fnName, dataUnits);
            functionType.GetOrAddLocation(iD);
        }
    }

    /// <summary>
    /// OLE DB matches "?" placeholders by position, not by name, so the values must come in the
    /// same order as the placeholders in the command text. Each value is sent as text through
    /// Convert.ToString, which turns null into an empty string.
    /// </summary>
    private static void AddTextParameters(OleDbCommand command, params object[] values)
    {
        for (int i = 0; i < values.Length; i++)
        {
            command.Parameters.AddWithValue("?", Convert.ToString(values[i]));
        }
    }

    /// <summary>
    /// Opens its own connection from the file path of the series. It finds the DataID and table
    /// name that Content holds for the four keys of the series, then copies that table's rows,
    /// ordered by TS_Time, into Time and Value. It returns false when no Content row matches, and
    /// it writes errors only to the console.
    /// </summary>
    public static bool LoadTimeSeries(TimeSeriesType timeSeries)
    {
        OleDbConnection oleDbConnection = null;
        FormMain formMain = AppContext.MainForm;
        bool result;
        try
        {
            oleDbConnection = FormImport.OpenDatabase(timeSeries.Fn.TSFile.FilePath);
            if (oleDbConnection == null)
            {
                result = false;
            }
            else
            {
                string cmdText = string.Format("Select {0}, {1} From {2} WHERE {3} = ? AND {4} = ? AND {5} = ? AND {6} = ?", new object[]
                {
                    "DataID",
                    "TableName",
                    "Content",
                    "Category",
                    "Function",
                    "Units",
                    "Location"
                });
                OleDbCommand oleDbCommand = new OleDbCommand(cmdText, oleDbConnection);
                // Order matches the WHERE clause: category, function type, data units, then the
                // series ID as location.
                AddTextParameters(oleDbCommand, timeSeries.Fn.Category, timeSeries.Fn.Type, timeSeries.Fn.DataUnits, timeSeries.ID);
                OleDbDataReader oleDbDataReader = oleDbCommand.ExecuteReader();
                if (oleDbDataReader.Read())
                {
                    // DataID is created as a Jet NUMBER column, which is a double, so it is read
                    // as a double and truncated to int.
                    int num = (int)oleDbDataReader.GetDouble(0);
                    string @string = oleDbDataReader.GetString(1);
                    // The table name and DataID are put into the query text because identifiers
                    // cannot be parameters. ORDER BY {1} sorts by TS_Time, so Time comes out in
                    // ascending order.
                    OleDbDataAdapter oleDbDataAdapter = new OleDbDataAdapter(new OleDbCommand(string.Format("Select {0}, {1}, {2} From {3} WHERE {4} = {5} ORDER BY {1}", new object[]
                    {
                        "DataID",
                        "TS_Time",
                        "TS_Value",
                        @string,
                        "DataID",
                        num
                    }), oleDbConnection));
                    DataTable dataTable = new DataTable();
                    oleDbDataAdapter.Fill(dataTable);
                    int num2 = dataTable.Rows.Count;
                    // The arrays are sized to the row count before the loop writes into them by
                    // index.
                    timeSeries.ResizeData(num2);
                    if (formMain != null)
                    {
                        formMain.SetProgressBar(string.Format(Localizer2.GetLocalizedString("2790"), timeSeries.ID), num2);
                    }
                    // num2 becomes the number of rows in one percent. With 5000 rows it is 50, so
                    // Step runs each time num3 reaches 51. With fewer than 100 rows it is 0, so
                    // Step runs on every row.
                    num2 /= 100;
                    int num3 = 0;
                    for (int i = 0; i < dataTable.Rows.Count; i++)
                    {
                        DateTime dateTime = (DateTime)dataTable.Rows[i].ItemArray[1];
                        timeSeries.Time[i] = dateTime;
                        // Values are read as text. An empty cell or text that fails to parse
                        // becomes 0, and the load goes on.
                        string text = dataTable.Rows[i].ItemArray[2].ToString();
                        float value;
                        try
                        {
                            if (string.IsNullOrEmpty(text))
                            {
                                value = 0f;
                            }
                            else
                            {
                                value = Convert.ToSingle(text);
                            }
                        }
                        catch
                        {
                            value = 0f;
                        }
                        timeSeries.Value[i] = value;
                        num3++;
                        if (num3 > num2)
                        {
                            num3 = 0;
                            if (formMain != null)
                            {
                                formMain.Step(i);
                            }
                        }
                    }
                    // IsLoaded is set only after every row is copied. The connection is closed and
                    // set to null here, so the finally block does not close it again.
                    timeSeries.IsLoaded = true;
                    oleDbConnection.Close();
                    oleDbConnection = null;
                    if (formMain != null)
                    {
                        formMain.CloseBar();
                    }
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
            Console.Write(ex.ToString());
            result = false;
        }
        finally
        {
            if (oleDbConnection != null)
            {
                oleDbConnection.Close();
            }
        }
        return result;
    }

    /// <summary>
    /// Reloads the used-ID list from Content through the shared connection, so it must follow
    /// OpenDatabase. Each DataID is read as a double because of the NUMBER column type.
    /// </summary>
    private void LoadUsedDataIds()
    {
        this.usedDataIds.Clear();
        string text = string.Format("Select [{0}] from [{1}]", "DataID", "Content");
        OleDbCommand oleDbCommand = new OleDbCommand(text, this.connection);
        OleDbDataReader oleDbDataReader = oleDbCommand.ExecuteReader();
        while (oleDbDataReader.Read())
        {
            int item = (int)oleDbDataReader.GetDouble(0);
            this.usedDataIds.Add(item);
        }
    }

    /// <summary>
    /// Finds or creates the Content row for the series and makes sure its data table exists with
    /// the three required columns. It then replaces the rows for that DataID within the time span
    /// of the series. Points stored outside that span are kept. Each failed step returns without
    /// writing.
    /// </summary>
    internal void WriteTimeSeries(TimeSeriesType timeSeries, FunctionType function)
    {
        int num;
        string tableName;
        if (!this.TryGetDataEntry(timeSeries, function, out num, out tableName))
        {
            return;
        }
        // Only Time is checked for emptiness. Value is indexed with the same positions, so it must
        // be at least as long as Time.
        if (timeSeries.Time == null || timeSeries.Value == null || timeSeries.Time.Length == 0)
        {
            return;
        }
        if (!this.EnsureDataTable(tableName))
        {
            return;
        }
        if (!this.ValidateDataTable(tableName))
        {
            return;
        }
        // The span is taken from the first and last elements, so it covers the whole series only
        // when Time is in ascending order.
        DateTime dateTime = timeSeries.Time[0];
        DateTime dateTime2 = timeSeries.Time[timeSeries.Time.Length - 1];
        // Dates go in as Access #...# literals through FormatAccessDate. DataID is inserted as a
        // plain number.
        string text = string.Format("DELETE FROM [{0}] WHERE [{1}] = {2} AND [{3}] BETWEEN #{4}# AND #{5}#", new object[]
        {
            tableName,
            "DataID",
            num,
            "TS_Time",
            AccessDatabase.FormatAccessDate(dateTime),
            AccessDatabase.FormatAccessDate(dateTime2)
        });
        OleDbCommand oleDbCommand = new OleDbCommand(text, this.connection);
        oleDbCommand.ExecuteNonQuery();
        // The progress bar is shown only for series of more than 1000 points. num3 then becomes
        // the step interval: 2000 points give 20, so Step runs every 21 inserts.
        bool flag = timeSeries.Time.Length > 1000;
        int num2 = 0;
        int num3 = timeSeries.Time.Length;
        if (flag)
        {
            this.formMain.SetProgressBar(string.Format(Localizer2.GetLocalizedString("2871"), timeSeries.ID), num3);
            num3 /= 100;
        }
        for (int i = 0; i < timeSeries.Time.Length; i++)
        {
            DateTime dateTime3 = timeSeries.Time[i];
            float value = timeSeries.Value[i];
            // One INSERT runs per point, reusing the command with new text. DataID and the value
            // are quoted and left to Access to convert to the column type. The float is formatted
            // with the current culture.
            text = string.Format("INSERT INTO [{0}] ([{1}], [{2}],[{3}]) ", new object[]
            {
                tableName,
                "DataID",
                "TS_Time",
                "TS_Value"
            }) + string.Format("VALUES ('{0}', #{1}#, '{2}')", num, AccessDatabase.FormatAccessDate(dateTime3), value);
            oleDbCommand.CommandText = text;
            oleDbCommand.ExecuteNonQuery();
            if (flag)
            {
                num2++;
                if (num2 > num3)
                {
                    num2 = 0;
                    this.formMain.Step(i);
                }
            }
        }
        if (flag)
        {
            this.formMain.CloseBar();
        }
    }

    /// <summary>
    /// Moves nextDataId up past every ID already used and records the one it returns. With used IDs
    /// {1, 2, 4} and nextDataId 1, it returns 3. The next call returns 5, because 3 has been
    /// recorded and 4 was already in use.
    /// </summary>
    private int GetNextDataId()
    {
        while (this.usedDataIds.Contains(this.nextDataId))
        {
            this.nextDataId++;
        }
        this.usedDataIds.Add(this.nextDataId);
        return this.nextDataId;
    }

    /// <summary>
    /// Looks up the Content row for the series keys. If none exists, it allocates a DataID, inserts
    /// a row that points at the default Data table, and reads the row back so that both outputs
    /// come from Content. Tables named in existing rows are used as they stand. Exceptions show a
    /// dialog and return false.
    /// </summary>
    private bool TryGetDataEntry(TimeSeriesType timeSeries, FunctionType function, out int dataId, out string tableName)
    {
        dataId = 0;
        tableName = null;
        bool result;
        try
        {
            string text = string.Format("Select [{0}], [{1}] from [{2}] WHERE [{3}] = ? AND [{4}] = ? AND [{5}] = ? AND [{6}] = ?", new object[]
            {
                "DataID",
                "TableName",
                "Content",
                "Category",
                "Function",
                "Units",
                "Location"
            });
            OleDbCommand oleDbCommand = new OleDbCommand(text, this.connection);
            AddTextParameters(oleDbCommand, function.Category, function.Type, function.DataUnits, timeSeries.ID);
            OleDbDataReader oleDbDataReader = oleDbCommand.ExecuteReader();
            if (oleDbDataReader.Read())
            {
                dataId = (int)oleDbDataReader.GetDouble(0);
                tableName = oleDbDataReader.GetString(1);
            }
            else
            {
                // No matching row, so the new ID comes from the allocator, which skips IDs already
                // in the file.
                dataId = this.GetNextDataId();
                string insertCommandText = string.Format("INSERT INTO [{0}] ([{1}], [{2}], [{3}], [{4}], [{5}], [{6}]) ", new object[]
                {
                    "Content",
                    "DataID",
                    "Category",
                    "Function",
                    "Units",
                    "Location",
                    "TableName"
                }) + "VALUES (?, ?, ?, ?, ?, ?)";
                OleDbCommand oleDbCommand2 = new OleDbCommand(insertCommandText, this.connection);
                oleDbCommand2.Parameters.AddWithValue("?", dataId);
                // DataID is bound first as a number, and the five text values follow in the order
                // of the column list. New rows always name the default Data table.
                AddTextParameters(oleDbCommand2, function.Category, function.Type, function.DataUnits, timeSeries.ID, "Data");
                oleDbCommand2.ExecuteNonQuery();
                // The first reader is closed before the same keys are queried again.
                oleDbDataReader.Close();
                oleDbCommand = new OleDbCommand(text, this.connection);
                AddTextParameters(oleDbCommand, function.Category, function.Type, function.DataUnits, timeSeries.ID);
                oleDbDataReader = oleDbCommand.ExecuteReader();
                // If the inserted row cannot be read back, the method reports failure and
                // WriteTimeSeries skips this series.
                if (!oleDbDataReader.Read())
                {
                    return false;
                }
                dataId = (int)oleDbDataReader.GetDouble(0);
                tableName = oleDbDataReader.GetString(1);
            }
            oleDbDataReader.Close();
            result = true;
        }
        catch (Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
            result = false;
        }
        return result;
    }

    /// <summary>
    /// Accepts only a non-empty path whose extension is .mdb, compared trimmed and without regard
    /// to case. A missing file is created only when interactive is true, and its Content table is
    /// then created at once. Non-interactive callers never create anything.
    /// </summary>
    private bool OpenDatabase(string filePath, bool interactive)
    {
        if (string.IsNullOrEmpty(filePath))
        {
            if (interactive)
            {
                FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("2872"), MessageBoxIcon.Hand);
            }
            return false;
        }
        if (!AppHelpers.EqualsIgnoreCaseTrimmed(Path.GetExtension(filePath), ".mdb"))
        {
            if (interactive)
            {
                FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("2872"), MessageBoxIcon.Hand);
            }
            return false;
        }
        if (!File.Exists(filePath))
        {
            if (!interactive)
            {
                return false;
            }
            try
            {
                // Errors from creating the file are ignored here. A failed creation then shows up
                // as a null connection or as CreateContentTable returning false.
                AppHelpers.EnsureDatabaseFile(filePath);
            }
            catch
            {
            }
            this.connection = FormImport.OpenDatabaseFile(filePath);
            if (!this.CreateContentTable())
            {
                return false;
            }
        }
        else
        {
            this.connection = FormImport.OpenDatabaseFile(filePath);
        }
        if (this.connection == null)
        {
            return false;
        }
        // The path is recorded only after a connection exists, for use in later messages.
        this.databasePath = filePath;
        return true;
    }

    /// <summary>
    /// Rebuilds tableNames from the schema and looks for Content without regard to case. If Content
    /// is missing and interactive is true, the method creates it and calls itself once to rescan.
    /// That second pass finds the new table and returns true. In non-interactive mode a missing
    /// table returns false.
    /// </summary>
    private bool EnsureContentTable(bool interactive)
    {
        this.tableNames = new List<string>();
        bool result;
        try
        {
            if (this.connection == null)
            {
                if (interactive)
                {
                    FormMessage.ShowTextWithIcon(string.Format("Unable to open database:\r\n\r\n {0}.", this.databasePath), MessageBoxIcon.Hand);
                }
                result = false;
            }
            else
            {
                // The restriction values map to catalog, schema, table name and type. "TABLE"
                // limits the list to user tables, so system tables and views are excluded. Column
                // 2 of each row is the table name.
                DataTable oleDbSchemaTable = this.connection.GetOleDbSchemaTable(OleDbSchemaGuid.Tables, new object[]
                {
                    null,
                    null,
                    null,
                    "TABLE"
                });
                for (int i = 0; i < oleDbSchemaTable.Rows.Count; i++)
                {
                    this.tableNames.Add(oleDbSchemaTable.Rows[i].ItemArray.GetValue(2).ToString());
                }
                int num = 0;
                while (num < this.tableNames.Count && !AppHelpers.EqualsIgnoreCaseTrimmed(this.tableNames[num], "Content"))
                {
                    num++;
                }
                if (num >= this.tableNames.Count)
                {
                    // interactive is tested first, so CreateContentTable never runs in
                    // non-interactive mode.
                    if (interactive && this.CreateContentTable())
                    {
                        result = this.EnsureContentTable(interactive);
                    }
                    else
                    {
                        result = false;
                    }
                }
                else
                {
                    result = true;
                }
            }
        }
        catch (Exception ex)
        {
            if (interactive)
            {
                FormMessage.ShowTextWithIcon(AppHelpers.GetExceptionDetails(ex), MessageBoxIcon.Hand);
            }
            result = false;
        }
        return result;
    }

    /// <summary>
    /// Creates Content with DataID as the primary key, so the database rejects a duplicate ID on
    /// insert. Errors are always shown in a dialog, whatever mode the caller is in.
    /// </summary>
    private bool CreateContentTable()
    {
        try
        {
            if (this.connection == null)
            {
                return false;
            }
            string cmdText = string.Format("Create Table {0} (DataID NUMBER, Category TEXT(55), Function TEXT(255), Units TEXT(20), Location TEXT(255), TableName TEXT(55), TimeStep Integer, Precede YesNo,  PRIMARY KEY (DataID))", "Content");
            OleDbCommand oleDbCommand = new OleDbCommand(cmdText, this.connection);
            oleDbCommand.ExecuteNonQuery();
            return true;
        }
        catch (Exception ex)
        {
            FormMessage.ShowTextWithIcon(AppHelpers.GetExceptionDetails(ex), MessageBoxIcon.Hand);
        }
        return false;
    }

    /// <summary>
    /// Takes the column names from the field list of a Select * reader and checks only that the
    /// required names are present, without regard to case. Column types are not checked, and extra
    /// columns are allowed.
    /// </summary>
    private bool ValidateContentTable(bool interactive)
    {
        Dictionary<string, string> dictionary = new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase);
        bool result;
        try
        {
            if (this.connection == null)
            {
                result = false;
            }
            else
            {
                OleDbCommand oleDbCommand = new OleDbCommand("Select * from [Content]", this.connection);
                OleDbDataReader oleDbDataReader = oleDbCommand.ExecuteReader();
                for (int i = 0; i < oleDbDataReader.FieldCount; i++)
                {
                    dictionary.Add(oleDbDataReader.GetName(i), "");
                }
                oleDbDataReader.Close();
                result = true;
                // The check stops at the first missing column. The message appears only in
                // interactive mode.
                for (int j = 0; j < MdbTimeSeriesStore.RequiredContentColumns.Length; j++)
                {
                    if (!dictionary.ContainsKey(MdbTimeSeriesStore.RequiredContentColumns[j]))
                    {
                        result = false;
                        break;
                    }
                }
                if (!result && interactive)
                {
                    FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("2873"), MessageBoxIcon.Hand);
                }
            }
        }
        catch (Exception ex)
        {
            if (interactive)
            {
                AppHelpers.ShowErrorDialog(ex, null);
            }
            result = false;
        }
        return result;
    }

    /// <summary>
    /// Depends on tableNames as filled by EnsureContentTable during the same open. A name that
    /// matches, trimmed and without regard to case, counts as existing. Otherwise the table is
    /// created.
    /// </summary>
    private bool EnsureDataTable(string tableName)
    {
        bool result;
        try
        {
            int i = 0;
            while (i < this.tableNames.Count && !AppHelpers.EqualsIgnoreCaseTrimmed(this.tableNames[i], tableName))
            {
                i++;
            }
            if (i >= this.tableNames.Count)
            {
                result = this.CreateDataTable(tableName);
            }
            else
            {
                result = true;
            }
        }
        catch (Exception ex)
        {
            FormMessage.ShowTextWithIcon(AppHelpers.GetExceptionDetails(ex), MessageBoxIcon.Hand);
            result = false;
        }
        return result;
    }

    /// <summary>
    /// Creates a data table with DataID, TS_Time and TS_Value and no key. The name is added to
    /// tableNames so later series in the same save see that it exists.
    /// </summary>
    private bool CreateDataTable(string tableName)
    {
        bool result;
        try
        {
            if (this.connection == null)
            {
                result = false;
            }
            else
            {
                string cmdText = string.Format("Create Table {0} ({1} NUMBER,  {2} DateTime, {3} Number)", new object[]
                {
                    tableName,
                    "DataID",
                    "TS_Time",
                    "TS_Value"
                });
                OleDbCommand oleDbCommand = new OleDbCommand(cmdText, this.connection);
                oleDbCommand.ExecuteNonQuery();
                this.tableNames.Add(tableName);
                result = true;
            }
        }
        catch (Exception ex)
        {
            FormMessage.ShowTextWithIcon(AppHelpers.GetExceptionDetails(ex), MessageBoxIcon.Hand);
            result = false;
        }
        return result;
    }

    /// <summary>
    /// Requires DataID, TS_Time and TS_Value without regard to case. If one is missing,
    /// WriteTimeSeries skips the series without any message.
    /// </summary>
    private bool ValidateDataTable(string tableName)
    {
        Dictionary<string, string> dictionary = new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase);
        bool result;
        try
        {
            if (this.connection == null)
            {
                result = false;
            }
            else
            {
                OleDbCommand oleDbCommand = new OleDbCommand("Select * from [" + tableName + "]", this.connection);
                OleDbDataReader oleDbDataReader = oleDbCommand.ExecuteReader();
                for (int i = 0; i < oleDbDataReader.FieldCount; i++)
                {
                    dictionary.Add(oleDbDataReader.GetName(i), "");
                }
                oleDbDataReader.Close();
                if (!dictionary.ContainsKey("DataID"))
                {
                    result = false;
                }
                else if (!dictionary.ContainsKey("TS_Time"))
                {
                    result = false;
                }
                else
                {
                    if (dictionary.ContainsKey("TS_Value"))
                    {
                        return true;
                    }
                    result = false;
                }
            }
        }
        catch (Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
            result = false;
        }
        return result;
    }

    /// <summary>
    /// Closes the shared connection for callers that leave it open. A second call does nothing
    /// because the field is null.
    /// </summary>
    public void CloseConnection()
    {
        try
        {
            if (this.connection != null)
            {
                this.connection.Close();
                this.connection = null;
            }
        }
        catch (Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
        }
    }

    /// <summary>
    /// Makes sure every entry in RadarDataManager.ProductMetrics has a Content row. Code, Name,
    /// Path and Description are matched against Category, Function, Units and Location, trimmed and
    /// without regard to case. A missing entry gets a new DataID and a row pointing at the Data
    /// table.
    /// </summary>
    public bool SeedUnitDefinitions(string filePath)
    {
        bool result;
        try
        {
            if (!this.OpenDatabase(filePath, true))
            {
                result = false;
            }
            else if (!this.EnsureContentTable(true))
            {
                result = false;
            }
            else if (!this.ValidateContentTable(true))
            {
                result = false;
            }
            else
            {
                this.LoadUsedDataIds();
                string selectCommandText = string.Format("Select {0}, {1}, {2}, {3} from {4}", new object[]
                {
                    "Category",
                    "Function",
                    "Units",
                    "Location",
                    "Content"
                });
                OleDbDataAdapter oleDbDataAdapter = new OleDbDataAdapter(selectCommandText, this.connection);
                DataTable dataTable = new DataTable();
                // The table is filled once before the loop, so entries are matched only against
                // rows that existed before seeding began.
                oleDbDataAdapter.Fill(dataTable);
                for (int i = 0; i < RadarDataManager.ProductMetrics.Length; i++)
                {
                    int j;
                    // The inner loop ends with j equal to the row count only when no row matched
                    // all four fields, and that is the test below.
                    for (j = 0; j < dataTable.Rows.Count; j++)
                    {
                        string code = (string)dataTable.Rows[j].ItemArray[0];
                        string name = (string)dataTable.Rows[j].ItemArray[1];
                        string path = (string)dataTable.Rows[j].ItemArray[2];
                        string description = (string)dataTable.Rows[j].ItemArray[3];
                        if (AppHelpers.EqualsIgnoreCaseTrimmed(code, RadarDataManager.ProductMetrics[i].Code) && AppHelpers.EqualsIgnoreCaseTrimmed(name, RadarDataManager.ProductMetrics[i].Name) && AppHelpers.EqualsIgnoreCaseTrimmed(path, RadarDataManager.ProductMetrics[i].Path) && AppHelpers.EqualsIgnoreCaseTrimmed(description, RadarDataManager.ProductMetrics[i].Description))
                        {
                            break;
                        }
                    }
                    if (j >= dataTable.Rows.Count)
                    {
                        int value = this.GetNextDataId();
                        string insertCommandText = string.Format("INSERT INTO [{0}] ([{1}], [{2}], [{3}], [{4}], [{5}], [{6}]) ", new object[]
                        {
                            "Content",
                            "DataID",
                            "Category",
                            "Function",
                            "Units",
                            "Location",
                            "TableName"
                        }) + "VALUES (?, ?, ?, ?, ?, ?)";
                        OleDbCommand oleDbCommand = new OleDbCommand(insertCommandText, this.connection);
                        // The numeric DataID comes first, then the four metric strings and the
                        // table name, in the order of the column list.
                        oleDbCommand.Parameters.AddWithValue("?", value);
                        AddTextParameters(oleDbCommand, RadarDataManager.ProductMetrics[i].Code, RadarDataManager.ProductMetrics[i].Name, RadarDataManager.ProductMetrics[i].Path, RadarDataManager.ProductMetrics[i].Description, "Data");
                        oleDbCommand.ExecuteNonQuery();
                    }
                }
                result = true;
            }
        }
        catch (Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
            result = false;
        }
        return result;
    }

    /// <summary>
    /// 检测 mdb 格式的时间序列数据文件是否包含可导入的降雨、流量、水深或流速数据
    /// </summary>
    public bool IsImportableMdb(string filePath)
    {
        // Records which value columns the sensor layout offers, for ImportFromMdb to use next.
        // Rain is optional and comes from EntityAsynchData. EntityDiscreteData is required, and
        // the file is importable only when at least one of the four columns was found.
        OleDbConnection oleDbConnection = null;
        Dictionary<string, int> dictionary = new Dictionary<string, int>(StringComparer.InvariantCultureIgnoreCase);
        // All four indexes are reset first, so a failed check leaves no columns from an earlier
        // file.
        this.rainColumnIndex = -1;
        this.velocityColumnIndex = -1;
        this.depthColumnIndex = -1;
        this.flowColumnIndex = -1;
        bool result;
        try
        {
            if (string.IsNullOrEmpty(filePath))
            {
                result = false;
            }
            else if (!AppHelpers.EqualsIgnoreCaseTrimmed(Path.GetExtension(filePath), ".mdb"))
            {
                result = false;
            }
            else if (!File.Exists(filePath))
            {
                result = false;
            }
            else
            {
                oleDbConnection = FormImport.OpenDatabase(filePath);
                if (oleDbConnection == null)
                {
                    result = false;
                }
                else
                {
                    DataTable oleDbSchemaTable = oleDbConnection.GetOleDbSchemaTable(OleDbSchemaGuid.Tables, new object[]
                    {
                        null,
                        null,
                        null,
                        "TABLE"
                    });
                    List<string> list = new List<string>();
                    for (int i = 0; i < oleDbSchemaTable.Rows.Count; i++)
                    {
                        list.Add(oleDbSchemaTable.Rows[i].ItemArray.GetValue(2).ToString());
                    }
                    int tableIndex = 0;
                    while (tableIndex < list.Count && !AppHelpers.EqualsIgnoreCaseTrimmed(list[tableIndex], "EntityAsynchData"))
                    {
                        tableIndex++;
                    }
                    // The asynchronous table is optional. The rain index is set only when MPID,
                    // DateTime, Rain and RainFlag all exist.
                    if (tableIndex < list.Count)
                    {
                        OleDbCommand oleDbCommand = new OleDbCommand("Select * from [EntityAsynchData]", oleDbConnection);
                        OleDbDataReader oleDbDataReader = oleDbCommand.ExecuteReader();
                        for (int i = 0; i < oleDbDataReader.FieldCount; i++)
                        {
                            string name = oleDbDataReader.GetName(i);
                            dictionary.Add(name, i);
                        }
                        //此处索引采用从 0 开始的模式
                        if (dictionary.ContainsKey("MPID") && dictionary.ContainsKey("DateTime") && dictionary.ContainsKey("Rain") && dictionary.ContainsKey("RainFlag"))
                        {
                            dictionary.TryGetValue("Rain", out this.rainColumnIndex);
                        }
                        oleDbDataReader.Close();
                    }
                    tableIndex = 0;
                    while (tableIndex < list.Count && !AppHelpers.EqualsIgnoreCaseTrimmed(list[tableIndex], "EntityDiscreteData"))
                    {
                        tableIndex++;
                    }
                    // Without the discrete table the file is rejected, even if a rain column was
                    // found.
                    if (tableIndex >= list.Count)
                    {
                        result = false;
                    }
                    else
                    {
                        OleDbCommand oleDbCommand2 = new OleDbCommand("Select * from [EntityDiscreteData]", oleDbConnection);
                        OleDbDataReader oleDbDataReader2 = oleDbCommand2.ExecuteReader();
                        // The same dictionary is reused, so the column names of the first table
                        // are removed before the second table is read.
                        dictionary.Clear();
                        for (int i = 0; i < oleDbDataReader2.FieldCount; i++)
                        {
                            string name2 = oleDbDataReader2.GetName(i);
                            dictionary.Add(name2, i);
                        }
                        oleDbDataReader2.Close();
                        // MPID and DateTime are required. Each value column counts only together
                        // with its Flag column.
                        if (dictionary.ContainsKey("MPID") && dictionary.ContainsKey("DateTime"))
                        {
                            if (dictionary.ContainsKey("QFinal") && dictionary.ContainsKey("QFinalFlag"))
                            {
                                dictionary.TryGetValue("QFinal", out this.flowColumnIndex);
                            }
                            if (dictionary.ContainsKey("DFinal") && dictionary.ContainsKey("DFinalFlag"))
                            {
                                dictionary.TryGetValue("DFinal", out this.depthColumnIndex);
                            }
                            if (dictionary.ContainsKey("VFinal") && dictionary.ContainsKey("VFinalFlag"))
                            {
                                dictionary.TryGetValue("VFinal", out this.velocityColumnIndex);
                            }
                            // The file is rejected only when all four indexes are still -1.
                            if (this.flowColumnIndex < 0 && this.depthColumnIndex < 0 && this.velocityColumnIndex < 0 && this.rainColumnIndex < 0)
                            {
                                result = false;
                            }
                            else
                            {
                                // Closed and set to null on the success path, so the finally block
                                // closes only connections that are still open.
                                oleDbConnection.Close();
                                oleDbConnection = null;
                                result = true;
                            }
                        }
                        else
                        {
                            result = false;
                        }
                    }
                }
            }
        }
        catch (Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
            result = false;
        }
        finally
        {
            if (oleDbConnection != null)
            {
                oleDbConnection.Close();
            }
        }
        return result;
    }

    /// <summary>
    /// Opens its own connection and reads the time, value and flag of one sensor, ordered by time.
    /// It skips rows with a missing or unparseable value and rows with certain flag bits set. It
    /// then scales the values by the function factor and stores them only if at least one row was
    /// kept.
    /// </summary>
    public static void LoadSensorData(TimeSeriesType timeSeries)
    {
        OleDbConnection oleDbConnection = null;
        try
        {
            oleDbConnection = FormImport.OpenDatabase(timeSeries.Fn.TSFile.FilePath);
            if (oleDbConnection == null)
            {
                return;
            }
            // Placeholder {5} is the flag column, named as the field name plus "Flag". SensorName
            // is placed in the query without quotes, so it is compared to MPID as a numeric
            // literal.
            string selectCommandText = string.Format("Select [{0}], [{1}], [{5}] From [{2}] Where [{3}]={4} Order by [{0}] ASC", new object[]
            {
                "DateTime",
                timeSeries.Fn.FieldName,
                timeSeries.Fn.TableName,
                "MPID",
                timeSeries.SensorName,
                timeSeries.Fn.FieldName + "Flag"
            });
            OleDbDataAdapter oleDbDataAdapter = new OleDbDataAdapter(selectCommandText, oleDbConnection);
            DataTable dataTable = new DataTable();
            oleDbDataAdapter.Fill(dataTable);
            if (dataTable.Rows.Count > 0)
            {
                ProgressCounter progress = new ProgressCounter(string.Format(Localizer2.GetLocalizedString("2790"), timeSeries.ID), dataTable.Rows.Count, false);
                List<DateTime> times = new List<DateTime>();
                List<float> values = new List<float>();
                for (int i = 0; i < dataTable.Rows.Count; i++)
                {
                    DateTime time = (DateTime)dataTable.Rows[i].ItemArray[0];
                    int flags;
                    float value;
                    // ItemArray[1] holds the value and ItemArray[2] the flag, following the column
                    // order of the query.
                    if (MdbTimeSeriesStore.TryParseValue(dataTable.Rows[i].ItemArray[1], out value, dataTable.Rows[i].ItemArray[2], out flags))
                    {
                        // Rows with bit 15 (32768) or bit 13 (8192) set are dropped. A flag of
                        // 40960 has both bits set and is skipped, while a flag of 1 is kept.
                        if ((flags & 32768) != 0 || (flags & 8192) != 0)
                        {
                            continue;
                        }
                        times.Add(time);
                        values.Add(value);
                    }
                    // Rows dropped by flag skip this increment because of the continue. Rows that
                    // fail to parse are still counted.
                    progress.Increment(0);
                }
                // Only a positive factor other than 1 scales the values. With a factor of 0.3048,
                // 10 becomes 3.048. A factor of 0 or below leaves the values as read.
                if (timeSeries.Fn.Factor > 0f && timeSeries.Fn.Factor != 1f)
                {
                    for (int i = 0; i < values.Count; i++)
                    {
                        List<float> list3 = values;
                        int index = i;
                        list3[index] *= timeSeries.Fn.Factor;
                    }
                }
                // If no row was kept, the series data is left as it was.
                if (times.Count > 0)
                {
                    timeSeries.SetData(times, values, true);
                }
                progress.Finish();
            }
        }
        catch (Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
        }
        finally
        {
            if (oleDbConnection != null)
            {
                oleDbConnection.Close();
            }
        }
    }

    /// <summary>
    /// Lists the distinct MPIDs that have a non-null value in fieldName, and creates or finds a
    /// function with an empty category. It records the table and field on that function for
    /// LoadSensorData. Each MPID becomes a location marked as not loaded, so its values are read
    /// only on demand.
    /// </summary>
    private void AddSensorFunctions(OleDbConnection sourceConnection, string tableName, string fieldName, Dictionary<string, MdbTimeSeriesStore.UnitInfo> unitInfos, Dictionary<string, string> locationNames, FileType fileType, string functionName)
    {
        List<string> list = new List<string>();
        OleDbDataAdapter oleDbDataAdapter = new OleDbDataAdapter(string.Format("Select DISTINCT [{0}] From [{1}] Where [{2}] IS NOT NULL", "MPID", tableName, fieldName), sourceConnection);
        DataTable dataTable = new DataTable();
        oleDbDataAdapter.Fill(dataTable);

        for (int i = 0; i < dataTable.Rows.Count; i++)
        {
            string text = dataTable.Rows[i].ItemArray[0].ToString();
            if (!string.IsNullOrEmpty(text))
            {
                list.Add(text);
            }
        }
        dataTable.Dispose();
        oleDbDataAdapter.Dispose();
        if (list.Count != 0)
        {
            // The default starts with factor 1, so a field with no unit info is not scaled, and
            // its units stay null.
            MdbTimeSeriesStore.UnitInfo unitInfo = default(MdbTimeSeriesStore.UnitInfo);
            unitInfo.Factor = 1f;
            if (unitInfos.ContainsKey(fieldName))
            {
                unitInfos.TryGetValue(fieldName, out unitInfo);
            }
            FunctionType functionType = fileType.GetOrAddFunction(string.Empty, functionName, unitInfo.Units);
            functionType.Factor = unitInfo.Factor;
            // LoadSensorData builds its query from these two values.
            functionType.TableName = tableName;
            functionType.FieldName = fieldName;

            for (int i = 0; i < list.Count; i++)
            {
                string text2 = list[i];
                string value;
                // The display name comes from LoadLocationNames. An MPID with no entry there falls
                // back to its own text.
                if (locationNames.ContainsKey(text2))
                {
                    locationNames.TryGetValue(text2, out value);
                }
                else
                {
                    value = text2;
                }
                TimeSeriesType timeSeriesType = functionType.GetOrAddLocation(value);
                // The raw MPID stays on the series, because LoadSensorData filters by it even when
                // the display name is different.
                timeSeriesType.SensorName = text2;
                timeSeriesType.IsLoaded = false;
            }
            list.Clear();
        }
    }

    /// <summary>
    /// Builds functions and locations from a sensor-layout file, using the column indexes that
    /// IsImportableMdb left on this instance, so that method must run first. Values are not read
    /// here. The progress bar runs six steps: location names, unit info, then rain, flow, depth and
    /// velocity.
    /// </summary>
    public bool ImportFromMdb(string filePath, FileType fileType)
    {
        OleDbConnection oleDbConnection = null;

        try
        {
            AppHelpers.ShowWaitCursor();
            oleDbConnection = FormImport.OpenDatabase(filePath);
            if (oleDbConnection == null)
            {
                return false;
            }
            else
            {
                if (this.formMain != null)
                {
                    this.formMain.SetProgressBar(string.Format(Localizer2.GetLocalizedString("2791"), Path.GetFileName(filePath)), 6);
                }
                // Location names and unit info are loaded once and shared by every
                // AddSensorFunctions call below.
                Dictionary<string, string> dictionary = this.LoadLocationNames(oleDbConnection);
                if (this.formMain != null)
                {
                    this.formMain.SetRange(1, 1);
                }
                Dictionary<string, MdbTimeSeriesStore.UnitInfo> dictionary2 = this.LoadUnitInfos(oleDbConnection, this.flowColumnIndex, this.depthColumnIndex, this.velocityColumnIndex, this.rainColumnIndex);
                if (this.formMain != null)
                {
                    this.formMain.SetRange(2, 1);
                }
                // Only an index above zero counts as present here.
                if (this.rainColumnIndex > 0)
                {
                    this.AddSensorFunctions(oleDbConnection, "EntityAsynchData", "Rain", dictionary2, dictionary, fileType, Localizer2.GetLocalizedString("2179"));
                }
                if (this.formMain != null)
                {
                    this.formMain.SetRange(3, 1);
                }
                if (this.flowColumnIndex > 0)
                {
                    this.AddSensorFunctions(oleDbConnection, "EntityDiscreteData", "QFinal", dictionary2, dictionary, fileType, Localizer2.GetLocalizedString("905"));
                }
                if (this.formMain != null)
                {
                    this.formMain.SetRange(4, 1);
                }
                if (this.depthColumnIndex > 0)
                {
                    this.AddSensorFunctions(oleDbConnection, "EntityDiscreteData", "DFinal", dictionary2, dictionary, fileType, Localizer2.GetLocalizedString("458"));
                }
                if (this.formMain != null)
                {
                    this.formMain.SetRange(5, 1);
                }
                if (this.velocityColumnIndex > 0)
                {
                    this.AddSensorFunctions(oleDbConnection, "EntityDiscreteData", "VFinal", dictionary2, dictionary, fileType, Localizer2.GetLocalizedString("906"));
                }
                if (this.formMain != null)
                {
                    this.formMain.SetRange(6, 1);
                }
                if (this.formMain != null)
                {
                    this.formMain.CloseBar();
                }
                return true;
            }
        }
        catch (Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
        }
        finally
        {
            if (oleDbConnection != null)
            {
                oleDbConnection.Close();
            }
            // CloseBar runs here as well, so the bar also closes when an exception stops the
            // import part way through.
            if (this.formMain != null)
            {
                this.formMain.CloseBar();
            }
            AppHelpers.ResetCursor();
        }
        return false;
    }

    /// <summary>
    /// Returns false when the value is null, empty or does not parse, using the current culture.
    /// DBNull converts to an empty string, so database nulls count as empty. A flag that is empty
    /// or fails to convert becomes 0 and does not reject the value: "12.5" with an empty flag gives
    /// true, 12.5 and 0.
    /// </summary>
    private static bool TryParseValue(object valueObject, out float value, object flagObject, out int flags)
    {
        flags = 0;
        value = 0f;
        try
        {
            if (valueObject == null)
            {
                return false;
            }
            string text = valueObject.ToString();
            if (text.Length == 0)
            {
                return false;
            }
            float result = Convert.ToSingle(text);
            value = result;
            if (flagObject != null)
            {
                try
                {
                    text = flagObject.ToString();
                    if (text.Length == 0)
                    {
                        flags = 0;
                    }
                    else
                    {
                        flags = Convert.ToInt32(flagObject);
                    }
                }
                catch
                {
                    flags = 0;
                }
            }
            return true;
        }
        catch
        {
            value = 0f;
        }
        return false;
    }

    /// <summary>
    /// Looks up unit info once for each column that counts as present, keyed by field name without
    /// regard to case. A field whose lookup fails has no entry, so AddSensorFunctions falls back to
    /// its default.
    /// </summary>
    private Dictionary<string, MdbTimeSeriesStore.UnitInfo> LoadUnitInfos(OleDbConnection sourceConnection, int flowIndex, int depthIndex, int velocityIndex, int rainIndex)
    {
        Dictionary<string, MdbTimeSeriesStore.UnitInfo> dictionary = new Dictionary<string, MdbTimeSeriesStore.UnitInfo>(StringComparer.InvariantCultureIgnoreCase);
        MdbTimeSeriesStore.UnitInfo value;
        if (flowIndex > 0 && this.TryGetUnitInfo(sourceConnection, "EntityDiscreteData", "QFinal", out value))
        {
            dictionary.Add("QFinal", value);
        }
        if (depthIndex > 0 && this.TryGetUnitInfo(sourceConnection, "EntityDiscreteData", "DFinal", out value))
        {
            dictionary.Add("DFinal", value);
        }
        if (velocityIndex > 0 && this.TryGetUnitInfo(sourceConnection, "EntityDiscreteData", "VFinal", out value))
        {
            dictionary.Add("VFinal", value);
        }
        if (rainIndex > 0 && this.TryGetUnitInfo(sourceConnection, "EntityAsynchData", "Rain", out value))
        {
            dictionary.Add("Rain", value);
        }
        return dictionary;
    }

    /// <summary>
    /// 从别的数据库中读取但单位和单位转换系数
    /// </summary>
    private bool TryGetUnitInfo(OleDbConnection sourceConnection, string tableName, string fieldName, out MdbTimeSeriesStore.UnitInfo unitInfo)
    {
        // Looks up units in two steps. EntityParameters gives a UnitIndex for the upper-cased
        // field name and the table, so "QFinal" is looked up as "QFINAL". Units then gives the
        // title and the conversion factor for that index. The lookup succeeds only when the title
        // is non-empty, and errors go to the console.
        unitInfo = default(MdbTimeSeriesStore.UnitInfo);
        try
        {
            string text = "Select [UnitIndex] from [EntityParameters] Where [Entity]='" + fieldName.ToUpper() + "' AND [TableName]='" + tableName + "'";
            OleDbCommand oleDbCommand = new OleDbCommand(text, sourceConnection);
            OleDbDataReader oleDbDataReader = oleDbCommand.ExecuteReader();
            // -1 means that EntityParameters had no row. Only the first matching row is used.
            int num = -1;
            if (oleDbDataReader.Read())
            {
                num = oleDbDataReader.GetInt32(0);
            }
            oleDbDataReader.Close();
            if (num >= 0)
            {
                text = "Select [MediumTitle], [Factor] from [Units] Where [UnitIndex]=" + num.ToString();
                oleDbCommand.CommandText = text;
                oleDbDataReader = oleDbCommand.ExecuteReader();
                bool results = false;
                if (oleDbDataReader.Read())
                {
                    unitInfo.Units = oleDbDataReader.GetString(0);
                    object value = oleDbDataReader.GetValue(1);
                    // Convert.ToSingle accepts any numeric column type for the factor.
                    unitInfo.Factor = Convert.ToSingle(value);
                    results = !string.IsNullOrEmpty(unitInfo.Units);
                }
                oleDbDataReader.Close();
                return results;
            }
        }
        catch (Exception ex)
        {
            Console.Write(ex.ToString());
        }
        return false;
    }

    /// <summary>
    /// Maps each MPID, as text, to a unique display name. Locations maps LocID to a location name,
    /// and MonitorPoints maps each MPID to a LocID. Names that repeat get suffixes: MPIDs 7 and 9
    /// at location "MH1" become "MH1" and "MH1_2". If an exception occurs, the names gathered so
    /// far are returned.
    /// </summary>
    private Dictionary<string, string> LoadLocationNames(OleDbConnection sourceConnection)
    {
        Dictionary<string, string> dictionary = new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase);
        try
        {
            OleDbCommand oleDbCommand = new OleDbCommand("Select [LocID], [Location] from [Locations]", sourceConnection);
            OleDbDataReader oleDbDataReader = oleDbCommand.ExecuteReader();
            Dictionary<string, string> dictionary2 = new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase);
            while (oleDbDataReader.Read())
            {
                int num = oleDbDataReader.GetInt32(0);
                string text = num.ToString();
                string value = oleDbDataReader.GetString(1);
                dictionary2.Add(text, value);
            }
            oleDbDataReader.Close();
            oleDbCommand = new OleDbCommand("Select [LocID], [MPID] from [MonitorPoints]", sourceConnection);
            oleDbDataReader = oleDbCommand.ExecuteReader();
            Dictionary<string, int> dictionary3 = new Dictionary<string, int>(StringComparer.InvariantCultureIgnoreCase);
            while (oleDbDataReader.Read())
            {
                int num = oleDbDataReader.GetInt32(0);
                string key = num.ToString();
                num = oleDbDataReader.GetInt32(1);
                string key2 = num.ToString();
                // When the LocID is not in Locations, the LocID text itself is used as the name.
                if (dictionary2.ContainsKey(key))
                {
                    dictionary2.TryGetValue(key, out key);
                }
                int num2 = 1;
                string value = key;
                // The counter starts at 1 and the first free suffix is taken, so names run base,
                // base_2, base_3, and so on.
                while (dictionary3.ContainsKey(key))
                {
                    num2++;
                    key = value + "_" + num2.ToString();
                }
                dictionary3.Add(key, num2);
                // A repeated MPID makes Add throw, which ends the reading and keeps the names
                // gathered up to that point.
                dictionary.Add(key2, key);
            }
            oleDbDataReader.Close();
        }
        catch (Exception ex)
        {
            Console.Write(ex.ToString());
        }
        return dictionary;
    }

    /// <summary>
    /// A unit title and the multiplier that LoadSensorData applies to raw values. In a default
    /// instance, Units is null and Factor is 0.
    /// </summary>
    public struct UnitInfo
    {
        public string Units;

        public float Factor;
    }
}
