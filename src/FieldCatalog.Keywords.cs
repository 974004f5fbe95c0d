using System;

public static partial class FieldCatalog
{
	// Keywords and choice lists of the stormwater model's input file. Each array is indexed the way
	// the input reader, the input writer and the property editors compare against it.

	/// <summary>Unit hydrograph response of the HYDROGRAPHS section.</summary>
	public static readonly string[] HydrographResponses = new string[3] { "SHORT", "MEDIUM", "LONG" };

	/// <summary>Months of the HYDROGRAPHS section: ALL, then January to December.</summary>
	public static readonly string[] HydrographMonths = new string[13] { "ALL", "JAN", "FEB", "MAR", "APR", "MAY", "JUN", "JUL", "AUG", "SEP", "OCT", "NOV", "DEC" };

	/// <summary>Subarea routing of a subcatchment (field 16).</summary>
	public static readonly string[] SubareaRoutingValues = new string[3] { "OUTLET", "IMPERVIOUS", "PERVIOUS" };

	public static readonly string[] RoutingOptions = SubareaRoutingValues;

	public static readonly string[] SubcatchmentOptionNames = SubareaRoutingValues;

	/// <summary>Storage shapes: FUNCTIONAL uses fields 15 to 17, TABULAR the curve of field 18, the others fields 19 to 22.</summary>
	public static readonly string[] StorageShapeValues = new string[6] { "FUNCTIONAL", "TABULAR", "CYLINDRICAL", "CONICAL", "PARABOLOID", "PYRAMIDAL" };

	public static readonly string[] StorageTypes = StorageShapeValues;

	public static readonly string[] StorageCurveTypes = StorageShapeValues;

	public static readonly string[] StorageCurveTypeNames = StorageShapeValues;

	public static readonly string[] StorageCurveTypesExtended = StorageShapeValues;

	/// <summary>Storage shapes known before the shaped storage units.</summary>
	public static readonly string[] StorageCurveTypesBasic = new string[2] { "FUNCTIONAL", "TABULAR" };

	/// <summary>Initial status of a pump (field 6).</summary>
	public static readonly string[] PumpInitialStatusValues = new string[2] { "ON", "OFF" };

	public static readonly string[] PumpStatusValues = PumpInitialStatusValues;

	/// <summary>Orifice types (field 5).</summary>
	public static readonly string[] OrificeTypeKeywords = new string[2] { "SIDE", "BOTTOM" };

	public static readonly string[] OrificeTypeNames = OrificeTypeKeywords;

	public static readonly string[] OrificeTypeValues = OrificeTypeKeywords;

	/// <summary>Orifice shapes (field 6).</summary>
	public static readonly string[] OrificeShapeKeywords = new string[2] { "CIRCULAR", "RECT_CLOSED" };

	public static readonly string[] OrificeShapeNames = OrificeShapeKeywords;

	public static readonly string[] OrificeShapeValues = OrificeShapeKeywords;

	/// <summary>Road surface of a roadway weir (field 17).</summary>
	public static readonly string[] RoadSurfaceKeywords = new string[2] { "PAVED", "GRAVEL" };

	public static readonly string[] RoadSurfaceNames = RoadSurfaceKeywords;

	public static readonly string[] List_Weir_Surface = RoadSurfaceKeywords;

	/// <summary>Outlet rating curve types (field 7).</summary>
	public static readonly string[] OutletRatingCurveKeywords = new string[4] { "FUNCTIONAL/DEPTH", "FUNCTIONAL/HEAD", "TABULAR/DEPTH", "TABULAR/HEAD" };

	public static readonly string[] OutletCurveTypeNames = OutletRatingCurveKeywords;

	public static readonly string[] OutletRatingCurveValues = OutletRatingCurveKeywords;

	/// <summary>Map units of the MAP section, in MapUnitKind order.</summary>
	public static readonly string[] MapUnitKeywords = new string[4] { "FEET", "METERS", "DEGREES", "NONE" };

	/// <summary>Rainfall units of a rain gage (field 14).</summary>
	public static readonly string[] RainUnitKeywords = new string[2] { "IN", "MM" };

	public static readonly string[] RaingageUnitValues = RainUnitKeywords;

	public static readonly string[] RainUnitValues = RainUnitKeywords;

