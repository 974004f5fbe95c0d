/*
 * Keeps the 2D mesh settings of a project: the names of the layers that make up the 2D model,
 * cached field-definition tables for the layer editors, and cached localized labels. The static
 * getters build each table or label on their first call and store it in a static field.
 * ResetCaches nulls most of those fields, so the next call rebuilds them with current localized
 * text. The instance setters change one layer name at a time and call
 * mainForm.gclass1_0.method_115 only when the stored name actually changes. LoadLayerNames reads
 * every name through a reader passed in by the caller, then clears Cells and rebuilds the field
 * definitions.
 */
using PCSWMM.Properties;
using PCSWMM.Scripts;
using System;
using System.Collections.Generic;
using System.Drawing;
using TatukGIS.NDK;

internal partial class MeshBuilder
{
    #region Member Variables

    private const string WildcardValue = "*";
    internal const int DefaultLimit = 50;
    private const double ManningRoughness = 0.014;
    private const double DefaultDepth = 30d;
    internal const string MaxLabel = "Max";
    internal const string AvgLabel = "Avg";
    internal const string MaxMmPrefix = "MM_";
    internal const string AmPrefix = "AM_";
    private static string areaLabel;
    private static string lastTargetUnits;
    private static string layerLabel;
    internal const string Tag2D = "2D";
    internal const string TwoDOutTag = "2D_OUT";
    internal const string TwoDInTag = "2D_In";
    internal const string ModelingTypeKey = "2DModeling";
    private const string BoundingKey = "Bounding";
    private const string ObstructionKey = "Obstruction";
    private const string PointsKey = "Points";
    private const string ElevationsKey = "Elevations";
    private const string CenterLineKey = "CenterLine";
    private const string DemLayerKey = "DEM layer";
    private const string EdgeLayerKey = "Edge layer";
    private const string OutLayerKey = "Out layer";
    private const string HydrographLayerKey = "Hydrograph layer";
    private const string BreaklineLayerKey = "Breakline layer";
    private const string WseLayerKey = "WSE layer";
    private const string InflowLayerKey = "Inflow layer";
    private const string DownspoutsLayerKey = "Downspouts layer";
    private const string ProfileLayerKey = "Profile layer";
    internal const string CellLayerName = "2D cells";
    public const string JunctionNameField = "JunName";
    public const string DepthField = "Depth";
    public const string VelocityField = "Velocity";
    public const string AngleField = "Angle";
    public const string MaxDepthField = "MaxDepth";
    public const string ElevationField = "Elevation";
    public const string TimeField = "Time";
    public const string VolumeField = "Volume";
    public const string AreaField = "Area";
    public const string MaxVelocityField = "MaxVelocit";
    private const string MaxAngleField = "MaxAngle";
    private const string StyleField = "Style";
    public const string ResolutionField = "Resolution";
    public const string MaxWseField = "MaxWSE";
    public const string WseField = "WSE";
    public const string MaxVolumeField = "MaxVol";

    /// <summary>
    /// These filter strings spell out the tag text literally instead of building it from Tag2D,
    /// TwoDOutTag and TwoDInTag. If any of those tags is renamed, the matching filter must be
    /// edited by hand to keep matching the same features.
    /// </summary>
    private const string Tag2DFilter = "Tag='2D'";
    private const string OutQuery = "Tag='2D_OUT'";
    private const string InflowQuery = "Tag='2D_In'";
    /// <summary>
    /// Selects features whose Tag is Connect2D. No constant above holds that tag value.
    /// </summary>
    private const string Connect2DTagFilter = "Tag='Connect2D'";//This is the connection from 2D to 1D

    /// <summary>
    /// Stays null until NodeFields first runs. ResetCaches sets it back to null.
    /// </summary>
    private static FieldCatalog.FieldDefinition[] _nodeFields;
    /// <summary>
    /// Slot indexes. FieldCode10 through ShapeTypeCode are used as positions in the NodeFields
    /// table, and each value equals the slot it addresses. For example, BoundingFieldWidth (12) is
    /// the MaxDepth slot and ShapeTypeCode (16) is the last slot.
    /// </summary>
    internal const int CancelIndex = 2;
    internal const int DefaultWidth = 6;
    internal const int FieldCode7 = 7;
    internal const int FieldCode8 = 8;
    internal const int FieldCode9 = 9;
    internal const int FieldCode10 = 10;
    internal const int FieldCode11 = 11;
    internal const int BoundingFieldWidth = 12;
    internal const int FieldCode13 = 13;
    internal const int FieldCode14 = 14;
    internal const int FieldCode15 = 15;
    internal const int ShapeTypeCode = 16;

