using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Text;
using System.Windows.Forms;
using Nevron.UI.WinForm.Controls;
using PCSWMM;
using TatukGIS.NDK;
using TatukGIS.NDK.WinForms;

/// <summary>
/// More members of the main window that callers reach under names no file declared: the shape
/// look-ups by name over the per-type name indexes, the managers the window holds under the
/// names their callers use, and the dialog set-up helpers, each forwarding to the member that
/// does the work.
/// </summary>
public partial class FormMain
{
	// Shape look-ups by name. The window keeps one ShapeNameIndex per object type, indexed as
	// AppConstants.ObjectTypeNames: 0 subcatchments, 1 to 4 nodes, 5 to 9 links.
	private const int FirstNodeIndex = 1;

	private const int LastNodeIndex = 4;

	private const int FirstLinkIndex = 5;

	private const int LastLinkIndex = 9;

	internal FormMain ShapeLookup => this;

	internal FormMain shapeLookup => this;

	internal FormMain ShapeIndex => this;

	internal FormMain shapeIndex => this;

	internal FormMain m_existingShapeIDs => this;

	internal FormMain ShapeFinder => this;

	internal FormMain ShapeCache => this;

	internal FormMain NodeIndex => this;

	internal FormMain Network => this;

	internal FormMain MapLayers => this;

	internal FormMain ModelIndex => this;

	internal FormMain Model => this;

	internal FormMain MapData => this;

	internal FormMain GetNetwork() => this;

	private TGIS_Shape FindShapeInRange(int first, int last, string name)
	{
		if (shapeNameIndexes == null || string.IsNullOrEmpty(name))
		{
			return null;
		}
		for (int i = first; i <= last && i < shapeNameIndexes.Length; i++)
		{
			TGIS_Shape shape = FindShape(i, name);
			if (shape != null)
			{
				return shape;
			}
		}
		return null;
	}

	internal TGIS_Shape FindNodeShape(string name) => gclass27_0.FindShapeInAnyLayer(name);

	internal TGIS_Shape FindLinkShape(string name) => gclass27_0.FindShapeInLinkLayers(name);

	internal TGIS_Shape FindNodeShape(int index, string name) => FindShape(index, name);

	internal TGIS_Shape FindLinkShape(int index, string name) => FindShape(index, name);

	internal TGIS_Shape FindNode(int index, string name) => FindShape(index, name);

	internal TGIS_Shape FindLink(int index, string name) => FindShape(index, name);

	internal TGIS_Shape FindSubcatchment(string name) => FindShape(0, name);

	internal TGIS_Shape FindConduitShape(string name) => FindShape(FirstLinkIndex, name);

	internal TGIS_Shape FindShapeByName(int index, string name) => FindShape(index, name);

	internal TGIS_Shape GetShapeByName(int index, string name) => FindShape(index, name);

	internal TGIS_Shape GetLinkShapeByName(int index, string name) => FindShape(index, name);

	internal TGIS_Shape FindExtendedShape(int index, string name) => FindShape(index, name);

	internal TGIS_Shape FindDefaultShape(string name) => FindShape(0, name);

	internal TGIS_Shape GetLinkShape(string name) => FindLinkShape(name);

	// Any object type: subcatchments, then nodes, then links.
	internal TGIS_Shape FindShape(string name) => FindShapeInRange(0, LastLinkIndex, name);

	internal TGIS_Shape FindShapeByName(string name) => FindShape(name);

	// Registers the shape's name in the name index of its layer.
	internal void PrepareShape(TGIS_Shape shape) => ApplyShapeSettings(shape);

	// A new shape of a model layer becomes a model object, its name indexed (see ProcessNewShape).
	internal void RegisterShape(TGIS_Shape shape, bool overwrite, StringBuilder messages, List<PCSWMM.LyrProp.TField> fields) => gclass27_0.ProcessNewShape(shape, overwrite, messages, fields);

	internal ShapeNameIndex[] LayerBindings => shapeNameIndexes;

	internal ShapeNameIndex[] ShapeNameIndexes => shapeNameIndexes;

	// Shape attribute writers under their other names.
	internal string SetShapeFieldValue(TGIS_Shape shape, string field, object value, bool refresh, List<PCSWMM.LyrProp.TField> fields, bool updateModel) => SetShapeAttribute(shape, field, value, refresh, fields, updateModel);

	internal string SetShapeValue(TGIS_Shape shape, string field, object value, bool refresh, List<PCSWMM.LyrProp.TField> fields, bool updateModel) => SetShapeAttribute(shape, field, value, refresh, fields, updateModel);

	internal string SetShapeField(TGIS_Shape shape, string field, object value, bool refresh, List<PCSWMM.LyrProp.TField> fields, bool updateModel) => SetShapeAttribute(shape, field, value, refresh, fields, updateModel);

	// The managers the window holds, under the names their callers use.
	internal MeshBuilder Get2DManager() => GetMeshBuilder();

	internal MeshBuilder GetMeshSettings() => GetMeshBuilder();

	internal RadarDataManager m_SI => radarDataManager;

	internal AnalysisState displaySettings => ModelBridge;

	internal ProjectFile ActiveProject => projectFile;

