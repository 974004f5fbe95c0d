/*
 * Edits the general output options of a report item in a WinForms tab: PDF output with cover page,
 * draft mark and email, publishing files to a folder with optional sub folders, a web page, FTP
 * upload with a credential database, and automatic reporting. Show copies the item's values into
 * the controls and re-derives which controls are enabled. Hide writes the values back, and
 * IsVisible checks the inputs and reports the first problem through the owning FormReporting. The
 * CheckedChanged handlers form a chain of dependencies: PDF gates email, Files gates sub folders
 * and FTP, and FTP gates the credential database. Show must run before Hide or IsVisible, because
 * both read reportItem and formReporting, which Show sets.
 */
using Nevron.UI.WinForm.Controls;
using PCSWMM.Properties;
using System;
using System.Drawing;
using System.IO;
using System.Net.Mail;
using System.Windows.Forms;
using PCSWMM;

#pragma warning disable 1591
public class ReportGeneralTab : UserControl, IReportHost
{
	private int tabNumber;

	private string title;

	/// <summary>
	/// Set by Show and null until then; btnFTP_Click and btnUserDB_Click check for null, but Hide
	/// and IsVisible do not.
	/// </summary>
	private ReportItem reportItem;

	private FormMain formMain;

	/// <summary>
	/// Owner passed to Show; used to show validation errors and as the parent of the folder picker.
	/// </summary>
	private FormReporting formReporting;

	/// <summary>
	/// Browse button created next to txtFolder by CreateBrowseCommand; its Enabled follows
	/// chkFiles.
	/// </summary>
	private NCommand optionsPopupCommand;

	/// <summary>
	/// Browse button created next to txtPDFPath; its Enabled follows chkPDF.
	/// </summary>
	private NCommand pageCommandOne;

	private System.ComponentModel.IContainer components;

	private PictureBox picGeneral;

	private Label lblGeneral;

	private NButton btnFTP;

	private NCheckBox chkFTP;

	private NCheckBox chkClearFolder;

	private NCheckBox chkSubFolders;

	private NCheckBox chkCreateWeb;

	private CaptionTextBox txtFolder;

	private NCheckBox chkAutoReport;

	private NCheckBox chkUser;

	private Label lblPublishFolder;

	private NCheckBox chkPDF;

	private NButton btnUserDB;

	private NCheckBox chkFiles;

	private NCheckBox chkWatermark;

	private CaptionTextBox txtPDFPath;

	private Label lblPDFPath;

	private NCheckBox chkAddCoverPage;

	private CaptionTextBox txtEmail;

	private NCheckBox chkEmail;

	private NButton btnEmail;

	public int TabNumber()
	{
		return tabNumber;
	}

	private void SetTabNumber(int value)
	{
		tabNumber = value;
	}

	public string GetTitle()
	{
		return title;
	}

	private void SetTitle(string value)
	{
		title = value;
	}

	/// <summary>
	/// Returns the typed folder only while file publishing is checked; otherwise it returns the
	/// fixed name "report", even if the text box holds a path.
	/// </summary>
	internal string GetPublishFolder()
	{
		if (((CheckBox)chkFiles).Checked)
		{
			return ((Control)txtFolder).Text;
		}
		return "report";
	}

	public ReportGeneralTab(int number, string tabTitle)
	{
		SetTitle(tabTitle);
		SetTabNumber(number);
		// Must run before CreateBrowseCommand, which reads each text box's bounds and adds its
		// toolbar to the text box's parent.
		InitializeComponent();
		formMain = AppContext.MainForm;
		optionsPopupCommand = CreateBrowseCommand(txtFolder);
		pageCommandOne = CreateBrowseCommand(txtPDFPath);
		if (!base.DesignMode)
		{
			TranslateTexts();
			AttachEvents();
			picGeneral.BackColor = Color.Transparent;
			picGeneral.BackgroundImage = Resources._32_options;
			picGeneral.BackgroundImageLayout = ImageLayout.Center;
			AppHelpers.ResizeCheckAndRadioButtons(this);
			// Runs after ResizeCheckAndRadioButtons so that the check box right edges it measures
			// are the resized ones.
			ArrangeControls();
			if (formMain.IsEpanetEngine())
			{
				((Control)chkUser).Visible = false;
				((Control)btnUserDB).Visible = false;
			}
			else if (formMain.IsTimeSeriesEngine())
			{
				((Control)chkAutoReport).Visible = false;
			}
		}
		// Runs outside the designer check so the initial enabled states match the unchecked boxes:
		// with nothing checked, the folder, sub folder, FTP, PDF path and email controls all start
		// disabled.
		chkFiles_CheckedChanged(null, null);
		chkPDF_CheckedChanged(null, null);
	}

