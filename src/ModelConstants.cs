/*
 * Holds the fixed vocabulary of an EPANET-style water network model: section headers, option and
 * keyword tables, default value rows, column index constants and the names of the six object
 * groups (junctions, reservoirs, tanks, pipes, pumps, valves). Localized field-definition arrays
 * and label lists are built lazily on first access from Localizer2 strings and kept in private
 * static caches. ResetCache empties every cache so the next accessor call rebuilds it, for example
 * in the current language. The default rows, column constants and field-definition arrays are
 * parallel by position, so an index such as TankMixModelColumn selects the same column in all
 * three. Helper methods map group names to group indexes and group indexes to column lists,
 * combo-box choices and label columns.
 */
using System;
using System.Collections.Generic;

internal partial class ModelConstants
{
	public const int MaxIntValue = 2147483647;

	/// <summary>
	/// SwmmText and Epanet2Text drive ToShortTitle, and Swmm5Text and Epanet2Text drive
	/// ToLegacyTitle; both methods use an ordinal, case-sensitive Replace.
	/// </summary>
	public const string SwmmText = "SWMM";

	public const string Swmm5Text = "SWMM5";

	public const string EpanetText = "EPANET";

	public const string Epanet2Text = "EPANET2";

	public const int MaxIdLength = 31;

	/// <summary>
	/// The three key caches start null and are filled by the first call to ProjectKey,
	/// LegacyProjectKey and ProjectKeyAlt respectively; ResetCache sets them back to null.
	/// </summary>
	private static string projectKey;

	private static string legacyProjectKey;

	private static string projectKeyAlt;

	public const int ColumnLimit = 20;

	public const int ColumnIndex0 = 0;

	public const int ColumnIndex1 = 1;

	public const int ColumnIndex2 = 2;

	public const int ColumnIndex3 = 3;

	public const int ColumnIndex4 = 4;

	public const int ColumnIndex5 = 5;

	public const int ColumnIndex6 = 6;

	public const int ColumnIndex7 = 7;

	public const int ColumnIndex8 = 8;

	public const int ColumnIndex9 = 9;

	public const int ColumnIndex10 = 10;

	public const int ColumnIndex11 = 11;

	public const int ColumnIndex12 = 12;

	public const int ColumnIndex13 = 13;

	/// <summary>
	/// Positions 0 to 4 hold the same kind of field in every object list. Node lists hold Name, X,
	/// Y, Descript, Tag and link lists hold Name, InletNode, OutletNode, Descript, Tag, which is
	/// why XColumn equals InletNodeColumn and YColumn equals OutletNodeColumn.
	/// </summary>
	public const int DescriptionColumn = 3;

	public const int TagColumn = 4;

	public const int XColumn = 1;

	public const int YColumn = 2;

	public const int InletNodeColumn = 1;

	public const int OutletNodeColumn = 2;

	/// <summary>
	/// These indexes address OptionDefaults, which has 45 entries, so OptionIndex44 is the highest
	/// valid index.
	/// </summary>
	public const int OptionIndex0 = 0;

	public const int OptionIndex1 = 1;

	public const int OptionIndex2 = 2;

	public const int OptionIndex3 = 3;

	public const int OptionIndex4 = 4;

	public const int OptionIndex5 = 5;

	public const int OptionIndex6 = 6;

	public const int OptionIndex7 = 7;

	public const int OptionIndex8 = 8;

	public const int OptionIndex9 = 9;

	public const int OptionIndex10 = 10;

	public const int OptionIndex11 = 11;

	public const int OptionIndex12 = 12;

	public const int OptionIndex13 = 13;

	public const int OptionIndex14 = 14;

	public const int OptionIndex15 = 15;

	public const int OptionIndex16 = 16;

	public const int OptionIndex17 = 17;

	public const int OptionIndex18 = 18;

	public const int OptionIndex19 = 19;

	public const int OptionIndex20 = 20;

	public const int OptionIndex21 = 21;

	public const int OptionIndex22 = 22;

	public const int OptionIndex23 = 23;

	public const int OptionIndex24 = 24;

	public const int OptionIndex25 = 25;

	public const int OptionIndex26 = 26;

	public const int OptionIndex27 = 27;

	public const int OptionIndex28 = 28;

	public const int OptionIndex29 = 29;

	public const int OptionIndex30 = 30;

	public const int OptionIndex31 = 31;

	public const int OptionIndex32 = 32;

	public const int OptionIndex33 = 33;

	public const int OptionIndex34 = 34;

	public const int OptionIndex35 = 35;

	public const int OptionIndex36 = 36;

	public const int OptionIndex37 = 37;

	public const int OptionIndex38 = 38;

	public const int OptionIndex39 = 39;

	public const int OptionIndex40 = 40;

	public const int OptionIndex41 = 41;

	public const int OptionIndex42 = 42;

	public const int OptionIndex43 = 43;

	public const int OptionIndex44 = 44;

	/// <summary>
	/// Reservoir-specific columns start after the five shared ones and end at 10, matching the 11
	/// entries of both ReservoirDefaults and the reservoir field list.
	/// </summary>
	public const int ReservoirHeadColumn = 5;

	public const int ReservoirHeadPatternColumn = 6;

	public const int ReservoirInitQualityColumn = 7;

	public const int ReservoirSourceQualityColumn = 8;

	public const int ReservoirSourcePatternColumn = 9;

	public const int ReservoirSourceTypeColumn = 10;

	/// <summary>
	/// Tank columns run from 5 to 19, so TankOverflowColumn is the last entry of both the 20-entry
	/// TankDefaults and the 20-entry tank field list.
	/// </summary>
	public const int TankElevationColumn = 5;

	public const int TankInitLevelColumn = 6;

	public const int TankMinLevelColumn = 7;

	public const int TankMaxLevelColumn = 8;

	public const int TankDiameterColumn = 9;

	public const int TankMinVolumeColumn = 10;

	public const int TankVolumeCurveColumn = 11;

	public const int TankMixModelColumn = 12;

	public const int TankMixFractionColumn = 13;

	public const int TankReactionCoefColumn = 14;

	public const int TankInitQualityColumn = 15;

	public const int TankSourceQualityColumn = 16;

	public const int TankSourcePatternColumn = 17;

	public const int TankSourceTypeColumn = 18;

	public const int TankOverflowColumn = 19;

	/// <summary>
	/// GetTsFilePath joins this name to a directory path to build its path.
	/// </summary>
	public const string IniFileName = "epanet2.ini";

	/// <summary>
	/// The first six names use the same order as the group constants, so JunctionsGroup 0 through
	/// ValvesGroup 5 index the matching name here.
	/// </summary>
	public static readonly string[] NodeTypeNames = new string[8]
	{
		"Junction",
		"Reservoir",
		"Tank",
		"Pipe",
		"Pump",
		"Valve",
		"Pattern",
		"Curve"
	};

	public static readonly string[] LossTypeNames = new string[4] { "VOLUME", "PUMP", "EFFICIENCY", "HEADLOSS" };

	/// <summary>
	/// These values index QualityTypeNames; for example QualityAge is 3, which selects "Age".
	/// </summary>
	public const int QualityNone = 0;

	public const int QualityChemical = 1;

	public const int QualityTrace = 2;

	public const int QualityAge = 3;

	public static readonly string[] QualityTypeNames = new string[4] { "None", "Chemical", "Trace", "Age" };

	/// <summary>
	/// Offered as combo choices for the source-type column of junctions, reservoirs and tanks by
	/// GetChoicesForGroup; its entries are the same strings as SourceTypeNames.
	/// </summary>
	public static readonly string[] QualityParamNames = new string[4] { "CONCEN", "MASS", "SETPOINT", "FLOWPACED" };

	/// <summary>
	/// The FlowUnits constants below index this array and FlowUnitLabels in parallel; for example
	/// FlowUnitsLps is 5, giving the keyword "LPS" and the label "L/s".
	/// </summary>
	public static readonly string[] FlowUnitNames = new string[10] { "CFS", "GPM", "MGD", "IMGD", "AFD", "LPS", "LPM", "MLD", "CMH", "CMD" };

	public const int FlowUnitsCfs = 0;

	public const int FlowUnitsGpm = 1;

	public const int FlowUnitsMgd = 2;

	public const int FlowUnitsImgd = 3;

	public const int FlowUnitsAfd = 4;

	public const int FlowUnitsLps = 5;

	public const int FlowUnitsLpm = 6;

	public const int FlowUnitsMld = 7;

	public const int FlowUnitsCmh = 8;

	public const int FlowUnitsCmd = 9;

	/// <summary>
	/// This array is readonly rather than const because its last two labels join "m" with a
	/// resource string, which is only known at run time when the type is initialized.
	/// </summary>
	public static readonly string[] FlowUnitLabels = new string[10]
	{
		"cfs",
		"gpm",
		"mgd",
		"imgd",
		"afd",
		"L/s",
		"lpm",
		"ML/d",
		"m" + PCSWMM.Properties.Resources.strSuper3 + "/hr",
		"m" + PCSWMM.Properties.Resources.strSuper3 + "/day"
	};

	public static readonly string[] ConcentrationUnitNames = new string[2] { "mg/L", "ug/L" };

	/// <summary>
	/// Junction-specific columns 5 to 13 follow the shared five and end at
	/// JunctionSourceTypeColumn, the last of the 14 junction fields.
	/// </summary>
	public const int JunctionElevationColumn = 5;

	public const int JunctionBaseDemandColumn = 6;

	public const int JunctionDemandPatternColumn = 7;

	public const int JunctionDemandCategoriesColumn = 8;

	public const int JunctionEmitterCoefColumn = 9;

	public const int JunctionInitQualityColumn = 10;

	public const int JunctionSourceQualityColumn = 11;

	public const int JunctionSourcePatternColumn = 12;

	public const int JunctionSourceTypeColumn = 13;

	/// <summary>
	/// One default per junction column, by position. JunctionDefaults[JunctionSourceTypeColumn] is
	/// "CONCEN", which is also QualityParamNames[0], the first choice that GetChoicesForGroup
	/// offers for that column.
	/// </summary>
	public static readonly string[] JunctionDefaults = new string[14]
	{
		"",
		"0",
		"0",
		"",
		"",
		"0",
		"0",
		"",
		"1",
		"0",
		"0",
		"0",
		"",
		"CONCEN"
	};

	/// <summary>
	/// Cache for JunctionColumnList, null until the first call and after ResetCache.
	/// </summary>
	private static FieldCatalog.FieldDefinition[] junctionColumns;

	public const string Elevation = "Elevation";

	/// <summary>
	/// Cache for DemandLabel, filled on first call.
	/// </summary>
	private static string demandLabel;

	/// <summary>
	/// One default per reservoir column; the last entry, "CONCEN", sits at
	/// ReservoirSourceTypeColumn (10).
	/// </summary>
	public static readonly string[] ReservoirDefaults = new string[11] { "", "0", "0", "", "", "0", "", "0", "0", "", "CONCEN" };

