/*
 * Runs one SWMM or EPANET simulation for a project file inside a progress window, then shows its
 * outcome and continuity errors. The previous report and output are first moved aside as backups.
 * The engine then runs either in-process, stepped on this window's thread with
 * Application.DoEvents keeping the buttons responsive, or in a separate runswmm5.exe process that
 * reports back through copy-data window messages handled in WndProc. Both paths feed
 * UpdateProgress, which drives the labels, the taskbar progress and a rate graph, and both end in
 * FinishRun. FinishRun either closes the window with a notification popup or, after a stop, shows
 * a summary that can restore the backups or keep the partial results.
 */
using Gigasoft.ProEssentials;
using Nevron.UI.WinForm.Controls;
using PCSWMM;
using PCSWMM.EPANET;
using PCSWMM.Properties;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Utility = PCSWMM.Utility;

public class FormRunSWMM5 : Form
{
	/// <summary>
	/// Packet kinds carried in ProgressPacket.Kind between this window and the runner: 1 to 7
	/// arrive in WndProc and 8 and 9 go out through SendStopRequest and SendPauseRequest. Those
	/// methods use the literal values, so a change here must be made there too.
	/// </summary>
	internal const int TimeStepMessage = 1;

	internal const int RunFinishedMessage = 2;

	internal const int SurfaceRunoffMessage = 3;

	internal const int FlowRoutingMessage = 4;

	internal const int QualityRoutingMessage = 5;

	internal const int ProcessHandleMessage = 6;

	internal const int RunStartedMessage = 7;

	internal const int StopMessage = 8;

	internal const int PauseMessage = 9;

	/// <summary>
	/// Shared by all instances: filled once per process by ShufflePhrases on the first Load, then
	/// cycled by ShowNextPhrase. It stays null when ShufflePhrases returns early, which makes
	/// ShowNextPhrase do nothing.
	/// </summary>
	private static string[] statusPhrases;

	private static int phraseIndex;

	public const long SecondsPerDay = 86400L;

	/// <summary>
	/// Set by the Stop button and also after a runner-driven finish. The in-process step loops,
	/// WaitForRunner and Runner_Exited all poll it, and ResetRunState clears it at the start of
	/// each run.
	/// </summary>
	private bool stopRequested;

	private double simulationSeconds;

	private DateTime startDate;

	private DateTime runStartTime;

	private FormMain mainForm;

	private TBaseProject project;

	private ProjectFile projectFile;

	/// <summary>
	/// Result read by the caller: -1 until a run ends and on failure, -100 after a stop, 0 on
	/// success, otherwise the engine or runner error code.
	/// </summary>
	internal long ExitCode;

	private float runoffError;

	private float flowError;

	private float qualityError;

	private bool suppressPopup;

	/// <summary>
	/// The previous run's report and output, moved aside by BackupPreviousOutputs with the .~rpt
	/// and .~out extensions; RollbackResults moves them back.
	/// </summary>
	private string backupReportPath;

	private string backupOutputPath;

	/// <summary>
	/// Set only by RollbackResults, telling the caller that the outputs now on disk are the earlier
	/// ones.
	/// </summary>
	internal bool RolledBack;

	/// <summary>
	/// True when the run lasts more than 600 seconds, so taskbar progress counts minutes instead of
	/// seconds; progressMaximum uses the same unit.
	/// </summary>
	private bool progressInMinutes;

	/// <summary>
	/// Latched after any taskbar call throws so later calls are skipped; cleared per run in
	/// ResetRunState.
	/// </summary>
	private bool taskbarFailed;

	private int progressMaximum;

	private DateTime lastUpdateTime;

	private double lastElapsedDays;

	/// <summary>
	/// The last ten simulated-hours-per-second samples, averaged by UpdateProgress to smooth the
	/// plotted rate.
	/// </summary>
	private List<double> recentRates;

	private Pesgo graph;

	private HighlightableButton btnPause;

	private bool isPaused;

	private string originalTitle;

	internal const int CopyDataMessage = 74;

	/// <summary>
	/// Set when the runner sends kind 7. While it is default its year is 1, which keeps
	/// WaitForRunner's five-minute timeout off.
	/// </summary>
	private DateTime runnerStartedTime;

	/// <summary>
	/// Optional text sink shared across instances; when set, UpdateProgress mirrors progress to it
	/// as day and hour lines.
	/// </summary>
	private static Action<string> outputWriter;

	/// <summary>
	/// Window handle of the runner process, learned from a kind 6 packet; zero means there is no
	/// runner yet to send stop or pause to.
	/// </summary>
	private nint runnerHandle = IntPtr.Zero;

	/// <summary>
	/// Last whole simulated hour written through outputWriter; -1 means the header line has not
	/// been written yet.
	/// </summary>
	private int lastReportedHour = -1;

	private System.ComponentModel.IContainer components;

	private NGroupBox grpResults;

	private Label lblPercentComplete;

	private NButton btnOK;

	private Panel Frame2;

	private Label lblQualityRouting;

	private Label lblFlowRouting;

	private Label lblSurfaceRunoff;

	private Label lbl3;

	private Label lbl2;

	private Label lbl1;

	private Label lblSummary;

	private PictureBox picBox;

	private Label lblPeriod;

	private Label lblRemaining;

	private NCheckBox chkRollback;

	private Label lblVersion2;

	private Panel pnlRun;

	private Label lblVersionNumber;

	private Panel pnlGraph;

	private NButton btnStop;

	private Label lblDuration;

	private Label lblRemainingTime;

	private Label lblTitle;

	private Label lblVersion;

	private Label lblElapsedTime;

	private Label lblComputeTime;

	private NButton btnMin;

	private NCheckBox chkKeepCurrent;

	/// <summary>
	/// The window opens on the run panel only. Frame2 and OK stay hidden until ShowFailure or
	/// ShowSummary, and the two check boxes stay hidden until FinishRun or ShowFailure find the
	/// files they act on.
	/// </summary>
	public FormRunSWMM5(FormMain owner, TBaseProject baseProject, ProjectFile file, bool silent)
	{
		base.Owner = owner;
		mainForm = owner;
		project = baseProject;
		projectFile = file;
		suppressPopup = silent;
		RolledBack = false;
		recentRates = new List<double>();
		InitializeComponent();
		CreateGraph();
		CreatePauseButton();
		lblRemaining.Text = Localizer2.GetLocalizedString("1199");
		lblPercentComplete.Text = Localizer2.GetLocalizedString("1192");
		grpResults.Text = Localizer2.GetLocalizedString("1233");
		lbl3.Text = Localizer2.GetLocalizedString("1234");
		lbl2.Text = Localizer2.GetLocalizedString("1235");
		lbl1.Text = Localizer2.GetLocalizedString("1530") + AppConstants.ColonSeparator();
		btnOK.Text = Localizer2.GetLocalizedString("66");
		lblSummary.Text = Localizer2.GetLocalizedString("321");
		lblVersion2.Text = (lblVersion.Text = Localizer2.GetLocalizedString("486") + AppConstants.ColonSeparator());
		lblTitle.Text = (lblVersionNumber.Text = (lblPeriod.Text = string.Empty));
		lblDuration.Text = Localizer2.GetLocalizedString("1238");
		lblRemainingTime.Text = Localizer2.GetLocalizedString("1239");
		btnStop.Text = Localizer2.GetLocalizedString("1201");
		lblElapsedTime.Text = Localizer2.GetLocalizedString("1240");
		Text = Localizer2.GetLocalizedString("1182");
		if (mainForm.IsEpanetEngine())
		{
			ApplyEpanetCaptions();
		}
		else
		{
			lblVersion2.Text = lblVersion2.Text + " " + SwmmVersions.GetName(file.swmmVersion);
		}
		FormMain.ApplyButtonTheme(this);
		ShowIcon = false;
		ShowInTaskbar = false;
		picBox.BackgroundImage = Resources.error;
		picBox.BackgroundImageLayout = ImageLayout.Center;
		Size = AppHelpers.ScaleDimensions(311, 268);
		// Built from the same extensions BackupPreviousOutputs uses, so rollback and cleanup find
		// the files it moved.
		backupReportPath = Path.ChangeExtension(file.ReportFilePath, ".~rpt");
		backupOutputPath = Path.ChangeExtension(file.OutputFilePath, ".~out");
		chkRollback.Text = Localizer2.GetLocalizedString("1241");
		chkKeepCurrent.Text = Localizer2.GetLocalizedString("9622");
		AppHelpers.ResizeCheckAndRadioButtons(Frame2);
		chkRollback.Visible = false;
		chkRollback.Location = AppHelpers.ScalePoint(11, 58);
		chkKeepCurrent.Visible = false;
		chkKeepCurrent.Location = new Point(chkRollback.Location.X, chkRollback.Bounds.Bottom + 12);
		chkRollback.CheckedChanged += chkRollback_CheckedChanged;
		chkKeepCurrent.CheckedChanged += chkKeepCurrent_CheckedChanged;
		pnlRun.Location = new Point(0, 0);
		Frame2.Location = AppHelpers.ScalePoint(12, 12);
		// Height leaves room for one button row under the run panel: a 6 px gap, the button height
		// and a 12 px margin.
		ClientSize = new Size(pnlRun.Size.Width, pnlRun.Bounds.Bottom + 6 + btnOK.Height + 12);
		Frame2.Visible = false;
		btnOK.Visible = false;
		btnStop.Click += btnStop_Click;
		// Value labels start 12 px right of the widest of the three caption labels, so the columns
		// line up whatever length the localized captions have.
		int valueLeft = lblDuration.Bounds.Right;
		if (lblRemainingTime.Bounds.Right > valueLeft)
		{
			valueLeft = lblRemainingTime.Bounds.Right;
		}
		if (lblVersion.Bounds.Right > valueLeft)
		{
			valueLeft = lblVersion.Bounds.Right;
		}
		valueLeft += 12;
		lblPeriod.Location = new Point(valueLeft, lblPeriod.Location.Y);
		lblRemaining.Location = new Point(valueLeft, lblRemaining.Location.Y);
		lblVersionNumber.Location = new Point(valueLeft, lblVersionNumber.Location.Y);
		lblComputeTime.Location = new Point(valueLeft, lblComputeTime.Location.Y);
		btnMin.Text = Localizer2.GetLocalizedString("1200");
		btnMin.Click += btnMin_Click;
		base.KeyPress += FormRunSWMM5_KeyPress;
		base.MaximizeBox = (base.MinimizeBox = false);
		// Called last, after the pause button exists and the client size is final, because it
		// centres the buttons on ClientSize.Width.
		LayoutButtons();
	}

