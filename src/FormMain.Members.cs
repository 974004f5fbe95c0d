using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;
using Nevron.UI.WinForm.Controls;
using PCSWMM;
using TatukGIS.NDK;
using TatukGIS.NDK.WinForms;

/// <summary>
/// Members of the main window that its callers and its other files use but no file declared: the
/// fields set while the window builds itself and loads its settings, and the other names under
/// which callers reach a member, each forwarding to the one member that FormMain sets.
/// </summary>
public partial class FormMain
{
	/// <summary>
	/// The folders last used by each kind of file dialog, by slot.
	/// </summary>
	internal LocationPaths locationPaths = new LocationPaths();

	// The map viewer of the map panel; the constructor takes it from MapPanel.
	internal TGIS_ViewerWnd tgis_ViewerWnd_0 { get => viewerWnd; set => viewerWnd = value; }

	internal TGIS_ViewerWnd GisViewer => viewerWnd;

	internal TGIS_ViewerWnd gisViewer => viewerWnd;

	internal TGIS_ViewerWnd Viewer => viewerWnd;

	internal TGIS_ViewerWnd MapViewer => viewerWnd;

	internal TGIS_ViewerWnd ViewerWnd => viewerWnd;

	internal TGIS_ViewerWnd mapViewer => viewerWnd;

	internal TGIS_ViewerWnd m_viewer => viewerWnd;

	internal TGIS_ViewerWnd GIS => viewerWnd;

	// The open project file.
	internal ProjectFile gclass1_0
	{
		get => projectFile;
		set => projectFile = value;
	}

	internal ProjectFile CurrentProjectFile => projectFile;

	internal ProjectFile currentProjectFile => projectFile;

	internal ProjectFile ProjectFile => projectFile;

	internal ProjectFile CurrentProject => projectFile;

	internal ProjectFile Project => projectFile;

	internal ProjectFile State => projectFile;

	internal ProjectFile ScenarioManager => projectFile;

	internal RadarDataManager RadarManager => radarDataManager;

	internal RadarDataManager radarManager => radarDataManager;

	internal RadarDataManager RadarData => radarDataManager;

	internal RadarDataManager radarData => radarDataManager;

	internal ProjectLayerSync gclass27_0
	{
		get => projectLayerSync;
		set => projectLayerSync = value;
	}

	internal ProjectLayerSync LayerSync => projectLayerSync;

	internal ProjectLayerSync layerSync => projectLayerSync;

	internal ProfileTracer gclass34_0
	{
		get => profileTracer;
		set => profileTracer = value;
	}

	internal ProfileTracer Tracer
	{
		get => profileTracer;
		set => profileTracer = value;
	}

	internal PoiLayerManager gclass35_0
	{
		get => poiLayerManager;
		set => poiLayerManager = value;
	}

	internal PoiLayerManager poiManager
	{
		get => poiLayerManager;
		set => poiLayerManager = value;
	}

	internal PoiLayerManager poiLayers => poiLayerManager;

	internal StartupArguments class189_0
	{
		get => startupArguments;
		set => startupArguments = value;
	}

	internal ShapeNameIndex[] shapeIndexes
	{
		get => shapeNameIndexes;
		set => shapeNameIndexes = value;
	}

	internal LocationPaths GetSettings() => locationPaths;

	internal LocationPaths GetFolderSettings() => locationPaths;

	internal LocationPaths GetFolderHistory() => locationPaths;

	internal MeshBuilder Get2DSetup() => GetMeshBuilder();

	internal Dictionary<string, MapFavorite> GetSavedMaps() => GetMapFavorites();

	internal Dictionary<string, GraphFavorite> GetSavedGraphs() => GetGraphFavorites();

	internal Dictionary<string, GraphFavorite> GetFavorites() => GetGraphFavorites();

	// IProjectProvider and IProgressBar members under their other names.
	internal TProject imethod_0() => GetProject();

	internal void imethod_15(int value, int doEvents) => SetRange(value, doEvents);

	internal void imethod_16(int value) => Step(value);

	internal void RestoreExtent(bool animate, TGIS_Extent extent) => ZoomToExtent(extent, animate);

