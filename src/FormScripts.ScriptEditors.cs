/*
 * Sets localized captions and tooltips on the script workspace's commands, subscribes the control
 * to command, explorer, tab-strip and debugger events, and handles several of those commands. The
 * handlers cover opening Explorer, modal dialogs, interpreter management, Jupyter installation and
 * startup, and saving scripts. Saving runs SaveScriptEditor → ScriptFile.SaveScript → a code
 * explorer refresh → moving the script between interpreters found through FindInterpreter in the
 * static pyInterpreters list → an update of the main form's recent list. ApplyLocalizedText also
 * fills string and width fields that other members of the class read, so it has to run before they
 * are used. The static helpers handle paired-character deletion in Scintilla and load and store
 * script lists.
 */
using FlickrNet;
using Nevron.UI.WinForm.Controls;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using PCSWMM.Scripts;

public partial class FormScripts : UserControl, IPanelHost, IProgressBar, IPanelOutputParent, IScriptHost, IListHost, ITabHost
{
    /// <summary>
    /// Every tooltip here is built as a bold heading, two line breaks and a body string. Order
    /// matters inside this method: several later lines read values set earlier, such as
    /// scriptActionText, pendingFileName, and the captions of deleteCommand, saveCommand,
    /// renameCommand and redoCommand. Moving one of those assignments below its reader would leave
    /// an empty or stale string in the tooltip or caption.
    /// </summary>
    private void ApplyLocalizedText()
    {
        activeFolder = Localizer2.GetLocalizedString("5854");
        startupText = Localizer2.GetLocalizedString("10208");
        cancelText = Localizer2.GetLocalizedString("10209");
        this.Text = Localizer2.GetLocalizedString("10248");
        this.staRunStatus.Text = this.staPosition.Text = string.Empty;
        scriptActionText = Localizer2.GetLocalizedString("10034");
        folderActionText = Localizer2.GetLocalizedString("10592");
        // Builds three prefixes, each a localized label followed by the colon separator and a tab,
        // so the text that comes after them lines up at a tab stop.
        pythonCommandLines = new string[] { Localizer2.GetLocalizedString("119") + AppConstants.ColonSeparator() + "\t", Localizer2.GetLocalizedString("1158") + AppConstants.ColonSeparator() + "\t", Localizer2.GetLocalizedString("109") + AppConstants.ColonSeparator() + "\t" };
        this.deleteCommand.Properties.TooltipHeading = false;
        this.duplicateFileCommand.Properties.TooltipHeading = false;
        this.renameCommand.Properties.TooltipHeading = false;
        this.saveCommand.Properties.TooltipHeading = false;
        this.commandBarItem.Properties.ImageInfo.Image = this.pnlOutputHeader.WatchIcon;
        this.menuCommand.Properties.Text = Localizer2.GetLocalizedString("1619");
        this.menuCommand.Properties.TooltipHeading = false;
        this.menuCommand.Properties.TooltipText = $"<b>{this.menuCommand.Properties.Text}</b><br/><br/>" + Localizer2.GetLocalizedString("10175");
        this.importCommand.Properties.Text = Localizer2.GetLocalizedString("442");
        this.importCommand.Properties.TooltipText = $"<b>{this.importCommand.Properties.Text}</b><br/><br/>" + Localizer2.GetLocalizedString("10176");
        this.saveCommand.Properties.Text = Localizer2.GetLocalizedString("1163");
        string saveTitle = Localizer2.GetLocalizedString("10052");
        // The shortcut hint is appended as literal text and is not localized;
        // AppConstants.SentenceEnd supplies the closing punctuation.
        this.saveCommand.Properties.TooltipText = $"<b>{saveTitle}</b><br/><br/>" + Localizer2.GetLocalizedString("9750") + " (Ctrl+S)" + AppConstants.SentenceEnd();
        this.newCommand.Properties.Name = Localizer2.GetLocalizedString("10593");
        this.newCommand.Properties.Text = this.newCommand.Properties.Name + "...";
        this.openCommand.Properties.Name = Localizer2.GetLocalizedString("10751");
        this.openCommand.Properties.Text = Localizer2.GetLocalizedString("10751");
        this.undoCommand.Properties.Text = Localizer2.GetLocalizedString("10826") + "...";
        this.viewCommand.Properties.Text = Localizer2.GetLocalizedString("10555") + "...";
        this.redoCommand.Properties.Text = Localizer2.GetLocalizedString("10594") + "...";
        this.settingsCommand.Properties.Text = Localizer2.GetLocalizedString("2483");
        // saveTitle is reused as a scratch variable from here on. The chained assignment sets the
        // caption and the tooltip heading to the same string.
        saveTitle = this.saveAllCommand.Properties.Text = Localizer2.GetLocalizedString("10177");
        this.saveAllCommand.Properties.TooltipHeading = false;
        this.saveAllCommand.Properties.TooltipText = $"<b>{saveTitle}</b><br/><br/>" + Localizer2.GetLocalizedString("10827");
        saveTitle = Localizer2.GetLocalizedString("9752");
        this.newScriptCommand.Properties.Text = Localizer2.GetLocalizedString("37");
        this.newScriptCommand.Properties.TooltipHeading = false;
        this.newScriptCommand.Properties.TooltipText = $"<b>{saveTitle}</b><br/><br/>" + Localizer2.GetLocalizedString("9746") + " (Ctrl+N)" + AppConstants.SentenceEnd();
        saveTitle = this.duplicateFileCommand.Properties.Text = Localizer2.GetLocalizedString("9754");
        this.duplicateFileCommand.Properties.TooltipText = $"<b>{saveTitle}</b><br/><br/>" + Localizer2.GetLocalizedString("9747");
        saveTitle = Localizer2.GetLocalizedString("9755");
        this.renameCommand.Properties.Text = Localizer2.GetLocalizedString("111");
        this.renameCommand.Properties.TooltipText = $"<b>{saveTitle}</b><br/><br/>" + Localizer2.GetLocalizedString("9749");
        this.copyCommand2.Properties.Text = Localizer2.GetLocalizedString("451");
        string str2 = Localizer2.GetLocalizedString("10595");
        this.copyCommand2.Properties.TooltipText = $"<b>{this.copyCommand2.Properties.Text}</b><br/><br/>" + str2 + AppConstants.SentenceEnd();
        this.copyCommand2.Properties.TooltipHeading = false;
        // str2 takes scriptActionText, which was set near the top of the method, so the delete
        // tooltip heading depends on that earlier assignment.
        str2 = this.scriptActionText;
        this.deleteCommand.Properties.Text = Localizer2.GetLocalizedString("35");
        this.deleteCommand.Properties.TooltipText = $"<b>{str2}</b><br/><br/>" + Localizer2.GetLocalizedString("9751");
        this.closeCommand.Properties.Text = Localizer2.GetLocalizedString("2242");
        this.closeCommand.Properties.TooltipText = $"<b>{Localizer2.GetLocalizedString("10591")}</b><br/><br/>" + Localizer2.GetLocalizedString("10178");
        this.closeCommand.Properties.TooltipHeading = false;
        str2 = Localizer2.GetLocalizedString("10179");
        this.pasteCommand.Properties.Text = Localizer2.GetLocalizedString("993");
        this.pasteCommand.Properties.TooltipText = $"<b>{str2}</b><br/><br/>" + Localizer2.GetLocalizedString("10180");
        this.pasteCommand.Properties.TooltipHeading = false;
        this.jupyterCommand.Properties.TooltipHeading = false;
        this.jupyterCommand.Properties.Text = Localizer2.GetLocalizedString("10752");
        this.jupyterCommand.Properties.TooltipText = $"<b>{this.jupyterCommand.Properties.Text}</b><br/><br/>" + Localizer2.GetLocalizedString("10753");
        this.closeDialogCommand.Properties.Text = Localizer2.GetLocalizedString("10754");
        this.commentCommand2.Properties.Text = Localizer2.GetLocalizedString("10242");
        this.twoPanelCommand.Properties.Text = Localizer2.GetLocalizedString("10243");
        this.horizontalLayoutCommand.Properties.Text = Localizer2.GetLocalizedString("10244");
        this.pendingFileName = Localizer2.GetLocalizedString("10181");
        this.pendingProjectName = Localizer2.GetLocalizedString("10182");
        this.lastSearchText = Localizer2.GetLocalizedString("2173");
        this.lastReplaceText = Localizer2.GetLocalizedString("10183");
        this.lastError = Localizer2.GetLocalizedString("604");
        this.lastOutput = Localizer2.GetLocalizedString("10184");
        this.runCommand.Properties.Text = Localizer2.GetLocalizedString("8102");
        str2 = Localizer2.GetLocalizedString("10185");
        this.runCommand.Properties.TooltipHeading = false;
        this.runCommand.Properties.TooltipText = $"<b>{str2}</b><br/><br/>" + Localizer2.GetLocalizedString("10186") + " (F6)";
        this.debugCommand2.Properties.Text = Localizer2.GetLocalizedString("7373");
        this.debugCommand2.Properties.TooltipHeading = false;
        // This tooltip reads pendingFileName and pendingProjectName, which are assigned a few
        // lines above; those assignments must stay before this line.
        this.debugCommand2.Properties.TooltipText = $"<b>{this.pendingFileName}</b><br/><br/>{this.pendingProjectName}";
        this.stopCommand.Properties.Text = Localizer2.GetLocalizedString("1201");
        this.stopCommand.Properties.TooltipHeading = false;
        this.stopCommand.Properties.TooltipText = $"<b>{this.stopCommand.Properties.Text}</b><br/><br/>" + Localizer2.GetLocalizedString("10187");
        this.debugCommand.Properties.Text = AppHelpers.TitleCaseWords(Localizer2.GetLocalizedString("10188"));
        this.debugCommand.Properties.TooltipHeading = false;
        this.debugCommand.Properties.TooltipText = $"<b>{this.debugCommand.Properties.Text}</b><br/><br/>" + Localizer2.GetLocalizedString("10189") + " (F11)";
        this.stepOverCommand.Properties.Text = AppHelpers.TitleCaseWords(Localizer2.GetLocalizedString("10190"));
        this.stepOverCommand.Properties.TooltipHeading = false;
        this.stepOverCommand.Properties.TooltipText = $"<b>{this.stepOverCommand.Properties.Text}</b><br/><br/>" + Localizer2.GetLocalizedString("10191") + " (F10)";
        this.stepOutCommand.Properties.Text = AppHelpers.TitleCaseWords(Localizer2.GetLocalizedString("10192"));
        this.stepOutCommand.Properties.TooltipHeading = false;
        this.stepOutCommand.Properties.TooltipText = $"<b>{this.stepOutCommand.Properties.Text}</b><br/><br/>" + Localizer2.GetLocalizedString("10193") + " (Shift+F11)";
        this.commandBarItem.Properties.TooltipText = $"<b>{Localizer2.GetLocalizedString("10196")}</b><br/><br/>" + Localizer2.GetLocalizedString("10197");
        this.addBreakpointCommand.Properties.Text = Localizer2.GetLocalizedString("10811");
        str2 = Localizer2.GetLocalizedString("10200");
        this.addBreakpointCommand.Properties.TooltipHeading = false;
        this.addBreakpointCommand.Properties.TooltipText = $"<b>{str2}</b><br/><br/>" + Localizer2.GetLocalizedString("10201");
        // searchPattern also serves as the comment command's caption. It and replacePattern both
        // feed the width calculation for lineCounter further down.
        this.searchPattern = this.commentCommand.Properties.Text = Localizer2.GetLocalizedString("10106");
        this.replacePattern = Localizer2.GetLocalizedString("10107");
        this.commentCommand.Properties.TooltipHeading = false;
        // statusMessage keeps the same HTML string as the comment command's tooltip. fileFilter on
        // the next line is built the same way from replacePattern.
        this.statusMessage = this.commentCommand.Properties.TooltipText = $"<b>{this.searchPattern}</b><br/><br/>{Localizer2.GetLocalizedString("10049")}";
        this.fileFilter = $"<b>{this.replacePattern}</b><br/><br/>{Localizer2.GetLocalizedString("10813")}";
        this.copyCommand.Properties.TooltipHeading = false;
        this.copyCommand.Properties.BeginGroup = true;
        this.copyCommand.Properties.Text = Localizer2.GetLocalizedString("2052");
        str2 = Localizer2.GetLocalizedString("10050") + "/" + Localizer2.GetLocalizedString("10541");
        this.copyCommand.Properties.TooltipText = $"<b>{str2}</b><br/><br/>" + Localizer2.GetLocalizedString("10545");
        this.helpCommand.Properties.TooltipText = $"<b>{Localizer2.GetLocalizedString("10202")}</b><br/><br/>" + Localizer2.GetLocalizedString("10203");
        this.clearBreakpointsCommand.Properties.Text = AppHelpers.TitleCaseWords(Localizer2.GetLocalizedString("36"));
        str2 = Localizer2.GetLocalizedString("10204");
        this.clearBreakpointsCommand.Properties.TooltipHeading = false;
        this.clearBreakpointsCommand.Properties.TooltipText = $"<b>{str2}</b><br/><br/>" + Localizer2.GetLocalizedString("10205");
        str2 = this.layoutCommand.Properties.Text = Localizer2.GetLocalizedString("10828");
        // lineCounter ends up as the widest of three texts (the layout caption, searchPattern and
        // replacePattern) in barControls' font, plus ScaleHorizontal(38) of padding. For example,
        // widths of 90, 120 and 100 pixels give 120 + ScaleHorizontal(38), which is 158 where that
        // call returns 38.
        this.lineCounter = AppHelpers.MeasureTextWidth(str2, this.barControls.Font);
        int textWidth = AppHelpers.MeasureTextWidth(this.searchPattern, this.barControls.Font);
        if (textWidth > this.lineCounter)
        {
            this.lineCounter = textWidth;
        }
        textWidth = AppHelpers.MeasureTextWidth(this.replacePattern, this.barControls.Font);
        if (textWidth > this.lineCounter)
        {
            this.lineCounter = textWidth;
        }
        this.lineCounter += AppHelpers.ScaleHorizontal(38);
        this.layoutCommand.Properties.TooltipHeading = false;
        this.layoutCommand.Properties.TooltipText = $"<b>{this.layoutCommand.Properties.Text}</b><br/><br/>" + Localizer2.GetLocalizedString("10206");
        this.deletePybCommand.Properties.Text = Localizer2.GetLocalizedString("35");
        // These context-menu captions copy text from the toolbar commands set above, so they must
        // be assigned after those commands get their text.
        this.deleteFileCommand.Properties.Text = this.deleteCommand.Properties.Text;
        this.saveFileMenuCommand.Properties.Text = this.saveCommand.Properties.Text;
        this.renameFileCommand.Properties.Text = this.renameCommand.Properties.Text;
        this.fileCommandGroup.Properties.Text = this.editorMenuCommand.Properties.Text = Localizer2.GetLocalizedString("10172");
        // Each statement writes the same string into both groups and indexes Commands[0] and
        // Commands[1], so each group must already hold at least two commands.
        this.fileCommandGroup.Commands[0].Properties.Text = this.editorMenuCommand.Commands[0].Properties.Text = Localizer2.GetLocalizedString("10173");
        this.fileCommandGroup.Commands[1].Properties.Text = this.editorMenuCommand.Commands[1].Properties.Text = Localizer2.GetLocalizedString("10174");
        this.deleteScriptCommand.Properties.Text = this.deleteCommand.Properties.Text;
        this.setStartupCommand.Properties.Text = Localizer2.GetLocalizedString("10590");
        this.renameScriptCommand.Properties.Text = this.renameCommand.Properties.Text;
        // removeProjectCommand takes redoCommand's caption, including the trailing "..." added
        // earlier.
        this.removeProjectCommand.Properties.Text = this.redoCommand.Properties.Text;
        this.deleteProjectCommand.Properties.Text = Localizer2.GetLocalizedString("2410");
        this.renameProjectCommand.Properties.Text = Localizer2.GetLocalizedString("2407") + "...";
        this.pasteScriptCommand.Properties.Text = Localizer2.GetLocalizedString("10589");
        this.addProjectFileCommand.Properties.Text = Localizer2.GetLocalizedString("10588") + "...";
        this.addProjectItemCommand.Properties.Text = Localizer2.GetLocalizedString("9752") + "...";
    }