	/// <summary>
	/// Centres Minimize, Pause (SWMM only) and Stop as one row under the run panel. With three 75
	/// px buttons and gap g the row is 225 + 2g wide and starts at (ClientSize.Width - 225 - 2g) /
	/// 2; each next button starts its predecessor's width plus g further right.
	/// </summary>
	private void LayoutButtons()
	{
		int buttonsWidth = btnMin.Width + LayoutHelpers.ControlGap + btnStop.Width;
		int buttonTop = pnlRun.Bounds.Bottom + LayoutHelpers.ControlGap;
		if (mainForm.IsSwmmEngine())
		{
			btnPause.Visible = true;
			buttonsWidth = buttonsWidth + btnPause.Width + LayoutHelpers.ControlGap;
		}
		else
		{
			btnPause.Visible = false;
		}
		buttonsWidth = (base.ClientSize.Width - buttonsWidth) / 2;
		btnMin.Location = new Point(buttonsWidth, buttonTop);
		buttonsWidth = buttonsWidth + btnMin.Width + LayoutHelpers.ControlGap;
		if (mainForm.IsSwmmEngine())
		{
			btnPause.Location = new Point(buttonsWidth, buttonTop);
			buttonsWidth = buttonsWidth + btnPause.Width + LayoutHelpers.ControlGap;
		}
		btnStop.Location = new Point(buttonsWidth, buttonTop);
	}

	/// <summary>
	/// Made in code, sized like Stop and added straight to the form so LayoutButtons can place it
	/// beside the designer buttons.
	/// </summary>
	private void CreatePauseButton()
	{
		isPaused = false;
		btnPause = new HighlightableButton();
		btnPause.Size = btnStop.Size;
		btnPause.TabIndex = 7;
		btnPause.Text = Localizer2.GetLocalizedString("2173");
		btnPause.Click += btnPause_Click;
		Controls.Add(btnPause);
	}

	/// <summary>
	/// Toggles pause and shows it by appending a suffix to originalTitle, which the Shown handler
	/// captures. In-process runs poll isPaused in RunSwmmProject. A runner process instead gets a
	/// kind 9 packet on each click, and only once its handle is known.
	/// </summary>
	private void btnPause_Click(object sender, EventArgs e)
	{
		isPaused = !isPaused;
		if (isPaused)
		{
			btnPause.Text = Localizer2.GetLocalizedString("604");
			Text = originalTitle + AppConstants.WordSpacing() + $"({Localizer2.GetLocalizedString("1882")})";
		}
		else
		{
			btnPause.Text = Localizer2.GetLocalizedString("2173");
			Text = originalTitle;
		}
		if (FormMain.FilledOptionEnabled && runnerHandle != IntPtr.Zero)
		{
			SendPauseRequest(runnerHandle);
		}
	}

	/// <summary>
	/// Fills pnlGraph; ConfigureGraph and InitializeGraphSeries set it up later, once the
	/// simulation span is known.
	/// </summary>
	private void CreateGraph()
	{
		graph = new Pesgo();
		pnlGraph.Controls.Add(graph);
		graph.Dock = DockStyle.Fill;
	}

	/// <summary>
	/// Together with chkRollback_CheckedChanged this keeps the rollback and keep-current boxes
	/// mutually exclusive, since btnOK_Click acts on only one of them.
	/// </summary>
	private void chkKeepCurrent_CheckedChanged(object sender, EventArgs e)
	{
		if (chkKeepCurrent.Checked)
		{
			chkRollback.Checked = false;
		}
	}

	private void chkRollback_CheckedChanged(object sender, EventArgs e)
	{
		if (chkRollback.Checked)
		{
			chkKeepCurrent.Checked = false;
		}
	}

	/// <summary>
	/// Swaps the engine name in the title and version captions and appends the EPANET version name
	/// to the summary caption.
	/// </summary>
	private void ApplyEpanetCaptions()
	{
		string swmmName = "SWMM";
		string epanetName = "EPANET";
		Text = Text.Replace(swmmName, epanetName);
		lblVersion2.Text = (lblVersion.Text = lblVersion.Text.Replace(swmmName, epanetName));
		lblVersion2.Text = lblVersion2.Text + " " + EngineWrapper.GetVersionName(projectFile.epanetVersion);
	}

	/// <summary>
	/// The phrase list is static, so it is shuffled only on the first form loaded in the process.
	/// </summary>
	private void FormRunSWMM5_Load(object sender, EventArgs e)
	{
		NUIManager.ApplyPalette(this);
		BackColor = NUIManager.Palette.Control;
		if (statusPhrases == null)
		{
			ShufflePhrases();
		}
	}

	/// <summary>
	/// Runs the whole simulation from the Shown event so the window is painted first.
	/// ReadSimulationDuration sets ExitCode to -1 and closes the form when a SWMM run has no
	/// length, and the check below then skips the run.
	/// </summary>
	private void FormRunSWMM5_Shown(object sender, EventArgs e)
	{
		bool graphWasRefreshing = false;
		try
		{
			Refresh();
			originalTitle = Text;
			graph.Focus();
			// Assignment, not comparison: the result is kept so the finally block restarts the
			// timer only if it was stopped here.
			if (graphWasRefreshing = mainForm.Graph.IsShowScenariosChecked())
			{
				mainForm.Graph.SetRefreshTimerEnabled(false);
			}
			ReadSimulationDuration();
			if (ExitCode == -1L)
			{
				return;
			}
			if (mainForm.IsEpanetEngine())
			{
				RunEpanet();
			}
			else
			{
				RunSwmm();
			}
			return;
		}
		catch (Exception exception)
		{
			AppHelpers.ShowErrorDialog(exception, null);
			return;
		}
		finally
		{
			// In runner mode the finish paths (WndProc kind 2, Runner_Exited, Stop) clear the
			// taskbar themselves.
			if (!FormMain.FilledOptionEnabled)
			{
				ClearTaskbarProgress();
			}
			if (graphWasRefreshing)
			{
				mainForm.Graph.SetRefreshTimerEnabled(true);
			}
		}
	}

	/// <summary>
	/// Minimizes the main window; as this form's owner it takes this window with it.
	/// </summary>
	private void btnMin_Click(object sender, EventArgs e)
	{
		if (mainForm != null)
		{
			mainForm.WindowState = FormWindowState.Minimized;
		}
	}

	/// <summary>
	/// Shows the next shuffled phrase in lblRemaining during the finishing stage, wrapping to the
	/// first after the last.
	/// </summary>
	private void ShowNextPhrase()
	{
		if (statusPhrases == null)
		{
			return;
		}
		if (phraseIndex >= statusPhrases.Length)
		{
			phraseIndex = 0;
		}
		lblRemaining.Text = statusPhrases[phraseIndex];
		phraseIndex++;
	}

	/// <summary>
	/// Orders the phrase list randomly by moving a random entry to the result until one is left,
	/// then appending that last one. With 40 entries that is 39 picks, under the 200-pass cap.
	/// Nothing is built during export or compact mode.
	/// </summary>
	private void ShufflePhrases()
	{
		if (FormMain.IsExporting || FormMain.IsCompactMode)
		{
			return;
		}
		List<string> shuffled = new List<string>();
		List<string> remaining = new List<string>();
		int attempts = 0;
		Random random = new Random();
		remaining.AddRange(new string[]
		{
			"None", "Nothing", "Zero", "Zip", "Zippo", "Zilch", "Zot", "Cipher", "Aught", "Naught",
			"Nil", "Nihil", Resources.strWu, "Nada", Resources.strWu1, "La shay", "Kitchu na", "Netchego", "Nai", "Nichts",
			"Kosong", "Tidak ada", "Khong", "Mu", "Rien", "Niente", Resources.strWu2, "Nic", Resources.strWu3, "Nimic",
			Resources.strWu4, "Niks", "Semmi", Resources.strWu5, "Niets", "Ekkert", "Ingenting", "Intet", "Ikke", Resources.strWu6
		});
		while (true)
		{
			int pick = random.Next(remaining.Count);
			if (pick >= 0 && pick < remaining.Count)
			{
				shuffled.Add(remaining[pick]);
				remaining.RemoveAt(pick);
			}
			if (remaining.Count == 1)
			{
				break;
			}
			attempts++;
			if (attempts > 200)
			{
				break;
			}
		}
		shuffled.AddRange(remaining);
		statusPhrases = shuffled.ToArray();
		phraseIndex = 0;
	}

	/// <summary>
	/// Prepares an empty date-time area chart whose x axis runs from the start date to start plus
	/// the duration in days, e.g. 7200 s spans 0.0833 days. The y range starts at 0 to 0.0001 so
	/// UpdateProgress can raise it as rates arrive. Must run before InitializeGraphSeries, which
	/// reads this y range and the plot rectangle.
	/// </summary>
	private void ConfigureGraph()
	{
		graph.PeData.Subsets = 1;
		graph.PeData.Points = 1;
		graph.PeConfigure.ImageAdjustLeft = (graph.PeConfigure.ImageAdjustTop = (graph.PeConfigure.ImageAdjustBottom = 8));
		graph.PeData.DateTimeMode = true;
		graph.PeData.UsingXDataii = true;
		double durationDays = simulationSeconds / 86400.0;
		graph.PeGrid.Configure.ManualScaleControlX = Gigasoft.ProEssentials.Enums.ManualScaleControl.MinMax;
		graph.PeGrid.Configure.ManualMinX = startDate.ToOADate();
		graph.PeGrid.Configure.ManualMaxX = graph.PeGrid.Configure.ManualMinX + durationDays;
		graph.PeGrid.Configure.ManualScaleControlY = Gigasoft.ProEssentials.Enums.ManualScaleControl.MinMax;
		graph.PeGrid.Configure.ManualMinY = 0.0;
		graph.PeGrid.Configure.ManualMaxY = 0.0001;
		graph.PeData.Y[0, 0] = 0f;
		graph.PeColor.BitmapGradientMode = false;
		graph.PeGrid.Option.ShowYAxis = Gigasoft.ProEssentials.Enums.ShowAxis.LabelOnly;
		graph.PeGrid.Option.ShowTickMarkY = Gigasoft.ProEssentials.Enums.ShowTickMarks.Hide;
		graph.PeGrid.Option.ShowTickMarkX = Gigasoft.ProEssentials.Enums.ShowTickMarks.Hide;
		graph.PeColor.Desk = NUIManager.Palette.Control;
		graph.PePlot.DataShadows = Gigasoft.ProEssentials.Enums.DataShadows.None;
		graph.PeColor.GridBands = false;
		graph.PeString.MainTitle = string.Empty;
		graph.PeString.SubTitle = string.Empty;
		graph.PeString.XAxisLabel = string.Empty;
		graph.PeString.YAxisLabel = string.Empty;
		graph.PeUserInterface.Dialog.RandomPointsToExport = true;
		graph.PeUserInterface.Allow.FocalRect = false;
		graph.PePlot.Allow.Bar = false;
		graph.PeUserInterface.Allow.Popup = false;
		graph.PeConfigure.PrepareImages = true;
		graph.PeConfigure.CacheBmp = true;
		graph.PeFont.Fixed = true;
		graph.PeColor.SubsetColors[0] = Color.FromArgb(6, 176, 37);
		graph.PeConfigure.BorderTypes = Gigasoft.ProEssentials.Enums.TABorder.SingleLine;
		graph.PeGrid.InFront = true;
		graph.PeColor.GridLineColor = Color.Green;
		graph.PeGrid.LineControl = Gigasoft.ProEssentials.Enums.GridLineControl.None;
		graph.PePlot.Option.GradientBars = 8;
		graph.PeConfigure.TextShadows = Gigasoft.ProEssentials.Enums.TextShadows.BoldText;
		graph.PeFont.FontSize = Gigasoft.ProEssentials.Enums.FontSize.Medium;
		graph.PeLegend.Show = false;
		graph.PeFont.MainTitle.Font = "Arial";
		graph.PeFont.SubTitle.Font = "Arial";
		graph.PeFont.Label.Font = "Arial";
		graph.PeSpecial.DpiX = (graph.PeSpecial.DpiY = 600);
		GigaChart.ApplyStandardRendering(graph);
		graph.PeFunction.ReinitializeResetImage();
	}

