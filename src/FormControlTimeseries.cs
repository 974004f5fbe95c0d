/*
 * A modal dialog that collects two numeric settings into the public FirstValue and SecondValue
 * fields. The constructor localizes the controls, seeds the boxes with 0 and 1, wires the button
 * and closing handlers, and widens the form when the localized notes label would not fit. OK
 * parses both boxes and refuses equal values. Only a successful OK sets okClicked, which the
 * closing handler turns into DialogResult.OK, so any other close reports Cancel. Both fields are
 * written on every OK press, even when the press is rejected.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Web;
using Nevron.UI.WinForm.Controls;

public class FormControlTimeseries : HelpAwareForm
{
    public float FirstValue;

    public float SecondValue;

    private bool okClicked;

    private IContainer components;

    private CaptionTextBox txtValue2;

    private CaptionTextBox txtValue1;

    private System.Windows.Forms.Label lblExceedance;

    internal NButton btnCancel;

    internal NButton btnOK;

    private System.Windows.Forms.Label label1;

    private System.Windows.Forms.Label lblNotes;

    public FormControlTimeseries(System.Windows.Forms.Form owner)
    {
        HelpTopic = 21;
        this.Owner = owner;
        this.okClicked = false;
        this.InitializeComponent();

        this.lblExceedance.Text = Localizer2.GetLocalizedString("4808");
        this.btnCancel.Text = Localizer2.GetLocalizedString("32");
        this.btnOK.Text = Localizer2.GetLocalizedString("792");
        this.label1.Text = Localizer2.GetLocalizedString("4809");

        // The two defaults differ, so pressing OK straight away passes the equality check.
        this.txtValue1.Text = "0";
        this.txtValue2.Text = "1";

        // Handlers are attached here because InitializeComponent wires none for this form.
        this.txtValue1.KeyPress += new KeyPressEventHandler(AppHelpers.HandleNumericKeyPress);
        this.txtValue2.KeyPress += new KeyPressEventHandler(AppHelpers.HandleNumericKeyPress);
        this.btnCancel.Click += new EventHandler(this.btnCancel_Click);
        this.btnOK.Click += new EventHandler(this.btnOK_Click);
        this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.FormControlTimeseries_FormClosing);
        AppHelpers.ConfigureDialog(this, this.btnOK, this.btnCancel, new Action<System.Windows.Forms.Form>(FormMain.AdjustFormLayout));
        this.Text = EventsManager.AutoGroupName();

        Nevron.UI.WinForm.Controls.NUIManager.ApplyPalette(this);
        this.BackColor = Nevron.UI.WinForm.Controls.NUIManager.Palette.Control;

        this.lblNotes.Text = Localizer2.GetLocalizedString("4810");
        // The required width is the notes label plus an equal margin on each side. For example, X
        // 26 with width 400 gives 452, which exceeds the designer's 317, so the form is widened
        // and the controls below are laid out again.
        int width = this.lblNotes.Location.X * 2 + this.lblNotes.Width;
        if (width > this.ClientSize.Width)
        {
            this.ClientSize = new Size(width, this.ClientSize.Height);
            // Both value boxes move to 6 pixels past whichever label ends further right, which
            // keeps them aligned in one column.
            width = this.label1.Location.X + this.label1.Width + 6;
            if (width < this.lblExceedance.Location.X + this.lblExceedance.Width + 6)
            {
                width = this.lblExceedance.Location.X + this.lblExceedance.Width + 6;
            }
            this.txtValue1.Location = new Point(width, this.txtValue1.Location.Y);
            this.txtValue2.Location = new Point(width, this.txtValue2.Location.Y);
            // The OK button grows to fit its localized caption plus the form margin but never
            // shrinks.
            width = AppHelpers.MeasureTextWidth(this.btnOK.Text, this.btnOK.Font) + LayoutHelpers.FormMargin;
            if (width > this.btnOK.Width)
            {
                this.btnOK.Width = width;
            }
            // Centres the two buttons with a 6 pixel gap. For example, client width 452 with OK
            // 108 and Cancel 75 gives (452-108-75-6)/2 = 131 for OK, and 131+6+108 = 245 for
            // Cancel.
            width = (this.ClientSize.Width - this.btnOK.Width - this.btnCancel.Width - 6) / 2;
            this.btnOK.Location = new Point(width, this.btnOK.Location.Y);
            width += 6 + this.btnOK.Width;
            this.btnCancel.Location = new Point(width, this.btnCancel.Location.Y);
        }
    }

    private void FormControlTimeseries_FormClosing(object sender, FormClosingEventArgs e)
    {
        if (this.okClicked)
        {
            this.DialogResult = DialogResult.OK;
            return;
        }
        this.DialogResult = DialogResult.Cancel;
    }

    private void btnOK_Click(object sender, EventArgs e)
    {
        // Unparsable text becomes zero, so two unparsable entries compare equal and are rejected.
        this.FirstValue = AppHelpers.ParseFloatOrZero(this.txtValue1.Text);
        this.SecondValue = AppHelpers.ParseFloatOrZero(this.txtValue2.Text);
        // Exact float equality is the only rule, so any two different values in either order are
        // accepted.
        if (this.FirstValue == this.SecondValue)
        {
            FormMessage.ShowTextWithCaptionAndIcon(Localizer2.GetLocalizedString("4811"), EventsManager.AutoGroupName(), MessageBoxIcon.Hand);
            this.txtValue2.Focus();
            return;
        }
        this.okClicked = true;
        this.Close();
    }

    private void btnCancel_Click(object sender, EventArgs e)
    {
        this.okClicked = false;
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


    private void InitializeComponent()
    {
        this.txtValue2 = new CaptionTextBox();
        this.txtValue1 = new CaptionTextBox();
        this.lblExceedance = new System.Windows.Forms.Label();
        this.btnCancel = new NButton();
        this.btnOK = new NButton();
        this.label1 = new System.Windows.Forms.Label();
        this.lblNotes = new System.Windows.Forms.Label();
        this.SuspendLayout();
        this.txtValue2.Location = new Point(175, 88);
        this.txtValue2.Name = "txtValue2";
        this.txtValue2.Size = new Size(68, 18);
        this.txtValue2.TabIndex = 15;
        this.txtValue1.Location = new Point(175, 58);
        this.txtValue1.Name = "txtValue1";
        this.txtValue1.Size = new Size(68, 18);
        this.txtValue1.TabIndex = 14;
        this.lblExceedance.AutoSize = true;
        this.lblExceedance.Location = new Point(74, 60);
        this.lblExceedance.Name = "lblExceedance";
        this.lblExceedance.Size = new Size(72, 13);
        this.lblExceedance.TabIndex = 16;
        this.lblExceedance.Text = "Event setting:";
        this.btnCancel.DialogResult = DialogResult.Cancel;
        this.btnCancel.Location = new Point(230, 135);
        this.btnCancel.Name = "btnCancel";
        this.btnCancel.Size = new Size(75, 23);
        this.btnCancel.TabIndex = 75;
        this.btnCancel.Text = "Cancel";
        this.btnOK.Location = new Point(116, 135);
        this.btnOK.Name = "btnOK";
        this.btnOK.Size = new Size(108, 23);
        this.btnOK.TabIndex = 74;
        this.btnOK.Text = "Create time series";
        this.label1.AutoSize = true;
        this.label1.Location = new Point(74, 90);
        this.label1.Name = "label1";
        this.label1.Size = new Size(95, 13);
        this.label1.TabIndex = 76;
        this.label1.Text = "Inter-event setting:";
        this.lblNotes.AutoSize = true;
        this.lblNotes.Location = new Point(26, 18);
        this.lblNotes.Name = "lblNotes";
        this.lblNotes.Size = new Size(65, 13);
        this.lblNotes.TabIndex = 77;
        this.lblNotes.Text = "place holder";
        this.AutoScaleDimensions = new SizeF(6f, 13f);
        this.AutoScaleMode = AutoScaleMode.Font;
        this.ClientSize = new Size(317, 170);
        this.Controls.Add(this.lblNotes);
        this.Controls.Add(this.label1);
        this.Controls.Add(this.btnCancel);
        this.Controls.Add(this.btnOK);
        this.Controls.Add(this.txtValue2);
        this.Controls.Add(this.txtValue1);
        this.Controls.Add(this.lblExceedance);
        this.Name = "FormControlTimeseries";
        this.Text = "FormControlTimeseries";
        this.ResumeLayout(false);
        this.PerformLayout();
    }
}
