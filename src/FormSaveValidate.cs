/*
 * Shows a dialog that asks for a validation set name, listing the given source names in an
 * editable combo box with the current one preselected. OK accepts any nonblank text except
 * "Default" or "Custom", stores it in SelectedSource and closes. The closing handler turns the
 * accepted flag into DialogResult, so callers should read SelectedSource only after an OK result.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Nevron.UI.WinForm.Controls;

public class FormSaveValidate : Form
{
	internal string SelectedSource;

	/// <summary>
	/// Only a successful OK sets this, so every other way of closing, including the window's close
	/// box, ends in Cancel.
	/// </summary>
	private bool accepted;

	private IContainer components;

	private NButton btnCancel;

	private NButton btnOK;

	private Label lbl1;

	internal ComboBoxWithDefaultText cmbValSrc;

	public FormSaveValidate(FormMain formMain, List<string> sourceNames, string currentSource)
	{
		InitializeComponent();
		btnCancel.Text = Localizer2.GetLocalizedString("3");
		btnOK.Text = Localizer2.GetLocalizedString("4");
		lbl1.Text = Localizer2.GetLocalizedString("6854");
		base.Text = Localizer2.GetLocalizedString("6855");
		base.Owner = formMain;
		// If no name matches, index 0 stays selected, and when several match, the last one wins.
		// With an empty list, the guard below skips selection because 0 is not less than a count
		// of 0.
		int selectedIndex = 0;
		for (int i = 0; i < sourceNames.Count; i++)
		{
			cmbValSrc.Items.Add(sourceNames[i]);
			if (AppHelpers.EqualsIgnoreCaseTrimmed(sourceNames[i], currentSource))
			{
				selectedIndex = i;
			}
		}
		if (selectedIndex < cmbValSrc.Items.Count)
		{
			cmbValSrc.SelectedIndex = selectedIndex;
		}
		FormMain.ApplyDialogStyle(this);
	}

	private void FormSaveValidate_Load(object sender, EventArgs e)
	{
		Nevron.UI.WinForm.Controls.NUIManager.ApplyPalette(this);
		BackColor=(Nevron.UI.WinForm.Controls.NUIManager.Palette.Control);
	}

	private void btnOK_Click(object sender, EventArgs e)
	{
		if (string.IsNullOrEmpty(cmbValSrc.Text))
		{
			FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("6856"), MessageBoxIcon.Hand);
			cmbValSrc.Focus();
		}
		else if (!AppHelpers.EqualsIgnoreCaseTrimmed(cmbValSrc.Text, "Default") && !AppHelpers.EqualsIgnoreCaseTrimmed(cmbValSrc.Text, "Custom"))
		{
			SelectedSource = cmbValSrc.Text;
			accepted = true;
			Close();
		}
		else
		{
			FormMessage.ShowTextWithIcon(string.Format(Localizer2.GetLocalizedString("6857"), cmbValSrc.Text), MessageBoxIcon.Hand);
			cmbValSrc.Focus();
		}
	}

	private void btnCancel_Click(object sender, EventArgs e)
	{
		Close();
	}

	/// <summary>
	/// Sets DialogResult on every close path from the single accepted flag, whichever button or
	/// close action started it.
	/// </summary>
	private void FormSaveValidate_FormClosing(object sender, FormClosingEventArgs e)
	{
		if (accepted)
		{
			base.DialogResult=DialogResult.OK;
		}
		else
		{
			base.DialogResult=DialogResult.Cancel;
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
		btnCancel = new Nevron.UI.WinForm.Controls.NButton();
		btnOK = new Nevron.UI.WinForm.Controls.NButton();
		lbl1 = new System.Windows.Forms.Label();
		cmbValSrc = new ComboBoxWithDefaultText();
		SuspendLayout();
		btnCancel.DialogResult=DialogResult.Cancel;
		btnCancel.Location=(new System.Drawing.Point(178, 100));
		btnCancel.Name = "btnCancel";
		btnCancel.Size=(new System.Drawing.Size(75, 23));
		btnCancel.TabIndex = 7;
		btnCancel.Text = "&Cancel";
		btnCancel.Click += new System.EventHandler(btnCancel_Click);
		btnOK.Location=(new System.Drawing.Point(97, 100));
		btnOK.Name = "btnOK";
		btnOK.Size=(new System.Drawing.Size(75, 23));
		btnOK.TabIndex = 6;
		btnOK.Text = "&OK";
		btnOK.Click += new System.EventHandler(btnOK_Click);
		lbl1.AutoSize = true;
		lbl1.Location=(new System.Drawing.Point(73, 35));
		lbl1.Name = "lbl1";
		lbl1.Size=(new System.Drawing.Size(102, 13));
		lbl1.TabIndex = 4;
		lbl1.Text = "Validation set name:";
		cmbValSrc.Editable = true;
		cmbValSrc.ListProperties.ColumnOnLeft = false;
		cmbValSrc.Location=(new System.Drawing.Point(76, 51));
		cmbValSrc.Name = "cmbValSrc";
		cmbValSrc.Size=(new System.Drawing.Size(199, 21));
		cmbValSrc.TabIndex = 47;
		base.AcceptButton = btnOK;
		base.AutoScaleDimensions=(new System.Drawing.SizeF(6f, 13f));
		base.AutoScaleMode=(System.Windows.Forms.AutoScaleMode.Font);
		base.CancelButton = btnCancel;
		base.ClientSize=(new System.Drawing.Size(350, 138));
		base.Controls.Add(cmbValSrc);
		base.Controls.Add(btnCancel);
		base.Controls.Add(btnOK);
		base.Controls.Add(lbl1);
		base.FormBorderStyle=(System.Windows.Forms.FormBorderStyle.Fixed3D);
		base.MaximizeBox = false;
		base.MinimizeBox = false;
		base.Name = "FormSaveValidate";
		base.ShowIcon = false;
		base.ShowInTaskbar = false;
		base.StartPosition=(System.Windows.Forms.FormStartPosition.CenterScreen);
		base.Text = "Save Validation Set";
		base.Load += new System.EventHandler(FormSaveValidate_Load);
		base.FormClosing += new System.Windows.Forms.FormClosingEventHandler(FormSaveValidate_FormClosing);
		ResumeLayout(performLayout: false);
		PerformLayout();
	}
}
