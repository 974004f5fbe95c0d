/*
 * Dialog for choosing a rain format from FieldCatalog's names. The constructor fills the combo,
 * selects the first entry and wires the click and closing handlers. OK stores the selected index
 * in FormatIndex and closes only when that index lies within RainFormatCodes. FormClosing then
 * turns the accepted flag into DialogResult OK or Cancel.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Nevron.UI.WinForm.Controls;
using Nevron.UI.WinForm.Docking;
using ScintillaNET;

public class FormCreateGages : HelpAwareForm
{
	/// <summary>
	/// Stays false unless OK passes the range check, so every other way of closing yields
	/// DialogResult Cancel.
	/// </summary>
	private bool accepted;

	internal int FormatIndex;

	private IContainer components;

	private Label lblRainFormat;

	private NButton btnCancel;

	private NButton btnOK;

	private ComboBoxWithDefaultText cmbRainFormat;

	public FormCreateGages(FormMain formMain)
	{
		HelpTopic = 166;
		InitializeComponent();
		lblRainFormat.Text = Localizer2.GetLocalizedString("4270") + AppConstants.ColonSeparator();
		btnCancel.Text = Localizer2.GetLocalizedString("3");
		btnOK.Text = Localizer2.GetLocalizedString("4");
		base.Text = Localizer2.GetLocalizedString("83");
		base.Owner = formMain;
		accepted = false;
		btnOK.Click += new System.EventHandler(btnOK_Click);
		btnCancel.Click += new System.EventHandler(btnCancel_Click);
		base.FormClosing += new System.Windows.Forms.FormClosingEventHandler(FormCreateGages_FormClosing);
		cmbRainFormat.AddItems(FieldCatalog.GetRainFormatNames());
		cmbRainFormat.SelectedIndex = 0;
		base.BackColor = NUIManager.Palette.Control;
		NUIManager.ApplyPalette(this);
		FormMain.ApplyFormStyle(this);
	}

	private void FormCreateGages_FormClosing(object sender, FormClosingEventArgs e)
	{
		if (accepted)
		{
			base.DialogResult = DialogResult.OK;
		}
		else
		{
			base.DialogResult = DialogResult.Cancel;
		}
	}

	private void btnCancel_Click(object sender, EventArgs e)
	{
		accepted = false;
		Close();
	}

	private void btnOK_Click(object sender, EventArgs e)
	{
		FormatIndex = cmbRainFormat.SelectedIndex;
		// SelectedIndex is -1 when nothing is selected, and this bound keeps FormatIndex a valid
		// position in RainFormatCodes. On failure the dialog stays open and focus returns to the
		// combo, though FormatIndex keeps the rejected value.
		if (FormatIndex >= 0 && FormatIndex < FieldCatalog.RainFormatCodes.Length)
		{
			accepted = true;
			Close();
		}
		else
		{
			cmbRainFormat.Focus();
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
		lblRainFormat = new Label();
		btnCancel = new NButton();
		btnOK = new NButton();
		cmbRainFormat = new ComboBoxWithDefaultText();
		base.SuspendLayout();
		lblRainFormat.AutoSize = true;
		lblRainFormat.Location = new System.Drawing.Point(41, 31);
		lblRainFormat.Name = "lblRainFormat";
		lblRainFormat.Size = new System.Drawing.Size(67, 13);
		lblRainFormat.TabIndex = 7;
		lblRainFormat.Text = "Rain Format:";
		btnCancel.DialogResult = DialogResult.Cancel;
		btnCancel.Location = new System.Drawing.Point(134, 97);
		btnCancel.Name = "btnCancel";
		btnCancel.Size = new System.Drawing.Size(75, 23);
		btnCancel.TabIndex = 16;
		btnCancel.Text = "&Cancel";
		btnOK.Location = new System.Drawing.Point(53, 97);
		btnOK.Name = "btnOK";
		btnOK.Size = new System.Drawing.Size(75, 23);
		btnOK.TabIndex = 15;
		btnOK.Text = "&OK";
		cmbRainFormat.DefaultText = null;
		cmbRainFormat.ListProperties.CheckBoxDataMember = "";
		cmbRainFormat.ListProperties.DataSource = null;
		cmbRainFormat.ListProperties.DisplayMember = "";
		cmbRainFormat.Location = new System.Drawing.Point(44, 47);
		cmbRainFormat.Name = "cmbRainFormat";
		cmbRainFormat.SetDropDownOffset(0);
		cmbRainFormat.Size = new System.Drawing.Size(174, 22);
		cmbRainFormat.TabIndex = 17;
		cmbRainFormat.Text = "nComboBox1";
		base.AcceptButton = btnOK;
		base.AutoScaleDimensions = new System.Drawing.SizeF(6f, 13f);
		base.AutoScaleMode = AutoScaleMode.Font;
		base.CancelButton = btnCancel;
		base.ClientSize = new System.Drawing.Size(262, 132);
		base.Controls.Add(cmbRainFormat);
		base.Controls.Add(btnCancel);
		base.Controls.Add(btnOK);
		base.Controls.Add(lblRainFormat);
		base.Name = "FormCreateGages";
		base.Text = "Set Rain Format";
		base.ResumeLayout(false);
		base.PerformLayout();
	}
}