	/// <summary>
	/// Resets the main window's taskbar progress; any exception latches taskbarFailed so no further
	/// taskbar calls are made this run.
	/// </summary>
	private void ClearTaskbarProgress()
	{
		try
		{
			if (!taskbarFailed && ServiceLocator.GetInitializer() != null)
			{
				ServiceLocator.GetInitializer().SendAction(mainForm.Handle, PermissionFlags.Option0);
			}
		}
		catch
		{
			taskbarFailed = true;
		}
	}

	/// <summary>
	/// Fills labels and graph for an EPANET run and starts it; any exception shows its message and
	/// switches the window to the failure summary.
	/// </summary>
	private void RunEpanet()
	{
		try
		{
			startDate = mainForm.GetEpanetProject().GetSimulationStart();
			ResetRunState();
			lblTitle.Text = string.Format(Localizer2.GetLocalizedString("1242"), Path.GetFileName(projectFile.InputFilePath));
			lblVersionNumber.Text = EngineWrapper.GetVersionName(projectFile.epanetVersion);
			lblPeriod.Text = mainForm.GetEpanetProject().Options.Data[23];
			ConfigureGraph();
			InitializeGraphSeries(startDate);
			Refresh();
			RunEpanetProject(projectFile);
		}
		catch (Exception ex)
		{
			FormMessage.ShowTextWithIcon(ex.Message, MessageBoxIcon.Hand);
			ShowFailure();
		}
	}

	/// <summary>
	/// Backs up the previous outputs, then runs EPANET either through the runner process or
	/// in-process through EngineWrapper.RunCore. The runner path returns once WaitForRunner ends
	/// and leaves finishing to the message handlers. RunCore gets this form's callbacks for
	/// progress, stop polling, graph reset and completion. When the backup fails, ExitCode stays -1
	/// and FinishRun still runs.
	/// </summary>
	private void RunEpanetProject(ProjectFile file)
	{
		long exitCode = -1L;
		if (BackupPreviousOutputs(projectFile, true))
		{
			Enabled = true;
			if (FormMain.FilledOptionEnabled)
			{
				StartEpanetRunner(file.InputFilePath);
				return;
			}
			EngineWrapper engine = new EngineWrapper(projectFile.epanetVersion, 0);
			exitCode = engine.RunCore(file.InputFilePath, file.ReportFilePath, file.OutputFilePath, UpdateProgress, IsStopRequested, ResetGraph, OnEpanetCompleted);
			ShowFinishing();
			// A stop reports -100 to the caller whatever RunCore returned.
			if (stopRequested)
			{
				exitCode = -100L;
			}
		}
		ExitCode = exitCode;
		FinishRun();
	}

	private void OnEpanetCompleted(int result)
	{
		if (result == 0 && !stopRequested)
		{
			lblPercentComplete.Text = string.Format(Localizer2.GetLocalizedString("1253"), 100);
		}
	}

	/// <summary>
	/// Engine callback that clears the plotted rates and the smoothing history; Xii[0,0] keeps the
	/// start date so the area still begins at the left edge. Resetting lastElapsedDays lets
	/// UpdateProgress accept elapsed times from 0 again.
	/// </summary>
	private void ResetGraph()
	{
		int points = graph.PeData.Points;
		for (int i = 0; i < points; i++)
		{
			graph.PeData.Y[0, i] = 0f;
			if (i > 0)
			{
				graph.PeData.Xii[0, i] = 0.0;
			}
		}
		graph.PeGrid.Configure.ManualMaxY = 0.0;
		graph.PeAnnotation.Graph.Y[0] = 0.0;
		recentRates.Clear();
		lastElapsedDays = 0.0;
		graph.Refresh();
	}

	private void StartEpanetRunner(string inputPath)
	{
		// Resetting this to default keeps WaitForRunner's timeout off until the new runner reports
		// kind 7. The runner gets this window's handle so it can send packets back.
		runnerStartedTime = default(DateTime);
		Process process = StartRunner(BuildEpanetArguments(inputPath, Handle, projectFile.epanetVersion, 0, simulationSeconds));
		if (process != null)
		{
			process.EnableRaisingEvents = true;
			process.Exited += Runner_Exited;
		}
		WaitForRunner();
	}

	private void Runner_Exited(object sender, EventArgs e)
	{
		if (!stopRequested)
		{
			// The runner's window message with its exit code doesn't cross processes, so the run
			// ends here as it does on that message, on the window's thread.
			ExitCode = ((Process)sender).ExitCode;
			BeginInvoke(new MethodInvoker(delegate
			{
				if (!stopRequested)
				{
					FinishRun();
					stopRequested = true;
					ClearTaskbarProgress();
				}
			}));
		}
	}

	/// <summary>
	/// Message pump for runner mode: handles window messages every 100 ms so WndProc receives
	/// packets. It returns once stopRequested is set, or five minutes after the runner's kind 7
	/// packet arrived.
	/// </summary>
	private void WaitForRunner()
	{
		while (true)
		{
			Application.DoEvents();
			System.Threading.Thread.Sleep(100);
			if (!(runnerStartedTime.Year > 2000) || !((DateTime.Now - runnerStartedTime).TotalMinutes > 5.0))
			{
				if (stopRequested)
				{
					break;
				}
				continue;
			}
			break;
		}
	}

	/// <summary>
	/// Passed to EngineWrapper.RunCore as the stop query polled during an EPANET run.
	/// </summary>
	private bool IsStopRequested()
	{
		return stopRequested;
	}

	/// <summary>
	/// Fills the period and version labels for a SWMM run and starts it. The period shows start and
	/// end dates as "MMM d, yyyy" (or the Chinese date format) plus a duration rounded by
	/// FormatDuration. Any exception goes to ShowRunError and the failure summary.
	/// </summary>
	private void RunSwmm()
	{
		ResetRunState();
		try
		{
			startDate = project.GetSimulationStart();
			DateTime endDate = project.GetSimulationEnd();
			lblPercentComplete.Text = Localizer2.GetLocalizedString("1214");
			ConfigureGraph();
			InitializeGraphSeries(startDate);
			lblTitle.Text = string.Format(Localizer2.GetLocalizedString("1242"), Path.GetFileName(projectFile.InputFilePath));
			lblVersionNumber.Text = SwmmVersions.GetName(projectFile.swmmVersion);
			string format = "MMM d, yyyy";
			if (Localizer2.GetLanguage() == Localizer2.Languages.Chinese)
			{
				format = Localizer2.GetDateFormat();
			}
			string duration = FormatDuration(endDate - startDate);
			lblPeriod.Text = string.Format(Localizer2.GetLocalizedString("1243"), startDate.ToString(format), endDate.ToString(format), duration);
			Refresh();
			RunSwmmProject(projectFile);
		}
		catch (Exception exception)
		{
			ShowRunError(exception);
			ShowFailure();
		}
	}

	/// <summary>
	/// Shows a run exception. A DllNotFoundException under SWMM5_1_013 gets a special prompt: if
	/// the redistributable installer exists the user may run it, and this waits for it to exit;
	/// otherwise a missing-component message is shown. Any exception in that path falls back to the
	/// exception's own message.
	/// </summary>
	private void ShowRunError(Exception exception)
	{
		try
		{
			if (projectFile.swmmVersion == SwmmVersions.SwmmVersion.SWMM5_1_013 && exception is DllNotFoundException)
			{
				string installerPath = SwmmVersions.GetRedistInstallerPath();
				if (File.Exists(installerPath))
				{
					if (FormMessage.ShowTextWithKindAndIcon("SWMM5.1.013 requires Visual C++ Redistributable for Visual Studio 2015 to be installed.\r\n\r\n" + Localizer2.GetLocalizedString("9044"), MessageButtons.YesNo, MessageBoxIcon.Question) == Utility.DlgResult.Yes)
					{
						Process process = Process.Start(installerPath);
						if (process != null)
						{
							process.WaitForExit();
							process.Close();
							process = null;
						}
					}
				}
				else
				{
					FormMessage.ShowTextWithIcon("Visual C++ Redistributable for Visual Studio 2015 is missing.\r\n\r\nPlease re-install PCSWMM or contact Example Software Support.", MessageBoxIcon.Hand);
				}
				return;
			}
		}
		catch
		{
		}
		FormMessage.ShowTextWithIcon(exception.Message, MessageBoxIcon.Hand);
	}

	/// <summary>
	/// Converts the project's hours to seconds, e.g. 2 h gives 7200 s. A zero length, including a
	/// failed read, stops a SWMM run before it starts. Above 600 s the taskbar range is in minutes,
	/// so 7200 s gives a maximum of 120; otherwise it is in seconds, so 300 s gives 300.
	/// </summary>
	private void ReadSimulationDuration()
	{
		simulationSeconds = 0.0;
		try
		{
			simulationSeconds = project.GetSimulationHours() * 3600.0;
		}
		catch
		{
		}
		if (simulationSeconds == 0.0 && mainForm.IsSwmmEngine())
		{
			FormMessage.ShowTextWithKindAndIcon(Localizer2.GetLocalizedString("1232"), MessageButtons.const_0, MessageBoxIcon.Hand);
			ExitCode = -1L;
			Close();
		}
		if (simulationSeconds > 600.0)
		{
			progressInMinutes = true;
			progressMaximum = (int)(simulationSeconds / 60.0);
		}
		else
		{
			progressInMinutes = false;
			progressMaximum = (int)simulationSeconds;
		}
	}

