/// <summary>
/// Other names under which callers reach the hovered item's state.
/// </summary>
public partial class ItemState3
{
	/// <summary>
	/// Alias of IsActive; setting either one changes the same state.
	/// </summary>
	public bool bool_0
	{
		get { return IsActive; }
		set { IsActive = value; }
	}

	public bool bool_1
	{
		get { return IsEnabled; }
		set { IsEnabled = value; }
	}

	public NodeElevationData gclass89_0
	{
		get { return Node; }
		set { Node = value; }
	}

	public ConduitLink gclass87_0
	{
		get { return Link; }
		set { Link = value; }
	}

	public ViewMode2 genum15_0
	{
		get { return ViewMode; }
		set { ViewMode = value; }
	}

	/// <summary>
	/// Also reads and writes IsActive, so it shares state with bool_0.
	/// </summary>
	public bool HasChanges
	{
		get { return IsActive; }
		set { IsActive = value; }
	}

	/// <summary>
	/// Also reads and writes IsEnabled, shared with bool_1.
	/// </summary>
	public bool IsNodeSelection
	{
		get { return IsEnabled; }
		set { IsEnabled = value; }
	}
}