    private static FieldCatalog.FieldDefinition[] _sampleFields;
    public const int DefaultCode = 0;
    internal const int ModeCode1 = 1;
    internal const int ModeCode2 = 2;
    internal const int ModeCode3 = 3;
    internal const int ModeCode4 = 4;
    internal const int ModeCode5 = 5;
    private const int ModeCode6 = 6;
    private const int ModeCode7 = 7;
    internal const int ModeCode8 = 8;
    /// <summary>
    /// One row per mesh type, one column per language. ResetCaches never clears this field, so once
    /// built it lasts for the rest of the process.
    /// </summary>
    private static string[][] meshTypeCache;
    internal const int StatusCode0 = 0;
    private const int StatusCode1 = 1;
    private const int StatusCode2 = 2;
    private const int StatusCode3 = 3;
    private static FieldCatalog.FieldDefinition[] _readOnlyFields;
    internal const int SelectedCode2 = 2;
    private static FieldCatalog.FieldDefinition[] _flowFields;
    internal const int ListCode1 = 1;
    internal const int ListCode2 = 2;
    internal const int ListCode3 = 3;
    internal const int ListCode4 = 4;
    internal const int OptionCode1 = 1;
    internal const int OptionCode2 = 2;
    internal const int OptionCode3 = 3;
    internal const int OptionCode4 = 4;
    internal const int OptionCode5 = 5;
    internal const int OptionCode6 = 6;
    internal const int OptionCode7 = 7;
    internal const int OptionCode8 = 8;
    private static FieldCatalog.FieldDefinition[] _headFields;
    internal const int PresetCode4 = 4;
    private static FieldCatalog.FieldDefinition[] _outletFields;
    /// <summary>
    /// Cache behind OptionNames. ResetCaches resets it to null.
    /// </summary>
    private static string[] tagCache;
    internal const int LevelCode0 = 0;
    internal const int LevelCode1 = 1;
    internal const int LevelCode2 = 2;
    private static FieldCatalog.FieldDefinition[] _nameFields;
    private static FieldCatalog.FieldDefinition[] _flowSeriesFields;
    private const int RangeCode1 = 1;
    private const int RangeCode2 = 2;
    /// <summary>
    /// These four names are filled once, in the static constructor, from the flow-series and
    /// building tables.
    /// </summary>
    public static string TimeSeriesFieldName;
    public static string BaseFlowFieldName;
    private static FieldCatalog.FieldDefinition[] _buildingFields;
    private const int SideCode0 = 0;
    private const int SideCode1 = 1;
    public static string BuildingFieldName;
    public static string ElevationFieldName;
    /// <summary>
    /// The static constructor sets these flags to true and the four indexes to -1.
    /// </summary>
    private static bool HasInitialized;
    private static bool isCalculating;
    private static bool IsInitialized;
    private static bool IsReady;
    private static int lastSelectedRow;
    private static int lastSelectedColumn;
    private static int pendingIndex;
    private static int cachedIndex;

    /// <summary>
    /// Every layer-name setter dereferences this form, so it must be set before any setter runs.
    /// </summary>
    private FormMain mainForm; // our main form
    internal bool IsEnabled; // 2D modeling activated
    internal string LayerName; // the 2D bounding layer name
    internal string PointsLayerName; // the 2D point layer name
    internal string EdgeLayerName; // the 2D edges layer name
    internal string OutLayerName; // the 2D outlets layer name
    internal string CenterLineLayerName; // the 2D centerlines layer name
    internal string DemLayerName; // the DEM layer
    internal string CustomLayerName; // the elevations layer
    internal string ConduitLayerName; // the hydrograph layer
    internal string BreaklineLayerName; // the breakline layer
    internal string NodeLayerName; // the WSE outline layer
    internal string InflowLayerName; // the inflow layer
    internal string ProfileLayerName; // the profiles layer
    /// <summary>
    /// Created empty in the constructor. LoadLayerNames empties it on each load.
    /// </summary>
    internal List<MeshCell> Cells;
    internal bool NeedsRefresh;
    internal double MinLevel;
    internal double MaxLevel;
    internal double MidLevel;
    internal int ArrowScale;
    internal string legendTitle;
    private string obstructionLayer; // the obstruction layer name
    private string downspoutsLayer; // the downspouts layer
    internal FieldCatalog.FieldDefinition[] FieldDefinitions;
    internal FieldCatalog.FieldDefinition[] AuxFieldDefinitions;
    private double MinElevation;
    private int processedCount;
    private Py2DCreateMesh createMeshScript;
    private int NextEdgeNumber;
    internal static Color DefaultColor;
    private bool isRendering;
    private SelectionRenderCache ProgressTracker;
    private Dictionary<string, JunctionRecord> itemCache;

    /// <summary>
    /// Initialized inline, so both collections exist before the constructor body runs.
    /// </summary>
    private List<string> pendingNames = new List<string>();
    private Dictionary<long, long> CellOwnerByUid = new Dictionary<long, long>();

    #endregion

    #region 2D Constructor

    /// <summary>
    /// The short names are read before ResetCaches runs. ResetCaches then nulls the flow-series and
    /// building tables, which are rebuilt on their next request. The four name fields keep the
    /// values from this first build and are never recomputed. This also calls
    /// FormContours.ClearCachedNames during type initialization.
    /// </summary>
    static MeshBuilder()
    {
        // Index 2 of FlowSeriesFields is the TimeSeries entry and index 1 is BaseFlow.
        TimeSeriesFieldName = FlowSeriesFields()[2].ShortName;
        BaseFlowFieldName = FlowSeriesFields()[1].ShortName;
        // Index 0 of BuildingFields is the Building entry. Index 1 is the Outlet entry, so
        // ElevationFieldName takes its short name from Outlet.
        BuildingFieldName = BuildingFields()[0].ShortName;
        ElevationFieldName = BuildingFields()[1].ShortName;
        HasInitialized = true;
        isCalculating = true;
        IsInitialized = true;
        IsReady = true;
        lastSelectedRow = -1;
        lastSelectedColumn = -1;
        pendingIndex = -1;
        cachedIndex = -1;
        DefaultColor = Color.FromArgb(153, 102, 51);
        ResetCaches();
    }

