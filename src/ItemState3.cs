/*
 * Groups an item's active and enabled flags, its node, its link and its view mode.
 */
#nullable disable

public partial class ItemState3
{
	public bool IsActive;

	public bool IsEnabled;

	public NodeElevationData Node;

	public ConduitLink Link;

	public ViewMode2 ViewMode;
}
