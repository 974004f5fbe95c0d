using System.Collections.Generic;
using System.Data;
using Nevron.UI.WinForm.Controls;
using TatukGIS.NDK;

/// <summary>
/// Other names under which the project panel's parts are reached.
/// </summary>
public partial class ProjectControl
{
	private TGIS_LayerVector tgis_LayerVector_0
	{
		get { return this.markerLayer; }
		set { this.markerLayer = value; }
	}

	private ComboBoxWithDefaultText gclass199_0
	{
		get { return this.stationComboBox; }
		set { this.stationComboBox = value; }
	}

	private TimedContextMenu gclass84_0
	{
		get { return this.contextMenu; }
		set { this.contextMenu = value; }
	}

	internal ToolbarDecorator headerPanel => this.commandHost;

	internal bool bool_1
	{
		get { return this.IsReady; }
		set { this.IsReady = value; }
	}

	/// <summary>The cone choice of the radar panel is made in the station combo.</summary>
	private ComboBoxWithDefaultText cmbCone => this.stationComboBox;

	private TGIS_LayerVector trackingLayer => this.markerLayer;

	private void refreshTimer2_Tick(object sender, System.EventArgs e) => this.OnRefreshTimerTick(sender, e);

	/// <summary>The radar project's path, shown before the panel's status texts.</summary>
	internal void SetProjectPath(string path) => this.ActiveFilePath = path;

	internal int method_50() => this.CalculateContentHeight();

	internal void RefreshContent() => this.RefreshRadarPanel();

	internal void OnMapZoomChanged() => this.RefreshExtent();

	internal bool TryGetRunPeriod(ref System.DateTime start, ref System.DateTime end) => this.TryGetDateRange(ref start, ref end);

	internal void CreateRainfallSeries(string layerName, bool following, int timeStep, bool statistics) => this.ExportTracking(layerName, following, timeStep, statistics);

	internal List<string> GetRadarFiles(bool includeMissing) => this.GetPendingFiles(includeMissing);

	internal List<string> GetRadarFileList(bool includeMissing) => this.GetPendingFiles(includeMissing);

	internal void AddRainfallToLayer(string name, TGIS_LayerVector layer, List<AreaBasedShape> shapes, bool option) => this.LoadRadarData(name, layer, shapes, option);

	internal void UpdateFromRadarFile(string name, TGIS_LayerVector layer, List<AreaBasedShape> shapes, bool option) => this.LoadRadarData(name, layer, shapes, option);

	internal void UpdateGageRainfall(string name, TGIS_LayerVector layer, List<AreaBasedShape> shapes, bool option) => this.LoadRadarData(name, layer, shapes, option);

	internal void UpdateForecast(string name, TGIS_LayerVector layer, List<AreaBasedShape> shapes) => this.UpdateRadarLayer(name, layer, shapes);

	internal bool CanEstimateBias(bool value) => this.SetRadarOption(value);

	internal void AddRadarFrame(string fileName, double value, object tag) => this.AddFileRowSafe(fileName, value, tag);

	internal void AddRadarFile(string fileName, double value, object tag) => this.AddFileRowSafe(fileName, value, tag);

	internal void DisplayLastFrame() => this.ScrollToLatestRowSafe();

	internal void ShowLastRadarFile() => this.ScrollToLatestRowSafe();

	internal void ClearForecast() => this.RemoveMarkedRowsSafe();

	internal void RefreshConeSettings() => this.RebuildConeItems();
	/// <summary>Text of the radar status panel of the main window.</summary>
	internal string StatusMessage
	{
		set { this.mainForm.SetRadarStatusText(value); }
	}

	/// <summary>Whether the radar auto-refresh was switched off by SuspendWatcher.</summary>
	private bool watcherSuspended;

	/// <summary>
	/// Holds off the radar auto-refresh (refreshTimer2) while the project database is written.
	/// Returns true when it was running and has been suspended.
	/// </summary>
	internal bool SuspendWatcher()
	{
		if (!this.refreshTimer2.Enabled)
			return false;
		this.refreshTimer2.Enabled = false;
		this.watcherSuspended = true;
		return true;
	}

	/// <summary>Whether the radar auto-refresh is running, or only held off by SuspendWatcher.</summary>
	internal bool IsWatcherActive() => this.refreshTimer2.Enabled || this.watcherSuspended;

	/// <summary>Ends a SuspendWatcher; the auto-refresh runs again when it was active.</summary>
	internal void ResumeWatcher(bool wasActive)
	{
		this.watcherSuspended = false;
		if (wasActive)
			this.refreshTimer2.Enabled = true;
	}

	/// <summary>Starts the radar download and refresh, as the download command does.</summary>
	internal void StartDownload() => this.GridToggleCommand.PerformClick();

	internal void ClearTree() => this.ClearGallery();

	/// <summary>Key of the gallery item clicked last.</summary>
	internal string GetSelectedItemName() => this.lastSelectedKey;

	internal void RefreshItems() => this.RefreshGallery();

	internal void RefreshTree() => this.RefreshGallery();

	internal void RefreshLayout() => this.SyncHostLayout();

	internal void RefreshList() => this.SyncHostLayout();

	internal void EnableControls(bool enabled) => this.SetCommandsEnabled(enabled);

	internal void SetProjectLoaded(bool loaded)
	{
		this.IsProjectReady = loaded;
	}

	/// <summary>Re-reads the radar store when its file was written since the last read.</summary>
	internal void RequestRefresh() => this.RefreshRadarFile();
}
