/*
 * A small window showing the folder of the licence file in a read-only box. Open and Copy both act
 * on that text, and their exceptions are shown through ShowErrorDialog instead of closing the
 * window.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Nevron.UI.WinForm.Controls;

/// <summary>
/// Shown on its own when the program is started with /getActivationFolder: the folder that holds
/// the licence activation file, with a button that opens it and one that copies its path.
/// </summary>
public class FormGetFolder : Form
{
	private TextBox txtFolder;

	private NButton btnOpen;

	private NButton btnCopy;

	private NButton btnClose;

	public FormGetFolder()
	{
		InitializeComponent();
		Text = Startup2.GetAppTitle();
		txtFolder.Text = Path.GetDirectoryName(LicenseInfo.GetLicenseFilePath());
		Load += FormGetFolder_Load;
	}

	private void FormGetFolder_Load(object sender, EventArgs e)
	{
		NUIManager.ApplyPalette(this);
		BackColor = NUIManager.Palette.Control;
	}

	private void btnOpen_Click(object sender, EventArgs e)
	{
		try
		{
			AppHelpers.OpenFileInBackground(txtFolder.Text);
		}
		catch (Exception ex)
		{
			AppHelpers.ShowErrorDialog(ex, null);
		}
	}

	private void btnCopy_Click(object sender, EventArgs e)
	{
		try
		{
			// Clipboard.SetText throws ArgumentNullException for an empty string, which lands in
			// the catch below.
			Clipboard.SetText(txtFolder.Text);
		}
		catch (Exception ex)
		{
			AppHelpers.ShowErrorDialog(ex, null);
		}
	}

	private void btnClose_Click(object sender, EventArgs e)
	{
		Close();
	}

	private void InitializeComponent()
	{
		txtFolder = new TextBox();
		btnOpen = new NButton();
		btnCopy = new NButton();
		btnClose = new NButton();
		SuspendLayout();
		txtFolder.Location = new Point(12, 12);
		txtFolder.ReadOnly = true;
		txtFolder.Size = new Size(420, 20);
		txtFolder.TabIndex = 0;
		btnOpen.Location = new Point(195, 44);
		btnOpen.Size = new Size(75, 23);
		btnOpen.TabIndex = 1;
		btnOpen.Text = "&Open";
		btnOpen.Click += btnOpen_Click;
		btnCopy.Location = new Point(276, 44);
		btnCopy.Size = new Size(75, 23);
		btnCopy.TabIndex = 2;
		btnCopy.Text = "&Copy";
		btnCopy.Click += btnCopy_Click;
		btnClose.DialogResult = DialogResult.Cancel;
		btnClose.Location = new Point(357, 44);
		btnClose.Size = new Size(75, 23);
		btnClose.TabIndex = 3;
		btnClose.Text = "Close";
		btnClose.Click += btnClose_Click;
		CancelButton = btnClose;
		AutoScaleDimensions = new SizeF(6f, 13f);
		AutoScaleMode = AutoScaleMode.Font;
		ClientSize = new Size(444, 79);
		Controls.Add(txtFolder);
		Controls.Add(btnOpen);
		Controls.Add(btnCopy);
		Controls.Add(btnClose);
		FormBorderStyle = FormBorderStyle.FixedDialog;
		MaximizeBox = false;
		MinimizeBox = false;
		Name = "FormGetFolder";
		StartPosition = FormStartPosition.CenterScreen;
		ResumeLayout(false);
	}
}
