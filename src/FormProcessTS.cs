/*
 * Reads the distinct series identifiers from a source SQL table and hands each one, with a fixed
 * step in minutes, to a worker that writes a fixed-step series into a destination table.
 * btnOK_Click checks both links and the step, fills seriesNames, swaps the settings controls for
 * the results panel, and starts either local threads only or, with the grid box ticked, local
 * threads plus remote machines reached over TCP. Accepted sockets carry semicolon-separated status
 * strings into ReportStatus, which marshals them to the UI thread, where ApplyStatus updates each
 * machine's row, the progress bar and the time estimates. Work comes from one shared cursor,
 * nextSeriesIndex: Init_parallel takes the first batch and TryTakeNextFile hands out one name at a
 * time after that, under a monitor lock on the form. Static fields carry the last-used settings
 * from one dialog instance to the next.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Data.SqlClient;
using System.Data;
using System.Drawing;
using System.Net.Sockets;
using System.Net;
using System.Threading;
using System.Text;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using Nevron.UI;
using Nevron.UI.WinForm.Controls;
using Nevron.GraphicsCore;
using PCSWMM.IXRARIX;
using PCSWMM.Utility;
using PCSWMM.Timeseries;
using PCSWMM.Enums;
using PCSWMM.Properties;

/// <summary>
/// The form instance itself is the lock object: ApplyStatus and TryTakeNextFile both enter Monitor
/// on this, so a status update and a work hand-out never interleave.
/// </summary>
public class FormProcessTS : Form
{
    /// <summary>
    /// The four statics outlive the form. The constructor restores them, and FormClosing writes
    /// them back, but only when the close is not cancelled.
    /// </summary>
    private static string lastSourcePath;
    private static string lastDestinationPath;
    private static string lastTimeStep = "5";
    private static bool lastUseGrid = true;
    /// <summary>
    /// The placeholders are the machine address, its active runs, its core count and its finished
    /// series, in that order.
    /// </summary>
    private const string RUN_STATUS = @"{0}: {1} of {2} cores - {3} time series completed";
    private const string TOTAL_TS = @"Total time series: {0}";
    private FormMain formMain;
    /// <summary>
    /// Holds the series names reported as done. Its count drives the progress bar and the
    /// completion test against totalSeriesCount. Init_parallel clears it.
    /// </summary>
    private List<string> completedSeries;
    /// <summary>
    /// Start time of the run, set just before the workers start. Elapsed and remaining times are
    /// measured from it.
    /// </summary>
    private DateTime timeArray;
    /// <summary>
    /// Set to seriesNames.Count after the source query. The run ends when completedSeries reaches
    /// exactly this count.
    /// </summary>
    private int totalSeriesCount;
    /// <summary>
    /// True from the start of a run until completion or a user stop. When it is false,
    /// TryTakeNextFile hands out nothing, so remote callers are told to end.
    /// </summary>
    private bool isRunning;
    /// <summary>
    /// Step in minutes, always positive once a run starts. It is copied into every task.
    /// </summary>
    private int timeStep;
    private List<string> seriesNames;
    /// <summary>
    /// Index of the next unassigned name in seriesNames. Init_parallel advances it for the first
    /// batch and TryTakeNextFile advances it afterwards.
    /// </summary>
    private int nextSeriesIndex;
    private TimeseriesLink srcSQL;
    private TimeseriesLink dstSQL;
    /// <summary>
    /// Index 0 is always the local machine once a run starts, and each index matches the gallery
    /// item whose Tag holds it. ApplyStatus finds entries by comparing ipAddress.
    /// </summary>
    private List<FormRunScenario.ComputerEntry> computers;
    private string ipAddress;
    private TcpListener tcpListener;
    /// <summary>
    /// Runs startThread, the accept loop for incoming status connections.
    /// </summary>
    private Thread renderThread;
    /// <summary>
    /// Starting port. Run_distribute_parallel increments it until the listener binds, and
    /// getClientIp sends the final value to each remote machine.
    /// </summary>
    private int port = 5555;
    private System.ComponentModel.IContainer components;
    private Panel pnlResults;
    private Label lblFinishedFiles;
    private Label label5;
    private Label lblTotalFiles;
    private NGalleryPanel lstComputers;
    private Label label15;
    private Label lblTotalRemainTime;
    private Label lblTotalCompTime;
    private Label label17;
    public NProgressBar barTotal;
    private Label lblProgress;
    private CaptionTextBox txtSrc;
    private NButton btnConfigSrc;
    private Label lblSrc;
    private NButton btnOK;
    private CaptionTextBox txtDst;
    private NButton btnConfigDst;
    private Label lblDst;
    private Label label12;
    private CaptionTextBox txtStep;
    private Label label2;
    private NCheckBox chkGrid;
    private Label lblCheck;
    private NButton btnCancel;
    private Label lblNotes;
    private NButton btnBrowseDst;
    private NButton btnBrowseSrc;

    /// <summary>
    /// Lets ReportStatus pass ApplyStatus to Control.Invoke.
    /// </summary>
    private delegate void StatusUpdateHandler(string status);

    /// <summary>
    /// TryTakeNextFile relies on this to stop handing out names after a stop or after completion.
    /// </summary>
    internal bool IsIdle()
    {
        return !isRunning;
    }

    public FormProcessTS(FormMain mainForm)
    {
        // The owner and formMain are set before InitializeComponent. The labels below are then
        // filled from localized strings.
        this.Owner = mainForm;
        this.formMain = mainForm;
        InitializeComponent();
        this.label5.Text = Localizer2.GetLocalizedString("7511");
        this.label15.Text = Localizer2.GetLocalizedString("1195");
        this.label17.Text = Localizer2.GetLocalizedString("1194");
        this.lblProgress.Text = Localizer2.GetLocalizedString("7343");
        this.lblSrc.Text = Localizer2.GetLocalizedString("322");
        this.btnOK.Text = Localizer2.GetLocalizedString("4");
        this.lblDst.Text = Localizer2.GetLocalizedString("7512");
        this.label12.Text = Localizer2.GetLocalizedString("7513");
        this.label2.Text = Localizer2.GetLocalizedString("4337");
        this.chkGrid.Text = Localizer2.GetLocalizedString("1042");
        this.btnCancel.Text = Localizer2.GetLocalizedString("32");
        // lblNotes gets a fixed English note further down, which replaces this localized text.
        this.lblNotes.Text = Localizer2.GetLocalizedString("322");
        this.Text = Localizer2.GetLocalizedString("7514");
        this.btnBrowseDst.Text = this.btnBrowseSrc.Text = Localizer2.GetLocalizedString("178");
        this.btnConfigSrc.Text = this.btnConfigDst.Text = Localizer2.GetLocalizedString("5156");
        FormMain.ApplyButtonTheme(this);
        this.label12.SendToBack();
        NUIManager.ApplyPalette(this);
        this.BackColor = NUIManager.Palette.Control;
        completedSeries = new List<string>();
        // The designer places the panel beside the settings. Here it moves to the top-left corner
        // but stays hidden until a run starts, when btnOK_Click shows it over the hidden settings.
        this.pnlResults.Location = AppHelpers.ScalePoint(12, 12);
        this.pnlResults.Visible = false;
        this.FormClosing += new FormClosingEventHandler(FormProcessTS_FormClosing);
        isRunning = false;
        // These clear the designer's placeholder texts, so the labels stay empty until a run
        // reports.
        this.lblProgress.Text = null;
        this.lblTotalCompTime.Text = null;
        this.lblTotalRemainTime.Text = null;
        this.lblTotalFiles.Text = null;
        this.lblFinishedFiles.Text = null;
        this.lblCheck.Text = null;
        // The key filter limits the step box to integer input. btnOK_Click still rejects a value
        // of zero or less.
        this.txtStep.KeyPress += new KeyPressEventHandler(AppHelpers.HandleIntegerKeyPress);
        this.btnOK.Click += new EventHandler(btnOK_Click);
        this.txtSrc.ReadOnly = true;
        this.txtDst.ReadOnly = true;
        this.lblNotes.Text = "Convert time series in the source SQL table into fixed time step time series \r\nand save them to the destination SQL table.";
        // Links are rebuilt for each dialog and reloaded from the path used last time, if there
        // was one. The read-only boxes show the resulting FilePath.
        srcSQL = new TimeseriesLink();
        if (lastSourcePath != null)
        {
            srcSQL.LoadFromFile(lastSourcePath);
        }
        this.txtSrc.Text = srcSQL.FilePath;
        dstSQL = new TimeseriesLink();
        if (lastDestinationPath != null)
        {
            dstSQL.LoadFromFile(lastDestinationPath);
        }
        this.txtDst.Text = dstSQL.FilePath;
        this.txtStep.Text = lastTimeStep;
        this.chkGrid.Checked = lastUseGrid;
        this.btnBrowseSrc.Click += new EventHandler(btnBrowseSrc_Click);
        this.btnBrowseDst.Click += new EventHandler(btnBrowseDst_Click);
        AppHelpers.ResizeCheckAndRadioButtons(this);
        // The form shrinks to the settings area, 12 pixels past the Cancel button on both axes,
        // which cuts off the designer's wider layout.
        this.ClientSize = new Size(this.btnCancel.Bounds.Right + 12, this.btnCancel.Bounds.Bottom + 12);
    }

    private void FormProcessTS_FormClosing(object sender, FormClosingEventArgs e)
    {
        // While a run is active, any answer other than Yes cancels the close, and the settings are
        // not saved.
        if (isRunning && FormMessage.ShowTextWithKindAndIcon("Do you want to stop the operaton?", MessageButtons.YesNo, MessageBoxIcon.Question) != DlgResult.Yes)
        {
            e.Cancel = true;
            return;
        }
        lastSourcePath = srcSQL.FilePath;
        lastDestinationPath = dstSQL.FilePath;
        lastTimeStep = this.txtStep.Text;
        lastUseGrid = this.chkGrid.Checked;
        // Undoes the realtime registration that Init_parallel made on radarDataManager, then stops
        // the accept loop.
        formMain.radarDataManager.IsRealtime = false;
        formMain.radarDataManager.CreateTimeSeriesDialog = null;
        StopListening();
    }

    /// <summary>
    /// Stopping the listener makes a blocked AcceptSocket throw, which ends startThread through its
    /// catch. The thread is aborted only if it is still alive after that.
    /// </summary>
    private void StopListening()
    {
        if (tcpListener != null)
        {
            tcpListener.Stop();
            tcpListener = null;
        }
        if (renderThread != null && renderThread.IsAlive)
        {
            renderThread.Abort();
            renderThread = null;
        }
    }

    /// <summary>
    /// Socket threads call this. Invoke is synchronous, so the calling thread waits until the UI
    /// thread has applied the status before it replies to its client.
    /// </summary>
    public void ReportStatus(string status)
    {
        if (this.InvokeRequired)
        {
            StatusUpdateHandler handler = new StatusUpdateHandler(ApplyStatus);
            this.Invoke(handler, new object[] { status });
            return;
        }
        ApplyStatus(status);
    }

    /// <summary>
    /// Expects "address;activeRuns" or "address;activeRuns;seriesName". For example, "host;3;G7"
    /// sets host's active runs to 3, records G7 as done and raises its finished count by one. A
    /// second field that does not parse as an integer is treated as an error report for that
    /// machine.
    /// </summary>
    private void ApplyStatus(string status)
    {
        try
        {
            char[] chTable = new char[] { ';' };
            // Taking the lock serializes this update against TryTakeNextFile. The finally releases
            // it on every return path.
            Monitor.Enter(this);
            string[] arry = status.Split(chTable, StringSplitOptions.RemoveEmptyEntries);
            // With fewer than two non-empty fields there is no address/count pair, so the whole
            // string is shown as an error.
            if (arry.Length < 2)
            {
                lblCheck.Text = "Error msg: " + status;
                return;
            }
            String str = arry[0];
            int index = 0;
            // Linear search by address. Leaving the loop with index equal to Count means the
            // address was not found.
            for (; index < this.computers.Count; index++)
            {
                if (this.computers[index].ipAddress == str)
                {
                    break;
                }
            }
            // The index must also be inside the gallery, whose items Init_ListView creates one per
            // computer.
            if (index < this.computers.Count && index < this.lstComputers.Items.Count)
            {
                int result = 0;
                try
                {
                    result = Convert.ToInt32(arry[1]);
                }
                catch
                {
                    //record message
                    if (this.computers[index].messages == null)
                    {
                        this.computers[index].messages = new StringBuilder();
                    }

                    //the error message comes as "{computer};-1;Error msg;-1;Error msg"
                    //so the computer name is removed
                    string msg = status.Substring((arry[0]).Length + 1);
                    this.computers[index].messages.AppendLine(msg);

                    //display basic error message
                    this.lstComputers.Items[index].Label.Image = Resources.error;
                    this.lstComputers.Items[index].Label.TooltipText = msg;
                    // One failed run counts as one fewer active core on that machine, and the row
                    // gets the error icon and tooltip.
                    this.computers[index].activeRuns--; //an error occurred, reduce the usable cores
                    this.lstComputers.Items[index].Label.Text = string.Format(RUN_STATUS, this.computers[index].ipAddress, this.computers[index].activeRuns, this.computers[index].processorCount, this.computers[index].finishedRuns) + " - click to view error report.";
                    this.lstComputers.Refresh();
                    return;
                }

                // The reported count replaces the stored one outright; it is not added.
                this.computers[index].activeRuns = result;

                // Two fields make a progress-only update: nothing is recorded as completed.
                if (arry.Length < 3)
                {
                    this.lstComputers.Items[index].Label.Text = string.Format(RUN_STATUS, str, result, this.computers[index].processorCount, this.computers[index].finishedRuns);
                    this.lstComputers.Refresh();
                    return;
                }
                status = arry[2];
                // This is a list, so the same name reported twice counts twice toward the total.
                completedSeries.Add(status);
                this.computers[index].finishedRuns++;
                lblFinishedFiles.Text = completedSeries.Count.ToString();
                // The bar value never exceeds its Maximum, which Init_parallel set to the number
                // of series.
                if (completedSeries.Count <= barTotal.Properties.Maximum)
                {
                    this.barTotal.Properties.Value = completedSeries.Count;
                    this.barTotal.Refresh();
                }
                // Completion needs exact equality. It flips isRunning so no more names go out, and
                // turns the OK button into the close marker that btnOK_Click checks. Every row
                // then shows 0 active runs.
                if (completedSeries.Count == totalSeriesCount)
                {
                    this.isRunning = false;
                    this.btnOK.Text = AppConstants.WarningDialogTitle;
                    lblProgress.Text = "Operation is finished!";
                    for (index = 0; index < this.computers.Count; index++)
                    {
                        this.lstComputers.Items[index].Label.Text = string.Format(RUN_STATUS, this.computers[index].ipAddress, 0, this.computers[index].processorCount, this.computers[index].finishedRuns);
                    }
                }
                else
                {
                    this.lstComputers.Items[index].Label.Text = string.Format(RUN_STATUS, str, result, this.computers[index].processorCount, this.computers[index].finishedRuns);
                }
                this.lstComputers.Refresh();
                TimeSpan elapsed = DateTime.Now - this.timeArray;
                this.lblTotalCompTime.Text = FormatElapsed(elapsed.TotalSeconds);
                // The remaining time extrapolates the average time per finished series. For
                // example, 120 s elapsed with 4 of 10 done gives 120 / 4 × 6 = 180 s.
                double remainingSeconds = elapsed.TotalSeconds / (this.barTotal.Properties.Value * 1.0) * (this.barTotal.Properties.Maximum - this.barTotal.Properties.Value);
                this.lblTotalRemainTime.Text = FormatElapsed(remainingSeconds);
                return;
            }
            else
            {
                this.lblCheck.Text = "IP not found: " + str;
            }
        }
        finally
        {
            Monitor.Exit(this);
        }
    }

    /// <summary>
    /// Truncates to whole hours, minutes and seconds; for example, 3725.9 becomes 1 h, 2 min, 5 s.
    /// A day prefix appears only above 24 hours, so 90000 s gives "1 days " followed by 1 h, 0 min,
    /// 0 s, while exactly 24 hours stays as hours.
    /// </summary>
    public static string FormatElapsed(double seconds)
    {
        String str = string.Empty;
        int hours = (int)(seconds / 3600.0);
        seconds = seconds - hours * 3600;
        int minutes = (int)(seconds / 60.0);
        seconds = seconds - minutes * 60;
        if (hours > 24)
        {
            str = string.Format("{0} days", hours / 24) + " ";
            hours %= 24;
        }
        str = str + AppHelpers.FormatTwoDigits(hours) + ":" + AppHelpers.FormatTwoDigits(minutes) + ":" + AppHelpers.FormatTwoDigits((int)seconds);

        return str;
    }

    private void Run_parallel()
    {
        // In local-only mode there is at most one task per core. Remaining names go out only
        // through TryTakeNextFile.
        int defClients = Environment.ProcessorCount; //default value
        List<TMultiProcessingTS> tasks = new List<TMultiProcessingTS>();
        // Must run first: it resets the cursor and the completed list, sets the bar maximum and
        // builds the first batch of tasks.
        Init_parallel(tasks, defClients);

        this.ipAddress = FormRunScenario.FindLocalIPv4Address();
        FormRunScenario.ComputerEntry localComputer = new FormRunScenario.ComputerEntry(this.ipAddress, this.port);
        localComputer.processorCount = Environment.ProcessorCount;
        computers = new List<FormRunScenario.ComputerEntry>();
        computers.Add(localComputer);
        // The local machine is the only entry, so the gallery gets exactly one row.
        Init_ListView();

        int i = 0;
        for (; i < tasks.Count; i++)
        {
            // Background threads, so running workers do not keep the process alive after the
            // application closes.
            Thread thread = new Thread(new ParameterizedThreadStart(threadProc))
            {
                IsBackground = true
            };
            thread.Start(tasks[i]);
        }
        // With fewer tasks than cores, the row shows the real count instead of the core count that
        // Init_ListView wrote. For example, 3 series on 8 cores shows 3 of 8.
        if (i < localComputer.processorCount)
        {
            localComputer.activeRuns = i;
            this.lstComputers.Items[0].Label.Text = string.Format(RUN_STATUS, localComputer.ipAddress, localComputer.activeRuns, localComputer.processorCount, localComputer.finishedRuns);
            this.lstComputers.Refresh();
        }
    }

    /// <summary>
    /// Each machine gets one fixed-height row whose label Tag is its index in computers. The width
    /// is reduced by 18 when the machines outnumber Height/30 rows; a height of 318 fits 10 rows,
    /// so an 11th machine triggers the reduction.
    /// </summary>
    private void Init_ListView()
    {
        int itemWidth = lstComputers.Width - 4;
        if (lstComputers.Height / 30 < computers.Count)
        {
            itemWidth -= 18;
        }
        this.lstComputers.ItemSize = new NSize(itemWidth, 22);
        for (int i = 0; i < computers.Count; i++)
        {
            NGalleryItem item = new NGalleryItem();
            NLabelElement label = item.Label;
            label.ImageSize = new NSize(16, 16);
            label.Image = Resources.blue;
            label.ContentAlign = ContentAlignment.MiddleLeft;
            label.TreatAsOneEntity = false;
            label.ImageAlign = ContentAlignment.MiddleLeft;
            label.TextAlign = ContentAlignment.MiddleLeft;
            // The initial text shows every core as active, matching the free-core count that
            // getClientIp stored in activeRuns.
            label.Text = string.Format(RUN_STATUS, computers[i].ipAddress, computers[i].processorCount, computers[i].processorCount, computers[i].finishedRuns);
            label.Animatable = false;
            label.Tag = i;
            this.lstComputers.Items.Add(item);
        }
    }

    /// <summary>
    /// The batch is the first min(maxCount, seriesNames.Count) names, and nextSeriesIndex ends
    /// equal to the batch size. For example, 5 names with maxCount 8 give 5 tasks, and the cursor
    /// ends at 5. On an exception it shows the error and returns false.
    /// </summary>
    private bool Init_parallel(List<TMultiProcessingTS> tasks, int maxCount)
    {
        try
        {
            this.nextSeriesIndex = 0;
            completedSeries.Clear();

            // Registers this form with radarDataManager in realtime mode. FormClosing clears the
            // realtime flag.
            this.formMain.radarDataManager.IsRealtime = true;
            this.formMain.radarDataManager.ProcessTimeSeriesDialog = this;

            barTotal.Properties.Maximum = seriesNames.Count;
            this.lblTotalFiles.Text = string.Format(TOTAL_TS, totalSeriesCount);

            int i;
            TMultiProcessingTS mscenario;
            int taskCount = maxCount;
            if (taskCount > this.seriesNames.Count)
            {
                taskCount = this.seriesNames.Count;
            }
            for (i = 0; i < taskCount; i++)
            {
                mscenario = new TMultiProcessingTS();
                mscenario.SrcSQL = this.srcSQL;
                mscenario.DstSQL = this.dstSQL;
                mscenario.TimeStep = this.timeStep;
                mscenario.TSName = this.seriesNames[i];
                this.nextSeriesIndex++;
                tasks.Add(mscenario);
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
    /// Each task gets its own worker instance, built with formMain and the task's links, step and
    /// series name.
    /// </summary>
    private void threadProc(object state)
    {
        TMultiProcessingTS mts = (TMultiProcessingTS)state;
        MultiProcessingTSWorker _Task = new MultiProcessingTSWorker(this.formMain, mts);
        _Task.Run();
    }

    //formed as server
    private void Run_distribute_parallel()
    {
        // Starts with the local core count and then adds each reachable remote machine's free
        // cores, so the first batch covers every machine. For example, 4 local plus remotes with 2
        // and 6 free cores make 12 tasks.
        int defClients = Environment.ProcessorCount;
        List<TMultiProcessingTS> tasks = new List<TMultiProcessingTS>();
        try
        {
            this.ipAddress = FormRunScenario.FindLocalIPv4Address();
            // Tries successive ports until the listener starts; if 5555 is taken it tries 5556,
            // and so on. The bound port is the one later reported to remote machines.
            while (true)
            {
                try
                {
                    tcpListener = new TcpListener(IPAddress.Parse(this.ipAddress), this.port);
                    tcpListener.Start();
                    break;
                }
                catch
                {
                    this.port++;
                }
            }
            // The accept loop must be running before the machines are probed, because getClientIp
            // tells each one to call back on this port.
            renderThread = new Thread(new ThreadStart(startThread));
            renderThread.IsBackground = true;
            renderThread.Start();
            // Replaces computers with the reachable remote machines only. The local entry is
            // inserted at index 0 after the core total is taken, so it is not counted twice.
            GetAvaibleClients();

            int i = 0;
            for (; i < this.computers.Count; i++)
            {
                defClients += this.computers[i].processorCount;
            }
            Init_parallel(tasks, defClients);

            FormRunScenario.ComputerEntry localComputer = new FormRunScenario.ComputerEntry(this.ipAddress, this.port);
            localComputer.processorCount = Environment.ProcessorCount;
            this.computers.Insert(0, localComputer);
            Init_ListView();

            // The local machine takes the first tasks, one per core. After this loop, i is the
            // index of the first task left for remote machines.
            int maxRunsOnLocal = Environment.ProcessorCount;
            i = 0;
            for (; i < maxRunsOnLocal; i++)
            {
                if (i >= tasks.Count)
                {
                    break;
                }
                Thread worker = new Thread(new ParameterizedThreadStart(threadProc))
                {
                    IsBackground = true
                };
                worker.Start(tasks[i]);
            }
            if (i < maxRunsOnLocal)
            {
                this.computers[0].activeRuns = i;
                this.lstComputers.Items[0].Label.Text = string.Format(RUN_STATUS, this.computers[0].ipAddress, this.computers[0].activeRuns, this.computers[0].processorCount, this.computers[0].finishedRuns);
                this.lstComputers.Refresh();
            }

            Socket sk = null;
            // Each remote machine gets its own address, must answer "OK", then receives "PropTS".
            // For each core, a task goes through an "OK" exchange, its length as text and then the
            // raw BinaryFormatter bytes, each step waiting for a reply. "END" closes the hand-out.
            // A failed connect or an unconnected socket ends the whole method, so later machines
            // receive nothing from this batch.
            for (int index = 0; index < this.computers.Count; index++)
            {
                if (index != 0)
                {
                    //connect to other running instances of SWMM
                    try
                    {
                        sk = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                        sk.Connect(IPAddress.Parse(this.computers[index].ipAddress), this.computers[index].listenPort);
                    }
                    catch (Exception innerEx)
                    {
                        Console.Write(innerEx.Message);
                        return;
                    }
                    if (sk == null || !sk.Connected)
                    {
                        return;
                    }
                    // Each reply may take up to 10 s before ReceiveText's read times out.
                    sk.ReceiveTimeout = 10000;
                    FormRunScenario.SendText(sk, ipAddress);
                    string msg = FormRunScenario.ReceiveText(sk);
                    BinaryFormatter formatter = new BinaryFormatter();
                    if (msg == "OK")
                    {
                        FormRunScenario.SendText(sk, "PropTS");
                        FormRunScenario.ReceiveText(sk);
                        for (int j = 0; j < this.computers[index].processorCount; j++)
                        {
                            if (i >= tasks.Count)
                            {
                                break;
                            }
                            FormRunScenario.SendText(sk, "OK");
                            FormRunScenario.ReceiveText(sk);

                            MemoryStream stream = new MemoryStream();
                            formatter.Serialize(stream, tasks[i]);
                            byte[] buffer = stream.ToArray();
                            FormRunScenario.SendText(sk, buffer.Length.ToString());
                            FormRunScenario.ReceiveText(sk);
                            sk.Send(buffer, buffer.Length, SocketFlags.None);
                            FormRunScenario.ReceiveText(sk);
                            i++;
                            if (i >= tasks.Count)
                            {
                                break;
                            }
                        }

                        FormRunScenario.SendText(sk, "END");
                    }
                    // Stops visiting machines as soon as every task in the batch has been sent.
                    if (i >= tasks.Count)
                    {
                        break;
                    }
                }
            }
        }
        catch (Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
        }
    }

    /// <summary>
    /// Candidates come from formMain.FileEntries, whose FileName and Index are passed as the
    /// address and port, with this machine's own address skipped. Each candidate is probed in turn,
    /// and the error texts are written to the log as one message.
    /// </summary>
    private void GetAvaibleClients()
    {
        int i;
        List<int> failedIndices = new List<int>();
        StringBuilder errors = new StringBuilder();
        computers = new List<FormRunScenario.ComputerEntry>();
        if (this.formMain.FileEntries != null)
        {
            for (i = 0; i < this.formMain.FileEntries.Count; i++)
            {
                if (!AppHelpers.EqualsIgnoreCaseTrimmed(this.formMain.FileEntries[i].FileName, ipAddress))
                {
                    computers.Add(new FormRunScenario.ComputerEntry(this.formMain.FileEntries[i].FileName, this.formMain.FileEntries[i].Index));
                }
            }
        }
        for (i = 0; i < computers.Count; i++)
        {
            lblCheck.Text = string.Format("Checking connection with {0}...", computers[i].ipAddress);
            this.lblCheck.Refresh();
            if (!getClientIp(computers[i], errors))
            {
                failedIndices.Add(i);
            }
        }
        // The check label is hidden once probing ends. It stays hidden during the run, even though
        // ApplyStatus still writes error texts into it.
        this.lblCheck.Visible = false;
        // Removes failed entries from the highest index down, so earlier indices stay valid;
        // failures at 1 and 3 remove 3 first, then 1.
        i = failedIndices.Count - 1;
        for (; i >= 0; i--)
        {
            computers.RemoveAt(failedIndices[i]);
        }
        String strError = errors.ToString();
        if (!string.IsNullOrEmpty(strError))
        {
            this.formMain.WriteLogMessage(strError, AppConstants.ApplicationTitle);
        }
    }

    /// <summary>
    /// The exchange: send "REQ" and expect "OK" ("NO" means the machine refused). Then two
    /// "OK"/reply rounds, where the second reply is the free-core count. Then this machine's
    /// address and listener port, each acknowledged. A reply must arrive within 1 s, and zero free
    /// cores also rejects the machine.
    /// </summary>
    private bool getClientIp(FormRunScenario.ComputerEntry computer, StringBuilder errors)
    {
        try
        {
            AppHelpers.ShowWaitCursor();

            string str;
            Socket sk = null;
            try
            {
                sk = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                if (AppHelpers.EqualsIgnoreCaseTrimmed(computer.ipAddress, ipAddress))
                {
                    formMain.GetProgressStep();
                }
                sk.Connect(IPAddress.Parse(computer.ipAddress), computer.listenPort);
            }
            catch (Exception innerEx)
            {
                errors.AppendLine(string.Format("Failed to connect to {0} at port {1}.", computer.ipAddress, computer.listenPort));
                Console.Write(innerEx.Message);
                return false;
            }
            int freeCores;
            if (sk != null && sk.Connected)
            {
                sk.ReceiveTimeout = 1000;
                FormRunScenario.SendText(sk, "REQ");
                freeCores = 0;
                try
                {
                    str = FormRunScenario.ReceiveText(sk);
                    if (str != "OK")
                    {
                        if (str == "NO")
                        {
                            errors.AppendLine(string.Format("Client {0} is not set as volunteer for SWMM runs and rejects your request.", computer.ipAddress));
                        }
                        else
                        {
                            errors.AppendLine(string.Format("Client {0} is not available.", computer.ipAddress));
                        }
                        return false;
                    }
                    FormRunScenario.SendText(sk, "OK");
                    str = FormRunScenario.ReceiveText(sk);
                    FormRunScenario.SendText(sk, "OK");
                    str = FormRunScenario.ReceiveText(sk);
                    freeCores = Convert.ToInt32(str);
                    FormRunScenario.SendText(sk, ipAddress);
                    str = FormRunScenario.ReceiveText(sk);
                    FormRunScenario.SendText(sk, port.ToString());
                    str = FormRunScenario.ReceiveText(sk);
                }
                catch
                {
                    errors.AppendLine(string.Format("Error occured while communicating with client {0}.", computer.ipAddress));
                    return false;
                }
                if (freeCores == 0)
                {
                    errors.AppendLine(string.Format("Client {0} does not have free cores to run the scenario.", computer.ipAddress));
                    return false;
                }
                sk.Shutdown(SocketShutdown.Both);
                sk.Close();
                // The free-core count becomes both the machine's core total and its active runs,
                // and its message log and finished count start fresh.
                computer.processorCount = freeCores;
                computer.activeRuns = freeCores;
                computer.messages = new StringBuilder();
                computer.finishedRuns = 0;
                return true;
            }
            return false;
        }
        catch (Exception ex)
        {
            errors.AppendLine(ex.Message);
        }
        finally
        {
            AppHelpers.ResetCursor();
        }
        return false;
    }

    /// <summary>
    /// Blocks in AcceptSocket and gives each connection its own thread. The loop ends only through
    /// an exception, as when StopListening stops the listener.
    /// </summary>
    private void startThread()
    {
        try
        {
            while (true)
            {
                //Listen to the client
                Socket request = tcpListener.AcceptSocket();
                Thread thread = new Thread(new ParameterizedThreadStart(process));
                thread.Start(request);
            }
        }
        catch (Exception exception)
        {
            Console.WriteLine(exception.ToString());
        }
    }

    /// <summary>
    /// One short exchange per connection: read a status, apply it, reply with the next series name
    /// or "END". After "END", one final status is read. For example, a client that finished A sends
    /// "host;2;A" and gets back "B".
    /// </summary>
    private void process(object state)
    {
        Socket socket = (Socket)state;
        try
        {
        String status = FormRunScenario.ReceiveText(socket);
        if (!string.IsNullOrEmpty(status))
        {
            ReportStatus(status);
        }
        // "END" is sent in both cases: when the run is idle (true with null) and when the names
        // are used up (false).
        if (!TryTakeNextFile(out status) || status == null)
            status = "END";
        FormRunScenario.SendText(socket, status);
        if (status == "END")
        {
            status = FormRunScenario.ReceiveText(socket);
            if (!string.IsNullOrEmpty(status))
            {
                ReportStatus(status);
            }
        }
        }
        finally
        {
            socket.Close();
        }
    }

    /// <summary>
    /// Returns true with null when no run is active, true with the next name when one is left, and
    /// false when all names are given out. Any exception while reading the list also yields false.
    /// </summary>
    public bool TryTakeNextFile(out string seriesName)
    {
        try
        {
            Monitor.Enter(this);
            seriesName = null;
            if (IsIdle())
            {
                return true;
            }
            try
            {
                if (nextSeriesIndex < seriesNames.Count)
                {
                    seriesName = seriesNames[nextSeriesIndex];
                    nextSeriesIndex++;
                    return true;
                }
            }
            catch
            {
            }
            return false;
        }
        finally
        {
            Monitor.Exit(this);
        }
    }

    private void btnBrowseDst_Click(object sender, EventArgs e)
    {
        // Loads the link settings from the chosen file. The box is updated before LoadFromFile
        // runs, so a load failure still leaves the new path shown. The folder is remembered under
        // the same location key the source browser uses.
        OpenFileDialog dialog = new OpenFileDialog();

        try
        {
            string filter = Localizer2.GetLocalizedString("256");
            dialog.Filter = filter;
            dialog.InitialDirectory = formMain.locationPaths.GetPath(37);
            dialog.CheckFileExists = true;
            dialog.Title = this.btnConfigDst.Text;
            if (dialog.ShowDialog() == DialogResult.OK)
            {
                this.txtDst.Text = dialog.FileName;
                formMain.locationPaths.SetPath(37, Path.GetDirectoryName(dialog.FileName));
                dstSQL.LoadFromFile(dialog.FileName);
            }
        }
        catch (Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
        }
        finally
        {
            dialog.Dispose();
            dialog = null;
        }
    }

    private void btnBrowseSrc_Click(object sender, EventArgs e)
    {
        // Mirrors btnBrowseDst_Click but loads into srcSQL and updates txtSrc.
        OpenFileDialog dialog = new OpenFileDialog();

        try
        {
            string filter = Localizer2.GetLocalizedString("256");
            dialog.Filter = filter;
            dialog.InitialDirectory = formMain.locationPaths.GetPath(37);
            dialog.CheckFileExists = true;
            dialog.Title = this.btnConfigDst.Text;
            if (dialog.ShowDialog() == DialogResult.OK)
            {
                this.txtSrc.Text = dialog.FileName;
                formMain.locationPaths.SetPath(37, Path.GetDirectoryName(dialog.FileName));
                srcSQL.LoadFromFile(dialog.FileName);
            }
        }
        catch (Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
        }
        finally
        {
            dialog.Dispose();
            dialog = null;
        }
    }

    private void btnConfigDst_Click(object sender, EventArgs e)
    {
        try
        {
            // FormOpenSQL edits dstSQL through currentLink. The result is read before disposal,
            // and only OK refreshes the displayed path.
            FormOpenSQL sqlForm = new FormOpenSQL(37);
            sqlForm.currentLink = dstSQL;
            DialogResult dialogResult = sqlForm.ShowDialog();
            sqlForm.Dispose();
            if (dialogResult == DialogResult.OK)
            {
                this.txtDst.Text = dstSQL.FilePath;
            }
        }
        catch (Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
        }
    }

    private void btnConfigSrc_Click(object sender, EventArgs e)
    {
        try
        {
            // Same as btnConfigDst_Click, but for srcSQL and txtSrc.
            FormOpenSQL sqlForm = new FormOpenSQL(37);
            sqlForm.currentLink = srcSQL;
            DialogResult dialogResult = sqlForm.ShowDialog();
            sqlForm.Dispose();
            if (dialogResult == DialogResult.OK)
            {
                this.txtSrc.Text = srcSQL.FilePath;
            }
        }
        catch (Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
        }
    }

    /// <summary>
    /// Wraps a name in brackets and doubles any closing bracket, so "a]b" becomes "[a]]b]". A null
    /// name becomes "[]".
    /// </summary>
    private static string QuoteIdentifier(string name)
    {
        return "[" + (name ?? string.Empty).Replace("]", "]]") + "]";
    }

    /// <summary>
    /// The button text selects one of three actions. The close marker closes the form. While
    /// running, a click stops the run: clearing isRunning makes TryTakeNextFile answer "END" to
    /// later requests. Otherwise the inputs are checked and a run starts.
    /// </summary>
    private void btnOK_Click(object sender, EventArgs e)
    {
        try
        {
            if (btnOK.Text == AppConstants.WarningDialogTitle)
            {
                Close();
            }
            else if (isRunning)
            {
                isRunning = false;
                btnOK.Text = AppConstants.WarningDialogTitle;
            }
            else
            {
                // The checks run in order: source link and columns, source type, destination link
                // and columns, destination SQL use, then the step. The first failure shows its
                // message and aborts.
                if (!CheckLinkSettingsSQL(srcSQL, true))
                    return;
                if (srcSQL.Type != TSLType.IXRARIX_SQL)
                {
                    FormMessage.ShowTextWithIcon(srcSQL.NotSupport, MessageBoxIcon.Hand);
                    txtSrc.Focus();
                    return;
                }
                if (!CheckLinkSettingsSQL(dstSQL, false))
                    return;
                if (!dstSQL.UsesSql())
                {
                    FormMessage.ShowTextWithIcon(dstSQL.NotSupport, MessageBoxIcon.Hand);
                    txtDst.Focus();
                    return;
                }
                // Text that is not a number gives 0, so "abc" is rejected by the check that
                // follows.
                timeStep = AppHelpers.ToIntOrZero(this.txtStep.Text);
                if (timeStep <= 0)
                {
                    FormMessage.ShowTextWithIcon(@"Invalid time step: " + txtStep.Text, MessageBoxIcon.Hand);
                    txtStep.Focus();
                    return;
                }
                srcSQL.ShowMsg = true;
                SqlConnection connection = srcSQL.OpenConnection();
                if (connection == null)
                {
                    return;
                }
                string sql;

                // For this source type, the names are the distinct station ids of rows whose
                // sensor name is RADAR.
                if (srcSQL.Type == TSLType.IXRARIX_SQL)
                {
                    sql = "Select DISTINCT [STATION_ID] from " + QuoteIdentifier(srcSQL.TableName) + " WHERE SENSORNAME = \'RADAR\'";
                }
                else if (srcSQL.Type == TSLType.SQL)
                {
                    sql = "Select DISTINCT " + QuoteIdentifier(srcSQL.Field_ID) + " from " + QuoteIdentifier(srcSQL.TableName);
                }
                else if (srcSQL.Type == TSLType.CHI_SQL)
                {
                    sql = "Select " + srcSQL.Field_ID + " From DataSeries";
                }
                else
                {
                    return;
                }

                SqlCommand cmd = new SqlCommand(sql, connection);
                SqlDataAdapter ad = new SqlDataAdapter(cmd);
                DataTable dt = new DataTable();
                ad.Fill(dt);
                seriesNames = new List<string>();
                // Only the first column of each row is used, and empty values are skipped, so
                // totalSeriesCount can be smaller than the row count.
                if (dt != null && dt.Rows.Count > 0)
                {
                    for (int rowIndex = 0; rowIndex < dt.Rows.Count; rowIndex++)
                    {
                        String strTSName = dt.Rows[rowIndex].ItemArray[0].ToString();
                        if (!string.IsNullOrEmpty(strTSName))
                        {
                            seriesNames.Add(strTSName);
                        }
                    }
                }
                totalSeriesCount = seriesNames.Count;
                if (seriesNames.Count == 0)
                {
                    FormMessage.ShowTextWithIcon(@"No time series found in the source table.", MessageBoxIcon.Hand);
                    return;
                }
                // Hides every control, then shows only the OK button and the results panel, which
                // the constructor moved to the top-left corner.
                foreach (Control allcontrols in this.Controls)
                {
                    allcontrols.Visible = false;
                }
                btnOK.Visible = true;
                btnCancel.Visible = false;
                pnlResults.Visible = true;
                pnlResults.BringToFront();
                base.ClientSize = new Size(pnlResults.Bounds.Right + 12, AppHelpers.ScaleVertical(508));
                this.btnOK.Location = new Point(ClientSize.Width - 12 - this.btnOK.Width, this.btnOK.Location.Y);
                lblProgress.Text = @"Operation in progress:";
                Refresh();
                // isRunning must be true before the workers start, or TryTakeNextFile would hand
                // out nothing.
                isRunning = true;
                this.btnOK.Text = @"Stop";
                this.timeArray = DateTime.Now;
                if (chkGrid.Checked)
                {
                    Run_distribute_parallel();
                }
                else
                {
                    Run_parallel();
                }
                //根据实际出现的listviewitem的数量重新分配控件的大小和位置保证重合
                int heightDiff = (this.lstComputers.Items.Count + 1) * 24;
                //List里有几项，则需要在显示一项的基础上加几个间隔
                heightDiff = lstComputers.Height - heightDiff; //原始大小与实际大小差多少
                if (heightDiff > 0) //总差值大于0，即需要调整的情况下
                {
                    this.lstComputers.Height -= heightDiff;//减去多余的高度,使上下重合
                    pnlResults.Height -= heightDiff;
                    this.btnOK.Location = new Point(this.btnOK.Location.X, pnlResults.Location.Y + pnlResults.Height + 6); //6是button的Y偏移
                    ClientSize = new System.Drawing.Size(ClientSize.Width, btnOK.Bounds.Bottom + 12); //12是窗体底部空白长度
                }
            }
        }
        catch (Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
        }
    }

    /// <summary>
    /// showMessage only chooses between source and destination wording for the null message; every
    /// other failure is shown either way. This link type is tested by TimeseriesSqlStore. Other
    /// types must have every required column in the dbo schema of the link's table.
    /// </summary>
    private bool CheckLinkSettingsSQL(TimeseriesLink link, bool showMessage)
    {
        try
        {
            if (link == null)
            {
                if (showMessage)
                {
                    FormMessage.ShowTextWithIcon(@"Please setup source SQL table before continuing.", MessageBoxIcon.Hand);
                }
                else
                {
                    FormMessage.ShowTextWithIcon(@"Please setup destination SQL table before continuing.", MessageBoxIcon.Hand);
                }
                return false;
            }
            SqlConnection connection = link.OpenConnection();
            if (connection == null)
            {
                FormMessage.ShowTextWithIcon(link.ErrorMsg, MessageBoxIcon.Hand);
                return false;
            }
            if (link.Type == TSLType.CHI_SQL)
            {
                TimeseriesSqlStore store = new TimeseriesSqlStore(true);

                return store.TestConnection(link);
            }

            // Column names are compared case-insensitively. Add throws on a second name that
            // differs only in case, and that exception ends in the catch's error dialog.
            Dictionary<string, int> columns = new Dictionary<string, int>(StringComparer.InvariantCultureIgnoreCase);
            string owner = @"dbo";
            foreach (DataRow columnRow in connection.GetSchema("Columns", new string[] { link.Database, owner, link.TableName, null }).Rows)
            {
                string columnName = columnRow["COLUMN_NAME"].ToString();
                columns.Add(columnName, 0);
            }
            string[] requiredFields;
            if (link.Type == TSLType.IXRARIX_SQL)
            {
                // The reading columns fixed by AccessDatabase are required for this link type.
                // Other types need their three configured field names.
                requiredFields = AccessDatabase.GetReadingColumns();
            }
            else
            {
                requiredFields = new string[3] { link.Field_ID, link.Field_Time, link.Field_Value };
            }
            for (int fieldIndex = 0; fieldIndex < requiredFields.Length; fieldIndex++)
            {
                if (!columns.ContainsKey(requiredFields[fieldIndex]))
                {
                    FormMessage.ShowTextWithIcon(string.Format(@"Field '{0}' does not exist in table '{1}' (database: {2}).", requiredFields[fieldIndex], link.TableName, link.Database), MessageBoxIcon.Hand);
                    return false;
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

    protected override void Dispose(bool disposing)
    {
        if (disposing && components != null)
        {
            components.Dispose();
        }
        base.Dispose(disposing);
    }

    /// <summary>
    /// Designer layout for the settings area and the results panel. The constructor later moves the
    /// panel, shrinks the form and attaches the OK and Browse click handlers; the Configure
    /// handlers are attached here.
    /// </summary>
    private void InitializeComponent()
    {
        this.pnlResults = new Panel();
        this.lblFinishedFiles = new Label();
        this.label5 = new Label();
        this.lblTotalFiles = new Label();
        this.lstComputers = new NGalleryPanel();
        this.label15 = new Label();
        this.lblTotalRemainTime = new Label();
        this.lblTotalCompTime = new Label();
        this.label17 = new Label();
        this.barTotal = new NProgressBar();
        this.lblProgress = new Label();
        this.txtSrc = new CaptionTextBox();
        this.btnConfigSrc = new NButton();
        this.lblSrc = new Label();
        this.btnOK = new NButton();
        this.txtDst = new CaptionTextBox();
        this.btnConfigDst = new NButton();
        this.lblDst = new Label();
        this.label12 = new Label();
        this.txtStep = new CaptionTextBox();
        this.label2 = new Label();
        this.chkGrid = new NCheckBox();
        this.lblCheck = new Label();
        this.btnCancel = new NButton();
        this.lblNotes = new Label();
        this.btnBrowseDst = new NButton();
        this.btnBrowseSrc = new NButton();
        this.pnlResults.SuspendLayout();
        ((System.ComponentModel.ISupportInitialize)(this.lstComputers)).BeginInit();
        this.SuspendLayout();
        // 
        // pnlResults
        // 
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
        this.pnlResults.Location = new Point(500, 27);
        this.pnlResults.Name = "pnlResults";
        this.pnlResults.Size = new Size(456, 422);
        this.pnlResults.TabIndex = 132;
        // 
        // lblFinishedFiles
        // 
        this.lblFinishedFiles.AutoSize = true;
        this.lblFinishedFiles.Location = new Point(382, 79);
        this.lblFinishedFiles.Name = "lblFinishedFiles";
        this.lblFinishedFiles.Size = new Size(65, 13);
        this.lblFinishedFiles.TabIndex = 141;
        this.lblFinishedFiles.Text = "place holder";
        // 
        // label5
        // 
        this.label5.AutoSize = true;
        this.label5.Location = new Point(240, 79);
        this.label5.Name = "label5";
        this.label5.Size = new Size(136, 13);
        this.label5.TabIndex = 140;
        this.label5.Text = "Total time series competed:";
        // 
        // lblTotalFiles
        // 
        this.lblTotalFiles.AutoSize = true;
        this.lblTotalFiles.Location = new Point(240, 58);
        this.lblTotalFiles.Name = "lblTotalFiles";
        this.lblTotalFiles.Size = new Size(65, 13);
        this.lblTotalFiles.TabIndex = 139;
        this.lblTotalFiles.Text = "place holder";
        // 
        // lstComputers
        // 
        this.lstComputers.Location = new Point(3, 99);
        this.lstComputers.Name = "lstComputers";
        this.lstComputers.ShadowInfo.Draw = false;
        this.lstComputers.Size = new Size(445, 318);
        this.lstComputers.TabIndex = 138;
        // 
        // label15
        // 
        this.label15.AutoSize = true;
        this.label15.Location = new Point(3, 79);
        this.label15.Name = "label15";
        this.label15.Size = new Size(142, 13);
        this.label15.TabIndex = 137;
        this.label15.Text = "Total approx. time remaining:";
        // 
        // lblTotalRemainTime
        // 
        this.lblTotalRemainTime.AutoSize = true;
        this.lblTotalRemainTime.Location = new Point(155, 79);
        this.lblTotalRemainTime.Name = "lblTotalRemainTime";
        this.lblTotalRemainTime.Size = new Size(65, 13);
        this.lblTotalRemainTime.TabIndex = 136;
        this.lblTotalRemainTime.Text = "place holder";
        // 
        // lblTotalCompTime
        // 
        this.lblTotalCompTime.AutoSize = true;
        this.lblTotalCompTime.Location = new Point(155, 58);
        this.lblTotalCompTime.Name = "lblTotalCompTime";
        this.lblTotalCompTime.Size = new Size(65, 13);
        this.lblTotalCompTime.TabIndex = 134;
        this.lblTotalCompTime.Text = "place holder";
        // 
        // label17
        // 
        this.label17.AutoSize = true;
        this.label17.Location = new Point(3, 58);
        this.label17.Name = "label17";
        this.label17.Size = new Size(125, 13);
        this.label17.TabIndex = 135;
        this.label17.Text = "Total computational time:";
        // 
        // barTotal
        // 
        this.barTotal.Location = new Point(3, 31);
        this.barTotal.Name = "barTotal";
        this.barTotal.Properties.Segments = true;
        this.barTotal.Properties.SegmentStep = 10;
        this.barTotal.Properties.ShowText = true;
        this.barTotal.Properties.Style = Nevron.UI.WinForm.Controls.ProgressBarStyle.Gradient;
        this.barTotal.Size = new Size(444, 20);
        this.barTotal.TabIndex = 133;
        // 
        // lblProgress
        // 
        this.lblProgress.AutoSize = true;
        this.lblProgress.Location = new Point(3, 15);
        this.lblProgress.Name = "lblProgress";
        this.lblProgress.Size = new Size(77, 13);
        this.lblProgress.TabIndex = 132;
        this.lblProgress.Text = "Total progress:";
        // 
        // txtSrc
        // 
        this.txtSrc.Location = new Point(15, 70);
        this.txtSrc.Name = "txtSrc";
        this.txtSrc.ReadOnly = true;
        this.txtSrc.Size = new Size(304, 18);
        this.txtSrc.TabIndex = 1;
        // 
        // btnConfigSrc
        // 
        this.btnConfigSrc.Location = new Point(406, 68);
        this.btnConfigSrc.Name = "btnConfigSrc";
        this.btnConfigSrc.Size = new Size(75, 23);
        this.btnConfigSrc.TabIndex = 3;
        this.btnConfigSrc.Text = "Configure...";
        this.btnConfigSrc.UseVisualStyleBackColor = false;
        this.btnConfigSrc.Click += new EventHandler(this.btnConfigSrc_Click);
        // 
        // lblSrc
        // 
        this.lblSrc.AutoSize = true;
        this.lblSrc.Location = new Point(12, 52);
        this.lblSrc.Name = "lblSrc";
        this.lblSrc.Size = new Size(70, 13);
        this.lblSrc.TabIndex = 136;
        this.lblSrc.Text = "Source table:";
        // 
        // btnOK
        // 
        this.btnOK.Location = new Point(325, 209);
        this.btnOK.Name = "btnOK";
        this.btnOK.Size = new Size(75, 23);
        this.btnOK.TabIndex = 9;
        this.btnOK.Text = "&OK";
        this.btnOK.UseVisualStyleBackColor = false;
        // 
        // txtDst
        // 
        this.txtDst.Location = new Point(15, 113);
        this.txtDst.Name = "txtDst";
        this.txtDst.ReadOnly = true;
        this.txtDst.Size = new Size(304, 18);
        this.txtDst.TabIndex = 4;
        // 
        // btnConfigDst
        // 
        this.btnConfigDst.Location = new Point(406, 111);
        this.btnConfigDst.Name = "btnConfigDst";
        this.btnConfigDst.Size = new Size(75, 23);
        this.btnConfigDst.TabIndex = 6;
        this.btnConfigDst.Text = "Configure...";
        this.btnConfigDst.UseVisualStyleBackColor = false;
        this.btnConfigDst.Click += new EventHandler(this.btnConfigDst_Click);
        // 
        // lblDst
        // 
        this.lblDst.AutoSize = true;
        this.lblDst.Location = new Point(12, 95);
        this.lblDst.Name = "lblDst";
        this.lblDst.Size = new Size(89, 13);
        this.lblDst.TabIndex = 139;
        this.lblDst.Text = "Destination table:";
        // 
        // label12
        // 
        this.label12.AutoSize = true;
        this.label12.Location = new Point(12, 151);
        this.label12.Name = "label12";
        this.label12.Size = new Size(80, 13);
        this.label12.TabIndex = 143;
        this.label12.Text = "Fixed time step:";
        // 
        // txtStep
        // 
        this.txtStep.Location = new Point(98, 150);
        this.txtStep.Name = "txtStep";
        this.txtStep.Size = new Size(67, 18);
        this.txtStep.TabIndex = 7;
        // 
        // label2
        // 
        this.label2.AutoSize = true;
        this.label2.Location = new Point(171, 151);
        this.label2.Name = "label2";
        this.label2.Size = new Size(23, 13);
        this.label2.TabIndex = 144;
        this.label2.Text = "min";
        // 
        // chkGrid
        // 
        this.chkGrid.ButtonProperties.BorderOffset = 2;
        this.chkGrid.Location = new Point(15, 182);
        this.chkGrid.Name = "chkGrid";
        this.chkGrid.Size = new Size(274, 17);
        this.chkGrid.TabIndex = 8;
        this.chkGrid.Text = "Use computational grid";
        // 
        // lblCheck
        // 
        this.lblCheck.AutoSize = true;
        this.lblCheck.Location = new Point(12, 215);
        this.lblCheck.Name = "lblCheck";
        this.lblCheck.Size = new Size(65, 13);
        this.lblCheck.TabIndex = 146;
        this.lblCheck.Text = "place holder";
        // 
        // btnCancel
        // 
        this.btnCancel.DialogResult = DialogResult.Cancel;
        this.btnCancel.Location = new Point(406, 209);
        this.btnCancel.Name = "btnCancel";
        this.btnCancel.Size = new Size(75, 23);
        this.btnCancel.TabIndex = 10;
        this.btnCancel.Text = "Cancel";
        this.btnCancel.UseVisualStyleBackColor = false;
        // 
        // lblNotes
        // 
        this.lblNotes.AutoSize = true;
        this.lblNotes.Location = new Point(12, 12);
        this.lblNotes.Name = "lblNotes";
        this.lblNotes.Size = new Size(70, 13);
        this.lblNotes.TabIndex = 147;
        this.lblNotes.Text = "Source table:";
        // 
        // btnBrowseDst
        // 
        this.btnBrowseDst.Location = new Point(325, 111);
        this.btnBrowseDst.Name = "btnBrowseDst";
        this.btnBrowseDst.Size = new Size(75, 23);
        this.btnBrowseDst.TabIndex = 5;
        this.btnBrowseDst.Text = "Browse...";
        this.btnBrowseDst.UseVisualStyleBackColor = false;
        // 
        // btnBrowseSrc
        // 
        this.btnBrowseSrc.Location = new Point(325, 68);
        this.btnBrowseSrc.Name = "btnBrowseSrc";
        this.btnBrowseSrc.Size = new Size(75, 23);
        this.btnBrowseSrc.TabIndex = 2;
        this.btnBrowseSrc.Text = "Browse...";
        this.btnBrowseSrc.UseVisualStyleBackColor = false;
        // 
        // FormProcessTS
        // 
        this.AcceptButton = this.btnOK;
        this.AutoScaleDimensions = new SizeF(6F, 13F);
        this.AutoScaleMode = AutoScaleMode.Font;
        this.CancelButton = this.btnCancel;
        this.ClientSize = new Size(982, 478);
        this.Controls.Add(this.btnBrowseSrc);
        this.Controls.Add(this.btnBrowseDst);
        this.Controls.Add(this.lblNotes);
        this.Controls.Add(this.btnCancel);
        this.Controls.Add(this.lblCheck);
        this.Controls.Add(this.chkGrid);
        this.Controls.Add(this.label2);
        this.Controls.Add(this.label12);
        this.Controls.Add(this.txtStep);
        this.Controls.Add(this.txtDst);
        this.Controls.Add(this.btnConfigDst);
        this.Controls.Add(this.lblDst);
        this.Controls.Add(this.txtSrc);
        this.Controls.Add(this.btnConfigSrc);
        this.Controls.Add(this.lblSrc);
        this.Controls.Add(this.btnOK);
        this.Controls.Add(this.pnlResults);
        this.FormBorderStyle = FormBorderStyle.Fixed3D;
        this.MaximizeBox = false;
        this.MinimizeBox = false;
        this.Name = "FormProcessTS";
        this.ShowIcon = false;
        this.ShowInTaskbar = false;
        this.StartPosition = FormStartPosition.CenterScreen;
        this.Text = "Process Time Series";
        this.pnlResults.ResumeLayout(false);
        this.pnlResults.PerformLayout();
        ((System.ComponentModel.ISupportInitialize)(this.lstComputers)).EndInit();
        this.ResumeLayout(false);
        this.PerformLayout();
    }
}
