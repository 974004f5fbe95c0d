/*
 * Lays out a vertical side bar with two stacked sections, each a header button above a gallery
 * list, separated by a draggable splitter. ExpandUp, CollapseUp and ShowSplit put the upper
 * section into one of three states: sized to its items, shrunk to its button, or at a remembered
 * split. Each of them resizes pnlUp and pnlDown, fits each list to the height left in its panel,
 * and ends with UpdateSplitterBorder. The fields upExpanded, upCollapsed and splitPosition carry
 * that state between button clicks, splitter drags and resizes. SaveState and LoadState store the
 * state, plus both scroll offsets, as one comma-separated registry string.
 */
using System;
using Nevron.UI.WinForm.Controls;
using Nevron.GraphicsCore;
using Nevron.UI;
using System.Windows.Forms;
using System.ComponentModel;
using System.Drawing;
using Microsoft.VisualBasic;
using System.Linq;
using System.Windows.Forms;
using System.ComponentModel;
using System.Drawing;

public class SideBar : UserControl
{
	/// <summary>
	/// Value name passed with the "Summary" section to the AppHelpers registry calls.
	/// </summary>
	private const string StateKey = "Side bar status";
	/// <summary>
	/// Top of pnlDown after the last splitter drag; ShowSplit restores it, falling back to the
	/// maximum when out of range.
	/// </summary>
	private int splitPosition;
	private bool upCollapsed;
	/// <summary> 
	/// Required designer variable.
	/// </summary>
	private System.ComponentModel.IContainer components;

	public SideBar()
	{
		//This call is required by the Component Designer.
		InitializeComponent();

		// Both buttons are one row plus 6 pixels tall. The splitter limits and list offsets below
		// derive from these heights, so this must come first.
		this.btnUp.Height = this.btnDown.Height = LayoutHelpers.RowHeight + 6;

		//Add any initialization after the InitializeComponent() call
		this.DoubleBuffered = true;
		this.Resize += new EventHandler(SideBar_Resize);
		this.pnlDown.Location = new Point(0, this.vSplitter.Location.Y + this.vSplitter.Height);
		// MinSize keeps the upper pane at least a button tall; MinExtra keeps the lower button,
		// less one pixel, visible.
		this.vSplitter.MinSize = this.btnUp.Height;
		this.vSplitter.MinExtra = this.btnDown.Height - 1;
		this.btnDown.Location = new Point(-1, this.btnDown.Location.Y);
		this.btnUp.Click += new EventHandler(btnUp_Click);
		this.btnDown.Click += new EventHandler(btnDown_Click);
		this.lstUp.ItemLayout = GalleryPanelLayout.Vertical;
		// lstUp starts one pixel higher because btnUp sits at y=-1; the lists go to the back so
		// the buttons draw over any overlap.
		this.lstUp.Location = new Point(0, this.btnUp.Height - 1);
		this.lstUp.SendToBack();
		this.lstDown.Location = new Point(0, this.btnDown.Height);
		this.lstDown.SendToBack();
		this.lstDown.ItemLayout = GalleryPanelLayout.Vertical;

	}

	public NButton GetUpButton()
	{
		return this.btnUp;
	}

	public NGalleryPanel GetUpList()
	{
		return this.lstUp;
	}

	public NButton GetDownButton()
	{
		return this.btnDown;
	}

	public NGalleryPanel GetDownList()
	{
		return this.lstDown;
	}

	public void SaveState()
	{
		// Field order matches LoadState: expanded flag, collapsed flag, split position, upper
		// scroll, lower scroll, e.g. "False,True,200,0,24".
		string string_ = this.upExpanded + "," + this.upCollapsed + "," + this.splitPosition + "," + this.lstUp.ScrollAmount.Height + "," + this.lstDown.ScrollAmount.Height;
		AppHelpers.WriteRegistryString(null, "Summary", StateKey, string_);
	}

