/*
 * Imports cross-section transects from a required station/elevation data file and an optional
 * attributes file. Both are parsed into a case-insensitive dictionary keyed by transect ID. OK
 * checks the data file, then reads attributes before data, so data points attach to transects
 * already created from attributes. Every create, duplicate or missing-file event is written to a
 * shared log, which is shown to the user at the end. The isOK flag is set only on a completed
 * import, and closing turns it into the form's DialogResult.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;

public class FormImportTransect : HelpAwareForm
{
    private FormMain formMain;
    /// <summary>
    /// Reset in Load and read in FormClosing; only btnOK_Click sets it to true.
    /// </summary>
    private bool isOK = false;

    /// <summary>
    /// Result for the caller, rebuilt on each OK, with IDs compared without regard to case.
    /// </summary>
    internal Dictionary<string, PCSWMM.TTransect> Transects;

    /// <summary>
    /// Collects messages from both readers during one OK click.
    /// </summary>
    private StringBuilder log;

    private string _caption;

    private System.ComponentModel.IContainer components = null;
    private Label labelUnion1;
    private Label label1;
    private CaptionTextBox txtAttr;
    private CaptionTextBox txtData;
    private Nevron.UI.WinForm.Controls.NButton btnBrowseAttr;
    private Nevron.UI.WinForm.Controls.NButton btnBrowseData;
    private Nevron.UI.WinForm.Controls.NButton btnCancel;
    private Nevron.UI.WinForm.Controls.NButton btnOK;

    public FormImportTransect(FormMain mainForm)
    {
        HelpTopic = 147;
        this.formMain = mainForm;
        Owner = mainForm;
        this.InitializeComponent();

        this.labelUnion1.Text = Localizer2.GetLocalizedString("3998");
        this.label1.Text = Localizer2.GetLocalizedString("3999");
        this.btnBrowseAttr.Text = Localizer2.GetLocalizedString("178");
        this.btnBrowseData.Text = Localizer2.GetLocalizedString("178");
        this.btnCancel.Text = Localizer2.GetLocalizedString("3");
        this.btnOK.Text = Localizer2.GetLocalizedString("4");
        _caption = Text = Localizer2.GetLocalizedString("3997");
        FormMain.ApplyButtonTheme(this);
    }

    private void FormImportTransect_Load(object sender, EventArgs e)
    {
        Nevron.UI.WinForm.Controls.NUIManager.ApplyPalette(this);
        this.BackColor = Nevron.UI.WinForm.Controls.NUIManager.Palette.Control;

        isOK = false;
    }

    private void btnBrowseAttr_Click(object sender, EventArgs e)
    {
        OpenFileDialog dlg = new OpenFileDialog();
        dlg.Filter = Localizer2.GetLocalizedString("4000");
        dlg.CheckFileExists = true;
        dlg.AddExtension = true;
        dlg.Title = Localizer2.GetLocalizedString("4001");
        // The attributes and data dialogs each remember their own folder slot, which is updated to
        // the chosen file's directory.
        dlg.InitialDirectory = this.formMain.locationPaths.GetPath(21);
        if (dlg.ShowDialog() !=  DialogResult.Cancel)
        {
            txtAttr.Text = dlg.FileName;
            this.formMain.locationPaths.SetPath(21, System.IO.Path.GetDirectoryName(dlg.FileName));
        }
        dlg.Dispose();
    }

    private void btnBrowseData_Click(object sender, EventArgs e)
    {
        OpenFileDialog dlg = new OpenFileDialog();
        dlg.Filter = Localizer2.GetLocalizedString("4002");
        dlg.CheckFileExists = true;
        dlg.AddExtension = true;
        dlg.Title = Localizer2.GetLocalizedString("4003");
        dlg.InitialDirectory = this.formMain.locationPaths.GetPath(20);
        if ( dlg.ShowDialog() != DialogResult.Cancel)
        {
            txtData.Text = dlg.FileName;
            this.formMain.locationPaths.SetPath(20, System.IO.Path.GetDirectoryName(dlg.FileName));
        }
        dlg.Dispose();
    }

    private void btnOK_Click(object sender, EventArgs e)
    {
        string fName = txtData.Text;
        string s;
        // An empty path and a missing file get different messages, and focus returns to the data
        // box so the user can correct it.
        if (!System.IO.File.Exists(fName))
        {
            if (fName == "")
            {
                s = Localizer2.GetLocalizedString("4004");
            }
            else
            {
                s = Localizer2.GetLocalizedString("2003") + "\r\n\r\n" + fName;
            }

            FormMessage.ShowTextWithCaptionAndIcon(s, _caption, MessageBoxIcon.Hand);
            txtData.Focus();
            return;
        }

        // Attributes are read first. A data-file ID that matches an attribute ID, such as "t1"
        // against "T1", extends that transect instead of creating a new one.
        Transects = new Dictionary<string, PCSWMM.TTransect>(StringComparer.InvariantCultureIgnoreCase);
        log = new StringBuilder();

        ReadFileAttributes();
        ReadFileData();

        s = log.ToString();
        // An empty log means neither reader matched a single line.
        if (string.IsNullOrEmpty(s))
        {
            s = Localizer2.GetLocalizedString("4006");
            FormMessage.ShowTextWithCaptionAndIcon(s, _caption, MessageBoxIcon.Hand);
        }
        else
        {
            formMain.WriteLogMessage( s, _caption );
        }

        // The dialog reports OK even when nothing was imported.
        isOK = true;
        Close();

    }

    private void ReadFileAttributes()
    {
        string[] lines;
        int num;
        int i, j;
        string sline;

        List<string> words = new List<string>();

        PCSWMM.TTransect transect;

        string s;

        string fName = txtAttr.Text;

        // The attributes file is optional, so an empty path is skipped silently, while a path that
        // does not exist is logged.
        if (string.IsNullOrEmpty(fName))
        {
            return;
        }

        if (!System.IO.File.Exists(fName))
        {
            s = string.Format(Localizer2.GetLocalizedString("4007"), fName);
            log.AppendLine(s);
            return;
        }

        lines = AppHelpers.ReadTextLines(fName);
        num = 0;
        for (i = 0; i < lines.Length; i++)
        {
            sline = lines[i].Trim();
            // Blank lines and lines starting with ';' are treated as comments.
            if (sline == "" || sline.StartsWith(";")) continue;

            // split into words and increment line count
            AppHelpers.SplitQuotedFields(sline, ref words, ref num);

            // at least 8 Channel parameters exist
            string[] w = words.ToArray();
            if (w.Length >= 8)
            {
                // confirm that the data values are doubles
                for (j = 1; j < w.Length; j++)
                {
                    double dummy;
                    if (!AppHelpers.TryParseDouble(w[j], out dummy)) break;
                }

                // If the loop ran to the end, every field after the ID is numeric. For example,
                // "T1 0.03 0.03 0.03 0 0 0 0" has 8 fields and is accepted, while one non-numeric
                // field makes j stop early and the line is skipped.
                if (j >= w.Length)
                {
                    // get the ID
                    string id = w[0];
                    if (Transects.ContainsKey(id))
                    {
                        // A repeated ID reuses the existing transect, so the later line overwrites
                        // its attribute values.
                        Transects.TryGetValue(id, out transect);
                        s = string.Format(Localizer2.GetLocalizedString("4008"), id);
                        log.AppendLine(s);
                    }
                    else
                    {
                        transect = new PCSWMM.TTransect();
                        transect.ID = id;
                        Transects.Add(id, transect);
                        s = string.Format(Localizer2.GetLocalizedString("4009"), id);
                        log.AppendLine(s);
                    }

                    // Fields 1 and onward map to Data slots 0 and onward. For example, w[3] goes
                    // to Data[2].
                    for (j = 1; j < w.Length; j++)
                    {
                        transect.Data[j - 1] = w[j];
                    }
                }
            }
        }
    }

    private void ReadFileData()
    {
        string[] lines;
        int num;
        int i;
        string sline;

        List<string> words = new List<string>();

        PCSWMM.TTransect transect;

        string s;

        string fName = txtData.Text;
        // No empty-path check is needed here, because btnOK_Click has already confirmed this file
        // exists.
        if (!System.IO.File.Exists(fName))
        {
            s = Localizer2.GetLocalizedString("2003") + "\r\n\r\n" + fName;
            log.AppendLine(s);
            return;
        }

        lines = AppHelpers.ReadTextLines(fName);
        num = 0;
        for (i = 0; i < lines.Length; i++)
        {
            sline = lines[i].Trim();
            if (sline == "" || sline.StartsWith(";")) continue;

            // split into words and increment line count
            AppHelpers.SplitQuotedFields(sline, ref words, ref num);

            // station, elevation points
            string[] w = words.ToArray();
            double X, Y;
            // Only the first three fields count; anything after the elevation is ignored. For
            // example, "T1 10.0 102.5" adds station 10.0 and elevation 102.5 to T1.
            if (w.Length >= 3 && AppHelpers.TryParseDouble(w[1], out X) && AppHelpers.TryParseDouble(w[2], out Y))
            {
                // get the ID
                string id = w[0];
                if (Transects.ContainsKey(id))
                {
                    Transects.TryGetValue(id, out transect);
                    s = string.Format(Localizer2.GetLocalizedString("4010"), id);
                }
                else
                {
                    transect = new PCSWMM.TTransect();
                    transect.ID = id;
                    Transects.Add(id, transect);
                    s = string.Format(Localizer2.GetLocalizedString("4009"), id);
                }
                // One log line is written per accepted point, not per transect.
                log.AppendLine(s);

                // Points are appended in file order, so each transect's profile follows the order
                // of its lines in the file, even when they are interleaved with other IDs.
                transect.Xdata.Add(X);
                transect.Ydata.Add(Y);
            }
        }
    }

    private void FormImportTransect_FormClosing(object sender, FormClosingEventArgs e)
    {
        // The Cancel button, the close box and Escape all leave isOK false, so they all produce
        // Cancel.
        if (isOK) DialogResult = DialogResult.OK;
        else DialogResult = DialogResult.Cancel;
        Owner = null;
        
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing && components != null) {
            components.Dispose();
        }
        base.Dispose(disposing);
    }

    private void InitializeComponent()
    {
        this.labelUnion1 = new System.Windows.Forms.Label();
        this.label1 = new System.Windows.Forms.Label();
        this.txtAttr = new CaptionTextBox();
        this.txtData = new CaptionTextBox();
        this.btnBrowseAttr = new Nevron.UI.WinForm.Controls.NButton();
        this.btnBrowseData = new Nevron.UI.WinForm.Controls.NButton();
        this.btnCancel = new Nevron.UI.WinForm.Controls.NButton();
        this.btnOK = new Nevron.UI.WinForm.Controls.NButton();
        this.SuspendLayout();
        // 
        // labelUnion1
        // 
        this.labelUnion1.AutoSize = true;
        this.labelUnion1.Location = new System.Drawing.Point(29, 78);
        this.labelUnion1.Name = "labelUnion1";
        this.labelUnion1.Size = new System.Drawing.Size(104, 13);
        this.labelUnion1.TabIndex = 1;
        this.labelUnion1.Text = "Attributes file (if any):";
        // 
        // label1
        // 
        this.label1.AutoSize = true;
        this.label1.Location = new System.Drawing.Point(29, 24);
        this.label1.Name = "label1";
        this.label1.Size = new System.Drawing.Size(132, 13);
        this.label1.TabIndex = 2;
        this.label1.Text = "Station, elevation data file:";
        // 
        // txtAttr
        // 
        this.txtAttr.Location = new System.Drawing.Point(32, 94);
        this.txtAttr.Name = "txtAttr";
        this.txtAttr.Size = new System.Drawing.Size(289, 18);
        this.txtAttr.TabIndex = 3;
        // 
        // txtData
        // 
        this.txtData.Location = new System.Drawing.Point(32, 40);
        this.txtData.Name = "txtData";
        this.txtData.Size = new System.Drawing.Size(289, 18);
        this.txtData.TabIndex = 1;
        // 
        // btnBrowseAttr
        // 
        this.btnBrowseAttr.Location = new System.Drawing.Point(327, 92);
        this.btnBrowseAttr.Name = "btnBrowseAttr";
        this.btnBrowseAttr.Size = new System.Drawing.Size(75, 23);
        this.btnBrowseAttr.TabIndex = 4;
        this.btnBrowseAttr.Text = "Browse...";
        this.btnBrowseAttr.Click += new System.EventHandler(this.btnBrowseAttr_Click);
        // 
        // btnBrowseData
        // 
        this.btnBrowseData.Location = new System.Drawing.Point(327, 38);
        this.btnBrowseData.Name = "btnBrowseData";
        this.btnBrowseData.Size = new System.Drawing.Size(75, 23);
        this.btnBrowseData.TabIndex = 2;
        this.btnBrowseData.Text = "Browse...";
        this.btnBrowseData.Click += new System.EventHandler(this.btnBrowseData_Click);
        // 
        // btnCancel
        // 
        this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
        this.btnCancel.Location = new System.Drawing.Point(215, 128);
        this.btnCancel.Name = "btnCancel";
        this.btnCancel.Size = new System.Drawing.Size(75, 23);
        this.btnCancel.TabIndex = 6;
        this.btnCancel.Text = "&Cancel";
        // 
        // btnOK
        // 
        this.btnOK.Location = new System.Drawing.Point(134, 128);
        this.btnOK.Name = "btnOK";
        this.btnOK.Size = new System.Drawing.Size(75, 23);
        this.btnOK.TabIndex = 5;
        this.btnOK.Text = "&OK";
        this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
        // 
        // FormImportTransect
        // 
        this.AcceptButton = this.btnOK;
        this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
        this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        this.CancelButton = this.btnCancel;
        this.ClientSize = new System.Drawing.Size(425, 166);
        this.Controls.Add(this.btnCancel);
        this.Controls.Add(this.btnOK);
        this.Controls.Add(this.btnBrowseData);
        this.Controls.Add(this.btnBrowseAttr);
        this.Controls.Add(this.txtData);
        this.Controls.Add(this.txtAttr);
        this.Controls.Add(this.label1);
        this.Controls.Add(this.labelUnion1);
        this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.Fixed3D;
        this.MaximizeBox = false;
        this.MinimizeBox = false;
        this.Name = "FormImportTransect";
        this.ShowIcon = false;
        this.ShowInTaskbar = false;
        this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
        this.Text = "Import Transect";
        this.Load += new System.EventHandler(this.FormImportTransect_Load);
        this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.FormImportTransect_FormClosing);
        this.ResumeLayout(false);
        this.PerformLayout();

    }
}
