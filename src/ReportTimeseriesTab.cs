/*
 * Settings tab for a report's time-series export: the export type, which saved graphs to include,
 * and the SQL destination mode. Show copies the report's values into the controls, Hide writes
 * them back, and IsVisible validates the choice. Combo index 5 is the SQL type, which enables the
 * SQL group and requires a working connection. The report is set only in Show, so the button
 * handlers check for it and Hide and IsVisible expect Show to have run.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Nevron.UI.WinForm.Controls;
using PCSWMM;
using PCSWMM.Enums;
using PCSWMM.Properties;
using PCSWMM.Timeseries;

public class ReportTimeseriesTab : UserControl, IReportHost
{
	public int GetTabId()
	{
		return this.tabId;
	}

	private void SetTabId(int tabId)
	{
		this.tabId = tabId;
	}

	public string GetTitle()
	{
		return this.title;
	}

	private void SetTitle(string title)
	{
		this.title = title;
	}

	/// <summary>
	/// In design mode, localisation, event wiring and the export list are skipped, but the hidden
	/// label is still created.
	/// </summary>
	public ReportTimeseriesTab(int tabId, string title)
	{
		this.SetTitle(title);
		this.SetTabId(tabId);
		this.InitializeComponent();
		this.formMain = AppContext.MainForm;
		if (!base.DesignMode)
		{
			this.ApplyLocalizedText();
			this.HookEvents();
			this.LoadExportTypes();
			this.picTS.BackColor = Color.Transparent;
			this.picTS.BackgroundImage = Resources._32_Graph;
			this.picTS.BackgroundImageLayout = ImageLayout.Center;
			this.lstTimeseries.ShowFocusRect = false;
			this.optReplace.Checked = true;
			AppHelpers.ResizeCheckAndRadioButtons(this);
			AppHelpers.ResizeCheckAndRadioButtons(this.grpTSSQL);
		}
		// This label is shown centred over the list when there are no saved graphs to offer.
		this.timeLabel = ReportGraphTab.CreateHiddenLabel(lstTimeseries);
	}

	private void ApplyLocalizedText()
	{
		optReplace.Text = Localizer2.GetLocalizedString("1062");
		optAppend.Text = Localizer2.GetLocalizedString("6136");
		optClearAll.Text = Localizer2.GetLocalizedString("6137");
		lblTimeseries.Text = Localizer2.GetLocalizedString("6138");
		btnBrowseSQL.Text = Localizer2.GetLocalizedString("19");
		btnOpenSQL.Text = Localizer2.GetLocalizedString("5156");
		chkAllTimeseries.Text = Localizer2.GetLocalizedString("13");
		this.lblTSList.Text = Localizer2.GetLocalizedString("10036") + AppConstants.ColonSeparator();
		this.lblTSDest.Text = Localizer2.GetLocalizedString("6140") + AppConstants.ColonSeparator();
	}

	private void HookEvents()
	{
		this.cmbTimeseriesType.SelectedIndexChanged(new EventHandler(this.cmbTimeseriesType_SelectedIndexChanged));
		this.btnBrowseSQL.Click += new EventHandler(this.btnBrowseSQL_Click);
		this.btnOpenSQL.Click += new EventHandler(this.btnOpenSQL_Click);
		this.chkAllTimeseries.CheckedChanged += new EventHandler(this.chkAllTimeseries_CheckedChanged);
	}

	/// <summary>
	/// Opens the SQL setup dialog on the report's ScriptLink; after OK it loads the time series
	/// into a new file type and, only if loading succeeds, adds that file and refreshes the graph
	/// and project panel. The result is read before the dialog is disposed.
	/// </summary>
	private void btnOpenSQL_Click(object sender, EventArgs e)
	{
		try
		{
			if (this.report == null)
			{
				return;
			}
			FormOpenSQL formOpenSQL = new FormOpenSQL(LocationPaths.LocationSlot37)
			{
				currentLink = this.report.ScriptLink
			};
			DialogResult dialogResult = formOpenSQL.ShowDialog();
			formOpenSQL.Dispose();
			if (dialogResult == DialogResult.OK)
			{
				TimeseriesSqlLoader loader = new TimeseriesSqlLoader(this.formMain, true);
				FileType fileType = FileType.Create(null);
				if (loader.LoadTimeseries(this.report.ScriptLink, fileType))
				{
					this.formMain.GetContext().AddFile(fileType);
					this.formMain.Graph.RefreshGraph(true);
					this.formMain.ProjectPanel.RefreshItems();
				}
			}
		}
		catch (Exception ex)
		{
			AppHelpers.ShowErrorDialog(ex, null);
		}
	}

	/// <summary>
	/// Uses the same folder-history slot as the setup dialog, and creates ScriptLink on first use
	/// before loading the chosen file into it.
	/// </summary>
	private void btnBrowseSQL_Click(object sender, EventArgs e)
	{
		if (this.report == null)
		{
			return;
		}
		OpenFileDialog openFileDialog = new OpenFileDialog();
		try
		{
			string filter = Localizer2.GetLocalizedString("256");
			openFileDialog.Filter = filter;
			openFileDialog.InitialDirectory = this.formMain.GetFolderHistory().GetLastFolder(LocationPaths.LocationSlot37);
			openFileDialog.CheckFileExists = true;
			openFileDialog.Title = this.btnOpenSQL.Text;
			if (openFileDialog.ShowDialog() == DialogResult.OK)
			{
				this.formMain.GetFolderHistory().SetLastFolder(LocationPaths.LocationSlot37, Path.GetDirectoryName(openFileDialog.FileName));
				if (this.report.ScriptLink == null)
				{
					this.report.ScriptLink = new TimeseriesLink();
				}
				this.report.ScriptLink.LoadFromFile(openFileDialog.FileName);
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

	private void chkAllTimeseries_CheckedChanged(object sender, EventArgs e)
	{
		// Set while LoadSavedGraphs changes the box in code, so restoring its state does not check
		// or uncheck every list item.
		if (suppressCheckAll)
		{
			return;
		}
		ListBoxExtensions.SetAllChecked(this.lstTimeseries, this.chkAllTimeseries.Checked);
	}

	private void cmbTimeseriesType_SelectedIndexChanged(object sender, EventArgs e)
	{
		// Index 5 is the SQL export type; disabling the group also disables its buttons and radio
		// options.
		this.grpTSSQL.Enabled = (this.cmbTimeseriesType.SelectedIndex() == 5);
	}

	/// <summary>
	/// The report must be stored before LoadSavedGraphs, which reads its PendingNames; PendingCount
	/// is used as the combo index, and any mode other than Append or ClearAll shows Replace.
	/// </summary>
	public void Show(ReportItem report, FormReporting reportingForm = null)
	{
		this.report = report;
		this.reportingForm = reportingForm;
		this.cmbTimeseriesType.SelectedIndex(report.PendingCount);
		this.LoadSavedGraphs();
		if (report.ExportMode == ExportOption.Append)
		{
			this.optAppend.Checked = true;
			return;
		}
		if (report.ExportMode == ExportOption.ClearAll)
		{
			this.optClearAll.Checked = true;
			return;
		}
		this.optReplace.Checked = true;
	}

	/// <summary>
	/// Hides Control.Hide. It rebuilds PendingNames from the checked items in list order and checks
	/// the options in the order ClearAll, Append, then Replace.
	/// </summary>
	public new void Hide()
	{
		this.report.PendingCount = this.cmbTimeseriesType.SelectedIndex();
		this.report.PendingNames.Clear();
		for (int i = 0; i < this.lstTimeseries.Items.Count; i++)
		{
			if (this.lstTimeseries.Items[i].Checked)
			{
				this.report.PendingNames.Add(this.lstTimeseries.Items[i].Text);
			}
		}
		if (this.optClearAll.Checked)
		{
			this.report.ExportMode = ExportOption.ClearAll;
			return;
		}
		if (this.optAppend.Checked)
		{
			this.report.ExportMode = ExportOption.Append;
			return;
		}
		this.report.ExportMode = ExportOption.Replace;
	}

	/// <summary>
	/// The constructor selects the first entry; Show later replaces that selection with the
	/// report's stored index.
	/// </summary>
	private void LoadExportTypes()
	{
		string[] array = TsExportOptions.GetExportColumnNames();
		this.cmbTimeseriesType.items.Clear();
		this.cmbTimeseriesType.items.AddRange(array);
		this.cmbTimeseriesType.SelectedIndex(0);
	}

	/// <summary>
	/// Lists only favorites whose Stage is ProcessStage.Value0 and checks those named in
	/// PendingNames. Pending names with no matching favorite are not shown, so the next Hide drops
	/// them.
	/// </summary>
	private void LoadSavedGraphs()
	{
		int num = 0;
		this.lstTimeseries.Items.Clear();
		foreach (GraphFavorite favorite in this.formMain.GetFavorites().Values)
		{
			if (favorite.Stage == ProcessStage.Value0)
			{
				this.lstTimeseries.Items.Add(favorite.Name);
				for (int i = 0; i < this.report.PendingNames.Count; i++)
				{
					if (!(favorite.Name != this.report.PendingNames[i]))
					{
						this.lstTimeseries.Items[this.lstTimeseries.Items.Count - 1].Checked = true;
						num++;
						break;
					}
				}
			}
		}
		this.suppressCheckAll = true;
		// Select all is checked only when every listed item is checked and there is at least one:
		// 3 of 3 checks it, while an empty list leaves it unchecked.
		this.chkAllTimeseries.Checked = (num == this.lstTimeseries.Items.Count && num > 0);
		this.suppressCheckAll = false;
		if (this.lstTimeseries.Items.Count == 0)
		{
			ReportGraphTab.ShowCenteredLabel(this.lstTimeseries, this.timeLabel, Localizer2.GetLocalizedString("10037"));
		}
	}

	/// <summary>
	/// For the SQL type, it fails without a message when there is no link or OpenConnection returns
	/// null. A negative index reports through reportingForm, so that path needs Show to have
	/// received a form.
	/// </summary>
	public bool IsVisible()
	{
		if (this.cmbTimeseriesType.SelectedIndex() == 5)
		{
			if (this.report.ScriptLink == null || this.report.ScriptLink.OpenConnection() == null)
			{
				return false;
			}
		}
		else if (this.cmbTimeseriesType.SelectedIndex() < 0)
		{
			this.reportingForm.ShowValidationError(Localizer2.GetLocalizedString("6165"), this.GetTabId(), this.cmbTimeseriesType);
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
	/// The three radio options and both SQL buttons are placed inside grpTSSQL, so the SQL-type
	/// toggle enables or disables all of them together.
	/// </summary>
	private void InitializeComponent()
	{
		this.picTS = new PictureBox();
		this.lblTSList = new Label();
		this.lblTimeseries = new Label();
		this.lblTSDest = new Label();
		this.chkAllTimeseries = new NCheckBox();
		this.grpTSSQL = new NGroupBox();
		this.btnOpenSQL = new NButton();
		this.optReplace = new NRadioButton();
		this.btnBrowseSQL = new NButton();
		this.optAppend = new NRadioButton();
		this.optClearAll = new NRadioButton();
		this.lstTimeseries = new ThemedListBox();
		this.cmbTimeseriesType = new ItemGridControl();
		((ISupportInitialize)this.picTS).BeginInit();
		this.grpTSSQL.SuspendLayout();
		base.SuspendLayout();
		this.picTS.Location = new Point(18, 12);
		this.picTS.Name = "picTS";
		this.picTS.Size = new Size(32, 32);
		this.picTS.TabIndex = 53;
		this.picTS.TabStop = false;
		this.lblTSList.AutoSize = true;
		this.lblTSList.BackColor = Color.Transparent;
		this.lblTSList.Location = new Point(14, 164);
		this.lblTSList.Name = "lblTSList";
		this.lblTSList.Size = new Size(110, 13);
		this.lblTSList.TabIndex = 55;
		this.lblTSList.Text = "Choose saved graphs";
		this.lblTimeseries.AutoSize = true;
		this.lblTimeseries.BackColor = Color.Transparent;
		this.lblTimeseries.Font = new Font("Microsoft Sans Serif", 9.75f, FontStyle.Regular, GraphicsUnit.Point, 0);
		this.lblTimeseries.Location = new Point(56, 20);
		this.lblTimeseries.Name = "lblTimeseries";
		this.lblTimeseries.Size = new Size(196, 16);
		this.lblTimeseries.TabIndex = 52;
		this.lblTimeseries.Text = "Options for reporting time series";
		this.lblTSDest.AutoSize = true;
		this.lblTSDest.BackColor = Color.Transparent;
		this.lblTSDest.Location = new Point(14, 53);
		this.lblTSDest.Name = "lblTSDest";
		this.lblTSDest.Size = new Size(60, 13);
		this.lblTSDest.TabIndex = 54;
		this.lblTSDest.Text = "Destination";
		this.chkAllTimeseries.ButtonProperties.BorderOffset = 2;
		this.chkAllTimeseries.Location = new Point(16, 533);
		this.chkAllTimeseries.Name = "chkAllTimeseries";
		this.chkAllTimeseries.Size = new Size(203, 17);
		this.chkAllTimeseries.TabIndex = 9;
		this.chkAllTimeseries.Text = "Select all";
		this.grpTSSQL.BackColor = Color.Transparent;
		this.grpTSSQL.Controls.Add(this.btnOpenSQL);
		this.grpTSSQL.Controls.Add(this.optReplace);
		this.grpTSSQL.Controls.Add(this.btnBrowseSQL);
		this.grpTSSQL.Controls.Add(this.optAppend);
		this.grpTSSQL.Controls.Add(this.optClearAll);
		this.grpTSSQL.Location = new Point(324, 53);
		this.grpTSSQL.Name = "grpTSSQL";
		this.grpTSSQL.Size = new Size(287, 108);
		this.grpTSSQL.Style = GroupBoxStyle.Flat;
		this.grpTSSQL.TabIndex = 2;
		this.grpTSSQL.TabStop = false;
		this.grpTSSQL.Text = "SQL:";
		this.btnOpenSQL.Location = new Point(191, 56);
		this.btnOpenSQL.Name = "btnOpenSQL";
		this.btnOpenSQL.Size = new Size(75, 23);
		this.btnOpenSQL.TabIndex = 7;
		this.btnOpenSQL.Text = "Setup...";
		this.btnOpenSQL.UseVisualStyleBackColor = false;
		this.optReplace.ButtonProperties.BorderOffset = 2;
		this.optReplace.Location = new Point(20, 72);
		this.optReplace.Name = "optReplace";
		this.optReplace.Size = new Size(104, 17);
		this.optReplace.TabIndex = 5;
		this.optReplace.Text = "Replace";
		this.btnBrowseSQL.Location = new Point(191, 27);
		this.btnBrowseSQL.Name = "btnBrowseSQL";
		this.btnBrowseSQL.Size = new Size(75, 23);
		this.btnBrowseSQL.TabIndex = 6;
		this.btnBrowseSQL.Text = "Browse...";
		this.btnBrowseSQL.UseVisualStyleBackColor = false;
		this.optAppend.ButtonProperties.BorderOffset = 2;
		this.optAppend.Location = new Point(20, 49);
		this.optAppend.Name = "optAppend";
		this.optAppend.Size = new Size(104, 17);
		this.optAppend.TabIndex = 4;
		this.optAppend.Text = "Append table";
		this.optClearAll.ButtonProperties.BorderOffset = 2;
		this.optClearAll.Location = new Point(20, 26);
		this.optClearAll.Name = "optClearAll";
		this.optClearAll.Size = new Size(104, 17);
		this.optClearAll.TabIndex = 3;
		this.optClearAll.Text = "Clear table";
		this.lstTimeseries.CheckBoxDataMember = "";
		this.lstTimeseries.CheckBoxes = true;
		this.lstTimeseries.IntegralHeight = false;
		this.lstTimeseries.Location = new Point(18, 182);
		this.lstTimeseries.Name = "lstTimeseries";
		this.lstTimeseries.ShowFocusRect = true;
		this.lstTimeseries.Size = new Size(593, 345);
		this.lstTimeseries.TabIndex = 8;
		this.cmbTimeseriesType.Location = new Point(18, 71);
		this.cmbTimeseriesType.Name = "cmbTimeseriesType";
		this.cmbTimeseriesType.Size = new Size(288, 21);
		this.cmbTimeseriesType.TabIndex = 1;
		base.AutoScaleDimensions = new SizeF(6f, 13f);
		base.AutoScaleMode = AutoScaleMode.Font;
		base.Controls.Add(this.picTS);
		base.Controls.Add(this.lblTSList);
		base.Controls.Add(this.lblTimeseries);
		base.Controls.Add(this.lblTSDest);
		base.Controls.Add(this.chkAllTimeseries);
		base.Controls.Add(this.grpTSSQL);
		base.Controls.Add(this.lstTimeseries);
		base.Controls.Add(this.cmbTimeseriesType);
		base.Name = "ReportTimeseriesTab";
		base.Size = new Size(631, 558);
		((ISupportInitialize)this.picTS).EndInit();
		this.grpTSSQL.ResumeLayout(false);
		base.ResumeLayout(false);
		base.PerformLayout();
	}

	/// <summary>
	/// Exposes the control's own Parent through IReportHost.
	/// </summary>
	System.Windows.Forms.Control IReportHost.Parent
	{
		get
		{
			return this.Parent;
		}
	}

	private int tabId;

	private string title;

	private ReportItem report;

	private FormReporting reportingForm;

	private FormMain formMain;

	private bool suppressCheckAll;

	private Label timeLabel;

	private IContainer components;

	private PictureBox picTS;

	private Label lblTSList;

	private Label lblTimeseries;

	private Label lblTSDest;

	private NCheckBox chkAllTimeseries;

	private NGroupBox grpTSSQL;

	private NButton btnOpenSQL;

	private NRadioButton optReplace;

	private NButton btnBrowseSQL;

	private NRadioButton optAppend;

	private NRadioButton optClearAll;

	private ThemedListBox lstTimeseries;

	private ItemGridControl cmbTimeseriesType;
}
