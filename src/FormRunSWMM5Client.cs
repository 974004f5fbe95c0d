/*
 * Runs a SWMM5 simulation on this machine for a remote server and reports its progress to that
 * server over two TCP connections. When the form is shown, StartRun opens the request channel,
 * then the status channel, and then runs RunLoop on the UI thread. The request channel sends a
 * handshake, then passes its socket to a background thread that waits for a cancel reply; that
 * thread sets cancelRequested, which the step loop in RunSimulation polls. Status messages are
 * comma-prefixed codes ("0," to "3," for progress, "4" at the end, "5," for errors), and each is
 * acknowledged by an "OK" reply. The file also holds static helpers for stitching, splitting and
 * rounding time series values, label tables for function displays, and fit statistics over
 * desired/computed value pairs.
 */
using PCSWMM;
using PCSWMM.Properties;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Windows.Forms;

internal static class ServiceLocator
{
    private static IWindowHandler handler;

    private static object syncRoot = new object();

    /// <summary>
    /// Uses double-checked locking so that only one DefaultInitializer is created and attached
    /// across threads. Every exception is swallowed, so a caller can get back null if construction
    /// fails.
    /// </summary>
    internal static IWindowHandler GetInitializer()
    {
        try
        {
            if (handler == null)
            {
                lock (syncRoot)
                {
                    if (handler == null)
                    {
                        handler = (IWindowHandler)(object)new DefaultInitializer();
                        handler.Attach();
                    }
                }
            }
        }
        catch
        {
        }

        return handler;
    }
}

public class FormRunSWMM5Client : Form
{
    #region Fields

    /// <summary>
    /// Returned by RunSimulation when the engine loop stops because the server asked to cancel.
    /// RunLoop uses it to skip the final "4" status message.
    /// </summary>
    public const int StatusCancel = -111;

    /// <summary>
    /// Returned by RunSimulation when the input file is missing; that case has already sent its own
    /// "5," message, so RunLoop does not report it again.
    /// </summary>
    public const int StatusError = -1111;

    /// <summary>
    /// Number of progress reports spread over the simulated span; it matches the divisor in
    /// RunSimulation.
    /// </summary>
    public const int StepCount = 20;

    public const int SecondsPerDay = 86400;

    public const string StatusTag = "STATUS";

    public const string RequestTag = "REQ";

    public const string OkTag = "OK";

    public const string NoTag = "NO";

    public const string EndTag = "END";

    public const string HoldTag = "HOLD";

    public const string DoneTag = "DONE";

    public const string GridTag = "GRID";

    public const string Code0 = "0";

    public const string Code1 = "1";

    public const string Code2 = "2";

    public const string Code3 = "3";

    public const string Code4 = "4";

    public const string Code5 = "5";

    public const string PropertyTimeSeriesTag = "PropTS";

    /// <summary>
    /// Dotted IPv4 text; ConnectSocket parses it with IPAddress.Parse, which throws on a host name.
    /// </summary>
    private string serverAddress;

    private int serverPort;

    private string inputFile;

    private int scenarioIndex;

    /// <summary>
    /// False in both constructors. It selects the sibling .out/.rpt paths in DeleteOutputFiles and
    /// gates the copy branch in RunLoop.
    /// </summary>
    private bool copyOutputs;

    /// <summary>
    /// Set from the most recent ConnectSocket call; StartRun checks it to decide whether to run at
    /// all.
    /// </summary>
    private bool isConnected;

    private DateTime startDateTime;

    private DateTime runStartTime;

    /// <summary>
    /// Simulated span in seconds, from start to end in the engine options; zero aborts the run.
    /// </summary>
    private double simulationSeconds;

    private bool isRunning;

    /// <summary>
    /// Carries progress, errors and the final "4" message; SendStatusWithAck expects an "OK" reply
    /// after each send.
    /// </summary>
    private Socket statusSocket;

    /// <summary>
    /// Written by the listener thread and read by the step loop in RunSimulation. Once set,
    /// stepping stops at the next iteration.
    /// </summary>
    private bool cancelRequested;

    /// <summary>
    /// Number of progress reports sent so far; RunSimulation multiplies it by the report interval
    /// to get the next simulated-time threshold.
    /// </summary>
    private int progressCount;

    private Thread listener;

    private Socket requestSocket;

    /// <summary>
    /// Any error along the run sets this, and RunLoop then leaves the form open so the log can be
    /// read.
    /// </summary>
    private bool hasError;

    private SwmmVersions.SwmmVersion swmmVersion;

    private IContainer components;

    private CaptionTextBox txtLog;
    #endregion

    #region Constructors

    /// <summary>
    /// Builds no controls and leaves the connection settings at their defaults.
    /// </summary>
    public FormRunSWMM5Client()
    {
        copyOutputs = false;
    }

