/// <summary>
/// The kind of a data file that the program opens (FileType.Format): model results, time series
/// files of the various sources and formats, linked series. Some callers still use the positional
/// names const_N; those are given below for the positions the callers show.
/// </summary>
public enum FileFormat
{
	/// <summary>Scenario results (.tsb beside a model).</summary>
	FileScenario,
	/// <summary>Rainfall/runoff model results.</summary>
	FileRainfallRunoffModel,
	/// <summary>A time series file of the program (.tsb).</summary>
	FileTimeseries,
	FileTimeseriesData,
	FileSwmmTimeseries,
	/// <summary>A time series link file (.tsl).</summary>
	FileTSL,
	FileDataBase,
	FileEXCEL,
	FileXML,
	FileDssData,
	FileDscData,
	FileWaterdata,
	FileRiversData,
	/// <summary>EPANET results.</summary>
	FileEPANET,
	/// <summary>SWMM 5 results.</summary>
	FileSWMM5,
	FileSwmmInput,
	FileRptCreatedByPCSWMM,
	FileWaterdataWebCloud,
	FileLid,
	FileNcdcFixed,
	FileNcdcSpaced,
	FileNcdcComma,
	FileNCDCLegacyHourly,
	FileNCDCHPD,
	FileNCDC15M,
	FileFreeFormat,
	FileSwmol,
	FileUnknown,

	// Other names of the same kinds.
	Unknown = FileUnknown,
	Undefined = FileUnknown,
	TimeseriesLink = FileTSL,
	TimeSeriesLink = FileTSL,
	TimeSeries = FileTimeseries,
	Database = FileDataBase,
	DSS = FileDssData,
	Epanet2 = FileEPANET,
	Swmm5 = FileSWMM5,
	Report = FileRptCreatedByPCSWMM,
	const_0 = FileScenario,
	const_1 = FileRainfallRunoffModel,
	const_2 = FileTimeseries,
	const_3 = FileTimeseriesData,
	const_5 = FileTSL,
	const_13 = FileEPANET,
	const_14 = FileSWMM5,
	const_16 = FileRptCreatedByPCSWMM,
	Tsb = FileTimeseries,
	// Names some callers use, by what the callers do with them.
	/// <summary>The model's own results, first of the chart's file nodes.</summary>
	Value12 = FileSWMM5,
	ScenarioOutput = FileScenario,
	/// <summary>Series of the model's time series table, read stepwise.</summary>
	Table = FileSwmmTimeseries,
	/// <summary>The files whose series share one time array.</summary>
	Encoding = FileScenario,
	Byte = FileRainfallRunoffModel,
	/// <summary>Daily values imported through the DSS reader.</summary>
	DAILY = FileDssData,
	Events = FileDataBase
}
