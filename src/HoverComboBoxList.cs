/*
 * Drop-down list that records the item under the mouse in hoverIndex, which
 * ComboBoxRendererWithArrow highlights. It repaints only when that index changes and attaches an
 * ItemTooltipHandler for clipped text.
 */
using System.Windows.Forms;
using Nevron.System;
using Nevron.UI;
using Nevron.UI.WinForm.Controls;

internal class HoverComboBoxList : NComboBoxList
{
	public HoverComboBoxList(NComboBox comboBox) : base(comboBox)
	{
		new ItemTooltipHandler(this);
	}

	protected override void OnMouseMove(MouseEventArgs e)
	{
		int num = base.IndexFromPoint(e.X, e.Y);
		if (num != this.hoverIndex)
		{
			this.hoverIndex = num;
			this.Refresh();
		}
	}

	protected override void OnMouseUp(MouseEventArgs e)
	{
		this.hoverIndex = -1;
		int num = base.IndexFromPoint(e.X, e.Y);
		if (num != -1)
		{
			this.SelectedIndex = num;
		}
		base.OnMouseUp(e);
	}

	internal int hoverIndex;
}