	/// <summary>
	/// Replaces the run panel with the summary panel in its failure state. Rollback is offered only
	/// when both backups exist, and OK takes the Stop button's place.
	/// </summary>
	private void ShowFailure()
	{
		ExitCode = -1L;
		pnlRun.Visible = false;
		Frame2.Visible = true;
		Frame2.Location = AppHelpers.ScalePoint(12, 12);
		lblSummary.Text = Localizer2.GetLocalizedString("1244");
		grpResults.Visible = false;
		projectFile.HasValidOutput = false;
		if (File.Exists(backupOutputPath) && File.Exists(backupReportPath))
		{
			chkRollback.Visible = true;
		}
		btnOK.Visible = true;
		Enabled = true;
		btnOK.Location = btnStop.Location;
		btnStop.Visible = false;
		mainForm.UpdateRunStatus(true);
	}

	/// <summary>
	/// Sizes the series to one point per pixel of the plot rectangle, so UpdateProgress maps each
	/// simulated time to a pixel bucket. UpdateProgress later moves graph annotations 0 and 1 to
	/// the top-left corner and to the current time. Line annotations 0 and 1 become horizontal
	/// lines at the current rate, carrying the rate text and the simulated date.
	/// </summary>
	private void InitializeGraphSeries(DateTime start)
	{
		Rectangle rectGraph = graph.PeFunction.GetRectGraph();
		graph.PeData.Subsets = 1;
		graph.PeData.Points = rectGraph.Width;
		graph.PeData.Xii[0, 0] = start.ToOADate();
		graph.PeData.Y[0, 0] = 0f;
		graph.PeGrid.WorkingAxis = 0;
		graph.PePlot.Method = Gigasoft.ProEssentials.Enums.SGraphPlottingMethod.Area;
		graph.PeAnnotation.InFront = false;
		Color value = Color.FromArgb(167, 229, 145);
		graph.PeAnnotation.Graph.Axis[0] = 0;
		graph.PeAnnotation.Graph.X[0] = start.ToOADate();
		graph.PeAnnotation.Graph.Y[0] = graph.PeGrid.Configure.ManualMaxY;
		graph.PeAnnotation.Graph.Type[0] = 46;
		graph.PeAnnotation.Graph.Text[0] = "";
		graph.PeAnnotation.Graph.Color[0] = value;
		graph.PeAnnotation.Graph.Axis[1] = 0;
		graph.PeAnnotation.Graph.X[1] = start.ToOADate();
		graph.PeAnnotation.Graph.Y[1] = graph.PeGrid.Configure.ManualMinY;
		graph.PeAnnotation.Graph.Type[1] = 47;
		graph.PeAnnotation.Graph.Text[1] = "";
		graph.PeAnnotation.Graph.Color[1] = value;
		graph.PeAnnotation.Graph.Axis[2] = 0;
		graph.PeAnnotation.Graph.X[2] = 0.0;
		graph.PeAnnotation.Graph.Y[2] = 0.0;
		graph.PeAnnotation.Graph.Type[2] = 55;
		graph.PeAnnotation.Graph.Text[2] = "";
		graph.PeAnnotation.Graph.Color[2] = value;
		graph.PeAnnotation.Graph.Show = true;
		graph.PeAnnotation.Show = true;
		graph.PeAnnotation.Line.YAxisAxis[0] = 0;
		graph.PeAnnotation.Line.YAxis[0] = 0.0;
		graph.PeAnnotation.Line.YAxisColor[0] = Color.Black;
		graph.PeAnnotation.Line.YAxisText[0] = string.Empty;
		graph.PeAnnotation.Line.YAxisInFront[0] = Gigasoft.ProEssentials.Enums.AnnotationInFront.BehindSubsetsBars;
		graph.PeAnnotation.Line.TextSize = 120;
		graph.PeAnnotation.Line.YAxisAxis[1] = 0;
		graph.PeAnnotation.Line.YAxis[1] = 0.0;
		graph.PeAnnotation.Line.YAxisColor[1] = Color.Black;
		graph.PeAnnotation.Line.YAxisText[1] = "";
		graph.PeAnnotation.Line.YAxisInFront[1] = Gigasoft.ProEssentials.Enums.AnnotationInFront.BehindSubsetsBars;
		graph.PeFunction.ReinitializeResetImage();
		graph.Refresh();
	}

	/// <summary>
	/// Clears per-run state before a run starts; ExitCode stays -1 until a run path sets it.
	/// </summary>
	private void ResetRunState()
	{
		ExitCode = -1L;
		flowError = 0f;
		qualityError = 0f;
		runoffError = 0f;
		stopRequested = false;
		runnerHandle = IntPtr.Zero;
		runStartTime = DateTime.Now;
		pnlRun.Visible = true;
		Frame2.Visible = false;
		btnOK.Visible = false;
		taskbarFailed = false;
	}

	/// <summary>
	/// Picks one unit by size and rounds to it: days above 24 h, hours above 1 h, minutes above 1
	/// min, otherwise seconds. For example 30 h is 1.25 days, rounded to 1; 90 min is 1.5 h,
	/// rounded by Math.Round's to-even rule to 2.
	/// </summary>
	private string FormatDuration(TimeSpan span)
	{
		string text = ((!(span.TotalHours > 24.0)) ? ((!(span.TotalHours > 1.0)) ? ((!(span.TotalMinutes > 1.0)) ? string.Format(Localizer2.GetLocalizedString("1248"), Math.Round(span.TotalSeconds)) : string.Format(Localizer2.GetLocalizedString("1247"), Math.Round(span.TotalMinutes))) : string.Format(Localizer2.GetLocalizedString("1246"), Math.Round(span.TotalHours))) : string.Format(Localizer2.GetLocalizedString("1245"), Math.Round(span.TotalDays)));
		return text;
	}

	/// <summary>
	/// Second clicks are ignored. In-process runs need only the flag, which their step loops poll.
	/// In runner mode a known runner gets a kind 8 packet and its handle is dropped so it is not
	/// signalled again. With no handle yet there is nothing to signal, so the run is finished here
	/// with -100.
	/// </summary>
	private void btnStop_Click(object sender, EventArgs e)
	{
		if (stopRequested)
		{
			return;
		}
		stopRequested = true;
		if (FormMain.FilledOptionEnabled)
		{
			if (runnerHandle != IntPtr.Zero)
			{
				SendStopRequest(runnerHandle);
				runnerHandle = IntPtr.Zero;
				ClearTaskbarProgress();
			}
			else
			{
				ExitCode = -100L;
				FinishRun();
			}
		}
	}

	/// <summary>
	/// Applies the user's choice after a stopped or failed run: restore the backups, keep the
	/// partial results, or, when stopped with neither chosen, deselect the file and delete the
	/// partial outputs. The backups are then deleted in every case, so rollback must move them
	/// rather than copy them.
	/// </summary>
	private void btnOK_Click(object sender, EventArgs e)
	{
		try
		{
			if (chkRollback.Visible && chkRollback.Checked)
			{
				RollbackResults();
			}
			else if (chkKeepCurrent.Visible && chkKeepCurrent.Checked)
			{
				KeepCurrentResults();
			}
			else if (stopRequested)
			{
				projectFile.IsSelected = false;
				DeleteOutputs();
			}
			DeleteBackups();
			Close();
		}
		catch (Exception exception)
		{
			AppHelpers.ShowErrorDialog(exception, null);
		}
	}

	/// <summary>
	/// Accepts a stopped run's outputs as valid and reports success through ExitCode 0.
	/// </summary>
	private void KeepCurrentResults()
	{
		projectFile.IsSelected = true;
		projectFile.HasValidOutput = true;
		projectFile.IncludeStatus = true;
		projectFile.SaveRunIncompleteFlag();
		ExitCode = 0L;
		mainForm.UpdateRunStatus(true);
	}

	/// <summary>
	/// The new outputs are deleted first because File.Move does not overwrite an existing file.
	/// </summary>
	private void RollbackResults()
	{
		DeleteOutputs();
		if (File.Exists(backupOutputPath))
		{
			File.Move(backupOutputPath, projectFile.OutputFilePath);
		}
		if (File.Exists(backupReportPath))
		{
			File.Move(backupReportPath, projectFile.ReportFilePath);
		}
		RolledBack = true;
		projectFile.HasValidOutput = true;
		projectFile.IncludeStatus = true;
		mainForm.UpdateRunStatus(true);
	}

	/// <summary>
	/// Formats seconds as hh:mm within the day, dropping whole days. For example 93784 s is 1 day
	/// plus 7384 s, which gives 2 hours and 3 minutes, so "02:03".
	/// </summary>
	internal static string FormatHoursMinutes(double seconds)
	{
		int days = (int)(seconds / 86400.0);
		int hours = (int)((seconds - (double)days * 86400.0) / 60.0 / 60.0);
		int minutes = (int)((seconds - (double)days * 86400.0 - (double)(hours * 60 * 60)) / 60.0);
		string minutesText;
		if (minutes < 10)
		{
			minutesText = "0" + minutes;
		}
		else
		{
			minutesText = minutes.ToString();
		}
		string hoursText;
		if (hours < 10)
		{
			hoursText = "0" + hours;
		}
		else
		{
			hoursText = hours.ToString();
		}
		return hoursText + ":" + minutesText;
	}

