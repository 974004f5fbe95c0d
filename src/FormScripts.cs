/*
 * Hosts a Python script workspace made of a code explorer tree, two tab strips of script editors,
 * a watch panel, an output panel and a status bar. The constructor first builds the designer
 * controls, then creates both editor strips, hooks the splitter handlers that keep minimum widths,
 * and makes the output panel the console target for the script engine. File and project context
 * menus are created once, and the explorer's UpdateFileMenu and UpdateProjectMenu callbacks refill
 * them each time one opens. Static fields hold the interpreter list, cached label strings and a
 * shared explorer for all instances, and CurrentEditor resolves the active editor from the global
 * current tab or from focus.
 */
using Nevron.UI;
using Nevron.UI.WinForm.Controls;
using PCSWMM.Properties;
using PCSWMM.Scripts;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

public partial class FormScripts : UserControl, IPanelHost, IProgressBar, IPanelOutputParent, IScriptHost, IListHost, ITabHost
{
    internal const string JupyterLabName = "JupyterLab";

    internal const string LabPidKey = "lab_pid";

    internal const string LabPortKey = "lab_port";

    /// <summary>
    /// Environment variable name that IsKernelStarted reads; that method uses the same text as a
    /// literal rather than this constant.
    /// </summary>
    internal const string KernelStartedKey = "kernel_started";

    private DraggableTab tab;

    private Control listControl;

    private Control hostControl;

    private bool isReady;

    /// <summary>
    /// Minimum gap in pixels that the splitter handlers keep free. It is set in the constructor
    /// from 500 scaled for horizontal DPI.
    /// </summary>
    private int splitGap;

    internal static CodeExplorer sharedCodeExplorer;

    /// <summary>
    /// Built lazily by GetStartupCommandLines and shared by every instance.
    /// </summary>
    private static string[] pythonCommandLines;

    private static int savedWidth;

    private static int savedHeight;

    private static Rectangle savedSplitBounds;

    private FormFindReplace findReplaceForm;

    /// <summary>
    /// Height of the output panel captured once in the constructor.
    /// </summary>
    private int cachedIconLimit;

    internal readonly ConsoleOutput consoleWriter;

    /// <summary>
    /// Starts empty in the constructor and maps file items to their open editors.
    /// </summary>
    private readonly Dictionary<IFileItem, ScriptEditor> editorsByFile;

    private readonly ToolbarDecorator headerPanelA;

    private readonly ToolbarDecorator headerPanelB;

    private readonly TabStrip editorA;

    private readonly TabStrip editorB;

    private readonly StyledToolbar optionsToolbar;

    private readonly NCommand commandBarItem;

    private readonly Stopwatch runStopwatch;

    private readonly Timer runTimer;

    private NCommand menuCommand;

    private NCommand editorMenuCommand;

    private NCommand openCommand;

    private NCommand pasteCommand;

    private NCommand undoCommand;

    private NCommand redoCommand;

    private NCommand viewCommand;

    private NCommand newCommand;

    private NCommand copyCommand2;

    private NCommand jupyterCommand;

    private NCommand closeDialogCommand;

    private NCommand settingsCommand;

    internal const string ScriptFolderName = "Script";

    internal const string ScriptsFolderName = "Scripts";

    private PCSWMMpy pcswmmEngine;

    private readonly ScriptExec scriptExecutor;

    internal static string defaultPath;

    internal string currentText;

    private string scriptActionText;

    private string folderActionText;

    /// <summary>
    /// Static list that each constructor call reloads from the ini file; it is null until the first
    /// instance is built.
    /// </summary>
    private static List<PyInterpreter> pyInterpreters;

    private string startupText;

    private string cancelText;

    private FormMain mainForm;

    private TimedContextMenu projectContextMenu;

    private NCommand addProjectItemCommand;

    private NCommand addProjectFileCommand;

    private NCommand setStartupCommand;

    private NCommand removeProjectCommand;

    private NCommand renameProjectCommand;

    private NCommand deleteProjectCommand;

