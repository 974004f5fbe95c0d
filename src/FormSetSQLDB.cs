/*
 * Dialog that collects SQL Server connection fields, writes them into a TimeseriesLink and accepts
 * only after that link opens a connection. The constructor localizes and themes the controls,
 * fills the boxes from a given link and wires the handlers. btnOK_Click validates, copies the
 * fields, tests the connection and sets connectionOk before closing, and FormSetSQLDB_FormClosing
 * turns that flag into the DialogResult. Callers should read Link after an OK result, since it may
 * be a new object.
 */
using System;
using System.Data.SqlClient;
using System.Windows.Forms;

public class FormSetSQLDB : Form
{
	/// <summary>
	/// Set only after a test connection opened; it decides OK or Cancel however the form is closed.
	/// </summary>
	private bool connectionOk;

	internal PCSWMM.Timeseries.TimeseriesLink Link;

	private System.ComponentModel.IContainer components;

	private Label label4;

	private CaptionTextBox txtPassword;

	private Label label3;

	private CaptionTextBox txtUserID;

	private Label label2;

	private CaptionTextBox txtDatabase;

	private Label label1;

	private CaptionTextBox txtServer;

	private Label label23;

	private Nevron.UI.WinForm.Controls.NButton btnOK;

	private Nevron.UI.WinForm.Controls.NButton btnCancel;

	public FormSetSQLDB(FormMain formMain, PCSWMM.Timeseries.TimeseriesLink timeseriesLink)
	{
		Owner = formMain;
		Link = timeseriesLink;
		connectionOk = false;
		InitializeComponent();
		label4.Text = Localizer2.GetLocalizedString("6183");
		label3.Text = Localizer2.GetLocalizedString("6182");
		label2.Text = Localizer2.GetLocalizedString("6181");
		label1.Text = Localizer2.GetLocalizedString("116");
		label23.Text = Localizer2.GetLocalizedString("6180");
		((Control)(object)btnOK).Text = Localizer2.GetLocalizedString("4");
		((Control)(object)btnCancel).Text = Localizer2.GetLocalizedString("3");
		Text = Localizer2.GetLocalizedString("6185");
		((TextBox)(object)txtPassword).UseSystemPasswordChar = true;
		FormMain.ApplyButtonTheme(this);
		base.FormClosing += new FormClosingEventHandler(FormSetSQLDB_FormClosing);
		((Control)(object)btnOK).Click += new EventHandler(btnOK_Click);
		((Control)(object)btnCancel).Click += new EventHandler(btnCancel_Click);
		Nevron.UI.WinForm.Controls.NUIManager.ApplyPalette((Control)(object)this);
		BackColor = Nevron.UI.WinForm.Controls.NUIManager.Palette.Control;
		if (timeseriesLink != null)
		{
			((Control)(object)txtServer).Text = timeseriesLink.Server;
			((Control)(object)txtDatabase).Text = timeseriesLink.Database;
			((Control)(object)txtUserID).Text = timeseriesLink.UserID;
			((Control)(object)txtPassword).Text = timeseriesLink.Password;
		}
		// Localized labels can be wider than the designer layout, so when the widest label's right
		// edge passes the text boxes' left edge the boxes are shifted to clear it.
		int num = AppHelpers.GetMaxRightEdge(new Control[4] { label1, label2, label3, label4 });
		if (num > ((Control)(object)txtDatabase).Location.X)
		{
			AppHelpers.AlignControlsLeft(new Control[4] { (Control)(object)txtServer, (Control)(object)txtDatabase, (Control)(object)txtUserID, (Control)(object)txtPassword }, num, true);
		}
	}

	/// <summary>
	/// Runs on every close path, including the title bar and Escape, so only a verified connection
	/// yields OK.
	/// </summary>
	private void FormSetSQLDB_FormClosing(object sender, FormClosingEventArgs e)
	{
		if (connectionOk)
		{
			DialogResult = DialogResult.OK;
		}
		else
		{
			DialogResult = DialogResult.Cancel;
		}
	}

