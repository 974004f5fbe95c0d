/*
 * Builds rainfall time series from mass-curve text. GROUP header lines pick the named group that
 * later curves belong to, and each MASSCRV block of TIME/RAIN line pairs becomes one location's
 * series under a return-period function of the current file. The parsed file and its base date are
 * static and so shared by all instances, while the current group is kept per instance.
 * GetRainSeries reparses the embedded curve resource on every call, converts it, and then looks
 * the series up by group, return period and location.
 */
using System;
using System.Collections.Generic;
using System.IO;
using PCSWMM;

internal class RainfallLoader
{
	internal const string Rainfall2010Label = "2010 Rainfall";

	internal const string Rainfall2017Label = "2017 Rainfall";

	/// <summary>
	/// Set by every ParseStream call to the file being filled, so it holds whichever file was
	/// parsed last.
	/// </summary>
	private static FileType currentFile = null;

	/// <summary>
	/// Start time that every TIME offset is added to.
	/// </summary>
	private static DateTime baseDate;

	private string currentGroup;

	internal TimeSeriesType GetRainSeries(string group, string returnPeriod, string location, int timeStep)
	{
		TimeSeriesType result = null;
		// Parsing replaces currentFile with the freshly loaded embedded curves, so a file loaded
		// earlier through LoadFile is not the one searched here.
		LoadEmbeddedCurves(timeStep);
		if (currentFile == null)
		{
			return null;
		}
		if (currentFile.TryFindFunction(group, returnPeriod, out var function))
		{
			function.TryGetLocation(location, out result);
		}
		return result;
	}

	/// <summary>
	/// Reader exceptions propagate, so true is the only value returned.
	/// </summary>
	internal bool LoadFile(FileType file)
	{
		using (StreamReader reader = new StreamReader(file.FilePath))
		{
			ParseStream(file, reader);
		}
		return true;
	}

	internal void ParseStream(FileType file, StreamReader reader)
	{
		string text = "GROUP LEGACY Old VCRat 2.6 Legacy Curves";
		string text2 = "GROUP VC2016 VCWPD 2016 Revised Curve Set";
		string text3 = "MASSCRV";
		FormMain formMain = AppContext.MainForm;
		// Time zero is the project start date when a SWMM project is open, and today at midnight
		// otherwise.
		if (formMain != null && formMain.IsSwmmEngine() && formMain.GetProject() != null)
		{
			baseDate = formMain.GetProject().Options.GetStartDateTime(true);
		}
		else
		{
			DateTime now = DateTime.Now;
			baseDate = new DateTime(now.Year, now.Month, now.Day);
		}
		currentFile = file;
		string text4 = reader.ReadLine();
		while (text4 != null)
		{
			// The group changes only on a header line and then applies to every following curve
			// until the next header.
			if (text4.StartsWith(text))
			{
				currentGroup = Rainfall2010Label;
			}
			else if (text4.StartsWith(text2))
			{
				currentGroup = Rainfall2017Label;
			}
			// ReadMassCurve returns the first line it did not consume, so that line is tested on
			// the next pass instead of being skipped.
			if (text4.StartsWith(text3))
			{
				text4 = ReadMassCurve(reader, text4);
			}
			else
			{
				text4 = reader.ReadLine();
			}
		}
	}

	private FunctionType GetGroupFunction(string returnPeriod)
	{
		return currentFile.GetOrAddFunction(currentGroup, returnPeriod, "in");
	}

	private string ReadMassCurve(StreamReader reader, string line)
	{
		string[] array = SplitFields(line);
		// Field 1 is the location and field 2 the return period with "y" appended, so a header
		// "MASSCRV A 100" files its series as location A under "100y".
		TimeSeriesType timeSeriesType = GetGroupFunction(array[2] + "y").GetOrAddLocation(array[1]);
		List<DateTime> list = new List<DateTime>();
		List<float> list2 = new List<float>();
		line = null;
		// TIME and RAIN lines alternate, any other line ends the curve, and all pairs are
		// concatenated into one series.
		while (!reader.EndOfStream)
		{
			line = reader.ReadLine();
			if (!line.StartsWith("TIME"))
			{
				break;
			}
			ReadTimes(list, line);
			line = reader.ReadLine();
			if (!line.StartsWith("RAIN"))
			{
				break;
			}
			ReadRain(list2, line);
		}
		timeSeriesType.SetData(list, list2, true);
		return line;
	}

	private string[] SplitFields(string line)
	{
		char[] separator = new char[1] { ' ' };
		// Runs of spaces count as one separator, so field positions do not depend on column
		// alignment.
		return line.Split(separator, StringSplitOptions.RemoveEmptyEntries);
	}

	private void ReadTimes(List<DateTime> times, string line)
	{
		string[] array = SplitFields(line);
		// The first two fields are skipped, so "TIME x 0 30" adds baseDate and baseDate plus 30
		// minutes.
		for (int i = 2; i < array.Length; i++)
		{
			int num = AppHelpers.ToIntOrZero(array[i]);
			times.Add(baseDate.AddMinutes(num));
		}
	}

	private void ReadRain(List<float> values, string line)
	{
		string[] array = SplitFields(line);
		for (int i = 2; i < array.Length; i++)
		{
			float num = AppHelpers.ParseFloatOrZero(array[i]);
			values.Add(num);
		}
	}

	private void LoadEmbeddedCurves(int timeStep)
	{
		FileType file = FileType.Create(null);
		using (MemoryStream stream = new MemoryStream(PCSWMM.Properties.Resources.VCRAIN_264))
		{
			using (StreamReader reader = new StreamReader(stream))
			{
				ParseStream(file, reader);
			}
		}
		ConvertFile(file, timeStep);
	}

	private static void ConvertFile(FileType file, int timeStep)
	{
		FunctionType function = new FunctionType();
		for (int i = 0; i < file.Fns.Count; i++)
		{
			// Curves were added with units "in", and the label becomes "in/hr" because
			// ProcessSeries converts each series to intensity. One FunctionType is reused for all
			// series.
			file.Fns[i].DataUnits = "in/hr";
			for (int j = 0; j < file.Fns[i].Locations.Count; j++)
			{
				ProcessSeries(file.Fns[i].Locations[j], timeStep, function);
			}
		}
	}

	internal static void ProcessSeries(TimeSeriesType series, int timeStep, FunctionType function = null)
	{
		if (function == null)
		{
			function = new FunctionType();
		}
		// The clone keeps the values as read so they can be copied back after
		// AccumulateRainfallSeries changes the series.
		TimeSeriesType original = series.Clone();
		GigaChart.AccumulateRainfallSeries(series, 1, series, function, false);
		RestoreOriginalValues(series, original);
		RainfallRunoffModel.ConvertToIntensity(series, timeStep);
	}

	private static void RestoreOriginalValues(TimeSeriesType target, TimeSeriesType original)
	{
		int num = 0;
		// Index 0 of the original is never copied back. The search resumes at the last match, so
		// original times must appear in target in the same order, and points with no match keep
		// the value AccumulateRainfallSeries left. Example: original times 0, 30, 60 and target
		// times 0, 15, 30, 45, 60 put original values 1 and 2 at target indices 2 and 4.
		for (int i = 1; i < original.Value.Length; i++)
		{
			for (int j = num; j < target.Time.Length; j++)
			{
				if (target.Time[j] == original.Time[i])
				{
					num = j;
					target.Value[j] = original.Value[i];
					break;
				}
			}
		}
	}
}