	/// <summary>
	/// Shows the extent on the map; ZoomToExtent calls it on the UI thread. The viewer sets the
	/// extent at once, so animate changes nothing.
	/// </summary>
	private void SetVisibleExtent(TGIS_Extent extent, bool animate)
	{
		tgis_ViewerWnd_0.VisibleExtent = extent;
	}

	internal void SetProgressValue(int value) => Step(value);

	internal void EndProgress() => CloseBar();

	internal bool IsSwmmModel() => IsSwmmEngine();

	internal bool IsEpanetModel() => IsEpanetEngine();

	internal bool IsEpanetProject() => IsEpanetEngine();

	internal TGIS_Layer GetSelectedLayer() => GetCurrentLayer();

	internal static void ApplyFormStyle(Form form) => ApplyButtonTheme(form);

	internal static void ApplyDialogStyle(Form form) => ApplyButtonTheme(form);

	internal static void ApplyFormTheme(Form form) => ApplyButtonTheme(form);

	internal static void ApplyDialogTheme(Form form) => ApplyButtonTheme(form);

	internal static void ApplyFormScaling(Form form) => ApplyButtonTheme(form);

	internal static void ApplyDialogScaling(Form form) => ApplyButtonTheme(form);

	internal static void ApplyFormSettings(Form form) => ApplyButtonTheme(form);

	internal static void ApplyDialogSettings(Form form) => ApplyButtonTheme(form);

	// Panel colours, set by ApplyColorScheme and when the settings load.
	internal Color windowColor;

	internal Color errorColor;

	internal Color warningColor;

	internal Color okColor;

	internal Color color_3 { get => windowColor; set => windowColor = value; }

	internal Color PanelColor => windowColor;

	internal Color statusErrorColor => errorColor;

	internal Color statusWarningColor => warningColor;

	internal Color statusOkColor => okColor;

	// The height of list rows, set when the settings load.
	internal int rowHeight;

	internal int ListItemHeight => rowHeight;

	internal int int_16
	{
		get => rowHeight;
		set => rowHeight = value;
	}

	// The docked panels' tabs, created in InitializeControls.
	internal DraggableTab mapTab
	{
		get => draggableTab1;
		set => draggableTab1 = value;
	}

	internal DraggableTab profileTab
	{
		get => draggableTab2;
		set => draggableTab2 = value;
	}

	internal DraggableTab graphTab
	{
		get => draggableTab3;
		set => draggableTab3 = value;
	}

	internal DraggableTab tableTab
	{
		get => draggableTab4;
		set => draggableTab4 = value;
	}

	internal DraggableTab docTab
	{
		get => draggableTab5;
		set => draggableTab5 = value;
	}

	internal DraggableTab scriptsTab
	{
		get => draggableTab6;
		set => draggableTab6 = value;
	}

	internal DraggableTab detailsTab
	{
		get => draggableTab7;
		set => draggableTab7 = value;
	}

	internal DraggableTab statusTab
	{
		get => draggableTab8;
		set => draggableTab8 = value;
	}

	internal DraggableTab attributesTab
	{
		get => draggableTab9;
		set => draggableTab9 = value;
	}

	internal DraggableTab notesPanelTab
	{
		get => draggableTab10;
		set => draggableTab10 = value;
	}

	internal DraggableTab projectTab
	{
		get => draggableTab12;
		set => draggableTab12 = value;
	}

	internal DraggableTab gclass280_10
	{
		get => draggableTab11;
		set => draggableTab11 = value;
	}

	// The tab strips and the toolbar of the top bar, created in InitializeToolbars.
	internal TabStrip gcontrol11_0
	{
		get => tabStrip1;
		set => tabStrip1 = value;
	}

	internal TabStrip gcontrol11_2
	{
		get => tabStrip3;
		set => tabStrip3 = value;
	}

	internal StyledToolbar gclass113_0
	{
		get => styledToolbar;
		set => styledToolbar = value;
	}

	internal StatusButton StatusButtonWarning => extraStatusButton1;

	internal StatusButton StatusButtonExtra
	{
		get => extraStatusButton1;
		set => extraStatusButton1 = value;
	}

