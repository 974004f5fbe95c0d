/*
 * NVScrollBar whose thumb is never sized below the bar's Width, so a 5-pixel base thumb on a
 * 17-pixel-wide bar is drawn 17 pixels long.
 */
using System.Windows.Forms;
using Gigasoft.ProEssentials.Enums;
using Gigasoft.ProEssentials.Properties;
using System.ComponentModel.Design;
using Gigasoft.ProEssentials;
using Nevron.UI.WinForm.Controls;

public class MinThumbScrollBar : NVScrollBar
{
	protected override int GetThumbPixelSize()
	{
		int thumbPixelSize = base.GetThumbPixelSize();
		if (thumbPixelSize < base.Width)
		{
			thumbPixelSize = base.Width;
		}
		return thumbPixelSize;
	}
}
