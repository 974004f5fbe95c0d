/*
 * Builds rainfall time series from radar files for the features of a chosen point or polygon
 * layer. The output goes either to the graph panel through the project controller or into an SQL
 * time-series database through parallel import jobs. The constructor fills the layer list and lays
 * out the options. btnOK_Click checks the layer, then either runs the graph computation
 * synchronously or switches the form to a progress view and starts local or grid processing. In
 * grid mode a TCP listener hands out the remaining radar files one at a time, while ApplyProgress
 * updates counters on the UI thread; the shared queue and counters are guarded by locking on the
 * form.
 */
using Nevron.UI;
using Nevron.UI.WinForm.Controls;
using PCSWMM;
using PCSWMM.Enums;
using PCSWMM.Properties;
using PCSWMM.Timeseries;
using PCSWMM.IXRARIX;
using PCSWMM.Utility;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Management;
using System.Net;
using System.Net.Sockets;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using TatukGIS.NDK;

public class CreateTimeSeriesForm : Form
{
	/// <summary>
	/// Owner window; it supplies the GIS viewer, the radar data manager, the project controller and
	/// the log used throughout the form.
	/// </summary>
	private FormMain formMain;

	/// <summary>
	/// Names of files that workers reported as finished, filled by ApplyProgress. Its count drives
	/// the progress bar and the completion test against totalFileCount. CreateJobs clears it at the
	/// start of each run.
	/// </summary>
	private List<string> finishedFiles;

	/// <summary>
	/// Start time of a database run, set just before processing begins. ApplyProgress subtracts it
	/// from the current time to get elapsed time and to extrapolate the remaining time.
	/// </summary>
	private DateTime timeArray;

	/// <summary>
	/// Number of pending radar files when the run started; the run counts as finished when
	/// finishedFiles reaches exactly this count.
	/// </summary>
	private int totalFileCount;

	/// <summary>
	/// True from the start of database processing until every file has finished or the user stops
	/// the run. While it is false, TryGetNextFile hands out no more files. While it is true,
	/// closing the form asks for confirmation.
	/// </summary>
	private bool isRunning;

	private readonly string layerNotFoundMessage = Localizer2.GetLocalizedString("972");

	/// <summary>
	/// One entry per machine taking part, in the same order as the gallery items in lstComputers,
	/// so one index addresses both. Entry 0 is this machine in local and grid mode alike.
	/// </summary>
	private List<FormRunScenario.ComputerEntry> computers;

	private readonly string computerLabelFormat = Localizer2.GetLocalizedString("7332");

	private readonly string totalFilesFormat = Localizer2.GetLocalizedString("7333");

	/// <summary>
	/// IPv4 address of this machine. It is used to bind the listener, to skip this machine in the
	/// grid list, and it is sent to remote computers so they can report back.
	/// </summary>
	private string localAddress;

	/// <summary>
	/// Accepts status connections from grid workers; started in StartGridProcessing and stopped
	/// when the form closes.
	/// </summary>
	private TcpListener listener;

	private Thread renderThread;

	/// <summary>
	/// Queue of pending radar files for the current run. CreateJobs assigns the first files
	/// directly, one per job, and TryGetNextFile hands out the rest.
	/// </summary>
	private List<string> radarFiles;

	/// <summary>
	/// Starts at 5555 and is raised until a listener can bind. The final value is sent to remote
	/// computers and stored in the local computer entry.
	/// </summary>
	private int port = 5555;

	/// <summary>
	/// Index of the next unassigned file in radarFiles. CreateJobs and TryGetNextFile advance it,
	/// the latter under the form lock.
	/// </summary>
	private int nextFileIndex = 0;

	/// <summary>
	/// These three static fields keep the graph options across dialog instances: FormClosing saves
	/// them and the constructor restores them.
	/// </summary>
	private static bool useFollowingValues = true;

	private static bool fixTimeStep = true;

	private static string timeStepText = "5";

	/// <summary>
	/// Database link used for SQL output. It may come from the radar manager's plot or primary
	/// link, from the setup dialog or from a browsed file, and CreateJobs copies it into every job.
	/// </summary>
	private TimeseriesLink selectedLink;

	private IContainer components;

	private NButton btnOK;

	private NRadioButton optGraph;

	private NRadioButton optSQL;

	private NCheckBox chkCalculateStatistics;

	private Label lblTitle;

	private Panel pnlGrid;

	private Label label1;

	private Label label2;

	private CaptionTextBox txtRadarShared;

	private CaptionTextBox txtRadarlocal;

	private Label label11;

	private Label label12;

	private CaptionTextBox txtLyrShared;

	private CaptionTextBox txtLyrLocal;

	private NButton btnGrid;

	private NCheckBox chkGrid;

	private Label label3;

	private Label label4;

	private ComboBoxWithDefaultText cmbLayer;

	private Label lblMethod;

	private Panel pnlResults;

	private Label label15;

	private Label lblTotalRemainTime;

	private Label lblTotalCompTime;

	private Label label17;

	public NProgressBar barTotal;

	private Label lblProgress;

	private Label lblCheck;

	private NGalleryPanel lstComputers;

	private Label lblFinishedFiles;

	private Label label5;

	private Label lblTotalFiles;

	private NButton btnCancel;

	private Panel pnlGraph;

	private NRadioButton optFollowing;

	private NRadioButton optPreceding;

	private Label lblGraphMethod;

	private NCheckBox chkFixStep;

	private CaptionTextBox txtTimeStep;

	private Label lblMins;

	private NButton btnOpenSQL;

	private NButton btnBrowseSQL;

	private CaptionTextBox txtSQL;

	private NCheckBox chkCalibratedByRealtimeTS;

	internal bool IsIdle()
	{
		return !isRunning;
	}

	public CreateTimeSeriesForm(FormMain owner)
	{
		base.Owner = owner;
		formMain = owner;
		InitializeComponent();
		FormMain.ApplyButtonTheme(this);
		btnOK.Text = Localizer2.GetLocalizedString("4");
		optGraph.Text = Localizer2.GetLocalizedString("7334");
		optSQL.Text = Localizer2.GetLocalizedString("6091");
		chkCalculateStatistics.Text = Localizer2.GetLocalizedString("7309");
		label1.Text = Localizer2.GetLocalizedString("7336");
		label2.Text = Localizer2.GetLocalizedString("7337");
		label11.Text = Localizer2.GetLocalizedString("7338");
		label12.Text = Localizer2.GetLocalizedString("7339");
		btnGrid.Text = Localizer2.GetLocalizedString("247") + "...";
		chkGrid.Text = Localizer2.GetLocalizedString("1042");
		label3.Text = Localizer2.GetLocalizedString("7340");
		label4.Text = Localizer2.GetLocalizedString("1035");
		lblMethod.Text = Localizer2.GetLocalizedString("7341");
		label5.Text = Localizer2.GetLocalizedString("7342");
		label15.Text = Localizer2.GetLocalizedString("1195");
		label17.Text = Localizer2.GetLocalizedString("1194");
		lblProgress.Text = Localizer2.GetLocalizedString("7343");
		btnCancel.Text = Localizer2.GetLocalizedString("32");
		btnBrowseSQL.Text = Localizer2.GetLocalizedString("178");
		btnOpenSQL.Text = Localizer2.GetLocalizedString("5156");
		chkCalibratedByRealtimeTS.Text = Localizer2.GetLocalizedString("7398");
		NUIManager.ApplyPalette(this);
		base.BackColor = NUIManager.Palette.Control;
		// Created before any handler can run, because ApplyProgress, CreateJobs and the OK
		// completion branch all read it.
		finishedFiles = new List<string>();
		// The designer places pnlResults off to the right. It is moved to the top-left and hidden
		// so that it can replace the option controls once a run starts.
		pnlResults.Location = AppHelpers.ScalePoint(12, 12);
		pnlResults.Visible = false;
		chkGrid.CheckedChanged += chkGrid_CheckedChanged;
		base.FormClosing += CreateTimeSeriesForm_FormClosing;
		chkGrid.CheckedChanged += chkGrid_CheckedChanged;
		btnGrid.Click += btnGrid_Click;
		optGraph.CheckedChanged += optGraph_CheckedChanged;
		lstComputers.ItemClick += lstComputers_ItemClick;
		btnBrowseSQL.Click += btnBrowseSQL_Click;
		btnOpenSQL.Click += btnOpenSQL_Click;
		isRunning = false;
		// Placeholder texts are cleared so they never show before a run fills them.
		lblCheck.Text = null;
		lblProgress.Text = null;
		lblTotalCompTime.Text = null;
		lblTotalRemainTime.Text = null;
		lblTotalFiles.Text = null;
		lblFinishedFiles.Text = null;
		Text = Localizer2.GetLocalizedString("7344");
		if (!Localizer2.IsCjkLanguage())
		{
			btnGrid.Text = AppHelpers.CapitalizeFirstLetter(btnGrid.Text);
		}
		LoadLayers();
		// Calibration by real-time gauge series is offered only when the radar manager names a
		// second layer that exists in the viewer and is a vector layer.
		TGIS_LayerVector tGIS_LayerVector = null;
		if (!string.IsNullOrEmpty(owner.radarDataManager.LayerName2))
		{
			TGIS_Layer tGIS_Layer = VectorLayerExtensions.FindLayerByName(owner.tgis_ViewerWnd_0, owner.radarDataManager.LayerName2);
			if (tGIS_Layer != null && tGIS_Layer is TGIS_LayerVector)
			{
				tGIS_LayerVector = (TGIS_LayerVector)(object)tGIS_Layer;
			}
		}
		chkCalibratedByRealtimeTS.Enabled = tGIS_LayerVector != null;
		// The local path boxes are filled from the layer and from the output folder and are for
		// display only; only the shared names can be edited.
		txtLyrLocal.Enabled = false;
		txtRadarlocal.Enabled = false;
		cmbLayer.SelectedIndexChanged += cmbLayer_SelectedIndexChanged;
		// Called directly once so that the method label, the output option and the shared-path
		// boxes match the initially selected layer.
		cmbLayer_SelectedIndexChanged(null, null);
		lblTitle.Text = Localizer2.GetLocalizedString("7345") + "\r\n" + formMain.radarDataManager.AnimateProduct;
		optFollowing.Text = Localizer2.GetLocalizedString("858");
		optPreceding.Text = Localizer2.GetLocalizedString("7412");
		lblGraphMethod.Text = Localizer2.GetLocalizedString("7413");
		chkFixStep.Text = Localizer2.GetLocalizedString("4618");
		lblMins.Text = Localizer2.GetLocalizedString("4291");
		AppHelpers.ResizeCheckAndRadioButtons(pnlGraph);
		// After the check box is resized to its localized text, the time step box and the minutes
		// label are placed right after it with 6-pixel gaps.
		int num = chkFixStep.Bounds.Right + 6;
		txtTimeStep.Location = new Point(num, txtTimeStep.Location.Y);
		num = num + txtTimeStep.Width + 6;
		lblMins.Location = new Point(num, lblMins.Location.Y);
		// The designer puts pnlGraph far to the right. It is moved onto pnlGrid's position because
		// UpdateLayout shows at most one of the two panels.
		pnlGraph.Location = pnlGrid.Location;
		if (useFollowingValues)
		{
			optFollowing.Checked = true;
		}
		else
		{
			optPreceding.Checked = true;
		}
		chkFixStep.Checked = fixTimeStep;
		txtTimeStep.Text = timeStepText;
		// The combo is moved right only when the localized layer label is wider than the gap the
		// designer left for it.
		num = label4.Bounds.Right + 6;
		if (num > cmbLayer.Location.X)
		{
			cmbLayer.Location = new Point(num, cmbLayer.Location.Y);
		}
		// Grid radar gets a reduced layout. For the Both type, SQL output is disabled and graph
		// output forced when TryGetProductFile reports product index 6.
		if (formMain.radarDataManager.RadarType == RadarDataManager.TRadarType.Grid)
		{
			ConfigureGridRadar();
		}
		else if (formMain.radarDataManager.RadarType == RadarDataManager.TRadarType.Both)
		{
			formMain.radarDataManager.TryGetProductFile(out var productIndex, out var _);
			if (productIndex == 6)
			{
				optSQL.Checked = false;
				optSQL.Enabled = false;
				optGraph.Checked = true;
			}
		}
		AppHelpers.ResizeCheckAndRadioButtons(this);
		// Called directly so that enabled states and layout match the initial output option before
		// the form is sized around the Cancel button.
		optGraph_CheckedChanged(null, null);
		ClientSize = new Size(btnCancel.Bounds.Right + 12, btnCancel.Bounds.Bottom + 12);
	}

