/*
 * A popup that lets the user reorder a list of column names and then choose ascending or
 * descending. The caller sets ColumnNames before showing it, and Load fills the list view from it.
 * The move buttons and context-menu commands swap item texts inside the list. Ascending and
 * Descending write the new order back into the same List object, set SortDirection and close;
 * Close leaves both as they were.
 */
using Nevron.UI.WinForm.Controls;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
public class FormSortOrder : MyPopup {
	/// <summary>
	/// Used for both input and output. The Asc/Desc handlers clear and refill this exact instance,
	/// so the caller sees the new order through the reference it passed in. If it is null or empty
	/// at Load, the popup closes at once.
	/// </summary>
	internal List<string> ColumnNames;

	/// <summary>
	/// Stays None unless Ascending or Descending is clicked, so a None value after closing means
	/// the user cancelled.
	/// </summary>
	internal SortOrder SortDirection;

	private IContainer components;

	private NButton btnDesc;

	private NListView lstColumns;

	private Label timeLabel;

	private NCommand pageCommandTwo;

	private NCommand pageCommandThree;

	private NCommand editShapeCommand;

	private NCommand flagCommand;

	private NButton btnTop;

	private NButton btnUp;

	private NButton btnDown;

	private NButton btnBottom;

	private NButton btnAsc;

	private NButton btnClose;

	private TimedContextMenu contextMenu;

	public FormSortOrder() {
		HelpIndex = 184;
		InitializeComponent();
		btnDesc.Text = Localizer2.GetLocalizedString("1395");
		pageCommandTwo.Properties.Text = Localizer2.GetLocalizedString("1639");
		pageCommandThree.Properties.Text = Localizer2.GetLocalizedString("1397");
		editShapeCommand.Properties.Text = Localizer2.GetLocalizedString("1398");
		flagCommand.Properties.Text = Localizer2.GetLocalizedString("1640");
		btnTop.Text = Localizer2.GetLocalizedString("1400");
		btnUp.Text = Localizer2.GetLocalizedString("41");
		btnDown.Text = Localizer2.GetLocalizedString("43");
		btnBottom.Text = Localizer2.GetLocalizedString("1401");
		Title = Localizer2.GetLocalizedString("1402");
		btnAsc.Text = Localizer2.GetLocalizedString("1403");
		btnClose.Text = Localizer2.GetLocalizedString("168");
		FormMain.ApplyButtonTheme(this);
		SortDirection = SortOrder.None;
		timeLabel.Text = Localizer2.GetLocalizedString("1404");
		btnAsc.Click += btnAsc_Click;
		btnDesc.Click += btnDesc_Click;
		// Measured text width plus 12 px of padding. If the Descending button must grow, it grows
		// leftward and keeps a 6 px gap from Close, and Ascending moves with it. For example, with
		// Close at X=208 and num=90, Desc goes to 112 and Asc to 112-6-75=31.
		int num = AppHelpers.MeasureTextWidth(btnDesc.Text, btnDesc.Font) + 12;
		if (num > btnDesc.Width) {
			btnDesc.Width = num;
			btnDesc.Location = new Point(btnClose.Location.X - 6 - num, btnClose.Location.Y);
			btnAsc.Location = new Point(btnDesc.Location.X - 6 - btnAsc.Width, btnAsc.Location.Y);
		}
		num = AppHelpers.MeasureTextWidth(btnAsc.Text, btnAsc.Font) + 12;
		if (num > btnAsc.Width) {
			btnAsc.Width = num;
			btnAsc.Location = new Point(btnDesc.Location.X - 6 - num, btnAsc.Location.Y);
		}
		// If Ascending has been pushed left of the list's left edge, the fixed layout no longer
		// fits, so the form is rebuilt wider.
		if (btnAsc.Location.X < lstColumns.Location.X) {
			RearrangeLayout();
		}
	}

