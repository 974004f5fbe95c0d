/*
 * Runs radar rainfall processing over several stored events in one pass, one event after another.
 * The Run button validates the choices, then starts a BackgroundWorker whose work is marshalled
 * straight back onto the UI thread. For each checked event, the shared radar manager's start and
 * end dates are pointed at that event. Its table is loaded, and the rainfall series are either
 * rebuilt (optionally saved and given statistics layers) or the source is reprocessed. The
 * original dates are restored afterwards, and the run's log is passed to the main window.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.IO;
using System.Text;
using System.Windows.Forms;
using PCSWMM;
using PCSWMM.Utility;
using TatukGIS.NDK;

/// <summary>
/// Dialog that owns the batch settings. Its time-series method and time step survive between
/// openings through static fields written in FormClosing.
/// </summary>
public class FormBatchRun : Form
{
	/// <summary>
	/// Localizes every caption, then lines the time-step box and "minutes" label up behind the
	/// check box. For example, if chkFixStep ends at x=195, txtTimeStep moves to 201, and with its
	/// 72-pixel width lblMins moves to 279.
	/// </summary>
	public FormBatchRun(FormMain mainForm)
	{
		this.Owner = mainForm;
		this.formMain = mainForm;
		this.InitializeComponent();
		this.label2.Text = Localizer2.GetLocalizedString("5104") + AppConstants.ColonSeparator();
		this.btnRun.Text = Localizer2.GetLocalizedString("7300");
		this.btnClose.Text = Localizer2.GetLocalizedString("168");
		this.optDisplayLast.Text = Localizer2.GetLocalizedString("7301");
		this.optCreateTS.Text = Localizer2.GetLocalizedString("7302");
		this.label1.Text = Localizer2.GetLocalizedString("7303");
		this.chkSave.Text = Localizer2.GetLocalizedString("7304");
		this.optSubcatch.Text = Localizer2.GetLocalizedString("7305");
		this.optRaingage.Text = Localizer2.GetLocalizedString("7306");
		this.optSaveAsVO2.Text = Localizer2.GetLocalizedString("7307");
		this.optSaveAsTS.Text = Localizer2.GetLocalizedString("7308");
		this.btnBrowse.Text = Localizer2.GetLocalizedString("178");
		this.label3.Text = (this.lblStatistics.Text = Localizer2.GetLocalizedString("4982") + AppConstants.ColonSeparator());
		this.chkCal.Text = Localizer2.GetLocalizedString("7309");
		this.btnBrowseStatistics.Text = Localizer2.GetLocalizedString("178");
		this.btnSelectAll.Text = Localizer2.GetLocalizedString("13");
		this.btnClearAll.Text = Localizer2.GetLocalizedString("36");
		this.lblStatus.Text = Localizer2.GetLocalizedString("239");
		this.Text = Localizer2.GetLocalizedString("7310");
		this.chkUseRealtimeTS.Text = Localizer2.GetLocalizedString("7398");
		FormMain.ApplyButtonTheme(this);
		this.lblStatus.Text = null;
		this.optFollowing.Text = Localizer2.GetLocalizedString("858");
		this.optPreceding.Text = Localizer2.GetLocalizedString("7412");
		this.lblGraphMethod.Text = Localizer2.GetLocalizedString("7413");
		this.chkFixStep.Text = Localizer2.GetLocalizedString("4618");
		this.lblMins.Text = Localizer2.GetLocalizedString("4291");
		AppHelpers.ResizeCheckAndRadioButtons(this.pnlGraph);
		int num = this.chkFixStep.Bounds.Right + 6;
		this.txtTimeStep.Location = new Point(num, this.txtTimeStep.Location.Y);
		num = num + this.txtTimeStep.Width + 6;
		this.lblMins.Location = new Point(num, this.lblMins.Location.Y);
		// Restores the settings saved by the last FormClosing. The static defaults apply on the
		// first opening.
		if (FormBatchRun.useFollowingValues)
		{
			this.optFollowing.Checked = true;
		}
		else
		{
			this.optPreceding.Checked = true;
		}
		this.chkFixStep.Checked = FormBatchRun.useFixedStep;
		this.txtTimeStep.Text = FormBatchRun.timeStepText;
		// Wired here rather than in InitializeComponent, so toggling chkCal re-evaluates the
		// statistics location controls.
		this.chkCal.CheckedChanged += new EventHandler(this.chkCal_CheckedChanged);
		// Widens Select all when its localized text plus 8 pixels does not fit, and pushes Clear
		// all 6 pixels to its right so the two do not overlap.
		num = AppHelpers.MeasureTextWidth(this.btnSelectAll.Text, this.btnSelectAll.Font) + 8;
		if (num > this.btnSelectAll.Width)
		{
			this.btnSelectAll.Width = num;
			num = num + this.btnSelectAll.Location.X + 6;
			this.btnClearAll.Location = new Point(num, this.btnClearAll.Location.Y);
		}
	}

	/// <summary>
	/// Lists one entry per radar event by file name. ApplyDefaults later maps each checked entry's
	/// text back to its event through FindEvent.
	/// </summary>
	private void FormBatchRun_Load(object sender, EventArgs e)
	{
		Nevron.UI.WinForm.Controls.NUIManager.ApplyPalette(this);
		this.BackColor = Nevron.UI.WinForm.Controls.NUIManager.Palette.Control;
		AppHelpers.ResizeCheckAndRadioButtons(this.pnlMain);
		AppHelpers.ResizeCheckAndRadioButtons(this.pnlSave);
		AppHelpers.ResizeCheckAndRadioButtons(this.pnlStatistics);
		AppHelpers.ResizeCheckAndRadioButtons(this.pnlTS);
		for (int num = 0; num < this.formMain.radarDataManager.Events.Count; num++)
		{
			this.lstEvents.Items.Add(this.formMain.radarDataManager.Events[num].FileName);
		}
	}

	/// <summary>
	/// The statistics location is editable only while chkCal is both enabled and checked. In
	/// WinForms, Enabled reads false while a parent panel is disabled, so a disabled pnlStatistics
	/// also disables these controls.
	/// </summary>
	private void chkCal_CheckedChanged(object sender, EventArgs e)
	{
		this.txtStatisticsLocation.Enabled = (this.btnBrowseStatistics.Enabled = (this.chkCal.Enabled && this.chkCal.Checked));
		this.lblStatistics.Enabled = (this.chkCal.Enabled && this.chkCal.Checked);
	}

	private void optCreateTS_CheckedChanged(object sender, EventArgs e)
	{
		this.pnlTS.Enabled = this.optCreateTS.Checked;
	}

	private void btnClose_Click(object sender, EventArgs e)
	{
		base.Close();
	}

	private void btnBrowse_Click(object sender, EventArgs e)
	{
		// Remembers the chosen folder in slot 30 of the main form's location paths, so the next
		// browse starts there.
		if (this.formMain.GetPOIStore().SelectFile(null, this.txtLocation, this.formMain.locationPaths.GetPath(30), this, null))
		{
			this.formMain.locationPaths.SetPath(30, this.txtLocation.Text);
		}
	}

	private void btnSelectAll_Click(object sender, EventArgs e)
	{
		for (int num = 0; num < this.lstEvents.Items.Count; num++)
		{
			this.lstEvents.Items[num].Checked = true;
		}
	}

	private void btnClearAll_Click(object sender, EventArgs e)
	{
		for (int num = 0; num < this.lstEvents.Items.Count; num++)
		{
			this.lstEvents.Items[num].Checked = false;
		}
	}

	/// <summary>
	/// Checks every precondition of a run and shows the first failure as a message. The checks also
	/// set sourceIndex and, when time series are created, targetLayer; ApplyDefaults relies on
	/// both. An index outside 0..5, such as 6 or -1, falls through to message 7311 and returns
	/// false.
	/// </summary>
	private bool ValidateInput()
	{
		bool flag = false;
		this.sourceIndex = this.formMain.radarDataManager.GetSourceIndex();
		if (this.sourceIndex < 6 && this.sourceIndex >= 0)
		{
			for (int num = 0; num < this.lstEvents.Items.Count; num++)
			{
				if (this.lstEvents.Items[num].Checked)
				{
					flag = true;
					break;
				}
			}
			// At least one event must be checked, otherwise the batch would do nothing.
			if (!flag)
			{
				FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("7312"), MessageBoxIcon.Hand);
				return false;
			}
			// Reprocessing skips all layer and folder checks below, so targetLayer is left as it
			// was.
			if (this.optCreateTS.Checked)
			{
				string text;
				string text2;
				// The subcatchment option works on the layer named by RainfallLayerName, and the
				// rain gauge option works on LayerName2. text2 is only the localized kind name
				// used in messages.
				if (this.optSubcatch.Checked)
				{
					text = this.formMain.radarDataManager.RainfallLayerName;
					text2 = Localizer2.GetLocalizedString("7313");
				}
				else
				{
					text = this.formMain.radarDataManager.LayerName2;
					text2 = Localizer2.GetLocalizedString("7314");
				}
				if (string.IsNullOrEmpty(text))
				{
					FormMessage.ShowTextWithIcon(string.Format(Localizer2.GetLocalizedString("7315"), text2), MessageBoxIcon.Hand);
					return false;
				}
				TGIS_Layer tgis_Layer = VectorLayerExtensions.FindLayerByName(this.formMain.tgis_ViewerWnd_0, text);
				if (tgis_Layer == null)
				{
					FormMessage.ShowTextWithIcon(string.Format(Localizer2.GetLocalizedString("7316"), text2, text) + string.Format(Localizer2.GetLocalizedString("7315"), text2), MessageBoxIcon.Hand);
					return false;
				}
				// Only vector layers can carry the rainfall series, so a pixel layer with the
				// chosen name is rejected before the cast below.
				if (tgis_Layer is TGIS_LayerPixel)
				{
					FormMessage.ShowTextWithIcon(string.Format(Localizer2.GetLocalizedString("7317"), text2, text) + string.Format(Localizer2.GetLocalizedString("7315"), text2), MessageBoxIcon.Hand);
					return false;
				}
				this.targetLayer = (TGIS_LayerVector)tgis_Layer;
				// chkSave.Enabled is false whenever its enclosing pnlTS is disabled, so an
				// unreachable check box is ignored even if it is checked.
				if (this.chkSave.Enabled && this.chkSave.Checked)
				{
					if (string.IsNullOrEmpty(this.txtLocation.Text))
					{
						FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("7318"), MessageBoxIcon.Hand);
						this.txtLocation.Focus();
						return false;
					}
					if (!Directory.Exists(this.txtLocation.Text))
					{
						FormMessage.ShowTextWithIcon(string.Format(Localizer2.GetLocalizedString("602"), this.txtLocation.Text), MessageBoxIcon.Hand);
						this.txtLocation.SelectAll();
						this.txtLocation.Focus();
						return false;
					}
				}
				// The time step is validated only when fixed-step interpolation is on. Otherwise
				// btnRun_Click passes 0.
				if (this.chkFixStep.Checked && !FormOptions.IsValidTimeStep(this.txtTimeStep, true))
				{
					return false;
				}
				if (this.optSubcatch.Checked && this.chkCal.Checked)
				{
					if (string.IsNullOrEmpty(this.txtStatisticsLocation.Text))
					{
						FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("7319"), MessageBoxIcon.Hand);
						this.txtStatisticsLocation.Focus();
						return false;
					}
					if (!Directory.Exists(this.txtStatisticsLocation.Text))
					{
						FormMessage.ShowTextWithIcon(string.Format(Localizer2.GetLocalizedString("602"), this.txtStatisticsLocation.Text), MessageBoxIcon.Hand);
						this.txtStatisticsLocation.SelectAll();
						this.txtStatisticsLocation.Focus();
						return false;
					}
					// Statistics need rainfall fields on the target layer. A false result stops
					// the run, with any message left to EnsureRainfallFields.
					if (!this.formMain.radarDataManager.EnsureRainfallFields(this.targetLayer))
					{
						return false;
					}
				}
			}
			return true;
		}
		FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("7311"), MessageBoxIcon.Hand);
		return false;
	}

	/// <summary>
	/// Performs the whole batch on the UI thread, reached through RunBatch. It snapshots the
	/// manager's dates into locals and into batchStartDate/batchEndDate so the completion handler
	/// can restore them if an exception escapes. Events that FindEvent cannot resolve, or whose
	/// LoadTable returns null, are skipped without a log line.
	/// </summary>
	private void ApplyDefaults(int timeStep)
	{
		List<string> list = new List<string>();
		RadarDataManager.ImportedSeries batchEvent;
		string text;
		// text is a status format with the event name, its 1-based position and the total; the
		// third of five events shows 3 and 5.
		if (this.optCreateTS.Checked)
		{
			text = Localizer2.GetLocalizedString("7320");
		}
		else
		{
			text = Localizer2.GetLocalizedString("7321");
		}
		// Cleared per run, so a cancel from an earlier run does not stop this one.
		this.cancelRequested = false;
		this.log = new StringBuilder();
		DateTime savedStart = this.batchStartDate = this.formMain.radarDataManager.StartDate;
		DateTime savedEnd = this.batchEndDate = this.formMain.radarDataManager.EndDate;
		// Names are collected first, so later changes to the list's check marks during DoEvents do
		// not change which events run.
		for (int i = 0; i < this.lstEvents.Items.Count; i++)
		{
			if (this.lstEvents.Items[i].Checked)
			{
				list.Add(this.lstEvents.Items[i].Text);
			}
		}
		for (int i = 0; i < list.Count; i++)
		{
			// The batch runs on the UI thread, so the Cancel click and a close of the dialog are
			// handled here, between events.
			Application.DoEvents();
			if (this.cancelRequested)
			{
				break;
			}
			batchEvent = this.formMain.radarDataManager.FindEvent(list[i]);
			if (batchEvent != null)
			{
				this.lblStatus.Text = string.Format(text, list[i], i + 1, list.Count);
				// The manager loads data by its current date range, so moving StartDate/EndDate to
				// the event's times is what selects that event's data.
				this.formMain.radarDataManager.StartDate = batchEvent.StartTime;
				this.formMain.radarDataManager.EndDate = batchEvent.EndTime;
				DataTable dataTable = this.formMain.radarDataManager.LoadTable();
				if (dataTable != null)
				{
					this.formMain.ProjectCtrl.FillFileTable(dataTable, true);
					if (this.optCreateTS.Checked)
					{
						if (this.optSubcatch.Checked)
						{
							// timeStep 0 means no fixed-step interpolation. The statistics layer
							// is saved right after, while the target layer still holds this
							// event's values.
							this.formMain.radarDataManager.BuildRainfallTable(this.targetLayer.Name, this.optFollowing.Checked, timeStep, this.chkCal.Checked, this.chkUseRealtimeTS.Checked, this.log);
							if (this.chkCal.Checked)
							{
								this.SaveStatisticsLayer(list[i], this.log);
							}
						}
						else
						{
							this.formMain.radarDataManager.ExportRainfallLayers(this.formMain.radarDataManager.LayerName2, this.optFollowing.Checked, timeStep, this.chkCal.Checked, this.log);
						}
						// The save format follows optSaveAsVO2: checked writes per-location .stm
						// files, and otherwise a single .tsf file is written.
						if (this.chkSave.Checked)
						{
							if (this.optSaveAsVO2.Checked)
							{
								this.SaveTimeSeries(false);
							}
							else
							{
								this.SaveTimeSeries(true);
							}
						}
					}
					else
					{
						this.formMain.radarDataManager.RunRadarProcessing(this.sourceIndex, false);
					}
					// Only events that reached processing get a completion line, so the log shows
					// which events ran before a cancel.
					this.log.AppendLine(string.Format(Localizer2.GetLocalizedString("7322"), list[i]));
				}
			}
		}
		if (this.cancelRequested)
		{
			this.log.AppendLine(Localizer2.GetLocalizedString("7323"));
		}
		// Puts back the range that was active before the batch, so the main window ends showing
		// the data it had before.
		this.formMain.radarDataManager.StartDate = savedStart;
		this.formMain.radarDataManager.EndDate = savedEnd;
		DataTable dataTable2 = this.formMain.radarDataManager.LoadTable();
		this.formMain.ProjectCtrl.FillFileTable(dataTable2, true);
		string text2 = this.log.ToString();
		if (!string.IsNullOrEmpty(text2))
		{
			this.formMain.WriteLogMessage(text2, Localizer2.GetLocalizedString("7324"));
		}
	}

	/// <summary>
	/// Finds the file entry whose name, ignoring case and surrounding spaces, matches the rainfall
	/// layer name, and writes its first function's series under txtLocation. A missing entry or one
	/// without functions writes nothing.
	/// </summary>
	private void SaveTimeSeries(bool asTimeSeriesFile)
	{
		string text = this.formMain.radarDataManager.BuildRainfallLayerName(this.targetLayer, true);
		FileType fileType = null;
		StringBuilder sb = new StringBuilder();
		bool flag = true;
		double num = 0.0;
		for (int i = 0; i < this.formMain.GetContext().list_0.Count; i++)
		{
			if (AppHelpers.EqualsIgnoreCaseTrimmed(text, this.formMain.GetContext().list_0[i].Name))
			{
				fileType = this.formMain.GetContext().list_0[i];
				break;
			}
		}
		if (fileType != null && fileType.Fns.Count != 0)
		{
			FunctionType functionType = fileType.Fns[0];
			// With location "out" and name "Rain", a .tsf run writes out\Rain.tsf, and a .stm run
			// writes out\Rain\<location ID>.stm per location.
			string outputPath = this.txtLocation.Text + "\\" + text;
			if (asTimeSeriesFile)
			{
				string seriesText = this.formMain.Graph.method_231(fileType);
				// An empty series text leaves no file behind.
				if (seriesText == "")
				{
					return;
				}
				StreamWriter streamWriter = new StreamWriter(new FileStream(outputPath + ".tsf", FileMode.Create, FileAccess.Write), AppHelpers.DefaultEncoding());
				streamWriter.Write(seriesText);
				streamWriter.Close();
				return;
			}
			// A failure to create the folder ends the save for this event without affecting the
			// rest of the batch.
			try
			{
				Directory.CreateDirectory(outputPath);
			}
			catch (Exception ex)
			{
				Console.Write(ex.ToString());
				return;
			}
			for (int j = 0; j < functionType.Locations.Count; j++)
			{
				TimeSeriesType location = functionType.Locations[j];
				// flag and num are passed by reference, so values found for one location carry
				// into the next. Locations for which the call returns false get no .stm file.
				if (this.formMain.radarDataManager.TryGetRainfallInterval(functionType, location, ref flag, ref num, sb))
				{
					string stormFile = outputPath + "\\" + location.ID + ".stm";
					this.formMain.radarDataManager.WriteTimeseriesFile(stormFile, location, flag, num, false);
				}
			}
		}
	}

	/// <summary>
	/// The argument is the boxed minutes value from btnRun_Click, or 0 when no fixed step was
	/// requested.
	/// </summary>
	private void backgroundWorker_DoWork(object sender, DoWorkEventArgs e)
	{
		int timeStep = (int)e.Argument;
		this.RunBatch(timeStep);
	}

	/// <summary>
	/// Runs on the UI thread once the batch returns. It re-enables the dialog and puts back the Run
	/// caption in every case.
	/// </summary>
	private void backgroundWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
	{
		this.pnlMain.Enabled = true;
		this.btnClose.Enabled = true;
		this.btnRun.Text = Localizer2.GetLocalizedString("7300");
		// An exception out of the batch skips the date restore in ApplyDefaults, so the dates
		// saved in batchStartDate/batchEndDate are applied here and the table reloaded.
		if (e.Error != null)
		{
			this.formMain.radarDataManager.StartDate = this.batchStartDate;
			this.formMain.radarDataManager.EndDate = this.batchEndDate;
			this.formMain.ProjectCtrl.FillFileTable(this.formMain.radarDataManager.LoadTable(), true);
			this.lblStatus.Text = "";
			FormMessage.ShowTextWithIcon(e.Error.Message, MessageBoxIcon.Hand);
			return;
		}
		if (this.cancelRequested)
		{
			this.lblStatus.Text = Localizer2.GetLocalizedString("7325");
			return;
		}
		this.lblStatus.Text = "";
	}

	/// <summary>
	/// Called on the worker thread, so Invoke hands the batch to the UI thread and blocks the
	/// worker until it finishes. The direct call covers being already on the UI thread.
	/// </summary>
	private void RunBatch(int timeStep)
	{
		if (this.InvokeRequired)
		{
			this.Invoke(new FormBatchRun.RunBatchDelegate(this.ApplyDefaults), new object[]
			{
				timeStep
			});
			return;
		}
		this.ApplyDefaults(timeStep);
	}

	private void btnRun_Click(object sender, EventArgs e)
	{
		// The Run button doubles as Cancel: its caption is switched to the localized string 32
		// while a batch runs, and the caption decides which action a click takes.
		if (this.btnRun.Text == Localizer2.GetLocalizedString("32"))
		{
			// The flag is what ApplyDefaults polls between events. CancelAsync only marks the
			// worker, which does not check it.
			this.cancelRequested = true;
			if (this.backgroundWorker.IsBusy)
			{
				this.backgroundWorker.CancelAsync();
				return;
			}
		}
		else
		{
			if (!this.ValidateInput())
			{
				return;
			}
			// Locking the inputs keeps the settings read during the batch fixed. Disabling Close
			// blocks that button, but the window can still be closed, which FormClosing handles.
			this.pnlMain.Enabled = false;
			this.btnClose.Enabled = false;
			this.btnRun.Text = Localizer2.GetLocalizedString("32");
			int arg = 0;
			if (this.chkFixStep.Checked)
			{
				// Non-numeric text becomes 0, the same value used when the fixed step is off.
				arg = AppHelpers.ToIntOrZero(this.txtTimeStep.Text);
			}
			this.backgroundWorker.RunWorkerAsync(arg);
		}
	}

	/// <summary>
	/// Saves the time-series method and time step for the next opening before anything else, so
	/// they are kept even if closing is then refused.
	/// </summary>
	private void FormBatchRun_FormClosing(object sender, FormClosingEventArgs e)
	{
		FormBatchRun.timeStepText = this.txtTimeStep.Text;
		FormBatchRun.useFixedStep = this.chkFixStep.Checked;
		FormBatchRun.useFollowingValues = this.optFollowing.Checked;
		if (this.backgroundWorker.IsBusy)
		{
			// Any answer other than Yes keeps the dialog open and the batch running.
			if (FormMessage.ShowTextWithKindAndIcon(Localizer2.GetLocalizedString("7326"), MessageButtons.YesNo, MessageBoxIcon.Question) != DlgResult.Yes)
			{
				e.Cancel = true;
				return;
			}
			this.cancelRequested = true;
			this.backgroundWorker.CancelAsync();
		}
	}

	private void chkSave_CheckedChanged(object sender, EventArgs e)
	{
		this.pnlSave.Enabled = this.chkSave.Checked;
	}

	/// <summary>
	/// Statistics apply only to the subcatchment option. Because chkCal.Enabled reads false inside
	/// a disabled panel, turning the option off also unchecks it before the dependent controls are
	/// refreshed.
	/// </summary>
	private void optSubcatch_CheckedChanged(object sender, EventArgs e)
	{
		this.pnlStatistics.Enabled = this.optSubcatch.Checked;
		if (!this.chkCal.Enabled)
		{
			this.chkCal.Checked = false;
		}
		this.chkCal_CheckedChanged(null, null);
	}

	/// <summary>
	/// Writes a copy of the target layer as a shapefile named after the rainfall layer and the
	/// event. For example, layer "Subs" and event "E1" give "Subs - E1.shp" in the statistics
	/// folder.
	/// </summary>
	private void SaveStatisticsLayer(string eventName, StringBuilder eventLog)
	{
		string path = this.txtStatisticsLocation.Text + "\\" + this.formMain.radarDataManager.RainfallLayerName + " - " + eventName + ".shp";
		TGIS_LayerVector tgis_LayerVector = (TGIS_LayerVector)TGIS_Utils.GisCreateLayer(this.targetLayer.Name, path);
		TGIS_ShapeType defaultShapeType = this.targetLayer.DefaultShapeType;
		TGIS_Extent aArea = TGIS_Utils.GisWholeWorld();
		bool abIncludeDeleted = false;
		string aConstraint = "";
		try
		{
			tgis_LayerVector.Path = path;
			// Imports every shape over the whole-world extent, with the source's default shape
			// type, no constraint and no deleted shapes.
			tgis_LayerVector.ImportLayer(this.targetLayer, aArea, defaultShapeType, aConstraint, abIncludeDeleted);
		}
		catch (Exception ex)
		{
			// Import errors are logged for this event instead of thrown, so the remaining events
			// still run.
			eventLog.AppendLine(string.Format(Localizer2.GetLocalizedString("7327"), Path.GetFileName(tgis_LayerVector.Path), ex.Message));
		}
	}

	private void btnBrowseStatistics_Click(object sender, EventArgs e)
	{
		// Uses slot 29 of the location paths, separate from the time-series folder's slot 30.
		if (this.formMain.GetPOIStore().SelectFile(null, this.txtStatisticsLocation, this.formMain.locationPaths.GetPath(29), this, null))
		{
			this.formMain.locationPaths.SetPath(29, this.txtStatisticsLocation.Text);
		}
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
	/// Builds the control tree. pnlMain holds the event list and operations, and pnlTS nests
	/// pnlGraph, pnlSave and pnlStatistics. pnlSave and pnlStatistics start disabled until their
	/// check box or option turns them on. btnClose is the CancelButton, so Escape closes the
	/// dialog.
	/// </summary>
	private void InitializeComponent()
	{
		this.label2 = new System.Windows.Forms.Label();
		this.btnRun = new Nevron.UI.WinForm.Controls.NButton();
		this.btnClose = new Nevron.UI.WinForm.Controls.NButton();
		this.lstEvents = new ThemedListBox();
		this.optDisplayLast = new Nevron.UI.WinForm.Controls.NRadioButton();
		this.optCreateTS = new Nevron.UI.WinForm.Controls.NRadioButton();
		this.label1 = new System.Windows.Forms.Label();
		this.pnlTS = new System.Windows.Forms.Panel();
		this.pnlGraph = new System.Windows.Forms.Panel();
		this.txtTimeStep = new CaptionTextBox();
		this.lblMins = new System.Windows.Forms.Label();
		this.optFollowing = new Nevron.UI.WinForm.Controls.NRadioButton();
		this.optPreceding = new Nevron.UI.WinForm.Controls.NRadioButton();
		this.lblGraphMethod = new System.Windows.Forms.Label();
		this.chkFixStep = new Nevron.UI.WinForm.Controls.NCheckBox();
		this.chkSave = new Nevron.UI.WinForm.Controls.NCheckBox();
		this.optSubcatch = new Nevron.UI.WinForm.Controls.NRadioButton();
		this.optRaingage = new Nevron.UI.WinForm.Controls.NRadioButton();
		this.pnlSave = new System.Windows.Forms.Panel();
		this.optSaveAsVO2 = new Nevron.UI.WinForm.Controls.NRadioButton();
		this.optSaveAsTS = new Nevron.UI.WinForm.Controls.NRadioButton();
		this.label3 = new System.Windows.Forms.Label();
		this.txtLocation = new CaptionTextBox();
		this.btnBrowse = new Nevron.UI.WinForm.Controls.NButton();
		this.pnlStatistics = new System.Windows.Forms.Panel();
		this.chkCal = new Nevron.UI.WinForm.Controls.NCheckBox();
		this.lblStatistics = new System.Windows.Forms.Label();
		this.txtStatisticsLocation = new CaptionTextBox();
		this.btnBrowseStatistics = new Nevron.UI.WinForm.Controls.NButton();
		this.btnSelectAll = new Nevron.UI.WinForm.Controls.NButton();
		this.btnClearAll = new Nevron.UI.WinForm.Controls.NButton();
		this.pnlMain = new System.Windows.Forms.Panel();
		this.backgroundWorker = new System.ComponentModel.BackgroundWorker();
		this.lblStatus = new System.Windows.Forms.Label();
		this.chkUseRealtimeTS = new Nevron.UI.WinForm.Controls.NCheckBox();
		this.pnlTS.SuspendLayout();
		this.pnlGraph.SuspendLayout();
		this.pnlSave.SuspendLayout();
		this.pnlStatistics.SuspendLayout();
		this.pnlMain.SuspendLayout();
		base.SuspendLayout();
		this.label2.AutoSize = true;
		this.label2.Location = new System.Drawing.Point(3, 10);
		this.label2.Name = "label2";
		this.label2.Size = new System.Drawing.Size(43, 13);
		this.label2.TabIndex = 118;
		this.label2.Text = "Events:";
		this.btnRun.Location = new System.Drawing.Point(365, 590);
		this.btnRun.Name = "btnRun";
		this.btnRun.Size = new System.Drawing.Size(75, 23);
		this.btnRun.TabIndex = 21;
		this.btnRun.Text = "&Run";
		this.btnRun.UseVisualStyleBackColor = false;
		this.btnRun.Click += new System.EventHandler(this.btnRun_Click);
		this.btnClose.DialogResult = System.Windows.Forms.DialogResult.Cancel;
		this.btnClose.Location = new System.Drawing.Point(446, 590);
		this.btnClose.Name = "btnClose";
		this.btnClose.Size = new System.Drawing.Size(75, 23);
		this.btnClose.TabIndex = 22;
		this.btnClose.Text = "&Close";
		this.btnClose.UseVisualStyleBackColor = false;
		this.btnClose.Click += new System.EventHandler(this.btnClose_Click);
		this.lstEvents.CheckBoxDataMember = "";
		this.lstEvents.CheckBoxes = true;
		this.lstEvents.IntegralHeight = false;
		this.lstEvents.Location = new System.Drawing.Point(6, 26);
		this.lstEvents.Name = "lstEvents";
		this.lstEvents.Size = new System.Drawing.Size(488, 140);
		this.lstEvents.TabIndex = 1;
		this.optDisplayLast.ButtonProperties.BorderOffset = 2;
		this.optDisplayLast.Location = new System.Drawing.Point(42, 574);
		this.optDisplayLast.Name = "optDisplayLast";
		this.optDisplayLast.Palette.Scheme = (Nevron.UI.WinForm.Controls.ColorScheme)29;
		this.optDisplayLast.Palette.CheckedDark = System.Drawing.Color.FromArgb(255, 192, 69);
		this.optDisplayLast.Palette.CheckedLight = System.Drawing.Color.FromArgb(255, 235, 198);
		this.optDisplayLast.Palette.ControlBorder = System.Drawing.Color.FromArgb(180, 180, 180);
		this.optDisplayLast.Palette.ControlDark = System.Drawing.Color.FromArgb(225, 225, 225);
		this.optDisplayLast.Palette.ControlLight = System.Drawing.Color.FromArgb(255, 255, 255);
		this.optDisplayLast.Palette.Highlight = System.Drawing.Color.FromArgb(255, 158, 0);
		this.optDisplayLast.Palette.HighlightDark = System.Drawing.Color.FromArgb(255, 174, 46);
		this.optDisplayLast.Palette.HighlightLight = System.Drawing.Color.FromArgb(255, 236, 201);
		this.optDisplayLast.Palette.Menu = System.Drawing.Color.FromArgb(255, 255, 255);
		this.optDisplayLast.Palette.PressedLight = System.Drawing.Color.FromArgb(255, 192, 69);
		this.optDisplayLast.Palette.SecondaryBorder = System.Drawing.Color.FromArgb(250, 250, 250);
		this.optDisplayLast.Palette.SelectedBorder = System.Drawing.Color.FromArgb(180, 180, 180);
		this.optDisplayLast.Palette.Window = System.Drawing.Color.FromArgb(245, 245, 245);
		this.optDisplayLast.Size = new System.Drawing.Size(196, 18);
		this.optDisplayLast.TabIndex = 20;
		this.optDisplayLast.Text = "Reprocess selected events";
		this.optCreateTS.ButtonProperties.BorderOffset = 2;
		this.optCreateTS.Checked = true;
		this.optCreateTS.Location = new System.Drawing.Point(42, 216);
		this.optCreateTS.Name = "optCreateTS";
		this.optCreateTS.Size = new System.Drawing.Size(281, 18);
		this.optCreateTS.TabIndex = 4;
		this.optCreateTS.TabStop = true;
		this.optCreateTS.Text = "Create time series for each selected events";
		this.optCreateTS.CheckedChanged += new System.EventHandler(this.optCreateTS_CheckedChanged);
		this.label1.AutoSize = true;
		this.label1.Location = new System.Drawing.Point(3, 198);
		this.label1.Name = "label1";
		this.label1.Size = new System.Drawing.Size(61, 13);
		this.label1.TabIndex = 122;
		this.label1.Text = "Operations:";
		this.pnlTS.Controls.Add(this.pnlGraph);
		this.pnlTS.Controls.Add(this.chkSave);
		this.pnlTS.Controls.Add(this.optSubcatch);
		this.pnlTS.Controls.Add(this.optRaingage);
		this.pnlTS.Controls.Add(this.pnlSave);
		this.pnlTS.Controls.Add(this.pnlStatistics);
		this.pnlTS.Location = new System.Drawing.Point(47, 233);
		this.pnlTS.Name = "pnlTS";
		this.pnlTS.Size = new System.Drawing.Size(444, 338);
		this.pnlTS.TabIndex = 5;
		this.pnlGraph.Controls.Add(this.txtTimeStep);
		this.pnlGraph.Controls.Add(this.lblMins);
		this.pnlGraph.Controls.Add(this.optFollowing);
		this.pnlGraph.Controls.Add(this.optPreceding);
		this.pnlGraph.Controls.Add(this.lblGraphMethod);
		this.pnlGraph.Controls.Add(this.chkFixStep);
		this.pnlGraph.Location = new System.Drawing.Point(22, 238);
		this.pnlGraph.Name = "pnlGraph";
		this.pnlGraph.Size = new System.Drawing.Size(422, 98);
		this.pnlGraph.TabIndex = 15;
		this.txtTimeStep.Location = new System.Drawing.Point(196, 71);
		this.txtTimeStep.Name = "txtTimeStep";
		this.txtTimeStep.Size = new System.Drawing.Size(72, 18);
		this.txtTimeStep.TabIndex = 19;
		this.lblMins.AutoSize = true;
		this.lblMins.Location = new System.Drawing.Point(274, 73);
		this.lblMins.Name = "lblMins";
		this.lblMins.Size = new System.Drawing.Size(43, 13);
		this.lblMins.TabIndex = 126;
		this.lblMins.Text = "minutes";
		this.optFollowing.ButtonProperties.BorderOffset = 2;
		this.optFollowing.Checked = true;
		this.optFollowing.Location = new System.Drawing.Point(36, 43);
		this.optFollowing.Name = "optFollowing";
		this.optFollowing.Size = new System.Drawing.Size(178, 21);
		this.optFollowing.TabIndex = 17;
		this.optFollowing.TabStop = true;
		this.optFollowing.Text = "Following interval values";
		this.optPreceding.ButtonProperties.BorderOffset = 2;
		this.optPreceding.Location = new System.Drawing.Point(36, 21);
		this.optPreceding.Name = "optPreceding";
		this.optPreceding.Size = new System.Drawing.Size(178, 21);
		this.optPreceding.TabIndex = 16;
		this.optPreceding.Text = "Preceding interval values";
		this.lblGraphMethod.AutoSize = true;
		this.lblGraphMethod.Location = new System.Drawing.Point(3, 6);
		this.lblGraphMethod.Name = "lblGraphMethod";
		this.lblGraphMethod.Size = new System.Drawing.Size(148, 13);
		this.lblGraphMethod.TabIndex = 108;
		this.lblGraphMethod.Text = "Method of creating time series";
		this.chkFixStep.ButtonProperties.BorderOffset = 2;
		this.chkFixStep.Location = new System.Drawing.Point(6, 72);
		this.chkFixStep.Name = "chkFixStep";
		this.chkFixStep.Size = new System.Drawing.Size(189, 19);
		this.chkFixStep.TabIndex = 18;
		this.chkFixStep.Text = "Interpolate to a fixed timestep of";
		this.chkSave.ButtonProperties.BorderOffset = 2;
		this.chkSave.Location = new System.Drawing.Point(22, 130);
		this.chkSave.Name = "chkSave";
		this.chkSave.Size = new System.Drawing.Size(225, 19);
		this.chkSave.TabIndex = 11;
		this.chkSave.Text = "Save rainfall time series";
		this.chkSave.CheckedChanged += new System.EventHandler(this.chkSave_CheckedChanged);
		this.optSubcatch.ButtonProperties.BorderOffset = 2;
		this.optSubcatch.Location = new System.Drawing.Point(22, 24);
		this.optSubcatch.Name = "optSubcatch";
		this.optSubcatch.Size = new System.Drawing.Size(281, 18);
		this.optSubcatch.TabIndex = 6;
		this.optSubcatch.Text = "Create rainfall time series for subcatchment layer";
		this.optSubcatch.CheckedChanged += new System.EventHandler(this.optSubcatch_CheckedChanged);
		this.optRaingage.ButtonProperties.BorderOffset = 2;
		this.optRaingage.Checked = true;
		this.optRaingage.Location = new System.Drawing.Point(22, 2);
		this.optRaingage.Name = "optRaingage";
		this.optRaingage.Size = new System.Drawing.Size(281, 18);
		this.optRaingage.TabIndex = 5;
		this.optRaingage.TabStop = true;
		this.optRaingage.Text = "Create rainfall time series for rain gauge layer";
		this.pnlSave.Controls.Add(this.optSaveAsVO2);
		this.pnlSave.Controls.Add(this.optSaveAsTS);
		this.pnlSave.Controls.Add(this.label3);
		this.pnlSave.Controls.Add(this.txtLocation);
		this.pnlSave.Controls.Add(this.btnBrowse);
		this.pnlSave.Enabled = false;
		this.pnlSave.Location = new System.Drawing.Point(37, 148);
		this.pnlSave.Name = "pnlSave";
		this.pnlSave.Size = new System.Drawing.Size(404, 91);
		this.pnlSave.TabIndex = 11;
		this.optSaveAsVO2.ButtonProperties.BorderOffset = 2;
		this.optSaveAsVO2.Location = new System.Drawing.Point(22, 28);
		this.optSaveAsVO2.Name = "optSaveAsVO2";
		this.optSaveAsVO2.Size = new System.Drawing.Size(281, 18);
		this.optSaveAsVO2.TabIndex = 12;
		this.optSaveAsVO2.Text = "Save as Visual OTTHYMO rainfall input files (*.stm)";
		this.optSaveAsTS.ButtonProperties.BorderOffset = 2;
		this.optSaveAsTS.Checked = true;
		this.optSaveAsTS.Location = new System.Drawing.Point(22, 4);
		this.optSaveAsTS.Name = "optSaveAsTS";
		this.optSaveAsTS.Size = new System.Drawing.Size(281, 18);
		this.optSaveAsTS.TabIndex = 12;
		this.optSaveAsTS.TabStop = true;
		this.optSaveAsTS.Text = "Save as time series files (*.tsf)";
		this.label3.AutoSize = true;
		this.label3.Location = new System.Drawing.Point(19, 49);
		this.label3.Name = "label3";
		this.label3.Size = new System.Drawing.Size(51, 13);
		this.label3.TabIndex = 124;
		this.label3.Text = "Location:";
		this.txtLocation.Location = new System.Drawing.Point(22, 65);
		this.txtLocation.Name = "txtLocation";
		this.txtLocation.Size = new System.Drawing.Size(295, 18);
		this.txtLocation.TabIndex = 13;
		this.btnBrowse.Location = new System.Drawing.Point(323, 63);
		this.btnBrowse.Name = "btnBrowse";
		this.btnBrowse.Size = new System.Drawing.Size(75, 23);
		this.btnBrowse.TabIndex = 14;
		this.btnBrowse.Text = "Browse...";
		this.btnBrowse.UseVisualStyleBackColor = false;
		this.btnBrowse.Click += new System.EventHandler(this.btnBrowse_Click);
		this.pnlStatistics.Controls.Add(this.chkUseRealtimeTS);
		this.pnlStatistics.Controls.Add(this.chkCal);
		this.pnlStatistics.Controls.Add(this.lblStatistics);
		this.pnlStatistics.Controls.Add(this.txtStatisticsLocation);
		this.pnlStatistics.Controls.Add(this.btnBrowseStatistics);
		this.pnlStatistics.Enabled = false;
		this.pnlStatistics.Location = new System.Drawing.Point(40, 41);
		this.pnlStatistics.Name = "pnlStatistics";
		this.pnlStatistics.Size = new System.Drawing.Size(401, 88);
		this.pnlStatistics.TabIndex = 7;
		this.chkCal.ButtonProperties.BorderOffset = 2;
		this.chkCal.Location = new System.Drawing.Point(19, 3);
		this.chkCal.Name = "chkCal";
		this.chkCal.Size = new System.Drawing.Size(283, 19);
		this.chkCal.TabIndex = 7;
		this.chkCal.Text = "Calculate statistics";
		this.lblStatistics.AutoSize = true;
		this.lblStatistics.Location = new System.Drawing.Point(50, 25);
		this.lblStatistics.Name = "lblStatistics";
		this.lblStatistics.Size = new System.Drawing.Size(51, 13);
		this.lblStatistics.TabIndex = 133;
		this.lblStatistics.Text = "Location:";
		this.txtStatisticsLocation.Location = new System.Drawing.Point(53, 41);
		this.txtStatisticsLocation.Name = "txtStatisticsLocation";
		this.txtStatisticsLocation.Size = new System.Drawing.Size(261, 18);
		this.txtStatisticsLocation.TabIndex = 8;
		this.btnBrowseStatistics.Location = new System.Drawing.Point(320, 39);
		this.btnBrowseStatistics.Name = "btnBrowseStatistics";
		this.btnBrowseStatistics.Size = new System.Drawing.Size(75, 23);
		this.btnBrowseStatistics.TabIndex = 9;
		this.btnBrowseStatistics.Text = "Browse...";
		this.btnBrowseStatistics.UseVisualStyleBackColor = false;
		this.btnBrowseStatistics.Click += new System.EventHandler(this.btnBrowseStatistics_Click);
		this.btnSelectAll.Location = new System.Drawing.Point(6, 172);
		this.btnSelectAll.Name = "btnSelectAll";
		this.btnSelectAll.Size = new System.Drawing.Size(75, 23);
		this.btnSelectAll.TabIndex = 2;
		this.btnSelectAll.Text = "Select all";
		this.btnSelectAll.UseVisualStyleBackColor = false;
		this.btnSelectAll.Click += new System.EventHandler(this.btnSelectAll_Click);
		this.btnClearAll.Location = new System.Drawing.Point(87, 172);
		this.btnClearAll.Name = "btnClearAll";
		this.btnClearAll.Size = new System.Drawing.Size(75, 23);
		this.btnClearAll.TabIndex = 3;
		this.btnClearAll.Text = "Clear all";
		this.btnClearAll.UseVisualStyleBackColor = false;
		this.btnClearAll.Click += new System.EventHandler(this.btnClearAll_Click);
		this.pnlMain.Controls.Add(this.optCreateTS);
		this.pnlMain.Controls.Add(this.optDisplayLast);
		this.pnlMain.Controls.Add(this.label2);
		this.pnlMain.Controls.Add(this.btnClearAll);
		this.pnlMain.Controls.Add(this.pnlTS);
		this.pnlMain.Controls.Add(this.btnSelectAll);
		this.pnlMain.Controls.Add(this.lstEvents);
		this.pnlMain.Controls.Add(this.label1);
		this.pnlMain.Location = new System.Drawing.Point(12, -6);
		this.pnlMain.Name = "pnlMain";
		this.pnlMain.Size = new System.Drawing.Size(503, 595);
		this.pnlMain.TabIndex = 126;
		this.backgroundWorker.WorkerSupportsCancellation = true;
		this.backgroundWorker.DoWork += new System.ComponentModel.DoWorkEventHandler(this.backgroundWorker_DoWork);
		this.backgroundWorker.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.backgroundWorker_RunWorkerCompleted);
		this.lblStatus.AutoSize = true;
		this.lblStatus.Location = new System.Drawing.Point(9, 594);
		this.lblStatus.Name = "lblStatus";
		this.lblStatus.Size = new System.Drawing.Size(35, 13);
		this.lblStatus.TabIndex = 127;
		this.lblStatus.Text = "status";
		this.chkUseRealtimeTS.ButtonProperties.BorderOffset = 2;
		this.chkUseRealtimeTS.Location = new System.Drawing.Point(19, 64);
		this.chkUseRealtimeTS.Name = "chkUseRealtimeTS";
		this.chkUseRealtimeTS.Size = new System.Drawing.Size(283, 19);
		this.chkUseRealtimeTS.TabIndex = 10;
		this.chkUseRealtimeTS.Text = "Calibrated by real-time raingage time series";
		base.AutoScaleDimensions = new System.Drawing.SizeF(6f, 13f);
		base.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
		this.CancelButton = this.btnClose;
		base.ClientSize = new System.Drawing.Size(533, 625);
		base.Controls.Add(this.lblStatus);
		base.Controls.Add(this.pnlMain);
		base.Controls.Add(this.btnRun);
		base.Controls.Add(this.btnClose);
		base.FormBorderStyle = System.Windows.Forms.FormBorderStyle.Fixed3D;
		base.MaximizeBox = false;
		base.MinimizeBox = false;
		base.Name = "FormBatchRun";
		base.ShowIcon = false;
		base.ShowInTaskbar = false;
		base.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
		this.Text = "Batch Run";
		base.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.FormBatchRun_FormClosing);
		base.Load += new System.EventHandler(this.FormBatchRun_Load);
		this.pnlTS.ResumeLayout(false);
		this.pnlGraph.ResumeLayout(false);
		this.pnlGraph.PerformLayout();
		this.pnlSave.ResumeLayout(false);
		this.pnlSave.PerformLayout();
		this.pnlStatistics.ResumeLayout(false);
		this.pnlStatistics.PerformLayout();
		this.pnlMain.ResumeLayout(false);
		this.pnlMain.PerformLayout();
		base.ResumeLayout(false);
		base.PerformLayout();
	}

	/// <summary>
	/// Main window that supplies the radar manager, map viewer, project table and log used
	/// throughout the batch.
	/// </summary>
	private FormMain formMain;

	/// <summary>
	/// Radar source index captured by ValidateInput and passed to RunRadarProcessing for
	/// reprocessing runs.
	/// </summary>
	private int sourceIndex;

	/// <summary>
	/// Vector layer chosen in ValidateInput that receives the rainfall series and is copied for
	/// statistics.
	/// </summary>
	private TGIS_LayerVector targetLayer;

	/// <summary>
	/// Collects per-event messages during a run. It is written to the main log only when non-empty.
	/// </summary>
	private StringBuilder log;

	/// <summary>
	/// Set by Cancel or by confirming a close during a run. ApplyDefaults checks it before each
	/// event.
	/// </summary>
	private bool cancelRequested;

	/// <summary>
	/// Date range in effect before the batch, restored by the completion handler after an error.
	/// </summary>
	private DateTime batchStartDate;

	private DateTime batchEndDate;

	private IContainer components;

	private System.Windows.Forms.Label label2;

	private Nevron.UI.WinForm.Controls.NButton btnRun;

	private Nevron.UI.WinForm.Controls.NButton btnClose;

	private ThemedListBox lstEvents;

	private Nevron.UI.WinForm.Controls.NRadioButton optDisplayLast;

	private Nevron.UI.WinForm.Controls.NRadioButton optCreateTS;

	private System.Windows.Forms.Label label1;

	private System.Windows.Forms.Panel pnlTS;

	private System.Windows.Forms.Label label3;

	private CaptionTextBox txtLocation;

	private Nevron.UI.WinForm.Controls.NButton btnBrowse;

	private Nevron.UI.WinForm.Controls.NButton btnSelectAll;

	private Nevron.UI.WinForm.Controls.NButton btnClearAll;

	private System.Windows.Forms.Panel pnlMain;

	private BackgroundWorker backgroundWorker;

	private System.Windows.Forms.Label lblStatus;

	private Nevron.UI.WinForm.Controls.NRadioButton optRaingage;

	private Nevron.UI.WinForm.Controls.NRadioButton optSubcatch;

	private Nevron.UI.WinForm.Controls.NCheckBox chkSave;

	private System.Windows.Forms.Panel pnlSave;

	private Nevron.UI.WinForm.Controls.NRadioButton optSaveAsVO2;

	private Nevron.UI.WinForm.Controls.NRadioButton optSaveAsTS;

	private System.Windows.Forms.Label lblStatistics;

	private CaptionTextBox txtStatisticsLocation;

	private Nevron.UI.WinForm.Controls.NButton btnBrowseStatistics;

	private System.Windows.Forms.Panel pnlStatistics;

	private System.Windows.Forms.Panel pnlGraph;

	private CaptionTextBox txtTimeStep;

	private System.Windows.Forms.Label lblMins;

	private Nevron.UI.WinForm.Controls.NRadioButton optFollowing;

	private Nevron.UI.WinForm.Controls.NRadioButton optPreceding;

	private System.Windows.Forms.Label lblGraphMethod;

	private Nevron.UI.WinForm.Controls.NCheckBox chkFixStep;

	private Nevron.UI.WinForm.Controls.NCheckBox chkCal;

	private Nevron.UI.WinForm.Controls.NCheckBox chkUseRealtimeTS;

	/// <summary>
	/// Shared by all instances of the dialog: the following-interval choice, fixed-step choice and
	/// step text, set in FormClosing.
	/// </summary>
	private static bool useFollowingValues = true;

	private static bool useFixedStep = true;

	private static string timeStepText = "5";

	/// <summary>
	/// Signature used by RunBatch to invoke ApplyDefaults on the UI thread.
	/// </summary>
	private delegate void RunBatchDelegate(int timeStep);
}
