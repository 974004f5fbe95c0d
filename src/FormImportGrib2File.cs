/*
 * Lets the user pick a folder and imports it on a BackgroundWorker by calling
 * RadarRainfall.ProcessGribFolder with the folder path and whether to import only missing data.
 * The Import button doubles as Stop, and its caption is compared with two stored localized strings
 * to decide what a click means. Stopping, from the button or by closing while busy, calls
 * radarDataManager.RequestCancel and CancelAsync. When the worker finishes, the caption reverts
 * and the project file table is reloaded unless an error occurred.
 */
using Nevron.UI.WinForm.Controls;
using PCSWMM.Utility;
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

public class FormImportGrib2File : Form
{
	private FormMain formMain;

	private BackgroundWorker importWorker;

	private IContainer components;

	private Label lblLocation;

	private CaptionTextBox txtFolder;

	private Nevron.UI.WinForm.Controls.NButton btnBrowseFolder;

	private Nevron.UI.WinForm.Controls.NRadioButton optImportMissing;

	private Nevron.UI.WinForm.Controls.NRadioButton optOverwriteExisting;

	private Nevron.UI.WinForm.Controls.NButton btnCancel;

	private Nevron.UI.WinForm.Controls.NButton btnImport;

	private readonly string stopText;

	private readonly string importText;

	public FormImportGrib2File()
	{
		// Both captions are read before the controls exist. LocalizeTexts later gives btnImport
		// the same string as importText, which is what lets btnImport_Click recognise the idle
		// state by text equality.
		stopText = Localizer2.GetLocalizedString("7366");
		importText = Localizer2.GetLocalizedString("7367");
		formMain = AppContext.MainForm;
		base.Owner = formMain;
		InitializeComponent();
		LocalizeTexts();
		WireEvents();
		AppHelpers.ConfigureDialog(this, null, btnCancel, FormMain.ApplyButtonTheme);
		NUIManager.ApplyPalette(this);
		base.BackColor = NUIManager.Palette.Control;
		AppHelpers.ResizeCheckAndRadioButtons(this);
		InitializeWorker();
	}

	private void InitializeWorker()
	{
		importWorker = new BackgroundWorker();
		importWorker.WorkerSupportsCancellation = true;
		importWorker.DoWork += importWorker_DoWork;
		importWorker.RunWorkerCompleted += importWorker_RunWorkerCompleted;
	}

	private void LocalizeTexts()
	{
		base.Text = Localizer2.GetLocalizedString("7383");
		lblLocation.Text = Localizer2.GetLocalizedString("4982") + AppConstants.ColonSeparator();
		btnBrowseFolder.Text = Localizer2.GetLocalizedString("19");
		optImportMissing.Text = Localizer2.GetLocalizedString("7369");
		optOverwriteExisting.Text = Localizer2.GetLocalizedString("7370");
		btnImport.Text = Localizer2.GetLocalizedString("7367");
		btnCancel.Text = Localizer2.GetLocalizedString("168");
	}

	private void WireEvents()
	{
		btnBrowseFolder.Click += btnBrowseFolder_Click;
		btnCancel.Click += btnCancel_Click;
		btnImport.Click += btnImport_Click;
		FormClosing += FormImportGrib2File_FormClosing;
	}

	private void FormImportGrib2File_FormClosing(object sender, FormClosingEventArgs e)
	{
		// While an import runs, answering Yes requests cancellation and lets the close go ahead;
		// any other answer sets e.Cancel and keeps the dialog open.
		if (importWorker.IsBusy)
		{
			if (FormMessage.ShowTextWithKindAndIcon(Localizer2.GetLocalizedString("7393"), MessageButtons.YesNo, MessageBoxIcon.Question) == PCSWMM.Utility.DlgResult.Yes)
			{
				formMain.radarDataManager.RequestCancel();
				importWorker.CancelAsync();
				return;
			}
			e.Cancel = true;
		}
	}

	private void btnBrowseFolder_Click(object sender, EventArgs e)
	{
		// SelectFile fills txtFolder, and the location is stored in path slot 31 only when it
		// reports success, so a dismissed picker leaves the remembered path as it was.
		if (formMain.GetPOIStore().SelectFile(Text, txtFolder, formMain.locationPaths.GetPath(31), this, null))
		{
			formMain.locationPaths.SetPath(31, txtFolder.Text);
		}
	}

	private void btnCancel_Click(object sender, EventArgs e)
	{
		Close();
	}

