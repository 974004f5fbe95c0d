/*
 * Collects a duration and a unit, converts the duration to minutes in durationMinutes, and closes
 * with OK, or with Cancel when dismissed. btnOK_Click parses and scales the text and rejects
 * results that are not positive. FormClosing turns the confirmed flag into the DialogResult, so
 * callers should read durationMinutes only after OK.
 */
using System;

public class FormAddIDFDuration : System.Windows.Forms.Form {
    private const int HoursUnit = 1;

    private const int DaysUnit = 2;

    private bool confirmed;

    internal double durationMinutes;

    private System.ComponentModel.IContainer components;

    private Nevron.UI.WinForm.Controls.NButton btnCancel;

    private CaptionTextBox txtDuration;

    private Nevron.UI.WinForm.Controls.NButton btnOK;

    private System.Windows.Forms.Label lblDuration;

    private ItemGridControl cmbUnits;

    private System.Windows.Forms.Label lblUnits;

    public FormAddIDFDuration() {
        this.InitializeComponent();
        AppHelpers.ConfigureDialog(this, this.btnOK, this.btnCancel, new System.Action<System.Windows.Forms.Form>(FormMain.CenterForm));
        this.lblDuration.Text = Localizer2.GetLocalizedString("4301") + AppConstants.ColonSeparator();
        this.lblUnits.Text = Localizer2.GetLocalizedString("3191") + AppConstants.ColonSeparator();
        this.btnOK.Text = Localizer2.GetLocalizedString("4");
        this.btnCancel.Text = Localizer2.GetLocalizedString("3");
        this.confirmed = false;
        Nevron.UI.WinForm.Controls.NUIManager.ApplyPalette(this);
        this.BackColor = Nevron.UI.WinForm.Controls.NUIManager.Palette.Control;
        this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.FormAddIDFDuration_FormClosing);
        // Hides the title-bar close box, leaving the buttons to close the dialog.
        base.ControlBox = false;
        this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
        this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
        // Keystrokes go through the shared decimal filter; btnOK_Click still parses and
        // range-checks the final text.
        this.txtDuration.KeyPress += new System.Windows.Forms.KeyPressEventHandler(AppHelpers.HandleDecimalKeyPress);
        this.FillUnits();
    }

    private void FillUnits() {
        // The insertion order sets the indexes btnOK_Click tests. Index 0 is left unscaled, while
        // HoursUnit (1) and DaysUnit (2) are multiplied.
        this.cmbUnits.items.Add(Localizer2.GetLocalizedString("4300"));
        this.cmbUnits.items.Add(Localizer2.GetLocalizedString("4296"));
        this.cmbUnits.items.Add(Localizer2.GetLocalizedString("4169").ToLower());
        this.cmbUnits.SelectedIndex(0);
    }

    private void btnOK_Click(object sender, System.EventArgs e) {
        this.durationMinutes = AppHelpers.ParseDoubleOrZero(this.txtDuration.Text);
        int num = this.cmbUnits.SelectedIndex();
        // Scaling to minutes: 1.5 with index 1 gives 90, and 2 with index 2 gives 2880.
        if (num == HoursUnit) {
            this.durationMinutes *= 60.0;
        } else if (num == DaysUnit) {
            this.durationMinutes *= 1440.0;
        }
        // A result of zero or below, such as an entry of 0 days, shows an error captioned from the
        // duration label, refocuses the text box and keeps the dialog open.
        if (this.durationMinutes <= 0.0) {
            FormMessage.ShowTextWithKindAndIcon(AppHelpers.FormatCaption(this.lblDuration.Text), MessageButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand);
            this.txtDuration.Focus();
            return;
        }
        this.confirmed = true;
        base.Close();
    }

    /// <summary>
    /// Closes without setting confirmed, so FormClosing reports Cancel.
    /// </summary>
    private void btnCancel_Click(object sender, System.EventArgs e) {
        base.Close();
    }

    private void FormAddIDFDuration_FormClosing(object sender, System.Windows.Forms.FormClosingEventArgs e) {
        if (this.confirmed) {
            base.DialogResult = System.Windows.Forms.DialogResult.OK;
            return;
        }
        base.DialogResult = System.Windows.Forms.DialogResult.Cancel;
    }

    protected override void Dispose(bool disposing) {
        if (disposing && this.components != null) {
            this.components.Dispose();
        }
        base.Dispose(disposing);
    }

    private void InitializeComponent() {
        this.btnCancel = new Nevron.UI.WinForm.Controls.NButton();
        this.txtDuration = new CaptionTextBox();
        this.btnOK = new Nevron.UI.WinForm.Controls.NButton();
        this.lblDuration = new System.Windows.Forms.Label();
        this.cmbUnits = new ItemGridControl();
        this.lblUnits = new System.Windows.Forms.Label();
        base.SuspendLayout();
        this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
        this.btnCancel.Location = new System.Drawing.Point(160, 103);
        this.btnCancel.Name = "btnCancel";
        this.btnCancel.Size = new System.Drawing.Size(60, 23);
        this.btnCancel.TabIndex = 8;
        this.btnCancel.Text = "&Cancel";
        this.txtDuration.Caption = null;
        this.txtDuration.SetPasteFilterEnabled(false);
        this.txtDuration.Location = new System.Drawing.Point(40, 57);
        this.txtDuration.Name = "txtDuration";
        this.txtDuration.Size = new System.Drawing.Size(149, 19);
        this.txtDuration.TabIndex = 1;
        this.btnOK.Location = new System.Drawing.Point(94, 103);
        this.btnOK.Name = "btnOK";
        this.btnOK.Size = new System.Drawing.Size(60, 23);
        this.btnOK.TabIndex = 6;
        this.btnOK.Text = "&OK";
        this.lblDuration.AutoSize = true;
        this.lblDuration.Location = new System.Drawing.Point(37, 38);
        this.lblDuration.Name = "lblDuration";
        this.lblDuration.Size = new System.Drawing.Size(35, 13);
        this.lblDuration.TabIndex = 4;
        this.lblDuration.Text = "Name";
        this.cmbUnits.Location = new System.Drawing.Point(195, 56);
        this.cmbUnits.Name = "cmbUnits";
        this.cmbUnits.Size = new System.Drawing.Size(73, 21);
        this.cmbUnits.TabIndex = 2;
        this.lblUnits.AutoSize = true;
        this.lblUnits.Location = new System.Drawing.Point(192, 38);
        this.lblUnits.Name = "lblUnits";
        this.lblUnits.Size = new System.Drawing.Size(35, 13);
        this.lblUnits.TabIndex = 8;
        this.lblUnits.Text = "Name";
        this.AutoScaleDimensions = new System.Drawing.SizeF(6f, 13f);
        this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        base.ClientSize = new System.Drawing.Size(314, 138);
        base.Controls.Add(this.cmbUnits);
        base.Controls.Add(this.lblUnits);
        base.Controls.Add(this.btnCancel);
        base.Controls.Add(this.txtDuration);
        base.Controls.Add(this.btnOK);
        base.Controls.Add(this.lblDuration);
        base.Name = "FormAddIDFDuration";
        this.Text = "FormAddIDFDuration";
        base.ResumeLayout(false);
        base.PerformLayout();
    }
}