	internal ProjectFile ProjectFiles => projectFile;

	internal ProjectFile projectFiles => projectFile;

	internal ProjectFile CurrentOutput => projectFile;

	internal ProjectFile CurrentModel => projectFile;

	internal ProjectFile Settings => projectFile;

	internal ProjectFile Workspace => projectFile;

	internal ProjectFile projectInfo => projectFile;

	internal ProjectFile ProjectPaths => projectFile;

	internal ProjectFile Simulation => projectFile;

	internal ProjectFile swmmProject => projectFile;

	internal ProjectFile EngineSettings => projectFile;

	internal TProject swmmNetwork => GetProject();

	// Dialog set-up: the dialogs take the main window's font and button look.
	internal static void AdjustFormLayout(Form form) => ApplyButtonTheme(form);

	internal static void ApplyChildFormStyle(Form form) => ApplyButtonTheme(form);

	internal static void ApplyControlStyle(Control control) => ApplyButtonTheme(control);

	internal static void ApplyDefaultFont(Form form) => ApplyButtonTheme(form);

	internal static void ApplyDialogLayout(Form form) => ApplyButtonTheme(form);

	internal static void ApplyFormLayout(Form form) => ApplyButtonTheme(form);

	internal static void ApplyTheme(Form form) => ApplyButtonTheme(form);

	internal static void ApplyUiFont(Form form) => ApplyButtonTheme(form);

	internal static void ArrangeForm(Form form) => ApplyButtonTheme(form);

	internal static void CenterForm(Form form) => ApplyButtonTheme(form);

	internal static void CloseDialog(Form form) => ApplyButtonTheme(form);

	internal static void FormCommonInit(Form form) => ApplyButtonTheme(form);

	internal static void HandleDialogForm(Form form) => ApplyButtonTheme(form);

	internal static void InitializeDialog(Form form) => ApplyButtonTheme(form);

	internal static void InitializeForm(Form form) => ApplyButtonTheme(form);

	internal static void InitializeFormStyle(Form form) => ApplyButtonTheme(form);

	internal static void InitializePopupControl(Control control) => ApplyButtonTheme(control);

	internal static void OpenHelp(Form form) => ApplyButtonTheme(form);

	internal static void PrepareDialog(Form form) => ApplyButtonTheme(form);

	internal static void PrepareForm(Form form) => ApplyButtonTheme(form);

	internal static void RegisterChildForm(Form form) => ApplyButtonTheme(form);

	internal static void RegisterOpenForm(Form form) => ApplyButtonTheme(form);

	internal static void ScaleControlFonts(Control control) => ApplyButtonTheme(control);

	internal static void ScaleForm(Form form) => ApplyButtonTheme(form);

	internal static void SetIconForFormToMainFormIcon(Form form) => ApplyButtonTheme(form);

	internal static void SetScreenshotPage(Form form) => ApplyButtonTheme(form);

	internal static void SetupDialog(Form form) => ApplyButtonTheme(form);

	internal static void SetupForm(Form form) => ApplyButtonTheme(form);

	internal static void ShowFormHelp(Form form) => ApplyButtonTheme(form);

	internal static void ShowHelp(Form form) => ApplyButtonTheme(form);

	/// <summary>
	/// Lets the Escape key close the form.
	/// </summary>
	internal static void AddEscape(Form form)
	{
		form.KeyPreview = true;
		form.KeyDown += (sender, e) =>
		{
			if (e.KeyCode == Keys.Escape)
			{
				form.Close();
			}
		};
	}

	/// <summary>
	/// Places the form at the top right corner of the map, so that it leaves the map visible.
	/// </summary>
	internal static void SetLocationTopRightExtentForm(Form form)
	{
		FormMain main = AppContext.MainForm;
		if (main?.viewerWnd == null)
		{
			return;
		}
		Point topRight = main.viewerWnd.PointToScreen(new Point(main.viewerWnd.Width, 0));
		form.StartPosition = FormStartPosition.Manual;
		form.Location = new Point(topRight.X - form.Width, topRight.Y);
	}

	internal bool IsProjectOpen() => HasOpenProject();

	internal bool IsModelOpen() => GetActiveProject() != null;

	/// <summary>
	/// True when the project's engine is SWMM 5.2.1 or later.
	/// </summary>
	internal bool IsSwmm521OrLater()
	{
		if (gclass1_0 == null)
		{
			return false;
		}
		return SwmmVersions.GetNumber(gclass1_0.swmmVersion) >= 52001;
	}

	internal void ShowReport(string text, string caption) => WriteLogMessage(text, caption);

	internal void ShowTextReport(string text, string caption) => WriteLogMessage(text, caption);

	internal void ShowMessageLog(string text, string caption) => WriteLogMessage(text, caption);

	internal void ShowMessage(string text, string caption = null) => WriteLogMessage(text, caption ?? AppConstants.ApplicationTitle);

	internal void ShowError(string text) => ShowErrorSafe(text);

	// The radar status panel's waiting bar.
	internal void ShowStatus(string text) => ShowRadarWait(text);

	internal void ClearStatus() => HideRadarWait();

	internal void HideStatus() => HideRadarWait();