    /// <summary>
    /// Stores the run settings and sets the title to a localized caption followed by the input file
    /// name without its extension.
    /// </summary>
    public FormRunSWMM5Client(string inputPath, string address, int port, int scenario, SwmmVersions.SwmmVersion version)
    {
        this.swmmVersion = version;
        this.inputFile = inputPath;
        this.serverAddress = address;
        this.serverPort = port;
        this.copyOutputs = false;
        this.scenarioIndex = scenario;
        this.hasError = false;
        this.progressCount = 0;
        this.cancelRequested = false;
        this.InitializeComponent();
        this.Text = Localizer2.GetLocalizedString("1265");
        this.Text = this.Text + ": " + Path.GetFileNameWithoutExtension(this.inputFile);
    }
    #endregion

    #region Methods
    /// <summary>
    /// Entry point of the whole run: writes the opening log line, then runs StartRun synchronously
    /// inside the Shown event. Any exception is dropped.
    /// </summary>
    private void FormRunSWMM5Client_Shown(object sender, EventArgs e)
    {
        try
        {
            this.txtLog.Text = string.Format(Localizer2.GetLocalizedString("1266"), this.inputFile, this.serverAddress, this.serverPort);
            this.StartRun();
        }
        catch
        {
        }
    }

    /// <summary>
    /// Calls Refresh after each append so new text is painted even though the UI thread stays busy
    /// in RunLoop. The method does nothing once the form is disposed.
    /// </summary>
    private void AppendLog(string message)
    {
        try
        {
            if (!this.IsDisposed)
            {
                this.txtLog.AppendText("\r\n" + message);
                this.txtLog.Refresh();
            }
        }
        catch
        {
        }
    }

    /// <summary>
    /// isRunning must be true before OpenRequestChannel, because the listener thread checks it once
    /// at start and exits if it is false.
    /// </summary>
    private void StartRun()
    {
        this.isRunning = true;
        this.OpenRequestChannel();
        this.OpenStatusChannel();
        if (this.isConnected)
        {
            this.RunLoop();
        }
    }

    private void CloseForm()
    {
        base.Close();
    }

    /// <summary>
    /// Marshals the close onto the form's thread through Invoke when called from another thread.
    /// </summary>
    internal void CloseFormSafely()
    {
        if (base.InvokeRequired)
        {
            FormRunSWMM5Client.CloseRequestHandler @delegate = new FormRunSWMM5Client.CloseRequestHandler(this.CloseForm);
            base.Invoke(@delegate, new object[0]);
        }
        else
        {
            this.CloseForm();
        }
    }

    private Socket ConnectSocket()
    {
        Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
        socket.Connect(IPAddress.Parse(this.serverAddress), this.serverPort);
        this.isConnected = socket.Connected;
        return socket;
    }

    /// <summary>
    /// Handshake order: read the server greeting, send the scenario index and wait for a reply,
    /// send the local IPv4 address and wait for a reply, then send "REQ". Replies on this channel
    /// are not checked. Failures only go to the console, and no listener is started.
    /// </summary>
    private void OpenRequestChannel()
    {
        try
        {
            this.requestSocket = this.ConnectSocket();
            this.ReceiveMessage(this.requestSocket);
            this.SendAndReceive(this.requestSocket, this.scenarioIndex.ToString());
            this.SendAndReceive(this.requestSocket, FormRunScenario.FindLocalIPv4Address());
            this.SendMessage(this.requestSocket, "REQ");
            // The thread is a background thread, so it does not keep the process alive if it is
            // still blocked in Receive.
            this.listener = new Thread(new ParameterizedThreadStart(this.ListenForCancel));
            this.listener.Name = "listener";
            this.listener.IsBackground = true;
            this.listener.Start(this.requestSocket);
        }
        catch (Exception ex)
        {
            Console.Write(ex.Message);
        }
    }

    /// <summary>
    /// Follows the same handshake as the request channel, but each reply is checked for "OK". Any
    /// exception sets hasError, and the run can still go ahead if an earlier connection set
    /// isConnected.
    /// </summary>
    private void OpenStatusChannel()
    {
        try
        {
            this.AppendLog(string.Format(Localizer2.GetLocalizedString("1267"), this.serverAddress, this.serverPort));
            this.statusSocket = this.ConnectSocket();
            this.AppendLog(Localizer2.GetLocalizedString("1268"));
            this.AppendLog(string.Format(Localizer2.GetLocalizedString("1269"), this.inputFile));
            // Ten seconds in milliseconds; a receive that times out makes ReceiveMessage return
            // null.
            this.statusSocket.ReceiveTimeout = 10000;
            this.ReceiveMessage(this.statusSocket);
            this.AppendLog("ACK received from server.\r\nSend selected scenario index to server.");
            this.SendStatusWithAck(this.scenarioIndex.ToString());
            this.SendStatusWithAck(FormRunScenario.FindLocalIPv4Address());
            this.AppendLog(Localizer2.GetLocalizedString("1270"));
        }
        catch (Exception ex)
        {
            this.AppendLog(ex.Message);
            this.hasError = true;
        }
    }

