/*
 * Breaks an hourly depth series into storm events, matches each one against events cut from one or
 * more quarter-hour series, and rebuilds it as a quarter-hour series. StartHourlyRun must run
 * first to set sourceSeries and hourlySummary, then AddQuarterHourSeries once per pattern series,
 * then Disaggregate. Disaggregate indexes the pattern events by duration and correlates candidates
 * against each hourly event. It lays the chosen patterns onto the hourly event times, then
 * rescales each hour's quarters by the source value over their sum. seriesList and runList are
 * parallel, and a pattern event reaches its raw values through Summary.SourceIndex into
 * seriesList. Log lines go either to a file or to logBuilder, depending on the writeFiles flag
 * given to the constructor.
 */
using System;
using System.Collections.Generic;
using PCSWMM;
using PCSWMM.Enums;
using System.Drawing;
using System.Text;

public class DisaggregationEngine
{
    #region ClassMembers

    /// <summary>
    /// Hourly series being disaggregated; ScaleToSource, SplitAndApply and ComputeMatchScore read
    /// its values by event index.
    /// </summary>
    public TimeSeriesType sourceSeries;
    /// <summary>
    /// Events of sourceSeries cut with a 60-minute step; Disaggregate walks them and
    /// WriteMatchReport writes into its Report.
    /// </summary>
    public TimeSeriesSummary hourlySummary;
    /// <summary>
    /// Quarter-hour pattern series, addressed by TimeSeriesSummary.SourceIndex, so it must stay in
    /// step with runList.
    /// </summary>
    public List<TimeSeriesType> seriesList;
    public List<TimeSeriesSummary> runList;

    /// <summary>
    /// Pattern events keyed by duration in minutes, rounded up to a multiple of the hourly
    /// inter-event interval; every hourly event duration is also a key, possibly with an empty
    /// list.
    /// </summary>
    private Dictionary<double, List<StormEvent>> eventsByDuration;
    /// <summary>
    /// Collects log lines when writeToFiles is false.
    /// </summary>
    public StringBuilder logBuilder;
    /// <summary>
    /// Set by Disaggregate to the result summary's Report.
    /// </summary>
    public StringBuilder resultLog;

    private bool writeToFiles;
    private string outputDirectory;
    private string depthUnit;
    private string intensityUnit;
    /// <summary>
    /// Open only when writeToFiles is true; once CloseLog runs, WriteLog must not be called in file
    /// mode.
    /// </summary>
    private System.IO.StreamWriter logWriter;

    #endregion
    #region Methods

    /// <summary>
    /// Opens the log before writing the heading, because WriteLog needs logWriter in file mode.
    /// primaryUnits selects which pair of localized unit labels appears in logs and reports.
    /// </summary>
    public DisaggregationEngine(bool writeFiles, bool primaryUnits)
	{
		eventsByDuration = new Dictionary<double, List<StormEvent>>();
		seriesList = new List<TimeSeriesType>();
		runList = new List<TimeSeriesSummary>();
		writeToFiles = writeFiles;
		outputDirectory = AppHelpers.GetAppDataDirectory();
		logBuilder = new StringBuilder();
		OpenLog(outputDirectory + "disaggregation.log");
		WriteLog("Disaggregation Log (" + AppHelpers.FormatDateTime(DateTime.Now) + ")");
		WriteLog("");
		WriteLog("");
		if (primaryUnits)
		{
			depthUnit = Localizer2.GetLocalizedString("1602");
			intensityUnit = Localizer2.GetLocalizedString("2783");
		}
		else
		{
			depthUnit = Localizer2.GetLocalizedString("1605");
			intensityUnit = Localizer2.GetLocalizedString("6367");
		}
	}

	/// <summary>
	/// Summarizes the hourly series with a 60-minute step and logs its totals and largest events.
	/// SourceIndex -1 marks that this summary has no entry in seriesList, so its events cannot
	/// serve as patterns whose raw values are read from there.
	/// </summary>
	public void StartHourlyRun(TimeSeriesType series, TimeSpan interEventTime, string description)
	{
		sourceSeries = series;
		hourlySummary = BuildRunSummary(series, interEventTime, description, 60);
		hourlySummary.SourceIndex = -1;
		WriteLog(Localizer2.GetLocalizedString("4582") + series.ID);
		WriteLog(Localizer2.GetLocalizedString("4583") + description);
		WriteLog(string.Format(Localizer2.GetLocalizedString("4584"), (object)hourlySummary.YearCount));
		WriteLog(string.Format(Localizer2.GetLocalizedString("4585"), (object)(hourlySummary.SumValue.ToString() + AppConstants.WordSpacing() + depthUnit)));
		WriteLog(string.Format(Localizer2.GetLocalizedString("4586"), (object)(hourlySummary.AverageValue.ToString() + AppConstants.WordSpacing() + depthUnit)));
		WriteLog(Localizer2.GetLocalizedString("4587") + hourlySummary.Events.Count.ToString());
		WriteLog("");
		LogLargestEvents(hourlySummary);
	}

	/// <summary>
	/// Registers a quarter-hour pattern series: the series and its summary go to the ends of
	/// seriesList and runList, and SourceIndex records that shared position, e.g. the third call
	/// gives SourceIndex 2.
	/// </summary>
	public void AddQuarterHourSeries(TimeSeriesType series, TimeSpan interEventTime, string description)
	{
		seriesList.Add(series);
		TimeSeriesSummary summary = BuildRunSummary(series, interEventTime, description, 15);
		runList.Add(summary);
		runList[runList.Count - 1].SourceIndex = runList.Count - 1;
		WriteLog(Localizer2.GetLocalizedString("4588") + series.ID);
		WriteLog(Localizer2.GetLocalizedString("4583") + description);
		WriteLog(string.Format(Localizer2.GetLocalizedString("4584"), (object)summary.YearCount));
		WriteLog(string.Format(Localizer2.GetLocalizedString("4585"), (object)(summary.SumValue.ToString() + AppConstants.WordSpacing() + depthUnit)));
		WriteLog(string.Format(Localizer2.GetLocalizedString("4586"), (object)(summary.AverageValue.ToString() + AppConstants.WordSpacing() + depthUnit)));
		WriteLog(Localizer2.GetLocalizedString("4587") + summary.Events.Count.ToString());
		WriteLog("");
		LogLargestEvents(summary);
	}

