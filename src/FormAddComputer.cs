/*
 * Runs a small modal dialog that collects an IP address and port for a grid computer. The caller
 * may preset IpAddress and Port before showing it: Load copies them into the text boxes, the OK
 * handler validates both fields and writes them back, and FormClosing turns the _bOK flag into OK
 * or Cancel.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;

using PCSWMM;
using System.Net;
using Nevron.UI.WinForm.Controls;

public class FormAddComputer : Form
{
    /// <summary>
    /// Set only after both fields pass validation, so closing by any other route reports Cancel.
    /// </summary>
    private bool _bOK;

    public string IpAddress;
    public int Port;

    private IContainer components;
    private System.Windows.Forms.Label lblCores;
    private CaptionTextBox txtIP;
    private System.Windows.Forms.Label label1;
    private CaptionTextBox txtPort;
    private NButton btnCancel;
    private NButton btnOK;

    public FormAddComputer()
    {
        //Creates the visual components on the form
        InitializeComponent();
        //Load the string data for the form from the resource string lookup
        lblCores.Text = Localizer2.GetLocalizedString("1");
        label1.Text = Localizer2.GetLocalizedString("238") + AppConstants.ColonSeparator();
        btnCancel.Text = Localizer2.GetLocalizedString("3");
        btnOK.Text = Localizer2.GetLocalizedString("4");
        //Set the title of the form
        Text = Localizer2.GetLocalizedString("5");
        //Set the icon of the form
        FormMain.ApplyButtonTheme(this);
  }

    //Configure the form when it has finished loading
    private void FormAddComputer_Load(object sender, EventArgs e)
    {
        Nevron.UI.WinForm.Controls.NUIManager.ApplyPalette(this);
        this.BackColor = Nevron.UI.WinForm.Controls.NUIManager.Palette.Control;
        //Set the default IP
        if (string.IsNullOrEmpty(IpAddress))
        {
            // With no preset address a partial prefix is shown and selected, so typing replaces
            // it.
            txtIP.Text = "192.168.0.";
        }
        else
        {
            txtIP.Text = IpAddress;
        }
        txtIP.SelectAll();
        txtIP.Focus();

        // A preset port shows only above 1000; otherwise the designer default "5000" stays, e.g.
        // Port 0 leaves 5000.
        if (Port > 1000)
        {
            txtPort.Text = Port.ToString();
        }
    }

    //Event that is fired when the form is closing
    private void FormAddComputer_FormClosing(object sender, FormClosingEventArgs e)
    {
        //Set the return value for the form
        if (_bOK)
        {
            DialogResult = DialogResult.OK;
        }
        else
        {
            DialogResult = DialogResult.Cancel;
        }
    }

    //Event called when the cancel button has been pressed 
    private void btnCancel_Click(object sender, EventArgs e)
    {
        Close();
    }

    //Event called when the 'OK' button has been pressed
    private void btnOK_Click(object sender, EventArgs e)
    {
        //Check that the IP supplied is valid
        try
        {
            // The parse only validates; on failure the catch shows a message, refocuses the box
            // and returns with the form still open.
            IPAddress ip = IPAddress.Parse(txtIP.Text);
        }
        catch
        {
            FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("6"), MessageBoxIcon.Hand);
            txtIP.SelectAll();
            txtIP.Focus();
            return;
        }

        bool found = true;
        int port = 0;

        try
        {
            port = Convert.ToInt32(txtPort.Text);
        }
        catch
        {
            found = false;
        }

        // Non-numeric text leaves port at 0, so this one check also rejects it, as it does "80".
        if (port <= 100)
        {
            found = false;
        }

        if (!found)
        {
            FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("7"), MessageBoxIcon.Hand);
            txtPort.SelectAll();
            txtPort.Focus();
            return;
        }

        // Fields are written back only here, after both checks, so the caller should read them
        // only on an OK result.
        IpAddress = txtIP.Text;
        Port = port;
        _bOK = true;
        Close();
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
        lblCores = new System.Windows.Forms.Label();
        txtIP = new CaptionTextBox();
        label1 = new System.Windows.Forms.Label();
        txtPort = new CaptionTextBox();
        btnCancel = new NButton();
        btnOK = new NButton();
        SuspendLayout();
        //
        // lblCores
        //
        lblCores.AutoSize = true;
        lblCores.Location = new System.Drawing.Point(60, 34);
        lblCores.Name = "lblCores";
        lblCores.Size = new System.Drawing.Size(60, 13);
        lblCores.TabIndex = 36;
        lblCores.Text = "IP address:";
        //
        // txtIP
        //
        txtIP.Location = new System.Drawing.Point(147, 33);
        txtIP.Name = "txtIP";
        txtIP.Size = new System.Drawing.Size(102, 18);
        txtIP.TabIndex = 1;
        //
        // label1
        //
        label1.AutoSize = true;
        label1.Location = new System.Drawing.Point(60, 58);
        label1.Name = "label1";
        label1.Size = new System.Drawing.Size(29, 13);
        label1.TabIndex = 38;
        label1.Text = "Port:";
        //
        // txtPort
        //
        txtPort.Location = new System.Drawing.Point(147, 57);
        txtPort.Name = "txtPort";
        txtPort.Size = new System.Drawing.Size(45, 18);
        txtPort.TabIndex = 2;
        txtPort.Text = "5000";
        //
        // btnCancel
        //
        btnCancel.DialogResult = DialogResult.Cancel;
        btnCancel.Location = new System.Drawing.Point(157, 97);
        btnCancel.Name = "btnCancel";
        btnCancel.Size = new System.Drawing.Size(75, 23);
        btnCancel.TabIndex = 4;
        btnCancel.Text = "&Cancel";
        btnCancel.Click += new EventHandler(btnCancel_Click);
        //
        // btnOK
        //
        btnOK.Location = new System.Drawing.Point(76, 97);
        btnOK.Name = "btnOK";
        btnOK.Size = new System.Drawing.Size(75, 23);
        btnOK.TabIndex = 3;
        btnOK.Text = "&OK";
        btnOK.Click += new EventHandler(btnOK_Click);
        //
        // FormAddComputer
        //
        AcceptButton = btnOK;
        AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
        AutoScaleMode = AutoScaleMode.Font;
        CancelButton = btnCancel;
        ClientSize = new System.Drawing.Size(308, 134);
        Controls.Add(btnCancel);
        Controls.Add(btnOK);
        Controls.Add(label1);
        Controls.Add(txtPort);
        Controls.Add(lblCores);
        Controls.Add(txtIP);
        FormBorderStyle = FormBorderStyle.Fixed3D;
        MaximizeBox = false;
        MinimizeBox = false;
        Name = "FormAddComputer";
        ShowIcon = false;
        ShowInTaskbar = false;
        StartPosition = FormStartPosition.CenterScreen;
        Text = "Add a Grid Computer";
        Load += new EventHandler(FormAddComputer_Load);
        FormClosing += new FormClosingEventHandler(FormAddComputer_FormClosing);
        ResumeLayout(false);
        PerformLayout();
    }
}
