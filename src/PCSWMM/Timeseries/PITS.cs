/*
 * Reads a PI time-series link from an INI file, connects to the named PI server, and registers
 * each configured location whose tag exists as a time series under one function. LoadFromLink must
 * succeed first, because it opens PIServer and hands this instance to the link. GetValuesTable and
 * FillSeries then reuse that server to read recorded or interpolated values for a series' sensor
 * tag, and both skip digital-state values. WriteLocations and CreatePIPoint are static and work
 * against the SDK's default server instead, pushing stored times and values back as tags.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Data;
using System.Text;
using PISDK;

namespace PCSWMM.Timeseries
{
    class PITS
    {
        string _servername;
        private string _type;
        /// <summary>
        /// Built in LoadFromLink from the user, path and port settings, and used only when
        /// ConnectToPIServer has to add a server that the SDK does not already know.
        /// </summary>
        private string _connectionString;
        /// <summary>
        /// Set by ConnectToPIServer and shared by every instance method; FillSeries may replace it
        /// by reconnecting after a failed tag lookup.
        /// </summary>
        PISDK.Server PIServer;
        private string _user;
        private string _password;

        /// <summary>
        /// Returns true only if at least one location ends up registered under the function; any
        /// thrown exception is shown in an error dialog and yields false.
        /// </summary>
        internal bool LoadFromLink(TimeseriesLink TSL, FileType FT)
        {
            string cleanPath;
            try
            {
                IniFile I = new IniFile(TSL.FilePath);
                _servername = I.ReadSetting("PCSWMM Time Series", "Server Name", string.Empty);
                // Exit if no server is specified
                if (string.IsNullOrEmpty(_servername)) { return false; }

                //* Strings to create the connection string
                string path = I.ReadSetting("PCSWMM Time Series", "Path", string.Empty);
                _user = I.ReadSetting("PCSWMM Time Series", "User", string.Empty);
                _password = I.ReadSetting("PCSWMM Time Series", "Password", string.Empty);
                _type = I.ReadSetting("PCSWMM Time Series", "Type", string.Empty);
                // The port defaults to 5450 when the INI has no Port entry.
                string port = I.ReadSetting("PCSWMM Time Series", "Port", "5450");
                _connectionString = "UID=" + _user + ";path=" + path + ";port=" + port + ";default=0";

                // Connect to the PI archive server
                ConnectToPIServer();
                if (PIServer == null) { return false; }

                string cat = I.ReadSetting("PCSWMM Time Series", "Category", "General");
                string fName = I.ReadSetting("PCSWMM Time Series", "Function Name", "Unknown");
                string fUnits = I.ReadSetting("PCSWMM Time Series", "Function Units", "?");
                //Read location fields
                string postfix = "Location";
                int i = 0;
                List<RecordFields> LocationData = new List<RecordFields>();
                // Reads Location0, Location1 and onward until a key is missing or empty, so a gap
                // in the numbering ends the list.
                while (!String.IsNullOrEmpty(cleanPath = I.ReadSetting("PCSWMM Time Series", postfix + i.ToString(), string.Empty)))
                {
                    // Incremented before the field check so that a malformed line is skipped
                    // without stopping the scan.
                    i++;//Get ready to read next location
                    string[] LocationStrings = cleanPath.Split(',');
                    // Lines with fewer than five comma-separated fields are dropped, e.g. "A,B,C"
                    // gives three fields and is ignored.
                    if (LocationStrings.Length >= 5)
                    {
                        LocationData.Add(new RecordFields(LocationStrings));
                    }
                }
                // With no usable location the server is never opened.
                if (LocationData.Count == 0) { return false; }

                //Open the server connection
                try { if (!string.IsNullOrEmpty(_user)) PIServer.DefaultUser = _user; PIServer.Open(""); }
                catch (Exception e)
                {
                    Console.Write(e.Message);
                    if (string.IsNullOrEmpty(_user) || string.IsNullOrEmpty(_password))
                    { throw; }
                    // Retries with explicit credentials only when both user and password are set;
                    // otherwise the first error is rethrown to the outer catch, which shows it and
                    // returns false.
                    PIServer.Open("UID=" + _user + ";PWD=" + _password);
                }

                FunctionType fType = FT.GetOrAddFunction(cat, fName, fUnits);
                var p = new System.Text.StringBuilder();
                int noSensor = 0;
                for (int j = 0; j < LocationData.Count; ++j)
                {
                    PISDK.PIPoint point;
                    // The PIPoints indexer throws when the tag is unknown, which is how missing
                    // sensors are detected here.
                    try { point = PIServer.PIPoints[LocationData[j].Kind]; }
                    catch
                    {
                        // Names of locations with unknown tags are collected so that one message
                        // can list all of them at the end.
                        p.AppendLine(LocationData[j].Name);
                        noSensor++;
                        continue;
                    }
                    if (point != null)
                    {
                        // The Kind field is the PI tag; Unit, Source and Note become the interval,
                        // start and end text that FillSeries reads back later.
                        TimeSeriesType TST = fType.GetOrAddLocation(LocationData[j].Name);
                        TST.SensorName = LocationData[j].Kind;
                        TST.Interval = LocationData[j].Unit;
                        TST.StartTime = LocationData[j].Source;
                        TST.EndTime = LocationData[j].Note;
                    }
                }
                if (p.Length > 0)
                {
                    FormMessage.ShowTextWithIcon(string.Format(StringTable.LookupText("2129"), noSensor) + "\r\n\r\n" + p.ToString(), System.Windows.Forms.MessageBoxIcon.Error);
                }
                if (fType.Locations.Count > 0)
                {
                    // Hands this instance, with its open server, to the link so later value reads
                    // can go through it.
                    FT.TSL.PiServer = this;
                    return true;
                }
            }
            catch (Exception e) { AppHelpers.ShowErrorDialog(e, null); }
            return false;
        }

        /// <summary>
        /// Prefers the SDK's default server when its name matches _servername, ignoring case and
        /// surrounding spaces. Otherwise it looks the name up in the known servers, and only when
        /// that fails does it add a new server entry using _connectionString and _type. The
        /// returned flag is true on every path, so callers check PIServer instead.
        /// </summary>
        bool ConnectToPIServer()
        {
            PISDK.PISDK pisdk = new PISDK.PISDK();
            PISDK.Server s;

            //Connect to Server passed
            try
            {
                s = pisdk.Servers.DefaultServer;
            }
            catch
            {
                s = null;
            }
            if (s != null && AppHelpers.EqualsIgnoreCaseTrimmed(s.Name, _servername))
            {
                PIServer = s;
            }
            else
            {
                try
                {
                    s = pisdk.Servers[_servername];
                }
                catch
                {
                    s = null;
                }
                if (s != null)
                {
                    PIServer = s;
                }
                else
                {
                    PIServer = pisdk.Servers.Add(_servername, _connectionString, _type, false);
                }
            }
            return true;
        }

        /// <summary>
        /// Returns a two-column table of local timestamps and float values. It returns an empty
        /// table when the tag is not found or when any error occurs.
        /// </summary>
        internal DataTable GetValuesTable(TimeSeriesType TST, DateTime StartDate)
        {
            float value;
            object valueObj;
            DataTable DT = new DataTable();
            try
            {
                DT.Columns.Add("col1", typeof(DateTime));
                DT.Columns.Add("col2", typeof(float));
                if (!PIServer.Connected) { PIServer.Open(""); }

                PISDK.PIPoint PIPT;

                //Finding point in PI
                try
                {
                    // GetPoints loads matching tags into the server's point list, after which
                    // PointLoaded fetches the one with this exact name.
                    PIServer.GetPoints("Tag = \"" + TST.SensorName + "\"", null); PIServer.PIPoints.PointLoaded(TST.SensorName, out PIPT);
                }
                catch (Exception e)
                {
                    Console.Write(e.Message);
                    PIPT = null;
                }

                if (PIPT == null) { return DT; }

                // The end time "*" is the PI time string for the current time, so this covers
                // StartDate up to now.
                PISDK.PIValues pv = PIPT.Data.RecordedValues(StartDate, "*", PISDK.BoundaryTypeConstants.btInside, string.Empty, PISDK.FilteredViewConstants.fvShowFilteredState, null);
                object[] itemArray = new object[2];
                foreach (PISDK.PIValue v in pv)
                {
                    valueObj = v.Value;
                    if (!(valueObj is PISDK.DigitalState))
                    {
                        value = AppHelpers.ToFloatOrZero(valueObj);
                        // The strict comparison leaves out a value stamped exactly at StartDate.
                        if (v.TimeStamp.LocalDate > StartDate)
                        {
                            itemArray[0] = v.TimeStamp.LocalDate;
                            itemArray[1] = value;
                            // Rows.Add copies the array's contents into a new row, which lets the
                            // same array be reused on each pass.
                            DT.Rows.Add(itemArray);
                        }
                    }
                }
                return DT;
            }
            catch (Exception e)
            {
                Console.Write(e.ToString()); return DT;
            }
        }

        /// <summary>
        /// Replaces the series' data with values read from its sensor tag. It returns false when
        /// the series or its sensor name is null, when the tag is not found, or when an error is
        /// shown.
        /// </summary>
        internal bool FillSeries(TimeSeriesType TST)
        {
            float value;
            object valueObj;
            List<DateTime> DT = new List<DateTime>();
            List<float> VAL = new List<float>();
            try
            {
                if (TST != null && TST.SensorName!=null)
                {

                if (!PIServer.Connected) { PIServer.Open(""); }

                DateTime From, To;
                PISDK.PIPoint PIPT;

                //Finding point in PI
                try
                {
                    PIServer.GetPoints("Tag = \"" + TST.SensorName + "\"", null);
                    PIServer.PIPoints.PointLoaded(TST.SensorName, out PIPT);
                }
                catch (Exception e)
                {
                    Console.Write(e.Message);
                    // Re-resolves PIServer after a failed lookup, but this call still returns
                    // false.
                    ConnectToPIServer();
                    PIPT = null;
                }

                if (PIPT == null) { return false; }
                PISDK.PIValues pv;

                //Read Time Data
                bool IsTimeValid = true;
                try
                {
                    From = Convert.ToDateTime(TST.StartTime);
                    To = Convert.ToDateTime(TST.EndTime);
                    // A period counts as invalid only if start is not before end and the start
                    // year is also before 1900, or if either text fails to parse.
                    if (From >= To && From.Year < 1900) { IsTimeValid = false; }
                }
                catch { IsTimeValid = false; }

                if (!IsTimeValid)
                {
                    To = DateTime.Now;
                    // Fallback window is the last two days; at 12:00 today this gives 12:00 two
                    // days ago through now.
                    From = To.AddDays(-2);
                    TST.SetPeriod(From, To);
                }

                //Read Time Series
                if (!string.IsNullOrEmpty(TST.Interval))
                {
                    // The query passes TST.StartTime and TST.EndTime rather than From and To, so
                    // the fallback depends on SetPeriod having updated those texts.
                    pv = ((PISDK.IPIData2)PIPT.Data).InterpolatedValues2(TST.StartTime, TST.EndTime, TST.Interval, string.Empty, PISDK.FilteredViewConstants.fvShowFilteredState, null);
                }
                else
                {
                    // Without an interval, raw archived values strictly inside the period are
                    // read.
                    pv = PIPT.Data.RecordedValues(TST.StartTime, TST.EndTime, PISDK.BoundaryTypeConstants.btInside, string.Empty, PISDK.FilteredViewConstants.fvShowFilteredState, null);
                }

                foreach (PISDK.PIValue v in pv)
                {
                    valueObj = v.Value;
                    if (!(valueObj is PISDK.DigitalState))
                    {
                        value = AppHelpers.ToFloatOrZero(valueObj);
                        DT.Add(v.TimeStamp.LocalDate);
                        VAL.Add(value);
                    }
                }
                TST.SetData(DT, VAL, true);
                return true;
                }
                return false;
            }
            catch (Exception e)
            {
                AppHelpers.ShowErrorDialog(e, null);
                return false;
            }
        }

        /// <summary>
        /// Uses the SDK default server, not an opened instance server. Locations with no times are
        /// skipped. For each remaining location, the values are written to the tag named by its ID,
        /// and the tag is created first if it does not exist.
        /// </summary>
        internal static void WriteLocations(FunctionType FT)
        {
            TimeSeriesType TST;
            PISDK.PISDK pisdk = new PISDK.PISDK();
            PISDK.Server server = pisdk.Servers.DefaultServer;
            PISDK.PIPoint point;
            for (int j = 0; j < FT.Locations.Count; ++j)
            {
                TST = FT.Locations[j];
                if (TST.Time == null || TST.Time.Length == 0) { continue; }
                try { server.GetPoints("Tag = \"" + TST.ID + "\"", null); server.PIPoints.PointLoaded(TST.ID, out point); }
                catch { point = null; }
                if (point == null)
                {
                    point = CreatePIPoint(server, TST.ID);
                }
                if (point != null)
                {
                    PISDK.PIValues values = (PISDK.PIValues)Activator.CreateInstance(Type.GetTypeFromCLSID(new Guid("13029332-DDAF-11D3-853F-00C04F45D1DA")));
                    values.ReadOnly = false;
                    // Expects Value to hold at least as many entries as Time, since both are
                    // indexed by i.
                    for (int i = 0; i < TST.Time.Length; i++)
                    {
                        PISDK.PIValue value = values.Add(TST.Time[i], TST.Value[i], null);
                        // dmReplaceDuplicates overwrites an existing archive value that has the
                        // same timestamp.
                        point.Data.UpdateValue(value, 0, PISDK.DataMergeConstants.dmReplaceDuplicates, null);
                    }
                    values.ReadOnly = true;
                }
            }
        }

        /// <summary>
        /// Returns null for an empty ID. Otherwise it adds a Float32 tag of the "Classic" point
        /// class with an empty option set, so any creation error propagates to the caller.
        /// </summary>
        static PISDK.PIPoint CreatePIPoint(PISDK.Server server, string ID)
        {
            if (string.IsNullOrEmpty(ID)) { return null; }
            PISDKCommon.NamedValues options = (PISDKCommon.NamedValues)Activator.CreateInstance(Type.GetTypeFromCLSID(new Guid("010F0971-5A49-11D1-8088-00A0240B7FDC")));
            return server.PIPoints.Add(ID, "Classic", PISDK.PointTypeConstants.pttypFloat32, options);
        }
    }
}
