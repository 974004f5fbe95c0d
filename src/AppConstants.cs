/*
 * Holds the application's shared constants (file extensions, format strings, dictionary keys,
 * index numbers) and the localized text shown in the interface, all as static members. The static
 * constructor calls LoadStrings, which fills the public localized string fields from the localizer
 * and then resets the private lazily built caches to null. Each accessor (AppDataFolder,
 * ToolbarLabels, FieldNames and the like) rebuilds its cache on its next call, so calling
 * LoadStrings again after a language switch makes later calls return text in the new language. The
 * punctuation helpers check the current language on every call instead of caching, while
 * CurrencyCultures builds its map once and LoadStrings never clears it. Accessors hand out the
 * cached arrays themselves, so a caller that writes into one changes it for every later caller.
 */
using PCSWMM.Properties;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;
/// <summary>
/// No member is an instance member, so the class carries no per-object state. All values live in
/// static fields that are shared across the whole process.
/// </summary>
public class AppConstants
{
	/// <summary>
	/// This and the other public localized fields are plain mutable statics written by LoadStrings.
	/// Code that reads one sees the language that was loaded most recently, and code that copied
	/// the value earlier keeps the old text.
	/// </summary>
	public static string StatusReadyText;

	public static string StatusRunningText;

	public static string StatusFinishedText;

	public static string WarningCaption;

	public static string ErrorCaption;

	public static string InfoCaption;

	public static string QuestionCaption;

	public static string ConfirmCaption;

	public static string FileNotFoundMessage;

	public static string InvalidInputMessage;

	public static string SaveFailedMessage;

	public static string DefaultProjectName;

	public static string DefaultProjectPath;

	public static string OpenFileLabel;

	public static string SaveFileLabel;

	public static string DeleteConfirmMessage;

	public static string CancelLabel;

	public static string ApplyLabel;

	public static string CloseLabel;

	public static string YesLabel;

	public static string NoLabel;

	public static string OkLabel;

	public static string ExportLabel;

	public static string ImportLabel;

	public static string PrintLabel;

	public static string PreviewLabel;

	public static string SettingsLabel;

	public static string HelpLabel;

	public static string AboutLabel;

	public static string ExitLabel;

	public static string RefreshLabel;

	public static string UnitsLabel;

	public static string TitleLabel;

	public static string HeaderLabel;

	public static string FooterLabel;

	public static string NoteLabel;

	public static string DescriptionLabel;

	public static string NameLabel;

	public static string ValueLabel;

	/// <summary>
	/// Two-digit and one-digit month and day forms are both listed. If this array is passed as the
	/// format list to DateTime.ParseExact, "3/5/24" fails "MM/dd/yy" because that needs two digits,
	/// then matches "M/d/yy".
	/// </summary>
	public static readonly string[] DateFormats = new string[4] { "MM/dd/yy", "MM/dd/yyyy", "M/d/yy", "M/d/yyyy" };

	public const string DateFormatLong = "MM/dd/yyyy";

	public const string TimeFormat = "HH:mm:ss";

	public const int DefaultPaletteIndex = 29;

	public const string GeneralSectionName = "General";

	public const string ProfileSectionName = "Profile";

	public const string RecentLayersKey = "Recent Layers";

	public const string RecentProjectsKey = "Recent Projects";

	public static string WaitCaption;

	public static string ConfirmDialogCaption;

	/// <summary>
	/// Cache for AppDataFolder. Null means "not looked up yet", and LoadStrings puts it back to
	/// null so the folder text is read again in the current language.
	/// </summary>
	private static string appDataFolder = null;

	private static string logFolder = null;

	public static string ApplicationTitle;

	public static string ProgramVersionText;

	/// <summary>
	/// The path ends with a backslash, so a subkey name can be appended directly without adding a
	/// separator.
	/// </summary>
	public const string RegistryRootPath = "Software\\PCSWMM.NET\\";

	public const string PathSeparator = "\\";

	public const string WildcardAll = "*";

	/// <summary>
	/// Maps an ISO 4217 currency code to one culture. The first culture added for a code keeps it,
	/// and it stays null until CurrencyCultures is first called.
	/// </summary>
	private static Dictionary<string, CultureInfo> currencyCultures;

	/// <summary>
	/// Custom numeric format: at least one integer digit and up to three decimals, with trailing
	/// zeros dropped. For example, 2.50 gives "2.5", 0.12345 gives "0.123" and 7 gives "7".
	/// </summary>
	public const string NumberFormatShort = "#0.###";

	/// <summary>
	/// Same pattern as NumberFormatShort but allows up to six decimals, so 0.1234567 gives
	/// "0.123457".
	/// </summary>
	public const string NumberFormatLong = "#0.######";

	public const string EllipsisText = "...";

	/// <summary>
	/// Always CRLF, whatever Environment.NewLine is on the machine running the code.
	/// </summary>
	public const string NewLine = "\r\n";

	public const string TabText = "\t";

	public const string SettingsFileName = "PCSWMM.ini";

	public const string LayoutFileExtension = ".layout";

	public const string InputFileExtension = ".inp";

	public const string DocCatFileExtension = ".doccat";

	public const string DocCatZipExtension = ".doccatz";

	/// <summary>
	/// Backup form of InputFileExtension; TspBackupExtension pairs with TspFileExtension the same
	/// way.
	/// </summary>
	public const string InputBackupExtension = ".~inp";

	public const string IniFileExtension = ".ini";

	public const string OutputFileExtension = ".out";

	public const string ReportFileExtension = ".rpt";

	public const string TtklsFileExtension = ".ttkls";

	public const string ChiFileExtension = ".chi";

	public const string ProjectFileExtension = ".pcz";

	public const string TempProjectFileExtension = ".temppcz";

	public const string ProfileFileExtension = ".pfl";

	public const string DataFileExtension = ".dat";

	public const string TsfFileExtension = ".tsf";

	public const string TsbFileExtension = ".tsb";

	public const string ShxFileExtension = ".shx";

	public const string ShapeFileExtension = ".shp";

	public const string DbfFileExtension = ".dbf";

	public const string DxfFileExtension = ".dxf";

	public const string OptFileExtension = ".opt";

