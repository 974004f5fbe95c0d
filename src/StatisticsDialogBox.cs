/*
 * Builds exceedance curves for time series, compares them with a baseline and a target, and stores
 * series in a binary file with a trailing index. An ExceedanceSeries is made from a series, styled
 * by ApplyDisplayStyle, and filled by BuildExceedance, which runs BuildThresholds,
 * AccumulateDurations, SnapshotDurations and DropShortDurations in that order. ComputeStatistics
 * and WriteComparison read the arrays of other instances, so every series involved must have been
 * built first. BinaryFileStore.WriteFile lays out a 12-byte header, the data blocks, the index
 * entries and a 24-byte trailer. LoadIndex reads the trailer and index back, and LoadSeriesData
 * later seeks to each stored block offset.
 */
using System;
using System.IO;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Text;
using Gigasoft.ProEssentials;
using Gigasoft.ProEssentials.Enums;
using PCSWMM;

/// <summary>
/// Each Thresholds[i] is paired with Values[i], the hours the series spent at or above that level.
/// Values can later be turned into percents. -99999 marks a slot that holds no result.
/// </summary>
internal class ExceedanceSeries
{
	internal string BaseId;

	internal string Summary;

	internal string PercentText;

	internal Color PlotColor;

	internal float[] Thresholds;

	internal float[] Values;

	/// <summary>
	/// Holds the hours per threshold, copied before short durations are dropped and before any
	/// percent conversion, so the report shows unfiltered hours.
	/// </summary>
	private float[] rawDurations;

	/// <summary>
	/// The denominator for the percent-of-record columns in the comparison report.
	/// </summary>
	private double seriesHours;

	private StringBuilder report;

	private string sourcePath;

	private string fileName;

	private readonly TimeSeriesType sourceSeries;

	private TimeSeriesType durationSeries;

	private ProjectScenario group;

	private string displayName;

	private Color lineColor;

	private LineType lineStyle;

	private PointType pointStyle;

	/// <summary>
	/// Holds seven values in a fixed order: overall percent, maximum percent and its threshold,
	/// minimum percent and its threshold, percent above 1 and percent below 0. AppendStatistics
	/// relies on this order.
	/// </summary>
	private double[] statistics;

	internal string Title
	{
		get
		{
			return DisplayName + AppConstants.ColonSeparator() + Summary;
		}
	}

	internal string Report
	{
		get
		{
			if (report != null)
			{
				return report.ToString();
			}
			return null;
		}
	}

	internal string SourcePath
	{
		get
		{
			return sourcePath;
		}
		private set
		{
			sourcePath = value;
		}
	}

	internal string FileName
	{
		get
		{
			return fileName;
		}
		private set
		{
			fileName = value;
		}
	}

	internal TimeSeriesType SourceSeries
	{
		get
		{
			return sourceSeries;
		}
	}

	internal ProjectScenario Group
	{
		get
		{
			return group;
		}
		private set
		{
			group = value;
		}
	}

	internal string DisplayName
	{
		get
		{
			return displayName;
		}
		set
		{
			displayName = value;
		}
	}

	internal Color LineColor
	{
		get
		{
			return lineColor;
		}
		private set
		{
			lineColor = value;
		}
	}

	internal LineType LineStyle
	{
		get
		{
			return lineStyle;
		}
		private set
		{
			lineStyle = value;
		}
	}

	internal PointType PointStyle
	{
		get
		{
			return pointStyle;
		}
		private set
		{
			pointStyle = value;
		}
	}

	/// <summary>
	/// Loads the data up front so the later Time and Value reads find arrays. A null series leaves
	/// BaseId null.
	/// </summary>
	internal ExceedanceSeries(TimeSeriesType series)
	{
		Summary = null;
		BaseId = ((series == null) ? null : series.ID);
		sourceSeries = series;
		if (series != null && !series.IsLoaded)
		{
			series.EnsureLoaded();
		}
	}

	/// <summary>
	/// When the series has no reachable file, SourcePath and FileName keep their previous values.
	/// </summary>
	internal void LoadSourceInfo(TimeSeriesType series)
	{
		FileType fileType = series?.Fn?.TSFile;
		if (fileType != null)
		{
			SourcePath = fileType.FilePath;
			FileName = Path.GetFileNameWithoutExtension(SourcePath);
		}
	}

