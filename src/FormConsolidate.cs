/*
 * Dialog that asks for a tolerance choice and an "update nodes" flag. On load the combo is filled
 * with the integers 0 to 10 and item 5 is selected. OK and Cancel set okClicked and close the
 * form. FormClosing copies the choices into ToleranceIndex and UpdateNodes only when okClicked is
 * true, so callers should read those fields only after an OK result.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Nevron.UI.WinForm.Controls;
using Nevron.UI.WinForm.Docking;
using ScintillaNET;

public class FormConsolidate : HelpAwareForm
{
	/// <summary>
	/// Items are the integers 0 to 10 added in order, so the index equals the displayed value;
	/// picking 7 stores 7.
	/// </summary>
	internal int ToleranceIndex;

	internal bool UpdateNodes;

	/// <summary>
	/// Set by the buttons and read in FormClosing; closing the form any other way leaves it false,
	/// so the public fields stay untouched.
	/// </summary>
	private bool okClicked;

	private IContainer components;

	private Label label1;

	private ComboBoxWithDefaultText cmbTolerance;

	private NCheckBox chkUpdateNodes;

	private NButton btnOK;

	private NButton btnCancel;

	public FormConsolidate(FormMain formMain)
	{
		HelpTopic = 145;
		InitializeComponent();
		base.Owner = formMain;
		label1.Text = Localizer2.GetLocalizedString("79");
		chkUpdateNodes.Text = Localizer2.GetLocalizedString("80");
		btnOK.Text = Localizer2.GetLocalizedString("4");
		btnCancel.Text = Localizer2.GetLocalizedString("3");
		base.Text = Localizer2.GetLocalizedString("81");
		FormMain.ApplyFormStyle(this);
	}

	private void FormConsolidate_Load(object sender, EventArgs e)
	{
		NUIManager.ApplyPalette(this);
		base.BackColor = NUIManager.Palette.Control;
		cmbTolerance.Items.Clear();
		for (int i = 0; i < 11; i++)
		{
			cmbTolerance.Items.Add(i);
		}
		// Preselects the value 5 as the default tolerance.
		cmbTolerance.SelectedIndex = 5;
		AppHelpers.ResizeCheckAndRadioButtons(this);
	}

	private void btnOK_Click(object sender, EventArgs e)
	{
		okClicked = true;
		Close();
	}

	private void btnCancel_Click(object sender, EventArgs e)
	{
		okClicked = false;
		Close();
	}

	private void FormConsolidate_FormClosing(object sender, FormClosingEventArgs e)
	{
		if (okClicked)
		{
			base.DialogResult = DialogResult.OK;
			ToleranceIndex = cmbTolerance.SelectedIndex;
			UpdateNodes = chkUpdateNodes.Checked;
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
		label1 = new Label();
		cmbTolerance = new ComboBoxWithDefaultText();
		chkUpdateNodes = new NCheckBox();
		btnOK = new NButton();
		btnCancel = new NButton();
		base.SuspendLayout();
		label1.Location = new System.Drawing.Point(75, 29);
		label1.Name = "label1";
		label1.Size = new System.Drawing.Size(94, 13);
		label1.TabIndex = 0;
		label1.Text = "Tolerance (%)";
		cmbTolerance.ListProperties.ColumnOnLeft = false;
		cmbTolerance.ListProperties.ItemHeight = 16;
		cmbTolerance.Location = new System.Drawing.Point(161, 27);
		cmbTolerance.Name = "cmbTolerance";
		cmbTolerance.Size = new System.Drawing.Size(57, 18);
		cmbTolerance.TabIndex = 1;
		chkUpdateNodes.ButtonProperties.BorderOffset = 2;
		chkUpdateNodes.Checked = true;
		chkUpdateNodes.CheckState = CheckState.Checked;
		chkUpdateNodes.Location = new System.Drawing.Point(78, 61);
		chkUpdateNodes.Name = "chkUpdateNodes";
		chkUpdateNodes.Size = new System.Drawing.Size(202, 17);
		chkUpdateNodes.TabIndex = 2;
		chkUpdateNodes.Text = "Update affected nodes";
		btnOK.Location = new System.Drawing.Point(82, 98);
		btnOK.Name = "btnOK";
		btnOK.Size = new System.Drawing.Size(61, 23);
		btnOK.TabIndex = 3;
		btnOK.Text = "&OK";
		btnOK.Click += new System.EventHandler(btnOK_Click);
		btnCancel.DialogResult = DialogResult.Cancel;
		btnCancel.Location = new System.Drawing.Point(149, 98);
		btnCancel.Name = "btnCancel";
		btnCancel.Size = new System.Drawing.Size(61, 23);
		btnCancel.TabIndex = 4;
		btnCancel.Text = "&Cancel";
		btnCancel.Click += new System.EventHandler(btnCancel_Click);
		base.AcceptButton = btnOK;
		base.AutoScaleDimensions = new System.Drawing.SizeF(6f, 13f);
		base.AutoScaleMode = AutoScaleMode.Font;
		base.CancelButton = btnCancel;
		base.ClientSize = new System.Drawing.Size(292, 136);
		base.Controls.Add(cmbTolerance);
		base.Controls.Add(btnCancel);
		base.Controls.Add(btnOK);
		base.Controls.Add(chkUpdateNodes);
		base.Controls.Add(label1);
		base.FormBorderStyle = FormBorderStyle.Fixed3D;
		base.MaximizeBox = false;
		base.MinimizeBox = false;
		base.Name = "FormConsolidate";
		base.ShowIcon = false;
		base.ShowInTaskbar = false;
		base.StartPosition = FormStartPosition.CenterScreen;
		base.Text = "Consolidate Patterns";
		base.FormClosing += new System.Windows.Forms.FormClosingEventHandler(FormConsolidate_FormClosing);
		base.Load += new System.EventHandler(FormConsolidate_Load);
		base.ResumeLayout(false);
	}
}