    /// <summary>
    /// A value of -1 means Receive waits with no time limit. The thread makes one receive only; a
    /// reply equal to "OK" under AppHelpers.EqualsIgnoreCaseTrimmed counts as a cancel request.
    /// When RunLoop later closes the socket, Receive throws and the reply stays null, so no cancel
    /// is set.
    /// </summary>
    private void ListenForCancel(object state)
    {
        Socket socket = (Socket)state;
        socket.ReceiveTimeout = -1;
        if (this.isRunning)
        {
            byte[] array = new byte[256];
            int size;
            string @string = null;
            try
            {
                size = socket.Receive(array, array.Length, SocketFlags.None);
                @string = AppHelpers.DefaultEncoding().GetString(array, 0, size);
            }
            catch (Exception ex)
            {
                Console.Write(ex.ToString());
            }
            if (AppHelpers.EqualsIgnoreCaseTrimmed(@string, "OK"))
            {
                this.cancelRequested = true;
                this.SendMessage(this.statusSocket, Localizer2.GetLocalizedString("1262"));
                return;
            }
        }
    }

    /// <summary>
    /// Because ReceiveMessage swallows errors and returns null, this returns true whenever the send
    /// goes through.
    /// </summary>
    private bool SendAndReceive(Socket socket, string message)
    {
        this.SendMessage(socket, message);
        try
        {
            this.ReceiveMessage(socket);
        }
        catch (Exception ex)
        {
            Console.Write(ex.ToString());
            return false;
        }

        return true;
    }

    /// <summary>
    /// A timeout makes ReceiveMessage return null rather than throw, so it shows up here as a wrong
    /// ack. In that case the method still returns true.
    /// </summary>
    private bool SendStatusWithAck(string message)
    {
        this.SendToStatusSocket(message);
        try
        {
            string reply = this.ReceiveMessage(this.statusSocket);
            if (reply != "OK")
            {
                this.AppendLog(string.Format("Wrong ack from server: {0}.\r\n", reply));
            }
        }
        catch
        {
            this.hasError = true;
            this.AppendLog(string.Format(Localizer2.GetLocalizedString("1272"), message));
            return false;
        }

        return true;
    }

    /// <summary>
    /// Makes a single Receive of at most 256 bytes. A longer reply, or one split across packets, is
    /// not joined. The method returns null on any socket error or timeout.
    /// </summary>
    private string ReceiveMessage(Socket socket)
    {
        byte[] buffer = new byte[256];
        int count;
        string result = null;
        try
        {
            count = socket.Receive(buffer, buffer.Length, SocketFlags.None);
            result = Encoding.Default.GetString(buffer, 0, count);
        }
        catch
        {
        }

        return result;
    }

    /// <summary>
    /// Each pass clears isRunning in both the try and the catch, so the body runs once. It reports
    /// errors other than the two status codes by reading the report file, sends "4" unless the run
    /// was cancelled, then closes the status socket.
    /// </summary>
    private void RunLoop()
    {
        while (this.isRunning)
        {
            try
            {
                string fileNameWithoutExtension = Path.GetFileNameWithoutExtension(this.inputFile);
                long errorCode = this.RunSimulation();
                if (errorCode == 0L && this.copyOutputs)
                {
                    try
                    {
                        string basePath = Path.GetDirectoryName(this.inputFile) + "\\" + fileNameWithoutExtension;
                        string path = basePath + ".out";
                        string targetPath = Path.GetDirectoryName(this.inputFile) + "\\" + fileNameWithoutExtension + ".out";
                        File.Copy(path, targetPath, true);
                        string path2 = basePath + ".rpt";
                        targetPath = Path.GetDirectoryName(this.inputFile) + "\\" + fileNameWithoutExtension + ".rpt";
                        File.Copy(path2, targetPath, true);
                    }
                    catch (Exception ex)
                    {
                        this.SendToStatusSocket("5," + Localizer2.GetLocalizedString("1273") + ex.Message);
                    }
                }
                else if (errorCode != 0L && errorCode != -1111L && errorCode != -111L)
                {
                    this.hasError = true;
                    string errorMessage = FormRunScenario.ReadReportErrors(Path.ChangeExtension(this.inputFile, ".rpt"), "<br/>") +
                                   string.Format(Localizer2.GetLocalizedString("1215"), fileNameWithoutExtension + ".rpt",
                                                 FormRunScenario.FindLocalIPv4Address(),
                                                 Path.GetDirectoryName(this.inputFile) + "\\");
                    this.AppendLog(errorMessage);
                    this.SendToStatusSocket("5," + errorMessage);
                }
                // After a cancel, "4" is not sent. The shorter 2 s timeout limits how long the
                // final ack can hold up closing.
                if (errorCode != -111L)
                {
                    this.statusSocket.ReceiveTimeout = 2000;
                    this.SendStatusWithAck("4");
                }
                this.statusSocket.Disconnect(false);
                this.statusSocket.Close();
                this.isRunning = false;
                this.isConnected = false;
            }
            catch (Exception ex2)
            {
                this.hasError = true;
                this.AppendLog(Localizer2.GetLocalizedString("1274") + ex2.Message);
                this.isRunning = false;
            }
        }
        // A 1 ms timeout and then Close end the listener's blocked Receive. Abort stops the thread
        // if it is still alive.
        if (this.requestSocket != null)
        {
            this.requestSocket.ReceiveTimeout = 1;
            this.requestSocket.Close();
        }
        if (this.listener != null && this.listener.IsAlive)
        {
            this.listener.Abort();
        }
        // On error the form stays open with the log visible.
        if (!this.hasError)
        {
            this.CloseFormSafely();
        }
    }

