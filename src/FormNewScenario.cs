/*
 * Collects a name, folder, description, abbreviation and results choice for a new scenario, and
 * hands them back to the caller through internal fields. The constructor localizes the text and
 * enables the results checkbox only when two files named by formMain.gclass1_0 exist. Load fills
 * in the folder, the description and a default name that is not already taken. Create validates
 * the input, builds the .inp and .chi paths and succeeds only when both are free. FormClosing
 * turns scenarioCreated into the DialogResult, so callers should read the fields only after an OK
 * result.
 */
using Nevron.UI.WinForm.Controls;
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

public class FormNewScenario : Form
{
    private FormMain formMain;

    /// <summary>
    /// Set only by a successful Create and read in FormClosing, so closing the form by any other
    /// route yields Cancel.
    /// </summary>
    private bool scenarioCreated;

    /// <summary>
    /// These fields are filled only when Create succeeds; otherwise they keep their defaults.
    /// </summary>
    internal bool IncludeResults;

    internal string Description;

    /// <summary>
    /// Full .inp path, built as the folder, a trailing separator, the name and ".inp".
    /// </summary>
    internal string ScenarioPath;

    internal string Abbreviation;

    private IContainer components;

    private NButton btnCancel;

    private NButton btnCreate;

    private CaptionTextBox txtDesc;

    private Label label10;

    private NCheckBox chkIncludeResults;

    private StyledToolbar barOpen;

    private NCommand optionsPopupCommand;

    private CaptionTextBox txtLocation;

    private Label label3;

    private Label label1;

    private CaptionTextBox txtName;

    private Label lblNotes;

    private CaptionTextBox txtAbbr;

    private Label lblAbbr;

    public FormNewScenario(FormMain formMain)
    {
        this.scenarioCreated = false;
        this.formMain = formMain;
        this.InitializeComponent();
        this.btnCancel.Text = Localizer2.GetLocalizedString("32");
        this.btnCreate.Text = Localizer2.GetLocalizedString("598");
        this.label10.Text = Localizer2.GetLocalizedString("888");
        this.label3.Text = Localizer2.GetLocalizedString("4982") + AppConstants.ColonSeparator();
        this.label1.Text = Localizer2.GetLocalizedString("22");
        this.Text = Localizer2.GetLocalizedString("899");
        this.lblAbbr.Text = Localizer2.GetLocalizedString("8476");
        this.txtAbbr.Text = string.Empty;
        this.chkIncludeResults.Text = ModelConstants.ToLegacyTitle(Localizer2.GetLocalizedString("898"), false);
        this.chkIncludeResults.Checked = true;
        // If gclass1_0 is null or either file is missing, the checkbox is disabled, and its
        // checked state stays as set above.
        if (this.formMain.gclass1_0 != null && File.Exists(this.formMain.gclass1_0.string_110) && File.Exists(this.formMain.gclass1_0.string_111))
        {
            this.chkIncludeResults.Enabled = true;
        }
        else
        {
            this.chkIncludeResults.Enabled = false;
        }
        FormMain.ApplyButtonTheme(this);
        AppHelpers.ResizeCheckAndRadioButtons(this);
        base.FormClosing += this.FormNewScenario_FormClosing;
        base.Load += this.FormNewScenario_Load;
        this.optionsPopupCommand.Click += this.optionsPopupCommand_Click;
        LayoutHelpers.AlignRightOf(this.barOpen, this.txtLocation);
    }

    /// <summary>
    /// Load does not touch the checkbox, so a call made before showing the form keeps results off.
    /// </summary>
    public void DisableIncludeResults()
    {
        this.chkIncludeResults.Checked = false;
        this.chkIncludeResults.Enabled = false;
    }

