/*
 * Lets the user pick where report tables go (a file, an SQL connection or plain text) and which
 * saved tables to include, keeping these choices in the MapSection of a ReportItem. Show loads
 * that MapSection into the controls. Each key of the main form's default settings becomes a list
 * item, and the stored format selects the destination. IsVisible checks the chosen destination and
 * can create a missing output file. Hide writes the destination, path and checked tables back.
 * Hide and the SQL check read the report stored by Show, so Show must run first.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Nevron.UI.WinForm.Controls;
using PCSWMM.Enums;
using PCSWMM.Timeseries;

namespace PCSWMM
{
    public class ReportTableTab : UserControl, IReportHost
    {
        /// <summary>
        /// Passed to ShowValidationError so the reporting form can tell which tab failed.
        /// </summary>
        private int tabId;

        public int GetTabId() { return tabId; }

        private void SetTabId(int value) { tabId = value; }

        private string title;

        public string GetTitle() { return title; }

        private void SetTitle(string value) { title = value; }

        /// <summary>
        /// Null until Show runs; ShowFileDestination, btnSetupTable_Click and UpdateSqlDescription
        /// check for that, while Hide and btnBrowseTable_Click do not.
        /// </summary>
        private ReportItem m_report;
        private FormMain formMain;
        private FormReporting m_oFormReporting;

        /// <summary>
        /// True while Show sets the Select all box, so its CheckedChanged handler does not
        /// overwrite the item checks just loaded from the report.
        /// </summary>
        private bool updatingList;

        /// <summary>
        /// A hidden label over the table list, used by Show to display a message when there are no
        /// tables.
        /// </summary>
        private Label timeLabel;

        // Destination indices
        internal const int DestinationFile = 0;
        internal const int DestinationSql = 1;
        internal const int DestinationText = 2;

        private System.ComponentModel.IContainer components;
        private PictureBox picTable;
        private Label lblTable;
        private Label lblDest;
        private ItemGridControl cmbDest;
        private CaptionTextBox txtTablePath;
        private NButton btnBrowseTable;
        private NButton btnSetupTable;
        private NCheckBox chkAllTable;
        private ThemedListBox lstTable;
        private Label lblTableList;

        public ReportTableTab(int tabId, string title)
        {
            SetTitle(title);
            SetTabId(tabId);

            InitializeComponent();
            formMain = AppContext.MainForm;

            // Localizing, filling the combo and hooking events are skipped in the designer.
            if (!this.DesignMode)
            {
                LocalizeText();
                ReportTableTab.PopulateDestinations(cmbDest);
                HookEvents();
                picTable.BackColor = Color.Transparent;
                picTable.BackgroundImage = Properties.Resources._32_Table;
                picTable.BackgroundImageLayout = ImageLayout.Center;
                lstTable.ShowFocusRect = false;
                // The setup button is moved onto the browse button's spot, because file mode hides
                // one and SQL mode hides the other.
                btnSetupTable.Location = btnBrowseTable.Location;
                AppHelpers.ResizeCheckAndRadioButtons(this);
            }
            // Called directly to lay out the controls for the initial index before any report is
            // attached; with m_report null, file mode leaves the path box empty.
            cmbDest_SelectedIndexChanged(null, null);
            timeLabel = ReportGraphTab.CreateHiddenLabel(lstTable);
        }

        private void LocalizeText()
        {
            lblTable.Text = Localizer2.GetLocalizedString("6142");
            btnSetupTable.Text = Localizer2.GetLocalizedString("6093");
            btnBrowseTable.Text = Localizer2.GetLocalizedString("178");
            chkAllTable.Text = Localizer2.GetLocalizedString("13");
            lblTableList.Text = Localizer2.GetLocalizedString("10040") + AppConstants.ColonSeparator();
            lblDest.Text = Localizer2.GetLocalizedString("6140") + AppConstants.ColonSeparator();

            // Widens the setup button when the localized text is longer than the button, but never
            // makes it narrower.
            int textWidth = AppHelpers.GetControlTextWidth(btnSetupTable);
            if (textWidth > btnSetupTable.Width)
            {
                btnSetupTable.Width = textWidth;
            }
        }

        /// <summary>
        /// The order of the three items sets the indices used across this class: 0 is file, 1 is
        /// SQL, 2 is text, matching the constants above. File is selected by default.
        /// </summary>
        internal static void PopulateDestinations(ItemGridControl destinationCombo)
        {
            destinationCombo.items.Clear();
            destinationCombo.items.AddText(Localizer2.GetLocalizedString("6144"));
            destinationCombo.items.AddText(Localizer2.GetLocalizedString("6091"));
            destinationCombo.items.AddText(Localizer2.GetLocalizedString("6141"));
            destinationCombo.SelectedIndex(0);
        }

        private void HookEvents()
        {
            chkAllTable.CheckedChanged += new EventHandler(chkAllTable_CheckedChanged);
            cmbDest.SelectedIndexChanged(new EventHandler(cmbDest_SelectedIndexChanged));
            btnBrowseTable.Click += new EventHandler(btnBrowseTable_Click);
            btnSetupTable.Click += new EventHandler(btnSetupTable_Click);
        }

        /// <summary>
        /// Index 0 and index 1 have their own branches; any other value, including 2, gives text
        /// mode.
        /// </summary>
        private void cmbDest_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (cmbDest.SelectedIndex() == 0)
            {
                ShowFileDestination();
            }
            else if (cmbDest.SelectedIndex() == 1)
            {
                ShowSqlDestination();
            }
            else
            {
                ShowTextDestination();
            }
        }

        private void ShowFileDestination()
        {
            btnBrowseTable.Visible = true;
            btnBrowseTable.Enabled = true;
            btnSetupTable.Visible = false;
            txtTablePath.Text = ((m_report != null) ? m_report.MapSection.outputPath : null);
            txtTablePath.Enabled = true;
        }

        private void ShowSqlDestination()
        {
            btnBrowseTable.Visible = false;
            btnSetupTable.Visible = true;
            btnSetupTable.Enabled = true;
            txtTablePath.Enabled = false;
            UpdateSqlDescription();
        }

        /// <summary>
        /// Only disables the buttons and leaves their visibility as it was, so after SQL mode the
        /// setup button stays visible but greyed out.
        /// </summary>
        private void ShowTextDestination()
        {
            btnBrowseTable.Enabled = false;
            btnSetupTable.Enabled = false;
            txtTablePath.Enabled = false;
            txtTablePath.Text = null;
        }

        private void btnBrowseTable_Click(object sender, EventArgs e)
        {
            string path = ReportTableTab.BrowseForTableFile();
            if (path != null)
            {
                // Stores the chosen path in both the text box and the report, so it is kept even
                // if Hide is never called.
                txtTablePath.Text = (m_report.MapSection.outputPath = path);
            }
        }

        /// <summary>
        /// Returns null when the dialog is cancelled. CheckFileExists is off so a new file name can
        /// be typed, and the chosen folder is saved to the same location-path entry that seeds
        /// InitialDirectory.
        /// </summary>
        internal static string BrowseForTableFile()
        {
            string result = null;
            FormMain mainForm = AppContext.MainForm;

            OpenFileDialog openFileDialog = new OpenFileDialog();
            openFileDialog.Filter = Localizer2.GetLocalizedString("4773") + "|" + Localizer2.GetLocalizedString("1647");
            openFileDialog.InitialDirectory = mainForm.locationPaths.GetPath(25);
            openFileDialog.Multiselect = false;
            openFileDialog.CheckFileExists = false;
            if (openFileDialog.ShowDialog() != DialogResult.Cancel)
            {
                result = openFileDialog.FileName;
                mainForm.locationPaths.SetPath(25, Path.GetDirectoryName(openFileDialog.FileName));
            }
            openFileDialog.Dispose();
            return result;
        }

        private void btnSetupTable_Click(object sender, EventArgs e)
        {
            if (m_report == null)
            {
                return;
            }
            // The dialog starts from the current link; only on OK are the format and link replaced
            // and the description refreshed.
            TimeseriesLink timeseriesLink = ReportTableTab.ShowSqlSetupDialog(m_report.MapSection.link);
            if (timeseriesLink != null)
            {
                m_report.MapSection.format = TableFormat.SQL;
                m_report.MapSection.link = timeseriesLink;
                UpdateSqlDescription();
            }
        }

        /// <summary>
        /// Returns null on cancel or when any exception is thrown inside the try block, which is
        /// reported through the error dialog.
        /// </summary>
        internal static TimeseriesLink ShowSqlSetupDialog(TimeseriesLink link)
        {
            TimeseriesLink result = null;
            try
            {
                FormMain mainForm = AppContext.MainForm;
                FormSetSQLDB formSetSQLDB = new FormSetSQLDB(mainForm, link);
                if (formSetSQLDB.ShowDialog() == DialogResult.OK)
                {
                    result = formSetSQLDB.Link;
                    if (mainForm.IsSwmmEngine())
                    {
                        mainForm.gclass1_0.method_115();
                    }
                }
                formSetSQLDB.Dispose();
                formSetSQLDB = null;
            }
            catch (Exception ex)
            {
                AppHelpers.ShowErrorDialog(ex, null);
            }
            return result;
        }

        /// <summary>
        /// Ignored while Show is syncing the box; otherwise it checks or unchecks every item at
        /// once.
        /// </summary>
        private void chkAllTable_CheckedChanged(object sender, EventArgs e)
        {
            if (!updatingList)
            {
                ListBoxExtensions.SetAllChecked(lstTable, chkAllTable.Checked);
            }
        }

        public void Show(ReportItem report, FormReporting formReporting)
        {
            m_report = report;
            m_oFormReporting = formReporting;

            int checkedCount = 0;
            lstTable.Items.Clear();
            // An item is checked when its name appears in tableNames, and the break counts each
            // item once. Names in tableNames with no matching settings key get no item, so the
            // next Hide drops them.
            foreach (string tableName in formMain.GetDefaultSettings().Keys)
            {
                lstTable.Items.Add(tableName);
                for (int i = 0; i < report.MapSection.tableNames.Count; i++)
                {
                    if (report.MapSection.tableNames[i] == tableName)
                    {
                        lstTable.Items[lstTable.Items.Count - 1].Checked = true;
                        checkedCount++;
                        break;
                    }
                }
            }
            updatingList = true;
            // Checked only when there is at least one item and all are checked. For example, 3 of
            // 3 gives checked, 2 of 3 gives unchecked, and an empty list gives unchecked.
            chkAllTable.Checked = (checkedCount > 0 && checkedCount == lstTable.Items.Count);
            updatingList = false;

            // SQL maps to index 1 and MDB to index 0; every other format falls to text. The
            // matching Show method is also called directly, so the controls are correct even if
            // setting the index raises no change event.
            if (report.MapSection.format == TableFormat.SQL)
            {
                cmbDest.SelectedIndex(1);
                ShowSqlDestination();
            }
            else if (report.MapSection.format == TableFormat.MDB)
            {
                cmbDest.SelectedIndex(0);
                ShowFileDestination();
            }
            else
            {
                cmbDest.SelectedIndex(2);
                ShowTextDestination();
            }
            // With no saved tables, the list shows a centered message instead of staying blank.
            if (lstTable.Items.Count == 0)
            {
                ReportGraphTab.ShowCenteredLabel(lstTable, timeLabel, Localizer2.GetLocalizedString("10041"));
            }
        }

        /// <summary>
        /// Shows the connection text only once the report's format is SQL; before the setup dialog
        /// has succeeded, the box is cleared.
        /// </summary>
        private void UpdateSqlDescription()
        {
            if (m_report != null && m_report.MapSection.format == TableFormat.SQL)
            {
                txtTablePath.Text = m_report.MapSection.GetConnectionText();
                return;
            }
            txtTablePath.Text = null;
        }

        /// <summary>
        /// Checks the destination and returns false after showing an error on the control at fault.
        /// It passes at once when the main form's gclass1_0 is null or the table list is empty.
        /// </summary>
        public bool IsVisible()
        {
            if (formMain.gclass1_0 == null)
            {
                return true;
            }
            if (lstTable.Items.Count == 0)
            {
                return true;
            }

            if (cmbDest.SelectedIndex() == 1)
            {
                // The SQL destination passes only if the stored link can open a connection.
                if (m_report.MapSection.link.OpenConnection() == null)
                {
                    m_oFormReporting.ShowValidationError(null, GetTabId(), btnSetupTable);
                    return false;
                }
            }
            else if (cmbDest.SelectedIndex() == 0)
            {
                if (string.IsNullOrEmpty(txtTablePath.Text))
                {
                    m_oFormReporting.ShowValidationError(Localizer2.GetLocalizedString("6169"), GetTabId(), txtTablePath);
                    return false;
                }
                string tablePath = txtTablePath.Text;
                string extension = Path.GetExtension(tablePath);
                // A bare name such as "out.xls" has no directory, so the translated "table" text
                // is put in front of it. The extension was read beforehand, but this prefix leaves
                // it unchanged.
                if (string.IsNullOrEmpty(Path.GetDirectoryName(tablePath)))
                {
                    tablePath = (txtTablePath.Text = m_oFormReporting.TranslateGeneralText("table") + tablePath);
                }
                if (!File.Exists(tablePath))
                {
                    // Missing files are created. Access extensions go to EnsureDatabaseFile.
                    // Otherwise a workbook named with .xls is made: "r.xlsx" becomes "r.xls",
                    // while "r.csv" becomes "r.csv.xls". The box is updated to match.
                    if (!AppHelpers.EqualsIgnoreCaseTrimmed(extension, ".accdb") && !AppHelpers.EqualsIgnoreCaseTrimmed(extension, ".mdb"))
                    {
                        if (AppHelpers.EqualsIgnoreCaseTrimmed(extension, ".xlsx"))
                        {
                            tablePath = Path.ChangeExtension(tablePath, ".xls");
                            txtTablePath.Text = tablePath;
                            extension = ".xls";
                        }
                        if (!AppHelpers.EqualsIgnoreCaseTrimmed(extension, ".xls"))
                        {
                            tablePath += ".xls";
                            txtTablePath.Text = tablePath;
                        }
                        FormImport.CreateWorkbook(tablePath, "Report");
                    }
                    else
                    {
                        AppHelpers.EnsureDatabaseFile(tablePath);
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Declared with new, so a call made through a Control reference runs Control.Hide instead
        /// of this write-back.
        /// </summary>
        public new void Hide()
        {
            if (cmbDest.SelectedIndex() == 0)
            {
                m_report.MapSection.format = TableFormat.MDB;
                // Only file mode copies the path; in SQL mode the link was already stored by the
                // setup click.
                m_report.MapSection.outputPath = txtTablePath.Text;
            }
            else if (cmbDest.SelectedIndex() == 1)
            {
                m_report.MapSection.format = TableFormat.SQL;
            }
            else
            {
                m_report.MapSection.format = TableFormat.TEXT;
            }
            // The name list is rebuilt from scratch in list order, so unchecked or unlisted names
            // are removed.
            m_report.MapSection.tableNames.Clear();
            for (int itemIndex = 0; itemIndex < lstTable.Items.Count; itemIndex++)
            {
                if (lstTable.Items[itemIndex].Checked)
                {
                    m_report.MapSection.tableNames.Add(lstTable.Items[itemIndex].Text);
                }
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
        /// Designer layout; the English texts set here are replaced by LocalizeText when the tab is
        /// not in design mode.
        /// </summary>
        private void InitializeComponent()
        {
            picTable = new PictureBox();
            lblTable = new Label();
            lblDest = new Label();
            cmbDest = new ItemGridControl();
            txtTablePath = new CaptionTextBox();
            btnBrowseTable = new NButton();
            btnSetupTable = new NButton();
            chkAllTable = new NCheckBox();
            lstTable = new ThemedListBox();
            lblTableList = new Label();
            ((System.ComponentModel.ISupportInitialize)picTable).BeginInit();
            this.SuspendLayout();
            //
            // picTable
            //
            picTable.Location = new Point(18, 12);
            picTable.Name = "picTable";
            picTable.Size = new Size(32, 32);
            picTable.TabIndex = 42;
            picTable.TabStop = false;
            //
            // lblTable
            //
            lblTable.AutoSize = true;
            lblTable.BackColor = Color.Transparent;
            lblTable.Font = new Font("Microsoft Sans Serif", 9.75f, FontStyle.Regular, GraphicsUnit.Point, 0);
            lblTable.Location = new Point(56, 20);
            lblTable.Name = "lblTable";
            lblTable.Size = new Size(168, 16);
            lblTable.TabIndex = 41;
            lblTable.Text = "Options for reporting tables";
            //
            // lblDest
            //
            lblDest.AutoSize = true;
            lblDest.Location = new Point(14, 53);
            lblDest.Name = "lblDest";
            lblDest.Size = new Size(60, 13);
            lblDest.TabIndex = 43;
            lblDest.Text = "Destination";
            //
            // cmbDest
            //
            cmbDest.Location = new Point(18, 71);
            cmbDest.Name = "cmbDest";
            cmbDest.Size = new Size(288, 21);
            cmbDest.TabIndex = 1;
            //
            // txtTablePath
            //
            txtTablePath.Caption = null;
            txtTablePath.SetPasteFilterEnabled(false);
            txtTablePath.Location = new Point(18, 108);
            txtTablePath.Name = "txtTablePath";
            txtTablePath.Size = new Size(512, 18);
            txtTablePath.TabIndex = 2;
            //
            // btnBrowseTable
            //
            btnBrowseTable.Location = new Point(536, 105);
            btnBrowseTable.Name = "btnBrowseTable";
            btnBrowseTable.Size = new Size(75, 23);
            btnBrowseTable.TabIndex = 3;
            btnBrowseTable.Text = "Browse...";
            btnBrowseTable.UseVisualStyleBackColor = false;
            //
            // btnSetupTable
            //
            btnSetupTable.Location = new Point(536, 69);
            btnSetupTable.Name = "btnSetupTable";
            btnSetupTable.Size = new Size(75, 23);
            btnSetupTable.TabIndex = 5;
            btnSetupTable.Text = "Setup...";
            btnSetupTable.UseVisualStyleBackColor = false;
            //
            // chkAllTable
            //
            chkAllTable.ButtonProperties.BorderOffset = 2;
            chkAllTable.Location = new Point(16, 533);
            chkAllTable.Name = "chkAllTable";
            chkAllTable.Size = new Size(203, 17);
            chkAllTable.TabIndex = 7;
            chkAllTable.Text = "Select all";
            //
            // lstTable
            //
            lstTable.CheckBoxDataMember = "";
            lstTable.CheckBoxes = true;
            lstTable.IntegralHeight = false;
            lstTable.Location = new Point(18, 160);
            lstTable.Name = "lstTable";
            lstTable.ShowFocusRect = true;
            lstTable.Size = new Size(593, 367);
            lstTable.TabIndex = 6;
            //
            // lblTableList
            //
            lblTableList.AutoSize = true;
            lblTableList.Location = new Point(14, 140);
            lblTableList.Name = "lblTableList";
            lblTableList.Size = new Size(106, 13);
            lblTableList.TabIndex = 58;
            lblTableList.Text = "Choose saved tables";
            //
            // ReportTableTab
            //
            this.AutoScaleDimensions = new SizeF(6f, 13f);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Controls.Add(chkAllTable);
            this.Controls.Add(lstTable);
            this.Controls.Add(lblTableList);
            this.Controls.Add(btnSetupTable);
            this.Controls.Add(txtTablePath);
            this.Controls.Add(btnBrowseTable);
            this.Controls.Add(cmbDest);
            this.Controls.Add(lblDest);
            this.Controls.Add(picTable);
            this.Controls.Add(lblTable);
            this.Name = "ReportTableTab";
            this.Size = new Size(631, 558);
            ((System.ComponentModel.ISupportInitialize)picTable).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        /// <summary>
        /// Explicit interface member that exposes the control's own Parent to IReportHost callers.
        /// </summary>
        System.Windows.Forms.Control IReportHost.Parent
        {
            get { return this.Parent; }
        }
    }
}
