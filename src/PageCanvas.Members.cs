using System.Drawing;
using System.Text;

/// <summary>
/// Other names under which the page canvas's operations are reached.
/// </summary>
public partial class PageCanvas
{
	public void Redraw() => this.InvalidatePageImage();

	public void RedrawCanvas() => this.InvalidatePageImage();

	public void RedrawSequence() => this.ToggleLocked();

	public void RedrawIcons() => this.ToggleSuspended();

	public StringBuilder GetLoadLog() => this.TextBuffer;

	public void ResizeToPaper()
	{
		if (this.page != null)
		{
			this.page.ResizeToPaper();
		}
	}
}