    /// <summary>
    /// A failed send clears isRunning but does not set hasError.
    /// </summary>
    private void SendMessage(Socket socket, string message)
    {
        try
        {
            byte[] bytes = AppHelpers.DefaultEncoding().GetBytes(message.ToCharArray());
            socket.Send(bytes, bytes.Length, SocketFlags.None);
        }
        catch (Exception ex)
        {
            Console.Write(ex.ToString());
            this.isRunning = false;
        }
    }

    /// <summary>
    /// Unlike SendMessage, a failure here also sets hasError and logs the exception, which keeps
    /// the form open at the end.
    /// </summary>
    private void SendToStatusSocket(string message)
    {
        try
        {
            byte[] bytes = AppHelpers.DefaultEncoding().GetBytes(message.ToCharArray());
            this.statusSocket.Send(bytes, bytes.Length, SocketFlags.None);
        }
        catch (Exception ex)
        {
            this.hasError = true;
            this.AppendLog(Localizer2.GetLocalizedString("1274") + ex.Message);
            this.isRunning = false;
        }
    }

    /// <summary>
    /// Clears the previous .rpt and .out files before a run, and again after a cancel. File.Delete
    /// does not throw for a file that does not exist, so a false result means a real I/O failure,
    /// and RunSimulation then skips the engine.
    /// </summary>
    private bool DeleteOutputFiles(ProjectFile project)
    {
        try
        {
            string fileNameWithoutExtension = Path.GetFileNameWithoutExtension(this.inputFile);
            string path;
            if (this.copyOutputs)
            {
                path = Path.GetDirectoryName(this.inputFile) + "\\" + fileNameWithoutExtension + ".rpt";
            }
            else
            {
                path = project.ReportFilePath;
            }
            File.Delete(path);
            if (this.copyOutputs)
            {
                path = Path.GetDirectoryName(this.inputFile) + "\\" + fileNameWithoutExtension + ".out";
            }
            else
            {
                path = project.OutputFilePath;
            }
            File.Delete(path);
        }
        catch (Exception ex)
        {
            string message = "5" + Localizer2.GetLocalizedString("1275") + ex.Message;
            this.SendMessage(this.statusSocket, message);
            return false;
        }

        return true;
    }

    /// <summary>
    /// Post-run step for a project: loads its derive settings and runs their checks, updates the
    /// continuity statistics from the report, then loads the erosion summary values if erosion is
    /// enabled. Every exception is swallowed.
    /// </summary>
    internal static void RunModel(ProjectFile project)
    {
        try
        {
            DeriveSettings settings = new DeriveSettings(null);
            settings.LoadFromLines(project, project.ReadDeriveSettings());
            FileType fileType;
            bool checkResult;
            settings.RunChecks(out fileType, out checkResult);

            FormRunSWMM5Client.UpdateModelProperties(project);
            ErosionLabels erosion = new ErosionLabels(project);
            erosion.LoadSettings(project);
            if (erosion.enabled)
            {
                erosion.LoadSummaryValues();
            }
        }
        catch
        {
        }
    }

    /// <summary>
    /// Does nothing without a project or an existing report file. Continuity values equal to -999.0
    /// are left unwritten, while the report's last line and the statistics write always happen.
    /// </summary>
    internal static void UpdateModelProperties(ProjectFile project)
    {
        if (project == null)
        {
            return;
        }

        if (!File.Exists(project.ReportFilePath)) return;

        double runoffError;
        double flowRoutingError;
        double qualityRoutingError;
        double groundwaterError;
        FormMain.ReadContinuityErrors(project.ReportFilePath, out runoffError, out flowRoutingError, out qualityRoutingError, out groundwaterError);

        if (runoffError != -999.0)
        {
            project.gclass312_0.string_6 = runoffError.ToString();
        }

        if (flowRoutingError != -999.0)
        {
            project.gclass312_0.string_7 = flowRoutingError.ToString();
        }

        project.gclass312_0.string_4 = FormRunConfirm.ReadLastLine(project.ReportFilePath);
        ProjectInfo.WriteStatistics(project, true);
    }
    