	internal bool IsProjectLayer(string layerName) => GetLayerNameIndex(layerName) >= 0;

	internal void RefreshMap(bool refresh = true) => RefreshViewer();

	internal void InvalidateMap() => RefreshViewer();

	// Set while a remote computer's run request is served (RemoteListener) and while a
	// sensitivity run holds the computer.
	internal bool isServingRemoteRun;

	// The number of jobs the remote computer asked for.
	internal int remoteJobCount;

	// Set by SetBusy while a run goes on; IsRunning reads it.
	private bool isBusy;

	// Set while a map refresh is deferred; the refresh is made when it is cleared.
	internal bool isRefreshDeferred;

	// Whether a run is resumed, from the start-up arguments.
	internal bool resumeRun;

	// The tab page last shown by the open layer dialog.
	internal int lastOpenLayerTab;

	// The tab strips: the main strip of the top bar, the left panel's and the right panel's.
	internal TabStrip mainTabStrip => tabStrip2;

	internal TabStrip leftTabStrip => tabStrip1;

	internal TabStrip bottomTabStrip => tabStrip3;

	// The panels' tabs under the names of the layout code.
	internal DraggableTab timeSeriesTab => draggableTab6;

	internal DraggableTab scenarioTab => draggableTab7;

	internal DraggableTab reportTab => draggableTab5;

	internal DraggableTab outputTab => draggableTab9;

	internal DraggableTab consoleTab => draggableTab10;

	internal DraggableTab logTab => draggableTab10;

	// The radar rainfall (.rap) project.
	internal RadarDataManager rapProject => radarDataManager;

	// The map's animation control.
	internal MapControl GetAnimator() => MapPanel;

	// The callers of the layer manager ask about the model's own layers and look their shapes up
	// by name, which the window does itself.
	internal FormMain GetLayerManager() => this;

	internal FileRegistry ResultSets => fileRegistry;

	internal ShapeEditHelper GetShapeEditor() => ShapeEditor;

	internal LayoutManager workspaceLayout => layoutManager;

	internal TProject GetProjectSettings() => GetProject();

	internal TBaseProject GetModel() => GetActiveProject();

	internal ProjectFile GetEditPermission() => projectFile;

	internal RealtimeRunManager GetRunManager() => GetRealtimeRunManager();

	internal RealtimeRunManager GetSimulationRunner() => GetRealtimeRunManager();

	internal RealtimeRunManager GetSimulation() => GetRealtimeRunManager();

	internal RealtimeRunManager GetRunController() => GetRealtimeRunManager();

	internal RunoffSettings GetArmModule() => GetRunoffSettings();

	internal RunoffSettings GetArmController() => GetRunoffSettings();

	internal RunoffSettings GetSecondaryLayers() => GetRunoffSettings();

	internal RunoffSettings GetLayerCatalog() => GetRunoffSettings();

	internal RunoffSettings GetRunoffModule() => GetRunoffSettings();

	internal RunoffSettings GetRunoffOptions() => GetRunoffSettings();

	internal RunoffSettings GetToolbar() => GetRunoffSettings();

	internal MeshBuilder GetTwoDModel() => GetMeshBuilder();

	internal MeshBuilder GetTwoDModule() => GetMeshBuilder();

	internal MeshBuilder GetModelOptions() => GetMeshBuilder();

	internal MeshBuilder GetResultsReader() => GetMeshBuilder();

	internal MeshBuilder GetThemeManager() => GetMeshBuilder();

	internal MeshBuilder Get2DModule() => GetMeshBuilder();

	internal ProfileView ProfilePanel => HydraulicPanel;

	// The window is the host of its docked panels.
	internal FormMain dockHost => this;

	internal void ApplyLayout() => LayoutPanels();

	// Cleared once the window has loaded.
	private bool isLoading = true;

	// Whether the file associations are checked at start-up, read from the user settings.
	private bool bool_17
	{
		get => checkDefaultEnabled;
		set => checkDefaultEnabled = value;
	}

	// The same LayoutManager under the name the project-opening code uses.
	private LayoutManager titleManager => layoutManager;

	// The window layout files: "1" for one screen, "2" for several.
	private const string SingleScreenLayout = Swmm5ProjectLayout1;

	private const string MultiScreenLayout = Swmm5ProjectLayout2;

	private const string SingleScreenTableLayout = RapProjectLayout1;

	private const string MultiScreenTspLayout = TspProjectLayout2;

	private const string ProjectLayout1 = Swmm5ProjectLayout1;

	private const string ProjectLayout2 = Swmm5ProjectLayout2;

	private const string ProjectLayout3 = RapProjectLayout1;

	private const string ProjectLayout6 = TspProjectLayout2;

	// The version panel's caption, measured with a sample version number.
	private static string versionPrefix => VersionLabel();

	// The context menu made with the toolbars.
	private TimedContextMenu timedMenu;

	// The layer whose shape was last under the pointer; cleared with the project.
	private TGIS_LayerVector hoverLayer;

	// Set while the measure tool draws.
	private bool IsMeasuring;

