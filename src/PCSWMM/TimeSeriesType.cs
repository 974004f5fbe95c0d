/*
 * Holds one time series as parallel Time and Value arrays attached to a FunctionType (Fn), whose
 * TSFile decides where the data is stored and whether edits may resize it. EnsureLoaded fills the
 * arrays on demand by switching on the file format. For FileSWMM5 it reads a binary results file
 * directly and caches the shared time axis on the FileType. Editing methods work on index ranges,
 * convert units, trim, clip, merge, resample or stitch; they rewrite the arrays in place or
 * rebuild them through SetData, and most clear MaxMinSet and set TSFile.HasChanged. Read-only
 * helpers search by time, compare timelines, count threshold events and expose rows to a grid
 * through IGrid.
 */
using Hec.Dss;
using PCSWMM.Enums;
using PCSWMM.Timeseries;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Windows.Forms;

namespace PCSWMM
{
    /// <summary>
    /// Time[i] and Value[i] form one sample, so every method that replaces one array replaces the
    /// other with the same length. Fn links the series to its function and, through Fn.TSFile, to
    /// the file that owns it.
    /// </summary>
    [Serializable]
    public class TimeSeriesType : IGrid
    {
		/// <summary>
		/// Backing field for ID, which always holds the trimmed form of the assigned text. Clone
		/// copies it directly and so bypasses the setter.
		/// </summary>
		private string _ID;
		public string SensorName;
		public DssPath DSSPath;
		/// <summary>
		/// Sample timestamps, expected in ascending order by BinarySearchIndex, Merge and the
		/// resampling code. It is null when no data is loaded.
		/// </summary>
		public DateTime[] Time;
		public float[] Value;
		public bool IsSelected;
		/// <summary>
		/// IsLoaded tells EnsureLoaded whether the arrays are current. SetPeriod clears it to force
		/// a reload, and SetData and the editing methods set it.
		/// </summary>
		public bool IsLoaded;
		/// <summary>
		/// While set, LoadDSS skips reading and returns 2. LoadDSS also clears it in its finally
		/// block.
		/// </summary>
		public bool IsLocked;
        public long Position;
		public FunctionType Fn;

        /// <summary>
        /// MaxMinSet marks MaxValue and MinValue as valid for the current Value array. UpdateMinMax
        /// sets it, and mutators clear it so cached extremes are not reused after an edit.
        /// </summary>
        public bool MaxMinSet;
        public float MaxValue;
        public float MinValue;

		public int SQLID;

        public List<string> Tags;

        public string Interval;
        public string StartTime;
        public string EndTime;

		/// <summary>
		/// Set as a side effect of GetMinStepMinutes, even when that method fails, so it reflects
		/// only the last call.
		/// </summary>
		internal double MinStepInMinutes
		{
			get;
			private set;
		}

        public string ID {
            get {
                return _ID;
            }
            // A blank or whitespace-only value throws a localized exception before _ID changes, so
            // the ID never becomes empty through this setter.
            set {
                if (string.IsNullOrWhiteSpace(value)) {
                    throw new Exception(StringTable.GetLocalizedString("6386"));
                }
                _ID = value.Trim();
            }
        }
        /// <summary>
        /// Position of this object in Fn.Locations, compared by reference, or -1 when it is absent.
        /// Fn must be non-null here.
        /// </summary>
        public int Index
        {
            get
            {
                int e = -1;
                for (int x = 0; x < this.Fn.Locations.Count; x++)
                {
                    if (this.Fn.Locations[x] == this)
                    {
                        e = x;
                        break;
                    }
                }
                return e;
            }
        }
        public bool IsScenario
        {
            get
            {
                if (this.Fn != null && this.Fn.TSFile != null && this.Fn.TSFile.IsScenario)
                {
                    return true;
                }
                return false;
            }
        }
        /// <summary>
        /// Counts Time only; Value is assumed to have the same length.
        /// </summary>
        public int NumPoints
        {
            get
            {
                if (this.Time != null)
                {
                    return this.Time.Length;
                }
                return 0;
            }
        }

        public TimeSeriesType()
        {
            this.IsSelected = false;
            this.IsLoaded = false;
            this.IsLocked = false;
            MaxMinSet = false;
            Tags = new List<string>();
        }

        /// <summary>
        /// Lazy cache for IsDepthRainfall. It is computed once and not refreshed if Fn or its units
        /// change later.
        /// </summary>
        bool isDepth = false;
        bool isDepthChecked=false;
        internal bool IsDepthRainfall
        {
            get
            {
                if (!isDepthChecked)
                {
                    isDepth = isDepthCalc();
                    isDepthChecked = true;
                }
                return isDepth;
            }
        }

        /// <summary>
        /// Units with a '/' after the first character count as a rate, so "mm/hr" gives false and
        /// "mm" gives true. Null units, or a missing Fn, also give true.
        /// </summary>
        private bool isDepthCalc()
        {
            string u = this.Fn?.DataUnits;
            bool i = true;
            if (u != null && u.IndexOf('/') > 0)
            {
                i = false;
            }
            return i;
        }

        /// <summary>
        /// Buffers for building a series point by point. CommitTempPoints moves them into the
        /// arrays and empties them, but the lists themselves stay allocated.
        /// </summary>
        public List<DateTime> tempTime;
        public List<float> tempValue;
        internal void AddTempPoint(DateTime time, float f1)
        {
            if (this.tempTime == null)
            {
                this.tempTime = new List<DateTime>();
                this.tempValue = new List<float>();
            }
            this.tempTime.Add(time);
            this.tempValue.Add(f1);
        }

        /// <summary>
        /// AddTempPoint must run at least once first; otherwise both lists are null and SetData
        /// throws.
        /// </summary>
        internal void CommitTempPoints()
        {
            SetData(this.tempTime, this.tempValue, true);
        }

        /// <summary>
        /// Returns the ID up to its first space, so "RG1 Base" gives "RG1". An ID without spaces is
        /// returned whole.
        /// </summary>
        internal string GetBaseId()
        {
            string text = this.ID;
            int spaceIndex = text.IndexOf(' ');
            if (spaceIndex > 0)
            {
                text = text.Substring(0, spaceIndex);
            }
            return text;
        }
        /// <summary>
        /// Deep-copies Time and Value, but shares DSSPath and Fn by reference. Tags, IsLocked,
        /// Position, SQLID and the interval strings are not copied, and the min/max cache starts
        /// invalid.
        /// </summary>
        public TimeSeriesType Clone()
        {
            TimeSeriesType timeSeriesType = new TimeSeriesType();
            timeSeriesType._ID = this._ID;
            timeSeriesType.SensorName = this.SensorName;
            timeSeriesType.DSSPath = this.DSSPath;
            timeSeriesType.IsLoaded = this.IsLoaded;
            timeSeriesType.IsSelected = this.IsSelected;
            timeSeriesType.Fn = this.Fn;
            if (this.NumPoints > 0)
            {
                timeSeriesType.Time = new DateTime[this.NumPoints];
                timeSeriesType.Value = new float[this.NumPoints];
                Array.Copy(this.Time, timeSeriesType.Time, this.NumPoints);
                Array.Copy(this.Value, timeSeriesType.Value, this.NumPoints);
            }
            timeSeriesType.MaxMinSet = false;
            return timeSeriesType;
        }

        /// <summary>
        /// Replaces this series' samples with copies of the source's. A null, empty or
        /// length-mismatched source leaves this series untouched and does not change IsLoaded.
        /// </summary>
        internal void CopyDataFrom(TimeSeriesType source)
        {
            if (source != null && source.Time != null && source.Value != null && source.Time.Length != 0)
            {
                if (source.Time.Length != source.Value.Length)
                {
                    return;
                }
                int count = source.Time.Length;
                this.Time = new DateTime[count];
                this.Value = new float[count];
                Array.Copy(source.Time, this.Time, count);
                Array.Copy(source.Value, this.Value, count);
                this.IsLoaded = true;
            }
        }
        /// <summary>
        /// Writes two ";;" header lines, then one tab-separated "date time value" line per sample.
        /// Errors are shown in a dialog instead of being thrown to the caller.
        /// </summary>
        internal void ExportToFile(string fileName)
        {
            StringBuilder strBuilder = new StringBuilder();
            try
            {
                strBuilder.AppendLine(";;" + FormTSEditor.GetFileHeader());
                strBuilder.AppendLine(";;");
                for (int i = 0; i < this.Time.Length; i++)
                {
                    DateTime time = this.Time[i];
                    // The invariant culture keeps the date separators and the decimal point
                    // independent of the user's locale.
                    string str = string.Format(CultureInfo.InvariantCulture, "{0}\t{1}\t{2}", time.ToString("MM/dd/yyyy", CultureInfo.InvariantCulture), time.ToString("HH:mm:ss", CultureInfo.InvariantCulture), this.Value[i]);
                    strBuilder.AppendLine(str);
                }
                File.WriteAllText(fileName, strBuilder.ToString(), AppHelpers.DefaultEncoding());
            }
            catch (Exception e)
            {
                AppHelpers.ShowErrorDialog(e, null);
            }
        }

        /// <summary>
        /// Integrates the series as a step function: each value is multiplied by the hours until
        /// the next sample. For times 0h, 1h and 2h with values 2, 4 and 6, the loop gives 2·1 +
        /// 4·1 = 6, and the final branch adds 6·1 for 12 in total.
        /// </summary>
        internal double ComputeVolume()
        {
            double volume = 0.0;
            int index;
            int last = this.Time.Length - 1;
            for (index = 0; index < last; index++)
            {
                TimeSpan timeSpan = this.Time[index + 1] - this.Time[index];
                volume += (double)this.Value[index] * timeSpan.TotalHours;
            }
            // The last sample has no following interval, so a positive last value reuses the
            // length of the previous interval.
            if (this.Value[last] > 0f)
            {
                index = last - 1;
                TimeSpan timeSpan = this.Time[last] - this.Time[index];
                volume += (double)this.Value[last] * timeSpan.TotalHours;
            }
            return volume;
        }

        /// <summary>
        /// Returns true when the ID equals the scenario name (ignoring case and surrounding
        /// spaces). For a scenario series in an output file, it is also true when the ID begins
        /// with the scenario name followed by a space.
        /// </summary>
        internal bool IsNameMatch(string scenario)
        {
            return (this.Fn != null && this.Fn.TSFile != null && this.Fn.TSFile.IsOutput && this.Fn.TSFile.IsScenario && this.ID.StartsWith(scenario + " ")) ||
                AppHelpers.EqualsIgnoreCaseTrimmed(scenario, this.ID);
        }

        /// <summary>
        /// Row count for the grid, which is 0 while no data is loaded.
        /// </summary>
        int IGrid.GetSize()
		{
			int result;
			if (this.Time == null)
			{
				result = 0;
			}
			else
			{
				result = this.Time.Length;
			}
			return result;
		}

		object IGrid.GetValue(int row, int column)
		{
			return this.GetValue4(row, column);
		}