	/// <summary>
	/// Walks the points once and groups non-zero values into events. A wet point within
	/// interEventTime of the previous wet point extends the current event; otherwise it closes that
	/// event and starts a new one. The first zero after a wet point marks where the event ends
	/// (dryStart, dryIndex). Sums and per-year totals are gathered along the way. offsetMinutes is
	/// the step length (60 hourly, 15 quarter-hour) and fixes the end time when no zero separates
	/// two events.
	/// </summary>
	public TimeSeriesSummary BuildRunSummary(TimeSeriesType series, TimeSpan interEventTime, string description, int offsetMinutes)
	{
		DateTime currentTime = default(DateTime);
		TimeSeriesSummary summary = new TimeSeriesSummary(series.ID);
		summary.Interval = interEventTime;
		summary.Description = description;
		summary.OffsetMinutes = offsetMinutes;
		DateTime lastTime = new DateTime(0L);
		DateTime eventStart = new DateTime(0L);
		DateTime dryStart = new DateTime(0L);
		StormEvent stormEvent = null;
		float value = 0f;
		bool firstEvent = true;
		bool newDryPeriod = true;
		int startIndex = 0;
		int rawCount = 0;
		int nonZeroCount = 0;
		int dryIndex = 0;
		float depth = 0f;
		float peak = 0f;
		int eventNumber = 1;
		for (int i = 0; i < series.NumPoints; i++)
		{
			value = series.Value[i];
			// A zero only records where the dry spell starts; it neither ends the event nor adds
			// depth, so the event is closed by the next wet point that lies beyond interEventTime.
			if (value == 0f)
			{
				// newDryPeriod is set again by every wet point, so only the first zero of each dry
				// run is kept as the end.
				if (newDryPeriod)
				{
					dryStart = series.Time[i];
					dryIndex = i;
					newDryPeriod = false;
				}
				rawCount++;
				continue;
			}
			summary.PositiveCount++;
			summary.SumValue += value;
			currentTime = series.Time[i];
			// lastTime holds the previous wet point's time and starts at year 1, so the first wet
			// point always opens a yearly entry seeded with its value, as does the first point of
			// each later year. Later points of the same year add to the stored YearlyTotal object.
			if (currentTime.Year > lastTime.Year)
			{
				if (!summary.YearlyTotals.ContainsKey(currentTime.Year))
				{
					YearlyTotal yearTotal = new YearlyTotal();
					yearTotal.FirstIndex = i;
					yearTotal.Year = currentTime.Year;
					yearTotal.TotalValue = value;
					yearTotal.Count = 1;
					summary.YearlyTotals.Add(currentTime.Year, yearTotal);
				}
			}
			else
			{
				YearlyTotal existingTotal = summary.YearlyTotals[currentTime.Year];
				existingTotal.TotalValue += value;
				existingTotal.Count++;
				summary.YearlyTotals[currentTime.Year] = existingTotal;
			}
			// The first wet point opens the first event without closing anything.
			if (firstEvent && value != 0f)
			{
				eventStart = currentTime;
				lastTime = currentTime;
				startIndex = i;
				rawCount = 1;
				nonZeroCount = 1;
				depth += value;
				peak = value;
				firstEvent = false;
				newDryPeriod = true;
				continue;
			}
			// Gap rule, e.g. interEventTime 6 h: wet points at 01:00 and 05:00 are 4 hours apart
			// and stay in one event; a next point at 14:00 is 9 hours on and closes it.
			if (currentTime - lastTime <= interEventTime)
			{
				lastTime = currentTime;
				rawCount++;
				nonZeroCount++;
				depth += value;
				newDryPeriod = true;
				if (peak < value)
				{
					peak = value;
				}
				continue;
			}
			// No zero was seen since the last wet point, so the event ends one step after it, e.g.
			// last at 05:00 with offset 60 gives 06:00, and the current index serves as the end
			// index.
			if (newDryPeriod)
			{
				dryStart = lastTime.AddMinutes(offsetMinutes);
				dryIndex = i;
			}
			stormEvent = new StormEvent();
			// Worked trace: wet at 00:00 and 01:00, first zero at 02:00 (index 2), start index 0,
			// gives Duration 2 h, ValueCount 2 and PadSteps 4 - 2 = 2. ValueCount also counts
			// zeros inside the event that were followed by more wet points.
			stormEvent.Duration = dryStart - eventStart;
			stormEvent.StartTime = eventStart;
			stormEvent.Index = startIndex;
			stormEvent.ValueCount = dryIndex - startIndex;
			stormEvent.TotalDepth = depth;
			stormEvent.PeakValue = peak;
			stormEvent.NonZeroCount = nonZeroCount;
			stormEvent.RawPointCount = rawCount;
			// ComputePeakIntensity returns the largest value times 4, and scaling by 15 /
			// offsetMinutes makes it a per-hour rate at either step. A 15-minute peak of 0.5 gives
			// 2.0, and an hourly peak of 2.0 gives 2.0 * 4 * 15 / 60 = 2.0.
			stormEvent.PeakIntensity = ComputePeakIntensity(stormEvent, series) * 15f / offsetMinutes;
			stormEvent.Summary = summary;
			stormEvent.Label = eventNumber.ToString() ?? "";
			eventNumber++;
			stormEvent.ShiftSteps = 0;
			stormEvent.ApplyCount = 0;
			// PadSteps is the number of steps that bring ValueCount up to a multiple of 4, e.g. 6
			// gives 2 and 8 gives 0; ComputeMatchScore tries shifts 0 to PadSteps.
			if (stormEvent.ValueCount % 4 == 0)
			{
				stormEvent.PadSteps = 0;
			}
			else
			{
				stormEvent.PadSteps = 4 - stormEvent.ValueCount % 4;
			}
			// If the end index gives no steps, the count is derived from the duration instead,
			// e.g. 120 minutes at a 15-minute step gives 8.
			if (stormEvent.ValueCount <= 0)
			{
				stormEvent.ValueCount = (int)(stormEvent.Duration.TotalMinutes / offsetMinutes);
			}
			summary.Events.Add(stormEvent);
			// The point that closed the old event becomes the first point of the new one.
			rawCount = 1;
			nonZeroCount = 1;
			startIndex = i;
			peak = value;
			depth = value;
			eventStart = currentTime;
			lastTime = currentTime;
			newDryPeriod = true;
		}
		// The last event is still open when the loop ends. If the series ends dry, the event stops
		// at the recorded dry start; otherwise it stops one step after the last point. Its count
		// runs to dryIndex or to the end of the series.
		stormEvent = new StormEvent();
		stormEvent.Duration = ((value == 0f) ? (dryStart - eventStart) : (currentTime.AddMinutes(offsetMinutes) - eventStart));
		stormEvent.StartTime = eventStart;
		stormEvent.Index = startIndex;
		stormEvent.TotalDepth = depth;
		stormEvent.PeakValue = peak;
		stormEvent.NonZeroCount = nonZeroCount;
		stormEvent.RawPointCount = rawCount;
		stormEvent.Summary = summary;
		stormEvent.ValueCount = ((value == 0f) ? dryIndex : series.NumPoints) - startIndex;
		stormEvent.PeakIntensity = ComputePeakIntensity(stormEvent, series) * 15f / offsetMinutes;
		stormEvent.Label = eventNumber.ToString() ?? "";
		stormEvent.ShiftSteps = 0;
		stormEvent.ApplyCount = 0;
		if (stormEvent.ValueCount % 4 == 0)
		{
			stormEvent.PadSteps = 0;
		}
		else
		{
			stormEvent.PadSteps = 4 - stormEvent.ValueCount % 4;
		}
		// An empty final event is dropped, e.g. for a series with no wet points.
		if (stormEvent.ValueCount > 0)
		{
			summary.Events.Add(stormEvent);
		}
		summary.YearCount = summary.YearlyTotals.Count;
		// Yearly mean of the wet total; with no wet points YearCount is 0 and this float division
		// gives NaN instead of throwing.
		summary.AverageValue = summary.SumValue / (float)summary.YearCount;
		return summary;
	}

