/*
 * Models one series type of a result file: its category, type and units, plus a list of
 * per-location series with helpers to look up, add, remove and make unique IDs for them. Load
 * reads a binary results file and fills the location values for the function at a given index in
 * the owning file's function list. It checks a trailer and the variable counts, works out where
 * each location's value sits in a period record, then reads every period. The file's shared time
 * array is set by the first load that finds it empty. Removing the last location also removes the
 * function from its file.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace PCSWMM
{
    [Serializable]
    public class FunctionType
    {
        public string Category;

        public string Type;

        public string DataUnits;

        public string TimeUnits;

        public string SensorName;

        public List<TimeSeriesType> Locations;

        public bool Loaded;

        public string TableName;

        public string FieldName;

        public float Factor;

        public FileType TSFile;

        public float Max;

        public float Min;

        /// <summary>
        /// Caches only a positive rainfall test. A false result is worked out again on each read,
        /// and the setter can clear the cache.
        /// </summary>
        private bool isRainfall;

        /// <summary>
        /// Units are trimmed and shown in parentheses only when non-empty, e.g. Type "Flow" with
        /// units " CMS " gives "Flow (CMS)".
        /// </summary>
        public string Name
        {
            get
            {
                string dataUnits = DataUnits;
                if (dataUnits != null)
                {
                    dataUnits = dataUnits.Trim();
                }
                return (!string.IsNullOrEmpty(dataUnits)) ? (Type + " (" + dataUnits + ")") : Type;
            }
        }

        public string FullName => Category + "/" + Name;

        public int NumLocations => Locations.Count;

        /// <summary>
        /// Finds this function by reference in the file's function list, giving -1 when it is not
        /// there. Load uses this position to find its value columns.
        /// </summary>
        public int Index
        {
            get
            {
                int result = -1;
                for (int i = 0; i < TSFile.Fns.Count; i++)
                {
                    if (TSFile.Fns[i] == this)
                    {
                        result = i;
                        break;
                    }
                }
                return result;
            }
        }

        public bool IsRainfall
        {
            get
            {
                if (isRainfall)
                {
                    return true;
                }
                if (TSFile != null)
                {
                    FileType tsFile = TSFile;
                    bool isRealtimeFormat = tsFile.Format == FileFormat.FileWaterdata;
                    if ((tsFile.IsRealtimeDB || isRealtimeFormat) && AppHelpers.EqualsIgnoreCaseTrimmed(SensorName, "PRECIP"))
                    {
                        isRainfall = true;
                        return true;
                    }
                }
                // Any of these type names marks the function as rainfall and sets the cache.
                if (TypeIs("precipitation") || TypeIs("rainfall") || TypeIs("cumulative rainfall") || TypeIs(GigaChart.DefaultFileLabel()))
                {
                    isRainfall = true;
                    return true;
                }
                return false;
            }
            set
            {
                isRainfall = value;
            }
        }

        public bool IsEPANETQuality { get; internal set; }

        public string OrigType { get; internal set; }

        public FunctionType()
        {
            Locations = new List<TimeSeriesType>();
            Loaded = false;
            isRainfall = false;
        }

        public override string ToString()
        {
            return string.Format("{0} ({1}): {2} locations", Type, DataUnits, NumLocations);
        }

        public void SelectAll()
        {
            if (Locations == null || Locations.Count == 0)
            {
                return;
            }
            for (int i = 0; i < Locations.Count; i++)
            {
                Locations[i].IsSelected = true;
            }
        }

        /// <summary>
        /// Matching here is exact, case-sensitive equality on the trimmed ID. The other lookups use
        /// IsNameMatch, so the two kinds of lookup can disagree. On a miss, a new series is added
        /// with its back-reference set.
        /// </summary>
        public TimeSeriesType GetOrAddLocation(string id)
        {
            if (id != null)
            {
                id = id.Trim();
            }
            int i;
            for (i = 0; i < Locations.Count && id != Locations[i].ID; i++)
            {
            }
            if (i != Locations.Count)
            {
                return Locations[i];
            }
            TimeSeriesType timeSeriesType = new TimeSeriesType();
            timeSeriesType.ID = id;
            timeSeriesType.Fn = this;
            Locations.Add(timeSeriesType);
            return timeSeriesType;
        }

        /// <summary>
        /// Throws on a null location, or if HasLocation already finds its ID. Otherwise it sets the
        /// location's back-reference and appends it.
        /// </summary>
        public void AddLocation(TimeSeriesType location)
        {
            if (location == null)
            {
                throw new Exception(Localizer2.GetLocalizedString("6382"));
            }
            if (HasLocation(location.ID))
            {
                throw new Exception(Localizer2.GetLocalizedString("6383"));
            }
            location.Fn = this;
            Locations.Add(location);
        }

        public bool HasLocation(string id)
        {
            if (id != null)
            {
                id = id.Trim();
            }
            int i;
            for (i = 0; i < Locations.Count && !Locations[i].IsNameMatch(id); i++)
            {
            }
            return i != Locations.Count;
        }

        public bool TryGetLocation(string id, out TimeSeriesType location)
        {
            location = null;
            if (id != null)
            {
                id = id.Trim();
            }
            int i;
            for (i = 0; i < Locations.Count && !Locations[i].IsNameMatch(id); i++)
            {
            }
            if (i == Locations.Count)
            {
                return false;
            }
            location = Locations[i];
            return true;
        }

        /// <summary>
        /// Removes only the first match. It then marks the file changed.
        /// </summary>
        public void RemoveLocation(string id)
        {
            if (id != null)
            {
                id = id.Trim();
            }
            int i;
            for (i = 0; i < Locations.Count && !Locations[i].IsNameMatch(id); i++)
            {
            }
            if (i != Locations.Count)
            {
                Locations.RemoveAt(i);
                // This runs before the file is flagged, so removing the last location also
                // detaches the whole function from the file.
                RemoveIfEmpty();
                TSFile.HasChanged = true;
            }
        }

        /// <summary>
        /// Matches by reference, not by ID, and otherwise follows the same steps as the ID
        /// overload.
        /// </summary>
        public void RemoveLocation(TimeSeriesType location)
        {
            int i;
            for (i = 0; i < Locations.Count && location != Locations[i]; i++)
            {
            }
            if (i != Locations.Count)
            {
                Locations.RemoveAt(i);
                RemoveIfEmpty();
                TSFile.HasChanged = true;
            }
        }

        private void RemoveIfEmpty()
        {
            if (Locations.Count == 0)
            {
                TSFile.RemoveFunction(this);
            }
        }

        /// <summary>
        /// Existing IDs are compared case-insensitively, and the suffix is always added to the
        /// original ID. For example, with "J1" and "j1_1" present, "J1" tries "J1_1", which is
        /// taken, and returns "J1_2".
        /// </summary>
        public string MakeUniqueId(string id)
        {
            Dictionary<string, int> dictionary = new Dictionary<string, int>(StringComparer.InvariantCultureIgnoreCase);
            if (id != null)
            {
                id = id.Trim();
            }
            for (int i = 0; i < Locations.Count; i++)
            {
                TimeSeriesType timeSeriesType = Locations[i];
                if (!string.IsNullOrEmpty(timeSeriesType.ID) && !dictionary.ContainsKey(timeSeriesType.ID))
                {
                    dictionary.Add(timeSeriesType.ID, i);
                }
            }
            string text = id;
            int suffix = 1;
            while (dictionary.ContainsKey(text))
            {
                text = id + "_" + suffix;
                suffix++;
            }
            return text;
        }

        /// <summary>
        /// Return codes: 0 on success, 1 for a short or inconsistent file, 2 when the file is
        /// missing or cannot be opened, 3 for unexpected variable counts or category, 4 for a
        /// location count mismatch, and -1 on an exception. Values go to the function at
        /// functionIndex, which may differ from this instance. EPANET files are handed to a
        /// separate loader.
        /// </summary>
        internal virtual int Load(int functionIndex)
        {
            int result = 0;
            FileStream fileStream = null;
            BinaryReader binaryReader = null;
            FormMain formMain = AppContext.MainForm;
            float minValue = float.MaxValue;
            float maxValue = float.MinValue;
            try
            {
                if (TSFile.FilePath == null)
                {
                    return 2;
                }
                if (!File.Exists(TSFile.FilePath))
                {
                    return 2;
                }
                // From here, a failure before the trailer checks leaves 2 as the result.
                result = 2;
                fileStream = new FileStream(TSFile.FilePath, FileMode.Open, FileAccess.Read);
                if (fileStream == null)
                {
                    return 2;
                }
                if (fileStream.Length < 56)
                {
                    return 1;
                }
                binaryReader = new BinaryReader(fileStream);
                if (TSFile.Format == FileFormat.FileEPANET)
                {
                    return BinaryFileLoader.LoadFunctionValues(binaryReader, TSFile, functionIndex);
                }
                // Reads six 32-bit integers ending at the end of the file; the first one is
                // skipped.
                binaryReader.BaseStream.Seek(-24L, SeekOrigin.End);
                binaryReader.ReadInt32();
                int propertyOffset = binaryReader.ReadInt32();
                int resultsOffset = binaryReader.ReadInt32();
                int periodCount = binaryReader.ReadInt32();
                int errorCode = binaryReader.ReadInt32();
                int magicNumber = binaryReader.ReadInt32();
                binaryReader.BaseStream.Seek(0L, SeekOrigin.Begin);
                // The integer at the start of the file must equal the last trailer value. The
                // error code must be zero and there must be at least one period.
                if (binaryReader.ReadInt32() != magicNumber)
                {
                    result = 1;
                }
                else if (errorCode != 0)
                {
                    result = 1;
                }
                else if (periodCount == 0)
                {
                    result = 1;
                }
                else
                {
                    result = 0;
                }
                if (result > 0)
                {
                    return result;
                }
                int version = binaryReader.ReadInt32();
                binaryReader.ReadInt32();
                int subcatchCount = binaryReader.ReadInt32();
                int nodeCount = binaryReader.ReadInt32();
                int linkCount = binaryReader.ReadInt32();
                int pollutantCount = binaryReader.ReadInt32();
                // Skips a fixed-size block after the property offset. For example, 2
                // subcatchments, 3 nodes and 1 link give (2+2+9+4+5+6)*4 = 112 bytes past
                // propertyOffset.
                int variableOffset = (2 + subcatchCount + 3 * nodeCount + 4 + 5 * linkCount + 6) * 4 + propertyOffset;
                binaryReader.BaseStream.Seek(variableOffset, SeekOrigin.Begin);
                int subcatchVarCount = binaryReader.ReadInt32();
                for (int i = 0; i < subcatchVarCount; i++)
                {
                    binaryReader.ReadInt32();
                }
                int nodeVarCount = binaryReader.ReadInt32();
                for (int i = 0; i < nodeVarCount; i++)
                {
                    binaryReader.ReadInt32();
                }
                int linkVarCount = binaryReader.ReadInt32();
                for (int i = 0; i < linkVarCount; i++)
                {
                    binaryReader.ReadInt32();
                }
                int systemVarCount = binaryReader.ReadInt32();
                int baseSubcatchVarCount;
                if (version >= 51000)
                {
                    baseSubcatchVarCount = 8;
                }
                else
                {
                    baseSubcatchVarCount = 6;
                }
                // Each variable count must equal a fixed base plus the pollutant count. The
                // subcatchment base depends on the version.
                if (subcatchVarCount != baseSubcatchVarCount + pollutantCount || nodeVarCount != 6 + pollutantCount)
                {
                    return 3;
                }
                if (linkVarCount != 5 + pollutantCount)
                {
                    return 3;
                }
                // Number of float values in one period record, excluding the leading timestamp.
                int valuesPerPeriod = subcatchCount * subcatchVarCount + nodeCount * nodeVarCount + linkCount * linkVarCount + systemVarCount;
                FunctionType functionType = TSFile.Fns[functionIndex];
                int startIndex = functionIndex;
                int stride = 0;
                int locationCount = -1;
                int[] valueIndexes;
                // Function indexes run through subcatchment variables, then node, then link, then
                // system variables. The branches turn the index into a variable number within its
                // group, then add the sizes of the blocks before it. For example, a link function
                // at index 16 with 8 subcatchment and 6 node variables, 2 subcatchments and 3
                // nodes starts at 16-8-6+16+18 = 36, and link k reads value 36 + linkVarCount*k.
                if (functionType.CategoryIs(AppConstants.OpenMenuLabel))
                {
                    locationCount = subcatchCount;
                    valueIndexes = new int[subcatchCount];
                    startIndex = functionIndex;
                    stride = subcatchVarCount;
                }
                else if (functionType.CategoryIs(AppConstants.SaveMenuLabel))
                {
                    locationCount = nodeCount;
                    valueIndexes = new int[nodeCount];
                    if (subcatchCount > 0)
                    {
                        startIndex -= subcatchVarCount;
                    }
                    startIndex += subcatchCount * subcatchVarCount;
                    stride = nodeVarCount;
                }
                else if (functionType.CategoryIs(AppConstants.PrintMenuTitle))
                {
                    locationCount = linkCount;
                    valueIndexes = new int[linkCount];
                    if (subcatchCount > 0)
                    {
                        startIndex -= subcatchVarCount;
                    }
                    if (nodeCount > 0)
                    {
                        startIndex -= nodeVarCount;
                    }
                    startIndex += subcatchCount * subcatchVarCount + nodeCount * nodeVarCount;
                    stride = linkVarCount;
                }
                else
                {
                    // Any other category shows an error and returns 3.
                    if (!functionType.CategoryIs(AppConstants.ErrorMessageHeader))
                    {
                        formMain.ShowErrorSafe(string.Format(Localizer2.GetLocalizedString("6384"), functionType.Category));
                        return 3;
                    }
                    locationCount = 1;
                    valueIndexes = new int[1];
                    if (subcatchCount > 0)
                    {
                        startIndex -= subcatchVarCount;
                    }
                    if (nodeCount > 0)
                    {
                        startIndex -= nodeVarCount;
                    }
                    if (linkCount > 0)
                    {
                        startIndex -= linkVarCount;
                    }
                    startIndex += subcatchCount * subcatchVarCount + nodeCount * nodeVarCount + linkCount * linkVarCount;
                    stride = 1;
                }
                for (int i = 0; i < valueIndexes.Length; i++)
                {
                    valueIndexes[i] = startIndex + stride * i;
                }
                if (functionType.Locations == null)
                {
                    return 4;
                }
                // The function must already list exactly one location per element of its category,
                // in file order, because series[k] is paired with valueIndexes[k].
                if (functionType.Locations.Count != locationCount)
                {
                    return 4;
                }
                TimeSeriesType[] series = new TimeSeriesType[locationCount];
                for (int i = 0; i < functionType.Locations.Count; i++)
                {
                    TimeSeriesType timeSeriesType = functionType.Locations[i];
                    timeSeriesType.Value = new float[periodCount];
                    series[i] = timeSeriesType;
                }
                float[] periodValues = new float[valuesPerPeriod];
                bool showProgress = false;
                // The progress bar is shown only for long or wide loads. It updates about 29
                // times: 5800 periods gives an interval of 200 and an update after every 201
                // periods.
                if (periodCount > 5000 || functionType.Locations.Count > 888)
                {
                    showProgress = true;
                }
                int progressInterval = periodCount;
                int progressCounter = 0;
                progressInterval /= 29;
                if (progressInterval < 1)
                {
                    progressInterval = 1;
                }
                if (showProgress)
                {
                    formMain.SetProgressBar(string.Format(Localizer2.GetLocalizedString("6385"), functionType.Type), periodCount);
                }
                binaryReader.BaseStream.Seek(resultsOffset, SeekOrigin.Begin);
                // Each period record is an 8-byte OLE Automation date followed by the float
                // values.
                int count = periodValues.Length * 4 + 8;
                byte[] buffer = new byte[count];
                List<DateTime> times = new List<DateTime>();
                List<double> oaTimes = new List<double>();
                for (int i = 0; i < periodCount; i++)
                {
                    progressCounter++;
                    if (progressCounter > progressInterval)
                    {
                        progressCounter = 0;
                        if (showProgress)
                        {
                            formMain.SetRange(i + 1, 1);
                        }
                    }
                    binaryReader.Read(buffer, 0, count);
                    BinaryReader periodReader = new BinaryReader(new MemoryStream(buffer));
                    double oaDate = periodReader.ReadDouble();
                    DateTime time = DateTime.FromOADate(oaDate);
                    oaTimes.Add(oaDate);
                    times.Add(time);
                    for (int j = 0; j < periodValues.Length; j++)
                    {
                        periodValues[j] = periodReader.ReadSingle();
                    }
                    // Function-wide Max and Min track every value read. Each series' MaxValue is
                    // only raised, never lowered.
                    for (int k = 0; k < valueIndexes.Length; k++)
                    {
                        float value = periodValues[valueIndexes[k]];
                        if (value > maxValue)
                        {
                            maxValue = value;
                        }
                        if (value < minValue)
                        {
                            minValue = value;
                        }
                        series[k].Value[i] = value;
                        if (value > series[k].MaxValue)
                        {
                            series[k].MaxValue = value;
                        }
                    }
                    periodReader.Close();
                    periodReader = null;
                }
                // The first function loaded from a file sets the shared time array, and later
                // loads keep it.
                if (TSFile.TimeArray == null)
                {
                    TSFile.TimeArray = times.ToArray();
                    TSFile.TimeOA = oaTimes.ToArray();
                }
                // MarkLocationsLoaded reads TSFile.TimeArray, so it must come after that array is
                // set.
                functionType.MarkLocationsLoaded();
                functionType.Loaded = true;
                if (showProgress)
                {
                    formMain.CloseBar();
                }
                // With no locations, these keep the starting extremes float.MinValue and
                // float.MaxValue.
                functionType.Max = maxValue;
                functionType.Min = minValue;
                binaryReader.Close();
                binaryReader = null;
                fileStream = null;
                GC.Collect();
            }
            catch (Exception ex)
            {
                // Out-of-memory errors are reported by message. Other errors show a dialog only on
                // the UI thread and are otherwise dropped; either way the result is -1.
                result = -1;
                if (ex is OutOfMemoryException)
                {
                    formMain.ShowErrorSafe("2. " + FormMain.ToolTipCaption());
                }
                else if (!formMain.InvokeRequired)
                {
                    AppHelpers.ShowErrorDialog(ex, null);
                }
            }
            finally
            {
                if (binaryReader != null)
                {
                    binaryReader.Close();
                }
                if (fileStream != null)
                {
                    fileStream.Close();
                }
            }
            return result;
        }

        /// <summary>
        /// Gives every location the file's shared time array by reference. If that array is null,
        /// the locations get null times.
        /// </summary>
        protected void MarkLocationsLoaded()
        {
            for (int i = 0; i < Locations.Count; i++)
            {
                TimeSeriesType timeSeriesType = Locations[i];
                timeSeriesType.IsLoaded = true;
                timeSeriesType.Time = TSFile.TimeArray;
            }
        }

        /// <summary>
        /// Comma-joined key built from the file path, category, type and units.
        /// </summary>
        internal string GetKey()
        {
            return TSFile.FilePath + "," + Category + "," + Type + "," + DataUnits;
        }

        /// <summary>
        /// Builds a label from the singular category (or the function type for TimeSeries files)
        /// and the ID up to its first space. For example, "Nodes" with ID "J1 outlet" gives "Node
        /// J1". A "System" label gives just the ID.
        /// </summary>
        internal string GetLocationLabel(TimeSeriesType location)
        {
            string text = Category;
            FileType tSFile = location.Fn?.TSFile;
            if (tSFile != null && tSFile.Format == FileFormat.TimeSeries)
            {
                text = location.Fn.Type;
            }
            if (text.EndsWith("s", StringComparison.InvariantCultureIgnoreCase))
            {
                text = text.Substring(0, text.Length - 1);
            }
            string text2 = location.ID;
            int num = text2.IndexOf(' ');
            if (num > 0)
            {
                text2 = text2.Substring(0, num);
            }
            return (!AppHelpers.EqualsIgnoreCaseTrimmed(text, "System")) ? (text + " " + text2) : text2;
        }

        /// <summary>
        /// Maps IDs case-insensitively to their first index. In scenario files IDs are cut at the
        /// first space, so "J1 A" and "J1 B" both map to the index of the first one.
        /// </summary>
        internal Dictionary<string, int> BuildIdIndex()
        {
            Dictionary<string, int> dictionary = new Dictionary<string, int>(StringComparer.InvariantCultureIgnoreCase);
            for (int i = 0; i < Locations.Count; i++)
            {
                string iD = Locations[i].ID;
                if (TSFile.IsScenario)
                {
                    int num = iD.IndexOf(' ');
                    if (num > 0)
                    {
                        iD = iD.Substring(0, num);
                    }
                }
                if (!dictionary.ContainsKey(iD))
                {
                    dictionary.Add(iD, i);
                }
            }
            return dictionary;
        }

        /// <summary>
        /// An empty or null Type never matches; otherwise the comparison trims and ignores case.
        /// </summary>
        internal bool TypeIs(string type)
        {
            if (string.IsNullOrEmpty(Type))
            {
                return false;
            }
            return AppHelpers.EqualsIgnoreCaseTrimmed(Type, type);
        }

        internal bool CategoryIs(string category)
        {
            return AppHelpers.EqualsIgnoreCaseTrimmed(Category, category);
        }

        internal bool UnitsAre(string units)
        {
            return AppHelpers.EqualsIgnoreCaseTrimmed(DataUnits, units);
        }

        /// <summary>
        /// True only when both the type and the units match under the same trimmed,
        /// case-insensitive comparison.
        /// </summary>
        internal bool MatchesTypeAndUnits(FunctionType other)
        {
            if (TypeIs(other.Type))
            {
                if (UnitsAre(other.DataUnits))
                {
                    return true;
                }
            }
            return false;
        }
    }
}
