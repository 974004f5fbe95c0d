using System;
using System.Collections.Generic;
using System.Text;
using PCSWMM;
using PCSWMM.Profile;
using TatukGIS.NDK;

/// <summary>
/// Other names under which the profile view's parts are reached.
/// </summary>
public partial class ProfileView
{
  internal ProfileRenderer[] gclass96_1
  {
    get { return this.profileRenderers; }
    set { this.profileRenderers = value; }
  }

  internal SeriesData2 gclass93_0
  {
    get { return this.seriesData; }
    set { this.seriesData = value; }
  }

  internal ItemState3 gclass94_0
  {
    get { return this.itemState; }
    set { this.itemState = value; }
  }

  private TimedContextMenu gclass84_0
  {
    get { return this.contextMenu; }
    set { this.contextMenu = value; }
  }

  private ProfileSelector gcontrol7_0
  {
    get { return this.profileSelector; }
    set { this.profileSelector = value; }
  }

  internal bool bool_22 { get { return isOverviewEnabled; } set { isOverviewEnabled = value; } }
  internal ProfileObject gclass215_0 { get { return profileObject; } set { profileObject = value; } }
  internal ProfileObject gclass215_1 { get { return savedProfileObject; } set { savedProfileObject = value; } }
  internal ProfileRenderer[] gclass96_2 { get { return savedProfileRenderers; } set { savedProfileRenderers = value; } }

  private ProfileRenderer[] renderers
  {
    get { return this.profileRenderers; }
    set { this.profileRenderers = value; }
  }

  private ProfileRenderer[] profilePanels => this.profileRenderers;

  private SortOrder2 panelLayout
  {
    get { return this.sortOrder; }
    set { this.sortOrder = value; }
  }

  internal string HoverName
  {
    get { return this.HoverItemName; }
    set { this.HoverItemName = value; }
  }

  internal bool HoverIsLink
  {
    get { return this.HoverState; }
    set { this.HoverState = value; }
  }

  internal SeriesData2 animationData { get { return this.seriesData; } set { this.seriesData = value; } }
  internal SeriesData2 Results { get { return this.seriesData; } set { this.seriesData = value; } }
  internal SortOrder2 genum16_0 { get { return this.sortOrder; } set { this.sortOrder = value; } }
  internal SortOrder2 panelOrder { get { return this.sortOrder; } set { this.sortOrder = value; } }
  internal ProfileObject printProfile { get { return this.profileObject; } set { this.profileObject = value; } }
  internal StyleInfo[] gclass222_0 { get { return this.styles; } set { this.styles = value; } }
  internal ProfileRenderer[] Profiles { get { return this.profileRenderers; } set { this.profileRenderers = value; } }

  internal ProfileRenderer method_0() { return this.GetCurrentProfile(); }
  internal int method_32() { return this.GetPanelImageSize(); }
  internal string method_115() { return this.CurrentProfileText(); }
  internal bool method_119(List<ConduitLink> links, List<NodeElevationData> nodes, List<int> indices, bool canRender, List<ProfileObject> objects, ProfileProperties properties = null, string exportName = null) { return this.LoadProfile(links, nodes, indices, canRender, objects, properties, exportName); }
  internal bool method_128(string name) { return this.ContainsProfileName(name); }
  internal double method_133() { return this.GetCurrentTimeOADate(); }
  internal string method_138() { return this.GetResultUnits(); }
  internal bool method_166(string name, out float depth) { return this.TryGetLinkDepth(name, out depth); }
  internal void method_189(ReportItem report, StringBuilder log, string folder, Action<string> onFileSaved, IExporter exporter = null) { this.ExportPanelImages(report, log, folder, onFileSaved, exporter); }

  // Sizes the renderers draw with, set by the layout from the DPI and scale.
  internal float NodeWidth { get { return this.axisMax; } }
  internal float ThickPenWidth { get { return this.markerOffset; } }
  internal float ThinPenWidth { get { return this.markerSize; } }

  // Display switches the renderers read.
  internal bool ShowHgl = true;
  internal bool ShowScenarios;
  internal bool DoubleLineWidth;
  internal bool KeepZoomBox;
  internal bool HotNodeActive;
  internal bool HotLinkActive;
  internal bool ShowingMaximum;

