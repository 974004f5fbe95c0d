using System;
using System.Drawing;
using System.Windows.Forms;

// Form of the program's own, written from its callers: the choice of how the sensitivity results
// are saved (as a copy of the project, or as reports).
public class FormSave : Form
{
	internal enum SaveChoice
	{
		SaveAsProject,
		ExportReports
	}

	private RadioButton optProject;

	/// <summary>The choice made.</summary>
	internal SaveChoice Choice;

	public FormSave(Form owner)
	{
		this.Owner = owner;
		this.Text = "Save Results";
		this.FormBorderStyle = FormBorderStyle.FixedDialog;
		this.MaximizeBox = false;
		this.MinimizeBox = false;
		this.StartPosition = FormStartPosition.CenterParent;
		this.ClientSize = new Size(280, 110);
		this.optProject = new RadioButton { Text = "Save as a project", Location = new Point(12, 12), AutoSize = true, Checked = true };
		RadioButton optReports = new RadioButton { Text = "Export the reports", Location = new Point(12, 38), AutoSize = true };
		Button btnOK = new Button { Text = "OK", Location = new Point(114, 76), DialogResult = DialogResult.OK };
		btnOK.Click += delegate { this.Choice = this.optProject.Checked ? SaveChoice.SaveAsProject : SaveChoice.ExportReports; };
		Button btnCancel = new Button { Text = "Cancel", Location = new Point(196, 76), DialogResult = DialogResult.Cancel };
		this.Controls.AddRange(new Control[] { this.optProject, optReports, btnOK, btnCancel });
		this.AcceptButton = btnOK;
		this.CancelButton = btnCancel;
	}
}
