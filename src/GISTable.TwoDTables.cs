/// <summary>
/// Names under which the main window reaches the attribute table when a project opens or the
/// panel layout changes.
/// </summary>
public partial class GISTable
{
	/// <summary>
	/// The table's toolbars follow its tab: text beside the icons while active, icons only when it
	/// is put aside (before another layout is loaded).
	/// </summary>
	internal void SetActive(bool active) => this.AdjustToolbarStyles(active);

	/// <summary>
	/// After the 2D objects of the project were brought up to date, the saved table views are
	/// dropped and the table list is built again, as after a change of engine version.
	/// </summary>
	internal void UpdateTwoDTables()
	{
		this.ClearLayerViewStates();
		this.RefreshGallery(this.IsFiltered());
	}
}
