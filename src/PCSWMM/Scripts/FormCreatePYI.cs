/*
 * Shows a dialog that collects script names, data file names, an output path and a checkbox,
 * writes them into a TPyProject and calls CreatePyi on it. On Load, GetProject picks the project:
 * either the Project set by the caller or a temporary one cached per editor file name.
 * loadSettings then fills the two lists from it, and loadScripts builds a CodeExplorer picker for
 * scripts. The Add, Remove and Clear commands act on whichever list belongs to the selected tab.
 * saveSettings copies the dialog state back on Create and again on FormClosing. The static
 * checkbox flag and project cache outlive each dialog instance.
 */
using Nevron.UI.WinForm.Controls;
using PCSWMM.Utility;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace PCSWMM.Scripts
{
    public class FormCreatePYI: HelpAwareForm
    {
        /// <summary>
        /// Remembers the checkbox state across dialog instances; it is restored only when the
        /// project has at least one py file.
        /// </summary>
        static bool _createPYB;
        /// <summary>
        /// Cache of temporary projects keyed by editor file name, ignoring case, so reopening the
        /// dialog for the same file reuses its earlier lists and paths; created lazily by
        /// GetProject.
        /// </summary>
        static Dictionary<string, TPyProject> projects;

        /// <summary>
        /// When set before the dialog loads, the dialog edits this project directly, hides the
        /// script toolbar, and saveSettings leaves its file lists untouched.
        /// </summary>
        internal TPyProject Project { get; set; }
        /// <summary>
        /// The project actually edited: either Project or a cached temporary one, resolved on Load.
        /// </summary>
        TPyProject pyProject;
        ScriptEditor editor;
        internal const string Requirements_txt = "requirements.txt";
        CodeExplorer codeExplorer;
        string tipAdd;
        string tipRemove;
        string tipClear;
        /// <summary>
        /// Excluded from the script list by getExistingItems and used as the default output name in
        /// btnBrowse_Click.
        /// </summary>
        string startupFilename;

        public FormCreatePYI(Form parent, ScriptEditor editor)
        {
            HelpTopic = 254;

            Owner = parent;
            this.editor = editor;

            InitializeComponent();

            setText();

            AppHelpers.ConfigureDialog(this, btnCreate, btnCancel, FormMain.ApplyDialogSettings);

            attachEventHandlers();
        }

        protected override void setText()
        {
            Text = lblTitle.Text = StringTable.GetLocalizedString("10594");
            lblNote.Text = StringTable.GetLocalizedString("10603");

            ntpScripts.Text = StringTable.GetLocalizedString("10248");
            ntpData.Text = StringTable.GetLocalizedString("10604");

            // Tab pages are cleared and re-added so that Scripts is always first and selected.
            ntc.TabPages.Clear();
            ntc.TabPages.AddRange(
                new NTabPage[] 
                { 
                    ntpScripts, 
                    ntpData 
                });

            ntc.SelectedTab = ntpScripts;

           // These are later used as format strings by setTooltips, with the selected tab's
           // lowercased text as the argument.
           tipAdd =     $"<b>{StringTable.GetLocalizedString("37")}</b><br/><br/>"+    StringTable.GetLocalizedString("10605");
           tipRemove =  $"<b>{StringTable.GetLocalizedString("244")}</b><br/><br/>"+   StringTable.GetLocalizedString("10606");
           tipClear   = $"<b>{StringTable.GetLocalizedString("243")}</b><br/><br/>"+   StringTable.GetLocalizedString("10607");

            lblOutput.Text = StringTable.GetLocalizedString("9933") + AppConstants.ColonSeparator();
            btnBrowse.Properties.TooltipText = $"<b>{StringTable.GetLocalizedString("890")}</b><br/><br/>" + StringTable.GetLocalizedString("10608");
            btnCreate.Text = StringTable.GetLocalizedString("598");
            btnCancel.Text = StringTable.GetLocalizedString("32");
            chkPyb.Text = StringTable.GetLocalizedString("10764");

            AppHelpers.ResizeCheckAndRadioButtons(this);

            // Must run after the tip fields above are assigned, because it formats them.
            setTooltips();
        }

        private void setTooltips()
        {
            // If no tab is selected, tip is null and string.Format inserts an empty string for it.
            var tip = ntc.SelectedTab?.Text.ToLower();
            btnAdd.Properties.TooltipText = string.Format(tipAdd, tip);
            btnRemove.Properties.TooltipText = string.Format(tipRemove, tip);
            btnClear.Properties.TooltipText =  string.Format(tipClear, tip);
        }

        private void formCreatePYI_Load(object sender, EventArgs e)
        {
            // Without a caller-supplied project, the editor's file name is the startup name;
            // otherwise the name comes from the project's startup path with its extension removed.
            if (Project == null)
            {
                startupFilename = editor.File.Name;
            }
            else
            {
                barSource.Visible = false;
                startupFilename = System.IO.Path.GetFileNameWithoutExtension(Project.StartupFilepath);
            }

            lblStartup.Text = StringTable.GetLocalizedString("10609") + AppConstants.ColonSeparator() + startupFilename;

            NUIManager.ApplyPalette(this);

            this.BackColor = NUIManager.Palette.Control;

            lstScripts.SelectionMode = SelectionMode.MultiExtended;
            lstData.SelectionMode = SelectionMode.MultiExtended;

            // Must precede loadSettings, which reads pyProject and returns early when it is null.
            pyProject = GetProject(Project, editor);

            loadSettings();

            // Stays disabled until the CodeExplorer callback in loadScripts reports at least one
            // file.
            btnAdd.Enabled = false;

            loadScripts();
        }

        private void loadSettings()
        {
            if (pyProject == null)
                return;

            // The checkbox can only be used when there are py files; otherwise it is disabled and
            // keeps its unrestored state.
            if (pyProject.PyFiles.Count > 0)
            {
                chkPyb.Checked = _createPYB;

                foreach (var name in pyProject.PyFiles.Keys)
                {
                    lstScripts.Items.Add(name);
                }
            }
            else
            {
                chkPyb.Enabled = false;
            }

            if (pyProject.OtherFileNames.Count > 0)
            {
                lstData.Items.AddRange(pyProject.OtherFileNames.ToArray());
            }
            txtPath.Text = pyProject.PyiFilepath;
        }

        private void saveSettings()
        {
            // Stored before the null check, so the flag is remembered even when there is no
            // project.
            _createPYB = chkPyb.Checked;

            if (pyProject == null)
                return;

            // Lists are rebuilt only for temporary projects. Each script name gains ".py" if
            // missing, so "utils" becomes key "utils.py" with a ScriptFile under
            // ScriptBase.ScriptFolder. "a" and "a.py" collapse to one entry because of the
            // ContainsKey check.
            if (Project == null)
            {
                pyProject.PyFiles.Clear();
                for (int i = 0; i < lstScripts.Items.Count; i++)
                {
                    string filename = lstScripts.Items[i].Text;
                    if (!filename.EndsWith(".py"))
                        filename += ".py";
                    if (!pyProject.PyFiles.ContainsKey( filename))
                    {
                        pyProject.PyFiles.Add( filename, new ScriptFile(System.IO.Path.Combine(ScriptBase.ScriptFolder,  filename), null));
                    }
                }

                pyProject.OtherFileNames.Clear();
                for (int i = 0; i < lstData.Items.Count; i++)
                {
                    pyProject.OtherFileNames.Add(lstData.Items[i].Text);
                }
            }

            pyProject.PyiFilepath = txtPath.Text;
            pyProject.CreatePyb = chkPyb.Checked;
        }

        /// <summary>
        /// Ensures the cache exists before getTempProject, which reads it without a null check. A
        /// caller-supplied project is returned as is.
        /// </summary>
        static internal TPyProject GetProject(TPyProject Project, ScriptEditor editor)
        {
            if (projects == null)
                projects = new Dictionary<string, TPyProject>(StringComparer.OrdinalIgnoreCase);

            if (Project != null)
                return Project;

            return getTempProject(editor);
        }

        /// <summary>
        /// Returns null without an editor. Otherwise it returns the cached or newly created project
        /// and refreshes its interpreter fields from the editor on every call.
        /// </summary>
        static internal TPyProject getTempProject(ScriptEditor editor)
        {
            if (editor == null)
                return null;

            var fName = editor.File.Name;
            TPyProject pyProject;
            if (projects.ContainsKey(fName))
            {
                projects.TryGetValue(fName, out pyProject);
            }
            else
            {
                pyProject = new TPyProject(editor.File.FilePath);
                projects.Add(fName, pyProject);
            }

            // Cleared first so values from an earlier call do not survive when the editor's
            // interpreter changed or is no longer defined.
            pyProject.CPythonVersion = null;

            pyProject.VEName = null;
            pyProject.PythonInterpreter = null;

            if (editor.IsInterpreterDefined(out var py))
            {
                pyProject.PythonInterpreter = py;
            }

            // py is checked on its own, so its version and name are still copied when
            // IsInterpreterDefined returns false but still outputs an interpreter.
            if (py != null)
            {
                if (py.IsPythonNet)
                {
                    pyProject.CPythonVersion = py.Version;
                }
                if(py.IsVirtual)
                {
                    pyProject.VEName = py.Name;
                }
            }
            return pyProject;
        }

        /// <summary>
        /// Builds the script picker once per Load. The file list fills asynchronously, and the
        /// UpdateFileCount callback toggles btnAdd as files arrive.
        /// </summary>
        private void loadScripts()
        {
            codeExplorer = new CodeExplorer()
            {
                Size = AppHelpers.ScaleDimensions(288, 588),
                UpdateFileCount = () =>
                {
                    btnAdd.Enabled = codeExplorer.FileCount > 0;
                }
            };

            codeExplorer.PopulateListAsync();

            NButton btnAddScript = new NButton() { Text = StringTable.GetLocalizedString("37"), Palette = this.btnCreate.Palette };
            btnAddScript.Size = btnCreate.Size;
            // Places an Add button inside the explorer's top-right corner, 9 pixels in from its
            // right edge, sized like the Create button.
            btnAddScript.Location = new Point(codeExplorer.Width - 9 - btnAddScript.Width, 3);
            codeExplorer.Controls.Add(btnAddScript);
            btnAddScript.BringToFront();
            btnAddScript.Click += btnAddScript_Click;
        }


        protected override void attachEventHandlers()
        {
            this.Load += formCreatePYI_Load;

            // Settings are saved on every close, including Cancel, so edits stay in the cached
            // temporary project. After Create, this runs a second time.
            this.FormClosing += (object sender, FormClosingEventArgs e) =>
            {
                saveSettings();
            };

            // Only selection in the script list toggles the Remove command.
            this.lstScripts.SelectedIndexChanged += lstSources_SelectedIndexChanged;

            this.btnBrowse.Click += btnBrowse_Click;
            this.btnAdd.Click += btnAdd_Click;
            this.btnRemove.Click += btnRemove_Click;
            this.btnClear.Click += btnClear_Click;
            this.ntc.SelectedTabChanged +=  (object sender, EventArgs e) =>
            {
                setTooltips();
            };

            this.btnCreate.Click += btnCreate_Click;
        }


        /// <summary>
        /// An empty output path aborts with a message and focuses the path box. A project without a
        /// startup path needs a Yes answer. Settings are saved before CreatePyi so the project
        /// holds the current lists. Any exception shows an error dialog and keeps the form open.
        /// </summary>
        private void btnCreate_Click(object sender, EventArgs e)
        {
            try
            {
                if (string.IsNullOrEmpty(txtPath.Text))
                {
                    FormMessage.ShowTextWithIcon(AppHelpers.FormatTitle(lblOutput.Text), MessageBoxIcon.Hand);
                    txtPath.Focus();
                    return;
                }

                if(pyProject != null && string.IsNullOrEmpty(pyProject.StartupFilepath))
                {
                    if (FormMessage.ShowTextWithKindAndIcon(StringTable.GetLocalizedString("10610") + "\r\n\r\n" + StringTable.GetLocalizedString("10611"), MessageButtons.YesNo, MessageBoxIcon.Question) != DlgResult.Yes)
                        return;
                }

                saveSettings();
                pyProject?.CreatePyi();

                Close();
            }
            catch (Exception ex)
            {
                AppHelpers.ShowErrorDialog(ex, null);
            }
        }


        private void btnAdd_Click(object sender, CommandEventArgs e)
        {
            try
            {
                // On the Scripts tab, the shared CodeExplorer is shown in a popup anchored to the
                // script toolbar at the Add command's left edge. On the Data tab, a file dialog is
                // used.
                if (ntc.SelectedTab == ntpScripts)
                {
                    var popup = AppContext.MainForm.CreatePopup(this);
                    popup.PlacementTarget = barSource;
                    popup.PlacementInfo.Offset = new Nevron.GraphicsCore.NPoint(btnAdd.VisualState.Bounds.Left, -2);
                    popup.HostedControl = codeExplorer;
                    popup.Size = new Nevron.GraphicsCore.NSize(codeExplorer.Size);

                    popup.Display();
                    MyPopup.lastClickTime = DateTime.Now;
                    popup.Dispose();
                }
                else
                {
                    addFiles();
                }
            }
            catch (Exception ex)
            {
				AppHelpers.ShowErrorDialog(ex, null);
			}
        }

        private void btnAddScript_Click(object sender, EventArgs e)
        {
            try
            {
                addScripts();
            }
            catch (Exception ex)
            {
				AppHelpers.ShowErrorDialog(ex, null);
			}
        }

        private void addFiles()
        {
            var lst = getList(out string filter);

            // The final true argument asks for a multi-file selection; the chosen files are merged
            // into the list without duplicates.
            if (FileDialogs.OpenFileDialog(ntc.SelectedTab.Text, null, filter, null, this, out string directory, true ))
            {
                addItems(lst, FileDialogs.OpenFileDialogResults());
            }
        }

        /// <summary>
        /// The selected tab decides which list the commands act on; anything other than the Data
        /// tab maps to the script list. The filter is empty in both cases.
        /// </summary>
        ThemedListBox getList(out string filter)
        {
            if (ntc.SelectedTab == ntpData)
            {
                filter = string.Empty;
                return lstData;
            }

            filter = string.Empty;
            return lstScripts;
        }
        /// <summary>
        /// Adds the explorer's selected entry to the script list. A non-file node is walked up to
        /// its root. A file root adds its text. A project root adds each py file as folder name
        /// plus file name without extension, so C:\x\Proj with main.py gives "Proj\main". Other
        /// roots add nothing.
        /// </summary>
        private void addScripts()
        {
            List<string> files = new List<string>();
            var node = this.codeExplorer.SelectedFile;
            if (node == null)
                return;

            //If not the parent node or file node, get the parent file node
            if (!(node is FileNode))
            {
                while (node.Level > 0)
                {
                    node = node.Parent;
                }
            }

            //Single file
            if (node is FileNode)
            {
                files.Add(node.Text);
            }
            else if (node is ProjectNode)
            {
                var projectNode = node as ProjectNode;
                var projectFolder = System.IO.Path.GetFileName(projectNode.Project.ProjectFolder) + "\\";

                foreach (var item in projectNode.Project.PyFiles)
                {
                    files.Add(projectFolder + System.IO.Path.GetFileNameWithoutExtension(item.Key));
                }
            }
          
            addItems(lstScripts, files.ToArray());
        }

        /// <summary>
        /// Null or empty input does nothing. Empty names and names already listed, including the
        /// startup file for the script list, are skipped.
        /// </summary>
        void addItems(ThemedListBox lstScripts, string[] files)
        {
            if (files == null || files.Length == 0)
                return;

            var existing = getExistingItems(lstScripts);

            for (int i = 0; i < files.Length; i++)
            {
                if (!string.IsNullOrEmpty(files[i]) && !existing.ContainsKey(files[i]))
                {
                    lstScripts.Items.Add(files[i]);
                }
            }
        }

        /// <summary>
        /// Maps each item's text to the index of its first occurrence; only the keys are used by
        /// addItems.
        /// </summary>
        Dictionary<string, int> getExistingItems(ThemedListBox lstScripts)
        {
            Dictionary<string, int> existing = new Dictionary<string, int>();
            for (int i = 0; i < lstScripts.Items.Count; i++)
            {
                var item = lstScripts.Items[i].Text;
                if (!existing.ContainsKey(item))
                    existing.Add(item, i);
            }

            //Always exclude self
            if (lstScripts == this.lstScripts)
            {
                // Reserving the startup name stops a script from being added to its own list.
                var item = startupFilename;
                if (!existing.ContainsKey(item))
                    existing.Add(item, 8);
            }
           
            return existing;
        }

        private void btnRemove_Click(object sender, CommandEventArgs e)
        {
            var lst = getList(out string filter);
            lst?.RemoveSelectedItems();
        }

        private void btnClear_Click(object sender, CommandEventArgs e)
        {
            var lst =  getList(out string filter);
            lst.Items.Clear();
        }

        private void btnBrowse_Click(object sender, CommandEventArgs e)
        {
            // The suggested file name is the startup name plus ".pyi"; the chosen path is written
            // into txtPath.
            var fDilog = StringTable.GetLocalizedString("10612");

            FileDialogs.SaveFileDialog(lblOutput.Text,
                txtPath, fDilog, null, startupFilename + ".pyi", this, out string fDlgPath);
        }

        private void lstSources_SelectedIndexChanged(object sender, EventArgs e)
        {
            btnRemove.Enabled = lstScripts.SelectedItems.Count > 0;
        }

        protected override void Dispose(bool disposing)
        {
            // components is released only when disposing managed resources and only if it was
            // created.
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer layout. The texts set here are replaced by setText, and the tab pages are
        /// re-added there.
        /// </summary>
        private void InitializeComponent()
        {
            this.btnCancel = new NButton();
            this.btnCreate = new NButton();
            this.barOutput = new StyledToolbar();
            this.btnBrowse = new NCommand();
            this.txtPath = new CaptionTextBox();
            this.lblOutput = new Label();
            this.lblTitle = new Label();
            this.lblNote = new Label();
            this.lstScripts = new ThemedListBox();
            this.barSource = new StyledToolbar();
            this.btnAdd = new NCommand();
            this.btnRemove = new NCommand();
            this.btnClear = new NCommand();
            this.ntc = new Control4();
            this.ntpScripts = new NTabPage();
            this.ntpData = new NTabPage();
            this.lstData = new ThemedListBox();
            this.lblStartup = new Label();
            this.chkPyb = new NCheckBox();
            this.ntc.SuspendLayout();
            this.ntpScripts.SuspendLayout();
            this.ntpData.SuspendLayout();
            this.SuspendLayout();
            // 
            // btnCancel
            // 
            this.btnCancel.DialogResult = DialogResult.Cancel;
            this.btnCancel.Location = new Point(378, 390);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new Size(75, 23);
            this.btnCancel.TabIndex = 18;
            this.btnCancel.Text = "&Cancel";
            // 
            // btnCreate
            // 
            this.btnCreate.Location = new Point(297, 390);
            this.btnCreate.Name = "btnCreate";
            this.btnCreate.Size = new Size(75, 23);
            this.btnCreate.TabIndex = 17;
            this.btnCreate.Text = "Create";
            // 
            // barOutput
            // 
            this.barOutput.BackgroundType = BackgroundType.Transparent;
            this.barOutput.Commands.AddRange(new NCommand[] { this.btnBrowse });
            this.barOutput.HasGripper = false;
            this.barOutput.Location = new Point(411, 352);
            this.barOutput.Name = "barOutput";
            this.barOutput.Size = new Size(26, 26);
            this.barOutput.Tag = "";
            // 
            // btnBrowse
            // 
            this.btnBrowse.Properties.ImageInfo.Image = PCSWMM.Properties.Resources._16_openProject;
            // 
            // txtPath
            // 
            this.txtPath.Caption = null;
            this.txtPath.SetPasteFilterEnabled(false);
            this.txtPath.Location = new Point(28, 355);
            this.txtPath.Name = "txtPath";
            this.txtPath.Size = new Size(377, 19);
            this.txtPath.TabIndex = 8;
            // 
            // lblOutput
            // 
            this.lblOutput.AutoSize = true;
            this.lblOutput.Location = new Point(25, 339);
            this.lblOutput.Name = "lblOutput";
            this.lblOutput.Size = new Size(49, 13);
            this.lblOutput.TabIndex = 77;
            this.lblOutput.Text = "Save as:";
            // 
            // lblTitle
            // 
            this.lblTitle.AutoSize = true;
            this.lblTitle.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
            this.lblTitle.Location = new Point(25, 19);
            this.lblTitle.Name = "lblTitle";
            this.lblTitle.Size = new Size(85, 13);
            this.lblTitle.TabIndex = 80;
            this.lblTitle.Text = "Create pyi file";
            // 
            // lblNote
            // 
            this.lblNote.Location = new Point(25, 39);
            this.lblNote.Name = "lblNote";
            this.lblNote.Size = new Size(412, 30);
            this.lblNote.TabIndex = 79;
            // 
            // lstScripts
            // 
            this.lstScripts.CheckBoxDataMember = "";
            this.lstScripts.Dock = DockStyle.Fill;
            this.lstScripts.IntegralHeight = false;
            this.lstScripts.Location = new Point(0, 0);
            this.lstScripts.Name = "lstScripts";
            this.lstScripts.Size = new Size(401, 168);
            this.lstScripts.TabIndex = 78;
            // 
            // barSource
            // 
            this.barSource.BackgroundType = BackgroundType.Transparent;
            this.barSource.Commands.AddRange(new NCommand[] { this.btnAdd, this.btnRemove, this.btnClear });
            this.barSource.HasGripper = false;
            this.barSource.Location = new Point(367, 95);
            this.barSource.Name = "barSource";
            this.barSource.Size = new Size(70, 26);
            this.barSource.Tag = "";
            // 
            // btnAdd
            // 
            this.btnAdd.Properties.ImageInfo.Image = PCSWMM.Properties.Resources._16_addShape;
            // 
            // btnRemove
            // 
            this.btnRemove.Properties.ImageInfo.Image = PCSWMM.Properties.Resources._16_remove;
            // 
            // btnClear
            // 
            this.btnClear.Properties.ImageInfo.Image = PCSWMM.Properties.Resources._16_deleteShape;
            // 
            // ntc
            // 
            this.ntc.CloseTabOnMiddleClick = false;
            this.ntc.Controls.Add(this.ntpScripts);
            this.ntc.Controls.Add(this.ntpData);
            this.ntc.HasArrows = false;
            this.ntc.Location = new Point(28, 99);
            this.ntc.Name = "ntc";
            this.ntc.Padding = new Padding(4, 29, 4, 4);
            this.ntc.Selectable = true;
            this.ntc.SelectedIndex = 0;
            this.ntc.ShowFocusRect = false;
            this.ntc.Size = new Size(409, 201);
            this.ntc.TabCurveWidth = 0;
            this.ntc.TabFitMode = TabFitMode.None;
            this.ntc.TabIndex = 3;
            // 
            // ntpScripts
            // 
            this.ntpScripts.Controls.Add(this.lstScripts);
            this.ntpScripts.Location = new Point(4, 29);
            this.ntpScripts.Name = "ntpScripts";
            this.ntpScripts.Size = new Size(401, 168);
            this.ntpScripts.TabIndex = 1;
            this.ntpScripts.Text = "Scripts";
            // 
            // ntpData
            // 
            this.ntpData.Controls.Add(this.lstData);
            this.ntpData.Location = new Point(4, 29);
            this.ntpData.Name = "ntpData";
            this.ntpData.Size = new Size(401, 168);
            this.ntpData.TabIndex = 2;
            this.ntpData.Text = "Data";
            // 
            // lstData
            // 
            this.lstData.CheckBoxDataMember = "";
            this.lstData.Dock = DockStyle.Fill;
            this.lstData.IntegralHeight = false;
            this.lstData.Location = new Point(0, 0);
            this.lstData.Name = "lstData";
            this.lstData.Size = new Size(401, 168);
            this.lstData.TabIndex = 79;
            // 
            // lblStartup
            // 
            this.lblStartup.AutoSize = true;
            this.lblStartup.Location = new Point(25, 75);
            this.lblStartup.Name = "lblStartup";
            this.lblStartup.Size = new Size(49, 13);
            this.lblStartup.TabIndex = 84;
            this.lblStartup.Text = "Save as:";
            // 
            // chkPyb
            // 
            this.chkPyb.ButtonProperties.BorderOffset = 2;
            this.chkPyb.Location = new Point(28, 311);
            this.chkPyb.Name = "chkPyb";
            this.chkPyb.Size = new Size(274, 17);
            this.chkPyb.TabIndex = 5;
            this.chkPyb.Text = "Selected points only";
            // 
            // FormCreatePYI
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(465, 425);
            this.Controls.Add(this.chkPyb);
            this.Controls.Add(this.lblStartup);
            this.Controls.Add(this.barSource);
            this.Controls.Add(this.lblTitle);
            this.Controls.Add(this.lblNote);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnCreate);
            this.Controls.Add(this.barOutput);
            this.Controls.Add(this.txtPath);
            this.Controls.Add(this.lblOutput);
            this.Controls.Add(this.ntc);
            this.Name = "FormCreatePYI";
            this.Text = "FormCreatePYI";
            this.ntc.ResumeLayout(false);
            this.ntpScripts.ResumeLayout(false);
            this.ntpData.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private IContainer components;
        private NButton btnCancel;
        private NButton btnCreate;
        private StyledToolbar barOutput;
        private NCommand btnBrowse;
        private CaptionTextBox txtPath;
        private Label lblOutput;
        private Label lblTitle;
        private Label lblNote;
        private ThemedListBox lstScripts;
        private StyledToolbar barSource;
        private NCommand btnAdd;
        private NCommand btnRemove;
        private NCommand btnClear;
        private Control4 ntc;
        private NTabPage ntpScripts;
        private NTabPage ntpData;
        private ThemedListBox lstData;
        private Label lblStartup;
        private NCheckBox chkPyb;
    }
}