    /// <summary>
    /// Result codes: StatusError for a missing input file, -1 for a zero-length span, a failed
    /// delete or an exception, StatusCancel after a cancel, otherwise the engine's own code with 0
    /// meaning success. The engine is opened, started, stepped, ended and then closed in that
    /// order.
    /// </summary>
    private long RunSimulation()
    {
        long result;
        try
        {
            if (!File.Exists(this.inputFile))
            {
                string text = this.inputFile;
                text = string.Format(Localizer2.GetLocalizedString("1231"), text);
                this.SendToStatusSocket("5," + text);
                this.AppendLog(text);
                this.hasError = true;
                result = -1111L;
            }
            else
            {
                this.AppendLog(Localizer2.GetLocalizedString("1277"));
                var eldoc = new ProjectInputReader(AppContext.MainForm);
                eldoc.method_11(this.inputFile, 1, false);
                PCSWMM.TProject engProject = eldoc.Project();
                // Start and end come from the engine's parsed options; their difference in seconds
                // sets both the zero-length check and the report interval.
                this.startDateTime = engProject.Options.GetSimulationStart(true);
                System.DateTime dateTime = engProject.Options.GetSimulationEnd(true);
                TimeSpan timeSpan = dateTime - this.startDateTime;
                this.simulationSeconds = timeSpan.TotalSeconds;
                if (this.simulationSeconds == 0.0)
                {
                    this.SendToStatusSocket("5," + Localizer2.GetLocalizedString("1232"));
                    result = -1L;
                }
                else
                {
                    // Example: a 2-day run gives 172800 s, so a report is due every 8640 s of
                    // simulated time.
                    double reportInterval = this.simulationSeconds / 20.0;
                    ProjectFile projectFile = new ProjectFile(this.inputFile, false);
                    string reportPath = projectFile.ReportFilePath;
                    string outputPath = projectFile.OutputFilePath;
                    double elapsedTime = 0.0;
                    float runoffContinuity = 0f;
                    float flowContinuity = 0f;
                    float qualityContinuity = 0f;
                    result = -1L;
                    if (this.DeleteOutputFiles(projectFile))
                    {
                        DateTime now = DateTime.Now;
                        this.AppendLog(string.Format("swmm_open {0} {1} {2}", this.inputFile, reportPath, outputPath));
                        SwmmVersions tswmm = new SwmmVersions(this.swmmVersion);
                        result = tswmm.Open(this.inputFile, reportPath, outputPath);
                        if (result == 0L)
                        {
                            this.AppendLog(Localizer2.GetLocalizedString("1278"));
                            result = tswmm.Start(1);
                            if (result == 0L)
                            {
                                this.runStartTime = DateTime.Now;

                                // Step returns elapsed time in days, hence the factor of 86400.
                                // With progressCount at 0 the threshold is 0, so the first step
                                // past zero reports at once. A report also goes out after 10
                                // wall-clock seconds, and every report advances the threshold by
                                // one interval. The loop ends when elapsed time returns to 0, the
                                // engine returns an error, or a cancel arrives.
                                do
                                {
                                    result = tswmm.Step(ref elapsedTime);
                                    DateTime current = DateTime.Now;
                                    TimeSpan sinceReport = current - now;
                                    double nextReport = reportInterval * this.progressCount;
                                    if (elapsedTime * 86400.0 > nextReport || sinceReport.TotalSeconds > 10.0)
                                    {
                                        now = current;
                                        this.ReportProgress(elapsedTime);
                                    }
                                }
                                while (elapsedTime > 0.0 && result == 0L && !this.cancelRequested);
                            }

                            if (this.cancelRequested)
                            {
                                result = -111L;
                            }

                            // Mass balance errors are read into locals after End.
                            tswmm.End();
                            tswmm.GetMassBalanceErrors(ref runoffContinuity, ref flowContinuity, ref qualityContinuity);
                        }

                        if (!this.cancelRequested)
                        {
                            this.AppendLog(Localizer2.GetLocalizedString("1279"));
                        }
                        else
                        {
                            this.AppendLog(Localizer2.GetLocalizedString("1280"));
                        }

                        // Close is called whenever the delete succeeded, even when Open or Start
                        // failed.
                        tswmm.Close();
                        if (result == -111L)
                        {
                            this.DeleteOutputFiles(projectFile);
                        }
                    }
                }
            }
        }
        catch (Exception ex)
        {
            this.hasError = true;
            this.AppendLog("In Start: " + ex.Message);
            this.SendToStatusSocket("5," + ex.Message);
            result = -1L;
        }

        return result;
    }