	private void btnOK_Click(object sender, EventArgs e)
	{
		try
		{
			if (ValidateInput())
			{
				// The fields are written into Link before the test, so a failed test still leaves
				// the link holding the typed values.
				if (Link == null)
				{
					Link = new PCSWMM.Timeseries.TimeseriesLink();
				}
				Link.Server = ((Control)(object)txtServer).Text;
				Link.Database = ((Control)(object)txtDatabase).Text;
				Link.UserID = ((Control)(object)txtUserID).Text;
				Link.Password = ((Control)(object)txtPassword).Text;
				SqlConnection sqlConnection = Link.OpenConnection();
				// A null connection keeps the dialog open so the user can correct the fields.
				if (sqlConnection != null)
				{
					sqlConnection.Close();
					sqlConnection = null;
					connectionOk = true;
					Close();
				}
			}
		}
		catch (Exception ex)
		{
			AppHelpers.ShowErrorDialog(ex, null);
		}
	}

	private void btnCancel_Click(object sender, EventArgs e)
	{
		connectionOk = false;
		Close();
	}

	/// <summary>
	/// Only server and database are required, while user ID and password may be empty. The first
	/// empty field gets focus and a message, and false stops btnOK_Click.
	/// </summary>
	private bool ValidateInput()
	{
		if (string.IsNullOrEmpty(((Control)(object)txtServer).Text))
		{
			((Control)(object)txtServer).Focus();
			FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("6188"), MessageBoxIcon.Hand);
			return false;
		}
		if (string.IsNullOrEmpty(((Control)(object)txtDatabase).Text))
		{
			((Control)(object)txtDatabase).Focus();
			FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("6189"), MessageBoxIcon.Hand);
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