    /// <summary>
    /// Each call adds a new subscription with +=, so this should run once per instance; a second
    /// call would make every handler fire twice.
    /// </summary>
    private void WireEventHandlers()
    {
        this.Load += new EventHandler(this.FormScripts_Load);
        this.VisibleChanged += new EventHandler(this.FormScripts_VisibleChanged);
        this.SizeChanged += new EventHandler(this.FormScripts_SizeChanged);
        this.newCommand.Click += new CommandEventHandler(this.newCommand_Click);
        this.openCommand.Click += new CommandEventHandler(this.openCommand_Click);
        this.newScriptCommand.Click += new CommandEventHandler(this.newScriptCommand_Click);
        this.copyCommand2.Click += new CommandEventHandler(this.copyCommand2_Click);
        this.pasteCommand.Click += new CommandEventHandler(this.pasteCommand_Click);
        this.renameCommand.Click += new CommandEventHandler(this.renameCommand_Click);
        this.importCommand.Click += new CommandEventHandler(this.importCommand_Click);
        this.redoCommand.Click += new CommandEventHandler(this.redoCommand_Click);
        this.viewCommand.Click += new CommandEventHandler(this.viewCommand_Click);
        this.undoCommand.Click += new CommandEventHandler(this.undoCommand_Click);
        this.settingsCommand.Click += new CommandEventHandler(this.settingsCommand_Click);
        this.saveCommand.Click += new CommandEventHandler(this.saveCommand_Click);
        this.saveAllCommand.Click += new CommandEventHandler(this.saveAllCommand_Click);
        this.deleteCommand.Click += new CommandEventHandler(this.deleteCommand_Click);
        this.closeCommand.Click += new CommandEventHandler(this.closeCommand_Click);
        this.runCommand.Click += new CommandEventHandler(this.runCommand_Click);
        this.debugCommand2.Click += new CommandEventHandler(this.debugCommand2_Click);
        this.stopCommand.Click += new CommandEventHandler(this.stopCommand_Click);
        this.debugCommand.Click += new CommandEventHandler(this.debugCommand_Click);
        this.stepOverCommand.Click += new CommandEventHandler(this.stepOverCommand_Click);
        this.stepOutCommand.Click += new CommandEventHandler(this.stepOutCommand_Click);
        this.clearBreakpointsCommand.Click += new CommandEventHandler(this.clearBreakpointsCommand_Click);
        this.jupyterCommand.Click += new CommandEventHandler(this.jupyterCommand_Click);
        this.jupyterCommand.Popup += new CommandEventHandler(this.jupyterCommand_Popup);
        this.closeDialogCommand.Click += new CommandEventHandler(this.closeDialogCommand_Click);
        this.commandBarItem.Click += new CommandEventHandler(this.commandBarItem_Click);
        this.addBreakpointCommand.Click += new CommandEventHandler(this.addBreakpointCommand_Click);
        this.commentCommand.Click += new CommandEventHandler(this.commentCommand_Click);
        this.copyCommand.Click += new CommandEventHandler(this.copyCommand_Click);
        this.helpCommand.Click += new CommandEventHandler(this.helpCommand_Click);
        this.commentCommand2.Click += new CommandEventHandler(this.commentCommand2_Click);
        this.twoPanelCommand.Click += new CommandEventHandler(this.twoPanelCommand_Click);
        this.horizontalLayoutCommand.Click += new CommandEventHandler(this.horizontalLayoutCommand_Click);
        // Selecting a class and selecting a function both go to HandleLineJump, which gets a line
        // through LineEventArgs.
        this.codeExplorer.FileChanged += new EventHandler<FileEventArgs>(this.HandleFileChanged);
        this.codeExplorer.FileSelected += new EventHandler<FileEventArgs>(this.HandleFileOpen);
        this.codeExplorer.ClassSelected += new EventHandler<LineEventArgs>(this.HandleLineJump);
        this.codeExplorer.FunctionSelected += new EventHandler<LineEventArgs>(this.HandleLineJump);
        // Both tab strips share the same activation and tab-press handlers, so those handlers must
        // work out from their arguments which strip raised the event.
        this.editorA.SelectionChanged += new TabStrip.TabChangedHandler(this.HandleEditorActivated);
        this.editorB.SelectionChanged += new TabStrip.TabChangedHandler(this.HandleEditorActivated);
        this.editorA.TabPressed += new TabStrip.TabPressHandler(this.HandleEditorClosing);
        this.editorB.TabPressed += new TabStrip.TabPressHandler(this.HandleEditorClosing);
        // Break, DisplayError and Finished gain subscribers with +=. CheckBreak and
        // TPythonBuiltinDebugger.GetScript are assigned with =, which replaces any delegate set
        // before.
        ExecContext.Break += new ScriptExec.BreakEventHandler(this.ShowLineStatus);
        ExecContext.CheckBreak = new ScriptExec.CheckBreakHandler(this.IsLineBroken);
        ExecContext.DisplayError += new ScriptExec.DisplayErrorEventHandler(this.PostStatusMessage);
        ExecContext.Finished += new ScriptExec.FinishedEventHandler(this.ResetDebugState);
        TPythonBuiltinDebugger.GetScript = new Func<string, ScriptEditor>(this.GetEditorByPath);
        this.statusBar.SizeChanged += new EventHandler(this.statusBar_SizeChanged);
    }