	public const string GmlFileExtension = ".gml";

	public const string GpxFileExtension = ".gpx";

	public const string MifFileExtension = ".mif";

	public const string GrdFileExtension = ".grd";

	public const string FltFileExtension = ".flt";

	public const string KmlFileExtension = ".kml";

	public const string KmzFileExtension = ".kmz";

	public const string JpgFileExtension = ".jpg";

	public const string JpegFileExtension = ".jpeg";

	public const string JfwFileExtension = ".jfw";

	public const string JgwFileExtension = ".jgw";

	public const string TifFileExtension = ".tif";

	public const string TiffFileExtension = ".tiff";

	public const string TfwFileExtension = ".tfw";

	public const string PngFileExtension = ".png";

	public const string PgwFileExtension = ".pgw";

	public const string ThmFileExtension = ".thm";

	public const string BmpFileExtension = ".bmp";

	public const string BpwFileExtension = ".bpw";

	public const string BilFileExtension = ".bil";

	public const string BlwFileExtension = ".blw";

	public const string WldFileExtension = ".wld";

	public const string TmpFileExtension = ".tmp";

	public const string BakFileExtension = ".bak";

	public const string PoiFileExtension = ".poi";

	public const string NdcFileExtension = ".ndc";

	public const string EvtFileExtension = ".evt";

	public const string DptFileExtension = ".dpt";

	public const string XlsFileExtension = ".xls";

	public const string XlsxFileExtension = ".xlsx";

	public const string CsvFileExtension = ".csv";

	/// <summary>
	/// This is the only upper-case extension in the list, so matching it against lower-case file
	/// names needs a case-insensitive comparison.
	/// </summary>
	public const string HsfFileExtension = ".HSF";

	public const string TxtFileExtension = ".txt";

	public const string MdbFileExtension = ".mdb";

	public const string MemFileExtension = ".mem";

	public const string AccdbFileExtension = ".accdb";

	public const string BlnFileExtension = ".bln";

	public const string DssFileExtension = ".dss";

	public const string PdfFileExtension = ".pdf";

	public const string LckFileExtension = ".lck";

	public const string TplFileExtension = ".tpl";

	public const string RapFileExtension = ".rap";

	public const string TspFileExtension = ".tsp";

	public const string TspBackupExtension = ".~tsp";

	public const string WktFileExtension = ".wkt";

	public const string TsdFileExtension = ".tsd";

	public const string ArmFileExtension = ".arm";

	public const string ZipFileExtension = ".zip";

	public const string TslFileExtension = ".tsl";

	public const string GdbFileExtension = ".gdb";

	public const string XmlFileExtension = ".xml";

	public const string GpkgFileExtension = ".gpkg";

	public const string PyiFileExtension = ".pyi";

	public const string PybFileExtension = ".pyb";

	public const string PyFileExtension = ".py";

	public const string RtreeFileExtension = ".rtree";

	public const string DbFileExtension = ".db";

	public const string JsonFileExtension = ".json";

	public const string PyprojFileExtension = ".pyproj";

	public const string PrjIniFileExtension = ".prjini";

	public const string NbzFileExtension = ".nbz";

	public const string GzFileExtension = ".gz";

	public const string TarFileExtension = ".tar";

	public static string WindowTitleText;

	public static string OpenMenuLabel;

	public static string SaveMenuLabel;

	public static string PrintMenuTitle;

	public static string ErrorMessageHeader;

	public static string ProjectPromptText;

	public static string MessageTitleText;

	public static string ConnectionLabel;

	public static string AddLabel;

	public static string RemoveLabel;

	public static string EditLabel;

	public static string MapLabel;

	public static string SimulationLabel;

	public static string ViewLabel;

	public static string ToolsLabel;

	public static string DefaultDirectoryLabel;

	public static string StartupMessage;

	public static string ShutdownMessage;

	public static string ReadyMessage;

	public static string ProcessingMessage;

	public static string CompletedMessage;

	public static string CancelledMessage;

	public static string FailedMessage;

	public static string WarningMessage;

	public static string InvalidDataMessage;

	public static string UnsavedChangesMessage;

	public static string LastRunMessage;

	/// <summary>
	/// ObjectTypeKeys and ObjectTypeNames run in parallel, and the index constants
	/// SubcatchmentsIndex to OutletsIndex (0 to 9) select from both. For example, ConduitsIndex 5
	/// gives "Conduits" and its key is that name after a fixed prefix and a dot.
	/// </summary>
	public static readonly string[] ObjectTypeKeys = new string[10] { "SWMM5.Subcatchments", "SWMM5.Junctions", "SWMM5.Outfalls", "SWMM5.Dividers", "SWMM5.Storages", "SWMM5.Conduits", "SWMM5.Pumps", "SWMM5.Orifices", "SWMM5.Weirs", "SWMM5.Outlets" };

	public static readonly string[] ObjectTypeNames = new string[10] { "Subcatchments", "Junctions", "Outfalls", "Dividers", "Storages", "Conduits", "Pumps", "Orifices", "Weirs", "Outlets" };

	/// <summary>
	/// Cache for ToolbarLabels; null until first use and reset by LoadStrings.
	/// </summary>
	private static string[] toolbarLabels = null;

	private static string[] displayLabels = null;

	/// <summary>
	/// Positions into ObjectTypeKeys and ObjectTypeNames. Reordering either array breaks every
	/// caller that uses these numbers.
	/// </summary>
	public const int SubcatchmentsIndex = 0;

	public const int JunctionsIndex = 1;

	public const int OutfallsIndex = 2;

	public const int DividersIndex = 3;

	public const int StoragesIndex = 4;

	public const int ConduitsIndex = 5;

	public const int PumpsIndex = 6;

	public const int OrificesIndex = 7;

	public const int WeirsIndex = 8;

	public const int OutletsIndex = 9;

	/// <summary>
	/// string.Split needs an array to split on a string separator. This one splits on CRLF only, so
	/// a bare "\n" stays inside a piece.
	/// </summary>
	public static readonly string[] LineBreaks = new string[1] { "\r\n" };