	public void LoadState()
	{
		try
		{
			int num = 0;
			string string_ = AppHelpers.ReadRegistryString(null, "Summary", StateKey, string.Empty);
			char[] separator = new char[]
			{
				','
			};
			string[] array;
			// With nothing stored, pnlDown gets its button plus one list row and 6 pixels, and
			// pnlUp takes what remains of pnlOut less the splitter.
			if (string.IsNullOrEmpty(string_))
			{
				this.pnlDown.Height = this.btnDown.Height + this.lstDown.ItemSize.Height + 6;
				int height = this.pnlOut.Height - this.pnlDown.Height;
				this.pnlUp.Height = height - this.vSplitter.Height;
				this.pnlDown.Location = new Point(this.pnlDown.Location.X, height);
				this.lstUp.Visible = true;
				// A list fills its panel below its own top offset minus one pixel; a non-positive
				// result leaves its height unchanged.
				num = this.pnlUp.Height - this.lstUp.Location.Y - 1;
				if (num > 0)
				{
					this.lstUp.Height = num;
				}
				num = this.pnlDown.Height - this.lstDown.Location.Y - 1;
				if (num > 0)
				{
					this.lstDown.Height = num;
				}
			}
			else
			{
				array = string_.Split(separator, StringSplitOptions.RemoveEmptyEntries);
				// A value that does not split into exactly five fields is ignored; a malformed
				// boolean or number throws and lands in the catch.
				if (array.Length == 5)
				{
					this.upExpanded = Convert.ToBoolean(array[0]);
					this.upCollapsed = Convert.ToBoolean(array[1]);
					this.splitPosition = Convert.ToInt32(array[2]);
					// splitPosition is assigned first because ShowSplit reads it. Expanded wins
					// over collapsed.
					if (this.upExpanded)
					{
						this.ExpandUp();
					}
					else if (this.upCollapsed)
					{
						this.CollapseUp();
					}
					else
					{
						this.ShowSplit();
					}
					this.UpdateSplitterBorder();
					num = Convert.ToInt32(array[3]);
					this.lstUp.ScrollAmount = new NSize(0, num);
					num = Convert.ToInt32(array[4]);
					this.lstDown.ScrollAmount = new NSize(0, num);
				}
			}
		}
		catch (Exception ex)
		{
			Console.Write(ex.ToString());
		}
	}

	/// <summary>
	/// Expands a collapsed upper section, then selects the first item whose label equals itemText,
	/// scrolling it into view. Unknown text selects nothing.
	/// </summary>
	public void SelectItem(string itemText)
	{
		if (this.upCollapsed)
		{
			this.ExpandUp();
		}
		int i;
		for (i = 0; i < this.lstUp.Items.Count; i++)
		{
			if (itemText == this.lstUp.Items[i].Label.Text)
			{
				break;
			}
		}
		if (i == this.lstUp.Items.Count)
		{
			return;
		}
		// Bottom edge of the item within the view. E.g. i=3, 20-pixel rows and scroll 10 give 70;
		// a 50-pixel list then scrolls to 70-50+10+2 = 32.
		int num = (i + 1) * this.lstUp.ItemSize.Height - this.lstUp.ScrollAmount.Height;
		if (num > this.lstUp.Height)
		{
			this.lstUp.ScrollAmount = new NSize(0, num - this.lstUp.Height + this.lstUp.ScrollAmount.Height + 2);
		}
		this.lstUp.Items[i].Selected = true;
	}

	#region Event Handlers

	private void btnDown_Click(object sender, EventArgs e)
	{
		if (this.upCollapsed)
		{
			this.ShowSplit();
		}
		else
		{
			this.CollapseUp();
		}
		this.lstUp.Focus();
	}

	private void ShowSplit()
	{
		int height = this.splitPosition;
		this.upCollapsed = false;
		// A split above the upper button's bottom, or too low for the lower button, falls back to
		// the lowest allowed split, which counts as expanded. E.g. height 443 with 26-pixel
		// buttons gives 417.
		if (height > this.ClientSize.Height - this.btnDown.Height || height < this.btnUp.Height)
		{
			height = this.ClientSize.Height - this.btnDown.Height;
		}
		this.upExpanded = (height == this.ClientSize.Height - this.btnDown.Height);
		// Leaves the layout untouched when the upper button and splitter do not fit, though the
		// flags above are already changed.
		if (height < this.btnUp.Height + this.vSplitter.Height)
		{
			return;
		}
		this.pnlDown.Location = new Point(this.pnlDown.Location.X, height);
		this.pnlDown.Height = this.ClientSize.Height - height;
		this.pnlUp.Height = height - this.vSplitter.Height;
		int num = this.pnlUp.Height - this.lstUp.Location.Y - 1;
		this.lstUp.Visible = (num > 0);
		if (num > 0)
		{
			this.lstUp.Height = num;
		}
		num = this.pnlDown.Height - this.lstDown.Location.Y - 1;
		if (num > 0)
		{
			this.lstDown.Height = num;
		}
		this.UpdateSplitterBorder();
	}

