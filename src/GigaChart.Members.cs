/*
 * Gives GigaChart many more internal names for its own controls, lists, settings and methods. Each
 * property reads and writes one backing member, and each method passes its arguments unchanged to
 * a single call, so every name reaches the same shared state. Several names often point to one
 * member: toolbarFunctions, for example, is reached as gclass113_1, toolsCommandBar, largeToolbar
 * and toolbarLeft, so a value set through one name is seen through all of them. The chart also
 * answers IProjectProvider by handing each call to its main form. Through IFavoriteStore.Reset it
 * imports saved graphs from another project's settings file, and it hands out one lazily created
 * ChartSettings object that holds graph options and a tree-selection record.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Drawing.Text;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using System.Windows.Forms;
using Gigasoft.ProEssentials;
using Gigasoft.ProEssentials.Enums;
using Gigasoft.ProEssentials.EventArg;
using Nevron.GraphicsCore;
using Nevron.System.Windows.Forms;
using Nevron.UI;
using Nevron.UI.WinForm.Controls;
using PCSWMM;
using PCSWMM.Enums;
using PCSWMM.Properties;
using PCSWMM.Timeseries;
using PCSWMM.Utility;
using TatukGIS.NDK;
using Enums = PCSWMM.Enums;
using Path = System.IO.Path;
using Utility = PCSWMM.Utility;

/// <summary>
/// Other names under which the chart's parts are reached.
/// </summary>
public partial class GigaChart
{
	/// <summary>
	/// The get and set in this block go straight to the named member and add no checks, so whatever
	/// is assigned here is stored there as it is.
	/// </summary>
	internal bool bool_14 { get { return SuppressRefresh; } set { SuppressRefresh = value; } }
	internal Control4 control4_0 { get { return functionTabs; } set { functionTabs = value; } }
	internal StyledToolbar gclass113_1 { get { return toolbarFunctions; } set { toolbarFunctions = value; } }
	internal StyledToolbar gclass113_2 { get { return toolbarHeader; } set { toolbarHeader = value; } }
	internal ComboBoxWithDefaultText gclass199_0 { get { return unitsCombo; } set { unitsCombo = value; } }
	internal DraggableTab gclass280_0 { get { return tab; } set { tab = value; } }
	internal CollapsiblePanel gclass49_0 { get { return listPanel; } set { listPanel = value; } }
	internal TimeRange gclass65_0 { get { return timeRange; } set { timeRange = value; } }
	internal GraphStyleSet gclass69_0 { get { return graphStyles; } set { graphStyles = value; } }
	internal TimedContextMenu gclass84_0 { get { return contextMenu; } set { contextMenu = value; } }
	internal ProfileSelector gcontrol7_0 { get { return favoriteSelector; } set { favoriteSelector = value; } }
	internal System.Collections.Generic.List<TimeSeriesType> list_0 { get { return timeSeriesTypes; } set { timeSeriesTypes = value; } }
	internal System.Collections.Generic.List<FunctionType> list_2 { get { return functionTypes; } set { functionTypes = value; } }

	/// <summary>
	/// functionTabs is reached as control4_0, tabControl and fnTabs. Replacing it through any one
	/// of these names replaces it for all three, because they share the one reference.
	/// </summary>
	internal Control4 tabControl { get { return functionTabs; } set { functionTabs = value; } }
	internal Control4 fnTabs { get { return functionTabs; } set { functionTabs = value; } }
	/// <summary>
	/// contextMenu is one menu object under three names: gclass84_0, treeContextMenu and copyMenu.
	/// </summary>
	internal TimedContextMenu treeContextMenu { get { return contextMenu; } set { contextMenu = value; } }
	internal TimedContextMenu copyMenu { get { return contextMenu; } set { contextMenu = value; } }
	internal ProjectTreeView class194_0 { get { return fileTree; } set { fileTree = value; } }
	internal ProjectTreeView SeriesTree { get { return fileTree; } set { fileTree = value; } }
	internal ProjectTreeView FileTree { get { return fileTree; } set { fileTree = value; } }
	/// <summary>
	/// unitsCombo is reached here, as gclass199_0 and as groupList, so all of these names return
	/// the same combo box.
	/// </summary>
	internal ComboBoxWithDefaultText eventGroupComboBox { get { return unitsCombo; } set { unitsCombo = value; } }
	/// <summary>
	/// toolbarMain has two names. toolbarFunctions has four (gclass113_1, toolsCommandBar,
	/// largeToolbar, toolbarLeft), and toolbarHeader has four (gclass113_2, zoomCommandBar,
	/// smallToolbar, toolbarRight).
	/// </summary>
	internal StyledToolbar mainCommandBar { get { return toolbarMain; } set { toolbarMain = value; } }
	internal StyledToolbar optionsToolbar { get { return toolbarMain; } set { toolbarMain = value; } }
	internal StyledToolbar toolsCommandBar { get { return toolbarFunctions; } set { toolbarFunctions = value; } }
	internal StyledToolbar largeToolbar { get { return toolbarFunctions; } set { toolbarFunctions = value; } }
	internal StyledToolbar zoomCommandBar { get { return toolbarHeader; } set { toolbarHeader = value; } }
	internal StyledToolbar smallToolbar { get { return toolbarHeader; } set { toolbarHeader = value; } }
	internal StyledToolbar toolbarLeft { get { return toolbarFunctions; } set { toolbarFunctions = value; } }
	internal StyledToolbar toolbarRight { get { return toolbarHeader; } set { toolbarHeader = value; } }
	internal GraphStyleSet graphStyleSet { get { return graphStyles; } set { graphStyles = value; } }
	internal GraphStyleSet graphSettings { get { return graphStyles; } set { graphStyles = value; } }
	internal System.Collections.Generic.List<FunctionType> Functions { get { return functionTypes; } set { functionTypes = value; } }
	internal TimeRange selectedRange { get { return timeRange; } set { timeRange = value; } }
	internal TimeRange SelectedRange { get { return timeRange; } set { timeRange = value; } }
	internal ProfileSelector searchControl { get { return favoriteSelector; } set { favoriteSelector = value; } }
	internal ProfileSelector profileSelector { get { return favoriteSelector; } set { favoriteSelector = value; } }
	/// <summary>
	/// Both private names read and write the same status value.
	/// </summary>
	private ChartStatus chartStatus { get { return status; } set { status = value; } }
	private ChartStatus enum3_0 { get { return status; } set { status = value; } }
	/// <summary>
	/// Each handler passes sender and event arguments straight on. The work is done entirely by the
	/// called On... method, which receives exactly what the command raised.
	/// </summary>
	private void CommandFilter_Click(object sender, Nevron.UI.WinForm.Controls.CommandEventArgs e) { OnLoadFunctionData(sender, e); }
	private void CommandGroup_Click(object sender, Nevron.UI.WinForm.Controls.CommandEventArgs e) { OnRemoveSelectedNode(sender, e); }
	private void CommandMoveDown_Click(object sender, Nevron.UI.WinForm.Controls.CommandEventArgs e) { OnRemoveLayers(sender, e); }
	private void CommandPlay_Click(object sender, Nevron.UI.WinForm.Controls.CommandEventArgs e) { OnSetDataPeriod(sender, e); }
	private void CommandRemoveFunction_Click(object sender, Nevron.UI.WinForm.Controls.CommandEventArgs e) { OnCloseSelectedFile(sender, e); }
	private void CommandSort_Click(object sender, Nevron.UI.WinForm.Controls.CommandEventArgs e) { OnClearMarks(sender, e); }

	/// <summary>
	/// These forwards keep the target's parameters and defaults. For example, method_96 keeps doAdd
	/// defaulting to true, and a result is returned as it comes back.
	/// </summary>
	internal ListItem method_65() { return CreateMainTitleItem(); }
	internal bool method_89(string fileName, bool isFormatKnown) { return OpenFile(fileName, isFormatKnown); }
	internal TreeNode method_95(FileType fileType) { return GetTreeNodeForFile(fileType); }
	internal TreeNode method_96(TreeView treeView, FileType fileType, bool doAdd = true) { return AddFileNode(treeView, fileType, doAdd); }
	internal LocationStyle method_107(string name) { return FindGraphItem(name); }
	internal int method_119() { return GetSidebarWidth(); }
	internal bool method_171(FileType fileType) { return IsFileReady(fileType); }
	internal void method_173(TreeNode node, bool refresh = true) { SelectNode(node, refresh); }
	/// <summary>
	/// exporter defaults to null and is passed on as null when omitted.
	/// </summary>
	internal void method_330(ReportItem report, StringBuilder log, string folder, Action<string> onImageSaved, IExporter exporter = null) { ExportGraphImages(report, log, folder, onImageSaved, exporter); }
	/// <summary>
	/// selectedNode is whatever TrySelectTimeSeriesNode writes to its out parameter, and its bool
	/// result is returned unchanged.
	/// </summary>
	internal bool method_350(TreeView treeView, TimeSeriesType series, bool selectLocation, out TreeNode selectedNode) { return TrySelectTimeSeriesNode(treeView, series, selectLocation, out selectedNode); }
	internal bool method_362() { return IsTopLevelMainForm(); }

	/// <summary>
	/// All four read IsShowScenariosChecked, as method_13 does, so these five calls always give the
	/// same answer at any moment.
	/// </summary>
	internal bool IsAutoRefresh() { return IsShowScenariosChecked(); }
	internal bool IsAutoUpdate() { return IsShowScenariosChecked(); }
	internal bool IsRefreshEnabled() { return IsShowScenariosChecked(); }
	internal bool IsAutoRefreshEnabled() { return IsShowScenariosChecked(); }
	/// <summary>
	/// Both setters go to SetAutoRefresh with the value unchanged.
	/// </summary>
	internal void SetAutoUpdate(bool value) { SetAutoRefresh(value); }
	internal void SetRefreshEnabled(bool value) { SetAutoRefresh(value); }
	/// <summary>
	/// Three names for UpdateTimeseriesLink; the form, link and fullReload flag are all passed
	/// through unchanged.
	/// </summary>
	internal void ReloadLink(FormMain form, PCSWMM.Timeseries.TimeseriesLink timeseriesLink, bool fullReload) { UpdateTimeseriesLink(form, timeseriesLink, fullReload); }
	internal void LoadSqlSeries(FormMain form, PCSWMM.Timeseries.TimeseriesLink timeseriesLink, bool fullReload) { UpdateTimeseriesLink(form, timeseriesLink, fullReload); }
	internal void ReloadSqlSeries(FormMain form, PCSWMM.Timeseries.TimeseriesLink timeseriesLink, bool fullReload) { UpdateTimeseriesLink(form, timeseriesLink, fullReload); }
	/// <summary>
	/// Three names for UpdateFileByPath with the same path and force flag.
	/// </summary>
	internal void ReloadDatabase(string filePath, bool force) { UpdateFileByPath(filePath, force); }
	internal void LoadAccessSeries(string filePath, bool force) { UpdateFileByPath(filePath, force); }
	internal void ReloadAccessSeries(string filePath, bool force) { UpdateFileByPath(filePath, force); }
	/// <summary>
	/// AddDatabase and method_89 both return the result of OpenFile for the same file name and
	/// format flag.
	/// </summary>
	internal bool AddDatabase(string fileName, bool isFormatKnown) { return OpenFile(fileName, isFormatKnown); }
	/// <summary>
	/// RefreshGraph and RefreshGraphs both call RefreshView with the reload flag.
	/// </summary>
	internal void RefreshGraph(bool reload) { RefreshView(reload); }
	internal void RefreshGraphs(bool reload) { RefreshView(reload); }
	internal void ReloadGraphs() { ReloadAll(); }

	// The separator line that is shown beside the collapsed list.
	internal SeparatorLine gcontrol12_0 { get { return listSeparator; } set { listSeparator = value; } }
	/// <summary>
	/// The tab-change handler forwards to functionTabs_SelectedTabChanged with the same sender and
	/// arguments.
	/// </summary>
	private void tabControl_SelectedTabChanged(object sender, EventArgs e) { functionTabs_SelectedTabChanged(sender, e); }

	// The chart provides the project of its main form.
	PCSWMM.TProject IProjectProvider.GetProject() { return ((IProjectProvider)mainForm).GetProject(); }
	/// <summary>
	/// The other members forward the same way. The explicit cast throws InvalidCastException if
	/// mainForm does not implement IProjectProvider, and NullReferenceException if mainForm is
	/// null, so these members work only once mainForm is set.
	/// </summary>
	PCSWMM.EPANET.TProject2 IProjectProvider.GetEpanetProject() { return ((IProjectProvider)mainForm).GetEpanetProject(); }
	FileRegistry IProjectProvider.GetContext() { return ((IProjectProvider)mainForm).GetContext(); }
	/// <summary>
	/// The registry is stored on the main form, and the chart keeps no copy of it.
	/// </summary>
	void IProjectProvider.SetContext(FileRegistry registry) { ((IProjectProvider)mainForm).SetContext(registry); }
	ReportItem IProjectProvider.FindItem(string name) { return ((IProjectProvider)mainForm).FindItem(name); }

	/// <summary>
	/// Imports the saved graphs of another project: the user picks its project file, and every
	/// saved graph of that project whose name is not taken here yet is added.
	/// </summary>
	void IFavoriteStore.Reset()
	{
		// The dialog is created before the try so that the finally block disposes it on every
		// path, including the early returns after a cancel or a missing ini file.
		OpenFileDialog openFileDialog = new OpenFileDialog();
		try
		{
			openFileDialog.Filter = Localizer2.GetLocalizedString("2094");
			// Folder slot 40 is read here and written back below, so the next import opens in the
			// folder of the last picked file.
			openFileDialog.InitialDirectory = mainForm.GetFolderSettings().GetFolder(40);
			if (openFileDialog.ShowDialog() != DialogResult.OK)
			{
				return;
			}
			string fileName = openFileDialog.FileName;
			// The folder is saved before the project is read, so it is remembered even if loading
			// later throws.
			mainForm.GetFolderSettings().SetFolder(40, Path.GetDirectoryName(fileName));
			ProjectFile projectFile = new ProjectFile(fileName, false);
			// Settings are read from the project's ini file, not from the picked file itself. If
			// that ini file does not exist, the import ends quietly and nothing is changed.
			if (!File.Exists(projectFile.IniFilePath))
			{
				return;
			}
			// Keys are compared ignoring case under the invariant culture, so names that differ
			// only in case count as one within the imported set.
			Dictionary<string, GraphFavorite> imported = new Dictionary<string, GraphFavorite>(StringComparer.InvariantCultureIgnoreCase);
			GigaChart.LoadGraphSettings(new IniFile(projectFile.IniFilePath), imported, false);
			foreach (KeyValuePair<string, GraphFavorite> entry in imported)
			{
				// Existing favourites win: a name that is already present keeps its current graph,
				// and the imported one is dropped. Importing A and B into a project that already
				// holds B adds only A.
				if (!mainForm.GetGraphFavorites().ContainsKey(entry.Key))
				{
					mainForm.GetGraphFavorites().Add(entry.Key, entry.Value);
				}
			}
			// The status is refreshed once after all additions, and it is refreshed even when
			// nothing was added.
			mainForm.RefreshStatusSafe(false);
		}
		catch (Exception ex)
		{
			// A failure in the dialog, the file reading or the additions is shown to the user
			// rather than thrown. Favourites added before the failure stay in place.
			AppHelpers.ShowErrorDialog(ex, null);
		}
		finally
		{
			openFileDialog.Dispose();
		}
	}

	/// <summary>
	/// This is the same lookup as method_107.
	/// </summary>
	internal LocationStyle GetLocationStyle(string name) { return FindGraphItem(name); }
	// Selects the saved graph of that name.
	internal void SelectGraph(string name) { LoadFavoriteByName(name); }

	/// <summary>
	/// Takes a file off the graph: its node leaves the file tree and the file leaves the project's
	/// file list.
	/// </summary>
	internal void RemoveFile(FileType file)
	{
		// Both steps receive the same FileType. RemoveFile returns nothing, so a caller cannot
		// tell whether the file was on the graph.
		RemoveFileNode(file);
		RemoveFileFromList(file);
	}

	// Files are added as nodes of the file tree (as ProjectFile does with AddFileNode(fileTree, ...)).
	internal ProjectTreeView filesNode { get { return fileTree; } }
	/// <summary>
	/// These names only read fileTree, unlike SeriesTree and FileTree, which can also replace it.
	/// </summary>
	internal ProjectTreeView CurrentGroup { get { return fileTree; } }
	internal ProjectTreeView activePanel { get { return fileTree; } }
	/// <summary>
	/// Three more names for AddFileNode, each keeping doAdd defaulting to true.
	/// </summary>
	internal TreeNode AddFile(TreeView treeView, FileType fileType, bool doAdd = true) { return AddFileNode(treeView, fileType, doAdd); }
	internal TreeNode AddFileType(TreeView treeView, FileType fileType, bool doAdd = true) { return AddFileNode(treeView, fileType, doAdd); }
	internal TreeNode LoadFile(TreeView treeView, FileType fileType, bool doAdd = true) { return AddFileNode(treeView, fileType, doAdd); }

	// Old numbers of the accessors declared in GigaChart.cs, counted from HasMissingTimeSeriesFiles (0).
	internal bool method_2() { return IsTimeRangeSet(); }
	internal bool method_12() { return IsAutoRefreshChecked(); }
	internal bool method_13() { return IsShowScenariosChecked(); }
	internal Derive method_19() { return GetDeriveTool(); }
	internal bool method_22() { return IsIdfActive(); }
	/// <summary>
	/// The rain format is an int here, while SetupRainfallModel takes it as a string along with an
	/// interval.
	/// </summary>
	internal void AddRainfallTimeseries(TTimeseries timeseries, bool importAfterAdd, int rainFormat, string depthUnit) { AddRainfallSeries(timeseries, importAfterAdd, rainFormat, depthUnit); }
	// Registers the storm series and its rain gauge in the model and points the subcatchments at it.
	internal void SetupRainfallModel(TTimeseries timeseries, string rainFormat, string interval, DisaggregationEngine.StormEvent stormEvent) { RegisterTimeSeries(timeseries, rainFormat, interval, stormEvent); }
	/// <summary>
	/// errorText is whatever RenderChartImage writes to its out parameter, and the image is
	/// returned as it comes back.
	/// </summary>
	internal Image RenderGraphImage(string name, GraphObject graphObject, out string errorText) { return RenderChartImage(name, graphObject, out errorText); }
	internal bool TryFindNode(TreeView treeView, TimeSeriesType series, bool selectLocation, out TreeNode node) { return TrySelectTimeSeriesNode(treeView, series, selectLocation, out node); }
	internal int method_222(string path) { return GetFileTypeIndex(path); }
	internal bool method_230(string fileName) { return IsDataFileExtension(fileName); }
	internal string method_231(FileType fileType) { return ExportFileToText(fileType); }
	internal DataTable[] method_234(FileType fileType) { return BuildDataTables(fileType); }
	/// <summary>
	/// The bool result of SaveFileByFormat is returned unchanged for the given path and format.
	/// </summary>
	internal bool method_236(FileType fileType, string path, int format) { return SaveFileByFormat(fileType, path, format); }
	internal bool method_266() { return HasAggregateScatter(); }
	internal bool method_270() { return IsDurationTabSelected(); }
	internal bool method_345(bool allowCancel) { return ConfirmPendingChanges(allowCancel); }
	/// <summary>
	/// ConfirmClose and method_345 give the same answer for the same allowCancel value.
	/// </summary>
	internal bool ConfirmClose(bool allowCancel) { return ConfirmPendingChanges(allowCancel); }
	// On closing a project every tab, graph and list is reset.
	internal void ResetGraph(bool keepProject) { ClearAll(keepProject); }
	/// <summary>
	/// RefreshChart takes no reload flag; it calls RefreshCharts, not RefreshView.
	/// </summary>
	internal void RefreshChart() { RefreshCharts(); }

	// The graph-properties command appears twice (toolbar and file tree menu); enable-all imports
	// the graph's series into the SWMM model.
	private void CommandUnlock_Click(object sender, Nevron.UI.WinForm.Controls.CommandEventArgs e) { GraphPropertiesCommand_Click(sender, e); }
	/// <summary>
	/// Both handlers pass sender and arguments on unchanged.
	/// </summary>
	private void CommandEnableAll_Click(object sender, Nevron.UI.WinForm.Controls.CommandEventArgs e) { ImportTimeseriesCommand_Click(sender, e); }
	internal ComboBoxWithDefaultText groupList { get { return unitsCombo; } set { unitsCombo = value; } }
	/// <summary>
	/// The list is passed to LoadFiles as the same object, not as a copy.
	/// </summary>
	internal void GraphToDisplay(List<FileType> fileTypeCollection) { LoadFiles(fileTypeCollection); }
	internal void SetGraphToolType(GraphToolsTypes toolType) { ShowGraphTool(toolType); }
	internal void LoadLocationNodes(TreeNode node, bool expand) { LoadFunctionNodes(node, expand); }
	internal void ConvertFunctionToIntensity(FileType fileType, int functionIndex) { SetRainfallUnits(fileType, functionIndex); }
	/// <summary>
	/// ZoomExtents only calls UndoZoom2.
	/// </summary>
	internal void ZoomExtents() { UndoZoom2(); }
	internal FileRegistry GetSource() { return GetProjectModel(); }
	internal void ApplyGridStyle(DataGridView grid) { ConfigureGrid(grid); }
	internal void ApplyChartSettings(Pesgo chart) { ApplyGraphAppearance(chart); }

	/// <summary>
	/// The chart's settings as other views reach them: the graph options (render quality, and
	/// applying the graph's appearance to another chart) and the current tree selection.
	/// </summary>
	internal sealed class ChartSettings
	{
		/// <summary>
		/// The owner is fixed at construction, and every member reads through it live.
		/// </summary>
		private readonly GigaChart owner;
		/// <summary>
		/// One SelectionState is made for each ChartSettings. Because chartSettings builds a single
		/// instance per chart, every caller shares this one selection record.
		/// </summary>
		internal readonly SelectionState Selection = new SelectionState();

		internal ChartSettings(GigaChart owner)
		{
			this.owner = owner;
		}

		/// <summary>
		/// Options and Display both return this same object, so
		/// settings.Options.Display.Apply(chart) does exactly what settings.Apply(chart) does.
		/// </summary>
		internal ChartSettings Options { get { return this; } }
		internal ChartSettings Display { get { return this; } }
		/// <summary>
		/// The value is read from owner.graphStyles on each access, so it follows any later change
		/// or replacement of graphStyles. If graphStyles is null, the read throws
		/// NullReferenceException.
		/// </summary>
		internal FormGraphProperties.OnOffType RenderQuality { get { return owner.graphStyles.Properties.AntiAlias; } }
		/// <summary>
		/// The owner's graph appearance is applied to the given chart.
		/// </summary>
		internal void Apply(Pesgo chart) { owner.ApplyGraphAppearance(chart); }
	}

	/// <summary>The function, location and series picked in the file tree.</summary>
	internal sealed class SelectionState
	{
		/// <summary>
		/// These fields start as null, and nothing in this class assigns them; the class only holds
		/// them for other code.
		/// </summary>
		internal string FunctionName;
		internal string FunctionUnits;
		internal string FilePrefix;
		internal string LocationName;
		internal string SeriesName;
		internal string SeriesFile;
	}

	/// <summary>
	/// This stays null until chartSettings is first read.
	/// </summary>
	private ChartSettings settings;

	internal ChartSettings chartSettings
	{
		get
		{
			// The object is created on the first read and reused afterwards, so Settings and
			// chartSettings always return the same instance.
			if (settings == null)
			{
				settings = new ChartSettings(this);
			}
			return settings;
		}
	}

	internal ChartSettings Settings { get { return chartSettings; } }
	// The time-series files of the graph, as a package takes them.
	internal List<string> GetTimeSeries(List<string> layerFiles) { return CollectFilePaths(layerFiles); }
	internal ListItem GetCurrentItem() { return CreateMainTitleItem(); }
	// The favourite selector in the header shows the current favourite's name.
	private ProfileSelector titleControl { get { return favoriteSelector; } }
	/// <summary>
	/// These private names only read favoriteSelector and graphStyles.
	/// </summary>
	private ProfileSelector favoriteCombo { get { return favoriteSelector; } }
	private GraphStyleSet functionLibrary { get { return graphStyles; } }
	// Printing the graph opens the print layout, as the map's print does.
	internal void PrintGraph() { ShowTemplateDialog(); }
}