	private void ArrangeControls()
	{
		// Stretches txtEmail from 3 px past chkEmail to 6 px before btnEmail; with the designer
		// bounds, chkEmail's right edge is 48+261=309, so X=312 and the width is 455-6-312=137.
		int num = ((Control)chkEmail).Bounds.Right + 3;
		((Control)txtEmail).Width = ((Control)btnEmail).Location.X - 6 - num;
		((Control)txtEmail).Location = new Point(num, ((Control)txtEmail).Location.Y);
		// The FTP and setup buttons move right only when a check box extends past them, and both
		// get the same X so they stay in one column.
		num = AppHelpers.GetMaxRightEdge(new Control[2] { chkFTP, chkUser });
		if (num > ((Control)btnFTP).Location.X)
		{
			((Control)btnFTP).Location = new Point(num, ((Control)btnFTP).Location.Y);
			((Control)btnUserDB).Location = new Point(num, ((Control)btnUserDB).Location.Y);
		}
	}

	/// <summary>
	/// Builds a one-command toolbar, adds it to the text box's parent, and places it 6 px to the
	/// right with its vertical centre on the text box (toolbar 24 high, box 18 high: Y offset -3);
	/// the caller wires the returned command's Click and Enabled.
	/// </summary>
	internal static NCommand CreateBrowseCommand(CaptionTextBox textBox)
	{
		StyledToolbar value = new StyledToolbar();
		NCommand nCommand = new NCommand();
		nCommand.Properties.ImageInfo.Image = Resources.OpenProject;
		nCommand.Properties.Text = Localizer2.GetLocalizedString("890");
		((NCommandParent)value).Commands.Add(nCommand);
		((Control)textBox).Parent.Controls.Add((Control)value);
		((Control)value).Location = new Point(((Control)textBox).Bounds.Right + 6, ((Control)textBox).Location.Y - (((Control)value).Height - ((Control)textBox).Height) / 2);
		return nCommand;
	}

	private void TranslateTexts()
	{
		((Control)chkFiles).Text = Localizer2.GetLocalizedString("8084");
		lblPublishFolder.Text = Localizer2.GetLocalizedString("6110") + AppConstants.ColonSeparator();
		((Control)chkUser).Text = Localizer2.GetLocalizedString("6115");
		((Control)chkClearFolder).Text = Localizer2.GetLocalizedString("6116");
		((Control)chkSubFolders).Text = Localizer2.GetLocalizedString("6117");
		lblGeneral.Text = Localizer2.GetLocalizedString("6118");
		((Control)chkCreateWeb).Text = Localizer2.GetLocalizedString("6120");
		((Control)chkFTP).Text = Localizer2.GetLocalizedString("9714");
		((Control)btnFTP).Text = (((Control)btnUserDB).Text = Localizer2.GetLocalizedString("6093"));
		((Control)chkPDF).Text = "PDF";
		lblPDFPath.Text = Localizer2.GetLocalizedString("9933") + AppConstants.ColonSeparator();
		((Control)chkAddCoverPage).Text = Localizer2.GetLocalizedString("9934");
		((Control)chkWatermark).Text = Localizer2.GetLocalizedString("9935");
		((Control)chkEmail).Text = Localizer2.GetLocalizedString("9936");
		((Control)btnEmail).Text = ((Control)btnFTP).Text;
		// The auto-report caption depends on whether the main form's report scheduler exists and
		// is running.
		if (formMain.ReportScheduler != null && formMain.ReportScheduler.IsRunning())
		{
			((Control)chkAutoReport).Text = Localizer2.GetLocalizedString("6151");
		}
		else
		{
			((Control)chkAutoReport).Text = ModelConstants.ToLegacyTitle(Localizer2.GetLocalizedString("6113"), false);
		}
		// If the caption is wider than btnFTP, all three buttons are widened to that text width so
		// they stay equal.
		int num = AppHelpers.GetControlTextWidth(btnFTP);
		if (num > ((Control)btnFTP).Width)
		{
			NButton nButton = btnUserDB;
			int num2;
			((Control)btnEmail).Width = (num2 = (((Control)btnFTP).Width = num));
			((Control)nButton).Width = num2;
		}
	}