	/// <summary>
	/// Produces the quarter-hour series. It builds the duration index, picks a pattern for each
	/// hourly event and appends it to times and values, then rescales against the source and logs
	/// and reports the result.
	/// </summary>
	public TimeSeriesType Disaggregate()
	{
		StormEvent match = null;
		Random random = new Random();
		List<DateTime> times = new List<DateTime>();
		List<float> values = new List<float>();
		BuildDurationIndex();
		ProgressCounter progress = new ProgressCounter(Localizer2.GetLocalizedString("4589"), hourlySummary.Events.Count, false);
		foreach (StormEvent current in hourlySummary.Events)
		{
			progress.Increment(0);
			match = null;
			// BuildDurationIndex added every hourly event duration as a key, so this lookup always
			// finds a list, though it may be empty.
			List<StormEvent> candidates = eventsByDuration[current.Duration.TotalMinutes];
			current.CandidateCount = candidates.Count;
			// A one-step event has nothing to correlate, so a candidate is drawn at random and
			// given a random shift from 0 to its PadSteps.
			if (current.ValueCount == 1 && candidates.Count > 1)
			{
				int index = random.Next(candidates.Count - 1);
				match = candidates[index];
				index = random.Next(candidates[index].PadSteps + 1);
				// ShiftSteps lives on the shared candidate and is read by ApplyPattern right
				// after.
				match.ShiftSteps = index;
			}
			else
			{
				if (candidates.Count > 0)
				{
					// FindBestMatch also leaves each candidate's best shift for this target in its
					// ShiftSteps, which ApplyPattern then uses.
					match = FindBestMatch(current, candidates);
				}
				// Either no candidates have this exact duration or none scored above -1, so the
				// event is covered piece by piece with shorter patterns.
				if (match == null)
				{
					SplitAndApply(current, ref times, ref values);
					continue;
				}
			}
			ApplyPattern(current, match, ref times, ref values);
		}
		// Runs only after all patterns are laid down, since it groups output values into the hours
		// of sourceSeries.
		ScaleToSource(times, values);
		TimeSeriesType result = new TimeSeriesType();
		result.ResizeData(times.Count);
		for (int i = 0; i < times.Count; i++)
		{
			result.Time[i] = times[i];
			result.Value[i] = values[i];
		}
		result.ID = hourlySummary.SeriesId + "-" + Localizer2.GetLocalizedString("4590");
		progress.Finish();
		// The result is re-split with a 15-minute gap and step so its totals can be compared in
		// the log with the source.
		TimeSeriesSummary resultSummary = BuildRunSummary(result, new TimeSpan(0, 15, 0), result.ID, 15);
		WriteLog(Localizer2.GetLocalizedString("4591"));
		WriteLog(string.Format(Localizer2.GetLocalizedString("4584"), (object)resultSummary.YearCount));
		WriteLog(string.Format(Localizer2.GetLocalizedString("4585"), (object)(resultSummary.SumValue.ToString() + AppConstants.WordSpacing() + depthUnit)));
		WriteLog(string.Format(Localizer2.GetLocalizedString("4586"), (object)(resultSummary.AverageValue.ToString() + AppConstants.WordSpacing() + depthUnit)));
		WriteLog(Localizer2.GetLocalizedString("4587") + resultSummary.Events.Count.ToString());
		WriteLog("");
		WriteSummary(resultSummary, outputDirectory + result.ID + " diaggregated.txt", false);
		LogLargestEvents(resultSummary);
		// The log closes here, so no WriteLog may follow in file mode.
		CloseLog();
		resultLog = resultSummary.Report;
		// Pattern summaries are written with ApplyCount, showing how often each pattern event was
		// used.
		for (int i = 0; i < runList.Count; i++)
		{
			WriteSummary(runList[i], outputDirectory + runList[i].SeriesId, true);
		}
		WriteMatchReport();
		return result;
	}

