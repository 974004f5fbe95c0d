/*
 * Dialog that edits a ReportItem's email settings: subject, body, whether to use the built-in
 * server option or a custom configuration file, and that file's path. The constructor builds and
 * localizes the controls, copies values in from the item, and syncs the enabled state of the path
 * controls before any handlers are attached. OK validates the input, writes every field back to
 * the item and closes. Cancel closes without writing, because values reach the item only in
 * SaveToReport.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Net.Mail;
using System.Windows.Forms;
using Nevron.UI.WinForm.Controls;

public class FormEmailSetup : HelpAwareForm
{
	/// <summary>
	/// Item read once in LoadFromReport and written only by SaveToReport, so the dialog edits
	/// control values, not the item, until OK succeeds.
	/// </summary>
	private ReportItem reportItem;

	private NCommand optionsPopupCommand;

	private IContainer components;

	private NButton btnCancel;

	private NButton btnOK;

	private NRadioButton optUseGALVEVIAEmailServer;

	private Label lblSubject;

	private NRadioButton optUseCustomEmail;

	private CaptionTextBox txtSubject;

	private CaptionTextBox txtBody;

	private Label lblBody;

	private CaptionTextBox txtCustomConfig;

	private Label lblUse;

	private LinkLabel lblDisclaimer;

	/// <summary>
	/// One localized label serves three uses: the radio text, the description in the file filter,
	/// and the caption of the missing-file message.
	/// </summary>
	private string customConfigText = Localizer2.GetLocalizedString("9940");


	public FormEmailSetup(ReportItem item)
	{
		HelpTopic = 233;
		this.reportItem = item;
		this.InitializeComponent();
		this.setText();
		AppHelpers.ConfigureDialog(this, null, this.btnCancel, FormMain.ApplyDialogTheme);
		// Must be created before LoadFromReport and the manual CheckedChanged call below, since
		// that handler sets this command's Enabled.
		this.optionsPopupCommand = ReportGeneralTab.CreateBrowseCommand(this.txtCustomConfig);
		this.LoadFromReport();
		this.txtBody.ScrollBars = ScrollBars.Vertical;
		// Called directly because handlers are attached only on the last line, so the radio state
		// set by LoadFromReport raised no event.
		this.optUseCustomEmail_CheckedChanged(null, null);
		NUIManager.ApplyPalette(this);
		this.BackColor = NUIManager.Palette.Control;
		this.attachEventHandlers();
	}

	protected override void setText()
	{
		this.Text = Localizer2.GetLocalizedString("9941");
		this.optUseCustomEmail.Text = this.customConfigText + AppConstants.ColonSeparator();
		this.optUseGALVEVIAEmailServer.Text = Localizer2.GetLocalizedString("9942");
		this.lblSubject.Text = Localizer2.GetLocalizedString("9943") + AppConstants.ColonSeparator();
		this.lblBody.Text = Localizer2.GetLocalizedString("9944") + AppConstants.ColonSeparator();
		this.lblUse.Text = Localizer2.GetLocalizedString("1040");
		this.lblDisclaimer.Text = Localizer2.GetLocalizedString("9945");
		this.btnOK.Text = Localizer2.GetLocalizedString("66");
		this.btnCancel.Text = Localizer2.GetLocalizedString("32");
		AppHelpers.ResizeCheckAndRadioButtons(this);
		// Keeps the disclaimer link's right edge within the Cancel button's right edge. Example:
		// Cancel.Right is 415+75=490; a 120-wide link at Left 402 ends at 522, so Left becomes
		// 370.
		if (this.lblDisclaimer.Right > this.btnCancel.Right)
		{
			this.lblDisclaimer.Left = this.btnCancel.Right - this.lblDisclaimer.Width;
		}
	}

	protected override void attachEventHandlers()
	{
		this.optionsPopupCommand.Click += this.optionsPopupCommand_Click;
		this.btnOK.Click += this.btnOK_Click;
		this.optUseCustomEmail.CheckedChanged += this.optUseCustomEmail_CheckedChanged;
		this.lblDisclaimer.Click += this.lblDisclaimer_Click;
	}

	private void lblDisclaimer_Click(object sender, EventArgs e)
	{
		HelpAwareForm.OpenHelpTopic(224);
	}

	private void optionsPopupCommand_Click(object sender, CommandEventArgs e)
	{
		OpenFileDialog openFileDialog = new OpenFileDialog();
		try
		{
			openFileDialog.Filter = this.customConfigText + " (*.txt)|*.txt";
			if (openFileDialog.ShowDialog() == DialogResult.OK)
			{
				this.txtCustomConfig.Text = openFileDialog.FileName;
			}
		}
		catch (Exception ex)
		{
			AppHelpers.ShowErrorDialog(ex, null);
		}
		finally
		{
			openFileDialog.Dispose();
			openFileDialog = null;
		}
	}

	private void optUseCustomEmail_CheckedChanged(object sender, EventArgs e)
	{
		// One radio drives both the path box and its browse command, so the path can only be
		// edited while the custom option is selected.
		this.txtCustomConfig.Enabled = (this.optionsPopupCommand.Enabled = this.optUseCustomEmail.Checked);
	}

	private void btnOK_Click(object sender, EventArgs e)
	{
		try
		{
			// An empty subject blocks saving; the message reuses the subject label's text and
			// focus moves to that box.
			if (string.IsNullOrEmpty(this.txtSubject.Text))
			{
				FormMessage.ShowTextWithIcon(AppHelpers.FormatCaption(this.lblSubject.Text), MessageBoxIcon.Hand);
				this.txtSubject.Focus();
			}
			else
			{
				// The path is checked for being non-empty and existing on disk only when the
				// custom option is selected; the built-in option skips it.
				if (this.optUseCustomEmail.Checked && (string.IsNullOrEmpty(this.txtCustomConfig.Text) || !File.Exists(this.txtCustomConfig.Text)))
				{
					FormMessage.ShowTextWithIcon(AppHelpers.FormatCaption(this.customConfigText), MessageBoxIcon.Hand);
					this.txtCustomConfig.Focus();
				}
				else
				{
					this.SaveToReport();
					this.Close();
				}
			}
		}
		catch (Exception ex)
		{
			AppHelpers.ShowErrorDialog(ex, null);
		}
	}

	private void LoadFromReport()
	{
		this.txtSubject.Text = this.reportItem.EmailSubject;
		this.txtBody.Text = this.reportItem.EmailBody;
		// EmailViaChi true selects the built-in server radio, false the custom one; the path is
		// loaded either way so switching options keeps it.
		if (this.reportItem.EmailViaChi)
		{
			this.optUseGALVEVIAEmailServer.Checked = true;
		}
		else
		{
			this.optUseCustomEmail.Checked = true;
		}
		this.txtCustomConfig.Text = this.reportItem.EmailConfig;
	}

	private void SaveToReport()
	{
		this.reportItem.EmailSubject = this.txtSubject.Text;
		this.reportItem.EmailBody = this.txtBody.Text;
		// The path is saved even when the built-in option is chosen, so it survives for a later
		// switch back.
		this.reportItem.EmailViaChi = this.optUseGALVEVIAEmailServer.Checked;
		this.reportItem.EmailConfig = this.txtCustomConfig.Text;
	}

	protected override void Dispose(bool disposing)
	{
		if (disposing && this.components != null)
		{
			this.components.Dispose();
		}
		base.Dispose(disposing);
	}

	private void InitializeComponent()
	{
		this.btnCancel = new NButton();
		this.btnOK = new NButton();
		this.optUseGALVEVIAEmailServer = new NRadioButton();
		this.lblSubject = new Label();
		this.optUseCustomEmail = new NRadioButton();
		this.txtSubject = new CaptionTextBox();
		this.txtBody = new CaptionTextBox();
		this.lblBody = new Label();
		this.txtCustomConfig = new CaptionTextBox();
		this.lblUse = new Label();
		this.lblDisclaimer = new LinkLabel();
		base.SuspendLayout();
		this.btnCancel.DialogResult = DialogResult.Cancel;
		this.btnCancel.Location = new Point(415, 346);
		this.btnCancel.Name = "btnCancel";
		this.btnCancel.Size = new Size(75, 23);
		this.btnCancel.TabIndex = 7;
		this.btnCancel.Text = "&Cancel";
		this.btnOK.Location = new Point(334, 346);
		this.btnOK.Name = "btnOK";
		this.btnOK.Size = new Size(75, 23);
		this.btnOK.TabIndex = 6;
		this.btnOK.Text = "&OK";
		this.optUseGALVEVIAEmailServer.ButtonProperties.BorderOffset = 2;
		this.optUseGALVEVIAEmailServer.Location = new Point(48, 261);
		this.optUseGALVEVIAEmailServer.Name = "optUseGALVEVIAEmailServer";
		this.optUseGALVEVIAEmailServer.Size = new Size(210, 17);
		this.optUseGALVEVIAEmailServer.TabIndex = 3;
		this.optUseGALVEVIAEmailServer.Text = "GALVEVIA's email server (mailservice.example)";
		this.lblSubject.AutoSize = true;
		this.lblSubject.Location = new Point(45, 19);
		this.lblSubject.Name = "lblSubject";
		this.lblSubject.Size = new Size(43, 13);
		this.lblSubject.TabIndex = 5;
		this.lblSubject.Text = "Subject";
		this.optUseCustomEmail.ButtonProperties.BorderOffset = 2;
		this.optUseCustomEmail.Location = new Point(48, 284);
		this.optUseCustomEmail.Name = "optUseCustomEmail";
		this.optUseCustomEmail.Size = new Size(210, 17);
		this.optUseCustomEmail.TabIndex = 4;
		this.optUseCustomEmail.Text = "Custom email server configuration file";
		this.txtSubject.Caption = null;
		this.txtSubject.SetPasteFilterEnabled(false);
		this.txtSubject.Location = new Point(48, 35);
		this.txtSubject.Name = "txtSubject";
		this.txtSubject.Size = new Size(410, 18);
		this.txtSubject.TabIndex = 1;
		this.txtBody.Caption = null;
		this.txtBody.SetPasteFilterEnabled(false);
		this.txtBody.Location = new Point(48, 84);
		this.txtBody.Multiline = true;
		this.txtBody.Name = "txtBody";
		this.txtBody.Size = new Size(410, 137);
		this.txtBody.TabIndex = 2;
		this.lblBody.AutoSize = true;
		this.lblBody.Location = new Point(45, 68);
		this.lblBody.Name = "lblBody";
		this.lblBody.Size = new Size(31, 13);
		this.lblBody.TabIndex = 9;
		this.lblBody.Text = "Body";
		this.txtCustomConfig.Caption = null;
		this.txtCustomConfig.SetPasteFilterEnabled(false);
		this.txtCustomConfig.Location = new Point(70, 307);
		this.txtCustomConfig.Name = "txtCustomConfig";
		this.txtCustomConfig.Size = new Size(358, 18);
		this.txtCustomConfig.TabIndex = 5;
		this.lblUse.AutoSize = true;
		this.lblUse.Location = new Point(45, 240);
		this.lblUse.Name = "lblUse";
		this.lblUse.Size = new Size(26, 13);
		this.lblUse.TabIndex = 10;
		this.lblUse.Text = "Use";
		this.lblDisclaimer.AutoSize = true;
		this.lblDisclaimer.Location = new Point(402, 261);
		this.lblDisclaimer.Name = "lblDisclaimer";
		this.lblDisclaimer.Size = new Size(26, 13);
		this.lblDisclaimer.TabIndex = 11;
		this.lblDisclaimer.Text = "Use";
		base.AutoScaleDimensions = new SizeF(6f, 13f);
		base.AutoScaleMode = AutoScaleMode.Font;
		base.ClientSize = new Size(502, 381);
		base.Controls.Add(this.lblDisclaimer);
		base.Controls.Add(this.lblUse);
		base.Controls.Add(this.txtCustomConfig);
		base.Controls.Add(this.txtBody);
		base.Controls.Add(this.lblBody);
		base.Controls.Add(this.txtSubject);
		base.Controls.Add(this.optUseCustomEmail);
		base.Controls.Add(this.optUseGALVEVIAEmailServer);
		base.Controls.Add(this.lblSubject);
		base.Controls.Add(this.btnCancel);
		base.Controls.Add(this.btnOK);
		base.Name = "FormEmailSetup";
		this.Text = "FormPDFOptions";
		base.ResumeLayout(false);
		base.PerformLayout();
	}
}
