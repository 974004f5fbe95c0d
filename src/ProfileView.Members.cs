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
}