	private void CollapseUp()
	{
		this.upExpanded = false;
		this.upCollapsed = true;
		this.pnlUp.Height = this.btnUp.Height - 1;
		int num = this.pnlUp.Height + this.vSplitter.Height;
		this.pnlDown.Location = new Point(this.pnlDown.Location.X, num);
		// If the control is no taller than the upper button plus splitter, only pnlDown's position
		// changes.
		if (this.ClientSize.Height <= this.pnlDown.Location.Y)
		{
			return;
		}
		this.pnlDown.Height = this.ClientSize.Height - this.pnlDown.Location.Y;
		this.lstUp.Visible = false;
		int num2 = this.pnlDown.Height - this.lstDown.Location.Y - 1;
		if (num2 > 0)
		{
			this.lstDown.Height = num2;
		}
		this.UpdateSplitterBorder();
		this.lstUp.Focus();
	}

	/// <summary>
	/// When not expanded, this expands; otherwise it returns to the split, or collapses if
	/// upCollapsed is also set.
	/// </summary>
	private void btnUp_Click(object sender, EventArgs e)
	{
		if (this.upExpanded)
		{
			if (this.upCollapsed)
			{
				this.CollapseUp();
				return;
			}
			this.ShowSplit();
			return;
		}
		else
		{
			this.ExpandUp();
		}
	}

	private void ExpandUp()
	{
		this.upExpanded = true;
		this.upCollapsed = false;
		int num;
		if (this.lstUp.Items.Count > 0)
		{
			// Space for every item: button, rows, splitter and 2 pixels. E.g. 26 + 3×20 + 6 + 2 =
			// 94. The cap below keeps the lower button visible.
			num = this.btnUp.Height + this.lstUp.Items.Count * this.lstUp.ItemSize.Height + this.vSplitter.Height + 2;
		}
		else
		{
			num = this.ClientSize.Height - this.btnDown.Height;
		}
		if (num > this.ClientSize.Height - this.btnDown.Height)
		{
			num = this.ClientSize.Height - this.btnDown.Height;
		}
		this.pnlDown.Location = new Point(this.pnlDown.Location.X, num);
		if (this.ClientSize.Height <= num)
		{
			return;
		}
		this.pnlDown.Height = this.ClientSize.Height - num;
		this.pnlUp.Height = num - this.vSplitter.Height;
		this.lstUp.Visible = true;
		int num2 = this.pnlUp.Height - this.lstUp.Location.Y - 1;
		if (num2 > 0)
		{
			this.lstUp.Height = num2;
		}
		num2 = this.pnlDown.Height - this.lstDown.Location.Y - 1;
		if (num2 > 0)
		{
			this.lstDown.Height = num2;
		}
		this.UpdateSplitterBorder();
		this.lstUp.Focus();
	}

	#endregion

	/// <summary>
	/// Widths always follow the client width, with items 22 pixels narrower. Heights change only
	/// once both buttons and the splitter fit.
	/// </summary>
	private void SideBar_Resize(object sender, EventArgs e)
	{
		this.pnlDown.Width = base.ClientSize.Width;
		this.btnUp.Width = (this.btnDown.Width = this.pnlDown.Width);
		this.lstUp.ItemSize = new NSize(this.btnUp.Width - 22, LayoutHelpers.RowHeight);
		this.lstUp.Width = this.btnUp.Width - 3;
		this.lstDown.ItemSize = new NSize(this.btnDown.Width - 22, LayoutHelpers.RowHeight);
		this.lstDown.Width = this.btnDown.Width - 3;
		int num = base.ClientSize.Height;
		if (num < this.btnDown.Height * 2 + this.vSplitter.Height)
		{
			return;
		}
		num = base.ClientSize.Height - this.pnlDown.Location.Y;
		// A lower panel no taller than its button is pinned to the bottom at button height, and
		// the upper pane shrinks to match.
		if (num > this.btnDown.Height)
		{
			this.pnlDown.Height = num;
		}
		else
		{
			num = base.ClientSize.Height - this.btnDown.Height;
			this.pnlDown.Location = new Point(this.pnlDown.Location.X, num);
			this.pnlDown.Height = this.btnDown.Height;
			this.pnlUp.Height = num - this.vSplitter.Height;
			num = this.pnlUp.Height - this.lstUp.Location.Y - 1;
			this.lstUp.Visible = (num > 0);
			if (num > 0)
			{
				this.lstUp.Height = num;
			}
		}
		num = this.pnlDown.Height - this.lstDown.Location.Y - 1;
		if (num > 0)
		{
			this.lstDown.Height = num;
		}
		this.UpdateSplitterBorder();
	}

