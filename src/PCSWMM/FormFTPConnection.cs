/*
 * Edits FTP connection settings in a dialog: the constructor localizes the controls, fills the
 * three encryption choices and copies an FtpSettings object into the fields. Pressing OK runs
 * ValidateInput, writes every field back into that same settings object, maps the combo index to
 * an FTPEncrypt value, and then either updates the main form's radar data manager or saves
 * everything before closing. A settings object passed in by the caller is edited in place.
 */
using Nevron.UI.WinForm.Controls;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using PCSWMM.Enums;

namespace PCSWMM
{
	public class FormFTPConnection : Form
	{
		private FormMain formMain;

		internal FtpSettings settings;

		/// <summary>
		/// Combo positions of the encryption choices; they match the order FillEncryptionOptions
		/// adds items and the literal indexes used by LoadSettings and btnOK_Click.
		/// </summary>
		private const int ExplicitIndex = 0;

		private const int ImplicitIndex = 1;

		private const int NoneIndex = 2;

		private IContainer components;

		private Label lblPassword;

		private CaptionTextBox txtPassword;

		private Label lblUser;

		private CaptionTextBox txtUserID;

		private Label lblFolder;

		private CaptionTextBox txtFolder;

		private Label lblServer;

		private CaptionTextBox txtServer;

		private NButton btnOK;

		private NButton btnCancel;

		private Label lblPort;

		private CaptionTextBox txtPort;

		private Label lblEncryption;

		private ComboBoxWithDefaultText cmbEncryption;

		public FormFTPConnection(FtpSettings ftpSettings)
		{
			formMain = AppContext.MainForm;
			// Owner is set before the controls are built, so the dialog stays above the main
			// window and minimizes with it.
			base.Owner = formMain;
			InitializeComponent();
			lblPassword.Text = Localizer2.GetLocalizedString("6183");
			lblUser.Text = Localizer2.GetLocalizedString("6182");
			lblFolder.Text = Localizer2.GetLocalizedString("6008");
			lblServer.Text = Localizer2.GetLocalizedString("7378");
			lblPort.Text = Localizer2.GetLocalizedString("238") + AppConstants.ColonSeparator();
			lblEncryption.Text = Localizer2.GetLocalizedString("9710") + AppConstants.ColonSeparator();
			btnOK.Text = Localizer2.GetLocalizedString("4");
			btnCancel.Text = Localizer2.GetLocalizedString("3");
			Text = AppHelpers.StripUnitSuffix(lblServer.Text);
			txtPassword.UseSystemPasswordChar = true;
			AppHelpers.ConfigureDialog(this, btnOK, btnCancel, FormMain.ApplyButtonTheme);
			btnOK.Click += btnOK_Click;
			btnCancel.Click += btnCancel_Click;
			NUIManager.ApplyPalette(this);
			BackColor = NUIManager.Palette.Control;
			// Must run before LoadSettings, because selecting index 0, 1 or 2 on an empty combo
			// would throw.
			FillEncryptionOptions();
			// A null argument gets a fresh FtpSettings, which is then reachable only through the
			// settings field.
			if (ftpSettings == null)
			{
				ftpSettings = new FtpSettings();
			}
			settings = ftpSettings;
			LoadSettings();
			// Any failure while setting the Chinese font is swallowed and the designer fonts
			// remain.
			try
			{
				if (Localizer2.GetLanguage() == Localizer2.Languages.Chinese)
				{
					txtPassword.Font = new Font("MS San Serif", 8f);
					Font passwordFont = txtPassword.Font;
					txtFolder.Font = txtUserID.Font = txtServer.Font = passwordFont;
				}
			}
			catch
			{
			}
			// If any of these labels ends to the right of the server box's left edge (x 121 in the
			// designer), the four boxes below are realigned using maxRight.
			int maxRight = AppHelpers.GetMaxRightEdge(new Control[]
			{
				lblServer,
				lblFolder,
				lblUser,
				lblPassword
			});
			if (maxRight > txtServer.Location.X)
			{
				AppHelpers.AlignControlsLeft(new Control[]
				{
					txtServer,
					txtFolder,
					txtUserID,
					txtPassword
				}, maxRight, true);
			}
		}

		private void FillEncryptionOptions()
		{
			cmbEncryption.Items.Add(Localizer2.GetLocalizedString("9711"));
			cmbEncryption.Items.Add(Localizer2.GetLocalizedString("9712"));
			cmbEncryption.Items.Add(Localizer2.GetLocalizedString("9713"));
		}