	/// <summary>
	/// Rearranges the form for grid-type radar. It hides both option panels, moves OK up under
	/// chkGrid and shrinks the form by the freed space. SQL output is offered only when the
	/// secondary database is SQL and a plot link exists; that link then becomes selectedLink and
	/// its path is shown read-only. Otherwise graph output is forced.
	/// </summary>
	private void ConfigureGridRadar()
	{
		chkGrid.Text = Localizer2.GetLocalizedString("6345");
		pnlGrid.Visible = false;
		optGraph.Checked = true;
		int num = chkGrid.Bounds.Bottom + 6;
		lblCheck.Location = new Point(lblCheck.Location.X, num);
		btnOK.Location = new Point(btnOK.Location.X, num);
		// Height is reduced before Cancel moves, using the gap between Cancel's old row and OK's
		// new row. For example, with OK moved from 460 to 276 and Cancel still at 460, the form
		// shrinks by 184 and Cancel then joins OK's row.
		Height -= btnCancel.Location.Y - btnOK.Location.Y;
		btnCancel.Location = new Point(btnCancel.Location.X, btnOK.Location.Y);
		chkCalculateStatistics.Location = new Point(chkCalculateStatistics.Location.X, label3.Location.Y);
		optGraph.Location = new Point(optGraph.Location.X, optSQL.Location.Y - 6 - optGraph.Height);
		optGraph.Text = Localizer2.GetLocalizedString("6609");
		label3.Location = new Point(label3.Location.X, optGraph.Location.Y - 6 - label3.Height);
		string text = Localizer2.GetLocalizedString("4272");
		if (Localizer2.GetLanguage() == Localizer2.Languages.English)
		{
			text = AppHelpers.CapitalizeFirstLetter(text);
		}
		label3.Text = text + AppConstants.ColonSeparator();
		if (formMain.radarDataManager.SecondaryDatabaseType == RadarDataManager.DatabaseType.SQL && formMain.radarDataManager.PlotTimeSeriesLink != null)
		{
			selectedLink = formMain.radarDataManager.PlotTimeSeriesLink;
			optSQL.Checked = true;
			txtSQL.Text = formMain.radarDataManager.PlotTimeSeriesLink.FilePath;
		}
		else
		{
			optSQL.Enabled = false;
			txtSQL.Enabled = false;
			optGraph.Checked = true;
		}
		txtSQL.ReadOnly = true;
		btnBrowseSQL.Visible = false;
		btnOpenSQL.Visible = false;
		// The browse and setup buttons are hidden, so the path box is stretched to Cancel's right
		// edge.
		txtSQL.Width = btnCancel.Bounds.Right - txtSQL.Location.X;
		pnlGraph.Visible = false;
		pnlGrid.Visible = false;
	}

	/// <summary>
	/// Lists only vector layers that have a file path, whose default shape type is point or
	/// polygon, and that are not rainfall layers. It then preselects the layer whose name matches
	/// the radar manager's SubDatabaseName.
	/// </summary>
	private void LoadLayers()
	{
		for (int i = 0; i < formMain.tgis_ViewerWnd_0.Items.Count; i++)
		{
			if (formMain.tgis_ViewerWnd_0.Items[i] is TGIS_LayerVector tGIS_LayerVector && !string.IsNullOrEmpty(tGIS_LayerVector.Path) && (tGIS_LayerVector.DefaultShapeType == TGIS_ShapeType.Point || tGIS_LayerVector.DefaultShapeType == TGIS_ShapeType.Polygon) && !RainfallDataHelper.IsRainfallLayer(tGIS_LayerVector))
			{
				cmbLayer.Items.Add(tGIS_LayerVector.Name);
			}
		}
		cmbLayer.SelectMatchingItem(formMain.radarDataManager.SubDatabaseName);
	}

	private void CreateTimeSeriesForm_FormClosing(object sender, FormClosingEventArgs e)
	{
		// Graph options are saved before the confirmation, so they are kept even when the close is
		// then cancelled.
		timeStepText = txtTimeStep.Text;
		fixTimeStep = chkFixStep.Checked;
		useFollowingValues = optFollowing.Checked;
		if (isRunning && FormMessage.ShowTextWithKindAndIcon(Localizer2.GetLocalizedString("7346"), MessageButtons.YesNo, MessageBoxIcon.Question) != DlgResult.Yes)
		{
			e.Cancel = true;
			return;
		}
		// On a confirmed close this undoes the forecast flag and the dialog registration that
		// CreateJobs set on the radar manager, then stops the listener.
		formMain.radarDataManager.IsForecast = false;
		formMain.radarDataManager.CreateTimeSeriesDialog = null;
		StopListener();
	}

	private void chkGrid_CheckedChanged(object sender, EventArgs e)
	{
		UpdateLayout();
	}