	/// <summary>
	/// Each entry is an opening bracket plus a name prefix with no closing bracket, so a StartsWith
	/// test on "[JUNCTIONS]" matches "[JUNCTION". "[INLET" also prefixes "[INLET_USAGE]", so a scan
	/// that stops at the first match must keep "[INLET_USAGE" ahead of "[INLET", as the current
	/// order does. FieldNames has the same 60 positions, and both arrays hold RDII at index 31.
	/// </summary>
	public static readonly string[] SectionHeaders = new string[60]
	{
		"[TITLE", "[OPTION", "[RAINGAGE", "[HYDROGRAPH", "[EVAPORATION", "[SUBCATCHMENT", "[SUBAREA", "[INFILTRATION", "[AQUIFER", "[GROUNDWATER",
		"[JUNCTION", "[OUTFALL", "[STORAGE", "[DIVIDER", "[CONDUIT", "[PUMP", "[ORIFICE", "[WEIR", "[OUTLET", "[XSECTION",
		"[TRANSECT", "[LOSS", "[CONTROL", "[POLLUTANT", "[LANDUSE", "[BUILDUP", "[WASHOFF", "[COVERAGE", "[INFLOW", "[DWF",
		"[PATTERN", "[RDII", "[LOAD", "[CURVE", "[TIMESERIES", "[REPORT", "[FILE", "[MAP", "[COORDINATES", "[VERTICES",
		"[POLYGONS", "[SYMBOLS", "[LABELS", "[BACKDROP", "[PROFILE", "[TABLE", "[TEMPERATURE", "[SNOWPACK", "[TREATMENT", "[TAG",
		"[LID_CONTROL", "[LID_USAGE", "[GW_FLOW", "[ADJUSTMENTS", "[EVENT", "[STREET", "[INLET_USAGE", "[INLET", "[SEASONAL_VARIATIONS", "[RESIDENCETIME"
	};

	/// <summary>
	/// Entries written as FieldCode constants are compile-time values copied in, so changing such a
	/// constant changes this array. The entries written as bare numbers do not follow such a
	/// change.
	/// </summary>
	public static readonly int[] NodeColumnIndexes = new int[10] { 5, 6, 7, 9, FieldCode27, FieldCode32, FieldCode40, FieldCode51, 52, FieldCode58 };

	public static readonly int[] LinkColumnIndexes = new int[9] { FieldCode10, FieldCode11, FieldCode12, FieldCode13, FieldCode28, 29, FieldCode31, FieldCode38, FieldCode48 };

	public static readonly int[] SubcatchmentColumnIndexes = new int[9] { FieldCode14, FieldCode15, FieldCode16, FieldCode17, FieldCode18, FieldCode19, FieldCode21, FieldCode39, FieldCode56 };

	public const int DefaultIndex = 0;

	/// <summary>
	/// Each FieldCode constant equals the number in its name. Being const, they are inlined into
	/// any assembly that uses them, so a change only takes effect in callers after those callers
	/// are recompiled.
	/// </summary>
	public const int FieldCode20 = 20;

	public const int FieldCode22 = 22;

	public const int FieldCode30 = 30;

	public const int FieldCode33 = 33;

	public const int FieldCode34 = 34;

	public const int FieldCode35 = 35;

	public const int FieldCode36 = 36;

	public const int FieldCode39 = 39;

	public const int FieldCode40 = 40;

	public const int FieldCode42 = 42;

	public const int FieldCode44 = 44;

	public const int FieldCode45 = 45;

	public const int FieldCode3 = 3;

	public const int FieldCode25 = 25;

	public const int FieldCode26 = 26;

	public const int FieldCode27 = 27;

	public const int FieldCode28 = 28;

	public const int FieldCode29 = 29;

	public const int FieldCode31 = 31;

	public const int FieldCode32 = 32;

	public const int FieldCode46 = 46;

	public const int FieldCode47 = 47;

	public const int FieldCode48 = 48;

	public const int FieldCode49 = 49;

	public const int FieldCode50 = 50;

	public const int FieldCode51 = 51;

	public const int FieldCode52 = 52;

	public const int FieldCode58 = 58;

	public const int FieldCode59 = 59;

	public const int FieldCode1 = 1;

	public const int FieldCode2 = 2;

	public const int FieldCode4 = 4;

	public const int FieldCode5 = 5;

	public const int FieldCode6 = 6;

	public const int FieldCode7 = 7;

	public const int FieldCode8 = 8;

	public const int FieldCode9 = 9;

	public const int FieldCode10 = 10;

	public const int FieldCode11 = 11;

	public const int FieldCode12 = 12;

	public const int FieldCode13 = 13;

	public const int FieldCode14 = 14;

	public const int FieldCode15 = 15;

	public const int FieldCode16 = 16;

	public const int FieldCode17 = 17;

	public const int FieldCode18 = 18;

	public const int FieldCode19 = 19;

	public const int FieldCode21 = 21;

	public const int FieldCode23 = 23;

	public const int FieldCode24 = 24;

	public const int FieldCode37 = 37;

	public const int FieldCode38 = 38;

	public const int FieldCode41 = 41;

	public const int FieldCode43 = 43;

	public const int FieldCode52b = 52;

	public const int FieldCode53 = 53;

	public const int FieldCode54 = 54;

	public const int FieldCode55 = 55;

	public const int FieldCode56 = 56;

	public const int FieldCode57 = 57;

	/// <summary>
	/// Cache for FieldNames, reset by LoadStrings so the next call rebuilds it in the current
	/// language.
	/// </summary>
	private static string[] fieldNames = null;

	public const double MaxLineWidth = 20.0;

	/// <summary>
	/// Integers cast to the control library's ColorScheme enum. A cast succeeds even for a value
	/// with no named member, so what each entry selects depends entirely on that library's
	/// numbering.
	/// </summary>
	public static readonly Nevron.UI.WinForm.Controls.ColorScheme[] DefaultColorSchemes = new Nevron.UI.WinForm.Controls.ColorScheme[6]
	{
		(Nevron.UI.WinForm.Controls.ColorScheme)29,
		(Nevron.UI.WinForm.Controls.ColorScheme)2,
		(Nevron.UI.WinForm.Controls.ColorScheme)3,
		(Nevron.UI.WinForm.Controls.ColorScheme)13,
		(Nevron.UI.WinForm.Controls.ColorScheme)28,
		(Nevron.UI.WinForm.Controls.ColorScheme)0
	};

