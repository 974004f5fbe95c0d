/*
 * Computes, for each shape, one statistic of a time series found by function name and the shape's
 * name. The constructor splits its argument text into a function name, a statistic name, optional
 * threshold and interval expressions, and an optional period start and end. ReadShape locates the
 * source function, fetches and optionally clips the shape's series, loads it into a reused
 * statFunction and evaluates both expressions against the shape. GetValueAt must follow a
 * successful ReadShape, because it needs the displayInfo and statFunction built there.
 */
using System;
using System.Text;
using System.Windows.Forms;
using PCSWMM;
using TatukGIS.NDK;

internal class TimeSeriesStatistic : FieldBase
{
	private static string[] statNames;

	private string functionName;

	private string statisticName;

	private AttributeNode thresholdExpression;

	private AttributeNode intervalExpression;

	private DateTime periodStart;

	private DateTime periodEnd;

	private bool hasPeriod;

	private PCSWMM.FunctionType sourceFunction;

	private TimeSeriesType timeSeries;

	private PCSWMM.FunctionType statFunction;

	private FunctionDisplayInfo displayInfo;

	private int statIndex;
    
	private static string[] GetStatNames()
	{
		if (statNames == null)
		{
			// Order matters: a name's index is also the index into ObjFunction.GetFunctionLabels
			// and the row read from displayInfo.values.
			statNames = new string[10] { "Max", "Min", "Mean", "DurEx", "DurDef", "NumEx", "NumDef", "VolEx", "VolDef", "Total" };
		}
		return statNames;
	}

	/// <summary>
	/// Produces text like "Max: label; Min: label; ...", pairing each name with the label at the
	/// same index.
	/// </summary>
	internal static string GetStatDescription()
	{
		string empty = string.Empty;
		StringBuilder stringBuilder = new StringBuilder();
		for (int i = 0; i < GetStatNames().Length; i++)
		{
			empty = $"{GetStatNames()[i]}: {ObjFunction.GetFunctionLabels()[i].Trim()}";
			if (i > 0)
			{
				empty = "; " + empty;
			}
			stringBuilder.Append(empty);
		}
		return stringBuilder.ToString();
	}

	internal TimeSeriesStatistic(string arguments)
	{
		if (string.IsNullOrEmpty(arguments))
		{
			errorMessage = Localizer2.GetLocalizedString("9243");
			return;
		}
		string[] array = SplitList(arguments);
		// At least a function name and a statistic name are required.
		if (array.Length < 2)
		{
			errorMessage = Localizer2.GetLocalizedString("9243");
		}
		else
		{
			ParseArguments(array);
		}
	}

	private void ParseArguments(string[] arguments)
	{
		try
		{
			hasPeriod = false;
			functionName = AppHelpers.StripQuotes(arguments[0]);
			statisticName = AppHelpers.StripQuotes(arguments[1]);
			ResolveStatIndex();
			// A missing threshold or interval becomes the constant expression 0.
			string expressionText = ((arguments.Length >= 3) ? arguments[2] : null);
			thresholdExpression = CreateExpression(expressionText);
			expressionText = ((arguments.Length >= 4) ? arguments[3] : null);
			intervalExpression = CreateExpression(expressionText);
			// The period is read only when both ends are present; with exactly five arguments the
			// fifth is ignored.
			if (arguments.Length >= 6)
			{
				if (!AppHelpers.TryParseUsDateOut(AppHelpers.StripQuotes(arguments[4]), out periodStart))
				{
					errorMessage = arguments[4] + AppConstants.ColonSeparator() + Localizer2.GetLocalizedString("10578");
					return;
				}
				if (!AppHelpers.TryParseUsDateOut(AppHelpers.StripQuotes(arguments[5]), out periodEnd))
				{
					errorMessage = arguments[5] + AppConstants.ColonSeparator() + Localizer2.GetLocalizedString("4865");
					return;
				}
				// The end must be strictly after the start, so equal values are an error.
				if (periodEnd <= periodStart)
				{
					errorMessage = arguments[5] + AppConstants.ColonSeparator() + Localizer2.GetLocalizedString("4865");
				}
				else
				{
					hasPeriod = true;
				}
			}
		}
		catch (Exception ex)
		{
			errorMessage = ex.Message;
		}
	}

	private AttributeNode CreateExpression(string expressionText)
	{
		AttributeNode node = new AttributeNode(null);
		if (expressionText != null)
		{
			node.ParseText(expressionText);
			if (node.HasError())
			{
				errorMessage = node.ErrorMessage();
			}
		}
		else
		{
			node.ParseText("0");
		}
		return node;
	}

	private void ResolveStatIndex()
	{
		// Matching trims and ignores case, so " mean " resolves to index 2; no match leaves -1 and
		// sets an error.
		statIndex = -1;
		for (int i = 0; i < GetStatNames().Length; i++)
		{
			if (AppHelpers.EqualsIgnoreCaseTrimmed(statisticName, GetStatNames()[i]))
			{
				statIndex = i;
				break;
			}
		}
		if (statIndex < 0)
		{
			errorMessage = Localizer2.GetLocalizedString("9244") + AppConstants.ColonSeparator() + statisticName;
		}
	}

