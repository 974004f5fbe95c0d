/*
 * Holds one saved graph favorite and turns it to and from tab-separated lines in an INI file.
 * Stage picks the layout: Value1 writes to the scatter-plot section, Value3 to the IDF section,
 * and any other stage to the locations section, with Value2 also adding a full settings row. Each
 * section's keys are numbered by a static counter shared by all instances, so ResetCounters must
 * run before a batch of favorites is written. On reading, ApplyRow takes one split line at a time
 * and decides what it holds by its field count, matching the rows WriteLocation writes.
 */
using PCSWMM;
using PCSWMM.Enums;
using System;
using System.Collections.Generic;
using System.Linq;

internal class GraphFavorite : BaseFavorite
{
	internal const string GroupPrefix = "Group:";

	internal double RangeMin;

	internal double RangeMax;

	internal FormGraphProperties.OnOffType AutoScaleMode;

	internal string SeriesXName;

	internal string SeriesYName;

	internal string Comment;

	internal bool ShowEquation;

	internal bool ShowRSquared;

	internal GraphToolsTypes GraphTool;

	internal List<ScatterSource> Sources;

	internal TrendlineType Trendline;

	internal ScatterType ScatterKind;

	internal FunctionGraph ActiveFunction;

	internal string Label;

	internal ProcessStage Stage;

	internal List<string> GroupNames;

	internal List<FunctionGraph> Ranges;

	internal string Dataset;

	internal string Series;

	internal string Start;

	internal string End;

	internal string Interval;

	internal string Units;

	internal bool ShowLegend;

	internal bool ShowGrid;

	internal bool ShowMarkers;

	internal bool LogScale;

	internal bool ShowAverage;

	internal bool ShowMinimum;

	internal string Caption;

	internal string Footnote;

	internal string Heading;

	internal string Description;

	private DeltaMode deltaMode;

	internal IdfPlotSettings PlotGroup;

	/// <summary>
	/// Next key number in "Saved Locations"; being static, every favorite written in one batch
	/// continues the same numbering.
	/// </summary>
	private static int locationIndex;

	/// <summary>
	/// Next key number in "Saved Scatter Plots", shared the same way.
	/// </summary>
	private static int scatterIndex;

	/// <summary>
	/// Next key number in "Saved IDF Plots", also passed by reference to PlotGroup.
	/// </summary>
	private static int idfIndex;

	/// <summary>
	/// Only the event min, mean and total kinds map to their own plot types; every other kind,
	/// plain Scatter included, falls to Max.
	/// </summary>
	internal FormSensitivity.PlotType PType => ScatterKind switch
	{
		ScatterType.EventMin => FormSensitivity.PlotType.Min, 
		ScatterType.EventMean => FormSensitivity.PlotType.Mean, 
		ScatterType.EventTotal => FormSensitivity.PlotType.Total, 
		_ => FormSensitivity.PlotType.Max, 
	};

	public DeltaMode DeltaMode
	{
		get
		{
			return deltaMode;
		}
		internal set
		{
			deltaMode = value;
		}
	}

	/// <summary>
	/// Lists start empty rather than null so ApplyRow and the writers can add to them and loop over
	/// them straight away.
	/// </summary>
	internal GraphFavorite(string name)
	{
		base.Name = name;
		Sources = new List<ScatterSource>();
		ScatterKind = ScatterType.Scatter;
		Stage = ProcessStage.Value0;
		GraphTool = GraphToolsTypes.Unknown;
		ShowRSquared = false;
		GroupNames = new List<string>();
		Ranges = new List<FunctionGraph>();
		DeltaMode = DeltaMode.None;
	}

	/// <summary>
	/// Joins the names after the prefix with tabs between them: ["A","B"] gives "Group:A\tB", and
	/// an empty list gives just "Group:".
	/// </summary>
	internal string BuildGroupLine()
	{
		System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder();
		stringBuilder.Append(GroupPrefix);
		for (int i = 0; i < GroupNames.Count; i++)
		{
			if (i == 0)
			{
				stringBuilder.Append(GroupNames[i]);
			}
			else
			{
				stringBuilder.Append("\t" + GroupNames[i]);
			}
		}
		return stringBuilder.ToString();
	}

	/// <summary>
	/// Seventeen tab-separated fields with the name first; ReadRow reads them back by the same
	/// indices 1 to 16.
	/// </summary>
	internal string ToSettingsRow()
	{
		return base.Name + "\t" + Dataset + "\t" + Series + "\t" + Start + "\t" + End + "\t" + Interval + "\t" + Units + "\t" + ShowLegend.ToString() + "\t" + ShowMarkers.ToString() + "\t" + LogScale.ToString() + "\t" + Heading + "\t" + Description + "\t" + ShowGrid.ToString() + "\t" + ShowAverage.ToString() + "\t" + ShowMinimum.ToString() + "\t" + Caption + "\t" + Footnote;
	}

