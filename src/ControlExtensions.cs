/*
 * Helpers for a toolbar's 32-pixel images and for a click-jump track bar that runs over steps 1 to
 * 7 in single steps, clamps values set on it and reads back as a percent.
 */
using System.Drawing;
using System.Windows.Forms;
using Nevron.UI;
using Nevron.UI.WinForm.Controls;

public static class ControlExtensions
{
	public static void ApplyLargeImageSize(this StyledToolbar toolbar)
	{
		toolbar.ImageSize = new Size(32, 32);
	}

	internal static void SetTrackBarValue(this ClickJumpTrackBar trackBar, int value)
	{
		// Out-of-range input is clamped, so 9 becomes 7 and 0 becomes 1.
		if (value < trackBar.TrackBarElement.Minimum)
		{
			value = trackBar.TrackBarElement.Minimum;
		}
		if (value > trackBar.TrackBarElement.Maximum)
		{
			value = trackBar.TrackBarElement.Maximum;
		}
		trackBar.TrackBarElement.Value = value;
	}

	internal static void InitializeTrackBar(this ClickJumpTrackBar trackBar)
	{
		trackBar.TrackBarElement.Minimum = 1;
		trackBar.TrackBarElement.Maximum = 7;
		trackBar.TrackBarElement.SmallChange = 1;
		trackBar.TrackBarElement.LargeChange = 1;
		// Starts at the middle step, which reads as 20 percent.
		trackBar.TrackBarElement.Value = 4;
		SetTickStyle(trackBar, TickStyle.None);
	}

	internal static int GetTrackBarPercent(this ClickJumpTrackBar trackBar)
	{
		// Step times 5, so steps 1 to 7 map to 5 to 35.
		return trackBar.TrackBarElement.Value * 5;
	}

	internal static void SetTickStyle(this ClickJumpTrackBar trackBar, TickStyle tickStyle)
	{
		// TickInfo is read, changed and assigned back so the element gets the new style.
		NTickInfo tickInfo = trackBar.TrackBarElement.TickInfo;
		tickInfo.Style = tickStyle;
		trackBar.TrackBarElement.TickInfo = tickInfo;
	}
}
