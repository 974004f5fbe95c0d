using System.Drawing;
using System.Text;

/// <summary>
/// Other names under which the page canvas's operations are reached.
/// </summary>
public partial class PageCanvas
{
	public void method_63() => this.InvalidatePageImage();

	public void Redraw() => this.InvalidatePageImage();

	public void RedrawCanvas() => this.InvalidatePageImage();

	public void method_62() => this.RebuildPageImage();

	public void method_61() => this.RebuildPageImage();

	public void method_69() => this.SuspendRefresh();

	public void method_70() => this.ResumeRefresh();

	public bool method_47() => this.IsRefreshPaused;

	public void method_73() => this.UpdateSequenceNumbers();

	public void method_72() => this.ToggleLocked();

	public void RedrawSequence() => this.ToggleLocked();

	public void method_71() => this.ToggleSuspended();

	public void RedrawIcons() => this.ToggleSuspended();

	public void method_49(bool value) => this.IsLocked = value;

	public void method_51(bool value) => this.IsSuspended = value;

	public void method_34() => this.ResetView();

	public Image method_2() => this.Image;

	public Rectangle method_22() => this.ViewRect;

	public RectangleF method_21() => this.SourceRect;

	/// <summary>The log that template loading writes its messages to, or null.</summary>
	public StringBuilder method_52() => this.TextBuffer;

	public StringBuilder GetLoadLog() => this.TextBuffer;

	public void ResizeToPaper()
	{
		if (this.page != null)
		{
			this.page.ResizeToPaper();
		}
	}

	/// <summary>Sets the log that template loading writes to; null stops logging.</summary>
	public void method_53(StringBuilder log) => this.TextBuffer = log;
}
