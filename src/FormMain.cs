/*
 * Holds the main window's shared state and its lookups: localized captions cached in static
 * fields, startup checks for process bitness and core count, and accessors that reach the SWMM or
 * EPANET project and the sub-objects held by ModelBridge. The static constructor runs
 * InitializeResources(false) and then DetectProcessBitness, so the eagerly localized labels and
 * FilledOptionEnabled are set before any instance exists. Each caption getter fills its static
 * cache on first call. InitializeResources clears those caches so that, after a language change,
 * the next call reloads the text. Progress values, the state-changed delegate and current-layer
 * selection also pass through here, and SetCurrentLayer moves its work onto the UI thread when
 * needed.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.Management;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Nevron.UI.WinForm.Controls;
using PCSWMM;
using PCSWMM.Print;
using TatukGIS.NDK;
using TatukGIS.NDK.WinForms;

public partial class FormMain : Form, IProjectProvider, IPanelHost, IProgressBar
{
	/// <summary>
	/// EPSG code 4326 is the standard WGS 84 geographic system, the same code DetectProcessorCores
	/// passes to ByEPSG as a literal.
	/// </summary>
	internal const int Wgs84Epsg = 4326;

	/// <summary>
	/// Set by DetectProcessBitness from Environment.Is64BitProcess, so it is true only when running
	/// as a 64-bit process.
	/// </summary>
	internal static bool FilledOptionEnabled;

	/// <summary>
	/// Filled by DetectProcessorCores and returned by ProcessorCoreCount; it stays 0 until
	/// DetectProcessorCores has run.
	/// </summary>
	private static int processorCores;

	private static int layoutMetric1 = 105;

	private static int layoutMetric2 = 110;

	private static int layoutMetric3 = 58;

	private static int layoutMetric4 = 150;

	internal static bool IsExporting;

	internal static bool HasResults = true;

	internal static bool IsCompactMode;

	internal static bool IsRefreshing;

	internal static bool IsNetworkLoaded = true;

	private static int layoutMetric5 = 208;

	public const string FilledStyleName = "Filled";

	private static bool IsStartupComplete = true;

	public const int ComputedCoreCount = 1;

	private const string ColorSchemeName = "Color Scheme";

	internal const string ShowToolsBrowserOption = "Show Tools Browser";

	internal const string LastRunTime = "Last Run Time";

	internal const int DefaultWidth = 100;

	internal const int DefaultHeight = 100;

	public const string DownstreamPathwayOnly = "Downstream Pathway Only";

	public const string AvoidOutletsOption = "Avoid Outlets";

	private const string CheckNetwork = "Check Network";

	private const string LastNetworkCheck = "Last Network Check";

	/// <summary>
	/// Lazy cache behind AppTitle. It starts null, is built on the first call and is set back to
	/// null by InitializeResources.
	/// </summary>
	private static string LastCheckMessage;

	private static string titleSuffixText;

	private static string DefaultAreaUnitLabel;

	private static string statusLabelSuffixText;

	private static string toolTipCaptionText;

	private static string messageCaptionText;

	private static string errorCaptionText;

	private static string NoUnitLabel;

	private static string DefaultUnitFoot;

	private static string DefaultUnitMeter;

	private static string ProjectPrefix;

	internal static string ImperialLengthLabel;

	internal static string ImperialAreaLabel;

	private static string DefaultFolder;

	internal static string ModeTextOn;

	internal static string ModeTextOff;

	private static string localizedLabel1;

	private static string openSwmmName = "OpenSWMM";

	private static string TaskDialogTitle;

	internal static string commandEllipsisLabel;

	internal static string commandLabel;

	internal static string ActiveLayerName;

	private const string TitleSeparator = " -- ";

	private static string StatusText;

	private static string versionLabelText;

	/// <summary>
	/// Lazy cache behind ColumnNameIndex, cleared by InitializeResources so it is rebuilt in the
	/// current language.
	/// </summary>
	private static Dictionary<string, int> LayerNameIndex;

	private const string Swmm5ProjectLayout1 = "SWMM5Project1.layout";

	private const string Swmm5ProjectLayout2 = "SWMM5Project2.layout";

	private const string RapProjectLayout1 = "RAPProject1.layout";

	private const string RapProjectLayout = "RAPProject2.layout";

	private const string TspProjectLayout = "TSPProject1.layout";

	private const string TspProjectLayout2 = "TSPProject2.layout";

	internal const string CheckDefault = "Check Default";

	internal const string AskAgain = "Ask Again";

	private static string localizedLabel2;

	private static string localizedLabel3;

	private static string localizedLabel4;

	private static string localizedLabel5;

	private static string AppDataFolder;

	internal static string localizedLabel6;

	private bool IsEditingActive;

	internal static string StartupMessage;

	internal static string userDisplayName;

	private PCSWMM.TProject project;

	private PCSWMM.EPANET.TProject2 epanetProject;

	internal ProjectLayerSync projectLayerSync;

	internal ChartFieldWriter LayerSynchronizer;

	internal ProjectFile projectFile;

	internal ProfileTracer profileTracer;

	private FileRegistry fileRegistry;

	internal IndexSetHelper indexSetHelper;

	internal AnalysisState ModelBridge;

	private LayerVisibilityManager LayerOps;

	internal bool settingFlag1;

	internal ShapeNameIndex[] shapeNameIndexes;

	internal PrintSettings[] printSettings;

	internal Dictionary<string, PrintSettings> LayerLookup;

	public string statusText1;

	public string StatusText2;

	public bool settingFlag2;

	public Color LineColor;

	public bool IsMapReady;

	public bool ShowNotes;

	public bool settingFlag3;

	public Color colorSetting1;

	internal bool settingFlag4;

	internal Color colorSetting2;

	internal bool IsBusy;

	internal bool settingFlag5;

	internal bool settingFlag6;

	internal bool settingFlag7;

	internal bool settingFlag8;

	internal int counterValue1;

	private bool ForceSave;

	private bool IsDirty;

	internal ShapeEditHelper ShapeEditor;

	private bool IsCreatingPart;

	internal bool IsDrawingArea;

	private TGIS_Point lastMapPoint;

	private Point LastScreenPoint;

	private NTooltip Tooltip;

	internal TGIS_Extent savedExtent;

	private bool IsPointerPressed;

	private bool IsDoubleClicking;

	private TGIS_Shape currentShape;

	internal PoiLayerManager poiLayerManager;

	internal string OpenFileFilter;

	private string PendingSelectionKey;

	private string LastFileName;

	internal TGIS_ShapeArc editedArc;

	internal bool IsScenarioRunning;

	internal int counterValue2;

	internal RemoteListener ButtonPanel;

	internal bool IsScenarioPending;

	internal bool settingFlag9;

	internal bool settingFlag10;

	internal string SecondaryLockName;

	internal int counterValue3;

	internal List<FileEntry> FileEntries;

	internal string textValue1;

	internal string textValue2;

	internal DateTime LastActivity;

	/// <summary>
	/// Backing delegate for AddStateChangedHandler and RemoveStateChangedHandler; SetProgressStep
	/// invokes it.
	/// </summary>
	private EventHandlerCallback progressStepChanged;

	/// <summary>
	/// Value exposed by GetProgressStep; it is only written through SetProgressStep so that
	/// subscribers are notified.
	/// </summary>
	private int pendingCount;

	private bool IsDraggingShape;

	private bool _isSplitStarted;

	private bool IsSelectionPending;

	private ShapeDragTool ShapeDragHandler;

	private bool IsDeletePrompting;

	private FormWelcome welcomeForm;

	private TGIS_LayerVector workingLayer;

	internal NProgressBar ProgressBar;

	private List<TGIS_Extent> ExtentHistory;

	private int ExtentHistoryIndex;

	private FormSelect SelectForm;

	private List<NodeElevationData> NodeChain;

	private List<ConduitLink> Categories;

	private List<int> indexList;

	private TGIS_Shape firstShape;

	private TGIS_Shape secondShape;

	internal int AutoSaveMinutes;

	private System.Windows.Forms.Timer AutoSaveTimer;

	private System.Windows.Forms.Timer HoverTimer;

	internal string textValue3;

	internal string textValue4;

	internal static string WorkbookPath;

	internal static string sharedText;

	private List<TGIS_LayerPixel> PixelLayers;

	internal bool IsToolsBrowserShown;

	internal DateTime LastCheckTime;

	internal DateTimeFormatInfo dateTimeFormat;

	private LayerInfo2 currentLayerInfo;

	private bool IsSelectionCleared;

	private bool IsGeometryChanged;

	private Stack<LayerInfo2> _undoStack;

	internal const string Processes = "Processes";

	private Process childProcess;

	internal RadarDataManager radarDataManager;

	internal bool settingFlag11;

	internal FieldCatalog.MapUnitKind mapUnitKind;

	private string ProjectFilePath;

	internal static TGIS_CSCoordinateSystem wgs84CoordinateSystem;

	private StatusButton StatusButtonPrimary;

	private StatusButton StatusButtonSecondary;

	private StatusButton StatusButtonTertiary;

	internal int counterValue4;

	internal Color colorSetting3;

	private bool IsEditingShape;

	internal Color colorSetting4;

	internal Color colorSetting5;

	internal Color colorSetting6;

	internal static Color darkGrayColor = Color.FromArgb(68, 68, 68);

	private NStatusBarPanel statusPanel1;

	private StatusButton extraStatusButton1;

	internal bool IsProjectSaved;

	private ProjectKind projectKind;

	internal Dictionary<string, ColumnInfo3> columnInfos;

	private IntPtr MessageTargetHandle;

	private MapMenuController TooltipHelper;

	private ToolbarDecorator SplitterPanelHost;

	private TabStrip tabStrip1;

	internal TabStrip tabStrip2;

	private TabStrip tabStrip3;

	private StyledToolbar styledToolbar;

	private NCommand AddNotesCommand;

	internal MapControl MapPanel;

	internal ProfileView HydraulicPanel;

	internal GigaChart Graph;

	internal GISTable GIStable;

	internal Documentation Documentation;

	internal StatusDetail DetailsPanel;

	internal StatusDetail RightStatus;

	internal ProjectControl ProjectCtrl;

	internal LayerControl layerCtrl;

	internal AttributesControl attrCtrl;

	internal NotesTab NotesPanel;

	internal DraggableTab draggableTab1;

	internal DraggableTab draggableTab2;

	internal DraggableTab draggableTab3;

	internal DraggableTab draggableTab4;

	internal DraggableTab draggableTab5;

	internal DraggableTab draggableTab6;

	internal DraggableTab draggableTab7;

	internal DraggableTab draggableTab8;

	private FormScripts scriptsForm;

	internal DraggableTab draggableTab9;

	internal DraggableTab draggableTab10;

	internal DraggableTab draggableTab11;

	private DraggableTab draggableTab12;

	private Control7 extraControl;

	private bool settingFlag12;

	private bool settingFlag13;

	private LayoutManager layoutManager;

	private static string formattedHelpMessage;

	private NStatusBarPanel statusPanel2;

	private StatusButton csStatusButton;

	private StatusButton projectStatusButton;

	private StatusButton StatusButton;

	private StatusButton extraStatusButton2;

	private TimedContextMenu contextMenu1;

	private TimedContextMenu contextMenu2;

	private TimedContextMenu contextMenu3;

	private NStatusBarPanel statusPanel3;

	private StatusButton extraStatusButton3;

	private TimedContextMenu contextMenu4;

	private TimedContextMenu contextMenu5;

	private TimedContextMenu contextMenu6;

	internal TimedContextMenu contextMenu7;

	private bool settingFlag14;

	private bool IsAutoSaving;

	internal StartupArguments startupArguments;

	private BackStageButton BackstageToggle;

	internal Backstage BackstageView;

	private bool IsReady;

	public int counterValue5;

	internal bool IsProjectSaved2;

	/// <summary>
	/// Static field initializers run before the static constructor body, so this scaled size is
	/// computed before InitializeResources is called.
	/// </summary>
	internal static Size ThumbnailSize = AppHelpers.ScaleDimensions(110, 72);

	internal bool settingFlag15;

	private int ArcEditIndex;

	private Point lastClientPoint;

	private bool IsAwaitingSecondClick;

	private static StringBuilder messageBuffer;

	private static bool ShowSerialRunPrompt = true;

	private static int SerialRunChoice = 1;

	internal static readonly string[] projectTypeNames = new string[4] { "SWMM", "EPANET", "RAP", "TimeSeries" };

	private TGIS_Point secondMapPoint;

	private TGIS_CSCoordinateSystem secondaryCoordinateSystem;

	private Size savedSize;

	public bool settingFlag16;

	internal const double NoDataValue = -999.0;

	private Form hostForm;

	private bool SuppressBackstageClose;

	private bool settingFlag17;

	private NProgressBar secondaryProgressBar;

	private NWaitingBar waitingBar;

	internal TGIS_ViewerWnd viewerWnd;

	internal PanelPOI PoiPanel;

	internal bool HasVisibleLayers;

	private List<NCommand> ToolCommands;

	private NCommand ToolsBrowserCommand;

	private NCommand ShowBrowserCommand;

	private NCommand ToolsBrowserMenuCommand;

	private FormWindowState SavedWindowState;

	private Rectangle LastBounds;

	private IContainer components;

	private NStatusBar statusBar;

	public NStatusBarPanel staProgress;

	private NStatusBarPanel staRunStatus;

	private NStatusBarPanel staAutoLength;

	private NStatusBarPanel staRadarProgress;

	internal NStatusBarPanel staRadarWait;

	private NStatusBarPanel staOffset;

	private NStatusBarPanel staRealtime;

	private NStatusBarPanel staSWMMVersion;

	private NStatusBarPanel staRunoff;

	private NStatusBarPanel staRouting;

	private NStatusBarPanel staGW;

	internal ContentHost pnlMain;

	internal ContentHost pnlLeft;

	private Panel pnlTop;

	private Panel pnlBottomSpacer;

	private GripperSplitContainer splitOuter;

	private GripperSplitContainer splitInner;

	internal ContentHost pnlRight;

	/// <summary>
	/// Returns whatever DetectProcessorCores stored, or 0 if it has not run yet.
	/// </summary>
	internal static int ProcessorCoreCount()
	{
		return processorCores;
	}

	internal static string AppTitle()
	{
		// The colon separator is appended before caching, so the cached value is non-null even if
		// the lookup yields null. The single-string getters below cache the raw lookup, so a null
		// lookup leaves their cache empty and the lookup repeats on each call.
		if (LastCheckMessage == null)
		{
			LastCheckMessage = Localizer2.GetLocalizedString("486") + AppConstants.ColonSeparator();
		}
		return LastCheckMessage;
	}

	internal static string TitleSuffix()
	{
		// Same lazy pattern as AppTitle: the lookup happens once per language, because
		// InitializeResources resets this field to null.
		if (titleSuffixText == null)
		{
			titleSuffixText = Localizer2.GetLocalizedString("1406");
		}
		return titleSuffixText;
	}

	internal static string StatusLabelPrefix()
	{
		if (DefaultAreaUnitLabel == null)
		{
			DefaultAreaUnitLabel = Localizer2.GetLocalizedString("1407");
		}
		return DefaultAreaUnitLabel;
	}

	internal static string StatusLabelSuffix()
	{
		if (statusLabelSuffixText == null)
		{
			statusLabelSuffixText = Localizer2.GetLocalizedString("1283");
		}
		return statusLabelSuffixText;
	}

	internal static string ToolTipCaption()
	{
		if (toolTipCaptionText == null)
		{
			toolTipCaptionText = Localizer2.GetLocalizedString("3626");
		}
		return toolTipCaptionText;
	}

	internal static string MessageCaption()
	{
		if (messageCaptionText == null)
		{
			messageCaptionText = Localizer2.GetLocalizedString("980");
		}
		return messageCaptionText;
	}

	internal static string ErrorCaption()
	{
		if (errorCaptionText == null)
		{
			errorCaptionText = Localizer2.GetLocalizedString("2550");
		}
		return errorCaptionText;
	}

	internal static string WarningCaption()
	{
		if (NoUnitLabel == null)
		{
			NoUnitLabel = Localizer2.GetLocalizedString("2083");
		}
		return NoUnitLabel;
	}

	internal static string InfoCaption()
	{
		if (DefaultUnitFoot == null)
		{
			DefaultUnitFoot = Localizer2.GetLocalizedString("202");
		}
		return DefaultUnitFoot;
	}

	internal static string HelpCaption()
	{
		if (DefaultUnitMeter == null)
		{
			DefaultUnitMeter = Localizer2.GetLocalizedString("7805");
		}
		return DefaultUnitMeter;
	}

	internal static string UnitsLabel()
	{
		if (StatusText == null)
		{
			StatusText = Localizer2.GetLocalizedString("376");
		}
		return StatusText;
	}

	internal static string VersionLabel()
	{
		if (versionLabelText == null)
		{
			versionLabelText = Localizer2.GetLocalizedString("2388");
		}
		return versionLabelText;
	}

	/// <summary>
	/// Maps each trimmed localized column heading to its position in the 21-entry array below, so a
	/// heading text can be turned back into a fixed column number whatever the language.
	/// </summary>
	internal static Dictionary<string, int> ColumnNameIndex()
	{
		if (LayerNameIndex == null)
		{
			string[] array = new string[21]
			{
				Localizer2.GetLocalizedString("7995"),
				Localizer2.GetLocalizedString("7996"),
				Localizer2.GetLocalizedString("754"),
				Localizer2.GetLocalizedString("755"),
				Localizer2.GetLocalizedString("7997"),
				Localizer2.GetLocalizedString("7998"),
				Localizer2.GetLocalizedString("7999"),
				Localizer2.GetLocalizedString("8000"),
				Localizer2.GetLocalizedString("8001"),
				Localizer2.GetLocalizedString("8002"),
				Localizer2.GetLocalizedString("1183"),
				Localizer2.GetLocalizedString("8003"),
				Localizer2.GetLocalizedString("8004"),
				Localizer2.GetLocalizedString("8005"),
				Localizer2.GetLocalizedString("8006"),
				Localizer2.GetLocalizedString("8007"),
				Localizer2.GetLocalizedString("8008"),
				Localizer2.GetLocalizedString("8009"),
				Localizer2.GetLocalizedString("8010"),
				Localizer2.GetLocalizedString("8011"),
				Localizer2.GetLocalizedString("8012")
			};
			LayerNameIndex = new Dictionary<string, int>();
			// The loop index, not a running count, becomes the value. A null entry is skipped but
			// still uses up its position, so later headings keep their fixed numbers: if entry 4
			// is null, entry 5 still maps to 5.
			for (int i = 0; i < array.Length; i++)
			{
				if (array[i] == null)
				{
					continue;
				}
				string text = array[i].Trim();
				// When two headings trim to the same text, the first index is kept. For example,
				// if entries 2 and 3 both trim to the same word, that word maps to 2 and entry 3
				// cannot be reached by name.
				if (!LayerNameIndex.ContainsKey(text))
				{
					LayerNameIndex.Add(text, i);
				}
			}
		}
		return LayerNameIndex;
	}

	/// <summary>
	/// Both accessors pass straight through to ModelBridge, so ModelBridge must be assigned before
	/// either is called.
	/// </summary>
	public string GetNotes()
	{
		return ModelBridge.PoiFilePath;
	}

	public void SetNotes(string value)
	{
		ModelBridge.PoiFilePath = value;
	}

	internal string GetLastRunTime()
	{
		return ModelBridge.FlickrName;
	}

	internal void SetLastRunTime(string value)
	{
		ModelBridge.FlickrName = value;
	}

	internal string GetLastNetworkCheck()
	{
		return ModelBridge.FlickrTag;
	}

	internal void SetLastNetworkCheck(string value)
	{
		ModelBridge.FlickrTag = value;
	}

	internal LayerExporter GetPOIStore()
	{
		return ModelBridge.RenderQueue;
	}

	public List<PCSWMM.PoiEntry> GetPOIs()
	{
		return ModelBridge.PointsOfInterest;
	}

	/// <summary>
	/// Adds 3 pixels to the left panel's client width. For example, a client width of 240 gives
	/// 243.
	/// </summary>
	internal int LeftPanelWidth()
	{
		return pnlLeft.ClientSize.Width + 3;
	}

	/// <summary>
	/// True only when a georeference window exists, is owned by this form and has not been
	/// disposed. A window owned by another form, or already closed, gives false.
	/// </summary>
	internal bool HasGeoreferenceOwner()
	{
		if (FormGeoreference.Instance != null && FormGeoreference.Instance.Owner == this)
		{
			return !FormGeoreference.Instance.IsDisposed;
		}
		return false;
	}

	internal static void DetectProcessBitness()
	{
		FilledOptionEnabled = Environment.Is64BitProcess;
	}

	/// <summary>
	/// Starts from Environment.ProcessorCount, the logical processor count, as the fallback, then
	/// replaces it with the WMI NumberOfCores figure when the query succeeds. For example, 8
	/// logical processors with WMI reporting 4 cores stores 4.
	/// </summary>
	internal static void DetectProcessorCores()
	{
		int num = Environment.ProcessorCount;
		// Any exception is swallowed. If ByEPSG throws, the WMI query is skipped, the logical
		// count is kept and wgs84CoordinateSystem stays unassigned.
		try
		{
			wgs84CoordinateSystem = new TGIS_CSGeographicCoordinateSystemList().ByEPSG(4326);
			// Each Win32_Processor row assigns num in turn, so the stored value is NumberOfCores
			// from the last row the query returns.
			foreach (ManagementBaseObject item in new ManagementObjectSearcher("Select * from Win32_Processor").Get())
			{
				num = Convert.ToInt32(item["NumberOfCores"]);
			}
		}
		catch
		{
		}
		processorCores = num;
	}

	/// <summary>
	/// Reloads every eagerly held localized label for the current language, then clears the lazy
	/// caches so the getters above refetch on their next call. With resetAll the same reset is
	/// spread to the other classes' static caches; the static constructor passes false, so only
	/// this class and the few calls before the if are reset at startup.
	/// </summary>
	public static void InitializeResources(bool resetAll)
	{
		commandLabel = Localizer2.GetLocalizedString("7812");
		// For Chinese the project prefix carries its own colon separator; other languages use the
		// plain string.
		if (Localizer2.GetLanguage() == Localizer2.Languages.Chinese)
		{
			ProjectPrefix = Localizer2.GetLocalizedString("454") + AppConstants.ColonSeparator();
		}
		else
		{
			ProjectPrefix = Localizer2.GetLocalizedString("454");
		}
		ImperialLengthLabel = Localizer2.GetLocalizedString("455");
		ImperialAreaLabel = Localizer2.GetLocalizedString("456");
		DefaultFolder = Localizer2.GetLocalizedString("457");
		// French takes ModeTextOn from a different resource key than the other languages.
		if (Localizer2.GetLanguage() == Localizer2.Languages.French)
		{
			ModeTextOn = Localizer2.GetLocalizedString("3103");
		}
		else
		{
			ModeTextOn = Localizer2.GetLocalizedString("458");
		}
		ModeTextOff = Localizer2.GetLocalizedString("459");
		localizedLabel1 = Localizer2.GetLocalizedString("460");
		TaskDialogTitle = Localizer2.GetLocalizedString("461");
		localizedLabel2 = Localizer2.GetLocalizedString("6319") + AppConstants.ColonSeparator();
		localizedLabel3 = Localizer2.GetLocalizedString("4168") + AppConstants.ColonSeparator();
		localizedLabel4 = Localizer2.GetLocalizedString("1475") + AppConstants.ColonSeparator();
		localizedLabel5 = Localizer2.GetLocalizedString("468");
		AppDataFolder = Localizer2.GetLocalizedString("469");
		localizedLabel6 = Localizer2.GetLocalizedString("470");
		ActiveLayerName = Localizer2.GetLocalizedString("2076");
		// Built from its own resource key, not from commandLabel, so the English capitalization
		// below must be applied to both labels separately.
		commandEllipsisLabel = Localizer2.GetLocalizedString("7907") + "...";
		formattedHelpMessage = string.Format("<b>{0}</b><br/><br/>", Localizer2.GetLocalizedString("486")) + Localizer2.GetLocalizedString("487");
		ArmLayerController.savedLayerName = Localizer2.GetLocalizedString("9815");
		// Capitalization runs only for English and only after both labels have their final text,
		// ellipsis included.
		if (Localizer2.GetLanguage() == Localizer2.Languages.English)
		{
			commandLabel = AppHelpers.CapitalizeFirstLetter(commandLabel);
			commandEllipsisLabel = AppHelpers.CapitalizeFirstLetter(commandEllipsisLabel);
		}
		// Nulling these fields makes each lazy getter reload its text on next use, in the language
		// now active.
		StatusText = null;
		versionLabelText = null;
		DefaultUnitMeter = null;
		DefaultUnitFoot = null;
		NoUnitLabel = null;
		errorCaptionText = null;
		messageCaptionText = null;
		toolTipCaptionText = null;
		statusLabelSuffixText = null;
		titleSuffixText = null;
		DefaultAreaUnitLabel = null;
		LastCheckMessage = null;
		LayerNameIndex = null;
		// Passing null to these setters and resets clears cached texts held by other classes, so
		// they are rebuilt in the new language.
		ControlRulesProperty.SetControlRulesItem(null);
		SimpleRuleManager.SetRuleInfo(null);
		FormCurve.ResetCachedStrings();
		if (resetAll)
		{
			MeshBuilder.ResetCaches();
			TransectManager2.ResetCache();
			FormCS.ResetCache();
			KmlExporter.InitializeStatics();
			KMLOptions.ResetTexts();
			GalleryGroupHost.ClearProjectsFolder();
			InpReaderBase.ForgetLastFolder();
			LidSection.ClearCaches();
			AccessDatabase.ClearTableCache();
			RadarDataManager.ResetCaches();
			ProjectFile.ClearCachedKey();
			ShapeMeasures.ResetCache();
			ShapeAttributeValidator.ResetCachedTexts();
			FormAquifer.ResetStaticCache();
			FormClimatology.ResetTexts();
			FormCulvert.ResetCache();
			FormInlet.ResetCaches();
			FormInletUsage.ResetCache();
			FormStreetEditor.ResetColumnDefinitions();
			FormHydrograph.ResetCaches();
			FormLanduse.ResetCaches();
			FormPattern.ResetPeriodNames();
			FormRaingage.ClearFields();
			FormSnowPack.ClearNames();
			FormTransect.ClearFields();
			FormTSEditor.ResetCache();
			FormXsect.ClearShapeCache();
			FormReplace.ResetCachedTables();
			ErosionLabels.ResetCache();
			SeasonalPatterns.Reset();
			GridHelper.ResetCache();
			RadarRainfall.ResetCaches();
			FormIconSelector.ClearCaches();
			TPrintObject.ResetCachedProps();
			FormSensitivity.ResetCachedStrings();
			AttributesControl.ResetTexts();
			ProjectControl.InitializeStrings();
			ExtentManager.ResetStaticCache();
			FieldCatalog.ClearFieldLists();
			ProjectLayerSync.LoadTexts();
			GISTable.ResetCachedStrings();
			EventAnalysis2.ResetCache();
			SwmmReportImporter.ResetCaches();
			MapControl.ResetStaticState();
			FormTools.ResetEntries();
			ObjFunction.ResetCaches();
			StatusDetail.ResetCaches();
			ProfileView.LoadStrings();
			ProfileRenderer.ResetCaches();
			POIControl.ResetStatics();
			global::Documentation.ClearCachedStrings();
			BreadCrumb.LoadLabels();
			GigaChart.ResetStaticStrings();
			ModelConstants.ResetCache();
			RunoffOptions.ResetCache();
			SummaryTableBuilder.ResetCategoryNames();
			DefaultPythonInterpreter.ResetImporterDefinitions();
		}
	}

	/// <summary>
	/// Chooses a display name by priority: the license's first and last name when both are
	/// non-empty, then the registry's General first and last name, then the license user name. If
	/// the license is null and either registry value is empty, userDisplayName keeps its previous
	/// value.
	/// </summary>
	internal static void SetUserDisplayName(LicenseInfo licenseInfo)
	{
		if (licenseInfo != null && !string.IsNullOrEmpty(licenseInfo.GetFirstName()) && !string.IsNullOrEmpty(licenseInfo.GetLastName()))
		{
			userDisplayName = licenseInfo.GetFirstName() + " " + licenseInfo.GetLastName();
			return;
		}
		// Reached when the license is null or either of its name parts is empty. For example, a
		// license with first name "A" and an empty last name falls through to the registry values.
		string firstName = AppHelpers.ReadRegistryString(null, "General", "First Name", "");
		string lastName = AppHelpers.ReadRegistryString(null, "General", "Last Name", "");
		if (!string.IsNullOrEmpty(firstName) && !string.IsNullOrEmpty(lastName))
		{
			userDisplayName = firstName + " " + lastName;
		}
		else if (licenseInfo != null)
		{
			userDisplayName = licenseInfo.GetUserName();
		}
	}

	public PCSWMM.TProject GetProject()
	{
		return project;
	}

	internal void SetProject(PCSWMM.TProject value)
	{
		project = value;
	}

	/// <summary>
	/// Stores the SWMM project, then hands it to every PcswmmVectorLayer in the viewer so those
	/// layers refer to the same project; other layer types are left untouched. viewerWnd must
	/// already exist.
	/// </summary>
	internal void SetProjectAndNotifyLayers(PCSWMM.TProject value)
	{
		SetProject(value);
		foreach (TGIS_LayerAbstract item in viewerWnd.Items)
		{
			if (item is PcswmmVectorLayer vectorLayer)
			{
				vectorLayer.AssignProject(value);
			}
		}
	}

	public PCSWMM.EPANET.TProject2 GetEpanetProject()
	{
		return epanetProject;
	}

	private void SetProject2(PCSWMM.EPANET.TProject2 value)
	{
		epanetProject = value;
	}

	/// <summary>
	/// EPANET counterpart of SetProjectAndNotifyLayers, with the same order: store the project
	/// first, then pass it to each PcswmmVectorLayer.
	/// </summary>
	internal void SetProject2AndNotifyLayers(PCSWMM.EPANET.TProject2 value)
	{
		SetProject2(value);
		foreach (TGIS_LayerAbstract item in viewerWnd.Items)
		{
			if (item is PcswmmVectorLayer vectorLayer)
			{
				vectorLayer.AssignProject(value);
			}
		}
	}

	/// <summary>
	/// Chooses by engine rather than by which project is loaded, so the result can be null when the
	/// project for the active engine has not been set.
	/// </summary>
	internal PCSWMM.TBaseProject GetActiveProject()
	{
		if (IsEpanetEngine())
		{
			return GetEpanetProject();
		}
		return GetProject();
	}

	public FileRegistry GetContext()
	{
		return fileRegistry;
	}

	public void SetContext(FileRegistry value)
	{
		fileRegistry = value;
	}

	/// <summary>
	/// These accessors read straight from ModelBridge and throw if it has not been assigned.
	/// </summary>
	internal GClass301 GetSourceSettings()
	{
		return ModelBridge.Options;
	}

	internal RealtimeRunManager GetRealtimeRunManager()
	{
		return ModelBridge.RealtimeRuns;
	}

	internal TransectManager2 GetTransectManager()
	{
		return ModelBridge.Transects;
	}

	internal ReportManager GetReportManager()
	{
		return ModelBridge.Reports;
	}

	internal KmlSettings GetKmlSettings()
	{
		return ModelBridge.ResultsSnapshot;
	}

	internal MeshBuilder GetMeshBuilder()
	{
		return ModelBridge.ChartHost;
	}

	internal RunoffSettings GetRunoffSettings()
	{
		return ModelBridge.Runoff;
	}

	internal ErosionLabels GetErosionLabels()
	{
		return ModelBridge.TimeSeriesCache;
	}

	internal bool GetBoolFlag()
	{
		return IsBusy;
	}

	internal void SetBoolFlag(bool value)
	{
		IsBusy = value;
	}

	/// <summary>
	/// Adds a handler without a lock. It reads the current delegate, builds the combined one and
	/// publishes it with CompareExchange. If another thread replaced the field in the meantime, the
	/// returned value differs from the snapshot and the loop retries from that newer value, so no
	/// concurrent add or remove is lost.
	/// </summary>
	public void AddStateChangedHandler(EventHandlerCallback handler)
	{
		EventHandlerCallback gDelegate = progressStepChanged;
		EventHandlerCallback gDelegate2;
		do
		{
			gDelegate2 = gDelegate;
			EventHandlerCallback value = (EventHandlerCallback)Delegate.Combine(gDelegate2, handler);
			gDelegate = Interlocked.CompareExchange(ref progressStepChanged, value, gDelegate2);
		}
		while ((object)gDelegate != gDelegate2);
	}

	/// <summary>
	/// Same compare-and-retry loop as the add method. Delegate.Remove drops the last matching
	/// occurrence, and removing a handler that was never added leaves the list unchanged.
	/// </summary>
	public void RemoveStateChangedHandler(EventHandlerCallback handler)
	{
		EventHandlerCallback gDelegate = progressStepChanged;
		EventHandlerCallback gDelegate2;
		do
		{
			gDelegate2 = gDelegate;
			EventHandlerCallback value = (EventHandlerCallback)Delegate.Remove(gDelegate2, handler);
			gDelegate = Interlocked.CompareExchange(ref progressStepChanged, value, gDelegate2);
		}
		while ((object)gDelegate != gDelegate2);
	}

	internal int GetProgressStep()
	{
		return pendingCount;
	}

	/// <summary>
	/// Subscribers are notified on every call, even when the value is unchanged; the
	/// null-conditional call makes the no-subscriber case a no-op.
	/// </summary>
	internal void SetProgressStep(int value)
	{
		pendingCount = value;
		this.progressStepChanged?.Invoke(this, new EventArgs());
	}

	/// <summary>
	/// The progress "total" is stored as the bar's Maximum. With no bar, the getter returns 0 and
	/// the setter does nothing.
	/// </summary>
	public int GetProgress()
	{
		if (ProgressBar != null)
		{
			return ProgressBar.Properties.Maximum;
		}
		return 0;
	}

	public void SetProgress(int value)
	{
		if (ProgressBar != null)
		{
			ProgressBar.Properties.Maximum = value;
			// Setting a new total also rewinds the bar to zero, so the bar restarts for each new
			// task.
			ProgressBar.Properties.Value = 0;
		}
	}

	/// <summary>
	/// Null when the layer control is not yet created or when no layer is current.
	/// </summary>
	internal TGIS_Layer GetCurrentLayer()
	{
		return layerCtrl?.gclass283_0.GetCurrentLayer();
	}

	/// <summary>
	/// The layer is packed into a context object so the UI-thread path can run as a parameterless
	/// Action. Invoke blocks the calling thread until MakeLayerCurrent has finished on the UI
	/// thread. On the UI thread the layer is selected directly.
	/// </summary>
	internal void SetCurrentLayer(TGIS_Layer layer)
	{
		LayerRemovalContext context = new LayerRemovalContext();
		context.mainForm = this;
		context.layer = layer;
		if (InvokeRequired)
		{
			Invoke(new Action(context.MakeLayerCurrent));
		}
		else
		{
			layerCtrl.gclass283_0.SelectLayer(context.layer);
		}
	}

	/// <summary>
	/// Null when there is no layer control, no current layer, or the current layer is not a vector
	/// layer, for example a pixel layer.
	/// </summary>
	internal TGIS_LayerVector GetCurrentVectorLayer()
	{
		if (layerCtrl?.gclass283_0.GetCurrentLayer() is TGIS_LayerVector result)
		{
			return result;
		}
		return null;
	}

	public Form GetForm()
	{
		return this;
	}

	internal List<string> GetRecentFiles()
	{
		return ModelBridge.PendingNames;
	}

	internal List<string> GetRecentProjects()
	{
		return ModelBridge.ChainNames;
	}

	internal Dictionary<string, FavoriteTable> GetDefaultSettings()
	{
		return ModelBridge.GraphLookup;
	}

	internal Dictionary<string, MapFavorite> GetMapFavorites()
	{
		return ModelBridge.ProfileByName;
	}

	internal Dictionary<string, GraphFavorite> GetGraphFavorites()
	{
		return ModelBridge.SeriesByName;
	}

	internal Dictionary<string, bool> GetFlagsByName()
	{
		return ModelBridge.FlagByName;
	}

	internal Dictionary<string, bool> GetVisibilityByName()
	{
		return ModelBridge.VisibilityByName;
	}

	internal bool GetSettingsFlag()
	{
		return ModelBridge.HasChanges;
	}

	internal void SetSettingsFlag(bool value)
	{
		ModelBridge.HasChanges = value;
	}

	internal FormScripts ScriptsForm()
	{
		return scriptsForm;
	}

	internal int OuterSplitterWidth()
	{
		return splitOuter.SplitterWidth;
	}

	/// <summary>
	/// Runs once, before the first use of any FormMain static or instance member. Core detection is
	/// not started here, so ProcessorCoreCount returns 0 until DetectProcessorCores runs.
	/// </summary>
	static FormMain()
	{
		InitializeResources(false);
		DetectProcessBitness();
	}
}