    private NCommand renameScriptCommand;

    private NCommand deleteScriptCommand;

    private NCommand pasteScriptCommand;

    private TimedContextMenu fileContextMenu;

    private NCommand duplicateFileCommand;

    private NCommand renameFileCommand;

    private NCommand saveFileMenuCommand;

    private NCommand fileCommandGroup;

    private NCommand deleteFileCommand;

    private NCommand deletePybCommand;

    private StyledToolbar toolbar1;

    private StyledToolbar toolbar2;

    private StyledToolbar toolbar3;

    private StyledToolbar toolbar4;

    private StyledToolbar toolbar5;

    private StyledToolbar toolbar6;

    private StyledToolbar toolbar7;

    private StyledToolbar toolbar8;

    private NLineControl dividerLeft;

    private NLineControl dividerRight;

    private NLineControl dividerTop;

    private NLineControl dividerBottom;

    private NLineControl dividerCenter;

    private Panel outputPanel;

    private Panel middleSpacer;

    private Panel editorPanel;

    private int lastMainSplit;

    private int lastHeight;

    private string pendingFileName;

    private string pendingProjectName;

    private string lastSearchText;

    private string lastReplaceText;

    private string lastError;

    private string lastOutput;

    internal static string activeFolder;

    private int lineCounter;

    private string searchPattern;

    private string replacePattern;

    private string statusMessage;

    private string fileFilter;

    private Form labForm;

    private Rectangle savedLabBounds;

    private DateTime lastSaveTime;

    private Keys lastKeyPressed;

    private Dictionary<string, int> lineNumbersByName;

    private ScriptEditor activeScriptEditor;

    internal NProgressBar progressBar;

    private bool isLoading;

    public bool IsBusy;

    private IContainer components;

    private StyledToolbar barControls;

    private NCommand runCommand;

    private NCommand stepOverCommand;

    private NCommand debugCommand;

    private NCommand newScriptCommand;

    private NCommand importCommand;

    private NCommand saveCommand;

    private NCommand saveAllCommand;

    private NCommand closeCommand;

    private NCommand stepOutCommand;

    private NCommand stopCommand;

    private NCommand commentCommand;

    private NCommand copyCommand;

    private NCommand helpCommand;

    private NCommand deleteCommand;

    private NCommand clearBreakpointsCommand;

    private GripperSplitContainer splitOutput;

    private SplitContainer splitWatch;

    private ToolbarDecorator pnlHeader;

    private ContentHost pnlEditorB;

    private CodeExplorer codeExplorer;

    private NCommand renameCommand;

    private NCommand debugCommand2;

    private NCommand addBreakpointCommand;

    private ScriptWatch scriptWatch;

    private PanelOutput pnlOutputHeader;

    private ContentHost pnlEditorA;

    private NCommand layoutCommand;

    private NCommand commentCommand2;

    private NCommand twoPanelCommand;

    private NCommand horizontalLayoutCommand;

    private SplitContainer splitViews;

    private NStatusBar statusBar;

    private NStatusBarPanel staPosition;

    private NStatusBarPanel staRunStatus;

    private NStatusBarPanel staManager;

    private SeparatorLine lnOverStatus;

    private SplitContainer splitMain;

    /// <summary>
    /// Set when the instance is created.
    /// </summary>
    private DateTime startupTime = DateTime.Now;

    public DraggableTab Tab
    {
        get
        {
            return tab;
        }
        set
        {
            tab = value;
        }
    }

    public Control List
    {
        get
        {
            return listControl;
        }
        set
        {
            listControl = value;
        }
    }

    public Control Host
    {
        get
        {
            return hostControl;
        }
        set
        {
            hostControl = value;
        }
    }

    internal bool GetBoolFlag()
    {
        return isReady;
    }

