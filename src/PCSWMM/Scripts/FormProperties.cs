/*
 * Shows and edits a script's name, description, tags and Python interpreter, all kept as metadata
 * lines inside the script held by a ScriptEditor. When the form is shown, loadSettings parses the
 * editor's current lines and fills the controls, then each editable control's Tag is reset to
 * false; afterwards any text or selection change sets that Tag to true. On OK, saveSettings writes
 * back only the fields whose Tag is true, so untouched values stay as they are in the script.
 * Cancel closes without writing anything.
 */
using Nevron.UI.WinForm.Controls;
using PCSWMM.Properties;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;

namespace PCSWMM.Scripts
{
    public class FormProperties : HelpAwareForm
    {
        /// <summary>
        /// Editor whose lines are read when the form is shown and whose metadata is written on OK.
        /// </summary>
        private ScriptEditor editor;
        private IContainer components = null;
        private NButton btnCancel;
        private NButton btnOK;        
        private Label lblName;
        private Label lblDesc;
        private CaptionTextBox txtName;
        private CaptionTextBox txtDesc;
        private CaptionTextBox txtTags;
        private Label lblType;
        private ComboBoxWithDefaultText cmbInterpreter;
        private Label lblInterpreter;
        private StyledToolbar barTags;
        private NCommand btnEditTags;
        private NCommand btnClearTags;

        public FormProperties(ScriptEditor currentEditor)
        {
            this.editor = currentEditor;
            HelpTopic = 264;
            // Controls are created here, so setText and attachEventHandlers must run after this
            // call.
            InitializeComponent();

            setText();
            attachEventHandlers();

            FormMain.ApplyDialogStyle(this);
            this.CancelButton = btnCancel;

            NUIManager.ApplyPalette(this);
            BackColor = NUIManager.Palette.Control;
        }

        protected override void setText()
        {
            this.Text = StringTable.LookupText("10826");

            // The title gains the qualified name only when the editor's file is a ScriptFile;
            // otherwise it stays the bare lookup text.
            ScriptFile scriptFile = this.editor.File as ScriptFile;
            if (scriptFile != null)
                this.Text += AppConstants.ColonSeparator() + scriptFile.GetQualifiedName();

            lblName.Text = StringTable.LookupText("22");
            lblDesc.Text = StringTable.LookupText("1811") + AppConstants.ColonSeparator();
            lblType.Text = StringTable.LookupText("8338") + AppConstants.ColonSeparator();
            lblInterpreter.Text = StringTable.LookupText("10543") + AppConstants.ColonSeparator();

            btnOK.Text = StringTable.LookupText("4");
            btnCancel.Text = StringTable.LookupText("3");
        }

        protected override void attachEventHandlers()
        {
            // Loading happens on Shown rather than in the constructor, so the Tag reset that
            // follows it runs after the controls have been filled.
            Shown += formProperties_Shown;
            btnOK.Click += new EventHandler(this.btnOK_Click);
            btnEditTags.Click += btnTag_Click;
            btnClearTags.Click += btnClearTags_Click;

            txtName.TextChanged += setting_Changed;
            txtDesc.TextChanged += setting_Changed;
            txtTags.TextChanged += setting_Changed;

            cmbInterpreter.SelectedIndexChanged += setting_Changed;
        }

        /// <summary>
        /// Marks the sending control as changed by setting its Tag to true; saveSettings and
        /// setMetadata read this flag.
        /// </summary>
        private void setting_Changed(object sender, EventArgs e)
        {
            Control control = sender as Control;
            if (control != null)
                control.Tag = true;
        }

        private void btnClearTags_Click(object sender, CommandEventArgs e)
        {
            // Clearing raises TextChanged, so the empty tag list is marked as changed and written
            // on OK.
            txtTags.Text = null;
        }

        private void btnTag_Click(object sender, EventArgs e)
        {
            POIControl.ShowTagPicker(getTags(), txtTags, barTags);
        }