	/// <summary>
	/// Lag-1 correlation: first[0..n-2] is paired with second[1..n-1], with n taken from first, so
	/// second must be at least as long. Returns 0 when both the variance product and the covariance
	/// are zero, e.g. when first is constant.
	/// </summary>
	private float Correlate(float[] first, float[] second)
	{
		int lag = 1;
		int length = first.Length;
		float sum = 0f;
		for (int i = 0; i < length - lag; i++)
		{
			sum += first[i];
		}
		float firstMean = sum / (float)(length - lag);
		sum = 0f;
		for (int j = lag; j < length; j++)
		{
			sum += second[j];
		}
		float secondMean = sum / (float)(length - lag + 1);
		float covariance = 0f;
		for (int k = 0; k < length - lag; k++)
		{
			covariance += (first[k] - firstMean) * (second[k + lag] - secondMean);
		}
		float firstVariance = 0f;
		for (int l = 0; l < length - lag; l++)
		{
			firstVariance += (first[l] - firstMean) * (first[l] - firstMean);
		}
		float secondVariance = 0f;
		for (int m = 0; m < length - lag; m++)
		{
			secondVariance += (second[m + lag] - secondMean) * (second[m + lag] - secondMean);
		}
		float denominator = (float)Math.Sqrt(firstVariance * secondVariance);
		if (denominator == 0f && covariance == 0f)
		{
			return 0f;
		}
		return covariance / denominator;
	}

	/// <summary>
	/// Copies the pattern event's raw quarter-hour values onto the target's time line, keeping
	/// times strictly increasing and padding with zeros. Each pattern point keeps its offset from
	/// the pattern start, moved back 45 minutes, so the four quarters of an hour end at the hour
	/// stamp. This matches ScaleToSource's slots at -45, -30, -15 and 0 minutes.
	/// </summary>
	private void ApplyPattern(StormEvent target, StormEvent pattern, ref List<DateTime> times, ref List<float> values)
	{
		for (int i = pattern.Index; i < pattern.Index + pattern.ValueCount; i++)
		{
			DateTime lastTime = ((times.Count <= 0) ? new DateTime(0L) : times[times.Count - 1]);
			DateTime patternTime = seriesList[pattern.Summary.SourceIndex].Time[i];
			float value = seriesList[pattern.Summary.SourceIndex].Value[i];
			// Example: target at 10:00, pattern start 03:00 with points 03:00 and 03:15,
			// ShiftSteps 1. start becomes 10:15, and offsets -45 and -30 place the values at 09:30
			// and 09:45. A leading zero goes to 09:15 and a trailing zero to 10:00.
			TimeSpan offset = patternTime - pattern.StartTime + new TimeSpan(0, -45, 0);
			DateTime start = target.StartTime;
			if (pattern.ShiftSteps > 0)
			{
				start = start.AddMinutes((double)(pattern.ShiftSteps * 15));
			}
			// Pushes the point later in 15-minute steps while it would land on or before the last
			// output time, so overlapping patterns never yield duplicate or backward times.
			while (start + offset <= lastTime)
			{
				offset = offset.Add(new TimeSpan(0, 15, 0));
			}
			// The first output point is preceded by a zero 15 minutes earlier.
			if (times.Count <= 0)
			{
				times.Add(start.AddMinutes(offset.TotalMinutes - 15.0));
				values.Add(0f);
			}
			// A gap of more than 15 minutes since the previous output gets a zero just before the
			// new point, so the series falls to zero between patterns.
			if (target.StartTime + offset - times[times.Count - 1] > new TimeSpan(0, 15, 0))
			{
				times.Add(start.AddMinutes(offset.TotalMinutes - 15.0));
				values.Add(0f);
			}
			times.Add(start + offset);
			values.Add(value);
		}
		// A pattern that ends wet is closed with a zero one step later.
		if (values[values.Count - 1] != 0f)
		{
			DateTime closingTime = times[times.Count - 1].AddMinutes(15.0);
			times.Add(closingTime);
			values.Add(0f);
		}
		// SourceIds, ShiftMinutes and MatchScores grow together, one entry per applied pattern,
		// and WriteMatchReport reads them as triples.
		pattern.ApplyCount++;
		target.SourceIds.Add(pattern.Label);
		target.ShiftMinutes.Add(pattern.ShiftSteps * 15);
		target.MatchScores.Add(target.MatchScore);
	}

	/// <summary>
	/// Returns the candidate with the highest score, and ties keep the earlier one. Because
	/// bestScore starts at -1, a candidate scoring -1 or NaN is never picked, so a list where every
	/// candidate scores that way returns null. The best score is stored on the target for the match
	/// report.
	/// </summary>
	private StormEvent FindBestMatch(StormEvent target, List<StormEvent> candidates)
	{
		StormEvent result = null;
		float bestScore = -1f;
		foreach (StormEvent item in candidates)
		{
			float score = ComputeMatchScore(target, item);
			if (score > bestScore)
			{
				bestScore = score;
				result = item;
			}
		}
		target.MatchScore = bestScore;
		return result;
	}

	/// <summary>
	/// Covers an event with several shorter patterns in a row. Each round picks the longest indexed
	/// duration, up to what remains, that has candidates. It rounds that to whole hours, applies
	/// the best match at the current index, and advances until the original range is covered.
	/// Example: 420 minutes with keys 300 and 120 holding candidates gives a 5-hour piece, then a
	/// 2-hour piece. The event's own fields are reused for each piece and restored on success.
	/// </summary>
	private bool SplitAndApply(StormEvent stormEvent, ref List<DateTime> times, ref List<float> values)
	{
		bool result = false;
		int originalIndex = stormEvent.Index;
		int originalCount = stormEvent.ValueCount;
		DateTime originalStart = stormEvent.StartTime;
		TimeSpan originalDuration = stormEvent.Duration;
		int index = stormEvent.Index;
		DateTime start = stormEvent.StartTime;
		TimeSpan remaining = stormEvent.Duration;
		Dictionary<double, List<StormEvent>>.KeyCollection durations = eventsByDuration.Keys;
		while (!result)
		{
			float longest = 0f;
			foreach (double duration in durations)
			{
				if (duration <= stormEvent.Duration.TotalMinutes && duration > (double)longest && eventsByDuration[duration].Count > 0)
				{
					longest = Convert.ToSingle(duration);
				}
			}
			if ((double)longest == 0.0)
			{
				// No indexed duration with candidates fits, so the event gets no pattern.
				return false;
			}
			stormEvent.Index = index;
			stormEvent.StartTime = start;
			stormEvent.Duration = new TimeSpan(0, Convert.ToInt32(longest), 0);
			// Leftover minutes round up to the next whole hour, e.g. 90 minutes becomes 2 hours,
			// since ValueCount counts hourly steps.
			if (stormEvent.Duration.Minutes != 0)
			{
				stormEvent.Duration = new TimeSpan((int)stormEvent.Duration.TotalHours + 1, 0, 0);
			}
			stormEvent.ValueCount = (int)stormEvent.Duration.TotalHours;
			float depth = 0f;
			for (int i = stormEvent.Index; i <= stormEvent.Index + stormEvent.ValueCount; i++)
			{
				depth += sourceSeries.Value[i];
			}
			StormEvent match = FindBestMatch(stormEvent, eventsByDuration[longest]);
			if (match == null)
			{
				return false;
			}
			ApplyPattern(stormEvent, match, ref times, ref values);
			index = stormEvent.Index + stormEvent.ValueCount;
			if (index >= originalIndex + originalCount)
			{
				break;
			}
			// The next piece starts at the hourly point just after the last one applied.
			start = sourceSeries.Time[index];
			remaining -= stormEvent.Duration;
			stormEvent.Duration = remaining;
		}
		stormEvent.Index = originalIndex;
		stormEvent.ValueCount = originalCount;
		stormEvent.StartTime = originalStart;
		stormEvent.Duration = originalDuration;
		return true;
	}