	/// <summary>
	/// For each slot the ratio is (baseline - this) / (baseline - target), the share of the gap
	/// between baseline and target closed by this series. For example, baseline 10, target 4 and
	/// this 7 give 3/6 = 0.5. baseline and target must have Values at least as long as this series.
	/// </summary>
	internal void ComputeStatistics(ExceedanceSeries baseline, ExceedanceSeries target)
	{
		// If no slot passes the missing-value check, these extremes keep their starting values and
		// both thresholds stay 0.
		double maxRatio = double.MinValue;
		double minRatio = double.MaxValue;
		double[] ratios = new double[Values.Length];
		int aboveCount = 0;
		int belowCount = 0;
		double maxThreshold = 0.0;
		double minThreshold = 0.0;
		double total = 0.0;
		for (int i = 0; i < Values.Length; i++)
		{
			if (baseline.Values[i] != -99999f && 
				Values[i] != -99999f && 
				target.Values[i] != -99999f)
			{
				// Equal baseline and target would divide by zero. Here, a value above the baseline
				// gives (b - v) / b, so b = 5 and v = 6 give -0.2; otherwise the result is 1.0.
				if (baseline.Values[i] == target.Values[i])
				{
					if (baseline.Values[i] < Values[i])
					{
						ratios[i] = (baseline.Values[i] - Values[i]) / baseline.Values[i];
					}
					else
					{
						ratios[i] = 1.0;
					}
				}
				else
				{
					ratios[i] = (baseline.Values[i] - Values[i]) / (baseline.Values[i] - target.Values[i]);
				}
				double ratio;
				// Falling below the target counts as exactly 1.0 toward the total, maximum and
				// minimum. ratios[i] keeps the raw value, so b = 10, t = 4 and v = 2 give 1.33 and
				// still count in aboveCount.
				if (Values[i] < target.Values[i])
				{
					ratio = 1.0;
				}
				else
				{
					ratio = ratios[i];
				}
				total += ratio;
				if (ratio > maxRatio)
				{
					maxRatio = ratio;
					maxThreshold = Thresholds[i];
				}
				if (ratio < minRatio)
				{
					minRatio = ratio;
					minThreshold = Thresholds[i];
				}
				if (ratios[i] > 1.0)
				{
					aboveCount++;
				}
				if (ratios[i] < 0.0)
				{
					belowCount++;
				}
			}
		}
		// The total is divided by all slots, skipped ones included, so missing slots count as
		// zero. For example, 4 valid slots of 1.0 out of 10 give 40%.
		double percent = Math.Round(100.0 * total / (double)Values.Length, 1);
		statistics = new double[]
		{
			percent,
			Math.Round(100.0 * maxRatio),
			Math.Round(maxThreshold, 3),
			Math.Round(100.0 * minRatio),
			Math.Round(minThreshold, 3),
			Math.Round(100.0 * aboveCount / ratios.Length),
			Math.Round(100.0 * belowCount / ratios.Length)
		};
		object label = Localizer2.GetLocalizedString("10355");
		Summary = string.Format("{0} = {1}%", label, percent);
		PercentText = string.Format("{0}%", percent);
	}

	/// <summary>
	/// Picks the line colour, line type, point type, Group and DisplayName. Scenario styling is
	/// used when the series' file is a scenario. It is also used in scenario mode for the active
	/// file when the ID matches the graph location or the plot has a common prefix.
	/// </summary>
	internal void ApplyDisplayStyle(ExceedancePlot plot, TimeSeriesType series)
	{
		Group = null;
		bool isActiveFile;
		bool useScenarioStyle = false;
		FormMain mainForm = AppContext.MainForm;
		bool scenarioMode = mainForm.Graph.method_12();
		bool commonPrefix = plot.HasCommonLocationPrefix();
		if (mainForm.gclass1_0 != null)
		{
			// The series must have Fn.TSFile set, because the file path is read here and below.
			isActiveFile = AppHelpers.EqualsIgnoreCaseTrimmed(series.Fn.TSFile.FilePath, mainForm.gclass1_0.string_110);
		}
		else
		{
			isActiveFile = false;
		}
		if (scenarioMode && mainForm.gclass1_0 != null && isActiveFile)
		{
			if (AppHelpers.EqualsIgnoreCaseTrimmed(series.ID, mainForm.Graph.gclass69_0.Properties.Location))
			{
				useScenarioStyle = true;
			}
			else if (commonPrefix)
			{
				useScenarioStyle = true;
			}
		}
		// The colour and Group come from the first entry in list_0 whose file path matches. If no
		// entry matches, LineColor keeps its previous value and Group stays null.
		if (series.Fn.TSFile.IsScenario || useScenarioStyle)
		{
			int index = 0;
			while (index < mainForm.gclass1_0.list_0.Count)
			{
				if (AppHelpers.EqualsIgnoreCaseTrimmed(series.Fn.TSFile.FilePath, mainForm.gclass1_0.list_0[index].gclass1_0.string_110))
				{
					LineColor = mainForm.gclass1_0.list_0[index].TabColor;
					Group = mainForm.gclass1_0.list_0[index];
					break;
				}
				index++;
			}
			LineStyle = mainForm.Graph.gclass69_0.DefaultLineType;
			PointStyle = mainForm.Graph.gclass69_0.DefaultPointType;
		}
		else
		{
			// Outside the scenario case, the style comes from the per-location lookup keyed by
			// BaseId.
			LocationStyle style = mainForm.Graph.method_107(BaseId);
			LineColor = style.Color;
			LineStyle = style.LineType;
			PointStyle = style.PointType;
		}
		// With a single graph entry, a common prefix and scenario mode, the name comes from the
		// group, the active file's string_124, or the bare file name, checked in that order.
		if ((mainForm.Graph.list_2.Count == 1 & commonPrefix) && mainForm.gclass1_0 != null & scenarioMode)
		{
			if (Group == null)
			{
				if (AppHelpers.EqualsIgnoreCaseTrimmed(mainForm.gclass1_0.string_110, series.Fn.TSFile.FilePath))
				{
					DisplayName = mainForm.gclass1_0.string_124;
				}
				else
				{
					DisplayName = Path.GetFileNameWithoutExtension(series.Fn.TSFile.FilePath);
				}
			}
			else
			{
				DisplayName = Group.DisplayName;
			}
		}
		else if (scenarioMode && isActiveFile)
		{
			DisplayName = BaseId + " " + mainForm.gclass1_0.string_124;
		}
		else
		{
			DisplayName = BaseId;
		}
	}

