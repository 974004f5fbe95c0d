/*
 * Finds and stores ranges of a time series that need treatment, sorted by check and by data kind,
 * and shows them in a grid. Analyze clears Records and runs each check that Settings turns on:
 * events-file coverage, maintenance gaps, thresholds, rate of change, comparison with a base
 * series and missing data. Each check appends StormEvent ranges, then MergeGlobalRecords adds
 * merged Global ranges and every record gets a 1-based label. LoadFromFile instead restores the
 * settings and records from a binary block at FileOffset in the location file. Treatment groups
 * are built from Records on first use and dropped by Analyze and Reset; grid reads go through the
 * selected group, the current data type and ValueCount.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Windows.Forms;
using PCSWMM;
using PCSWMM.Enums;
using StormEvent = DisaggregationEngine.StormEvent;

/// <summary>
/// Implements IGrid so a grid can page through the series samples or, when a treatment group is
/// selected, through that group's flagged rows only.
/// </summary>
public class TimeSeriesTreatment : IGrid
{
	internal bool get_IsLoaded()
	{
		return this.isLoaded;
	}

	/// <summary>
	/// Builds the groups on first request; Analyze and Reset set the array to null, so the next
	/// call rebuilds it from the current Records.
	/// </summary>
	internal TreatmentPlan[] get_TreatmentGroups()
	{
		if (this.treatmentGroups == null)
		{
			this.BuildTreatmentGroups();
		}
		return this.treatmentGroups;
	}

	internal PCSWMM.Enums.DataType get_CurrentDataType()
	{
		return this.currentDataType;
	}

	/// <summary>
	/// ValueCount depends on both the data type and the current treatment but is recomputed only
	/// here, so callers must set the treatment first and the data type second.
	/// </summary>
	internal void set_CurrentDataType(PCSWMM.Enums.DataType dataType)
	{
		this.currentDataType = dataType;
		this.UpdateValueCount();
	}

	internal PCSWMM.Enums.TreatmentType get_CurrentTreatment()
	{
		return this.currentTreatment;
	}

	/// <summary>
	/// Selects the first group whose TreatmentType matches; selectedGroup stays null when none
	/// does, and the grid then shows unfiltered rows. The loop calls get_TreatmentGroups, so the
	/// groups are built here if needed.
	/// </summary>
	internal void set_CurrentTreatment(PCSWMM.Enums.TreatmentType treatmentType)
	{
		this.currentTreatment = treatmentType;
		this.selectedGroup = null;
		int index = 0;
		while (index < this.get_TreatmentGroups().Length)
		{
			if (this.treatmentGroups[index].TreatmentType == this.currentTreatment)
			{
				this.selectedGroup = this.treatmentGroups[index];
				return;
			}
			index++;
		}
	}

	internal TreatmentPlan get_SelectedGroup()
	{
		return this.selectedGroup;
	}

	internal TimeSeriesTreatment(LocationFile locationFile)
	{
		this.locationFile = locationFile;
		this.Settings = new SeriesSettings();
		this.Records = new List<StormEvent>();
		this.isLoaded = false;
	}

	/// <summary>
	/// For example, a series named "S1" with three records gives "S1(3 exceptions)".
	/// </summary>
	public override string ToString()
	{
		return this.SeriesName + string.Format("({0} exceptions)", this.Records.Count);
	}

	/// <summary>
	/// Sets the row count the grid may show: the total length of the current group's Primary ranges
	/// for kind B, of its Secondary ranges for kind C, zero for Missing, and otherwise the number
	/// of samples. It stays zero when the series or its time array is null or empty.
	/// </summary>
	private void UpdateValueCount()
	{
		this.ValueCount = 0;
		if (this.get_CurrentDataType() == PCSWMM.Enums.DataType.B)
		{
			int index = this.TreatmentIndex(this.get_CurrentTreatment());
			this.ValueCount = this.get_TreatmentGroups()[index].Primary.TotalLength;
			return;
		}
		if (this.get_CurrentDataType() == PCSWMM.Enums.DataType.C)
		{
			int index2 = this.TreatmentIndex(this.get_CurrentTreatment());
			this.ValueCount = this.get_TreatmentGroups()[index2].Secondary.TotalLength;
			return;
		}
		if (this.get_CurrentDataType() == PCSWMM.Enums.DataType.Missing)
		{
			this.ValueCount = 0;
			return;
		}
		TimeSeriesType series = this.TimeSeries;
		if (series == null)
		{
			return;
		}
		DateTime[] time = series.Time;
		if (time == null || time.Length == 0)
		{
			return;
		}
		this.ValueCount = series.Time.Length;
	}

	/// <summary>
	/// Creates six plans: Global at index 0, and indexes 1 to 5 taken in order from
	/// FormDataTreatment.treatmentTypes. For each plan, the matching records of kind B and of kind
	/// C are copied, merged into sorted ranges that do not overlap, and turned into sample-index
	/// segments. Kind B goes to Primary and kind C to Secondary. Records of any other kind, such as
	/// Missing, are not placed in any group.
	/// </summary>
	private void BuildTreatmentGroups()
	{
		List<StormEvent> typeBRecords = new List<StormEvent>();
		List<StormEvent> typeCRecords = new List<StormEvent>();
		this.treatmentGroups = new TreatmentPlan[6];
		this.treatmentGroups[0] = new TreatmentPlan(PCSWMM.Enums.TreatmentType.Global);
		for (int i = 1; i < this.treatmentGroups.Length; i++)
		{
			this.treatmentGroups[i] = new TreatmentPlan(FormDataTreatment.treatmentTypes[i - 1]);
		}
		for (int j = 0; j < this.treatmentGroups.Length; j++)
		{
			// The two buffers are reused for every group, so they are emptied before each group
			// collects its records.
			typeBRecords.Clear();
			typeCRecords.Clear();
			for (int k = 0; k < this.Records.Count; k++)
			{
				if (this.Records[k].Treatment == this.treatmentGroups[j].TreatmentType)
				{
					if (this.Records[k].DataKind == PCSWMM.Enums.DataType.B)
					{
						typeBRecords.Add(this.Records[k].Clone2());
					}
					else if (this.Records[k].DataKind == PCSWMM.Enums.DataType.C)
					{
						typeCRecords.Add(this.Records[k].Clone2());
					}
				}
			}
			if (typeBRecords.Count > 0)
			{
				typeBRecords = TimeSeriesTreatment.MergeRanges(typeBRecords, PCSWMM.Enums.DataType.B, true);
				List<Segment> typeBSegments = new List<Segment>();
				for (int l = 0; l < typeBRecords.Count; l++)
				{
					typeBSegments.Add(this.ToTreatmentRange(typeBRecords[l]));
				}
				this.treatmentGroups[j].Primary.Assign(typeBSegments);
			}
			if (typeCRecords.Count > 0)
			{
				typeCRecords = TimeSeriesTreatment.MergeRanges(typeCRecords, PCSWMM.Enums.DataType.C, true);
				List<Segment> typeCSegments = new List<Segment>();
				for (int m = 0; m < typeCRecords.Count; m++)
				{
					typeCSegments.Add(this.ToTreatmentRange(typeCRecords[m]));
				}
				this.treatmentGroups[j].Secondary.Assign(typeCSegments);
			}
		}
	}

	/// <summary>
	/// Reports the full sample count, not ValueCount, so the grid size does not depend on the
	/// selected group.
	/// </summary>
	int IGrid.GetSize()
	{
		if (this.TimeSeries != null && this.TimeSeries.Time != null)
		{
			return this.TimeSeries.Time.Length;
		}
		return 0;
	}

	object IGrid.GetValue(int row, int column)
	{
		return this.GetValueAt(row, column);
	}

	/// <summary>
	/// Returns null for rows outside both the sample count and ValueCount. With a selected group of
	/// kind B or C, the row is first mapped through that group's Primary or Secondary lookup. A
	/// negative lookup result leaves the row unchanged. Column 0 is the time, column 1 the value,
	/// columns 2 to 8 the treatment label and any other column null.
	/// </summary>
	protected object GetValueAt(int row, int column)
	{
		if (row < 0 || this.TimeSeries == null || row >= this.TimeSeries.Time.Length || row >= this.ValueCount || row < 0)
		{
			return null;
		}
		if (this.selectedGroup != null)
		{
			int mappedRow = -1;
			if (this.get_CurrentDataType() == PCSWMM.Enums.DataType.B)
			{
				mappedRow = this.selectedGroup.Primary[row];
			}
			else if (this.get_CurrentDataType() == PCSWMM.Enums.DataType.C)
			{
				mappedRow = this.selectedGroup.Secondary[row];
			}
			if (mappedRow >= 0)
			{
				row = mappedRow;
			}
		}
		if (row == -1)
		{
			return null;
		}
		if (column == 0)
		{
			return this.TimeSeries.Time[row];
		}
		if (column == 1)
		{
			return this.TimeSeries.Value[row];
		}
		if (column <= 1 || column >= 9)
		{
			return null;
		}
		return this.GetTreatmentLabel(row, column);
	}

	/// <summary>
	/// Columns 2 to 7 map to groups 0 to 5, so column 8 becomes index 6 and yields null. Secondary
	/// is tested before Primary, so a row in both kinds of range shows the kind C label.
	/// </summary>
	private object GetTreatmentLabel(int row, int column)
	{
		column -= 2;
		if (column >= 6 || column < 0)
		{
			return null;
		}
		if (this.get_TreatmentGroups()[column].Secondary.Contains(row))
		{
			return DataTreatment.GetTypeCLabel();
		}
		if (this.get_TreatmentGroups()[column].Primary.Contains(row))
		{
			return DataTreatment.GetTypeBLabel();
		}
		return null;
	}

	/// <summary>
	/// Gives the position in treatmentGroups where a treatment's plan is expected to be; types not
	/// listed, including Global, map to 0.
	/// </summary>
	public int TreatmentIndex(PCSWMM.Enums.TreatmentType treatmentType)
	{
		int result;
		switch (treatmentType)
		{
		case PCSWMM.Enums.TreatmentType.SensorPerformance:
			result = 1;
			break;
		case PCSWMM.Enums.TreatmentType.SensorRange:
			result = 2;
			break;
		case PCSWMM.Enums.TreatmentType.LocalRange:
			result = 3;
			break;
		case PCSWMM.Enums.TreatmentType.MaintenanceDelay:
			result = 4;
			break;
		case PCSWMM.Enums.TreatmentType.VariationSpeed:
			result = 5;
			break;
		case PCSWMM.Enums.TreatmentType.MaterialRedundancy:
			result = 6;
			break;
		default:
			result = 0;
			break;
		}
		return result;
	}

	/// <summary>
	/// Uses the record's Index and Rank directly as the segment bounds when they form a usable
	/// range: Index at least 0, Rank above Index and Rank no more than the sample count. Otherwise
	/// it binary-searches the start time over the whole series, then the end time from the start
	/// index on.
	/// </summary>
	internal Segment ToTreatmentRange(StormEvent record)
	{
		TimeSeriesType series = this.TimeSeries;
		int start;
		int end;
		if (record.Rank > record.Index && record.Index >= 0 && record.Rank <= series.Time.Length)
		{
			start = record.Index;
			end = record.Rank;
		}
		else
		{
			start = series.BinarySearchIndex(record.StartTime, 0, series.Time.Length);
			end = series.BinarySearchIndex(record.EndTime, start, series.Time.Length);
		}
		return new Segment
		{
			Start = start,
			End = end
		};
	}

	bool IGrid.TrySetValue(int row, int column, object value)
	{
		return this.IsValueValid(row, column, value);
	}

	protected bool IsValueValid(int row, int column, object value)
	{
		return true;
	}

	/// <summary>
	/// Reads the block at FileOffset as: an Int32 count, that many strings, an Int32 record count,
	/// then for each record two OLE Automation dates (start, end) and two bytes (treatment, data
	/// kind). The strings use UTF-16 when encodingMode is 1 and code page 1252 otherwise. Records
	/// read here are appended to whatever Records already holds. Returns false without reading when
	/// the file is absent, FileOffset is 0 or the file is under 56 bytes. Errors show a dialog and
	/// return false.
	/// </summary>
	internal bool LoadFromFile()
	{
		FileStream fileStream = null;
		BinaryReader binaryReader = null;
		bool result;
		try
		{
			if (!File.Exists(this.locationFile.DptPath))
			{
				result = false;
			}
			else if (this.FileOffset == 0L)
			{
				result = false;
			}
			else
			{
				fileStream = new FileStream(this.locationFile.DptPath, FileMode.Open, FileAccess.Read);
				if (fileStream.Length < 56L)
				{
					result = false;
				}
				else
				{
					Encoding encoding;
					if (this.locationFile.encodingMode == 1)
					{
						encoding = Encoding.Unicode;
					}
					else
					{
						encoding = Encoding.GetEncoding(1252);
					}
					binaryReader = new BinaryReader(fileStream);
					binaryReader.BaseStream.Seek(this.FileOffset, SeekOrigin.Begin);
					int settingCount = binaryReader.ReadInt32();
					List<string> settingLines = new List<string>();
					for (int i = 0; i < settingCount; i++)
					{
						string item = BinaryFileStore.ReadString(binaryReader, encoding);
						settingLines.Add(item);
					}
					this.ParseSettings(settingLines);
					int recordCount = binaryReader.ReadInt32();
					// An exception while reading one record is caught, and the loop goes on to the
					// next count.
					for (int j = 0; j < recordCount; j++)
					{
						try
						{
							StormEvent record = new StormEvent();
							double oadate = binaryReader.ReadDouble();
							record.StartTime = DateTime.FromOADate(oadate);
							oadate = binaryReader.ReadDouble();
							record.EndTime = DateTime.FromOADate(oadate);
							record.Duration = record.EndTime - record.StartTime;
							byte b = binaryReader.ReadByte();
							record.Treatment = (PCSWMM.Enums.TreatmentType)b;
							b = binaryReader.ReadByte();
							record.DataKind = (PCSWMM.Enums.DataType)b;
							this.Records.Add(record);
						}
						catch
						{
						}
					}
					// Each record is linked to the series and numbered from 1 in file order.
					for (int k = 0; k < this.Records.Count; k++)
					{
						this.Records[k].AssignFromSeries(this.TimeSeries);
						this.Records[k].Label = string.Format("{0}", k + 1);
					}
					this.isLoaded = true;
					// The reader is closed and both references are cleared on success, so the
					// finally block closes nothing twice. Closing a BinaryReader also closes its
					// stream, which is why finally closes the stream only when no reader exists.
					binaryReader.Close();
					binaryReader = null;
					fileStream = null;
					result = true;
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
			if (binaryReader != null)
			{
				binaryReader.Close();
			}
			else if (fileStream != null)
			{
				fileStream.Close();
			}
		}
		return result;
	}

	/// <summary>
	/// Loads from the file on first use if not yet loaded. Passing the DataType enum's default
	/// value returns every data kind for the treatment. The returned list holds the same record
	/// objects as Records, so changes to them show in this instance.
	/// </summary>
	internal List<StormEvent> GetRecords(PCSWMM.Enums.TreatmentType treatmentType, PCSWMM.Enums.DataType dataType)
	{
		if (!this.isLoaded)
		{
			this.LoadFromFile();
		}
		List<StormEvent> list = new List<StormEvent>();
		for (int i = 0; i < this.Records.Count; i++)
		{
			if (this.Records[i].Treatment == treatmentType)
			{
				if (dataType == default(PCSWMM.Enums.DataType))
				{
					list.Add(this.Records[i]);
				}
				else if (this.Records[i].DataKind == dataType)
				{
					list.Add(this.Records[i]);
				}
			}
		}
		return list;
	}

	/// <summary>
	/// Writes one "key=value" line per setting, starting with the version line. Booleans are
	/// written by string.Format, as "True" or "False". ParseSettings reads the same keys back.
	/// </summary>
	internal List<string> SerializeSettings()
	{
		List<string> list = new List<string>();
		string format = "{0}={1}";
		list.Add(TimeSeriesTreatment.VersionLine);
		list.Add(string.Format(format, TimeSeriesTreatment.SelectedSeriesKey, this.SeriesName));
		list.Add(string.Format(format, TimeSeriesTreatment.Treatment1Key, this.Settings.isEnabled));
		list.Add(string.Format(format, TimeSeriesTreatment.Treatment2Key, this.Settings.isVisible));
		list.Add(string.Format(format, TimeSeriesTreatment.Treatment3Key, this.Settings.isLocked));
		list.Add(string.Format(format, TimeSeriesTreatment.Treatment4Key, this.Settings.isSelected));
		list.Add(string.Format(format, TimeSeriesTreatment.Treatment5Key, this.Settings.isChanged));
		list.Add(string.Format(format, TimeSeriesTreatment.Treatment6Key, this.Settings.isReadOnly));
		list.Add(string.Format(format, TimeSeriesTreatment.Treatment7Key, this.Settings.isDefault));
		list.Add(string.Format(format, TimeSeriesTreatment.FilePathKey, this.Settings.label));
		list.Add(string.Format(format, TimeSeriesTreatment.DaysKey, this.Settings.index));
		list.Add(string.Format(format, TimeSeriesTreatment.MaxCKey, this.Settings.endValue));
		list.Add(string.Format(format, TimeSeriesTreatment.MinCKey, this.Settings.stepValue));
		list.Add(string.Format(format, TimeSeriesTreatment.MaxBKey, this.Settings.minValue));
		list.Add(string.Format(format, TimeSeriesTreatment.MinBKey, this.Settings.maxValue));
		list.Add(string.Format(format, TimeSeriesTreatment.MaxRateKey, this.Settings.defaultValue));
		list.Add(string.Format(format, TimeSeriesTreatment.BaseSeriesKey, this.Settings.unit));
		list.Add(string.Format(format, TimeSeriesTreatment.DifferenceKey, this.Settings.baseValue));
		list.Add(string.Format(format, TimeSeriesTreatment.MaxIntervalKey, this.Settings.startValue));
		return list;
	}

	/// <summary>
	/// Starts from a fresh SeriesSettings, so keys absent from the lines keep that object's
	/// defaults. SeriesName is set only when its key is present. Each line is split at its first
	/// '=', so values may themselves contain '='. Lines with no '=' or with '=' first are skipped,
	/// and unknown keys, including the version line, are ignored.
	/// </summary>
	private void ParseSettings(List<string> lines)
	{
		if (lines == null)
		{
			return;
		}
		this.Settings = new SeriesSettings();
		for (int i = 0; i < lines.Count; i++)
		{
			string text = lines[i];
			int separator = text.IndexOf('=');
			if (separator > 0)
			{
				string key = text.Substring(0, separator);
				string value = text.Substring(separator + 1);
				if (key == TimeSeriesTreatment.SelectedSeriesKey)
				{
					this.SeriesName = value;
				}
				else if (key == TimeSeriesTreatment.Treatment1Key)
				{
					this.Settings.isEnabled = AppHelpers.ToBoolOrFalse(value);
				}
				else if (key == TimeSeriesTreatment.Treatment2Key)
				{
					this.Settings.isVisible = AppHelpers.ToBoolOrFalse(value);
				}
				else if (key == TimeSeriesTreatment.Treatment3Key)
				{
					this.Settings.isLocked = AppHelpers.ToBoolOrFalse(value);
				}
				else if (key == TimeSeriesTreatment.Treatment4Key)
				{
					this.Settings.isSelected = AppHelpers.ToBoolOrFalse(value);
				}
				else if (key == TimeSeriesTreatment.Treatment5Key)
				{
					this.Settings.isChanged = AppHelpers.ToBoolOrFalse(value);
				}
				else if (key == TimeSeriesTreatment.Treatment6Key)
				{
					this.Settings.isReadOnly = AppHelpers.ToBoolOrFalse(value);
				}
				else if (key == TimeSeriesTreatment.Treatment7Key)
				{
					this.Settings.isDefault = AppHelpers.ToBoolOrFalse(value);
				}
				else if (key == TimeSeriesTreatment.FilePathKey)
				{
					this.Settings.label = value;
				}
				else if (key == TimeSeriesTreatment.DaysKey)
				{
					this.Settings.index = AppHelpers.ToIntOrZero(value);
				}
				else if (key == TimeSeriesTreatment.MaxCKey)
				{
					this.Settings.endValue = AppHelpers.ParseDoubleOrZero(value);
				}
				else if (key == TimeSeriesTreatment.MinCKey)
				{
					this.Settings.stepValue = AppHelpers.ParseDoubleOrZero(value);
				}
				else if (key == TimeSeriesTreatment.MaxBKey)
				{
					this.Settings.minValue = AppHelpers.ParseDoubleOrZero(value);
				}
				else if (key == TimeSeriesTreatment.MinBKey)
				{
					this.Settings.maxValue = AppHelpers.ParseDoubleOrZero(value);
				}
				else if (key == TimeSeriesTreatment.MaxRateKey)
				{
					this.Settings.defaultValue = AppHelpers.ParseDoubleOrZero(value);
				}
				else if (key == TimeSeriesTreatment.BaseSeriesKey)
				{
					this.Settings.unit = value;
				}
				else if (key == TimeSeriesTreatment.DifferenceKey)
				{
					this.Settings.baseValue = AppHelpers.ParseDoubleOrZero(value);
				}
				else if (key == TimeSeriesTreatment.MaxIntervalKey)
				{
					this.Settings.startValue = AppHelpers.ParseDoubleOrZero(value);
				}
			}
		}
	}

	/// <summary>
	/// Sets the progress bar to nine steps and advances it after each check. The checks append to
	/// Records in a fixed order, then MergeGlobalRecords combines them into Global ranges. Every
	/// record is then linked to the series and numbered. On success the location file is marked
	/// dirty and the instance counts as loaded. Any exception shows a dialog, and the cursor and
	/// progress bar are always restored.
	/// </summary>
	internal void Analyze()
	{
		FormMain mainForm = AppContext.MainForm;
		// Dropping the groups makes the next access rebuild them from the new Records.
		this.treatmentGroups = null;
		try
		{
			AppHelpers.ShowWaitCursor();
			string text = string.Format(Localizer2.GetLocalizedString("4579"), this.SeriesName);
			mainForm.SetProgressBar(text, 9);
			TimeSeriesType series = this.TimeSeries;
			this.Records.Clear();
			StringBuilder messages = new StringBuilder();
			if (this.Settings.isEnabled)
			{
				List<StormEvent> events = EventsFile.Load(this.Settings.label, null);
				// An empty events file stops the whole analysis after a message. Records has
				// already been cleared by then, and isLoaded is left as it was.
				if (events.Count == 0)
				{
					FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("4580"), MessageBoxIcon.Asterisk);
					return;
				}
				StormEvent seriesRange = new StormEvent();
				seriesRange.StartTime = series.Time[0];
				seriesRange.EndTime = series.Time[series.Time.Length - 1];
				seriesRange.Duration = seriesRange.EndTime - seriesRange.StartTime;
				for (int i = 0; i < events.Count; i++)
				{
					StormEvent stormEvent = events[i];
					// Events not inside the series' time span are reported in the log text and
					// skipped. Those inside become kind C SensorPerformance ranges snapped to
					// sample midpoints.
					if (!seriesRange.Contains(stormEvent))
					{
						messages.AppendLine(string.Format(Localizer2.GetLocalizedString("4581"), stormEvent.StartTime, stormEvent.EndTime, series.ID));
					}
					else
					{
						stormEvent.DataKind = PCSWMM.Enums.DataType.C;
						stormEvent.Treatment = PCSWMM.Enums.TreatmentType.SensorPerformance;
						this.SnapToSeries(stormEvent, series);
						this.Records.Add(stormEvent);
					}
				}
				mainForm.SetRange(1, 1);
				// Sorted event start times, padded with the series' first and last times, are
				// scanned for gaps longer than days+1. For example, with days = 3, a start at day
				// 0 and the next at day 10 gives a gap of 10, which is more than 4 and more than
				// 7. That yields a kind B range from day 4 to day 7 and a kind C range from day 7
				// to day 10, both MaintenanceDelay. A gap of 6 would yield only a kind B range
				// from day 4 to day 6.
				if (this.Settings.isSelected && this.Records.Count > 0)
				{
					List<DateTime> startTimes = new List<DateTime>();
					double days = (double)this.Settings.index;
					for (int j = 0; j < this.Records.Count; j++)
					{
						startTimes.Add(this.Records[j].StartTime);
					}
					startTimes.Sort();
					if (startTimes[0] > series.Time[0])
					{
						startTimes.Insert(0, series.Time[0]);
					}
					if (startTimes[startTimes.Count - 1] < series.Time[series.Time.Length - 1])
					{
						startTimes.Add(series.Time[series.Time.Length - 1]);
					}
					for (int k = 1; k < startTimes.Count; k++)
					{
						DateTime previous = startTimes[k - 1];
						DateTime next = startTimes[k];
						TimeSpan gap = next - previous;
						if (gap.TotalDays > days + 1.0)
						{
							StormEvent delayed = new StormEvent();
							delayed.StartTime = previous.AddDays(days + 1.0);
							if (gap.TotalDays > days * 2.0 + 1.0)
							{
								StormEvent overdue = new StormEvent();
								overdue.StartTime = previous.AddDays(days * 2.0 + 1.0);
								overdue.EndTime = next;
								overdue.Duration = next - overdue.StartTime;
								overdue.DataKind = PCSWMM.Enums.DataType.C;
								overdue.Treatment = PCSWMM.Enums.TreatmentType.MaintenanceDelay;
								this.SnapToSeries(overdue, series);
								this.Records.Add(overdue);
								delayed.EndTime = overdue.StartTime;
							}
							else
							{
								delayed.EndTime = next;
							}
							delayed.DataKind = PCSWMM.Enums.DataType.B;
							delayed.Treatment = PCSWMM.Enums.TreatmentType.MaintenanceDelay;
							delayed.Duration = delayed.EndTime - delayed.StartTime;
							this.SnapToSeries(delayed, series);
							this.Records.Add(delayed);
						}
					}
				}
				events.Clear();
			}
			mainForm.SetRange(2, 1);
			// Values above one bound and below another become SensorRange ranges of kind C; the
			// LocalRange block below does the same with kind B.
			if (this.Settings.isVisible)
			{
				this.FindAbove(this.Settings.endValue, PCSWMM.Enums.DataType.C, PCSWMM.Enums.TreatmentType.SensorRange);
				this.FindBelow(this.Settings.stepValue, PCSWMM.Enums.DataType.C, PCSWMM.Enums.TreatmentType.SensorRange);
			}
			mainForm.SetRange(3, 1);
			if (this.Settings.isLocked)
			{
				this.FindAbove(this.Settings.minValue, PCSWMM.Enums.DataType.B, PCSWMM.Enums.TreatmentType.LocalRange);
				this.FindBelow(this.Settings.maxValue, PCSWMM.Enums.DataType.B, PCSWMM.Enums.TreatmentType.LocalRange);
			}
			mainForm.SetRange(4, 1);
			if (this.Settings.isChanged)
			{
				this.FindFastVariation(this.Settings.defaultValue);
			}
			mainForm.SetRange(5, 1);
			if (this.Settings.isReadOnly)
			{
				this.CompareWithBaseSeries();
			}
			mainForm.SetRange(6, 1);
			if (this.Settings.isDefault)
			{
				this.FindMissingData(messages);
			}
			mainForm.SetRange(7, 1);
			this.MergeGlobalRecords();
			mainForm.SetRange(8, 1);
			mainForm.SetProgressBar(text, this.Records.Count);
			// After the checks the bar is reset to the record count and moved about once per
			// step+1 records. For example, 250 records give step 2, so the bar moves on every
			// third record.
			int step = this.Records.Count / 100;
			int counter = 0;
			for (int l = 0; l < this.Records.Count; l++)
			{
				this.Records[l].AssignFromSeries(series);
				this.Records[l].Label = string.Format("{0}", l + 1);
				counter++;
				if (counter > step)
				{
					counter = 0;
					mainForm.SetRange(l, 1);
				}
			}
			this.locationFile.isDirty = true;
			this.isLoaded = true;
			if (messages.Length > 0)
			{
				AppContext.MainForm.WriteLogMessage(messages.ToString(), AppConstants.ApplicationTitle);
			}
		}
		catch (Exception exception)
		{
			AppHelpers.ShowErrorDialog(exception, null);
		}
		finally
		{
			AppHelpers.ResetCursor();
			mainForm.CloseBar();
		}
	}

	/// <summary>
	/// Moves both ends of a record onto sample-interval midpoints, or onto the series ends, and
	/// recomputes Duration from them.
	/// </summary>
	private void SnapToSeries(StormEvent record, TimeSeriesType series)
	{
		record.StartTime = this.SnapTime(record.StartTime, series);
		record.EndTime = this.SnapTime(record.EndTime, series);
		record.Duration = record.EndTime - record.StartTime;
	}

	/// <summary>
	/// Times at or before the first sample clamp to it, and times at or after the last sample clamp
	/// to it. Any other time moves to the midpoint of the interval (previous, next] that holds it.
	/// For example, with samples at 10:00 and 10:10, both 10:03 and 10:10 become 10:05. The series
	/// must have at least one sample.
	/// </summary>
	private DateTime SnapTime(DateTime time, TimeSeriesType series)
	{
		if (time <= series.Time[0])
		{
			return series.Time[0];
		}
		if (time >= series.Time[series.Time.Length - 1])
		{
			return series.Time[series.Time.Length - 1];
		}
		for (int i = 1; i < series.Time.Length; i++)
		{
			if (series.Time[i - 1] < time && time <= series.Time[i])
			{
				TimeSpan interval = series.Time[i] - series.Time[i - 1];
				time = series.Time[i - 1].AddSeconds(interval.TotalSeconds / 2.0);
				break;
			}
		}
		return time;
	}

	/// <summary>
	/// Merges all kind B records and all kind C records into separate sorted lists, then combines
	/// them so kind C wins where the two overlap. Every result is marked Global and appended to
	/// Records. When the missing-data check is on, Global copies of the Missing records are added
	/// as well.
	/// </summary>
	private void MergeGlobalRecords()
	{
		List<StormEvent> typeBRanges = TimeSeriesTreatment.MergeRanges(this.Records, PCSWMM.Enums.DataType.B, true);
		List<StormEvent> typeCRanges = TimeSeriesTreatment.MergeRanges(this.Records, PCSWMM.Enums.DataType.C, true);
		List<StormEvent> globalRanges = this.CombineRanges(typeBRanges, typeCRanges);
		if (this.Settings.isDefault)
		{
			for (int i = 0; i < this.Records.Count; i++)
			{
				StormEvent record = this.Records[i];
				if (record.DataKind == PCSWMM.Enums.DataType.Missing)
				{
					record = record.Clone2();
					record.Treatment = PCSWMM.Enums.TreatmentType.Global;
					globalRanges.Add(record);
				}
			}
		}
		if (globalRanges != null && globalRanges.Count > 0)
		{
			this.Records.AddRange(globalRanges);
		}
	}

	/// <summary>
	/// Builds a time-sorted list of copies of the records of the given kind (or all records when
	/// filterByType is false), where overlapping entries have been joined. Each copy goes to the
	/// front, to the end, into a gap between two entries, or into the first entry it overlaps. That
	/// entry then takes in the record and any later entries it reaches. For example,
	/// [1-3],[5-7],[9-10] plus 2-6 gives [1-7],[9-10]: the first entry grows to 6, then to 7 from
	/// the second entry, which is removed.
	/// </summary>
	internal static List<StormEvent> MergeRanges(List<StormEvent> records, PCSWMM.Enums.DataType dataType, bool filterByType = true)
	{
		List<StormEvent> list = new List<StormEvent>();
		for (int i = 0; i < records.Count; i++)
		{
			if (records[i].DataKind == dataType || !filterByType)
			{
				StormEvent record = records[i].Clone2();
				if (list.Count == 0)
				{
					list.Add(record);
				}
				else if (record.EndTime < list[0].StartTime)
				{
					list.Insert(0, record);
				}
				else if (record.StartTime > list[list.Count - 1].EndTime)
				{
					list.Add(record);
				}
				else
				{
					int overlapIndex = -1;
					for (int j = 0; j < list.Count; j++)
					{
						if (list[j].OverlapsWith(record))
						{
							overlapIndex = j;
							break;
						}
						if (j > 0 && list[j - 1].EndTime < record.StartTime && record.EndTime < list[j].StartTime)
						{
							list.Insert(j, record);
							break;
						}
					}
					if (overlapIndex >= 0)
					{
						// Finds the first later entry the new record does not reach; every entry
						// between it and the overlapped one is swallowed.
						int firstOutside = -1;
						for (int k = overlapIndex + 1; k < list.Count; k++)
						{
							if (!list[k].OverlapsWith(record))
							{
								firstOutside = k;
								break;
							}
						}
						if (!list[overlapIndex].Contains(record))
						{
							list[overlapIndex].ExpandTo(record);
							// When the record reaches every later entry, the overlapped entry is
							// stretched to the last entry's end and all later entries are removed.
							if (firstOutside < 0)
							{
								list[overlapIndex].ExpandTo(list[list.Count - 1]);
								for (int l = list.Count - 1; l > overlapIndex; l--)
								{
									list.RemoveAt(l);
								}
							}
							else
							{
								int lastInside = firstOutside - 1;
								if (lastInside > overlapIndex)
								{
									// The last swallowed entry may end after the record, so its
									// end is kept by expanding to it before it is removed.
									if (list[lastInside].EndTime > record.EndTime)
									{
										list[overlapIndex].ExpandTo(list[lastInside]);
									}
									while (lastInside > overlapIndex)
									{
										list.RemoveAt(lastInside);
										lastInside--;
									}
								}
							}
						}
					}
				}
			}
		}
		return list;
	}

	/// <summary>
	/// Combines merged kind B and kind C lists into one sorted list marked Global. When only one
	/// list has entries, it is used as it stands. Otherwise each kind C range is laid over the kind
	/// B list, cutting back or replacing the kind B entries it covers. For example, B [0-10] with C
	/// [3-5] becomes [0-3] B, [3-5] C, [5-10] B. Both lists are changed in place, and the returned
	/// list is one of them.
	/// </summary>
	private List<StormEvent> CombineRanges(List<StormEvent> typeBRanges, List<StormEvent> typeCRanges)
	{
		List<StormEvent> list = null;
		if (typeBRanges != null && typeBRanges.Count != 0)
		{
			if (typeCRanges == null || typeCRanges.Count == 0)
			{
				list = typeBRanges;
			}
		}
		else
		{
			list = typeCRanges;
		}
		if (list != null)
		{
			for (int i = 0; i < list.Count; i++)
			{
				list[i].Treatment = PCSWMM.Enums.TreatmentType.Global;
			}
			return list;
		}
		list = typeBRanges;
		for (int j = 0; j < list.Count; j++)
		{
			list[j].Treatment = PCSWMM.Enums.TreatmentType.Global;
		}
		for (int k = 0; k < typeCRanges.Count; k++)
		{
			StormEvent range = typeCRanges[k];
			range.Treatment = PCSWMM.Enums.TreatmentType.Global;
			if (range.EndTime < list[0].StartTime)
			{
				list.Insert(0, range);
			}
			else if (range.StartTime > list[list.Count - 1].EndTime)
			{
				list.Add(range);
			}
			else
			{
				int overlapIndex = -1;
				// Only kind B entries are tested, so a kind C range never merges with one placed
				// earlier.
				for (int l = 0; l < list.Count; l++)
				{
					if (list[l].DataKind == PCSWMM.Enums.DataType.B)
					{
						if (list[l].OverlapsWith(range))
						{
							overlapIndex = l;
							break;
						}
						if (l > 0 && list[l - 1].EndTime < range.StartTime && range.EndTime < list[l].StartTime)
						{
							list.Insert(l, range);
							break;
						}
					}
				}
				if (overlapIndex >= 0)
				{
					// Marks the last kind B entry the range still reaches, for trimming later; it
					// stays -1 when every later kind B entry overlaps.
					int lastOverlap = -1;
					for (int m = overlapIndex + 1; m < list.Count; m++)
					{
						if (list[m].DataKind == PCSWMM.Enums.DataType.B && !list[m].OverlapsWith(range))
						{
							lastOverlap = m - 1;
							break;
						}
					}
					// A kind C range with the same bounds as the kind B entry replaces it
					// outright.
					if (list[overlapIndex].StartTime == range.StartTime && list[overlapIndex].EndTime == range.EndTime)
					{
						list[overlapIndex] = range;
					}
					else if (list[overlapIndex].Contains(range))
					{
						if (list[overlapIndex].StartTime == range.StartTime)
						{
							list[overlapIndex].StartTime = range.EndTime;
							list[overlapIndex].Duration = list[overlapIndex].EndTime - list[overlapIndex].StartTime;
							list.Insert(overlapIndex, range);
						}
						else if (list[overlapIndex].EndTime == range.EndTime)
						{
							list[overlapIndex].EndTime = range.StartTime;
							list[overlapIndex].Duration = list[overlapIndex].EndTime - list[overlapIndex].StartTime;
							if (overlapIndex == list.Count - 1)
							{
								list.Add(range);
							}
							else
							{
								list.Insert(overlapIndex + 1, range);
							}
						}
						else
						{
							StormEvent remainder = list[overlapIndex].Clone2();
							list[overlapIndex].EndTime = range.StartTime;
							list[overlapIndex].Duration = list[overlapIndex].EndTime - list[overlapIndex].StartTime;
							remainder.StartTime = range.EndTime;
							remainder.Duration = remainder.EndTime - remainder.StartTime;
							if (overlapIndex == list.Count - 1)
							{
								list.Add(range);
								list.Add(remainder);
							}
							else
							{
								list.Insert(overlapIndex + 1, remainder);
								list.Insert(overlapIndex + 1, range);
							}
						}
					}
					else if (range.EndTime == list[overlapIndex].EndTime && range.StartTime < list[overlapIndex].StartTime)
					{
						list[overlapIndex] = range;
					}
					else if (range.EndTime < list[overlapIndex].EndTime)
					{
						list[overlapIndex].StartTime = range.EndTime;
						list[overlapIndex].Duration = list[overlapIndex].EndTime - list[overlapIndex].StartTime;
						list.Insert(overlapIndex, range);
					}
					else
					{
						if (list[overlapIndex].StartTime < range.StartTime)
						{
							list[overlapIndex].EndTime = range.StartTime;
							list[overlapIndex].Duration = list[overlapIndex].EndTime - list[overlapIndex].StartTime;
							if (overlapIndex == list.Count - 1)
							{
								list.Add(range);
							}
							else
							{
								list.Insert(overlapIndex + 1, range);
							}
							overlapIndex++;
						}
						else
						{
							list.Insert(overlapIndex, range);
						}
						// The insertion above shifted later entries by one, so the saved index
						// moves with them.
						if (lastOverlap >= 0)
						{
							lastOverlap++;
						}
						if (lastOverlap > 0 && lastOverlap < list.Count && list[lastOverlap].StartTime <= range.EndTime && range.EndTime < list[lastOverlap].EndTime)
						{
							list[lastOverlap].StartTime = range.EndTime;
							list[lastOverlap].Duration = list[lastOverlap].EndTime - list[lastOverlap].StartTime;
							lastOverlap--;
						}
						if (lastOverlap < 0)
						{
							lastOverlap = list.Count - 1;
						}
						for (int n = lastOverlap; n > overlapIndex; n--)
						{
							list.RemoveAt(n);
						}
					}
				}
			}
		}
		return list;
	}

	/// <summary>
	/// Needs at least three samples. The smallest spacing in minutes is compared with the maximum
	/// interval setting. When even the smallest spacing is larger, only a message is added.
	/// Otherwise each longer gap becomes a Missing range that starts half a smallest spacing after
	/// the earlier sample and ends the same amount before the later one. For example, with 5-minute
	/// spacing, a limit of 15 and samples at minute 0 and minute 30, the range runs from 2.5 to
	/// 27.5.
	/// </summary>
	private void FindMissingData(StringBuilder messages)
	{
		TimeSeriesType series = this.TimeSeries;
		if (series.Time != null && series.Time.Length >= 3)
		{
			TimeSpan interval = series.Time[1] - series.Time[0];
			double minInterval = interval.TotalMinutes;
			for (int i = 2; i < series.Time.Length; i++)
			{
				interval = series.Time[i] - series.Time[i - 1];
				if (interval.TotalMinutes < minInterval)
				{
					minInterval = interval.TotalMinutes;
				}
			}
			if (minInterval > this.Settings.startValue)
			{
				messages.AppendFormat(Localizer2.GetLocalizedString("8479"), this.Settings.startValue, minInterval);
				return;
			}
			minInterval /= 2.0;
			for (int j = 1; j < series.Time.Length; j++)
			{
				interval = series.Time[j] - series.Time[j - 1];
				if (interval.TotalMinutes > this.Settings.startValue)
				{
					StormEvent gap = new StormEvent();
					gap.StartTime = series.Time[j - 1].AddMinutes(minInterval);
					gap.EndTime = series.Time[j].AddMinutes(-minInterval);
					gap.Duration = gap.EndTime - gap.StartTime;
					gap.DataKind = PCSWMM.Enums.DataType.Missing;
					gap.Treatment = PCSWMM.Enums.TreatmentType.MissingData;
					if (gap.EndTime > gap.StartTime)
					{
						this.Records.Add(gap);
					}
				}
			}
		}
	}

	/// <summary>
	/// Finds the base series sample whose time equals this series' first time, then checks that the
	/// following times match one to one. If not, a clone of the base series is passed to
	/// GigaChart.AccumulateRainfallSeries with this series, and the search is repeated on the
	/// result. Runs of samples whose absolute difference exceeds the allowed difference become kind
	/// B MaterialRedundancy ranges. With no matching start time the method adds nothing.
	/// </summary>
	private void CompareWithBaseSeries()
	{
		StormEvent record = null;
		TimeSeriesType series = this.TimeSeries;
		TimeSeriesType baseSeries = this.Settings.seriesType;
		bool aligned = true;
		int offset = -1;
		for (int i = 0; i < baseSeries.Time.Length; i++)
		{
			if (baseSeries.Time[i] == series.Time[0])
			{
				offset = i;
				break;
			}
		}
		if (offset < 0)
		{
			aligned = false;
		}
		else
		{
			for (int i = 0; i < series.Time.Length; i++)
			{
				if (i + offset >= baseSeries.Time.Length)
				{
					aligned = false;
					break;
				}
				if (baseSeries.Time[i + offset] != series.Time[i])
				{
					aligned = false;
					break;
				}
			}
		}
		if (!aligned)
		{
			TimeSeriesType resampled = baseSeries.Clone();
			GigaChart.AccumulateRainfallSeries(resampled, 0, series, baseSeries.Fn, true);
			baseSeries = resampled;
			offset = -1;
			for (int i = 0; i < baseSeries.Time.Length; i++)
			{
				if (baseSeries.Time[i] == series.Time[0])
				{
					offset = i;
					break;
				}
			}
		}
		if (offset < 0)
		{
			return;
		}
		bool inRange = false;
		int baseIndex = offset;
		for (int i = 0; i < series.Time.Length; i++)
		{
			// baseIndex walks the base series in step with i from the matched offset.
			float difference = Math.Abs(series.Value[i] - baseSeries.Value[baseIndex++]);
			if (difference > this.Settings.baseValue)
			{
				if (!inRange)
				{
					inRange = true;
					record = new StormEvent();
					DateTime dateTime;
					// A run opens at the midpoint before its first sample, or at the series start
					// for sample 0. It closes at the midpoint before the first sample back within
					// tolerance, or at the last sample time when the run reaches the end.
					if (i == 0)
					{
						dateTime = series.Time[0];
					}
					else
					{
						dateTime = series.Time[i - 1].AddSeconds((series.Time[i] - series.Time[i - 1]).TotalSeconds / 2.0);
					}
					record.StartTime = dateTime;
					record.DataKind = PCSWMM.Enums.DataType.B;
					record.Treatment = PCSWMM.Enums.TreatmentType.MaterialRedundancy;
					this.Records.Add(record);
				}
			}
			else if (inRange)
			{
				DateTime dateTime = series.Time[i - 1].AddSeconds((series.Time[i] - series.Time[i - 1]).TotalSeconds / 2.0);
				record.EndTime = dateTime;
				record.Duration = record.EndTime - record.StartTime;
				inRange = false;
			}
		}
		if (inRange)
		{
			record.EndTime = series.Time[series.Time.Length - 1];
			record.Duration = record.EndTime - record.StartTime;
		}
	}

	/// <summary>
	/// Rate is the absolute change between neighbouring samples per hour. For example, a rise from
	/// 2 to 5 over 30 minutes is 6 per hour. Runs of intervals over maxRate become kind B
	/// VariationSpeed ranges.
	/// </summary>
	private void FindFastVariation(double maxRate)
	{
		StormEvent record = null;
		TimeSeriesType series = this.TimeSeries;
		bool inRange = false;
		for (int i = 1; i < series.Time.Length; i++)
		{
			double rate = series.Value[i] - series.Value[i - 1];
			if (rate < 0.0)
			{
				rate = -rate;
			}
			TimeSpan interval = series.Time[i] - series.Time[i - 1];
			rate /= interval.TotalHours;
			if (rate > maxRate)
			{
				if (!inRange)
				{
					inRange = true;
					record = new StormEvent();
					DateTime dateTime;
					// The jump lies between samples i-1 and i, so the range opens at the midpoint
					// of the interval before sample i-1. When i is 1, it opens at the series
					// start.
					if (i == 1)
					{
						dateTime = series.Time[0];
					}
					else
					{
						dateTime = series.Time[i - 2].AddSeconds((series.Time[i - 1] - series.Time[i - 2]).TotalSeconds / 2.0);
					}
					record.StartTime = dateTime;
					record.DataKind = PCSWMM.Enums.DataType.B;
					record.Treatment = PCSWMM.Enums.TreatmentType.VariationSpeed;
					this.Records.Add(record);
				}
			}
			else if (inRange)
			{
				DateTime dateTime = series.Time[i - 1].AddSeconds((series.Time[i] - series.Time[i - 1]).TotalSeconds / 2.0);
				record.EndTime = dateTime;
				record.Duration = record.EndTime - record.StartTime;
				inRange = false;
			}
		}
		if (inRange)
		{
			record.EndTime = series.Time[series.Time.Length - 1];
			record.Duration = record.EndTime - record.StartTime;
		}
	}

	/// <summary>
	/// Runs of consecutive samples below limit become one range each, of the given kind and
	/// treatment. A range opens at the midpoint before its first sample (or at that sample when it
	/// is the first). It closes at the midpoint before the next sample not below the limit, or at
	/// the last sample time when the run reaches the end.
	/// </summary>
	private void FindBelow(double limit, PCSWMM.Enums.DataType dataType, PCSWMM.Enums.TreatmentType treatmentType)
	{
		StormEvent record = null;
		TimeSeriesType series = this.TimeSeries;
		bool inRange = false;
		for (int i = 0; i < series.Time.Length; i++)
		{
			if ((double)series.Value[i] < limit)
			{
				if (!inRange)
				{
					inRange = true;
					record = new StormEvent();
					DateTime dateTime;
					if (i == 0)
					{
						dateTime = series.Time[i];
					}
					else
					{
						dateTime = series.Time[i - 1].AddSeconds((series.Time[i] - series.Time[i - 1]).TotalSeconds / 2.0);
					}
					record.StartTime = dateTime;
					record.DataKind = dataType;
					record.Treatment = treatmentType;
					this.Records.Add(record);
				}
			}
			else if (inRange)
			{
				DateTime dateTime = series.Time[i - 1].AddSeconds((series.Time[i] - series.Time[i - 1]).TotalSeconds / 2.0);
				record.EndTime = dateTime;
				record.Duration = record.EndTime - record.StartTime;
				inRange = false;
			}
		}
		if (inRange)
		{
			record.EndTime = series.Time[series.Time.Length - 1];
			record.Duration = record.EndTime - record.StartTime;
		}
	}

	/// <summary>
	/// Mirror of FindBelow for samples strictly above limit, with the same midpoint rules for the
	/// range ends.
	/// </summary>
	private void FindAbove(double limit, PCSWMM.Enums.DataType dataType, PCSWMM.Enums.TreatmentType treatmentType)
	{
		StormEvent record = null;
		TimeSeriesType series = this.TimeSeries;
		bool inRange = false;
		for (int i = 0; i < series.Time.Length; i++)
		{
			if ((double)series.Value[i] > limit)
			{
				if (!inRange)
				{
					inRange = true;
					record = new StormEvent();
					DateTime dateTime;
					if (i == 0)
					{
						dateTime = series.Time[i];
					}
					else
					{
						dateTime = series.Time[i - 1].AddSeconds((series.Time[i] - series.Time[i - 1]).TotalSeconds / 2.0);
					}
					record.StartTime = dateTime;
					record.DataKind = dataType;
					record.Treatment = treatmentType;
					this.Records.Add(record);
				}
			}
			else if (inRange)
			{
				DateTime dateTime = series.Time[i - 1].AddSeconds((series.Time[i] - series.Time[i - 1]).TotalSeconds / 2.0);
				record.EndTime = dateTime;
				record.Duration = record.EndTime - record.StartTime;
				inRange = false;
			}
		}
		if (inRange)
		{
			record.EndTime = series.Time[series.Time.Length - 1];
			record.Duration = record.EndTime - record.StartTime;
		}
	}

	/// <summary>
	/// Clearing the groups together with Records keeps the grid from showing ranges built from
	/// records that are gone.
	/// </summary>
	internal void Reset()
	{
		this.Records.Clear();
		this.treatmentGroups = null;
	}

	private const int GroupCount = 6;

	private const string VersionLine = "Version=1";

	private const string SelectedSeriesKey = "SelectedTS";

	private const string Treatment1Key = "Treatment1";

	private const string Treatment2Key = "Treatment2";

	private const string Treatment3Key = "Treatment3";

	private const string Treatment4Key = "Treatment4";

	private const string Treatment5Key = "Treatment5";

	private const string Treatment6Key = "Treatment6";

	private const string Treatment7Key = "Treatment7";

	private const string FilePathKey = "File Path";

	private const string DaysKey = "Days";

	private const string MaxCKey = "Max C";

	private const string MaxBKey = "Max B";

	private const string MinCKey = "Min C";

	private const string MinBKey = "Min B";

	private const string MaxRateKey = "Max Rate";

	private const string BaseSeriesKey = "BaseTS";

	private const string DifferenceKey = "Difference";

	private const string MaxIntervalKey = "MaxInterval";

	/// <summary>
	/// Source of the file path and encoding mode used by LoadFromFile, and marked dirty by Analyze.
	/// </summary>
	internal LocationFile locationFile;

	/// <summary>
	/// The series that every check scans and that row indexes refer to; several methods read its
	/// first and last times without checking for an empty array.
	/// </summary>
	internal TimeSeriesType TimeSeries;

	internal string SeriesName;

	public SeriesSettings Settings;

	/// <summary>
	/// Position of this series' block in the file; 0 makes LoadFromFile return false without
	/// reading.
	/// </summary>
	internal long FileOffset;

	/// <summary>
	/// Holds both the per-check records and the Global records that MergeGlobalRecords appends
	/// after them.
	/// </summary>
	internal List<StormEvent> Records;

	private bool isLoaded;

	/// <summary>
	/// Index 0 is always the Global plan; null means the plans must be rebuilt from Records.
	/// </summary>
	private TreatmentPlan[] treatmentGroups;

	private PCSWMM.Enums.DataType currentDataType;

	private PCSWMM.Enums.TreatmentType currentTreatment;

	/// <summary>
	/// The plan matching the current treatment, or null; GetValueAt maps grid rows through it.
	/// </summary>
	private TreatmentPlan selectedGroup;

	/// <summary>
	/// Upper bound on grid rows in GetValueAt, recomputed by UpdateValueCount when the data type is
	/// set.
	/// </summary>
	internal int ValueCount;
}