    /// <summary>
    /// The array is built only on the first call, so later calls return the same strings even if
    /// the language changes. Each entry is a localized label, the colon separator and a tab.
    /// </summary>
    internal static string[] GetStartupCommandLines()
    {
        if (pythonCommandLines == null)
        {
            pythonCommandLines = new string[3]
            {
                Localizer2.GetLocalizedString("119") + AppConstants.ColonSeparator() + "\t",
                Localizer2.GetLocalizedString("1158") + AppConstants.ColonSeparator() + "\t",
                Localizer2.GetLocalizedString("109") + AppConstants.ColonSeparator() + "\t"
            };
        }
        return pythonCommandLines;
    }

    /// <summary>
    /// Uses an exact, case-sensitive comparison, so a missing variable or the value "true" both
    /// return false.
    /// </summary>
    private bool IsKernelStarted()
    {
        return Environment.GetEnvironmentVariable("kernel_started") == "True";
    }

    public ScriptExec ExecContext
    {
        get
        {
            return scriptExecutor;
        }
    }

    /// <summary>
    /// Resolution order: the global current editor tab wins if its form is still alive, then the
    /// strip whose panel holds focus (A before B), otherwise null.
    /// </summary>
    public ScriptEditor CurrentEditor
    {
        get
        {
            ScriptEditor scriptEditor;
            if (TryGetCurrentTab(out scriptEditor))
            {
                return scriptEditor;
            }
            if (pnlEditorA.ContainsFocus)
            {
                return GetEditorTab(editorA);
            }
            if (pnlEditorB.ContainsFocus)
            {
                return GetEditorTab(editorB);
            }
            return null;
        }
    }

    /// <summary>
    /// Any exception while reading ScriptEditor.CurrentTab is swallowed and reported as false. If
    /// the tab's top-level control is not a Form, the null-conditional yields null, which does not
    /// equal false, so the tab is rejected.
    /// </summary>
    private bool TryGetCurrentTab(out ScriptEditor editor)
    {
        editor = null;
        try
        {
            ScriptEditor currentTab = ScriptEditor.CurrentTab;
            if (currentTab != null && (currentTab.TopLevelControl as Form)?.IsDisposed == false)
            {
                editor = currentTab;
                return true;
            }
        }
        catch
        {
        }
        return false;
    }

    /// <summary>
    /// Has a side effect: when a strip has no selected tab, its first tab is selected before the
    /// content is read. The result is null for a null strip, an empty strip, or content that is not
    /// a ScriptEditor.
    /// </summary>
    private ScriptEditor GetEditorTab(TabStrip tabStrip)
    {
        if (tabStrip == null)
        {
            return null;
        }
        if (tabStrip.SelectedTab == null)
        {
            tabStrip.SelectFirstTab();
        }
        return (tabStrip.SelectedTab?.content) as ScriptEditor;
    }

    internal static List<PyInterpreter> GetPyInterpreters()
    {
        return pyInterpreters;
    }