		/// <summary>
		/// Column 0 returns the boxed DateTime and any column from 1 upward returns the boxed
		/// float. Negative columns and out-of-range rows return null.
		/// </summary>
		protected object GetValue4(int row, int column)
		{
			object result;
			if (this.Time != null && row >= 0 && row < this.Time.Length)
			{
				if (column == 0)
				{
					result = this.Time[row];
				}
				else if (column >= 1)
				{
					result = this.Value[row];
				}
				else
				{
					result = null;
				}
			}
			else
			{
				result = null;
			}
			return result;
		}
        internal bool HasRainfallFunction()
        {
            return this.Fn != null && this.Fn.IsRainfall;
        }
        bool IGrid.TrySetValue(int row, int column, object value)
        {
            return this.SetValue(row, column, value);
        }
		/// <summary>
		/// Writes one grid cell and returns false for an invalid row or for a column other than 0
		/// or 1. It does not clear MaxMinSet.
		/// </summary>
		protected bool SetValue(int row, int column, object value)
		{
			bool result;
			if (row >= 0 && row < this.Time.Length)
			{
				if (column == 0)
				{
					// Unboxing needs the exact type, so value must be a boxed DateTime here and a
					// boxed float below; anything else throws InvalidCastException.
					this.Time[row] = (DateTime)value;
				}
				else
				{
					if (column != 1)
					{
						result = false;
						return result;
					}
					this.Value[row] = (float)value;
				}
				if (this.Fn != null && this.Fn.TSFile != null)
				{
					this.Fn.TSFile.HasChanged = true;
				}
				// Redraws the main graph so the edited point shows immediately.
				AppContext.MainForm.Graph.UpdateNodeImages();
				AppContext.MainForm.Graph.RefreshView(true);
				result = true;
			}
			else
			{
				result = false;
			}
			return result;
		}