	/// <summary>
	/// The map's mouse-move handler: a video region editor that owns the viewer takes every move; in
	/// the edit modes a move without a button hit-tests Adjust's handle (or moves the Rotate/Translate
	/// pick marker), a left-button move while a press on the handle holds the viewer in
	/// user-defined mode drags the vertex, and one while a press on Rotate's pivot or arm or
	/// Translate's base or target holds it in Edit mode drags that handle. While no button is held,
	/// the hover timer starts again, so that the tooltip of the shape under the pointer shows once
	/// the pointer rests.
	/// </summary>
	private void gisViewer_MouseMove(object sender, MouseEventArgs e)
	{
		if (tgis_ViewerWnd_0.Tag is VideoRegionEditor regionEditor)
		{
			regionEditor.OnMouseMove(e);
		}
		else if (!IsBusy && MapPanel.EditCommand.Checked)
		{
			TGIS_Point mapPoint = tgis_ViewerWnd_0.ScreenToMap(e.Location);
			if (e.Button == MouseButtons.None)
			{
				MapPanel.HandleMouseMove(mapPoint, e.Location);
			}
			else if (e.Button == MouseButtons.Left && tgis_ViewerWnd_0.Mode == TGIS_ViewerMode.UserDefined)
			{
				MapPanel.MoveDragHandles(mapPoint);
			}
			else if (e.Button == MouseButtons.Left && tgis_ViewerWnd_0.Mode == TGIS_ViewerMode.Edit && MapPanel.IsPolygonToolActive())
			{
				MapPanel.HandleRotateMouseMove(mapPoint);
			}
			else if (e.Button == MouseButtons.Left && tgis_ViewerWnd_0.Mode == TGIS_ViewerMode.Edit && MapPanel.IsLineToolActive())
			{
				MapPanel.HandleMouseDrag(mapPoint);
			}
		}
		if (IsBusy || HoverTimer == null || e.Button != MouseButtons.None)
		{
			return;
		}
		if (HoverTimer.Enabled)
		{
			HoverTimer.Stop();
			HoverTimer.Start();
		}
	}

	// Tools that take the map's mouse-move for a while hand it back through this name.
	internal void Viewer_MouseMove(object sender, MouseEventArgs e) => gisViewer_MouseMove(sender, e);

	// The folders last used by the file dialogs.
	internal LocationPaths GetUserSettings() => locationPaths;

	// The column settings the layer wizard keeps per layer name.
	internal Dictionary<string, ColumnInfo3> LayerWizardSettings => columnInfos;

	internal TabStrip tabStrip => tabStrip2;

	internal ProjectFile swmmModel => projectFile;

	internal KmlSettings GetKmlExporter() => GetKmlSettings();

	internal ProjectControl projectWindow => ProjectCtrl;

	internal ProfileView GetViewState() => HydraulicPanel;

	internal void RefreshPanels(bool checkResults) => RefreshStatus(checkResults);

	internal void SelectNodeByName(string name) => SetShapeSelected(FindNodeShape(name), true);

	// The open result and time series files.
	internal FileRegistry GetGraphSettings() => fileRegistry;

	internal FileRegistry GetFileCollection() => fileRegistry;

	internal ProjectControl GetProjectPanel() => ProjectCtrl;

	internal void SetCurrentTime(double time) => SetGraphTime(time);

	internal void RefreshViews() => RefreshAllViews(false);

	// The number of runs this computer takes from a remote request.
	internal int int_11 => coreCount;

	// Passed to RegisterLayer for the layers the layer panel adds; cleared by the layer manager.
	internal bool bool_8;

	internal bool TryGetEditableLayer(out TGIS_LayerVector layer)
	{
		layer = GetCurrentVectorLayer();
		return layer != null;
	}

	/// <summary>
	/// Opens the find and replace dialog; with ignoreSelection it works on the whole layer.
	/// </summary>
	internal void ShowReplaceDialog(bool ignoreSelection)
	{
		FormReplace form = new FormReplace(this, ignoreSelection);
		form.ShowDialog();
		form.Dispose();
		// Auto-expression closes the dialog with the field in Tag and its text in Expression; the
		// dialog's layer is the current one.
		if (form.Tag is PCSWMM.LyrProp.TField field)
		{
			ReplaceFieldValues(GetCurrentLayer() as TGIS_LayerVector, field, form.Expression);
		}
	}

	internal MapControl MapControl => MapPanel;

	// The map's animation control.
	internal Configure AnimationTab => MapPanel?.AnimateControl;

	internal StatusDetail StatusDetail => DetailsPanel;

	internal ShapeNameIndex[] LayerIndexes => shapeNameIndexes;

	internal string GetChineseFontName() => GetFontName();

	internal TGIS_Layer GetActiveLayer() => GetCurrentLayer();

	internal void SetActiveLayer(TGIS_Layer layer) => SetCurrentLayer(layer);

	internal bool IsEditing() => IsEditingActive;

	internal bool CanUndo() => CanGoBack();

	internal void RefreshAttributeTable() => RefreshAttributesNow();

	// The radar import's progress bar in the status bar.
	internal void BeginProgress(string text, int maximum) => ShowRadarProgress(text, maximum);

	internal void StartProgress(string text, int maximum) => ShowRadarProgress(text, maximum);

	internal void UpdateProgress(int value) => SetRadarProgressValue(value);