	/// <summary>
	/// Shared progress handler for in-process SWMM steps, EPANET callbacks and runner kind 1
	/// packets. Here now is the wall-clock time of the update and elapsedDays is the simulated time
	/// since start.
	/// </summary>
	private void UpdateProgress(DateTime now, double elapsedDays, int status)
	{
		// Elapsed times that go backwards are ignored; ResetGraph sets lastElapsedDays to 0 so a
		// restarted count is accepted.
		if (elapsedDays < lastElapsedDays)
		{
			return;
		}
		double elapsedSeconds = elapsedDays * 86400.0;
		TimeSpan timeSpan = now - lastUpdateTime;
		// Updates under 10 ms after the last accepted one are dropped, which also keeps the rate
		// division below off a near-zero interval.
		if (timeSpan.TotalSeconds < 0.01)
		{
			return;
		}
		try
		{
			if (GetOutputWriter() != null)
			{
				WriteProgressOutput(elapsedDays);
			}
			if (simulationSeconds > 0.0)
			{
				// Uses the same unit as progressMaximum, e.g. 3600 simulated seconds is 60 when
				// counting minutes.
				int progressValue = progressInMinutes ? ((int)(elapsedSeconds / 60.0)) : ((int)elapsedSeconds);
				try
				{
					if (!taskbarFailed)
					{
						ServiceLocator.GetInitializer().SetRange(mainForm.Handle, Convert.ToUInt32(progressValue), Convert.ToUInt32(progressMaximum));
					}
				}
				catch
				{
					taskbarFailed = true;
				}
			}
			DateTime dateTime = startDate.AddDays(elapsedDays);
			timeSpan = now - runStartTime;
			// Splits wall time since the run started: 3725 s gives 62 minutes and 5 s, then 1 hour
			// and 2 minutes.
			int minutes = (int)(timeSpan.TotalSeconds / 60.0);
			double seconds = timeSpan.TotalSeconds - (double)(minutes * 60);
			int hours = minutes / 60;
			if (hours > 0)
			{
				minutes -= hours * 60;
			}
			if (hours > 0)
			{
				lblComputeTime.Text = string.Format(Localizer2.GetLocalizedString("1251"), FormatHours(hours), FormatMinutes(minutes), FormatSeconds(seconds));
			}
			else if (minutes > 0)
			{
				lblComputeTime.Text = string.Format(Localizer2.GetLocalizedString("1252"), FormatMinutes(minutes), FormatSeconds(seconds));
			}
			else
			{
				lblComputeTime.Text = FormatSeconds(seconds);
			}
			// Assumes the rate so far continues. If 60 s were spent on 2.5 of 10 simulated days,
			// 7.5 days remain, estimated at 60 / 2.5 * 7.5 = 180 s.
			double remaining = simulationSeconds / 86400.0 - elapsedDays;
			remaining = timeSpan.TotalSeconds / elapsedDays * remaining;
			// Simulated seconds over total seconds, so 2.5 of 10 days gives 25.
			lblPercentComplete.Text = string.Format(Localizer2.GetLocalizedString("1253"), Math.Round(elapsedSeconds * 100.0 / simulationSeconds));
			minutes = (int)(remaining / 60.0);
			seconds = remaining - (double)(minutes * 60);
			hours = minutes / 60;
			if (hours > 0)
			{
				minutes -= hours * 60;
			}
			string remainingText = Localizer2.GetLocalizedString("1254") + Localizer2.GetWordSpacing();
			remainingText = ((hours <= 0) ? ((minutes <= 0) ? (remainingText + FormatSeconds(seconds)) : (remainingText + string.Format(Localizer2.GetLocalizedString("1252"), FormatMinutes(minutes), FormatSeconds(seconds)))) : (remainingText + string.Format(Localizer2.GetLocalizedString("1251"), FormatHours(hours), FormatMinutes(minutes), FormatSeconds(seconds))));
			lblRemaining.Text = remainingText;
			timeSpan = now - lastUpdateTime;
			// Simulated hours per wall second since the last accepted update: 0.5 day over 2 s
			// gives 12 / 2 = 6.
			double rate = (elapsedDays - lastElapsedDays) * 24.0 / timeSpan.TotalSeconds;
			lastUpdateTime = now;
			lastElapsedDays = elapsedDays;
			// Keeps the last ten samples and plots their average, floored at 0.
			if (recentRates.Count >= 10)
			{
				recentRates.RemoveAt(0);
			}
			recentRates.Add(rate);
			rate = 0.0;
			for (int i = 0; i < recentRates.Count; i++)
			{
				rate += recentRates[i];
			}
			rate = Math.Max(0.0, rate / (double)recentRates.Count);
			double plotX = dateTime.ToOADate();
			// Maps the simulated date to a pixel bucket across the x range: with a 10-day span and
			// 400 points, 2.5 days in lands on index 100. The index is clamped to the series.
			int pointIndex = (int)((plotX - graph.PeGrid.Configure.ManualMinX) * (double)graph.PeData.Points / (graph.PeGrid.Configure.ManualMaxX - graph.PeGrid.Configure.ManualMinX));
			if (pointIndex < 0)
			{
				pointIndex = 0;
			}
			if (pointIndex >= graph.PeData.Points)
			{
				pointIndex = graph.PeData.Points - 1;
			}
			graph.PeData.Xii[0, pointIndex] = plotX;
			// Each bucket keeps the highest rate seen in it, so several updates in one pixel never
			// lower the plot.
			if (rate > (double)graph.PeData.Y[0, pointIndex])
			{
				graph.PeData.Y[0, pointIndex] = (float)rate;
			}
			graph.PeAnnotation.Line.YAxis[0] = rate;
			// Switches the label's unit by size: rate / 24 (days per second) above 24, hours per
			// second above 1, rate * 60 (minutes per second) above 1/60, otherwise rate * 3600.
			if (rate > 24.0)
			{
				remainingText = string.Format(Localizer2.GetLocalizedString("1257"), Math.Round(rate / 24.0, 2));
			}
			else if (rate > 1.0)
			{
				remainingText = string.Format(Localizer2.GetLocalizedString("1258"), Math.Round(rate, 2));
			}
			else if (rate * 60.0 > 1.0)
			{
				remainingText = string.Format(Localizer2.GetLocalizedString("1259"), Math.Round(rate * 60.0, 2));
			}
			else
			{
				remainingText = string.Format(Localizer2.GetLocalizedString("1260"), Math.Round(rate * 3600.0, 2));
			}
			graph.PeAnnotation.Line.YAxisText[0] = remainingText;
			graph.PeAnnotation.Line.YAxis[1] = rate;
			graph.PeAnnotation.Line.YAxisText[1] = dateTime.ToString(Localizer2.GetDateTimeFormat());
			graph.PeAnnotation.Graph.SubsetObstacles[0] = false;
			// The y maximum only grows, to 1.5 times the current rate when that exceeds it, e.g. a
			// rate of 6 raises it to 9.
			rate = rate * 3.0 / 2.0;
			if (rate > graph.PeGrid.Configure.ManualMaxY)
			{
				graph.PeGrid.Configure.ManualMaxY = rate;
			}
			graph.PeAnnotation.Graph.X[0] = graph.PeGrid.Configure.ManualMinX;
			graph.PeAnnotation.Graph.Y[0] = graph.PeGrid.Configure.ManualMaxY;
			graph.PeAnnotation.Graph.X[1] = plotX;
			graph.PeAnnotation.Graph.Y[1] = graph.PeGrid.Configure.ManualMinY;
			graph.PeString.SubTitle = null;
			graph.PeFunction.ReinitializeResetImage();
			graph.Refresh();
		}
		catch (Exception ex)
		{
			Console.Write(ex.ToString());
		}
	}

	/// <summary>
	/// Writes a header once, then a line whenever the simulated time enters a new whole hour. For
	/// example 1.25 days is hour 30, written as day 1 and hour 6, with the day padded to 5
	/// characters and the hour to 2.
	/// </summary>
	private void WriteProgressOutput(double elapsedDays)
	{
		if (lastReportedHour < 0)
		{
			GetOutputWriter()("\n o  Simulating day: 0     hour:  0");
			lastReportedHour = 0;
		}
		int totalHours = (int)(elapsedDays * 24.0);
		if (totalHours > lastReportedHour)
		{
			int days = (int)elapsedDays;
			int hours = (int)((elapsedDays - (double)days) * 24.0);
			GetOutputWriter()("");
			string progressLine = $"{days.ToString().PadRight(5, ' ')} hour: {hours.ToString().PadRight(2, ' ')}";
			GetOutputWriter()(progressLine);
			lastReportedHour = totalHours;
		}
	}

	/// <summary>
	/// Chooses between two localized formats by count, one for values above 1 and one for 1 or
	/// less; FormatMinutes and FormatSeconds follow the same rule.
	/// </summary>
	private string FormatHours(int hours)
	{
		if (hours > 1)
		{
			return string.Format(Localizer2.GetLocalizedString("1246"), hours);
		}
		return string.Format(Localizer2.GetLocalizedString("4759"), hours);
	}

	internal static string FormatMinutes(int minutes)
	{
		if (minutes > 1)
		{
			return string.Format(Localizer2.GetLocalizedString("1247"), minutes);
		}
		return string.Format(Localizer2.GetLocalizedString("1255"), minutes);
	}

	/// <summary>
	/// Seconds are truncated first, so 1.9 s counts as 1 and takes the second format.
	/// </summary>
	internal static string FormatSeconds(double seconds)
	{
		int wholeSeconds = (int)seconds;
		if (wholeSeconds > 1)
		{
			return string.Format(Localizer2.GetLocalizedString("1248"), wholeSeconds);
		}
		return string.Format(Localizer2.GetLocalizedString("1256"), wholeSeconds);
	}

	/// <summary>
	/// Formats seconds as hh:mm:ss without wrapping at a day: 3725 s gives 01:02:05 and 90000 s
	/// gives 25:00:00.
	/// </summary>
	internal static string FormatClock(double seconds)
	{
		int hours = (int)(seconds / 3600.0);
		seconds -= (double)hours * 3600.0;
		int minutes = (int)(seconds / 60.0);
		seconds -= (double)(minutes * 60);
		return AppHelpers.FormatTwoDigits(hours) + ":" + AppHelpers.FormatTwoDigits(minutes) + ":" + AppHelpers.FormatTwoDigits((int)seconds);
	}

	/// <summary>
	/// Removes the current output and report. A failure shows its message and returns false,
	/// leaving any file not yet deleted in place.
	/// </summary>
	private bool DeleteOutputs()
	{
		try
		{
			if (File.Exists(projectFile.OutputFilePath))
			{
				File.Delete(projectFile.OutputFilePath);
			}
			if (File.Exists(projectFile.ReportFilePath))
			{
				File.Delete(projectFile.ReportFilePath);
			}
			return true;
		}
		catch (Exception exception)
		{
			FormMessage.ShowTextWithIcon(exception.Message, MessageBoxIcon.Hand);
		}
		return false;
	}

	/// <summary>
	/// Removes both backup files if present, showing any error instead of throwing.
	/// </summary>
	private void DeleteBackups()
	{
		try
		{
			if (File.Exists(backupReportPath))
			{
				File.Delete(backupReportPath);
			}
			if (File.Exists(backupOutputPath))
			{
				File.Delete(backupOutputPath);
			}
		}
		catch (Exception exception)
		{
			FormMessage.ShowTextWithIcon(exception.Message, MessageBoxIcon.Hand);
		}
	}