		public override string ToString()
		{
			return string.Format("{0} ({1} data points)", this.ID, this.NumPoints);
		}
		/// <summary>
		/// Resizing is refused with an exception for FileRainfallRunoffModel files and for output
		/// files. Callers such as Merge and RemoveFirstPoint therefore throw for those series.
		/// </summary>
		public void ResizeData(int newSize)
		{
            MaxMinSet = false;
            if (this.Fn != null && this.Fn.TSFile != null)
			{
				if (this.Fn.TSFile.Format == FileFormat.FileRainfallRunoffModel)
				{
					throw new Exception(StringTable.GetLocalizedString("6321"));
				}
				if (this.Fn.TSFile.IsOutput)
				{
					throw new Exception(StringTable.GetLocalizedString("6322"));
				}
			}
			// Zero or a negative size drops both arrays instead of allocating empty ones.
			if (newSize <= 0)
			{
				this.Time = null;
				this.Value = null;
				return;
			}
			if (this.Time != null && this.Time.Length == newSize)
			{
				return;
			}
			DateTime[] oldTimes = this.Time;
			float[] oldValues = this.Value;
			this.Time = new DateTime[newSize];
			this.Value = new float[newSize];
			// Keeps the first min(old, new) samples. Growing pads Time with DateTime.MinValue and
			// Value with 0, so the caller must fill the new slots.
			if (oldTimes != null && oldTimes.Length != 0)
			{
				int count = newSize;
				if (count > oldTimes.Length)
				{
					count = oldTimes.Length;
				}
				Array.Copy(oldTimes, this.Time, count);
				Array.Copy(oldValues, this.Value, count);
			}
		}
		/// <summary>
		/// Stores the period as current-culture strings and discards the samples. Clearing IsLoaded
		/// makes the next EnsureLoaded fetch data again.
		/// </summary>
		public void SetPeriod(DateTime start, DateTime end)
		{
			this.StartTime = start.ToString();
			this.EndTime = end.ToString();
			this.Time = null;
			this.Value = null;
			this.IsLoaded = false;
		}
		/// <summary>
		/// Throws when the two lists differ in length, and also when either list is null. ToArray
		/// copies the lists, so clearing them afterwards leaves the new arrays intact.
		/// </summary>
		public void SetData(List<DateTime> times, List<float> values, bool clearLists)
		{
            MaxMinSet = false;
            if (times != null && values != null)
			{
				if (times.Count != values.Count)
				{
					throw new Exception(StringTable.GetLocalizedString("6387"));
				}
				this.Time = times.ToArray();
				this.Value = values.ToArray();
				this.IsLoaded = true;
				if (clearLists)
				{
					times.Clear();
					values.Clear();
                }
            }
            else
            {
                throw new Exception();
            }
		}
		/// <summary>
		/// Builds samples from text rows. The date parameter acts as a running date: a row with a
		/// blank date reuses the previous row's date, and the time of day is added to it.
		/// </summary>
		public void LoadFromTTimeseries(TTimeseries timeseries, DateTime date)
		{
			// The culture's date patterns are replaced by AppConstants.DateFormats so that date
			// parsing accepts those formats.
			CultureInfo culture = new CultureInfo("en-US", true);
			culture.DateTimeFormat.SetAllDateTimePatterns(AppConstants.DateFormats, 'd');
            DateTimeFormatInfo dtfControl = culture.DateTimeFormat;
            List<DateTime> times = new List<DateTime>();
            List<float> values = new List<float>();
            for (int e = 0; e < timeseries.Values.Count; e++)
			{
				if (!string.IsNullOrEmpty(timeseries.Dates[e]))
				{
                    AppHelpers.TryParseDateTimeWithFormat(timeseries.Dates[e], dtfControl, ref date);
				}
                int hours;
                int nMinute;
                int nSecond;
                // A row whose time text cannot be parsed is skipped entirely, so the result may
                // have fewer points than the input rows.
                if (AppHelpers.TryParseDms(timeseries.Times[e], out hours, out nMinute, out nSecond))
                {
                    DateTime time = date;
                    if (hours > 0)
                    {
                        time = time.AddHours((double)hours);
                    }
                    if (nMinute > 0)
                    {
                        time = time.AddMinutes((double)nMinute);
                    }
                    if (nSecond > 0)
                    {
                        time = time.AddSeconds((double)nSecond);
                    }
                    // Each value goes through ParseFloatOrZero.
                    float value = AppHelpers.ParseFloatOrZero(timeseries.Values[e]);
                    times.Add(time);
                    values.Add(value);
                }
			}
			this.SetData(times, values, true);
		}
		/// <summary>
		/// Two series from the same output file are treated as sharing one timeline without
		/// checking their arrays. Otherwise both must have the same count and each pair of times
		/// must differ by less than one second.
		/// </summary>
		public bool HasSameTimes(TimeSeriesType other)
		{
			if (other == null)
			{
				return false;
			}
            FileType fileType = this.Fn?.TSFile;
            FileType otherFileType = other.Fn?.TSFile;
			if (fileType != null && otherFileType != null && fileType.IsOutput && fileType == otherFileType)
			{
				return true;
			}
			if (this.Time != null && other.Time != null)
			{
				if (this.Time.Length != other.Time.Length)
				{
					return false;
				}
				for (int i = 0; i < this.Time.Length; i++)
				{
					if (!(Math.Abs((this.Time[i] - other.Time[i]).TotalSeconds) < 1))
					{
						return false;
					}
				}
				return true;
			}
			return false;
		}
		/// <summary>
		/// Compares only the first min(count) points, with a 0.1 second tolerance. count is still
		/// set when the method returns false, and it is 0 with a true result if either series is
		/// empty.
		/// </summary>
		private bool HasSameLeadingTimes(TimeSeriesType other, out int count)
		{
			count = 0;
			if (other != null && this.Time != null && other.Time != null)
			{
				count = Math.Min(other.NumPoints, this.NumPoints);
				for (int i = 0; i < count; i++)
				{
					if (Math.Abs((this.Time[i] - other.Time[i]).TotalSeconds) >= 0.1)
					{
						return false;
					}
				}
				return true;
			}
			return false;
		}
		/// <summary>
		/// Returns at once when the data is already loaded; otherwise it asks the loader for
		/// Fn.TSFile.Format. Every exception except OutOfMemoryException is swallowed, so the
		/// return value (IsLoaded) is the only sign of failure.
		/// </summary>
		public bool EnsureLoaded()
		{
			if (this.IsLoaded)
			{
				return true;
			}
            if (this.Fn != null && this.Fn.TSFile != null)
            {
				try
				{
					switch (this.Fn.TSFile.Format)
					{
                    case FileFormat.FileScenario:
                    case FileFormat.FileRainfallRunoffModel:
                    case FileFormat.FileTimeseries:
                        BinaryFileStore.LoadSeriesData(this);
                        break;
                    case FileFormat.FileWaterdata:
                        MdbTimeSeriesStore.LoadTimeSeries(this);
                        break;
                    case FileFormat.FileDscData:
                        MdbTimeSeriesStore.LoadSensorData(this);
                        break;
                    case FileFormat.TimeseriesLink:
                        TimeseriesLink.RefreshSeries(this);
                        break;
                    case FileFormat.FileRiversData:
                    case FileFormat.FileWaterdataWebCloud:
                        AccessDatabase.LoadSeries(this);
                        break;
                    case FileFormat.FileSWMM5:
                        LoadDSS(this);
                        break;
                    case FileFormat.FileEPANET:
                        BinaryFileLoader.LoadTimeSeries(this);
                        break;
                    case FileFormat.FileDssData:
                        DssImporter loader = new DssImporter(AppContext.MainForm);
                        loader.ImportSeriesFromDss(this, true);
                        break;
                    case FileFormat.Undefined:
                        break;
					}
				}
				catch (Exception ex)
				{
					if (ex is OutOfMemoryException)
					{
						throw;
					}
				}
				return this.IsLoaded;
			}
			return false;
		}
		/// <summary>
		/// Reads one variable of one object from a binary results file. It returns 0 on success, 1
		/// for a short or invalid file, 2 when the series is locked or the file is missing, 3 for
		/// unexpected variable counts or an unknown category, and -1 on an exception.
		/// </summary>
		private int LoadDSS(TimeSeriesType series)
		{
			int result;
			FileStream fileStream = null;
			BinaryReader binaryReader = null;
			FormMain instance = AppContext.MainForm;
			if (series.IsLocked)
			{
				return 2;
			}
			try
			{
				FileType fileType = series.Fn.TSFile;
				int variableIndex = series.Fn.Index;
				int objectIndex = series.Index;
                if (!File.Exists(fileType.FilePath))
				{
					return 2;
				}
				result = 2;
                fileStream = new FileStream(fileType.FilePath, FileMode.Open, FileAccess.Read);
				// A file shorter than 56 bytes cannot hold the header and trailer read below, so
				// it is rejected as invalid.
				if (fileStream.Length < 56L)
				{
					return 1;
				}
				binaryReader = new BinaryReader(fileStream);
				// The last 20 bytes hold five int32 fields: the property offset, the output
				// offset, the period count, an error code and a magic number.
				binaryReader.BaseStream.Seek(-20L, SeekOrigin.End);
				int propertyOffset = binaryReader.ReadInt32();
				int outputOffset = binaryReader.ReadInt32();
				int periodCount = binaryReader.ReadInt32();
				int errorCode = binaryReader.ReadInt32();
				int magicNumber = binaryReader.ReadInt32();
				binaryReader.BaseStream.Seek(0L, SeekOrigin.Begin);
				// The file is accepted only if its first int32 equals the trailing magic number,
				// its error code is zero and it has at least one period.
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
				// The header continues with a version, a field that is skipped, and the counts of
				// subcatchments, nodes, links and pollutants.
				int version = binaryReader.ReadInt32();
				binaryReader.ReadInt32();
				int subcatchCount = binaryReader.ReadInt32();
				int nodeCount = binaryReader.ReadInt32();
				int linkCount = binaryReader.ReadInt32();
				int pollutantCount = binaryReader.ReadInt32();
				// Skips a block whose size comes from the object counts, to reach the four
				// variable-count lists.
				int countsOffset = (subcatchCount + 2 + 3 * nodeCount + 4 + 5 * linkCount + 6) * 4 + propertyOffset;
				binaryReader.BaseStream.Seek((long)countsOffset, SeekOrigin.Begin);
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
				int expectedSubcatchVars;
				// Versions at or above 51000 must have 8 subcatchment variables per pollutant-free
				// record, and older versions 6. Nodes need 6 and links 5, each plus the pollutant
				// count.
				if (version >= 51000)
				{
					expectedSubcatchVars = 8;
				}
				else
				{
					expectedSubcatchVars = 6;
				}
				if (subcatchVarCount != expectedSubcatchVars + pollutantCount || nodeVarCount != 6 + pollutantCount || linkVarCount != 5 + pollutantCount)
				{
					return 3;
				}
				int startOffset = outputOffset - 12;
				binaryReader.BaseStream.Seek((long)startOffset, SeekOrigin.Begin);
				binaryReader.ReadDouble();
				binaryReader.ReadInt32();
				// Each period record is an 8-byte date followed by one float32 per variable of
				// every object. With 2×8 subcatchment, 3×6 node, 1×5 link and 15 system values
				// this is 54 floats, so 8 + 216 = 224 bytes.
				int bytesPerPeriod = 8 + (subcatchCount * subcatchVarCount + nodeCount * nodeVarCount + linkCount * linkVarCount + systemVarCount) * 4;
				int valueOffset = 0;
				int offsetIndex;
				// The branch follows the category of Fn. The OpenMenuLabel category reads from the
				// subcatchment block, SaveMenuLabel from the node block, PrintMenuTitle from the
				// link block, and ErrorMessageHeader from the system values.
				if (series.Fn.CategoryIs(AppConstants.OpenMenuLabel))
				{
					valueOffset = outputOffset + 8 + 4 * (objectIndex * subcatchVarCount + variableIndex);
				}
				else if (series.Fn.CategoryIs(AppConstants.SaveMenuLabel))
				{
					// Fn.Index counts variables across the earlier blocks, so the sizes of those
					// blocks are subtracted to get an index within this block. For example, with 8
					// subcatchment variables, index 10 becomes node variable 2.
					offsetIndex = variableIndex;
					if (subcatchCount > 0)
					{
						offsetIndex = variableIndex - subcatchVarCount;
					}
					valueOffset = outputOffset + 8 + 4 * (subcatchCount * subcatchVarCount + objectIndex * nodeVarCount + offsetIndex);
				}
				else if (series.Fn.CategoryIs(AppConstants.PrintMenuTitle))
				{
					offsetIndex = variableIndex;
					if (subcatchCount > 0)
					{
						offsetIndex = variableIndex - subcatchVarCount;
					}
					if (nodeCount > 0)
					{
						offsetIndex -= nodeVarCount;
					}
					valueOffset = outputOffset + 8 + 4 * (subcatchCount * subcatchVarCount + nodeCount * nodeVarCount + objectIndex * linkVarCount + offsetIndex);
				}
				else
				{
					if (!series.Fn.CategoryIs(AppConstants.ErrorMessageHeader))
					{
						if (instance != null)
						{
							instance.ShowErrorSafe(string.Format(StringTable.GetLocalizedString("6384"), series.Fn.Category));
						}
						return 3;
					}
					offsetIndex = variableIndex;
					if (subcatchCount > 0)
					{
						offsetIndex = variableIndex - subcatchVarCount;
					}
					if (nodeCount > 0)
					{
						offsetIndex -= nodeVarCount;
					}
					if (linkCount > 0)
					{
						offsetIndex -= linkVarCount;
					}
					valueOffset = outputOffset + 8 + 4 * (subcatchCount * subcatchVarCount + nodeCount * nodeVarCount + linkCount * linkVarCount + offsetIndex);
				}
				// After reading one 4-byte float, skipping bytesPerPeriod - 4 bytes lands on the
				// same variable in the next period.
				int skipBytes = bytesPerPeriod - 4;
				bool showProgress = false;
				// The progress bar is used only on the UI thread and only for large files. It
				// advances about every periodCount/100 reads.
				if (instance != null && !instance.InvokeRequired)
				{
					showProgress = (periodCount > 5000 || bytesPerPeriod > 10000);
				}
				if (showProgress)
				{
					instance.SetProgressBar(string.Format(StringTable.GetLocalizedString("6388"), series.Fn.Type, series.ID), periodCount);
				}
				int progressStep = periodCount / 100;
				int progressCounter = 0;
				series.Value = new float[periodCount];
				binaryReader.BaseStream.Seek((long)valueOffset, SeekOrigin.Begin);
                for (int i = 0; i < periodCount; i++)
                {
                    series.Value[i] = binaryReader.ReadSingle();
                    binaryReader.BaseStream.Seek((long)skipBytes, SeekOrigin.Current);
                    if (showProgress)
                    {
                        progressCounter++;
                        if (progressCounter > progressStep)
                        {
                            progressCounter = 0;
                            instance.SetRange(i, 1);
                        }
                        // Stops reading if the main form is closed while a long load is running.
                        if (instance.IsDisposed)
                        {
                            break;
                        }
                    }
                }
                // Equals bytesPerPeriod minus the 8-byte date, so ReadTimeArray can jump from one
                // period's date to the next.
                int timeStride = (subcatchCount * subcatchVarCount + nodeCount * nodeVarCount + linkCount * linkVarCount + systemVarCount) * 4;
				this.ReadTimeArray(fileType, binaryReader, outputOffset, timeStride);
                binaryReader.Close();
                binaryReader = null;
                fileStream = null;
                // The series counts as loaded only when the cached time axis has exactly one entry
                // per value read; otherwise both arrays are dropped.
                if (fileType.TimeArray != null && fileType.TimeArray.Length == periodCount)
                {
                    // The array is assigned by reference, so every series loaded from this file
                    // shares it with fileType.TimeArray. Editing Time in place changes the shared
                    // axis.
                    series.Time = fileType.TimeArray;
                    series.IsLoaded = true;
                }
                else
                {
                    series.Time = null;
                    series.Value = null;
                    series.IsLoaded = false;
                }
                series.IsLocked = false;
                if (showProgress)
                {
                    instance.CloseBar();
                }
			}
			catch (Exception ex)
			{
				// Out-of-memory errors get a short message. Other errors open a dialog only when
				// called on the UI thread, and they are never rethrown.
				result = -1;
				if (ex is OutOfMemoryException && instance != null)
				{
					instance.ShowErrorSafe("1. " + FormMain.ToolTipCaption());
				}
				else if (instance != null && !instance.InvokeRequired)
				{
					AppHelpers.ShowErrorDialog(ex, null);
				}
            }
			finally
			{
                // Closing the BinaryReader also closes the underlying stream. After the normal
                // close both variables are null, so nothing is closed twice.
                if (binaryReader != null)
                {
                    binaryReader.Close();
                }
                if (fileStream != null)
                {
                    fileStream.Close();
                }
                if (series.IsLocked)
				{
					series.IsLocked = false;
				}
			}
            return result;
        }
        /// <summary>
        /// Builds the file's time axis once and caches it on the FileType for all its series. It
        /// reads fileType.NumPoints dates as OLE Automation values, skipping stride bytes between
        /// them.
        /// </summary>
        private void ReadTimeArray(FileType fileType, BinaryReader binaryReader, int offset, int stride)
		{
			if (fileType.TimeArray == null)
			{
				List<DateTime> list = new List<DateTime>();
				List<double> list2 = new List<double>();
				binaryReader.BaseStream.Seek((long)offset, SeekOrigin.Begin);
				for (int i = 0; i < fileType.NumPoints; i++)
				{
					double oaDate = binaryReader.ReadDouble();
					DateTime dateTime = DateTime.FromOADate(oaDate);
					// Dates in or before 1888 are not added. Because of that the count check below
					// fails and no cache is stored.
					if (dateTime.Year > 1888)
					{
						list.Add(dateTime);
						list2.Add(oaDate);
					}
					binaryReader.BaseStream.Seek((long)stride, SeekOrigin.Current);
				}
				if (list.Count == fileType.NumPoints)
				{
					fileType.TimeArray = list.ToArray();
					fileType.TimeOA = list2.ToArray();
				}
			}
		}
		/// <summary>
		/// Removes zero samples that lie inside runs of zeros, keeping one zero at each edge of a
		/// run, and drops a trailing zero. For 0,0,0,5,0,0 the result is 0,5,0. Returns true only
		/// when points were removed.
		/// </summary>
		public bool TrimZeroEnds()
		{
			this.MaxMinSet = false;
			if (this.Value != null && this.Value.Length >= 2)
			{
				List<DateTime> list = new List<DateTime>();
				List<float> values = new List<float>();
				this.IsLoaded = true;
				bool result;
				try
				{
					float previous = 0f;
					int last = this.Time.Length - 1;
					int i;
					for (i = 0; i < last; i++)
					{
						bool keep = true;
						// A zero is dropped only if the previous kept value and the next value are
						// both zero. This keeps the zero just before a rise and the zero just
						// after a fall.
						if (this.Value[i] == 0f && previous == 0f && this.Value[i + 1] == 0f)
						{
							keep = false;
						}
						if (keep)
						{
							list.Add(this.Time[i]);
							values.Add(this.Value[i]);
							previous = this.Value[i];
						}
					}
					// After the loop i equals the last index, which has no next value, so it is
					// kept only when nonzero.
					previous = this.Value[i];
					if (previous != 0f)
					{
						list.Add(this.Time[i]);
						values.Add(previous);
					}
					if (list.Count < this.Time.Length)
					{
						this.Time = null;
						this.Value = null;
						this.Time = list.ToArray();
						this.Value = values.ToArray();
						// Fn and its TSFile must be non-null once any point is removed.
						this.Fn.TSFile.HasChanged = true;
						result = true;
					}
					else
					{
						result = false;
					}
				}
				finally
				{
					list.Clear();
					list = null;
					values.Clear();
					values = null;
				}
				return result;
			}
			return false;
		}
		/// <summary>
		/// Shifts the timestamps left and then drops the last slot, so each value moves to the next
		/// timestamp. Times 1,2,3 with values a,b,c become times 2,3 with values a,b.
		/// </summary>
		internal void RemoveFirstPoint()
		{
            MaxMinSet = false;
            if (this.Time != null && this.Time.Length >= 2)
			{
				for (int i = 1; i < this.Time.Length; i++)
				{
					this.Time[i - 1] = this.Time[i];
				}
				this.ResizeData(this.NumPoints - 1);
				this.IsLoaded = true;
				this.Fn.TSFile.HasChanged = true;
				return;
			}
		}
		/// <summary>
		/// Shifts the values left and then drops the last slot, so each timestamp takes the next
		/// value. Times 1,2,3 with values a,b,c become times 1,2 with values b,c.
		/// </summary>
		internal void RemoveFirstValue()
		{
            MaxMinSet = false;
            if (this.Value != null && this.Value.Length >= 2)
			{
				for (int i = 1; i < this.Value.Length; i++)
				{
					this.Value[i - 1] = this.Value[i];
				}
				this.ResizeData(this.NumPoints - 1);
				this.IsLoaded = true;
				if (this.Fn != null && this.Fn.TSFile != null)
				{
					this.Fn.TSFile.HasChanged = true;
				}
				return;
			}
		}
		/// <summary>
		/// Replaces running totals by the increase since the previous sample, keeping the first
		/// value. For 1,3,2,5 the result is 1,2,0,3. Negative steps are set to zero and make the
		/// method return true; fewer than two values also return true with no change.
		/// </summary>
		internal bool ConvertCumulativeToIncremental()
		{
			bool result;
			if (this.Value != null && this.Value.Length >= 2)
			{
				bool hadNegative = false;
				List<float> list = new List<float>();
				list.Add(this.Value[0]);
				for (int i = 0; i < this.Value.Length - 1; i++)
				{
					float difference = this.Value[i + 1] - this.Value[i];
					if (difference < 0f)
					{
						difference = 0f;
						hadNegative = true;
					}
					list.Add(difference);
				}
				this.Value = list.ToArray();
				result = hadNegative;
			}
			else
			{
				result = true;
			}
			return result;
		}
		/// <summary>
		/// Turns each per-hour rate into an amount over the interval that follows it. A value of 6
		/// over a 30-minute interval becomes 6 × 1800 / 3600 = 3. Zero-length intervals leave their
		/// value unchanged.
		/// </summary>
		internal void RateToVolume()
		{
            MaxMinSet = false;
            if (this.NumPoints > 1)
			{
				int last = this.NumPoints - 1;
				for (int i = 0; i < last; i++)
				{
					DateTime dateTime = this.Time[i];
					TimeSpan timeSpan = this.Time[i + 1] - dateTime;
					if (timeSpan.TotalSeconds != 0.0)
					{
						float value = this.Value[i];
						value = (float)((double)value * timeSpan.TotalSeconds / 3600.0);
						this.Value[i] = value;
					}
				}
				// The last sample has no following interval, so it uses the length of the previous
				// one.
				DateTime dateTime2 = this.Time[last - 1];
				TimeSpan timeSpan2 = this.Time[last] - dateTime2;
				if (timeSpan2.TotalSeconds > 0.0)
				{
					float value = this.Value[last];
					value = (float)((double)value * timeSpan2.TotalSeconds / 3600.0);
					this.Value[last] = value;
				}
			}
			this.IsLoaded = true;
			if (this.Fn != null && this.Fn.TSFile != null)
			{
				this.Fn.TSFile.HasChanged = true;
			}
		}
		/// <summary>
		/// Inverse of RateToVolume: each amount is divided by the hours to the next sample, and the
		/// last one uses the previous interval. An amount of 3 over 30 minutes becomes 6.
		/// </summary>
		internal void VolumeToRate()
		{
            MaxMinSet = false;
            if (this.NumPoints > 1)
			{
				int last = this.NumPoints - 1;
				for (int i = 0; i < last; i++)
				{
					DateTime dateTime = this.Time[i];
					TimeSpan timeSpan = this.Time[i + 1] - dateTime;
					if (timeSpan.TotalHours != 0.0)
					{
						float value = this.Value[i];
						value = (float)((double)value / timeSpan.TotalHours);
						this.Value[i] = value;
					}
				}
				DateTime dateTime2 = this.Time[last - 1];
				TimeSpan timeSpan2 = this.Time[last] - dateTime2;
				if (timeSpan2.TotalHours > 0.0)
				{
					float value = this.Value[last];
					value = (float)((double)value / timeSpan2.TotalHours);
					this.Value[last] = value;
				}
			}
			this.IsLoaded = true;
			if (this.Fn != null && this.Fn.TSFile != null)
			{
				this.Fn.TSFile.HasChanged = true;
			}
		}
		/// <summary>
		/// Adds amount to the values in [start, end); end is exclusive. Fn.TSFile must be non-null.
		/// </summary>
		public void AddConstant(int start, int end, float amount)
		{
            MaxMinSet = false;
            for (int i = start; i < end; i++)
			{
				this.Value[i] = this.Value[i] + amount;
			}
			this.IsLoaded = true;
			this.Fn.TSFile.HasChanged = true;
		}
		/// <summary>
		/// Span from the first to the last timestamp, or 0 for fewer than two points.
		/// </summary>
		internal double GetDurationMinutes()
		{
			double result;
			if (this.Time != null && this.Time.Length >= 2)
			{
				TimeSpan timeSpan = this.Time[this.Time.Length - 1] - this.Time[0];
				result = timeSpan.TotalMinutes;
			}
			else
			{
				result = 0.0;
			}
			return result;
		}
		/// <summary>
		/// Puts this series onto other's timeline. With keepOutside, this series' own samples
		/// before and after other's range are kept. Overlapping data is area-averaged by
		/// ResampleOnto.
		/// </summary>
		internal void Merge(TimeSeriesType other, bool keepOutside)
		{
			DateTime[] otherTimes = (other == null) ? null : other.Time;
			if (otherTimes == null)
			{
				return;
			}
			int count = (this.Time == null) ? 0 : this.Time.Length;
			// With zero or one point there is nothing to interpolate, so the series takes other's
			// times with a constant value: its single value, or 0.
			if (count <= 1)
			{
				float constant;
				if (count == 1)
				{
					constant = this.Value[0];
				}
				else
				{
					constant = 0f;
				}
				this.ResizeData(otherTimes.Length);
				for (int i = 0; i < otherTimes.Length; i++)
				{
					this.Time[i] = otherTimes[i];
					this.Value[i] = constant;
				}
				return;
			}
			TimeSeriesType merged = new TimeSeriesType();
			if (keepOutside)
			{
				List<DateTime> list = this.BuildMergedTimes(otherTimes);
				merged.Time = list.ToArray();
				merged.Value = new float[list.Count];
			}
			else
			{
				merged.ResizeData(otherTimes.Length);
				Array.Copy(otherTimes, merged.Time, otherTimes.Length);
			}
			if (keepOutside)
			{
				// When this series ends before other starts, its values fill the front of the
				// merged timeline. The later slots, taken from other's times, stay 0.
				if (this.Time[count - 1] <= otherTimes[0])
				{
					for (int i = 0; i < count; i++)
					{
						merged.Value[i] = this.Value[i];
					}
					this.Time = null;
					this.Value = null;
					this.Time = merged.Time;
					this.Value = merged.Value;
                    return;
				}
				// When this series starts after other ends, its values fill the tail, starting at
				// merged.NumPoints - count.
				if (this.Time[0] >= otherTimes[otherTimes.Length - 1])
				{
					int offset = merged.NumPoints - count;
                    for (int i = 0; i < count; i++)
					{
						merged.Value[offset + i] = this.Value[i];
					}
                    this.Time = null;
					this.Value = null;
					this.Time = merged.Time;
					this.Value = merged.Value;
                    return;
				}
			}
			// Any overlap ends up here. Without keepOutside the target is simply a copy of other's
			// times.
			this.ResampleOnto(merged);
        }