	/// <summary>Rainfall formats of a rain gage (field 5).</summary>
	public static readonly string[] RainFormatKeywords = new string[3] { "INTENSITY", "VOLUME", "CUMULATIVE" };

	public static readonly string[] RaingageFormatValues = RainFormatKeywords;

	public static readonly string[] RainFormatValues = RainFormatKeywords;

	public static readonly string[] RainFormats = RainFormatKeywords;

	public static readonly string[] RainFormatCodes = RainFormatKeywords;

	public static readonly string[] DocCatFileExtension = RainFormatKeywords;

	/// <summary>Flow units: the first three are US units, the rest SI.</summary>
	public static readonly string[] FlowUnitValues = new string[6] { "CFS", "GPM", "MGD", "CMS", "LPS", "MLD" };

	public static readonly string[] FlowUnitKeywords = FlowUnitValues;

	/// <summary>Flow unit labels, index for index with FlowUnitValues.</summary>
	public static readonly string[] FlowUnitLabelsLower = new string[6] { "cfs", "gpm", "mgd", "cms", "lps", "mld" };

	public static readonly string[] FlowUnits = FlowUnitLabelsLower;

	/// <summary>Infiltration models; 0 and 3 are Horton, 1 and 4 Green-Ampt, 2 curve number.</summary>
	public static readonly string[] InfiltrationModelKeywords = new string[5] { "HORTON", "GREEN_AMPT", "CURVE_NUMBER", "MODIFIED_HORTON", "MODIFIED_GREEN_AMPT" };

	public static readonly string[] INFILTRATION_METHODS = InfiltrationModelKeywords;

	public static readonly string[] InfiltrationModels = InfiltrationModelKeywords;

	/// <summary>The codes TOptions.TryParseUnit reads: the INFILTRATION option (Data[1]) and the subcatchment infiltration models.</summary>
	public static readonly string[] FlowUnitCodes = InfiltrationModelKeywords;

	/// <summary>Keywords of the TEMPERATURE section.</summary>
	public static readonly string[] TemperatureKeywords = new string[5] { "TIMESERIES", "FILE", "WINDSPEED", "SNOWMELT", "ADC" };

	/// <summary>Temperature units of a climate file.</summary>
	public static readonly string[] TemperatureUnitKeywords = new string[2] { "F", "C" };

	public static readonly string[] TempUnitTypes = TemperatureUnitKeywords;

	/// <summary>Keywords of the EVAPORATION section, by evaporation type.</summary>
	public static readonly string[] EvaporationKeywords = new string[7] { "CONSTANT", "TIMESERIES", "TEMPERATURE", "MONTHLY", "FILE", "RECOVERY", "DRY_ONLY" };

	/// <summary>Evaporation data sources (the first five keywords).</summary>
	public static readonly string[] EvapDataSources = new string[5] { "CONSTANT", "TIMESERIES", "TEMPERATURE", "MONTHLY", "FILE" };

	/// <summary>Surfaces of a snow pack.</summary>
	public static readonly string[] SnowPackSurfaceKeywords = new string[4] { "PLOWABLE", "IMPERVIOUS", "PERVIOUS", "REMOVAL" };

	/// <summary>Flow routing models (option 2).</summary>
	public static readonly string[] RoutingModelKeywords = new string[3] { "STEADY", "KINWAVE", "DYNWAVE" };

	public static readonly string[] RouteModelValues = RoutingModelKeywords;

	public static readonly string[] RoutingModelNames = RoutingModelKeywords;

	/// <summary>Older routing model names, index for index with RoutingModelKeywords.</summary>
	public static readonly string[] OldRoutingModelKeywords = new string[3] { "UF", "KW", "EKW" };

	/// <summary>Pump types, which older pump lines carry before the curve name.</summary>
	public static readonly string[] PumpTypeKeywords = new string[5] { "TYPE1", "TYPE2", "TYPE3", "TYPE4", "IDEAL" };

	public static readonly string[] PumpTypeNames = PumpTypeKeywords;

	/// <summary>Weir types (field 5); ROADWAY adds the road fields 16 and 17.</summary>
	public static readonly string[] WeirTypeKeywords = new string[5] { "TRANSVERSE", "SIDEFLOW", "V-NOTCH", "TRAPEZOIDAL", "ROADWAY" };

	public static readonly string[] WeirTypeNames = WeirTypeKeywords;

	public static readonly string[] List_Weir_Type = WeirTypeKeywords;

