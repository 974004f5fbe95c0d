/*
 * A modal dialog that edits two values the caller reads back from its internal fields: whether
 * auto-scroll is on, and how many hours it covers. The caller sets AutoScrollEnabled and
 * AutoScrollHours before showing the form. Load copies them into the check box and the hours box,
 * OK validates the input and writes it back, and FormClosing turns the okClicked flag into the
 * DialogResult. The hours box is enabled only while the check box is ticked.
 */
using Nevron.UI.WinForm.Controls;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Web;

public class FormAutoScroll : HelpAwareForm
{
    internal bool AutoScrollEnabled;

    internal double AutoScrollHours;

    private bool okClicked;

    private IContainer components;

    private NButton btnCancel;

    private CaptionTextBox txtHours;

    private NButton btnOK;

    private System.Windows.Forms.Label lbl1;

    private NCheckBox chkAutoScroll;


    public FormAutoScroll(FormMain formMain)
    {
        HelpTopic = 10;
        this.Owner = formMain;

        this.InitializeComponent();

        this.btnCancel.Text = Localizer2.GetLocalizedString("3");
        this.btnOK.Text = Localizer2.GetLocalizedString("4");
        this.lbl1.Text = Localizer2.GetLocalizedString("4803");
        this.chkAutoScroll.Text = Localizer2.GetLocalizedString("4804");
        this.Text = Localizer2.GetLocalizedString("4805");
        // Moves the hours box right when the localized label is wider than the designer layout
        // allows. For example, a label at X 41 with width 120 gives 167, so the box moves from 135
        // to 167. A narrower label leaves the box where it is.
        int num = this.lbl1.Location.X + this.lbl1.Width;
        num += 6;
        if (num > this.txtHours.Location.X)
        {
            this.txtHours.Location = new Point(num, this.txtHours.Location.Y);
        }
        FormMain.AdjustFormLayout(this);
    }


    private void FormAutoScroll_Load(object sender, EventArgs e)
    {
        NUIManager.ApplyPalette(this);
        this.BackColor = NUIManager.Palette.Control;

        this.chkAutoScroll.Checked = this.AutoScrollEnabled;
        // A stored value of zero or less counts as unset, so the box shows the default of 6.
        if (this.AutoScrollHours > 0)
        {
            this.txtHours.Text = this.AutoScrollHours.ToString();
        }
        else
        {
            this.txtHours.Text = "6";
        }
        this.txtHours.Enabled = this.AutoScrollEnabled;
        this.txtHours.KeyPress += new KeyPressEventHandler(AppHelpers.HandleDecimalKeyPress);
        AppHelpers.ResizeCheckAndRadioButtons(this);
    }

    private void btnOK_Click(object sender, EventArgs e)
    {
        this.AutoScrollEnabled = this.chkAutoScroll.Checked;
        if (this.AutoScrollEnabled)
        {
            // Text that does not parse is read as zero, so empty or non-numeric input fails the
            // same positive check as 0 or a negative number. The dialog then stays open with the
            // text selected for correction.
            double num = AppHelpers.ParseDoubleOrZero(this.txtHours.Text);
            if (num <= 0)
            {
                FormMessage.ShowTextWithIcon(string.Format(Localizer2.GetLocalizedString("4806"), this.txtHours.Text), MessageBoxIcon.Hand);
                this.txtHours.Focus();
                this.txtHours.SelectAll();
                return;
            }
            // Hours are updated only when auto-scroll is on, so unchecking the box keeps the
            // previous hours value.
            this.AutoScrollHours = num;
        }
        this.okClicked = true;
        this.Close();
    }

    private void btnCancel_Click(object sender, EventArgs e)
    {
        this.okClicked = false;
        this.Close();
    }

    private void FormAutoScroll_FormClosing(object sender, FormClosingEventArgs e)
    {
        // Closing by any route other than a validated OK, such as the title bar or Escape through
        // CancelButton, reports Cancel.
        if (this.okClicked)
        {
            this.DialogResult = DialogResult.OK;
            return;
        }
        this.DialogResult = DialogResult.Cancel;
    }

    private void chkAutoScroll_CheckedChanged(object sender, EventArgs e)
    {
        this.txtHours.Enabled = this.chkAutoScroll.Checked;
    }


    protected override void Dispose(bool disposing)
    {
        if (disposing && this.components != null)
        {
            this.components.Dispose();
        }
        base.Dispose(disposing);
    }

    private void InitializeComponent()
    {
        this.btnCancel = new NButton();
        this.txtHours = new CaptionTextBox();
        this.btnOK = new NButton();
        this.lbl1 = new System.Windows.Forms.Label();
        this.chkAutoScroll = new NCheckBox();
        this.SuspendLayout();
        this.btnCancel.DialogResult = DialogResult.Cancel;
        this.btnCancel.Location = new Point(142, 106);
        this.btnCancel.Name = "btnCancel";
        this.btnCancel.Size = new Size(60, 23);
        this.btnCancel.TabIndex = 7;
        this.btnCancel.Text = "&Cancel";
        this.btnCancel.Click += new EventHandler(this.btnCancel_Click);
        this.txtHours.Location = new Point(135, 62);
        this.txtHours.Name = "txtHours";
        this.txtHours.Size = new Size(43, 18);
        this.txtHours.TabIndex = 5;
        this.btnOK.Location = new Point(76, 106);
        this.btnOK.Name = "btnOK";
        this.btnOK.Size = new Size(60, 23);
        this.btnOK.TabIndex = 6;
        this.btnOK.Text = "&OK";
        this.btnOK.Click += new EventHandler(this.btnOK_Click);
        this.lbl1.AutoSize = true;
        this.lbl1.Location = new Point(41, 63);
        this.lbl1.Name = "lbl1";
        this.lbl1.Size = new Size(88, 13);
        this.lbl1.TabIndex = 4;
        this.lbl1.Text = "Auto-scroll hours:";
        this.chkAutoScroll.ButtonProperties.BorderOffset = 2;
        this.chkAutoScroll.Location = new Point(44, 34);
        this.chkAutoScroll.Name = "chkAutoScroll";
        this.chkAutoScroll.Size = new Size(222, 17);
        this.chkAutoScroll.TabIndex = 8;
        this.chkAutoScroll.Text = "Enable auto-scroll";
        this.chkAutoScroll.CheckedChanged += new EventHandler(this.chkAutoScroll_CheckedChanged);
        this.AcceptButton = this.btnOK;
        this.AutoScaleDimensions = new SizeF(6f, 13f);
        this.AutoScaleMode = AutoScaleMode.Font;
        this.CancelButton = this.btnCancel;
        this.ClientSize = new Size(279, 141);
        this.Controls.Add(this.chkAutoScroll);
        this.Controls.Add(this.btnCancel);
        this.Controls.Add(this.txtHours);
        this.Controls.Add(this.btnOK);
        this.Controls.Add(this.lbl1);
        this.FormBorderStyle = FormBorderStyle.Fixed3D;
        this.MaximizeBox = false;
        this.MinimizeBox = false;
        this.Name = "FormAutoScroll";
        this.ShowIcon = false;
        this.ShowInTaskbar = false;
        this.StartPosition = FormStartPosition.CenterScreen;
        this.Text = "Set Auto-scroll Hours";
        this.Load += new EventHandler(this.FormAutoScroll_Load);
        this.FormClosing += new FormClosingEventHandler(this.FormAutoScroll_FormClosing);
        this.ResumeLayout(false);
        this.PerformLayout();
    }
}
