/*
 * Shows a tooltip with an item's full text when the pointer rests on a list item whose text is
 * wider than the item or than the renderer's text area. Every mouse move restarts a timer, so the
 * check runs only after the pointer pauses. The tick stops the timer, finds the item under the
 * current cursor position, and either shows the tooltip or removes it. Errors during the check are
 * swallowed.
 */
using System;
using System.Collections.Concurrent;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Nevron.UI;
using Nevron.UI.WinForm.Controls;

internal class ItemTooltipHandler
{
	internal ItemTooltipHandler(NListBox owner)
	{
		this.listBox = owner;
		this.tooltip = new NTooltip();
		this.tooltip.ShowDelay = 300;
		this.playTimer = new Timer();
		this.playTimer.Tick += this.playTimer_Tick;
		owner.MouseMove += this.OnListMouseMove;
	}

	private void OnListMouseMove(object sender, MouseEventArgs e)
	{
		if (this.playTimer.Enabled)
		{
			this.playTimer.Stop();
		}
		this.playTimer.Start();
	}

	private void playTimer_Tick(object sender, EventArgs e)
	{
		this.playTimer.Enabled = false;
		this.playTimer.Stop();
		try
		{
			Point pt = this.listBox.PointToClient(Control.MousePosition);
			int num = this.listBox.IndexFromPoint(pt);
			if (num >= 0 && num < this.listBox.Items.Count)
			{
				NListBoxItem item = this.listBox.Items[num];
				int num2 = AppHelpers.MeasureTextWidth(item.Text, this.listBox.Font);
				if (num2 > item.Bounds.Width)
				{
					this.ShowTooltip(item);
					return;
				}
				// The renderer's private m_TextRect can be narrower than the item bounds, so text
				// that fits the item may still be clipped there.
				object obj = AppHelpers.GetPrivateFieldValue(this.listBox.Renderer, "m_TextRect", typeof(NListBoxRenderer));
				if (obj is Rectangle)
				{
					Rectangle rectangle = (Rectangle)obj;
					if (num2 > rectangle.Width)
					{
						this.ShowTooltip(item);
						return;
					}
				}
			}
			this.tooltip.RemoveTooltip();
		}
		catch
		{
		}
	}

	private void ShowTooltip(NListBoxItem item)
	{
		// When the visible tooltip already shows this text it is left as is, so resting on one
		// item does not reset it.
		if (this.tooltip.Visible && ((NImageAndTextItem)(this.tooltip.Content)).Text == item.Text)
		{
			return;
		}
		((NImageAndTextItem)(this.tooltip.Content)).Text = item.Text;
		this.tooltip.SetTooltip(this.listBox);
	}

	private NListBox listBox;

	private NTooltip tooltip;

	private Timer playTimer;
}