        /// <summary>
        /// Joins this series' times that fall before other's start, all of other's times, and this
        /// series' times after other's end. For 0,1,2,5,6 against 2,3,4 the result is
        /// 0,1,2,3,4,5,6.
        /// </summary>
        private List<DateTime> BuildMergedTimes(DateTime[] otherTimes)
		{
			List<DateTime> list = new List<DateTime>();
			int i = 0;
			while (this.Time[i] < otherTimes[0])
			{
				list.Add(this.Time[i]);
				i++;
				if (i >= this.Time.Length)
				{
					break;
				}
			}
			for (int j = 0; j < otherTimes.Length; j++)
			{
				list.Add(otherTimes[j]);
			}
			if (this.Time[this.Time.Length - 1] > otherTimes[otherTimes.Length - 1])
			{
				int index = 0;
				while (index < this.Time.Length && this.Time[index] <= otherTimes[otherTimes.Length - 1])
				{
					index++;
				}
				for (int j = index; j < this.Time.Length; j++)
				{
					list.Add(this.Time[j]);
				}
			}
			return list;
		}
		/// <summary>
		/// Rebuilds the series on a regular grid of interval minutes that starts at the first grid
		/// time at or after the first sample. The values are area-averaged.
		/// </summary>
		public void ResampleToInterval(double interval)
		{
			int length = this.Time != null ? this.Time.Length : 0;
			if (length <= 1)
			{
				return;
			}
			DateTime dateTime = this.Time[0];
			int hour = dateTime.Hour;
			int minute = dateTime.Minute;
			dateTime = new DateTime(dateTime.Year, dateTime.Month, dateTime.Day);
			// Rounds a nonzero minute up to the next multiple of interval, and drops the seconds.
			// With interval 15, 08:07 becomes 08:15 and 08:15 stays 08:15, while 08:00 stays
			// 08:00.
			if (minute > 0)
			{
				minute = (int)(Math.Floor((double)(minute - 1) / interval) * interval + interval);
			}
			dateTime = dateTime.AddMinutes((double)(minute + hour * 60));
			// Number of grid points up to the last sample. From 08:15 to 10:00 at 15 minutes that
			// is 105/15 + 1 = 8.
			int count = (int)((this.Time[length - 1] - dateTime).TotalMinutes / interval + 1.0);
            TimeSeriesType resampled = new TimeSeriesType();
			resampled.ResizeData(count);
			for (int i = 0; i < resampled.Time.Length; i++)
			{
				resampled.Time[i] = dateTime;
				dateTime = dateTime.AddMinutes(interval);
			}
			this.ResampleOnto(resampled);
        }

