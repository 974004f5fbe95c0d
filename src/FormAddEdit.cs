/*
 * Shows a modal dialog that asks for a URL, prefilled by the caller, and exposes the entered text
 * through EnteredUrl. OK closes the dialog only when the text has some non-whitespace content;
 * otherwise a localized warning appears and focus returns to the box. The closing handler turns
 * the accepted flag into the final DialogResult.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Nevron.UI.WinForm.Controls;

public class FormAddEdit : Form
{
    private bool accepted;
    internal string EnteredUrl;
    private IContainer components;
    private CaptionTextBox txtURL;
    private Label lblThreshold;
    private NButton btnCancel;
    private NButton btnOK;

    public FormAddEdit(FormMain formMain, string url)
    {
        Owner = formMain;
        // Must run first, because the statements below set properties on the controls it creates.
        InitializeComponent();
        lblThreshold.Text = Localizer2.GetLocalizedString("3261") + AppConstants.ColonSeparator();
        btnCancel.Text = Localizer2.GetLocalizedString("32");
        btnOK.Text = Localizer2.GetLocalizedString("66");
        NUIManager.ApplyPalette(this);
        BackColor = NUIManager.Palette.Control;
        accepted = false;
        txtURL.Text = url;
        txtURL.Focus();
        txtURL.SelectAll();
        FormMain.ApplyButtonTheme(this);
        btnOK.Click += new EventHandler(btnOK_Click);
        base.FormClosing += new FormClosingEventHandler(FormAddEdit_FormClosing);
    }

    private void FormAddEdit_FormClosing(object sender, FormClosingEventArgs e)
    {
        // Runs on every close path, including Cancel and the title-bar close, so any close other
        // than a validated OK reports Cancel.
        if (accepted)
        {
            DialogResult = DialogResult.OK;
        }
        else
        {
            DialogResult = DialogResult.Cancel;
        }
    }

    private void btnOK_Click(object sender, EventArgs e)
    {
        // Stored before validation, so it is only meaningful when DialogResult is OK.
        EnteredUrl = txtURL.Text;
        // For example, "   " trims to length 0 and is rejected, while " x " passes and is kept
        // untrimmed.
        if (EnteredUrl != null && EnteredUrl.Trim().Length != 0)
        {
            accepted = true;
            Close();
        }
        else
        {
            FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("8207"), MessageBoxIcon.Hand);
            txtURL.Focus();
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

    private void InitializeComponent()
    {
        txtURL = new CaptionTextBox();
        lblThreshold = new Label();
        btnCancel = new NButton();
        btnOK = new NButton();
        SuspendLayout();
        txtURL.Location = new System.Drawing.Point(28, 35);
        txtURL.Name = "txtURL";
        txtURL.Size = new System.Drawing.Size(484, 18);
        txtURL.TabIndex = 1;
        lblThreshold.AutoSize = true;
        lblThreshold.Location = new System.Drawing.Point(25, 19);
        lblThreshold.Name = "lblThreshold";
        lblThreshold.Size = new System.Drawing.Size(32, 13);
        lblThreshold.TabIndex = 146;
        lblThreshold.Text = "URL:";
        btnCancel.DialogResult = DialogResult.Cancel;
        btnCancel.Location = new System.Drawing.Point(274, 68);
        btnCancel.Name = "btnCancel";
        btnCancel.Size = new System.Drawing.Size(75, 23);
        btnCancel.TabIndex = 3;
        btnCancel.Text = "Cancel";
        btnCancel.UseVisualStyleBackColor = false;
        btnOK.Location = new System.Drawing.Point(193, 68);
        btnOK.Name = "btnOK";
        btnOK.Size = new System.Drawing.Size(75, 23);
        btnOK.TabIndex = 2;
        btnOK.Text = "OK";
        btnOK.UseVisualStyleBackColor = false;
        AcceptButton = btnOK;
        AutoScaleDimensions = new SizeF(6f, 13f);
        AutoScaleMode = AutoScaleMode.Font;
        CancelButton = btnCancel;
        ClientSize = new System.Drawing.Size(542, 103);
        Controls.Add(btnCancel);
        Controls.Add(btnOK);
        Controls.Add(txtURL);
        Controls.Add(lblThreshold);
        FormBorderStyle = FormBorderStyle.Fixed3D;
        MaximizeBox = false;
        MinimizeBox = false;
        Name = "FormAddEdit";
        ShowIcon = false;
        ShowInTaskbar = false;
        StartPosition = FormStartPosition.CenterScreen;
        ResumeLayout(false);
        PerformLayout();
    }
}