    /// <summary>
    /// Starts Cells as an empty list so LoadLayerNames can clear it without a null check.
    /// </summary>
    internal MeshBuilder(FormMain parent)
    {
        mainForm = parent;
        Cells = new List<MeshCell>();
    }

    #endregion

    #region 2D Field Definitions

    /// <summary>
    /// Clears the three labels, nine field or option tables, and FormContours' cached names. The
    /// next call to each getter fetches fresh localized text. meshTypeCache is not cleared here.
    /// </summary>
    public static void ResetCaches()
    {
        layerLabel = null;
        lastTargetUnits = null;
        _nodeFields = null;
        _sampleFields = null;
        _readOnlyFields = null;
        _flowFields = null;
        _headFields = null;
        _outletFields = null;
        tagCache = null;
        _flowSeriesFields = null;
        _nameFields = null;
        _buildingFields = null;
        areaLabel = null;
        FormContours.ClearCachedNames();
    }

    /// <summary>
    /// Fetches the localized string once and returns the stored copy afterwards, until ResetCaches
    /// clears it.
    /// </summary>
    internal static string AreaLabel()
    {
        // Built on first use.
        {
            if (areaLabel == null)
            {
                areaLabel = Localizer2.GetLocalizedString("836");
            }
            return areaLabel;
        }
    }

    internal static string UnitsLabel()
    {
        // Built on first use.
        {
            if (lastTargetUnits == null)
            {
                lastTargetUnits = Localizer2.GetLocalizedString("1711");
            }
            return lastTargetUnits;
        }
    }

    internal static string LayerLabel()
    {
        // Built on first use.
        {
            if (layerLabel == null)
            {
                layerLabel = Localizer2.GetLocalizedString("1802");
            }
            return layerLabel;
        }
    }