        List<string> getTags()
        {
            List<string> results = new List<string>();

            // Split always returns at least one element, so the fallback list below is used only
            // when defaultPath is null; duplicate entries are dropped and first-seen order is
            // kept.
            var tags = FormScripts.defaultPath?.Split(';');
            if (tags != null && tags.Length > 0)
            {
                for(int c = 0; c<tags.Length; c++)
                    if(!results.Contains(tags[c]))
                        results.Add(tags[c]);
            }
            else
            {
                tags = new string[] { "MapTools", "FileImport", "FileSaveAndSend" };
                // AddRange copies the three strings before the loop replaces the array entries, so
                // results keeps the plain names too. With engine name E the list becomes MapTools,
                // FileImport, FileSaveAndSend, MapToolsE, FileImportE, FileSaveAndSendE, then
                // RunSWMM or RunEPANET.
                results.AddRange(tags);

                var arg = AppContext.MainForm.GetEngineName();
                if (!string.IsNullOrEmpty(arg))
                {
                    for (int i = 0; i < tags.Length; i++)
                        tags[i] += arg;

                    results.AddRange(tags);

                    string online = AppContext.MainForm.IsSwmmEngine() ? "RunSWMM" : "RunEPANET";
                    results.Add(online);
                }
            }

            return results;
        }

        private void btnOK_Click(object sender, EventArgs e)
        {
            this.saveSettings();
            this.Close();
        }

        private void formProperties_Shown(object sender, EventArgs e)
        {
            this.loadSettings();

            //Set these control values to false:
            txtName.Tag = false;
            // Filling the controls raised the change handlers; resetting here means only later
            // user edits count as changes.
            txtDesc.Tag = false;
            txtTags.Tag = false;
            cmbInterpreter.Tag = false;
        }

        private void loadSettings()
        {
            // A throwaway ScriptFile serves only as a parser for the editor's current text.
            ScriptFile metadata = new ScriptFile(null, null);
            metadata.ClearDescription();
            metadata.ParseMetadataLines(editor.GetLines());

            txtName.Text = metadata.GetDisplayName();
            txtDesc.Text = metadata.GetDescription();
            txtTags.Text = metadata.JoinTags();

            int selIndex = 0;
            this.cmbInterpreter.Items.Clear();

            var interpreters = FormProperties.GetPyInterpreters();
            string[] foundPythonVersion = metadata.GetInterpreter()?.Split('|');

            for (int i = 0; i < interpreters.Count; i++)
            {
                var @object = new NListBoxItem(interpreters[i]);
                @object.Text = interpreters[i].Caption;
                this.cmbInterpreter.Items.Add(@object);

                // A match is decided by PyInterpreter.Equals against the '|'-split interpreter
                // entry. With no entry or no match, index 0 (the default interpreter) stays
                // selected, and if several match, the last one wins.
                if (interpreters[i].Equals(foundPythonVersion))
                    selIndex = this.cmbInterpreter.Items.Count - 1;
            }

            this.cmbInterpreter.SelectedIndex = selIndex;

            //Is PYB
            if (editor.IsPyb)
            {
                // For a pyb script every field is read-only and the tag bar is hidden, leaving
                // only OK or Cancel.
                txtName.Enabled = false;
                txtDesc.Enabled = false;
                txtTags.Enabled = false;
                cmbInterpreter.Enabled = false;

                barTags.Visible = false;
                this.btnOK.Focus();
            }
        }

        /// <summary>
        /// Builds the list with the default interpreter at index 0 and IronPython at index 1 when
        /// included. Every other interpreter that is neither IronPython nor the same as the default
        /// follows. saveSettings relies on index 0 being the default.
        /// </summary>
        internal static List<PyInterpreter> GetPyInterpreters(bool includeIronPython = true)
        {
            List<PyInterpreter> results = new List<PyInterpreter>();
            foreach (PyInterpreter p in FormScripts.GetPyInterpreters())
                if (p != PyInterpreter.IronPython && !DefaultPythonInterpreter.GetInstance().IsSame(p))
                    results.Add(p);

            if (includeIronPython)
                results.Insert(0, PyInterpreter.IronPython);

            results.Insert(0, (PyInterpreter)DefaultPythonInterpreter.GetInstance());

            return results;
        }

