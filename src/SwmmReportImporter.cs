/*
 * Reads a SWMM text report, parses its summary tables into per-object records keyed by object
 * name, and writes those values into the attribute fields of the map's vector layers. ImportReport
 * walks the file line by line. It recognises section titles framed by asterisk lines and skips
 * dashed header blocks, then splits each data row into tokens and sends it through
 * ParseSectionLine to a parser that fills the matching record. Static, lazily built field
 * definitions, labels and unit tables describe the result columns, and ResetCaches clears them so
 * they are rebuilt. After parsing, ApplyResults visits every layer and copies record values into
 * each shape, or zeros for objects the report does not list. Parse problems collect in warnings,
 * with full detail kept only for the first MaxReportedErrors.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Windows.Forms;
using TatukGIS.NDK;
using PCSWMM.LyrProp;

/// <summary>
/// One instance holds the results of one import: the record dictionaries, the pollutant column map
/// and the parser's cursor state (tokens, currentSection, currentLine, lineNumber) that all the
/// Parse and Get methods share.
/// </summary>
public class SwmmReportImporter {
	/// <summary>
	/// Cached header text. Null means not built yet; ResetCaches sets it back to null so the next
	/// getter rebuilds it from Localizer2.
	/// </summary>
	private static string headerPrefix;

	private static string header51013;

	private static string header51015;

	private static string header521;

	/// <summary>
	/// Character widths used by SplitFixedWidth when a Node Depth row cannot be split on spaces.
	/// They add up to 71, and any text past that becomes one extra trailing token.
	/// </summary>
	private static readonly int[] NodeDepthWidths;

	/// <summary>
	/// Widths for Node Inflow rows. SplitFixedWidth also compares this array by reference to enable
	/// its split of run-together numbers, so pass this exact instance.
	/// </summary>
	private static readonly int[] NodeInflowWidths;

	/// <summary>
	/// Link type keywords are compared, ignoring case and trimming, with the second token of a Link
	/// Flow row to choose how many value columns ParseLinkFlow copies.
	/// </summary>
	internal const string ConduitKeyword = "CONDUIT";

	internal const string ChannelKeyword = "CHANNEL";

	private const string PumpKeyword = "PUMP";

	private const string OrificeKeyword = "ORIFICE";

	private const string WeirKeyword = "WEIR";

	private const string DummyKeyword = "DUMMY";

	/// <summary>
	/// Format of the time-of-maximum strings that ParseNodeDepth and ParseLinkFlow store in Values;
	/// the unit tables mark these columns with "M/D/Y".
	/// </summary>
	private const string DateTimeFormat = "MM/dd/yyyy HH:mm tt";

	/// <summary>
	/// Size of NodeRecord.Values. Slots 0–4 come from Node Depth, 5–9 from Node Inflow, 10–12 from
	/// Node Surcharge and 13–16 from Node Flooding rows.
	/// </summary>
	private const int NodeValueCount = 17;

	private const int OutfallValueCount = 4;

	private const int LinkValueCount = 7;

	private const int ConduitSurchargeCount = 5;

	private const int FlowClassCount = 6;

	private const int RegimeCount = 9;

	private const int PumpValueCount = 9;

	/// <summary>
	/// AddError stores detailed text only for the first 100 errors, and ImportReport adds one
	/// summary line for the rest. The same value also sets how often the progress bar steps.
	/// </summary>
	private const int MaxReportedErrors = 100;

	/// <summary>
	/// Plain numeric aliases used as array positions and counts. Index15 is also the Analysis
	/// Options section number and the error kind AddError uses for unreadable elapsed times.
	/// </summary>
	private const int Index0 = 0;

	private const int Index1 = 1;

	private const int Index2 = 2;

	private const int Index3 = 3;

	private const int Index4 = 4;

	private const int Index5 = 5;

	private const int Index6 = 6;

	private const int Index7 = 7;

	private const int Index8 = 8;

	private const int Index9 = 9;

	private const int Index10 = 10;

	private const int Index11 = 11;

	private const int Index12 = 12;

	private const int Index13 = 13;

	private const int Index14 = 14;

	private const int Index15 = 15;

	/// <summary>
	/// A title's position in this array is the section number held in currentSection and switched
	/// on in ParseSectionLine, so reordering it changes which parser handles a table. Titles are
	/// matched ignoring case after trimming.
	/// </summary>
	public static readonly string[] ReportSectionTitles;

	/// <summary>
	/// Positions in the four-column flow frequency set built by BuildFlowFrequencyDefinitions, also
	/// used as positions in OutfallRecord.Values.
	/// </summary>
	internal const int FlowFrequencyIndex = 0;

	internal const int AverageFlowIndex = 1;

	internal const int MaximumFlowIndex = 2;

	internal const int TotalFlowIndex = 3;

	/// <summary>
	/// Null until the first GetRunoff* call; each builder fills its column, label and unit arrays
	/// together.
	/// </summary>
	private static FieldCatalog.FieldDefinition[] flowFrequencyColumns;

	private static string[] flowFrequencyLabels;

	private static string[,] flowFrequencyUnits;

	/// <summary>
	/// Layer field that receives the time of maximum flow. It is column 1 of every link-flow column
	/// set and is stored as read-only text, 28 characters wide in the conduit set and 20 in the
	/// others.
	/// </summary>
	public const string TimeMaxFlowField = "TimeMaxFlow";

	/// <summary>
	/// Positions in the conduit column set, which match the LinkRecord.Values slots that
	/// ParseLinkFlow fills.
	/// </summary>
	private const int ConduitTimeMaxFlowIndex = 1;

	internal const int ConduitMaxFlowIndex = 0;

	internal const int ConduitMaxVelocityIndex = 2;

	internal const int ConduitCapFlowIndex = 3;

	internal const int ConduitCapDepthIndex = 4;

	internal const int ConduitMaxVolumeIndex = 5;

	private static FieldCatalog.FieldDefinition[] conduitColumns;

	private static string[] conduitLabels;

	private static string[,] conduitUnits;

	internal const int PumpMaxFlowIndex = 0;

	internal const int PumpCapFlowIndex = 2;

	private static FieldCatalog.FieldDefinition[] pumpFlowColumns;

	private static string[] pumpFlowLabels;

	/// <summary>
	/// Unit rows parallel the columns of the matching set, with two unit strings per column. Row 1
	/// is the time column and is marked "M/D/Y" in both.
	/// </summary>
	public static readonly string[,] PumpFlowUnits;

	internal const int OrificeMaxFlowIndex = 0;

	internal const int OrificeCapDepthIndex = 2;

	private static FieldCatalog.FieldDefinition[] orificeColumns;

	private static string[] orificeLabels;

	public static readonly string[,] OrificeUnits;

	private static FieldCatalog.FieldDefinition[] weirColumns;

	internal const int WeirMaxFlowIndex = 0;

	internal const int WeirCapDepthIndex = 2;

	private static string[] weirLabels;

	public static readonly string[,] WeirUnits;

	private static FieldCatalog.FieldDefinition[] outletColumns;

	internal const int OutletMaxFlowIndex = 0;

	private static string[] outletLabels;

	public static readonly string[,] OutletUnits;

	/// <summary>
	/// Five hour-count columns whose order matches ConduitRecord.Values as filled from Conduit
	/// Surcharge rows. ApplyLinkLayer writes them by ShortName.
	/// </summary>
	private static FieldCatalog.FieldDefinition[] surchargeColumns;

	private const int SurchargeFullBothIndex = 0;

	public const int SurchargeFullUpIndex = 1;

	public const int SurchargeFullDownIndex = 2;

	private const int SurchargeAboveNormalIndex = 3;

	public const int SurchargeLimitedIndex = 4;

	private static string[] surchargeLabels;

	public static readonly string[,] SurchargeUnits;

	/// <summary>
	/// Positions in PumpRecord.Values and in the nine pumping columns. ParsePumping fills a
	/// different subset depending on the engine version.
	/// </summary>
	private const int PumpPercentOnIndex = 0;

	public const int PumpStartUpsIndex = 1;

	public const int PumpMinFlowIndex = 2;

	public const int PumpAvgFlowIndex = 3;

	private const int PumpTotalVolumeIndex = 4;

	private const int PumpPowerUsageIndex = 5;

	public const int PumpCurveLowIndex = 6;

	public const int PumpCurveHighIndex = 7;

	public const int PumpOffCurveIndex = 8;

	private static FieldCatalog.FieldDefinition[] pumpingColumns;

	private static string[] pumpingLabels;

	private static string[,] pumpingUnits;

	/// <summary>
	/// The record dictionaries use invariant, case-insensitive keys taken from each row's first
	/// token. The Apply methods look them up by shape name, so "J1" and "j1" reach the same record.
	/// </summary>
	public Dictionary<string, SubcatchmentRecord> subcatchmentRecords;

	public Dictionary<string, NodeRecord> nodeRecords;

	public Dictionary<string, StorageRecord> storageRecords;

	public Dictionary<string, OutfallRecord> outfallRecords;

	public Dictionary<string, LinkRecord> linkRecords;

	public Dictionary<string, ConduitRecord> conduitRecords;

	public Dictionary<string, PumpRecord> pumpRecords;

	/// <summary>
	/// Built from the row that follows the dashed line closing the Outfall Loading table. It has no
	/// pollutant loading slots.
	/// </summary>
	public OutfallRecord systemOutfall;

	/// <summary>
	/// Holds the text from AddError and the layer-missing messages from ApplyLayer. ReportWarnings
	/// shows it, and ApplyResults clears it before applying.
	/// </summary>
	private List<string> warnings;

	/// <summary>
	/// Whitespace-split fields of the current row, shared by every parser and Get* lookup.
	/// SplitFixedWidth may replace it with a fixed-width split.
	/// </summary>
	private string[] tokens;

	/// <summary>
	/// Index into ReportSectionTitles, or -1 while outside a recognised table. In that case
	/// ImportReport ignores content rows.
	/// </summary>
	private int currentSection;

	/// <summary>
	/// Count of lines read so far, starting at 1 for the first line. It feeds error messages and
	/// the progress bar.
	/// </summary>
	private int lineNumber;

	private int errorCount;

	private string currentLine;

	private FormMain formMain;

	/// <summary>
	/// Maps each pollutant name to its column position in the washoff, outfall loading and link
	/// pollutant values. It comes either from the project's list 26 keys or from the report's
	/// header row.
	/// </summary>
	private Dictionary<string, int> pollutantIndexes;

	/// <summary>
	/// Set only by ReadRoutingTimeStep.
	/// </summary>
	internal double minimumTimeStep;

	internal double averageTimeStep;

	/// <summary>
	/// Base time for ParseElapsedTime. ImportReport sets it from the project's end date-time before
	/// reading.
	/// </summary>
	private DateTime startDate;

	/// <summary>
	/// Numeric engine version from SwmmVersions. Runoff, storage and pumping parsers compare it
	/// with fixed thresholds to choose column counts.
	/// </summary>
	internal double engineVersion;

	/// <summary>
	/// Decimals expected in flow values. It is 2 by default and 3 when Analysis Options reports MGD
	/// or CMS, and SplitFixedWidth uses it to cut numbers that ran together.
	/// </summary>
	private int flowDecimals;

	/// <summary>
	/// When true, a version mismatch still hides the current results but skips the dialog, and the
	/// import goes on.
	/// </summary>
	internal static bool SuppressVersionPrompt;

	/// <summary>
	/// Fills the fixed tables, then calls ResetCaches so all lazily built definitions start empty.
	/// </summary>
	static SwmmReportImporter() {
		NodeDepthWidths = new int[7] { 22, Index11, 9, 9, 9, 6, 5 };
		NodeInflowWidths = new int[9] { 22, Index10, 9, 9, 6, 7, Index12, Index12, Index12 };
		ReportSectionTitles = new string[16]
		{
			"Subcatchment Runoff Summary",
			"Subcatchment Washoff Summary",
			"Node Depth Summary",
			"Node InFlow Summary",
			"Node Surcharge Summary",
			"Node Flooding Summary",
			"Storage Volume Summary",
			"Outfall Loading Summary",
			"Link Flow Summary",
			"Flow Classification Summary",
			"Conduit Surcharge Summary",
			"Pumping Summary",
			"Link Pollutant Load Summary",
			"Groundwater Summary",
			"Street Flow Summary",
			"Analysis Options"
		};
		PumpFlowUnits = new string[3, 2]
		{
			{ "", "" },
			{ "M/D/Y", "M/D/Y" },
			{ "", "" }
		};
		OrificeUnits = new string[3, 2]
		{
			{ "", "" },
			{ "M/D/Y", "M/D/Y" },
			{ "", "" }
		};
		WeirUnits = new string[3, 2]
		{
			{ "", "" },
			{ "M/D/Y", "M/D/Y" },
			{ "", "" }
		};
		OutletUnits = new string[2, 2]
		{
			{ "", "" },
			{ "M/D/Y", "M/D/Y" }
		};
		SurchargeUnits = new string[5, 2]
		{
			{ "", "" },
			{ "", "" },
			{ "", "" },
			{ "", "" },
			{ "", "" }
		};
		ResetCaches();
	}

	/// <summary>
	/// Sets every lazily built definition, label, unit table and header here to null, and resets
	/// the helper formats' caches. The next getter call then rebuilds them through Localizer2.
	/// </summary>
	public static void ResetCaches() {
		StorageReportFormat.ResetCache();
		FlowRegimeFields.Reset();
		GroundwaterFields.Reset();
		HydraulicFields.Reset();
		SpreadFields.Reset();
		flowFrequencyColumns = null;
		flowFrequencyLabels = null;
		flowFrequencyUnits = null;
		conduitColumns = null;
		conduitLabels = null;
		conduitUnits = null;
		pumpFlowColumns = null;
		pumpFlowLabels = null;
		orificeColumns = null;
		orificeLabels = null;
		weirColumns = null;
		weirLabels = null;
		outletColumns = null;
		outletLabels = null;
		surchargeColumns = null;
		surchargeLabels = null;
		pumpingColumns = null;
		pumpingLabels = null;
		pumpingUnits = null;
		LayerAreaCalculator.InitializeTags();
		RunoffReportFormat.ResetCache();
		PcswmmResultUpdater.ResetCache();
		headerPrefix = null;
		header51013 = null;
		header51015 = null;
		header521 = null;
	}

	/// <summary>
	/// Built once with a leading CRLF and cached until ResetCaches.
	/// </summary>
	public static string GetHeaderPrefix() {
		if (headerPrefix == null) {
			headerPrefix = "\r\n" + Localizer2.GetLocalizedString("1237");
		}
		return headerPrefix;
	}

	/// <summary>
	/// Inserts the version string into one localized format string, with a leading CRLF. The other
	/// two version headers work the same way.
	/// </summary>
	public static string GetSwmm5101Header() {
		if (header51013 == null) {
			header51013 = "\r\n" + string.Format(Localizer2.GetLocalizedString("9975"), "SWMM5.1.013");
		}
		return header51013;
	}

	public static string GetSwmm5103Header() {
		if (header51015 == null) {
			header51015 = "\r\n" + string.Format(Localizer2.GetLocalizedString("9975"), "SWMM5.1.015");
		}
		return header51015;
	}

	public static string GetSwmm52Header() {
		if (header521 == null) {
			header521 = "\r\n" + string.Format(Localizer2.GetLocalizedString("9975"), "SWMM5.2.1");
		}
		return header521;
	}

	/// <summary>
	/// The three GetRunoff* getters share one builder, so the first call fills all three arrays at
	/// once.
	/// </summary>
	public static FieldCatalog.FieldDefinition[] GetRunoffColumns() {
		if (flowFrequencyColumns == null) {
			BuildFlowFrequencyDefinitions();
		}
		return flowFrequencyColumns;
	}

	public static string[] GetRunoffLabels() {
		if (flowFrequencyLabels == null) {
			BuildFlowFrequencyDefinitions();
		}
		return flowFrequencyLabels;
	}

	public static string[,] GetRunoffUnits() {
		if (flowFrequencyUnits == null) {
			BuildFlowFrequencyDefinitions();
		}
		return flowFrequencyUnits;
	}

	/// <summary>
	/// Column order follows FlowFrequencyIndex through TotalFlowIndex. Only the total-flow row gets
	/// localized unit strings.
	/// </summary>
	private static void BuildFlowFrequencyDefinitions() {
		flowFrequencyColumns = new FieldCatalog.FieldDefinition[4]
		{
			new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedString("3495"), "FlowFreq"),
			new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedString("3496"), "AvgFlow"),
			new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedString("1868"), "MaxFlow"),
			new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedString("1871"), "TotalFlow")
		};
		flowFrequencyLabels = new string[4]
		{
			Localizer2.GetLocalizedString("3497"),
			Localizer2.GetLocalizedString("3498"),
			Localizer2.GetLocalizedString("3499"),
			Localizer2.GetLocalizedString("3500")
		};
		flowFrequencyUnits = new string[4, 2]
		{
			{ "", "" },
			{ "", "" },
			{ "", "" },
			{ Localizer2.GetLocalizedString("1614"), Localizer2.GetLocalizedString("1615") }
		};
	}

	/// <summary>
	/// Returns conduitColumns. GetColumnsForSection uses this set for any layer index other than
	/// 6–9.
	/// </summary>
	public static FieldCatalog.FieldDefinition[] GetNodeInflowColumns() {
		if (conduitColumns == null) {
			BuildConduitDefinitions();
		}
		return conduitColumns;
	}

	public static string[] GetNodeInflowLabels() {
		if (conduitLabels == null) {
			BuildConduitDefinitions();
		}
		return conduitLabels;
	}

	public static string[,] GetNodeInflowUnits() {
		if (conduitUnits == null) {
			BuildConduitDefinitions();
		}
		return conduitUnits;
	}

	/// <summary>
	/// Six columns whose order matches LinkRecord.Values slots 0–5. Slot 1 is the text time field,
	/// 28 wide, and slot 2 is a read-only float stored under a separate layer field name.
	/// </summary>
	private static void BuildConduitDefinitions() {
		conduitColumns = new FieldCatalog.FieldDefinition[6]
		{
			new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedString("3501"), "MaxFlow"),
			new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedString("3502"), "TimeMaxFlw", TimeMaxFlowField, FieldCatalog.TEditStyle.esReadOnly, TGIS_FieldType.String, 28),
			new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedString("3503"), "MaxVelocit", "MaxVelocity", FieldCatalog.TEditStyle.esReadOnly, TGIS_FieldType.Float),
			new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedString("3504"), "CapFlow"),
			new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedString("3505"), "CapDepth"),
			new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedString("1829"), "MaxVolume")
		};
		conduitLabels = new string[6]
		{
			Localizer2.GetLocalizedString("3507"),
			Localizer2.GetLocalizedString("3508"),
			Localizer2.GetLocalizedString("3509"),
			Localizer2.GetLocalizedString("3510"),
			Localizer2.GetLocalizedString("3511"),
			Localizer2.GetLocalizedString("8832")
		};
		// Unit rows parallel conduitColumns. The time row is "M/D/Y", and only velocity and volume
		// get localized unit pairs.
		conduitUnits = new string[6, 2]
		{
			{ "", "" },
			{ "M/D/Y", "M/D/Y" },
			{
				Localizer2.GetLocalizedString("1951"),
				Localizer2.GetLocalizedString("1950")
			},
			{ "", "" },
			{ "", "" },
			{
				Localizer2.GetLocalizedString("5343"),
				Localizer2.GetLocalizedString("5342")
			}
		};
	}

	/// <summary>
	/// Returns pumpFlowColumns. Its builder also fills the orifice arrays.
	/// </summary>
	public static FieldCatalog.FieldDefinition[] GetNodeSurchargeColumns() {
		if (pumpFlowColumns == null) {
			BuildPumpOrificeDefinitions();
		}
		return pumpFlowColumns;
	}

	public static string[] GetNodeSurchargeLabels() {
		if (pumpFlowLabels == null) {
			BuildPumpOrificeDefinitions();
		}
		return pumpFlowLabels;
	}

	public static FieldCatalog.FieldDefinition[] GetNodeFloodingColumns() {
		if (orificeColumns == null) {
			BuildPumpOrificeDefinitions();
		}
		return orificeColumns;
	}

	public static string[] GetNodeFloodingLabels() {
		if (orificeLabels == null) {
			BuildPumpOrificeDefinitions();
		}
		return orificeLabels;
	}

	/// <summary>
	/// Both three-column sets are maximum flow, time of maximum (20 wide), then a third column that
	/// lines up with LinkRecord.Values[2]. The pump set uses CapFlow and the orifice set uses
	/// CapDepth.
	/// </summary>
	private static void BuildPumpOrificeDefinitions() {
		pumpFlowColumns = new FieldCatalog.FieldDefinition[3]
		{
			new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedString("3501"), "MaxFlow"),
			new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedString("3502"), "TimeMaxFlw", TimeMaxFlowField, FieldCatalog.TEditStyle.esReadOnly, TGIS_FieldType.String, 20),
			new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedString("3504"), "CapFlow")
		};
		pumpFlowLabels = new string[3]
		{
			Localizer2.GetLocalizedString("3513"),
			Localizer2.GetLocalizedString("3514"),
			Localizer2.GetLocalizedString("3515")
		};
		orificeColumns = new FieldCatalog.FieldDefinition[3]
		{
			new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedString("3501"), "MaxFlow"),
			new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedString("3502"), "TimeMaxFlw", TimeMaxFlowField, FieldCatalog.TEditStyle.esReadOnly, TGIS_FieldType.String, 20),
			new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedString("3505"), "CapDepth")
		};
		orificeLabels = new string[3]
		{
			Localizer2.GetLocalizedString("3516"),
			Localizer2.GetLocalizedString("3517"),
			Localizer2.GetLocalizedString("3518")
		};
	}

	public static FieldCatalog.FieldDefinition[] GetOutfallColumns() {
		if (weirColumns == null) {
			BuildWeirOutletDefinitions();
		}
		return weirColumns;
	}

	public static string[] GetOutfallLabels() {
		if (weirLabels == null) {
			BuildWeirOutletDefinitions();
		}
		return weirLabels;
	}

	/// <summary>
	/// Fills the three-column weir set and the two-column outlet set (maximum flow and its time) in
	/// one call.
	/// </summary>
	private static void BuildWeirOutletDefinitions() {
		weirColumns = new FieldCatalog.FieldDefinition[3]
		{
			new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedString("3501"), "MaxFlow"),
			new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedString("3502"), "TimeMaxFlw", TimeMaxFlowField, FieldCatalog.TEditStyle.esReadOnly, TGIS_FieldType.String, 20),
			new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedString("3505"), "CapDepth")
		};
		weirLabels = new string[3]
		{
			Localizer2.GetLocalizedString("3519"),
			Localizer2.GetLocalizedString("3520"),
			Localizer2.GetLocalizedString("3521")
		};
		outletColumns = new FieldCatalog.FieldDefinition[2]
		{
			new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedString("3501"), "MaxFlow"),
			new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedString("3502"), "TimeMaxFlw", TimeMaxFlowField, FieldCatalog.TEditStyle.esReadOnly, TGIS_FieldType.String, 20)
		};
		outletLabels = new string[2]
		{
			Localizer2.GetLocalizedString("3522"),
			Localizer2.GetLocalizedString("3523")
		};
	}

	/// <summary>
	/// Returns the two-column outletColumns set built together with the weir set.
	/// </summary>
	public static FieldCatalog.FieldDefinition[] GetStorageColumns() {
		if (outletColumns == null) {
			BuildWeirOutletDefinitions();
		}
		return outletColumns;
	}

	public static string[] GetStorageLabels() {
		if (outletLabels == null) {
			BuildWeirOutletDefinitions();
		}
		return outletLabels;
	}

	/// <summary>
	/// Returns the five surcharge-hour columns.
	/// </summary>
	public static FieldCatalog.FieldDefinition[] GetLinkFlowColumns() {
		if (surchargeColumns == null) {
			BuildSurchargeDefinitions();
		}
		return surchargeColumns;
	}

	public static string[] GetLinkFlowLabels() {
		if (surchargeLabels == null) {
			BuildSurchargeDefinitions();
		}
		return surchargeLabels;
	}

	/// <summary>
	/// Some definitions give a short name and a separate layer field name. ApplyLinkLayer writes
	/// these fields by ShortName, while the field checks use GetLayerFieldName.
	/// </summary>
	private static void BuildSurchargeDefinitions() {
		surchargeColumns = new FieldCatalog.FieldDefinition[5]
		{
			new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedString("3524"), "FullBoth", "HrsFullBoth", FieldCatalog.TEditStyle.esReadOnly, TGIS_FieldType.Float),
			new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedString("3525"), "HrsFullUp"),
			new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedString("3526"), "FullDown", "HrsFullDown", FieldCatalog.TEditStyle.esReadOnly, TGIS_FieldType.Float),
			new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedString("3527"), "FullNormal", "HrsAbNormal", FieldCatalog.TEditStyle.esReadOnly, TGIS_FieldType.Float),
			new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedString("3528"), "HrsLimited")
		};
		surchargeLabels = new string[5]
		{
			Localizer2.GetLocalizedString("3529"),
			Localizer2.GetLocalizedString("3530"),
			Localizer2.GetLocalizedString("3531"),
			Localizer2.GetLocalizedString("3532"),
			Localizer2.GetLocalizedString("3533")
		};
	}

	public static FieldCatalog.FieldDefinition[] GetPumpColumns() {
		if (pumpingColumns == null) {
			BuildPumpingDefinitions();
		}
		return pumpingColumns;
	}

	public static string[] GetPumpLabels() {
		if (pumpingLabels == null) {
			BuildPumpingDefinitions();
		}
		return pumpingLabels;
	}

	public static string[,] GetPumpUnits() {
		if (pumpingUnits == null) {
			BuildPumpingDefinitions();
		}
		return pumpingUnits;
	}

	/// <summary>
	/// Nine columns in Pump*Index order. Only total volume, row 4, carries localized units.
	/// </summary>
	private static void BuildPumpingDefinitions() {
		pumpingColumns = new FieldCatalog.FieldDefinition[9]
		{
			new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedString("3534"), "PercentPmp", "PercentPump", FieldCatalog.TEditStyle.esReadOnly, TGIS_FieldType.Float),
			new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedString("3535"), "NumStartUp", "NumStartUps", FieldCatalog.TEditStyle.esReadOnly, TGIS_FieldType.Float),
			new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedString("1869"), "MinFlow"),
			new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedString("3496"), "AvgFlow"),
			new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedString("3536"), "TotalVolum", "TotalVolume", FieldCatalog.TEditStyle.esReadOnly, TGIS_FieldType.Float),
			new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedString("3537"), "PowerUsage"),
			new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedString("3538"), "PcntCurveL"),
			new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedString("3539"), "PcntCurveH"),
			new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedString("3540"), "PcntCurve")
		};
		pumpingLabels = new string[9]
		{
			Localizer2.GetLocalizedString("3541"),
			Localizer2.GetLocalizedString("3542"),
			Localizer2.GetLocalizedString("3543"),
			Localizer2.GetLocalizedString("3544"),
			Localizer2.GetLocalizedString("3545"),
			Localizer2.GetLocalizedString("3546"),
			Localizer2.GetLocalizedString("3547"),
			Localizer2.GetLocalizedString("3548"),
			Localizer2.GetLocalizedString("3549")
		};
		pumpingUnits = new string[9, 2]
		{
			{ "", "" },
			{ "", "" },
			{ "", "" },
			{ "", "" },
			{
				Localizer2.GetLocalizedString("1614"),
				Localizer2.GetLocalizedString("1615")
			},
			{ "", "" },
			{ "", "" },
			{ "", "" },
			{ "", "" }
		};
	}

	/// <summary>
	/// Creates empty dictionaries with InvariantCultureIgnoreCase so report names and shape names
	/// match regardless of case.
	/// </summary>
	public SwmmReportImporter(FormMain mainForm) {
		formMain = mainForm;
		subcatchmentRecords = new Dictionary<string, SubcatchmentRecord>(StringComparer.InvariantCultureIgnoreCase);
		nodeRecords = new Dictionary<string, NodeRecord>(StringComparer.InvariantCultureIgnoreCase);
		storageRecords = new Dictionary<string, StorageRecord>(StringComparer.InvariantCultureIgnoreCase);
		outfallRecords = new Dictionary<string, OutfallRecord>(StringComparer.InvariantCultureIgnoreCase);
		linkRecords = new Dictionary<string, LinkRecord>(StringComparer.InvariantCultureIgnoreCase);
		conduitRecords = new Dictionary<string, ConduitRecord>(StringComparer.InvariantCultureIgnoreCase);
		pumpRecords = new Dictionary<string, PumpRecord>(StringComparer.InvariantCultureIgnoreCase);
		pollutantIndexes = new Dictionary<string, int>(StringComparer.InvariantCultureIgnoreCase);
		warnings = new List<string>();
	}

	/// <summary>
	/// Returns false at the first missing layer or missing result field, and true only when every
	/// layer checked has all of them. Along the way it renames the field "MaxVolPnded" to
	/// "MaxPonded" in layers 1–4, keeping width and decimals, when only the old name exists. The
	/// rename runs before the hydraulic check so the renamed field passes.
	/// </summary>
	public bool HasResultFields() {
		string oldFieldName = "MaxVolPnded";
		string newFieldName = "MaxPonded";
		TGIS_LayerVector layer = (TGIS_LayerVector)formMain.tgis_ViewerWnd_0.Get(AppConstants.ObjectTypeNames[0]);
		if (!LayerHasFields(layer, RunoffReportFormat.GetFieldDefinitions())) {
			return false;
		}
		if (!LayerHasFields(layer, GroundwaterFields.GetDefinitions())) {
			return false;
		}
		// Layers 1–4 each need the hydraulic fields; layer 4 and layer 2 get extra checks below.
		for (int i = 1; i <= 4; i++) {
			layer = (TGIS_LayerVector)formMain.tgis_ViewerWnd_0.Get(AppConstants.ObjectTypeNames[i]);
			int fieldIndex = layer.FindFieldInternal(oldFieldName);
			if (fieldIndex >= 0) {
				TGIS_FieldInfo fieldInfo = layer.FieldInfo(fieldIndex);
				fieldIndex = layer.FindFieldInternal(newFieldName);
				if (fieldIndex < 0) {
					layer.RenameField(oldFieldName, newFieldName, fieldInfo.Width, fieldInfo.Decimal);
				}
			}
			if (!LayerHasFields(layer, HydraulicFields.GetDefinitions())) {
				return false;
			}
		}
		layer = (TGIS_LayerVector)formMain.tgis_ViewerWnd_0.Get(AppConstants.ObjectTypeNames[4]);
		if (!LayerHasFields(layer, StorageReportFormat.GetFieldDefinitions())) {
			return false;
		}
		layer = (TGIS_LayerVector)formMain.tgis_ViewerWnd_0.Get(AppConstants.ObjectTypeNames[2]);
		if (!LayerHasFields(layer, GetRunoffColumns())) {
			return false;
		}
		// Layers 5–9 each need the link column set that GetColumnsForSection picks for their
		// index.
		for (int i = 5; i <= 9; i++) {
			layer = (TGIS_LayerVector)formMain.tgis_ViewerWnd_0.Get(AppConstants.ObjectTypeNames[i]);
			if (!LayerHasFields(layer, GetColumnsForSection(i))) {
				return false;
			}
		}
		layer = (TGIS_LayerVector)formMain.tgis_ViewerWnd_0.Get(AppConstants.ObjectTypeNames[5]);
		if (!LayerHasFields(layer, GetLinkFlowColumns()) || !LayerHasFields(layer, FlowRegimeFields.GetDefinitions()) || !LayerHasFields(layer, SpreadFields.GetDefinitions())) {
			return false;
		}
		layer = (TGIS_LayerVector)formMain.tgis_ViewerWnd_0.Get(AppConstants.ObjectTypeNames[6]);
		if (!LayerHasFields(layer, GetPumpColumns())) {
			return false;
		}
		return true;
	}

	/// <summary>
	/// A null layer counts as missing. Definitions with an empty layer field name are skipped, so
	/// they never fail the check.
	/// </summary>
	private bool LayerHasFields(TGIS_LayerVector layer, FieldCatalog.FieldDefinition[] definitions) {
		if (layer == null) {
			return false;
		}
		// Name-to-index map built once so each definition is a dictionary lookup.
		Dictionary<string, int> fieldIndexes = LayerUtils.GetFieldIndexMap(layer);
		for (int i = 0; i < definitions.Length; i++) {
			string fieldName = definitions[i].GetLayerFieldName();
			if (!string.IsNullOrEmpty(fieldName) && !fieldIndexes.ContainsKey(fieldName)) {
				return false;
			}
		}
		return true;
	}

	/// <summary>
	/// Adds any missing result fields, following the same layer plan that HasResultFields checks.
	/// Layer 2 and layers 5–9 also get the definitions in formMain.gclass27_0.gclass38_1. Nothing
	/// is done under the EPANET engine.
	/// </summary>
	public void LoadLayerRecords() {
		if (formMain.IsEpanetEngine()) {
			return;
		}
		TGIS_LayerVector layer = (TGIS_LayerVector)formMain.tgis_ViewerWnd_0.Get(AppConstants.ObjectTypeNames[0]);
		formMain.LayerSynchronizer.AddRunoffResultFields(layer);
		for (int i = 1; i <= 4; i++) {
			layer = (TGIS_LayerVector)formMain.tgis_ViewerWnd_0.Get(AppConstants.ObjectTypeNames[i]);
			formMain.LayerSynchronizer.AddMissingFields(layer, HydraulicFields.GetDefinitions());
		}
		layer = (TGIS_LayerVector)formMain.tgis_ViewerWnd_0.Get(AppConstants.ObjectTypeNames[4]);
		formMain.LayerSynchronizer.AddMissingFields(layer, StorageReportFormat.GetFieldDefinitions());
		layer = (TGIS_LayerVector)formMain.tgis_ViewerWnd_0.Get(AppConstants.ObjectTypeNames[2]);
		formMain.LayerSynchronizer.AddMissingFields(layer, GetRunoffColumns());
		formMain.LayerSynchronizer.AddMissingFields(layer, formMain.gclass27_0.gclass38_1);
		for (int i = 5; i <= 9; i++) {
			layer = (TGIS_LayerVector)formMain.tgis_ViewerWnd_0.Get(AppConstants.ObjectTypeNames[i]);
			formMain.LayerSynchronizer.AddMissingFields(layer, GetColumnsForSection(i));
			formMain.LayerSynchronizer.AddMissingFields(layer, formMain.gclass27_0.gclass38_1);
		}
		layer = (TGIS_LayerVector)formMain.tgis_ViewerWnd_0.Get(AppConstants.ObjectTypeNames[5]);
		formMain.LayerSynchronizer.AddMissingFields(layer, GetLinkFlowColumns());
		formMain.LayerSynchronizer.AddMissingFields(layer, FlowRegimeFields.GetDefinitions());
		formMain.LayerSynchronizer.AddMissingFields(layer, SpreadFields.GetDefinitions());
		layer = (TGIS_LayerVector)formMain.tgis_ViewerWnd_0.Get(AppConstants.ObjectTypeNames[6]);
		formMain.LayerSynchronizer.AddMissingFields(layer, GetPumpColumns());
	}

	/// <summary>
	/// Reads only the first two lines and returns the text after the first space inside the
	/// parentheses, minus the last character. versionText receives the whole parenthesised text.
	/// For a second line "… MODEL (Build 5.1.015)", versionText is "Build 5.1.015" and the result
	/// is "5.1.015". It returns null if the file is missing, the title does not match, there is no
	/// '(' after position 0, or anything throws.
	/// </summary>
	public static string ReadReportVersionLine(string reportPath, out string versionText) {
		versionText = null;
		string result = null;
		FileStream fileStream = null;
		StreamReader streamReader = null;
		string epaTitle = "EPA STORM WATER MANAGEMENT MODEL";
		string openTitle = "OPEN STORM WATER MANAGEMENT MODEL";
		try {
			if (File.Exists(reportPath)) {
				fileStream = new FileStream(reportPath, FileMode.Open, FileAccess.Read, FileShare.Read);
				streamReader = AppHelpers.CreateStreamReader(fileStream);
				string line = streamReader.ReadLine();
				line = streamReader.ReadLine();
				if (line != null) {
					line = line.Trim();
					// The title test runs on the trimmed line, so leading spaces do not matter.
					if (line.StartsWith(epaTitle) || line.StartsWith(openTitle)) {
						int position = line.IndexOf('(');
						if (position > 0) {
							line = line.Substring(position + 1).Trim();
							versionText = line.Substring(0, line.Length - 1);
							position = line.IndexOf(' ');
							line = line.Substring(position + 1);
							result = line.Substring(0, line.Length - 1);
						}
					}
				}
				streamReader.Close();
				fileStream.Close();
				streamReader = null;
				fileStream = null;
			}
		} catch (Exception ex) {
			Console.Write(ex.ToString());
			if (streamReader != null) {
				streamReader.Close();
			}
			if (fileStream != null) {
				fileStream.Close();
			}
			result = null;
		}
		return result;
	}

	/// <summary>
	/// First assumes the report columns follow the order of the project's list 26 keys. It rebuilds
	/// the expected header (22 spaces, then each name right-aligned in 14 characters) and keeps
	/// that mapping if the header matches exactly. Otherwise each distinct header token maps to its
	/// position, with the first occurrence winning: "  TSS  TP" gives TSS→0, TP→1.
	/// </summary>
	private void ReadWashoffHeader(string headerLine) {
		pollutantIndexes.Clear();
		int num = 0;
		string text = "                      ";
		foreach (string key in formMain.GetProject().Lists[26].Keys) {
			pollutantIndexes.Add(key, num);
			num++;
			text += $"{key,14}";
		}
		if (text == headerLine) {
			return;
		}
		char[] separators = new char[1] { ' ' };
		tokens = headerLine.Split(separators, StringSplitOptions.RemoveEmptyEntries);
		pollutantIndexes.Clear();
		for (int i = 0; i < tokens.Length; i++) {
			if (!pollutantIndexes.ContainsKey(tokens[i])) {
				pollutantIndexes.Add(tokens[i], i);
			}
		}
	}

	/// <summary>
	/// Works like ReadWashoffHeader, but the expected header starts with four column headings. The
	/// fallback therefore skips the first four tokens and subtracts 4, so token index 4 maps to
	/// pollutant position 0.
	/// </summary>
	private void ReadOutfallLoadingHeader(string headerLine) {
		int num = 0;
		string text = "                        Freq.      Flow      Flow      Volume";
		pollutantIndexes.Clear();
		foreach (string key in formMain.GetProject().Lists[26].Keys) {
			pollutantIndexes.Add(key, num);
			num++;
			text += $"{key,14}";
		}
		if (text == headerLine) {
			return;
		}
		char[] separators = new char[1] { ' ' };
		tokens = headerLine.Split(separators, StringSplitOptions.RemoveEmptyEntries);
		pollutantIndexes.Clear();
		for (int i = 4; i < tokens.Length; i++) {
			if (!pollutantIndexes.ContainsKey(tokens[i])) {
				pollutantIndexes.Add(tokens[i], i - 4);
			}
		}
	}

	/// <summary>
	/// Reads the report and fills the record dictionaries, then optionally applies them to the
	/// layers. The main loop has two paths. A content line either turns out to be a section title,
	/// which positions the reader past that table's header block, or it is a data row parsed under
	/// the current section. A blank or marker line ends the current table. With quiet set, messages
	/// go to the run log instead of dialogs.
	/// </summary>
	public void ImportReport(string reportPath, bool applyResults, bool quiet) {
		// An empty version means the second line is not a recognised report title. The method then
		// returns without any message.
		string version = ReadReportVersionLine(reportPath, out string versionText);
		if (string.IsNullOrEmpty(version)) {
			return;
		}
		SwmmVersions.SwmmVersion swmmVersion = SwmmVersions.GetVersionOrNewest(version);
		engineVersion = SwmmVersions.GetNumber(swmmVersion);
		// Reset on every import; only ParseAnalysisOption raises it.
		flowDecimals = 2;
		if (applyResults) {
			string projectVersion = SwmmVersions.GetName(formMain.gclass1_0.tswmm_0);
			// The mismatch check applies only when the file is the project's own report path
			// (gclass1_0.string_111) and its version differs from the project's engine version.
			if (!AppHelpers.EqualsIgnoreCaseTrimmed(version, projectVersion) && AppHelpers.EqualsIgnoreCaseTrimmed(reportPath, formMain.gclass1_0.string_111)) {
				string message = string.Format(Localizer2.GetLocalizedString("9105"), projectVersion, version);
				if (quiet) {
					message = message.Replace("<br/>", "");
					formMain.GetRealtimeRunManager().AppendToRunLog(message);
					return;
				}
				// Current results are hidden even when the prompt is suppressed.
				formMain.gclass1_0.MarkCurrentResultsHidden();
				if (!SuppressVersionPrompt) {
					TaskDialog dialog = new TaskDialog(null);
					string optionText = Localizer2.GetLocalizedString("9106");
					dialog.AddButtonWithDetail(7, null, Localizer2.GetLocalizedString("243"), optionText);
					optionText = Localizer2.GetLocalizedString("9107");
					dialog.AddButtonWithDetail(8, null, Localizer2.GetLocalizedString("9108"), optionText);
					optionText = Localizer2.GetLocalizedString("9109");
					dialog.AddButtonWithDetail(9, null, Localizer2.GetLocalizedString("492"), optionText);
					dialog.ConfigureDialogWithDetails(FormMessage.DefaultCaption, null, message, default(Nevron.UI.WinForm.Controls.TaskDialogButtons), 0);
					// Choice 7 reapplies default values to all layers and stops. Choice 9
					// continues with this report. Any other result, such as 8 or closing the
					// dialog, stops without importing.
					int choice = dialog.ShowDialog();
					if (choice == 7) {
						ReapplyAllLayers();
						return;
					}
					if (choice != 9) {
						return;
					}
				}
			}
		}
		// Clears the listed dictionaries so objects absent from this report get default values
		// when applied.
		linkRecords.Clear();
		nodeRecords.Clear();
		storageRecords.Clear();
		subcatchmentRecords.Clear();
		outfallRecords.Clear();
		conduitRecords.Clear();
		// Elapsed times in the report are added to this base.
		startDate = formMain.GetProject().Options.GetEndDateTime();
		currentSection = 0;
		// Prefix tests: an asterisk line frames a section title, and a dashed line opens and
		// closes a table's column header block.
		string sectionMarker = "  **************";
		string headerMarker = "  --------------------";
		string moreErrorsText = Localizer2.GetLocalizedString("2753");
		FileStream fileStream = null;
		StreamReader streamReader = null;
		char[] separators = new char[1] { ' ' };
		try {
			AppHelpers.ShowWaitCursor();
			FileInfo fileInfo = new FileInfo(reportPath);
			// Progress steps are one per 100 bytes, and the bar advances every totalSteps/100
			// lines, at least 1. A 1,000,000-byte file gives 10,000 steps, stepped every 100
			// lines.
			int totalSteps = (int)(fileInfo.Length / 100);
			fileStream = new FileStream(reportPath, FileMode.Open, FileAccess.Read);
			streamReader = new StreamReader(fileStream, AppHelpers.DefaultEncoding());
			errorCount = 0;
			lineNumber = 0;
			formMain.SetProgressBar(Localizer2.GetLocalizedString("3552"), totalSteps);
			int counter = 0;
			int interval = totalSteps / MaxReportedErrors;
			if (interval <= 0) {
				interval = 1;
			}
			// Starting at -1 means rows before the first recognised title are ignored.
			currentSection = -1;
			string previousLine = null;
			currentLine = streamReader.ReadLine();
			lineNumber++;
			while (currentLine != null) {
				counter++;
				if (counter > interval) {
					counter = 0;
					formMain.Step(lineNumber);
				}
				// Content lines take this branch; blank and marker lines take the else branch,
				// which ends the current table.
				if (!string.IsNullOrWhiteSpace(currentLine) && !currentLine.StartsWith(sectionMarker) && !currentLine.StartsWith(headerMarker)) {
					// previousLine is null only at the first content line, so it seeds the
					// look-back.
					if (previousLine == null) {
						previousLine = currentLine;
					}
					string lastLine = previousLine;
					bool isSectionTitle = false;
					// If the line before was an asterisk line, this line may be a title. The
					// method reads one more line, and if that is also an asterisk line, the line
					// now held in previousLine is the title.
					if (lastLine.StartsWith(sectionMarker)) {
						previousLine = currentLine;
						currentLine = streamReader.ReadLine();
						lineNumber++;
						if (currentLine != null && currentLine.StartsWith(sectionMarker)) {
							isSectionTitle = true;
						}
					}
					if (isSectionTitle) {
						// FindSection sets currentSection to the title's index, or to -1 if the
						// title is unknown.
						FindSection(previousLine);
						// Analysis Options has no dashed header. The method skips the closing
						// asterisk line and keeps section 15, so the option rows that follow are
						// parsed as data.
						if (currentSection == Index15) {
							previousLine = string.Empty;
							currentLine = streamReader.ReadLine();
							lineNumber++;
							continue;
						}
						// Scans to the dashed line that opens the column header. If an asterisk
						// line comes first, the section has no table: it is reset to -1, and that
						// asterisk line is handled on the next pass.
						if (currentSection >= 0 && currentSection < ReportSectionTitles.Length) {
							bool reachedNextSection = false;
							currentLine = streamReader.ReadLine();
							lineNumber++;
							while (currentLine != null) {
								if (currentLine.StartsWith(headerMarker)) {
									break;
								}
								if (currentLine.StartsWith(sectionMarker)) {
									reachedNextSection = true;
									break;
								}
								previousLine = currentLine;
								currentLine = streamReader.ReadLine();
								lineNumber++;
							}
							if (reachedNextSection) {
								currentSection = -1;
								continue;
							}
							// For washoff, the line right after the opening dashed line is the
							// pollutant header row.
							if (currentSection == 1) {
								previousLine = currentLine;
								currentLine = streamReader.ReadLine();
								lineNumber++;
								ReadWashoffHeader(currentLine);
							} else if (currentSection == 7) {
								previousLine = streamReader.ReadLine();
								lineNumber++;
								currentLine = streamReader.ReadLine();
								lineNumber++;
								if (pollutantIndexes.Count == 0) {
									ReadOutfallLoadingHeader(currentLine);
								}
							}
							// Skips to the dashed line that closes the header block; the data rows
							// follow it.
							currentLine = streamReader.ReadLine();
							lineNumber++;
							while (currentLine != null && !currentLine.StartsWith(headerMarker)) {
								previousLine = currentLine;
								currentLine = streamReader.ReadLine();
								lineNumber++;
							}
						}
					} else if (currentSection >= 0) {
						// Splits on spaces and drops empty entries, so names containing spaces
						// shift the columns. Some parsers then fall back to fixed widths.
						tokens = currentLine.Split(separators, StringSplitOptions.RemoveEmptyEntries);
						ParseSectionLine();
					}
					// The look-ahead may have reached end of file.
					if (currentLine == null) {
						break;
					}
					previousLine = currentLine;
					currentLine = streamReader.ReadLine();
					lineNumber++;
				} else {
					// A dashed line here closes a table. After the runoff table, the line that
					// follows is skipped. After the outfall loading table, it is the system total
					// row.
					if (currentLine.StartsWith(headerMarker)) {
						if (currentSection == 0) {
							previousLine = currentLine;
							currentLine = streamReader.ReadLine();
							lineNumber++;
						} else if (currentSection == 7) {
							previousLine = currentLine;
							currentLine = streamReader.ReadLine();
							lineNumber++;
							tokens = currentLine.Split(separators, StringSplitOptions.RemoveEmptyEntries);
							ParseSystemOutfall();
						}
					}
					// Any blank or marker line ends the current table, including a blank line in
					// the middle of one.
					currentSection = -1;
					previousLine = currentLine;
					currentLine = streamReader.ReadLine();
					lineNumber++;
				}
			}
			// previousLine is the last line handled, from which the elapsed run time is taken.
			formMain.gclass1_0.gclass312_0.string_4 = FormRunConfirm.ExtractElapsedTime(previousLine);
			ProjectInfo.WriteStatistics(formMain.gclass1_0, false);
			streamReader.Close();
			streamReader = null;
			fileStream = null;
			formMain.GetProject()?.ConnectNetwork();
			// Nodes with no Node Surcharge row get Values[12] worked out from the shape's geometry
			// instead.
			foreach (NodeRecord node in nodeRecords.Values) {
				if (!node.IsUpdated) {
					node.RecalculateDepth();
				}
			}
			// Errors past the first 100 are reported only as a count, for example 130 errors add
			// "30" plus the localized suffix.
			if (errorCount > MaxReportedErrors) {
				warnings.Add(string.Empty + (errorCount - MaxReportedErrors) + moreErrorsText);
			}
		} catch (Exception ex) {
			// Errors are shown in a dialog and not rethrown. Reaching the close and ApplyResults
			// below therefore does not depend on the parse finishing.
			AppHelpers.ShowErrorDialog(ex, null);
		} finally {
			// Closing the reader also closes the underlying stream; the stream alone is closed
			// only if the reader was never created.
			if (streamReader != null) {
				streamReader.Close();
			} else if (fileStream != null) {
				fileStream.Close();
			}
			if (warnings.Count > 0) {
				ReportWarnings(quiet);
			}
			AppHelpers.ResetCursor();
		}
		formMain.CloseBar();
		// ApplyResults clears warnings, so the parse warnings must be reported first, which the
		// finally block above does.
		if (applyResults) {
			ApplyResults(quiet);
		}
	}

	/// <summary>
	/// Linear search over ReportSectionTitles with a trimmed, case-insensitive match. When nothing
	/// matches, i reaches the array length and the section is set to -1.
	/// </summary>
	private void FindSection(string title) {
		if (title != null) {
			title = title.Trim();
		}
		int i;
		for (i = 0; i < ReportSectionTitles.Length && !AppHelpers.EqualsIgnoreCaseTrimmed(title, ReportSectionTitles[i]); i++) {
		}
		if (i < ReportSectionTitles.Length) {
			currentSection = i;
		}
		if (i >= ReportSectionTitles.Length) {
			currentSection = -1;
		}
	}

	/// <summary>
	/// Joins the warnings one per line. Quiet runs send them with the caption to the run log;
	/// otherwise they go to the main form's log window. The list is not cleared here.
	/// </summary>
	private void ReportWarnings(bool quiet) {
		string caption = Localizer2.GetLocalizedString("3553");
		StringBuilder stringBuilder = new StringBuilder();
		for (int i = 0; i < warnings.Count; i++) {
			stringBuilder.AppendLine(warnings[i]);
		}
		string text = stringBuilder.ToString();
		if (quiet) {
			formMain.GetRealtimeRunManager().AppendToRunLog(caption + "\r\n\r\n" + text);
		} else {
			formMain.WriteLogMessage(text, caption);
		}
	}

	/// <summary>
	/// Every call raises errorCount, but only the first 100 add text. Each adds four entries: the
	/// message for its kind with the localized line-number suffix, the section title when one is
	/// active, the raw line and a blank separator. Kinds used here are 1 (too few fields), 3, 4 or
	/// 5 (name lookups) and 15 (unreadable time); other kinds get the default message.
	/// </summary>
	private void AddError(int errorKind, string name) {
		errorCount++;
		if (errorCount <= MaxReportedErrors) {
			string value;
			switch (errorKind) {
			case 1:
				value = Localizer2.GetLocalizedString("2755");
				break;
			case 2:
				value = string.Format(Localizer2.GetLocalizedString("2756"), name);
				break;
			case 3:
				value = string.Format(Localizer2.GetLocalizedString("2757"), name);
				break;
			case 4:
				value = string.Format(Localizer2.GetLocalizedString("2758"), name);
				break;
			case 5:
				value = string.Format(Localizer2.GetLocalizedString("2759"), name);
				break;
			case 8:
				value = string.Format(Localizer2.GetLocalizedString("2762"), name);
				break;
			case 13:
				value = string.Format(Localizer2.GetLocalizedString("2321"), name);
				break;
			default:
				value = Localizer2.GetLocalizedString("712");
				break;
			case 15:
				value = Localizer2.GetLocalizedString("3554");
				break;
			}
			// Uses lineNumber, the last line read, which is the row being parsed.
			value += string.Format(Localizer2.GetLocalizedString("2769"), lineNumber);
			warnings.Add(value);
			if (currentSection >= 0) {
				warnings.Add(ReportSectionTitles[currentSection]);
			}
			warnings.Add(currentLine);
			warnings.Add("");
		}
	}

	/// <summary>
	/// Dispatches on currentSection. Case numbers follow the order of ReportSectionTitles, so both
	/// must change together.
	/// </summary>
	private void ParseSectionLine() {
		switch (currentSection) {
		case 0:
			ParseSubcatchmentRunoff();
			break;
		case 1:
			ParseSubcatchmentWashoff();
			break;
		case 2:
			ParseNodeDepth();
			break;
		case 3:
			ParseNodeInflow();
			break;
		case 4:
			ParseNodeSurcharge();
			break;
		case 5:
			ParseNodeFlooding();
			break;
		case 6:
			ParseStorageVolume();
			break;
		case 7:
			ParseOutfallLoading();
			break;
		case 8:
			ParseLinkFlow();
			break;
		case 9:
			ParseFlowClassification();
			break;
		case 10:
			ParseConduitSurcharge();
			break;
		case 11:
			ParsePumping();
			break;
		case 12:
			ParseLinkPollutantLoad();
			break;
		case 13:
			ParseGroundwater();
			break;
		case 14:
			ParseStreetFlow();
			break;
		case 15:
			ParseAnalysisOption();
			break;
		}
	}

	/// <summary>
	/// Raises flowDecimals only for a row of exactly four tokens of the form "Flow Units x MGD" or
	/// "Flow Units x CMS", where the third token is not checked. The comparisons are
	/// case-sensitive.
	/// </summary>
	private void ParseAnalysisOption() {
		if (tokens.Length == 4 && tokens[0] == "Flow" && tokens[1] == "Units" && (tokens[3] == "MGD" || tokens[3] == "CMS")) {
			flowDecimals = 3;
		}
	}

	/// <summary>
	/// Needs 10 tokens. Tokens 2–9 go into RunoffValues 0–7 of the same record the runoff summary
	/// fills.
	/// </summary>
	private void ParseGroundwater() {
		if (tokens.Length < Index10) {
			AddError(1, "");
			return;
		}
		if (!GetSubcatchment(out SubcatchmentRecord record)) {
			return;
		}
		// Copies by position, so RunoffValues[i - 2] receives column i.
		for (int i = 2; i < Index10; i++) {
			record.RunoffValues[i - 2] = tokens[i];
		}
	}

	/// <summary>
	/// Engines below 51013 print two fewer runoff columns, so the minimum drops from 11 to 9
	/// tokens.
	/// </summary>
	private void ParseSubcatchmentRunoff() {
		int num = Index11;
		if (engineVersion < 51013.0) {
			num -= 2;
		}
		if (tokens.Length < num) {
			AddError(1, "");
			return;
		}
		if (!GetSubcatchment(out SubcatchmentRecord record)) {
			return;
		}
		RunoffReportFormat.FillRunoffRecord(engineVersion, record, tokens);
	}

	/// <summary>
	/// Returns the record for the row's name, creating it with one washoff slot per project
	/// pollutant (list 26) on first sight. Later sections for the same name update the same record.
	/// </summary>
	private bool GetSubcatchment(out SubcatchmentRecord result) {
		string text = tokens[0];
		text = text.Trim();
		result = null;
		if (text == null) {
			AddError(3, text);
			return false;
		}
		if (subcatchmentRecords.ContainsKey(text)) {
			subcatchmentRecords.TryGetValue(text, out result);
		}
		if (result == null) {
			result = new SubcatchmentRecord(text, formMain.GetProject().Lists[26].Count);
			subcatchmentRecords.Add(text, result);
		}
		return true;
	}

	/// <summary>
	/// Copies the tokens after the name by position into WashoffValues, up to its length. Column
	/// order is the report's, and pollutantIndexes later maps names to these positions. The record
	/// has no slots when the project has no pollutants, and any exception is ignored.
	/// </summary>
	private void ParseSubcatchmentWashoff() {
		if (tokens.Length < 2) {
			AddError(1, "");
			return;
		}
		if (!GetSubcatchment(out SubcatchmentRecord record)) {
			return;
		}
		try {
			if (record.WashoffValues != null) {
				// Both bounds matter: extra report columns are dropped, and missing ones leave the
				// "0" defaults.
				for (int i = 1; i < tokens.Length && i - 1 < record.WashoffValues.Length; i++) {
					record.WashoffValues[i - 1] = tokens[i];
				}
			}
		} catch {
		}
	}

	/// <summary>
	/// Node Depth rows need 7 fields: name, type, three values, then days and clock time, and
	/// optionally one more value. If the space split gives too few fields or field 2 is not
	/// numeric, the row is split by fixed widths instead.
	/// </summary>
	private void ParseNodeDepth() {
		if (tokens.Length < 7 || !AppHelpers.TryParseDouble(tokens[2], out double value)) {
			SplitFixedWidth(NodeDepthWidths);
		}
		if (tokens.Length < 7) {
			AddError(1, "");
			return;
		}
		if (!GetNode(out NodeRecord node)) {
			return;
		}
		node.Values[0] = tokens[2];
		node.Values[1] = tokens[3];
		node.Values[2] = tokens[4];
		// Tokens 5 and 6 are the day count and hh:mm, added to startDate.
		DateTime dateTime = ParseElapsedTime(tokens[5], tokens[6]);
		node.Values[3] = dateTime.ToString(DateTimeFormat);
		if (tokens.Length > 7) {
			node.Values[4] = tokens[7];
		}
	}

	/// <summary>
	/// Same lookup-or-create pattern as GetSubcatchment; node records have no pollutant slots.
	/// </summary>
	private bool GetNode(out NodeRecord result) {
		string text = tokens[0];
		text = text.Trim();
		result = null;
		if (text == null) {
			AddError(4, text);
			return false;
		}
		if (nodeRecords.ContainsKey(text)) {
			nodeRecords.TryGetValue(text, out result);
		}
		if (result == null) {
			result = new NodeRecord(text);
			nodeRecords.Add(text, result);
		}
		return true;
	}

	/// <summary>
	/// Adds the day count, hours and minutes to startDate. "1" with "03:25" gives startDate plus
	/// one day, 3 hours and 25 minutes. All three numbers are parsed before anything is added, so a
	/// failure, such as a clock with no colon, records error 15 and returns startDate unchanged.
	/// Zero or negative parts are not added.
	/// </summary>
	private DateTime ParseElapsedTime(string dayText, string clockText) {
		DateTime result = startDate;
		try {
			int days = Convert.ToInt32(dayText);
			int hours;
			int minutes;
			int colonIndex = clockText.IndexOf(":");
			hours = Convert.ToInt32(clockText.Substring(0, colonIndex));
			minutes = Convert.ToInt32(clockText.Substring(colonIndex + 1));
			if (days > 0) {
				result = result.AddDays(days);
			}
			if (hours > 0) {
				result = result.AddHours(hours);
			}
			if (minutes > 0) {
				result = result.AddMinutes(minutes);
			}
		} catch {
			AddError(Index15, "");
		}
		return result;
	}

	/// <summary>
	/// Node Inflow rows need 8 fields. Tokens 2 and 3 go to Values 5–6 and tokens 6 and 7 to Values
	/// 7–8; the time fields 4 and 5 are skipped.
	/// </summary>
	private void ParseNodeInflow() {
		if (tokens.Length < 8 || !AppHelpers.TryParseDouble(tokens[2], out double value)) {
			SplitFixedWidth(NodeInflowWidths);
		}
		if (tokens.Length < 8) {
			AddError(1, string.Empty);
			return;
		}
		if (!GetNode(out NodeRecord node)) {
			return;
		}
		node.Values[5] = tokens[2];
		node.Values[6] = tokens[3];
		node.Values[7] = tokens[6];
		node.Values[8] = tokens[7];
		if (tokens.Length > 8) {
			// With a token 8 only, its value is stored as is. With a further token and a non-zero
			// value, token 8 is divided by 1,000,000 and then by (token 7 minus that). For
			// example, token 7 = 2.5 and token 8 = 500000 give 0.5 / 2.0 = 0.25. A denominator of
			// zero or less stores 0.
			double num = AppHelpers.ParseDoubleOrZero(tokens[8]);
			if (tokens.Length > 9 && num != 0.0) {
				num /= 1000000.0;
				double num2 = AppHelpers.ParseDoubleOrZero(tokens[7]) - num;
				num = ((!(num2 > 0.0)) ? 0.0 : (num / num2));
			}
			node.Values[9] = num.ToString();
		}
	}

	/// <summary>
	/// Re-splits the current row for a table whose space split failed, replacing tokens.
	/// </summary>
	private void SplitFixedWidth(int[] widths) {
		string text = currentLine;
		List<string> list = new List<string>();
		// Special case for Node Inflow when one field is missing because two numbers in field 2
		// ran together. The first number is cut flowDecimals digits after its dot and the rest is
		// inserted as field 3. With 2 decimals, "12.3445.67" becomes "12.34" and "45.67".
		if (tokens.Length == widths.Length - 1 && widths == NodeInflowWidths) {
			int dotIndex = tokens[2].IndexOf('.');
			if (dotIndex > 0 && tokens[2].IndexOf('.', dotIndex + 1) > 0) {
				text = tokens[2].Substring(dotIndex + flowDecimals + 1);
				tokens[2] = tokens[2].Substring(0, dotIndex + flowDecimals + 1);
				list.AddRange(tokens);
				list.Insert(3, text);
				tokens = list.ToArray();
				return;
			}
		}
		int i;
		// Cuts the line field by field while enough text remains. Each piece is trimmed, so blank
		// columns yield empty tokens.
		for (i = 0; i < widths.Length && text.Length >= widths[i]; i++) {
			list.Add(text.Substring(0, widths[i]).Trim());
			text = text.Substring(widths[i]);
		}
		// Whatever text is left after the last full width becomes one final token.
		if (text.Length > 0) {
			list.Add(text.Trim());
		}
		tokens = list.ToArray();
	}

	/// <summary>
	/// Fills Values 10–12 from tokens 2–4.
	/// </summary>
	private void ParseNodeSurcharge() {
		if (tokens.Length < 5) {
			AddError(1, string.Empty);
			return;
		}
		if (!GetNode(out NodeRecord node)) {
			return;
		}
		node.Values[Index10] = tokens[2];
		node.Values[Index11] = tokens[3];
		node.Values[Index12] = tokens[4];
		// Marks the node so RecalculateDepth keeps the reported values.
		node.IsUpdated = true;
	}

	/// <summary>
	/// Needs 7 fields. Tokens 1–2 go to Values 13–14 and tokens 5–6 to Values 15–16; tokens 3 and 4
	/// are skipped.
	/// </summary>
	private void ParseNodeFlooding() {
		if (tokens.Length < 7) {
			AddError(1, string.Empty);
			return;
		}
		if (!GetNode(out NodeRecord node)) {
			return;
		}
		node.Values[Index13] = tokens[1];
		node.Values[Index14] = tokens[2];
		node.Values[Index15] = tokens[5];
		node.Values[16] = tokens[6];
	}

	/// <summary>
	/// The required field count depends on the engine version, and the actual column mapping is
	/// done by StorageReportFormat.
	/// </summary>
	private void ParseStorageVolume() {
		int columnCount = GetStorageColumnCount();
		if (tokens.Length < columnCount) {
			AddError(1, string.Empty);
			return;
		}
		if (!GetStorage(out StorageRecord storage)) {
			return;
		}
		StorageReportFormat.FillStorageRecord(engineVersion, storage, tokens);
	}

	private bool GetStorage(out StorageRecord result) {
		string text = tokens[0];
		text = text.Trim();
		result = null;
		if (text == null) {
			AddError(4, text);
			return false;
		}
		if (storageRecords.ContainsKey(text)) {
			storageRecords.TryGetValue(text, out result);
		}
		if (result == null) {
			result = new StorageRecord(text);
			storageRecords.Add(text, result);
		}
		return true;
	}

	/// <summary>
	/// 10 fields from engine 51006, 9 from 50018, and 8 before that.
	/// </summary>
	private int GetStorageColumnCount() {
		if (engineVersion >= 51006.0) {
			return Index10;
		}
		if (engineVersion >= 50018.0) {
			return 9;
		}
		return 8;
	}

	/// <summary>
	/// Tokens 1–4 go to Values 0–3. Tokens from 5 on are pollutant loads copied by position, which
	/// pollutantIndexes later resolves by name.
	/// </summary>
	private void ParseOutfallLoading() {
		if (tokens.Length < 5) {
			AddError(1, string.Empty);
			return;
		}
		if (!GetOutfall(out OutfallRecord outfall)) {
			return;
		}
		outfall.Values[0] = tokens[1];
		outfall.Values[1] = tokens[2];
		outfall.Values[2] = tokens[3];
		outfall.Values[3] = tokens[4];
		if (outfall.LoadingValues != null) {
			for (int i = 5; i < tokens.Length && i - 5 < outfall.LoadingValues.Length; i++) {
				outfall.LoadingValues[i - 5] = tokens[i];
			}
		}
	}

	private bool GetOutfall(out OutfallRecord result) {
		string text = tokens[0];
		text = text.Trim();
		result = null;
		if (text == null) {
			AddError(4, text);
			return false;
		}
		if (outfallRecords.ContainsKey(text)) {
			outfallRecords.TryGetValue(text, out result);
		}
		if (result == null) {
			result = new OutfallRecord(text, formMain.GetProject().Lists[26].Count);
			outfallRecords.Add(text, result);
		}
		return true;
	}

	/// <summary>
	/// Copies the tokens after the link name by position into PollutantValues, up to its length.
	/// The columns are resolved with the same pollutantIndexes as the washoff and outfall values.
	/// </summary>
	private void ParseLinkPollutantLoad() {
		if (tokens.Length < 2) {
			AddError(1, string.Empty);
			return;
		}
		if (!GetLink(out LinkRecord link)) {
			return;
		}
		if (link.PollutantValues != null) {
			for (int i = 1; i < tokens.Length && i - 1 < link.PollutantValues.Length; i++) {
				link.PollutantValues[i - 1] = tokens[i];
			}
		}
	}

	/// <summary>
	/// Parses the total row under the Outfall Loading table. The first token is kept as the name
	/// and tokens 1–4 as values.
	/// </summary>
	private void ParseSystemOutfall() {
		if (tokens.Length < 5) {
			AddError(1, string.Empty);
			return;
		}
		string text = tokens[0];
		text = text.Trim();
		if (text == null) {
			AddError(4, text);
			return;
		}
		// Replaced on each import; created with no pollutant slots.
		systemOutfall = new OutfallRecord(text, 0);
		systemOutfall.Values[0] = tokens[1];
		systemOutfall.Values[1] = tokens[2];
		systemOutfall.Values[2] = tokens[3];
		systemOutfall.Values[3] = tokens[4];
	}

	/// <summary>
	/// Every link type stores maximum flow (token 2) and the time of maximum (tokens 3–4). Pump,
	/// orifice and weir rows add token 5 into Values[2]. Any other type, conduits included, adds
	/// tokens 5–8 into Values 2–5.
	/// </summary>
	private void ParseLinkFlow() {
		if (tokens.Length < 5) {
			AddError(1, string.Empty);
			return;
		}
		if (!GetLink(out LinkRecord link)) {
			return;
		}
		// The type is read from the report, not from the layer.
		link.Type = tokens[1];
		bool isPump = AppHelpers.EqualsIgnoreCaseTrimmed(link.Type, PumpKeyword);
		bool isOrifice = AppHelpers.EqualsIgnoreCaseTrimmed(link.Type, OrificeKeyword);
		bool isWeir = AppHelpers.EqualsIgnoreCaseTrimmed(link.Type, WeirKeyword);
		// Dummy links carry only flow and time.
		if (AppHelpers.EqualsIgnoreCaseTrimmed(link.Type, DummyKeyword)) {
			link.Values[0] = tokens[2];
		} else if (isPump) {
			link.Values[0] = tokens[2];
			if (tokens.Length > 5) {
				link.Values[2] = tokens[5];
			} else {
				link.Values[2] = "";
			}
		} else if (isOrifice) {
			link.Values[0] = tokens[2];
			if (tokens.Length > 5) {
				link.Values[2] = tokens[5];
			}
		} else if (isWeir) {
			link.Values[0] = tokens[2];
			if (tokens.Length > 5) {
				link.Values[2] = tokens[5];
			}
		} else {
			// Each optional column is copied only when present, otherwise the default "0" stays.
			link.Values[0] = tokens[2];
			if (tokens.Length > 5) {
				link.Values[2] = tokens[5];
			}
			if (tokens.Length > 6) {
				link.Values[3] = tokens[6];
			}
			if (tokens.Length > 7) {
				link.Values[4] = tokens[7];
			}
			if (tokens.Length > 8) {
				link.Values[5] = tokens[8];
			}
		}
		// Time of maximum goes in slot 1 to match column 1, TimeMaxFlowField, in every link column
		// set.
		DateTime dateTime = ParseElapsedTime(tokens[3], tokens[4]);
		link.Values[1] = dateTime.ToString(DateTimeFormat);
	}

	/// <summary>
	/// Link records get one pollutant slot per project pollutant, used by Link Pollutant Load rows.
	/// </summary>
	private bool GetLink(out LinkRecord result) {
		string text = tokens[0];
		text = text.Trim();
		result = null;
		if (text == null) {
			AddError(5, text);
			return false;
		}
		if (linkRecords.ContainsKey(text)) {
			linkRecords.TryGetValue(text, out result);
		}
		if (result == null) {
			result = new LinkRecord(text, formMain.GetProject().Lists[26].Count);
			linkRecords.Add(text, result);
		}
		return true;
	}

	/// <summary>
	/// Needs 6 fields. Tokens 1–5 go to Values 0–4 in the order of the surcharge columns.
	/// </summary>
	private void ParseConduitSurcharge() {
		if (tokens.Length < 6) {
			AddError(1, string.Empty);
			return;
		}
		if (!GetConduit(out ConduitRecord conduit)) {
			return;
		}
		conduit.IsUpdated = true;
		conduit.Values[0] = tokens[1];
		conduit.Values[1] = tokens[2];
		conduit.Values[2] = tokens[3];
		conduit.Values[3] = tokens[4];
		conduit.Values[4] = tokens[5];
	}

	/// <summary>
	/// One conduit record per name collects Conduit Surcharge, Flow Classification and Street Flow
	/// rows.
	/// </summary>
	private bool GetConduit(out ConduitRecord result) {
		string text = tokens[0];
		text = text.Trim();
		result = null;
		if (text == null) {
			AddError(5, text);
			return false;
		}
		if (conduitRecords.ContainsKey(text)) {
			conduitRecords.TryGetValue(text, out result);
		}
		if (result == null) {
			result = new ConduitRecord(text);
			conduitRecords.Add(text, result);
		}
		return true;
	}

	/// <summary>
	/// Needs 11 fields; FlowRegimeFields does the column mapping.
	/// </summary>
	private void ParseFlowClassification() {
		if (tokens.Length < Index11) {
			AddError(1, string.Empty);
			return;
		}
		if (!GetConduit(out ConduitRecord conduit)) {
			return;
		}
		FlowRegimeFields.CopyRegimes(conduit, tokens);
	}

	/// <summary>
	/// Needs 4 fields; SpreadFields does the column mapping.
	/// </summary>
	private void ParseStreetFlow() {
		if (tokens.Length < 4) {
			AddError(1, string.Empty);
			return;
		}
		if (!GetConduit(out ConduitRecord conduit)) {
			return;
		}
		SpreadFields.CopySpreadParameters(conduit, tokens);
	}

	/// <summary>
	/// Every engine needs at least 7 fields, and engines from 50022 need 10. A short row there
	/// still leaves the new record in place with its zero defaults.
	/// </summary>
	private void ParsePumping() {
		if (tokens.Length < 7) {
			AddError(1, string.Empty);
			return;
		}
		if (!GetPump(out PumpRecord pump)) {
			return;
		}
		// From 50022, tokens 1–4 go to Values 0–3 and tokens 6–9 to Values 4–7; token 5 is skipped
		// and Values[8] stays "0".
		if (engineVersion >= 50022.0) {
			if (tokens.Length < Index10) {
				AddError(1, pump.Name);
				return;
			}
			pump.Values[0] = tokens[1];
			pump.Values[1] = tokens[2];
			pump.Values[2] = tokens[3];
			pump.Values[3] = tokens[4];
			pump.Values[4] = tokens[6];
			pump.Values[5] = tokens[7];
			pump.Values[6] = tokens[8];
			pump.Values[7] = tokens[9];
		} else {
			// Older reports fill Values 0, 3, 4, 5 and 8 from tokens 1 and 3–6; the other slots
			// keep "0".
			pump.Values[0] = tokens[1];
			pump.Values[3] = tokens[3];
			pump.Values[4] = tokens[4];
			pump.Values[5] = tokens[5];
			pump.Values[8] = tokens[6];
		}
	}

	private bool GetPump(out PumpRecord result) {
		string text = tokens[0];
		text = text.Trim();
		result = null;
		if (text == null) {
			AddError(5, text);
			return false;
		}
		if (pumpRecords.ContainsKey(text)) {
			pumpRecords.TryGetValue(text, out result);
		}
		if (result == null) {
			result = new PumpRecord(text);
			pumpRecords.Add(text, result);
		}
		return true;
	}

	/// <summary>
	/// Writes all records into the layers. The viewer is disabled and locked while doing so, and
	/// the area calculator's conserved-area step runs after each layer as its completion callback.
	/// </summary>
	private void ApplyResults(bool quiet) {
		LayerAreaCalculator calculator = new LayerAreaCalculator();
		AppHelpers.ShowWaitCursor();
		// Starts with an empty list so only problems from applying are reported here.
		warnings.Clear();
		calculator.RunAreaCalculation();
		// Saved before editing and restored in the finally block.
		TGIS_Extent visibleExtent = formMain.tgis_ViewerWnd_0.VisibleExtent;
		ViewerLock viewerLock = new ViewerLock(formMain.tgis_ViewerWnd_0);
		try {
			((Control)formMain.tgis_ViewerWnd_0).Enabled = false;
			formMain.tgis_ViewerWnd_0.InvalidateWholeMap();
			// Each layer is handled in turn by its index in ObjectTypeNames; ApplyLayer chooses
			// the subcatchment, node or link path.
			for (int i = 0; i < AppConstants.ObjectTypeNames.Length; i++) {
				TGIS_LayerVector layer = (TGIS_LayerVector)formMain.tgis_ViewerWnd_0.Get(AppConstants.ObjectTypeNames[i]);
				ApplyLayer(layer, i, calculator.ApplyConservedAreas);
			}
			if (formMain.GetMeshBuilder().bool_4) {
				formMain.GetMeshBuilder().UpdateMaxValues();
			}
			if (formMain.GetTransectManager().bool_0) {
				formMain.GetTransectManager().ApplyTransectResults();
			}
			if (warnings.Count > 0) {
				ReportWarnings(quiet);
			}
			// After the database rebuild, the report file's last write time is stored as the
			// report date.
			formMain.gclass1_0.RebuildDatabase();
			FileInfo fileInfo = new FileInfo(formMain.gclass1_0.string_111);
			DateTime lastUpdateTime = fileInfo.LastWriteTime;
			formMain.gclass1_0.SetLastReportDate(lastUpdateTime);
		} catch (Exception ex) {
			AppHelpers.ShowErrorDialog(ex, null);
		} finally {
			AppHelpers.ResetCursor();
			// Restoring the view and releasing the lock ignore their own exceptions so the cursor
			// reset above is not undone.
			try {
				formMain.tgis_ViewerWnd_0.VisibleExtent = visibleExtent;
				((Control)formMain.tgis_ViewerWnd_0).Enabled = true;
				viewerLock.ReleaseLock();
			} catch {
			}
		}
	}

	/// <summary>
	/// Routes by index: a missing layer adds a warning, index 0 goes to subcatchments, enabled
	/// types to the node path and extended types to the link path; other layers are left alone.
	/// Exceptions are only written to the console, so the remaining layers are still applied.
	/// </summary>
	private void ApplyLayer(TGIS_LayerVector layer, int layerIndex, Action<TGIS_LayerVector, int> onCompleted) {
		try {
			if (layer == null) {
				string messageLayerMissing = Localizer2.GetLocalizedString("1924");
				warnings.Add(string.Format(messageLayerMissing, AppConstants.ObjectTypeNames[layerIndex]));
			} else if (layerIndex == 0) {
				ApplySubcatchmentLayer(layer, onCompleted);
			} else if (formMain.IsLayerTypeEnabled(layerIndex)) {
				ApplyNodeLayer(layer, layerIndex, onCompleted);
			} else if (formMain.IsLayerTypeExtended(layerIndex)) {
				ApplyLinkLayer(layer, layerIndex, onCompleted);
			}
		} catch (Exception ex) {
			Console.Write(ex.Message);
		}
	}

	/// <summary>
	/// Same routing as ApplyLayer, but the completion callback applies default field values.
	/// ReapplyAllLayers calls this on a fresh importer whose dictionaries are empty, so every shape
	/// receives defaults.
	/// </summary>
	internal void ApplyLayerSectionSingle(TGIS_LayerVector layer, int layerIndex) {
		LayerAreaCalculator calculator = new LayerAreaCalculator();
		try {
			if (layer == null) {
				string messageLayerMissing = Localizer2.GetLocalizedString("1924");
				warnings.Add(string.Format(messageLayerMissing, AppConstants.ObjectTypeNames[layerIndex]));
			} else if (layerIndex == 0) {
				ApplySubcatchmentLayer(layer, calculator.ApplyDefaultFieldValues);
			} else if (formMain.IsLayerTypeEnabled(layerIndex)) {
				ApplyNodeLayer(layer, layerIndex, calculator.ApplyDefaultFieldValues);
			} else if (formMain.IsLayerTypeExtended(layerIndex)) {
				ApplyLinkLayer(layer, layerIndex, calculator.ApplyDefaultFieldValues);
			}
		} catch (Exception ex) {
			Console.Write(ex.Message);
		}
	}

	/// <summary>
	/// For each shape, looks up its link record by name and writes that link's columns, pollutant
	/// fields and, for layers 5 and 6, conduit or pump fields. It then recalculates the expression
	/// fields. The completion callback and CloseBar run once after all shapes.
	/// </summary>
	private void ApplyLinkLayer(TGIS_LayerVector layer, int layerIndex, Action<TGIS_LayerVector, int> onCompleted) {
		List<long> shapeIds = AppHelpers.GetAllShapeIds(layer);
		// A layer with no shapes returns before the callback runs.
		if (shapeIds.Count == 0) {
			return;
		}
		string messageCachingEdits = Localizer2.GetLocalizedString("9762");
		// Picks the column set for this link layer and gathers every field name written below, so
		// the matching expression fields can be looked up once.
		FieldCatalog.FieldDefinition[] columns = GetColumnsForSection(layerIndex);
		List<string> fieldNames = GetFieldNames(columns);
		if (layerIndex == 5) {
			AddFieldNames(fieldNames, GetLinkFlowColumns());
			AddFieldNames(fieldNames, FlowRegimeFields.GetDefinitions());
			AddFieldNames(fieldNames, SpreadFields.GetDefinitions());
		} else if (layerIndex == 6) {
			AddFieldNames(fieldNames, GetPumpColumns());
		}
		AddFieldNames(fieldNames, formMain.gclass27_0.gclass38_1);
		List<TField> expressionFields = LayerFieldConfig.GetFieldsByNames(layer, fieldNames.ToArray());
		ProgressCounter progress = new ProgressCounter(string.Format(messageCachingEdits, AppConstants.ObjectTypeNames[layerIndex]), shapeIds.Count, false);
		for (int i = 0; i < shapeIds.Count; i++) {
			TGIS_Shape shape = layer.GetShape(shapeIds[i]);
			// All writes go to the editable shape returned here.
			shape = shape.MakeEditable();
			string name = ShapeExtensions.GetName(shape);
			linkRecords.TryGetValue(name, out LinkRecord link);
			int j;
			// A link absent from the report gets "0" in every column except the time column, index
			// 1, which is left blank.
			if (link == null) {
				for (j = 0; j < columns.Length; j++) {
					string fieldName = columns[j].GetLayerFieldName();
					if (j == 1) {
						formMain.SetShapeAttribute(shape, fieldName, "", false, null, false);
					} else {
						formMain.SetShapeAttribute(shape, fieldName, "0", false, null, false);
					}
				}
				if (formMain.gclass27_0.gclass38_1 != null && formMain.gclass27_0.gclass38_1.Length != 0) {
					for (j = 0; j < formMain.gclass27_0.gclass38_1.Length; j++) {
						string fieldName = formMain.gclass27_0.gclass38_1[j].GetLayerFieldName();
						formMain.SetShapeAttribute(shape, fieldName, "0", false, null, false);
					}
				}
			} else {
				// Stops at the shorter of the column set and the seven value slots. Empty values
				// become "0".
				for (j = 0; j < columns.Length && j < link.Values.Length; j++) {
					string fieldName = columns[j].GetLayerFieldName();
					string value = link.Values[j];
					if (string.IsNullOrEmpty(value)) {
						value = "0";
					}
					// A leading ">" is removed so the field gets only the number.
					if (value.StartsWith(">")) {
						value = value.Substring(1);
					}
					formMain.SetShapeAttribute(shape, fieldName, value, false, null, false);
				}
				if (formMain.gclass27_0.gclass38_1 != null && formMain.gclass27_0.gclass38_1.Length != 0) {
					for (j = 0; j < formMain.gclass27_0.gclass38_1.Length; j++) {
						string fieldName = formMain.gclass27_0.gclass38_1[j].GetLayerFieldName();
						string pollutant = formMain.gclass27_0.gclass38_1[j].ModelObjectName;
						string value = "0";
						// Pollutants missing from the report header, or with a position past the
						// array, are written as "0".
						if (pollutantIndexes.ContainsKey(pollutant)) {
							pollutantIndexes.TryGetValue(pollutant, out int pollutantIndex);
							if (pollutantIndex >= 0 && pollutantIndex < link.PollutantValues.Length) {
								value = link.PollutantValues[pollutantIndex];
							}
						}
						formMain.SetShapeAttribute(shape, fieldName, value, false, null, false);
					}
				}
			}
			// Layer 5 also receives surcharge hours from the conduit record, written by ShortName,
			// plus flow-regime and street-spread values, or zeros when absent.
			if (layerIndex == 5) {
				conduitRecords.TryGetValue(name, out ConduitRecord conduit);
				if (conduit == null) {
					for (j = 0; j < GetLinkFlowColumns().Length; j++) {
						string fieldName = GetLinkFlowColumns()[j].ShortName;
						formMain.SetShapeAttribute(shape, fieldName, "0", false, null, false);
					}
					FlowRegimeFields.ApplyZeroValues(shape, formMain);
					SpreadFields.ApplyZeroValues(shape, formMain);
				} else {
					for (j = 0; j < GetLinkFlowColumns().Length; j++) {
						string fieldName = GetLinkFlowColumns()[j].ShortName;
						formMain.SetShapeAttribute(shape, fieldName, conduit.Values[j], false, null, false);
					}
					FlowRegimeFields.ApplyValues(conduit, shape, formMain);
					SpreadFields.ApplyValues(conduit, shape, formMain);
				}
			} else if (layerIndex == 6) {
				// Layer 6 also receives the nine pumping values in column order.
				pumpRecords.TryGetValue(name, out PumpRecord pump);
				if (pump == null) {
					for (j = 0; j < GetPumpColumns().Length; j++) {
						string fieldName = GetPumpColumns()[j].GetLayerFieldName();
						formMain.SetShapeAttribute(shape, fieldName, "0", false, null, false);
					}
				} else {
					for (j = 0; j < GetPumpColumns().Length; j++) {
						string fieldName = GetPumpColumns()[j].GetLayerFieldName();
						formMain.SetShapeAttribute(shape, fieldName, pump.Values[j], false, null, false);
					}
				}
			}
			// Run after the result fields are written so expressions see the new values.
			ShapeExtensions.ApplyExpressionFields(shape, expressionFields);
			progress.Increment(0);
		}
		onCompleted(layer, layerIndex);
		formMain.CloseBar();
	}

	/// <summary>
	/// For each shape, writes the node's hydraulic values by position. Layer 4 also gets storage
	/// values, and layer 2 gets outfall flow values plus pollutant loadings. Callback and CloseBar
	/// follow the loop, and an empty layer returns early.
	/// </summary>
	private void ApplyNodeLayer(TGIS_LayerVector layer, int layerIndex, Action<TGIS_LayerVector, int> onCompleted) {
		List<long> shapeIds = AppHelpers.GetAllShapeIds(layer);
		if (shapeIds.Count == 0) {
			return;
		}
		string messageCachingEdits = Localizer2.GetLocalizedString("9762");
		// Field names collected for the expression lookup, with the layer-specific extras added
		// below.
		List<string> fieldNames = GetFieldNames(HydraulicFields.GetDefinitions());
		if (layerIndex == 4) {
			AddFieldNames(fieldNames, StorageReportFormat.GetFieldDefinitions());
		} else if (layerIndex == 2) {
			AddFieldNames(fieldNames, GetRunoffColumns());
			AddFieldNames(fieldNames, formMain.gclass27_0.gclass38_1);
		}
		List<TField> expressionFields = LayerFieldConfig.GetFieldsByNames(layer, fieldNames.ToArray());
		ProgressCounter progress = new ProgressCounter(string.Format(messageCachingEdits, AppConstants.ObjectTypeNames[layerIndex]), shapeIds.Count, false);
		for (int i = 0; i < shapeIds.Count; i++) {
			TGIS_Shape shape = layer.GetShape(shapeIds[i]);
			shape = shape.MakeEditable();
			string name = ShapeExtensions.GetName(shape);
			nodeRecords.TryGetValue(name, out NodeRecord node);
			int j;
			if (node == null) {
				for (j = 0; j < HydraulicFields.GetDefinitions().Length; j++) {
					string fieldName = HydraulicFields.GetDefinitions()[j].GetLayerFieldName();
					// For missing nodes, slot 3, the time of maximum depth, is blank and every
					// other slot is "0".
					if (j == 3) {
						formMain.SetShapeAttribute(shape, fieldName, "", false, null, false);
					} else {
						formMain.SetShapeAttribute(shape, fieldName, "0", false, null, false);
					}
				}
			} else {
				for (j = 0; j < HydraulicFields.GetDefinitions().Length; j++) {
					string fieldName = HydraulicFields.GetDefinitions()[j].GetLayerFieldName();
					formMain.SetShapeAttribute(shape, fieldName, node.Values[j], false, null, false);
				}
			}
			// Storage values are copied by position into the storage format's fields.
			if (layerIndex == 4) {
				storageRecords.TryGetValue(name, out StorageRecord storage);
				if (storage == null) {
					for (j = 0; j < StorageReportFormat.GetFieldDefinitions().Length; j++) {
						string fieldName = StorageReportFormat.GetFieldDefinitions()[j].GetLayerFieldName();
						formMain.SetShapeAttribute(shape, fieldName, "0", false, null, false);
					}
				} else {
					for (j = 0; j < StorageReportFormat.GetFieldDefinitions().Length; j++) {
						string fieldName = StorageReportFormat.GetFieldDefinitions()[j].GetLayerFieldName();
						formMain.SetShapeAttribute(shape, fieldName, storage.Values[j], false, null, false);
					}
				}
			} else if (layerIndex == 2) {
				// Layer 2 maps outfall Values 0–3 onto the four flow frequency columns by
				// ShortName, then each pollutant field from LoadingValues through
				// pollutantIndexes.
				outfallRecords.TryGetValue(name, out OutfallRecord outfall);
				if (outfall == null) {
					for (j = 0; j < GetRunoffColumns().Length; j++) {
						string fieldName = GetRunoffColumns()[j].ShortName;
						formMain.SetShapeAttribute(shape, fieldName, "0", false, null, false);
					}
					if (formMain.gclass27_0.gclass38_1 != null && formMain.gclass27_0.gclass38_1.Length != 0) {
						for (j = 0; j < formMain.gclass27_0.gclass38_1.Length; j++) {
							string fieldName = formMain.gclass27_0.gclass38_1[j].GetLayerFieldName();
							formMain.SetShapeAttribute(shape, fieldName, "0", false, null, false);
						}
					}
				} else {
					for (j = 0; j < GetRunoffColumns().Length; j++) {
						string fieldName = GetRunoffColumns()[j].ShortName;
						formMain.SetShapeAttribute(shape, fieldName, outfall.Values[j], false, null, false);
					}
					if (formMain.gclass27_0.gclass38_1 != null && formMain.gclass27_0.gclass38_1.Length != 0) {
						for (j = 0; j < formMain.gclass27_0.gclass38_1.Length; j++) {
							string fieldName = formMain.gclass27_0.gclass38_1[j].GetLayerFieldName();
							string pollutant = formMain.gclass27_0.gclass38_1[j].ModelObjectName;
							string value = "0";
							if (pollutantIndexes.ContainsKey(pollutant)) {
								pollutantIndexes.TryGetValue(pollutant, out int pollutantIndex);
								if (pollutantIndex >= 0 && pollutantIndex < outfall.LoadingValues.Length) {
									value = outfall.LoadingValues[pollutantIndex];
								}
							}
							formMain.SetShapeAttribute(shape, fieldName, value, false, null, false);
						}
					}
				}
			}
			ShapeExtensions.ApplyExpressionFields(shape, expressionFields);
			progress.Increment(0);
		}
		onCompleted(layer, layerIndex);
		formMain.CloseBar();
	}

	/// <summary>
	/// For each shape, writes the runoff values by ShortName, pollutant washoff through
	/// pollutantIndexes and the groundwater values, or zeros when the subcatchment is absent. It
	/// recalculates expression fields, then calls the callback with index 0.
	/// </summary>
	private void ApplySubcatchmentLayer(TGIS_LayerVector layer, Action<TGIS_LayerVector, int> onCompleted) {
		List<long> shapeIds = AppHelpers.GetAllShapeIds(layer);
		if (shapeIds.Count == 0) {
			return;
		}
		string messageCachingEdits = Localizer2.GetLocalizedString("9762");
		List<string> fieldNames = GetFieldNames(RunoffReportFormat.GetFieldDefinitions());
		AddFieldNames(fieldNames, formMain.gclass27_0.gclass38_1);
		List<TField> expressionFields = LayerFieldConfig.GetFieldsByNames(layer, fieldNames.ToArray());
		// The progress title uses the display label rather than the layer name.
		ProgressCounter progress = new ProgressCounter(string.Format(messageCachingEdits, AppConstants.DisplayLabels()[0]), shapeIds.Count, false);
		for (int i = 0; i < shapeIds.Count; i++) {
			TGIS_Shape shape = layer.GetShape(shapeIds[i]);
			shape = shape.MakeEditable();
			string name = ShapeExtensions.GetName(shape);
			subcatchmentRecords.TryGetValue(name, out SubcatchmentRecord subcatchment);
			int j;
			if (subcatchment == null) {
				for (j = 0; j < RunoffReportFormat.GetFieldDefinitions().Length; j++) {
					string fieldName = RunoffReportFormat.GetFieldDefinitions()[j].ShortName;
					formMain.SetShapeAttribute(shape, fieldName, "0", false, null, false);
				}
				if (formMain.gclass27_0.gclass38_1 != null && formMain.gclass27_0.gclass38_1.Length != 0) {
					for (j = 0; j < formMain.gclass27_0.gclass38_1.Length; j++) {
						string fieldName = formMain.gclass27_0.gclass38_1[j].GetLayerFieldName();
						formMain.SetShapeAttribute(shape, fieldName, "0", false, null, false);
					}
				}
				for (j = 0; j < GroundwaterFields.GetDefinitions().Length; j++) {
					string fieldName = GroundwaterFields.GetDefinitions()[j].GetLayerFieldName();
					formMain.SetShapeAttribute(shape, fieldName, "0", false, null, false);
				}
			} else {
				for (j = 0; j < RunoffReportFormat.GetFieldDefinitions().Length; j++) {
					string fieldName = RunoffReportFormat.GetFieldDefinitions()[j].ShortName;
					formMain.SetShapeAttribute(shape, fieldName, subcatchment.Values[j], false, null, false);
				}
				if (formMain.gclass27_0.gclass38_1 != null && formMain.gclass27_0.gclass38_1.Length != 0) {
					for (j = 0; j < formMain.gclass27_0.gclass38_1.Length; j++) {
						string fieldName = formMain.gclass27_0.gclass38_1[j].GetLayerFieldName();
						string pollutant = formMain.gclass27_0.gclass38_1[j].ModelObjectName;
						string value = "0";
						if (pollutantIndexes.ContainsKey(pollutant)) {
							pollutantIndexes.TryGetValue(pollutant, out int pollutantIndex);
							// Empty washoff entries are written as "0".
							if (pollutantIndex >= 0 && pollutantIndex < subcatchment.WashoffValues.Length) {
								value = subcatchment.WashoffValues[pollutantIndex];
							}
						}
						if (string.IsNullOrEmpty(value)) {
							value = "0";
						}
						formMain.SetShapeAttribute(shape, fieldName, value, false, null, false);
					}
				}
				// Groundwater fields are filled from RunoffValues in definition order.
				for (j = 0; j < GroundwaterFields.GetDefinitions().Length; j++) {
					string fieldName = GroundwaterFields.GetDefinitions()[j].GetLayerFieldName();
					formMain.SetShapeAttribute(shape, fieldName, subcatchment.RunoffValues[j], false, null, false);
				}
			}
			ShapeExtensions.ApplyExpressionFields(shape, expressionFields);
			progress.Increment(0);
		}
		onCompleted(layer, 0);
		formMain.CloseBar();
	}

	/// <summary>
	/// Returns the layer field names in definition order. Entries may be empty, and the expression
	/// lookup receives them as they are.
	/// </summary>
	private static List<string> GetFieldNames(FieldCatalog.FieldDefinition[] definitions) {
		List<string> list = new List<string>();
		for (int i = 0; i < definitions.Length; i++) {
			string fieldName = definitions[i].GetLayerFieldName();
			list.Add(fieldName);
		}
		return list;
	}

	/// <summary>
	/// A null definition array adds nothing, which covers the case where
	/// formMain.gclass27_0.gclass38_1 is null.
	/// </summary>
	private static void AddFieldNames(List<string> fieldNames, FieldCatalog.FieldDefinition[] definitions) {
		if (definitions == null) {
			return;
		}
		for (int i = 0; i < definitions.Length; i++) {
			string item = definitions[i].GetLayerFieldName();
			fieldNames.Add(item);
		}
	}

	/// <summary>
	/// Resets every result field to default values, using a new importer with no records. The
	/// viewer is re-enabled and unlocked in finally, but exceptions are not caught here. Nothing is
	/// done under the EPANET engine.
	/// </summary>
	public void ReapplyAllLayers() {
		if (formMain.IsEpanetEngine()) {
			return;
		}
		ViewerLock viewerLock = new ViewerLock(formMain.tgis_ViewerWnd_0);
		try {
			AppHelpers.ShowWaitCursor();
			((Control)formMain.tgis_ViewerWnd_0).Enabled = false;
			formMain.tgis_ViewerWnd_0.InvalidateWholeMap();
			// A fresh instance guarantees empty dictionaries, so no record from an earlier import
			// is applied.
			SwmmReportImporter importer = new SwmmReportImporter(formMain);
			for (int i = 0; i < AppConstants.ObjectTypeNames.Length; i++) {
				TGIS_LayerVector layer = (TGIS_LayerVector)formMain.tgis_ViewerWnd_0.Get(AppConstants.ObjectTypeNames[i]);
				importer.ApplyLayerSectionSingle(layer, i);
			}
			if (formMain.GetMeshBuilder().bool_4) {
				formMain.GetMeshBuilder().UpdateMaxValues();
			}
			formMain.gclass1_0.RebuildDatabase();
		} finally {
			AppHelpers.ResetCursor();
			((Control)formMain.tgis_ViewerWnd_0).Enabled = true;
			viewerLock.ReleaseLock();
		}
	}

	/// <summary>
	/// Finds an asterisk line directly followed by the title "Routing Time Step Summary". It then
	/// expects, exactly two lines past the title, the minimum time step line followed by the
	/// average time step line. In each, the second-to-last field is parsed. Any other layout, or
	/// any exception, returns false; minimumTimeStep may already be set when the average line
	/// fails.
	/// </summary>
	internal bool ReadRoutingTimeStep(string reportPath) {
		try {
			if (!File.Exists(reportPath)) {
				return false;
			}
			string[] lines = AppHelpers.ReadTextLines(reportPath);
			int count = 0;
			List<string> fields = new List<string>();
			bool found = false;
			int i;
			for (i = 0; i < lines.Length; i++) {
				string text = lines[i];
				if (string.IsNullOrEmpty(text)) {
					continue;
				}
				text = text.Trim();
				// Lines are trimmed before the asterisk test, so leading spaces are allowed.
				if (text.StartsWith("*******")) {
					i++;
					if (i >= lines.Length) {
						break;
					}
					text = lines[i];
					if (!string.IsNullOrEmpty(text)) {
						text = text.Trim();
						if (AppHelpers.EqualsIgnoreCaseTrimmed(text, "Routing Time Step Summary")) {
							found = true;
							break;
						}
					}
				}
			}
			if (!found) {
				return false;
			}
			// Steps over the closing asterisk line; no blank line may sit between it and the first
			// value line.
			i++;
			i++;
			string line = lines[i].Trim();
			if (!line.StartsWith("Minimum Time Step")) {
				return false;
			}
			AppHelpers.SplitQuotedFields(line, ref fields, ref count);
			// Uses the field before the last one, so the row must end with one trailing field
			// after the number.
			minimumTimeStep = Convert.ToDouble(fields[count - 2]);
			i++;
			line = lines[i].Trim();
			if (!line.StartsWith("Average Time Step")) {
				return false;
			}
			AppHelpers.SplitQuotedFields(line, ref fields, ref count);
			averageTimeStep = Convert.ToDouble(fields[count - 2]);
			return true;
		} catch (Exception ex) {
			Console.Write(ex.ToString());
			return false;
		}
	}

	/// <summary>
	/// Maps a layer index to a link column set: 6 pump, 7 orifice, 8 weir, 9 outlet, and the
	/// six-column conduit set for anything else. Callers pass layer indices, not report section
	/// numbers.
	/// </summary>
	public static FieldCatalog.FieldDefinition[] GetColumnsForSection(int layerIndex) {
		switch (layerIndex) {
		case 6:
			return GetNodeSurchargeColumns();
		case 7:
			return GetNodeFloodingColumns();
		case 8:
			return GetOutfallColumns();
		case 9:
			return GetStorageColumns();
		default:
			return GetNodeInflowColumns();
		}
	}

	/// <summary>
	/// Unit table parallel to GetColumnsForSection for the same index.
	/// </summary>
	public static string[,] GetUnitsForSection(int layerIndex) {
		switch (layerIndex) {
		case 6:
			return PumpFlowUnits;
		case 7:
			return OrificeUnits;
		case 8:
			return WeirUnits;
		case 9:
			return OutletUnits;
		default:
			return GetNodeInflowUnits();
		}
	}

	/// <summary>
	/// Label array parallel to GetColumnsForSection for the same index.
	/// </summary>
	public static string[] GetLabelsForSection(int layerIndex) {
		switch (layerIndex) {
		case 6:
			return GetNodeSurchargeLabels();
		case 7:
			return GetNodeFloodingLabels();
		case 8:
			return GetOutfallLabels();
		case 9:
			return GetStorageLabels();
		default:
			return GetNodeInflowLabels();
		}
	}

	/// <summary>
	/// Scans the project's report file for the first trimmed line starting with "ERROR ". It
	/// returns that line joined by CRLF with the lines after it, up to the next blank line. It
	/// returns null when no such line exists or the file is missing. Read errors propagate after
	/// the streams are closed.
	/// </summary>
	public static string ReadReportFileTitle(FormMain mainForm) {
		string text = null;
		FileStream fileStream = null;
		StreamReader streamReader = null;
		bool found = false;
		int count = 0;
		if (mainForm.gclass1_0 != null && File.Exists(mainForm.gclass1_0.string_111)) {
			try {
				fileStream = new FileStream(mainForm.gclass1_0.string_111, FileMode.Open, FileAccess.Read);
				streamReader = AppHelpers.CreateStreamReader(fileStream);
				string line = streamReader.ReadLine();
				while (line != null) {
					line = line.Trim();
					// Only the first "ERROR " line starts the block; later ones are appended like
					// ordinary lines.
					if (line.StartsWith("ERROR ") && !found) {
						found = true;
						text = line;
						count++;
					} else if (found) {
						if (string.IsNullOrEmpty(line) || count > 5) {
							break;
						}
						text = text + "\r\n" + line;
					}
					line = streamReader.ReadLine();
				}
			} finally {
				if (streamReader != null) {
					streamReader.Close();
				}
				if (fileStream != null) {
					fileStream.Close();
				}
			}
			return text;
		}
		return null;
	}

	/// <summary>
	/// Holds runoff, washoff and groundwater values for one subcatchment, all as report text
	/// defaulting to "0".
	/// </summary>
	public class SubcatchmentRecord {
		public string Name;

		public string[] Values;

		public string[] WashoffValues;

		public string[] RunoffValues;

		public SubcatchmentRecord(string name, int pollutantCount) {
			Name = name;
			// Ten runoff slots filled by RunoffReportFormat and written by ShortName in
			// ApplySubcatchmentLayer.
			Values = new string[Index10];
			RunoffValues = new string[GroundwaterFields.GetDefinitions().Length];
			for (int i = 0; i < Values.Length; i++) {
				Values[i] = "0";
			}
			for (int i = 0; i < RunoffValues.Length; i++) {
				RunoffValues[i] = "0";
			}
			// With no pollutants WashoffValues stays null; ParseSubcatchmentWashoff checks this
			// before copying.
			if (pollutantCount > 0) {
				WashoffValues = new string[pollutantCount];
				for (int i = 0; i < WashoffValues.Length; i++) {
					WashoffValues[i] = "0";
				}
			}
		}
	}

	/// <summary>
	/// Holds node values from four report tables, plus a flag showing whether a surcharge row was
	/// seen.
	/// </summary>
	public class NodeRecord {
		public string Name;

		public string[] Values;

		public bool IsUpdated;

		public NodeRecord(string name) {
			IsUpdated = false;
			Name = name;
			Values = new string[NodeValueCount];
			for (int i = 0; i < Values.Length; i++) {
				// Slot 3, the time of maximum depth, defaults to empty rather than "0".
				if (i == 3) {
					Values[i] = string.Empty;
				} else {
					Values[i] = "0";
				}
			}
		}

		public override string ToString() {
			return Name;
		}

		/// <summary>
		/// Works out Values[12] as rim elevation minus the value in slot 2, for nodes the surcharge
		/// table did not cover. It returns early when the surcharge row was read, the shape cannot
		/// be found, or the shape is on layer ObjectTypeNames[2].
		/// </summary>
		internal void RecalculateDepth() {
			FormMain formMain = AppContext.MainForm;
			if (IsUpdated) {
				return;
			}
			TGIS_Shape shape = formMain.gclass27_0.method_61(Name);
			if (shape == null) {
				return;
			}
			if (AppHelpers.EqualsIgnoreCaseTrimmed(((TGIS_Layer)shape.Layer).Name, AppConstants.ObjectTypeNames[2])) {
				return;
			}
			// Rim elevation is InvertElev plus Depth from the shape; missing or unreadable fields
			// count as 0.
			double rimElevation = AppHelpers.ParseDoubleOrZero(AppHelpers.GetShapeFieldString(shape, "InvertElev")) + AppHelpers.ParseDoubleOrZero(AppHelpers.GetShapeFieldString(shape, "Depth"));
			// A ground level from HydraulicPanel.method_166 replaces the rim when it is higher.
			if (formMain.HydraulicPanel.method_166(Name, out float groundLevel) && groundLevel > rimElevation) {
				rimElevation = groundLevel;
			}
			// With invert 100, depth 3 and slot 2 "101.25", slot 12 becomes "1.75", rounded to
			// three decimals.
			double maxHgl = AppHelpers.ParseDoubleOrZero(Values[2]);
			Values[Index12] = Math.Round(rimElevation - maxHgl, 3).ToString();
		}
	}

	/// <summary>
	/// Eight storage values defaulting to "0"; StorageReportFormat fills them.
	/// </summary>
	public class StorageRecord {
		public string Name;

		public string[] Values;

		public StorageRecord(string name) {
			Name = name;
			Values = new string[8];
			for (int i = 0; i < Values.Length; i++) {
				Values[i] = "0";
			}
		}
	}

	/// <summary>
	/// Flow values for one outfall and one loading slot per pollutant; LoadingValues is null when
	/// the count is 0.
	/// </summary>
	public class OutfallRecord {
		public string Name;

		public string[] Values;

		public string[] LoadingValues;

		public OutfallRecord(string name, int pollutantCount) {
			Name = name;
			Values = new string[4];
			for (int i = 0; i < Values.Length; i++) {
				Values[i] = "0";
			}
			if (pollutantCount > 0) {
				LoadingValues = new string[pollutantCount];
				for (int j = 0; j < LoadingValues.Length; j++) {
					LoadingValues[j] = "0";
				}
			}
		}
	}

	/// <summary>
	/// Seven link values with slot 1, the time of maximum, defaulting to empty, plus one pollutant
	/// slot per pollutant (null when there are none). Type is set by ParseLinkFlow.
	/// </summary>
	public class LinkRecord {
		public string Name;

		public string Type;

		public string[] Values;

		public string[] PollutantValues;

		public LinkRecord(string name, int pollutantCount) {
			Name = name;
			Values = new string[7];
			for (int i = 0; i < Values.Length; i++) {
				if (i == 1) {
					Values[i] = string.Empty;
				} else {
					Values[i] = "0";
				}
			}
			if (pollutantCount > 0) {
				PollutantValues = new string[pollutantCount];
				for (int j = 0; j < PollutantValues.Length; j++) {
					PollutantValues[j] = "0";
				}
			}
		}
	}

	/// <summary>
	/// Values holds the five surcharge hours. ClassValues (6) and SurchargeValues (9) start as "0",
	/// except SurchargeValues[4], which starts empty.
	/// </summary>
	public class ConduitRecord {
		public string Name;

		public string[] Values;

		public string[] ClassValues;

		public string[] SurchargeValues;

		internal bool IsUpdated;

		public ConduitRecord(string name) {
			Name = name;
			IsUpdated = false;
			Values = new string[5];
			ClassValues = new string[6];
			SurchargeValues = new string[9];
			for (int i = 0; i < Values.Length; i++) {
				Values[i] = "0";
			}
			for (int j = 0; j < ClassValues.Length; j++) {
				ClassValues[j] = "0";
			}
			for (int k = 0; k < SurchargeValues.Length; k++) {
				SurchargeValues[k] = "0";
			}
			SurchargeValues[4] = string.Empty;
		}
	}

	/// <summary>
	/// Nine pumping values in Pump*Index order, all defaulting to "0".
	/// </summary>
	public class PumpRecord {
		public string Name;

		public string[] Values;

		public PumpRecord(string name) {
			Name = name;
			Values = new string[9];
			for (int i = 0; i < Values.Length; i++) {
				Values[i] = "0";
			}
		}
	}
}