    /// <summary>
    /// Picks a path from the selected explorer item: a project's ProjectFilepath, a file node's
    /// FilePath, or a Tag string that names an existing file. If none of these applies, nothing is
    /// opened.
    /// </summary>
    private void settingsCommand_Click(object sender, CommandEventArgs e)
    {
        try
        {
            string folder = null;
            var sItem = codeExplorer.SelectedFile;
            var pItem = sItem as ProjectNode;
            if (pItem != null)
                folder = pItem.Project.ProjectFilepath;
            else
            {
                var fItem = sItem as FileNode;
                if (fItem != null)
                    folder = fItem.File.FilePath;
                else
                {
                    var ssItem = sItem.Tag as string;
                    if (ssItem != null && File.Exists(ssItem))
                        folder = ssItem;
                }
            }
            if (folder != null)
            {
                // A path that is not an existing file is reduced to its parent directory before it
                // is opened. For example, a project path "work/proj.pyproj" that does not exist on
                // disk becomes "work".
                if (!File.Exists(folder))
                    folder = Path.GetDirectoryName(folder);
                AppHelpers.OpenInExplorer(folder);
            }
        }
        catch (Exception exception)
        {
            AppHelpers.ShowErrorDialog(exception, null);
        }
    }

    /// <summary>
    /// Shows the properties dialog modally for the current editor and disposes it once it closes;
    /// exceptions go to the shared error dialog.
    /// </summary>
    private void undoCommand_Click(object sender, CommandEventArgs e)
    {
        try
        {
            FormProperties form = new FormProperties(this.CurrentEditor);
            form.ShowDialog();
            form.Dispose();
        }
        catch (Exception exception)
        {
            AppHelpers.ShowErrorDialog(exception, null);
        }
    }

