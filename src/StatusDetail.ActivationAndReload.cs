public partial class StatusDetail
{
	/// <summary>
	/// SetActive passes its flag to SetPendingRefresh, and Reload calls ReloadViews.
	/// </summary>
	internal void SetActive(bool value) => SetPendingRefresh(value);

	internal void Reload() => ReloadViews();
}