	/// <summary>
	/// With writeToFiles, it replaces the file at path with a header and one numbered row per
	/// event. Otherwise it appends the same header and rows to summary.Report, labelled by event
	/// Label, and adds an ApplyCount column when withApplyCount is set.
	/// </summary>
	private void WriteSummary(TimeSeriesSummary summary, string path, bool withApplyCount)
	{
		if (writeToFiles)
		{
			if (System.IO.File.Exists(path))
			{
				System.IO.File.Delete(path);
			}
			System.IO.StreamWriter writer = System.IO.File.AppendText(path);
			writer.WriteLine(Localizer2.GetLocalizedString("2032") + "\t" + summary.SeriesId);
			if (!string.IsNullOrEmpty(summary.Description))
			{
				writer.WriteLine(Localizer2.GetLocalizedString("509") + AppConstants.ColonSeparator() + "\t" + summary.Description);
			}
			writer.WriteLine(Localizer2.GetLocalizedString("4594") + summary.Events.Count.ToString());
			writer.WriteLine(Localizer2.GetLocalizedString("4595") + summary.YearCount.ToString());
			writer.WriteLine(string.Format(Localizer2.GetLocalizedString("4596"), (object)depthUnit) + summary.AverageValue.ToString());
			writer.WriteLine("");
			writer.WriteLine(string.Format(Localizer2.GetLocalizedString("4597"), (object)depthUnit, (object)intensityUnit));
			int number = 0;
			foreach (StormEvent item in summary.Events)
			{
				DateTime startTime = item.StartTime;
				// Start times move back one step so they show the start of the first interval,
				// e.g. 10:00 at a 15-minute step is reported as 09:45.
				startTime = startTime.AddMinutes((double)(-summary.OffsetMinutes));
				writer.WriteLine(string.Format("{0}\t{1}\t{2:####.00}\t{3:####.000}\t{4:####.000}", new object[5]
				{
					++number,
					startTime.ToString(),
					item.Duration.TotalHours,
					item.TotalDepth,
					item.PeakIntensity
				}));
			}
			writer.Close();
			return;
		}
		if (summary.Report == null)
		{
			summary.Report = new StringBuilder();
		}
		summary.Report.AppendLine(Localizer2.GetLocalizedString("4592") + summary.SeriesId);
		if (!string.IsNullOrEmpty(summary.Description))
		{
			summary.Report.AppendLine(Localizer2.GetLocalizedString("509") + AppConstants.ColonSeparator() + "\t" + summary.Description);
		}
		summary.Report.AppendLine(Localizer2.GetLocalizedString("4594") + summary.Events.Count.ToString());
		summary.Report.AppendLine(Localizer2.GetLocalizedString("4595") + summary.YearCount.ToString());
		summary.Report.AppendLine(string.Format(Localizer2.GetLocalizedString("4596"), (object)depthUnit) + summary.AverageValue.ToString());
		summary.Report.AppendLine("");
		if (withApplyCount)
		{
			summary.Report.AppendLine(string.Format(Localizer2.GetLocalizedString("4598"), (object)depthUnit, (object)intensityUnit));
		}
		else
		{
			summary.Report.AppendLine(string.Format(Localizer2.GetLocalizedString("4597"), (object)depthUnit, (object)intensityUnit));
		}
		foreach (StormEvent item2 in summary.Events)
		{
			DateTime startTime2 = item2.StartTime;
			startTime2 = startTime2.AddMinutes((double)(-summary.OffsetMinutes));
			if (withApplyCount)
			{
				summary.Report.AppendLine(string.Format("{0}\t{1}\t{2:####.00}\t{3:####.000}\t{4:####.000}\t{5}", new object[6]
				{
					item2.Label,
					AppHelpers.FormatDateTime(startTime2),
					item2.Duration.TotalHours,
					item2.TotalDepth,
					item2.PeakIntensity,
					item2.ApplyCount
				}));
			}
			else
			{
				summary.Report.AppendLine(string.Format("{0}\t{1}\t{2:####.00}\t{3:####.000}\t{4:####.000}", new object[5]
				{
					item2.Label,
					AppHelpers.FormatDateTime(startTime2),
					item2.Duration.TotalHours,
					item2.TotalDepth,
					item2.PeakIntensity
				}));
			}
		}
	}

