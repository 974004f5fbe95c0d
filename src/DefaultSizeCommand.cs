/*
 * When scaling is enabled, command defaults are changed so menu commands are sized from 20 by 20
 * and their images from 16 by 16.
 */
using System.Drawing.Drawing2D;
using System.Resources;
using System.Windows.Forms;
using Nevron.UI;
using Nevron.UI.WinForm.Controls;

internal class DefaultSizeCommand : NCommand
{
	protected override void InitDefault()
	{
		base.InitDefault();
		if (AppHelpers.ScalingEnabled)
		{
			base.Properties.MenuOptions.CommandSize = AppHelpers.ScaleDimensions(20, 20);
			base.Properties.MenuOptions.ImageSize = AppHelpers.ScaleDimensions(16, 16);
		}
	}
}