	/// <summary>
	/// The top line shows only while the splitter sits below the upper button; it repaints just
	/// when that flag changes.
	/// </summary>
	private void UpdateSplitterBorder()
	{
		bool flag;
		if ((flag = (this.vSplitter.Location.Y > this.btnUp.Height)) != this.vSplitter.drawTopBorder)
		{
			this.vSplitter.drawTopBorder = flag;
			this.vSplitter.Invalidate();
		}
	}

	/// <summary>
	/// Out-of-range drags only clamp SplitY; in-range drags resize both panels and clear both state
	/// flags. Either way, pnlDown's top is remembered.
	/// </summary>
	private void vSplitter_SplitterMoved(object sender, SplitterEventArgs e)
	{
		int num = base.ClientSize.Height - this.btnDown.Height;
		if (e.Y > num)
		{
			e.SplitY = num;
		}
		else if (e.Y < this.btnUp.Height)
		{
			e.SplitY = this.btnUp.Height;
		}
		else
		{
			this.pnlUp.Height = e.Y;
			this.pnlDown.Location = new Point(this.pnlDown.Location.X, e.Y + this.vSplitter.Height);
			this.pnlDown.Height = base.ClientSize.Height - this.pnlDown.Location.Y;
			this.upExpanded = false;
			this.upCollapsed = false;
		}
		this.splitPosition = this.pnlDown.Location.Y;
		int num2 = this.pnlUp.Height - this.lstUp.Location.Y - 1;
		this.lstUp.Visible = (num2 > 0);
		if (num2 > 0)
		{
			this.lstUp.Height = num2;
		}
		num2 = this.pnlDown.Height - this.lstDown.Location.Y - 1;
		if (num2 > 0)
		{
			this.lstDown.Height = num2;
		}
		this.UpdateSplitterBorder();
	}

	#region Component Designer generated code
	/// <summary> 
	/// Clean up any resources being used.
	/// </summary>
	protected override void Dispose(bool disposing)
	{
		if (disposing && this.components != null)
		{
			this.components.Dispose();
		}
		base.Dispose(disposing);
	}

