/*
 * Reads binary simulation result files and loads their values into the application's function and
 * time-series objects. LoadFileHeader checks the 12-byte trailer and hands header parsing to
 * FileProlog. It then builds the file's time axis and the node, link and default functions with
 * one location each per name. LoadTimeSeries and LoadFunctionValues later seek into the per-period
 * result blocks, using the header size and the node and link counts stored in the prolog.
 * LoadFileHeader must therefore run first on the same file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;

internal class BinaryFileLoader
{
	/// <summary>
	/// Same value that LoadFileHeader and FileProlog.ReadHeader compare as literals, at the file's
	/// end and at its start.
	/// </summary>
	internal const int FileMagic = 516114521;

	internal const int Version = 20012;

	internal const int ValueSize = 4;

	internal const int IdSize = 4;

	/// <summary>
	/// Per-period values stored for each link; the loaders hard-code the same 8, together with 4
	/// values for each node.
	/// </summary>
	private const int LinkValueCount = 8;

	/// <summary>
	/// Reads the last 12 bytes of the file, discards the first int and reports results when the
	/// second int is nonzero. Any failure, such as a missing or too-short file, is swallowed and
	/// leaves hasResults false.
	/// </summary>
	internal static void CheckHasResults(string path, out bool hasResults)
	{
		hasResults = false;
		try
		{
			using (FileStream fileStream = new FileStream(path, FileMode.Open, FileAccess.Read))
			{
				using (BinaryReader reader = new BinaryReader(fileStream))
				{
					reader.BaseStream.Seek(-12L, SeekOrigin.End);
					reader.ReadInt32();
					if (reader.ReadInt32() != 0)
					{
						hasResults = true;
					}
				}
			}
		}
		catch
		{
		}
	}

	/// <summary>
	/// The trailer is three ints: the period count, one ignored int, then the file magic. A wrong
	/// magic or zero periods returns false without touching the file object.
	/// </summary>
	internal static bool LoadFileHeader(BinaryReader reader, PCSWMM.FileType file, bool isScenario)
	{
		reader.BaseStream.Seek(-12L, SeekOrigin.End);
		int periodCount = reader.ReadInt32();
		reader.ReadInt32();
		if (reader.ReadInt32() == 516114521 && periodCount != 0)
		{
			FileProlog prolog = new FileProlog();
			if (!prolog.ReadHeader(reader))
			{
				return false;
			}
			file.Prolog = prolog;
			bool isMetric = prolog.IsFlowRateUnits();
			string flowUnits = prolog.GetFlowUnitsName();
			// The time axis must exist before loading, because both loaders size their value
			// arrays from file.TimeArray.Length.
			prolog.BuildTimeSeries(file, periodCount);
			file.NumPoints = periodCount;
			file.Fns.Clear();
			List<string> types = new List<string>();
			List<string> units = new List<string>();
			if (prolog.NodeNames.Count > 0)
			{
				types.Add(ModelConstants.LegacyProjectKey());
				units.Add(flowUnits);
				types.Add(AppConstants.MessageTitleText);
				units.Add(isMetric ? AppConstants.ApplyLabel : AppConstants.CancelLabel);
				types.Add(ModelConstants.ProjectKeyAlt());
				units.Add(prolog.GetUnitDescription());
				prolog.AddRuleLabels(types, units, prolog.NodeNames);
				prolog.AddFunctions(file, AppConstants.SaveMenuLabel, types, units, prolog.NodeNames);
				// AddRuleLabels appended the quality entry last, so the final node function is the
				// one flagged as quality.
				int index = file.Fns.Count - 1;
				file.Fns[index].IsEPANETQuality = true;
				file.Fns[index].OrigType = file.Fns[index].Type;
			}
			if (prolog.LinkNames.Count > 0)
			{
				types.Clear();
				units.Clear();
				types.Add(AppConstants.AddLabel);
				units.Add(flowUnits);
				types.Add(AppConstants.RemoveLabel);
				units.Add(isMetric ? AppConstants.ImportLabel : AppConstants.PrintLabel);
				types.Add(AppConstants.CompletedMessage);
				units.Add(isMetric ? AppConstants.PreviewLabel : AppConstants.SettingsLabel);
				// Link functions also take their trace object name from NodeNames.
				prolog.AddRuleLabels(types, units, prolog.NodeNames);
				types.Add(AppConstants.ReadyMessage);
				units.Add(string.Empty);
				types.Add(AppConstants.ProcessingMessage);
				units.Add(string.Empty);
				types.Add(AppConstants.FailedMessage);
				units.Add(AppConstants.WarningMessage);
				types.Add(AppConstants.CancelledMessage);
				units.Add(string.Empty);
				prolog.AddFunctions(file, AppConstants.PrintMenuTitle, types, units, prolog.LinkNames);
				// Four more entries follow the quality label, so it sits five from the end; for
				// example, with 12 functions it is index 7.
				int qualityIndex = file.Fns.Count - 5;
				file.Fns[qualityIndex].IsEPANETQuality = true;
				file.Fns[qualityIndex].OrigType = file.Fns[qualityIndex].Type;
				if (prolog.GetPollutantCount() > 0)
				{
					prolog.ReadPollutants(reader);
				}
			}
			file.IsScenario = isScenario;
			prolog.AddDefaultFunction(file, flowUnits);
			prolog.ReadOutputFactors(reader);
			// FileProlog.FindFunction only searches files that carry this format.
			file.Format = FileFormat.const_13;
			if (isScenario)
			{
				file.ApplyScenarioName();
			}
			return true;
		}
		return false;
	}

	/// <summary>
	/// Reads one location's values, one float per period, by striding through the result blocks.
	/// Example with 10 nodes and 5 links: periodSize = (40 + 40) * 4 = 320 bytes. Node function 2
	/// at location 3 gives offset 4 * (3 + 20) = 92, and after each 4-byte read the code skips 316
	/// bytes to reach the same slot in the next period.
	/// </summary>
	internal static void LoadTimeSeries(PCSWMM.TimeSeriesType series)
	{
		FileStream fileStream = null;
		BinaryReader reader = null;
		FormMain formMain = AppContext.MainForm;
		try
		{
			if (series.Fn is NetFlowSplitter)
			{
				// The default function has no fixed slot in the result blocks and loads itself.
				series.Fn.Load(0);
				return;
			}
			int functionIndex = series.Fn.Index;
			int locationIndex = series.Index;
			PCSWMM.FileType file = series.Fn.TSFile;
			fileStream = new FileStream(file.FilePath, FileMode.Open, FileAccess.Read);
			reader = new BinaryReader(fileStream);
			FileProlog prolog = file.Prolog;
			int nodeCount = prolog.GetNodeCount();
			int linkCount = prolog.GetLinkCount();
			int offset = 0;
			if (series.Fn.CategoryIs(AppConstants.SaveMenuLabel))
			{
				offset = 4 * (locationIndex + functionIndex * nodeCount);
			}
			else if (series.Fn.CategoryIs(AppConstants.PrintMenuTitle))
			{
				// Link functions are numbered after the four node functions, so index 4 is the
				// first link value.
				int linkFunction = functionIndex - 4;
				offset = 4 * (nodeCount * 4 + locationIndex + linkFunction * linkCount);
			}
			int periodSize = (4 * nodeCount + 8 * linkCount) * 4;
			int pointCount = file.TimeArray.Length;
			int skip = periodSize - 4;
			bool showProgress = false;
			// The progress bar is only driven from the UI thread; on other threads it stays off.
			if (formMain != null && !formMain.InvokeRequired)
			{
				showProgress = pointCount > 5000 || periodSize > 10000;
			}
			if (showProgress)
			{
				formMain.SetProgressBar(string.Format(Localizer2.GetLocalizedString("6388"), series.Fn.Type, series.ID), pointCount);
			}
			int step = pointCount / 100;
			int counter = 0;
			series.Value = new float[pointCount];
			reader.BaseStream.Seek(offset + prolog.GetHeaderSize(), SeekOrigin.Begin);
			for (int i = 0; i < pointCount; i++)
			{
				series.Value[i] = reader.ReadSingle();
				reader.BaseStream.Seek(skip, SeekOrigin.Current);
				if (showProgress)
				{
					counter++;
					if (counter > step)
					{
						counter = 0;
						formMain.SetRange(i, 1);
					}
					// Closing the main window stops the read early; the values not yet read stay
					// 0.
					if (formMain.IsDisposed)
					{
						break;
					}
				}
			}
			// Closing the reader also closes the stream, so both are nulled to keep finally from
			// closing them again.
			reader.Close();
			reader = null;
			fileStream = null;
			series.Time = file.TimeArray;
			series.IsLoaded = true;
			series.IsLocked = false;
			if (showProgress)
			{
				formMain.CloseBar();
			}
		}
		catch (Exception ex)
		{
			if (ex is OutOfMemoryException && formMain != null)
			{
				formMain.ShowErrorSafe("1. " + FormMain.ToolTipCaption());
			}
			else if (formMain != null && !formMain.InvokeRequired)
			{
				AppHelpers.ShowErrorDialog(ex, null);
			}
		}
		finally
		{
			if (reader != null)
			{
				reader.Close();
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
	}

	/// <summary>
	/// Loads every location of one function at once. It returns 0 on success, 3 for a category that
	/// is neither nodes nor links, and 4 when the location count differs from the node or link
	/// count. Each period reads one contiguous block of locationCount floats, then skips the rest
	/// of the period. Example with 10 nodes and 5 links, link function 5: offset = 4 * (40 + 5) =
	/// 180, blockSize = 20 and skip = 320 - 20 = 300.
	/// </summary>
	internal static int LoadFunctionValues(BinaryReader reader, PCSWMM.FileType file, int functionIndex)
	{
		FormMain formMain = AppContext.MainForm;
		FileProlog prolog = file.Prolog;
		int nodeCount = prolog.GetNodeCount();
		int linkCount = prolog.GetLinkCount();
		PCSWMM.FunctionType function = file.Fns[functionIndex];
		int locationCount;
		int offset;
		if (function.CategoryIs(AppConstants.SaveMenuLabel))
		{
			locationCount = nodeCount;
			offset = functionIndex * locationCount * 4;
		}
		else if (function.CategoryIs(AppConstants.PrintMenuTitle))
		{
			locationCount = linkCount;
			int linkFunction = functionIndex - 4;
			offset = 4 * (nodeCount * 4 + linkFunction * linkCount);
		}
		else
		{
			formMain.ShowErrorSafe(string.Format(Localizer2.GetLocalizedString("6384"), function.Category));
			return 3;
		}
		if (function.Locations == null || function.Locations.Count != locationCount)
		{
			return 4;
		}
		int pointCount = file.TimeArray.Length;
		PCSWMM.TimeSeriesType[] series = new PCSWMM.TimeSeriesType[locationCount];
		for (int i = 0; i < function.Locations.Count; i++)
		{
			PCSWMM.TimeSeriesType location = function.Locations[i];
			location.Value = new float[pointCount];
			series[i] = location;
		}
		bool showProgress = false;
		if (pointCount > 5000 || function.Locations.Count > 888)
		{
			showProgress = true;
		}
		float maxValue = float.MinValue;
		float minValue = float.MaxValue;
		// Progress updates about 29 times over the load; step is clamped to 1 so short series
		// still advance.
		int step = pointCount;
		int counter = 0;
		step /= 29;
		if (step < 1)
		{
			step = 1;
		}
		if (showProgress)
		{
			formMain.SetProgressBar(string.Format(Localizer2.GetLocalizedString("6385"), function.Type), pointCount);
		}
		reader.BaseStream.Seek(offset + prolog.GetHeaderSize(), SeekOrigin.Begin);
		int blockSize = locationCount * 4;
		int skip = (nodeCount * 4 + linkCount * 8) * 4 - blockSize;
		byte[] buffer = new byte[blockSize];
		for (int period = 0; period < pointCount; period++)
		{
			counter++;
			if (counter > step)
			{
				counter = 0;
				if (showProgress)
				{
					formMain.SetRange(period + 1, 1);
				}
			}
			reader.Read(buffer, 0, blockSize);
			BinaryReader blockReader = new BinaryReader(new MemoryStream(buffer));
			for (int i = 0; i < locationCount; i++)
			{
				float value = blockReader.ReadSingle();
				if (value > maxValue)
				{
					maxValue = value;
				}
				if (value < minValue)
				{
					minValue = value;
				}
				series[i].Value[period] = value;
				// Per-series MaxValue only rises and is not reset here, while function Min and Max
				// are rebuilt from scratch.
				if (value > series[i].MaxValue)
				{
					series[i].MaxValue = value;
				}
			}
			blockReader.Close();
			reader.BaseStream.Seek(skip, SeekOrigin.Current);
		}
		for (int i = 0; i < function.Locations.Count; i++)
		{
			PCSWMM.TimeSeriesType location = function.Locations[i];
			location.IsLoaded = true;
			location.Time = file.TimeArray;
		}
		function.Loaded = true;
		if (showProgress)
		{
			formMain.CloseBar();
		}
		function.Max = maxValue;
		function.Min = minValue;
		GC.Collect();
		return 0;
	}
}