    /// <summary>
    /// Builds four CRLF-joined lines: "0," whole simulated seconds, "1," the simulated date in
    /// current-culture format, "2," wall seconds since stepping began, and "3," estimated wall
    /// seconds left. Example: halfway through a 2-day run after 30 s gives 30 / 0.5 × 1.5 = 90 s
    /// left.
    /// </summary>
    private void ReportProgress(double elapsedDays)
    {
        double elapsedSeconds = elapsedDays * 86400.0;
        string status = ",";
        this.progressCount++;
        if (this.simulationSeconds > 0.0)
        {
            int wholeSeconds = (int)elapsedSeconds;
            status = "0," + wholeSeconds;
        }

        DateTime dateTime = this.startDateTime.AddDays(elapsedDays);
        status = status + "\r\n1," + dateTime;
        TimeSpan timeSpan = DateTime.Now - this.runStartTime;
        int wallSeconds = (int)timeSpan.TotalSeconds;
        status = status + "\r\n2," + wallSeconds;
        double remainingDays = this.simulationSeconds / 86400.0 - elapsedDays;
        wallSeconds = (int)(timeSpan.TotalSeconds / elapsedDays * remainingDays);
        status = status + "\r\n3," + wallSeconds;
        this.AppendLog(Localizer2.GetLocalizedString("1281") + status);
        this.SendStatusWithAck(status);
    }
    #endregion

    protected override void Dispose(bool disposing)
    {
        if (disposing && components != null) components.Dispose();
        base.Dispose(disposing);
    }

    #region Windows Form Designer generated code
    /// <summary>
    /// Builds the log text box and wires the Shown event that starts the run.
    /// </summary>
    private void InitializeComponent()
    {
        this.txtLog = new CaptionTextBox();
        this.SuspendLayout();
        // 
        // txtLog
        // 
        this.txtLog.Location = new System.Drawing.Point(12, 12);
        this.txtLog.Multiline = true;
        this.txtLog.Name = "txtLog";
        this.txtLog.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
        this.txtLog.Size = new System.Drawing.Size(499, 365);
        this.txtLog.TabIndex = 0;
        // 
        // FormRunSWMM5Client
        // 
        this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
        this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        this.ClientSize = new System.Drawing.Size(523, 389);
        this.Controls.Add(this.txtLog);
        this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.Fixed3D;
        this.Name = "FormRunSWMM5Client";
        this.ShowIcon = false;
        this.Text = "Run SWMM5 Client";
        this.Shown += new System.EventHandler(this.FormRunSWMM5Client_Shown);
        this.ResumeLayout(false);

    }
    #endregion

    /// <summary>
    /// Lets CloseFormSafely pass CloseForm to Invoke.
    /// </summary>
    private delegate void CloseRequestHandler();
}

/// <summary>
/// Holds an output file path and a report file path together.
/// </summary>
internal class RunFileNames
{
    public string outputFile;

    public string reportFile;
}

public class StitchUtilities
{
    /// <summary>
    /// Orders the caller's list in place by each series' first time, using pairwise swaps, then
    /// stitches every series into target from earliest to latest. A null or empty list returns
    /// false, and so does any exception, such as a series with no time points.
    /// </summary>
    public static bool StitchSeries(PCSWMM.TimeSeriesType target, List<PCSWMM.TimeSeriesType> seriesList, PCSWMM.Enums.StitchTSType stitchType,
        double stitchValue, bool stitchOption)
    {
        bool result;
        try
        {
            if (seriesList == null || seriesList.Count == 0)
            {
                result = false;
            }
            else
            {
                for (int i = 0; i < seriesList.Count - 1; i++)
                {
                    for (int j = i + 1; j < seriesList.Count; j++)
                    {
                        if (seriesList[j].Time[0] < seriesList[i].Time[0])
                        {
                            TimeSeriesType timeSeriesType = seriesList[j];
                            seriesList[j] = seriesList[i];
                            seriesList[i] = timeSeriesType;
                        }
                    }
                }
                for (int k = 0; k < seriesList.Count; k++)
                {
                    target.StitchWith(seriesList[k], stitchType, stitchValue, stitchOption);
                }
                result = true;
            }
        }
        catch
        {
            result = false;
        }

        return result;
    }

    /// <summary>
    /// Caps each source value at threshold and writes the surplus into excess at the same index.
    /// Example with threshold 5: 8 becomes 5 and 3, and 4 becomes 4 and 0. excess must have room
    /// for NumPoints entries. Source is marked loaded and its file marked changed.
    /// </summary>
    public static void SplitAboveThreshold(PCSWMM.TimeSeriesType source, PCSWMM.TimeSeriesType excess, float threshold)
    {
        for (int i = 0; i < source.NumPoints; i++)
        {
            if (source.Value[i] > threshold)
            {
                excess.Value[i] = source.Value[i] - threshold;
                source.Value[i] = threshold;
            }
            else
            {
                excess.Value[i] = 0f;
            }

            excess.Time[i] = source.Time[i];
        }

        source.IsLoaded = true;
        source.Fn.TSFile.HasChanged = true;
    }