    /// <summary>
    /// Step order matters. InitializeComponent must run first because almost every later line
    /// touches designer-created controls such as codeExplorer, scriptWatch, the split containers
    /// and pnlOutputHeader.
    /// </summary>
    public FormScripts()
    {
        InitializeComponent();
        // Status text from the default interpreter is routed into this panel's output.
        DefaultPythonInterpreter.StatusCallback = new Action<string>(ShowOutputText);
        // Replaces the static list for all instances, so the most recently built panel decides its
        // contents.
        pyInterpreters = LoadPyInterpreters();
        splitGap = AppHelpers.ScaleHorizontal(500);
        codeExplorer.UpdateFileCount = new Action(RefreshExplorerStatus);
        codeExplorer.Host = this;
        BuildCommandBars();
        ScriptEditor.SaveFile = saveCommand;
        editorsByFile = new Dictionary<IFileItem, ScriptEditor>();
        pcswmmEngine = new PCSWMMpy();
        // The executor wraps the engine created just above, so both must exist before any script
        // runs.
        scriptExecutor = new ScriptExec(pcswmmEngine, null);
        scriptWatch.Owner = this;
        pnlEditorA.BackColor = pnlEditorB.BackColor = AppContext.MainForm.color_3;
        pnlEditorA.Border.Style = pnlEditorB.Border.Style = BorderStyle3D.Flat;
        // CreateToolbarPanel returns the header panel and gives back the tab strip it contains
        // through the out parameter. Each pair is docked into one half of splitViews.
        splitViews.Panel1.Controls.Add(headerPanelA = FormMain.CreateToolbarPanel(out editorA));
        splitViews.Panel2.Controls.Add(headerPanelB = FormMain.CreateToolbarPanel(out editorB));
        editorA.TabHost = this;
        editorB.TabHost = this;
        headerPanelA.FillInfo.FillStyle = headerPanelB.FillInfo.FillStyle = FillStyle.Gradient;
        headerPanelA.useInsetBorder = headerPanelB.useInsetBorder = false;
        headerPanelA.Dock = headerPanelB.Dock = DockStyle.Top;
        headerPanelA.Height = headerPanelB.Height = 26;
        editorA.Dock = editorB.Dock = DockStyle.Fill;
        editorB.TabHost = this;
        editorA.TabHost = this;
        editorA.ShowCloseButtons = editorB.ShowCloseButtons = true;
        editorA.MultiRow = editorB.MultiRow = true;
        editorA.Name = "editorA";
        editorB.Name = "editorB";
        Name = Localizer2.GetLocalizedString("10248");
        optionsToolbar = new StyledToolbar
        {
            ImageSize = new Size(32, 16),
            Anchor = AnchorStyles.Top | AnchorStyles.Right
        };
        commandBarItem = new NCommand();
        optionsToolbar.Commands.Add(commandBarItem);
        AttachFloatingBar(editorA);
        // Both strips take their scroll offset from the width of the floating options toolbar
        // attached to editorA just before.
        editorA.ScrollOffset = optionsToolbar.Width;
        editorB.ScrollOffset = optionsToolbar.Width;
        splitWatch.SplitterWidth = 3;
        splitOutput.SplitterWidth = 1;
        splitMain.SplitterWidth = 3;
        splitViews.SplitterWidth = 1;
        splitWatch.Paint += splitWatch_Paint;
        splitViews.Paint += splitViews_Paint;
        splitMain.Paint += splitMain_Paint;
        splitMain.SplitterMoving += splitMain_SplitterMoving;
        splitWatch.SplitterMoving += splitWatch_SplitterMoving;
        splitViews.SizeChanged += splitViews_SizeChanged;
        splitViews.SplitterMoved += splitViews_SplitterMoved;
        // The console writer and the engine's static output both point at the same output control,
        // so console text and engine text land in one place.
        consoleWriter = new ConsoleOutput(pnlOutputHeader.Output);
        PCSWMMpy.SetOutput(pnlOutputHeader.Output);
        pnlOutputHeader.Host = this;
        pnlOutputHeader.Dock = DockStyle.Fill;
        cachedIconLimit = pnlOutputHeader.Height;
        // Makes the panel at least four fifths of the primary screen's working height; for
        // example, a 1040-pixel working area gives a minimum of 832.
        Rectangle workingArea = Screen.PrimaryScreen.WorkingArea;
        int minHeight = workingArea.Height * 4 / 5;
        Height = Math.Max(Height, minHeight);
        CreateEditorCommands();
        ApplyLocalizedText();
        WireEventHandlers();
        runStopwatch = new Stopwatch();
        // Ticks every 60 ms into runTimer_Tick, which is paired with runStopwatch.
        runTimer = new Timer
        {
            Interval = 60
        };
        runTimer.Tick += runTimer_Tick;
        splitOutput.Panel2MinSize = pnlOutputHeader.MinHeight;
        // These static delegates on ScriptEditor and CodeExplorer are overwritten by each new
        // instance, so they always call back into the most recently constructed panel.
        ScriptEditor.SelectInTree = codeExplorer.Select;
        CodeExplorer.RenameTab = RefreshEditorTab;
        CodeExplorer.RemoveTab = CloseFileEditor;
    }