	/// <summary>
	/// btnOK's role depends on its text. Once it shows the warning-dialog title, set when a run
	/// finishes or is stopped, it finishes and closes. Otherwise it validates the layer and either
	/// runs the graph computation, stops a running database job, or starts one.
	/// </summary>
	private void btnOK_Click(object sender, EventArgs e)
	{
		try
		{
			if (btnOK.Text == AppConstants.WarningDialogTitle)
			{
				// Completion state: the time series is reloaded from the database path into the
				// project context only when SQL output produced at least one file.
				if (optSQL.Checked && finishedFiles.Count > 0)
				{
					TimeseriesLink timeseriesLink = new TimeseriesLink(true);
					FileType fileType = FileType.FromPath(null);
					fileType.FilePath = txtSQL.Text;
					if (timeseriesLink.LoadTimeseries(fileType))
					{
						formMain.GetContext().ReplaceFile(fileType);
					}
				}
				Close();
				return;
			}
			// The layer is looked up by the combo text and is null when no layer has that name.
			TGIS_LayerVector tGIS_LayerVector = (TGIS_LayerVector)(object)formMain.tgis_ViewerWnd_0.Get(cmbLayer.Text);
			if (tGIS_LayerVector == null)
			{
				FormMessage.ShowTextWithIcon(layerNotFoundMessage, MessageBoxIcon.Hand);
				cmbLayer.Focus();
				return;
			}
			// Unsaved edits must be written first, because the jobs read the layer file from disk.
			// Declining the prompt aborts without starting.
			if (tGIS_LayerVector.MustSave())
			{
				if (FormMessage.ShowTextWithKindAndIcon(string.Format(Localizer2.GetLocalizedString("7347"), tGIS_LayerVector.Name), MessageButtons.YesNo, MessageBoxIcon.Hand) != DlgResult.Yes)
				{
					return;
				}
				ProjectFile.SaveLayerSafely(tGIS_LayerVector);
			}
			int num = 0;
			// For radar types other than Both and UF, Close is called here, before the output
			// branch below runs.
			if (formMain.radarDataManager.RadarType != RadarDataManager.TRadarType.Both && formMain.radarDataManager.RadarType != RadarDataManager.TRadarType.UF)
			{
				Close();
			}
			// The time step is validated and read only for graph output with a fixed step.
			// Otherwise num stays 0 and is passed on as it is.
			if (optGraph.Checked && chkFixStep.Checked)
			{
				if (!FormOptions.IsValidTimeStep(txtTimeStep, true))
				{
					return;
				}
				num = AppHelpers.ToIntOrZero(txtTimeStep.Text);
			}
			// A disabled check box can still be checked, so calibration counts only when the box
			// is both checked and enabled.
			bool calibrated = chkCalibratedByRealtimeTS.Checked && chkCalibratedByRealtimeTS.Enabled;
			if (optGraph.Checked)
			{
				// The form is disabled during the synchronous computation. Point layers go to
				// ExportTracking; polygon layers go to RunComputation, which also takes the
				// calibration flag.
				Enabled = false;
				if (tGIS_LayerVector.DefaultShapeType == TGIS_ShapeType.Point)
				{
					formMain.ProjectCtrl.ExportTracking(tGIS_LayerVector.Name, optFollowing.Checked, num, chkCalculateStatistics.Checked);
				}
				else
				{
					formMain.ProjectCtrl.RunComputation(tGIS_LayerVector.Name, optFollowing.Checked, num, chkCalculateStatistics.Checked, calibrated);
				}
				Enabled = true;
				Close();
			}
			else if (isRunning)
			{
				// A second click while running stops the run. With isRunning false, TryGetNextFile
				// hands out nothing more, and the button switches to its completion role.
				isRunning = false;
				btnOK.Text = AppConstants.WarningDialogTitle;
			}
			else
			{
				// Database path: the connection is opened with messages shown and a null result
				// aborts. Only the CHI_SQL, SQL or default link types are accepted.
				selectedLink.ShowMsg = true;
				if (selectedLink.OpenConnection() == null)
				{
					txtSQL.Focus();
					return;
				}
				if (selectedLink.Type != TSLType.CHI_SQL && selectedLink.Type != TSLType.SQL && selectedLink.Type != default(TSLType))
				{
					FormMessage.ShowTextWithIcon($"{selectedLink.Type} is not supported.", MessageBoxIcon.Hand);
					return;
				}
				List<AreaBasedShape> value = new List<AreaBasedShape>();
				if (!formMain.radarDataManager.LoadGages(tGIS_LayerVector, value, true))
				{
					return;
				}
				// Local roots are mapped to shared roots by replacing the local prefix text. For
				// example, output "D:\Radar\Out" with local "D:\Radar" and shared "\\HOST\Radar"
				// gives "\\HOST\Radar\Out", and that folder must exist.
				if (chkGrid.Checked)
				{
					if (!Directory.Exists(formMain.radarDataManager.OutputRootFolder.Replace(txtRadarlocal.Text, txtRadarShared.Text)))
					{
						FormMessage.ShowTextWithIcon(string.Format(Localizer2.GetLocalizedString("7348"), txtLyrShared.Text), MessageBoxIcon.Hand);
						return;
					}
					if (!Directory.Exists(Path.GetDirectoryName(tGIS_LayerVector.Path).Replace(txtLyrLocal.Text, txtLyrShared.Text)))
					{
						FormMessage.ShowTextWithIcon(string.Format(Localizer2.GetLocalizedString("7348"), txtLyrShared.Text), MessageBoxIcon.Hand);
						return;
					}
					formMain.radarDataManager.LayerSharedName = txtLyrShared.Text;
					formMain.radarDataManager.RealtimeProductName = txtRadarShared.Text;
				}
				// Switches to the progress view: every top-level control is hidden, then
				// pnlResults and OK are shown, with OK moved and the form widened by 30 scaled
				// pixels.
				foreach (Control control in Controls)
				{
					control.Visible = false;
				}
				btnOK.Visible = true;
				btnCancel.Visible = false;
				pnlResults.Visible = true;
				pnlResults.BringToFront();
				btnOK.Location = new Point(btnCancel.Location.X + AppHelpers.ScaleHorizontal(30), btnOK.Location.Y);
				base.Size = new Size(Width + AppHelpers.ScaleHorizontal(30), Height);
				lblProgress.Text = Localizer2.GetLocalizedString("7349");
				Refresh();
				// Set before processing starts, because TryGetNextFile refuses to hand out files
				// while the form is idle.
				isRunning = true;
				btnOK.Text = Localizer2.GetLocalizedString("1201");
				timeArray = DateTime.Now;
				// A layer other than the stored SubDatabaseName is stored and a project refresh is
				// requested.
				if (!AppHelpers.EqualsIgnoreCaseTrimmed(cmbLayer.Text, formMain.radarDataManager.SubDatabaseName))
				{
					formMain.radarDataManager.SubDatabaseName = cmbLayer.Text;
					formMain.radarDataManager.RequestProjectRefresh();
				}
				if (chkGrid.Checked)
				{
					StartGridProcessing();
				}
				else
				{
					StartLocalProcessing();
				}
				// Shrinks the computer list to about 24 pixels per row plus one spare row. For
				// example, 2 computers need 72 pixels, so a 318-pixel list loses 246. The panel
				// shrinks by the same amount and OK moves 6 pixels below it. The shrink happens
				// only when the list is taller than needed.
				int num2 = (lstComputers.Items.Count + 1) * 24;
				num2 = lstComputers.Height - num2;
				if (num2 > 0)
				{
					lstComputers.Height -= num2;
					pnlResults.Height -= num2;
					num2 = pnlResults.Bounds.Bottom + 6;
					btnOK.Location = new Point(btnOK.Location.X, num2);
					ClientSize = new Size(base.ClientSize.Width, btnOK.Bounds.Bottom + 12);
				}
			}
		}
		catch (Exception ex)
		{
			AppHelpers.ShowErrorDialog(ex, null);
		}
		// Reached after every return inside the try and after a caught exception, so the form is
		// always re-enabled.
		Enabled = true;
	}

	/// <summary>
	/// Opens the grid computer dialog modally; errors are shown rather than thrown.
	/// </summary>
	private void btnGrid_Click(object sender, EventArgs e)
	{
		try
		{
			FormGridComputers formGridComputers = new FormGridComputers(formMain);
			formGridComputers.ShowDialog();
		}
		catch (Exception ex)
		{
			AppHelpers.ShowErrorDialog(ex, null);
		}
	}

	private delegate void StringInvoker(string text);

	/// <summary>
	/// Called from worker and listener threads. Invoke blocks until the UI thread has applied the
	/// message, so messages are applied one at a time on that thread.
	/// </summary>
	public void ReportProgress(string message)
	{
		if (InvokeRequired)
		{
			StringInvoker method = ApplyProgress;
			Invoke(method, message);
		}
		else
		{
			ApplyProgress(message);
		}
	}

	private void ApplyProgress(string message)
	{
		try
		{
			char[] separator = new char[1] { ';' };
			// Locks on the form, the same object TryGetNextFile locks, so handing out files and
			// counting finished ones never interleave.
			Monitor.Enter(this);
			string[] array = message.Split(separator, StringSplitOptions.RemoveEmptyEntries);
			if (array.Length < 2)
			{
				lblCheck.Text = "Error msg: " + message;
				return;
			}
			string text = array[0];
			int num = 0;
			// A linear search by address; the resulting index also addresses the gallery row,
			// because FillComputerList built both in the same order.
			while (num < computers.Count && computers[num].ipAddress != text)
			{
				num++;
			}
			if (num >= computers.Count || num >= lstComputers.Items.Count)
			{
				lblCheck.Text = "IP not found: " + text;
				return;
			}
			int activeCount;
			try
			{
				activeCount = Convert.ToInt32(array[1]);
			}
			catch
			{
				// On an error, everything after the address and its semicolon is kept as the error
				// text, including any further semicolons. It is appended to that computer's log,
				// shown as the row tooltip with an error icon, and the computer's active run count
				// drops by one.
				if (computers[num].messages == null)
				{
					computers[num].messages = new StringBuilder();
				}
				string value = message.Substring(array[0].Length + 1);
				computers[num].messages.AppendLine(value);
				lstComputers.Items[num].Label.Image = Resources.error;
				lstComputers.Items[num].Label.TooltipText = value;
				computers[num].activeRuns--;
				lstComputers.Items[num].Label.Text = string.Format(computerLabelFormat, computers[num].ipAddress, computers[num].activeRuns, computers[num].processorCount, computers[num].finishedRuns) + " - " + Localizer2.GetLocalizedString("7350");
				lstComputers.Refresh();
				return;
			}
			computers[num].activeRuns = activeCount;
			// Two fields only means a status update with no finished file.
			if (array.Length < 3)
			{
				lstComputers.Items[num].Label.Text = string.Format(computerLabelFormat, text, activeCount, computers[num].processorCount, computers[num].finishedRuns);
				lstComputers.Refresh();
				return;
			}
			message = array[2];
			finishedFiles.Add(message);
			computers[num].finishedRuns++;
			lblFinishedFiles.Text = finishedFiles.Count.ToString();
			// The bar value is set only while it stays within Maximum, so reports beyond the file
			// total leave the bar unchanged.
			if (finishedFiles.Count <= barTotal.Properties.Maximum)
			{
				barTotal.Properties.Value = finishedFiles.Count;
				barTotal.Refresh();
			}
			// When every file has finished, the run ends: OK switches to its completion role and
			// every row shows zero active runs.
			if (finishedFiles.Count == totalFileCount)
			{
				isRunning = false;
				btnOK.Text = AppConstants.WarningDialogTitle;
				lblProgress.Text = Localizer2.GetLocalizedString("7351");
				num = 0;
				for (; num < computers.Count; num++)
				{
					lstComputers.Items[num].Label.Text = string.Format(computerLabelFormat, computers[num].ipAddress, 0, computers[num].processorCount, computers[num].finishedRuns);
				}
			}
			else
			{
				lstComputers.Items[num].Label.Text = string.Format(computerLabelFormat, text, activeCount, computers[num].processorCount, computers[num].finishedRuns);
			}
			lstComputers.Refresh();
			// Remaining time is extrapolated linearly as elapsed ÷ done × left. For example, 120 s
			// for 4 of 10 files gives 30 s per file × 6 = 180 s, shown as 00:03:00.
			TimeSpan timeSpan = DateTime.Now - timeArray;
			lblTotalCompTime.Text = FormatElapsed(timeSpan.TotalSeconds);
			double remainingSeconds = timeSpan.TotalSeconds / (double)barTotal.Properties.Value * (double)(barTotal.Properties.Maximum - barTotal.Properties.Value);
			lblTotalRemainTime.Text = FormatElapsed(remainingSeconds);
		}
		finally
		{
			Monitor.Exit(this);
		}
	}