	/// <summary> 
	/// Required method for Designer support - do not modify 
	/// the contents of this method with the code editor.
	/// </summary>
	private void InitializeComponent()
	{
		this.pnlOut = new NUIPanel();
		this.vSplitter = new SideSplitter();
		this.pnlDown = new NUIPanel();
		this.lstDown = new NGalleryPanel();
		this.btnDown = new NButton();
		this.pnlUp = new NUIPanel();
		this.lstUp = new NGalleryPanel();
		this.btnUp = new NButton();
		this.pnlOut.SuspendLayout();
		this.pnlDown.SuspendLayout();
		this.lstDown.BeginInit();
		this.pnlUp.SuspendLayout();
		this.lstUp.BeginInit();
		this.SuspendLayout();
		// 
		// pnlOut
		// 
		this.pnlOut.Controls.Add(this.vSplitter);
		this.pnlOut.Controls.Add(this.pnlDown);
		this.pnlOut.Controls.Add(this.pnlUp);
		this.pnlOut.Dock = DockStyle.Fill;
		this.pnlOut.FillInfo.Draw = false;
		this.pnlOut.Location = new Point(0, 0);
		this.pnlOut.Margin = new Padding(0);
		this.pnlOut.Name = "pnlOut";
		this.pnlOut.Size = new Size(238, 443);
		this.pnlOut.TabIndex = 0;
		this.pnlOut.Text = "nuiPanel1";
		// 
		// vSplitter
		// 
		this.vSplitter.Cursor = Cursors.SizeNS;
		this.vSplitter.Dock = DockStyle.Top;
		this.vSplitter.Location = new Point(0, 134);
		this.vSplitter.Margin = new Padding(0);
		this.vSplitter.MinimumSize = new Size(34, 5);
		this.vSplitter.Name = "vSplitter";
		this.vSplitter.Size = new Size(236, 6);
		this.vSplitter.TabIndex = 2;
		this.vSplitter.TabStop = false;
		this.vSplitter.SplitterMoved += new SplitterEventHandler(this.vSplitter_SplitterMoved);
		// 
		// pnlDown
		// 
		this.pnlDown.Border.Style = BorderStyle3D.Flat;
		this.pnlDown.Controls.Add(this.lstDown);
		this.pnlDown.Controls.Add(this.btnDown);
		this.pnlDown.Location = new Point(26, 156);
		this.pnlDown.Name = "pnlDown";
		this.pnlDown.Size = new Size(176, 285);
		this.pnlDown.TabIndex = 1;
		this.pnlDown.Text = "nuiPanel1";
		// 
		// lstDown
		// 
		this.lstDown.BackColor = Color.Transparent;
		this.lstDown.Location = new Point(3, 90);
		this.lstDown.Name = "lstDown";
		this.lstDown.ShadowInfo.Draw = false;
		this.lstDown.Size = new Size(149, 108);
		this.lstDown.StrokeInfo.Draw = false;
		this.lstDown.TabIndex = 2;
		this.lstDown.Text = "nGalleryPanel1";
		// 
		// btnDown
		// 
		this.btnDown.Location = new Point(0, 0);
		this.btnDown.Name = "btnDown";
		this.btnDown.Size = new Size(176, 35);
		this.btnDown.TabIndex = 1;
		this.btnDown.UseVisualStyleBackColor = false;
		// 
		// pnlUp
		// 
		this.pnlUp.Border.Style = BorderStyle3D.Flat;
		this.pnlUp.Controls.Add(this.lstUp);
		this.pnlUp.Controls.Add(this.btnUp);
		this.pnlUp.Dock = DockStyle.Top;
		this.pnlUp.Location = new Point(0, 0);
		this.pnlUp.Name = "pnlUp";
		this.pnlUp.Size = new Size(236, 134);
		this.pnlUp.TabIndex = 0;
		this.pnlUp.Text = "nuiPanel1";
		// 
		// lstUp
		// 
		this.lstUp.BackColor = Color.Transparent;
		this.lstUp.Location = new Point(3, 28);
		this.lstUp.Name = "lstUp";
		this.lstUp.ShadowInfo.Draw = false;
		this.lstUp.Size = new Size(230, 108);
		this.lstUp.StrokeInfo.Draw = false;
		this.lstUp.TabIndex = 1;
		this.lstUp.Text = "nGalleryPanel1";
		// 
		// btnUp
		// 
		this.btnUp.Location = new Point(-1, -1);
		this.btnUp.Name = "btnUp";
		this.btnUp.Size = new Size(75, 35);
		this.btnUp.TabIndex = 0;
		this.btnUp.UseVisualStyleBackColor = false;
		// 
		// SideBar
		// 
		this.AutoScaleDimensions = new SizeF(6f, 13f);
		this.AutoScaleMode = AutoScaleMode.Font;
		this.Controls.Add(this.pnlOut);
		this.Name = "SideBar";
		this.Size = new Size(238, 443);
		this.pnlOut.ResumeLayout(false);
		this.pnlDown.ResumeLayout(false);
		this.lstDown.EndInit();
		this.pnlUp.ResumeLayout(false);
		this.lstUp.EndInit();
		this.ResumeLayout(false);

	}
	#endregion

	#region Fields

	/// <summary>
	/// Starts true, matching the expanded state that LoadState sets up when nothing is stored.
	/// </summary>
	private bool upExpanded = true;

	private NUIPanel pnlOut;

	private SideSplitter vSplitter;

	private NUIPanel pnlDown;

	private NUIPanel pnlUp;

	private NButton btnDown;

	private NButton btnUp;

	private NGalleryPanel lstUp;

	private NGalleryPanel lstDown;

	#endregion
}