	/// <summary>
	/// interval is the threshold step and count the number of slots. With scaled set, the curve is
	/// built from a scaled copy instead of the loaded series.
	/// </summary>
	internal void BuildExceedance(float interval, int count, bool scaled, ExceedancePlot plot)
	{
		if (!SourceSeries.MaxMinSet)
		{
			SourceSeries.UpdateMinMax();
		}
		TimeSeriesType series;
		if (scaled)
		{
			series = SourceSeries.CalculateScaledSeries();
		}
		else
		{
			series = SourceSeries;
		}
		plot.GetValueRange(series, out var minimum, out var maximum);
		Values = new float[count];
		Thresholds = new float[count];
		float spanHours = 0f;
		if (series.Time != null && series.Value != null && series.Time.Length != 0)
		{
			if (series.Time.Length != 0)
			{
				// spanHours is the first-to-last time span. It is the denominator for the
				// duration-percent option.
				spanHours = (float)(series.Time[series.Time.Length - 1] - series.Time[0]).TotalHours;
			}
			float step = interval;
			// By-number mode ignores interval and splits the plotted range into count - 1 gaps.
			// For example, minimum 0, maximum 10 and count 11 give a step of 1.
			if (plot.IsByNumber())
			{
				step = (maximum - minimum) / (count - 1);
			}
			// A zero or negative step, such as from a flat range, marks every slot as missing.
			if (step <= 0f)
			{
				for (int i = 0; i < Thresholds.Length; i++)
				{
					Thresholds[i] = -99999f;
					Values[i] = -99999f;
				}
			}
			else
			{
				// Thresholds must exist before durations are summed. The snapshot is taken before
				// filtering and percent conversion, so the report keeps raw hours.
				BuildThresholds(minimum, maximum, step, out var used);
				durationSeries = series;
				AccumulateDurations(used);
				SnapshotDurations();
				DropShortDurations();
				if (plot.IsDurationPercent())
				{
					for (int i = 0; i < used; i++)
					{
						if (Values[i] != -99999f)
						{
							// For example, 6 hours over a 24-hour span becomes 25.
							Values[i] = Values[i] * 100f / spanHours;
						}
					}
				}
				float range = maximum - minimum;
				if (plot.IsFunctionPercent() && range > 0f)
				{
					for (int i = 0; i < Thresholds.Length; i++)
					{
						if (Values[i] != -99999f)
						{
							// This divides the threshold itself by the range, without subtracting
							// the minimum. For example, 2.5 over a range of 10 becomes 25.
							Thresholds[i] = Thresholds[i] * 100f / range;
						}
					}
				}
			}
			for (int i = 0; i < Values.Length; i++)
			{
				// A zero duration is turned into the missing marker, so it is treated like an
				// unused slot.
				if (Values[i] == 0f)
				{
					Values[i] = -99999f;
				}
			}
			return;
		}
		// A series with no times or values gets all slots marked missing.
		for (int i = 0; i < Thresholds.Length; i++)
		{
			Thresholds[i] = -99999f;
			Values[i] = -99999f;
		}
	}

	private void SnapshotDurations()
	{
		rawDurations = new float[Values.Length];
		Array.Copy(Values, rawDurations, rawDurations.Length);
		seriesHours = SourceSeries.GetDurationMinutes() / 60.0;
	}

	/// <summary>
	/// The baseline's rawDurations must be filled and at least as long, so BuildExceedance must
	/// have run on both series. Each row is the baseline prefix, this series' hours and percent of
	/// record, this series' hours as a percent of the baseline's, and a label for whether that
	/// percent lies in [minimum, maximum].
	/// </summary>
	internal void WriteComparison(ExceedanceSeries baseline, double minimum, double maximum)
	{
		ValueBand band = default(ValueBand);
		band.Minimum = minimum;
		band.Maximum = maximum;
		report = new StringBuilder();
		for (int i = 0; i < Values.Length; i++)
		{
			// For example, baseline 8 h and this 6 h give 75. A zero baseline duration yields
			// infinity or NaN, which falls outside the band.
			band.Value = rawDurations[i] * 100f / baseline.rawDurations[i];
			string line = (baseline.FormatRowPrefix(i) + $"{Math.Round((double)rawDurations[i], 3)}\t{Math.Round(rawDurations[i] * 100f / seriesHours, 7)}\t{Math.Round(band.Value, 1)}\t" + BandLabel(ref band));
			report.AppendLine(line);
		}
	}