        /// <summary>
        /// Fills target's values from this series and then adopts target's arrays. Target must have
        /// at least two points or nothing happens.
        /// </summary>
        private void ResampleOnto(TimeSeriesType target)
		{
			if (target != null && target.NumPoints >= 2)
			{
				int count;
				// Fast path when target starts with the same times as this series: the values are
				// copied and any remaining target slots are set to zero.
				if (this.HasSameLeadingTimes(target, out count))
				{
					for (int i = 0; i < count; i++)
					{
						target.Value[i] = this.Value[i];
					}
					for (int i = count; i < target.Value.Length; i++)
					{
						target.Value[i] = 0f;
					}
					this.Time = target.Time;
					this.Value = target.Value;
                }
				else
				{
					// Each target point stands for a window from the midpoint with its previous
					// point to the midpoint with its next one. The first and last windows extend
					// by half a step, so points at 0, 10 and 20 minutes cover -5–5, 5–15 and
					// 15–25.
					int searchStart = 0;
					for (int point = 0; point < target.NumPoints; point++)
					{
						DateTime windowStart;
						if (point == 0)
						{
							windowStart = DateTime.FromOADate(target.Time[point].ToOADate() - DateTime.FromOADate(target.Time[point + 1].ToOADate() - target.Time[point].ToOADate()).ToOADate() / 2.0);
						}
						else
						{
							windowStart = DateTime.FromOADate(DateTime.FromOADate(target.Time[point].ToOADate() + target.Time[point - 1].ToOADate()).ToOADate() / 2.0);
						}
						DateTime windowEnd;
						if (point == target.NumPoints - 1)
						{
							windowEnd = DateTime.FromOADate(target.Time[point].ToOADate() + DateTime.FromOADate(target.Time[point].ToOADate() - target.Time[point - 1].ToOADate()).ToOADate() / 2.0);
						}
						else
						{
							windowEnd = DateTime.FromOADate(DateTime.FromOADate(target.Time[point].ToOADate() + target.Time[point + 1].ToOADate()).ToOADate() / 2.0);
						}
						int index;
						// Finds the first source sample after windowStart and backs up one, so the
						// segment that crosses the window start is included.
						for (index = searchStart; index < this.Time.Length; index++)
						{
							if (this.Time[index] > windowStart)
							{
								break;
							}
						}
						if (index > 0)
						{
							searchStart = index - 1;
						}
						if (index >= this.Time.Length)
						{
							searchStart = this.NumPoints;
						}
						// The scan stops at the first sample at or beyond windowEnd, or at the
						// last sample.
						int searchEnd = this.NumPoints - 1;
						for (index = searchStart; index < this.NumPoints; index++)
						{
							if (this.Time[index] >= windowEnd)
							{
								searchEnd = index;
								break;
							}
						}
						float area = 0f;
						double totalSeconds = 0.0;
						double fraction = 0.0;
						for (index = searchStart; index < searchEnd; index++)
						{
							double span;
							double startValue;
							DateTime segmentStart;
							// A first segment that starts before the window is cut at windowStart,
							// using a linearly interpolated value.
							if (index == searchStart && this.Time[index] < windowStart)
							{
								span = (this.Time[index + 1] - this.Time[index]).TotalSeconds;
								if (span != 0.0)
								{
									fraction = (windowStart - this.Time[index]).TotalSeconds / span;
								}
								startValue = (this.Value[index + 1] - this.Value[index]) * fraction + this.Value[index];
								segmentStart = windowStart;
							}
							else
							{
								startValue = this.Value[index];
								segmentStart = this.Time[index];
							}
							double endValue;
							DateTime segmentEnd;
							// Likewise, a last segment that runs past the window is cut at
							// windowEnd.
							if (index + 1 == searchEnd && this.Time[index + 1] > windowEnd)
							{
								span = (this.Time[index + 1] - this.Time[index]).TotalSeconds;
								if (span != 0.0)
								{
									fraction = (windowEnd - this.Time[index]).TotalSeconds / span;
								}
								endValue = (this.Value[index + 1] - this.Value[index]) * fraction + this.Value[index];
								segmentEnd = windowEnd;
							}
							else
							{
								endValue = this.Value[index + 1];
								segmentEnd = this.Time[index + 1];
							}
							span = (segmentEnd - segmentStart).TotalSeconds;
							// A zero-length segment counts as one second so its value still
							// carries weight.
							if (span == 0.0)
							{
								span = 1.0;
							}
							area = (float)((double)area + (startValue + endValue) / 2.0 * span);
							totalSeconds += span;
						}
						// With no source segment inside the window the value is the accumulated
						// area, which stays 0; otherwise the trapezoid area is divided by the
						// covered seconds to give a mean value.
						if (totalSeconds == 0.0)
						{
							target.Value[point] = area;
						}
						else
						{
							target.Value[point] = (float)((double)area / totalSeconds);
						}
					}
					this.Time = null;
					this.Value = null;
					this.Time = target.Time;
					this.Value = target.Value;
				}
			}
		}
		/// <summary>
		/// Counts the runs at or above the lower limit and the runs at or below the upper limit.
		/// Runs that are close together are merged first, using the thresholds' interval.
		/// </summary>
		internal void CountEvents(FunctionDisplayInfo thresholds, bool interpolate, out int aboveCount, out int belowCount)
		{
			SearchArgs args;
			args.Series = this;
			args.Thresholds = thresholds;
			args.Interpolate = interpolate;
			List<TimeRange> above;
			List<TimeRange> below;
            this.FindEvents(out above, out below, ref args);
			belowCount = below.Count;
			aboveCount = above.Count;
		}
		/// <summary>
		/// Subtracts amount over [start, end), and floors results at zero unless allowNegative is
		/// set. Fn.TSFile must be non-null.
		/// </summary>
		public void SubtractRange(int start, int end, float amount, bool allowNegative)
		{
			this.MaxMinSet = false;
			for (int i = start; i < end; i++)
			{
				float value = this.Value[i];
				value -= amount;
				if (!allowNegative && value < 0f)
				{
					value = 0f;
				}
				this.Value[i] = value;
			}
			this.IsLoaded = true;
			this.Fn.TSFile.HasChanged = true;
		}
		public void MultiplyRange(int start, int end, float factor)
		{
			this.MaxMinSet = false;
			for (int i = start; i < end; i++)
			{
				this.Value[i] *= factor;
			}
			this.IsLoaded = true;
			this.Fn.TSFile.HasChanged = true;
		}
		public void DivideRange(int start, int end, float divisor)
		{
			this.MaxMinSet = false;
			for (int i = start; i < end; i++)
			{
				this.Value[i] /= divisor;
			}
			this.IsLoaded = true;
			this.Fn.TSFile.HasChanged = true;
		}
		/// <summary>
		/// Moves every timestamp by the given seconds, keeping the values. It does not clear
		/// MaxMinSet, since the values do not change.
		/// </summary>
		public void ShiftTime(double seconds)
		{
			for (int i = 0; i < this.Time.Length; i++)
			{
				DateTime dateTime = this.Time[i];
				dateTime = dateTime.AddSeconds(seconds);
				this.Time[i] = dateTime;
			}
			if (this.Fn != null && this.Fn.TSFile != null)
			{
				this.Fn.TSFile.HasChanged = true;
			}
		}
		/// <summary>
		/// Caps values over [start, end) at upperLimit when clampUpper is set; the lower bound is
		/// checked only in the else branch.
		/// </summary>
		public void ClampRange(int start, int end, bool clampUpper, float upperLimit, bool clampLower, float lowerLimit)
		{
            MaxMinSet = false;
            for (int i = start; i < end; i++)
			{
				float value = this.Value[i];
				if (clampUpper)
				{
					if (value > upperLimit)
					{
						this.Value[i] = upperLimit;
					}
				}
				else if (clampLower && value < lowerLimit)
				{
					this.Value[i] = lowerLimit;
				}
			}
			this.IsLoaded = true;
			this.Fn.TSFile.HasChanged = true;
		}
		/// <summary>
		/// Rebuilds the series from indexes [start, end). With addBoundaryPoints, extra points are
		/// added exactly at periodStart and periodEnd. These hold the neighbouring value, or are
		/// linearly interpolated when holdValues is false.
		/// </summary>
		public void ClipToPeriod(int start, int end, DateTime periodStart, DateTime periodEnd, bool addBoundaryPoints, bool holdValues)
		{
			this.MaxMinSet = false;
			DateTime time = this.Time[start];
			float value;
			// A start boundary point is added only when a previous sample exists and the first
			// kept sample lies after periodStart.
			if (addBoundaryPoints && start > 0 && time > periodStart)
			{
				if (holdValues)
				{
					value = this.Value[start - 1];
					time = periodStart;
				}
				else
				{
					double valueDiff = this.Value[start] - this.Value[start - 1];
					double timeDiff = this.Time[start].ToOADate() - this.Time[start - 1].ToOADate();
					double offset = periodStart.ToOADate() - this.Time[start - 1].ToOADate();
					if (timeDiff == 0.0)
					{
						timeDiff = 1.0;
					}
					// Linear interpolation in OLE Automation days: with values 2 and 4 one day
					// apart and periodStart half a day after the earlier one, the value is 2 +
					// 2·0.5 = 3.
					value = (float)(valueDiff * offset / timeDiff) + this.Value[start - 1];
					time = periodStart;
				}
			}
			else
			{
				value = this.Value[start];
				time = this.Time[start];
				// Without a boundary point, the first sample in the range is used directly, so the
				// loop below starts after it.
				start++;
			}
			List<DateTime> list = new List<DateTime>();
			List<float> list2 = new List<float>();
			list.Add(time);
			list2.Add(value);
			for (int i = start; i < end; i++)
			{
				list.Add(this.Time[i]);
				list2.Add(this.Value[i]);
			}
			// The end boundary uses Time[end], so end must be less than NumPoints when
			// addBoundaryPoints is set and holdValues is false.
			time = this.Time[end - 1];
			if (addBoundaryPoints && time < periodEnd)
			{
				if (holdValues)
				{
					value = this.Value[end - 1];
					time = periodEnd;
				}
				else
				{
					double valueDiff = this.Value[end] - this.Value[end - 1];
					double timeDiff = this.Time[end].ToOADate() - this.Time[end - 1].ToOADate();
					double offset = periodEnd.ToOADate() - this.Time[end - 1].ToOADate();
					if (timeDiff == 0.0)
					{
						timeDiff = 1.0;
					}
					value = (float)(valueDiff * offset / timeDiff) + this.Value[end - 1];
					time = periodEnd;
				}
				list.Add(time);
				list2.Add(value);
			}
			this.SetData(list, list2, true);
			if (this.Fn != null && this.Fn.TSFile != null)
			{
				this.Fn.TSFile.HasChanged = true;
			}
		}
		/// <summary>
		/// Cuts the samples between a storm's start and end times into a new series with
		/// interpolated boundary points. With findIndexes, the index range is first found by binary
		/// search and stored back in stormEvent.Index and stormEvent.Rank.
		/// </summary>
		internal TimeSeriesType GetSubseries(DisaggregationEngine.StormEvent stormEvent, bool findIndexes)
		{
			if (findIndexes)
			{
				stormEvent.Index = this.BinarySearchIndex(stormEvent.StartTime, 0, this.Time.Length);
				stormEvent.Rank = this.BinarySearchIndex(stormEvent.EndTime, stormEvent.Index - 1, this.Time.Length);
			}
			int start = stormEvent.Index;
			int end = stormEvent.Rank;
			if (end >= this.Time.Length)
			{
				end = this.Time.Length - 1;
			}
			TimeSeriesType timeSeriesType = new TimeSeriesType();
			timeSeriesType.ID = this.ID;
			timeSeriesType.IsLoaded = true;
			timeSeriesType.MaxMinSet = false;
			double startValue;
			DateTime startTime;
			double timeDiff;
			double offset;
			// If the storm starts between two samples, the first point is interpolated at the
			// storm start; otherwise the first sample is used and skipped in the copy loop.
			if (start > 0 && this.Time[start] > stormEvent.StartTime)
			{
				double valueDiff = this.Value[start] - this.Value[start - 1];
				timeDiff = this.Time[start].ToOADate() - this.Time[start - 1].ToOADate();
				offset = stormEvent.StartTime.ToOADate() - this.Time[start - 1].ToOADate();
				if (timeDiff == 0.0)
				{
					timeDiff = 1.0;
				}
				startValue = valueDiff * offset / timeDiff + (double)this.Value[start - 1];
				startTime = stormEvent.StartTime;
			}
			else
			{
				startValue = (double)this.Value[start];
				startTime = this.Time[start];
				start++;
			}
			double endValue;
			DateTime endTime;
			// If both storm ends fall inside one interval, the result is just the two interpolated
			// points.
			if (start == end && start > 0 && this.Time[start] > stormEvent.EndTime)
			{
				double valueDiff = this.Value[start] - this.Value[start - 1];
				timeDiff = this.Time[start].ToOADate() - this.Time[start - 1].ToOADate();
				offset = stormEvent.EndTime.ToOADate() - this.Time[start - 1].ToOADate();
				if (timeDiff == 0.0)
				{
					timeDiff = 1.0;
				}
				endValue = valueDiff * offset / timeDiff + (double)this.Value[start - 1];
				endTime = stormEvent.EndTime;
				timeSeriesType.ResizeData(2);
				timeSeriesType.Time[0] = startTime;
				timeSeriesType.Value[0] = (float)startValue;
				timeSeriesType.Time[1] = endTime;
				timeSeriesType.Value[1] = (float)endValue;
				return timeSeriesType;
			}
			// The end point is interpolated only when a following sample exists; otherwise the
			// last sample becomes the end point and is excluded from the middle copy.
			if (end < this.Time.Length - 1 && this.Time[end] < stormEvent.EndTime)
			{
				double valueDiff = this.Value[end + 1] - this.Value[end];
				timeDiff = this.Time[end + 1].ToOADate() - this.Time[end].ToOADate();
				offset = stormEvent.EndTime.ToOADate() - this.Time[end].ToOADate();
				if (timeDiff == 0.0)
				{
					timeDiff = 1.0;
				}
				endValue = valueDiff * offset / timeDiff + (double)this.Value[end];
				endTime = stormEvent.EndTime;
			}
			else
			{
				endValue = (double)this.Value[end];
				endTime = this.Time[end];
				end--;
			}
			// The size is the start point, samples start..end and the end point, so (end - start +
			// 1) + 2.
			timeSeriesType.ResizeData(end - start + 3);
			if (timeSeriesType.NumPoints > 0)
			{
				timeSeriesType.Time[0] = startTime;
				timeSeriesType.Value[0] = (float)startValue;
				int index = timeSeriesType.Time.Length - 1;
				timeSeriesType.Time[index] = endTime;
				timeSeriesType.Value[index] = (float)endValue;
				index = 0;
				for (int i = start; i <= end; i++)
				{
					index++;
					timeSeriesType.Time[index] = this.Time[i];
					timeSeriesType.Value[index] = this.Value[i];
				}
			}
			return timeSeriesType;
		}
		/// <summary>
		/// Copies the part inside [periodStart, periodEnd] into target, creating it when null.
		/// Rainfall uses the previous value at the boundaries, as a step; other data is
		/// interpolated linearly. startsAtBeginning is only ever set to false, and that happens
		/// when the period begins after the first sample.
		/// </summary>
		internal TimeSeriesType ExtractPeriod(TimeSeriesType target, DateTime periodStart, DateTime periodEnd, bool addBoundaryPoints, ref bool startsAtBeginning)
		{
			FunctionType fn = this.Fn;
			if (target == null)
			{
				target = new TimeSeriesType();
				target.ID = this.ID;
			}
			int startIndex;
			int endIndex;
			SeriesData.FindIndexRange(this, periodStart, periodEnd, out startIndex, out endIndex);
			// endIndex is turned into an inclusive index; below zero means no samples fall in the
			// period and target is emptied.
			endIndex--;
			if (endIndex < 0)
			{
				target.ResizeData(0);
				return target;
			}
			if (startIndex > 0)
			{
				startsAtBeginning = false;
			}
			double startValue;
			DateTime startTime;
			if (addBoundaryPoints && startIndex > 0 && this.Time[startIndex] > periodStart)
			{
				if (fn.IsRainfall)
				{
					startValue = (double)this.Value[startIndex - 1];
					startTime = periodStart;
				}
				else
				{
					double valueDiff = this.Value[startIndex] - this.Value[startIndex - 1];
					double timeDiff = this.Time[startIndex].ToOADate() - this.Time[startIndex - 1].ToOADate();
					double offset = periodStart.ToOADate() - this.Time[startIndex - 1].ToOADate();
					if (timeDiff == 0.0)
					{
						timeDiff = 1.0;
					}
					startValue = valueDiff * offset / timeDiff + (double)this.Value[startIndex - 1];
					startTime = periodStart;
				}
			}
			else
			{
				startValue = (double)this.Value[startIndex];
				startTime = this.Time[startIndex];
				startIndex++;
			}
			double endValue;
			DateTime endTime;
			if (addBoundaryPoints && endIndex < this.Time.Length - 1 && this.Time[endIndex] < periodEnd)
			{
				if (fn.IsRainfall)
				{
					endValue = (double)this.Value[endIndex];
					endTime = periodEnd;
				}
				else
				{
					double valueDiff = this.Value[endIndex + 1] - this.Value[endIndex];
					double timeDiff = this.Time[endIndex + 1].ToOADate() - this.Time[endIndex].ToOADate();
					double offset = periodEnd.ToOADate() - this.Time[endIndex].ToOADate();
					if (timeDiff == 0.0)
					{
						timeDiff = 1.0;
					}
					endValue = valueDiff * offset / timeDiff + (double)this.Value[endIndex];
					endTime = periodEnd;
				}
			}
			else
			{
				endValue = (double)this.Value[endIndex];
				endTime = this.Time[endIndex];
				endIndex--;
			}
			List<DateTime> list = new List<DateTime>();
			List<float> list2 = new List<float>();
			list.Add(startTime);
			list2.Add((float)startValue);
			if (endIndex >= startIndex && startIndex < this.Time.Length)
			{
				// A sample within 0.0001 s of the boundary start point is skipped, so no duplicate
				// timestamp is created.
				if ((this.Time[startIndex] - startTime).TotalSeconds < 0.0001)
				{
					startIndex++;
				}
				for (int i = startIndex; i <= endIndex; i++)
				{
					list.Add(this.Time[i]);
					list2.Add(this.Value[i]);
				}
				// The end point is added only if it lies beyond the last copied sample.
				if ((endTime - this.Time[endIndex]).TotalSeconds >= 0.0001)
				{
					list.Add(endTime);
					list2.Add((float)endValue);
				}
			}
			target.SetData(list, list2, true);
			return target;
		}
		/// <summary>
		/// Shifts every timestamp so the first one equals newStart. Shifts above 2,000,000,000
		/// seconds show a message and change nothing, and a zero shift returns early.
		/// </summary>
		public void ShiftStartTime(DateTime newStart)
		{
			DateTime dateTime = this.Time[0];
			TimeSpan timeSpan = newStart - dateTime;
			double totalSeconds = timeSpan.TotalSeconds;
			if (Math.Abs(totalSeconds) > 2000000000.0)
			{
				FormMessage.ShowTextWithIcon(StringTable.GetLocalizedString("4667"), MessageBoxIcon.Hand);
				return;
			}
			if (totalSeconds == 0.0)
			{
				return;
			}
			this.ShiftTime(totalSeconds);
		}
		/// <summary>
		/// Recomputes MaxValue and MinValue by a linear scan. For an empty or null array MaxMinSet
		/// stays false.
		/// </summary>
		public void UpdateMinMax()
		{
            MaxMinSet = false;
            if (this.Value != null && this.Value.Length != 0)
			{
				this.MaxMinSet = true;
				this.MinValue = (this.MaxValue = this.Value[0]);
				for (int i = 1; i < this.Value.Length; i++)
				{
					if (this.Value[i] > this.MaxValue)
					{
						this.MaxValue = this.Value[i];
					}
					if (this.Value[i] < this.MinValue)
					{
						this.MinValue = this.Value[i];
					}
				}
				return;
			}
		}
		public int FindIndex(DateTime time)
		{
			return this.BinarySearchIndex(time, 0, this.Time.Length);
		}
		/// <summary>
		/// Returns the first index in [low, high) whose time is at or after the given time, or high
		/// when the time is later than every sample; Time must be ascending. For times 0,10,20,30,
		/// searching 15 gives 2, 10 gives 1 and 35 gives 4.
		/// </summary>
		public int BinarySearchIndex(DateTime time, int low, int high)
		{
			if (low < 0)
			{
				low = 0;
			}
			if (high > this.Time.Length)
			{
				high = this.Time.Length;
			}
			int result;
			if (low >= this.Time.Length)
			{
				result = low;
			}
			else
			{
				// Times at or before Time[low] return low at once, so a search before the first
				// sample gives 0.
				if (time <= this.Time[low])
				{
					result = low;
				}
				else
				{
					if (high <= 0 || time <= this.Time[high - 1])
					{
						// Checks whether the answer sits just at middle or middle+1 before
						// recursing into one half, which ends the recursion near the boundary.
						int middle = (high + low) / 2;
						if (middle > 0 && this.Time[middle - 1] < time && time <= this.Time[middle])
						{
							result = middle;
						}
						else
						{
							if (middle + 1 < this.Time.Length && this.Time[middle] < time && time <= this.Time[middle + 1])
							{
								result = middle + 1;
							}
							else
							{
								if (time >= this.Time[middle])
								{
									result = this.BinarySearchIndex(time, middle, high);
								}
								else
								{
									result = this.BinarySearchIndex(time, low, middle);
								}
							}
						}
					}
					else
					{
						result = high;
					}
				}
			}
			return result;
		}
		/// <summary>
		/// Returns a scaled clone: a temporary FunctionType holding only the clone is passed to
		/// ObjFunction.ComputeSeries, and the clone's values are divided by info.values[2, 0]
		/// unless that is zero. Without Fn or values the series itself is returned.
		/// </summary>
		internal TimeSeriesType CalculateScaledSeries()
		{
			FunctionDisplayInfo info = new FunctionDisplayInfo();
			if (this.Fn != null && this.Value != null)
			{
				FunctionType functionType = new FunctionType();
				functionType.Type = this.Fn.Type;
				functionType.DataUnits = this.Fn.DataUnits;
				TimeSeriesType timeSeriesType = this.Clone();
				functionType.Locations.Add(timeSeriesType);
                ObjFunction.ComputeSeries(info, functionType, true);
				float scale = (float)info.values[2, 0];
				if (scale != 0f)
				{
					for (int i = 0; i < timeSeriesType.Value.Length; i++)
					{
						timeSeriesType.Value[i] /= scale;
					}
				}
				timeSeriesType.UpdateMinMax();
				return timeSeriesType;
			}
			return this;
		}
		/// <summary>
		/// Appends one zero-valued point, one step after the last sample, using the spacing of the
		/// last two samples. Nothing is added when the last value is negative.
		/// </summary>
		internal void AppendZeroPoint()
		{
			if (this.Time != null && this.Time.Length >= 2)
			{
				int last = this.Time.Length - 1;
				if (this.Value[last] < 0f)
				{
					return;
				}
				List<DateTime> list = new List<DateTime>();
				List<float> values = new List<float>();
				list.AddRange(this.Time);
				values.AddRange(this.Value);
				DateTime dateTime = list[list.Count - 1];
				DateTime dateTime2 = list[list.Count - 2];
				TimeSpan timeSpan = dateTime - dateTime2;
				DateTime item = dateTime.Add(timeSpan);
				list.Add(item);
				values.Add(0f);
				this.SetData(list, values, true);
			}
		}
		/// <summary>
		/// Adds zero points around positive data so the series returns to zero over gaps. Points at
		/// 08:00 (5), 08:15 (3) and 09:00 (2) with a 15-minute interval gain zeros at 07:45, 08:30,
		/// 08:45 and 09:15.
		/// </summary>
		internal void InsertZeroGapPoints(double intervalMinutes)
		{
			if (this.Time != null && this.Time.Length >= 2)
			{
				List<DateTime> list = new List<DateTime>();
				List<float> values = new List<float>();
				if (this.Value[0] > 0f)
				{
					list.Add(this.Time[0].AddMinutes(-intervalMinutes));
					values.Add(0f);
				}
				list.Add(this.Time[0]);
				values.Add(this.Value[0]);
				// A gap counts as missing data when it is at least two intervals long.
				double gapMinutes = intervalMinutes * 2.0;
				for (int i = 1; i < this.Time.Length; i++)
				{
					TimeSpan timeSpan = this.Time[i] - this.Time[i - 1];
					if (timeSpan.TotalMinutes >= gapMinutes)
					{
						if (this.Value[i - 1] > 0f)
						{
							list.Add(this.Time[i - 1].AddMinutes(intervalMinutes));
							values.Add(0f);
						}
						// A zero before the next sample is added only if the gap is longer than
						// two intervals. At exactly two intervals both added zeros would fall on
						// the same time.
						if (timeSpan.TotalMinutes > gapMinutes && this.Value[i] > 0f)
						{
							list.Add(this.Time[i].AddMinutes(-intervalMinutes));
							values.Add(0f);
						}
						list.Add(this.Time[i]);
						values.Add(this.Value[i]);
					}
					else
					{
						list.Add(this.Time[i]);
						values.Add(this.Value[i]);
					}
				}
				int last = this.Value.Length - 1;
				if (this.Value[last] > 0f)
				{
					list.Add(this.Time[last].AddMinutes(intervalMinutes));
					values.Add(0f);
				}
				// The arrays are replaced only when points were added.
				if (list.Count > this.Time.Length)
				{
					this.Time = list.ToArray();
					this.Value = values.ToArray();
					this.IsLoaded = true;
				}
				list.Clear();
				values.Clear();
			}
		}
		/// <summary>
		/// Smallest absolute value, or false with minimum 0 when there are no values.
		/// </summary>
		internal bool GetMinAbsValue(out double minimum)
		{
			bool result;
			if (this.Value != null && this.Value.Length >= 1)
			{
				minimum = Math.Abs(this.Value[0]);
				for (int i = 1; i < this.Value.Length; i++)
				{
					double value = Math.Abs(this.Value[i]);
					if (value < minimum)
					{
						minimum = value;
					}
				}
				result = true;
			}
			else
			{
				minimum = 0.0;
				result = false;
			}
			return result;
		}
		/// <summary>
		/// Finds the smallest positive spacing in minutes. The minimum starts from the first
		/// spacing, and a later spacing replaces it only when it is smaller. Returns true when it
		/// is positive.
		/// </summary>
		internal bool GetMinStepMinutes(out double minStep)
		{
			minStep = 0.0;
			try
			{
				if (this.Time == null || this.Time.Length < 2)
				{
					return false;
				}
				TimeSpan timeSpan = this.Time[1] - this.Time[0];
				if (timeSpan.TotalMinutes > 0.0)
				{
					minStep = timeSpan.TotalMinutes;
				}
				for (int i = 2; i < this.Time.Length; i++)
				{
					timeSpan = this.Time[i] - this.Time[i - 1];
					if (timeSpan.TotalMinutes > 0.0 && timeSpan.TotalMinutes < minStep)
					{
						minStep = timeSpan.TotalMinutes;
					}
				}
			}
			catch
			{
			}
			finally
			{
				// Runs in finally, so MinStepInMinutes is updated on every path, including the
				// early false return.
				this.MinStepInMinutes = minStep;
			}
			return minStep > 0.0;
		}
		/// <summary>
		/// True when every spacing equals the first one exactly; stepMinutes then holds that
		/// spacing.
		/// </summary>
		internal bool IsConstantInterval(out double stepMinutes)
		{
			stepMinutes = 0.0;
			if (this.Time != null && this.Time.Length >= 2)
			{
				TimeSpan timeSpan = this.Time[1] - this.Time[0];
				stepMinutes = timeSpan.TotalMinutes;
				for (int i = 2; i < this.Time.Length; i++)
				{
					timeSpan = this.Time[i] - this.Time[i - 1];
					if (timeSpan.TotalMinutes != stepMinutes)
					{
						return false;
					}
				}
				return true;
			}
			return false;
		}
		/// <summary>
		/// Builds the legend label "ID function-name". When a SWMM or EPANET model is open and the
		/// graph auto-refreshes, a scenario name is inserted between them.
		/// </summary>
		internal string GetDisplayName(FunctionType function)
		{
			string result;
			if (function != null)
			{
				string text = this.ID;
                FormMain formMain = AppContext.MainForm;
                if (formMain.IsSwmmEngine() || formMain.IsEpanetEngine())
                {
                    if (formMain.CurrentModel != null && formMain.Graph.IsAutoRefreshChecked() && this.Fn != null && this.Fn.TSFile != null)
                    {
                        if (this.Fn.TSFile.Format == FileFormat.FileScenario)
                        {
                            text += formMain.CurrentModel.GetScenarioSuffix(this.Fn.TSFile.FilePath);
                        }
                        else
                        {
                            string inputPath = null;
                            // The model's own input or output file maps to the base scenario. A
                            // scenario timeseries file maps to the .inp file with the same name.
                            if (this.Fn.TSFile.FilePath == formMain.CurrentModel.InpFilePath || this.Fn.TSFile.FilePath == formMain.CurrentModel.OutFilePath)
                            {
                                inputPath = formMain.CurrentModel.BaseScenarioPath;
                            }
                            else if (this.Fn.TSFile.Format == FileFormat.FileTimeseries && this.Fn.TSFile.IsScenario)
                            {
                                inputPath = Path.ChangeExtension(this.Fn.TSFile.FilePath, ".inp");
                            }
                            ProjectScenario scenario;
                            if (inputPath != null && formMain.CurrentModel.TryGetScenario(inputPath, out scenario))
                            {
                                text = text + " " + scenario.DisplayName;
                            }
                        }
                    }
                }
                text = string.Format("{0} {1}", text, function.Name);
				result = text;
			}
			else
			{
				result = this.ID;
			}
			return result;
		}
		/// <summary>
		/// Adds other's values into this series. When the timelines differ,
		/// GigaChart.AccumulateRainfallSeries is called first. With alignByTime, adding starts at
		/// the index whose time equals other's first time; without it, values are added index by
		/// index.
		/// </summary>
		internal void AddSeries(TimeSeriesType other, bool alignByTime)
		{
			FunctionType fn = this.Fn;
			if (fn == null)
			{
				fn = other.Fn;
			}
			if (!other.HasSameTimes(this))
			{
				GigaChart.AccumulateRainfallSeries(this, 0, other, fn, alignByTime);
			}
			int index;
			float value;
			if (alignByTime)
			{
				DateTime firstTime = other.Time[0];
				index = 0;
				while (index < this.Time.Length)
				{
					DateTime time = this.Time[index];
					if (firstTime.CompareTo(time) == 0)
					{
						break;
					}
					index++;
				}
				for (int i = 0; i < other.Time.Length; i++)
				{
					float sum = this.Value[index + i];
					value = other.Value[i];
					sum += value;
					this.Value[index + i] = sum;
				}
			}
			else
			{
				index = 0;
				while (index < this.Time.Length)
				{
					value = other.Value[index];
					value += this.Value[index];
					this.Value[index] = value;
					index++;
				}
			}
			this.IsLoaded = true;
			if (this.Fn != null && this.Fn.TSFile != null)
			{
				this.Fn.TSFile.HasChanged = true;
			}
		}
		/// <summary>
		/// Joins other into this series: by appending when one ends before the other starts,
		/// otherwise by overlapping on identical timestamps. If no stitch fits, it throws.
		/// </summary>
		internal void StitchWith(TimeSeriesType other, StitchTSType stitchType, double gapMinutes, bool fillGaps)
		{
			if (other == null || other.Time == null || other.Time.Length == 0)
			{
				return;
			}
			if (this.Time == null || this.Time.Length == 0)
			{
				this.CopyDataFrom(other);
				return;
			}
			List<DateTime> list = new List<DateTime>();
			List<float> values = new List<float>();
			// Tries other after this first, then this after other. A failed append adds nothing to
			// the lists, so the second attempt starts with them empty.
			if (!this.TryStitchAppend(other, list, values, gapMinutes, fillGaps) && !other.TryStitchAppend(this, list, values, gapMinutes, fillGaps))
			{
				if (this.TryStitchOverlap(other, list, values, stitchType))
				{
					this.SetData(list, values, true);
				}
				else
				{
					// When roles are reversed, preceding and following swap, so the chosen series
					// still wins on the overlap.
					if (stitchType == StitchTSType.UseFollowing)
					{
						stitchType = StitchTSType.UsePreceding;
					}
					else if (stitchType == StitchTSType.UsePreceding)
					{
						stitchType = StitchTSType.UseFollowing;
					}
					if (other.TryStitchOverlap(this, list, values, stitchType))
					{
						this.SetData(list, values, true);
					}
					else
					{
						throw new Exception(string.Format("Cannot stitch {0} to {1}.", other.ID, this.ID));
					}
				}
			}
			else
			{
				this.SetData(list, values, true);
			}
		}
		/// <summary>
		/// Succeeds when other starts inside this series on an exact timestamp and the overlapping
		/// timestamps match one for one. Overlap values follow stitchType, and if this series ends
		/// inside other, other's later samples are appended.
		/// </summary>
		private bool TryStitchOverlap(TimeSeriesType other, List<DateTime> times, List<float> values, StitchTSType stitchType)
		{
			bool appendRest = false;
			int last = this.Time.Length - 1;
			int otherStart = 0;
			int otherEnd = other.Time.Length - 1;
			if (other.Time[0] >= this.Time[0] && other.Time[otherStart] <= this.Time[last])
			{
				int start = this.BinarySearchIndex(other.Time[otherStart], 0, last + 1);
				if (start >= 0 && start < this.Time.Length && this.Time[start] == other.Time[otherStart])
				{
					// This series ends inside other: the overlap runs to this series' end, and
					// other's remaining samples are appended later.
					if (other.Time[0] <= this.Time[last] && this.Time[last] <= other.Time[otherEnd])
					{
						otherEnd = other.BinarySearchIndex(this.Time[last], 0, otherEnd + 1);
						if (otherEnd >= 0 && otherEnd < other.Time.Length && this.Time[last] == other.Time[otherEnd])
						{
							appendRest = true;
						}
						else
						{
							return false;
						}
					}
					else
					{
						// Otherwise other must end inside this series, and the overlap stops at
						// other's last time.
						if (!(other.Time[otherEnd] >= this.Time[0]) || !(other.Time[otherEnd] <= this.Time[last]))
						{
							return false;
						}
						last = this.BinarySearchIndex(other.Time[otherEnd], start, last + 1);
						if (start < 0 || start >= this.Time.Length || this.Time[start] != other.Time[otherStart])
						{
							return false;
						}
					}
					// Both overlaps must have the same number of samples for the index mapping
					// below to work.
					if (otherEnd < otherStart || last < start || otherEnd - otherStart != last - start)
					{
						return false;
					}
					times.AddRange(this.Time);
					values.AddRange(this.Value);
					for (int i = start; i <= last; i++)
					{
						if (this.Time[i] != other.Time[i - start + otherStart])
						{
							return false;
						}
						// UsePreceding keeps this series' value, UseFollowing takes other's, and
						// UseAverage takes their mean.
						switch (stitchType)
						{
						case StitchTSType.UsePreceding:
							continue;
						case StitchTSType.UseFollowing:
							values[i] = other.Value[i - start + otherStart];
							continue;
						case StitchTSType.UseAverage:
							values[i] = (other.Value[i - start + otherStart] + this.Value[i]) / 2f;
							continue;
						default:
							continue;
						}
					}
					if (appendRest)
					{
						for (int i = otherEnd + 1; i < other.Time.Length; i++)
						{
							times.Add(other.Time[i]);
							values.Add(other.Value[i]);
						}
					}
					return true;
				}
				return false;
			}
			return false;
		}
		/// <summary>
		/// Appends other after this series when other starts strictly after this series ends. With
		/// fillGaps, zero points are placed one gapMinutes after the end and one gapMinutes before
		/// the restart. For a 60-minute gap value, an end at 10:00 and a restart at 14:00, zeros go
		/// at 11:00 and 13:00.
		/// </summary>
		private bool TryStitchAppend(TimeSeriesType other, List<DateTime> times, List<float> values, double gapMinutes, bool fillGaps)
		{
			int last = this.Time.Length - 1;
			if (other.Time[0] > this.Time[last])
			{
				times.AddRange(this.Time);
				values.AddRange(this.Value);
				if (fillGaps)
				{
					if ((other.Time[0] - this.Time[last]).TotalMinutes > gapMinutes)
					{
						DateTime gapStart = this.Time[last].AddMinutes(gapMinutes);
						if ((other.Time[0] - gapStart).TotalMinutes >= gapMinutes)
						{
							times.Add(gapStart);
							values.Add(0f);
						}
						DateTime gapEnd = other.Time[0].AddMinutes(-gapMinutes);
						if ((gapEnd - gapStart).TotalMinutes >= gapMinutes)
						{
							times.Add(gapEnd);
							values.Add(0f);
						}
					}
				}
				times.AddRange(other.Time);
				values.AddRange(other.Value);
				return true;
			}
			return false;
		}
		/// <summary>
		/// Linear interpolation between samples index and index+1. For values 2 and 6 over 60 s, a
		/// time 15 s in gives 2 + 4·15/60 = 3.
		/// </summary>
		internal float InterpolateValue(int index, DateTime time)
		{
			return (float)(this.Value[index] + (this.Value[index + 1] - this.Value[index]) * (time - this.Time[index]).TotalSeconds / (this.Time[index + 1] - this.Time[index]).TotalSeconds);
		}
		/// <summary>
		/// Returns the linked TTimeseries when FormTSEditor.IsLinked reports one. Otherwise it
		/// formats each sample as date, time and value strings.
		/// </summary>
		internal TTimeseries ToTTimeseries(bool useLink)
		{
			TTimeseries result;
            if (FormTSEditor.IsLinked(this, useLink, null, out result))
			{
				return result;
			}
			TTimeseries tTimeseries = new TTimeseries();
			tTimeseries.ID = this.ID;
			tTimeseries.Dates = new List<string>();
			tTimeseries.Times = new List<string>();
			tTimeseries.Values = new List<string>();
			for (int i = 0; i < this.Time.Length; i++)
			{
				tTimeseries.Dates.Add(this.Time[i].ToString("MM/dd/yyyy"));
				tTimeseries.Times.Add(this.Time[i].ToString("HH:mm:ss"));
				tTimeseries.Values.Add(this.Value[i].ToString());
			}
			return tTimeseries;
		}
		/// <summary>
		/// True when every value change comes within one second of the previous sample, which is
		/// the form SplitStepChanges produces.
		/// </summary>
		internal bool HasPulseChangesOnly()
		{
			if (this.Time != null && this.Time.Length >= 2)
			{
				for (int i = 1; i < this.Time.Length; i++)
				{
					if (this.Value[i] != this.Value[i - 1] && (this.Time[i] - this.Time[i - 1]).TotalSeconds > 1.0)
					{
						return false;
					}
				}
				return true;
			}
			return false;
		}
		/// <summary>
		/// Inserts a point one second before each change that follows a longer interval, holding
		/// the previous value, so the series plots as steps. 08:00=1, 09:00=4 gains 08:59:59=1.
		/// </summary>
		internal void SplitStepChanges()
		{
			if (this.Time != null && this.Time.Length >= 2)
			{
				List<DateTime> list = new List<DateTime>();
				List<float> values = new List<float>();
				list.Add(this.Time[0]);
				values.Add(this.Value[0]);
				for (int i = 1; i < this.Time.Length; i++)
				{
					if (this.Value[i] != this.Value[i - 1] && (this.Time[i] - this.Time[i - 1]).TotalSeconds > 1.0)
					{
						DateTime dateTime = this.Time[i].AddSeconds(-1.0);
						float item = this.Value[i - 1];
						list.Add(dateTime);
						values.Add(item);
					}
					list.Add(this.Time[i]);
					values.Add(this.Value[i]);
				}
				this.SetData(list, values, true);
			}
		}
		/// <summary>
		/// Multiplies every value by factor. It does not touch MaxMinSet or HasChanged.
		/// </summary>
		internal void ScaleValues(float factor)
		{
			if (this.Value != null && this.Value.Length != 0)
			{
				for (int i = 0; i < this.Value.Length; i++)
				{
					this.Value[i] = this.Value[i] * factor;
				}
			}
		}