  /// <summary>The number of result time steps; the renderers size their arrays one larger.</summary>
  internal long TimeStepCount;

  internal bool IsShowingMaximum() { return this.ShowingMaximum; }
  internal bool IsEditing() { return this.mainForm != null && this.mainForm.IsEditing(); }

  /// <summary>
  /// Moves level, a frame index of this view, to the same moment in a series that starts at
  /// startTime and has this view's time step. False when the moment lies outside that series.
  /// </summary>
  internal bool MapTimeStep(DateTime startTime, ref int level)
  {
    if (this.FrameTimes == null || this.FrameTimes.Length < 2 || level < 0 || level >= this.FrameTimes.Length)
    {
      return false;
    }
    double stepTicks = (this.FrameTimes[1] - this.FrameTimes[0]).Ticks;
    if (stepTicks <= 0.0)
    {
      return false;
    }
    int shift = (int)Math.Round((startTime - this.FrameTimes[0]).Ticks / stepTicks);
    level -= shift;
    return level >= 0;
  }
  private void AnimatePlayCommand_Click(object sender, Nevron.UI.WinForm.Controls.CommandEventArgs e) { this.TogglePlayback(); }

  internal bool ShowProfile(List<ConduitLink> links, List<NodeElevationData> nodes, List<int> indices, bool canRender, List<ProfileObject> objects, ProfileProperties properties = null, string exportName = null) { return this.LoadProfile(links, nodes, indices, canRender, objects, properties, exportName); }
  // Repaints the profile panel.
  internal void RefreshView() { this.RefreshProfilePanel(); }
  internal void RefreshPlot() { this.RefreshProfilePanel(); }
  // Re-checks the profiles' links against the model and repaints.
  internal void RefreshPanel() { this.RefreshProfileView(); }
  internal void RefreshProfiles() { this.RefreshAllProfileViews(); }
  // The flow units the results are shown in.
  internal string GetUnitsLabel() { return this.GetResultUnits(); }
  // The panel whose profile settings (label fields and styles) apply.
  internal ProfileRenderer GetActiveStyle() { return this.GetActivePanel(); }

  // The background render of the profiles.
  internal bool IsTaskRunning { get { return this.workerThread != null && this.workerThread.IsAlive; } }

  /// <summary>
  /// Flags the running render so its loops exit, then aborts the thread as StartRender does.
  /// </summary>
  internal void CancelTask()
  {
    this.CancelRender();
    try
    {
      this.workerThread.Abort();
    }
    catch
    {
    }
  }

  // The form's load and resize handlers under the names the designer wires.
  private void DHGL_Load(object sender, EventArgs e) { this.ProfileView_Load(sender, e); }
  private void DHGL_Resize(object sender, EventArgs e) { this.ProfileView_Resize(sender, e); }
  // The shapes of the layer that the current profile runs through.
  internal List<long> GetFilteredShapeIds(int layerIndex) { return this.GetLayerIds(layerIndex); }

  /// <summary>
  /// Brings the profile panel to the front in its tab.
  /// </summary>
  internal void ShowPanel()
  {
    if (this.Tab != null)
    {
      this.Tab.Activate();
    }
    this.Show();
  }
  internal void ZoomExtents()
  {
    if (this.GetCurrentProfile() != null)
    {
      this.ResetAndRefresh();
    }
  }

  // The state of the item being edited: HasChanges marks an edit not yet written back (the undo
  // command is enabled while it is set).
  private ItemState3 editState => this.itemState;
  // The list of saved profiles.
  private ProfileSelector summaryControl => this.profileSelector;
  // The tab whose strip sets the toolbar's icon size.
  private DraggableTab toolbarHost => this.Tab;
  // The close command drops the current profile.
  private void ClearCommand_Click(object sender, Nevron.UI.WinForm.Controls.CommandEventArgs e) { this.CommandClose_Click(sender, e); }
  internal void PrintProfile() { this.ShowTemplateDialog(); }
  // The label styles, saved with the project from index 8 on (the custom ones).
  internal StyleInfo[] GetSections() { return this.GetStyles(); }
  // The units the results are shown in.
  internal string GetTimeUnits() { return this.GetResultUnits(); }
}