	/// <summary>
	/// Splits seconds into whole hours, minutes and seconds, dropping the fraction. Above 24 hours
	/// a localized day prefix is added and the hours are reduced modulo 24. For example, 93784 s is
	/// 26 h 3 min 4 s, which becomes one day plus 02, 03 and 04 joined by colons. Exactly 24 hours
	/// keeps no prefix, because the test is greater-than.
	/// </summary>
	public static string FormatElapsed(double seconds)
	{
		string text = "";
		int num = (int)(seconds / 3600.0);
		seconds -= num * 3600;
		int num2 = (int)(seconds / 60.0);
		seconds -= num2 * 60;
		if (num > 24)
		{
			text = string.Format(Localizer2.GetLocalizedString("1245"), num / 24) + " ";
			num %= 24;
		}
		return text + AppHelpers.FormatTwoDigits(num) + ":" + AppHelpers.FormatTwoDigits(num2) + ":" + AppHelpers.FormatTwoDigits((int)seconds);
	}

	/// <summary>
	/// Creates one job per local processor; CreateJobs trims the list when there are fewer files
	/// than jobs. The local machine is the only computer entry. Each job runs a RainfallImporter on
	/// its own background thread.
	/// </summary>
	private void StartLocalProcessing()
	{
		int num = Environment.ProcessorCount;
		List<TMultiProcessing> list = new List<TMultiProcessing>();
		CreateJobs(list, num, useSharedFolders: false);
		localAddress = FormRunScenario.FindLocalIPv4Address();
		FormRunScenario.ComputerEntry entry = new FormRunScenario.ComputerEntry(localAddress, port);
		entry.processorCount = Environment.ProcessorCount;
		computers = new List<FormRunScenario.ComputerEntry>();
		computers.Add(entry);
		FillComputerList();
		int i;
		for (i = 0; i < list.Count; i++)
		{
			new Thread(RunJob)
			{
				IsBackground = true
			}.Start(list[i]);
		}
		// With fewer jobs than processors the row shows the real number of jobs. For example, 8
		// processors and 3 files show 3 active runs instead of the initial 8.
		if (i < entry.processorCount)
		{
			entry.activeRuns = i;
			lstComputers.Items[0].Label.Text = string.Format(computerLabelFormat, entry.ipAddress, entry.activeRuns, entry.processorCount, entry.finishedRuns);
			lstComputers.Refresh();
		}
	}

	/// <summary>
	/// Builds one gallery row per computer, 22 pixels high. When the list height divided by 30 is
	/// less than the number of computers, 18 pixels are taken off the row width. Tag holds the row
	/// index used by the click handler. The first label shows processorCount as both the active and
	/// the total count.
	/// </summary>
	private void FillComputerList()
	{
		int width = lstComputers.Width - 4;
		if (lstComputers.Height / 30 < computers.Count)
		{
			width -= 18;
		}
		lstComputers.ItemSize = new Nevron.GraphicsCore.NSize(width, 22f);
		for (int i = 0; i < computers.Count; i++)
		{
			NGalleryItem nGalleryItem = new NGalleryItem();
			NLabelElement label = nGalleryItem.Label;
			label.ImageSize = new Nevron.GraphicsCore.NSize(16f, 16f);
			label.Image = Resources.blue;
			label.ContentAlign = ContentAlignment.MiddleLeft;
			label.TreatAsOneEntity = false;
			label.ImageAlign = ContentAlignment.MiddleLeft;
			label.TextAlign = ContentAlignment.MiddleLeft;
			label.Text = string.Format(computerLabelFormat, computers[i].ipAddress, computers[i].processorCount, computers[i].processorCount, computers[i].finishedRuns);
			label.Animatable = false;
			label.Tag = i;
			lstComputers.Items.Add(nGalleryItem);
		}
	}

	/// <summary>
	/// Builds jobCount identical jobs carrying the layer path, database link, folders, point flag
	/// and optional rainfall limits. It then takes the pending files, resets counters, registers
	/// this dialog on the radar manager with the forecast flag, and assigns one initial file per
	/// job. With no pending files the first indexing throws; the catch shows the error and returns
	/// false.
	/// </summary>
	private bool CreateJobs(List<TMultiProcessing> jobs, int jobCount, bool useSharedFolders)
	{
		try
		{
			TGIS_LayerVector tGIS_LayerVector = (TGIS_LayerVector)(object)formMain.tgis_ViewerWnd_0.Get(cmbLayer.Text);
			for (int i = 0; i < jobCount; i++)
			{
				TMultiProcessing tMultiProcessing = new TMultiProcessing();
				tMultiProcessing.LyrPath = tGIS_LayerVector.Path;
				tMultiProcessing.SQL = selectedLink;
				if (useSharedFolders)
				{
					tMultiProcessing.SharedFolder = txtRadarShared.Text;
					tMultiProcessing.RealFolder = txtRadarlocal.Text;
					tMultiProcessing.SharedLyrFolder = txtLyrShared.Text;
					tMultiProcessing.RealLyrFolder = txtLyrLocal.Text;
				}
				else
				{
					// Without shared folders, both folder fields hold the same output root, so no
					// path mapping takes place.
					tMultiProcessing.SharedFolder = formMain.radarDataManager.OutputRootFolder;
					tMultiProcessing.RealFolder = formMain.radarDataManager.OutputRootFolder;
				}
				tMultiProcessing.IsPoint = tGIS_LayerVector.DefaultShapeType == TGIS_ShapeType.Point;
				tMultiProcessing.UseLimit = formMain.radarDataManager.ClampRainfall;
				if (tMultiProcessing.UseLimit)
				{
					tMultiProcessing.MinValidRF = formMain.radarDataManager.MinRainfall;
					tMultiProcessing.MaxValidRF = formMain.radarDataManager.MaxRainfall;
				}
				jobs.Add(tMultiProcessing);
			}
			radarFiles = formMain.ProjectCtrl.GetPendingFiles(false);
			nextFileIndex = 0;
			finishedFiles.Clear();
			formMain.radarDataManager.IsForecast = true;
			formMain.radarDataManager.CreateTimeSeriesDialog = this;
			totalFileCount = radarFiles.Count;
			barTotal.Properties.Maximum = radarFiles.Count;
			lblTotalFiles.Text = string.Format(totalFilesFormat, totalFileCount);
			for (int i = 0; i < jobs.Count; i++)
			{
				jobs[i].InitRadarFile = radarFiles[nextFileIndex];
				nextFileIndex++;
				// When files run out, the list is cut to the jobs that got a file. For example, 8
				// jobs and 3 files: at i = 2 nextFileIndex reaches 3, so only jobs 0 to 2 are
				// kept.
				if (nextFileIndex >= radarFiles.Count)
				{
					List<TMultiProcessing> list = new List<TMultiProcessing>();
					for (int j = 0; j <= i; j++)
					{
						list.Add(jobs[j]);
					}
					jobs.Clear();
					for (int j = 0; j < list.Count; j++)
					{
						jobs.Add(list[j]);
					}
					break;
				}
			}
			return true;
		}
		catch (Exception ex)
		{
			AppHelpers.ShowErrorDialog(ex, null);
		}
		return false;
	}

	/// <summary>
	/// Thread entry point: each job gets its own RainfallImporter, which does all the work in
	/// Process.
	/// </summary>
	private void RunJob(object job)
	{
		TMultiProcessing objCalcGrid = (TMultiProcessing)job;
		RainfallImporter importer = new RainfallImporter(formMain, objCalcGrid);
		importer.Process();
	}

	/// <summary>
	/// Builds the computer list from formMain.FileEntries, using FileName as the address and Index
	/// as the port and skipping this machine. Each entry is probed with a status line shown, and
	/// unreachable ones are dropped. Problems are collected and written to the log once at the end.
	/// </summary>
	private void CheckGridComputers()
	{
		List<int> list = new List<int>();
		StringBuilder stringBuilder = new StringBuilder();
		computers = new List<FormRunScenario.ComputerEntry>();
		if (formMain.FileEntries != null)
		{
			for (int i = 0; i < formMain.FileEntries.Count; i++)
			{
				if (!AppHelpers.EqualsIgnoreCaseTrimmed(formMain.FileEntries[i].FileName, localAddress))
				{
					computers.Add(new FormRunScenario.ComputerEntry(formMain.FileEntries[i].FileName, formMain.FileEntries[i].Index));
				}
			}
		}
		for (int i = 0; i < computers.Count; i++)
		{
			lblCheck.Text = string.Format(Localizer2.GetLocalizedString("7352"), computers[i].ipAddress);
			lblCheck.Refresh();
			if (!ConnectComputer(computers[i], stringBuilder))
			{
				list.Add(i);
			}
		}
		lblCheck.Visible = false;
		// Failed indices are removed from highest to lowest, so earlier indices stay valid. For
		// example, failures at 1 and 3 remove 3, then 1.
		for (int i = list.Count - 1; i >= 0; i--)
		{
			computers.RemoveAt(list[i]);
		}
		string text = stringBuilder.ToString();
		if (!string.IsNullOrEmpty(text))
		{
			formMain.WriteLogMessage(text, AppConstants.ApplicationTitle);
		}
	}