	/// <summary>
	/// Moves the current output to a .~out file and the report to a .~rpt file beside it, deleting
	/// older backups first because File.Move does not overwrite. Returns false on any exception,
	/// showing it when showErrors is set. The run methods then skip the engine and finish with
	/// ExitCode -1.
	/// </summary>
	internal static bool BackupPreviousOutputs(ProjectFile file, bool showErrors)
	{
		try
		{
			string reportBackupPath = Path.ChangeExtension(file.ReportFilePath, ".~rpt");
			string outputBackupPath = Path.ChangeExtension(file.OutputFilePath, ".~out");
			if (File.Exists(file.OutputFilePath))
			{
				if (File.Exists(outputBackupPath))
				{
					File.Delete(outputBackupPath);
				}
				File.Move(file.OutputFilePath, outputBackupPath);
			}
			if (File.Exists(file.ReportFilePath))
			{
				if (File.Exists(reportBackupPath))
				{
					File.Delete(reportBackupPath);
				}
				File.Move(file.ReportFilePath, reportBackupPath);
			}
			return true;
		}
		catch (Exception exception)
		{
			if (showErrors)
			{
				AppHelpers.ShowErrorDialog(exception, null);
			}
		}
		return false;
	}

	/// <summary>
	/// Runs a SWMM project to the end without any window: open, start, step until the engine
	/// reports an elapsed time of 0 or an error, then end. Close runs even when Open fails. The
	/// result is the last error code the engine returned, 0 on success.
	/// </summary>
	internal static long RunSwmmEngine(ProjectFile file)
	{
		long errorCode = 0L;
		double elapsedTime = 0.0;
		float runoffContinuity = 0f;
		float flowContinuity = 0f;
		float qualityContinuity = 0f;
		SwmmVersions engine = new SwmmVersions(file.swmmVersion);
		errorCode = engine.Open(file.InputFilePath, file.ReportFilePath, file.OutputFilePath);
		if (errorCode == 0L)
		{
			errorCode = engine.Start(1);
			if (errorCode == 0L)
			{
				do
				{
					errorCode = engine.Step(ref elapsedTime);
				}
				while (elapsedTime > 0.0 && errorCode == 0L);
			}
			engine.End();
			engine.GetMassBalanceErrors(ref runoffContinuity, ref flowContinuity, ref qualityContinuity);
		}
		engine.Close();
		return errorCode;
	}

	/// <summary>
	/// In-process SWMM run on the window's thread. Each pass pumps messages so Stop, Pause and
	/// Minimize stay responsive, then advances one engine step and updates the display at most
	/// every 100 ms. Mass balance errors are read after End into the fields FinishRun displays.
	/// </summary>
	private void RunSwmmProject(ProjectFile file)
	{
		long errorCode;
		double elapsedDays = 0.0;
		runoffError = 0f;
		flowError = 0f;
		qualityError = 0f;
		errorCode = -1L;
		if (BackupPreviousOutputs(file, true))
		{
			Enabled = true;
			// The runner process does the stepping; this returns once WaitForRunner ends, leaving
			// ExitCode and FinishRun to WndProc or Runner_Exited.
			if (FormMain.FilledOptionEnabled)
			{
				StartSwmmRunner(file.InputFilePath);
				return;
			}
			SwmmVersions engine = new SwmmVersions(file.swmmVersion);
			errorCode = engine.Open(file.InputFilePath, file.ReportFilePath, file.OutputFilePath);
			if (errorCode == 0L)
			{
				errorCode = engine.Start(1);
				if (errorCode == 0L)
				{
					DateTime lastUpdate = DateTime.Now;
					while (true)
					{
						Application.DoEvents();
						// While paused, only messages are handled, once a second; a stop leaves
						// this wait.
						while (isPaused)
						{
							Thread.Sleep(1000);
							Application.DoEvents();
							if (stopRequested)
							{
								break;
							}
						}
						errorCode = engine.Step(ref elapsedDays);
						DateTime now = DateTime.Now;
						if ((now - lastUpdate).TotalMilliseconds > 100.0)
						{
							UpdateProgress(now, elapsedDays, 0);
							lastUpdate = now;
						}
						// The engine signals the end of the simulation by returning an elapsed
						// time of 0.
						if (!(elapsedDays > 0.0) || errorCode != 0L || stopRequested)
						{
							break;
						}
					}
					if (errorCode == 0L && !stopRequested)
					{
						lblPercentComplete.Text = string.Format(Localizer2.GetLocalizedString("1253"), 100);
					}
				}
				engine.End();
				engine.GetMassBalanceErrors(ref runoffError, ref flowError, ref qualityError);
			}
			ShowFinishing();
			engine.Close();
			if (stopRequested)
			{
				errorCode = -100L;
			}
		}
		ExitCode = errorCode;
		FinishRun();
	}

	[System.Runtime.CompilerServices.SpecialName]
	public static Action<string> GetOutputWriter()
	{
		return outputWriter;
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal static void SetOutputWriter(Action<string> writer)
	{
		outputWriter = writer;
	}

	private void StartSwmmRunner(string inputPath)
	{
		runnerStartedTime = default(DateTime);
		Process process = StartRunner(BuildSwmmArguments(inputPath, Handle, projectFile.swmmVersion, 0, simulationSeconds));
		if (process != null)
		{
			process.EnableRaisingEvents = true;
			process.Exited += Runner_Exited;
		}
		WaitForRunner();
	}

	internal static string GetRunnerPath()
	{
		// The runner sits in the program's folder; joined with the platform's separator, since
		// Mono takes the folder of a program started as "dir\runswmm5.exe" to be the parent of dir.
		return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "runswmm5.exe");
	}

	/// <summary>
	/// Runner command line: a mode flag, then the input path, this window's handle as a number, the
	/// engine version, the mode and the duration in seconds, each quoted. The EPANET form differs
	/// only in its flag.
	/// </summary>
	internal static string BuildSwmmArguments(string inputPath, nint windowHandle, SwmmVersions.SwmmVersion version, int mode, double duration)
	{
		return $" -r  \"{inputPath}\" \"{windowHandle}\" \"{version}\" \"{mode}\" \"{duration}\" ";
	}

	internal static string BuildEpanetArguments(string inputPath, nint windowHandle, VEPANET version, int mode, double duration)
	{
		return $" -r2  \"{inputPath}\" \"{windowHandle}\" \"{version}\" \"{mode}\" \"{duration}\" ";
	}

	/// <summary>
	/// Starts the runner through the shell with a visible window. The returned Process may be null,
	/// which the callers check before hooking Exited.
	/// </summary>
	internal static Process StartRunner(string arguments, string runnerPath = null)
	{
		if (runnerPath == null)
		{
			runnerPath = GetRunnerPath();
		}
		return Process.Start(new ProcessStartInfo(runnerPath)
		{
			Arguments = arguments,
			UseShellExecute = true,
			WindowStyle = ProcessWindowStyle.Normal,
			CreateNoWindow = false
		});
	}

	/// <summary>
	/// Ends a run on the window thread. After a stop the window stays open on the summary, offering
	/// rollback when both backups exist and keep-current when both new outputs exist. Otherwise it
	/// labels the outcome, fills in the continuity errors, closes the window and shows a popup
	/// unless silent. Finally it clears the valid-output flag, then resets results and deletes
	/// backups only when ExitCode is 0 and both new outputs exist.
	/// </summary>
	private void FinishRun()
	{
		bool flag = true;
		if (stopRequested)
		{
			Enabled = true;
			lblSummary.Text = Localizer2.GetLocalizedString("1262");
			grpResults.Visible = false;
			btnStop.Enabled = false;
			btnMin.Enabled = false;
			pnlRun.Enabled = false;
			if (File.Exists(backupOutputPath) && File.Exists(backupReportPath))
			{
				chkRollback.Visible = true;
			}
			if (File.Exists(projectFile.OutputFilePath) && File.Exists(projectFile.ReportFilePath))
			{
				chkKeepCurrent.Visible = true;
			}
		}
		else
		{
			if (ExitCode == 0L)
			{
				lblSummary.Text = Localizer2.GetLocalizedString("1263");
				picBox.BackgroundImage = Resources.greenCheckMark48;
			}
			else
			{
				lblSummary.Text = Localizer2.GetLocalizedString("1264");
			}
			lblSurfaceRunoff.Text = Math.Round(runoffError, 2) + "%";
			lblFlowRouting.Text = Math.Round(flowError, 2) + "%";
			lblQualityRouting.Text = Math.Round(qualityError, 2) + "%";
			// Code after Close keeps running, so the selection flag update and the popup still
			// follow.
			Close();
			flag = false;
			if (projectFile.IsSelected)
			{
				projectFile.IsSelected = false;
				projectFile.SaveRunIncompleteFlag();
			}
			if (!suppressPopup)
			{
				ShowNotificationPopup();
			}
		}
		if (flag)
		{
			ShowSummary();
		}
		projectFile.HasValidOutput = false;
		if (ExitCode == 0L && File.Exists(projectFile.OutputFilePath) && File.Exists(projectFile.ReportFilePath))
		{
			projectFile.ResetResults(true);
			DeleteBackups();
		}
		mainForm.UpdateRunStatus(true);
	}

	/// <summary>
	/// Swaps to the summary panel and resizes the window around it with a 12 px margin and OK
	/// centred below. OK is both accept and cancel button, so Enter and Escape close it.
	/// </summary>
	private void ShowSummary()
	{
		pnlRun.Visible = false;
		Frame2.Visible = true;
		base.ClientSize = new Size(Frame2.Bounds.Right + 12, Frame2.Bounds.Bottom + 6 + btnOK.Height + 12);
		btnOK.Location = new Point((base.ClientSize.Width - btnOK.Width) / 2, Frame2.Bounds.Bottom + 6);
		btnOK.Visible = true;
		Enabled = true;
		AcceptButton = btnOK;
		CancelButton = btnOK;
		btnOK.Focus();
		Refresh();
	}

	/// <summary>
	/// BuildSummaryHtml runs before ShowNotification because it may swap picBox's image, which the
	/// popup then shows.
	/// </summary>
	private void ShowNotificationPopup()
	{
		NotifyPopup popup = new NotifyPopup();
		bool hasResults;
		string html = BuildSummaryHtml(out hasResults);
		popup.ShowNotification(Text, html, lblSurfaceRunoff.Font, picBox.BackgroundImage);
		if (mainForm.IsEpanetEngine() & hasResults)
		{
			popup.PreferredBounds = new Rectangle(new Point(0, 0), AppHelpers.ScaleDimensions(260, 130));
		}
		popup.Show();
	}

