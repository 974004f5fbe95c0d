/*
 * Dialog that edits one FtpSettings object in place. The constructor localizes and themes the
 * form, fills the four boxes from the settings (creating an empty FtpSettings when given null) and
 * moves the boxes right if a translated label overlaps them. OK runs ValidateInput and copies the
 * boxes back into the same object. It then either hands the remote path to the radar data manager
 * and requests a project refresh, or saves everything, and closes. Cancel closes without writing
 * anything.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Nevron.UI.WinForm.Controls;

public class FormConnection : System.Windows.Forms.Form
{
	/// <summary>
	/// Taken from AppContext.MainForm and also used as Owner; the OK handler reaches
	/// radarDataManager and SaveAll through it.
	/// </summary>
	private FormMain formMain;

	/// <summary>
	/// The object edited in place, so a caller that passed an instance sees the new values after
	/// OK; when null was passed, the replacement created here is only reachable through this field.
	/// </summary>
	internal FtpSettings ftpSettings;

	private System.ComponentModel.IContainer components;

	private System.Windows.Forms.Label lblPassword;

	private CaptionTextBox txtPassword;

	private System.Windows.Forms.Label lblUser;

	private CaptionTextBox txtUserID;

	private System.Windows.Forms.Label lblFolder;

	private CaptionTextBox txtFolder;

	private System.Windows.Forms.Label lblServer;

	private CaptionTextBox txtServer;

	private Nevron.UI.WinForm.Controls.NButton btnOK;

	private Nevron.UI.WinForm.Controls.NButton btnCancel;

	public FormConnection(FtpSettings settings)
	{
		// Owner is set before InitializeComponent, so it is already in place while the controls
		// are built.
		formMain = AppContext.MainForm;
		base.Owner = formMain;
		InitializeComponent();
		lblPassword.Text = Localizer2.GetLocalizedString("6183");
		lblUser.Text = Localizer2.GetLocalizedString("6182");
		lblFolder.Text = Localizer2.GetLocalizedString("6008");
		lblServer.Text = Localizer2.GetLocalizedString("7378");
		btnOK.Text = Localizer2.GetLocalizedString("4");
		btnCancel.Text = Localizer2.GetLocalizedString("3");
		// The title reuses the localized server label after StripUnitSuffix rather than a string
		// of its own.
		Text = AppHelpers.StripUnitSuffix(lblServer.Text);
		txtPassword.UseSystemPasswordChar = true;
		AppHelpers.ConfigureDialog(this, btnOK, btnCancel, FormMain.ApplyButtonTheme);
		btnOK.Click += btnOK_Click;
		btnCancel.Click += btnCancel_Click;
		NUIManager.ApplyPalette(this);
		BackColor = NUIManager.Palette.Control;
		// Replacing null here means the box loading below and the writes in btnOK_Click never
		// dereference a null settings object.
		if (settings == null)
		{
			settings = new FtpSettings();
		}
		ftpSettings = settings;
		txtServer.Text = settings.Host;
		txtFolder.Text = settings.RemotePath;
		txtUserID.Text = settings.UserName;
		txtPassword.Text = settings.EncryptedPassword;
		// A failure while creating the font is swallowed, leaving the designer fonts; the chained
		// assignment gives all four boxes the same Font instance.
		try
		{
			if (Localizer2.GetLanguage() == Localizer2.Languages.Chinese)
			{
				txtPassword.Font = new System.Drawing.Font("MS San Serif", 8f);
				System.Drawing.Font font;
				txtFolder.Font = (font = (txtUserID.Font = txtPassword.Font));
				txtServer.Font = font;
			}
		}
		catch
		{
		}
		// The designer puts labels at x=25 and boxes at x=116; the boxes are realigned only when
		// the widest localized label ends past 116.
		int num = AppHelpers.GetMaxRightEdge(new System.Windows.Forms.Control[4] { lblServer, lblFolder, lblUser, lblPassword });
		if (num > txtServer.Location.X)
		{
			AppHelpers.AlignControlsLeft(new System.Windows.Forms.Control[4] { txtServer, txtFolder, txtUserID, txtPassword }, num, true);
		}
	}

	/// <summary>
	/// Any exception from the save or refresh path is shown in an error dialog and the dialog stays
	/// open; Close is reached only after a full success.
	/// </summary>
	private void btnOK_Click(object sender, System.EventArgs e)
	{
		try
		{
			if (!ValidateInput())
			{
				return;
			}
			ftpSettings.Host = txtServer.Text;
			ftpSettings.RemotePath = txtFolder.Text;
			ftpSettings.UserName = txtUserID.Text;
			ftpSettings.EncryptedPassword = txtPassword.Text;
			// With a shape file loaded, RemotePath becomes the manager's ExportFileName; otherwise
			// SaveAll runs instead and no refresh is requested.
			if (formMain.radarDataManager.HasShapeFile())
			{
				formMain.radarDataManager.ExportFileName = ftpSettings.RemotePath;
				formMain.radarDataManager.RequestProjectRefresh();
			}
			else
			{
				formMain.SaveAll();
			}
			Close();
		}
		catch (System.Exception ex)
		{
			AppHelpers.ShowErrorDialog(ex, null);
		}
	}

	private void btnCancel_Click(object sender, System.EventArgs e)
	{
		Close();
	}

	/// <summary>
	/// Checks server, then user, then password, and stops at the first empty box, focusing it and
	/// showing a message. The folder may be empty, and text made only of spaces passes because only
	/// null or empty is tested.
	/// </summary>
	private bool ValidateInput()
	{
		if (string.IsNullOrEmpty(txtServer.Text))
		{
			txtServer.Focus();
			// The localized template receives the server label text, with its suffix stripped, as
			// argument 0.
			FormMessage.ShowTextWithIcon(string.Format(Localizer2.GetLocalizedString("4830"), AppHelpers.StripUnitSuffix(lblServer.Text)), System.Windows.Forms.MessageBoxIcon.Hand);
			return false;
		}
		if (string.IsNullOrEmpty(txtUserID.Text))
		{
			txtUserID.Focus();
			FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("6190"), System.Windows.Forms.MessageBoxIcon.Hand);
			return false;
		}
		if (string.IsNullOrEmpty(txtPassword.Text))
		{
			txtPassword.Focus();
			FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("6191"), System.Windows.Forms.MessageBoxIcon.Hand);
			return false;
		}
		return true;
	}

	protected override void Dispose(bool disposing)
	{
		if (disposing && components != null)
		{
			components.Dispose();
		}
		base.Dispose(disposing);
	}

	/// <summary>
	/// Rows are 24 px apart (y 22, 46, 70, 94); tab indexes 143 to 146 run through the boxes in row
	/// order, then OK at 147 and Cancel at 148.
	/// </summary>
	private void InitializeComponent()
	{
		lblPassword = new System.Windows.Forms.Label();
		txtPassword = new CaptionTextBox();
		lblUser = new System.Windows.Forms.Label();
		txtUserID = new CaptionTextBox();
		lblFolder = new System.Windows.Forms.Label();
		txtFolder = new CaptionTextBox();
		lblServer = new System.Windows.Forms.Label();
		txtServer = new CaptionTextBox();
		btnOK = new Nevron.UI.WinForm.Controls.NButton();
		btnCancel = new Nevron.UI.WinForm.Controls.NButton();
		SuspendLayout();
		lblPassword.AutoSize = true;
		lblPassword.Location = new System.Drawing.Point(25, 95);
		lblPassword.Name = "lblPassword";
		lblPassword.Size = new System.Drawing.Size(56, 13);
		lblPassword.TabIndex = 153;
		lblPassword.Text = "Password:";
		txtPassword.Caption = null;
		txtPassword.SetPasteFilterEnabled(false);
		txtPassword.Location = new System.Drawing.Point(116, 94);
		txtPassword.Name = "txtPassword";
		txtPassword.Size = new System.Drawing.Size(189, 18);
		txtPassword.TabIndex = 146;
		lblUser.AutoSize = true;
		lblUser.Location = new System.Drawing.Point(25, 71);
		lblUser.Name = "lblUser";
		lblUser.Size = new System.Drawing.Size(46, 13);
		lblUser.TabIndex = 152;
		lblUser.Text = "User ID:";
		txtUserID.Caption = null;
		txtUserID.SetPasteFilterEnabled(false);
		txtUserID.Location = new System.Drawing.Point(116, 70);
		txtUserID.Name = "txtUserID";
		txtUserID.Size = new System.Drawing.Size(189, 18);
		txtUserID.TabIndex = 145;
		lblFolder.AutoSize = true;
		lblFolder.Location = new System.Drawing.Point(25, 47);
		lblFolder.Name = "lblFolder";
		lblFolder.Size = new System.Drawing.Size(39, 13);
		lblFolder.TabIndex = 151;
		lblFolder.Text = "Folder:";
		txtFolder.Caption = null;
		txtFolder.SetPasteFilterEnabled(false);
		txtFolder.Location = new System.Drawing.Point(116, 46);
		txtFolder.Name = "txtFolder";
		txtFolder.Size = new System.Drawing.Size(189, 18);
		txtFolder.TabIndex = 144;
		lblServer.AutoSize = true;
		lblServer.Location = new System.Drawing.Point(25, 23);
		lblServer.Name = "lblServer";
		lblServer.Size = new System.Drawing.Size(69, 13);
		lblServer.TabIndex = 150;
		lblServer.Text = "SFTP server:";
		txtServer.Caption = null;
		txtServer.SetPasteFilterEnabled(false);
		txtServer.Location = new System.Drawing.Point(116, 22);
		txtServer.Name = "txtServer";
		txtServer.Size = new System.Drawing.Size(189, 18);
		txtServer.TabIndex = 143;
		btnOK.Location = new System.Drawing.Point(91, 128);
		btnOK.Name = "btnOK";
		btnOK.Size = new System.Drawing.Size(75, 23);
		btnOK.TabIndex = 147;
		btnOK.Text = "&OK";
		btnOK.UseVisualStyleBackColor = false;
		btnCancel.Location = new System.Drawing.Point(172, 128);
		btnCancel.Name = "btnCancel";
		btnCancel.Size = new System.Drawing.Size(75, 23);
		btnCancel.TabIndex = 148;
		btnCancel.Text = "&Cancel";
		btnCancel.UseVisualStyleBackColor = false;
		AutoScaleDimensions = new System.Drawing.SizeF(6f, 13f);
		AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
		base.ClientSize = new System.Drawing.Size(339, 163);
		base.Controls.Add(lblPassword);
		base.Controls.Add(txtPassword);
		base.Controls.Add(lblUser);
		base.Controls.Add(txtUserID);
		base.Controls.Add(lblFolder);
		base.Controls.Add(txtFolder);
		base.Controls.Add(lblServer);
		base.Controls.Add(txtServer);
		base.Controls.Add(btnOK);
		base.Controls.Add(btnCancel);
		base.Name = "FormConnection";
		Text = "FormConnection";
		ResumeLayout(false);
		PerformLayout();
	}
}
