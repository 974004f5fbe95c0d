/// <summary>
/// Bringing the page up to date after one of its objects changed.
/// </summary>
public partial class PrintPage
{
	/// <summary>
	/// Marks the page as changed and repaints it on its canvas.
	/// </summary>
	internal void UpdatePage()
	{
		MarkDirty();
		if (Canvas != null)
		{
			Canvas.Invalidate();
		}
	}
}