	/// <summary>
	/// Re-derives enabled states after Show assigns values; CheckedChanged fires only when a value
	/// actually changes, so the handlers are called directly here.
	/// </summary>
	private void UpdateControlStates()
	{
		chkSubFolders_CheckedChanged(null, null);
		chkUser_CheckedChanged(null, null);
		chkPDF_CheckedChanged(null, null);
		UpdateFtpControls();
	}

	private void AttachEvents()
	{
		((CheckBox)chkFiles).CheckedChanged += chkFiles_CheckedChanged;
		((CheckBox)chkSubFolders).CheckedChanged += chkSubFolders_CheckedChanged;
		optionsPopupCommand.Click += optionsPopupCommand_Click;
		((CheckBox)chkFTP).CheckedChanged += chkFTP_CheckedChanged;
		((Control)btnFTP).Click += btnFTP_Click;
		((CheckBox)chkUser).CheckedChanged += chkUser_CheckedChanged;
		((Control)btnUserDB).Click += btnUserDB_Click;
		((CheckBox)chkPDF).CheckedChanged += chkPDF_CheckedChanged;
		pageCommandOne.Click += pageCommandOne_Click;
		((CheckBox)chkEmail).CheckedChanged += chkEmail_CheckedChanged;
		((Control)btnEmail).Click += btnEmail_Click;
	}

	private void btnEmail_Click(object sender, EventArgs e)
	{
		try
		{
			// reportItem is passed as is, so it is null if Show has not run yet.
			FormEmailSetup formEmailSetup = new FormEmailSetup(reportItem);
			formEmailSetup.ShowDialog();
			formEmailSetup.Dispose();
		}
		catch (Exception ex)
		{
			AppHelpers.ShowErrorDialog(ex, null);
		}
	}

	/// <summary>
	/// The email box and setup button are enabled only when both Email and PDF are checked.
	/// </summary>
	private void chkEmail_CheckedChanged(object sender, EventArgs e)
	{
		((Control)txtEmail).Enabled = (((Control)btnEmail).Enabled = ((CheckBox)chkEmail).Checked && ((CheckBox)chkPDF).Checked);
	}

	private void pageCommandOne_Click(object sender, CommandEventArgs e)
	{
		SaveFileDialog saveFileDialog = null;
		try
		{
			saveFileDialog = new SaveFileDialog();
			saveFileDialog.Title = Localizer2.GetLocalizedString("9628");
			saveFileDialog.Filter = Localizer2.GetLocalizedString("9937") + " (*.pdf)|*.pdf";
			if (saveFileDialog.ShowDialog() == DialogResult.OK)
			{
				((Control)txtPDFPath).Text = saveFileDialog.FileName;
			}
		}
		catch (Exception ex)
		{
			AppHelpers.ShowErrorDialog(ex, null);
		}
		finally
		{
			saveFileDialog?.Dispose();
			saveFileDialog = null;
		}
	}

	/// <summary>
	/// Clear folder needs both Files and Sub folders checked; UpdateFtpControls runs last because
	/// chkFTP's Enabled, changed here, gates btnFTP.
	/// </summary>
	private void chkFiles_CheckedChanged(object sender, EventArgs e)
	{
		Label label = lblPublishFolder;
		bool flag;
		((Control)txtFolder).Enabled = (flag = (optionsPopupCommand.Enabled = ((CheckBox)chkFiles).Checked));
		label.Enabled = flag;
		((Control)chkSubFolders).Enabled = ((CheckBox)chkFiles).Checked;
		((Control)chkClearFolder).Enabled = ((CheckBox)chkFiles).Checked && ((CheckBox)chkSubFolders).Checked;
		((Control)chkCreateWeb).Enabled = ((CheckBox)chkFiles).Checked;
		((Control)chkFTP).Enabled = ((CheckBox)chkFiles).Checked;
		UpdateFtpControls();
	}

