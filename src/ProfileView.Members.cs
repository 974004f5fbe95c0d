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

  private void ncommand_0_Popup(object sender, Nevron.UI.WinForm.Controls.CommandEventArgs e) { this.CommandInfo_Popup(sender, e); }
  private void ncommand_2_Click(object sender, Nevron.UI.WinForm.Controls.CommandEventArgs e) { this.CommandRefresh_Click(sender, e); }
  private void ncommand_3_Click(object sender, Nevron.UI.WinForm.Controls.CommandEventArgs e) { this.CommandDescribe_Click(sender, e); }
  private void ncommand_12_Click(object sender, Nevron.UI.WinForm.Controls.CommandEventArgs e) { this.ExportCommand_Click(sender, e); }
  private void ncommand_14_Click(object sender, Nevron.UI.WinForm.Controls.CommandEventArgs e) { this.ChangeStepToggle_Click(sender, e); }
  private void ncommand_37_Click(object sender, Nevron.UI.WinForm.Controls.CommandEventArgs e) { this.CommandPreview_Click(sender, e); }
  private void ncommand_15_Click(object sender, Nevron.UI.WinForm.Controls.CommandEventArgs e) { this.PropertiesCommand_Click(sender, e); }
  private void ncommand_16_Click(object sender, Nevron.UI.WinForm.Controls.CommandEventArgs e) { this.OnePanelCommand_Click(sender, e); }
  private void ncommand_17_Click(object sender, Nevron.UI.WinForm.Controls.CommandEventArgs e) { this.TwoPanelCommand_Click(sender, e); }
  private void ncommand_18_Click(object sender, Nevron.UI.WinForm.Controls.CommandEventArgs e) { this.HorizontalPanelCommand_Click(sender, e); }
}