	/// <summary>
	/// Runs a text handshake: REQ must be answered by OK, while NO or anything else is logged with
	/// different texts. Then comes an OK exchange and a further OK, whose reply is the processor
	/// count. The local address and listener port are sent last. A one-second receive timeout turns
	/// a silent peer into a failure. On success the reported count is stored as both capacity and
	/// active runs.
	/// </summary>
	private bool ConnectComputer(FormRunScenario.ComputerEntry computer, StringBuilder log)
	{
		try
		{
			AppHelpers.ShowWaitCursor();
			Socket socket;
			try
			{
				socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
				if (AppHelpers.EqualsIgnoreCaseTrimmed(computer.ipAddress, localAddress))
				{
					formMain.GetProgressStep();
				}
				socket.Connect(IPAddress.Parse(computer.ipAddress), computer.listenPort);
			}
			catch (Exception ex)
			{
				log.AppendLine(string.Format(Localizer2.GetLocalizedString("1224"), computer.ipAddress, computer.listenPort));
				Console.Write(ex.Message);
				return false;
			}
			if (socket != null && socket.Connected)
			{
				socket.ReceiveTimeout = 1000;
				FormRunScenario.SendText(socket, "REQ");
				int num = 0;
				try
				{
					string text = FormRunScenario.ReceiveText(socket);
					if (text != "OK")
					{
						if (text == "NO")
						{
							log.AppendLine(string.Format(Localizer2.GetLocalizedString("1225"), computer.ipAddress));
						}
						else
						{
							log.AppendLine(string.Format(Localizer2.GetLocalizedString("1227"), computer.ipAddress));
						}
						return false;
					}
					FormRunScenario.SendText(socket, "OK");
					text = FormRunScenario.ReceiveText(socket);
					FormRunScenario.SendText(socket, "OK");
					text = FormRunScenario.ReceiveText(socket);
					num = Convert.ToInt32(text);
					FormRunScenario.SendText(socket, localAddress);
					text = FormRunScenario.ReceiveText(socket);
					FormRunScenario.SendText(socket, port.ToString());
					text = FormRunScenario.ReceiveText(socket);
				}
				catch
				{
					log.AppendLine(string.Format(Localizer2.GetLocalizedString("1229"), computer.ipAddress));
					return false;
				}
				// A reported processor count of zero rejects the computer.
				if (num == 0)
				{
					log.AppendLine(string.Format(Localizer2.GetLocalizedString("1230"), computer.ipAddress));
					return false;
				}
				socket.Shutdown(SocketShutdown.Both);
				socket.Close();
				computer.processorCount = num;
				computer.activeRuns = num;
				computer.messages = new StringBuilder();
				computer.finishedRuns = 0;
				return true;
			}
			return false;
		}
		catch (Exception ex)
		{
			log.AppendLine(ex.Message);
		}
		finally
		{
			AppHelpers.ResetCursor();
		}
		return false;
	}

	/// <summary>
	/// Binds the listener on the first free port from 5555 upward and starts the accept thread. It
	/// then probes the remote computers and creates one job per processor across all machines. The
	/// local machine is inserted at entry 0 and runs as many jobs as it has processors. The
	/// remaining jobs are serialized and sent to each remote computer, up to its processor count.
	/// </summary>
	private void StartGridProcessing()
	{
		int num = Environment.ProcessorCount;
		List<TMultiProcessing> list = new List<TMultiProcessing>();
		try
		{
			localAddress = FormRunScenario.FindLocalIPv4Address();
			// The loop ends only when Start succeeds; each failure raises the port by one.
			while (true)
			{
				try
				{
					listener = new TcpListener(IPAddress.Parse(localAddress), port);
					listener.Start();
					break;
				}
				catch
				{
					port++;
				}
			}
			renderThread = new Thread(AcceptClients);
			renderThread.IsBackground = true;
			renderThread.Start();
			CheckGridComputers();
			// The job total starts at the local processor count. For example, 4 local processors
			// plus remote machines with 8 and 2 give 14 jobs.
			for (int i = 0; i < computers.Count; i++)
			{
				num += computers[i].processorCount;
			}
			CreateJobs(list, num, useSharedFolders: true);
			FormRunScenario.ComputerEntry entry = new FormRunScenario.ComputerEntry(localAddress, port);
			entry.processorCount = Environment.ProcessorCount;
			// Inserted after CreateJobs and after the remote probes, so that entry 0 and gallery
			// row 0 are this machine.
			computers.Insert(0, entry);
			FillComputerList();
			int num2 = Environment.ProcessorCount;
			int jobIndex;
			for (jobIndex = 0; jobIndex < num2 && jobIndex < list.Count; jobIndex++)
			{
				Thread thread = new Thread(RunJob);
				thread.IsBackground = true;
				// Local jobs read the radar files through the real local folder rather than the
				// shared one.
				list[jobIndex].SharedFolder = list[jobIndex].RealFolder;
				thread.Start(list[jobIndex]);
			}
			if (jobIndex < num2)
			{
				computers[0].activeRuns = jobIndex;
				lstComputers.Items[0].Label.Text = string.Format(computerLabelFormat, computers[0].ipAddress, computers[0].activeRuns, computers[0].processorCount, computers[0].finishedRuns);
				lstComputers.Refresh();
			}
			Socket socket = null;
			for (int k = 0; k < computers.Count; k++)
			{
				// Entry 0 is this machine, whose jobs already run on local threads.
				if (k == 0)
				{
					continue;
				}
				try
				{
					socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
					socket.Connect(IPAddress.Parse(computers[k].ipAddress), computers[k].listenPort);
				}
				catch (Exception ex)
				{
					Console.Write(ex.Message);
					return;
				}
				if (socket == null || !socket.Connected)
				{
					return;
				}
				// Each step of the job transfer waits up to 10 seconds for a reply.
				socket.ReceiveTimeout = 10000;
				FormRunScenario.SendText(socket, localAddress);
				string reply = FormRunScenario.ReceiveText(socket);
				BinaryFormatter binaryFormatter = new BinaryFormatter();
				// After a reply of OK to the local address, GRID opens the transfer. Each job then
				// goes out as OK, the length as text, and the raw bytes, with a reply awaited
				// after every step. END closes the transfer.
				if (reply == "OK")
				{
					FormRunScenario.SendText(socket, "GRID");
					FormRunScenario.ReceiveText(socket);
					for (int j = 0; j < computers[k].processorCount; j++)
					{
						if (jobIndex >= list.Count)
						{
							break;
						}
						FormRunScenario.SendText(socket, "OK");
						FormRunScenario.ReceiveText(socket);
						MemoryStream memoryStream = new MemoryStream();
						// The layer path is rewritten for the remote reader. For example,
						// "D:\GIS\lyr.shp" with real "D:\GIS" and shared "\\HOST\GIS" becomes
						// "\\HOST\GIS\lyr.shp".
						list[jobIndex].LyrPath = list[jobIndex].LyrPath.Replace(list[jobIndex].RealLyrFolder, list[jobIndex].SharedLyrFolder);
						binaryFormatter.Serialize(memoryStream, list[jobIndex]);
						byte[] array = memoryStream.ToArray();
						FormRunScenario.SendText(socket, array.Length.ToString());
						FormRunScenario.ReceiveText(socket);
						socket.Send(array, array.Length, SocketFlags.None);
						FormRunScenario.ReceiveText(socket);
						jobIndex++;
						if (jobIndex >= list.Count)
						{
							break;
						}
					}
					FormRunScenario.SendText(socket, "END");
				}
				// Remote computers are contacted only until every job has been sent.
				if (jobIndex >= list.Count)
				{
					break;
				}
			}
		}
		catch (Exception ex)
		{
			AppHelpers.ShowErrorDialog(ex, null);
		}
	}

	/// <summary>
	/// Accepts status connections until the listener stops. Each connection is handled on its own
	/// thread. Stopping the listener makes AcceptSocket throw, which ends the loop through the
	/// catch.
	/// </summary>
	private void AcceptClients()
	{
		try
		{
			while (true)
			{
				Socket client = listener.AcceptSocket();
				Thread thread = new Thread(HandleClient);
				thread.Start(client);
			}
		}
		catch (Exception ex)
		{
			Console.WriteLine(ex.ToString());
		}
	}

	/// <summary>
	/// Stops the listener before the accept thread is aborted, and clears both fields.
	/// </summary>
	private void StopListener()
	{
		if (listener != null)
		{
			listener.Stop();
			listener = null;
		}
		if (renderThread != null && renderThread.IsAlive)
		{
			renderThread.Abort();
			renderThread = null;
		}
	}

	/// <summary>
	/// Handles one worker connection. It reads a status message and reports it, then replies with
	/// the next file name or END. After END it reads and reports one final status message.
	/// </summary>
	private void HandleClient(object client)
	{
		Socket socket = (Socket)client;
		string text = FormRunScenario.ReceiveText(socket);
		if (!string.IsNullOrEmpty(text))
		{
			ReportProgress(text);
		}
		if (!TryGetNextFile(out text))
		{
			text = "END";
		}
		FormRunScenario.SendText(socket, text);
		if (text == "END")
		{
			text = FormRunScenario.ReceiveText(socket);
			if (!string.IsNullOrEmpty(text))
			{
				ReportProgress(text);
			}
		}
	}

	/// <summary>
	/// Hands out the next queued file under the form lock. It returns false when the run is idle,
	/// that is finished or stopped, when the queue is exhausted, or when reading the queue fails.
	/// </summary>
	public bool TryGetNextFile(out string fileName)
	{
		try
		{
			Monitor.Enter(this);
			fileName = null;
			if (IsIdle())
			{
				return false;
			}
			try
			{
				if (nextFileIndex < radarFiles.Count)
				{
					fileName = radarFiles[nextFileIndex];
					nextFileIndex++;
					return true;
				}
				return false;
			}
			catch
			{
				return false;
			}
		}
		finally
		{
			Monitor.Exit(this);
		}
	}