        /// <summary>
        /// Walks the samples once, opening an above run when a value reaches lowerLimit and a below
        /// run when a value is at or under upperLimit. Each run is closed when the value leaves its
        /// range. A run still open at the last sample keeps its EndTime unassigned.
        /// </summary>
        private void FindEvents(out List<TimeRange> above, out List<TimeRange> below, ref SearchArgs args)
        {
            SearchState state = default(SearchState);
            TimeRange aboveRange = null;
            TimeRange belowRange = null;
            bool inAbove = false;
            bool inBelow = false;
            Queue<TimeRange> aboveQueue = new Queue<TimeRange>();
            Queue<TimeRange> belowQueue = new Queue<TimeRange>();
            state.Index2 = 0;
            while (state.Index2 < this.Value.Length)
            {
                if (this.Value[state.Index2] >= args.Thresholds.lowerLimit)
                {
                    if (!inAbove)
                    {
                        inAbove = true;
                        aboveRange = new TimeRange();
                        aboveRange.StartTime = this.InterpolateCrossing(args.Thresholds.lowerLimit, ref args, ref state);
                        aboveQueue.Enqueue(aboveRange);
                    }
                }
                else if (inAbove)
                {
                    inAbove = false;
                    aboveRange.EndTime = this.InterpolateCrossing(args.Thresholds.lowerLimit, ref args, ref state);
                }
                if (this.Value[state.Index2] <= args.Thresholds.upperLimit)
                {
                    if (!inBelow)
                    {
                        inBelow = true;
                        belowRange = new TimeRange();
                        belowRange.StartTime = this.InterpolateCrossing(args.Thresholds.upperLimit, ref args, ref state);
                        belowQueue.Enqueue(belowRange);
                    }
                }
                else if (inBelow)
                {
                    inBelow = false;
                    belowRange.EndTime = this.InterpolateCrossing(args.Thresholds.upperLimit, ref args, ref state);
                }
                state.Index2++;
            }
            // Runs are merged when the gap between them is within the thresholds' interval.
            above = TimeSeriesType.MergeCloseEvents(aboveQueue, args.Thresholds.interval);
            below = TimeSeriesType.MergeCloseEvents(belowQueue, args.Thresholds.interval);
        }

