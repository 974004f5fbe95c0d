/*
 * Dialog that imports gridded radar files from a chosen folder for one radar product, off the UI
 * thread. The constructor localizes texts and wires events to a cancellable BackgroundWorker, and
 * Load fills the product list and preselects an archive type from the grid type setting. The
 * Import button's text doubles as its state: as Import it checks the input, packs the options into
 * an object array and starts the worker, which calls one of three GridHelper import methods; as
 * Stop it requests cancellation. On completion the button is reset and the main file table is
 * reloaded.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Windows.Forms;
using Nevron.UI.WinForm.Controls;
using PCSWMM.Utility;

public class FormImportGridRadarFiles : Form
{
	/// <summary>
	/// Caches the theme delegate on first use, so each dialog hands ConfigureDialog the same
	/// delegate instance.
	/// </summary>
	private static class ActionHolder
	{
		public static Action<Form> FormAction;
	}

	private FormMain formMain;

	private BackgroundWorker importWorker;

	/// <summary>
	/// Set on the UI thread in btnImport_Click before the worker starts and read in
	/// importWorker_DoWork, because it is not part of the worker's argument array.
	/// </summary>
	private string selectedProduct;

	/// <summary>
	/// btnImport_Click compares the button text with stopText and importText to decide whether to
	/// start or stop an import.
	/// </summary>
	private readonly string stopText = Localizer2.GetLocalizedString("7366");

	private readonly string importText = Localizer2.GetLocalizedString("7367");

	private System.ComponentModel.IContainer components;

	private System.Windows.Forms.Panel pnlFolder;

	private System.Windows.Forms.Label lblSelect;

	private Nevron.UI.WinForm.Controls.NListView lstProducts;

	private Nevron.UI.WinForm.Controls.NCheckBox chkZip;

	private Nevron.UI.WinForm.Controls.NCheckBox chkIncludeSubfolder;

	private System.Windows.Forms.Label label1;

	private CaptionTextBox txtFolder;

	private Nevron.UI.WinForm.Controls.NButton btnBrowseFolder;

	private Nevron.UI.WinForm.Controls.NButton btnCancel;

	private Nevron.UI.WinForm.Controls.NButton btnImport;

	private Nevron.UI.WinForm.Controls.NCheckBox chkDeleteSrcFile;

	private Nevron.UI.WinForm.Controls.NCheckBox chkgz;

	private Nevron.UI.WinForm.Controls.NCheckBox chkMissingOnly;

	public FormImportGridRadarFiles()
	{
		Owner = formMain = AppContext.MainForm;
		InitializeComponent();
		btnImport.Text = Localizer2.GetLocalizedString("7367");
		((Control)btnCancel).Text = Localizer2.GetLocalizedString("168");
		((Control)label1).Text = Localizer2.GetLocalizedString("4982") + AppConstants.ColonSeparator();
		btnBrowseFolder.Text = Localizer2.GetLocalizedString("19");
		((Control)lblSelect).Text = Localizer2.GetLocalizedString("7382");
		((Control)this).Text = Localizer2.GetLocalizedString("7383");
		chkIncludeSubfolder.Text = Localizer2.GetLocalizedString("7377");
		// If the "7381" text contains "tar" after its first character, the zip and gz labels are
		// made by replacement, e.g. "Import from tar files" gives "Import from zip files" and
		// "Import from gz files"; otherwise both checkboxes keep their designer text.
		string tarLabel = Localizer2.GetLocalizedString("7381");
		string zipLabel = tarLabel;
		if (tarLabel.IndexOf("tar") > 0)
		{
			zipLabel = tarLabel.Replace("tar", "zip");
			tarLabel = tarLabel.Replace("tar", "gz");
			chkZip.Text = zipLabel;
			chkgz.Text = tarLabel;
		}
		chkMissingOnly.Text = Localizer2.GetLocalizedString("7369");
		chkMissingOnly.Checked = true;
		chkDeleteSrcFile.Text = Localizer2.GetLocalizedString("7296");
		AppHelpers.ConfigureDialog(this, null, btnCancel, ActionHolder.FormAction ?? (ActionHolder.FormAction = FormMain.ApplyButtonTheme));
		chkZip.CheckedChanged += chkZip_CheckedChanged;
		chkgz.CheckedChanged += chkgz_CheckedChanged;
		importWorker = new BackgroundWorker();
		importWorker.WorkerSupportsCancellation = true;
		importWorker.DoWork += importWorker_DoWork;
		importWorker.RunWorkerCompleted += importWorker_RunWorkerCompleted;
		((Form)this).Load += FormImportGridRadarFiles_Load;
		((Form)this).FormClosing += FormImportGridRadarFiles_FormClosing;
		btnBrowseFolder.Click += btnBrowseFolder_Click;
		btnCancel.Click += btnCancel_Click;
		btnImport.Click += btnImport_Click;
		lstProducts.HeaderHeight = AppHelpers.ScaleVertical(lstProducts.HeaderHeight);
	}

	private void FormImportGridRadarFiles_Load(object sender, EventArgs e)
	{
		try
		{
			NUIManager.ApplyPalette((Control)(object)this);
			((Control)this).BackColor = NUIManager.Palette.Control;
			AppHelpers.ResizeCheckAndRadioButtons(this);
			AppHelpers.ResizeCheckAndRadioButtons(pnlFolder);
			((ListView)lstProducts).Items.Clear();
			((ListView)lstProducts).Columns.Clear();
			((ListView)lstProducts).Columns.Add(Localizer2.GetLocalizedString("5437"));
			((ListView)lstProducts).Columns[0].Width = ((Control)lstProducts).Width - 5;
			// List rows are added in the same order as GridHelper.GetProductList(), so btnImport_Click
			// can map a checked row index back to the product array by index.
			for (int i = 0; i < GridHelper.GetProductList().Length; i++)
			{
				((ListView)lstProducts).Items.Add(GridHelper.GetProductList()[i].Name);
				// Only the first product starts checked; several rows can be checked, but
				// btnImport_Click uses only the first checked one.
				if (i == 0)
				{
					((ListView)lstProducts).Items[i].Checked = true;
				}
			}
			// HRAP preselects gz and McGill preselects zip, while any other grid type leaves both
			// unchecked; each change runs the handlers that keep the two boxes exclusive.
			chkZip.Checked = false;
			if (formMain.radarDataManager.GridTypeSetting == RadarDataManager.TGridType.HRAP)
			{
				chkgz.Checked = true;
			}
			else if (formMain.radarDataManager.GridTypeSetting == RadarDataManager.TGridType.McGill)
			{
				chkZip.Checked = true;
			}
		}
		catch (Exception ex)
		{
			// Load errors are only written to the console and the dialog still opens.
			Console.Write(ex.ToString());
		}
	}

	private void btnBrowseFolder_Click(object sender, EventArgs e)
	{
		// When a folder is chosen, it is saved in path slot 31 so the next browse starts there.
		if (formMain.GetPOIStore().SelectFile(((Control)this).Text, txtFolder, formMain.locationPaths.GetPath(31), this, null))
		{
			formMain.locationPaths.SetPath(31, txtFolder.Text);
		}
	}

	private void btnCancel_Click(object sender, EventArgs e)
	{
		((Form)this).Close();
	}

	private void btnImport_Click(object sender, EventArgs e)
	{
		// The Stop branch signals both the radar data manager and the worker; the button text
		// stays stopText until importWorker_RunWorkerCompleted resets it.
		if (((Control)btnImport).Text == stopText)
		{
			formMain.radarDataManager.RequestCancel();
			formMain.ShowRadarWait(Localizer2.GetLocalizedString("7386"));
			importWorker.CancelAsync();
			return;
		}
		if (((Control)btnImport).Text == importText)
		{
			if (string.IsNullOrEmpty(txtFolder.Text))
			{
				FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("190"), MessageBoxIcon.Hand);
				((Control)txtFolder).Focus();
				return;
			}
			if (!Directory.Exists(txtFolder.Text))
			{
				FormMessage.ShowTextWithIcon(string.Format(Localizer2.GetLocalizedString("986"), txtFolder.Text), MessageBoxIcon.Hand);
				((Control)txtFolder).Focus();
				return;
			}
			selectedProduct = null;
			// Row order matches GridHelper.GetProductList() as filled in Load, so row index i
			// selects product i.
			for (int i = 0; i < ((ListView)lstProducts).Items.Count; i++)
			{
				if (((ListView)lstProducts).Items[i].Checked)
				{
					selectedProduct = GridHelper.GetProductList()[i].Name;
					break;
				}
			}
			if (selectedProduct == null)
			{
				FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("5435"), MessageBoxIcon.Hand);
				return;
			}
			// For McGill grids the lookup must load before importing; if it fails, pending
			// messages are flushed and no import starts.
			if (formMain.radarDataManager.GridTypeSetting == RadarDataManager.TGridType.McGill && !new McGillGridLayer().LoadLookup())
			{
				FormMain.FlushMessages("");
				return;
			}
			// Argument order is folder, zip, gz, subfolders, delete source, missing only, and
			// importWorker_DoWork reads the same indexes; an archive flag counts only when its
			// checkbox is enabled and checked.
			importWorker.RunWorkerAsync(new object[] { txtFolder.Text, ((Control)chkZip).Enabled && chkZip.Checked, ((Control)chkgz).Enabled && chkgz.Checked, chkIncludeSubfolder.Checked, chkDeleteSrcFile.Checked, chkMissingOnly.Checked });
			((Control)btnImport).Text = stopText;
		}
	}

	private void importWorker_DoWork(object sender, DoWorkEventArgs e)
	{
		object[] args = (object[])e.Argument;
		string folder = (string)args[0];
		bool includeSubfolder = (bool)args[3];
		bool deleteSrcFile = (bool)args[4];
		bool missingOnly = (bool)args[5];
		// Zip takes precedence over gz, and the delete-source flag reaches only the plain file
		// import.
		if ((bool)args[1])
		{
			GridHelper.ImportZipFiles(folder, selectedProduct, includeSubfolder, missingOnly);
		}
		else if ((bool)args[2])
		{
			GridHelper.ImportGzipFiles(folder, selectedProduct, includeSubfolder, missingOnly);
		}
		else
		{
			GridHelper.ImportPlainFiles(folder, selectedProduct, includeSubfolder, deleteSrcFile, missingOnly);
		}
	}

	/// <summary>
	/// Runs after the worker ends, whether it finished or was cancelled, so the button text and
	/// wait display are always reset.
	/// </summary>
	private void importWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
	{
		btnImport.Text = importText;
		formMain.HideRadarWait();
		formMain.ProjectCtrl.FillFileTable(formMain.radarDataManager.LoadTable(), true);
	}

	/// <summary>
	/// While an import runs, Yes requests cancellation and lets the form close; No keeps the form
	/// open.
	/// </summary>
	private void FormImportGridRadarFiles_FormClosing(object sender, FormClosingEventArgs e)
	{
		if (importWorker.IsBusy)
		{
			if (FormMessage.ShowTextWithKindAndIcon(Localizer2.GetLocalizedString("7393"), MessageButtons.YesNo, MessageBoxIcon.Question) == DlgResult.Yes)
			{
				formMain.radarDataManager.RequestCancel();
				importWorker.CancelAsync();
			}
			else
			{
				e.Cancel = true;
			}
		}
	}

	/// <summary>
	/// Checking zip unchecks gz, whose handler first re-enables delete; this handler then disables
	/// it, so delete ends up disabled while an archive type is checked.
	/// </summary>
	private void chkZip_CheckedChanged(object sender, EventArgs e)
	{
		if (chkZip.Checked)
		{
			chkgz.Checked = false;
		}
		chkDeleteSrcFile.Enabled = !chkZip.Checked;
	}

	private void chkgz_CheckedChanged(object sender, EventArgs e)
	{
		if (chkgz.Checked)
		{
			chkZip.Checked = false;
		}
		chkDeleteSrcFile.Enabled = !chkgz.Checked;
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
	/// Designer layout; the constructor replaces most of these texts with localized strings.
	/// </summary>
	private void InitializeComponent()
	{
		pnlFolder = new System.Windows.Forms.Panel();
		chkgz = new Nevron.UI.WinForm.Controls.NCheckBox();
		chkDeleteSrcFile = new Nevron.UI.WinForm.Controls.NCheckBox();
		lblSelect = new System.Windows.Forms.Label();
		lstProducts = new Nevron.UI.WinForm.Controls.NListView();
		chkZip = new Nevron.UI.WinForm.Controls.NCheckBox();
		chkIncludeSubfolder = new Nevron.UI.WinForm.Controls.NCheckBox();
		label1 = new System.Windows.Forms.Label();
		txtFolder = new CaptionTextBox();
		btnBrowseFolder = new Nevron.UI.WinForm.Controls.NButton();
		btnCancel = new Nevron.UI.WinForm.Controls.NButton();
		btnImport = new Nevron.UI.WinForm.Controls.NButton();
		chkMissingOnly = new Nevron.UI.WinForm.Controls.NCheckBox();
		((System.Windows.Forms.Control)pnlFolder).SuspendLayout();
		((System.Windows.Forms.Control)this).SuspendLayout();
		((System.Windows.Forms.Control)pnlFolder).Controls.Add((System.Windows.Forms.Control)(object)chkMissingOnly);
		((System.Windows.Forms.Control)pnlFolder).Controls.Add((System.Windows.Forms.Control)(object)chkgz);
		((System.Windows.Forms.Control)pnlFolder).Controls.Add((System.Windows.Forms.Control)(object)chkDeleteSrcFile);
		((System.Windows.Forms.Control)pnlFolder).Controls.Add((System.Windows.Forms.Control)(object)lblSelect);
		((System.Windows.Forms.Control)pnlFolder).Controls.Add((System.Windows.Forms.Control)(object)lstProducts);
		((System.Windows.Forms.Control)pnlFolder).Controls.Add((System.Windows.Forms.Control)(object)chkZip);
		((System.Windows.Forms.Control)pnlFolder).Controls.Add((System.Windows.Forms.Control)(object)chkIncludeSubfolder);
		((System.Windows.Forms.Control)pnlFolder).Controls.Add((System.Windows.Forms.Control)(object)label1);
		((System.Windows.Forms.Control)pnlFolder).Controls.Add((System.Windows.Forms.Control)(object)txtFolder);
		((System.Windows.Forms.Control)pnlFolder).Controls.Add((System.Windows.Forms.Control)(object)btnBrowseFolder);
		((System.Windows.Forms.Control)pnlFolder).Location = new System.Drawing.Point(12, 12);
		((System.Windows.Forms.Control)pnlFolder).Name = "pnlFolder";
		((System.Windows.Forms.Control)pnlFolder).Size = new System.Drawing.Size(460, 360);
		((System.Windows.Forms.Control)pnlFolder).TabIndex = 116;
		chkgz.ButtonProperties.BorderOffset = 2;
		((System.Windows.Forms.Control)chkgz).Location = new System.Drawing.Point(12, 112);
		((System.Windows.Forms.Control)chkgz).Name = "chkgz";
		((System.Windows.Forms.Control)chkgz).Size = new System.Drawing.Size(172, 17);
		((System.Windows.Forms.Control)chkgz).TabIndex = 5;
		((System.Windows.Forms.Control)chkgz).Text = "Import from gz files";
		chkDeleteSrcFile.ButtonProperties.BorderOffset = 2;
		((System.Windows.Forms.Control)chkDeleteSrcFile).Location = new System.Drawing.Point(12, 135);
		((System.Windows.Forms.Control)chkDeleteSrcFile).Name = "chkDeleteSrcFile";
		((System.Windows.Forms.Control)chkDeleteSrcFile).Size = new System.Drawing.Size(172, 17);
		((System.Windows.Forms.Control)chkDeleteSrcFile).TabIndex = 6;
		((System.Windows.Forms.Control)chkDeleteSrcFile).Text = "Include sub folders";
		lblSelect.AutoSize = true;
		lblSelect.Location = new System.Drawing.Point(12, 184);
		lblSelect.Name = "lblSelect";
		lblSelect.Size = new System.Drawing.Size(106, 13);
		lblSelect.TabIndex = 117;
		lblSelect.Text = "Select radar product:";
		lstProducts.AlternateRowColorBackColor = System.Drawing.Color.Empty;
		((System.Windows.Forms.Control)lstProducts).BackColor = System.Drawing.Color.FromArgb(245, 245, 245);
		((System.Windows.Forms.ListView)lstProducts).CheckBoxes = true;
		((System.Windows.Forms.Control)lstProducts).ForeColor = System.Drawing.Color.FromArgb(0, 0, 0);
		((System.Windows.Forms.ListView)lstProducts).HideSelection = false;
		((System.Windows.Forms.Control)lstProducts).Location = new System.Drawing.Point(15, 200);
		((System.Windows.Forms.Control)lstProducts).Name = "lstProducts";
		((System.Windows.Forms.Control)lstProducts).Size = new System.Drawing.Size(431, 152);
		((System.Windows.Forms.Control)lstProducts).TabIndex = 8;
		((System.Windows.Forms.ListView)lstProducts).UseCompatibleStateImageBehavior = false;
		((System.Windows.Forms.ListView)lstProducts).View = System.Windows.Forms.View.Details;
		chkZip.ButtonProperties.BorderOffset = 2;
		((System.Windows.Forms.Control)chkZip).Location = new System.Drawing.Point(12, 89);
		((System.Windows.Forms.Control)chkZip).Name = "chkZip";
		((System.Windows.Forms.Control)chkZip).Size = new System.Drawing.Size(172, 17);
		((System.Windows.Forms.Control)chkZip).TabIndex = 4;
		((System.Windows.Forms.Control)chkZip).Text = "Import from tar files";
		chkIncludeSubfolder.ButtonProperties.BorderOffset = 2;
		((System.Windows.Forms.Control)chkIncludeSubfolder).Location = new System.Drawing.Point(12, 66);
		((System.Windows.Forms.Control)chkIncludeSubfolder).Name = "chkIncludeSubfolder";
		((System.Windows.Forms.Control)chkIncludeSubfolder).Size = new System.Drawing.Size(172, 17);
		((System.Windows.Forms.Control)chkIncludeSubfolder).TabIndex = 3;
		((System.Windows.Forms.Control)chkIncludeSubfolder).Text = "Include sub folders";
		label1.AutoSize = true;
		label1.Location = new System.Drawing.Point(9, 14);
		label1.Name = "label1";
		label1.Size = new System.Drawing.Size(51, 13);
		label1.TabIndex = 114;
		label1.Text = "Location:";
		((System.Windows.Forms.Control)txtFolder).Location = new System.Drawing.Point(12, 34);
		((System.Windows.Forms.Control)txtFolder).Name = "txtFolder";
		txtFolder.Palette.Scheme = (Nevron.UI.WinForm.Controls.ColorScheme)29;
		txtFolder.Palette.CheckedDark = System.Drawing.Color.FromArgb(255, 192, 69);
		txtFolder.Palette.CheckedLight = System.Drawing.Color.FromArgb(255, 235, 198);
		txtFolder.Palette.ControlBorder = System.Drawing.Color.FromArgb(180, 180, 180);
		txtFolder.Palette.ControlDark = System.Drawing.Color.FromArgb(225, 225, 225);
		txtFolder.Palette.ControlLight = System.Drawing.Color.FromArgb(255, 255, 255);
		txtFolder.Palette.Highlight = System.Drawing.Color.FromArgb(255, 158, 0);
		txtFolder.Palette.HighlightDark = System.Drawing.Color.FromArgb(255, 174, 46);
		txtFolder.Palette.HighlightLight = System.Drawing.Color.FromArgb(255, 236, 201);
		txtFolder.Palette.Menu = System.Drawing.Color.FromArgb(255, 255, 255);
		txtFolder.Palette.PressedLight = System.Drawing.Color.FromArgb(255, 192, 69);
		txtFolder.Palette.SecondaryBorder = System.Drawing.Color.FromArgb(250, 250, 250);
		txtFolder.Palette.SelectedBorder = System.Drawing.Color.FromArgb(180, 180, 180);
		txtFolder.Palette.Window = System.Drawing.Color.FromArgb(245, 245, 245);
		((System.Windows.Forms.Control)txtFolder).Size = new System.Drawing.Size(350, 18);
		((System.Windows.Forms.Control)txtFolder).TabIndex = 1;
		((System.Windows.Forms.Control)btnBrowseFolder).Location = new System.Drawing.Point(371, 32);
		((System.Windows.Forms.Control)btnBrowseFolder).Name = "btnBrowseFolder";
		((System.Windows.Forms.Control)btnBrowseFolder).Size = new System.Drawing.Size(75, 23);
		((System.Windows.Forms.Control)btnBrowseFolder).TabIndex = 2;
		((System.Windows.Forms.Control)btnBrowseFolder).Text = "&Browse...";
		((System.Windows.Forms.ButtonBase)btnBrowseFolder).UseVisualStyleBackColor = false;
		((System.Windows.Forms.Button)btnCancel).DialogResult = System.Windows.Forms.DialogResult.Cancel;
		((System.Windows.Forms.Control)btnCancel).Location = new System.Drawing.Point(400, 380);
		((System.Windows.Forms.Control)btnCancel).Name = "btnCancel";
		((System.Windows.Forms.Control)btnCancel).Size = new System.Drawing.Size(75, 23);
		((System.Windows.Forms.Control)btnCancel).TabIndex = 10;
		((System.Windows.Forms.Control)btnCancel).Text = "&Close";
		((System.Windows.Forms.ButtonBase)btnCancel).UseVisualStyleBackColor = false;
		((System.Windows.Forms.Control)btnImport).Location = new System.Drawing.Point(319, 380);
		((System.Windows.Forms.Control)btnImport).Name = "btnImport";
		((System.Windows.Forms.Control)btnImport).Size = new System.Drawing.Size(75, 23);
		((System.Windows.Forms.Control)btnImport).TabIndex = 9;
		((System.Windows.Forms.Control)btnImport).Text = "&Import";
		((System.Windows.Forms.ButtonBase)btnImport).UseVisualStyleBackColor = false;
		chkMissingOnly.ButtonProperties.BorderOffset = 2;
		((System.Windows.Forms.Control)chkMissingOnly).Location = new System.Drawing.Point(12, 158);
		((System.Windows.Forms.Control)chkMissingOnly).Name = "chkMissingOnly";
		((System.Windows.Forms.Control)chkMissingOnly).Size = new System.Drawing.Size(172, 17);
		((System.Windows.Forms.Control)chkMissingOnly).TabIndex = 7;
		((System.Windows.Forms.Control)chkMissingOnly).Text = "Import missing data only";
		base.AutoScaleDimensions = new System.Drawing.SizeF(6f, 13f);
		((System.Windows.Forms.Form)this).AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
		((System.Windows.Forms.Form)this).ClientSize = new System.Drawing.Size(487, 415);
		((System.Windows.Forms.Control)this).Controls.Add((System.Windows.Forms.Control)(object)btnCancel);
		((System.Windows.Forms.Control)this).Controls.Add((System.Windows.Forms.Control)(object)btnImport);
		((System.Windows.Forms.Control)this).Controls.Add((System.Windows.Forms.Control)(object)pnlFolder);
		((System.Windows.Forms.Control)this).Name = "FormImportGridRadarFiles";
		((System.Windows.Forms.Control)this).Text = "FormImportRadarFiles";
		((System.Windows.Forms.Control)pnlFolder).ResumeLayout(performLayout: false);
		((System.Windows.Forms.Control)pnlFolder).PerformLayout();
		((System.Windows.Forms.Control)this).ResumeLayout(performLayout: false);
	}
}