	/// <summary>Weir types, as a weir's Data[5] holds them; ShapeNames gives each one's cross-section.</summary>
	public static readonly string[] ShapeCodes = WeirTypeKeywords;

	/// <summary>
	/// Cross-section shape of each weir type, index for index with WeirTypeKeywords. RECT_OPEN stands for
	/// three types (TRANSVERSE, SIDEFLOW, ROADWAY).
	/// </summary>
	public static readonly string[] WeirShapeKeywords = new string[5] { "RECT_OPEN", "RECT_OPEN", "TRIANGULAR", "TRAPEZOIDAL", "RECT_OPEN" };

	/// <summary>Cross-section shape of each weir type, index for index with ShapeCodes.</summary>
	public static readonly string[] ShapeNames = WeirShapeKeywords;

	/// <summary>Time pattern types.</summary>
	public static readonly string[] PatternTypeKeywords = new string[4] { "MONTHLY", "DAILY", "HOURLY", "WEEKEND" };

	/// <summary>Keywords of the MAP section.</summary>
	public static readonly string[] MapKeywords = new string[2] { "DIMENSIONS", "UNITS" };

	/// <summary>Keywords of the BACKDROP section.</summary>
	public static readonly string[] BackdropKeywords = new string[5] { "FILE", "DIMENSIONS", "UNITS", "OFFSET", "SCALING" };

	/// <summary>Outfall types (field 10); FIXED, TIDAL and TIMESERIES read their value from fields 11 to 13.</summary>
	public static readonly string[] OutfallTypeKeywords = new string[5] { "FREE", "NORMAL", "FIXED", "TIDAL", "TIMESERIES" };

	/// <summary>Outfall types, as the property builder names them.</summary>
	public static readonly string[] JunctionTypes = OutfallTypeKeywords;

	public static readonly string[] OutfallTypeNames = OutfallTypeKeywords;

	public static readonly string[] OutfallTypeValues = OutfallTypeKeywords;

	/// <summary>Flow divider types (field 13).</summary>
	public static readonly string[] DividerTypeKeywords = new string[4] { "CUTOFF", "TABULAR", "WEIR", "OVERFLOW" };

	/// <summary>Flow divider types, as the property builder names them.</summary>
	public static readonly string[] OutfallTypes = DividerTypeKeywords;

	/// <summary>Curve types of the CURVES section; the five pump curves share one list.</summary>
	public static readonly string[] CurveTypeNames = new string[12] { "CONTROL", "DIVERSION", "PUMP1", "PUMP2", "PUMP3", "PUMP4", "PUMP5", "RATING", "SHAPE", "STORAGE", "TIDAL", "WEIR" };

	public static readonly string[] CurveTypeKeywords = CurveTypeNames;

	/// <summary>Surcharge methods (option 41).</summary>
	public static readonly string[] SurchargeMethodKeywords = new string[2] { "EXTRAN", "SLOT" };

	/// <summary>Link offset types (option 27).</summary>
	public static readonly string[] LinkOffsetKeywords = new string[2] { "DEPTH", "ELEVATION" };

	/// <summary>Monthly adjustments of the ADJUSTMENTS section.</summary>
	public static readonly string[] AdjustmentKeywords = new string[4] { "TEMPERATURE", "EVAPORATION", "RAINFALL", "CONDUCTIVITY" };

	/// <summary>Subcatchment adjustment patterns; fields 19 to 21 of a subcatchment.</summary>
	public static readonly string[] SubcatchAdjustmentKeywords = new string[3] { "N-PERV", "DSTORE", "INFIL" };

	/// <summary>YES/NO choices of flap gates, the snow-only flag and the other yes/no fields.</summary>
	public static readonly string[] PollutantUnitValues = new string[2] { "YES", "NO" };

	public static readonly string[] List_Flap_Gate = PollutantUnitValues;

	public static readonly string[] TagValues = PollutantUnitValues;

	public static readonly string[] NodeOptionNames = PollutantUnitValues;

	/// <summary>Concentration units of a pollutant (field 1).</summary>
	public static readonly string[] PollutantYesNoValues = new string[3] { "MG/L", "UG/L", "#/L" };

	public static readonly string[] ConcentrationUnits = PollutantYesNoValues;