	private string FormatRowPrefix(int index)
	{
		// The row number is 1-based. The percent column divides the hours by seriesHours of the
		// instance this is called on.
		return $"{index + 1}\t{Math.Round((double)Thresholds[index], 3)}\t{Math.Round((double)rawDurations[index], 3)}\t{Math.Round(rawDurations[index] * 100f / seriesHours, 7)}\t";
	}

	/// <summary>
	/// Fills thresholds start, start + step and so on up to end, stopping when the array is full.
	/// Values[index] = 0 marks a slot as in use, so AccumulateDurations will overwrite it.
	/// </summary>
	private void BuildThresholds(float start, float end, float step, out int used)
	{
		float value = start;
		used = 0;
		int index = -1;
		try
		{
			while (value <= end)
			{
				index++;
				if (index >= Thresholds.Length)
				{
					break;
				}
				// A threshold of exactly 0 is raised by a tenth of a step, so that zero samples do
				// not meet it under the >= test.
				if (value == 0f)
				{
					Thresholds[index] = value + step / 10f;
				}
				else
				{
					Thresholds[index] = value;
				}
				Values[index] = 0f;
				used = index + 1;
				value += step;
			}
			// Float accumulation can step past end. If room remains and the overshoot is under one
			// step, end itself is added. For example, start 0, end 1 and step 0.3 give 0.03, 0.3,
			// 0.6, 0.9 and then 1.0.
			if (index + 1 < Thresholds.Length && value > end && value < end + step)
			{
				index++;
				Thresholds[index] = end;
				Values[index] = 0f;
				used = index + 1;
			}
		}
		finally
		{
			// Runs even if the loop broke early, so every slot after the last written one holds
			// the missing marker.
			for (int i = index + 1; i < Thresholds.Length; i++)
			{
				Thresholds[i] = -99999f;
				Values[i] = -99999f;
			}
		}
	}

	/// <summary>
	/// Walks consecutive samples and tracks, for each threshold, whether the series is at or above
	/// it. The time spent above is summed in hours, with linear interpolation on the steps where a
	/// threshold is crossed.
	/// </summary>
	private void AccumulateDurations(int count)
	{
		bool[] above = new bool[count];
		double[] hours = new double[Values.Length];
		for (int i = 0; i < hours.Length; i++)
		{
			hours[i] = 0.0;
		}
		TimeSeriesType source = durationSeries;
		// level is the index of the first threshold the first value is below. If the first value
		// meets every threshold, no break happens and level stays 0, so every threshold starts as
		// not above.
		float value = source.Value[0];
		int level = 0;
		for (int i = 0; i < count; i++)
		{
			if (!(value >= Thresholds[i]))
			{
				level = i;
				break;
			}
		}
		for (int j = 0; j < level; j++)
		{
			above[j] = true;
		}
		for (int k = level; k < count; k++)
		{
			above[k] = false;
		}
		// After the scan, thresholds 0 to currentLevel - 1 are met. A currentLevel of 0 can mean
		// that none or all are met, and the last threshold decides which.
		for (int k = 1; k < source.Time.Length; k++)
		{
			DateTime previousTime = source.Time[k - 1];
			TimeSpan span = source.Time[k] - previousTime;
			double stepHours = span.TotalHours;
			value = source.Value[k];
			int currentLevel = 0;
			for (int i = 0; i < count; i++)
			{
				if (!(value >= Thresholds[i]))
				{
					currentLevel = i;
					break;
				}
			}
			if (currentLevel == 0)
			{
				if (value >= Thresholds[count - 1])
				{
					for (int i = currentLevel; i < count; i++)
					{
						if (above[i])
						{
							hours[i] += stepHours;
							continue;
						}
						above[i] = true;
						if (value > source.Value[k - 1])
						{
							double rising = stepHours * ((value - Thresholds[i]) / (value - source.Value[k - 1]));
							if (rising > 0.0)
							{
								hours[i] += rising;
							}
						}
					}
				}
				else
				{
					for (int i = currentLevel; i < count; i++)
					{
						if (above[i])
						{
							above[i] = false;
							if (value < source.Value[k - 1])
							{
								double falling = stepHours * ((source.Value[k - 1] - Thresholds[i]) / (source.Value[k - 1] - value));
								if (falling > 0.0)
								{
									hours[i] += falling;
								}
							}
						}
					}
				}
				continue;
			}
			// For a threshold already above, the whole step counts. A fresh upward crossing counts
			// only the part after it. For example, going from 2 to 6 over 1 h across threshold 3
			// adds (6 - 3) / (6 - 2) = 0.75 h.
			for (int i = 0; i < currentLevel; i++)
			{
				if (above[i])
				{
					hours[i] += stepHours;
					continue;
				}
				above[i] = true;
				if (value > source.Value[k - 1])
				{
					double rising = stepHours * ((value - Thresholds[i]) / (value - source.Value[k - 1]));
					if (rising > 0.0)
					{
						hours[i] += rising;
					}
				}
			}
			// A downward crossing counts only the part before it. For example, going from 6 to 2
			// over 1 h across threshold 5 adds (6 - 5) / (6 - 2) = 0.25 h. Steps that stay below
			// add nothing.
			for (int i = currentLevel; i < count; i++)
			{
				if (above[i])
				{
					above[i] = false;
					if (value < source.Value[k - 1])
					{
						double falling = stepHours * ((source.Value[k - 1] - Thresholds[i]) / (source.Value[k - 1] - value));
						if (falling > 0.0)
						{
							hours[i] += falling;
						}
					}
				}
			}
		}
		// Only slots that BuildThresholds marked as in use receive the sums.
		for (int i = 0; i < hours.Length; i++)
		{
			if (Values[i] != -99999f)
			{
				Values[i] = (float)hours[i];
			}
		}
	}

