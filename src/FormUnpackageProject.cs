/*
 * Dialog that asks for a folder to unpackage a project into, plus an optional notify checkbox. The
 * caller sets TargetFolder beforehand as the suggested location. After an OK result it reads the
 * validated TargetFolder and NotifyMe. Compact mode hides the checkbox, shortens the form and
 * swaps in other title and note texts.
 */
using Nevron.UI.WinForm.Controls;
using PCSWMM;
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

public class FormUnpackageProject : Form
{
	private bool accepted;

	/// <summary>
	/// On input it is the suggested folder shown on Load. On output it is the trimmed folder the
	/// user chose, assigned only after validation succeeds.
	/// </summary>
	internal string TargetFolder;

	/// <summary>
	/// Copied from the checkbox only when the dialog is accepted.
	/// </summary>
	internal bool NotifyMe;

	private IContainer components;

	private NButton btnBrowse;

	private NButton btnCancel;

	private CaptionTextBox txtLocation;

	private NButton btnUnpackage;

	private Label lblNotes;

	private NCheckBox chkNotifyMe;

	public FormUnpackageProject(FormMain formMain, bool compactMode)
	{
		Owner = formMain;
		accepted = false;
		InitializeComponent();
		btnBrowse.Text = Localizer2.GetLocalizedString("178");
		btnCancel.Text = Localizer2.GetLocalizedString("32");
		btnUnpackage.Text = Localizer2.GetLocalizedString("1680");
		lblNotes.Text = Localizer2.GetLocalizedString("1681");
		Text = Localizer2.GetLocalizedString("1682");
		chkNotifyMe.Text = Localizer2.GetLocalizedString("982");
		AppHelpers.ResizeCheckAndRadioButtons(this);
		FormMain.ApplyFormSettings(this);
		// Compact mode moves both buttons to 18 px below Browse and sets the client height to 12
		// px below them.
		if (compactMode)
		{
			chkNotifyMe.Visible = false;
			int num = btnBrowse.Bounds.Bottom + 18;
			btnCancel.Location = new Point(btnCancel.Location.X, num);
			btnUnpackage.Location = new Point(btnUnpackage.Location.X, num);
			Text = Localizer2.GetLocalizedString("1684");
			lblNotes.Text = Localizer2.GetLocalizedString("1685");
			num = num + btnCancel.Height + 12;
			ClientSize = new Size(ClientSize.Width, num);
		}
		// The Unpackage button is widened to fit its localized text plus 12 px and kept 6 px left
		// of Cancel. For example, 90 px of text gives width 102 and X = Cancel.X − 108.
		int num2 = AppHelpers.MeasureTextWidth(btnUnpackage.Text, btnUnpackage.Font) + 12;
		if (num2 > btnUnpackage.Width)
		{
			btnUnpackage.Width = num2;
			btnUnpackage.Location = new Point(btnCancel.Location.X - 6 - num2, btnCancel.Location.Y);
		}
		base.Load += new System.EventHandler(FormUnpackageProject_Load);
	}

	private void FormUnpackageProject_Load(object sender, EventArgs e)
	{
		NUIManager.ApplyPalette(this);
		BackColor = NUIManager.Palette.Control;
		string text = TargetFolder;
		// A suggestion that is not on a fixed drive is replaced by the user's Documents folder.
		if (!AppHelpers.IsOnFixedDrive(text))
		{
			text = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
		}
		txtLocation.Text = text;
	}

	private void FormUnpackageProject_FormClosing(object sender, FormClosingEventArgs e)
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

	private void btnBrowse_Click(object sender, EventArgs e)
	{
		AppContext.MainForm.GetPOIStore().SelectFile(Localizer2.GetLocalizedString("1686"), txtLocation, TargetFolder, this, null);
	}

