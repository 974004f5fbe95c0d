/*
 * Turns the command line into startup commands and runs them. The constructor normalizes the raw
 * arguments and parses options (arguments starting with '-'). Open-project and script commands are
 * queued in command-line order, while help, version, license, run and exit each fill a single
 * slot. TryHandleStartup reports parse errors and runs an immediate command (help, version or
 * license), or hands a plain file path to an existing instance. ApplyToMainForm registers this
 * object on the main form and can queue an open-project command, and Execute runs the queue, the
 * resume step, the run and then the exit. Output goes to the parent console when attaching
 * succeeds, and to message boxes otherwise unless -rn suppressed them.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;
using PCSWMM.Scripts;

internal class StartupArguments
{
    /// <summary>
    /// None is only used by LicenseCommand, whose Execute override ignores the kind.
    /// RunWithoutResume comes from -rn and differs from RunSimulation only in showing no dialog and
    /// printing completion to the console.
    /// </summary>
    private enum CommandKind
    {
        None,
        OpenProject,
        RunScript,
        RunSimulation,
        RunWithoutResume,
        Exit,
        Help,
        Version
    }

    /// <summary>
    /// One queued startup action; Kind selects the branch in Execute. The done flag is true only
    /// while a simulation started by this command is running: it is set before RunSimulation and
    /// cleared in its completion callback, and the outer Execute reads it to defer exit and console
    /// release.
    /// </summary>
    private class StartupCommand
    {
        private readonly CommandKind kind;

        private readonly string argument;

        private bool done;

        /// <summary>
        /// Gives the command access to the owner's message output, console writer and
        /// consoleAttached flag.
        /// </summary>
        protected StartupArguments owner;

        internal CommandKind Kind()
        {
            return kind;
        }

        internal string Argument()
        {
            return argument;
        }

        internal bool IsDone()
        {
            return done;
        }

        private void SetDone(bool value)
        {
            done = value;
        }

        internal StartupCommand(StartupArguments startupArguments, CommandKind commandKind, string commandArgument)
        {
            owner = startupArguments;
            kind = commandKind;
            argument = commandArgument;
            SetDone(false);
        }

        internal virtual void Execute()
        {
            switch (Kind())
            {
                case CommandKind.OpenProject:
                    AppContext.MainForm.OpenProject(Argument());
                    break;
                case CommandKind.RunScript:
                    CodeExplorer.RunScript(Argument());
                    break;
                case CommandKind.RunSimulation:
                case CommandKind.RunWithoutResume:
                    // True for -r and --run, false for -rn, which reports completion on the
                    // console instead of in a dialog.
                    bool showDialog = Kind() == CommandKind.RunSimulation;
                    // Set before the run starts so that the outer Execute, checking IsDone right
                    // after, hands the exit and console release to the completion callback.
                    SetDone(true);
                    // Simulation output is routed to the console writer for the duration of the
                    // run and detached again in the callback.
                    FormRunSWMM5.SetOutputWriter(owner.WriteConsole);
                    AppContext.MainForm.RunSimulation(false, false, showDialog, () =>
                    {
                        FormRunSWMM5.SetOutputWriter(null);
                        if (showDialog)
                        {
                            owner.ShowMessage("Simulation complete", MessageBoxIcon.Asterisk);
                        }
                        else
                        {
                            Console.WriteLine("\r\nSimulation complete");
                        }
                        // Clearing the flag is what lets the poll timer in the outer Execute fire
                        // a pending exit command.
                        SetDone(false);
                        if (owner.consoleAttached)
                        {
                            NativeMethods.FreeConsole();
                        }
                    });
                    break;
                case CommandKind.Exit:
                    AppContext.MainForm.Close();
                    break;
                case CommandKind.Help:
                    owner.ShowHelp();
                    break;
                case CommandKind.Version:
                    owner.ShowVersion();
                    break;
            }
        }
    }

    /// <summary>
    /// Carries the -a email and license number, or the -d flag. Both options share one instance, so
    /// a later option overwrites the fields. Any exception thrown during activation or deactivation
    /// is swallowed.
    /// </summary>
    private class LicenseCommand : StartupCommand
    {
        internal string userEmail;

        internal string licenseNumber;

        internal bool deactivate;

        internal LicenseCommand(StartupArguments startupArguments)
            : base(startupArguments, CommandKind.None, null)
        {
            deactivate = false;
        }

        internal override void Execute()
        {
            try
            {
                // Deactivation takes the email and license number from the stored license. If none
                // loads, the load error is shown and nothing is deactivated.
                if (deactivate)
                {
                    if (LoadStoredLicense())
                    {
                        Deactivate();
                    }
                }
                else
                {
                    Activate();
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Checks that the email and license number are present, in that order, then calls
        /// ActivateLicense. On failure, error code 801 appends the email to the message and 800
        /// prefixes the license number. On success, both online activation and ActivateSoftware
        /// must succeed for the success message; otherwise the display message plus three localized
        /// lines is shown.
        /// </summary>
        private void Activate()
        {
            SoftwareActivator activator = new SoftwareActivator();
            if (string.IsNullOrEmpty(userEmail))
            {
                owner.ShowMessage("Missing user email. Usage:\r\n\tPCSWMM -a <email> <license>");
            }
            else if (string.IsNullOrEmpty(licenseNumber))
            {
                owner.ShowMessage("Missing user license number. Usage:\r\n\tPCSWMM -a <email> <license>");
            }
            else if (!activator.ActivateLicense(userEmail, licenseNumber))
            {
                if (activator.ErrorCode == 801)
                {
                    activator.Message = activator.Message + AppConstants.ColonSeparator() + userEmail;
                }
                else if (activator.ErrorCode == 800)
                {
                    activator.Message = licenseNumber + AppConstants.ColonSeparator() + activator.Message;
                }
                owner.ShowMessage(activator.Message);
            }
            else if (activator.ActivateOnline(true, false) && activator.ActivateSoftware())
            {
                owner.ShowMessage(userEmail + " (" + licenseNumber + "): " + string.Format(Localizer2.GetLocalizedString("5508"), "PCSWMM 2024 Professional 2D"), MessageBoxIcon.Asterisk);
            }
            else
            {
                string text = activator.GetDisplayMessage() + "\r\n" + Localizer2.GetLocalizedString("5524") + "\r\n" + Localizer2.GetLocalizedString("5525") + "\r\n" + Localizer2.GetLocalizedString("5526");
                owner.ShowMessage(text);
            }
        }

        /// <summary>
        /// Returns false after showing the license manager's last error when no license is stored.
        /// Otherwise it fills userEmail and licenseNumber so Deactivate's messages can name them.
        /// </summary>
        private bool LoadStoredLicense()
        {
            LicenseInfo license = LicenseManager.GetInstance().LoadLicense();
            if (license == null)
            {
                owner.ShowMessage(LicenseManager.GetInstance().GetLastError());
                return false;
            }
            userEmail = license.GetUserName();
            licenseNumber = license.GetLicenseNumber();
            return true;
        }

        private void Deactivate()
        {
            SoftwareActivator activator = new SoftwareActivator();
            activator.ActivateOnline(false, true);
            // Success is judged by IsDeactivated after the call, not by ActivateOnline's return
            // value.
            if (activator.IsDeactivated)
            {
                string text = string.Format("{0}\r\n{1} ({2})", Localizer2.GetLocalizedString("10583"), userEmail, licenseNumber);
                owner.ShowMessage(text, MessageBoxIcon.Asterisk);
                return;
            }
            string text2 = activator.GetDisplayMessage() + "\r\n" + Localizer2.GetLocalizedString("5524") + "\r\n" + Localizer2.GetLocalizedString("5525") + "\r\n" + Localizer2.GetLocalizedString("5526");
            owner.ShowMessage(text2);
        }
    }

    /// <summary>
    /// True once any argument of at least two characters starts with '-'.
    /// </summary>
    private bool hasOptions;

    /// <summary>
    /// Holds only the most recent parse error; a later error overwrites an earlier one.
    /// </summary>
    private string errorMessage;

    private readonly string[] arguments;

    /// <summary>
    /// Open-project and script commands in command-line order; they run before the resume, run and
    /// exit steps.
    /// </summary>
    private List<StartupCommand> commands;

    private LicenseCommand licenseCommand;

    private StartupCommand helpCommand;

    private StartupCommand versionCommand;

    /// <summary>
    /// Chosen after parsing in priority order help, version, license; it runs in TryHandleStartup
    /// without the main form's command queue.
    /// </summary>
    private StartupCommand immediateCommand;

    /// <summary>
    /// The last of -r (outside compact mode), --run or -rn wins.
    /// </summary>
    private StartupCommand runCommand;

    private StartupCommand exitCommand;

    /// <summary>
    /// Copied to the main form's resumeRun at the start of Execute; set by --resume, by -r in
    /// compact mode, or by IsResumeRequest.
    /// </summary>
    private bool resume;

    private StreamWriter consoleWriter;

    /// <summary>
    /// Cleared only by -rn in this class; with no console attached, messages are then dropped.
    /// </summary>
    private bool showMessageBoxes = true;

    /// <summary>
    /// Result of AttachConsole; when true, ShowMessage and WriteConsole write to the console
    /// instead of showing dialogs.
    /// </summary>
    private bool consoleAttached;

    /// <summary>
    /// Exit alone counts, but help, version, license and run alone do not: "-e" gives true, "--run"
    /// gives false.
    /// </summary>
    internal bool HasCommands()
    {
        if (commands != null && commands.Count > 0)
        {
            return true;
        }
        return exitCommand != null;
    }

    internal bool HasOptions()
    {
        return hasOptions;
    }

    private void SetHasOptions(bool value)
    {
        hasOptions = value;
    }

    internal string ErrorMessage()
    {
        return errorMessage;
    }

    private void SetErrorMessage(string value)
    {
        errorMessage = value;
    }

    public string[] Arguments()
    {
        return arguments;
    }

    internal bool ShowMessageBoxes()
    {
        return showMessageBoxes;
    }

    private void SetShowMessageBoxes(bool value)
    {
        showMessageBoxes = value;
    }

    /// <summary>
    /// Within this class, only -rn clears showMessageBoxes, so this is true when -e is combined
    /// with -rn; ApplyToMainForm then hides the taskbar button.
    /// </summary>
    internal bool IsExitOnly()
    {
        if (exitCommand != null)
        {
            return !ShowMessageBoxes();
        }
        return false;
    }

    public StartupArguments(string[] args)
    {
        // Reset before parsing, because ParseOption can set it to true.
        resume = false;
        arguments = NormalizeArguments(args);
        commands = new List<StartupCommand>();
        ParseArguments();
    }

    internal void ShowHelp()
    {
        string usage = "Usage: PCSWMM.exe [option [arg] ...] ...\r\nOptions and arguments, use double-quote if argument contains space:\r\n-f arg : open a project after PCSWMM start (also --filepath); arg is project file path (*.inp;*.pcz;*.rap;*.tsp)\r\n-s arg : run a script after PCSWMM start (also --script); arg is script name";
        // The -r line depends on compact mode, matching ParseOption, where -r sets resume in
        // compact mode and creates a run command otherwise.
        usage = ((!FormMain.IsCompactMode) ? (usage + "\r\n-r     : use it with -f option. if specified, start running the simulation after open a SWMM5/EPANET project (also --run)") : (usage + "\r\n-r     : use it with -f option. if specified, start realtime run after open a SWMM5/EPANET project\r\n         or, start downloading radar files after open a RAP project (also --resume)"));
        usage += "\r\n-a arg : activate a license on this computer and exit (also --activate); arg is user email and license number\r\n-d     : deactivate a license on this computer and exit (also --deactivate)\r\n-e     : exit PCSWMM (also --exit)\r\n-v     : print the PCSWMM version number and exit (also --version)\r\n-h     : print this help message and exit (also --help)\r\n";
        ShowMessage(usage, MessageBoxIcon.Asterisk);
    }

    internal void ShowVersion()
    {
        string title = Startup2.GetAppTitle();
        ShowMessage(title, MessageBoxIcon.Asterisk);
    }

    /// <summary>
    /// With more than one argument, the raw command line is cut from the first occurrence of
    /// args[0] onward. If that tail differs from args[0] and names an existing file, the whole tail
    /// becomes the only argument. For example, an unquoted C:\My Projects\a.inp arrives as "C:\My"
    /// and "Projects\a.inp", and the tail rejoins them into one path. A position of 0 is rejected
    /// because the executable name comes first.
    /// </summary>
    private string[] NormalizeArguments(string[] args)
    {
        if (args.Length > 1)
        {
            string commandLine = Environment.CommandLine;
            int position = commandLine.IndexOf(args[0], StringComparison.OrdinalIgnoreCase);
            if (position > 0)
            {
                commandLine = commandLine.Substring(position);
                if (!AppHelpers.EqualsIgnoreCaseTrimmed(args[0], commandLine) && File.Exists(commandLine))
                {
                    args = new string[1] { commandLine };
                }
            }
        }
        return args;
    }

    internal void Execute()
    {
        try
        {
            // Set before the queued commands run, so a project opened by them can see the resume
            // flag.
            AppContext.MainForm.resumeRun = resume;
            AttachToConsole();
            for (int i = 0; i < commands.Count; i++)
            {
                commands[i].Execute();
            }
            // Once the project is open, the resume flag starts a radar project's download and
            // refresh, or the real-time run of any other project (when its real-time run is on).
            if (AppContext.MainForm.resumeRun)
            {
                if (AppContext.MainForm.radarDataManager.HasShapeFile())
                    AppContext.MainForm.ProjectCtrl.StartDownload();
                else if (AppContext.MainForm.gclass1_0 != null)
                    AppContext.MainForm.GetRealtimeRunManager().StartRealtimeRun();
            }
            if (runCommand != null)
            {
                runCommand.Execute();
            }
            // If the run is still in progress, the exit waits: a one-second poll runs it once the
            // completion callback clears done. Otherwise the exit, if any, runs immediately.
            if (runCommand != null && runCommand.IsDone())
            {
                if (exitCommand != null)
                {
                    // A Windows Forms timer ticks on the UI thread, so the exit command runs
                    // there.
                    Timer pollTimer = new Timer();
                    pollTimer.Interval = 1000;
                    pollTimer.Tick += (sender, e) =>
                    {
                        if (!runCommand.IsDone())
                        {
                            pollTimer.Stop();
                            exitCommand.Execute();
                        }
                    };
                    pollTimer.Start();
                }
            }
            else
            {
                exitCommand?.Execute();
            }
        }
        finally
        {
            // The console is freed even if a command throws; a run still in progress frees it when
            // it completes, so its output and completion message still reach the console.
            if (consoleAttached && (runCommand == null || !runCommand.IsDone()))
            {
                NativeMethods.FreeConsole();
            }
        }
    }

    private void AttachToConsole()
    {
        // The writer on standard output is created before attaching, and ShowMessage and
        // WriteConsole write through it as well as through Console.
        Stream stream = Console.OpenStandardOutput();
        consoleWriter = new StreamWriter(stream);
        consoleWriter.AutoFlush = true;
        IntPtr intPtr = new IntPtr(-1);
        consoleAttached = NativeMethods.AttachConsole(intPtr);
    }

    /// <summary>
    /// When a console is attached, the message goes through the writer and again through Console
    /// after a blank line, then an Enter keystroke is sent to the active window. Otherwise a
    /// message box is shown unless -rn suppressed it. The default Hand icon marks errors;
    /// informational callers pass Asterisk.
    /// </summary>
    internal void ShowMessage(string message, MessageBoxIcon icon = MessageBoxIcon.Hand)
    {
        if (consoleAttached)
        {
            consoleWriter?.WriteLine(message);
            Console.WriteLine();
            Console.WriteLine(message);
            SendKeys.SendWait("{ENTER}");
        }
        else if (ShowMessageBoxes())
        {
            FormMessage.ShowTextWithIcon(message, icon);
        }
    }

    /// <summary>
    /// Installed as the simulation output writer during a run; without a console, the text is
    /// discarded.
    /// </summary>
    internal void WriteConsole(string text)
    {
        if (consoleAttached)
        {
            consoleWriter?.Write(text);
            Console.Write(text);
        }
    }

    /// <summary>
    /// Parsing starts at the first argument of at least two characters beginning with '-', and
    /// earlier arguments are ignored. With "x.inp -f y.inp", only y.inp is queued. ParseOption
    /// advances the index past consumed values, or to the end to stop the loop.
    /// </summary>
    private void ParseArguments()
    {
        int num = -1;
        if (Arguments() != null && Arguments().Length != 0)
        {
            // "<file> -resume" ("-resumeDownload" for a radar project), as the program registers its
            // restart, is no option: ApplyToMainForm opens the file and resumes.
            if (IsResumeRequest(Arguments()[0], Arguments()))
            {
                return;
            }
            for (int i = 0; i < Arguments().Length; i++)
            {
                if (Arguments()[i] != null && Arguments()[i].Length >= 2 && Arguments()[i][0] == '-')
                {
                    SetHasOptions(true);
                    num = i;
                    break;
                }
            }
            if (HasOptions())
            {
                for (int j = num; j < Arguments().Length; j++)
                {
                    ParseOption(ref j);
                }
                if (helpCommand != null)
                {
                    immediateCommand = helpCommand;
                }
                else if (versionCommand != null)
                {
                    immediateCommand = versionCommand;
                }
                else if (licenseCommand != null)
                {
                    immediateCommand = licenseCommand;
                }
            }
            return;
        }
    }

    /// <summary>
    /// Only the last recorded parse error is shown.
    /// </summary>
    private void ReportError()
    {
        if (!string.IsNullOrEmpty(ErrorMessage()))
        {
            ShowMessage(ErrorMessage());
        }
    }

    /// <summary>
    /// Applies only when there are no arguments and another process has the same name. The last run
    /// time read from the registry defaults to one minute ago, so a missing value passes. A launch
    /// within 30 seconds of the recorded time returns false; otherwise the current time is
    /// recorded. For example, a relaunch 10 s after a recorded one is refused. Any exception shows
    /// an error dialog and returns false.
    /// </summary>
    internal bool IsSingleInstance()
    {
        try
        {
            if (Arguments().Length == 0)
            {
                Process[] processesByName = Process.GetProcessesByName(Process.GetCurrentProcess().ProcessName);
                if (processesByName != null && processesByName.Length > 1)
                {
                    double value = DateTime.Now.AddMinutes(-1.0).ToOADate();
                    DateTime dateTime = DateTime.FromOADate(AppHelpers.ReadRegistryDouble(null, "General", "Last Run Time", value));
                    DateTime now = DateTime.Now;
                    if ((now - dateTime).TotalSeconds < 30.0)
                    {
                        return false;
                    }
                    AppHelpers.WriteRegistryDouble(null, "General", "Last Run Time", now.ToOADate());
                }
            }
            return true;
        }
        catch (Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
            return false;
        }
    }

    /// <summary>
    /// Five arguments without options are read as input file, output, port number, an integer id,
    /// and a SwmmVersion enum name. Only .inp inputs start the client. Any five-argument call
    /// returns true, even when the input is not .inp or parsing failed after the error dialog. The
    /// id is converted before the extension check, so a non-numeric fourth argument fails for every
    /// input.
    /// </summary>
    internal bool TryRunBatchSimulation()
    {
        if (!HasOptions() && Arguments().Length == 5)
        {
            try
            {
                string inputFile = Arguments()[0];
                int progId = Convert.ToInt32(Arguments()[3]);
                if (AppHelpers.EqualsIgnoreCaseTrimmed(".inp", Path.GetExtension(inputFile)))
                {
                    string outputArgument = Arguments()[1];
                    int portNumber = Convert.ToInt32(Arguments()[2]);
                    SwmmVersions.SwmmVersion dataExchangeOption = (SwmmVersions.SwmmVersion)Enum.Parse(typeof(SwmmVersions.SwmmVersion), Arguments()[4]);
                    SimulationClient client = new SimulationClient(inputFile, outputArgument, portNumber, progId);
                    client.Start(dataExchangeOption);
                }
            }
            catch (Exception ex)
            {
                AppHelpers.ShowErrorDialog(ex, null);
            }
            return true;
        }
        return false;
    }

    /// <summary>
    /// Returning true means startup is fully handled here. An immediate command runs with the
    /// console attached. Other options return false so the main form starts. Without options, one
    /// or two arguments naming an existing file are offered first to ActivateExistingInstance and
    /// then to another running process. Any exception returns false.
    /// </summary>
    internal bool TryHandleStartup()
    {
        ReportError();
        if (immediateCommand != null)
        {
            try
            {
                AttachToConsole();
                immediateCommand.Execute();
            }
            finally
            {
                if (consoleAttached)
                {
                    NativeMethods.FreeConsole();
                }
            }
            return true;
        }
        if (HasOptions())
        {
            return false;
        }
        string[] array = Arguments();
        try
        {
            if (array.Length == 1 || array.Length == 2)
            {
                string path = array[0];
                if (File.Exists(path))
                {
                    FileInfo fileInfo = new FileInfo(path);
                    if (Startup2.ActivateExistingInstance(fileInfo.FullName))
                    {
                        return true;
                    }
                    if (TrySendToRunningInstance(fileInfo.FullName))
                    {
                        return true;
                    }
                }
            }
            if (TryShowActivationFolder(array))
            {
                return true;
            }
        }
        catch
        {
        }
        return false;
    }

    /// <summary>
    /// Application.Run blocks until FormGetFolder closes; the color scheme is loaded first so the
    /// form uses it.
    /// </summary>
    private bool TryShowActivationFolder(string[] args)
    {
        if (args != null && args.Length == 1 && args[0] == "/getActivationFolder")
        {
            bool schemeFlag;
            Nevron.UI.WinForm.Controls.NUIManager.Palette.Scheme = FormMain.LoadColorScheme(out schemeFlag);
            Application.Run(new FormGetFolder());
            return true;
        }
        return false;
    }

    /// <summary>
    /// Scans processes with the current process name. It skips one whose main window handle equals
    /// the current one, and any whose handle has a non-empty value under "Processes" in the
    /// registry. The first remaining process receives the open-file message and is brought to the
    /// foreground. If none remains, the method returns false. Exceptions are written to the console
    /// and also return false.
    /// </summary>
    private bool TrySendToRunningInstance(string filePath)
    {
        try
        {
            if (!string.IsNullOrEmpty(filePath) && File.Exists(filePath))
            {
                Process currentProcess = Process.GetCurrentProcess();
                Process[] processesByName = Process.GetProcessesByName(currentProcess.ProcessName);
                int i;
                for (i = 0; i < processesByName.Length; i++)
                {
                    if (processesByName[i].MainWindowHandle == currentProcess.MainWindowHandle || !string.IsNullOrEmpty(AppHelpers.ReadRegistryString(null, "Processes", processesByName[i].MainWindowHandle.ToString(), "")))
                    {
                        continue;
                    }
                    break;
                }
                if (i == processesByName.Length)
                {
                    return false;
                }
                SendOpenFileMessage(filePath, processesByName[i].MainWindowHandle);
                NativeMethods.SetForegroundWindow(processesByName[i].MainWindowHandle);
                return true;
            }
            return false;
        }
        catch (Exception ex)
        {
            Console.Write(ex.ToString());
        }
        return false;
    }

    private void SendOpenFileMessage(string filePath, IntPtr windowHandle)
    {
        byte[] bytes = Encoding.ASCII.GetBytes("Open file: " + filePath);
        // When the encoded text is exactly PayloadSize() bytes long, two extra spaces change its
        // length so it no longer matches that size.
        if (bytes.Length == FormRunSWMM5.PayloadSize())
        {
            bytes = Encoding.ASCII.GetBytes("Open file:   " + filePath);
        }
        // The unmanaged copy is freed only after SendRawMessage returns.
        IntPtr intPtr = Marshal.AllocHGlobal(bytes.Length);
        Marshal.Copy(bytes, 0, intPtr, bytes.Length);
        IntPtr message = FormRunSWMM5.WrapInHeader(intPtr, bytes.Length);
        FormRunSWMM5.SendRawMessage(windowHandle, message);
        Marshal.FreeHGlobal(intPtr);
    }

    /// <summary>
    /// With options, this object is registered on the main form unchanged. Without options, only
    /// one or two arguments are accepted: an existing file is queued as an open-project command
    /// with its full path and the object is registered. A missing file shows a localized error
    /// instead, and with any other count nothing is registered.
    /// </summary>
    internal void ApplyToMainForm(FormMain formMain)
    {
        if (IsExitOnly())
        {
            formMain.ShowInTaskbar = false;
        }
        if (HasOptions())
        {
            formMain.class189_0 = this;
        }
        else
        {
            if (Arguments().Length != 1 && Arguments().Length != 2)
            {
                return;
            }
            string path = Arguments()[0];
            FileInfo fileInfo = null;
            if (File.Exists(path))
            {
                fileInfo = new FileInfo(path);
            }
            if (fileInfo != null)
            {
                resume = IsResumeRequest(path, Arguments());
                StartupCommand item = new StartupCommand(this, CommandKind.OpenProject, fileInfo.FullName);
                commands.Add(item);
                formMain.class189_0 = this;
            }
            else
            {
                FormMessage.ShowTextWithIcon(string.Format(Localizer2.GetLocalizedString("376"), path), MessageBoxIcon.Hand);
            }
        }
    }

    /// <summary>
    /// Matching uses the lower-cased argument, while errors quote the original text. -h, -v, -d and
    /// unknown arguments set the index to the end, which stops the loop. Options that take values
    /// advance the index, and a missing value throws IndexOutOfRangeException, reported as "Missing
    /// argument after". A plain value outside an option becomes an unknown command: "-f a.inp
    /// extra" reports "Unknown command: extra".
    /// </summary>
    private void ParseOption(ref int index)
    {
        string text = Arguments()[index];
        string option = Arguments()[index]?.ToLower();
        try
        {
            if (option == "-h" || option == "--help")
            {
                index = Arguments().Length;
                helpCommand = new StartupCommand(this, CommandKind.Help, null);
            }
            else if (option == "-v" || option == "--version")
            {
                index = Arguments().Length;
                versionCommand = new StartupCommand(this, CommandKind.Version, null);
            }
            else if (option == "-r")
            {
                // In compact mode -r only sets resume; --run always creates a run command.
                if (FormMain.IsCompactMode)
                {
                    resume = true;
                }
                else
                {
                    runCommand = new StartupCommand(this, CommandKind.RunSimulation, null);
                }
            }
            else if (option == "--run")
            {
                runCommand = new StartupCommand(this, CommandKind.RunSimulation, null);
            }
            else if (option == "-rn")
            {
                // Also turns off the application's modal messages and this object's message boxes,
                // so the run can end without waiting for input.
                SetShowMessageBoxes(false);
                AppContext.ModalMessages = false;
                runCommand = new StartupCommand(this, CommandKind.RunWithoutResume, null);
            }
            else if (option == "--resume")
            {
                resume = true;
            }
            else if (option == "-f" || option == "--filepath")
            {
                index++;
                StartupCommand item = new StartupCommand(this, CommandKind.OpenProject, Arguments()[index]);
                commands.Add(item);
            }
            else if (option == "-e" || option == "--exit")
            {
                exitCommand = new StartupCommand(this, CommandKind.Exit, null);
            }
            else if (option == "-s" || option == "--script")
            {
                index++;
                string scriptName = Arguments()[index];
                if (scriptName.EndsWith(".py", StringComparison.OrdinalIgnoreCase))
                {
                    // Drops a case-insensitive ".py" suffix, so "model.PY" becomes the script name
                    // "model".
                    scriptName = scriptName.Substring(0, scriptName.Length - 3);
                }
                StartupCommand item = new StartupCommand(this, CommandKind.RunScript, scriptName);
                commands.Add(item);
            }
            else if (option == "-a" || option == "--activate")
            {
                if (licenseCommand == null)
                {
                    licenseCommand = new LicenseCommand(this);
                }
                index++;
                licenseCommand.userEmail = Arguments()[index];
                index++;
                licenseCommand.licenseNumber = Arguments()[index];
            }
            else if (option == "-d" || option == "--deactivate")
            {
                index = Arguments().Length;
                if (licenseCommand == null)
                {
                    licenseCommand = new LicenseCommand(this);
                }
                licenseCommand.deactivate = true;
            }
            else
            {
                index = Arguments().Length;
                SetErrorMessage("Unknown command: " + text);
            }
        }
        catch (IndexOutOfRangeException)
        {
            SetErrorMessage("Missing argument after " + text);
        }
        catch (Exception ex)
        {
            SetErrorMessage(ex.Message);
        }
    }

    /// <summary>
    /// True only for exactly two arguments whose second one is "-resumeDownload" for a .rap file,
    /// or "-resume" for any other file, compared ignoring case and surrounding whitespace. For
    /// example, ["a.rap", "-resume"] gives false.
    /// </summary>
    internal static bool IsResumeRequest(string filePath, string[] args)
    {
        bool result = false;
        string extension = Path.GetExtension(filePath);
        bool isRadarProject = AppHelpers.EqualsIgnoreCaseTrimmed(".rap", extension);
        if (args.Length == 2)
        {
            if (isRadarProject)
            {
                if (AppHelpers.EqualsIgnoreCaseTrimmed(args[1], "-resumeDownload"))
                {
                    result = true;
                }
            }
            else if (AppHelpers.EqualsIgnoreCaseTrimmed(args[1], "-resume"))
            {
                result = true;
            }
        }
        return result;
    }
}