        private void saveSettings()
        {
            // Name, description and tags are written independently, each only when its own box was
            // edited.
            this.setMetadata(MetadataType.Tag, txtTags);
            this.setMetadata(MetadataType.Description, txtDesc);
            this.setMetadata(MetadataType.Name, txtName);

            // The interpreter is written only if the user changed the selection. A non-default
            // choice is stored through SetPythonInterpreter. Picking index 0, or an item whose Tag
            // is not a PyInterpreter, clears the Interpreter metadata with null.
            if (cmbInterpreter.Tag is bool && (bool)cmbInterpreter.Tag)
            {
                if (cmbInterpreter.SelectedIndex > 0)
                {
                    var py = cmbInterpreter.Items[cmbInterpreter.SelectedIndex].Tag as PyInterpreter;
                    if (py != null)
                    {
                        editor.SetPythonInterpreter(py);
                        return;
                    }
                }

                editor.SetMetadata(MetadataType.Interpreter, null);
            }
        }

        private void setMetadata(MetadataType metadataType, CaptionTextBox textbox)
        {
            // A Tag that is not a bool, such as null before Shown has run, counts as unchanged.
            if (textbox.Tag is bool && (bool) textbox.Tag)
                this.editor.SetMetadata(metadataType, textbox.Text);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && this.components != null)
                this.components.Dispose();

            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer layout; the literal texts set here are replaced by setText.
        /// </summary>
        private void InitializeComponent()
        {
            this.btnCancel = new Nevron.UI.WinForm.Controls.NButton();
            this.btnOK = new Nevron.UI.WinForm.Controls.NButton();
            this.lblName = new System.Windows.Forms.Label();
            this.lblDesc = new System.Windows.Forms.Label();
            this.txtName = new CaptionTextBox();
            this.txtDesc = new CaptionTextBox();
            this.txtTags = new CaptionTextBox();
            this.lblType = new System.Windows.Forms.Label();
            this.cmbInterpreter = new ComboBoxWithDefaultText();
            this.lblInterpreter = new System.Windows.Forms.Label();
            this.barTags = new StyledToolbar();
            this.btnEditTags = new Nevron.UI.WinForm.Controls.NCommand();
            this.btnClearTags = new Nevron.UI.WinForm.Controls.NCommand();
            this.SuspendLayout();
            // 
            // btnCancel
            // 
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(421, 240);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(75, 23);
            this.btnCancel.TabIndex = 9;
            this.btnCancel.Text = "&Cancel";
            // 
            // btnOK
            // 
            this.btnOK.Location = new System.Drawing.Point(340, 240);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new System.Drawing.Size(75, 23);
            this.btnOK.TabIndex = 8;
            this.btnOK.Text = "Create";
            // 
            // lblName
            // 
            this.lblName.AutoSize = true;
            this.lblName.Location = new System.Drawing.Point(25, 23);
            this.lblName.Name = "lblName";
            this.lblName.Size = new System.Drawing.Size(38, 13);
            this.lblName.TabIndex = 99;
            this.lblName.Text = "Name:";
            // 
            // lblDesc
            // 
            this.lblDesc.AutoSize = true;
            this.lblDesc.Location = new System.Drawing.Point(25, 73);
            this.lblDesc.Name = "lblDesc";
            this.lblDesc.Size = new System.Drawing.Size(63, 13);
            this.lblDesc.TabIndex = 101;
            this.lblDesc.Text = "Description:";
            // 
            // txtName
            // 
            this.txtName.Caption = null;
            this.txtName.SetPasteFilterEnabled(false);
            this.txtName.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.txtName.Location = new System.Drawing.Point(28, 39);
            this.txtName.Name = "txtName";
            this.txtName.Size = new System.Drawing.Size(228, 19);
            this.txtName.TabIndex = 1;
            // 
            // txtDesc
            // 
            this.txtDesc.Caption = null;
            this.txtDesc.SetPasteFilterEnabled(false);
            this.txtDesc.Location = new System.Drawing.Point(28, 89);
            this.txtDesc.Name = "txtDesc";
            this.txtDesc.Size = new System.Drawing.Size(387, 19);
            this.txtDesc.TabIndex = 2;
            // 
            // txtTags
            // 
            this.txtTags.Caption = null;
            this.txtTags.SetPasteFilterEnabled(false);
            this.txtTags.Location = new System.Drawing.Point(28, 139);
            this.txtTags.Name = "txtTags";
            this.txtTags.Size = new System.Drawing.Size(387, 19);
            this.txtTags.TabIndex = 5;
            // 
            // lblType
            // 
            this.lblType.AutoSize = true;
            this.lblType.Location = new System.Drawing.Point(25, 123);
            this.lblType.Name = "lblType";
            this.lblType.Size = new System.Drawing.Size(69, 13);
            this.lblType.TabIndex = 104;
            this.lblType.Text = "Launch type:";
            // 
            // cmbInterpreter
            // 
            this.cmbInterpreter.DefaultText = null;
            this.cmbInterpreter.SetDropDownOffset(0);
            this.cmbInterpreter.ListProperties.CheckBoxDataMember = "";
            this.cmbInterpreter.ListProperties.DataSource = null;
            this.cmbInterpreter.ListProperties.DisplayMember = "";
            this.cmbInterpreter.Location = new System.Drawing.Point(28, 189);
            this.cmbInterpreter.Name = "cmbInterpreter";
            this.cmbInterpreter.Size = new System.Drawing.Size(228, 20);
            this.cmbInterpreter.TabIndex = 6;
            // 
            // lblInterpreter
            // 
            this.lblInterpreter.AutoSize = true;
            this.lblInterpreter.Location = new System.Drawing.Point(25, 173);
            this.lblInterpreter.Name = "lblInterpreter";
            this.lblInterpreter.Size = new System.Drawing.Size(69, 13);
            this.lblInterpreter.TabIndex = 106;
            this.lblInterpreter.Text = "Launch type:";
            // 
            // barTags
            // 
            this.barTags.BackgroundType = Nevron.UI.WinForm.Controls.BackgroundType.Transparent;
            this.barTags.Commands.AddRange(new Nevron.UI.WinForm.Controls.NCommand[] {
        this.btnEditTags,
        this.btnClearTags});
            this.barTags.HasGripper = false;
            this.barTags.Location = new System.Drawing.Point(421, 135);
            this.barTags.Name = "barTags";
            this.barTags.Size = new System.Drawing.Size(48, 26);
            this.barTags.Tag = "";
            // 
            // btnEditTags
            // 
            this.btnEditTags.Properties.ImageInfo.Image = global::PCSWMM.Properties.Resources._16_addShape;
            // 
            // btnClearTags
            // 
            this.btnClearTags.Properties.ImageInfo.Image = global::PCSWMM.Properties.Resources._16_deleteShape;
            // 
            // FormProperties
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(508, 275);
            this.Controls.Add(this.barTags);
            this.Controls.Add(this.cmbInterpreter);
            this.Controls.Add(this.lblInterpreter);
            this.Controls.Add(this.lblName);
            this.Controls.Add(this.lblDesc);
            this.Controls.Add(this.txtName);
            this.Controls.Add(this.txtDesc);
            this.Controls.Add(this.txtTags);
            this.Controls.Add(this.lblType);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnOK);
            this.Name = "FormProperties";
            this.Text = "FormProperties";
            this.ResumeLayout(false);
            this.PerformLayout();

        }
    }
}