	/// <summary>
	/// Places Asc, Desc and Close left to right from the list's left edge. It then gives the four
	/// side buttons Close's width, right-aligns them with Close, shrinks the list to end 6 px
	/// before them, and sizes the form with a 9 px margin.
	/// </summary>
	private void RearrangeLayout() {
		btnAsc.Location = new Point(lstColumns.Location.X, btnAsc.Location.Y);
		btnDesc.Location = new Point(btnAsc.Bounds.Right + 6, btnAsc.Location.Y);
		btnClose.Location = new Point(btnDesc.Bounds.Right + 6, btnDesc.Location.Y);
		NButton nButton = btnTop;
		NButton nButton2 = btnUp;
		int num = (btnUp.Width = (btnDown.Width = (btnBottom.Width = btnClose.Width)));
		nButton2.Width = (nButton.Width = num);
		int num2 = btnClose.Bounds.Right - btnTop.Width;
		btnTop.Location = new Point(num2, btnTop.Location.Y);
		btnUp.Location = new Point(num2, btnUp.Location.Y);
		btnDown.Location = new Point(num2, btnDown.Location.Y);
		btnBottom.Location = new Point(num2, btnBottom.Location.Y);
		lstColumns.Width = num2 - lstColumns.Location.X - 6;
		Size = new Size(btnClose.Bounds.Right + 9, btnClose.Bounds.Bottom + 9);
	}

	private void FormSortOrder_Load(object sender, EventArgs e) {
		NUIManager.ApplyPalette(this);
		BackColor = NUIManager.Palette.Control;
		if (ColumnNames != null && ColumnNames.Count != 0) {
			// The column width is reduced by 21 instead of 4 px from a fixed count of 12 names,
			// not from the list's actual height.
			if (ColumnNames.Count < 12) {
				lstColumns.Columns.Add(Localizer2.GetLocalizedString("1405"), lstColumns.Width - 4);
			} else {
				lstColumns.Columns.Add(Localizer2.GetLocalizedString("1405"), lstColumns.Width - 21);
			}
			for (int i = 0; i < ColumnNames.Count; i++) {
				ListViewItem value = new ListViewItem(ColumnNames[i]);
				lstColumns.Items.Add(value);
			}
			// Selecting the first item fires SelectedIndexChanged, which disables Top and Up at
			// index 0. The Count check above guarantees this item exists.
			lstColumns.Items[0].Selected = true;
			lstColumns.AlternateRows = true;
			lstColumns.AlternateRowColorBackColor = NUIManager.Palette.ControlDark;
		} else {
			ClosePopup();
		}
	}

	/// <summary>
	/// Copies the item texts, in their current visual order, back into ColumnNames.
	/// </summary>
	private void btnAsc_Click(object sender, EventArgs e) {
		ColumnNames.Clear();
		for (int i = 0; i < lstColumns.Items.Count; i++) {
			string text = lstColumns.Items[i].Text;
			ColumnNames.Add(text);
		}
		SortDirection = SortOrder.Ascending;
		ClosePopup();
	}

	private void btnDesc_Click(object sender, EventArgs e) {
		ColumnNames.Clear();
		for (int i = 0; i < lstColumns.Items.Count; i++) {
			string text = lstColumns.Items[i].Text;
			ColumnNames.Add(text);
		}
		SortDirection = SortOrder.Descending;
		ClosePopup();
	}

	/// <summary>
	/// Moves the selection to the bottom by swapping texts with the last item, not by shifting.
	/// With A,B,C,D and B selected, the result is A,D,C,B.
	/// </summary>
	private void flagCommand_Click(object sender, CommandEventArgs e) {
		if (lstColumns.SelectedItems.Count == 1) {
			int index = lstColumns.SelectedItems[0].Index;
			int num = lstColumns.Items.Count - 1;
			if (index != num) {
				string text = lstColumns.Items[index].Text;
				lstColumns.Items[index].Text = lstColumns.Items[num].Text;
				lstColumns.Items[num].Text = text;
				// Selecting the new position keeps the highlight on the moved name and refreshes
				// the button states.
				lstColumns.Items[num].Selected = true;
			}
		}
	}

	/// <summary>
	/// Swaps with the next item, which is a true one-step move down; on the last item it does
	/// nothing.
	/// </summary>
	private void editShapeCommand_Click(object sender, CommandEventArgs e) {
		if (lstColumns.SelectedItems.Count == 1) {
			int index = lstColumns.SelectedItems[0].Index;
			int num = index + 1;
			if (num < lstColumns.Items.Count) {
				string text = lstColumns.Items[index].Text;
				lstColumns.Items[index].Text = lstColumns.Items[num].Text;
				lstColumns.Items[num].Text = text;
				lstColumns.Items[num].Selected = true;
			}
		}
	}

	/// <summary>
	/// Swaps with item 0. With A,B,C,D and C selected, the result is C,B,A,D.
	/// </summary>
	private void pageCommandTwo_Click(object sender, CommandEventArgs e) {
		if (lstColumns.IsDisposed) {
			return;
		}
		if (lstColumns.SelectedItems.Count == 1) {
			int index = lstColumns.SelectedItems[0].Index;
			int num = 0;
			if (index != 0) {
				string text = lstColumns.Items[index].Text;
				lstColumns.Items[index].Text = lstColumns.Items[num].Text;
				lstColumns.Items[num].Text = text;
				lstColumns.Items[num].Selected = true;
			}
		}
	}