	/// <summary>
	/// Option keywords of the OPTIONS section, at the index of the option in the project's options
	/// data.
	/// </summary>
	public static readonly string[] OptionKeywordList = new string[44]
	{
		"FLOW_UNITS", "INFILTRATION", "FLOW_ROUTING", "START_DATE", "START_TIME", "REPORT_START_DATE", "REPORT_START_TIME", "END_DATE", "END_TIME", "SWEEP_START",
		"SWEEP_END", "DRY_DAYS", "REPORT_STEP", "WET_STEP", "DRY_STEP", "ROUTING_STEP", "ALLOW_PONDING", "INERTIAL_DAMPING", "VARIABLE_STEP", "LENGTHENING_STEP",
		"MIN_SURFAREA", "NORMAL_FLOW_LIMITED", "SKIP_STEADY_STATE", "COMPATIBILITY", "REPORT_CONTROLS", "REPORT_INPUT", "FORCE_MAIN_EQUATION", "LINK_OFFSETS", "MIN_SLOPE", "IGNORE_RAINFALL",
		"IGNORE_SNOWMELT", "IGNORE_GROUNDWATER", "IGNORE_ROUTING", "IGNORE_QUALITY", "IGNORE_RDII", "MAX_TRIALS", "HEAD_TOLERANCE", "SYS_FLOW_TOL", "LAT_FLOW_TOL", "MINIMUM_STEP",
		"THREADS", "SURCHARGE_METHOD", "RULE_STEP", "IGNORE_CONTROLS"
	};

	public static readonly string[] OptionKeywords = OptionKeywordList;

	public static readonly string[] OptionNames = OptionKeywordList;

	/// <summary>Default option values, index for index with OptionKeywordList.</summary>
	private static readonly string[] defaultOptions = new string[44]
	{
		"CFS", "HORTON", "KINWAVE", "", "00:00:00", "", "00:00:00", "", "00:00:00", "01/01",
		"12/31", "0", "00:15:00", "00:05:00", "01:00:00", "20", "NO", "PARTIAL", "75", "0",
		"0", "BOTH", "NO", "4", "NO", "NO", "H-W", "DEPTH", "0", "NO",
		"NO", "NO", "NO", "NO", "NO", "8", "0.0015", "5", "5", "0.5",
		"1", "EXTRAN", "00:00:00", "NO"
	};

	public static readonly string[] DefaultOptions = defaultOptions;

	public static string[] GetDefaultOptionValues()
	{
		return defaultOptions;
	}

	public static string[] GetDefaultOptions()
	{
		return defaultOptions;
	}

	/// <summary>Infiltration models offered in the editors.</summary>
	public static string[] GetInfiltrationModelChoices()
	{
		return InfiltrationModelKeywords;
	}

	/// <summary>Flow routing models offered in the editors.</summary>
	public static string[] GetRoutingModelChoices()
	{
		return RoutingModelKeywords;
	}

	/// <summary>Rainfall formats offered for rain on grid.</summary>
	public static string[] GetRainFormatChoices()
	{
		return RainFormatKeywords;
	}

	public static string[] GetRainFormatNames()
	{
		return RainFormatKeywords;
	}

	/// <summary>Rainfall units offered for rain on grid.</summary>
	public static string[] GetRainUnitChoices()
	{
		return RainUnitKeywords;
	}

	/// <summary>Flow unit labels, index for index with the flow units.</summary>
	public static string[] GetFlowUnitLabels()
	{
		return FlowUnitLabelsLower;
	}

	/// <summary>The localized flow unit label under key, or FlowUnitLabelsLower[index] where that text is empty.</summary>
	public static string GetFlowUnitLabel(string key, int index)
	{
		return GetUnitLabel(key, FlowUnitLabelsLower[index]);
	}

	/// <summary>The localized unit label under key, or label where that text is empty.</summary>
	public static string GetUnitLabel(string key, string label)
	{
		string localized = Localizer2.GetLocalizedString(key).Trim();
		return localized.Length > 0 ? localized : label;
	}

	/// <summary>Depth unit of results (texts 758, 757), or where empty the label of the unit lists (AppHelpers.IsMetricUnit, IsUSUnit).</summary>
	public static string GetDepthUnitLabel(bool metric)
	{
		return metric ? GetUnitLabel("758", "m") : GetUnitLabel("757", "ft");
	}

