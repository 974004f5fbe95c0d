/*
 * Lists the log file paths that the owner stores in LogFiles, showing a shortened name for each.
 * Double-clicking an entry, or pressing OK or Enter, opens that file in Notepad and closes the
 * dialog. LogFiles must be set before the form is shown, since the list is filled only in the
 * Shown handler.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Nevron.UI.WinForm.Controls;

public class FormViewLog : Form
{
    internal string[] LogFiles;
    private IContainer components;
    private ThemedListBox lstFiles;
    private NButton btnCancel;
    private NButton btnOK;
    private Label lblList;

    public FormViewLog(FormMain formMain)
    {
        Owner = formMain;
        InitializeComponent();
        btnCancel.Text = Localizer2.GetLocalizedString("3");
        lblList.Text = Localizer2.GetLocalizedString("6049");
        Text = Localizer2.GetLocalizedString("6050");
        btnOK.Text = Localizer2.GetLocalizedString("2144");
        NUIManager.ApplyPalette(this);
        BackColor = NUIManager.Palette.Control;
        lstFiles.MouseDoubleClick += lstFiles_MouseDoubleClick;
        Shown += FormViewLog_Shown;
        FormMain.ApplyDialogStyle(this);
    }

    private void lstFiles_MouseDoubleClick(object sender, MouseEventArgs e)
    {
        OpenSelectedLog();
    }

    private void FormViewLog_Shown(object sender, EventArgs e)
    {
        // The displayed name is the text between the first "(" and the next ")". For example,
        // "log(main).txt" shows "main". If "(" is missing or is the first character, the whole
        // file name is kept. If no ")" follows, everything after "(" is kept.
        for (int i = 0; i < LogFiles.Length; i++)
        {
            NListBoxItem item = new NListBoxItem();
            string name = Path.GetFileName(LogFiles[i]);
            int pos = name.IndexOf("(");
            if (pos > 0)
            {
                name = name.Substring(pos + 1);
                pos = name.IndexOf(")");
                if (pos > 0)
                {
                    name = name.Substring(0, pos);
                }
            }
            item.Text = name;
            // The item keeps the full path, which OpenSelectedLog reads back from Tag.
            item.Tag = LogFiles[i];
            lstFiles.Items.Add(item);
        }

        // Selecting the first entry lets OK work without a click. An empty list leaves nothing
        // selected.
        if (lstFiles.Items.Count > 0)
        {
            lstFiles.SelectedIndex = 0;
        }
    }

    private void btnOK_Click(object sender, EventArgs e)
    {
        OpenSelectedLog();
    }

    private void OpenSelectedLog()
    {
        NListBoxItem item = ((ListBox)lstFiles).SelectedItem as NListBoxItem;
        // With no selection, a message is shown and the dialog stays open.
        if (item == null)
        {
            FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("6051"), MessageBoxIcon.Hand);
            return;
        }
        string path = item.Tag.ToString();
        Process process = new Process();
        process.StartInfo.FileName = "notepad";
        // Quotes are removed from the path before it is wrapped in a fresh pair. This passes a
        // path containing spaces as one argument.
        process.StartInfo.Arguments = "\"" + path.Replace("\"", "") + "\"";
        process.Start();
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
        lstFiles = new ThemedListBox();
        btnCancel = new NButton();
        btnOK = new NButton();
        lblList = new Label();
        SuspendLayout();
        //
        // lstFiles
        //
        lstFiles.ColumnOnLeft = false;
        lstFiles.Location = new Point(15, 28);
        lstFiles.Name = "lstFiles";
        lstFiles.Size = new Size(235, 364);
        lstFiles.TabIndex = 1;
        //
        // btnCancel
        //
        btnCancel.DialogResult = DialogResult.Cancel;
        btnCancel.Location = new Point(136, 398);
        btnCancel.Name = "btnCancel";
        btnCancel.Size = new Size(75, 23);
        btnCancel.TabIndex = 3;
        btnCancel.Text = "&Cancel";
        //
        // btnOK
        //
        btnOK.Location = new Point(55, 398);
        btnOK.Name = "btnOK";
        btnOK.Size = new Size(75, 23);
        btnOK.TabIndex = 2;
        btnOK.Text = "&OK";
        btnOK.Click += btnOK_Click;
        //
        // lblList
        //
        lblList.AutoSize = true;
        lblList.Location = new Point(12, 12);
        lblList.Name = "lblList";
        lblList.Size = new Size(49, 13);
        lblList.TabIndex = 12;
        lblList.Text = "Log files:";
        //
        // FormViewLog
        //
        AcceptButton = btnOK;
        AutoScaleDimensions = new SizeF(6f, 13f);
        AutoScaleMode = AutoScaleMode.Font;
        CancelButton = btnCancel;
        ClientSize = new Size(264, 431);
        Controls.Add(lblList);
        Controls.Add(btnCancel);
        Controls.Add(btnOK);
        Controls.Add(lstFiles);
        FormBorderStyle = FormBorderStyle.Fixed3D;
        MaximizeBox = false;
        MinimizeBox = false;
        Name = "FormViewLog";
        ShowIcon = false;
        ShowInTaskbar = false;
        StartPosition = FormStartPosition.CenterScreen;
        Text = "FormViewLog";
        ResumeLayout(false);
        PerformLayout();
    }
}