    /// <summary>
    /// BeginInvoke queues ActivateWindow on the UI thread and returns at once. It needs the
    /// control's handle to exist already.
    /// </summary>
    public void SetForeground()
    {
        BeginInvoke(new Action(ActivateWindow));
    }

    /// <summary>
    /// Keeps the watch splitter at least the explorer width plus splitGap from the left. For
    /// example, a 200-pixel explorer with a 500-pixel gap clamps any SplitX below 700 up to 700.
    /// </summary>
    private void splitWatch_SplitterMoving(object sender, SplitterCancelEventArgs e)
    {
        int minSplit = codeExplorer.Width + splitGap;
        if (e.SplitX < minSplit)
        {
            e.SplitX = minSplit;
        }
    }

    /// <summary>
    /// Caps the main splitter at the client width minus the watch panel's right side and minus
    /// splitGap. When that panel is collapsed, its minimum size is used instead of its width. For
    /// example, 1600 − 300 − 500 caps SplitX at 800.
    /// </summary>
    private void splitMain_SplitterMoving(object sender, SplitterCancelEventArgs e)
    {
        int num = ClientSize.Width;
        num = ((!splitWatch.Panel2Collapsed) ? (num - splitWatch.Panel2.Width) : (num - splitWatch.Panel2MinSize));
        num -= splitGap;
        if (e.SplitX > num)
        {
            e.SplitX = num;
        }
    }

    /// <summary>
    /// Applies the same cap as splitMain_SplitterMoving after a resize. num starts as the current
    /// distance and is written back only if a branch changed it.
    /// </summary>
    private void FormScripts_SizeChanged(object sender, EventArgs e)
    {
        int num = splitMain.SplitterDistance;
        int maxDistance = ClientSize.Width;
        maxDistance = ((!splitWatch.Panel2Collapsed) ? (maxDistance - splitWatch.Panel2.Width) : (maxDistance - splitWatch.Panel2MinSize));
        maxDistance -= splitGap;
        if (splitMain.SplitterDistance > maxDistance)
        {
            // When the cap falls below 100 pixels, the code does not clamp to it. It tries to
            // place the main splitter at the watch panel's minimum size, and may move the watch
            // splitter as well.
            if (maxDistance < 100)
            {
                if (splitMain.Width - splitMain.Panel2MinSize > splitWatch.Panel2MinSize)
                {
                    splitMain.SplitterDistance = splitWatch.Panel2MinSize;
                }
                // Moves the watch splitter to its minimum size plus splitGap when the main
                // splitter is still left of that minimum or the watch's left panel is narrower
                // than the gap plus the main splitter. This happens only while the watch's right
                // panel is showing.
                if ((splitMain.SplitterDistance < splitWatch.Panel2MinSize || splitWatch.Panel1.Width < splitGap + splitMain.SplitterDistance + splitMain.SplitterWidth) && !splitWatch.Panel2Collapsed)
                {
                    maxDistance = splitWatch.Panel2MinSize + splitGap;
                    if (splitWatch.SplitterDistance != maxDistance)
                    {
                        splitWatch.SplitterDistance = maxDistance;
                    }
                }
            }
            else
            {
                num = maxDistance;
            }
        }
        else if (splitMain.SplitterDistance < splitWatch.Panel2MinSize && splitMain.Width - splitMain.Panel2MinSize > splitWatch.Panel2MinSize)
        {
            num = splitWatch.Panel2MinSize;
        }
        if (num != splitMain.SplitterDistance)
        {
            splitMain.SplitterDistance = num;
        }
    }