    /// <summary>
    /// Shifts the magnitude into [0.1, 1) while tracking a power-of-ten scale, then rounds to 4
    /// decimals, which keeps 4 significant digits. Example: 1234.567 becomes 0.1234567 with scale
    /// 10000, rounds to 0.1235 and gives 1235. Zero returns 0, and the sign is restored at the end.
    /// </summary>
    public static float RoundToSignificant(float value)
    {
        float result;
        if (value == 0f)
        {
            result = 0f;
        }
        else
        {
            float scale = 1f;
            float sign;
            if (value < 0f)
            {
                sign = -1f;
            }
            else
            {
                sign = 1f;
            }

            value *= sign;
            while (value < 0.1f)
            {
                value *= 10f;
                scale /= 10f;
            }

            while (value >= 1f)
            {
                value /= 10f;
                scale *= 10f;
            }

            value = (float)Math.Round((double)value, 4, MidpointRounding.AwayFromZero);
            result = sign * value * scale;
        }

        return result;
    }

    /// <summary>
    /// Returns false on anything but OK and leaves the ref values unchanged. On OK, startDate and
    /// timeStepMinutes take the dialog's values.
    /// </summary>
    public static bool ShowStartDialog(ref System.DateTime startDate, ref int timeStepMinutes, ref bool timeOfDayEnabled)
    {
        FormStartDate formStartDate = new FormStartDate();
        formStartDate.Owner = AppContext.MainForm;
        formStartDate.TimeStepMinutes = timeStepMinutes;
        formStartDate.TimeOfDayEnabled = timeOfDayEnabled;
        formStartDate.StartDate = startDate;
        if (formStartDate.ShowDialog(null) != DialogResult.OK)
        {
            return false;
        }

        startDate = formStartDate.StartDate;
        timeStepMinutes = formStartDate.TimeStepMinutes;
        return true;
    }
}

/// <summary>
/// Holds labels, unit text, graph range and a value table for ten display slots of one function.
/// </summary>
internal class FunctionDisplayInfo
{
    #region Fields
    private const int LabelCount = 10;

    internal float lowerLimit;

    internal float upperLimit;

    internal float interval;

    internal int unitIndex;

    internal int locationCount;

    internal string[] typeLabels;

    internal string[] unitLabels;

    /// <summary>
    /// Sized [10, locationCount] by AllocateValues; the first index is the label slot.
    /// </summary>
    internal double[,] values;

    internal DateTime startDate;

    internal int firstIndex;

    internal int lastIndex;
    #endregion

    #region Methods
    /// <summary>
    /// Gives "type (unit)", or the type alone when the unit is empty, as in slots 5 and 6.
    /// </summary>
    internal string GetLabel(int index)
    {
        if (string.IsNullOrEmpty(this.unitLabels[index]))
        {
            return this.typeLabels[index];
        }

        return this.typeLabels[index] + " (" + this.unitLabels[index] + ")";
    }

    /// <summary>
    /// Sets unitIndex from the unit definition's Limit and fills both label arrays. The value table
    /// is rebuilt only when allocateValues is true, which discards any earlier values.
    /// </summary>
    internal ConfigEntry LoadFunction(FunctionType function, bool allocateValues)
    {
        ConfigEntry item = ObjFunction.GetUnitDefinition(function.DataUnits);
        this.unitIndex = item.Limit;
        this.SetTypeLabels(function.Type);
        this.SetUnitLabels(function.DataUnits, item.Value);
        if (allocateValues)
        {
            this.AllocateValues(function.Locations.Count);
        }

        return item;
    }

    private void AllocateValues(int count)
    {
        locationCount = count;
        values = new double[LabelCount, count];
    }

    /// <summary>
    /// Slots 0 to 2 use the data units, slots 3 and 4 the default title, slots 5 and 6 none, and
    /// slots 7 to 9 the definition's value units.
    /// </summary>
    private void SetUnitLabels(string dataUnits, string valueUnits)
    {
        unitLabels = new string[LabelCount];
        unitLabels[0] = dataUnits;
        unitLabels[1] = dataUnits;
        unitLabels[2] = dataUnits;
        unitLabels[3] = ObjFunction.GetDefaultTitle();
        unitLabels[4] = ObjFunction.GetDefaultTitle();
        unitLabels[5] = string.Empty;
        unitLabels[6] = string.Empty;
        unitLabels[7] = valueUnits;
        unitLabels[8] = valueUnits;
        unitLabels[9] = valueUnits;
    }

    /// <summary>
    /// Slots 0 to 2 and 9 add the function type to the base label. French with the add label type
    /// uses a separate localized string for slot 9.
    /// </summary>
    private void SetTypeLabels(string type)
    {
        typeLabels = new string[LabelCount];
        typeLabels[0] = ObjFunction.GetFunctionLabels()[0] + type;
        typeLabels[1] = ObjFunction.GetFunctionLabels()[1] + type;
        typeLabels[2] = ObjFunction.GetFunctionLabels()[2] + type;
        typeLabels[3] = ObjFunction.GetFunctionLabels()[3];
        typeLabels[4] = ObjFunction.GetFunctionLabels()[4];
        typeLabels[5] = ObjFunction.GetFunctionLabels()[5];
        typeLabels[6] = ObjFunction.GetFunctionLabels()[6];
        typeLabels[7] = ObjFunction.GetFunctionLabels()[7];
        typeLabels[8] = ObjFunction.GetFunctionLabels()[8];
        if (Localizer2.GetLanguage() == Localizer2.Languages.French && type == AppConstants.AddLabel)
        {
            this.typeLabels[9] = Localizer2.GetLocalizedString("8654");
            return;
        }

        this.typeLabels[9] = ObjFunction.GetFunctionLabels()[9] + type;
    }