	/// <summary>
	/// Cache for WindowsVersionNames, reset by LoadStrings.
	/// </summary>
	private static string[] windowsVersionNames = null;

	public const int DefaultViewIndex = 1;

	/// <summary>
	/// Nine entries, one of which contains a non-ASCII superscript character. Text compared against
	/// it must carry that exact character, not a plain 3.
	/// </summary>
	public static readonly string[] FlowUnitNames = new string[9] { "CFS", "GPM", "MGD", "CMS", "LPS", "MLD", "m³/s", "l/s", "Ml/d" };

	public static string OkButtonText;

	public static string CancelButtonText;

	public static string YesButtonText;

	public static string NoButtonText;

	public static string RetryButtonText;

	public static string IgnoreButtonText;

	public static string HelpButtonText;

	public static string ApplyButtonText;

	/// <summary>
	/// Cache for ButtonCaptions, reset by LoadStrings.
	/// </summary>
	private static string[] buttonCaptions = null;

	public const int ButtonIndex0 = 0;

	public const int ButtonIndex1 = 1;

	public const int ButtonIndex2 = 2;

	public const int ButtonIndex3 = 3;

	public const int ButtonIndex4 = 4;

	public const int ButtonIndex5 = 5;

	public const int ButtonIndex6 = 6;

	public const int ButtonIndex7 = 7;

	public const int ButtonIndex8 = 8;

	public const int ButtonIndex9 = 9;

	public static string ErrorDialogTitle;

	public static string WarningDialogTitle;

	public static string InfoDialogTitle;

	public const int DefaultPrecision = 2;

	public const int MinPrecision = 4;

	public const int MaxPrecision = 4;

	public const int FixedPrecision = 4;

	/// <summary>
	/// Several keys are shortened to ten characters or fewer (CapturNode, RatingCurv, BASEPATTRN,
	/// SurchDepth), so lookups must use them exactly as written. ShapeCurveKey equals
	/// ShapeCurveTypeKey, and StreetKey equals StreetTypeKey.
	/// </summary>
	public const string NameKey = "Name";

	public const string DescriptionKey = "Descript";

	public const string TagKey = "TAG";

	public const string OutletKey = "Outlet";

	public const string AreaKey = "Area";

	public const string RainGageKey = "RainGage";

	public const string ToNodeKey = "ToNode";

	public const string ImpervKey = "Imperv";

	public const string ZeroImpervKey = "ZeroImperv";

	public const string GroundWaterKey = "GrndWater";

	public const string RunoffTypeKey = "RunoffType";

	public const string LoadingFunctionKey = "LFEquation";

	public const string DryFlowEquationKey = "DFEquation";

	public const string InletKey = "Inlet";

	public const string InletNameKey = "InletName";

	public const string CaptureNodeKey = "CapturNode";

	public const string InletNodeKey = "InletNode";

	public const string OutletNodeKey = "OutletNode";

	public const string InletOffsetKey = "InOffset";

	public const string OutletOffsetKey = "OutOffset";

	public const string CrossSectionKey = "XSection";

	public const string Geom1Key = "Geom1";

	public const string Geom2Key = "Geom2";

	public const string Geom3Key = "Geom3";

	public const string Geom4Key = "Geom4";

	public const string LengthKey = "Length";

	public const string RoughnessKey = "Roughness";

	public const string SlopeKey = "Slope";

	public const string ShapeCurveKey = "ShapeCurve";

	public const string TransectKey = "Transect";

	public const string StreetKey = "STREET";

	public const string SeepageKey = "Seepage";

	public const string PumpCurveKey = "PumpCurve";

	public const string WidthKey = "Width";

	public const string TypeKey = "Type";

	public const string HeightKey = "Height";

	public const string BottomKey = "BOTTOM";

	public const string SideSlopeKey = "SideSlope";

	public const string RatingCurveKey = "RatingCurv";

	public const string RoadWidthKey = "RoadWidth";

	public const string InvertElevationKey = "InvertElev";

	public const string RimElevationKey = "RimElev";

	public const string DepthKey = "Depth";

	public const string XCoordinateKey = "X";

	public const string YCoordinateKey = "Y";

	public const string InflowsKey = "Inflows";

	public const string SurchargeDepthKey = "SurchDepth";

	public const string BasePatternKey = "BASEPATTRN";

	public const string GeoReferenceKey = "GeoRef";

	public const string CurveNameKey = "CurveName";

	public const string LinkKey = "Link";

	public const string ShapeCurveTypeKey = "ShapeCurve";

	public const string TabularKey = "TABULAR";

	public const string CoeffKey = "Coeff";

	public const string ExponentKey = "Exponent";

	public const string ConstantKey = "Constant";

	public const string IrregularKey = "IRREGULAR";

	public const string StreetTypeKey = "STREET";

	public const string RectClosedKey = "RECT_CLOSED";

	public const string RectOpenKey = "RECT_OPEN";

	public const string GisUidKey = "GIS_UID";

	public const string GisAreaKey = "GIS_AREA";

	public const string GisLengthKey = "GIS_LENGTH";

	public const string GisPartsKey = "GIS_PARTS";

	/// <summary>
	/// Unlike the other keys, this holds a whole key=value pair, so it only matches text that
	/// includes "=True" with that casing.
	/// </summary>
	public const string GisSelectedKey = "GIS_SELECTED=True";

	/// <summary>
	/// LoadStrings builds these from tabs plus localized text. DeepIndentText starts with six tabs,
	/// IndentText with two, and the item and list variants with one.
	/// </summary>
	public static string DeepIndentText;

	public static string IndentText;

	public static string UnindentedText;

	public static string ItemIndentText;

	public static string ListIndentText;

	public static string SubItemIndentText;

	/// <summary>
	/// Caches for TypeLabels and StatusLabels, reset by LoadStrings.
	/// </summary>
	private static string[] typeLabels = null;

	private static string[] statusLabels = null;

	public const string MeasureLayerName = "_Measure_Layer_";

	public const string TrackingLayerName = "_Tracking_Layer_";