	/// <summary>
	/// 0.00027777778 h is 1/3600 h, one second. Shorter durations become missing.
	/// </summary>
	private void DropShortDurations()
	{
		float oneSecond = 0.00027777778f;
		for (int i = 0; i < Values.Length; i++)
		{
			if (Values[i] != -99999f && Values[i] < oneSecond)
			{
				Values[i] = -99999f;
			}
		}
	}

	/// <summary>
	/// Does nothing until ComputeStatistics has filled the seven values. The lines follow the order
	/// of the statistics array, and the threshold values are printed with the given units.
	/// </summary>
	internal void AppendStatistics(StringBuilder text, string units)
	{
		string tab = "\t";
		if (statistics == null || statistics.Length != 7)
		{
			return;
		}
		text.AppendLine();
		string format = "{0}" + AppConstants.ColonSeparator() + tab + "{1}%";
		text.AppendLine(Localizer2.GetLocalizedString("3565") + DisplayName);
		text.AppendLine(string.Format(format, Localizer2.GetLocalizedString("10356"), statistics[0]));
		format = "{0}" + AppConstants.ColonSeparator() + tab + "{1}% ({2}" + AppConstants.WordSpacing() + units + ")";
		text.AppendLine(string.Format(format, Localizer2.GetLocalizedString("10357"), statistics[1], statistics[2]));
		text.AppendLine(string.Format(format, Localizer2.GetLocalizedString("10358"), statistics[3], statistics[4]));
		format = "{0}" + AppConstants.ColonSeparator() + tab + "{1}%";
		text.AppendLine(string.Format(format, Localizer2.GetLocalizedString("10359"), statistics[5]));
		text.AppendLine(string.Format(format, Localizer2.GetLocalizedString("10360"), statistics[6]));
	}

	/// <summary>
	/// Both bounds are inclusive.
	/// </summary>
	private static string BandLabel(ref ValueBand band)
	{
		if (band.Value >= band.Minimum && band.Value <= band.Maximum)
		{
			return Localizer2.GetLocalizedString("8998");
		}
		return Localizer2.GetLocalizedString("8999");
	}

	private struct ValueBand
	{
		public double Value;

		public double Minimum;

		public double Maximum;
	}
}

/// <summary>
/// The file layout is a header of signature, version and language flag; then one block per series;
/// then one index entry per series; then a trailer. The trailer holds the index offset, end offset,
/// entry count and signature again.
/// </summary>
public class BinaryFileStore
{
	private const int FileSignature = 518528588;

	private const int FormatVersion = 2;

	private const int SingleSize = 4;

	private const int DoubleSize = 8;

	private const int RegularTimeFlag = 1;

	private const int IrregularTimeFlag = 0;

	internal static bool SaveFile(FileType file)
	{
		return WriteFile(file, file.FilePath);
	}