	/// <summary>
	/// Appends to hourlySummary.Report, in either output mode, one row per hourly event with its
	/// candidate count. Each row is followed by label, shift minutes and score for each applied
	/// pattern. The widest row sets how many numbered column groups the header gets, e.g. an event
	/// split into three pieces gives three.
	/// </summary>
	private void WriteMatchReport()
	{
		int maxMatches = 0;
		if (hourlySummary.Report == null)
		{
			hourlySummary.Report = new StringBuilder();
		}
		hourlySummary.Report.AppendLine(Localizer2.GetLocalizedString("2032") + "\t" + hourlySummary.SeriesId);
		if (!string.IsNullOrEmpty(hourlySummary.Description))
		{
			hourlySummary.Report.AppendLine(Localizer2.GetLocalizedString("509") + AppConstants.ColonSeparator() + "\t" + hourlySummary.Description);
		}
		hourlySummary.Report.AppendLine(Localizer2.GetLocalizedString("4594") + hourlySummary.Events.Count.ToString());
		hourlySummary.Report.AppendLine(Localizer2.GetLocalizedString("4595") + hourlySummary.YearCount.ToString());
		hourlySummary.Report.AppendLine(string.Format(Localizer2.GetLocalizedString("4596"), (object)depthUnit) + hourlySummary.AverageValue.ToString());
		hourlySummary.Report.AppendLine("");
		for (int i = 0; i < hourlySummary.Events.Count; i++)
		{
			if (hourlySummary.Events[i].SourceIds.Count > maxMatches)
			{
				maxMatches = hourlySummary.Events[i].SourceIds.Count;
			}
		}
		hourlySummary.Report.Append(string.Format(Localizer2.GetLocalizedString("4599"), (object)depthUnit, (object)intensityUnit));
		for (int j = 0; j < maxMatches; j++)
		{
			hourlySummary.Report.Append(string.Format(Localizer2.GetLocalizedString("4600"), (object)(j + 1)));
		}
		hourlySummary.Report.AppendLine();
		for (int k = 0; k < hourlySummary.Events.Count; k++)
		{
			StormEvent stormEvent = hourlySummary.Events[k];
			DateTime startTime = stormEvent.StartTime;
			startTime = startTime.AddMinutes((double)(-hourlySummary.OffsetMinutes));
			hourlySummary.Report.Append(string.Format("{0}\t{1}\t{2:####.00}\t{3:####.000}\t{4:####.000}\t{5}", new object[6]
			{
				stormEvent.Label,
				AppHelpers.FormatDateTime(startTime),
				stormEvent.Duration.TotalHours,
				stormEvent.TotalDepth,
				stormEvent.PeakIntensity,
				stormEvent.CandidateCount
			}));
			for (int l = 0; l < hourlySummary.Events[k].SourceIds.Count; l++)
			{
				hourlySummary.Report.Append(string.Format("\t{0}\t{1}\t{2}", (object)stormEvent.SourceIds[l], (object)stormEvent.ShiftMinutes[l], (object)Math.Round((double)stormEvent.MatchScores[l], 3)));
			}
			hourlySummary.Report.AppendLine();
		}
	}

	/// <summary>
	/// Takes the largest of the event's ValueCount values from its Index on and multiplies it by 4;
	/// callers scale by 15 over the step length to get a per-hour rate. An empty range, or values
	/// all at or below 0, gives 0.
	/// </summary>
	private static float ComputePeakIntensity(StormEvent stormEvent, TimeSeriesType series)
	{
		float peak = 0f;
		for (int i = stormEvent.Index; i < stormEvent.Index + stormEvent.ValueCount; i++)
		{
			float value = series.Value[i];
			if (value > peak)
			{
				peak = value;
			}
		}
		return peak * 4f;
	}

	/// <summary>
	/// Keeps two lists of at most 10 events, by depth and by duration, both largest first, built by
	/// insertion. Each event goes before the first entry it equals or exceeds, and the tail beyond
	/// 10 is cut. Exceptions are printed to the console rather than thrown.
	/// </summary>
	private void LogLargestEvents(TimeSeriesSummary summary)
	{
		List<StormEvent> byDepth = new List<StormEvent>();
		List<StormEvent> byDuration = new List<StormEvent>();
		try
		{
			foreach (StormEvent item in summary.Events)
			{
				int i;
				for (i = 0; i < byDepth.Count && !(item.TotalDepth >= byDepth[i].TotalDepth); i++)
				{
				}
				if (i < 10)
				{
					byDepth.Insert(i, item);
					while (byDepth.Count > 10)
					{
						byDepth.RemoveAt(byDepth.Count - 1);
					}
				}
				for (i = 0; i < byDuration.Count && !(item.Duration.TotalMinutes >= byDuration[i].Duration.TotalMinutes); i++)
				{
				}
				if (i >= 10)
				{
					continue;
				}
				byDuration.Insert(i, item);
				while (byDuration.Count > 10)
				{
					byDuration.RemoveAt(byDuration.Count - 1);
				}
			}
			int count = 10;
			if (byDepth.Count < 10)
			{
				count = byDepth.Count;
			}
			WriteLog(string.Format(Localizer2.GetLocalizedString("4601"), (object)depthUnit));
			for (int j = 0; j < count; j++)
			{
				WriteLog(string.Format("\t{0:00}:\t{1}\t{2:####.00}\t{3:0.000}", new object[4]
				{
					j + 1,
					AppHelpers.FormatDateTime(byDepth[j].StartTime),
					byDepth[j].Duration.TotalHours,
					byDepth[j].TotalDepth
				}));
			}
			WriteLog("");
			WriteLog("");
			count = 10;
			if (byDuration.Count < 10)
			{
				count = byDuration.Count;
			}
			WriteLog(string.Format(Localizer2.GetLocalizedString("4602"), (object)depthUnit));
			for (int k = 0; k < count; k++)
			{
				WriteLog(string.Format("\t{0:00}:\t{1}\t{2:####.00}\t{3:0.000}", new object[4]
				{
					k + 1,
					AppHelpers.FormatDateTime(byDuration[k].StartTime),
					byDuration[k].Duration.TotalHours,
					byDuration[k].TotalDepth
				}));
			}
			WriteLog("");
			WriteLog("");
		}
		catch (Exception ex)
		{
			Console.Write(ex.ToString());
		}
	}