	/// <summary>
	/// For polygon layers it sets the method label and, for Both or UF radar, chooses the output.
	/// It falls back to the primary link and selects SQL when the database kind is SQL and the
	/// option is enabled. For Both or UF it also fills the local and shared folder boxes for grid
	/// processing.
	/// </summary>
	private void cmbLayer_SelectedIndexChanged(object sender, EventArgs e)
	{
		TGIS_LayerVector tGIS_LayerVector = (TGIS_LayerVector)(object)formMain.tgis_ViewerWnd_0.Get(cmbLayer.Text);
		if (tGIS_LayerVector == null)
		{
			return;
		}
		if (tGIS_LayerVector.DefaultShapeType == TGIS_ShapeType.Polygon)
		{
			lblMethod.Text = Localizer2.GetLocalizedString("7353");
			if (formMain.radarDataManager.RadarType == RadarDataManager.TRadarType.Both || formMain.radarDataManager.RadarType == RadarDataManager.TRadarType.UF)
			{
				if (selectedLink == null)
				{
					selectedLink = formMain.radarDataManager.PrimaryTimeseriesLink;
				}
				if (formMain.radarDataManager.DatabaseKind == RadarDataManager.DatabaseType.SQL && optSQL.Enabled)
				{
					optSQL.Checked = true;
				}
				else
				{
					optGraph.Checked = true;
				}
				if (optSQL.Checked)
				{
					txtSQL.Text = formMain.radarDataManager.PrimaryTimeseriesLink.FilePath;
				}
				else
				{
					txtSQL.Text = null;
				}
			}
		}
		else
		{
			lblMethod.Text = Localizer2.GetLocalizedString("7354");
		}
		if (formMain.radarDataManager.RadarType != RadarDataManager.TRadarType.Both && formMain.radarDataManager.RadarType != RadarDataManager.TRadarType.UF)
		{
			return;
		}
		txtLyrLocal.Text = Path.GetDirectoryName(tGIS_LayerVector.Path);
		string text = formMain.radarDataManager.LayerSharedName;
		// The stored LayerSharedName survives only when the local folder text is null; otherwise
		// it is replaced by the share lookup or by the fallback.
		if (txtLyrLocal.Text != null)
		{
			text = FindSharedPath(txtLyrLocal.Text);
			if (text == null)
			{
				// Fallback when no share covers the folder: the host UNC root plus the path after
				// the drive colon. For example, "D:\GIS\Layers" becomes "\\HOST\GIS\Layers".
				text = "\\\\" + Dns.GetHostName();
				int num = txtLyrLocal.Text.IndexOf(':');
				if (num > 0)
				{
					text += txtLyrLocal.Text.Substring(num + 1);
				}
			}
		}
		txtLyrShared.Text = text;
		txtRadarlocal.Text = formMain.radarDataManager.OutputRootFolder;
		// A stored RealtimeProductName takes precedence; the derivation runs only when it is
		// empty.
		text = formMain.radarDataManager.RealtimeProductName;
		if (string.IsNullOrEmpty(text) && txtRadarlocal.Text != null)
		{
			text = FindSharedPath(txtRadarlocal.Text);
			if (text == null)
			{
				text = "\\\\" + Dns.GetHostName();
				int num2 = txtRadarlocal.Text.IndexOf(':');
				if (num2 > 0)
				{
					text += txtRadarlocal.Text.Substring(num2 + 1);
				}
			}
		}
		txtRadarShared.Text = text;
	}

	/// <summary>
	/// Looks through the machine's Win32_Share instances via WMI, skipping share names that end in
	/// "$" and share paths shorter than 4 characters. The first share whose path prefixes
	/// localPath, compared case-insensitively, gives the host UNC path plus the remainder. For
	/// example, share Data at "D:\Data" maps "D:\Data\Radar" to "\\HOST\Data\Radar". It returns
	/// null when no share matches.
	/// </summary>
	private string FindSharedPath(string localPath)
	{
		string sharedPath = null;
		using ManagementClass managementClass = new ManagementClass("Win32_Share");
		string uncPrefix = "\\\\" + Dns.GetHostName();
		using ManagementObjectCollection.ManagementObjectEnumerator enumerator = managementClass.GetInstances().GetEnumerator();
		while (enumerator.MoveNext())
		{
			ManagementObject managementObject = (ManagementObject)enumerator.Current;
			string shareName = managementObject["Name"].ToString();
			if (!shareName.EndsWith("$"))
			{
				string sharePath = managementObject["Path"].ToString();
				if (!string.IsNullOrEmpty(sharePath) && sharePath.Length >= 4 && localPath.StartsWith(sharePath, StringComparison.InvariantCultureIgnoreCase))
				{
					uncPrefix = uncPrefix + "\\" + shareName;
					if (sharePath.Length < localPath.Length)
					{
						sharedPath = uncPrefix + localPath.Substring(sharePath.Length);
						return sharedPath;
					}
					sharedPath = uncPrefix;
					return sharedPath;
				}
			}
		}
		return sharedPath;
	}

	/// <summary>
	/// Only optGraph is subscribed, but its CheckedChanged fires on every switch between the two
	/// options. SQL-only controls follow optSQL, and statistics follow optGraph.
	/// </summary>
	private void optGraph_CheckedChanged(object sender, EventArgs e)
	{
		txtSQL.Enabled = optSQL.Checked;
		btnBrowseSQL.Enabled = (btnOpenSQL.Enabled = optSQL.Checked);
		chkGrid.Enabled = optSQL.Checked;
		chkCalculateStatistics.Enabled = optGraph.Checked;
		UpdateLayout();
	}

	/// <summary>
	/// Applies only to Both and UF radar. It shows the graph panel or, when grid computing is
	/// checked, the grid panel. The status label, OK and Cancel are placed 6 pixels below the
	/// lowest visible element, and the form is fitted to Cancel.
	/// </summary>
	private void UpdateLayout()
	{
		if (formMain.radarDataManager.RadarType != RadarDataManager.TRadarType.Both && formMain.radarDataManager.RadarType != RadarDataManager.TRadarType.UF)
		{
			return;
		}
		int num;
		if (optSQL.Checked)
		{
			pnlGraph.Visible = false;
			pnlGrid.Visible = chkGrid.Checked;
			num = ((!pnlGrid.Visible) ? (chkGrid.Bounds.Bottom + 6) : (pnlGrid.Bounds.Bottom + 6));
		}
		else
		{
			pnlGraph.Visible = true;
			pnlGrid.Visible = false;
			num = pnlGraph.Bounds.Bottom + 6;
		}
		lblCheck.Location = new Point(lblCheck.Location.X, num);
		btnOK.Location = new Point(btnOK.Location.X, num);
		btnCancel.Location = new Point(btnCancel.Location.X, num);
		ClientSize = new Size(btnCancel.Bounds.Right + 12, btnCancel.Bounds.Bottom + 12);
	}

	/// <summary>
	/// The Tag holds the index set by FillComputerList, so it matches computers. Clicking a row
	/// writes that computer's collected error messages to the log.
	/// </summary>
	private void lstComputers_ItemClick(object sender, NGalleryItemEventArgs e)
	{
		int num = (int)e.Item.Label.Tag;
		if (num >= 0 && num < computers.Count && computers[num].messages != null)
		{
			string text = computers[num].messages.ToString();
			if (!string.IsNullOrEmpty(text))
			{
				formMain.WriteLogMessage(text, AppConstants.ApplicationTitle);
			}
		}
	}

	/// <summary>
	/// Lets the setup dialog edit the current link, or adopts the dialog's link when none exists.
	/// On OK the series is loaded from the link into a new file entry, which replaces the project
	/// file, then the graph and the project are refreshed.
	/// </summary>
	private void btnOpenSQL_Click(object sender, EventArgs e)
	{
		try
		{
			FormOpenSQL formOpenSQL = new FormOpenSQL(37);
			formOpenSQL.currentLink = selectedLink;
			DialogResult dialogResult = formOpenSQL.ShowDialog();
			if (selectedLink == null)
			{
				selectedLink = formOpenSQL.currentLink;
			}
			formOpenSQL.Dispose();
			formOpenSQL = null;
			if (dialogResult == DialogResult.OK)
			{
				TimeseriesSqlLoader loader = new TimeseriesSqlLoader(formMain, true);
				txtSQL.Text = selectedLink.FilePath;
				FileType fileType = FileType.FromPath(null);
				if (loader.LoadTimeseries(selectedLink, fileType))
				{
					formMain.GetContext().ReplaceFile(fileType);
					formMain.Graph.RefreshView(true);
					formMain.radarDataManager.RequestProjectRefresh();
				}
			}
		}
		catch (Exception ex)
		{
			AppHelpers.ShowErrorDialog(ex, null);
		}
	}