	/// <summary>Velocity unit of results (texts 1950, 1951), or where empty the label of the unit lists.</summary>
	public static string GetVelocityUnitLabel(bool metric)
	{
		return metric ? GetUnitLabel("1950", "m/s") : GetUnitLabel("1951", "ft/s");
	}

	/// <summary>Volume unit of results (texts 5342, 5343), or where empty the resources' m³ and ft³.</summary>
	public static string GetVolumeUnitLabel(bool metric)
	{
		return metric ? GetUnitLabel("5342", PCSWMM.Properties.Resources.strM3) : GetUnitLabel("5343", PCSWMM.Properties.Resources.strFt3);
	}

	/// <summary>The volume label under key, or where empty the part of AppConstants.FlowUnitNames[index] before its slash (l/s gives l, Ml/d gives Ml).</summary>
	public static string GetVolumeUnitLabel(string key, int index)
	{
		return GetUnitLabel(key, AppConstants.FlowUnitNames[index].Split('/')[0]);
	}

	/// <summary>Month names, January first.</summary>
	public static string[] GetMonthNames()
	{
		return System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat.AbbreviatedMonthNames;
	}

	/// <summary>
	/// Subcatchment defaults, one per subcatchment field (52): the first 24 are the data of a new
	/// subcatchment, then the LID list, infiltration (US units), groundwater and the flow length.
	/// </summary>
	public static readonly string[] SubcatchmentDefaults = new string[52]
	{
		"", "", "", "", "", "*", "*", "5", "500", "0.5",
		"25", "0.01", "0.1", "0.05", "0.05", "25", "OUTLET", "100", "0", "",
		"", "", "", "0", "", "3.0", "0.5", "4", "7", "0",
		"3.5", "0.5", "0.26", "75", "", "", "", "0", "0", "0",
		"0", "0", "0", "0", "*", "*", "*", "*", "", "",
		"NO", "0"
	};

	public static readonly string[] DefaultSubData = SubcatchmentDefaults;

	/// <summary>Junction defaults.</summary>
	public static readonly string[] JunctionDefaults = new string[12] { "", "", "", "", "", "NO", "NO", "0", "0", "0", "0", "0" };

	/// <summary>Outfall defaults.</summary>
	public static readonly string[] OutfallDefaults = new string[15] { "", "", "", "", "", "NO", "NO", "0", "NO", "", "FREE", "0", "", "", "" };

	/// <summary>Flow divider defaults.</summary>
	public static readonly string[] DividerDefaults = new string[19] { "", "", "", "", "", "NO", "NO", "0", "0", "0", "0", "0", "", "CUTOFF", "0", "", "0", "0", "0" };

	/// <summary>Storage unit defaults.</summary>
	public static readonly string[] StorageDefaults = new string[23]
	{
		"", "", "", "", "", "NO", "NO", "0", "0", "0",
		"0", "0", "0", "0", "TABULAR", "0", "0", "0", "", "0",
		"0", "0", "0"
	};

	/// <summary>Conduit defaults.</summary>
	public static readonly string[] ConduitDefaults = new string[29]
	{
		"", "", "", "", "", "400", "0.01", "0", "0", "0",
		"0", "0", "0", "0", "0", "NO", "CIRCULAR", "1", "0", "0",
		"0", "1", "", "", "", "NO", "", "NO", ""
	};

	/// <summary>Pump defaults.</summary>
	public static readonly string[] PumpDefaults = new string[9] { "", "", "", "", "", "", "ON", "0", "0" };

	/// <summary>Orifice defaults.</summary>
	public static readonly string[] OrificeDefaults = new string[13] { "", "", "", "", "", "SIDE", "CIRCULAR", "1", "1", "0", "0.65", "NO", "0" };

	/// <summary>Weir defaults.</summary>
	public static readonly string[] WeirDefaults = new string[18] { "", "", "", "", "", "TRANSVERSE", "1", "10", "0", "0", "3.33", "NO", "0", "0", "YES", "", "0", "PAVED" };

	/// <summary>Outlet defaults.</summary>
	public static readonly string[] OutletDefaults = new string[11] { "", "", "", "", "", "0", "NO", "FUNCTIONAL/DEPTH", "10", "0.5", "" };

	/// <summary>Pollutant defaults: units, rain, groundwater, RDII, dry weather and initial concentrations, decay, snow only, co-pollutant and fraction.</summary>
	public static readonly string[] PollutantDefaults = new string[11] { "", "MG/L", "0", "0", "0", "0", "0", "0", "NO", "", "0" };