        /// <summary>
        /// With interpolation, returns the time between the previous and current samples at which
        /// the line crosses the threshold. Values 0 and 5 with threshold 1 cross at 1/5 of the
        /// interval. The first sample, or interpolation turned off, returns the sample's own time.
        /// </summary>
        private DateTime InterpolateCrossing(float threshold, ref SearchArgs args, ref SearchState state)
        {
            if (state.Index2 > 0 && args.Interpolate)
            {
                state.Seconds = (this.Time[state.Index2] - this.Time[state.Index2 - 1]).TotalSeconds;
                state.Seconds = state.Seconds * (threshold - this.Value[state.Index2 - 1]) / (this.Value[state.Index2] - this.Value[state.Index2 - 1]);
                return this.Time[state.Index2 - 1].AddSeconds(state.Seconds);
            }
            return this.Time[state.Index2];
        }

        /// <summary>
        /// Merges ranges in queue order when the next one starts no more than maxGapHours after the
        /// current one ends. Ranges 0–1 h and 1.5–2 h with a 1-hour limit become 0–2 h.
        /// </summary>
        internal static List<TimeRange> MergeCloseEvents(Queue<TimeRange> queue, float maxGapHours)
		{
			List<TimeRange> list = new List<TimeRange>();
			TimeRange current = null;
			while (queue.Count > 0)
			{
				TimeRange next = queue.Dequeue();
				if (current == null)
				{
					current = next;
					list.Add(next);
				}
				else
				{
					TimeSpan timeSpan = next.StartTime - current.EndTime;
					if (timeSpan.TotalHours <= maxGapHours)
					{
						current.EndTime = next.EndTime;
					}
					else
					{
						current = next;
						list.Add(next);
					}
				}
			}
			return list;
		}

        /// <summary>
        /// Search parameters passed by ref through FindEvents and InterpolateCrossing.
        /// </summary>
        private struct SearchArgs
        {
            public TimeSeriesType Series;
            public FunctionDisplayInfo Thresholds;
            public bool Interpolate;
        }

        /// <summary>
        /// Scan position shared by FindEvents and InterpolateCrossing; Index2 is the current sample
        /// and Seconds holds the last interpolated offset.
        /// </summary>
        private struct SearchState
        {
            public int Index2;
            public double Seconds;
        }
    }
}