	internal StatusButton statusButton_4
	{
		get => csStatusButton;
		set => csStatusButton = value;
	}

	internal StatusButton statusButton_5
	{
		get => projectStatusButton;
		set => projectStatusButton = value;
	}

	internal StatusButton statusButton_6
	{
		get => StatusButton;
		set => StatusButton = value;
	}

	internal StatusButton statusButton_7
	{
		get => extraStatusButton2;
		set => extraStatusButton2 = value;
	}

	internal StatusButton statusButton_8
	{
		get => extraStatusButton3;
		set => extraStatusButton3 = value;
	}

	internal NStatusBarPanel staWarning => statusPanel1;

	internal NStatusBarPanel extraStatusPanel
	{
		get => statusPanel1;
		set => statusPanel1 = value;
	}

	internal NStatusBarPanel nstatusBarPanel_1
	{
		get => statusPanel2;
		set => statusPanel2 = value;
	}

	internal NStatusBarPanel nstatusBarPanel_2
	{
		get => statusPanel3;
		set => statusPanel3 = value;
	}

	internal NProgressBar radarProgressBar
	{
		get => secondaryProgressBar;
		set => secondaryProgressBar = value;
	}

	internal NWaitingBar radarWaitingBar
	{
		get => waitingBar;
		set => waitingBar = value;
	}

	// The context menus, created with the toolbars.
	internal TimedContextMenu gclass84_0
	{
		get => contextMenu1;
		set => contextMenu1 = value;
	}

	internal TimedContextMenu gclass84_1
	{
		get => contextMenu2;
		set => contextMenu2 = value;
	}

	internal TimedContextMenu gclass84_2
	{
		get => contextMenu3;
		set => contextMenu3 = value;
	}

	internal TimedContextMenu gclass84_3
	{
		get => contextMenu4;
		set => contextMenu4 = value;
	}

	internal TimedContextMenu gclass84_4
	{
		get => contextMenu5;
		set => contextMenu5 = value;
	}

	internal TimedContextMenu gclass84_5
	{
		get => contextMenu6;
		set => contextMenu6 = value;
	}

	internal TimedContextMenu gclass84_6
	{
		get => contextMenu7;
		set => contextMenu7 = value;
	}

	// Map editing state.
	internal TGIS_LayerVector tgis_LayerVector_0
	{
		get => workingLayer;
		set => workingLayer = value;
	}

	internal TGIS_Point tgis_Point_0
	{
		get => lastMapPoint;
		set => lastMapPoint = value;
	}

	internal TGIS_Point tgis_Point_1
	{
		get => secondMapPoint;
		set => secondMapPoint = value;
	}

	internal TGIS_ShapeArc tgis_ShapeArc_0
	{
		get => editedArc;
		set => editedArc = value;
	}

	internal TGIS_Shape tgis_Shape_0
	{
		get => currentShape;
		set => currentShape = value;
	}

	internal TGIS_Shape tgis_Shape_1
	{
		get => firstShape;
		set => firstShape = value;
	}

	internal TGIS_Shape tgis_Shape_2
	{
		get => secondShape;
		set => secondShape = value;
	}

	internal TGIS_Extent tgis_Extent_0
	{
		get => savedExtent;
		set => savedExtent = value;
	}

	internal static TGIS_CSCoordinateSystem tgis_CSCoordinateSystem_0 => wgs84CoordinateSystem;

	internal TGIS_CSCoordinateSystem tgis_CSCoordinateSystem_1
	{
		get => secondaryCoordinateSystem;
		set => secondaryCoordinateSystem = value;
	}

	internal TGIS_CSCoordinateSystem projectCoordinateSystem
	{
		get => secondaryCoordinateSystem;
		set => secondaryCoordinateSystem = value;
	}

	internal Size size_1
	{
		get => savedSize;
		set => savedSize = value;
	}

	internal FormWelcome formWelcome_0
	{
		get => welcomeForm;
		set => welcomeForm = value;
	}

	private ProjectKind enum2_0
	{
		get => projectKind;
		set => projectKind = value;
	}

	internal FieldCatalog.MapUnitKind MapUnits => mapUnitKind;