	/// <summary>
	/// Picks a link file, remembers its folder under location key 37, and loads the link from it,
	/// creating a link first when none exists.
	/// </summary>
	private void btnBrowseSQL_Click(object sender, EventArgs e)
	{
		OpenFileDialog openFileDialog = new OpenFileDialog();
		try
		{
			string filter = Localizer2.GetLocalizedString("256");
			openFileDialog.Filter = filter;
			openFileDialog.InitialDirectory = formMain.locationPaths.GetPath(37);
			openFileDialog.CheckFileExists = true;
			openFileDialog.Title = btnOpenSQL.Text;
			if (openFileDialog.ShowDialog() == DialogResult.OK)
			{
				txtSQL.Text = openFileDialog.FileName;
				formMain.locationPaths.SetPath(37, Path.GetDirectoryName(openFileDialog.FileName));
				if (selectedLink == null)
				{
					selectedLink = new TimeseriesLink();
				}
				selectedLink.LoadFromFile(openFileDialog.FileName);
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

	protected override void Dispose(bool disposing)
	{
		if (disposing && components != null)
		{
			components.Dispose();
		}
		base.Dispose(disposing);
	}

	/// <summary>
	/// Creates the controls at fixed designer positions. The constructor later moves or relabels
	/// many of them: pnlResults and pnlGraph are repositioned, texts are localized, and the
	/// 1458-wide client size is recomputed. The OK click and FormClosing handlers are also attached
	/// here.
	/// </summary>
	private void InitializeComponent()
	{
		this.btnOK = new Nevron.UI.WinForm.Controls.NButton();
		this.optGraph = new Nevron.UI.WinForm.Controls.NRadioButton();
		this.optSQL = new Nevron.UI.WinForm.Controls.NRadioButton();
		this.chkCalculateStatistics = new Nevron.UI.WinForm.Controls.NCheckBox();
		this.lblTitle = new System.Windows.Forms.Label();
		this.pnlGrid = new System.Windows.Forms.Panel();
		this.label1 = new System.Windows.Forms.Label();
		this.label2 = new System.Windows.Forms.Label();
		this.txtRadarShared = new CaptionTextBox();
		this.txtRadarlocal = new CaptionTextBox();
		this.label11 = new System.Windows.Forms.Label();
		this.label12 = new System.Windows.Forms.Label();
		this.txtLyrShared = new CaptionTextBox();
		this.txtLyrLocal = new CaptionTextBox();
		this.btnGrid = new Nevron.UI.WinForm.Controls.NButton();
		this.chkGrid = new Nevron.UI.WinForm.Controls.NCheckBox();
		this.label3 = new System.Windows.Forms.Label();
		this.label4 = new System.Windows.Forms.Label();
		this.cmbLayer = new ComboBoxWithDefaultText();
		this.lblMethod = new System.Windows.Forms.Label();
		this.pnlResults = new System.Windows.Forms.Panel();
		this.lblFinishedFiles = new System.Windows.Forms.Label();
		this.label5 = new System.Windows.Forms.Label();
		this.lblTotalFiles = new System.Windows.Forms.Label();
		this.lstComputers = new Nevron.UI.WinForm.Controls.NGalleryPanel();
		this.label15 = new System.Windows.Forms.Label();
		this.lblTotalRemainTime = new System.Windows.Forms.Label();
		this.lblTotalCompTime = new System.Windows.Forms.Label();
		this.label17 = new System.Windows.Forms.Label();
		this.barTotal = new Nevron.UI.WinForm.Controls.NProgressBar();
		this.lblProgress = new System.Windows.Forms.Label();
		this.lblCheck = new System.Windows.Forms.Label();
		this.btnCancel = new Nevron.UI.WinForm.Controls.NButton();
		this.pnlGraph = new System.Windows.Forms.Panel();
		this.txtTimeStep = new CaptionTextBox();
		this.lblMins = new System.Windows.Forms.Label();
		this.optFollowing = new Nevron.UI.WinForm.Controls.NRadioButton();
		this.optPreceding = new Nevron.UI.WinForm.Controls.NRadioButton();
		this.lblGraphMethod = new System.Windows.Forms.Label();
		this.chkFixStep = new Nevron.UI.WinForm.Controls.NCheckBox();
		this.btnOpenSQL = new Nevron.UI.WinForm.Controls.NButton();
		this.btnBrowseSQL = new Nevron.UI.WinForm.Controls.NButton();
		this.txtSQL = new CaptionTextBox();
		this.chkCalibratedByRealtimeTS = new Nevron.UI.WinForm.Controls.NCheckBox();
		this.pnlGrid.SuspendLayout();
		this.pnlResults.SuspendLayout();
		((System.ComponentModel.ISupportInitialize)this.lstComputers).BeginInit();
		this.pnlGraph.SuspendLayout();
		base.SuspendLayout();
		this.btnOK.Location = new System.Drawing.Point(289, 460);
		this.btnOK.Name = "btnOK";
		this.btnOK.Size = new System.Drawing.Size(75, 23);
		this.btnOK.TabIndex = 18;
		this.btnOK.Text = "&OK";
		this.btnOK.UseVisualStyleBackColor = false;
		this.btnOK.Click += new System.EventHandler(btnOK_Click);
		this.optGraph.ButtonProperties.BorderOffset = 2;
		this.optGraph.Checked = true;
		this.optGraph.Location = new System.Drawing.Point(39, 128);
		this.optGraph.Name = "optGraph";
		this.optGraph.Size = new System.Drawing.Size(297, 20);
		this.optGraph.TabIndex = 2;
		this.optGraph.TabStop = true;
		this.optGraph.Text = "Graph panel";
		this.optGraph.UseVisualStyleBackColor = true;
		this.optSQL.ButtonProperties.BorderOffset = 2;
		this.optSQL.Location = new System.Drawing.Point(39, 199);
		this.optSQL.Name = "optSQL";
		this.optSQL.Size = new System.Drawing.Size(297, 20);
		this.optSQL.TabIndex = 3;
		this.optSQL.TabStop = true;
		this.optSQL.Text = "SQL database";
		this.optSQL.UseVisualStyleBackColor = true;
		this.chkCalculateStatistics.ButtonProperties.BorderOffset = 2;
		this.chkCalculateStatistics.Enabled = false;
		this.chkCalculateStatistics.Location = new System.Drawing.Point(57, 174);
		this.chkCalculateStatistics.Name = "chkCalculateStatistics";
		this.chkCalculateStatistics.Size = new System.Drawing.Size(333, 19);
		this.chkCalculateStatistics.TabIndex = 4;
		this.chkCalculateStatistics.Text = "Calculate statistics (max, min, total - for polygon layers only)";
		this.lblTitle.AutoSize = true;
		this.lblTitle.Location = new System.Drawing.Point(15, 19);
		this.lblTitle.Name = "lblTitle";
		this.lblTitle.Size = new System.Drawing.Size(65, 13);
		this.lblTitle.TabIndex = 124;
		this.lblTitle.Text = "place holder";
		this.pnlGrid.Controls.Add(this.label1);
		this.pnlGrid.Controls.Add(this.label2);
		this.pnlGrid.Controls.Add(this.txtRadarShared);
		this.pnlGrid.Controls.Add(this.txtRadarlocal);
		this.pnlGrid.Controls.Add(this.label11);
		this.pnlGrid.Controls.Add(this.label12);
		this.pnlGrid.Controls.Add(this.txtLyrShared);
		this.pnlGrid.Controls.Add(this.txtLyrLocal);
		this.pnlGrid.Controls.Add(this.btnGrid);
		this.pnlGrid.Location = new System.Drawing.Point(51, 272);
		this.pnlGrid.Name = "pnlGrid";
		this.pnlGrid.Size = new System.Drawing.Size(379, 182);
		this.pnlGrid.TabIndex = 9;
		this.label1.AutoSize = true;
		this.label1.Location = new System.Drawing.Point(3, 117);
		this.label1.Name = "label1";
		this.label1.Size = new System.Drawing.Size(183, 13);
		this.label1.TabIndex = 58;
		this.label1.Text = "Shared folder name (radar repository):";
		this.label2.AutoSize = true;
		this.label2.Location = new System.Drawing.Point(3, 80);
		this.label2.Name = "label2";
		this.label2.Size = new System.Drawing.Size(203, 13);
		this.label2.TabIndex = 59;
		this.label2.Text = "Shared folder local path (radar repository):";
		this.txtRadarShared.Caption = null;
		this.txtRadarShared.SetPasteFilterEnabled(false);
		this.txtRadarShared.Location = new System.Drawing.Point(6, 133);
		this.txtRadarShared.Name = "txtRadarShared";
		this.txtRadarShared.Size = new System.Drawing.Size(366, 18);
		this.txtRadarShared.TabIndex = 13;
		this.txtRadarlocal.Caption = null;
		this.txtRadarlocal.SetPasteFilterEnabled(false);
		this.txtRadarlocal.Location = new System.Drawing.Point(6, 96);
		this.txtRadarlocal.Name = "txtRadarlocal";
		this.txtRadarlocal.Size = new System.Drawing.Size(366, 18);
		this.txtRadarlocal.TabIndex = 12;
		this.label11.AutoSize = true;
		this.label11.Location = new System.Drawing.Point(3, 43);
		this.label11.Name = "label11";
		this.label11.Size = new System.Drawing.Size(133, 13);
		this.label11.TabIndex = 54;
		this.label11.Text = "Shared folder name (layer):";
		this.label12.AutoSize = true;
		this.label12.Location = new System.Drawing.Point(3, 6);
		this.label12.Name = "label12";
		this.label12.Size = new System.Drawing.Size(153, 13);
		this.label12.TabIndex = 55;
		this.label12.Text = "Shared folder local path (layer):";
		this.txtLyrShared.Caption = null;
		this.txtLyrShared.SetPasteFilterEnabled(false);
		this.txtLyrShared.Location = new System.Drawing.Point(6, 59);
		this.txtLyrShared.Name = "txtLyrShared";
		this.txtLyrShared.Size = new System.Drawing.Size(366, 18);
		this.txtLyrShared.TabIndex = 11;
		this.txtLyrLocal.Caption = null;
		this.txtLyrLocal.SetPasteFilterEnabled(false);
		this.txtLyrLocal.Location = new System.Drawing.Point(6, 22);
		this.txtLyrLocal.Name = "txtLyrLocal";
		this.txtLyrLocal.Size = new System.Drawing.Size(366, 18);
		this.txtLyrLocal.TabIndex = 10;
		this.btnGrid.Location = new System.Drawing.Point(6, 157);
		this.btnGrid.Name = "btnGrid";
		this.btnGrid.Size = new System.Drawing.Size(130, 23);
		this.btnGrid.TabIndex = 14;
		this.btnGrid.Text = "Grid computers...";
		this.btnGrid.UseVisualStyleBackColor = false;
		this.chkGrid.ButtonProperties.BorderOffset = 2;
		this.chkGrid.Location = new System.Drawing.Point(57, 253);
		this.chkGrid.Name = "chkGrid";
		this.chkGrid.Size = new System.Drawing.Size(274, 17);
		this.chkGrid.TabIndex = 8;
		this.chkGrid.Text = "Use computational grid";
		this.label3.AutoSize = true;
		this.label3.Location = new System.Drawing.Point(15, 111);
		this.label3.Name = "label3";
		this.label3.Size = new System.Drawing.Size(54, 13);
		this.label3.TabIndex = 127;
		this.label3.Text = "Output to:";
		this.label4.AutoSize = true;
		this.label4.Location = new System.Drawing.Point(15, 61);
		this.label4.Name = "label4";
		this.label4.Size = new System.Drawing.Size(36, 13);
		this.label4.TabIndex = 128;
		this.label4.Text = "Layer:";
		this.cmbLayer.DefaultText = null;
		this.cmbLayer.ListProperties.CheckBoxDataMember = "";
		this.cmbLayer.ListProperties.DataSource = null;
		this.cmbLayer.ListProperties.DisplayMember = "";
		this.cmbLayer.Location = new System.Drawing.Point(57, 58);
		this.cmbLayer.Name = "cmbLayer";
		this.cmbLayer.Size = new System.Drawing.Size(278, 21);
		this.cmbLayer.TabIndex = 1;
		this.lblMethod.AutoSize = true;
		this.lblMethod.Location = new System.Drawing.Point(15, 86);
		this.lblMethod.Name = "lblMethod";
		this.lblMethod.Size = new System.Drawing.Size(46, 13);
		this.lblMethod.TabIndex = 130;
		this.lblMethod.Text = "Method:";
		this.pnlResults.Controls.Add(this.lblFinishedFiles);
		this.pnlResults.Controls.Add(this.label5);
		this.pnlResults.Controls.Add(this.lblTotalFiles);
		this.pnlResults.Controls.Add(this.lstComputers);
		this.pnlResults.Controls.Add(this.label15);
		this.pnlResults.Controls.Add(this.lblTotalRemainTime);
		this.pnlResults.Controls.Add(this.lblTotalCompTime);
		this.pnlResults.Controls.Add(this.label17);
		this.pnlResults.Controls.Add(this.barTotal);
		this.pnlResults.Controls.Add(this.lblProgress);
		this.pnlResults.Location = new System.Drawing.Point(512, 12);
		this.pnlResults.Name = "pnlResults";
		this.pnlResults.Size = new System.Drawing.Size(456, 422);
		this.pnlResults.TabIndex = 1;
		this.lblFinishedFiles.AutoSize = true;
		this.lblFinishedFiles.Location = new System.Drawing.Point(346, 79);
		this.lblFinishedFiles.Name = "lblFinishedFiles";
		this.lblFinishedFiles.Size = new System.Drawing.Size(65, 13);
		this.lblFinishedFiles.TabIndex = 141;
		this.lblFinishedFiles.Text = "place holder";
		this.label5.AutoSize = true;
		this.label5.Location = new System.Drawing.Point(240, 79);
		this.label5.Name = "label5";
		this.label5.Size = new System.Drawing.Size(100, 13);
		this.label5.TabIndex = 140;
		this.label5.Text = "Total file competed:";
		this.lblTotalFiles.AutoSize = true;
		this.lblTotalFiles.Location = new System.Drawing.Point(240, 58);
		this.lblTotalFiles.Name = "lblTotalFiles";
		this.lblTotalFiles.Size = new System.Drawing.Size(65, 13);
		this.lblTotalFiles.TabIndex = 139;
		this.lblTotalFiles.Text = "place holder";
		this.lstComputers.Location = new System.Drawing.Point(3, 99);
		this.lstComputers.Name = "lstComputers";
		this.lstComputers.ShadowInfo.Draw = false;
		this.lstComputers.Size = new System.Drawing.Size(438, 318);
		this.lstComputers.TabIndex = 3;
		this.label15.AutoSize = true;
		this.label15.Location = new System.Drawing.Point(3, 79);
		this.label15.Name = "label15";
		this.label15.Size = new System.Drawing.Size(142, 13);
		this.label15.TabIndex = 137;
		this.label15.Text = "Total approx. time remaining:";
		this.lblTotalRemainTime.AutoSize = true;
		this.lblTotalRemainTime.Location = new System.Drawing.Point(155, 79);
		this.lblTotalRemainTime.Name = "lblTotalRemainTime";
		this.lblTotalRemainTime.Size = new System.Drawing.Size(65, 13);
		this.lblTotalRemainTime.TabIndex = 136;
		this.lblTotalRemainTime.Text = "place holder";
		this.lblTotalCompTime.AutoSize = true;
		this.lblTotalCompTime.Location = new System.Drawing.Point(155, 58);
		this.lblTotalCompTime.Name = "lblTotalCompTime";
		this.lblTotalCompTime.Size = new System.Drawing.Size(65, 13);
		this.lblTotalCompTime.TabIndex = 134;
		this.lblTotalCompTime.Text = "place holder";
		this.label17.AutoSize = true;
		this.label17.Location = new System.Drawing.Point(3, 58);
		this.label17.Name = "label17";
		this.label17.Size = new System.Drawing.Size(125, 13);
		this.label17.TabIndex = 135;
		this.label17.Text = "Total computational time:";
		this.barTotal.Location = new System.Drawing.Point(3, 31);
		this.barTotal.Name = "barTotal";
		this.barTotal.Properties.Segments = true;
		this.barTotal.Properties.SegmentStep = 10;
		this.barTotal.Properties.ShowText = true;
		this.barTotal.Properties.Style = Nevron.UI.WinForm.Controls.ProgressBarStyle.Continuous;
		this.barTotal.Size = new System.Drawing.Size(438, 20);
		this.barTotal.TabIndex = 2;
		this.lblProgress.AutoSize = true;
		this.lblProgress.Location = new System.Drawing.Point(3, 15);
		this.lblProgress.Name = "lblProgress";
		this.lblProgress.Size = new System.Drawing.Size(77, 13);
		this.lblProgress.TabIndex = 132;
		this.lblProgress.Text = "Total progress:";
		this.lblCheck.AutoSize = true;
		this.lblCheck.Location = new System.Drawing.Point(15, 462);
		this.lblCheck.Name = "lblCheck";
		this.lblCheck.Size = new System.Drawing.Size(65, 13);
		this.lblCheck.TabIndex = 132;
		this.lblCheck.Text = "place holder";
		this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
		this.btnCancel.Location = new System.Drawing.Point(370, 460);
		this.btnCancel.Name = "btnCancel";
		this.btnCancel.Size = new System.Drawing.Size(75, 23);
		this.btnCancel.TabIndex = 19;
		this.btnCancel.Text = "Cancel";
		this.btnCancel.UseVisualStyleBackColor = false;
		this.pnlGraph.Controls.Add(this.txtTimeStep);
		this.pnlGraph.Controls.Add(this.lblMins);
		this.pnlGraph.Controls.Add(this.optFollowing);
		this.pnlGraph.Controls.Add(this.optPreceding);
		this.pnlGraph.Controls.Add(this.lblGraphMethod);
		this.pnlGraph.Controls.Add(this.chkFixStep);
		this.pnlGraph.Location = new System.Drawing.Point(1001, 252);
		this.pnlGraph.Name = "pnlGraph";
		this.pnlGraph.Size = new System.Drawing.Size(378, 98);
		this.pnlGraph.TabIndex = 9;
		this.txtTimeStep.Caption = null;
		this.txtTimeStep.SetPasteFilterEnabled(false);
		this.txtTimeStep.Location = new System.Drawing.Point(196, 71);
		this.txtTimeStep.Name = "txtTimeStep";
		this.txtTimeStep.Size = new System.Drawing.Size(72, 18);
		this.txtTimeStep.TabIndex = 13;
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
		this.optFollowing.TabIndex = 11;
		this.optFollowing.TabStop = true;
		this.optFollowing.Text = "Following interval values";
		this.optPreceding.ButtonProperties.BorderOffset = 2;
		this.optPreceding.Location = new System.Drawing.Point(36, 21);
		this.optPreceding.Name = "optPreceding";
		this.optPreceding.Size = new System.Drawing.Size(178, 21);
		this.optPreceding.TabIndex = 10;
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
		this.chkFixStep.TabIndex = 12;
		this.chkFixStep.Text = "Interpolate to a fixed timestep of";
		this.btnOpenSQL.Location = new System.Drawing.Point(355, 223);
		this.btnOpenSQL.Name = "btnOpenSQL";
		this.btnOpenSQL.Size = new System.Drawing.Size(75, 23);
		this.btnOpenSQL.TabIndex = 7;
		this.btnOpenSQL.Text = "Setup...";
		this.btnOpenSQL.UseVisualStyleBackColor = false;
		this.btnBrowseSQL.Location = new System.Drawing.Point(274, 223);
		this.btnBrowseSQL.Name = "btnBrowseSQL";
		this.btnBrowseSQL.Size = new System.Drawing.Size(75, 23);
		this.btnBrowseSQL.TabIndex = 6;
		this.btnBrowseSQL.Text = "Browse...";
		this.btnBrowseSQL.UseVisualStyleBackColor = false;
		this.txtSQL.Caption = null;
		this.txtSQL.SetPasteFilterEnabled(false);
		this.txtSQL.Location = new System.Drawing.Point(57, 225);
		this.txtSQL.Name = "txtSQL";
		this.txtSQL.Size = new System.Drawing.Size(211, 18);
		this.txtSQL.TabIndex = 5;
		this.chkCalibratedByRealtimeTS.ButtonProperties.BorderOffset = 2;
		this.chkCalibratedByRealtimeTS.Location = new System.Drawing.Point(57, 149);
		this.chkCalibratedByRealtimeTS.Name = "chkCalibratedByRealtimeTS";
		this.chkCalibratedByRealtimeTS.Size = new System.Drawing.Size(283, 19);
		this.chkCalibratedByRealtimeTS.TabIndex = 3;
		this.chkCalibratedByRealtimeTS.Text = "Calibrated by real-time raingage time series";
		base.AcceptButton = this.btnOK;
		base.AutoScaleDimensions = new System.Drawing.SizeF(6f, 13f);
		base.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
		base.CancelButton = this.btnCancel;
		base.ClientSize = new System.Drawing.Size(1458, 495);
		base.Controls.Add(this.chkCalibratedByRealtimeTS);
		base.Controls.Add(this.btnOpenSQL);
		base.Controls.Add(this.btnBrowseSQL);
		base.Controls.Add(this.txtSQL);
		base.Controls.Add(this.pnlGraph);
		base.Controls.Add(this.btnCancel);
		base.Controls.Add(this.lblCheck);
		base.Controls.Add(this.pnlResults);
		base.Controls.Add(this.lblMethod);
		base.Controls.Add(this.cmbLayer);
		base.Controls.Add(this.label4);
		base.Controls.Add(this.label3);
		base.Controls.Add(this.pnlGrid);
		base.Controls.Add(this.chkGrid);
		base.Controls.Add(this.lblTitle);
		base.Controls.Add(this.chkCalculateStatistics);
		base.Controls.Add(this.optSQL);
		base.Controls.Add(this.optGraph);
		base.Controls.Add(this.btnOK);
		this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.Fixed3D;
		this.MaximizeBox = false;
		this.MinimizeBox = false;
		base.Name = "FormCreateTS";
		this.ShowIcon = false;
		this.ShowInTaskbar = false;
		this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
		this.Text = "Create Rainfall Time Series";
		base.FormClosing += new System.Windows.Forms.FormClosingEventHandler(CreateTimeSeriesForm_FormClosing);
		this.pnlGrid.ResumeLayout(false);
		this.pnlGrid.PerformLayout();
		this.pnlResults.ResumeLayout(false);
		this.pnlResults.PerformLayout();
		((System.ComponentModel.ISupportInitialize)this.lstComputers).EndInit();
		this.pnlGraph.ResumeLayout(false);
		this.pnlGraph.PerformLayout();
		base.ResumeLayout(false);
		base.PerformLayout();
	}
}