	private void InitializeComponent()
	{
		this.label4 = new System.Windows.Forms.Label();
		this.txtPassword = new CaptionTextBox();
		this.label3 = new System.Windows.Forms.Label();
		this.txtUserID = new CaptionTextBox();
		this.label2 = new System.Windows.Forms.Label();
		this.txtDatabase = new CaptionTextBox();
		this.label1 = new System.Windows.Forms.Label();
		this.txtServer = new CaptionTextBox();
		this.label23 = new System.Windows.Forms.Label();
		this.btnOK = new Nevron.UI.WinForm.Controls.NButton();
		this.btnCancel = new Nevron.UI.WinForm.Controls.NButton();
		base.SuspendLayout();
		this.label4.AutoSize = true;
		this.label4.Location = new System.Drawing.Point(29, 131);
		this.label4.Name = "label4";
		this.label4.Size = new System.Drawing.Size(56, 13);
		this.label4.TabIndex = 142;
		this.label4.Text = "Password:";
		((System.Windows.Forms.Control)(object)this.txtPassword).Location = new System.Drawing.Point(120, 130);
		((System.Windows.Forms.Control)(object)this.txtPassword).Name = "txtPassword";
		((System.Windows.Forms.Control)(object)this.txtPassword).Size = new System.Drawing.Size(189, 18);
		((System.Windows.Forms.Control)(object)this.txtPassword).TabIndex = 133;
		this.label3.AutoSize = true;
		this.label3.Location = new System.Drawing.Point(29, 107);
		this.label3.Name = "label3";
		this.label3.Size = new System.Drawing.Size(46, 13);
		this.label3.TabIndex = 141;
		this.label3.Text = "User ID:";
		((System.Windows.Forms.Control)(object)this.txtUserID).Location = new System.Drawing.Point(120, 106);
		((System.Windows.Forms.Control)(object)this.txtUserID).Name = "txtUserID";
		((System.Windows.Forms.Control)(object)this.txtUserID).Size = new System.Drawing.Size(189, 18);
		((System.Windows.Forms.Control)(object)this.txtUserID).TabIndex = 132;
		this.label2.AutoSize = true;
		this.label2.Location = new System.Drawing.Point(29, 83);
		this.label2.Name = "label2";
		this.label2.Size = new System.Drawing.Size(56, 13);
		this.label2.TabIndex = 140;
		this.label2.Text = "Database:";
		((System.Windows.Forms.Control)(object)this.txtDatabase).Location = new System.Drawing.Point(120, 82);
		((System.Windows.Forms.Control)(object)this.txtDatabase).Name = "txtDatabase";
		((System.Windows.Forms.Control)(object)this.txtDatabase).Size = new System.Drawing.Size(189, 18);
		((System.Windows.Forms.Control)(object)this.txtDatabase).TabIndex = 131;
		this.label1.AutoSize = true;
		this.label1.Location = new System.Drawing.Point(29, 59);
		this.label1.Name = "label1";
		this.label1.Size = new System.Drawing.Size(63, 13);
		this.label1.TabIndex = 139;
		this.label1.Text = "SQL server:";
		((System.Windows.Forms.Control)(object)this.txtServer).Location = new System.Drawing.Point(120, 58);
		((System.Windows.Forms.Control)(object)this.txtServer).Name = "txtServer";
		((System.Windows.Forms.Control)(object)this.txtServer).Size = new System.Drawing.Size(189, 18);
		((System.Windows.Forms.Control)(object)this.txtServer).TabIndex = 130;
		this.label23.AutoSize = true;
		this.label23.Location = new System.Drawing.Point(29, 29);
		this.label23.Name = "label23";
		this.label23.Size = new System.Drawing.Size(139, 13);
		this.label23.TabIndex = 138;
		this.label23.Text = "Please set SQL connection:";
		((System.Windows.Forms.Control)(object)this.btnOK).Location = new System.Drawing.Point(89, 164);
		((System.Windows.Forms.Control)(object)this.btnOK).Name = "btnOK";
		((System.Windows.Forms.Control)(object)this.btnOK).Size = new System.Drawing.Size(75, 23);
		((System.Windows.Forms.Control)(object)this.btnOK).TabIndex = 136;
		((System.Windows.Forms.Control)(object)this.btnOK).Text = "&OK";
		((System.Windows.Forms.ButtonBase)(object)this.btnOK).UseVisualStyleBackColor = false;
		((System.Windows.Forms.Button)(object)this.btnCancel).DialogResult = System.Windows.Forms.DialogResult.Cancel;
		((System.Windows.Forms.Control)(object)this.btnCancel).Location = new System.Drawing.Point(170, 164);
		((System.Windows.Forms.Control)(object)this.btnCancel).Name = "btnCancel";
		((System.Windows.Forms.Control)(object)this.btnCancel).Size = new System.Drawing.Size(75, 23);
		((System.Windows.Forms.Control)(object)this.btnCancel).TabIndex = 137;
		((System.Windows.Forms.Control)(object)this.btnCancel).Text = "&Cancel";
		((System.Windows.Forms.ButtonBase)(object)this.btnCancel).UseVisualStyleBackColor = false;
		base.AcceptButton = (System.Windows.Forms.IButtonControl)(object)this.btnOK;
		base.AutoScaleDimensions = new System.Drawing.SizeF(6f, 13f);
		base.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
		base.CancelButton = (System.Windows.Forms.IButtonControl)(object)this.btnCancel;
		base.ClientSize = new System.Drawing.Size(335, 199);
		base.Controls.Add(this.label4);
		base.Controls.Add((System.Windows.Forms.Control)(object)this.txtPassword);
		base.Controls.Add(this.label3);
		base.Controls.Add((System.Windows.Forms.Control)(object)this.txtUserID);
		base.Controls.Add(this.label2);
		base.Controls.Add((System.Windows.Forms.Control)(object)this.txtDatabase);
		base.Controls.Add(this.label1);
		base.Controls.Add((System.Windows.Forms.Control)(object)this.txtServer);
		base.Controls.Add(this.label23);
		base.Controls.Add((System.Windows.Forms.Control)(object)this.btnOK);
		base.Controls.Add((System.Windows.Forms.Control)(object)this.btnCancel);
		base.FormBorderStyle = System.Windows.Forms.FormBorderStyle.Fixed3D;
		base.MaximizeBox = false;
		base.MinimizeBox = false;
		base.Name = "FormSetSQLDB";
		base.ShowIcon = false;
		base.ShowInTaskbar = false;
		base.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
		this.Text = "Set SQL connection";
		base.ResumeLayout(false);
		base.PerformLayout();
	}
}