	private void btnImport_Click(object sender, EventArgs e)
	{
		if (btnImport.Text == stopText)
		{
			// DoWork never reads CancellationPending, so CancelAsync alone does not interrupt
			// ProcessGribFolder; RequestCancel is the other stop request made here.
			formMain.radarDataManager.RequestCancel();
			formMain.ShowRadarWait(Localizer2.GetLocalizedString("7386"));
			importWorker.CancelAsync();
		}
		else if (btnImport.Text == importText)
		{
			if (string.IsNullOrEmpty(txtFolder.Text))
			{
				FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("190"), MessageBoxIcon.Hand);
				txtFolder.Focus();
			}
			else if (!Directory.Exists(txtFolder.Text))
			{
				FormMessage.ShowTextWithIcon(string.Format(Localizer2.GetLocalizedString("986"), txtFolder.Text), MessageBoxIcon.Hand);
				txtFolder.Focus();
			}
			else
			{
				// Text and Checked are packed into a tuple on the UI thread, and the caption flips
				// to Stop only after RunWorkerAsync has accepted the job.
				importWorker.RunWorkerAsync(Tuple.Create(txtFolder.Text, optImportMissing.Checked));
				btnImport.Text = stopText;
			}
		}
	}

	private void importWorker_DoWork(object sender, DoWorkEventArgs e)
	{
		// Runs off the UI thread and uses the control values captured when the import started.
		Tuple<string, bool> args = (Tuple<string, bool>)e.Argument;
		RadarRainfall.ProcessGribFolder(args.Item1, args.Item2);
	}

	private void importWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
	{
		// The caption is restored first so the dialog is usable again even when the error branch
		// returns early. A stopped import still reloads the table, because DoWork never sets
		// e.Cancel.
		btnImport.Text = importText;
		if (e.Error != null)
		{
			FormMessage.ShowTextWithIcon(e.Error.Message, MessageBoxIcon.Hand);
			return;
		}
		formMain.ProjectCtrl.FillFileTable(formMain.radarDataManager.LoadTable(), true);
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
		this.lblLocation = new System.Windows.Forms.Label();
		this.txtFolder = new CaptionTextBox();
		this.btnBrowseFolder = new Nevron.UI.WinForm.Controls.NButton();
		this.optImportMissing = new Nevron.UI.WinForm.Controls.NRadioButton();
		this.optOverwriteExisting = new Nevron.UI.WinForm.Controls.NRadioButton();
		this.btnCancel = new Nevron.UI.WinForm.Controls.NButton();
		this.btnImport = new Nevron.UI.WinForm.Controls.NButton();
		this.SuspendLayout();
		// 
		// lblLocation
		// 
		this.lblLocation.AutoSize = true;
		this.lblLocation.Location = new System.Drawing.Point(32, 35);
		this.lblLocation.Name = "lblLocation";
		this.lblLocation.Size = new System.Drawing.Size(51, 13);
		this.lblLocation.TabIndex = 121;
		this.lblLocation.Text = "Location:";
		// 
		// txtFolder
		// 
		this.txtFolder.Caption = null;
		this.txtFolder.SetPasteFilterEnabled(false);
		this.txtFolder.Location = new System.Drawing.Point(35, 55);
		this.txtFolder.Name = "txtFolder";
		this.txtFolder.Size = new System.Drawing.Size(350, 18);
		this.txtFolder.TabIndex = 1;
		// 
		// btnBrowseFolder
		// 
		this.btnBrowseFolder.Location = new System.Drawing.Point(394, 53);
		this.btnBrowseFolder.Name = "btnBrowseFolder";
		this.btnBrowseFolder.Size = new System.Drawing.Size(75, 23);
		this.btnBrowseFolder.TabIndex = 2;
		this.btnBrowseFolder.Text = "&Browse...";
		this.btnBrowseFolder.UseVisualStyleBackColor = false;
		// 
		// optImportMissing
		// 
		this.optImportMissing.ButtonProperties.BorderOffset = 2;
		this.optImportMissing.Checked = true;
		this.optImportMissing.Location = new System.Drawing.Point(54, 88);
		this.optImportMissing.Name = "optImportMissing";
		this.optImportMissing.Size = new System.Drawing.Size(178, 21);
		this.optImportMissing.TabIndex = 3;
		this.optImportMissing.TabStop = true;
		this.optImportMissing.Text = "Import missing data only";
		// 
		// optOverwriteExisting
		// 
		this.optOverwriteExisting.ButtonProperties.BorderOffset = 2;
		this.optOverwriteExisting.Location = new System.Drawing.Point(54, 115);
		this.optOverwriteExisting.Name = "optOverwriteExisting";
		this.optOverwriteExisting.Size = new System.Drawing.Size(178, 21);
		this.optOverwriteExisting.TabIndex = 6;
		this.optOverwriteExisting.Text = "Overwrite existing data";
		// 
		// btnCancel
		// 
		this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
		this.btnCancel.Location = new System.Drawing.Point(415, 154);
		this.btnCancel.Name = "btnCancel";
		this.btnCancel.Size = new System.Drawing.Size(75, 23);
		this.btnCancel.TabIndex = 8;
		this.btnCancel.Text = "&Close";
		this.btnCancel.UseVisualStyleBackColor = false;
		// 
		// btnImport
		// 
		this.btnImport.Location = new System.Drawing.Point(334, 154);
		this.btnImport.Name = "btnImport";
		this.btnImport.Size = new System.Drawing.Size(75, 23);
		this.btnImport.TabIndex = 7;
		this.btnImport.Text = "&Import";
		this.btnImport.UseVisualStyleBackColor = false;
		// 
		// FormImportGrib2File
		// 
		this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
		this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
		this.ClientSize = new System.Drawing.Size(502, 189);
		this.Controls.Add(this.lblLocation);
		this.Controls.Add(this.txtFolder);
		this.Controls.Add(this.btnBrowseFolder);
		this.Controls.Add(this.optImportMissing);
		this.Controls.Add(this.optOverwriteExisting);
		this.Controls.Add(this.btnCancel);
		this.Controls.Add(this.btnImport);
		this.Name = "FormImportGrib2File";
		this.Text = "FormImportGrib2File";
		this.ResumeLayout(false);
		this.PerformLayout();

	}
}
