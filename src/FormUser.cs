/*
 * A modal dialog that adds a user or shows an existing one: first name, last name, email, level
 * and password. Before showing it, the caller sets UserValues, IsExistingUser and
 * IsPlaceholderMode, and the Load handler fills the controls from them. OK validates the input,
 * writes it back into UserValues (or only SelectedLevel in placeholder mode), sets dialogAccepted
 * and closes. FormClosing then turns that flag into DialogResult OK or Cancel.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

public class FormUser : Form
{
	/// <summary>
	/// Slot layout: 0 first name, 1 last name, 2 email, 3 level text, 4 password. OK replaces the
	/// array with a new five-slot one if it is null or shorter than five.
	/// </summary>
	internal object[] UserValues;

	internal bool IsExistingUser;

	internal bool IsPlaceholderMode;

	internal string SelectedLevel;

	/// <summary>
	/// Only a validated OK sets this, so closing through Cancel or the window's close box ends in
	/// DialogResult.Cancel.
	/// </summary>
	private bool dialogAccepted;

	private System.ComponentModel.IContainer components;

	private CaptionTextBox txtLastName;

	private CaptionTextBox txtFirstName;

	private Label lblLast;

	private Label lblFirst;

	private CaptionTextBox txtPass2;

	private CaptionTextBox txtPass;

	private Label lblPass2;

	private Label lblPass;

	private CaptionTextBox txtEmail;

	private Label lblLevel;

	private Label lblEmail;

	private ComboBoxWithDefaultText cmbLevel;

	private Nevron.UI.WinForm.Controls.NButton btnOK;

	private Nevron.UI.WinForm.Controls.NButton btnCancel;

	public FormUser()
	{
		dialogAccepted = false;
		InitializeComponent();
		lblLast.Text = Localizer2.GetLocalizedString("6193");
		lblFirst.Text = Localizer2.GetLocalizedString("6194");
		lblPass2.Text = Localizer2.GetLocalizedString("6195");
		lblPass.Text = Localizer2.GetLocalizedString("6183");
		lblLevel.Text = Localizer2.GetLocalizedString("2453") + AppConstants.ColonSeparator();
		lblEmail.Text = Localizer2.GetLocalizedString("5511");
		btnOK.Text = Localizer2.GetLocalizedString("66");
		btnCancel.Text = Localizer2.GetLocalizedString("32");
		// Labels are right-aligned 6 pixels left of the text boxes. With txtFirstName at X 114 the
		// right edge is 108, so a 58-wide label lands at X 50.
		int deltaX = ((Control)txtFirstName).Location.X - 6;
		AlignLabelRight(lblFirst, deltaX);
		AlignLabelRight(lblLast, deltaX);
		AlignLabelRight(lblEmail, deltaX);
		AlignLabelRight(lblLevel, deltaX);
		AlignLabelRight(lblPass, deltaX);
		AlignLabelRight(lblPass2, deltaX);
		AppHelpers.ConfigureDialog(this, btnOK, btnCancel, FormMain.ApplyFormStyle);
		Load += FormUser_Load;
		btnCancel.Click += btnCancel_Click;
		btnOK.Click += btnOK_Click;
		base.FormClosing += FormUser_FormClosing;
		// The combo items follow the order of FormUserDB.LevelNames, which the Load search relies
		// on when it maps a level name to SelectedIndex.
		ComboBoxWithDefaultText levelCombo = cmbLevel;
		object[] levels = FormUserDB.LevelNames;
		levelCombo.AddItems(levels);
	}

	private void FormUser_FormClosing(object sender, FormClosingEventArgs e)
	{
		if (dialogAccepted)
		{
			base.DialogResult = DialogResult.OK;
		}
		else
		{
			base.DialogResult = DialogResult.Cancel;
		}
	}

	private void FormUser_Load(object sender, EventArgs e)
	{
		Nevron.UI.WinForm.Controls.NUIManager.ApplyPalette(this);
		BackColor = Nevron.UI.WinForm.Controls.NUIManager.Palette.Control;
		if (IsExistingUser)
		{
			txtEmail.ReadOnly = true;
			// Placeholder mode puts one localized string in every text box and disables the
			// password boxes. It also turns off masking so that string shows as plain text.
			if (IsPlaceholderMode)
			{
				txtFirstName.Text = (txtLastName.Text = (txtEmail.Text = (txtPass2.Text = (txtPass.Text = Localizer2.GetLocalizedString("6192")))));
				CaptionTextBox passBox = txtPass;
				txtPass2.Enabled = (passBox.Enabled = false);
				txtPass.UseSystemPasswordChar = (txtPass2.UseSystemPasswordChar = false);
				CaptionTextBox pass2Box = txtPass2;
				txtPass.PasswordChar = (pass2Box.PasswordChar = '\0');
			}
			else
			{
				txtFirstName.Text = UserValues[0].ToString();
				txtLastName.Text = UserValues[1].ToString();
				txtEmail.Text = UserValues[2].ToString();
				txtPass.Text = (txtPass2.Text = UserValues[4].ToString());
			}
			Text = Localizer2.GetLocalizedString("6196");
			// Slot 3 is read in both branches, so placeholder mode still needs UserValues with at
			// least four entries.
			string text = UserValues[3].ToString();
			// If no name matches, the selection is left as it is; OK forces a negative index to 0.
			for (int i = 0; i < FormUserDB.LevelNames.Length; i++)
			{
				if (FormUserDB.LevelNames[i] == text)
				{
					cmbLevel.SelectedIndex = i;
					break;
				}
			}
			txtFirstName.ReadOnly = true;
			txtLastName.ReadOnly = true;
			txtEmail.ReadOnly = true;
			CaptionTextBox firstNameBox = txtFirstName;
			CaptionTextBox lastNameBox = txtLastName;
			txtEmail.Enabled = (lastNameBox.Enabled = (firstNameBox.Enabled = false));
		}
		else
		{
			// A new user starts at the first level.
			cmbLevel.SelectedIndex = 0;
			Text = Localizer2.GetLocalizedString("6197");
		}
	}

	internal static void AlignLabelRight(Label label, int rightEdge)
	{
		rightEdge -= label.Width;
		label.Location = new Point(rightEdge, label.Location.Y);
	}

	private void btnOK_Click(object sender, EventArgs e)
	{
		try
		{
			if (cmbLevel.SelectedIndex < 0)
			{
				cmbLevel.SelectedIndex = 0;
			}
			// Placeholder mode skips all validation, leaves UserValues untouched and reports only
			// the chosen level text.
			if (IsPlaceholderMode)
			{
				SelectedLevel = cmbLevel.Text;
			}
			else
			{
				// The check stops at the first empty field, which gets focus and an error message.
				// Fields that pass are trimmed, so the password match below compares trimmed text.
				if (!ValidateRequiredField(txtFirstName) || !ValidateRequiredField(txtLastName) || !ValidateRequiredField(txtEmail) || !ValidateRequiredField(txtPass) || !ValidateRequiredField(txtPass2))
				{
					return;
				}
				if (txtPass.Text != txtPass2.Text)
				{
					FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("6198"), MessageBoxIcon.Hand);
					txtPass2.Focus();
					return;
				}
				if (UserValues == null || UserValues.Length < 5)
				{
					UserValues = new object[5];
				}
				UserValues[0] = txtFirstName.Text;
				UserValues[1] = txtLastName.Text;
				UserValues[2] = txtEmail.Text;
				UserValues[3] = cmbLevel.Text;
				UserValues[4] = txtPass.Text;
			}
			dialogAccepted = true;
			Close();
		}
		catch (Exception ex)
		{
			AppHelpers.ShowErrorDialog(ex, null);
		}
	}

	internal static bool ValidateRequiredField(Nevron.UI.WinForm.Controls.NTextBox textBox)
	{
		// Whitespace-only text counts as empty. On success the box's own text is replaced by its
		// trimmed value.
		if (string.IsNullOrWhiteSpace(textBox.Text))
		{
			textBox.Focus();
			FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("56"), MessageBoxIcon.Hand);
			return false;
		}
		textBox.Text = textBox.Text.Trim();
		return true;
	}

	private void btnCancel_Click(object sender, EventArgs e)
	{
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
		this.txtLastName = new CaptionTextBox();
		this.txtFirstName = new CaptionTextBox();
		this.lblLast = new System.Windows.Forms.Label();
		this.lblFirst = new System.Windows.Forms.Label();
		this.txtPass2 = new CaptionTextBox();
		this.txtPass = new CaptionTextBox();
		this.lblPass2 = new System.Windows.Forms.Label();
		this.lblPass = new System.Windows.Forms.Label();
		this.txtEmail = new CaptionTextBox();
		this.lblLevel = new System.Windows.Forms.Label();
		this.lblEmail = new System.Windows.Forms.Label();
		this.cmbLevel = new ComboBoxWithDefaultText();
		this.btnOK = new Nevron.UI.WinForm.Controls.NButton();
		this.btnCancel = new Nevron.UI.WinForm.Controls.NButton();
		this.SuspendLayout();
		this.txtLastName.Location = new System.Drawing.Point(114, 45);
		this.txtLastName.Name = "txtLastName";
		this.txtLastName.Size = new System.Drawing.Size(142, 18);
		this.txtLastName.TabIndex = 2;
		this.txtFirstName.Location = new System.Drawing.Point(114, 21);
		this.txtFirstName.Name = "txtFirstName";
		this.txtFirstName.Size = new System.Drawing.Size(142, 18);
		this.txtFirstName.TabIndex = 1;
		this.lblLast.AutoSize = true;
		this.lblLast.Location = new System.Drawing.Point(42, 47);
		this.lblLast.Name = "lblLast";
		this.lblLast.Size = new System.Drawing.Size(59, 13);
		this.lblLast.TabIndex = 64;
		this.lblLast.Text = "Last name:";
		this.lblFirst.AutoSize = true;
		this.lblFirst.Location = new System.Drawing.Point(45, 23);
		this.lblFirst.Name = "lblFirst";
		this.lblFirst.Size = new System.Drawing.Size(58, 13);
		this.lblFirst.TabIndex = 63;
		this.lblFirst.Text = "First name:";
		this.txtPass2.Location = new System.Drawing.Point(114, 145);
		this.txtPass2.Name = "txtPass2";
		this.txtPass2.PasswordChar = '●';
		this.txtPass2.Size = new System.Drawing.Size(142, 18);
		this.txtPass2.TabIndex = 6;
		this.txtPass2.UseSystemPasswordChar = true;
		this.txtPass.Location = new System.Drawing.Point(114, 121);
		this.txtPass.Name = "txtPass";
		this.txtPass.PasswordChar = '●';
		this.txtPass.Size = new System.Drawing.Size(142, 18);
		this.txtPass.TabIndex = 5;
		this.txtPass.UseSystemPasswordChar = true;
		this.lblPass2.AutoSize = true;
		this.lblPass2.Location = new System.Drawing.Point(42, 147);
		this.lblPass2.Name = "lblPass2";
		this.lblPass2.Size = new System.Drawing.Size(47, 13);
		this.lblPass2.TabIndex = 68;
		this.lblPass2.Text = "Re-type:";
		this.lblPass.AutoSize = true;
		this.lblPass.Location = new System.Drawing.Point(45, 123);
		this.lblPass.Name = "lblPass";
		this.lblPass.Size = new System.Drawing.Size(56, 13);
		this.lblPass.TabIndex = 67;
		this.lblPass.Text = "Password:";
		this.txtEmail.Location = new System.Drawing.Point(114, 69);
		this.txtEmail.Name = "txtEmail";
		this.txtEmail.Size = new System.Drawing.Size(142, 18);
		this.txtEmail.TabIndex = 3;
		this.lblLevel.AutoSize = true;
		this.lblLevel.Location = new System.Drawing.Point(42, 97);
		this.lblLevel.Name = "lblLevel";
		this.lblLevel.Size = new System.Drawing.Size(36, 13);
		this.lblLevel.TabIndex = 72;
		this.lblLevel.Text = "Level:";
		this.lblEmail.AutoSize = true;
		this.lblEmail.Location = new System.Drawing.Point(45, 71);
		this.lblEmail.Name = "lblEmail";
		this.lblEmail.Size = new System.Drawing.Size(35, 13);
		this.lblEmail.TabIndex = 71;
		this.lblEmail.Text = "Email:";
		this.cmbLevel.ListProperties.CheckBoxDataMember = "";
		this.cmbLevel.ListProperties.DataSource = null;
		this.cmbLevel.ListProperties.DisplayMember = "";
		this.cmbLevel.Location = new System.Drawing.Point(114, 93);
		this.cmbLevel.Name = "cmbLevel";
		this.cmbLevel.Size = new System.Drawing.Size(142, 22);
		this.cmbLevel.TabIndex = 4;
		this.cmbLevel.Text = "nComboBox1";
		this.btnOK.Location = new System.Drawing.Point(68, 175);
		this.btnOK.Name = "btnOK";
		this.btnOK.Size = new System.Drawing.Size(75, 23);
		this.btnOK.TabIndex = 8;
		this.btnOK.Text = "OK";
		this.btnOK.UseVisualStyleBackColor = false;
		this.btnCancel.Location = new System.Drawing.Point(149, 175);
		this.btnCancel.Name = "btnCancel";
		this.btnCancel.Size = new System.Drawing.Size(75, 23);
		this.btnCancel.TabIndex = 9;
		this.btnCancel.Text = "Cancel";
		this.btnCancel.UseVisualStyleBackColor = false;
		base.AutoScaleDimensions = new System.Drawing.SizeF(6f, 13f);
		base.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
		base.ClientSize = new System.Drawing.Size(292, 210);
		base.Controls.Add(this.btnCancel);
		base.Controls.Add(this.btnOK);
		base.Controls.Add(this.cmbLevel);
		base.Controls.Add(this.txtEmail);
		base.Controls.Add(this.lblLevel);
		base.Controls.Add(this.lblEmail);
		base.Controls.Add(this.txtPass2);
		base.Controls.Add(this.txtPass);
		base.Controls.Add(this.lblPass2);
		base.Controls.Add(this.lblPass);
		base.Controls.Add(this.txtLastName);
		base.Controls.Add(this.txtFirstName);
		base.Controls.Add(this.lblLast);
		base.Controls.Add(this.lblFirst);
		base.Name = "FormUser";
		this.ResumeLayout(false);
		this.PerformLayout();
	}
}