    /// <summary>
    /// Builds the 17-entry table of cell attributes on first use. Slots 3, 4, 11 and 15 are
    /// read-only. The remaining result and maximum fields use the two-argument constructor with
    /// unit suffixes.
    /// </summary>
    public static FieldCatalog.FieldDefinition[] NodeFields()
    {
        // The fields are built once and kept.
        {
            if (_nodeFields == null)
            {
                // Seventeen slots, 0 to 16. Slots 10 to 16 are indexed through the named constants
                // above, so moving an entry also means changing the matching constant.
                _nodeFields = new FieldCatalog.FieldDefinition[17];
                _nodeFields[0] = new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedString("119"), "Name", FieldCatalog.TEditStyle.esEdit, TGIS_FieldType.String, 64).WithDescriptionText(Localizer2.GetLocalizedString("1833"));
                _nodeFields[1] = new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedString("1826"), JunctionNameField, FieldCatalog.TEditStyle.esEdit, TGIS_FieldType.String, 64).WithDescriptionText(Localizer2.GetLocalizedString("1834"));
                _nodeFields[2] = new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedString("459"), ElevationField, FieldCatalog.TEditStyle.esEdit, TGIS_FieldType.Float).WithDescriptionText(Localizer2.GetLocalizedString("1835")).WithUnitSuffixes(AppConstants.QuestionCaption, AppConstants.WarningCaption);
                _nodeFields[3] = new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedString("1832"), StyleField, FieldCatalog.TEditStyle.esReadOnly, TGIS_FieldType.String, 64).WithDescriptionText(Localizer2.GetLocalizedString("1844"));
                _nodeFields[4] = new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedString("1853"), ResolutionField, FieldCatalog.TEditStyle.esReadOnly, TGIS_FieldType.Float).WithDescriptionText(Localizer2.GetLocalizedString("1859"));
                _nodeFields[5] = new FieldCatalog.FieldDefinition(AppConstants.NameLabel, AreaField).WithDescriptionText(Localizer2.GetLocalizedString("1836")).WithUnitSuffixes(AppConstants.ConfirmCaption, AppConstants.ErrorCaption);
                _nodeFields[6] = new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedString("458"), DepthField).WithDescriptionText(Localizer2.GetLocalizedString("1837")).WithUnitSuffixes(AppConstants.QuestionCaption, AppConstants.WarningCaption);
                // The WSE caption is the field name itself rather than a localized string.
                _nodeFields[7] = new FieldCatalog.FieldDefinition(WseField, WseField).WithDescriptionText(Localizer2.GetLocalizedString("8511")).WithUnitSuffixes(AppConstants.QuestionCaption, AppConstants.WarningCaption);
                // Volume entries use the same localized unit pair (1847/1848) as the volume fields
                // in FlowFields and this table's MaxVol.
                _nodeFields[8] = new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedString("1828"), VolumeField).WithDescriptionText(Localizer2.GetLocalizedString("1838")).WithUnitSuffixes(Localizer2.GetLocalizedString("1847"), Localizer2.GetLocalizedString("1848"));
                _nodeFields[9] = new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedString("906"), VelocityField).WithDescriptionText(Localizer2.GetLocalizedString("10262")).WithUnitSuffixes(Localizer2.GetLocalizedString("1849"), Localizer2.GetLocalizedString("1850"));
                _nodeFields[FieldCode10] = new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedString("1852"), AngleField).WithDescriptionText(Localizer2.GetLocalizedString("10263")).WithUnitSuffixes(AppConstants.DeleteConfirmMessage, AppConstants.DeleteConfirmMessage);
                _nodeFields[FieldCode11] = new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedString("910"), TimeField, FieldCatalog.TEditStyle.esReadOnly, TGIS_FieldType.String, 20).WithDescriptionText(Localizer2.GetLocalizedString("1839"));
                _nodeFields[BoundingFieldWidth] = new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedString("1788"), MaxDepthField).WithDescriptionText(Localizer2.GetLocalizedString("1840")).WithUnitSuffixes(AppConstants.QuestionCaption, AppConstants.WarningCaption);
                _nodeFields[FieldCode13] = new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedString("8510"), MaxWseField).WithDescriptionText(Localizer2.GetLocalizedString("8512")).WithUnitSuffixes(AppConstants.QuestionCaption, AppConstants.WarningCaption);
                _nodeFields[FieldCode14] = new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedString("1829"), MaxVolumeField).WithDescriptionText(Localizer2.GetLocalizedString("1841")).WithUnitSuffixes(Localizer2.GetLocalizedString("1847"), Localizer2.GetLocalizedString("1848"));
                // This overload takes an extra string, MaxVelocity, alongside the MaxVelocit field
                // name. The HeadFields velocity entries use it the same way.
                _nodeFields[FieldCode15] = new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedString("1830"), MaxVelocityField, "MaxVelocity", FieldCatalog.TEditStyle.esReadOnly, TGIS_FieldType.Float).WithDescriptionText(Localizer2.GetLocalizedString("1842")).WithUnitSuffixes(Localizer2.GetLocalizedString("1849"), Localizer2.GetLocalizedString("1850"));
                _nodeFields[ShapeTypeCode] = new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedString("1831"), MaxAngleField).WithDescriptionText(Localizer2.GetLocalizedString("1843")).WithUnitSuffixes(AppConstants.DeleteConfirmMessage, AppConstants.DeleteConfirmMessage);
            }
            return _nodeFields;
        }
    }

    /// <summary>
    /// Builds nine editable mesh-sampling fields on first use. Style and Edge are combo edits, and
    /// the others are plain text or float edits.
    /// </summary>
    public static FieldCatalog.FieldDefinition[] SampleFields()
    {
        // Built on first use.
        {
            if (_sampleFields == null)
            {
                _sampleFields = new FieldCatalog.FieldDefinition[9];
                _sampleFields[0] = new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedString("1832"), StyleField, FieldCatalog.TEditStyle.esComboEdit, TGIS_FieldType.String, 64).WithDescriptionText(Localizer2.GetLocalizedString("1844"));
                // Angle uses one unit string for both unit systems. The node-table angles get the
                // same value via WithUnitSuffixes.
                _sampleFields[1] = new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedString("1852"), AngleField, FieldCatalog.TEditStyle.esEdit, TGIS_FieldType.Float).WithDescriptionText(Localizer2.GetLocalizedString("1858")).WithSameUnits(AppConstants.DeleteConfirmMessage);
                _sampleFields[2] = new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedString("1853"), ResolutionField, FieldCatalog.TEditStyle.esEdit, TGIS_FieldType.Float).WithDescriptionText(Localizer2.GetLocalizedString("1859"));
                _sampleFields[3] = new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedString("8270"), "Sampling", FieldCatalog.TEditStyle.esEdit, TGIS_FieldType.Float).WithDescriptionText(Localizer2.GetLocalizedString("8291"));
                _sampleFields[4] = new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedString("1854"), "DISTTOL", FieldCatalog.TEditStyle.esEdit, TGIS_FieldType.Float);
                _sampleFields[5] = new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedString("1855"), "ELEVTOL", FieldCatalog.TEditStyle.esEdit, TGIS_FieldType.Float).WithDescriptionText(Localizer2.GetLocalizedString("1860"));
                _sampleFields[6] = new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedString("1856"), "Roughness", FieldCatalog.TEditStyle.esEdit, TGIS_FieldType.Float).WithDescriptionText(Localizer2.GetLocalizedString("1861"));
                _sampleFields[7] = new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedString("466"), "Seepage", FieldCatalog.TEditStyle.esEdit, TGIS_FieldType.Float).WithDescriptionText(Localizer2.GetLocalizedString("9088")).WithUnitSuffixes(Localizer2.GetLocalizedString("2185"), Localizer2.GetLocalizedString("2186"));
                _sampleFields[8] = new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedString("1857"), "Edge", FieldCatalog.TEditStyle.esComboEdit, TGIS_FieldType.String, 64).WithDescriptionText(Localizer2.GetLocalizedString("1862"));
            }
            return _sampleFields;
        }
    }

    /// <summary>
    /// Each row has four columns: English, French, Spanish, then a resource string.
    /// LocalizedMeshTypes picks one column by index.
    /// </summary>
    private static string[][] MeshTypes()
    {
        // Built on first use.
        {
            if (meshTypeCache == null)
            {
                meshTypeCache = new string[][]
                {
                    new string[] { "Hexagonal", "Hexagonal", "Hexagonal", Resources.strHex },
                    new string[] { "Rectangular", "Rectangulaire", "Rectangular", Resources.strRect },
                    new string[] { "Directional", "Dirigé", "Direccional", Resources.strDir },
                    new string[] { "Adaptive", "Adaptatif", "Flexible", Resources.strAdaptive }
                };
            }
            return meshTypeCache;
        }
    }

    /// <summary>
    /// The existing comment notwithstanding, this allocates and fills a new array on every call.
    /// Only MeshTypes itself is cached. For example, with French active, column is 1 and the result
    /// is Hexagonal, Rectangulaire, Dirigé, Adaptatif.
    /// </summary>
    internal static string[] LocalizedMeshTypes()
    {
        // Built on first use.
        {
            string[] names = new string[MeshTypes().Length];
            int column;
            if (Localizer2.GetLanguage() == Localizer2.Languages.French)
            {
                column = 1;
            }
            else if (Localizer2.GetLanguage() == Localizer2.Languages.Spanish)
            {
                column = 2;
            }
            else if (Localizer2.GetLanguage() == Localizer2.Languages.Chinese)
            {
                column = 3;
            }
            else
            {
                // Any language not matched above falls back to the English column.
                column = 0;
            }
            for (int i = 0; i < names.Length; i++)
            {
                names[i] = MeshTypes()[i][column];
            }
            return names;
        }
    }

    /// <summary>
    /// Three-entry table. Style and Resolution are read-only, while Elevation is an editable float.
    /// </summary>
    public static FieldCatalog.FieldDefinition[] ReadOnlyFields()
    {
        // Built on first use.
        {
            if (_readOnlyFields == null)
            {
                _readOnlyFields = new FieldCatalog.FieldDefinition[3];
                _readOnlyFields[0] = new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedString("1832"), StyleField, FieldCatalog.TEditStyle.esReadOnly, TGIS_FieldType.String, 64).WithDescriptionText(Localizer2.GetLocalizedString("1844"));
                _readOnlyFields[1] = new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedString("1853"), ResolutionField, FieldCatalog.TEditStyle.esReadOnly, TGIS_FieldType.Float).WithDescriptionText(Localizer2.GetLocalizedString("1859"));
                _readOnlyFields[2] = new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedString("459"), ElevationField, FieldCatalog.TEditStyle.esEdit, TGIS_FieldType.Float).WithDescriptionText(Localizer2.GetLocalizedString("1867"));
            }
            return _readOnlyFields;
        }
    }

    /// <summary>
    /// Builds five flow-statistic fields on first use.
    /// </summary>
    public static FieldCatalog.FieldDefinition[] FlowFields()
    {
        // Built on first use.
        {
            if (_flowFields == null)
            {
                _flowFields = new FieldCatalog.FieldDefinition[5];
                // One unit pair is fetched once and shared by MaxFlow, MinFLow and MeanFlow.
                // TotalFlow instead uses the volume pair.
                string unit = Localizer2.GetLocalizedString("1877");
                string postfix = Localizer2.GetLocalizedString("1878");
                _flowFields[0] = new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedString("119"), "Name", FieldCatalog.TEditStyle.esEdit, TGIS_FieldType.String, 64).WithDescriptionText(Localizer2.GetLocalizedString("1872"));
                _flowFields[1] = new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedString("1868"), "MaxFlow").WithDescriptionText(Localizer2.GetLocalizedString("1873")).WithUnitSuffixes(unit, postfix);
                _flowFields[2] = new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedString("1869"), "MinFLow").WithDescriptionText(Localizer2.GetLocalizedString("1874")).WithUnitSuffixes(unit, postfix);
                _flowFields[3] = new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedString("1870"), "MeanFlow").WithDescriptionText(Localizer2.GetLocalizedString("1875")).WithUnitSuffixes(unit, postfix);
                _flowFields[4] = new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedString("1871"), "TotalFlow").WithDescriptionText(Localizer2.GetLocalizedString("1876")).WithUnitSuffixes(Localizer2.GetLocalizedString("1847"), Localizer2.GetLocalizedString("1848"));
            }
            return _flowFields;
        }
    }

    /// <summary>
    /// Builds nine head and velocity statistic fields. The two time fields are read-only strings,
    /// and the others are float fields with length or velocity units.
    /// </summary>
    public static FieldCatalog.FieldDefinition[] HeadFields()
    {
        // Built on first use.
        {
            if (_headFields == null)
            {
                string postfix;
                string unit = AppConstants.QuestionCaption;
                postfix = AppConstants.WarningCaption;
                string velocityPostfix;
                string velocityUnit = Localizer2.GetLocalizedString("1849");
                velocityPostfix = Localizer2.GetLocalizedString("1850");
                _headFields = new FieldCatalog.FieldDefinition[9];
                _headFields[0] = new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedString("119"), "Name", FieldCatalog.TEditStyle.esEdit, TGIS_FieldType.String, 64).WithDescriptionText(Localizer2.GetLocalizedString("30"));
                _headFields[1] = new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedString("6979"), "MaxHead").WithDescriptionText(Localizer2.GetLocalizedString("8728")).WithUnitSuffixes(unit, postfix);
                _headFields[2] = new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedString("2239"), "MinHead").WithDescriptionText(Localizer2.GetLocalizedString("8729")).WithUnitSuffixes(unit, postfix);
                _headFields[3] = new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedString("7947"), "MeanHead").WithDescriptionText(Localizer2.GetLocalizedString("8730")).WithUnitSuffixes(unit, postfix);
                _headFields[4] = new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedString("5326"), "TimeMaxH", "TimeMaxHead", FieldCatalog.TEditStyle.esReadOnly, TGIS_FieldType.String).WithDescriptionText(Localizer2.GetLocalizedString("8731"));
                _headFields[5] = new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedString("989"), MaxVelocityField, "MaxVelocity", FieldCatalog.TEditStyle.esReadOnly, TGIS_FieldType.Float).WithDescriptionText(Localizer2.GetLocalizedString("8732")).WithUnitSuffixes(velocityUnit, velocityPostfix);
                _headFields[6] = new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedString("619"), "MinVelocit", "MinVelocity", FieldCatalog.TEditStyle.esReadOnly, TGIS_FieldType.Float).WithDescriptionText(Localizer2.GetLocalizedString("8733")).WithUnitSuffixes(velocityUnit, velocityPostfix);
                _headFields[7] = new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedString("6230"), "MeanV").WithDescriptionText(Localizer2.GetLocalizedString("8734")).WithUnitSuffixes(velocityUnit, velocityPostfix);
                _headFields[8] = new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedString("1077"), "TimeMaxV", FieldCatalog.TEditStyle.esReadOnly, TGIS_FieldType.String).WithDescriptionText(Localizer2.GetLocalizedString("8735"));
            }
            // This loop sits outside the null check, so it runs on every call against the cached
            // captions. It starts at index 1, leaving the Name caption as it is, and is skipped
            // entirely for CJK languages.
            if (!Localizer2.IsCjkLanguage())
            {
                for (int i = 1; i < _headFields.Length; i++)
                {
                    _headFields[i].CaptionText = AppHelpers.TitleCaseWords(_headFields[i].CaptionText);
                }
            }
            return _headFields;
        }
    }

    /// <summary>
    /// Builds six outlet fields on first use. Some descriptions get an extra indented line prefixed
    /// with one or two tabs, which are built here as plain strings.
    /// </summary>
    public static FieldCatalog.FieldDefinition[] OutletFields()
    {
        // Built on first use.
        {
            if (_outletFields == null)
            {
                string postfix;
                string unit = AppConstants.QuestionCaption;
                postfix = AppConstants.WarningCaption;
                string tab = "\t";
                string doubleTab = "\t\t";
                _outletFields = new FieldCatalog.FieldDefinition[6];
                _outletFields[0] = new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedString("119"), "Name", FieldCatalog.TEditStyle.esEdit, TGIS_FieldType.String, 64).WithIndentedDescription(doubleTab + Localizer2.GetLocalizedString("998")).WithDescriptionText(Localizer2.GetLocalizedString("10898"));
                _outletFields[1] = new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedString("459"), ElevationField, FieldCatalog.TEditStyle.esEdit, TGIS_FieldType.Float).WithDescriptionText(Localizer2.GetLocalizedString("10899")).WithIndentedDescription(doubleTab + Localizer2.GetLocalizedString("7247")).WithUnitSuffixes(unit, postfix);
                _outletFields[2] = new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedString("3103"), "Height", FieldCatalog.TEditStyle.esEdit, TGIS_FieldType.Float).WithDescriptionText(Localizer2.GetLocalizedString("10900")).WithUnitSuffixes(unit, postfix);
                _outletFields[3] = new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedString("8619"), "Levels", FieldCatalog.TEditStyle.esEdit, TGIS_FieldType.Float).WithDescriptionText(Localizer2.GetLocalizedString("10901"));
                _outletFields[4] = new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedString("384"), "Outlet", FieldCatalog.TEditStyle.esComboEdit, TGIS_FieldType.String).WithIndentedDescription(doubleTab + Localizer2.GetLocalizedString("6319")).WithDescriptionText(Localizer2.GetLocalizedString("10902"));
                _outletFields[5] = new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedString("10903"), "FloodThres", FieldCatalog.TEditStyle.esEdit, TGIS_FieldType.Float).WithDescriptionText(Localizer2.GetLocalizedString("10904")).WithIndentedDescription(tab + Localizer2.GetLocalizedString("468")).WithUnitSuffixes(unit, postfix);
                // Position is set to the array index afterwards. For example, FloodThres ends up
                // at Position 5 and Name at Position 0.
                for (int i = 0; i < _outletFields.Length; i++)
                {
                    _outletFields[i].Position = i;
                }
            }
            return _outletFields;
        }
    }

    /// <summary>
    /// Returns three localized option strings, cached until ResetCaches.
    /// </summary>
    public static string[] OptionNames()
    {
        // Built on first use.
        {
            if (tagCache == null)
            {
                tagCache = new string[]
                {
                    Localizer2.GetLocalizedString("10905"),
                    Localizer2.GetLocalizedString("10906"),
                    Localizer2.GetLocalizedString("10855")
                };
            }
            return tagCache;
        }
    }

    /// <summary>
    /// Single-entry table holding only an editable Name field.
    /// </summary>
    public static FieldCatalog.FieldDefinition[] NameFields()
    {
        // Built on first use.
        {
            if (_nameFields == null)
            {
                _nameFields = new FieldCatalog.FieldDefinition[1];
                _nameFields[0] = new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedString("119"), "Name", FieldCatalog.TEditStyle.esEdit, TGIS_FieldType.String, 64).WithDescriptionText(Localizer2.GetLocalizedString("10907"));
            }
            return _nameFields;
        }
    }

    /// <summary>
    /// The static constructor reads indexes 1 and 2 of this table, so their order must not change.
    /// TimeSeries is a button-style string field of length DefaultLimit (50). BaseFlow is shown
    /// with 6 digits.
    /// </summary>
    public static FieldCatalog.FieldDefinition[] FlowSeriesFields()
    {
        // Built on first use.
        {
            if (_flowSeriesFields == null)
            {
                _flowSeriesFields = new FieldCatalog.FieldDefinition[3];
                _flowSeriesFields[0] = new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedString("119"), "Name", FieldCatalog.TEditStyle.esEdit, TGIS_FieldType.String, 64);
                _flowSeriesFields[1] = new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedString("2967"), "BaseFlow", FieldCatalog.TEditStyle.esEdit, TGIS_FieldType.Float).WithDescriptionText(Localizer2.GetLocalizedString("2976")).WithDigits(6);
                _flowSeriesFields[2] = new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedString("299"), "TimeSeries", FieldCatalog.TEditStyle.esButton, TGIS_FieldType.String, DefaultLimit).WithDescriptionText(Localizer2.GetLocalizedString("2978"));
            }
            return _flowSeriesFields;
        }
    }

    /// <summary>
    /// Two-entry table: a 255-character Building string and an Outlet button field of length
    /// DefaultLimit. Indexes 0 and 1 feed BuildingFieldName and ElevationFieldName.
    /// </summary>
    public static FieldCatalog.FieldDefinition[] BuildingFields()
    {
        // Built on first use.
        {
            if (_buildingFields == null)
            {
                _buildingFields = new FieldCatalog.FieldDefinition[2];
                _buildingFields[0] = new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedString("10909"), "Building", FieldCatalog.TEditStyle.esEdit, TGIS_FieldType.String, 255).WithDescriptionText(Localizer2.GetLocalizedString("10910"));
                _buildingFields[1] = new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedString("385"), "Outlet", FieldCatalog.TEditStyle.esButton, TGIS_FieldType.String, DefaultLimit).WithDescriptionText(Localizer2.GetLocalizedString("10911"));
            }
            return _buildingFields;
        }
    }

    #endregion

    #region 2D Properties

    /// <summary>
    /// These accessors touch only the field. Unlike SetObstructionLayer, SetObstructionLayerName
    /// neither calls method_115 nor moves the paint handler.
    /// </summary>
    internal string GetObstructionLayerName()
    {
        return obstructionLayer;
    }

    internal void SetObstructionLayerName(string value)
    {
        obstructionLayer = value;
    }

    internal string GetDownspoutsLayerName()
    {
        return downspoutsLayer;
    }

    /// <summary>
    /// Raw write used by SetDownspoutsLayerName, which adds the notification and the tracker
    /// refresh.
    /// </summary>
    private void SetDownspoutsLayerName2(string value)
    {
        downspoutsLayer = value;
    }

    /// <summary>
    /// Set the 2D bounding layer name
    /// </summary>
    internal void SetBoundingLayerName(string value)
    {
        // Returning on an unchanged name means method_115 runs only on real changes. The same
        // guard opens each setter below.
        if (LayerName == value) return;
        LayerName = value;
        mainForm.gclass1_0.method_115();
    }

    /// <summary>
    /// Set the 2D obstruction layer name
    /// </summary>
    internal void SetObstructionLayer(string value)
    {
        if (GetObstructionLayerName() == value) return;
        // Detaches OnLayerDrawn from the previously named layer, if that name is set and resolves
        // in the viewer to a vector layer. Otherwise nothing is detached.
        if (!string.IsNullOrEmpty(GetObstructionLayerName()) && VectorLayerExtensions.FindLayerByName(mainForm.tgis_ViewerWnd_0, GetObstructionLayerName()) is TGIS_LayerVector oldLayer)
        {
            oldLayer.PaintLayerEvent -= OnLayerDrawn;
        }
        // The new name is stored and method_115 is called before the handler moves to the new
        // layer.
        SetObstructionLayerName(value);
        mainForm.gclass1_0.method_115();
        if (!string.IsNullOrEmpty(value) && VectorLayerExtensions.FindLayerByName(mainForm.tgis_ViewerWnd_0, value) is TGIS_LayerVector layerVector)
        {
            // Removing before adding leaves exactly one subscription, even if the handler was
            // already attached to this layer.
            layerVector.PaintLayerEvent -= OnLayerDrawn;
            layerVector.PaintLayerEvent += OnLayerDrawn;
        }
    }

    /// <summary>
    /// Set the 2D points layer name
    /// </summary>
    internal void SetPointsLayerName(string value)
    {
        if (PointsLayerName == value) return;
        PointsLayerName = value;
        mainForm.gclass1_0.method_115();
    }

    /// <summary>
    /// Set the 2D edges layer name
    /// </summary>
    internal void SetEdgeLayerName(string value)
    {
        if (EdgeLayerName == value) return;
        EdgeLayerName = value;
        mainForm.gclass1_0.method_115();
    }

    /// <summary>
    /// Set the 2D outlets layer name
    /// </summary>
    internal void SetOutLayerName(string value)
    {
        if (OutLayerName == value) return;
        OutLayerName = value;
        mainForm.gclass1_0.method_115();
    }

    /// <summary>
    /// Set the 2D centerlines layer name
    /// </summary>
    internal void SetCenterLineLayerName(string value)
    {
        if (CenterLineLayerName == value) return;
        CenterLineLayerName = value;
        mainForm.gclass1_0.method_115();
    }

    /// <summary>
    /// Set the raster/DEM layer for 2D
    /// </summary>
    internal void SetDemLayerName(string value)
    {
        if (DemLayerName == value) return;
        DemLayerName = value;
        mainForm.gclass1_0.method_115();
    }

    /// <summary>
    /// Set the elevations layer; it may not be the points layer
    /// </summary>
    internal void SetElevationsLayerName(string value)
    {
        // The elevations layer is never allowed to equal the points layer. For example, with
        // PointsLayerName "Pts", passing "Pts" stores an empty string. If CustomLayerName is
        // already empty, the method returns without calling method_115.
        if (value == PointsLayerName)
        {
            value = string.Empty;
        }
        if (CustomLayerName == value)
        {
            return;
        }
        CustomLayerName = value;
        mainForm.gclass1_0.method_115();
    }

    /// <summary>
    /// Set the 2D hydrograph layer
    /// </summary>
    internal void SetHydrographLayerName(string value)
    {
        if (ConduitLayerName == value) return;
        ConduitLayerName = value;
        mainForm.gclass1_0.method_115();
    }

    /// <summary>
    /// Set the 2D breakline layer
    /// </summary>
    internal void SetBreaklineLayerName(string value)
    {
        if (BreaklineLayerName == value) return;
        BreaklineLayerName = value;
        mainForm.gclass1_0.method_115();
    }

    /// <summary>
    /// Set the WSE layer for 2D
    /// </summary>
    internal void SetWseLayerName(string value)
    {
        if (NodeLayerName == value) return;
        NodeLayerName = value;
        mainForm.gclass1_0.method_115();
    }

    /// <summary>
    /// Set the inflow layer
    /// </summary>
    internal void SetInflowLayerName(string value)
    {
        if (InflowLayerName == value) return;
        InflowLayerName = value;
        mainForm.gclass1_0.method_115();
    }

    /// <summary>
    /// Set the downspouts layer
    /// </summary>
    internal void SetDownspoutsLayerName(string value)
    {
        if (GetDownspoutsLayerName() == value) return;
        SetDownspoutsLayerName2(value);
        // The null-conditional call tolerates gclass1_0 not being set yet.
        mainForm.gclass1_0?.method_115();
        // If a ProgressTracker exists, its stale entries are dropped and the viewer is repainted
        // for the new downspouts layer.
        if (ProgressTracker != null)
        {
            ProgressTracker.RemoveStaleEntries();
            mainForm.RefreshViewer();
        }
    }

    /// <summary>
    /// Set the profiles layer
    /// </summary>
    internal void SetProfileLayerName(string value)
    {
        if (ProfileLayerName == value) return;
        ProfileLayerName = value;
        mainForm.gclass1_0?.method_115();
    }

    #endregion

    #region 2D Methods

    /// <summary>
    /// Reads key 2DModeling in ini section 2D. A missing key falls back to "false", and any text
    /// AppHelpers.ToBoolOrFalse cannot read as true gives false.
    /// </summary>
    internal bool ReadModelingFlag(IniFile ini)
    {
        return AppHelpers.ToBoolOrFalse(ini.ReadSetting(Tag2D, ModelingTypeKey, "false"));
    }

    /// <summary>
    /// Read the 2D layer names from the project settings
    /// </summary>
    public void LoadLayerNames(Func<string, string, string> readValue)
    {
        // readValue takes a key and a default value. Any exception is written to the console and
        // swallowed, and in that case Cells.Clear and BuildFieldDefinitions may not run.
        try
        {
            IsEnabled = AppHelpers.ToBoolOrFalse(readValue(ModelingTypeKey, "false"));
            if (IsEnabled)
            {
                // Most names are assigned directly, which skips method_115. The obstruction,
                // elevations and downspouts names go through their setters for the extra work
                // those setters do: moving the paint handler, checking against the points name,
                // and refreshing the tracker.
                LayerName = readValue(BoundingKey, string.Empty);
                SetObstructionLayer(readValue(ObstructionKey, string.Empty));
                // PointsLayerName is loaded before SetElevationsLayerName runs, so the points
                // check compares against the name just read rather than the previous project's.
                PointsLayerName = readValue(PointsKey, string.Empty);
                EdgeLayerName = readValue(EdgeLayerKey, string.Empty);
                OutLayerName = readValue(OutLayerKey, string.Empty);
                CenterLineLayerName = readValue(CenterLineKey, string.Empty);
                DemLayerName = readValue(DemLayerKey, string.Empty);
                SetElevationsLayerName(readValue(ElevationsKey, string.Empty));
                ConduitLayerName = readValue(HydrographLayerKey, string.Empty);
                BreaklineLayerName = readValue(BreaklineLayerKey, string.Empty);
                NodeLayerName = readValue(WseLayerKey, string.Empty);
                InflowLayerName = readValue(InflowLayerKey, string.Empty);
                SetDownspoutsLayerName(readValue(DownspoutsLayerKey, string.Empty));
                ProfileLayerName = readValue(ProfileLayerKey, string.Empty);
                // Set only when 2D modeling is enabled. The disabled branch leaves it to
                // ResetState.
                NeedsRefresh = true;
            }
            else
            {
                ResetState();
            }
            // Runs for both branches, so cells from an earlier load never survive a reload.
            Cells.Clear();
            BuildFieldDefinitions(false);
        }
        catch (Exception ex)
        {
            Console.Write(ex.ToString());
        }
    }

    /// <summary>
    /// Requires both the SubcatchmentLayer type and an exact, case-sensitive match of the name 2D
    /// cells.
    /// </summary>
    internal bool IsCellLayer(TGIS_Layer layer)
    {
        return layer is SubcatchmentLayer && layer.Name == CellLayerName;
    }

    /// <summary>
    /// True only when mainForm.IsSwmmEngine reports true and 2D modeling is enabled. The name is
    /// compared through AppHelpers.EqualsIgnoreCaseTrimmed instead of the exact == used in
    /// IsCellLayer.
    /// </summary>
    internal bool MatchesCellLayerName(string name)
    {
        return mainForm.IsSwmmEngine() && IsEnabled && AppHelpers.EqualsIgnoreCaseTrimmed(name, CellLayerName);
    }

    #endregion
}
