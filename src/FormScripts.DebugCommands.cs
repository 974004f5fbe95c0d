/*
 * Handles the script panel's commands: importing .py scripts and .pyi archives, saving, deleting
 * and closing editors, printing, debugging, breakpoints and the one- or two-panel editor layouts.
 * Open editors live in the editorsByFile map, and most paths reach it through TryGetEditor, which
 * falls back to matching by file path. The debug button swaps its single click handler between
 * starting, stepping into and continuing, so its icon and action follow the run state. Debugger
 * callbacks that may arrive off the UI thread are marshalled through Invoke or BeginInvoke, and
 * their exceptions are swallowed. Archive installs extract entries under the script folder, run
 * the installer, then register any project.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Windows.Forms;
using ScintillaNET;
using Nevron.UI.WinForm.Controls;
using PCSWMM.Properties;
using PCSWMM.Scripts;
using PCSWMM.Utility;
using PCSWMM;

public partial class FormScripts : UserControl, IPanelHost, IProgressBar, IPanelOutputParent, IScriptHost, IListHost, ITabHost
{
    /// <summary>
    /// Refreshes only when the item has an open editor; a floating editor's window title is also
    /// set to the file name, since the tab alone would not update it.
    /// </summary>
    private void RefreshEditorTab(IFileItem fileItem)
    {
        ScriptEditor scriptEditor;
        if (this.TryGetEditor(fileItem, out scriptEditor))
        {
            scriptEditor.RefreshTab();
            FormFloating formFloating = scriptEditor.TopLevelControl as FormFloating;
            if (formFloating != null)
            {
                formFloating.SetTitle(fileItem.Name);
            }
        }
    }

    /// <summary>
    /// Imports each selected file by extension: .pyi goes to InstallPackageArchive and .py to
    /// ImportPythonScript, and other extensions are skipped. A false result from either ends the
    /// whole batch, so files after a failed or cancelled one are not processed.
    /// </summary>
    private void importCommand_Click(object sender, CommandEventArgs e)
    {
        // The localized title is used for the dialog and passed on as the caption of every prompt
        // the import shows.
        string title = AppHelpers.TitleCaseWords(Localizer2.GetLocalizedString("10176"));
        string extension;
        using (OpenFileDialog openFileDialog = new OpenFileDialog())
        {
            openFileDialog.Title = title;
            openFileDialog.Multiselect = true;
            // The all-scripts, .py and all-files texts carry their own bars: an absent one gives an
            // empty description for the scripts' patterns, or its entry is left out.
            string scriptsFilter = Localizer2.GetLocalizedString("484"), pyFilter = Localizer2.GetLocalizedString("10210"), allFilesFilter = Localizer2.GetLocalizedString("485");
            // Each filter entry needs a description and a pattern. For example, with all three
            // texts present the result reads "scripts|*.pyi; *.py|py|<10364 text>|*.pyi|all",
            // assuming those texts hold their own inner bar.
            openFileDialog.Filter = (scriptsFilter.Length > 0 ? scriptsFilter : "|") + "*.pyi; *.py|" + (pyFilter.Length > 0 ? pyFilter + "|" : "") + Localizer2.GetLocalizedString("10364") + "|*.pyi" + (allFilesFilter.Length > 0 ? "|" + allFilesFilter : "");
            if (openFileDialog.ShowDialog(this) == DialogResult.OK)
            {
                foreach (string fileName in openFileDialog.FileNames)
                {
                    extension = Path.GetExtension(fileName);
                    if (AppHelpers.EqualsIgnoreCaseTrimmed(extension, ".pyi"))
                    {
                        if (this.InstallPackageArchive(fileName, title))
                        {
                            continue;
                        }
                        // A failed install stops the import here; the dialog is still disposed by
                        // the using block.
                        return;
                    }
                    else if (AppHelpers.EqualsIgnoreCaseTrimmed(extension, ".py") && !this.ImportPythonScript(fileName, title))
                    {
                        return;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Installs a .pyi zip in two passes. The first pass finds the startup file and reads its tags
    /// to pick the target folder. The second pass extracts the entries, keeping only those that
    /// resolve inside that folder. Nested .nbz archives are then imported, the installer runs with
    /// the first .pyproj and requirements.txt found, and the project is added to the code explorer.
    /// Returns false after showing a message on any failure; the progress bar is always closed.
    /// </summary>
    private bool InstallPackageArchive(string archivePath, string caption)
    {
        InstallContext context = new InstallContext();
        context.Owner = this;
        context.MessageCaption = caption;
        // Holds the last extraction path; the access-denied handler reports the folder of this
        // path.
        string text = null;
        string text2 = null;
        // Path of the first .pyproj entry, either a temp copy for a root-level entry or the
        // extracted file for a nested one. It is handed to the installer.
        string text3 = null;
        string requirementsPath = null;
        context.ProjectPath = null;
        context.StartupFilePath = null;
        context.OverwriteAll = false;
        context.SkipAllExisting = false;
        List<string> nestedArchives = new List<string>();
        context.StartupFileName = "install.py";
        // Changes to the temp directory when the startup file carries the ToTmpFolder tag.
        string scriptFolder = ScriptBase.ScriptFolder;
        context.ShouldAddProject = true;
        bool result;
        try
        {
            InstallFilter filter = new InstallFilter();
            filter.Context = context;
            // The dictionary is reset for each install. HandleFileChanged skips its timestamp
            // check for any path found in it.
            bool flag = this.lineNumbersByName == null;
            if (flag)
            {
                this.lineNumbersByName = new Dictionary<string, int>();
            }
            else
            {
                this.lineNumbersByName.Clear();
            }
            filter.OverwritePrompt = Localizer2.GetLocalizedString("1302");
            using (ZipArchive zipArchive = ZipFile.OpenRead(archivePath))
            {
                ProgressCounter progress = new ProgressCounter(this, string.Format(Localizer2.GetLocalizedString("2815"), Path.GetFileName(archivePath)), zipArchive.Entries.Count, false);
                using (IEnumerator<ZipArchiveEntry> enumerator = zipArchive.Entries.GetEnumerator())
                {
                    while (enumerator.MoveNext())
                    {
                        ZipArchiveEntry zipArchiveEntry = enumerator.Current;
                        // Only the first entry that IsNamedFile accepts is examined; the loop
                        // breaks after it whether or not extraction produced a file.
                        bool flag2 = string.IsNullOrEmpty(zipArchiveEntry.FullName) || !filter.Context.IsNamedFile(zipArchiveEntry.FullName);
                        if (!flag2)
                        {
                            // The entry is always written to the temp directory under
                            // StartupFileName, whatever its own name, so its tags can be read
                            // before anything reaches the script folder.
                            text = Path.Combine(AppHelpers.GetTempDirectory(), filter.Context.StartupFileName);
                            zipArchiveEntry.ExtractToFile(text, true);
                            bool flag3 = File.Exists(text);
                            if (flag3)
                            {
                                ScriptFile scriptFile = new ScriptFile(text, null);
                                scriptFile.LoadTags();
                                bool flag4 = scriptFile.HasTag("ToTmpFolder");
                                if (flag4)
                                {
                                    // For a ToTmpFolder archive everything extracts to the temp
                                    // directory, existing files are overwritten without asking,
                                    // and no project is added afterwards.
                                    scriptFolder = AppHelpers.GetTempDirectory();
                                    filter.Context.ShouldAddProject = false;
                                    filter.Context.OverwriteAll = true;
                                }
                            }
                            break;
                        }
                    }
                }
                foreach (ZipArchiveEntry zipArchiveEntry2 in zipArchive.Entries)
                {
                    progress.Increment(0);
                    // Entries with an empty Name are directory entries, such as "lib/", and are
                    // skipped.
                    bool flag5 = string.IsNullOrEmpty(zipArchiveEntry2.Name);
                    if (!flag5)
                    {
                        filter.Context.TargetDirectory = Path.GetDirectoryName(zipArchiveEntry2.FullName);
                        bool flag6 = string.IsNullOrEmpty(filter.Context.TargetDirectory);
                        // Root-level entries: .py files go into the script folder, while .pyproj
                        // and an exactly named requirements.txt are copied to the temp path and
                        // used only by the installer.
                        if (flag6)
                        {
                            bool flag7 = zipArchiveEntry2.FullName.EndsWith(".py", StringComparison.OrdinalIgnoreCase);
                            if (flag7)
                            {
                                text = Path.Combine(scriptFolder, zipArchiveEntry2.FullName);
                                text2 = TPythonBuiltinDebugger.GetScriptName(text);
                                // The path check runs first, so a name that resolves outside the
                                // script folder is neither confirmed nor extracted.
                                bool flag8 = FormScripts.IsPathInFolder(scriptFolder, text) && filter.ConfirmOverwrite(text, text2);
                                if (flag8)
                                {
                                    // The file is registered before extraction and captured as a
                                    // possible startup file after, so the capture sees the
                                    // extracted content.
                                    filter.Context.RegisterFile(text);
                                    zipArchiveEntry2.ExtractToFile(text, true);
                                    filter.Context.CaptureStartupFile(text);
                                }
                            }
                            else
                            {
                                bool flag9 = zipArchiveEntry2.FullName.EndsWith(".pyproj", StringComparison.OrdinalIgnoreCase);
                                if (flag9)
                                {
                                    // Only the first .pyproj wins; later ones are ignored.
                                    bool flag10 = text3 == null;
                                    if (flag10)
                                    {
                                        text3 = Path.Combine(Path.GetTempPath(), zipArchiveEntry2.FullName);
                                        zipArchiveEntry2.ExtractToFile(text3, true);
                                    }
                                }
                                else
                                {
                                    // This is an exact, case-sensitive match, while nested entries
                                    // below use a case-insensitive EndsWith.
                                    bool flag11 = zipArchiveEntry2.FullName == "requirements.txt" && requirementsPath == null;
                                    if (flag11)
                                    {
                                        requirementsPath = Path.Combine(Path.GetTempPath(), zipArchiveEntry2.FullName);
                                        zipArchiveEntry2.ExtractToFile(requirementsPath, true);
                                    }
                                }
                            }
                        }
                        else
                        {
                            // Entries in subfolders keep their relative layout under the script
                            // folder. The overwrite prompt is shown with the full path, and for
                            // .py files that name is replaced by the script name after extraction.
                            text2 = (text = Path.Combine(scriptFolder, zipArchiveEntry2.FullName));
                            // Entries that resolve outside the script folder, for example through
                            // "..\" segments, are skipped silently.
                            if (!FormScripts.IsPathInFolder(scriptFolder, text))
                            {
                                continue;
                            }
                            filter.Context.TargetDirectory = Path.GetDirectoryName(text);
                            bool flag12 = !Directory.Exists(filter.Context.TargetDirectory);
                            if (flag12)
                            {
                                // Creates missing intermediate folders, because ExtractToFile does
                                // not create them.
                                Directory.CreateDirectory(filter.Context.TargetDirectory);
                            }
                            bool flag13 = filter.ConfirmOverwrite(text, text2);
                            if (flag13)
                            {
                                bool flag14 = zipArchiveEntry2.FullName.EndsWith(".py", StringComparison.OrdinalIgnoreCase);
                                if (flag14)
                                {
                                    filter.Context.RegisterFile(text);
                                }
                                zipArchiveEntry2.ExtractToFile(text, true);
                                if (flag14)
                                {
                                    text2 = TPythonBuiltinDebugger.GetScriptName(text);
                                    filter.Context.CaptureStartupFile(text);
                                }
                                else
                                {
                                    bool flag15 = zipArchiveEntry2.FullName.EndsWith(".pyproj", StringComparison.OrdinalIgnoreCase);
                                    if (flag15)
                                    {
                                        bool flag16 = text3 == null;
                                        if (flag16)
                                        {
                                            // A nested .pyproj becomes the project path, so it is
                                            // both passed to the installer and added to the code
                                            // explorer below.
                                            text3 = text;
                                            filter.Context.ProjectPath = text;
                                        }
                                    }
                                    else
                                    {
                                        bool flag17 = zipArchiveEntry2.FullName.EndsWith("requirements.txt", StringComparison.OrdinalIgnoreCase);
                                        if (flag17)
                                        {
                                            bool flag18 = requirementsPath == null;
                                            if (flag18)
                                            {
                                                requirementsPath = text;
                                            }
                                        }
                                        else
                                        {
                                            bool flag19 = zipArchiveEntry2.FullName.EndsWith(".nbz", StringComparison.OrdinalIgnoreCase);
                                            if (flag19)
                                            {
                                                // Nested .nbz archives are only collected here; they
                                                // are imported after the outer archive is closed.
                                                nestedArchives.Add(text);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                progress.Finish();
            }
            using (List<string>.Enumerator enumerator2 = nestedArchives.GetEnumerator())
            {
                while (enumerator2.MoveNext())
                {
                    string text5 = enumerator2.Current;
                    // Runs after the outer zip is disposed, so a nested import never overlaps the
                    // outer archive's handle.
                    filter.ImportZipArchive(text5);
                }
            }
            filter.Project = null;
            // The installer gets the project and requirements paths, either of which may be null,
            // and the shared interpreter list. Its output goes to the panel's output text.
            context.Installer = new pyiInstaller(this, text3, requirementsPath, FormScripts.pyInterpreters);
            context.Installer.ShowOutput = new Action<string>(this.ShowOutputText);
            // ApplyInterpreter is the callback the installer uses once it has chosen an
            // interpreter.
            context.Installer.Install(new Action(filter.ApplyInterpreter));
            // A project is added only when a nested .pyproj was extracted and the archive was not
            // a ToTmpFolder one.
            bool flag20 = context.ProjectPath != null & context.ShouldAddProject;
            if (flag20)
            {
                filter.Project = this.codeExplorer.AddProject(context.ProjectPath);
            }
            result = true;
        }
        catch (UnauthorizedAccessException)
        {
            // When nothing was extracted yet, the script folder is reported. Otherwise it is the
            // folder of the last file tried, e.g. "Scripts\pkg\a.py" reports "Scripts\pkg".
            bool flag21 = text == null;
            if (flag21)
            {
                text = scriptFolder;
            }
            else
            {
                text = Path.GetDirectoryName(text);
            }
            FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("10546") + Environment.NewLine + text + Environment.NewLine + Environment.NewLine + Localizer2.GetLocalizedString("10547"), MessageBoxIcon.Asterisk);
            result = false;
        }
        catch (PythonInstallException ex)
        {
            FormMessage.ShowTextWithIcon(ex.Message, MessageBoxIcon.Hand);
            result = false;
        }
        catch (Exception ex2)
        {
            AppHelpers.ShowErrorDialog(ex2, null);
            result = false;
        }
        finally
        {
            this.CloseBar();
        }
        return result;
    }

    /// <summary>
    /// A trailing separator is appended to the root before the prefix test. With folder "C:\S", the
    /// path "C:\S2\x.py" fails against "C:\S\", while "C:\S\a\x.py" passes. An empty folder means
    /// the current directory, and the comparison ignores case.
    /// </summary>
    private static bool IsPathInFolder(string folder, string path)
    {
        string root = Path.GetFullPath(string.IsNullOrEmpty(folder) ? "." : folder).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
        return Path.GetFullPath(path).StartsWith(root, StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Returns false only when the user cancels, which stops the import batch. Choosing No skips
    /// this file but lets the batch continue.
    /// </summary>
    private bool ImportPythonScript(string filePath, string caption)
    {
        ScriptFile scriptFile = new ScriptFile(filePath, null);
        if (this.ScriptExists(scriptFile.Name))
        {
            DlgResult dlgResult = FormMessage.ShowTextWithKindCaption(string.Format(Localizer2.GetLocalizedString("1302"), scriptFile.Name), caption, MessageButtons.YesNoCancel, MessageBoxIcon.Question);
            if (dlgResult == DlgResult.Cancel)
            {
                return false;
            }
            if (dlgResult == DlgResult.No)
            {
                return true;
            }
        }
        scriptFile.LoadScript();
        // After the script is added, an explorer file with the same name receives the new text. An
        // open editor for it is also updated and saved, so the tab does not show stale content.
        this.AddScript(scriptFile.Name, scriptFile.Script);
        ScriptFile fileByName = this.codeExplorer.GetFileByName(scriptFile.Name);
        if (fileByName != null)
        {
            fileByName.Script = scriptFile.Script;
            ScriptEditor scriptEditor;
            this.TryGetEditor(fileByName, out scriptEditor);
            if (scriptEditor != null)
            {
                scriptEditor.Editor.Text = fileByName.Script;
                scriptEditor.Save(true);
            }
        }
        return true;
    }

    private void saveCommand_Click(object sender, CommandEventArgs e)
    {
        this.SaveScriptEditor(this.CurrentEditor);
    }

    private void saveAllCommand_Click(object sender, CommandEventArgs e)
    {
        // Every open editor is saved, and then Save All is disabled until EnableEditCommands turns
        // it back on.
        foreach (ScriptEditor scriptEditor in this.editorsByFile.Values)
        {
            this.SaveScriptEditor(scriptEditor);
        }
        this.saveAllCommand.Enabled = false;
    }

    private void deleteCommand_Click(object sender, CommandEventArgs e)
    {
        this.DeleteSelectedFile();
    }

    /// <summary>
    /// Deletes the explorer selection after a yes/no confirmation. Projects go through
    /// DeleteProject without that prompt. Non-file nodes go to DeleteProjectFile. Errors are shown
    /// in a dialog instead of being thrown.
    /// </summary>
    private void DeleteSelectedFile()
    {
        if (this.codeExplorer.SelectedFile == null)
        {
            return;
        }
        if (this.codeExplorer.IsProject(this.codeExplorer.SelectedFile))
        {
            this.codeExplorer.DeleteProject(this.deleteProjectCommand.Properties.Text);
            return;
        }
        string text = this.codeExplorer.SelectedFile.Text;
        try
        {
            if (FormMessage.ShowTextWithKindCaption(string.Format(Localizer2.GetLocalizedString("1303"), "'" + text + "'"), this.deleteCommand.Properties.Text, MessageButtons.YesNo, MessageBoxIcon.Question) == DlgResult.Yes)
            {
                FileNode fileNode = this.codeExplorer.SelectedFile as FileNode;
                if (fileNode != null)
                {
                    ScriptFile scriptFile = fileNode.File;
                    if (scriptFile != null)
                    {
                        // The file is removed from disk and from the explorer before its editor
                        // closes. A disposed editor only needs its stale map entry dropped, while
                        // a live one is closed fully through CloseEditor.
                        scriptFile.Delete();
                        this.codeExplorer.RemoveFile(scriptFile);
                        if (this.editorsByFile.ContainsKey(scriptFile))
                        {
                            ScriptEditor scriptEditor = this.editorsByFile[scriptFile];
                            bool flag = scriptEditor.IsDisposed;
                            if (flag)
                            {
                                this.editorsByFile.Remove(scriptFile);
                            }
                            else
                            {
                                this.CloseEditor(scriptEditor);
                            }
                        }
                    }
                }
                else
                {
                    this.codeExplorer.DeleteProjectFile();
                }
            }
        }
        catch (Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
        }
    }

    /// <summary>
    /// Saves the editor and runs the same closing path as a tab close, which removes it from
    /// editorsByFile and disposes it. The tab is then taken off its strip.
    /// </summary>
    private void CloseEditor(ScriptEditor scriptEditor)
    {
        bool flag = scriptEditor == null || scriptEditor.Tab == null;
        if (!flag)
        {
            TabStrip scriptsTabControl = scriptEditor.Tab.gcontrol11_0;
            // Read before the editor is disposed. Only an editor hosted in this control causes
            // another editor to be opened afterwards.
            bool isDockedHere = scriptEditor.TopLevelControl == this;
            scriptEditor.Save(false);
            this.HandleEditorClosing(scriptsTabControl, new DockEventArgs(scriptEditor.Tab));
            scriptsTabControl?.RemoveTab(scriptEditor.Tab);
            scriptsTabControl?.Invalidate();
            if (isDockedHere && this.editorsByFile.Any<KeyValuePair<IFileItem, ScriptEditor>>())
            {
                // Opens the last entry the dictionary enumerates, so the panel does not stay empty
                // while other editors remain open.
                this.OpenEditor(this.editorsByFile.Last<KeyValuePair<IFileItem, ScriptEditor>>().Key);
            }
            this.RefreshExplorerStatus();
        }
    }

    /// <summary>
    /// Can be called from any thread: off the UI thread, the close is queued with BeginInvoke and
    /// this method returns before it runs.
    /// </summary>
    private void CloseFileEditor(IFileItem fileItem)
    {
        ScriptEditor editor;
        if (this.TryGetEditor(fileItem, out editor))
        {
            bool invokeRequired = this.InvokeRequired;
            if (invokeRequired)
            {
                Action<ScriptEditor> method = new Action<ScriptEditor>(this.CloseEditor);
                this.BeginInvoke(method, new object[]
                {
                    editor
                });
            }
            else
            {
                this.CloseEditor(editor);
            }
        }
    }

    /// <summary>
    /// Despite the handler name, this shows a print preview of the current editor. It is sized to
    /// this control, holds one string per editor line and prints line numbers. A header is added
    /// only when the editor has a named file.
    /// </summary>
    private void closeCommand_Click(object sender, CommandEventArgs e)
    {
        try
        {
            bool flag = this.CurrentEditor == null;
            if (!flag)
            {
                SetupPrintPreviewDialog formPrinting = new SetupPrintPreviewDialog();
                formPrinting.ClientSize = base.Size;
                formPrinting.Owner = this.mainForm;
                formPrinting.StartPosition = FormStartPosition.CenterParent;
                string[] array = new string[this.CurrentEditor.Editor.Lines.Count];
                for (int i = 0; i < array.Length; i++)
                {
                    array[i] = this.CurrentEditor.Editor.Lines[i].Text;
                }
                TextPrintDocument printDocument = new TextPrintDocument(array, this.CurrentEditor.Editor.Font, formPrinting.Text + AppConstants.ColonSeparator() + this.CurrentEditor.Name);
                printDocument.ShowLineNumbers = true;
                bool flag2 = !string.IsNullOrEmpty(this.CurrentEditor.File?.Name);
                if (flag2)
                {
                    printDocument.Header = this.CurrentEditor.File.Name + ".py||Printed on: <date>";
                }
                formPrinting.Document = printDocument;
                formPrinting.ShowDialog();
                // The dialog is disposed once ShowDialog returns, since a modal form is not
                // disposed on close.
                formPrinting.Dispose();
                formPrinting = null;
            }
        }
        catch (Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
        }
    }

    private void runCommand_Click(object sender, CommandEventArgs e)
    {
        this.SetDebugModeAsync(false);
    }

    private void debugCommand2_Click(object sender, CommandEventArgs e)
    {
        // Clearing the cached editor makes GetEditorByPath look it up again for the new debug run.
        this.activeScriptEditor = null;
        this.SetDebugModeAsync(true);
    }

    /// <summary>
    /// Resumes a paused run: timing restarts, the button switches back to its pause state and
    /// Continue runs through RunDebugAction.
    /// </summary>
    private void ContinueDebugClick(object sender, CommandEventArgs e)
    {
        this.runStopwatch.Start();
        this.runTimer.Start();
        this.ResetContinueButton();
        this.RunDebugAction(new Action(this.ExecContext.Continue));
    }

    /// <summary>
    /// Puts the debug button in its running state. All three handlers are detached before
    /// StepIntoClick is attached, so a click while running breaks in through StepIntoClick.
    /// </summary>
    private void ResetContinueButton()
    {
        this.debugCommand2.Click -= this.StepIntoClick;
        this.debugCommand2.Click -= this.ContinueDebugClick;
        this.debugCommand2.Click -= this.debugCommand2_Click;
        this.debugCommand2.Click += this.StepIntoClick;
        // The 32 image is used while gclass113_1 is visible, and the 16 image otherwise.
        bool flag = this.gclass113_1.Visible;
        if (flag)
        {
            this.debugCommand2.Properties.ImageInfo.Image = Resources._32_pause;
        }
        else
        {
            this.debugCommand2.Properties.ImageInfo.Image = Resources._16_pause;
        }
        this.debugCommand2.Properties.TooltipText = string.Format("<b>{0}</b><br/><br/>", this.lastSearchText) + this.lastReplaceText;
    }

    /// <summary>
    /// Puts the debug button in its idle or paused state with the given handler only. The tooltip
    /// shows the last error and output, or the pending file and project names when showLastOutput
    /// is false.
    /// </summary>
    private void SetDebugButtonHandler(CommandEventHandler handler, bool showLastOutput = true)
    {
        this.debugCommand2.Click -= this.StepIntoClick;
        this.debugCommand2.Click -= this.ContinueDebugClick;
        this.debugCommand2.Click -= this.debugCommand2_Click;
        this.debugCommand2.Click += handler;
        bool flag = this.gclass113_1.Visible;
        if (flag)
        {
            this.debugCommand2.Properties.ImageInfo.Image = Resources.debug32;
        }
        else
        {
            this.debugCommand2.Properties.ImageInfo.Image = Resources.debug16;
        }
        if (showLastOutput)
        {
            this.debugCommand2.Properties.TooltipText = string.Format("<b>{0}</b><br/><br/>", this.lastError) + this.lastOutput;
            return;
        }
        this.debugCommand2.Properties.TooltipText = string.Format("<b>{0}</b><br/><br/>", this.pendingFileName) + this.pendingProjectName;
    }

    /// <summary>
    /// Switches the button so the next click continues, and then asks the execution context to step
    /// into.
    /// </summary>
    private void StepIntoClick(object sender, CommandEventArgs e)
    {
        this.SetDebugButtonHandler(new CommandEventHandler(this.ContinueDebugClick), true);
        this.ExecContext.StepInto();
    }

    private void stopCommand_Click(object sender, CommandEventArgs e)
    {
        try
        {
            this.NotifyOpenFormsClosing();
            this.RunDebugAction(new Action(this.ExecContext.Kill));
            this.ResetWatchValues();
            // A running stopwatch means a run was in progress, so its state is reset on the UI
            // thread as well.
            if (this.runStopwatch.IsRunning)
            {
                this.ResetDebugState();
            }
        }
        catch (Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
        }
    }

    private void debugCommand_Click(object sender, CommandEventArgs e)
    {
        this.RunDebugAction(new Action(this.ExecContext.StepInto));
    }

    private void stepOverCommand_Click(object sender, CommandEventArgs e)
    {
        this.RunDebugAction(new Action(this.ExecContext.StepOver));
    }

    private void stepOutCommand_Click(object sender, CommandEventArgs e)
    {
        this.ResetContinueButton();
        this.RunDebugAction(new Action(this.ExecContext.StepOut));
    }

    private void clearBreakpointsCommand_Click(object sender, CommandEventArgs e)
    {
        this.CurrentEditor?.ClearBreaks();
    }

    private void commandBarItem_Click(object sender, CommandEventArgs e)
    {
        this.ShowWatch();
    }

    private void addBreakpointCommand_Click(object sender, CommandEventArgs e)
    {
        this.CurrentEditor?.ToggleBreakpoint(this.CurrentEditor.Editor.CurrentLine);
    }

    /// <summary>
    /// The sender is an editor when the command comes from that editor's own menu; otherwise the
    /// current editor is used.
    /// </summary>
    private void commentCommand_Click(object sender, CommandEventArgs e)
    {
        ScriptEditor scriptEditor = sender as ScriptEditor;
        if (scriptEditor != null)
        {
            scriptEditor.ToggleComment();
        }
        else
        {
            this.CurrentEditor?.ToggleComment();
        }
    }

    /// <summary>
    /// Despite the handler name, this opens find and replace; -1 is passed as the index.
    /// </summary>
    private void copyCommand_Click(object sender, CommandEventArgs e)
    {
        this.ShowFindReplace(-1);
    }

    /// <summary>
    /// Toggles all folds in the current editor and updates the collapse command to match.
    /// </summary>
    private void helpCommand_Click(object sender, CommandEventArgs e)
    {
        bool flag = this.CurrentEditor == null;
        if (!flag)
        {
            this.CurrentEditor.Editor.FoldAll(FoldAction.Toggle);
            this.UpdateCollapseCommand(this.CurrentEditor.Editor);
        }
    }

    /// <summary>
    /// Switches to the single-panel layout: editorB's tabs move into editorA, B's panel is emptied
    /// and collapsed, and A's tabs are offset by the options toolbar width.
    /// </summary>
    private void commentCommand2_Click(object sender, CommandEventArgs e)
    {
        // The floating bar goes to the strip that owns the top-right corner in each layout:
        // editorA here and in the horizontal layout, editorB in the side-by-side layout.
        this.AttachFloatingBar(this.editorA);
        DraggableTab[] array = this.editorB.GetTabs().ToArray<DraggableTab>();
        bool flag = array.Any<DraggableTab>();
        if (flag)
        {
            this.editorA.AddTabs(array);
            this.editorB.Clear2();
        }
        this.pnlEditorB.Controls.Clear();
        // The three layout commands act as a radio group, so each handler clears the other two and
        // checks its own.
        this.horizontalLayoutCommand.Checked = false;
        this.twoPanelCommand.Checked = false;
        this.commentCommand2.Checked = true;
        this.UpdateLayoutIcon();
        this.splitViews.Panel2Collapsed = true;
        this.editorA.ScrollOffset = this.optionsToolbar.Width;
        this.splitMain.Invalidate(this.splitMain.SplitterRectangle);
    }

    private void twoPanelCommand_Click(object sender, CommandEventArgs e)
    {
        this.AttachFloatingBar(this.editorB);
        this.splitViews.Orientation = Orientation.Vertical;
        // Orientation.Vertical places the panels side by side, so the split sits at half the
        // width: 800 pixels wide puts it at 400.
        this.splitViews.SplitterDistance = this.splitViews.Width / 2;
        this.horizontalLayoutCommand.Checked = false;
        this.commentCommand2.Checked = false;
        this.twoPanelCommand.Checked = true;
        this.UpdateLayoutIcon();
        this.splitViews.Panel2Collapsed = false;
        this.editorA.ScrollOffset = 0;
        this.editorB.ScrollOffset = this.optionsToolbar.Width;
        this.splitMain.Invalidate(this.splitMain.SplitterRectangle);
    }

    private void horizontalLayoutCommand_Click(object sender, CommandEventArgs e)
    {
        this.AttachFloatingBar(this.editorA);
        this.splitViews.Orientation = Orientation.Horizontal;
        // Horizontal stacks the panels, so the split sits at half the height.
        this.splitViews.SplitterDistance = this.splitViews.Height / 2;
        this.commentCommand2.Checked = false;
        this.twoPanelCommand.Checked = false;
        this.horizontalLayoutCommand.Checked = true;
        this.UpdateLayoutIcon();
        this.splitViews.Panel2Collapsed = false;
        this.editorA.ScrollOffset = this.optionsToolbar.Width;
        this.editorB.ScrollOffset = 0;
        this.splitMain.Invalidate(this.splitMain.SplitterRectangle);
    }

    private void HandleFileOpen(object sender, FileEventArgs e)
    {
        this.OpenEditor(e.File);
    }

    private void HandleLineJump(object sender, LineEventArgs e)
    {
        // Opens or activates the file's editor and moves its caret to the reported line.
        this.OpenEditor(e.File).JumpTo(e.Line);
    }

    /// <summary>
    /// Reacts to a script changing on disk, possibly off the UI thread. Paths reset by an install
    /// skip the time check. Otherwise a change no more than 0.1 s newer than the cached write time
    /// is ignored; for example, a 0.05 s gap comes from the panel's own save.
    /// </summary>
    private void HandleFileChanged(object sender, FileEventArgs e)
    {
        FileChangeContext changeContext = new FileChangeContext();
        changeContext.Owner = this;
        IFileItem file = e.File;
        changeContext.Script = (file as ScriptFile);
        bool flag = changeContext.Script != null;
        if (flag)
        {
            FileChangeWatcher watcher = new FileChangeWatcher();
            watcher.Context = changeContext;
            bool flag2 = this.lineNumbersByName != null && this.lineNumbersByName.ContainsKey(watcher.Context.Script.FilePath);
            if (!flag2)
            {
                TimeSpan timeSpan = watcher.Context.Script.LastModified - watcher.Context.Script.GetCachedWriteTime();
                bool flag3 = timeSpan.TotalSeconds <= 0.1;
                if (flag3)
                {
                    return;
                }
            }
            // TryGetEditor writes straight into the watcher's Editor field. An editor without a
            // window handle cannot Invoke, so the explorer tree is refreshed instead.
            bool flag4 = this.TryGetEditor(watcher.Context.Script, out watcher.Editor) && watcher.Editor.IsHandleCreated;
            if (flag4)
            {
                // Invoke blocks until the refresh prompt has run on the editor's thread.
                watcher.Editor.Invoke(new Action(watcher.ConfirmRefresh));
            }
            else
            {
                this.codeExplorer.Invoke(new Action(watcher.Context.RefreshFileTree));
            }
        }
    }

    public bool HasEditor(IFileItem fileItem)
    {
        return this.editorsByFile.ContainsKey(fileItem);
    }

    /// <summary>
    /// Looks up by key first and then by FilePath. This finds an editor opened through a different
    /// IFileItem instance for the same file, at the cost of a linear scan. A null item returns
    /// false with a null editor.
    /// </summary>
    internal bool TryGetEditor(IFileItem fileItem, out ScriptEditor scriptEditor)
    {
        scriptEditor = null;
        bool flag = fileItem == null;
        bool result;
        if (flag)
        {
            result = false;
        }
        else
        {
            bool flag2 = this.editorsByFile.TryGetValue(fileItem, out scriptEditor);
            if (flag2)
            {
                result = true;
            }
            else
            {
                foreach (KeyValuePair<IFileItem, ScriptEditor> pair in this.editorsByFile)
                {
                    if (pair.Key.FilePath == fileItem.FilePath)
                    {
                        scriptEditor = pair.Value;
                        break;
                    }
                }
                result = scriptEditor != null;
            }
        }
        return result;
    }

    /// <summary>
    /// A null tab means the strip has emptied, so its panel is cleared. Otherwise the tab's content
    /// is shown in the panel paired with the strip, editorB with pnlEditorB and any other strip
    /// with pnlEditorA.
    /// </summary>
    private void HandleEditorActivated(TabStrip tabStrip, DragEventArgs2 e)
    {
        if (e.tab == null)
        {
            this.ClearEditorPanel(tabStrip);
            return;
        }
        if (tabStrip.Equals(this.editorB))
        {
            this.pnlEditorB.ShowControl(e.tab.content);
        }
        else
        {
            this.pnlEditorA.ShowControl(e.tab.content);
        }
        ScriptEditor scriptEditor = e.tab.content as ScriptEditor;
        if (scriptEditor != null)
        {
            ScriptEditor.SetCurrentTab(scriptEditor);
        }
        // Invalidating the splitter rectangle repaints the divider after the panel content
        // changes.
        this.splitMain.Invalidate(this.splitMain.SplitterRectangle);
    }

    /// <summary>
    /// Asks about unsaved changes: Cancel marks the event handled and keeps the editor, Yes saves,
    /// and No discards. Otherwise the editor is dropped from the map and disposed.
    /// </summary>
    private void HandleEditorClosing(TabStrip tabStrip, DockEventArgs e)
    {
        ScriptEditor scriptEditor = e.GetTab().content as ScriptEditor;
        if (scriptEditor != null)
        {
            if (scriptEditor.HasChanged)
            {
                DlgResult dlgResult = FormMessage.ShowTextWithKindCaption(Localizer2.GetLocalizedString("8071") + Environment.NewLine + Environment.NewLine + scriptEditor.File.Name, this.Text, MessageButtons.YesNoCancel, MessageBoxIcon.Question);
                if (dlgResult == DlgResult.Cancel)
                {
                    e.SetHandled(true);
                    return;
                }
                if (dlgResult == DlgResult.Yes)
                {
                    this.SaveScriptEditor(scriptEditor);
                }
            }
            this.editorsByFile.Remove(scriptEditor.File);
            scriptEditor.Dispose();
        }
        // A count of one means the closing tab is the last one, so the panel is emptied.
        if (tabStrip.TabCount == 1)
        {
            this.ClearEditorPanel(tabStrip);
        }
    }

    /// <summary>
    /// A strip that is neither editor strip only triggers the splitter repaint.
    /// </summary>
    private void ClearEditorPanel(TabStrip tabStrip)
    {
        if (tabStrip.Equals(this.editorB))
        {
            this.pnlEditorB.Controls.Clear();
        }
        else if (tabStrip.Equals(this.editorA))
        {
            this.pnlEditorA.Controls.Clear();
        }
        this.splitMain.Invalidate(this.splitMain.SplitterRectangle);
    }

    /// <summary>
    /// Called by the debugger at a break. Invoke waits for the UI thread to show the line, and any
    /// failure, such as a missing window handle, is ignored.
    /// </summary>
    private void ShowLineStatus(string filePath, int line)
    {
        DebugBreakContext context = new DebugBreakContext();
        context.Owner = this;
        context.LineIndex = line;
        context.FilePath = filePath;
        try
        {
            this.Invoke(new Action(context.ShowBreakpoint));
        }
        catch
        {
        }
    }

    private void OpenFileByName(string name)
    {
        IFileItem fileByName = this.codeExplorer.GetFileByName(name);
        bool flag = fileByName != null;
        if (flag)
        {
            this.OpenEditor(fileByName);
        }
    }

    /// <summary>
    /// Unlike ShowLineStatus, this posts with BeginInvoke and does not wait for the error to be
    /// displayed.
    /// </summary>
    private void PostStatusMessage(string filePath, int line, string message)
    {
        ExecutionErrorContext context = new ExecutionErrorContext();
        context.Owner = this;
        context.FilePath = filePath;
        context.LineIndex = line;
        context.ErrorMessage = message;
        try
        {
            this.BeginInvoke(new Action(context.ShowRunError));
        }
        catch
        {
        }
    }

    /// <summary>
    /// Reports a line as broken only when an open editor for the path says so. With no editor, or
    /// on any exception, it reports false.
    /// </summary>
    private void IsLineBroken(string filePath, int line, out bool isBroken)
    {
        try
        {
            ScriptEditor scriptEditor = this.GetEditorByPath(filePath);
            if (scriptEditor != null)
            {
                isBroken = scriptEditor.IsBroken(line);
            }
            else
            {
                isBroken = false;
            }
        }
        catch
        {
            isBroken = false;
        }
    }

    /// <summary>
    /// The last editor found is cached in activeScriptEditor, so repeated queries for the same path
    /// during a debug run skip the explorer lookup. Files not open in an editor return null.
    /// </summary>
    internal ScriptEditor GetEditorByPath(string filePath)
    {
        if (this.activeScriptEditor != null && filePath == this.activeScriptEditor.File?.FilePath)
        {
            return this.activeScriptEditor;
        }
        ScriptFile scriptFile = this.codeExplorer.GetFileByPath(filePath);
        if (scriptFile != null)
        {
            return this.GetEditorForFile(scriptFile);
        }
        return null;
    }

    private ScriptEditor GetEditorForFile(ScriptFile scriptFile)
    {
        ScriptEditor scriptEditor;
        if (this.TryGetEditor(scriptFile, out scriptEditor))
        {
            this.activeScriptEditor = scriptEditor;
            return scriptEditor;
        }
        return null;
    }

    /// <summary>
    /// Posts StopExecution to the UI thread; a failed post is ignored.
    /// </summary>
    private void ResetDebugState()
    {
        try
        {
            this.BeginInvoke(new Action(this.StopExecution));
        }
        catch
        {
        }
    }

    /// <summary>
    /// Brings the main form up to date after a script may have changed it. It refreshes attributes
    /// and galleries, unlocks and refreshes tgis_ViewerWnd_0 if it is locked, and reconnects a
    /// changed active project and its layer states. Nothing is done without a main form.
    /// </summary>
    internal static void SaveWorkspace()
    {
        FormMain formMain = AppContext.MainForm;
        if (formMain != null)
        {
            formMain.RefreshAttributesAsync();
            formMain.ProjectCtrl.RefreshGallery();
            formMain.layerCtrl.gclass283_0.RefreshGallery();
            if (formMain.tgis_ViewerWnd_0.IsLocked)
            {
                formMain.tgis_ViewerWnd_0.Unlock();
                formMain.RefreshViewer();
            }
            if (formMain.GetActiveProject() != null && formMain.GetActiveProject().HasChanged)
            {
                formMain.GetActiveProject().ConnectNetwork();
                formMain.RefreshAllLayerStates();
            }
        }
    }

    private void OnWatchAdded(object sender, string expression)
    {
        try
        {
            // The watch panel is shown first if it is collapsed, so a new expression is visible
            // right away.
            if (this.splitWatch.Panel2Collapsed)
            {
                this.ShowWatch();
            }
            this.scriptWatch.Add(expression);
        }
        catch (Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
        }
    }

    private void SetPositionStatus(string text)
    {
        ((StatusBarPanel)this.staPosition).Alignment = HorizontalAlignment.Left;
        this.staPosition.Text = text;
        ((StatusBarPanel)this.staPosition).Alignment = HorizontalAlignment.Right;
        // The text is copied to the main form's status only when this panel is hosted directly in
        // it and the execution context reports IsQuitting.
        if (this.TopLevelControl == this.mainForm && this.ExecContext.IsQuitting)
        {
            this.mainForm.SetProgressStatus(text, NUIManager.Palette.Control);
        }
    }

    private void SetRunStatus(string text, Color color)
    {
        this.staRunStatus.Text = text;
        this.staRunStatus.BackColor = color;
        // Like the position text, the run status is mirrored to the main form only when the panel
        // is docked directly in it.
        if (this.TopLevelControl == this.mainForm)
        {
            this.mainForm.SetProgressStatus(text, color);
        }
    }

    /// <summary>
    /// Each editor gets its own context object that holds the panel and that editor, so the handler
    /// knows which editor raised the event.
    /// </summary>
    private EventHandler<UpdateUIEventArgs> CreateUpdateUIHandler(ScriptEditor scriptEditor)
    {
        return new FormScripts.EditorUpdateUIContext
        {
            Owner = this,
            Editor = scriptEditor
        }.UpdateEditorUI;
    }

    /// <summary>
    /// Any edit enables Save and Save All again, which undoes the disabling done by
    /// saveAllCommand_Click.
    /// </summary>
    private void EnableEditCommands(object sender, EventArgs e)
    {
        this.saveCommand.Enabled = true;
        this.saveAllCommand.Enabled = true;
    }

    /// <summary>
    /// Binds the dwell tip handler to a specific Scintilla control in the same way as the update
    /// handler.
    /// </summary>
    private EventHandler<DwellEventArgs> CreateDwellHandler(Scintilla scintilla)
    {
        return new FormScripts.DwellContext
        {
            Owner = this,
            Editor = scintilla
        }.ShowDwellTip;
    }

    private EventHandler<DwellEventArgs> CreateDwellTipHandler(Scintilla scintilla)
    {
        return new FormScripts.DwellTipCancelContext
        {
            Owner = this,
            Editor = scintilla
        }.CancelDwellTip;
    }

    /// <summary>
    /// A null or empty list does nothing; otherwise the tabs are added to editorA and it is
    /// repainted.
    /// </summary>
    public void AddTabs(List<DraggableTab> tabs)
    {
        if (tabs != null && tabs.Any<DraggableTab>())
        {
            this.editorA.AddTabs(tabs.ToArray());
            this.editorA.Refresh();
        }
    }

    public void RemoveTabs(List<DraggableTab> tabs)
    {
    }

    public void ClearTabs()
    {
    }

    /// <summary>
    /// Passes the strips and tab to FormMain.PositionChainedWindows once for each editor strip,
    /// with true for editorA and false for editorB.
    /// </summary>
    public void AddPanelItems(List<TabStrip> tabStrips, DraggableTab tab)
    {
        FormMain.PositionChainedWindows(tabStrips, tab, this.editorA, true);
        FormMain.PositionChainedWindows(tabStrips, tab, this.editorB, false);
    }
}