	/// <summary>
	/// Returns true when the file was written, and false for a file with no functions or on any
	/// exception. Any exception is reported in a dialog.
	/// </summary>
	internal static bool WriteFile(FileType file, string path)
	{
		BinaryWriter binaryWriter = null;
		FormMain mainForm = AppContext.MainForm;
		List<TimeSeriesType> written = new List<TimeSeriesType>();
		StringBuilder errors = new StringBuilder();
		bool graphWasEnabled = false;
		try
		{
			if (file.Fns == null || file.Fns.Count == 0)
			{
				return false;
			}
			AppHelpers.ShowWaitCursor();
			// The graph refresh timer is paused while writing. The finally block turns it back on.
			if (graphWasEnabled = mainForm.Graph.method_13())
			{
				mainForm.Graph.SetRefreshTimerEnabled(false);
			}
			file.LoadAllSeries();
			int progressInterval = file.CountLocations();
			if (mainForm != null)
			{
				mainForm.SetProgressBar(string.Format(Localizer2.GetLocalizedString("2548"), Path.GetFileName(path)), progressInterval);
			}
			// Progress is stepped about every 1% of locations. For example, 2500 locations step
			// the bar after more than 25.
			progressInterval /= 100;
			int done = 0;
			int sinceUpdate = 0;
			file.LastCheckDate = DateTime.Now.AddMinutes(8.0);
			binaryWriter = new BinaryWriter(new FileStream(path, FileMode.Create, FileAccess.Write));
			binaryWriter.Write(FileSignature);
			binaryWriter.Write(FormatVersion);
			int languageFlag = ((Localizer2.GetLanguage() == Localizer2.Languages.Chinese) ? 1 : 0);
			binaryWriter.Write(languageFlag);
			// position must track every byte written, because it becomes each series' stored
			// Position and the index offset. It starts past the 12-byte header.
			long position = 12L;
			bool perSeries;
			bool regular;
			int pointCount;
			DateTime start;
			double stepSeconds;
			// Encoding, byte and output files with a time array share one regular layout taken
			// from that array. Any series whose point count differs works out its own layout.
			if ((file.Format == FileFormat.Encoding || file.Format == FileFormat.Byte || file.IsOutput) && file.TimeArray != null && file.TimeArray.Length != 0)
			{
				perSeries = false;
				regular = true;
				pointCount = file.TimeArray.Length;
				start = file.TimeArray[0];
				if (file.TimeArray.Length > 1)
				{
					stepSeconds = (file.TimeArray[1] - start).TotalSeconds;
				}
				else
				{
					stepSeconds = 0.0;
				}
			}
			else
			{
				perSeries = true;
				regular = false;
				pointCount = 0;
				start = DateTime.Now;
				stepSeconds = 0.0;
			}
			for (int f = 0; f < file.Fns.Count; f++)
			{
				FunctionType function = file.Fns[f];
				// Once a byte file reaches this function, perSeries stays true for all later
				// functions.
				if (file.Format == FileFormat.Byte && function.TypeIs(ErosionLabels.GetFunctionName()))
				{
					perSeries = true;
				}
				for (int i = 0; i < function.Locations.Count; i++)
				{
					sinceUpdate++;
					done++;
					TimeSeriesType series = function.Locations[i];
					// A series whose layout cannot be worked out is skipped and left out of the
					// index. GetTimeLayout overwrites the shared layout variables, so later series
					// are compared against the most recent layout.
					if ((perSeries || series.NumPoints != pointCount) && !GetTimeLayout(series, errors, out regular, out pointCount, out start, out stepSeconds))
					{
						continue;
					}
					if (series.Fn == null)
					{
						series.Fn = function;
					}
					series.Position = position;
					// A regular block is flag, count, start and step, 24 bytes. An irregular one
					// is 8 bytes plus 8 per time. Both end with 4 bytes per value, so a regular
					// series of 100 points takes 424 bytes.
					if (regular)
					{
						binaryWriter.Write(RegularTimeFlag);
						binaryWriter.Write(pointCount);
						binaryWriter.Write(start.ToOADate());
						binaryWriter.Write(stepSeconds);
						position += 24L;
					}
					else
					{
						binaryWriter.Write(IrregularTimeFlag);
						binaryWriter.Write(pointCount);
						position += 8L;
						for (int j = 0; j < pointCount; j++)
						{
							binaryWriter.Write(series.Time[j].ToOADate());
						}
						position += DoubleSize * pointCount;
					}
					for (int j = 0; j < pointCount; j++)
					{
						binaryWriter.Write(series.Value[j]);
					}
					position += SingleSize * pointCount;
					written.Add(series);
					if (sinceUpdate > progressInterval && mainForm != null)
					{
						sinceUpdate = 0;
						mainForm.Step(done);
					}
				}
			}
			// Each index entry holds four length-prefixed strings and the 8-byte block offset.
			Encoding encoding = AppHelpers.DefaultEncoding();
			long indexOffset = position;
			int n = 0;
			while (n < written.Count)
			{
				TimeSeriesType entry = written[n];
				WriteString(encoding, entry.Fn.Category, binaryWriter, ref position);
				WriteString(encoding, entry.Fn.Type, binaryWriter, ref position);
				WriteString(encoding, entry.Fn.DataUnits, binaryWriter, ref position);
				WriteString(encoding, entry.ID, binaryWriter, ref position);
				binaryWriter.Write(entry.Position);
				position += 8L;
				n++;
			}
			// The 24-byte trailer lets LoadIndex seek from the end of the file.
			long endOffset = position;
			binaryWriter.Write(indexOffset);
			binaryWriter.Write(endOffset);
			binaryWriter.Write(written.Count);
			binaryWriter.Write(FileSignature);
			if (mainForm != null)
			{
				mainForm.CloseBar();
			}
			file.HasChanged = false;
			binaryWriter.Close();
			binaryWriter = null;
			file.LastCheckDate = DateTime.Now;
			if (errors.Length > 0)
			{
				FormMessage.ShowTextWithCaptionAndIcon(errors.ToString(), Path.GetFileName(path), MessageBoxIcon.Warning);
			}
			return true;
		}
		catch (Exception ex)
		{
			AppHelpers.ShowErrorDialog(ex, null);
		}
		finally
		{
			if (binaryWriter != null)
			{
				binaryWriter.Close();
			}
			AppHelpers.ResetCursor();
			if (graphWasEnabled)
			{
				mainForm.Graph.SetRefreshTimerEnabled(true);
			}
		}
		return false;
	}

