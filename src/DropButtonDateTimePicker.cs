/*
 * Keeps a date-time picker's drop-down arrow control lined up with the button rectangle the picker
 * reports. On resize, the child control is fetched once by reflection and moved to that rectangle
 * if its X differs. The same check runs whenever the child's location changes, so moves made
 * elsewhere are undone.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Nevron.UI.WinForm.Controls;
using Nevron.UI.WinForm.Docking;

internal class DropButtonDateTimePicker : NDateTimePicker
{
	private Control arrowBox;

	protected override void OnSizeChanged(EventArgs e)
	{
		base.OnSizeChanged(e);
		if (this.arrowBox == null)
		{
			this.arrowBox = (Control)AppHelpers.GetPrivateFieldValue(this, "l1Il1lI11", typeof(NDateTimePicker));
		}
		if (this.arrowBox != null)
		{
			Rectangle rectangle = base.GetDropDownButtonRect().ToRectangle();
			if (this.arrowBox.Bounds.X != rectangle.X)
			{
				this.arrowBox.Bounds = rectangle;
			}
			this.arrowBox.LocationChanged += this.arrowBox_LocationChanged;
		}
	}

	private void arrowBox_LocationChanged(object sender, EventArgs e)
	{
		Rectangle destRect = base.GetDropDownButtonRect().ToRectangle();
		if (this.arrowBox.Bounds.X != destRect.X)
		{
			this.arrowBox.Bounds = destRect;
		}
	}

}
