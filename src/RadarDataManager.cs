/*
 * Holds the settings and working state for radar rainfall data, together with the static
 * catalogues that describe radar products and shape fields. Most operations branch on RadarType.
 * Grib2, Grid and UF work is handed to RadarRainfall, GridHelper and UfImporter, while NEXRAD and
 * any other type use the built-in product list, file-name rules and an OleDb index database.
 * Loading data follows one path: LoadTable checks the root folder and connection string, resolves
 * a table name, makes sure tables are imported, then queries LoadTableForRange over
 * StartDate..EndDate. The field and caption catalogues are built lazily on first use, and
 * ResetCaches clears them so that later calls fetch fresh localized strings. Several members
 * consult MainForm.RadarManager rather than this instance, so results can depend on the main
 * form's manager.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Data;
using System.Data.OleDb;
using System.Drawing;
using TatukGIS.NDK;
using System.Text;

public partial class RadarDataManager
{
    /// <summary>
    /// Fifteen label colours, set once in the static constructor and never replaced.
    /// </summary>
    internal static readonly Color[] LabelColors;
    /// <summary>
    /// Fifteen filter expressions; the entry at position i selects COLORINDEX = i + 1, so the
    /// values run from 1 to 15.
    /// </summary>
    internal static readonly string[] ColorIndexCommands;
    private const string EventsFileName = "Events.ini";
    private const string IndexDatabaseFile = "Index.mdb";
    internal const string DateColumn = "Date";
    internal const string MaxRainfallColumn = "MaxRainfall";
    internal const string MaxPrecip = "MaxPrecip";
    internal const string MinPrecip = "MinPrecip";
    internal const string TotalDepth = "TotalDepth";
    internal const string BaseRenderField = "render_base";
    internal const string OtherRenderField = "render_other";
    internal const int DefaultDecimals = 10;
    internal const string StormFileExtension = ".stm";
    internal const string DetailsFileSuffix = "_details.txt";
    private const string MaxIntensityLabel = "Max radar rainfall intensity:";
    internal const string SupplementFileSuffix = "_sup.txt";
    private const string RainfallLayerName2 = "Rainfall";
    internal const string RainfallUnit = "mm/hr";
    internal const string RainfallFieldName = "Rainfall";
    internal const string ColorIndexField = "COLORINDEX";
    private const string RadarRainfallTitle = "Radar Rainfall";
    internal const string PrecipStationsLayer = "IXRARIX_Precipitation_Stations";
    internal const string RapFileExtension = ".rap";
    internal const string RapTempExtension = ".~rap";
    private const string DownloadSection = "Download";
    private const string VisualizeSection = "Visualize";
    private const string GeneralCategory = "General";
    private const string VelocityCategory = "Velocity";
    private const string AnimateProductKey = "Animate Product";
    private const string StartDateKey = "Start Date";
    private const string EndDateKey = "End Date";
    private const string RefreshTypeKey = "Refresh Type";
    private const string AutoRefreshKey = "Auto Refresh";
    private const string StateKey = "State";
    private const string StationKey = "Station";
    private const string LocationKey = "Location";
    private const string IntervalOption = "Interval";
    private const string ProductKey = "Product";
    private const string CoefficientAKey = "Coefficient A";
    private const string CoefficientBKey = "Coefficient b";
    private const string UseOneHourZrKey = "Use One Hour ZR";
    private const string UseOneHourBiasKey = "Use One Hour Bias";
    private const string CalculateBiasKey = "Calculate Bias";
    private const string BiasOnKey = "Bias On";
    private const string BiasHoursKey = "Bias Hours";
    private const string DefaultBiasKey = "Default Bias";
    private const string UsePreviousBiasKey = "Use Previous Bias";
    private const string MinBiasKey = "Min Bias";
    private const string MaxBiasKey = "Max Bias";
    private const string MinGagesKey = "Min Gages";
    private const string MinRainfallKey = "Min Rainfall";
    private const string MinValidRainfallKey = "Min Valid Rainfall";
    private const string MaxValidRainfallKey = "Max Valid Rainfall";
    private const string UseLimitsKey = "Use Limits";
    private const string MaxLatitudeKey = "Max Latitude";
    private const string MaxLongitudeKey = "Max Longitude";
    private const string MinLatitudeKey = "Min Latitude";
    private const string MinLongitudeKey = "Min Longitude";
    private const string ReducePolygonsKey = "Reduce Polygons";
    private const string StartAfterOpenKey = "Start after Open";
    private const string StartAfterRebootKey = "Start after Reboot";
    private const string IxrarixRaingaugeLayerKey = "IXRARIX Raingauge Layer";
    private const string IxrarixSubcatchmentLayerKey = "IXRARIX Subcatchment Layer";
    private const string RealtimeDatabaseKey = "Realtime Database";
    private const string RealtimeProductKey = "Realtime Product";
    private const string AfterDownloadKey = "After Download";
    private const string AnimationHoursKey = "Animation Hours";
    private const string OverlayStormTrackingKey = "Overlay Storm Tracking";
    private const string ShowVelocityKey = "Show Velocity";
    private const string ShowPcswmmVelocityKey = "Show PCSWMM Velocity";
    private const string ShowVectorsKey = "Show Vectors";
    private const string TimeStepKey = "Time Step";
    private const string LayerSharedNameKey = "Lyr Shared Name";
    private const string ReportSharedNameKey = "Rep Shared Name";
    private const string TimeSeriesLayerKey = "Time Series Layer";
    private const string UtmGageLayerKey = "UTM gage Layer";
    private const string TimeSpanKey = "Time Span";
    private const string UseStandardDeviationKey = "Use Standard Deviation";
    private const string DeviationRangeKey = "Deviation Range";
    private const string MaxLagFractionKey = "Max Lag Fraction";
    private const string MinimumRcoefKey = "Minimum Rcoef";
    internal const string ForecastCategory = "Forecast";
    private const string ForecastLengthKey = "Length";
    private const string ForecastIntervalOption = "Interval";
    private const string ForecastSpeedKey = "Speed";
    private const string DirectionOption = "Direction";
    private const string IsForecastKey = "IsForecast";
    private const string ForecastLengthTypeKey = "ForecastLengthType";
    private const string UseVectorKey = "UseVector";
    private const string LimitHoursKey = "LimitHours";
    private const string NumAverageVectorsKey = "NumAvgVector";
    private const string UseConeKey = "UseCone";
    private const string ConeAngleKey = "ConeAngle";
    private const string ConeOptionKey = "Cone Option";
    private const string ManualForecastKey = "Manual Forecast";
    internal const string RadarLayerName = "Radar Layer";
    private const string SubDatabaseTypeOption = "Sub DB Type";
    private const string AccumulationOption = "Accumulation";
    internal const string RadarTypeKey = "Radar Type";
    internal const string GridTypeOption = "Grid Type";
    internal const string GridLayerName = "Grid Layer";
    internal const string OverrideGridOption = "Override Grid";
    internal const string CustomDateFormatOption = "Custom Date Format";
    private const string NwsFtpHost = "tgftp.nws.noaa.gov";
    private const string NwsRadarPath = "/SL.us008001/DF.of/DC.radar/";
    private const string ShapeExtension = "shp";
    private const string TempFolderName = "temp";
    internal const string ShapeLineSuffix = ".shp_line";
    /// <summary>
    /// Built on the first call to GetRadarProducts and then reused. ResetCaches does not clear it,
    /// so it stays for the life of the process.
    /// </summary>
    private static LookupItem[] RadarProductCache;
    private const int BaseIndex = 0;
    private const int ModeOne = 1;
    internal const int ForecastLayerIndex = 5;
    internal const int DefaultAgeLimitHours = 6;
    internal const int DefaultHistoryHours = 7;
    internal const int ModeEight = 8;
    private const int ModeNine = 9;
    private const int ModeTen = 10;
    /// <summary>
    /// This array and the three caches below are filled on first use by their getters and set back
    /// to null by ResetCaches. Each field array has the same length and order as its caption array,
    /// because AddShapeProperties reads both with one index.
    /// </summary>
    private static FieldCatalog.FieldDefinition[] reflectivityFields;
    private static string[] ReflectivityFieldNameCache;
    private static FieldCatalog.FieldDefinition[] velocityFields;
    private static string[] VelocityFieldNameCache;
    public const int OptionZero = 0;
    public const int OptionOne = 1;
    public const int OptionTwo = 2;
    public const int OptionThree = 3;
    public const int OptionFour = 4;
    public const int OptionFive = 5;
    public const int OptionSix = 6;
    internal const string OneHourProductName = "Onehour";
    internal const string ThreeHourProductName = "Threehour";
    internal const string StormTotalProductName = "StormTotal";
    /// <summary>
    /// The three accumulation product names, in one-hour, three-hour, storm-total order.
    /// </summary>
    internal static readonly string[] ProductNames;
    internal string AnimateProduct;
    internal DateTime StartDate;
    internal DateTime EndDate;
    internal bool AutoRefresh;
    internal bool ExportEnabled;
    internal bool BiasEnabled;
    internal bool IsEnabled;
    internal bool IsDirty;
    internal double ScaleFactor;
    internal double BaseArea;
    internal bool AutoRefresh2;
    internal bool ExportEnabled2;
    internal string MaxLatitude;
    internal string InputFolder;
    internal string LayerName;
    internal string MinLongitude;
    internal bool ImportEnabled;
    private DateTime LastGageTime;
    private DateTime LastFileTime;
    private DateTime LastCoefficientTime;
    private double LastMultiplier;
    private double LastPower;
    private int CoefficientRadarIndex;
    private double LastBias;
    internal BiasSettings BiasOptions;
    internal string LayerName2;
    internal double MinRainfall;
    internal double MaxRainfall;
    internal bool ClampRainfall;
    internal bool ShowKmlLabels;
    internal bool CalculateBias;
    internal string RainfallLayerName;
    internal string AccessDatabasePath;
    internal int ForecastSourceIndex;
    internal TAfterDownload AfterDownload;
    internal int AnimationHours;
    internal int AnimationHourCount;
    internal string LayerSharedName;
    internal string RealtimeProductName;
    internal bool IsForecast;
    internal CreateTimeSeriesForm CreateTimeSeriesDialog;
    internal FormProcessTS ProcessTimeSeriesDialog;
    internal FormDatePicker.TRefresh RefreshType;
    internal FileRecord ProjectBuilderInstance;
    internal string SubDatabaseName;
    internal DatabaseType DatabaseKind;
    internal PCSWMM.Timeseries.TimeseriesLink PrimaryTimeseriesLink;
    internal string LayerFilePath;
    internal int IntervalHours;
    internal bool UseStandardDeviation;
    internal int DeviationRange2;
    internal double MaxLagFraction;
    internal double DeviationRange;
    internal int ForecastLength;
    internal int ForecastInterval;
    internal double ConeAngle;
    internal double DefaultDirection;
    /// <summary>
    /// Interval choices in ascending order, from 1 to 60.
    /// </summary>
    internal static readonly int[] IntervalChoices;
    internal bool ExtendToGround;
    internal TForecastLength ForecastLengthType;
    internal bool UseCone;
    internal int ForecastHours2;
    internal double ForecastHours;
    internal bool ShowPcswmmVelocity;
    internal int ConeAngle2;
    internal TCone ConeOption;
    internal bool AlwaysShift;
    internal string RadarLayerPath;
    internal string StationId;
    internal string GridFolder;
    internal int GageInterval;
    internal List<LookupItem> FileList;
    internal string DataSource;
    internal string DataDestination;
    internal List<string> ForecastNames;
    internal bool IsConnected;
    internal bool CancelRequested;
    internal string ExportFileName;
    internal string OutputRootFolder;
    internal string InputFolder2;
    private string BaseOutputFolder;
    internal string OutputPath;
    internal string CopyPath;
    internal string ReportPath;
    internal List<MapLabel> RadarRecords;
    private PCSWMM.FileType gageFileType;
    internal PCSWMM.FileType ExportFileType;
    private int LogLevel;
    private StringBuilder LogBuilder;
    private StringBuilder ErrorBuilder;
    internal string ConnectionString;
    private string dataFolderPath;
    private ExportSource exportSource;
    private FormMain MainForm;
    private bool IsWriting;
    private string JarPath;
    internal List<ImportedSeries> Events;
    private Color[] ColorRamp;
    internal KMLOptions.KmlOptionSet KmlOptions;
    internal bool KmlExportEnabled;
    internal string KmlFileName;
    /// <summary>
    /// Twenty-one metric descriptors, each giving a group, a metric name, a unit and a source
    /// label. Each source has its own bias, sample size and memory span entries, and the Z-R
    /// coefficient pairs appear for two sources.
    /// </summary>
    internal static readonly FileNameSet[] ProductMetrics;
    private const int ParseOffset0 = 0;
    private const int ParseOffset1 = 1;
    private const int ParseOffset2 = 2;
    private const int ParseOffset3 = 3;
    private const int ParseOffset4 = 4;
    private const int ParseOffset5 = 5;
    private const int ParseOffset6 = 6;
    private const int ParseOffset7 = 7;
    private const int ParseOffset8 = 8;
    private const int ParseOffset9 = 9;
    private const int ParseOffset10 = 10;
    private const int IntensitySeriesIndex = 11;
    private const int IntensityRateSeriesIndex = 12;
    private const int DayStartIndex = 13;
    private const int DurationRateSeriesIndex = 14;
    private const int HourStartIndex = 15;
    private const int ParseOffset16 = 16;
    private const int ParseOffset17 = 17;
    private const int MinuteStartIndex = 18;
    private const int AverageSeriesIndex = 19;
    private const int AverageRateSeriesIndex = 20;
    private BiasHistoryLog ImportBuffers;
    private int ActiveIndex;
    private string ConversionLogPath;
    private TatukGIS.NDK.WinForms.TGIS_ViewerBmp viewerBmp;
    internal bool Restart;
    internal string LastFileName;
    internal DateTime LastRadarTime;
    internal bool IsRealtime;
    internal Region2 StatusReporterInstance;
    internal string RainfallLayerId;
    internal string GridLayerId;
    internal TRadarType RadarType;
    internal TGridType GridTypeSetting;
    internal string ProductFileName;
    internal bool IsGridFormat;
    internal DatabaseType SecondaryDatabaseType;
    internal string SecondaryAccessPath;
    internal PCSWMM.Timeseries.TimeseriesLink PlotTimeSeriesLink;
    internal bool PlotEnabled;
    internal FtpSettings FtpOptions;
    internal Dictionary<long, McGillRecord> TimeseriesById;
    internal Dictionary<int, int> GridIndexMap;
    internal RadarStation LayerStyleInstance;
    internal LayerStyle RainfallStyle;
    internal DateTimeFormatParser DateFormatParser;
    private string ProductDescription;
    internal bool IsInitialized;

    /// <summary>
    /// Runs once before first use of the type and fills the static read-only tables. It ends with
    /// ResetCaches, so the four localized caches begin empty and are first built when their getters
    /// are called.
    /// </summary>
    static RadarDataManager()
    {
        LabelColors = new Color[]
        {
            Color.FromArgb(0, 236, 236),
            Color.FromArgb(0, 160, 246),
            Color.FromArgb(0, 0, 246),
            Color.FromArgb(0, 255, 0),
            Color.FromArgb(0, 200, 0),
            Color.FromArgb(0, 144, 0),
            Color.FromArgb(255, 255, 0),
            Color.FromArgb(231, 192, 0),
            Color.FromArgb(255, 144, 0),
            Color.FromArgb(255, 0, 0),
            Color.FromArgb(214, 0, 0),
            Color.FromArgb(192, 0, 0),
            Color.FromArgb(255, 0, 255),
            Color.FromArgb(153, 85, 201),
            Color.FromArgb(235, 235, 235)
        };
        ColorIndexCommands = new string[]
        {
            "COLORINDEX = 1", "COLORINDEX = 2", "COLORINDEX = 3", "COLORINDEX = 4", "COLORINDEX = 5",
            "COLORINDEX = 6", "COLORINDEX = 7", "COLORINDEX = 8", "COLORINDEX = 9", "COLORINDEX = 10",
            "COLORINDEX = 11", "COLORINDEX = 12", "COLORINDEX = 13", "COLORINDEX = 14", "COLORINDEX = 15"
        };
        ProductNames = new string[] { OneHourProductName, ThreeHourProductName, StormTotalProductName };
        IntervalChoices = new int[] { 1, 2, 5, 10, 15, 20, 30, 45, 60 };
        ProductMetrics = new FileNameSet[]
        {
            new FileNameSet("Bias", "Bias", "factor", "WSR-88D"),
            new FileNameSet("Bias", "Bias", "factor", "PCSWMM (N0R)"),
            new FileNameSet("Bias", "Sample Size", "gages", "WSR-88D"),
            new FileNameSet("Bias", "Sample Size", "gages", "PCSWMM (N0R)"),
            new FileNameSet("Bias", "Memory Span", "hours", "WSR-88D"),
            new FileNameSet("Bias", "Memory Span", "hours", "PCSWMM (N0R)"),
            new FileNameSet("Precipitation", "Peak Rainfall", RainfallUnit, "PCSWMM (N0R)"),
            new FileNameSet("Storm Velocity", "Storm Direction", "deg", "WSR-88D"),
            new FileNameSet("Storm Velocity", "Storm Speed", "km/hr", "WSR-88D"),
            new FileNameSet("Z-R Relationship", CoefficientAKey, "", "WSR-88D"),
            new FileNameSet("Z-R Relationship", "Exponent b", "", "WSR-88D"),
            new FileNameSet("Z-R Relationship", CoefficientAKey, "", "PCSWMM"),
            new FileNameSet("Z-R Relationship", "Exponent b", "", "PCSWMM"),
            new FileNameSet("Bias", "Bias", "factor", "PCSWMM (DHR)"),
            new FileNameSet("Bias", "Sample Size", "gages", "PCSWMM (DHR)"),
            new FileNameSet("Bias", "Memory Span", "hours", "PCSWMM (DHR)"),
            new FileNameSet("Precipitation", "Peak Rainfall", RainfallUnit, "PCSWMM (DHR)"),
            new FileNameSet("Bias", "Bias", "factor", "PCSWMM (DPR)"),
            new FileNameSet("Bias", "Sample Size", "gages", "PCSWMM (DPR)"),
            new FileNameSet("Bias", "Memory Span", "hours", "PCSWMM (DPR)"),
            new FileNameSet("Precipitation", "Peak Rainfall", RainfallUnit, "PCSWMM (DPR)")
        };
        // Leaves the lazy caches null, so their localized strings are first fetched by their
        // getters rather than during type initialisation.
        ResetCaches();
    }

    /// <summary>
    /// Clears the four localized catalogue caches. The next call to each getter rebuilds its array
    /// with freshly looked-up strings. The radar product cache is not touched.
    /// </summary>
    public static void ResetCaches()
    {
        reflectivityFields = null;
        ReflectivityFieldNameCache = null;
        velocityFields = null;
        VelocityFieldNameCache = null;
    }

    /// <summary>
    /// Builds the NEXRAD product table on the first call and returns the same array after that.
    /// Callers depend on its order: GetProductFolderByIndex indexes it by position, and
    /// IsValidRadarFileName accepts only matches among the first six entries.
    /// </summary>
    internal static LookupItem[] GetRadarProducts()
    {
        if (RadarProductCache == null)
        {
            RadarProductCache = new LookupItem[]
            {
                new LookupItem(0, "DPR", "DS.176pr", "DPRprecip", "Digital instantaneous precipitation rate", false),
                new LookupItem(1, "N0R", "DS.p19r0", "BaseReflectivity050", "Base reflectivity - 124 nmi Range 0.50 deg", true),
                new LookupItem(2, "N1R", "DS.p19r1", "BaseReflectivity145To150", "Base reflectivity - 124 nmi Range 1.45 - 1.50 deg", true),
                new LookupItem(3, "N2R", "DS.p19r2", "BaseReflectivity240To250", "Base reflectivity - 124 nmi Range 2.40 - 2.50 deg", true),
                new LookupItem(4, "N3R", "DS.p19r3", "BaseReflectivity335To350", "Base reflectivity - 124 nmi Range 3.35 - 3.50 deg", true),
                new LookupItem(5, "DHR", "DS.32dhr", "DigitalHybridScan", "Digital Hybrid Scan Reflectivity", false),
                new LookupItem(6, "DPA", "DS.81dpr", "DigitalPrecipArray", "Hourly digital precip array", false),
                new LookupItem(7, "NST", "DS.58sti", "StormTrackingInfo", "Storm Tracking Information", false),
                new LookupItem(8, "N1P", "DS.78ohp", "OneHourTotalPrecip", "Surface rainfall accums - One hour total precipitation", false),
                new LookupItem(9, "N3p", "DS.79thp", "ThreeHourPrecip", "Surface rainfall accums - Three hour total precipitation", false),
                new LookupItem(10, "NTP", "DS.80stp", "StormTotalPrecip", "Surface rainfall accums - Storm total precipitation", false)
            };
        }
        return RadarProductCache;
    }

    /// <summary>
    /// Lazily builds the field definitions used for reflectivity shapes. The array holds eight
    /// entries, each pairing a caption with a field name, and it matches GetReflectivityFieldNames
    /// position by position.
    /// </summary>
    public static FieldCatalog.FieldDefinition[] GetReflectivityFields()
    {
        if (reflectivityFields == null)
        {
            reflectivityFields = new FieldCatalog.FieldDefinition[]
            {
                new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedString("3263"), "DBZ"),
                new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedString("3264"), ColorIndexField),
                new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedString("3265"), "Z"),
                new FieldCatalog.FieldDefinition("A", "A"),
                new FieldCatalog.FieldDefinition("b", "B"),
                new FieldCatalog.FieldDefinition("R", "R"),
                new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedString("3266"), "BIAS"),
                new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedString("2179"), "RAINFALL")
            };
        }
        return reflectivityFields;
    }

    /// <summary>
    /// Lazily builds the eight descriptions that go with GetReflectivityFields, in the same order.
    /// </summary>
    public static string[] GetReflectivityFieldNames()
    {
        if (ReflectivityFieldNameCache == null)
        {
            ReflectivityFieldNameCache = new string[]
            {
                Localizer2.GetLocalizedString("3267"),
                Localizer2.GetLocalizedString("3268"),
                Localizer2.GetLocalizedString("3269"),
                Localizer2.GetLocalizedString("3270"),
                Localizer2.GetLocalizedString("3271"),
                Localizer2.GetLocalizedString("3272"),
                Localizer2.GetLocalizedString("3273"),
                Localizer2.GetLocalizedString("3274")
            };
        }
        return ReflectivityFieldNameCache;
    }

    /// <summary>
    /// Lazily builds the eight field definitions used when a layer's product code is DPR. The fifth
    /// entry reuses the reflectivity colour-index caption but names the field ColorIndex.
    /// </summary>
    public static FieldCatalog.FieldDefinition[] GetVelocityFields()
    {
        if (velocityFields == null)
        {
            velocityFields = new FieldCatalog.FieldDefinition[]
            {
                new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedString("3275"), "Angle"),
                new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedString("3276"), "BeginRange"),
                new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedString("3277"), "EndRange"),
                new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedString("459") + AppConstants.WarningCaption, "Elevation"),
                new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedString("3264"), "ColorIndex"),
                new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedString("3279"), "R"),
                new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedString("3266"), "BIAS"),
                new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedString("3280"), "RAINFALL")
            };
        }
        return velocityFields;
    }

    /// <summary>
    /// Lazily builds the eight descriptions for GetVelocityFields. Three of them share lookup ids
    /// with the reflectivity list.
    /// </summary>
    public static string[] GetVelocityFieldNames()
    {
        if (VelocityFieldNameCache == null)
        {
            VelocityFieldNameCache = new string[]
            {
                Localizer2.GetLocalizedString("3281"),
                Localizer2.GetLocalizedString("3282"),
                Localizer2.GetLocalizedString("3283"),
                Localizer2.GetLocalizedString("3284"),
                Localizer2.GetLocalizedString("3268"),
                Localizer2.GetLocalizedString("3285"),
                Localizer2.GetLocalizedString("3273"),
                Localizer2.GetLocalizedString("3274")
            };
        }
        return VelocityFieldNameCache;
    }

    internal string GetRootFolder()
    {
        return BaseOutputFolder;
    }

    internal string GetDataFolder()
    {
        return dataFolderPath;
    }

    /// <summary>
    /// About 111195 metres per degree on a spherical Earth. Both fields start at the same value,
    /// and CalculateSearchRadius uses that equality to spot its first call.
    /// </summary>
    internal double DegreeLengthMeters = 111195d;
    internal double DegreeLengthCache = 111195d;

    /// <summary>
    /// Creates an off-screen bitmap viewer with a WinForms renderer. It defaults to NEXRAD radar
    /// with the Canadian grid type and sets paths that are relative to the app-data folder and the
    /// executable.
    /// </summary>
    public RadarDataManager(FormMain mainForm)
    {
        viewerBmp = new TatukGIS.NDK.WinForms.TGIS_ViewerBmp();
        viewerBmp.Renderer = new TatukGIS.NDK.WinForms.TGIS_RendererWinForms();
        RadarType = TRadarType.NEXRAD;
        GridTypeSetting = TGridType.Canadian;
        MainForm = mainForm;
        ForecastNames = new List<string>();
        // When no app-data directory is available, the conversion log falls back to a path
        // relative to the current working directory.
        ConversionLogPath = AppHelpers.GetAppDataDirectory();
        if (ConversionLogPath != null)
        {
            ConversionLogPath = Path.Combine(ConversionLogPath, "conversion.log");
        }
        else
        {
            ConversionLogPath = ".\\conversion.log";
        }
        Events = new List<ImportedSeries>();
        exportSource = new ExportSource(NwsFtpHost);
        string folder = Path.GetDirectoryName(Application.ExecutablePath);
        // The exporter jar is expected in the same folder as the running executable.
        JarPath = folder + "\\jNexradExporter-1.6.0.jar";
        ProjectBuilderInstance = new FileRecord();
        ColorRamp = BuildRainColorPalette();
    }
    /// <summary>
    /// Recreates the project builder if it has been set to null, then has it load its extent from
    /// this manager.
    /// </summary>
    public void BuildProject()
    {
        if (ProjectBuilderInstance == null)
        {
            ProjectBuilderInstance = new FileRecord();
        }
        ProjectBuilderInstance.LoadExtent(this);
    }
    /// <summary>
    /// Replaces the KML options, both timeseries links, the layer style and the rainfall style with
    /// new objects and empties Events, which together discard the previous configuration.
    /// ResetToDefaults is called last, once all of these have been replaced.
    /// </summary>
    internal void ResetState()
    {
        this.KmlOptions = new KMLOptions.KmlOptionSet(null);
        this.PrimaryTimeseriesLink = new PCSWMM.Timeseries.TimeseriesLink();
        this.SecondaryDatabaseType = DatabaseType.None;
        this.SecondaryAccessPath = null;
        this.PlotTimeSeriesLink = new PCSWMM.Timeseries.TimeseriesLink();
        this.LayerStyleInstance = new RadarStation();
        this.RainfallStyle = new LayerStyle("LBR_Two", Color.FromArgb(128, 214, 255), Color.FromArgb(0, 0, 255), Color.FromArgb(255, 0, 0));
        this.RainfallStyle.SetRange(100.0, 0.05);
        this.Events.Clear();
        this.ResetToDefaults();
    }
    /// <summary>
    /// Takes the larger side of the extent in degrees, converts it to metres at DegreeLengthMeters
    /// per degree, scales it by 1.33 and rounds to one decimal. For example, an extent 0.2 degrees
    /// wide and 0.1 tall gives 0.2 × 111195 = 22239, then × 1.33 = 29577.87, returned as 29577.9.
    /// </summary>
    internal double CalculateSearchRadius(TGIS_Extent extent)
    {
        double num = extent.XMax - extent.XMin;
        double num2 = extent.YMax - extent.YMin;
        // True only until the cached value has been changed. On the first call DegreeLengthCache
        // is set to the degree length scaled by the cosine of the extent's mid-latitude, and later
        // calls leave it as it is.
        if (DegreeLengthMeters == DegreeLengthCache)
        {
            DegreeLengthCache = DegreeLengthMeters * Math.Cos(AppHelpers.DegreesToRadians(extent.YMin + extent.YMax) / 2.0);
        }
        if (num < num2)
        {
            num = num2;
        }
        num *= DegreeLengthMeters;
        return Math.Round(num * 1.33, 1);
    }

    /// <summary>
    /// Sets the processing flag before asking the project control to refresh. Nothing shown here
    /// clears the flag except SetProcessing.
    /// </summary>
    internal void RequestProjectRefresh()
    {
        this.IsWriting = true;
        MainForm.ProjectCtrl.RequestRefresh();
    }
    internal bool GetProcessing()
    {
        return this.IsWriting;
    }
    internal void SetProcessing(bool value)
    {
        this.IsWriting = value;
    }

    /// <summary>
    /// Whether a shape file exists depends only on OutputPath being non-empty. The file itself is
    /// not checked on disk.
    /// </summary>
    internal bool HasShapeFile()
    {
        return !string.IsNullOrEmpty(OutputPath);
    }
    /// <summary>
    /// Returns an empty string rather than null when no output path is set, so callers can
    /// concatenate the result directly.
    /// </summary>
    internal string GetShapeFileName()
    {
        if (string.IsNullOrEmpty(OutputPath))
        {
            return "";
        }
        return Path.GetFileNameWithoutExtension(OutputPath);
    }

    /// <summary>
    /// True only for the Grid radar type combined with the Canadian grid type.
    /// </summary>
    internal bool IsGridDefault()
    {
        if (RadarType == TRadarType.Grid && GridTypeSetting == TGridType.Canadian)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Grib2 and Grid return their helpers' tables directly. Every other type needs both a root
    /// folder and a connection string, a resolvable source table name and a successful import
    /// check. If any of these is missing it returns null, and otherwise it returns the rows between
    /// StartDate and EndDate.
    /// </summary>
    public DataTable LoadTable()
    {
        DataTable result = null;
        if (RadarType == TRadarType.Grib2)
        {
            return RadarRainfall.GetRadarTable();
        }
        if (RadarType == TRadarType.Grid)
        {
            return GridHelper.GetGridTable();
        }
        if (!string.IsNullOrEmpty(GetRootFolder()) && !string.IsNullOrEmpty(ConnectionString))
        {
            string tableName;
            bool flag = this.TryGetSourceName(out tableName);
            if (!flag)
            {
                return result;
            }
            bool flag2 = this.EnsureTablesImported();
            if (!flag2)
            {
                return result;
            }
            return this.LoadTableForRange(this.StartDate, this.EndDate, tableName);
        }
        return result;
    }

    /// <summary>
    /// Grib2 and Grid delegate to their helpers. Other types query the OleDb index table for the
    /// Name, Date and MaxRainfall columns, with both range ends inclusive and rows ordered by date.
    /// Any exception is written to the console and makes the method return null, and a null
    /// connection also leaves the result null.
    /// </summary>
    internal DataTable LoadTableForRange(DateTime startTime, DateTime endTime, string tableName)
    {
        DataTable result = null;
        try
        {
            if (RadarType == TRadarType.Grib2)
            {
                return RadarRainfall.QueryRainfallTable(startTime, endTime, tableName);
            }
            if (RadarType == TRadarType.Grid)
            {
                return GridHelper.QueryGridTable(startTime, endTime, tableName);
            }
            OleDbConnection oleDbConnection = FormImport.OpenConnection(ConnectionString);
            if (oleDbConnection != null)
            {
                // The table name is wrapped in brackets, and any closing bracket inside it is
                // doubled so the name cannot end the identifier early. For example, a]b becomes
                // [a]]b].
                OleDbCommand selectCommand = new OleDbCommand(string.Format("Select [{2}], [{1}], [{3}] FROM [{0}] WHERE [{1}] >= ? AND [{1}] <= ? ORDER BY [{1}]", new object[]
                {
                    tableName.Replace("]", "]]"),
                    DateColumn,
                    "Name",
                    MaxRainfallColumn
                }), oleDbConnection);
                // OleDb binds ? placeholders by position, not by name, so the start parameter has
                // to be added before the end parameter to match the two placeholders in the WHERE
                // clause.
                selectCommand.Parameters.Add("@start", OleDbType.Date).Value = startTime;
                selectCommand.Parameters.Add("@end", OleDbType.Date).Value = endTime;
                using (OleDbDataAdapter oleDbDataAdapter = new OleDbDataAdapter(selectCommand))
                {
                    result = new DataTable();
                    oleDbDataAdapter.Fill(result);
                }
                oleDbConnection.Close();
            }
        }
        catch (Exception ex)
        {
            Console.Write(ex.ToString());
            return null;
        }
        return result;
    }
    /// <summary>
    /// Builds the folder as BaseOutputFolder\AnimateProduct\ with a trailing backslash, so a file
    /// name can be appended directly.
    /// </summary>
    public string GetProductFolder()
    {
        return this.BaseOutputFolder + "\\" + this.AnimateProduct + "\\";
    }
    /// <summary>
    /// Always indexes the built-in NEXRAD product list, whatever RadarType is. An index outside
    /// 0..10 throws.
    /// </summary>
    public string GetProductFolderByIndex(int index)
    {
        return this.BaseOutputFolder + "\\" + GetRadarProducts()[index].Name + "\\";
    }
    /// <summary>
    /// Returns the product list for the current radar type. NEXRAD, and any type not named here,
    /// falls back to the built-in list.
    /// </summary>
    internal LookupItem[] GetProductList()
    {
        if (RadarType == TRadarType.Grib2)
        {
            return RadarRainfall.GetRadarProducts();
        }
        if (RadarType == TRadarType.Grid)
        {
            return GridHelper.GetGridProducts();
        }
        if (RadarType == TRadarType.UF)
        {
            return UfImporter.GetDefaultParameters();
        }
        return GetRadarProducts();
    }
    /// <summary>
    /// If the import check fails or AnimateProduct is not in the current type's product list, it
    /// returns false with index -1 and a null description. Otherwise it returns the matching
    /// position and that product's description.
    /// </summary>
    public bool TryGetProductFile(out int index, out string description)
    {
        index = -1;
        description = null;
        if (!this.EnsureTablesImported())
        {
            return false;
        }
        LookupItem[] array = this.GetProductList();
        index = LookupArrayExtensions.IndexOfLookup(array, this.AnimateProduct);
        if (index >= 0)
        {
            description = array[index].Description;
            return true;
        }
        return false;
    }
    /// <summary>
    /// For NEXRAD and other non-delegated types, the file's date is parsed from its name, and the
    /// file goes into a year-and-month subfolder of folder, which is created if missing. A file
    /// dated in month MM of year YYYY therefore maps to folder\YYYYMM\fileName. outputPath is only
    /// assigned on success, and any exception shows an error dialog and returns false.
    /// </summary>
    internal bool TryGetOutputFile(string folder, string fileName, ref string outputPath)
    {
        string text;
        DateTime time = DateTime.Now;

        try
        {
            if (RadarType == TRadarType.Grib2)
                return RadarRainfall.TryGetDestinationPath(folder, fileName, ref outputPath, out time);
            else if (RadarType == TRadarType.Grid)
                return GridHelper.TryGetDestinationPath(folder, fileName, ref outputPath);
            else if (RadarType == TRadarType.UF)
                return UfImporter.TryGetRealFilePath(folder, fileName, ref outputPath);

            text = folder;
            // Adds the separator before the month folder is appended, so a folder passed without a
            // trailing backslash still produces a valid path.
            if (!text.EndsWith("\\"))
            {
                text = folder + "\\";
            }
            if (!TryParseFileDate(fileName, ref time))
                return false;

            text += time.ToString("yyyyMM");
            if (!Directory.Exists(text))
                Directory.CreateDirectory(text);

            text += "\\" + fileName;
            outputPath = text;

            return true;
        }
        catch (Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
            return false;
        }
    }

    /// <summary>
    /// Candidate id fields are tried in a fixed order of preference: ixrarix_id first, then Name,
    /// then ID. The first one the layer contains wins.
    /// </summary>
    public static bool TryFindIdField(TGIS_LayerVector layer, out string fieldName)
    {
        // Returns false with a null name when the layer is null or contains none of the three
        // candidate fields.
        fieldName = null;
        if (layer != null)
        {
            string text = "ixrarix_id";
            if (layer.FindFieldInternal(text) >= 0)
            {
                fieldName = text;
                return true;
            }
            if (layer.FindFieldInternal("Name") >= 0)
            {
                fieldName = "Name";
                return true;
            }
            text = "ID";
            if (layer.FindFieldInternal(text) >= 0)
            {
                fieldName = text;
                return true;
            }
        }
        return false;
    }
    /// <summary>
    /// Checks against the main form's radar manager, not this instance. A layer counts only when
    /// that manager has an output path, and the layer's path starts with its root folder (ignoring
    /// case) and carries a date that TryParseFileDate can read.
    /// </summary>
    public bool IsRadarLayer(TGIS_LayerVector layer)
    {
        bool result = false;
        if (MainForm.RadarManager.HasShapeFile() && layer != null)
        {
            DateTime dateTime = DateTime.Now;
            string path = layer.Path;
            if (path.StartsWith(MainForm.RadarManager.GetRootFolder(), StringComparison.InvariantCultureIgnoreCase) && TryParseFileDate(path, ref dateTime))
            {
                result = true;
            }
        }
        return result;
    }

    /// <summary>
    /// When a grid processor is available, its timestamp parser decides and the timestamp itself is
    /// thrown away. Otherwise RainfallDataHelper's date parser decides.
    /// </summary>
    public bool IsRadarFile(string fileName)
    {
        ImportFormatBase format;
        if (this.TryGetGridProcessor(out format))
        {
            return format.TryGetTimestamp(fileName, out _);
        }
        DateTime dateTime;
        return RainfallDataHelper.TryGetDate(fileName, out dateTime);
    }
    /// <summary>
    /// A processor is created only for the Grid radar type, and ForGridType may still return null.
    /// When a processor exists it is linked to DateFormatParser before being returned, so its date
    /// parsing follows any custom format.
    /// </summary>
    internal bool TryGetGridProcessor(out ImportFormatBase processor)
    {
        processor = null;
        if (RadarType == TRadarType.Grid)
        {
            processor = ImportFormatBase.ForGridType(GridTypeSetting);
        }
        if (processor != null)
        {
            processor.SetLinkedSource(DateFormatParser);
        }
        return processor != null;
    }
    /// <summary>
    /// The NEXRAD check reads the main form manager's radar type, while the UF check reads this
    /// instance's type. Any other type is reported as invalid.
    /// </summary>
    public bool IsValidFile(string fileName)
    {
        if (MainForm.RadarManager.RadarType == TRadarType.NEXRAD)
        {
            return this.IsValidRadarFileName(fileName);
        }
        if (RadarType == TRadarType.UF)
        {
            DateTime dateTime;
            dateTime = default(DateTime);
            return UfImporter.TryParseFileDate(fileName, ref dateTime);
        }
        return false;
    }
    /// <summary>
    /// Accepts only 22-character names. The first four characters must match StationId, and the
    /// three at index 5 must match the code of one of the first six built-in products. That
    /// product's Name must also equal AnimateProduct.
    /// </summary>
    private bool IsValidRadarFileName(string fileName)
    {
        try
        {
            if (fileName != null && fileName.Length == 22)
            {
                string text = fileName.Substring(0, 4);
                if (!AppHelpers.EqualsIgnoreCaseTrimmed(text, StationId))
                {
                    return false;
                }
                text = fileName.Substring(5, 3);
                int num;
                for (num = 0; num < GetRadarProducts().Length; num++)
                {
                    if (AppHelpers.EqualsIgnoreCaseTrimmed(text, GetRadarProducts()[num].Code))
                    {
                        text = GetRadarProducts()[num].Name;
                        break;
                    }
                }
                // The loop leaves num at the matching position, or at the list length if nothing
                // matched. Either a match among the later products (DPA onward) or no match at all
                // is rejected here.
                if (num >= 6)
                {
                    return false;
                }
                if (!AppHelpers.EqualsIgnoreCaseTrimmed(text, this.AnimateProduct))
                {
                    return false;
                }
                // These conversions exist only to throw on non-numeric text. The catch block turns
                // any failure into false, so the digit groups at positions 9 to 12, 13 to 14, 15
                // to 16, 18 to 19 and 20 to 21 must all be numeric. The characters at positions 4,
                // 8 and 17 are not checked.
                Convert.ToInt16(fileName.Substring(9, 4));
                Convert.ToInt16(fileName.Substring(13, 2));
                Convert.ToInt16(fileName.Substring(15, 2));
                Convert.ToInt16(fileName.Substring(18, 2));
                Convert.ToInt16(fileName.Substring(20, 2));
                return true;
            }
            return false;
        }
        catch
        {
            return false;
        }
    }

    /// <summary>
    /// Picks the field set from characters 5 to 7 of the layer's file name, so that name must have
    /// at least eight characters or Substring throws. For each field it adds one float-typed
    /// property item to customProperty, holding the shape's current value, the matching description
    /// and the field's position as its index. It then records customProperty as the current
    /// property and returns it.
    /// </summary>
    internal PCSWMM.CustomProperty AddShapeProperties(TGIS_Shape shape, PCSWMM.CustomProperty customProperty)
    {
        string category = AppConstants.DeepIndentText;
        string fieldName = Path.GetFileName(shape.Layer.Path);
        fieldName = fieldName.Substring(5, 3);
        FieldCatalog.FieldDefinition[] fields;
        string[] descriptions;
        if (fieldName == "DPR")
        {
            fields = GetVelocityFields();
            descriptions = GetVelocityFieldNames();
        }
        else
        {
            fields = GetReflectivityFields();
            descriptions = GetReflectivityFieldNames();
        }
        // The loop reads values from the editable shape returned here, not from the shape passed
        // in.
        shape = shape.MakeEditable();
        for (int i = 0; i < fields.Length; i++)
        {
            FieldCatalog.FieldDefinition field = fields[i];
            fieldName = field.FieldName;
            string value = AppHelpers.GetShapeFieldString(shape, fieldName);
            Type valueType = typeof(float);
            // descriptions[i] is read with the field index, which relies on the caption arrays
            // being parallel to the field arrays.
            CustomPropertyItem item = new CustomPropertyItem(field.Caption, fieldName, valueType, category, descriptions[i], value, true, null, null, (int)field.EditStyle, i);
            customProperty.Properties.Add(item);
        }
        AppContext.CurrentProperty = customProperty;
        return customProperty;
    }
}