	private static FieldCatalog.FieldDefinition[] reservoirColumns;

	/// <summary>
	/// One default per tank column. For example TankDefaults[TankMixModelColumn] is "MIXED", the
	/// first MixingModelNames entry, and TankDefaults[TankOverflowColumn] is "No", which appears in
	/// YesNoValues.
	/// </summary>
	public static readonly string[] TankDefaults = new string[20]
	{
		"", "0", "0", "", "", "0", "10", "0", "20", "50",
		"0", "", "MIXED", "0", "-99", "0", "0", "", "CONCEN", "No"
	};

	private static FieldCatalog.FieldDefinition[] tankColumns;

	/// <summary>
	/// One default per pipe column. PipeLengthColumn selects "1000", PipeDiameterColumn "12",
	/// PipeRoughnessColumn "100" and PipeStatusColumn "Open", which is also the first
	/// PipeStatusValues choice.
	/// </summary>
	public static readonly string[] PipeDefaults = new string[14]
	{
		"", "", "", "", "", "1000", "12", "100", "0", "Open",
		"-99", "-99", "NO", "NO"
	};

	/// <summary>
	/// Pipe columns 5 to 13; the last two positions, controls and rules, are filled by the
	/// ControlRulesProperty and SimpleRuleManager providers rather than by a local FieldDefinition.
	/// </summary>
	public const int PipeLengthColumn = 5;

	public const int PipeDiameterColumn = 6;

	public const int PipeRoughnessColumn = 7;

	public const int PipeLossCoefColumn = 8;

	public const int PipeStatusColumn = 9;

	public const int PipeBulkCoefColumn = 10;

	public const int PipeWallCoefColumn = 11;

	public const int PipeControlsColumn = 12;

	public const int PipeRulesColumn = 13;

	private static FieldCatalog.FieldDefinition[] pipeColumns;

	public const string Diameter = "Diameter";

	/// <summary>
	/// One default per pump column; PumpSpeedColumn selects "1" and PumpStatusColumn selects
	/// "Open".
	/// </summary>
	public static readonly string[] PumpDefaults = new string[15]
	{
		"", "", "", "", "", "", "0", "1", "", "Open",
		"", "0", "", "NO", "NO"
	};

	/// <summary>
	/// Pump columns 5 to 14, with controls and rules again in the final two positions.
	/// </summary>
	public const int PumpCurveColumn = 5;

	public const int PumpPowerColumn = 6;

	public const int PumpSpeedColumn = 7;

	public const int PumpPatternColumn = 8;

	public const int PumpStatusColumn = 9;

	public const int PumpEfficiencyCurveColumn = 10;

	public const int PumpEnergyPriceColumn = 11;

	public const int PumpPricePatternColumn = 12;

	public const int PumpControlsColumn = 13;

	public const int PumpRulesColumn = 14;

	private static FieldCatalog.FieldDefinition[] pumpColumns;

	/// <summary>
	/// One default per valve column; ValveTypeColumn selects "PRV", the first ValveTypeCodes entry,
	/// and ValveStatusColumn selects "None", the first StatusValues entry.
	/// </summary>
	public static readonly string[] ValveDefaults = new string[13]
	{
		"", "", "", "", "", "12", "PRV", "0", "", "0",
		"None", "NO", "NO"
	};

	/// <summary>
	/// Valve columns 5 to 12, ending with controls at 11 and rules at 12.
	/// </summary>
	public const int ValveDiameterColumn = 5;

	public const int ValveTypeColumn = 6;

	public const int ValveSettingColumn = 7;

	public const int ValveHeadlossCurveColumn = 8;

	public const int ValveLossCoefColumn = 9;

	public const int ValveStatusColumn = 10;

	public const int ValveControlsColumn = 11;

	public const int ValveRulesColumn = 12;

	private static FieldCatalog.FieldDefinition[] valveColumns;

	/// <summary>
	/// 45 option defaults indexed by the OptionIndex constants. The first 11 line up with
	/// OptionLabels: "GPM" is Flow Units, "H-W" is Headloss Formula, "40" is Maximum Trials,
	/// "Continue" is If Unbalanced and "No" is Status Report. Index 41 holds "DDA", the first
	/// DemandModelNames entry.
	/// </summary>
	public static readonly string[] OptionDefaults = new string[45]
	{
		"GPM", "H-W", "1.0", "1.0", "40", "0.001", "Continue", "1", "1.0", "0.5",
		"No", "None", "mg/L", "1.0", "", "0.01", "", "1", "First", "0",
		"0", "0", "0", "0", "1:00", "0:05", "1:00", "0:00", "1:00", "0:00",
		"12 am", "None", "75", "0", "", "0", "2", "10", "0", "0",
		"0", "DDA", "0", "0.1", "0.5"
	};

	public static readonly int[] ReservoirRelatedIndices = new int[9] { 1, 2, 3, 9, 12, 13, 16, 19, 24 };

	public static readonly int[] PipeRelatedIndices = new int[6] { 4, 5, 6, 10, 17, 25 };

	/// <summary>
	/// Section constants index both SectionHeaders and the localized SectionHeaderList. Index 28
	/// has no constant of its own, and SectionUnknown (99) lies outside both arrays, so it must not
	/// be used as an index.
	/// </summary>
	public const int SectionTitle = 0;

	public const int SectionJunctions = 1;

	public const int SectionReservoirs = 2;

	public const int SectionTanks = 3;

	public const int SectionPipes = 4;

	public const int SectionPumps = 5;

	public const int SectionValves = 6;

	public const int SectionControls = 7;

	public const int SectionRules = 8;

	public const int SectionDemands = 9;

	public const int SectionRoughness = 10;

	public const int SectionEnergy = 11;

	public const int SectionEmitters = 12;

	public const int SectionSources = 13;

	public const int SectionPatterns = 14;

	public const int SectionCurves = 15;

	public const int SectionQuality = 16;

	public const int SectionStatus = 17;

	public const int SectionReactions = 18;

	public const int SectionMixing = 19;

	public const int SectionReport = 20;

	public const int SectionTimes = 21;

	public const int SectionOptions = 22;

	public const int SectionEnd = 23;

	public const int SectionCoordinates = 24;

	public const int SectionVertices = 25;

	public const int SectionLabels = 26;

	public const int SectionBackdrop = 27;

	public const int SectionTags = 29;

	public const int SectionUnknown = 99;

	/// <summary>
	/// Each entry is an opening bracket followed by the section word, with no closing bracket;
	/// position n matches the section constant with value n.
	/// </summary>
	public static readonly string[] SectionHeaders = new string[30]
	{
		"[TITLE", "[JUNCTIONS", "[RESERVOIRS", "[TANKS", "[PIPES", "[PUMPS", "[VALVES", "[CONTROLS", "[RULES", "[DEMANDS",
		"[ROUGHNESS", "[ENERGY", "[EMITTERS", "[SOURCES", "[PATTERNS", "[CURVES", "[QUALITY", "[STATUS", "[REACTIONS", "[MIXING",
		"[REPORT", "[TIMES", "[OPTIONS", "[END", "[COORDINATES", "[VERTICES", "[LABELS", "[BACKDROP", "[DIAMETERS", "[TAGS"
	};

	/// <summary>
	/// Cache for SectionHeaderList, parallel by position to SectionHeaders.
	/// </summary>
	private static string[] sectionHeaderList;

	/// <summary>
	/// Each option keyword is cut to four letters, except "MAP", which is three. Position 14 is an
	/// empty string.
	/// </summary>
	public static readonly string[] OptionKeywords = new string[24]
	{
		"UNIT", "HEAD", "SPEC", "VISC", "TRIA", "ACCU", "UNBA", "PATT", "DEMA", "EMIT",
		"STAT", "QUAL", "PRES", "DIFF", "", "TOLE", "SEGM", "MAP", "FLOW", "MINI",
		"REQU", "CHEC", "MAXC", "DAMP"
	};

	/// <summary>
	/// Indexes into OptionKeywords: 21 is "CHEC", 22 is "MAXC" and 23 is "DAMP".
	/// </summary>
	public const int CheckFrequencyKeyword = 21;

	public const int MaxCheckKeyword = 22;

	public const int DampLimitKeyword = 23;

	public static readonly string[] TimeKeywordsGroup = new string[6] { "GLOBAL", "PUMP", "EFFIC", "PRICE", "PATTERN", "DEMAND" };

	public static readonly string[] TimeKeywords = new string[8] { "DURA", "HYDR", "QUAL", "PATT", "REPO", "STAR", "RULE", "MINI" };

	public static readonly string[] StatisticKeywords = new string[5] { "NONE", "AVERAGE", "MINIMUM", "MAXIMUM", "RANGE" };

	public static readonly string[] TimeUnitKeywords = new string[5] { "DAY", "HR", "HOUR", "MIN", "SEC" };

	/// <summary>
	/// Choices for the pipe status column; the Open and Closed constants below equal the first two
	/// entries.
	/// </summary>
	public static readonly string[] PipeStatusValues = new string[3] { "Open", "Closed", "CV" };

	public const string Open = "Open";

	public const string Closed = "Closed";

	public static readonly string[] QualityKeywords = new string[7] { "ORDER", "GLOBAL", "LIMIT", "ROUGH", "BULK", "WALL", "TANK" };

	/// <summary>
	/// Indexes into QualityKeywords: 4 is "BULK", 5 is "WALL" and 6 is "TANK".
	/// </summary>
	public const int BulkKeyword = 4;

	public const int WallKeyword = 5;

	public const int TankKeyword = 6;

	public static readonly string[] ReactionOrderNames = new string[2] { "Zero", "First" };

	public static readonly string[] SourceTypeNames = new string[4] { "CONCEN", "MASS", "SETPOINT", "FLOWPACED" };

	public static readonly string[] PumpKeywords = new string[4] { "POWER", "PATTERN", "HEAD", "SPEED" };

	public static readonly string[] MixingModelNames = new string[4] { "MIXED", "2COMP", "FIFO", "LIFO" };

	public static readonly string[] SolverMethodCodes = new string[3] { "SE", "ME", "RK" };

	public static readonly string[] OpenClosedValues = new string[2] { "OPEN", "CLOSED" };

	public static readonly string[] ValveTypeCodes = new string[6] { "PRV", "PSV", "PBV", "FCV", "TCV", "GPV" };

	/// <summary>
	/// Index into ValveTypeCodes; position 5 is "GPV".
	/// </summary>
	public const int GpvValveType = 5;

	/// <summary>
	/// Choices for the valve status column, listed with GetChoicesForGroup under group 5, column
	/// 10.
	/// </summary>
	public static readonly string[] StatusValues = new string[3] { "None", "Open", "Closed" };

	public static readonly string[] YesNoValues = new string[2] { "Yes", "No" };