    /// <summary>
    /// Reads keys Python0, Python1, … from the "Python Environments" section and stops at the first
    /// missing or empty value. For example, if Python0 and Python1 are set and Python2 is absent,
    /// only two keys are read. A value must split on '|' into exactly two parts and pass Validate;
    /// entries that fail are skipped without stopping the scan.
    /// </summary>
    internal static List<PyInterpreter> LoadPyInterpreters()
    {
        List<PyInterpreter> interpreters = new List<PyInterpreter>();
        try
        {
            string iniPath = GetPythonIniPath();
            int index = 0;
            IniFile iniFile = new IniFile(iniPath);
            string entry;
            while (true)
            {
                entry = iniFile.ReadSetting("Python Environments", "Python" + index, string.Empty);
                index++;
                if (!string.IsNullOrEmpty(entry))
                {
                    string[] parts = entry.Split('|');
                    if (parts.Length == 2)
                    {
                        PyInterpreter pyInterpreter = new PyInterpreter(parts[0], parts[1]);
                        if (pyInterpreter.Validate())
                        {
                            interpreters.Add(pyInterpreter);
                        }
                    }
                    continue;
                }
                break;
            }
            // The default interpreter singleton replaces the first entry it matches through
            // IsSame, or is appended when none matches. As a result, it appears in the list
            // exactly once.
            PyInterpreter defaultEntry = null;
            for (int i = 0; i < interpreters.Count; i++)
            {
                if (interpreters[i].IsSame(DefaultPythonInterpreter.GetInstance()))
                {
                    interpreters[i] = DefaultPythonInterpreter.GetInstance();
                    defaultEntry = interpreters[i];
                    break;
                }
            }
            if (defaultEntry == null)
            {
                interpreters.Add(DefaultPythonInterpreter.GetInstance());
            }
        }
        catch (Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
        }
        return interpreters;
    }

    internal static string GetPythonIniPath()
    {
        string fileName = "Python";
        // The ini file name ends in _x64 when FormMain.FilledOptionEnabled is true and _x32
        // otherwise, and it lives in the application data directory.
        fileName = ((!FormMain.FilledOptionEnabled) ? (fileName + "_x32.ini") : (fileName + "_x64.ini"));
        return Path.Combine(AppHelpers.GetAppDataDirectory(), fileName);
    }

    /// <summary>
    /// Creates the file context-menu commands but does not add them to the menu. UpdateFileMenu
    /// fills the menu each time it opens, and both menus are handed to the explorer together with
    /// those refill callbacks.
    /// </summary>
    private void CreateEditorCommands()
    {
        fileContextMenu = new TimedContextMenu();
        duplicateFileCommand = new NCommand();
        duplicateFileCommand.Properties.ImageInfo.Image = Resources.duplicatePython16;
        duplicateFileCommand.Click += duplicateFileCommand_Click;
        renameFileCommand = new NCommand();
        renameFileCommand.Properties.ImageInfo.Image = Resources.renamePython16;
        renameFileCommand.Click += renameCommand_Click;
        saveFileMenuCommand = new NCommand();
        saveFileMenuCommand.Properties.ImageInfo.Image = Resources._16_save;
        saveFileMenuCommand.Click += saveCommand_Click;
        // A parent command whose two subcommands hide and show the output.
        fileCommandGroup = CreateCommandGroup();
        deleteFileCommand = new NCommand();
        deleteFileCommand.Properties.BeginGroup = true;
        deleteFileCommand.Properties.ImageInfo.Image = Resources._16_deleteShape;
        deleteFileCommand.Click += deleteCommand_Click;
        deletePybCommand = new NCommand();
        deletePybCommand.Properties.ImageInfo.Image = Resources._16_deleteShape;
        deletePybCommand.Click += deleteCommand_Click;
        projectContextMenu = CreateProjectCommands();
        codeExplorer.AddManagerMenu(fileContextMenu, projectContextMenu, UpdateProjectMenu, UpdateFileMenu);
    }

