/*
 * A dialog that collects options for packaging the current project into a .pcz file and passes
 * them to a ProjectPackager for saving. The constructor localizes captions and wires handlers, and
 * it disables options a restricted project may not include. Load fills in the stored package path
 * and copies saved settings onto the checkboxes. Shown counts the items in each category, adds the
 * count to each caption and disables empty categories. Package validates the path, builds a fresh
 * packager, copies the dialog state into it through ApplyOptions, asks the user about layers it
 * cannot handle, builds scenario jobs and saves.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Nevron.UI.WinForm.Controls;
using PCSWMM.Utility;
using PCSWMM;

public class FormPackageProject : HelpAwareForm
{
	/// <summary>
	/// mainForm.CurrentProject must be non-null here, since NotifyOnOpen is read from it directly.
	/// </summary>
	public FormPackageProject(FormMain mainForm)
	{
		base.HelpTopic = 104;
		this.formMain = mainForm;
		this.InitializeComponent();
		this.btnCancel.Text = Localizer2.GetLocalizedString("32");
		this.btnPackage.Text = Localizer2.GetLocalizedString("973");
		this.btnBrowse.Text = Localizer2.GetLocalizedString("178");
		this.label1.Text = Localizer2.GetLocalizedString("980");
		this.label2.Text = Localizer2.GetLocalizedString("974");
		this.lblInclude.Text = Localizer2.GetLocalizedString("9009") + AppConstants.ColonSeparator();
		this.chkResults.Text = ModelConstants.ToLegacyTitle(Localizer2.GetLocalizedString("977"), false);
		this.chkOtherFiles.Text = Localizer2.GetLocalizedString("975");
		// The bare caption is kept so chkVisibleLayersOnly_CheckedChanged can rebuild it with a
		// fresh count suffix instead of stacking suffixes.
		this.chkOtherLayers.Text = (this.otherLayersText = Localizer2.GetLocalizedString("7251"));
		this.chkTimeseries.Text = Localizer2.GetLocalizedString("979");
		this.chkEvents.Text = Localizer2.GetLocalizedString("5104");
		this.chkExtents.Text = Localizer2.GetLocalizedString("9010");
		this.chkPages.Text = Localizer2.GetLocalizedString("9011");
		this.chkPOI.Text = Localizer2.GetLocalizedString("978");
		this.chkLookup.Text = Localizer2.GetLocalizedString("6737");
		this.chkIDF.Text = Localizer2.GetLocalizedString("9630");
		this.chkScenario.Text = Localizer2.GetLocalizedString("2500");
		this.chkVisibleLayersOnly.Text = Localizer2.GetLocalizedString("10981");
		this.chkOtherLayers.CheckedChanged += this.chkOtherLayers_CheckedChanged;
		this.chkVisibleLayersOnly.CheckedChanged += this.chkVisibleLayersOnly_CheckedChanged;
		this.Text = Localizer2.GetLocalizedString("980");
		this.picBox.BackgroundImage = PCSWMM.Properties.Resources.package48;
		this.picBox.BackgroundImageLayout = ImageLayout.Center;
		this.chkNotifyMe.Text = Localizer2.GetLocalizedString("982");
		this.chkNotifyMe.Checked = mainForm.CurrentProject.NotifyOnOpen;
		this.chkLock.Text = Localizer2.GetLocalizedString("8508");
		this.lblReason.Text = Localizer2.GetLocalizedString("8524") + AppConstants.ColonSeparator();
		this.chkLock.CheckedChanged += this.chkLock_CheckedChanged;
		// Called once by hand so the reason label and box start in step with chkLock. The handler
		// ignores its arguments, so nulls are fine.
		this.chkLock_CheckedChanged(null, null);
		// Clears the designer's AcceptButton so Enter, for example in the multiline reason box,
		// does not start packaging.
		base.AcceptButton = null;
		if (this.formMain.IsEpanetEngine())
		{
			this.chkOtherFiles.Enabled = false;
		}
		FormMain.ScaleForm(this);
		// ApplyOptions ANDs most of these boxes with Enabled, so disabling them keeps those items
		// out of the package whatever their checked state.
		if (mainForm.CurrentProject != null && mainForm.CurrentProject.IsRestricted)
		{
			this.chkResults.Enabled = false;
			this.chkOtherFiles.Enabled = false;
			this.chkOtherLayers.Enabled = false;
			this.chkPOI.Enabled = false;
			this.chkLookup.Enabled = false;
			this.chkNotifyMe.Enabled = false;
			this.chkTimeseries.Checked = true;
		}
		// The counting work is deferred to Shown, so the dialog is painted before the scans run.
		this.Shown += this.FormPackageProject_Shown;
	}

	/// <summary>
	/// Swaps the layer count shown in the caption. With 5 packageable layers of which 3 are active,
	/// the caption ends in " (3)" when checked and " (5)" when not. Both counts are zero until
	/// Shown runs CountPackageableLayers, which is why Shown calls this again.
	/// </summary>
	private void chkVisibleLayersOnly_CheckedChanged(object sender, EventArgs e)
	{
		string text = " ({0})";
		if (this.chkVisibleLayersOnly.Checked)
		{
			this.chkOtherLayers.Text = this.otherLayersText + string.Format(text, this.visibleLayerCount);
			return;
		}
		this.chkOtherLayers.Text = this.otherLayersText + string.Format(text, this.layerCount);
	}

	private void FormPackageProject_Load(object sender, EventArgs e)
	{
		try
		{
			NUIManager.ApplyPalette(this);
			base.BackColor = NUIManager.Palette.Control;
			this.lblNotes.Text = Localizer2.GetLocalizedString("983");
			this.txtFile.Text = this.formMain.CurrentProject.PackagePath;
			this.LoadSettingsFromPackage(false);
			// The form needs the notes label's right edge plus 18 and the widest checkbox's right
			// edge plus 12. If the label ends at 520, num is 538. That exceeds the 469 client
			// width, so the form grows to 538 and the buttons are re-centered: (538-75-6-75)/2 =
			// 191 for Package, and 191+75+6 = 272 for Cancel.
			int num = this.lblNotes.Bounds.Right + 18;
			if (num < this.chkOtherFiles.Bounds.Right + 12)
			{
				num = this.chkOtherFiles.Bounds.Right + 12;
			}
			if (num > base.ClientSize.Width)
			{
				base.ClientSize = new Size(num, base.ClientSize.Height);
				num = (base.ClientSize.Width - this.btnPackage.Width - 6 - this.btnCancel.Width) / 2;
				this.btnPackage.Location = new Point(num, this.btnPackage.Location.Y);
				num = num + this.btnPackage.Width + 6;
				this.btnCancel.Location = new Point(num, this.btnCancel.Location.Y);
			}
		}
		catch (Exception ex)
		{
			// A failure here is only logged, and the path is emptied, so Package stops in
			// ValidateTargetPath until the user enters a target.
			Console.Write(ex.ToString());
			this.txtFile.Text = "";
		}
	}

	/// <summary>
	/// Every category follows the same pattern: count the items, append " (n)" to the caption, and
	/// disable the box when n is 0. The += appends are safe only because Shown runs once for this
	/// dialog instance.
	/// </summary>
	private void FormPackageProject_Shown(object sender, EventArgs e)
	{
		string text = " ({0})";
		this.Refresh();
		int num = this.formMain.CurrentProject.GetScenarioItems().Count;
		// Fewer than two scenario items means only the main model, so there is nothing extra to
		// package and no count is shown.
		if (num < 2)
		{
			this.chkScenario.Enabled = false;
		}
		else
		{
			this.chkScenario.Text += string.Format(text, num);
		}
		this.CountPackageableLayers();
		if (this.layerCount == 0)
		{
			this.chkOtherLayers.Enabled = false;
		}
		// Layer counts are known now, so the caption is rebuilt from them.
		this.chkVisibleLayersOnly_CheckedChanged(null, null);
		num = this.formMain.Graph.GetTimeSeries(null).Count;
		this.chkTimeseries.Text += string.Format(text, num);
		if (num == 0)
		{
			this.chkTimeseries.Enabled = false;
		}
		num = this.formMain.Graph.EventsManager.GetEventCount();
		this.chkEvents.Text += string.Format(text, num);
		if (num == 0)
		{
			this.chkEvents.Enabled = false;
		}
		// Kept in a field because ApplyOptions later hands this same list to the packager as
		// mapExtents.
		this.extents = ExtentThumbnailCache.GetThumbnailsForView(false);
		num = this.extents.Count;
		this.chkExtents.Text += string.Format(text, num);
		if (num == 0)
		{
			this.chkExtents.Enabled = false;
		}
		num = this.formMain.GetRecentFiles().Count;
		this.chkPages.Text += string.Format(text, num);
		if (num == 0)
		{
			this.chkPages.Enabled = false;
		}
		num = this.CountPoiFiles();
		this.chkPOI.Text += string.Format(text, num);
		if (num == 0)
		{
			this.chkPOI.Enabled = false;
		}
		string[] array = LookupTables.GetTableFiles();
		// A null list of table files counts as zero.
		num = ((array != null) ? array.Length : 0);
		this.chkLookup.Text += string.Format(text, num);
		if (num == 0)
		{
			this.chkLookup.Enabled = false;
		}
		this.UpdateIdfCount();
		// Runs last because the captions have just grown.
		AppHelpers.ResizeCheckAndRadioButtons(this);
	}

	private void UpdateIdfCount()
	{
		int count = IdfCurve.ListFiles().Count;
		this.chkIDF.Text += string.Format(" ({0})", count);
		if (count == 0)
		{
			this.chkIDF.Enabled = false;
		}
	}

	/// <summary>
	/// Counts only file-sourced POI entries whose path is non-empty and exists on disk. Null
	/// entries and other sources are skipped.
	/// </summary>
	private int CountPoiFiles()
	{
		int num = 0;
		for (int i = 0; i < this.formMain.GetPOIs().Count; i++)
		{
			if (this.formMain.GetPOIs()[i] != null && this.formMain.GetPOIs()[i].Source == PCSWMM.PoiEntry.PoiSource.File)
			{
				string filePath = this.formMain.GetPOIs()[i].FilePath;
				if (!string.IsNullOrEmpty(filePath) && File.Exists(filePath))
				{
					num++;
				}
			}
		}
		return num;
	}

	/// <summary>
	/// Resets both counters before scanning, so visibleLayerCount can never exceed layerCount. A
	/// layer's Active flag is what counts it as visible.
	/// </summary>
	private void CountPackageableLayers()
	{
		this.layerCount = 0;
		this.visibleLayerCount = 0;
		for (int i = 0; i < this.formMain.MapViewer.Items.Count; i++)
		{
			TatukGIS.NDK.TGIS_Layer tgis_Layer = (TatukGIS.NDK.TGIS_Layer)this.formMain.MapViewer.Items.get_Items(i);
			if (ProjectPackager.IsPackageableLayer(tgis_Layer))
			{
				if (tgis_Layer.Active)
				{
					this.visibleLayerCount++;
				}
				this.layerCount++;
			}
		}
	}

	private void chkLock_CheckedChanged(object sender, EventArgs e)
	{
		this.lblReason.Enabled = (this.txtReason.Enabled = this.chkLock.Checked);
	}

	/// <summary>
	/// If the current text cannot be split into a folder and a file name, the dialog falls back to
	/// StatusText2 and the project's FileTitle.
	/// </summary>
	private void btnBrowse_Click(object sender, EventArgs e)
	{
		SaveFileDialog saveFileDialog = new SaveFileDialog();
		try
		{
			saveFileDialog.Filter = Localizer2.GetLocalizedString("984");
			saveFileDialog.Title = Localizer2.GetLocalizedString("980");
			saveFileDialog.AddExtension = true;
			saveFileDialog.CheckFileExists = false;
			try
			{
				saveFileDialog.InitialDirectory = Path.GetDirectoryName(this.txtFile.Text);
				saveFileDialog.FileName = Path.GetFileName(this.txtFile.Text);
			}
			catch
			{
				saveFileDialog.InitialDirectory = this.formMain.StatusText2;
				if (this.formMain.CurrentProject != null)
				{
					saveFileDialog.FileName = this.formMain.CurrentProject.FileTitle;
				}
			}
			if (saveFileDialog.ShowDialog() == DialogResult.OK)
			{
				string fileName = saveFileDialog.FileName;
				this.txtFile.Text = fileName;
				// A newly chosen target replaces the checkbox states with the settings read by a
				// packager bound to that path.
				this.LoadSettingsFromPackage(true);
			}
		}
		catch (Exception ex)
		{
			AppHelpers.ShowErrorDialog(ex, null);
		}
		finally
		{
			saveFileDialog.Dispose();
		}
	}

	/// <summary>
	/// The packager built here only carries settings; btnPackage_Click creates its own.
	/// </summary>
	private void LoadSettingsFromPackage(bool fromBrowse)
	{
		ProjectPackager packager = new ProjectPackager(this.formMain, this.txtFile.Text);
		packager.LoadConfigFromPackage();
		this.chkScenario.Checked = packager.includeScenarios;
		this.chkOtherLayers.Checked = packager.includeBgLayers;
		this.chkVisibleLayersOnly.Checked = packager.visibleBgLayersOnly;
		this.chkOtherFiles.Checked = packager.includeFiles;
		this.chkResults.Checked = packager.includeResults;
		this.chkPOI.Checked = packager.includePoi;
		this.chkTimeseries.Checked = packager.includeTimeseries;
		this.chkLookup.Checked = packager.includeLookup;
		this.chkNotifyMe.Checked = packager.notifyMe;
		this.chkLock.Checked = packager.isLocked;
		this.txtReason.Text = packager.reasonText;
		this.chkEvents.Checked = packager.includeEvents;
		this.chkExtents.Checked = packager.includeExtents;
		this.chkPages.Checked = packager.includePages;
		this.chkIDF.Checked = packager.includeIdf;
		// Needed because assigning an unchanged Checked value raises no CheckedChanged, so
		// chkOtherLayers_CheckedChanged may not run.
		this.chkVisibleLayersOnly.Enabled = this.chkOtherLayers.Checked;
	}

	private void btnCancel_Click(object sender, EventArgs e)
	{
		base.Close();
	}

	private void btnPackage_Click(object sender, EventArgs e)
	{
		string text;
		if (!this.ValidateTargetPath(out text))
		{
			return;
		}
		// The packager is rebuilt for the validated, .pcz-suffixed path. Its loaded values are
		// overwritten by ApplyOptions after the lock check.
		this.packager = new ProjectPackager(this.formMain, text);
		this.packager.LoadConfigFromPackage();
		this.packager.InitializeProjectName();
		// isLocked here still holds the value loaded from the target, before ApplyOptions applies
		// chkLock. That lock state is what gates access.
		if (this.packager.isLocked && !Backstage.VerifyAccess(this.packager, QualityKind.Option4))
		{
			return;
		}
		this.ApplyOptions();
		if (this.packager.includeBgLayers && !this.ConfirmGeodatabaseLayers())
		{
			return;
		}
		ExportJob job = new ExportJob(this.formMain.CurrentProject, this.packager);
		// Stays null when scenarios are excluded, and SaveWithScenarios receives it as is.
		List<ExportJob> list = null;
		if (this.packager.includeScenarios)
		{
			// Modified scenarios are saved first. Declining, or a failed save, cancels the whole
			// package.
			if (!this.SaveModifiedScenarios())
			{
				return;
			}
			string unsupportedLayers;
			list = this.BuildScenarioJobs(job, out unsupportedLayers);
			if (!this.ConfirmUnsupportedLayers(unsupportedLayers))
			{
				return;
			}
		}
		// The form is disabled before saving so no button can start a second package while
		// SaveWithScenarios runs, and enabled again before it closes (Mono doesn't close a
		// disabled form).
		base.Enabled = false;
		this.packager.SaveWithScenarios(job, list);
		base.Enabled = true;
		base.Close();
	}

	/// <summary>
	/// Walks the project's scenarios. The one whose input path matches the main project's input
	/// path (ignoring case and surrounding spaces) is copied onto mainJob rather than given its own
	/// job. Each other scenario with an existing input file gets its own job, and scenarios with
	/// missing inputs are dropped. When background layers are included, legacy jobs have their
	/// project titles collected one per line, so legacy scenarios A and B yield "A\r\nB".
	/// </summary>
	private List<ExportJob> BuildScenarioJobs(ExportJob mainJob, out string unsupportedLayers)
	{
		unsupportedLayers = null;
		List<ExportJob> list = new List<ExportJob>();
		for (int i = 0; i < this.formMain.CurrentProject.Scenarios.Count; i++)
		{
			ProjectScenario scenario = this.formMain.CurrentProject.Scenarios[i];
			if (AppHelpers.EqualsIgnoreCaseTrimmed(this.formMain.CurrentProject.InputFilePath, scenario.InputPath))
			{
				mainJob.scenario = new ProjectScenario(scenario);
			}
			else if (File.Exists(scenario.InputPath))
			{
				ExportJob scenarioJob = new ExportJob(scenario.ProjectFile, this.packager);
				scenarioJob.scenario = new ProjectScenario(scenario);
				scenarioJob.LoadLayerSources();
				if (this.packager.includeBgLayers && scenarioJob.IsLegacy)
				{
					if (unsupportedLayers == null)
					{
						unsupportedLayers = scenario.Project.FileTitle;
					}
					else
					{
						unsupportedLayers = unsupportedLayers + "\r\n" + scenario.Project.FileTitle;
					}
				}
				list.Add(scenarioJob);
			}
		}
		return list;
	}

	private bool SaveModifiedScenarios()
	{
		List<ProjectScenario> list = this.formMain.CurrentProject.GetModifiedScenarios();
		// True when nothing is modified. Otherwise No returns false, and Yes returns the result of
		// SaveScenarios.
		return list.Count == 0 || !(FormMessage.ShowTextWithKindCaption(string.Format(Localizer2.GetLocalizedString("10531"), list.Count) + "\r\n\r\n" + Localizer2.GetLocalizedString("10532"), this.Text, MessageButtons.YesNo, MessageBoxIcon.Question) != DlgResult.Yes) && this.formMain.CurrentProject.SaveScenarios(list, false);
	}

	private bool ConfirmGeodatabaseLayers()
	{
		string text = this.GetGeodatabaseLayerNames();
		return this.ConfirmUnsupportedLayers(text);
	}

	private bool ConfirmUnsupportedLayers(string message)
	{
		// No names means nothing to confirm, so packaging continues without a prompt.
		if (string.IsNullOrEmpty(message))
		{
			return true;
		}
		message = Localizer2.GetLocalizedString("9699") + "\r\n\r\n" + message;
		FormMessage formMessage = new FormMessage(message, Localizer2.GetLocalizedString("5586"), MessageButtons.YesNo, MessageBoxIcon.Asterisk);
		formMessage.SetYesText(Localizer2.GetLocalizedString("604"));
		formMessage.SetCancelText(this.btnCancel.Text, true);
		formMessage.ShowDialog();
		// The result is read from the static LastResult after the modal dialog closes. Only Yes
		// lets packaging go on.
		return FormMessage.LastResult == DlgResult.Yes;
	}

	/// <summary>
	/// Lists every geodatabase layer, or only the active ones when the visible-only box is both
	/// checked and enabled. Each name ends with a line break, so an empty result means there are no
	/// such layers.
	/// </summary>
	private string GetGeodatabaseLayerNames()
	{
		var stringBuilder = new System.Text.StringBuilder();
		for (int i = 0; i < this.formMain.MapViewer.Items.Count; i++)
		{
			TatukGIS.NDK.TGIS_Layer tgis_Layer = (TatukGIS.NDK.TGIS_Layer)this.formMain.MapViewer.Items.get_Items(i);
			if (VectorLayerExtensions.IsGeodatabaseLayer(tgis_Layer) && (!this.chkVisibleLayersOnly.Checked || !this.chkVisibleLayersOnly.Enabled || tgis_Layer.Active))
			{
				stringBuilder.AppendLine(tgis_Layer.Name);
			}
		}
		return stringBuilder.ToString();
	}

	/// <summary>
	/// Most flags require the box to be checked and enabled. Events, extents, pages, time series,
	/// IDF, notify and lock take Checked alone. A reason is stored only for a locked package and is
	/// nulled otherwise.
	/// </summary>
	private void ApplyOptions()
	{
		if (this.packager == null)
		{
			return;
		}
		this.packager.includeEvents = this.chkEvents.Checked;
		this.packager.includeExtents = this.chkExtents.Checked;
		this.packager.includePages = this.chkPages.Checked;
		this.packager.mapExtents = this.extents;
		this.packager.includeScenarios = (this.chkScenario.Enabled && this.chkScenario.Checked);
		this.packager.includeBgLayers = (this.chkOtherLayers.Checked && this.chkOtherLayers.Enabled);
		this.packager.visibleBgLayersOnly = (this.chkVisibleLayersOnly.Checked && this.chkVisibleLayersOnly.Enabled);
		this.packager.includeFiles = (this.chkOtherFiles.Checked && this.chkOtherFiles.Enabled);
		this.packager.includeResults = (this.chkResults.Checked && this.chkResults.Enabled);
		this.packager.includePoi = (this.chkPOI.Checked && this.chkPOI.Enabled);
		this.packager.includeTimeseries = this.chkTimeseries.Checked;
		this.packager.includeLookup = (this.chkLookup.Checked && this.chkLookup.Enabled);
		this.packager.notifyMe = this.chkNotifyMe.Checked;
		this.packager.includeIdf = this.chkIDF.Checked;
		this.packager.isLocked = this.chkLock.Checked;
		if (this.packager.isLocked)
		{
			this.packager.reasonText = this.txtReason.Text;
		}
		else
		{
			this.packager.reasonText = null;
		}
		// Runs again so the project name reflects the options just applied.
		this.packager.InitializeProjectName();
	}

	/// <summary>
	/// Checks run in this order, and the first failure returns false: empty path, missing parent
	/// folder, lock without a reason, declined overwrite, busy task queue. On success path is
	/// trimmed and ends in .pcz, so "C:\out\model " becomes "C:\out\model.pcz". A bare name with no
	/// folder fails the folder check because its directory name is empty.
	/// </summary>
	private bool ValidateTargetPath(out string path)
	{
		path = this.txtFile.Text;
		if (string.IsNullOrEmpty(path))
		{
			this.txtFile.Focus();
			FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("5041"), MessageBoxIcon.Hand);
			return false;
		}
		string directoryName = Path.GetDirectoryName(path);
		if (!Directory.Exists(directoryName))
		{
			this.txtFile.Focus();
			this.txtFile.SelectAll();
			FormMessage.ShowTextWithIcon(string.Format(Localizer2.GetLocalizedString("986"), directoryName), MessageBoxIcon.Hand);
			return false;
		}
		if (this.chkLock.Checked && string.IsNullOrEmpty(this.txtReason.Text))
		{
			this.txtReason.Focus();
			FormMessage.ShowTextWithIcon("Please enter a reason to lock the packaged project.", MessageBoxIcon.Hand);
			return false;
		}
		path = path.Trim();
		if (!path.EndsWith(".pcz", StringComparison.InvariantCultureIgnoreCase))
		{
			path += ".pcz";
		}
		if (File.Exists(path) && FormMessage.ShowTextWithKindAndIcon(FormVideoSetup.GetOverwritePrompt(path), MessageButtons.YesNo, MessageBoxIcon.Question) != DlgResult.Yes)
		{
			return false;
		}
		// A running task blocks packaging, and its queue window is brought forward instead.
		if (this.formMain.TaskQueue().IsBusy())
		{
			this.formMain.TaskQueue().Activate();
			return false;
		}
		return true;
	}

	protected override void Dispose(bool disposing)
	{
		if (disposing && this.components != null)
		{
			this.components.Dispose();
		}
		base.Dispose(disposing);
	}

	/// <summary>
	/// Designer layout. The constructor replaces most of these texts and clears AcceptButton.
	/// CancelButton lets Escape close the dialog, and the Load handler is attached here.
	/// </summary>
	private void InitializeComponent()
	{
		this.lblNotes = new Label();
		this.btnCancel = new NButton();
		this.btnPackage = new NButton();
		this.btnBrowse = new NButton();
		this.label2 = new Label();
		this.chkOtherFiles = new NCheckBox();
		this.chkOtherLayers = new NCheckBox();
		this.chkResults = new NCheckBox();
		this.chkPOI = new NCheckBox();
		this.chkTimeseries = new NCheckBox();
		this.picBox = new PictureBox();
		this.label1 = new Label();
		this.chkLookup = new NCheckBox();
		this.chkLock = new NCheckBox();
		this.lblReason = new Label();
		this.chkPages = new NCheckBox();
		this.chkEvents = new NCheckBox();
		this.chkExtents = new NCheckBox();
		this.lblInclude = new Label();
		this.txtReason = new CaptionTextBox();
		this.txtFile = new CaptionTextBox();
		this.chkIDF = new NCheckBox();
		this.chkNotifyMe = new NCheckBox();
		this.chkScenario = new NCheckBox();
		this.chkVisibleLayersOnly = new NCheckBox();
		((ISupportInitialize)this.picBox).BeginInit();
		base.SuspendLayout();
		this.lblNotes.AutoSize = true;
		this.lblNotes.Location = new Point(25, 69);
		this.lblNotes.Name = "lblNotes";
		this.lblNotes.Size = new Size(65, 13);
		this.lblNotes.TabIndex = 36;
		this.lblNotes.Text = "place holder";
		this.btnCancel.DialogResult = DialogResult.Cancel;
		this.btnCancel.Location = new Point(382, 589);
		this.btnCancel.Name = "btnCancel";
		this.btnCancel.Size = new Size(75, 23);
		this.btnCancel.TabIndex = 29;
		this.btnCancel.Text = "Cancel";
		this.btnCancel.Click += this.btnCancel_Click;
		this.btnPackage.Location = new Point(301, 589);
		this.btnPackage.Name = "btnPackage";
		this.btnPackage.Size = new Size(75, 23);
		this.btnPackage.TabIndex = 28;
		this.btnPackage.Text = "Package";
		this.btnPackage.Click += this.btnPackage_Click;
		this.btnBrowse.Location = new Point(364, 135);
		this.btnBrowse.Name = "btnBrowse";
		this.btnBrowse.Size = new Size(75, 23);
		this.btnBrowse.TabIndex = 1;
		this.btnBrowse.Text = "Browse...";
		this.btnBrowse.Click += this.btnBrowse_Click;
		this.label2.AutoSize = true;
		this.label2.Location = new Point(25, 123);
		this.label2.Name = "label2";
		this.label2.Size = new Size(133, 13);
		this.label2.TabIndex = 38;
		this.label2.Text = "Save packaged project to:";
		this.chkOtherFiles.ButtonProperties.BorderOffset = 2;
		this.chkOtherFiles.Location = new Point(47, 237);
		this.chkOtherFiles.Name = "chkOtherFiles";
		this.chkOtherFiles.Size = new Size(402, 17);
		this.chkOtherFiles.TabIndex = 4;
		this.chkOtherFiles.Text = "Include associated SWMM5 files in package (hotstart, rainfall files, etc.)";
		this.chkOtherLayers.ButtonProperties.BorderOffset = 2;
		this.chkOtherLayers.Location = new Point(47, 260);
		this.chkOtherLayers.Name = "chkOtherLayers";
		this.chkOtherLayers.Size = new Size(324, 17);
		this.chkOtherLayers.TabIndex = 5;
		this.chkOtherLayers.Text = "Include other non-SWMM5 layers in package";
		this.chkResults.ButtonProperties.BorderOffset = 2;
		this.chkResults.Location = new Point(47, 214);
		this.chkResults.Name = "chkResults";
		this.chkResults.Size = new Size(324, 17);
		this.chkResults.TabIndex = 3;
		this.chkResults.Text = "Include SWMM5 results in package (output and report files)";
		this.chkPOI.ButtonProperties.BorderOffset = 2;
		this.chkPOI.Location = new Point(47, 398);
		this.chkPOI.Name = "chkPOI";
		this.chkPOI.Size = new Size(324, 17);
		this.chkPOI.TabIndex = 15;
		this.chkPOI.Text = "Include documentation files in package";
		this.chkTimeseries.ButtonProperties.BorderOffset = 2;
		this.chkTimeseries.Location = new Point(47, 306);
		this.chkTimeseries.Name = "chkTimeseries";
		this.chkTimeseries.Size = new Size(324, 17);
		this.chkTimeseries.TabIndex = 10;
		this.chkTimeseries.Text = "Include time series files in package";
		this.picBox.Location = new Point(32, 12);
		this.picBox.Name = "picBox";
		this.picBox.Size = new Size(48, 48);
		this.picBox.TabIndex = 39;
		this.picBox.TabStop = false;
		this.label1.AutoSize = true;
		this.label1.BackColor = Color.Transparent;
		this.label1.Font = new Font("Microsoft Sans Serif", 9.75f, FontStyle.Regular, GraphicsUnit.Point, 0);
		this.label1.Location = new Point(86, 30);
		this.label1.Name = "label1";
		this.label1.Size = new Size(106, 16);
		this.label1.TabIndex = 41;
		this.label1.Text = "Package project";
		this.chkLookup.ButtonProperties.BorderOffset = 2;
		this.chkLookup.Location = new Point(47, 421);
		this.chkLookup.Name = "chkLookup";
		this.chkLookup.Size = new Size(152, 17);
		this.chkLookup.TabIndex = 16;
		this.chkLookup.Text = "Include look-up tables";
		this.chkLock.ButtonProperties.BorderOffset = 2;
		this.chkLock.Location = new Point(28, 494);
		this.chkLock.Name = "chkLock";
		this.chkLock.Size = new Size(104, 17);
		this.chkLock.TabIndex = 19;
		this.chkLock.Text = "Lock";
		this.lblReason.AutoSize = true;
		this.lblReason.Location = new Point(45, 515);
		this.lblReason.Name = "lblReason";
		this.lblReason.Size = new Size(47, 13);
		this.lblReason.TabIndex = 42;
		this.lblReason.Text = "Reason:";
		this.chkPages.ButtonProperties.BorderOffset = 2;
		this.chkPages.Location = new Point(47, 375);
		this.chkPages.Name = "chkPages";
		this.chkPages.Size = new Size(324, 17);
		this.chkPages.TabIndex = 13;
		this.chkPages.Text = "Print pages";
		this.chkEvents.ButtonProperties.BorderOffset = 2;
		this.chkEvents.Location = new Point(47, 329);
		this.chkEvents.Name = "chkEvents";
		this.chkEvents.Size = new Size(402, 17);
		this.chkEvents.TabIndex = 11;
		this.chkEvents.Text = "Events";
		this.chkExtents.ButtonProperties.BorderOffset = 2;
		this.chkExtents.Location = new Point(47, 352);
		this.chkExtents.Name = "chkExtents";
		this.chkExtents.Size = new Size(324, 17);
		this.chkExtents.TabIndex = 12;
		this.chkExtents.Text = "Map extents";
		this.lblInclude.AutoSize = true;
		this.lblInclude.Location = new Point(25, 169);
		this.lblInclude.Name = "lblInclude";
		this.lblInclude.Size = new Size(45, 13);
		this.lblInclude.TabIndex = 46;
		this.lblInclude.Text = "Include:";
		this.txtReason.Caption = null;
		this.txtReason.SetPasteFilterEnabled(false);
		this.txtReason.Location = new Point(48, 531);
		this.txtReason.Multiline = true;
		this.txtReason.Name = "txtReason";
		this.txtReason.Size = new Size(391, 50);
		this.txtReason.TabIndex = 20;
		this.txtFile.Caption = null;
		this.txtFile.SetPasteFilterEnabled(false);
		this.txtFile.Location = new Point(28, 138);
		this.txtFile.Name = "txtFile";
		this.txtFile.Size = new Size(330, 18);
		this.txtFile.TabIndex = 0;
		this.chkIDF.ButtonProperties.BorderOffset = 2;
		this.chkIDF.Location = new Point(47, 444);
		this.chkIDF.Name = "chkIDF";
		this.chkIDF.Size = new Size(152, 17);
		this.chkIDF.TabIndex = 17;
		this.chkIDF.Text = "Include IDF";
		this.chkNotifyMe.ButtonProperties.BorderOffset = 2;
		this.chkNotifyMe.Location = new Point(28, 471);
		this.chkNotifyMe.Name = "chkNotifyMe";
		this.chkNotifyMe.Size = new Size(104, 17);
		this.chkNotifyMe.TabIndex = 18;
		this.chkNotifyMe.Text = "Notify me";
		this.chkScenario.ButtonProperties.BorderOffset = 2;
		this.chkScenario.Location = new Point(47, 191);
		this.chkScenario.Name = "chkScenario";
		this.chkScenario.Size = new Size(152, 17);
		this.chkScenario.TabIndex = 2;
		this.chkScenario.Text = "Scenarios";
		this.chkVisibleLayersOnly.ButtonProperties.BorderOffset = 2;
		this.chkVisibleLayersOnly.Location = new Point(66, 283);
		this.chkVisibleLayersOnly.Name = "chkVisibleLayersOnly";
		this.chkVisibleLayersOnly.Size = new Size(324, 17);
		this.chkVisibleLayersOnly.TabIndex = 8;
		this.chkVisibleLayersOnly.Text = "Visible layer only";
		base.AcceptButton = this.btnPackage;
		base.AutoScaleDimensions = new SizeF(6f, 13f);
		base.AutoScaleMode = AutoScaleMode.Font;
		base.CancelButton = this.btnCancel;
		base.ClientSize = new Size(469, 626);
		base.Controls.Add(this.chkVisibleLayersOnly);
		base.Controls.Add(this.chkScenario);
		base.Controls.Add(this.chkNotifyMe);
		base.Controls.Add(this.chkIDF);
		base.Controls.Add(this.lblInclude);
		base.Controls.Add(this.chkPages);
		base.Controls.Add(this.chkEvents);
		base.Controls.Add(this.chkExtents);
		base.Controls.Add(this.lblReason);
		base.Controls.Add(this.txtReason);
		base.Controls.Add(this.chkLock);
		base.Controls.Add(this.chkLookup);
		base.Controls.Add(this.label1);
		base.Controls.Add(this.picBox);
		base.Controls.Add(this.chkTimeseries);
		base.Controls.Add(this.chkPOI);
		base.Controls.Add(this.chkResults);
		base.Controls.Add(this.chkOtherFiles);
		base.Controls.Add(this.chkOtherLayers);
		base.Controls.Add(this.txtFile);
		base.Controls.Add(this.btnBrowse);
		base.Controls.Add(this.label2);
		base.Controls.Add(this.lblNotes);
		base.Controls.Add(this.btnCancel);
		base.Controls.Add(this.btnPackage);
		base.Name = "FormPackageProject";
		this.Text = "Package Project";
		base.Load += this.FormPackageProject_Load;
		((ISupportInitialize)this.picBox).EndInit();
		base.ResumeLayout(false);
		base.PerformLayout();
	}

	/// <summary>
	/// Visible-only depends on including background layers, so it is enabled only while that box is
	/// checked.
	/// </summary>
	private void chkOtherLayers_CheckedChanged(object sender, EventArgs e)
	{
		this.chkVisibleLayersOnly.Enabled = this.chkOtherLayers.Checked;
	}

	private FormMain formMain;

	/// <summary>
	/// Set in Shown and passed to the packager by ApplyOptions.
	/// </summary>
	private List<ExtentThumbnail> extents;

	/// <summary>
	/// Created by btnPackage_Click; ApplyOptions does nothing while it is null.
	/// </summary>
	private ProjectPackager packager;

	/// <summary>
	/// Packageable map layers, and the active subset of them, counted by CountPackageableLayers for
	/// the layer caption.
	/// </summary>
	private int layerCount;

	private int visibleLayerCount;

	/// <summary>
	/// The localized layer caption without its count suffix.
	/// </summary>
	private string otherLayersText;

	private IContainer components;

	private Label lblNotes;

	private NButton btnCancel;

	private NButton btnPackage;

	private CaptionTextBox txtFile;

	private NButton btnBrowse;

	private Label label2;

	private NCheckBox chkOtherFiles;

	private NCheckBox chkOtherLayers;

	private NCheckBox chkResults;

	private NCheckBox chkPOI;

	private NCheckBox chkTimeseries;

	private PictureBox picBox;

	private Label label1;

	private NCheckBox chkLookup;

	private NCheckBox chkLock;

	private CaptionTextBox txtReason;

	private Label lblReason;

	private NCheckBox chkPages;

	private NCheckBox chkEvents;

	private NCheckBox chkExtents;

	private Label lblInclude;

	private NCheckBox chkIDF;

	private NCheckBox chkNotifyMe;

	private NCheckBox chkScenario;

	private NCheckBox chkVisibleLayersOnly;
}