	/// <summary>
	/// Ends by running the email handler, because the email controls depend on chkPDF as well as
	/// chkEmail.
	/// </summary>
	private void chkPDF_CheckedChanged(object sender, EventArgs e)
	{
		Label label = lblPDFPath;
		CaptionTextBox captionTextBox = txtPDFPath;
		NCheckBox nCheckBox = chkEmail;
		bool flag;
		pageCommandOne.Enabled = (flag = (((Control)chkWatermark).Enabled = ((CheckBox)chkPDF).Checked));
		((Control)captionTextBox).Enabled = flag;
		label.Enabled = flag;
		((Control)chkAddCoverPage).Enabled = ((CheckBox)chkPDF).Checked;
		((Control)nCheckBox).Enabled = ((CheckBox)chkPDF).Checked;
		chkEmail_CheckedChanged(null, null);
	}

	private void chkFTP_CheckedChanged(object sender, EventArgs e)
	{
		UpdateFtpControls();
	}

	private void btnFTP_Click(object sender, EventArgs e)
	{
		try
		{
			// Creates FtpSettings on demand so the dialog edits an object stored on the item; if
			// reportItem is null, the dialog receives null.
			if (reportItem != null && reportItem.FtpSettings == null)
			{
				reportItem.FtpSettings = new FtpSettings();
			}
			FormFTPConnection formFTPConnection = new FormFTPConnection(reportItem?.FtpSettings);
			formFTPConnection.ShowDialog();
			formFTPConnection.Dispose();
		}
		catch (Exception ex)
		{
			AppHelpers.ShowErrorDialog(ex, null);
		}
	}

	private void optionsPopupCommand_Click(object sender, CommandEventArgs e)
	{
		formMain.GetPOIStore().SelectFile(Localizer2.GetLocalizedString("6159"), txtFolder, null, formReporting, null);
	}

	private void chkSubFolders_CheckedChanged(object sender, EventArgs e)
	{
		((Control)chkClearFolder).Enabled = ((CheckBox)chkSubFolders).Checked && ((CheckBox)chkFiles).Checked;
	}

	/// <summary>
	/// Order matters: btnFTP reads chkFTP.Enabled, and btnUserDB reads chkUser.Enabled, which is
	/// set on the line before it.
	/// </summary>
	private void UpdateFtpControls()
	{
		((Control)btnFTP).Enabled = ((Control)chkFTP).Enabled && ((CheckBox)chkFTP).Checked;
		((Control)chkUser).Enabled = ((CheckBox)chkFiles).Checked && ((CheckBox)chkFTP).Checked;
		((Control)btnUserDB).Enabled = ((Control)chkUser).Enabled && ((CheckBox)chkUser).Checked;
	}

	/// <summary>
	/// Looks only at chkUser.Checked, not at whether chkUser is enabled, unlike UpdateFtpControls.
	/// </summary>
	private void chkUser_CheckedChanged(object sender, EventArgs e)
	{
		((Control)btnUserDB).Enabled = ((CheckBox)chkUser).Checked;
	}

	private void btnUserDB_Click(object sender, EventArgs e)
	{
		try
		{
			if (reportItem == null)
			{
				return;
			}
			FormUserDB formUserDB = new FormUserDB(reportItem);
			formUserDB.ShowDialog();
			formUserDB.Dispose();
		}
		catch (Exception ex)
		{
			AppHelpers.ShowErrorDialog(ex, null);
		}
	}

	internal void FocusFolderInput()
	{
		((Control)txtFolder).Focus();
	}