    private void FormNewScenario_Load(object sender, EventArgs e)
    {
        NUIManager.ApplyPalette(this);
        this.BackColor = NUIManager.Palette.Control;
        this.lblNotes.Text = Localizer2.GetLocalizedString("900");
        this.txtDesc.Text = this.formMain.GetActiveProject()?.Title;
        // Slot 4 is the same slot the browse command writes to. A blank value falls back to
        // gclass1_0.string_104.
        this.txtLocation.Text = this.formMain.locationPaths.GetPath(4);
        if (string.IsNullOrWhiteSpace(this.txtLocation.Text))
        {
            this.txtLocation.Text = this.formMain.gclass1_0?.string_104;
        }
        // This runs after the folder is set because the default name is probed inside that folder.
        this.txtName.Text = this.GetDefaultScenarioName();
        base.ActiveControl = this.txtName;
        this.txtName.SelectAll();
    }

    /// <summary>
    /// Tries "&lt;string_124&gt; - Copy", then " (2)", " (3)" and so on while a matching .inp
    /// exists. For example, if "X - Copy.inp" and "X - Copy (2).inp" exist, it returns "X - Copy
    /// (3)". Only .inp files are probed here, not .chi. Any exception, such as one from a null
    /// gclass1_0, yields null.
    /// </summary>
    private string GetDefaultScenarioName()
    {
        try
        {
            string text = this.formMain.gclass1_0.string_124;
            string path = text = Path.Combine(this.txtLocation.Text, text + " - Copy");
            text = path + ".inp";
            int copyNumber = 1;
            while (File.Exists(text))
            {
                copyNumber++;
                text = path + string.Format(" ({0})", copyNumber) + ".inp";
            }
            return Path.GetFileNameWithoutExtension(text);
        }
        catch
        {
            return null;
        }
    }

    /// <summary>
    /// This replaces any DialogResult set by the buttons, including the Cancel button's designer
    /// value, so the outcome depends only on scenarioCreated.
    /// </summary>
    private void FormNewScenario_FormClosing(object sender, FormClosingEventArgs e)
    {
        if (this.scenarioCreated)
        {
            base.DialogResult = DialogResult.OK;
        }
        else
        {
            base.DialogResult = DialogResult.Cancel;
        }
    }

    private void optionsPopupCommand_Click(object sender, CommandEventArgs e)
    {
        // The folder is remembered only when the picker reports a selection.
        if (this.formMain.GetPOIStore().SelectFile(Localizer2.GetLocalizedString("901"), this.txtLocation, null, this, null))
        {
            this.formMain.locationPaths.SetPath(4, this.txtLocation.Text);
        }
    }

    private void btnCreate_Click(object sender, EventArgs e)
    {
        // When the run manager's method_0 returns true, help is shown and nothing is validated or
        // created.
        if (this.formMain.GetRealtimeRunManager().method_0())
        {
            this.formMain.GetRealtimeRunManager().ShowHelp();
        }
        else if (this.ValidateInputs())
        {
            string path = this.txtLocation.Text;
            // Adds a trailing separator so the name is appended inside the folder rather than
            // joined onto its last segment.
            if (!path.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                path += Path.DirectorySeparatorChar;
            }
            string path2 = path + this.txtName.Text + ".chi";
            path = path + this.txtName.Text + ".inp";
            // Both files for the chosen name must be absent. For name "A" in folder "C:\D", both
            // "C:\D\A.inp" and "C:\D\A.chi" are checked.
            if (!File.Exists(path) && !File.Exists(path2))
            {
                this.scenarioCreated = true;
                this.ScenarioPath = path;
                this.Description = this.txtDesc.Text;
                this.IncludeResults = this.chkIncludeResults.Checked;
                this.Abbreviation = this.txtAbbr.Text;
                // Close raises FormClosing, which reads scenarioCreated, so the flag and fields
                // must be set before this call.
                this.Close();
                return;
            }
            FormMessage.ShowTextWithIcon(string.Format(Localizer2.GetLocalizedString("896"), this.txtName.Text), MessageBoxIcon.Hand);
            this.txtName.Focus();
            this.txtName.SelectAll();
        }
    }