		/// <summary>
		/// Copies settings into the controls; the password box receives EncryptedPassword exactly
		/// as stored, and the port stays a string.
		/// </summary>
		private void LoadSettings()
		{
			txtServer.Text = settings.Host;
			txtFolder.Text = settings.RemotePath;
			txtUserID.Text = settings.UserName;
			txtPassword.Text = settings.EncryptedPassword;
			txtPort.Text = settings.Port;
			switch (settings.Encryption)
			{
			// An unrecognized Encryption value leaves the combo with no selection, which
			// btnOK_Click later saves as None.
			default:
				return;
			case FTPEncrypt.Implicit:
				cmbEncryption.SelectedIndex = 1;
				return;
			case FTPEncrypt.Explicit:
				cmbEncryption.SelectedIndex = 0;
				return;
			case FTPEncrypt.None:
				cmbEncryption.SelectedIndex = 2;
				return;
			}
		}

		private void btnOK_Click(object sender, EventArgs e)
		{
			try
			{
				// On invalid input the dialog stays open, and focus has already moved to the empty
				// field.
				if (!ValidateInput())
				{
					return;
				}
				settings.Host = txtServer.Text;
				settings.RemotePath = txtFolder.Text;
				settings.UserName = txtUserID.Text;
				settings.EncryptedPassword = txtPassword.Text;
				settings.Port = txtPort.Text;
				// Any index other than 0 or 1, including -1 when nothing is selected, maps to
				// None.
				if (cmbEncryption.SelectedIndex == 0)
				{
					settings.Encryption = FTPEncrypt.Explicit;
				}
				else if (cmbEncryption.SelectedIndex == 1)
				{
					settings.Encryption = FTPEncrypt.Implicit;
				}
				else
				{
					settings.Encryption = FTPEncrypt.None;
				}
				// When the radar data manager has a shape file, the remote folder becomes its
				// export file name and a project refresh is requested; otherwise the whole project
				// is saved.
				if (formMain.radarDataManager.HasShapeFile())
				{
					formMain.radarDataManager.ExportFileName = settings.RemotePath;
					formMain.radarDataManager.RequestProjectRefresh();
				}
				else
				{
					formMain.SaveAll();
				}
				// Close is reached only after the save path succeeds; an exception shows an error
				// and leaves the dialog open, with settings already updated.
				Close();
			}
			catch (Exception ex)
			{
				AppHelpers.ShowErrorDialog(ex, null);
			}
		}

		private void btnCancel_Click(object sender, EventArgs e)
		{
			Close();
		}