	/// <summary>
	/// Always ends with a backslash. For example, "C:\out" with sub folders and subFolder "run1"
	/// gives "C:\out\run1\", without sub folders "C:\out\", and empty text gives "\".
	/// </summary>
	internal string BuildFolderPath(string subFolder)
	{
		string text = ((Control)txtFolder).Text;
		if (!text.EndsWith("\\"))
		{
			text += "\\";
		}
		if (((CheckBox)chkSubFolders).Checked)
		{
			text = text + subFolder + "\\";
		}
		return text;
	}

	public void Show(ReportItem item, FormReporting owner)
	{
		reportItem = item;
		formReporting = owner;
		((CheckBox)chkFiles).Checked = item.CreateFiles;
		((Control)txtFolder).Text = item.ReportFolder;
		((CheckBox)chkSubFolders).Checked = item.CreateSubFolders;
		((CheckBox)chkClearFolder).Checked = item.ClearSubFolders;
		((CheckBox)chkAutoReport).Checked = item.AutoReport;
		((CheckBox)chkCreateWeb).Checked = item.CreateWebPage;
		((CheckBox)chkUser).Checked = item.UseUser;
		((CheckBox)chkFTP).Checked = item.UploadFtp;
		((CheckBox)chkPDF).Checked = item.CreatePdf;
		((Control)txtPDFPath).Text = item.PDFPath;
		((CheckBox)chkWatermark).Checked = item.MarkAsDraft;
		((CheckBox)chkAddCoverPage).Checked = item.AddCoverPage;
		((CheckBox)chkEmail).Checked = item.EmailPdf;
		((Control)txtEmail).Text = item.EmailTo;
		UpdateControlStates();
		((Control)txtFolder).Focus();
		// Runs after UpdateControlStates, so btnUserDB's final state follows chkUser.Checked
		// alone.
		chkUser_CheckedChanged(null, null);
	}

	public void Hide()
	{
		reportItem.CreateFiles = ((CheckBox)chkFiles).Checked;
		reportItem.ReportFolder = ((Control)txtFolder).Text;
		reportItem.CreateSubFolders = ((CheckBox)chkSubFolders).Checked;
		reportItem.ClearSubFolders = ((CheckBox)chkClearFolder).Checked;
		reportItem.AutoReport = ((CheckBox)chkAutoReport).Checked;
		reportItem.CreateWebPage = ((CheckBox)chkCreateWeb).Checked;
		reportItem.UseUser = ((CheckBox)chkUser).Checked;
		// FTP upload is stored as true only while chkFTP is enabled, that is, while Files is
		// checked.
		reportItem.UploadFtp = ((CheckBox)chkFTP).Checked && ((Control)chkFTP).Enabled;
		reportItem.CreatePdf = ((CheckBox)chkPDF).Checked;
		reportItem.PDFPath = ((Control)txtPDFPath).Text;
		reportItem.MarkAsDraft = ((CheckBox)chkWatermark).Checked;
		reportItem.AddCoverPage = ((CheckBox)chkAddCoverPage).Checked;
		reportItem.EmailPdf = ((CheckBox)chkEmail).Checked;
		reportItem.EmailTo = ((Control)txtEmail).Text;
	}

	/// <summary>
	/// Validates in order (publish folder, FTP settings, PDF path, then email addresses) and
	/// returns false at the first failure after the owner shows the error on this tab's offending
	/// control.
	/// </summary>
	public bool IsVisible()
	{
		// A non-empty folder is not enough; the directory must already exist.
		if (((CheckBox)chkFiles).Checked && (string.IsNullOrEmpty(((Control)txtFolder).Text) || !Directory.Exists(((Control)txtFolder).Text)))
		{
			((TextBoxBase)txtFolder).SelectAll();
			formReporting.ShowValidationError(Localizer2.GetLocalizedString("6162"), TabNumber(), txtFolder);
			return false;
		}
		// FTP counts only when enabled and checked, and the settings must exist and pass their own
		// Validate.
		if (((Control)chkFTP).Enabled && ((CheckBox)chkFTP).Checked && (reportItem.FtpSettings == null || !reportItem.FtpSettings.Validate()))
		{
			formReporting.ShowValidationError(null, TabNumber(), btnFTP);
			return false;
		}
		if (((CheckBox)chkPDF).Checked)
		{
			if (string.IsNullOrEmpty(((Control)txtPDFPath).Text))
			{
				formReporting.ShowValidationError(Localizer2.GetLocalizedString("5041"), TabNumber(), txtPDFPath);
				return false;
			}
			if (((CheckBox)chkEmail).Checked && !ValidateEmailAddresses())
			{
				formReporting.ShowValidationError(Localizer2.GetLocalizedString("5491"), TabNumber(), txtEmail);
				return false;
			}
		}
		return true;
	}