    /// <summary>
    /// Creates the project and script commands. The six added here are replaced whenever
    /// UpdateProjectMenu clears and refills the menu.
    /// </summary>
    private TimedContextMenu CreateProjectCommands()
    {
        TimedContextMenu menu = new TimedContextMenu();
        addProjectItemCommand = new NCommand();
        addProjectItemCommand.Properties.ImageInfo.Image = Resources._16_addShape;
        addProjectItemCommand.Click += newScriptCommand_Click;
        addProjectFileCommand = new NCommand();
        addProjectFileCommand.Click += addProjectFileCommand_Click;
        pasteScriptCommand = new NCommand();
        pasteScriptCommand.Click += pasteScriptCommand_Click;
        renameProjectCommand = new NCommand();
        renameProjectCommand.Properties.BeginGroup = true;
        renameProjectCommand.Click += renameProjectCommand_Click;
        deleteProjectCommand = new NCommand();
        deleteProjectCommand.Properties.ImageInfo.Image = Resources._16_deleteShape;
        deleteProjectCommand.Click += deleteProjectCommand_Click;
        removeProjectCommand = new NCommand();
        removeProjectCommand.Properties.BeginGroup = true;
        removeProjectCommand.Click += redoCommand_Click;
        renameScriptCommand = new NCommand();
        renameScriptCommand.Properties.ImageInfo.Image = Resources.renamePython16;
        renameScriptCommand.Click += renameCommand_Click;
        setStartupCommand = new NCommand();
        setStartupCommand.Properties.BeginGroup = true;
        setStartupCommand.Click += setStartupCommand_Click;
        deleteScriptCommand = new NCommand();
        deleteScriptCommand.Properties.ImageInfo.Image = Resources._16_deleteShape;
        deleteScriptCommand.Click += deleteCommand_Click;
        menu.Commands.AddRange(new NCommand[6] { addProjectItemCommand, addProjectFileCommand, pasteScriptCommand, renameScriptCommand, setStartupCommand, deleteScriptCommand });
        return menu;
    }

    /// <summary>
    /// Accepts only a clipboard file-drop list holding exactly one path with the ".py" extension;
    /// anything else returns quietly. The file's text is added through AddScript whether or not a
    /// project node is selected.
    /// </summary>
    private void pasteScriptCommand_Click(object sender, CommandEventArgs e)
    {
        try
        {
            if (!Clipboard.ContainsFileDropList())
            {
                return;
            }
            StringCollection fileDropList = Clipboard.GetFileDropList();
            if (fileDropList.Count != 1)
            {
                return;
            }
            string path = fileDropList[0];
            if (Path.GetExtension(path) != ".py")
            {
                return;
            }
            ScriptFile scriptFile = null;
            // When a project is selected and already has a Python file with the same name, that
            // file's cached write time is stamped before adding. That same file is then refreshed
            // in the tree and in any open editor.
            ProjectNode projectNode = codeExplorer.SelectedFile as ProjectNode;
            if (projectNode != null)
            {
                scriptFile = projectNode.Project.GetPythonFile(Path.GetFileName(path));
                if (scriptFile != null)
                {
                    scriptFile.SetCachedWriteTime(DateTime.Now);
                }
            }
            AddScript(Path.GetFileNameWithoutExtension(path), File.ReadAllText(path));
            if (scriptFile == null)
            {
                return;
            }
            codeExplorer.RefreshFile(scriptFile, null);
            // An open editor with a created handle gets the file's new text and is saved. If it is
            // the current tab, CurrentTab is cleared and set again so that the same editor is
            // applied as current once more.
            if (TryGetEditor(scriptFile, out var scriptEditor) && scriptEditor.IsHandleCreated)
            {
                scriptEditor.Editor.Text = scriptFile.Script;
                scriptEditor.Save(true);
                if (scriptEditor == ScriptEditor.CurrentTab)
                {
                    ScriptEditor.CurrentTab = null;
                    ScriptEditor.SetCurrentTab(scriptEditor);
                }
            }
        }
        catch (Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
        }
    }

    private void deleteProjectCommand_Click(object sender, CommandEventArgs e)
    {
        codeExplorer.DeleteProject(deleteProjectCommand.Properties.Text);
    }

    private void renameProjectCommand_Click(object sender, CommandEventArgs e)
    {
        codeExplorer.RenameProject();
    }

    /// <summary>
    /// The explorer receives delegates to look up and save editors, so it can deal with open
    /// editors while changing the startup file.
    /// </summary>
    private void setStartupCommand_Click(object sender, CommandEventArgs e)
    {
        try
        {
            codeExplorer.SetStartupFile(GetEditorForFile, SaveScriptEditor);
        }
        catch (Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
        }
    }