	/// <summary>
	/// A null string is written with length zero. ReadString returns null for zero length, so empty
	/// and null both read back as null.
	/// </summary>
	internal static void WriteString(Encoding encoding, string text, BinaryWriter writer, ref long position)
	{
		if (text == null)
		{
			text = string.Empty;
		}
		byte[] bytes = encoding.GetBytes(text);
		int length = bytes.Length;
		writer.Write(length);
		writer.Write(bytes);
		position += 4 + length;
	}

	/// <summary>
	/// A series is regular when every gap exactly equals the first gap. Times of 0, 60, 120 and 180
	/// s give a step of 60; 0, 60 and 130 s are irregular. One point counts as regular with step 0,
	/// no points return false, and an exception adds a message and returns false.
	/// </summary>
	private static bool GetTimeLayout(TimeSeriesType series, StringBuilder errors, out bool regular, out int pointCount, out DateTime start, out double stepSeconds)
	{
		regular = false;
		pointCount = 0;
		start = DateTime.Now;
		stepSeconds = 0.0;
		try
		{
			if (series != null && series.Time.Length >= 2)
			{
				DateTime previous = series.Time[0];
				DateTime current = series.Time[1];
				TimeSpan span = current - previous;
				stepSeconds = span.TotalSeconds;
				for (int i = 2; i < series.Time.Length; i++)
				{
					previous = current;
					current = series.Time[i];
					if ((current - previous).TotalSeconds != stepSeconds)
					{
						pointCount = series.Time.Length;
						start = series.Time[0];
						return true;
					}
				}
				regular = true;
				pointCount = series.Time.Length;
				start = series.Time[0];
				return true;
			}
			if (series.Time.Length == 1)
			{
				regular = true;
				pointCount = series.Time.Length;
				start = series.Time[0];
				return true;
			}
			return false;
		}
		catch (Exception ex)
		{
			errors.AppendLine(string.Format(Localizer2.GetLocalizedString("2549"), series.ID + "\r\n" + AppHelpers.GetExceptionDetails(ex)));
		}
		return false;
	}

	/// <summary>
	/// Files shorter than 32 bytes are rejected. The first and last int32 must both equal the
	/// signature. Any exception returns false.
	/// </summary>
	public static bool IsValidFile(string path)
	{
		FileStream fileStream = null;
		BinaryReader binaryReader = null;
		try
		{
			if (!File.Exists(path))
			{
				return false;
			}
			fileStream = new FileStream(path, FileMode.Open, FileAccess.Read);
			if (fileStream.Length < 32)
			{
				return false;
			}
			binaryReader = new BinaryReader(fileStream);
			int head = binaryReader.ReadInt32();
			binaryReader.BaseStream.Seek(-4L, SeekOrigin.End);
			int tail = binaryReader.ReadInt32();
			binaryReader.Close();
			binaryReader = null;
			fileStream = null;
			if (tail == head && head == FileSignature)
			{
				return true;
			}
		}
		catch
		{
			return false;
		}
		finally
		{
			if (binaryReader != null)
			{
				binaryReader.Close();
				fileStream = null;
			}
			if (fileStream != null)
			{
				fileStream.Close();
			}
		}
		return false;
	}

