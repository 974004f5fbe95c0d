/*
 * Shows a checklist of names with every item checked at first and returns the positions of the
 * checked ones. Import fills SelectedIndices and closes only if at least one item is checked.
 * FormClosing then sets DialogResult to OK after a confirmed import and to Cancel for any other
 * close, and callers read SelectedIndices afterwards.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

public class FormImportSaved : Form
{
	private bool importConfirmed;

	internal List<int> SelectedIndices;

	private IContainer components;

	private ThemedListBox lstNames;

	private Nevron.UI.WinForm.Controls.NButton btnClearAll;

	private Nevron.UI.WinForm.Controls.NButton btnSelectAll;

	private Label lblTitle;

	private Nevron.UI.WinForm.Controls.NButton btnImport;

	private Nevron.UI.WinForm.Controls.NButton btnCancel;

	private Label timeLabel;

	public FormImportSaved(List<string> names, string source, string itemKind, Form owner)
	{
		Owner = owner;
		InitializeComponent();
		btnClearAll.Text = Localizer2.GetLocalizedString("36");
		btnSelectAll.Text = Localizer2.GetLocalizedString("13");
		btnImport.Text = Localizer2.GetLocalizedString("442");
		btnCancel.Text = Localizer2.GetLocalizedString("32");
		FormMain.ApplyButtonTheme(this);
		SelectedIndices = new List<int>();
		importConfirmed = false;
		Text = string.Format(Localizer2.GetLocalizedString("443"), itemKind);
		lblTitle.Text = Localizer2.GetLocalizedString("444") + "\r\n" + source;
		timeLabel.Text = string.Format(Localizer2.GetLocalizedString("445"), itemKind.ToLower());
		for (int i = 0; i < names.Count; i++)
		{
			lstNames.Items.Add(names[i]);
		}
		FormClosing += FormImportSaved_FormClosing;
		// The four buttons and the form all widen by the same amount when the Select-all caption
		// plus LayoutHelpers.ControlGap exceeds the button width; a caption measuring 80 with a
		// gap of 8 on a 75-wide button adds 13.
		int extraWidth = AppHelpers.MeasureTextWidth(btnSelectAll.Text, btnSelectAll.Font) + LayoutHelpers.ControlGap - btnSelectAll.Width;
		if (extraWidth > 0)
		{
			btnSelectAll.Width += extraWidth;
			btnClearAll.Width += extraWidth;
			btnImport.Width += extraWidth;
			btnCancel.Width += extraWidth;
			Width += extraWidth;
		}
	}

	/// <summary>
	/// Overrides whatever DialogResult the closing path set, so the Cancel button, Escape and the
	/// close box all end as Cancel unless Import was confirmed.
	/// </summary>
	private void FormImportSaved_FormClosing(object sender, FormClosingEventArgs e)
	{
		if (importConfirmed)
		{
			DialogResult = DialogResult.OK;
		}
		else
		{
			DialogResult = DialogResult.Cancel;
		}
	}

	private void FormImportSaved_Load(object sender, EventArgs e)
	{
		BackColor = Nevron.UI.WinForm.Controls.NUIManager.Palette.Control;
		Nevron.UI.WinForm.Controls.NUIManager.ApplyPalette(this);
		// The handlers are attached here, not in InitializeComponent. The direct call with null
		// arguments checks every item before the form first appears.
		btnSelectAll.Click += btnSelectAll_Click;
		btnClearAll.Click += btnClearAll_Click;
		btnCancel.Click += btnCancel_Click;
		btnImport.Click += btnImport_Click;
		btnSelectAll_Click(null, null);
	}

	private void btnImport_Click(object sender, EventArgs e)
	{
		// The list is rebuilt on each press in list order, so its entries match positions in the
		// names passed to the constructor.
		SelectedIndices.Clear();
		for (int i = 0; i < lstNames.Items.Count; i++)
		{
			if (lstNames.Items[i].Checked)
			{
				SelectedIndices.Add(i);
			}
		}
		if (SelectedIndices.Count == 0)
		{
			FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("446"), System.Windows.Forms.MessageBoxIcon.Hand);
			return;
		}
		importConfirmed = true;
		Close();
	}

	private void btnCancel_Click(object sender, EventArgs e)
	{
		Close();
	}

	private void btnClearAll_Click(object sender, EventArgs e)
	{
		for (int i = 0; i < lstNames.Items.Count; i++)
		{
			lstNames.Items[i].Checked = false;
		}
	}

	private void btnSelectAll_Click(object sender, EventArgs e)
	{
		for (int i = 0; i < lstNames.Items.Count; i++)
		{
			lstNames.Items[i].Checked = true;
		}
	}

	protected override void Dispose(bool disposing)
	{
		if (disposing && components != null)
		{
			components.Dispose();
		}
		base.Dispose(disposing);
	}

	private void InitializeComponent()
	{
		lstNames = new ThemedListBox();
		btnClearAll = new Nevron.UI.WinForm.Controls.NButton();
		btnSelectAll = new Nevron.UI.WinForm.Controls.NButton();
		lblTitle = new Label();
		btnImport = new Nevron.UI.WinForm.Controls.NButton();
		btnCancel = new Nevron.UI.WinForm.Controls.NButton();
		timeLabel = new Label();
		SuspendLayout();
		lstNames.CheckBoxes = true;
		lstNames.ColumnOnLeft = false;
		lstNames.Location = new Point(22, 62);
		lstNames.Name = "lstNames";
		lstNames.SelectionMode = SelectionMode.None;
		lstNames.Size = new Size(262, 244);
		lstNames.TabIndex = 48;
		btnClearAll.Location = new Point(290, 91);
		btnClearAll.Name = "btnClearAll";
		btnClearAll.Size = new Size(75, 23);
		btnClearAll.TabIndex = 50;
		btnClearAll.Text = "Clear all";
		btnSelectAll.Location = new Point(290, 62);
		btnSelectAll.Name = "btnSelectAll";
		btnSelectAll.Size = new Size(75, 23);
		btnSelectAll.TabIndex = 49;
		btnSelectAll.Text = "Select all";
		lblTitle.AutoSize = true;
		lblTitle.Location = new Point(19, 9);
		lblTitle.Name = "lblTitle";
		lblTitle.Size = new Size(65, 13);
		lblTitle.TabIndex = 53;
		lblTitle.Text = "place holder";
		btnImport.Location = new Point(290, 254);
		btnImport.Name = "btnImport";
		btnImport.Size = new Size(75, 23);
		btnImport.TabIndex = 51;
		btnImport.Text = "Import";
		btnCancel.DialogResult = DialogResult.Cancel;
		btnCancel.Location = new Point(290, 283);
		btnCancel.Name = "btnCancel";
		btnCancel.Size = new Size(75, 23);
		btnCancel.TabIndex = 52;
		btnCancel.Text = "Cancel";
		timeLabel.AutoSize = true;
		timeLabel.Location = new Point(19, 46);
		timeLabel.Name = "lbl";
		timeLabel.Size = new Size(65, 13);
		timeLabel.TabIndex = 54;
		timeLabel.Text = "place holder";
		AcceptButton = btnImport;
		AutoScaleDimensions = new SizeF(6f, 13f);
		AutoScaleMode = AutoScaleMode.Font;
		CancelButton = btnCancel;
		ClientSize = new Size(377, 318);
		Controls.Add(timeLabel);
		Controls.Add(lstNames);
		Controls.Add(btnClearAll);
		Controls.Add(btnSelectAll);
		Controls.Add(lblTitle);
		Controls.Add(btnImport);
		Controls.Add(btnCancel);
		FormBorderStyle = FormBorderStyle.Fixed3D;
		MaximizeBox = false;
		MinimizeBox = false;
		Name = "FormImportSaved";
		ShowIcon = false;
		ShowInTaskbar = false;
		StartPosition = FormStartPosition.CenterScreen;
		Text = "FormImportSaved";
		Load += FormImportSaved_Load;
		ResumeLayout(false);
		PerformLayout();
	}
}