	public const string ClipboardName = "ClipBoard";

	public const string NoneText = "NONE";

	public const string NewProjectFolderLabel = "New Project Folder";

	public const string OpenProjectFolderLabel = "Open Project Folder";

	public const string GridComputersLabel = "Grid Computers";

	public const string VolunteerLabel = "Volunteer";

	public const string CoreNumberLabel = "Core Number";

	public const string SerialRunLabel = "Serial Run";

	public const string UseGridLabel = "Use Grid";

	/// <summary>
	/// Composite format with one placeholder: string.Format(BoldLinesFormat, "Note") gives
	/// "&lt;b&gt;Note&lt;/b&gt;&lt;br/&gt;&lt;br/&gt;".
	/// </summary>
	public const string BoldLinesFormat = "<b>{0}</b><br/><br/>";

	public static readonly string[] ImageExtensions = new string[7] { ".bmp", ".jpg", ".jpeg", ".tif", ".tiff", ".png", ".gif" };

	public static readonly string[] VideoExtensions = new string[11]
	{
		".mpeg", ".mpg", ".mp4", ".avi", ".wmv", ".mv", ".wma", ".rm", ".rmvb", ".mov",
		".swf"
	};

	/// <summary>
	/// Several entries here (.mpeg, .mpg, .avi, .wmv, .wma) also appear in VideoExtensions. An
	/// extension can therefore match both lists, and whichever list a caller checks first decides
	/// the result.
	/// </summary>
	public static readonly string[] AudioExtensions = new string[10] { ".wav", ".mid", ".midi", ".mpeg", ".mpg", ".avi", ".wmv", ".asf", ".wm", ".wma" };

	public static readonly string[] WebExtensions = new string[15]
	{
		".bmp", ".jpg", ".jpeg", ".tif", ".php", ".cfm", ".jsp", ".aspx", ".pl", ".tiff",
		".png", ".gif", ".asp", ".htm", ".html"
	};

	/// <summary>
	/// Unlike the other extension arrays, these entries have no leading dot. A value from
	/// Path.GetExtension must have its dot removed before it can match.
	/// </summary>
	public static readonly string[] DocumentExtensions = new string[36]
	{
		"asp", "avi", "bmp", "doc", "rtf", "fh", "gif", "hml", "htm", "html",
		"jpeg", "jpg", "midi", "mov", "mp3", "mp4", "mpc", "mpeg", "mpg", "ogg",
		"pdf", "php", "png", "pps", "ppt", "rar", "swf", "tif", "tiff", "txt",
		"wav", "wma", "wmv", "xls", "xml", "zip"
	};

	public const int ChoiceIndex0 = 0;

	public const int ChoiceIndex1 = 1;

	public const int ChoiceIndex2 = 2;

	public const int ChoiceIndex3 = 3;

	public const int ChoiceIndex4 = 4;

	public const int ChoiceIndex5 = 5;

	public const int ChoiceIndex6 = 6;

	public const int ChoiceIndex7 = 7;

	public const int ChoiceIndex8 = 8;

	/// <summary>
	/// C# runs the static field initializers (the readonly arrays above) before this body, then
	/// LoadStrings fills the localized fields. If a localizer call throws here, the type fails to
	/// initialize and later access throws TypeInitializationException.
	/// </summary>
	static AppConstants()
	{
		LoadStrings();
	}