	/// <summary>
	/// Older nine-field layout: index 3 is skipped and the row ends at the legend flag. Any error
	/// is swallowed, keeping the fields set so far.
	/// </summary>
	internal void ReadLegacyRow(string[] fields)
	{
		try
		{
			Dataset = fields[1];
			Series = fields[2];
			Start = fields[4];
			End = fields[5];
			Interval = fields[6];
			Units = fields[7];
			ShowLegend = AppHelpers.ToBoolOrFalse(fields[8]);
		}
		catch
		{
		}
	}

	internal void ReadRow(string[] fields)
	{
		try
		{
			Dataset = fields[1];
			Series = fields[2];
			Start = fields[3];
			End = fields[4];
			Interval = fields[5];
			Units = fields[6];
			ShowLegend = AppHelpers.ToBoolOrFalse(fields[7]);
			ShowMarkers = AppHelpers.ToBoolOrFalse(fields[8]);
			LogScale = AppHelpers.ToBoolOrFalse(fields[9]);
			Heading = fields[10];
			Description = fields[11];
			ShowGrid = AppHelpers.ToBoolOrFalse(fields[12]);
			// Later columns are optional: the average flag needs at least 14 fields, and minimum,
			// caption and footnote are read only when all 17 are present.
			if (fields.Length > 13)
			{
				ShowAverage = AppHelpers.ToBoolOrFalse(fields[13]);
			}
			if (fields.Length > 16)
			{
				ShowMinimum = AppHelpers.ToBoolOrFalse(fields[14]);
				Caption = fields[15];
				Footnote = fields[16];
			}
		}
		catch
		{
		}
	}

	/// <summary>
	/// ParseScatterLine expects the kind, trendline and two flags at fields 0 to 3, in this order.
	/// </summary>
	internal string ToScatterLine()
	{
		return base.Name + "=" + ScatterKind.ToString() + "\t" + Trendline.ToString() + "\t" + ShowEquation.ToString() + "\t" + ShowRSquared.ToString();
	}

	internal void ParseScatterLine(string[] fields)
	{
		try
		{
			// An unknown enum name throws and stops parsing, keeping whatever was set before it.
			ScatterKind = (ScatterType)Enum.Parse(typeof(ScatterType), fields[0]);
			Trendline = (TrendlineType)Enum.Parse(typeof(TrendlineType), fields[1]);
			ShowEquation = AppHelpers.ToBoolOrFalse(fields[2]);
			ShowRSquared = AppHelpers.ToBoolOrFalse(fields[3]);
		}
		catch
		{
		}
	}

	/// <summary>
	/// True only for Value1 favorites whose kind is plain or event scatter or one of the event
	/// statistics.
	/// </summary>
	public bool IsComparison
	{
		get
		{
			if (Stage == ProcessStage.Value1)
			{
				switch (ScatterKind)
				{
				case ScatterType.Scatter:
				case ScatterType.EventScatter:
				case ScatterType.EventMax:
				case ScatterType.EventMin:
				case ScatterType.EventMean:
				case ScatterType.EventTotal:
					return true;
				default:
					return false;
				}
			}
			return false;
		}
	}

	/// <summary>
	/// Any text that isn't a DeltaMode name, null included, resets to None instead of throwing.
	/// </summary>
	internal void ParseDeltaMode(string text)
	{
		try
		{
			DeltaMode = (DeltaMode)Enum.Parse(typeof(DeltaMode), text);
		}
		catch
		{
			DeltaMode = DeltaMode.None;
		}
	}

	/// <summary>
	/// Run before writing a new set so that each section's keys start again at Location0.
	/// </summary>
	internal static void ResetCounters()
	{
		locationIndex = 0;
		scatterIndex = 0;
		idfIndex = 0;
	}

	internal void WriteTo(IniFile ini)
	{
		if (Stage == ProcessStage.Value1)
		{
			WriteScatterPlot(ini);
		}
		else if (Stage == ProcessStage.Value3)
		{
			WriteIdfPlot(ini);
		}
		else
		{
			WriteLocation(ini);
		}
	}

	internal void SaveToProject(ProjectFile project)
	{
	}