	/// <summary>Land use defaults: sweeping interval, availability and last swept.</summary>
	public static readonly string[] LandUseDefaults = new string[3] { "0", "0", "0" };

	/// <summary>Buildup defaults: function, three coefficients and normalizer.</summary>
	public static readonly string[] BuildupDefaults = new string[5] { "NONE", "0", "0", "0", "AREA" };

	/// <summary>Washoff defaults: function, two coefficients, cleaning and BMP efficiency.</summary>
	public static readonly string[] WashoffDefaults = new string[5] { "NONE", "0", "0", "0", "0" };

	/// <summary>Transect defaults: Manning's n of the left bank, right bank and channel.</summary>
	public static readonly string[] TransectRoughnessDefaults = new string[3] { "0.01", "0.01", "0.01" };

	public static readonly string[] TransectDefaults = TransectRoughnessDefaults;

	/// <summary>Infiltration defaults (nine values) in US units.</summary>
	public static readonly string[] InfiltrationDefaultsUS = new string[9] { "3.0", "0.5", "4", "7", "0", "3.5", "0.5", "0.26", "75" };

	/// <summary>Infiltration defaults (nine values) in SI units.</summary>
	public static readonly string[] InfiltrationDefaultsSI = new string[9] { "76.2", "12.7", "4", "7", "0", "88.9", "12.7", "0.26", "75" };

	public static readonly string[] DefaultInfilData = InfiltrationDefaultsUS;

	/// <summary>Groundwater defaults of a subcatchment (GWData).</summary>
	public static readonly string[] DefaultGWData = new string[13] { "", "", "0", "0", "0", "0", "0", "0", "0", "*", "*", "*", "*" };

	/// <summary>Snow pack defaults of one surface in US units.</summary>
	public static readonly string[] SnowSurfaceDefaultsUS = new string[7] { "0.001", "0.001", "32.0", "0.10", "0.00", "0.00", "0.0" };

	/// <summary>Snow pack defaults of one surface in SI units.</summary>
	public static readonly string[] SnowSurfaceDefaultsSI = new string[7] { "0.025", "0.025", "0.0", "0.10", "0.00", "0.00", "0.0" };

	/// <summary>Snow removal defaults of a snow pack.</summary>
	public static readonly string[] SnowRemovalDefaults = new string[7] { "1.0", "0.0", "0.0", "0.0", "0.0", "0.0", "" };

	/// <summary>Default values written into the node inflow fields, index for index with GetNodeInflowFields.</summary>
	public static readonly string[] InflowDefaults = new string[11] { "0", "", "", "1.0", "0", "", "", "", "", "", "0" };

	/// <summary>Infiltration defaults of the storage seepage fields: suction head, conductivity, initial deficit.</summary>
	public static readonly string[] DefaultValuesUs = new string[3] { "3.0", "0.5", "0.26" };

	public static readonly string[] DefaultValuesSI = new string[3] { "76.2", "12.7", "0.26" };

	/// <summary>Where DefaultValuesUs and DefaultValuesSI sit in the infiltration data.</summary>
	public static readonly int[] DefaultValueIndices = new int[3] { 0, 1, 2 };

	/// <summary>Subcatchment fields that take part in the find and replace of model fields.</summary>
	public static readonly int[] ReplaceableSubcatchFields = new int[] { 5, 6, 7, 8, 9, 10, 11, 12, 13, 14, 15, 16, 17, 18, 22 };

	/// <summary>Node inflow fields that take part in the find and replace of model fields.</summary>
	public static readonly int[] ReplaceableInflowFields = new int[] { 0, 3, 4, 10 };

	public static string CubedSymbol()
	{
		return "\u00b3";
	}

	public static string SquaredSymbol()
	{
		return "\u00b2";
	}

	public static string CubicMetersPerSecond()
	{
		return "m" + CubedSymbol() + "/s";
	}

	/// <summary>Label of the SI flow unit in cubic metres per second.</summary>
	public static string GetCubicMetersPerSecondLabel()
	{
		return CubicMetersPerSecond();
	}

	public static string AreaUnitFeet()
	{
		return "ft" + SquaredSymbol();
	}

	public static string AreaUnitMeters()
	{
		return "m" + SquaredSymbol();
	}
}
