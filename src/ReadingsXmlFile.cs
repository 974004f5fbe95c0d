/*
 * Evaluates two per-shape expression functions and reads and writes an XML readings file format.
 * TimeSeriesValueFunction parses its arguments once, finds a named function in a registered file,
 * and on each ReadShape reduces the series stored under the shape's name to one cached number.
 * WeightFunction sums a field's values, optionally raised to a power, over the current layer when
 * it is built, and reports each shape's share of that sum. ReadingsXmlFile loads readings by
 * streaming elements, where readingSet and workEquipment set the time and equipment that later
 * readingValue elements use. Export writes table rows back out, with names mapped through an ini
 * file.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Text;
using System.Xml;
using PCSWMM;
using TatukGIS.NDK;

internal class TimeSeriesValueFunction : FieldBase
{
	/// <summary>
	/// Same text that CreateDescriptor passes as the function name.
	/// </summary>
	internal const string TimeSeriesKey = "TSValue";

	/// <summary>
	/// Set by LocateFunction; TryGetTimeSeries looks up each shape's series in it by shape name.
	/// </summary>
	private FunctionType function;

	/// <summary>
	/// Taken from the third argument; ComputeValue uses it to choose how the series becomes one
	/// number.
	/// </summary>
	private PCSWMM.Enums.TSValueMode valueMode;

	/// <summary>
	/// Comes from the fourth argument for DateTime and LatestValueAt, or from the project's
	/// simulation start for SimulationStartDate; FirstValue and LastValue ignore it.
	/// </summary>
	private DateTime targetTime;

	/// <summary>
	/// Stored by ReadShape for the shape read last; GetValueAt returns it whatever the row.
	/// </summary>
	private double currentValue;

	/// <summary>
	/// Declares three required string parameters and one optional date string. Every parameter name
	/// except the first comes from the localizer in lower case. The mode help text lists names that
	/// ParseValueMode matches without regard to case.
	/// </summary>
	internal static FunctionDescriptor CreateDescriptor()
	{
		string text = Localizer2.GetLocalizedString("9764");
		FunctionDescriptor descriptor = new FunctionDescriptor("TSValue", FormReplace.DoubleTypeName(), text);
		text = Localizer2.GetLocalizedString("9765");
		descriptor.AddParameter("source_file", FormReplace.StringTypeName(), text);
		text = Localizer2.GetLocalizedString("9766");
		descriptor.AddParameter(Localizer2.GetLocalizedString("4043").ToLower(), FormReplace.StringTypeName(), text);
		text = "DateTime/FirstValue/LastValue/SimulationStartDate/LatestValueAt";
		descriptor.AddParameter(Localizer2.GetLocalizedString("8344").ToLower(), FormReplace.StringTypeName(), text);
		text = Localizer2.GetLocalizedString("9767");
		descriptor.AddOptionalParameter(Localizer2.GetLocalizedString("908").ToLower(), FormReplace.StringTypeName(), text);
		return descriptor;
	}

	/// <summary>
	/// Takes three or four list items. An empty expression or any other count sets the generic
	/// error and skips parsing.
	/// </summary>
	internal TimeSeriesValueFunction(string expression)
	{
		if (string.IsNullOrEmpty(expression))
		{
			errorMessage = Localizer2.GetLocalizedString("9243");
			return;
		}
		string[] array = SplitList(expression);
		if ((array.Length != 3) & (array.Length != 4))
		{
			errorMessage = Localizer2.GetLocalizedString("9243");
			return;
		}
		Parse(array);
	}

	internal override double GetValueAt(int row)
	{
		return currentValue;
	}

	/// <summary>
	/// The steps must run in this order: the file and function are found first, then the mode is
	/// set, because ParseDateTime reads the date only when the mode is known to need one. Only the
	/// first two arguments are unquoted here.
	/// </summary>
	private void Parse(string[] arguments)
	{
		try
		{
			if (!LocateFunction(Unquote(arguments[0]), Unquote(arguments[1])))
			{
				return;
			}
			if (!ParseValueMode(arguments[2]))
			{
				return;
			}
			// When one of the two date modes has no date, an error is set but parsing carries on.
			// A fourth argument given with any other mode is ignored.
			if (arguments.Length < 4 && (valueMode == PCSWMM.Enums.TSValueMode.DateTime || valueMode == PCSWMM.Enums.TSValueMode.LatestValueAt))
			{
				errorMessage = string.Format(Localizer2.GetLocalizedString("9768"), valueMode);
			}
			if (arguments.Length == 4)
			{
				ParseDateTime(arguments[3]);
			}
		}
		catch (Exception ex)
		{
			// Failures become errorMessage, so a bad expression does not throw from the
			// constructor.
			errorMessage = ex.Message;
		}
	}

	/// <summary>
	/// The date is parsed with the invariant culture, so the order of its parts does not follow the
	/// user's locale.
	/// </summary>
	private void ParseDateTime(string text)
	{
		if (valueMode == PCSWMM.Enums.TSValueMode.DateTime || valueMode == PCSWMM.Enums.TSValueMode.LatestValueAt)
		{
			try
			{
				text = AppHelpers.StripQuotes(text);
				targetTime = DateTime.Parse(text, CultureInfo.InvariantCulture);
			}
			catch
			{
				errorMessage = Localizer2.GetLocalizedString("9769") + AppConstants.ColonSeparator() + text;
			}
		}
	}

	/// <summary>
	/// Enum.Parse ignores case here, so "lastvalue" selects LastValue. Text that matches no mode is
	/// caught and reported as an error.
	/// </summary>
	private bool ParseValueMode(string text)
	{
		try
		{
			valueMode = (PCSWMM.Enums.TSValueMode)Enum.Parse(typeof(PCSWMM.Enums.TSValueMode), text, ignoreCase: true);
			// The project's start is read once, at parse time, and stored in targetTime.
			if (valueMode == PCSWMM.Enums.TSValueMode.SimulationStartDate)
			{
				TBaseProject project = AppContext.MainForm.GetActiveProject();
				// SimulationStartDate needs an active project; without one parsing stops with an
				// error.
				if (project == null)
				{
					errorMessage = Localizer2.GetLocalizedString("9025");
					return false;
				}
				targetTime = project.GetSimulationStart();
			}
			return true;
		}
		catch
		{
			errorMessage = Localizer2.GetLocalizedString("9770") + AppConstants.ColonSeparator() + text;
		}
		return false;
	}

	/// <summary>
	/// FindFunction writes straight into the function field. A missing file or function sets an
	/// error that names the missing item.
	/// </summary>
	private bool LocateFunction(string fileName, string functionName)
	{
		FileType fileType = FindFile(fileName);
		if (fileType == null)
		{
			errorMessage = Localizer2.GetLocalizedString("2771") + AppConstants.WordSpacing() + fileName;
			return false;
		}
		fileType.FindFunction(functionName, out function);
		if (function == null)
		{
			errorMessage = string.Format(Localizer2.GetLocalizedString("6209"), functionName);
			return false;
		}
		return true;
	}

	private FileType FindFile(string fileName)
	{
		// The null-conditional keeps a null name null. The lowered, trimmed name is used both to
		// build the regex and in the match, and the first registered file type that matches is
		// returned.
		fileName = fileName?.ToLower().Trim();
		System.Text.RegularExpressions.Regex fileMatchRegex = PCSWMM.Scripts.ScriptCloseTimeSeries.GetFileMatchRegex(fileName);
		FileRegistry registry = AppContext.MainForm.GetContext();
		for (int i = 0; i < registry.FileTypes.Count; i++)
		{
			if (registry.FileTypes[i].MatchesName(fileMatchRegex, fileName))
			{
				return registry.FileTypes[i];
			}
		}
		return null;
	}

	/// <summary>
	/// The value is computed before the error check, so currentValue changes even when false is
	/// returned.
	/// </summary>
	internal override bool ReadShape(TGIS_Shape shape, out string message)
	{
		base.ReadShape(shape, out message);
		currentValue = ComputeValue(shape);
		if (GetErrorMessage() != null)
		{
			message = GetErrorMessage();
			return false;
		}
		return true;
	}

	/// <summary>
	/// A missing series gives 0.0, and TryGetTimeSeries has already set the error. FirstValue and
	/// LastValue read the ends of the Value array directly. DateTime and SimulationStartDate
	/// interpolate at targetTime.
	/// </summary>
	private double ComputeValue(TGIS_Shape shape)
	{
		if (!TryGetTimeSeries(shape, out var timeSeries))
		{
			return 0.0;
		}
		switch (valueMode)
		{
		case PCSWMM.Enums.TSValueMode.DateTime:
			return Interpolate(timeSeries, targetTime);
		case PCSWMM.Enums.TSValueMode.FirstValue:
			return timeSeries.Value[0];
		case PCSWMM.Enums.TSValueMode.LastValue:
			return timeSeries.Value[timeSeries.Value.Length - 1];
		case PCSWMM.Enums.TSValueMode.SimulationStartDate:
			return Interpolate(timeSeries, targetTime);
		case PCSWMM.Enums.TSValueMode.LatestValueAt:
			return GetLatestValueAt(timeSeries, targetTime);
		default:
			return 0.0;
		}
	}

	/// <summary>
	/// Moves the target's time of day onto the last sample's date, and steps back one day if that
	/// lands after the last sample. Example: the last sample is at 10:00 and the target is 14:30,
	/// so 14:30 that day falls later and 14:30 the day before is used. A target of 08:00 stays on
	/// the last sample's day.
	/// </summary>
	private double GetLatestValueAt(TimeSeriesType timeSeries, DateTime time)
	{
		DateTime lastTime = timeSeries.Time[timeSeries.Time.Length - 1];
		time = new DateTime(lastTime.Year, lastTime.Month, lastTime.Day, time.Hour, time.Minute, time.Second);
		if (time > lastTime)
		{
			time = time.AddDays(-1.0);
		}
		return Interpolate(timeSeries, time);
	}

	/// <summary>
	/// Inside the range it scans each pair of neighbouring samples and returns an exact match or a
	/// straight-line value. Example: 2.0 at 00:00 and 6.0 at 01:00, asked for 00:15, gives 4.0 ×
	/// 900 s / 3600 s = 1.0, so 3.0 is returned. Outside the range, a gap of less than half a
	/// second snaps to the end value. A larger gap sets an error and returns 0.0.
	/// </summary>
	private double Interpolate(TimeSeriesType timeSeries, DateTime time)
	{
		DateTime lastTime = timeSeries.Time[timeSeries.Time.Length - 1];
		// The negated comparisons make the first and last times count as inside the range.
		if ((!(time < timeSeries.Time[0])) && (!(time > lastTime)))
		{
			for (int i = 1; i < timeSeries.Time.Length; i++)
			{
				if (timeSeries.Time[i - 1] == time)
				{
					return timeSeries.Value[i - 1];
				}
				if (timeSeries.Time[i] == time)
				{
					return timeSeries.Value[i];
				}
				if (timeSeries.Time[i - 1] < time && time < timeSeries.Time[i])
				{
					double startValue = timeSeries.Value[i - 1];
					double delta = timeSeries.Value[i] - timeSeries.Value[i - 1];
					TimeSpan timeSpan = time - timeSeries.Time[i - 1];
					double scaled = delta * timeSpan.TotalSeconds;
					timeSpan = timeSeries.Time[i] - timeSeries.Time[i - 1];
					return startValue + scaled / timeSpan.TotalSeconds;
				}
			}
			return 0.0;
		}
		if (time < timeSeries.Time[0])
		{
			TimeSpan timeSpan = timeSeries.Time[0] - time;
			if (timeSpan.TotalSeconds < 0.5)
			{
				return timeSeries.Value[0];
			}
		}
		if (time > lastTime)
		{
			TimeSpan timeSpan = time - lastTime;
			if (timeSpan.TotalSeconds < 0.5)
			{
				return timeSeries.Value[timeSeries.Value.Length - 1];
			}
		}
		// The message is given the requested time and both ends of the series.
		errorMessage = string.Format(Localizer2.GetLocalizedString("9771"), time, timeSeries.Time[0], lastTime);
		return 0.0;
	}

	/// <summary>
	/// The shape's name is the key into the function's locations. A null shape is treated as a
	/// missing name. A series is loaded the first time it is used, and one with no times is
	/// rejected, so callers can index its first and last entries.
	/// </summary>
	private bool TryGetTimeSeries(TGIS_Shape shape, out TimeSeriesType timeSeries)
	{
		timeSeries = null;
		string text = shape != null ? ShapeExtensions.GetName(shape) : null;
		if (string.IsNullOrEmpty(text))
		{
			errorMessage = Localizer2.GetLocalizedString("73");
			return false;
		}
		if (!function.TryGetLocation(text, out timeSeries))
		{
			errorMessage = string.Format(Localizer2.GetLocalizedString("2129"), text);
			return false;
		}
		if (!timeSeries.IsLoaded)
		{
			timeSeries.EnsureLoaded();
		}
		if (timeSeries.Time == null || timeSeries.Time.Length == 0)
		{
			errorMessage = Localizer2.GetLocalizedString("4696") + text;
			return false;
		}
		return true;
	}
}
internal class WeightFunction : FieldBase
{
	private const string FunctionKey = "Weight";

	/// <summary>
	/// Static and shared by every instance. It is read only while ComputeTotal runs, so changing it
	/// later does not alter totals already computed.
	/// </summary>
	internal static bool UseSelection;

	/// <summary>
	/// The first argument, unquoted; the field read from each shape.
	/// </summary>
	private string attributeName;

	/// <summary>
	/// The optional second argument. It stays 0 when absent, and GetWeight treats 0 as no power.
	/// </summary>
	private double exponent;

	/// <summary>
	/// The weight of the shape passed to the last ReadShape.
	/// </summary>
	private double shapeWeight;

	/// <summary>
	/// The sum of weights over the layer's selected or all shapes, fixed when the function is
	/// built.
	/// </summary>
	private double totalWeight;

	/// <summary>
	/// Declares both parameters, but the constructor also accepts the attribute alone.
	/// </summary>
	internal static FunctionDescriptor CreateDescriptor()
	{
		string text = Localizer2.GetLocalizedString("9583");
		FunctionDescriptor descriptor = new FunctionDescriptor(FunctionKey, FormReplace.DoubleTypeName(), text);
		text = Localizer2.GetLocalizedString("9584");
		descriptor.AddParameter("Attribute", FormReplace.StringTypeName(), text);
		text = Localizer2.GetLocalizedString("9585");
		descriptor.AddParameter("Exponent", FormReplace.DoubleTypeName(), text);
		return descriptor;
	}

	internal WeightFunction(string expression)
	{
		totalWeight = 0.0;
		exponent = 0.0;
		if (string.IsNullOrEmpty(expression))
		{
			errorMessage = Localizer2.GetLocalizedString("9243");
			return;
		}
		string[] array = SplitList(expression);
		if ((array.Length != 1) && (array.Length != 2))
		{
			errorMessage = Localizer2.GetLocalizedString("9243");
		}
		else
		{
			Parse(array);
		}
	}

	/// <summary>
	/// The total is computed right away, so the layer must be current when the expression is built.
	/// </summary>
	private void Parse(string[] arguments)
	{
		try
		{
			attributeName = Unquote(arguments[0]);
			if (arguments.Length == 2)
			{
				exponent = AppHelpers.ParseDoubleOrZero(arguments[1]);
			}
			ComputeTotal();
		}
		catch (Exception ex)
		{
			errorMessage = ex.Message;
		}
	}

	/// <summary>
	/// Needs ExpressionParser.CurrentLayer and a field of that name on it. A total of zero sets an
	/// error because GetValueAt divides by it.
	/// </summary>
	private void ComputeTotal()
	{
		TGIS_LayerVector layer = ExpressionParser.CurrentLayer;
		if (layer == null)
		{
			errorMessage = string.Format(Localizer2.GetLocalizedString("1924"), Localizer2.GetLocalizedString("6140"));
			return;
		}
		int fieldIndex = layer.FindField(attributeName);
		if (fieldIndex < 0)
		{
			errorMessage = string.Format(Localizer2.GetLocalizedString("1108"), attributeName, layer.Name);
			return;
		}
		System.Collections.Generic.List<long> list = (UseSelection ? AppHelpers.GetSelectedShapeIds(layer) : AppHelpers.GetAllShapeIds(layer));
		totalWeight = 0.0;
		// The field index is needed only for the check above; from here it counts shapes.
		fieldIndex = 0;
		while (fieldIndex < list.Count)
		{
			TGIS_Shape shape = layer.GetShape(list[fieldIndex]);
			shape = shape.MakeEditable();
			totalWeight += GetWeight(shape);
			fieldIndex++;
		}
		if (totalWeight == 0.0)
		{
			errorMessage = Localizer2.GetLocalizedString("9586");
		}
	}

	/// <summary>
	/// Always returns true. Errors left over from construction are not reported here.
	/// </summary>
	internal override bool ReadShape(TGIS_Shape shape, out string message)
	{
		base.ReadShape(shape, out message);
		shapeWeight = GetWeight(shape);
		return true;
	}

	/// <summary>
	/// An exponent of 0 or 1 leaves the raw value, so 0 means no power rather than x⁰ = 1. Example:
	/// a value of 4 with exponent 0.5 gives 2, and with exponent 2 gives 16.
	/// </summary>
	private double GetWeight(TGIS_Shape shape)
	{
		double rawValue = AppHelpers.ToDoubleOrZero(shape.GetField(attributeName));
		if ((exponent != 0.0) && (exponent != 1.0))
		{
			rawValue = Math.Pow(rawValue, exponent);
		}
		return rawValue;
	}

	/// <summary>
	/// Example: weights 2, 3 and 5 give a total of 10, so the shape weighing 3 returns 0.3. Over
	/// the same set of shapes the shares add up to 1.
	/// </summary>
	internal override double GetValueAt(int row)
	{
		return shapeWeight / totalWeight;
	}
}
internal class ReadingsXmlFile : FileType
{
	private const string IniFileName = "IBM WATER XML.ini";

	/// <summary>
	/// Used by ReadModelRef when the ini has no modelRef value.
	/// </summary>
	private const string DefaultModelRef = "VDS_MATRICS";

	/// <summary>
	/// Used by ReadDateFormat when the ini has no date format; export timestamps use this format.
	/// </summary>
	private const string DefaultDateFormat = "yyyy-MM-dd HH:mm:ss";

	private const string ModelRefKey = "modelRef";

	private const string DateFormatKey = "Date Format";

	private const string FileNameKey = "File Name";

	private const string GenerationDateFormatKey = "generationDate Format";

	/// <summary>
	/// The extType section is read for either engine; only the asset type section changes.
	/// </summary>
	private const string ExtTypeSection = "extType";

	private const string Swmm5AssetTypeSection = "assetType SWMM5";

	private const string EpanetAssetTypeSection = "assetType EPANET";

	private const string TimestampAttribute = "timestamp";

	private const string ExtIdAttribute = "extId";

	private const string ExtTypeAttribute = "extType";

	private const string ValueAttribute = "value";

	private const string TypeAttribute = "type";

	private const string ReadingsNamespace = "http://vds.com/readingsTypes";

	private const string ReadingsPrefix = "readings";

	private const string ReadingSetElement = "readingSet";

	private const string WorkEquipmentElement = "workEquipment";

	private const string ReadingValuesElement = "readingValues";

	private const string ReadingValueElement = "readingValue";

	/// <summary>
	/// The reader compares xmlReader.Name against these prefixed literals. A file that binds the
	/// same namespace to another prefix therefore matches none of them.
	/// </summary>
	private const string QualifiedReadingSet = "readings:readingSet";

	private const string QualifiedWorkEquipment = "readings:workEquipment";

	private const string QualifiedReadingValues = "readings:readingValues";

	private const string QualifiedReadingValue = "readings:readingValue";

	private const string TimestampDatePattern = "yyyy-MM-dd";

	private const string ModelRefAttribute = "modelRef";

	private DateTimeFormatInfo timestampFormat;

	/// <summary>
	/// The timestamp of the most recent readingSet. Every reading after it is stored at this time
	/// until the next readingSet.
	/// </summary>
	private DateTime readingTime;

	/// <summary>
	/// Set from the last workEquipment element; readings go to the location with this id.
	/// </summary>
	private string currentExtId;

	private string currentExtType;

	/// <summary>
	/// True inside the first readingValues block, or after a workEquipment whose extId is modelRef.
	/// The end of a readingValues element clears it.
	/// </summary>
	private bool inModelRefValues;

	/// <summary>
	/// Collects parse problems during a load and is written to the log once at the end.
	/// </summary>
	private StringBuilder parseErrors;

	private string modelRef;

	private string dateFormat;

	/// <summary>
	/// Stays null when no ini file exists, and MapName then leaves names as they are.
	/// </summary>
	private Dictionary<string, string> assetTypeMap;

	private Dictionary<string, string> readingTypeMap;

	/// <summary>
	/// Open only while Export runs.
	/// </summary>
	private XmlWriter writer;

	private string exportFileName;

	private FormMain formMain;

	internal ReadingsXmlFile(string path)
		: base(path)
	{
		formMain = AppContext.MainForm;
		readingTime = default(DateTime);
		parseErrors = new StringBuilder();
		base.Format = FileFormat.FileXML;
	}

	/// <summary>
	/// Returns false at once when the file is missing. After reading, it returns true only if at
	/// least one function was collected.
	/// </summary>
	public override bool LoadContents(bool reload)
	{
		// Only the first readingValues element switches on model-ref mode by itself.
		bool firstValues = true;
		if (!File.Exists(FilePath))
		{
			return false;
		}
		XmlReaderSettings settings = new XmlReaderSettings
		{
			IgnoreComments = true,
			IgnoreWhitespace = true
		};
		inModelRefValues = false;
		using (FileStream input = new FileStream(FilePath, FileMode.Open, FileAccess.Read))
		{
			XmlReader xmlReader = XmlReader.Create(input, settings);
			while (xmlReader.Read())
			{
				if (xmlReader.NodeType == XmlNodeType.Element)
				{
					if (xmlReader.Name == "readings:readingSet")
					{
						ReadReadingSet(xmlReader);
					}
					else if (xmlReader.Name == "readings:workEquipment")
					{
						ReadWorkEquipment(xmlReader);
					}
					else if (xmlReader.Name == "readings:readingValues")
					{
						if (firstValues)
						{
							inModelRefValues = true;
							firstValues = false;
						}
					}
					else if (xmlReader.Name == "readings:readingValue")
					{
						// A readingValue defines a model reference only when the flag is set and
						// the current extId is modelRef; any other readingValue is a data point.
						if (inModelRefValues && currentExtId == "modelRef")
						{
							ReadModelRefValue(xmlReader);
						}
						else
						{
							ReadReadingValue(xmlReader);
						}
					}
				}
				else if (xmlReader.NodeType == XmlNodeType.EndElement && xmlReader.Name == "readings:readingValues" && inModelRefValues)
				{
					inModelRefValues = false;
				}
			}
		}
		// Readings are held as temporary points while the file is read and committed together once
		// reading ends.
		CommitAllLocations();
		FlushParseErrors();
		return Fns.Count > 0;
	}

	/// <summary>
	/// Clears the buffer after logging, so the next load does not log the same lines again.
	/// </summary>
	private void FlushParseErrors()
	{
		if (parseErrors.Length > 0)
		{
			AppContext.MainForm.WriteLogMessage(parseErrors.ToString(), AppConstants.ApplicationTitle);
			parseErrors.Length = 0;
		}
	}

	private void CommitAllLocations()
	{
		for (int i = 0; i < Fns.Count; i++)
		{
			for (int j = 0; j < Fns[i].Locations.Count; j++)
			{
				Fns[i].Locations[j].CommitTempPoints();
			}
		}
	}

	/// <summary>
	/// Needs both value and type. It passes the current extType, type and value to GetOrAddFunction
	/// and adds no point.
	/// </summary>
	private void ReadModelRefValue(XmlReader reader)
	{
		string type = null;
		string value = null;
		if (reader.HasAttributes)
		{
			while (reader.MoveToNextAttribute())
			{
				if (reader.Name == "value")
				{
					value = reader.Value;
				}
				else if (reader.Name == "type")
				{
					type = reader.Value;
				}
			}
		}
		if (type != null && value != null)
		{
			GetOrAddFunction(currentExtType, type, value);
		}
	}

	/// <summary>
	/// A readingValue without value or type is skipped without any error.
	/// </summary>
	private void ReadReadingValue(XmlReader reader)
	{
		string type = null;
		string value = null;
		if (reader.HasAttributes)
		{
			while (reader.MoveToNextAttribute())
			{
				if (reader.Name == "value")
				{
					value = reader.Value;
				}
				else if (reader.Name == "type")
				{
					type = reader.Value;
				}
			}
		}
		if (type != null && value != null)
		{
			FunctionType function = GetOrAddFunctionByCategory(currentExtType, type);
			AddReading(function, value);
		}
	}

	/// <summary>
	/// Needs a function and a current extId. The reading is stored at readingTime under the
	/// location for that extId. Text that is not a number is logged and does not throw.
	/// </summary>
	private void AddReading(FunctionType function, string text)
	{
		if (function != null && !string.IsNullOrEmpty(currentExtId))
		{
			if (AppHelpers.TryParseFloat(text, out var result))
			{
				function.GetOrAddLocation(currentExtId).AddTempPoint(readingTime, result);
				return;
			}
			text = Localizer2.GetLocalizedString("4474") + text;
			parseErrors.AppendLine(text);
		}
	}

	/// <summary>
	/// Both fields are reset first, so an attribute missing from this element does not carry over
	/// from the previous equipment.
	/// </summary>
	private void ReadWorkEquipment(XmlReader reader)
	{
		currentExtType = null;
		currentExtId = null;
		if (reader.HasAttributes)
		{
			while (reader.MoveToNextAttribute())
			{
				if (reader.Name == "extType")
				{
					currentExtType = reader.Value;
				}
				else if (reader.Name == "extId")
				{
					currentExtId = reader.Value;
					if (currentExtId == "modelRef")
					{
						inModelRefValues = true;
					}
				}
			}
		}
	}

	/// <summary>
	/// Only the timestamp attribute is read, and the loop stops once it is found. A parse failure
	/// is logged and reading carries on.
	/// </summary>
	private void ReadReadingSet(XmlReader reader)
	{
		if (!reader.HasAttributes)
		{
			return;
		}
		while (reader.MoveToNextAttribute())
		{
			if (reader.Name == "timestamp")
			{
				string text = reader.Value;
				if (!AppHelpers.TryParseDateTimeWithFormat(text, timestampFormat, ref readingTime))
				{
					parseErrors.AppendLine(string.Format(Localizer2.GetLocalizedString("952"), text, "yyyy-MM-dd"));
				}
				break;
			}
		}
	}

	/// <summary>
	/// Settings are loaded before any writing because MapName, WriteWorkEquipment and
	/// FormatTimestamp depend on them. The cursor is reset in finally on both paths, and a failure
	/// shows an error dialog and returns false.
	/// </summary>
	internal bool Export(FileType source, string path)
	{
		formMain = AppContext.MainForm;
		DataTable[] tables = null;
		try
		{
			AppHelpers.ShowWaitCursor();
			LoadSettings();
			tables = formMain.Graph.method_234(source);
			XmlWriterSettings xmlWriterSettings = new XmlWriterSettings
			{
				CloseOutput = true,
				Indent = true
			};
			exportFileName = Path.GetFileName(path);
			// CloseOutput is set, so closing the writer also releases the file.
			writer = XmlWriter.Create(path, xmlWriterSettings);
			writer.WriteStartDocument();
			WriteRootElement();
			for (int i = 0; i < tables.Length; i++)
			{
				WriteTable(tables[i]);
			}
			// Closes the root element opened by WriteRootElement.
			writer.WriteEndElement();
			writer.WriteEndDocument();
			writer.Close();
			writer.Dispose();
			writer = null;
			// The tables are handed back after a successful write. On an exception, the catch
			// hands them back and closes the writer.
			formMain.Graph.DisposeTables(tables);
			return true;
		}
		catch (Exception ex)
		{
			if (tables != null)
			{
				formMain.Graph.DisposeTables(tables);
			}
			if (writer != null)
			{
				try
				{
					writer.Close();
				}
				catch
				{
				}
				writer = null;
			}
			AppHelpers.ShowErrorDialog(ex, null);
			return false;
		}
		finally
		{
			AppHelpers.ResetCursor();
		}
	}

	/// <summary>
	/// Gives the mapped name, or the name unchanged when there is no map or no entry. Example: an
	/// ini line "PMP=Pump,Pumps" maps "pumps" to "PMP", since the map ignores case.
	/// </summary>
	private string MapName(Dictionary<string, string> map, string name)
	{
		string result = ((map == null || !map.ContainsKey(name)) ? name : (map.TryGetValue(name, out var value) ? value : name));
		return result;
	}

	/// <summary>
	/// modelRef and dateFormat always get a value, falling back to the defaults. The maps are
	/// rebuilt only when the ini exists, so a new instance keeps null maps without it.
	/// </summary>
	private void LoadSettings()
	{
		string iniPath = GetIniPath();
		modelRef = ReadModelRef();
		dateFormat = ReadDateFormat();
		if (File.Exists(iniPath))
		{
			IniFile ini = new IniFile(iniPath);
			List<string> assetLines;
			List<string> typeLines;
			if (formMain != null && formMain.IsEpanetEngine())
			{
				assetLines = ini.ReadSectionLines("assetType EPANET", 327670L);
				typeLines = ini.ReadSectionLines("extType", 327670L);
			}
			else
			{
				assetLines = ini.ReadSectionLines("assetType SWMM5", 327670L);
				typeLines = ini.ReadSectionLines("extType", 327670L);
			}
			assetTypeMap = BuildMap(assetLines);
			readingTypeMap = BuildMap(typeLines);
		}
	}

	/// <summary>
	/// Keys ignore case, and when a source appears more than once the first line that names it
	/// wins.
	/// </summary>
	private Dictionary<string, string> BuildMap(List<string> lines)
	{
		Dictionary<string, string> dictionary = new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase);
		for (int i = 0; i < lines.Count; i++)
		{
			if (TryParseMapLine(lines[i], out var target, out var sources))
			{
				for (int j = 0; j < sources.Length; j++)
				{
					if (!dictionary.ContainsKey(sources[j]))
					{
						dictionary.Add(sources[j], target);
					}
				}
			}
		}
		return dictionary;
	}

	/// <summary>
	/// Example: "PMP=Pump,Pumps" gives target "PMP" and sources "Pump" and "Pumps". Only the target
	/// is trimmed, so spaces after commas stay part of a source. A line with no '=' or one starting
	/// with '=' is rejected.
	/// </summary>
	private bool TryParseMapLine(string line, out string target, out string[] sources)
	{
		char[] separator = new char[1] { ',' };
		target = null;
		sources = null;
		if (string.IsNullOrEmpty(line))
		{
			return false;
		}
		int equalsIndex = line.IndexOf('=');
		if (equalsIndex <= 0)
		{
			return false;
		}
		target = line.Substring(0, equalsIndex).Trim();
		line = line.Substring(equalsIndex + 1);
		sources = line.Split(separator, StringSplitOptions.RemoveEmptyEntries);
		return sources != null && sources.Length > 0;
	}

	/// <summary>
	/// Reads modelRef from the General section; a missing or empty value falls back to the default.
	/// </summary>
	private string ReadModelRef()
	{
		string iniPath = GetIniPath();
		string text = null;
		if (File.Exists(iniPath))
		{
			IniFile ini = new IniFile(iniPath);
			text = ini.ReadOrEmpty("General", "modelRef");
		}
		if (string.IsNullOrEmpty(text))
		{
			text = "VDS_MATRICS";
		}
		return text;
	}

	private string ReadDateFormat()
	{
		string iniPath = GetIniPath();
		string text = null;
		if (File.Exists(iniPath))
		{
			IniFile ini = new IniFile(iniPath);
			text = ini.ReadOrEmpty("General", "Date Format");
		}
		if (string.IsNullOrEmpty(text))
		{
			text = "yyyy-MM-dd HH:mm:ss";
		}
		return text;
	}

	/// <summary>
	/// The app-data directory joined with the fixed ini file name.
	/// </summary>
	private static string GetIniPath()
	{
		return AppHelpers.GetAppDataDirectory() + "IBM WATER XML.ini";
	}

	private void WriteRootElement()
	{
		// Writes the root element named readings with the readings prefix and namespace, plus an
		// explicit declaration of that prefix.
		writer.WriteStartElement("readings", "readings", "http://vds.com/readingsTypes");
		writer.WriteAttributeString("xmlns", "readings", null, "http://vds.com/readingsTypes");
	}

	/// <summary>
	/// The reading type is mapped through the extType section before it is written.
	/// </summary>
	private void WriteReadingValue(string value, string type)
	{
		type = MapName(readingTypeMap, type);
		writer.WriteStartElement("readings", "readingValue", "http://vds.com/readingsTypes");
		writer.WriteAttributeString("value", value);
		writer.WriteAttributeString("type", type);
		writer.WriteEndElement();
	}

	/// <summary>
	/// The equipment type is mapped through the asset type section; modelRef comes from the
	/// settings.
	/// </summary>
	private void WriteWorkEquipment(string extType, string extId)
	{
		extType = MapName(assetTypeMap, extType);
		writer.WriteStartElement("readings", "workEquipment", "http://vds.com/readingsTypes");
		writer.WriteAttributeString("modelRef", modelRef);
		writer.WriteAttributeString("extType", extType);
		writer.WriteAttributeString("extId", extId);
		writer.WriteEndElement();
	}

	private void WriteReadingSetStart(DateTime time)
	{
		writer.WriteStartElement("readings", "readingSet", "http://vds.com/readingsTypes");
		writer.WriteAttributeString("timestamp", FormatTimestamp(time));
	}

	/// <summary>
	/// No format provider is given, so the current culture applies to any culture-dependent parts
	/// of the format.
	/// </summary>
	private string FormatTimestamp(DateTime time)
	{
		return time.ToString(dateFormat);
	}

	/// <summary>
	/// Column 0 holds each row's time, which DateTime.Parse reads in the current culture. Progress
	/// steps by a hundredth of the rows, at least 1. Example: 450 rows give a step of 4, so
	/// progress updates every fifth row, since count must exceed the step.
	/// </summary>
	private void WriteTable(DataTable table)
	{
		Dictionary<string, List<ColumnInfo>> groups = BuildColumnGroups(table);
		formMain.SetProgressBar(string.Format(Localizer2.GetLocalizedString("2548"), exportFileName), table.Rows.Count);
		int count = 0;
		int stepSize = table.Rows.Count / 100;
		if (stepSize <= 0)
		{
			stepSize = 1;
		}
		// Data starts at row 3; rows 0 and 1 give each column its id and reading type in
		// BuildColumnGroups.
		for (int i = 3; i < table.Rows.Count; i++)
		{
			DateTime dateTime = DateTime.Parse(table.Rows[i].ItemArray[0].ToString());
			// Each group becomes its own readingSet, so a row with three groups writes three
			// readingSets with the same timestamp.
			foreach (List<ColumnInfo> columns in groups.Values)
			{
				FillValues(columns, table.Rows[i].ItemArray);
				WriteRow(columns, dateTime);
			}
			count++;
			if (count > stepSize)
			{
				formMain.Step(i);
				count = 0;
			}
		}
		formMain.CloseBar();
	}

	/// <summary>
	/// Overwrites Value on the shared ColumnInfo objects for the current row, so it must run before
	/// WriteRow for that row.
	/// </summary>
	private void FillValues(List<ColumnInfo> columns, object[] items)
	{
		for (int i = 0; i < columns.Count; i++)
		{
			columns[i].Value = items[columns[i].ColumnIndex].ToString();
		}
	}

	/// <summary>
	/// Every column in a group shares its id and type, so the first column supplies the
	/// workEquipment. The two final end calls close readingValues and then readingSet.
	/// </summary>
	private void WriteRow(List<ColumnInfo> columns, DateTime time)
	{
		WriteReadingSetStart(time);
		WriteWorkEquipment(columns[0].ExtType, columns[0].ExtId);
		writer.WriteStartElement("readings", "readingValues", "http://vds.com/readingsTypes");
		for (int i = 0; i < columns.Count; i++)
		{
			ColumnInfo column = columns[i];
			WriteReadingValue(column.Value, column.ReadingType);
		}
		writer.WriteEndElement();
		writer.WriteEndElement();
	}

	/// <summary>
	/// Column 0 is skipped. Columns with the same id and caption form one group, whatever the case.
	/// Example: two "Junction" columns whose id row holds "J1", one for depth and one for inflow,
	/// make a single group "J1, Junction" with two readings.
	/// </summary>
	private Dictionary<string, List<ColumnInfo>> BuildColumnGroups(DataTable table)
	{
		Dictionary<string, List<ColumnInfo>> dictionary = new Dictionary<string, List<ColumnInfo>>(StringComparer.InvariantCultureIgnoreCase);
		for (int i = 1; i < table.Columns.Count; i++)
		{
			ColumnInfo column = new ColumnInfo(i)
			{
				ExtType = table.Columns[i].Caption,
				ExtId = table.Rows[0].ItemArray[i].ToString(),
				ReadingType = table.Rows[1].ItemArray[i].ToString()
			};
			string key = column.ExtId + ", " + column.ExtType;
			if (!dictionary.ContainsKey(key))
			{
				dictionary[key] = new List<ColumnInfo>();
			}
			dictionary[key].Add(column);
		}
		return dictionary;
	}

	/// <summary>
	/// Returns null when there is no ini file, and the empty or missing name as is when File Name
	/// has no value. Otherwise the placeholders are filled in.
	/// </summary>
	internal static string BuildIniTemplate(List<FunctionType> functions)
	{
		string text = null;
		string iniPath = GetIniPath();
		if (File.Exists(iniPath))
		{
			IniFile ini = new IniFile(iniPath);
			text = ini.ReadOrEmpty("General", "File Name");
			if (string.IsNullOrEmpty(text))
			{
				return text;
			}
			text = ReplaceGenerationDate(text, ini);
			text = ReplaceAssetType(text, functions);
		}
		return text;
	}

	/// <summary>
	/// &lt;generationDate&gt; is replaced with the current local time, written in the format the
	/// ini gives.
	/// </summary>
	private static string ReplaceGenerationDate(string fileName, IniFile ini)
	{
		string text = "<generationDate>";
		if (fileName.Contains(text))
		{
			string dateText = ini.ReadOrEmpty("General", "generationDate Format");
			dateText = DateTime.Now.ToString(dateText);
			fileName = fileName.Replace(text, dateText);
		}
		return fileName;
	}

	/// <summary>
	/// If the functions share no mapped asset type, the whole name becomes null rather than keeping
	/// the placeholder.
	/// </summary>
	private static string ReplaceAssetType(string fileName, List<FunctionType> functions)
	{
		string text = "<assetType>";
		if (fileName.Contains(text))
		{
			if (TryGetCommonAssetType(functions, out var assetType))
			{
				fileName = fileName.Replace(text, assetType);
			}
			else
			{
				fileName = null;
			}
		}
		return fileName;
	}

	/// <summary>
	/// Every function must have the same Category, and one mismatch clears the candidate. A
	/// temporary instance loads the settings, and the category must appear as a source in the asset
	/// section; its target is returned.
	/// </summary>
	private static bool TryGetCommonAssetType(List<FunctionType> functions, out string assetType)
	{
		assetType = null;
		if (functions != null && functions.Count > 0)
		{
			string text = functions[0].Category;
			for (int i = 1; i < functions.Count; i++)
			{
				if (functions[i].Category != text)
				{
					text = null;
				}
			}
			if (!string.IsNullOrEmpty(text))
			{
				ReadingsXmlFile file = new ReadingsXmlFile(null);
				file.LoadSettings();
				if (file.assetTypeMap != null && file.assetTypeMap.ContainsKey(text))
				{
					file.assetTypeMap.TryGetValue(text, out assetType);
					return true;
				}
			}
			return false;
		}
		return false;
	}
}
/// <summary>
/// Describes one source column of the export table. Value is replaced for each row by FillValues.
/// </summary>
internal class ColumnInfo
{
	internal string ExtId;

	internal string ExtType;

	internal string ReadingType;

	internal int ColumnIndex;

	internal string Value;

	public ColumnInfo(int columnIndex)
	{
		ColumnIndex = columnIndex;
	}
}