	internal FieldCatalog.MapUnitKind mapUnits
	{
		get => mapUnitKind;
		set => mapUnitKind = value;
	}

	internal FieldCatalog.MapUnitKind genum0_0
	{
		get => mapUnitKind;
		set => mapUnitKind = value;
	}

	internal ReportSection genum49_0
	{
		get => activeSection;
		set => activeSection = value;
	}

	internal DateTimeFormatInfo dateFormat
	{
		get => dateTimeFormat;
		set => dateTimeFormat = value;
	}

	internal List<int> selectedIndexes
	{
		get => indexList;
		set => indexList = value;
	}

	internal Process currentProcess
	{
		get => childProcess;
		set => childProcess = value;
	}

	internal Process hostProcess => childProcess;

	internal Process mainProcess => childProcess;

	internal IndexSetHelper class344_0
	{
		get => indexSetHelper;
		set => indexSetHelper = value;
	}

	internal LayerInfo2 gclass57_0
	{
		get => currentLayerInfo;
		set => currentLayerInfo = value;
	}

	internal Control7 splitterControl => extraControl;

	// Set while the constructor runs.
	private bool isStarting;

	// Status bar panel widths, measured when the settings load.
	private int unitLabelWidth;

	private int modeLabelWidth;

	private int InstanceCount;

	private int projectionLabelWidth;

	private int versionLabelWidth;

	// File dialog filters, built by BuildFileFilters.
	private string vectorFileFilter
	{
		get => textValue3;
		set => textValue3 = value;
	}

	internal string pixelFileFilter;

	internal string LayerFileFilter => OpenFileFilter;

	// Values read from the user settings.
	private string fileVersion;

	private string tempFolder;

	private int coreCount;

	private bool useGrid;

	internal bool bool_28
	{
		get => useGrid;
		set => useGrid = value;
	}

	private bool autoRefreshEnabled;

	private int mouseWheelSpeed;

	private Color selectionColor;

	internal Color SelectionColor => selectionColor;

	private Color inletLineColor;

	private Color obstructionsLineColor;

	// Splitters moved by the user rather than by code.
	private bool outerSplitterDragged;

	private bool innerSplitterDragged;

	// The shape under the mouse pointer.
	private TGIS_Shape hoverShape;

	private int hoverIndex;

	// The fire flow script's window, kept so that it is shown again instead of opened twice.
	private Form fireFlowForm;

	internal string newProjectFolder
	{
		get => statusText1;
		set => statusText1 = value;
	}

	internal string string_49
	{
		get => newProjectFolder;
		set => newProjectFolder = value;
	}

	private bool useTabDelimited;

	internal bool bool_18
	{
		get => useTabDelimited;
		set => useTabDelimited = value;
	}

	private bool checkDefaultEnabled;

	// Profile tracing and map drawing options, read from the user settings.
	internal bool downstreamPathwayOnlyEnabled;

	internal bool avoidOutletsEnabled;

	internal bool IsDownstreamTraceOnly => downstreamPathwayOnlyEnabled;

	internal bool AvoidOutlets
	{
		get => avoidOutletsEnabled;
		set => avoidOutletsEnabled = value;
	}

	internal bool IsAvoidingOutlets => avoidOutletsEnabled;

	internal bool drawOutletLine;

	internal bool ShowOutletLinks
	{
		get => drawOutletLine;
		set => drawOutletLine = value;
	}

	internal bool drawInletLine;

	internal bool ShowInletArrows => drawInletLine;

	internal bool drawObstructions;

	private string runoffLabel => localizedLabel2;

	private string routingLabel => localizedLabel3;

	private string groundwaterLabel => localizedLabel4;

	private string surchargeLabel => localizedLabel5;

	private string floodingLabel => AppDataFolder;

	internal static string MissingValueText => localizedLabel6;

	internal static string NotAvailableText => localizedLabel6;

	internal static string noDataStr => localizedLabel6;

	internal static string NullDisplayText => localizedLabel6;

	private string notAvailableText => localizedLabel6;

	// The program's folder, set at start-up.
	internal static string string_60
	{
		get => sharedText;
		set => sharedText = value;
	}
}