    /// <summary>
    /// Copies min, max and spacing from the graph style matched to the function's type and units.
    /// Null leaves the fields as they are.
    /// </summary>
    internal void LoadGraphRange(FunctionType function)
    {
        if (function == null)
        {
            return;
        }

        FunctionGraph functionGraph = AppContext.MainForm.Graph.gclass69_0.GetGraphStyle(function.Type, function.DataUnits);
        this.lowerLimit = functionGraph.RangeMin;
        this.upperLimit = functionGraph.RangeMax;
        this.interval = functionGraph.Spacing;
    }
    #endregion
}

internal class ChartLabels
{
    #region Fields
    /// <summary>
    /// Shared cache of ten localized labels; null means it is rebuilt on next use.
    /// </summary>
    private static string[] defaultLabels;
    /// <summary>
    /// These indices match the slots that LoadValues fills with each statistic.
    /// </summary>
    private const int NashSutcliffeIndex = 2;
    private const int PearsonIndex = 3;
    private const int EuclideanDistanceIndex = 4;
    private const int RelativeSquaredErrorIndex = 5;
    private const int RootMeanSquareIndex = 6;
    private const int RootMeanSquareToMeanIndex = 7;
    private const int MeanRelativeErrorIndex = 8;
    private const int MedianRelativeErrorIndex = 9;
    internal string label;
    internal int count;
    internal string[] displayLabels;
    internal float[] values;
    #endregion

    #region Constructors
    static ChartLabels()
    {
        ResetCache();
    }

    /// <summary>
    /// Clears the cache so the next instance rebuilds the labels through Localizer2.
    /// </summary>
    internal static void ResetCache()
    {
        defaultLabels = null;
    }
    #endregion

    #region Methods
    [System.Runtime.CompilerServices.SpecialName]
    private string[] GetDefaultLabels()
    {
        if (defaultLabels == null)
        {
            defaultLabels = new string[]
            {
                Localizer2.GetLocalizedString("4714"),
                Localizer2.GetLocalizedString("4715"),
                Localizer2.GetLocalizedString("4716"),
                Localizer2.GetLocalizedString("5359"),
                Localizer2.GetLocalizedString("4718"),
                Localizer2.GetLocalizedString("4719"),
                Localizer2.GetLocalizedString("4720"),
                Localizer2.GetLocalizedString("4721"),
                Localizer2.GetLocalizedString("4717"),
                Localizer2.GetLocalizedString("10791")
            };
            // Every "2" character in the third label is replaced by Resources.strSuper2.
            defaultLabels[2] = defaultLabels[2].Replace("2", PCSWMM.Properties.Resources.strSuper2);
        }

        return defaultLabels;
    }

    /// <summary>
    /// Copies the cached labels so that changes to one instance's displayLabels do not alter the
    /// shared cache.
    /// </summary>
    internal ChartLabels()
    {
        count = GetDefaultLabels().Length;
        displayLabels = new string[count];
        values = new float[count];
        Array.Copy(GetDefaultLabels(), displayLabels, count);
    }

    /// <summary>
    /// Slots 0 and 1 both get the percent root error of sum. If a metric throws, the slots filled
    /// before it keep their new values and later slots keep whatever they held.
    /// </summary>
    internal void LoadValues(SeriesValuePair[] pairs)
    {
        try
        {
            values[0] = (values[1] = SeriesPairMetrics.PercentRootErrorOfSum(pairs));
            values[2] = SeriesPairMetrics.NashSutcliffe(pairs);
            values[3] = SeriesPairMetrics.PearsonCorrelation(pairs);
            values[4] = SeriesPairMetrics.EuclideanDistance(pairs);
            values[5] = SeriesPairMetrics.SumRelativeSquaredError(pairs);
            values[6] = SeriesPairMetrics.RootMeanSquareDifference(pairs);
            values[7] = SeriesPairMetrics.RootMeanSquareToMean(pairs);
            values[8] = SeriesPairMetrics.MeanAbsoluteRelativeError(pairs);
            values[9] = SeriesPairMetrics.MedianAbsoluteRelativeError(pairs);
        }
        catch (Exception ex)
        {
            Console.Write(ex.ToString());
        }
    }
    #endregion
}

/// <summary>
/// One desired value and one computed value at the same point; arrays of these feed the
/// SeriesPairMetrics statistics.
/// </summary>
[System.Diagnostics.DebuggerDisplay("Desired:Computed = {Desired}:{Computed}")]
public struct SeriesValuePair
{
    public float Desired;

    public float Computed;

    public SeriesValuePair(float desired, float computed)
    {
        Desired = desired;
        Computed = computed;
    }
}