    /// <summary>
    /// Shows the open dialog only when the explorer reports a project selection. The dialog title
    /// is the command text followed by the project name.
    /// </summary>
    private void addProjectFileCommand_Click(object sender, CommandEventArgs e)
    {
        try
        {
            if (codeExplorer.IsProject(out var projectName) && FileDialogs.ShowOpenFileDialog(addProjectFileCommand.Properties.Text + " - " + projectName, null, null, null, mainForm, out var fileName, false))
            {
                codeExplorer.AddProjectFile(fileName);
            }
        }
        catch (Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
        }
    }

    /// <summary>
    /// Rebuilds the menu each time it opens. A file that IsPyb accepts gets only delete and
    /// settings; other files get duplicate, rename, save, the output group, delete and settings.
    /// </summary>
    private void UpdateFileMenu(FileNode fileNode)
    {
        bool isPyb = PybFile.Instance.IsPyb(fileNode?.File?.FilePath);
        fileContextMenu.Commands.Clear();
        if (isPyb)
        {
            fileContextMenu.Commands.AddRange(new NCommand[2] { deletePybCommand, settingsCommand });
            return;
        }
        fileContextMenu.Commands.AddRange(new NCommand[6] { duplicateFileCommand, renameFileCommand, saveFileMenuCommand, fileCommandGroup, deleteFileCommand, settingsCommand });
    }

    /// <summary>
    /// A project node gets the project commands, and paste is enabled only when the clipboard holds
    /// a file-drop list. Any other node gets rename, delete, set-startup and settings. The delete
    /// text switches between the script and folder labels, rename is enabled only for script files,
    /// and set-startup only where the explorer allows it.
    /// </summary>
    private void UpdateProjectMenu(TreeNode treeNode)
    {
        projectContextMenu.Commands.Clear();
        if (codeExplorer.IsProject(treeNode))
        {
            pasteScriptCommand.Enabled = Clipboard.ContainsFileDropList();
            projectContextMenu.Commands.AddRange(new NCommand[7] { addProjectItemCommand, addProjectFileCommand, pasteScriptCommand, removeProjectCommand, renameProjectCommand, deleteProjectCommand, settingsCommand });
            return;
        }
        if (codeExplorer.IsScriptFile(treeNode))
        {
            deleteScriptCommand.Properties.Text = scriptActionText;
        }
        else
        {
            deleteScriptCommand.Properties.Text = folderActionText;
        }
        projectContextMenu.Commands.AddRange(new NCommand[4] { renameScriptCommand, deleteScriptCommand, setStartupCommand, settingsCommand });
        setStartupCommand.Enabled = codeExplorer.CanSetAsStartup(treeNode);
        renameScriptCommand.Enabled = codeExplorer.IsScriptFile(treeNode);
    }

    /// <summary>
    /// Creates a parent command that holds two child commands, one wired to hide the output and one
    /// wired to show it.
    /// </summary>
    private NCommand CreateCommandGroup()
    {
        NCommand groupCommand = new NCommand();
        NCommand hideCommand = new NCommand();
        hideCommand.Click += OnHideOutputCommand;
        groupCommand.Commands.Add(hideCommand);
        NCommand showCommand = new NCommand();
        showCommand.Click += OnShowOutputCommand;
        groupCommand.Commands.Add(showCommand);
        return groupCommand;
    }

    /// <summary>
    /// Passes the flag to CopyToClipboard on the current editor's ScriptFile, and does nothing when
    /// there is no editor or its file is not a ScriptFile. CurrentEditor is evaluated twice, and
    /// each read may select a first tab as a side effect.
    /// </summary>
    private void SetCurrentFileDirty(bool value)
    {
        try
        {
            if (CurrentEditor != null && CurrentEditor.File is ScriptFile scriptFile)
            {
                scriptFile.CopyToClipboard(value);
            }
        }
        catch (Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
        }
    }
}
