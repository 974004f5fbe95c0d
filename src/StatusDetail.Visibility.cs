/// <summary>
/// Names under which the main window reaches the report panels when a project opens.
/// </summary>
public partial class StatusDetail
{
	/// <summary>
	/// A panel whose tab is not shown keeps a refresh pending, done when the tab is activated.
	/// </summary>
	internal void SetHidden(bool hidden) => SetPendingRefresh(hidden);
}