	private bool ValidateEmailAddresses()
	{
		string text = ((Control)txtEmail).Text;
		try
		{
			if (string.IsNullOrEmpty(text))
			{
				return true;
			}
			string[] array = text.Split(new char[1] { ';' });
			foreach (string address in array)
			{
				new MailAddress(address);
			}
			return true;
		}
		catch
		{
			return false;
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

	/// <summary>
	/// Designer layout; the texts set here are replaced by TranslateTexts, apart from the check box
	/// for file publishing when running in the designer.
	/// </summary>
	private void InitializeComponent()
	{
		this.picGeneral = new System.Windows.Forms.PictureBox();
		this.lblGeneral = new System.Windows.Forms.Label();
		this.btnFTP = new Nevron.UI.WinForm.Controls.NButton();
		this.chkFTP = new Nevron.UI.WinForm.Controls.NCheckBox();
		this.chkClearFolder = new Nevron.UI.WinForm.Controls.NCheckBox();
		this.chkSubFolders = new Nevron.UI.WinForm.Controls.NCheckBox();
		this.chkCreateWeb = new Nevron.UI.WinForm.Controls.NCheckBox();
		this.chkAutoReport = new Nevron.UI.WinForm.Controls.NCheckBox();
		this.chkUser = new Nevron.UI.WinForm.Controls.NCheckBox();
		this.lblPublishFolder = new System.Windows.Forms.Label();
		this.chkPDF = new Nevron.UI.WinForm.Controls.NCheckBox();
		this.btnUserDB = new Nevron.UI.WinForm.Controls.NButton();
		this.chkFiles = new Nevron.UI.WinForm.Controls.NCheckBox();
		this.chkWatermark = new Nevron.UI.WinForm.Controls.NCheckBox();
		this.lblPDFPath = new System.Windows.Forms.Label();
		this.chkAddCoverPage = new Nevron.UI.WinForm.Controls.NCheckBox();
		this.txtPDFPath = new CaptionTextBox();
		this.txtFolder = new CaptionTextBox();
		this.txtEmail = new CaptionTextBox();
		this.chkEmail = new Nevron.UI.WinForm.Controls.NCheckBox();
		this.btnEmail = new Nevron.UI.WinForm.Controls.NButton();
		((System.ComponentModel.ISupportInitialize)this.picGeneral).BeginInit();
		base.SuspendLayout();
		this.picGeneral.Location = new System.Drawing.Point(18, 12);
		this.picGeneral.Name = "picGeneral";
		this.picGeneral.Size = new System.Drawing.Size(32, 32);
		this.picGeneral.TabIndex = 42;
		this.picGeneral.TabStop = false;
		this.lblGeneral.AutoSize = true;
		this.lblGeneral.BackColor = System.Drawing.Color.Transparent;
		this.lblGeneral.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
		this.lblGeneral.Location = new System.Drawing.Point(56, 20);
		this.lblGeneral.Name = "lblGeneral";
		this.lblGeneral.Size = new System.Drawing.Size(159, 16);
		this.lblGeneral.TabIndex = 41;
		this.lblGeneral.Text = "General reporting options";
		this.btnFTP.Location = new System.Drawing.Point(299, 397);
		this.btnFTP.Name = "btnFTP";
		this.btnFTP.Size = new System.Drawing.Size(75, 23);
		this.btnFTP.TabIndex = 15;
		this.btnFTP.Text = "FTP...";
		this.btnFTP.UseVisualStyleBackColor = false;
		this.chkFTP.ButtonProperties.BorderOffset = 2;
		this.chkFTP.Location = new System.Drawing.Point(48, 402);
		this.chkFTP.Name = "chkFTP";
		this.chkFTP.Size = new System.Drawing.Size(210, 17);
		this.chkFTP.TabIndex = 13;
		this.chkFTP.Text = "FTP";
		this.chkClearFolder.ButtonProperties.BorderOffset = 2;
		this.chkClearFolder.Location = new System.Drawing.Point(78, 344);
		this.chkClearFolder.Name = "chkClearFolder";
		this.chkClearFolder.Size = new System.Drawing.Size(261, 17);
		this.chkClearFolder.TabIndex = 11;
		this.chkClearFolder.Text = "Clear sub folder before reporting";
		this.chkSubFolders.ButtonProperties.BorderOffset = 2;
		this.chkSubFolders.Location = new System.Drawing.Point(48, 315);
		this.chkSubFolders.Name = "chkSubFolders";
		this.chkSubFolders.Size = new System.Drawing.Size(261, 17);
		this.chkSubFolders.TabIndex = 10;
		this.chkSubFolders.Text = "Create sub folders";
		this.chkCreateWeb.ButtonProperties.BorderOffset = 2;
		this.chkCreateWeb.Location = new System.Drawing.Point(48, 373);
		this.chkCreateWeb.Name = "chkCreateWeb";
		this.chkCreateWeb.Size = new System.Drawing.Size(261, 17);
		this.chkCreateWeb.TabIndex = 12;
		this.chkCreateWeb.Text = "Create web page";
		this.chkAutoReport.ButtonProperties.BorderOffset = 2;
		this.chkAutoReport.Location = new System.Drawing.Point(18, 479);
		this.chkAutoReport.Name = "chkAutoReport";
		this.chkAutoReport.Size = new System.Drawing.Size(261, 17);
		this.chkAutoReport.TabIndex = 20;
		this.chkAutoReport.Text = "Publish automatically after SWMM5 run";
		this.chkUser.ButtonProperties.BorderOffset = 2;
		this.chkUser.Location = new System.Drawing.Point(78, 431);
		this.chkUser.Name = "chkUser";
		this.chkUser.Size = new System.Drawing.Size(203, 17);
		this.chkUser.TabIndex = 16;
		this.chkUser.Text = "Use credential database";
		this.lblPublishFolder.AutoSize = true;
		this.lblPublishFolder.Location = new System.Drawing.Point(44, 267);
		this.lblPublishFolder.Name = "lblPublishFolder";
		this.lblPublishFolder.Size = new System.Drawing.Size(82, 13);
		this.lblPublishFolder.TabIndex = 75;
		this.lblPublishFolder.Text = "Publish to folder";
		this.chkPDF.ButtonProperties.BorderOffset = 2;
		this.chkPDF.Location = new System.Drawing.Point(18, 58);
		this.chkPDF.Name = "chkPDF";
		this.chkPDF.Size = new System.Drawing.Size(210, 17);
		this.chkPDF.TabIndex = 0;
		this.chkPDF.Text = "PDF";
		this.btnUserDB.Location = new System.Drawing.Point(299, 426);
		this.btnUserDB.Name = "btnUserDB";
		this.btnUserDB.Size = new System.Drawing.Size(75, 23);
		this.btnUserDB.TabIndex = 17;
		this.btnUserDB.Text = "Setup";
		this.btnUserDB.UseVisualStyleBackColor = false;
		this.chkFiles.ButtonProperties.BorderOffset = 2;
		this.chkFiles.Location = new System.Drawing.Point(18, 239);
		this.chkFiles.Name = "chkFiles";
		this.chkFiles.Size = new System.Drawing.Size(210, 17);
		this.chkFiles.TabIndex = 7;
		this.chkFiles.Text = "Files";
		this.chkWatermark.ButtonProperties.BorderOffset = 2;
		this.chkWatermark.Location = new System.Drawing.Point(48, 162);
		this.chkWatermark.Name = "chkWatermark";
		this.chkWatermark.Size = new System.Drawing.Size(261, 17);
		this.chkWatermark.TabIndex = 3;
		this.chkWatermark.Text = "Mark as draft";
		this.lblPDFPath.AutoSize = true;
		this.lblPDFPath.Location = new System.Drawing.Point(44, 85);
		this.lblPDFPath.Name = "lblPDFPath";
		this.lblPDFPath.Size = new System.Drawing.Size(82, 13);
		this.lblPDFPath.TabIndex = 79;
		this.lblPDFPath.Text = "Publish to folder";
		this.chkAddCoverPage.Location = new System.Drawing.Point(48, 133);
		this.chkAddCoverPage.Name = "chkAddCoverPage";
		this.chkAddCoverPage.Size = new System.Drawing.Size(238, 18);
		this.chkAddCoverPage.TabIndex = 2;
		this.chkAddCoverPage.Text = "Include cover page and table of contents";
		this.txtPDFPath.Caption = null;
		this.txtPDFPath.SetPasteFilterEnabled(false);
		this.txtPDFPath.Location = new System.Drawing.Point(48, 103);
		this.txtPDFPath.Name = "txtPDFPath";
		this.txtPDFPath.Size = new System.Drawing.Size(482, 18);
		this.txtPDFPath.TabIndex = 1;
		this.txtFolder.Caption = null;
		this.txtFolder.SetPasteFilterEnabled(false);
		this.txtFolder.Location = new System.Drawing.Point(48, 285);
		this.txtFolder.Name = "txtFolder";
		this.txtFolder.Size = new System.Drawing.Size(482, 18);
		this.txtFolder.TabIndex = 8;
		this.txtEmail.Caption = null;
		this.txtEmail.SetPasteFilterEnabled(false);
		this.txtEmail.Location = new System.Drawing.Point(205, 190);
		this.txtEmail.Name = "txtEmail";
		this.txtEmail.Size = new System.Drawing.Size(238, 18);
		this.txtEmail.TabIndex = 5;
		this.chkEmail.ButtonProperties.BorderOffset = 2;
		this.chkEmail.Location = new System.Drawing.Point(48, 191);
		this.chkEmail.Name = "chkEmail";
		this.chkEmail.Size = new System.Drawing.Size(261, 17);
		this.chkEmail.TabIndex = 4;
		this.chkEmail.Text = "Create sub folders";
		this.btnEmail.Location = new System.Drawing.Point(455, 187);
		this.btnEmail.Name = "btnEmail";
		this.btnEmail.Size = new System.Drawing.Size(75, 23);
		this.btnEmail.TabIndex = 6;
		this.btnEmail.Text = "Setup";
		this.btnEmail.UseVisualStyleBackColor = false;
		base.AutoScaleDimensions = new System.Drawing.SizeF(6f, 13f);
		base.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
		base.Controls.Add(this.btnEmail);
		base.Controls.Add(this.txtEmail);
		base.Controls.Add(this.chkEmail);
		base.Controls.Add(this.chkAddCoverPage);
		base.Controls.Add(this.chkWatermark);
		base.Controls.Add(this.txtPDFPath);
		base.Controls.Add(this.lblPDFPath);
		base.Controls.Add(this.chkFiles);
		base.Controls.Add(this.btnUserDB);
		base.Controls.Add(this.chkPDF);
		base.Controls.Add(this.btnFTP);
		base.Controls.Add(this.chkFTP);
		base.Controls.Add(this.chkClearFolder);
		base.Controls.Add(this.chkSubFolders);
		base.Controls.Add(this.chkCreateWeb);
		base.Controls.Add(this.txtFolder);
		base.Controls.Add(this.chkAutoReport);
		base.Controls.Add(this.chkUser);
		base.Controls.Add(this.lblPublishFolder);
		base.Controls.Add(this.picGeneral);
		base.Controls.Add(this.lblGeneral);
		base.Name = "ReportGeneralTab";
		base.Size = new System.Drawing.Size(631, 558);
		((System.ComponentModel.ISupportInitialize)this.picGeneral).EndInit();
		base.ResumeLayout(false);
		base.PerformLayout();
	}

	/// <summary>
	/// Explicit IReportHost member that returns the control's own parent.
	/// </summary>
	Control IReportHost.Parent => base.Parent;
}
#pragma warning restore 1591
