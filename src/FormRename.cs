/*
 * A modal dialog that collects a name and an abbreviation. The caller sets EnteredName and
 * EnteredAbbreviation to prefill the boxes, shows the form, and reads both fields back when the
 * result is OK. OK only closes the dialog once both values are non-empty after trimming and the
 * name passes the file-name check.
 */
using Nevron.UI.WinForm.Controls;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

public class FormRename : Form
{
	/// <summary>
	/// Set only when OK validation passes. FormClosing turns it into the DialogResult, so closing
	/// by Cancel or any other way gives Cancel.
	/// </summary>
	private bool accepted;

	private IContainer components;
	internal string EnteredName;
	internal string EnteredAbbreviation;

	private NButton btnCancel;

	private CaptionTextBox txtValue;

	private NButton btnOK;

	private Label lbl1;

	private CaptionTextBox txtAbbr;

	private Label lblAbbr;

	public FormRename(Form owner, string title)
	{
		InitializeComponent();
		lbl1.Text = Localizer2.GetLocalizedString("2072");
		btnOK.Text = Localizer2.GetLocalizedString("4");
		btnCancel.Text = Localizer2.GetLocalizedString("3");
		lblAbbr.Text = Localizer2.GetLocalizedString("5055");
		Owner = owner;
		Text = title;
		accepted = false;
		ControlBox = false;
		NUIManager.ApplyPalette(this);
		AppHelpers.ConfigureDialog(this, btnOK, btnCancel, FormMain.ApplyButtonTheme);
		BackColor = NUIManager.Palette.Control;
		FormClosing += FormRename_FormClosing;
		btnCancel.Click += btnCancel_Click;
		btnOK.Click += btnOK_Click;
		base.Shown += FormRename_Shown;
	}

	/// <summary>
	/// The boxes are filled here rather than in the constructor, so values the caller assigns after
	/// construction but before showing still appear.
	/// </summary>
	private void FormRename_Shown(object sender, EventArgs e)
	{
		txtValue.Text = EnteredName;
		txtAbbr.Text = EnteredAbbreviation;
	}

	private void btnOK_Click(object sender, EventArgs e)
	{
		EnteredName = txtValue.Text;
		if (EnteredName != null)
		{
			EnteredName = EnteredName.Trim();
		}
		EnteredAbbreviation = txtAbbr.Text;
		if (EnteredAbbreviation != null)
		{
			EnteredAbbreviation = EnteredAbbreviation.Trim();
		}
		// The abbreviation is checked first. If both boxes are empty, only the abbreviation
		// message appears and focus goes to that box. The label text is lowercased before
		// formatting except in CJK languages.
		if (string.IsNullOrEmpty(EnteredAbbreviation))
		{
			string text = Localizer2.GetLocalizedString("8477");
			if (!Localizer2.IsCjkLanguage())
			{
				text = text.ToLower();
			}
			FormMessage.ShowTextWithCaptionAndIcon(string.Format(Localizer2.GetLocalizedString("4970"), text), Text, MessageBoxIcon.Hand);
			txtAbbr.Focus();
		}
		else if (string.IsNullOrEmpty(EnteredName))
		{
			FormMessage.ShowTextWithCaptionAndIcon(Localizer2.GetLocalizedString("893"), Text, MessageBoxIcon.Hand);
			txtValue.Focus();
		}
		else if (FormNewProject.IsValidFileName(EnteredName))
		{
			accepted = true;
			Close();
		}
	}

	private void btnCancel_Click(object sender, EventArgs e)
	{
		Close();
	}

	/// <summary>
	/// This sets DialogResult on every close, replacing the Cancel value preset on btnCancel in
	/// InitializeComponent.
	/// </summary>
	private void FormRename_FormClosing(object sender, FormClosingEventArgs e)
	{
		if (accepted)
		{
			DialogResult = DialogResult.OK;
		}
		else
		{
			DialogResult = DialogResult.Cancel;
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
		btnCancel = new NButton();
		txtValue = new CaptionTextBox();
		btnOK = new NButton();
		lbl1 = new Label();
		txtAbbr = new CaptionTextBox();
		lblAbbr = new Label();
		SuspendLayout();
		btnCancel.DialogResult = DialogResult.Cancel;
		btnCancel.Location = new Point(164, 115);
		btnCancel.Name = "btnCancel";
		btnCancel.Size = new Size(75, 23);
		btnCancel.TabIndex = 4;
		btnCancel.Text = "&Cancel";
		txtValue.Location = new Point(45, 35);
		txtValue.Name = "txtValue";
		txtValue.Size = new Size(229, 18);
		txtValue.TabIndex = 1;
		btnOK.Location = new Point(83, 115);
		btnOK.Name = "btnOK";
		btnOK.Size = new Size(75, 23);
		btnOK.TabIndex = 3;
		btnOK.Text = "&OK";
		lbl1.AutoSize = true;
		lbl1.Location = new Point(42, 19);
		lbl1.Name = "lbl1";
		lbl1.Size = new Size(35, 13);
		lbl1.TabIndex = 4;
		lbl1.Text = "Name";
		txtAbbr.Location = new Point(45, 83);
		txtAbbr.Name = "txtAbbr";
		txtAbbr.Size = new Size(78, 18);
		txtAbbr.TabIndex = 2;
		lblAbbr.AutoSize = true;
		lblAbbr.Location = new Point(42, 67);
		lblAbbr.Name = "lblAbbr";
		lblAbbr.Size = new Size(35, 13);
		lblAbbr.TabIndex = 8;
		lblAbbr.Text = "Name";
		AutoScaleDimensions = new SizeF(6f, 13f);
		AutoScaleMode = AutoScaleMode.Font;
		base.ClientSize = new Size(322, 150);
		base.Controls.Add(txtAbbr);
		base.Controls.Add(lblAbbr);
		base.Controls.Add(btnCancel);
		base.Controls.Add(txtValue);
		base.Controls.Add(btnOK);
		base.Controls.Add(lbl1);
		base.Name = "FormRename";
		Text = "FormRename";
		ResumeLayout(performLayout: false);
		PerformLayout();
	}
}