	/// <summary>
	/// The series line carries a "1," marker after "="; PlotGroup gets the counter by reference, so
	/// its lines continue the numbering.
	/// </summary>
	private void WriteIdfPlot(IniFile ini)
	{
		if (!string.IsNullOrEmpty(SeriesXName) || !string.IsNullOrEmpty(SeriesYName))
		{
			string value = base.Name + "=1," + SeriesXName + "\t" + SeriesYName;
			ini.WriteValue("Saved IDF Plots", "Location" + idfIndex, value);
			idfIndex++;
		}
		PlotGroup?.SaveToReportWriter(ini, ref idfIndex);
	}

	/// <summary>
	/// Writes an optional series line, the scatter line, base attributes, one line per source and a
	/// delta line. With the counter at 0, both series names set and two sources, the keys are
	/// Location0 to Location5 and the counter ends at 6.
	/// </summary>
	private void WriteScatterPlot(IniFile ini)
	{
		if (!string.IsNullOrEmpty(SeriesXName) || !string.IsNullOrEmpty(SeriesYName))
		{
			string value = base.Name + "=" + SeriesXName + "\t" + SeriesYName;
			ini.WriteValue("Saved Scatter Plots", "Location" + scatterIndex, value);
			scatterIndex++;
		}
		ini.WriteValue("Saved Scatter Plots", "Location" + scatterIndex, ToScatterLine());
		scatterIndex++;
		ini.WriteValue("Saved Scatter Plots", "Location" + scatterIndex, ToBaseAttributes());
		scatterIndex++;
		for (int i = 0; i < Sources.Count; i++)
		{
			string value = base.Name + "\t" + Sources[i].ToString();
			ini.WriteValue("Saved Scatter Plots", "Location" + scatterIndex, value);
			scatterIndex++;
		}
		ini.WriteValue("Saved Scatter Plots", "Location" + scatterIndex, $"{base.Name}=1,{DeltaMode}");
		scatterIndex++;
	}

	/// <summary>
	/// The rows after the base attributes have no "=" and are told apart in ApplyRow by their tab
	/// field count: label or source 2, spacing 4, active function 5, range 8, settings 17.
	/// </summary>
	private void WriteLocation(IniFile ini)
	{
		string value = base.Name + "=" + SeriesXName + "\t" + SeriesYName;
		ini.WriteValue("Saved Locations", "Location" + locationIndex, value);
		locationIndex++;
		value = base.Name + "=" + RangeMin + "\t" + RangeMax + "\t" + AutoScaleMode.ToString() + "\t" + ShowEquation.ToString() + "\t" + GraphTool.ToString();
		ini.WriteValue("Saved Locations", "Location" + locationIndex, value);
		locationIndex++;
		ini.WriteValue("Saved Locations", "Location" + locationIndex, ToBaseAttributes());
		locationIndex++;
		for (int i = 0; i < Ranges.Count; i++)
		{
			value = base.Name + "\t" + Ranges[i].FunctionName + "\t" + Ranges[i].Subtitle + "\t" + Ranges[i].ScaleType.ToString() + "\t" + Ranges[i].ManualMin + "\t" + Ranges[i].ManualMax + "\t" + Ranges[i].RangeMin + "\t" + Ranges[i].RangeMax;
			ini.WriteValue("Saved Locations", "Location" + locationIndex, value);
			locationIndex++;
		}
		if (ActiveFunction != null)
		{
			value = base.Name + "\t" + ActiveFunction.FunctionName + "\t" + ActiveFunction.Subtitle + "\t" + ActiveFunction.RangeMin + "\t" + ActiveFunction.RangeMax;
			ini.WriteValue("Saved Locations", "Location" + locationIndex, value);
			locationIndex++;
			// Written only for a positive spacing; function name and subtitle let ApplyRow find
			// the matching range again.
			if (ActiveFunction.Spacing > 0f)
			{
				value = base.Name + "\t" + ActiveFunction.FunctionName + "\t" + ActiveFunction.Subtitle + "\t" + ActiveFunction.Spacing;
				ini.WriteValue("Saved Locations", "Location" + locationIndex, value);
				locationIndex++;
			}
		}
		if (!string.IsNullOrEmpty(Label))
		{
			value = base.Name + "\t" + Label;
			ini.WriteValue("Saved Locations", "Location" + locationIndex, value);
			locationIndex++;
		}
		for (int j = 0; j < Sources.Count; j++)
		{
			value = base.Name + "\t" + Sources[j].ToString();
			ini.WriteValue("Saved Locations", "Location" + locationIndex, value);
			locationIndex++;
		}
		if (Stage == ProcessStage.Value2)
		{
			ini.WriteValue("Saved Locations", "Location" + locationIndex, ToSettingsRow());
			locationIndex++;
		}
	}