	internal TGIS_ViewerWnd TGIS => viewerWnd;

	internal DateTimeFormatInfo DateFormat => dateTimeFormat;

	// The program's folder and the user's name.
	internal static string ApplicationFolder => string_60;

	internal static string UserName => userDisplayName;

	// Marks the project modified and refreshes its save and run status.
	internal void SetProjectChanged(bool changed) => RefreshStatusSafe(changed);

	internal void method_487(bool checkResults) => RefreshStatusSafe(checkResults);

	internal void MarkModified(bool changed) => SetProjectChanged(changed);

	// The remembered folders, by slot.
	internal LocationPaths GetMapControl() => locationPaths;

	internal GigaChart GraphPanel => Graph;

	internal ProjectControl ProjectPanel => ProjectCtrl;

	internal GISTable TablePanel => GIStable;

	internal LayerGalleryPanel LayerTree => layerCtrl.LayerTree;

	internal ProfileView GetProfilePanel() => HydraulicPanel;

	internal void ShowAttributePanel() => ShowAttributes();

	// The docked panels' tabs under the names of the docking code.
	internal DraggableTab MapDock => draggableTab1;

	internal DraggableTab ProfileDock => draggableTab2;

	internal DraggableTab GraphDock => draggableTab3;

	internal DraggableTab DocumentationDock => draggableTab5;

	internal DraggableTab DetailsDock => draggableTab7;

	internal DraggableTab StatusDock => draggableTab8;

	internal DraggableTab graphDock => draggableTab3;

	internal DraggableTab graphDockWindow => draggableTab3;

	internal DraggableTab detailsDockWindow => draggableTab7;

	internal DraggableTab statusDockWindow => draggableTab8;

	internal DraggableTab projectDockWindow => draggableTab12;

	private DraggableTab mapPane => draggableTab1;

	private DraggableTab hydraulicPane => draggableTab2;

	private DraggableTab graphPane => draggableTab3;

	private DraggableTab detailsPane => draggableTab7;

	private DraggableTab rightStatusPane => draggableTab8;

	// The extra status button and its panel.
	private StatusButton StatusButtonQuaternary => extraStatusButton1;

	private Nevron.UI.WinForm.Controls.NStatusBarPanel staExtra => statusPanel1;

	internal RealtimeRunManager GetRealtimeManager() => GetRealtimeRunManager();

	private AnalysisState GetMapSettings() => ModelBridge;

	// An owned dialog comes back to the front when the window is activated.
	private void RefreshActiveState() => ActivateModalOwnedForm();

	// Set while the panels' updates are suspended.
	private bool updateSuspended;

	internal FormMain objectFinder => this;

	internal TGIS_Shape FindNode(string name) => FindNodeShape(name);

	/// <summary>
	/// Reads the shape names of each object type's layer into its name index again.
	/// </summary>
	internal void Rebuild()
	{
		if (shapeNameIndexes == null)
		{
			return;
		}
		for (int i = 0; i < shapeNameIndexes.Length; i++)
		{
			TGIS_LayerVector layer = GetLayerByIndex(i);
			if (layer != null)
			{
				shapeNameIndexes[i].Load(layer);
			}
			else
			{
				shapeNameIndexes[i].Reset(true);
			}
		}
	}

	internal string OpenLayer(string path, bool register) => AddLayerFromFile(path, register);

	internal RealtimeRunManager GetRealtimeSettings() => GetRealtimeRunManager();

	internal RealtimeRunManager RealtimeService => GetRealtimeRunManager();

	internal ReportManager ReportScheduler => GetReportManager();

	internal FileRegistry GetResultsManager() => fileRegistry;

	internal FileRegistry GetResultsProvider() => fileRegistry;

	// The status bar button that shows the project's flow units, made by CreateCfsButton.
	private StatusButton flowUnitsButton => statusButton_8;

	// A click of the select tool selects the shape of the current vector layer under the point.
	private void SelectShapeAtClick(TGIS_Point point)
	{
		TGIS_LayerVector layer = GetCurrentVectorLayer();
		if (layer != null)
		{
			SelectShapeAtPoint(layer, point);
		}
	}

	// After a layer command the table shows the current layer again.
	internal void RefreshUi() => ApplyStableState();

	// The name indexes, emptied when the project closes.
	private ShapeNameIndex[] toolStates => shapeNameIndexes;

	// The saved maps, graphs and name flags, emptied when the project closes.
	private Dictionary<string, MapFavorite> GetSelectedNodes() => GetMapFavorites();

	private Dictionary<string, GraphFavorite> GetSelectedLinks() => GetGraphFavorites();

	private Dictionary<string, bool> GetSelectedSubcatchments() => GetFlagsByName();

	private Dictionary<string, bool> GetSelectedShapes() => GetVisibilityByName();

	// The main tab strip, whose tabs the saved layout lists.
	private TabStrip dockPanel => tabStrip2;

	/// <summary>
	/// True for the fields that place a link between its end nodes (the inlet and outlet node of
	/// the link layers, 5 to 9).
	/// </summary>
	internal bool IsLinkGeometryField(int layerType, string fieldName)
	{
		if (layerType < FirstLinkIndex || layerType > LastLinkIndex)
		{
			return false;
		}
		return AppHelpers.EqualsIgnoreCaseTrimmed(fieldName, "InletNode") || AppHelpers.EqualsIgnoreCaseTrimmed(fieldName, "OutletNode");
	}