	/// <summary>
	/// Group indexes 0 to 2 are nodes and 3 to 5 are links, as tested by IsNodeGroupIndex and
	/// IsLinkGroupIndex. Methods in this class use 10 for a name that matches no group.
	/// </summary>
	public const int JunctionsGroup = 0;

	public const int ReservoirsGroup = 1;

	public const int TanksGroup = 2;

	public const int PipesGroup = 3;

	public const int PumpsGroup = 4;

	public const int ValvesGroup = 5;

	/// <summary>
	/// GetObjectGroupIndex searches these names in order, and the position of the match becomes the
	/// group index.
	/// </summary>
	public static readonly string[] ObjectGroupNames = new string[6] { "Junctions", "Reservoirs", "Tanks", "Pipes", "Pumps", "Valves" };

	/// <summary>
	/// Caches for InletLabelList, OutletLabelList and NodeLabelList; NodeLabelList reads its first
	/// entry from InletLabelList.
	/// </summary>
	private static string[] inletLabelList;

	private static string[] outletLabelList;

	private static string[] nodeLabelList;

	/// <summary>
	/// Positions 1 to 3 of NodeLabelList, after the shared first entry.
	/// </summary>
	internal const int NodeLabelIndex1 = 1;

	internal const int NodeLabelIndex2 = 2;

	internal const int NodeLabelIndex3 = 3;

	/// <summary>
	/// Caches for the option, time, energy, report and pattern field lists, each filled by its
	/// Build method on first access.
	/// </summary>
	private static FieldCatalog.FieldDefinition[] optionColumns;

	private static FieldCatalog.FieldDefinition[] timeColumns;

	private static FieldCatalog.FieldDefinition[] energyColumns;

	private static FieldCatalog.FieldDefinition[] reportColumns;

	private static FieldCatalog.FieldDefinition[] patternColumns;

	/// <summary>
	/// Option column 7 is the button-style entry in the option field list; OptionDefaults and
	/// OptionLabels at the same index hold "1" and "Default Pattern".
	/// </summary>
	public const int OptionPatternColumn = 7;

	public const int OptionColumn11 = 11;

	public const int OptionColumn12 = 12;

	public const int OptionColumn13 = 13;

	public const int OptionColumn14 = 14;

	public const int OptionColumn15 = 15;

	public const int OptionColumn16 = 16;

	/// <summary>
	/// Choice lists whose first entry is the OptionDefaults value at the matching option: "H-W",
	/// "Stop"/"Continue", "No" and "DDA" all appear in OptionDefaults.
	/// </summary>
	public static readonly string[] HeadlossFormulaNames = new string[3] { "H-W", "D-W", "C-M" };

	public static readonly string[] UnbalancedNames = new string[2] { "Stop", "Continue" };

	public static readonly string[] StatusReportNames = new string[3] { "No", "Yes", "Full" };

	public static readonly string[] DemandModelNames = new string[2] { "DDA", "PDA" };

	public const int SettingIndex0 = 0;

	public const int SettingIndex1 = 1;

	public const int SettingIndex3 = 3;

	/// <summary>
	/// Index into ReactionOrderChoices, where position 1 is "First"; this equals
	/// OptionDefaults[18].
	/// </summary>
	public const int FirstOrderIndex = 1;

	public static readonly string[] ReactionOrderChoices = new string[2] { "Zero", "First" };

	/// <summary>
	/// The report field list has nine entries; ReportIndex8 is its last, the only combo-list
	/// column, and ReportIndex7 is the last edit column before it.
	/// </summary>
	public const int ReportIndex7 = 7;

	/// <summary>
	/// Public and set only by BuildReportColumns, so it stays null until ReportColumnList has been
	/// called once. ResetCache does not clear it; it is replaced when the report list is next
	/// rebuilt.
	/// </summary>
	public static FieldCatalog.FieldDefinition EnergyUseColumn;

	public const int MarkerValue = 888;

	public const int ReportIndex8 = 8;

	public static readonly string[] StatisticNames = new string[5] { "None", "Average", "Minimum", "Maximum", "Range" };

	/// <summary>
	/// Index into StatisticNames; position 2 is "Minimum".
	/// </summary>
	public const int StatisticIndex2 = 2;

	/// <summary>
	/// Cache for TimeSeriesDemandList; the series constants below index its four node entries.
	/// </summary>
	private static FieldCatalog.FieldDefinition[] timeSeriesDemandColumns;

	/// <summary>
	/// Node series positions: 0 demand, 2 pressure and 3 quality. Position 1, the head series, has
	/// no constant.
	/// </summary>
	public const int NodeDemandSeries = 0;

	public const int NodePressureSeries = 2;

	public const int NodeQualitySeries = 3;

	/// <summary>
	/// A mutable static read when TimeSeriesColumnList builds its first entry, so a new value only
	/// affects lists built after ResetCache.
	/// </summary>
	internal static string TsFlowName = "TSFlow";

	private static FieldCatalog.FieldDefinition[] timeSeriesColumns;

	/// <summary>
	/// Link series positions in TimeSeriesColumnList: 0 flow, 3 quality and 8 absolute flow; the
	/// flow entries at 0 and 8 are the ones given six shown digits.
	/// </summary>
	public const int LinkFlowSeries = 0;

	public const int LinkQualitySeries = 3;

	public const int LinkAbsFlowSeries = 8;

	/// <summary>
	/// Display labels for the first 11 option slots, in the same order as the first 11
	/// OptionDefaults.
	/// </summary>
	internal static readonly string[] OptionLabels = new string[11]
	{
		"Flow Units", "Headloss Formula", "Specific Gravity", "Relative Viscosity", "Maximum Trials", "Accuracy", "If Unbalanced", "Default Pattern", "Demand Multiplier", "Emitter Exponent",
		"Status Report"
	};

	/// <summary>
	/// Runs once before the first use of the type.
	/// </summary>
	static ModelConstants()
	{
		// The private caches are already null by default, so the useful effect here is the
		// CoordinateWriter reset that ResetCache ends with.
		ResetCache();
	}

	/// <summary>
	/// Sets every private cache to null so that the next accessor rebuilds it from Localizer2,
	/// which picks up a language change. Callers should not reuse arrays they fetched earlier,
	/// because those arrays stay as they were built.
	/// </summary>
	public static void ResetCache()
	{
		projectKey = null;
		junctionColumns = null;
		reservoirColumns = null;
		tankColumns = null;
		pipeColumns = null;
		pumpColumns = null;
		valveColumns = null;
		optionColumns = null;
		timeColumns = null;
		energyColumns = null;
		reportColumns = null;
		patternColumns = null;
		timeSeriesDemandColumns = null;
		timeSeriesColumns = null;
		legacyProjectKey = null;
		projectKeyAlt = null;
		inletLabelList = null;
		outletLabelList = null;
		sectionHeaderList = null;
		demandLabel = null;
		nodeLabelList = null;
		// Attribute definitions in CoordinateWriter are reset together with these caches, so one
		// call invalidates both.
		CoordinateWriter.ResetAttributeDefinitions();
	}

	/// <summary>
	/// Returns the string for ID "9291" from GetLocalizedString, looking it up once and then
	/// returning the cached value; BuildPatternColumns appends it to a description.
	/// </summary>
	[System.Runtime.CompilerServices.SpecialName]
	public static string ProjectKey()
	{
		if (projectKey == null)
		{
			projectKey = Localizer2.GetLocalizedString("9291");
		}
		return projectKey;
	}

	/// <summary>
	/// Looks up name "9228" through GetLocalizedName once and caches it; TimeSeriesDemandList asks
	/// Localizer2 for the same ID independently.
	/// </summary>
	[System.Runtime.CompilerServices.SpecialName]
	public static string LegacyProjectKey()
	{
		if (legacyProjectKey == null)
		{
			legacyProjectKey = Localizer2.GetLocalizedName("9228");
		}
		return legacyProjectKey;
	}

	/// <summary>
	/// Looks up name "9229" through GetLocalizedName once and caches it until ResetCache.
	/// </summary>
	[System.Runtime.CompilerServices.SpecialName]
	public static string ProjectKeyAlt()
	{
		if (projectKeyAlt == null)
		{
			projectKeyAlt = Localizer2.GetLocalizedName("9229");
		}
		return projectKeyAlt;
	}

	/// <summary>
	/// Lazy accessor that returns the cached junction field array, building it first when it is
	/// null; callers get the shared array itself.
	/// </summary>
	[System.Runtime.CompilerServices.SpecialName]
	public static FieldCatalog.FieldDefinition[] JunctionColumnList()
	{
		if (junctionColumns == null)
		{
			BuildJunctionColumns();
		}
		return junctionColumns;
	}