	/// <summary>
	/// Swaps with the previous item; on index 0 it does nothing.
	/// </summary>
	private void pageCommandThree_Click(object sender, CommandEventArgs e) {
		if (lstColumns.SelectedItems.Count == 1) {
			int index = lstColumns.SelectedItems[0].Index;
			int num = index - 1;
			if (num >= 0) {
				string text = lstColumns.Items[index].Text;
				lstColumns.Items[index].Text = lstColumns.Items[num].Text;
				lstColumns.Items[num].Text = text;
				lstColumns.Items[num].Selected = true;
			}
		}
	}

	/// <summary>
	/// Enables the menu commands with the same index rules that lstColumns_SelectedIndexChanged
	/// applies to the side buttons, then shows the menu at the cursor.
	/// </summary>
	private void lstColumns_MouseUp(object sender, MouseEventArgs e) {
		if (e.Button == MouseButtons.Right) {
			bool flag = lstColumns.SelectedItems.Count == 1;
			bool enabled = false;
			bool enabled2 = false;
			if (flag) {
				int index = lstColumns.SelectedItems[0].Index;
				enabled = index > 0;
				enabled2 = index < lstColumns.Items.Count - 1;
			}
			flagCommand.Enabled = enabled2;
			editShapeCommand.Enabled = enabled2;
			pageCommandTwo.Enabled = enabled;
			pageCommandThree.Enabled = enabled;
			contextMenu.Show(sender, Cursor.Position);
		}
	}

	/// <summary>
	/// Passes null arguments, which the command handlers never read.
	/// </summary>
	private void btnTop_Click(object sender, EventArgs e) {
		pageCommandTwo_Click(null, null);
	}

	private void btnUp_Click(object sender, EventArgs e) {
		pageCommandThree_Click(null, null);
	}

	private void btnDown_Click(object sender, EventArgs e) {
		editShapeCommand_Click(null, null);
	}

	private void btnBottom_Click(object sender, EventArgs e) {
		flagCommand_Click(null, null);
	}

	/// <summary>
	/// Top and Up need a selection above index 0; Down and Bottom need a selection before the last
	/// item.
	/// </summary>
	private void lstColumns_SelectedIndexChanged(object sender, EventArgs e) {
		bool flag = lstColumns.SelectedItems.Count == 1;
		bool enabled = false;
		bool enabled2 = false;
		if (flag) {
			int index = lstColumns.SelectedItems[0].Index;
			enabled = index > 0;
			enabled2 = index < lstColumns.Items.Count - 1;
		}
		btnUp.Enabled = enabled;
		btnTop.Enabled = enabled;
		btnDown.Enabled = enabled2;
		btnBottom.Enabled = enabled2;
	}

	private void btnClose_Click(object sender, EventArgs e) {
		ClosePopup();
	}

	protected override void Dispose(bool disposing) {
		// The context menu is handed to the helper on every call, whatever the value of disposing.
		AppHelpers.DisposeContextMenu(contextMenu);
		if (disposing && components != null) {
			components.Dispose();
		}
		base.Dispose(disposing);
	}