		/// <summary>
		/// Checks server, user and password in that order and stops at the first empty one; folder
		/// and port are not checked, and text made only of spaces passes.
		/// </summary>
		private bool ValidateInput()
		{
			if (string.IsNullOrEmpty(txtServer.Text))
			{
				txtServer.Focus();
				FormMessage.ShowTextWithIcon(string.Format(Localizer2.GetLocalizedString("4830"), AppHelpers.StripUnitSuffix(lblServer.Text)), MessageBoxIcon.Hand);
				return false;
			}
			if (string.IsNullOrEmpty(txtUserID.Text))
			{
				txtUserID.Focus();
				FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("6190"), MessageBoxIcon.Hand);
				return false;
			}
			if (string.IsNullOrEmpty(txtPassword.Text))
			{
				txtPassword.Focus();
				FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("6191"), MessageBoxIcon.Hand);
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
		/// Tab order runs server 1, port 2, encryption 3, folder 4, user 5, password 6, then OK 8
		/// and Cancel 9; the constructor replaces the placeholder label texts.
		/// </summary>
		private void InitializeComponent()
		{
			lblPassword = new Label();
			txtPassword = new CaptionTextBox();
			lblUser = new Label();
			txtUserID = new CaptionTextBox();
			lblFolder = new Label();
			txtFolder = new CaptionTextBox();
			lblServer = new Label();
			txtServer = new CaptionTextBox();
			btnOK = new NButton();
			btnCancel = new NButton();
			lblPort = new Label();
			txtPort = new CaptionTextBox();
			lblEncryption = new Label();
			cmbEncryption = new ComboBoxWithDefaultText();
			SuspendLayout();
			lblPassword.AutoSize = true;
			lblPassword.Location = new Point(30, 151);
			lblPassword.Name = "lblPassword";
			lblPassword.Size = new Size(56, 13);
			lblPassword.TabIndex = 153;
			lblPassword.Text = "Password:";
			txtPassword.Caption = null;
			txtPassword.SetPasteFilterEnabled(false);
			txtPassword.Location = new Point(121, 150);
			txtPassword.Name = "txtPassword";
			txtPassword.Size = new Size(218, 18);
			txtPassword.TabIndex = 6;
			lblUser.AutoSize = true;
			lblUser.Location = new Point(30, 127);
			lblUser.Name = "lblUser";
			lblUser.Size = new Size(46, 13);
			lblUser.TabIndex = 152;
			lblUser.Text = "User ID:";
			txtUserID.Caption = null;
			txtUserID.SetPasteFilterEnabled(false);
			txtUserID.Location = new Point(121, 126);
			txtUserID.Name = "txtUserID";
			txtUserID.Size = new Size(218, 18);
			txtUserID.TabIndex = 5;
			lblFolder.AutoSize = true;
			lblFolder.Location = new Point(30, 103);
			lblFolder.Name = "lblFolder";
			lblFolder.Size = new Size(39, 13);
			lblFolder.TabIndex = 151;
			lblFolder.Text = "Folder:";
			txtFolder.Caption = null;
			txtFolder.SetPasteFilterEnabled(false);
			txtFolder.Location = new Point(121, 102);
			txtFolder.Name = "txtFolder";
			txtFolder.Size = new Size(218, 18);
			txtFolder.TabIndex = 4;
			lblServer.AutoSize = true;
			lblServer.Location = new Point(30, 28);
			lblServer.Name = "lblServer";
			lblServer.Size = new Size(69, 13);
			lblServer.TabIndex = 150;
			lblServer.Text = "SFTP server:";
			txtServer.Caption = null;
			txtServer.SetPasteFilterEnabled(false);
			txtServer.Location = new Point(121, 27);
			txtServer.Name = "txtServer";
			txtServer.Size = new Size(218, 18);
			txtServer.TabIndex = 1;
			btnOK.Location = new Point(113, 187);
			btnOK.Name = "btnOK";
			btnOK.Size = new Size(75, 23);
			btnOK.TabIndex = 8;
			btnOK.Text = "&OK";
			btnOK.UseVisualStyleBackColor = false;
			btnCancel.Location = new Point(194, 187);
			btnCancel.Name = "btnCancel";
			btnCancel.Size = new Size(75, 23);
			btnCancel.TabIndex = 9;
			btnCancel.Text = "&Cancel";
			btnCancel.UseVisualStyleBackColor = false;
			lblPort.AutoSize = true;
			lblPort.Location = new Point(30, 52);
			lblPort.Name = "lblPort";
			lblPort.Size = new Size(69, 13);
			lblPort.TabIndex = 155;
			lblPort.Text = "SFTP server:";
			txtPort.Caption = null;
			txtPort.SetPasteFilterEnabled(false);
			txtPort.Location = new Point(121, 51);
			txtPort.Name = "txtPort";
			txtPort.Size = new Size(44, 18);
			txtPort.TabIndex = 2;
			lblEncryption.AutoSize = true;
			lblEncryption.Location = new Point(30, 77);
			lblEncryption.Name = "lblEncryption";
			lblEncryption.Size = new Size(69, 13);
			lblEncryption.TabIndex = 157;
			lblEncryption.Text = "SFTP server:";
			cmbEncryption.DefaultText = null;
			cmbEncryption.ListProperties.CheckBoxDataMember = "";
			cmbEncryption.ListProperties.DataSource = null;
			cmbEncryption.ListProperties.DisplayMember = "";
			cmbEncryption.Location = new Point(121, 75);
			cmbEncryption.Name = "cmbEncryption";
			cmbEncryption.SetDropDownOffset(0);
			cmbEncryption.Size = new Size(218, 21);
			cmbEncryption.TabIndex = 3;
			AutoScaleDimensions = new SizeF(6f, 13f);
			AutoScaleMode = AutoScaleMode.Font;
			ClientSize = new Size(382, 222);
			Controls.Add(lblEncryption);
			Controls.Add(cmbEncryption);
			Controls.Add(lblPort);
			Controls.Add(txtPort);
			Controls.Add(lblPassword);
			Controls.Add(txtPassword);
			Controls.Add(lblUser);
			Controls.Add(txtUserID);
			Controls.Add(lblFolder);
			Controls.Add(txtFolder);
			Controls.Add(lblServer);
			Controls.Add(txtServer);
			Controls.Add(btnOK);
			Controls.Add(btnCancel);
			Name = "FormFTPConnection";
			Text = "FormConnection";
			ResumeLayout(false);
			PerformLayout();
		}
	}
}
