/*
 * Top-docked toolbar host whose height follows its ribbon-layout toolbars. Each resize finds the
 * tallest visible ribbon NToolbar and sets the height to that plus one, times the row count.
 * Setting the row count forces a resize and so a relayout, and auto-sizing can be switched off.
 * With the border flag on, painting adds a bottom line and passes the graphics to the main form.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Nevron.System;
using Nevron.UI.WinForm.Controls;

internal class ToolbarDecorator : NDecorator
{
	public int GetRowCount()
	{
		return this.rowCount;
	}

	public void SetRowCount(int value)
	{
		this.rowCount = value;
		this.OnResize(new EventArgs());
	}

	internal bool IsAutoSizeEnabled()
	{
		return this.autoSizeEnabled;
	}

	internal void SetAutoSizeEnabled(bool value)
	{
		this.autoSizeEnabled = value;
	}

	internal bool IsBorderVisible()
	{
		return this.borderVisible;
	}

	internal void SetBorderVisible(bool value)
	{
		this.borderVisible = value;
	}

	protected override CreateParams CreateParams
	{
		get
		{
			CreateParams createParams = base.CreateParams;
			createParams.ExStyle |= 33554432;
			return createParams;
		}
	}

	public ToolbarDecorator()
	{
		this.SetAutoSizeEnabled(true);
		this.rowCount = 1;
		base.Dock = DockStyle.Top;
		base.FillInfo.FillStyle = FillStyle.Solid;
		base.StrokeInfo.Draw = false;
		this.borderVisible = false;
		base.Padding = new Padding(0);
	}

	protected override void OnPaint(PaintEventArgs e)
	{
		base.OnPaint(e);
		if (this.IsBorderVisible())
		{
			Pen pen = new Pen(NUIManager.Palette.ControlBorder);
			// The inset line leaves 1 px free at each end, and the other style spans the full
			// width.
			if (this.useInsetBorder)
			{
				e.Graphics.DrawLine(pen, 1, base.Height - 1, base.Width - 2, base.Height - 1);
			}
			else
			{
				e.Graphics.DrawLine(pen, 0, base.Height - 1, base.Width - 1, base.Height - 1);
			}
			pen.Dispose();
			// Passes the paint graphics and this decorator to the main form's method_827 when a
			// main form is set.
			AppContext.MainForm?.method_827(e.Graphics, this);
		}
	}

	protected override void OnResize(EventArgs e)
	{
		base.OnResize(e);
		this.LayoutToolbars();
	}

	public void LayoutToolbars()
	{
		int num = 0;
		if (!this.autoSizeEnabled)
		{
			return;
		}
		if (base.Controls.Count > 0)
		{
			for (int i = 0; i < base.Controls.Count; i++)
			{
				if (base.Controls[i].Visible)
				{
					NToolbar toolbar = base.Controls[i] as NToolbar;
					if (toolbar != null && toolbar.CommandLayout == CommandLayout.Ribbon && toolbar.Height > num)
					{
						num = toolbar.Height;
					}
				}
			}
			if (num > 0)
			{
				// A tallest ribbon toolbar of 90 px with 2 rows gives (90 + 1) * 2 = 182. With no
				// visible ribbon toolbar, num stays 0 and the height is left alone.
				num = (num + 1) * this.GetRowCount();
				if (base.Height != num && num > 0)
				{
					base.Height = num;
					base.Refresh();
				}
			}
		}
	}

	internal bool useInsetBorder = true;
	private int rowCount;
	private bool autoSizeEnabled;
	private bool borderVisible;
}