	/// <summary>
	/// Fills the public localized fields, then drops every cached array and folder name except
	/// currencyCultures, so the accessors rebuild from the current language. Fields that mix in
	/// WordSpacing or TitleCaseWords take the language that is current during this call.
	/// </summary>
	public static void LoadStrings()
	{
		// Resetting these makes the next AppDataFolder or LogFolder call look the text up again,
		// not return the previous language's value.
		appDataFolder = null;
		logFolder = null;
		DeepIndentText = "\t\t\t\t\t\t" + Localizer2.GetLocalizedString("477");
		IndentText = "\t\t" + Localizer2.GetLocalizedString("8347");
		UnindentedText = Localizer2.GetLocalizedString("5650");
		ItemIndentText = "\t" + Localizer2.GetLocalizedString("1054");
		ListIndentText = "\t" + Localizer2.GetLocalizedString("8348");
		SubItemIndentText = "\t" + Localizer2.GetLocalizedString("9842");
		TitleLabel = Localizer2.GetLocalizedString("8317");
		HeaderLabel = Localizer2.GetLocalizedString("459");
		FooterLabel = Localizer2.GetLocalizedString("578");
		NoteLabel = Localizer2.GetLocalizedString("580");
		WaitCaption = Localizer2.GetLocalizedString("8318");
		ConfirmDialogCaption = Localizer2.GetLocalizedString("8319");
		OkButtonText = Localizer2.GetLocalizedString("599");
		CancelButtonText = Localizer2.GetLocalizedString("5630");
		YesButtonText = Localizer2.GetLocalizedString("8344");
		NoButtonText = Localizer2.GetLocalizedString("2144");
		RetryButtonText = Localizer2.GetLocalizedString("8345");
		IgnoreButtonText = Localizer2.GetLocalizedString("1072");
		HelpButtonText = Localizer2.GetLocalizedString("1619");
		ApplyButtonText = Localizer2.GetLocalizedString("5860");
		// FormMessage.DefaultCaption is read at this moment and joined after " - ". A later change
		// to it does not reach ApplicationTitle until LoadStrings runs again.
		ApplicationTitle = Localizer2.GetLocalizedString("1223") + " - " + FormMessage.DefaultCaption;
		ProgramVersionText = Localizer2.GetLocalizedString("8321");
		WindowTitleText = Localizer2.GetLocalizedString("8322");
		ProjectPromptText = Localizer2.GetLocalizedString("5942");
		// These use GetLocalizedName rather than GetLocalizedString. Id "135" is passed to
		// GetLocalizedName here and for ToolbarLabels[0], but to GetLocalizedString for
		// FieldNames[5].
		OpenMenuLabel = Localizer2.GetLocalizedName("135");
		SaveMenuLabel = Localizer2.GetLocalizedName("276");
		PrintMenuTitle = Localizer2.GetLocalizedName("281");
		ErrorMessageHeader = Localizer2.GetLocalizedName("5240");
		// TitleCaseWords is applied to the looked-up name before storing; SimulationLabel below is
		// treated the same way.
		MessageTitleText = AppHelpers.TitleCaseWords(Localizer2.GetLocalizedName("2192"));
		ConnectionLabel = Localizer2.GetLocalizedName("458");
		AddLabel = Localizer2.GetLocalizedName("905");
		RemoveLabel = Localizer2.GetLocalizedName("906");
		EditLabel = Localizer2.GetLocalizedName("1828");
		ViewLabel = Localizer2.GetLocalizedName("1536");
		// WordSpacing is evaluated now. In English this prepends " ", while for Chinese or Korean
		// it prepends nothing.
		DefaultDirectoryLabel = WordSpacing() + Localizer2.GetLocalizedString("6319");
		ToolsLabel = Localizer2.GetLocalizedName("2178");
		MapLabel = Localizer2.GetLocalizedString("9289");
		// FieldNames copies this value into its last slot. Because LoadStrings sets it before
		// nulling fieldNames, a rebuilt FieldNames picks up the new text.
		SimulationLabel = AppHelpers.TitleCaseWords(Localizer2.GetLocalizedString("9517"));
		ErrorDialogTitle = Localizer2.GetLocalizedName("31");
		WarningDialogTitle = Localizer2.GetLocalizedString("199");
		InfoDialogTitle = Localizer2.GetLocalizedString("8346");
		WarningCaption = Localizer2.GetLocalizedString("1846");
		QuestionCaption = Localizer2.GetLocalizedString("1845");
		ErrorCaption = Localizer2.GetLocalizedString("1604");
		ConfirmCaption = Localizer2.GetLocalizedString("1606");
		FileNotFoundMessage = Localizer2.GetLocalizedString("1847");
		InfoCaption = Localizer2.GetLocalizedString("1848");
		InvalidInputMessage = Localizer2.GetLocalizedString("2963");
		SaveFailedMessage = Localizer2.GetLocalizedString("7679");
		DeleteConfirmMessage = Localizer2.GetLocalizedString("1851");
		CancelLabel = Localizer2.GetLocalizedString("757");
		ApplyLabel = Localizer2.GetLocalizedString("758");
		YesLabel = Localizer2.GetLocalizedString("8004");
		NoLabel = Localizer2.GetLocalizedString("8005");
		OkLabel = Localizer2.GetLocalizedString("756");
		ImportLabel = Localizer2.GetLocalizedString("1950");
		PrintLabel = Localizer2.GetLocalizedString("1951");
		PreviewLabel = Localizer2.GetLocalizedString("9231");
		SettingsLabel = Localizer2.GetLocalizedString("9232");
		HelpLabel = Localizer2.GetLocalizedString("6362");
		AboutLabel = Localizer2.GetLocalizedString("6363");
		ExitLabel = Localizer2.GetLocalizedString("6364");
		RefreshLabel = Localizer2.GetLocalizedString("1605");
		CloseLabel = Localizer2.GetLocalizedString("1602");
		// Trim strips leading and trailing whitespace from these two looked-up texts only; the
		// other fields keep theirs as returned.
		DefaultProjectName = Localizer2.GetLocalizedString("7996").Trim();
		DefaultProjectPath = Localizer2.GetLocalizedString("7995").Trim();
		OpenFileLabel = Localizer2.GetLocalizedString("9362");
		SaveFileLabel = Localizer2.GetLocalizedString("9363");
		UnitsLabel = Localizer2.GetLocalizedString("2676");
		NameLabel = Localizer2.GetLocalizedString("1827");
		DescriptionLabel = Localizer2.GetLocalizedString("1340");
		StatusReadyText = Localizer2.GetLocalizedString("6288");
		StatusRunningText = Localizer2.GetLocalizedString("416");
		StatusFinishedText = Localizer2.GetLocalizedString("9608");
		StartupMessage = Localizer2.GetLocalizedString("7778");
		ShutdownMessage = Localizer2.GetLocalizedName("441");
		ReadyMessage = Localizer2.GetLocalizedName("239");
		ProcessingMessage = Localizer2.GetLocalizedName("3883");
		CompletedMessage = Localizer2.GetLocalizedName("9230");
		CancelledMessage = Localizer2.GetLocalizedName("9235");
		FailedMessage = Localizer2.GetLocalizedName("9233");
		WarningMessage = Localizer2.GetLocalizedString("9234");
		InvalidDataMessage = Localizer2.GetLocalizedName("9499");
		UnsavedChangesMessage = Localizer2.GetLocalizedName("9500");
		ExportLabel = Localizer2.GetLocalizedString("9239");
		// WordSpacing is appended, so text that follows gets a separating space in English but not
		// in Chinese or Korean.
		LastRunMessage = Localizer2.GetLocalizedString("9242") + WordSpacing();
		ValueLabel = Localizer2.GetLocalizedString("10241");
		// Clearing the caches makes each accessor rebuild on its next call. An array a caller
		// already holds keeps the old language.
		typeLabels = null;
		statusLabels = null;
		buttonCaptions = null;
		toolbarLabels = null;
		displayLabels = null;
		windowsVersionNames = null;
		fieldNames = null;
	}

	/// <summary>
	/// Looks the text up on the first call after type load or after LoadStrings, then returns the
	/// stored string. A null result from the localizer would leave the field null and cause a new
	/// lookup next time.
	/// </summary>
	public static string AppDataFolder()
	{
		if (appDataFolder == null)
		{
			appDataFolder = Localizer2.GetLocalizedString("2524");
		}
		return appDataFolder;
	}

	/// <summary>
	/// Same lazy pattern as AppDataFolder, using its own cache field.
	/// </summary>
	public static string LogFolder()
	{
		if (logFolder == null)
		{
			logFolder = Localizer2.GetLocalizedString("8320");
		}
		return logFolder;
	}

	/// <summary>
	/// Checks the language on every call, so it follows a language switch without LoadStrings.
	/// Chinese returns a resource string, and every other language returns ": ".
	/// </summary>
	public static string ColonSeparator()
	{
		if (Localizer2.GetLanguage() == Localizer2.Languages.Chinese)
		{
			return Resources.strColon;
		}
		return ": ";
	}