	/// <summary>
	/// Its English texts are replaced by localized strings in the constructor, which must run this
	/// method before touching any control.
	/// </summary>
	private void InitializeComponent() {
		btnDesc = new NButton();
		lstColumns = new NListView();
		timeLabel = new Label();
		contextMenu = new TimedContextMenu();
		pageCommandTwo = new NCommand();
		pageCommandThree = new NCommand();
		editShapeCommand = new NCommand();
		flagCommand = new NCommand();
		btnTop = new NButton();
		btnUp = new NButton();
		btnDown = new NButton();
		btnBottom = new NButton();
		btnAsc = new NButton();
		btnClose = new NButton();
		SuspendLayout();
		btnDesc.Location = new Point(127, 202);
		btnDesc.Name = "btnDesc";
		btnDesc.Size = new Size(75, 23);
		btnDesc.TabIndex = 7;
		btnDesc.Text = "Descending";
		lstColumns.AlternateRowColorBackColor = Color.Empty;
		lstColumns.AlternateRows = true;
		lstColumns.BackColor = Color.FromArgb(245, 245, 245);
		lstColumns.ForeColor = Color.FromArgb(0, 0, 0);
		lstColumns.HeaderCustomDraw = false;
		lstColumns.HeaderStyle = ColumnHeaderStyle.None;
		lstColumns.HideSelection = false;
		lstColumns.ItemCustomDraw = false;
		lstColumns.Location = new Point(5, 43);
		lstColumns.MultiSelect = false;
		lstColumns.Name = "lstColumns";
		lstColumns.Size = new Size(217, 153);
		lstColumns.TabIndex = 1;
		lstColumns.UseCompatibleStateImageBehavior = false;
		lstColumns.View = View.Details;
		lstColumns.SelectedIndexChanged += lstColumns_SelectedIndexChanged;
		lstColumns.MouseUp += lstColumns_MouseUp;
		timeLabel.AutoSize = true;
		timeLabel.BackColor = Color.Transparent;
		timeLabel.Location = new Point(2, 27);
		timeLabel.Name = "lbl";
		timeLabel.Size = new Size(139, 13);
		timeLabel.TabIndex = 3;
		timeLabel.Text = "Please set the order for sort:";
		contextMenu.Commands.AddRange(new NCommand[4] {
			pageCommandTwo,
			pageCommandThree,
			editShapeCommand,
			flagCommand
		});
		pageCommandTwo.Properties.Text = "Move to Top";
		pageCommandTwo.Click += pageCommandTwo_Click;
		pageCommandThree.Properties.Text = "Move Up";
		pageCommandThree.Click += pageCommandThree_Click;
		editShapeCommand.Properties.Text = "Move Down";
		editShapeCommand.Click += editShapeCommand_Click;
		flagCommand.Properties.Text = "Move to Bottom";
		flagCommand.Click += flagCommand_Click;
		btnTop.Location = new Point(228, 43);
		btnTop.Name = "btnTop";
		btnTop.Size = new Size(55, 23);
		btnTop.TabIndex = 2;
		btnTop.Text = "Top";
		btnTop.Click += btnTop_Click;
		btnUp.Location = new Point(228, 72);
		btnUp.Name = "btnUp";
		btnUp.Size = new Size(55, 23);
		btnUp.TabIndex = 3;
		btnUp.Text = "Up";
		btnUp.Click += btnUp_Click;
		btnDown.Location = new Point(228, 101);
		btnDown.Name = "btnDown";
		btnDown.Size = new Size(55, 23);
		btnDown.TabIndex = 4;
		btnDown.Text = "Down";
		btnDown.Click += btnDown_Click;
		btnBottom.Location = new Point(228, 130);
		btnBottom.Name = "btnBottom";
		btnBottom.Size = new Size(55, 23);
		btnBottom.TabIndex = 5;
		btnBottom.Text = "Bottom";
		btnBottom.Click += btnBottom_Click;
		btnAsc.Location = new Point(46, 202);
		btnAsc.Name = "btnAsc";
		btnAsc.Size = new Size(75, 23);
		btnAsc.TabIndex = 6;
		btnAsc.Text = "Ascending";
		btnClose.DialogResult = DialogResult.Cancel;
		btnClose.Location = new Point(208, 202);
		btnClose.Name = "btnClose";
		btnClose.Size = new Size(75, 23);
		btnClose.TabIndex = 8;
		btnClose.Text = "&Close";
		btnClose.UseVisualStyleBackColor = false;
		btnClose.Click += btnClose_Click;
		base.AutoScaleDimensions = new SizeF(6f, 13f);
		base.AutoScaleMode = AutoScaleMode.Font;
		base.Controls.Add(btnClose);
		base.Controls.Add(btnAsc);
		base.Controls.Add(btnBottom);
		base.Controls.Add(btnDown);
		base.Controls.Add(btnUp);
		base.Controls.Add(btnTop);
		base.Controls.Add(timeLabel);
		base.Controls.Add(lstColumns);
		base.Controls.Add(btnDesc);
		base.Name = "FormSortOrder";
		base.Size = new Size(292, 234);
		Load += FormSortOrder_Load;
		Controls.SetChildIndex(btnDesc, 0);
		Controls.SetChildIndex(lstColumns, 0);
		Controls.SetChildIndex(timeLabel, 0);
		Controls.SetChildIndex(btnTop, 0);
		Controls.SetChildIndex(btnUp, 0);
		Controls.SetChildIndex(btnDown, 0);
		Controls.SetChildIndex(btnBottom, 0);
		Controls.SetChildIndex(btnAsc, 0);
		Controls.SetChildIndex(btnClose, 0);
		ResumeLayout(false);
		PerformLayout();
	}
}
