using System.Drawing;
using System.Windows.Forms;
using Nevron.UI.WinForm.Controls;

/// <summary>
/// Small modal dialog showing a status line and a progress bar while a Python package install
/// runs. Its Install and Cancel buttons can be hidden by the caller, leaving the window's close box.
/// </summary>
internal class FormActionProgress : Form
{
	/// <summary>Download address shown to the user when the install needs one.</summary>
	internal string PythonDownlodURL;

	internal Label staVersion;

	internal ProgressBar prog;

	internal NButton btnInstall;

	internal NButton btnCancel;

	internal FormActionProgress()
	{
		this.staVersion = new Label();
		this.prog = new ProgressBar();
		this.btnInstall = new NButton();
		this.btnCancel = new NButton();
		this.SuspendLayout();
		this.staVersion.AutoSize = false;
		this.staVersion.Location = new Point(12, 12);
		this.staVersion.Size = new Size(300, 20);
		this.prog.Location = new Point(12, 40);
		this.prog.Size = new Size(300, 18);
		this.btnInstall.Location = new Point(156, 70);
		this.btnInstall.Size = new Size(75, 24);
		this.btnInstall.Text = "Install";
		this.btnInstall.DialogResult = DialogResult.OK;
		this.btnCancel.Location = new Point(237, 70);
		this.btnCancel.Size = new Size(75, 24);
		this.btnCancel.Text = "Cancel";
		this.btnCancel.DialogResult = DialogResult.Cancel;
		this.ClientSize = new Size(324, 104);
		this.Controls.Add(this.staVersion);
		this.Controls.Add(this.prog);
		this.Controls.Add(this.btnInstall);
		this.Controls.Add(this.btnCancel);
		this.FormBorderStyle = FormBorderStyle.FixedDialog;
		this.MaximizeBox = false;
		this.MinimizeBox = false;
		this.ShowInTaskbar = false;
		this.StartPosition = FormStartPosition.CenterParent;
		this.AcceptButton = this.btnInstall;
		this.CancelButton = this.btnCancel;
		this.ResumeLayout(false);
	}
}