	internal override bool ReadShape(TGIS_Shape shape, out string message)
	{
		base.ReadShape(shape, out message);
		// The lookup runs only while no function is cached, so once a shape finds it, every later
		// shape reuses it.
		if (sourceFunction == null)
		{
			FindSourceFunction(shape);
		}
		if (sourceFunction == null)
		{
			errorMessage = (message = string.Format(Localizer2.GetLocalizedString("6209"), functionName));
			return false;
		}
		// Functions from an output file are loaded on first use.
		if (sourceFunction.TSFile.IsOutput && !sourceFunction.Loaded)
		{
			sourceFunction.Load(sourceFunction.Index);
		}
		if (!FindTimeSeries(shape))
		{
			errorMessage = (message = string.Format(Localizer2.GetLocalizedString("3396"), AppHelpers.GetShapeFieldString(shape, "Name")));
			return false;
		}
		if (!timeSeries.IsLoaded)
		{
			timeSeries.EnsureLoaded();
		}
		// ExtractPeriod fills a new series from periodStart and periodEnd, which replaces
		// timeSeries; FindTimeSeries fetches the unclipped series again for the next shape.
		if (hasPeriod)
		{
			TimeSeriesType newTimeSeriesType_ = new TimeSeriesType();
			bool isDatesParsed_ = true;
			timeSeries.ExtractPeriod(newTimeSeriesType_, periodStart, periodEnd, false, ref isDatesParsed_);
            timeSeries = newTimeSeriesType_;
		}
		if (!PrepareStatFunction())
		{
			message = errorMessage;
			return false;
		}
		thresholdExpression.EvaluateShape(shape);
		if (thresholdExpression.HasError())
		{
			message = thresholdExpression.ErrorMessage();
			return false;
		}
		intervalExpression.EvaluateShape(shape);
		if (intervalExpression.HasError())
		{
			message = intervalExpression.ErrorMessage();
			return false;
		}
		return true;
	}

    private void FindSourceFunction(TGIS_Shape shape)
	{
        // The search depends on the layer. A layer of a valid type searches the input file and
        // then the output file, under a section name chosen from the layer type's flags. A layer
        // held by the layer manager searches the project data file, and any other layer searches
        // its own file by function name alone.
        PCSWMM.FileType sourceInputDataFile;
		FormMain formMain_ = AppContext.MainForm;
		int num = formMain_.GetLayerNameIndex(shape.Layer.Name);
		if (formMain_.IsValidLayerType(num))
		{
            string sourceName;
			if (formMain_.IsLayerTypeEnabled(num))
			{
				sourceName = AppConstants.SaveMenuLabel;
			}
			else if (formMain_.IsLayerTypeExtended(num))
			{
				sourceName = AppConstants.PrintMenuTitle;
            }
			else
			{
				sourceName = AppConstants.OpenMenuLabel;
            }
			sourceInputDataFile = formMain_.GetContext().GetInputFile();
			if (sourceInputDataFile != null && sourceInputDataFile.TryFindFunction(sourceName, functionName, out sourceFunction))
			{
				return;
			}
			sourceInputDataFile = formMain_.GetContext().GetOutputFile();
			if (sourceInputDataFile != null)
			{
				sourceInputDataFile.TryFindFunction(sourceName, functionName, out sourceFunction);
			}
			return;
		}
		if (formMain_.GetLayerManager().ContainsLayer(shape.Layer))
		{
			sourceInputDataFile = formMain_.GetContext().GetFile(formMain_.ProjectPaths.DataFileName);
			if (sourceInputDataFile != null)
			{
				sourceInputDataFile.TryFindFunction(AppConstants.OpenMenuLabel, functionName, out sourceFunction);
			}
			return;
		}
		sourceInputDataFile = formMain_.FindFileTypeByLayer(shape.Layer);
		if (sourceInputDataFile != null)
		{
			sourceInputDataFile.FindFunction(functionName, out sourceFunction);
		}
	}

	private bool FindTimeSeries(TGIS_Shape shape)
	{
		if (sourceFunction == null)
		{
			return false;
		}
		string string_ = ((shape != null) ? ShapeExtensions.GetName(shape) : null);
		return sourceFunction.TryGetLocation(string_, out timeSeries);
	}

	private bool PrepareStatFunction()
	{
		ConfigEntry entry = ObjFunction.GetUnitDefinition(sourceFunction.DataUnits);
		// A statistic index at or past the limit of the source units' definition is refused with
		// the same message as an unknown name.
		if (statIndex >= 0 && statIndex < entry.Limit)
		{
			if (statFunction == null)
			{
				statFunction = new PCSWMM.FunctionType();
			}
			// statFunction is reused across shapes; clearing Locations leaves the current series
			// as its only location.
			statFunction.Type = sourceFunction.Type;
			statFunction.DataUnits = sourceFunction.DataUnits;
			statFunction.Locations.Clear();
			statFunction.Locations.Add(timeSeries);
			if (displayInfo == null)
			{
				displayInfo = new FunctionDisplayInfo();
			}
			return true;
		}
		errorMessage = Localizer2.GetLocalizedString("9244") + AppConstants.ColonSeparator() + statisticName;
		return false;
	}

	internal override double GetValueAt(int position)
	{
		double result = 0.0;
		// The threshold becomes both the lower and upper limit, narrowed to float.
		displayInfo.lowerLimit = (displayInfo.upperLimit = (float)thresholdExpression.GetValue(position));
		displayInfo.interval = (float)intervalExpression.GetValue(position);
		ObjFunction.ComputeSeries(displayInfo, statFunction, true);
		// When unitIndex does not exceed statIndex the result stays 0.0; otherwise column 0 of row
		// statIndex is returned.
		if (statIndex >= 0 && statIndex < displayInfo.unitIndex)
		{
			result = displayInfo.values[statIndex, 0];
		}
		return result;
	}
}