	/// <summary>
	/// Builds the popup text from the window's labels. SWMM adds the three continuity errors with
	/// captions padded to 19 characters, or 8 for Chinese. EPANET output with results replaces the
	/// text, switches the icon and activates the main form's draggableTab8.
	/// </summary>
	private string BuildSummaryHtml(out bool hasResults)
	{
		hasResults = false;
		string html = $"<br>{lblVersion.Text + lblVersionNumber.Text}</br><br>{lblSummary.Text}</br>";
		if (mainForm.IsSwmmEngine())
		{
			int labelWidth = ((Localizer2.GetLanguage() == Localizer2.Languages.Chinese) ? 8 : 19);
			html += $"<br/><br>{grpResults.Text}</br><br>{AppHelpers.PadWithSpaces(labelWidth, lbl1.Text) + " " + lblSurfaceRunoff.Text}</br><br>{AppHelpers.PadWithSpaces(labelWidth, lbl2.Text) + " " + lblFlowRouting.Text}</br><br>{AppHelpers.PadWithSpaces(labelWidth, lbl3.Text) + " " + lblQualityRouting.Text}</br>";
		}
		else if (mainForm.IsEpanetEngine())
		{
			BinaryFileLoader.CheckHasResults(projectFile.OutputFilePath, out hasResults);
			if (hasResults)
			{
				html = $"<br>{lblVersion.Text + lblVersionNumber.Text}</br><br/><br>{Localizer2.GetLocalizedString("10436")}</br><br>{Localizer2.GetLocalizedString("10437")}</br>";
				picBox.BackgroundImage = Resources.information;
				mainForm.draggableTab8.Activate();
			}
		}
		return html;
	}

	/// <summary>
	/// Shown once stepping ends or the runner reports kind 7, with the engine name switched for
	/// EPANET.
	/// </summary>
	private void ShowFinishing()
	{
		lblPercentComplete.Text = Localizer2.GetLocalizedString("1261");
		if (mainForm.IsEpanetEngine())
		{
			lblPercentComplete.Text = lblPercentComplete.Text.Replace("SWMM", "EPANET");
		}
		ShowNextPhrase();
		Refresh();
	}

	/// <summary>
	/// KeyPreview is set, so Enter anywhere on the window triggers OK once it is showing.
	/// </summary>
	private void FormRunSWMM5_KeyPress(object sender, KeyPressEventArgs e)
	{
		if (btnOK.Visible && e.KeyChar == '\r')
		{
			btnOK_Click(null, null);
		}
	}

	/// <summary>
	/// Handles copy-data messages (74) from the runner; every other message goes to the base
	/// handler. Kind 1 carries progress with the wall time as an OLE date, 3 to 5 the runoff, flow
	/// and quality errors, 6 the runner's handle, and 7 arms WaitForRunner's timeout. Kind 2 ends
	/// the run: stopRequested is set only after FinishRun, so FinishRun takes its normal path while
	/// WaitForRunner and Runner_Exited then stop. Text payloads and unknown kinds are dropped.
	/// </summary>
	protected override void WndProc(ref Message message)
	{
		if (message.Msg == 74)
		{
			ProgressPacket packet = ReadMessagePayload(message, out var _);
			if (packet.Kind == 1)
			{
				DateTime timeStamp = DateTime.FromOADate(packet.TimeStamp);
				UpdateProgress(timeStamp, packet.ElapsedDays, 0);
				return;
			}
			if (packet.Kind == 3)
			{
				runoffError = packet.Percent;
				return;
			}
			if (packet.Kind == 4)
			{
				flowError = packet.Percent;
				return;
			}
			if (packet.Kind == 5)
			{
				qualityError = packet.Percent;
				return;
			}
			if (packet.Kind == 2)
			{
				ExitCode = packet.ExitCode;
				FinishRun();
				stopRequested = true;
				ClearTaskbarProgress();
				return;
			}
			if (packet.Kind == 6)
			{
				runnerHandle = (nint)packet.Handle;
				Enabled = true;
				return;
			}
			if (packet.Kind == 7)
			{
				runnerStartedTime = DateTime.Now;
				ShowFinishing();
			}
		}
		else
		{
			base.WndProc(ref message);
		}
	}

	/// <summary>
	/// Reads the header at LParam. A payload exactly the size of ProgressPacket is read as a
	/// packet; any other non-empty payload is read as ASCII text, and a default packet with kind 0
	/// is returned.
	/// </summary>
	internal static ProgressPacket ReadMessagePayload(Message message, out string text)
	{
		text = null;
		MessageHeader header = (MessageHeader)Marshal.PtrToStructure(message.LParam, typeof(MessageHeader));
		if (header.DataLength == PayloadSize())
		{
			return (ProgressPacket)Marshal.PtrToStructure(header.DataPointer, typeof(ProgressPacket));
		}
		if (header.DataLength > 0)
		{
			byte[] array = new byte[header.DataLength];
			Marshal.Copy(header.DataPointer, array, 0, header.DataLength);
			text = Encoding.ASCII.GetString(array);
		}
		return default(ProgressPacket);
	}

	internal static int PayloadSize()
	{
		return Marshal.SizeOf(typeof(ProgressPacket));
	}

	internal static void SendPauseRequest(nint windowHandle)
	{
		SendPayload(CreateCommand(9), windowHandle);
	}

	internal static void SendStopRequest(nint windowHandle)
	{
		SendPayload(CreateCommand(8), windowHandle);
	}

	/// <summary>
	/// Copies the packet, and a header pointing to it, into unmanaged memory and sends them.
	/// SendMessage returns only after the target window has handled the message, so both blocks are
	/// freed right after: the header in SendRawMessage and the packet here.
	/// </summary>
	internal static void SendPayload(ProgressPacket packet, nint windowHandle)
	{
		nint ptr = MarshalToHGlobal(packet);
		nint header = WrapInHeader(ptr, Marshal.SizeOf(packet));
		SendRawMessage(windowHandle, header);
		FreeHGlobalPointer(ref ptr);
	}

	internal static void SendRawMessage(nint windowHandle, nint header)
	{
		NativeMethods.SendMessage(windowHandle, 74, IntPtr.Zero, header);
		FreeHGlobalPointer(ref header);
	}

	/// <summary>
	/// Returns a header whose packet block is separate; the caller must free both the header and
	/// its DataPointer.
	/// </summary>
	internal static nint AllocatePayload(ProgressPacket packet)
	{
		return WrapInHeader(MarshalToHGlobal(packet), Marshal.SizeOf(packet));
	}

	internal static nint WrapInHeader(nint dataPointer, int length)
	{
		return MarshalToHGlobal(new MessageHeader
		{
			Reserved = IntPtr.Zero,
			DataPointer = dataPointer,
			DataLength = length
		});
	}

	/// <summary>
	/// Command packets carry only the kind; Extra is -1 and the other fields are 0.
	/// </summary>
	internal static ProgressPacket CreateCommand(int kind)
	{
		return new ProgressPacket
		{
			Kind = kind,
			ElapsedDays = 0.0,
			ExitCode = 0L,
			Percent = 0f,
			Handle = 0L,
			Extra = -1
		};
	}

	/// <summary>
	/// Allocates exactly the marshalled size and copies the value in; fDeleteOld is false because
	/// the memory is new.
	/// </summary>
	public static nint MarshalToHGlobal<T>(T value)
	{
		nint num = Marshal.AllocHGlobal(Marshal.SizeOf(value));
		Marshal.StructureToPtr(value, num, fDeleteOld: false);
		return num;
	}