	/// <summary>
	/// Builds 14 junction field definitions in column order, so positions match the junction column
	/// constants and JunctionDefaults. Each entry gets a localized caption, a layer field name, an
	/// edit style, a TatukGIS field type, an optional width and a localized description.
	/// </summary>
	private static void BuildJunctionColumns()
	{
		// The shared first five fields use the same caption IDs in every node list; only their
		// descriptions differ by object type.
		junctionColumns = new FieldCatalog.FieldDefinition[14]
		{
			new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedString("119"), "Name", FieldCatalog.TEditStyle.esEdit, TatukGIS.NDK.TGIS_FieldType.String).WithDescriptionText(Localizer2.GetLocalizedString("2993")),
			new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedString("269"), "X", FieldCatalog.TEditStyle.esEdit, TatukGIS.NDK.TGIS_FieldType.Float).WithDescriptionText(Localizer2.GetLocalizedString("2994")),
			new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedString("270"), "Y", FieldCatalog.TEditStyle.esEdit, TatukGIS.NDK.TGIS_FieldType.Float).WithDescriptionText(Localizer2.GetLocalizedString("2995")),
			new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedString("1811"), "Descript", FieldCatalog.TEditStyle.esButton, TatukGIS.NDK.TGIS_FieldType.String, 255).WithDescriptionText(Localizer2.GetLocalizedString("2921")),
			new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedString("2881"), "Tag", FieldCatalog.TEditStyle.esEdit, TatukGIS.NDK.TGIS_FieldType.String, 255).WithDescriptionText(Localizer2.GetLocalizedString("2922")),
			new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedString("459"), Elevation, FieldCatalog.TEditStyle.esEdit, TatukGIS.NDK.TGIS_FieldType.Float).WithDescriptionText(Localizer2.GetLocalizedString("9300")).WithUnitSuffixes(AppConstants.QuestionCaption, AppConstants.WarningCaption),
			new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedString("9301"), "BaseDemand", FieldCatalog.TEditStyle.esEdit, TatukGIS.NDK.TGIS_FieldType.Float).WithDescriptionText(Localizer2.GetLocalizedString("9302")),
			new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedString("9303"), "DemandPat", FieldCatalog.TEditStyle.esButton, TatukGIS.NDK.TGIS_FieldType.String).WithDescriptionText(Localizer2.GetLocalizedString("9304")),
			new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedString("9305"), "DemandCat", FieldCatalog.TEditStyle.esButton, TatukGIS.NDK.TGIS_FieldType.Float).WithDescriptionText(Localizer2.GetLocalizedString("9306")),
			new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedString("9307"), "EmitCoef", FieldCatalog.TEditStyle.esEdit, TatukGIS.NDK.TGIS_FieldType.Float).WithDescriptionText(Localizer2.GetLocalizedString("9308")),
			new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedString("9309"), "InitQual", FieldCatalog.TEditStyle.esEdit, TatukGIS.NDK.TGIS_FieldType.Float).WithDescriptionText(Localizer2.GetLocalizedString("9310")),
			new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedString("9311"), "SrcQual", FieldCatalog.TEditStyle.esEdit, TatukGIS.NDK.TGIS_FieldType.Float).WithDescriptionText(Localizer2.GetLocalizedString("9312")),
			new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedString("9313"), "SrcPattern", FieldCatalog.TEditStyle.esButton, TatukGIS.NDK.TGIS_FieldType.String).WithDescriptionText(Localizer2.GetLocalizedString("9314")),
			new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedString("9315"), "SrcType", FieldCatalog.TEditStyle.esComboList, TatukGIS.NDK.TGIS_FieldType.String, 10).WithDescriptionText(Localizer2.GetLocalizedString("9316"))
		};
		// For Chinese only, the text of AppConstants.DisplayLabels()[1] inside the Name, X and Y
		// descriptions is swapped for the EPANETJunc resource string.
		if (Localizer2.GetLanguage() == Localizer2.Languages.Chinese)
		{
			string label = AppConstants.DisplayLabels()[1];
			// An empty label is skipped because string.Replace throws when the search value is
			// empty, and a null label would throw as well.
			if (!string.IsNullOrEmpty(label))
			{
				junctionColumns[0].DescriptionText = junctionColumns[0].DescriptionText.Replace(label, PCSWMM.Properties.Resources.EPANETJunc);
				junctionColumns[1].DescriptionText = junctionColumns[1].DescriptionText.Replace(label, PCSWMM.Properties.Resources.EPANETJunc);
				junctionColumns[2].DescriptionText = junctionColumns[2].DescriptionText.Replace(label, PCSWMM.Properties.Resources.EPANETJunc);
			}
		}
		// The BaseDemand column, JunctionBaseDemandColumn (6), is set to show six digits.
		junctionColumns[6].ShownDigits = 6;
	}

	/// <summary>
	/// Caches the string for ID "9883" on first call; ResetCache clears it.
	/// </summary>
	[System.Runtime.CompilerServices.SpecialName]
	public static string DemandLabel()
	{
		if (demandLabel == null)
		{
			demandLabel = Localizer2.GetLocalizedString("9883");
		}
		return demandLabel;
	}

	/// <summary>
	/// Lazy accessor for the 11 reservoir fields; GetElevationLabel reads its entry at index 5.
	/// </summary>
	[System.Runtime.CompilerServices.SpecialName]
	public static FieldCatalog.FieldDefinition[] ReservoirColumnList()
	{
		if (reservoirColumns == null)
		{
			BuildReservoirColumns();
		}
		return reservoirColumns;
	}

	/// <summary>
	/// Builds the reservoir fields in the order of the reservoir column constants. The first five
	/// mirror the junction captions, TotalHead takes the two unit suffixes at index 5, and the
	/// water-quality fields reuse the junction IDs.
	/// </summary>
	private static void BuildReservoirColumns()
	{
		reservoirColumns = new FieldCatalog.FieldDefinition[11]
		{
			new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedString("119"), "Name", FieldCatalog.TEditStyle.esEdit, TatukGIS.NDK.TGIS_FieldType.String).WithDescriptionText(Localizer2.GetLocalizedString("9317")),
			new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedString("269"), "X", FieldCatalog.TEditStyle.esEdit, TatukGIS.NDK.TGIS_FieldType.Float).WithDescriptionText(Localizer2.GetLocalizedString("9318")),
			new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedString("270"), "Y", FieldCatalog.TEditStyle.esEdit, TatukGIS.NDK.TGIS_FieldType.Float).WithDescriptionText(Localizer2.GetLocalizedString("9319")),
			new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedString("1811"), "Descript", FieldCatalog.TEditStyle.esButton, TatukGIS.NDK.TGIS_FieldType.String, 255).WithDescriptionText(Localizer2.GetLocalizedString("2921")),
			new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedString("2881"), "Tag", FieldCatalog.TEditStyle.esEdit, TatukGIS.NDK.TGIS_FieldType.String, 255).WithDescriptionText(Localizer2.GetLocalizedString("2922")),
			new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedString("9320"), "TotalHead", FieldCatalog.TEditStyle.esEdit, TatukGIS.NDK.TGIS_FieldType.Float).WithDescriptionText(Localizer2.GetLocalizedString("9321")).WithUnitSuffixes(AppConstants.QuestionCaption, AppConstants.WarningCaption),
			new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedString("9322"), "HeadPat", FieldCatalog.TEditStyle.esButton, TatukGIS.NDK.TGIS_FieldType.String).WithDescriptionText(Localizer2.GetLocalizedString("9323")),
			new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedString("9309"), "InitQual", FieldCatalog.TEditStyle.esEdit, TatukGIS.NDK.TGIS_FieldType.Float).WithDescriptionText(Localizer2.GetLocalizedString("9324")),
			new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedString("9311"), "SrcQual", FieldCatalog.TEditStyle.esEdit, TatukGIS.NDK.TGIS_FieldType.Float).WithDescriptionText(Localizer2.GetLocalizedString("9312")),
			new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedString("9313"), "SrcPattern", FieldCatalog.TEditStyle.esButton, TatukGIS.NDK.TGIS_FieldType.String).WithDescriptionText(Localizer2.GetLocalizedString("9314")),
			new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedString("9315"), "SrcType", FieldCatalog.TEditStyle.esComboList, TatukGIS.NDK.TGIS_FieldType.String, 10).WithDescriptionText(Localizer2.GetLocalizedString("9316"))
		};
	}

	/// <summary>
	/// Lazy accessor for the 20 tank fields, built by BuildTankColumns when the cache is null.
	/// </summary>
	[System.Runtime.CompilerServices.SpecialName]
	public static FieldCatalog.FieldDefinition[] TankColumnList()
	{
		if (tankColumns == null)
		{
			BuildTankColumns();
		}
		return tankColumns;
	}

	private static void BuildTankColumns()
	{
		// Wraps a unit text in parentheses with a leading space; for example a unit string "u"
		// becomes " (u)" before it is used as a suffix for MinVol.
		string unitFormat = " ({0})";
		// The two unit suffixes are read once into locals and shared by the elevation, level and
		// diameter fields.
		string x = AppConstants.QuestionCaption;
		string y = AppConstants.WarningCaption;
		// The order must follow the tank column constants: MixModel at 12 and OverFlow at 19 are
		// the combo columns that GetChoicesForGroup serves for group 2.
		tankColumns = new FieldCatalog.FieldDefinition[20]
		{
			new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedString("119"), "Name", FieldCatalog.TEditStyle.esEdit, TatukGIS.NDK.TGIS_FieldType.String).WithDescriptionText(Localizer2.GetLocalizedString("9325")),
			new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedString("269"), "X", FieldCatalog.TEditStyle.esEdit, TatukGIS.NDK.TGIS_FieldType.Float).WithDescriptionText(Localizer2.GetLocalizedString("9326")),
			new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedString("270"), "Y", FieldCatalog.TEditStyle.esEdit, TatukGIS.NDK.TGIS_FieldType.Float).WithDescriptionText(Localizer2.GetLocalizedString("9327")),
			new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedString("1811"), "Descript", FieldCatalog.TEditStyle.esButton, TatukGIS.NDK.TGIS_FieldType.String, 255).WithDescriptionText(Localizer2.GetLocalizedString("2921")),
			new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedString("2881"), "Tag", FieldCatalog.TEditStyle.esEdit, TatukGIS.NDK.TGIS_FieldType.String, 255).WithDescriptionText(Localizer2.GetLocalizedString("2922")),
			new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedString("459"), Elevation, FieldCatalog.TEditStyle.esEdit, TatukGIS.NDK.TGIS_FieldType.Float).WithDescriptionText(Localizer2.GetLocalizedString("9328")).WithUnitSuffixes(x, y),
			new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedString("9329"), "InitLevel", FieldCatalog.TEditStyle.esEdit, TatukGIS.NDK.TGIS_FieldType.Float).WithDescriptionText(Localizer2.GetLocalizedString("9330")).WithUnitSuffixes(x, y),
			new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedString("9331"), "MinLevel", FieldCatalog.TEditStyle.esEdit, TatukGIS.NDK.TGIS_FieldType.Float).WithDescriptionText(Localizer2.GetLocalizedString("9332")).WithUnitSuffixes(x, y),
			new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedString("9333"), "MaxLevel", FieldCatalog.TEditStyle.esEdit, TatukGIS.NDK.TGIS_FieldType.Float).WithDescriptionText(Localizer2.GetLocalizedString("9334")).WithUnitSuffixes(x, y),
			new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedString("7172"), Diameter, FieldCatalog.TEditStyle.esEdit, TatukGIS.NDK.TGIS_FieldType.Float).WithDescriptionText(Localizer2.GetLocalizedString("9335")).WithUnitSuffixes(x, y),
			new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedString("9336"), "MinVol", FieldCatalog.TEditStyle.esEdit, TatukGIS.NDK.TGIS_FieldType.Float).WithDescriptionText(Localizer2.GetLocalizedString("9337")).WithUnitSuffixes(string.Format(unitFormat, (object)Localizer2.GetLocalizedString("5343")), string.Format(unitFormat, (object)Localizer2.GetLocalizedString("5342"))),
			new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedString("9338"), "VolCurve", FieldCatalog.TEditStyle.esButton, TatukGIS.NDK.TGIS_FieldType.String).WithDescriptionText(Localizer2.GetLocalizedString("9339")),
			new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedString("9340"), "MixModel", FieldCatalog.TEditStyle.esComboList, TatukGIS.NDK.TGIS_FieldType.String).WithDescriptionText(Localizer2.GetLocalizedString("9341")),
			new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedString("9342"), "MixFract", FieldCatalog.TEditStyle.esEdit, TatukGIS.NDK.TGIS_FieldType.Float).WithDescriptionText(Localizer2.GetLocalizedString("9343")),
			new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedString("9344"), "ReactCoef", FieldCatalog.TEditStyle.esEdit, TatukGIS.NDK.TGIS_FieldType.Float).WithDescriptionText(Localizer2.GetLocalizedString("9345") + Environment.NewLine + Localizer2.GetLocalizedString("10406")),
			new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedString("9309"), "InitQual", FieldCatalog.TEditStyle.esEdit, TatukGIS.NDK.TGIS_FieldType.Float).WithDescriptionText(Localizer2.GetLocalizedString("9346")),
			new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedString("9311"), "SrcQual", FieldCatalog.TEditStyle.esEdit, TatukGIS.NDK.TGIS_FieldType.Float).WithDescriptionText(Localizer2.GetLocalizedString("9312")),
			new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedString("9313"), "SrcPattern", FieldCatalog.TEditStyle.esButton, TatukGIS.NDK.TGIS_FieldType.String).WithDescriptionText(Localizer2.GetLocalizedString("9314")),
			new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedString("9315"), "SrcType", FieldCatalog.TEditStyle.esComboList, TatukGIS.NDK.TGIS_FieldType.String, 10).WithDescriptionText(Localizer2.GetLocalizedString("9316")),
			new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedString("10279"), "OverFlow", FieldCatalog.TEditStyle.esComboList, TatukGIS.NDK.TGIS_FieldType.String).WithDescriptionText(Localizer2.GetLocalizedString("10280"))
		};
	}

	/// <summary>
	/// Lazy accessor for the 14 pipe fields built by BuildPipeColumns.
	/// </summary>
	[System.Runtime.CompilerServices.SpecialName]
	public static FieldCatalog.FieldDefinition[] PipeColumnList()
	{
		if (pipeColumns == null)
		{
			BuildPipeColumns();
		}
		return pipeColumns;
	}

	/// <summary>
	/// Builds the pipe fields in pipe-column order. The Descript entry takes an extra string
	/// argument in the constructor, Diameter takes unit suffixes from two localized strings, and
	/// positions 12 and 13 come from the controls and rules providers.
	/// </summary>
	private static void BuildPipeColumns()
	{
		pipeColumns = new FieldCatalog.FieldDefinition[14]
		{
			new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedString("119"), "Name", FieldCatalog.TEditStyle.esEdit, TatukGIS.NDK.TGIS_FieldType.String).WithDescriptionText(Localizer2.GetLocalizedString("9347")),
			new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedString("383"), "InletNode", FieldCatalog.TEditStyle.esEdit, TatukGIS.NDK.TGIS_FieldType.String).WithDescriptionText(Localizer2.GetLocalizedString("9348")),
			new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedString("385"), "OutletNode", FieldCatalog.TEditStyle.esEdit, TatukGIS.NDK.TGIS_FieldType.String).WithDescriptionText(Localizer2.GetLocalizedString("9349")),
			new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedString("1811"), "Descript", "Description", FieldCatalog.TEditStyle.esButton, TatukGIS.NDK.TGIS_FieldType.String, 255).WithDescriptionText(Localizer2.GetLocalizedString("2921")),
			new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedString("2881"), "Tag", FieldCatalog.TEditStyle.esEdit, TatukGIS.NDK.TGIS_FieldType.String, 255).WithDescriptionText(Localizer2.GetLocalizedString("2922")),
			new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedString("1340"), "Length", FieldCatalog.TEditStyle.esEdit, TatukGIS.NDK.TGIS_FieldType.Float).WithDescriptionText(Localizer2.GetLocalizedString("9350")).WithUnitSuffixes(AppConstants.QuestionCaption, AppConstants.WarningCaption),
			new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedString("7172"), Diameter, FieldCatalog.TEditStyle.esEdit, TatukGIS.NDK.TGIS_FieldType.Float).WithDescriptionText(Localizer2.GetLocalizedString("9351")).WithUnitSuffixes(Localizer2.GetLocalizedString("2187"), Localizer2.GetLocalizedString("2188")),
			new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedString("1856"), "Roughness", FieldCatalog.TEditStyle.esEdit, TatukGIS.NDK.TGIS_FieldType.Float).WithDescriptionText(Localizer2.GetLocalizedString("9352")),
			new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedString("9353"), "LossCoef", FieldCatalog.TEditStyle.esEdit, TatukGIS.NDK.TGIS_FieldType.Float).WithDescriptionText(Localizer2.GetLocalizedString("9354")),
			new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedString("3093"), "InitStatus", FieldCatalog.TEditStyle.esComboList, TatukGIS.NDK.TGIS_FieldType.String).WithDescriptionText(Localizer2.GetLocalizedString("9355")),
			new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedString("9356"), "BulkCoef", FieldCatalog.TEditStyle.esEdit, TatukGIS.NDK.TGIS_FieldType.Float).WithDescriptionText(Localizer2.GetLocalizedString("9357") + Environment.NewLine + Localizer2.GetLocalizedString("10406")),
			new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedString("9358"), "WallCoef", FieldCatalog.TEditStyle.esEdit, TatukGIS.NDK.TGIS_FieldType.Float).WithDescriptionText(Localizer2.GetLocalizedString("9359") + Environment.NewLine + Localizer2.GetLocalizedString("10407")),
			ControlRulesProperty.GetControlRulesItem(),
			SimpleRuleManager.GetRuleInfo()
		};
	}

	/// <summary>
	/// Lazy accessor for the 15 pump fields built by BuildPumpColumns.
	/// </summary>
	[System.Runtime.CompilerServices.SpecialName]
	public static FieldCatalog.FieldDefinition[] PumpColumnList()
	{
		if (pumpColumns == null)
		{
			BuildPumpColumns();
		}
		return pumpColumns;
	}

	private static void BuildPumpColumns()
	{
		// Same parenthesised unit pattern as the tank list, applied here to the Power field's two
		// suffixes.
		string unitFormat = " ({0})";
		pumpColumns = new FieldCatalog.FieldDefinition[15]
		{
			new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedString("119"), "Name", FieldCatalog.TEditStyle.esEdit, TatukGIS.NDK.TGIS_FieldType.String).WithDescriptionText(Localizer2.GetLocalizedString("3096")),
			new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedString("383"), "InletNode", FieldCatalog.TEditStyle.esEdit, TatukGIS.NDK.TGIS_FieldType.String).WithDescriptionText(Localizer2.GetLocalizedString("3097")),
			new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedString("385"), "OutletNode", FieldCatalog.TEditStyle.esEdit, TatukGIS.NDK.TGIS_FieldType.String).WithDescriptionText(Localizer2.GetLocalizedString("3098")),
			new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedString("1811"), "Descript", "Description", FieldCatalog.TEditStyle.esButton, TatukGIS.NDK.TGIS_FieldType.String, 255).WithDescriptionText(Localizer2.GetLocalizedString("2921")),
			new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedString("2881"), "Tag", FieldCatalog.TEditStyle.esEdit, TatukGIS.NDK.TGIS_FieldType.String, 255).WithDescriptionText(Localizer2.GetLocalizedString("2922")),
			new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedString("3059"), "PumpCurve", FieldCatalog.TEditStyle.esButton, TatukGIS.NDK.TGIS_FieldType.String).WithDescriptionText(Localizer2.GetLocalizedString("9360")),
			new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedString("8372"), "Power", FieldCatalog.TEditStyle.esEdit, TatukGIS.NDK.TGIS_FieldType.Float).WithDescriptionText(Localizer2.GetLocalizedString("9361")).WithUnitSuffixes(string.Format(unitFormat, (object)Localizer2.GetLocalizedString("9362")), string.Format(unitFormat, (object)Localizer2.GetLocalizedString("9363"))),
			new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedString("9364"), "Speed", FieldCatalog.TEditStyle.esEdit, TatukGIS.NDK.TGIS_FieldType.Float).WithDescriptionText(Localizer2.GetLocalizedString("9365")),
			new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedString("2652"), "Pattern", FieldCatalog.TEditStyle.esButton, TatukGIS.NDK.TGIS_FieldType.String).WithDescriptionText(Localizer2.GetLocalizedString("9366")),
			new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedString("3093"), "InitStatus", FieldCatalog.TEditStyle.esComboList, TatukGIS.NDK.TGIS_FieldType.String).WithDescriptionText(Localizer2.GetLocalizedString("9367")),
			new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedString("9368"), "EfficCurve", FieldCatalog.TEditStyle.esButton, TatukGIS.NDK.TGIS_FieldType.String).WithDescriptionText(Localizer2.GetLocalizedString("9369")),
			new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedString("9370"), "EnrgyPrice", FieldCatalog.TEditStyle.esEdit, TatukGIS.NDK.TGIS_FieldType.Float).WithDescriptionText(Localizer2.GetLocalizedString("9371")),
			new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedString("9372"), "PricePat", FieldCatalog.TEditStyle.esButton, TatukGIS.NDK.TGIS_FieldType.String).WithDescriptionText(Localizer2.GetLocalizedString("9373")),
			ControlRulesProperty.GetControlRulesItem(),
			SimpleRuleManager.GetRuleInfo()
		};
		// For Chinese, the captions of Power (6) and Speed (7) are replaced with resource strings
		// after the array exists, so the indexes must stay in step with the constructor order.
		if (Localizer2.GetLanguage() == Localizer2.Languages.Chinese)
		{
			pumpColumns[6].CaptionText = PCSWMM.Properties.Resources.strPower;
			pumpColumns[7].CaptionText = PCSWMM.Properties.Resources.speedCN;
		}
	}

	/// <summary>
	/// Lazy accessor for the 13 valve fields built by BuildValveColumns.
	/// </summary>
	[System.Runtime.CompilerServices.SpecialName]
	public static FieldCatalog.FieldDefinition[] ValveColumnList()
	{
		if (valveColumns == null)
		{
			BuildValveColumns();
		}
		return valveColumns;
	}

	/// <summary>
	/// Builds the valve fields in valve-column order; Type at 6 and FixStatus at 10 are the
	/// combo-list fields that receive ValveTypeCodes and StatusValues in GetChoicesForGroup.
	/// </summary>
	private static void BuildValveColumns()
	{
		valveColumns = new FieldCatalog.FieldDefinition[13]
		{
			new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedString("119"), "Name", FieldCatalog.TEditStyle.esEdit, TatukGIS.NDK.TGIS_FieldType.String).WithDescriptionText(Localizer2.GetLocalizedString("9374")),
			new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedString("383"), "InletNode", FieldCatalog.TEditStyle.esEdit, TatukGIS.NDK.TGIS_FieldType.String).WithDescriptionText(Localizer2.GetLocalizedString("9375")),
			new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedString("385"), "OutletNode", FieldCatalog.TEditStyle.esEdit, TatukGIS.NDK.TGIS_FieldType.String).WithDescriptionText(Localizer2.GetLocalizedString("9376")),
			new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedString("1811"), "Descript", "Description", FieldCatalog.TEditStyle.esButton, TatukGIS.NDK.TGIS_FieldType.String, 255).WithDescriptionText(Localizer2.GetLocalizedString("2921")),
			new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedString("2881"), "Tag", FieldCatalog.TEditStyle.esEdit, TatukGIS.NDK.TGIS_FieldType.String, 255).WithDescriptionText(Localizer2.GetLocalizedString("2922")),
			new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedString("7172"), Diameter, FieldCatalog.TEditStyle.esEdit, TatukGIS.NDK.TGIS_FieldType.Float).WithDescriptionText(Localizer2.GetLocalizedString("9377")).WithUnitSuffixes(Localizer2.GetLocalizedString("2187"), Localizer2.GetLocalizedString("2188")),
			new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedString("1158"), "Type", FieldCatalog.TEditStyle.esComboList, TatukGIS.NDK.TGIS_FieldType.String).WithDescriptionText(Localizer2.GetLocalizedString("9378")),
			new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedString("3883"), "Setting", FieldCatalog.TEditStyle.esEdit, TatukGIS.NDK.TGIS_FieldType.Float).WithDescriptionText(Localizer2.GetLocalizedString("9379")),
			new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedString("9380"), "HLossCurve", FieldCatalog.TEditStyle.esButton, TatukGIS.NDK.TGIS_FieldType.String).WithDescriptionText(Localizer2.GetLocalizedString("9381")),
			new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedString("9353"), "LossCoef", FieldCatalog.TEditStyle.esEdit, TatukGIS.NDK.TGIS_FieldType.Float).WithDescriptionText(Localizer2.GetLocalizedString("9382")),
			new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedString("9383"), "FixStatus", FieldCatalog.TEditStyle.esComboList, TatukGIS.NDK.TGIS_FieldType.String).WithDescriptionText(Localizer2.GetLocalizedString("9384")),
			ControlRulesProperty.GetControlRulesItem(),
			SimpleRuleManager.GetRuleInfo()
		};
	}

	/// <summary>
	/// Returns localized section titles, one for each of the 30 SectionHeaders positions, built on
	/// first call and cached.
	/// </summary>
	[System.Runtime.CompilerServices.SpecialName]
	public static string[] SectionHeaderList()
	{
		if (sectionHeaderList == null)
		{
			// Entries 2 to 6 use the same string IDs as OutletLabelList entries 1 to 5, so the two
			// lists show matching text for reservoirs through valves.
			sectionHeaderList = new string[30]
			{
				Localizer2.GetLocalizedString("192"),
				Localizer2.GetLocalizedString("8323"),
				Localizer2.GetLocalizedString("9296"),
				Localizer2.GetLocalizedString("9297"),
				Localizer2.GetLocalizedString("9298"),
				Localizer2.GetLocalizedString("3789"),
				Localizer2.GetLocalizedString("9299"),
				Localizer2.GetLocalizedString("288"),
				Localizer2.GetLocalizedString("9385"),
				Localizer2.GetLocalizedString("9386"),
				Localizer2.GetLocalizedString("1856"),
				Localizer2.GetLocalizedString("9387"),
				Localizer2.GetLocalizedString("9388"),
				Localizer2.GetLocalizedString("9389"),
				Localizer2.GetLocalizedString("5118"),
				Localizer2.GetLocalizedString("291"),
				Localizer2.GetLocalizedString("441"),
				Localizer2.GetLocalizedString("239"),
				Localizer2.GetLocalizedString("9390"),
				Localizer2.GetLocalizedString("9391"),
				Localizer2.GetLocalizedString("1291"),
				Localizer2.GetLocalizedString("9392"),
				Localizer2.GetLocalizedString("215"),
				Localizer2.GetLocalizedString("1206"),
				Localizer2.GetLocalizedString("8333"),
				Localizer2.GetLocalizedString("8334"),
				Localizer2.GetLocalizedString("8336"),
				Localizer2.GetLocalizedString("8337"),
				Localizer2.GetLocalizedString("9393"),
				Localizer2.GetLocalizedString("8338")
			};
			// Only the junction title (SectionJunctions, index 1) is overridden for Chinese.
			if (Localizer2.GetLanguage() == Localizer2.Languages.Chinese)
			{
				sectionHeaderList[1] = PCSWMM.Properties.Resources.EPANETJunc;
			}
		}
		return sectionHeaderList;
	}

	/// <summary>
	/// Six labels for inlet-side object choices. The first entry is the EPANETJunc resource for
	/// Chinese and AppConstants.DisplayLabels()[1] otherwise, and the rest come from localized IDs.
	/// </summary>
	[System.Runtime.CompilerServices.SpecialName]
	public static string[] InletLabelList()
	{
		if (inletLabelList == null)
		{
			string item = ((Localizer2.GetLanguage() == Localizer2.Languages.Chinese) ? PCSWMM.Properties.Resources.EPANETJunc : AppConstants.DisplayLabels()[1]);
			inletLabelList = new string[6]
			{
				item,
				Localizer2.GetLocalizedString("9292"),
				Localizer2.GetLocalizedString("9293"),
				Localizer2.GetLocalizedString("9294"),
				Localizer2.GetLocalizedString("3249"),
				Localizer2.GetLocalizedString("9295")
			};
		}
		return inletLabelList;
	}

	/// <summary>
	/// Like InletLabelList, but the non-Chinese first entry comes from
	/// AppConstants.ToolbarLabels()[1] and the remaining five reuse section title IDs.
	/// </summary>
	[System.Runtime.CompilerServices.SpecialName]
	public static string[] OutletLabelList()
	{
		if (outletLabelList == null)
		{
			string item = ((Localizer2.GetLanguage() == Localizer2.Languages.Chinese) ? PCSWMM.Properties.Resources.EPANETJunc : AppConstants.ToolbarLabels()[1]);
			outletLabelList = new string[6]
			{
				item,
				Localizer2.GetLocalizedString("9296"),
				Localizer2.GetLocalizedString("9297"),
				Localizer2.GetLocalizedString("9298"),
				Localizer2.GetLocalizedString("3789"),
				Localizer2.GetLocalizedString("9299")
			};
		}
		return outletLabelList;
	}

	/// <summary>
	/// Four labels whose first entry is copied from InletLabelList, so calling this also builds and
	/// caches the inlet list if it is empty.
	/// </summary>
	[System.Runtime.CompilerServices.SpecialName]
	public static string[] NodeLabelList()
	{
		if (nodeLabelList == null)
		{
			nodeLabelList = new string[4]
			{
				InletLabelList()[0],
				Localizer2.GetLocalizedString("9228"),
				Localizer2.GetLocalizedString("2652"),
				Localizer2.GetLocalizedString("3863")
			};
		}
		return nodeLabelList;
	}

	/// <summary>
	/// Matches the name against ObjectGroupNames through AppHelpers.EqualsIgnoreCaseTrimmed and
	/// returns the first matching position. For example "Tanks" gives 2, while null, empty or an
	/// unknown name such as "Curves" gives 10.
	/// </summary>
	public static int GetObjectGroupIndex(string name)
	{
		// Null or empty input returns the no-match value without searching.
		if (string.IsNullOrEmpty(name))
		{
			return 10;
		}
		int result = 0;
		while (result < ObjectGroupNames.Length)
		{
			if (AppHelpers.EqualsIgnoreCaseTrimmed(name, ObjectGroupNames[result]))
			{
				return result;
			}
			result++;
		}
		// 10 is past every group index, so GetColumnsForGroup and GetChoicesForGroup return null
		// for it and IsNodeGroupIndex and IsLinkGroupIndex return false.
		return 10;
	}

	/// <summary>
	/// Returns true when the name matches any of the six group names, nodes or links, and false for
	/// 10; for example "Valves" gives 5 and so true.
	/// </summary>
	public static bool IsNodeLayerName(string name)
	{
		int groupIndex = GetObjectGroupIndex(name);
		// GetObjectGroupIndex never returns a negative value, so only the upper bound of 5 decides
		// the result.
		if (groupIndex >= 0)
		{
			return groupIndex <= 5;
		}
		return false;
	}

	/// <summary>
	/// True only for 0 to 2 (junctions, reservoirs, tanks).
	/// </summary>
	public static bool IsNodeGroupIndex(int groupIndex)
	{
		if (groupIndex >= 0)
		{
			return groupIndex <= 2;
		}
		return false;
	}

	/// <summary>
	/// True only for 3 to 5 (pipes, pumps, valves).
	/// </summary>
	public static bool IsLinkGroupIndex(int groupIndex)
	{
		if (groupIndex >= 3)
		{
			return groupIndex <= 5;
		}
		return false;
	}

	/// <summary>
	/// Maps a group index to its lazily built field array; any value outside 0 to 5, including 10,
	/// leaves the result null.
	/// </summary>
	public static FieldCatalog.FieldDefinition[] GetColumnsForGroup(int groupIndex)
	{
		FieldCatalog.FieldDefinition[] result = null;
		switch (groupIndex)
		{
		case 0:
			result = JunctionColumnList();
			break;
		case 1:
			result = ReservoirColumnList();
			break;
		case 2:
			result = TankColumnList();
			break;
		case 3:
			result = PipeColumnList();
			break;
		case 4:
			result = PumpColumnList();
			break;
		case 5:
			result = ValveColumnList();
			break;
		}
		return result;
	}

	/// <summary>
	/// Builds a case-insensitive map from each label column's layer field name to its caption,
	/// using GetLabelColumnIndexes to pick the columns. For group 0 that is Name, DemandPat and
	/// SrcPattern.
	/// </summary>
	public static Dictionary<string, string> GetColumnDictionary(int groupIndex)
	{
		// The comparer ignores case, so layer field names that differ only in case count as the
		// same key.
		Dictionary<string, string> columns = new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase);
		List<int> columnIndexes = GetLabelColumnIndexes(groupIndex);
		FieldCatalog.FieldDefinition[] Fields_EPANetNodeLinks = GetColumnsForGroup(groupIndex);
		// An unknown group gives a null field array, and the method then returns an empty
		// dictionary instead of throwing.
		if (columnIndexes != null && Fields_EPANetNodeLinks != null)
		{
			for (int i = 0; i < columnIndexes.Count; i++)
			{
				// Dictionary.Add throws on a duplicate key, so the indexes chosen for one group
				// must lead to distinct layer field names.
				columns.Add(Fields_EPANetNodeLinks[columnIndexes[i]].GetLayerFieldName(), Fields_EPANetNodeLinks[columnIndexes[i]].CaptionText);
			}
		}
		return columns;
	}

	/// <summary>
	/// Always starts with Name at index 0, then adds that group's pattern or curve columns.
	/// Junctions get DemandPat 7 and SrcPattern 12, reservoirs HeadPat 6 and SrcPattern 9, tanks
	/// VolCurve 11 and SrcPattern 17, pumps EfficCurve 10, PumpCurve 5, Pattern 8 and PricePat 12,
	/// and valves HLossCurve 8.
	/// </summary>
	private static List<int> GetLabelColumnIndexes(int groupIndex)
	{
		List<int> indexes = new List<int>();
		indexes.Add(0);
		// Pipes (3) and unknown groups fall through with only the Name index.
		switch (groupIndex)
		{
		case 0:
			indexes.Add(7);
			indexes.Add(12);
			break;
		case 1:
			indexes.Add(6);
			indexes.Add(9);
			break;
		case 2:
			indexes.Add(11);
			indexes.Add(17);
			break;
		case 4:
			indexes.Add(10);
			indexes.Add(5);
			indexes.Add(8);
			indexes.Add(12);
			break;
		case 5:
			indexes.Add(8);
			break;
		}
		return indexes;
	}

	/// <summary>
	/// Derives the group from the layer name and uses the property's row index as the column index,
	/// so property rows must be ordered like the group's field array.
	/// </summary>
	internal static string[] GetLayerChoices(TatukGIS.NDK.TGIS_LayerVector layer, CustomPropertyItem property)
	{
		return GetChoicesForGroup(GetObjectGroupIndex(layer.Name), property.GetRowIndex());
	}

	/// <summary>
	/// Returns the shared choice array for a combo column, or null when the group and column pair
	/// has none. For example (2, 12) gives MixingModelNames and (5, 6) gives ValveTypeCodes. The
	/// arrays are the static ones, so callers must not write into them.
	/// </summary>
	internal static string[] GetChoicesForGroup(int groupIndex, int columnIndex)
	{
		string[] result = null;
		if (groupIndex == 0)
		{
			if (columnIndex == 13)
			{
				result = QualityParamNames;
			}
		}
		else if (groupIndex == 1)
		{
			if (columnIndex == 10)
			{
				result = QualityParamNames;
			}
		}
		else if (groupIndex == 2)
		{
			if (columnIndex == 18)
			{
				result = QualityParamNames;
			}
			else if (columnIndex == 12)
			{
				result = MixingModelNames;
			}
			else if (columnIndex == 19)
			{
				result = YesNoValues;
			}
		}
		else if (groupIndex == 3)
		{
			if (columnIndex == 9)
			{
				result = PipeStatusValues;
			}
		}
		else if (groupIndex == 4)
		{
			if (columnIndex == 9)
			{
				result = OpenClosedValues;
			}
		}
		else if (groupIndex == 5)
		{
			if (columnIndex == 10)
			{
				result = StatusValues;
			}
			else if (columnIndex == 6)
			{
				result = ValveTypeCodes;
			}
		}
		return result;
	}

	/// <summary>
	/// Lazy accessor for the 20 option fields built by BuildOptionColumns.
	/// </summary>
	[System.Runtime.CompilerServices.SpecialName]
	public static FieldCatalog.FieldDefinition[] OptionColumnList()
	{
		if (optionColumns == null)
		{
			BuildOptionColumns();
		}
		return optionColumns;
	}

	/// <summary>
	/// Option fields use the constructor without a layer field name. Their order is the option
	/// column order, so index 7 is the button field named by OptionPatternColumn, and two fields
	/// near the end get an empty description.
	/// </summary>
	private static void BuildOptionColumns()
	{
		optionColumns = new FieldCatalog.FieldDefinition[20]
		{
			new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedString("125"), FieldCatalog.TEditStyle.esComboList, TatukGIS.NDK.TGIS_FieldType.String).WithDescriptionText(Localizer2.GetLocalizedString("9394")),
			new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedString("9395"), FieldCatalog.TEditStyle.esComboList, TatukGIS.NDK.TGIS_FieldType.String).WithDescriptionText(Localizer2.GetLocalizedString("9396")),
			new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedString("9397"), FieldCatalog.TEditStyle.esEdit, TatukGIS.NDK.TGIS_FieldType.Float).WithDescriptionText(Localizer2.GetLocalizedString("9398")),
			new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedString("9399"), FieldCatalog.TEditStyle.esEdit, TatukGIS.NDK.TGIS_FieldType.Float).WithDescriptionText(Localizer2.GetLocalizedString("9400")),
			new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedString("9401"), FieldCatalog.TEditStyle.esEdit, TatukGIS.NDK.TGIS_FieldType.Float).WithDescriptionText(Localizer2.GetLocalizedString("9402")),
			new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedString("9403"), FieldCatalog.TEditStyle.esEdit, TatukGIS.NDK.TGIS_FieldType.Float).WithDescriptionText(Localizer2.GetLocalizedString("9404")),
			new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedString("9405"), FieldCatalog.TEditStyle.esComboList, TatukGIS.NDK.TGIS_FieldType.String).WithDescriptionText(Localizer2.GetLocalizedString("9406")),
			new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedString("9407"), FieldCatalog.TEditStyle.esButton, TatukGIS.NDK.TGIS_FieldType.String).WithDescriptionText(Localizer2.GetLocalizedString("9408")),
			new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedString("9409"), FieldCatalog.TEditStyle.esEdit, TatukGIS.NDK.TGIS_FieldType.Float).WithDescriptionText(Localizer2.GetLocalizedString("9410")),
			new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedString("9411"), FieldCatalog.TEditStyle.esEdit, TatukGIS.NDK.TGIS_FieldType.Float).WithDescriptionText(Localizer2.GetLocalizedString("9412")),
			new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedString("6251"), FieldCatalog.TEditStyle.esComboList, TatukGIS.NDK.TGIS_FieldType.String).WithDescriptionText(Localizer2.GetLocalizedString("9413")),
			new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedString("10281"), FieldCatalog.TEditStyle.esEdit, TatukGIS.NDK.TGIS_FieldType.Float).WithDescriptionText(Localizer2.GetLocalizedString("10282")),
			new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedString("10283"), FieldCatalog.TEditStyle.esEdit, TatukGIS.NDK.TGIS_FieldType.Float).WithDescriptionText(Localizer2.GetLocalizedString("10284")),
			new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedString("10285"), FieldCatalog.TEditStyle.esComboList, TatukGIS.NDK.TGIS_FieldType.String).WithDescriptionText(Localizer2.GetLocalizedString("10286")),
			new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedString("10287"), FieldCatalog.TEditStyle.esEdit, TatukGIS.NDK.TGIS_FieldType.Float).WithDescriptionText(Localizer2.GetLocalizedString("10288")),
			new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedString("10289"), FieldCatalog.TEditStyle.esEdit, TatukGIS.NDK.TGIS_FieldType.Float).WithDescriptionText(Localizer2.GetLocalizedString("10290")),
			new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedString("10291"), FieldCatalog.TEditStyle.esEdit, TatukGIS.NDK.TGIS_FieldType.Float).WithDescriptionText(Localizer2.GetLocalizedString("10292")),
			new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedString("9414"), FieldCatalog.TEditStyle.esEdit, TatukGIS.NDK.TGIS_FieldType.Float).WithDescriptionText(""),
			new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedString("9415"), FieldCatalog.TEditStyle.esEdit, TatukGIS.NDK.TGIS_FieldType.Float).WithDescriptionText(""),
			new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedString("9416"), FieldCatalog.TEditStyle.esEdit, TatukGIS.NDK.TGIS_FieldType.Float).WithDescriptionText(Localizer2.GetLocalizedString("9417"))
		};
	}

	/// <summary>
	/// Lazy accessor for the five time fields; the first uses the editable-combo style, so a typed
	/// value is allowed besides the listed ones.
	/// </summary>
	[System.Runtime.CompilerServices.SpecialName]
	public static FieldCatalog.FieldDefinition[] TimeColumnList()
	{
		if (timeColumns == null)
		{
			BuildTimeColumns();
		}
		return timeColumns;
	}

	private static void BuildTimeColumns()
	{
		timeColumns = new FieldCatalog.FieldDefinition[5]
		{
			new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedString("9418"), FieldCatalog.TEditStyle.esComboEdit, TatukGIS.NDK.TGIS_FieldType.String).WithDescriptionText(Localizer2.GetLocalizedString("9419")),
			new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedString("4016"), FieldCatalog.TEditStyle.esComboList, TatukGIS.NDK.TGIS_FieldType.String).WithDescriptionText(Localizer2.GetLocalizedString("9420")),
			new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedString("9421"), FieldCatalog.TEditStyle.esEdit, TatukGIS.NDK.TGIS_FieldType.Float).WithDescriptionText(Localizer2.GetLocalizedString("9422")),
			new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedString("9423"), FieldCatalog.TEditStyle.esEdit, TatukGIS.NDK.TGIS_FieldType.String).WithDescriptionText(Localizer2.GetLocalizedString("9424")),
			new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedString("9425"), FieldCatalog.TEditStyle.esEdit, TatukGIS.NDK.TGIS_FieldType.Float).WithDescriptionText(Localizer2.GetLocalizedString("9426"))
		};
	}

	/// <summary>
	/// Lazy accessor for the six energy fields built by BuildEnergyColumns.
	/// </summary>
	[System.Runtime.CompilerServices.SpecialName]
	public static FieldCatalog.FieldDefinition[] EnergyColumnList()
	{
		if (energyColumns == null)
		{
			BuildEnergyColumns();
		}
		return energyColumns;
	}

	/// <summary>
	/// The third and fourth energy descriptions append the same second line, ID "9432", after their
	/// own text.
	/// </summary>
	private static void BuildEnergyColumns()
	{
		energyColumns = new FieldCatalog.FieldDefinition[6]
		{
			new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedString("9427"), FieldCatalog.TEditStyle.esEdit, TatukGIS.NDK.TGIS_FieldType.Float).WithDescriptionText(Localizer2.GetLocalizedString("9428")),
			new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedString("9429"), FieldCatalog.TEditStyle.esComboList, TatukGIS.NDK.TGIS_FieldType.String).WithDescriptionText(Localizer2.GetLocalizedString("9428")),
			new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedString("9430"), FieldCatalog.TEditStyle.esEdit, TatukGIS.NDK.TGIS_FieldType.Float).WithDescriptionText(Localizer2.GetLocalizedString("9431") + Environment.NewLine + Localizer2.GetLocalizedString("9432")),
			new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedString("9433"), FieldCatalog.TEditStyle.esEdit, TatukGIS.NDK.TGIS_FieldType.Float).WithDescriptionText(Localizer2.GetLocalizedString("9434") + Environment.NewLine + Localizer2.GetLocalizedString("9432")),
			new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedString("9435"), FieldCatalog.TEditStyle.esEdit, TatukGIS.NDK.TGIS_FieldType.Float).WithDescriptionText(Localizer2.GetLocalizedString("9436")),
			new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedString("9437"), FieldCatalog.TEditStyle.esEdit, TatukGIS.NDK.TGIS_FieldType.Float).WithDescriptionText(Localizer2.GetLocalizedString("9438"))
		};
	}

	/// <summary>
	/// Lazy accessor for the report fields; building them also replaces the public EnergyUseColumn.
	/// </summary>
	[System.Runtime.CompilerServices.SpecialName]
	public static FieldCatalog.FieldDefinition[] ReportColumnList()
	{
		if (reportColumns == null)
		{
			BuildReportColumns();
		}
		return reportColumns;
	}

	private static void BuildReportColumns()
	{
		reportColumns = new FieldCatalog.FieldDefinition[9]
		{
			new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedString("4297"), FieldCatalog.TEditStyle.esEdit, TatukGIS.NDK.TGIS_FieldType.String).WithDescriptionText(Localizer2.GetLocalizedString("9439") + Environment.NewLine + Localizer2.GetLocalizedString("9440")),
			new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedString("9441"), FieldCatalog.TEditStyle.esEdit, TatukGIS.NDK.TGIS_FieldType.String).WithDescriptionText(Localizer2.GetLocalizedString("9442") + Environment.NewLine + Localizer2.GetLocalizedString("9443")),
			new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedString("9444"), FieldCatalog.TEditStyle.esEdit, TatukGIS.NDK.TGIS_FieldType.String).WithDescriptionText(Localizer2.GetLocalizedString("9445") + Environment.NewLine + Localizer2.GetLocalizedString("9446")),
			new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedString("9447"), FieldCatalog.TEditStyle.esEdit, TatukGIS.NDK.TGIS_FieldType.String).WithDescriptionText(Localizer2.GetLocalizedString("9448")),
			new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedString("9449"), FieldCatalog.TEditStyle.esEdit, TatukGIS.NDK.TGIS_FieldType.String).WithDescriptionText(Localizer2.GetLocalizedString("9450")),
			new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedString("9451"), FieldCatalog.TEditStyle.esEdit, TatukGIS.NDK.TGIS_FieldType.String).WithDescriptionText(Localizer2.GetLocalizedString("9452")),
			new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedString("9453"), FieldCatalog.TEditStyle.esEdit, TatukGIS.NDK.TGIS_FieldType.String).WithDescriptionText(Localizer2.GetLocalizedString("9454")),
			new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedString("9455"), FieldCatalog.TEditStyle.esEdit, TatukGIS.NDK.TGIS_FieldType.String).WithDescriptionText(Localizer2.GetLocalizedString("9456")),
			new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedString("9457"), FieldCatalog.TEditStyle.esComboList, TatukGIS.NDK.TGIS_FieldType.String).WithDescriptionText(Localizer2.GetLocalizedString("9458"))
		};
		// Title-casing through AppHelpers.TitleCaseWords applies to the English caption only;
		// other languages keep the localized text as returned.
		string text = Localizer2.GetLocalizedString("1430");
		if (Localizer2.GetLanguage() == Localizer2.Languages.English)
		{
			text = AppHelpers.TitleCaseWords(text);
		}
		// Rebuilt together with the report list, so after ResetCache it changes only when
		// ReportColumnList is called again.
		EnergyUseColumn = new FieldCatalog.FieldDefinition(text, FieldCatalog.TEditStyle.esEdit, TatukGIS.NDK.TGIS_FieldType.String).WithDescriptionText(Localizer2.GetLocalizedString("9777"));
	}

	/// <summary>
	/// Lazy accessor for the four pattern fields built by BuildPatternColumns.
	/// </summary>
	[System.Runtime.CompilerServices.SpecialName]
	public static FieldCatalog.FieldDefinition[] PatternColumnList()
	{
		if (patternColumns == null)
		{
			BuildPatternColumns();
		}
		return patternColumns;
	}

	private static void BuildPatternColumns()
	{
		// The first field's unit suffix is a percent sign given through WithSameUnits. The third
		// description ends with ProjectKey(), which fills that cache as a side effect.
		patternColumns = new FieldCatalog.FieldDefinition[4]
		{
			new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedString("9459"), FieldCatalog.TEditStyle.esEdit, TatukGIS.NDK.TGIS_FieldType.Float).WithDescriptionText(Localizer2.GetLocalizedString("9460")).WithSameUnits("%"),
			new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedString("9461"), FieldCatalog.TEditStyle.esEdit, TatukGIS.NDK.TGIS_FieldType.Float).WithDescriptionText(Localizer2.GetLocalizedString("9462")),
			new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedString("9372"), FieldCatalog.TEditStyle.esButton, TatukGIS.NDK.TGIS_FieldType.String).WithDescriptionText(Localizer2.GetLocalizedString("9463") + Environment.NewLine + ProjectKey()),
			new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedString("9464"), FieldCatalog.TEditStyle.esEdit, TatukGIS.NDK.TGIS_FieldType.Float).WithDescriptionText(Localizer2.GetLocalizedString("9465"))
		};
	}

	/// <summary>
	/// Builds four node time-series fields on first call. Captions come from GetLocalizedName
	/// except the head entry, which uses AppConstants.MessageTitleText and the two unit suffixes.
	/// </summary>
	[System.Runtime.CompilerServices.SpecialName]
	internal static FieldCatalog.FieldDefinition[] TimeSeriesDemandList()
	{
		if (timeSeriesDemandColumns == null)
		{
			timeSeriesDemandColumns = new FieldCatalog.FieldDefinition[4]
			{
				new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedName("9228"), "TSDemand").WithDescriptionText(Localizer2.GetLocalizedString("9466")),
				new FieldCatalog.FieldDefinition(AppConstants.MessageTitleText, "TSHead").WithDescriptionText(Localizer2.GetLocalizedString("2197")).WithUnitSuffixes(AppConstants.QuestionCaption, AppConstants.WarningCaption),
				new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedName("9229"), "TSPressure").WithDescriptionText(Localizer2.GetLocalizedString("9467")),
				new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedName("441"), "TSQuality").WithDescriptionText(Localizer2.GetLocalizedString("9468"))
			};
		}
		return timeSeriesDemandColumns;
	}

	/// <summary>
	/// Builds nine link time-series fields on first call; the flow entry takes its layer field name
	/// from TsFlowName.
	/// </summary>
	[System.Runtime.CompilerServices.SpecialName]
	internal static FieldCatalog.FieldDefinition[] TimeSeriesColumnList()
	{
		if (timeSeriesColumns == null)
		{
			// Same parenthesised unit pattern, used for the velocity, head-loss and reaction
			// suffixes.
			string unitFormat = " ({0})";
			timeSeriesColumns = new FieldCatalog.FieldDefinition[9]
			{
				new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedName("905"), TsFlowName).WithDescriptionText(Localizer2.GetLocalizedString("2204")),
				new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedName("906"), "TSVelocity").WithDescriptionText(Localizer2.GetLocalizedString("2206")).WithUnitSuffixes(string.Format(unitFormat, (object)Localizer2.GetLocalizedString("1951")), string.Format(unitFormat, (object)Localizer2.GetLocalizedString("1950"))),
				new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedName("9230"), "TSHeadLoss").WithDescriptionText(Localizer2.GetLocalizedString("9469")).WithUnitSuffixes(string.Format(unitFormat, (object)Localizer2.GetLocalizedString("9232")), string.Format(unitFormat, (object)Localizer2.GetLocalizedString("9231"))),
				new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedName("441"), "TSQuality").WithDescriptionText(Localizer2.GetLocalizedString("9470")),
				new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedName("239"), "TSStatus").WithDescriptionText(Localizer2.GetLocalizedString("9471")),
				new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedName("3883"), "TSSetting").WithDescriptionText(Localizer2.GetLocalizedString("9472")),
				new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedName("9233"), "TSReact").WithDescriptionText(Localizer2.GetLocalizedString("9233")).WithSameUnits(string.Format(unitFormat, (object)Localizer2.GetLocalizedString("9234"))),
				new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedName("9235"), "TSFriction").WithDescriptionText(Localizer2.GetLocalizedString("9473")),
				new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedName("10914"), "TSAbsFlow").WithDescriptionText(Localizer2.GetLocalizedString("10915"))
			};
			// Both flow series, index 0 and LinkAbsFlowSeries 8, show six digits.
			timeSeriesColumns[0].ShownDigits = 6;
			timeSeriesColumns[8].ShownDigits = 6;
		}
		return timeSeriesColumns;
	}

	/// <summary>
	/// Returns the path of the ini file in the application data directory. If a copy exists in the
	/// EPANET directory, it is moved there when no app-data copy exists and deleted otherwise.
	/// </summary>
	internal static string GetTsFilePath()
	{
		// Directory and file name are joined by plain concatenation, so the directory strings must
		// end with a path separator for the paths to be correct.
		string epanetPath = AppHelpers.GetEpanetDirectory() + IniFileName;
		string appDataPath = AppHelpers.GetAppDataDirectory() + IniFileName;
		if (System.IO.File.Exists(epanetPath))
		{
			if (!System.IO.File.Exists(appDataPath))
			{
				// File.Move fails if the destination exists, which the Exists check above rules
				// out; any IO failure here propagates to the caller.
				System.IO.File.Move(epanetPath, appDataPath);
			}
			else
			{
				System.IO.File.Delete(epanetPath);
			}
		}
		// The app-data path is returned whether or not a file exists there.
		return appDataPath;
	}

	/// <summary>
	/// Returns the elevation field name for a group. With the EPANET engine, reservoirs (group 1)
	/// get the layer field name of reservoir column 5 (TotalHead) and every other group gets
	/// "Elevation"; otherwise the result is "InvertElev".
	/// </summary>
	internal static string GetElevationLabel(int groupIndex)
	{
		if (AppContext.MainForm.IsEpanetEngine())
		{
			if (groupIndex == 1)
			{
				return ReservoirColumnList()[5].GetLayerFieldName();
			}
			return Elevation;
		}
		return "InvertElev";
	}

	/// <summary>
	/// Replaces "SWMM5" with "EPANET2" when force is true or the EPANET engine is active, for
	/// example "SWMM5 Model" becoming "EPANET2 Model". Null input returns null on either path.
	/// </summary>
	internal static string ToLegacyTitle(string name, bool force = false)
	{
		// Because force is tested first, a forced call never queries AppContext.MainForm.
		if (!force && !AppContext.MainForm.IsEpanetEngine())
		{
			return name;
		}
		return name?.Replace(Swmm5Text, Epanet2Text);
	}

	/// <summary>
	/// Replaces "SWMM" with "EPANET2" under the same conditions, but queries the engine before
	/// force, so AppContext.MainForm must be reachable even when force is true; null input returns
	/// null.
	/// </summary>
	internal static string ToShortTitle(string name, bool force = false)
	{
		if (AppContext.MainForm.IsEpanetEngine() || force)
		{
			return name?.Replace(SwmmText, Epanet2Text);
		}
		return name;
	}

	/// <summary>
	/// Compares the name, through AppHelpers.EqualsIgnoreCaseTrimmed, with the ShortName of
	/// junction columns 6, 7 and 8 (the BaseDemand, DemandPat and DemandCat definitions) and
	/// returns true on the first match. Calling it builds the junction cache if needed.
	/// </summary>
	internal static bool IsPumpOrValveCurve(string name)
	{
		if (!AppHelpers.EqualsIgnoreCaseTrimmed(name, JunctionColumnList()[6].ShortName) && !AppHelpers.EqualsIgnoreCaseTrimmed(name, JunctionColumnList()[7].ShortName) && !AppHelpers.EqualsIgnoreCaseTrimmed(name, JunctionColumnList()[8].ShortName))
		{
			return false;
		}
		return true;
	}
}