	/// <summary>
	/// Compares only what the stage stores: kind, trendline, first source and delta mode at Value1,
	/// the plot group at Value3, every settings field at Value2; any other stage counts as the
	/// same.
	/// </summary>
	internal bool IsSameAs(GraphFavorite other)
	{
		if (Stage == ProcessStage.Value1)
		{
			if (other.ScatterKind != ScatterKind)
			{
				return false;
			}
			if (other.Trendline != Trendline)
			{
				return false;
			}
			if (!Sources[0].Matches(other.Sources[0]))
			{
				return false;
			}
			if (other.DeltaMode != DeltaMode)
			{
				return false;
			}
		}
		else if (Stage == ProcessStage.Value3)
		{
			if (!other.PlotGroup.IsEquivalentTo(PlotGroup))
			{
				return false;
			}
		}
		else if (Stage == ProcessStage.Value2 && (other.Dataset != Dataset || Series != other.Series || Start != other.Start || End != other.End || Interval != other.Interval || Units != other.Units || ShowLegend != other.ShowLegend || ShowAverage != other.ShowAverage || ShowMinimum != other.ShowMinimum || Caption != other.Caption || Footnote != other.Footnote || ShowMarkers != other.ShowMarkers || ShowGrid != other.ShowGrid || LogScale != other.LogScale || Heading != other.Heading || Description != other.Description))
		{
			return false;
		}
		return true;
	}

	/// <summary>
	/// Fields are one tab-split saved row with the name at index 0.
	/// </summary>
	internal void ApplyRow(string[] fields)
	{
		char[] separator = new char[1] { '/' };
		FormMain formMain = AppContext.MainForm;
		// Two fields: a four-part slash path is a source, a single part is the label. The project
		// stays null when empty or when, under the SWMM engine, it names the open project's output
		// file.
		if (fields.Length == 2)
		{
			string[] array = fields[1].Split(separator);
			if (array.Length == 4)
			{
				ScatterSource source = new ScatterSource();
				if (string.IsNullOrEmpty(array[0]))
				{
					source.Project = null;
				}
				else if (!formMain.IsSwmmEngine() || formMain.ActiveProject == null || !AppHelpers.EqualsIgnoreCaseTrimmed(array[0], formMain.ActiveProject.OutputFilePath))
				{
					source.Project = array[0];
				}
				source.Dataset = array[1];
				source.Variable = array[2];
				source.Units = array[3];
				Sources.Add(source);
			}
			else if (array.Length == 1)
			{
				Label = array[0];
			}
			return;
		}
		// Four fields: a spacing, set on the active function and on the first range with the same
		// name and subtitle; an unparsable value changes nothing.
		if (fields.Length == 4)
		{
			if (!AppHelpers.TryParseFloat(fields[3], out var spacing))
			{
				return;
			}
			ActiveFunction.Spacing = spacing;
			foreach (FunctionGraph range in Ranges)
			{
				if (range.FunctionName == fields[1] && range.Subtitle == fields[2])
				{
					range.Spacing = spacing;
					return;
				}
			}
			return;
		}
		if (fields.Length == 5)
		{
			if (AppHelpers.TryParseFloat(fields[3], out var minimum) && AppHelpers.TryParseFloat(fields[4], out var maximum))
			{
				ActiveFunction = new FunctionGraph(fields[1], fields[2], minimum, maximum);
			}
		}
		else
		{
			// Nine or more fields are settings rows and are used only at Value2: exactly 9 is the
			// legacy layout, more than 12 the current one, and 10 to 12 are ignored.
			if (fields.Length != 8)
			{
				if (fields.Length >= 9 && Stage == ProcessStage.Value2)
				{
					if (fields.Length == 9)
					{
						ReadLegacyRow(fields);
					}
					else if (fields.Length > 12)
					{
						ReadRow(fields);
					}
				}
				return;
			}
			// Eight fields: a range, kept only if range min, range max, manual min and manual max
			// (fields 6, 7, 4, 5) all parse.
			if (AppHelpers.TryParseFloat(fields[6], out var rangeMin) && AppHelpers.TryParseFloat(fields[7], out var rangeMax) && AppHelpers.TryParseFloat(fields[4], out var manualMin) && AppHelpers.TryParseFloat(fields[5], out var manualMax))
			{
				FunctionGraph item = new FunctionGraph(fields[1], fields[2], 0f, 0f)
				{
					ScaleType = (ScaleType)Enum.Parse(typeof(ScaleType), fields[3]),
					ManualMax = manualMax,
					ManualMin = manualMin,
					RangeMin = rangeMin,
					RangeMax = rangeMax
				};
				Ranges.Add(item);
			}
		}
	}
}