	private void btnUnpackage_Click(object sender, EventArgs e)
	{
		try
		{
			if (string.IsNullOrEmpty(txtLocation.Text))
			{
				FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("894"), MessageBoxIcon.Hand);
				txtLocation.Focus();
				txtLocation.SelectAll();
				return;
			}
			string text = txtLocation.Text.Trim();
			// Only the last folder level is ever created, so its parent must already exist. For
			// example, C:\Data\New needs C:\Data.
			string directoryName = Path.GetDirectoryName(text);
			if (!Directory.Exists(directoryName))
			{
				txtLocation.Focus();
				txtLocation.SelectAll();
				FormMessage.ShowTextWithIcon(string.Format(Localizer2.GetLocalizedString("986"), directoryName), MessageBoxIcon.Hand);
				return;
			}
			if (!Directory.Exists(text))
			{
				Directory.CreateDirectory(text);
			}
			TargetFolder = text;
		}
		catch (Exception exception_)
		{
			AppHelpers.ShowErrorDialog(exception_, null);
			txtLocation.Focus();
			txtLocation.SelectAll();
			return;
		}
		// Reached only after the folder passed validation.
		NotifyMe = chkNotifyMe.Checked;
		accepted = true;
		Close();
	}

	private void btnCancel_Click(object sender, EventArgs e)
	{
		accepted = false;
		Close();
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
		btnBrowse = new Nevron.UI.WinForm.Controls.NButton();
		btnCancel = new Nevron.UI.WinForm.Controls.NButton();
		txtLocation = new CaptionTextBox();
		btnUnpackage = new Nevron.UI.WinForm.Controls.NButton();
		lblNotes = new System.Windows.Forms.Label();
		chkNotifyMe = new Nevron.UI.WinForm.Controls.NCheckBox();
		SuspendLayout();
		btnBrowse.Location = new System.Drawing.Point(353, 54);
		btnBrowse.Name = "btnBrowse";
		btnBrowse.Size = new System.Drawing.Size(75, 22);
		btnBrowse.TabIndex = 2;
		btnBrowse.Text = "Browse...";
		btnBrowse.Click += new System.EventHandler(btnBrowse_Click);
		btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
		btnCancel.Location = new System.Drawing.Point(231, 116);
		btnCancel.Name = "btnCancel";
		btnCancel.Size = new System.Drawing.Size(75, 23);
		btnCancel.TabIndex = 6;
		btnCancel.Text = "Cancel";
		btnCancel.Click += new System.EventHandler(btnCancel_Click);
		txtLocation.Caption = null;
		txtLocation.SetPasteFilterEnabled(false);
		txtLocation.Location = new System.Drawing.Point(30, 56);
		txtLocation.Name = "txtLocation";
		txtLocation.Size = new System.Drawing.Size(317, 18);
		txtLocation.TabIndex = 1;
		btnUnpackage.Location = new System.Drawing.Point(150, 116);
		btnUnpackage.Name = "btnUnpackage";
		btnUnpackage.Size = new System.Drawing.Size(75, 23);
		btnUnpackage.TabIndex = 5;
		btnUnpackage.Text = "Unpackage";
		btnUnpackage.Click += new System.EventHandler(btnUnpackage_Click);
		lblNotes.AutoSize = true;
		lblNotes.Location = new System.Drawing.Point(27, 31);
		lblNotes.Name = "lblNotes";
		lblNotes.Size = new System.Drawing.Size(166, 13);
		lblNotes.TabIndex = 13;
		lblNotes.Text = "Unpackage PCSWMM project to:";
		chkNotifyMe.ButtonProperties.BorderOffset = 2;
		chkNotifyMe.Location = new System.Drawing.Point(30, 86);
		chkNotifyMe.Name = "chkNotifyMe";
		chkNotifyMe.Size = new System.Drawing.Size(104, 17);
		chkNotifyMe.TabIndex = 3;
		chkNotifyMe.Tag = "";
		chkNotifyMe.Text = "nCheckBox1";
		base.AcceptButton = btnUnpackage;
		base.AutoScaleDimensions = new System.Drawing.SizeF(6f, 13f);
		base.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
		base.CancelButton = btnCancel;
		base.ClientSize = new System.Drawing.Size(457, 151);
		base.Controls.Add(chkNotifyMe);
		base.Controls.Add(lblNotes);
		base.Controls.Add(btnBrowse);
		base.Controls.Add(btnCancel);
		base.Controls.Add(txtLocation);
		base.Controls.Add(btnUnpackage);
		base.FormBorderStyle = System.Windows.Forms.FormBorderStyle.Fixed3D;
		base.MaximizeBox = false;
		base.MinimizeBox = false;
		base.Name = "FormUnpackageProject";
		base.ShowIcon = false;
		base.ShowInTaskbar = false;
		base.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
		Text = "Unpackage PCSWMM Project";
		base.FormClosing += new System.Windows.Forms.FormClosingEventHandler(FormUnpackageProject_FormClosing);
		ResumeLayout(false);
		PerformLayout();
	}
}