	/// <summary>
	/// Frees and zeroes the pointer, so a second call does nothing.
	/// </summary>
	public static void FreeHGlobalPointer(ref nint pointer)
	{
		if (IntPtr.Zero != pointer)
		{
			Marshal.FreeHGlobal(pointer);
			pointer = IntPtr.Zero;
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
	/// Designer layout; the constructor later moves, resizes and hides most of these controls.
	/// </summary>
	private void InitializeComponent()
	{
		lblPeriod = new System.Windows.Forms.Label();
		lblRemaining = new System.Windows.Forms.Label();
		lblPercentComplete = new System.Windows.Forms.Label();
		grpResults = new Nevron.UI.WinForm.Controls.NGroupBox();
		lblQualityRouting = new System.Windows.Forms.Label();
		lblFlowRouting = new System.Windows.Forms.Label();
		lblSurfaceRunoff = new System.Windows.Forms.Label();
		lbl3 = new System.Windows.Forms.Label();
		lbl2 = new System.Windows.Forms.Label();
		lbl1 = new System.Windows.Forms.Label();
		btnOK = new Nevron.UI.WinForm.Controls.NButton();
		Frame2 = new System.Windows.Forms.Panel();
		chkKeepCurrent = new Nevron.UI.WinForm.Controls.NCheckBox();
		lblVersion2 = new System.Windows.Forms.Label();
		chkRollback = new Nevron.UI.WinForm.Controls.NCheckBox();
		picBox = new System.Windows.Forms.PictureBox();
		lblSummary = new System.Windows.Forms.Label();
		pnlRun = new System.Windows.Forms.Panel();
		lblElapsedTime = new System.Windows.Forms.Label();
		lblComputeTime = new System.Windows.Forms.Label();
		lblVersion = new System.Windows.Forms.Label();
		lblTitle = new System.Windows.Forms.Label();
		lblDuration = new System.Windows.Forms.Label();
		lblRemainingTime = new System.Windows.Forms.Label();
		lblVersionNumber = new System.Windows.Forms.Label();
		pnlGraph = new System.Windows.Forms.Panel();
		btnStop = new Nevron.UI.WinForm.Controls.NButton();
		btnMin = new Nevron.UI.WinForm.Controls.NButton();
		grpResults.SuspendLayout();
		Frame2.SuspendLayout();
		((System.ComponentModel.ISupportInitialize)picBox).BeginInit();
		pnlRun.SuspendLayout();
		SuspendLayout();
		lblPeriod.AutoSize = true;
		lblPeriod.Location = new System.Drawing.Point(200, 211);
		lblPeriod.Name = "lblPeriod";
		lblPeriod.Size = new System.Drawing.Size(99, 13);
		lblPeriod.TabIndex = 16;
		lblPeriod.Text = "Computational time:";
		lblRemaining.AutoSize = true;
		lblRemaining.Location = new System.Drawing.Point(200, 255);
		lblRemaining.Name = "lblRemaining";
		lblRemaining.Size = new System.Drawing.Size(116, 13);
		lblRemaining.TabIndex = 15;
		lblRemaining.Text = "Approx. time remaining:";
		lblPercentComplete.AutoSize = true;
		lblPercentComplete.Font = new System.Drawing.Font("Microsoft Sans Serif", 11.25f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
		lblPercentComplete.Location = new System.Drawing.Point(16, 38);
		lblPercentComplete.Name = "lblPercentComplete";
		lblPercentComplete.Size = new System.Drawing.Size(128, 18);
		lblPercentComplete.TabIndex = 1;
		lblPercentComplete.Text = "Percent complete:";
		grpResults.Controls.Add(lblQualityRouting);
		grpResults.Controls.Add(lblFlowRouting);
		grpResults.Controls.Add(lblSurfaceRunoff);
		grpResults.Controls.Add(lbl3);
		grpResults.Controls.Add(lbl2);
		grpResults.Controls.Add(lbl1);
		grpResults.ImageIndex = 0;
		grpResults.Location = new System.Drawing.Point(3, 53);
		grpResults.Name = "grpResults";
		grpResults.Size = new System.Drawing.Size(273, 136);
		grpResults.Style = Nevron.UI.WinForm.Controls.GroupBoxStyle.System;
		grpResults.TabIndex = 1;
		grpResults.TabStop = false;
		grpResults.Text = "Continuity Error";
		lblQualityRouting.AutoSize = true;
		lblQualityRouting.Location = new System.Drawing.Point(218, 92);
		lblQualityRouting.Name = "lblQualityRouting";
		lblQualityRouting.Size = new System.Drawing.Size(36, 13);
		lblQualityRouting.TabIndex = 8;
		lblQualityRouting.Text = "0.00%";
		lblQualityRouting.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
		lblFlowRouting.AutoSize = true;
		lblFlowRouting.Location = new System.Drawing.Point(218, 60);
		lblFlowRouting.Name = "lblFlowRouting";
		lblFlowRouting.RightToLeft = System.Windows.Forms.RightToLeft.Yes;
		lblFlowRouting.Size = new System.Drawing.Size(36, 13);
		lblFlowRouting.TabIndex = 7;
		lblFlowRouting.Text = "0.00%";
		lblFlowRouting.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
		lblSurfaceRunoff.AutoSize = true;
		lblSurfaceRunoff.Location = new System.Drawing.Point(218, 28);
		lblSurfaceRunoff.Name = "lblSurfaceRunoff";
		lblSurfaceRunoff.RightToLeft = System.Windows.Forms.RightToLeft.Yes;
		lblSurfaceRunoff.Size = new System.Drawing.Size(36, 13);
		lblSurfaceRunoff.TabIndex = 6;
		lblSurfaceRunoff.Text = "0.00%";
		lblSurfaceRunoff.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
		lbl3.AutoSize = true;
		lbl3.Location = new System.Drawing.Point(7, 92);
		lbl3.Name = "lbl3";
		lbl3.Size = new System.Drawing.Size(82, 13);
		lbl3.TabIndex = 5;
		lbl3.Text = "Quality Routing:";
		lbl2.AutoSize = true;
		lbl2.Location = new System.Drawing.Point(7, 60);
		lbl2.Name = "lbl2";
		lbl2.Size = new System.Drawing.Size(72, 13);
		lbl2.TabIndex = 4;
		lbl2.Text = "Flow Routing:";
		lbl1.AutoSize = true;
		lbl1.Location = new System.Drawing.Point(7, 28);
		lbl1.Name = "lbl1";
		lbl1.Size = new System.Drawing.Size(82, 13);
		lbl1.TabIndex = 3;
		lbl1.Text = "Surface Runoff:";
		btnOK.Location = new System.Drawing.Point(153, 210);
		btnOK.Name = "btnOK";
		btnOK.Size = new System.Drawing.Size(75, 23);
		btnOK.TabIndex = 5;
		btnOK.Text = "OK";
		btnOK.Click += new System.EventHandler(btnOK_Click);
		Frame2.Controls.Add(chkKeepCurrent);
		Frame2.Controls.Add(lblVersion2);
		Frame2.Controls.Add(chkRollback);
		Frame2.Controls.Add(picBox);
		Frame2.Controls.Add(lblSummary);
		Frame2.Controls.Add(grpResults);
		Frame2.Location = new System.Drawing.Point(323, 12);
		Frame2.Name = "Frame2";
		Frame2.Size = new System.Drawing.Size(279, 192);
		Frame2.TabIndex = 5;
		chkKeepCurrent.ButtonProperties.BorderOffset = 2;
		chkKeepCurrent.Location = new System.Drawing.Point(165, 14);
		chkKeepCurrent.Name = "chkKeepCurrent";
		chkKeepCurrent.Size = new System.Drawing.Size(222, 17);
		chkKeepCurrent.TabIndex = 3;
		chkKeepCurrent.Text = "place holder";
		lblVersion2.AutoSize = true;
		lblVersion2.Location = new System.Drawing.Point(67, 9);
		lblVersion2.Name = "lblVersion2";
		lblVersion2.Size = new System.Drawing.Size(83, 13);
		lblVersion2.TabIndex = 19;
		lblVersion2.Text = "SWMM version:";
		chkRollback.ButtonProperties.BorderOffset = 2;
		chkRollback.Location = new System.Drawing.Point(165, 37);
		chkRollback.Name = "chkRollback";
		chkRollback.Size = new System.Drawing.Size(222, 17);
		chkRollback.TabIndex = 2;
		chkRollback.Text = "place holder";
		picBox.Location = new System.Drawing.Point(6, 2);
		picBox.Name = "picBox";
		picBox.Size = new System.Drawing.Size(48, 48);
		picBox.TabIndex = 3;
		picBox.TabStop = false;
		lblSummary.AutoSize = true;
		lblSummary.Location = new System.Drawing.Point(67, 28);
		lblSummary.Name = "lblSummary";
		lblSummary.Size = new System.Drawing.Size(48, 13);
		lblSummary.TabIndex = 2;
		lblSummary.Text = "summary";
		pnlRun.Controls.Add(lblElapsedTime);
		pnlRun.Controls.Add(lblComputeTime);
		pnlRun.Controls.Add(lblVersion);
		pnlRun.Controls.Add(lblTitle);
		pnlRun.Controls.Add(lblDuration);
		pnlRun.Controls.Add(lblRemainingTime);
		pnlRun.Controls.Add(lblVersionNumber);
		pnlRun.Controls.Add(lblPeriod);
		pnlRun.Controls.Add(lblPercentComplete);
		pnlRun.Controls.Add(lblRemaining);
		pnlRun.Controls.Add(pnlGraph);
		pnlRun.Location = new System.Drawing.Point(774, 208);
		pnlRun.Name = "pnlRun";
		pnlRun.Size = new System.Drawing.Size(407, 278);
		pnlRun.TabIndex = 6;
		lblElapsedTime.AutoSize = true;
		lblElapsedTime.Location = new System.Drawing.Point(17, 233);
		lblElapsedTime.Name = "lblElapsedTime";
		lblElapsedTime.Size = new System.Drawing.Size(73, 13);
		lblElapsedTime.TabIndex = 57;
		lblElapsedTime.Text = "Time elapsed:";
		lblComputeTime.AutoSize = true;
		lblComputeTime.Location = new System.Drawing.Point(200, 233);
		lblComputeTime.Name = "lblComputeTime";
		lblComputeTime.Size = new System.Drawing.Size(0, 13);
		lblComputeTime.TabIndex = 56;
		lblVersion.AutoSize = true;
		lblVersion.Location = new System.Drawing.Point(17, 189);
		lblVersion.Name = "lblVersion";
		lblVersion.Size = new System.Drawing.Size(83, 13);
		lblVersion.TabIndex = 55;
		lblVersion.Text = "SWMM version:";
		lblTitle.AutoSize = true;
		lblTitle.Location = new System.Drawing.Point(16, 16);
		lblTitle.Name = "lblTitle";
		lblTitle.Size = new System.Drawing.Size(83, 13);
		lblTitle.TabIndex = 54;
		lblTitle.Text = "SWMM version:";
		lblDuration.AutoSize = true;
		lblDuration.Location = new System.Drawing.Point(17, 211);
		lblDuration.Name = "lblDuration";
		lblDuration.Size = new System.Drawing.Size(90, 13);
		lblDuration.TabIndex = 53;
		lblDuration.Text = "Simulation period:";
		lblRemainingTime.AutoSize = true;
		lblRemainingTime.Location = new System.Drawing.Point(17, 255);
		lblRemainingTime.Name = "lblRemainingTime";
		lblRemainingTime.Size = new System.Drawing.Size(81, 13);
		lblRemainingTime.TabIndex = 52;
		lblRemainingTime.Text = "Time remaining:";
		lblVersionNumber.AutoSize = true;
		lblVersionNumber.Location = new System.Drawing.Point(201, 189);
		lblVersionNumber.Name = "lblVersionNumber";
		lblVersionNumber.Size = new System.Drawing.Size(83, 13);
		lblVersionNumber.TabIndex = 19;
		lblVersionNumber.Text = "SWMM version:";
		pnlGraph.Location = new System.Drawing.Point(16, 66);
		pnlGraph.Name = "pnlGraph";
		pnlGraph.Size = new System.Drawing.Size(388, 111);
		pnlGraph.TabIndex = 51;
		btnStop.Location = new System.Drawing.Point(153, 246);
		btnStop.Name = "btnStop";
		btnStop.Size = new System.Drawing.Size(75, 23);
		btnStop.TabIndex = 8;
		btnStop.Text = "Stop";
		btnMin.Location = new System.Drawing.Point(72, 246);
		btnMin.Name = "btnMin";
		btnMin.Size = new System.Drawing.Size(75, 23);
		btnMin.TabIndex = 6;
		btnMin.Text = "Minimize";
		AutoScaleDimensions = new System.Drawing.SizeF(6f, 13f);
		AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
		ClientSize = new System.Drawing.Size(1415, 546);
		ControlBox = false;
		Controls.Add(btnMin);
		Controls.Add(btnStop);
		Controls.Add(pnlRun);
		Controls.Add(Frame2);
		Controls.Add(btnOK);
		FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
		KeyPreview = true;
		Name = "FormRunSWMM5";
		StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
		Text = "Run SWMM";
		base.Load += new System.EventHandler(FormRunSWMM5_Load);
		base.Shown += new System.EventHandler(FormRunSWMM5_Shown);
		grpResults.ResumeLayout(false);
		grpResults.PerformLayout();
		Frame2.ResumeLayout(false);
		Frame2.PerformLayout();
		((System.ComponentModel.ISupportInitialize)picBox).EndInit();
		pnlRun.ResumeLayout(false);
		pnlRun.PerformLayout();
		ResumeLayout(false);
	}

	private void CloseForm()
	{
		Close();
	}

	/// <summary>
	/// Field order matches the copy-data structure: a pointer-sized value, the byte count and the
	/// data pointer. Struct layout is sequential, so the order is binding.
	/// </summary>
	internal struct MessageHeader
	{
		public nint Reserved;

		public int DataLength;

		public nint DataPointer;
	}

	/// <summary>
	/// Sent as raw bytes between processes, so sender and receiver must share this field order. Its
	/// marshalled size is also how ReadMessagePayload tells packets from text.
	/// </summary>
	internal struct ProgressPacket
	{
		public int Kind;

		public double ElapsedDays;

		public double TimeStamp;

		public long ExitCode;

		public float Percent;

		public long Handle;

		public int Extra;
	}
}