    private void viewCommand_Click(object sender, CommandEventArgs e)
    {
        this.ManageInterpreters();
    }

    /// <summary>
    /// Runs each time the Jupyter menu opens, so the close command is enabled only while a kernel
    /// is reported as started.
    /// </summary>
    private void jupyterCommand_Popup(object sender, CommandEventArgs e)
    {
        this.closeDialogCommand.Enabled = this.IsKernelStarted();
    }

    /// <summary>
    /// The version check runs first and reports a PythonVersionException as a plain message rather
    /// than an error dialog. StartJupyterAsync is async void: it returns at its first await and
    /// handles its own exceptions, so this catch does not see them.
    /// </summary>
    private void jupyterCommand_Click(object sender, CommandEventArgs e)
    {
        try
        {
            PythonNETRunner.CheckPythonVersionForJupyter();
            if (this.IsKernelStarted())
                this.ShowJupyterOnUiThread();
            else
                this.StartJupyterAsync();
        }
        catch (PythonVersionException versionException)
        {
            FormMessage.ShowTextWithIcon(versionException.Message, MessageBoxIcon.Hand);
        }
        catch (Exception exception)
        {
            AppHelpers.ShowErrorDialog(exception, null);
        }
    }

    /// <summary>
    /// The InstallJupyter task starts before the modal progress dialog is shown, so it runs while
    /// the dialog is open. After the dialog closes, the extra wheels are installed, the
    /// InstallationStarted flag is cleared, and the task's Result decides between starting the
    /// runner and showing an error.
    /// </summary>
    private async void StartJupyterAsync()
    {
        try
        {
            string moduleList = PCSWMM.Scripts.PyInterpreter.JupyterBaseModules();
            Task<bool> installJupyter = this.pcswmmEngine.InstallJupyter();
            FormActionProgress actionProgress = new FormActionProgress();
            actionProgress.Text = "Install Jupyter...";
            actionProgress.PythonDownlodURL = this.lastError;
            actionProgress.staVersion.Width = 220;
            actionProgress.staVersion.Text = "Install base modules (please wait ~ 30 sec) ...";
            // The progress bar gets a maximum of 0 and both buttons are collapsed, so the dialog
            // offers no install or cancel action; ShowDialog returns only when the dialog closes.
            actionProgress.prog.Maximum = 0;
            actionProgress.btnInstall.Visibility = NVisibility.Collapsed;
            actionProgress.btnCancel.Visibility = NVisibility.Collapsed;
            actionProgress.ShowDialog();
            // The package list is a single comma-separated string, and it pins tornado to one
            // exact version.
            await this.pcswmmEngine.InstallWheel("ipywidgets,jupyter_nbextensions_configurator,tornado==6.1");

            try
            {
                // The InstallationStarted flag is cleared on the success path here and on the
                // failure path in the outer catch. Errors while saving the setting are ignored so
                // they do not hide the install result.
                JupyterSettings.Instance.InstallationStarted = false;
                JupyterSettings.Instance.SaveAsync();
            }
            catch
            {
            }
            // Reading Result blocks until InstallJupyter completes if it is still running at this
            // point.
            if (installJupyter.Result)
                this.StartJupyterRunner();
            else
                FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("8103"), MessageBoxIcon.Hand);
        }
        catch (Exception ex)
        {
            // The message body is English text with the exception message appended; only the
            // caption is localized.
            FormMessage.ShowTextWithCaption("Failed to complete the InstallWheel step: " + ex.Message, Localizer2.GetLocalizedString("0"));
            try
            {
                JupyterSettings.Instance.InstallationStarted = false;
                await JupyterSettings.Instance.SaveAsync();
            }
            catch
            {
            }
        }
    }

    /// <summary>
    /// Disables the Jupyter command before starting, so it cannot be clicked again while the runner
    /// starts. RetryAfterDelay is handed over as the runner's callback.
    /// </summary>
    private void StartJupyterRunner()
    {
        this.jupyterCommand.Enabled = false;
        PythonNETRunner jupyterApi = new PythonNETRunner(null, this.pcswmmEngine);
        jupyterApi.StartJupyter(null, new Action(this.RetryAfterDelay));
    }

    /// <summary>
    /// Follows the same pattern as StartJupyterAsync, but uses InstallisMcpServer and the "mcp"
    /// wheel and then opens the Jupyter window directly. It disables jupyterCommand at the start
    /// and does not re-enable it here.
    /// </summary>
    private async void RunBackgroundAsync()
    {
        jupyterCommand.Enabled = false;
        try
        {
            Task<bool> installJupyter = this.pcswmmEngine.InstallisMcpServer();
            FormActionProgress actionProgress = new FormActionProgress();
            actionProgress.Text = "Install Jupyter...";
            actionProgress.PythonDownlodURL = this.lastError;
            actionProgress.staVersion.Width = 220;
            actionProgress.staVersion.Text = "Install base modules (please wait ~ 30 sec) ...";
            actionProgress.prog.Maximum = 0;
            actionProgress.btnInstall.Visibility = NVisibility.Collapsed;
            actionProgress.btnCancel.Visibility = NVisibility.Collapsed;
            actionProgress.ShowDialog();
            await this.pcswmmEngine.InstallWheel("mcp");
            if (installJupyter.Result)
                this.ShowJupyterOnUiThread();
            else
                FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("8103"), MessageBoxIcon.Hand);
        }
        catch (Exception ex)
        {
            FormMessage.ShowTextWithCaption("Failed to complete the InstallWheel step: " + ex.Message, Localizer2.GetLocalizedString("0"));
        }
    }
    
    /// <summary>
    /// OpenJupyterWindow touches controls, so a call from a non-UI thread is marshalled with
    /// Invoke, which waits until the window has been opened.
    /// </summary>
    private void ShowJupyterOnUiThread()
    {
        if (this.InvokeRequired)
        {
            this.Invoke(new Action(this.OpenJupyterWindow));
        }
        else
        {
            this.OpenJupyterWindow();
        }
    }

    /// <summary>
    /// This command's click runs SaveAllEditors.
    /// </summary>
    private void openCommand_Click(object sender, CommandEventArgs e)
    {
        this.SaveAllEditors();
    }

    /// <summary>
    /// editorB is processed only when RemoveItemsUnlessCancelled returns true for editorA, so a
    /// cancel on the first strip stops the second. Both strips are invalidated in finally, even
    /// after an error or a cancel.
    /// </summary>
    public void SaveAllEditors()
    {
        try
        {
            if (this.RemoveItemsUnlessCancelled(this.editorA))
                this.RemoveItemsUnlessCancelled(this.editorB);
        }
        catch (Exception exception)
        {
            AppHelpers.ShowErrorDialog(exception, null);
        }
        finally
        {
            this.editorA.Invalidate();
            this.editorB.Invalidate();
        }
    }

    /// <summary>
    /// Copies the whole document text, not the selection; nothing happens when no editor is active.
    /// </summary>
    private void copyCommand2_Click(object sender, CommandEventArgs e)
    {
        if (this.CurrentEditor != null)
            Clipboard.SetText(this.CurrentEditor.Editor.Text);
    }


    /// <summary>
    /// staRunStatus takes the width left over after staManager and staPosition. For example, 800 −
    /// 150 − 120 leaves 530, and the progress bar is matched to it. Layout is skipped while the
    /// main form is missing or minimized, and exceptions here are swallowed.
    /// </summary>
    private void statusBar_SizeChanged(object sender, EventArgs e)
    {
        try
        {
            if (this.mainForm == null || this.mainForm.WindowState == FormWindowState.Minimized)
                return;
            this.staRunStatus.Width = this.statusBar.Width - this.staManager.Width - this.staPosition.Width;
            if (this.progressBar != null)
                this.progressBar.Width = this.staRunStatus.Width;
        }
        catch
        {
        }
    }

    /// <summary>
    /// Needs a current editor or a current project. Either one may be null when passed to the
    /// dialog, but if both are null the dialog is not shown.
    /// </summary>
    private void redoCommand_Click(object sender, CommandEventArgs e)
    {
        try
        {
            TPyProject project = this.codeExplorer.GetCurrentProject();
            ScriptEditor editor = this.CurrentEditor;
            if (editor == null && project == null)
                return;
            FormCreatePYI formCreatePyi = new FormCreatePYI(this.mainForm, editor);
            formCreatePyi.Project = project;
            formCreatePyi.ShowDialog();
            formCreatePyi.Dispose();
        }
        catch (Exception exception)
        {
            AppHelpers.ShowErrorDialog(exception, null);
        }
    }

    /// <summary>
    /// The dialog can open files through OpenFileByName. After it closes, the static interpreter
    /// list is reloaded and passed to the explorer, so FindInterpreter and the explorer both see
    /// the edits.
    /// </summary>
    private void ManageInterpreters()
    {
        try
        {
            FormPythonInterpreters pythonInterpreters = new FormPythonInterpreters(this.mainForm);
            pythonInterpreters.Open = new Action<string>(this.OpenFileByName);
            pythonInterpreters.ShowDialog();
            pythonInterpreters.Dispose();
            FormScripts.pyInterpreters = FormScripts.LoadPyInterpreters();
            this.codeExplorer.LoadInterpreterAsync(FormScripts.pyInterpreters);
        }
        catch (Exception exception)
        {
            AppHelpers.ShowErrorDialog(exception, null);
        }
    }

    /// <summary>
    /// ShowWatch and HideWatch mirror each other. Here the editor tabs lose their offset, the watch
    /// panel expands, and the collapsed-watch tab is hidden.
    /// </summary>
    internal void ShowWatch()
    {
        this.editorA.ScrollOffset = 0;
        this.editorB.ScrollOffset = 0;
        splitWatch.Panel2Collapsed = false;
        tabWatch.Visible = false;
    }

    /// <summary>
    /// The editor tab strips are offset by tabWatch's width so their tabs leave room for the watch
    /// tab that becomes visible here.
    /// </summary>
    public void HideWatch()
    {
        this.editorA.ScrollOffset = this.tabWatch.Width;
        this.editorB.ScrollOffset = this.tabWatch.Width;
        splitWatch.Panel2Collapsed = true;
        tabWatch.Visible = true;
    }

    /// <summary>
    /// Returns null when no editor is active; otherwise ScriptEditorHelper picks the word at the
    /// caret.
    /// </summary>
    public string GetCurrentWord()
    {
        ScriptEditor currentEditor = this.CurrentEditor;
        return currentEditor == null ? null : ScriptEditorHelper.GetCurrentWord(currentEditor.Editor);
    }

    /// <summary>
    /// When the caret sits between a matching pair, (), [], '' or "", this removes the partner
    /// character that the key itself would not remove. For Delete, that is the opening character at
    /// CurrentPosition − 1. For Backspace, it is the closing character at CurrentPosition. The
    /// early return at position 0 keeps CurrentPosition − 1 from going negative. Braces are not
    /// treated as a pair.
    /// </summary>
    internal static void HandleDeleteBackKey(ScintillaNET.Scintilla editor, KeyEventArgs keyArgs)
    {
        if (editor.CurrentPosition <= 0)
            return;
        switch (keyArgs.KeyCode)
        {
            case Keys.Delete:
                char charAt1 = (char) editor.GetCharAt(editor.CurrentPosition);
                char charAt2 = (char) editor.GetCharAt(editor.CurrentPosition - 1);
                if (charAt1 == ')' && charAt2 == '(' || charAt1 == ']' && charAt2 == '[' || charAt1 == '\'' && charAt2 == '\'' || charAt1 == '"' && charAt2 == '"')
                    CommentableScintilla.DeleteCharInEditor(editor, editor.CurrentPosition - 1);
                break;
            case Keys.Back:
                char charAt3 = (char) editor.GetCharAt(editor.CurrentPosition);
                char charAt4 = (char) editor.GetCharAt(editor.CurrentPosition - 1);
                // This negated test breaks out unless the two characters form one of the four
                // pairs. For example, in "f(|)" the caret is at 2, the character at 2 is ')' and
                // the one at 1 is '(', so the ')' is deleted.
                if ((charAt3 != ')' || charAt4 != '(') && (charAt3 != ']' || charAt4 != '[') && (charAt3 != '\'' || charAt4 != '\'') && (charAt3 != '"' || charAt4 != '"'))
                    break;
                CommentableScintilla.DeleteCharInEditor(editor, editor.CurrentPosition);
                break;
        }
    }

    /// <summary>
    /// The section is deleted first so that entries left over from a longer earlier list do not
    /// survive. Three recent projects are written under ScriptFolderName with indexes 0, 1 and 2.
    /// </summary>
    internal static void SaveScriptList(FormMain form, IniFile ini)
    {
        ini.DeleteSection(FormScripts.ScriptsFolderName);
        for (int index = 0; index < form.GetRecentProjects().Count; ++index)
            ini.WriteSetting(FormScripts.ScriptsFolderName, FormScripts.ScriptFolderName + index.ToString(), form.GetRecentProjects()[index]);
    }

    /// <summary>
    /// .script files in the top level of the scripts folder are renamed to .py first, so the .py
    /// template load that follows picks them up. Then each subfolder except __pycache__ is added as
    /// a folder project when its project file exists or IsPyb returns true.
    /// </summary>
    internal static List<IFileItem> LoadScriptItems()
    {
        string searchPattern = "*" + ".script";
        foreach (string file in Directory.GetFiles(PCSWMM.Scripts.ScriptBase.ScriptFolder, searchPattern, SearchOption.TopDirectoryOnly))
            FormScripts.RenameToPy(file);
        List<IFileItem> templates =
            FormTemplate.LoadTemplateItems(PCSWMM.Scripts.ScriptBase.ScriptFolder, null, ".py");
        string[] directories = Directory.GetDirectories(PCSWMM.Scripts.ScriptBase.ScriptFolder);
        for (int index = 0; index < directories.Length; ++index)
        {
            DirectoryInfo directoryInfo = new DirectoryInfo(directories[index]);
            if (!(directoryInfo.Name == "__pycache__"))
            {
                TPyFolderProject tpyFolderProject = new TPyFolderProject(directories[index]);
                tpyFolderProject.Init();
                // Both branches add the same folder project, so a folder is included when either
                // test holds.
                if (File.Exists(tpyFolderProject.ProjectFilepath))
                    templates.Add(tpyFolderProject);
                else if (tpyFolderProject.IsPyb())
                    templates.Add(tpyFolderProject);
            }
        }

        return templates;
    }

    /// <summary>
    /// Inside a project, the name is checked among the project's files; otherwise it is checked
    /// against the script's path in the global scripts folder.
    /// </summary>
    private bool ScriptExists(string name)
    {
        if (this.codeExplorer.IsProject(out string _))
            return this.codeExplorer.ProjectFileExists(name);
        return File.Exists(PCSWMM.Scripts.ScriptBase.GetScriptPath(name));
    }

    /// <summary>
    /// Creates the editor and attaches the handlers for keys, UI updates, text changes and dwell
    /// tips. RefreshTab runs after the tab setup.
    /// </summary>
    private ScriptEditor CreateScriptEditor(IFileItem fileItem)
    {
        ScriptEditor scriptEditor = new ScriptEditor(fileItem, this);
        ScintillaNET.Scintilla editor = scriptEditor.Editor;
        scriptEditor.WatchAdded += new EventHandler<string>(this.OnWatchAdded);
        editor.KeyDown += new KeyEventHandler(this.HandleKeyDown);
        editor.UpdateUI += this.CreateUpdateUIHandler(scriptEditor);
        editor.TextChanged += new EventHandler(this.EnableEditCommands);
        editor.DwellStart += this.CreateDwellHandler(editor);
        editor.DwellEnd += this.CreateDwellTipHandler(editor);
        new DraggableTab(scriptEditor);
        scriptEditor.RefreshTab();
        return scriptEditor;
    }

    /// <summary>
    /// The target depends on whether the explorer is in a project: a project file is created there,
    /// or else a standalone script is written to the scripts folder.
    /// </summary>
    private void AddScript(string name, string content = "")
    {
        if (this.codeExplorer.IsProject(out string _))
        {
            this.codeExplorer.NewProjectFile(name, content);
        }
        else
        {
            this.SetScriptContent(name, content);
        }
    }
    
    /// <summary>
    /// For an existing path, the content is saved and opened through the explorer's ScriptFile; if
    /// the explorer does not know that name, nothing changes. For a new path, the file is written
    /// and then listed and opened.
    /// </summary>
    private void SetScriptContent(string name, string content = "")
    {
        string scriptPath = PCSWMM.Scripts.ScriptBase.GetScriptPath(name);
        if (File.Exists(scriptPath))
        {
            ScriptFile fileByName = this.codeExplorer.GetFileByName(name);
            if (fileByName != null)
            {
                fileByName.Script = content;
                fileByName.SaveScript();
                ScriptEditor.SetCurrentTab(this.OpenEditor(fileByName));
            }
        }
        else
        {
            File.WriteAllText(scriptPath, content);
            // Listed here: the explorer's watcher runs on this thread, after this returns, and then
            // finds the file listed.
            ScriptEditor.SetCurrentTab(this.OpenEditor(this.codeExplorer.ListScript(scriptPath)));
        }
    }
    
    /// <summary>
    /// Editors that do not hold a ScriptFile skip straight to scriptEditor.Save(true). If
    /// SaveScript returns false, the method returns early: the editor is not marked saved and
    /// saveCommand stays enabled.
    /// </summary>
    private void SaveScriptEditor(ScriptEditor scriptEditor)
    {
        if (scriptEditor == null)
            return;
        try
        {
            ScriptFile scriptFile = scriptEditor.File as ScriptFile;
            if (scriptFile != null)
            {
                scriptFile.Script = scriptEditor.Editor.Text;
                
                // The interpreter header is read before saving so it can be compared with the
                // value after the save and show whether the script changed interpreter.
                string oldKey = scriptFile.GetInterpreter();
                
                if (!scriptFile.SaveScript())
                    return;
                
                // Saving a project's startup file refreshes the whole project node; any other file
                // refreshes only its own node.
                if (scriptFile.GetProject() != null && scriptFile.GetProject().StartupFilepath == scriptFile.FilePath)
                    this.codeExplorer.RefreshFile(scriptFile.GetProject());
                else
                    this.codeExplorer.RefreshFile(scriptFile);
                PyInterpreter pyInterpreter;
                // When the interpreter changed, the script name moves from the old interpreter to
                // the new one. For a startup file, the project's environment is set as well, to
                // null if the new key matches no interpreter.
                if (oldKey != scriptFile.GetInterpreter())
                {
                    this.RemoveScriptFromInterpreter(oldKey, scriptFile.Name);
                    pyInterpreter = this.AddScriptToInterpreter(scriptFile.GetInterpreter(), scriptFile.Name);
                    if (scriptFile.GetProject() != null && scriptFile.GetProject().StartupFilepath == scriptFile.FilePath)
                        scriptFile.GetProject().SetPythonEnvironment(pyInterpreter);
                }

                // Standalone scripts enter the recent list under their own name, and startup files
                // under their project's name. Other files inside a project are not added.
                if (scriptFile.GetProject() == null)
                    FormTemplate.UpdateRecentList(scriptFile.Name, AppContext.MainForm.GetRecentProjects(), out bool _);
                else if (scriptFile.GetProject().StartupFilepath == scriptFile.FilePath)
                    FormTemplate.UpdateRecentList(scriptFile.GetProject().Name, AppContext.MainForm.GetRecentProjects(), out bool _);
            }
            scriptEditor.Save(true);
            this.saveCommand.Enabled = false;
        }
        catch (Exception exception)
        {
            AppHelpers.ShowErrorDialog(exception, null);
        }
    }
    
    /// <summary>
    /// A key that matches no loaded interpreter leaves everything unchanged.
    /// </summary>
    private void RemoveScriptFromInterpreter(string key, string name)
    {
        PyInterpreter pyInterpreterFromKey = this.FindInterpreter(key);
        if (pyInterpreterFromKey == null)
            return;
        pyInterpreterFromKey.RemoveScript(name);
    }
    
    /// <summary>
    /// Returns null without adding anything when the key matches no interpreter.
    /// </summary>
    private PyInterpreter AddScriptToInterpreter(string key, string name)
    {
        PyInterpreter pyInterpreterFromKey = this.FindInterpreter(key);
        pyInterpreterFromKey?.AddScript(name);
        return pyInterpreterFromKey;
    }
    
    /// <summary>
    /// The header is reduced to a key with ExtractHeaderValue, and the first interpreter in the
    /// static list whose Key equals it is returned. A null or empty header returns null without
    /// searching.
    /// </summary>
    private PyInterpreter FindInterpreter(string header)
    {
        if (!string.IsNullOrEmpty(header))
        {
            string key = ScriptFile.ExtractHeaderValue(header);
            foreach (PyInterpreter pyInterpreter in FormScripts.pyInterpreters)
            {
                if (key == pyInterpreter.Key)
                    return pyInterpreter;
            }
        }
        return null;
    }
}
