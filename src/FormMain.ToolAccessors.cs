/// <summary>
/// Getters for the tools, options and helpers of the main window that callers reach by name. Each
/// returns the one instance the window keeps.
/// </summary>
public partial class FormMain
{
	private readonly ControlPointTool controlPointTool = new ControlPointTool();

	private readonly RefreshOptions refreshOptions = new RefreshOptions();

	private readonly DisplayOptions displayOptions = new DisplayOptions();

	private readonly StructureManager structureManager = new StructureManager();

	private readonly ProjectManager projectManager = new ProjectManager();

	private MapEditTool mapEditTool;

	private CurrentLayerEditor currentLayerEditor;

	private ProfileLineLayerInfo profileLineLayerInfo;

	private RadarProgressBar radarProgress;

	internal ControlPointTool GetControlPointTool() => controlPointTool;

	internal RefreshOptions GetRefreshOptions() => refreshOptions;

	internal DisplayOptions GetDisplayOptions() => displayOptions;

	internal StructureManager GetStructureManager() => structureManager;

	internal ProjectManager GetProjectManager() => projectManager;

	// The edit and the split of a shape both run in the viewer's editor.
	internal MapEditTool GetEditTool() => mapEditTool ?? (mapEditTool = new MapEditTool(tgis_ViewerWnd_0));

	internal MapEditTool GetSplitTool() => GetEditTool();

	internal CurrentLayerEditor GetLayerEditor() => currentLayerEditor ?? (currentLayerEditor = new CurrentLayerEditor(this));

	internal CurrentLayerEditor GetMapController() => GetLayerEditor();

	internal ProfileLineLayerInfo GetProfileLineLayerInfo() => profileLineLayerInfo ?? (profileLineLayerInfo = new ProfileLineLayerInfo(tgis_ViewerWnd_0));

	internal RadarProgressBar GetProgressBar() => radarProgress ?? (radarProgress = new RadarProgressBar(this));
}