	/// <summary>
	/// Same per-call language check: Chinese gets a resource string, others get "?".
	/// </summary>
	public static string QuestionMarkText()
	{
		if (Localizer2.GetLanguage() == Localizer2.Languages.Chinese)
		{
			return Resources.strQuestion;
		}
		return "?";
	}

	/// <summary>
	/// Returns "" for Chinese and Korean and " " for everything else. LoadStrings uses it to join
	/// words, so "Last run" plus WordSpacing gives a trailing space only in the spaced languages.
	/// </summary>
	public static string WordSpacing()
	{
		if (Localizer2.GetLanguage() != Localizer2.Languages.Chinese && Localizer2.GetLanguage() != Localizer2.Languages.Korean)
		{
			return " ";
		}
		return "";
	}

	/// <summary>
	/// Chinese gets a resource string; every other language gets ", ".
	/// </summary>
	public static string CommaSeparator()
	{
		if (Localizer2.GetLanguage() == Localizer2.Languages.Chinese)
		{
			return Resources.strComma;
		}
		return ", ";
	}

	/// <summary>
	/// Chinese gets a resource string; every other language gets ".".
	/// </summary>
	public static string SentenceEnd()
	{
		if (Localizer2.GetLanguage() == Localizer2.Languages.Chinese)
		{
			return Resources.strPeriod;
		}
		return ".";
	}

	/// <summary>
	/// Built once and never reset. The defaults from CreateDefaultCurrencyCultures go in first, and
	/// because only unseen codes are added afterwards, a default's culture wins over installed
	/// cultures that share its currency. For example, USD stays mapped to en-US.
	/// </summary>
	public static Dictionary<string, CultureInfo> CurrencyCultures()
	{
		if (currencyCultures == null)
		{
			currencyCultures = CreateDefaultCurrencyCultures();
			CultureInfo[] cultures = CultureInfo.GetCultures(CultureTypes.InstalledWin32Cultures);
			Type typeFromHandle = typeof(CultureInfo);
			CultureInfo[] array = cultures;
			foreach (CultureInfo cultureInfo in array)
			{
				// The region is read through a private "Region" property by reflection. A result
				// that is not a RegionInfo, null included, fails the is pattern, and that culture
				// is skipped.
				if (AppHelpers.GetPrivatePropertyValue(cultureInfo, "Region", typeFromHandle) is RegionInfo regionInfo && !currencyCultures.ContainsKey(regionInfo.ISOCurrencySymbol))
				{
					currencyCultures.Add(regionInfo.ISOCurrencySymbol, cultureInfo);
				}
			}
		}
		return currencyCultures;
	}

	/// <summary>
	/// Returns a new map from currency code to culture for nine fixed culture names. A name that
	/// throws while building its RegionInfo or CultureInfo is skipped by the empty catch, and only
	/// the first culture seen for a currency code is kept.
	/// </summary>
	private static Dictionary<string, CultureInfo> CreateDefaultCurrencyCultures()
	{
		Dictionary<string, CultureInfo> dictionary = new Dictionary<string, CultureInfo>();
		// The list is processed in order, so if two names shared a currency code, the earlier name
		// would keep it. en-US (USD) and en-CA (CAD) produce different codes and both stay.
		string[] array = new string[9] { "en-US", "fr-FR", "zh-CN", "en-CA", "ja-JP", "ko-KR", "ru-RU", "vi-VN", "th-TH" };
		for (int i = 0; i < array.Length; i++)
		{
			try
			{
				RegionInfo regionInfo = new RegionInfo(array[i]);
				if (!dictionary.ContainsKey(regionInfo.ISOCurrencySymbol))
				{
					dictionary.Add(regionInfo.ISOCurrencySymbol, new CultureInfo(array[i]));
				}
			}
			catch
			{
			}
		}
		return dictionary;
	}

	/// <summary>
	/// Ten names built once per LoadStrings. If a lookup throws, toolbarLabels stays null and the
	/// next call tries again.
	/// </summary>
	public static string[] ToolbarLabels()
	{
		if (toolbarLabels == null)
		{
			toolbarLabels = new string[10]
			{
				Localizer2.GetLocalizedName("135"),
				Localizer2.GetLocalizedName("8323"),
				Localizer2.GetLocalizedName("8324"),
				Localizer2.GetLocalizedName("8325"),
				Localizer2.GetLocalizedName("8326"),
				Localizer2.GetLocalizedName("6418"),
				Localizer2.GetLocalizedName("3789"),
				Localizer2.GetLocalizedName("3790"),
				Localizer2.GetLocalizedName("3791"),
				Localizer2.GetLocalizedName("3792")
			};
		}
		return toolbarLabels;
	}

	/// <summary>
	/// Ten names built once per LoadStrings, with per-language adjustments applied only at build
	/// time. English title-cases slot 0, Chinese replaces slot 4 with a different lookup, and other
	/// languages keep the list unchanged.
	/// </summary>
	public static string[] DisplayLabels()
	{
		if (displayLabels == null)
		{
			displayLabels = new string[10]
			{
				Localizer2.GetLocalizedName("7313"),
				Localizer2.GetLocalizedName("1826"),
				Localizer2.GetLocalizedName("8327"),
				Localizer2.GetLocalizedName("8328"),
				Localizer2.GetLocalizedName("2785"),
				Localizer2.GetLocalizedName("3248"),
				Localizer2.GetLocalizedName("3249"),
				Localizer2.GetLocalizedName("3250"),
				Localizer2.GetLocalizedName("3251"),
				Localizer2.GetLocalizedName("384")
			};
			if (Localizer2.GetLanguage() == Localizer2.Languages.English)
			{
				displayLabels[0] = AppHelpers.TitleCaseWords(displayLabels[0]);
			}
			else if (Localizer2.GetLanguage() == Localizer2.Languages.Chinese)
			{
				displayLabels[4] = Localizer2.GetLocalizedString("6576");
			}
		}
		return displayLabels;
	}