    /// <summary>
    /// Checks stop at the first failure: the trimmed name is not empty,
    /// FormNewProject.IsValidFileName accepts it (this method shows no message for that case), the
    /// location is not empty, and the folder exists or can be created. The trimmed name is only
    /// checked; Create builds paths from the untrimmed text. A created folder remains even if
    /// Create then fails on a name clash.
    /// </summary>
    private bool ValidateInputs()
    {
        string name = this.txtName.Text;
        if (name != null)
        {
            name = name.Trim();
        }
        if (string.IsNullOrEmpty(name))
        {
            FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("892") + "\r\n\r\n" + Localizer2.GetLocalizedString("893"), MessageBoxIcon.Hand);
            this.txtName.Focus();
            this.txtName.SelectAll();
            return false;
        }
        if (!FormNewProject.IsValidFileName(name))
        {
            return false;
        }
        if (string.IsNullOrEmpty(this.txtLocation.Text))
        {
            FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("894"), MessageBoxIcon.Hand);
            this.txtLocation.Focus();
            this.txtLocation.SelectAll();
            return false;
        }
        if (!Directory.Exists(this.txtLocation.Text))
        {
            try
            {
                Directory.CreateDirectory(this.txtLocation.Text);
            }
            catch (Exception ex)
            {
                FormMessage.ShowTextWithIcon(ex.Message, MessageBoxIcon.Hand);
                this.txtLocation.Focus();
                this.txtLocation.SelectAll();
                return false;
            }
        }
        return true;
    }

    private void btnCancel_Click(object sender, EventArgs e)
    {
        // Clearing the flag makes FormClosing report Cancel.
        this.scenarioCreated = false;
        this.Close();
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing && this.components != null)
        {
            this.components.Dispose();
        }
        base.Dispose(disposing);
    }

    /// <summary>
    /// Most texts set here are replaced in the constructor or in Load.
    /// </summary>
    private void InitializeComponent()
    {
        this.btnCancel = new NButton();
        this.btnCreate = new NButton();
        this.txtDesc = new CaptionTextBox();
        this.label10 = new Label();
        this.chkIncludeResults = new NCheckBox();
        this.barOpen = new StyledToolbar();
        this.optionsPopupCommand = new NCommand();
        this.txtLocation = new CaptionTextBox();
        this.label3 = new Label();
        this.label1 = new Label();
        this.txtName = new CaptionTextBox();
        this.lblNotes = new Label();
        this.txtAbbr = new CaptionTextBox();
        this.lblAbbr = new Label();
        base.SuspendLayout();
        this.btnCancel.DialogResult = DialogResult.Cancel;
        this.btnCancel.Location = new Point(358, 308);
        this.btnCancel.Name = "btnCancel";
        this.btnCancel.Size = new Size(75, 23);
        this.btnCancel.TabIndex = 7;
        this.btnCancel.Text = "Cancel";
        this.btnCancel.Click += this.btnCancel_Click;
        this.btnCreate.Location = new Point(277, 308);
        this.btnCreate.Name = "btnCreate";
        this.btnCreate.Size = new Size(75, 23);
        this.btnCreate.TabIndex = 6;
        this.btnCreate.Text = "Create";
        this.btnCreate.Click += this.btnCreate_Click;
        this.txtDesc.AcceptsReturn = true;
        this.txtDesc.Location = new Point(15, 143);
        this.txtDesc.Multiline = true;
        this.txtDesc.Name = "txtDesc";
        this.txtDesc.ScrollBars = ScrollBars.Vertical;
        this.txtDesc.Size = new Size(418, 139);
        this.txtDesc.TabIndex = 4;
        this.label10.AutoSize = true;
        this.label10.Location = new Point(12, 127);
        this.label10.Name = "label10";
        this.label10.Size = new Size(92, 13);
        this.label10.TabIndex = 24;
        this.label10.Text = "Description (Title):";
        this.chkIncludeResults.ButtonProperties.BorderOffset = 2;
        this.chkIncludeResults.Location = new Point(15, 288);
        this.chkIncludeResults.Name = "chkIncludeResults";
        this.chkIncludeResults.Size = new Size(296, 17);
        this.chkIncludeResults.TabIndex = 5;
        this.chkIncludeResults.Text = "Include SWMM5 results (output and report files)";
        this.barOpen.Commands.AddRange(new NCommand[1] { this.optionsPopupCommand });
        this.barOpen.Location = new Point(406, 65);
        this.barOpen.Name = "barOpen";
        this.barOpen.Size = new Size(34, 34);
        this.barOpen.Tag = "";
        this.optionsPopupCommand.Properties.ImageInfo.Image = PCSWMM.Properties.Resources._16_openProject;
        this.txtLocation.Location = new Point(106, 73);
        this.txtLocation.Name = "txtLocation";
        this.txtLocation.Size = new Size(294, 18);
        this.txtLocation.TabIndex = 2;
        this.label3.AutoSize = true;
        this.label3.Location = new Point(12, 75);
        this.label3.Name = "label3";
        this.label3.Size = new Size(51, 13);
        this.label3.TabIndex = 22;
        this.label3.Text = "Location:";
        this.label1.AutoSize = true;
        this.label1.Location = new Point(12, 47);
        this.label1.Name = "label1";
        this.label1.Size = new Size(38, 13);
        this.label1.TabIndex = 18;
        this.label1.Text = "Name:";
        this.txtName.Location = new Point(106, 47);
        this.txtName.Name = "txtName";
        this.txtName.Size = new Size(294, 18);
        this.txtName.TabIndex = 1;
        this.lblNotes.AutoSize = true;
        this.lblNotes.Location = new Point(12, 19);
        this.lblNotes.Name = "lblNotes";
        this.lblNotes.Size = new Size(65, 13);
        this.lblNotes.TabIndex = 26;
        this.lblNotes.Text = "place holder";
        this.txtAbbr.Location = new Point(106, 99);
        this.txtAbbr.Name = "txtAbbr";
        this.txtAbbr.Size = new Size(78, 18);
        this.txtAbbr.TabIndex = 3;
        this.txtAbbr.Text = "abcdefghijklmn";
        this.lblAbbr.AutoSize = true;
        this.lblAbbr.Location = new Point(12, 101);
        this.lblAbbr.Name = "lblAbbr";
        this.lblAbbr.Size = new Size(51, 13);
        this.lblAbbr.TabIndex = 29;
        this.lblAbbr.Text = "Location:";
        base.AcceptButton = this.btnCreate;
        base.AutoScaleDimensions = new SizeF(6f, 13f);
        base.AutoScaleMode = AutoScaleMode.Font;
        base.CancelButton = this.btnCancel;
        base.ClientSize = new Size(445, 343);
        base.Controls.Add(this.txtAbbr);
        base.Controls.Add(this.lblAbbr);
        base.Controls.Add(this.lblNotes);
        base.Controls.Add(this.txtDesc);
        base.Controls.Add(this.label10);
        base.Controls.Add(this.chkIncludeResults);
        base.Controls.Add(this.barOpen);
        base.Controls.Add(this.txtLocation);
        base.Controls.Add(this.label3);
        base.Controls.Add(this.label1);
        base.Controls.Add(this.txtName);
        base.Controls.Add(this.btnCreate);
        base.Controls.Add(this.btnCancel);
        base.FormBorderStyle = FormBorderStyle.Fixed3D;
        base.MaximizeBox = false;
        base.MinimizeBox = false;
        base.Name = "FormNewScenario";
        base.ShowIcon = false;
        base.ShowInTaskbar = false;
        base.StartPosition = FormStartPosition.CenterScreen;
        this.Text = "Create Scenario";
        base.ResumeLayout(false);
        base.PerformLayout();
    }
}