	/// <summary>
	/// For each source point, gathers the output values at the four quarter slots ending at its
	/// time, with seconds dropped. Every output value since the previous source point is multiplied
	/// by the source value over their sum, zero padding included. Example: source 4.0 at 10:00 with
	/// quarters 1, 2, 3, 2 sums to 8, giving factor 0.5 and values 0.5, 1, 1.5, 1. A zero sum gives
	/// factor 0. An exception is printed and leaves the remaining values unscaled.
	/// </summary>
	private void ScaleToSource(List<DateTime> times, List<float> values)
	{
		DateTime slotTime = default(DateTime);
		int position = 0;
		int scaledUpTo = 0;
		float patternSum = 0f;
		try
		{
			for (int i = 0; i < sourceSeries.NumPoints; i++)
			{
				DateTime sourceTime = sourceSeries.Time[i];
				slotTime = new DateTime(sourceTime.Year, sourceTime.Month, sourceTime.Day, sourceTime.Hour, sourceTime.Minute, 0);
				slotTime = slotTime.AddMinutes(-45.0);
				// Output times before this hour's first slot are skipped here but still lie in the
				// range scaled with this hour's factor.
				while (times[position] < slotTime)
				{
					position++;
				}
				for (int j = 0; j < 4; j++)
				{
					if (position >= times.Count)
					{
						break;
					}
					if (times[position] == slotTime)
					{
						patternSum += values[position];
						position++;
					}
					slotTime = slotTime.AddMinutes(15.0);
				}
				float factor;
				if (patternSum != 0f)
				{
					factor = sourceSeries.Value[i] / patternSum;
				}
				else
				{
					factor = 0f;
				}
				for (int k = scaledUpTo; k < position; k++)
				{
					values[k] = values[k] * factor;
				}
				scaledUpTo = position;
				// Stops once the output is used up.
				if (position + 1 >= times.Count)
				{
					break;
				}
				patternSum = 0f;
			}
		}
		catch (Exception ex)
		{
			Console.Write(ex.ToString());
		}
	}

	/// <summary>
	/// Scores a candidate against an hourly target. Each hourly value is split into four equal
	/// quarters, e.g. [4, 8] becomes [1,1,1,1,2,2,2,2], and the candidate's values are copied into
	/// an array of the same length, cut off or zero-filled. The pattern then slides right one step
	/// at a time up to PadSteps times, keeping the best correlation and writing its shift to
	/// candidate.ShiftSteps. Returns -1 when nothing scores higher.
	/// </summary>
	private float ComputeMatchScore(StormEvent target, StormEvent candidate)
	{
		float result = -1f;
		try
		{
			TimeSeriesType candidateSeries = seriesList[candidate.Summary.SourceIndex];
			float[] pattern = new float[target.ValueCount * 4];
			int end = target.Index + target.ValueCount;
			List<float> list = new List<float>();
			for (int i = target.Index; i < end; i++)
			{
				if (i >= sourceSeries.Value.Length)
				{
					break;
				}
				float quarterValue = sourceSeries.Value[i];
				quarterValue /= 4f;
				for (int j = 0; j < 4; j++)
				{
					list.Add(quarterValue);
				}
			}
			float[] targetValues = list.ToArray();
			end = candidate.Index + candidate.ValueCount;
			for (int k = candidate.Index; k < end; k++)
			{
				if (k >= candidateSeries.Value.Length || k - candidate.Index >= pattern.Length)
				{
					break;
				}
				pattern[k - candidate.Index] = candidateSeries.Value[k];
			}
			for (int shift = 0; shift <= candidate.PadSteps; shift++)
			{
				float score = Correlate(targetValues, pattern);
				if (score > result)
				{
					result = score;
					candidate.ShiftSteps = shift;
				}
				// Moves the tail right by one and zeroes the slot at shift; the last value drops
				// off, so the array stays as long as the target's.
				for (int m = pattern.Length - 1; m > shift; m--)
				{
					pattern[m] = pattern[m - 1];
				}
				pattern[shift] = 0f;
			}
		}
		catch (Exception ex)
		{
			Console.Write(ex.ToString());
		}
		return result;
	}

	/// <summary>
	/// Rebuilds eventsByDuration, first with an empty list for every hourly event duration. Each
	/// pattern event then goes under its duration rounded up to a multiple of the hourly Interval,
	/// e.g. Interval 60 and 75 minutes gives key 120. Key counts are appended to hash.out in
	/// outputDirectory whatever writeToFiles says, so lines from earlier runs remain.
	/// </summary>
	private void BuildDurationIndex()
	{
		eventsByDuration.Clear();
		foreach (StormEvent item in hourlySummary.Events)
		{
			if (!eventsByDuration.ContainsKey(item.Duration.TotalMinutes))
			{
				eventsByDuration.Add(item.Duration.TotalMinutes, new List<StormEvent>());
			}
		}
		foreach (TimeSeriesSummary run in runList)
		{
			foreach (StormEvent runEvent in run.Events)
			{
				double duration = hourlySummary.Interval.TotalMinutes * Math.Ceiling(runEvent.Duration.TotalMinutes / hourlySummary.Interval.TotalMinutes);
				if (!eventsByDuration.ContainsKey(duration))
				{
					eventsByDuration.Add(duration, new List<StormEvent>());
				}
				eventsByDuration[duration].Add(runEvent);
			}
		}
		System.IO.StreamWriter writer = System.IO.File.AppendText(outputDirectory + "hash.out");
		foreach (KeyValuePair<double, List<StormEvent>> entry in eventsByDuration)
		{
			writer.WriteLine(string.Format(Localizer2.GetLocalizedString("4606"), (object)entry.Key.ToString(), (object)entry.Value.Count.ToString()));
		}
		writer.Close();
	}

	/// <summary>
	/// Sorts the caller's list in place by ascending duration and returns a reversed range from
	/// near its end, so longest first. The list needs at least count + 1 events or GetRange throws.
	/// </summary>
	public List<StormEvent> GetLargestEvents(int count, List<StormEvent> events)
	{
		List<StormEvent> list = events;
		events.Sort((StormEvent first, StormEvent second) => first.Duration.CompareTo(second.Duration));
		List<StormEvent> range = list.GetRange(list.Count - (count + 1), count);
		range.Reverse();
		return range;
	}

	/// <summary>
	/// An existing log at path is deleted in both modes; the writer is opened only in file mode.
	/// </summary>
	private void OpenLog(string path)
	{
		if (System.IO.File.Exists(path))
		{
			System.IO.File.Delete(path);
		}
		if (writeToFiles)
		{
			logWriter = System.IO.File.AppendText(path);
		}
	}

	/// <summary>
	/// Routes a line to the file writer or to logBuilder, by the same flag OpenLog used.
	/// </summary>
	private void WriteLog(string text)
	{
		if (writeToFiles)
		{
			logWriter.WriteLine(text);
		}
		else
		{
			logBuilder.AppendLine(text);
		}
	}

	private void CloseLog()
	{
		if (writeToFiles)
		{
			logWriter.Close();
		}
	}

	#endregion

	#region Exceptions

	/// <summary>
	/// Thrown by ExpandTo when it is given no event.
	/// </summary>
	[Serializable]
	public class NullEventException : Exception
	{
		public NullEventException()
            : base("null event") { }
	}

