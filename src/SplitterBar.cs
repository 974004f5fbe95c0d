using System.Drawing;
using Nevron.UI.WinForm.Controls;

/// <summary>
/// Thin separator line between toolbar groups; MapControl.CreateSplitter sets its orientation and
/// sizes the spacer panel beside it to its width.
/// </summary>
internal class SplitterBar : NLineControl
{
	protected override Size DefaultSize
	{
		get { return new Size(6, 24); }
	}
}
