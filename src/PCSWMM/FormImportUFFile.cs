/*
 * Dialog that asks for a folder and an import mode, then runs UfImporter.ImportFolder for that
 * folder on a BackgroundWorker. The Import button doubles as a cancel button: its caption is
 * swapped to the cancel text while the worker runs and back when the worker completes. The click
 * handler chooses what to do by comparing that caption. Cancelling both asks the radar data
 * manager to stop and flags the worker, and closing the form while the worker is busy asks first.
 * When the worker finishes, with or without an error, the project's file table is reloaded from
 * the radar data manager.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Nevron.UI.WinForm.Controls;
using PCSWMM.Properties;
using PCSWMM.Utility;
using TatukGIS.NDK;

namespace PCSWMM
{
    public class FormImportUFFile : HelpAwareForm
    {
        private FormMain formMain;

        private BackgroundWorker backgroundWorker;

        private IContainer components;

        private Label lblLocation;

        private CaptionTextBox txtFolder;

        private NButton btnBrowseFolder;

        private NRadioButton optImportMissing;

        private NRadioButton optOverwriteExisting;

        private NButton btnCancel;

        private NButton btnImport;

        /// <summary>
        /// These captions let btnImport_Click tell the mode from the button text. setText gives the
        /// button the same string as importText, which is what makes the first click start an
        /// import.
        /// </summary>
        private readonly string cancelText = Localizer2.GetLocalizedString("7366");

        private readonly string importText = Localizer2.GetLocalizedString("7367");

        /// <summary>
        /// InitializeComponent must run before setText and attachEventHandlers, because both reach
        /// the controls it creates. BackColor is set after the palette is applied, so this explicit
        /// value is the one that remains.
        /// </summary>
        public FormImportUFFile()
        {
            formMain = AppContext.MainForm;
            Owner = formMain;
            this.InitializeComponent();

            setText();
            attachEventHandlers();

            AppHelpers.ConfigureDialog(this, null, this.btnCancel, FormMain.ApplyButtonTheme);

            NUIManager.ApplyPalette(this);
            base.BackColor = NUIManager.Palette.Control;

            AppHelpers.ResizeCheckAndRadioButtons(this);

            this.InitializeBackgroundWorker();
        }

        #region HelpAwareForm
        protected override void setText()
        {
            this.Text = Localizer2.GetLocalizedString("7383");

            this.lblLocation.Text = Localizer2.GetLocalizedString("4982") + AppConstants.ColonSeparator();
            this.btnBrowseFolder.Text = Localizer2.GetLocalizedString("19"); //&Browse...
            this.optImportMissing.Text = Localizer2.GetLocalizedString("7369");
            this.optOverwriteExisting.Text = Localizer2.GetLocalizedString("7370");
            this.btnImport.Text = Localizer2.GetLocalizedString("7367"); //&Import
            this.btnCancel.Text = Localizer2.GetLocalizedString("168");
        }
        protected override void attachEventHandlers()
        {
            this.btnBrowseFolder.Click += this.btnBrowseFolder_Click;
            this.btnCancel.Click += this.btnCancel_Click;
            this.btnImport.Click += this.btnImport_Click;

            this.FormClosing += this.FormImportUFFile_FormClosing;
        }
        #endregion

        #region Methods
        /// <summary>
        /// Cancellation support is turned on so that the CancelAsync calls from the cancel button
        /// and from the closing prompt are accepted.
        /// </summary>
        private void InitializeBackgroundWorker()
        {
            this.backgroundWorker = new BackgroundWorker();
            this.backgroundWorker.WorkerSupportsCancellation = true;
            this.backgroundWorker.DoWork += this.backgroundWorker_DoWork;
            this.backgroundWorker.RunWorkerCompleted += this.backgroundWorker_RunWorkerCompleted;
        }
        #endregion

        #region Events
        /// <summary>
        /// While the worker runs, a Yes answer requests cancellation and lets the form close; any
        /// other answer keeps the form open. The close does not wait for the worker to stop.
        /// </summary>
        private void FormImportUFFile_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (this.backgroundWorker.IsBusy)
            {
                if (FormMessage.ShowTextWithKindAndIcon(Localizer2.GetLocalizedString("7393"), MessageButtons.YesNo, MessageBoxIcon.Question) == Utility.DlgResult.Yes)
                {
                    this.formMain.radarDataManager.RequestCancel();
                    this.backgroundWorker.CancelAsync();
                    return;
                }
                e.Cancel = true;
            }
        }
        private void btnBrowseFolder_Click(object sender, EventArgs e)
        {
            var so = formMain.GetPOIStore();

            // The chosen folder goes into txtFolder, starting from the path remembered in slot 31.
            // It is saved back to that slot only when SelectFile reports a selection.
            if (so.SelectFile(Text, txtFolder, formMain.locationPaths.GetPath(31), this, null))
            {
                formMain.locationPaths.SetPath(31, txtFolder.Text);
            }
        }
        private void btnCancel_Click(object sender, EventArgs e)
        {
            // Close goes through FormImportUFFile_FormClosing, so an import that is still running
            // prompts before the dialog closes.
            Close();
        }
        private void btnImport_Click(object sender, EventArgs e)
        {
            // In cancel mode a wait message is shown, and the button keeps the cancel caption;
            // RunWorkerCompleted resets the caption once the worker actually ends.
            if (this.btnImport.Text == this.cancelText)
            {
                this.formMain.radarDataManager.RequestCancel();
                this.formMain.ShowRadarWait(Localizer2.GetLocalizedString("7386"));
                this.backgroundWorker.CancelAsync();
                return;
            }

            if (this.btnImport.Text == this.importText)
            {
                // Empty and nonexistent folders are rejected before the worker starts, and focus
                // returns to the folder box.
                if (string.IsNullOrEmpty(this.txtFolder.Text))
                {
                    FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("190"), MessageBoxIcon.Hand);
                    this.txtFolder.Focus();
                    return;
                }

                if (!Directory.Exists(this.txtFolder.Text))
                {
                    FormMessage.ShowTextWithIcon(string.Format(Localizer2.GetLocalizedString("986"), this.txtFolder.Text), MessageBoxIcon.Hand);
                    this.txtFolder.Focus();
                    return;
                }

                // The caption changes only after RunWorkerAsync, so if the start throws, the
                // button stays in import mode.
                this.backgroundWorker.RunWorkerAsync();
                this.btnImport.Text = this.cancelText;
            }
        }
        private void backgroundWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            // The overwrite option is passed as the flag. With the default selection, missing data
            // only, it is false.
            UfImporter.ImportFolder(this.txtFolder.Text, this.optOverwriteExisting.Checked);
        }
        private void backgroundWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            this.btnImport.Text = this.importText;
            if (e.Error != null)
            {
                FormMessage.ShowTextWithIcon(e.Error.Message, MessageBoxIcon.Hand);
            }
            // The file table is refilled even after an error or a cancel, so whatever was imported
            // before the stop is shown.
            this.formMain.ProjectCtrl.FillFileTable(formMain.radarDataManager.LoadTable(), true);
        }
        #endregion

        #region Designer
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The captions set here are replaced by setText at run time. optImportMissing starts
        /// checked, so by default an import adds only missing data.
        /// </summary>
        private void InitializeComponent()
        {
            this.lblLocation = new Label();
            this.txtFolder = new CaptionTextBox();
            this.btnBrowseFolder = new NButton();
            this.optImportMissing = new NRadioButton();
            this.optOverwriteExisting = new NRadioButton();
            this.btnCancel = new NButton();
            this.btnImport = new NButton();
            this.SuspendLayout();
            // 
            // lblLocation
            // 
            this.lblLocation.AutoSize = true;
            this.lblLocation.Location = new Point(32, 35);
            this.lblLocation.Name = "lblLocation";
            this.lblLocation.Size = new Size(51, 13);
            this.lblLocation.TabIndex = 128;
            this.lblLocation.Text = "Location:";
            // 
            // txtFolder
            // 
            this.txtFolder.Caption = null;
            this.txtFolder.SetPasteFilterEnabled(false);
            this.txtFolder.Location = new Point(35, 55);
            this.txtFolder.Name = "txtFolder";
            this.txtFolder.Size = new Size(350, 18);
            this.txtFolder.TabIndex = 122;
            // 
            // btnBrowseFolder
            // 
            this.btnBrowseFolder.Location = new Point(394, 53);
            this.btnBrowseFolder.Name = "btnBrowseFolder";
            this.btnBrowseFolder.Size = new Size(75, 23);
            this.btnBrowseFolder.TabIndex = 123;
            this.btnBrowseFolder.Text = "&Browse...";
            this.btnBrowseFolder.UseVisualStyleBackColor = false;
            // 
            // optImportMissing
            // 
            this.optImportMissing.ButtonProperties.BorderOffset = 2;
            this.optImportMissing.Checked = true;
            this.optImportMissing.Location = new Point(54, 88);
            this.optImportMissing.Name = "optImportMissing";
            this.optImportMissing.Size = new Size(178, 21);
            this.optImportMissing.TabIndex = 124;
            this.optImportMissing.TabStop = true;
            this.optImportMissing.Text = "Import missing data only";
            // 
            // optOverwriteExisting
            // 
            this.optOverwriteExisting.ButtonProperties.BorderOffset = 2;
            this.optOverwriteExisting.Location = new Point(54, 115);
            this.optOverwriteExisting.Name = "optOverwriteExisting";
            this.optOverwriteExisting.Size = new Size(178, 21);
            this.optOverwriteExisting.TabIndex = 125;
            this.optOverwriteExisting.Text = "Overwrite existing data";
            // 
            // btnCancel
            // 
            this.btnCancel.DialogResult = DialogResult.Cancel;
            this.btnCancel.Location = new Point(415, 154);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new Size(75, 23);
            this.btnCancel.TabIndex = 127;
            this.btnCancel.Text = "&Close";
            this.btnCancel.UseVisualStyleBackColor = false;
            // 
            // btnImport
            // 
            this.btnImport.Location = new Point(334, 154);
            this.btnImport.Name = "btnImport";
            this.btnImport.Size = new Size(75, 23);
            this.btnImport.TabIndex = 126;
            this.btnImport.Text = "&Import";
            this.btnImport.UseVisualStyleBackColor = false;
            // 
            // FormImportUFFile
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(502, 189);
            this.Controls.Add(this.lblLocation);
            this.Controls.Add(this.txtFolder);
            this.Controls.Add(this.btnBrowseFolder);
            this.Controls.Add(this.optImportMissing);
            this.Controls.Add(this.optOverwriteExisting);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnImport);
            this.Name = "FormImportUFFile";
            this.Text = "FormImportUFFile";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        #endregion
    }
}