	#endregion

	#region Nested Types

	/// <summary>
	/// One event of a summary: Index is its first point in the series its Summary was built from,
	/// and ValueCount is its number of steps. ShiftSteps and PadSteps count quarter-hour steps, and
	/// ShiftSteps is overwritten each time the event is scored as a candidate.
	/// </summary>
	public class StormEvent : TimeRange
    {
        public int ValueCount;
        public int NonZeroCount;
        public int RawPointCount;
        public float TotalDepth;
        public float PeakValue;
        public float PeakIntensity;
        public TimeSeriesSummary Summary;
        public int ShiftSteps;
        public int PadSteps;
        public int ApplyCount;
        public float MatchScore;
        public int CandidateCount;
        public List<int> ShiftMinutes;
        public List<float> MatchScores;
        public List<string> SourceIds;
        public float ReservedRatio;
        public float ReservedLevel;
        public float ReservedOffset;
        public TGroup Group;
        public bool IsSelected;
        public TreatmentType Treatment;
        public DataType DataKind;
        public int OverlapSteps;
        public Color DisplayColor;

        /// <summary>
        /// The lists start empty so ApplyPattern can append to them without checks.
        /// </summary>
        public StormEvent()
        {
            ShiftMinutes = new List<int>();
            MatchScores = new List<float>();
            SourceIds = new List<string>();
            DataKind = DataType.A;
            Treatment = TreatmentType.Unknown;
            Group = new TGroup();
        }

        /// <summary>
        /// Copies only the time range, Index, Rank, DataKind and Treatment; depths, counts, Label
        /// and match data start fresh.
        /// </summary>
        public StormEvent Clone2()
        {
            return new StormEvent
            {
                StartTime = StartTime,
                EndTime = EndTime,
                Duration = Duration,
                DataKind = DataKind,
                Treatment = Treatment,
                Index = Index,
                Rank = Rank
            };
        }

        /// <summary>
        /// Inclusive at both ends, so events that only touch count as overlapping.
        /// </summary>
        public bool OverlapsWith(StormEvent other)
        {
            return other != null && !(StartTime > other.EndTime) && !(other.StartTime > EndTime);
        }

        /// <summary>
        /// True when either event starts within the other's span, ends included.
        /// </summary>
        public bool IntersectsWith(StormEvent other)
        {
            if (other == null)
            {
                return false;
            }

            if (StartTime >= other.StartTime && StartTime <= other.EndTime)
            {
                return true;
            }

            if (other.StartTime >= StartTime && other.StartTime <= EndTime)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Widens this event to the union of both spans. Index follows the earlier start and Rank
        /// the later end, matching AssignFromSeries, which stores the end index in Rank.
        /// </summary>
        public void ExpandTo(StormEvent other)
        {
            if (other == null)
            {
                throw new NullEventException();
            }

            if (other.StartTime < StartTime)
            {
                StartTime = other.StartTime;
                Index = other.Index;
            }

            if (other.EndTime > EndTime)
            {
                EndTime = other.EndTime;
                Rank = other.Rank;
            }

            Duration = EndTime - StartTime;
        }

        /// <summary>
        /// Looks up point indices for StartTime and EndTime, searching for the end from the start
        /// index on, and stores them only when the end index lies past the start. Nothing changes
        /// when the series or its times are null or the event is Missing.
        /// </summary>
        public void AssignFromSeries(TimeSeriesType series)
        {
            if (series == null || series.Time == null)
            {
                return;
            }

            if (DataKind == DataType.Missing)
            {
                return;
            }

            int startIndex = series.BinarySearchIndex(StartTime, 0, series.Time.Length);
            int endIndex = series.BinarySearchIndex(EndTime, startIndex, series.Time.Length);
            if (endIndex > startIndex)
            {
                Index = startIndex;
                Rank = endIndex;
                OverlapSteps = endIndex - startIndex;
            }
        }

		public override string ToString()
		{
			return base.ToString();
        }

		internal double GetDurationHours()
		{
			return Math.Round(Duration.TotalHours, 2);
        }

		internal string GetRangeText()
		{
			// hh is the 12-hour clock, and the pattern has no AM/PM marker.
			string text = "yyyy/MM/dd hh:mm:ss";
			return StartTime.ToString(text) + " - " + EndTime.ToString(text);
        }

        /// <summary>
        /// Parses Label as a number. When that throws, a text is fetched from the events manager,
        /// adopted as Label and parsed, and a failure there propagates to the caller.
        /// </summary>
        internal int GetNumericId()
        {
            try
            {
                return Convert.ToInt32(Label);
            }
            catch
            {
                int trackID = 1;
                string text = AppContext.MainForm.Graph.EventsManager.method_73(ref trackID);
                if (text != Label)
                {
                    Label = text;
                }

                return Convert.ToInt32(text);
            }
        }
    }
	/// <summary>
	/// Wet points of one calendar year, filled by BuildRunSummary: the first index, the count and
	/// the total.
	/// </summary>
	public class YearlyTotal
	{
		public int Year;
		public int FirstIndex;
		public int Count;
		public float TotalValue;
		public YearlyTotal()
		{
		}
	}

	/// <summary>
	/// Result of BuildRunSummary for one series. Interval is the inter-event time used to split
	/// events, and OffsetMinutes is the step length, 60 or 15. SourceIndex is the series' position
	/// in seriesList, or -1 for the hourly source.
	/// </summary>
	public class TimeSeriesSummary
	{
		public string SeriesId;
		public int SourceIndex;
		public TimeSpan Interval;
		public SortedList<int, YearlyTotal> YearlyTotals;
		public List<StormEvent> Events;
		public float AverageValue;
		public int PositiveCount;
		public int YearCount;
		public float SumValue;
		public StringBuilder Report;
		public string Description;
		public int OffsetMinutes;
		public TimeSeriesSummary(string seriesId)
		{
			SeriesId = seriesId;
			SourceIndex = 0;
			Interval = new TimeSpan(0L);
			YearlyTotals = new SortedList<int, YearlyTotal>();
			Events = new List<StormEvent>();
			Report = new StringBuilder();
			AverageValue = 0f;
			SumValue = 0f;
			PositiveCount = 0;
			YearCount = 0;
		}
	}

	#endregion
}