	/// <summary>
	/// Rebuilds functions and empty series from the trailer and index. Each series gets its ID and
	/// block offset; LoadSeriesData reads the data later.
	/// </summary>
	public static bool LoadIndex(string path, FileType file)
	{
		FileStream fileStream = null;
		BinaryReader binaryReader = null;
		try
		{
			if (!File.Exists(path))
			{
				return false;
			}
			fileStream = new FileStream(path, FileMode.Open, FileAccess.Read);
			if (fileStream.Length < 56)
			{
				return false;
			}
			binaryReader = new BinaryReader(fileStream);
			int signature = binaryReader.ReadInt32();
			int languageFlag;
			// The language flag is present only when the stored version is above 1.
			if (binaryReader.ReadInt32() > 1)
			{
				languageFlag = binaryReader.ReadInt32();
			}
			else
			{
				languageFlag = 0;
			}
			Encoding encoding = AppHelpers.DefaultEncoding();
			binaryReader.BaseStream.Seek(-24L, SeekOrigin.End);
			long indexOffset = binaryReader.ReadInt64();
			binaryReader.ReadInt64();
			int count = binaryReader.ReadInt32();
			if (binaryReader.ReadInt32() == signature && signature == FileSignature && count > 0)
			{
				// A case-insensitive key of category, type and units reuses the function found for
				// an earlier entry.
				Dictionary<string, int> functionIndex = new Dictionary<string, int>(StringComparer.InvariantCultureIgnoreCase);
				binaryReader.BaseStream.Seek(indexOffset, SeekOrigin.Begin);
				for (int i = 0; i < count; i++)
				{
					string category = ReadString(binaryReader, encoding);
					string type = ReadString(binaryReader, encoding);
					string units = ReadString(binaryReader, encoding);
					string key = $"{category}-{type}({units})";
					FunctionType functionType;
					int index;
					if (functionIndex.ContainsKey(key))
					{
						functionIndex.TryGetValue(key, out index);
						functionType = file.Fns[index];
					}
					else
					{
						functionType = file.GetOrAddFunctionIndex(category, type, units, out index);
						functionIndex.Add(key, index);
					}
					string id = ReadString(binaryReader, encoding);
					TimeSeriesType timeSeriesType = new TimeSeriesType();
					timeSeriesType.ID = id;
					timeSeriesType.Fn = functionType;
					functionType.Locations.Add(timeSeriesType);
					timeSeriesType.Position = binaryReader.ReadInt64();
				}
				binaryReader.Close();
				binaryReader = null;
				fileStream = null;
				return true;
			}
			return false;
		}
		catch (Exception ex)
		{
			AppHelpers.ShowErrorDialog(ex, null);
		}
		finally
		{
			if (binaryReader != null)
			{
				binaryReader.Close();
				fileStream = null;
			}
			if (fileStream != null)
			{
				fileStream.Close();
			}
		}
		return false;
	}

	/// <summary>
	/// A zero or negative length returns null without reading any bytes.
	/// </summary>
	internal static string ReadString(BinaryReader reader, Encoding encoding)
	{
		string @string = null;
		int length = reader.ReadInt32();
		if (length > 0)
		{
			byte[] bytes = reader.ReadBytes(length);
			@string = encoding.GetString(bytes);
		}
		return @string;
	}

	/// <summary>
	/// Needs series.Position from LoadIndex or WriteFile. The file is opened again on each call.
	/// </summary>
	public static bool LoadSeriesData(TimeSeriesType series)
	{
		FileStream fileStream = null;
		BinaryReader binaryReader = null;
		try
		{
			FileType tSFile = series.Fn.TSFile;
			if (!File.Exists(tSFile.FilePath))
			{
				return false;
			}
			fileStream = new FileStream(tSFile.FilePath, FileMode.Open, FileAccess.Read);
			if (fileStream.Length < 56)
			{
				return false;
			}
			binaryReader = new BinaryReader(fileStream);
			binaryReader.BaseStream.Seek(series.Position, SeekOrigin.Begin);
			int index = binaryReader.ReadInt32();
			int pointCount;
			// Regular times are rebuilt by adding the step in seconds to each previous time. Any
			// flag other than 1 is read as an irregular block.
			if (index == RegularTimeFlag)
			{
				pointCount = binaryReader.ReadInt32();
				double value = binaryReader.ReadDouble();
				DateTime dateTime = DateTime.FromOADate(value);
				double stepSeconds = binaryReader.ReadDouble();
				series.Time = new DateTime[pointCount];
				series.Value = new float[pointCount];
				series.Time[0] = dateTime;
				for (index = 1; index < series.Time.Length; index++)
				{
					dateTime = dateTime.AddSeconds(stepSeconds);
					series.Time[index] = dateTime;
				}
			}
			else
			{
				pointCount = binaryReader.ReadInt32();
				series.Time = new DateTime[pointCount];
				series.Value = new float[pointCount];
				for (index = 0; index < pointCount; index++)
				{
					double value2 = binaryReader.ReadDouble();
					series.Time[index] = DateTime.FromOADate(value2);
				}
			}
			for (index = 0; index < pointCount; index++)
			{
				series.Value[index] = binaryReader.ReadSingle();
			}
			// IsLoaded is set only after every value has been read.
			series.IsLoaded = true;
			binaryReader.Close();
			binaryReader = null;
			fileStream = null;
			return true;
		}
		catch (Exception ex)
		{
			// Out-of-memory errors are rethrown. Other errors are shown in a dialog and the method
			// returns false.
			if (ex is OutOfMemoryException)
			{
				throw;
			}
			AppHelpers.ShowErrorDialog(ex, null);
		}
		finally
		{
			if (binaryReader != null)
			{
				binaryReader.Close();
				fileStream = null;
			}
			if (fileStream != null)
			{
				fileStream.Close();
			}
		}
		return false;
	}
}