	internal RadarDataManager RadarDataManager => radarDataManager;

	internal GISTable AttributeTable => GIStable;

	internal GISTable tablesPanel => GIStable;

	internal PanelPOI pOIControl => PoiPanel;

	// The names registered by the table's delete command.
	internal Dictionary<string, bool> GetRegisteredNames() => GetFlagsByName();

	// Set while a tool (the grid creator) has the map's mouse handlers.
	internal bool CustomMouseHandlersActive;

	// Adding a layer to the map, or to another viewer, on the UI thread.
	internal void AddLayer(TGIS_Layer layer, bool refreshLayerList) => AddLayerWithRefresh(layer, refreshLayerList);

	internal void AddLayer(IGIS_Viewer viewer, TGIS_Layer layer, bool refreshLayerList) => AddLayerMarshalled(viewer, layer, refreshLayerList);

	internal RealtimeRunManager GetEditState() => GetRealtimeRunManager();

	internal FormMain GetProfileEditor() => this;

	internal FormMain GetAttributeEditor() => this;

	internal TransectManager2 Layers() => GetTransectManager();

	internal ProjectFile ProfileLoader => projectFile;

	internal MapControl GetExporter() => MapPanel;

	internal AnalysisState Analyses => ModelBridge;

	internal RunoffSettings GetSwmmModel() => GetRunoffSettings();

	internal TBaseProject GetProjectOptions() => GetActiveProject();

	// The primary model is the SWMM project (ten object layers), the secondary the EPANET one
	// (six).
	internal bool HasPrimaryModel() => IsSwmmEngine();

	internal bool HasSecondaryModel() => IsEpanetEngine();

	internal TProject GetPrimaryModel() => GetProject();

	internal PCSWMM.EPANET.TProject2 GetSecondaryModel() => GetEpanetProject();

	internal bool IsWaterModel() => IsEpanetEngine();

	internal bool IsModelLayerType(int layerType) => IsValidLayerType(layerType);

	// Node layers: their shapes have links.
	internal bool SupportsLinks(int layerType) => IsLayerTypeEnabled(layerType);

	// Street inlets and the extended storage shapes came with SWMM 5.2.
	internal bool HasInletSupport() => IsSwmmVersionAtLeast();

	internal bool SupportsExtendedStorageShapes() => IsSwmmVersionAtLeast();

	// Layers registered with the layer manager (Ctrl+L) are locked against editing.
	internal bool IsLayerLocked(string layerName) => ContainsLayerName(layerName);

	internal bool RegisterLayerOption => bool_8;

	internal RunoffSettings GetLayerMapper() => GetRunoffSettings();

	/// <summary>
	/// Copies the values of the fields that the target's layer shares with the source's layer.
	/// </summary>
	internal void CopyShapeAttributes(TGIS_Shape source, TGIS_Shape target, TGIS_LayerVector targetLayer)
	{
		if (source == null || target == null || targetLayer == null || !(source.Layer is TGIS_LayerVector sourceLayer))
		{
			return;
		}
		foreach (TGIS_FieldInfo field in targetLayer.Fields)
		{
			if (!field.Deleted && sourceLayer.FindField(field.NewName) >= 0)
			{
				target.SetField(field.NewName, source.GetField(field.NewName));
			}
		}
	}

	// The main tab strip's mode.
	internal ExportMode Mode => tabStrip2.genum4_0;

	// Ends a pending shape edit, keeping it.
	internal void SaveEdits() => EndShapeEdit();

	// The map's command captioned as the layer panel's remove command: takes the layer off the map.
	internal void ShowLayerInfo(TGIS_Layer layer) => ApplyLayerOnUiThread(layer);

	// The map's tab is the main dock, the table's the second one.
	private DraggableTab mainDock => draggableTab1;

	private DraggableTab secondaryDock => draggableTab4;

	// The radar rainfall (.rap) project's loader.
	private RadarDataManager projectLoader => radarDataManager;

	// The saved panel layout, applied when the window loads; hidden mode sets it to null so that
	// saved layouts are ignored.
	private bool savedLayoutIgnored;

	private LayoutManager panelLayout
	{
		get => savedLayoutIgnored ? null : layoutManager;
		set => savedLayoutIgnored = value == null;
	}

	private FormMain mapEditor => this;

	private void CancelCurrentAction() => CancelMapAction();

	// Shows the tool window of type T beside the map.
	internal void ShowDialogForm<T>() where T : Form, new() => ShowFormOfType<T>();

	internal void method_807<T>() where T : Form, new() => ShowFormOfType<T>();

	// The graph's tools open in the tools browser popup when the user chose to show it.
	internal bool UseToolsPopup => IsToolsBrowserShown;

	internal void StartSplitEdit() => StartSplitMode();

	// Object type codes, as in the project's ObjectType, under the name MeshBuilder uses.
	internal static class ObjectType
	{
		public const int Junction = global::ObjectType.Junction;

		public const int Conduit = global::ObjectType.Conduit;
	}