	/// <summary>
	/// Sixty names in the same positions as SectionHeaders. Index 31 is the literal "RDII", which
	/// is not localized, and index 59 copies SimulationLabel as it stood when the array was built.
	/// The array is assigned to the cache only after every lookup has returned.
	/// </summary>
	public static string[] FieldNames()
	{
		if (fieldNames == null)
		{
			string[] array = new string[60]
			{
				Localizer2.GetLocalizedString("192"),
				Localizer2.GetLocalizedString("215"),
				Localizer2.GetLocalizedString("141"),
				Localizer2.GetLocalizedString("274"),
				Localizer2.GetLocalizedString("8080"),
				Localizer2.GetLocalizedString("135"),
				Localizer2.GetLocalizedString("8329"),
				Localizer2.GetLocalizedString("1536"),
				Localizer2.GetLocalizedString("272"),
				Localizer2.GetLocalizedString("6723"),
				Localizer2.GetLocalizedString("8323"),
				Localizer2.GetLocalizedString("8324"),
				Localizer2.GetLocalizedString("143"),
				Localizer2.GetLocalizedString("8325"),
				Localizer2.GetLocalizedString("6418"),
				Localizer2.GetLocalizedString("3789"),
				Localizer2.GetLocalizedString("3790"),
				Localizer2.GetLocalizedString("3791"),
				Localizer2.GetLocalizedString("3792"),
				Localizer2.GetLocalizedString("3062"),
				Localizer2.GetLocalizedString("287"),
				Localizer2.GetLocalizedString("2178"),
				Localizer2.GetLocalizedString("288"),
				Localizer2.GetLocalizedString("289"),
				Localizer2.GetLocalizedString("290"),
				Localizer2.GetLocalizedString("4068"),
				Localizer2.GetLocalizedString("1086"),
				Localizer2.GetLocalizedString("8330"),
				Localizer2.GetLocalizedString("2119"),
				Localizer2.GetLocalizedString("8331"),
				Localizer2.GetLocalizedString("300"),
				"RDII",
				Localizer2.GetLocalizedString("8332"),
				Localizer2.GetLocalizedString("291"),
				Localizer2.GetLocalizedString("299"),
				Localizer2.GetLocalizedString("1291"),
				Localizer2.GetLocalizedString("509"),
				Localizer2.GetLocalizedString("471"),
				Localizer2.GetLocalizedString("8333"),
				Localizer2.GetLocalizedString("8334"),
				Localizer2.GetLocalizedString("685"),
				Localizer2.GetLocalizedString("8335"),
				Localizer2.GetLocalizedString("8336"),
				Localizer2.GetLocalizedString("8337"),
				Localizer2.GetLocalizedString("5879"),
				Localizer2.GetLocalizedString("6105"),
				Localizer2.GetLocalizedString("3751"),
				Localizer2.GetLocalizedString("273"),
				Localizer2.GetLocalizedString("347"),
				Localizer2.GetLocalizedString("8338"),
				Localizer2.GetLocalizedString("275"),
				Localizer2.GetLocalizedString("8339"),
				Localizer2.GetLocalizedString("1716"),
				Localizer2.GetLocalizedString("8818"),
				Localizer2.GetLocalizedString("5104"),
				Localizer2.GetLocalizedString("10807"),
				Localizer2.GetLocalizedString("10809"),
				Localizer2.GetLocalizedString("10808"),
				Localizer2.GetLocalizedString("6563"),
				SimulationLabel
			};
			fieldNames = array;
		}
		return fieldNames;
	}

	/// <summary>
	/// Six names. The last one is a fixed literal, so it is the same in every language.
	/// </summary>
	public static string[] WindowsVersionNames()
	{
		if (windowsVersionNames == null)
		{
			windowsVersionNames = new string[6]
			{
				Localizer2.GetLocalizedString("462"),
				Localizer2.GetLocalizedString("8340"),
				Localizer2.GetLocalizedString("8341"),
				Localizer2.GetLocalizedString("8342"),
				Localizer2.GetLocalizedString("8343"),
				"Windows 8"
			};
		}
		return windowsVersionNames;
	}

	/// <summary>
	/// Nine captions. Positions 1 to 6 use the same ids as OkButtonText through IgnoreButtonText,
	/// position 8 matches ApplyButtonText, and position 7 matches UnindentedText, so they hold the
	/// same text as those fields after the same LoadStrings.
	/// </summary>
	public static string[] ButtonCaptions()
	{
		if (buttonCaptions == null)
		{
			buttonCaptions = new string[9]
			{
				Localizer2.GetLocalizedString("509"),
				Localizer2.GetLocalizedString("599"),
				Localizer2.GetLocalizedString("5630"),
				Localizer2.GetLocalizedString("8344"),
				Localizer2.GetLocalizedString("2144"),
				Localizer2.GetLocalizedString("8345"),
				Localizer2.GetLocalizedString("1072"),
				Localizer2.GetLocalizedString("5650"),
				Localizer2.GetLocalizedString("5860")
			};
		}
		return buttonCaptions;
	}

	/// <summary>
	/// Six names. Slots 4 and 5 use the ids of DescriptionLabel and NameLabel and so carry the same
	/// text.
	/// </summary>
	public static string[] TypeLabels()
	{
		if (typeLabels == null)
		{
			typeLabels = new string[6]
			{
				Localizer2.GetLocalizedString("1282"),
				Localizer2.GetLocalizedString("7657"),
				Localizer2.GetLocalizedString("684"),
				Localizer2.GetLocalizedString("7686"),
				Localizer2.GetLocalizedString("1340"),
				Localizer2.GetLocalizedString("1827")
			};
		}
		return typeLabels;
	}

	/// <summary>
	/// Six names, looked up once per LoadStrings and then returned as the same cached array.
	/// </summary>
	public static string[] StatusLabels()
	{
		if (statusLabels == null)
		{
			statusLabels = new string[6]
			{
				Localizer2.GetLocalizedString("7684"),
				Localizer2.GetLocalizedString("7658"),
				Localizer2.GetLocalizedString("7685"),
				Localizer2.GetLocalizedString("7687"),
				Localizer2.GetLocalizedString("7688"),
				Localizer2.GetLocalizedString("7689")
			};
		}
		return statusLabels;
	}
}