	// Theme colours, read from the Nevron palette that RefreshAllViews applies to the window.
	internal static Color CaptionTextColor => Nevron.UI.WinForm.Controls.NUIManager.Palette.WindowText;

	internal static Color LabelForeColor => Nevron.UI.WinForm.Controls.NUIManager.Palette.ControlText;

	internal static Color HeaderForeColor => Nevron.UI.WinForm.Controls.NUIManager.Palette.ControlText;

	internal static Color PathTextColor => Nevron.UI.WinForm.Controls.NUIManager.Palette.WindowText;

	internal Color EditorBackColor => Nevron.UI.WinForm.Controls.NUIManager.Palette.Window;

	internal Color ListBackColor => Nevron.UI.WinForm.Controls.NUIManager.Palette.Window;

	internal Color GalleryFillColor => Nevron.UI.WinForm.Controls.NUIManager.Palette.Window;

	internal Color galleryBackColor => Nevron.UI.WinForm.Controls.NUIManager.Palette.Window;

	internal Color CursorLineColor => Nevron.UI.WinForm.Controls.NUIManager.Palette.Highlight;

	// The grid-run requester sends its address (kept in SecondaryLockName) and then the port it
	// listens on, which RemoteListener.HandleRequest stores in remoteJobCount; workers report back there.
	internal int remote_port => remoteJobCount;

	internal void method_827(Graphics graphics, ToolbarDecorator decorator) => PaintSplitterLines(graphics, decorator);

	internal void UpdateLayerList() => RefreshLayerList();

	internal void CreateTimeSeries() => ShowCreateTimeSeriesDialog();

	internal void ProcessMapKeyDown(KeyEventArgs e) => ProcessShortcutKey(e);

	internal void ProcessBackgroundKeyDown(KeyEventArgs e) => HandleFloatingScriptKeys(e);

	internal void CloseLayer(string layerName) => RemoveLayerIfPresent(layerName);

	internal List<ProjectScenario> Scenarios => gclass1_0?.Scenarios;

	internal ProjectFile ProjectInfo => gclass1_0;

	// Offsets are depths when the project's LINK_OFFSETS option (Options slot 27) is DEPTH.
	internal bool UsesDepthOffsets() => GetProject() != null && GetProject().IsSpecialOptionSet();

	internal void GetSelectionState(out bool hasSelection, out bool isMultiple, out TGIS_Shape selectedShape) => GetSelectedShapeState(out hasSelection, out isMultiple, out selectedShape);

	/// <summary>Clears the shape selection of every vector layer in the viewer.</summary>
	internal void DeselectAll()
	{
		foreach (TGIS_Layer layer in LayerUtils.GetViewerLayers(Viewer, false))
		{
			if (layer is TGIS_LayerVector vectorLayer)
			{
				vectorLayer.DeselectAll();
			}
		}
	}

	/// <summary>
	/// Slope of the conduit drawn by the shape, as LinkLayer2 computes it: drop divided by the
	/// horizontal run, where the run is the square root of length squared minus drop squared.
	/// offsetsAreDepths (HasValidConduits) adds the node inverts (project lists 4 to 7, Data[7])
	/// to the offsets. Returns 0 when the conduit, a node or the length is missing, and -999 when
	/// the drop is at least the length.
	/// </summary>
	internal double CalculateCurveRatio(TGIS_Shape shape, StringBuilder messages, bool offsetsAreDepths)
	{
		TProject project = GetProject();
		if (shape == null || project == null || !project.Lists[8].TryGetValue(ShapeExtensions.GetName(shape), out TObject conduit) || !(conduit is TLink link))
		{
			return 0.0;
		}
		double inletInvert = 0.0;
		double outletInvert = 0.0;
		if (!TryGetNodeInvert(project, link.Node1, out inletInvert) || !TryGetNodeInvert(project, link.Node2, out outletInvert))
		{
			return 0.0;
		}
		double inletOffset = AppHelpers.ParseDoubleOrZero(link.Data[7]);
		double outletOffset = AppHelpers.ParseDoubleOrZero(link.Data[8]);
		double length = AppHelpers.ParseDoubleOrZero(link.Data[5]);
		if (length == 0.0)
		{
			return 0.0;
		}
		double drop = offsetsAreDepths ? inletInvert + inletOffset - (outletInvert + outletOffset) : inletOffset - outletOffset;
		double runSquared = length * length - drop * drop;
		if (runSquared <= 0.0)
		{
			return -999.0;
		}
		return Math.Round(drop / Math.Sqrt(runSquared), 5);
	}

	private static bool TryGetNodeInvert(TProject project, string nodeId, out double invert)
	{
		invert = 0.0;
		for (int i = 4; i <= 7; i++)
		{
			if (nodeId != null && project.Lists[i].TryGetValue(nodeId, out TObject node))
			{
				invert = AppHelpers.ParseDoubleOrZero(node.Data[7]);
				return true;
			}
		}
		return false;
	}

	// The analysis state reads and applies the layer settings of a project or radar settings file.
	internal AnalysisState LayerSettings => ModelBridge;

	// Open-file filter of the vector layer types, built by BuildFileFilters.
	internal string string_57 => vectorFileFilter;

	// The standard library zip of the default (official 3.10) Python interpreter.
	internal static string Zipfile_PythonOfficial310 => Path.Combine(DefaultPythonInterpreter.GetPythonRootFolder(), DefaultPythonInterpreter.GetPythonPackageName(), "python310.zip");

	internal bool method_452(out TGIS_LayerVector layer) => TryGetVectorLayer(out layer);

	internal ConduitProfileBuilder PathwayTracer => ConduitProfileBuilder.GetInstance();

	internal bool ShowInletFields() => HasInletSupport();

	internal bool HasEngineSettings() => projectFile != null;

	// The selected graph and table groups, stored under the "Graph Groups" and "Table Groups" keys
	// (read back by ProjectFile.RefreshSelectedProfiles and RefreshSelectedLayers).
	internal Dictionary<string, bool> GetSelectedGraphNames() => GetVisibilityByName();

	internal Dictionary<string, bool> GetGraphGroups() => GetVisibilityByName();

	internal Dictionary<string, bool> GetSelectedTableNames() => GetFlagsByName();

	internal Dictionary<string, bool> GetTableGroups() => GetFlagsByName();

	internal void ShowShapeUnionDialog()
	{
		foreach (Form form in Application.OpenForms)
		{
			if (form is FormShapeUnion)
			{
				form.Activate();
				return;
			}
		}
		new FormShapeUnion(this).Show(this);
	}

	// Map context menu, Ctrl+A: selects every shape of the current vector layer.
	internal void SelectAllLayerShapes()
	{
		if (TryGetVectorLayer(out TGIS_LayerVector layer))
		{
			layer.SelectAllShapes();
			RefreshViewer();
			RefreshAttributesAsync();
		}
	}

	// Map context menu: clears the selection of the current vector layer (enabled only while it
	// has selected shapes).
	internal void DeselectLayerShapes()
	{
		if (TryGetVectorLayer(out TGIS_LayerVector layer))
		{
			layer.DeselectAll();
			RefreshViewer();
			RefreshAttributesAsync();
		}
	}

	// Ctrl+A: selects all rows of the attribute table when it has focus, otherwise all shapes of
	// the current layer.
	private void HandleCommandByFocus()
	{
		if (GIStable.ContainsFocus)
		{
			GIStable.SelectAllRows();
			return;
		}
		SelectAllLayerShapes();
	}

	// Ctrl+F, F3 and the map context menu open the select-by-query dialog.
	internal void ShowSelectDialog()
	{
		foreach (Form form in Application.OpenForms)
		{
			if (form is FormSelect && !form.IsDisposed)
			{
				form.Activate();
				return;
			}
		}
		new FormSelect(this).Show();
	}

	private Color progressColor => NUIManager.Palette.ControlText;

	// The subcatchment controller and the shape reader are the window's own shape registration
	// and the profile tracer's node and conduit loaders.
	internal FormMain SubcatchmentController => this;

	internal void AddShape(TGIS_Shape shape, bool register, StringBuilder messages, List<PCSWMM.LyrProp.TField> fields) => RegisterShape(shape, register, messages, fields);

	internal FormMain ShapeReader => this;

	internal bool ReadNode(TGIS_Shape shape, NodeElevationData node, bool ignoreDuplicateNameError) => profileTracer.LoadNode(shape, node, ignoreDuplicateNameError);

	internal bool ReadLink(TGIS_Shape shape, ConduitLink conduit) => profileTracer.LoadConduit(shape, conduit);

	// The per-type shape name indexes, indexed as AppConstants.ObjectTypeNames.
	internal ShapeNameIndex[] LayerEntries => shapeNameIndexes;

	internal ShapeNameIndex[] LayerGroups => shapeNameIndexes;

	// Cleared by the last running radar importer.
	internal bool m_ImportingRadar;

	// The mouse wheel zoom speed setting (1 to 100).
	internal int int_17 => mouseWheelSpeed;

	// Re-enables the map commands for the current selection.
	internal void UpdateCommandStates() => MapPanel.RefreshCommandStatesFromForm();

	// Reapplies the layer's default and computed field values to the shape.
	internal void RefreshShape(TGIS_Shape shape, List<PCSWMM.LyrProp.TField> expressionFields)
	{
		if (shape?.Layer != null)
		{
			VectorLayerExtensions.GetOrCreateLayerWrapper(shape.Layer).RefreshShape(shape, expressionFields);
		}
	}

	// The map's previous and next extent commands step through the zoom history.
	internal bool CanRedo() => CanGoForward();

	// Commits the shape edit in progress before the active layer is exported.
	internal FormMain LayerEditor => this;

	internal void EndEdit() => EndShapeEdit();

	/// <summary>Whether a licence on this computer has passed the licence check (registered copy).</summary>
	internal static bool IsRegistrationChecked => !licenseRestrictions.IsBlocked();

	private static readonly LicenseRestrictions licenseRestrictions = new LicenseRestrictions();

	internal LicenseRestrictions GetKeyManager() => licenseRestrictions;

	internal LicenseRestrictions GetAccessGuard() => licenseRestrictions;

	internal LicenseRestrictions GetLicense() => licenseRestrictions;
}
